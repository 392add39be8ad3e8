/*
 * Computes an edge-strength image from a buffer of 32-bit pixels, using only the byte at offset 3
 * of each pixel. ApplySobelFilter2 walks a 3×3 neighbourhood of eight byte pointers over the
 * source and hands it to ComputeEdge. ComputeEdge measures an axis-aligned and a diagonal gradient
 * pair through GradientLength and keeps the larger result. The interior is processed first, then
 * the border columns and rows, then the corners. On the border, missing neighbours are replaced by
 * repeating the nearest real row or column, so every output pixel is written exactly once.
 */
using System;

internal sealed unsafe partial class SobelEdgeFilter2
{
    /// <param name="w">bmpのWidth</param>
    /// <param name="h">bmpのheight</param>
    /// <param name="imagePtr">srcのポインタ</param>
    /// <param name="resPtr">dstのポインタ</param>
    private static unsafe void ApplySobelFilter2(int w, int h, uint* imagePtr, uint* resPtr)
    {
        // The pointer names are column then row: p1x is the left column, p3x the right, and
        // px1/px3 the top and bottom rows. p22 is the centre and is never read by ComputeEdge.
        // Both buffers are treated as w*h contiguous pixels with no row padding.
        uint current = 0;
        byte* cur_ptr, p11, p12, p13, p21, p22, p23, p31, p32, p33;
        uint* res_ptr;

        // Zero or negative sizes and null buffers are rejected before any pointer is formed.
        if (w < 1) throw new InvalidArgumentException();
        if (h < 1) throw new InvalidArgumentException();
        if (unchecked((IntPtr)imagePtr == IntPtr.Zero)) throw new InvalidArgumentException();
        if (unchecked((IntPtr)resPtr == IntPtr.Zero)) throw new InvalidArgumentException();

        // cur_ptr aliases the bytes of current. Only byte 3 is ever written, so each output pixel
        // carries the edge value at offset 3 and zero in its other three bytes.
        cur_ptr = (byte*)&current;

        if (w >= 3 && h >= 3)
        {
            // Output starts at pixel (1,1). The window's top-left is source pixel (0,0), and w<<2
            // is one row in bytes.
            res_ptr = resPtr + w + 1;
            p11 = (byte*)imagePtr;
            p12 = p11 + (w << 2);
            p13 = p12 + (w << 2);
            p21 = p11 + 4;
            p22 = p12 + 4;
            p23 = p13 + 4;
            p31 = p21 + 4;
            p32 = p22 + 4;
            p33 = p23 + 4;
            for (int i = 0; i < h - 2; i++)
            {
                for (int j = 0; j < w - 2; j++)
                {
                    cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
                    *res_ptr = current;
                    res_ptr++;
                    p11 += 4;
                    p12 += 4;
                    p13 += 4;
                    p21 += 4;
                    p22 += 4;
                    p23 += 4;
                    p31 += 4;
                    p32 += 4;
                    p33 += 4;
                }
                // After a row, the last column and the next row's first column are skipped, which
                // is two pixels or 8 bytes. Example: with w=5 the inner loop writes x=1..3 and
                // stops at x=4, and +2 lands on x=1 of the next row.
                res_ptr += 2;
                p11 += 8;
                p12 += 8;
                p13 += 8;
                p21 += 8;
                p22 += 8;
                p23 += 8;
                p31 += 8;
                p32 += 8;
                p33 += 8;
            }
        }

        if (h >= 3)
        {
            if (w >= 2)
            {
                // Left border column, rows 1..h-2, starting at pixel (0,1). The missing left
                // neighbours are replaced by the centre column (p2x = p1x).
                res_ptr = resPtr + w;
                p11 = (byte*)imagePtr;
                p12 = p11 + (w << 2);
                p13 = p12 + (w << 2);
                p21 = p11;
                p22 = p12;
                p23 = p13;
                p31 = p21 + 4;
                p32 = p22 + 4;
                p33 = p23 + 4;
                for (int i = 0; i < h - 2; i++)
                {
                    cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
                    *res_ptr = current;
                    res_ptr += w;
                    // All three window rows move down one image row. The centre and right columns
                    // are then re-derived from the left one.
                    p11 += w << 2;
                    p12 += w << 2;
                    p13 += w << 2;
                    p21 = p11;
                    p22 = p12;
                    p23 = p13;
                    p31 = p21 + 4;
                    p32 = p22 + 4;
                    p33 = p23 + 4;
                }

                // Right border column, rows 1..h-2, starting at pixel (w-1,1). imagePtr + w is the
                // start of row 1, and minus 4 bytes is the last pixel of row 0. The right column
                // repeats the centre column.
                res_ptr = resPtr + (w << 1) - 1;
                p31 = (byte*)(imagePtr + w) - 4;
                p32 = p31 + (w << 2);
                p33 = p32 + (w << 2);
                p21 = p31;
                p22 = p32;
                p23 = p33;
                p11 = p21 - 4;
                p12 = p22 - 4;
                p13 = p23 - 4;
                for (int i = 0; i < h - 2; i++)
                {
                    cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
                    *res_ptr = current;
                    res_ptr += w;
                    p31 += w << 2;
                    p32 += w << 2;
                    p33 += w << 2;
                    p21 = p31;
                    p22 = p32;
                    p23 = p33;
                    p11 = p21 - 4;
                    p12 = p22 - 4;
                    p13 = p23 - 4;
                }
            }
            else
            {
                // With w == 1 a row is a single pixel, so +4 bytes moves down one row. All three
                // columns are the same pixel.
                res_ptr = resPtr + 1;
                p11 = (byte*)imagePtr;
                p12 = p11 + 4;
                p13 = p12 + 4;
                p21 = p11;
                p22 = p12;
                p23 = p13;
                p31 = p21;
                p32 = p22;
                p33 = p23;
                for (int i = 0; i < h - 2; i++)
                {
                    cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
                    *res_ptr = current;
                    res_ptr++;
                    p11 += 4;
                    p12 += 4;
                    p13 += 4;
                    p21 = p11;
                    p22 = p12;
                    p23 = p13;
                    p31 = p21;
                    p32 = p22;
                    p33 = p23;
                }
            }
        }

        if (w >= 3)
        {
            if (h >= 2)
            {
                // Top border row, columns 1..w-2. The top window row repeats image row 0 (p12 =
                // p11) because no row exists above it.
                res_ptr = resPtr + 1;
                p11 = (byte*)imagePtr;
                p12 = p11;
                p13 = p12 + (w << 2);
                p21 = p11 + 4;
                p22 = p21;
                p23 = p13 + 4;
                p31 = p21 + 4;
                p32 = p31;
                p33 = p23 + 4;
                for (int i = 0; i < w - 2; i++)
                {
                    cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
                    *res_ptr = current;
                    res_ptr++;
                    p11 += 4;
                    p12 = p11;
                    p13 += 4;
                    p21 = p11 + 4;
                    p22 = p21;
                    p23 = p13 + 4;
                    p31 = p21 + 4;
                    p32 = p31;
                    p33 = p23 + 4;
                }
                // Bottom border row starts at pixel (1,h-1). The window uses rows h-2 and h-1, and
                // the missing row below repeats h-1.
                res_ptr = resPtr + w * h - w + 1;
                p11 = (byte*)(imagePtr + w * h - (w << 1));
                p12 = p11 + (w << 2);
                p13 = p12;
                p21 = p11 + 4;
                p22 = p12 + 4;
                p23 = p22;
                p31 = p21 + 4;
                p32 = p22 + 4;
                p33 = p32;
                for (int i = 0; i < w - 2; i++)
                {
                    cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
                    *res_ptr = current;
                    res_ptr++;
                    p11 += 4;
                    p12 += 4;
                    p13 = p12;
                    p21 = p11 + 4;
                    p22 = p12 + 4;
                    p23 = p22;
                    p31 = p21 + 4;
                    p32 = p22 + 4;
                    p33 = p32;
                }
            }
            else
            {
                // With h == 1 all three window rows are image row 0, so only horizontal
                // differences can be non-zero.
                res_ptr = resPtr + 1;
                p11 = (byte*)imagePtr;
                p12 = p11;
                p13 = p12;
                p21 = p11 + 4;
                p22 = p21;
                p23 = p22;
                p31 = p21 + 4;
                p32 = p31;
                p33 = p32;
                for (int i = 0; i < w - 2; i++)
                {
                    cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
                    *res_ptr = current;
                    res_ptr++;
                    p11 += 4;
                    p12 = p11;
                    p13 = p12;
                    p21 = p11 + 4;
                    p22 = p21;
                    p23 = p22;
                    p31 = p21 + 4;
                    p32 = p31;
                    p33 = p32;
                }
            }
        }

        // Corners are computed one at a time, with both the missing row and the missing column
        // repeated. The early return skips the thin-image cases below, which need w or h equal to
        // 1.
        if (w >= 2 && h >= 2)
        {
            res_ptr = resPtr;
            p11 = (byte*)imagePtr;
            p12 = p11;
            p13 = p12 + (w << 2);
            p21 = p11;
            p22 = p21;
            p23 = p13;
            p31 = p21 + 4;
            p32 = p31;
            p33 = p23 + 4;
            cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
            *res_ptr = current;

            // Top-right corner: p31 is the last pixel of row 0, and the left column is one pixel
            // further left.
            res_ptr = resPtr + w - 1;
            p31 = (byte*)(imagePtr + w) - 4;
            p32 = p31;
            p33 = p32 + (w << 2);
            p21 = p31;
            p22 = p21;
            p23 = p33;
            p11 = p21 - 4;
            p12 = p11;
            p13 = p23 - 4;
            cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
            *res_ptr = current;

            // Bottom-left corner: p11 is the start of row h-2, and p12 is the start of the last
            // row.
            res_ptr = resPtr + w * h - w;
            p11 = (byte*)(imagePtr + w * h - (w << 1));
            p12 = p11 + (w << 2);
            p13 = p12;
            p21 = p11;
            p22 = p12;
            p23 = p22;
            p31 = p21 + 4;
            p32 = p22 + 4;
            p33 = p32;
            cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
            *res_ptr = current;

            // Bottom-right corner: imagePtr + w*h - w is the start of the last row, so minus 4
            // bytes is the last pixel of row h-2.
            res_ptr = resPtr + w * h - 1;
            p31 = (byte*)(imagePtr + w * h - w) - 4;
            p32 = p31 + (w << 2);
            p33 = p32;
            p21 = p31;
            p22 = p32;
            p23 = p22;
            p11 = p21 - 4;
            p12 = p22 - 4;
            p13 = p12;
            cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
            *res_ptr = current;
            return;
        }

        // A single pixel: all eight pointers are the same, so every difference in ComputeEdge is
        // zero.
        if (w == 1 && h == 1)
        {
            res_ptr = resPtr;
            p11 = (byte*)imagePtr;
            p12 = p11;
            p13 = p12;
            p21 = p11;
            p22 = p21;
            p23 = p22;
            p31 = p21;
            p32 = p31;
            p33 = p32;
            cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
            *res_ptr = current;
            return;
        }

        // w == 1 and h >= 2: only the top and bottom pixels remain. Any middle ones were written
        // by the single-column loop above.
        if (w == 1)
        {
            res_ptr = resPtr;
            p11 = (byte*)imagePtr;
            p12 = p11;
            p13 = p12 + 4;
            p21 = p11;
            p22 = p21;
            p23 = p13;
            p31 = p21;
            p32 = p31;
            p33 = p23;
            cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
            *res_ptr = current;

            res_ptr = resPtr + w * h - w;
            // imagePtr + h - 2 is the second-to-last row, and +4 bytes is the last row, which is
            // repeated below itself.
            p11 = (byte*)(imagePtr + w * h - (w << 1));
            p12 = p11 + 4;
            p13 = p12;
            p21 = p11;
            p22 = p12;
            p23 = p22;
            p31 = p21;
            p32 = p22;
            p33 = p32;
            cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
            *res_ptr = current;
            return;
        }

        // The only case left is h == 1 with w >= 2, so this block writes the left end and the
        // right end. Any pixels between them were written by the single-row loop.
        res_ptr = resPtr;
        p11 = (byte*)imagePtr;
        p12 = p11;
        p13 = p12;
        p21 = p11;
        p22 = p21;
        p23 = p22;
        p31 = p21 + 4;
        p32 = p31;
        p33 = p32;
        cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
        *res_ptr = current;

        res_ptr = resPtr + w - 1;
        p31 = (byte*)(imagePtr + w) - 4;
        p32 = p31;
        p33 = p32;
        p21 = p31;
        p22 = p21;
        p23 = p22;
        p11 = p21 - 4;
        p12 = p11;
        p13 = p12;
        cur_ptr[3] = ComputeEdge(p11, p12, p13, p21, p23, p31, p32, p33);
        *res_ptr = current;
    }

    /// <summary>
    /// Returns the larger of two gradient lengths. The first pair is bottom-row sum minus top-row
    /// sum, and left-column sum minus right-column sum, each neighbour weighted 1. The second pair
    /// is the same idea turned 45°. Every component lies in -765..765.
    /// </summary>
    private static unsafe byte ComputeEdge(byte* p11, byte* p12, byte* p13, byte* p21, byte* p23, byte* p31, byte* p32, byte* p33)
    {
        byte btmp = GradientLength(
            -p11[3] - p21[3] - p31[3] + p13[3] + p23[3] + p33[3],
            p11[3] - p31[3] + p12[3] - p32[3] + p13[3] - p33[3]);
        // The first diagonal component subtracts the top-left three pixels (p11, p21, p12) from
        // the bottom-right three. The second uses the opposite corners.
        byte diagonal = GradientLength(
            -p11[3] - p21[3] - p12[3] + p32[3] + p23[3] + p33[3],
            -p21[3] - p31[3] + p12[3] - p32[3] + p13[3] + p23[3]);
        // sign is -1 only when btmp < diagonal, so the mask picks diagonal in that case and btmp
        // otherwise. Example: btmp 40 and diagonal 90 give sign -1, which returns 90.
        int sign = (btmp - diagonal) >> 31;
        return (byte)((~sign & btmp) | (sign & diagonal));
    }

    /// <summary>
    /// Takes both components' absolute values without branching, then looks up and adds their
    /// SquareTable entries. The sum is clamped to 65535 and used as the SqrtByteTable index, so
    /// SquareTable needs at least 766 entries and SqrtByteTable 65536.
    /// </summary>
    private static byte GradientLength(int itmp1, int itmp2)
    {
        // x >> 31 is -1 for negative x and 0 otherwise, so the mask selects -x or x. Example: -300
        // gives 300.
        int sign = itmp1 >> 31;
        itmp1 = (sign & -itmp1) | (~sign & itmp1);
        sign = itmp2 >> 31;
        itmp2 = (sign & -itmp2) | (~sign & itmp2);
        uint sum = ImageLookupTables.SquareTable[itmp1] + ImageLookupTables.SquareTable[itmp2];
        // The sum is clamped so it never indexes past 65535. Example: 70000 gives
        // (70000-65535)>>31 = 0, so the result becomes 65535, while 1000 stays 1000.
        sign = ((int)sum - 65535) >> 31;
        sum = (uint)(~sign & 65535) | ((uint)sign & sum);
        return ImageLookupTables.SqrtByteTable[(int)sum];
    }
}
