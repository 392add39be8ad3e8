using Xunit;

public unsafe class FilterTests
{
	private delegate void EdgeRun(int width, int height, uint* source, uint* destination);

	// A 4 x 3 picture whose byte 3 steps from 0 (columns 0-1) to 5 (columns 2-3), with flat grey
	// colour bytes, which give 0. Columns 0 and 3 are flat within their neighbourhood and get 0.
	// At columns 1 and 2 the straight pair of a side-centre-side kernel is ((2 side + centre) * 5,
	// 0); the diagonal pair is (5 (centre + side), -5 (centre + side)), magnitude
	// round(sqrt(2) * 5 (centre + side)), which wins when a stage also takes the diagonals.
	private static void AssertStepEdge(EdgeRun run, uint strength)
	{
		uint[] source = new uint[12];
		uint[] destination = new uint[12];
		for (int i = 0; i < 12; i++)
			source[i] = (i % 4 < 2 ? 0u : 5u << 24) | 0x00808080u;
		fixed (uint* s = source, d = destination)
			run(4, 3, s, d);
		uint edge = strength << 24;
		for (int y = 0; y < 3; y++)
			Assert.Equal(new uint[] { 0u, edge, edge, 0u }, new uint[] { destination[y * 4], destination[y * 4 + 1], destination[y * 4 + 2], destination[y * 4 + 3] });
	}

	[Fact]
	public void EdgeDetectorStagesFindTheStepWithTheirWeights()
	{
		AssertStepEdge((w, h, s, d) => EdgeDetector.RunInverseTransformStage(w, h, s, d, 0), 130);  // 3-20-3: 26 * 5
		AssertStepEdge((w, h, s, d) => EdgeDetector.RunShiftStage(w, h, s, d, 2), 184);  // 3-23-3 diagonal: sqrt(2) * 130
		AssertStepEdge((w, h, s, d) => EdgeDetector.RunScaleStage(w, h, s, d, 1), 150);  // 3-24-3: 30 * 5
	}

	[Fact]
	public void SobelEdgeFilterSetsFindTheStepAndSetTheFlagForModeZeroOnly()
	{
		bool primary = false;
		AssertStepEdge((w, h, s, d) => SobelEdgeFilter.DispatchOperationSet3(w, h, s, d, 0, ref primary), 30);  // 1-4-1: 6 * 5
		Assert.True(primary);
		AssertStepEdge((w, h, s, d) => SobelEdgeFilter.DispatchOperationSet7(w, h, s, d, 2, ref primary), 134);  // 3-16-3 diagonal: sqrt(2) * 95
		Assert.False(primary);
	}

	[Fact]
	public void SobelEdgeFilter2And3PassesFindTheStep()
	{
		AssertStepEdge((w, h, s, d) => SobelEdgeFilter2.ApplyThirdPassBlock(w, h, s, d, 1), 30);  // 1-4-1: 6 * 5
		AssertStepEdge((w, h, s, d) => SobelEdgeFilter2.ApplyFifthPassBlock(w, h, s, d, 2), 92);  // 3-10-3 diagonal: sqrt(2) * 65
		AssertStepEdge((w, h, s, d) => SobelEdgeFilter3.DispatchWindowTransform(w, h, s, d, 0), 95);  // 3-13-3: 19 * 5
		AssertStepEdge((w, h, s, d) => SobelEdgeFilter3.DispatchColumnTransform(w, h, s, d, 2), 71);  // 3-7-3 diagonal: sqrt(2) * 50
	}

	[Fact]
	public void SobelFilterModesFindTheStep()
	{
		bool flag = false;
		AssertStepEdge((w, h, s, d) => SobelFilter.TransformByMode(w, h, s, d, 0, ref flag), 70);  // 3-8-3: 14 * 5
		AssertStepEdge((w, h, s, d) => SobelFilter.EncodeByMode(w, h, s, d, 2, ref flag), 64);  // 3-6-3 diagonal: sqrt(2) * 45
	}

	// Blue steps from 0 (row 0) to 4 (rows 1-2); alpha stays 0. Mode 1 of set G filters every byte
	// with weights 3, 25, 3: rows 0 and 1 see the step (3*8 + 25*4 = 124), row 2 is flat, and the
	// other bytes stay 0.
	[Fact]
	public void EdgeFilter2ModeOneFiltersEveryByte()
	{
		uint[] source = { 0, 0, 0, 4, 4, 4, 4, 4, 4 };
		uint[] destination = new uint[9];
		bool usedDefault = true;
		fixed (uint* s = source, d = destination)
			EdgeFilter2.ProcessBlocksSetG(3, 3, s, d, 1, ref usedDefault);
		Assert.Equal(new uint[] { 124, 124, 124, 124, 124, 124, 0, 0, 0 }, destination);
		Assert.False(usedDefault);
	}

	// Only the top-left pixel has alpha 6. At the centre the straight pair of the 1-4-1 kernel gives
	// (-6, 6), magnitude 8; the diagonal pair gives (-24, 0), magnitude 24, which mode 2 keeps.
	[Fact]
	public void DiagonalModeKeepsTheStrongerPair()
	{
		uint[] source = new uint[9];
		uint[] straight = new uint[9];
		uint[] both = new uint[9];
		source[0] = 6u << 24;
		bool primary = false;
		fixed (uint* s = source, d1 = straight, d2 = both)
		{
			SobelEdgeFilter.DispatchOperationSet3(3, 3, s, d1, 1, ref primary);
			SobelEdgeFilter.DispatchOperationSet3(3, 3, s, d2, 2, ref primary);
		}
		Assert.Equal(8u << 24, straight[4]);
		Assert.Equal(24u << 24, both[4]);
	}

	// Grey 100 with a centre of 110. Operation 10, mode 0 is ApplySharpen (centre 9, neighbours
	// -1): the centre becomes 9*110 - 800 = 190 and every other pixel, whose neighbourhood holds
	// the centre once, 900 - 810 = 90. With no target the result replaces the source.
	[Fact]
	public void SharpenWithoutTargetWritesBackIntoTheSource()
	{
		uint[] pixels = new uint[9];
		for (int i = 0; i < 9; i++)
			pixels[i] = 0xFF646464u;
		pixels[4] = 0xFF6E6E6Eu;
		fixed (uint* p = pixels)
			EdgeFilter.DispatchOperation(0, 3, 3, p, null, false, 10);
		for (int i = 0; i < 9; i++)
			Assert.Equal(i == 4 ? 0xFFBEBEBEu : 0xFF5A5A5Au, pixels[i]);
	}

	// The same picture through operation 0, mode 1 (ApplySharpen2: centre 19, Step11Table): the
	// centre 19*110 - 800 = 1290 maps to round(1290/11 + 0.5) = 118 and the others
	// 1900 - 810 = 1090 to round(99.09 + 0.5) = 100. A caller's target without copyBack leaves the
	// source as it was.
	[Fact]
	public void ColourSharpenIntoTargetKeepsTheSource()
	{
		uint[] pixels = new uint[9];
		uint[] target = new uint[9];
		for (int i = 0; i < 9; i++)
			pixels[i] = 0xFF646464u;
		pixels[4] = 0xFF6E6E6Eu;
		fixed (uint* p = pixels, t = target)
			EdgeFilter.DispatchOperation(1, 3, 3, p, t, false, 0);
		for (int i = 0; i < 9; i++)
			Assert.Equal(i == 4 ? 0xFF767676u : 0xFF646464u, target[i]);
		Assert.Equal(0xFF6E6E6Eu, pixels[4]);
	}
}
