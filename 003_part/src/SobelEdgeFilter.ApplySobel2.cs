internal sealed unsafe partial class SobelEdgeFilter {
	/// <summary>
	/// Writes one value per pixel of a row-major width-by-height buffer: interior pixels first,
	/// then edge columns and rows, then corners. Any neighbour outside the image is replaced by the
	/// nearest pixel inside it, so every destination pixel is written exactly once for any size
	/// from 1 by 1 up.
	/// </summary>
	private static unsafe void ApplySobel2(int width, int height, uint* source, uint* destination) {
		uint* output = null;
		uint* top = null;
		uint* middle = null;
		uint* bottom = null;
		// All four checks throw before anything is written to destination.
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

		if (width >= 3 && height >= 3) {
			// Starts at row 1, column 1. For width 5 this is index 6, and top, middle and bottom
			// point at the starts of rows 0, 1 and 2.
			output = destination + width + 1;
			top = source;
			middle = top + width;
			bottom = middle + width;
			for (int y = 0; y < height - 2; y++) {
				for (int x = 0; x < width - 2; x++) {
					*output = ComputePixel7(top, top + 1, top + 2, middle, middle + 2, bottom, bottom + 1, bottom + 2);
					output++;
					top++;
					middle++;
					bottom++;
				}

				// Adding 2 skips the right-edge pixel of this row and the left-edge pixel of the
				// next row. For width 5, index 9 becomes 11, which is row 2, column 1.
				output += 2;
				top += 2;
				middle += 2;
				bottom += 2;
			}
		}

		if (height >= 3) {
			if (width >= 2) {
				// Left column, rows 1 to height-2. The missing left neighbours repeat column 0.
				output = destination + width;
				top = source;
				middle = top + width;
				bottom = middle + width;
				for (int y = 0; y < height - 2; y++) {
					*output = ComputePixel7(top, top, top + 1, middle, middle + 1, bottom, bottom, bottom + 1);
					output += width;
					top += width;
					middle += width;
					bottom += width;
				}

				// Right column starting at row 1. For width 4, (width << 1) - 1 is index 7, and
				// the missing right neighbours repeat the last column.
				output = destination + (width << 1) - 1;
				top = source + width - 1;
				middle = top + width;
				bottom = middle + width;
				for (int y = 0; y < height - 2; y++) {
					*output = ComputePixel7(top - 1, top, top, middle - 1, middle, bottom - 1, bottom, bottom);
					output += width;
					top += width;
					middle += width;
					bottom += width;
				}
			}else{
				// With width 1, each row's left, centre and right neighbours are all the same
				// pixel.
				output = destination + 1;
				top = source;
				middle = top + 1;
				bottom = middle + 1;
				for (int y = 0; y < height - 2; y++) {
					*output = ComputePixel7(top, top, top, middle, middle, bottom, bottom, bottom);
					output++;
					top++;
					middle++;
					bottom++;
				}
			}
		}

		if (width >= 3) {
			if (height >= 2) {
				// Top row, columns 1 to width-2. Row 0 stands in for the missing row above, so it
				// is passed as both the top and middle rows.
				output = destination + 1;
				top = source;
				bottom = top + width;
				for (int x = 0; x < width - 2; x++) {
					*output = ComputePixel7(top, top + 1, top + 2, top, top + 2, bottom, bottom + 1, bottom + 2);
					output++;
					top++;
					bottom++;
				}

				// Bottom row, columns 1 to width-2. For width 4 and height 3, output is index 9
				// and top is index 4 (the start of row 1), and the last row repeats for the
				// missing row below.
				output = destination + width * height - width + 1;
				top = source + width * height - (width << 1);
				bottom = top + width;
				for (int x = 0; x < width - 2; x++) {
					*output = ComputePixel7(top, top + 1, top + 2, bottom, bottom + 2, bottom, bottom + 1, bottom + 2);
					output++;
					top++;
					bottom++;
				}
			}else{
				// With height 1, the single row serves as the top, middle and bottom rows.
				output = destination + 1;
				top = source;
				for (int x = 0; x < width - 2; x++) {
					*output = ComputePixel7(top, top + 1, top + 2, top, top + 2, top, top + 1, top + 2);
					output++;
					top++;
				}
			}
		}

		// Corners clamp in both directions. The return skips the cases below, which apply only
		// when one dimension is 1.
		if (width >= 2 && height >= 2) {
			top = source;
			bottom = top + width;
			*destination = ComputePixel7(top, top, top + 1, top, top + 1, bottom, bottom, bottom + 1);

			top = source + width - 1;
			bottom = top + width;
			*(destination + width - 1) = ComputePixel7(top - 1, top, top, top - 1, top, bottom - 1, bottom, bottom);

			top = source + width * height - (width << 1);
			bottom = top + width;
			*(destination + width * height - width) = ComputePixel7(top, top, top + 1, bottom, bottom + 1, bottom, bottom, bottom + 1);

			top = source + width * height - width - 1;
			bottom = top + width;
			*(destination + width * height - 1) = ComputePixel7(top - 1, top, top, bottom - 1, bottom, bottom - 1, bottom, bottom);
			return;
		}

		if (width == 1 && height == 1) {
			*destination = ComputePixel7(source, source, source, source, source, source, source, source);
			return;
		}

		// Only the top and bottom pixels remain here, because any rows between them were written
		// by the width-1 branch above.
		if (width == 1) {
			top = source;
			bottom = top + 1;
			*destination = ComputePixel7(top, top, top, top, top, bottom, bottom, bottom);

			top = source + width * height - (width << 1);
			bottom = top + 1;
			*(destination + width * height - width) = ComputePixel7(top, top, top, bottom, bottom, bottom, bottom, bottom);
			return;
		}

		// The only case left is height 1 with width at least 2, so just the two end pixels remain.
		top = source;
		*destination = ComputePixel7(top, top, top + 1, top, top + 1, top, top, top + 1);

		top = source + width - 1;
		*(destination + width - 1) = ComputePixel7(top - 1, top, top, top - 1, top, top - 1, top, top);
	}

	/// <summary>
	/// Treats each uint as four bytes and handles each byte channel on its own. The centre pixel is
	/// not passed because both kernel pairs give it weight zero.
	/// </summary>
	private static unsafe uint ComputePixel7(uint* topLeft, uint* topCenter, uint* topRight, uint* middleLeft, uint* middleRight, uint* bottomLeft, uint* bottomCenter, uint* bottomRight) {
		uint result = 0U;
		byte* channels = (byte*)(&result);
		byte* tl = (byte*)topLeft;
		byte* tc = (byte*)topCenter;
		byte* tr = (byte*)topRight;
		byte* ml = (byte*)middleLeft;
		byte* mr = (byte*)middleRight;
		byte* bl = (byte*)bottomLeft;
		byte* bc = (byte*)bottomCenter;
		byte* br = (byte*)bottomRight;
		for (int channel = 0; channel < 4; channel++) {
			// Compares the row above with the row below, and the left column with the right
			// column, weighting the pixels 1, 2, 1. Each gradient lies within -1020..1020.
			int gradientX = -tl[channel] - (tc[channel] << 1) - tr[channel] + bl[channel] + (bc[channel] << 1) + br[channel];
			int gradientY = tl[channel] - tr[channel] + (ml[channel] << 1) - (mr[channel] << 1) + bl[channel] - br[channel];
			byte straight = Magnitude7(gradientX, gradientY);
			// The same kernels rotated 45 degrees, so weight 2 falls on opposite corners.
			gradientX = -(tl[channel] << 1) - tc[channel] - ml[channel] + mr[channel] + bc[channel] + (br[channel] << 1);
			gradientY = -tc[channel] - (tr[channel] << 1) + ml[channel] - mr[channel] + (bl[channel] << 1) + bc[channel];
			byte diagonal = Magnitude7(gradientX, gradientY);
			// Keeps the larger of the straight and diagonal magnitudes for this channel.
			channels[channel] = straight < diagonal ? diagonal : straight;
		}

		return result;
	}

	private static byte Magnitude7(int gradientX, int gradientY) {
		// Taking the absolute value keeps both table indexes non-negative.
		if (gradientX < 0) {
			gradientX = -gradientX;
		}

		if (gradientY < 0) {
			gradientY = -gradientY;
		}

		// Capping the sum at 65535 means every large combined gradient indexes the same final
		// entry of SqrtByteTable.
		uint sum = (uint)(ImageLookupTables.SquareTable[gradientX] + ImageLookupTables.SquareTable[gradientY]);
		if (sum > 65535U) {
			sum = 65535U;
		}

		return ImageLookupTables.SqrtByteTable[(int)sum];
	}
}
