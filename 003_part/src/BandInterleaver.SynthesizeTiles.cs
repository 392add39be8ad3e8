internal sealed partial class BandInterleaver
{

    /// <summary>
    /// Copies one nw-by-nh tile of packed 32-bit pixels into the width-by-height output four times:
    /// upright, turned a quarter turn clockwise, turned a half turn and turned a quarter turn
    /// counter-clockwise. They go to the top-left, top-right, bottom-right and bottom-left. Input
    /// is read row-major, nw*nh pixels in all. Both buffers must hold their full pixel counts. When
    /// flagColorCopy is set, the whole output is filled with colorCopy first; otherwise pixels
    /// outside the four tiles are left unchanged.
    /// </summary>
    internal unsafe static void SynthesizeSymmetricTiles
    (int width, int height, uint* img_out_a1, uint* img_in_a1, bool flagColorCopy, uint colorCopy, int nw, int nh)
    {
        int W;
        int H;
        int w1b;
        int h1b;
        int w2s;
        int h2s;
        int w3s;
        int h3s;
        int w4s;
        int h4s;
        int w2;
        int h2;
        int wa1;
        int hb2;
        int he2;
        int num1;
        int i;
        int m;
        int k;
        int x;
        int y;
        uint COLORpixel;
        uint* img_out;
        uint* img_outb2;
        uint* img_outb3;
        uint* img_outb4;
        uint* img_outb5;
        uint* img_in;

        if (img_out_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (width < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (nw < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        // Each axis holds two slots sized by the larger of nw and nh, so that side must fit twice
        // across both width and height. For example, width 10 allows a larger side of up to 5.
        if (nw >= nh)
        {
            if (nw > width >> 1)
            {
                // エラー
                throw new InvalidArgumentException();
            }

            if (nw > height >> 1)
            {
                // エラー
                throw new InvalidArgumentException();
            }
        }
        else
        {
            if (nh > width >> 1)
            {
                // エラー
                throw new InvalidArgumentException();
            }

            if (nh > height >> 1)
            {
                // エラー
                throw new InvalidArgumentException();
            }
        }


        // Short aliases for the sizes. From here on, w2 is the tile width and h2 is the tile
        // height.
        W = width;
        H = height;
        w2 = nw;
        h2 = nh;


        // 横
        if (w2 == h2)
        {
            // Square tile: the spare width, W - 2*nw, is split into thirds, giving equal left,
            // middle and right margins. For W=20, nw=4, the spare is 12 and m=k=4, so the tiles
            // start at columns 4 and 12. A spare below 3 puts both tiles flush against the edges.
            if (W - (w2 << 1) >= 3)
            {
                num1 = W - (w2 << 1);
                i = num1 / 3;
                m = i;
                k = i;
            }
            else
            {
                m = 0;
                k = 0;
            }

            w1b = m;
            // The right-hand slot ends k pixels before the right edge. The quarter-turned and
            // half-turned copies share it, and the counter-clockwise copy shares the left slot
            // with the upright one.
            w2s = (W - (k + w2));
            w3s = w2s;
            w4s = w1b;

        }
        else
        {
            // For a non-square tile, each slot is as wide as the larger side. A copy whose width
            // is the smaller side is centred in its slot by half the size difference.
            if (w2 > h2)
            {
                if (W - (w2 << 1) >= 3)
                {
                    num1 = W - (w2 << 1);
                    i = num1 / 3;
                    m = i;
                    k = i;
                }
                else
                {
                    m = 0;
                    k = 0;
                }

                w1b = m;
                // When wider than tall, the clockwise copy is only nh wide, so it shifts right by
                // (nw-nh)/2 inside the nw-wide right slot. For W=24, nw=6, nh=4: m=k=4, w2s=15,
                // w3s=14, w4s=5.
                w2s = (W - (k + w2) + (w2 - h2 >> 1));
                w3s = (W - (k + w2));
                w4s = (w1b + (w2 - h2 >> 1));

            }
            else
            {
                // When taller than wide, slots are nh wide. The upright and half-turned copies,
                // which are nw wide, are the ones that get centred.
                if (W - (h2 << 1) >= 3)
                {
                    num1 = W - (h2 << 1);
                    i = num1 / 3;
                    m = i;
                    k = i;
                }
                else
                {
                    m = 0;
                    k = 0;
                }

                w1b = m + (h2 - w2 >> 1);
                w2s = (W - (k + h2));
                w3s = w2s + (h2 - w2 >> 1);
                w4s = m;

            }
        }


        // 縦
        if (h2 == w2)
        {
            // The vertical placement mirrors the horizontal one. Top and bottom margins are a
            // third of the spare height, and the upright and clockwise copies share the top slot.
            if (H - (h2 << 1) >= 3)
            {
                num1 = H - (h2 << 1);
                i = num1 / 3;

                hb2 = i;
                he2 = i;

            }
            else
            {
                hb2 = 0;
                he2 = 0;
            }

            h1b = hb2;
            h2s = h1b;
            h3s = H - (he2 + h2);
            h4s = h3s;

        }
        else
        {
            // When taller than wide, the turned copies are only nw tall. They are moved down by
            // (nh-nw)/2 within slots that are nh tall.
            if (h2 > w2)
            {
                if (H - (h2 << 1) >= 3)
                {
                    num1 = H - (h2 << 1);
                    i = num1 / 3;

                    hb2 = i;
                    he2 = i;

                }
                else
                {
                    hb2 = 0;
                    he2 = 0;
                }

                h1b = hb2;
                h2s = h1b + (h2 - w2 >> 1);
                h3s = H - (he2 + h2);
                h4s = h3s + (h2 - w2 >> 1);

            }
            else
            {
                // When wider than tall, the vertical slots are nw tall. The upright and
                // half-turned copies are nh tall, so they are centred in those slots.
                if (H - (w2 << 1) >= 3)
                {
                    num1 = H - (w2 << 1);
                    i = num1 / 3;

                    hb2 = i;
                    he2 = i;

                }
                else
                {
                    hb2 = 0;
                    he2 = 0;
                }

                h1b = hb2 + (w2 - h2 >> 1);
                h2s = hb2;
                h3s = H - (he2 + w2) + (w2 - h2 >> 1);
                h4s = H - (he2 + w2);

            }
        }


        // The upright pointer moves nw pixels across a row, then jumps by wa1 + w1b. That equals W
        // - nw, so it lands on the same column of the next row.
        wa1 = W - (w1b + w2);

        img_in = img_in_a1;

        // The fill covers every output pixel before the tiles are drawn, so the tiles overwrite
        // it.
        if (flagColorCopy)
        {
            num1 = W * H;
            img_out = img_out_a1;
            for (i = 0; i < num1; i += 1)
            {
                *img_out = colorCopy;
                img_out = img_out + 1;
            }
        }

        img_out = img_out_a1 + (W * h1b) + w1b;
        // The clockwise copy starts at the rightmost column of its area. That column receives
        // input row 0, written downward one output row per input pixel.
        img_outb2 = img_out_a1 + (W * h2s) + w2s + (h2 - 1);
        // The half-turned copy starts at the bottom-right corner of its area and is written
        // leftward and then upward. Input (y, x) lands at (h3s + nh-1-y, w3s + nw-1-x).
        img_outb3 = img_out_a1 + (W * h3s) + w3s + (W * (h2 - 1)) + (w2 - 1);
        // The counter-clockwise copy starts at the bottom-left corner of its area and is written
        // upward. img_outb5 keeps that corner so each new input row can restart one column further
        // right.
        img_outb5 = img_out_a1 + (W * h4s) + w4s + (W * (w2 - 1));
        img_outb4 = img_outb5;


        // Each input pixel is read once and written to all four copies. Only the direction each
        // output pointer moves differs.
        for (y = 0; y < nh; y += 1)
        {
            for (x = 0; x < nw; x += 1)
            {
                COLORpixel = *img_in;

                *img_out = COLORpixel;
                *img_outb2 = COLORpixel;
                *img_outb3 = COLORpixel;
                *img_outb4 = COLORpixel;

                img_out = img_out + 1;
                // A step of W moves down one row, and a step of -W moves up one row. Together with
                // the -1 step, these give the three rotated orientations.
                img_outb2 = img_outb2 + W;
                img_outb3 = img_outb3 - 1;
                img_outb4 = img_outb4 - W;

                img_in = img_in + 1;
            }

            img_out = img_out + wa1 + w1b;
            // The clockwise pointer is rebuilt from the area origin, moving one column left for
            // each finished input row. It starts again at the top of its area.
            img_outb2 = img_out_a1 + (W * h2s) + w2s + (h2 - (y + 1) - 1);
            // After moving left nw pixels, adding nw - W returns to the right edge one row higher.
            // The net change per input row is -W.
            img_outb3 = img_outb3 + w2 - W;
            // The next input row of the counter-clockwise copy goes to the next column to the
            // right, starting from the saved bottom row.
            img_outb4 = img_outb5 + (y + 1);
        }
        return;
    }

    /// <summary>
    /// Places three nw-by-nh tiles from three row-major inputs into the output, choosing one of
    /// three layouts by size. Both width and height at most three tiles allows a triangle: two
    /// tiles on top and one centred at the bottom. A width that fits three tiles plus two pixels
    /// gives a horizontal row centred vertically. Any other case gives a vertical column centred
    /// horizontally. The optional colorCopy fill is applied to the whole output first.
    /// </summary>
    internal unsafe static void SynthesizeBorderedTiles(int width, int height, uint* img_out_a1, uint* img_in_a1, uint* img_in2_a1, uint* img_in3_a1, bool flagColorCopy, uint colorCopy, int nw, int nh)
    {

        uint* img_out_C;
        uint* img_out_R;
        uint* img_out_L;
        uint* img_out;
        uint* img_row;
        uint* img_in;
        uint* img_in2;
        uint* img_in3;

        int num1;
        int m;
        int k;
        int i;

        int x;
        int y;

        int w1b;
        int w2s;
        int w3s;
        int h1b;
        int h2s;
        int h3s;
        int w1;
        int w2;
        int w3;
        int h1;
        int h2;
        int h3;

        int wb2;
        int hb2;
        int flag_lrc;


        if (img_out_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in2_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in3_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (width < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (height < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (nw < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        // Triangle layout. The first two tiles sit at the top-left and top-right, each a third of
        // the spare width and height in from the edges. The third is centred horizontally on the
        // bottom margin line.
        if (width <= (nw << 1) + nw && height <= (nh << 1) + nh)
        {
            // フラグ
            flag_lrc = 2;
            // 横
            num1 = width - (nw << 1);
            // For a spare width or height below 3, the margin is zero and tiles touch the edges.
            if (num1 >= 3)
            {
                i = num1 / 3;

                wb2 = i;
                w3 = i;

            }
            else
            {
                wb2 = 0;
                w3 = 0;
            }

            // 縦
            num1 = height - (nh << 1);
            if (num1 >= 3)
            {
                i = num1 / 3;

                hb2 = i;
                h3 = i;

            }
            else
            {
                hb2 = 0;
                h3 = 0;
            }


            w1b = wb2;
            h1b = hb2;

            w2s = (width - (w3 + nw));
            h2s = h1b;

            // Shifts bind looser than subtraction, so this is (width - nw) / 2, which centres the
            // third tile.
            w3s = width - nw >> 1;
            h3s = height - (h3 + nh);

        }
        else if (nw + (nw << 1) <= width - 2)
        {
            // フラグ
            flag_lrc = 0;

            // 横
            num1 = width - ((nw << 1) + nw);
            // Horizontal row. The spare width, width - 3*nw, is split into equal outer margins of
            // (spare - 2) / 4. The rest forms the two inner gaps: the first gets the floor half
            // and the second the ceiling half. For width=30, nw=6: spare 12, margin 2, gaps 4 and
            // 4, tiles at 2, 12 and 22.
            if (num1 >= 5)
            {
                num1 = num1 - 2;
                i = num1 / 4;

                wb2 = i;
                w2 = width - ((nw << 1) + nw) - (i << 1);
                w1 = w2 - (w2 >> 1);
                w2 = w2 >> 1;

            }
            else
            {
                // With a spare below 5, the outer margins are zero and all spare width goes to the
                // two inner gaps.
                wb2 = 0;
                w2 = width - ((nw << 1) + nw);
                w1 = w2 - (w2 >> 1);
                w2 = w2 >> 1;
            }

            // 縦
            h1b = height - nh >> 1;

            // All three tiles share the vertically centred row, at (height - nh) / 2.
            w1b = wb2;
            w2s = w1b + nw + w2;
            h2s = h1b;
            w3s = w2s + nw + w1;
            h3s = h1b;

        }
        else
        {
            // フラグ
            flag_lrc = 1;

            // 縦
            num1 = height - ((nh << 1) + nh);
            // Vertical column. This is the same split as the horizontal row, applied to the spare
            // height: outer margins of (spare - 2) / 4 and the floor and ceiling halves for the
            // inner gaps.
            if (num1 >= 5)
            {
                num1 = num1 - 2;
                i = num1 / 4;

                hb2 = i;
                h2 = height - ((nh << 1) + nh) - (i << 1);
                h1 = h2 - (h2 >> 1);
                h2 = h2 >> 1;

            }
            else
            {
                hb2 = 0;
                h2 = height - ((nh << 1) + nh);
                h1 = h2 - (h2 >> 1);
                h2 = h2 >> 1;
            }

            // 横
            w1b = width - nw >> 1;
            h1b = hb2;
            w2s = w1b;
            h2s = h1b + nh + h2;
            w3s = w1b;
            h3s = h2s + nh + h1;
        }


        if (flagColorCopy)
        {
            num1 = width * height;
            img_out = img_out_a1;
            for (i = 0; i < num1; i += 1)
            {
                *img_out = colorCopy;
                img_out = img_out + 1;
            }
        }

        img_in = img_in_a1;
        img_in2 = img_in2_a1;
        img_in3 = img_in3_a1;

        // In every layout, each pointer moves nw per row and then adds width - nw, so each tile
        // keeps its column. The three branches differ only in their starting addresses.
        if (flag_lrc == 0)
        {
            // m, k and i are the pixels to the right of each tile. Adding the tile's left offset
            // back gives width - nw.
            m = width - (w1b + nw);
            k = width - (w2s + nw);
            i = width - (w3s + nw);

            // The first two tiles share row h1b. The first input goes leftmost, the second into
            // the middle and the third rightmost.
            img_row = img_out_a1 + (width * h1b);
            img_out_C = img_row + w1b;
            img_out_R = img_row + w2s;
            img_out_L = img_row + w3s;

            for (y = 0; y < nh; y += 1)
            {
                for (x = 0; x < nw; x += 1)
                {
                    *img_out_C = *img_in;
                    *img_out_R = *img_in2;
                    *img_out_L = *img_in3;

                    img_out_C = img_out_C + 1;
                    img_out_R = img_out_R + 1;
                    img_out_L = img_out_L + 1;

                    img_in = img_in + 1;
                    img_in2 = img_in2 + 1;
                    img_in3 = img_in3 + 1;
                }
                img_out_C = img_out_C + m + w1b;
                img_out_R = img_out_R + k + w2s;
                img_out_L = img_out_L + i + w3s;

            }
        }
        else if (flag_lrc == 1)
        {
            m = width - (w1b + nw);

            img_out_C = img_out_a1 + (width * h1b) + w1b;
            img_out_R = img_out_a1 + (width * h2s) + w2s;
            img_out_L = img_out_a1 + (width * h3s) + w3s;

            for (y = 0; y < nh; y += 1)
            {
                for (x = 0; x < nw; x += 1)
                {
                    *img_out_C = *img_in;
                    *img_out_R = *img_in2;
                    *img_out_L = *img_in3;

                    img_out_C = img_out_C + 1;
                    img_out_R = img_out_R + 1;
                    img_out_L = img_out_L + 1;

                    img_in = img_in + 1;
                    img_in2 = img_in2 + 1;
                    img_in3 = img_in3 + 1;
                }
                // All tiles share one column here, so a single stride works for every pointer.
                num1 = m + w1b;
                img_out_C = img_out_C + num1;
                img_out_R = img_out_R + num1;
                img_out_L = img_out_L + num1;

            }

        }
        else
        {
            m = width - (w1b + nw);
            k = width - (w2s + nw);
            i = width - (w3s + nw);

            img_row = img_out_a1 + (width * h1b);
            img_out_C = img_row + w1b;
            img_out_R = img_row + w2s;
            // In the triangle layout, only the third tile starts on its own row, at the bottom.
            img_out_L = img_out_a1 + (width * h3s) + w3s;

            for (y = 0; y < nh; y += 1)
            {
                for (x = 0; x < nw; x += 1)
                {
                    *img_out_C = *img_in;
                    *img_out_R = *img_in2;
                    *img_out_L = *img_in3;

                    img_out_C = img_out_C + 1;
                    img_out_R = img_out_R + 1;
                    img_out_L = img_out_L + 1;

                    img_in = img_in + 1;
                    img_in2 = img_in2 + 1;
                    img_in3 = img_in3 + 1;
                }
                img_out_C = img_out_C + m + w1b;
                img_out_R = img_out_R + k + w2s;
                img_out_L = img_out_L + i + w3s;

            }

        }
        return;

    }

    /// <summary>
    /// Places nine nw-by-nh tiles from nine row-major inputs. When both dimensions fit three tiles,
    /// the tiles form a 3-by-3 grid, filled row by row in input order. Otherwise there are two
    /// columns of four tiles, with the ninth centred below. Positions are worked out first, then
    /// the optional colorCopy fill covers the whole output, then all nine tiles are copied in one
    /// pass over tile rows.
    /// </summary>
    internal unsafe static void SynthesizeFullTile(int width, int height, uint* img_out_a1, uint* img_in_a1, uint* img_in2_a1, uint* img_in3_a1, uint* img_in4_a1, uint* img_in5_a1, uint* img_in6_a1, uint* img_in7_a1, uint* img_in8_a1, uint* img_in9_a1, bool flagColorCopy, uint colorCopy, int nw, int nh)
    {
        uint* img_out;
        uint* img_out1;
        uint* img_out2;
        uint* img_out3;
        uint* img_out4;
        uint* img_out5;
        uint* img_out6;
        uint* img_out7;
        uint* img_out8;
        uint* img_out9;
        uint* img_in;
        uint* img_in2;
        uint* img_in3;
        uint* img_in4;
        uint* img_in5;
        uint* img_in6;
        uint* img_in7;
        uint* img_in8;
        uint* img_in9;

        int num1;
        int num33;

        int x;
        int y;
        int zx;

        int wb;
        int we;
        int w2;
        int w3;
        int hb;
        int h2;
        int h3;
        int h4;
        int h5;

        int w1s;
        int w2s;
        int w3s;
        int w4s;
        int w5s;
        int w6s;
        int w7s;
        int w8s;
        int w9s;
        int h1s;
        int h2s;
        int h3s;
        int h4s;
        int h5s;
        int h6s;
        int h7s;
        int h8s;
        int h9s;


        if (img_out_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in2_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in3_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in4_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in5_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in6_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in7_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in8_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in9_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (width < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (height < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (nw < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }


        // Grid layout. Both axes use the same split as the row layout of three tiles: outer
        // margins of (spare - 2) / 4 for a spare of at least 5, and two inner gaps that take the
        // floor and ceiling halves of the rest.
        if (width >= (nw << 1) + nw && height >= (nh << 1) + nh)
        {
            // 横
            num1 = width - ((nw << 1) + nw);
            if (num1 >= 5)
            {
                num1 = num1 - 2;
                num33 = num1 / 4;

                wb = num33;
                w2 = width - ((nw << 1) + nw) - (num33 << 1);
                w3 = w2 - (w2 >> 1);
                w2 = w2 >> 1;

            }
            else
            {
                wb = 0;
                w2 = width - ((nw << 1) + nw);
                w3 = w2 - (w2 >> 1);
                w2 = w2 >> 1;
            }

            // 縦
            num1 = height - ((nh << 1) + nh);
            if (num1 >= 5)
            {
                num1 = num1 - 2;
                num33 = num1 / 4;

                hb = num33;
                h2 = height - ((nh << 1) + nh) - (num33 << 1);
                h3 = h2 - (h2 >> 1);
                h2 = h2 >> 1;

            }
            else
            {
                hb = 0;
                h2 = height - ((nh << 1) + nh);
                h3 = h2 - (h2 >> 1);
                h2 = h2 >> 1;
            }

            // The first grid row holds inputs 1 to 3 at columns w1s, w2s and w3s. The later rows
            // reuse those columns.
            w1s = wb;
            h1s = hb;
            w2s = w1s + nw + w2;
            h2s = h1s;
            w3s = w2s + nw + w3;
            h3s = h1s;

            w4s = w1s;
            // The second row is one tile height plus the first vertical gap below the first row,
            // and the third row follows after the second gap.
            h4s = h1s + nh + h2;
            w5s = w2s;
            h5s = h4s;
            w6s = w3s;
            h6s = h4s;

            w7s = w1s;
            h7s = h4s + nh + h3;
            w8s = w2s;
            h8s = h7s;
            w9s = w3s;
            h9s = h7s;

        }
        else
        {
            // 横
            num1 = width - (nw << 1);
            // Fallback layout, part one. The left and right columns are inset by a third of width
            // - 2*nw, or zero when that spare is below 3.
            if (num1 >= 3)
            {
                num33 = num1 / 3;

                wb = num33;
                we = num33;

            }
            else
            {
                wb = 0;
                we = 0;
            }

            // 縦
            num1 = height - ((nh << 2) + nh);
            // The vertical spare is the height left after five tile rows. num33, a sixth of it, is
            // the top margin, but only when the spare is at least 9.
            num33 = num1 > 0 ? num1 / 6 : 0;
            if (num1 >= 9)
            {
                hb = num33;
                // The spare, minus twice num33, is split across four gaps between the five tile
                // rows. The first three gaps get a quarter each, and the last takes the remainder.
                // For height=50, nh=8: spare 10, margin 1, gaps 2, 2, 2 and 2, rows starting at 1,
                // 11, 21, 31 and 41.
                h2 = num1 - (num33 << 1) >> 2;
                h3 = h2;
                h4 = h3;
                h5 = num1 - (num33 << 1) - (h3 + (h3 << 1));

            }
            else
            {
                hb = 0;
                h2 = num1 - (num33 << 1) >> 2;
                h3 = h2;
                h4 = h3;
                h5 = num1 - (num33 << 1) - (h3 + (h3 << 1));
            }

            // Inputs 1 to 8 fill four rows of two: odd-numbered inputs on the left, even-numbered
            // on the right.
            w1s = wb;
            h1s = hb;
            w2s = (width - (we + nw));
            h2s = h1s;

            w3s = w1s;
            h3s = h1s + nh + h2;
            w4s = w2s;
            h4s = h3s;

            w5s = w1s;
            h5s = h3s + nh + h3;
            w6s = w2s;
            h6s = h5s;

            w7s = w1s;
            h7s = h5s + nh + h4;
            w8s = w2s;
            h8s = h7s;

            // The ninth tile is centred horizontally, at (width - nw) / 2, on a fifth row.
            w9s = width - nw >> 1;
            h9s = h7s + nh + h5;

        }


        if (flagColorCopy)
        {
            num1 = width * height;
            img_out = img_out_a1;
            for (x = 0; x < num1; x += 1)
            {
                *img_out = colorCopy;
                img_out = img_out + 1;
            }
        }


        img_in = img_in_a1;
        img_in2 = img_in2_a1;
        img_in3 = img_in3_a1;
        img_in4 = img_in4_a1;
        img_in5 = img_in5_a1;
        img_in6 = img_in6_a1;
        img_in7 = img_in7_a1;
        img_in8 = img_in8_a1;
        img_in9 = img_in9_a1;

        // The start address of each tile is its row times width plus its column.
        img_out1 = img_out_a1 + (width * h1s) + w1s;
        img_out2 = img_out_a1 + (width * h2s) + w2s;
        img_out3 = img_out_a1 + (width * h3s) + w3s;
        img_out4 = img_out_a1 + (width * h4s) + w4s;
        img_out5 = img_out_a1 + (width * h5s) + w5s;
        img_out6 = img_out_a1 + (width * h6s) + w6s;
        img_out7 = img_out_a1 + (width * h7s) + w7s;
        img_out8 = img_out_a1 + (width * h8s) + w8s;
        img_out9 = img_out_a1 + (width * h9s) + w9s;

        // Every tile is nw wide, so one stride of width - nw moves each pointer to the start of
        // the tile's next row.
        zx = width - nw;


        // The nine inputs are walked in lockstep, one pixel each per step. Each input must
        // therefore hold at least nw*nh pixels.
        for (y = 0; y < nh; y += 1)
        {
            for (x = 0; x < nw; x += 1)
            {
                *img_out1 = *img_in;
                *img_out2 = *img_in2;
                *img_out3 = *img_in3;
                *img_out4 = *img_in4;
                *img_out5 = *img_in5;
                *img_out6 = *img_in6;
                *img_out7 = *img_in7;
                *img_out8 = *img_in8;
                *img_out9 = *img_in9;

                img_out1 = img_out1 + 1;
                img_out2 = img_out2 + 1;
                img_out3 = img_out3 + 1;
                img_out4 = img_out4 + 1;
                img_out5 = img_out5 + 1;
                img_out6 = img_out6 + 1;
                img_out7 = img_out7 + 1;
                img_out8 = img_out8 + 1;
                img_out9 = img_out9 + 1;

                img_in = img_in + 1;
                img_in2 = img_in2 + 1;
                img_in3 = img_in3 + 1;
                img_in4 = img_in4 + 1;
                img_in5 = img_in5 + 1;
                img_in6 = img_in6 + 1;
                img_in7 = img_in7 + 1;
                img_in8 = img_in8 + 1;
                img_in9 = img_in9 + 1;
            }

            img_out1 = img_out1 + zx;
            img_out2 = img_out2 + zx;
            img_out3 = img_out3 + zx;
            img_out4 = img_out4 + zx;
            img_out5 = img_out5 + zx;
            img_out6 = img_out6 + zx;
            img_out7 = img_out7 + zx;
            img_out8 = img_out8 + zx;
            img_out9 = img_out9 + zx;
        }


        return;

    }

    /// <summary>
    /// Places nine nw-by-nh tiles from nine row-major inputs in a 3-by-3 grid, regardless of the
    /// output size, filling row by row in input order. Horizontal spacing matches the grid case of
    /// SynthesizeFullTile. Vertical spacing only adds an outer margin when the spare height is at
    /// least 7. The optional colorCopy fill is applied to the whole output before copying.
    /// </summary>
    internal unsafe static void SynthesizeEdgeTile(int width, int height, uint* img_out_a1, uint* img_in_a1, uint* img_in2_a1, uint* img_in3_a1, uint* img_in4_a1, uint* img_in5_a1, uint* img_in6_a1, uint* img_in7_a1, uint* img_in8_a1, uint* img_in9_a1, bool flagColorCopy, uint colorCopy, int nw, int nh)
    {
        uint* img_out;
        uint* img_out1;
        uint* img_out2;
        uint* img_out3;
        uint* img_out4;
        uint* img_out5;
        uint* img_out6;
        uint* img_out7;
        uint* img_out8;
        uint* img_out9;
        uint* img_in;
        uint* img_in2;
        uint* img_in3;
        uint* img_in4;
        uint* img_in5;
        uint* img_in6;
        uint* img_in7;
        uint* img_in8;
        uint* img_in9;

        int num1;
        int num33;

        int x;
        int y;

        int wb;
        int w2;
        int w3;
        int hb;
        int h2;
        int h3;

        int w1s;
        int w2s;
        int w3s;
        int h1s;
        int h2s;
        int h3s;

        int wa1;
        int wa2;
        int wa3;


        if (img_out_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in2_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in3_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in4_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in5_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in6_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in7_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in8_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (img_in9_a1 == null)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (width < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (height < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }

        if (nw < 1)
        {
            // エラー
            throw new InvalidArgumentException();
        }


        // 横
        num1 = width - ((nw << 1) + nw);
        // The horizontal spare, width - 3*nw, gives outer margins of (spare - 2) / 4 when it is at
        // least 5. The inner gaps take the floor and ceiling halves of what remains.
        if (num1 >= 5)
        {
            num1 = num1 - 2;
            num33 = num1 / 4;

            wb = num33;
            w2 = width - ((nw << 1) + nw) - (num33 << 1);
            w3 = w2 - (w2 >> 1);
            w2 = w2 >> 1;

        }
        else
        {
            wb = 0;
            w2 = width - ((nw << 1) + nw);
            w3 = w2 - (w2 >> 1);
            w2 = w2 >> 1;
        }

        // 縦
        num1 = height - ((nh << 1) + nh) - 2;
        // Here 2 is subtracted before the test. The top margin, (spare - 2) / 4, is used only for
        // a vertical spare of 7 or more. For height=30, nh=6: spare 12, margin 2, gaps 4 and 4,
        // rows 2, 12 and 22.
        num33 = num1 / 4;
        if (num1 >= 5)
        {
            hb = num33;
            h2 = height - ((nh << 1) + nh) - (num33 << 1);
            h3 = h2 - (h2 >> 1);
            h2 = h2 >> 1;

        }
        else
        {
            hb = 0;
            h2 = height - ((nh << 1) + nh);
            h3 = h2 - (h2 >> 1);
            h2 = h2 >> 1;
        }

        // Column and row origins are shared across the grid, so tile (r, c) starts at row r's
        // origin and column c's origin.
        w1s = wb;
        w2s = w1s + nw + w2;
        w3s = w2s + nw + w3;
        h1s = hb;
        h2s = h1s + nh + h2;
        h3s = h2s + nh + h3;


        if (flagColorCopy)
        {
            num1 = width * height;
            img_out = img_out_a1;
            for (x = 0; x < num1; x += 1)
            {
                *img_out = colorCopy;
                img_out = img_out + 1;
            }
        }


        img_in = img_in_a1;
        img_in2 = img_in2_a1;
        img_in3 = img_in3_a1;
        img_in4 = img_in4_a1;
        img_in5 = img_in5_a1;
        img_in6 = img_in6_a1;
        img_in7 = img_in7_a1;
        img_in8 = img_in8_a1;
        img_in9 = img_in9_a1;

        // wa1 to wa3 are the pixels to the right of each grid column. Adding the column offset
        // back gives a row stride of width - nw.
        wa1 = width - (w1s + nw);
        wa2 = width - (w2s + nw);
        wa3 = width - (w3s + nw);

        // Each grid row gets one base address, and its three tiles are offset from that base by
        // the column starts.
        img_out = img_out_a1 + (width * h1s);
        img_out1 = img_out + w1s;
        img_out2 = img_out + w2s;
        img_out3 = img_out + w3s;

        img_out = img_out_a1 + (width * h2s);
        img_out4 = img_out + w1s;
        img_out5 = img_out + w2s;
        img_out6 = img_out + w3s;

        img_out = img_out_a1 + (width * h3s);
        img_out7 = img_out + w1s;
        img_out8 = img_out + w2s;
        img_out9 = img_out + w3s;


        for (y = 0; y < nh; y += 1)
        {
            for (x = 0; x < nw; x += 1)
            {
                *img_out1 = *img_in;
                *img_out2 = *img_in2;
                *img_out3 = *img_in3;
                *img_out4 = *img_in4;
                *img_out5 = *img_in5;
                *img_out6 = *img_in6;
                *img_out7 = *img_in7;
                *img_out8 = *img_in8;
                *img_out9 = *img_in9;

                img_out1 = img_out1 + 1;
                img_out2 = img_out2 + 1;
                img_out3 = img_out3 + 1;
                img_out4 = img_out4 + 1;
                img_out5 = img_out5 + 1;
                img_out6 = img_out6 + 1;
                img_out7 = img_out7 + 1;
                img_out8 = img_out8 + 1;
                img_out9 = img_out9 + 1;

                img_in = img_in + 1;
                img_in2 = img_in2 + 1;
                img_in3 = img_in3 + 1;
                img_in4 = img_in4 + 1;
                img_in5 = img_in5 + 1;
                img_in6 = img_in6 + 1;
                img_in7 = img_in7 + 1;
                img_in8 = img_in8 + 1;
                img_in9 = img_in9 + 1;
            }

            // Tiles in the same grid column share the same stride, so the stride for each column
            // appears in all three rows.
            img_out1 = img_out1 + wa1 + w1s;
            img_out2 = img_out2 + wa2 + w2s;
            img_out3 = img_out3 + wa3 + w3s;
            img_out4 = img_out4 + wa1 + w1s;
            img_out5 = img_out5 + wa2 + w2s;
            img_out6 = img_out6 + wa3 + w3s;
            img_out7 = img_out7 + wa1 + w1s;
            img_out8 = img_out8 + wa2 + w2s;
            img_out9 = img_out9 + wa3 + w3s;
        }


        return;

    }
}
