/*
 * Sets up a fixed table of 1024 font slots in five parallel arrays sharing one index (the font, a
 * uint key, its name, size and style), with a lock object created beside them.
 */
using System.Drawing;
internal sealed class FontCache
{
    private static SpinLock fontLock = null;
    private static Font[] fonts = null;
    private static uint[] fontKeys = null;
    private static string[] fontNames = null;
    private static float[] fontSizes = null;
    private static FontStyle[] fontStyles = null;
    static FontCache()
    {
        FontCache.fontLock = new SpinLock();
        FontCache.fonts = new Font[1024];
        FontCache.fontKeys = new uint[1024];
        FontCache.fontNames = new string[1024];
        FontCache.fontSizes = new float[1024];
        FontCache.fontStyles = new FontStyle[1024];
        // Empty slots hold a null font, key 0, an empty name, size 8 and regular style.
        for (int _Index = 0; _Index < FontCache.fonts.Length; _Index++)
        {
            FontCache.fonts[_Index] = null;
            FontCache.fontKeys[_Index] = 0;
            FontCache.fontNames[_Index] = string.Empty;
            FontCache.fontSizes[_Index] = 8.000000f;
            FontCache.fontStyles[_Index] = FontStyle.Regular;
        }
    }
    public FontCache()
    {
        // Nothing to do here...
    }
}
