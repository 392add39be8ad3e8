internal sealed partial class EdgeDetector
{
	/// <summary>
	/// Fills destination with an edge-strength image of source, both width*height packed 32-bit
	/// pixels laid out row by row, using only the fourth byte of each pixel. Every output pixel is
	/// written once: interior first, then edges, then corners or the ends of a one-pixel-wide
	/// image. Where a neighbour would fall outside the image, the nearest in-range row or column
	/// index is passed to SobelPixel instead.
	/// </summary>
	private unsafe static void ApplySobel(int width, int height, uint* source, uint* destination)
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

		byte* src = (byte*)source;
		// Row length in bytes, at four bytes per pixel.
		int stride = width << 2;

		// Interior pixels.
		if (width >= 3 && height >= 3)
		{
			for (int y = 1; y < height - 1; y++)
			{
				for (int x = 1; x < width - 1; x++)
				{
					destination[y * width + x] = SobelPixel(src, stride, y - 1, y, y + 1, x - 1, x, x + 1);
				}
			}
		}

		// Left and right columns without the corners.
		if (height >= 3)
		{
			if (width >= 2)
			{
				for (int y = 1; y < height - 1; y++)
				{
					// No column exists left of column 0, so column 0 stands in for it and the
					// columns passed are 0, 0, 1.
					destination[y * width] = SobelPixel(src, stride, y - 1, y, y + 1, 0, 0, 1);
				}
				int lastColumn = width - 1;
				for (int y = 1; y < height - 1; y++)
				{
					destination[y * width + lastColumn] = SobelPixel(src, stride, y - 1, y, y + 1, lastColumn - 1, lastColumn, lastColumn);
				}
			}
			else
			{
				// With width 1 all three columns are 0, so left and right samples are equal and
				// the horizontal term is always zero.
				for (int y = 1; y < height - 1; y++)
				{
					destination[y] = SobelPixel(src, stride, y - 1, y, y + 1, 0, 0, 0);
				}
			}
		}

		// Top and bottom rows without the corners.
		if (width >= 3)
		{
			if (height >= 2)
			{
				for (int x = 1; x < width - 1; x++)
				{
					// The missing row above row 0 is replaced by row 0 itself, giving rows 0, 0,
					// 1.
					destination[x] = SobelPixel(src, stride, 0, 0, 1, x - 1, x, x + 1);
				}
				int lastRow = height - 1;
				for (int x = 1; x < width - 1; x++)
				{
					destination[lastRow * width + x] = SobelPixel(src, stride, lastRow - 1, lastRow, lastRow, x - 1, x, x + 1);
				}
			}
			else
			{
				for (int x = 1; x < width - 1; x++)
				{
					destination[x] = SobelPixel(src, stride, 0, 0, 0, x - 1, x, x + 1);
				}
			}
		}

		// Corners.
		if (width >= 2 && height >= 2)
		{
			int lastRow = height - 1;
			int lastColumn = width - 1;
			destination[0] = SobelPixel(src, stride, 0, 0, 1, 0, 0, 1);
			destination[lastColumn] = SobelPixel(src, stride, 0, 0, 1, lastColumn - 1, lastColumn, lastColumn);
			destination[lastRow * width] = SobelPixel(src, stride, lastRow - 1, lastRow, lastRow, 0, 0, 1);
			destination[lastRow * width + lastColumn] = SobelPixel(src, stride, lastRow - 1, lastRow, lastRow, lastColumn - 1, lastColumn, lastColumn);
			// With both sides at least 2, every pixel is now written. The branches below handle
			// single rows or columns: for width 1 and height 4, the column loop filled rows 1 and
			// 2, and the width-1 branch fills rows 0 and 3.
			return;
		}
		if (width == 1 && height == 1)
		{
			destination[0] = SobelPixel(src, stride, 0, 0, 0, 0, 0, 0);
			return;
		}
		if (width == 1)
		{
			destination[0] = SobelPixel(src, stride, 0, 0, 1, 0, 0, 0);
			destination[height - 1] = SobelPixel(src, stride, height - 2, height - 1, height - 1, 0, 0, 0);
			return;
		}
		// Only height 1 with width at least 2 gets here; the row loop already filled any middle
		// pixels.
		destination[0] = SobelPixel(src, stride, 0, 0, 0, 0, 0, 1);
		destination[width - 1] = SobelPixel(src, stride, 0, 0, 0, width - 2, width - 1, width - 1);
	}

	private unsafe static uint SobelPixel(byte* src, int stride, int topRow, int middleRow, int bottomRow, int leftColumn, int centerColumn, int rightColumn)
	{
		byte* top = src + topRow * stride;
		byte* middle = src + middleRow * stride;
		byte* bottom = src + bottomRow * stride;

		// The fourth byte of each pixel sits at column*4+3. The centre pixel is not read because
		// both kernels weigh it zero.
		int topLeft = top[(leftColumn << 2) + 3];
		int topCenter = top[(centerColumn << 2) + 3];
		int topRight = top[(rightColumn << 2) + 3];
		int middleLeft = middle[(leftColumn << 2) + 3];
		int middleRight = middle[(rightColumn << 2) + 3];
		int bottomLeft = bottom[(leftColumn << 2) + 3];
		int bottomCenter = bottom[(centerColumn << 2) + 3];
		int bottomRight = bottom[(rightColumn << 2) + 3];

		// The near row or column is weighted 3, 21, 3, so each sum lies in -6885..6885, since
		// 27*255 = 6885.
		int vertical = -(3 * topLeft) - 21 * topCenter - 3 * topRight + 3 * bottomLeft + 21 * bottomCenter + 3 * bottomRight;
		int horizontal = 3 * topLeft - 3 * topRight + 21 * middleLeft - 21 * middleRight + 3 * bottomLeft - 3 * bottomRight;

		vertical = ((vertical < 0) ? -vertical : vertical);
		horizontal = ((horizontal < 0) ? -horizontal : horizontal);
		// Squares come from a table indexed by the absolute sums, which are at most 6885.
		uint magnitude = (uint)(ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal]);
		// Caps the squared magnitude at 65535 before it indexes SqrtByteTable.
		magnitude = (((int)magnitude - 65535 < 0) ? magnitude : 65535u);

		uint pixel = 0u;
		byte* pixelBytes = (byte*)(&pixel);
		// Only the fourth byte of the result is set; the other three stay zero.
		pixelBytes[3] = ImageLookupTables.SqrtByteTable[(int)magnitude];
		return pixel;
	}
}
