using System;
using System.Drawing;
using System.Drawing.Imaging;

/// <summary>
/// The concrete PixelBuffer: Width * Height 32-bit ARGB pixels (blue in the low byte) held in one
/// block of the standard native pool. The tag given at creation travels with the buffer, so
/// copies and scratch buffers made from it carry the same tag.
/// </summary>
internal sealed class PooledBitmap : PixelBuffer
{
	private PooledBlock block = null;

	private uint tag = 0u;

	private PooledBitmap()
	{
	}

	/// <summary>
	/// A zeroed buffer. The size must be at least 1 x 1, and a pool that cannot supply the block
	/// throws InvalidStateException.
	/// </summary>
	internal static PooledBitmap CreateBlank(uint tag, int width, int height)
	{
		PooledBitmap bitmap = new PooledBitmap();
		bitmap.Allocate(tag, width, height, true);
		return bitmap;
	}

	internal static unsafe PooledBitmap CreateWithFormat(uint tag, int width, int height, uint color)
	{
		PooledBitmap bitmap = new PooledBitmap();
		bitmap.Allocate(tag, width, height, false);
		bitmap.FillAll(color);
		return bitmap;
	}

	/// <summary>
	/// Copies the picture as 32-bit ARGB, whatever the format of the Bitmap. The Bitmap is left to
	/// the caller.
	/// </summary>
	internal static unsafe PooledBitmap CreateFromBitmap(uint tag, Bitmap image)
	{
		BitmapData data = null;
		if (image == null)
		{
			throw new InvalidArgumentException();
		}
		PooledBitmap bitmap = new PooledBitmap();
		bitmap.Allocate(tag, image.Width, image.Height, false);
		try
		{
			data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			for (int row = 0; row < bitmap.Height; row++)
			{
				uint* from = (uint*)((byte*)(void*)data.Scan0 + (long)row * data.Stride);
				uint* to = bitmap.Pixels + (long)row * bitmap.Width;
				for (int column = 0; column < bitmap.Width; column++)
				{
					to[column] = from[column];
				}
			}
			image.UnlockBits(data);
			data = null;
			return bitmap;
		}
		catch (Exception)
		{
			if (data != null)
			{
				image.UnlockBits(data);
			}
			bitmap.Dispose();
			throw;
		}
	}

	/// <summary>
	/// Same as CreateFromBitmap, but a failure gives null instead of an exception. With
	/// disposeImage the Bitmap is disposed once it has been read.
	/// </summary>
	internal static PixelBuffer CreateFromBitmapOptional(uint tag, Bitmap image, bool disposeImage)
	{
		PixelBuffer result = null;
		try
		{
			result = PooledBitmap.CreateFromBitmap(tag, image);
		}
		catch (Exception)
		{
			result = null;
		}
		if (disposeImage && image != null)
		{
			image.Dispose();
		}
		return result;
	}

	internal uint GetBufferTag()
	{
		return this.tag;
	}

	private unsafe void Allocate(uint newTag, int width, int height, bool clear)
	{
		if (width < 1 || height < 1)
		{
			throw new InvalidArgumentException();
		}
		PooledBlock newBlock = BlockAllocator.AllocateStandardBytes(checked(width * height * 4), clear);
		if (newBlock == null)
		{
			throw new InvalidStateException();
		}
		if (this.block != null)
		{
			this.block.Dispose();
		}
		this.block = newBlock;
		this.tag = newTag;
		this.Pixels = (uint*)this.block.baseAddress;
		this.Width = width;
		this.Height = height;
		this.Span = width << 2;
		this.IsDisposed = false;
	}

	private unsafe void FillAll(uint color)
	{
		int count = this.Width * this.Height;
		for (int i = 0; i < count; i++)
		{
			this.Pixels[i] = color;
		}
	}

	/// <summary>
	/// Gives the buffer the new size (a new block only when the size changes) and fills it with
	/// color.
	/// </summary>
	internal void ResizeAndFill(uint newTag, int width, int height, uint color)
	{
		if (this.IsDisposed)
		{
			throw new EmptyStateException();
		}
		if (width != this.Width || height != this.Height)
		{
			this.Allocate(newTag, width, height, false);
		}
		this.tag = newTag;
		this.FillAll(color);
	}

	/// <summary>
	/// Draws source centred in this buffer at its own size, cropped where it is larger. With
	/// fillBorder the uncovered margin is painted with color, otherwise it keeps its pixels.
	/// </summary>
	internal unsafe void ResizeFrom(PixelBuffer source, bool fillBorder, uint color)
	{
		BandInterleaver.ScaleWithBorder(this.Width, this.Height, this.Pixels, PixelBuffer.PixelsOf(source), fillBorder, color, source.GetOriginX(), source.GetOriginY());
	}

	// The composers below lay out equal-sized tiles, all of the first tile's size, as their
	// BandInterleaver routine arranges them. clear paints the background with color first.

	internal unsafe void ComposeFromPair(PixelBuffer tile1, PixelBuffer tile2, bool clear, uint color)
	{
		BandInterleaver.InterleaveTwoBands(this.Width, this.Height, this.Pixels, PixelBuffer.PixelsOf(tile1), PixelBuffer.PixelsOf(tile2), clear, color, tile1.GetOriginX(), tile1.GetOriginY());
	}

	internal unsafe void ComposeFrom(PixelBuffer tile1, PixelBuffer tile2, PixelBuffer tile3, bool clear, uint color)
	{
		BandInterleaver.SynthesizeBorderedTiles(this.Width, this.Height, this.Pixels, PixelBuffer.PixelsOf(tile1), PixelBuffer.PixelsOf(tile2), PixelBuffer.PixelsOf(tile3), clear, color, tile1.GetOriginX(), tile1.GetOriginY());
	}

	internal unsafe void CombineFour(PixelBuffer tile1, PixelBuffer tile2, PixelBuffer tile3, PixelBuffer tile4, bool clear, uint color)
	{
		BandInterleaver.InterleaveFourBands(this.Width, this.Height, this.Pixels, PixelBuffer.PixelsOf(tile1), PixelBuffer.PixelsOf(tile2), PixelBuffer.PixelsOf(tile3), PixelBuffer.PixelsOf(tile4), clear, color, tile1.GetOriginX(), tile1.GetOriginY());
	}

	internal unsafe void ComposeTilesWeighted(PixelBuffer tile1, PixelBuffer tile2, PixelBuffer tile3, PixelBuffer tile4, PixelBuffer tile5, PixelBuffer tile6, PixelBuffer tile7, PixelBuffer tile8, PixelBuffer tile9, bool clear, uint color)
	{
		BandInterleaver.SynthesizeFullTile(this.Width, this.Height, this.Pixels, PixelBuffer.PixelsOf(tile1), PixelBuffer.PixelsOf(tile2), PixelBuffer.PixelsOf(tile3), PixelBuffer.PixelsOf(tile4), PixelBuffer.PixelsOf(tile5), PixelBuffer.PixelsOf(tile6), PixelBuffer.PixelsOf(tile7), PixelBuffer.PixelsOf(tile8), PixelBuffer.PixelsOf(tile9), clear, color, tile1.GetOriginX(), tile1.GetOriginY());
	}

	internal unsafe void CombineLayers(PixelBuffer tile1, PixelBuffer tile2, PixelBuffer tile3, PixelBuffer tile4, PixelBuffer tile5, PixelBuffer tile6, PixelBuffer tile7, PixelBuffer tile8, PixelBuffer tile9, PixelBuffer tile10, PixelBuffer tile11, PixelBuffer tile12, bool clear, uint color)
	{
		BandInterleaver.InterleaveThirteenPlanes(this.Width, this.Height, this.Pixels, PixelBuffer.PixelsOf(tile1), PixelBuffer.PixelsOf(tile2), PixelBuffer.PixelsOf(tile3), PixelBuffer.PixelsOf(tile4), PixelBuffer.PixelsOf(tile5), PixelBuffer.PixelsOf(tile6), PixelBuffer.PixelsOf(tile7), PixelBuffer.PixelsOf(tile8), PixelBuffer.PixelsOf(tile9), PixelBuffer.PixelsOf(tile10), PixelBuffer.PixelsOf(tile11), PixelBuffer.PixelsOf(tile12), clear, color, tile1.GetOriginX(), tile1.GetOriginY());
	}

	internal unsafe void CombineLayersFiltered(PixelBuffer tile1, PixelBuffer tile2, PixelBuffer tile3, PixelBuffer tile4, PixelBuffer tile5, PixelBuffer tile6, PixelBuffer tile7, PixelBuffer tile8, PixelBuffer tile9, PixelBuffer tile10, PixelBuffer tile11, PixelBuffer tile12, PixelBuffer tile13, PixelBuffer tile14, PixelBuffer tile15, bool clear, uint color)
	{
		BandInterleaver.InterleaveSixteenPlanes(this.Width, this.Height, this.Pixels, PixelBuffer.PixelsOf(tile1), PixelBuffer.PixelsOf(tile2), PixelBuffer.PixelsOf(tile3), PixelBuffer.PixelsOf(tile4), PixelBuffer.PixelsOf(tile5), PixelBuffer.PixelsOf(tile6), PixelBuffer.PixelsOf(tile7), PixelBuffer.PixelsOf(tile8), PixelBuffer.PixelsOf(tile9), PixelBuffer.PixelsOf(tile10), PixelBuffer.PixelsOf(tile11), PixelBuffer.PixelsOf(tile12), PixelBuffer.PixelsOf(tile13), PixelBuffer.PixelsOf(tile14), PixelBuffer.PixelsOf(tile15), clear, color, tile1.GetOriginX(), tile1.GetOriginY());
	}

	internal unsafe void ComposeGrid(PixelBuffer tile1, PixelBuffer tile2, PixelBuffer tile3, PixelBuffer tile4, PixelBuffer tile5, PixelBuffer tile6, PixelBuffer tile7, PixelBuffer tile8, PixelBuffer tile9, PixelBuffer tile10, PixelBuffer tile11, PixelBuffer tile12, PixelBuffer tile13, PixelBuffer tile14, PixelBuffer tile15, PixelBuffer tile16, bool clear, uint color)
	{
		BandInterleaver.InterleaveSixteenBands(this.Width, this.Height, this.Pixels, PixelBuffer.PixelsOf(tile1), PixelBuffer.PixelsOf(tile2), PixelBuffer.PixelsOf(tile3), PixelBuffer.PixelsOf(tile4), PixelBuffer.PixelsOf(tile5), PixelBuffer.PixelsOf(tile6), PixelBuffer.PixelsOf(tile7), PixelBuffer.PixelsOf(tile8), PixelBuffer.PixelsOf(tile9), PixelBuffer.PixelsOf(tile10), PixelBuffer.PixelsOf(tile11), PixelBuffer.PixelsOf(tile12), PixelBuffer.PixelsOf(tile13), PixelBuffer.PixelsOf(tile14), PixelBuffer.PixelsOf(tile15), PixelBuffer.PixelsOf(tile16), clear, color, tile1.GetOriginX(), tile1.GetOriginY());
	}

	internal unsafe void ComposeGridLarge(PixelBuffer tile1, PixelBuffer tile2, PixelBuffer tile3, PixelBuffer tile4, PixelBuffer tile5, PixelBuffer tile6, PixelBuffer tile7, PixelBuffer tile8, PixelBuffer tile9, PixelBuffer tile10, PixelBuffer tile11, PixelBuffer tile12, PixelBuffer tile13, PixelBuffer tile14, PixelBuffer tile15, PixelBuffer tile16, PixelBuffer tile17, PixelBuffer tile18, PixelBuffer tile19, PixelBuffer tile20, PixelBuffer tile21, PixelBuffer tile22, PixelBuffer tile23, PixelBuffer tile24, PixelBuffer tile25, bool clear, uint color)
	{
		BandInterleaver.InterleaveTiles26(this.Width, this.Height, this.Pixels, PixelBuffer.PixelsOf(tile1), PixelBuffer.PixelsOf(tile2), PixelBuffer.PixelsOf(tile3), PixelBuffer.PixelsOf(tile4), PixelBuffer.PixelsOf(tile5), PixelBuffer.PixelsOf(tile6), PixelBuffer.PixelsOf(tile7), PixelBuffer.PixelsOf(tile8), PixelBuffer.PixelsOf(tile9), PixelBuffer.PixelsOf(tile10), PixelBuffer.PixelsOf(tile11), PixelBuffer.PixelsOf(tile12), PixelBuffer.PixelsOf(tile13), PixelBuffer.PixelsOf(tile14), PixelBuffer.PixelsOf(tile15), PixelBuffer.PixelsOf(tile16), PixelBuffer.PixelsOf(tile17), PixelBuffer.PixelsOf(tile18), PixelBuffer.PixelsOf(tile19), PixelBuffer.PixelsOf(tile20), PixelBuffer.PixelsOf(tile21), PixelBuffer.PixelsOf(tile22), PixelBuffer.PixelsOf(tile23), PixelBuffer.PixelsOf(tile24), PixelBuffer.PixelsOf(tile25), clear, color, tile1.GetOriginX(), tile1.GetOriginY());
	}

	// Two pictures side by side (margins left, gap, right) or stacked (margins top, gap, bottom).
	// The full forms lay out both pictures; the others redraw one picture in its slot.

	internal unsafe void TryAlphaBlendWith(PixelBuffer first, PixelBuffer second, uint color, int leftMargin, int gap, int rightMargin, bool fillBackground)
	{
		BandInterleaver.ConcatenateWithBorders(this.Pixels, this.Width, this.Height, PixelBuffer.PixelsOf(first), first.GetOriginX(), first.GetOriginY(), PixelBuffer.PixelsOf(second), second.GetOriginX(), second.GetOriginY(), color, leftMargin, gap, rightMargin, fillBackground);
	}

	internal unsafe void TryMaskCopy(PixelBuffer first, PixelBuffer second, int leftMargin, int gap, int rightMargin)
	{
		BandInterleaver.InsertBlockAtOffset(this.Pixels, this.Width, this.Height, PixelBuffer.PixelsOf(first), first.GetOriginX(), first.GetOriginY(), second.GetOriginX(), second.GetOriginY(), leftMargin, gap, rightMargin);
	}

	internal unsafe void TryMaskBlend(PixelBuffer first, PixelBuffer second, int leftMargin, int gap, int rightMargin)
	{
		BandInterleaver.ExtractBlockAtOffset(this.Pixels, this.Width, this.Height, first.GetOriginX(), first.GetOriginY(), PixelBuffer.PixelsOf(second), second.GetOriginX(), second.GetOriginY(), leftMargin, gap, rightMargin);
	}

	internal unsafe bool TryDrawLine(int firstWidth, int firstHeight, int secondWidth, int secondHeight, uint color, int leftMargin, int gap, int rightMargin)
	{
		try
		{
			BandInterleaver.FillPaddedRegion(this.Pixels, this.Width, this.Height, firstWidth, firstHeight, secondWidth, secondHeight, color, leftMargin, gap, rightMargin);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	internal unsafe void TryAlphaBlendScaled(PixelBuffer first, PixelBuffer second, uint color, int topMargin, int gap, int bottomMargin, bool fillBackground)
	{
		BandInterleaver.MergeRegionsWithPadding(this.Pixels, this.Width, this.Height, PixelBuffer.PixelsOf(first), first.GetOriginX(), first.GetOriginY(), PixelBuffer.PixelsOf(second), second.GetOriginX(), second.GetOriginY(), color, topMargin, gap, bottomMargin, fillBackground);
	}

	internal unsafe void Compositor(PixelBuffer first, PixelBuffer second, int topMargin, int gap, int bottomMargin)
	{
		BandInterleaver.CopyStridedBlock(this.Pixels, this.Width, this.Height, PixelBuffer.PixelsOf(first), first.GetOriginX(), first.GetOriginY(), second.GetOriginX(), second.GetOriginY(), topMargin, gap, bottomMargin);
	}

	internal unsafe void TryAddWith(PixelBuffer first, PixelBuffer second, int topMargin, int gap, int bottomMargin)
	{
		BandInterleaver.CopyBlockWithOffset(this.Pixels, this.Width, this.Height, first.GetOriginX(), first.GetOriginY(), PixelBuffer.PixelsOf(second), second.GetOriginX(), second.GetOriginY(), topMargin, gap, bottomMargin);
	}

	internal unsafe bool TryDrawFrame(int firstWidth, int firstHeight, int secondWidth, int secondHeight, uint color, int topMargin, int gap, int bottomMargin)
	{
		try
		{
			BandInterleaver.FillBorder(this.Pixels, this.Width, this.Height, firstWidth, firstHeight, secondWidth, secondHeight, color, topMargin, gap, bottomMargin);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// The grey level graph: see PixelBuffer.FillRegion.
	/// </summary>
	internal unsafe void FillRegionClipped(uint* levels, uint max, int margin, Color back)
	{
		this.DrawLevels(levels, max, margin, back, 0xFFC0C0C0u);
	}

	public override void Dispose()
	{
		if (this.IsDisposed)
		{
			return;
		}
		this.IsDisposed = true;
		unsafe
		{
			this.Pixels = null;
		}
		if (this.block != null)
		{
			this.block.Dispose();
			this.block = null;
		}
	}

	// Copies: each returns a new buffer carrying the tag it is given (or this buffer's tag), and
	// null when the copy cannot be made.

	private unsafe PooledBitmap CopyTagged(uint newTag)
	{
		PooledBitmap copy = null;
		if (this.IsDisposed)
		{
			return null;
		}
		try
		{
			copy = PooledBitmap.CreateBlank(newTag, this.Width, this.Height);
			BandInterleaver.CopyPixels(copy.Pixels, this.Pixels, this.Width, this.Height);
			return copy;
		}
		catch (Exception)
		{
			if (copy != null)
			{
				copy.Dispose();
			}
			return null;
		}
	}

	private unsafe PooledBitmap Resized(uint newTag, int width, int height)
	{
		PooledBitmap copy = null;
		if (this.IsDisposed)
		{
			return null;
		}
		try
		{
			copy = PooledBitmap.CreateBlank(newTag, width, height);
			ImageLayoutCalculator.ResampleBicubicOpaque(this.Pixels, copy.Pixels, this.Width, this.Height, width, height);
			return copy;
		}
		catch (Exception)
		{
			if (copy != null)
			{
				copy.Dispose();
			}
			return null;
		}
	}

	/// <summary>
	/// A copy with every pixel passed through map.
	/// </summary>
	private unsafe PooledBitmap Mapped(uint newTag, Func<uint, uint> map)
	{
		PooledBitmap copy = this.CopyTagged(newTag);
		if (copy == null)
		{
			return null;
		}
		int count = this.Width * this.Height;
		for (int i = 0; i < count; i++)
		{
			copy.Pixels[i] = map(copy.Pixels[i]);
		}
		return copy;
	}

	/// <summary>
	/// A copy with a kernel run over its pixels; null when the kernel throws.
	/// </summary>
	private unsafe PooledBitmap Processed(uint newTag, Action<PooledBitmap> kernel)
	{
		PooledBitmap copy = this.CopyTagged(newTag);
		if (copy == null)
		{
			return null;
		}
		try
		{
			kernel(copy);
			return copy;
		}
		catch (Exception)
		{
			copy.Dispose();
			return null;
		}
	}

	private static uint Channel(int value)
	{
		return (uint)(value < 0 ? 0 : (value > 255 ? 255 : value));
	}

	private static uint Pack(uint pixel, int red, int green, int blue)
	{
		return (pixel & 0xFF000000u) | (Channel(red) << 16) | (Channel(green) << 8) | Channel(blue);
	}

	private static int Gray(uint pixel)
	{
		return (int)((((pixel >> 16) & 255u) * 77u + ((pixel >> 8) & 255u) * 151u + (pixel & 255u) * 28u) >> 8);
	}

	public override PixelBuffer Duplicate()
	{
		return this.CopyTagged(this.tag);
	}

	/// <summary>
	/// This buffer's own-tag copy, as the side bar and the panel headers use it before drawing on
	/// the copy.
	/// </summary>
	public override PixelBuffer Invert()
	{
		return this.CopyTagged(this.tag);
	}

	public override PixelBuffer Desaturate(uint newTag)
	{
		return this.CopyTagged(newTag);
	}

	/// <summary>
	/// Turns the picture a quarter turn counter-clockwise in place: width and height swap. SideBar
	/// draws its vertical captions and arrows on a turned copy and turns the result back with the
	/// other quarter turn (IsEmpty). False when the buffer is gone or the turn cannot be made.
	/// </summary>
	public override bool IsSolid()
	{
		return this.QuarterTurn(false);
	}

	/// <summary>
	/// Turns the picture a quarter turn clockwise in place (see IsSolid).
	/// </summary>
	public override bool IsEmpty()
	{
		return this.QuarterTurn(true);
	}

	private unsafe bool QuarterTurn(bool clockwise)
	{
		PooledBitmap turned = null;
		if (this.IsDisposed)
		{
			return false;
		}
		try
		{
			turned = PooledBitmap.CreateBlank(this.tag, this.Height, this.Width);
			if (clockwise)
			{
				MatrixTransform.CopyTransposed(this.Width, this.Height, turned.Pixels, this.Pixels);
			}
			else
			{
				MatrixTransform.CopyTransposedReversed(this.Width, this.Height, turned.Pixels, this.Pixels);
			}
			this.block.Dispose();
			this.block = turned.block;
			this.Pixels = turned.Pixels;
			this.Width = turned.Width;
			this.Height = turned.Height;
			this.Span = turned.Span;
			turned.block = null;
			turned.IsDisposed = true;
			return true;
		}
		catch (Exception)
		{
			if (turned != null)
			{
				turned.Dispose();
			}
			return false;
		}
	}

	public override bool ContainsPoint(int x, int y)
	{
		return x >= 0 && y >= 0 && x < this.Width && y < this.Height;
	}

	public override bool ContainsRect(int x, int y, int width, int height)
	{
		return x >= 0 && y >= 0 && width > 0 && height > 0 && x + width <= this.Width && y + height <= this.Height;
	}

	public override PixelBuffer CropTo(int x, int y, int width, int height)
	{
		return this.CropFromPointer(this.tag, x, y, width, height);
	}

	/// <summary>
	/// The part of the rectangle that lies inside the buffer; null when none does.
	/// </summary>
	public override unsafe PixelBuffer CropFromPointer(uint newTag, int x, int y, int width, int height)
	{
		PooledBitmap copy = null;
		int left = Math.Max(x, 0);
		int top = Math.Max(y, 0);
		int right = Math.Min(x + width, this.Width);
		int bottom = Math.Min(y + height, this.Height);
		if (this.IsDisposed || right <= left || bottom <= top)
		{
			return null;
		}
		try
		{
			copy = PooledBitmap.CreateBlank(newTag, right - left, bottom - top);
			BandInterleaver.CopyWithPadding(copy.Pixels, copy.Width, copy.Height, this.Pixels, this.Width, this.Height, copy.Width, copy.Height, left, top);
			return copy;
		}
		catch (Exception)
		{
			if (copy != null)
			{
				copy.Dispose();
			}
			return null;
		}
	}

	/// <summary>
	/// Fills the rectangle with the colour red, green, blue, or inverts it when invert is set.
	/// </summary>
	public override unsafe bool ApplyFilter(bool invert, int left, int top, int width, int height, int red, int green, int blue)
	{
		bool changed = false;
		if (this.IsDisposed)
		{
			return false;
		}
		try
		{
			if (invert)
			{
				BandInterleaver.InvertRegion(this.Width, this.Height, this.Pixels, left, top, width, height, false, ref changed);
			}
			else
			{
				BandInterleaver.FillRegion(this.Width, this.Height, this.Pixels, left, top, width, height, false, Pack(0xFF000000u, red, green, blue), ref changed);
			}
			return changed;
		}
		catch (Exception)
		{
			return false;
		}
	}

	public override PixelBuffer Tint(int red, int green, int blue)
	{
		return this.Processed(this.tag, copy => copy.TintRgb(red, green, blue));
	}

	public override PixelBuffer ScaleBy(int width, int height)
	{
		return this.Resized(this.tag, width, height);
	}

	/// <summary>
	/// Moves the picture by dx, dy; uncovered pixels are 0.
	/// </summary>
	public override unsafe PixelBuffer Shift(int dx, int dy)
	{
		PooledBitmap copy = null;
		if (this.IsDisposed)
		{
			return null;
		}
		try
		{
			copy = PooledBitmap.CreateBlank(this.tag, this.Width, this.Height);
		}
		catch (Exception)
		{
			return null;
		}
		for (int y = Math.Max(0, dy); y < Math.Min(this.Height, this.Height + dy); y++)
		{
			for (int x = Math.Max(0, dx); x < Math.Min(this.Width, this.Width + dx); x++)
			{
				copy.Pixels[y * this.Width + x] = this.Pixels[(y - dy) * this.Width + (x - dx)];
			}
		}
		return copy;
	}

	public override unsafe PixelBuffer FlipRows(int vertical, int horizontal)
	{
		return this.Processed(this.tag, copy =>
		{
			if (vertical != 0)
			{
				MatrixTransform.FlipRowsVertical(copy.Width, copy.Height, copy.Pixels);
			}
			if (horizontal != 0)
			{
				MatrixTransform.FlipRowsHorizontal(copy.Width, copy.Height, copy.Pixels);
			}
		});
	}

	/// <summary>
	/// Mean filter of the given radius.
	/// </summary>
	public override unsafe PixelBuffer Blur(int radius, int p1, int p2, int p3)
	{
		return this.Processed(this.tag, copy => ImageFilters.MeanFilter(this.Width, this.Height, this.Pixels, copy.Pixels, (uint)radius, false));
	}

	/// <summary>
	/// Runs the edge filter of index kind with strength over a copy.
	/// </summary>
	public override PixelBuffer Sharpen(int kind, int strength)
	{
		return this.Processed(this.tag, copy =>
		{
			if (!copy.Draw(kind, (uint)strength))
			{
				throw new InvalidStateException();
			}
		});
	}

	public override PixelBuffer Outline(int kind, int p1, int p2, int p3)
	{
		return this.Processed(this.tag, copy =>
		{
			if (!copy.DrawOpaque(kind))
			{
				throw new InvalidStateException();
			}
		});
	}

	/// <summary>
	/// Keeps levels values per channel (at least 2).
	/// </summary>
	public override PixelBuffer Posterize(int levels, int p1, int p2, int p3)
	{
		if (levels < 2)
		{
			return null;
		}
		int step = 255 / (levels - 1);
		return this.Mapped(this.tag, pixel => Pack(pixel, (int)((pixel >> 16) & 255u) / step * step, (int)((pixel >> 8) & 255u) / step * step, (int)(pixel & 255u) / step * step));
	}

	/// <summary>
	/// Black and white at the grey level threshold; invert swaps the two.
	/// </summary>
	public override PixelBuffer Dither(bool invert, int threshold, int p2, int p3, int p4, int p5, int p6, int p7, int p8, int p9)
	{
		return this.Mapped(this.tag, pixel => ((Gray(pixel) >= threshold) != invert) ? 0xFFFFFFFFu : 0xFF000000u);
	}

	/// <summary>
	/// Each pixel minus its neighbour dx, dy away, around mid grey.
	/// </summary>
	public override unsafe PixelBuffer Emboss(int dx, int dy, int p2, int p3)
	{
		PooledBitmap copy = this.CopyTagged(this.tag);
		if (copy == null)
		{
			return null;
		}
		for (int y = 0; y < this.Height; y++)
		{
			for (int x = 0; x < this.Width; x++)
			{
				int nx = Math.Min(Math.Max(x - dx, 0), this.Width - 1);
				int ny = Math.Min(Math.Max(y - dy, 0), this.Height - 1);
				int level = 128 + Gray(this.Pixels[y * this.Width + x]) - Gray(this.Pixels[ny * this.Width + nx]);
				copy.Pixels[y * this.Width + x] = Pack(0xFF000000u, level, level, level);
			}
		}
		return copy;
	}

	public override PixelBuffer Threshold(int level, int p1, bool invert)
	{
		return this.Dither(invert, level, 0, 0, 0, 0, 0, 0, 0, 0);
	}

	public override unsafe PixelBuffer Sepia(bool method101, int p1, int p2, int p3, int p4, int p5, int p6, int p7)
	{
		return this.Processed(this.tag, copy => PixelFilters.CopySepia(this.Width, this.Height, this.Pixels, copy.Pixels, method101));
	}

	public override PixelBuffer Brighten(uint newTag, int red, int green, int blue)
	{
		return this.Mapped(newTag, pixel => Pack(pixel, (int)((pixel >> 16) & 255u) + red, (int)((pixel >> 8) & 255u) + green, (int)(pixel & 255u) + blue));
	}

	public override PixelBuffer Darken(uint newTag, int amount, int p2)
	{
		return this.Brighten(newTag, -amount, -amount, -amount);
	}

	/// <summary>
	/// A copy resampled to width x height.
	/// </summary>
	public override PixelBuffer Contrast(uint newTag, int width, int height)
	{
		return this.Resized(newTag, width, height);
	}

	/// <summary>
	/// A width x height buffer with the picture centred at its own size (cropped where larger);
	/// the margin is 0.
	/// </summary>
	public override unsafe PixelBuffer Saturate(uint newTag, int width, int height)
	{
		PooledBitmap copy = null;
		if (this.IsDisposed)
		{
			return null;
		}
		try
		{
			copy = PooledBitmap.CreateBlank(newTag, width, height);
			copy.ResizeFrom(this, true, 0u);
			return copy;
		}
		catch (Exception)
		{
			if (copy != null)
			{
				copy.Dispose();
			}
			return null;
		}
	}

	public override unsafe PixelBuffer Tone(uint newTag, int mode, int red, int green, int blue)
	{
		return this.Processed(newTag, copy => SpriteOps.ApplyRanged(mode, copy.Width, copy.Height, copy.Pixels, red, green, blue));
	}

	public override unsafe PixelBuffer Gamma(uint newTag, int mode, int level)
	{
		return this.Processed(newTag, copy => SpriteOps.ApplyFixedV(mode, copy.Width, copy.Height, copy.Pixels, level, level, level));
	}

	public override unsafe PixelBuffer Levels(uint newTag, int mode, int red, int green, int blue)
	{
		return this.Processed(newTag, copy => LevelsProcessor.ApplyCurves(mode, copy.Width, copy.Height, copy.Pixels, red, green, blue));
	}

	/// <summary>
	/// Darkens towards the corners: a pixel at the corner loses strength percent of its value.
	/// With keepCentre off the whole picture is darkened evenly instead.
	/// </summary>
	public override unsafe PixelBuffer Vignette(uint newTag, bool keepCentre, int strength, int p3, int p4, int p5, int p6, int p7, int p8, int p9, int p10)
	{
		PooledBitmap copy = this.CopyTagged(newTag);
		if (copy == null)
		{
			return null;
		}
		double cx = (this.Width - 1) / 2.0;
		double cy = (this.Height - 1) / 2.0;
		double far = Math.Max(1.0, cx * cx + cy * cy);
		for (int y = 0; y < this.Height; y++)
		{
			for (int x = 0; x < this.Width; x++)
			{
				double share = keepCentre ? ((x - cx) * (x - cx) + (y - cy) * (y - cy)) / far : 1.0;
				double keep = 1.0 - strength / 100.0 * share;
				uint pixel = copy.Pixels[y * this.Width + x];
				copy.Pixels[y * this.Width + x] = Pack(pixel, (int)(((pixel >> 16) & 255u) * keep), (int)(((pixel >> 8) & 255u) * keep), (int)((pixel & 255u) * keep));
			}
		}
		return copy;
	}

	/// <summary>
	/// Each size x size block takes the colour of its top-left pixel.
	/// </summary>
	public override unsafe PixelBuffer Pixelate(uint newTag, int size, int p2, int p3, int p4)
	{
		PooledBitmap copy = this.CopyTagged(newTag);
		if (copy == null || size < 1)
		{
			return copy;
		}
		for (int y = 0; y < this.Height; y++)
		{
			for (int x = 0; x < this.Width; x++)
			{
				copy.Pixels[y * this.Width + x] = this.Pixels[(y - y % size) * this.Width + (x - x % size)];
			}
		}
		return copy;
	}

	/// <summary>
	/// Adds grey noise of up to +/- amount, repeatable for one seed.
	/// </summary>
	public override PixelBuffer AddNoise(uint newTag, int amount, int seed, int p3, int p4)
	{
		Random random = new Random(seed);
		return this.Mapped(newTag, pixel =>
		{
			int noise = random.Next(-amount, amount + 1);
			return Pack(pixel, (int)((pixel >> 16) & 255u) + noise, (int)((pixel >> 8) & 255u) + noise, (int)(pixel & 255u) + noise);
		});
	}

	/// <summary>
	/// A copy reduced, keeping its proportions, to fit inside maxWidth x maxHeight; clamped picks
	/// the clamped fit of ImageLayoutCalculator.
	/// </summary>
	public override PixelBuffer Solarize(uint newTag, int maxWidth, int maxHeight, bool clamped)
	{
		int width = 0;
		int height = 0;
		bool fitted = clamped ? PixelBuffer.TryExchangeIntPairDirect(maxWidth, maxHeight, this.Width, this.Height, ref width, ref height) : PixelBuffer.TryExchangeIntPairStatic(maxWidth, maxHeight, this.Width, this.Height, ref width, ref height);
		if (!fitted)
		{
			return null;
		}
		return this.Resized(newTag, width, height);
	}

	/// <summary>
	/// Grey level times the colour red, green, blue; keepAlpha leaves alpha, otherwise it is 255.
	/// </summary>
	public override PixelBuffer Colorize(uint newTag, bool keepAlpha, int red, int green, int blue, int p5, int p6, int p7, int p8)
	{
		return this.Mapped(newTag, pixel => Pack(keepAlpha ? pixel : 0xFF000000u, Gray(pixel) * red / 255, Gray(pixel) * green / 255, Gray(pixel) * blue / 255));
	}

	// Stamps write into an existing buffer, which takes the new tag and size; false when it is
	// missing or the write fails.

	public override unsafe bool Stamp(uint newTag, PooledBitmap target)
	{
		return this.StampInto(newTag, target, this.Width, this.Height, copy => BandInterleaver.CopyPixels(copy.Pixels, this.Pixels, this.Width, this.Height));
	}

	/// <summary>
	/// Centred at its own size in width x height, the margin painted with color.
	/// </summary>
	public override unsafe bool StampScaled(uint newTag, PooledBitmap target, int width, int height, int color)
	{
		return this.StampInto(newTag, target, width, height, copy => copy.ResizeFrom(this, true, (uint)color));
	}

	/// <summary>
	/// Repeats the picture from the top-left corner over width x height.
	/// </summary>
	public override unsafe bool StampTiled(uint newTag, PooledBitmap target, int width, int height)
	{
		return this.StampInto(newTag, target, width, height, copy =>
		{
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					copy.Pixels[y * width + x] = this.Pixels[(y % this.Height) * this.Width + x % this.Width];
				}
			}
		});
	}

	/// <summary>
	/// Resamples the picture to width x height into target.
	/// </summary>
	public override unsafe bool StampMasked(uint newTag, PooledBitmap target, int width, int height)
	{
		return this.StampInto(newTag, target, width, height, copy => ImageLayoutCalculator.ResampleBicubicOpaque(this.Pixels, copy.Pixels, this.Width, this.Height, width, height));
	}

	public override unsafe bool StampMirrored(uint newTag, PooledBitmap target, int width, int height, bool vertical)
	{
		return this.StampInto(newTag, target, width, height, copy =>
		{
			ImageLayoutCalculator.ResampleBicubicOpaque(this.Pixels, copy.Pixels, this.Width, this.Height, width, height);
			if (vertical)
			{
				MatrixTransform.FlipRowsVertical(width, height, copy.Pixels);
			}
			else
			{
				MatrixTransform.FlipRowsHorizontal(width, height, copy.Pixels);
			}
		});
	}

	private bool StampInto(uint newTag, PooledBitmap target, int width, int height, Action<PooledBitmap> write)
	{
		if (this.IsDisposed || target == null)
		{
			return false;
		}
		try
		{
			if (target.IsDisposed || target.Width != width || target.Height != height)
			{
				target.Allocate(newTag, width, height, false);
			}
			target.tag = newTag;
			write(target);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
