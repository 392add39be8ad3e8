/*
 * Builds an edge-strength image from byte 3 of each 32-bit source pixel. ApplyEdgeFilter2 checks
 * its arguments, then visits every pixel once: the interior first, then the border columns and
 * rows, then the corners, each through WriteEdge. ComputeEdge reads the eight neighbours through
 * AlphaAt, which clamps coordinates to the image. It combines them into four weighted gradients
 * and keeps the larger of two table-based magnitudes. Each output pixel has only byte 3 set.
 */
using System;

internal sealed unsafe partial class SobelEdgeFilter2
{
    private static unsafe void ApplyEdgeFilter2(int width, int height, uint* source, uint* destination)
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
        // Interior pixels, whose neighbours all lie inside the image, exist only when both sides
        // are at least 3.
        if (width >= 3 && height >= 3)
        {
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    WriteEdge(source, destination, width, height, x, y);
                }
            }
        }
        // Left and right columns without the corners. The width >= 2 guard keeps a one-pixel-wide
        // image from writing its single column twice.
        if (height >= 3)
        {
            for (int y = 1; y < height - 1; y++)
            {
                WriteEdge(source, destination, width, height, 0, y);
            }
            if (width >= 2)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    WriteEdge(source, destination, width, height, width - 1, y);
                }
            }
        }
        // Top and bottom rows without the corners, guarded the same way by height.
        if (width >= 3)
        {
            for (int x = 1; x < width - 1; x++)
            {
                WriteEdge(source, destination, width, height, x, 0);
            }
            if (height >= 2)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    WriteEdge(source, destination, width, height, x, height - 1);
                }
            }
        }
        // Corners come last. For a 1x1 image only (0,0) is written, and a 1xN image gets two
        // distinct corners.
        WriteEdge(source, destination, width, height, 0, 0);
        if (width >= 2)
        {
            WriteEdge(source, destination, width, height, width - 1, 0);
        }
        if (height >= 2)
        {
            WriteEdge(source, destination, width, height, 0, height - 1);
        }
        if (width >= 2 && height >= 2)
        {
            WriteEdge(source, destination, width, height, width - 1, height - 1);
        }
    }

    private static unsafe void WriteEdge(uint* source, uint* destination, int width, int height, int x, int y)
    {
        // Starting from zero clears the other three bytes, so the result is carried only in byte
        // 3.
        uint pixel = 0u;
        ((byte*)&pixel)[3] = ComputeEdge(source, width, height, x, y);
        destination[y * width + x] = pixel;
    }

    private static unsafe byte ComputeEdge(uint* source, int width, int height, int x, int y)
    {
        int topLeft = AlphaAt(source, width, height, x - 1, y - 1);
        int top = AlphaAt(source, width, height, x, y - 1);
        int topRight = AlphaAt(source, width, height, x + 1, y - 1);
        int left = AlphaAt(source, width, height, x - 1, y);
        int right = AlphaAt(source, width, height, x + 1, y);
        int bottomLeft = AlphaAt(source, width, height, x - 1, y + 1);
        int bottom = AlphaAt(source, width, height, x, y + 1);
        int bottomRight = AlphaAt(source, width, height, x + 1, y + 1);

        // A flat neighbourhood (all eight values equal) makes all four gradients 0. If the bottom
        // row is 255 and the top row is 0, vertical = 3*510 + 17*255 = 5865.
        int vertical = 3 * (bottomLeft + bottomRight - topLeft - topRight) + 17 * (bottom - top);
        int horizontal = 3 * (topLeft + bottomLeft - topRight - bottomRight) + 17 * (left - right);
        int diagonalDown = 17 * (bottomRight - topLeft) + 3 * (right + bottom - top - left);
        int diagonalUp = 17 * (bottomLeft - topRight) + 3 * (left + bottom - top - right);

        byte straight = Magnitude(vertical, horizontal);
        byte diagonal = Magnitude(diagonalDown, diagonalUp);
        // The stronger of the axis-aligned and diagonal responses wins.
        return straight < diagonal ? diagonal : straight;
    }

    private static byte Magnitude(int gradientA, int gradientB)
    {
        // Math.Abs makes the square-table index non-negative. Clamping the sum to 65535 bounds the
        // index into SqrtByteTable.
        uint sum = ImageLookupTables.SquareTable[Math.Abs(gradientA)] + ImageLookupTables.SquareTable[Math.Abs(gradientB)];
        if (sum > 65535u)
        {
            sum = 65535u;
        }
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }

    private static unsafe int AlphaAt(uint* source, int width, int height, int x, int y)
    {
        // Clamping repeats the edge pixel for out-of-range neighbours; for example, x = -1 reads
        // column 0.
        if (x < 0)
        {
            x = 0;
        }
        else if (x >= width)
        {
            x = width - 1;
        }
        if (y < 0)
        {
            y = 0;
        }
        else if (y >= height)
        {
            y = height - 1;
        }
        return ((byte*)(source + y * width + x))[3];
    }
}
