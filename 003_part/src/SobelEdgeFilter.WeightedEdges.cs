internal sealed unsafe partial class SobelEdgeFilter
{
	// Sets 1..9 of this class run the 1-3-1, 1-2-1, 1-4-1, 1-1-1, 3-10-3 and 3-15-3 .. 3-18-3
	// kernels: mode 0 on byte 3 alone, mode 1 on all four bytes, mode 2 on all four bytes with the
	// diagonal pair as well. These are the members that had no piece; the kernel itself is
	// EdgeDetector.ApplyWeightedEdges. Set 3 has no piece at all: its weights 1, 4, 1 continue the
	// 1-1-1, 1-2-1, 1-3-1 sets, in the order PixelOps.RunLevelFilter numbers them.

	/// <summary>Weights 1, 4, 1 on byte 3 (set 3, mode 0).</summary>
	private static void ApplySobel5(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 1, 4, 3, false);
	}

	/// <summary>Weights 1, 4, 1 on all four bytes (set 3, mode 1).</summary>
	private static void ProcessEdges2(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 1, 4, 0, false);
	}

	/// <summary>Weights 1, 4, 1 on all four bytes, straight and diagonal pairs (set 3, mode 2).</summary>
	private static void ProcessEdges(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 1, 4, 0, true);
	}

	/// <summary>Weights 1, 1, 1 on all four bytes (set 4, mode 1).</summary>
	private static void ApplyEdgeFilter(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 1, 1, 0, false);
	}

	/// <summary>Weights 3, 10, 3 on byte 3 (set 5, mode 0).</summary>
	private static void ApplySobelEdges(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 10, 3, false);
	}

	/// <summary>Weights 3, 15, 3 on byte 3 (set 6, mode 0).</summary>
	private static void ApplySobel7(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 15, 3, false);
	}

	/// <summary>Weights 3, 16, 3 on byte 3 (set 7, mode 0).</summary>
	private static void ApplySobel8(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 16, 3, false);
	}

	/// <summary>Weights 3, 16, 3 on all four bytes, straight and diagonal pairs (set 7, mode 2).</summary>
	private static void ApplyEdgeFilter6(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 16, 0, true);
	}

	/// <summary>Weights 3, 17, 3 on byte 3 (set 8, mode 0).</summary>
	private static void ApplySobel9(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 17, 3, false);
	}
}
