internal sealed unsafe partial class SobelFilter
{
    /// <summary>
    /// Writes one uint per pixel to destination, using the 4-byte pixels of source. Interior, side
    /// columns, top and bottom rows, and corners are handled separately, and the size guards make
    /// sure each pixel is written exactly once. For example, with width 1 and height 3, only the
    /// left column and the two left corners run.
    /// </summary>
    private static unsafe void ApplySobel7(int width, int height, uint* source, uint* destination)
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
        // Source is read byte by byte so that each of the four channels of a pixel can be
        // addressed on its own.
        byte* pixels = (byte*)source;

        // Interior pixels
        if (width >= 3 && height >= 3)
        {
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    // The long cast keeps y * width from overflowing int on large images.
                    destination[(long)y * width + x] = Sobel7EdgeAt(pixels, width, height, x, y);
                }
            }
        }

        // Left and right columns without the corners
        if (height >= 3)
        {
            for (int y = 1; y < height - 1; y++)
            {
                destination[(long)y * width] = Sobel7EdgeAt(pixels, width, height, 0, y);
            }
            // When the width is 1, the right column is the same as the left column, which has
            // already been written.
            if (width >= 2)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    destination[(long)y * width + width - 1] = Sobel7EdgeAt(pixels, width, height, width - 1, y);
                }
            }
        }

        // Top and bottom rows without the corners
        if (width >= 3)
        {
            for (int x = 1; x < width - 1; x++)
            {
                destination[x] = Sobel7EdgeAt(pixels, width, height, x, 0);
            }
            if (height >= 2)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    destination[(long)(height - 1) * width + x] = Sobel7EdgeAt(pixels, width, height, x, height - 1);
                }
            }
        }

        // Corners
        destination[0] = Sobel7EdgeAt(pixels, width, height, 0, 0);
        if (width >= 2)
        {
            destination[width - 1] = Sobel7EdgeAt(pixels, width, height, width - 1, 0);
        }
        if (height >= 2)
        {
            destination[(long)(height - 1) * width] = Sobel7EdgeAt(pixels, width, height, 0, height - 1);
        }
        if (width >= 2 && height >= 2)
        {
            destination[(long)height * width - 1] = Sobel7EdgeAt(pixels, width, height, width - 1, height - 1);
        }
    }

    private static unsafe byte* Sobel7Address(byte* source, int width, int x, int y)
    {
        // Shifting left by 2 multiplies the pixel index by the 4 bytes per pixel. For example,
        // width 10, x 3 and y 2 give (2*10+3)<<2 = 92.
        return source + (((long)y * width + x) << 2);
    }

    // Neighbours outside the image are replaced by the nearest edge pixel.
    private static unsafe uint Sobel7EdgeAt(byte* source, int width, int height, int x, int y)
    {
        // Clamping makes an outside neighbour reuse the edge pixel. At x 0, left is 0, so the
        // pixel stands in for its own left neighbour. At width 1, left and right are both 0.
        int left = x > 0 ? x - 1 : 0;
        int right = x < width - 1 ? x + 1 : width - 1;
        int top = y > 0 ? y - 1 : 0;
        int bottom = y < height - 1 ? y + 1 : height - 1;
        // The centre pixel is not passed, because none of the weights below use it.
        return Sobel7Combine(
            Sobel7Address(source, width, left, top),
            Sobel7Address(source, width, x, top),
            Sobel7Address(source, width, right, top),
            Sobel7Address(source, width, left, y),
            Sobel7Address(source, width, right, y),
            Sobel7Address(source, width, left, bottom),
            Sobel7Address(source, width, x, bottom),
            Sobel7Address(source, width, right, bottom));
    }

    private static unsafe uint Sobel7Combine(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight)
    {
        uint result = 0u;
        // Writing through channels fills result byte by byte, so the output channels keep the same
        // byte order as the source.
        byte* channels = (byte*)(&result);
        for (int c = 0; c < 4; c++)
        {
            // Each weight group sums to 14, so with channels from 0 to 255 every gradient stays
            // within -3570 to 3570.
            int vertical = -3 * topLeft[c] - 8 * top[c] - 3 * topRight[c] + 3 * bottomLeft[c] + 8 * bottom[c] + 3 * bottomRight[c];
            int horizontal = 3 * topLeft[c] - 3 * topRight[c] + 8 * left[c] - 8 * right[c] + 3 * bottomLeft[c] - 3 * bottomRight[c];
            byte straight = Sobel7Magnitude(vertical, horizontal);

            // These two kernels are the straight ones turned by 45 degrees, so they respond to
            // diagonal edges.
            int diagonalDown = -8 * topLeft[c] - 3 * top[c] - 3 * left[c] + 3 * right[c] + 3 * bottom[c] + 8 * bottomRight[c];
            int diagonalUp = -3 * top[c] - 8 * topRight[c] + 3 * left[c] - 3 * right[c] + 8 * bottomLeft[c] + 3 * bottom[c];
            byte diagonal = Sobel7Magnitude(diagonalDown, diagonalUp);

            // Each channel keeps the larger of the straight and diagonal responses.
            channels[c] = diagonal > straight ? diagonal : straight;
        }
        return result;
    }

    private static byte Sobel7Magnitude(int first, int second)
    {
        // The table lookups need non-negative indexes. Because the inputs are bounded by 3570,
        // negating them cannot overflow.
        if (first < 0)
        {
            first = -first;
        }
        if (second < 0)
        {
            second = -second;
        }
        uint sum = ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second];
        // Capping at 65535 keeps the SqrtByteTable index within 0 to 65535, even for the largest
        // inputs: SquareTable entries at 3570 could reach 3570² = 12744900.
        if (sum > 65535u)
        {
            sum = 65535u;
        }
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
