internal sealed partial class EdgeFilter2
{
    /// <summary>
    /// Computes, for each of the four byte channels of every pixel, a weighted 3x3 gradient
    /// magnitude and writes one packed pixel per source pixel; both buffers are read and written as
    /// width * height uints.
    /// </summary>
    private static unsafe void ApplySobelEdges(int width, int height, uint* source, uint* destination)
    {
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

        // Scratch pixel whose bytes are filled channel by channel through pixelBytes, so channel i
        // lands in the same memory byte it was read from.
        uint pixel = 0u;
        byte* pixelBytes = (byte*)&pixel;

        for (int y = 0; y < height; y++)
        {
            // Rows outside the image are clamped to the nearest edge row.
            int rowAbove = y > 0 ? y - 1 : 0;
            // With height 1 both neighbours are row 0, so the vertical gradient is always 0.
            int rowBelow = y < height - 1 ? y + 1 : height - 1;

            byte* top = (byte*)(source + rowAbove * width);
            byte* middle = (byte*)(source + y * width);
            byte* bottom = (byte*)(source + rowBelow * width);
            uint* output = destination + y * width;

            for (int x = 0; x < width; x++)
            {
                // Columns outside the image are clamped to the nearest edge column.
                int left = (x > 0 ? x - 1 : 0) << 2;
                int center = x << 2;
                int right = (x < width - 1 ? x + 1 : width - 1) << 2;

                for (int channel = 0; channel < 4; channel++)
                {
                    int topLeft = top[left + channel];
                    int topCenter = top[center + channel];
                    int topRight = top[right + channel];
                    int middleLeft = middle[left + channel];
                    int middleRight = middle[right + channel];
                    int bottomLeft = bottom[left + channel];
                    int bottomCenter = bottom[center + channel];
                    int bottomRight = bottom[right + channel];

                    // Weights sum to 25, so each absolute gradient is at most 25 * 255 = 6375; a
                    // flat area, with all neighbours equal, gives 0.
                    int vertical = 3 * bottomLeft + 19 * bottomCenter + 3 * bottomRight
                        - (3 * topLeft + 19 * topCenter + 3 * topRight);
                    int horizontal = 3 * topLeft + 19 * middleLeft + 3 * bottomLeft
                        - (3 * topRight + 19 * middleRight + 3 * bottomRight);

                    if (vertical < 0)
                    {
                        vertical = -vertical;
                    }
                    if (horizontal < 0)
                    {
                        horizontal = -horizontal;
                    }

                    uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
                    // The cap keeps the summed lookups within 0..65535, the index range passed to
                    // SqrtByteTable.
                    if (magnitude > 65535u)
                    {
                        magnitude = 65535u;
                    }

                    pixelBytes[channel] = ImageLookupTables.SqrtByteTable[(int)magnitude];
                }

                // All four bytes were overwritten above, so nothing carries over from the previous
                // pixel.
                output[x] = pixel;
            }
        }
    }
}
