internal sealed unsafe partial class SobelEdgeFilter
{
	/// <summary>
	/// Fills every destination pixel of a width-by-height image of four-byte pixels, treating
	/// pixels past the border as copies of the nearest edge pixel, so source and destination must
	/// each hold width*height values. Interior, edge strips and corners are separate passes, each
	/// passing clamped rows and column indices to FilterPixel.
	/// </summary>
	private static unsafe void ApplySobel11(int width, int height, uint* source, uint* destination)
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
		// Interior pass: output (x+1, y+1) reads source rows y to y+2; for width 4 and height 3
		// this writes indices 5 and 6.
		if (width >= 3 && height >= 3)
		{
			for (int y = 0; y < height - 2; y++)
			{
				uint* above = source + y * width;
				uint* row = above + width;
				uint* below = row + width;
				uint* output = destination + (y + 1) * width + 1;
				for (int x = 0; x < width - 2; x++)
				{
					output[x] = FilterPixel(above, row, below, x, x + 1, x + 2);
				}
			}
		}
		// Left and right columns for rows 1 to height-2, where the missing outer column repeats
		// the edge column index; a one-pixel-wide image repeats column 0 on both sides.
		if (height >= 3)
		{
			if (width >= 2)
			{
				for (int y = 0; y < height - 2; y++)
				{
					uint* above = source + y * width;
					uint* row = above + width;
					uint* below = row + width;
					destination[(y + 1) * width] = FilterPixel(above, row, below, 0, 0, 1);
				}
				for (int y = 0; y < height - 2; y++)
				{
					uint* above = source + y * width;
					uint* row = above + width;
					uint* below = row + width;
					destination[(y + 1) * width + width - 1] = FilterPixel(above, row, below, width - 2, width - 1, width - 1);
				}
			}
			else
			{
				for (int y = 0; y < height - 2; y++)
				{
					uint* above = source + y * width;
					uint* row = above + width;
					uint* below = row + width;
					destination[(y + 1) * width] = FilterPixel(above, row, below, 0, 0, 0);
				}
			}
		}
		// Top and bottom rows without corners, where the row above the top or below the bottom
		// repeats the edge row; a single-row image uses its one row three times.
		if (width >= 3)
		{
			if (height >= 2)
			{
				for (int x = 0; x < width - 2; x++)
				{
					destination[x + 1] = FilterPixel(source, source, source + width, x, x + 1, x + 2);
				}
				uint* lastRow = source + (width * height - width);
				uint* lastOutputRow = destination + (width * height - width);
				for (int x = 0; x < width - 2; x++)
				{
					lastOutputRow[x + 1] = FilterPixel(lastRow - width, lastRow, lastRow, x, x + 1, x + 2);
				}
			}
			else
			{
				for (int x = 0; x < width - 2; x++)
				{
					destination[x + 1] = FilterPixel(source, source, source, x, x + 1, x + 2);
				}
			}
		}
		// Corners; for width 4 and height 3 these are indices 0, 3, 8 and 11, which with indices
		// 4, 7, 1, 2, 9 and 10 from the passes above covers all 12 pixels. Returning keeps the
		// small-image cases below from running.
		if (width >= 2 && height >= 2)
		{
			uint* lastRow = source + (width * height - width);
			uint* lastOutputRow = destination + (width * height - width);
			destination[0] = FilterPixel(source, source, source + width, 0, 0, 1);
			destination[width - 1] = FilterPixel(source, source, source + width, width - 2, width - 1, width - 1);
			lastOutputRow[0] = FilterPixel(lastRow - width, lastRow, lastRow, 0, 0, 1);
			lastOutputRow[width - 1] = FilterPixel(lastRow - width, lastRow, lastRow, width - 2, width - 1, width - 1);
			return;
		}
		if (width == 1 && height == 1)
		{
			destination[0] = FilterPixel(source, source, source, 0, 0, 0);
			return;
		}
		// Single column of height at least 2: the middle rows were done above, so only the two
		// ends remain; with width 1, source + height - 2 is the second-to-last pixel.
		if (width == 1)
		{
			destination[0] = FilterPixel(source, source, source + 1, 0, 0, 0);
			destination[height - 1] = FilterPixel(source + height - 2, source + height - 1, source + height - 1, 0, 0, 0);
			return;
		}
		// Single row of width at least 2: the middle was done above, so only the two end pixels
		// remain.
		destination[0] = FilterPixel(source, source, source, 0, 0, 1);
		destination[width - 1] = FilterPixel(source, source, source, width - 2, width - 1, width - 1);
	}

	/// <summary>
	/// Each of the four bytes of a pixel is filtered as its own channel and written back to the
	/// same byte position of the result, so channel order follows the source layout; the centre
	/// pixel itself is never read.
	/// </summary>
	private static unsafe uint FilterPixel(uint* above, uint* row, uint* below, int left, int center, int right)
	{
		byte* topLeft = (byte*)(above + left);
		byte* top = (byte*)(above + center);
		byte* topRight = (byte*)(above + right);
		byte* middleLeft = (byte*)(row + left);
		byte* middleRight = (byte*)(row + right);
		byte* bottomLeft = (byte*)(below + left);
		byte* bottom = (byte*)(below + center);
		byte* bottomRight = (byte*)(below + right);
		uint result = 0u;
		byte* channels = (byte*)&result;
		for (int c = 0; c < 4; c++)
		{
			// Straight responses weight the near corners 3 and the middle neighbour 17; the
			// diagonal pair below applies the same weights rotated by 45 degrees.
			int vertical = -(topLeft[c] * 3) - top[c] * 17 - topRight[c] * 3 + bottomLeft[c] * 3 + bottom[c] * 17 + bottomRight[c] * 3;
			int horizontal = topLeft[c] * 3 - topRight[c] * 3 + middleLeft[c] * 17 - middleRight[c] * 17 + bottomLeft[c] * 3 - bottomRight[c] * 3;
			byte straight = GradientMagnitude(vertical, horizontal);
			int falling = -(topLeft[c] * 17) - top[c] * 3 - middleLeft[c] * 3 + middleRight[c] * 3 + bottom[c] * 3 + bottomRight[c] * 17;
			int rising = -(top[c] * 3) - topRight[c] * 17 + middleLeft[c] * 3 - middleRight[c] * 3 + bottomLeft[c] * 17 + bottom[c] * 3;
			byte diagonal = GradientMagnitude(falling, rising);
			// Keeps the stronger of the straight and diagonal magnitudes for this channel.
			channels[c] = diagonal > straight ? diagonal : straight;
		}
		return result;
	}

	private static byte GradientMagnitude(int first, int second)
	{
		if (first < 0)
		{
			first = -first;
		}
		if (second < 0)
		{
			second = -second;
		}
		// After taking absolute values each input is at most 23*255 = 5865, which bounds the table
		// index; capping the sum at 65535 bounds the index into SqrtByteTable.
		uint sum = ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second];
		if (sum > 65535u)
		{
			sum = 65535u;
		}
		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
