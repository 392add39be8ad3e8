internal sealed partial class SobelFilter {
    private static unsafe void ApplySobelLookup(int width, int height, uint* source, uint* destination) {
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
        // Interior pixels exist only when both dimensions are at least 3; a 2x2 image has only
        // corners.
        if (width >= 3 && height >= 3) {
            for (int y = 1; y < height - 1; y++) {
                for (int x = 1; x < width - 1; x++) {
                    destination[y * width + x] = ComputeLookupPixel(width, height, source, x, y);
                }
            }
        }
        if (height >= 3) {
            for (int y = 1; y < height - 1; y++) {
                destination[y * width] = ComputeLookupPixel(width, height, source, 0, y);
            }
            if (width >= 2) {
                for (int y = 1; y < height - 1; y++) {
                    destination[y * width + width - 1] = ComputeLookupPixel(width, height, source, width - 1, y);
                }
            }
        }
        if (width >= 3) {
            for (int x = 1; x < width - 1; x++) {
                destination[x] = ComputeLookupPixel(width, height, source, x, 0);
            }
            if (height >= 2) {
                for (int x = 1; x < width - 1; x++) {
                    destination[(height - 1) * width + x] = ComputeLookupPixel(width, height, source, x, height - 1);
                }
            }
        }
        // From here each branch returns, so exactly one of the corner cases runs.
        if (width >= 2 && height >= 2) {
            destination[0] = ComputeLookupPixel(width, height, source, 0, 0);
            destination[width - 1] = ComputeLookupPixel(width, height, source, width - 1, 0);
            destination[(height - 1) * width] = ComputeLookupPixel(width, height, source, 0, height - 1);
            destination[(height - 1) * width + width - 1] = ComputeLookupPixel(width, height, source, width - 1, height - 1);
            return;
        }
        if (width == 1 && height == 1) {
            destination[0] = ComputeLookupPixel(width, height, source, 0, 0);
            return;
        }
        if (width == 1) {
            destination[0] = ComputeLookupPixel(width, height, source, 0, 0);
            destination[height - 1] = ComputeLookupPixel(width, height, source, 0, height - 1);
            return;
        }
        destination[0] = ComputeLookupPixel(width, height, source, 0, 0);
        destination[width - 1] = ComputeLookupPixel(width, height, source, width - 1, 0);
    }

    /// <summary>
    /// Out-of-range neighbours are clamped to the edge. For x=0, left is 0, so the left column
    /// reads the pixel itself. The centre pixel is never read.
    /// </summary>
    private static unsafe uint ComputeLookupPixel(int width, int height, uint* source, int x, int y) {
        int left = x > 0 ? x - 1 : 0;
        int right = x < width - 1 ? x + 1 : x;
        int top = y > 0 ? y - 1 : 0;
        int bottom = y < height - 1 ? y + 1 : y;
        byte* topLeft = (byte*)(source + top * width + left);
        byte* topCenter = (byte*)(source + top * width + x);
        byte* topRight = (byte*)(source + top * width + right);
        byte* middleLeft = (byte*)(source + y * width + left);
        byte* middleRight = (byte*)(source + y * width + right);
        byte* bottomLeft = (byte*)(source + bottom * width + left);
        byte* bottomCenter = (byte*)(source + bottom * width + x);
        byte* bottomRight = (byte*)(source + bottom * width + right);
        uint result = 0u;
        // Writing through a byte pointer keeps each output channel at the same byte offset as its
        // source channel.
        byte* channels = (byte*)(&result);
        for (int channel = 0; channel < 4; channel++) {
            // Weights 3, 7 and 3 give at most 13*255 = 3315 per direction, so SquareTable is
            // indexed from 0 to 3315.
            int vertical = -(topLeft[channel] * 3) - topCenter[channel] * 7 - topRight[channel] * 3
                + bottomLeft[channel] * 3 + bottomCenter[channel] * 7 + bottomRight[channel] * 3;
            int horizontal = topLeft[channel] * 3 - topRight[channel] * 3
                + middleLeft[channel] * 7 - middleRight[channel] * 7
                + bottomLeft[channel] * 3 - bottomRight[channel] * 3;
            if (vertical < 0) {
                vertical = -vertical;
            }
            if (horizontal < 0) {
                horizontal = -horizontal;
            }
            uint magnitude = (uint)(ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal]);
            // Keeps the SqrtByteTable index within 65535. For example, vertical 300 gives 90000 if
            // SquareTable squares, and that is clamped.
            if (magnitude > 65535u) {
                magnitude = 65535u;
            }
            channels[channel] = ImageLookupTables.SqrtByteTable[(int)magnitude];
        }
        return result;
    }
}
