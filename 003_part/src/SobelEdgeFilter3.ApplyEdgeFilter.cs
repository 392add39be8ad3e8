/*
 * Builds an edge map from the fourth byte of each 32-bit pixel in a row-major buffer.
 * ApplyEdgeFilter walks the image and, for each pixel, calls FilterPixel with pointers to the rows
 * above, at and below it plus column offsets. FilterPixel weighs the 3x3 neighbourhood along
 * straight and diagonal axes and turns each pair of gradients into a byte through Magnitude's
 * table lookups. The interior, side columns, top and bottom rows and corners are handled in
 * separate passes. At the border a missing neighbour is replaced by the pixel itself, through a
 * zero offset or a repeated row pointer, so no read leaves the buffer.
 */
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;
using Microsoft.Win32;

internal sealed unsafe partial class SobelEdgeFilter3
{
	/// <summary>
	/// Both buffers must hold width*height pixels, row-major, with pixel (x, y) at index y*width+x;
	/// each size case below, down to 1x1, writes every destination pixel once.
	/// </summary>
	private static unsafe void ApplyEdgeFilter(int width, int height, uint* source, uint* destination)
	{
		uint* target = null;
		uint* row = null;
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
		if (width >= 3 && height >= 3)
		{
			// Start at (1,1); after width-2 pixels the pointers stand on the last column, so
			// adding 2 skips it and the next row's first column.
			target = destination + width + 1;
			row = source + width + 1;
			for (int y = 0; y < height - 2; y++)
			{
				for (int x = 0; x < width - 2; x++)
				{
					*target = FilterPixel(row - width, row, row + width, -1, 1);
					target++;
					row++;
				}
				target += 2;
				row += 2;
			}
		}
		if (height >= 3)
		{
			if (width >= 2)
			{
				// Left column, rows 1 to height-2: a left offset of 0 reuses the pixel itself in
				// place of its missing left neighbour.
				target = destination + width;
				row = source + width;
				for (int y = 0; y < height - 2; y++)
				{
					*target = FilterPixel(row - width, row, row + width, 0, 1);
					target += width;
					row += width;
				}
				// (width << 1) - 1 is the last pixel of row 1, e.g. index 5 for width 3.
				target = destination + (width << 1) - 1;
				row = source + (width << 1) - 1;
				for (int y = 0; y < height - 2; y++)
				{
					*target = FilterPixel(row - width, row, row + width, -1, 0);
					target += width;
					row += width;
				}
			}
			else
			{
				// With width 1, the rows above and below are simply the previous and next
				// elements.
				target = destination + 1;
				row = source + 1;
				for (int y = 0; y < height - 2; y++)
				{
					*target = FilterPixel(row - 1, row, row + 1, 0, 0);
					target++;
					row++;
				}
			}
		}
		if (width >= 3)
		{
			if (height >= 2)
			{
				target = destination + 1;
				row = source + 1;
				for (int x = 0; x < width - 2; x++)
				{
					*target = FilterPixel(row, row, row + width, -1, 1);
					target++;
					row++;
				}
				// The bottom row starts at index width*(height-1)+1; passing row as both middle
				// and bottom stands in for the missing row below.
				target = destination + width * height - width + 1;
				row = source + width * height - width + 1;
				for (int x = 0; x < width - 2; x++)
				{
					*target = FilterPixel(row - width, row, row, -1, 1);
					target++;
					row++;
				}
			}
			else
			{
				target = destination + 1;
				row = source + 1;
				for (int x = 0; x < width - 2; x++)
				{
					*target = FilterPixel(row, row, row, -1, 1);
					target++;
					row++;
				}
			}
		}
		if (width >= 2 && height >= 2)
		{
			// Corners replicate both the missing row and the missing column.
			target = destination;
			row = source;
			*target = FilterPixel(row, row, row + width, 0, 1);
			target = destination + width - 1;
			row = source + width - 1;
			*target = FilterPixel(row, row, row + width, -1, 0);
			target = destination + width * height - width;
			row = source + width * height - width;
			*target = FilterPixel(row - width, row, row, 0, 1);
			target = destination + width * height - 1;
			row = source + width * height - 1;
			*target = FilterPixel(row - width, row, row, -1, 0);
			return;
		}
		if (width == 1 && height == 1)
		{
			*destination = FilterPixel(source, source, source, 0, 0);
			return;
		}
		if (width == 1)
		{
			target = destination;
			row = source;
			*target = FilterPixel(row, row, row + width, 0, 0);
			target = destination + width * height - width;
			row = source + width * height - width;
			*target = FilterPixel(row - width, row, row, 0, 0);
			return;
		}
		// Only a single row of width 2 or more reaches here, so its two end pixels remain.
		target = destination;
		row = source;
		*target = FilterPixel(row, row, row, 0, 1);
		target = destination + width - 1;
		row = source + width - 1;
		*target = FilterPixel(row, row, row, -1, 0);
	}

	private static unsafe uint FilterPixel(uint* top, uint* middle, uint* bottom, int left, int right)
	{
		// Only byte 3 of each pixel is read, and the centre pixel itself takes no part in either
		// gradient.
		int topLeft = ((byte*)(top + left))[3];
		int topCenter = ((byte*)top)[3];
		int topRight = ((byte*)(top + right))[3];
		int middleLeft = ((byte*)(middle + left))[3];
		int middleRight = ((byte*)(middle + right))[3];
		int bottomLeft = ((byte*)(bottom + left))[3];
		int bottomCenter = ((byte*)bottom)[3];
		int bottomRight = ((byte*)(bottom + right))[3];

		// Example with rows uniformly 0, 5 and 10: vertical is 3*10+8*10+3*10=140 and horizontal
		// is 0, while diagonal and antiDiagonal are both 110.
		int vertical = -3 * topLeft - 8 * topCenter - 3 * topRight + 3 * bottomLeft + 8 * bottomCenter + 3 * bottomRight;
		int horizontal = 3 * topLeft - 3 * topRight + 8 * middleLeft - 8 * middleRight + 3 * bottomLeft - 3 * bottomRight;
		byte straightEdge = Magnitude(vertical, horizontal);

		int diagonal = -8 * topLeft - 3 * topCenter - 3 * middleLeft + 3 * middleRight + 3 * bottomCenter + 8 * bottomRight;
		int antiDiagonal = -3 * topCenter - 8 * topRight + 3 * middleLeft - 3 * middleRight + 8 * bottomLeft + 3 * bottomCenter;
		byte diagonalEdge = Magnitude(diagonal, antiDiagonal);

		// The result carries the larger magnitude in byte 3, with the other bytes left zero.
		uint pixel = 0u;
		((byte*)&pixel)[3] = straightEdge < diagonalEdge ? diagonalEdge : straightEdge;
		return pixel;
	}

	private static byte Magnitude(int first, int second)
	{
		if (first < 0)
		{
			first = -first;
		}
		if (second < 0)
		{
			second = -second;
		}
		// The absolute values index SquareTable, and the sum of the two entries is then looked up
		// in SqrtByteTable.
		uint sum = ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second];
		// The sum is capped so that it can be used as an index into SqrtByteTable.
		if (sum > 65535u)
		{
			sum = 65535u;
		}
		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
