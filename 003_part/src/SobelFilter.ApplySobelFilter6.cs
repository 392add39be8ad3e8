internal sealed unsafe partial class SobelFilter
{
    /// <summary>
    /// Fills every destination pixel of a width-by-height image stored row by row. It handles the
    /// interior first, then the border columns and rows, then the corners, and finally images one
    /// pixel wide or tall. Wherever a neighbor would fall outside the image, the nearest border
    /// pixel is used in its place. This lets any size down to 1x1 be processed.
    /// </summary>
    private static unsafe void ApplySobelFilter6(int width, int height, uint* source, uint* destination)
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
        // The interior loop needs a full 3x3 neighborhood, so it runs only when the image has at
        // least three rows and three columns.
        if (width >= 3 && height >= 3)
        {
            for (int row = 1; row < height - 1; row++)
            {
                // The three source rows around the current row are found by pointer steps of
                // width, so rows must be packed with no padding between them.
                uint* above = source + (row - 1) * width;
                uint* current = above + width;
                uint* below = current + width;
                uint* output = destination + row * width;
                for (int column = 1; column < width - 1; column++)
                {
                    output[column] = ComputeEdgePixel(above[column - 1], above[column], above[column + 1], current[column - 1], current[column + 1], below[column - 1], below[column], below[column + 1]);
                }
            }
        }
        if (height >= 3)
        {
            if (width >= 2)
            {
                for (int row = 1; row < height - 1; row++)
                {
                    uint* above = source + (row - 1) * width;
                    uint* current = above + width;
                    uint* below = current + width;
                    uint* output = destination + row * width;
                    // For the left column, the missing neighbors to its left are replaced by
                    // column 0 itself.
                    output[0] = ComputeEdgePixel(above[0], above[0], above[1], current[0], current[1], below[0], below[0], below[1]);
                }
                int lastColumn = width - 1;
                for (int row = 1; row < height - 1; row++)
                {
                    uint* above = source + (row - 1) * width;
                    uint* current = above + width;
                    uint* below = current + width;
                    uint* output = destination + row * width;
                    // For the right column, the pixels in lastColumn stand in for the missing
                    // column to their right.
                    output[lastColumn] = ComputeEdgePixel(above[lastColumn - 1], above[lastColumn], above[lastColumn], current[lastColumn - 1], current[lastColumn], below[lastColumn - 1], below[lastColumn], below[lastColumn]);
                }
            }
            else
            {
                for (int row = 1; row < height - 1; row++)
                {
                    // With one column, the pixel index equals the row. Left and right are the
                    // pixel itself, so the horizontal sum cancels to zero and only the vertical
                    // difference counts.
                    destination[row] = ComputeEdgePixel(source[row - 1], source[row - 1], source[row - 1], source[row], source[row], source[row + 1], source[row + 1], source[row + 1]);
                }
            }
        }
        // This block covers the top and bottom rows, excluding their corners.
        if (width >= 3)
        {
            if (height >= 2)
            {
                uint* secondRow = source + width;
                for (int column = 1; column < width - 1; column++)
                {
                    // The top row has no row above it, so row 0 serves as its own upper neighbor.
                    destination[column] = ComputeEdgePixel(source[column - 1], source[column], source[column + 1], source[column - 1], source[column + 1], secondRow[column - 1], secondRow[column], secondRow[column + 1]);
                }
                uint* previousRow = source + (height - 2) * width;
                uint* lastRow = previousRow + width;
                uint* lastOutput = destination + (height - 1) * width;
                for (int column = 1; column < width - 1; column++)
                {
                    // The bottom row has no row below it, so lastRow repeats as its own lower
                    // neighbor.
                    lastOutput[column] = ComputeEdgePixel(previousRow[column - 1], previousRow[column], previousRow[column + 1], lastRow[column - 1], lastRow[column + 1], lastRow[column - 1], lastRow[column], lastRow[column + 1]);
                }
            }
            else
            {
                for (int column = 1; column < width - 1; column++)
                {
                    // With one row, the top and bottom neighbors are both the row itself, so the
                    // vertical sum cancels to zero.
                    destination[column] = ComputeEdgePixel(source[column - 1], source[column], source[column + 1], source[column - 1], source[column + 1], source[column - 1], source[column], source[column + 1]);
                }
            }
        }
        if (width >= 2 && height >= 2)
        {
            int lastColumn = width - 1;
            uint* secondRow = source + width;
            uint* previousRow = source + (height - 2) * width;
            uint* lastRow = previousRow + width;
            uint* lastOutput = destination + (height - 1) * width;
            // Each corner clamps both a missing row and a missing column to the corner's own row
            // and column.
            destination[0] = ComputeEdgePixel(source[0], source[0], source[1], source[0], source[1], secondRow[0], secondRow[0], secondRow[1]);
            destination[lastColumn] = ComputeEdgePixel(source[lastColumn - 1], source[lastColumn], source[lastColumn], source[lastColumn - 1], source[lastColumn], secondRow[lastColumn - 1], secondRow[lastColumn], secondRow[lastColumn]);
            lastOutput[0] = ComputeEdgePixel(previousRow[0], previousRow[0], previousRow[1], lastRow[0], lastRow[1], lastRow[0], lastRow[0], lastRow[1]);
            lastOutput[lastColumn] = ComputeEdgePixel(previousRow[lastColumn - 1], previousRow[lastColumn], previousRow[lastColumn], lastRow[lastColumn - 1], lastRow[lastColumn], lastRow[lastColumn - 1], lastRow[lastColumn], lastRow[lastColumn]);
            // Returning here skips the cases below, which only apply when width or height is 1.
            return;
        }
        // For a 1x1 image, all neighbors equal the pixel, so both sums are 0.
        if (width == 1 && height == 1)
        {
            destination[0] = ComputeEdgePixel(source[0], source[0], source[0], source[0], source[0], source[0], source[0], source[0]);
            return;
        }
        // This case means width is 1 and height is 2 or more; the rows in between were filled by
        // the single-column loop.
        if (width == 1)
        {
            destination[0] = ComputeEdgePixel(source[0], source[0], source[0], source[0], source[0], source[1], source[1], source[1]);
            destination[height - 1] = ComputeEdgePixel(source[height - 2], source[height - 2], source[height - 2], source[height - 1], source[height - 1], source[height - 1], source[height - 1], source[height - 1]);
            return;
        }
        // Only height 1 with width 2 or more reaches here, so the two end pixels of that row are
        // filled.
        destination[0] = ComputeEdgePixel(source[0], source[0], source[1], source[0], source[1], source[0], source[0], source[1]);
        destination[width - 1] = ComputeEdgePixel(source[width - 2], source[width - 1], source[width - 1], source[width - 2], source[width - 1], source[width - 2], source[width - 1], source[width - 1]);
    }

    private static uint ComputeEdgePixel(uint topLeft, uint top, uint topRight, uint left, uint right, uint bottomLeft, uint bottom, uint bottomRight)
    {
        // Only bits 24-31 of each pixel enter the sums. With weights 3, 12 and 3, each sum lies
        // between -4590 and 4590, which is 18 times 255.
        int vertical = 3 * (int)(bottomLeft >> 24) + 12 * (int)(bottom >> 24) + 3 * (int)(bottomRight >> 24)
            - 3 * (int)(topLeft >> 24) - 12 * (int)(top >> 24) - 3 * (int)(topRight >> 24);
        int horizontal = 3 * (int)(topLeft >> 24) + 12 * (int)(left >> 24) + 3 * (int)(bottomLeft >> 24)
            - 3 * (int)(topRight >> 24) - 12 * (int)(right >> 24) - 3 * (int)(bottomRight >> 24);
        // Taking absolute values keeps the table indices non-negative. For example, a high byte of
        // 0 in the top row and 255 in the bottom row gives vertical 4590 and horizontal 0.
        if (vertical < 0)
        {
            vertical = -vertical;
        }
        if (horizontal < 0)
        {
            horizontal = -horizontal;
        }
        uint magnitude = global::ImageLookupTables.SquareTable[vertical] + global::ImageLookupTables.SquareTable[horizontal];
        // The clamp keeps the index into SqrtByteTable within 0 to 65535.
        if (magnitude > 65535u)
        {
            magnitude = 65535u;
        }
        // The byte from the table is moved back into bits 24-31, so the lower 24 bits of the
        // returned pixel are always zero.
        return (uint)global::ImageLookupTables.SqrtByteTable[(int)magnitude] << 24;
    }
}
