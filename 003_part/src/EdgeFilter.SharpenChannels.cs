using System;

internal sealed unsafe partial class EdgeFilter
{
	/// <summary>
	/// Colour partner of FilterPixels (EdgeFilter.FilterPixels.cs): the same 3x3 kernel, centre 19 and each of
	/// the eight neighbours -1, run on bytes 0-2 of every pixel separately, with byte 3 set to 255.
	/// A flat area gives 19v - 8v = 11v, which Step11Table maps back to about v.
	/// </summary>
	private static void ApplySharpen2(int width, int height, uint* source, uint* target, bool copyBack)
	{
		SharpenChannels(width, height, source, target, copyBack, 19, ImageLookupTables.Step11Table);
	}

	/// <summary>
	/// Colour partner of ProcessImage (EdgeFilter.ProcessImage.cs): centre 10, neighbours -1, so a flat area
	/// gives 2v, which Step2Table maps back to about v.
	/// </summary>
	private static void ApplyEdgeFilter3(int width, int height, uint* source, uint* target, bool copyBack)
	{
		SharpenChannels(width, height, source, target, copyBack, 10, ImageLookupTables.Step2Table);
	}

	/// <summary>
	/// Runs the centre-weighted 3x3 kernel on bytes 0-2 of a width x height image. Neighbours
	/// outside the image repeat the nearest edge pixel. Each sum is clamped to 0..(centre - 8) *
	/// 255 and looked up in the StepN table with N = centre - 8. Results go to target, or to a
	/// pooled block when target is null; a pooled block is always copied back into source, a
	/// caller's target only when copyBack is set. Target must not overlap source.
	/// </summary>
	private static void SharpenChannels(int width, int height, uint* source, uint* target, bool copyBack, int centre, byte* table)
	{
		if (width < 1)
			throw new InvalidArgumentException();
		if (height < 1)
			throw new InvalidArgumentException();
		if (source == null)
			throw new InvalidArgumentException();

		PooledBlock block = null;
		try
		{
			int count = width * height;
			uint* output = target;
			if (output == null)
			{
				// The byte size rounded up to a multiple of 4096, as in the other pieces.
				block = BlockAllocator.AllocateStandardBytes(count << 2 >> 12 << 12 == count << 2 ? count << 2 : (count << 2 >> 12 << 12) + 4096, false);
				if (block == null)
					throw new AbortException();
				output = (uint*)block.baseAddress;
			}

			int limit = (centre - 8) * 255;
			uint pixel = 0u;
			byte* pixelBytes = (byte*)&pixel;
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
					for (int c = 0; c < 3; c++)
					{
						int value = centre * middle[column + c]
							- top[left + c] - top[column + c] - top[right + c]
							- middle[left + c] - middle[right + c]
							- bottom[left + c] - bottom[column + c] - bottom[right + c];
						// Negative sums become 0 and sums above the limit become the limit.
						value = ~(value >> 31) & value;
						int mask = (limit - value) >> 31;
						value = (~mask & value) | (mask & limit);
						pixelBytes[c] = table[value];
					}
					pixelBytes[3] = 255;
					output[y * width + x] = pixel;
				}
			}

			// A pooled block is returned below, so its result must reach source first.
			if (copyBack || block != null)
			{
				for (int i = 0; i < count; i++)
					source[i] = output[i];
			}
			if (block != null)
			{
				block.Dispose();
				block = null;
			}
		}
		catch (Exception ex)
		{
			if (block != null)
			{
				block.Dispose();
				block = null;
			}
			throw new LookupMissException(ex);
		}
	}
}
