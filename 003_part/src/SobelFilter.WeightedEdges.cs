internal sealed unsafe partial class SobelFilter
{
	// The modes of this class run the 3-6-3 .. 3-14-3 kernels (3-10-3 is SobelEdgeFilter's):
	// mode 0 on byte 3 alone, mode 1 on all four bytes, mode 2 on all four bytes with the diagonal
	// pair as well. These are the members that had no piece; the kernel itself is
	// EdgeDetector.ApplyWeightedEdges.

	/// <summary>Weights 3, 6, 3 on byte 3 (EncodeByMode, mode 0).</summary>
	private static void ApplySobelFilter4(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 6, 3, false);
	}

	/// <summary>Weights 3, 7, 3 on all four bytes, straight and diagonal pairs (DecodeByMode, mode 2).</summary>
	private static void ApplyEdgeFilter4(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 7, 0, true);
	}

	/// <summary>Weights 3, 8, 3 on byte 3 (TransformByMode, mode 0).</summary>
	private static void ComputeSobelMagnitude(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 8, 3, false);
	}

	/// <summary>Weights 3, 13, 3 on byte 3 (MeasureByMode, mode 0).</summary>
	private static void ApplyEdgeFilter(int width, int height, uint* source, uint* destination)
	{
		EdgeDetector.ApplyWeightedEdges(width, height, source, destination, 3, 13, 3, false);
	}
}
