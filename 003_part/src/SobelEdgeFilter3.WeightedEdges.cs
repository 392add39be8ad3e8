internal sealed unsafe partial class SobelEdgeFilter3
{
	// The transforms of this class run, on byte 3 alone, the kernels of SobelFilter (3-6-3 ..
	// 3-14-3): modes 0 and 1 the straight pair, mode 2 the straight and diagonal pairs. These are
	// the members that had no piece; the kernel itself is EdgeDetector.ApplyWeightedEdges.

	/// <summary>Weights 3, 6, 3 with the diagonal pair (row transform, mode 2).</summary>
	private static void ApplySobelFilter2(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 6, 3, true);
	}

	/// <summary>Weights 3, 12, 3 with the diagonal pair (plane transform, mode 2).</summary>
	private static void ApplySobel6(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 12, 3, true);
	}

	/// <summary>Weights 3, 13, 3 (window transform, modes 0 and 1).</summary>
	private static void ApplySobelEdges(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 13, 3, false);
	}

	/// <summary>Weights 3, 13, 3 with the diagonal pair (window transform, mode 2).</summary>
	private static void ComputeEdgeMap(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 13, 3, true);
	}
}
