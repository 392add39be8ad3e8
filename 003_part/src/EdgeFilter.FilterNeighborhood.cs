/*
 * Applies a 3x3 neighbourhood smoothing to a 32-bit-per-pixel image in unmanaged memory, reading
 * every sample from bmpBits1 and writing results to outBmp or to a pooled scratch block. The image
 * is split into disjoint regions, so each output pixel is written exactly once: the interior, the
 * left and right columns, the top and bottom rows, and the corners or the 1-wide and 1-high cases.
 * At the border, a neighbour outside the image is replaced by the nearest in-image pixel, so every
 * pixel still sums nine samples per channel. Each sum goes through ImageLookupTables.Step9Table
 * and alpha is forced to 0xff. Results are copied back into bmpBits1 when requested or when
 * scratch memory was used, and the scratch block is disposed on both the normal and the exception
 * path.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Class EdgeFilter
/// 
///
/// [Japanese comment]
/// 画像処理のサブルーチンたちをまとめたクラス
/// 
/// </summary>
internal sealed partial class EdgeFilter
{

    #region Method of Bluring reusing picture data

    /// <summary>
    /// メソッド FilterNeighborhood
    ///  
    /// [Japanese comment] 上書きを伴った平滑化フィルタ処理を実行する。引数をコメントで記載。
    /// </summary>
    /// <param name="widthIn">in:画像の幅</param>
    /// <param name="heightIn">in:画像の高さ</param>
    /// <param name="bmpBits1">in: 入力画像の画素配列の先頭アドレス</param>
    /// <param name="outBmp">out:演算結果の格納先アドレス。null のときは作業領域を確保する</param>
    /// <param name="doesCopyArrayContentSeparately">in: 演算結果を入力画像へコピーし直すかどうか</param>
    private static unsafe void FilterNeighborhood(
            int widthIn,
            int heightIn,
            UInt32* bmpBits1,
            UInt32* outBmp,
            bool doesCopyArrayContentSeparately
    )
    {
        // Pixel count of the image. It also serves as the offset one past the last pixel, used to
        // locate the bottom row and as the copy-back length.
        int memSize = 0;
        // av is a stack pixel assembled one byte at a time through outPixel and then stored into
        // the output as a single UInt32.
        UInt32 av = 0;
        byte* outPixel = null;
        // Write cursor into outBmp. It moves one pixel per step along rows and widthIn pixels per
        // step down columns.
        UInt32* workBmp3 = null;
        // The work pointers cover the 3x3 window. Digits 1, 2 and 3 are the upper, middle and
        // lower rows, and C, O and E are the left, centre and right columns. Border cases point
        // several of them at the same pixel to repeat it.
        byte* workC1 = null;
        byte* workO1 = null;
        byte* workE1 = null;
        byte* workC2 = null;
        byte* workO2 = null;
        byte* workE2 = null;
        byte* workC3 = null;
        byte* workO3 = null;
        byte* workE3 = null;
        // Per-channel sums of bytes 0, 1 and 2 of the nine samples. Each lies in 0..2295 (9 x
        // 255), which is the index range Step9Table must cover.
        int rr = 0;
        int gg = 0;
        int bb = 0;
        // Non-null only when this method allocated scratch memory. That also forces the copy-back
        // and the disposal further down.
        PooledBlock mp = null;

        // [Japanese comment]  引数チェック
        if (widthIn < 1) throw new InvalidArgumentException();
        // These checks sit outside the try, so their exceptions reach the caller as they are, not
        // wrapped in LookupMissException.
        if (heightIn < 1) throw new InvalidArgumentException();

        if (bmpBits1 == null) throw new InvalidArgumentException();

        // Every failure from here on is caught below, the scratch block is released, and the
        // failure is rethrown in wrapped form.
        try
        {
            // The byte sizes, bottom-row offsets and copy loop below all derive from this product.
            memSize = widthIn * heightIn;

            // もし出力先が指定されていなかったら、新しく確保する
            if (outBmp == null)
            {
                // 確保する大きさは4096バイト単位に切り上げる
                int byteSize = memSize * 4;
                // Rounds up to a multiple of 4096 by clearing the low 12 bits and adding one page
                // if anything was cleared. For 100x100: 40000 bytes, 40000>>12<<12 = 36864, which
                // is not equal, so 40960 is allocated. For 32x32, 4096 bytes stays 4096.
                int allocSize = (byteSize >> 12 << 12) == byteSize ? byteSize : (byteSize >> 12 << 12) + 4096;
                // The block only has to hold memSize UInt32 values; the rounding just adds slack
                // at the end.
                mp = BlockAllocator.AllocateStandardBytes(allocSize, false);
                if (mp == null)
                {
                    // This is thrown inside the try, so the caller receives it wrapped in
                    // LookupMissException.
                    throw new AbortException();
                }
                // From here on, outBmp is scratch memory apart from bmpBits1, so the sums keep
                // reading unblurred input until the copy-back.
                outBmp = (UInt32*)mp.baseAddress;
            }

            // Byte k written through outPixel lands at byte k of the stored pixel, because the
            // store copies av's memory as is. Channel order in the output therefore matches the
            // input.
            outPixel = (byte*)&av;

            // The interior needs a full 3x3 window. For width and height of at least 3, it covers
            // rows 1..h-2 and columns 1..w-2.
            if (widthIn >= 3 && heightIn >= 3)
            {
                // 外周を除いた内部の画素を処理する
                workBmp3 = outBmp + widthIn + 1;

                // C1 starts at row 0, column 0. C2 and C3 are one and two rows below, a row being
                // widthIn*4 bytes.
                workC1 = (byte*)bmpBits1;
                workC2 = workC1 + widthIn * 4;
                workC3 = workC2 + widthIn * 4;

                // O and E sit one and two pixels to the right of C, so O2 is the window centre. It
                // lines up with workBmp3 at row 1, column 1.
                workO1 = workC1 + 4;
                workO2 = workC2 + 4;
                workO3 = workC3 + 4;

                workE1 = workO1 + 4;
                workE2 = workO2 + 4;
                workE3 = workO3 + 4;

                // i1 is the window's top row, from 0 to h-3. The pixel written belongs to output
                // row i1+1.
                for (int i1 = 0; i1 < heightIn - 2; i1++)
                {
                    // Runs w-2 times per row. For width 5, it writes columns 1, 2 and 3 and leaves
                    // columns 0 and 4 to the column passes.
                    for (int j1 = 0; j1 < widthIn - 2; j1++)
                    {
                        // 縦横3x3の移動平均演算を行って画素値を作る
                        rr = *workC1 + *workO1 + *workE1 +
                             *workC2 + *workO2 + *workE2 +
                             *workC3 + *workO3 + *workE3;
                        *outPixel = ImageLookupTables.Step9Table[rr];

                        // Offsets +1 and +2 read the next two channel bytes of each sample. Byte 3
                        // (alpha) is never read.
                        gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                             *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                             *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                        *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                        bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                             *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                             *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                        *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                        // 不透明度を100%に設定
                        *(outPixel + 3) = (byte)0xff;

                        // 出力先に上書きする 
                        *workBmp3 = av;
                        // Keeps the output cursor aligned with O2, the window centre.
                        workBmp3 += 1;

                        // All nine pointers slide right one pixel (4 bytes) together, so the
                        // window keeps its shape.
                        workC1 += 4;
                        workC2 += 4;
                        workC3 += 4;
                        workO1 += 4;
                        workO2 += 4;
                        workO3 += 4;
                        workE1 += 4;
                        workE2 += 4;
                        workE3 += 4;
                    }

                    // 行末と次の行頭の画素を飛ばす
                    workBmp3 += 2;

                    // After the inner loop, each C pointer sits at column w-2. Adding 8 bytes (two
                    // pixels) reaches column 0 of the next row, moving the window down one row.
                    // workBmp3 likewise moves from row r, column w-1 to row r+1, column 1.
                    workC1 += 8;
                    workC2 += 8;
                    workC3 += 8;
                    workO1 += 8;
                    workO2 += 8;
                    workO3 += 8;
                    workE1 += 8;
                    workE2 += 8;
                    workE3 += 8;
                }
            }

            // [Japanese comment] 左右の端の列を処理する
            if (heightIn >= 3)
            {
                // With two or more columns, the left and right edges are done separately. A single
                // column has no neighbour on either side and goes to the else branch.
                if (widthIn >= 2)
                {
                    // 左端の列を上から下に舐める
                    // 左隣は自分自身の値で代用する
                    workBmp3 = outBmp + widthIn;

                    // Left column: O aliases C at column 0, so the pixel itself stands in for its
                    // left neighbour. Column 0 supplies six of the nine samples and column 1
                    // supplies three. Output starts at row 1, column 0.
                    workC1 = (byte*)bmpBits1;
                    workC2 = workC1 + widthIn * 4;
                    workC3 = workC2 + widthIn * 4;

                    workO1 = workC1;
                    workO2 = workC2;
                    workO3 = workC3;

                    workE1 = workO1 + 4;
                    workE2 = workO2 + 4;
                    workE3 = workO3 + 4;

                    // Covers rows 1..h-2. The top and bottom pixels of this column are corners and
                    // are written later.
                    for (int i1 = 0; i1 < heightIn - 2; i1++)
                    {
                        rr = *workC1 + *workO1 + *workE1 +
                             *workC2 + *workO2 + *workE2 +
                             *workC3 + *workO3 + *workE3;
                        *outPixel = ImageLookupTables.Step9Table[rr];

                        gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                             *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                             *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                        *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                        bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                             *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                             *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                        *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                        // 不透明度を100%に設定
                        *(outPixel + 3) = (byte)0xff;

                        // 出力先に上書きする 
                        *workBmp3 = av;

                        workBmp3 += widthIn;

                        // Only the C pointers advance. O and E are re-derived from them below,
                        // which keeps the alias intact on every row.
                        workC1 += widthIn * 4;
                        workC2 += widthIn * 4;
                        workC3 += widthIn * 4;

                        workO1 = workC1;
                        workO2 = workC2;
                        workO3 = workC3;

                        workE1 = workO1 + 4;
                        workE2 = workO2 + 4;
                        workE3 = workO3 + 4;
                    }

                    // 右端の列を上から下に舐める
                    // 右隣は自分自身の値で代用する
                    workBmp3 = outBmp + widthIn * 2 - 1;

                    // bmpBits1 + widthIn is row 1, column 0 in UInt32 units, and stepping back 4
                    // bytes reaches the last pixel of row 0. For width 5, that is byte 16, which
                    // is pixel 4. The output pixel is 2*widthIn-1, the last column of row 1.
                    workE1 = (byte*)(bmpBits1 + widthIn) - 4;
                    workE2 = workE1 + widthIn * 4;
                    workE3 = workE2 + widthIn * 4;

                    // Mirror of the left column: O aliases E at the last column, so the right
                    // neighbour is the pixel itself. The C pointers sit one pixel to the left.
                    workO1 = workE1;
                    workO2 = workE2;
                    workO3 = workE3;

                    workC1 = workO1 - 4;
                    workC2 = workO2 - 4;
                    workC3 = workO3 - 4;

                    for (int i1 = 0; i1 < heightIn - 2; i1++)
                    {
                        rr = *workC1 + *workO1 + *workE1 +
                             *workC2 + *workO2 + *workE2 +
                             *workC3 + *workO3 + *workE3;
                        *outPixel = ImageLookupTables.Step9Table[rr];

                        gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                             *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                             *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                        *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                        bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                             *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                             *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                        *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                        // 不透明度を100%に設定
                        *(outPixel + 3) = (byte)0xff;

                        // 出力先に上書きする 
                        *workBmp3 = av;

                        workBmp3 += widthIn;

                        // Here E is the anchor that advances one row. O and C are rebuilt from it.
                        workE1 += widthIn * 4;
                        workE2 += widthIn * 4;
                        workE3 += widthIn * 4;

                        workO1 = workE1;
                        workO2 = workE2;
                        workO3 = workE3;

                        workC1 = workO1 - 4;
                        workC2 = workO2 - 4;
                        workC3 = workO3 - 4;
                    }
                }
                else
                {
                    // 幅が1画素のときは、上下の値だけで色を決める
                    workBmp3 = outBmp + 1;

                    // Single column: one row is just 4 bytes, so C1..C3 are pixels 0..2. O and E
                    // alias C, so each of the three vertical samples counts three times. Output
                    // starts at pixel 1.
                    workC1 = (byte*)bmpBits1;
                    workC2 = workC1 + 4;
                    workC3 = workC2 + 4;

                    workO1 = workC1;
                    workO2 = workC2;
                    workO3 = workC3;

                    workE1 = workO1;
                    workE2 = workO2;
                    workE3 = workO3;

                    // Writes pixels 1..h-2. The top and bottom pixels are handled in the width-1
                    // branch further down.
                    for (int i1 = 0; i1 < heightIn - 2; i1++)
                    {
                        rr = *workC1 + *workO1 + *workE1 +
                             *workC2 + *workO2 + *workE2 +
                             *workC3 + *workO3 + *workE3;
                        *outPixel = ImageLookupTables.Step9Table[rr];

                        gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                             *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                             *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                        *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                        bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                             *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                             *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                        *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                        // 不透明度を100%に設定
                        *(outPixel + 3) = (byte)0xff;

                        // 出力先に上書きする 
                        *workBmp3 = av;

                        workBmp3 += 1;

                        // Moves down one row, which in a single-column image is one pixel, or 4
                        // bytes.
                        workC1 += 4;
                        workC2 += 4;
                        workC3 += 4;

                        workO1 = workC1;
                        workO2 = workC2;
                        workO3 = workC3;

                        workE1 = workO1;
                        workE2 = workO2;
                        workE3 = workO3;
                    }
                }
            }

            // [Japanese comment] 上下の端の行を処理する
            if (widthIn >= 3)
            {
                // Top and bottom rows, columns 1..w-2 only. With a single row, the else branch
                // below uses that row for all three window rows.
                if (heightIn >= 2)
                {
                    // 上端の行を左から右に浄め、
                    // 上隣は自分自身の値で代用する
                    workBmp3 = outBmp + 1;

                    // Top row: C1 and C2 both point at row 0, so row 0 stands in for the row
                    // above. Row 0 gives six samples and row 1 gives three. Output starts at row
                    // 0, column 1.
                    workC1 = (byte*)bmpBits1;
                    workC2 = workC1;
                    workC3 = workC2 + widthIn * 4;

                    workO1 = workC1 + 4;
                    workO2 = workO1;
                    workO3 = workC3 + 4;

                    workE1 = workO1 + 4;
                    workE2 = workE1;
                    workE3 = workO3 + 4;

                    // Runs w-2 times; columns 0 and w-1 of this row are corners.
                    for (int i1 = 0; i1 < widthIn - 2; i1++)
                    {
                        rr = *workC1 + *workO1 + *workE1 +
                             *workC2 + *workO2 + *workE2 +
                             *workC3 + *workO3 + *workE3;
                        *outPixel = ImageLookupTables.Step9Table[rr];

                        gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                             *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                             *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                        *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                        bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                             *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                             *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                        *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                        // 不透明度を100%に設定
                        *(outPixel + 3) = (byte)0xff;

                        // 出力先に上書きする 
                        *workBmp3 = av;

                        workBmp3 += 1;

                        workC1 += 4;
                        // The upper and middle window rows are reset to the same address on every
                        // step, keeping row 0 doubled.
                        workC2 = workC1;
                        workC3 += 4;

                        workO1 = workC1 + 4;
                        workO2 = workO1;
                        workO3 = workC3 + 4;

                        workE1 = workO1 + 4;
                        workE2 = workE1;
                        workE3 = workO3 + 4;
                    }

                    // 下端の行を左から右に浄め、
                    // 下隣は自分自身の値で代用する
                    workBmp3 = outBmp + memSize - widthIn + 1;

                    // bmpBits1 + memSize - 2*widthIn is row h-2, column 0. For a 5x4 image that is
                    // pixel 10, and the output starts at 20-5+1 = 16, which is row 3, column 1. C3
                    // aliases C2, so the last row counts twice.
                    workC1 = (byte*)(bmpBits1 + memSize - widthIn * 2);
                    workC2 = workC1 + widthIn * 4;
                    workC3 = workC2;

                    workO1 = workC1 + 4;
                    workO2 = workC2 + 4;
                    workO3 = workO2;

                    workE1 = workO1 + 4;
                    workE2 = workO2 + 4;
                    workE3 = workE2;

                    for (int i1 = 0; i1 < widthIn - 2; i1++)
                    {
                        rr = *workC1 + *workO1 + *workE1 +
                             *workC2 + *workO2 + *workE2 +
                             *workC3 + *workO3 + *workE3;
                        *outPixel = ImageLookupTables.Step9Table[rr];

                        gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                             *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                             *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                        *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                        bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                             *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                             *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                        *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                        // 不透明度を100%に設定
                        *(outPixel + 3) = (byte)0xff;

                        // 出力先に上書きする 
                        *workBmp3 = av;

                        workBmp3 += 1;

                        workC1 += 4;
                        workC2 += 4;
                        workC3 = workC2;

                        workO1 = workC1 + 4;
                        workO2 = workC2 + 4;
                        workO3 = workO2;

                        workE1 = workO1 + 4;
                        workE2 = workO2 + 4;
                        workE3 = workE2;
                    }
                }
                else
                {
                    // 高さが1画素のときは、左右の値だけで色を決める
                    workBmp3 = outBmp + 1;

                    // Single row of width 3 or more: all three window rows alias row 0, so each of
                    // the three horizontal samples counts three times.
                    workC1 = (byte*)bmpBits1;
                    workC2 = workC1;
                    workC3 = workC2;

                    workO1 = workC1 + 4;
                    workO2 = workO1;
                    workO3 = workO2;

                    workE1 = workO1 + 4;
                    workE2 = workE1;
                    workE3 = workE2;

                    // Writes columns 1..w-2. The two end pixels are set in the last else branch
                    // below.
                    for (int i1 = 0; i1 < widthIn - 2; i1++)
                    {
                        rr = *workC1 + *workO1 + *workE1 +
                             *workC2 + *workO2 + *workE2 +
                             *workC3 + *workO3 + *workE3;
                        *outPixel = ImageLookupTables.Step9Table[rr];

                        gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                             *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                             *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                        *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                        bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                             *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                             *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                        *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                        // 不透明度を100%に設定
                        *(outPixel + 3) = (byte)0xff;

                        // 出力先に上書きする 
                        *workBmp3 = av;

                        workBmp3 += 1;

                        workC1 += 4;
                        workC2 = workC1;
                        workC3 = workC2;

                        workO1 = workC1 + 4;
                        workO2 = workO1;
                        workO3 = workO2;

                        workE1 = workO1 + 4;
                        workE2 = workE1;
                        workE3 = workE2;
                    }
                }
            }

            // 四隅を処理する
            if (widthIn >= 2 && heightIn >= 2)
            {
                // 左上角を作る 
                workBmp3 = outBmp;

                // Top-left corner: by aliasing, the pixel itself is counted four times, its right
                // and lower neighbours twice each, and the diagonal once, giving nine samples.
                workC1 = (byte*)bmpBits1;
                workC2 = workC1;
                workC3 = workC2 + widthIn * 4;

                workO1 = workC1;
                workO2 = workO1;
                workO3 = workC3;

                workE1 = workO1 + 4;
                workE2 = workE1;
                workE3 = workO3 + 4;

                rr = *workC1 + *workO1 + *workE1 +
                     *workC2 + *workO2 + *workE2 +
                     *workC3 + *workO3 + *workE3;
                *outPixel = ImageLookupTables.Step9Table[rr];

                gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                     *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                     *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                     *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                     *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                // 不透明度を100%に設定
                *(outPixel + 3) = (byte)0xff;

                // 出力先に上書きする 
                *workBmp3 = av;

                // 右上角を作る
                workBmp3 = outBmp + widthIn - 1;

                // Top-right corner: built from the last pixel of row 0 in the same way as the
                // right column. It uses only rows 0 and 1, with row 0 doubled.
                workE1 = (byte*)(bmpBits1 + widthIn) - 4;
                workE2 = workE1;
                workE3 = workE2 + widthIn * 4;

                workO1 = workE1;
                workO2 = workO1;
                workO3 = workE3;

                workC1 = workO1 - 4;
                workC2 = workC1;
                workC3 = workO3 - 4;

                rr = *workC1 + *workO1 + *workE1 +
                     *workC2 + *workO2 + *workE2 +
                     *workC3 + *workO3 + *workE3;
                *outPixel = ImageLookupTables.Step9Table[rr];

                gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                     *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                     *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                     *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                     *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                // 不透明度を100%に設定
                *(outPixel + 3) = (byte)0xff;

                // 出力先に上書きする 
                *workBmp3 = av;

                // 左下角を作る
                workBmp3 = outBmp + memSize - widthIn;

                // Bottom-left corner: rows h-2 and h-1 at columns 0 and 1. The last row and column
                // 0 are each doubled.
                workC1 = (byte*)(bmpBits1 + memSize - widthIn * 2);
                workC2 = workC1 + widthIn * 4;
                workC3 = workC2;

                workO1 = workC1;
                workO2 = workC2;
                workO3 = workO2;

                workE1 = workO1 + 4;
                workE2 = workO2 + 4;
                workE3 = workE2;

                rr = *workC1 + *workO1 + *workE1 +
                     *workC2 + *workO2 + *workE2 +
                     *workC3 + *workO3 + *workE3;
                *outPixel = ImageLookupTables.Step9Table[rr];

                gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                     *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                     *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                     *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                     *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                // 不透明度を100%に設定
                *(outPixel + 3) = (byte)0xff;

                // 出力先に上書きする 
                *workBmp3 = av;

                // 右下角を作る
                workBmp3 = outBmp + memSize - 1;

                // bmpBits1 + memSize - widthIn is the start of the last row, so stepping back 4
                // bytes lands on the last pixel of row h-2. For 5x4 that is pixel 14, and E2 is
                // pixel 19, the bottom-right pixel.
                workE1 = (byte*)(bmpBits1 + memSize - widthIn) - 4;
                workE2 = workE1 + widthIn * 4;
                workE3 = workE2;

                workO1 = workE1;
                workO2 = workE2;
                workO3 = workO2;

                workC1 = workO1 - 4;
                workC2 = workO2 - 4;
                workC3 = workC2;

                rr = *workC1 + *workO1 + *workE1 +
                     *workC2 + *workO2 + *workE2 +
                     *workC3 + *workO3 + *workE3;
                *outPixel = ImageLookupTables.Step9Table[rr];

                gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                     *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                     *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                     *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                     *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                // 不透明度を100%に設定
                *(outPixel + 3) = (byte)0xff;

                // 出力先に上書きする
                *workBmp3 = av;
            }
            else if (widthIn == 1 && heightIn == 1)
            {
                // 画素数が1x1の時の処理
                workBmp3 = outBmp;

                // 1x1 image: all nine pointers alias the only pixel, so each channel sum is nine
                // times its value.
                workC1 = (byte*)bmpBits1;
                workC2 = workC1;
                workC3 = workC2;

                workO1 = workC1;
                workO2 = workO1;
                workO3 = workO2;

                workE1 = workO1;
                workE2 = workE1;
                workE3 = workE2;

                // Uses the same table lookup, with the single pixel repeated nine times as input.
                rr = *workC1 + *workO1 + *workE1 +
                     *workC2 + *workO2 + *workE2 +
                     *workC3 + *workO3 + *workE3;
                *outPixel = ImageLookupTables.Step9Table[rr];

                gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                     *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                     *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                     *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                     *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                // 不透明度を100%に設定
                *(outPixel + 3) = (byte)0xff;

                // 出力先に上書きする 
                *workBmp3 = av;
            }
            else if (widthIn == 1)
            {
                // 画素数が1列のbitmapのときの処理
                // 上端
                workBmp3 = outBmp;

                // Single column with height 2 or more, top pixel: rows are 4 bytes apart, so C3 is
                // pixel 1. Pixel 0 gives six samples and pixel 1 gives three.
                workC1 = (byte*)bmpBits1;
                workC2 = workC1;
                workC3 = workC2 + 4;

                workO1 = workC1;
                workO2 = workO1;
                workO3 = workC3;

                workE1 = workO1;
                workE2 = workE1;
                workE3 = workO3;

                rr = *workC1 + *workO1 + *workE1 +
                     *workC2 + *workO2 + *workE2 +
                     *workC3 + *workO3 + *workE3;
                *outPixel = ImageLookupTables.Step9Table[rr];

                gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                     *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                     *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                     *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                     *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                // 不透明度を100%に設定
                *(outPixel + 3) = (byte)0xff;

                // 出力先に上書きする 
                *workBmp3 = av;

                // 下端
                workBmp3 = outBmp + memSize - widthIn;

                // Single column, bottom pixel: memSize - 2*widthIn is pixel h-2, and C2 is pixel
                // h-1. For height 4, pixels 2 and 3 give three and six samples, and the output is
                // pixel 3. With height 2, this reads the same two pixels as the top, with the
                // weights swapped.
                workC1 = (byte*)(bmpBits1 + memSize - widthIn * 2);
                workC2 = workC1 + 4;
                workC3 = workC2;

                workO1 = workC1;
                workO2 = workC2;
                workO3 = workO2;

                workE1 = workO1;
                workE2 = workO2;
                workE3 = workE2;

                rr = *workC1 + *workO1 + *workE1 +
                     *workC2 + *workO2 + *workE2 +
                     *workC3 + *workO3 + *workE3;
                *outPixel = ImageLookupTables.Step9Table[rr];

                gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                     *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                     *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                     *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                     *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                // 不透明度を100%に設定
                *(outPixel + 3) = (byte)0xff;

                // 出力先に上書きする 
                *workBmp3 = av;
            }
            else
            {
                // 画素数が1行のbitmapのときの処理
                // 左端
                workBmp3 = outBmp;

                // Reached only for a single row of width 2 or more. Left end: column 0 gives six
                // samples and column 1 gives three.
                workC1 = (byte*)bmpBits1;
                workC2 = workC1;
                workC3 = workC2;

                workO1 = workC1;
                workO2 = workO1;
                workO3 = workO2;

                workE1 = workO1 + 4;
                workE2 = workE1;
                workE3 = workE2;

                rr = *workC1 + *workO1 + *workE1 +
                     *workC2 + *workO2 + *workE2 +
                     *workC3 + *workO3 + *workE3;
                *outPixel = ImageLookupTables.Step9Table[rr];

                gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                     *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                     *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                     *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                     *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                // 不透明度を100%に設定
                *(outPixel + 3) = (byte)0xff;

                // 出力先に上書きする 
                *workBmp3 = av;

                // 右端
                workBmp3 = outBmp + widthIn - 1;

                // Right end of the single row: the last pixel gives six samples and the one before
                // it gives three. The output is pixel widthIn-1.
                workE1 = (byte*)(bmpBits1 + widthIn) - 4;
                workE2 = workE1;
                workE3 = workE2;

                workO1 = workE1;
                workO2 = workO1;
                workO3 = workO2;

                workC1 = workO1 - 4;
                workC2 = workC1;
                workC3 = workC2;

                rr = *workC1 + *workO1 + *workE1 +
                     *workC2 + *workO2 + *workE2 +
                     *workC3 + *workO3 + *workE3;
                *outPixel = ImageLookupTables.Step9Table[rr];

                gg = *(workC1 + 1) + *(workO1 + 1) + *(workE1 + 1) +
                     *(workC2 + 1) + *(workO2 + 1) + *(workE2 + 1) +
                     *(workC3 + 1) + *(workO3 + 1) + *(workE3 + 1);
                *(outPixel + 1) = ImageLookupTables.Step9Table[gg];

                bb = *(workC1 + 2) + *(workO1 + 2) + *(workE1 + 2) +
                     *(workC2 + 2) + *(workO2 + 2) + *(workE2 + 2) +
                     *(workC3 + 2) + *(workO3 + 2) + *(workE3 + 2);
                *(outPixel + 2) = ImageLookupTables.Step9Table[bb];

                // 不透明度を100%に設定
                *(outPixel + 3) = (byte)0xff;

                // 出力先に上書きする
                *workBmp3 = av;
            }

            // [Japanese comment] 出力先がローカルに確保した領域の場合、または指定された場合は、入力先のbitmap配列に
            // [Japanese comment] 出力結果をコピー貼り付けする
            if (doesCopyArrayContentSeparately == true || mp != null)
            {
                // Runs when the caller asked for it or when scratch memory was used. With a
                // caller-supplied outBmp and the flag false, bmpBits1 is left unchanged and the
                // result stays only in outBmp.
                for (int i = 0; i < memSize; i++)
                {
                    // Copies memSize whole pixels, alpha included, so bmpBits1 ends up holding the
                    // blurred image.
                    bmpBits1[i] = outBmp[i];
                }
            }

            // 領域を解放
            if (mp != null)
            {
                // Freed only after the copy-back has read from it. Clearing mp keeps the catch
                // block from disposing it again.
                mp.Dispose();
                mp = null;
            }

        }
        catch (Exception e)
        {
            // 例外が発生したときは領域を解放してから再度例外を発出させる
            if (mp != null)
            {
                // Scratch memory is released before rethrowing, so a failed call leaves no block
                // held.
                mp.Dispose();
                mp = null;
            }
            // Every exception from the try, including the AbortException for a failed allocation,
            // reaches the caller as LookupMissException wrapping the original.
            throw new LookupMissException(e);
        }
    }
    #endregion

}
