internal sealed unsafe partial class SobelFilter
{
    /// <summary>
    /// Fills each of the pic_width*pic_height pixels of p_dest from p_source, a separate buffer of
    /// the same size. Neighbours outside the image are replaced by repeating the nearest row or
    /// column, so the interior, side columns, top and bottom rows and corners each get their own
    /// pass with clamped indices.
    /// </summary>
    private static unsafe void ApplySobelEdges3(int pic_width, int pic_height, uint* p_source, uint* p_dest)
    {
        uint* p_dest_cur;
        uint* row_top;
        uint* row_mid;
        uint* row_bottom;

        // Rejects an empty size or a null buffer before anything is written.
        if (pic_width < 1 || pic_height < 1 || p_source == null || p_dest == null)
        {
            throw new InvalidArgumentException();
        }

        // inner area
        if (pic_width >= 3 && pic_height >= 3)
        {
            // Output starts at row 1, column 1, while row_top points at source row y, the row
            // above the output row.
            p_dest_cur = p_dest + pic_width + 1;
            row_top = p_source;
            for (int y = 0; y < pic_height - 2; y++)
            {
                row_mid = row_top + pic_width;
                row_bottom = row_mid + pic_width;
                for (int x = 0; x < pic_width - 2; x++)
                {
                    *p_dest_cur = SobelPixel(row_top, row_mid, row_bottom, x, x + 1, x + 2);
                    ++p_dest_cur;
                }
                // Skips the right border pixel of this row and the left border pixel of the next.
                // For width 5, columns 1 to 3 are written, the pointer sits at column 4, and
                // adding 2 lands on column 1 of the next row.
                p_dest_cur += 2;
                row_top += pic_width;
            }
        }

        // left and right columns
        if (pic_height >= 3)
        {
            if (pic_width >= 2)
            {
                p_dest_cur = p_dest + pic_width;
                row_top = p_source;
                for (int y = 0; y < pic_height - 2; y++)
                {
                    row_mid = row_top + pic_width;
                    row_bottom = row_mid + pic_width;
                    *p_dest_cur = SobelPixel(row_top, row_mid, row_bottom, 0, 0, 1);
                    p_dest_cur += pic_width;
                    row_top += pic_width;
                }

                // Twice the width minus one is the last column of row 1; for width 5 that is index
                // 9.
                p_dest_cur = p_dest + (pic_width << 1) - 1;
                row_top = p_source;
                for (int y = 0; y < pic_height - 2; y++)
                {
                    row_mid = row_top + pic_width;
                    row_bottom = row_mid + pic_width;
                    *p_dest_cur = SobelPixel(row_top, row_mid, row_bottom, pic_width - 2, pic_width - 1, pic_width - 1);
                    p_dest_cur += pic_width;
                    row_top += pic_width;
                }
            }
            else
            {
                // single column
                p_dest_cur = p_dest + 1;
                // With one column each source row is a single pixel, so p_source + y is row y
                // itself.
                for (int y = 0; y < pic_height - 2; y++)
                {
                    *p_dest_cur = SobelPixel(p_source + y, p_source + y + 1, p_source + y + 2, 0, 0, 0);
                    ++p_dest_cur;
                }
            }
        }

        // top and bottom rows
        if (pic_width >= 3)
        {
            if (pic_height >= 2)
            {
                p_dest_cur = p_dest + 1;
                row_bottom = p_source + pic_width;
                for (int x = 0; x < pic_width - 2; x++)
                {
                    *p_dest_cur = SobelPixel(p_source, p_source, row_bottom, x, x + 1, x + 2);
                    ++p_dest_cur;
                }

                row_top = p_source + pic_width * (pic_height - 2);
                row_mid = row_top + pic_width;
                p_dest_cur = p_dest + pic_width * (pic_height - 1) + 1;
                for (int x = 0; x < pic_width - 2; x++)
                {
                    *p_dest_cur = SobelPixel(row_top, row_mid, row_mid, x, x + 1, x + 2);
                    ++p_dest_cur;
                }
            }
            else
            {
                // single row
                p_dest_cur = p_dest + 1;
                for (int x = 0; x < pic_width - 2; x++)
                {
                    *p_dest_cur = SobelPixel(p_source, p_source, p_source, x, x + 1, x + 2);
                    ++p_dest_cur;
                }
            }
        }

        // corners
        if (pic_width >= 2 && pic_height >= 2)
        {
            row_bottom = p_source + pic_width;
            p_dest[0] = SobelPixel(p_source, p_source, row_bottom, 0, 0, 1);
            p_dest[pic_width - 1] = SobelPixel(p_source, p_source, row_bottom, pic_width - 2, pic_width - 1, pic_width - 1);

            row_top = p_source + pic_width * (pic_height - 2);
            row_mid = row_top + pic_width;
            p_dest[pic_width * (pic_height - 1)] = SobelPixel(row_top, row_mid, row_mid, 0, 0, 1);
            p_dest[pic_width * pic_height - 1] = SobelPixel(row_top, row_mid, row_mid, pic_width - 2, pic_width - 1, pic_width - 1);
            // The earlier passes plus these four corners cover every pixel, so the cases below are
            // skipped.
            return;
        }

        if (pic_width == 1 && pic_height == 1)
        {
            *p_dest = SobelPixel(p_source, p_source, p_source, 0, 0, 0);
            return;
        }

        if (pic_width == 1)
        {
            // Width 1 and height at least 2: these are the column's end pixels, because the
            // single-column pass wrote the ones between.
            p_dest[0] = SobelPixel(p_source, p_source, p_source + 1, 0, 0, 0);
            row_top = p_source + pic_height - 2;
            row_mid = row_top + 1;
            p_dest[pic_height - 1] = SobelPixel(row_top, row_mid, row_mid, 0, 0, 0);
            return;
        }

        // single row, end pixels
        p_dest[0] = SobelPixel(p_source, p_source, p_source, 0, 0, 1);
        p_dest[pic_width - 1] = SobelPixel(p_source, p_source, p_source, pic_width - 2, pic_width - 1, pic_width - 1);
    }

    // Edge value of one pixel from its 3x3 neighbourhood; the strongest of the straight
    // and the diagonal gradient magnitude is kept per channel.
    private static unsafe uint SobelPixel(uint* row_top, uint* row_mid, uint* row_bottom, int left, int center, int right)
    {
        uint result = 0;
        // Writing through addr_result byte by byte computes each of the four 8-bit channels of the
        // packed pixel independently.
        byte* addr_result = (byte*)&result;

        byte* tl = (byte*)(row_top + left);
        byte* tc = (byte*)(row_top + center);
        byte* tr = (byte*)(row_top + right);
        byte* ml = (byte*)(row_mid + left);
        byte* mr = (byte*)(row_mid + right);
        byte* bl = (byte*)(row_bottom + left);
        byte* bc = (byte*)(row_bottom + center);
        byte* br = (byte*)(row_bottom + right);

        // The center pixel has weight zero in all four kernels, so it is never read.
        for (int c = 0; c < 4; c++)
        {
            // straight gradients
            int grad_Sum_x = -3 * tl[c] - 9 * tc[c] - 3 * tr[c] + 3 * bl[c] + 9 * bc[c] + 3 * br[c];
            int grad_Sum_y = 3 * tl[c] - 3 * tr[c] + 9 * ml[c] - 9 * mr[c] + 3 * bl[c] - 3 * br[c];
            byte straight = EdgeStrength(grad_Sum_x, grad_Sum_y);

            // diagonal gradients
            grad_Sum_x = -9 * tl[c] - 3 * tc[c] - 3 * ml[c] + 3 * mr[c] + 3 * bc[c] + 9 * br[c];
            grad_Sum_y = -3 * tc[c] - 9 * tr[c] + 3 * ml[c] - 3 * mr[c] + 9 * bl[c] + 3 * bc[c];
            byte diagonal = EdgeStrength(grad_Sum_x, grad_Sum_y);

            addr_result[c] = straight < diagonal ? diagonal : straight;
        }
        return result;
    }

    private static byte EdgeStrength(int grad_Sum_x, int grad_Sum_y)
    {
        // The sums become table indices, so they are made non-negative first, giving 0 to 3825 for
        // any byte input.
        if (grad_Sum_x < 0)
        {
            grad_Sum_x = -grad_Sum_x;
        }
        if (grad_Sum_y < 0)
        {
            grad_Sum_y = -grad_Sum_y;
        }

        uint sum = (uint)(ImageLookupTables.SquareTable[grad_Sum_x] + ImageLookupTables.SquareTable[grad_Sum_y]);
        // Clamping keeps the index into SqrtByteTable at most 65535 however large the summed table
        // values get.
        if ((int)sum >= 65535)
        {
            sum = 65535;
        }
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
