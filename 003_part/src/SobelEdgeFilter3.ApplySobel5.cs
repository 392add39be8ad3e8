internal sealed unsafe partial class SobelEdgeFilter3
{
    private static unsafe void ApplySobel5(int width, int height, uint* source, uint* destination)
    {
        // Each of the four checks throws the same exception type, so callers cannot tell from it
        // which argument failed.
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

        // Interior pixels, which have a real neighbour on all eight sides; the border passes below
        // reuse the same kernel by repeating the nearest edge row or column in place of neighbours
        // that fall outside the image.
        if (width >= 3 && height >= 3)
        {
            for (int y = 1; y < height - 1; ++y)
            {
                uint* top = source + (y - 1) * width;
                uint* middle = top + width;
                uint* bottom = middle + width;
                uint* target = destination + y * width;
                for (int x = 1; x < width - 1; ++x)
                {
                    target[x] = ComputeSobel5Pixel(top, middle, bottom, x - 1, x, x + 1);
                }
            }
        }

        if (height >= 3)
        {
            // For the left column the column triple is (0, 0, 1), so column 0 stands in for the
            // missing column -1; the right column likewise repeats width - 1.
            if (width >= 2)
            {
                for (int y = 1; y < height - 1; ++y)
                {
                    uint* top = source + (y - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[y * width] = ComputeSobel5Pixel(top, middle, bottom, 0, 0, 1);
                }
                for (int y = 1; y < height - 1; ++y)
                {
                    uint* top = source + (y - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[y * width + width - 1] = ComputeSobel5Pixel(top, middle, bottom, width - 2, width - 1, width - 1);
                }
            }
            else
            {
                // With width 1 the row stride is one element, so source + y - 1, source + y and
                // source + y + 1 are the rows above, at and below the pixel.
                for (int y = 1; y < height - 1; ++y)
                {
                    destination[y] = ComputeSobel5Pixel(source + y - 1, source + y, source + y + 1, 0, 0, 0);
                }
            }
        }

        // Top and bottom rows without their corners: the top row passes source twice as its upper
        // and middle rows, and the bottom row passes lastRow twice.
        if (width >= 3)
        {
            if (height >= 2)
            {
                for (int x = 1; x < width - 1; ++x)
                {
                    destination[x] = ComputeSobel5Pixel(source, source, source + width, x - 1, x, x + 1);
                }
                uint* lastRow = source + (height - 1) * width;
                uint* lastTarget = destination + (height - 1) * width;
                for (int x = 1; x < width - 1; ++x)
                {
                    lastTarget[x] = ComputeSobel5Pixel(lastRow - width, lastRow, lastRow, x - 1, x, x + 1);
                }
            }
            else
            {
                for (int x = 1; x < width - 1; ++x)
                {
                    destination[x] = ComputeSobel5Pixel(source, source, source, x - 1, x, x + 1);
                }
            }
        }

        // The four corners repeat both the edge row and the edge column; returning here skips the
        // degenerate cases below, which only apply when width or height is 1.
        if (width >= 2 && height >= 2)
        {
            destination[0] = ComputeSobel5Pixel(source, source, source + width, 0, 0, 1);
            destination[width - 1] = ComputeSobel5Pixel(source, source, source + width, width - 2, width - 1, width - 1);
            uint* lastRow = source + (height - 1) * width;
            destination[(height - 1) * width] = ComputeSobel5Pixel(lastRow - width, lastRow, lastRow, 0, 0, 1);
            destination[height * width - 1] = ComputeSobel5Pixel(lastRow - width, lastRow, lastRow, width - 2, width - 1, width - 1);
            return;
        }

        if (width == 1 && height == 1)
        {
            // A lone pixel is its own neighbour on every side, so all four weighted sums come out
            // as zero.
            destination[0] = ComputeSobel5Pixel(source, source, source, 0, 0, 0);
            return;
        }

        if (width == 1)
        {
            // One column of at least two rows: only the first and last pixels remain, since the
            // column loop above ran only when height is 3 or more.
            destination[0] = ComputeSobel5Pixel(source, source, source + 1, 0, 0, 0);
            destination[height - 1] = ComputeSobel5Pixel(source + height - 2, source + height - 1, source + height - 1, 0, 0, 0);
            return;
        }

        // Only a single row of width 2 or more reaches this point, and just its two end pixels are
        // still unwritten.
        destination[0] = ComputeSobel5Pixel(source, source, source, 0, 0, 1);
        destination[width - 1] = ComputeSobel5Pixel(source, source, source, width - 2, width - 1, width - 1);
    }

    private static unsafe uint ComputeSobel5Pixel(uint* top, uint* middle, uint* bottom, int left, int centre, int right)
    {
        // The centre pixel itself is never read; only its eight neighbours enter the sums.
        int topLeft = ReadSobel5Channel(top, left);
        int topMiddle = ReadSobel5Channel(top, centre);
        int topRight = ReadSobel5Channel(top, right);
        int middleLeft = ReadSobel5Channel(middle, left);
        int middleRight = ReadSobel5Channel(middle, right);
        int bottomLeft = ReadSobel5Channel(bottom, left);
        int bottomMiddle = ReadSobel5Channel(bottom, centre);
        int bottomRight = ReadSobel5Channel(bottom, right);

        // Weights 3, 10, 3 compare the bottom row against the top; horizontal compares the left
        // column against the right, so a middle-left value of 100 with all other neighbours at 0
        // gives horizontal = 1000 and vertical = 0.
        int vertical = -3 * topLeft - 10 * topMiddle - 3 * topRight + 3 * bottomLeft + 10 * bottomMiddle + 3 * bottomRight;
        int horizontal = 3 * topLeft - 3 * topRight + 10 * middleLeft - 10 * middleRight + 3 * bottomLeft - 3 * bottomRight;
        byte straightEdge = Sobel5Magnitude(vertical, horizontal);

        // The two diagonal sums apply the same weights rotated by 45 degrees, so an edge at any of
        // these angles can produce the stronger response.
        int diagonal = -10 * topLeft - 3 * topMiddle - 3 * middleLeft + 3 * middleRight + 3 * bottomMiddle + 10 * bottomRight;
        int antiDiagonal = -3 * topMiddle - 10 * topRight + 3 * middleLeft - 3 * middleRight + 10 * bottomLeft + 3 * bottomMiddle;
        byte diagonalEdge = Sobel5Magnitude(diagonal, antiDiagonal);

        uint result = 0U;
        byte* resultBytes = (byte*)&result;
        // Only the fourth byte in memory order is written, holding the larger of the two
        // magnitudes; the other three bytes of the returned value stay zero.
        resultBytes[3] = straightEdge < diagonalEdge ? diagonalEdge : straightEdge;
        return result;
    }

    private static unsafe int ReadSobel5Channel(uint* row, int column)
    {
        // Reads the fourth byte in memory order of the element at column, the same byte position
        // that ComputeSobel5Pixel writes.
        return ((byte*)(row + column))[3];
    }

    private static byte Sobel5Magnitude(int first, int second)
    {
        if (first < 0)
        {
            first = -first;
        }
        if (second < 0)
        {
            second = -second;
        }
        // Both sums are made non-negative first because they index SquareTable directly; with
        // channel values up to 255 each absolute sum is at most 16 * 255 = 4080.
        uint sum = (uint)ImageLookupTables.SquareTable[first] + (uint)ImageLookupTables.SquareTable[second];
        // The clamp keeps the index into SqrtByteTable at 65535 or below, whatever the two
        // looked-up values add up to.
        if (sum >= 65535U)
        {
            sum = 65535U;
        }
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
