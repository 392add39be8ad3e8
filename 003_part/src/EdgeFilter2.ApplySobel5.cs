internal sealed unsafe partial class EdgeFilter2
{
    private static void ApplySobel5(int width, int height, uint* source, uint* destination)
    {
        uint* target = null;
        uint* row = null;
        // Each of these four checks rejects an empty size or a null buffer before any pointer is
        // read or written.
        if (width < 1) {
            throw new InvalidArgumentException();
        }
        if (height < 1) {
            throw new InvalidArgumentException();
        }
        if (source == null) {
            throw new InvalidArgumentException();
        }
        if (destination == null) {
            throw new InvalidArgumentException();
        }

        // Interior pass: row points at the top-left of each 3x3 window and target at its centre,
        // starting at pixel (1,1). For width 5 and height 4, target starts at destination+6 and
        // writes three pixels to reach +9. The +2 skip then lands on +11, which is pixel (1,2).
        if (width >= 3 && height >= 3) {
            target = destination + width + 1;
            row = source;
            for (int y = 0; y < height - 2; y++) {
                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeSobel5Pixel(row, row + 1, row + 2, row + width, row + width + 2, row + 2 * width, row + 2 * width + 1, row + 2 * width + 2);
                    target++;
                    row++;
                }
                target += 2;
                row += 2;
            }
        }
        // The border passes reuse the nearest existing pixel wherever a neighbour would fall
        // outside the image, so every read stays inside the source buffer.
        if (height >= 3) {
            if (width >= 2) {
                target = destination + width;
                row = source;
                for (int y = 0; y < height - 2; y++) {
                    *target = ComputeSobel5Pixel(row, row, row + 1, row + width, row + width + 1, row + 2 * width, row + 2 * width, row + 2 * width + 1);
                    target += width;
                    row += width;
                }
                // Right column: row starts at the last pixel of the first row. Each missing
                // right-hand neighbour reuses the column width-1 pixel in the same row.
                target = destination + 2 * width - 1;
                row = source + width - 1;
                for (int y = 0; y < height - 2; y++) {
                    *target = ComputeSobel5Pixel(row - 1, row, row, row + width - 1, row + width, row + 2 * width - 1, row + 2 * width, row + 2 * width);
                    target += width;
                    row += width;
                }
            } else {
                // With a single column, destination index y+1 is pixel (0,y+1). Both side
                // neighbours collapse onto that same column, so the horizontal gradient cancels
                // and only the vertical one remains.
                target = destination + 1;
                row = source;
                for (int y = 0; y < height - 2; y++) {
                    *target = ComputeSobel5Pixel(row, row, row, row + 1, row + 1, row + 2, row + 2, row + 2);
                    target++;
                    row++;
                }
            }
        }
        if (width >= 3) {
            if (height >= 2) {
                // Top row: the absent upper row is replaced by row 0 itself.
                target = destination + 1;
                row = source;
                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeSobel5Pixel(row, row + 1, row + 2, row, row + 2, row + width, row + width + 1, row + width + 2);
                    target++;
                    row++;
                }
                target = destination + width * height - width + 1;
                // Bottom row: row points at the start of the second-to-last row, and the absent
                // lower row reuses the last row.
                row = source + width * height - 2 * width;
                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeSobel5Pixel(row, row + 1, row + 2, row + width, row + width + 2, row + width, row + width + 1, row + width + 2);
                    target++;
                    row++;
                }
            } else {
                // With a single row, every vertical neighbour lies in that same row, so the
                // vertical gradient cancels to zero.
                target = destination + 1;
                row = source;
                for (int x = 0; x < width - 2; x++) {
                    *target = ComputeSobel5Pixel(row, row + 1, row + 2, row, row + 2, row, row + 1, row + 2);
                    target++;
                    row++;
                }
            }
        }
        // The four corners are written last. For images of at least 2x2 they complete the output,
        // and the method returns here.
        if (width >= 2 && height >= 2) {
            target = destination;
            row = source;
            *target = ComputeSobel5Pixel(row, row, row + 1, row, row + 1, row + width, row + width, row + width + 1);
            target = destination + width - 1;
            row = source + width - 1;
            *target = ComputeSobel5Pixel(row - 1, row, row, row - 1, row, row + width - 1, row + width, row + width);
            target = destination + width * height - width;
            row = source + width * height - 2 * width;
            *target = ComputeSobel5Pixel(row, row, row + 1, row + width, row + width + 1, row + width, row + width, row + width + 1);
            target = destination + width * height - 1;
            row = source + width * height - width - 1;
            *target = ComputeSobel5Pixel(row - 1, row, row, row + width - 1, row + width, row + width - 1, row + width, row + width);
            return;
        }
        // A 1x1 image passes its only pixel as all eight neighbours, so both gradients are zero.
        if (width == 1 && height == 1) {
            target = destination;
            row = source;
            *target = ComputeSobel5Pixel(row, row, row, row, row, row, row, row);
            return;
        }
        // A single column of height 2 or more still needs its top and bottom pixels; any middle
        // pixels were written by the single-column pass.
        if (width == 1) {
            target = destination;
            row = source;
            *target = ComputeSobel5Pixel(row, row, row, row, row, row + 1, row + 1, row + 1);
            target = destination + width * height - width;
            row = source + width * height - 2 * width;
            *target = ComputeSobel5Pixel(row, row, row, row + 1, row + 1, row + 1, row + 1, row + 1);
            return;
        }
        // The only case left is a single row of width 2 or more, where just the two end pixels
        // remain to be written.
        target = destination;
        row = source;
        *target = ComputeSobel5Pixel(row, row, row + 1, row, row + 1, row, row, row + 1);
        target = destination + width - 1;
        row = source + width - 1;
        *target = ComputeSobel5Pixel(row - 1, row, row, row - 1, row, row - 1, row, row);
    }

    /// <summary>
    /// Each of the four result bytes is computed on its own from the matching byte of the eight
    /// neighbours, in memory order, so the output keeps the input's channel layout.
    /// </summary>
    private static uint ComputeSobel5Pixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
    {
        uint pixel = 0U;
        byte* channels = (byte*) &pixel;
        for (int channel = 0; channel < 4; channel++) {
            // The vertical gradient weights the lower row minus the upper row as 3, 22, 3. The
            // horizontal gradient weights left minus right the same way, so each absolute value is
            // at most 28*255 = 7140.
            int vertical = -3 * ((byte*) topLeft)[channel] - 22 * ((byte*) top)[channel] - 3 * ((byte*) topRight)[channel]
                + 3 * ((byte*) bottomLeft)[channel] + 22 * ((byte*) bottom)[channel] + 3 * ((byte*) bottomRight)[channel];
            int horizontal = 3 * ((byte*) topLeft)[channel] - 3 * ((byte*) topRight)[channel]
                + 22 * ((byte*) left)[channel] - 22 * ((byte*) right)[channel]
                + 3 * ((byte*) bottomLeft)[channel] - 3 * ((byte*) bottomRight)[channel];
            // Branchless absolute value: sign is -1 for a negative value and 0 otherwise, which
            // selects either the negated value or the original.
            int sign = vertical >> 31;
            vertical = (sign & -vertical | (~sign) & vertical);
            sign = horizontal >> 31;
            horizontal = (sign & -horizontal | (~sign) & horizontal);
            uint magnitude = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
            // Subtraction binds before the shift, so sign is -1 when magnitude is below 65535 and
            // 0 otherwise. For example, 70000 becomes 65535, which keeps the SqrtByteTable index
            // within 0..65535.
            sign = (int) magnitude - 65535 >> 31;
            magnitude = (uint) ((~sign) & 65535) | (uint) sign & magnitude;
            channels[channel] = ImageLookupTables.SqrtByteTable[(int) magnitude];
        }
        return pixel;
    }
}
