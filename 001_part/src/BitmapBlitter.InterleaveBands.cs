internal sealed partial class BitmapBlitter
{
	/// <summary>
	/// Copies 21 equal-sized tiles into a 3-column by 7-row grid inside a destination bitmap of
	/// width by height 32-bit pixels, optionally filling the whole bitmap with fillColor first.
	/// Each tile is read as tileWidth*tileHeight pixels stored row after row with no padding, while
	/// a destination row is width pixels long. The tiles go in row by row: tile0 to tile2 across
	/// the top row, tile3 to tile5 on the second, and so on down to tile18 to tile20.
	/// </summary>
	internal unsafe static void InterleaveFourBands(int width, int height, uint* destination, uint* tile0, uint* tile1, uint* tile2, uint* tile3, uint* tile4, uint* tile5, uint* tile6, uint* tile7, uint* tile8, uint* tile9, uint* tile10, uint* tile11, uint* tile12, uint* tile13, uint* tile14, uint* tile15, uint* tile16, uint* tile17, uint* tile18, uint* tile19, uint* tile20, bool clear, uint fillColor, int tileWidth, int tileHeight)
	{
		// Every pointer is checked before any pixel is written, so a throw here leaves the
		// destination as it was.
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (tile0 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile1 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile2 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile3 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile4 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile5 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile6 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile7 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile8 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile9 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile10 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile11 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile12 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile13 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile14 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile15 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile16 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile17 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile18 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile19 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile20 == null)
		{
			throw new NullArgumentFault();
		}
		// A width, height or tileWidth below 1 raises the same exception type as a null pointer.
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
		int spare;
		int margin;
		int leftMargin;
		int firstGap;
		int secondGap;
		// spare is the horizontal room left once three tiles are placed side by side.
		spare = width - ((tileWidth << 1) + tileWidth);
		if (spare >= 5)
		{
			// Two pixels are held back, and a quarter of the rest becomes each outer margin.
			// Example: width 100 and tileWidth 20 give spare 40, then 38, margin 9, and 22 left
			// for the gaps, split 11 and 11. The columns sit at 9, 40 and 71, ending at 91.
			spare -= 2;
			margin = spare >> 2;
			leftMargin = margin;
			firstGap = width - ((tileWidth << 1) + tileWidth) - (margin << 1);
			// secondGap takes the rounded-up half and firstGap the rounded-down half, so the two
			// always add back to the whole remainder; 23 splits as 11 then 12.
			secondGap = firstGap - (firstGap >> 1);
			firstGap >>= 1;
		}
		else
		{
			// With fewer than 5 spare pixels there is no margin, the first column sits at x 0, and
			// all spare room goes to the two gaps. Example: width 62 and tileWidth 20 give spare 2
			// and gaps 1 and 1, so columns sit at 0, 21 and 42, ending exactly at 62.
			leftMargin = 0;
			firstGap = width - ((tileWidth << 1) + tileWidth);
			secondGap = firstGap - (firstGap >> 1);
			firstGap >>= 1;
		}
		int topMargin;
		int firstRowGap;
		int rowGap;
		// Here spare is the vertical room left after seven tile heights.
		spare = height - ((tileHeight << 2) + (tileHeight << 1) + tileHeight);
		if (spare >= 13)
		{
			// Six pixels are held back, and an eighth of the rest becomes the top and bottom
			// margin. The remainder is shared by six row gaps. Example: height 300 and tileHeight
			// 30 give spare 90, then 84, margin 10, and 70 left. That gives rowGap 11 and
			// firstRowGap 15, rows at 10, 55, 96, 137, 178, 219 and 260, and the last row ends at
			// 290.
			spare -= 6;
			margin = spare >> 3;
			topMargin = margin;
			firstRowGap = height - ((tileHeight << 2) + (tileHeight << 1) + tileHeight) - (margin << 1);
			rowGap = firstRowGap / 6;
			// The first gap keeps whatever six equal gaps cannot share, here 70 minus 5*11 = 15,
			// so it is never narrower than the other five.
			firstRowGap -= (rowGap << 2) + rowGap;
		}
		else
		{
			// With fewer than 13 spare rows there is no top margin. Example: height 220 and
			// tileHeight 30 give spare 10, rowGap 1 and firstRowGap 5, so rows sit at 0, 35, 66,
			// 97, 128, 159 and 190, ending exactly at 220.
			topMargin = 0;
			firstRowGap = height - ((tileHeight << 2) + (tileHeight << 1) + tileHeight);
			rowGap = firstRowGap / 6;
			firstRowGap -= (rowGap << 2) + rowGap;
		}
		// Each cell start is a running sum of tile size plus the gap before it, counted in pixels
		// from the left or top edge.
		int column0 = leftMargin;
		int column1 = column0 + tileWidth + firstGap;
		int column2 = column1 + tileWidth + secondGap;
		int row0 = topMargin;
		int row1 = row0 + tileHeight + firstRowGap;
		int row2 = row1 + tileHeight + rowGap;
		int row3 = row2 + tileHeight + rowGap;
		int row4 = row3 + tileHeight + rowGap;
		int row5 = row4 + tileHeight + rowGap;
		int row6 = row5 + tileHeight + rowGap;
		// The fill must run before the copies so that the tiles overwrite it; without clear,
		// pixels outside the cells keep whatever the destination held.
		if (clear)
		{
			int total = width * height;
			uint* fillCursor = destination;
			for (int index = 0; index < total; index++)
			{
				*fillCursor = fillColor;
				fillCursor++;
			}
		}
		// A skip counts the pixels from a cell's right edge to the bitmap's right edge. Adding the
		// column back gives width minus tileWidth for every column, which is the part of a bitmap
		// row the inner loop did not step over.
		int skip0 = width - (column0 + tileWidth);
		int skip1 = width - (column1 + tileWidth);
		int skip2 = width - (column2 + tileWidth);
		// Each target starts at the top-left pixel of its cell, at offset width*row plus the
		// column.
		uint* rowStart = destination + width * row0;
		uint* target0 = rowStart + column0;
		uint* target1 = rowStart + column1;
		uint* target2 = rowStart + column2;
		rowStart = destination + width * row1;
		uint* target3 = rowStart + column0;
		uint* target4 = rowStart + column1;
		uint* target5 = rowStart + column2;
		rowStart = destination + width * row2;
		uint* target6 = rowStart + column0;
		uint* target7 = rowStart + column1;
		uint* target8 = rowStart + column2;
		rowStart = destination + width * row3;
		uint* target9 = rowStart + column0;
		uint* target10 = rowStart + column1;
		uint* target11 = rowStart + column2;
		rowStart = destination + width * row4;
		uint* target12 = rowStart + column0;
		uint* target13 = rowStart + column1;
		uint* target14 = rowStart + column2;
		rowStart = destination + width * row5;
		uint* target15 = rowStart + column0;
		uint* target16 = rowStart + column1;
		uint* target17 = rowStart + column2;
		rowStart = destination + width * row6;
		uint* target18 = rowStart + column0;
		uint* target19 = rowStart + column1;
		uint* target20 = rowStart + column2;
		// All 21 tiles are copied in lockstep, one pixel of each per inner step. Source pointers
		// only ever advance, because each tile is packed with no row padding.
		for (int y = 0; y < tileHeight; y++)
		{
			for (int x = 0; x < tileWidth; x++)
			{
				*target0 = *tile0;
				*target1 = *tile1;
				*target2 = *tile2;
				*target3 = *tile3;
				*target4 = *tile4;
				*target5 = *tile5;
				*target6 = *tile6;
				*target7 = *tile7;
				*target8 = *tile8;
				*target9 = *tile9;
				*target10 = *tile10;
				*target11 = *tile11;
				*target12 = *tile12;
				*target13 = *tile13;
				*target14 = *tile14;
				*target15 = *tile15;
				*target16 = *tile16;
				*target17 = *tile17;
				*target18 = *tile18;
				*target19 = *tile19;
				*target20 = *tile20;
				target0++;
				target1++;
				target2++;
				target3++;
				target4++;
				target5++;
				target6++;
				target7++;
				target8++;
				target9++;
				target10++;
				target11++;
				target12++;
				target13++;
				target14++;
				target15++;
				target16++;
				target17++;
				target18++;
				target19++;
				target20++;
				tile0++;
				tile1++;
				tile2++;
				tile3++;
				tile4++;
				tile5++;
				tile6++;
				tile7++;
				tile8++;
				tile9++;
				tile10++;
				tile11++;
				tile12++;
				tile13++;
				tile14++;
				tile15++;
				tile16++;
				tile17++;
				tile18++;
				tile19++;
				tile20++;
			}
			// Example: width 100, tileWidth 20 and column 40 give skip 40, so the cursor moves 80
			// after its 20 copied pixels. That is 100 in total, which lands it on the same column
			// one bitmap row down.
			target0 += skip0 + column0;
			target1 += skip1 + column1;
			target2 += skip2 + column2;
			target3 += skip0 + column0;
			target4 += skip1 + column1;
			target5 += skip2 + column2;
			target6 += skip0 + column0;
			target7 += skip1 + column1;
			target8 += skip2 + column2;
			target9 += skip0 + column0;
			target10 += skip1 + column1;
			target11 += skip2 + column2;
			target12 += skip0 + column0;
			target13 += skip1 + column1;
			target14 += skip2 + column2;
			target15 += skip0 + column0;
			target16 += skip1 + column1;
			target17 += skip2 + column2;
			target18 += skip0 + column0;
			target19 += skip1 + column1;
			target20 += skip2 + column2;
		}
	}

	/// <summary>
	/// Works like the 21-tile method but places 25 tiles in a 5-by-5 grid, tile0 to tile4 across
	/// the top row down to tile20 to tile24 on the bottom row, with its own split of margins and
	/// gaps.
	/// </summary>
	internal unsafe static void InterleaveSixBands(int width, int height, uint* destination, uint* tile0, uint* tile1, uint* tile2, uint* tile3, uint* tile4, uint* tile5, uint* tile6, uint* tile7, uint* tile8, uint* tile9, uint* tile10, uint* tile11, uint* tile12, uint* tile13, uint* tile14, uint* tile15, uint* tile16, uint* tile17, uint* tile18, uint* tile19, uint* tile20, uint* tile21, uint* tile22, uint* tile23, uint* tile24, bool clear, uint fillColor, int tileWidth, int tileHeight)
	{
		// As before, every check runs before the optional fill, so a throw leaves the destination
		// unchanged.
		if (destination == null)
		{
			throw new NullArgumentFault();
		}
		if (tile0 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile1 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile2 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile3 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile4 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile5 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile6 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile7 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile8 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile9 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile10 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile11 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile12 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile13 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile14 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile15 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile16 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile17 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile18 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile19 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile20 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile21 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile22 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile23 == null)
		{
			throw new NullArgumentFault();
		}
		if (tile24 == null)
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
		int spare;
		int margin;
		int leftMargin;
		int firstGap;
		int columnGap;
		spare = width - ((tileWidth << 2) + tileWidth);
		if (spare >= 9)
		{
			// Four pixels are held back, and a sixth of the rest becomes each outer margin.
			// Example: width 200 and tileWidth 30 give spare 50, then 46, margin 7, and 36 left
			// for the gaps. Column gap 36>>2 is 9, and the first gap is 9. The columns sit at 7,
			// 46, 85, 124 and 163, ending at 193.
			spare -= 4;
			margin = spare / 6;
			leftMargin = margin;
			firstGap = width - ((tileWidth << 2) + tileWidth) - (margin << 1);
			// columnGap is a quarter of what the four gaps share. The first gap takes the rest, so
			// it is never narrower than the others; with 37 left, columnGap is 9 and firstGap 10.
			columnGap = firstGap >> 2;
			firstGap -= (columnGap << 1) + columnGap;
		}
		else
		{
			// Below 9 spare pixels there is no margin. Example: width 155 and tileWidth 30 give
			// spare 5, columnGap 1 and firstGap 2, so columns sit at 0, 32, 63, 94 and 125, ending
			// exactly at 155.
			leftMargin = 0;
			firstGap = width - ((tileWidth << 2) + tileWidth);
			columnGap = firstGap >> 2;
			firstGap -= (columnGap << 1) + columnGap;
		}
		int topMargin;
		int firstRowGap;
		int rowGap;
		// Rows use the same split as columns, based on five tile heights. Example: height 170 and
		// tileHeight 30 give spare 20, then 16, margin 2, and 16 left. That gives rowGap 4 and
		// firstRowGap 4, with rows at 2, 36, 70, 104 and 138, ending at 168.
		spare = height - ((tileHeight << 2) + tileHeight);
		if (spare >= 9)
		{
			spare -= 4;
			margin = spare / 6;
			topMargin = margin;
			firstRowGap = height - ((tileHeight << 2) + tileHeight) - (margin << 1);
			rowGap = firstRowGap >> 2;
			firstRowGap -= (rowGap << 1) + rowGap;
		}
		else
		{
			topMargin = 0;
			firstRowGap = height - ((tileHeight << 2) + tileHeight);
			rowGap = firstRowGap >> 2;
			firstRowGap -= (rowGap << 1) + rowGap;
		}
		int column0 = leftMargin;
		int column1 = column0 + tileWidth + firstGap;
		int column2 = column1 + tileWidth + columnGap;
		int column3 = column2 + tileWidth + columnGap;
		int column4 = column3 + tileWidth + columnGap;
		int row0 = topMargin;
		int row1 = row0 + tileHeight + firstRowGap;
		int row2 = row1 + tileHeight + rowGap;
		int row3 = row2 + tileHeight + rowGap;
		int row4 = row3 + tileHeight + rowGap;
		// The fill again runs before the copies so that the tiles land on top of it.
		if (clear)
		{
			int total = width * height;
			uint* fillCursor = destination;
			for (int index = 0; index < total; index++)
			{
				*fillCursor = fillColor;
				fillCursor++;
			}
		}
		// For each column, skip plus column equals width minus tileWidth. That is the step from
		// the end of one tile row to the start of the next.
		int skip0 = width - (column0 + tileWidth);
		int skip1 = width - (column1 + tileWidth);
		int skip2 = width - (column2 + tileWidth);
		int skip3 = width - (column3 + tileWidth);
		int skip4 = width - (column4 + tileWidth);
		uint* rowStart = destination + width * row0;
		uint* target0 = rowStart + column0;
		uint* target1 = rowStart + column1;
		uint* target2 = rowStart + column2;
		uint* target3 = rowStart + column3;
		uint* target4 = rowStart + column4;
		rowStart = destination + width * row1;
		uint* target5 = rowStart + column0;
		uint* target6 = rowStart + column1;
		uint* target7 = rowStart + column2;
		uint* target8 = rowStart + column3;
		uint* target9 = rowStart + column4;
		rowStart = destination + width * row2;
		uint* target10 = rowStart + column0;
		uint* target11 = rowStart + column1;
		uint* target12 = rowStart + column2;
		uint* target13 = rowStart + column3;
		uint* target14 = rowStart + column4;
		rowStart = destination + width * row3;
		uint* target15 = rowStart + column0;
		uint* target16 = rowStart + column1;
		uint* target17 = rowStart + column2;
		uint* target18 = rowStart + column3;
		uint* target19 = rowStart + column4;
		rowStart = destination + width * row4;
		uint* target20 = rowStart + column0;
		uint* target21 = rowStart + column1;
		uint* target22 = rowStart + column2;
		uint* target23 = rowStart + column3;
		uint* target24 = rowStart + column4;
		// Each pass of the outer loop copies one row of all 25 tiles. Over the whole loop each
		// source pointer moves tileWidth*tileHeight pixels.
		for (int y = 0; y < tileHeight; y++)
		{
			for (int x = 0; x < tileWidth; x++)
			{
				*target0 = *tile0;
				*target1 = *tile1;
				*target2 = *tile2;
				*target3 = *tile3;
				*target4 = *tile4;
				*target5 = *tile5;
				*target6 = *tile6;
				*target7 = *tile7;
				*target8 = *tile8;
				*target9 = *tile9;
				*target10 = *tile10;
				*target11 = *tile11;
				*target12 = *tile12;
				*target13 = *tile13;
				*target14 = *tile14;
				*target15 = *tile15;
				*target16 = *tile16;
				*target17 = *tile17;
				*target18 = *tile18;
				*target19 = *tile19;
				*target20 = *tile20;
				*target21 = *tile21;
				*target22 = *tile22;
				*target23 = *tile23;
				*target24 = *tile24;
				target0++;
				target1++;
				target2++;
				target3++;
				target4++;
				target5++;
				target6++;
				target7++;
				target8++;
				target9++;
				target10++;
				target11++;
				target12++;
				target13++;
				target14++;
				target15++;
				target16++;
				target17++;
				target18++;
				target19++;
				target20++;
				target21++;
				target22++;
				target23++;
				target24++;
				tile0++;
				tile1++;
				tile2++;
				tile3++;
				tile4++;
				tile5++;
				tile6++;
				tile7++;
				tile8++;
				tile9++;
				tile10++;
				tile11++;
				tile12++;
				tile13++;
				tile14++;
				tile15++;
				tile16++;
				tile17++;
				tile18++;
				tile19++;
				tile20++;
				tile21++;
				tile22++;
				tile23++;
				tile24++;
			}
			// Example: width 200, tileWidth 30 and column 46 give skip 124. Adding 124 + 46 = 170
			// to the 30 pixels already stepped moves the cursor exactly 200, one bitmap row.
			target0 += skip0 + column0;
			target1 += skip1 + column1;
			target2 += skip2 + column2;
			target3 += skip3 + column3;
			target4 += skip4 + column4;
			target5 += skip0 + column0;
			target6 += skip1 + column1;
			target7 += skip2 + column2;
			target8 += skip3 + column3;
			target9 += skip4 + column4;
			target10 += skip0 + column0;
			target11 += skip1 + column1;
			target12 += skip2 + column2;
			target13 += skip3 + column3;
			target14 += skip4 + column4;
			target15 += skip0 + column0;
			target16 += skip1 + column1;
			target17 += skip2 + column2;
			target18 += skip3 + column3;
			target19 += skip4 + column4;
			target20 += skip0 + column0;
			target21 += skip1 + column1;
			target22 += skip2 + column2;
			target23 += skip3 + column3;
			target24 += skip4 + column4;
		}
	}
}
