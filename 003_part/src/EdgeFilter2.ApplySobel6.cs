/*
 * Computes an edge-strength image from a width-by-height buffer of 32-bit pixels, treating each of
 * the four bytes of a pixel as its own channel. ApplySobel6 walks the image region by region: the
 * interior first, then the left and right columns, the top and bottom rows, and finally the
 * corners or the one-row and one-column cases. For each output pixel it hands eight neighbor
 * pointers to FilterSobel6Pixel, and where a neighbor would fall outside the image the nearest
 * pixel inside is passed instead. FilterSobel6Pixel combines four directional responses per
 * channel through Sobel6Magnitude, which reads two lookup tables.
 */
using System;

internal sealed unsafe partial class EdgeFilter2
{
	private static unsafe void ApplySobel6(int width, int height, uint* source, uint* destination)
	{
		uint* output = null;
		uint* top = null;
		uint* middle = null;
		uint* bottom = null;
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		// Both buffers are indexed up to width * height - 1, so each must hold at least that many
		// pixels.
		if (source == null)
		{
			throw new InvalidArgumentException();
		}
		if (destination == null)
		{
			throw new InvalidArgumentException();
		}
		// Interior pass. With width 5, output starts at destination + 6 (row 1, column 1), and
		// each row advances width - 2 pixels in the inner loop plus 2 after it, which is exactly
		// one row.
		if (width >= 3 && height >= 3)
		{
			output = destination + width + 1;
			top = source;
			middle = top + width;
			bottom = middle + width;
			for (int y = 0; y < height - 2; y++)
			{
				for (int x = 0; x < width - 2; x++)
				{
					*output = FilterSobel6Pixel(top, middle, bottom, top + 1, bottom + 1, top + 2, middle + 2, bottom + 2);
					output++;
					top++;
					middle++;
					bottom++;
				}
				output += 2;
				top += 2;
				middle += 2;
				bottom += 2;
			}
		}
		if (height >= 3)
		{
			if (width >= 2)
			{
				// Left column, rows 1 to height - 2. The left-neighbor pointers reuse column 0
				// itself, so the missing column is replaced by the edge pixels.
				output = destination + width;
				top = source;
				middle = top + width;
				bottom = middle + width;
				for (int y = 0; y < height - 2; y++)
				{
					*output = FilterSobel6Pixel(top, middle, bottom, top, bottom, top + 1, middle + 1, bottom + 1);
					output += width;
					top += width;
					middle += width;
					bottom += width;
				}
				// Right column: destination + 2 * width - 1 is the last pixel of row 1, and the
				// right-neighbor pointers reuse the last column.
				output = destination + (width << 1) - 1;
				top = source + width - 1;
				middle = top + width;
				bottom = middle + width;
				for (int y = 0; y < height - 2; y++)
				{
					*output = FilterSobel6Pixel(top - 1, middle - 1, bottom - 1, top, bottom, top, middle, bottom);
					output += width;
					top += width;
					middle += width;
					bottom += width;
				}
			}
			else
			{
				// Width 1: every left and right neighbor is the pixel above, at or below in the
				// same column, and pointers step by one because one pixel is one row.
				output = destination + 1;
				top = source;
				middle = top + 1;
				bottom = middle + 1;
				for (int y = 0; y < height - 2; y++)
				{
					*output = FilterSobel6Pixel(top, middle, bottom, top, bottom, top, middle, bottom);
					output++;
					top++;
					middle++;
					bottom++;
				}
			}
		}
		if (width >= 3)
		{
			if (height >= 2)
			{
				// Top row, columns 1 to width - 2, with row 0 standing in for the missing row
				// above.
				output = destination + 1;
				middle = source;
				bottom = middle + width;
				for (int x = 0; x < width - 2; x++)
				{
					*output = FilterSobel6Pixel(middle, middle, bottom, middle + 1, bottom + 1, middle + 2, middle + 2, bottom + 2);
					output++;
					middle++;
					bottom++;
				}
				// Bottom row starts at row height - 1, column 1, with top at row height - 2,
				// column 0; the last row stands in for the row below.
				output = destination + width * height - width + 1;
				top = source + width * height - (width << 1);
				middle = top + width;
				for (int x = 0; x < width - 2; x++)
				{
					*output = FilterSobel6Pixel(top, middle, middle, top + 1, middle + 1, top + 2, middle + 2, middle + 2);
					output++;
					top++;
					middle++;
				}
			}
			else
			{
				// Height 1: all three rows are the same row, so the vertical response is always
				// zero.
				output = destination + 1;
				middle = source;
				for (int x = 0; x < width - 2; x++)
				{
					*output = FilterSobel6Pixel(middle, middle, middle, middle + 1, middle + 1, middle + 2, middle + 2, middle + 2);
					output++;
					middle++;
				}
			}
		}
		// Corners need at least 2x2. For a 2x2 image these four calls are the only writes, and
		// returning here skips the degenerate cases below.
		if (width >= 2 && height >= 2)
		{
			output = destination;
			middle = source;
			bottom = middle + width;
			*output = FilterSobel6Pixel(middle, middle, bottom, middle, bottom, middle + 1, middle + 1, bottom + 1);
			output = destination + width - 1;
			middle = source + width - 1;
			bottom = middle + width;
			*output = FilterSobel6Pixel(middle - 1, middle - 1, bottom - 1, middle, bottom, middle, middle, bottom);
			output = destination + width * height - width;
			top = source + width * height - (width << 1);
			middle = top + width;
			*output = FilterSobel6Pixel(top, middle, middle, top, middle, top + 1, middle + 1, middle + 1);
			output = destination + width * height - 1;
			top = source + width * height - width - 1;
			middle = top + width;
			*output = FilterSobel6Pixel(top - 1, middle - 1, middle - 1, top, middle, top, middle, middle);
			return;
		}
		// Every neighbor is the pixel itself, so all four responses are zero.
		if (width == 1 && height == 1)
		{
			middle = source;
			*destination = FilterSobel6Pixel(middle, middle, middle, middle, middle, middle, middle, middle);
			return;
		}
		// Width 1 with height at least 2: only the two end pixels remain, because the middle rows
		// were written above.
		if (width == 1)
		{
			output = destination;
			middle = source;
			bottom = middle + 1;
			*output = FilterSobel6Pixel(middle, middle, bottom, middle, bottom, middle, middle, bottom);
			output = destination + width * height - width;
			top = source + width * height - (width << 1);
			middle = top + 1;
			*output = FilterSobel6Pixel(top, middle, middle, top, middle, top, middle, middle);
			return;
		}
		// Only height 1 with width at least 2 reaches here; these are the two end pixels of the
		// single row.
		output = destination;
		middle = source;
		*output = FilterSobel6Pixel(middle, middle, middle, middle, middle, middle + 1, middle + 1, middle + 1);
		output = destination + width - 1;
		middle = source + width - 1;
		*output = FilterSobel6Pixel(middle - 1, middle - 1, middle - 1, middle, middle, middle, middle, middle);
	}

	/// <summary>
	/// No center pointer is taken because none of the four kernels gives the center a weight.
	/// </summary>
	private static unsafe uint FilterSobel6Pixel(uint* topLeft, uint* middleLeft, uint* bottomLeft, uint* topCenter, uint* bottomCenter, uint* topRight, uint* middleRight, uint* bottomRight)
	{
		uint pixel = 0u;
		byte* channels = (byte*)(&pixel);
		byte* tl = (byte*)topLeft;
		byte* ml = (byte*)middleLeft;
		byte* bl = (byte*)bottomLeft;
		byte* tc = (byte*)topCenter;
		byte* bc = (byte*)bottomCenter;
		byte* tr = (byte*)topRight;
		byte* mr = (byte*)middleRight;
		byte* br = (byte*)bottomRight;
		// Result byte c comes only from byte c of each neighbor, so channel order is kept whatever
		// it is.
		for (int c = 0; c < 4; c++)
		{
			// Example: top row 0, middle and bottom rows 100 give vertical 2900, horizontal 0,
			// diagonal 2600 and antiDiagonal 2600.
			int vertical = -3 * tl[c] - 23 * tc[c] - 3 * tr[c] + 3 * bl[c] + 23 * bc[c] + 3 * br[c];
			int horizontal = 3 * tl[c] - 3 * tr[c] + 23 * ml[c] - 23 * mr[c] + 3 * bl[c] - 3 * br[c];
			byte straight = Sobel6Magnitude(vertical, horizontal);
			// Same 3 and 23 weights as above, turned 45 degrees so the strong weights sit on
			// opposite corners.
			int diagonal = -23 * tl[c] - 3 * tc[c] - 3 * ml[c] + 3 * mr[c] + 3 * bc[c] + 23 * br[c];
			int antiDiagonal = -3 * tc[c] - 23 * tr[c] + 3 * ml[c] - 3 * mr[c] + 23 * bl[c] + 3 * bc[c];
			byte slanted = Sobel6Magnitude(diagonal, antiDiagonal);
			// Keeps the stronger of the axis-aligned and the diagonal magnitudes.
			channels[c] = (straight < slanted) ? slanted : straight;
		}
		return pixel;
	}

	private static byte Sobel6Magnitude(int first, int second)
	{
		// Each absolute response is at most 29 * 255 = 7395. Clamping the sum keeps the
		// SqrtByteTable index within 0 to 65535.
		uint sum = ImageLookupTables.SquareTable[Math.Abs(first)] + ImageLookupTables.SquareTable[Math.Abs(second)];
		if (sum > 65535u)
		{
			sum = 65535u;
		}
		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
