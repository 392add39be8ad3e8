/*
 * Computes an edge strength from the alpha channel of a 32-bit image and writes it into the
 * destination's alpha byte, with the other three bytes set to zero. DetectAlphaEdges checks its
 * arguments, then visits the interior, the border rows and columns, and the corners, so that each
 * pixel is written once even when width or height is 1 or 2. FilterPixel reads a 3x3 alpha
 * neighborhood and keeps the larger of a straight and a diagonal gradient magnitude.
 */
using System;

internal sealed unsafe partial class SobelEdgeFilter3
{
    private static unsafe void DetectAlphaEdges(int width, int height, uint* source, uint* destination)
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
        // The interior needs at least one neighbor on every side, so it exists only when both
        // dimensions are at least 3.
        if (width >= 3 && height >= 3)
        {
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    FilterPixel(width, height, source, destination, x, y);
                }
            }
        }
        if (height >= 3)
        {
            if (width >= 2)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    FilterPixel(width, height, source, destination, 0, y);
                }
                for (int y = 1; y < height - 1; y++)
                {
                    FilterPixel(width, height, source, destination, width - 1, y);
                }
            }
            else
            {
                // A single-column image has one border column, so it is filtered only once.
                for (int y = 1; y < height - 1; y++)
                {
                    FilterPixel(width, height, source, destination, 0, y);
                }
            }
        }
        if (width >= 3)
        {
            for (int x = 1; x < width - 1; x++)
            {
                FilterPixel(width, height, source, destination, x, 0);
            }
            if (height >= 2)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    FilterPixel(width, height, source, destination, x, height - 1);
                }
            }
        }
        // The corners are guarded separately: with width 1, (0,0) and (width-1,0) are the same
        // pixel.
        FilterPixel(width, height, source, destination, 0, 0);
        if (width >= 2)
        {
            FilterPixel(width, height, source, destination, width - 1, 0);
        }
        if (height >= 2)
        {
            FilterPixel(width, height, source, destination, 0, height - 1);
        }
        if (width >= 2 && height >= 2)
        {
            FilterPixel(width, height, source, destination, width - 1, height - 1);
        }
    }

    private static unsafe void FilterPixel(int width, int height, uint* source, uint* destination, int x, int y)
    {
        // Neighbor coordinates are clamped to the image, so at a border the missing row or column
        // repeats the edge one. For example, with width 1, left and right are both 0, and
        // horizontal is always 0.
        int left = Math.Max(x - 1, 0);
        int right = Math.Min(x + 1, width - 1);
        int top = Math.Max(y - 1, 0);
        int bottom = Math.Min(y + 1, height - 1);

        int topLeft = Alpha(source, width, left, top);
        int topCenter = Alpha(source, width, x, top);
        int topRight = Alpha(source, width, right, top);
        int middleLeft = Alpha(source, width, left, y);
        int middleRight = Alpha(source, width, right, y);
        int bottomLeft = Alpha(source, width, left, bottom);
        int bottomCenter = Alpha(source, width, x, bottom);
        int bottomRight = Alpha(source, width, right, bottom);

        // The weights are 3-7-3, so a uniform alpha gives 0, and each sum's magnitude is at most
        // 13 × 255 = 3315.
        int vertical = -(topLeft * 3) - topCenter * 7 - topRight * 3 + bottomLeft * 3 + bottomCenter * 7 + bottomRight * 3;
        int horizontal = topLeft * 3 - topRight * 3 + middleLeft * 7 - middleRight * 7 + bottomLeft * 3 - bottomRight * 3;
        byte straightMagnitude = GradientMagnitude9(vertical, horizontal);

        // These kernels are rotated 45 degrees and use the same weights, so they have the same
        // 3315 bound.
        int diagonal = -(topLeft * 7) - topCenter * 3 - middleLeft * 3 + middleRight * 3 + bottomCenter * 3 + bottomRight * 7;
        int antiDiagonal = -(topCenter * 3) - topRight * 7 + middleLeft * 3 - middleRight * 3 + bottomLeft * 7 + bottomCenter * 3;
        byte diagonalMagnitude = GradientMagnitude9(diagonal, antiDiagonal);

        // Only the fourth byte in memory is set, and the rest of the pixel stays zero.
        uint pixel = 0U;
        ((byte*)&pixel)[3] = Math.Max(straightMagnitude, diagonalMagnitude);
        destination[y * width + x] = pixel;
    }

    private static unsafe int Alpha(uint* source, int width, int x, int y)
    {
        // This reads the fourth byte of the packed pixel, the same byte FilterPixel writes.
        return ((byte*)(source + y * width + x))[3];
    }

    private static byte GradientMagnitude9(int first, int second)
    {
        uint sum = ImageLookupTables.SquareTable[Math.Abs(first)] + ImageLookupTables.SquareTable[Math.Abs(second)];
        // The sum of the two squares is capped at 65535, so the square-root table index always
        // stays within 0..65535.
        if (sum > 65535U)
        {
            sum = 65535U;
        }
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
