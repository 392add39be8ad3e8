/*
 * Fills rectangles by repeating a PixelSurface, and measures or draws single-line text into a
 * Bitmap. DrawTile clips the requested area to a bounding rectangle and hands the rest to
 * DrawTiled, which splits it into whole and partial copies of the surface. MeasureText and
 * DrawText size text the same way; DrawText then paints it with a brush taken from DrawingCache
 * and handed back after use. The static constructor also prepares three separate 1024-slot surface
 * tables, each with its own lock object.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
internal sealed class TextDrawingHelper
{
    private static SpinLock surfaceLock1 = null;
    private static PixelSurface[] surfaces1 = null;
    private static uint[] surfaceKeys1 = null;
    private static Color[] surfaceColors1 = null;
    private static SpinLock surfaceLock2 = null;
    private static PixelSurface[] surfaces2 = null;
    private static uint[] surfaceKeys2 = null;
    private static uint[] surfaceTags2 = null;
    private static Color[] surfaceColors2 = null;
    private static SpinLock surfaceLock3 = null;
    private static PixelSurface[] surfaces3 = null;
    private static uint[] surfaceKeys3 = null;
    private static uint[] surfaceTags3 = null;
    private static Color[] surfaceColors3 = null;
    /// <summary>
    /// Each table's parallel arrays share one index, and the second and third tables add a uint tag
    /// per slot. Every slot starts null, with key 0, tag 0 and colour black.
    /// </summary>
    static TextDrawingHelper()
    {
        TextDrawingHelper.surfaceLock1 = new SpinLock();
        TextDrawingHelper.surfaces1 = new PixelSurface[1024];
        TextDrawingHelper.surfaceKeys1 = new uint[1024];
        TextDrawingHelper.surfaceColors1 = new Color[1024];
        for (int _Index = 0; _Index < TextDrawingHelper.surfaces1.Length; _Index++)
        {
            TextDrawingHelper.surfaces1[_Index] = null;
            TextDrawingHelper.surfaceKeys1[_Index] = 0;
            TextDrawingHelper.surfaceColors1[_Index] = Color.Black;
        }
        TextDrawingHelper.surfaceLock2 = new SpinLock();
        TextDrawingHelper.surfaces2 = new PixelSurface[1024];
        TextDrawingHelper.surfaceKeys2 = new uint[1024];
        TextDrawingHelper.surfaceTags2 = new uint[1024];
        TextDrawingHelper.surfaceColors2 = new Color[1024];
        for (int _Index = 0; _Index < TextDrawingHelper.surfaces2.Length; _Index++)
        {
            TextDrawingHelper.surfaces2[_Index] = null;
            TextDrawingHelper.surfaceKeys2[_Index] = 0;
            TextDrawingHelper.surfaceTags2[_Index] = 0;
            TextDrawingHelper.surfaceColors2[_Index] = Color.Black;
        }
        TextDrawingHelper.surfaceLock3 = new SpinLock();
        TextDrawingHelper.surfaces3 = new PixelSurface[1024];
        TextDrawingHelper.surfaceKeys3 = new uint[1024];
        TextDrawingHelper.surfaceTags3 = new uint[1024];
        TextDrawingHelper.surfaceColors3 = new Color[1024];
        for (int _Index = 0; _Index < TextDrawingHelper.surfaces3.Length; _Index++)
        {
            TextDrawingHelper.surfaces3[_Index] = null;
            TextDrawingHelper.surfaceKeys3[_Index] = 0;
            TextDrawingHelper.surfaceTags3[_Index] = 0;
            TextDrawingHelper.surfaceColors3[_Index] = Color.Black;
        }
    }
    /// <summary>
    /// Draws only where the area at _XPos, _YPos, of size _Width by _Height, overlaps _Rectangle.
    /// An area of (10,10,100,50) and a rectangle of (0,0,60,40) clip to (10,10,50,30); with no
    /// overlap nothing is drawn.
    /// </summary>
    internal static void DrawTile(Graphics _Graphics, Rectangle _Rectangle, PixelSurface _K, int _XPos, int _YPos, int _Width, int _Height)
    {
        Rectangle _HotSpot = new Rectangle(_XPos, _YPos, _Width, _Height);
        if (_HotSpot.IntersectsWith(_Rectangle) == true)
        {
            _HotSpot.Intersect(_Rectangle);
            TextDrawingHelper.DrawTiled(_Graphics, _K, _HotSpot.X, _HotSpot.Y, _HotSpot.Width, _HotSpot.Height);
        }
    }
    /// <summary>
    /// Covers the area that starts at _SourceXPos, _SourceYPos with copies of _K, cut to size at
    /// the right and bottom edges. A size below 1 throws. The branches below handle, in order: an
    /// area that fits one copy, one that overflows only downwards, one that overflows only
    /// sideways, and one that overflows both ways.
    /// </summary>
    private static void DrawTiled(Graphics _Graphics, PixelSurface _K, int _SourceXPos, int _SourceYPos, int _Width, int _Height)
    {
        int _XPos = 0;
        int _YPos = 0;
        int _StartYPos = 0;
        int _HotSpotWidth = 0;
        int _HotSpotHeight = 0;
        int _NBWidth = 0;
        int _NBHeight = 0;
        int _NB = 0;
        if (_Graphics == null) throw new NullArgumentFault();
        if (_K == null) throw new NullArgumentFault();
        if (_Height < 1) throw new NullArgumentFault();
        if (_Width < 1) throw new NullArgumentFault();
        // A negative origin moves to 0 and the size shrinks by the part that falls off: x -10 with
        // width 50 draws from 0 with width 40. Tiling restarts at 0, so the pattern is not shifted
        // by the cut amount. An area lying wholly left of 0 draws nothing.
        if (_SourceXPos < 0)
        {
            if ((_SourceXPos + _Width) < 0) return;
            _XPos = 0;
            _HotSpotWidth = _Width + _SourceXPos;
        }
        else
        {
            _XPos = _SourceXPos;
            _HotSpotWidth = _Width;
        }
        if (_SourceYPos < 0)
        {
            if ((_SourceYPos + _Height) < 0) return;
            _YPos = 0;
            _HotSpotHeight = _Height + _SourceYPos;
        }
        else
        {
            _YPos = _SourceYPos;
            _HotSpotHeight = _Height;
        }
        // The area fits within one copy. An exact match draws the surface whole; anything smaller
        // draws one part of the reduced size.
        if (_HotSpotWidth <= _K.GetWidth() && _HotSpotHeight <= _K.GetHeight())
        {
            if (_HotSpotWidth == _K.GetWidth() && _HotSpotHeight == _K.GetHeight())
            {
                _K.Draw(_Graphics, _XPos, _YPos);
            }
            else
            {
                _K.DrawPart(_Graphics, _XPos, _YPos, (uint)_HotSpotWidth, (uint)_HotSpotHeight);
            }
            return;
        }
        // Only the height overflows, giving a single column. With a 32x32 surface and a 20x80
        // area, two 20x32 parts go at y and y+32, then a 20x16 remainder at y+64.
        if (_HotSpotWidth <= _K.GetWidth())
        {
            _NB = _HotSpotHeight / _K.GetHeight();
            for (int _I = 0; _I < _NB; _I++)
            {
                _K.DrawPart(_Graphics, _XPos, _YPos, (uint)_HotSpotWidth, (uint)_K.GetHeight());
                _YPos += _K.GetHeight();
            }
            _HotSpotHeight -= (_NB * _K.GetHeight());
            if (_HotSpotHeight > 0)
            {
                _K.DrawPart(_Graphics, _XPos, _YPos, (uint)_HotSpotWidth, (uint)_HotSpotHeight);
            }
            return;
        }
        // Only the width overflows, giving a single row built like the column above but stepping
        // along x.
        if (_HotSpotHeight <= _K.GetHeight())
        {
            _NB = _HotSpotWidth / _K.GetWidth();
            for (int _I = 0; _I < _NB; _I++)
            {
                _K.DrawPart(_Graphics, _XPos, _YPos, (uint)_K.GetWidth(), (uint)_HotSpotHeight);
                _XPos += _K.GetWidth();
            }
            _HotSpotWidth -= (_NB * _K.GetWidth());
            if (_HotSpotWidth > 0)
            {
                _K.DrawPart(_Graphics, _XPos, _YPos, (uint)_HotSpotWidth, (uint)_HotSpotHeight);
            }
            return;
        }
        // Both dimensions overflow, giving a grid. A 32x32 surface and an 80x70 area give 2 full
        // columns and 2 full rows, a 6-pixel remaining height and a 16-pixel remaining width: 9
        // draws in all.
        _NBHeight = _HotSpotHeight / _K.GetHeight();
        _NBWidth = _HotSpotWidth / _K.GetWidth();
        _StartYPos = _YPos;
        // The remaining height is worked out once here, so every column, the last narrow one
        // included, ends with the same short strip.
        _HotSpotHeight -= (_NBHeight * _K.GetHeight());
        for (int _I = 0; _I < _NBWidth; _I++)
        {
            // Each column restarts at the top of the area.
            _YPos = _StartYPos;
            for (int _J = 0; _J < _NBHeight; _J++)
            {
                _K.DrawPart(_Graphics, _XPos, _YPos, (uint)_K.GetWidth(), (uint)_K.GetHeight());
                _YPos += _K.GetHeight();
            }
            if (_HotSpotHeight > 0)
            {
                _K.DrawPart(_Graphics, _XPos, _YPos, (uint)_K.GetWidth(), (uint)_HotSpotHeight);
            }
            _XPos += _K.GetWidth();
        }
        // The last, narrower column repeats the same rows using the remaining width.
        _HotSpotWidth -= (_NBWidth * _K.GetWidth());
        if (_HotSpotWidth > 0)
        {
            _YPos = _StartYPos;
            for (int _J = 0; _J < _NBHeight; _J++)
            {
                _K.DrawPart(_Graphics, _XPos, _YPos, (uint)_HotSpotWidth, (uint)_K.GetHeight());
                _YPos += _K.GetHeight();
            }
            if (_HotSpotHeight > 0)
            {
                _K.DrawPart(_Graphics, _XPos, _YPos, (uint)_HotSpotWidth, (uint)_HotSpotHeight);
            }
        }
    }
    /// <summary>
    /// Returns the pixel size of _Text in _Font, using a Graphics made from _Bitmap only for
    /// measuring. With the margin flag the layout area is unbounded and trailing spaces count.
    /// Without it, the width is limited to the bitmap's width and trailing spaces are left out.
    /// NoWrap keeps the text on one line. Fractions are cut off, so 45.8 by 13.2 gives 45 by 13.
    /// </summary>
    internal static Size MeasureText(Bitmap _Bitmap, string _Text, Font _Font, bool _IncludeMarginSize)
    {
        StringFormat _SF = StringFormat.GenericTypographic;
        SizeF _SFSize = new SizeF();
        Graphics _Graphics = null;
        Size _Size = new Size();
        if (_Bitmap == null) throw new NullArgumentFault();
        if (_Text == null || _Text == string.Empty) throw new NullArgumentFault();
        if (_Font == null) throw new NullArgumentFault();
        try
        {
            _Graphics = Graphics.FromImage(_Bitmap);
            _Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            if (_IncludeMarginSize == true)
            {
                _SF.FormatFlags = ((StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap) | (StringFormatFlags.MeasureTrailingSpaces));
                _SFSize = _Graphics.MeasureString(_Text, _Font, new SizeF(int.MaxValue, int.MaxValue), _SF);
                _Size = new Size((int)_SFSize.Width, (int)_SFSize.Height);
            }
            else
            {
                _SF.FormatFlags =((StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap));
                _SFSize = _Graphics.MeasureString(_Text, _Font, new SizeF(_Bitmap.Width, int.MaxValue), _SF);
                _Size = new Size((int)_SFSize.Width, (int)_SFSize.Height);
            }
            // Each call creates its own Graphics, so it is disposed on the normal path as well as
            // in the handler.
            _Graphics.Dispose();
            _Graphics = null;
            return _Size;
        }
        catch (Exception)
        {
            // Any failure returns the size built so far, which is 0 by 0 when measuring itself
            // failed, after disposing the Graphics.
            if (_Graphics != null)
            {
                _Graphics.Dispose();
                _Graphics = null;
            }
            return _Size;
        }
    }
    /// <summary>
    /// Measures _Text exactly as MeasureText does, then draws it with its top-left corner at
    /// _Point, inside a rectangle of that measured size, using the brush DrawingCache gives for
    /// _Color.
    /// </summary>
    internal static void DrawText(Bitmap _Bitmap, string _Text, Font _Font, Color _Color, Point _Point, bool _IncludeMarginSize)
    {
        StringFormat _SF = StringFormat.GenericTypographic;
        SizeF _SFSize = new SizeF();
        Brush _Brush = null;
        Graphics _Graphics = null;
        Size _Size = new Size();
        if (_Bitmap == null) throw new NullArgumentFault();
        if (_Text == null || _Text == string.Empty) throw new NullArgumentFault();
        if (_Font == null) throw new NullArgumentFault();
        try
        {
            _Graphics = Graphics.FromImage(_Bitmap);
            _Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            if (_IncludeMarginSize == true)
            {
                _SF.FormatFlags = ((StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap) | (StringFormatFlags.MeasureTrailingSpaces));
                _SFSize = _Graphics.MeasureString(_Text, _Font, new SizeF(int.MaxValue, int.MaxValue), _SF);
                _Size = new Size((int)_SFSize.Width, (int)_SFSize.Height);
            }
            else
            {
                _SF.FormatFlags = ((StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap));
                _SFSize = _Graphics.MeasureString(_Text, _Font, new SizeF(_Bitmap.Width, int.MaxValue), _SF);
                _Size = new Size((int)_SFSize.Width, (int)_SFSize.Height);
            }
            _Brush = DrawingCache.GetBrush(_Color);
            // This exception is caught by the handler below, so a missing brush makes the call
            // return without drawing; any other failure in the block ends the same way.
            if (_Brush == null) throw new InvalidStateFault();
            // The layout rectangle is the measured size cut to whole pixels, drawn with the same
            // StringFormat used for measuring.
            _Graphics.DrawString(_Text, _Font, _Brush, new RectangleF(_Point.X, _Point.Y, _Size.Width, _Size.Height), _SF);
            // The brush goes back to DrawingCache as soon as the text is drawn.
            DrawingCache.ReleaseBrush(_Brush);
            _Brush = null;
            _Graphics.Dispose();
            _Graphics = null;
        }
        catch (Exception)
        {
            if (_Graphics != null)
            {
                _Graphics.Dispose();
                _Graphics = null;
            }
        }
    }
    public TextDrawingHelper()
    {
        // Nothing to do here...
    }

}
