internal sealed partial class EdgeDetector
{
    /// <summary>
    /// Computes one output pixel from the eight neighbours of a 3x3 window, each passed as a
    /// pointer to a 4-byte pixel; the centre pixel is not used. At image borders, callers pass the
    /// same pointer several times so that edge pixels stand in for neighbours outside the image.
    /// </summary>
    private static unsafe uint ComputeEdgePixel5(byte* topLeft, byte* topCenter, byte* topRight,
                                                byte* midLeft, byte* midRight,
                                                byte* bottomLeft, byte* bottomCenter, byte* bottomRight)
    {
        // Only the byte at offset 3 of each pixel is read, and the result goes to that same
        // offset, so the other three bytes of the output stay zero.
        int tl = topLeft[3];
        int tc = topCenter[3];
        int tr = topRight[3];
        int ml = midLeft[3];
        int mr = midRight[3];
        int bl = bottomLeft[3];
        int bc = bottomCenter[3];
        int br = bottomRight[3];

        // Rows and columns are weighted 3, 25, 3: vertical is the bottom row minus the top row,
        // and horizontal is the left column minus the right column. Each magnitude is at most
        // 255*31 = 7905, which bounds the SquareTable index after the absolute value below.
        int vertical = -(tl*3) - tc*25 - tr*3 + bl*3 + bc*25 + br*3;
        int horizontal = tl*3 - tr*3 + ml*25 - mr*25 + bl*3 - br*3;

        // This is an absolute value without branches: sign is -1 for a negative value and 0
        // otherwise, so the masks pick -vertical or vertical. For example, -50 gives sign -1 and a
        // result of 50.
        int sign = vertical >> 31;
        vertical = sign&-vertical | ~sign&vertical;
        sign = horizontal >> 31;
        horizontal = sign&-horizontal | ~sign&horizontal;

        uint sum = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
        // Subtraction binds before the shift, so sign is -1 when sum is below 65535 and 0
        // otherwise. The next line then keeps sum or clamps it to 65535, which keeps the
        // SqrtByteTable index within 0..65535.
        sign = (int) sum - 65535 >> 31;
        sum = (uint) (~sign&65535) | (uint) sign&sum;

        uint pixel = 0;
        ((byte*) &pixel)[3] = ImageLookupTables.SqrtByteTable[(int) sum];
        return pixel;
    }

    /// <summary>
    /// Fills every pixel of target (width*height packed 4-byte pixels, row-major) from source.
    /// Interior, edges and corners are handled in separate passes, and any neighbour outside the
    /// image is replaced by the nearest pixel inside it.
    /// </summary>
    private static unsafe void ApplySobel3(int width, int height, uint* source, uint* target)
    {
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (target == null) throw new InvalidArgumentException();

        // This is the number of bytes per row, used to step the pointers from one row to the next.
        int stride = width << 2;
        uint* output;
        byte* top;
        byte* row;
        byte* bottom;

        if (width >= 3 && height >= 3)
        {
            // The interior pass starts at row 1, column 1; top, row and bottom point to the
            // leftmost pixel of the three rows around it.
            output = target + width + 1;
            top = (byte*) source;
            row = top + stride;
            bottom = row + stride;
            for (var y = 0; y < height - 2; y++)
            {
                for (var x = 0; x < width - 2; x++)
                {
                    *output = ComputeEdgePixel5(top, top + 4, top + 8, row, row + 8, bottom, bottom + 4, bottom + 8);
                    output++;
                    top += 4;
                    row += 4;
                    bottom += 4;
                }
                // After width-2 pixels, skipping 2 more (8 bytes) brings the pointers to column 0
                // and output to column 1 of the next row. For example, width 5 advances 3+2 = 5
                // pixels, one full row.
                output += 2;
                top += 8;
                row += 8;
                bottom += 8;
            }
        }

        if (height >= 3)
        {
            if (width >= 2)
            {
                // The left column covers rows 1 to height-2, and the missing left neighbours reuse
                // each row's column-0 pixel.
                output = target + width;
                top = (byte*) source;
                row = top + stride;
                bottom = row + stride;
                for (var y = 0; y < height - 2; y++)
                {
                    *output = ComputeEdgePixel5(top, top, top + 4, row, row + 4, bottom, bottom, bottom + 4);
                    output += width;
                    top += stride;
                    row += stride;
                    bottom += stride;
                }

                // For the right column, top is moved back 4 bytes to the last pixel of row 0, and
                // the missing right neighbours reuse the last pixel of each row.
                output = target + (width << 1) - 1;
                top = (byte*) (source + width) - 4;
                row = top + stride;
                bottom = row + stride;
                for (var y = 0; y < height - 2; y++)
                {
                    *output = ComputeEdgePixel5(top - 4, top, top, row - 4, row, bottom - 4, bottom, bottom);
                    output += width;
                    top += stride;
                    row += stride;
                    bottom += stride;
                }
            }
            else
            {
                // With a single column the stride is one pixel, so stepping by 4 moves down a row.
                // All three columns are then the same pixel, which makes horizontal zero.
                output = target + 1;
                top = (byte*) source;
                row = top + 4;
                bottom = row + 4;
                for (var y = 0; y < height - 2; y++)
                {
                    *output = ComputeEdgePixel5(top, top, top, row, row, bottom, bottom, bottom);
                    output++;
                    top += 4;
                    row += 4;
                    bottom += 4;
                }
            }
        }

        if (width >= 3)
        {
            if (height >= 2)
            {
                // The top row covers columns 1 to width-2, and the missing row above is replaced
                // by row 0 itself.
                output = target + 1;
                row = (byte*) source;
                bottom = row + stride;
                for (var x = 0; x < width - 2; x++)
                {
                    *output = ComputeEdgePixel5(row, row + 4, row + 8, row, row + 8, bottom, bottom + 4, bottom + 8);
                    output++;
                    row += 4;
                    bottom += 4;
                }

                // For the bottom row, top starts at the second-to-last row, and the missing row
                // below reuses the last row.
                output = target + width*height - width + 1;
                top = (byte*) (source + width*height - (width << 1));
                row = top + stride;
                for (var x = 0; x < width - 2; x++)
                {
                    *output = ComputeEdgePixel5(top, top + 4, top + 8, row, row + 8, row, row + 4, row + 8);
                    output++;
                    top += 4;
                    row += 4;
                }
            }
            else
            {
                // With a single row, all three rows are row 0, so vertical is zero.
                output = target + 1;
                row = (byte*) source;
                for (var x = 0; x < width - 2; x++)
                {
                    *output = ComputeEdgePixel5(row, row + 4, row + 8, row, row + 8, row, row + 4, row + 8);
                    output++;
                    row += 4;
                }
            }
        }

        // Each corner has two repeated sides. Together with the passes above, this covers every
        // pixel; for example, a 2x3 image gets its two middle-row pixels from the column passes
        // and its four corners here.
        if (width >= 2 && height >= 2)
        {
            output = target;
            row = (byte*) source;
            bottom = row + stride;
            *output = ComputeEdgePixel5(row, row, row + 4, row, row + 4, bottom, bottom, bottom + 4);

            output = target + width - 1;
            row = (byte*) (source + width) - 4;
            bottom = row + stride;
            *output = ComputeEdgePixel5(row - 4, row, row, row - 4, row, bottom - 4, bottom, bottom);

            output = target + width*height - width;
            top = (byte*) (source + width*height - (width << 1));
            row = top + stride;
            *output = ComputeEdgePixel5(top, top, top + 4, row, row + 4, row, row, row + 4);

            output = target + width*height - 1;
            top = (byte*) (source + width*height - width) - 4;
            row = top + stride;
            *output = ComputeEdgePixel5(top - 4, top, top, row - 4, row, row - 4, row, row);
            return;
        }

        // A lone pixel is its own neighbour on every side, so both gradients are zero.
        if (width == 1 && height == 1)
        {
            row = (byte*) source;
            *target = ComputeEdgePixel5(row, row, row, row, row, row, row, row);
            return;
        }

        // With one column and two or more rows, only the top and bottom pixels remain; the middle
        // ones came from the single-column pass.
        if (width == 1)
        {
            output = target;
            row = (byte*) source;
            bottom = row + 4;
            *output = ComputeEdgePixel5(row, row, row, row, row, bottom, bottom, bottom);

            output = target + width*height - width;
            top = (byte*) (source + width*height - (width << 1));
            row = top + 4;
            *output = ComputeEdgePixel5(top, top, top, row, row, row, row, row);
            return;
        }

        // What remains is one row of at least two pixels: only its two end pixels, since the
        // middle ones came from the single-row pass.
        output = target;
        row = (byte*) source;
        *output = ComputeEdgePixel5(row, row, row + 4, row, row + 4, row, row, row + 4);

        output = target + width - 1;
        row = (byte*) (source + width) - 4;
        *output = ComputeEdgePixel5(row - 4, row, row, row - 4, row, row - 4, row, row);
    }
}
