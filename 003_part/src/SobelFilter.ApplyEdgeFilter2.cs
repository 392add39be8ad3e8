sealed unsafe partial class SobelFilter
{
    #region 2 次元

    /// <summary>
    /// <para>
    /// ソース画像の各画素について縦横方向と斜め方向の勾配強度を求めます。
    /// 各チャンネルでは大きい方の値をデスティネーション画像に書き出します。
    /// </para>
    /// <para>
    /// 画像の外側の画素には、最も近い端の画素が使われます。
    /// </para>
    /// </summary>
    /// <param name="width">
    /// 画像の幅 (ピクセル数)。
    /// </param>
    /// <param name="height">
    /// 画像の高さ (ピクセル数)。
    /// </param>
    /// <param name="src">
    /// ソース画像へのポインタ。
    /// </param>
    /// <param name="dst">
    /// デスティネーション画像へのポインタ。
    /// </param>
    private static unsafe void ApplyEdgeFilter2(int width, int height,
        uint* src, uint* dst)
    {
        // Rejects empty dimensions and null pointers before any indexing; both buffers are then
        // addressed as width*height row-major uint pixels.
        if (width  < 1)      throw new InvalidArgumentException();
        if (height < 1)      throw new InvalidArgumentException();
        if (src == null)     throw new InvalidArgumentException();
        if (dst == null)     throw new InvalidArgumentException();

        // 内部
        if ((width >= 3) && (height >= 3))
        {
            // Interior pixels have all eight neighbours inside the image, and the sections below
            // cover each border pixel exactly once, so every pixel is written once in total.
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    dst[y * width + x] = EdgeFilter2Pixel(src, width, height, x, y);
                }
            }
        }

        // 左右の列
        if (height >= 3)
        {
            if (width >= 2)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    // Left column without its corners; passing x=0 makes EdgeFilter2Pixel reuse
                    // column 0 for the missing left neighbours.
                    dst[y * width] = EdgeFilter2Pixel(src, width, height, 0, y);
                }
                for (int y = 1; y < height - 1; y++)
                {
                    dst[y * width + width - 1] = EdgeFilter2Pixel(src, width, height, width - 1, y);
                }
            }
            else
            {
                // With width 1 the left and right columns are the same column, and y*width equals
                // y, so y is the pixel index directly.
                for (int y = 1; y < height - 1; y++)
                {
                    dst[y] = EdgeFilter2Pixel(src, width, height, 0, y);
                }
            }
        }

        // 上下の行
        if (width >= 3)
        {
            if (height >= 2)
            {
                // Top and bottom rows without the corners, which the sections further down write.
                for (int x = 1; x < width - 1; x++)
                {
                    dst[x] = EdgeFilter2Pixel(src, width, height, x, 0);
                }
                for (int x = 1; x < width - 1; x++)
                {
                    dst[(height - 1) * width + x] = EdgeFilter2Pixel(src, width, height, x, height - 1);
                }
            }
            else
            {
                // With height 1 the top and bottom rows coincide, so only row 0 is written.
                for (int x = 1; x < width - 1; x++)
                {
                    dst[x] = EdgeFilter2Pixel(src, width, height, x, 0);
                }
            }
        }

        // 四隅
        if ((width >= 2) && (height >= 2))
        {
            // Only when both sides are at least 2 are the four corners distinct pixels; the return
            // skips the single-row and single-column cases below.
            dst[0] = EdgeFilter2Pixel(src, width, height, 0, 0);
            dst[width - 1] = EdgeFilter2Pixel(src, width, height, width - 1, 0);
            dst[(height - 1) * width] = EdgeFilter2Pixel(src, width, height, 0, height - 1);
            dst[height * width - 1] = EdgeFilter2Pixel(src, width, height, width - 1, height - 1);
            return;
        }

        // 1x1
        if ((width == 1) && (height == 1))
        {
            dst[0] = EdgeFilter2Pixel(src, width, height, 0, 0);
            return;
        }

        // 幅 1 の列の両端
        if (width == 1)
        {
            // A one-pixel-wide column of height 2 or more still needs its two end pixels; its
            // middle pixels were written by the column section.
            dst[0] = EdgeFilter2Pixel(src, width, height, 0, 0);
            dst[height - 1] = EdgeFilter2Pixel(src, width, height, 0, height - 1);
            return;
        }

        // 高さ 1 の行の両端
        dst[0] = EdgeFilter2Pixel(src, width, height, 0, 0);
        // Only the height-1, width-2-or-more case reaches here, so the row's two ends complete the
        // image.
        dst[width - 1] = EdgeFilter2Pixel(src, width, height, width - 1, 0);
    }

    /// <summary>
    /// 座標 (x, y) の画素について、近傍 8 画素から各チャンネルの勾配強度を求めます。
    /// 画像の外側を指す近傍は端の画素で代用されます。
    /// </summary>
    private static unsafe uint EdgeFilter2Pixel(uint* src, int width, int height, int x, int y)
    {
        // Neighbour coordinates are clamped to the edge: x=0 with width 5 gives left=0 and
        // right=1, and with width 1 both become 0, so l and r equal the centre column and
        // horizontal differences cancel.
        int left  = (x > 0) ? x - 1 : 0;
        int right = (x < width - 1) ? x + 1 : width - 1;
        int upper = (y > 0) ? y - 1 : 0;
        int lower = (y < height - 1) ? y + 1 : height - 1;

        // Each pointer views one 32-bit pixel as four bytes, so index c reads the same byte
        // position in every neighbour.
        byte* tl = (byte*)(src + upper * width + left);
        byte* t  = (byte*)(src + upper * width + x);
        byte* tr = (byte*)(src + upper * width + right);
        byte* l  = (byte*)(src + y * width + left);
        byte* r  = (byte*)(src + y * width + right);
        byte* bl = (byte*)(src + lower * width + left);
        byte* b  = (byte*)(src + lower * width + x);
        byte* br = (byte*)(src + lower * width + right);

        uint data = 0;            // 4 チャンネル
        byte* db = (byte*)&data;
        // In each kernel the positive weights sum to 19 and the negative ones to -19, so with byte
        // inputs each gradient lies in -4845..4845 (19*255).
        for (int c = 0; c < 4; c++)
        {
            // 縦横
            //    -3 -13 -3        3   0  -3
            //     0   0  0       13   0 -13
            //     3  13  3        3   0  -3
            byte straight = EdgeFilter2Strength(
                -3 * tl[c] - 13 * t[c] - 3 * tr[c] + 3 * bl[c] + 13 * b[c] + 3 * br[c],
                 3 * tl[c] - 3 * tr[c] + 13 * l[c] - 13 * r[c] + 3 * bl[c] - 3 * br[c]);
            // 斜め
            //   -13 -3  0         0  -3 -13
            //    -3  0  3         3   0  -3
            //     0  3 13        13   3   0
            byte diagonal = EdgeFilter2Strength(
                -13 * tl[c] - 3 * t[c] - 3 * l[c] + 3 * r[c] + 3 * b[c] + 13 * br[c],
                -3 * t[c] - 13 * tr[c] + 3 * l[c] - 3 * r[c] + 13 * bl[c] + 3 * b[c]);
            // max
            db[c] = (straight < diagonal) ? diagonal : straight;
        }
        // Each output byte comes from the same byte position of the inputs, so the channel layout
        // is preserved whatever the byte order.
        return data;
    }

    /// <summary>
    /// 2 つの勾配から、変換表を用いて 2 乗和の平方根 (16 ビットで飽和) を求めます。
    /// </summary>
    private static byte EdgeFilter2Strength(int first, int second)
    {
        // Taking absolute values keeps the table indices non-negative; squaring discards the sign
        // anyway.
        if (first < 0) first = -first;
        if (second < 0) second = -second;
        uint work = ImageLookupTables.SquareTable[first] + ImageLookupTables.SquareTable[second];
        // Clamping keeps the index within 0..65535 for SqrtByteTable, so strong edges saturate
        // instead of reading past the table.
        if (work > 65535) work = 65535;
        return ImageLookupTables.SqrtByteTable[(int)work];
    }

    #endregion
}
