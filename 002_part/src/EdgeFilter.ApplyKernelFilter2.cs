/*
 * Applies a 3×3 sharpening kernel to a 32-bit-per-pixel image: each pixel's first three bytes
 * become twelve times the centre byte minus its eight neighbours, clamped to 0..1020 and mapped
 * through LookupTables.G, with the fourth byte forced to 255. The interior is done first, then the
 * left and right columns, then the top and bottom rows, then the corners. Border pixels read their
 * missing neighbours from the nearest edge pixel. Results go to a separate output buffer, either
 * the caller's scratch or a newly allocated one, and may then be copied back over the source.
 */
using System;

internal sealed partial class EdgeFilter
{
	/// <summary>
	/// The source is read as width*height consecutive 4-byte pixels, row by row. When scratch is
	/// non-null it must hold at least width*height pixels and be a different memory block from
	/// pixels, because neighbours are read from pixels after earlier outputs are written. copyBack
	/// only matters when scratch is supplied: an allocated buffer is always copied back.
	/// </summary>
	private static unsafe void ApplyKernelFilter2(int width, int height, uint* pixels, uint* scratch, bool copyBack)
	{
		int pixelCount = 0;
		uint result = 0u;
		// Byte view of result, so each channel can be stored into its own byte of the packed pixel
		// before the whole uint is written.
		byte* resultBytes = null;
		uint* dest = null;
		// All ones when the clamped sum exceeds 1020, otherwise zero. It selects between the sum
		// and 1020 without branching.
		int mask = 0;
		byte* center = null;
		byte* top = null;
		byte* bottom = null;
		byte* left = null;
		byte* topLeft = null;
		byte* bottomLeft = null;
		byte* right = null;
		byte* topRight = null;
		byte* bottomRight = null;
		int blue = 0;
		int green = 0;
		int red = 0;
		// Non-null only when this method allocated the output itself. The copy-back and the
		// disposal both test it.
		NativeBuffer buffer = null;
		uint* output = null;
		// These checks run before the try block, so IndexFault reaches the caller unwrapped rather
		// than as a FormatFault.
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (pixels == null)
		{
			throw new IndexFault();
		}
		try
		{
			pixelCount = width * height;
			if (scratch == null)
			{
				// The byte count, pixelCount*4, is rounded up to a multiple of 4096. For 100×100
				// pixels that is 40000 bytes: 40000>>12<<12 is 36864, which differs from 40000, so
				// 36864+4096 = 40960 is requested. An exact multiple such as 1024 pixels (4096
				// bytes) is passed unchanged.
				buffer = BufferAllocator.dhx(((pixelCount << 2) >> 12 << 12) == (pixelCount << 2) ? (pixelCount << 2) : ((pixelCount << 2) >> 12 << 12) + 4096, false);
				if (buffer == null)
				{
					// Inside the try, so the catch below rethrows this as a FormatFault.
					throw new EmptyFault();
				}
				output = (uint*)buffer.dhc;
			}
			else
			{
				output = scratch;
			}
			// result is a local, so this pointer stays valid for the whole call.
			resultBytes = (byte*)(&result);
			// Interior pass: pixels that have all eight real neighbours, columns 1..width-2 of
			// rows 1..height-2. For width or height below 3 there are none.
			if (width >= 3 && height >= 3)
			{
				// Output for pixel (1,1). Each output pixel matches the centre of the window
				// below.
				dest = output + width + 1;
				// Nine byte pointers form the 3×3 window over rows 0..2 and columns 0..2. Each is
				// offset by width*4 bytes per row and 4 bytes per column.
				topLeft = (byte*)pixels;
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
					for (int col = 0; col < width - 2; col++)
					{
						// Weights are +12 for the centre and -1 for each neighbour, so they sum to
						// 4. A flat area of value v gives 4v, at most 1020 for v = 255. The raw
						// sum spans -2040..3060. Example: centre 100 with all neighbours 90 gives
						// 1200-720 = 480.
						blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
						// An arithmetic shift by 31 yields -1 for a negative sum and 0 otherwise.
						// The negated mask zeroes negatives: a centre of 10 with neighbours of 50
						// gives 120-400 = -280, which becomes 0.
						blue = ~(blue >> 31) & blue;
						mask = (1020 - blue) >> 31;
						// Caps the sum at 1020. For example, 2400 (centre 200, neighbours 0)
						// becomes 1020, while 480 passes through unchanged. The index into
						// LookupTables.G is therefore always 0..1020.
						blue = ~mask & blue | mask & 1020;
						resultBytes[0] = LookupTables.G[blue];
						green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
						green = ~(green >> 31) & green;
						mask = (1020 - green) >> 31;
						green = ~mask & green | mask & 1020;
						resultBytes[1] = LookupTables.G[green];
						red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
						red = ~(red >> 31) & red;
						mask = (1020 - red) >> 31;
						red = ~mask & red | mask & 1020;
						resultBytes[2] = LookupTables.G[red];
						// Byte 3 is never filtered and is always written as 255.
						resultBytes[3] = 255;
						*dest = result;
						dest++;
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
					// After width-2 windows the pointers sit at column width-2. Adding 2 pixels (8
					// bytes) skips the right border pixel and the next row's left border pixel,
					// landing on column 1 of the next row. With width 5, the output pointer goes
					// from (4,r) to (1,r+1).
					dest += 2;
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
			// Left and right border columns, rows 1..height-2, with corners excluded. Needs at
			// least three rows.
			if (height >= 3)
			{
				if (width >= 2)
				{
					// Left column. The missing column -1 is replaced by column 0, so topLeft, left
					// and bottomLeft alias top, center and bottom.
					dest = output + width;
					topLeft = (byte*)pixels;
					left = topLeft + (width << 2);
					bottomLeft = left + (width << 2);
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top + 4;
					right = center + 4;
					bottomRight = bottom + 4;
					for (int row = 0; row < height - 2; row++)
					{
						blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
						blue = ~(blue >> 31) & blue;
						mask = (1020 - blue) >> 31;
						blue = ~mask & blue | mask & 1020;
						resultBytes[0] = LookupTables.G[blue];
						green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
						green = ~(green >> 31) & green;
						mask = (1020 - green) >> 31;
						green = ~mask & green | mask & 1020;
						resultBytes[1] = LookupTables.G[green];
						red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
						red = ~(red >> 31) & red;
						mask = (1020 - red) >> 31;
						red = ~mask & red | mask & 1020;
						resultBytes[2] = LookupTables.G[red];
						resultBytes[3] = 255;
						*dest = result;
						// Moves down one row. The duplicated left pointers are re-derived each
						// time so the aliasing holds on every row.
						dest += width;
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
					// Right column, starting at pixel (width-1, 1). The missing column width is
					// replaced by column width-1, so the right-hand pointers equal the middle
					// ones.
					dest = output + (width << 1) - 1;
					topRight = (byte*)(pixels + width - 1);
					right = topRight + (width << 2);
					bottomRight = right + (width << 2);
					top = topRight;
					center = right;
					bottom = bottomRight;
					topLeft = top - 4;
					left = center - 4;
					bottomLeft = bottom - 4;
					for (int row = 0; row < height - 2; row++)
					{
						blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
						blue = ~(blue >> 31) & blue;
						mask = (1020 - blue) >> 31;
						blue = ~mask & blue | mask & 1020;
						resultBytes[0] = LookupTables.G[blue];
						green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
						green = ~(green >> 31) & green;
						mask = (1020 - green) >> 31;
						green = ~mask & green | mask & 1020;
						resultBytes[1] = LookupTables.G[green];
						red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
						red = ~(red >> 31) & red;
						mask = (1020 - red) >> 31;
						red = ~mask & red | mask & 1020;
						resultBytes[2] = LookupTables.G[red];
						resultBytes[3] = 255;
						*dest = result;
						dest += width;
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
					// Single-column image. The row stride is one pixel (4 bytes), and all three
					// columns of the window are the same pixel, so only the vertical neighbours
					// differ.
					dest = output + 1;
					topLeft = (byte*)pixels;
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
						blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
						blue = ~(blue >> 31) & blue;
						mask = (1020 - blue) >> 31;
						blue = ~mask & blue | mask & 1020;
						resultBytes[0] = LookupTables.G[blue];
						green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
						green = ~(green >> 31) & green;
						mask = (1020 - green) >> 31;
						green = ~mask & green | mask & 1020;
						resultBytes[1] = LookupTables.G[green];
						red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
						red = ~(red >> 31) & red;
						mask = (1020 - red) >> 31;
						red = ~mask & red | mask & 1020;
						resultBytes[2] = LookupTables.G[red];
						resultBytes[3] = 255;
						*dest = result;
						dest++;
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
			// Top and bottom border rows, columns 1..width-2, with corners excluded. Needs at
			// least three columns.
			if (width >= 3)
			{
				if (height >= 2)
				{
					// Top row. The missing row -1 is replaced by row 0, so the upper three
					// pointers equal the middle row's.
					dest = output + 1;
					topLeft = (byte*)pixels;
					left = topLeft;
					bottomLeft = left + (width << 2);
					top = topLeft + 4;
					center = top;
					bottom = bottomLeft + 4;
					topRight = top + 4;
					right = topRight;
					bottomRight = bottom + 4;
					for (int col = 0; col < width - 2; col++)
					{
						blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
						blue = ~(blue >> 31) & blue;
						mask = (1020 - blue) >> 31;
						blue = ~mask & blue | mask & 1020;
						resultBytes[0] = LookupTables.G[blue];
						green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
						green = ~(green >> 31) & green;
						mask = (1020 - green) >> 31;
						green = ~mask & green | mask & 1020;
						resultBytes[1] = LookupTables.G[green];
						red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
						red = ~(red >> 31) & red;
						mask = (1020 - red) >> 31;
						red = ~mask & red | mask & 1020;
						resultBytes[2] = LookupTables.G[red];
						resultBytes[3] = 255;
						*dest = result;
						dest++;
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
					// Bottom row, starting at pixel (1, height-1). The window's upper row is
					// height-2, and the missing row height is replaced by row height-1. For 4×3
					// the output starts at index 9, and the window's upper row starts at index 4.
					dest = output + width * height - width + 1;
					topLeft = (byte*)(pixels + width * height - (width << 1));
					left = topLeft + (width << 2);
					bottomLeft = left;
					top = topLeft + 4;
					center = left + 4;
					bottom = center;
					topRight = top + 4;
					right = center + 4;
					bottomRight = right;
					for (int col = 0; col < width - 2; col++)
					{
						blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
						blue = ~(blue >> 31) & blue;
						mask = (1020 - blue) >> 31;
						blue = ~mask & blue | mask & 1020;
						resultBytes[0] = LookupTables.G[blue];
						green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
						green = ~(green >> 31) & green;
						mask = (1020 - green) >> 31;
						green = ~mask & green | mask & 1020;
						resultBytes[1] = LookupTables.G[green];
						red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
						red = ~(red >> 31) & red;
						mask = (1020 - red) >> 31;
						red = ~mask & red | mask & 1020;
						resultBytes[2] = LookupTables.G[red];
						resultBytes[3] = 255;
						*dest = result;
						dest++;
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
					// Single-row image. All three window rows are row 0, so only horizontal
					// neighbours differ.
					dest = output + 1;
					topLeft = (byte*)pixels;
					left = topLeft;
					bottomLeft = left;
					top = topLeft + 4;
					center = top;
					bottom = center;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
					for (int col = 0; col < width - 2; col++)
					{
						blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
						blue = ~(blue >> 31) & blue;
						mask = (1020 - blue) >> 31;
						blue = ~mask & blue | mask & 1020;
						resultBytes[0] = LookupTables.G[blue];
						green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
						green = ~(green >> 31) & green;
						mask = (1020 - green) >> 31;
						green = ~mask & green | mask & 1020;
						resultBytes[1] = LookupTables.G[green];
						red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
						red = ~(red >> 31) & red;
						mask = (1020 - red) >> 31;
						red = ~mask & red | mask & 1020;
						resultBytes[2] = LookupTables.G[red];
						resultBytes[3] = 255;
						*dest = result;
						dest++;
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
			// Corners of an image at least 2×2. Each has three real neighbours, and every
			// out-of-range position reuses the corner pixel or its adjacent edge pixel.
			if (width >= 2 && height >= 2)
			{
				dest = output;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left + (width << 2);
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
				blue = ~(blue >> 31) & blue;
				mask = (1020 - blue) >> 31;
				blue = ~mask & blue | mask & 1020;
				resultBytes[0] = LookupTables.G[blue];
				green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
				green = ~(green >> 31) & green;
				mask = (1020 - green) >> 31;
				green = ~mask & green | mask & 1020;
				resultBytes[1] = LookupTables.G[green];
				red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
				red = ~(red >> 31) & red;
				mask = (1020 - red) >> 31;
				red = ~mask & red | mask & 1020;
				resultBytes[2] = LookupTables.G[red];
				resultBytes[3] = 255;
				*dest = result;
				// Top-right corner, pixel (width-1, 0). The top row and right column both
				// duplicate their edges.
				dest = output + width - 1;
				topRight = (byte*)(pixels + width - 1);
				right = topRight;
				bottomRight = right + (width << 2);
				top = topRight;
				center = top;
				bottom = bottomRight;
				topLeft = top - 4;
				left = topLeft;
				bottomLeft = bottom - 4;
				blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
				blue = ~(blue >> 31) & blue;
				mask = (1020 - blue) >> 31;
				blue = ~mask & blue | mask & 1020;
				resultBytes[0] = LookupTables.G[blue];
				green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
				green = ~(green >> 31) & green;
				mask = (1020 - green) >> 31;
				green = ~mask & green | mask & 1020;
				resultBytes[1] = LookupTables.G[green];
				red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
				red = ~(red >> 31) & red;
				mask = (1020 - red) >> 31;
				red = ~mask & red | mask & 1020;
				resultBytes[2] = LookupTables.G[red];
				resultBytes[3] = 255;
				*dest = result;
				// Bottom-left corner, pixel (0, height-1). The window starts one row above at
				// index width*height-2*width.
				dest = output + width * height - width;
				topLeft = (byte*)(pixels + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top + 4;
				right = center + 4;
				bottomRight = right;
				blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
				blue = ~(blue >> 31) & blue;
				mask = (1020 - blue) >> 31;
				blue = ~mask & blue | mask & 1020;
				resultBytes[0] = LookupTables.G[blue];
				green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
				green = ~(green >> 31) & green;
				mask = (1020 - green) >> 31;
				green = ~mask & green | mask & 1020;
				resultBytes[1] = LookupTables.G[green];
				red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
				red = ~(red >> 31) & red;
				mask = (1020 - red) >> 31;
				red = ~mask & red | mask & 1020;
				resultBytes[2] = LookupTables.G[red];
				resultBytes[3] = 255;
				*dest = result;
				// Bottom-right corner, the last pixel. topRight starts at (width-1, height-2).
				dest = output + width * height - 1;
				topRight = (byte*)(pixels + width * height - width - 1);
				right = topRight + (width << 2);
				bottomRight = right;
				top = topRight;
				center = right;
				bottom = center;
				topLeft = top - 4;
				left = center - 4;
				bottomLeft = left;
				blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
				blue = ~(blue >> 31) & blue;
				mask = (1020 - blue) >> 31;
				blue = ~mask & blue | mask & 1020;
				resultBytes[0] = LookupTables.G[blue];
				green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
				green = ~(green >> 31) & green;
				mask = (1020 - green) >> 31;
				green = ~mask & green | mask & 1020;
				resultBytes[1] = LookupTables.G[green];
				red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
				red = ~(red >> 31) & red;
				mask = (1020 - red) >> 31;
				red = ~mask & red | mask & 1020;
				resultBytes[2] = LookupTables.G[red];
				resultBytes[3] = 255;
				*dest = result;
			}
			else if (width == 1 && height == 1)
			{
				// 1×1 image: all nine pointers alias the one pixel, so each channel becomes 12v-8v
				// = 4v before the lookup.
				dest = output;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = top;
				right = topRight;
				bottomRight = right;
				blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
				blue = ~(blue >> 31) & blue;
				mask = (1020 - blue) >> 31;
				blue = ~mask & blue | mask & 1020;
				resultBytes[0] = LookupTables.G[blue];
				green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
				green = ~(green >> 31) & green;
				mask = (1020 - green) >> 31;
				green = ~mask & green | mask & 1020;
				resultBytes[1] = LookupTables.G[green];
				red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
				red = ~(red >> 31) & red;
				mask = (1020 - red) >> 31;
				red = ~mask & red | mask & 1020;
				resultBytes[2] = LookupTables.G[red];
				resultBytes[3] = 255;
				*dest = result;
			}
			else if (width == 1)
			{
				// Width 1 with height at least 2: only the first and last pixels remain. Rows
				// 1..height-2 were handled by the single-column loop above.
				dest = output;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left + 4;
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top;
				right = topRight;
				bottomRight = bottom;
				blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
				blue = ~(blue >> 31) & blue;
				mask = (1020 - blue) >> 31;
				blue = ~mask & blue | mask & 1020;
				resultBytes[0] = LookupTables.G[blue];
				green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
				green = ~(green >> 31) & green;
				mask = (1020 - green) >> 31;
				green = ~mask & green | mask & 1020;
				resultBytes[1] = LookupTables.G[green];
				red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
				red = ~(red >> 31) & red;
				mask = (1020 - red) >> 31;
				red = ~mask & red | mask & 1020;
				resultBytes[2] = LookupTables.G[red];
				resultBytes[3] = 255;
				*dest = result;
				// Last pixel. Because width is 1, the window start width*height-2*width equals
				// height-2, the pixel just above it.
				dest = output + width * height - width;
				topLeft = (byte*)(pixels + width * height - (width << 1));
				left = topLeft + 4;
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top;
				right = center;
				bottomRight = right;
				blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
				blue = ~(blue >> 31) & blue;
				mask = (1020 - blue) >> 31;
				blue = ~mask & blue | mask & 1020;
				resultBytes[0] = LookupTables.G[blue];
				green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
				green = ~(green >> 31) & green;
				mask = (1020 - green) >> 31;
				green = ~mask & green | mask & 1020;
				resultBytes[1] = LookupTables.G[green];
				red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
				red = ~(red >> 31) & red;
				mask = (1020 - red) >> 31;
				red = ~mask & red | mask & 1020;
				resultBytes[2] = LookupTables.G[red];
				resultBytes[3] = 255;
				*dest = result;
			}
			else
			{
				// Height 1 with width at least 2: only the two end pixels remain. Columns
				// 1..width-2 were handled by the single-row loop above.
				dest = output;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = top + 4;
				right = topRight;
				bottomRight = right;
				blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
				blue = ~(blue >> 31) & blue;
				mask = (1020 - blue) >> 31;
				blue = ~mask & blue | mask & 1020;
				resultBytes[0] = LookupTables.G[blue];
				green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
				green = ~(green >> 31) & green;
				mask = (1020 - green) >> 31;
				green = ~mask & green | mask & 1020;
				resultBytes[1] = LookupTables.G[green];
				red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
				red = ~(red >> 31) & red;
				mask = (1020 - red) >> 31;
				red = ~mask & red | mask & 1020;
				resultBytes[2] = LookupTables.G[red];
				resultBytes[3] = 255;
				*dest = result;
				// Right end of the single row. Its left neighbour is pixel width-2, and all other
				// positions alias the end pixel.
				dest = output + width - 1;
				topRight = (byte*)(pixels + width - 1);
				right = topRight;
				bottomRight = right;
				top = topRight;
				center = top;
				bottom = center;
				topLeft = top - 4;
				left = topLeft;
				bottomLeft = left;
				blue = center[0] * 12 - topLeft[0] - top[0] - topRight[0] - left[0] - right[0] - bottomLeft[0] - bottom[0] - bottomRight[0];
				blue = ~(blue >> 31) & blue;
				mask = (1020 - blue) >> 31;
				blue = ~mask & blue | mask & 1020;
				resultBytes[0] = LookupTables.G[blue];
				green = center[1] * 12 - topLeft[1] - top[1] - topRight[1] - left[1] - right[1] - bottomLeft[1] - bottom[1] - bottomRight[1];
				green = ~(green >> 31) & green;
				mask = (1020 - green) >> 31;
				green = ~mask & green | mask & 1020;
				resultBytes[1] = LookupTables.G[green];
				red = center[2] * 12 - topLeft[2] - top[2] - topRight[2] - left[2] - right[2] - bottomLeft[2] - bottom[2] - bottomRight[2];
				red = ~(red >> 31) & red;
				mask = (1020 - red) >> 31;
				red = ~mask & red | mask & 1020;
				resultBytes[2] = LookupTables.G[red];
				resultBytes[3] = 255;
				*dest = result;
			}
			// When the output was allocated here, the result is copied back unconditionally, since
			// the buffer is released next. When the caller supplied scratch and copyBack is false,
			// pixels is left unchanged and the result stays in scratch.
			if (copyBack || buffer != null)
			{
				for (int i = 0; i < pixelCount; i++)
				{
					pixels[i] = output[i];
				}
			}
			if (buffer != null)
			{
				// Cleared after disposing, so the catch below cannot dispose it a second time if a
				// later step throws.
				buffer.Dispose();
				buffer = null;
			}
		}
		catch (Exception ex)
		{
			// Releases the buffer this method allocated and wraps every failure in FormatFault,
			// including EmptyFault from a failed allocation. Nothing is copied back, so pixels may
			// still hold its original contents.
			if (buffer != null)
			{
				buffer.Dispose();
				buffer = null;
			}
			throw new FormatFault(ex);
		}
	}
}
