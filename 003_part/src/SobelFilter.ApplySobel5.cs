internal sealed partial class SobelFilter {
    /// <summary>
    /// Writes into destination, for every pixel, the alpha-edge value of its 3x3 neighbourhood in
    /// source; both buffers hold width*height 32-bit pixels, row after row with no padding.
    /// Interior pixels are done first, then edges, then corners, and a neighbour outside the image
    /// is replaced by the nearest pixel inside it, so each destination pixel is written once.
    /// </summary>
    private static unsafe void ApplySobel5(int width, int height, uint* source, uint* destination) {
        uint* target = null;
        byte* row = null;
        byte* column = null;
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

        // Bytes per row, since each pixel is 4 bytes; width 10 gives 40.
        int stride = width << 2;
        if (width >= 3 && height >= 3) {
            // Starts at pixel (1,1), while row points at its top-left neighbour (0,0), so row +
            // stride + 8 is its right neighbour and row + 2*stride + 4 the one below.
            target = destination + width + 1;
            row = (byte*)source;
            for (int y = 0; y < height - 2; y++) {
                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeAlphaEdge(row, row + 4, row + 8, row + stride, row + stride + 8, row + 2 * stride, row + 2 * stride + 4, row + 2 * stride + 8);
                    target++;
                    row += 4;
                }

                // Skipping 2 pixels passes this row's right edge pixel and the next row's left
                // edge pixel; the source pointer skips the same 8 bytes. With width 5 the inner
                // loop advances 3 pixels, and 3 + 2 makes one full row.
                target += 2;
                row += 8;
            }
        }

        if (height >= 3) {
            if (width >= 2) {
                target = destination + width;
                row = (byte*)source;
                for (int y = 0; y < height - 2; y++) {
                    *target = ComputeAlphaEdge(row, row, row + 4, row + stride, row + stride + 4, row + 2 * stride, row + 2 * stride, row + 2 * stride + 4);
                    target += width;
                    row += stride;
                }

                // Right column, starting at (width-1, 1); column points at the pixel above it, and
                // column - 4 is one pixel to the left.
                target = destination + (width << 1) - 1;
                column = (byte*)(source + width - 1);
                for (int y = 0; y < height - 2; y++) {
                    *target = ComputeAlphaEdge(column - 4, column, column, column + stride - 4, column + stride, column + 2 * stride - 4, column + 2 * stride, column + 2 * stride);
                    target += width;
                    column += stride;
                }
            } else {
                target = destination + 1;
                row = (byte*)source;
                for (int y = 0; y < height - 2; y++) {
                    *target = ComputeAlphaEdge(row, row, row, row + stride, row + stride, row + 2 * stride, row + 2 * stride, row + 2 * stride);
                    target++;
                    row += stride;
                }
            }
        }

        if (width >= 3) {
            if (height >= 2) {
                target = destination + 1;
                row = (byte*)source;
                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeAlphaEdge(row, row + 4, row + 8, row, row + 8, row + stride, row + stride + 4, row + stride + 8);
                    target++;
                    row += 4;
                }

                target = destination + width * height - width + 1;
                // First pixel of row height-2, the row above the bottom row; the bottom neighbours
                // reuse row height-1.
                row = (byte*)(source + width * height - (width << 1));
                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeAlphaEdge(row, row + 4, row + 8, row + stride, row + stride + 8, row + stride, row + stride + 4, row + stride + 8);
                    target++;
                    row += 4;
                }
            } else {
                target = destination + 1;
                row = (byte*)source;
                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeAlphaEdge(row, row + 4, row + 8, row, row + 8, row, row + 4, row + 8);
                    target++;
                    row += 4;
                }
            }
        }

        // Corners clamp in both directions; this branch returns, so the later cases run only when
        // width or height is 1.
        if (width >= 2 && height >= 2) {
            target = destination;
            row = (byte*)source;
            *target = ComputeAlphaEdge(row, row, row + 4, row, row + 4, row + stride, row + stride, row + stride + 4);

            target = destination + width - 1;
            column = (byte*)(source + width - 1);
            *target = ComputeAlphaEdge(column - 4, column, column, column - 4, column, column + stride - 4, column + stride, column + stride);

            target = destination + width * height - width;
            row = (byte*)(source + width * height - (width << 1));
            *target = ComputeAlphaEdge(row, row, row + 4, row + stride, row + stride + 4, row + stride, row + stride, row + stride + 4);

            target = destination + width * height - 1;
            column = (byte*)(source + width * height - width - 1);
            *target = ComputeAlphaEdge(column - 4, column, column, column + stride - 4, column + stride, column + stride - 4, column + stride, column + stride);
            return;
        }

        if (width == 1 && height == 1) {
            target = destination;
            row = (byte*)source;
            *target = ComputeAlphaEdge(row, row, row, row, row, row, row, row);
            return;
        }

        if (width == 1) {
            target = destination;
            row = (byte*)source;
            *target = ComputeAlphaEdge(row, row, row, row, row, row + 4, row + 4, row + 4);

            target = destination + width * height - width;
            // With width 1, stride is 4 bytes, so row + 4 is the next row; this points at row
            // height-2.
            row = (byte*)(source + width * height - (width << 1));
            *target = ComputeAlphaEdge(row, row, row, row + 4, row + 4, row + 4, row + 4, row + 4);
            return;
        }

        // Remaining case: height 1 and width at least 2, where only the first and last pixels are
        // still unwritten.
        target = destination;
        row = (byte*)source;
        *target = ComputeAlphaEdge(row, row, row + 4, row, row + 4, row, row, row + 4);

        target = destination + width - 1;
        column = (byte*)(source + width - 1);
        *target = ComputeAlphaEdge(column - 4, column, column, column - 4, column, column - 4, column, column);
    }

    /// <summary>
    /// The centre pixel is never read; only byte 3 of each neighbour enters a 3-11-3 weighted
    /// difference, bottom minus top and left minus right.
    /// </summary>
    private static unsafe uint ComputeAlphaEdge(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight) {
        int vertical = -3 * topLeft[3] - 11 * top[3] - 3 * topRight[3] + 3 * bottomLeft[3] + 11 * bottom[3] + 3 * bottomRight[3];
        int horizontal = 3 * topLeft[3] - 3 * topRight[3] + 11 * left[3] - 11 * right[3] + 3 * bottomLeft[3] - 3 * bottomRight[3];
        // Each weighted sum is at most 17*255 = 4335 in size; with top alpha 0, bottom 255 and
        // left equal to right, vertical is -4335 and becomes 4335 here.
        if (vertical < 0) {
            vertical = -vertical;
        }

        if (horizontal < 0) {
            horizontal = -horizontal;
        }

        uint sum = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
        // Clamping keeps the SqrtByteTable index within 0..65535.
        if (sum > 65535u) {
            sum = 65535u;
        }

        // The table byte becomes the top 8 bits; the low 24 bits of the result are zero.
        return (uint)ImageLookupTables.SqrtByteTable[(int)sum] << 24;
    }
}
