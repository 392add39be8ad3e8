using System.Drawing;

/// <summary>
///描画補助の空実装
/// </summary>
sealed class StubRenderer
{
    /// <summary>
    ///画像消去メソッド（処理なし）
    /// </summary>
    /// <param name="image">Bitmap</param>
    internal static void ClearImage(Bitmap image)
    {
    }

    /// <summary>
    ///反映メソッド（処理なし）
    /// </summary>
    internal static void Flush()
    {
    }

    /// <summary>
    ///空のビットマップ作成メソッド（常にnullを返す）
    /// </summary>
    internal static Bitmap CreateEmptyBitmap()
    {
        // Always returns null; callers must not depend on getting a bitmap.
        return (null);
    }

    /// <summary>
    ///利用可否取得メソッド（常にfalseを返す）
    /// </summary>
    internal static bool IsAvailable()
    {
        // Always false, so code gated on this check never runs its rendering path.
        return (false);
    }

    /// <summary>
    ///メッセージ出力メソッド（処理なし）
    /// </summary>
    /// <param name="message">表示情報</param>
    internal static void LogMessage(string message)
    {
    }
}
