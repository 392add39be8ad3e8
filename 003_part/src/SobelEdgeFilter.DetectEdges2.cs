internal sealed partial class SobelEdgeFilter
{
	/// <summary>
	/// Computes a gradient for every pixel of a width-by-height row-major buffer into destination.
	/// Neighbours that fall outside the image are replaced by the nearest edge pixel, by passing
	/// the same pointer again. Each of the separately handled regions (interior, side columns, top
	/// and bottom rows, corners) covers a distinct part of the image, so every destination pixel is
	/// written exactly once.
	/// </summary>
	private unsafe static void DetectEdges2(int width, int height, uint* source, uint* destination)
	{
		uint* output = null;
		uint* above = null;
		uint* row = null;
		uint* below = null;
		if (width < 1)
			throw new InvalidArgumentException();
		if (height < 1)
			throw new InvalidArgumentException();


		if (null == source)
			throw new InvalidArgumentException();


		if (null == destination)
			throw new InvalidArgumentException();


		// The interior starts at (1,1). Each pointer steps one pixel per column. At the end of a
		// row, adding 2 skips this row's last column and the next row's first column, both of
		// which are written later.
		if (width >= 3 && height >= 3)
		{
			output = destination + width + 1;
			above = source;
			row = above + width;
			below = row + width;
			for (int y = 0; y < height - 2; y++)
			{
				for (int x = 0; x < width - 2; x++)
				{
					*output = ComputePixel(above, above + 1, above + 2, row, row + 2, below, below + 1, below + 2);
					output++;
					above++;
					row++;
					below++;
				}
				output += 2;
				above += 2;
				row += 2;
				below += 2;
			}
		}
		// These are the left and right columns for rows 1 through height-2. A missing left or
		// right neighbour reuses the centre column's pointer.
		if (height >= 3)
		{
			if (width >= 2)
			{
				output = destination + width;
				above = source;
				row = above + width;
				below = row + width;
				for (int y = 0; y < height - 2; y++)
				{
					*output = ComputePixel(above, above, above + 1, row, row + 1, below, below, below + 1);
					output += width;
					above += width;
					row += width;
					below += width;
				}
				// This is index 2*width-1, the last pixel of row 1. The above pointer starts at
				// the end of row 0.
				output = destination + (width << 1) - 1;
				above = source + width - 1;
				row = above + width;
				below = row + width;
				for (int y = 0; y < height - 2; y++)
				{
					*output = ComputePixel(above - 1, above, above, row - 1, row, below - 1, below, below);
					output += width;
					above += width;
					row += width;
					below += width;
				}
			}
			else
			{
				// With width 1, rows are one element apart, so each pointer steps by one and all
				// three pointers in a row share the same pixel.
				output = destination + 1;
				above = source;
				row = above + 1;
				below = row + 1;
				for (int y = 0; y < height - 2; y++)
				{
					*output = ComputePixel(above, above, above, row, row, below, below, below);
					output++;
					above++;
					row++;
					below++;
				}
			}
		}
		if (width >= 3)
		{
			if (height >= 2)
			{
				// This handles the top row, columns 1 through width-2. The missing row above is
				// replaced by the row itself.
				output = destination + 1;
				row = source;
				below = row + width;
				for (int x = 0; x < width - 2; x++)
				{
					*output = ComputePixel(row, row + 1, row + 2, row, row + 2, below, below + 1, below + 2);
					output++;
					row++;
					below++;
				}
				// The bottom row starts at index width*height-width. The row above it starts at
				// width*height-2*width, so with height 2 it is row 0.
				output = destination + width * height - width + 1;
				above = source + width * height - (width << 1);
				row = above + width;
				for (int x = 0; x < width - 2; x++)
				{
					*output = ComputePixel(above, above + 1, above + 2, row, row + 2, row, row + 1, row + 2);
					output++;
					above++;
					row++;
				}
			}
			else
			{
				// With a single row, all three neighbour rows are that same row, so the vertical
				// sum cancels to zero.
				output = destination + 1;
				row = source;
				for (int x = 0; x < width - 2; x++)
				{
					*output = ComputePixel(row, row + 1, row + 2, row, row + 2, row, row + 1, row + 2);
					output++;
					row++;
				}
			}
		}
		// These are the four corners. Each method ends after its own corner or end cases.
		if (width >= 2 && height >= 2)
		{
			output = destination;
			row = source;
			below = row + width;
			*output = ComputePixel(row, row, row + 1, row, row + 1, below, below, below + 1);
			output = destination + width - 1;
			row = source + width - 1;
			below = row + width;
			*output = ComputePixel(row - 1, row, row, row - 1, row, below - 1, below, below);
			output = destination + width * height - width;
			above = source + width * height - (width << 1);
			row = above + width;
			*output = ComputePixel(above, above, above + 1, row, row + 1, row, row, row + 1);
			output = destination + width * height - 1;
			above = source + width * height - width - 1;
			row = above + width;
			*output = ComputePixel(above - 1, above, above, row - 1, row, row - 1, row, row);
			return;
		}
		// All eight neighbours are the same pixel, so both sums below are zero.
		if (width == 1 && height == 1)
		{
			output = destination;
			row = source;
			*output = ComputePixel(row, row, row, row, row, row, row, row);
			return;
		}
		// With width 1 and height at least 2, only the top and bottom pixels remain. The middle
		// pixels were filled by the branch that starts with output = destination + 1.
		if (width == 1)
		{
			output = destination;
			row = source;
			below = row + 1;
			*output = ComputePixel(row, row, row, row, row, below, below, below);
			output = destination + width * height - width;
			above = source + width * height - (width << 1);
			row = above + 1;
			*output = ComputePixel(above, above, above, row, row, row, row, row);
			return;
		}
		// This leaves height 1 and width at least 2. Only the two end pixels of the single row
		// remain.
		output = destination;
		row = source;
		*output = ComputePixel(row, row, row + 1, row, row + 1, row, row, row + 1);
		output = destination + width - 1;
		row = source + width - 1;
		*output = ComputePixel(row - 1, row, row, row - 1, row, row - 1, row, row);
	}

	private unsafe static uint ComputePixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
	{
		uint result = 0u;
		byte* resultBytes = (byte*)(&result);
		byte* g = (byte*)topLeft;
		byte* d = (byte*)top;
		byte* j = (byte*)topRight;
		byte* f = (byte*)left;
		byte* i = (byte*)right;
		byte* h = (byte*)bottomLeft;
		byte* e = (byte*)bottom;
		byte* k = (byte*)bottomRight;
		// Each of the four bytes of a pixel is treated as a separate channel, and its result goes
		// to the same byte position of the output.
		for (int channel = 0; channel < 4; channel++)
		{
			// The vertical and horizontal sums use weights 3 and 16, built from shifts. Each sum's
			// absolute value is at most 22*255, which is 5610, and that bounds the SquareTable
			// index.
			int vertical = -((g[channel] << 1) + g[channel]) - (d[channel] << 4) - ((j[channel] << 1) + j[channel]) + ((h[channel] << 1) + h[channel]) + (e[channel] << 4) + ((k[channel] << 1) + k[channel]);
			int horizontal = (g[channel] << 1) + g[channel] - ((j[channel] << 1) + j[channel]) + (f[channel] << 4) - (i[channel] << 4) + ((h[channel] << 1) + h[channel]) - ((k[channel] << 1) + k[channel]);
			// This is a branchless absolute value. For -7, sign is -1, so the expression picks
			// -(-7), which is 7.
			int sign = vertical >> 31;
			vertical = (sign & -vertical) | (~sign & vertical);
			sign = horizontal >> 31;
			horizontal = (sign & -horizontal) | (~sign & horizontal);
			uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
			// sign is -1 only while magnitude is below 65535. Otherwise magnitude is clamped to
			// 65535, which keeps the SqrtByteTable index in range.
			sign = (int)magnitude - 65535 >> 31;
			magnitude = (uint)(~sign & 65535) | ((uint)sign & magnitude);
			byte value = ImageLookupTables.SqrtByteTable[(int)magnitude];
			resultBytes[channel] = value;
		}
		return result;
	}
}
