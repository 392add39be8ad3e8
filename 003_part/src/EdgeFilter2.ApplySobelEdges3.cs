internal sealed partial class EdgeFilter2
{
	/// <summary>
	/// Writes an edge magnitude for every pixel of a width-by-height image of 32-bit pixels, using
	/// separate passes for the interior, the side columns, the top and bottom rows, and the
	/// corners. At a border, the missing neighbor is replaced by the border pixel itself, either
	/// through a zero offset or by two row pointers sharing one row.
	/// </summary>
	private static unsafe void ApplySobelEdges3(int width, int height, uint* source, uint* destination)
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
		// Row length in bytes: the row pointers are byte pointers, while target steps in whole
		// pixels.
		int stride = width * 4;
		uint* target;
		byte* top;
		byte* middle;
		byte* bottom;
		if (width >= 3 && height >= 3)
		{
			// Starts at row 1, column 1, with top at row 0, column 1, so middle is the center of
			// each 3x3 neighborhood.
			target = destination + width + 1;
			top = (byte*)source + 4;
			middle = top + stride;
			bottom = middle + stride;
			for (int y = 0; y < height - 2; y++)
			{
				for (int x = 0; x < width - 2; x++)
				{
					*target = ComputeSobelPixel3(top, middle, bottom, -4, 4);
					target++;
					top += 4;
					middle += 4;
					bottom += 4;
				}
				// Skips the last column of this row and the first column of the next. For example,
				// with width 5, three pixels leave top at column 4, and adding 2 pixels brings it
				// to column 1 of the next row.
				target += 2;
				top += 8;
				middle += 8;
				bottom += 8;
			}
		}
		if (height >= 3)
		{
			if (width >= 2)
			{
				// Left column, rows 1 to height-2: a left offset of 0 reuses column 0 for the
				// missing left neighbor.
				target = destination + width;
				top = (byte*)source;
				middle = top + stride;
				bottom = middle + stride;
				for (int y = 0; y < height - 2; y++)
				{
					*target = ComputeSobelPixel3(top, middle, bottom, 0, 4);
					target += width;
					top += stride;
					middle += stride;
					bottom += stride;
				}
				// Right column, starting at the last pixel of row 1: a right offset of 0 stands in
				// for the missing right neighbor.
				target = destination + (width << 1) - 1;
				top = (byte*)(source + width - 1);
				middle = top + stride;
				bottom = middle + stride;
				for (int y = 0; y < height - 2; y++)
				{
					*target = ComputeSobelPixel3(top, middle, bottom, -4, 0);
					target += width;
					top += stride;
					middle += stride;
					bottom += stride;
				}
			}
			else
			{
				// With one column, the next row starts 4 bytes on.
				target = destination + 1;
				top = (byte*)source;
				middle = top + 4;
				bottom = middle + 4;
				for (int y = 0; y < height - 2; y++)
				{
					*target = ComputeSobelPixel3(top, middle, bottom, 0, 0);
					target++;
					top += 4;
					middle += 4;
					bottom += 4;
				}
			}
		}
		if (width >= 3)
		{
			if (height >= 2)
			{
				target = destination + 1;
				top = (byte*)source + 4;
				// Top row: middle shares row 0 with top, which stands in for the missing row
				// above.
				middle = top;
				bottom = top + stride;
				for (int x = 0; x < width - 2; x++)
				{
					*target = ComputeSobelPixel3(top, middle, bottom, -4, 4);
					target++;
					top += 4;
					middle += 4;
					bottom += 4;
				}
				target = destination + width * height - width + 1;
				// Bottom row: top starts at row height-2, column 1, and bottom shares the last
				// row.
				top = (byte*)(source + width * height - (width << 1)) + 4;
				middle = top + stride;
				bottom = middle;
				for (int x = 0; x < width - 2; x++)
				{
					*target = ComputeSobelPixel3(top, middle, bottom, -4, 4);
					target++;
					top += 4;
					middle += 4;
					bottom += 4;
				}
			}
			else
			{
				target = destination + 1;
				// With a single row, all three pointers coincide, so the vertical gradient is 0.
				top = (byte*)source + 4;
				middle = top;
				bottom = top;
				for (int x = 0; x < width - 2; x++)
				{
					*target = ComputeSobelPixel3(top, middle, bottom, -4, 4);
					target++;
					top += 4;
					middle += 4;
					bottom += 4;
				}
			}
		}
		if (width >= 2 && height >= 2)
		{
			target = destination;
			top = (byte*)source;
			middle = top;
			bottom = top + stride;
			*target = ComputeSobelPixel3(top, middle, bottom, 0, 4);
			target = destination + width - 1;
			top = (byte*)(source + width - 1);
			middle = top;
			bottom = top + stride;
			*target = ComputeSobelPixel3(top, middle, bottom, -4, 0);
			target = destination + width * height - width;
			top = (byte*)(source + width * height - (width << 1));
			middle = top + stride;
			bottom = middle;
			*target = ComputeSobelPixel3(top, middle, bottom, 0, 4);
			target = destination + width * height - 1;
			top = (byte*)(source + width * height - width - 1);
			middle = top + stride;
			bottom = middle;
			*target = ComputeSobelPixel3(top, middle, bottom, -4, 0);
		}
		else if (width == 1 && height == 1)
		{
			top = (byte*)source;
			*destination = ComputeSobelPixel3(top, top, top, 0, 0);
		}
		else if (width == 1)
		{
			// Here stride is 4 bytes, so top + stride is the next row. This writes the first and
			// last pixels; the height >= 3 pass writes the others.
			target = destination;
			top = (byte*)source;
			middle = top;
			bottom = top + stride;
			*target = ComputeSobelPixel3(top, middle, bottom, 0, 0);
			target = destination + width * height - width;
			top = (byte*)(source + width * height - (width << 1));
			middle = top + stride;
			bottom = middle;
			*target = ComputeSobelPixel3(top, middle, bottom, 0, 0);
		}
		else
		{
			// Writes both ends of a single row; the width >= 3 pass writes the inner pixels.
			target = destination;
			top = (byte*)source;
			*target = ComputeSobelPixel3(top, top, top, 0, 4);
			target = destination + width - 1;
			top = (byte*)(source + width - 1);
			*target = ComputeSobelPixel3(top, top, top, -4, 0);
		}
	}

	private static unsafe uint ComputeSobelPixel3(byte* top, byte* middle, byte* bottom, int left, int right)
	{
		// Only byte 3 of each pixel is read. Vertical is the bottom row minus the top row, and
		// horizontal is the left column minus the right column, both weighted 3, 20, 3. Each
		// result lies within ±6630 (26 × 255).
		int vertical = -3 * top[left + 3] - 20 * top[3] - 3 * top[right + 3] + 3 * bottom[left + 3] + 20 * bottom[3] + 3 * bottom[right + 3];
		int horizontal = 3 * top[left + 3] - 3 * top[right + 3] + 20 * middle[left + 3] - 20 * middle[right + 3] + 3 * bottom[left + 3] - 3 * bottom[right + 3];
		if (vertical < 0)
		{
			vertical = -vertical;
		}
		if (horizontal < 0)
		{
			horizontal = -horizontal;
		}
		// The squared magnitudes are summed and clamped to 65535, and the square-root table then
		// maps the sum to a byte.
		uint sum = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
		if (sum > 65535u)
		{
			sum = 65535u;
		}
		// Only byte 3 of the result is set; every other byte stays zero.
		uint pixel = 0u;
		((byte*)&pixel)[3] = ImageLookupTables.SqrtByteTable[(int)sum];
		return pixel;
	}
}
