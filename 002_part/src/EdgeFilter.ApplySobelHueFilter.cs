internal sealed partial class EdgeFilter {
    /// <summary>
    /// Computes a new value for every pixel of a width-by-height grid of 32-bit pixels. The value
    /// is 14 times the first byte of the pixel minus the first bytes of its eight neighbours,
    /// clamped to 0..1530 and mapped through LookupTables.E. The result is written as a grey pixel:
    /// three copies of the table byte and a fourth byte of 255. A neighbour that falls outside the
    /// grid is replaced by the nearest pixel inside it. Output goes to target, or to a scratch
    /// buffer when target is null.
    /// </summary>
    private static unsafe void ApplySobelHueFilter(int width, int height, uint* source, uint* target, bool copyBack) {
        int pixelCount = 0;
        uint pixel = 0;
        byte* pixelBytes = null;
        uint* output = null;
        int mask = 0;
        byte* center = null;
        byte* top = null;
        byte* bottom = null;
        byte* bottomRight = null;
        byte* topLeft = null;
        byte* left = null;
        byte* bottomLeft = null;
        byte* topRight = null;
        byte* right = null;
        int value = 0;
        // Stays null unless target is null. When it is non-null, the result must be copied back
        // into source, and both the normal path and the catch block dispose it.
        NativeBuffer tempBuffer = null;
        uint* destination = null;
        // These checks run before the try block, so their IndexFault reaches the caller unwrapped.
        // Faults raised inside the try reach the caller as FormatFault instead.
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        if ((nuint)(nint)source == 0u) {
            throw new IndexFault();
        }
        try {
            // Rows are width pixels, or width << 2 bytes, apart in both source and destination.
            // Every pointer step below is a multiple of 4 bytes or of a whole row.
            pixelCount = width * height;
            if ((nuint)(nint)target == 0u) {
                // Requests pixelCount * 4 bytes rounded up to a multiple of 4096. The shift pair
                // clears the low 12 bits, and if that changed the size, one 4096-byte block is
                // added. For 1000 pixels, 4000 bytes rounds up to 4096; for 1024 pixels, 4096 is
                // kept as is.
                tempBuffer = BufferAllocator.dhx(((pixelCount << 2) >> 12 << 12 == pixelCount << 2) ? pixelCount << 2 : (((pixelCount << 2) >> 12 << 12) + (4 * 1024)), false);
                if (tempBuffer == null) {
                    throw new EmptyFault();
                }
                // The scratch buffer only holds the result until it is copied back into source at
                // the end of the method.
                destination = (uint*)tempBuffer.dhc;
            }
            else {
                destination = target;
            }
            // pixelBytes views the local pixel as four bytes, so each result can be assembled byte
            // by byte and then stored with one 32-bit write.
            pixelBytes = (byte*)(&pixel);
            // Interior pass over rows 1 to height - 2 and columns 1 to width - 2, where all eight
            // neighbours exist. Nine byte pointers form a 3x3 window over source, with topLeft on
            // pixel (0,0) and center on (1,1). Output starts at destination pixel (1,1), which is
            // width + 1 pixels in.
            if (width >= 3 && height >= 3) {
                output = (uint*)((nint)(destination + width) + 4);
                topLeft = (byte*)source;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = (byte*)((nint)topLeft + 4);
                center = (byte*)((nint)left + 4);
                bottom = (byte*)((nint)bottomLeft + 4);
                topRight = (byte*)((nint)top + 4);
                right = (byte*)((nint)center + 4);
                bottomRight = (byte*)((nint)bottom + 4);
                for (int num = 0; num < height - 2; num++) {
                    for (int num2 = 0; num2 < width - 2; num2++) {
                        // Only the first byte of each 4-byte pixel is read. The centre weight is
                        // 16c - 2c = 14c. A flat area with all nine bytes at 100 gives 1400 - 800
                        // = 600. A centre of 255 among zero neighbours gives 3570.
                        value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        // Branch-free lower clamp. value >> 31 is -1 for a negative value and 0
                        // otherwise, so a sum of -200 becomes 0 and a non-negative sum passes
                        // unchanged.
                        value = ~(value >> 31) & value;
                        // mask is -1 only when value exceeds 1530, and the next line then selects
                        // 1530. So 3570 becomes 1530, while 600 stays 600. LookupTables.E must
                        // therefore hold at least 1531 entries.
                        mask = (1530 - value) >> 31;
                        value = ~mask & value | mask & 1530;
                        *pixelBytes = LookupTables.E[value];
                        // The table byte is repeated into the next two bytes and the fourth byte
                        // is forced to 255. The whole pixel is then stored at output in one write.
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = (byte)byte.MaxValue;
                        *output = pixel;
                        // All ten pointers advance one pixel together, so the window slides right
                        // along the row in step with output.
                        output = (uint*)((nint)output + 4);
                        topLeft = (byte*)((nint)topLeft + 4);
                        left = (byte*)((nint)left + 4);
                        bottomLeft = (byte*)((nint)bottomLeft + 4);
                        top = (byte*)((nint)top + 4);
                        center = (byte*)((nint)center + 4);
                        bottom = (byte*)((nint)bottom + 4);
                        topRight = (byte*)((nint)topRight + 4);
                        right = (byte*)((nint)right + 4);
                        bottomRight = (byte*)((nint)bottomRight + 4);
                    }
                    // After width - 2 steps, the window's right column sits on the last column.
                    // Two more pixels skip that column and the next row's first column. This lands
                    // output on column 1 of the next row and the window one row lower.
                    output = (uint*)((nint)output + 8);
                    topLeft = (byte*)((nint)topLeft + 8);
                    left = (byte*)((nint)left + 8);
                    bottomLeft = (byte*)((nint)bottomLeft + 8);
                    top = (byte*)((nint)top + 8);
                    center = (byte*)((nint)center + 8);
                    bottom = (byte*)((nint)bottom + 8);
                    topRight = (byte*)((nint)topRight + 8);
                    right = (byte*)((nint)right + 8);
                    bottomRight = (byte*)((nint)bottomRight + 8);
                }
            }
            // Left and right columns for rows 1 to height - 2. These rows exist only when height
            // is at least 3.
            if (height >= 3) {
                if (width >= 2) {
                    // Left column: the window's left column is aliased to its centre column, so
                    // column 0 stands in for the missing column -1. Starting at destination row 1,
                    // each step moves every pointer down one row of width pixels.
                    output = destination + width;
                    topLeft = (byte*)source;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = (byte*)((nint)top + 4);
                    right = (byte*)((nint)center + 4);
                    bottomRight = (byte*)((nint)bottom + 4);
                    for (int num3 = 0; num3 < height - 2; num3++) {
                        value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        value = ~(value >> 31) & value;
                        mask = (1530 - value) >> 31;
                        value = ~mask & value | mask & 1530;
                        *pixelBytes = LookupTables.E[value];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = (byte)byte.MaxValue;
                        *output = pixel;
                        output += width;
                        topLeft += width << 2;
                        left += width << 2;
                        bottomLeft += width << 2;
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = (byte*)((nint)top + 4);
                        right = (byte*)((nint)center + 4);
                        bottomRight = (byte*)((nint)bottom + 4);
                    }
                    // Right column: output starts at the last pixel of row 1, which is 2 * width -
                    // 1 pixels in. The window's right column aliases its centre column, the last
                    // source column, and the left column sits one pixel to its left.
                    output = (uint*)((nint)(destination + (width << 1)) - 4);
                    topRight = (byte*)(source + (width - 1));
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = (byte*)((nint)top - 4);
                    left = (byte*)((nint)center - 4);
                    bottomLeft = (byte*)((nint)bottom - 4);
                    for (int num4 = 0; num4 < height - 2; num4++) {
                        value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        value = ~(value >> 31) & value;
                        mask = (1530 - value) >> 31;
                        value = ~mask & value | mask & 1530;
                        *pixelBytes = LookupTables.E[value];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = (byte)byte.MaxValue;
                        *output = pixel;
                        output += width;
                        topRight += width << 2;
                        right += width << 2;
                        bottomRight += width << 2;
                        top = topRight;
                        center = right;
                        bottom = bottomRight;
                        topLeft = (byte*)((nint)top - 4);
                        left = (byte*)((nint)center - 4);
                        bottomLeft = (byte*)((nint)bottom - 4);
                    }
                }
                else {
                    // Width 1: each row is a single pixel, so stepping 4 bytes moves down one row.
                    // All three window columns alias the same column, so only the vertical
                    // neighbours differ. Rows 1 to height - 2 are written.
                    output = (uint*)((nint)destination + 4);
                    topLeft = (byte*)source;
                    left = (byte*)((nint)topLeft + 4);
                    bottomLeft = (byte*)((nint)left + 4);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                    for (int num5 = 0; num5 < height - 2; num5++) {
                        value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        value = ~(value >> 31) & value;
                        mask = (1530 - value) >> 31;
                        value = ~mask & value | mask & 1530;
                        *pixelBytes = LookupTables.E[value];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = (byte)byte.MaxValue;
                        *output = pixel;
                        output = (uint*)((nint)output + 4);
                        topLeft = (byte*)((nint)topLeft + 4);
                        left = (byte*)((nint)left + 4);
                        bottomLeft = (byte*)((nint)bottomLeft + 4);
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top;
                        right = center;
                        bottomRight = bottom;
                    }
                }
            }
            // Top and bottom rows for columns 1 to width - 2. These columns exist only when width
            // is at least 3.
            if (width >= 3) {
                if (height >= 2) {
                    // Top row: the window's top row aliases its centre row, row 0, standing in for
                    // the missing row -1. Its bottom row reads row 1. Output starts at column 1 of
                    // row 0.
                    output = (uint*)((nint)destination + 4);
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = (byte*)((nint)topLeft + 4);
                    center = top;
                    bottom = (byte*)((nint)bottomLeft + 4);
                    topRight = (byte*)((nint)top + 4);
                    right = topRight;
                    bottomRight = (byte*)((nint)bottom + 4);
                    for (int num6 = 0; num6 < width - 2; num6++) {
                        value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        value = ~(value >> 31) & value;
                        mask = (1530 - value) >> 31;
                        value = ~mask & value | mask & 1530;
                        *pixelBytes = LookupTables.E[value];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = (byte)byte.MaxValue;
                        *output = pixel;
                        output = (uint*)((nint)output + 4);
                        topLeft = (byte*)((nint)topLeft + 4);
                        left = topLeft;
                        bottomLeft = (byte*)((nint)bottomLeft + 4);
                        top = (byte*)((nint)topLeft + 4);
                        center = top;
                        bottom = (byte*)((nint)bottomLeft + 4);
                        topRight = (byte*)((nint)top + 4);
                        right = topRight;
                        bottomRight = (byte*)((nint)bottom + 4);
                    }
                    // Bottom row: output starts at column 1 of the last row. topLeft points at row
                    // height - 2, and both the centre and bottom rows of the window alias the last
                    // row.
                    output = (uint*)((nint)(destination + width * height - width) + 4);
                    topLeft = (byte*)(source + width * height - (width << 1));
                    left = topLeft + (width << 2);
                    bottomLeft = left;
                    top = (byte*)((nint)topLeft + 4);
                    center = (byte*)((nint)left + 4);
                    bottom = center;
                    topRight = (byte*)((nint)top + 4);
                    right = (byte*)((nint)center + 4);
                    bottomRight = right;
                    for (int num7 = 0; num7 < width - 2; num7++) {
                        value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        value = ~(value >> 31) & value;
                        mask = (1530 - value) >> 31;
                        value = ~mask & value | mask & 1530;
                        *pixelBytes = LookupTables.E[value];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = (byte)byte.MaxValue;
                        *output = pixel;
                        output = (uint*)((nint)output + 4);
                        topLeft = (byte*)((nint)topLeft + 4);
                        left = (byte*)((nint)left + 4);
                        bottomLeft = left;
                        top = (byte*)((nint)topLeft + 4);
                        center = (byte*)((nint)left + 4);
                        bottom = center;
                        topRight = (byte*)((nint)top + 4);
                        right = (byte*)((nint)center + 4);
                        bottomRight = right;
                    }
                }
                else {
                    // Height 1: all three window rows alias the single row, so only the horizontal
                    // neighbours differ. Columns 1 to width - 2 are written.
                    output = (uint*)((nint)destination + 4);
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left;
                    top = (byte*)((nint)topLeft + 4);
                    center = top;
                    bottom = center;
                    topRight = (byte*)((nint)top + 4);
                    right = topRight;
                    bottomRight = right;
                    for (int num8 = 0; num8 < width - 2; num8++) {
                        value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        value = ~(value >> 31) & value;
                        mask = (1530 - value) >> 31;
                        value = ~mask & value | mask & 1530;
                        *pixelBytes = LookupTables.E[value];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = (byte)byte.MaxValue;
                        *output = pixel;
                        output = (uint*)((nint)output + 4);
                        topLeft = (byte*)((nint)topLeft + 4);
                        left = topLeft;
                        bottomLeft = left;
                        top = (byte*)((nint)topLeft + 4);
                        center = top;
                        bottom = center;
                        topRight = (byte*)((nint)top + 4);
                        right = topRight;
                        bottomRight = right;
                    }
                }
            }
            // Corner and end pixels, which none of the passes above reach. Together with those
            // passes, this covers each destination pixel once. With both sides at least 2, each
            // corner's missing row and column alias the corner's own row and column.
            if (width >= 2 && height >= 2) {
                // Top-left corner at pixel 0. Left and top alias the centre, and the bottom row of
                // the window reads columns 0 and 1 of row 1.
                output = destination;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = (byte*)((nint)top + 4);
                right = topRight;
                bottomRight = (byte*)((nint)bottom + 4);
                value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                value = ~(value >> 31) & value;
                mask = (1530 - value) >> 31;
                value = ~mask & value | mask & 1530;
                *pixelBytes = LookupTables.E[value];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = (byte)byte.MaxValue;
                *output = pixel;
                // Top-right corner at pixel width - 1. topLeft is one pixel to its left, and the
                // right column aliases the centre.
                output = (uint*)((nint)(destination + width) - 4);
                topRight = (byte*)((nint)(source + width) - 4);
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = (byte*)((nint)top - 4);
                left = topLeft;
                bottomLeft = (byte*)((nint)bottom - 4);
                value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                value = ~(value >> 31) & value;
                mask = (1530 - value) >> 31;
                value = ~mask & value | mask & 1530;
                *pixelBytes = LookupTables.E[value];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = (byte)byte.MaxValue;
                *output = pixel;
                // Bottom-left corner at pixel (height - 1) * width. topLeft sits one row above it,
                // at (height - 2) * width, and the bottom row aliases the centre row.
                output = destination + width * height - width;
                topLeft = (byte*)(source + width * height - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = (byte*)((nint)top + 4);
                right = (byte*)((nint)center + 4);
                bottomRight = right;
                value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                value = ~(value >> 31) & value;
                mask = (1530 - value) >> 31;
                value = ~mask & value | mask & 1530;
                *pixelBytes = LookupTables.E[value];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = (byte)byte.MaxValue;
                *output = pixel;
                // Bottom-right corner, the final pixel. topRight is the last pixel of row height -
                // 2, and the bottom row aliases the centre row.
                output = (uint*)((nint)(destination + width * height) - 4);
                topRight = (byte*)((nint)(source + width * height - width) - 4);
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = center;
                topLeft = (byte*)((nint)top - 4);
                left = (byte*)((nint)center - 4);
                bottomLeft = left;
                value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                value = ~(value >> 31) & value;
                mask = (1530 - value) >> 31;
                value = ~mask & value | mask & 1530;
                *pixelBytes = LookupTables.E[value];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = (byte)byte.MaxValue;
                *output = pixel;
            }
            else if (width == 1 && height == 1) {
                // 1x1 grid: all nine pointers reference the one pixel, so the sum is 14c - 8c =
                // 6c. For c = 100 this gives 600. The largest possible value, 6 * 255 = 1530, is
                // exactly the clamp limit.
                output = destination;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top;
                right = topRight;
                bottomRight = right;
                value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                value = ~(value >> 31) & value;
                mask = (1530 - value) >> 31;
                value = ~mask & value | mask & 1530;
                *pixelBytes = LookupTables.E[value];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = (byte)byte.MaxValue;
                *output = pixel;
            }
            else if (width == 1) {
                // Width 1 with height at least 2: only the top and bottom pixels remain. The top
                // pixel reads itself for the upper rows and the pixel below it, 4 bytes on, for
                // the lower row.
                output = destination;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = (byte*)((nint)left + 4);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;
                value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                value = ~(value >> 31) & value;
                mask = (1530 - value) >> 31;
                value = ~mask & value | mask & 1530;
                *pixelBytes = LookupTables.E[value];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = (byte)byte.MaxValue;
                *output = pixel;
                // Bottom pixel, at index height - 1 because width is 1. topLeft reads the pixel
                // above it, and the lower rows alias the pixel itself.
                output = destination + width * height - width;
                topLeft = (byte*)(source + width * height - (width << 1));
                left = (byte*)((nint)topLeft + 4);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top;
                right = center;
                bottomRight = right;
                value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                value = ~(value >> 31) & value;
                mask = (1530 - value) >> 31;
                value = ~mask & value | mask & 1530;
                *pixelBytes = LookupTables.E[value];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = (byte)byte.MaxValue;
                *output = pixel;
            }
            else {
                // Remaining case, height 1 with width at least 2: the leftmost and rightmost
                // pixels. Each aliases itself for the missing column and for both missing rows.
                output = destination;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = (byte*)((nint)top + 4);
                right = topRight;
                bottomRight = right;
                value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                value = ~(value >> 31) & value;
                mask = (1530 - value) >> 31;
                value = ~mask & value | mask & 1530;
                *pixelBytes = LookupTables.E[value];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = (byte)byte.MaxValue;
                *output = pixel;
                // Rightmost pixel at index width - 1. Its left neighbour is one pixel back, and
                // everything else aliases the pixel itself.
                output = (uint*)((nint)(destination + width) - 4);
                topRight = (byte*)((nint)(source + width) - 4);
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = center;
                topLeft = (byte*)((nint)top - 4);
                left = topLeft;
                bottomLeft = left;
                value = -*topLeft + -*top + -*topRight + -*left + (((int)*center << 4) - ((int)*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                value = ~(value >> 31) & value;
                mask = (1530 - value) >> 31;
                value = ~mask & value | mask & 1530;
                *pixelBytes = LookupTables.E[value];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = (byte)byte.MaxValue;
                *output = pixel;
            }
            // The result goes back into source when copyBack asks for it, and always when the
            // scratch buffer was used. That buffer is disposed just below, so without this copy
            // its result would be lost. The copy runs only after all output pixels are computed.
            if (copyBack || tempBuffer != null) {
                for (int num9 = 0; num9 < pixelCount; num9++) {
                    source[num9] = destination[num9];
                }
            }
            // Null when target was supplied, in which case nothing is disposed here.
            tempBuffer?.Dispose();
            tempBuffer = null;
        }
        catch (System.Exception exception) {
            // On any failure inside the try, including EmptyFault from a failed allocation, the
            // scratch buffer is released. The exception is then wrapped in FormatFault, so callers
            // see FormatFault rather than the original type.
            tempBuffer?.Dispose();
            tempBuffer = null;
            throw new FormatFault((object)exception);
        }
    }

    /// <summary>
    /// Dispatches on mode, passing every argument through unchanged. Modes 0 and 1 both call g, and
    /// mode 2 runs ApplySobelHueFilter. Any mode outside 0..2 throws IndexFault before the switch
    /// is reached.
    /// </summary>
    private static unsafe void RunFilterByMode(int mode, int width, int height, uint* source, uint* target, bool copyBack) {
        if (mode < 0 || mode > 2) {
            throw new IndexFault();
        }
        switch (mode) {
        case 0:
            g(width, height, source, target, copyBack);
            break;
        case 1:
            g(width, height, source, target, copyBack);
            break;
        case 2:
            ApplySobelHueFilter(width, height, source, target, copyBack);
            break;
        default:
            throw new LimitFault();
        }
    }
}
