/*
 * Wraps pixel operations from BandInterleaver and size computations from ImageLayoutCalculator so
 * that callers get a success flag instead of an exception. Each instance wrapper first returns
 * false if the receiver is disposed. It then checks every PixelBuffer argument in declaration
 * order, returning false at the first one that is null or disposed. Only after that does it pass
 * the receiver's Width, Height and Pixels, plus the arguments, to the callee inside a try block.
 * Any exception becomes false, so true only means the callee returned normally, and the real
 * results travel through ref parameters or the buffers themselves. Static wrappers have no
 * receiver to check and go straight to the try.
 */
using System;

internal abstract partial class PixelBuffer : IDisposable
{
    /// <summary>
    /// Checks the receiver, then band1 through band20 in order, stopping at the first null or
    /// disposed one, and only then hands all twenty pixel stores to
    /// BandInterleaver.WriteTiledBlocks. That makes forty-one early-return checks before the try:
    /// one for the receiver and two per band. flag and color are passed through unchanged.
    /// </summary>
    internal unsafe bool TryInvokeWithTwentyObjects(PixelBuffer band1, PixelBuffer band2, PixelBuffer band3, PixelBuffer band4, PixelBuffer band5, PixelBuffer band6, PixelBuffer band7, PixelBuffer band8, PixelBuffer band9, PixelBuffer band10, PixelBuffer band11, PixelBuffer band12, PixelBuffer band13, PixelBuffer band14, PixelBuffer band15, PixelBuffer band16, PixelBuffer band17, PixelBuffer band18, PixelBuffer band19, PixelBuffer band20, bool flag, uint color)
    {
        // The receiver is tested before any argument. A disposed receiver therefore yields false
        // even when every band is also invalid, and the caller cannot tell from the result which
        // check failed.
        if (this.IsDisposed)
        {
            return false;
        }
        // Each band is tested for null before its IsDisposed is read. These checks run outside the
        // try block, so reading IsDisposed on a null band would throw a NullReferenceException
        // straight to the caller instead of producing false.
        if (band1 == null)
        {
            return false;
        }
        if (band1.IsDisposed)
        {
            return false;
        }
        if (band2 == null)
        {
            return false;
        }
        if (band2.IsDisposed)
        {
            return false;
        }
        if (band3 == null)
        {
            return false;
        }
        if (band3.IsDisposed)
        {
            return false;
        }
        if (band4 == null)
        {
            return false;
        }
        if (band4.IsDisposed)
        {
            return false;
        }
        if (band5 == null)
        {
            return false;
        }
        if (band5.IsDisposed)
        {
            return false;
        }
        if (band6 == null)
        {
            return false;
        }
        if (band6.IsDisposed)
        {
            return false;
        }
        if (band7 == null)
        {
            return false;
        }
        if (band7.IsDisposed)
        {
            return false;
        }
        if (band8 == null)
        {
            return false;
        }
        if (band8.IsDisposed)
        {
            return false;
        }
        if (band9 == null)
        {
            return false;
        }
        if (band9.IsDisposed)
        {
            return false;
        }
        if (band10 == null)
        {
            return false;
        }
        if (band10.IsDisposed)
        {
            return false;
        }
        if (band11 == null)
        {
            return false;
        }
        if (band11.IsDisposed)
        {
            return false;
        }
        if (band12 == null)
        {
            return false;
        }
        if (band12.IsDisposed)
        {
            return false;
        }
        if (band13 == null)
        {
            return false;
        }
        if (band13.IsDisposed)
        {
            return false;
        }
        if (band14 == null)
        {
            return false;
        }
        if (band14.IsDisposed)
        {
            return false;
        }
        if (band15 == null)
        {
            return false;
        }
        if (band15.IsDisposed)
        {
            return false;
        }
        if (band16 == null)
        {
            return false;
        }
        if (band16.IsDisposed)
        {
            return false;
        }
        if (band17 == null)
        {
            return false;
        }
        if (band17.IsDisposed)
        {
            return false;
        }
        if (band18 == null)
        {
            return false;
        }
        if (band18.IsDisposed)
        {
            return false;
        }
        if (band19 == null)
        {
            return false;
        }
        if (band19.IsDisposed)
        {
            return false;
        }
        if (band20 == null)
        {
            return false;
        }
        if (band20.IsDisposed)
        {
            return false;
        }
        // The validation above runs first so that rejected arguments never reach the callee. From
        // here on, every exception the callee raises is caught below.
        try
        {
            // Only band1.Width and band1.Height are forwarded as the band size, so the callee gets
            // one size for all twenty bands. For example, band1 at 64 by 48 and band2 at 32 by 32
            // still sends 64 and 48. The receiver's own Width and Height travel separately as the
            // first two arguments.
            BandInterleaver.WriteTiledBlocks(this.Width, this.Height, Pixels, band1.Pixels, band2.Pixels, band3.Pixels, band4.Pixels, band5.Pixels, band6.Pixels,
band7.Pixels, band8.Pixels, band9.Pixels, band10.Pixels, band11.Pixels, band12.Pixels, band13.Pixels, band14.Pixels, band15.Pixels, band16.Pixels, band17.Pixels, band18.Pixels, band19.Pixels, band20.Pixels, flag, color, band1.Width, band1.Height);
            return true;
        }
        catch (Exception)
        {
            // Any exception derived from Exception is swallowed and reported as false. Nothing
            // here restores the receiver's pixels, so any writes the callee made before throwing
            // remain in place.
            return false;
        }
    }

    /// <summary>
    /// Runs the same validation sequence over fifteen bands and ends in
    /// BandInterleaver.InterleaveFifteenBands. The callee receives the bands in argument order, so
    /// swapping two arguments at a call site changes which store lands in which slot, and no check
    /// here notices.
    /// </summary>
    internal unsafe bool TryInvokeWithFifteenObjects(PixelBuffer band1, PixelBuffer band2, PixelBuffer band3, PixelBuffer band4, PixelBuffer band5, PixelBuffer band6, PixelBuffer band7, PixelBuffer band8, PixelBuffer band9, PixelBuffer band10, PixelBuffer band11, PixelBuffer band12, PixelBuffer band13, PixelBuffer band14, PixelBuffer band15, bool flag, uint color)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        if (band1 == null)
        {
            return false;
        }
        if (band1.IsDisposed)
        {
            return false;
        }
        if (band2 == null)
        {
            return false;
        }
        if (band2.IsDisposed)
        {
            return false;
        }
        if (band3 == null)
        {
            return false;
        }
        if (band3.IsDisposed)
        {
            return false;
        }
        if (band4 == null)
        {
            return false;
        }
        if (band4.IsDisposed)
        {
            return false;
        }
        if (band5 == null)
        {
            return false;
        }
        if (band5.IsDisposed)
        {
            return false;
        }
        if (band6 == null)
        {
            return false;
        }
        if (band6.IsDisposed)
        {
            return false;
        }
        if (band7 == null)
        {
            return false;
        }
        if (band7.IsDisposed)
        {
            return false;
        }
        if (band8 == null)
        {
            return false;
        }
        if (band8.IsDisposed)
        {
            return false;
        }
        if (band9 == null)
        {
            return false;
        }
        if (band9.IsDisposed)
        {
            return false;
        }
        if (band10 == null)
        {
            return false;
        }
        if (band10.IsDisposed)
        {
            return false;
        }
        if (band11 == null)
        {
            return false;
        }
        if (band11.IsDisposed)
        {
            return false;
        }
        if (band12 == null)
        {
            return false;
        }
        if (band12.IsDisposed)
        {
            return false;
        }
        if (band13 == null)
        {
            return false;
        }
        if (band13.IsDisposed)
        {
            return false;
        }
        if (band14 == null)
        {
            return false;
        }
        if (band14.IsDisposed)
        {
            return false;
        }
        if (band15 == null)
        {
            return false;
        }
        if (band15.IsDisposed)
        {
            return false;
        }
        try
        {
            // As in the other band wrappers, band1 alone supplies the band dimensions. The Width
            // and Height of bands two through fifteen are never read here, so a size mismatch with
            // band1 goes undetected at this level.
            BandInterleaver.InterleaveFifteenBands(this.Width, this.Height, Pixels, band1.Pixels, band2.Pixels, band3.Pixels, band4.Pixels, band5.Pixels, band6.Pixels, band7.Pixels, band8.Pixels, band9.Pixels, band10.Pixels, band11.Pixels, band12.Pixels, band13.Pixels, band14.Pixels, band15.Pixels, flag, color, band1.Width, band1.Height);
            return true;
        }
        catch (Exception)
        {
            // This false covers every failure inside the callee, which makes it look the same to
            // the caller as the argument rejections above.
            return false;
        }
    }

    /// <summary>
    /// Forwards eighteen bands to BandInterleaver.WriteTiledBlocksCompact after checking the
    /// receiver and then band1 through band18 in order. Once one band fails, the bands after it are
    /// never examined, so a later disposed band is not reported separately.
    /// </summary>
    internal unsafe bool TryInvokeWithEighteenObjects(PixelBuffer band1, PixelBuffer band2, PixelBuffer band3, PixelBuffer band4, PixelBuffer band5, PixelBuffer band6, PixelBuffer band7, PixelBuffer band8, PixelBuffer band9, PixelBuffer band10, PixelBuffer band11, PixelBuffer band12, PixelBuffer band13, PixelBuffer band14, PixelBuffer band15, PixelBuffer band16, PixelBuffer band17, PixelBuffer band18, bool flag, uint color)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        if (band1 == null)
        {
            return false;
        }
        if (band1.IsDisposed)
        {
            return false;
        }
        if (band2 == null)
        {
            return false;
        }
        if (band2.IsDisposed)
        {
            return false;
        }
        if (band3 == null)
        {
            return false;
        }
        if (band3.IsDisposed)
        {
            return false;
        }
        if (band4 == null)
        {
            return false;
        }
        if (band4.IsDisposed)
        {
            return false;
        }
        if (band5 == null)
        {
            return false;
        }
        if (band5.IsDisposed)
        {
            return false;
        }
        if (band6 == null)
        {
            return false;
        }
        if (band6.IsDisposed)
        {
            return false;
        }
        if (band7 == null)
        {
            return false;
        }
        if (band7.IsDisposed)
        {
            return false;
        }
        if (band8 == null)
        {
            return false;
        }
        if (band8.IsDisposed)
        {
            return false;
        }
        if (band9 == null)
        {
            return false;
        }
        if (band9.IsDisposed)
        {
            return false;
        }
        if (band10 == null)
        {
            return false;
        }
        if (band10.IsDisposed)
        {
            return false;
        }
        if (band11 == null)
        {
            return false;
        }
        if (band11.IsDisposed)
        {
            return false;
        }
        if (band12 == null)
        {
            return false;
        }
        if (band12.IsDisposed)
        {
            return false;
        }
        if (band13 == null)
        {
            return false;
        }
        if (band13.IsDisposed)
        {
            return false;
        }
        if (band14 == null)
        {
            return false;
        }
        if (band14.IsDisposed)
        {
            return false;
        }
        if (band15 == null)
        {
            return false;
        }
        if (band15.IsDisposed)
        {
            return false;
        }
        if (band16 == null)
        {
            return false;
        }
        if (band16.IsDisposed)
        {
            return false;
        }
        if (band17 == null)
        {
            return false;
        }
        if (band17.IsDisposed)
        {
            return false;
        }
        if (band18 == null)
        {
            return false;
        }
        if (band18.IsDisposed)
        {
            return false;
        }
        try
        {
            // The argument list is the receiver's size and Pixels, the eighteen band stores in
            // order, then flag, color, and band1's Width and Height as the only band dimensions
            // passed.
            BandInterleaver.WriteTiledBlocksCompact(this.Width, this.Height, Pixels, band1.Pixels, band2.Pixels, band3.Pixels, band4.Pixels, band5.Pixels, band6.Pixels, band7.Pixels, band8.Pixels, band9.Pixels, band10.Pixels, band11.Pixels, band12.Pixels, band13.Pixels, band14.Pixels, band15.Pixels, band16.Pixels, band17.Pixels, band18.Pixels, flag, color, band1.Width, band1.Height);
            // Reached only when WriteTiledBlocksCompact returns without throwing.
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Takes twenty-one bands, band1 to band21, and forwards them to
    /// BandInterleaver.InterleaveTiles21 after the usual null and disposal checks. That makes
    /// forty-three guard checks in all. A null band anywhere in the list gives false without the
    /// callee ever running.
    /// </summary>
    internal unsafe bool TryInvokeWithTwentyTwoObjects(PixelBuffer band1, PixelBuffer band2, PixelBuffer band3, PixelBuffer band4, PixelBuffer band5, PixelBuffer band6, PixelBuffer band7, PixelBuffer band8, PixelBuffer band9, PixelBuffer band10, PixelBuffer band11, PixelBuffer band12, PixelBuffer band13, PixelBuffer band14, PixelBuffer band15, PixelBuffer band16, PixelBuffer band17, PixelBuffer band18, PixelBuffer band19, PixelBuffer band20, PixelBuffer band21, bool flag, uint color)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        if (band1 == null)
        {
            return false;
        }
        if (band1.IsDisposed)
        {
            return false;
        }
        if (band2 == null)
        {
            return false;
        }
        if (band2.IsDisposed)
        {
            return false;
        }
        if (band3 == null)
        {
            return false;
        }
        if (band3.IsDisposed)
        {
            return false;
        }
        if (band4 == null)
        {
            return false;
        }
        if (band4.IsDisposed)
        {
            return false;
        }
        if (band5 == null)
        {
            return false;
        }
        if (band5.IsDisposed)
        {
            return false;
        }
        if (band6 == null)
        {
            return false;
        }
        if (band6.IsDisposed)
        {
            return false;
        }
        if (band7 == null)
        {
            return false;
        }
        if (band7.IsDisposed)
        {
            return false;
        }
        if (band8 == null)
        {
            return false;
        }
        if (band8.IsDisposed)
        {
            return false;
        }
        if (band9 == null)
        {
            return false;
        }
        if (band9.IsDisposed)
        {
            return false;
        }
        if (band10 == null)
        {
            return false;
        }
        if (band10.IsDisposed)
        {
            return false;
        }
        if (band11 == null)
        {
            return false;
        }
        if (band11.IsDisposed)
        {
            return false;
        }
        if (band12 == null)
        {
            return false;
        }
        if (band12.IsDisposed)
        {
            return false;
        }
        if (band13 == null)
        {
            return false;
        }
        if (band13.IsDisposed)
        {
            return false;
        }
        if (band14 == null)
        {
            return false;
        }
        if (band14.IsDisposed)
        {
            return false;
        }
        if (band15 == null)
        {
            return false;
        }
        if (band15.IsDisposed)
        {
            return false;
        }
        if (band16 == null)
        {
            return false;
        }
        if (band16.IsDisposed)
        {
            return false;
        }
        if (band17 == null)
        {
            return false;
        }
        if (band17.IsDisposed)
        {
            return false;
        }
        if (band18 == null)
        {
            return false;
        }
        if (band18.IsDisposed)
        {
            return false;
        }
        if (band19 == null)
        {
            return false;
        }
        if (band19.IsDisposed)
        {
            return false;
        }
        if (band20 == null)
        {
            return false;
        }
        if (band20.IsDisposed)
        {
            return false;
        }
        if (band21 == null)
        {
            return false;
        }
        if (band21.IsDisposed)
        {
            return false;
        }
        try
        {
            // Passes twenty-one pixel stores, then flag and color, then band1's size. Adding or
            // removing a band means keeping this list, the guard chain above and the callee's
            // parameter list in the same order.
            BandInterleaver.InterleaveTiles21(this.Width, this.Height, Pixels, band1.Pixels, band2.Pixels, band3.Pixels, band4.Pixels, band5.Pixels, band6.Pixels, band7.Pixels, band8.Pixels, band9.Pixels, band10.Pixels, band11.Pixels, band12.Pixels, band13.Pixels, band14.Pixels, band15.Pixels, band16.Pixels, band17.Pixels, band18.Pixels, band19.Pixels, band20.Pixels, band21.Pixels, flag, color, band1.Width, band1.Height);
            return true;
        }
        catch (Exception)
        {
            // The exception itself is discarded, so a caller that needs the failure reason has to
            // call BandInterleaver.InterleaveTiles21 directly.
            return false;
        }
    }

    /// <summary>
    /// Forwards six bands to BandInterleaver.InterleaveSixBands. With six bands there are thirteen
    /// early-return checks before the try block: one for the receiver and two for each band.
    /// </summary>
    internal unsafe bool TryInvokeWithSixObjects(PixelBuffer band1, PixelBuffer band2, PixelBuffer band3, PixelBuffer band4, PixelBuffer band5, PixelBuffer band6, bool flag, uint color)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        if (band1 == null)
        {
            return false;
        }
        if (band1.IsDisposed)
        {
            return false;
        }
        if (band2 == null)
        {
            return false;
        }
        if (band2.IsDisposed)
        {
            return false;
        }
        if (band3 == null)
        {
            return false;
        }
        if (band3.IsDisposed)
        {
            return false;
        }
        if (band4 == null)
        {
            return false;
        }
        if (band4.IsDisposed)
        {
            return false;
        }
        if (band5 == null)
        {
            return false;
        }
        if (band5.IsDisposed)
        {
            return false;
        }
        if (band6 == null)
        {
            return false;
        }
        if (band6.IsDisposed)
        {
            return false;
        }
        try
        {
            // As with the larger band forms, band1's Width and Height are the only band dimensions
            // passed, placed after flag and color.
            BandInterleaver.InterleaveSixBands(this.Width, this.Height, Pixels, band1.Pixels, band2.Pixels, band3.Pixels, band4.Pixels, band5.Pixels, band6.Pixels, flag, color, band1.Width, band1.Height);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Uses one source buffer instead of a band list and forwards to BandInterleaver.ExtendBorders.
    /// Here the source's own Width and Height are passed, after the receiver's size and both pixel
    /// stores.
    /// </summary>
    internal unsafe bool TryInvokeWithFlagOnly(PixelBuffer source, bool flag, uint color)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        // A null source is rejected before its IsDisposed is read, so the NullReferenceException
        // that read would raise never escapes this method.
        if (source == null)
        {
            return false;
        }
        if (source.IsDisposed)
        {
            return false;
        }
        try
        {
            // Argument order is the receiver's Width and Height, its Pixels, source.Pixels, flag,
            // color, then source.Width and source.Height.
            BandInterleaver.ExtendBorders(this.Width, this.Height, Pixels, source.Pixels, flag, color, source.Width, source.Height);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same guard order and argument shape as TryInvokeWithFlagOnly; the two differ only in calling
    /// BandInterleaver.SynthesizeSymmetricTiles.
    /// </summary>
    internal unsafe bool TryInvokeWithFlagAlt(PixelBuffer source, bool flag, uint color)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        if (source == null)
        {
            return false;
        }
        if (source.IsDisposed)
        {
            return false;
        }
        try
        {
            // Any exception from SynthesizeSymmetricTiles is caught below, and any pixels it
            // already changed stay changed.
            BandInterleaver.SynthesizeSymmetricTiles(this.Width, this.Height, Pixels, source.Pixels, flag, color, source.Width, source.Height);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Takes no PixelBuffer argument, so the receiver's disposal is the only check. width and
    /// height come from the caller and are passed after the receiver's own dimensions. They are not
    /// compared with them here, so negative or oversized values reach FillRectangle as given.
    /// </summary>
    internal unsafe bool TryInvokeWithIntsAndFlags(int width, int height, bool flag, uint color)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            // Any range problem with width or height is left for FillRectangle to handle. If it
            // throws, the caller sees false.
            BandInterleaver.FillRectangle(this.Width, this.Height, Pixels, width, height, flag, color);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// result is a ref parameter, so the caller must assign it before the call, and PadWithColor
    /// writes straight into the caller's variable. The return value only says whether the call
    /// completed; result carries whatever PadWithColor reports.
    /// </summary>
    internal unsafe bool TryInvokeWithIntsAndOutFlag(int width, int height, uint color, ref bool result)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            // If PadWithColor writes result and then throws, that write survives because the ref
            // aliases the caller's variable. Treat result as meaningful only when this method
            // returns true.
            BandInterleaver.PadWithColor(this.Width, this.Height, Pixels, width, height, color, ref result);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Here source is optional. A null source sends FitImage a null pixel store with size 0 by 0,
    /// while a live source sends its pixels and its own size. offsetX and offsetY are forwarded in
    /// both cases.
    /// </summary>
    internal unsafe bool TryInvokeWithOptionalTarget(PixelBuffer source, uint color, int offsetX, int offsetY)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        // A null source is allowed, so the disposal check is nested and runs only when there is an
        // object to ask.
        if (source != null)
        {
            if (source.IsDisposed)
            {
                return false;
            }
        }
        try
        {
            // For example, with source null the call is FitImage(Width, Height, Pixels, null,
            // color, 0, 0, offsetX, offsetY). With a 100 by 50 source it becomes FitImage(Width,
            // Height, Pixels, source.Pixels, color, 100, 50, offsetX, offsetY).
            if (source == null)
            {
                BandInterleaver.FitImage(this.Width, this.Height, Pixels, null, color, 0, 0, offsetX, offsetY);
            }
            else
            {
                BandInterleaver.FitImage(this.Width, this.Height, Pixels, source.Pixels, color, source.Width, source.Height, offsetX, offsetY);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Forwards four edge coordinates, flag, color and the ref result to
    /// BandInterleaver.FillRegion. The edges arrive exactly as given; no check such as left not
    /// exceeding right is made here.
    /// </summary>
    internal unsafe bool TryInvokeWithIntsAndRefFlag(int left, int top, int right, int bottom, bool flag, uint color, ref bool result)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            // result is written by FillRegion through the ref. As with the other ref wrappers, any
            // value written before an exception stays visible to the caller.
            BandInterleaver.FillRegion(this.Width, this.Height, Pixels, left, top, right, bottom, flag, color, ref result);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same shape as TryInvokeWithIntsAndRefFlag but without a color, forwarding to
    /// BandInterleaver.InvertRegion. The disposal check is the only guard, and the coordinates pass
    /// through unchanged.
    /// </summary>
    internal unsafe bool TryInvokeFourIntsRefBool(int left, int top, int right, int bottom, bool flag, ref bool result)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            // False is returned only on disposal or on an exception; whatever InvertRegion reports
            // otherwise comes back in result.
            BandInterleaver.InvertRegion(this.Width, this.Height, Pixels, left, top, right, bottom, flag, ref result);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Forwards a rectangle, a color and a thickness to BandInterleaver.FillFrame together with the
    /// ref result. thickness follows color in the argument list, so swapping them at a call site
    /// would not be caught by the compiler when color is cast from an int.
    /// </summary>
    internal unsafe bool TryInvokeFourIntsUintRefBool(int left, int top, int right, int bottom, uint color, int thickness, ref bool result)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            BandInterleaver.FillFrame(this.Width, this.Height, Pixels, left, top, right, bottom, color, thickness, ref result);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Forwards a rectangle and a thickness to BandInterleaver.InvertFrame. The fifth int is passed
    /// in the position after bottom, and the ref result follows it.
    /// </summary>
    internal unsafe bool TryInvokeFiveIntsRefBool(int left, int top, int right, int bottom, int thickness, ref bool result)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            // No color is involved here, so the call has one argument fewer than FillFrame in the
            // previous wrapper.
            BandInterleaver.InvertFrame(this.Width, this.Height, Pixels, left, top, right, bottom, thickness, ref result);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// source is required and mask is optional. mask selects the callee: null routes to
    /// BandInterleaver.ScaleWithBorder and a live mask routes to BandInterleaver.BlitMasked.
    /// </summary>
    internal unsafe bool TryInvokeObjectPairFlag(PixelBuffer mask, PixelBuffer source, bool flag, uint color)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        // source is checked before mask. A null source therefore returns false even when mask is
        // disposed, and mask is never looked at.
        if (source == null)
        {
            return false;
        }
        if (source.IsDisposed)
        {
            return false;
        }
        // A null mask is allowed, so its disposal check runs only when a mask is supplied.
        if (mask != null)
        {
            if (mask.IsDisposed)
            {
                return false;
            }
        }
        try
        {
            // ScaleWithBorder receives no mask argument at all. BlitMasked gets mask.Pixels
            // appended after the source size. mask.Width and mask.Height are never forwarded on
            // either branch.
            if (mask == null)
            {
                BandInterleaver.ScaleWithBorder(this.Width, this.Height, Pixels, source.Pixels, flag, color, source.Width, source.Height);
            }
            else
            {
                BandInterleaver.BlitMasked(this.Width, this.Height, Pixels, source.Pixels, flag, color, source.Width, source.Height, mask.Pixels);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Both source and mask are optional, but a mask without a source is rejected. Four
    /// combinations arise: neither gives FitImage with null pixels and size 0 by 0; source only
    /// gives FitImage with the source; both give BlitDispatch; mask only returns false.
    /// </summary>
    internal unsafe bool TryInvokeObjectPairUintInts(PixelBuffer mask, PixelBuffer source, uint color, int offsetX, int offsetY)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        if (mask != null)
        {
            if (mask.IsDisposed)
            {
                return false;
            }
        }
        if (source != null)
        {
            if (source.IsDisposed)
            {
                return false;
            }
        }
        // Without this rule, a mask given with no source would take the first branch below and be
        // silently ignored instead of being reported as false.
        if (source == null && mask != null)
        {
            return false;
        }
        try
        {
            // The source test comes first, so when both are null the mask never matters. When both
            // are present, BlitDispatch receives the offsets before mask.Pixels.
            if (source == null)
            {
                BandInterleaver.FitImage(this.Width, this.Height, Pixels, null, color, 0, 0, offsetX, offsetY);
            }
            else if (mask == null)
            {
                BandInterleaver.FitImage(this.Width, this.Height, Pixels, source.Pixels, color, source.Width, source.Height, offsetX, offsetY);
            }
            else
            {
                BandInterleaver.BlitDispatch(this.Width, this.Height, Pixels, source.Pixels, color, source.Width, source.Height, offsetX, offsetY, mask.Pixels);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Works like TryInvokeObjectPairFlag with an extra key. key is forwarded only on the masked
    /// branch, to BandInterleaver.BlitMaskedKeyed, and is ignored when mask is null.
    /// </summary>
    internal unsafe bool TryInvokeObjectPairFlagUints(PixelBuffer mask, PixelBuffer source, bool flag, uint color, uint key)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        if (source == null)
        {
            return false;
        }
        if (source.IsDisposed)
        {
            return false;
        }
        if (mask != null)
        {
            if (mask.IsDisposed)
            {
                return false;
            }
        }
        try
        {
            if (mask == null)
            {
                // This call is identical to the unmasked branch of TryInvokeObjectPairFlag, so key
                // has no effect whenever mask is null.
                BandInterleaver.ScaleWithBorder(this.Width, this.Height, Pixels, source.Pixels, flag, color, source.Width, source.Height);
            }
            else
            {
                // key is appended after mask.Pixels as the last argument.
                BandInterleaver.BlitMaskedKeyed(this.Width, this.Height, Pixels, source.Pixels, flag, color, source.Width, source.Height, mask.Pixels, key);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Requires both source and mask, rejecting either when null or disposed, in the order source
    /// then mask. There are no offsets, and the single route is
    /// BandInterleaver.BlendRegionWithOffset.
    /// </summary>
    internal unsafe bool TryInvokeObjectPairUints(PixelBuffer mask, PixelBuffer source, uint color, uint key)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        if (source == null)
        {
            return false;
        }
        if (source.IsDisposed)
        {
            return false;
        }
        if (mask == null)
        {
            return false;
        }
        if (mask.IsDisposed)
        {
            return false;
        }
        try
        {
            // The argument order differs from the other masked calls. The source size comes
            // directly after source.Pixels, then mask.Pixels, and color and key come last.
            BandInterleaver.BlendRegionWithOffset(this.Width, this.Height, Pixels, source.Pixels, source.Width, source.Height, mask.Pixels, color, key);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Uses the same routing as TryInvokeObjectPairUintInts, including rejecting a mask without a
    /// source. The masked branch calls BandInterleaver.CopyRegionChecked with key appended, and key
    /// is unused on the two FitImage branches.
    /// </summary>
    internal unsafe bool TryInvokeObjectPairUintIntsUint(PixelBuffer mask, PixelBuffer source, uint color, int offsetX, int offsetY, uint key)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        if (mask != null)
        {
            if (mask.IsDisposed)
            {
                return false;
            }
        }
        if (source != null)
        {
            if (source.IsDisposed)
            {
                return false;
            }
        }
        // This makes sure a supplied mask is never dropped without notice; without it, the first
        // branch below would run and ignore the mask.
        if (source == null && mask != null)
        {
            return false;
        }
        try
        {
            if (source == null)
            {
                BandInterleaver.FitImage(this.Width, this.Height, Pixels, null, color, 0, 0, offsetX, offsetY);
            }
            else if (mask == null)
            {
                BandInterleaver.FitImage(this.Width, this.Height, Pixels, source.Pixels, color, source.Width, source.Height, offsetX, offsetY);
            }
            else
            {
                // Offsets come before mask.Pixels, and key is last, matching the order used by
                // BlitDispatch plus one trailing argument.
                BandInterleaver.CopyRegionChecked(this.Width, this.Height, Pixels, source.Pixels, color, source.Width, source.Height, offsetX, offsetY, mask.Pixels, key);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Computes a size from the receiver's Width and Height, maxWidth, maxHeight and scale through
    /// ImageLayoutCalculator.FitWithinBoundsScaled, writing into resultWidth and resultHeight.
    /// Pixel data is not touched; the disposal check only keeps a disposed buffer's size from being
    /// used.
    /// </summary>
    internal bool TryComputeIntRefPair(int maxWidth, int maxHeight, int scale, ref int resultWidth, ref int resultHeight)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            // The receiver's size is passed first as the source, followed by the bounds and then
            // scale.
            ImageLayoutCalculator.FitWithinBoundsScaled(this.Width, this.Height, maxWidth, maxHeight, scale, ref resultWidth, ref resultHeight);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Static twin of TryComputeIntRefPair that takes the source size as arguments, so it can run
    /// without a buffer instance. There is no instance and so no disposal check.
    /// </summary>
    internal static bool TryComputeIntRefPairDirect(int sourceWidth, int sourceHeight, int maxWidth, int maxHeight, int scale, ref int resultWidth, ref int resultHeight)
    {
        try
        {
            ImageLayoutCalculator.FitWithinBoundsScaled(sourceWidth, sourceHeight, maxWidth, maxHeight, scale, ref resultWidth, ref resultHeight);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// unclamped selects the callee: true calls ImageLayoutCalculator.FitInsideBounds and false
    /// calls FitInsideClampedBounds. Both receive the receiver's size first and the maximum size
    /// second.
    /// </summary>
    internal bool TryDispatchIntRefPair(int maxWidth, int maxHeight, ref int resultWidth, ref int resultHeight, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            // Only the method choice depends on unclamped; the arguments are identical on both
            // branches.
            if (unclamped)
            {
                ImageLayoutCalculator.FitInsideBounds(this.Width, this.Height, maxWidth, maxHeight, ref resultWidth, ref resultHeight);
            }
            else
            {
                ImageLayoutCalculator.FitInsideClampedBounds(this.Width, this.Height, maxWidth, maxHeight, ref resultWidth, ref resultHeight);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Static twin of TryDispatchIntRefPair with the source size passed in. Argument order to the
    /// callee matches the instance form, with the source size before the bounds.
    /// </summary>
    internal static bool TryDispatchIntRefPairDirect(int sourceWidth, int sourceHeight, int maxWidth, int maxHeight, ref int resultWidth, ref int resultHeight, bool unclamped)
    {
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.FitInsideBounds(sourceWidth, sourceHeight, maxWidth, maxHeight, ref resultWidth, ref resultHeight);
            }
            else
            {
                ImageLayoutCalculator.FitInsideClampedBounds(sourceWidth, sourceHeight, maxWidth, maxHeight, ref resultWidth, ref resultHeight);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills ten ref outputs from ImageLayoutCalculator.ComputePaddedLayout, or from its Clamped
    /// variant when unclamped is false. Unlike the Fit wrappers above, the target size is passed
    /// first and the receiver's Width and Height second.
    /// </summary>
    internal bool TryDispatchTenRefs(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            // The ten refs are forwarded in declaration order, so result1 here is the callee's
            // first output on both branches.
            if (unclamped)
            {
                ImageLayoutCalculator.ComputePaddedLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            else
            {
                ImageLayoutCalculator.ComputePaddedLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            return true;
        }
        catch (Exception)
        {
            // Any of the ten outputs the callee had already assigned before throwing keep those
            // values, because each ref writes straight to the caller's variable.
            return false;
        }
    }

    /// <summary>
    /// Fills nine ref outputs from ImageLayoutCalculator.ChooseLayoutCandidate or its Clamped
    /// variant, with the target size first and the receiver's size second.
    /// </summary>
    internal bool TryDispatchNineRefs(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ChooseLayoutCandidate(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9);
            }
            else
            {
                ImageLayoutCalculator.ChooseLayoutCandidateClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills six ref outputs from ImageLayoutCalculator.ComputeThreeBandOffsetLayout or its Clamped
    /// variant. Its signature is the same as TryDispatchSixRefsFlag, so only the callee tells the
    /// two apart.
    /// </summary>
    internal bool TryDispatchSixRefs(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeThreeBandOffsetLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6);
            }
            else
            {
                ImageLayoutCalculator.ComputeThreeBandOffsetLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Takes twenty-two int refs plus one bool ref, resultFlag, all filled by
    /// ImageLayoutCalculator.ComputeGridLayout or its Clamped variant. resultFlag is placed after
    /// the last int output on both branches.
    /// </summary>
    internal bool TryDispatchTwentyRefsAndMask(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, ref int result11, ref int result12, ref int result13, ref int result14, ref int result15, ref int result16, ref int result17, ref int result18, ref int result19, ref int result20, ref int result21, ref int result22, ref bool resultFlag, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeGridLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12, ref result13, ref result14, ref result15, ref result16, ref result17, ref result18, ref result19, ref result20, ref result21, ref result22, ref resultFlag);
            }
            else
            {
                // With unclamped false this branch runs. The arguments are identical to the branch
                // above, so any change to one list has to be made in both.
                ImageLayoutCalculator.ComputeGridLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12, ref result13, ref result14, ref result15, ref result16, ref result17, ref result18, ref result19, ref result20, ref result21, ref result22, ref resultFlag);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills eight ref outputs from ImageLayoutCalculator.ComputeFourBandLayout or its Clamped
    /// variant, with the target size ahead of the receiver's size.
    /// </summary>
    internal bool TryDispatchEightRefs(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeFourBandLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8);
            }
            else
            {
                ImageLayoutCalculator.ComputeFourBandLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills ten ref outputs from ImageLayoutCalculator.ComputeFiveBandQuarterLayout or its Clamped
    /// variant. It has no bool output; unclamped is its only bool, and it only picks the callee.
    /// </summary>
    internal bool TryDispatchTenRefsFlagged(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeFiveBandQuarterLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            else
            {
                ImageLayoutCalculator.ComputeFiveBandQuarterLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills twelve ref outputs from ImageLayoutCalculator.ComputeSevenBandAltLayout or its Clamped
    /// variant, using the same guard and argument layout as the other dispatch wrappers.
    /// </summary>
    internal bool TryDispatchTwelveRefs(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, ref int result11, ref int result12, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeSevenBandAltLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12);
            }
            else
            {
                ImageLayoutCalculator.ComputeSevenBandAltLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills six ref outputs from ImageLayoutCalculator.ComputeThreeBandEvenLayout or its Clamped
    /// variant. Apart from the callee, it is the same as TryDispatchSixRefs.
    /// </summary>
    internal bool TryDispatchSixRefsFlag(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeThreeBandEvenLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6);
            }
            else
            {
                ImageLayoutCalculator.ComputeThreeBandEvenLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills ten ref outputs from ImageLayoutCalculator.ComputeFiveBandLayout or its Clamped
    /// variant, with the target size first and the receiver's size second.
    /// </summary>
    internal bool TryDispatchTenRefsSwitched(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeFiveBandLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            else
            {
                ImageLayoutCalculator.ComputeFiveBandLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills twelve ref outputs from ImageLayoutCalculator.ComputeSixBandLayout or its Clamped
    /// variant.
    /// </summary>
    internal bool TryDispatchTwelveRefsSwitched(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, ref int result11, ref int result12, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeSixBandLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12);
            }
            else
            {
                ImageLayoutCalculator.ComputeSixBandLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills ten ref outputs from ImageLayoutCalculator.ComputeFiveBandAltLayout or its Clamped
    /// variant. It is one of four ten-output wrappers here that differ only in which calculator
    /// method they reach.
    /// </summary>
    internal bool TryDispatchTenRefsPaired(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeFiveBandAltLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            else
            {
                ImageLayoutCalculator.ComputeFiveBandAltLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills eleven ref outputs from ImageLayoutCalculator.ComputeSixBandWideLayout or its Clamped
    /// variant. It is the only dispatch wrapper here with an odd output count above nine.
    /// </summary>
    internal bool TryDispatchElevenRefs(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, ref int result11, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeSixBandWideLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11);
            }
            else
            {
                ImageLayoutCalculator.ComputeSixBandWideLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills twelve ref outputs from ImageLayoutCalculator.ComputeSevenBandWideLayout or its
    /// Clamped variant.
    /// </summary>
    internal bool TryDispatchTwelveRefsExtended(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, ref int result11, ref int result12, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeSevenBandWideLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12);
            }
            else
            {
                ImageLayoutCalculator.ComputeSevenBandWideLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills twelve ref outputs from ImageLayoutCalculator.ComputeSevenBandLayout or its Clamped
    /// variant. Its signature matches TryDispatchTwelveRefs, TryDispatchTwelveRefsSwitched and
    /// TryDispatchTwelveRefsExtended, so a call site can switch between them without the compiler
    /// noticing.
    /// </summary>
    internal bool TryDispatchTwelveRefsPlain(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, ref int result11, ref int result12, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeSevenBandLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12);
            }
            else
            {
                ImageLayoutCalculator.ComputeSevenBandLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10, ref result11, ref result12);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills eight ref outputs from ImageLayoutCalculator.ComputeFourBandOffsetLayout or its
    /// Clamped variant, with the same signature as TryDispatchEightRefs.
    /// </summary>
    internal bool TryDispatchEightRefsPlain(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeFourBandOffsetLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8);
            }
            else
            {
                ImageLayoutCalculator.ComputeFourBandOffsetLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fills ten ref outputs from ImageLayoutCalculator.ComputeAsymmetricLayout or its Clamped
    /// variant. It is the last of the dispatch wrappers that read the receiver's size.
    /// </summary>
    internal bool TryDispatchTenRefsPlain(int targetWidth, int targetHeight, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref int result6, ref int result7, ref int result8, ref int result9, ref int result10, bool unclamped)
    {
        if (this.IsDisposed)
        {
            return false;
        }
        try
        {
            if (unclamped)
            {
                ImageLayoutCalculator.ComputeAsymmetricLayout(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            else
            {
                ImageLayoutCalculator.ComputeAsymmetricLayoutClamped(targetWidth, targetHeight, this.Width, this.Height, ref result1, ref result2, ref result3, ref result4, ref result5, ref result6, ref result7, ref result8, ref result9, ref result10);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Takes the bounds first and the source size second, but passes them to
    /// ImageLayoutCalculator.FitInsideBounds in the opposite order. For example, arguments 800,
    /// 600, 1920, 1080 become FitInsideBounds(1920, 1080, 800, 600, ...).
    /// </summary>
    internal static bool TryExchangeIntPairStatic(int maxWidth, int maxHeight, int sourceWidth, int sourceHeight, ref int resultWidth, ref int resultHeight)
    {
        try
        {
            ImageLayoutCalculator.FitInsideBounds(sourceWidth, sourceHeight, maxWidth, maxHeight, ref resultWidth, ref resultHeight);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Passes the receiver's size, a bound pair and a limit pair to
    /// ImageLayoutCalculator.FitWithinScaledBounds, writing into resultWidth and resultHeight. All
    /// six ints are forwarded in the order declared.
    /// </summary>
    internal bool TryExchangeIntPair(int boundWidth, int boundHeight, int limitWidth, int limitHeight, ref int resultWidth, ref int resultHeight)
    {
        try
        {
            ImageLayoutCalculator.FitWithinScaledBounds(this.Width, this.Height, boundWidth, boundHeight, limitWidth, limitHeight, ref resultWidth, ref resultHeight);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Clamped counterpart of TryExchangeIntPairStatic. It applies the same reordering, so the
    /// source size reaches FitInsideClampedBounds ahead of the bounds.
    /// </summary>
    internal static bool TryExchangeIntPairDirect(int maxWidth, int maxHeight, int sourceWidth, int sourceHeight, ref int resultWidth, ref int resultHeight)
    {
        try
        {
            ImageLayoutCalculator.FitInsideClampedBounds(sourceWidth, sourceHeight, maxWidth, maxHeight, ref resultWidth, ref resultHeight);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Clamped counterpart of TryExchangeIntPair. It forwards the receiver's size, the bound pair
    /// and the limit pair to ImageLayoutCalculator.FitWithinClampedBounds.
    /// </summary>
    internal bool TryExchangeIntPairNative(int boundWidth, int boundHeight, int limitWidth, int limitHeight, ref int resultWidth, ref int resultHeight)
    {
        try
        {
            ImageLayoutCalculator.FitWithinClampedBounds(this.Width, this.Height, boundWidth, boundHeight, limitWidth, limitHeight, ref resultWidth, ref resultHeight);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Forwards two inputs, two ref outputs, five more inputs and five more ref outputs, in
    /// declaration order, to ImageLayoutCalculator.SplitSpanAlongFirstAxis. It is static and reads
    /// no buffer state.
    /// </summary>
    internal static bool TryInvert(int first, int second, ref int firstResult, ref int secondResult, int input1, int input2, int input3, int input4, int input5, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5)
    {
        try
        {
            // firstResult and secondResult sit between the two input groups, so a call site that
            // lists all inputs first would fail to compile rather than silently shift values.
            ImageLayoutCalculator.SplitSpanAlongFirstAxis(first, second, ref firstResult, ref secondResult, input1, input2, input3, input4, input5, ref result1, ref result2, ref result3, ref result4, ref result5);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same signature and forwarding as TryInvert, but the target is
    /// ImageLayoutCalculator.SplitSpanAlongSecondAxis.
    /// </summary>
    internal static bool TryTint(int first, int second, ref int firstResult, ref int secondResult, int input1, int input2, int input3, int input4, int input5, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5)
    {
        try
        {
            ImageLayoutCalculator.SplitSpanAlongSecondAxis(first, second, ref firstResult, ref secondResult, input1, input2, input3, input4, input5, ref result1, ref result2, ref result3, ref result4, ref result5);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same fourteen-parameter shape as TryInvert, forwarding to
    /// ImageLayoutCalculator.SplitSpanEvenPadding.
    /// </summary>
    internal static bool TryBlendEightInts(int first, int second, ref int firstResult, ref int secondResult, int input1, int input2, int input3, int input4, int input5, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5)
    {
        try
        {
            ImageLayoutCalculator.SplitSpanEvenPadding(first, second, ref firstResult, ref secondResult, input1, input2, input3, input4, input5, ref result1, ref result2, ref result3, ref result4, ref result5);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same shape again, forwarding to ImageLayoutCalculator.SplitSpanEvenPaddingSwapped with every
    /// argument in its declared position.
    /// </summary>
    internal static bool TryBlendEightIntsNative(int first, int second, ref int firstResult, ref int secondResult, int input1, int input2, int input3, int input4, int input5, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5)
    {
        try
        {
            ImageLayoutCalculator.SplitSpanEvenPaddingSwapped(first, second, ref firstResult, ref secondResult, input1, input2, input3, input4, input5, ref result1, ref result2, ref result3, ref result4, ref result5);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Takes six inputs after the two ref results, rather than five, and adds a trailing ref bool.
    /// All of these pass to ImageLayoutCalculator.SelectBestSpanSplit in the order declared.
    /// </summary>
    internal static bool TryStroke(int first, int second, ref int firstResult, ref int secondResult, int input1, int input2, int input3, int input4, int input5, int input6, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref bool resultFlag)
    {
        try
        {
            // resultFlag is the last argument. If the call throws, it keeps whatever it held
            // before or whatever the callee had already written.
            ImageLayoutCalculator.SelectBestSpanSplit(first, second, ref firstResult, ref secondResult, input1, input2, input3, input4, input5, input6, ref result1, ref result2, ref result3, ref result4, ref result5, ref resultFlag);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Same signature as TryStroke, forwarding to ImageLayoutCalculator.SelectBestEvenSplit.
    /// </summary>
    internal static bool TryScaleSixIntsNative(int first, int second, ref int firstResult, ref int secondResult, int input1, int input2, int input3, int input4, int input5, int input6, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5, ref bool resultFlag)
    {
        try
        {
            ImageLayoutCalculator.SelectBestEvenSplit(first, second, ref firstResult, ref secondResult, input1, input2, input3, input4, input5, input6, ref result1, ref result2, ref result3, ref result4, ref result5, ref resultFlag);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Forwards to ImageLayoutCalculator.SplitSpanPrimary with the same fourteen-parameter layout
    /// as TryInvert, returning false on any exception.
    /// </summary>
    internal static bool TryRasterFourRefs(int first, int second, ref int firstResult, ref int secondResult, int input1, int input2, int input3, int input4, int input5, ref int result1, ref int result2, ref int result3, ref int result4, ref int result5)
    {
        try
        {
            ImageLayoutCalculator.SplitSpanPrimary(first, second, ref firstResult, ref secondResult, input1, input2, input3, input4, input5, ref result1, ref result2, ref result3, ref result4, ref result5);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
