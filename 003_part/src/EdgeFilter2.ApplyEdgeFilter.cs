/*
 * Computes an edge-strength image from byte 3 of each 32-bit source pixel and writes the result
 * into byte 3 of each destination pixel, zeroing the other three bytes. ApplyEdgeFilter checks its
 * arguments, then fills the destination in passes: the interior, the left and right columns, the
 * top and bottom rows, and finally the corners or the one-pixel-wide cases. Each pass hands
 * WritePixel eight neighbor pointers. A neighbor that would fall outside the image points instead
 * at the nearest in-bounds pixel in that row or column, so border pixels reuse edge values.
 */
using System;

internal sealed partial class EdgeFilter2
{
	/// <summary>
	/// The pointer arithmetic treats both buffers as width*height pixels stored row by row with no
	/// padding. The center pixel itself is never read, only its eight neighbors.
	/// </summary>
	private static unsafe void ApplyEdgeFilter(int width, int height, uint* source, uint* destination)
	{
		// Neighbor pointers are byte pointers so WritePixel can index byte 3 directly; they move 4
		// bytes per pixel.
		uint* output = null;
		byte* topLeft = null;
		byte* top = null;
		byte* topRight = null;
		byte* left = null;
		byte* right = null;
		byte* bottomLeft = null;
		byte* bottom = null;
		byte* bottomRight = null;
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if ((nuint)(nint)source == 0u)
		{
			throw new InvalidArgumentException();
		}
		if ((nuint)(nint)destination == 0u)
		{
			throw new InvalidArgumentException();
		}
		if (width >= 3 && height >= 3)
		{
			// Interior pass starts at row 1, column 1. width << 2 is the row stride in bytes, so
			// left is row 1 column 0 and bottomLeft is row 2 column 0. For example, with width 5,
			// output is destination+6 and right is source pixel 7.
			output = destination + width + 1;
			topLeft = (byte*)source;
			left = topLeft + (width << 2);
			bottomLeft = left + (width << 2);
			top = topLeft + 4;
			bottom = bottomLeft + 4;
			topRight = top + 4;
			right = left + 8;
			bottomRight = bottom + 4;
			for (int y = 0; y < height - 2; y++)
			{
				for (int x = 0; x < width - 2; x++)
				{
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					output++;
					left += 4;
					topLeft += 4;
					bottomLeft += 4;
					top += 4;
					bottom += 4;
					right += 4;
					topRight += 4;
					bottomRight += 4;
				}
				// After width-2 pixels the window is two pixels short of the next row, so every
				// pointer skips this row's last column and the next row's first.
				output += 2;
				topLeft += 8;
				left += 8;
				bottomLeft += 8;
				top += 8;
				bottom += 8;
				topRight += 8;
				right += 8;
				bottomRight += 8;
			}
		}
		if (height >= 3)
		{
			if (width >= 2)
			{
				// Left column, rows 1 to height-2: there is no column -1, so the left-hand
				// neighbors alias column 0 itself while the right-hand ones read column 1.
				output = destination + width;
				topLeft = (byte*)source;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				top = topLeft;
				bottom = bottomLeft;
				topRight = top + 4;
				right = left + 4;
				bottomRight = bottom + 4;
				for (int y = 0; y < height - 2; y++)
				{
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					output += width;
					topLeft += width << 2;
					left += width << 2;
					bottomLeft += width << 2;
					top = topLeft;
					bottom = bottomLeft;
					topRight = top + 4;
					right = left + 4;
					bottomRight = bottom + 4;
				}
				// Right column mirrors this: source+width minus 4 bytes is the last pixel of row
				// 0, and the right-hand neighbors alias column width-1.
				output = destination + (width << 1) - 1;
				topRight = (byte*)(source + width) - 4;
				right = topRight + (width << 2);
				bottomRight = right + (width << 2);
				top = topRight;
				bottom = bottomRight;
				topLeft = top - 4;
				left = right - 4;
				bottomLeft = bottom - 4;
				for (int y = 0; y < height - 2; y++)
				{
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					output += width;
					topRight += width << 2;
					right += width << 2;
					bottomRight += width << 2;
					top = topRight;
					bottom = bottomRight;
					topLeft = top - 4;
					left = right - 4;
					bottomLeft = bottom - 4;
				}
			}
			else
			{
				// Width 1: all three columns collapse to the single column, so horizontal is
				// always zero and output advances one pixel per row.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft + 4;
				bottomLeft = left + 4;
				top = topLeft;
				bottom = bottomLeft;
				topRight = top;
				right = left;
				bottomRight = bottom;
				for (int y = 0; y < height - 2; y++)
				{
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					output++;
					topLeft += 4;
					left += 4;
					bottomLeft += 4;
					top = topLeft;
					bottom = bottomLeft;
					topRight = top;
					right = left;
					bottomRight = bottom;
				}
			}
		}
		if (width >= 3)
		{
			if (height >= 2)
			{
				// Top row, columns 1 to width-2: the missing row -1 is replaced by row 0, so the
				// top neighbors and the side neighbors read the same row.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left + (width << 2);
				top = topLeft + 4;
				bottom = bottomLeft + 4;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				for (int x = 0; x < width - 2; x++)
				{
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					output++;
					topLeft += 4;
					left = topLeft;
					bottomLeft += 4;
					top = topLeft + 4;
					bottom = bottomLeft + 4;
					topRight = top + 4;
					right = topRight;
					bottomRight = bottom + 4;
				}
				// Bottom row: source + width*height - 2*width is the start of row height-2, and
				// the bottom neighbors repeat row height-1.
				output = destination + width * height - width + 1;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft + 4;
				bottom = left + 4;
				topRight = top + 4;
				right = left + 8;
				bottomRight = right;
				for (int x = 0; x < width - 2; x++)
				{
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					output++;
					topLeft += 4;
					left += 4;
					bottomLeft = left;
					top = topLeft + 4;
					bottom = left + 4;
					topRight = top + 4;
					right = left + 8;
					bottomRight = right;
				}
			}
			else
			{
				// Height 1: top, center and bottom rows coincide, so the vertical sum cancels to
				// zero and only horizontal differences count.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft + 4;
				bottom = top;
				topRight = top + 4;
				right = topRight;
				bottomRight = right;
				for (int x = 0; x < width - 2; x++)
				{
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					output++;
					topLeft += 4;
					left = topLeft;
					bottomLeft = left;
					top = topLeft + 4;
					bottom = top;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
				}
			}
		}
		// Corners come last, with both a row and a column clamped; for example, the top-left
		// corner reads only pixels 0, 1, width and width+1.
		if (width >= 2 && height >= 2)
		{
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = left + (width << 2);
			top = topLeft;
			bottom = bottomLeft;
			topRight = top + 4;
			right = topRight;
			bottomRight = bottom + 4;
			WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			output = destination + width - 1;
			topRight = (byte*)(source + width) - 4;
			right = topRight;
			bottomRight = right + (width << 2);
			top = topRight;
			bottom = bottomRight;
			topLeft = top - 4;
			left = topLeft;
			bottomLeft = bottom - 4;
			WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			output = destination + width * height - width;
			topLeft = (byte*)(source + width * height - (width << 1));
			left = topLeft + (width << 2);
			bottomLeft = left;
			top = topLeft;
			bottom = left;
			topRight = top + 4;
			right = left + 4;
			bottomRight = right;
			WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			output = destination + width * height - 1;
			topRight = (byte*)(source + width * height - width) - 4;
			right = topRight + (width << 2);
			bottomRight = right;
			top = topRight;
			bottom = right;
			topLeft = top - 4;
			left = right - 4;
			bottomLeft = left;
			WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
		}
		else
		{
			// Here at least one of width and height is 1. A 1×1 image falls through to the code
			// below; otherwise the two end pixels are written and the method returns.
			if (width != 1 || height != 1)
			{
				// Single column of height 2 or more: writes its first pixel and its last, at index
				// width*height - width.
				if (width == 1)
				{
					output = destination;
					topLeft = (byte*)source;
					left = topLeft;
					bottomLeft = left + 4;
					top = topLeft;
					bottom = bottomLeft;
					topRight = top;
					right = top;
					bottomRight = bottom;
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					output = destination + width * height - width;
					topLeft = (byte*)(source + width * height - (width << 1));
					left = topLeft + 4;
					bottomLeft = left;
					top = topLeft;
					bottom = left;
					topRight = top;
					right = left;
					bottomRight = right;
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
				}
				else
				{
					// Single row of width 2 or more: writes its first and last pixels; the top-row
					// pass has already covered any between them.
					output = destination;
					topLeft = (byte*)source;
					left = topLeft;
					bottomLeft = left;
					top = topLeft;
					bottom = top;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					output = destination + width - 1;
					topRight = (byte*)(source + width) - 4;
					right = topRight;
					bottomRight = right;
					top = topRight;
					bottom = top;
					topLeft = top - 4;
					left = topLeft;
					bottomLeft = left;
					WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
				}
				return;
			}
			// 1×1 image: all eight pointers alias the one pixel, so both sums are zero and the
			// result is SqrtByteTable[0].
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = left;
			top = topLeft;
			bottom = top;
			topRight = top;
			right = top;
			bottomRight = top;
			WritePixel(output, topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
		}
	}

	/// <summary>
	/// Applies a 3×3 kernel with weights 3, 21, 3 to byte 3 of the neighbors. vertical is the
	/// bottom row minus the top row, and horizontal is the left column minus the right column. Each
	/// sum lies within ±6885 (27 × 255); for example, an all-0 top row over an all-255 bottom row
	/// gives vertical 6885 and horizontal 0.
	/// </summary>
	private static unsafe void WritePixel(uint* output, byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight)
	{
		int vertical = -3 * topLeft[3] - 21 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 21 * bottom[3] + 3 * bottomRight[3];
		int horizontal = 3 * topLeft[3] - 3 * topRight[3] + 21 * left[3] - 21 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
		// Both absolute sums index SquareTable and the two results are added; capping the total at
		// 65535 keeps the SqrtByteTable index within 0..65535.
		uint magnitude = ImageLookupTables.SquareTable[Math.Abs(vertical)] + ImageLookupTables.SquareTable[Math.Abs(horizontal)];
		if (magnitude > 65535u)
		{
			magnitude = 65535u;
		}
		// Only byte 3 of the output is set; the other three bytes stay zero.
		uint pixel = 0u;
		((byte*)&pixel)[3] = ImageLookupTables.SqrtByteTable[(int)magnitude];
		*output = pixel;
	}
}
