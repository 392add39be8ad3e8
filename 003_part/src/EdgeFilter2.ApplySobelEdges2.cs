/*
 * Detects edges in an image of 32-bit pixels, treating each of a pixel's four bytes as a separate
 * channel. ApplySobelEdges2 checks its arguments, fills the interior, then the border columns and
 * rows, then the corners. For each pixel it passes neighbor coordinates to ComputeEdgePixel2. At
 * the image border, a missing neighbor's index is replaced by the edge index, so the image behaves
 * as if its outermost pixels repeat. ComputeEdgePixel2 weighs the eight neighbors with straight
 * and diagonal kernels, and EdgeStrength2 turns each gradient pair into a byte through two lookup
 * tables.
 */
using System;

internal sealed unsafe partial class EdgeFilter2 {
    private static unsafe void ApplySobelEdges2(int width, int height, uint* source, uint* target) {
	if (width < 1) {
	    throw new InvalidArgumentException();
	}
	if (height < 1) {
	    throw new InvalidArgumentException();
	}
	if (source == null) {
	    throw new InvalidArgumentException();
	}
	if (target == null) {
	    throw new InvalidArgumentException();
	}
	// Interior pixels need a full 3x3 neighborhood, which takes at least three rows and three
	// columns. The passes below cover the remaining border pixels, so each target pixel is written
	// once.
	if ((width >= 3) && (height >= 3)) {
	    for (int y = 1; y < (height - 1); y++) {
		for (int x = 1; x < (width - 1); x++) {
		    target[y * width + x] = ComputeEdgePixel2(source, width, x - 1, x, x + 1, y - 1, y, y + 1);
		}
	    }
	}
	// For the left and right columns, the out-of-image column is replaced by the edge column
	// itself; for example, x = 0 reads columns 0, 0, 1. With width 1, all three columns are 0, so
	// every left-minus-right difference is zero.
	if (height >= 3) {
	    if (width >= 2) {
		for (int y = 1; y < (height - 1); y++) {
		    target[y * width] = ComputeEdgePixel2(source, width, 0, 0, 1, y - 1, y, y + 1);
		}
		for (int y = 1; y < (height - 1); y++) {
		    target[y * width + width - 1] = ComputeEdgePixel2(source, width, width - 2, width - 1, width - 1, y - 1, y, y + 1);
		}
	    } else {
		for (int y = 1; y < (height - 1); y++) {
		    target[y] = ComputeEdgePixel2(source, width, 0, 0, 0, y - 1, y, y + 1);
		}
	    }
	}
	if (width >= 3) {
	    if (height >= 2) {
		for (int x = 1; x < (width - 1); x++) {
		    target[x] = ComputeEdgePixel2(source, width, x - 1, x, x + 1, 0, 0, 1);
		}
		for (int x = 1; x < (width - 1); x++) {
		    target[(height - 1) * width + x] = ComputeEdgePixel2(source, width, x - 1, x, x + 1, height - 2, height - 1, height - 1);
		}
	    } else {
		for (int x = 1; x < (width - 1); x++) {
		    target[x] = ComputeEdgePixel2(source, width, x - 1, x, x + 1, 0, 0, 0);
		}
	    }
	}
	// Corners clamp both axes. When width or height is 1, the cases below handle the single row or
	// column instead.
	if ((width >= 2) && (height >= 2)) {
	    target[0] = ComputeEdgePixel2(source, width, 0, 0, 1, 0, 0, 1);
	    target[width - 1] = ComputeEdgePixel2(source, width, width - 2, width - 1, width - 1, 0, 0, 1);
	    target[(height - 1) * width] = ComputeEdgePixel2(source, width, 0, 0, 1, height - 2, height - 1, height - 1);
	    target[height * width - 1] = ComputeEdgePixel2(source, width, width - 2, width - 1, width - 1, height - 2, height - 1, height - 1);
	    return;
	}
	if ((width == 1) && (height == 1)) {
	    target[0] = ComputeEdgePixel2(source, width, 0, 0, 0, 0, 0, 0);
	    return;
	}
	if (width == 1) {
	    target[0] = ComputeEdgePixel2(source, width, 0, 0, 0, 0, 0, 1);
	    target[height - 1] = ComputeEdgePixel2(source, width, 0, 0, 0, height - 2, height - 1, height - 1);
	    return;
	}
	target[0] = ComputeEdgePixel2(source, width, 0, 0, 1, 0, 0, 0);
	target[width - 1] = ComputeEdgePixel2(source, width, width - 2, width - 1, width - 1, 0, 0, 0);
    }

    private static unsafe uint ComputeEdgePixel2(uint* source, int width, int left, int center, int right, int top, int middle, int bottom) {
	byte* topLeft = (byte*)(source + top * width + left);
	byte* topCenter = (byte*)(source + top * width + center);
	byte* topRight = (byte*)(source + top * width + right);
	byte* middleLeft = (byte*)(source + middle * width + left);
	byte* middleRight = (byte*)(source + middle * width + right);
	byte* bottomLeft = (byte*)(source + bottom * width + left);
	byte* bottomCenter = (byte*)(source + bottom * width + center);
	byte* bottomRight = (byte*)(source + bottom * width + right);
	uint pixel = 0u;
	byte* channels = (byte*)(&pixel);
	// The neighbors are read byte by byte, and each result is written into the matching byte of
	// pixel, so channels never mix.
	for (int c = 0; c < 4; c++) {
	    int tl = topLeft[c];
	    int t = topCenter[c];
	    int tr = topRight[c];
	    int l = middleLeft[c];
	    int r = middleRight[c];
	    int bl = bottomLeft[c];
	    int b = bottomCenter[c];
	    int br = bottomRight[c];
	    // The straight pair weighs rows and columns by 3, 19, 3. The diagonal pair applies the
	    // same weights rotated 45 degrees. Keeping the larger strength catches edges in either
	    // orientation.
	    byte straight = EdgeStrength2(
		-3 * tl - 19 * t - 3 * tr + 3 * bl + 19 * b + 3 * br,
		3 * tl - 3 * tr + 19 * l - 19 * r + 3 * bl - 3 * br);
	    byte diagonal = EdgeStrength2(
		-19 * tl - 3 * t - 3 * l + 3 * r + 3 * b + 19 * br,
		-3 * t - 19 * tr + 3 * l - 3 * r + 19 * bl + 3 * b);
	    channels[c] = (straight < diagonal) ? diagonal : straight;
	}
	return pixel;
    }

    private static byte EdgeStrength2(int gradientX, int gradientY) {
	gradientX = Math.Abs(gradientX);
	gradientY = Math.Abs(gradientY);
	// For byte inputs, each absolute gradient is at most 25 * 255 = 6375, which bounds the
	// SquareTable index. The cap keeps the SqrtByteTable index at or below 65535.
	uint sum = ImageLookupTables.SquareTable[gradientX] + ImageLookupTables.SquareTable[gradientY];
	if (sum > 65535u) {
	    sum = 65535u;
	}
	return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
