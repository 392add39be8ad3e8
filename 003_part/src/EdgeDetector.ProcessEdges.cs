/*
 * Computes an edge strength for every pixel of a width-by-height buffer of 32-bit pixels and
 * writes it to a second buffer of the same size. ProcessEdges splits the image into the inner
 * area, border columns, border rows and corners, so that each destination pixel is written exactly
 * once, even for images one or two pixels wide. ProcessPixel reads the fourth byte of the pixel
 * and its eight neighbours through Alpha. It combines them into two gradient pairs and turns each
 * pair into a byte through Magnitude's lookup tables.
 */
using System;

internal sealed unsafe partial class EdgeDetector
{
    unsafe static void ProcessEdges(int width, int height, uint *src, uint *dst)
    {
        if (width < 1)
            throw new InvalidArgumentException();

        if (height < 1)
            throw new InvalidArgumentException();

        if (src == null)
            throw new InvalidArgumentException();

        if (dst == null)
            throw new InvalidArgumentException();

        // inner area
        if (3 <= width && 3 <= height)
        {
            for (int y = 1; y < height - 1; y++)
                for (int x = 1; x < width - 1; x++)
                    ProcessPixel(width, height, src, dst, x, y);
        }

        // left and right columns
        if (3 <= height)
        {
            // With a single column the left and right columns are the same column, so the else
            // branch visits it only once.
            if (2 <= width)
            {
                for (int y = 1; y < height - 1; y++)
                    ProcessPixel(width, height, src, dst, 0, y);

                for (int y = 1; y < height - 1; y++)
                    ProcessPixel(width, height, src, dst, width - 1, y);
            }
            else
            {
                for (int y = 1; y < height - 1; y++)
                    ProcessPixel(width, height, src, dst, 0, y);
            }
        }

        // top and bottom rows
        if (3 <= width)
        {
            // With a single row the top and bottom rows coincide, so the else branch visits that
            // row only once.
            if (2 <= height)
            {
                for (int x = 1; x < width - 1; x++)
                    ProcessPixel(width, height, src, dst, x, 0);

                for (int x = 1; x < width - 1; x++)
                    ProcessPixel(width, height, src, dst, x, height - 1);
            }
            else
            {
                for (int x = 1; x < width - 1; x++)
                    ProcessPixel(width, height, src, dst, x, 0);
            }
        }

        // corners
        if (2 <= width && 2 <= height)
        {
            ProcessPixel(width, height, src, dst, 0, 0);
            ProcessPixel(width, height, src, dst, width - 1, 0);
            ProcessPixel(width, height, src, dst, 0, height - 1);
            ProcessPixel(width, height, src, dst, width - 1, height - 1);
            // Four distinct corners exist only when both sides are at least 2; the cases below
            // handle dimensions of 1.
            return;
        }

        if (width == 1 && height == 1)
        {
            ProcessPixel(width, height, src, dst, 0, 0);
            return;
        }

        if (width == 1)
        {
            ProcessPixel(width, height, src, dst, 0, 0);
            ProcessPixel(width, height, src, dst, 0, height - 1);
            return;
        }

        // Reached only when height is 1 and width is at least 2, so these are the two ends of the
        // single row.
        ProcessPixel(width, height, src, dst, 0, 0);
        ProcessPixel(width, height, src, dst, width - 1, 0);
    }

    unsafe static void ProcessPixel(int width, int height, uint *src, uint *dst, int x, int y)
    {
        // Neighbour coordinates are clamped to the image, so border pixels reuse their own row or
        // column in place of missing neighbours; in a one-pixel-wide image, left, x and right are
        // all 0.
        int left = 0 < x ? x - 1 : 0;
        int right = x < width - 1 ? x + 1 : width - 1;
        int top = 0 < y ? y - 1 : 0;
        int bottom = y < height - 1 ? y + 1 : height - 1;

        int p00 = Alpha(src, width, left, top);
        int p01 = Alpha(src, width, x, top);
        int p02 = Alpha(src, width, right, top);
        int p10 = Alpha(src, width, left, y);
        int p12 = Alpha(src, width, right, y);
        int p20 = Alpha(src, width, left, bottom);
        int p21 = Alpha(src, width, x, bottom);
        int p22 = Alpha(src, width, right, bottom);

        // vertical and horizontal gradients
        int g1 = 3 * (p20 - p00) + 22 * (p21 - p01) + 3 * (p22 - p02);
        // g1 weighs the bottom row minus the top row by 3, 22, 3, and g2 weighs the left column
        // minus the right; a flat area gives 0, while a top row of 0 over a bottom row of 255
        // gives g1 = 28 * 255 = 7140.
        int g2 = 3 * (p00 - p02) + 22 * (p10 - p12) + 3 * (p20 - p22);
        byte straight = Magnitude(g1, g2);

        // diagonal gradients
        int g3 = 22 * (p22 - p00) + 3 * (p12 - p01) + 3 * (p21 - p10);
        // g3 and g4 follow the two diagonals, weighting the far corners by 22.
        int g4 = 22 * (p20 - p02) + 3 * (p10 - p01) + 3 * (p21 - p12);
        byte diagonal = Magnitude(g3, g4);

        uint a = 0;
        // Only the byte at offset 3 of a is set, so the other three bytes of the written pixel are
        // 0.
        byte* dstptr = (byte*)&a;
        *(byte*)((3 + dstptr)) = straight < diagonal ? diagonal : straight;

        *(dst + y * width + x) = a;
    }

    unsafe static int Alpha(uint *src, int width, int x, int y)
    {
        // Pixels are stored row-major with width pixels per row, and the byte at offset 3 of pixel
        // (x, y) is read.
        return *((byte*)(src + y * width + x) + 3);
    }

    static byte Magnitude(int gx, int gy)
    {
        // Gradients are looked up by absolute value, so the sign of the difference does not
        // matter.
        uint sum = ImageLookupTables.SquareTable[Math.Abs(gx)] + ImageLookupTables.SquareTable[Math.Abs(gy)];

        // The summed table entries are clamped to 65535 before being used as the SqrtByteTable
        // index.
        if (65535 < sum)
            sum = 65535;

        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
