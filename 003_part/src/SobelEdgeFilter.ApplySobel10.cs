/*
 * Builds an edge image by giving every pixel in the destination a gradient strength worked out
 * from its 3x3 neighbourhood in the source, with each of the four bytes of a packed 32-bit pixel
 * handled on its own. ApplySobel10 checks its arguments, then calls FilterPixel exactly once per
 * pixel: interior first, then side columns, top and bottom rows, and corners. FilterPixel clamps
 * neighbour coordinates to the image, so the same per-pixel code also serves the border pixels.
 */
using System.Security;

using System.Security.Permissions;



using System.Drawing.Drawing2D;

using System.Drawing.Imaging;

using System.Windows.Forms;




internal sealed partial class SobelEdgeFilter
{
	private static unsafe void ApplySobel10(int width, int height, uint* source, uint* destination)
	{
		// Both buffers are read as width*height pixels in row-major order, so any non-positive
		// size or null pointer is rejected before indexing.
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

		// Interior pixels.
		for (int y = 1; y < height - 1; y++)
		{
			for (int x = 1; x < width - 1; x++)
			{
				FilterPixel(width, height, source, destination, x, y);
			}
		}

		// Left and right columns without the corners.
		if (height >= 3)
		{
			for (int y = 1; y < height - 1; y++)
			{
				FilterPixel(width, height, source, destination, 0, y);
			}
			if (width >= 2)
			{
				for (int y = 1; y < height - 1; y++)
				{
					FilterPixel(width, height, source, destination, width - 1, y);
				}
			}
		}

		// Top and bottom rows without the corners.
		if (width >= 3)
		{
			for (int x = 1; x < width - 1; x++)
			{
				FilterPixel(width, height, source, destination, x, 0);
			}
			if (height >= 2)
			{
				for (int x = 1; x < width - 1; x++)
				{
					FilterPixel(width, height, source, destination, x, height - 1);
				}
			}
		}

		// Corners.
		FilterPixel(width, height, source, destination, 0, 0);
		if (width >= 2)
		{
			FilterPixel(width, height, source, destination, width - 1, 0);
		}
		if (height >= 2)
		{
			FilterPixel(width, height, source, destination, 0, height - 1);
		}
		if (width >= 2 && height >= 2)
		{
			FilterPixel(width, height, source, destination, width - 1, height - 1);
		}
	}

	private static unsafe void FilterPixel(int width, int height, uint* source, uint* destination, int x, int y)
	{
		// Clamping makes an edge pixel its own neighbour; with width 1, leftX and rightX both
		// equal x, so the horizontal sum is always 0.
		int leftX = x > 0 ? x - 1 : 0;
		int rightX = x < width - 1 ? x + 1 : width - 1;
		int upperY = y > 0 ? y - 1 : 0;
		int lowerY = y < height - 1 ? y + 1 : height - 1;

		byte* topLeft = (byte*)(source + upperY * width + leftX);
		byte* top = (byte*)(source + upperY * width + x);
		byte* topRight = (byte*)(source + upperY * width + rightX);
		byte* left = (byte*)(source + y * width + leftX);
		byte* right = (byte*)(source + y * width + rightX);
		byte* bottomLeft = (byte*)(source + lowerY * width + leftX);
		byte* bottom = (byte*)(source + lowerY * width + x);
		byte* bottomRight = (byte*)(source + lowerY * width + rightX);

		uint result = 0u;
		// Writing through a byte pointer puts each channel result in the same in-memory byte
		// position it was read from.
		byte* resultBytes = (byte*)(&result);
		for (int channel = 0; channel < 4; channel++)
		{
			// With weights 3, 18 and 3, each sum stays within ±6120, since 24*255 = 6120.
			int vertical = -3 * topLeft[channel] - 18 * top[channel] - 3 * topRight[channel]
				+ 3 * bottomLeft[channel] + 18 * bottom[channel] + 3 * bottomRight[channel];
			int horizontal = 3 * topLeft[channel] - 3 * topRight[channel]
				+ 18 * left[channel] - 18 * right[channel]
				+ 3 * bottomLeft[channel] - 3 * bottomRight[channel];
			if (vertical < 0)
			{
				vertical = -vertical;
			}
			if (horizontal < 0)
			{
				horizontal = -horizontal;
			}
			uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
			// The sum of two squares is capped at 65535 before it indexes SqrtByteTable.
			if (magnitude > 65535u)
			{
				magnitude = 65535u;
			}
			resultBytes[channel] = ImageLookupTables.SqrtByteTable[(int)magnitude];
		}
		destination[y * width + x] = result;
	}
}
