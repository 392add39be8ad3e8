internal sealed unsafe partial class SobelFilter {
    /// <summary>
    /// Fills every destination pixel: interior first, then the edge strips, then the corners. For
    /// images under three pixels wide or tall, it repeats the nearest row or column index in place
    /// of a missing neighbour. Source and destination must each hold width*height pixels, and
    /// destination is only written, never read.
    /// </summary>
    private static unsafe void ApplyCombinedSobelEdges(int width, int height, uint* source, uint* destination) {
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
        int lastColumn = width - 1;
        int lastRow = height - 1;
        // Interior pixels have all eight neighbours, so the indices pass through unchanged; with
        // width 5 this covers x from 1 to 3.
        if (width >= 3 && height >= 3) {
            for (int y = 1; y < lastRow; y++) {
                for (int x = 1; x < lastColumn; x++) {
                    destination[y * width + x] = ComputeEdgePixel(source, width, x - 1, x, x + 1, y - 1, y, y + 1);
                }
            }
        }
        // The left column passes 0,0,1, so the column itself stands in for its absent left
        // neighbour; the right column does the same with lastColumn.
        if (height >= 3) {
            if (width >= 2) {
                for (int y = 1; y < lastRow; y++) {
                    destination[y * width] = ComputeEdgePixel(source, width, 0, 0, 1, y - 1, y, y + 1);
                }
                for (int y = 1; y < lastRow; y++) {
                    destination[y * width + lastColumn] = ComputeEdgePixel(source, width, lastColumn - 1, lastColumn, lastColumn, y - 1, y, y + 1);
                }
            } else {
                // With width 1, all three column indices are 0, so every left-minus-right
                // difference cancels.
                for (int y = 1; y < lastRow; y++) {
                    destination[y] = ComputeEdgePixel(source, width, 0, 0, 0, y - 1, y, y + 1);
                }
            }
        }
        // The top and bottom rows mirror the column case, repeating the edge row in place of the
        // missing row above or below.
        if (width >= 3) {
            if (height >= 2) {
                for (int x = 1; x < lastColumn; x++) {
                    destination[x] = ComputeEdgePixel(source, width, x - 1, x, x + 1, 0, 0, 1);
                }
                for (int x = 1; x < lastColumn; x++) {
                    destination[lastRow * width + x] = ComputeEdgePixel(source, width, x - 1, x, x + 1, lastRow - 1, lastRow, lastRow);
                }
            } else {
                // With height 1, all three row indices are 0.
                for (int x = 1; x < lastColumn; x++) {
                    destination[x] = ComputeEdgePixel(source, width, x - 1, x, x + 1, 0, 0, 0);
                }
            }
        }
        // Corners clamp both axes at once; returning here keeps the single-row and single-column
        // cases below from overwriting them.
        if (width >= 2 && height >= 2) {
            destination[0] = ComputeEdgePixel(source, width, 0, 0, 1, 0, 0, 1);
            destination[lastColumn] = ComputeEdgePixel(source, width, lastColumn - 1, lastColumn, lastColumn, 0, 0, 1);
            destination[lastRow * width] = ComputeEdgePixel(source, width, 0, 0, 1, lastRow - 1, lastRow, lastRow);
            destination[lastRow * width + lastColumn] = ComputeEdgePixel(source, width, lastColumn - 1, lastColumn, lastColumn, lastRow - 1, lastRow, lastRow);
            return;
        }
        // A single pixel is its own neighbour everywhere, so every weighted sum is 0.
        if (width == 1 && height == 1) {
            destination[0] = ComputeEdgePixel(source, width, 0, 0, 0, 0, 0, 0);
            return;
        }
        if (width == 1) {
            destination[0] = ComputeEdgePixel(source, width, 0, 0, 0, 0, 0, 1);
            destination[lastRow] = ComputeEdgePixel(source, width, 0, 0, 0, lastRow - 1, lastRow, lastRow);
            return;
        }
        // Only height 1 with width 2 or more reaches here, leaving just the two row ends.
        destination[0] = ComputeEdgePixel(source, width, 0, 0, 1, 0, 0, 0);
        destination[lastColumn] = ComputeEdgePixel(source, width, lastColumn - 1, lastColumn, lastColumn, 0, 0, 0);
    }

    /// <summary>
    /// Reads the eight neighbours as four separate bytes each, in the uint's memory order, and
    /// builds the result byte by byte; the centre pixel itself is never read.
    /// </summary>
    private static unsafe uint ComputeEdgePixel(uint* source, int width, int left, int center, int right, int top, int middle, int bottom) {
        byte* topLeft = (byte*)(source + top * width + left);
        byte* topCenter = (byte*)(source + top * width + center);
        byte* topRight = (byte*)(source + top * width + right);
        byte* middleLeft = (byte*)(source + middle * width + left);
        byte* middleRight = (byte*)(source + middle * width + right);
        byte* bottomLeft = (byte*)(source + bottom * width + left);
        byte* bottomCenter = (byte*)(source + bottom * width + center);
        byte* bottomRight = (byte*)(source + bottom * width + right);
        uint result = 0u;
        byte* channels = (byte*)&result;
        for (int channel = 0; channel < 4; channel++) {
            int tl = topLeft[channel];
            int tc = topCenter[channel];
            int tr = topRight[channel];
            int ml = middleLeft[channel];
            int mr = middleRight[channel];
            int bl = bottomLeft[channel];
            int bc = bottomCenter[channel];
            int br = bottomRight[channel];
            // Vertical and horizontal kernels weighted 3,6,3; each sum lies within ±3060 (12 ×
            // 255).
            byte straight = GradientMagnitude21(
                -3 * tl - 6 * tc - 3 * tr + 3 * bl + 6 * bc + 3 * br,
                3 * tl - 3 * tr + 6 * ml - 6 * mr + 3 * bl - 3 * br);
            // Diagonal kernels have the same bound; each output channel keeps the larger of the
            // two magnitudes, and a flat region gives 0.
            byte diagonal = GradientMagnitude21(
                -6 * tl - 3 * tc - 3 * ml + 3 * mr + 3 * bc + 6 * br,
                -3 * tc - 6 * tr + 3 * ml - 3 * mr + 6 * bl + 3 * bc);
            channels[channel] = straight < diagonal ? diagonal : straight;
        }
        return result;
    }

    /// <summary>
    /// The absolute values index SquareTable directly, so they must stay within its length.
    /// </summary>
    private static byte GradientMagnitude21(int first, int second) {
        if (first < 0) {
            first = -first;
        }
        if (second < 0) {
            second = -second;
        }
        uint sum = ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second];
        // Clamping keeps the SqrtByteTable index at 65535 or below, even when both squares are
        // large.
        if (sum > 65535u) {
            sum = 65535u;
        }
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
