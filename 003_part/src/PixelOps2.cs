using System;

/// <summary>
/// Histogram kernels for LevelsProcessor and PixelBuffer. A histogram is 256 uint entries, one per
/// channel value. Levels follow the curve tables of ImageLookupTables: a "low" value is a row of
/// LinearCurveTable (0 leaves the pixels as they are) and a "high" or ranged value runs from 0 to
/// 8190 around the neutral 4095, picking shade rows below it and highlight rows above it.
/// </summary>
internal static class PixelOps2
{
	/// <summary>
	/// Counts byte 0 (the grey level of a grey picture) of every pixel into histogram.
	/// </summary>
	internal static unsafe void CountGrayHistogram(int width, int height, uint* pixels, uint* histogram)
	{
		if (pixels == null || histogram == null)
		{
			throw new InvalidArgumentException();
		}
		if (width < 1 || height < 1)
		{
			throw new InvalidArgumentException();
		}
		int count = width * height;
		for (int i = 0; i < 256; i++)
		{
			histogram[i] = 0u;
		}
		for (int i = 0; i < count; i++)
		{
			histogram[pixels[i] & 255u]++;
		}
	}

	/// <summary>
	/// Counts red (byte 2), green (byte 1) and blue (byte 0) into three histograms.
	/// </summary>
	internal static unsafe void CountRgbHistograms(int width, int height, uint* pixels, uint* red, uint* green, uint* blue)
	{
		if (pixels == null || red == null || green == null || blue == null)
		{
			throw new InvalidArgumentException();
		}
		if (width < 1 || height < 1)
		{
			throw new InvalidArgumentException();
		}
		int count = width * height;
		uint pixel = 0u;
		for (int i = 0; i < 256; i++)
		{
			red[i] = 0u;
			green[i] = 0u;
			blue[i] = 0u;
		}
		for (int i = 0; i < count; i++)
		{
			pixel = pixels[i];
			red[(pixel >> 16) & 255u]++;
			green[(pixel >> 8) & 255u]++;
			blue[pixel & 255u]++;
		}
	}

	/// <summary>
	/// Finds the ranged level (0 to 8190) whose curve brings the mean of histogram closest to the
	/// mean of target. An empty histogram or target gives the neutral 4095.
	/// </summary>
	internal static unsafe void FindMatchingLevel(uint* target, uint* histogram, ref uint level)
	{
		if (target == null || histogram == null)
		{
			throw new InvalidArgumentException();
		}
		double goal = Mean(target, null);
		if (goal < 0.0 || Mean(histogram, null) < 0.0)
		{
			level = 4095u;
			return;
		}
		level = (uint)FindRangedLevel(histogram, null, goal);
	}

	/// <summary>
	/// Grey form of the auto-level bounds: byte 0 of each pixel is measured, with no share of the
	/// pixels ignored at the ends.
	/// </summary>
	internal static unsafe void FindGrayAutoLevels(int width, int height, uint* pixels, object scratch, ref uint low, ref uint high)
	{
		uint* histogram = stackalloc uint[256];
		PixelOps2.CountGrayHistogram(width, height, pixels, histogram);
		Bounds(histogram, (uint)(width * height), 0u, ref low, ref high);
	}

	/// <summary>
	/// Colour form: each channel gets its own bounds. tolerance is the share of the pixels, in
	/// thousandths, that may be cut off at each end of a channel before its range is measured.
	/// </summary>
	internal static unsafe void FindColorAutoLevels(int width, int height, uint* pixels, object redScratch, ref uint redLow, ref uint redHigh, object greenScratch, ref uint greenLow, ref uint greenHigh, object blueScratch, ref uint blueLow, ref uint blueHigh, uint tolerance)
	{
		uint* red = stackalloc uint[256];
		uint* green = stackalloc uint[256];
		uint* blue = stackalloc uint[256];
		PixelOps2.CountRgbHistograms(width, height, pixels, red, green, blue);
		uint total = (uint)(width * height);
		Bounds(red, total, tolerance, ref redLow, ref redHigh);
		Bounds(green, total, tolerance, ref greenLow, ref greenHigh);
		Bounds(blue, total, tolerance, ref blueLow, ref blueHigh);
	}

	/// <summary>
	/// low stretches the measured range about 128 until one end reaches 0 or 255 (0 when the gain
	/// would be 1.05 or less, or the range is under 8 values). high then moves the middle of the
	/// stretched range to 128 (4095 when it is already within 8 of it, or the range is under 8
	/// values), with a curve that keeps 0 and 255; so a picture that spans the whole range, such
	/// as a sketch on white paper, is left as it is.
	/// </summary>
	private static unsafe void Bounds(uint* histogram, uint total, uint tolerance, ref uint low, ref uint high)
	{
		ulong cut = (ulong)total * tolerance / 1000UL;
		ulong sum = 0UL;
		int darkest = 0;
		int brightest = 255;
		byte* table = null;
		for (darkest = 0; darkest < 255; darkest++)
		{
			sum += histogram[darkest];
			if (sum > cut)
			{
				break;
			}
		}
		sum = 0UL;
		for (brightest = 255; brightest > 0; brightest--)
		{
			sum += histogram[brightest];
			if (sum > cut)
			{
				break;
			}
		}
		low = 0u;
		if (brightest - darkest >= 8)
		{
			double gain = double.MaxValue;
			if (darkest < 128)
			{
				gain = 128.0 / (128 - darkest);
			}
			if (brightest > 128)
			{
				gain = Math.Min(gain, 127.0 / (brightest - 128));
			}
			if (gain > 1.05 && gain != double.MaxValue)
			{
				low = (uint)Math.Min(4095.0, Math.Floor(gain / 0.005));
			}
		}
		if (low != 0u)
		{
			table = ImageLookupTables.LinearCurveTable + (int)(low << 8);
		}
		uint* ends = stackalloc uint[256];
		for (int i = 0; i < 256; i++)
		{
			ends[i] = 0u;
		}
		ends[darkest]++;
		ends[brightest]++;
		double mean = Mean(ends, table);
		if (brightest - darkest < 8 || Math.Abs(mean - 128.0) <= 8.0)
		{
			high = 4095u;
			return;
		}
		high = (uint)Math.Min(Math.Max(FindRangedLevel(ends, table, 128.0), 9), 6654);
	}

	/// <summary>
	/// Mean value of histogram, read through table when one is given; -1 when it is empty.
	/// </summary>
	private static unsafe double Mean(uint* histogram, byte* table)
	{
		double count = 0.0;
		double sum = 0.0;
		for (int i = 0; i < 256; i++)
		{
			count += histogram[i];
			sum += (double)histogram[i] * (table == null ? i : table[i]);
		}
		return count == 0.0 ? -1.0 : sum / count;
	}

	/// <summary>
	/// Binary search over the ranged levels, whose curves grow brighter with the level. The
	/// histogram is first read through table when one is given.
	/// </summary>
	private static unsafe int FindRangedLevel(uint* histogram, byte* table, double goal)
	{
		uint* mapped = stackalloc uint[256];
		for (int i = 0; i < 256; i++)
		{
			mapped[i] = 0u;
		}
		for (int i = 0; i < 256; i++)
		{
			mapped[table == null ? i : table[i]] += histogram[i];
		}
		int lower = 0;
		int upper = SpriteOps.RangedTableMax;
		while (lower < upper)
		{
			int middle = (lower + upper) >> 1;
			if (Mean(mapped, RangedRow(middle)) < goal)
			{
				lower = middle + 1;
			}
			else
			{
				upper = middle;
			}
		}
		return lower;
	}

	private static unsafe byte* RangedRow(int level)
	{
		if (level >= SpriteOps.UTableMax)
		{
			return ImageLookupTables.HighlightCurveTable + ((level - SpriteOps.UTableMax) << 8);
		}
		return ImageLookupTables.ShadeCurveTable + ((SpriteOps.UTableMax - level) << 8);
	}
}
