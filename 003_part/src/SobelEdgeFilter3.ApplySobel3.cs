internal unsafe partial class SobelEdgeFilter3
{
    /// <summary>
    /// Computes an edge magnitude for each pixel of an image na pixels wide and nol rows tall,
    /// reading 32-bit pixels from p2 and writing one 32-bit result per pixel to p3. The blocks
    /// below write disjoint sets of destination pixels: interior, left and right columns, top and
    /// bottom rows, corners, then the one-pixel, one-column and one-row cases. A neighbour outside
    /// the image is replaced by the nearest edge pixel. All reads come from p2 and all writes go to
    /// p3, so if the buffers overlapped, later windows would read results already stored.
    /// </summary>
    static void ApplySobel3(int na, int nol, uint* p2, uint* p3)
    {
        /////////

        if (na < 1) { throw new InvalidArgumentException(); }
        if (nol < 1) { throw new InvalidArgumentException(); }

        if (p2 == null) { throw new InvalidArgumentException(); }
        if (p3 == null) { throw new InvalidArgumentException(); }

        /////////

        var stride = na << 2;

        uint* p31;
        byte* tl, tc, tr, ml, mr, bl, bc, br;

        //////////

        if ((na >= 3) && (nol >= 3)) // The inner pixels.
        {
            // The destination starts at row 1, column 1 (index 6 when na is 5). The eight byte
            // pointers form the 3x3 window around that pixel, so one pixel step is 4 bytes and one
            // row step is stride bytes.
            p31 = p3 + na + 1;

            tl = (byte*)p2;
            ml = tl + stride;
            bl = ml + stride;
            tc = tl + 4;
            bc = bl + 4;
            tr = tc + 4;
            mr = ml + 8;
            br = bc + 4;

            // Each pass handles the na - 2 inner pixels of one row.
            for (int row = 0; row < (nol - 2); row++)
            {
                for (int col = 0; col < (na - 2); col++)
                {
                    Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

                    ////

                    p31 = p31 + 1;

                    //

                    tl = tl + 4;
                    ml = ml + 4;
                    bl = bl + 4;
                    tc = tc + 4;
                    bc = bc + 4;
                    tr = tr + 4;
                    mr = mr + 4;
                    br = br + 4;
                }

                //

                p31 = p31 + 2;

                //

                tl = tl + 8;
                // After na - 2 steps the window's left column is at column na - 2. Adding 8 bytes
                // moves it to column 0 of the next row, just as p31 + 2 skips from the last column
                // past column 0 of the next row.
                ml = ml + 8;
                bl = bl + 8;
                tc = tc + 8;
                bc = bc + 8;
                tr = tr + 8;
                mr = mr + 8;
                br = br + 8;
            }
        }

        if (nol >= 3) // The left and the right side.
        {
            if (na >= 2)
            {
                ///////// The left side.

                p31 = p3 + na;

                // For column 0 the left neighbours alias the centre column (tl = tc, bl = bc), so
                // the column is its own left neighbour.
                tl = (byte*)p2;
                ml = tl + stride;
                bl = ml + stride;
                tc = tl;
                bc = bl;
                tr = tc + 4;
                mr = ml + 4;
                br = bc + 4;

                // Each pass moves the window down one row, so p31 advances by na.
                for (int row = 0; row < (nol - 2); row++)
                {
                    Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

                    ////

                    p31 = p31 + na;

                    //

                    tl = tl + stride;
                    ml = ml + stride;
                    bl = bl + stride;
                    tc = tl;
                    bc = bl;
                    tr = tc + 4;
                    mr = ml + 4;
                    br = bc + 4;
                }

                //////// The right side.

                p31 = (p3 + (na * 2)) - 1;

                // p2 + na - 1 is the last pixel of row 0. The right neighbours alias the centre
                // column, mirroring the left side.
                tr = (byte*)(p2 + na - 1);
                mr = tr + stride;
                br = mr + stride;
                tc = tr;
                bc = br;
                tl = tc - 4;
                ml = mr - 4;
                bl = bc - 4;

                for (int row = 0; row < (nol - 2); row++)
                {
                    Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

                    ////

                    p31 = p31 + na;

                    //

                    tr = tr + stride;
                    mr = mr + stride;
                    br = br + stride;
                    tc = tr;
                    bc = br;
                    tl = tc - 4;
                    ml = mr - 4;
                    bl = bc - 4;
                }
            }

            else // if (na == 1)
            {
                p31 = p3 + 1;

                // With na equal to 1 the stride is 4 bytes, so tl + 4 is the pixel on the next
                // row. All three window columns are the same column, which makes the horizontal
                // gradient zero.
                tl = (byte*)p2;
                ml = tl + 4;
                bl = ml + 4;
                tc = tl;
                bc = bl;
                tr = tc;
                mr = ml;
                br = bc;

                for (int row = 0; row < (nol - 2); row++)
                {
                    Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

                    ////

                    p31 = p31 + 1;

                    //

                    tl = tl + 4;
                    ml = ml + 4;
                    bl = bl + 4;
                    tc = tl;
                    bc = bl;
                    tr = tc;
                    mr = ml;
                    br = bc;
                }
            }
        }

        if (na >= 3) // The upper and the lower side.
        {
            if (nol >= 2)
            {
                ///////// The upper side.

                p31 = p3 + 1;

                // For row 0 the missing row above is replaced by row 0 itself. The window's top
                // and middle rows both point into row 0, while its bottom row is row 1.
                tl = (byte*)p2;
                ml = tl;
                bl = ml + stride;
                tc = tl + 4;
                bc = bl + 4;
                tr = tc + 4;
                mr = tr;
                br = bc + 4;

                for (int col = 0; col < (na - 2); col++)
                {
                    Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

                    ////

                    p31 = p31 + 1;

                    //

                    tl = tl + 4;
                    ml = tl;
                    bl = bl + 4;
                    tc = tl + 4;
                    bc = bl + 4;
                    tr = tc + 4;
                    mr = tr;
                    br = bc + 4;
                }

                //////// The lower side.

                p31 = p3 + na * nol - na + 1;

                // p2 + na * nol - 2 * na is column 0 of row nol - 2; with na = 4 and nol = 3 that
                // is offset 4, row 1. The window's bottom row repeats row nol - 1.
                tl = (byte*)(p2 + na * nol - (na * 2));
                ml = tl + stride;
                bl = ml;
                tc = tl + 4;
                bc = ml + 4;
                tr = tc + 4;
                mr = ml + 8;
                br = mr;

                for (int col = 0; col < (na - 2); col++)
                {
                    Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

                    ////

                    p31 = p31 + 1;

                    //

                    tl = tl + 4;
                    ml = ml + 4;
                    bl = ml;
                    tc = tl + 4;
                    bc = ml + 4;
                    tr = tc + 4;
                    mr = ml + 8;
                    br = mr;
                }
            }

            else // if (nol == 1)
            {
                p31 = p3 + 1;

                // A single row collapses all three window rows onto row 0, so the vertical
                // gradient is zero.
                tl = (byte*)p2;
                ml = tl;
                bl = tl;
                tc = tl + 4;
                bc = tc;
                tr = tc + 4;
                mr = tr;
                br = tr;

                for (int col = 0; col < (na - 2); col++)
                {
                    Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

                    ////

                    p31 = p31 + 1;

                    //

                    tl = tl + 4;
                    ml = tl;
                    bl = tl;
                    tc = tl + 4;
                    bc = tc;
                    tr = tc + 4;
                    mr = tr;
                    br = tr;
                }
            }
        }

        ///

        if ((na >= 2) && (nol >= 2)) // The four corners.
        {
            // Corners exist only when both sizes are at least 2. Each corner repeats its own row
            // and column for the missing neighbours. The return after the last corner keeps the
            // one-row and one-column cases below from running.
            p31 = p3 + 0;

            tl = (byte*)p2;
            ml = tl;
            bl = ml + stride;
            tc = tl;
            bc = bl;
            tr = tc + 4;
            mr = tr;
            br = bc + 4;

            Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

            ////

            p31 = (p3 + na) - 1;

            tr = (byte*)(p2 + na - 1);
            mr = tr;
            br = mr + stride;
            tc = tr;
            bc = br;
            tl = tc - 4;
            ml = tl;
            bl = bc - 4;

            Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

            ////

            p31 = (p3 + na * nol) - na;

            tl = (byte*)(p2 + na * nol - (na * 2));
            ml = tl + stride;
            bl = ml;
            tc = tl;
            bc = ml;
            tr = tc + 4;
            mr = ml + 4;
            br = mr;

            Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

            ////

            p31 = (p3 + na * nol) - 1;

            // p2 + na * nol - na - 1 is the last column of row nol - 2, which is the window's top
            // row for the bottom-right corner.
            tr = (byte*)(p2 + na * nol - na - 1);
            mr = tr + stride;
            br = mr;
            tc = tr;
            bc = mr;
            tl = tc - 4;
            ml = mr - 4;
            bl = ml;

            Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

            return ;
        }

        // Code from here on runs only when na or nol is 1. For a single pixel every pointer is the
        // same byte, so both gradients are 0.
        if ((na == 1) && (nol == 1)) // The pixel.
        {
            p31 = p3 + 0;

            tl = (byte*)p2;
            ml = tl;
            bl = tl;
            tc = tl;
            bc = tl;
            tr = tl;
            mr = tl;
            br = tl;

            Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

            return ;
        }

        // For one column with nol at least 2, only rows 0 and nol - 1 remain; when nol is 3 or
        // more, the rows between were handled by the na equal to 1 branch above.
        if ((na == 1)) // The top and the bottom of a single column.
        {
            p31 = p3 + 0;

            tl = (byte*)p2;
            ml = tl;
            bl = ml + 4;
            tc = tl;
            bc = bl;
            tr = tl;
            mr = tl;
            br = bl;

            Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

            ////

            p31 = (p3 + na * nol) - na;

            // Because na is 1, this is the pixel of row nol - 2, and ml is the last row.
            tl = (byte*)(p2 + na * nol - (na * 2));
            ml = tl + 4;
            bl = ml;
            tc = tl;
            bc = ml;
            tr = tl;
            mr = ml;
            br = ml;

            Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

            return ;
        }

        // The left and the right end of a single row.
        {
            // What remains is one row with na at least 2. Only its two end pixels are left; when
            // na is 3 or more, the pixels between were handled by the nol equal to 1 branch.
            p31 = p3 + 0;

            tl = (byte*)p2;
            ml = tl;
            bl = tl;
            tc = tl;
            bc = tl;
            tr = tl + 4;
            mr = tr;
            br = tr;

            Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

            ////

            p31 = (p3 + na) - 1;

            tr = (byte*)(p2 + na - 1);
            mr = tr;
            br = tr;
            tc = tr;
            bc = tr;
            tl = tr - 4;
            ml = tl;
            bl = tl;

            Store(p31, Edge(tl, tc, tr, ml, mr, bl, bc, br));

            return ;
        }
    }

    //////////

    static byte Edge(byte* tl, byte* tc, byte* tr, byte* ml, byte* mr, byte* bl, byte* bc, byte* br)
    {
        // Only byte 3 of each pixel is read. (x << 1) + x is 3x and (x << 4) - (x << 1) is 14x. So
        // pmy1 is the bottom row minus the top row with weights 3, 14, 3, and pmx1 is the left
        // column minus the right column with the same weights. The centre pixel is not used. Each
        // sum lies in -5100..5100, since (3 + 14 + 3) * 255 = 5100; for example, a top row of 0
        // and a bottom row of 255 gives pmy1 = 5100.
        var pmy1 = -((tl[3] << 1) + tl[3]) + -((tc[3] << 4) - (tc[3] << 1)) + -((tr[3] << 1) + tr[3]) + ((bl[3] << 1) + bl[3]) + ((bc[3] << 4) - (bc[3] << 1)) + ((br[3] << 1) + br[3]);
        var pmx1 = ((tl[3] << 1) + tl[3]) + -((tr[3] << 1) + tr[3]) + ((ml[3] << 4) - (ml[3] << 1)) + -((mr[3] << 4) - (mr[3] << 1)) + ((bl[3] << 1) + bl[3]) + -((br[3] << 1) + br[3]);

        { var m = pmy1 >> 31; pmy1 = (m & -pmy1) | (~m & pmy1); }
        { var m = pmx1 >> 31; pmx1 = (m & -pmx1) | (~m & pmx1); }

        // Sum of the two squared gradients as looked up in the table; the table values are not
        // shown, so the scale of this sum rests on SquareTable.
        uint szxy0 = ImageLookupTables.SquareTable[pmy1] + ImageLookupTables.SquareTable[pmx1];

        { var x0 = (int)szxy0 - 65535; var m = x0 >> 31; szxy0 = (uint)(~m & 65535) | ((uint)m & szxy0); }

        // The two blocks above take absolute values without branching: v >> 31 is -1 for a
        // negative v and 0 otherwise, so the mask picks -v or v. This keeps both SquareTable
        // indices in 0..5100. The sum is then capped the same way: m is 0 once the sum reaches
        // 65535, which forces 65535. As a result, SqrtByteTable is indexed only in 0..65535.
        return ImageLookupTables.SqrtByteTable[(int)szxy0];
    }

    /// <summary>
    /// Overwrites the destination pixel so that byte 3 holds the edge value and the other three
    /// bytes are zero.
    /// </summary>
    static void Store(uint* p31, byte by)
    {
        uint vf = 0;
        var void0 = (byte*)&vf;

        // Byte 3 is the same byte position that Edge reads, so the result lands in the channel the
        // filter takes as input.
        void0[3] = by;
        *p31 = vf;
    }
}
