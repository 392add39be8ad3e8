/*
 * Sets up a fixed table of 1024 brush slots held in parallel arrays that share one index (the
 * brush, a uint key and its colour), with a lock object created beside them.
 */
using System.Drawing;
using System.Drawing.Imaging;
internal sealed class DrawingCache
{
    private static SpinLock brushLock = null;
    private static Brush[] brushes = null;
    private static uint[] brushKeys = null;
    private static Color[] brushColors = null;
    static DrawingCache()
    {
        DrawingCache.brushLock = new SpinLock();
        DrawingCache.brushes = new Brush[1024];
        DrawingCache.brushKeys = new uint[1024];
        DrawingCache.brushColors = new Color[1024];
        // Every slot starts empty: a null brush, key 0 and colour black.
        for (int _Index = 0; _Index < DrawingCache.brushes.Length; _Index++)
        {
            DrawingCache.brushes[_Index] = null;
            DrawingCache.brushKeys[_Index] = 0;
            DrawingCache.brushColors[_Index] = Color.Black;
        }
    }
    public DrawingCache()
    {
        // Nothing to do here...
    }
}
