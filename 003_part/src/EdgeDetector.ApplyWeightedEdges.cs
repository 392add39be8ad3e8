using System;

internal sealed unsafe partial class EdgeDetector
{
	// The edge kernels of this class and of SobelFilter, SobelEdgeFilter(2, 3) and EdgeFilter2 are
	// one family: a 3x3 gradient pair weighted side/centre/side (1-1-1 up to 3-26-3), on byte 3
	// alone or on all four bytes, and with or without the diagonal pair (the larger magnitude
	// wins). The routines below are the members of the family that had no piece.

	/// <summary>Weights 3, 20, 3 on byte 3 (partner of Apply, EdgeDetector.Apply.cs).</summary>
	private static void ComputeEdges2(int width, int height, uint* source, uint* destination)
	{
		ApplyWeightedEdges(width, height, source, destination, 3, 20, 3, false);
	}

	/// <summary>Weights 3, 23, 3 on byte 3.</summary>
	private static void ApplySobel2(int width, int height, uint* source, uint* destination)
	{
		ApplyWeightedEdges(width, height, source, destination, 3, 23, 3, false);
	}

	/// <summary>Weights 3, 23, 3 on byte 3, straight and diagonal pairs.</summary>
	private static void ComputeEdgeMap(int width, int height, uint* source, uint* destination)
	{
		ApplyWeightedEdges(width, height, source, destination, 3, 23, 3, true);
	}

	/// <summary>Weights 3, 24, 3 on byte 3.</summary>
	private static void ApplyScharrFilter(int width, int height, uint* source, uint* destination)
	{
		ApplyWeightedEdges(width, height, source, destination, 3, 24, 3, false);
	}

	/// <summary>Weights 3, 24, 3 on byte 3, straight and diagonal pairs.</summary>
	private static void ApplySobelEdgeFilter(int width, int height, uint* source, uint* destination)
	{
		ApplyWeightedEdges(width, height, source, destination, 3, 24, 3, true);
	}

	/// <summary>
	/// Writes an edge strength for every pixel of a width x height image. Both buffers hold width *
	/// height pixels and must not overlap. Bytes firstChannel..3 of each pixel are filtered
	/// separately (3: byte 3 only, the other bytes of the output stay 0; 0: all four). The
	/// vertical gradient is the bottom row minus the top row weighted side, centre, side, the
	/// horizontal one the left column minus the right column. With diagonals, the same weights
	/// are laid along both diagonals and the larger of the two magnitudes is kept. Neighbours
	/// outside the image repeat the nearest edge pixel, so a flat image gives 0 everywhere.
	/// </summary>
	internal static void ApplyWeightedEdges(int width, int height, uint* source, uint* destination, int side, int centre, int firstChannel, bool diagonals)
	{
		if (width < 1)
			throw new InvalidArgumentException();
		if (height < 1)
			throw new InvalidArgumentException();
		if (source == null)
			throw new InvalidArgumentException();
		if (destination == null)
			throw new InvalidArgumentException();

		for (int y = 0; y < height; y++)
		{
			byte* top = (byte*)(source + (y > 0 ? y - 1 : 0) * width);
			byte* middle = (byte*)(source + y * width);
			byte* bottom = (byte*)(source + (y < height - 1 ? y + 1 : y) * width);
			for (int x = 0; x < width; x++)
			{
				int left = (x > 0 ? x - 1 : 0) << 2;
				int column = x << 2;
				int right = (x < width - 1 ? x + 1 : x) << 2;
				uint pixel = 0u;
				byte* channels = (byte*)&pixel;
				for (int c = firstChannel; c < 4; c++)
				{
					int tl = top[left + c], t = top[column + c], tr = top[right + c];
					int l = middle[left + c], r = middle[right + c];
					int bl = bottom[left + c], b = bottom[column + c], br = bottom[right + c];
					byte strength = WeightedMagnitude(side * (bl + br - tl - tr) + centre * (b - t), side * (tl + bl - tr - br) + centre * (l - r));
					if (diagonals)
					{
						byte slanted = WeightedMagnitude(centre * (br - tl) + side * (r + b - t - l), centre * (bl - tr) + side * (l + b - t - r));
						if (slanted > strength)
							strength = slanted;
					}
					channels[c] = strength;
				}
				destination[y * width + x] = pixel;
			}
		}
	}

	/// <summary>
	/// Square root of the sum of squares through the tables. With weights summing to at most 32,
	/// each |gradient| is at most 8160, inside SquareTable; the sum is capped at 65535 for
	/// SqrtByteTable.
	/// </summary>
	private static byte WeightedMagnitude(int first, int second)
	{
		uint sum = ImageLookupTables.SquareTable[Math.Abs(first)] + ImageLookupTables.SquareTable[Math.Abs(second)];
		if (sum > 65535u)
			sum = 65535u;
		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
