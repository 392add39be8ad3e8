internal sealed unsafe partial class SobelEdgeFilter
{
    /// <summary>
    /// Writes one filtered pixel for every position of a width-by-height image of 4-byte pixels.
    /// The work is split into interior, side, corner and one-row or one-column cases, and each
    /// destination pixel is written once. A neighbour outside the image is replaced by the nearest
    /// in-bounds pixel, so border pixels reuse their own row or column.
    /// </summary>
    private static unsafe void ApplyEdgeFilter3(int width, int height, uint* source, uint* destination)
    {
        uint* output;
        byte* sourceBytes;
        byte* upper;
        byte* middle;
        byte* lower;
        int stride;

        // Enforce minimum image width of 1.
        if (width < 1)
            throw new InvalidArgumentException();
        // Enforce minimum image height of 1.
        if (height < 1)
            throw new InvalidArgumentException();
        if (source == null)
            throw new InvalidArgumentException();
        if (destination == null)
            throw new InvalidArgumentException();

        sourceBytes = (byte*)source;
        // Byte length of one row at four bytes per pixel; width 5 gives 20.
        stride = width << 2;

        // Interior pixels with a full 3x3 neighbourhood.
        if (width >= 3 && height >= 3)
        {
            // Output starts at row 1, column 1, the first pixel with neighbours on every side,
            // while upper, middle and lower start at column 0 of rows 0, 1 and 2.
            output = destination + width + 1;
            upper = sourceBytes;
            middle = upper + stride;
            lower = middle + stride;

            for (int row = 0; row < height - 2; row++)
            {
                for (int column = 0; column < width - 2; column++)
                {
                    *output = FilterPixel(upper, upper + 4, upper + 8, middle, middle + 8, lower, lower + 4, lower + 8);
                    output++;

                    // Increment our pointers.
                    upper += 4;
                    middle += 4;
                    lower += 4;
                }

                // Skip the edge pixels of this row and the next.
                output += 2;
                // After width-2 steps the row pointers sit at column width-2, so 8 more bytes
                // reach column 0 of the next row; output moves from column width-1 to column 1 of
                // the next row, e.g. index 9 to 11 for width 5.
                upper += 8;
                middle += 8;
                lower += 8;
            }
        }

        // Handle the left and right sides.
        if (height >= 3)
        {
            // With width 2 there are no interior pixels, but both side columns still run here;
            // width 1 goes to the single-column loop.
            if (width >= 2)
            {
                // Left edge.
                output = destination + width;
                // In the left column the missing left taps are clamped to column 0, so the centre
                // row uses columns 0 and 1.
                upper = sourceBytes;
                middle = upper + stride;
                lower = middle + stride;
                for (int row = 0; row < height - 2; row++)
                {
                    *output = FilterPixel(upper, upper, upper + 4, middle, middle + 4, lower, lower, lower + 4);
                    output += width;
                    upper += stride;
                    middle += stride;
                    lower += stride;
                }

                // Right edge.
                output = destination + (width << 1) - 1;
                // Last pixel of row 0; its column width-2 neighbour lies 4 bytes lower.
                upper = (byte*)(source + width) - 4;
                middle = upper + stride;
                lower = middle + stride;
                for (int row = 0; row < height - 2; row++)
                {
                    *output = FilterPixel(upper - 4, upper, upper, middle - 4, middle, lower - 4, lower, lower);
                    // Output steps one full row per iteration, to the same column below.
                    output += width;
                    upper += stride;
                    middle += stride;
                    lower += stride;
                }
            }
            else
            {
                // Single column.
                output = destination + 1;
                // With width 1 a row is one pixel, so upper, upper+4 and upper+8 are three
                // consecutive rows, and output starts at row 1.
                upper = sourceBytes;
                for (int row = 0; row < height - 2; row++)
                {
                    *output = FilterPixel(upper, upper, upper, upper + 4, upper + 4, upper + 8, upper + 8, upper + 8);
                    output++;
                    upper += 4;
                }
            }
        }

        // Handle the top and bottom sides.
        if (width >= 3)
        {
            if (height >= 2)
            {
                // Top edge.
                output = destination + 1;
                // The missing row above is clamped to row 0, so upper serves as both the top and
                // centre row; output starts at row 0, column 1.
                upper = sourceBytes;
                lower = upper + stride;
                for (int column = 0; column < width - 2; column++)
                {
                    *output = FilterPixel(upper, upper + 4, upper + 8, upper, upper + 8, lower, lower + 4, lower + 8);
                    output++;
                    upper += 4;
                    lower += 4;
                }

                // Bottom edge.
                output = destination + width * height - width + 1;
                // Start of row height-2; lower is the last row, which also stands in for the
                // missing row below.
                upper = (byte*)(source + width * height - (width << 1));
                lower = upper + stride;
                for (int column = 0; column < width - 2; column++)
                {
                    *output = FilterPixel(upper, upper + 4, upper + 8, lower, lower + 8, lower, lower + 4, lower + 8);
                    output++;
                    upper += 4;
                    lower += 4;
                }
            }
            else
            {
                // Single row.
                output = destination + 1;
                // With height 1 all three rows collapse to row 0, so the vertical difference is
                // always zero.
                upper = sourceBytes;
                for (int column = 0; column < width - 2; column++)
                {
                    *output = FilterPixel(upper, upper + 4, upper + 8, upper, upper + 8, upper, upper + 4, upper + 8);
                    output++;
                    upper += 4;
                }
            }
        }

        // Corners.
        if (width >= 2 && height >= 2)
        {
            // The top-left corner is clamped in both directions.
            upper = sourceBytes;
            lower = upper + stride;
            *destination = FilterPixel(upper, upper, upper + 4, upper, upper + 4, lower, lower, lower + 4);

            upper = (byte*)(source + width) - 4;
            lower = upper + stride;
            *(destination + width - 1) = FilterPixel(upper - 4, upper, upper, upper - 4, upper, lower - 4, lower, lower);

            // First pixel of row height-2, for the bottom-left corner.
            upper = (byte*)(source + width * height - (width << 1));
            lower = upper + stride;
            *(destination + width * height - width) = FilterPixel(upper, upper, upper + 4, lower, lower + 4, lower, lower, lower + 4);

            // Last pixel of row height-2, for the bottom-right corner.
            upper = (byte*)(source + width * height - width) - 4;
            lower = upper + stride;
            *(destination + width * height - 1) = FilterPixel(upper - 4, upper, upper, lower - 4, lower, lower - 4, lower, lower);
            // With both dimensions at least 2 every pixel is now written; the code below handles
            // only width 1 or height 1.
            return;
        }

        // Single pixel.
        if (width == 1 && height == 1)
        {
            // Every tap is the pixel itself, so every difference is zero.
            upper = sourceBytes;
            *destination = FilterPixel(upper, upper, upper, upper, upper, upper, upper, upper);
            return;
        }

        // Reaching here with width 1 means height is at least 2.
        if (width == 1)
        {
            // Top end of a single column.
            upper = sourceBytes;
            lower = upper + 4;
            *destination = FilterPixel(upper, upper, upper, upper, upper, lower, lower, lower);

            // Bottom end of a single column.
            upper = (byte*)(source + width * height - (width << 1));
            lower = upper + 4;
            *(destination + width * height - width) = FilterPixel(upper, upper, upper, lower, lower, lower, lower, lower);
            // Past this point height is 1 and width is at least 2.
            return;
        }

        // Left end of a single row.
        upper = sourceBytes;
        *destination = FilterPixel(upper, upper, upper + 4, upper, upper + 4, upper, upper, upper + 4);

        // Right end of a single row.
        upper = (byte*)(source + width) - 4;
        *(destination + width - 1) = FilterPixel(upper - 4, upper, upper, upper - 4, upper, upper - 4, upper, upper);
    }

    /// <summary>
    /// Applies four 3x3 difference kernels with weights of one and no centre tap to each byte of
    /// the pixel separately. For each byte it keeps the larger of the axis-aligned and diagonal
    /// magnitudes.
    /// </summary>
    private static unsafe uint FilterPixel(byte* topLeft, byte* top, byte* topRight, byte* left, byte* right,
        byte* bottomLeft, byte* bottom, byte* bottomRight)
    {
        uint result = 0u;
        // Writing through this pointer fills result in memory byte order, matching how the source
        // bytes are read.
        byte* channels = (byte*)&result;

        for (int channel = 0; channel < 4; channel++)
        {
            // Bottom row minus top row; every sum lies in -765..765 because every tap is a byte.
            int vertical = -topLeft[channel] - top[channel] - topRight[channel]
                + bottomLeft[channel] + bottom[channel] + bottomRight[channel];
            // Left column minus right column; the sign does not matter because Magnitude takes
            // absolute values.
            int horizontal = topLeft[channel] - topRight[channel] + left[channel]
                - right[channel] + bottomLeft[channel] - bottomRight[channel];
            byte straight = Magnitude(vertical, horizontal);

            // Bottom-right taps minus top-left taps. Example: left column 0, right column 255, top
            // and bottom 128 gives vertical 0, horizontal -765, first diagonal 510, second -510.
            int firstDiagonal = -topLeft[channel] - top[channel] - left[channel]
                + right[channel] + bottom[channel] + bottomRight[channel];
            // Bottom-left taps minus top-right taps.
            int secondDiagonal = -top[channel] - topRight[channel] + left[channel]
                - right[channel] + bottomLeft[channel] + bottom[channel];
            byte diagonal = Magnitude(firstDiagonal, secondDiagonal);

            // Keep the stronger response.
            channels[channel] = straight >= diagonal ? straight : diagonal;
        }

        return result;
    }

    /// <summary>
    /// Inputs here lie in -765..765, so SquareTable needs at least 766 entries, and the clamp below
    /// keeps the SqrtByteTable index within 0..65535.
    /// </summary>
    private static byte Magnitude(int first, int second)
    {
        if (first < 0)
            first = -first;
        if (second < 0)
            second = -second;

        long sum = ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second];
        // Any larger sum maps to the last table entry.
        if (sum > 65535)
            sum = 65535;
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
