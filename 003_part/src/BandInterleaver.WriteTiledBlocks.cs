internal sealed partial class BandInterleaver
{
    /// <summary>
    /// Copies twenty equally sized tiles into one width-by-height destination image laid out as a
    /// grid, optionally after filling the whole image with clearColor. A five-column by four-row
    /// grid is used when the width fits five tiles plus four one-pixel gaps; otherwise the grid is
    /// four columns by five rows. Each source is read as tileWidth*tileHeight packed pixels in
    /// row-major order, and destination is written as width*height pixels. A null pointer, or a
    /// width, height or tileWidth below one, throws InvalidArgumentException.
    /// </summary>
    internal unsafe static void WriteTiledBlocks(int width, int height, uint* destination, uint* source0, uint* source1, uint* source2, uint* source3, uint* source4, uint* source5, uint* source6, uint* source7, uint* source8, uint* source9, uint* source10, uint* source11, uint* source12, uint* source13, uint* source14, uint* source15, uint* source16, uint* source17, uint* source18, uint* source19, bool clear, uint clearColor, int tileWidth, int tileHeight)
    {
        // Per-tile write cursors: in either layout dstN starts at the top-left destination pixel
        // of the tile that sourceN fills, then walks that tile row by row.
        uint* dst0;
        uint* dst1;
        uint* dst2;
        uint* dst3;
        uint* dst4;
        uint* dst5;
        uint* dst6;
        uint* dst7;
        uint* dst8;
        uint* dst9;
        uint* dst10;
        uint* dst11;
        uint* dst12;
        uint* dst13;
        uint* dst14;
        uint* dst15;
        uint* dst16;
        uint* dst17;
        uint* dst18;
        uint* dst19;
        // Read cursors copied from the parameters so they can advance through each packed source
        // tile.
        uint* src0;
        uint* src1;
        uint* src2;
        uint* src3;
        uint* src4;
        uint* src5;
        uint* src6;
        uint* src7;
        uint* src8;
        uint* src9;
        uint* src10;
        uint* src11;
        uint* src12;
        uint* src13;
        uint* src14;
        uint* src15;
        uint* src16;
        uint* src17;
        uint* src18;
        uint* src19;
        uint* fillCursor;
        // Left edges of the grid columns in pixels; col4 is set to 0 in the four-column layout,
        // where no cursor uses it.
        int col0;
        int col1;
        int col2;
        int col3;
        int col4;
        // Top edges of the grid rows in pixels; row4 is set to 0 in the five-column layout, and
        // that zero later selects the five-by-four copy path.
        int row0;
        int row1;
        int row2;
        int row3;
        int row4;
        // Pixels to the right of a tile on each destination row; adding that tile's column offset
        // gives width - tileWidth, the step from the end of one tile row to the start of the next.
        int skip0;
        int skip1;
        int skip2;
        int skip3;
        int skip4;
        int skip5;
        int skip6;
        int skip7;
        int skip8;
        int skip9;
        int skip10;
        int skip11;
        int skip12;
        int skip13;
        int skip14;
        int skip15;
        int skip16;
        int skip17;
        int skip18;
        int skip19;
        // Left border before the first column, then the spaces between consecutive columns; in the
        // splits below gapX0 usually absorbs the leftover pixels.
        int marginX;
        int gapX0;
        int gapX1;
        int gapX2;
        int gapX3;
        // Top border before the first row, then the spaces between consecutive rows.
        int marginY;
        int gapY0;
        int gapY1;
        int gapY2;
        int gapY3;
        // Spare pixels along one axis once the tiles are placed, sometimes reduced by a
        // one-pixel-per-gap reserve before dividing.
        int remaining;
        int margin;
        uint* rowStart;
        int pixelCount;
        if (destination == null) throw new InvalidArgumentException();
        if (source0 == null) throw new InvalidArgumentException();
        if (source1 == null) throw new InvalidArgumentException();
        if (source2 == null) throw new InvalidArgumentException();
        if (source3 == null) throw new InvalidArgumentException();
        if (source4 == null) throw new InvalidArgumentException();
        if (source5 == null) throw new InvalidArgumentException();
        if (source6 == null) throw new InvalidArgumentException();
        if (source7 == null) throw new InvalidArgumentException();
        if (source8 == null) throw new InvalidArgumentException();
        if (source9 == null) throw new InvalidArgumentException();
        if (source10 == null) throw new InvalidArgumentException();
        if (source11 == null) throw new InvalidArgumentException();
        if (source12 == null) throw new InvalidArgumentException();
        if (source13 == null) throw new InvalidArgumentException();
        if (source14 == null) throw new InvalidArgumentException();
        if (source15 == null) throw new InvalidArgumentException();
        if (source16 == null) throw new InvalidArgumentException();
        if (source17 == null) throw new InvalidArgumentException();
        if (source18 == null) throw new InvalidArgumentException();
        if (source19 == null) throw new InvalidArgumentException();
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (tileWidth < 1) throw new InvalidArgumentException();
        // Five columns are chosen only when at least four spare pixels remain beyond five tiles,
        // so each of the four column gaps can get a pixel; with tileWidth 16 this needs width 84
        // or more.
        if (width >= (tileWidth << 2) + tileWidth + 4)
        {
            // Horizontal slack S: width minus five tile widths, at least 4 in this branch.
            remaining = width - ((tileWidth << 2) + tileWidth);
            // At nine or more spare pixels a border is computed; below that marginX is 0 and all
            // slack goes into the gaps.
            if (remaining >= 9)
            {
                remaining -= 4;
                // After reserving one pixel per gap, the rest is split over six spaces (two
                // borders, four gaps), which keeps every gap at least one pixel wider than the
                // border. Example: width 100, tileWidth 16 gives S 20, then (20 - 4) / 6 = 2.
                margin = remaining / 6;
                marginX = margin;
                // Total gap width G is the slack left after both borders: 100 - 80 - 4 = 16 in the
                // example.
                gapX0 = width - ((tileWidth << 2) + tileWidth) - (margin << 1);
                // Gaps 1 to 3 get floor(G / 4) and gapX0 keeps the rest, so it is the widest by G
                // mod 4: G 16 gives 4, 4, 4, 4 and G 18 would give 6, 4, 4, 4.
                gapX1 = gapX0 >> 2;
                gapX2 = gapX1;
                gapX3 = gapX1;
                gapX0 -= (gapX1 << 1) + gapX1;
            }
            else
            {
                // Without a border the whole slack is split over the four gaps, at least one pixel
                // each, with the remainder in the first gap; S 6 gives 3, 1, 1, 1.
                marginX = 0;
                gapX0 = width - ((tileWidth << 2) + tileWidth);
                gapX1 = gapX0 >> 2;
                gapX2 = gapX1;
                gapX3 = gapX1;
                gapX0 -= (gapX1 << 1) + gapX1;
            }
            // Vertical slack for four rows, minus a one-pixel reserve for each of the three row
            // gaps.
            remaining = height - (tileHeight << 2) - 3;
            // A top and bottom border is kept only when seven or more pixels remain after that
            // reserve, that is, total vertical slack of ten or more.
            if (remaining >= 7)
            {
                // The rest is divided over five spaces (two borders, three gaps), so each gap ends
                // up at least one pixel taller than the border. Example: height 80, tileHeight 16
                // gives slack 16, remaining 13, margin 2.
                margin = remaining / 5;
                marginY = margin;
                // Gap total here is 80 - 64 - 4 = 12, giving 4, 4, 4; gapY0 takes any remainder of
                // the division by three.
                gapY0 = height - (tileHeight << 2) - (margin << 1);
                gapY1 = gapY0 / 3;
                gapY2 = gapY1;
                gapY0 -= gapY1 << 1;
            }
            else
            {
                // Without a border the whole vertical slack is split three ways, with the first
                // gap taking the remainder.
                marginY = 0;
                gapY0 = height - (tileHeight << 2);
                gapY1 = gapY0 / 3;
                gapY2 = gapY1;
                gapY0 -= gapY1 << 1;
            }
            // Each offset adds the tile width and the preceding gap. The example gives 2, 22, 42,
            // 62, 82, so the last tile ends at 98 and the right border matches marginX.
            col0 = marginX;
            col1 = col0 + tileWidth + gapX0;
            col2 = col1 + tileWidth + gapX1;
            col3 = col2 + tileWidth + gapX2;
            col4 = col3 + tileWidth + gapX3;
            // With height 80 and tileHeight 16 the rows start at 2, 22, 42, 62; the last tile ends
            // at 78.
            row0 = marginY;
            row1 = row0 + tileHeight + gapY0;
            row2 = row1 + tileHeight + gapY1;
            row3 = row2 + tileHeight + gapY2;
            row4 = 0;
        }
        else
        {
            // Four-column layout: horizontal slack over four tiles.
            remaining = width - (tileWidth << 2);
            // A border is computed only at seven or more spare pixels: one pixel is reserved per
            // gap and the rest is split over five spaces. Example: width 80, tileWidth 16 gives
            // slack 16, margin 13 / 5 = 2, and gaps 4, 4, 4.
            if (remaining >= 7)
            {
                remaining -= 3;
                margin = remaining / 5;
                marginX = margin;
                gapX0 = width - (tileWidth << 2) - (margin << 1);
                gapX1 = gapX0 / 3;
                gapX2 = gapX1;
                gapX0 -= gapX1 << 1;
            }
            else
            {
                // Without a border, width 70 and tileWidth 16 give slack 6, gaps 2, 2, 2, and
                // columns at 0, 18, 36, 54 that end exactly at 70.
                marginX = 0;
                gapX0 = width - (tileWidth << 2);
                gapX1 = gapX0 / 3;
                gapX2 = gapX1;
                gapX0 -= gapX1 << 1;
            }
            // Five rows use the same split as five columns: a border only at nine or more spare
            // pixels, then (slack - 4) / 6. Height 100 with tileHeight 16 gives rows 2, 22, 42,
            // 62, 82.
            remaining = height - ((tileHeight << 2) + tileHeight);
            if (remaining >= 9)
            {
                remaining -= 4;
                margin = remaining / 6;
                marginY = margin;
                gapY0 = height - ((tileHeight << 2) + tileHeight) - (margin << 1);
                gapY1 = gapY0 >> 2;
                gapY2 = gapY1;
                gapY3 = gapY1;
                gapY0 -= (gapY1 << 1) + gapY1;
            }
            else
            {
                // With no border all vertical slack feeds the four gaps, the first taking the
                // remainder of the division by four.
                marginY = 0;
                gapY0 = height - ((tileHeight << 2) + tileHeight);
                gapY1 = gapY0 >> 2;
                gapY2 = gapY1;
                gapY3 = gapY1;
                gapY0 -= (gapY1 << 1) + gapY1;
            }
            col0 = marginX;
            col1 = col0 + tileWidth + gapX0;
            col2 = col1 + tileWidth + gapX1;
            col3 = col2 + tileWidth + gapX2;
            // Unused by the four-column copy path.
            col4 = 0;
            row0 = marginY;
            row1 = row0 + tileHeight + gapY0;
            row2 = row1 + tileHeight + gapY1;
            row3 = row2 + tileHeight + gapY2;
            // Top of the fifth row, used by the four-by-five copy path.
            row4 = row3 + tileHeight + gapY3;
        }
        // The fill runs before any tile copy so tiles overwrite it and only borders and gaps keep
        // clearColor; without clear those pixels keep whatever destination already held.
        if (clear)
        {
            // Fills the whole image in one linear pass of width*height pixels.
            pixelCount = width * height;
            fillCursor = destination;
            var fillIndex = 0;
            while (fillIndex < pixelCount)
            {
                fillCursor[0] = clearColor;
                fillCursor++;
                fillIndex++;
            }
        }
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
        src15 = source15;
        src16 = source16;
        src17 = source17;
        src18 = source18;
        src19 = source19;
        // Zero in row4 marks the five-by-four layout.
        if (row4 == 0)
        {
            // Skips depend only on the column, so the four tiles in a column share one value;
            // width 100, col1 22 and tileWidth 16 give skip 62.
            skip0 = width - (col0 + tileWidth);
            skip1 = width - (col1 + tileWidth);
            skip2 = width - (col2 + tileWidth);
            skip3 = width - (col3 + tileWidth);
            skip4 = width - (col4 + tileWidth);
            skip5 = width - (col0 + tileWidth);
            skip6 = width - (col1 + tileWidth);
            skip7 = width - (col2 + tileWidth);
            skip8 = width - (col3 + tileWidth);
            skip9 = width - (col4 + tileWidth);
            skip10 = width - (col0 + tileWidth);
            skip11 = width - (col1 + tileWidth);
            skip12 = width - (col2 + tileWidth);
            skip13 = width - (col3 + tileWidth);
            skip14 = width - (col4 + tileWidth);
            skip15 = width - (col0 + tileWidth);
            skip16 = width - (col1 + tileWidth);
            skip17 = width - (col2 + tileWidth);
            skip18 = width - (col3 + tileWidth);
            skip19 = width - (col4 + tileWidth);
            // Sources are placed row-major: source k lands in grid row k / 5 and column k % 5, so
            // dst0 to dst4 sit on row0, dst5 to dst9 on row1, and so on.
            rowStart = destination + width * row0;
            dst0 = rowStart + col0;
            dst1 = rowStart + col1;
            dst2 = rowStart + col2;
            dst3 = rowStart + col3;
            dst4 = rowStart + col4;
            rowStart = destination + width * row1;
            dst5 = rowStart + col0;
            dst6 = rowStart + col1;
            dst7 = rowStart + col2;
            dst8 = rowStart + col3;
            dst9 = rowStart + col4;
            rowStart = destination + width * row2;
            dst10 = rowStart + col0;
            dst11 = rowStart + col1;
            dst12 = rowStart + col2;
            dst13 = rowStart + col3;
            dst14 = rowStart + col4;
            rowStart = destination + width * row3;
            dst15 = rowStart + col0;
            dst16 = rowStart + col1;
            dst17 = rowStart + col2;
            dst18 = rowStart + col3;
            dst19 = rowStart + col4;
            // Copies tileHeight rows; each pass writes one tileWidth-pixel row into every tile.
            var y = 0;
            while (y < tileHeight)
            {
                var x = 0;
                while (x < tileWidth)
                {
                    // Each iteration moves one pixel of all twenty tiles, and every cursor then
                    // advances by one.
                    dst0[0] = src0[0];
                    dst1[0] = src1[0];
                    dst2[0] = src2[0];
                    dst3[0] = src3[0];
                    dst4[0] = src4[0];
                    dst5[0] = src5[0];
                    dst6[0] = src6[0];
                    dst7[0] = src7[0];
                    dst8[0] = src8[0];
                    dst9[0] = src9[0];
                    dst10[0] = src10[0];
                    dst11[0] = src11[0];
                    dst12[0] = src12[0];
                    dst13[0] = src13[0];
                    dst14[0] = src14[0];
                    dst15[0] = src15[0];
                    dst16[0] = src16[0];
                    dst17[0] = src17[0];
                    dst18[0] = src18[0];
                    dst19[0] = src19[0];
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
                    dst15++;
                    dst16++;
                    dst17++;
                    dst18++;
                    dst19++;
                    // Source cursors never skip, so each source is consumed as one contiguous
                    // block of tileWidth*tileHeight pixels.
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
                    src15++;
                    src16++;
                    src17++;
                    src18++;
                    src19++;
                    x++;
                }
                // After a tile row the cursor sits at col + tileWidth; adding skip + col (width -
                // tileWidth, 84 in the example) brings it to the same column on the next
                // destination row.
                dst0 += skip0 + col0;
                dst1 += skip1 + col1;
                dst2 += skip2 + col2;
                dst3 += skip3 + col3;
                dst4 += skip4 + col4;
                dst5 += skip5 + col0;
                dst6 += skip6 + col1;
                dst7 += skip7 + col2;
                dst8 += skip8 + col3;
                dst9 += skip9 + col4;
                dst10 += skip10 + col0;
                dst11 += skip11 + col1;
                dst12 += skip12 + col2;
                dst13 += skip13 + col3;
                dst14 += skip14 + col4;
                dst15 += skip15 + col0;
                dst16 += skip16 + col1;
                dst17 += skip17 + col2;
                dst18 += skip18 + col3;
                dst19 += skip19 + col4;
                y++;
            }
            // Ends here so the four-by-five code below does not run.
            return;
        }
        // Four-by-five path: skips again depend only on the tile's column.
        skip0 = width - (col0 + tileWidth);
        skip1 = width - (col1 + tileWidth);
        skip2 = width - (col2 + tileWidth);
        skip3 = width - (col3 + tileWidth);
        skip4 = width - (col0 + tileWidth);
        skip5 = width - (col1 + tileWidth);
        skip6 = width - (col2 + tileWidth);
        skip7 = width - (col3 + tileWidth);
        skip8 = width - (col0 + tileWidth);
        skip9 = width - (col1 + tileWidth);
        skip10 = width - (col2 + tileWidth);
        skip11 = width - (col3 + tileWidth);
        skip12 = width - (col0 + tileWidth);
        skip13 = width - (col1 + tileWidth);
        skip14 = width - (col2 + tileWidth);
        skip15 = width - (col3 + tileWidth);
        skip16 = width - (col0 + tileWidth);
        skip17 = width - (col1 + tileWidth);
        skip18 = width - (col2 + tileWidth);
        skip19 = width - (col3 + tileWidth);
        // Source k lands in grid row k / 4 and column k % 4, so four cursors share each of the
        // five row starts.
        rowStart = destination + width * row0;
        dst0 = rowStart + col0;
        dst1 = rowStart + col1;
        dst2 = rowStart + col2;
        dst3 = rowStart + col3;
        rowStart = destination + width * row1;
        dst4 = rowStart + col0;
        dst5 = rowStart + col1;
        dst6 = rowStart + col2;
        dst7 = rowStart + col3;
        rowStart = destination + width * row2;
        dst8 = rowStart + col0;
        dst9 = rowStart + col1;
        dst10 = rowStart + col2;
        dst11 = rowStart + col3;
        rowStart = destination + width * row3;
        dst12 = rowStart + col0;
        dst13 = rowStart + col1;
        dst14 = rowStart + col2;
        dst15 = rowStart + col3;
        rowStart = destination + width * row4;
        dst16 = rowStart + col0;
        dst17 = rowStart + col1;
        dst18 = rowStart + col2;
        dst19 = rowStart + col3;
        // Copies tileHeight rows of tileWidth pixels into all twenty tiles.
        var line = 0;
        while (line < tileHeight)
        {
            var pixel = 0;
            while (pixel < tileWidth)
            {
                // One pixel per tile per iteration, followed by advancing all forty cursors.
                dst0[0] = src0[0];
                dst1[0] = src1[0];
                dst2[0] = src2[0];
                dst3[0] = src3[0];
                dst4[0] = src4[0];
                dst5[0] = src5[0];
                dst6[0] = src6[0];
                dst7[0] = src7[0];
                dst8[0] = src8[0];
                dst9[0] = src9[0];
                dst10[0] = src10[0];
                dst11[0] = src11[0];
                dst12[0] = src12[0];
                dst13[0] = src13[0];
                dst14[0] = src14[0];
                dst15[0] = src15[0];
                dst16[0] = src16[0];
                dst17[0] = src17[0];
                dst18[0] = src18[0];
                dst19[0] = src19[0];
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
                dst15++;
                dst16++;
                dst17++;
                dst18++;
                dst19++;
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
                src15++;
                src16++;
                src17++;
                src18++;
                src19++;
                pixel++;
            }
            // Steps each cursor by width - tileWidth to the tile's next destination row.
            dst0 += skip0 + col0;
            dst1 += skip1 + col1;
            dst2 += skip2 + col2;
            dst3 += skip3 + col3;
            dst4 += skip4 + col0;
            dst5 += skip5 + col1;
            dst6 += skip6 + col2;
            dst7 += skip7 + col3;
            dst8 += skip8 + col0;
            dst9 += skip9 + col1;
            dst10 += skip10 + col2;
            dst11 += skip11 + col3;
            dst12 += skip12 + col0;
            dst13 += skip13 + col1;
            dst14 += skip14 + col2;
            dst15 += skip15 + col3;
            dst16 += skip16 + col0;
            dst17 += skip17 + col1;
            dst18 += skip18 + col2;
            dst19 += skip19 + col3;
            line++;
        }
    }
    /// <summary>
    /// Copies eighteen tiles into a fixed grid of three columns by six rows, with the same
    /// border-and-gap spacing, optional clear, null and range checks, and packed row-major sources
    /// as the twenty-tile version. Source k lands in grid row k / 3 and column k % 3.
    /// </summary>
    internal unsafe static void WriteTiledBlocksCompact(int width, int height, uint* destination, uint* source0, uint* source1, uint* source2, uint* source3, uint* source4, uint* source5, uint* source6, uint* source7, uint* source8, uint* source9, uint* source10, uint* source11, uint* source12, uint* source13, uint* source14, uint* source15, uint* source16, uint* source17, bool clear, uint clearColor, int tileWidth, int tileHeight)
    {
        uint* dst0;
        uint* dst1;
        uint* dst2;
        uint* dst3;
        uint* dst4;
        uint* dst5;
        uint* dst6;
        uint* dst7;
        uint* dst8;
        uint* dst9;
        uint* dst10;
        uint* dst11;
        uint* dst12;
        uint* dst13;
        uint* dst14;
        uint* dst15;
        uint* dst16;
        uint* dst17;
        uint* src0;
        uint* src1;
        uint* src2;
        uint* src3;
        uint* src4;
        uint* src5;
        uint* src6;
        uint* src7;
        uint* src8;
        uint* src9;
        uint* src10;
        uint* src11;
        uint* src12;
        uint* src13;
        uint* src14;
        uint* src15;
        uint* src16;
        uint* src17;
        uint* fillCursor;
        // Left edges of the three columns and top edges of the six rows, in destination pixels.
        int col0;
        int col1;
        int col2;
        int row0;
        int row1;
        int row2;
        int row3;
        int row4;
        int row5;
        // Per-tile count of pixels right of the tile; together with its column offset this gives
        // the width - tileWidth row step.
        int skip0;
        int skip1;
        int skip2;
        int skip3;
        int skip4;
        int skip5;
        int skip6;
        int skip7;
        int skip8;
        int skip9;
        int skip10;
        int skip11;
        int skip12;
        int skip13;
        int skip14;
        int skip15;
        int skip16;
        int skip17;
        int marginX;
        int gapX0;
        int gapX1;
        int marginY;
        int gapY0;
        int gapY1;
        int gapY2;
        int gapY3;
        int gapY4;
        int remaining;
        int margin;
        uint* rowStart;
        int pixelCount;
        if (destination == null) throw new InvalidArgumentException();
        if (source0 == null) throw new InvalidArgumentException();
        if (source1 == null) throw new InvalidArgumentException();
        if (source2 == null) throw new InvalidArgumentException();
        if (source3 == null) throw new InvalidArgumentException();
        if (source4 == null) throw new InvalidArgumentException();
        if (source5 == null) throw new InvalidArgumentException();
        if (source6 == null) throw new InvalidArgumentException();
        if (source7 == null) throw new InvalidArgumentException();
        if (source8 == null) throw new InvalidArgumentException();
        if (source9 == null) throw new InvalidArgumentException();
        if (source10 == null) throw new InvalidArgumentException();
        if (source11 == null) throw new InvalidArgumentException();
        if (source12 == null) throw new InvalidArgumentException();
        if (source13 == null) throw new InvalidArgumentException();
        if (source14 == null) throw new InvalidArgumentException();
        if (source15 == null) throw new InvalidArgumentException();
        if (source16 == null) throw new InvalidArgumentException();
        if (source17 == null) throw new InvalidArgumentException();
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (tileWidth < 1) throw new InvalidArgumentException();
        // Horizontal slack over three tiles.
        remaining = width - ((tileWidth << 1) + tileWidth);
        // At five or more spare pixels, one pixel per gap is reserved and the rest is split over
        // four spaces. Width 60 with tileWidth 16 gives slack 12, margin 10 >> 2 = 2, and gap
        // total 8.
        if (remaining >= 5)
        {
            remaining -= 2;
            margin = remaining >> 2;
            marginX = margin;
            gapX0 = width - ((tileWidth << 1) + tileWidth) - (margin << 1);
            // Here the second gap takes the odd pixel: gapX1 is the ceiling half and gapX0 the
            // floor half, so gap total 9 gives 4 then 5. In the other splits in this file the
            // first gap takes the leftover.
            gapX1 = gapX0 - (gapX0 >> 1);
            gapX0 >>= 1;
        }
        else
        {
            // Without a border the whole slack is halved between the two gaps, the second taking
            // any odd pixel.
            marginX = 0;
            gapX0 = width - ((tileWidth << 1) + tileWidth);
            gapX1 = gapX0 - (gapX0 >> 1);
            gapX0 >>= 1;
        }
        // Vertical slack over six tile rows.
        remaining = height - ((tileHeight << 2) + (tileHeight << 1));
        // At eleven or more spare pixels, five are reserved and the rest is divided by seven.
        // Height 120 with tileHeight 16 gives slack 24, margin 19 / 7 = 2, gap total 20 split as 4
        // each.
        if (remaining >= 11)
        {
            remaining -= 5;
            margin = remaining / 7;
            marginY = margin;
            gapY0 = height - ((tileHeight << 2) + (tileHeight << 1)) - (margin << 1);
            gapY1 = gapY0 / 5;
            gapY2 = gapY1;
            gapY3 = gapY1;
            gapY4 = gapY1;
            // The first gap keeps the remainder of the division by five, so gap total 22 would
            // give 6, 4, 4, 4, 4.
            gapY0 -= gapY1 << 2;
        }
        else
        {
            // With no border the five gaps share all vertical slack, the first taking the
            // remainder.
            marginY = 0;
            gapY0 = height - ((tileHeight << 2) + (tileHeight << 1));
            gapY1 = gapY0 / 5;
            gapY2 = gapY1;
            gapY3 = gapY1;
            gapY4 = gapY1;
            gapY0 -= gapY1 << 2;
        }
        // With the examples, columns start at 2, 22, 42 and rows at 2, 22, 42, 62, 82, 102, so the
        // last tile ends at 118 of 120.
        col0 = marginX;
        col1 = col0 + tileWidth + gapX0;
        col2 = col1 + tileWidth + gapX1;
        row0 = marginY;
        row1 = row0 + tileHeight + gapY0;
        row2 = row1 + tileHeight + gapY1;
        row3 = row2 + tileHeight + gapY2;
        row4 = row3 + tileHeight + gapY3;
        row5 = row4 + tileHeight + gapY4;
        // The fill precedes the copy so only borders and gaps keep clearColor.
        if (clear)
        {
            pixelCount = width * height;
            fillCursor = destination;
            var fillIndex = 0;
            while (fillIndex < pixelCount)
            {
                fillCursor[0] = clearColor;
                fillCursor++;
                fillIndex++;
            }
        }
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
        src15 = source15;
        src16 = source16;
        src17 = source17;
        // Skips repeat with period three since they depend only on the tile's column.
        skip0 = width - (col0 + tileWidth);
        skip1 = width - (col1 + tileWidth);
        skip2 = width - (col2 + tileWidth);
        skip3 = width - (col0 + tileWidth);
        skip4 = width - (col1 + tileWidth);
        skip5 = width - (col2 + tileWidth);
        skip6 = width - (col0 + tileWidth);
        skip7 = width - (col1 + tileWidth);
        skip8 = width - (col2 + tileWidth);
        skip9 = width - (col0 + tileWidth);
        skip10 = width - (col1 + tileWidth);
        skip11 = width - (col2 + tileWidth);
        skip12 = width - (col0 + tileWidth);
        skip13 = width - (col1 + tileWidth);
        skip14 = width - (col2 + tileWidth);
        skip15 = width - (col0 + tileWidth);
        skip16 = width - (col1 + tileWidth);
        skip17 = width - (col2 + tileWidth);
        // Three cursors per grid row: dst0 to dst2 on row0 through dst15 to dst17 on row5.
        rowStart = destination + width * row0;
        dst0 = rowStart + col0;
        dst1 = rowStart + col1;
        dst2 = rowStart + col2;
        rowStart = destination + width * row1;
        dst3 = rowStart + col0;
        dst4 = rowStart + col1;
        dst5 = rowStart + col2;
        rowStart = destination + width * row2;
        dst6 = rowStart + col0;
        dst7 = rowStart + col1;
        dst8 = rowStart + col2;
        rowStart = destination + width * row3;
        dst9 = rowStart + col0;
        dst10 = rowStart + col1;
        dst11 = rowStart + col2;
        rowStart = destination + width * row4;
        dst12 = rowStart + col0;
        dst13 = rowStart + col1;
        dst14 = rowStart + col2;
        rowStart = destination + width * row5;
        dst15 = rowStart + col0;
        dst16 = rowStart + col1;
        dst17 = rowStart + col2;
        // Copies tileHeight rows of tileWidth pixels into all eighteen tiles.
        var y = 0;
        while (y < tileHeight)
        {
            var x = 0;
            while (x < tileWidth)
            {
                dst0[0] = src0[0];
                dst1[0] = src1[0];
                dst2[0] = src2[0];
                dst3[0] = src3[0];
                dst4[0] = src4[0];
                dst5[0] = src5[0];
                dst6[0] = src6[0];
                dst7[0] = src7[0];
                dst8[0] = src8[0];
                dst9[0] = src9[0];
                dst10[0] = src10[0];
                dst11[0] = src11[0];
                dst12[0] = src12[0];
                dst13[0] = src13[0];
                dst14[0] = src14[0];
                dst15[0] = src15[0];
                dst16[0] = src16[0];
                dst17[0] = src17[0];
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
                dst15++;
                dst16++;
                dst17++;
                // Sources advance without skipping, reading each tile as one packed block.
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
                src15++;
                src16++;
                src17++;
                x++;
            }
            // Moves each destination cursor by width - tileWidth to its tile's next row.
            dst0 += skip0 + col0;
            dst1 += skip1 + col1;
            dst2 += skip2 + col2;
            dst3 += skip3 + col0;
            dst4 += skip4 + col1;
            dst5 += skip5 + col2;
            dst6 += skip6 + col0;
            dst7 += skip7 + col1;
            dst8 += skip8 + col2;
            dst9 += skip9 + col0;
            dst10 += skip10 + col1;
            dst11 += skip11 + col2;
            dst12 += skip12 + col0;
            dst13 += skip13 + col1;
            dst14 += skip14 + col2;
            dst15 += skip15 + col0;
            dst16 += skip16 + col1;
            dst17 += skip17 + col2;
            y++;
        }
    }
}
