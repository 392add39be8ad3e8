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

	// Cropping a 4x3 source to 2x1 takes row 1, columns 1 and 2 of both buffers: original is
	// read at the same crop as processed, not from its start.
	[Fact]
	public unsafe void BlitDispatch_CropsOriginalAndProcessedAlike()
	{
		uint[] original = new uint[12];
		uint[] processed = new uint[12];
		for (int i = 0; i < 12; i++)
		{
			original[i] = 100u + (uint)i;
			processed[i] = 200u + (uint)i;
		}
		uint[] target = new uint[2];
		fixed (uint* dst = target, orig = original, proc = processed)
		{
			BandInterleaver.BlitDispatch(2, 1, dst, orig, 9u, 4, 3, 2, 1, proc);
		}
		Assert.Equal(new uint[] { 205, 106 }, target);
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

	// Nine tiles in the two-column layout on a canvas shorter than five tiles (10x14, 4x4 tiles,
	// 6 rows short): the ninth tile still ends inside the buffer, nothing past it is written.
	[Fact]
	public unsafe void SynthesizeFullTile_WritesNothingPastTheBufferWhenTilesDoNotFit()
	{
		uint[] pixels = new uint[10 * 14 + 20];
		for (int i = 10 * 14; i < pixels.Length; i++)
		{
			pixels[i] = 5;
		}
		uint[] tiles = new uint[9 * 16];
		for (int i = 0; i < tiles.Length; i++)
		{
			tiles[i] = 7;
		}
		fixed (uint* p = pixels, t = tiles)
		{
			BandInterleaver.SynthesizeFullTile(10, 14, p, t, t + 16, t + 32, t + 48, t + 64, t + 80, t + 96, t + 112, t + 128, false, 0u, 4, 4);
		}
		for (int i = 10 * 14; i < pixels.Length; i++)
		{
			Assert.Equal(5u, pixels[i]);
		}
	}

	// The 5x5 layout spaces its columns evenly: a 200-wide canvas with 30x30 tiles has margin 7
	// and four gaps of 9, so the first row of tiles starts at x = 7, 46, 85, 124, 163.
	[Fact]
	public unsafe void InterleaveTiles26_SpacesTheColumnsEvenly()
	{
		uint[] pixels = new uint[200 * 150];
		uint[] tiles = new uint[25 * 900];
		for (int i = 0; i < tiles.Length; i++)
		{
			tiles[i] = (uint)(i / 900 + 1);
		}
		fixed (uint* p = pixels, t = tiles)
		{
			BandInterleaver.InterleaveTiles26(200, 150, p,
				t, t + 900, t + 1800, t + 2700, t + 3600, t + 4500, t + 5400, t + 6300, t + 7200, t + 8100,
				t + 9000, t + 9900, t + 10800, t + 11700, t + 12600, t + 13500, t + 14400, t + 15300, t + 16200, t + 17100,
				t + 18000, t + 18900, t + 19800, t + 20700, t + 21600,
				true, 0u, 30, 30);
		}
		Assert.Equal(new uint[] { 0, 1, 0, 2, 0, 3, 0, 4, 0, 5, 0 },
			new uint[] { pixels[6], pixels[7], pixels[45], pixels[46], pixels[84], pixels[85], pixels[123], pixels[124], pixels[162], pixels[163], pixels[193] });
	}
}
