/*
 * Computes a 3x3 edge response from the first byte of every 32-bit pixel and writes it as a grey,
 * opaque pixel. Where a neighbour would fall outside the image, the nearest row or column is
 * reused in its place. FilterPixels walks the image region by region and calls FilterAt once per
 * pixel. The regions are the interior, the side columns, the top and bottom rows, the corners, and
 * one-row or one-column shapes; each call gets pointers to the three lines and byte offsets for
 * the side columns. Results go to a separate buffer, either dst or a pooled block, because src is
 * still read for neighbours, and they are copied back into src when requested or when the pooled
 * block was used. FilterByChannels uses a count argument to choose between this filter and
 * ApplySharpen2.
 */
using System;

internal sealed partial class EdgeFilter
{
    // 3x3 high-pass on the first channel of each pixel, grey output.
    // top, middle and bottom point at the centre column of each row; left and right are byte offsets of the side columns.
    private static unsafe uint FilterAt(byte* top, byte* middle, byte* bottom, int left, int right)
    {
        // l collects the output pixel; its four bytes are written one at a time through bp1, with
        // index 0 at the lowest address.
        uint l = 0u;
        byte* bp1 = (byte*)&l;
        int c = *middle;
        int abs_c_or_255;
        int edge_or_255;

        // Weights the centre by 19 (16c + 4c - c) and subtracts the eight neighbours, so a flat
        // area of value v gives 19v - 8v = 11v; for example, 100 everywhere gives 1100. Where an
        // offset is 0 or two row pointers coincide, the centre or that row is counted again in
        // place of the missing neighbour.
        abs_c_or_255 = -top[left] + -*top + -top[right] + -middle[left] + ((c << 4) + (c << 2) - c) + -middle[right] + -bottom[left] + -*bottom + -bottom[right];
        // Clamps negatives to zero without a branch: for a negative sum, x >> 31 is -1, its
        // complement is 0 and the AND gives 0, while a non-negative sum passes unchanged.
        abs_c_or_255 = (~(abs_c_or_255 >> 31)) & abs_c_or_255;
        // Subtraction binds tighter than the shift, so this mask is -1 when the sum exceeds 2805
        // and 0 otherwise.
        edge_or_255 = 2805 - abs_c_or_255 >> 31;
        // Chooses 2805 when the mask is -1 and keeps the sum otherwise, so the Step11Table index
        // stays within 0..2805; a centre of 255 with all neighbours 0 gives 4845, which is cut to
        // 2805.
        abs_c_or_255 = (~edge_or_255) & abs_c_or_255 | edge_or_255 & 2805;

        bp1[0] = ImageLookupTables.Step11Table[abs_c_or_255];
        bp1[1] = bp1[0];
        bp1[2] = bp1[0];
        bp1[3] = 255;

        return l;
    }

    // 3x3 high-pass, grey output; borders repeat the edge pixels.
    private static unsafe void FilterPixels(int len, int num_lines, uint* src, uint* dst, bool delink)
    {
        int i;
        int y0, x0;
        // row is the byte stride of one line at 4 bytes per pixel, used to step from a line
        // pointer to the next line.
        int row = len << 2;
        int size_dst;
        byte* top;
        uint* wp;
        uint* work;
        PooledBlock cjp_end_a_src = null;

        if (len < 1)
            throw new InvalidArgumentException();

        if (num_lines < 1)
            throw new InvalidArgumentException();

        if (src == null)
            throw new InvalidArgumentException();

        try
        {
            size_dst = len * num_lines;

            if (dst == null)
            {
                // Rounds the byte count size_dst*4 up to a multiple of 4096: a 10x10 image needs
                // 400 bytes, 400 >> 12 << 12 is 0, which differs from 400, so 4096 is requested,
                // while exactly 4096 bytes stays 4096.
                cjp_end_a_src = BlockAllocator.AllocateStandardBytes(((size_dst << 2 >> 12 << 12 == (size_dst << 2)) ? (size_dst << 2) : ((size_dst << 2 >> 12 << 12) + 4096)),
                    false);

                // This throw happens inside the try, so it reaches the caller wrapped in
                // LookupMissException, unlike the argument checks above.
                if (cjp_end_a_src == null)
                    throw new AbortException();

                work = (uint*)cjp_end_a_src.baseAddress;
            }
            else
            {
                work = dst;
            }

            if ((len >= 3) && (num_lines >= 3))  /* the inner part. */
            {
                wp = work + len + 1;
                top = (byte*)(src + 1);

                for (y0 = 0; y0 < (num_lines - 2); y0++)
                {
                    for (x0 = 0; x0 < (len - 2); x0++)
                    {
                        *wp = FilterAt(top, top + row, top + (row << 1), -4, 4);

                        wp++;
                        top += 4;
                    }

                    // Skips the last column of this line and the first column of the next, which
                    // the column passes fill.
                    wp += 2;
                    top += 8;
                }
            }

            if (num_lines >= 3)
            {
                if (len >= 2)
                {
                    /* left column */
                    wp = work + len;
                    top = (byte*)src;

                    for (y0 = 0; y0 < (num_lines - 2); y0++)
                    {
                        *wp = FilterAt(top, top + row, top + (row << 1), 0, 4);

                        wp += len;
                        top += row;
                    }

                    /* right column */
                    wp = work + (len << 1) - 1;
                    top = (byte*)(src + len - 1);

                    for (y0 = 0; y0 < (num_lines - 2); y0++)
                    {
                        *wp = FilterAt(top, top + row, top + (row << 1), -4, 0);

                        wp += len;
                        top += row;
                    }
                }
                else
                {
                    /* single column */
                    wp = work + 1;
                    top = (byte*)src;

                    // With len 1 the line stride is 4 bytes, so top+4 and top+8 are the two lines
                    // below.
                    for (y0 = 0; y0 < (num_lines - 2); y0++)
                    {
                        *wp = FilterAt(top, top + 4, top + 8, 0, 0);

                        wp++;
                        top += 4;
                    }
                }
            }

            if (len >= 3)
            {
                if (num_lines >= 2)
                {
                    /* top row */
                    wp = work + 1;
                    top = (byte*)(src + 1);

                    // The top line is passed as both top and middle, standing in for the missing
                    // line above.
                    for (x0 = 0; x0 < (len - 2); x0++)
                    {
                        *wp = FilterAt(top, top, top + row, -4, 4);

                        wp++;
                        top += 4;
                    }

                    /* bottom row */
                    wp = work + size_dst - len + 1;
                    // For len 4 and 3 lines, size_dst is 12 and 12 - 8 + 1 = 5, which is column 1
                    // of the second-to-last line; the last line is passed as both middle and
                    // bottom.
                    top = (byte*)(src + size_dst - (len << 1) + 1);

                    for (x0 = 0; x0 < (len - 2); x0++)
                    {
                        *wp = FilterAt(top, top + row, top + row, -4, 4);

                        wp++;
                        top += 4;
                    }
                }
                else
                {
                    /* single row */
                    wp = work + 1;
                    top = (byte*)(src + 1);

                    // All three row pointers are the same line, so only the side columns vary.
                    for (x0 = 0; x0 < (len - 2); x0++)
                    {
                        *wp = FilterAt(top, top, top, -4, 4);

                        wp++;
                        top += 4;
                    }
                }
            }

            // Together with the passes above, these branches write every output pixel exactly once
            // for any len and num_lines of at least 1.
            if ((len >= 2) && (num_lines >= 2))
            {
                top = (byte*)src;
                *work = FilterAt(top, top, top + row, 0, 4);

                top = (byte*)(src + len - 1);
                *(work + len - 1) = FilterAt(top, top, top + row, -4, 0);

                top = (byte*)(src + size_dst - (len << 1));
                *(work + size_dst - len) = FilterAt(top, top + row, top + row, 0, 4);

                // src + size_dst - len - 1 is the last pixel of the second-to-last line, so
                // top+row lands on the bottom-right pixel.
                top = (byte*)(src + size_dst - len - 1);
                *(work + size_dst - 1) = FilterAt(top, top + row, top + row, -4, 0);
            }
            else if ((len == 1) && (num_lines == 1))
            {
                // A single pixel is its own neighbour everywhere, giving 19c - 8c = 11c.
                top = (byte*)src;
                *work = FilterAt(top, top, top, 0, 0);
            }
            else if (len == 1)
            {
                top = (byte*)src;
                *work = FilterAt(top, top, top + 4, 0, 0);

                // src + size_dst - 2 is the second-to-last pixel; with len 1 the next line is 4
                // bytes on.
                top = (byte*)(src + size_dst - 2);
                *(work + size_dst - 1) = FilterAt(top, top + 4, top + 4, 0, 0);
            }
            else
            {
                top = (byte*)src;
                *work = FilterAt(top, top, top, 0, 4);

                top = (byte*)(src + len - 1);
                *(work + len - 1) = FilterAt(top, top, top, -4, 0);
            }

            // src is only read above, so the result is copied into it afterwards; with a pooled
            // buffer this copy is the only way the result leaves the method, and with dst given it
            // happens only when delink is set.
            if (delink || (cjp_end_a_src != null))
            {
                for (i = 0; i < size_dst; i++)
                    src[i] = work[i];
            }

            if (cjp_end_a_src != null)
            {
                cjp_end_a_src.Dispose();
                cjp_end_a_src = null;
            }
        }
        catch (System.Exception exc)
        {
            // On any failure, including the allocation abort, the pooled block is released and the
            // original exception is passed to LookupMissException.
            if (cjp_end_a_src != null)
            {
                cjp_end_a_src.Dispose();
                cjp_end_a_src = null;
            }

            throw new LookupMissException(exc);
        }
    }

    private static unsafe void FilterByChannels(int num_junctions, int len, int num_lines, uint* src, uint* dst, bool delink)
    {
        // Only 0, 1 and 2 are accepted; 0 and 1 both go to ApplySharpen2, 2 goes to FilterPixels,
        // and the other arguments are passed on unchanged.
        if ((num_junctions < 0) || (num_junctions > 2))
            throw new InvalidArgumentException();

        switch (num_junctions)
        {
            case 0:
                ApplySharpen2(len, num_lines, src, dst, delink);
                break;
            case 1:
                ApplySharpen2(len, num_lines, src, dst, delink);
                break;
            case 2:
                FilterPixels(len, num_lines, src, dst, delink);
                break;
            default:
                throw new InvalidStateException();
        }
    }
}
