internal sealed partial class BandInterleaver
{
/// <summary>
/// Copies fifteen equal-size bands into one width x height buffer as a grid of 3 columns by 5 rows,
/// with band k placed at grid row k / 3 and column k % 3. Each band is read as cellWidth*cellHeight
/// packed values in row-major order, and OUTPUT must hold at least width*height values. Leftover
/// space is split into equal outer margins and inner gaps, so every cell lies inside the buffer and
/// no two cells overlap.
/// </summary>
internal static unsafe void InterleaveFifteenBands(
    int width, int height,
    uint* OUTPUT,
    uint* band0, uint* band1, uint* band2,
    uint* band3, uint* band4, uint* band5,
    uint* band6, uint* band7, uint* band8,
    uint* band9, uint* band10, uint* band11,
    uint* band12, uint* band13, uint* band14,
    bool clear, uint fill,
    int cellWidth, int cellHeight)
{
    #region sanity check

        if (OUTPUT == null)
            throw new InvalidArgumentException();
        if (band0 == null)
            throw new InvalidArgumentException();
        if (band1 == null)
            throw new InvalidArgumentException();
        if (band2 == null)
            throw new InvalidArgumentException();
        if (band3 == null)
            throw new InvalidArgumentException();
        if (band4 == null)
            throw new InvalidArgumentException();
        if (band5 == null)
            throw new InvalidArgumentException();
        if (band6 == null)
            throw new InvalidArgumentException();
        if (band7 == null)
            throw new InvalidArgumentException();
        if (band8 == null)
            throw new InvalidArgumentException();
        if (band9 == null)
            throw new InvalidArgumentException();
        if (band10 == null)
            throw new InvalidArgumentException();
        if (band11 == null)
            throw new InvalidArgumentException();
        if (band12 == null)
            throw new InvalidArgumentException();
        if (band13 == null)
            throw new InvalidArgumentException();
        if (band14 == null)
            throw new InvalidArgumentException();

        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();

        if (cellWidth < 1)
            throw new InvalidArgumentException();
        if (cellHeight < 1)
            throw new InvalidArgumentException();

        // The products are widened to long so that a huge cellWidth or cellHeight cannot wrap
        // around to a small int and pass the fit test. After these checks the free space t below
        // is never negative.
        if ((long)cellWidth*3 > width)
            throw new InvalidArgumentException();
        if ((long)cellHeight*5 > height)
            throw new InvalidArgumentException();

    #endregion

        int marginX, gapX0, gapX1;
        // t is the horizontal space left after three cells. From 5 free columns upward, each side
        // margin is (t - 2) / 4 and the rest goes to the two gaps; below that, all free space goes
        // to the gaps. For width 100 and cellWidth 20, t is 40, marginX is 9 and the gaps share
        // 22. The right margin always equals marginX, because the columns end at width - marginX.
        var t = width - ((cellWidth << 1) + cellWidth);
        if (t >= 5) {
            marginX = (t - 2) >> 2;
            gapX0 = width - ((cellWidth << 1) + cellWidth) - (marginX << 1);
        } else {
            marginX = 0;
            gapX0 = width - ((cellWidth << 1) + cellWidth);
        }
        // The gap total is halved: gapX0, used between the first and second column, gets the floor
        // and gapX1 the ceiling. So 22 gives 11 and 11, and 23 would give 11 then 12.
        gapX1 = gapX0 - (gapX0 >> 1);
        gapX0 >>= 1;

        int marginY, gapY0, gapY1;
        // Five rows follow the same scheme: from 9 free rows the margin is (t - 4) / 6, and the
        // remainder feeds four gaps. For height 200 and cellHeight 30, t is 50, marginY is 7 and
        // the gaps share 36.
        t = height - ((cellHeight << 2) + cellHeight);
        if (t >= 9) {
            marginY = (t - 4) / 6;
            gapY0 = height - ((cellHeight << 2) + cellHeight) - (marginY << 1);
        } else {
            marginY = 0;
            gapY0 = height - ((cellHeight << 2) + cellHeight);
        }
        // Each of the last three gaps gets a quarter, and the first gap takes what remains. So 36
        // gives 9 for all four, while 38 gives 11 for the first and 9 for the rest. With 36, the
        // rows start at 7, 46, 85, 124 and 163, and 7 rows remain below.
        gapY1 = gapY0 >> 2;
        gapY0 -= (gapY1 << 1) + gapY1;

        // Cell origins are running sums of margin, cell size and gap along each axis.
        int* columns = stackalloc int[3];
        columns[0] = marginX;
        columns[1] = columns[0] + cellWidth + gapX0;
        columns[2] = columns[1] + cellWidth + gapX1;

        int* rows = stackalloc int[5];
        rows[0] = marginY;
        rows[1] = rows[0] + cellHeight + gapY0;
        rows[2] = rows[1] + cellHeight + gapY1;
        rows[3] = rows[2] + cellHeight + gapY1;
        rows[4] = rows[3] + cellHeight + gapY1;

        // Filling happens before the copy, so margins and gaps end up as fill and the cells are
        // then overwritten. Without clear, those areas keep whatever the buffer already held.
        if (clear) {
            var count = width*height;
            var p = OUTPUT;
            for (int k = 0; k < count; k++) {
                *p = fill;
                p += 1;
            }
        }

        // Pointer tables let one loop serve all bands. Advancing the src entries moves only these
        // copies, not the band parameters.
        uint** src = stackalloc uint*[15];
        src[0] = band0;
        src[1] = band1;
        src[2] = band2;
        src[3] = band3;
        src[4] = band4;
        src[5] = band5;
        src[6] = band6;
        src[7] = band7;
        src[8] = band8;
        src[9] = band9;
        src[10] = band10;
        src[11] = band11;
        src[12] = band12;
        src[13] = band13;
        src[14] = band14;

        // dst[r*3 + c] points at the top-left pixel of grid cell (r, c), so dst uses the same band
        // numbering as src.
        uint** dst = stackalloc uint*[15];
        for (int r = 0; r < 5; ++r) {
            var line = OUTPUT + width*rows[r];
            for (int c = 0; c < 3; ++c)
                dst[r*3 + c] = line + columns[c];
        }

        // Each output pointer walks one cell row and then jumps by skip, which lands it at the
        // same cell column on the next image row. The sources need no skip because their rows are
        // packed back to back.
        var skip = width - cellWidth;
        for (int row = 0; row < cellHeight; ++row) {
            for (int col = 0; col < cellWidth; ++col) {
                // Bands are interleaved pixel by pixel instead of one whole band after another.
                // The result is the same because the cells never overlap.
                for (int k = 0; k < 15; ++k) {
                    *dst[k] = *src[k];
                    dst[k] += 1;
                    src[k] += 1;
                }
            }
            for (int k = 0; k < 15; ++k)
                dst[k] += skip;
        }
    }


/// <summary>
/// Places six equal bands either as 3 columns by 2 rows or as 2 columns by 3 rows, and the width
/// alone picks the layout. Band order is row-major in both cases: 0 to 2 on top and 3 to 5 below,
/// or pairs 0-1, 2-3 and 4-5 from top to bottom. Each band must hold cellWidth*cellHeight packed
/// values, and OUTPUT must hold width*height.
/// </summary>
internal static unsafe void InterleaveSixBands(
    int width, int height,
    uint* OUTPUT,
    uint* band0, uint* band1, uint* band2,
    uint* band3, uint* band4, uint* band5,
    bool clear, uint fill,
    int cellWidth, int cellHeight)
{
    #region sanity check

        if (OUTPUT == null)
            throw new InvalidArgumentException();
        if (band0 == null)
            throw new InvalidArgumentException();
        if (band1 == null)
            throw new InvalidArgumentException();
        if (band2 == null)
            throw new InvalidArgumentException();
        if (band3 == null)
            throw new InvalidArgumentException();
        if (band4 == null)
            throw new InvalidArgumentException();
        if (band5 == null)
            throw new InvalidArgumentException();

        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();

        if (cellWidth < 1)
            throw new InvalidArgumentException();
        if (cellHeight < 1)
            throw new InvalidArgumentException();

    #endregion

        int x0, x1, x2, y0, y1, y2;

        // The wide layout is chosen only when three cells still leave at least 2 free columns. A
        // width that fits three cells exactly therefore takes the tall layout, which then needs a
        // height of at least three cells.
        if (width >= (cellWidth << 1) + cellWidth + 2) {
            int marginX, gapX0, gapX1, marginY, gapY;

            // Each branch has its own fit checks, so the same sizes can pass or fail depending on
            // the layout chosen above.
            if ((long)cellWidth*3 > width)
                throw new InvalidArgumentException();
            if ((long)cellHeight*2 > height)
                throw new InvalidArgumentException();

            // The horizontal split uses the fifteen-band rule, but here the first gap gets the
            // ceiling half. For width 100 and cellWidth 21, t is 37, marginX is 8, and the gaps
            // are 11 then 10.
            var t = width - ((cellWidth << 1) + cellWidth);
            if (t >= 5) {
                marginX = (t - 2) >> 2;
                gapX0 = width - ((cellWidth << 1) + cellWidth) - (marginX << 1);
            } else {
                marginX = 0;
                gapX0 = width - ((cellWidth << 1) + cellWidth);
            }
            gapX1 = gapX0 >> 1;
            gapX0 -= gapX1;

            // Two rows share the height: from 3 free rows the margin is (t - 1) / 3, and the
            // single gap takes the rest. For height 100 and cellHeight 30, t is 40, marginY is 13
            // and gapY is 14, so the rows start at 13 and 57 with 13 rows left below.
            t = height - (cellHeight << 1);
            if (t >= 3) {
                marginY = (t - 1) / 3;
                gapY = height - (cellHeight << 1) - (marginY << 1);
            } else {
                marginY = 0;
                gapY = height - (cellHeight << 1);
            }

            x0 = marginX;
            x1 = x0 + cellWidth + gapX0;
            x2 = x1 + cellWidth + gapX1;
            y0 = marginY;
            y1 = y0 + cellHeight + gapY;
            // A y2 of 0 marks the wide layout for the pointer setup below. The tall branch always
            // gives y2 at least 2*cellHeight, so the two layouts cannot be confused.
            y2 = 0;
        } else {
            int marginX, gapX, marginY, gapY0, gapY1;

            if ((long)cellWidth*2 > width)
                throw new InvalidArgumentException();
            if ((long)cellHeight*3 > height)
                throw new InvalidArgumentException();

            // For two columns with width 50 and cellWidth 20, t is 10, marginX is 3 and gapX is 4,
            // so the cells start at columns 3 and 27.
            var t = width - (cellWidth << 1);
            if (t >= 3) {
                marginX = (t - 1) / 3;
                gapX = width - (cellWidth << 1) - (marginX << 1);
            } else {
                marginX = 0;
                gapX = width - (cellWidth << 1);
            }

            // Three rows use the same quarter-margin rule as the three columns of the wide branch,
            // and the first gap again takes the ceiling half.
            t = height - ((cellHeight << 1) + cellHeight);
            if (t >= 5) {
                marginY = (t - 2) >> 2;
                gapY0 = height - ((cellHeight << 1) + cellHeight) - (marginY << 1);
            } else {
                marginY = 0;
                gapY0 = height - ((cellHeight << 1) + cellHeight);
            }
            gapY1 = gapY0 >> 1;
            gapY0 -= gapY1;

            x0 = marginX;
            x1 = x0 + cellWidth + gapX;
            // x2 is not read on the tall path, because that layout has no third column.
            x2 = 0;
            y0 = marginY;
            y1 = y0 + cellHeight + gapY0;
            y2 = y1 + cellHeight + gapY1;
        }

        if (clear) {
            var count = width*height;
            var p = OUTPUT;
            for (int k = 0; k < count; k++) {
                *p = fill;
                p += 1;
            }
        }

        uint* d0, d1, d2, d3, d4, d5;

        // Wide layout: two rows of three cells each. Tall layout: three rows of two cells each,
        // matching the band order described above.
        if (y2 == 0) {
            var line = OUTPUT + width*y0;
            d0 = line + x0;
            d1 = line + x1;
            d2 = line + x2;
            line = OUTPUT + width*y1;
            d3 = line + x0;
            d4 = line + x1;
            d5 = line + x2;
        } else {
            var line = OUTPUT + width*y0;
            d0 = line + x0;
            d1 = line + x1;
            line = OUTPUT + width*y1;
            d2 = line + x0;
            d3 = line + x1;
            line = OUTPUT + width*y2;
            d4 = line + x0;
            d5 = line + x1;
        }

        var skip = width - cellWidth;
        for (int row = 0; row < cellHeight; ++row) {
            for (int col = 0; col < cellWidth; ++col) {
                *d0 = *band0;
                *d1 = *band1;
                *d2 = *band2;
                *d3 = *band3;
                *d4 = *band4;
                *d5 = *band5;

                d0 += 1;
                d1 += 1;
                d2 += 1;
                d3 += 1;
                d4 += 1;
                d5 += 1;

                band0 += 1;
                band1 += 1;
                band2 += 1;
                band3 += 1;
                band4 += 1;
                band5 += 1;
            }
            d0 += skip;
            d1 += skip;
            d2 += skip;
            d3 += skip;
            d4 += skip;
            d5 += skip;
        }
    }

/// <summary>
/// Places four equal bands as a 2 by 2 grid, with band0 and band1 on top and band2 and band3 below.
/// Each axis gets matching margins on both sides.
/// </summary>
internal static unsafe void InterleaveFourBands(
    int width, int height,
    uint* OUTPUT,
    uint* band0, uint* band1,
    uint* band2, uint* band3,
    bool clear, uint fill,
    int cellWidth, int cellHeight)
{
    #region sanity check

        if (OUTPUT == null)
            throw new InvalidArgumentException();
        if (band0 == null)
            throw new InvalidArgumentException();
        if (band1 == null)
            throw new InvalidArgumentException();
        if (band2 == null)
            throw new InvalidArgumentException();
        if (band3 == null)
            throw new InvalidArgumentException();

        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();

        if (cellWidth < 1)
            throw new InvalidArgumentException();
        if (cellHeight < 1)
            throw new InvalidArgumentException();

        if ((long)cellWidth*2 > width)
            throw new InvalidArgumentException();
        if ((long)cellHeight*2 > height)
            throw new InvalidArgumentException();

    #endregion

        int marginX, gapX, marginY, gapY;

        // From 3 free columns the margin is (t - 1) / 3. For width 100 and cellWidth 30, t is 40,
        // marginX is 13 and gapX is 14, so the cells start at columns 13 and 57.
        var t = width - (cellWidth << 1);
        if (t >= 3) {
            marginX = (t - 1) / 3;
            gapX = width - (cellWidth << 1) - (marginX << 1);
        } else {
            marginX = 0;
            gapX = width - (cellWidth << 1);
        }

        // Here t already has 1 subtracted, so the margin is still (free - 1) / 3, but it applies
        // from 4 free rows. At exactly 3 free rows both forms give margin 0 and gap 3, so rows and
        // columns follow the same rule.
        t = height - (cellHeight << 1) - 1;
        if (t >= 3) {
            marginY = t / 3;
            gapY = height - (cellHeight << 1) - (marginY << 1);
        } else {
            marginY = 0;
            gapY = height - (cellHeight << 1);
        }

        var x0 = marginX;
        var x1 = x0 + cellWidth + gapX;
        var y0 = marginY;
        var y1 = y0 + cellHeight + gapY;

        if (clear) {
            var count = width*height;
            var p = OUTPUT;
            for (int k = 0; k < count; k++) {
                *p = fill;
                p += 1;
            }
        }

        // d0 to d3 start at the top-left pixel of their cells and then advance row by row in the
        // loop below.
        var line = OUTPUT + width*y0;
        var d0 = line + x0;
        var d1 = line + x1;
        line = OUTPUT + width*y1;
        var d2 = line + x0;
        var d3 = line + x1;

        var skip = width - cellWidth;
        for (int row = 0; row < cellHeight; ++row) {
            for (int col = 0; col < cellWidth; ++col) {
                *d0 = *band0;
                *d1 = *band1;
                *d2 = *band2;
                *d3 = *band3;

                d0 += 1;
                d1 += 1;
                d2 += 1;
                d3 += 1;

                band0 += 1;
                band1 += 1;
                band2 += 1;
                band3 += 1;
            }
            d0 += skip;
            d1 += skip;
            d2 += skip;
            d3 += skip;
        }
}

/// <summary>
/// Places sixteen equal bands as a 4 by 4 grid, with band k at grid row k / 4 and column k % 4.
/// Margins and gaps are sized as in the fifteen-band method, with the same buffer requirements.
/// </summary>
internal static unsafe void InterleaveSixteenBands(
        int width, int height,
        uint* OUTPUT,
        uint* band0, uint* band1, uint* band2, uint* band3,
        uint* band4, uint* band5, uint* band6, uint* band7,
        uint* band8, uint* band9, uint* band10, uint* band11,
        uint* band12, uint* band13, uint* band14, uint* band15,
        bool clear, uint fill,
        int cellWidth, int cellHeight)
{
    #region sanity check

        if (OUTPUT == null)
            throw new InvalidArgumentException();
        if (band0 == null)
            throw new InvalidArgumentException();
        if (band1 == null)
            throw new InvalidArgumentException();
        if (band2 == null)
            throw new InvalidArgumentException();
        if (band3 == null)
            throw new InvalidArgumentException();
        if (band4 == null)
            throw new InvalidArgumentException();
        if (band5 == null)
            throw new InvalidArgumentException();
        if (band6 == null)
            throw new InvalidArgumentException();
        if (band7 == null)
            throw new InvalidArgumentException();
        if (band8 == null)
            throw new InvalidArgumentException();
        if (band9 == null)
            throw new InvalidArgumentException();
        if (band10 == null)
            throw new InvalidArgumentException();
        if (band11 == null)
            throw new InvalidArgumentException();
        if (band12 == null)
            throw new InvalidArgumentException();
        if (band13 == null)
            throw new InvalidArgumentException();
        if (band14 == null)
            throw new InvalidArgumentException();
        if (band15 == null)
            throw new InvalidArgumentException();

        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();

        if (cellWidth < 1)
            throw new InvalidArgumentException();
        if (cellHeight < 1)
            throw new InvalidArgumentException();

        if ((long)cellWidth*4 > width)
            throw new InvalidArgumentException();
        if ((long)cellHeight*4 > height)
            throw new InvalidArgumentException();

    #endregion

        int marginX, gapX0, gapX1;
        // From 7 free columns the margin is (t - 3) / 5. For width 100 and cellWidth 20, t is 20,
        // marginX is 3, and the three gaps share 14.
        var t = width - (cellWidth << 2);
        if (t >= 7) {
            marginX = (t - 3) / 5;
            gapX0 = width - (cellWidth << 2) - (marginX << 1);
        } else {
            marginX = 0;
            gapX0 = width - (cellWidth << 2);
        }
        // The last two gaps each get a third, and the first gap takes the remainder. So 14 becomes
        // 6, 4 and 4, the columns start at 3, 29, 53 and 77, and the last cell ends at 97, leaving
        // 3 on the right.
        gapX1 = gapX0 / 3;
        gapX0 -= gapX1 << 1;

        int marginY, gapY0, gapY1;
        // Rows use exactly the same rules as columns.
        t = height - (cellHeight << 2);
        if (t >= 7) {
            marginY = (t - 3) / 5;
            gapY0 = height - (cellHeight << 2) - (marginY << 1);
        } else {
            marginY = 0;
            gapY0 = height - (cellHeight << 2);
        }
        gapY1 = gapY0 / 3;
        gapY0 -= gapY1 << 1;

        int* columns = stackalloc int[4];
        columns[0] = marginX;
        columns[1] = columns[0] + cellWidth + gapX0;
        columns[2] = columns[1] + cellWidth + gapX1;
        columns[3] = columns[2] + cellWidth + gapX1;

        int* rows = stackalloc int[4];
        rows[0] = marginY;
        rows[1] = rows[0] + cellHeight + gapY0;
        rows[2] = rows[1] + cellHeight + gapY1;
        rows[3] = rows[2] + cellHeight + gapY1;

        if (clear) {
            var count = width*height;
            var p = OUTPUT;
            for (int k = 0; k < count; k++) {
                *p = fill;
                p += 1;
            }
        }

        uint** src = stackalloc uint*[16];
        src[0] = band0;
        src[1] = band1;
        src[2] = band2;
        src[3] = band3;
        src[4] = band4;
        src[5] = band5;
        src[6] = band6;
        src[7] = band7;
        src[8] = band8;
        src[9] = band9;
        src[10] = band10;
        src[11] = band11;
        src[12] = band12;
        src[13] = band13;
        src[14] = band14;
        src[15] = band15;

        uint** dst = stackalloc uint*[16];
        for (int r = 0; r < 4; ++r) {
            var line = OUTPUT + width*rows[r];
            for (int c = 0; c < 4; ++c)
                dst[(r << 2) + c] = line + columns[c];
        }

        var skip = width - cellWidth;
        for (int row = 0; row < cellHeight; ++row) {
            for (int col = 0; col < cellWidth; ++col) {
                for (int k = 0; k < 16; ++k) {
                    *dst[k] = *src[k];
                    dst[k] += 1;
                    src[k] += 1;
                }
            }
            for (int k = 0; k < 16; ++k)
                dst[k] += skip;
        }
}

/// <summary>
/// Places two bands side by side, centered vertically, when the image is wider than two cells.
/// Otherwise it stacks them, centered horizontally.
/// </summary>
internal static unsafe void InterleaveTwoBands(
        int width, int height,
        uint* OUTPUT,
        uint* band0, uint* band1,
        bool clear, uint fill,
        int cellWidth, int cellHeight)
{
    #region sanity check

        if (OUTPUT == null)
            throw new InvalidArgumentException();
        if (band0 == null)
            throw new InvalidArgumentException();
        if (band1 == null)
            throw new InvalidArgumentException();

        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();

        if (cellWidth < 1)
            throw new InvalidArgumentException();
        if (cellHeight < 1)
            throw new InvalidArgumentException();

    #endregion

        int x0, y0, x1, y1;

        // The test means 2*cellWidth < width, so an exact fit in width selects the stacked layout,
        // which then requires a height of at least two cells.
        if ((cellWidth << 1) <= width - 1) {
            int margin, gap;
            if ((long)cellWidth*2 > width)
                throw new InvalidArgumentException();
            if (cellHeight > height)
                throw new InvalidArgumentException();
            // From 3 free columns the margin is (t - 1) / 4. For width 100 and cellWidth 40, t is
            // 20, the margin is 4 and the gap is 12, so the cells start at 4 and 56 and leave 4 on
            // the right.
            var t = width - (cellWidth << 1);
            if (t >= 3) {
                margin = (t - 1) >> 2;
                gap = width - (cellWidth << 1) - (margin << 1);
            } else {
                margin = 0;
                gap = width - (cellWidth << 1);
            }
            x0 = margin;
            // Centering rounds down. For height 101 and cellHeight 40, y0 is 30, leaving 31 rows
            // below the cells.
            y0 = (height - cellHeight) >> 1;
            x1 = x0 + cellWidth + gap;
            y1 = y0;
        } else {
            int margin, gap;
            if (cellWidth > width)
                throw new InvalidArgumentException();
            if ((long)cellHeight*2 > height)
                throw new InvalidArgumentException();
            // The stacked layout mirrors the side-by-side split on the vertical axis and centers
            // the cells horizontally instead.
            var t = height - (cellHeight << 1);
            if (t >= 3) {
                margin = (t - 1) >> 2;
                gap = height - (cellHeight << 1) - (margin << 1);
            } else {
                margin = 0;
                gap = height - (cellHeight << 1);
            }
            x0 = (width - cellWidth) >> 1;
            y0 = margin;
            x1 = x0;
            y1 = y0 + cellHeight + gap;
        }

        if (clear) {
            var count = width*height;
            var p = OUTPUT;
            for (int k = 0; k < count; k++) {
                *p = fill;
                p += 1;
            }
        }

        // Both branches make the cells share a row or a column, so this check only restates that
        // layout rule. It runs after the optional fill.
        if (y0 != y1 && x0 != x1)
            throw new InvalidStateException();

        var d0 = OUTPUT + width*y0 + x0;
        var d1 = OUTPUT + width*y1 + x1;

        // skip moves each pointer from the end of one cell row to the start of the next, as in the
        // other methods.
        var skip = width - cellWidth;
        for (int row = 0; row < cellHeight; ++row) {
            for (int col = 0; col < cellWidth; ++col) {
                *d0 = *band0;
                *d1 = *band1;

                d0 += 1;
                d1 += 1;
                band0 += 1;
                band1 += 1;
            }
            d0 += skip;
            d1 += skip;
        }
}
}
