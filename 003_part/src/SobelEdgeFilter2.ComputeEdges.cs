internal sealed partial class SobelEdgeFilter2
{
    /// <summary>
    /// Computes an edge magnitude for every pixel of a width by height image stored row by row as
    /// 32-bit pixels. Only byte 3 of each source pixel is read. Each result holds a value in byte 3
    /// and zero in the other three bytes. The work is split by region: interior, side columns, top
    /// and bottom rows, then corners or degenerate shapes. Together the sections write each
    /// destination pixel exactly once. Missing neighbours at the border are replaced by the nearest
    /// pixel inside the image.
    /// </summary>
    unsafe static private void ComputeEdges(int width, int height, uint* srcData, uint* dstBuffer)
    {

        // Scratch output pixel that every section reuses. Only byte 3 is ever assigned, so bytes 0
        // to 2 stay zero in every value copied to the destination.
        uint pixel = 0U;
        // Gives byte access to pixel, so the looked-up result can be written into byte 3 alone
        // before the whole uint is stored.
        byte* ptr = (byte*)(&pixel);

        // A zero or negative size would make the loop bounds and offsets below meaningless, so it
        // is rejected before any pointer is formed.
        if ((width < 1) || (height < 1))
            throw new InvalidArgumentException();

        // Both buffers are dereferenced with no further checks, so null pointers are rejected
        // here. Their sizes cannot be checked, so the caller must provide width*height pixels in
        // each.
        if (srcData == (uint*)0)
            throw new InvalidArgumentException();

        if (dstBuffer == (uint*)0)
            throw new InvalidArgumentException();

        // Interior pass. It needs a full 3x3 neighbourhood, so it covers columns 1..width-2 of
        // rows 1..height-2 and leaves the one-pixel border to the sections below.
        if (width >= 3 && height >= 3)
        {
            // Starts at row 1, column 1, the first pixel whose whole 3x3 window lies inside the
            // image.
            uint* dstData = dstBuffer + width + 1;

            byte* pA_0, pA_1, pA_2;

            // The suffix picks the window row: _0 is the row above the centre, _1 the centre row,
            // _2 the row below. Each row is width*4 bytes further on.
            pA_0 = (byte*)srcData;
            pA_1 = pA_0 + width * 4;
            pA_2 = pA_1 + width * 4;

            byte* pB_0, pB_1, pB_2;

            // The letter picks the window column: A is left, B is the centre, C is right. Each
            // column is 4 bytes (one pixel) further on.
            pB_0 = pA_0 + 4;
            pB_1 = pA_1 + 4;
            pB_2 = pA_2 + 4;

            byte* pC_0, pC_1, pC_2;

            pC_0 = pB_0 + 4;
            pC_1 = pB_1 + 4;
            pC_2 = pB_2 + 4;

            // Runs height-2 times, once per interior row. When height is 3 that is just row 1.
            for (int idy = 0; idy < height - 2; idy++)
            {
                // Runs width-2 times. After the loop the window has slid to start at column
                // width-2, which the row step below corrects.
                for (int idx = 0; idx < width - 2; idx++)
                {

                    int x;
                    int y;
                    uint pos;

                    // x is the weighted bottom row minus the weighted top row, with weights 3, 15,
                    // 3 from left to right. The centre row does not count. With byte values its
                    // magnitude is at most 21*255 = 5355.
                    x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
                    x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

                    // y is the weighted left column minus the weighted right column, with weights
                    // 3, 15, 3 from top to bottom. For example, a left column of 255s next to a
                    // right column of 0s gives y = 3*255 + 15*255 + 3*255 = 5355, and x = 0 when
                    // all three rows are equal.
                    y = pA_0[3] * 3; y += -(pC_0[3] * 3);
                    y += pA_1[3] * 15; y += -(pC_1[3] * 15);
                    y += pA_2[3] * 3; y += -(pC_2[3] * 3);

                    // Only the magnitude is used, so the sign is dropped. Both values then fall in
                    // 0..5355, the range of indices into SquareTable.
                    x = x < 0 ? -x : x;
                    y = y < 0 ? -y : y;

                    // Combines the two magnitudes through table entries rather than arithmetic.
                    // The sum becomes the index into the second table.
                    pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

                    // Caps the index at 65535 so SqrtByteTable is never read past that entry,
                    // whatever the sum of the two entries.
                    if (pos > 65535) pos = 65535;

                    // Stores the looked-up byte into byte 3 of the scratch pixel. The previous
                    // pixel's byte 3 is overwritten, and the other bytes stay zero.
                    ptr[3] = ImageLookupTables.SqrtByteTable[pos];

                    *dstData = pixel;

                    // Output and window pointers move by one pixel per column together, keeping
                    // the destination aligned with the window centre.
                    dstData++;

                    pA_0 += 4;
                    pA_1 += 4;
                    pA_2 += 4;
                    pB_0 += 4;
                    pB_1 += 4;
                    pB_2 += 4;
                    pC_0 += 4;
                    pC_1 += 4;
                    pC_2 += 4;

                } // x

                // Skips two pixels: the last column of this row and the first column of the next,
                // both border pixels. For example, with width 5 the window starts at column 3
                // after the inner loop, and adding 2 takes it to column 0 of the next row.
                dstData += 2;
                pA_0 += 8;
                pA_1 += 8;
                pA_2 += 8;
                pB_0 += 8;
                pB_1 += 8;
                pB_2 += 8;
                pC_0 += 8;
                pC_1 += 8;
                pC_2 += 8;

            } // y

        } // if

        // Vertical limits
        if (height >= 3)
        {

            // Left and right columns for rows 1..height-2. When width is 1, the else branch
            // handles the single column instead.
            if (width >= 2)
            {

                // Row 1, column 0. The first and last rows are left to the corner or degenerate
                // sections.
                uint* dstData = dstBuffer + width;

                byte* pA_0, pA_1, pA_2;

                pA_0 = (byte*)srcData;
                pA_1 = pA_0 + width * 4;
                pA_2 = pA_1 + width * 4;

                byte* pB_0, pB_1, pB_2;

                // At the left edge there is no column to the left, so A aliases the centre column
                // B and the edge pixel stands in for its missing neighbour.
                pB_0 = pA_0;
                pB_1 = pA_1;
                pB_2 = pA_2;

                byte* pC_0, pC_1, pC_2;

                pC_0 = pB_0 + 4;
                pC_1 = pB_1 + 4;
                pC_2 = pB_2 + 4;

                // Walks down the column. Each step moves the output and all nine pointers by one
                // row (width pixels).
                for (int idy = 0; idy < height - 2; idy++)
                {

                    int x;
                    int y;
                    uint pos;

                    x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
                    x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

                    y = pA_0[3] * 3; y += -(pC_0[3] * 3);
                    y += pA_1[3] * 15; y += -(pC_1[3] * 15);
                    y += pA_2[3] * 3; y += -(pC_2[3] * 3);

                    x = x < 0 ? -x : x;
                    y = y < 0 ? -y : y;

                    pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

                    if (pos > 65535) pos = 65535;

                    ptr[3] = ImageLookupTables.SqrtByteTable[pos];

                    *dstData = pixel;

                    dstData += width;

                    pA_0 += width * 4;
                    pA_1 += width * 4;
                    pA_2 += width * 4;
                    pB_0 += width * 4;
                    pB_1 += width * 4;
                    pB_2 += width * 4;
                    pC_0 += width * 4;
                    pC_1 += width * 4;
                    pC_2 += width * 4;

                }

                // Row 1, last column: the right-hand column gets the same treatment mirrored.
                dstData = dstBuffer + width * 2 - 1;

                // C starts at the last column of row 0, and B aliases it because there is no
                // column to the right. A is the pixel just to its left.
                pC_0 = (byte*)(srcData + width - 1);
                pC_1 = pC_0 + width * 4;
                pC_2 = pC_1 + width * 4;
                pB_0 = pC_0;
                pB_1 = pC_1;
                pB_2 = pC_2;
                pA_0 = pB_0 - 4;
                pA_1 = pB_1 - 4;
                pA_2 = pB_2 - 4;

                for (int idy = 0; idy < height - 2; idy++)
                {

                    int x;
                    int y;
                    uint pos;

                    x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
                    x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

                    y = pA_0[3] * 3; y += -(pC_0[3] * 3);
                    y += pA_1[3] * 15; y += -(pC_1[3] * 15);
                    y += pA_2[3] * 3; y += -(pC_2[3] * 3);

                    x = x < 0 ? -x : x;
                    y = y < 0 ? -y : y;

                    pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

                    if (pos > 65535) pos = 65535;

                    ptr[3] = ImageLookupTables.SqrtByteTable[pos];

                    *dstData = pixel;

                    dstData += width;

                    pA_0 += width * 4;
                    pA_1 += width * 4;
                    pA_2 += width * 4;
                    pB_0 += width * 4;
                    pB_1 += width * 4;
                    pB_2 += width * 4;
                    pC_0 += width * 4;
                    pC_1 += width * 4;
                    pC_2 += width * 4;

                }

            }
            else
            {
                // width == 1
                uint* dstData = dstBuffer + 1;

                // Width is 1, so the next row is only 4 bytes further on. _0, _1 and _2 are
                // consecutive pixels here.
                byte* pA_0, pA_1, pA_2;

                pA_0 = (byte*)srcData;
                pA_1 = pA_0 + 4;
                pA_2 = pA_1 + 4;

                byte* pB_0, pB_1, pB_2;

                pB_0 = pA_0;
                pB_1 = pA_1;
                pB_2 = pA_2;

                byte* pC_0, pC_1, pC_2;

                // All three columns are the same pixel. The left-minus-right sum y therefore
                // cancels to 0, and only the vertical difference x is non-zero.
                pC_0 = pB_0;
                pC_1 = pB_1;
                pC_2 = pB_2;

                for (int idy = 0; idy < height - 2; idy++)
                {

                    int x;
                    int y;
                    uint pos;

                    x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
                    x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

                    y = pA_0[3] * 3; y += -(pC_0[3] * 3);
                    y += pA_1[3] * 15; y += -(pC_1[3] * 15);
                    y += pA_2[3] * 3; y += -(pC_2[3] * 3);

                    x = x < 0 ? -x : x;
                    y = y < 0 ? -y : y;

                    pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

                    if (pos > 65535) pos = 65535;

                    ptr[3] = ImageLookupTables.SqrtByteTable[pos];

                    *dstData = pixel;

                    dstData++;

                    pA_0 += 4;
                    pA_1 += 4;
                    pA_2 += 4;
                    pB_0 += 4;
                    pB_1 += 4;
                    pB_2 += 4;
                    pC_0 += 4;
                    pC_1 += 4;
                    pC_2 += 4;

                }

            } // if

        } // if

        // Horizontal limits
        if (width >= 3)
        {

            // Top and bottom rows for columns 1..width-2. When height is 1, the else branch
            // handles the single row instead.
            if (height >= 2)
            {

                // Row 0, column 1. Column 0 and the last column are covered by the corner or
                // degenerate sections.
                uint* dstData = dstBuffer + 1;

                byte* pA_0, pA_1, pA_2;

                pA_0 = (byte*)srcData;
                // No row exists above row 0, so the top window row aliases the centre row 0, and
                // the row below is row 1.
                pA_1 = pA_0;
                pA_2 = pA_1 + width * 4;

                byte* pB_0, pB_1, pB_2;

                pB_0 = pA_0 + 4;
                pB_1 = pB_0;
                pB_2 = pA_2 + 4;

                byte* pC_0, pC_1, pC_2;

                pC_0 = pB_0 + 4;
                pC_1 = pC_0;
                pC_2 = pB_2 + 4;

                // Walks along the row one pixel at a time, width-2 steps, with no row step because
                // only one row is produced.
                for (int idx = 0; idx < width - 2; idx++)
                {

                    int x;
                    int y;
                    uint pos;

                    x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
                    x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

                    y = pA_0[3] * 3; y += -(pC_0[3] * 3);
                    y += pA_1[3] * 15; y += -(pC_1[3] * 15);
                    y += pA_2[3] * 3; y += -(pC_2[3] * 3);

                    x = x < 0 ? -x : x;
                    y = y < 0 ? -y : y;

                    pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

                    if (pos > 65535) pos = 65535;

                    ptr[3] = ImageLookupTables.SqrtByteTable[pos];

                    *dstData = pixel;

                    dstData++;

                    pA_0 += 4;
                    pA_1 += 4;
                    pA_2 += 4;
                    pB_0 += 4;
                    pB_1 += 4;
                    pB_2 += 4;
                    pC_0 += 4;
                    pC_1 += 4;
                    pC_2 += 4;

                }

                // Last row, column 1. The offset is width*height - width + 1 pixels.
                dstData = dstBuffer + width * height - width + 1;

                // Starts at row height-2. The centre row is height-1, and the bottom window row
                // aliases it because there is no row below.
                pA_0 = (byte*)(srcData + width * height - width * 2);
                pA_1 = pA_0 + width * 4;
                pA_2 = pA_1;
                pB_0 = pA_0 + 4;
                pB_1 = pA_1 + 4;
                pB_2 = pB_1;
                pC_0 = pB_0 + 4;
                pC_1 = pB_1 + 4;
                pC_2 = pC_1;

                for (int idx = 0; idx < width - 2; idx++)
                {

                    int x;
                    int y;
                    uint pos;

                    x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
                    x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

                    y = pA_0[3] * 3; y += -(pC_0[3] * 3);
                    y += pA_1[3] * 15; y += -(pC_1[3] * 15);
                    y += pA_2[3] * 3; y += -(pC_2[3] * 3);

                    x = x < 0 ? -x : x;
                    y = y < 0 ? -y : y;

                    pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

                    if (pos > 65535) pos = 65535;

                    ptr[3] = ImageLookupTables.SqrtByteTable[pos];

                    *dstData = pixel;

                    dstData++;

                    pA_0 += 4;
                    pA_1 += 4;
                    pA_2 += 4;
                    pB_0 += 4;
                    pB_1 += 4;
                    pB_2 += 4;
                    pC_0 += 4;
                    pC_1 += 4;
                    pC_2 += 4;

                }

            }
            else
            {
                // height == 1
                uint* dstData = dstBuffer + 1;

                // Single row: all three window rows point at the same pixels. The top and bottom
                // rows cancel, so x is 0 and only y is non-zero.
                byte* pA_0, pA_1, pA_2;

                pA_0 = (byte*)srcData;
                pA_1 = pA_0;
                pA_2 = pA_0;

                byte* pB_0, pB_1, pB_2;

                pB_0 = pA_0 + 4;
                pB_1 = pB_0;
                pB_2 = pB_0;

                byte* pC_0, pC_1, pC_2;

                pC_0 = pB_0 + 4;
                pC_1 = pC_0;
                pC_2 = pC_0;

                for (int idx = 0; idx < width - 2; idx++)
                {

                    int x;
                    int y;
                    uint pos;

                    x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
                    x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

                    y = pA_0[3] * 3; y += -(pC_0[3] * 3);
                    y += pA_1[3] * 15; y += -(pC_1[3] * 15);
                    y += pA_2[3] * 3; y += -(pC_2[3] * 3);

                    x = x < 0 ? -x : x;
                    y = y < 0 ? -y : y;

                    pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

                    if (pos > 65535) pos = 65535;

                    ptr[3] = ImageLookupTables.SqrtByteTable[pos];

                    *dstData = pixel;

                    dstData++;

                    pA_0 += 4;
                    pA_1 += 4;
                    pA_2 += 4;
                    pB_0 += 4;
                    pB_1 += 4;
                    pB_2 += 4;
                    pC_0 += 4;
                    pC_1 += 4;
                    pC_2 += 4;

                }

            } // if

        } // if

        // Corners, reached only when both dimensions are at least 2. Each corner aliases both the
        // missing row and the missing column onto the corner pixel itself.
        if ((width >= 2) && (height >= 2))
        {
            // Left Top
            uint* dstData = dstBuffer;

            byte* pA_0, pA_1, pA_2;

            // Top-left: the row above is row 0 again, and the left column is column 0 again.
            pA_0 = (byte*)srcData;
            pA_1 = pA_0;
            pA_2 = pA_0 + width * 4;

            byte* pB_0, pB_1, pB_2;

            pB_0 = pA_0;
            pB_1 = pA_1;
            pB_2 = pA_2;

            byte* pC_0, pC_1, pC_2;

            pC_0 = pB_0 + 4;
            pC_1 = pB_1 + 4;
            pC_2 = pB_2 + 4;

            int x;
            int y;
            uint pos;

            x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
            x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

            y = pA_0[3] * 3; y += -(pC_0[3] * 3);
            y += pA_1[3] * 15; y += -(pC_1[3] * 15);
            y += pA_2[3] * 3; y += -(pC_2[3] * 3);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

            if (pos > 65535) pos = 65535;

            ptr[3] = ImageLookupTables.SqrtByteTable[pos];

            *dstData = pixel;

            // Right Top
            dstData = dstBuffer + width - 1;

            // Top-right: C is the last column of row 0, B aliases it, and A is one pixel to the
            // left. The bottom row is row 1.
            pC_0 = (byte*)(srcData + width - 1);
            pC_1 = pC_0;
            pC_2 = pC_0 + width * 4;
            pB_0 = pC_0;
            pB_1 = pC_1;
            pB_2 = pC_2;
            pA_0 = pB_0 - 4;
            pA_1 = pB_1 - 4;
            pA_2 = pB_2 - 4;

            x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
            x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

            y = pA_0[3] * 3; y += -(pC_0[3] * 3);
            y += pA_1[3] * 15; y += -(pC_1[3] * 15);
            y += pA_2[3] * 3; y += -(pC_2[3] * 3);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

            if (pos > 65535) pos = 65535;

            ptr[3] = ImageLookupTables.SqrtByteTable[pos];

            *dstData = pixel;

            // Left Bottom
            dstData = dstBuffer + width * height - width;

            // Bottom-left: starts at row height-2, column 0. The centre row is height-1, repeated
            // as the row below.
            pA_0 = (byte*)(srcData + width * height - width * 2);
            pA_1 = pA_0 + width * 4;
            pA_2 = pA_1;
            pB_0 = pA_0;
            pB_1 = pA_1;
            pB_2 = pA_2;
            pC_0 = pB_0 + 4;
            pC_1 = pB_1 + 4;
            pC_2 = pB_2 + 4;

            x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
            x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

            y = pA_0[3] * 3; y += -(pC_0[3] * 3);
            y += pA_1[3] * 15; y += -(pC_1[3] * 15);
            y += pA_2[3] * 3; y += -(pC_2[3] * 3);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

            if (pos > 65535) pos = 65535;

            ptr[3] = ImageLookupTables.SqrtByteTable[pos];

            *dstData = pixel;

            // Right Bottom
            dstData = dstBuffer + width * height - 1;

            // Bottom-right: C is the last pixel of row height-2, and C_1 is the last pixel of the
            // final row, repeated as the row below.
            pC_0 = (byte*)(srcData + width * height - width - 1);
            pC_1 = pC_0 + width * 4;
            pC_2 = pC_1;
            pB_0 = pC_0;
            pB_1 = pC_1;
            pB_2 = pC_2;
            pA_0 = pB_0 - 4;
            pA_1 = pB_1 - 4;
            pA_2 = pB_2 - 4;

            x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
            x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

            y = pA_0[3] * 3; y += -(pC_0[3] * 3);
            y += pA_1[3] * 15; y += -(pC_1[3] * 15);
            y += pA_2[3] * 3; y += -(pC_2[3] * 3);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

            if (pos > 65535) pos = 65535;

            ptr[3] = ImageLookupTables.SqrtByteTable[pos];

            *dstData = pixel;

            // Every destination pixel is now written: interior, both side columns, both end rows
            // and four corners. The degenerate cases below must not run.
            return;
        }

        // Single pixel: every window position aliases it, so x and y are both 0.
        if (width == 1 && height == 1)
        {
            // 1x1
            uint* dstData = dstBuffer;

            byte* pA_0, pA_1, pA_2;

            pA_0 = (byte*)srcData;
            pA_1 = pA_0;
            pA_2 = pA_0;

            byte* pB_0, pB_1, pB_2;

            pB_0 = pA_0;
            pB_1 = pA_0;
            pB_2 = pA_0;

            byte* pC_0, pC_1, pC_2;

            pC_0 = pA_0;
            pC_1 = pA_0;
            pC_2 = pA_0;

            int x;
            int y;
            uint pos;

            // With all nine pointers equal, each weighted sum cancels exactly. The result depends
            // only on SquareTable[0] used twice.
            x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
            x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

            y = pA_0[3] * 3; y += -(pC_0[3] * 3);
            y += pA_1[3] * 15; y += -(pC_1[3] * 15);
            y += pA_2[3] * 3; y += -(pC_2[3] * 3);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

            if (pos > 65535) pos = 65535;

            ptr[3] = ImageLookupTables.SqrtByteTable[pos];

            *dstData = pixel;

            return;
        }

        // Reached only when width is 1 and height is at least 2. Rows 1..height-2 were already
        // written by the width == 1 branch above, so only the two ends remain.
        if (width == 1)
        {
            // 1xN

            // Top
            uint* dstData = dstBuffer;

            byte* pA_0, pA_1, pA_2;

            pA_0 = (byte*)srcData;
            pA_1 = pA_0;
            // Width is 1, so the next row is 4 bytes on. All three columns alias the same pixel,
            // so y is always 0.
            pA_2 = pA_0 + 4;

            byte* pB_0, pB_1, pB_2;

            pB_0 = pA_0;
            pB_1 = pA_1;
            pB_2 = pA_2;

            byte* pC_0, pC_1, pC_2;

            pC_0 = pA_0;
            pC_1 = pA_1;
            pC_2 = pA_2;

            int x;
            int y;
            uint pos;

            x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
            x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

            y = pA_0[3] * 3; y += -(pC_0[3] * 3);
            y += pA_1[3] * 15; y += -(pC_1[3] * 15);
            y += pA_2[3] * 3; y += -(pC_2[3] * 3);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

            if (pos > 65535) pos = 65535;

            ptr[3] = ImageLookupTables.SqrtByteTable[pos];

            *dstData = pixel;

            // Bottom
            dstData = dstBuffer + width * height - width;

            // With width 1 this is srcData + height - 2. For height 2 it is row 0, with _1 and _2
            // both pointing at row 1.
            pA_0 = (byte*)(srcData + width * height - width * 2);
            pA_1 = pA_0 + 4;
            pA_2 = pA_1;
            pB_0 = pA_0;
            pB_1 = pA_1;
            pB_2 = pA_2;
            pC_0 = pA_0;
            pC_1 = pA_1;
            pC_2 = pA_2;

            x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
            x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

            y = pA_0[3] * 3; y += -(pC_0[3] * 3);
            y += pA_1[3] * 15; y += -(pC_1[3] * 15);
            y += pA_2[3] * 3; y += -(pC_2[3] * 3);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

            if (pos > 65535) pos = 65535;

            ptr[3] = ImageLookupTables.SqrtByteTable[pos];

            *dstData = pixel;

            return;

        }
        {
            // Nx1

            // Left
            uint* dstData = dstBuffer;

            // Remaining case: height is 1 and width is at least 2, so only the two end pixels are
            // left. The pixels between them were written by the height == 1 branch.
            byte* pA_0, pA_1, pA_2;

            pA_0 = (byte*)srcData;
            pA_1 = pA_0;
            pA_2 = pA_0;

            byte* pB_0, pB_1, pB_2;

            pB_0 = pA_0;
            pB_1 = pA_0;
            pB_2 = pA_0;

            byte* pC_0, pC_1, pC_2;

            // Only the column differs between A and C. The rows all alias, so x is always 0.
            pC_0 = pA_0 + 4;
            pC_1 = pC_0;
            pC_2 = pC_0;

            int x;
            int y;
            uint pos;

            x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
            x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

            y = pA_0[3] * 3; y += -(pC_0[3] * 3);
            y += pA_1[3] * 15; y += -(pC_1[3] * 15);
            y += pA_2[3] * 3; y += -(pC_2[3] * 3);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

            if (pos > 65535) pos = 65535;

            ptr[3] = ImageLookupTables.SqrtByteTable[pos];

            *dstData = pixel;

            // Right
            dstData = dstBuffer + width - 1;

            // Right end: B and C both point at the last pixel, and A is the pixel before it.
            pC_0 = (byte*)(srcData + width - 1);
            pC_1 = pC_0;
            pC_2 = pC_0;
            pB_0 = pC_0;
            pB_1 = pC_0;
            pB_2 = pC_0;
            pA_0 = pC_0 - 4;
            pA_1 = pA_0;
            pA_2 = pA_0;

            x = -(pA_0[3] * 3); x += -(pB_0[3] * 15); x += -(pC_0[3] * 3);
            x += pA_2[3] * 3; x += pB_2[3] * 15; x += pC_2[3] * 3;

            y = pA_0[3] * 3; y += -(pC_0[3] * 3);
            y += pA_1[3] * 15; y += -(pC_1[3] * 15);
            y += pA_2[3] * 3; y += -(pC_2[3] * 3);

            x = x < 0 ? -x : x;
            y = y < 0 ? -y : y;

            pos = ImageLookupTables.SquareTable[x] + ImageLookupTables.SquareTable[y];

            if (pos > 65535) pos = 65535;

            ptr[3] = ImageLookupTables.SqrtByteTable[pos];

            *dstData = pixel;

            return;
        }

    } // func

} // class
