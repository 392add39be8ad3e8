using System;
using System.Drawing;
using System.Drawing.Imaging;

internal abstract partial class PixelBuffer : IDisposable
{
	/// <summary>
	/// The pixel pointer of another buffer, for PooledBitmap's routines that take PixelBuffer
	/// arguments.
	/// </summary>
	internal static unsafe uint* PixelsOf(PixelBuffer buffer)
	{
		return buffer.Pixels;
	}

	/// <summary>
	/// True when other holds the same picture: the same size and the same pixels. A null or
	/// disposed buffer on either side gives false.
	/// </summary>
	internal unsafe bool IsCompatibleWith(PixelBuffer other)
	{
		if (this.IsDisposed || other == null || other.IsDisposed)
		{
			return false;
		}
		if ((object)other == (object)this)
		{
			return true;
		}
		if (other.Width != this.Width || other.Height != this.Height)
		{
			return false;
		}
		int count = this.Width * this.Height;
		for (int i = 0; i < count; i++)
		{
			if (this.Pixels[i] != other.Pixels[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Draws the whole buffer, opaque, with its top-left corner at x, y.
	/// </summary>
	internal void PaintTo(Graphics graphics, int x, int y)
	{
		this.PaintTransformedTo(graphics, x, y, 0u, 0u, (uint)this.Width, (uint)this.Height);
	}

	/// <summary>
	/// Draws the top-left width x height part of the buffer at x, y, unscaled.
	/// </summary>
	internal void PaintScaledTo(Graphics graphics, int x, int y, uint width, uint height)
	{
		this.PaintTransformedTo(graphics, x, y, 0u, 0u, width, height);
	}

	/// <summary>
	/// Draws the width x height part that starts at sourceX, sourceY at x, y, unscaled. Alpha is
	/// ignored, as a plain copy to the screen does. The part is cut to the buffer.
	/// </summary>
	internal unsafe void PaintTransformedTo(Graphics graphics, int x, int y, uint sourceX, uint sourceY, uint width, uint height)
	{
		if (this.IsDisposed)
		{
			return;
		}
		int partWidth = (int)Math.Min((long)width, (long)this.Width - sourceX);
		int partHeight = (int)Math.Min((long)height, (long)this.Height - sourceY);
		if (partWidth <= 0 || partHeight <= 0)
		{
			return;
		}
		using (Bitmap view = new Bitmap(this.Width, this.Height, this.Width << 2, PixelFormat.Format32bppRgb, (IntPtr)this.Pixels))
		{
			graphics.DrawImage(view, new Rectangle(x, y, partWidth, partHeight), (int)sourceX, (int)sourceY, partWidth, partHeight, GraphicsUnit.Pixel);
		}
	}

	/// <summary>
	/// A new 32-bit ARGB Bitmap with a copy of the pixels, alpha included; null when it cannot be
	/// made.
	/// </summary>
	internal unsafe Bitmap ToBitmap()
	{
		Bitmap bitmap = null;
		BitmapData data = null;
		if (this.IsDisposed)
		{
			return null;
		}
		try
		{
			bitmap = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppArgb);
			data = bitmap.LockBits(new Rectangle(0, 0, this.Width, this.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			for (int row = 0; row < this.Height; row++)
			{
				uint* from = this.Pixels + (long)row * this.Width;
				uint* to = (uint*)((byte*)(void*)data.Scan0 + (long)row * data.Stride);
				for (int column = 0; column < this.Width; column++)
				{
					to[column] = from[column];
				}
			}
			bitmap.UnlockBits(data);
			return bitmap;
		}
		catch (Exception)
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
			}
			return null;
		}
	}

	/// <summary>
	/// Shade curves (SpriteOps.ApplyFixedU, levels 0 to 4095) in the given mode.
	/// </summary>
	internal unsafe bool ShiftRegion(int mode, int red, int green, int blue)
	{
		if (this.IsDisposed)
		{
			return false;
		}
		try
		{
			SpriteOps.ApplyFixedU(mode, this.Width, this.Height, this.Pixels, red, green, blue);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Highlight curves (SpriteOps.ApplyFixedV, levels 0 to 4095) in the given mode.
	/// </summary>
	internal unsafe bool StretchRegion(int mode, int red, int green, int blue)
	{
		if (this.IsDisposed)
		{
			return false;
		}
		try
		{
			SpriteOps.ApplyFixedV(mode, this.Width, this.Height, this.Pixels, red, green, blue);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Ranged curves (SpriteOps.ApplyRanged, 0 to 8190, neutral 4095): the grey correction.
	/// </summary>
	internal unsafe bool TileRegion(int mode, int red, int green, int blue)
	{
		if (this.IsDisposed)
		{
			return false;
		}
		try
		{
			SpriteOps.ApplyRanged(mode, this.Width, this.Height, this.Pixels, red, green, blue);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Turns the pixels into the grey result of PixelOps.Dispatch with the given mode, level filter
	/// and level, written back into this buffer as dark lines on white (inverted), as the sketch
	/// recipes in LayerBuilder expect: they join such frames with XorWith (the darker pixel) and
	/// keep their darkest levels with Fill. edgeTest runs the edge filter's pre-image test first.
	/// </summary>
	internal unsafe bool PresentFrameLocked(int mode, int filter, int level, bool edgeTest)
	{
		if (this.IsDisposed)
		{
			return false;
		}
		try
		{
			PixelOps.Dispatch(mode, this.Width, this.Height, this.Pixels, null, level, filter, true, true, edgeTest);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Writes the weighted mean of three same-sized buffers, channel by channel, into this one.
	/// With whiten the result is then stretched so that level and everything above it become 255.
	/// </summary>
	internal unsafe bool MergeFromThree(PixelBuffer first, uint firstWeight, PixelBuffer second, uint secondWeight, bool whiten, uint level, PixelBuffer third, uint thirdWeight)
	{
		if (this.IsDisposed || first == null || first.IsDisposed || second == null || second.IsDisposed || third == null || third.IsDisposed)
		{
			return false;
		}
		if (first.Width != this.Width || second.Width != this.Width || third.Width != this.Width || first.Height != this.Height || second.Height != this.Height || third.Height != this.Height)
		{
			return false;
		}
		uint total = firstWeight + secondWeight + thirdWeight;
		if (total == 0u || (whiten && level == 0u))
		{
			return false;
		}
		int count = this.Width * this.Height;
		for (int i = 0; i < count; i++)
		{
			uint result = 0xFF000000u;
			for (int shift = 0; shift < 24; shift += 8)
			{
				uint value = (((first.Pixels[i] >> shift) & 255u) * firstWeight + ((second.Pixels[i] >> shift) & 255u) * secondWeight + ((third.Pixels[i] >> shift) & 255u) * thirdWeight) / total;
				if (whiten)
				{
					value = Math.Min(255u, value * 255u / level);
				}
				result |= value << shift;
			}
			this.Pixels[i] = result;
		}
		return true;
	}

	/// <summary>
	/// Writes into this buffer the mask of source: black where a grey level within radius of a
	/// pixel is darker than threshold (a pencil line, thickened by radius), white elsewhere. found
	/// is the number of black pixels. The two buffers must have the same size.
	/// </summary>
	internal unsafe bool QueryIndexFrom(PixelBuffer source, int radius, int threshold, out int found)
	{
		found = 0;
		if (this.IsDisposed || source == null || source.IsDisposed || radius < 0)
		{
			return false;
		}
		if (source.Width != this.Width || source.Height != this.Height)
		{
			return false;
		}
		for (int y = 0; y < this.Height; y++)
		{
			for (int x = 0; x < this.Width; x++)
			{
				int darkest = 255;
				for (int ny = Math.Max(0, y - radius); ny <= Math.Min(this.Height - 1, y + radius); ny++)
				{
					for (int nx = Math.Max(0, x - radius); nx <= Math.Min(this.Width - 1, x + radius); nx++)
					{
						uint pixel = source.Pixels[ny * this.Width + nx];
						int gray = (int)((((pixel >> 16) & 255u) * 77u + ((pixel >> 8) & 255u) * 151u + (pixel & 255u) * 28u) >> 8);
						darkest = Math.Min(darkest, gray);
					}
				}
				if (darkest < threshold)
				{
					this.Pixels[y * this.Width + x] = 0xFF000000u;
					found++;
				}
				else
				{
					this.Pixels[y * this.Width + x] = 0xFFFFFFFFu;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Fills histogram (256 entries) with the grey levels of this buffer.
	/// </summary>
	internal unsafe bool ClearRegion(uint* histogram)
	{
		if (this.IsDisposed)
		{
			return false;
		}
		try
		{
			PixelOps2.CountGrayHistogram(this.Width, this.Height, this.Pixels, histogram);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// The before/after picture: this buffer becomes a copy of after, with its first columns
	/// (centred on the overlap) taken from before.
	/// </summary>
	internal unsafe bool LinkSurfacesWithKey(PixelBuffer before, PixelBuffer after, uint columns)
	{
		if (this.IsDisposed || before == null || before.IsDisposed || after == null || after.IsDisposed)
		{
			return false;
		}
		if (!this.CopyFrom(after))
		{
			return false;
		}
		if (columns == 0u)
		{
			return true;
		}
		try
		{
			BandInterleaver.BlendRegionWithOffset(this.Width, this.Height, this.Pixels, after.Pixels, before.Width, before.Height, before.Pixels, columns, 0u);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Maps a rectangle of a sourceWidth x sourceHeight picture onto its targetWidth x
	/// targetHeight scaled copy.
	/// </summary>
	internal static bool TryRasterize(int sourceWidth, int sourceHeight, int targetWidth, int targetHeight, int first, int second, int third, int fourth, ref int scaledFirst, ref int scaledSecond, ref int scaledThird, ref int scaledFourth)
	{
		try
		{
			ImageLayoutCalculator.ComputeCropOffsets(sourceWidth, sourceHeight, targetWidth, targetHeight, first, second, third, fourth, ref scaledFirst, ref scaledSecond, ref scaledThird, ref scaledFourth);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	// Level graphs: levels is a 256-entry histogram, drawn as one column per entry from x =
	// margin, scaled so that max fills the height, over a background of back. Red, green, blue and
	// grey graphs differ only in the bar colour.

	internal unsafe void FillRegion(uint* levels, uint max, int margin, Color back)
	{
		this.DrawLevels(levels, max, margin, back, 0xFFE04040u);
	}

	internal unsafe void FillRegionBlended(uint* levels, uint max, int margin, Color back)
	{
		this.DrawLevels(levels, max, margin, back, 0xFF40C040u);
	}

	internal unsafe void FillRegionMasked(uint* levels, uint max, int margin, Color back)
	{
		this.DrawLevels(levels, max, margin, back, 0xFF4060E0u);
	}

	protected unsafe void DrawLevels(uint* levels, uint max, int margin, Color back, uint bar)
	{
		if (this.IsDisposed)
		{
			return;
		}
		uint background = (uint)back.ToArgb();
		int count = this.Width * this.Height;
		for (int i = 0; i < count; i++)
		{
			this.Pixels[i] = background;
		}
		for (int level = 0; level < 256 && margin + level < this.Width; level++)
		{
			if (margin + level < 0 || max == 0u)
			{
				continue;
			}
			int height = (int)((ulong)levels[level] * (ulong)this.Height / max);
			for (int row = this.Height - Math.Min(height, this.Height); row < this.Height; row++)
			{
				this.Pixels[row * this.Width + margin + level] = bar;
			}
		}
	}

	// Level table transforms for the level graphs: each reads a 256-entry histogram from source
	// and writes the histogram the picture would have after the matching correction into result.

	private static unsafe void RemapLevels(byte* table, uint* source, uint* result)
	{
		uint* mapped = stackalloc uint[256];
		for (int i = 0; i < 256; i++)
		{
			mapped[i] = 0u;
		}
		for (int i = 0; i < 256; i++)
		{
			mapped[table[i]] += source[i];
		}
		for (int i = 0; i < 256; i++)
		{
			result[i] = mapped[i];
		}
	}

	private static unsafe byte* RangedLevelRow(int level)
	{
		level = Math.Min(Math.Max(level, 0), SpriteOps.RangedTableMax);
		if (level >= SpriteOps.UTableMax)
		{
			return ImageLookupTables.HighlightCurveTable + ((level - SpriteOps.UTableMax) << 8);
		}
		return ImageLookupTables.ShadeCurveTable + ((SpriteOps.UTableMax - level) << 8);
	}

	/// <summary>
	/// The grey correction: ranged level 0 to 8190, neutral 4095.
	/// </summary>
	internal static unsafe void ScaleRows(int level, uint* source, uint* result)
	{
		RemapLevels(RangedLevelRow(level), source, result);
	}

	/// <summary>
	/// Shade row level (0 to 4095) darkening.
	/// </summary>
	internal static unsafe void ScaleColumns(int level, uint* source, uint* result)
	{
		RemapLevels(RangedLevelRow(SpriteOps.UTableMax - level), source, result);
	}

	/// <summary>
	/// Highlight row level (0 to 4095) brightening.
	/// </summary>
	internal static unsafe void RotateRows(int level, uint* source, uint* result)
	{
		RemapLevels(RangedLevelRow(SpriteOps.UTableMax + level), source, result);
	}

	/// <summary>
	/// Contrast about 128 raised by percent (negative lowers it).
	/// </summary>
	internal static unsafe void RotateColumns(int percent, uint* source, uint* result)
	{
		byte* table = stackalloc byte[256];
		for (int i = 0; i < 256; i++)
		{
			table[i] = (byte)Math.Min(255, Math.Max(0, 128 + (i - 128) * (100 + percent) / 100));
		}
		RemapLevels(table, source, result);
	}

	/// <summary>
	/// Adds shift, scales by scale percent, then applies the ranged level.
	/// </summary>
	internal static unsafe void ComposeRegion(int shift, int scale, int level, uint* source, uint* result)
	{
		byte* table = stackalloc byte[256];
		byte* ranged = RangedLevelRow(level);
		for (int i = 0; i < 256; i++)
		{
			table[i] = ranged[Math.Min(255, Math.Max(0, (i + shift) * scale / 100))];
		}
		RemapLevels(table, source, result);
	}

	/// <summary>
	/// Smooths the graph with two passes of a three-entry mean, through the two work tables.
	/// </summary>
	internal static unsafe void CopyRegion(uint* source, uint* work1, uint* work2, uint* result)
	{
		for (int i = 0; i < 256; i++)
		{
			work1[i] = source[i];
		}
		for (int i = 0; i < 256; i++)
		{
			work2[i] = (work1[Math.Max(i - 1, 0)] + work1[i] + work1[Math.Min(i + 1, 255)]) / 3u;
		}
		for (int i = 0; i < 256; i++)
		{
			result[i] = (work2[Math.Max(i - 1, 0)] + work2[i] + work2[Math.Min(i + 1, 255)]) / 3u;
		}
	}

	/// <summary>
	/// Every count raised by percent.
	/// </summary>
	internal static unsafe void DigestRegion(uint* source, uint* result, int percent)
	{
		for (int i = 0; i < 256; i++)
		{
			result[i] = (uint)Math.Max(0L, (long)source[i] * (100 + percent) / 100);
		}
	}

	/// <summary>
	/// Brightness moved by percent of the full range.
	/// </summary>
	internal static unsafe void EncodeRegion(uint* source, uint* result, int percent)
	{
		byte* table = stackalloc byte[256];
		for (int i = 0; i < 256; i++)
		{
			table[i] = (byte)Math.Min(255, Math.Max(0, i + percent * 255 / 100));
		}
		RemapLevels(table, source, result);
	}

	/// <summary>
	/// Mixes in percent of the inverted picture.
	/// </summary>
	internal static unsafe void HashRegion(uint* source, uint* result, int percent)
	{
		uint* mixed = stackalloc uint[256];
		for (int i = 0; i < 256; i++)
		{
			mixed[i] = (uint)(((long)source[i] * (100 - percent) + (long)source[255 - i] * percent) / 100);
		}
		for (int i = 0; i < 256; i++)
		{
			result[i] = mixed[i];
		}
	}
}
