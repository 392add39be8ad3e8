internal sealed partial class SobelEdgeFilter
{
    /// <summary>
    /// Computes an edge strength for every pixel of a width-by-height image of 32-bit pixels stored
    /// row by row. Only the byte at offset 3 of each input pixel is read, and the result goes into
    /// the same byte of the matching cout pixel. The interior uses one sliding 3x3 window. Border
    /// columns, border rows and corners each get their own block, where a neighbour outside the
    /// image is replaced by repeating the nearest edge row or column. Both buffers must hold
    /// width*height pixels, and together the blocks write every output pixel once.
    /// </summary>
    private unsafe static void ApplySobel3(int width, int height, uint* cin, uint* cout)
    {
        // Staging word for each output pixel. Only its byte at offset 3 is ever assigned, so the
        // other three bytes written to cout stay zero.
        uint tmpBgraLow = 0;
        // Byte view of tmpBgraLow, so the result byte can be placed at offset 3 before the whole
        // word is stored.
        byte* tmpBgra = (byte*) &tmpBgraLow;

        // Write cursor into cout, counted in whole pixels. Each block first points it at the first
        // pixel that block fills.
        uint* cout2;
        // Signed vertical and horizontal differences of six bytes each. With bytes in 0..255 both
        // stay within -765..765, far inside int.
        int tmpSum1;
        int tmpSum2;
        byte tmpOut;
        // Nine read pointers, each at byte 0 of one pixel of the 3x3 window. In the interior
        // setup, p1m0, p0p0 and m1p0 sit on the top row, p1p1, p0p1 and m1p1 on the middle row,
        // and p1m1, p0m1 and m1m1 on the bottom row. The p1 group is the left column, p0 the
        // middle and m1 the right; border blocks keep these roles but may aim two of them at the
        // same pixel.
        byte* p1p1;
        byte* p1m0;
        byte* p1m1;
        byte* p0p1;
        byte* p0p0;
        byte* p0m1;
        byte* m1p1;
        byte* m1p0;
        byte* m1m1;
        // Sign mask, always 0 or -1, reused by the branchless absolute-value and clamp steps.
        int tmpSigned;
        uint tmpRet;

        // A size below 1 or a null buffer throws before any pointer is formed, so nothing is
        // written to cout.
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (cin == null) throw new InvalidArgumentException();
        if (cout == null) throw new InvalidArgumentException();
        tmpBgra = (byte*)(&tmpBgraLow);

        // Interior pass: only pixels with a full 3x3 neighbourhood, rows 1..height-2 and columns
        // 1..width-2, are computed here. Images narrower or shorter than 3 skip straight to the
        // border blocks, which read only cin and write only cout at other pixels.
        if (width >= 3 && height >= 3)
        {
            // Output starts at row 1, column 1, the centre of the first window, while the reads
            // start at that window's top-left pixel. width << 2 is one row in bytes and each +4 is
            // one pixel right; with width 5, p1p1 is 20 bytes in and p1m1 is 40.
            cout2 = cout + width + 1;
            p1p1 = (byte*)(cin) + (width << 2);
            p1m0 = (byte*)(cin);
            p1m1 = (byte*)(cin) + (width << 3);
            p0p1 = (byte*)(p1p1 + 4);
            p0p0 = (byte*)(p1m0 + 4);
            p0m1 = (byte*)(p1m1 + 4);
            m1p1 = (byte*)(p0p1 + 4);
            m1p0 = (byte*)(p0p0 + 4);
            m1m1 = (byte*)(p0m1 + 4);

            // One pass per row of window centres, height-2 in all; the inner loop covers the
            // width-2 centres of that row.
            for (int cr = 0; cr<height - 2; cr++)
            {
                for (int cc = 0; cc < width - 2; cc++)
                {
                    // Bottom-row bytes minus top-row bytes, each weighted 1; the middle row does
                    // not take part. Example: a top row of 10, 10, 10 over a bottom row of 200,
                    // 200, 200 gives 600 - 30 = 570.
                    tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                        + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                        + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
                    // Left-column bytes minus right-column bytes, each weighted 1. The centre
                    // pixel is read by neither sum.
                    tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                        + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                        + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
                    // tmpSigned is -1 for a negative sum and 0 otherwise, so the next line picks
                    // -tmpSum1 or tmpSum1 without a branch. Example: -570 gives mask -1 and 570,
                    // while 570 gives mask 0 and stays 570.
                    tmpSigned = tmpSum1 >> 31; //arithmetic
                    tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
                    // Same absolute-value step for the horizontal sum, so both table indices fall
                    // in 0..765.
                    tmpSigned = tmpSum2 >> 31; //arithmetic
                    tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
                    // Both magnitudes index SquareTable, which therefore needs at least 766
                    // entries; the two entries are added into tmpRet.
                    tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                        + ImageLookupTables.SquareTable[tmpSum2];
                    // Mask is -1 while tmpRet is below 0xFFFF and 0 otherwise, so the next line
                    // keeps tmpRet or replaces it with 0xFFFF. Example: 70000 - 65535 = 4465 gives
                    // mask 0 and a result of 65535; 40000 gives a negative difference, mask -1,
                    // and stays 40000.
                    tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
                    tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
                    // The clamped value, 0..65535, indexes SqrtByteTable, which must hold 65536
                    // entries; the byte found there is the output.
                    tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
                    *(tmpBgra + 3) = tmpOut;
                    *(cout2) = tmpBgraLow;
                    // The output cursor and all nine window pointers move one pixel right
                    // together. This keeps the window centred on the next output pixel.
                    cout2 = cout2 + 1;
                    p1m0 = p1m0 + 4; p1p1 = p1p1 + 4;
                    p1m1 = p1m1 + 4; m1p0 = m1p0 + 4;
                    m1p1 = m1p1 + 4; m1m1 = m1m1 + 4;
                    p0p0 = p0p0 + 4; p0p1 = p0p1 + 4;
                    p0m1 = p0m1 + 4;
                }
                // After width-2 steps, the window's left column sits at column width-2, so 8 more
                // bytes (two pixels) bring it to column 0 of the next row. cout2 += 2 moves the
                // cursor from column width-1 to column 1 of the next row. Example width 5: cout2
                // runs from index 6 to 9, then jumps to 11, which is row 2, column 1.
                cout2 += 2;
                p1m0 += 8; p1p1 += 8;
                p1m1 += 8; m1p0 += 8;
                m1p1 += 8; m1m1 += 8;
                p0p0 += 8; p0p1 += 8;
                p0m1 += 8;
            }
        }

        // Left and right border columns, rows 1..height-2, which exist only when there are at
        // least three rows.
        if (height >= 3)
        {
            if (width >= 2)
            {
                // Left column: the output starts at row 1, column 0. The p1 and p0 pointers both
                // read column 0, so column 0 stands in for the missing column to its left, and m1
                // reads column 1. The top, middle and bottom rows are rows 0, 1 and 2.
                cout2 = cout+width;
                p1m0 = (byte*)(cin);
                p1p1 = p1m0 + (width << 2);
                p1m1 = p1p1 + (width << 2);
                p0p0 = p1m0;
                p0p1 = p1p1;
                p0m1 = p1m1;
                m1p0 = p0p0 + 4;
                m1p1 = p0p1 + 4;
                m1m1 = p0m1 + 4;
                // Walks down the column, one output pixel per row from row 1 to row height-2.
                for (int cr = 0; cr<height - 2; cr++)
                {
                    tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                        + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                        + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
                    tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                        + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                        + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
                    tmpSigned = tmpSum1 >> 31; //arithmetic
                    tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
                    tmpSigned = tmpSum2 >> 31; //arithmetic
                    tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
                    tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                        + ImageLookupTables.SquareTable[tmpSum2];
                    tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
                    tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
                    tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
                    *(tmpBgra + 3) = tmpOut;
                    *(cout2) = tmpBgraLow;
                    // Moving down a row adds width to the uint cursor but width << 2 to the byte
                    // pointers. The p0 and m1 pointers are rebuilt from the advanced p1 ones, so
                    // the column roles cannot drift apart.
                    cout2 = cout2 + width;
                    p1m0 = p1m0 + (width << 2);
                    p1p1 = p1p1 + (width << 2);
                    p1m1 = p1m1 + (width << 2);
                    p0p0 = p1m0;
                    p0p1 = p1p1;
                    p0m1 = p1m1;
                    m1p0 = p0p0 + 4;
                    m1p1 = p0p1 + 4;
                    m1m1 = p0m1 + 4;
                }
                // Right column: cout + 2*width - 1 is row 1, column width-1; with width 4 that is
                // cout + 7. m1p0 is cin + width (row 1, column 0) stepped back 4 bytes, which is
                // the last pixel of row 0. p0 repeats that column and p1 reads column width-2.
                cout2 = cout + (width << 1) - 1;
                m1p0 = (byte*)(cin + width) - 4;
                m1p1 = m1p0 + (width << 2);
                m1m1 = m1p1 + (width << 2);
                p0p0 = m1p0;
                p0p1 = m1p1;
                p0m1 = m1m1;
                p1m0 = p0p0 - 4;
                p1p1 = p0p1 - 4;
                p1m1 = p0m1 - 4;
                // Same walk down the right column, rebuilding p0 from m1 and placing p1 one pixel
                // to the left.
                for (int cr = 0; cr<height - 2; cr++)
                {
                    tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                        + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                        + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
                    tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                        + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                        + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
                    tmpSigned = tmpSum1 >> 31; //arithmetic
                    tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
                    tmpSigned = tmpSum2 >> 31; //arithmetic
                    tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
                    tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                        + ImageLookupTables.SquareTable[tmpSum2];
                    tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
                    tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
                    tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
                    *(tmpBgra + 3) = tmpOut;
                    *(cout2) = tmpBgraLow;
                    cout2 = cout2 + width;
                    m1p0 = m1p0 + (width << 2);
                    m1p1 = m1p1 + (width << 2);
                    m1m1 = m1m1 + (width << 2);
                    p0p0 = m1p0;
                    p0p1 = m1p1;
                    p0m1 = m1m1;
                    p1m0 = p0p0 - 4;
                    p1p1 = p0p1 - 4;
                    p1m1 = p0m1 - 4;
                }
            }
            else
            {
                // Single column of at least three rows: a row is one pixel here, so cout + 1 is
                // row 1 and each row step is 4 bytes. All three columns read the same pixel, which
                // makes tmpSum2 always 0, so only the vertical difference counts.
                cout2 = cout + 1;
                p1m0 = (byte*)(cin);
                p1p1 = p1m0 + 4;
                p1m1 = p1p1 + 4;
                p0p0 = p1m0;
                p0p1 = p1p1;
                p0m1 = p1m1;
                m1p0 = p0p0;
                m1p1 = p0p1;
                m1m1 = p0m1;
                // Each pass moves down one pixel and re-aims all three column groups at that same
                // column.
                for (int cr = 0; cr<height - 2; cr++)
                {
                    tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                        + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                        + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
                    tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                        + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                        + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
                    tmpSigned = tmpSum1 >> 31; //arithmetic
                    tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
                    tmpSigned = tmpSum2 >> 31; //arithmetic
                    tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
                    tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                        + ImageLookupTables.SquareTable[tmpSum2];
                    tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
                    tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
                    tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
                    *(tmpBgra + 3) = tmpOut;
                    *(cout2) = tmpBgraLow;
                    cout2 = cout2 + 1;
                    p1m0 = p1m0 + 4;
                    p1p1 = p1p1 + 4;
                    p1m1 = p1m1 + 4;
                    p0p0 = p1m0;
                    p0p1 = p1p1;
                    p0m1 = p1m1;
                    m1p0 = p0p0;
                    m1p1 = p0p1;
                    m1m1 = p0m1;
                }
            }
        }
        // Top and bottom border rows, columns 1..width-2, which exist only when there are at least
        // three columns.
        if (width >= 3)
        {
            if (height >= 2)
            {
                // Top row: output at row 0, column 1. In each column the top and middle pointers
                // both read row 0, so row 0 stands in for the row above, and the bottom pointers
                // read row 1.
                cout2 = cout+1;
                p1m0 = (byte*)(cin);
                p1p1 = p1m0;
                p1m1 = p1p1 + (width << 2);
                p0p0 = p1m0 + 4;
                p0p1 = p0p0;
                p0m1 = p1m1 + 4;
                m1p0 = p0p0 + 4;
                m1p1 = m1p0;
                m1m1 = p0m1 + 4;
                // Here cr counts columns. Each step moves one pixel right and sets the middle
                // pointers equal to the top ones again.
                for (int cr = 0; cr<width - 2; cr++)
                {
                    tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                        + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                        + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
                    tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                        + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                        + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
                    tmpSigned = tmpSum1 >> 31; //arithmetic
                    tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
                    tmpSigned = tmpSum2 >> 31; //arithmetic
                    tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
                    tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                        + ImageLookupTables.SquareTable[tmpSum2];
                    tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
                    tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
                    tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
                    *(tmpBgra + 3) = tmpOut;
                    *(cout2) = tmpBgraLow;
                    cout2 = cout2 + 1;
                    p1m0 = p1m0 + 4;
                    p1p1 = p1m0;
                    p1m1 = p1m1 + 4;
                    p0p0 = p1m0 + 4;
                    p0p1 = p0p0;
                    p0m1 = p1m1 + 4;
                    m1p0 = p0p0 + 4;
                    m1p1 = m1p0;
                    m1m1 = p0m1 + 4;
                }
                // Bottom row: cout + width*height - width + 1 is row height-1, column 1. Reads
                // start at row height-2 for the top pointers, and the middle and bottom pointers
                // both read row height-1. Example width 4, height 3: cout2 = cout + 9 and p1m0 is
                // at pixel 4.
                cout2 = cout + width * height - width + 1;
                p1m0 = (byte*)(cin + width * height - (width << 1));
                p1p1 = p1m0 + (width << 2);
                p1m1 = p1p1;
                p0p0 = p1m0 + 4;
                p0p1 = p1p1 + 4;
                p0m1 = p0p1;
                m1p0 = p0p0 + 4;
                m1p1 = p0p1 + 4;
                m1m1 = m1p1;
                // Steps one pixel right, rebuilding the repeated bottom-row pointers from the
                // middle ones.
                for (int cr = 0; cr<width - 2; cr++)
                {
                    tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                        + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                        + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
                    tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                        + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                        + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
                    tmpSigned = tmpSum1 >> 31; //arithmetic
                    tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
                    tmpSigned = tmpSum2 >> 31; //arithmetic
                    tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
                    tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                        + ImageLookupTables.SquareTable[tmpSum2];
                    tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
                    tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
                    tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
                    *(tmpBgra + 3) = tmpOut;
                    *(cout2) = tmpBgraLow;
                    cout2 = cout2 + 1;
                    p1m0 = p1m0 + 4;
                    p1p1 = p1p1 + 4;
                    p1m1 = p1p1;
                    p0p0 = p1m0 + 4;
                    p0p1 = p1p1 + 4;
                    p0m1 = p0p1;
                    m1p0 = p0p0 + 4;
                    m1p1 = p0p1 + 4;
                    m1m1 = m1p1;
                }
            }
            else
            {
                // Single row of at least three columns: all three window rows are row 0, so
                // tmpSum1 is always 0 and only the horizontal difference counts.
                cout2 = cout + 1;
                p1m0 = (byte*)(cin);
                p1p1 = p1m0;
                p1m1 = p1p1;
                p0p0 = p1m0 + 4;
                p0p1 = p0p0;
                p0m1 = p0p1;
                m1p0 = p0p0 + 4;
                m1p1 = m1p0;
                m1m1 = m1p1;
                // Moves right one pixel, keeping every row pointer of a column on the same pixel.
                for (int cr = 0; cr<width - 2; cr++)
                {
                    tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                        + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                        + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
                    tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                        + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                        + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
                    tmpSigned = tmpSum1 >> 31; //arithmetic
                    tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
                    tmpSigned = tmpSum2 >> 31; //arithmetic
                    tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
                    tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                        + ImageLookupTables.SquareTable[tmpSum2];
                    tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
                    tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
                    tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
                    *(tmpBgra + 3) = tmpOut;
                    *(cout2) = tmpBgraLow;
                    cout2 = cout2 + 1;
                    p1m0 = p1m0 + 4;
                    p1p1 = p1m0;
                    p1m1 = p1p1;
                    p0p0 = p1m0 + 4;
                    p0p1 = p0p0;
                    p0m1 = p0p1;
                    m1p0 = p0p0 + 4;
                    m1p1 = m1p0;
                    m1m1 = m1p1;
                }
            }
        }
        // The four corners, for images of at least 2x2. Each corner's window repeats the edge row
        // and the edge column that pass through that corner.
        if (width >= 2 && height >= 2)
        {
            // Top-left: the top and middle rows both read row 0, and the left and middle columns
            // both read column 0. The bottom row is row 1 and the right column is column 1.
            cout2 = cout;
            p1m0 = (byte*)(cin);
            p1p1 = p1m0;
            p1m1 = p1p1 + (width << 2);
            p0p0 = p1m0;
            p0p1 = p0p0;
            p0m1 = p1m1;
            m1p0 = p0p0 + 4;
            m1p1 = m1p0;
            m1m1 = p0m1 + 4;
            tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
            tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
            tmpSigned = tmpSum1 >> 31; //arithmetic
            tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
            tmpSigned = tmpSum2 >> 31; //arithmetic
            tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
            tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                + ImageLookupTables.SquareTable[tmpSum2];
            tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
            tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
            tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
            *(tmpBgra + 3) = tmpOut;
            *(cout2) = tmpBgraLow;
            // Top-right at cout + width - 1: the right and middle columns read column width-1 and
            // the left column reads width-2. The rows used are 0, 0 and 1.
            cout2 = cout + width - 1;
            m1p0 = (byte*)(cin + width) - 4;
            m1p1 = m1p0;
            m1m1 = m1p1 + (width << 2);
            p0p0 = m1p0;
            p0p1 = p0p0;
            p0m1 = m1m1;
            p1m0 = p0p0 - 4;
            p1p1 = p1m0;
            p1m1 = p0m1 - 4;
            tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
            tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
            tmpSigned = tmpSum1 >> 31; //arithmetic
            tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
            tmpSigned = tmpSum2 >> 31; //arithmetic
            tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
            tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                + ImageLookupTables.SquareTable[tmpSum2];
            tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
            tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
            tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
            *(tmpBgra + 3) = tmpOut;
            *(cout2) = tmpBgraLow;
            // Bottom-left at cout + width*height - width, which is row height-1, column 0. The top
            // row reads row height-2, the middle and bottom rows read row height-1, and the
            // columns are 0, 0 and 1.
            cout2 = cout + width*height - width;
            p1m0 = (byte*)(cin + width*height - (width << 1));
            p1p1 = p1m0 + (width << 2);
            p1m1 = p1p1;
            p0p0 = p1m0;
            p0p1 = p1p1;
            p0m1 = p0p1;
            m1p0 = p0p0 + 4;
            m1p1 = p0p1 + 4;
            m1m1 = m1p1;
            tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
            tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
            tmpSigned = tmpSum1 >> 31; //arithmetic
            tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
            tmpSigned = tmpSum2 >> 31; //arithmetic
            tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
            tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                + ImageLookupTables.SquareTable[tmpSum2];
            tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
            tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
            tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
            *(tmpBgra + 3) = tmpOut;
            *(cout2) = tmpBgraLow;
            // Bottom-right, the last pixel. m1p0 is cin + width*height - width (row height-1,
            // column 0) stepped back 4 bytes, which is row height-2, column width-1. Example 3x3:
            // cout2 = cout + 8 and m1p0 is at pixel 5.
            cout2 = cout + width*height - 1;
            m1p0 = (byte*)(cin + width*height - width) - 4;
            m1p1 = m1p0 + (width << 2);
            m1m1 = m1p1;
            p0p0 = m1p0;
            p0p1 = m1p1;
            p0m1 = p0p1;
            p1m0 = p0p0 - 4;
            p1p1 = p0p1 - 4;
            p1m1 = p1p1;
            tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
            tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
            tmpSigned = tmpSum1 >> 31; //arithmetic
            tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
            tmpSigned = tmpSum2 >> 31; //arithmetic
            tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
            tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                + ImageLookupTables.SquareTable[tmpSum2];
            tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
            tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
            tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
            *(tmpBgra + 3) = tmpOut;
            *(cout2) = tmpBgraLow;
        }
        else if (width == 1 && height == 1)
        {
            // Single pixel: every pointer reads it, so both sums are 0 and the output is what the
            // two tables give for zero magnitudes.
            cout2 = cout;
            p1m0 = (byte*)(cin);
            p1p1 = (byte*)(cin);
            p1m1 = (byte*)(cin);
            p0p0 = (byte*)(cin);
            p0p1 = (byte*)(cin);
            p0m1 = (byte*)(cin);
            m1p0 = (byte*)(cin);
            m1p1 = (byte*)(cin);
            m1m1 = (byte*)(cin);
            tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
            tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
            tmpSigned = tmpSum1 >> 31; //arithmetic
            tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
            tmpSigned = tmpSum2 >> 31; //arithmetic
            tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
            tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                + ImageLookupTables.SquareTable[tmpSum2];
            tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
            tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
            tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
            *(tmpBgra + 3) = tmpOut;
            *(cout2) = tmpBgraLow;
        }
        else if (width == 1)
        {
            // Width 1 with at least two rows, so only the top and bottom pixels remain. For the
            // top pixel the rows used are 0, 0 and 1, and the next row is just 4 bytes on.
            cout2 = cout;
            p1m0 = (byte*)(cin);
            p1p1 = p1m0;
            p1m1 = p1p1 + 4;
            p0p0 = p1m0;
            p0p1 = p0p0;
            p0m1 = p1m1;
            m1p0 = p0p0;
            m1p1 = m1p0;
            m1m1 = p0m1;
            tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
            tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
            tmpSigned = tmpSum1 >> 31; //arithmetic
            tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
            tmpSigned = tmpSum2 >> 31; //arithmetic
            tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
            tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                + ImageLookupTables.SquareTable[tmpSum2];
            tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
            tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
            tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
            *(tmpBgra + 3) = tmpOut;
            *(cout2) = tmpBgraLow;
            // Bottom pixel: with width 1, cout + width*height - width is the last pixel. The rows
            // used are height-2, height-1 and height-1. Example height 2: cout2 = cout + 1 and
            // p1m0 is at pixel 0.
            cout2 = cout + width*height - width;
            p1m0 = (byte*)(cin + width*height - (width << 1));
            p1p1 = p1m0 + 4;
            p1m1 = p1p1;
            p0p0 = p1m0;
            p0p1 = p1p1;
            p0m1 = p0p1;
            m1p0 = p0p0;
            m1p1 = p0p1;
            m1m1 = m1p1;
            tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
            tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
            tmpSigned = tmpSum1 >> 31; //arithmetic
            tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
            tmpSigned = tmpSum2 >> 31; //arithmetic
            tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
            tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                + ImageLookupTables.SquareTable[tmpSum2];
            tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
            tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
            tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
            *(tmpBgra + 3) = tmpOut;
            *(cout2) = tmpBgraLow;
        }
        else
        {
            // Remaining case, one row of at least two columns. For the left end every row pointer
            // reads row 0, and the columns are 0, 0 and 1.
            cout2 = cout;
            p1m0 = (byte*)(cin);
            p1p1 = p1m0;
            p1m1 = p1p1;
            p0p0 = p1m0;
            p0p1 = p0p0;
            p0m1 = p0p1;
            m1p0 = p0p0 + 4;
            m1p1 = m1p0;
            m1m1 = m1p1;
            tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
            tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
            tmpSigned = tmpSum1 >> 31; //arithmetic
            tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
            tmpSigned = tmpSum2 >> 31; //arithmetic
            tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
            tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                + ImageLookupTables.SquareTable[tmpSum2];
            tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
            tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
            tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
            *(tmpBgra + 3) = tmpOut;
            *(cout2) = tmpBgraLow;
            // Right end at cout + width - 1: the columns are width-2, width-1 and width-1, so
            // tmpSum1 is again 0.
            cout2 = cout + width - 1;
            m1p0 = (byte*)(cin + width) - 4;
            m1p1 = m1p0;
            m1m1 = m1p1;
            p0p0 = m1p0;
            p0p1 = p0p0;
            p0m1 = p0p1;
            p1m0 = p0p0 - 4;
            p1p1 = p1m0;
            p1m1 = p1p1;
            tmpSum1 = -(*(byte *)(p1m0 + 3)) + -(*(byte *)(p0p0 + 3))
                + -(*(byte *)(m1p0 + 3)) + *(byte *)(p1m1 + 3)
                + *(byte *)(p0m1 + 3) + *(byte *)(m1m1 + 3);
            tmpSum2 = (*(byte *)(p1m0 + 3)) + -(*(byte *)(m1p0 + 3))
                + *(byte *)(p1p1 + 3) + -(*(byte *)(m1p1 + 3))
                + *(byte *)(p1m1 + 3) + -(*(byte *)(m1m1 + 3));
            tmpSigned = tmpSum1 >> 31; //arithmetic
            tmpSum1 = (tmpSigned & -tmpSum1) | (~tmpSigned & tmpSum1);
            tmpSigned = tmpSum2 >> 31; //arithmetic
            tmpSum2 = (tmpSigned & -tmpSum2) | (~tmpSigned & tmpSum2);
            tmpRet = ImageLookupTables.SquareTable[tmpSum1]
                + ImageLookupTables.SquareTable[tmpSum2];
            tmpSigned = ((int)tmpRet - 0xFFFF) >> 31;
            tmpRet = ((uint)((~tmpSigned) & 0xFFFF)) | (((uint)tmpSigned) & tmpRet);
            tmpOut = ImageLookupTables.SqrtByteTable[tmpRet];
            *(tmpBgra + 3) = tmpOut;
            *(cout2) = tmpBgraLow;
        }
    }
}
