/*
 * Shares Font objects keyed by family name, point size and style through a fixed table of 1024
 * slots. Every caller that asks for an equal combination gets the same object, and the table
 * counts its holders. GetFont validates the request, then reuses a live matching slot or creates a
 * font in the first empty slot. ReleaseFont finds the font by reference, decrements its count and
 * disposes it at zero. The font, count, name, size and style arrays are parallel by slot index,
 * and these two methods use them only under the shared CriticalLock.
 */
using System;
using System.Drawing;

/// <summary>
///Font単位の共有管理オブジェクト
/// </summary>
sealed class FontCache
{
    //============================================================

    /// <summary>
    ///素材管理オブジェクト操作時専用の排他制御オブジェクト
    /// </summary>
    static CriticalLock syncLock;

    //============================================================

    /// <summary>
    ///Font配列
    /// </summary>
    static Font[] fonts;

    /// <summary>
    ///Font参照カウンタ配列
    /// </summary>
    static UInt32[] refCounts;

    //============================================================

    /// <summary>
    ///文字列配列
    /// </summary>
    static string[] names;

    /// <summary>
    ///文字サイズ配列
    /// </summary>
    static float[] sizes;

    /// <summary>
    ///Style配列
    /// </summary>
    static FontStyle[] styles;

    //============================================================

    /// <summary>
    ///コンストラクタ
    /// </summary>
    static FontCache()
    {
        //============================================================
        //操作排他制御オブジェクト・配列の初期化

        //インスタンスの作成
        syncLock = new CriticalLock();

        //配列の領域を確保
        fonts = new Font[1024];
        // A slot is free while its font entry is null. The lookup also requires a non-null font,
        // so the name, size and style left behind in a freed slot never match.
        refCounts = new UInt32[1024];

        //配列の初期化
        for (int i = 0; i < (int)fonts.Length; i++)
        {
            fonts[i] = null;
            refCounts[i] = 0;
        }

        //============================================================

        //各値管理部

        //配列の領域を確保
        names = new string[1024];
        sizes = new float[1024];
        styles = new FontStyle[1024];

        //配列の初期化
        for (int i = 0; i < (int)fonts.Length; i++)
        {
            // Names start as the empty string rather than null, so the CompareTo call in the
            // lookup can run on every slot, including ones that were never filled.
            names[i] = string.Empty;
            sizes[i] = 8;
            styles[i] = FontStyle.Regular;
        }

        //============================================================
    }

    //============================================================
    /// <summary>
    ///指定の文字フォントの参照オブジェクト獲得メソッド
    /// </summary>
    /// <param name="name">文字列であたる名称</param>
    /// <param name="size">文字のサイズ</param>
    /// <param name="style">文字の書体スタイル</param>
    /// <returns>Fontオブジェクト</returns>
    /// <exception cref="InvalidArgumentException">指定値が不正な場合</exception>
    internal static Font GetFont(string name, float size, FontStyle style)
    {
        //処理中ハンドラ
        int handle = 0;

        // Remains null when all 1024 slots hold fonts, and that null is what the caller then
        // receives.
        Font font = null;

        //値の検査
        if (string.Empty == name || null == name)
            throw new InvalidArgumentException();

        // Sizes below 5 are rejected, so 4.5 throws while 5 is accepted. There is no upper limit.
        if (5 > size)
            throw new InvalidArgumentException();

        // Only a single style value passes. A combined value such as Bold | Italic equals none of
        // the five and throws.
        if (FontStyle.Regular != style && FontStyle.Bold != style
        && FontStyle.Italic != style && FontStyle.Underline != style && FontStyle.Strikeout != style)
            throw new InvalidArgumentException();

        // Spins on TryEnter until a nonzero handle is written. Each return inside releases the
        // lock with that handle, and the catch uses handle 0 to mean the lock was never obtained.
        try
        {
            //処理待機ループ
            do { syncLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)fonts.Length; i++)
                //アタッチされていれば
                if (0 == names[i].CompareTo(name) && sizes[i] == size && styles[i] == style && null != fonts[i])
                {
                    //獲得オブジェクトを取得
                    font = fonts[i];

                    //参照カウンタをインクリメント
                    refCounts[i]++;

                    //獲得オブジェクトを返す
                    syncLock.Exit(handle);
                    return (font);
                }

            //==========

            //未使用領域の検索
            for (int j = 0; j < (int)fonts.Length; j++)
            {
                //領域が空いていれば
                if (null == fonts[j])
                {
                    //フォントオブジェクトの作成
                    try
                    {
                        // The size is taken in points and the character-set argument is 0. If the
                        // constructor throws, slot j stays empty and null is returned.
                        font = new Font(name, size, style, GraphicsUnit.Point, 0);
                    }

                    //フォントオブジェクトが作成できない（メモリー不足）
                    catch (Exception)
                    {
                        font = null;

                        //配列管理情報の初期化
                        fonts[j] = null;
                        refCounts[j] = 0;

                        //獲得オブジェクトを返す
                        syncLock.Exit(handle);
                        return (font);
                    }

                    //配列の更新
                    fonts[j] = font;

                    //配列管理情報の更新
                    names[j] = name;
                    // Name, size and style are recorded only after the font exists, so a failed
                    // creation leaves no key in the slot.
                    sizes[j] = size;
                    styles[j] = style;

                    //参照カウンタを１にする
                    refCounts[j] = 1;

                    //獲得オブジェクトを返す
                    syncLock.Exit(handle);
                    return (font);
                }
            }

            //獲得オブジェクトを返す
            syncLock.Exit(handle);
            return (font);
        }

        //操作ではエラー発生（メモリー不足）
        catch (Exception)
        {
            if (handle != 0)
                syncLock.Exit(handle);

            // An unexpected failure during the search also yields null instead of an exception.
            return (null);
        }
    }

    /// <summary>
    ///指定の文字フォントの開放メソッド
    /// </summary>
    /// <param name="font">Fontオブジェクト</param>
    /// <exception cref="InvalidArgumentException">Fontオブジェクトがnullの場合</exception>
    internal static void ReleaseFont(Font font)
    {
        //処理中ハンドラ
        int handle = 0;

        //開放オブジェクト取得
        if (null == font)
            throw new InvalidArgumentException();

        // Fonts are matched by object reference, so passing an equal but separately built Font
        // ends in the not-found path.
        try
        {
            //処理待機ループ
            do { syncLock.TryEnter(ref handle); }
            while (0 == handle);

            //==========

            //操作対象オブジェクトの検索
            for (int i = 0; i < (int)fonts.Length; i++)
                //オブジェクトが見つかったら
                if (fonts[i] == font)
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
                            fonts[i] = null;

                            //メモリー解放
                            font.Dispose();
                        }

                        //操作キャンセル
                        catch (Exception)
                        {
                        }

                        //オブジェクト解放処理を終了
                        syncLock.Exit(handle);
                        // The slot is emptied before Dispose and a throwing Dispose is ignored, so
                        // the slot is reusable either way.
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
            // Handle is zeroed so the catch below does not release the lock again.
            handle = 0;

            //要求データのエラーを発生
            throw new InvalidStateException();
        }

        //操作ではエラー発生（メモリー不足）
        catch (Exception)
        {
            // This catch swallows every exception, including the InvalidStateException thrown
            // above. Past the null check, nothing raised in ReleaseFont reaches the caller.
            if (handle != 0)
                syncLock.Exit(handle);
        }
    }
}
