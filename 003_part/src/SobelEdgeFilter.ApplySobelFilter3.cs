internal sealed partial class SobelEdgeFilter
{
	/// <summary>
	/// Computes an edge response for each pixel of a width-by-height image of packed 32-bit pixels,
	/// writing it at the same index in destination; neighbor indices are clamped to the image, so
	/// border pixels stand in for missing neighbors.
	/// </summary>
	private unsafe static void ApplySobelFilter3(int width, int height, uint* source, uint* destination)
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
		// Interior pixels, with real neighbors on every side, exist only when both dimensions are
		// at least 3.
		if (width >= 3 && height >= 3)
		{
			for (int y = 1; y < height - 1; y++)
			{
				for (int x = 1; x < width - 1; x++)
				{
					destination[y * width + x] = FilterPixel(source, width, y - 1, y, y + 1, x - 1, x, x + 1);
				}
			}
		}
		if (height >= 3)
		{
			if (width >= 2)
			{
				for (int y = 1; y < height - 1; y++)
				{
					// Column 0 is passed as both left and center, so the left neighbor is the
					// pixel itself.
					destination[y * width] = FilterPixel(source, width, y - 1, y, y + 1, 0, 0, 1);
				}
				for (int y = 1; y < height - 1; y++)
				{
					destination[y * width + width - 1] = FilterPixel(source, width, y - 1, y, y + 1, width - 2, width - 1, width - 1);
				}
			}
			else
			{
				// With one column, left, center and right are all column 0, so the horizontal sum
				// cancels to zero.
				for (int y = 1; y < height - 1; y++)
				{
					destination[y * width] = FilterPixel(source, width, y - 1, y, y + 1, 0, 0, 0);
				}
			}
		}
		if (width >= 3)
		{
			if (height >= 2)
			{
				for (int x = 1; x < width - 1; x++)
				{
					destination[x] = FilterPixel(source, width, 0, 0, 1, x - 1, x, x + 1);
				}
				for (int x = 1; x < width - 1; x++)
				{
					destination[(height - 1) * width + x] = FilterPixel(source, width, height - 2, height - 1, height - 1, x - 1, x, x + 1);
				}
			}
			else
			{
				for (int x = 1; x < width - 1; x++)
				{
					destination[x] = FilterPixel(source, width, 0, 0, 0, x - 1, x, x + 1);
				}
			}
		}
		// Corners clamp in both directions; returning skips the one-row and one-column cases,
		// whose middle pixels the loops above already filled.
		if (width >= 2 && height >= 2)
		{
			destination[0] = FilterPixel(source, width, 0, 0, 1, 0, 0, 1);
			destination[width - 1] = FilterPixel(source, width, 0, 0, 1, width - 2, width - 1, width - 1);
			destination[(height - 1) * width] = FilterPixel(source, width, height - 2, height - 1, height - 1, 0, 0, 1);
			destination[height * width - 1] = FilterPixel(source, width, height - 2, height - 1, height - 1, width - 2, width - 1, width - 1);
			return;
		}
		// All eight neighbors are the same pixel here, so both sums are zero.
		if (width == 1 && height == 1)
		{
			destination[0] = FilterPixel(source, width, 0, 0, 0, 0, 0, 0);
			return;
		}
		if (width == 1)
		{
			destination[0] = FilterPixel(source, width, 0, 0, 1, 0, 0, 0);
			destination[height - 1] = FilterPixel(source, width, height - 2, height - 1, height - 1, 0, 0, 0);
			return;
		}
		// Only height 1 with width of at least 2 reaches here, leaving the two ends of the row.
		destination[0] = FilterPixel(source, width, 0, 0, 0, 0, 0, 1);
		destination[width - 1] = FilterPixel(source, width, 0, 0, 0, width - 2, width - 1, width - 1);
	}

	private unsafe static uint FilterPixel(uint* source, int width, int top, int middle, int bottom, int left, int center, int right)
	{
		// Each uint is read as four bytes, so channels follow the pixel's in-memory byte order.
		byte* topLeft = (byte*)(source + top * width + left);
		byte* topCenter = (byte*)(source + top * width + center);
		byte* topRight = (byte*)(source + top * width + right);
		byte* middleLeft = (byte*)(source + middle * width + left);
		byte* middleRight = (byte*)(source + middle * width + right);
		byte* bottomLeft = (byte*)(source + bottom * width + left);
		byte* bottomCenter = (byte*)(source + bottom * width + center);
		byte* bottomRight = (byte*)(source + bottom * width + right);
		uint result = 0u;
		byte* resultBytes = (byte*)(&result);
		for (int channel = 0; channel < 4; channel++)
		{
			// Bottom row minus top row with weights 3, 17, 3; a top row of 0 and a bottom row of
			// 255 gives 23 × 255 = 5865, the largest absolute value, which bounds the SquareTable
			// index.
			int vertical = -3 * topLeft[channel] - 17 * topCenter[channel] - 3 * topRight[channel] + 3 * bottomLeft[channel] + 17 * bottomCenter[channel] + 3 * bottomRight[channel];
			int horizontal = 3 * topLeft[channel] - 3 * topRight[channel] + 17 * middleLeft[channel] - 17 * middleRight[channel] + 3 * bottomLeft[channel] - 3 * bottomRight[channel];
			if (vertical < 0)
			{
				vertical = -vertical;
			}
			if (horizontal < 0)
			{
				horizontal = -horizontal;
			}
			uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
			// Clamping keeps the SqrtByteTable index within 0 to 65535.
			if (magnitude > 65535u)
			{
				magnitude = 65535u;
			}
			resultBytes[channel] = ImageLookupTables.SqrtByteTable[magnitude];
		}
		return result;
	}
}
