/*
 * Converts a buffer of 32-bit pixels into an opaque grey image through a chosen filter. Dispatch
 * picks a path. Modes 0 and 1 put a weighted luminance into byte 3 of each pixel and run one of 25
 * level filters, which set the flag that ToGreyscale later takes as binary. Mode 2 copies byte 0
 * into byte 3 and runs one of 25 fill filters. Both paths share a work buffer, either the caller's
 * or a pooled block rounded up to 4096 bytes, and finish with ToGreyscale, which spreads one grey
 * value over bytes 0 to 2 and sets byte 3 to 255. Failures inside the paths are rethrown as
 * LookupMissException.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

/// <summary>
/// Filter lib2
/// </summary>
internal sealed class PixelOps
{
    /// <summary>
    /// Routes by mode: 0 and 1 take the luminance path with identical arguments, and 2 takes the
    /// per-channel path, which gets no level. pixels must hold width*height 32-bit words.
    /// workBuffer may be null, and then the chosen path allocates its own. A mode outside 0..2
    /// throws before the switch, so the default case cannot be reached.
    /// </summary>
    unsafe internal static void Dispatch(int mode, int width, int height, uint* pixels, uint* workBuffer, int level, int filter, bool invert, bool writeBack, bool runEdgeFilter)
    {
        if (mode < 0 || mode > 2)
        {
            throw new InvalidArgumentException();
        }
        switch (mode)
        {
            case 0:
                ProcessByLuminance(
                    width,
                    height,
                    pixels,
                    workBuffer,
                    level,
                    filter,
                    invert,
                    writeBack,
                    runEdgeFilter);
                break; // WithAlphaZero
            case 1:
                ProcessByLuminance(
                    width,
                    height,
                    pixels,
                    workBuffer,
                    level,
                    filter,
                    invert,
                    writeBack,
                    runEdgeFilter);
                break; // WithAlphaNonzero
            case 2:
                ProcessByChannel(
                    width,
                    height,
                    pixels,
                    workBuffer,
                    filter,
                    invert,
                    writeBack,
                    runEdgeFilter);
                break; // Auto
            default:
                throw new InvalidStateException(); // Never.
        }
    }

    /// <summary>
    /// Turns each work-buffer word into an opaque grey pixel. With binary set, the grey value is
    /// byte 3. Otherwise it is the largest of all four bytes. invert replaces a grey value g with
    /// 255 - g. With toPixels set, results are read from workBuffer and written to pixels.
    /// Otherwise workBuffer is rewritten in place, and pixels only get byte 3 forced to 255. Every
    /// branch ends in return, so exactly one of the eight loops runs per call.
    /// </summary>
    unsafe private static void ToGreyscale
    (
        int width,
        int height,
        uint* pixels,
        uint* workBuffer,
        bool binary,
        bool invert,
        bool toPixels
    )
    {
        uint b = 0;
        byte* pB = null;
        uint* pS = null;
        uint* pD = null;
        int eA = 0;
        int n = 0;

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if ((uint*)null == pixels)
        {
            throw new InvalidArgumentException();
        }
        // Both buffers must be non-null here, unlike in the path methods, which accept a null
        // workBuffer and supply their own before calling this.
        if ((uint*)null == workBuffer)
        {
            throw new InvalidArgumentException();
        }

        // n counts pixels; callers must keep width*height within int range, since every loop below
        // runs n times over both buffers.
        n = width * height;
        // pB aims at the bytes of the local b, so a pixel loaded into b can be edited one channel
        // at a time and then stored back whole. Byte order follows the machine's endianness.
        pB = (byte*)&b;

        if (!toPixels)
        { // Into the work buffer.
            // Make all pixels opaque first, unless they are the work buffer, which ends opaque anyway.
            pD = pixels;
            for (int i = 0; pixels != workBuffer && i < n; i++)
            {
                b = *pD;
                *(pB + 3) = (byte)255;
                *pD = b;
                pD++;
            }

            if (!binary)
            { // Monochrome
                if (invert)
                { // Inverted.
                    pS = workBuffer;
                    for (int i = 0; i < n; i++)
                    {
                        b = *pS;
                        // Branchless maximum: the byte difference lies between -255 and 255, so
                        // shifting it right by 31 gives -1 when byte 2 is smaller than byte 3 and
                        // 0 otherwise, and that mask either keeps byte 3 or takes byte 2. After
                        // the three steps byte 3 holds the largest of all four bytes. For example,
                        // bytes 10, 200, 50, 120 give 200, and the inverted output is 255 - 200 =
                        // 55 in bytes 0 to 2.
                        eA = *(pB + 2) - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *(pB + 2)) | (eA & *(pB + 3)));
                        eA = *(pB + 1) - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *(pB + 1)) | (eA & *(pB + 3)));
                        eA = *pB - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *pB) | (eA & *(pB + 3)));
                        *pB = (byte)(255 - *(pB + 3));
                        *(pB + 1) = *pB;
                        *(pB + 2) = *pB;
                        *(pB + 3) = (byte)255;
                        *pS = b;
                        pS++;
                    }
                    return;
                }
                else
                { // Default
                    pS = workBuffer;
                    for (int i = 0; i < n; i++)
                    {
                        b = *pS;
                        // Same three-step maximum as the inverted loop. Here the grey is the
                        // maximum itself, so bytes 10, 200, 50, 120 become 200, 200, 200, 255.
                        eA = *(pB + 2) - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *(pB + 2)) | (eA & *(pB + 3)));
                        eA = *(pB + 1) - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *(pB + 1)) | (eA & *(pB + 3)));
                        eA = *pB - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *pB) | (eA & *(pB + 3)));
                        *pB = *(pB + 3);
                        *(pB + 1) = *pB;
                        *(pB + 2) = *pB;
                        *(pB + 3) = (byte)255;
                        *pS = b;
                        pS++;
                    }
                    return;
                }
            }
            else
            { // Binary
                if (invert)
                { // Inverted.
                    pS = workBuffer;
                    for (int i = 0; i < n; i++)
                    {
                        // Binary data uses byte 3 alone as the grey value. Bytes 0 to 2 are
                        // overwritten without being read, so a byte 3 of 255 yields 0 in bytes 0
                        // to 2, and one of 0 yields 255.
                        b = *pS;
                        *pB = (byte)(255 - *(pB + 3));
                        *(pB + 1) = *pB;
                        *(pB + 2) = *pB;
                        *(pB + 3) = (byte)255;
                        *pS = b;
                        pS++;
                    }
                    return;
                }
                else
                { // Default
                    pS = workBuffer;
                    for (int i = 0; i < n; i++)
                    {
                        // Byte 3 is copied unchanged into bytes 0 to 2, then set to 255 so the
                        // pixel ends opaque.
                        b = *pS;
                        *pB = *(pB + 3);
                        *(pB + 1) = *pB;
                        *(pB + 2) = *pB;
                        *(pB + 3) = (byte)255;
                        *pS = b;
                        pS++;
                    }
                    return;
                }
            }
        }
        else
        { // Into the pixels.
            if (!binary)
            { // Monochrome
                if (invert)
                { // Inverted.
                    // Two cursors walk the buffers in step. Each word is read into b before the
                    // same index is written, so the two pointers may also be equal.
                    pD = pixels;
                    pS = workBuffer;
                    for (int i = 0; i < n; i++)
                    {
                        // Reads workBuffer and writes pixels, leaving the work buffer's values as
                        // they were. The per-pixel maths matches the in-place inverted monochrome
                        // loop.
                        b = *pS;
                        eA = *(pB + 2) - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *(pB + 2)) | (eA & *(pB + 3)));
                        eA = *(pB + 1) - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *(pB + 1)) | (eA & *(pB + 3)));
                        eA = *pB - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *pB) | (eA & *(pB + 3)));
                        *pB = (byte)(255 - *(pB + 3));
                        *(pB + 1) = *pB;
                        *(pB + 2) = *pB;
                        *(pB + 3) = (byte)255;
                        *pD = b;
                        pD++;
                        pS++;
                    }
                    return;
                }
                else
                { // Default
                    pD = pixels;
                    pS = workBuffer;
                    for (int i = 0; i < n; i++)
                    {
                        // Same maximum-of-four-bytes grey as the in-place default loop, stored
                        // into pixels instead of back into workBuffer.
                        b = *pS;
                        eA = *(pB + 2) - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *(pB + 2)) | (eA & *(pB + 3)));
                        eA = *(pB + 1) - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *(pB + 1)) | (eA & *(pB + 3)));
                        eA = *pB - *(pB + 3);
                        eA = eA >> 0x1f;
                        *(pB + 3) = (byte)(((~eA) & *pB) | (eA & *(pB + 3)));
                        *pB = *(pB + 3);
                        *(pB + 1) = *pB;
                        *(pB + 2) = *pB;
                        *(pB + 3) = (byte)255;
                        *pD = b;
                        pD++;
                        pS++;
                    }
                    return;
                }
            }
            else
            { // Binary
                if (invert)
                { // Inverted.
                    pD = pixels;
                    pS = workBuffer;
                    for (int i = 0; i < n; i++)
                    {
                        // Byte 3 of the work word alone decides the output; its inverse goes into
                        // bytes 0 to 2 of the pixel.
                        b = *pS;
                        *pB = (byte)(255 - *(pB + 3));
                        *(pB + 1) = *pB;
                        *(pB + 2) = *pB;
                        *(pB + 3) = (byte)255;
                        *pD = b;
                        pD++;
                        pS++;
                    }
                    return;
                }
                else
                { // Default
                    pD = pixels;
                    pS = workBuffer;
                    for (int i = 0; i < n; i++)
                    {
                        // Byte 3 of the work word becomes the grey value of the pixel, with byte 3
                        // set to 255.
                        b = *pS;
                        *pB = *(pB + 3);
                        *(pB + 1) = *pB;
                        *(pB + 2) = *pB;
                        *(pB + 3) = (byte)255;
                        *pD = b;
                        pD++;
                        pS++;
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Luminance path: validates arguments and gets a work buffer. It may run the edge-filter
    /// pre-test with selector 0, then writes a weighted luminance into byte 3 of every pixel in
    /// place. It then runs the level filter chosen by filter and level and converts the result to
    /// grey. workBuffer may be null; level must be 0..4 and filter 0..24. Argument checks throw
    /// their own exceptions unwrapped, while failures inside the try become LookupMissException.
    /// </summary>
    unsafe private static void ProcessByLuminance
    (
        int width,
        int height,
        uint* pixels,
        uint* workBuffer,
        int level,
        int filter,
        bool invert,
        bool writeBack,
        bool runEdgeFilter
    )
    {
        uint b = 0;
        int t = 0;
        byte* pB = null;
        int w = 0;
        int w2 = 0;
        // Set by the level filter through ref and passed to ToGreyscale as its binary flag.
        bool q1 = false;
        uint* pS = null;
        // Holds the pooled block only when this method allocated it. It also forces the result
        // back into pixels and marks what to release on both exit paths.
        PooledBlock take_l = null;
        uint* pWp = null;

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if ((uint*)null == pixels)
        {
            throw new InvalidArgumentException();
        }
        // The range 0..24 matches the 25 cases of both filter switches.
        if (filter < 0 || filter > 24)
        {
            throw new InvalidArgumentException();
        }
        if (level < 0 || level > 4)
        {
            throw new InvalidArgumentException();
        }
        try
        {
            w = width * height;
            if (null == workBuffer)
            { // Allocate my own memory here.
                // Rounds w*4 bytes up to a multiple of 4096. For 1000 pixels, 4000 >> 12 << 12 is
                // 0, not 4000, so 4096 is requested. For 1024 pixels, 4096 is already a multiple
                // and is used as is.
                take_l = BlockAllocator.AllocateStandardBytes(((((w << 2) >> 12) << 12) == (w << 2)) ? (w << 2) : ((((w << 2) >> 12) << 12) + 4096), false);
                if (null == take_l)
                {
                    // A null block aborts, and the catch below turns this into a
                    // LookupMissException as well.
                    throw new AbortException();
                }
                pWp = (uint*)take_l.baseAddress;
            }
            else
            { // Use user's memory - can be the same memory space.
                pWp = workBuffer;
            }

            if (runEdgeFilter)
            { // Pre image test
                // The pre-test receives pWp, so it has to come after the buffer is chosen and
                // before byte 3 of the pixels is overwritten.
                EdgeFilter.ExecuteEdgeFilter(0, width, height, pixels, pWp, true);
            }

            // Luminance into the alpha channel.
            pB = (byte*)&b;
            pS = pixels;
            for (int i = 0; i < w; i++)
            {
                b = *pS;
                // Each table maps one channel byte to its weighted share. Adding 0.5 before the
                // int cast rounds a non-negative sum to the nearest whole number.
                t = (int)(0.5 + ImageLookupTables.BlueWeights[*pB] + ImageLookupTables.GreenWeights[*(pB + 1)] + ImageLookupTables.RedWeights[*(pB + 2)]);

                // Branchless clamp: t - 255 shifted right by 31 is -1 when t < 255, which keeps t,
                // and 0 otherwise, which gives 255. So a sum of 260 stores 255 and one of 128
                // stores 128.
                w2 = t - 255;
                w2 = w2 >> 0x1f;
                *(pB + 3) = (byte)(((~w2) & 255) | (w2 & t)); // Transparency

                *pS = b;
                pS++;
            }

            // At this point every pixel carries luminance in byte 3. The level filter is handed
            // both buffers and sets q1, which decides whether ToGreyscale takes byte 3 alone or
            // the channel maximum.
            RunLevelFilter(width, height, pixels, pWp, level, filter, ref q1);

            // Grey levels to opaque 32 bit colour.
            if (writeBack || null != take_l)
            {
                // An allocated buffer is released below, so its result must be copied into pixels.
                ToGreyscale(width, height, pixels, pWp, q1, invert, true);
            }
            else
            {
                // With a caller buffer and writeBack false, the grey image stays in workBuffer,
                // and pixels are only made opaque.
                ToGreyscale(width, height, pixels, pWp, q1, invert, false);
            }

            // Memory
            if (null != take_l)
            {
                // Released here on success and in the catch on failure. Clearing the field keeps
                // the two paths from disposing the block twice.
                take_l.Dispose();
                take_l = null;
            }
        }
        catch (Exception e)
        {
            if (null != take_l)
            {
                take_l.Dispose();
                take_l = null;
            }
            // Every failure inside the try, including the AbortException above, reaches the caller
            // as a LookupMissException built from the original exception.
            throw new LookupMissException(e);
        }
    }

    /// <summary>
    /// Per-channel path: same buffer handling and exception wrapping as the luminance path. It
    /// copies byte 0 into byte 3, runs the fill filter selected by filter with level fixed at 0,
    /// and always converts with binary set. The grey value is therefore byte 3 of each work word.
    /// It passes 2 to the edge-filter pre-test and checks no level, having none.
    /// </summary>
    unsafe private static void ProcessByChannel
    (
        int width,
        int height,
        uint* pixels,
        uint* workBuffer,
        int filter,
        bool invert,
        bool writeBack,
        bool runEdgeFilter
    )
    {
        uint b = 0;
        byte* pB = null;
        int w2 = 0;
        uint* pS = null;
        PooledBlock take_l = null;
        uint* pWp = null;

        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if ((uint*)null == pixels)
        {
            throw new InvalidArgumentException();
        }
        if (filter < 0 || filter > 24)
        {
            throw new InvalidArgumentException();
        }
        try
        {
            w2 = width * height;
            if (null == workBuffer)
            { // Allocate my own memory here.
                // Same 4096-byte rounding as the luminance path: 3000 pixels need 12000 bytes, and
                // 12000 >> 12 << 12 is 8192, so 12288 is requested.
                take_l = BlockAllocator.AllocateStandardBytes(((((w2 << 2) >> 12) << 12) == (w2 << 2)) ? (w2 << 2) : ((((w2 << 2) >> 12) << 12) + 4096), false);
                if (null == take_l)
                {
                    throw new AbortException();
                }
                pWp = (uint*)take_l.baseAddress;
            }
            else
            { // Use user's memory - can be the same memory space.
                pWp = workBuffer;
            }

            if (runEdgeFilter)
            { // Pre image test
                EdgeFilter.ExecuteEdgeFilter(2, width, height, pixels, pWp, true);
            }

            // Blue channel into the alpha channel.
            pB = (byte*)&b;
            pS = pixels;
            for (int i = 0; i < w2; i++)
            {
                // Byte 3 becomes a copy of byte 0, and bytes 0 to 2 are written back unchanged.
                b = *pS;
                *(pB + 3) = *pB;
                *pS = b;
                pS++;
            }

            // Level is fixed at 0 here, which RunFillFilter still checks against 0..4.
            RunFillFilter(width, height, pixels, pWp, 0, filter);

            // Grey levels to opaque 32 bit colour.
            if (writeBack || null != take_l)
            {
                // binary is always true on this path, so ToGreyscale ignores bytes 0 to 2 of the
                // work words.
                ToGreyscale(width, height, pixels, pWp, true, invert, true);
            }
            else
            {
                ToGreyscale(width, height, pixels, pWp, true, invert, false);
            }

            // Memory
            if (null != take_l)
            {
                take_l.Dispose();
                take_l = null;
            }
        }
        catch (Exception e)
        {
            if (null != take_l)
            {
                take_l.Dispose();
                take_l = null;
            }
            throw new LookupMissException(e);
        }
    }

    /// <summary>
    /// Checks every argument again, including a non-null workBuffer. It then hands the buffers, the
    /// level and the binary reference to one of 25 external routines picked by filter 0..24. Any of
    /// them may set binary, and this method only passes the reference through. The default case is
    /// unreachable after the range check.
    /// </summary>
    unsafe private static void RunLevelFilter
    (
        int width,
        int height,
        uint* pixels,
        uint* workBuffer,
        int level,
        int filter,
        ref bool binary
    )
    {
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if ((uint*)null == pixels)
        {
            throw new InvalidArgumentException();
        }
        if ((uint*)null == workBuffer)
        {
            throw new InvalidArgumentException();
        }
        if (filter < 0 || filter > 24)
        {
            throw new InvalidArgumentException();
        }
        if (level < 0 || level > 4)
        {
            throw new InvalidArgumentException();
        }

        switch (filter)
        {
            case 0:
                SobelEdgeFilter.DispatchOperationSet4(width, height, pixels, workBuffer, level, ref binary);
                break; // Greyscale IO.
            case 1:
                SobelEdgeFilter.DispatchOperationSet2(width, height, pixels, workBuffer, level, ref binary);
                break; // Median Filter + Greyscale IO.
            case 2:
                SobelEdgeFilter.DispatchOperationSet1(width, height, pixels, workBuffer, level, ref binary);
                break; // Mean Filter + Greyscale IO.
            case 3:
                SobelEdgeFilter.DispatchOperationSet3(width, height, pixels, workBuffer, level, ref binary);
                break; // Mode Filter + Greyscale IO.
            case 4:
                SobelFilter.EncodeByMode(width, height, pixels, workBuffer, level, ref binary);
                break; // ManyMSEs Filter (3x3 Window)
            case 5:
                SobelFilter.DecodeByMode(width, height, pixels, workBuffer, level, ref binary);
                break; // ManyMSEs Filter (5x5 Window)
            case 6:
                SobelFilter.TransformByMode(width, height, pixels, workBuffer, level, ref binary);
                break; // ManyMSEs Filter (7x7 Window)
            case 7:
                SobelFilter.FilterByMode(width, height, pixels, workBuffer, level, ref binary);
                break; // ManyMSEs Filter (9x9 Window)
            case 8:
                SobelEdgeFilter.DispatchOperationSet5(width, height, pixels, workBuffer, level, ref binary);
                break; // Greyscale IO (Fast).
            case 9:
                SobelFilter.ReduceByMode(width, height, pixels, workBuffer, level, ref binary);
                break; // ManyMSEs Filter (11x11 Window)
            case 10:
                SobelFilter.ScaleByMode(width, height, pixels, workBuffer, level, ref binary);
                break; // ManyMSEs Filter (13x13 Window)
            case 11:
                SobelFilter.MeasureByMode(width, height, pixels, workBuffer, level, ref binary);
                break; // ManyMSEs Filter (15x15 Window)
            case 12:
                SobelFilter.SampleByMode(width, height, pixels, workBuffer, level, ref binary);
                break; // ManyMSEs Filter (17x17 Window)
            case 13:
                SobelEdgeFilter.DispatchOperationSet6(width, height, pixels, workBuffer, level, ref binary);
                break; // Greyscale IO (by Channel)
            case 14:
                SobelEdgeFilter.DispatchOperationSet7(width, height, pixels, workBuffer, level, ref binary);
                break; // Greyscale IO (Invert)
            case 15:
                SobelEdgeFilter.DispatchOperationSet8(width, height, pixels, workBuffer, level, ref binary);
                break; // Greyscale IO (by Channel, Invert)
            case 16:
                SobelEdgeFilter.DispatchOperationSet9(width, height, pixels, workBuffer, level, ref binary);
                break; // Greyscale IO (Fast, by Channel)
            case 17:
                EdgeFilter2.ProcessBlocksSetA(width, height, pixels, workBuffer, level, ref binary);
                break; // Clean Noise Filter (3x3)
            case 18:
                EdgeFilter2.ProcessBlocksSetB(width, height, pixels, workBuffer, level, ref binary);
                break; // Clean Noise Filter (5x5)
            case 19:
                EdgeFilter2.ProcessBlocksSetC(width, height, pixels, workBuffer, level, ref binary);
                break; // Clean Noise Filter (7x7)
            case 20:
                EdgeFilter2.ProcessBlocksSetD(width, height, pixels, workBuffer, level, ref binary);
                break; // Clean Noise Filter (9x9)
            case 21:
                EdgeFilter2.ProcessBlocksSetE(width, height, pixels, workBuffer, level, ref binary);
                break; // Clean Noise Filter (11x11)
            case 22:
                EdgeFilter2.ProcessBlocksSetF(width, height, pixels, workBuffer, level, ref binary);
                break; // Clean Noise Filter (13x13)
            case 23:
                EdgeFilter2.ProcessBlocksSetG(width, height, pixels, workBuffer, level, ref binary);
                break; // Clean Noise Filter (15x15)
            case 24:
                EdgeFilter2.ProcessBlocksSetH(width, height, pixels, workBuffer, level, ref binary);
                break; // Clean Noise Filter (17x17)
            default:
                throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Counterpart of RunLevelFilter for the per-channel path: same checks, then one of 25 routines
    /// picked by filter 0..24. Each receives level but no binary flag, so the caller fixes the
    /// greyscale mode itself. The default case cannot be reached once filter is in range.
    /// </summary>
    unsafe private static void RunFillFilter
    (
        int width,
        int height,
        uint* pixels,
        uint* workBuffer,
        int level,
        int filter
    )
    {
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if ((uint*)null == pixels)
        {
            throw new InvalidArgumentException();
        }
        if ((uint*)null == workBuffer)
        {
            throw new InvalidArgumentException();
        }
        if (filter < 0 || filter > 24)
        {
            throw new InvalidArgumentException();
        }
        if (level < 0 || level > 4)
        {
            throw new InvalidArgumentException();
        }

        switch (filter)
        {
            case 0:
                SobelEdgeFilter2.ApplyFourthPassBlock(width, height, pixels, workBuffer, level);
                break; // Fill.
            case 1:
                SobelEdgeFilter2.ApplySecondPassBlock(width, height, pixels, workBuffer, level);
                break; // Mean.
            case 2:
                SobelEdgeFilter2.ApplyFirstPassBlock(width, height, pixels, workBuffer, level);
                break; // Median
            case 3:
                SobelEdgeFilter2.ApplyThirdPassBlock(width, height, pixels, workBuffer, level);
                break; // Mode
            case 4:
                SobelEdgeFilter3.DispatchRowTransform(width, height, pixels, workBuffer, level);
                break; // ManyMSEs 4 direction filter (3x3).
            case 5:
                SobelEdgeFilter3.DispatchColumnTransform(width, height, pixels, workBuffer, level);
                break; // ManyMSEs 4 direction filter (5x5).
            case 6:
                SobelEdgeFilter3.DispatchBlockTransform(width, height, pixels, workBuffer, level);
                break; // ManyMSEs 4 direction filter (7x7).
            case 7:
                SobelEdgeFilter3.DispatchTileTransform(width, height, pixels, workBuffer, level);
                break; // ManyMSEs 4 direction filter (9x9).
            case 8:
                SobelEdgeFilter2.ApplyFifthPassBlock(width, height, pixels, workBuffer, level);
                break; // Fast Mean.
            case 9:
                SobelEdgeFilter3.DispatchStripeTransform(width, height, pixels, workBuffer, level);
                break; // ManyMSEs 4 direction filter (11x11).
            case 10:
                SobelEdgeFilter3.DispatchPlaneTransform(width, height, pixels, workBuffer, level);
                break; // ManyMSEs 4 direction filter (13x13).
            case 11:
                SobelEdgeFilter3.DispatchWindowTransform(width, height, pixels, workBuffer, level);
                break; // ManyMSEs 4 direction filter (15x15).
            case 12:
                SobelEdgeFilter3.DispatchFrameTransform(width, height, pixels, workBuffer, level);
                break; // ManyMSEs 4 direction filter (17x17).
            case 13:
                SobelEdgeFilter2.ApplySixthPassBlock(width, height, pixels, workBuffer, level);
                break; // Fast Fill.
            case 14:
                SobelEdgeFilter2.ApplySeventhPassBlock(width, height, pixels, workBuffer, level);
                break; // Fast Median
            case 15:
                SobelEdgeFilter2.ApplyEighthPassBlock(width, height, pixels, workBuffer, level);
                break; // Fast Mode
            case 16:
                SobelEdgeFilter2.ApplyNinthPassBlock(width, height, pixels, workBuffer, level);
                break; // Fast Overall Median
            case 17:
                EdgeDetector.RunTransformStage(width, height, pixels, workBuffer, level);
                break; // Satisfied Neigbour 45 degree filter (3x3).
            case 18:
                EdgeDetector.RunInverseTransformStage(width, height, pixels, workBuffer, level);
                break; // Satisfied Neigbour 45 degree filter (5x5).
            case 19:
                EdgeDetector.RunQuantizeStage(width, height, pixels, workBuffer, level);
                break; // Satisfied Neigbour 45 degree filter (7x7).
            case 20:
                EdgeDetector.RunDequantizeStage(width, height, pixels, workBuffer, level);
                break; // Satisfied Neigbour 45 degree filter (9x9).
            case 21:
                EdgeDetector.RunShiftStage(width, height, pixels, workBuffer, level);
                break; // Satisfied Neigbour 45 degree filter (11x11).
            case 22:
                EdgeDetector.RunScaleStage(width, height, pixels, workBuffer, level);
                break; // Satisfied Neigbour 45 degree filter (13x13).
            case 23:
                EdgeDetector.RunPackStage(width, height, pixels, workBuffer, level);
                break; // Satisfied Neigbour 45 degree filter (15x15).
            case 24:
                EdgeDetector.RunUnpackStage(width, height, pixels, workBuffer, level);
                break; // Satisfied Neigbour 45 degree filter (17x17).
            default:
                throw new InvalidStateException();
        }
    }
}
