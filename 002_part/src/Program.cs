/*
 * Applies a 3x3 filter to a width-by-height image of 32-bit pixels and writes a grey, fully opaque
 * result for every pixel. Each result reads only the first byte of the pixel and its eight
 * neighbours. The centre byte is weighted 19 and each neighbour −1, so the weights sum to 11. The
 * sum is clamped to 0..2805 and mapped through LookupTables.z, and that one byte fills the first
 * three bytes of the output pixel. Results go to a scratch or temporary buffer in a fixed order:
 * interior, side columns, top and bottom rows, then corners. Neighbours that fall outside the
 * image reuse the nearest edge pixel, and DispatchFilter3 picks this routine or zt by mode.
 */
using System;

internal sealed partial class EdgeFilter
{
    /// <summary>
    /// Reads from pixels and writes every output pixel once to output, which is scratch when given
    /// and a temporary NativeBuffer otherwise. Because writes go to output, every neighbour read
    /// sees the original input. A scratch that overlapped pixels would feed already-filtered values
    /// into later results. The result reaches pixels only through the copy at the end.
    /// </summary>
    private static unsafe void ApplyEdgeFilter3(int width, int height, uint* pixels, uint* scratch, bool copyBack)
    {
        int pixelCount;
        // Four-byte staging word for one output pixel; it is built through packedBytes and then
        // stored as a single uint.
        uint packed = 0;
        // Byte view of packed, so each channel byte can be set one at a time.
        byte* packedBytes;
        uint* target;
        // Either 0 or −1 (all bits set); it selects between the clamped sum and the 2805 limit
        // without a branch.
        int overMask;
        byte* center;
        byte* top;
        byte* bottom;
        byte* left;
        byte* topLeft;
        byte* bottomLeft;
        byte* right;
        byte* topRight;
        byte* bottomRight;
        int value;
        // Stays null when the caller supplies scratch; that null is later used to decide whether
        // to copy back and dispose.
        NativeBuffer buffer = null;
        uint* output;
        // These checks sit outside the try, so their IndexFault reaches the caller as is and is
        // not wrapped in FormatFault.
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        // Only pixels is required; a null scratch means a temporary buffer is allocated below.
        if (pixels == null)
        {
            throw new IndexFault();
        }
        // Any failure from here on disposes the temporary buffer and is rethrown wrapped in
        // FormatFault, including the EmptyFault below.
        try
        {
            // Number of output pixels; each pixel takes 4 bytes, which is why byte offsets below
            // use width << 2.
            pixelCount = width * height;
            if (scratch == null)
            {
                // Byte size pixelCount*4 rounded up to a multiple of 4096. Shifting right then
                // left by 12 clears the low 12 bits. For 1000 pixels, 4000 rounds down to 0, which
                // differs from 4000, so 4096 is requested. For 1024 pixels, 4096 is unchanged.
                buffer = BufferAllocator.dhx((pixelCount << 2 >> 12 << 12 == pixelCount << 2) ? (pixelCount << 2) : ((pixelCount << 2 >> 12 << 12) + 4096), false);
                if (buffer == null)
                {
                    throw new EmptyFault();
                }
                // The buffer's dhc value is used as the start of the pixelCount-element output
                // array.
                output = (uint*)(void*)buffer.dhc;
            }
            else
            {
                // Caller-supplied scratch must hold at least pixelCount uints, because every index
                // from 0 to pixelCount-1 is written.
                output = scratch;
            }
            // Each result is written into this byte view. Byte 0 gets the table value, bytes 1 and
            // 2 copy it, and byte 3 is 255. The whole word then goes to output in one store.
            packedBytes = (byte*)(&packed);
            // The interior exists only when both sides are at least 3, so each of the nine
            // neighbours is a real pixel here.
            if (width >= 3 && height >= 3)
            {
                // First interior output is row 1, column 1, and the nine read pointers start on
                // the 3x3 block around it.
                target = output + width + 1;
                // topLeft, left and bottomLeft point at column 0 of rows 0, 1 and 2. The top,
                // centre and bottom pointers sit 4 bytes to the right, and the right-hand pointers
                // 4 bytes further.
                topLeft = (byte*)pixels;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = (byte*)((nint)topLeft + 4);
                center = (byte*)((nint)left + 4);
                bottom = (byte*)((nint)bottomLeft + 4);
                topRight = (byte*)((nint)top + 4);
                right = (byte*)((nint)center + 4);
                bottomRight = (byte*)((nint)bottom + 4);
                // One pass per interior row and width-2 steps per row; all nine pointers move in
                // lockstep.
                for (int y = 0; y < height - 2; y++)
                {
                    for (int x = 0; x < width - 2; x++)
                    {
                        // The centre is shifted by 4 and by 2 and then minus itself: 16c+4c−c =
                        // 19c, less the eight neighbours. With all nine at 100 this gives 1900−800
                        // = 1100. Centre 255 with zero neighbours gives 4845, and centre 0 with
                        // neighbours 255 gives −2040.
                        value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                        // Clamps negatives to 0 without a branch. For −2040, the arithmetic shift
                        // gives −1, whose complement 0 masks the value away. For non-negative
                        // values the shift gives 0 and the complement −1 keeps the value.
                        value = (~(value >> 31) & value);
                        // Subtraction binds tighter than the shift, so this is (2805 − value) >>
                        // 31. For 4845 it is −1 because the difference is negative. For 1100 it is
                        // 0.
                        overMask = 2805 - value >> 31;
                        // Takes 2805 when overMask is −1, otherwise keeps value, so the table
                        // index always stays within 0..2805.
                        value = (~overMask & value) | (overMask & 2805);
                        *packedBytes = global::LookupTables.z[value];
                        *(packedBytes + 1) = *packedBytes;
                        *(packedBytes + 2) = *packedBytes;
                        *(packedBytes + 3) = byte.MaxValue;
                        *target = packed;
                        // Each read pointer moves by 4 bytes, one pixel, matching the one-pixel
                        // step of target.
                        target++;
                        topLeft = (byte*)topLeft + 4;
                        left = (byte*)left + 4;
                        bottomLeft = (byte*)bottomLeft + 4;
                        top = (byte*)top + 4;
                        center = (byte*)center + 4;
                        bottom = (byte*)bottom + 4;
                        topRight = (byte*)topRight + 4;
                        right = (byte*)right + 4;
                        bottomRight = (byte*)bottomRight + 4;
                    }
                    // After width-2 steps the pointers sit two pixels short of the next row's
                    // start, and target is on the last column. Skipping 2 pixels puts the pointers
                    // on column 0 of the next row and target on column 1 of the next interior row.
                    target += 2;
                    topLeft = (byte*)topLeft + 8;
                    left = (byte*)left + 8;
                    bottomLeft = (byte*)bottomLeft + 8;
                    top = (byte*)top + 8;
                    center = (byte*)center + 8;
                    bottom = (byte*)bottom + 8;
                    topRight = (byte*)topRight + 8;
                    right = (byte*)right + 8;
                    bottomRight = (byte*)bottomRight + 8;
                }
            }
            // Side columns, rows 1 to height-2; the corners are left to the final block.
            if (height >= 3)
            {
                if (width >= 2)
                {
                    // Left column starting at row 1, column 0. The missing left neighbours are
                    // replaced by the centre column: topLeft equals top, and so on. An edge pixel
                    // therefore counts its own column twice.
                    target = output + width;
                    topLeft = (byte*)pixels;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = (byte*)((nint)top + 4);
                    right = (byte*)((nint)center + 4);
                    bottomRight = (byte*)((nint)bottom + 4);
                    // Moves down one row per step: target by width pixels and the read pointers by
                    // width*4 bytes. The replicated pointers are rebuilt from the new left-hand
                    // ones.
                    for (int row = 0; row < height - 2; row++)
                    {
                        value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                        value = (~(value >> 31) & value);
                        overMask = 2805 - value >> 31;
                        value = (~overMask & value) | (overMask & 2805);
                        *packedBytes = global::LookupTables.z[value];
                        *(packedBytes + 1) = *packedBytes;
                        *(packedBytes + 2) = *packedBytes;
                        *(packedBytes + 3) = byte.MaxValue;
                        *target = packed;
                        target += width;
                        topLeft = (byte*)topLeft + (width << 2);
                        left = (byte*)left + (width << 2);
                        bottomLeft = (byte*)bottomLeft + (width << 2);
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = (byte*)((nint)top + 4);
                        right = (byte*)((nint)center + 4);
                        bottomRight = (byte*)((nint)bottom + 4);
                    }
                    // Right column: target is row 1, column width-1, found as the start of row 2
                    // minus 4 bytes.
                    target = (uint*)((byte*)(output + (width << 1)) - 4);
                    // topRight is the last pixel of row 0. The missing right-hand neighbours reuse
                    // the centre column, and the left-hand pointers sit 4 bytes before it.
                    topRight = (byte*)((byte*)(pixels + width) - 4);
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = (byte*)((nint)top - 4);
                    left = (byte*)((nint)center - 4);
                    bottomLeft = (byte*)((nint)bottom - 4);
                    // Same downward walk as the left column, with the left-hand pointers rebuilt 4
                    // bytes before the right-hand ones each row.
                    for (int row = 0; row < height - 2; row++)
                    {
                        value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                        value = (~(value >> 31) & value);
                        overMask = 2805 - value >> 31;
                        value = (~overMask & value) | (overMask & 2805);
                        *packedBytes = global::LookupTables.z[value];
                        *(packedBytes + 1) = *packedBytes;
                        *(packedBytes + 2) = *packedBytes;
                        *(packedBytes + 3) = byte.MaxValue;
                        *target = packed;
                        target += width;
                        topRight = (byte*)topRight + (width << 2);
                        right = (byte*)right + (width << 2);
                        bottomRight = (byte*)bottomRight + (width << 2);
                        top = topRight;
                        center = right;
                        bottom = bottomRight;
                        topLeft = (byte*)((nint)top - 4);
                        left = (byte*)((nint)center - 4);
                        bottomLeft = (byte*)((nint)bottom - 4);
                    }
                }
                else
                {
                    // A width of 1 makes each row a single pixel, so one uint step moves down one
                    // row. Output starts at row 1, and left, centre and right all share one pixel
                    // per row.
                    target = output + 1;
                    topLeft = (byte*)pixels;
                    left = (byte*)((nint)topLeft + 4);
                    bottomLeft = (byte*)((nint)left + 4);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                    // Advancing every pointer by 4 bytes here moves down a full row because width
                    // is 1.
                    for (int row = 0; row < height - 2; row++)
                    {
                        value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                        value = (~(value >> 31) & value);
                        overMask = 2805 - value >> 31;
                        value = (~overMask & value) | (overMask & 2805);
                        *packedBytes = global::LookupTables.z[value];
                        *(packedBytes + 1) = *packedBytes;
                        *(packedBytes + 2) = *packedBytes;
                        *(packedBytes + 3) = byte.MaxValue;
                        *target = packed;
                        target++;
                        topLeft = (byte*)topLeft + 4;
                        left = (byte*)left + 4;
                        bottomLeft = (byte*)bottomLeft + 4;
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top;
                        right = center;
                        bottomRight = bottom;
                    }
                }
            }
            // Top and bottom rows, columns 1 to width-2; the corners are again skipped.
            if (width >= 3)
            {
                if (height >= 2)
                {
                    // Top row from column 1. The missing row above reuses row 0, so topLeft/left,
                    // top/centre and topRight/right are pairwise equal.
                    target = output + 1;
                    topLeft = (byte*)pixels;
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = (byte*)((nint)topLeft + 4);
                    center = top;
                    bottom = (byte*)((nint)bottomLeft + 4);
                    topRight = (byte*)((nint)top + 4);
                    right = topRight;
                    bottomRight = (byte*)((nint)bottom + 4);
                    // Walks right one pixel per step, rebuilding the row-0 duplicates from topLeft
                    // and the row-1 pointers from bottomLeft.
                    for (int column = 0; column < width - 2; column++)
                    {
                        value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                        value = (~(value >> 31) & value);
                        overMask = 2805 - value >> 31;
                        value = (~overMask & value) | (overMask & 2805);
                        *packedBytes = global::LookupTables.z[value];
                        *(packedBytes + 1) = *packedBytes;
                        *(packedBytes + 2) = *packedBytes;
                        *(packedBytes + 3) = byte.MaxValue;
                        *target = packed;
                        target++;
                        topLeft = (byte*)topLeft + 4;
                        left = topLeft;
                        bottomLeft = (byte*)bottomLeft + 4;
                        top = (byte*)((nint)topLeft + 4);
                        center = top;
                        bottom = (byte*)((nint)bottomLeft + 4);
                        topRight = (byte*)((nint)top + 4);
                        right = topRight;
                        bottomRight = (byte*)((nint)bottom + 4);
                    }
                    // Bottom row: target is row height-1, column 1.
                    target = (uint*)((byte*)(output + (width * height - width)) + 4);
                    // Read pointers start at row height-2. The missing row below reuses row
                    // height-1, so each bottom pointer equals its middle-row pointer.
                    topLeft = (byte*)((byte*)(pixels + (width * height - (width << 1))));
                    left = topLeft + (width << 2);
                    bottomLeft = left;
                    top = (byte*)((nint)topLeft + 4);
                    center = (byte*)((nint)left + 4);
                    bottom = center;
                    topRight = (byte*)((nint)top + 4);
                    right = (byte*)((nint)center + 4);
                    bottomRight = right;
                    // Walks across the bottom row the same way as the top row.
                    for (int column = 0; column < width - 2; column++)
                    {
                        value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                        value = (~(value >> 31) & value);
                        overMask = 2805 - value >> 31;
                        value = (~overMask & value) | (overMask & 2805);
                        *packedBytes = global::LookupTables.z[value];
                        *(packedBytes + 1) = *packedBytes;
                        *(packedBytes + 2) = *packedBytes;
                        *(packedBytes + 3) = byte.MaxValue;
                        *target = packed;
                        target++;
                        topLeft = (byte*)topLeft + 4;
                        left = (byte*)left + 4;
                        bottomLeft = left;
                        top = (byte*)((nint)topLeft + 4);
                        center = (byte*)((nint)left + 4);
                        bottom = center;
                        topRight = (byte*)((nint)top + 4);
                        right = (byte*)((nint)center + 4);
                        bottomRight = right;
                    }
                }
                else
                {
                    // With a single row, the rows above and below both reuse row 0, so each
                    // column's three pointers coincide.
                    target = output + 1;
                    topLeft = (byte*)pixels;
                    left = topLeft;
                    bottomLeft = left;
                    top = (byte*)((nint)topLeft + 4);
                    center = top;
                    bottom = center;
                    topRight = (byte*)((nint)top + 4);
                    right = topRight;
                    bottomRight = right;
                    for (int column = 0; column < width - 2; column++)
                    {
                        value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                        value = (~(value >> 31) & value);
                        overMask = 2805 - value >> 31;
                        value = (~overMask & value) | (overMask & 2805);
                        *packedBytes = global::LookupTables.z[value];
                        *(packedBytes + 1) = *packedBytes;
                        *(packedBytes + 2) = *packedBytes;
                        *(packedBytes + 3) = byte.MaxValue;
                        *target = packed;
                        target++;
                        topLeft = (byte*)topLeft + 4;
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
            // Corners need at least 2x2; the three branches below cover a 1x1 image, a single
            // column and a single row.
            if (width >= 2 && height >= 2)
            {
                // Top-left corner at output[0]: missing pixels above and to the left reuse row 0
                // and column 0.
                target = output;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = (byte*)((nint)top + 4);
                right = topRight;
                bottomRight = (byte*)((nint)bottom + 4);
                value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                value = (~(value >> 31) & value);
                overMask = 2805 - value >> 31;
                value = (~overMask & value) | (overMask & 2805);
                *packedBytes = global::LookupTables.z[value];
                *(packedBytes + 1) = *packedBytes;
                *(packedBytes + 2) = *packedBytes;
                *(packedBytes + 3) = byte.MaxValue;
                *target = packed;
                // Top-right corner at index width-1, with the right-hand and upper pointers folded
                // onto the last column and row 0.
                target = (uint*)((byte*)(output + width) - 4);
                topRight = (byte*)((byte*)(pixels + width) - 4);
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = (byte*)((nint)top - 4);
                left = topLeft;
                bottomLeft = (byte*)((nint)bottom - 4);
                value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                value = (~(value >> 31) & value);
                overMask = 2805 - value >> 31;
                value = (~overMask & value) | (overMask & 2805);
                *packedBytes = global::LookupTables.z[value];
                *(packedBytes + 1) = *packedBytes;
                *(packedBytes + 2) = *packedBytes;
                *(packedBytes + 3) = byte.MaxValue;
                *target = packed;
                // Bottom-left corner at index width*height − width: row height-2 supplies the
                // upper pointers and row height-1 is repeated below.
                target = output + width * height - width;
                topLeft = (byte*)((byte*)(pixels + (width * height - (width << 1))));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = (byte*)((nint)top + 4);
                right = (byte*)((nint)center + 4);
                bottomRight = right;
                value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                value = (~(value >> 31) & value);
                overMask = 2805 - value >> 31;
                value = (~overMask & value) | (overMask & 2805);
                *packedBytes = global::LookupTables.z[value];
                *(packedBytes + 1) = *packedBytes;
                *(packedBytes + 2) = *packedBytes;
                *(packedBytes + 3) = byte.MaxValue;
                *target = packed;
                // Bottom-right corner at index width*height − 1, reached as one pixel before the
                // end of output.
                target = (uint*)((byte*)(output + width * height) - 4);
                topRight = (byte*)((byte*)(pixels + (width * height - width)) - 4);
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = center;
                topLeft = (byte*)((nint)top - 4);
                left = (byte*)((nint)center - 4);
                bottomLeft = left;
                value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                value = (~(value >> 31) & value);
                overMask = 2805 - value >> 31;
                value = (~overMask & value) | (overMask & 2805);
                *packedBytes = global::LookupTables.z[value];
                *(packedBytes + 1) = *packedBytes;
                *(packedBytes + 2) = *packedBytes;
                *(packedBytes + 3) = byte.MaxValue;
                *target = packed;
            }
            else if (width == 1 && height == 1)
            {
                // A 1x1 image reads the one pixel nine times.
                target = output;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top;
                right = topRight;
                bottomRight = right;
                // All nine pointers are equal, so the sum is 19c − 8c = 11c. For c = 200 this is
                // 2200, which passes through unclamped; for c = 255 it is exactly 2805.
                value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                value = (~(value >> 31) & value);
                overMask = 2805 - value >> 31;
                value = (~overMask & value) | (overMask & 2805);
                *packedBytes = global::LookupTables.z[value];
                *(packedBytes + 1) = *packedBytes;
                *(packedBytes + 2) = *packedBytes;
                *(packedBytes + 3) = byte.MaxValue;
                *target = packed;
            }
            else if (width == 1)
            {
                // Single column of height ≥ 2: top pixel first, using row 1 (4 bytes on) for every
                // lower neighbour.
                target = output;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = (byte*)((nint)left + 4);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;
                value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                value = (~(value >> 31) & value);
                overMask = 2805 - value >> 31;
                value = (~overMask & value) | (overMask & 2805);
                *packedBytes = global::LookupTables.z[value];
                *(packedBytes + 1) = *packedBytes;
                *(packedBytes + 2) = *packedBytes;
                *(packedBytes + 3) = byte.MaxValue;
                *target = packed;
                // Bottom pixel of the single column at index height-1, with row height-2 above it
                // and itself repeated below.
                target = output + width * height - width;
                topLeft = (byte*)((byte*)(pixels + (width * height - (width << 1))));
                left = (byte*)((nint)topLeft + 4);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top;
                right = center;
                bottomRight = right;
                value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                value = (~(value >> 31) & value);
                overMask = 2805 - value >> 31;
                value = (~overMask & value) | (overMask & 2805);
                *packedBytes = global::LookupTables.z[value];
                *(packedBytes + 1) = *packedBytes;
                *(packedBytes + 2) = *packedBytes;
                *(packedBytes + 3) = byte.MaxValue;
                *target = packed;
            }
            else
            {
                // Single row of width ≥ 2: the left end pixel, with column 1 as every right-hand
                // neighbour.
                target = output;
                topLeft = (byte*)pixels;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = (byte*)((nint)top + 4);
                right = topRight;
                bottomRight = right;
                value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                value = (~(value >> 31) & value);
                overMask = 2805 - value >> 31;
                value = (~overMask & value) | (overMask & 2805);
                *packedBytes = global::LookupTables.z[value];
                *(packedBytes + 1) = *packedBytes;
                *(packedBytes + 2) = *packedBytes;
                *(packedBytes + 3) = byte.MaxValue;
                *target = packed;
                // The right end pixel at index width-1, with column width-2 as every left-hand
                // neighbour.
                target = (uint*)((byte*)(output + width) - 4);
                topRight = (byte*)((byte*)(pixels + width) - 4);
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = center;
                topLeft = (byte*)((nint)top - 4);
                left = topLeft;
                bottomLeft = left;
                value = ((0 - *topLeft - *top - *topRight - *left) + ((*center << 4) + (*center << 2) - *center) - *right - *bottomLeft - *bottom - *bottomRight);
                value = (~(value >> 31) & value);
                overMask = 2805 - value >> 31;
                value = (~overMask & value) | (overMask & 2805);
                *packedBytes = global::LookupTables.z[value];
                *(packedBytes + 1) = *packedBytes;
                *(packedBytes + 2) = *packedBytes;
                *(packedBytes + 3) = byte.MaxValue;
                *target = packed;
            }
            // Results are copied into pixels whenever the temporary buffer was used, since it is
            // freed next. With a caller scratch they are copied only when copyBack is set;
            // otherwise they stay in scratch.
            if (copyBack || buffer != null)
            {
                // Copies every one of the pixelCount values, so all of pixels is replaced, corners
                // included.
                for (int index = 0; index < pixelCount; index++)
                {
                    pixels[index] = output[index];
                }
            }
            // The temporary buffer is disposed only after the copy back, because output still
            // points into it until then.
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
        }
        catch (Exception error)
        {
            // The buffer is released on failure as well, so an allocation made above is not left
            // behind when an exception escapes.
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
            // The original exception is passed in as the cause.
            throw new FormatFault(error);
        }
    }

    /// <summary>
    /// Checks mode, then hands all other arguments unchanged to the selected routine.
    /// </summary>
    private static unsafe void DispatchFilter3(int mode, int width, int height, uint* pixels, uint* scratch, bool copyBack)
    {
        // Only modes 0, 1 and 2 are accepted; anything else is rejected before any pixel is
        // touched.
        if (mode < 0 || mode > 2)
        {
            throw new IndexFault();
        }
        int selected = mode;
        switch (selected)
        {
        // Modes 0 and 1 make the same call with the same arguments.
        case 0:
            zt(width, height, pixels, scratch, copyBack);
            break;
        case 1:
            zt(width, height, pixels, scratch, copyBack);
            break;
        // Mode 2 runs the 3x3 filter above.
        case 2:
            ApplyEdgeFilter3(width, height, pixels, scratch, copyBack);
            break;
        default:
            throw new LimitFault();
        }
    }
}
