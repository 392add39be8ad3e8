internal sealed unsafe partial class EdgeFilter2
{
	// Set A..H of this class run the 3-19-3 .. 3-26-3 kernels: mode 0 on byte 3 alone, mode 1 on
	// all four bytes, mode 2 on all four bytes with the diagonal pair as well. These are the
	// members that had no piece; the kernel itself is EdgeDetector.ApplyWeightedEdges.

	/// <summary>Weights 3, 19, 3 on byte 3 (set A, mode 0).</summary>
	private static void ApplyEdgeDetection(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 19, 3, false);
	}

	/// <summary>Weights 3, 21, 3 on all four bytes, straight and diagonal pairs (set C, mode 2).</summary>
	private static void DetectEdges(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 21, 0, true);
	}

	/// <summary>Weights 3, 23, 3 on byte 3 (set E, mode 0).</summary>
	private static void ComputeEdges(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 23, 3, false);
	}

	/// <summary>Weights 3, 25, 3 on byte 3 (set G, mode 0).</summary>
	private static void ApplyEdgeFilter2(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 25, 3, false);
	}

	/// <summary>Weights 3, 25, 3 on all four bytes (set G, mode 1).</summary>
	private static void ApplySobel4(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 25, 0, false);
	}

	/// <summary>Weights 3, 26, 3 on byte 3 (set H, mode 0).</summary>
	private static void ApplyEdgeFilter3(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 26, 3, false);
	}
}
