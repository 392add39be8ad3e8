/*
 * Copies equally sized, tightly packed 32-bit pixel tiles into one row-major destination image of
 * width by height pixels, arranging them on a grid. The grid is two tiles side by side or stacked,
 * 4x4, five by four or four by five, or three columns by six rows. Each method first validates its
 * pointers and sizes, then splits the spare width and height into an outer margin and the gaps
 * between tiles. It can then fill the whole destination with fillValue, and finally copies every
 * tile row by row with one write pointer per tile. Planes are placed in reading order: left to
 * right within a grid row, then top to bottom.
 */
using System.Windows.Forms;

internal sealed partial class BitmapBlitter
{
	/// <summary>
	/// Places sixteen tiles on a 4x4 grid: plane0 to plane3 fill the top grid row from left to
	/// right, plane4 to plane7 the next, and so on. Each plane must hold tileWidth*tileHeight
	/// values with a row stride of tileWidth, and destination must hold width*height values.
	/// Callers must keep four tiles plus their gaps within width and height, since the offsets
	/// below assume they fit.
	/// </summary>
	internal unsafe static void InterleaveQuadPlanes(int width, int height, uint* destination, uint* plane0, uint* plane1, uint* plane2, uint* plane3, uint* plane4, uint* plane5, uint* plane6, uint* plane7, uint* plane8, uint* plane9, uint* plane10, uint* plane11, uint* plane12, uint* plane13, uint* plane14, uint* plane15, bool clear, uint fillValue, int tileWidth, int tileHeight)
	{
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
		uint* dst15 = null;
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
		uint* src15 = null;
		uint* fill = null;
		int skip0 = 0;
		int skip1 = 0;
		int skip2 = 0;
		int skip3 = 0;
		int col0 = 0;
		int col1 = 0;
		int col2 = 0;
		int col3 = 0;
		int row0 = 0;
		int row1 = 0;
		int row2 = 0;
		int row3 = 0;
		int leftMargin = 0;
		int colGap0 = 0;
		int colGap1 = 0;
		int colGap2 = 0;
		int topMargin = 0;
		int rowGap0 = 0;
		int rowGap1 = 0;
		int rowGap2 = 0;
		int remaining = 0;
		int margin = 0;
		uint* rowStart = null;
		int pixelCount = 0;
		// Each null pointer raises NullArgumentFault before any memory is touched.
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (plane0 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane1 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane2 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane3 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane4 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane5 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane6 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane7 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane8 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane9 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane10 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane11 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane12 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane13 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane14 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane15 == null)
		{
			throw new NullArgumentFault();
		}
		// Sizes below 1 raise the same NullArgumentFault as null pointers. A tileHeight of zero or
		// less makes the copy loop run no rows.
		if (width < 1)
		{
			throw new NullArgumentFault();
		}
		if (height < 1)
		{
			throw new NullArgumentFault();
		}
		if (tileWidth < 1)
		{
			throw new NullArgumentFault();
		}
		// remaining is the spare width after four tiles. With at least 7 spare pixels, 3 are
		// reserved (one per inner gap) and a fifth of the rest becomes the left margin. An equal
		// right margin is left implicitly, because the gaps are computed from width minus both
		// margins. For width 100 and tileWidth 20: spare 20, margin 17/5 = 3, gaps total 14,
		// colGap1 = colGap2 = 4 and colGap0 = 6, giving columns 3, 29, 53, 77 and a right margin
		// of 3.
		remaining = width - (tileWidth << 2);
		if (remaining >= 7)
		{
			remaining -= 3;
			margin = remaining / 5;
			leftMargin = margin;
			colGap0 = width - (tileWidth << 2) - (margin << 1);
			colGap1 = colGap0 / 3;
			colGap2 = colGap1;
			// The first gap takes the remainder of the division, so the three gaps add up exactly
			// to the spare width minus both margins.
			colGap0 -= colGap1 << 1;
		}
		else
		{
			// With fewer than 7 spare pixels there is no margin and all spare pixels go into the
			// gaps. For width 85 and tileWidth 20 the spare 5 gives gaps 3, 1, 1 and columns 0,
			// 23, 44, 65, so the last tile ends at the right edge.
			leftMargin = 0;
			colGap0 = width - (tileWidth << 2);
			colGap1 = colGap0 / 3;
			colGap2 = colGap1;
			colGap0 -= colGap1 << 1;
		}
		// Rows use the same split on the spare height: topMargin, rowGap0 carrying the remainder,
		// and two equal later gaps mirror the column values.
		remaining = height - (tileHeight << 2);
		if (remaining >= 7)
		{
			remaining -= 3;
			margin = remaining / 5;
			topMargin = margin;
			rowGap0 = height - (tileHeight << 2) - (margin << 1);
			rowGap1 = rowGap0 / 3;
			rowGap2 = rowGap1;
			rowGap0 -= rowGap1 << 1;
		}
		else
		{
			topMargin = 0;
			rowGap0 = height - (tileHeight << 2);
			rowGap1 = rowGap0 / 3;
			rowGap2 = rowGap1;
			rowGap0 -= rowGap1 << 1;
		}
		// Each column start is the previous start plus one tile and the gap after it; rows are
		// built the same way.
		col0 = leftMargin;
		col1 = col0 + tileWidth + colGap0;
		col2 = col1 + tileWidth + colGap1;
		col3 = col2 + tileWidth + colGap2;
		row0 = topMargin;
		row1 = row0 + tileHeight + rowGap0;
		row2 = row1 + tileHeight + rowGap1;
		row3 = row2 + tileHeight + rowGap2;
		// The fill runs before the tiles are copied, so margins and gaps end up holding fillValue
		// while tile areas are overwritten. Without clear, those pixels keep whatever destination
		// already held.
		if (clear)
		{
			pixelCount = width * height;
			fill = destination;
			for (int index = 0; index < pixelCount; index++)
			{
				fill[index] = fillValue;
			}
		}
		// Source pointers walk each plane linearly, so a plane's rows are read back to back with
		// no padding.
		src0 = plane0;
		src1 = plane1;
		src2 = plane2;
		src3 = plane3;
		src4 = plane4;
		src5 = plane5;
		src6 = plane6;
		src7 = plane7;
		src8 = plane8;
		src9 = plane9;
		src10 = plane10;
		src11 = plane11;
		src12 = plane12;
		src13 = plane13;
		src14 = plane14;
		src15 = plane15;
		// skipN is the number of pixels to the right of a tile in column N. Adding the column
		// start back gives width - tileWidth, the distance from the end of one tile row to the
		// start of the next.
		skip0 = width - (col0 + tileWidth);
		skip1 = width - (col1 + tileWidth);
		skip2 = width - (col2 + tileWidth);
		skip3 = width - (col3 + tileWidth);
		// Each write pointer starts at its tile's top-left pixel: rowStart is the first pixel of
		// the grid row, offset by the column start.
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
		// All sixteen tiles are copied in one pass, one pixel of each per inner iteration, so
		// their rows advance in lockstep.
		for (int y = 0; y < tileHeight; y++)
		{
			for (int x = 0; x < tileWidth; x++)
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
			}
			// Every pointer moves by width - tileWidth, which lands it one destination row down at
			// its tile's left edge. For width 100 and tileWidth 20 each pointer moves 80 pixels.
			dst0 += skip0 + col0;
			dst1 += skip1 + col1;
			dst2 += skip2 + col2;
			dst3 += skip3 + col3;
			dst4 += skip0 + col0;
			dst5 += skip1 + col1;
			dst6 += skip2 + col2;
			dst7 += skip3 + col3;
			dst8 += skip0 + col0;
			dst9 += skip1 + col1;
			dst10 += skip2 + col2;
			dst11 += skip3 + col3;
			dst12 += skip0 + col0;
			dst13 += skip1 + col1;
			dst14 += skip2 + col2;
			dst15 += skip3 + col3;
		}
	}

	/// <summary>
	/// Places two tiles either side by side and centred vertically, or stacked and centred
	/// horizontally, with firstPlane in the left or upper slot. Each plane must hold
	/// tileWidth*tileHeight values with a row stride of tileWidth, and destination must hold
	/// width*height values.
	/// </summary>
	internal unsafe static void InterleaveTwoPlanes(int width, int height, uint* destination, uint* firstPlane, uint* secondPlane, bool clear, uint fillValue, int tileWidth, int tileHeight)
	{
		uint* dst0 = null;
		uint* dst1 = null;
		uint* src0 = null;
		uint* src1 = null;
		uint* fill = null;
		int x0 = 0;
		int y0 = 0;
		int x1 = 0;
		int y1 = 0;
		int skip0 = 0;
		int skip1 = 0;
		int leftMargin = 0;
		int colGap = 0;
		int topMargin = 0;
		int rowGap = 0;
		int remaining = 0;
		int margin = 0;
		int step = 0;
		uint* rowStart = null;
		int pixelCount = 0;
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (firstPlane == null)
		{
			throw new NullArgumentFault();
		}
		if (secondPlane == null)
		{
			throw new NullArgumentFault();
		}
		// Sizes below 1 raise NullArgumentFault, as null pointers do.
		if (width < 1)
		{
			throw new NullArgumentFault();
		}
		if (height < 1)
		{
			throw new NullArgumentFault();
		}
		if (tileWidth < 1)
		{
			throw new NullArgumentFault();
		}
		// Side by side is chosen only when two tiles leave at least one spare column (2*tileWidth
		// < width). If they fill the width exactly or more, the tiles are stacked instead.
		if (tileWidth << 1 <= width - 1)
		{
			// With at least 3 spare pixels, one is reserved for the gap and a quarter of the rest
			// (shift by 2) becomes the margin on each side. For width 50 and tileWidth 20: spare
			// 10, margin 9>>2 = 2, gap 6, so tiles start at 2 and 28 and end at 48. With 1 or 2
			// spare pixels there is no margin and the whole spare goes into the gap.
			remaining = width - (tileWidth << 1);
			if (remaining >= 3)
			{
				remaining--;
				margin = remaining >> 2;
				leftMargin = margin;
				colGap = width - (tileWidth << 1) - (margin << 1);
			}
			else
			{
				leftMargin = 0;
				colGap = width - (tileWidth << 1);
			}
			x0 = leftMargin;
			// The shared row is centred and (height - tileHeight)>>1 rounds down, so an odd spare
			// puts the extra row below the tiles.
			y0 = (height - tileHeight) >> 1;
			x1 = x0 + tileWidth + colGap;
			y1 = y0;
		}
		else
		{
			// The stacked layout applies the same margin rule to the spare height, and centres the
			// shared column with the same rounding down. For height 50 and tileHeight 20 the tiles
			// start at rows 2 and 28.
			remaining = height - (tileHeight << 1);
			if (remaining >= 3)
			{
				remaining--;
				margin = remaining >> 2;
				topMargin = margin;
				rowGap = height - (tileHeight << 1) - (margin << 1);
			}
			else
			{
				topMargin = 0;
				rowGap = height - (tileHeight << 1);
			}
			x0 = (width - tileWidth) >> 1;
			y0 = topMargin;
			x1 = x0;
			y1 = y0 + tileHeight + rowGap;
		}
		// Filling first leaves fillValue only in the margins, the gap and the area beside the
		// centred tiles.
		if (clear)
		{
			pixelCount = width * height;
			fill = destination;
			for (int index = 0; index < pixelCount; index++)
			{
				fill[index] = fillValue;
			}
		}
		src0 = firstPlane;
		src1 = secondPlane;
		// Each branch above sets either y1 to y0 or x1 to x0, so one of the two copy paths below
		// runs. A layout matching neither raises InvalidStateFault.
		if (y0 == y1)
		{
			skip0 = width - (x0 + tileWidth);
			skip1 = width - (x1 + tileWidth);
			rowStart = destination + width * y0;
			dst0 = rowStart + x0;
			dst1 = rowStart + x1;
			for (int y = 0; y < tileHeight; y++)
			{
				for (int x = 0; x < tileWidth; x++)
				{
					dst0[0] = src0[0];
					dst1[0] = src1[0];
					dst0++;
					dst1++;
					src0++;
					src1++;
				}
				// skip plus column start equals width - tileWidth, which returns each pointer to
				// its tile's left edge one row down.
				dst0 += skip0 + x0;
				dst1 += skip1 + x1;
			}
			return;
		}
		if (x0 == x1)
		{
			// Both tiles start in the same column, so one step serves both pointers; dst1 begins
			// tileHeight + rowGap rows below dst0.
			skip0 = width - (x0 + tileWidth);
			dst0 = destination + width * y0 + x0;
			dst1 = destination + width * y1 + x1;
			for (int y = 0; y < tileHeight; y++)
			{
				for (int x = 0; x < tileWidth; x++)
				{
					dst0[0] = src0[0];
					dst1[0] = src1[0];
					dst0++;
					dst1++;
					src0++;
					src1++;
				}
				step = skip0 + x0;
				dst0 += step;
				dst1 += step;
			}
			return;
		}
		throw new InvalidStateFault();
	}

	/// <summary>
	/// Places twenty tiles on either five columns by four rows or four columns by five rows,
	/// depending on whether five tiles fit across the width, and fills that grid in reading order.
	/// Each plane must hold tileWidth*tileHeight values with a row stride of tileWidth, and
	/// destination must hold width*height values.
	/// </summary>
	internal unsafe static void InterleaveTiledPlanes(int width, int height, uint* destination, uint* plane0, uint* plane1, uint* plane2, uint* plane3, uint* plane4, uint* plane5, uint* plane6, uint* plane7, uint* plane8, uint* plane9, uint* plane10, uint* plane11, uint* plane12, uint* plane13, uint* plane14, uint* plane15, uint* plane16, uint* plane17, uint* plane18, uint* plane19, bool clear, uint fillValue, int tileWidth, int tileHeight)
	{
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
		uint* dst15 = null;
		uint* dst16 = null;
		uint* dst17 = null;
		uint* dst18 = null;
		uint* dst19 = null;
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
		uint* src15 = null;
		uint* src16 = null;
		uint* src17 = null;
		uint* src18 = null;
		uint* src19 = null;
		uint* fill = null;
		int col0 = 0;
		int col1 = 0;
		int col2 = 0;
		int col3 = 0;
		int col4 = 0;
		int row0 = 0;
		int row1 = 0;
		int row2 = 0;
		int row3 = 0;
		int row4 = 0;
		int skip0 = 0;
		int skip1 = 0;
		int skip2 = 0;
		int skip3 = 0;
		int skip4 = 0;
		int leftMargin = 0;
		int colGap0 = 0;
		int colGap1 = 0;
		int colGap2 = 0;
		int colGap3 = 0;
		int topMargin = 0;
		int rowGap0 = 0;
		int rowGap1 = 0;
		int rowGap2 = 0;
		int rowGap3 = 0;
		int remaining = 0;
		int margin = 0;
		uint* rowStart = null;
		int pixelCount = 0;
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (plane0 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane1 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane2 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane3 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane4 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane5 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane6 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane7 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane8 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane9 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane10 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane11 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane12 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane13 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane14 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane15 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane16 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane17 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane18 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane19 == null)
		{
			throw new NullArgumentFault();
		}
		if (width < 1)
		{
			throw new NullArgumentFault();
		}
		if (height < 1)
		{
			throw new NullArgumentFault();
		}
		if (tileWidth < 1)
		{
			throw new NullArgumentFault();
		}
		// Five columns are used when the width leaves at least 4 spare pixels after five tiles,
		// one per inner gap. Otherwise the grid becomes four columns and five rows.
		if (width >= (tileWidth << 2) + tileWidth + 4)
		{
			// With at least 9 spare pixels, 4 are reserved and a sixth of the rest becomes the
			// margin on each side. The three later gaps are each a quarter of the gap total, and
			// colGap0 gets what is left. For width 120 and tileWidth 20: spare 20, margin 16/6 =
			// 2, gaps total 16, later gaps 4 and colGap0 4, giving columns 2, 26, 50, 74, 98.
			remaining = width - ((tileWidth << 2) + tileWidth);
			if (remaining >= 9)
			{
				remaining -= 4;
				margin = remaining / 6;
				leftMargin = margin;
				colGap0 = width - ((tileWidth << 2) + tileWidth) - (margin << 1);
				colGap1 = colGap0 >> 2;
				colGap2 = colGap1;
				colGap3 = colGap1;
				colGap0 -= (colGap1 << 1) + colGap1;
			}
			else
			{
				leftMargin = 0;
				colGap0 = width - ((tileWidth << 2) + tileWidth);
				colGap1 = colGap0 >> 2;
				colGap2 = colGap1;
				colGap3 = colGap1;
				colGap0 -= (colGap1 << 1) + colGap1;
			}
			// Here 3 is subtracted before the comparison, so margins appear only when four tile
			// heights leave at least 10 spare rows. For height 90 and tileHeight 20: remaining 7,
			// margin 1, gaps total 8 split as 4, 2, 2, giving rows 1, 25, 47, 69.
			remaining = height - (tileHeight << 2) - 3;
			if (remaining >= 7)
			{
				margin = remaining / 5;
				topMargin = margin;
				rowGap0 = height - (tileHeight << 2) - (margin << 1);
				rowGap1 = rowGap0 / 3;
				rowGap2 = rowGap1;
				rowGap0 -= rowGap1 << 1;
			}
			else
			{
				topMargin = 0;
				rowGap0 = height - (tileHeight << 2);
				rowGap1 = rowGap0 / 3;
				rowGap2 = rowGap1;
				rowGap0 -= rowGap1 << 1;
			}
			col0 = leftMargin;
			col1 = col0 + tileWidth + colGap0;
			col2 = col1 + tileWidth + colGap1;
			col3 = col2 + tileWidth + colGap2;
			col4 = col3 + tileWidth + colGap3;
			row0 = topMargin;
			row1 = row0 + tileHeight + rowGap0;
			row2 = row1 + tileHeight + rowGap1;
			row3 = row2 + tileHeight + rowGap2;
			// row4 stays 0 in this branch and serves as the flag that selects the five-column copy
			// below.
			row4 = 0;
		}
		else
		{
			// Four columns split the spare width exactly as InterleaveQuadPlanes does.
			remaining = width - (tileWidth << 2);
			if (remaining >= 7)
			{
				remaining -= 3;
				margin = remaining / 5;
				leftMargin = margin;
				colGap0 = width - (tileWidth << 2) - (margin << 1);
				colGap1 = colGap0 / 3;
				colGap2 = colGap1;
				colGap0 -= colGap1 << 1;
			}
			else
			{
				leftMargin = 0;
				colGap0 = width - (tileWidth << 2);
				colGap1 = colGap0 / 3;
				colGap2 = colGap1;
				colGap0 -= colGap1 << 1;
			}
			// Five rows mirror the five-column rule on the spare height. For height 110 and
			// tileHeight 20: spare 10, margin 6/6 = 1, gaps total 8 with later gaps 2 and rowGap0
			// 2, giving rows 1, 23, 45, 67, 89.
			remaining = height - ((tileHeight << 2) + tileHeight);
			if (remaining >= 9)
			{
				remaining -= 4;
				margin = remaining / 6;
				topMargin = margin;
				rowGap0 = height - ((tileHeight << 2) + tileHeight) - (margin << 1);
				rowGap1 = rowGap0 >> 2;
				rowGap2 = rowGap1;
				rowGap3 = rowGap1;
				rowGap0 -= (rowGap1 << 1) + rowGap1;
			}
			else
			{
				topMargin = 0;
				rowGap0 = height - ((tileHeight << 2) + tileHeight);
				rowGap1 = rowGap0 >> 2;
				rowGap2 = rowGap1;
				rowGap3 = rowGap1;
				rowGap0 -= (rowGap1 << 1) + rowGap1;
			}
			col0 = leftMargin;
			col1 = col0 + tileWidth + colGap0;
			col2 = col1 + tileWidth + colGap1;
			col3 = col2 + tileWidth + colGap2;
			// No fifth column exists in this layout, so col4 stays 0.
			col4 = 0;
			row0 = topMargin;
			row1 = row0 + tileHeight + rowGap0;
			row2 = row1 + tileHeight + rowGap1;
			row3 = row2 + tileHeight + rowGap2;
			row4 = row3 + tileHeight + rowGap3;
		}
		// The fill runs first, so only the margins and gaps keep fillValue after the copy.
		if (clear)
		{
			pixelCount = width * height;
			fill = destination;
			for (int index = 0; index < pixelCount; index++)
			{
				fill[index] = fillValue;
			}
		}
		src0 = plane0;
		src1 = plane1;
		src2 = plane2;
		src3 = plane3;
		src4 = plane4;
		src5 = plane5;
		src6 = plane6;
		src7 = plane7;
		src8 = plane8;
		src9 = plane9;
		src10 = plane10;
		src11 = plane11;
		src12 = plane12;
		src13 = plane13;
		src14 = plane14;
		src15 = plane15;
		src16 = plane16;
		src17 = plane17;
		src18 = plane18;
		src19 = plane19;
		// row4 is 0 in the five-column branch and holds the fifth row's start in the five-row
		// branch, so a zero here selects the five-by-four copy.
		if (row4 == 0)
		{
			skip0 = width - (col0 + tileWidth);
			skip1 = width - (col1 + tileWidth);
			skip2 = width - (col2 + tileWidth);
			skip3 = width - (col3 + tileWidth);
			skip4 = width - (col4 + tileWidth);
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
			for (int y = 0; y < tileHeight; y++)
			{
				for (int x = 0; x < tileWidth; x++)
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
				}
				// Each pointer steps by width - tileWidth to its tile's left edge one row down;
				// dst4, dst9, dst14 and dst19 form the fifth column.
				dst0 += skip0 + col0;
				dst1 += skip1 + col1;
				dst2 += skip2 + col2;
				dst3 += skip3 + col3;
				dst4 += skip4 + col4;
				dst5 += skip0 + col0;
				dst6 += skip1 + col1;
				dst7 += skip2 + col2;
				dst8 += skip3 + col3;
				dst9 += skip4 + col4;
				dst10 += skip0 + col0;
				dst11 += skip1 + col1;
				dst12 += skip2 + col2;
				dst13 += skip3 + col3;
				dst14 += skip4 + col4;
				dst15 += skip0 + col0;
				dst16 += skip1 + col1;
				dst17 += skip2 + col2;
				dst18 += skip3 + col3;
				dst19 += skip4 + col4;
			}
			return;
		}
		// Four columns by five rows: plane16 to plane19 fill the bottom grid row starting at row4.
		skip0 = width - (col0 + tileWidth);
		skip1 = width - (col1 + tileWidth);
		skip2 = width - (col2 + tileWidth);
		skip3 = width - (col3 + tileWidth);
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
		for (int y = 0; y < tileHeight; y++)
		{
			for (int x = 0; x < tileWidth; x++)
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
			}
			// Tiles in the same grid column share a step of width - tileWidth, as in the other
			// layouts.
			dst0 += skip0 + col0;
			dst1 += skip1 + col1;
			dst2 += skip2 + col2;
			dst3 += skip3 + col3;
			dst4 += skip0 + col0;
			dst5 += skip1 + col1;
			dst6 += skip2 + col2;
			dst7 += skip3 + col3;
			dst8 += skip0 + col0;
			dst9 += skip1 + col1;
			dst10 += skip2 + col2;
			dst11 += skip3 + col3;
			dst12 += skip0 + col0;
			dst13 += skip1 + col1;
			dst14 += skip2 + col2;
			dst15 += skip3 + col3;
			dst16 += skip0 + col0;
			dst17 += skip1 + col1;
			dst18 += skip2 + col2;
			dst19 += skip3 + col3;
		}
	}

	/// <summary>
	/// Places eighteen tiles on a grid of three columns by six rows, filling each grid row left to
	/// right from top to bottom. Each plane must hold tileWidth*tileHeight values with a row stride
	/// of tileWidth, and destination must hold width*height values.
	/// </summary>
	internal unsafe static void InterleaveSubbandBlocks(int width, int height, uint* destination, uint* plane0, uint* plane1, uint* plane2, uint* plane3, uint* plane4, uint* plane5, uint* plane6, uint* plane7, uint* plane8, uint* plane9, uint* plane10, uint* plane11, uint* plane12, uint* plane13, uint* plane14, uint* plane15, uint* plane16, uint* plane17, bool clear, uint fillValue, int tileWidth, int tileHeight)
	{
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
		uint* dst15 = null;
		uint* dst16 = null;
		uint* dst17 = null;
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
		uint* src15 = null;
		uint* src16 = null;
		uint* src17 = null;
		uint* fill = null;
		int col0 = 0;
		int col1 = 0;
		int col2 = 0;
		int row0 = 0;
		int row1 = 0;
		int row2 = 0;
		int row3 = 0;
		int row4 = 0;
		int row5 = 0;
		int skip0 = 0;
		int skip1 = 0;
		int skip2 = 0;
		int leftMargin = 0;
		int colGap0 = 0;
		int colGap1 = 0;
		int topMargin = 0;
		int rowGap0 = 0;
		int rowGap1 = 0;
		int rowGap2 = 0;
		int rowGap3 = 0;
		int rowGap4 = 0;
		int remaining = 0;
		int margin = 0;
		uint* rowStart = null;
		int pixelCount = 0;
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (plane0 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane1 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane2 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane3 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane4 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane5 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane6 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane7 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane8 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane9 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane10 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane11 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane12 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane13 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane14 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane15 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane16 == null)
		{
			throw new NullArgumentFault();
		}
		if (plane17 == null)
		{
			throw new NullArgumentFault();
		}
		if (width < 1)
		{
			throw new NullArgumentFault();
		}
		if (height < 1)
		{
			throw new NullArgumentFault();
		}
		if (tileWidth < 1)
		{
			throw new NullArgumentFault();
		}
		// With at least 5 spare pixels after three tiles, 2 are reserved and a quarter of the rest
		// becomes the margin on each side. The gap total is halved: the first gap is rounded down
		// and the second takes the odd pixel. For width 70 and tileWidth 20: spare 10, margin 8>>2
		// = 2, gaps 3 and 3, columns 2, 25, 48.
		remaining = width - ((tileWidth << 1) + tileWidth);
		if (remaining >= 5)
		{
			remaining -= 2;
			margin = remaining >> 2;
			leftMargin = margin;
			colGap0 = width - ((tileWidth << 1) + tileWidth) - (margin << 1);
			colGap1 = colGap0 - (colGap0 >> 1);
			colGap0 >>= 1;
		}
		else
		{
			leftMargin = 0;
			colGap0 = width - ((tileWidth << 1) + tileWidth);
			colGap1 = colGap0 - (colGap0 >> 1);
			colGap0 >>= 1;
		}
		// Once at least 11 rows are spare, six rows reserve 5 rows and take a seventh of the rest
		// as the margin on each side; rowGap0 takes the remainder of dividing the gap total by
		// five. For height 140 and tileHeight 20: spare 20, margin 15/7 = 2, gaps total 16 split
		// 4, 3, 3, 3, 3, giving rows 2, 26, 49, 72, 95, 118.
		remaining = height - ((tileHeight << 2) + (tileHeight << 1));
		if (remaining >= 11)
		{
			remaining -= 5;
			margin = remaining / 7;
			topMargin = margin;
			rowGap0 = height - ((tileHeight << 2) + (tileHeight << 1)) - (margin << 1);
			rowGap1 = rowGap0 / 5;
			rowGap2 = rowGap1;
			rowGap3 = rowGap1;
			rowGap4 = rowGap1;
			rowGap0 -= rowGap1 << 2;
		}
		else
		{
			// Below 11 spare rows there is no margin. Height 130 with tileHeight 20 gives gaps of
			// 2 and rows 0, 22, 44, 66, 88, 110, ending at the bottom edge.
			topMargin = 0;
			rowGap0 = height - ((tileHeight << 2) + (tileHeight << 1));
			rowGap1 = rowGap0 / 5;
			rowGap2 = rowGap1;
			rowGap3 = rowGap1;
			rowGap4 = rowGap1;
			rowGap0 -= rowGap1 << 2;
		}
		col0 = leftMargin;
		col1 = col0 + tileWidth + colGap0;
		col2 = col1 + tileWidth + colGap1;
		row0 = topMargin;
		row1 = row0 + tileHeight + rowGap0;
		row2 = row1 + tileHeight + rowGap1;
		row3 = row2 + tileHeight + rowGap2;
		row4 = row3 + tileHeight + rowGap3;
		row5 = row4 + tileHeight + rowGap4;
		// The fill runs before the copy, so only margins and gaps keep fillValue.
		if (clear)
		{
			pixelCount = width * height;
			fill = destination;
			for (int index = 0; index < pixelCount; index++)
			{
				fill[index] = fillValue;
			}
		}
		src0 = plane0;
		src1 = plane1;
		src2 = plane2;
		src3 = plane3;
		src4 = plane4;
		src5 = plane5;
		src6 = plane6;
		src7 = plane7;
		src8 = plane8;
		src9 = plane9;
		src10 = plane10;
		src11 = plane11;
		src12 = plane12;
		src13 = plane13;
		src14 = plane14;
		src15 = plane15;
		src16 = plane16;
		src17 = plane17;
		// skip plus column start is width - tileWidth for every column, so all tiles in a column
		// share one step.
		skip0 = width - (col0 + tileWidth);
		skip1 = width - (col1 + tileWidth);
		skip2 = width - (col2 + tileWidth);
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
		// Each inner iteration writes one pixel of all eighteen tiles, and each source pointer
		// walks straight on into its next tile row.
		for (int y = 0; y < tileHeight; y++)
		{
			for (int x = 0; x < tileWidth; x++)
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
			}
			dst0 += skip0 + col0;
			dst1 += skip1 + col1;
			dst2 += skip2 + col2;
			dst3 += skip0 + col0;
			dst4 += skip1 + col1;
			dst5 += skip2 + col2;
			dst6 += skip0 + col0;
			dst7 += skip1 + col1;
			dst8 += skip2 + col2;
			dst9 += skip0 + col0;
			dst10 += skip1 + col1;
			dst11 += skip2 + col2;
			dst12 += skip0 + col0;
			dst13 += skip1 + col1;
			dst14 += skip2 + col2;
			dst15 += skip0 + col0;
			dst16 += skip1 + col1;
			dst17 += skip2 + col2;
		}
	}
}
