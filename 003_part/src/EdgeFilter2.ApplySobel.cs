internal sealed partial class EdgeFilter2
{
    /// <summary>
    /// Computes an edge strength for every pixel of a width-by-height image from byte 3 of its
    /// neighbours and writes it to byte 3 of the matching destination pixel. Interior pixels are
    /// done first, then the side columns, the top and bottom rows, and the corners. At an edge, a
    /// missing neighbour is replaced by the pixel itself or by its own row.
    /// </summary>
    private static unsafe void ApplySobel(int width, int height, uint* source, uint* destination)
    {
        // Only byte 3 of this local is ever written, so every stored output pixel keeps its other
        // three bytes at zero.
        var pixel = 0U;
        var pixelBytes = (byte*)null;
        var output = (uint*)null;
        var top = (byte*)null;
        var middle = (byte*)null;
        var bottom = (byte*)null;
        var rowBytes = 0;
        // Sizes below one and null pointers are rejected before any pointer arithmetic.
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

        pixelBytes = (byte*)(&pixel);
        // Byte stride of one row at four bytes per pixel, used below to step straight down one
        // row.
        rowBytes = width << 2;
        if (width >= 3 && height >= 3)
        {
            // Output starts at pixel (1,1); top, middle and bottom point at column 1 of rows 0, 1
            // and 2, so offsets -4 and 4 reach the left and right neighbours.
            output = destination + width + 1;
            top = (byte*)source + 4;
            middle = top + rowBytes;
            bottom = middle + rowBytes;
            for (var row = 0; row < height - 2; row += 1)
            {
                // Each pass moves all four pointers one pixel right; for width 5, three passes
                // take the output from column 1 to column 3.
                for (var column = 0; column < width - 2; column += 1)
                {
                    *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, -4, 4);
                    *output = pixel;
                    output += 1;
                    top += 4;
                    middle += 4;
                    bottom += 4;
                }

                // Skipping two pixels passes the last column of this row and the first of the
                // next, so every pointer lands on column 1 again.
                output += 2;
                top += 2 * 4;
                middle += 2 * 4;
                bottom += 2 * 4;
            }
        }

        // Left and right columns, rows 1 to height-2; a side offset of 0 makes the missing
        // neighbour column reuse the centre one.
        if (height >= 3)
        {
            if (width >= 2)
            {
                output = destination + width;
                top = (byte*)source;
                middle = top + rowBytes;
                bottom = middle + rowBytes;
                for (var row = 0; row < height - 2; row += 1)
                {
                    *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, 0, 4);
                    *output = pixel;
                    output += width;
                    top += rowBytes;
                    middle += rowBytes;
                    bottom += rowBytes;
                }

                // Right column: output starts at (width-1, 1) and the source pointers at column
                // width-1 of rows 0 to 2.
                output = destination + (width << 1) - 1;
                top = (byte*)(source + width - 1);
                middle = top + rowBytes;
                bottom = middle + rowBytes;
                for (var row = 0; row < height - 2; row += 1)
                {
                    *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, -4, 0);
                    *output = pixel;
                    output += width;
                    top += rowBytes;
                    middle += rowBytes;
                    bottom += rowBytes;
                }
            }
            else
            {
                // With a single column a row is one pixel, so stepping 4 bytes moves down a row;
                // both offsets are 0, so the horizontal gradient is zero here.
                output = destination + 1;
                top = (byte*)source;
                middle = top + 4;
                bottom = middle + 4;
                for (var row = 0; row < height - 2; row += 1)
                {
                    *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, 0, 0);
                    *output = pixel;
                    output += 1;
                    top += 4;
                    middle += 4;
                    bottom += 4;
                }
            }
        }

        if (width >= 3)
        {
            if (height >= 2)
            {
                output = destination + 1;
                top = (byte*)source + 4;
                // Row 0 serves as both upper and middle row, so the vertical gradient compares row
                // 1 against row 0.
                middle = top;
                bottom = top + rowBytes;
                for (var column = 0; column < width - 2; column += 1)
                {
                    *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, -4, 4);
                    *output = pixel;
                    output += 1;
                    top += 4;
                    middle += 4;
                    bottom += 4;
                }

                // Bottom row: output starts at (1, height-1), and the pointers start at column 1
                // of row height-2 with the last row serving as both middle and lower row.
                output = destination + width * height - width + 1;
                top = (byte*)(source + width * height - (width << 1)) + 4;
                middle = top + rowBytes;
                bottom = middle;
                for (var column = 0; column < width - 2; column += 1)
                {
                    *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, -4, 4);
                    *output = pixel;
                    output += 1;
                    top += 4;
                    middle += 4;
                    bottom += 4;
                }
            }
            else
            {
                output = destination + 1;
                top = (byte*)source + 4;
                // With one row, all three row pointers are the same, so the vertical gradient is
                // zero.
                middle = top;
                bottom = top;
                for (var column = 0; column < width - 2; column += 1)
                {
                    *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, -4, 4);
                    *output = pixel;
                    output += 1;
                    top += 4;
                    middle += 4;
                    bottom += 4;
                }
            }
        }

        // Corners clamp both the missing row and the missing column; with both sizes at least 2
        // this writes every pixel not yet done, for example all four pixels of a 2-by-2 image.
        if (width >= 2 && height >= 2)
        {
            output = destination;
            top = (byte*)source;
            middle = top;
            bottom = top + rowBytes;
            *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, 0, 4);
            *output = pixel;
            output = destination + width - 1;
            top = (byte*)(source + width - 1);
            middle = top;
            bottom = top + rowBytes;
            *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, -4, 0);
            *output = pixel;
            output = destination + width * height - width;
            top = (byte*)(source + width * height - (width << 1));
            middle = top + rowBytes;
            bottom = middle;
            *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, 0, 4);
            *output = pixel;
            output = destination + width * height - 1;
            top = (byte*)(source + width * height - width - 1);
            middle = top + rowBytes;
            bottom = middle;
            *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, -4, 0);
            *output = pixel;
            return;
        }

        // A lone pixel uses zero offsets and one row for all three, so both gradients are zero.
        if (width == 1 && height == 1)
        {
            output = destination;
            top = (byte*)source;
            middle = top;
            bottom = top;
            *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, 0, 0);
            *output = pixel;
            return;
        }

        // Single column of height 2 or more: only its first and last pixels remain, since rows 1
        // to height-2 were written above.
        if (width == 1)
        {
            output = destination;
            top = (byte*)source;
            middle = top;
            bottom = top + 4;
            *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, 0, 0);
            *output = pixel;
            // With width 1 this is index height-1, and top points at index height-2.
            output = destination + width * height - width;
            top = (byte*)(source + width * height - (width << 1));
            middle = top + 4;
            bottom = middle;
            *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, 0, 0);
            *output = pixel;
            return;
        }

        // Only a single row of width 2 or more reaches here; its two end pixels are written, the
        // inner ones having been done above.
        output = destination;
        top = (byte*)source;
        middle = top;
        bottom = top;
        *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, 0, 4);
        *output = pixel;
        output = destination + width - 1;
        top = (byte*)(source + width - 1);
        middle = top;
        bottom = top;
        *(pixelBytes + 3) = ComputeEdge(top, middle, bottom, -4, 0);
        *output = pixel;
    }

    /// <summary>
    /// left and right are byte offsets to the neighbouring pixels, -4 and 4, or 0 to reuse the
    /// centre pixel at an image edge; only byte 3 of each pixel is read.
    /// </summary>
    private static unsafe byte ComputeEdge(byte* top, byte* middle, byte* bottom, int left, int right)
    {
        // Lower row minus upper row with weights 3, 22, 3; an upper row of all 10 and a lower row
        // of all 20 gives -280 + 560 = 280, while uniform columns leave gradientX at 0.
        var gradientY = -(top[left + 3] * 3) - top[3] * 22 - top[right + 3] * 3
            + bottom[left + 3] * 3 + bottom[3] * 22 + bottom[right + 3] * 3;
        var gradientX = top[left + 3] * 3 - top[right + 3] * 3
            + middle[left + 3] * 22 - middle[right + 3] * 22
            + bottom[left + 3] * 3 - bottom[right + 3] * 3;
        // Branch-free absolute value: the shift gives -1 for a negative value and 0 otherwise,
        // selecting -g or g; each magnitude is at most 28 × 255 = 7140.
        var mask = gradientY >> 31;
        gradientY = (mask & -gradientY) | (~mask & gradientY);
        mask = gradientX >> 31;
        gradientX = (mask & -gradientX) | (~mask & gradientX);
        uint sum = global::ImageLookupTables.SquareTable[gradientY] + global::ImageLookupTables.SquareTable[gradientX];
        // The shifted difference is -1 when sum is below 65535, which keeps sum, and 0 otherwise,
        // which caps it; for example 70000 becomes 65535, while 100 stays 100.
        mask = (int)sum - 65535 >> 31;
        sum = (uint)(~mask & 65535) | ((uint)mask & sum);
        // The capped sum of the two SquareTable entries indexes SqrtByteTable to give the single
        // output byte.
        return global::ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
