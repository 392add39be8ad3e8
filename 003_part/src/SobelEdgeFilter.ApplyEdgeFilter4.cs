internal sealed partial class SobelEdgeFilter
{
    /// <summary>
    /// Applies a 3x3 Sobel kernel to a width-by-height image of packed 32-bit pixels stored row by
    /// row, writing one result per pixel into destination. Both buffers must hold width*height
    /// values. At the borders, missing neighbours are replaced by the nearest existing pixel, so
    /// every pixel gets an output, including in one-row or one-column images.
    /// </summary>
    private static unsafe void ApplyEdgeFilter4(int width, int height, uint* source, uint* destination)
    {
        // Dimensions below one and null buffers are rejected before any pointer arithmetic.
        if (width < 1)
            throw new InvalidArgumentException();

        if (height < 1)
            throw new InvalidArgumentException();

        if (source == null)
            throw new InvalidArgumentException();

        if (destination == null)
            throw new InvalidArgumentException();

        // interior pixels
        if (width >= 3 && height >= 3)
        {
            // output starts at row 1, column 1, and top, middle and bottom point at that pixel's
            // top-left neighbour in rows 0, 1 and 2.
            uint* output = destination + width + 1;
            uint* top = source;
            uint* middle = source + width;
            uint* bottom = middle + width;

            for (int y = 0; y < height - 2; y++)
            {
                for (int x = 0; x < width - 2; x++)
                {
                    *output = ComputeEdgePixel8(top, top + 1, top + 2, middle, middle + 2, bottom, bottom + 1, bottom + 2);
                    output++;
                    top++;
                    middle++;
                    bottom++;
                }
                // Adding 2 skips the last column of this row and the first column of the next. For
                // width 5, output ends at column 4 after three steps, and +2 moves it to column 1
                // of the next row.
                output += 2;
                top += 2;
                middle += 2;
                bottom += 2;
            }
        }

        // left and right columns without the corners
        if (height >= 3)
        {
            // The left column is filled from row 1 to height-2, and the pixel's own column stands
            // in for the absent left neighbours.
            if (width >= 2)
            {
                uint* output = destination + width;
                uint* top = source;
                uint* middle = top + width;
                uint* bottom = middle + width;

                for (int y = 0; y < height - 2; y++)
                {
                    *output = ComputeEdgePixel8(top, top, top + 1, middle, middle + 1, bottom, bottom, bottom + 1);
                    output += width;
                    top += width;
                    middle += width;
                    bottom += width;
                }

                // 2*width-1 is the last pixel of row 1. The right column mirrors the left, reusing
                // the pixel's own column in place of the missing right neighbours.
                output = destination + (width << 1) - 1;
                top = source + width - 1;
                middle = top + width;
                bottom = middle + width;

                for (int y = 0; y < height - 2; y++)
                {
                    *output = ComputeEdgePixel8(top - 1, top, top, middle - 1, middle, bottom - 1, bottom, bottom);
                    output += width;
                    top += width;
                    middle += width;
                    bottom += width;
                }
            }
            else
            {
                // With width 1, consecutive values are consecutive rows, so pixel, pixel+1 and
                // pixel+2 are the pixels above, at and below the output. Left and right both
                // resolve to the centre.
                uint* output = destination + 1;
                uint* pixel = source;

                for (int y = 0; y < height - 2; y++)
                {
                    *output = ComputeEdgePixel8(pixel, pixel, pixel, pixel + 1, pixel + 1, pixel + 2, pixel + 2, pixel + 2);
                    output++;
                    pixel++;
                }
            }
        }

        // top and bottom rows without the corners
        if (width >= 3)
        {
            // In the first row, the row itself stands in for the missing row above.
            if (height >= 2)
            {
                uint* output = destination + 1;
                uint* current = source;
                uint* below = current + width;

                for (int x = 0; x < width - 2; x++)
                {
                    *output = ComputeEdgePixel8(current, current + 1, current + 2, current, current + 2, below, below + 1, below + 2);
                    output++;
                    current++;
                    below++;
                }

                // width*height-width is the start of the last row, so +1 is its second pixel.
                // above starts at the beginning of the second-to-last row.
                output = destination + width * height - width + 1;
                uint* above = source + width * height - (width << 1);
                current = above + width;

                for (int x = 0; x < width - 2; x++)
                {
                    *output = ComputeEdgePixel8(above, above + 1, above + 2, current, current + 2, current, current + 1, current + 2);
                    output++;
                    above++;
                    current++;
                }
            }
            else
            {
                // In a single row of width 3 or more, the row stands in for both missing neighbour
                // rows.
                uint* output = destination + 1;
                uint* current = source;

                for (int x = 0; x < width - 2; x++)
                {
                    *output = ComputeEdgePixel8(current, current + 1, current + 2, current, current + 2, current, current + 1, current + 2);
                    output++;
                    current++;
                }
            }
        }

        // corners
        if (width >= 2 && height >= 2)
        {
            // Each corner reuses its own row and column for its two missing sides. This block
            // returns, so the code below only sees a single row or a single column.
            uint* current = source;
            uint* below = current + width;
            *destination = ComputeEdgePixel8(current, current, current + 1, current, current + 1, below, below, below + 1);

            current = source + width - 1;
            below = current + width;
            *(destination + width - 1) = ComputeEdgePixel8(current - 1, current, current, current - 1, current, below - 1, below, below);

            uint* above = source + width * height - (width << 1);
            current = above + width;
            *(destination + width * height - width) = ComputeEdgePixel8(above, above, above + 1, current, current + 1, current, current, current + 1);

            above = source + width * height - width - 1;
            current = above + width;
            *(destination + width * height - 1) = ComputeEdgePixel8(above - 1, above, above, current - 1, current, current - 1, current, current);
            return;
        }

        // A 1x1 image passes the same pixel for all eight neighbours, so both gradients are zero.
        if (width == 1 && height == 1)
        {
            *destination = ComputeEdgePixel8(source, source, source, source, source, source, source, source);
            return;
        }

        // A single column of height 2 or more only lacks its top and bottom pixels here, because
        // the width-1 branch above already wrote the inner ones.
        if (width == 1)
        {
            uint* below = source + width;
            *destination = ComputeEdgePixel8(source, source, source, source, source, below, below, below);

            // With width 1, this is source + height - 2, the pixel just above the last one.
            uint* above = source + width * height - (width << 1);
            uint* current = above + width;
            *(destination + width * height - width) = ComputeEdgePixel8(above, above, above, current, current, current, current, current);
            return;
        }

        // single row
        uint* next = source + 1;
        *destination = ComputeEdgePixel8(source, source, next, source, next, source, source, next);

        // Only height 1 with width 2 or more reaches this point. Its first and last pixels reuse
        // the row for both missing rows and the pixel itself for the missing side.
        uint* last = source + width - 1;
        *(destination + width - 1) = ComputeEdgePixel8(last - 1, last, last, last - 1, last, last - 1, last, last);
    }

    /// <summary>
    /// Combines eight neighbour pixels into one output pixel. Each of the four bytes is handled
    /// separately in memory order, so every byte, including any alpha byte, is filtered.
    /// </summary>
    private static unsafe uint ComputeEdgePixel8(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
    {
        byte* tl = (byte*)topLeft;
        byte* t = (byte*)top;
        byte* tr = (byte*)topRight;
        byte* l = (byte*)left;
        byte* r = (byte*)right;
        byte* bl = (byte*)bottomLeft;
        byte* b = (byte*)bottom;
        byte* br = (byte*)bottomRight;

        // result starts at zero, and its bytes are filled through resultBytes one channel at a
        // time.
        uint result = 0;
        byte* resultBytes = (byte*)(&result);

        for (int channel = 0; channel < 4; channel++)
        {
            // vertical is the bottom row minus the top row, with the middle column weighted twice.
            // horizontal is the left column minus the right, with the middle row weighted twice.
            // Each ranges from -1020 to 1020; for example, a top row of 0 and a bottom row of 255
            // gives vertical 1020.
            int vertical = -tl[channel] + -(t[channel] << 1) + -tr[channel] + bl[channel] + (b[channel] << 1) + br[channel];
            int horizontal = tl[channel] + -tr[channel] + (l[channel] << 1) + -(r[channel] << 1) + bl[channel] + -br[channel];

            // Taking absolute values keeps the indices into SquareTable between 0 and 1020.
            if (vertical < 0)
            {
                vertical = -vertical;
            }
            if (horizontal < 0)
            {
                horizontal = -horizontal;
            }

            uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];

            // Clamping keeps the index into SqrtByteTable within 0..65535, whatever the two
            // looked-up values sum to.
            if (magnitude > 65535)
            {
                magnitude = 65535;
            }

            // channel indexes the bytes of the local uint, so the packed result has the same byte
            // layout as the inputs.
            resultBytes[channel] = ImageLookupTables.SqrtByteTable[(int)magnitude];
        }

        return result;
    }
}
