internal sealed partial class SobelFilter
{
	/// <summary>
	/// Computes the edge strength of the alpha channel of every source pixel with a 3x3 kernel
	/// (weights 3, 14, 3) and stores it as the alpha byte of the matching target pixel.
	/// Neighbours outside the image are replaced by the nearest pixel on the border.
	/// </summary>
	private static unsafe void ApplySobel(int width, int height, uint* source, uint* target)
	{
		// Rejects empty dimensions and null buffers before any pointer is read; both buffers are
		// indexed as width * height pixels.
		if (width < 1 || height < 1 || source == null || target == null)
		{
			throw new InvalidArgumentException();
		}

		// Interior pixels have all eight neighbours inside the image, so no clamping takes effect
		// here.
		if (width >= 3 && height >= 3)
		{
			for (int y = 1; y < height - 1; y++)
			{
				for (int x = 1; x < width - 1; x++)
				{
					ComputeEdgeAlpha(width, height, source, target, x, y);
				}
			}
		}

		// Left and right edge columns, excluding corners; the width >= 2 check keeps a
		// one-pixel-wide image from computing column 0 twice.
		if (height >= 3)
		{
			for (int y = 1; y < height - 1; y++)
			{
				ComputeEdgeAlpha(width, height, source, target, 0, y);
			}
			if (width >= 2)
			{
				for (int y = 1; y < height - 1; y++)
				{
					ComputeEdgeAlpha(width, height, source, target, width - 1, y);
				}
			}
		}

		// Top and bottom rows, excluding corners, mirroring the column pass above.
		if (width >= 3)
		{
			for (int x = 1; x < width - 1; x++)
			{
				ComputeEdgeAlpha(width, height, source, target, x, 0);
			}
			if (height >= 2)
			{
				for (int x = 1; x < width - 1; x++)
				{
					ComputeEdgeAlpha(width, height, source, target, x, height - 1);
				}
			}
		}

		// With at least 2x2 pixels the four corners are distinct, and together with the passes
		// above every pixel has been written.
		if (width >= 2 && height >= 2)
		{
			ComputeEdgeAlpha(width, height, source, target, 0, 0);
			ComputeEdgeAlpha(width, height, source, target, width - 1, 0);
			ComputeEdgeAlpha(width, height, source, target, 0, height - 1);
			ComputeEdgeAlpha(width, height, source, target, width - 1, height - 1);
			return;
		}

		if (width == 1 && height == 1)
		{
			ComputeEdgeAlpha(width, height, source, target, 0, 0);
			return;
		}

		// Single column: its interior was covered by the column pass, so only its two ends remain.
		if (width == 1)
		{
			ComputeEdgeAlpha(width, height, source, target, 0, 0);
			ComputeEdgeAlpha(width, height, source, target, 0, height - 1);
			return;
		}

		ComputeEdgeAlpha(width, height, source, target, 0, 0);
		ComputeEdgeAlpha(width, height, source, target, width - 1, 0);
	}

	private static unsafe void ComputeEdgeAlpha(int width, int height, uint* source, uint* target, int x, int y)
	{
		// Clamping repeats the border pixel, so at x = 0 the left and centre samples are
		// identical.
		int left = x > 0 ? x - 1 : 0;
		int right = x < width - 1 ? x + 1 : x;
		uint* top = source + (y > 0 ? y - 1 : 0) * width;
		uint* middle = source + y * width;
		uint* bottom = source + (y < height - 1 ? y + 1 : y) * width;

		// Reads byte 3 of each 32-bit pixel, the same byte that is written to the target.
		int topLeft = ((byte*)(top + left))[3];
		int topCenter = ((byte*)(top + x))[3];
		int topRight = ((byte*)(top + right))[3];
		int middleLeft = ((byte*)(middle + left))[3];
		int middleRight = ((byte*)(middle + right))[3];
		int bottomLeft = ((byte*)(bottom + left))[3];
		int bottomCenter = ((byte*)(bottom + x))[3];
		int bottomRight = ((byte*)(bottom + right))[3];

		// Each absolute sum reaches at most 3 * 510 + 14 * 255 = 5100, for example a full alpha
		// step from 255 to 0 between rows.
		int vertical = 3 * (bottomLeft + bottomRight - topLeft - topRight) + 14 * (bottomCenter - topCenter);
		int horizontal = 3 * (topLeft + bottomLeft - topRight - bottomRight) + 14 * (middleLeft - middleRight);
		if (vertical < 0)
		{
			vertical = -vertical;
		}
		if (horizontal < 0)
		{
			horizontal = -horizontal;
		}

		uint magnitude = (uint)(ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal]);
		// Clamping keeps the sum of squares a valid index from 0 to 65535; that 5100 step squares
		// to 26,010,000 and becomes 65535.
		if (magnitude > 65535)
		{
			magnitude = 65535;
		}

		// Starting from zero clears the other three bytes of the target pixel.
		uint pixel = 0;
		((byte*)&pixel)[3] = ImageLookupTables.SqrtByteTable[(int)magnitude];
		*(target + y * width + x) = pixel;
	}
}
