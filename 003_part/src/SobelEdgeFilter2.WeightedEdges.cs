internal sealed unsafe partial class SobelEdgeFilter2
{
	// The passes of this class run, on byte 3 alone, the kernels of SobelEdgeFilter's sets 1..9
	// (1-3-1, 1-2-1, 1-4-1, 1-1-1, 3-10-3, 3-15-3 .. 3-18-3): modes 0 and 1 the straight pair,
	// mode 2 the straight and diagonal pairs. These are the members that had no piece; the kernel
	// itself is EdgeDetector.ApplyWeightedEdges.

	/// <summary>Weights 1, 3, 1 (first pass, modes 0 and 1).</summary>
	private static void DetectEdges2(int width, int height, uint* source, uint* target)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, target, 1, 3, 3, false);
	}

	/// <summary>Weights 1, 2, 1 with the diagonal pair (second pass, mode 2).</summary>
	private static void ApplySobel8(int width, int height, uint* source, uint* target)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, target, 1, 2, 3, true);
	}

	/// <summary>Weights 1, 4, 1 (third pass, modes 0 and 1).</summary>
	private static void ApplySobel4(int width, int height, uint* source, uint* target)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, target, 1, 4, 3, false);
	}

	/// <summary>Weights 1, 4, 1 with the diagonal pair (third pass, mode 2).</summary>
	private static void ApplySobel6(int width, int height, uint* source, uint* target)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, target, 1, 4, 3, true);
	}

	/// <summary>Weights 3, 10, 3 (fifth pass, modes 0 and 1).</summary>
	private static void ApplySobel3(int width, int height, uint* source, uint* target)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, target, 3, 10, 3, false);
	}

	/// <summary>Weights 3, 10, 3 with the diagonal pair (fifth pass, mode 2).</summary>
	private static void ApplySobel7(int width, int height, uint* source, uint* target)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, target, 3, 10, 3, true);
	}

	/// <summary>Weights 3, 16, 3 with the diagonal pair (seventh pass, mode 2).</summary>
	private static void ApplySobel5(int width, int height, uint* source, uint* target)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, target, 3, 16, 3, true);
	}

	/// <summary>Weights 3, 17, 3 (eighth pass, modes 0 and 1).</summary>
	private static void DetectEdges(int width, int height, uint* source, uint* target)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, target, 3, 17, 3, false);
	}

	/// <summary>Weights 3, 18, 3 with the diagonal pair (ninth pass, mode 2).</summary>
	private static void ApplyEdgeFilter3(int width, int height, uint* source, uint* target)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, target, 3, 18, 3, true);
	}
}
