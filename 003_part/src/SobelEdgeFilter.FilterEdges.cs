internal sealed unsafe partial class SobelEdgeFilter
{
	/// <summary>
	/// Fills destination with one filtered pixel per source pixel, both read as width*height packed
	/// 32-bit pixels in row order. The work runs in passes: interior, left and right columns, top
	/// and bottom rows, then corners. Each pass aims the nine neighbour pointers so that a
	/// neighbour outside the image is replaced by the nearest edge pixel. Destination is written
	/// while source is still being read, so the two buffers must not overlap, or later windows
	/// would read already filtered values.
	/// </summary>
	private unsafe static void FilterEdges(int width, int height, uint* source, uint* destination)
	{
		uint* output;
		byte* topLeft;
		byte* top;
		byte* topRight;
		byte* left;
		byte* center;
		byte* right;
		byte* bottomLeft;
		byte* bottom;
		byte* bottomRight;
		// Each dimension must be at least 1 and both buffers non-null; otherwise the method throws
		// before any write.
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
		// The interior pass runs only when a full 3x3 window fits.
		if (width >= 3 && height >= 3)
		{
			// Output starts at row 1, column 1. The source pointers are byte pointers, so one
			// pixel is 4 bytes and one row is width << 2 bytes.
			output = destination + width + 1;
			topLeft = (byte*)source;
			left = topLeft + (width << 2);
			bottomLeft = left + (width << 2);
			top = topLeft + 4;
			center = left + 4;
			bottom = bottomLeft + 4;
			topRight = top + 4;
			right = center + 4;
			bottomRight = bottom + 4;
			for (int row = 0; row < height - 2; row++)
			{
				for (int column = 0; column < width - 2; column++)
				{
					*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
					output++;
					left += 4;
					topLeft += 4;
					bottomLeft += 4;
					center += 4;
					top += 4;
					bottom += 4;
					right += 4;
					topRight += 4;
					bottomRight += 4;
				}
				// The inner loop stops on the last column, and skipping 2 pixels (8 bytes) jumps
				// past it and past the next row's first column. Example with width 5: output
				// covers indices 6 to 8 over three pixels and ends at 9, then +2 lands on 11,
				// which is row 2, column 1.
				output += 2;
				topLeft += 8;
				left += 8;
				bottomLeft += 8;
				top += 8;
				center += 8;
				bottom += 8;
				topRight += 8;
				right += 8;
				bottomRight += 8;
			}
		}
		if (height >= 3)
		{
			// Covers the left and right columns for rows 1 through height-2; no earlier pass
			// writes these cells.
			if (width >= 2)
			{
				output = destination + width;
				topLeft = (byte*)source;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				// The left-hand neighbours are pinned to the column itself, so the edge pixel
				// stands in for the missing column.
				top = topLeft;
				center = left;
				bottom = bottomLeft;
				topRight = top + 4;
				right = center + 4;
				bottomRight = bottom + 4;
				for (int row = 0; row < height - 2; row++)
				{
					*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
					output += width;
					topLeft += width << 2;
					left += width << 2;
					bottomLeft += width << 2;
					// After each step down one row, the left-hand neighbours are re-pinned so the
					// clamp still holds.
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top + 4;
					right = center + 4;
					bottomRight = bottom + 4;
				}
				// The right column starts at row 1, last column (index 2*width-1), and its
				// right-hand neighbours are pinned to the column.
				output = destination + (width << 1) - 1;
				topRight = (byte*)(source + width) - 4;
				right = topRight + (width << 2);
				bottomRight = right + (width << 2);
				top = topRight;
				center = right;
				bottom = bottomRight;
				topLeft = top - 4;
				left = center - 4;
				bottomLeft = bottom - 4;
				for (int row = 0; row < height - 2; row++)
				{
					*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
					output += width;
					topRight += width << 2;
					right += width << 2;
					bottomRight += width << 2;
					top = topRight;
					center = right;
					bottom = bottomRight;
					topLeft = top - 4;
					left = center - 4;
					bottomLeft = bottom - 4;
				}
			}
			else
			{
				// With a single column, consecutive rows are 4 bytes apart, so each step of 4
				// moves down one row, and the left and right neighbours all equal the column
				// pixel.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft + 4;
				bottomLeft = left + 4;
				top = topLeft;
				center = left;
				bottom = bottomLeft;
				topRight = top;
				right = center;
				bottomRight = bottom;
				for (int row = 0; row < height - 2; row++)
				{
					*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
					output++;
					topLeft += 4;
					left += 4;
					bottomLeft += 4;
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top;
					right = center;
					bottomRight = bottom;
				}
			}
		}
		if (width >= 3)
		{
			if (height >= 2)
			{
				// Top row, columns 1 through width-2: the missing row above is replaced by row 0
				// itself.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left + (width << 2);
				top = topLeft + 4;
				center = top;
				bottom = bottomLeft + 4;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				for (int column = 0; column < width - 2; column++)
				{
					*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
					output++;
					topLeft += 4;
					left = topLeft;
					bottomLeft += 4;
					top = topLeft + 4;
					center = top;
					bottom = bottomLeft + 4;
					topRight = top + 4;
					right = topRight;
					bottomRight = bottom + 4;
				}
				// The bottom row starts at the last row, column 1. topLeft points into the
				// second-last row, and the missing row below is replaced by the last row.
				output = destination + width * height - width + 1;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft + 4;
				center = left + 4;
				bottom = center;
				topRight = top + 4;
				right = center + 4;
				bottomRight = right;
				for (int column = 0; column < width - 2; column++)
				{
					*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
					output++;
					topLeft += 4;
					left += 4;
					bottomLeft = left;
					top = topLeft + 4;
					center = left + 4;
					bottom = center;
					topRight = top + 4;
					right = center + 4;
					bottomRight = right;
				}
			}
			else
			{
				// With a single row, the rows above and below both collapse onto it, so only
				// horizontal differences remain.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft + 4;
				center = top;
				bottom = center;
				topRight = top + 4;
				right = topRight;
				bottomRight = right;
				for (int column = 0; column < width - 2; column++)
				{
					*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
					output++;
					topLeft += 4;
					left = topLeft;
					bottomLeft = left;
					top = topLeft + 4;
					center = top;
					bottom = center;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
				}
			}
		}
		// With at least 2x2 pixels, this fills the four corners, each clamped on both axes, and
		// returns; none of the earlier passes writes these four cells.
		if (width >= 2 && height >= 2)
		{
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = left + (width << 2);
			top = topLeft;
			center = top;
			bottom = bottomLeft;
			topRight = top + 4;
			right = topRight;
			bottomRight = bottom + 4;
			*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			output = destination + width - 1;
			topRight = (byte*)(source + width) - 4;
			right = topRight;
			bottomRight = right + (width << 2);
			top = topRight;
			center = top;
			bottom = bottomRight;
			topLeft = top - 4;
			left = topLeft;
			bottomLeft = bottom - 4;
			*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			output = destination + width * height - width;
			topLeft = (byte*)(source + width * height - (width << 1));
			left = topLeft + (width << 2);
			bottomLeft = left;
			top = topLeft;
			center = left;
			bottom = center;
			topRight = top + 4;
			right = center + 4;
			bottomRight = right;
			*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			output = destination + width * height - 1;
			topRight = (byte*)(source + width * height - width) - 4;
			right = topRight + (width << 2);
			bottomRight = right;
			top = topRight;
			center = right;
			bottom = center;
			topLeft = top - 4;
			left = center - 4;
			bottomLeft = left;
			*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			return;
		}
		// The remaining cases are degenerate: 1x1, a single column of height 2 or more, or a
		// single row of width 2 or more. Each fills only the end pixels that the earlier passes
		// skip.
		if (width == 1 && height == 1)
		{
			// All nine pointers sit on the one pixel, so every difference is zero.
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = left;
			top = topLeft;
			center = top;
			bottom = center;
			topRight = top;
			right = topRight;
			bottomRight = right;
			*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			return;
		}
		if (width == 1)
		{
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = left + 4;
			top = topLeft;
			center = top;
			bottom = bottomLeft;
			topRight = top;
			right = topRight;
			bottomRight = bottom;
			*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			// With width 1 this is the last pixel, and topLeft is the pixel above it.
			output = destination + width * height - width;
			topLeft = (byte*)(source + width * height - (width << 1));
			left = topLeft + 4;
			bottomLeft = left;
			top = topLeft;
			center = left;
			bottom = center;
			topRight = top;
			right = center;
			bottomRight = right;
			*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
			return;
		}
		// Here height is 1 and width is at least 2, so only the first and last pixels of the row
		// are left to fill.
		output = destination;
		topLeft = (byte*)source;
		left = topLeft;
		bottomLeft = left;
		top = topLeft;
		center = top;
		bottom = center;
		topRight = top + 4;
		right = topRight;
		bottomRight = right;
		*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
		output = destination + width - 1;
		topRight = (byte*)(source + width) - 4;
		right = topRight;
		bottomRight = right;
		top = topRight;
		center = top;
		bottom = center;
		topLeft = top - 4;
		left = topLeft;
		bottomLeft = left;
		*output = ComputeEdgePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
	}

	/// <summary>
	/// Treats each of the four bytes of a pixel as an independent channel and writes each result
	/// byte at the same offset, so the output keeps the input's byte layout. For each channel it
	/// forms two gradient pairs with weights 1,3,1: one along the axes and one rotated 45 degrees.
	/// It keeps the larger of the two magnitudes. Example: top row 0, middle row 5, bottom row 10
	/// gives a vertical sum of 10+30+10-0 = 50 and a horizontal sum of 0.
	/// </summary>
	private unsafe static uint ComputeEdgePixel(byte* topLeft, byte* top, byte* topRight, byte* left, byte* center, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight)
	{
		uint result = 0u;
		byte* channels = (byte*)(&result);
		for (int channel = 0; channel < 4; channel++)
		{
			int tl = topLeft[channel];
			int t = top[channel];
			int tr = topRight[channel];
			int l = left[channel];
			int r = right[channel];
			int bl = bottomLeft[channel];
			int b = bottom[channel];
			int br = bottomRight[channel];
			byte straight = GradientMagnitude5(-tl - ((t << 1) + t) - tr + bl + ((b << 1) + b) + br, tl - tr + ((l << 1) + l) - ((r << 1) + r) + bl - br);
			byte diagonal = GradientMagnitude5(-((tl << 1) + tl) - t - l + r + b + ((br << 1) + br), -t - ((tr << 1) + tr) + l - r + ((bl << 1) + bl) + b);
			// This is a branchless max. Both values are bytes, so the difference lies in
			// -255..255, and the shift gives -1 only when diagonal is larger; the mask then
			// selects diagonal, and otherwise straight.
			int mask = straight - diagonal >> 31;
			channels[channel] = (byte)(~mask & straight | mask & diagonal);
		}
		return result;
	}

	/// <summary>
	/// Each input lies within -1275..1275 (weights 1+3+1 on 255 per side), so after taking absolute
	/// values the square lookups are indexed 0..1275.
	/// </summary>
	private static byte GradientMagnitude5(int gradientX, int gradientY)
	{
		// This is a branchless absolute value: sign is -1 for negatives and 0 otherwise, which
		// selects -x or x; for example, -300 gives 300.
		int sign = gradientX >> 31;
		gradientX = sign & -gradientX | ~sign & gradientX;
		sign = gradientY >> 31;
		gradientY = sign & -gradientY | ~sign & gradientY;
		uint sum = ImageLookupTables.SquareTable[gradientX] + ImageLookupTables.SquareTable[gradientY];
		// Clamps the sum to at most 65535 before the second lookup. Below 65535 the shift gives -1
		// and the sum is kept; otherwise 65535 is used, so 70000 becomes 65535 and the index stays
		// within 0..65535.
		sign = (int)sum - 65535 >> 31;
		sum = (uint)(~sign & 65535) | (uint)sign & sum;
		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
