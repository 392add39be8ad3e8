internal sealed unsafe partial class EdgeDetector
{
	/// <summary>
	/// Computes an edge strength for each pixel from byte 3 of the source pixel and its eight
	/// neighbours. The result goes to byte 3 of the matching destination pixel, and the other three
	/// bytes are zero. Both buffers hold width*height 32-bit pixels in row order. At the border,
	/// the nearest row or column stands in for neighbours outside the image.
	/// </summary>
	private static unsafe void ConvolveImage(int width, int height, uint* source, uint* destination)
	{
		uint pixel = 0u;
		byte* pixelBytes;
		uint* output;
		byte* top;
		byte* middle;
		byte* bottom;
		// A non-positive size or a null buffer is rejected before any pointer is formed.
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
		// Each result is written through the byte at offset 3 of this local. Its other bytes are
		// never set, so they stay zero in every output pixel.
		pixelBytes = (byte*)(&pixel);
		if (width >= 3 && height >= 3)
		{
			// The interior pass starts at row 1, column 1. The three row pointers begin at that
			// pixel's left neighbour in rows 0, 1 and 2, and a row is width << 2 bytes.
			output = destination + width + 1;
			top = (byte*)source;
			middle = top + (width << 2);
			bottom = middle + (width << 2);
			for (int y = 0; y < height - 2; y++)
			{
				for (int x = 0; x < width - 2; x++)
				{
					pixelBytes[3] = ComputeEdge(top, top + 4, top + 8, middle, middle + 8, bottom, bottom + 4, bottom + 8);
					*output = pixel;
					output++;
					top += 4;
					middle += 4;
					bottom += 4;
				}
				// Steps past this row's last column and the next row's first column. For example,
				// with width 5 the writes cover columns 1 to 3, then move to column 1 of the next
				// row.
				output += 2;
				top += 8;
				middle += 8;
				bottom += 8;
			}
		}
		if (height >= 3)
		{
			if (width >= 2)
			{
				output = destination + width;
				top = (byte*)source;
				middle = top + (width << 2);
				bottom = middle + (width << 2);
				for (int y = 0; y < height - 2; y++)
				{
					// In the left column, column 0 stands in for the missing column -1, so the
					// left-hand neighbours repeat the centre column.
					pixelBytes[3] = ComputeEdge(top, top, top + 4, middle, middle + 4, bottom, bottom, bottom + 4);
					*output = pixel;
					output += width;
					top += width << 2;
					middle += width << 2;
					bottom += width << 2;
				}
				output = destination + (width << 1) - 1;
				// Points at the last pixel of row 0, so top - 4 is the pixel to its left.
				top = (byte*)(source + width) - 4;
				middle = top + (width << 2);
				bottom = middle + (width << 2);
				for (int y = 0; y < height - 2; y++)
				{
					pixelBytes[3] = ComputeEdge(top - 4, top, top, middle - 4, middle, bottom - 4, bottom, bottom);
					*output = pixel;
					output += width;
					top += width << 2;
					middle += width << 2;
					bottom += width << 2;
				}
			}
			else
			{
				// With width 1, each row is one pixel and rows are 4 bytes apart, so all three
				// columns are the same pixel.
				output = destination + 1;
				top = (byte*)source;
				middle = top + 4;
				bottom = middle + 4;
				for (int y = 0; y < height - 2; y++)
				{
					pixelBytes[3] = ComputeEdge(top, top, top, middle, middle, bottom, bottom, bottom);
					*output = pixel;
					output++;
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
				output = destination + 1;
				top = (byte*)source;
				bottom = top + (width << 2);
				for (int x = 0; x < width - 2; x++)
				{
					// In the top row, row 0 stands in for the missing row above.
					pixelBytes[3] = ComputeEdge(top, top + 4, top + 8, top, top + 8, bottom, bottom + 4, bottom + 8);
					*output = pixel;
					output++;
					top += 4;
					bottom += 4;
				}
				output = destination + width * height - width + 1;
				// Starts at the second-to-last row, and the last row doubles as its own lower
				// neighbours.
				top = (byte*)(source + width * height - (width << 1));
				bottom = top + (width << 2);
				for (int x = 0; x < width - 2; x++)
				{
					pixelBytes[3] = ComputeEdge(top, top + 4, top + 8, bottom, bottom + 8, bottom, bottom + 4, bottom + 8);
					*output = pixel;
					output++;
					top += 4;
					bottom += 4;
				}
			}
			else
			{
				output = destination + 1;
				top = (byte*)source;
				for (int x = 0; x < width - 2; x++)
				{
					// In a single-row image, the one row serves as the upper, centre and lower
					// row.
					pixelBytes[3] = ComputeEdge(top, top + 4, top + 8, top, top + 8, top, top + 4, top + 8);
					*output = pixel;
					output++;
					top += 4;
				}
			}
		}
		// The four corners clamp in both directions. Together with the passes above, this writes
		// every pixel once; the early return skips the degenerate cases below.
		if (width >= 2 && height >= 2)
		{
			top = (byte*)source;
			bottom = top + (width << 2);
			pixelBytes[3] = ComputeEdge(top, top, top + 4, top, top + 4, bottom, bottom, bottom + 4);
			*destination = pixel;
			top = (byte*)(source + width) - 4;
			bottom = top + (width << 2);
			pixelBytes[3] = ComputeEdge(top - 4, top, top, top - 4, top, bottom - 4, bottom, bottom);
			*(destination + width - 1) = pixel;
			top = (byte*)(source + width * height - (width << 1));
			bottom = top + (width << 2);
			pixelBytes[3] = ComputeEdge(top, top, top + 4, bottom, bottom + 4, bottom, bottom, bottom + 4);
			*(destination + width * height - width) = pixel;
			top = (byte*)(source + width * height - width) - 4;
			bottom = top + (width << 2);
			pixelBytes[3] = ComputeEdge(top - 4, top, top, bottom - 4, bottom, bottom - 4, bottom, bottom);
			*(destination + width * height - 1) = pixel;
			return;
		}
		// In a 1x1 image all eight neighbours are the pixel itself, so every weighted sum in
		// ComputeEdge comes out zero.
		if (width == 1 && height == 1)
		{
			top = (byte*)source;
			pixelBytes[3] = ComputeEdge(top, top, top, top, top, top, top, top);
			*destination = pixel;
			return;
		}
		// In a single column of height 2 or more, only the first and last pixels are left, because
		// the column pass filled rows 1 to height-2.
		if (width == 1)
		{
			top = (byte*)source;
			bottom = top + 4;
			pixelBytes[3] = ComputeEdge(top, top, top, top, top, bottom, bottom, bottom);
			*destination = pixel;
			top = (byte*)(source + width * height - (width << 1));
			bottom = top + 4;
			pixelBytes[3] = ComputeEdge(top, top, top, bottom, bottom, bottom, bottom, bottom);
			*(destination + width * height - width) = pixel;
			return;
		}
		// Reached only with height 1 and width of at least 2. The row pass filled every pixel
		// except the two ends, which are written here.
		top = (byte*)source;
		pixelBytes[3] = ComputeEdge(top, top, top + 4, top, top + 4, top, top, top + 4);
		*destination = pixel;
		top = (byte*)(source + width) - 4;
		pixelBytes[3] = ComputeEdge(top - 4, top, top, top - 4, top, top - 4, top, top);
		*(destination + width - 1) = pixel;
	}

	private static unsafe byte ComputeEdge(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight)
	{
		int tl = topLeft[3];
		int t = top[3];
		int tr = topRight[3];
		int l = left[3];
		int r = right[3];
		int bl = bottomLeft[3];
		int b = bottom[3];
		int br = bottomRight[3];
		// Vertical is the lower row minus the upper row, weighted 3, 21, 3. Horizontal is the left
		// column minus the right column. For example, an upper row of 0 and a lower row of 255
		// give vertical 27*255 = 6885 and horizontal 0.
		int vertical = -(tl * 3 + t * 21 + tr * 3) + (bl * 3 + b * 21 + br * 3);
		int horizontal = tl * 3 - tr * 3 + l * 21 - r * 21 + bl * 3 - br * 3;
		byte straight = Magnitude9(vertical, horizontal);
		// Applies the same weights along the two diagonals, each leaving out the corners of the
		// other diagonal.
		int diagonal = -(tl * 21) - t * 3 - l * 3 + r * 3 + b * 3 + br * 21;
		int antiDiagonal = -(t * 3) - tr * 21 + l * 3 - r * 3 + bl * 21 + b * 3;
		byte slanted = Magnitude9(diagonal, antiDiagonal);
		// The mask is -1 when straight < slanted and 0 otherwise, so the larger magnitude is
		// returned without a branch.
		int mask = straight - slanted >> 31;
		return (byte)(~mask & straight | mask & slanted);
	}

	private static byte Magnitude9(int first, int second)
	{
		// A branchless absolute value: the sign mask is -1 for negatives and selects -value, so -5
		// becomes 5.
		int mask = first >> 31;
		first = mask & -first | ~mask & first;
		mask = second >> 31;
		second = mask & -second | ~mask & second;
		// Clamps the sum of squares at 65535 before the square-root lookup, so the index never
		// exceeds 65535.
		uint sum = ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second];
		mask = (int)sum - 65535 >> 31;
		sum = (uint)(~mask & 65535) | (uint)mask & sum;
		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
