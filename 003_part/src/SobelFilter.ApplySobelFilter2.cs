internal sealed partial class SobelFilter {
    /// <summary>
    /// Fills every destination pixel with a 3x3 edge strength. Missing neighbours outside the image
    /// are replaced by the nearest row or column, so each region below only differs in which
    /// pointers and indices it passes. Both buffers must hold width*height pixels.
    /// </summary>
    private static unsafe void ApplySobelFilter2(int width, int height, uint* source, uint* destination) {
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
        // Interior pixels have all eight neighbours and need no clamping.
        if (width >= 3 && height >= 3) {
            for (int y = 1; y < height - 1; y++) {
                uint* top = source + (y - 1) * width;
                uint* middle = top + width;
                uint* bottom = middle + width;
                for (int x = 1; x < width - 1; x++) {
                    destination[y * width + x] = ComputeEdgePixel(top, middle, bottom, x - 1, x, x + 1);
                }
            }
        }
        // Left and right columns, excluding corners: the missing column index is clamped to the
        // edge column, e.g. (0, 0, 1) on the left.
        if (height >= 3) {
            if (width >= 2) {
                for (int y = 1; y < height - 1; y++) {
                    uint* top = source + (y - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[y * width] = ComputeEdgePixel(top, middle, bottom, 0, 0, 1);
                }
                for (int y = 1; y < height - 1; y++) {
                    uint* top = source + (y - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[y * width + width - 1] = ComputeEdgePixel(top, middle, bottom, width - 2, width - 1, width - 1);
                }
            } else {
                // A one-pixel-wide image uses column 0 for left and right, so the horizontal
                // difference cancels to zero.
                for (int y = 1; y < height - 1; y++) {
                    uint* top = source + (y - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[y * width] = ComputeEdgePixel(top, middle, bottom, 0, 0, 0);
                }
            }
        }
        // Top and bottom rows, excluding corners: the missing row is replaced by passing the edge
        // row pointer twice.
        if (width >= 3) {
            if (height >= 2) {
                for (int x = 1; x < width - 1; x++) {
                    destination[x] = ComputeEdgePixel(source, source, source + width, x - 1, x, x + 1);
                }
                uint* lastRow = source + (height - 1) * width;
                uint* previousRow = lastRow - width;
                for (int x = 1; x < width - 1; x++) {
                    destination[(height - 1) * width + x] = ComputeEdgePixel(previousRow, lastRow, lastRow, x - 1, x, x + 1);
                }
            } else {
                // A one-row image passes the same row as top and bottom, so the vertical
                // difference cancels to zero.
                for (int x = 1; x < width - 1; x++) {
                    destination[x] = ComputeEdgePixel(source, source, source, x - 1, x, x + 1);
                }
            }
        }
        // Corners clamp both row and column; the return skips the one-row and one-column cases
        // below, which cannot apply here.
        if (width >= 2 && height >= 2) {
            uint* secondRow = source + width;
            uint* lastRow = source + (height - 1) * width;
            uint* previousRow = lastRow - width;
            destination[0] = ComputeEdgePixel(source, source, secondRow, 0, 0, 1);
            destination[width - 1] = ComputeEdgePixel(source, source, secondRow, width - 2, width - 1, width - 1);
            destination[(height - 1) * width] = ComputeEdgePixel(previousRow, lastRow, lastRow, 0, 0, 1);
            destination[height * width - 1] = ComputeEdgePixel(previousRow, lastRow, lastRow, width - 2, width - 1, width - 1);
            return;
        }
        // With every neighbour the same pixel, both differences are zero.
        if (width == 1 && height == 1) {
            *destination = ComputeEdgePixel(source, source, source, 0, 0, 0);
            return;
        }
        // Single column with height of at least 2: only the two end pixels remain, because the
        // middle ones were written above.
        if (width == 1) {
            *destination = ComputeEdgePixel(source, source, source + 1, 0, 0, 0);
            destination[height - 1] = ComputeEdgePixel(source + height - 2, source + height - 1, source + height - 1, 0, 0, 0);
            return;
        }
        *destination = ComputeEdgePixel(source, source, source, 0, 0, 1);
        destination[width - 1] = ComputeEdgePixel(source, source, source, width - 2, width - 1, width - 1);
    }

    /// <summary>
    /// Treats each uint as four byte channels, in memory order, and returns the per-channel edge
    /// magnitude packed the same way. The centre pixel itself is never read.
    /// </summary>
    private static unsafe uint ComputeEdgePixel(uint* top, uint* middle, uint* bottom, int left, int center, int right) {
        uint packedPixel = 0u;
        byte* pixelBytes = (byte*)(&packedPixel);
        byte* topLeft = (byte*)(top + left);
        byte* topCenter = (byte*)(top + center);
        byte* topRight = (byte*)(top + right);
        byte* middleLeft = (byte*)(middle + left);
        byte* middleRight = (byte*)(middle + right);
        byte* bottomLeft = (byte*)(bottom + left);
        byte* bottomCenter = (byte*)(bottom + center);
        byte* bottomRight = (byte*)(bottom + right);
        for (int channel = 0; channel < 4; channel++) {
            // Weights 3, 13, 3 give a range of -4845 to 4845; for example, a top row of 255 over a
            // bottom row of 0 gives -255*19 = -4845.
            int vertical = -(topLeft[channel] * 3) - topCenter[channel] * 13 - topRight[channel] * 3 + bottomLeft[channel] * 3 + bottomCenter[channel] * 13 + bottomRight[channel] * 3;
            int horizontal = topLeft[channel] * 3 - topRight[channel] * 3 + middleLeft[channel] * 13 - middleRight[channel] * 13 + bottomLeft[channel] * 3 - bottomRight[channel] * 3;
            // Branchless absolute value: sign is -1 for negatives and 0 otherwise, selecting
            // either -vertical or vertical.
            int sign = vertical >> 31;
            vertical = (sign & -vertical) | (~sign & vertical);
            sign = horizontal >> 31;
            horizontal = (sign & -horizontal) | (~sign & horizontal);
            // Both squared terms are looked up with indices from 0 to 4845.
            uint magnitude = global::ImageLookupTables.SquareTable[vertical] + global::ImageLookupTables.SquareTable[horizontal];
            // Subtraction binds tighter than the shift, so sign is -1 only when magnitude is below
            // 65535. For example, 70000 becomes 65535, keeping the square-root table index within
            // 0 to 65535.
            sign = (int) magnitude - 65535 >> 31;
            magnitude = (uint) (~sign & 65535) | ((uint) sign & magnitude);
            pixelBytes[channel] = global::ImageLookupTables.SqrtByteTable[(int) magnitude];
        }
        return packedPixel;
    }
}
