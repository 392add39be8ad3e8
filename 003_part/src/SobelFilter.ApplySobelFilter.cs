internal sealed partial class SobelFilter
{
	/// <summary>
	/// Fills every pixel of destination from the 3x3 neighbourhood of the same pixel in source,
	/// both row-major arrays of width*height 4-byte pixels. Neighbours outside the image are
	/// replaced by the nearest pixel in the same row or column, so the border passes repeat
	/// pointers instead of reading past the buffers.
	/// </summary>
	private static unsafe void ApplySobelFilter(int width, int height, uint* source, uint* destination)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}

		// Each interior output at (row+1, column+1) uses the window whose top-left is (row,
		// column).
		if (width >= 3 && height >= 3)
		{
			for (int row = 0; row < height - 2; row++)
			{
				for (int column = 0; column < width - 2; column++)
				{
					uint* top = source + row * width + column;
					uint* middle = top + width;
					uint* bottom = middle + width;
					destination[(row + 1) * width + column + 1] = ComputeEdgePixel5(top, top + 1, top + 2, middle, middle + 2, bottom, bottom + 1, bottom + 2);
				}
			}
		}

		if (height >= 3)
		{
			if (width >= 2)
			{
				// Left column: column 0 stands in for the missing left neighbours, so it appears
				// twice in each row.
				for (int row = 0; row < height - 2; row++)
				{
					uint* top = source + row * width;
					uint* middle = top + width;
					uint* bottom = middle + width;
					destination[(row + 1) * width] = ComputeEdgePixel5(top, top, top + 1, middle, middle + 1, bottom, bottom, bottom + 1);
				}
				for (int row = 0; row < height - 2; row++)
				{
					// Right column: the window starts at column width-2, and column width-1 is
					// repeated for the missing right neighbours.
					uint* top = source + row * width + width - 2;
					uint* middle = top + width;
					uint* bottom = middle + width;
					destination[(row + 2) * width - 1] = ComputeEdgePixel5(top, top + 1, top + 1, middle, middle + 1, bottom, bottom + 1, bottom + 1);
				}
			}
			else
			{
				// With one column, left and right equal the centre, so the horizontal gradient is
				// always zero.
				for (int row = 0; row < height - 2; row++)
				{
					uint* top = source + row;
					destination[row + 1] = ComputeEdgePixel5(top, top, top, top + 1, top + 1, top + 2, top + 2, top + 2);
				}
			}
		}

		if (width >= 3)
		{
			if (height >= 2)
			{
				// Top row repeats row 0 as the row above; the next loop repeats the last row as
				// the row below.
				for (int column = 0; column < width - 2; column++)
				{
					uint* top = source + column;
					uint* below = top + width;
					destination[column + 1] = ComputeEdgePixel5(top, top + 1, top + 2, top, top + 2, below, below + 1, below + 2);
				}
				for (int column = 0; column < width - 2; column++)
				{
					uint* above = source + width * height - 2 * width + column;
					uint* last = above + width;
					destination[width * height - width + column + 1] = ComputeEdgePixel5(above, above + 1, above + 2, last, last + 2, last, last + 1, last + 2);
				}
			}
			else
			{
				// With one row, above and below are that same row, so the vertical gradient is
				// zero.
				for (int column = 0; column < width - 2; column++)
				{
					uint* pixel = source + column;
					destination[column + 1] = ComputeEdgePixel5(pixel, pixel + 1, pixel + 2, pixel, pixel + 2, pixel, pixel + 1, pixel + 2);
				}
			}
		}

		// Corners clamp both a row and a column, so they are done apart from the edge loops.
		if (width >= 2 && height >= 2)
		{
			uint* firstRow = source;
			uint* secondRow = source + width;
			destination[0] = ComputeEdgePixel5(firstRow, firstRow, firstRow + 1, firstRow, firstRow + 1, secondRow, secondRow, secondRow + 1);
			destination[width - 1] = ComputeEdgePixel5(firstRow + width - 2, firstRow + width - 1, firstRow + width - 1, firstRow + width - 2, firstRow + width - 1, secondRow + width - 2, secondRow + width - 1, secondRow + width - 1);

			uint* penultimateRow = source + width * height - 2 * width;
			uint* lastRow = penultimateRow + width;
			destination[width * height - width] = ComputeEdgePixel5(penultimateRow, penultimateRow, penultimateRow + 1, lastRow, lastRow + 1, lastRow, lastRow, lastRow + 1);
			destination[width * height - 1] = ComputeEdgePixel5(penultimateRow + width - 2, penultimateRow + width - 1, penultimateRow + width - 1, lastRow + width - 2, lastRow + width - 1, lastRow + width - 2, lastRow + width - 1, lastRow + width - 1);
			return;
		}

		if (width == 1 && height == 1)
		{
			destination[0] = ComputeEdgePixel5(source, source, source, source, source, source, source, source);
			return;
		}

		// A single column of height 2 or more still needs its two end pixels; the pixels between
		// them came from the single-column loop.
		if (width == 1)
		{
			destination[0] = ComputeEdgePixel5(source, source, source, source, source, source + 1, source + 1, source + 1);

			uint* penultimate = source + height - 2;
			destination[height - 1] = ComputeEdgePixel5(penultimate, penultimate, penultimate, penultimate + 1, penultimate + 1, penultimate + 1, penultimate + 1, penultimate + 1);
			return;
		}

		// Only a single row of width 2 or more remains here; its inner pixels came from the
		// single-row loop.
		destination[0] = ComputeEdgePixel5(source, source, source + 1, source, source + 1, source, source, source + 1);
		destination[width - 1] = ComputeEdgePixel5(source + width - 2, source + width - 1, source + width - 1, source + width - 2, source + width - 1, source + width - 2, source + width - 1, source + width - 1);
	}

	/// <summary>
	/// Treats each of the four bytes of a pixel separately, in memory order, and writes each result
	/// byte to the same position, so the channel layout is kept.
	/// </summary>
	private static unsafe uint ComputeEdgePixel5(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
	{
		byte* tl = (byte*)topLeft;
		byte* t = (byte*)top;
		byte* tr = (byte*)topRight;
		byte* l = (byte*)left;
		byte* r = (byte*)right;
		byte* bl = (byte*)bottomLeft;
		byte* b = (byte*)bottom;
		byte* br = (byte*)bottomRight;

		uint result = 0u;
		byte* resultBytes = (byte*)&result;
		for (int channel = 0; channel < 4; channel++)
		{
			// Both gradients use weights 3, 11, 3 and ignore the centre pixel. For example, a top
			// row of 0 and a bottom row of 10 give vertical 170 and horizontal 0. Absolute values
			// lie in 0..4335, which SquareTable must cover.
			int vertical = -3 * tl[channel] - 11 * t[channel] - 3 * tr[channel] + 3 * bl[channel] + 11 * b[channel] + 3 * br[channel];
			int horizontal = 3 * tl[channel] - 3 * tr[channel] + 11 * l[channel] - 11 * r[channel] + 3 * bl[channel] - 3 * br[channel];
			if (vertical < 0)
			{
				vertical = -vertical;
			}
			if (horizontal < 0)
			{
				horizontal = -horizontal;
			}
			uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
			// The clamp keeps the sum a valid index into SqrtByteTable, which needs 65536 entries.
			if (magnitude > 65535u)
			{
				magnitude = 65535u;
			}
			resultBytes[channel] = ImageLookupTables.SqrtByteTable[(int)magnitude];
		}
		return result;
	}
}
