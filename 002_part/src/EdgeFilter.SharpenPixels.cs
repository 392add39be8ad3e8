internal sealed partial class EdgeFilter
{
	/// <summary>
	/// Applies a 3x3 kernel to the first byte in memory of every 32-bit source pixel and writes the
	/// clamped result as an opaque gray pixel. The kernel weights the centre by 9 and each of the
	/// eight neighbours by -1. Interior, edges and corners are handled in separate passes. In each
	/// pass, missing neighbours point at the nearest pixel that exists, so a border pixel sees its
	/// own row or column repeated. A flat area keeps its value: 9c - 8c = c.
	/// </summary>
	private static unsafe void SharpenPixels(int width, int height, uint* source, uint* target, bool copyBack)
	{
		int pixelCount = 0;
		uint packed = 0u;
		byte* packedBytes = null;
		uint* output = null;
		int clampMask = 0;
		byte* center = null;
		byte* top = null;
		byte* bottom = null;
		byte* topLeft = null;
		byte* left = null;
		byte* bottomLeft = null;
		byte* right = null;
		byte* topRight = null;
		byte* bottomRight = null;
		int value = 0;
		// buffer is set only when the caller passes no target. It then holds the output until that
		// is copied back over source and disposed.
		NativeBuffer buffer = null;
		uint* result = null;
		// These checks run before the try block, so they throw IndexFault directly instead of
		// being wrapped in FormatFault.
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (source == null)
		{
			throw new IndexFault();
		}
		try
		{
			pixelCount = width * height;
			if (target == null)
			{
				// The requested size is the pixel byte count rounded up to a whole multiple of
				// 4096. For 100 by 100 pixels, 40000 bytes is not a multiple, so 40000 / 4096 *
				// 4096 + 4096 = 40960 bytes are requested.
				buffer = BufferAllocator.dhx((pixelCount * 4 % 4096 == 0) ? (pixelCount * 4) : (pixelCount * 4 / 4096 * 4096 + 4096), false);
				// A null buffer means allocation failed. The EmptyFault thrown here is caught
				// below and rethrown as a FormatFault.
				if (buffer == null)
				{
					throw new EmptyFault();
				}
				result = (uint*)buffer.dhc;
			}
			else
			{
				result = target;
			}
			// packedBytes aliases the four bytes of packed, so writing bytes 0 to 3 through it
			// builds the uint stored into each output pixel.
			packedBytes = (byte*)(&packed);
			// Interior pass covers every pixel with all eight neighbours, which exist only when
			// both sides are at least 3.
			if (width >= 3 && height >= 3)
			{
				// output starts at row 1, column 1. The nine read pointers start at the top-left
				// of that pixel's window: one row stride (width << 2 bytes) apart vertically and 4
				// bytes apart horizontally.
				output = result + width + 1;
				topLeft = (byte*)source;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				top = topLeft + 4;
				center = left + 4;
				bottom = bottomLeft + 4;
				topRight = top + 4;
				right = center + 4;
				bottomRight = bottom + 4;
				for (int row = 0; row < height - 2; row++)
				{
					for (int column = 0; column < width - 2; column++)
					{
						// Nine times the centre minus the eight neighbours, with 9c computed as (c
						// << 3) + c. Before clamping the sum ranges from -2040 to 2295; a centre
						// of 100 among neighbours of 90 gives 900 - 720 = 180.
						value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
						// Branchless clamp at zero: value >> 31 is -1 for a negative sum, so the
						// AND zeroes it, and -20 becomes 0.
						value &= ~(value >> 31);
						// The subtraction binds before the shift, so clampMask is -1 only when
						// value exceeds 255. For 300, 255 - 300 = -45 gives -1 and the next line
						// yields 255; for 100 the mask is 0 and the value stays 100.
						clampMask = 255 - value >> 31;
						value = (~clampMask & value) | (clampMask & 0xFF);
						*packedBytes = (byte)value;
						// Bytes 0 to 2 get the same value and byte 3 gets 255, giving a gray pixel
						// with a fully set fourth byte.
						packedBytes[1] = *packedBytes;
						packedBytes[2] = *packedBytes;
						packedBytes[3] = 255;
						*output = packed;
						output++;
						topLeft += 4;
						left += 4;
						bottomLeft += 4;
						top += 4;
						center += 4;
						bottom += 4;
						topRight += 4;
						right += 4;
						bottomRight += 4;
					}
					// After width - 2 pixels the window's left column sits two pixels from the row
					// end. Skipping 8 bytes moves every read pointer to the next row's start, and
					// skipping 2 output pixels passes the right edge and next left edge, which the
					// edge passes fill.
					output += 2;
					topLeft += 8;
					left += 8;
					bottomLeft += 8;
					top += 8;
					center += 8;
					bottom += 8;
					topRight += 8;
					right += 8;
					bottomRight += 8;
				}
			}
			// Left and right edge columns, excluding corners, for images at least 3 rows tall.
			if (height >= 3)
			{
				if (width >= 2)
				{
					output = result + width;
					topLeft = (byte*)source;
					left = topLeft + (width << 2);
					bottomLeft = left + (width << 2);
					// top, center and bottom coincide with the left pointers, so the missing left
					// neighbours repeat the edge pixel itself.
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top + 4;
					right = center + 4;
					bottomRight = bottom + 4;
					// Each step moves every read pointer down one row stride, and output advances
					// by width so it stays in column 0.
					for (int row = 0; row < height - 2; row++, output += width)
					{
						value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
						value &= ~(value >> 31);
						clampMask = 255 - value >> 31;
						value = (~clampMask & value) | (clampMask & 0xFF);
						*packedBytes = (byte)value;
						packedBytes[1] = *packedBytes;
						packedBytes[2] = *packedBytes;
						packedBytes[3] = 255;
						*output = packed;
						topLeft += width << 2;
						left += width << 2;
						bottomLeft += width << 2;
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top + 4;
						right = center + 4;
						bottomRight = bottom + 4;
					}
					// Right column: output starts at the last pixel of row 1. The window mirrors
					// the left pass: topRight, right and bottomRight are the edge column, with the
					// left pointers one pixel inward.
					output = result + (width << 1) - 1;
					topRight = (byte*)(source + width) - 4;
					right = topRight + (width << 2);
					bottomRight = right + (width << 2);
					top = topRight;
					center = right;
					bottom = bottomRight;
					topLeft = top - 4;
					left = center - 4;
					bottomLeft = bottom - 4;
					for (int row = 0; row < height - 2; row++, output += width)
					{
						value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
						value &= ~(value >> 31);
						clampMask = 255 - value >> 31;
						value = (~clampMask & value) | (clampMask & 0xFF);
						*packedBytes = (byte)value;
						packedBytes[1] = *packedBytes;
						packedBytes[2] = *packedBytes;
						packedBytes[3] = 255;
						*output = packed;
						topRight += width << 2;
						right += width << 2;
						bottomRight += width << 2;
						top = topRight;
						center = right;
						bottom = bottomRight;
						topLeft = top - 4;
						left = center - 4;
						bottomLeft = bottom - 4;
					}
				}
				else
				{
					// A single column stores one pixel per row, so the window steps down 4 bytes
					// and every horizontal neighbour is the pixel itself. For pixels a, b, c the
					// middle result is 7b - 3a - 3c, so 50, 50, 50 stays 50.
					output = result + 1;
					topLeft = (byte*)source;
					left = topLeft + 4;
					bottomLeft = left + 4;
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top;
					right = center;
					bottomRight = bottom;
					for (int row = 0; row < height - 2; row++)
					{
						value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
						value &= ~(value >> 31);
						clampMask = 255 - value >> 31;
						value = (~clampMask & value) | (clampMask & 0xFF);
						*packedBytes = (byte)value;
						packedBytes[1] = *packedBytes;
						packedBytes[2] = *packedBytes;
						packedBytes[3] = 255;
						*output = packed;
						output++;
						topLeft += 4;
						left += 4;
						bottomLeft += 4;
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top;
						right = center;
						bottomRight = bottom;
					}
				}
			}
			// Top and bottom edge rows, excluding corners, for images at least 3 columns wide.
			if (width >= 3)
			{
				if (height >= 2)
				{
					output = result + 1;
					topLeft = (byte*)source;
					// left, center and right alias the first row, so the missing row above repeats
					// that row.
					left = topLeft;
					bottomLeft = left + (width << 2);
					top = topLeft + 4;
					center = top;
					bottom = bottomLeft + 4;
					topRight = top + 4;
					right = topRight;
					bottomRight = bottom + 4;
					for (int column = 0; column < width - 2; column++)
					{
						value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
						value &= ~(value >> 31);
						clampMask = 255 - value >> 31;
						value = (~clampMask & value) | (clampMask & 0xFF);
						*packedBytes = (byte)value;
						packedBytes[1] = *packedBytes;
						packedBytes[2] = *packedBytes;
						packedBytes[3] = 255;
						*output = packed;
						output++;
						topLeft += 4;
						left = topLeft;
						bottomLeft += 4;
						top = topLeft + 4;
						center = top;
						bottom = bottomLeft + 4;
						topRight = top + 4;
						right = topRight;
						bottomRight = bottom + 4;
					}
					// Bottom row: output starts at column 1 of the last row. The window's top
					// pointers sit on the second-to-last row, while middle and bottom both alias
					// the last row.
					output = result + width * height - width + 1;
					topLeft = (byte*)(source + width * height - (width << 1));
					left = topLeft + (width << 2);
					bottomLeft = left;
					top = topLeft + 4;
					center = left + 4;
					bottom = center;
					topRight = top + 4;
					right = center + 4;
					bottomRight = right;
					for (int column = 0; column < width - 2; column++)
					{
						value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
						value &= ~(value >> 31);
						clampMask = 255 - value >> 31;
						value = (~clampMask & value) | (clampMask & 0xFF);
						*packedBytes = (byte)value;
						packedBytes[1] = *packedBytes;
						packedBytes[2] = *packedBytes;
						packedBytes[3] = 255;
						*output = packed;
						output++;
						topLeft += 4;
						left += 4;
						bottomLeft = left;
						top = topLeft + 4;
						center = left + 4;
						bottom = center;
						topRight = top + 4;
						right = center + 4;
						bottomRight = right;
					}
				}
				else
				{
					// A single row: all three window rows are the same row, so each result is 7C -
					// 3L - 3R for left L, centre C and right R.
					output = result + 1;
					topLeft = (byte*)source;
					left = topLeft;
					bottomLeft = left;
					top = topLeft + 4;
					center = top;
					bottom = center;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
					for (int column = 0; column < width - 2; column++)
					{
						value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
						value &= ~(value >> 31);
						clampMask = 255 - value >> 31;
						value = (~clampMask & value) | (clampMask & 0xFF);
						*packedBytes = (byte)value;
						packedBytes[1] = *packedBytes;
						packedBytes[2] = *packedBytes;
						packedBytes[3] = 255;
						*output = packed;
						output++;
						topLeft += 4;
						left = topLeft;
						bottomLeft = left;
						top = topLeft + 4;
						center = top;
						bottom = center;
						topRight = top + 4;
						right = topRight;
						bottomRight = right;
					}
				}
			}
			// Corners: the missing row and column alias the pixel's own row and column, so the
			// pixel fills four window slots. The top-left result is 6c - 2·right - 2·below -
			// diagonal.
			if (width >= 2 && height >= 2)
			{
				output = result;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left + (width << 2);
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
				value &= ~(value >> 31);
				clampMask = 255 - value >> 31;
				value = (~clampMask & value) | (clampMask & 0xFF);
				*packedBytes = (byte)value;
				packedBytes[1] = *packedBytes;
				packedBytes[2] = *packedBytes;
				packedBytes[3] = 255;
				*output = packed;
				output = result + width - 1;
				topRight = (byte*)(source + width) - 4;
				right = topRight;
				bottomRight = right + (width << 2);
				top = topRight;
				center = top;
				bottom = bottomRight;
				topLeft = top - 4;
				left = topLeft;
				bottomLeft = bottom - 4;
				value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
				value &= ~(value >> 31);
				clampMask = 255 - value >> 31;
				value = (~clampMask & value) | (clampMask & 0xFF);
				*packedBytes = (byte)value;
				packedBytes[1] = *packedBytes;
				packedBytes[2] = *packedBytes;
				packedBytes[3] = 255;
				*output = packed;
				output = result + width * height - width;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top + 4;
				right = center + 4;
				bottomRight = right;
				value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
				value &= ~(value >> 31);
				clampMask = 255 - value >> 31;
				value = (~clampMask & value) | (clampMask & 0xFF);
				*packedBytes = (byte)value;
				packedBytes[1] = *packedBytes;
				packedBytes[2] = *packedBytes;
				packedBytes[3] = 255;
				*output = packed;
				output = result + width * height - 1;
				topRight = (byte*)(source + width * height - width) - 4;
				right = topRight + (width << 2);
				bottomRight = right;
				top = topRight;
				center = right;
				bottom = center;
				topLeft = top - 4;
				left = center - 4;
				bottomLeft = left;
				value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
				value &= ~(value >> 31);
				clampMask = 255 - value >> 31;
				value = (~clampMask & value) | (clampMask & 0xFF);
				*packedBytes = (byte)value;
				packedBytes[1] = *packedBytes;
				packedBytes[2] = *packedBytes;
				packedBytes[3] = 255;
				*output = packed;
			}
			else if (width == 1 && height == 1)
			{
				// A 1x1 image: all nine pointers alias one pixel, so the value is 9c - 8c = c and
				// the source byte is copied.
				output = result;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = top;
				right = topRight;
				bottomRight = right;
				value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
				value &= ~(value >> 31);
				clampMask = 255 - value >> 31;
				value = (~clampMask & value) | (clampMask & 0xFF);
				*packedBytes = (byte)value;
				packedBytes[1] = *packedBytes;
				packedBytes[2] = *packedBytes;
				packedBytes[3] = 255;
				*output = packed;
			}
			else if (width == 1)
			{
				// Single column of at least two pixels: only its first and last pixels are
				// computed here, the rest by the single-column pass.
				output = result;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left + 4;
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top;
				right = topRight;
				bottomRight = bottom;
				value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
				value &= ~(value >> 31);
				clampMask = 255 - value >> 31;
				value = (~clampMask & value) | (clampMask & 0xFF);
				*packedBytes = (byte)value;
				packedBytes[1] = *packedBytes;
				packedBytes[2] = *packedBytes;
				packedBytes[3] = 255;
				*output = packed;
				// For width 1, source + width * height - (width << 1) is the second-to-last pixel,
				// so left here is the last pixel.
				output = result + width * height - width;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + 4;
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top;
				right = center;
				bottomRight = right;
				value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
				value &= ~(value >> 31);
				clampMask = 255 - value >> 31;
				value = (~clampMask & value) | (clampMask & 0xFF);
				*packedBytes = (byte)value;
				packedBytes[1] = *packedBytes;
				packedBytes[2] = *packedBytes;
				packedBytes[3] = 255;
				*output = packed;
			}
			else
			{
				// Remaining case is a single row of at least two pixels. Only its two end pixels
				// are computed here; the middle ones come from the single-row pass.
				output = result;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = top + 4;
				right = topRight;
				bottomRight = right;
				value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
				value &= ~(value >> 31);
				clampMask = 255 - value >> 31;
				value = (~clampMask & value) | (clampMask & 0xFF);
				*packedBytes = (byte)value;
				packedBytes[1] = *packedBytes;
				packedBytes[2] = *packedBytes;
				packedBytes[3] = 255;
				*output = packed;
				output = result + width - 1;
				topRight = (byte*)(source + width) - 4;
				right = topRight;
				bottomRight = right;
				top = topRight;
				center = top;
				bottom = center;
				topLeft = top - 4;
				left = topLeft;
				bottomLeft = left;
				value = -(*topLeft) + -(*top) + -(*topRight) + -(*left) + ((*center << 3) + *center) + -(*right) + -(*bottomLeft) + -(*bottom) + -(*bottomRight);
				value &= ~(value >> 31);
				clampMask = 255 - value >> 31;
				value = (~clampMask & value) | (clampMask & 0xFF);
				*packedBytes = (byte)value;
				packedBytes[1] = *packedBytes;
				packedBytes[2] = *packedBytes;
				packedBytes[3] = 255;
				*output = packed;
			}
			// Results go to a separate buffer because source must stay unchanged while its
			// neighbours are still being read. After a temporary buffer is used the result is
			// always copied back over source; otherwise this happens only when copyBack is set.
			if (copyBack || buffer != null)
			{
				for (int index = 0; index < pixelCount; index++)
				{
					source[index] = result[index];
				}
			}
			if (buffer != null)
			{
				buffer.Dispose();
				buffer = null;
			}
		}
		catch (System.Exception ex)
		{
			// Any failure inside the try disposes the temporary buffer first. The original
			// exception is then rethrown wrapped in FormatFault.
			if (buffer != null)
			{
				buffer.Dispose();
				buffer = null;
			}
			throw new FormatFault((object)ex);
		}
	}

	/// <summary>
	/// Accepts only modes 0, 1 or 2. Modes 0 and 1 both call ApplySharpen with the same arguments,
	/// and mode 2 runs SharpenPixels.
	/// </summary>
	private static unsafe void SharpenByMode(int mode, int width, int height, uint* source, uint* target, bool copyBack)
	{
		if (mode < 0 || mode > 2)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			ApplySharpen(width, height, source, target, copyBack);
			break;
		case 1:
			ApplySharpen(width, height, source, target, copyBack);
			break;
		case 2:
			SharpenPixels(width, height, source, target, copyBack);
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Same mode check and dispatch shape as SharpenByMode. Here modes 0 and 1 call
	/// ApplyNeighborhoodBlur and mode 2 calls FilterPixels.
	/// </summary>
	internal unsafe static void Sharpen(int mode, int width, int height, uint* source, uint* target, bool copyBack)
	{
		if (mode < 0 || mode > 2)
		{
			throw new IndexFault();
		}
		switch (mode)
		{
		case 0:
			ApplyNeighborhoodBlur(width, height, source, target, copyBack);
			break;
		case 1:
			ApplyNeighborhoodBlur(width, height, source, target, copyBack);
			break;
		case 2:
			FilterPixels(width, height, source, target, copyBack);
			break;
		default:
			throw new LimitFault();
		}
	}
}
