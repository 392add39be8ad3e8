/// <summary> Sobel filter computing the gradient magnitude of each channel
///
/// </summary>
internal sealed partial class SobelFilter
{
    /// <summary>
    /// Computes, for every pixel of a 4-byte-per-pixel image, an edge strength for each of its four
    /// bytes from the 3x3 neighbourhood around it, writing one 4-byte result per pixel into a
    /// second buffer of the same size. SobelPixel combines eight neighbour pointers with weights 3
    /// and 12 into a vertical and a horizontal difference per byte, then maps their magnitudes
    /// through ImageLookupTables to one byte. ApplySobel2 checks sizes and pointers, slides a
    /// nine-pointer window over the interior, and then handles the left and right columns, the top
    /// and bottom rows and the corners separately, repeating the nearest edge pixel wherever the
    /// window would leave the image. Each destination pixel is written exactly once, and widths or
    /// heights of 1 or 2 get their own pointer setups.
    /// </summary>
    private static unsafe uint SobelPixel(byte* dp00, byte* dp01, byte* dp02, byte* dp10, byte* dp12, byte* dp20, byte* dp21, byte* dp22)
    {
        uint     uint_t = 0;
        // The four channel results are packed into uint_t through this byte pointer, so output
        // byte c lands at the same memory offset as byte c of each source pixel.
        byte*    nsp    = (byte*) &uint_t;

        // Each of the four bytes of a pixel is filtered on its own; the centre pixel is not passed
        // in because its weight is zero in both directions.
        for (int c = 0; c < 4; c++)
        {
            // Vertical difference, bottom row minus top row, with the shifts giving weight 3 to
            // corners and 12 to the middle: a top row of 0s and a bottom row of 10s gives 3*10 +
            // 12*10 + 3*10 = 180. The magnitude is at most 18*255 = 4590.
            int num1 = -((dp00[c] << 1) + dp00[c]) -
                        ((dp01[c] << 3) + (dp01[c] << 2)) -
                        ((dp02[c] << 1) + dp02[c]) +
                        ((dp20[c] << 1) + dp20[c]) +
                        ((dp21[c] << 3) + (dp21[c] << 2)) +
                        ((dp22[c] << 1) + dp22[c]);
            // Horizontal difference, left column minus right column, with the same 3/12/3 weights;
            // when both columns point at the same pixels, as for width-1 images, it is 0.
            int num2 = (dp00[c] << 1) + dp00[c] -
                        ((dp02[c] << 1) + dp02[c]) +
                        ((dp10[c] << 3) + (dp10[c] << 2)) -
                        ((dp12[c] << 3) + (dp12[c] << 2)) +
                        ((dp20[c] << 1) + dp20[c]) -
                        ((dp22[c] << 1) + dp22[c]);
            // Only magnitudes are kept, so the sign and thus the edge direction is dropped and the
            // SquareTable index stays within 0..4590.
            if (num1 < 0)
                num1 = -num1;
            if (num2 < 0)
                num2 = -num2;
            uint sum = ImageLookupTables.SquareTable[num1] + ImageLookupTables.SquareTable[num2];
            // The sum is capped at 65535 before it is used as an index into SqrtByteTable.
            if (sum > 65535)
                sum = 65535;
            // The capped sum is mapped to one byte and stored as channel c of the result.
            nsp[c] = ImageLookupTables.SqrtByteTable[(int) sum];
        }

        return uint_t;
    }

    private static unsafe void ApplySobel2(int iwp, int ihp, uint* dpp, uint* dfp)
    {
        uint*    df     = null;

        // The window is named dp<row><column>, each pointer stepping 4 bytes per pixel; dp11 is
        // the centre and is moved along but never read.
        byte* dp00 = null, dp01 = null, dp02 = null;
        byte* dp10 = null, dp11 = null, dp12 = null;
        byte* dp20 = null, dp21 = null, dp22 = null;

        // Width and height are in pixels and must be at least 1; both buffers must hold iwp*ihp
        // four-byte pixels.
        if (iwp < 1)
            throw new InvalidArgumentException();
        if (ihp < 1)
            throw new InvalidArgumentException();
        if (dpp == null)
            throw new InvalidArgumentException();
        if (dfp == null)
            throw new InvalidArgumentException();

        // Interior pass: only pixels with a full neighbourhood, rows and columns 1 to size-2.
        if (iwp >= 3 && ihp >= 3)
        {
            // Output starts at row 1, column 1, the centre of the first window whose top-left is
            // the first source pixel.
            df  = dfp + iwp + 1;
            dp00 = (byte*) dpp;
            // iwp << 2 is the row stride in bytes, 20 for a width of 5.
            dp10 = dp00 + (iwp << 2);
            dp20 = dp10 + (iwp << 2);
            dp01 = dp00 + 4;
            dp11 = dp10 + 4;
            dp21 = dp20 + 4;
            dp02 = dp01 + 4;
            dp12 = dp11 + 4;
            dp22 = dp21 + 4;

            for (int j = 0; j < ihp - 2; j++)
            {
                for (int i = 0; i < iwp - 2; i++)
                {
                    *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);
                    df = df + 1;
                    dp00 = dp00 + 4;
                    dp01 = dp01 + 4;
                    dp02 = dp02 + 4;
                    dp10 = dp10 + 4;
                    dp11 = dp11 + 4;
                    dp12 = dp12 + 4;

                    dp20 = dp20 + 4;
                    dp21 = dp21 + 4;
                    dp22 = dp22 + 4;
                }

                // After iwp-2 outputs, df sits at column iwp-1 and dp00 at column iwp-2; stepping
                // two more pixels (8 source bytes) puts df on column 1 and dp00 on column 0 of the
                // next row. For width 5, dp00 goes from column 3 to column 5, which is column 0 of
                // the next row.
                df = df + 2;

                dp00 = dp00 + 8;
                dp01 = dp01 + 8;
                dp02 = dp02 + 8;
                dp10 = dp10 + 8;
                dp11 = dp11 + 8;
                dp12 = dp12 + 8;
                dp20 = dp20 + 8;
                dp21 = dp21 + 8;
                dp22 = dp22 + 8;
            }

        }

        // Left and right columns, rows 1 to ihp-2, which need three rows; a missing left or right
        // neighbour is replaced by the edge pixel itself.
        if (ihp >= 3)
        {
            if (iwp >= 2)
            {
                df = dfp + iwp;

                dp00 = (byte*) dpp;
                dp10 = dp00 + (iwp << 2);
                dp20 = dp10 + (iwp << 2);
                // Column -1 is clamped to column 0, so the left and middle window columns share
                // column 0 and column 1 is the right side.
                dp01 = dp00;
                dp11 = dp10;
                dp21 = dp20;
                dp02 = dp01 + 4;
                dp12 = dp11 + 4;
                dp22 = dp21 + 4;

                for (int j = 0; j < ihp - 2; j++)
                {
                    *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

                    // Stepping one whole row moves df and the window down by iwp pixels.
                    df = df + iwp;
                    dp00 = dp00 + (iwp << 2);
                    dp10 = dp10 + (iwp << 2);
                    dp20 = dp20 + (iwp << 2);

                    dp01 = dp00;
                    dp11 = dp10;
                    dp21 = dp20;
                    dp02 = dp01 + 4;
                    dp12 = dp11 + 4;
                    dp22 = dp21 + 4;
                }

                // Right column: df is row 1, last column, and dp02 is the last pixel of row 0,
                // found as the end of row 0 minus 4 bytes.
                df = dfp + (iwp << 1) - 1;
                dp02 = (byte*) (dpp + iwp) - 4;
                dp12 = dp02 + (iwp << 2);
                dp22 = dp12 + (iwp << 2);

                // Column iwp is clamped to iwp-1, so the middle and right window columns share the
                // last pixel and dp00 is the one before it.
                dp01 = dp02;
                dp11 = dp12;
                dp21 = dp22;
                dp00 = dp01 - 4;
                dp10 = dp11 - 4;
                dp20 = dp21 - 4;

                for (int j = 0; j < ihp - 2; j++)
                {
                    *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

                    df = df + iwp;
                    dp02 = dp02 + (iwp << 2);
                    dp12 = dp12 + (iwp << 2);
                    dp22 = dp22 + (iwp << 2);

                    dp01 = dp02;
                    dp11 = dp12;
                    dp21 = dp22;
                    dp00 = dp01 - 4;
                    dp10 = dp11 - 4;
                    dp20 = dp21 - 4;
                }
            }
            else
            {
                // Width 1 with three or more rows: each 4-byte step is a whole row, so dp10 and
                // dp20 are the next two rows, and all three columns share one pixel, which makes
                // the horizontal difference 0.
                df = dfp + 1;
                dp00 = (byte*) dpp;
                dp10 = dp00 + 4;
                dp20 = dp10 + 4;
                dp01 = dp00;
                dp11 = dp10;
                dp21 = dp20;
                dp02 = dp01;
                dp12 = dp11;
                dp22 = dp21;
                for (int j = 0; j < ihp - 2; j++)
                {
                    *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

                    df = df + 1;
                    dp00 = dp00 + 4;
                    dp10 = dp10 + 4;
                    dp20 = dp20 + 4;
                    dp01 = dp00;
                    dp11 = dp10;
                    dp21 = dp20;
                    dp02 = dp01;
                    dp12 = dp11;
                    dp22 = dp21;
                }
            }
        }

        // Top and bottom rows, columns 1 to iwp-2; a height of 1 is taken by the else branch.
        if (iwp >= 3)
        {
            if (ihp >= 2)
            {
                // Top row: row -1 is clamped to row 0, so the top and middle window rows both
                // point at row 0 and dp20 is row 1.
                df = dfp + 1;

                dp00 = (byte*) dpp;
                dp10 = dp00;
                dp20 = dp10 + (iwp << 2);
                dp01 = dp00 + 4;
                dp11 = dp01;
                dp21 = dp20 + 4;
                dp02 = dp01 + 4;
                dp12 = dp02;
                dp22 = dp21 + 4;

                for (int i = 0; i < iwp - 2; i++)
                {
                    *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

                    df = df + 1;
                    dp00 = dp00 + 4;
                    dp10 = dp00;
                    dp20 = dp20 + 4;
                    dp01 = dp00 + 4;
                    dp11 = dp01;
                    dp21 = dp20 + 4;
                    dp02 = dp01 + 4;
                    dp12 = dp02;
                    dp22 = dp21 + 4;
                }

                // Bottom row: df is column 1 of the last row, dp00 is column 0 of row ihp-2, and
                // row ihp is clamped so dp20 equals dp10. For a 4x3 image, df is pixel 12-4+1 = 9
                // and dp00 is pixel 12-8 = 4.
                df = dfp + iwp * ihp - iwp + 1;
                dp00 = (byte*) (dpp + iwp * ihp - (iwp << 1));
                dp10 = dp00 + (iwp << 2);
                dp20 = dp10;
                dp01 = dp00 + 4;
                dp11 = dp10 + 4;
                dp21 = dp11;
                dp02 = dp01 + 4;
                dp12 = dp11 + 4;
                dp22 = dp12;
                for (int i = 0; i < iwp - 2; i++)
                {
                    *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

                    df = df + 1;
                    dp00 = dp00 + 4;
                    dp10 = dp10 + 4;
                    dp20 = dp10;
                    dp01 = dp00 + 4;
                    dp11 = dp10 + 4;
                    dp21 = dp11;
                    dp02 = dp01 + 4;
                    dp12 = dp11 + 4;
                    dp22 = dp12;
                }
            }
            else
            {
                // Height 1: all three window rows are row 0, so the vertical difference is 0 and
                // only left and right neighbours count.
                df = dfp + 1;
                dp00 = (byte*) dpp;
                dp10 = dp00;
                dp20 = dp10;
                dp01 = dp00 + 4;
                dp11 = dp01;
                dp21 = dp11;
                dp02 = dp01 + 4;
                dp12 = dp02;
                dp22 = dp12;

                for (int i = 0; i < iwp - 2; i++)
                {
                    *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

                    df = df + 1;
                    dp00 = dp00 + 4;
                    dp10 = dp00;
                    dp20 = dp10;
                    dp01 = dp00 + 4;
                    dp11 = dp01;
                    dp21 = dp11;
                    dp02 = dp01 + 4;
                    dp12 = dp02;
                    dp22 = dp12;
                }
            }
        }

        // The corners and any edge pixels left over by the passes above are each set up by hand
        // with clamped neighbours.
        if (iwp >= 2 && ihp >= 2)
        {
            // Top-left: rows -1 and 0 both map to row 0, and columns -1 and 0 both map to column
            // 0.
            df = dfp;
            dp00 = (byte*) dpp;
            dp10 = dp00;
            dp20 = dp10 + (iwp << 2);
            dp01 = dp00;
            dp11 = dp01;
            dp21 = dp20;
            dp02 = dp01 + 4;
            dp12 = dp02;
            dp22 = dp21 + 4;
            *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

            // Top-right: column iwp is clamped to the last pixel of row 0, and row -1 to row 0.
            df = dfp + iwp - 1;
            dp02 = (byte*) (dpp + iwp) - 4;
            dp12 = dp02;
            dp22 = dp12 + (iwp << 2);
            dp01 = dp02;
            dp11 = dp01;
            dp21 = dp22;
            dp00 = dp01 - 4;
            dp10 = dp00;
            dp20 = dp21 - 4;
            *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

            // Bottom-left: df is column 0 of the last row, dp00 is column 0 of row ihp-2, and row
            // ihp repeats the last row.
            df = dfp + iwp * ihp - iwp;
            dp00 = (byte*) (dpp + iwp * ihp - (iwp << 1));
            dp10 = dp00 + (iwp << 2);
            dp20 = dp10;
            dp01 = dp00;
            dp11 = dp10;
            dp21 = dp11;
            dp02 = dp01 + 4;
            dp12 = dp11 + 4;
            dp22 = dp12;
            *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

            // Bottom-right: dp02 is the last pixel of row ihp-2 and dp12 is the last pixel of the
            // image, repeated for row ihp.
            df = dfp + iwp * ihp - 1;
            dp02 = (byte*) (dpp + iwp * ihp - iwp) - 4;
            dp12 = dp02 + (iwp << 2);
            dp22 = dp12;
            dp01 = dp02;
            dp11 = dp12;
            dp21 = dp11;
            dp00 = dp01 - 4;
            dp10 = dp11 - 4;
            dp20 = dp10;
            *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);
        }
        else if (iwp == 1 && ihp == 1)
        {
            // Single pixel: all eight neighbours are that pixel, so both differences are 0 and
            // every channel gets the table value for a sum of 0.
            df = dfp;
            dp00 = (byte*) dpp;
            dp10 = dp00;
            dp20 = dp10;
            dp01 = dp00;
            dp11 = dp01;
            dp21 = dp20;
            dp02 = dp01;
            dp12 = dp11;
            dp22 = dp21;
            *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);
        }
        else if (iwp == 1)
        {
            // Width 1, height 2 or more: only the top and bottom pixels are left, since rows 1 to
            // ihp-2 were done in the width-1 branch; here dp20 is row 1, one pixel (4 bytes)
            // later.
            df = dfp;
            dp00 = (byte*) dpp;
            dp10 = dp00;
            dp20 = dp10 + 4;
            dp01 = dp00;
            dp11 = dp01;
            dp21 = dp20;
            dp02 = dp01;
            dp12 = dp11;
            dp22 = dp21;
            *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

            // Bottom: with iwp 1, df is pixel ihp-1, dp00 is pixel ihp-2, and the last pixel is
            // repeated below itself.
            df = dfp + iwp * ihp - iwp;
            dp00 = (byte*) (dpp + iwp * ihp - (iwp << 1));
            dp10 = dp00 + 4;
            dp20 = dp10;
            dp01 = dp00;
            dp11 = dp10;
            dp21 = dp11;
            dp02 = dp01;
            dp12 = dp11;
            dp22 = dp12;
            *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);
        }
        else
        {
            // Height 1, width 2 or more: only the two end pixels are left; the left end clamps
            // column -1 to column 0, and the vertical difference is 0.
            df = dfp;
            dp00 = (byte*) dpp;
            dp10 = dp00;
            dp20 = dp10;
            dp01 = dp00;
            dp11 = dp01;
            dp21 = dp11;
            dp02 = dp01 + 4;
            dp12 = dp02;
            dp22 = dp12;
            *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);

            // Right end: the last pixel is repeated for column iwp and dp00 is the pixel before
            // it.
            df = dfp + iwp - 1;
            dp02 = (byte*) (dpp + iwp) - 4;
            dp12 = dp02;
            dp22 = dp12;
            dp01 = dp02;
            dp11 = dp01;
            dp21 = dp11;
            dp00 = dp01 - 4;
            dp10 = dp00;
            dp20 = dp10;
            *df = SobelPixel(dp00, dp01, dp02, dp10, dp12, dp20, dp21, dp22);
        }
    }
}
