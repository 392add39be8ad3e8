/*
 * Computes an edge-strength image from a source of four-byte pixels, writing one output pixel per
 * input pixel. ApplyEdgeFilter7 splits the image into interior, side columns, top and bottom rows
 * and corners, and passes three row pointers and three column indices for each pixel to
 * ComputeEdgePixel7. At borders, missing neighbours are replaced by the border row or column
 * itself. ComputeEdgePixel7 handles each byte of a pixel as its own channel and keeps the larger
 * of two responses, each combined by EdgeMagnitude7.
 */
using System;

internal sealed unsafe partial class EdgeFilter2
{
    private static unsafe void ApplyEdgeFilter7(int width, int height, uint* source, uint* destination)
    {
        // Both dimensions must be at least 1, and destination is indexed as width*height packed
        // uints, the same layout as source.
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();

        byte* pixels = (byte*)source;
        // Row length in bytes at four bytes per pixel, so width 10 gives stride 40.
        int stride = width << 2;
        int lastX = width - 1;
        int lastY = height - 1;

        // Inner pixels with a full 3x3 neighbourhood.
        if (width >= 3 && height >= 3)
        {
            for (int y = 1; y < lastY; y++)
            {
                byte* above = pixels + (y - 1) * stride;
                uint* output = destination + y * width;
                for (int x = 1; x < lastX; x++)
                {
                    // The three row pointers are source rows y-1, y and y+1.
                    output[x] = ComputeEdgePixel7(above, above + stride, above + (stride << 1), x - 1, x, x + 1);
                }
            }
        }

        // Left and right columns; the border column is repeated.
        if (height >= 3)
        {
            // With width 1 there is no second column, so nextX clamps to 0 and the pixel reads
            // only its own column.
            int nextX = Math.Min(1, lastX);
            for (int y = 1; y < lastY; y++)
            {
                byte* above = pixels + (y - 1) * stride;
                destination[y * width] = ComputeEdgePixel7(above, above + stride, above + (stride << 1), 0, 0, nextX);
            }

            if (width >= 2)
            {
                for (int y = 1; y < lastY; y++)
                {
                    byte* above = pixels + (y - 1) * stride;
                    destination[y * width + lastX] = ComputeEdgePixel7(above, above + stride, above + (stride << 1), lastX - 1, lastX, lastX);
                }
            }
        }

        // Top and bottom rows; the border row is repeated.
        if (width >= 3)
        {
            byte* firstRow = pixels;
            // For a single-row image lastY is 0, so nextRow falls back to the first row.
            byte* nextRow = pixels + Math.Min(1, lastY) * stride;
            for (int x = 1; x < lastX; x++)
            {
                destination[x] = ComputeEdgePixel7(firstRow, firstRow, nextRow, x - 1, x, x + 1);
            }

            if (height >= 2)
            {
                byte* lastRow = pixels + lastY * stride;
                byte* previousRow = lastRow - stride;
                uint* output = destination + lastY * width;
                for (int x = 1; x < lastX; x++)
                {
                    output[x] = ComputeEdgePixel7(previousRow, lastRow, lastRow, x - 1, x, x + 1);
                }
            }
        }

        // Corners.
        int secondX = Math.Min(1, lastX);
        int beforeLastX = Math.Max(lastX - 1, 0);
        byte* topRow = pixels;
        byte* belowTopRow = pixels + Math.Min(1, lastY) * stride;
        byte* bottomRow = pixels + lastY * stride;
        byte* aboveBottomRow = pixels + Math.Max(lastY - 1, 0) * stride;

        // These run for every size; with width 1 or height 1 several writes land on one index, and
        // they compute the same value because the clamped rows and columns coincide.
        destination[0] = ComputeEdgePixel7(topRow, topRow, belowTopRow, 0, 0, secondX);
        destination[lastX] = ComputeEdgePixel7(topRow, topRow, belowTopRow, beforeLastX, lastX, lastX);
        destination[lastY * width] = ComputeEdgePixel7(aboveBottomRow, bottomRow, bottomRow, 0, 0, secondX);
        destination[lastY * width + lastX] = ComputeEdgePixel7(aboveBottomRow, bottomRow, bottomRow, beforeLastX, lastX, lastX);
    }

    // Rows point at the start of an image row; columns are pixel indices.
    private static unsafe uint ComputeEdgePixel7(byte* top, byte* middle, byte* bottom, int left, int centre, int right)
    {
        uint result = 0;
        // result is filled byte by byte through this pointer, one byte per channel.
        byte* channels = (byte*)&result;
        int leftOffset = left << 2;
        int centreOffset = centre << 2;
        int rightOffset = right << 2;

        for (int c = 0; c < 4; c++)
        {
            // The centre pixel is never read; each kernel weights only the eight neighbours.
            int p00 = top[leftOffset + c];
            int p01 = top[centreOffset + c];
            int p02 = top[rightOffset + c];
            int p10 = middle[leftOffset + c];
            int p12 = middle[rightOffset + c];
            int p20 = bottom[leftOffset + c];
            int p21 = bottom[centreOffset + c];
            int p22 = bottom[rightOffset + c];

            // Bottom row minus top row, and left column minus right, weighted 3, 24, 3; in a flat
            // area where every value is 100 both sums are 0.
            int vertical = -3 * p00 - 24 * p01 - 3 * p02 + 3 * p20 + 24 * p21 + 3 * p22;
            int horizontal = 3 * p00 - 3 * p02 + 24 * p10 - 24 * p12 + 3 * p20 - 3 * p22;
            byte straight = EdgeMagnitude7(vertical, horizontal);

            // Corner p22 against p00 with weight 24, and p20 against p02 likewise, with weight 3
            // on their neighbours.
            int diagonal = -24 * p00 - 3 * p01 - 3 * p10 + 3 * p12 + 3 * p21 + 24 * p22;
            int antiDiagonal = -3 * p01 - 24 * p02 + 3 * p10 - 3 * p12 + 24 * p20 + 3 * p21;
            byte slanted = EdgeMagnitude7(diagonal, antiDiagonal);

            channels[c] = straight < slanted ? slanted : straight;
        }

        return result;
    }

    private static byte EdgeMagnitude7(int first, int second)
    {
        // Negating makes both values non-negative before they index the table.
        if (first < 0) first = -first;
        if (second < 0) second = -second;

        uint sum = ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second];
        // Capping keeps the index at most 65535 for the SqrtByteTable lookup.
        if (sum > 65535) sum = 65535;
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
