internal sealed partial class SobelEdgeFilter3 {
    /// <summary>
    /// Computes a gradient magnitude from the byte at offset 3 of each 32-bit source pixel and
    /// stores it at the same offset of the matching destination pixel, with the other three bytes
    /// zero. Both buffers are read as width*height pixels in row-major order with no row padding.
    /// The image is split into disjoint regions so that, for every size from 1x1 up, each
    /// destination pixel is written exactly once: the interior, four edge strips, the corners, and
    /// special shapes for images one pixel wide or one pixel tall. Neighbors that fall outside the
    /// image are replaced by the nearest border pixel.
    /// </summary>
    private static unsafe void ApplySobelEdges2(int width, int height, uint* source,
        uint* destination) {
    // pixel is the output word reused for every write, and pixelBytes aliases its four bytes. Only
    // the byte at offset 3 is ever set, so bytes 0 to 2 stay zero for the whole call. Offset 3 is
    // in memory order, so which bits of the uint it maps to depends on the machine's byte order.
    uint pixel = 0u;
    byte* pixelBytes = ((byte*)(&pixel));
    // All checks run before any read or write, so a rejected call leaves destination untouched. A
    // zero or negative size and a null buffer all throw the same exception type.
    if (width < 1) {
        throw new InvalidArgumentException();
    }
    if (height < 1) {
        throw new InvalidArgumentException();
    }
    // Only null is rejected here. Every pixel read or written below lies within width*height
    // pixels of its base pointer, so each buffer must hold at least that many.
    if (source == null) {
        throw new InvalidArgumentException();
    }
    if (destination == null) {
        throw new InvalidArgumentException();
    }
    // Interior pass. It needs a full 3x3 neighborhood, so it runs only when both dimensions are at
    // least 3, and it covers rows 1..height-2 and columns 1..width-2.
    if ((width >= 3) && (height >= 3)) {
        // The nine byte pointers form the 3x3 window around the pixel that target addresses,
        // starting at row 1, column 1. Each source row is width*4 bytes, so in a 5-pixel-wide
        // image left starts 20 bytes after topLeft and bottomLeft starts 40 bytes after it.
        uint* target = (destination + width + 1);
        byte* topLeft = ((byte*)source);
        byte* left = (topLeft + (width * 4));
        byte* bottomLeft = (left + (width * 4));
        byte* top = (topLeft + 4);
        byte* center = (left + 4);
        byte* bottom = (bottomLeft + 4);
        byte* topRight = (top + 4);
        byte* right = (center + 4);
        byte* bottomRight = (bottom + 4);
        // There are height-2 rows of width-2 pixels each; a 5x4 image gives 2 rows of 3 pixels.
        for (int row = 0; (row < (height - 2)); row = (row + 1)) {
            for (int column = 0; (column < (width - 2)); column = (column + 1)) {
                // Vertical response from the offset-3 byte: the row below minus the row above.
                // Corners are weighted by 3, as (v<<1)+v, and the middle pixel by 7, as (v<<3)-v.
                // With bytes in 0..255 the result lies in -3315..3315, because 3+7+3 = 13 and
                // 13*255 = 3315.
                int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                // Horizontal response: the left column minus the right column, with the same 3 and
                // 7 weights, so it also lies in -3315..3315. The center pixel is used by neither
                // sum.
                int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                {
                    // Branchless absolute value. The arithmetic shift gives -1 for a negative
                    // value and 0 otherwise, which selects either -gradientY or gradientY. For
                    // -40, sign is -1 and the result is 40; for 40, sign is 0 and 40 passes
                    // through. This keeps the SquareTable index non-negative.
                    int sign = gradientY >> 31;
                    gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
                }
                {
                    // Same absolute-value step for gradientX, giving an index in 0..3315.
                    int sign = gradientX >> 31;
                    gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
                }
                // The two absolute responses index SquareTable, and the entries are added as uint.
                // The clamp that follows bounds the SqrtByteTable index whatever those entries
                // hold.
                uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
                {
                    // Branchless clamp to 65535. For a sum below 65535, sum-65535 wraps to a value
                    // whose int cast is negative, so sign is -1 and sum is kept. For a sum from
                    // 65535 up to 2^31+65534, sign is 0 and 65535 is chosen. For example, 100
                    // stays 100, while for 70000 the difference 4465 is positive and the result is
                    // 65535.
                    int sign = ((int)(sum - 65535)) >> 31;
                    sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
                }
                // Writing magnitude through pixelBytes and then storing pixel puts it at offset 3
                // of the destination word. That is the same offset it was read from in source.
                byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
                pixelBytes[3] = magnitude;
                (*target) = pixel;
                // target and every window pointer move one pixel (4 bytes) right together, which
                // keeps the window centered on the pixel target addresses.
                target = (target + 1);
                left = (left + 4);
                topLeft = (topLeft + 4);
                bottomLeft = (bottomLeft + 4);
                center = (center + 4);
                top = (top + 4);
                bottom = (bottom + 4);
                right = (right + 4);
                topRight = (topRight + 4);
                bottomRight = (bottomRight + 4);
            }
            // After width-2 steps, the window's left column sits at column width-2. Skipping two
            // more pixels moves it to column 0 of the next row and moves target to column 1 of
            // that row, passing over the border pixels that other passes write. For width 5,
            // topLeft moves 3*4 + 8 = 20 bytes, exactly one row.
            target = (target + 2);
            topLeft = (topLeft + 8);
            left = (left + 8);
            bottomLeft = (bottomLeft + 8);
            top = (top + 8);
            center = (center + 8);
            bottom = (bottom + 8);
            topRight = (topRight + 8);
            right = (right + 8);
            bottomRight = (bottomRight + 8);
        }
    }
    // Left and right edge columns for rows 1..height-2. These need a row above and a row below,
    // hence height of at least 3.
    if ((height >= 3)) {
        if ((width >= 2)) {
            // Left column: target starts at row 1, column 0. The column outside the image is
            // replaced by column 0, so topLeft, left and bottomLeft alias top, center and bottom.
            // gradientX therefore becomes column 0 minus column 1.
            uint* target = (destination + width);
            byte* topLeft = ((byte*)source);
            byte* left = (topLeft + (width * 4));
            byte* bottomLeft = (left + (width * 4));
            byte* top = topLeft;
            byte* center = left;
            byte* bottom = bottomLeft;
            byte* topRight = (top + 4);
            byte* right = (center + 4);
            byte* bottomRight = (bottom + 4);
            // One step per row from 1 to height-2; the window moves down instead of right.
            for (int row = 0; (row < (height - 2)); row = (row + 1)) {
                int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                {
                    int sign = gradientY >> 31;
                    gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
                }
                {
                    int sign = gradientX >> 31;
                    gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
                }
                uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
                {
                    int sign = ((int)(sum - 65535)) >> 31;
                    sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
                }
                byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
                pixelBytes[3] = magnitude;
                (*target) = pixel;
                // Moves down one row. All pointers advance by width pixels (width*4 bytes), and
                // the aliased pointers are re-derived so the left side keeps sharing column 0.
                target = (target + width);
                topLeft = (topLeft + (width * 4));
                left = (left + (width * 4));
                bottomLeft = (bottomLeft + (width * 4));
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = (top + 4);
                right = (center + 4);
                bottomRight = (bottom + 4);
            }
            // Right column: target starts at row 1, column width-1. The window is anchored at row
            // 0, column width-1; source + width - 1 is uint arithmetic, so it counts pixels, not
            // bytes. The missing column to the right is replaced by column width-1, so topRight,
            // right and bottomRight alias top, center and bottom, and the left side reads column
            // width-2.
            target = (destination + (width * 2) - 1);
            topRight = ((byte*)(source + width - 1));
            right = (topRight + (width * 4));
            bottomRight = (right + (width * 4));
            top = topRight;
            center = right;
            bottom = bottomRight;
            topLeft = (top - 4);
            left = (center - 4);
            bottomLeft = (bottom - 4);
            for (int row = 0; (row < (height - 2)); row = (row + 1)) {
                int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                {
                    int sign = gradientY >> 31;
                    gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
                }
                {
                    int sign = gradientX >> 31;
                    gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
                }
                uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
                {
                    int sign = ((int)(sum - 65535)) >> 31;
                    sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
                }
                byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
                pixelBytes[3] = magnitude;
                (*target) = pixel;
                // Same row step as the left column. Here the left-side pointers are re-derived 4
                // bytes before the shared right column.
                target = (target + width);
                topRight = (topRight + (width * 4));
                right = (right + (width * 4));
                bottomRight = (bottomRight + (width * 4));
                top = topRight;
                center = right;
                bottom = bottomRight;
                topLeft = (top - 4);
                left = (center - 4);
                bottomLeft = (bottom - 4);
            }
        }
        else {
            // Width is 1 and height is at least 3, so each row is a single pixel: one row is 4
            // bytes, and target advances by 1 per row. All three window columns coincide on that
            // pixel, so gradientX is always 0 and only the rows above and below count. target
            // starts at row 1.
            uint* target = (destination + 1);
            byte* topLeft = ((byte*)source);
            byte* left = (topLeft + 4);
            byte* bottomLeft = (left + 4);
            byte* top = topLeft;
            byte* center = left;
            byte* bottom = bottomLeft;
            byte* topRight = top;
            byte* right = center;
            byte* bottomRight = bottom;
            for (int row = 0; (row < (height - 2)); row = (row + 1)) {
                int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                {
                    int sign = gradientY >> 31;
                    gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
                }
                {
                    int sign = gradientX >> 31;
                    gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
                }
                uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
                {
                    int sign = ((int)(sum - 65535)) >> 31;
                    sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
                }
                byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
                pixelBytes[3] = magnitude;
                (*target) = pixel;
                // Steps one pixel down the single column, re-deriving every column alias so all
                // three columns stay on that pixel.
                target = (target + 1);
                topLeft = (topLeft + 4);
                left = (left + 4);
                bottomLeft = (bottomLeft + 4);
                top = topLeft;
                center = left;
                bottom = bottomLeft;
                topRight = top;
                right = center;
                bottomRight = bottom;
            }
        }
    }
    // Top and bottom edge rows for columns 1..width-2. These need a column on each side, hence
    // width of at least 3.
    if ((width >= 3)) {
        if ((height >= 2)) {
            // Top row: target starts at row 0, column 1. The missing row above is replaced by row
            // 0, so the top pointers alias the middle ones, and gradientY becomes row 1 minus row
            // 0.
            uint* target = (destination + 1);
            byte* topLeft = ((byte*)source);
            byte* left = topLeft;
            byte* bottomLeft = (left + (width * 4));
            byte* top = (topLeft + 4);
            byte* center = top;
            byte* bottom = (bottomLeft + 4);
            byte* topRight = (top + 4);
            byte* right = topRight;
            byte* bottomRight = (bottom + 4);
            // One step per column from 1 to width-2 along the edge row.
            for (int column = 0; (column < (width - 2)); column = (column + 1)) {
                int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                {
                    int sign = gradientY >> 31;
                    gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
                }
                {
                    int sign = gradientX >> 31;
                    gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
                }
                uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
                {
                    int sign = ((int)(sum - 65535)) >> 31;
                    sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
                }
                byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
                pixelBytes[3] = magnitude;
                (*target) = pixel;
                // Steps one pixel right. The aliases are re-derived from topLeft and bottomLeft so
                // the top and middle window rows stay on row 0.
                target = (target + 1);
                topLeft = (topLeft + 4);
                left = topLeft;
                bottomLeft = (bottomLeft + 4);
                top = (topLeft + 4);
                center = top;
                bottom = (bottomLeft + 4);
                topRight = (top + 4);
                right = topRight;
                bottomRight = (bottom + 4);
            }
            // Bottom row: target is row height-1, column 1 (index width*height - width + 1), and
            // topLeft starts at row height-2, column 0. The missing row below is replaced by row
            // height-1, so the bottom pointers alias the middle ones, and gradientY becomes row
            // height-1 minus row height-2.
            target = (destination + (width * height) - width + 1);
            topLeft = ((byte*)(source + (width * height) - (width * 2)));
            left = (topLeft + (width * 4));
            bottomLeft = left;
            top = (topLeft + 4);
            center = (left + 4);
            bottom = center;
            topRight = (top + 4);
            right = (center + 4);
            bottomRight = right;
            for (int column = 0; (column < (width - 2)); column = (column + 1)) {
                int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                {
                    int sign = gradientY >> 31;
                    gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
                }
                {
                    int sign = gradientX >> 31;
                    gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
                }
                uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
                {
                    int sign = ((int)(sum - 65535)) >> 31;
                    sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
                }
                byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
                pixelBytes[3] = magnitude;
                (*target) = pixel;
                // Steps one pixel right, keeping the bottom window row on the same pixels as the
                // middle row.
                target = (target + 1);
                topLeft = (topLeft + 4);
                left = (left + 4);
                bottomLeft = left;
                top = (topLeft + 4);
                center = (left + 4);
                bottom = center;
                topRight = (top + 4);
                right = (center + 4);
                bottomRight = right;
            }
        }
        else {
            // Height is 1 and width is at least 3, so all three window rows are row 0 and
            // gradientY is always 0. Only the columns on either side contribute. Columns 0 and
            // width-1 are left for the last branch.
            uint* target = (destination + 1);
            byte* topLeft = ((byte*)source);
            byte* left = topLeft;
            byte* bottomLeft = left;
            byte* top = (topLeft + 4);
            byte* center = top;
            byte* bottom = center;
            byte* topRight = (top + 4);
            byte* right = topRight;
            byte* bottomRight = right;
            for (int column = 0; (column < (width - 2)); column = (column + 1)) {
                int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
                {
                    int sign = gradientY >> 31;
                    gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
                }
                {
                    int sign = gradientX >> 31;
                    gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
                }
                uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
                {
                    int sign = ((int)(sum - 65535)) >> 31;
                    sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
                }
                byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
                pixelBytes[3] = magnitude;
                (*target) = pixel;
                // Steps one pixel right, re-deriving the row aliases from topLeft so every window
                // row stays on row 0.
                target = (target + 1);
                topLeft = (topLeft + 4);
                left = topLeft;
                bottomLeft = left;
                top = (topLeft + 4);
                center = top;
                bottom = center;
                topRight = (top + 4);
                right = topRight;
                bottomRight = right;
            }
        }
    }
    // None of the earlier passes writes a corner pixel, so each of the four is done here once,
    // with both of its missing sides replaced by border pixels. For a 2x2 image these four writes
    // are the whole output.
    if (((width >= 2) && (height >= 2))) {
        // Top-left corner: the row above and the column before the image both map onto row 0,
        // column 0. Only the pixel itself, its right neighbor, the pixel below and the diagonal
        // one are read.
        uint* target = destination;
        byte* topLeft = ((byte*)source);
        byte* left = topLeft;
        byte* bottomLeft = (left + (width * 4));
        byte* top = topLeft;
        byte* center = top;
        byte* bottom = bottomLeft;
        byte* topRight = (top + 4);
        byte* right = topRight;
        byte* bottomRight = (bottom + 4);
        int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        {
            int sign = gradientY >> 31;
            gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
        }
        {
            int sign = gradientX >> 31;
            gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
        }
        uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
        {
            int sign = ((int)(sum - 65535)) >> 31;
            sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
        }
        byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
        pixelBytes[3] = magnitude;
        (*target) = pixel;
        // Top-right corner at index width-1. It is anchored on source + width - 1 and reads column
        // width-2 on its left and row 1 below.
        target = (destination + width - 1);
        topRight = ((byte*)(source + width - 1));
        right = topRight;
        bottomRight = (right + (width * 4));
        top = topRight;
        center = top;
        bottom = bottomRight;
        topLeft = (top - 4);
        left = topLeft;
        bottomLeft = (bottom - 4);
        gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        {
            int sign = gradientY >> 31;
            gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
        }
        {
            int sign = gradientX >> 31;
            gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
        }
        sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
        {
            int sign = ((int)(sum - 65535)) >> 31;
            sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
        }
        magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
        pixelBytes[3] = magnitude;
        (*target) = pixel;
        // Bottom-left corner at row height-1, column 0. topLeft starts at row height-2, and the
        // row below and the column before the image reuse row height-1 and column 0.
        target = (destination + (width * height) - width);
        topLeft = ((byte*)(source + (width * height) - (width * 2)));
        left = (topLeft + (width * 4));
        bottomLeft = left;
        top = topLeft;
        center = left;
        bottom = center;
        topRight = (top + 4);
        right = (center + 4);
        bottomRight = right;
        gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        {
            int sign = gradientY >> 31;
            gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
        }
        {
            int sign = gradientX >> 31;
            gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
        }
        sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
        {
            int sign = ((int)(sum - 65535)) >> 31;
            sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
        }
        magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
        pixelBytes[3] = magnitude;
        (*target) = pixel;
        // Bottom-right corner, the last pixel (index width*height - 1). topRight is row height-2,
        // column width-1; the only real neighbors read are column width-2 and row height-2.
        target = (destination + (width * height) - 1);
        topRight = ((byte*)(source + (width * height) - width - 1));
        right = (topRight + (width * 4));
        bottomRight = right;
        top = topRight;
        center = right;
        bottom = center;
        topLeft = (top - 4);
        left = (center - 4);
        bottomLeft = left;
        gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        {
            int sign = gradientY >> 31;
            gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
        }
        {
            int sign = gradientX >> 31;
            gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
        }
        sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
        {
            int sign = ((int)(sum - 65535)) >> 31;
            sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
        }
        magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
        pixelBytes[3] = magnitude;
        (*target) = pixel;
    }
    else if (((width == 1) && (height == 1))) {
        // A 1x1 image: all nine pointers alias the single pixel, so both responses cancel to 0.
        // The output is the SqrtByteTable entry at the clamped SquareTable[0] + SquareTable[0].
        uint* target = destination;
        byte* topLeft = ((byte*)source);
        byte* left = topLeft;
        byte* bottomLeft = left;
        byte* top = topLeft;
        byte* center = top;
        byte* bottom = center;
        byte* topRight = top;
        byte* right = topRight;
        byte* bottomRight = right;
        int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        {
            int sign = gradientY >> 31;
            gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
        }
        {
            int sign = gradientX >> 31;
            gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
        }
        uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
        {
            int sign = ((int)(sum - 65535)) >> 31;
            sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
        }
        byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
        pixelBytes[3] = magnitude;
        (*target) = pixel;
    }
    else if ((width == 1)) {
        // Width is 1 and height is at least 2. Only the first and last pixels are written here;
        // any pixels between come from the single-column pass. The first pixel's window uses rows
        // 0 and 1, with every column on the pixel itself.
        uint* target = destination;
        byte* topLeft = ((byte*)source);
        byte* left = topLeft;
        byte* bottomLeft = (left + 4);
        byte* top = topLeft;
        byte* center = top;
        byte* bottom = bottomLeft;
        byte* topRight = top;
        byte* right = topRight;
        byte* bottomRight = bottom;
        int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        {
            int sign = gradientY >> 31;
            gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
        }
        {
            int sign = gradientX >> 31;
            gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
        }
        uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
        {
            int sign = ((int)(sum - 65535)) >> 31;
            sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
        }
        byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
        pixelBytes[3] = magnitude;
        (*target) = pixel;
        // With width 1, width*height - width equals height-1, the last pixel. topLeft is row
        // height-2 and left is 4 bytes on, at row height-1, which also serves as the bottom row.
        // For height 2 this is pixel 1, reading pixels 0 and 1.
        target = (destination + (width * height) - width);
        topLeft = ((byte*)(source + (width * height) - (width * 2)));
        left = (topLeft + 4);
        bottomLeft = left;
        top = topLeft;
        center = left;
        bottom = center;
        topRight = top;
        right = center;
        bottomRight = right;
        gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        {
            int sign = gradientY >> 31;
            gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
        }
        {
            int sign = gradientX >> 31;
            gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
        }
        sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
        {
            int sign = ((int)(sum - 65535)) >> 31;
            sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
        }
        magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
        pixelBytes[3] = magnitude;
        (*target) = pixel;
    }
    else {
        // Remaining case: height is 1 and width is at least 2. Only columns 0 and width-1 are
        // written here; any columns between come from the single-row pass. Column 0 reads itself
        // and column 1, with every row on row 0.
        uint* target = destination;
        byte* topLeft = ((byte*)source);
        byte* left = topLeft;
        byte* bottomLeft = left;
        byte* top = topLeft;
        byte* center = top;
        byte* bottom = center;
        byte* topRight = (top + 4);
        byte* right = topRight;
        byte* bottomRight = right;
        int gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        int gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        {
            int sign = gradientY >> 31;
            gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
        }
        {
            int sign = gradientX >> 31;
            gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
        }
        uint sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
        {
            int sign = ((int)(sum - 65535)) >> 31;
            sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
        }
        byte magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
        pixelBytes[3] = magnitude;
        (*target) = pixel;
        // Last pixel of the single row: it reads column width-2 for the left side and itself for
        // every other position. For width 2 it reads pixels 0 and 1, the same pixels as the first
        // write.
        target = (destination + width - 1);
        topRight = ((byte*)(source + width - 1));
        right = topRight;
        bottomRight = right;
        top = topRight;
        center = top;
        bottom = center;
        topLeft = (top - 4);
        left = topLeft;
        bottomLeft = left;
        gradientY = -(((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(top + 3)) << 3) - (*(top + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) + (((*(bottom + 3)) << 3) - (*(bottom + 3))) + (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        gradientX = (((*(topLeft + 3)) << 1) + (*(topLeft + 3))) - (((*(topRight + 3)) << 1) + (*(topRight + 3))) + (((*(left + 3)) << 3) - (*(left + 3))) - (((*(right + 3)) << 3) - (*(right + 3))) + (((*(bottomLeft + 3)) << 1) + (*(bottomLeft + 3))) - (((*(bottomRight + 3)) << 1) + (*(bottomRight + 3)));
        {
            int sign = gradientY >> 31;
            gradientY = (sign & (-gradientY)) | ((~sign) & gradientY);
        }
        {
            int sign = gradientX >> 31;
            gradientX = (sign & (-gradientX)) | ((~sign) & gradientX);
        }
        sum = (ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX]);
        {
            int sign = ((int)(sum - 65535)) >> 31;
            sum = ((uint)((~sign) & 65535)) | (((uint)sign) & sum);
        }
        magnitude = ImageLookupTables.SqrtByteTable[((int)sum)];
        pixelBytes[3] = magnitude;
        (*target) = pixel;
    }
    }
}
