/*
 * Computes an edge-strength image from byte 3 of each 32-bit pixel in a row-major width-by-height
 * buffer, writing one output pixel per input pixel. ApplySobelFilter covers the image region by
 * region (interior, side columns, top and bottom rows, corners) and passes ComputeEdgeValue three
 * row pointers and three column indices. Where a neighbour would fall outside the image, the
 * nearest row or column is passed again in its place. ComputeEdgeValue reads neighbours through
 * AlphaAt and maps weighted vertical and horizontal differences to one byte through two lookup
 * tables.
 */
using System;

internal sealed partial class EdgeFilter2
{
    /// <summary>
    /// Both buffers must hold width * height pixels. Each region below writes disjoint output
    /// pixels, except width 2, where the left and right column loops each write both columns.
    /// </summary>
    private static unsafe void ApplySobelFilter(int width, int height, uint* source, uint* destination)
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

        // Interior pixels have all eight neighbours, so no clamping is needed here.
        if (width >= 3 && height >= 3)
        {
            for (int y = 1; y < height - 1; y++)
            {
                uint* top = source + (y - 1) * width;
                uint* middle = top + width;
                uint* bottom = middle + width;
                uint* output = destination + y * width;
                for (int x = 1; x < width - 1; x++)
                {
                    output[x] = ComputeEdgeValue(top, middle, bottom, x - 1, x, x + 1);
                }
            }
        }

        // Left and right columns, excluding corners: the missing column index is replaced by the
        // edge column (0,0,1 on the left, width-2,width-1,width-1 on the right).
        if (height >= 3)
        {
            if (width >= 2)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    uint* top = source + (y - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[y * width] = ComputeEdgeValue(top, middle, bottom, 0, 0, 1);
                }
                for (int y = 1; y < height - 1; y++)
                {
                    uint* top = source + (y - 1) * width;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    destination[y * width + width - 1] = ComputeEdgeValue(top, middle, bottom, width - 2, width - 1, width - 1);
                }
            }
            else
            {
                // With width 1, consecutive pixels are consecutive rows, so source + y is row y
                // and every column index is 0; horizontal differences cancel to zero.
                for (int y = 1; y < height - 1; y++)
                {
                    destination[y] = ComputeEdgeValue(source + y - 1, source + y, source + y + 1, 0, 0, 0);
                }
            }
        }

        // Top and bottom rows, excluding corners, repeat the edge row as the missing neighbour
        // row.
        if (width >= 3)
        {
            if (height >= 2)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    destination[x] = ComputeEdgeValue(source, source, source + width, x - 1, x, x + 1);
                }
                uint* upper = source + (height - 2) * width;
                uint* lower = upper + width;
                uint* output = destination + (height - 1) * width;
                for (int x = 1; x < width - 1; x++)
                {
                    output[x] = ComputeEdgeValue(upper, lower, lower, x - 1, x, x + 1);
                }
            }
            else
            {
                // Height 1: all three rows are the same pointer, so the vertical sum is always
                // zero.
                for (int x = 1; x < width - 1; x++)
                {
                    destination[x] = ComputeEdgeValue(source, source, source, x - 1, x, x + 1);
                }
            }
        }

        // Corners clamp both the row and the column, then return so the degenerate cases below are
        // skipped.
        if (width >= 2 && height >= 2)
        {
            uint* lastUpper = source + (height - 2) * width;
            uint* lastRow = lastUpper + width;
            uint* lastOutput = destination + (height - 1) * width;
            destination[0] = ComputeEdgeValue(source, source, source + width, 0, 0, 1);
            destination[width - 1] = ComputeEdgeValue(source, source, source + width, width - 2, width - 1, width - 1);
            lastOutput[0] = ComputeEdgeValue(lastUpper, lastRow, lastRow, 0, 0, 1);
            lastOutput[width - 1] = ComputeEdgeValue(lastUpper, lastRow, lastRow, width - 2, width - 1, width - 1);
            return;
        }

        if (width == 1 && height == 1)
        {
            destination[0] = ComputeEdgeValue(source, source, source, 0, 0, 0);
            return;
        }

        // Width 1 with height at least 2: only the first and last rows are left.
        if (width == 1)
        {
            destination[0] = ComputeEdgeValue(source, source, source + 1, 0, 0, 0);
            destination[height - 1] = ComputeEdgeValue(source + height - 2, source + height - 1, source + height - 1, 0, 0, 0);
            return;
        }

        // Only height 1 with width at least 2 reaches here, leaving the two end pixels of the
        // single row.
        destination[0] = ComputeEdgeValue(source, source, source, 0, 0, 1);
        destination[width - 1] = ComputeEdgeValue(source, source, source, width - 2, width - 1, width - 1);
    }

    private static unsafe uint ComputeEdgeValue(uint* top, uint* middle, uint* bottom, int left, int center, int right)
    {
        // Bottom row minus top row, weighted 3, 24, 3; the middle row has no weight in this sum.
        int vertical = -3 * AlphaAt(top, left) - 24 * AlphaAt(top, center) - 3 * AlphaAt(top, right)
            + 3 * AlphaAt(bottom, left) + 24 * AlphaAt(bottom, center) + 3 * AlphaAt(bottom, right);
        // Left column minus right column with the same weights. Example: left column all 255 and
        // right column all 0 gives 30 * 255 = 7650, and vertical 0.
        int horizontal = 3 * AlphaAt(top, left) - 3 * AlphaAt(top, right)
            + 24 * AlphaAt(middle, left) - 24 * AlphaAt(middle, right)
            + 3 * AlphaAt(bottom, left) - 3 * AlphaAt(bottom, right);
        vertical = Math.Abs(vertical);
        horizontal = Math.Abs(horizontal);
        // Both absolute sums are at most 7650. The summed table values are capped at 65535 before
        // they index SqrtByteTable.
        uint magnitude = Math.Min(ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal], 65535u);
        // Starts from zero so that only byte 3 of the result carries the edge value.
        uint result = 0u;
        ((byte*)&result)[3] = ImageLookupTables.SqrtByteTable[(int)magnitude];
        return result;
    }

    /// <summary>
    /// Reads byte 3 of the pixel at the given column through a byte pointer; the column is not
    /// range-checked.
    /// </summary>
    private static unsafe int AlphaAt(uint* row, int column)
    {
        return ((byte*)(row + column))[3];
    }
}
