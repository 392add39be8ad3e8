internal sealed unsafe partial class SobelEdgeFilter
{
	/// <summary>
	/// Fills each destination pixel of a width-by-height image of 4-byte pixels, stored row after
	/// row, by passing its 3x3 neighbourhood to ComputeEdgePixel. Neighbours outside the image are
	/// replaced by the nearest border pixel. Separate passes write the interior, the edge strips
	/// and the corners, chosen by whether each dimension reaches 2 or 3. Both buffers must hold
	/// width*height pixels; only null pointers and non-positive sizes are rejected.
	/// </summary>
	private static unsafe void ApplyEdgeFilter5(int width, int height, uint* source, uint* destination)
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
		// stride is one row in bytes.
		int stride = width << 2;
		if (width >= 3 && height >= 3)
		{
			// The interior starts at row 1, column 1, and its window's top-left starts at pixel 0.
			uint* target = destination + width + 1;
			byte* top = (byte*)source;
			for (int row = 0; row < height - 2; row++)
			{
				byte* middle = top + stride;
				byte* bottom = middle + stride;
				for (int column = 0; column < width - 2; column++)
				{
					*target = ComputeEdgePixel(top, top + 4, top + 8, middle, middle + 8, bottom, bottom + 4, bottom + 8);
					target++;
					top += 4;
					middle += 4;
					bottom += 4;
				}
				// This skips the last pixel of this row and the first pixel of the next. top
				// likewise moves from column width-2 to column 0 of the next row. For width 5,
				// target goes from 9 to 11 and top from pixel 3 to pixel 5.
				target += 2;
				top += 8;
			}
		}
		if (height >= 3)
		{
			if (width >= 2)
			{
				// Left column, rows 1 to height-2. Column 0 stands in for the missing left
				// neighbours.
				uint* target = destination + width;
				byte* top = (byte*)source;
				for (int row = 0; row < height - 2; row++)
				{
					byte* middle = top + stride;
					byte* bottom = middle + stride;
					*target = ComputeEdgePixel(top, top, top + 4, middle, middle + 4, bottom, bottom, bottom + 4);
					target += width;
					top += stride;
				}
				// Right column. top starts at the last pixel of row 0, and that column also stands
				// in for the missing right neighbours.
				target = destination + (width << 1) - 1;
				top = (byte*)(source + width) - 4;
				for (int row = 0; row < height - 2; row++)
				{
					byte* middle = top + stride;
					byte* bottom = middle + stride;
					*target = ComputeEdgePixel(top - 4, top, top, middle - 4, middle, bottom - 4, bottom, bottom);
					target += width;
					top += stride;
				}
			}
			else
			{
				// With width 1 each row is one pixel, so the next row lies 4 bytes on. The left,
				// centre and right neighbours are all that one pixel.
				uint* target = destination + 1;
				byte* top = (byte*)source;
				for (int row = 0; row < height - 2; row++)
				{
					byte* middle = top + 4;
					byte* bottom = middle + 4;
					*target = ComputeEdgePixel(top, top, top, middle, middle, bottom, bottom, bottom);
					target++;
					top += 4;
				}
			}
		}
		if (width >= 3)
		{
			if (height >= 2)
			{
				// Top row, columns 1 to width-2. Row 0 stands in for the missing row above.
				uint* target = destination + 1;
				byte* upper = (byte*)source;
				for (int column = 0; column < width - 2; column++)
				{
					byte* lower = upper + stride;
					*target = ComputeEdgePixel(upper, upper + 4, upper + 8, upper, upper + 8, lower, lower + 4, lower + 8);
					target++;
					upper += 4;
				}
				// Bottom row. upper is the second-to-last row, and the last row stands in for the
				// missing row below.
				target = destination + width * height - width + 1;
				upper = (byte*)(source + width * height - (width << 1));
				for (int column = 0; column < width - 2; column++)
				{
					byte* lower = upper + stride;
					*target = ComputeEdgePixel(upper, upper + 4, upper + 8, lower, lower + 8, lower, lower + 4, lower + 8);
					target++;
					upper += 4;
				}
			}
			else
			{
				// With height 1 the single row serves as all three neighbour rows.
				uint* target = destination + 1;
				byte* upper = (byte*)source;
				for (int column = 0; column < width - 2; column++)
				{
					*target = ComputeEdgePixel(upper, upper + 4, upper + 8, upper, upper + 8, upper, upper + 4, upper + 8);
					target++;
					upper += 4;
				}
			}
		}
		// The four corners clamp both missing sides. The method returns here because every other
		// pixel is already written.
		if (width >= 2 && height >= 2)
		{
			byte* upper = (byte*)source;
			byte* lower = upper + stride;
			*destination = ComputeEdgePixel(upper, upper, upper + 4, upper, upper + 4, lower, lower, lower + 4);

			upper = (byte*)(source + width) - 4;
			lower = upper + stride;
			*(destination + width - 1) = ComputeEdgePixel(upper - 4, upper, upper, upper - 4, upper, lower - 4, lower, lower);

			upper = (byte*)(source + width * height - (width << 1));
			lower = upper + stride;
			*(destination + width * height - width) = ComputeEdgePixel(upper, upper, upper + 4, lower, lower + 4, lower, lower, lower + 4);

			upper = (byte*)(source + width * height - width) - 4;
			lower = upper + stride;
			*(destination + width * height - 1) = ComputeEdgePixel(upper - 4, upper, upper, lower - 4, lower, lower - 4, lower, lower);
			return;
		}
		if (width == 1 && height == 1)
		{
			byte* pixel = (byte*)source;
			*destination = ComputeEdgePixel(pixel, pixel, pixel, pixel, pixel, pixel, pixel, pixel);
			return;
		}
		// Height is at least 2 here, so only the top and bottom pixels remain.
		if (width == 1)
		{
			byte* upper = (byte*)source;
			byte* lower = upper + 4;
			*destination = ComputeEdgePixel(upper, upper, upper, upper, upper, lower, lower, lower);

			upper = (byte*)(source + width * height - (width << 1));
			lower = upper + 4;
			*(destination + width * height - width) = ComputeEdgePixel(upper, upper, upper, lower, lower, lower, lower, lower);
			return;
		}
		// Only height 1 with width at least 2 remains, so only the two end pixels are left to
		// write.
		byte* left = (byte*)source;
		byte* right = left + 4;
		*destination = ComputeEdgePixel(left, left, right, left, right, left, left, right);

		right = (byte*)(source + width) - 4;
		left = right - 4;
		*(destination + width - 1) = ComputeEdgePixel(left, right, right, left, right, left, right, right);
	}

	/// <summary>
	/// Each of the four channel bytes is computed separately and written through a byte pointer
	/// into pixel, so the output keeps the source's byte order. Each channel gets two gradient
	/// pairs weighted 3 and 15: vertical with horizontal, and the two diagonals. The weights of
	/// each gradient sum to zero, so a flat neighbourhood gives zero gradients. The larger of the
	/// two looked-up magnitudes is kept.
	/// </summary>
	private static unsafe uint ComputeEdgePixel(byte* topLeft, byte* topCenter, byte* topRight, byte* middleLeft, byte* middleRight, byte* bottomLeft, byte* bottomCenter, byte* bottomRight)
	{
		uint pixel = 0U;
		byte* channels = (byte*)(&pixel);
		for (int c = 0; c < 4; c++)
		{
			int vertical = -(topLeft[c] * 3) - topCenter[c] * 15 - topRight[c] * 3 + bottomLeft[c] * 3 + bottomCenter[c] * 15 + bottomRight[c] * 3;
			int horizontal = topLeft[c] * 3 - topRight[c] * 3 + middleLeft[c] * 15 - middleRight[c] * 15 + bottomLeft[c] * 3 - bottomRight[c] * 3;
			byte straight = LookupMagnitude(vertical, horizontal);
			int diagonal = -(topLeft[c] * 15) - topCenter[c] * 3 - middleLeft[c] * 3 + middleRight[c] * 3 + bottomCenter[c] * 3 + bottomRight[c] * 15;
			int antiDiagonal = -(topCenter[c] * 3) - topRight[c] * 15 + middleLeft[c] * 3 - middleRight[c] * 3 + bottomLeft[c] * 15 + bottomCenter[c] * 3;
			byte slanted = LookupMagnitude(diagonal, antiDiagonal);
			channels[c] = slanted > straight ? slanted : straight;
		}
		return pixel;
	}

	/// <summary>
	/// From ComputeEdgePixel each argument is at most 21*255 = 5355 in absolute value, which bounds
	/// the SquareTable index. The sum is capped at 65535 before it indexes SqrtByteTable.
	/// </summary>
	private static byte LookupMagnitude(int first, int second)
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
		if (sum > 65535U)
		{
			sum = 65535U;
		}
		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
