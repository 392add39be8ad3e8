using Xunit;

public class Part001Tests
{
	// BlitDispatch pads with padColor only when the source is smaller than the region; the split
	// takes columns left of sourceWidth/2 from processed and the rest from original.
	[Fact]
	public unsafe void BlitDispatch_PadsOnlyWhenTheSourceIsSmallerThanTheRegion()
	{
		uint[] original = { 1, 2, 3, 4, 5, 6 };
		uint[] processed = { 10, 20, 30, 40, 50, 60 };
		uint[] padded = new uint[12];
		uint[] unpadded = { 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7 };
		fixed (uint* dst = padded, orig = original, proc = processed)
		{
			BandInterleaver.BlitDispatch(3, 4, dst, orig, 9u, 3, 2, 3, 4, proc);
		}
		fixed (uint* dst = unpadded, orig = original, proc = processed)
		{
			BandInterleaver.BlitDispatch(3, 4, dst, orig, 9u, 3, 2, 3, 2, proc);
		}
		Assert.Equal(new uint[] { 9, 9, 9, 10, 2, 3, 40, 5, 6, 9, 9, 9 }, padded);
		Assert.Equal(new uint[] { 7, 7, 7, 10, 2, 3, 40, 5, 6, 7, 7, 7 }, unpadded);
	}

	// A background larger than the target is cropped around its centre, and splitColumn counts
	// background columns: 4x3 background on a 2x1 target starts at row 1, column 1.
	[Fact]
	public unsafe void BlitMaskedKeyed_CropsTheBackgroundAroundItsCentre()
	{
		uint[] background = new uint[12];
		for (int i = 0; i < background.Length; i++)
		{
			background[i] = 100u + (uint)i;
		}
		uint[] source = { 1, 2 };
		uint[] target = new uint[2];
		fixed (uint* dst = target, src = source, bg = background)
		{
			BandInterleaver.BlitMaskedKeyed(2, 1, dst, src, false, 0u, 4, 3, bg, 2u);
		}
		Assert.Equal(new uint[] { 105, 2 }, target);
	}

	// Content smaller than the buffer on both axes: top row, side columns of the content rows only,
	// bottom row; nothing past the 4x4 buffer is written.
	[Fact]
	public unsafe void PadWithColor_PadsAroundCentredContentWithinTheBuffer()
	{
		uint[] pixels = new uint[24];
		for (int i = 16; i < pixels.Length; i++)
		{
			pixels[i] = 5;
		}
		bool changed = false;
		fixed (uint* p = pixels)
		{
			BandInterleaver.PadWithColor(4, 4, p, 2, 2, 9u, ref changed);
		}
		Assert.True(changed);
		Assert.Equal(new uint[] { 9, 9, 9, 9, 9, 0, 0, 9, 9, 0, 0, 9, 9, 9, 9, 9, 5, 5, 5, 5, 5, 5, 5, 5 }, pixels);
	}
}
