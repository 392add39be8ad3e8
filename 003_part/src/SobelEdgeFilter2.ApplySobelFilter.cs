internal sealed partial class SobelEdgeFilter2 {
    /// <summary>
    /// Computes a Sobel-style gradient magnitude for each pixel of a width-by-height image stored
    /// row-major as 32-bit pixels, reading and writing only the byte at offset 3 of each pixel. The
    /// work is split by region: interior pixels, left and right columns, top and bottom rows, and
    /// corners, with single-row and single-column images handled in their own branches. At the
    /// borders, a neighbour that would lie outside the image is replaced by the nearest pixel of
    /// the same row or column. Together the branches write each destination pixel exactly once, for
    /// every size of at least 1x1.
    /// </summary>
    private static unsafe void ApplySobelFilter(int width, int height, uint* source, uint* destination) {
        // Output pixel template. It starts at zero and only byte 3 is ever changed, so bytes 0 to
        // 2 of every written pixel are zero.
        uint pixel = 0;
        byte* pixelBytes;
        uint* dst;
        int gradY;
        int gradX;
        byte magnitude;
        // These nine byte pointers name the 3x3 neighbourhood of the pixel being computed. Each
        // points at the first byte of a source pixel, and the sample is read at +3. At the borders
        // several of them alias the same pixel.
        byte* center;
        byte* top;
        byte* bottom;
        byte* left;
        byte* topLeft;
        byte* bottomLeft;
        byte* right;
        byte* topRight;
        byte* bottomRight;
        // mask is always 0 or -1 (all bits set), produced by an arithmetic right shift by 31, and
        // it picks between two values without a branch.
        int mask;
        uint sumSquares;
        // Both dimensions must be at least 1 and both pointers non-null, otherwise
        // InvalidArgumentException is thrown before anything is read or written.
        if (width < 1) {
            throw new InvalidArgumentException();
        }
        if (height < 1) {
            throw new InvalidArgumentException();
        }
        if (source == null) {
            throw new InvalidArgumentException();
        }
        if (destination == null) {
            throw new InvalidArgumentException();
        }
        // Byte view of pixel, so byte 3 can be set in place. Offset 3 is counted in memory order,
        // the same as the +3 used when reading source pixels.
        pixelBytes = (byte*)(void*)(&pixel);
        // Interior pass covers only pixels with a full 3x3 neighbourhood, that is rows 1 to
        // height-2 and columns 1 to width-2.
        if (width >= 3 && height >= 3) {
            // Starts at destination row 1, column 1. The source pointers start at rows 0, 1 and 2
            // and columns 0, 1 and 2, where one row is width << 2 bytes.
            dst = destination + width + 1;
            topLeft = (byte*)source;
            left = topLeft + (width << 2);
            bottomLeft = left + (width << 2);
            top = topLeft + 4;
            center = left + 4;
            bottom = bottomLeft + 4;
            topRight = top + 4;
            right = center + 4;
            bottomRight = bottom + 4;
            int i = 0;
            // Runs height-2 interior rows, each with width-2 pixels.
            while (i < height - 2) {
                int j = 0;
                while (j < width - 2) {
                    // gradY is the bottom row weighted 1,2,1 minus the top row weighted 1,2,1.
                    // gradX is the left column weighted 1,2,1 minus the right column. Each
                    // weighted sum is at most 4*255 = 1020, so both gradients lie in -1020..1020.
                    // Example: a top row of 10,20,10 and a bottom row of 40,40,40 give gradY = 160
                    // - 60 = 100.
                    gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
                    gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
                    // Branch-free absolute value. For gradY = -100, mask is -1 and the result is
                    // -gradY = 100. For gradY = 100, mask is 0 and gradY is kept. The result is
                    // 0..1020, which is the range of indices used for SquareTable.
                    mask = gradY >> 31;
                    gradY = (mask & -gradY) | (~mask & gradY);
                    mask = gradX >> 31;
                    gradX = (mask & -gradX) | (~mask & gradX);
                    // The SquareTable entries for |gradY| and |gradX| are added. The sum is then
                    // capped so that the index into SqrtByteTable is at most 65535.
                    sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
                    // Branch-free clamp. Below 65535, sumSquares - 65535 is negative, so mask is
                    // -1 and the sum is kept. At 65535 or more, mask is 0 and 65535 is used
                    // instead. Example: 70000 becomes 65535, while 5000 stays 5000.
                    mask = ((int)sumSquares - 65535) >> 31;
                    sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
                    // The table result is one byte and becomes byte 3 of the output pixel. The
                    // other bytes of pixel are still zero.
                    magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
                    pixelBytes[3] = magnitude;
                    *dst = pixel;
                    // dst and all nine pointers step one pixel (4 bytes) right together, so the
                    // neighbourhood stays aligned with the destination pixel.
                    dst++;
                    left = left + 4;
                    topLeft = topLeft + 4;
                    bottomLeft = bottomLeft + 4;
                    center = center + 4;
                    top = top + 4;
                    bottom = bottom + 4;
                    right = right + 4;
                    topRight = topRight + 4;
                    bottomRight = bottomRight + 4;
                    j++;
                }
                // Skips two pixels at the row change: the last column of this row and the first
                // column of the next row are not interior. Example with width 5: after columns 1
                // to 3, the left pointers sit at column 3, and +8 bytes moves them to column 0 of
                // the next row. Meanwhile dst moves from column 4 to column 1 of the next row.
                dst = dst + 2;
                topLeft = topLeft + 8;
                left = left + 8;
                bottomLeft = bottomLeft + 8;
                top = top + 8;
                center = center + 8;
                bottom = bottom + 8;
                topRight = topRight + 8;
                right = right + 8;
                bottomRight = bottomRight + 8;
                i++;
            }
        }
        // Left and right columns, rows 1 to height-2. This needs at least three rows for such rows
        // to exist.
        if (height >= 3) {
            if (width >= 2) {
                // The left column starts at row 1, column 0. Column 0 itself stands in for the
                // missing column to its left. Example: column 0 holding 50 and column 1 holding 10
                // in all three rows gives gradX = 200 - 40 = 160.
                dst = destination + width;
                topLeft = (byte*)source;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = top + 4;
                right = center + 4;
                bottomRight = bottom + 4;
                // Each step moves one row down. All pointers advance by width << 2 bytes and dst
                // by width pixels, and the aliased pointers are re-derived from the left-column
                // ones.
                for (int i = 0; i < height - 2; i++) {
                    gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
                    gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
                    mask = gradY >> 31;
                    gradY = (mask & -gradY) | (~mask & gradY);
                    mask = gradX >> 31;
                    gradX = (mask & -gradX) | (~mask & gradX);
                    sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
                    mask = ((int)sumSquares - 65535) >> 31;
                    sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
                    magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
                    pixelBytes[3] = magnitude;
                    *dst = pixel;
                    dst += width;
                    topLeft += width << 2;
                    left += width << 2;
                    bottomLeft += width << 2;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;
                }
                // Right column: destination + 2*width - 1 is row 1, last column (index 7 for width
                // 4). Column width-2 supplies the left neighbours, and the last column stands in
                // for the missing right ones.
                dst = (destination + (width << 1)) - 1;
                topRight = (byte*)((source + width) - 1);
                right = topRight + (width << 2);
                bottomRight = right + (width << 2);
                top = topRight;
                center = right;
                bottom = bottomRight;
                topLeft = top - 4;
                left = center - 4;
                bottomLeft = bottom - 4;
                // Same one-row step as for the left column, with the left-side pointers rebuilt 4
                // bytes before the right-side ones.
                for (int i = 0; i < height - 2; i++) {
                    gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
                    gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
                    mask = gradY >> 31;
                    gradY = (mask & -gradY) | (~mask & gradY);
                    mask = gradX >> 31;
                    gradX = (mask & -gradX) | (~mask & gradX);
                    sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
                    mask = ((int)sumSquares - 65535) >> 31;
                    sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
                    magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
                    pixelBytes[3] = magnitude;
                    *dst = pixel;
                    dst += width;
                    topRight += width << 2;
                    right += width << 2;
                    bottomRight += width << 2;
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = bottom - 4;
                }
            } else {
                // Width is 1 here, so one pixel is one row. destination + 1 is row 1, and source
                // rows 0, 1 and 2 are 4 bytes apart. Left and right neighbours are the pixel's own
                // column, so gradX is always 0 and only gradY contributes.
                dst = destination + 1;
                topLeft = (byte*)source;
                left = topLeft + 4;
                bottomLeft = left + 4;
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = top;
                right = center;
                bottomRight = bottom;
                for (int i = 0; i < height - 2; i++) {
                    gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
                    gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
                    mask = gradY >> 31;
                    gradY = (mask & -gradY) | (~mask & gradY);
                    mask = gradX >> 31;
                    gradX = (mask & -gradX) | (~mask & gradX);
                    sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
                    mask = ((int)sumSquares - 65535) >> 31;
                    sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
                    magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
                    pixelBytes[3] = magnitude;
                    *dst = pixel;
                    // Advancing 4 bytes moves all three rows down by one.
                    dst++;
                    topLeft = topLeft + 4;
                    left = left + 4;
                    bottomLeft = bottomLeft + 4;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                }
            }
        }
        // Top and bottom rows, columns 1 to width-2. This needs at least three columns.
        if (width >= 3) {
            if (height >= 2) {
                // The top row starts at column 1, and row 0 stands in for the missing row above.
                // gradY therefore compares row 1 with row 0. Example: row 0 all 10 and row 1 all
                // 30 give gradY = 120 - 40 = 80.
                dst = destination + 1;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft + 4;
                center = top;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;
                // Steps one pixel right along the row, rebuilding the aliased pointers from
                // topLeft and bottomLeft.
                for (int i = 0; i < width - 2; i++) {
                    gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
                    gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
                    mask = gradY >> 31;
                    gradY = (mask & -gradY) | (~mask & gradY);
                    mask = gradX >> 31;
                    gradX = (mask & -gradX) | (~mask & gradX);
                    sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
                    mask = ((int)sumSquares - 65535) >> 31;
                    sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
                    magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
                    pixelBytes[3] = magnitude;
                    *dst = pixel;
                    dst++;
                    topLeft = topLeft + 4;
                    left = topLeft;
                    bottomLeft = bottomLeft + 4;
                    top = topLeft + 4;
                    center = top;
                    bottom = bottomLeft + 4;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;
                }
                // The bottom row starts at row height-1, column 1. The source pointers start at
                // row height-2, and row height-1 also stands in for the missing row below. Example
                // with width 4 and height 3: dst index is 12 - 4 + 1 = 9, and topLeft is at source
                // pixel 12 - 8 = 4.
                dst = (((destination + (width * height)) - width) + 1);
                topLeft = (byte*)((source + (width * height)) - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft + 4;
                center = left + 4;
                bottom = center;
                topRight = top + 4;
                right = center + 4;
                bottomRight = right;
                // Steps one pixel right, rebuilding the aliases from topLeft and left.
                for (int i = 0; i < width - 2; i++) {
                    gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
                    gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
                    mask = gradY >> 31;
                    gradY = (mask & -gradY) | (~mask & gradY);
                    mask = gradX >> 31;
                    gradX = (mask & -gradX) | (~mask & gradX);
                    sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
                    mask = ((int)sumSquares - 65535) >> 31;
                    sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
                    magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
                    pixelBytes[3] = magnitude;
                    *dst = pixel;
                    dst++;
                    topLeft = topLeft + 4;
                    left = left + 4;
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = left + 4;
                    bottom = center;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = right;
                }
            } else {
                // Height is 1 here. All three rows alias row 0, so gradY is always 0 and only
                // gradX contributes.
                dst = destination + 1;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft + 4;
                center = top;
                bottom = center;
                topRight = top + 4;
                right = topRight;
                bottomRight = right;
                // Steps one pixel right, with every row pointer following its column.
                for (int i = 0; i < width - 2; i++) {
                    gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
                    gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
                    mask = gradY >> 31;
                    gradY = (mask & -gradY) | (~mask & gradY);
                    mask = gradX >> 31;
                    gradX = (mask & -gradX) | (~mask & gradX);
                    sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
                    mask = ((int)sumSquares - 65535) >> 31;
                    sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
                    magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
                    pixelBytes[3] = magnitude;
                    *dst = pixel;
                    dst++;
                    topLeft = topLeft + 4;
                    left = topLeft;
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = top;
                    bottom = center;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = right;
                }
            }
        }
        // Corners, when both dimensions are at least 2. Each corner repeats its own row and column
        // for the neighbours that fall outside.
        if (width >= 2 && height >= 2) {
            // Top-left corner: the neighbourhood uses only pixels (0,0), (0,1), (1,0) and (1,1).
            dst = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left + (width << 2);
            top = topLeft;
            center = top;
            bottom = bottomLeft;
            topRight = top + 4;
            right = topRight;
            bottomRight = bottom + 4;
            gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
            gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
            mask = gradY >> 31;
            gradY = (mask & -gradY) | (~mask & gradY);
            mask = gradX >> 31;
            gradX = (mask & -gradX) | (~mask & gradX);
            sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
            mask = ((int)sumSquares - 65535) >> 31;
            sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
            magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
            pixelBytes[3] = magnitude;
            *dst = pixel;
            // Top-right corner at destination + width - 1. Column width-2 supplies the left side,
            // and the last column repeats on the right.
            dst = (destination + width) - 1;
            topRight = (byte*)((source + width) - 1);
            right = topRight;
            bottomRight = right + (width << 2);
            top = topRight;
            center = top;
            bottom = bottomRight;
            topLeft = top - 4;
            left = topLeft;
            bottomLeft = bottom - 4;
            gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
            gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
            mask = gradY >> 31;
            gradY = (mask & -gradY) | (~mask & gradY);
            mask = gradX >> 31;
            gradX = (mask & -gradX) | (~mask & gradX);
            sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
            mask = ((int)sumSquares - 65535) >> 31;
            sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
            magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
            pixelBytes[3] = magnitude;
            *dst = pixel;
            // Bottom-left corner at destination + w*h - w, reading rows height-2 and height-1 of
            // columns 0 and 1. Example with width 3 and height 2: dst index is 3, and topLeft is
            // at source pixel 6 - 6 = 0.
            dst = (destination + (width * height)) - width;
            topLeft = (byte*)((source + (width * height)) - (width << 1));
            left = topLeft + (width << 2);
            bottomLeft = left;
            top = topLeft;
            center = left;
            bottom = center;
            topRight = top + 4;
            right = center + 4;
            bottomRight = right;
            gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
            gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
            mask = gradY >> 31;
            gradY = (mask & -gradY) | (~mask & gradY);
            mask = gradX >> 31;
            gradX = (mask & -gradX) | (~mask & gradX);
            sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
            mask = ((int)sumSquares - 65535) >> 31;
            sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
            magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
            pixelBytes[3] = magnitude;
            *dst = pixel;
            // Bottom-right corner, the last pixel. topRight is at row height-2, last column, which
            // is w*h - w - 1. Example with width 3 and height 2: source pixel 2, dst index 5.
            dst = (destination + (width * height)) - 1;
            topRight = (byte*)(((source + (width * height)) - width) - 1);
            right = topRight + (width << 2);
            bottomRight = right;
            top = topRight;
            center = right;
            bottom = center;
            topLeft = top - 4;
            left = center - 4;
            bottomLeft = left;
            gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
            gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
            mask = gradY >> 31;
            gradY = (mask & -gradY) | (~mask & gradY);
            mask = gradX >> 31;
            gradX = (mask & -gradX) | (~mask & gradX);
            sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
            mask = ((int)sumSquares - 65535) >> 31;
            sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
            magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
            pixelBytes[3] = magnitude;
            *dst = pixel;
        } else if (width == 1 && height == 1) {
            dst = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left;
            top = topLeft;
            center = top;
            bottom = center;
            topRight = top;
            right = topRight;
            bottomRight = right;
            gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
            gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
            mask = gradY >> 31;
            gradY = (mask & -gradY) | (~mask & gradY);
            mask = gradX >> 31;
            gradX = (mask & -gradX) | (~mask & gradX);
            sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
            mask = ((int)sumSquares - 65535) >> 31;
            sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
            magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
            pixelBytes[3] = magnitude;
            *dst = pixel;
        } else if (width == 1) {
            // Top pixel: row 0 stands in for the row above, and the row below is 4 bytes further
            // on.
            dst = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left + 4;
            top = topLeft;
            center = top;
            bottom = bottomLeft;
            topRight = top;
            right = topRight;
            bottomRight = bottom;
            gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
            gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
            mask = gradY >> 31;
            gradY = (mask & -gradY) | (~mask & gradY);
            mask = gradX >> 31;
            gradX = (mask & -gradX) | (~mask & gradX);
            sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
            mask = ((int)sumSquares - 65535) >> 31;
            sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
            magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
            pixelBytes[3] = magnitude;
            *dst = pixel;
            // With width 1, destination + w*h - w is the last pixel and source + w*h - 2w is row
            // height-2. left, at +4, is row height-1 and also stands in for the row below.
            dst = (destination + (width * height)) - width;
            topLeft = (byte*)((source + (width * height)) - (width << 1));
            left = topLeft + 4;
            bottomLeft = left;
            top = topLeft;
            center = left;
            bottom = center;
            topRight = top;
            right = center;
            bottomRight = right;
            gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
            gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
            mask = gradY >> 31;
            gradY = (mask & -gradY) | (~mask & gradY);
            mask = gradX >> 31;
            gradX = (mask & -gradX) | (~mask & gradX);
            sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
            mask = ((int)sumSquares - 65535) >> 31;
            sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
            magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
            pixelBytes[3] = magnitude;
            *dst = pixel;
        } else {
            // Left end: pixel 0 stands in for its missing left neighbour, and pixel 1 is the right
            // neighbour.
            dst = destination;
            topLeft = (byte*)source;
            left = topLeft;
            bottomLeft = left;
            top = topLeft;
            center = top;
            bottom = center;
            topRight = top + 4;
            right = topRight;
            bottomRight = right;
            gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
            gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
            mask = gradY >> 31;
            gradY = (mask & -gradY) | (~mask & gradY);
            mask = gradX >> 31;
            gradX = (mask & -gradX) | (~mask & gradX);
            sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
            mask = ((int)sumSquares - 65535) >> 31;
            sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
            magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
            pixelBytes[3] = magnitude;
            *dst = pixel;
            // Right end at the last pixel, with pixel width-2 as its left neighbour and itself
            // repeated on the right.
            dst = (destination + width) - 1;
            topRight = (byte*)((source + width) - 1);
            right = topRight;
            bottomRight = right;
            top = topRight;
            center = top;
            bottom = center;
            topLeft = top - 4;
            left = topLeft;
            bottomLeft = left;
            gradY = -*(topLeft + 3) + -(*(top + 3) << 1) + -*(topRight + 3) + *(bottomLeft + 3) + (*(bottom + 3) << 1) + *(bottomRight + 3);
            gradX = *(topLeft + 3) + -*(topRight + 3) + (*(left + 3) << 1) + -(*(right + 3) << 1) + *(bottomLeft + 3) + -*(bottomRight + 3);
            mask = gradY >> 31;
            gradY = (mask & -gradY) | (~mask & gradY);
            mask = gradX >> 31;
            gradX = (mask & -gradX) | (~mask & gradX);
            sumSquares = ImageLookupTables.SquareTable[gradY] + ImageLookupTables.SquareTable[gradX];
            mask = ((int)sumSquares - 65535) >> 31;
            sumSquares = (uint)((~mask & 65535) | ((uint)mask & sumSquares));
            magnitude = ImageLookupTables.SqrtByteTable[(int)sumSquares];
            pixelBytes[3] = magnitude;
            *dst = pixel;
        }
    }
}
