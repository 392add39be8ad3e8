using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

internal abstract partial class PixelBuffer : IDisposable
{
	/// <summary>
	/// Mode selector values. ModeTwo and ModeTwoAlt share the value 2, so a switch over these
	/// constants cannot tell them apart and cannot hold both as case labels.
	/// </summary>
	internal const int ModeZero = 0;

	internal const int ModeOne = 1;

	internal const int ModeTwo = 2;

	internal const int ModeTwoAlt = 2;

	/// <summary>
	/// Raster operation code handed to blit calls. It is kept as a plain int so it can be passed
	/// straight through without conversion.
	/// </summary>
	protected const int RasterCopy = 13369376;

	protected const int RasterFlagA = 256;

	protected const int RasterFlagB = 4096;

	/// <summary>
	/// Screen size read once by the static constructor. It sets the size of all four working
	/// layers, so a later change of screen size leaves those layers at the startup size.
	/// </summary>
	internal static int DefaultWidth;

	internal static int DefaultHeight;

	/// <summary>
	/// The four two-entry parameter sets all share the same quality entry and differ only in their
	/// color depth: 24, 8, 4 and 1 bits, in the order declared here.
	/// </summary>
	private static EncoderParameters QualityParams2 = new EncoderParameters(2);

	private static EncoderParameters AlternateParams = new EncoderParameters(2);

	private static EncoderParameters ArgbParams = new EncoderParameters(2);

	private static EncoderParameters DefaultParams = new EncoderParameters(2);

	/// <summary>
	/// Holds the quality entry alone, for encoders that take no color depth setting.
	/// </summary>
	private static EncoderParameters QualityParams = new EncoderParameters(1);

	private static EncoderParameter QualityParam = null;

	private static EncoderParameter Color24Param = null;

	private static EncoderParameter Color8Param = null;

	private static EncoderParameter Color4Param = null;

	private static EncoderParameter Color1Param = null;

	/// <summary>
	/// Every encoder installed on the system. If enumeration throws, this becomes an empty array,
	/// so the format lookups below stay null instead of failing.
	/// </summary>
	private static ImageCodecInfo[] CodecEncoders = null;

	private static ImageCodecInfo ExifCodec = null;

	private static ImageCodecInfo PngCodec = null;

	private static ImageCodecInfo JpegCodec = null;

	private static int SelectedIndex = 0;

	/// <summary>
	/// Each working layer is described by a raw pointer, a handle and its geometry. These are
	/// filled together from one loader result and have to stay consistent as a group.
	/// </summary>
	private unsafe static uint* Layer1Pointer = null;

	private static IntPtr Layer1Handle = IntPtr.Zero;

	private static uint Layer1Width = 0u;

	private static uint Layer1Height = 0u;

	private static uint Layer1Left = 0u;

	private static uint Layer1Top = 0u;

	/// <summary>
	/// Extent is Left plus one whenever Top + Height is nonzero, and equals Left otherwise.
	/// Example: Left 5, Top 0, Height 768 gives 6.
	/// </summary>
	private static uint Layer1Extent = 0u;

	private unsafe static uint* Layer2Pointer = null;

	private static IntPtr Layer2Handle = IntPtr.Zero;

	private static uint Layer2Width = 0u;

	private static uint Layer2Height = 0u;

	private static uint Layer2Left = 0u;

	private static uint Layer2Top = 0u;

	private static uint Layer2Extent = 0u;

	private unsafe static uint* Layer3Pointer = null;

	private static IntPtr Layer3Handle = IntPtr.Zero;

	private static uint Layer3Width = 0u;

	private static uint Layer3Height = 0u;

	private static uint Layer3Left = 0u;

	private static uint Layer3Top = 0u;

	private static uint Layer3Extent = 0u;

	private unsafe static uint* Layer4Pointer = null;

	private static IntPtr Layer4Handle = IntPtr.Zero;

	private static uint Layer4Width = 0u;

	private static uint Layer4Height = 0u;

	private static uint Layer4Left = 0u;

	private static uint Layer4Top = 0u;

	private static uint Layer4Extent = 0u;

	protected bool IsDisposed = false;

	/// <summary>
	/// These are fed to the pixel routines as the image width and height. Their product is taken as
	/// the pixel count of Pixels.
	/// </summary>
	protected int Width = 0;

	protected int Height = 0;

	/// <summary>
	/// Row span of the pixel data, returned by GetSpan.
	/// </summary>
	protected int Span = 0;

	public abstract PixelBuffer Duplicate();

	public abstract void Dispose();

	public abstract bool IsSolid();

	public abstract bool IsEmpty();

	public abstract PixelBuffer CropTo(int p0, int p1, int p2, int p3);

	public abstract PixelBuffer CropFromPointer(uint p0, int p1, int p2, int p3, int p4);

	public abstract bool ContainsPoint(int p0, int p1);

	public abstract bool ContainsRect(int p0, int p1, int p2, int p3);

	public abstract bool ApplyFilter(bool p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7);

	public abstract PixelBuffer Invert();

	public abstract PixelBuffer Tint(int p0, int p1, int p2);

	public abstract PixelBuffer ScaleBy(int p0, int p1);

	public abstract PixelBuffer Shift(int p0, int p1);

	public abstract PixelBuffer FlipRows(int p0, int p1);

	public abstract PixelBuffer Blur(int p0, int p1, int p2, int p3);

	public abstract PixelBuffer Sharpen(int p0, int p1);

	public abstract PixelBuffer Posterize(int p0, int p1, int p2, int p3);

	public abstract PixelBuffer Dither(bool p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7, int p8, int p9);

	public abstract PixelBuffer Outline(int p0, int p1, int p2, int p3);

	public abstract PixelBuffer Emboss(int p0, int p1, int p2, int p3);

	public abstract PixelBuffer Threshold(int p0, int p1, bool p2);

	public abstract PixelBuffer Sepia(bool p0, int p1, int p2, int p3, int p4, int p5, int p6, int p7);

	public abstract PixelBuffer Desaturate(uint p0);

	public abstract PixelBuffer Brighten(uint p0, int p1, int p2, int p3);

	public abstract PixelBuffer Darken(uint p0, int p1, int p2);

	public abstract PixelBuffer Contrast(uint p0, int p1, int p2);

	public abstract PixelBuffer Saturate(uint p0, int p1, int p2);

	public abstract PixelBuffer Tone(uint p0, int p1, int p2, int p3, int p4);

	public abstract PixelBuffer Gamma(uint p0, int p1, int p2);

	public abstract PixelBuffer Levels(uint p0, int p1, int p2, int p3, int p4);

	public abstract PixelBuffer Vignette(uint p0, bool p1, int p2, int p3, int p4, int p5, int p6, int p7, int p8, int p9, int p10);

	public abstract PixelBuffer Pixelate(uint p0, int p1, int p2, int p3, int p4);

	public abstract PixelBuffer AddNoise(uint p0, int p1, int p2, int p3, int p4);

	public abstract PixelBuffer Solarize(uint p0, int p1, int p2, bool p3);

	public abstract PixelBuffer Colorize(uint p0, bool p1, int p2, int p3, int p4, int p5, int p6, int p7, int p8);

	public abstract bool Stamp(uint p0, PooledBitmap p1);

	public abstract bool StampScaled(uint p0, PooledBitmap p1, int p2, int p3, int p4);

	public abstract bool StampTiled(uint p0, PooledBitmap p1, int p2, int p3);

	public abstract bool StampMasked(uint p0, PooledBitmap p1, int p2, int p3);

	public abstract bool StampMirrored(uint p0, PooledBitmap p1, int p2, int p3, bool p4);

	/// <summary>
	/// Runs once, before the first use of the type. The order matters: screen size first, then the
	/// encoder settings, then the four layers sized to that screen. A failure while reserving a
	/// layer surfaces as LookupMissException, which leaves the type unusable for the rest of the
	/// process.
	/// </summary>
	static unsafe PixelBuffer()
	{
		PixelBuffer.DefaultWidth = ScreenFormBase.GetScreenWidth();
		PixelBuffer.DefaultHeight = ScreenFormBase.GetScreenHeight();
		PixelLayerAllocator.LoaderState state = null;
		// These re-create the sets already built by the field initializers, so every set starts
		// empty before its slots are filled below.
		PixelBuffer.QualityParams2 = new EncoderParameters(2);
		PixelBuffer.AlternateParams = new EncoderParameters(2);
		PixelBuffer.ArgbParams = new EncoderParameters(2);
		PixelBuffer.DefaultParams = new EncoderParameters(2);
		PixelBuffer.QualityParams = new EncoderParameters(1);
		// Quality 100 is the highest JPEG quality the encoder accepts. Each depth parameter is
		// created only once and then shared by several parameter sets.
		PixelBuffer.QualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
		PixelBuffer.Color24Param = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 24L);
		PixelBuffer.Color8Param = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 8L);
		PixelBuffer.Color4Param = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 4L);
		PixelBuffer.Color1Param = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 1L);
		try
		{
			PixelBuffer.CodecEncoders = ImageCodecInfo.GetImageEncoders();
		}
		catch (Exception)
		{
			PixelBuffer.CodecEncoders = new ImageCodecInfo[0];
		}
		// Each set must have both of its slots filled before it is handed to an encoder, because
		// an unfilled slot is null.
		PixelBuffer.QualityParams2.Param[0] = PixelBuffer.QualityParam;
		PixelBuffer.QualityParams2.Param[1] = PixelBuffer.Color24Param;
		PixelBuffer.AlternateParams.Param[0] = PixelBuffer.QualityParam;
		PixelBuffer.AlternateParams.Param[1] = PixelBuffer.Color8Param;
		PixelBuffer.ArgbParams.Param[0] = PixelBuffer.QualityParam;
		PixelBuffer.ArgbParams.Param[1] = PixelBuffer.Color4Param;
		PixelBuffer.DefaultParams.Param[0] = PixelBuffer.QualityParam;
		PixelBuffer.DefaultParams.Param[1] = PixelBuffer.Color1Param;
		PixelBuffer.QualityParams.Param[0] = PixelBuffer.QualityParam;
		int num = 0;
		// A linear scan that keeps the last encoder matching each format. Any format that is not
		// found leaves its codec field null, and callers must allow for that.
		while (num < PixelBuffer.CodecEncoders.Length)
		{
			if (PixelBuffer.CodecEncoders[num].FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
			{
				PixelBuffer.JpegCodec = PixelBuffer.CodecEncoders[num];
			}
			else if (PixelBuffer.CodecEncoders[num].FormatID == System.Drawing.Imaging.ImageFormat.Png.Guid)
			{
				PixelBuffer.PngCodec = PixelBuffer.CodecEncoders[num];
			}
			else if (PixelBuffer.CodecEncoders[num].FormatID == System.Drawing.Imaging.ImageFormat.Exif.Guid)
			{
				PixelBuffer.ExifCodec = PixelBuffer.CodecEncoders[num];
			}
			num++;
		}
		try
		{
			// The four allocations are identical. A null result at any point aborts the whole
			// constructor. Layers reserved before the failure keep their values and are never
			// released here.
			state = PixelLayerAllocator.Allocate(PixelBuffer.DefaultWidth, PixelBuffer.DefaultHeight);
			if (state == null)
			{
				throw new AbortException();
			}
			PixelBuffer.Layer1Handle = state.handle;
			PixelBuffer.Layer1Pointer = state.pixels;
			PixelBuffer.Layer1Height = state.height;
			PixelBuffer.Layer1Width = state.width;
			PixelBuffer.Layer1Left = state.left;
			PixelBuffer.Layer1Top = state.top;
			// The unsigned sum Top + Height wraps on overflow. A sum that wraps to exactly zero
			// gives an extent equal to Left.
			PixelBuffer.Layer1Extent = PixelBuffer.Layer1Left + ((PixelBuffer.Layer1Top + PixelBuffer.Layer1Height > 0u)?1u:0u);
			state = PixelLayerAllocator.Allocate(PixelBuffer.DefaultWidth, PixelBuffer.DefaultHeight);
			if (state == null)
			{
				throw new AbortException();
			}
			PixelBuffer.Layer2Handle = state.handle;
			PixelBuffer.Layer2Pointer = state.pixels;
			PixelBuffer.Layer2Height = state.height;
			PixelBuffer.Layer2Width = state.width;
			PixelBuffer.Layer2Left = state.left;
			PixelBuffer.Layer2Top = state.top;
			PixelBuffer.Layer2Extent = PixelBuffer.Layer2Left + ((PixelBuffer.Layer2Top + PixelBuffer.Layer2Height > 0u)?1u:0u);
			state = PixelLayerAllocator.Allocate(PixelBuffer.DefaultWidth, PixelBuffer.DefaultHeight);
			if (state == null)
			{
				throw new AbortException();
			}
			PixelBuffer.Layer3Handle = state.handle;
			PixelBuffer.Layer3Pointer = state.pixels;
			PixelBuffer.Layer3Height = state.height;
			PixelBuffer.Layer3Width = state.width;
			PixelBuffer.Layer3Left = state.left;
			PixelBuffer.Layer3Top = state.top;
			PixelBuffer.Layer3Extent = PixelBuffer.Layer3Left + ((PixelBuffer.Layer3Top + PixelBuffer.Layer3Height > 0u)?1u:0u);
			state = PixelLayerAllocator.Allocate(PixelBuffer.DefaultWidth, PixelBuffer.DefaultHeight);
			if (state == null)
			{
				throw new AbortException();
			}
			PixelBuffer.Layer4Handle = state.handle;
			PixelBuffer.Layer4Pointer = state.pixels;
			PixelBuffer.Layer4Height = state.height;
			PixelBuffer.Layer4Width = state.width;
			PixelBuffer.Layer4Left = state.left;
			PixelBuffer.Layer4Top = state.top;
			PixelBuffer.Layer4Extent = PixelBuffer.Layer4Left + ((PixelBuffer.Layer4Top + PixelBuffer.Layer4Height > 0u)?1u:0u);
		}
		catch (Exception inner)
		{
			throw new LookupMissException(inner);
		}
	}

	/// <summary>
	/// GetOriginX and GetOriginY return Width and Height, not an origin offset.
	/// </summary>
	internal int GetSpan()
	{
		return this.Span;
	}

	internal int GetOriginX()
	{
		return this.Width;
	}

	internal int GetOriginY()
	{
		return this.Height;
	}

	/// <summary>
	/// Every operation below follows the same contract. It returns false, and never throws, when
	/// this buffer or the other buffer is disposed or null, or when the pixel routine throws. A
	/// failed call may still have partly written the pixels.
	/// </summary>
	internal unsafe bool ComposeOver(PixelBuffer other, uint s)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// The weight is taken from 1024, which is the full scale. s = 256 passes 768, so s
				// runs from 0 to 1024. Any s above 1024 wraps around the unsigned range to a very
				// large weight.
				PixelEffects.BlendLayers(this.Width, this.Height, other.Pixels, this.Pixels, 1024u - s);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool ComposeUnder(PixelBuffer other, uint p)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// The same 1024-complement applies as in ComposeOver. For example, p = 1024 passes
				// a weight of 0.
				PixelEffects.CompositeLayers(this.Width, this.Height, other.Pixels, this.Pixels, 1024u - p);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool CopyFrom2(PixelBuffer other)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelEffects.MaskedAlphaCopy(this.Width, this.Height, other.Pixels, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool CopyFromMasked(PixelBuffer other)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// CopyFromMasked and CopyFromAlt make the same call, so the two behave the same.
				PixelEffects.MaxPixelBlend(this.Width, this.Height, other.Pixels, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool CopyFromAlt(PixelBuffer other)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelEffects.MaxPixelBlend(this.Width, this.Height, other.Pixels, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlendWith(PixelBuffer other, uint s)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// Here s is passed through unchanged. Unlike the compose methods, it is not
				// complemented against 1024.
				PixelEffects.ApplyNeighborhoodBlurBlend(this.Width, this.Height, other.Pixels, this.Pixels, s);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool XorWith(PixelBuffer other)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelEffects.MinPixelBlend(this.Width, this.Height, other.Pixels, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Clear()
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// Despite its name, Clear binarizes the pixels against a maximum mask and does not
				// zero them.
				PixelEffects.BinarizeMaxMask(this.Width, this.Height, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Fill(int k)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// Fill and ColorOps use the same threshold k, one plain and one inverted, so the
				// pixels each one selects are the opposite set.
				PixelEffects.ApplyAlphaThreshold(this.Width, this.Height, this.Pixels, k);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool ColorOps(int k)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelEffects.ApplyAlphaThresholdInverted(this.Width, this.Height, this.Pixels, k);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool FillOps()
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelEffects.BinarizeByMinimum(this.Width, this.Height, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Flip()
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelEffects.BinarizeMinMask(this.Width, this.Height, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool MaskWith(PixelBuffer other)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelEffects.ComposeMinimum(this.Width, this.Height, other.Pixels, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// A PooledBitmap gets a blank scratch buffer of the same size and tag, and the filter writes
	/// through it. Any other buffer runs the filter with no scratch buffer and the flag set to
	/// false. The scratch buffer is disposed on both the success path and the failure path, so none
	/// is leaked.
	/// </summary>
	internal unsafe bool Draw(int k, uint s)
	{
		PixelBuffer e = null;
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				bool flag = this is PooledBitmap;
				if (flag)
				{
					// The scratch buffer takes its pool tag from this buffer, so it is drawn from
					// the same pool.
					e = PooledBitmap.CreateBlank((this as PooledBitmap).GetBufferTag(), this.Width, this.Height);
					EdgeFilter.DispatchOperation(k, this.Width, this.Height, this.Pixels, e.Pixels, true, s);
					e.Dispose();
					e = null;
					result = true;
				}
				else
				{
					EdgeFilter.DispatchOperation(k, this.Width, this.Height, this.Pixels, null, false, s);
					result = true;
				}
			}
			catch (Exception)
			{
				if (e != null)
				{
					e.Dispose();
					e = null;
				}
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool DrawOpaque(int k)
	{
		PixelBuffer e = null;
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				bool flag = this is PooledBitmap;
				if (flag)
				{
					e = PooledBitmap.CreateBlank((this as PooledBitmap).GetBufferTag(), this.Width, this.Height);
					EdgeFilter.ExecuteEdgeFilter(k, this.Width, this.Height, this.Pixels, e.Pixels, true);
					e.Dispose();
					e = null;
					result = true;
				}
				else
				{
					EdgeFilter.ExecuteEdgeFilter(k, this.Width, this.Height, this.Pixels, null, false);
					result = true;
				}
			}
			catch (Exception)
			{
				if (e != null)
				{
					e.Dispose();
					e = null;
				}
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Reads from the other buffer and writes into this one, with the flag set to false. This is
	/// the reverse of the direction Draw uses.
	/// </summary>
	internal unsafe bool DrawFrom(int k, PixelBuffer other, uint s)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				EdgeFilter.DispatchOperation(k, this.Width, this.Height, other.Pixels, this.Pixels, false, s);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool DrawFromOpaque(int k, PixelBuffer other)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				EdgeFilter.ExecuteEdgeFilter(k, this.Width, this.Height, other.Pixels, this.Pixels, false);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// The caller's pointer is used as the output, with the flag set to true. It must address at
	/// least Width × Height pixels, because no check is made here.
	/// </summary>
	internal unsafe bool DrawPointer(int k, uint* other, uint s)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				EdgeFilter.DispatchOperation(k, this.Width, this.Height, this.Pixels, other, true, s);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool DrawPointerOpaque(int k, uint* other)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				EdgeFilter.ExecuteEdgeFilter(k, this.Width, this.Height, this.Pixels, other, true);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Smooth(bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ApplyGrayscale(this.Width, this.Height, this.Pixels, specific);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool FillColor(uint color)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ConvertToGrayscaleByChannel(this.Width, this.Height, this.Pixels, color);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Overlay(PixelBuffer other, uint algorithm)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ApplyAveragingFilter(this.Width, this.Height, other.Pixels, this.Pixels, algorithm);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Merge(PixelBuffer other)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.TransformColorsTo(this.Width, this.Height, other.Pixels, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool HandlePool(PixelBuffer other, uint alpha, bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				ImageFilters.MedianFilter(this.Width, this.Height, other.Pixels, this.Pixels, alpha, specific);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool MaskOps(PixelBuffer other, uint glowAlpha, bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				ImageFilters.MeanFilter(this.Width, this.Height, other.Pixels, this.Pixels, glowAlpha, specific);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool TransferScaled(PixelBuffer other, uint parameters, bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				ImageFilters.JitterFilter(this.Width, this.Height, other.Pixels, this.Pixels, parameters, specific);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool TransferMasked(PixelBuffer other, uint parameters, bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				ImageFilters.UnsupportedFilter(this.Width, this.Height, other.Pixels, this.Pixels, parameters, specific);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Lock and Unlock do not lock anything. Each one changes the pixel values in place.
	/// </summary>
	internal unsafe bool Lock(bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.SpreadBlueToAll(this.Width, this.Height, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Unlock()
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.InvertToGray(this.Width, this.Height, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Shade(int adjust)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// f is called with the adjustment first and the size after it, which is the
				// reverse of the argument order used by the other pixel routines.
				LevelsProcessor.ApplyAutoLevels(adjust, this.Width, this.Height, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Negate(bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ApplySepia(this.Width, this.Height, this.Pixels, specific);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// The result reaches the caller only through specific. The return value reports only whether
	/// the check ran, so the value in specific means nothing when false is returned.
	/// </summary>
	internal unsafe bool ReadState(ref bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				specific = PixelFilters.IsGrayscale(this.Width, this.Height, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlitOps()
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.Invert(this.Width, this.Height, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Rotate(int tune)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.InvertChannels(this.Width, this.Height, this.Pixels, tune);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Bleach(int adjust)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ClearChannels(this.Width, this.Height, this.Pixels, adjust);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool TintRgb(int add, int subtract, int fill)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// Mode 0 uses the three separate values. BitmapLoader calls the same routine in
				// mode 2 with one value repeated for all three.
				LevelsProcessor.ApplyCurves(0, this.Width, this.Height, this.Pixels, add, subtract, fill);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool FillRect(uint color)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				LevelsProcessor.ApplyIterativeTables(this.Width, this.Height, this.Pixels, false, color);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool FillRectAlt(uint color)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				LevelsProcessor.ApplyIterativeTables(this.Width, this.Height, this.Pixels, true, color);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Fade()
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				LevelsProcessor.ApplyIterativeSingleTable(this.Width, this.Height, this.Pixels, false);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool FadeFull()
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				LevelsProcessor.ApplyIterativeSingleTable(this.Width, this.Height, this.Pixels, true);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Sequence: rent a 1K table, fill it from the pixels, derive num from it together with p,
	/// return the table, and only then rewrite the pixels using num for all three channels. The
	/// table is returned before the rewrite, so it is held for no longer than needed.
	/// </summary>
	internal unsafe bool SaveTo(uint* p)
	{
		PooledBlock bo = null;
		uint* dgi = null;
		uint num = 0u;
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				bo = ImageLookupTables.Rent1KBuffer();
				// A null rent is turned into an exception so that it goes down the common failure
				// path.
				if (bo == null)
				{
					throw new AbortException();
				}
				dgi = (uint*)bo.baseAddress;
				PixelOps2.CountGrayHistogram(this.Width, this.Height, this.Pixels, dgi);
				PixelOps2.FindMatchingLevel(p, dgi, ref num);
				ImageLookupTables.Return1KBuffer(bo);
				bo = null;
				SpriteOps.ApplyRanged(2, this.Width, this.Height, this.Pixels, (int)num, (int)num, (int)num);
				result = true;
			}
			catch (Exception)
			{
				// The table is given back on failure as well. A pool slot that was never returned
				// would stay rented.
				if (bo != null)
				{
					ImageLookupTables.Return1KBuffer(bo);
					bo = null;
				}
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Same pattern as SaveTo, with one table each for red, green and blue. Each table is returned
	/// as soon as its channel value has been derived. The catch releases only the tables that are
	/// still held, because each one is set to null after it is returned.
	/// </summary>
	internal unsafe bool SaveChannels(uint* red, uint* green, uint* blue)
	{
		PooledBlock bo = null;
		PooledBlock bo2 = null;
		PooledBlock bo3 = null;
		uint* dgi = null;
		uint* dgi2 = null;
		uint* dgi3 = null;
		uint num = 0u;
		uint num2 = 0u;
		uint num3 = 0u;
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				bo = ImageLookupTables.Rent1KBuffer();
				if (bo == null)
				{
					throw new AbortException();
				}
				dgi = (uint*)bo.baseAddress;
				bo2 = ImageLookupTables.Rent1KBuffer();
				if (bo2 == null)
				{
					throw new AbortException();
				}
				dgi2 = (uint*)bo2.baseAddress;
				bo3 = ImageLookupTables.Rent1KBuffer();
				if (bo3 == null)
				{
					throw new AbortException();
				}
				dgi3 = (uint*)bo3.baseAddress;
				PixelOps2.CountRgbHistograms(this.Width, this.Height, this.Pixels, dgi, dgi2, dgi3);
				PixelOps2.FindMatchingLevel(red, dgi, ref num);
				ImageLookupTables.Return1KBuffer(bo);
				bo = null;
				PixelOps2.FindMatchingLevel(green, dgi2, ref num2);
				ImageLookupTables.Return1KBuffer(bo2);
				bo2 = null;
				PixelOps2.FindMatchingLevel(blue, dgi3, ref num3);
				ImageLookupTables.Return1KBuffer(bo3);
				bo3 = null;
				// Mode 0 with three separate channel values, where SaveTo uses mode 2 with one
				// value.
				SpriteOps.ApplyRanged(0, this.Width, this.Height, this.Pixels, (int)num, (int)num2, (int)num3);
				result = true;
			}
			catch (Exception)
			{
				if (bo != null)
				{
					ImageLookupTables.Return1KBuffer(bo);
					bo = null;
				}
				if (bo2 != null)
				{
					ImageLookupTables.Return1KBuffer(bo2);
					bo2 = null;
				}
				if (bo3 != null)
				{
					ImageLookupTables.Return1KBuffer(bo3);
					bo3 = null;
				}
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BitmapLoader(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				LevelsProcessor.ApplyCurves(2, this.Width, this.Height, this.Pixels, commit, commit, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool MergeMode(PixelBuffer other, bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyGrayscale(this.Width, this.Height, other.Pixels, this.Pixels, specific);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Splice(PixelBuffer other)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else if (other == null)
		{
			result = false;
		}
		else if (other.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyInvertedToGray(this.Width, this.Height, other.Pixels, this.Pixels);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Warm(int red)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.SetAlphaByBlueThreshold(this.Width, this.Height, this.Pixels, red);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Cool(int green)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.PixelPool(this.Width, this.Height, this.Pixels, green);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Hue(int blue)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.SetAlphaByGreenThreshold(this.Width, this.Height, this.Pixels, blue);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Saturation(int alpha)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.InvertBlueByThreshold(this.Width, this.Height, this.Pixels, alpha);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Unlike the methods above, this one and the other threshold blends that take a second buffer
	/// do not check it. A null or disposed buffer fails inside the try and returns false, instead
	/// of being rejected up front.
	/// </summary>
	internal unsafe bool BlendAdd(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// BlendAdd and BlendIf with specific set make the same call. BlendMultiply and
				// BlendSubtract also share a routine, as do BlendScreen and BlendDodge, and
				// BlendOverlay and BlendBurn.
				PixelFilters.CopyAlphaByBlueThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlendMultiply(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyAlphaByRedThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlendScreen(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyAlphaByGreenThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlendOverlay(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyInvertedBlueThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Exposure(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.SetAlphaByBlueThresholdCopy(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Dim(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// Dim and Cool call the same routine, so for an equal value the two behave the
				// same.
				PixelFilters.PixelPool(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Lighten(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.SetAlphaByGreenThreshold(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Burn(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.InvertBlueByThreshold(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlendDifference(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyAlphaByBlueThresholdWithDest(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlendSubtract(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyAlphaByRedThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlendDodge(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyAlphaByGreenThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlendBurn(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyInvertedBlueThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// specific chooses between the plain and the copy form of the blue-threshold alpha routine.
	/// Warm and Exposure each call one of these forms directly.
	/// </summary>
	internal unsafe bool ShiftIf(int commit, bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				if (specific)
				{
					PixelFilters.SetAlphaByBlueThreshold(this.Width, this.Height, this.Pixels, commit);
				}
				else
				{
					PixelFilters.SetAlphaByBlueThresholdCopy(this.Width, this.Height, this.Pixels, commit);
				}
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool BlendIf(PixelBuffer other, int commit, bool specific)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				if (specific)
				{
					PixelFilters.CopyAlphaByBlueThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				}
				else
				{
					PixelFilters.CopyAlphaByBlueThresholdWithDest(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				}
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Bevel(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ThresholdAlphaMask(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Chill(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ClearRedThreshold(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Ramp(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ClearGreenThreshold(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Ripple(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ClearBlueThreshold(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool XorBlend(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyClearAlphaThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool AndBlend(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyClearRedThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool OrBlend(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyClearGreenThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool NotBlend(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyClearBlueThresholdTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Hatch(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ThresholdInvertRed(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Crosshatch(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ThresholdInvertGreen(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Stipple(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ThresholdInvertGreenInPlace(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool Scatter(int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.ThresholdInvertBlue(this.Width, this.Height, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool LightenWith(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyAlphaThresholdBlueTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool DarkenWith(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyThresholdInvertRedTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool AverageWith(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyThresholdInvertGreenTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool MinWith(PixelBuffer other, int commit)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.CopyThresholdInvertBlueTo(this.Width, this.Height, other.Pixels, this.Pixels, commit);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	internal unsafe bool FillWithColor(Color color)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				// ToArgb gives the 0xAARRGGBB form, and the cast keeps those bits unchanged.
				// Opaque white, for example, becomes 0xFFFFFFFF.
				PixelFilters.FillWithColor(this.Width, this.Height, this.Pixels, (uint)color.ToArgb());
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// The value is passed as a raw packed ARGB value with no conversion, so it must already be in
	/// 0xAARRGGBB form.
	/// </summary>
	internal unsafe bool FillWithArgb(uint color)
	{
		bool result;
		if (this.IsDisposed)
		{
			result = false;
		}
		else
		{
			try
			{
				PixelFilters.FillWithColor(this.Width, this.Height, this.Pixels, color);
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
		}
		return result;
	}
}
