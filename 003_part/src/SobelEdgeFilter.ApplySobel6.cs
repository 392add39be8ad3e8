internal sealed partial class SobelEdgeFilter
{
	/// <summary>
	/// Computes a Sobel gradient magnitude from byte 3 of each 32-bit source pixel and stores it in
	/// byte 3 of the matching destination pixel. Where a neighbour would fall outside the image,
	/// the nearest existing pixel on that side is used instead, with separate passes for the
	/// interior, the edges and the corners.
	/// </summary>
	private unsafe static void ApplySobel6(int width, int height, uint* source, uint* destination)
	{
		uint pixel = 0U;
		// pixel is only changed through pixelBytes[3], so the other three bytes of each written
		// destination pixel stay zero.
		byte* pixelBytes = (byte*)(&pixel);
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
		// Row stride in bytes, at four bytes per pixel.
		int rowBytes = width << 2;
		uint* target;
		byte* top;
		byte* middle;
		byte* bottom;
		if (width >= 3 && height >= 3)
		{
			// The interior starts at row 1, column 1, and top, middle and bottom point into the
			// three source rows around it at the left neighbour's column.
			target = destination + width + 1;
			top = (byte*)source;
			middle = top + rowBytes;
			bottom = middle + rowBytes;
			for (int y = 0; y < height - 2; y++)
			{
				for (int x = 0; x < width - 2; x++)
				{
					pixelBytes[3] = Magnitude(top, top + 4, top + 8, middle, middle + 8, bottom, bottom + 4, bottom + 8);
					*target = pixel;
					target++;
					top += 4;
					middle += 4;
					bottom += 4;
				}
				// Skipping two pixels steps past the right border column and the next row's left
				// border column. For example, with width 5, target moves from offset 9 to 11,
				// which is row 2, column 1.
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
				target = destination + width;
				top = (byte*)source;
				middle = top + rowBytes;
				bottom = middle + rowBytes;
				for (int y = 0; y < height - 2; y++)
				{
					// In the left column no pixel exists to the left, so the column's own pixels
					// stand in for the left neighbours.
					pixelBytes[3] = Magnitude(top, top, top + 4, middle, middle + 4, bottom, bottom, bottom + 4);
					*target = pixel;
					target += width;
					top += rowBytes;
					middle += rowBytes;
					bottom += rowBytes;
				}
				target = destination + (width << 1) - 1;
				// This points at the last pixel of row 0. The right column reuses its own pixels
				// for the missing right neighbours.
				top = (byte*)(source + width) - 4;
				middle = top + rowBytes;
				bottom = middle + rowBytes;
				for (int y = 0; y < height - 2; y++)
				{
					pixelBytes[3] = Magnitude(top - 4, top, top, middle - 4, middle, bottom - 4, bottom, bottom);
					*target = pixel;
					target += width;
					top += rowBytes;
					middle += rowBytes;
					bottom += rowBytes;
				}
			}
			else
			{
				// With a single column rowBytes is 4, so consecutive pixels are consecutive rows.
				target = destination + 1;
				top = (byte*)source;
				middle = top + 4;
				bottom = middle + 4;
				for (int y = 0; y < height - 2; y++)
				{
					pixelBytes[3] = Magnitude(top, top, top, middle, middle, bottom, bottom, bottom);
					*target = pixel;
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
				top = (byte*)source;
				bottom = top + rowBytes;
				for (int x = 0; x < width - 2; x++)
				{
					// In the top row, row 0 stands in for the missing row above, and it is also
					// passed as left and right because it is the centre row.
					pixelBytes[3] = Magnitude(top, top + 4, top + 8, top, top + 8, bottom, bottom + 4, bottom + 8);
					*target = pixel;
					target++;
					top += 4;
					bottom += 4;
				}
				target = destination + width * height - width + 1;
				// top is the second-to-last row and middle the last row, which also stands in for
				// the missing row below.
				top = (byte*)(source + width * height - (width << 1));
				middle = top + rowBytes;
				for (int x = 0; x < width - 2; x++)
				{
					pixelBytes[3] = Magnitude(top, top + 4, top + 8, middle, middle + 8, middle, middle + 4, middle + 8);
					*target = pixel;
					target++;
					top += 4;
					middle += 4;
				}
			}
			else
			{
				target = destination + 1;
				middle = (byte*)source;
				for (int x = 0; x < width - 2; x++)
				{
					// A single row serves as the rows above, at and below the centre, so the
					// vertical gradient here is always zero.
					pixelBytes[3] = Magnitude(middle, middle + 4, middle + 8, middle, middle + 8, middle, middle + 4, middle + 8);
					*target = pixel;
					target++;
					middle += 4;
				}
			}
		}
		// Corners clamp both the missing row and the missing column to the corner's own row and
		// column.
		if (width >= 2 && height >= 2)
		{
			top = (byte*)source;
			bottom = top + rowBytes;
			pixelBytes[3] = Magnitude(top, top, top + 4, top, top + 4, bottom, bottom, bottom + 4);
			*destination = pixel;
			top = (byte*)(source + width) - 4;
			bottom = top + rowBytes;
			pixelBytes[3] = Magnitude(top - 4, top, top, top - 4, top, bottom - 4, bottom, bottom);
			*(destination + width - 1) = pixel;
			top = (byte*)(source + width * height - (width << 1));
			bottom = top + rowBytes;
			pixelBytes[3] = Magnitude(top, top, top + 4, bottom, bottom + 4, bottom, bottom, bottom + 4);
			*(destination + width * height - width) = pixel;
			top = (byte*)(source + width * height - width) - 4;
			bottom = top + rowBytes;
			pixelBytes[3] = Magnitude(top - 4, top, top, bottom - 4, bottom, bottom - 4, bottom, bottom);
			*(destination + width * height - 1) = pixel;
			return;
		}
		if (width == 1 && height == 1)
		{
			top = (byte*)source;
			// A lone pixel is its own neighbour on every side, so both gradients are zero.
			pixelBytes[3] = Magnitude(top, top, top, top, top, top, top, top);
			*destination = pixel;
			return;
		}
		if (width == 1)
		{
			top = (byte*)source;
			bottom = top + 4;
			pixelBytes[3] = Magnitude(top, top, top, top, top, bottom, bottom, bottom);
			*destination = pixel;
			top = (byte*)(source + width * height - (width << 1));
			bottom = top + 4;
			pixelBytes[3] = Magnitude(top, top, top, bottom, bottom, bottom, bottom, bottom);
			*(destination + width * height - width) = pixel;
			return;
		}
		// The only case left is a single row of at least two pixels, and only its two end pixels
		// are still unwritten.
		top = (byte*)source;
		pixelBytes[3] = Magnitude(top, top, top + 4, top, top + 4, top, top, top + 4);
		*destination = pixel;
		top = (byte*)(source + width) - 4;
		pixelBytes[3] = Magnitude(top - 4, top, top, top - 4, top, top - 4, top, top);
		*(destination + width - 1) = pixel;
	}

	private unsafe static byte Magnitude(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight)
	{
		// vertical is the bottom row minus the top row, weighted 1, 2, 1, and horizontal is the
		// left column minus the right column. After taking the absolute value, each lies in
		// 0..1020. For example, a left column of 255s with everything else 0 gives horizontal 255
		// + 510 + 255 = 1020.
		int vertical = -topLeft[3] - (top[3] << 1) - topRight[3] + bottomLeft[3] + (bottom[3] << 1) + bottomRight[3];
		int horizontal = topLeft[3] - topRight[3] + (left[3] << 1) - (right[3] << 1) + bottomLeft[3] - bottomRight[3];
		if (vertical < 0)
		{
			vertical = -vertical;
		}
		if (horizontal < 0)
		{
			horizontal = -horizontal;
		}
		// The two SquareTable entries are summed and capped at 65535, so the SqrtByteTable index
		// never exceeds 65535.
		uint sum = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
		if (sum > 65535U)
		{
			sum = 65535U;
		}
		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
