/*
 * Computes a per-channel edge-magnitude image from a 32-bit pixel buffer of xSize by ySize pixels,
 * stored row after row with stride xSize. ApplyEdgeFilter3 makes separate passes over the
 * interior, the side columns, the top and bottom rows and the corners, handing each pixel's eight
 * neighbours to ComputeEdgePixel. A neighbour outside the image is replaced by the nearest pixel
 * inside it, and together the passes write every output pixel once.
 */
using System.Drawing.Imaging;

internal sealed partial class SobelFilter
{
	/// <summary>
	/// Each of the four bytes of a pixel is filtered on its own, in memory order, into the same
	/// byte of the returned uint.
	/// </summary>
	private static unsafe uint ComputeEdgePixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
	{
		uint result = 0u;
		byte* channels = (byte*)&result;
		byte* tl = (byte*)topLeft;
		byte* t = (byte*)top;
		byte* tr = (byte*)topRight;
		byte* l = (byte*)left;
		byte* r = (byte*)right;
		byte* bl = (byte*)bottomLeft;
		byte* b = (byte*)bottom;
		byte* br = (byte*)bottomRight;
		for (int c = 0; c < 4; c++)
		{
			// (v << 1) + v is 3v and v << 3 is 8v, giving weights 3, 8, 3; gradientY is bottom row
			// minus top row, gradientX left column minus right. Example: 10s above 20s give
			// gradientY = -140 + 280 = 140, gradientX = 0.
			int gradientY = -((tl[c] << 1) + tl[c]) - (t[c] << 3) - ((tr[c] << 1) + tr[c])
				+ ((bl[c] << 1) + bl[c]) + (b[c] << 3) + ((br[c] << 1) + br[c]);
			int gradientX = ((tl[c] << 1) + tl[c]) - ((tr[c] << 1) + tr[c])
				+ (l[c] << 3) - (r[c] << 3)
				+ ((bl[c] << 1) + bl[c]) - ((br[c] << 1) + br[c]);
			gradientY = (gradientY < 0) ? -gradientY : gradientY;
			gradientX = (gradientX < 0) ? -gradientX : gradientX;
			// Each absolute gradient is at most 14 * 255 = 3570; the sum is capped at 65535 before
			// indexing SqrtByteTable.
			uint magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
			magnitude = magnitude < 65535u ? magnitude : 65535u;
			channels[c] = ImageLookupTables.SqrtByteTable[(int)magnitude];
		}
		return result;
	}

	private static unsafe void ApplyEdgeFilter3(int xSize, int ySize, uint* pSrc, uint* pDest)
	{
		if (xSize < 1) { throw new InvalidArgumentException(); }
		if (ySize < 1) { throw new InvalidArgumentException(); }
		if (pSrc == null) { throw new InvalidArgumentException(); }
		if (pDest == null) { throw new InvalidArgumentException(); }

		if (xSize >= 3 && ySize >= 3)
		{
			// Output starts at row 1, column 1, and the source rows at column 0, so each window is
			// centred on dest.
			uint* dest = pDest + xSize + 1;
			uint* upper = pSrc;
			uint* middle = upper + xSize;
			uint* lower = middle + xSize;
			for (int i = 0; i < ySize - 2; i++)
			{
				for (int j = 0; j < xSize - 2; j++)
				{
					*dest = ComputeEdgePixel(upper, upper + 1, upper + 2, middle, middle + 2, lower, lower + 1, lower + 2);
					dest++;
					upper++;
					middle++;
					lower++;
				}
				// Moves from the row's last interior window to column 0 of the next row.
				dest += 2;
				upper += 2;
				middle += 2;
				lower += 2;
			}
		}
		if (ySize >= 3)
		{
			if (xSize >= 2)
			{
				// Left column, rows 1 to ySize-2: missing left neighbours reuse column 0.
				uint* dest = pDest + xSize;
				uint* upper = pSrc;
				uint* middle = upper + xSize;
				uint* lower = middle + xSize;
				for (int i = 0; i < ySize - 2; i++)
				{
					*dest = ComputeEdgePixel(upper, upper, upper + 1, middle, middle + 1, lower, lower, lower + 1);
					dest += xSize;
					upper += xSize;
					middle += xSize;
					lower += xSize;
				}
				// Right column: missing right neighbours reuse the last column.
				dest = pDest + (xSize << 1) - 1;
				upper = pSrc + xSize - 1;
				middle = upper + xSize;
				lower = middle + xSize;
				for (int i = 0; i < ySize - 2; i++)
				{
					*dest = ComputeEdgePixel(upper - 1, upper, upper, middle - 1, middle, lower - 1, lower, lower);
					dest += xSize;
					upper += xSize;
					middle += xSize;
					lower += xSize;
				}
			}
			else
			{
				// With one column the stride is 1, so every horizontal neighbour is the pixel
				// itself.
				uint* dest = pDest + 1;
				uint* upper = pSrc;
				uint* middle = upper + 1;
				uint* lower = middle + 1;
				for (int i = 0; i < ySize - 2; i++)
				{
					*dest = ComputeEdgePixel(upper, upper, upper, middle, middle, lower, lower, lower);
					dest++;
					upper++;
					middle++;
					lower++;
				}
			}
		}
		if (xSize >= 3)
		{
			if (ySize >= 2)
			{
				// Top row: row 0 stands in for the missing row above.
				uint* dest = pDest + 1;
				uint* current = pSrc;
				uint* below = current + xSize;
				for (int i = 0; i < xSize - 2; i++)
				{
					*dest = ComputeEdgePixel(current, current + 1, current + 2, current, current + 2, below, below + 1, below + 2);
					dest++;
					current++;
					below++;
				}
				// Bottom row from column 1; above is column 0 of row ySize-2.
				dest = pDest + xSize * ySize - xSize + 1;
				uint* above = pSrc + xSize * ySize - (xSize << 1);
				current = above + xSize;
				for (int i = 0; i < xSize - 2; i++)
				{
					*dest = ComputeEdgePixel(above, above + 1, above + 2, current, current + 2, current, current + 1, current + 2);
					dest++;
					above++;
					current++;
				}
			}
			else
			{
				// A single row serves as both its upper and lower neighbour rows, so gradientY is
				// always 0.
				uint* dest = pDest + 1;
				uint* current = pSrc;
				for (int i = 0; i < xSize - 2; i++)
				{
					*dest = ComputeEdgePixel(current, current + 1, current + 2, current, current + 2, current, current + 1, current + 2);
					dest++;
					current++;
				}
			}
		}
		// Corners, with both missing sides clamped to the corner pixel's own row and column.
		if (xSize >= 2 && ySize >= 2)
		{
			uint* below = pSrc + xSize;
			*pDest = ComputeEdgePixel(pSrc, pSrc, pSrc + 1, pSrc, pSrc + 1, below, below, below + 1);

			uint* last = pSrc + xSize - 1;
			uint* belowLast = last + xSize;
			*(pDest + xSize - 1) = ComputeEdgePixel(last - 1, last, last, last - 1, last, belowLast - 1, belowLast, belowLast);

			uint* above = pSrc + xSize * ySize - (xSize << 1);
			uint* current = above + xSize;
			*(pDest + xSize * ySize - xSize) = ComputeEdgePixel(above, above, above + 1, current, current + 1, current, current, current + 1);

			above = pSrc + xSize * ySize - xSize - 1;
			current = above + xSize;
			*(pDest + xSize * ySize - 1) = ComputeEdgePixel(above - 1, above, above, current - 1, current, current - 1, current, current);
		}
		else if (xSize == 1 && ySize == 1)
		{
			*pDest = ComputeEdgePixel(pSrc, pSrc, pSrc, pSrc, pSrc, pSrc, pSrc, pSrc);
		}
		else if (xSize == 1)
		{
			// One column, two or more rows: only the top and bottom pixels remain.
			uint* below = pSrc + 1;
			*pDest = ComputeEdgePixel(pSrc, pSrc, pSrc, pSrc, pSrc, below, below, below);

			uint* above = pSrc + xSize * ySize - (xSize << 1);
			uint* current = above + 1;
			*(pDest + xSize * ySize - xSize) = ComputeEdgePixel(above, above, above, current, current, current, current, current);
		}
		else
		{
			*pDest = ComputeEdgePixel(pSrc, pSrc, pSrc + 1, pSrc, pSrc + 1, pSrc, pSrc, pSrc + 1);

			// One row, two or more columns: only the first and last pixels remain.
			uint* last = pSrc + xSize - 1;
			*(pDest + xSize - 1) = ComputeEdgePixel(last - 1, last, last, last - 1, last, last - 1, last, last);
		}
	}
}
