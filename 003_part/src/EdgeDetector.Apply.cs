internal sealed unsafe partial class EdgeDetector {
    // Writes into the fourth byte of each output pixel the stronger of two edge responses measured on the fourth byte of the source pixels; pixels outside the image are replaced by the nearest edge pixels.
    private static void Apply(int width, int height, uint* source, uint* destination) {
        // outputPixel is the staging value for one result, and outputBytes (set below) aliases its
        // four bytes. Only the fourth byte is ever assigned, so the other three keep their initial
        // zero: every destination pixel is written as three zero bytes plus one magnitude byte.
        // Each section below sets target and all nine window pointers before reading them, so
        // nothing carries over between sections except those zero bytes.
        uint outputPixel = 0; byte* outputBytes = null; uint* target = null; int gradientA = 0; int gradientB = 0; byte magnitude = 0;

        // Each pointer holds the first byte of one pixel in the 3x3 window, and [3] reads that
        // pixel's fourth byte. center moves with the others, but no kernel reads it, because all
        // four kernels give the middle pixel a weight of zero.
        byte* center = null; byte* top = null; byte* bottom = null;
        byte* left = null; byte* topLeft = null; byte* bottomLeft = null;
        byte* right = null; byte* topRight = null; byte* bottomRight = null;

        // mask is always 0 or -1 (all bits set) and drives the branch-free absolute value, clamp
        // and maximum steps. sumOfSquares holds the sum of the two SquareTable entries for one
        // gradient pair.
        int mask = 0; uint sumOfSquares = 0;

        // Sizes below 1 and null buffers throw before any memory is touched. Nothing else is
        // checked: the code indexes width*height source pixels and width*height destination pixels
        // in row-major order, so each buffer must hold that many. Destination pixels are written
        // while later source windows are still being read, so if the buffers overlap, results feed
        // back into later windows.
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();

        // outputPixel is a local, so its address can be taken without pinning. Writing
        // outputBytes[3] changes outputPixel itself, and outputPixel is then stored whole.
        outputBytes = (byte*)(&outputPixel);

        // Interior pass: rows 1 to height-2 and columns 1 to width-2, where all eight neighbors
        // exist; a 5x4 image gets 3x2 = 6 pixels here. Border pixels follow in a fixed order: left
        // and right columns, then top and bottom rows, then the corners or the ends of a single
        // row or column. Taken together, each destination pixel is written exactly once.
        if (width >= 3 && height >= 3) {
            // target starts at destination row 1, column 1, and the window's top-left is source
            // pixel 0. width<<2 is one row in bytes because each pixel is four bytes, so left is
            // row 1 and bottomLeft is row 2 of column 0.
            target = destination + width + 1; topLeft = (byte*)source; left = topLeft + (width << 2); bottomLeft = left + (width << 2);
            // The middle and right window columns lie 4 and 8 bytes further along the same three
            // rows.
            top = topLeft + 4; center = left + 4; bottom = bottomLeft + 4; topRight = top + 4; right = center + 4; bottomRight = bottom + 4;
            // Both loop counts are two less than the dimension, one for each border pixel left
            // out.
            for (int row = 0; row < height - 2; row++) {
                for (int column = 0; column < width - 2; column++) {
                    // First kernel pair. (x<<1)+x is 3x and (x<<4)+(x<<2) is 20x, so gradientA is
                    // the bottom row minus the top row, weighted 3, 20, 3. The next line's
                    // gradientB is the left column minus the right column with the same weights. A
                    // window with rows of 10, 50 and 90 gives gradientA = 26*(90-10) = 2080 and
                    // gradientB = 0. The weights on each side sum to 26, so every result lies
                    // within -6630..6630.
                    gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
                    gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

                    // Branch-free absolute value: x>>31 is -1 for negative x and 0 otherwise, so
                    // the mask picks -x or x. -2080 becomes 2080, and 2080 stays as it is.
                    // Afterwards both gradients lie in 0..6630, the index range used with
                    // SquareTable.
                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    // The two gradients are combined only through these table entries. Their sum
                    // then indexes SqrtByteTable, and that entry becomes the byte for this pair.
                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    // Clamp so the SqrtByteTable index never exceeds 65535. The shift gives -1
                    // only when the sum is below 65535, which keeps the sum; otherwise it gives 0,
                    // which replaces it. A sum of 40000 stays 40000, while 70000 or exactly 65535
                    // yields 65535.
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
                    // The first pair's byte is stored as the provisional result; the diagonal pair
                    // below can only raise it.
                    outputBytes[3] = magnitude;

                    // Second kernel pair, on the diagonals. gradientA is the bottom-right corner
                    // minus the top-left corner, weighted 20, plus the two pixels beside each
                    // corner, weighted 3. The next line's gradientB does the same from top-right
                    // to bottom-left. For the 10/50/90 window both come to 1840, for example
                    // -200-30-150+150+270+1800.
                    gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
                    gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

                    // Same absolute value and clamp as for the first pair, so both pairs are
                    // mapped the same way before they are compared.
                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

                    // Keep the larger byte without branching. Both operands promote to int, so the
                    // difference lies in -255..255, and its sign mask selects magnitude only when
                    // magnitude is larger. Stored 120 against 200 gives -80, mask -1, result 200.
                    // Stored 200 against 120 gives mask 0 and keeps 200. Equal values give the
                    // same byte either way.
                    mask = (int)((outputBytes[3] - magnitude) >> 31);
                    outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

                    *target = outputPixel; target++;
                    // All nine pointers slide one pixel right, matching the one-pixel step of
                    // target just above, so window and output stay aligned.
                    topLeft += 4; left += 4; bottomLeft += 4; center += 4; top += 4; bottom += 4; right += 4; topRight += 4; bottomRight += 4;
                }
                // After width-2 steps the window's left column sits at column width-2, and 8 more
                // bytes put it at column 0 of the next row. target likewise skips this row's right
                // border pixel and the next row's left border pixel. For width 5, topLeft ends at
                // pixel 3 and moves to pixel 5, which is row 1, column 0.
                target += 2; topLeft += 8; left += 8; bottomLeft += 8; top += 8; center += 8; bottom += 8; topRight += 8; right += 8; bottomRight += 8;
            }
        }

        // Left and right border columns, rows 1 to height-2. A missing neighbor column is replaced
        // by pointing the window's outside column at the same pixels as its middle column, so the
        // edge column is counted twice.
        if (height >= 3) {
            // A second column is needed for the inner side of the window; a width of 1 goes to the
            // else branch.
            if (width >= 2) {
                // target is row 1, column 0; topLeft, left and bottomLeft are column 0 of rows 0,
                // 1 and 2.
                target = destination + width; topLeft = (byte*)source; left = topLeft + (width << 2); bottomLeft = left + (width << 2);
                // top, center and bottom alias column 0, standing in for the column left of the
                // image, and the right window column is column 1. gradientB thus compares column 0
                // with column 1: with column 0 at 40 and column 1 at 100 throughout, it is
                // 26*(40-100) = -1560, and gradientA is 0.
                top = topLeft; center = left; bottom = bottomLeft; topRight = top + 4; right = center + 4; bottomRight = bottom + 4;
                // Each iteration handles one row of column 0, then moves target and every pointer
                // down one row.
                for (int row = 0; row < height - 2; row++) {
                    gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
                    gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
                    outputBytes[3] = magnitude;

                    // For the same 40/100 window the diagonals give -800-120-120+300+120+2000 =
                    // 1380 and -120-2000+120-300+800+120 = -1380, the same value up to sign.
                    gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
                    gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

                    mask = (int)((outputBytes[3] - magnitude) >> 31);
                    outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

                    *target = outputPixel; target += width;
                    // The stride is a full row: width pixels for target and width<<2 bytes for
                    // each window pointer.
                    topLeft += width << 2; left += width << 2; bottomLeft += width << 2; center += width << 2; top += width << 2; bottom += width << 2; right += width << 2; topRight += width << 2; bottomRight += width << 2;
                }

                // Right border: target is row 1, last column. source is a uint pointer, so source
                // + width - 1 counts pixels and reaches the last pixel of row 0 before the cast to
                // bytes. right and bottomRight are that same column in rows 1 and 2.
                target = destination + (width << 1) - 1; topRight = (byte*)(source + width - 1); right = topRight + (width << 2); bottomRight = right + (width << 2);
                // Mirror of the left border. The middle column aliases the right one, replacing
                // the column beyond the image, and the left window column is column width-2, 4
                // bytes back.
                top = topRight; center = right; bottom = bottomRight; topLeft = top - 4; left = center - 4; bottomLeft = bottom - 4;
                for (int row = 0; row < height - 2; row++) {
                    gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
                    gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
                    outputBytes[3] = magnitude;

                    gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
                    gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

                    mask = (int)((outputBytes[3] - magnitude) >> 31);
                    outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

                    *target = outputPixel; target += width;
                    // Only the three right-column pointers step by one row; the other six are
                    // rebuilt from them each time, which reproduces the aliasing of the setup.
                    topRight += width << 2; right += width << 2; bottomRight += width << 2; top = topRight; center = right; bottom = bottomRight; topLeft = top - 4; left = center - 4; bottomLeft = bottom - 4;
                }
            }
            else {
                // Single-column image with at least three rows. Each row holds one pixel, so 4
                // bytes is one row down and destination + 1 is row 1; left and bottomLeft are rows
                // 1 and 2.
                target = destination + 1; topLeft = (byte*)source; left = topLeft + 4; bottomLeft = left + 4;
                // All three window columns alias the one column, so gradientB cancels to 0 and
                // both diagonal gradients reduce to 23 times (below minus above). With 10 above,
                // 50 in the middle and 90 below, gradientA is 2080 and each diagonal is 1840.
                top = topLeft; center = left; bottom = bottomLeft; topRight = top; right = center; bottomRight = bottom;
                // Rows 1 to height-2 only; the top and bottom pixels of the column are written
                // later by the width == 1 block.
                for (int row = 0; row < height - 2; row++) {
                    gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
                    gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
                    outputBytes[3] = magnitude;

                    gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
                    gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

                    mask = (int)((outputBytes[3] - magnitude) >> 31);
                    outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

                    *target = outputPixel; target++;
                    // Stepping 4 bytes moves one row down, and the six aliases are rebuilt from
                    // the three left-column pointers.
                    topLeft += 4; left += 4; bottomLeft += 4; top = topLeft; center = left; bottom = bottomLeft; topRight = top; right = center; bottomRight = bottom;
                }
            }
        }

        // Top and bottom border rows, columns 1 to width-2. As with the columns, a missing
        // neighbor row is replaced by the edge row itself through pointer aliasing.
        if (width >= 3) {
            // A second row is needed for the inner side of the window; a height of 1 goes to the
            // else branch.
            if (height >= 2) {
                // target is row 0, column 1. topLeft and left both point at source pixel 0, so the
                // window's top row repeats row 0 in place of the row above; bottomLeft is row 1,
                // column 0.
                target = destination + 1; topLeft = (byte*)source; left = topLeft; bottomLeft = left + (width << 2);
                // The middle and right columns are set the same way. gradientA now compares row 1
                // with row 0: row 0 at 30 and row 1 at 80 give 26*50 = 1300, while gradientB is 0
                // on such a window.
                top = topLeft + 4; center = top; bottom = bottomLeft + 4; topRight = top + 4; right = topRight; bottomRight = bottom + 4;
                for (int column = 0; column < width - 2; column++) {
                    gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
                    gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
                    outputBytes[3] = magnitude;

                    // For that 30/80 window both diagonals come to 1150: -600-90-90+90+240+1600
                    // and -90-600+90-90+1600+240.
                    gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
                    gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

                    mask = (int)((outputBytes[3] - magnitude) >> 31);
                    outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

                    *target = outputPixel; target++;
                    // topLeft and bottomLeft advance one pixel, and the other seven pointers are
                    // rebuilt from them to keep the aliasing.
                    topLeft += 4; left = topLeft; bottomLeft += 4; top = topLeft + 4; center = top; bottom = bottomLeft + 4; topRight = top + 4; right = topRight; bottomRight = bottom + 4;
                }

                // target is the last row, column 1 (width*height - width + 1). topLeft is column 0
                // of row height-2, left is column 0 of the last row, and bottomLeft aliases left,
                // so the row below the image repeats the last row.
                target = destination + (width * height) - width + 1; topLeft = (byte*)(source + (width * height) - (width << 1)); left = topLeft + (width << 2); bottomLeft = left;
                // The middle and right columns follow the same pattern, with bottom and
                // bottomRight aliasing center and right.
                top = topLeft + 4; center = left + 4; bottom = center; topRight = top + 4; right = center + 4; bottomRight = right;
                for (int column = 0; column < width - 2; column++) {
                    gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
                    gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
                    outputBytes[3] = magnitude;

                    gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
                    gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

                    mask = (int)((outputBytes[3] - magnitude) >> 31);
                    outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

                    *target = outputPixel; target++;
                    // Same rebuilding as for the top row, this time from topLeft and left.
                    topLeft += 4; left += 4; bottomLeft = left; top = topLeft + 4; center = left + 4; bottom = center;
                    topRight = top + 4; right = center + 4; bottomRight = right;
                }
            }
            else {
                // Single-row image with at least three columns. All three window rows alias the
                // one row, so the first gradientA cancels to 0, gradientB is 26 times (left minus
                // right), and the diagonals are plus and minus 23 times that difference. With 20
                // on the left and 60 on the right, gradientB is -1040 and the diagonals are 920
                // and -920.
                target = destination + 1; topLeft = (byte*)source; left = topLeft; bottomLeft = left;
                top = topLeft + 4; center = top; bottom = center; topRight = top + 4; right = topRight; bottomRight = right;
                // Columns 1 to width-2; the two end pixels are written by the final block of the
                // method.
                for (int column = 0; column < width - 2; column++) {
                    gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
                    gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
                    outputBytes[3] = magnitude;

                    gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
                    gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

                    mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
                    mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

                    sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
                    mask = ((int)sumOfSquares - 65535) >> 31;
                    sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

                    magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

                    mask = (int)((outputBytes[3] - magnitude) >> 31);
                    outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

                    *target = outputPixel; target++;
                    // All nine pointers are rebuilt from topLeft after it steps one pixel right.
                    topLeft += 4; left = topLeft; bottomLeft = left; top = topLeft + 4; center = top; bottom = center; topRight = top + 4; right = topRight; bottomRight = right;
                }
            }
        }

        // Corners, for images with at least two rows and two columns. Once these four pixels are
        // written, every destination pixel has been written, so the method returns. A 2x2 image
        // runs no loop and consists of corners only. A width-2 image with more rows gets its left
        // and right columns from the column pass above.
        if (width >= 2 && height >= 2) {
            // Top-left corner: target is pixel 0. topLeft, left, top and center all point at
            // source pixel 0, replacing both the row above and the column to the left; bottomLeft
            // and bottom are row 1, column 0.
            target = destination; topLeft = (byte*)source; left = topLeft; bottomLeft = left + (width << 2);
            // The right window column is column 1 of rows 0, 0 and 1, so the kernels read only
            // pixels 0, 1, width and width+1.
            top = topLeft; center = top; bottom = bottomLeft; topRight = top + 4; right = topRight; bottomRight = bottom + 4;
            gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
            gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
            outputBytes[3] = magnitude;

            gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
            gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

            mask = (int)((outputBytes[3] - magnitude) >> 31);
            outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

            *target = outputPixel;

            // Top-right corner: target and topRight are the last pixel of row 0, right aliases it,
            // and bottomRight is the last pixel of row 1. The left window column is column
            // width-2, 4 bytes back.
            target = destination + width - 1; topRight = (byte*)(source + width - 1); right = topRight; bottomRight = right + (width << 2);
            top = topRight; center = top; bottom = bottomRight; topLeft = top - 4; left = topLeft; bottomLeft = bottom - 4;
            gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
            gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
            outputBytes[3] = magnitude;

            gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
            gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

            mask = (int)((outputBytes[3] - magnitude) >> 31);
            outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

            *target = outputPixel;

            // Bottom-left corner: target is column 0 of the last row. topLeft is column 0 of row
            // height-2 (width*height - 2*width pixels in), left is the last row's first pixel, and
            // bottomLeft aliases left.
            target = destination + (width * height) - width; topLeft = (byte*)(source + (width * height) - (width << 1)); left = topLeft + (width << 2); bottomLeft = left;
            // The middle column aliases the left one; the right column is column 1, with
            // bottomRight aliasing right.
            top = topLeft; center = left; bottom = center; topRight = top + 4; right = center + 4; bottomRight = right;
            gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
            gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
            outputBytes[3] = magnitude;

            gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
            gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

            mask = (int)((outputBytes[3] - magnitude) >> 31);
            outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

            *target = outputPixel;

            // Bottom-right corner: target is the last destination pixel. topRight, at width*height
            // - width - 1 pixels, is the last pixel of row height-2; right is the last pixel
            // overall, and bottomRight aliases it.
            target = destination + (width * height) - 1; topRight = (byte*)(source + (width * height) - width - 1); right = topRight + (width << 2); bottomRight = right;
            // The middle column aliases the right one, and the left column is column width-2 of
            // the same two rows.
            top = topRight; center = right; bottom = center; topLeft = top - 4; left = center - 4; bottomLeft = left;
            gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
            gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
            outputBytes[3] = magnitude;

            gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
            gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

            mask = (int)((outputBytes[3] - magnitude) >> 31);
            outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

            *target = outputPixel;
            // The blocks after this handle only images with a single row or a single column.
            return;
        }

        // 1x1 image: all nine pointers alias pixel 0. Each kernel's weights sum to zero (for
        // example -3-20-3+3+20+3), so all four gradients are 0 whatever the pixel holds. The
        // stored byte is therefore the SqrtByteTable entry at twice SquareTable[0], clamped.
        if (width == 1 && height == 1) {
            target = destination; topLeft = (byte*)source; left = topLeft; bottomLeft = left;
            top = topLeft; center = top; bottom = center; topRight = top; right = topRight; bottomRight = right;
            gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
            gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
            outputBytes[3] = magnitude;

            gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
            gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

            mask = (int)((outputBytes[3] - magnitude) >> 31);
            outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

            *target = outputPixel;
            return;
        }

        // Only width 1 with at least two rows reaches this block, since the 1x1 case and every
        // image with two or more of each dimension have already returned. It writes the top and
        // bottom pixels of the column. The rows between came from the single-column branch of the
        // column pass, and a height of 2 has none.
        if (width == 1) {
            // Top end: pixel 0 stands in for the row above, and bottomLeft is 4 bytes on, the next
            // row, because a row is one pixel.
            target = destination; topLeft = (byte*)source; left = topLeft; bottomLeft = left + 4;
            // All three window columns alias the one column, as in the single-column branch, so
            // only vertical differences contribute.
            top = topLeft; center = top; bottom = bottomLeft; topRight = top; right = topRight; bottomRight = bottom;
            gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
            gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
            outputBytes[3] = magnitude;

            gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
            gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

            mask = (int)((outputBytes[3] - magnitude) >> 31);
            outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

            *target = outputPixel;

            // Bottom end: width*height - width equals height - 1 here, the last pixel. topLeft is
            // pixel height-2 and left is the last pixel, with bottomLeft repeating it for the row
            // below.
            target = destination + width * height - width ; topLeft = (byte*)(source + width * height - (width << 1)); left = topLeft + 4; bottomLeft = left;
            top = topLeft; center = left; bottom = center; topRight = top; right = center; bottomRight = right;
            gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
            gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
            outputBytes[3] = magnitude;

            gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
            gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

            mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
            mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

            sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
            mask = ((int)sumOfSquares - 65535) >> 31;
            sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

            magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

            mask = (int)((outputBytes[3] - magnitude) >> 31);
            outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

            *target = outputPixel;
            return;
        }

        // Remaining case: height 1 and width at least 2. This writes the two end pixels of the
        // row; for width 3 or more, the pixels between came from the single-row branch of the row
        // pass. Left end: the six left and middle pointers alias pixel 0, and the right column is
        // pixel 1.
        target = destination; topLeft = (byte*)source; left = topLeft; bottomLeft = left;
        top = topLeft; center = top; bottom = center; topRight = top + 4; right = topRight; bottomRight = right;
        gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
        gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

        mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
        mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

        sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
        mask = ((int)sumOfSquares - 65535) >> 31;
        sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

        magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
        outputBytes[3] = magnitude;

        gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
        gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

        mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
        mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

        sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
        mask = ((int)sumOfSquares - 65535) >> 31;
        sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

        magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

        mask = (int)((outputBytes[3] - magnitude) >> 31);
        outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

        *target = outputPixel;

        // Right end: target and topRight are the last pixel, and the middle column aliases it. The
        // left column is the pixel before, 4 bytes back; for width 2 this makes pixel 0 the left
        // neighbor of pixel 1.
        target = destination + width - 1; topRight = (byte*)(source + width - 1); right = topRight; bottomRight = right;
        top = topRight; center = top; bottom = center; topLeft = top - 4; left = topLeft; bottomLeft = bottom - 4;
        gradientA = -((topLeft[3] << 1) + topLeft[3]) + -((top[3] << 4) + (top[3] << 2)) + -((topRight[3] << 1) + topRight[3]) + ((bottomLeft[3] << 1) + bottomLeft[3]) + ((bottom[3] << 4) + (bottom[3] << 2)) + ((bottomRight[3] << 1) + bottomRight[3]);
        gradientB =  ((topLeft[3] << 1) + topLeft[3]) + -((topRight[3] << 1) + topRight[3]) + ((left[3] << 4) + (left[3] << 2)) + -((right[3] << 4) + (right[3] << 2)) + ((bottomLeft[3] << 1) + bottomLeft[3]) + -((bottomRight[3] << 1) + bottomRight[3]);

        mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
        mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

        sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
        mask = ((int)sumOfSquares - 65535) >> 31;
        sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

        magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];
        outputBytes[3] = magnitude;

        gradientA = -((topLeft[3] << 4) + (topLeft[3] << 2)) + -((top[3] << 1) + top[3]) + -((left[3] << 1) + left[3]) + ((right[3] << 1) + right[3]) + ((bottom[3] << 1) + bottom[3]) + ((bottomRight[3] << 4) + (bottomRight[3] << 2));
        gradientB = -((top[3] << 1) + top[3]) + -((topRight[3] << 4) + (topRight[3] << 2)) + ((left[3] << 1) + left[3]) + -((right[3] << 1) + right[3]) + ((bottomLeft[3] << 4) + (bottomLeft[3] << 2)) + ((bottom[3] << 1) + bottom[3]);

        mask = gradientA >> 31; gradientA = (mask & -gradientA) | (~mask & gradientA);
        mask = gradientB >> 31; gradientB = (mask & -gradientB) | (~mask & gradientB);

        sumOfSquares = (ImageLookupTables.SquareTable[gradientA] + ImageLookupTables.SquareTable[gradientB]);
        mask = ((int)sumOfSquares - 65535) >> 31;
        sumOfSquares = (uint)((~mask & 65535) | (mask & sumOfSquares));

        magnitude = ImageLookupTables.SqrtByteTable[sumOfSquares];

        mask = (int)((outputBytes[3] - magnitude) >> 31);
        outputBytes[3] = (byte)((~mask & outputBytes[3]) | (mask & magnitude));

        *target = outputPixel;
    }
}
