/*
 * Applies a 3×3 filter to a row-major image of 32-bit pixels. The centre gets weight 13 and each
 * of the eight neighbours gets −1, on the first three bytes of every pixel. Each sum is clamped to
 * 0..1275 and mapped through ImageLookupTables.Step5Table, and the fourth byte is set to 255.
 * Output goes to scratch, which is the caller's buffer or a pooled block, so every output reads
 * unmodified source neighbours. The image is covered by region: interior, edge strips without
 * corners, then corners, with dedicated branches for widths or heights of one or two. Outside
 * neighbours are aimed at the nearest in-image pixel, so one formula serves every region.
 */
using System;

internal sealed partial class EdgeFilter
{
	/// <summary>
	/// Filters width×height pixels read from pixels. A non-null buffer receives the result, and
	/// copyBack also copies it into pixels. The buffer must hold width*height values and must not
	/// overlap pixels, because later outputs read neighbours that an in-place write would already
	/// have replaced. With a null buffer the result always ends up in pixels.
	/// </summary>
	private unsafe static void ApplyEdgeFilter(int width, int height, uint* pixels, uint* buffer, bool copyBack)
	{
		// Reused for the pooled allocation size and for the length of the final copy loop.
		int pixelCount = 0;
		// Each output pixel is assembled here byte by byte through channels, then stored into
		// scratch as a single uint.
		uint packedPixel = 0u;
		byte* channels = null;
		uint* target = null;
		int mask = 0;
		// The nine pointers address the first byte of each cell of the 3×3 window around the
		// current output pixel. At borders, cells outside the image are aimed at the nearest
		// in-image pixel instead, so the arithmetic never changes between regions.
		byte* center = null;
		byte* top = null;
		byte* left = null;
		byte* topLeft = null;
		byte* bottomLeft = null;
		byte* bottom = null;
		byte* topRight = null;
		byte* right = null;
		byte* bottomRight = null;
		// Raw kernel sums for byte offsets 0, 1 and 2 of the window pixels, before clamping and
		// lookup.
		int blue = 0;
		int green = 0;
		int red = 0;
		// Non-null only when this method allocated its own scratch. It is disposed on both the
		// normal and the exception path.
		PooledBlock pooledBlock = null;
		uint* scratch = null;
		// These checks sit before the try, so their InvalidArgumentExceptions reach the caller
		// unwrapped, unlike failures raised inside the try.
		if (unchecked(width<1))
		{
			throw new InvalidArgumentException();
		}
		if (unchecked(height<1))
		{
			throw new InvalidArgumentException();
		}
		if (unchecked((nuint)(nint)pixels)==0)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			pixelCount = unchecked(width*height);
			if (unchecked((nuint)(nint)buffer)==0)
			{
				// Requests pixelCount*4 bytes rounded up to a multiple of 4096. Shifting right
				// then left by 12 clears the low bits, so an unchanged value means the size is
				// already aligned. For example, 1000 pixels need 4000 bytes and get 4096, while
				// 2048 pixels need exactly 8192 and get 8192.
				pooledBlock = BlockAllocator.AllocateStandardBytes(unchecked((pixelCount<<2>>12<<12) == (pixelCount<<2) ? (pixelCount<<2) : ((pixelCount<<2>>12<<12) + 4096)), false);
				if (unchecked(pooledBlock==null))
				{
					// This is thrown inside the try, so the caller receives it wrapped by the
					// catch block below.
					throw new AbortException();
				}
				scratch = (uint*)pooledBlock.baseAddress;
			}
			else
			{
				// A caller-supplied buffer is used as given, and its size is not checked here.
				scratch = buffer;
			}
			// channels aliases the four bytes of packedPixel. Offsets 0–2 receive values filtered
			// from the same offsets of the source pixels, and offset 3 is fixed at 255.
			channels = (byte*)(&packedPixel);
			if (unchecked(width>=3 && height>=3))
			{
				// Interior pass, run only when a full 3×3 window fits. Output starts at row 1,
				// column 1, while the window's top-left cell starts at source pixel (0,0), and the
				// three window rows are width*4 bytes apart.
				target = (uint*)(scratch + width + 1);
				topLeft = (byte*)pixels;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				top = topLeft + 4;
				center = left + 4;
				bottom = bottomLeft + 4;
				topRight = top + 4;
				right = center + 4;
				bottomRight = bottom + 4;
				for (int i = 0; i < height - 2; i++)
				{
					for (int j = 0; j < width - 2; j++)
					{
						// The centre term 16c − c − 2c equals 13c, from which the eight neighbours
						// are subtracted, so the weights sum to 5. A flat region of value v yields
						// 5v, at most 1275. For example, a flat 100 gives 500, and centre 200 with
						// neighbours 50 gives 2600 − 400 = 2200.
						blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
						// Branch-free clamp at zero. For a negative sum, blue >> 31 is −1, its
						// complement is 0 and the AND yields 0, so −80 becomes 0. Non-negative
						// sums pass unchanged.
						blue = ~(blue >> 31) & blue;
						// 1275 − blue is negative only when blue exceeds 1275, so mask is −1 in
						// that case and 0 otherwise.
						mask = unchecked(1275 - blue) >> 31;
						// Selects 1275 when mask is −1 and blue otherwise, so 2200 becomes 1275
						// and the table index always stays within 0..1275.
						blue = ~mask & blue | mask & 1275;
						*channels = ImageLookupTables.Step5Table[blue];
						// The same kernel and clamp, applied to byte offset 1 of each window
						// pixel.
						green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
						green = ~(green >> 31) & green;
						mask = unchecked(1275 - green) >> 31;
						green = ~mask & green | mask & 1275;
						*(channels + 1) = ImageLookupTables.Step5Table[green];
						// The same kernel and clamp for byte offset 2, after which the fourth byte
						// is fixed and the whole pixel is stored.
						red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
						red = ~(red >> 31) & red;
						mask = unchecked(1275 - red) >> 31;
						red = ~mask & red | mask & 1275;
						*(channels + 2) = ImageLookupTables.Step5Table[red];
						*(channels + 3) = 255;
						*target = packedPixel;
						// target and all nine window pointers advance together by one pixel, which
						// is 4 bytes for the byte pointers.
						target++;
						topLeft += 4;
						left = left + 4;
						bottomLeft = bottomLeft + 4;
						top = top + 4;
						center = center + 4;
						bottom = bottom + 4;
						topRight = topRight + 4;
						right = right + 4;
						bottomRight = bottomRight + 4;
					}
					// After width−2 outputs, a 2-pixel skip passes the last column of this row and
					// the first column of the next. With width 5, the window's left column ends at
					// column 3 and moves to column 0 of the next row. The target ends at column 4
					// and moves to column 1 of the next row.
					target += 2;
					topLeft = topLeft + 8;
					left = left + 8;
					bottomLeft = bottomLeft + 8;
					top = top + 8;
					center = center + 8;
					bottom = bottom + 8;
					topRight = topRight + 8;
					right = right + 8;
					bottomRight = bottomRight + 8;
				}
			}
			// Left and right edge columns for rows 1 through height−2, which exist only when there
			// are at least three rows.
			if (unchecked(height>=3))
			{
				// Needs at least two columns so the right-hand window cells can come from a
				// different pixel than the centre.
				if (width>=2)
				{
					// Left column, starting at row 1, column 0. The left window cells are aimed at
					// the column-0 pixels themselves, replicating the edge.
					target = unchecked(scratch + width);
					topLeft = (byte*)pixels;
					left = topLeft + (width << 2);
					bottomLeft = left + (width << 2);
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top + 4;
					right = center + 4;
					bottomRight = bottom + 4;
					// One output per inner row, height−2 in total.
					for (int k = 0; k < height - 2; k++)
					{
						blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
						blue = ~(blue >> 31) & blue;
						mask = unchecked(1275 - blue) >> 31;
						blue = ~mask & blue | mask & 1275;
						*channels = ImageLookupTables.Step5Table[blue];
						green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
						green = ~(green >> 31) & green;
						mask = unchecked(1275 - green) >> 31;
						green = ~mask & green | mask & 1275;
						*(channels + 1) = ImageLookupTables.Step5Table[green];
						red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
						red = ~(red >> 31) & red;
						mask = unchecked(1275 - red) >> 31;
						red = ~mask & red | mask & 1275;
						*(channels + 2) = ImageLookupTables.Step5Table[red];
						*(channels + 3) = 255;
						*target = packedPixel;
						// Moves down a row: target by width pixels and the left pointers by
						// width*4 bytes. The replicated and right-hand pointers are then rebuilt
						// from the new left pointers.
						target += width;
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
					// Right column, starting at index 2*width − 1, which is row 1, last column.
					// topRight is the last pixel of row 0, and the right window cells repeat the
					// last column.
					target = unchecked(scratch + (width << 1)) - 1;
					topRight = (byte*)(pixels + width) - 4;
					right = topRight + (width << 2);
					bottomRight = right + (width << 2);
					top = topRight;
					center = right;
					bottom = bottomRight;
					topLeft = top - 4;
					left = center - 4;
					bottomLeft = bottom - 4;
					// Same downward walk as the left column, with the window rebuilt from the
					// right-hand pointers.
					for (int l = 0; l < height - 2; l++)
					{
						blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
						blue = ~(blue >> 31) & blue;
						mask = unchecked(1275 - blue) >> 31;
						blue = ~mask & blue | mask & 1275;
						*channels = ImageLookupTables.Step5Table[blue];
						green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
						green = ~(green >> 31) & green;
						mask = unchecked(1275 - green) >> 31;
						green = ~mask & green | mask & 1275;
						*(channels + 1) = ImageLookupTables.Step5Table[green];
						red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
						red = ~(red >> 31) & red;
						mask = unchecked(1275 - red) >> 31;
						red = ~mask & red | mask & 1275;
						*(channels + 2) = ImageLookupTables.Step5Table[red];
						*(channels + 3) = 255;
						*target = packedPixel;
						target += width;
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
					// Single-column image with at least three rows. Because width is 1, the next
					// pixel in memory is the next row, so each window row collapses onto one pixel
					// and the window is three pixels tall. Output starts at index 1.
					target = unchecked(scratch + 1);
					topLeft = (byte*)pixels;
					left = topLeft + 4;
					bottomLeft = left + 4;
					top = topLeft;
					center = left;
					bottom = bottomLeft;
					topRight = top;
					right = center;
					bottomRight = bottom;
					// One output per inner row, advancing one pixel at a time down the column.
					for (int m = 0; m < height - 2; m++)
					{
						blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
						blue = ~(blue >> 31) & blue;
						mask = unchecked(1275 - blue) >> 31;
						blue = ~mask & blue | mask & 1275;
						*channels = ImageLookupTables.Step5Table[blue];
						green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
						green = ~(green >> 31) & green;
						mask = unchecked(1275 - green) >> 31;
						green = ~mask & green | mask & 1275;
						*(channels + 1) = ImageLookupTables.Step5Table[green];
						red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
						red = ~(red >> 31) & red;
						mask = unchecked(1275 - red) >> 31;
						red = ~mask & red | mask & 1275;
						*(channels + 2) = ImageLookupTables.Step5Table[red];
						*(channels + 3) = 255;
						*target = packedPixel;
						target++;
						topLeft += 4;
						left = left + 4;
						bottomLeft = bottomLeft + 4;
						top = topLeft;
						center = left;
						bottom = bottomLeft;
						topRight = top;
						right = center;
						bottomRight = bottom;
					}
				}
			}
			// Top and bottom edge rows for columns 1 through width−2, which exist only when there
			// are at least three columns.
			if (unchecked(width>=3))
			{
				// Needs at least two rows so the lower window cells can come from a different row
				// than the upper ones.
				if (height>=2)
				{
					// Top row, starting at column 1. The upper window cells repeat row 0 (left =
					// topLeft, centre = top, right = topRight), and the lower cells come from row
					// 1.
					target = unchecked(scratch + 1);
					topLeft = (byte*)pixels;
					left = topLeft;
					bottomLeft = left + (width << 2);
					top = topLeft + 4;
					center = top;
					bottom = bottomLeft + 4;
					topRight = top + 4;
					right = topRight;
					bottomRight = bottom + 4;
					// Each step moves one pixel right and rebuilds the replicated pointers from
					// topLeft.
					for (int n = 0; n < width - 2; n++)
					{
						blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
						blue = ~(blue >> 31) & blue;
						mask = unchecked(1275 - blue) >> 31;
						blue = ~mask & blue | mask & 1275;
						*channels = ImageLookupTables.Step5Table[blue];
						green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
						green = ~(green >> 31) & green;
						mask = unchecked(1275 - green) >> 31;
						green = ~mask & green | mask & 1275;
						*(channels + 1) = ImageLookupTables.Step5Table[green];
						red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
						red = ~(red >> 31) & red;
						mask = unchecked(1275 - red) >> 31;
						red = ~mask & red | mask & 1275;
						*(channels + 2) = ImageLookupTables.Step5Table[red];
						*(channels + 3) = 255;
						*target = packedPixel;
						target++;
						topLeft += 4;
						left = topLeft;
						bottomLeft = bottomLeft + 4;
						top = topLeft + 4;
						center = top;
						bottom = bottom + 4;
						topRight = top + 4;
						right = topRight;
						bottomRight = bottom + 4;
					}
					// Bottom row, starting at index width*height − width + 1, which is last row,
					// column 1. topLeft starts at row height−2, column 0, and the lower window
					// cells repeat the last row.
					target = unchecked(scratch + 1 + (width*height) - width);
					topLeft = (byte*)(pixels + width*height - (width << 1));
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
						blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
						blue = ~(blue >> 31) & blue;
						mask = unchecked(1275 - blue) >> 31;
						blue = ~mask & blue | mask & 1275;
						*channels = ImageLookupTables.Step5Table[blue];
						green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
						green = ~(green >> 31) & green;
						mask = unchecked(1275 - green) >> 31;
						green = ~mask & green | mask & 1275;
						*(channels + 1) = ImageLookupTables.Step5Table[green];
						red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
						red = ~(red >> 31) & red;
						mask = unchecked(1275 - red) >> 31;
						red = ~mask & red | mask & 1275;
						*(channels + 2) = ImageLookupTables.Step5Table[red];
						*(channels + 3) = 255;
						*target = packedPixel;
						target++;
						topLeft += 4;
						left = left + 4;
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
					// Single-row image: all three window rows collapse onto row 0, so only the
					// horizontal neighbours differ.
					target = unchecked(scratch + 1);
					topLeft = (byte*)pixels;
					left = topLeft;
					bottomLeft = left;
					top = topLeft + 4;
					center = top;
					bottom = center;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
					// One output per inner column, width−2 in total, starting at index 1.
					for (int step = 0; step < width - 2; step++)
					{
						blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
						blue = ~(blue >> 31) & blue;
						mask = unchecked(1275 - blue) >> 31;
						blue = ~mask & blue | mask & 1275;
						*channels = ImageLookupTables.Step5Table[blue];
						green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
						green = ~(green >> 31) & green;
						mask = unchecked(1275 - green) >> 31;
						green = ~mask & green | mask & 1275;
						*(channels + 1) = ImageLookupTables.Step5Table[green];
						red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
						red = ~(red >> 31) & red;
						mask = unchecked(1275 - red) >> 31;
						red = ~mask & red | mask & 1275;
						*(channels + 2) = ImageLookupTables.Step5Table[red];
						*(channels + 3) = 255;
						*target = packedPixel;
						target++;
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
			// Corners, each computed once with two sides replicated, for any image of at least
			// 2×2.
			if (unchecked(width>=2 && height>=2))
			{
				// Top-left corner at index 0. Four window cells land on (0,0), two each on (0,1)
				// and (1,0), and one on (1,1).
				target = scratch;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left + (width << 2);
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
				blue = ~(blue >> 31) & blue;
				mask = unchecked(1275 - blue) >> 31;
				blue = ~mask & blue | mask & 1275;
				*channels = ImageLookupTables.Step5Table[blue];
				green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
				green = ~(green >> 31) & green;
				mask = unchecked(1275 - green) >> 31;
				green = ~mask & green | mask & 1275;
				*(channels + 1) = ImageLookupTables.Step5Table[green];
				red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
				red = ~(red >> 31) & red;
				mask = unchecked(1275 - red) >> 31;
				red = ~mask & red | mask & 1275;
				*(channels + 2) = ImageLookupTables.Step5Table[red];
				*(channels + 3) = 255;
				*target = packedPixel;
				// Top-right corner at index width−1. topRight is the last pixel of row 0, and
				// topLeft is the pixel before it.
				target = unchecked(scratch + width) - 1;
				topRight = (byte*)(pixels + width) - 4;
				right = topRight;
				bottomRight = right + (width << 2);
				top = topRight;
				center = top;
				bottom = bottomRight;
				topLeft = top - 4;
				left = topLeft;
				bottomLeft = bottom - 4;
				blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
				blue = ~(blue >> 31) & blue;
				mask = unchecked(1275 - blue) >> 31;
				blue = ~mask & blue | mask & 1275;
				*channels = ImageLookupTables.Step5Table[blue];
				green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
				green = ~(green >> 31) & green;
				mask = unchecked(1275 - green) >> 31;
				green = ~mask & green | mask & 1275;
				*(channels + 1) = ImageLookupTables.Step5Table[green];
				red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
				red = ~(red >> 31) & red;
				mask = unchecked(1275 - red) >> 31;
				red = ~mask & red | mask & 1275;
				*(channels + 2) = ImageLookupTables.Step5Table[red];
				*(channels + 3) = 255;
				*target = packedPixel;
				// Bottom-left corner at index width*height − width, the first pixel of the last
				// row. The upper window cells come from row height−2.
				target = unchecked(scratch + width*height) - width;
				topLeft = (byte*)(pixels + width*height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = center;
				topRight = top + 4;
				right = bottom + 4;
				bottomRight = right;
				blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
				blue = ~(blue >> 31) & blue;
				mask = unchecked(1275 - blue) >> 31;
				blue = ~mask & blue | mask & 1275;
				*channels = ImageLookupTables.Step5Table[blue];
				green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
				green = ~(green >> 31) & green;
				mask = unchecked(1275 - green) >> 31;
				green = ~mask & green | mask & 1275;
				*(channels + 1) = ImageLookupTables.Step5Table[green];
				red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
				red = ~(red >> 31) & red;
				mask = unchecked(1275 - red) >> 31;
				red = ~mask & red | mask & 1275;
				*(channels + 2) = ImageLookupTables.Step5Table[red];
				*(channels + 3) = 255;
				*target = packedPixel;
				// Bottom-right corner at the last index, width*height − 1. Its upper-right cell is
				// the last pixel of row height−2.
				target = unchecked(scratch + (width*height)) - 1;
				topRight = (byte*)(pixels + width*height - width) - 4;
				right = topRight + (width << 2);
				bottomRight = right;
				top = topRight;
				center = right;
				bottom = center;
				topLeft = top - 4;
				left = center - 4;
				bottomLeft = bottom - 4;
				blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
				blue = ~(blue >> 31) & blue;
				mask = unchecked(1275 - blue) >> 31;
				blue = ~mask & blue | mask & 1275;
				*channels = ImageLookupTables.Step5Table[blue];
				green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
				green = ~(green >> 31) & green;
				mask = unchecked(1275 - green) >> 31;
				green = ~mask & green | mask & 1275;
				*(channels + 1) = ImageLookupTables.Step5Table[green];
				red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
				red = ~(red >> 31) & red;
				mask = unchecked(1275 - red) >> 31;
				red = ~mask & red | mask & 1275;
				*(channels + 2) = ImageLookupTables.Step5Table[red];
				*(channels + 3) = 255;
				*target = packedPixel;
			}
			else if (unchecked(width==1 && height==1))
			{
				// 1×1 image: all nine pointers hit the single pixel, so each sum is 13c − 8c = 5c.
				// For example, 255 gives 1275 and 0 gives 0.
				target = scratch;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = top;
				right = topRight;
				bottomRight = right;
				blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
				blue = ~(blue >> 31) & blue;
				mask = unchecked(1275 - blue) >> 31;
				blue = ~mask & blue | mask & 1275;
				*channels = ImageLookupTables.Step5Table[blue];
				green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
				green = ~(green >> 31) & green;
				mask = unchecked(1275 - green) >> 31;
				green = ~mask & green | mask & 1275;
				*(channels + 1) = ImageLookupTables.Step5Table[green];
				red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
				red = ~(red >> 31) & red;
				mask = unchecked(1275 - red) >> 31;
				red = ~mask & red | mask & 1275;
				*(channels + 2) = ImageLookupTables.Step5Table[red];
				*(channels + 3) = 255;
				*target = packedPixel;
			}
			else if (unchecked(width==1))
			{
				// One column with at least two rows. The top end draws its upper and middle window
				// rows from pixel 0 and its lower row from pixel 1. For height 2, this and the
				// bottom end below are the only outputs.
				target = scratch;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left + 4;
				top = topLeft;
				center = top;
				bottom = bottomLeft;
				topRight = top;
				right = center;
				bottomRight = bottom;
				blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
				blue = ~(blue >> 31) & blue;
				mask = unchecked(1275 - blue) >> 31;
				blue = ~mask & blue | mask & 1275;
				*channels = ImageLookupTables.Step5Table[blue];
				green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
				green = ~(green >> 31) & green;
				mask = unchecked(1275 - green) >> 31;
				green = ~mask & green | mask & 1275;
				*(channels + 1) = ImageLookupTables.Step5Table[green];
				red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
				red = ~(red >> 31) & red;
				mask = unchecked(1275 - red) >> 31;
				red = ~mask & red | mask & 1275;
				*(channels + 2) = ImageLookupTables.Step5Table[red];
				*(channels + 3) = 255;
				*target = packedPixel;
				// Bottom end at index height−1, since width is 1. The window's upper row is pixel
				// height−2, and its middle and lower rows repeat the last pixel.
				target = scratch + (width*height) - width;
				topLeft = (byte*)(pixels + width*height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft;
				center = left;
				bottom = bottomLeft;
				topRight = top;
				right = center;
				bottomRight = bottom;
				blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
				blue = ~(blue >> 31) & blue;
				mask = unchecked(1275 - blue) >> 31;
				blue = ~mask & blue | mask & 1275;
				*channels = ImageLookupTables.Step5Table[blue];
				green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
				green = ~(green >> 31) & green;
				mask = unchecked(1275 - green) >> 31;
				green = ~mask & green | mask & 1275;
				*(channels + 1) = ImageLookupTables.Step5Table[green];
				red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
				red = ~(red >> 31) & red;
				mask = unchecked(1275 - red) >> 31;
				red = ~mask & red | mask & 1275;
				*(channels + 2) = ImageLookupTables.Step5Table[red];
				*(channels + 3) = 255;
				*target = packedPixel;
			}
			else
			{
				// Remaining case, one row with at least two columns. The left end uses pixel 0 for
				// the left and centre window columns and pixel 1 for the right column. For width
				// 2, the two ends make up the whole row.
				target = scratch;
				topLeft = (byte*)pixels;
				left = topLeft;
				bottomLeft = left;
				top = topLeft;
				center = top;
				bottom = center;
				topRight = topLeft + 4;
				right = topRight;
				bottomRight = right;
				blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
				blue = ~(blue >> 31) & blue;
				mask = unchecked(1275 - blue) >> 31;
				blue = ~mask & blue | mask & 1275;
				*channels = ImageLookupTables.Step5Table[blue];
				green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
				green = ~(green >> 31) & green;
				mask = unchecked(1275 - green) >> 31;
				green = ~mask & green | mask & 1275;
				*(channels + 1) = ImageLookupTables.Step5Table[green];
				red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
				red = ~(red >> 31) & red;
				mask = unchecked(1275 - red) >> 31;
				red = ~mask & red | mask & 1275;
				*(channels + 2) = ImageLookupTables.Step5Table[red];
				*(channels + 3) = 255;
				*target = packedPixel;
				// Right end at index width−1. The right window column repeats the last pixel, and
				// the left column uses the pixel before it.
				target = unchecked(scratch + width) - 1;
				topRight = (byte*)(pixels + width) - 4;
				right = topRight;
				bottomRight = right;
				top = topRight;
				center = top;
				bottom = center;
				topLeft = top - 4;
				left = topLeft;
				bottomLeft = left;
				blue = unchecked(-*topLeft + -*top + -*topRight + -*left + (*center * 16 - *center - (*center << 1)) + -*right + -*bottomLeft + -*bottom + -*bottomRight);
				blue = ~(blue >> 31) & blue;
				mask = unchecked(1275 - blue) >> 31;
				blue = ~mask & blue | mask & 1275;
				*channels = ImageLookupTables.Step5Table[blue];
				green = unchecked(-*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + (*(center + 1) * 16 - *(center + 1) - (*(center + 1) << 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1));
				green = ~(green >> 31) & green;
				mask = unchecked(1275 - green) >> 31;
				green = ~mask & green | mask & 1275;
				*(channels + 1) = ImageLookupTables.Step5Table[green];
				red = unchecked(-*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + (*(center + 2) * 16 - *(center + 2) - (*(center + 2) << 1)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2));
				red = ~(red >> 31) & red;
				mask = unchecked(1275 - red) >> 31;
				red = ~mask & red | mask & 1275;
				*(channels + 2) = ImageLookupTables.Step5Table[red];
				*(channels + 3) = 255;
				*target = packedPixel;
			}
			// The result is copied into pixels when the caller asks for it, or when it sits in a
			// pooled block. The pooled block is released next, so it cannot hand the result back.
			if (unchecked(copyBack || pooledBlock!=null))
			{
				for (int index = 0; index < pixelCount; index++)
				{
					pixels[index]=scratch[index];
				}
			}
			if (unchecked(pooledBlock!=null))
			{
				// Releases the pooled block on the normal path. Nulling it keeps the catch path
				// from releasing it again.
				pooledBlock.Dispose();
				pooledBlock = null;
			}
		}
		catch (Exception ex)
		{
			// Any failure inside the try, including the AbortException above, releases the pooled
			// block before rethrowing as a LookupMissException built from the original exception.
			if (unchecked(pooledBlock!=null))
			{
				pooledBlock.Dispose();
				pooledBlock = null;
			}
			throw new LookupMissException(ex);
		}
	}
}
