internal sealed unsafe partial class EdgeDetector
{
	/// <summary>
	/// Writes one edge-strength value per pixel of a width-by-height image of 32-bit pixels,
	/// reading only byte 3 of each source pixel and writing only byte 3 of each destination pixel.
	/// The image is split into disjoint regions: the interior, the left and right columns, the top
	/// and bottom rows, the corners, and single-row or single-column layouts. Each region places
	/// eight neighbour pointers around the current pixel and calls EdgeStrength. A neighbour that
	/// would fall outside the image points at the nearest pixel inside it instead.
	/// </summary>
	private static unsafe void ApplySobel4(int width, int height, uint* source, uint* destination) {
		// Reused for every write; only byte 3 is ever assigned, so the other three bytes of each
		// output pixel stay zero.
		uint pixel = 0u;
		byte* pixelBytes;
		uint* output;
		byte* topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight;
		// A non-positive size or a null buffer throws before any pointer is formed.
		if(width < 1) {
			throw new InvalidArgumentException();
		}
		if(height < 1) {
			throw new InvalidArgumentException();
		}
		if(source == null) {
			throw new InvalidArgumentException();
		}
		if(destination == null) {
			throw new InvalidArgumentException();
		}
		pixelBytes = (byte*)(&pixel);
		// The neighbour pointers are byte pointers, so one pixel is 4 bytes and one row is width
		// << 2 bytes.
		if(width >= 3 && height >= 3) {
			// Starts at row 1, column 1. For a 5x4 image this is index 6, and the loops fill 2
			// rows of 3 pixels each, leaving the border to later sections.
			output = destination + width + 1;
			topLeft = (byte*)source;
			left = topLeft + (width << 2);
			bottomLeft = left + (width << 2);
			top = topLeft + 4;
			bottom = bottomLeft + 4;
			topRight = top + 4;
			// right is two pixels past left on the centre row; the centre pixel itself is never
			// read.
			right = left + 8;
			bottomRight = bottom + 4;
			for(int y = 0; y < height - 2; y++) {
				for(int x = 0; x < width - 2; x++) {
					pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output++;
					topLeft += 4;
					top += 4;
					topRight += 4;
					left += 4;
					right += 4;
					bottomLeft += 4;
					bottom += 4;
					bottomRight += 4;
				}
				// After width - 2 steps the pointers are two pixels short of the next row's start,
				// so adding 8 bytes puts them back at column 0 of the next row. The output pointer
				// skips the right border pixel and the next left border pixel.
				output += 2;
				topLeft += 8;
				top += 8;
				topRight += 8;
				left += 8;
				right += 8;
				bottomLeft += 8;
				bottom += 8;
				bottomRight += 8;
			}
		}
		// Left and right columns, rows 1 to height - 2; the corners are written further down.
		if(height >= 3) {
			if(width >= 2) {
				output = destination + width;
				topLeft = (byte*)source;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				// Column 0 has no left neighbour, so the left-side pointers alias the centre
				// column.
				top = topLeft;
				bottom = bottomLeft;
				topRight = top + 4;
				right = left + 4;
				bottomRight = bottom + 4;
				for(int y = 0; y < height - 2; y++) {
					pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output += width;
					topLeft += width << 2;
					left += width << 2;
					bottomLeft += width << 2;
					top = topLeft;
					bottom = bottomLeft;
					topRight = top + 4;
					right = left + 4;
					bottomRight = bottom + 4;
				}
				// The right column starts at the last pixel of row 0, and the right-side pointers
				// alias that column.
				output = destination + (width << 1) - 1;
				topRight = (byte*)(source + width) - 4;
				right = topRight + (width << 2);
				bottomRight = right + (width << 2);
				top = topRight;
				bottom = bottomRight;
				topLeft = top - 4;
				left = right - 4;
				bottomLeft = bottom - 4;
				for(int y = 0; y < height - 2; y++) {
					pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output += width;
					topRight += width << 2;
					right += width << 2;
					bottomRight += width << 2;
					top = topRight;
					bottom = bottomRight;
					topLeft = top - 4;
					left = right - 4;
					bottomLeft = bottom - 4;
				}
			}
			else {
				// With width 1 a row is one 4-byte pixel, so every horizontal neighbour collapses
				// onto the single column.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft + 4;
				bottomLeft = left + 4;
				top = topLeft;
				bottom = bottomLeft;
				topRight = top;
				right = left;
				bottomRight = bottom;
				for(int y = 0; y < height - 2; y++) {
					pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output++;
					topLeft += 4;
					left += 4;
					bottomLeft += 4;
					top = topLeft;
					bottom = bottomLeft;
					topRight = top;
					right = left;
					bottomRight = bottom;
				}
			}
		}
		// Top and bottom rows, columns 1 to width - 2.
		if(width >= 3) {
			if(height >= 2) {
				output = destination + 1;
				topLeft = (byte*)source;
				// Row 0 has no row above, so the upper pointers alias row 0 itself.
				left = topLeft;
				bottomLeft = left + (width << 2);
				top = topLeft + 4;
				bottom = bottomLeft + 4;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				for(int x = 0; x < width - 2; x++) {
					pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output++;
					topLeft += 4;
					left = topLeft;
					bottomLeft += 4;
					top = topLeft + 4;
					bottom = bottomLeft + 4;
					topRight = top + 4;
					right = topRight;
					bottomRight = bottom + 4;
				}
				// Bottom row: topLeft starts on row height - 2, and the lower pointers alias row
				// height - 1.
				output = destination + width * height - width + 1;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft + 4;
				bottom = left + 4;
				topRight = top + 4;
				right = bottom + 4;
				bottomRight = right;
				for(int x = 0; x < width - 2; x++) {
					pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output++;
					topLeft += 4;
					left += 4;
					bottomLeft = left;
					top = topLeft + 4;
					bottom = left + 4;
					topRight = top + 4;
					right = bottom + 4;
					bottomRight = right;
				}
			}
			else {
				// With height 1 every vertical neighbour collapses onto the single row.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = left;
				top = topLeft + 4;
				bottom = top;
				topRight = top + 4;
				right = topRight;
				bottomRight = right;
				for(int x = 0; x < width - 2; x++) {
					pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output++;
					topLeft += 4;
					left = topLeft;
					bottomLeft = left;
					top = topLeft + 4;
					bottom = top;
					topRight = top + 4;
					right = topRight;
					bottomRight = right;
				}
			}
		}
		// The four corners, each clamped both ways. With both sizes at least 2, every other pixel
		// was written above, so this returns.
		if(width >= 2 && height >= 2) {
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = left + (width << 2);
			top = topLeft;
			bottom = bottomLeft;
			topRight = top + 4;
			right = topRight;
			bottomRight = bottom + 4;
			pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			output = destination + width - 1;
			topRight = (byte*)(source + width) - 4;
			right = topRight;
			bottomRight = right + (width << 2);
			top = topRight;
			bottom = bottomRight;
			topLeft = top - 4;
			left = topLeft;
			bottomLeft = bottom - 4;
			pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			output = destination + width * height - width;
			topLeft = (byte*)(source + width * height - (width << 1));
			left = topLeft + (width << 2);
			bottomLeft = left;
			top = topLeft;
			bottom = left;
			topRight = top + 4;
			right = left + 4;
			bottomRight = right;
			pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			output = destination + width * height - 1;
			topRight = (byte*)(source + width * height - width) - 4;
			right = topRight + (width << 2);
			bottomRight = right;
			top = topRight;
			bottom = right;
			topLeft = top - 4;
			left = right - 4;
			bottomLeft = left;
			pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			return;
		}
		// A single pixel: all eight neighbours are the pixel itself, so every gradient is zero.
		if(width == 1 && height == 1) {
			output = destination;
			topLeft = (byte*)source;
			top = topLeft;
			topRight = topLeft;
			left = topLeft;
			right = topLeft;
			bottomLeft = topLeft;
			bottom = topLeft;
			bottomRight = topLeft;
			pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			return;
		}
		// Width 1 with height at least 2: only the top and bottom pixels are left, because the
		// width-1 column branch did the rows between.
		if(width == 1) {
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = left + 4;
			top = topLeft;
			bottom = bottomLeft;
			topRight = top;
			right = topRight;
			bottomRight = bottom;
			pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			// With width 1, source + width*height - 2*width is the second-to-last pixel, so left
			// points at the last one.
			output = destination + width * height - width;
			topLeft = (byte*)(source + width * height - (width << 1));
			left = topLeft + 4;
			bottomLeft = left;
			top = topLeft;
			bottom = left;
			topRight = top;
			right = left;
			bottomRight = bottom;
			pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			return;
		}
		// Only height 1 with width at least 2 reaches here; the first and last pixels of the row
		// are left.
		output = destination;
		topLeft = (byte*)source;
		left = topLeft;
		bottomLeft = left;
		top = topLeft;
		bottom = top;
		topRight = top + 4;
		right = topRight;
		bottomRight = right;
		pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
		*output = pixel;
		output = destination + width - 1;
		topRight = (byte*)(source + width) - 4;
		right = topRight;
		bottomRight = right;
		top = topRight;
		bottom = top;
		topLeft = top - 4;
		left = topLeft;
		bottomLeft = left;
		pixelBytes[3] = EdgeStrength(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
		*output = pixel;
	}

	/// <summary>
	/// Reads byte 3 of the eight neighbours and computes two gradient pairs with weights 3 and 26.
	/// In each kernel the positive weights sum to 32 and the negative weights sum to 32. So every
	/// gradient lies within ±8160 (32 × 255), and it is zero on a flat area.
	/// </summary>
	private static unsafe byte EdgeStrength(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight) {
		int tl = topLeft[3];
		int t = top[3];
		int tr = topRight[3];
		int l = left[3];
		int r = right[3];
		int bl = bottomLeft[3];
		int b = bottom[3];
		int br = bottomRight[3];
		// The first pair subtracts the top row from the bottom row for gx and the right column
		// from the left column for gy.
		int gx = -(tl * 3) - t * 26 - tr * 3 + bl * 3 + b * 26 + br * 3;
		int gy = tl * 3 - tr * 3 + l * 26 - r * 26 + bl * 3 - br * 3;
		byte first = Magnitude12(gx, gy);
		// The second pair is diagonal, with weight 26 on opposite corners.
		gx = -(tl * 26) - t * 3 - l * 3 + r * 3 + b * 3 + br * 26;
		gy = -(t * 3) - tr * 26 + l * 3 - r * 3 + bl * 26 + b * 3;
		byte second = Magnitude12(gx, gy);
		// The larger magnitude is returned; a tie returns first.
		return first < second ? second : first;
	}

	/// <summary>
	/// Signs are dropped first, so for EdgeStrength's gradients the table index runs from 0 to
	/// 8160.
	/// </summary>
	private static byte Magnitude12(int gx, int gy) {
		if(gx < 0) {
			gx = -gx;
		}
		if(gy < 0) {
			gy = -gy;
		}
		uint sum = ImageLookupTables.SquareTable[gx] + ImageLookupTables.SquareTable[gy];
		// The sum is capped at 65535 before it indexes the second table.
		if(sum > 65535u) {
			sum = 65535u;
		}
		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
