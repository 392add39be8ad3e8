/*
 * Computes an edge-strength image from the alpha channel of a width-by-height buffer of 32-bit
 * pixels, using a 3x3 kernel weighted 3, 16, 3 for the vertical and horizontal gradients.
 * ApplySobel checks its arguments, then covers the interior, the side columns, the top and bottom
 * rows and the corners. For each output pixel it passes eight neighbour pointers to
 * WriteEdgePixel. Neighbours outside the image are replaced by the nearest edge pixel, so images
 * one pixel wide or high are handled too. WriteEdgePixel combines both gradients through
 * ImageLookupTables and stores the result in the alpha byte of dst.
 */
using System;

internal sealed partial class SobelEdgeFilter2
{
    private static unsafe void ApplySobel(int width, int height, uint* src, uint* dst)
    {
        // Every dimension and pointer is checked before any write, so a rejected call throws
        // InvalidArgumentException with dst untouched.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (src == null)
        {
            throw new InvalidArgumentException();
        }
        if (dst == null)
        {
            throw new InvalidArgumentException();
        }

        // Interior pixels.
        if (width >= 3 && height >= 3)
        {
            // Reads come only from src and writes go only to dst, so the result depends on dst not
            // overlapping src.
            for (int y = 0; y < height - 2; y++)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    // The top-left neighbour is at y*width+x and the output centre is one row and
                    // one column further; for a 3x3 image the only pass has y=0, x=0 and writes
                    // dst[4].
                    uint* above = src + y * width + x;
                    uint* middle = above + width;
                    uint* below = middle + width;
                    WriteEdgePixel(above, above + 1, above + 2, middle, middle + 2, below, below + 1, below + 2, dst + (y + 1) * width + x + 1);
                }
            }
        }

        // Left and right columns, without corners.
        if (height >= 3)
        {
            if (width >= 2)
            {
                for (int y = 0; y < height - 2; y++)
                {
                    uint* above = src + y * width;
                    uint* middle = above + width;
                    uint* below = middle + width;
                    // In the left column the missing x-1 neighbours reuse column 0, so topLeft and
                    // top point at the same pixel, as do bottomLeft and bottom.
                    WriteEdgePixel(above, above, above + 1, middle, middle + 1, below, below, below + 1, dst + (y + 1) * width);
                }
                for (int y = 0; y < height - 2; y++)
                {
                    uint* above = src + y * width + width - 1;
                    uint* middle = above + width;
                    uint* below = middle + width;
                    WriteEdgePixel(above - 1, above, above, middle - 1, middle, below - 1, below, below, dst + (y + 1) * width + width - 1);
                }
            }
            else
            {
                // With width 1 the row stride is 1, and every left or right neighbour is the pixel
                // itself, so the horizontal gradient is zero.
                for (int y = 0; y < height - 2; y++)
                {
                    uint* above = src + y;
                    uint* middle = above + 1;
                    uint* below = middle + 1;
                    WriteEdgePixel(above, above, above, middle, middle, below, below, below, dst + y + 1);
                }
            }
        }

        // Top and bottom rows, without corners.
        if (width >= 3)
        {
            if (height >= 2)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    uint* row = src + x;
                    uint* next = row + width;
                    // In the top row the missing row above is replaced by row 0 itself.
                    WriteEdgePixel(row, row + 1, row + 2, row, row + 2, next, next + 1, next + 2, dst + 1 + x);
                }
                for (int x = 0; x < width - 2; x++)
                {
                    uint* previous = src + (height - 2) * width + x;
                    uint* row = previous + width;
                    WriteEdgePixel(previous, previous + 1, previous + 2, row, row + 2, row, row + 1, row + 2, dst + (height - 1) * width + 1 + x);
                }
            }
            else
            {
                // With height 1 both missing rows reuse the only row, so the vertical gradient is
                // zero.
                for (int x = 0; x < width - 2; x++)
                {
                    uint* row = src + x;
                    WriteEdgePixel(row, row + 1, row + 2, row, row + 2, row, row + 1, row + 2, dst + 1 + x);
                }
            }
        }

        // Corners.
        if (width >= 2 && height >= 2)
        {
            // Each corner clamps both its row and its column neighbours; the return below skips
            // the cases after it, which apply only when width or height is 1.
            uint* topRow = src;
            uint* secondRow = src + width;
            WriteEdgePixel(topRow, topRow, topRow + 1, topRow, topRow + 1, secondRow, secondRow, secondRow + 1, dst);

            uint* topLast = src + width - 1;
            uint* secondLast = topLast + width;
            WriteEdgePixel(topLast - 1, topLast, topLast, topLast - 1, topLast, secondLast - 1, secondLast, secondLast, dst + width - 1);

            uint* aboveBottom = src + (height - 2) * width;
            uint* bottomRow = aboveBottom + width;
            WriteEdgePixel(aboveBottom, aboveBottom, aboveBottom + 1, bottomRow, bottomRow + 1, bottomRow, bottomRow, bottomRow + 1, dst + (height - 1) * width);

            uint* aboveBottomLast = src + (height - 1) * width - 1;
            uint* bottomLast = aboveBottomLast + width;
            WriteEdgePixel(aboveBottomLast - 1, aboveBottomLast, aboveBottomLast, bottomLast - 1, bottomLast, bottomLast - 1, bottomLast, bottomLast, dst + width * height - 1);
            return;
        }

        // In a 1x1 image all neighbours are the pixel itself, so both gradients are zero and the
        // output comes from entry 0 of both tables.
        if (width == 1 && height == 1)
        {
            WriteEdgePixel(src, src, src, src, src, src, src, src, dst);
            return;
        }

        if (width == 1)
        {
            // Width 1 and height 2 or more leaves only the top and bottom pixels; with height 2,
            // previous is src and last is src+1.
            WriteEdgePixel(src, src, src, src, src, src + 1, src + 1, src + 1, dst);

            uint* previous = src + height - 2;
            uint* last = previous + 1;
            WriteEdgePixel(previous, previous, previous, last, last, last, last, last, dst + height - 1);
            return;
        }

        // Height 1 and width 2 or more leaves only the two end pixels of the row.
        WriteEdgePixel(src, src, src + 1, src, src + 1, src, src, src + 1, dst);

        uint* lastPixel = src + width - 1;
        WriteEdgePixel(lastPixel - 1, lastPixel, lastPixel, lastPixel - 1, lastPixel, lastPixel - 1, lastPixel, lastPixel, dst + width - 1);
    }

    private static unsafe void WriteEdgePixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight, uint* dst)
    {
        // Vertical is the weighted bottom row minus the top row, and horizontal is the left column
        // minus the right; each lies within ±5610, since the weights sum to 22 and alpha is at
        // most 255.
        int vertical = -3 * Alpha(topLeft) - 16 * Alpha(top) - 3 * Alpha(topRight)
            + 3 * Alpha(bottomLeft) + 16 * Alpha(bottom) + 3 * Alpha(bottomRight);
        int horizontal = 3 * Alpha(topLeft) - 3 * Alpha(topRight)
            + 16 * Alpha(left) - 16 * Alpha(right)
            + 3 * Alpha(bottomLeft) - 3 * Alpha(bottomRight);

        // Because absolute values index SquareTable, it must hold entries up to 5610; clamping the
        // sum to 65535 keeps the SqrtByteTable index within 65536 entries.
        uint magnitudeSquared = ImageLookupTables.SquareTable[Math.Abs(vertical)] + ImageLookupTables.SquareTable[Math.Abs(horizontal)];
        if (magnitudeSquared > 65535)
        {
            magnitudeSquared = 65535;
        }

        // Only byte 3 of the output is set, and the other three bytes stay zero.
        uint pixel = 0u;
        ((byte*)&pixel)[3] = ImageLookupTables.SqrtByteTable[(int)magnitudeSquared];
        *dst = pixel;
    }

    private static unsafe byte Alpha(uint* pixel)
    {
        // Reads the byte at memory offset 3, which is the high byte of the uint on little-endian
        // platforms.
        return ((byte*)pixel)[3];
    }
}
