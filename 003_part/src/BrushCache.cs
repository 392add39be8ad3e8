/*
 * Shares SolidBrush objects by colour through a fixed table of 1024 slots. Every caller that asks
 * for an equal colour gets the same brush, and the table counts how many holders each brush has.
 * GetBrush reuses a live slot whose colour matches, or fills the first empty slot with a new
 * brush. ReleaseBrush lowers the count and disposes the brush once the count reaches zero. The
 * brush, count and colour arrays are parallel by slot index, and both methods touch them only
 * while holding the shared CriticalLock.
 */
using System;
using System.Drawing;

/// <summary>
///棒ブラシオブジェクトの共有管理（色単位）
/// </summary>
sealed class BrushCache
{
    //============================================================

    /// <summary>
    ///素材管理オブジェクト操作時専用の排他制御オブジェクト
    /// </summary>
    static CriticalLock syncLock;

    //============================================================

    /// <summary>
    ///棒ブラシオブジェクト配列
    /// </summary>
    static Brush[] brushes;

    /// <summary>
    ///棒ブラシオブジェクト参照カウンタ配列
    /// </summary>
    static UInt32[] refCounts;

    //============================================================

    //値による管理部

    /// <summary>
    ///色配列
    /// </summary>
    static Color[] colors;

    //============================================================

    /// <summary>
    ///コンストラクタ
    /// </summary>
    static BrushCache()
    {
        //============================================================
        //操作排他制御オブジェクト・配列の初期化

        //インスタンスの作成
        syncLock = new CriticalLock();

        //配列の領域を確保
        brushes = new Brush[1024];
        // Slot i of the three arrays describes one entry. A slot counts as free only while its
        // brush entry is null, whatever its count or colour still hold.
        refCounts = new UInt32[1024];

        //配列の初期化
        for (int i = 0; i < (int)brushes.Length; i++)
        {
            brushes[i] = null;
            refCounts[i] = 0;
        }

        //============================================================

        //値による管理部

        colors = new Color[1024];//配列の領域を確保

        //配列の初期化
        for (int i = 0; i < (int)brushes.Length; i++)
            colors[i] = Color.Black;

        //============================================================
    }

    //============================================================
    /// <summary>
    ///棒ブラシオブジェクトの参照オブジェクト獲得メソッド
    /// </summary>
    /// <param name="color">色</param>
    /// <returns>Brushオブジェクト</returns>
    internal static Brush GetBrush(Color color)
    {
        //処理中ハンドラ
        int handle = 0;

        // Stays null when every slot is taken, so a full table gives the caller null rather than
        // an exception.
        Brush brush = null;

        // Spins on TryEnter until it writes a nonzero handle. That handle is what Exit needs, and
        // the catch below treats a zero handle as the lock never having been taken.
        try
        {
            //処理待機ループ
            do { syncLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)brushes.Length; i++)
                //アタッチされていれば
                if (color == colors[i] && null != brushes[i])
                {
                    //獲得オブジェクトを取得
                    brush = brushes[i];

                    //参照カウンタをインクリメント
                    refCounts[i]++;

                    //獲得オブジェクトを返す
                    syncLock.Exit(handle);
                    // Each return releases the lock first with the same handle, because no finally
                    // block releases it on these paths.
                    return (brush);
                }

            //==========

            //未使用領域の検索
            for (int j = 0; j < (int)brushes.Length; j++)
            {
                //領域が空いていれば
                if (null == brushes[j])
                {
                    //棒ブラシの作成
                    try
                    {
                        // The lookup above also requires a non-null brush, so a freed slot keeps
                        // its old colour without ever matching, and only null slots are reused
                        // here.
                        brush = new SolidBrush(color);
                    }

                    //棒ブラシが作成できない（メモリー不足）
                    catch (Exception)
                    {
                        // If the brush cannot be built, slot j stays empty, its colour is left as
                        // it was, and the caller receives null.
                        brush = null;

                        //配列管理情報の初期化
                        brushes[j] = null;
                        refCounts[j] = 0;

                        //獲得オブジェクトを返す
                        syncLock.Exit(handle);
                        return (brush);
                    }

                    //配列の更新
                    brushes[j] = brush;

                    //配列管理情報の更新
                    colors[j] = color;

                    //参照カウンタを１にする
                    refCounts[j] = 1;

                    //獲得オブジェクトを返す
                    syncLock.Exit(handle);
                    return (brush);
                }
            }

            //獲得オブジェクトを返す
            syncLock.Exit(handle);
            return (brush);
        }

        //操作ではエラー発生（メモリー不足）
        catch (Exception)
        {
            if (handle != 0)
                syncLock.Exit(handle);

            // Any other failure also yields null, and the lock is released only if the spin loop
            // had obtained a handle.
            return (null);
        }
    }

    /// <summary>
    ///棒ブラシオブジェクトの開放メソッド
    /// </summary>
    /// <param name="brush">Brushオブジェクト</param>
    /// <exception cref="InvalidArgumentException">Brushオブジェクトがnullの場合</exception>
    internal static void ReleaseBrush(Brush brush)
    {
        //処理中ハンドラ
        int handle = 0;

        //開放オブジェクト取得
        if (null == brush)
            throw new InvalidArgumentException();

        // Brushes are found by object reference, not by colour, so a brush that GetBrush did not
        // hand out ends in the not-found path.
        try
        {
            //処理待機ループ
            do { syncLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)brushes.Length; i++)
                //オブジェクトが見つかったら
                if (brushes[i] == brush)
                {
                    //参照カウンタをデクリメント
                    refCounts[i]--;

                    //最後の参照まで開放されていれば
                    if (0 == refCounts[i])
                    {
                        //オブジェクトを解放
                        try
                        {
                            //配列管理情報の初期化
                            brushes[i] = null;

                            //メモリー解放
                            brush.Dispose();
                        }

                        //操作キャンセル
                        catch (Exception)
                        {
                        }

                        //オブジェクト解放処理を終了
                        syncLock.Exit(handle);
                        // The slot is cleared before Dispose, so the slot is free for reuse even
                        // when Dispose throws and that error is ignored.
                        return;
                    }

                    //参照が登録より多ければ
                    if (refCounts[i] < 0)
                    {
                        //領域操作にエラー発生
                        syncLock.Exit(handle);
                        throw new InvalidStateException();
                    }

                    //オブジェクト解放処理を終了
                    syncLock.Exit(handle);
                    return;
                }

            //領域操作にエラー発生
            syncLock.Exit(handle);
            // Zeroing handle after Exit keeps the catch below from releasing the lock a second
            // time as the exception passes through it.
            handle = 0;

            //要求データのエラーを発生
            throw new InvalidStateException();
        }

        //操作ではエラー発生（メモリー不足）
        catch (Exception e)
        {
            if (handle != 0)
                syncLock.Exit(handle);

            // Only InvalidStateException is rethrown to the caller. Any other exception is
            // swallowed after the lock is released.
            if (e is InvalidStateException)
                throw;
        }
    }
}
