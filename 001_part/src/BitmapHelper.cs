using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
/// <summary>
/// Every member here is a no-op: loading gives null and the ready check is always false.
/// </summary>
internal sealed class BitmapHelper
{
    public BitmapHelper()
    {
        // Nothing to do here...
    }
    internal static void ApplyBitmap(Bitmap _Bitmap)
    {
        // Nothing to do here...
    }
    internal static void Reset()
    {
        // Nothing to do here...
    }
    internal static Bitmap LoadBitmap()
    {
        // Callers must handle null, as no bitmap is ever produced.
        return null;
    }
    internal static bool IsReady()
    {
        // Always false, so a caller that waits for readiness never proceeds.
        return false;
    }
    internal static void SaveBitmap(string _FileName)
    {
        // Nothing to do here...
    }
}
