/*
 * Computes an edge-strength image from the byte at offset 3 of each 32-bit pixel, using 3x3
 * kernels with weights 1, 3, 1. Pixels are handled in passes: the interior first, then the left
 * and right columns, the top and bottom rows, and finally the corners or the degenerate one-row
 * and one-column shapes. In every pass, neighbours that fall outside the image are replaced by the
 * nearest pixel inside it. Every destination pixel is written exactly once. StoreEdge does the
 * per-pixel arithmetic, and Alpha extracts the channel byte.
 */
using System;

internal sealed partial class SobelEdgeFilter
{
    /// <summary>
    /// Both buffers must hold width*height pixels in row-major order, because pointer offsets are
    /// computed without any bounds checks.
    /// </summary>
    private static unsafe void ApplySobel4(int width, int height, uint* source, uint* destination)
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

        // The interior pass covers columns 1..width-2 and rows 1..height-2, with the three row
        // pointers sliding in step with the target.
        if (width >= 3 && height >= 3)
        {
            uint* target = destination + width + 1;
            uint* row0 = source;
            uint* row1 = row0 + width;
            uint* row2 = row1 + width;
            for (int y = 0; y < height - 2; y++)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    StoreEdge(target, row0, row0 + 1, row0 + 2, row1, row1 + 2, row2, row2 + 1, row2 + 2);
                    target++;
                    row0++;
                    row1++;
                    row2++;
                }

                // After width-2 steps each pointer sits two pixels short of the next row's start,
                // so it is advanced by 2. For example, with width 5, row0 goes from 0 to 3 and
                // then to 5.
                target += 2;
                row0 += 2;
                row1 += 2;
                row2 += 2;
            }
        }

        // Left and right columns for rows 1..height-2. The missing outer column is replaced by the
        // centre column, so for instance topLeft equals top.
        if (height >= 3)
        {
            if (width >= 2)
            {
                uint* target = destination + width;
                uint* row0 = source;
                uint* row1 = row0 + width;
                uint* row2 = row1 + width;
                for (int y = 0; y < height - 2; y++)
                {
                    StoreEdge(target, row0, row0, row0 + 1, row1, row1 + 1, row2, row2, row2 + 1);
                    target += width;
                    row0 += width;
                    row1 += width;
                    row2 += width;
                }

                target = destination + (width * 2) - 1;
                row0 = source + width - 1;
                row1 = row0 + width;
                row2 = row1 + width;
                for (int y = 0; y < height - 2; y++)
                {
                    StoreEdge(target, row0 - 1, row0, row0, row1 - 1, row1, row2 - 1, row2, row2);
                    target += width;
                    row0 += width;
                    row1 += width;
                    row2 += width;
                }
            }
            else
            {
                // With a single column, each row holds one pixel, so the row pointers are one
                // apart and all horizontal neighbours collapse onto the same pixel.
                uint* target = destination + 1;
                uint* row0 = source;
                uint* row1 = row0 + 1;
                uint* row2 = row1 + 1;
                for (int y = 0; y < height - 2; y++)
                {
                    StoreEdge(target, row0, row0, row0, row1, row1, row2, row2, row2);
                    target++;
                    row0++;
                    row1++;
                    row2++;
                }
            }
        }

        // Top and bottom rows for columns 1..width-2. The row above or below that lies outside the
        // image is replaced by the edge row itself.
        if (width >= 3)
        {
            if (height >= 2)
            {
                uint* target = destination + 1;
                uint* row0 = source;
                uint* row1 = row0 + width;
                for (int x = 0; x < width - 2; x++)
                {
                    StoreEdge(target, row0, row0 + 1, row0 + 2, row0, row0 + 2, row1, row1 + 1, row1 + 2);
                    target++;
                    row0++;
                    row1++;
                }

                target = destination + (width * height) - width + 1;
                row0 = source + (width * height) - (width * 2);
                row1 = row0 + width;
                for (int x = 0; x < width - 2; x++)
                {
                    StoreEdge(target, row0, row0 + 1, row0 + 2, row1, row1 + 2, row1, row1 + 1, row1 + 2);
                    target++;
                    row0++;
                    row1++;
                }
            }
            else
            {
                // In a single row, the top and bottom neighbours are the same pixels, so the first
                // gradient always comes out as zero.
                uint* target = destination + 1;
                uint* row0 = source;
                for (int x = 0; x < width - 2; x++)
                {
                    StoreEdge(target, row0, row0 + 1, row0 + 2, row0, row0 + 2, row0, row0 + 1, row0 + 2);
                    target++;
                    row0++;
                }
            }
        }

        // Only the four corners remain here, and each one clamps both its missing row and its
        // missing column.
        if (width >= 2 && height >= 2)
        {
            uint* row0 = source;
            uint* row1 = row0 + width;
            StoreEdge(destination, row0, row0, row0 + 1, row0, row0 + 1, row1, row1, row1 + 1);

            uint* target = destination + width - 1;
            row0 = source + width - 1;
            row1 = row0 + width;
            StoreEdge(target, row0 - 1, row0, row0, row0 - 1, row0, row1 - 1, row1, row1);

            target = destination + (width * height) - width;
            row0 = source + (width * height) - (width * 2);
            row1 = row0 + width;
            StoreEdge(target, row0, row0, row0 + 1, row1, row1 + 1, row1, row1, row1 + 1);

            target = destination + (width * height) - 1;
            row0 = source + (width * height) - width - 1;
            row1 = row0 + width;
            StoreEdge(target, row0 - 1, row0, row0, row1 - 1, row1, row1 - 1, row1, row1);
            return;
        }

        if (width == 1 && height == 1)
        {
            StoreEdge(destination, source, source, source, source, source, source, source, source);
            return;
        }

        // A single column of height 2 or more has only its first and last pixels left to fill.
        if (width == 1)
        {
            uint* row0 = source;
            uint* row1 = row0 + 1;
            StoreEdge(destination, row0, row0, row0, row0, row0, row1, row1, row1);

            uint* target = destination + (width * height) - width;
            row0 = source + (width * height) - (width * 2);
            row1 = row0 + 1;
            StoreEdge(target, row0, row0, row0, row1, row1, row1, row1, row1);
            return;
        }

        // Otherwise height is 1 and width is 2 or more, so only the two end pixels remain.
        StoreEdge(destination, source, source, source + 1, source, source + 1, source, source, source + 1);

        uint* last = source + width - 1;
        StoreEdge(destination + width - 1, last - 1, last, last, last - 1, last, last - 1, last, last);
    }

    private static unsafe void StoreEdge(uint* target, uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
    {
        // The first gradient is the weighted bottom row minus the weighted top row. With top
        // alphas of 0 and bottom alphas of 255, it is 255+765+255=1275, which is also its largest
        // possible magnitude.
        int gradientX = -Alpha(topLeft) - (3 * Alpha(top)) - Alpha(topRight) + Alpha(bottomLeft) + (3 * Alpha(bottom)) + Alpha(bottomRight);
        int gradientY = Alpha(topLeft) - Alpha(topRight) + (3 * Alpha(left)) - (3 * Alpha(right)) + Alpha(bottomLeft) - Alpha(bottomRight);
        gradientX = Math.Abs(gradientX);
        gradientY = Math.Abs(gradientY);

        // The sum of the two lookups is capped at 65535 before it indexes SqrtByteTable.
        uint sum = ImageLookupTables.SquareTable[gradientX] + ImageLookupTables.SquareTable[gradientY];
        if (sum > 65535)
        {
            sum = 65535;
        }

        // Only byte 3 of the result is set; the other three bytes are left at zero.
        uint pixel = 0;
        ((byte*)&pixel)[3] = ImageLookupTables.SqrtByteTable[sum];
        *target = pixel;
    }

    private static unsafe int Alpha(uint* pixel)
    {
        // Reads the byte at memory offset 3 of the pixel, which is independent of how the uint
        // value itself is interpreted.
        return ((byte*)pixel)[3];
    }
}
