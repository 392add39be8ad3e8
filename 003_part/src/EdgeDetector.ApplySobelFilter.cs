internal sealed partial class EdgeDetector {
	/// <summary>
	/// Reads only byte offset 3 of each 4-byte source pixel. The eight arguments are the neighbours
	/// of the pixel being computed, and callers pass repeated pointers where a neighbour lies
	/// outside the image. Vertical weights are -3, -26, -3 on the upper row and +3, +26, +3 on the
	/// lower row. Horizontal weights are +3, +26, +3 on the left column and -3, -26, -3 on the
	/// right column. The centre pixel is never read.
	/// </summary>
	private static unsafe byte ComputeEdgeValue(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight) {
		int vertical = -(3 * topLeft[3]) - 26 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 26 * bottom[3] + 3 * bottomRight[3];
		int horizontal = 3 * topLeft[3] - 3 * topRight[3] + 26 * left[3] - 26 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
		// Branch-free absolute value: mask is -1 for a negative value and 0 otherwise, so -50
		// gives (-1 & 50) | (0 & -50) = 50. Each absolute gradient is at most 32 * 255 = 8160,
		// which bounds the SquareTable index.
		int mask = vertical >> 31;
		vertical = (mask & -vertical) | (~mask & vertical);
		mask = horizontal >> 31;
		horizontal = (mask & -horizontal) | (~mask & horizontal);
		uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
		// Clamps the sum to 65535 without branching, which keeps the SqrtByteTable index within
		// 0..65535. A sum of 100 gives mask -1 and stays 100, while 70000 gives mask 0 and yields
		// 65535.
		mask = ((int)magnitude - 65535) >> 31;
		magnitude = (uint)(~mask & 65535) | ((uint)mask & magnitude);
		return ImageLookupTables.SqrtByteTable[(int)magnitude];
	}

	/// <summary>
	/// Both buffers are row-major arrays of width * height 4-byte pixels. Their sizes are not
	/// checked; only dimensions of at least 1 and non-null pointers are. Across the passes below,
	/// every destination pixel is written exactly once. Neighbours that fall outside the image are
	/// replaced by the nearest row or column of the image.
	/// </summary>
	private static unsafe void ApplySobelFilter(int width, int height, uint* source, uint* destination) {
		// pixel stays zero except byte 3, which each step overwrites with the edge value, so every
		// written pixel has its other three bytes zero.
		uint pixel = 0u;
		byte* pixelBytes = null;
		uint* output = null;
		byte* topLeft = null;
		byte* top = null;
		byte* topRight = null;
		byte* left = null;
		byte* right = null;
		byte* bottomLeft = null;
		byte* bottom = null;
		byte* bottomRight = null;
		if (width < 1) {
			throw new InvalidArgumentException();
		}
		if (height < 1) {
			throw new InvalidArgumentException();
		}
		if (source == null) {
			throw new InvalidArgumentException();
		}
		if (destination == null) {
			throw new InvalidArgumentException();
		}
		pixelBytes = (byte*)(&pixel);
		if (width >= 3 && height >= 3) {
			// Interior pass: output starts at row 1, column 1. The eight pointers start on the 3x3
			// block whose top-left is source pixel 0, and each step moves them one pixel (4
			// bytes).
			output = destination + width + 1;
			topLeft = (byte*)source;
			left = topLeft + (width << 2);
			bottomLeft = left + (width << 2);
			top = topLeft + 4;
			bottom = bottomLeft + 4;
			topRight = top + 4;
			right = left + 8;
			bottomRight = bottom + 4;
			for (int y = 0; y < height - 2; y++) {
				for (int x = 0; x < width - 2; x++) {
					pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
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
				// Skips the last column of this row and the first column of the next, which belong
				// to the border passes. The source pointers skip the same two pixels (8 bytes).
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
		if (height >= 3) {
			if (width >= 2) {
				// Left column, rows 1 to height-2: the missing left neighbours reuse column 0
				// itself, and each step advances one row (width << 2 bytes).
				output = destination + width;
				topLeft = (byte*)source;
				left = topLeft + (width << 2);
				bottomLeft = left + (width << 2);
				top = topLeft;
				bottom = bottomLeft;
				topRight = top + 4;
				right = left + 4;
				bottomRight = bottom + 4;
				for (int y = 0; y < height - 2; y++) {
					pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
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
				// Right column, rows 1 to height-2, starting at the last pixel of row 1. The
				// missing right neighbours reuse the last column itself.
				output = destination + (width << 1) - 1;
				topRight = (byte*)(source + width - 1);
				right = topRight + (width << 2);
				bottomRight = right + (width << 2);
				top = topRight;
				bottom = bottomRight;
				topLeft = top - 4;
				left = right - 4;
				bottomLeft = bottom - 4;
				for (int y = 0; y < height - 2; y++) {
					pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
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
			} else {
				// Single-column image: a row is one pixel, so rows sit 4 bytes apart. Every left
				// and right neighbour is the column itself, which makes the horizontal gradient
				// zero.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft + 4;
				bottomLeft = left + 4;
				top = topLeft;
				bottom = bottomLeft;
				topRight = topLeft;
				right = left;
				bottomRight = bottomLeft;
				for (int y = 0; y < height - 2; y++) {
					pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output++;
					topLeft += 4;
					left += 4;
					bottomLeft += 4;
					top = topLeft;
					bottom = bottomLeft;
					topRight = topLeft;
					right = left;
					bottomRight = bottomLeft;
				}
			}
		}
		if (width >= 3) {
			if (height >= 2) {
				// Top row, columns 1 to width-2: the missing upper neighbours reuse row 0 itself.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = topLeft + (width << 2);
				top = topLeft + 4;
				bottom = bottomLeft + 4;
				topRight = top + 4;
				right = topRight;
				bottomRight = bottom + 4;
				for (int x = 0; x < width - 2; x++) {
					pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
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
				// Bottom row, columns 1 to width-2: the pointers start on row height-2, and the
				// missing lower neighbours reuse the last row. For width 4 and height 3, output
				// starts at index 12 - 4 + 1 = 9.
				output = destination + width * height - width + 1;
				topLeft = (byte*)(source + width * height - (width << 1));
				left = topLeft + (width << 2);
				bottomLeft = left;
				top = topLeft + 4;
				bottom = left + 4;
				topRight = top + 4;
				right = left + 8;
				bottomRight = right;
				for (int x = 0; x < width - 2; x++) {
					pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output++;
					topLeft += 4;
					left += 4;
					bottomLeft = left;
					top = topLeft + 4;
					bottom = left + 4;
					topRight = top + 4;
					right = left + 8;
					bottomRight = right;
				}
			} else {
				// Single-row image: the upper and lower neighbours are all the row itself, so the
				// vertical gradient is zero.
				output = destination + 1;
				topLeft = (byte*)source;
				left = topLeft;
				bottomLeft = topLeft;
				top = topLeft + 4;
				bottom = top;
				topRight = top + 4;
				right = topRight;
				bottomRight = topRight;
				for (int x = 0; x < width - 2; x++) {
					pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
					*output = pixel;
					output++;
					topLeft += 4;
					left = topLeft;
					bottomLeft = topLeft;
					top = topLeft + 4;
					bottom = top;
					topRight = top + 4;
					right = topRight;
					bottomRight = topRight;
				}
			}
		}
		// Corners, which no earlier pass writes; each one reuses both its edge row and its edge
		// column for the missing neighbours. With a 2x2 image every earlier pass is skipped, and
		// these four writes fill the whole output.
		if (width >= 2 && height >= 2) {
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = topLeft + (width << 2);
			top = topLeft;
			bottom = bottomLeft;
			topRight = top + 4;
			right = topRight;
			bottomRight = bottom + 4;
			pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			output = destination + width - 1;
			topRight = (byte*)(source + width - 1);
			right = topRight;
			bottomRight = topRight + (width << 2);
			top = topRight;
			bottom = bottomRight;
			topLeft = top - 4;
			left = topLeft;
			bottomLeft = bottom - 4;
			pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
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
			pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			output = destination + width * height - 1;
			topRight = (byte*)(source + width * height - width - 1);
			right = topRight + (width << 2);
			bottomRight = right;
			top = topRight;
			bottom = right;
			topLeft = top - 4;
			left = right - 4;
			bottomLeft = left;
			pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			// Returning here keeps the one-pixel-wide and one-pixel-high cases below from also
			// running.
			return;
		}
		// One pixel: all eight pointers are the same, so both gradients are zero.
		if (width == 1 && height == 1) {
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = topLeft;
			top = topLeft;
			bottom = topLeft;
			topRight = topLeft;
			right = topLeft;
			bottomRight = topLeft;
			pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			return;
		}
		// Single column of at least two rows: only the first and last rows are written here,
		// because the single-column pass above wrote the rest.
		if (width == 1) {
			output = destination;
			topLeft = (byte*)source;
			left = topLeft;
			bottomLeft = topLeft + 4;
			top = topLeft;
			bottom = bottomLeft;
			topRight = topLeft;
			right = topLeft;
			bottomRight = bottomLeft;
			pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			// With width 1, width * height - width equals height - 1, which is the last row.
			output = destination + width * height - width;
			topLeft = (byte*)(source + width * height - (width << 1));
			left = topLeft + 4;
			bottomLeft = left;
			top = topLeft;
			bottom = left;
			topRight = topLeft;
			right = left;
			bottomRight = left;
			pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
			*output = pixel;
			return;
		}
		// Single row of at least two columns, the only case left: only the first and last pixels
		// are written here, because the single-row pass wrote the middle.
		output = destination;
		topLeft = (byte*)source;
		left = topLeft;
		bottomLeft = topLeft;
		top = topLeft;
		bottom = topLeft;
		topRight = topLeft + 4;
		right = topRight;
		bottomRight = topRight;
		pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
		*output = pixel;
		output = destination + width - 1;
		topRight = (byte*)(source + width - 1);
		right = topRight;
		bottomRight = topRight;
		top = topRight;
		bottom = topRight;
		topLeft = top - 4;
		left = topLeft;
		bottomLeft = topLeft;
		pixelBytes[3] = ComputeEdgeValue(topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight);
		*output = pixel;
	}
}
