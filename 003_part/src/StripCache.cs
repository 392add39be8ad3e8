/*
 * Keeps three pools of solid-colour PooledBitmap objects, each a fixed table of 1024 slots with
 * its own CriticalLock. Colour bars are keyed by colour, vertical strips by colour and width, and
 * horizontal strips by colour and height. Widths and heights are rounded up to multiples of 32 so
 * that nearby sizes share one bitmap. Each Get method either raises the count of a live matching
 * slot or creates and fills a bitmap in the first empty slot, and the matching Release method
 * lowers the count and disposes the bitmap at zero. DrawTiled clips a rectangle to a bounds
 * rectangle and DrawTiledRegion covers it by repeating a bitmap, while two helpers measure and
 * draw text on a Bitmap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
///単色ビットマップの共有管理（色帯／縦帯／横帯）と描画補助
/// </summary>
sealed class StripCache
{
    //============================================================
    //色帯ビットマップ管理

    /// <summary>
    ///素材管理オブジェクト操作時専用の排他制御オブジェクト
    /// </summary>
    static CriticalLock barLock;

    //============================================================

    /// <summary>
    ///配列
    /// </summary>
    static PooledBitmap[] bars;

    /// <summary>
    ///参照カウンタ配列
    /// </summary>
    static UInt32[] barRefCounts;

    //============================================================

    /// <summary>
    ///色配列
    /// </summary>
    static Color[] barColors;

    //============================================================
    //縦帯ビットマップ管理

    /// <summary>
    ///素材管理オブジェクト操作時専用の排他制御オブジェクト
    /// </summary>
    static CriticalLock verticalLock;

    //============================================================

    /// <summary>
    ///配列
    /// </summary>
    static PooledBitmap[] verticalStrips;

    /// <summary>
    ///参照カウンタ配列
    /// </summary>
    static UInt32[] verticalRefCounts;

    /// <summary>
    ///幅情報配列
    ///（※32の倍数に切り上げた幅）
    /// </summary>
    static UInt32[] verticalWidths;

    //============================================================

    /// <summary>
    ///色配列
    /// </summary>
    static Color[] verticalColors;

    //============================================================
    //横帯ビットマップ管理

    /// <summary>
    ///素材管理オブジェクト操作時専用の排他制御オブジェクト
    /// </summary>
    static CriticalLock horizontalLock;

    //============================================================

    /// <summary>
    ///配列
    /// </summary>
    static PooledBitmap[] horizontalStrips;

    /// <summary>
    ///参照カウンタ配列
    /// </summary>
    static UInt32[] horizontalRefCounts;

    //============================================================

    /// <summary>
    ///高さ情報配列
    ///（※32の倍数に切り上げた高さ）
    /// </summary>
    static UInt32[] horizontalHeights;

    //============================================================

    /// <summary>
    ///色配列
    /// </summary>
    static Color[] horizontalColors;

    //============================================================

    /// <summary>
    ///コンストラクタ
    /// </summary>
    static StripCache()
    {
        //============================================================
        //色帯ビットマップ管理

        //============================================================
        //操作排他制御オブジェクト・配列の初期化

        //インスタンスの作成
        barLock = new CriticalLock();

        //配列の領域を確保
        bars = new PooledBitmap[1024];
        // A bar slot is free while its bitmap entry is null. The count and colour in a free slot
        // are ignored, because lookups also require a non-null bitmap.
        barRefCounts = new UInt32[1024];

        //配列の初期化
        for (int i = 0; i < (int)bars.Length; i++)
        {
            bars[i] = null;
            barRefCounts[i] = 0;
        }

        //============================================================

        //色管理部

        barColors = new Color[1024];//配列の領域を確保

        //配列の初期化
        for (int i = 0; i < (int)bars.Length; i++)
            barColors[i] = Color.Black;

        //============================================================
        //縦帯ビットマップ管理

        //============================================================
        //操作排他制御オブジェクト・配列の初期化

        //インスタンスの作成
        verticalLock = new CriticalLock();

        //配列の領域を確保
        verticalStrips = new PooledBitmap[1024];
        // Vertical slots are keyed by colour plus rounded width, and the width is stored in
        // verticalWidths at the same index.
        verticalRefCounts = new UInt32[1024];
        verticalWidths = new UInt32[1024];

        //配列の初期化
        for (int i = 0; i < (int)verticalStrips.Length; i++)
        {
            verticalStrips[i] = null;
            verticalRefCounts[i] = 0;
            verticalWidths[i] = 0;
        }

        //============================================================

        //色管理部

        verticalColors = new Color[1024];//配列の領域を確保

        //配列の初期化
        for (int i = 0; i < (int)verticalStrips.Length; i++)
            verticalColors[i] = Color.Black;

        //============================================================
        //横帯ビットマップ管理

        //============================================================
        //操作排他制御オブジェクト・配列の初期化

        //インスタンスの作成
        horizontalLock = new CriticalLock();

        //配列の領域を確保
        horizontalStrips = new PooledBitmap[1024];
        // Horizontal slots are keyed by colour plus rounded height, and the height is stored in
        // horizontalHeights at the same index.
        horizontalRefCounts = new UInt32[1024];
        horizontalHeights = new UInt32[1024];

        //配列の初期化
        for (int i = 0; i < (int)horizontalStrips.Length; i++)
        {
            horizontalStrips[i] = null;
            horizontalRefCounts[i] = 0;
            horizontalHeights[i] = 0;
        }

        //============================================================

        //色管理部

        horizontalColors = new Color[1024];//配列の領域を確保

        //配列の初期化
        for (int i = 0; i < (int)horizontalStrips.Length; i++)
            horizontalColors[i] = Color.Black;

        //============================================================
    }

    //============================================================
    //色帯ビットマップ管理

    //============================================================
    /// <summary>
    ///色帯ビットマップの参照オブジェクト獲得メソッド
    /// </summary>
    /// <param name="color">塗りつぶし色</param>
    /// <returns>PooledBitmapオブジェクト</returns>
    internal static PooledBitmap GetColorBar(Color color)
    {
        //処理中ハンドラ
        int handle = 0;

        // Stays null if all 1024 bar slots are in use, and that null is returned.
        PooledBitmap bar = null;

        // Spins on barLock.TryEnter until a nonzero handle is written. Every return releases
        // barLock with that handle, and the catch treats handle 0 as the lock never having been
        // held.
        try
        {
            //処理待機ループ
            do { barLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)bars.Length; i++)
                //アタッチされていれば
                if (color == barColors[i] && null != bars[i])
                {
                    //獲得オブジェクトを取得
                    bar = bars[i];

                    //参照カウンタをインクリメント
                    barRefCounts[i]++;

                    //獲得オブジェクトを返す
                    barLock.Exit(handle);
                    // The same bitmap is handed to every holder of this colour, so any change to
                    // its pixels is seen by all of them.
                    return (bar);
                }

            //==========

            //未使用領域の検索
            for (int j = 0; j < (int)bars.Length; j++)
            {
                //領域が空いていれば
                if (null == bars[j])
                {
                    //ビットマップの作成
                    try
                    {
                        // Bars are as wide as the primary screen's working area and 250 pixels
                        // tall, then filled with the colour's ARGB value. If either step throws, a
                        // partly built bitmap is disposed, the slot stays empty and null is
                        // returned.
                        bar = PooledBitmap.CreateBlank(0, Screen.PrimaryScreen.WorkingArea.Width, 250);
                        bar.FillWithArgb((uint)color.ToArgb());
                    }
                    catch (Exception)
                    {
                        if (null != bar)
                            bar.Dispose();

                        bar = null;

                        //配列管理情報の初期化
                        bars[j] = null;
                        barRefCounts[j] = 0;

                        //獲得オブジェクトを返す
                        barLock.Exit(handle);
                        return (bar);
                    }

                    //配列の更新
                    bars[j] = bar;

                    //配列管理情報の更新
                    barColors[j] = color;

                    //参照カウンタを１にする
                    barRefCounts[j] = 1;

                    //獲得オブジェクトを返す
                    barLock.Exit(handle);
                    return (bar);
                }
            }

            //獲得オブジェクトを返す
            barLock.Exit(handle);
            return (bar);
        }

        //操作ではエラー発生（メモリー不足）
        catch (Exception)
        {
            if (handle != 0)
                barLock.Exit(handle);

            // Unexpected failures in the search also return null, releasing the lock only if it
            // was taken.
            return (null);
        }
    }

    /// <summary>
    ///色帯ビットマップの開放メソッド
    /// </summary>
    /// <param name="bar">PooledBitmapオブジェクト</param>
    /// <exception cref="InvalidArgumentException">PooledBitmapオブジェクトがnullの場合</exception>
    internal static void ReleaseColorBar(PooledBitmap bar)
    {
        //処理中ハンドラ
        int handle = 0;

        //開放オブジェクト取得
        if (null == bar)
            throw new InvalidArgumentException();

        // Bars are looked up by reference. A bitmap not in the table falls through to the
        // InvalidStateException at the end, which the catch below absorbs.
        try
        {
            //処理待機ループ
            do { barLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)bars.Length; i++)
                //オブジェクトが見つかったら
                if (bars[i] == bar)
                {
                    //参照カウンタをデクリメント
                    barRefCounts[i]--;

                    //最後の参照まで開放されていれば
                    if (0 == barRefCounts[i])
                    {
                        //オブジェクトを解放
                        try
                        {
                            //配列管理情報の初期化
                            bars[i] = null;

                            //メモリー解放
                            bar.Dispose();
                        }

                        //操作キャンセル
                        catch (Exception)
                        {
                        }

                        //オブジェクト解放処理を終了
                        barLock.Exit(handle);
                        // The slot is nulled before Dispose and errors from Dispose are ignored,
                        // so the slot is free either way.
                        return;
                    }

                    //参照が登録より多ければ
                    if (barRefCounts[i] < 0)
                    {
                        //領域操作にエラー発生
                        barLock.Exit(handle);
                        // Handle is cleared after Exit so the catch below does not call Exit a
                        // second time.
                        handle = 0;
                        throw new InvalidStateException();
                    }

                    //オブジェクト解放処理を終了
                    barLock.Exit(handle);
                    return;
                }

            //領域操作にエラー発生
            barLock.Exit(handle);
            handle = 0;

            //要求データのエラーを発生
            throw new InvalidStateException();
        }

        //操作ではエラー発生（メモリー不足）
        catch (Exception)
        {
            // Every exception from the search is swallowed here after the lock is released,
            // including both InvalidStateException cases thrown above.
            if (handle != 0)
                barLock.Exit(handle);
        }
    }
    //色帯ビットマップ管理
    //============================================================

    //============================================================
    //縦帯ビットマップ管理

    //============================================================
    /// <summary>
    ///縦帯ビットマップの参照オブジェクト獲得メソッド
    /// </summary>
    /// <param name="color">塗りつぶし色</param>
    /// <param name="width">幅</param>
    /// <returns>PooledBitmapオブジェクト</returns>
    /// <exception cref="InvalidArgumentException">幅が1未満の場合</exception>
    internal static PooledBitmap GetVerticalStrip(Color color, int width)
    {
        //処理中ハンドラ
        int handle = 0;
        // Receives the width rounded up to the next multiple of 32 when width is not already one.
        int rounded = 0;

        // Stays null when every vertical slot is occupied.
        PooledBitmap strip = null;

        //値の検査
        if (1 > width)
            throw new InvalidArgumentException();
        
        //３２で割って、あまりがあれば
        //割って、ゼロとなる幅でなければ
        if (0 != (width - ((width >> 5) << 5)))
        {
            //置き換える
            rounded = width >> 5;//32で割る
            // Rounds the width up to a multiple of 32. For width 33, width >> 5 is 1 and the
            // remainder 1 is positive, so rounded becomes (1 + 1) << 5 = 64. Width 1 becomes 32,
            // and width 64 skips this block.
            rounded = (width - (rounded << 5) > 0) ? (rounded + 1) << 5 : rounded << 5;//32倍に

            // The rounded width is both the lookup key and the width of the created bitmap, so
            // requests from 33 to 64 pixels all share the 64-pixel strip.
            width = rounded;
        }

        // Spins on verticalLock.TryEnter until a nonzero handle is written. A zero handle in the
        // catch means the lock was never taken.
        try
        {
            //処理待機ループ
            do { verticalLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)verticalStrips.Length; i++)
                //アタッチされていれば
                if (color == verticalColors[i] && ( (int)verticalWidths[i]) == width && null != verticalStrips[i])
                {
                    //獲得オブジェクトを取得
                    strip = verticalStrips[i];

                    //参照カウンタをインクリメント
                    verticalRefCounts[i]++;

                    //獲得オブジェクトを返す
                    verticalLock.Exit(handle);
                    // Width is compared after rounding, so a request for 40 matches a slot stored
                    // as 64 with the same colour.
                    return (strip);
                }

            //==========

            //未使用領域の検索
            for (int j = 0; j < (int)verticalStrips.Length; j++)
            {
                //領域が空いていれば
                if (null == verticalStrips[j])
                {
                    //ビットマップの作成
                    try
                    {
                        // Vertical strips are width pixels wide and as tall as the primary
                        // screen's working area, filled with the colour's ARGB value. On failure a
                        // partly built strip is disposed and null returned.
                        strip = PooledBitmap.CreateBlank(0, width, Screen.PrimaryScreen.WorkingArea.Height);
                        strip.FillWithArgb((uint)color.ToArgb());
                    }
                    catch (Exception)
                    {
                        if (null != strip)
                            strip.Dispose();

                        strip = null;

                        //配列管理情報の初期化
                        verticalStrips[j] = null;
                        verticalRefCounts[j] = 0;

                        //獲得オブジェクトを返す
                        verticalLock.Exit(handle);
                        return (strip);
                    }

                    //配列の更新
                    verticalStrips[j] = strip;

                    //配列管理情報の更新
                    verticalColors[j] = color;
                    // The stored width is the rounded one, always a multiple of 32 and at least
                    // 32.
                    verticalWidths[j] = (uint)width;

                    //参照カウンタを１にする
                    verticalRefCounts[j] = 1;

                    //獲得オブジェクトを返す
                    verticalLock.Exit(handle);
                    return (strip);
                }
            }

            //獲得オブジェクトを返す
            verticalLock.Exit(handle);
            return (strip);
        }

        //操作ではエラー発生（メモリー不足）
        catch (Exception)
        {
            if (handle != 0)
                verticalLock.Exit(handle);

            // An unexpected failure in the search yields null, with the lock released only if it
            // was held.
            return (null);
        }
    }

    /// <summary>
    ///縦帯ビットマップの開放メソッド
    /// </summary>
    /// <param name="strip">PooledBitmapオブジェクト</param>
    /// <exception cref="InvalidArgumentException">nullまたは幅が32の倍数でない場合</exception>
    internal static void ReleaseVerticalStrip(PooledBitmap strip)
    {
        //処理中ハンドラ
        int handle = 0;

        //開放オブジェクト取得
        if (null == strip)
            throw new InvalidArgumentException();

        //３２で割って、あまりがあれば
        if (0 != (strip.GetOriginX() - ((strip.GetOriginX() >> 5) << 5)))
            throw new InvalidArgumentException();

        // Strips whose GetOriginX value is not a multiple of 32 were rejected above, outside the
        // try, so that InvalidArgumentException reaches the caller. Matching here is by reference.
        try
        {
            //処理待機ループ
            do { verticalLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)verticalStrips.Length; i++)
                //オブジェクトが見つかったら
                if (verticalStrips[i] == strip)
                {
                    //参照カウンタをデクリメント
                    verticalRefCounts[i]--;

                    //最後の参照まで開放されていれば
                    if (0 == verticalRefCounts[i])
                    {
                        //オブジェクトを解放
                        try
                        {
                            //配列管理情報の初期化
                            verticalStrips[i] = null;

                            //メモリー解放
                            strip.Dispose();
                        }

                        //操作キャンセル
                        catch (Exception)
                        {
                        }

                        //オブジェクト解放処理を終了
                        verticalLock.Exit(handle);
                        // The slot is nulled before Dispose, so it is reusable even if Dispose
                        // throws, and that error is ignored.
                        return;
                    }

                    //参照が登録より多ければ
                    if (verticalRefCounts[i] < 0)
                    {
                        //領域操作にエラー発生
                        verticalLock.Exit(handle);
                        // Clearing handle keeps the catch from calling Exit again for this
                        // exception.
                        handle = 0;
                        throw new InvalidStateException();
                    }

                    //オブジェクト解放処理を終了
                    verticalLock.Exit(handle);
                    return;
                }

            //領域操作にエラー発生
            verticalLock.Exit(handle);
            handle = 0;

            //要求データのエラーを発生
            throw new InvalidStateException();
        }
        //操作ではエラー発生（メモリー不足）
        catch (Exception)
        {
            // Swallows every exception raised inside the try, including the InvalidStateException
            // for a strip not found in the table.
            if (handle != 0)
                verticalLock.Exit(handle);
        }
    }
    //縦帯ビットマップ管理
    //============================================================

    //============================================================
    //横帯ビットマップ管理

    //============================================================
    /// <summary>
    ///横帯ビットマップの参照オブジェクト獲得メソッド
    /// </summary>
    /// <param name="color">塗りつぶし色</param>
    /// <param name="height">高さ</param>
    /// <returns>PooledBitmapオブジェクト</returns>
    /// <exception cref="InvalidArgumentException">高さが1未満の場合</exception>
    internal static PooledBitmap GetHorizontalStrip(Color color, int height)
    {
        //処理中ハンドラ
        int handle = 0;
        // Receives the height rounded up to the next multiple of 32 when height is not already
        // one.
        int rounded = 0;

        // Stays null when every horizontal slot is occupied.
        PooledBitmap strip = null;

        //値の検査
        if (1 > height)
            throw new InvalidArgumentException();

        //３２で割って、あまりがあれば
        //割って、ゼロとなる高さでなければ
        if (0 != (height - ((height >> 5) << 5)))
        {
            //置き換える
            rounded = height >> 5;//32で割る
            // For height 250, height >> 5 is 7 and 250 - 224 = 26 is positive, so rounded becomes
            // (7 + 1) << 5 = 256.
            rounded = (height - (rounded << 5) > 0) ? (rounded + 1) << 5 : rounded << 5;//32倍に

            // Heights 225 through 256 all map to the same 256-pixel key and share one bitmap.
            height = rounded;
        }

        // Spins on horizontalLock.TryEnter until a nonzero handle is written. The catch uses
        // handle 0 to mean the lock was never taken.
        try
        {
            //処理待機ループ
            do { horizontalLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)horizontalStrips.Length; i++)
                //アタッチされていれば
                if (horizontalColors[i] == color && ((int)horizontalHeights[i]) == height && null != horizontalStrips[i])
                {
                    //獲得オブジェクトを取得
                    strip = horizontalStrips[i];

                    //参照カウンタをインクリメント
                    horizontalRefCounts[i]++;

                    //獲得オブジェクトを返す
                    horizontalLock.Exit(handle);
                    return (strip);
                }

            //==========

            //未使用領域の検索
            for (int j = 0; j < (int)horizontalStrips.Length; j++)
            {
                //領域が空いていれば
                if (null == horizontalStrips[j])
                {
                    //ビットマップの作成
                    try
                    {
                        // Horizontal strips are as wide as the primary screen's working area and
                        // height pixels tall, filled with the colour's ARGB value. On failure a
                        // partly built strip is disposed and null returned.
                        strip = PooledBitmap.CreateBlank(0, Screen.PrimaryScreen.WorkingArea.Width, height);
                        strip.FillWithArgb((uint)color.ToArgb());
                    }
                    catch (Exception)
                    {
                        if (null != strip)
                            strip.Dispose();

                        strip = null;

                        //配列管理情報の初期化
                        horizontalStrips[j] = null;
                        horizontalRefCounts[j] = 0;

                        //獲得オブジェクトを返す
                        horizontalLock.Exit(handle);
                        return (strip);
                    }

                    //配列の更新
                    horizontalStrips[j] = strip;

                    //配列管理情報の更新
                    horizontalColors[j] = color;
                    // The stored height is the rounded one, always a multiple of 32 and at least
                    // 32.
                    horizontalHeights[j] = (uint)height;

                    //参照カウンタを１にする
                    horizontalRefCounts[j] = 1;

                    //獲得オブジェクトを返す
                    horizontalLock.Exit(handle);
                    return (strip);
                }
            }

            //獲得オブジェクトを返す
            horizontalLock.Exit(handle);
            return (strip);
        }

        //操作ではエラー発生（メモリー不足）
        catch (Exception)
        {
            if (handle != 0)
                horizontalLock.Exit(handle);

            // An unexpected failure in the search yields null after the lock is released, if it
            // was held.
            return (null);
        }
    }

    /// <summary>
    ///横帯ビットマップの開放メソッド
    /// </summary>
    /// <param name="strip">PooledBitmapオブジェクト</param>
    /// <exception cref="InvalidArgumentException">nullまたは高さが32の倍数でない場合</exception>
    internal static void ReleaseHorizontalStrip(PooledBitmap strip)
    {
        //処理中ハンドラ
        int handle = 0;

        //開放オブジェクト取得
        if (null == strip)
            throw new InvalidArgumentException();

        //３２で割って、あまりがあれば
        if (strip.GetOriginY() - ((strip.GetOriginY() >> 5) << 5) != 0)
            throw new InvalidArgumentException();

        // Strips whose GetOriginY value is not a multiple of 32 were rejected above, outside the
        // try, so that error reaches the caller. Matching here is by reference.
        try
        {
            //処理待機ループ
            do { horizontalLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)horizontalStrips.Length; i++)
                //オブジェクトが見つかったら
                if (horizontalStrips[i] == strip)
                {
                    //参照カウンタをデクリメント
                    horizontalRefCounts[i]--;

                    //最後の参照まで開放されていれば
                    if (0 == horizontalRefCounts[i])
                    {
                        //オブジェクトを解放
                        try
                        {
                            //配列管理情報の初期化
                            horizontalStrips[i] = null;

                            //メモリー解放
                            strip.Dispose();
                        }

                        //操作キャンセル
                        catch (Exception)
                        {
                        }

                        //オブジェクト解放処理を終了
                        horizontalLock.Exit(handle);
                        // The slot is nulled before Dispose and a throwing Dispose is ignored, so
                        // the slot is free either way.
                        return;
                    }

                    //参照が登録より多ければ
                    if (horizontalRefCounts[i] < 0)
                    {
                        //領域操作にエラー発生
                        horizontalLock.Exit(handle);
                        // Clearing handle keeps the catch from calling Exit a second time.
                        handle = 0;
                        throw new InvalidStateException();
                    }

                    //オブジェクト解放処理を終了
                    horizontalLock.Exit(handle);
                    return;
                }

            //領域操作にエラー発生
            horizontalLock.Exit(handle);
            handle = 0;

            //要求データのエラーを発生
            throw new InvalidStateException();
        }

        //操作ではエラー発生（メモリー不足）
        catch (Exception)
        {
            // Swallows every exception raised inside the try, including the InvalidStateException
            // for a strip not found in the table.
            if (handle != 0)
                horizontalLock.Exit(handle);
        }
    }
    //横帯ビットマップ管理
    //============================================================
    /// <summary>
    ///画面に描画を行うメソッド
    /// </summary>
    /// <param name="graphics">Graphics</param>
    /// <param name="bounds">表示範囲の矩形</param>
    /// <param name="bitmap">PooledBitmap</param>
    /// <param name="x">表示Ｘ座標</param>
    /// <param name="y">表示Ｙ座標</param>
    /// <param name="width">表示横幅</param>
    /// <param name="height">表示高さ</param>
    internal static void DrawTiled(Graphics graphics, Rectangle bounds, PooledBitmap bitmap, int x, int y, int width, int height)
    {
        //表示対象矩形を作成
        Rectangle rect = new Rectangle(x, y, width, height);

        //範囲内に重なっていれば
        if (rect.IntersectsWith(bounds))
        {
            //共通部分を求める
            rect.Intersect(bounds);

            //描画を開始
            DrawTiledRegion(graphics, bitmap, rect.X, rect.Y, rect.Width, rect.Height);
        }
    }

    /// <summary>
    ///画面に複数分割・繰り返し表示をするメソッド
    /// </summary>
    /// <param name="graphics">Ｇｒａｐｈｉｃｓオブジェクト</param>
    /// <param name="bitmap">PooledBitmapオブジェクトへの参照</param>
    /// <param name="x">表示開始Ｘ座標</param>
    /// <param name="y">表示開始Ｙ座標</param>
    /// <param name="width">表示横幅</param>
    /// <param name="height">表示高さ</param>
    /// <exception cref="InvalidArgumentException">nullまたはサイズが1未満の場合</exception>
    static void DrawTiledRegion(Graphics graphics, PooledBitmap bitmap, int x, int y, int width, int height)
    {
        //作業用変数
        int drawX = 0;
        // drawX, drawY, drawWidth and drawHeight hold the visible part of the request after
        // negative origins are clipped to 0. Rows and columns count whole tiles of the bitmap's
        // GetOriginY and GetOriginX extents.
        int drawY = 0;
        int drawWidth = 0;
        int drawHeight = 0;
        int rows = 0;
        int columns = 0;

        //ヌルクリアチェック
        if (null == graphics) throw new InvalidArgumentException();
        if (null == bitmap) throw new InvalidArgumentException();

        //値の検査
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();

        // A negative x is clipped to 0 and the overhang is taken off the width: x = -10 with width
        // 30 gives drawX 0 and drawWidth 20.
        if (x < 0)
        {
            // The request is skipped only when it ends left of 0. When x + width equals 0, drawing
            // continues with a width of 0.
            if (x + width < 0)
                return;//幅がマイナスならパス

            drawX = 0;
            drawWidth = width + x;
        }
        else
        {
            drawX = x;
            drawWidth = width;
        }

        // Height is clipped the same way: y = -5 with height 20 gives drawY 0 and drawHeight 15.
        if (y < 0)
        {
            if (y + height < 0)
                return;//高さがマイナスならパス

            drawY = 0;
            drawHeight = height + y;
        }
        else
        {
            drawY = y;
            drawHeight = height;
        }

        //表示範囲が素材の領域に収まる場合
        if (drawWidth <= bitmap.GetOriginX() && drawHeight <= bitmap.GetOriginY())
        {
            //サイズが同一の場合
            if (drawWidth == bitmap.GetOriginX() && drawHeight == bitmap.GetOriginY())
                //全体を貼り付け
                bitmap.PaintTo(graphics, drawX, drawY);
            else //表示範囲が、指定ビットマップ以下の大きさなら
                bitmap.PaintScaledTo(graphics, drawX, drawY, ((uint)drawWidth), ((uint)drawHeight));

            // Either branch above covers the whole area with one call, since the area is no larger
            // than the bitmap in both directions. An exact size match uses PaintTo, anything
            // smaller uses PaintScaledTo with the visible size.
            return;//描画完了
        }

        //表示するビットマップの幅が、素材ビットマップの幅より小さい場合
        if (drawWidth <= bitmap.GetOriginX())
        {
            //高さで割った場合に何個分であるか求める
            rows = drawHeight / bitmap.GetOriginY();

            //高さ分繰り返す
            for (int row = 0; row < rows; row++)
            {
                //素材ビットマップの大きさで表示
                bitmap.PaintScaledTo(graphics, drawX, drawY, ((uint)drawWidth), ((uint)(bitmap.GetOriginY())));

                // Here the area fits in width but is taller than the bitmap, so full-height tiles
                // are stacked downward. With drawHeight 600 and a bitmap 250 tall, rows is 2 and
                // tiles start at drawY and drawY + 250.
                drawY += bitmap.GetOriginY();//次の描画場所更新
            }

            //高さの不足分の描画を行う
            drawHeight -= rows * bitmap.GetOriginY();

            // The leftover 600 - 2 * 250 = 100 pixels are painted at drawY + 500. An exact
            // multiple leaves 0 and skips this call.
            if (drawHeight > 0)
                //残りの分を描画
                bitmap.PaintScaledTo(graphics, drawX, drawY, ((uint)drawWidth), ((uint)drawHeight));

            return;//描画完了
        }

        //表示するビットマップの高さが、素材ビットマップの高さより小さい場合
        if (drawHeight <= bitmap.GetOriginY())
        {
            //幅で割った場合に何個分であるか求める
            columns = drawWidth / bitmap.GetOriginX();

            //幅分繰り返す
            for (int column = 0; column < columns; column++)
            {
                //素材ビットマップの大きさで表示
                bitmap.PaintScaledTo(graphics, drawX, drawY, ((uint)(bitmap.GetOriginX())), ((uint)drawHeight));

                // This mirrors the case above: the area fits in height but is wider, so full-width
                // tiles run rightward and any leftover width is painted last.
                drawX += bitmap.GetOriginX();//次の描画場所更新
            }

            //幅の不足分の描画を行う
            drawWidth -= columns * bitmap.GetOriginX();

            // For drawWidth 700 and a bitmap 300 wide, two tiles cover 600 pixels and the last 100
            // are painted at drawX + 600.
            if (drawWidth > 0)
                //残りの分を描画
                bitmap.PaintScaledTo(graphics, drawX, drawY, ((uint)drawWidth), ((uint)drawHeight));

            return;//描画完了
        }

        //ここに来た場合は「表示ビットマップがどちらも素材ビットマップの大きさを超えた場合」

        //高さで割った場合は何回分であるか求める
        rows = drawHeight / bitmap.GetOriginY();
        //幅で割った場合に何個分であるか求める
        columns = drawWidth / bitmap.GetOriginX();

        //列ごとの描画開始Ｙ座標と高さを保持
        int startY = drawY;
        // The top and full height are saved because each column's inner loop moves drawY down and
        // shrinks drawHeight.
        int totalHeight = drawHeight;

        //横方向の個数分繰り返す
        for (int column = 0; column < columns; column++)
        {
            //列の先頭に戻す
            drawY = startY;
            // Each column restarts at the saved top so the tiles of every column line up in rows.
            drawHeight = totalHeight;

            //縦方向の個数分繰り返す
            for (int row = 0; row < rows; row++)
            {
                //素材ビットマップの大きさで表示
                bitmap.PaintScaledTo(graphics, drawX, drawY, ((uint)(bitmap.GetOriginX())), ((uint)(bitmap.GetOriginY())));

                // Moves down by one full bitmap height, so after rows steps drawY sits where the
                // height remainder begins.
                drawY += bitmap.GetOriginY();//次の描画場所更新
            }

            //高さの不足分の描画を行う
            drawHeight -= rows * bitmap.GetOriginY();

            // Each full-width column ends with a partial tile for the height remainder, for
            // example 100 pixels when drawHeight is 600 and the bitmap is 250 tall.
            if (drawHeight > 0)
                //残りの分を描画
                bitmap.PaintScaledTo(graphics, drawX, drawY, ((uint)(bitmap.GetOriginX())), ((uint)drawHeight));

            // drawX advances by one bitmap width per column, so after the loop it sits where the
            // leftover width begins.
            drawX += bitmap.GetOriginX();//次の描画場所更新
        }

        //幅の不足分の描画を行う
        drawWidth -= columns * bitmap.GetOriginX();

        // The leftover width, 700 - 2 * 300 = 100 in the earlier example, gets one last column
        // drawn with the same row pattern but with narrower tiles.
        if (drawWidth > 0)
        {
            //列の先頭に戻す
            drawY = startY;
            drawHeight = totalHeight;

            for (int row = 0; row < rows; row++)
            {
                //素材ビットマップの大きさで表示
                bitmap.PaintScaledTo(graphics, drawX, drawY, ((uint)drawWidth), ((uint)(bitmap.GetOriginY())));

                drawY += bitmap.GetOriginY();//次の描画場所更新
            }

            //高さの不足分の描画を行う
            drawHeight -= rows * bitmap.GetOriginY();

            // This bottom-right corner piece is drawn only when both the width and the height
            // leave a remainder.
            if (drawHeight > 0)
                //残りの分を描画
                bitmap.PaintScaledTo(graphics, drawX, drawY, ((uint)drawWidth), ((uint)drawHeight));
        }
    }

    /// <summary>
    ///指定のビットマップにテキストを描く場合に必要なサイズを求めるメソッド
    /// </summary>
    /// <param name="bitmap">Bitmap</param>
    /// <param name="text">文字列</param>
    /// <param name="font">Fontオブジェクト</param>
    /// <param name="noWrap">trueなら折り返さない</param>
    /// <returns>必要となるサイズ情報</returns>
    internal static Size MeasureTextSize(Bitmap bitmap, string text, Font font, bool noWrap)
    {
        // The Graphics is created from the bitmap only for measuring, and it is disposed on both
        // the success and the failure path.
        Graphics graphics = null;//描画オブジェクトへの参照

        Size size;//ビットマップに貼り付けた場合の情報
        // This default 0 by 0 Size is what a failure during measurement returns.
        size = new Size();

        //ヌルクリアチェック
        if (null == bitmap)
            throw new InvalidArgumentException();

        //値の検査
        if (null == text || string.Empty == text)
            throw new InvalidArgumentException();

        // Null or empty text and a null font are rejected before any Graphics is created, and
        // those exceptions reach the caller.
        if (null == font)
            throw new InvalidArgumentException();

        try
        {
            //描画準備
            graphics = Graphics.FromImage(bitmap);
            // With noWrap, the text is measured against an unlimited box without WordBreak, so
            // nothing wraps. Otherwise the width is limited to bitmap.Width and WordBreak lets
            // lines wrap to fit it.
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            
            //指定条件で、サイズを計測
            if (noWrap == true)
                size = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading);
            else
                size = TextRenderer.MeasureText(graphics, text, font, new Size(bitmap.Width, int.MaxValue), TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak);

            //破棄
            graphics.Dispose();
            graphics = null;

            //サイズを返す
            return (size);
        }

        //処理中にエラー発生
        catch (Exception)
        {
            if (null != graphics)
            {
                //破棄
                graphics.Dispose();
                graphics = null;
            }

            //サイズを返す
            return (size);
        }
    }

    /// <summary>
    ///指定のビットマップにテキストを描くメソッド
    ///単一色のテキストで貼り付けを行う
    /// </summary>
    /// <param name="bitmap">Bitmap</param>
    /// <param name="text">文字列</param>
    /// <param name="font">Fontオブジェクト</param>
    /// <param name="color">テキストの色</param>
    /// <param name="location">貼り付け先座標</param>
    /// <param name="noWrap">trueなら折り返さない</param>
    internal static void DrawTextOnBitmap(Bitmap bitmap, string text, Font font, Color color, Point location, bool noWrap)
    {
        Graphics graphics = null;//描画オブジェクトへの参照
        Size size;//ビットマップに貼り付けた場合の情報
        // The text is measured the same way as in MeasureTextSize, and that size becomes the
        // rectangle the text is drawn into at location.
        size = new Size();

        //ヌルクリアチェック
        if (null == bitmap)
            throw new InvalidArgumentException();

        //値の検査
        if (null == text || string.Empty == text)
            throw new InvalidArgumentException();

        if (null == font)
            throw new InvalidArgumentException();

        try
        {
            //描画準備
            graphics = Graphics.FromImage(bitmap);
            // NoPadding and ExternalLeading, plus WordBreak when wrapping, are passed to both
            // MeasureText and DrawText, so the drawing rectangle matches the measured layout.
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //指定条件で、ビットマップに描画
            if (noWrap == true)
                size = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading);
            else
                size = TextRenderer.MeasureText(graphics, text, font, new Size(bitmap.Width, int.MaxValue), TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak);

            // Text is drawn in color with a transparent background colour, so the bitmap's pixels
            // around the glyphs are not filled over.
            TextRenderer.DrawText(graphics, text, font, new Rectangle(location.X, location.Y, size.Width, size.Height),
                color, Color.Transparent, (noWrap == true) ? TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading : TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak);

            //破棄
            graphics.Dispose();
            graphics = null;
        }

        //処理中にエラー発生
        catch (Exception)
        {
            // Any failure is swallowed once the Graphics is disposed, so a caller cannot tell
            // whether the text was drawn.
            if (null != graphics)
            {
                //破棄
                graphics.Dispose();
                graphics = null;
            }
        }
    }

}
