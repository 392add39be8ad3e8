internal sealed partial class EdgeFilter2
{
	private static unsafe void FilterImage(int width, int height, uint* source, uint* destination)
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

		// Combines two directional responses into one byte. Signs are dropped so the table indexes
		// are non-negative, and the summed SquareTable entries are capped at 65535 before
		// SqrtByteTable is indexed. With the 3-25-3 weights, each response lies within ±31*255 =
		// ±7905.
		byte Magnitude(int first, int second)
		{
			if (first < 0)
			{
				first = -first;
			}
			if (second < 0)
			{
				second = -second;
			}
			uint sum = (uint)(ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second]);
			if (sum > 65535u)
			{
				sum = 65535u;
			}
			return ImageLookupTables.SqrtByteTable[(int)sum];
		}

		// Reads the eight neighbours of the pixel at (center, middle) from 4-byte pixels stored
		// row by row with the given stride. Callers pass clamped column and row indices, so at the
		// edges existing pixels are reused instead of reading outside the image.
		uint FilterPixel(byte* pixels, int stride, int left, int center, int right, int top, int middle, int bottom)
		{
			byte* topLeft = pixels + (top * stride + left) * 4;
			byte* topCenter = pixels + (top * stride + center) * 4;
			byte* topRight = pixels + (top * stride + right) * 4;
			byte* middleLeft = pixels + (middle * stride + left) * 4;
			byte* middleRight = pixels + (middle * stride + right) * 4;
			byte* bottomLeft = pixels + (bottom * stride + left) * 4;
			byte* bottomCenter = pixels + (bottom * stride + center) * 4;
			byte* bottomRight = pixels + (bottom * stride + right) * 4;
			uint result = 0u;
			byte* channels = (byte*)&result;
			// Each of the four bytes is filtered on its own and written to the same byte offset of
			// result.
			for (int c = 0; c < 4; c++)
			{
				int vertical = -3 * topLeft[c] - 25 * topCenter[c] - 3 * topRight[c] + 3 * bottomLeft[c] + 25 * bottomCenter[c] + 3 * bottomRight[c];
				int horizontal = 3 * topLeft[c] - 3 * topRight[c] + 25 * middleLeft[c] - 25 * middleRight[c] + 3 * bottomLeft[c] - 3 * bottomRight[c];
				byte straight = Magnitude(vertical, horizontal);
				int falling = -25 * topLeft[c] - 3 * topCenter[c] - 3 * middleLeft[c] + 3 * middleRight[c] + 3 * bottomCenter[c] + 25 * bottomRight[c];
				int rising = -3 * topCenter[c] - 25 * topRight[c] + 3 * middleLeft[c] - 3 * middleRight[c] + 25 * bottomLeft[c] + 3 * bottomCenter[c];
				byte diagonal = Magnitude(falling, rising);
				// Keeps the stronger of the axis-aligned and diagonal responses.
				channels[c] = straight < diagonal ? diagonal : straight;
			}
			return result;
		}

		// The interior is filled first. Separate passes then fill the borders, clamping
		// out-of-range neighbours to the nearest row or column.
		byte* src = (byte*)source;
		if (width >= 3 && height >= 3)
		{
			for (int y = 1; y < height - 1; y++)
			{
				for (int x = 1; x < width - 1; x++)
				{
					destination[y * width + x] = FilterPixel(src, width, x - 1, x, x + 1, y - 1, y, y + 1);
				}
			}
		}
		if (height >= 3)
		{
			if (width >= 2)
			{
				for (int y = 1; y < height - 1; y++)
				{
					// Left column: the missing left neighbour is replaced by the pixel itself
					// (left = center = 0).
					destination[y * width] = FilterPixel(src, width, 0, 0, 1, y - 1, y, y + 1);
				}
				for (int y = 1; y < height - 1; y++)
				{
					destination[y * width + width - 1] = FilterPixel(src, width, width - 2, width - 1, width - 1, y - 1, y, y + 1);
				}
			}
			else
			{
				for (int y = 1; y < height - 1; y++)
				{
					// Single-column image: all three columns collapse to 0, so the horizontal
					// differences cancel and only rows contribute.
					destination[y] = FilterPixel(src, width, 0, 0, 0, y - 1, y, y + 1);
				}
			}
		}
		if (width >= 3)
		{
			if (height >= 2)
			{
				for (int x = 1; x < width - 1; x++)
				{
					// Top row: the missing upper row is replaced by row 0 itself (top = middle =
					// 0).
					destination[x] = FilterPixel(src, width, x - 1, x, x + 1, 0, 0, 1);
				}
				for (int x = 1; x < width - 1; x++)
				{
					destination[(height - 1) * width + x] = FilterPixel(src, width, x - 1, x, x + 1, height - 2, height - 1, height - 1);
				}
			}
			else
			{
				for (int x = 1; x < width - 1; x++)
				{
					destination[x] = FilterPixel(src, width, x - 1, x, x + 1, 0, 0, 0);
				}
			}
		}
		// Corners are written last. The strip loops above start at 1 and stop before the last
		// index, so they never write corners.
		if (width >= 2 && height >= 2)
		{
			destination[0] = FilterPixel(src, width, 0, 0, 1, 0, 0, 1);
			destination[width - 1] = FilterPixel(src, width, width - 2, width - 1, width - 1, 0, 0, 1);
			destination[width * height - width] = FilterPixel(src, width, 0, 0, 1, height - 2, height - 1, height - 1);
			destination[width * height - 1] = FilterPixel(src, width, width - 2, width - 1, width - 1, height - 2, height - 1, height - 1);
		}
		else if (width == 1 && height == 1)
		{
			// Every neighbour is the pixel itself, so each weighted sum cancels to zero, for
			// example vertical = -3a-25a-3a+3a+25a+3a = 0.
			destination[0] = FilterPixel(src, width, 0, 0, 0, 0, 0, 0);
		}
		else if (width == 1)
		{
			destination[0] = FilterPixel(src, width, 0, 0, 0, 0, 0, 1);
			destination[height - 1] = FilterPixel(src, width, 0, 0, 0, height - 2, height - 1, height - 1);
		}
		else
		{
			destination[0] = FilterPixel(src, width, 0, 0, 1, 0, 0, 0);
			destination[width - 1] = FilterPixel(src, width, width - 2, width - 1, width - 1, 0, 0, 0);
		}
	}
}
