/*
 * Computes an edge-strength image from the byte at index 3 of every 32-bit source pixel, and
 * writes one output pixel for each input pixel. For each pixel it forms four weighted 3x3
 * differences (vertical, horizontal, diagonal and anti-diagonal) using weights 3 and 19, with zero
 * weight on the centre. It takes their absolute values and combines each perpendicular pair
 * through ImageLookupTables.SquareTable and SqrtByteTable, then keeps the larger of the two pair
 * results. Nine byte pointers describe the neighbourhood. The interior is swept first, then the
 * left and right columns, the top and bottom rows and the corners; each section aims the pointers
 * so that any neighbour outside the image falls back on the nearest edge row or column. Every
 * output pixel is written exactly once, with the result in byte 3 and zero in bytes 0 to 2.
 */
#pragma warning disable CC0004, CC0007, CC0011, CC0021, CS1030, CS0169
internal sealed unsafe partial class EdgeDetector
{
    /// <summary>
    /// Throws InvalidArgumentException unless width and height are at least 1 and both pointers are
    /// non-null. Both buffers are walked as width*height row-major uints with no padding between
    /// rows, so each must hold at least that many. They must be separate buffers, because
    /// neighbours are read from src after earlier outputs have already been stored.
    /// </summary>
    private static void DetectEdges(int width, int height, uint *src, uint *dst)
    {
        // Scratch output pixel. Bytes 0 to 2 are zeroed here and never touched again, while byte 3
        // is rewritten for each output, so every stored pixel carries only the edge value in byte
        // 3.
        uint pixel = 0;
        // Once set below, this points at the bytes of pixel, so byte 3 can be written directly
        // without shifting or masking the whole uint.
        byte *pixelBytes = null;
        // Write cursor into dst. Each section below places it on the first output pixel that
        // section handles and moves it in step with the neighbourhood pointers.
        uint* outPtr = null;
        // Hold the two gradients of the current pair, first signed and then as absolute values;
        // the straight pair and the diagonal pair both reuse them.
        int gradA = 0, gradB = 0;
        byte magnitude = 0;
        // Sum of the two table squares for one pair. It is clamped to 65535 before it is used as
        // an index into SqrtByteTable.
        uint sum = 0;
        // Byte pointers into src, named by their position around the output pixel; only byte 3 of
        // each is read. Where a neighbour would lie outside the image, a section makes two or
        // three of these names point at the same pixel.
        byte *center = null, top = null, bottom = null, left = null, topLeft = null, bottomLeft = null, right = null, topRight = null, bottomRight = null;
        // Sizes below 1 are rejected before any pointer arithmetic, so every branch below may
        // assume at least one row and one column.
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        // Only nullness is checked here; guaranteeing that each buffer holds at least width*height
        // uints is left to the caller.
        if (src == null)
            throw new InvalidArgumentException();
        if (dst == null)
            throw new InvalidArgumentException();
        // Aliases pixel's storage as bytes. Index 3 is the fourth byte in memory order, the same
        // position that is read from every source pixel.
        pixelBytes = (byte*)&pixel;
        // Mask for the branch-free steps. An arithmetic right shift by 31 makes it -1 when the
        // shifted value is negative and 0 otherwise.
        var sign = 0;
        // Interior pass, covering only pixels whose eight neighbours all lie inside the image:
        // rows 1 to height-2 and columns 1 to width-2.
        if (width >= 3 && height >= 3)
        {
            // The first interior output is row 1, column 1, which is index width+1.
            outPtr = &dst[width + 1];
            // The three left-column pointers start at column 0 of rows 0, 1 and 2. These are byte
            // pointers, so one row is width * sizeof(uint) bytes.
            topLeft = (byte*)src; left = topLeft + width * sizeof(uint); bottomLeft = left + width * sizeof(uint);
            // Each middle and right pointer is the pointer to its left plus one pixel, which
            // completes the 3x3 block around row 1, column 1.
            top = topLeft + sizeof(uint); center = left + sizeof(uint); bottom = bottomLeft + sizeof(uint); topRight = top + sizeof(uint); right = center + sizeof(uint); bottomRight = bottom + sizeof(uint);
            // Runs height-2 times; for height 5 it visits rows 1, 2 and 3.
            for (int row = 0; row < height - 2; row++)
            {
                // Runs width-2 times per row, covering columns 1 to width-2.
                for (int col = 0; col < width - 2; col++)
                {
                    //Vertical gradient
                    gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                        (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                    //Horizontal gradient
                    gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                        -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    // Branch-free absolute value of gradA (line above) and of gradB. With sign -1,
                    // sign & -g yields -g and ~sign & g yields 0; with sign 0 the roles swap. For
                    // -57 the result is 57. Each kernel's positive weights sum to 25 and so do its
                    // negative weights, so an absolute gradient never exceeds 25*255 = 6375, and
                    // SquareTable must cover indices 0 to 6375.
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    // Combines the vertical and horizontal strengths as the sum of their
                    // SquareTable entries. For example, a row of 10s above and a row of 50s below
                    // give gradA = -25*10 + 25*50 = 1000 and gradB = 0.
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    // Clamps sum to at most 65535 without a branch. When sum is smaller, sum -
                    // 65535 wraps to a large uint that is negative as an int, so sign is -1 and
                    // sum is kept. For sum = 70000 the difference is 4465, sign is 0, and sum
                    // becomes 65535.
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    // Because of the clamp on the line above, this index always lies within
                    // 0..65535.
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // The straight pair's result is parked in byte 3 of pixel, because gradA,
                    // gradB, sum and magnitude are all overwritten by the diagonal pair below.
                    pixelBytes[3] = magnitude;
                    //Diagonal gradient
                    gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                        (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                    //Anti-diagonal gradient
                    gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                        -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    // The diagonal kernels put weight 19 on the two corners along their diagonal
                    // and weight 3 on the edge pixels next to those corners, so the same
                    // absolute-value step and the same 0..6375 bound apply.
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    // Same squaring and adding as for the straight pair, now applied to the two
                    // diagonal strengths.
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    // Same saturation at 65535 as for the straight pair, so SqrtByteTable is never
                    // indexed past 65535.
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // Keeps the larger of the two pair results. Since pixelBytes[3] - magnitude
                    // lies in -255..255, sign is -1 only when the stored value is smaller, and
                    // then magnitude replaces it. With 40 stored and 90 new, 40 - 90 = -50 gives
                    // sign -1 and byte 3 becomes 90. Ties keep the stored value.
                    sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                    *outPtr = pixel;
                    // Slides the write cursor and all nine neighbourhood pointers one pixel right.
                    // They must move together, or the kernel would read a skewed window.
                    outPtr++; left += sizeof(uint); topLeft += sizeof(uint); bottomLeft += sizeof(uint); center += sizeof(uint); top += sizeof(uint); bottom += sizeof(uint);
                    right += sizeof(uint); topRight += sizeof(uint); bottomRight += sizeof(uint);
                }
                // After width-2 columns, two more pixels skip the last column of this row and the
                // first column of the next, landing the window on column 1 of the next row. The
                // step is 2 * sizeof(uint) for the byte pointers and 2 for outPtr, which is a uint
                // pointer.
                outPtr += 2; topLeft += 2 * sizeof(uint); left += 2 * sizeof(uint); bottomLeft += 2 * sizeof(uint); top += 2 * sizeof(uint); center += 2 * sizeof(uint); bottom += 2 * sizeof(uint);
                topRight += 2 * sizeof(uint); right += 2 * sizeof(uint); bottomRight += 2 * sizeof(uint);
            }
        }
        // Left and right edge columns for rows 1 to height-2, the rows that have a real row above
        // and below.
        if (height >= 3)
        {
            // With at least two columns, the left and right edges are distinct columns, and each
            // has a real neighbour on its inner side.
            if (width >= 2)
            {
                // Left-column output starts at row 1, column 0, which is index width.
                outPtr = &dst[width + 0];
                topLeft = (byte*)src; left = topLeft + width * sizeof(uint); bottomLeft = left + width * sizeof(uint);
                // top, center and bottom alias the left-hand pointers, so the column outside the
                // image is replaced by column 0 itself, and only the right column reads column 1.
                top = topLeft + 0; center = left + 0; bottom = bottomLeft + 0; topRight = top + sizeof(uint); right = center + sizeof(uint); bottomRight = bottom + sizeof(uint);
                // One output per row. Each pass steps a whole row down instead of one pixel right.
                for (int row = 0; row < height - 2; row++)
                {
                    //Vertical gradient
                    gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                        (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                    //Horizontal gradient
                    gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                        -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    // Example for a column-0 pixel: if column 0 holds 100 and column 1 holds 20 on
                    // all three rows, gradB was 25*100 - 25*20 = 2000 before this step, and gradA
                    // was 0.
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    pixelBytes[3] = magnitude;
                    //Diagonal gradient
                    gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                        (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                    //Anti-diagonal gradient
                    gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                        -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // Same larger-of-two rule as in the interior; the chosen byte goes out with
                    // the rest of pixel on the next line.
                    sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                    *outPtr = pixel;
                    // Moves outPtr and every pointer down by width pixels, staying in column 0.
                    outPtr += width; topLeft += width * sizeof(uint); left += width * sizeof(uint); bottomLeft += width * sizeof(uint); center += width * sizeof(uint); top += width * sizeof(uint); bottom += width * sizeof(uint);
                    right += width * sizeof(uint); topRight += width * sizeof(uint); bottomRight += width * sizeof(uint);
                }
                // Right column: output starts at row 1, column width-1 (index 2*width-1), and the
                // right-hand pointers start on column width-1 of rows 0, 1 and 2.
                outPtr = &dst[width + width - 1]; topRight = (byte*)&src[width - 1]; right = topRight + width * sizeof(uint); bottomRight = right + width * sizeof(uint);
                // Mirror of the left-column setup. The centre column aliases the right column and
                // the left column is one pixel back at column width-2, so the column past the
                // right edge is replaced by column width-1.
                top = topRight + 0; center = right + 0; bottom = bottomRight + 0; topLeft = top - sizeof(uint); left = center - sizeof(uint); bottomLeft = bottom - sizeof(uint);
                // Again one output per row, rows 1 to height-2.
                for (int row = 0; row < height - 2; row++)
                {
                    //Vertical gradient
                    gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                        (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                    //Horizontal gradient
                    gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                        -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // As in the interior, the straight pair's result waits in byte 3 while the
                    // diagonal pair reuses the gradient variables.
                    pixelBytes[3] = magnitude;
                    //Diagonal gradient
                    gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                        (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                    //Anti-diagonal gradient
                    gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                        -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // Keeps the larger of the two pair magnitudes for this right-edge pixel.
                    sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                    *outPtr = pixel;
                    // Only the three right-hand pointers are stepped down a row; the other six are
                    // rebuilt from them on the next line, which keeps the aliasing exact.
                    outPtr += width; topRight += width * sizeof(uint); right += width * sizeof(uint); bottomRight += width * sizeof(uint);
                    top = topRight + 0; center = right + 0; bottom = bottomRight + 0; topLeft = top - sizeof(uint); left = center - sizeof(uint); bottomLeft = bottom - sizeof(uint);
                }
            }
            else
            {
                //width<2
                outPtr = &dst[1];
                // Single column with at least three rows. outPtr starts at row 1 and topLeft at
                // row 0; because width is 1, one pixel step is one row.
                topLeft = (byte*)src;
                // left and bottomLeft are one and two pixels further on (rows 1 and 2), and every
                // other pointer aliases the left pointer of its row. The horizontal gradient is
                // therefore always 0, the vertical one is 25*(row below - row above), and both
                // diagonals are 22*(row below - row above).
                left = topLeft + sizeof(uint); bottomLeft = left + sizeof(uint); top = topLeft; center = left; bottom = bottomLeft; topRight = top; right = center; bottomRight = bottom;
                // Covers rows 1 to height-2 of the single column.
                for (int row = 0; row < height - 2; row++)
                {
                    //Vertical gradient
                    gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                        (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                    //Horizontal gradient
                    gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                        -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // Here the straight pair reduces to the vertical strength alone, because gradB
                    // is always 0 in a single column.
                    pixelBytes[3] = magnitude;
                    //Diagonal gradient
                    gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                        (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                    //Anti-diagonal gradient
                    gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                        -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // When the rows above and below are equal, all four gradients are 0 and both
                    // pairs give the tables' value for a flat area.
                    sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                    *outPtr = pixel;
                    // Moves down one row, which is one pixel when width is 1, then re-aliases the
                    // remaining pointers onto the new row pointers.
                    outPtr += 1; topLeft += 1 * sizeof(uint); left += 1 * sizeof(uint); bottomLeft += 1 * sizeof(uint); top = topLeft; center = left; bottom = bottomLeft; topRight = top; right = center;
                    bottomRight = bottom;
                }
            }
        }
        // Top and bottom edge rows for columns 1 to width-2, the columns that have a real column
        // on each side.
        if (width >= 3)
        {
            // With at least two rows, the top and bottom rows are distinct.
            if (height >= 2)
            {
                // Top-row output starts at row 0, column 1, which is index 1.
                outPtr = &dst[1];
                // The upper window row aliases the middle row, which is row 0 (left = topLeft,
                // center = top, right = topRight), so the row above the image is replaced by row
                // 0. The lower window row is row 1.
                topLeft = (byte*)src; left = topLeft; bottomLeft = left + width * sizeof(uint); top = topLeft + sizeof(uint); center = top; bottom = bottomLeft + sizeof(uint); topRight = top + sizeof(uint); right = topRight; bottomRight = bottom + sizeof(uint);
                // Runs width-2 times along row 0.
                for (int col = 0; col < width - 2; col++)
                {
                    //Vertical gradient
                    gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                        (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                    //Horizontal gradient
                    gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                        -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // The vertical strength here compares row 0 with row 1 only, since the upper
                    // and middle window rows coincide.
                    pixelBytes[3] = magnitude;
                    //Diagonal gradient
                    gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                        (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                    //Anti-diagonal gradient
                    gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                        -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // Same larger-of-two selection between the straight and diagonal pairs.
                    sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                    *outPtr = pixel;
                    // Steps one pixel right; the aliases are rebuilt from topLeft and bottomLeft
                    // rather than stepped one by one.
                    outPtr += 1; topLeft += 1 * sizeof(uint); left = topLeft; bottomLeft += 1 * sizeof(uint); top = topLeft + sizeof(uint); center = top; bottom = bottomLeft + sizeof(uint); topRight = top + sizeof(uint);
                    right = topRight; bottomRight = bottom + sizeof(uint);
                }
                // Bottom row: output starts at column 1 of the last row (index width*height -
                // width + 1). topLeft starts at column 0 of row height-2, because width << 1 is
                // 2*width.
                outPtr = &dst[(int)(width * height) - width + 1]; topLeft = (byte*)&src[width * height - (width << 1)]; left = topLeft + width * sizeof(uint); bottomLeft = left; top = topLeft + sizeof(uint); center = left + sizeof(uint);
                // The lower window row aliases the middle row, which is the last row, so the row
                // below the image is replaced by row height-1.
                bottom = center; topRight = top + sizeof(uint); right = center + sizeof(uint); bottomRight = right;
                // Runs width-2 times along the last row.
                for (int col = 0; col < width - 2; col++)
                {
                    //Vertical gradient
                    gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                        (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                    //Horizontal gradient
                    gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                        -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    // Example: with row height-2 all 200 and the last row all 0, gradA enters the
                    // line above as -25*200 = -5000 and leaves it as 5000; gradB is 0.
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // The straight-pair result for this bottom-row pixel is held in byte 3 while
                    // the diagonal pair is computed.
                    pixelBytes[3] = magnitude;
                    //Diagonal gradient
                    gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                        (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                    //Anti-diagonal gradient
                    gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                        -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // Picks the larger pair result for the bottom-row pixel.
                    sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                    *outPtr = pixel;
                    // Steps one pixel right along the last two rows and rebuilds the aliases.
                    outPtr += 1; topLeft += 1 * sizeof(uint); left += 1 * sizeof(uint); bottomLeft = left; top = topLeft + sizeof(uint); center = left + sizeof(uint); bottom = center; topRight = top + sizeof(uint); right = center + sizeof(uint);
                    bottomRight = right;
                }
            }
            else
            {
                //height<2
                outPtr = &dst[1];
                // Single row with at least three columns. All three window rows alias row 0, so
                // the vertical gradient is always 0, the horizontal one is 25*(left - right), and
                // both diagonals have absolute value 22*|left - right|.
                topLeft = (byte*)src; left = topLeft; bottomLeft = left; top = topLeft + sizeof(uint); center = top; bottom = center; topRight = top + sizeof(uint); right = topRight; bottomRight = right;
                // Covers columns 1 to width-2 of the single row.
                for (int col = 0; col < width - 2; col++)
                {
                    //Vertical gradient
                    gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                        (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                    //Horizontal gradient
                    gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                        -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // The straight pair reduces to the horizontal strength alone, because gradA is
                    // 0.
                    pixelBytes[3] = magnitude;
                    //Diagonal gradient
                    gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                        (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                    //Anti-diagonal gradient
                    gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                        -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                    //(Use table lookup for possible quickness.)
                    sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                    sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                    sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                    sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                    magnitude = ImageLookupTables.SqrtByteTable[sum];
                    // Since the horizontal strength (weight 25) is at least as large as the
                    // diagonal one (weight 22), the result here depends on how the tables map
                    // those two sums.
                    sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                    *outPtr = pixel;
                    // Steps one pixel right and rebuilds every pointer from topLeft.
                    outPtr += 1; topLeft += 1 * sizeof(uint); left = topLeft; bottomLeft = left; top = topLeft + sizeof(uint); center = top; bottom = center; topRight = top + sizeof(uint);
                    right = topRight; bottomRight = right;
                }
            }
        }
        // The four corners, each with two sides clamped. This branch needs two distinct rows and
        // two distinct columns.
        if (width >= 2 && height >= 2)
        {
            outPtr = &dst[0];
            topLeft = (byte*)src;
            // Top-left corner at dst[0]: topLeft, left, top and center all alias src[0]. The right
            // column reads src[1] and src[width+1], and bottom and bottomLeft read src[width].
            left = topLeft; bottomLeft = left + width * sizeof(uint); top = topLeft; center = top; bottom = bottomLeft; topRight = top + sizeof(uint); right = topRight; bottomRight = bottom + sizeof(uint);
            //Vertical gradient
            gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
            //Horizontal gradient
            gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            // Example for this corner: with 0 in row 0 and 100 in row 1, gradA = 22*100 + 3*100 =
            // 2500 and gradB = 22*0 - 22*0 + 3*100 - 3*100 = 0.
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // The corner's straight-pair result is held in byte 3 for the comparison below.
            pixelBytes[3] = magnitude;
            //Diagonal gradient
            gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
            //Anti-diagonal gradient
            gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // Larger of the two pair results for the top-left corner.
            sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
            *outPtr = pixel;
            // Top-right corner at dst[width-1]. The top, centre and right positions alias
            // src[width-1], and bottom and bottomRight read the same column one row down.
            outPtr = &dst[width - 1]; topRight = (byte*)&src[width - 1]; right = topRight; bottomRight = right + width * sizeof(uint); top = topRight; center = top; bottom = bottomRight;
            // The left column is column width-2 on rows 0 and 1; topLeft and left coincide because
            // the row above is clamped to row 0.
            topLeft = top - sizeof(uint); left = topLeft; bottomLeft = bottom - sizeof(uint);
            //Vertical gradient
            gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
            //Horizontal gradient
            gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // The straight-pair result for the top-right corner waits in byte 3 while the diagonal
            // pair is computed.
            pixelBytes[3] = magnitude;
            //Diagonal gradient
            gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
            //Anti-diagonal gradient
            gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // Larger of the two pair results for the top-right corner.
            sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
            *outPtr = pixel;
            // Bottom-left corner at index width*height - width, since the added (1 - 1) - 0 is
            // zero. topLeft is row height-2, column 0, and top aliases it; left, center, bottom
            // and bottomLeft all alias the corner pixel itself.
            outPtr = &dst[width * height - width + (1 - 1) - 0]; topLeft = (byte*)&src[width * height - (width << 1)]; left = topLeft + width * sizeof(uint); bottomLeft = left; top = topLeft;
            // The right column is column 1, with bottomRight equal to right because the row below
            // is clamped to the last row.
            center = left; bottom = center; topRight = top + sizeof(uint); right = center + sizeof(uint); bottomRight = right;
            //Vertical gradient
            gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
            //Horizontal gradient
            gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // The straight-pair result for the bottom-left corner waits in byte 3.
            pixelBytes[3] = magnitude;
            //Diagonal gradient
            gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
            //Anti-diagonal gradient
            gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // Larger of the two pair results for the bottom-left corner.
            sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
            *outPtr = pixel;
            // Bottom-right corner at the last index. topRight is row height-2, column width-1, and
            // top aliases it; right, center, bottom and bottomRight all alias the corner pixel.
            outPtr = &dst[width * height - 1]; topRight = (byte*)&src[width * height - width - 1]; right = topRight + width * sizeof(uint); bottomRight = right; top = topRight;
            // The left column is column width-2 on rows height-2 and height-1, with bottomLeft
            // equal to left.
            center = right; bottom = center; topLeft = top - sizeof(uint); left = center - sizeof(uint); bottomLeft = left;
            //Vertical gradient
            gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
            //Horizontal gradient
            gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // The straight-pair result for the last corner waits in byte 3.
            pixelBytes[3] = magnitude;
            //Diagonal gradient
            gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
            //Anti-diagonal gradient
            gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // Larger of the two pair results for the bottom-right corner.
            sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
            *outPtr = pixel;
        }
        else if (width == 1 && height == 1)
        {
            //width, height == 1
            outPtr = &dst[0];
            // 1x1 image: every pointer aliases the only pixel, so all four gradients are 0 and the
            // output is the tables' value for two zero gradients, the same as for a flat area.
            topLeft = (byte*)src; left = topLeft; bottomLeft = left; top = topLeft; center = top; bottom = center; topRight = top; right = topRight; bottomRight = right;
            //Vertical gradient
            gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
            //Horizontal gradient
            gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // Both gradients of the straight pair are 0 here, so this stores the flat-area value.
            pixelBytes[3] = magnitude;
            //Diagonal gradient
            gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
            //Anti-diagonal gradient
            gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
            //(Use table lookup for possible quickness.)
            sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
            sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
            sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
            sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
            magnitude = ImageLookupTables.SqrtByteTable[sum];
            // The diagonal pair is also 0, so the comparison keeps the same value.
            sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
            *outPtr = pixel;
        }
        else
        {
            // The remaining shapes have one dimension equal to 1 and the other at least 2, because
            // the corner branch and the 1x1 case were tested first.
            if (width == 1)
            {
                //width==1;
                outPtr = &dst[0];
                // Single column, top end. The upper and middle rows both alias src[0], the lower
                // row is src[1], and all three columns read the same pixel in each row.
                topLeft = (byte*)src; left = topLeft; bottomLeft = left + 1 * sizeof(uint); top = topLeft; center = top; bottom = bottomLeft; topRight = top; right = topRight; bottomRight = bottom;
                //Vertical gradient
                gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                    (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                //Horizontal gradient
                gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                    -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                //(Use table lookup for possible quickness.)
                sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                // Example: with src[0] = 30 and src[1] = 80, gradA was 25*(80 - 30) = 1250 and
                // gradB was 0 before this step.
                sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                magnitude = ImageLookupTables.SqrtByteTable[sum];
                pixelBytes[3] = magnitude;
                //Diagonal gradient
                gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                    (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                //Anti-diagonal gradient
                gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                    -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                //(Use table lookup for possible quickness.)
                sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                magnitude = ImageLookupTables.SqrtByteTable[sum];
                // In a single column the diagonals come out as 22*(below - above), so for equal
                // inputs the straight pair, weighted 25, carries the larger difference.
                sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                *outPtr = pixel;
                // Single column, bottom end at index height-1 (width*height - width with width 1).
                // topLeft is src[height-2], and the middle and lower rows both alias
                // src[height-1].
                outPtr = &dst[width * height - width + 0]; topLeft = (byte*)&src[width * height - (width << 1)]; left = topLeft + 1 * sizeof(uint); bottomLeft = left; top = topLeft; center = left; bottom = center;
                topRight = top; right = center; bottomRight = right;
                //Vertical gradient
                gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                    (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                //Horizontal gradient
                gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                    -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                //(Use table lookup for possible quickness.)
                sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                magnitude = ImageLookupTables.SqrtByteTable[sum];
                // The straight-pair result for the last pixel of the column waits in byte 3.
                pixelBytes[3] = magnitude;
                //Diagonal gradient
                gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                    (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                //Anti-diagonal gradient
                gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                    -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                //(Use table lookup for possible quickness.)
                sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                magnitude = ImageLookupTables.SqrtByteTable[sum];
                // Larger of the two pair results for the bottom end.
                sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                *outPtr = pixel;
            }
            else
            {
                //width>=2 && height==1
                outPtr = &dst[0];
                topLeft = (byte*)src;
                // Single row, left end. All three rows alias row 0; the left and centre columns
                // read src[0] and the right column reads src[1].
                left = topLeft; bottomLeft = left; top = topLeft; center = top; bottom = center; topRight = top + sizeof(uint); right = topRight; bottomRight = right;
                //Vertical gradient
                gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                    (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                //Horizontal gradient
                gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                    -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                //(Use table lookup for possible quickness.)
                sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                // Example: with src[0] = 200 and src[1] = 50, gradB was 25*(200 - 50) = 3750 and
                // gradA was 0 before this step.
                sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                magnitude = ImageLookupTables.SqrtByteTable[sum];
                pixelBytes[3] = magnitude;
                //Diagonal gradient
                gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                    (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                //Anti-diagonal gradient
                gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                    -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                //(Use table lookup for possible quickness.)
                sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                // For the same input, the diagonals give 22*(50 - 200) = -3300 and 22*(200 - 50) =
                // 3300, both 3300 after this step.
                sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                magnitude = ImageLookupTables.SqrtByteTable[sum];
                // Larger of the two pair results for the left end of the row.
                sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                *outPtr = pixel;
                // Single row, right end at index width-1. The centre and right columns alias
                // src[width-1], and the three rows are the same row.
                outPtr = &dst[width - 1]; topRight = (byte*)&src[width - 1]; right = topRight; bottomRight = right; top = topRight; center = top;
                // The left column is src[width-2], so the column past the right edge is replaced
                // by column width-1.
                bottom = center; topLeft = top - sizeof(uint); left = topLeft; bottomLeft = left;
                //Vertical gradient
                gradA = -(topLeft[3] * 2 + topLeft[3] * 1) + -(top[3] * 16 + top[3] * 4 - top[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) +
                    (bottomLeft[3] * 2 + bottomLeft[3] * 1) + (bottom[3] * 16 + bottom[3] * 4 - bottom[3] * 1) + (bottomRight[3] * 2 + bottomRight[3] * 1);
                //Horizontal gradient
                gradB = (topLeft[3] * 2 + topLeft[3] * 1) + -(topRight[3] * 2 + topRight[3] * 1) + (left[3] * 16 + left[3] * 4 - left[3] * 1) +
                    -(right[3] * 16 + right[3] * 4 - right[3] * 1) + (bottomLeft[3] * 2 + bottomLeft[3] * 1) + -(bottomRight[3] * 2 + bottomRight[3] * 1);
                //(Use table lookup for possible quickness.)
                sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                magnitude = ImageLookupTables.SqrtByteTable[sum];
                // The straight-pair result for the right end waits in byte 3.
                pixelBytes[3] = magnitude;
                //Diagonal gradient
                gradA = -(topLeft[3] * 16 + topLeft[3] * 4 - topLeft[3] * 1) + -(top[3] * 2 + top[3] * 1) + -(left[3] * 2 + left[3] * 1) +
                    (right[3] * 2 + right[3] * 1) + (bottom[3] * 2 + bottom[3] * 1) + (bottomRight[3] * 16 + bottomRight[3] * 4 - bottomRight[3] * 1);
                //Anti-diagonal gradient
                gradB = -(top[3] * 2 + top[3] * 1) + -(topRight[3] * 16 + topRight[3] * 4 - topRight[3] * 1) + (left[3] * 2 + left[3] * 1) +
                    -(right[3] * 2 + right[3] * 1) + (bottomLeft[3] * 16 + bottomLeft[3] * 4 - bottomLeft[3] * 1) + (bottom[3] * 2 + bottom[3] * 1);
                //(Use table lookup for possible quickness.)
                sign = gradA >> 31; gradA = (sign & -gradA) | (~sign & gradA);
                sign = gradB >> 31; gradB = (sign & -gradB) | (~sign & gradB);
                sum = ImageLookupTables.SquareTable[gradA] + ImageLookupTables.SquareTable[gradB];
                sign = (int)(sum - 65535) >> 31; sum = (uint)(~sign & 65535) | ((uint)sign & sum);
                magnitude = ImageLookupTables.SqrtByteTable[sum];
                // The same larger-of-two rule as every other position, so a single-row image is
                // also scored from both pairs.
                sign = (int)(pixelBytes[3] - magnitude) >> 31; pixelBytes[3] = (byte)((~sign & pixelBytes[3]) | (sign & magnitude));
                *outPtr = pixel;
            }
        }
    }
}
