internal sealed unsafe partial class SobelFilter {
    /// <summary>
    /// Writes every pixel of a row-major width × height image once, covering interior, edge strips
    /// and then corners, with separate branches so that one-pixel-wide or one-pixel-tall images are
    /// not written twice. Both buffers must hold width × height pixels. Destination must not
    /// overlap source, because later pixels read neighbours that would already be overwritten.
    /// </summary>
    private static unsafe void ApplySobelEdges (int width, int height, uint* source, uint* destination) {
        // All arguments are checked before anything is written, so a failed check leaves
        // destination untouched.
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
        // The interior exists only when both sides are at least 3; for a 4 × 3 image this covers x
        // = 1..2 on row y = 1.
        if (width >= 3 && height >= 3) {
            for (var y = 1; y < height - 1; ++y) {
                for (var x = 1; x < width - 1; ++x) {
                    destination[y * width + x] = ComputeEdgePixel(source, width, height, x, y);
                }
            }
        }
        // These are the left and right columns without their corners. When width is 1 both columns
        // are the same, so one loop writes index y, which equals y * width.
        if (height >= 3) {
            if (width >= 2) {
                for (var y = 1; y < height - 1; ++y) {
                    destination[y * width] = ComputeEdgePixel(source, width, height, 0, y);
                }
                for (var y = 1; y < height - 1; ++y) {
                    destination[y * width + width - 1] = ComputeEdgePixel(source, width, height, width - 1, y);
                }
            } else {
                for (var y = 1; y < height - 1; ++y) {
                    destination[y] = ComputeEdgePixel(source, width, height, 0, y);
                }
            }
        }
        // These are the top and bottom rows without corners; a single-row image has only one such
        // row.
        if (width >= 3) {
            if (height >= 2) {
                for (var x = 1; x < width - 1; ++x) {
                    destination[x] = ComputeEdgePixel(source, width, height, x, 0);
                }
                for (var x = 1; x < width - 1; ++x) {
                    destination[(height - 1) * width + x] = ComputeEdgePixel(source, width, height, x, height - 1);
                }
            } else {
                for (var x = 1; x < width - 1; ++x) {
                    destination[x] = ComputeEdgePixel(source, width, height, x, 0);
                }
            }
        }
        // With both sides at least 2 the four corners are distinct pixels, and the return skips
        // the degenerate cases below.
        if (width >= 2 && height >= 2) {
            destination[0] = ComputeEdgePixel(source, width, height, 0, 0);
            destination[width - 1] = ComputeEdgePixel(source, width, height, width - 1, 0);
            destination[(height - 1) * width] = ComputeEdgePixel(source, width, height, 0, height - 1);
            destination[height * width - 1] = ComputeEdgePixel(source, width, height, width - 1, height - 1);
            return;
        }
        if (width == 1 && height == 1) {
            destination[0] = ComputeEdgePixel(source, width, height, 0, 0);
            return;
        }
        // A single column with height of at least 2 has only its top and bottom ends left.
        if (width == 1) {
            destination[0] = ComputeEdgePixel(source, width, height, 0, 0);
            destination[height - 1] = ComputeEdgePixel(source, width, height, 0, height - 1);
            return;
        }
        // The only case left is a single row with width of at least 2, which needs its two ends.
        destination[0] = ComputeEdgePixel(source, width, height, 0, 0);
        destination[width - 1] = ComputeEdgePixel(source, width, height, width - 1, 0);
    }

    // Neighbours outside the image repeat the nearest edge pixel.
    private static unsafe uint ComputeEdgePixel (uint* source, int width, int height, int x, int y) {
        // At x = 0, left is clamped to 0, so the left neighbour is the pixel itself.
        var left = x > 0 ? x - 1 : 0;
        var right = x < width - 1 ? x + 1 : width - 1;
        var top = y > 0 ? y - 1 : 0;
        var bottom = y < height - 1 ? y + 1 : height - 1;
        // Each uint is viewed as four bytes and filtered per channel in memory byte order; the
        // centre pixel is never read.
        var topLeft = (byte*)(source + top * width + left);
        var topCenter = (byte*)(source + top * width + x);
        var topRight = (byte*)(source + top * width + right);
        var middleLeft = (byte*)(source + y * width + left);
        var middleRight = (byte*)(source + y * width + right);
        var bottomLeft = (byte*)(source + bottom * width + left);
        var bottomCenter = (byte*)(source + bottom * width + x);
        var bottomRight = (byte*)(source + bottom * width + right);
        var result = 0u;
        var output = (byte*)(&result);
        for (var channel = 0; channel < 4; ++channel) {
            int tl = topLeft[channel];
            int tc = topCenter[channel];
            int tr = topRight[channel];
            int ml = middleLeft[channel];
            int mr = middleRight[channel];
            int bl = bottomLeft[channel];
            int bc = bottomCenter[channel];
            int br = bottomRight[channel];
            // The 3-12-3 vertical and horizontal pair: with a dark top row and a bright bottom row
            // of 255, the first sum is 18 × 255 = 4590 and the second is 0.
            var straight = GradientMagnitude(
                -3 * tl - 12 * tc - 3 * tr + 3 * bl + 12 * bc + 3 * br,
                3 * tl - 3 * tr + 12 * ml - 12 * mr + 3 * bl - 3 * br);
            // The same weights rotated 45 degrees detect diagonal edges.
            var diagonal = GradientMagnitude(
                -12 * tl - 3 * tc - 3 * ml + 3 * mr + 3 * bc + 12 * br,
                -3 * tc - 12 * tr + 3 * ml - 3 * mr + 12 * bl + 3 * bc);
            output[channel] = straight < diagonal ? diagonal : straight;
        }
        return result;
    }

    /// <summary>
    /// Takes absolute values, adds their squares from a table and clamps the sum to 65535, the
    /// largest index used in the byte square-root table. Inputs reach up to 4590, so SquareTable
    /// needs at least 4591 entries.
    /// </summary>
    private static byte GradientMagnitude (int first, int second) {
        if (first < 0) {
            first = -first;
        }
        if (second < 0) {
            second = -second;
        }
        uint sum = ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second];
        if (sum > 65535u) {
            sum = 65535u;
        }
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
