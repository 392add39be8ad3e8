internal sealed partial class SobelEdgeFilter3
{
    private static unsafe void ApplyEdgeFilter2(int width, int height, uint* source, uint* destination)
    {
        // Each check throws before any pointer is read; both buffers must hold at least
        // width*height pixels, stored row after row with no padding.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (destination == null)
        {
            throw new InvalidArgumentException();
        }

        for (int y = 0; y < height; y++)
        {
            // Rows outside the image repeat the nearest edge row.
            int top = y > 0 ? y - 1 : 0;
            int bottom = y < height - 1 ? y + 1 : height - 1;
            // Rows are addressed as bytes so that a single channel byte of each 32-bit pixel can
            // be read directly.
            byte* topRow = (byte*)(source + top * width);
            byte* middleRow = (byte*)(source + y * width);
            byte* bottomRow = (byte*)(source + bottom * width);
            uint* output = destination + y * width;

            for (int x = 0; x < width; x++)
            {
                // Columns outside the image repeat the nearest edge column.
                int left = ((x > 0 ? x - 1 : 0) << 2) + 3;
                int center = (x << 2) + 3;
                int right = ((x < width - 1 ? x + 1 : width - 1) << 2) + 3;

                // Byte 3 of each pixel is the only channel sampled, and the center pixel is never
                // read because both kernels give it zero weight.
                int topLeft = topRow[left];
                int topMiddle = topRow[center];
                int topRight = topRow[right];
                int middleLeft = middleRow[left];
                int middleRight = middleRow[right];
                int bottomLeft = bottomRow[left];
                int bottomMiddle = bottomRow[center];
                int bottomRight = bottomRow[right];

                // With weights 3, 6, 3, each gradient falls between -3060 and 3060; for example, a
                // top row of 255 and a bottom row of 0 give gradientY = -3060 and gradientX = 0.
                int gradientY = -(3 * topLeft + 6 * topMiddle + 3 * topRight)
                              + (3 * bottomLeft + 6 * bottomMiddle + 3 * bottomRight);
                int gradientX = 3 * topLeft - 3 * topRight
                              + 6 * middleLeft - 6 * middleRight
                              + 3 * bottomLeft - 3 * bottomRight;

                // Taking absolute values keeps both table indexes within 0..3060.
                if (gradientY < 0)
                {
                    gradientY = -gradientY;
                }
                if (gradientX < 0)
                {
                    gradientX = -gradientX;
                }

                uint magnitude = ImageLookupTables.SquareTable[gradientY] + ImageLookupTables.SquareTable[gradientX];
                // The clamp keeps the sum a valid index into SqrtByteTable, whose index here stays
                // within 0..65535.
                if (magnitude > 65535u)
                {
                    magnitude = 65535u;
                }

                // The result fills bits 24 to 31, the byte read at offset 3 on little-endian
                // hardware, and the other three bytes are written as zero.
                output[x] = (uint)ImageLookupTables.SqrtByteTable[(int)magnitude] << 24;
            }
        }
    }
}
