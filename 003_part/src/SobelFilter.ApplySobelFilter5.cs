/*
 * Computes a per-channel edge-strength image from a buffer of 32-bit pixels, writing one output
 * pixel for each input pixel. ApplySobelFilter5 fills the interior from full 3x3 neighborhoods,
 * then the left and right columns, the top and bottom rows, and the four corners. For each
 * neighbor that would fall outside the image it substitutes an in-range pixel, so every
 * destination pixel is written exactly once. ComputePixel does the arithmetic for one pixel from
 * eight neighbor pointers, treats each byte separately, and relies on two tables in
 * ImageLookupTables.
 */
using System;

internal sealed partial class SobelFilter
{
    /// <summary>
    /// Both buffers must hold at least width*height pixels in row-major order, because they are
    /// read and written through raw pointers with no length check.
    /// </summary>
    private unsafe static void ApplySobelFilter5(int width, int height, uint* source, uint* destination)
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
        // Source row y is the row above the target, so target row y+1, column x+1 sits at the
        // center of the 3x3 window. Images narrower or shorter than 3 pixels have no interior.
        if (width >= 3 && height >= 3)
        {
            for (int y = 0; y < height - 2; y++)
            {
                uint* row0 = source + y * width;
                uint* row1 = row0 + width;
                uint* row2 = row1 + width;
                uint* target = destination + (y + 1) * width + 1;
                for (int x = 0; x < width - 2; x++)
                {
                    target[x] = ComputePixel(row0 + x, row0 + x + 1, row0 + x + 2, row1 + x, row1 + x + 2, row2 + x, row2 + x + 1, row2 + x + 2);
                }
            }
        }
        if (height >= 3)
        {
            // These passes fill the left and right columns without their corners. The missing
            // outside column is replaced by the edge column itself, so on the left edge the
            // top-left and left slots repeat the top and center pixels.
            if (width >= 2)
            {
                for (int y = 0; y < height - 2; y++)
                {
                    uint* row0 = source + y * width;
                    uint* row1 = row0 + width;
                    uint* row2 = row1 + width;
                    destination[(y + 1) * width] = ComputePixel(row0, row0, row0 + 1, row1, row1 + 1, row2, row2, row2 + 1);
                }
                int last = width - 1;
                for (int y = 0; y < height - 2; y++)
                {
                    uint* row0 = source + y * width;
                    uint* row1 = row0 + width;
                    uint* row2 = row1 + width;
                    destination[(y + 1) * width + last] = ComputePixel(row0 + last - 1, row0 + last, row0 + last, row1 + last - 1, row1 + last, row2 + last - 1, row2 + last, row2 + last);
                }
            }
            else
            {
                // A one-pixel-wide image is a single column, so rows are one element apart. All
                // three horizontal slots read the same pixel, which makes the horizontal term
                // zero.
                for (int y = 0; y < height - 2; y++)
                {
                    uint* row0 = source + y;
                    uint* row1 = row0 + 1;
                    uint* row2 = row1 + 1;
                    destination[y + 1] = ComputePixel(row0, row0, row0, row1, row1, row2, row2, row2);
                }
            }
        }
        if (width >= 3)
        {
            // These passes fill the top and bottom rows without their corners. The row outside the
            // image is replaced by the edge row, so at the top edge the top slots and the left and
            // right slots read the same row.
            if (height >= 2)
            {
                uint* firstRow = source;
                uint* secondRow = source + width;
                for (int x = 0; x < width - 2; x++)
                {
                    destination[x + 1] = ComputePixel(firstRow + x, firstRow + x + 1, firstRow + x + 2, firstRow + x, firstRow + x + 2, secondRow + x, secondRow + x + 1, secondRow + x + 2);
                }
                // When height is 2, secondLastRow is the first row.
                uint* secondLastRow = source + (height - 2) * width;
                uint* lastRow = secondLastRow + width;
                uint* target = destination + (height - 1) * width + 1;
                for (int x = 0; x < width - 2; x++)
                {
                    target[x] = ComputePixel(secondLastRow + x, secondLastRow + x + 1, secondLastRow + x + 2, lastRow + x, lastRow + x + 2, lastRow + x, lastRow + x + 1, lastRow + x + 2);
                }
            }
            else
            {
                // With a single row, the top, middle and bottom slots all read it, so the vertical
                // term is zero.
                for (int x = 0; x < width - 2; x++)
                {
                    destination[x + 1] = ComputePixel(source + x, source + x + 1, source + x + 2, source + x, source + x + 2, source + x, source + x + 1, source + x + 2);
                }
            }
        }
        // Each corner uses the nearest in-range pixels in both missing directions. The early
        // return leaves the cases below for images one pixel wide or high.
        if (width >= 2 && height >= 2)
        {
            int last = width - 1;
            uint* firstRow = source;
            uint* secondRow = source + width;
            uint* secondLastRow = source + (height - 2) * width;
            uint* lastRow = secondLastRow + width;
            destination[0] = ComputePixel(firstRow, firstRow, firstRow + 1, firstRow, firstRow + 1, secondRow, secondRow, secondRow + 1);
            destination[last] = ComputePixel(firstRow + last - 1, firstRow + last, firstRow + last, firstRow + last - 1, firstRow + last, secondRow + last - 1, secondRow + last, secondRow + last);
            destination[(height - 1) * width] = ComputePixel(secondLastRow, secondLastRow, secondLastRow + 1, lastRow, lastRow + 1, lastRow, lastRow, lastRow + 1);
            destination[(height - 1) * width + last] = ComputePixel(secondLastRow + last - 1, secondLastRow + last, secondLastRow + last, lastRow + last - 1, lastRow + last, lastRow + last - 1, lastRow + last, lastRow + last);
            return;
        }
        // In a 1x1 image, both terms are zero in every channel.
        if (width == 1 && height == 1)
        {
            destination[0] = ComputePixel(source, source, source, source, source, source, source, source);
            return;
        }
        // In a single column of height 2 or more, only the two end pixels remain. When height is
        // at least 3, the middle pixels were already written by the column pass.
        if (width == 1)
        {
            destination[0] = ComputePixel(source, source, source, source, source, source + 1, source + 1, source + 1);
            uint* above = source + height - 2;
            uint* bottom = above + 1;
            destination[height - 1] = ComputePixel(above, above, above, bottom, bottom, bottom, bottom, bottom);
            return;
        }
        // Only a single row of width 2 or more reaches this point. Its two end pixels are written
        // here, and the middle pixels came from the row pass.
        destination[0] = ComputePixel(source, source, source + 1, source, source + 1, source, source, source + 1);
        uint* rightmost = source + width - 1;
        uint* beforeRightmost = rightmost - 1;
        destination[width - 1] = ComputePixel(beforeRightmost, rightmost, rightmost, beforeRightmost, rightmost, beforeRightmost, rightmost, rightmost);
    }

    private unsafe static uint ComputePixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
    {
        uint result = 0U;
        byte* output = (byte*)(&result);
        // Each of the four bytes of a pixel is handled as an independent channel and written to
        // the same byte position of the result.
        for (int channel = 0; channel < 4; channel++)
        {
            int tl = ((byte*)topLeft)[channel];
            int t = ((byte*)top)[channel];
            int tr = ((byte*)topRight)[channel];
            int l = ((byte*)left)[channel];
            int r = ((byte*)right)[channel];
            int bl = ((byte*)bottomLeft)[channel];
            int b = ((byte*)bottom)[channel];
            int br = ((byte*)bottomRight)[channel];
            // The weights are 3, 9, 3 along each edge row or column, so with bytes in 0..255 each
            // absolute sum is at most 15*255 = 3825. For example, a top row of all 0 and a bottom
            // row of all 10 give vertical = 3*10 + 9*10 + 3*10 = 150 and horizontal = 0.
            int vertical = -(tl * 3) - (t * 9) - (tr * 3) + (bl * 3) + (b * 9) + (br * 3);
            int horizontal = (tl * 3) - (tr * 3) + (l * 9) - (r * 9) + (bl * 3) - (br * 3);
            vertical = Math.Abs(vertical);
            horizontal = Math.Abs(horizontal);
            uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
            // The sum is capped at 65535, so the SqrtByteTable index never exceeds 65535.
            if (magnitude > 65535U)
            {
                magnitude = 65535U;
            }
            output[channel] = ImageLookupTables.SqrtByteTable[(int)magnitude];
        }
        return result;
    }
}
