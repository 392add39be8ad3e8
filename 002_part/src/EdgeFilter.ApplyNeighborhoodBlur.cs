internal sealed partial class EdgeFilter {
    /// <summary>
    /// Blends the first three bytes of each pixel over a 3x3 neighborhood. `left` and `right` are
    /// pixel offsets from the centre of each of the three rows. Passing 0 for either repeats the
    /// centre pixel in place of a missing neighbour. Each channel sums nine samples, at most 9 ×
    /// 255 = 2295, and maps that sum through ClampTable.
    /// </summary>
    private static unsafe uint BlendPixel(uint* above, uint* row, uint* below, int left, int right) {
        uint pixel = 0u;
        byte* channels = (byte*)(&pixel);
        byte* top = (byte*)above;
        byte* middle = (byte*)row;
        byte* bottom = (byte*)below;
        // Shifting by 2 turns a pixel offset into a byte offset, since each uint pixel is four
        // bytes; -1 becomes -4.
        int leftOffset = left << 2;
        int rightOffset = right << 2;
        for (int channel = 0; channel < 3; channel++) {
            int sum = top[leftOffset + channel] + top[channel] + top[rightOffset + channel]
                + middle[leftOffset + channel] + middle[channel] + middle[rightOffset + channel]
                + bottom[leftOffset + channel] + bottom[channel] + bottom[rightOffset + channel];
            channels[channel] = LookupTables.ClampTable[sum];
        }
        // The fourth byte is always set to 255, so source alpha is discarded.
        channels[3] = 255;
        return pixel;
    }

    /// <summary>
    /// Computes every output pixel from `pixels` only, never from `output`, so results do not feed
    /// into later neighbours. The interior, edges and corners are filled separately, with missing
    /// neighbours replaced by the border row or column itself.
    /// </summary>
    private static unsafe void ApplyNeighborhoodBlur(int width, int height, uint* pixels, uint* target, bool copyBack) {
        int pixelCount = 0;
        NativeBuffer scratch = null;
        uint* output = null;
        // These checks sit outside the try, so their IndexFault reaches the caller unwrapped.
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        if (pixels == null) {
            throw new IndexFault();
        }
        try {
            pixelCount = width * height;
            if (target == null) {
                int byteCount = pixelCount << 2;
                // Rounds the byte count up to a multiple of 4096. For example, 10x10 pixels is 400
                // bytes, pageAligned is 0, and 4096 bytes are allocated, while 32x32 is exactly
                // 4096.
                int pageAligned = byteCount >> 12 << 12;
                scratch = BufferAllocator.Allocate(pageAligned == byteCount ? byteCount : pageAligned + 4096, false);
                if (scratch == null) {
                    throw new EmptyFault();
                }
                output = (uint*)scratch.Address;
            } else {
                output = target;
            }
            // Index of the first pixel of the bottom row.
            int lastRow = (height - 1) * width;
            if (width >= 3 && height >= 3) {
                for (int y = 1; y < height - 1; y++) {
                    uint* row = pixels + y * width;
                    for (int x = 1; x < width - 1; x++) {
                        output[y * width + x] = BlendPixel(row - width + x, row + x, row + width + x, -1, 1);
                    }
                }
            }
            if (height >= 3) {
                if (width >= 2) {
                    for (int y = 1; y < height - 1; y++) {
                        uint* row = pixels + y * width;
                        // Left column: a left offset of 0 counts the centre column twice instead
                        // of reading into the previous row.
                        output[y * width] = BlendPixel(row - width, row, row + width, 0, 1);
                    }
                    for (int y = 1; y < height - 1; y++) {
                        uint* row = pixels + y * width + width - 1;
                        output[y * width + width - 1] = BlendPixel(row - width, row, row + width, -1, 0);
                    }
                } else {
                    for (int y = 1; y < height - 1; y++) {
                        // With width 1, vertically adjacent pixels are one element apart.
                        output[y] = BlendPixel(pixels + y - 1, pixels + y, pixels + y + 1, 0, 0);
                    }
                }
            }
            if (width >= 3) {
                if (height >= 2) {
                    for (int x = 1; x < width - 1; x++) {
                        // Top row: the row itself stands in for the missing row above.
                        output[x] = BlendPixel(pixels + x, pixels + x, pixels + width + x, -1, 1);
                    }
                    uint* last = pixels + lastRow;
                    for (int x = 1; x < width - 1; x++) {
                        output[lastRow + x] = BlendPixel(last - width + x, last + x, last + x, -1, 1);
                    }
                } else {
                    for (int x = 1; x < width - 1; x++) {
                        // Single-row image: all three rows are the same row.
                        output[x] = BlendPixel(pixels + x, pixels + x, pixels + x, -1, 1);
                    }
                }
            }
            if (width >= 2 && height >= 2) {
                // Each corner repeats both its missing row and its missing column.
                output[0] = BlendPixel(pixels, pixels, pixels + width, 0, 1);
                output[width - 1] = BlendPixel(pixels + width - 1, pixels + width - 1, pixels + (width << 1) - 1, -1, 0);
                output[lastRow] = BlendPixel(pixels + lastRow - width, pixels + lastRow, pixels + lastRow, 0, 1);
                output[pixelCount - 1] = BlendPixel(pixels + pixelCount - 1 - width, pixels + pixelCount - 1, pixels + pixelCount - 1, -1, 0);
            } else if (width == 1 && height == 1) {
                output[0] = BlendPixel(pixels, pixels, pixels, 0, 0);
            } else if (width == 1) {
                // Single-column image: only its two ends remain to be filled.
                output[0] = BlendPixel(pixels, pixels, pixels + 1, 0, 0);
                output[pixelCount - 1] = BlendPixel(pixels + pixelCount - 2, pixels + pixelCount - 1, pixels + pixelCount - 1, 0, 0);
            } else {
                output[0] = BlendPixel(pixels, pixels, pixels, 0, 1);
                output[width - 1] = BlendPixel(pixels + width - 1, pixels + width - 1, pixels + width - 1, -1, 0);
            }
            // Scratch results are always copied back, since the scratch buffer is freed just
            // after.
            if (copyBack || scratch != null) {
                for (int index = 0; index < pixelCount; index++) {
                    pixels[index] = output[index];
                }
            }
            if (scratch != null) {
                scratch.Dispose();
                scratch = null;
            }
        } catch (System.Exception error) {
            if (scratch != null) {
                scratch.Dispose();
                scratch = null;
            }
            // Any failure inside the try, including EmptyFault, is rethrown as a FormatFault that
            // wraps it.
            throw new FormatFault((object)error);
        }
    }
}
