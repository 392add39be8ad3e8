internal sealed partial class BandInterleaver
{
    /// <summary>
    /// Copies twelve equally sized source tiles into one destination image of width by height
    /// pixels. It uses a 4-column by 3-row grid when the width has room for four tiles plus three
    /// pixels, and otherwise a 3-column by 4-row grid. The leading and trailing margins are equal,
    /// and the leftover space goes to the inner gaps. Sources fill the cells row-major, so source0
    /// lands in the top-left cell and the rest follow left to right along each row. When clear is
    /// true, the whole destination is first painted with fillColor.
    /// </summary>
    internal static unsafe void InterleaveThirteenPlanes(int width, int height, uint* destination, uint* source0, uint* source1, uint* source2, uint* source3, uint* source4, uint* source5, uint* source6, uint* source7, uint* source8, uint* source9, uint* source10, uint* source11, bool clear, uint fillColor, int tileWidth, int tileHeight)
    {
        // There is one write cursor and one read cursor per tile. All cursors advance in lockstep,
        // so a single pair of loops moves every tile at once.
        uint* dst0 = null;
        uint* dst1 = null;
        uint* dst2 = null;
        uint* dst3 = null;
        uint* dst4 = null;
        uint* dst5 = null;
        uint* dst6 = null;
        uint* dst7 = null;
        uint* dst8 = null;
        uint* dst9 = null;
        uint* dst10 = null;
        uint* dst11 = null;
        uint* src0 = null;
        uint* src1 = null;
        uint* src2 = null;
        uint* src3 = null;
        uint* src4 = null;
        uint* src5 = null;
        uint* src6 = null;
        uint* src7 = null;
        uint* src8 = null;
        uint* src9 = null;
        uint* src10 = null;
        uint* src11 = null;
        uint* fill = null;
        // These are cell origins in pixels: columnX* are left edges and rowY* are top edges. The
        // unused fourth column or row stays 0, and rowY3 also serves as the layout marker tested
        // before copying.
        int columnX0 = 0;
        int columnX1 = 0;
        int columnX2 = 0;
        int columnX3 = 0;
        int rowY0 = 0;
        int rowY1 = 0;
        int rowY2 = 0;
        int rowY3 = 0;
        // Each skip is the distance from the end of a tile row to the end of the destination row.
        // Added to the tile's column origin, it gives the stride to the next row.
        int skip0 = 0;
        int skip1 = 0;
        int skip2 = 0;
        int skip3 = 0;
        int skip4 = 0;
        int skip5 = 0;
        int skip6 = 0;
        int skip7 = 0;
        int skip8 = 0;
        int skip9 = 0;
        int skip10 = 0;
        int skip11 = 0;
        // These hold the leading margin and the inner gaps, horizontally and vertically. The
        // trailing margin is never stored, because the gaps absorb everything except the two
        // margins, which leaves it equal to the leading one.
        int marginLeft = 0;
        int gapX1 = 0;
        int gapX2 = 0;
        int gapX3 = 0;
        int marginTop = 0;
        int gapY1 = 0;
        int gapY2 = 0;
        int gapY3 = 0;
        int spare = 0;
        int margin = 0;
        uint* rowStart = null;
        int pixelCount = 0;

        // Each pointer is checked before anything is written. A rejected call therefore throws
        // InvalidArgumentException and leaves the destination untouched.
        if (destination == null)
        {
            throw new InvalidArgumentException();
        }
        if (source0 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source1 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source2 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source3 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source4 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source5 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source6 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source7 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source8 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source9 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source10 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source11 == null)
        {
            throw new InvalidArgumentException();
        }
        // Only width, height and tileWidth are range-checked here. Buffer lengths cannot be read
        // from raw pointers, so the caller must supply tileWidth*tileHeight pixels per source and
        // width*height pixels for the destination.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (tileWidth < 1)
        {
            throw new InvalidArgumentException();
        }
        // The 4x3 grid is chosen when width is at least four tiles plus three pixels, one pixel
        // for each inner gap. For example, tileWidth 20 needs width 83 or more.
        if (width >= ((tileWidth << 2) + 3))
        {
            // This is the horizontal space left after four tiles.
            spare = width - (tileWidth << 2);
            // With at least 7 spare pixels, three are set aside for the inner gaps. The rest is
            // divided into five shares (two margins and three gaps), and one share becomes the
            // margin. For example, width 100 and tileWidth 20 give spare 20, then 17, so the
            // margin is 3.
            if (spare >= 7)
            {
                spare -= 3;
                margin = spare / 5;
                marginLeft = margin;
                // The gaps get everything not used by the tiles or the two margins, and the first
                // gap takes the remainder of the three-way split. Continuing the example: 100-80-6
                // = 14, so gapX2 = gapX3 = 4 and gapX1 = 6. Columns start at 3, 29, 53 and 77, and
                // the last tile ends at 97, leaving a right margin of 3.
                gapX1 = width - (tileWidth << 2) - (margin << 1);
                gapX2 = gapX1 / 3;
                gapX3 = gapX2;
                gapX1 -= gapX2 << 1;
            }
            else
            {
                // With 3 to 6 spare pixels, the grid sits flush at both edges and all spare width
                // goes to the gaps. For example, width 85 and tileWidth 20 give gaps 3, 1 and 1,
                // with columns at 0, 23, 44 and 65.
                marginLeft = 0;
                gapX1 = width - (tileWidth << 2);
                gapX2 = gapX1 / 3;
                gapX3 = gapX2;
                gapX1 -= gapX2 << 1;
            }
            // Two pixels for the two inner gaps are subtracted before the test. The margin branch
            // therefore needs height minus three tiles to be at least 7. For example, height 80
            // and tileHeight 20 give spare 18, so the margin is 4.
            spare = height - ((tileHeight << 1) + tileHeight) - 2;
            margin = spare / 4;
            if (spare >= 5)
            {
                marginTop = margin;
                gapY1 = height - ((tileHeight << 1) + tileHeight) - (margin << 1);
                // The two gaps split what remains, and the second gap takes any odd pixel. In the
                // example, 80-60-8 = 12 becomes 6 and 6, giving rows at 4, 30 and 56 and a bottom
                // margin of 4.
                gapY2 = gapY1 - (gapY1 >> 1);
                gapY1 >>= 1;
            }
            else
            {
                // When there is too little height for margins, rows start at 0 and the gaps share
                // all the spare height. The second gap takes the extra pixel when the total is
                // odd.
                marginTop = 0;
                gapY1 = height - ((tileHeight << 1) + tileHeight);
                gapY2 = gapY1 - (gapY1 >> 1);
                gapY1 >>= 1;
            }
            // Each origin is one tile plus one gap past the previous origin, accumulated left to
            // right and top to bottom.
            columnX0 = marginLeft;
            columnX1 = columnX0 + tileWidth + gapX1;
            columnX2 = columnX1 + tileWidth + gapX2;
            columnX3 = columnX2 + tileWidth + gapX3;
            rowY0 = marginTop;
            rowY1 = rowY0 + tileHeight + gapY1;
            rowY2 = rowY1 + tileHeight + gapY2;
            // Setting rowY3 to 0 marks the 4x3 layout, and the copy step below branches on it.
            rowY3 = 0;
        }
        else
        {
            // This is the portrait layout with three columns. Here the 5-pixel test comes before
            // two pixels are reserved for the inner gaps, and the rest is split into four shares.
            // For example, width 70 and tileWidth 20 give spare 10, then 8, so the margin is 2.
            spare = width - ((tileWidth << 1) + tileWidth);
            if (spare >= 5)
            {
                spare -= 2;
                margin = spare / 4;
                marginLeft = margin;
                // In the example, the gaps are 70-60-4 = 6, split 3 and 3 with the second gap
                // taking any odd pixel. Columns start at 2, 25 and 48, and the last tile ends at
                // 68.
                gapX1 = width - ((tileWidth << 1) + tileWidth) - (margin << 1);
                gapX2 = gapX1 - (gapX1 >> 1);
                gapX1 >>= 1;
            }
            else
            {
                // With fewer than 5 spare pixels there is no margin, and the two gaps share all
                // the spare width.
                marginLeft = 0;
                gapX1 = width - ((tileWidth << 1) + tileWidth);
                gapX2 = gapX1 - (gapX1 >> 1);
                gapX1 >>= 1;
            }
            // Four tile rows follow the same scheme as four columns in the landscape branch: three
            // pixels are reserved and the rest goes into five shares. For example, height 100 and
            // tileHeight 20 give margin 3, gaps 6, 4 and 4, and rows at 3, 29, 53 and 77.
            spare = height - (tileHeight << 2);
            if (spare >= 7)
            {
                spare -= 3;
                margin = spare / 5;
                marginTop = margin;
                gapY1 = height - (tileHeight << 2) - (margin << 1);
                gapY2 = gapY1 / 3;
                gapY3 = gapY2;
                gapY1 -= gapY2 << 1;
            }
            else
            {
                marginTop = 0;
                gapY1 = height - (tileHeight << 2);
                gapY2 = gapY1 / 3;
                gapY3 = gapY2;
                gapY1 -= gapY2 << 1;
            }
            columnX0 = marginLeft;
            columnX1 = columnX0 + tileWidth + gapX1;
            columnX2 = columnX1 + tileWidth + gapX2;
            // There is no fourth column, so columnX3 stays 0. Here rowY3 holds the fourth row's
            // real offset, which the copy step tests.
            columnX3 = 0;
            rowY0 = marginTop;
            rowY1 = rowY0 + tileHeight + gapY1;
            rowY2 = rowY1 + tileHeight + gapY2;
            rowY3 = rowY2 + tileHeight + gapY3;
        }
        // This optional background pass covers all width*height pixels. It has to run before the
        // tiles are copied, because it overwrites the whole buffer. Without it, margin and gap
        // pixels keep whatever the destination already held.
        if (clear)
        {
            pixelCount = width * height;
            fill = destination;
            int p;
            for (p = 0; p < pixelCount; ++p)
            {
                *fill = fillColor;
                fill++;
            }
        }
        // Each source is read as tileHeight rows of tileWidth contiguous pixels with no row
        // padding. Its cursor simply keeps advancing.
        src0 = source0;
        src1 = source1;
        src2 = source2;
        src3 = source3;
        src4 = source4;
        src5 = source5;
        src6 = source6;
        src7 = source7;
        src8 = source8;
        src9 = source9;
        src10 = source10;
        src11 = source11;
        int y;
        // In the landscape 4x3 layout, sources 0-3 fill the top row, 4-7 the middle row and 8-11
        // the bottom row.
        if (rowY3 == 0)
        {
            // A skip depends only on the column, so tiles in the same column share a value.
            skip0 = width - (columnX0 + tileWidth);
            skip1 = width - (columnX1 + tileWidth);
            skip2 = width - (columnX2 + tileWidth);
            skip3 = width - (columnX3 + tileWidth);
            skip4 = width - (columnX0 + tileWidth);
            skip5 = width - (columnX1 + tileWidth);
            skip6 = width - (columnX2 + tileWidth);
            skip7 = width - (columnX3 + tileWidth);
            skip8 = width - (columnX0 + tileWidth);
            skip9 = width - (columnX1 + tileWidth);
            skip10 = width - (columnX2 + tileWidth);
            skip11 = width - (columnX3 + tileWidth);
            // Each cursor starts at its cell's top-left pixel, which is the row origin times width
            // plus the column origin.
            rowStart = destination + width * rowY0;
            dst0 = rowStart + columnX0;
            dst1 = rowStart + columnX1;
            dst2 = rowStart + columnX2;
            dst3 = rowStart + columnX3;
            rowStart = destination + width * rowY1;
            dst4 = rowStart + columnX0;
            dst5 = rowStart + columnX1;
            dst6 = rowStart + columnX2;
            dst7 = rowStart + columnX3;
            rowStart = destination + width * rowY2;
            dst8 = rowStart + columnX0;
            dst9 = rowStart + columnX1;
            dst10 = rowStart + columnX2;
            dst11 = rowStart + columnX3;
            // Each outer pass copies one tile row of every tile, and the inner loop moves one
            // pixel in all twelve tiles.
            for (y = 0; y < tileHeight; ++y)
            {
                int x;
                for (x = 0; x < tileWidth; ++x)
                {
                    *dst0 = *src0;
                    *dst1 = *src1;
                    *dst2 = *src2;
                    *dst3 = *src3;
                    *dst4 = *src4;
                    *dst5 = *src5;
                    *dst6 = *src6;
                    *dst7 = *src7;
                    *dst8 = *src8;
                    *dst9 = *src9;
                    *dst10 = *src10;
                    *dst11 = *src11;
                    dst0++;
                    dst1++;
                    dst2++;
                    dst3++;
                    dst4++;
                    dst5++;
                    dst6++;
                    dst7++;
                    dst8++;
                    dst9++;
                    dst10++;
                    dst11++;
                    src0++;
                    src1++;
                    src2++;
                    src3++;
                    src4++;
                    src5++;
                    src6++;
                    src7++;
                    src8++;
                    src9++;
                    src10++;
                    src11++;
                }
                // After tileWidth pixels, skip plus the column origin equals width minus
                // tileWidth, which lands the cursor on the same column one row down. For example,
                // width 100, column 29 and tileWidth 20 give skip 51, and 51 + 29 = 80.
                dst0 += skip0 + columnX0;
                dst1 += skip1 + columnX1;
                dst2 += skip2 + columnX2;
                dst3 += skip3 + columnX3;
                dst4 += skip4 + columnX0;
                dst5 += skip5 + columnX1;
                dst6 += skip6 + columnX2;
                dst7 += skip7 + columnX3;
                dst8 += skip8 + columnX0;
                dst9 += skip9 + columnX1;
                dst10 += skip10 + columnX2;
                dst11 += skip11 + columnX3;
            }
            // Returning here keeps the 3x4 path below from also writing into the destination.
            return;
        }
        // In the portrait 3x4 layout only three column origins exist, so skips and cursors cycle
        // through columns 0, 1 and 2. Sources 0-2 fill the top row, and so on down to sources 9-11
        // in the fourth row.
        skip0 = width - (columnX0 + tileWidth);
        skip1 = width - (columnX1 + tileWidth);
        skip2 = width - (columnX2 + tileWidth);
        skip3 = width - (columnX0 + tileWidth);
        skip4 = width - (columnX1 + tileWidth);
        skip5 = width - (columnX2 + tileWidth);
        skip6 = width - (columnX0 + tileWidth);
        skip7 = width - (columnX1 + tileWidth);
        skip8 = width - (columnX2 + tileWidth);
        skip9 = width - (columnX0 + tileWidth);
        skip10 = width - (columnX1 + tileWidth);
        skip11 = width - (columnX2 + tileWidth);
        rowStart = destination + width * rowY0;
        dst0 = rowStart + columnX0;
        dst1 = rowStart + columnX1;
        dst2 = rowStart + columnX2;
        rowStart = destination + width * rowY1;
        dst3 = rowStart + columnX0;
        dst4 = rowStart + columnX1;
        dst5 = rowStart + columnX2;
        rowStart = destination + width * rowY2;
        dst6 = rowStart + columnX0;
        dst7 = rowStart + columnX1;
        dst8 = rowStart + columnX2;
        // This fourth row of cells is the one the landscape path lacks.
        rowStart = destination + width * rowY3;
        dst9 = rowStart + columnX0;
        dst10 = rowStart + columnX1;
        dst11 = rowStart + columnX2;
        for (y = 0; y < tileHeight; ++y)
        {
            int x;
            for (x = 0; x < tileWidth; ++x)
            {
                *dst0 = *src0;
                *dst1 = *src1;
                *dst2 = *src2;
                *dst3 = *src3;
                *dst4 = *src4;
                *dst5 = *src5;
                *dst6 = *src6;
                *dst7 = *src7;
                *dst8 = *src8;
                *dst9 = *src9;
                *dst10 = *src10;
                *dst11 = *src11;
                dst0++;
                dst1++;
                dst2++;
                dst3++;
                dst4++;
                dst5++;
                dst6++;
                dst7++;
                dst8++;
                dst9++;
                dst10++;
                dst11++;
                src0++;
                src1++;
                src2++;
                src3++;
                src4++;
                src5++;
                src6++;
                src7++;
                src8++;
                src9++;
                src10++;
                src11++;
            }
            // The stride matches the landscape path: width minus tileWidth per tile row.
            dst0 += skip0 + columnX0;
            dst1 += skip1 + columnX1;
            dst2 += skip2 + columnX2;
            dst3 += skip3 + columnX0;
            dst4 += skip4 + columnX1;
            dst5 += skip5 + columnX2;
            dst6 += skip6 + columnX0;
            dst7 += skip7 + columnX1;
            dst8 += skip8 + columnX2;
            dst9 += skip9 + columnX0;
            dst10 += skip10 + columnX1;
            dst11 += skip11 + columnX2;
        }
    }

    /// <summary>
    /// Follows the same scheme as InterleaveThirteenPlanes for fifteen source tiles. It uses a
    /// 5-column by 3-row grid when width is at least five tiles plus four pixels, and otherwise 3
    /// columns by 5 rows. Tiles are placed row-major from the top-left cell, with equal leading and
    /// trailing margins and the leftover space in the inner gaps. When clear is true, the whole
    /// destination is painted with fillColor first.
    /// </summary>
    internal static unsafe void InterleaveSixteenPlanes(int width, int height, uint* destination, uint* source0, uint* source1, uint* source2, uint* source3, uint* source4, uint* source5, uint* source6, uint* source7, uint* source8, uint* source9, uint* source10, uint* source11, uint* source12, uint* source13, uint* source14, bool clear, uint fillColor, int tileWidth, int tileHeight)
    {
        // There is one write and one read cursor per tile, all advanced together inside a single
        // pair of copy loops.
        uint* dst0 = null;
        uint* dst1 = null;
        uint* dst2 = null;
        uint* dst3 = null;
        uint* dst4 = null;
        uint* dst5 = null;
        uint* dst6 = null;
        uint* dst7 = null;
        uint* dst8 = null;
        uint* dst9 = null;
        uint* dst10 = null;
        uint* dst11 = null;
        uint* dst12 = null;
        uint* dst13 = null;
        uint* dst14 = null;
        uint* src0 = null;
        uint* src1 = null;
        uint* src2 = null;
        uint* src3 = null;
        uint* src4 = null;
        uint* src5 = null;
        uint* src6 = null;
        uint* src7 = null;
        uint* src8 = null;
        uint* src9 = null;
        uint* src10 = null;
        uint* src11 = null;
        uint* src12 = null;
        uint* src13 = null;
        uint* src14 = null;
        uint* fill = null;
        // The unused columns or rows stay 0. rowY4 doubles as the layout marker tested before
        // copying.
        int columnX0 = 0;
        int columnX1 = 0;
        int columnX2 = 0;
        int columnX3 = 0;
        int columnX4 = 0;
        int rowY0 = 0;
        int rowY1 = 0;
        int rowY2 = 0;
        int rowY3 = 0;
        int rowY4 = 0;
        // Each skip is the distance from a tile row's end to the destination row's end, and it
        // depends only on the tile's column.
        int skip0 = 0;
        int skip1 = 0;
        int skip2 = 0;
        int skip3 = 0;
        int skip4 = 0;
        int skip5 = 0;
        int skip6 = 0;
        int skip7 = 0;
        int skip8 = 0;
        int skip9 = 0;
        int skip10 = 0;
        int skip11 = 0;
        int skip12 = 0;
        int skip13 = 0;
        int skip14 = 0;
        int marginLeft = 0;
        int gapX1 = 0;
        int gapX2 = 0;
        int gapX3 = 0;
        int gapX4 = 0;
        int marginTop = 0;
        int gapY1 = 0;
        int gapY2 = 0;
        int gapY3 = 0;
        int gapY4 = 0;
        int spare = 0;
        int margin = 0;
        uint* rowStart = null;
        int pixelCount = 0;

        // Each pointer is checked before any write, so a rejected call throws
        // InvalidArgumentException without touching the destination.
        if (destination == null)
        {
            throw new InvalidArgumentException();
        }
        if (source0 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source1 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source2 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source3 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source4 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source5 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source6 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source7 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source8 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source9 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source10 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source11 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source12 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source13 == null)
        {
            throw new InvalidArgumentException();
        }
        if (source14 == null)
        {
            throw new InvalidArgumentException();
        }
        // Only width, height and tileWidth are range-checked. Buffer lengths behind the raw
        // pointers are the caller's responsibility.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (tileWidth < 1)
        {
            throw new InvalidArgumentException();
        }
        // The 5x3 grid needs five tiles plus one pixel per inner gap. For example, tileWidth 20
        // needs width 104 or more.
        if (width >= ((tileWidth << 2) + tileWidth + 4))
        {
            spare = width - ((tileWidth << 2) + tileWidth);
            // With at least 9 spare pixels, four are reserved for the inner gaps and the rest is
            // split into six shares (two margins and four gaps). For example, width 130 and
            // tileWidth 20 give spare 30, then 26, so the margin is 4.
            if (spare >= 9)
            {
                spare -= 4;
                margin = spare / 6;
                marginLeft = margin;
                // In the example, the gaps total 130-100-8 = 22. gapX2 through gapX4 each get 22
                // >> 2 = 5 and gapX1 keeps 22-15 = 7. Columns start at 4, 31, 56, 81 and 106, and
                // the last tile ends at 126.
                gapX1 = width - ((tileWidth << 2) + tileWidth) - (margin << 1);
                // gapX1 is non-negative on this path, so shifting right by two divides by four.
                gapX2 = gapX1 >> 2;
                gapX3 = gapX2;
                gapX4 = gapX2;
                gapX1 -= (gapX2 << 1) + gapX2;
            }
            else
            {
                // With 4 to 8 spare pixels, the grid is flush at both edges. For example, width
                // 106 gives gaps 3, 1, 1 and 1, with columns at 0, 23, 44, 65 and 86.
                marginLeft = 0;
                gapX1 = width - ((tileWidth << 2) + tileWidth);
                gapX2 = gapX1 >> 2;
                gapX3 = gapX2;
                gapX4 = gapX2;
                gapX1 -= (gapX2 << 1) + gapX2;
            }
            // The three rows use the same arithmetic as the three-row layout in
            // InterleaveThirteenPlanes. The shift is applied only once spare is known to be at
            // least 5, so it equals spare / 4.
            spare = height - ((tileHeight << 1) + tileHeight) - 2;
            if (spare >= 5)
            {
                margin = spare >> 2;
                marginTop = margin;
                gapY1 = height - ((tileHeight << 1) + tileHeight) - (margin << 1);
                // The second gap takes the odd pixel. For example, height 80 and tileHeight 20
                // give margin 4 and rows at 4, 30 and 56.
                gapY2 = gapY1 - (gapY1 >> 1);
                gapY1 >>= 1;
            }
            else
            {
                marginTop = 0;
                gapY1 = height - ((tileHeight << 1) + tileHeight);
                gapY2 = gapY1 - (gapY1 >> 1);
                gapY1 >>= 1;
            }
            // Each origin is one tile plus one gap past the previous origin.
            columnX0 = marginLeft;
            columnX1 = columnX0 + tileWidth + gapX1;
            columnX2 = columnX1 + tileWidth + gapX2;
            columnX3 = columnX2 + tileWidth + gapX3;
            columnX4 = columnX3 + tileWidth + gapX4;
            rowY0 = marginTop;
            rowY1 = rowY0 + tileHeight + gapY1;
            rowY2 = rowY1 + tileHeight + gapY2;
            // rowY3 and rowY4 are set to 0. The copy step tests only rowY4 to recognise this
            // layout.
            rowY3 = 0;
            rowY4 = 0;
        }
        else
        {
            // This portrait branch places three columns exactly as the portrait branch of
            // InterleaveThirteenPlanes does.
            spare = width - ((tileWidth << 1) + tileWidth);
            if (spare >= 5)
            {
                spare -= 2;
                margin = spare >> 2;
                marginLeft = margin;
                gapX1 = width - ((tileWidth << 1) + tileWidth) - (margin << 1);
                gapX2 = gapX1 - (gapX1 >> 1);
                gapX1 >>= 1;
            }
            else
            {
                marginLeft = 0;
                gapX1 = width - ((tileWidth << 1) + tileWidth);
                gapX2 = gapX1 - (gapX1 >> 1);
                gapX1 >>= 1;
            }
            spare = height - ((tileHeight << 2) + tileHeight);
            // Five rows need at least 9 spare pixels before a margin is taken: four are reserved
            // and the rest goes into six shares. For example, height 130 and tileHeight 20 give
            // margin 4 and rows at 4, 31, 56, 81 and 106.
            if (spare >= 9)
            {
                spare -= 4;
                margin = spare / 6;
                marginTop = margin;
                gapY1 = height - ((tileHeight << 2) + tileHeight) - (margin << 1);
                gapY2 = gapY1 >> 2;
                gapY3 = gapY2;
                gapY4 = gapY2;
                gapY1 -= (gapY2 << 1) + gapY2;
            }
            else
            {
                // Without a margin, the rows are flush at both edges and the first gap keeps the
                // remainder of the four-way split.
                marginTop = 0;
                gapY1 = height - ((tileHeight << 2) + tileHeight);
                gapY2 = gapY1 >> 2;
                gapY3 = gapY2;
                gapY4 = gapY2;
                gapY1 -= (gapY2 << 1) + gapY2;
            }
            columnX0 = marginLeft;
            columnX1 = columnX0 + tileWidth + gapX1;
            columnX2 = columnX1 + tileWidth + gapX2;
            // These columns do not exist in the portrait layout and stay 0.
            columnX3 = 0;
            columnX4 = 0;
            rowY0 = marginTop;
            rowY1 = rowY0 + tileHeight + gapY1;
            rowY2 = rowY1 + tileHeight + gapY2;
            rowY3 = rowY2 + tileHeight + gapY3;
            rowY4 = rowY3 + tileHeight + gapY4;
        }
        // The background pass must come before the tile copy, since it overwrites every pixel.
        // When clear is false, gaps and margins keep their previous contents.
        if (clear)
        {
            pixelCount = width * height;
            fill = destination;
            int p;
            for (p = 0; p < pixelCount; ++p)
            {
                *fill = fillColor;
                fill++;
            }
        }
        // Each source is consumed as tileHeight contiguous rows of tileWidth pixels.
        src0 = source0;
        src1 = source1;
        src2 = source2;
        src3 = source3;
        src4 = source4;
        src5 = source5;
        src6 = source6;
        src7 = source7;
        src8 = source8;
        src9 = source9;
        src10 = source10;
        src11 = source11;
        src12 = source12;
        src13 = source13;
        src14 = source14;
        int y;
        // In the landscape 5x3 layout, sources 0-4 fill the top row, 5-9 the middle row and 10-14
        // the bottom row.
        if (rowY4 == 0)
        {
            skip0 = width - (columnX0 + tileWidth);
            skip1 = width - (columnX1 + tileWidth);
            skip2 = width - (columnX2 + tileWidth);
            skip3 = width - (columnX3 + tileWidth);
            skip4 = width - (columnX4 + tileWidth);
            skip5 = width - (columnX0 + tileWidth);
            skip6 = width - (columnX1 + tileWidth);
            skip7 = width - (columnX2 + tileWidth);
            skip8 = width - (columnX3 + tileWidth);
            skip9 = width - (columnX4 + tileWidth);
            skip10 = width - (columnX0 + tileWidth);
            skip11 = width - (columnX1 + tileWidth);
            skip12 = width - (columnX2 + tileWidth);
            skip13 = width - (columnX3 + tileWidth);
            skip14 = width - (columnX4 + tileWidth);
            // Each cursor starts at its cell's top-left pixel, the row origin times width plus the
            // column origin.
            rowStart = destination + width * rowY0;
            dst0 = rowStart + columnX0;
            dst1 = rowStart + columnX1;
            dst2 = rowStart + columnX2;
            dst3 = rowStart + columnX3;
            dst4 = rowStart + columnX4;
            rowStart = destination + width * rowY1;
            dst5 = rowStart + columnX0;
            dst6 = rowStart + columnX1;
            dst7 = rowStart + columnX2;
            dst8 = rowStart + columnX3;
            dst9 = rowStart + columnX4;
            rowStart = destination + width * rowY2;
            dst10 = rowStart + columnX0;
            dst11 = rowStart + columnX1;
            dst12 = rowStart + columnX2;
            dst13 = rowStart + columnX3;
            dst14 = rowStart + columnX4;
            // Each outer pass copies one tile row of all fifteen tiles.
            for (y = 0; y < tileHeight; ++y)
            {
                int x;
                for (x = 0; x < tileWidth; ++x)
                {
                    *dst0 = *src0;
                    *dst1 = *src1;
                    *dst2 = *src2;
                    *dst3 = *src3;
                    *dst4 = *src4;
                    *dst5 = *src5;
                    *dst6 = *src6;
                    *dst7 = *src7;
                    *dst8 = *src8;
                    *dst9 = *src9;
                    *dst10 = *src10;
                    *dst11 = *src11;
                    *dst12 = *src12;
                    *dst13 = *src13;
                    *dst14 = *src14;
                    dst0++;
                    dst1++;
                    dst2++;
                    dst3++;
                    dst4++;
                    dst5++;
                    dst6++;
                    dst7++;
                    dst8++;
                    dst9++;
                    dst10++;
                    dst11++;
                    dst12++;
                    dst13++;
                    dst14++;
                    src0++;
                    src1++;
                    src2++;
                    src3++;
                    src4++;
                    src5++;
                    src6++;
                    src7++;
                    src8++;
                    src9++;
                    src10++;
                    src11++;
                    src12++;
                    src13++;
                    src14++;
                }
                // Skip plus the column origin equals width minus tileWidth, so every cursor moves
                // to the same column one row down.
                dst0 += skip0 + columnX0;
                dst1 += skip1 + columnX1;
                dst2 += skip2 + columnX2;
                dst3 += skip3 + columnX3;
                dst4 += skip4 + columnX4;
                dst5 += skip5 + columnX0;
                dst6 += skip6 + columnX1;
                dst7 += skip7 + columnX2;
                dst8 += skip8 + columnX3;
                dst9 += skip9 + columnX4;
                dst10 += skip10 + columnX0;
                dst11 += skip11 + columnX1;
                dst12 += skip12 + columnX2;
                dst13 += skip13 + columnX3;
                dst14 += skip14 + columnX4;
            }
            // Returning here keeps the portrait path from also running.
            return;
        }
        // In the portrait 3x5 layout, skips and cursors cycle through the three columns. Sources
        // 0-2 fill the first row, and so on down to sources 12-14 in the fifth row.
        skip0 = width - (columnX0 + tileWidth);
        skip1 = width - (columnX1 + tileWidth);
        skip2 = width - (columnX2 + tileWidth);
        skip3 = width - (columnX0 + tileWidth);
        skip4 = width - (columnX1 + tileWidth);
        skip5 = width - (columnX2 + tileWidth);
        skip6 = width - (columnX0 + tileWidth);
        skip7 = width - (columnX1 + tileWidth);
        skip8 = width - (columnX2 + tileWidth);
        skip9 = width - (columnX0 + tileWidth);
        skip10 = width - (columnX1 + tileWidth);
        skip11 = width - (columnX2 + tileWidth);
        skip12 = width - (columnX0 + tileWidth);
        skip13 = width - (columnX1 + tileWidth);
        skip14 = width - (columnX2 + tileWidth);
        rowStart = destination + width * rowY0;
        dst0 = rowStart + columnX0;
        dst1 = rowStart + columnX1;
        dst2 = rowStart + columnX2;
        rowStart = destination + width * rowY1;
        dst3 = rowStart + columnX0;
        dst4 = rowStart + columnX1;
        dst5 = rowStart + columnX2;
        rowStart = destination + width * rowY2;
        dst6 = rowStart + columnX0;
        dst7 = rowStart + columnX1;
        dst8 = rowStart + columnX2;
        rowStart = destination + width * rowY3;
        dst9 = rowStart + columnX0;
        dst10 = rowStart + columnX1;
        dst11 = rowStart + columnX2;
        // This fifth row of cells exists only in the portrait layout.
        rowStart = destination + width * rowY4;
        dst12 = rowStart + columnX0;
        dst13 = rowStart + columnX1;
        dst14 = rowStart + columnX2;
        for (y = 0; y < tileHeight; ++y)
        {
            int x;
            for (x = 0; x < tileWidth; ++x)
            {
                *dst0 = *src0;
                *dst1 = *src1;
                *dst2 = *src2;
                *dst3 = *src3;
                *dst4 = *src4;
                *dst5 = *src5;
                *dst6 = *src6;
                *dst7 = *src7;
                *dst8 = *src8;
                *dst9 = *src9;
                *dst10 = *src10;
                *dst11 = *src11;
                *dst12 = *src12;
                *dst13 = *src13;
                *dst14 = *src14;
                dst0++;
                dst1++;
                dst2++;
                dst3++;
                dst4++;
                dst5++;
                dst6++;
                dst7++;
                dst8++;
                dst9++;
                dst10++;
                dst11++;
                dst12++;
                dst13++;
                dst14++;
                src0++;
                src1++;
                src2++;
                src3++;
                src4++;
                src5++;
                src6++;
                src7++;
                src8++;
                src9++;
                src10++;
                src11++;
                src12++;
                src13++;
                src14++;
            }
            // The row stride is again width minus tileWidth for every tile.
            dst0 += skip0 + columnX0;
            dst1 += skip1 + columnX1;
            dst2 += skip2 + columnX2;
            dst3 += skip3 + columnX0;
            dst4 += skip4 + columnX1;
            dst5 += skip5 + columnX2;
            dst6 += skip6 + columnX0;
            dst7 += skip7 + columnX1;
            dst8 += skip8 + columnX2;
            dst9 += skip9 + columnX0;
            dst10 += skip10 + columnX1;
            dst11 += skip11 + columnX2;
            dst12 += skip12 + columnX0;
            dst13 += skip13 + columnX1;
            dst14 += skip14 + columnX2;
        }
    }
}
