/// <summary>
/// Turns a 32-bit-per-pixel image into an opaque grayscale result using one of 25 numbered modes.
/// RunTransform chooses a luminance path (kinds 0 and 1) or an alpha path (kind 2). Each path first
/// writes a per-pixel scalar into the fourth byte of every source pixel and can run a sharpen step.
/// It then hands source and a work buffer to a mode routine through RunMode or RunBlock.
/// ComposeOutput reads the work buffer's fourth byte, or the largest byte if the mode did not mark
/// it ready, optionally inverts it, and writes it to the three colour bytes with the fourth byte
/// set to 255. The work buffer is the caller's target, or a temporary native buffer when target is
/// null, in which case the result goes back into source before the buffer is released.
/// </summary>
internal sealed class PixelFilter {
    /// <summary>
    /// Kinds 0 and 1 take the same luminance path and kind 2 takes the alpha path. Strength is only
    /// forwarded for kinds 0 and 1; for kind 2 it is ignored, and RunBlock always receives 0. An
    /// out-of-range kind throws IndexFault before any pixel is touched.
    /// </summary>
    internal static unsafe void RunTransform(int kind, int width, int height, uint* source, uint* target, int strength, int mode, bool invert, bool writeToSource, bool sharpen) {
        if (kind < 0 || kind > 2) {
            throw new IndexFault();
        }
        switch (kind) {
        case 0:
            ApplyLuminanceFilter(width, height, source, target, strength, mode, invert, writeToSource, sharpen);
            return;
        case 1:
            ApplyLuminanceFilter(width, height, source, target, strength, mode, invert, writeToSource, sharpen);
            return;
        case 2:
            ApplyAlphaFilter(width, height, source, target, mode, invert, writeToSource, sharpen);
            return;
        default:
            throw new LimitFault();
        }
    }
    /// <summary>
    /// Final pass shared by both filters; both buffers must hold width*height pixels. channels
    /// aliases the four bytes of the local pixel copy, so writing channels[k] changes one byte of
    /// that copy before it is stored back.
    /// </summary>
    private static unsafe void ComposeOutput(int width, int height, uint* source, uint* target, bool alphaReady, bool invert, bool writeToSource) {
        uint pixel = 0u;
        byte* channels = null;
        uint* reader = null;
        uint* writer = null;
        int pixelCount = 0;
        byte value = 0;
        // Unlike the filters, this method requires target to be non-null; both filters always pass
        // their work pointer here.
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (target == null) {
            throw new IndexFault();
        }
        pixelCount = width * height;
        channels = (byte*)(&pixel);
        // When the result goes to target, source keeps its colours but its fourth byte, which the
        // filters overwrote, is reset to 255. When writing into source this loop is skipped,
        // because the second loop overwrites every source pixel anyway.
        if (!writeToSource) {
            writer = source;
            for (int index = 0; index < pixelCount; index++) {
                pixel = *writer;
                channels[3] = 255;
                *writer = pixel;
                writer++;
            }
        }
        reader = target;
        // The work buffer is only read. Writes go to source when writeToSource is set, otherwise
        // back into the work buffer itself.
        writer = writeToSource ? source : target;
        for (int index = 0; index < pixelCount; index++) {
            pixel = *reader;
            // If the mode did not set alphaReady, the fourth byte becomes the largest of all four
            // bytes of the work pixel. Example: bytes (10, 200, 50, 30) give 200.
            if (!alphaReady) {
                if (channels[2] >= channels[3]) {
                    channels[3] = channels[2];
                }
                if (channels[1] >= channels[3]) {
                    channels[3] = channels[1];
                }
                if (channels[0] >= channels[3]) {
                    channels[3] = channels[0];
                }
            }
            // Continuing the example, invert yields 255 - 200 = 55 and the stored pixel is (55,
            // 55, 55, 255). Without invert it is (200, 200, 200, 255).
            value = invert ? (byte)(255 - channels[3]) : channels[3];
            channels[0] = value;
            channels[1] = value;
            channels[2] = value;
            channels[3] = 255;
            *writer = pixel;
            reader++;
            writer++;
        }
    }
    /// <summary>
    /// mode must be 0..24 and strength 0..4. target may be null, in which case a temporary buffer
    /// is used and the result ends up in source. Validation faults thrown before the try block
    /// propagate unwrapped, while any exception inside it is rethrown as FormatFault wrapping the
    /// original.
    /// </summary>
    private static unsafe void ApplyLuminanceFilter(int width, int height, uint* source, uint* target, int strength, int mode, bool invert, bool writeToSource, bool sharpen) {
        uint pixel = 0u;
        int luminance = 0;
        byte* channels = null;
        int pixelCount = 0;
        int byteCount = 0;
        bool alphaReady = false;
        uint* cursor = null;
        NativeBuffer buffer = null;
        uint* work = null;
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (mode < 0 || mode > 24) {
            throw new IndexFault();
        }
        if (strength < 0 || strength > 4) {
            throw new IndexFault();
        }
        try {
            pixelCount = width * height;
            if (target == null) {
                // Four bytes per pixel, rounded up to a multiple of 4096. For 10x10 pixels the
                // count is 400 bytes; 400 >> 12 << 12 is 0, which differs from 400, so 4096 is
                // requested. 2048x2 pixels need exactly 16384, which is already a multiple and is
                // kept.
                byteCount = pixelCount << 2;
                buffer = BufferAllocator.dhx(byteCount >> 12 << 12 == byteCount ? byteCount : (byteCount >> 12 << 12) + 4096, false);
                if (buffer == null) {
                    throw new EmptyFault();
                }
                work = (uint*)buffer.dhc;
            } else {
                work = target;
            }
            // Runs before luminance is written into the fourth byte, so at call time it sees the
            // source pixels as the caller passed them.
            if (sharpen) {
                EdgeFilter.Sharpen(0, width, height, source, work, true);
            }
            channels = (byte*)(&pixel);
            cursor = source;
            for (int index = 0; index < pixelCount; index++) {
                pixel = *cursor;
                // Sums three table lookups, one per colour byte, adds 0.5 and truncates, which
                // rounds a non-negative sum to nearest: 127.6 becomes 128.1 and then 128. Results
                // of 255 or more are clamped to 255 so the value fits a byte.
                luminance = (int)(0.5 + LookupTables.wn[channels[0]] + LookupTables.c[channels[1]] + LookupTables.d[channels[2]]);
                // The luminance overwrites the source pixel's fourth byte in place before RunMode
                // receives source. ComposeOutput later either resets that byte to 255 or
                // overwrites the whole pixel.
                channels[3] = (byte)(luminance >= 255 ? 255 : luminance);
                *cursor = pixel;
                cursor++;
            }
            // The mode routine may set alphaReady to tell ComposeOutput that each work pixel's
            // fourth byte already holds the result. If it stays false, ComposeOutput takes the
            // largest byte instead.
            RunMode(width, height, source, work, strength, mode, ref alphaReady);
            // A temporary buffer is freed just below, so its result must be copied back into
            // source. That is why writeToSource is forced true whenever a buffer was allocated.
            ComposeOutput(width, height, source, work, alphaReady, invert, writeToSource || buffer != null);
            if (buffer != null) {
                buffer.Dispose();
                buffer = null;
            }
        } catch (System.Exception ex) {
            if (buffer != null) {
                buffer.Dispose();
                buffer = null;
            }
            throw new FormatFault((object)ex);
        }
    }
    /// <summary>
    /// Same buffer handling and error wrapping as ApplyLuminanceFilter, but it takes no strength
    /// argument. The scalar here is byte 0 of each source pixel, copied into the fourth byte, and
    /// RunBlock is always called with strength 0.
    /// </summary>
    private static unsafe void ApplyAlphaFilter(int width, int height, uint* source, uint* target, int mode, bool invert, bool writeToSource, bool sharpen) {
        uint pixel = 0u;
        byte* channels = null;
        int pixelCount = 0;
        int byteCount = 0;
        uint* cursor = null;
        NativeBuffer buffer = null;
        uint* work = null;
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (mode < 0 || mode > 24) {
            throw new IndexFault();
        }
        try {
            pixelCount = width * height;
            if (target == null) {
                byteCount = pixelCount << 2;
                buffer = BufferAllocator.dhx(byteCount >> 12 << 12 == byteCount ? byteCount : (byteCount >> 12 << 12) + 4096, false);
                if (buffer == null) {
                    throw new EmptyFault();
                }
                work = (uint*)buffer.dhc;
            } else {
                work = target;
            }
            if (sharpen) {
                // Called with selector 2, where the luminance path passes 0.
                EdgeFilter.Sharpen(2, width, height, source, work, true);
            }
            channels = (byte*)(&pixel);
            cursor = source;
            for (int index = 0; index < pixelCount; index++) {
                pixel = *cursor;
                channels[3] = channels[0];
                *cursor = pixel;
                cursor++;
            }
            RunBlock(width, height, source, work, 0, mode);
            // alphaReady is passed as true, so ComposeOutput uses the work pixel's fourth byte
            // directly and skips the largest-byte step.
            ComposeOutput(width, height, source, work, true, invert, writeToSource || buffer != null);
            if (buffer != null) {
                buffer.Dispose();
                buffer = null;
            }
        } catch (System.Exception ex) {
            if (buffer != null) {
                buffer.Dispose();
                buffer = null;
            }
            throw new FormatFault((object)ex);
        }
    }
    /// <summary>
    /// Repeats its callers' checks and adds a non-null target check, then forwards by mode number
    /// to one of 25 routines. Each routine receives alphaReady by reference, which is how
    /// ComposeOutput learns whether the routine filled target's fourth byte.
    /// </summary>
    private static unsafe void RunMode(int width, int height, uint* source, uint* target, int strength, int mode, ref bool alphaReady) {
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (target == null) {
            throw new IndexFault();
        }
        if (mode < 0 || mode > 24) {
            throw new IndexFault();
        }
        if (strength < 0 || strength > 4) {
            throw new IndexFault();
        }
        // Mode numbers are not grouped by class. Modes 0-3, 8 and 13-16 go to Dispatcher, 4-7 and
        // 9-12 go to OperationDispatcher2, and 17-24 go to OperationDispatcher.
        switch (mode) {
        case 0:
            Dispatcher.RunModeSetD(width, height, source, target, strength, ref alphaReady);
            return;
        case 1:
            Dispatcher.RunModeSetB(width, height, source, target, strength, ref alphaReady);
            return;
        case 2:
            Dispatcher.RunModeSetA(width, height, source, target, strength, ref alphaReady);
            return;
        case 3:
            Dispatcher.RunModeSetC(width, height, source, target, strength, ref alphaReady);
            return;
        case 4:
            OperationDispatcher2.RunStageOne(width, height, source, target, strength, ref alphaReady);
            return;
        case 5:
            OperationDispatcher2.RunStageTwo(width, height, source, target, strength, ref alphaReady);
            return;
        case 6:
            OperationDispatcher2.RunStageThree(width, height, source, target, strength, ref alphaReady);
            return;
        case 7:
            OperationDispatcher2.RunStageFour(width, height, source, target, strength, ref alphaReady);
            return;
        case 8:
            Dispatcher.RunModeSetE(width, height, source, target, strength, ref alphaReady);
            return;
        case 9:
            OperationDispatcher2.RunStageFive(width, height, source, target, strength, ref alphaReady);
            return;
        case 10:
            OperationDispatcher2.RunStageSix(width, height, source, target, strength, ref alphaReady);
            return;
        case 11:
            OperationDispatcher2.RunStageSeven(width, height, source, target, strength, ref alphaReady);
            return;
        case 12:
            OperationDispatcher2.RunStageEight(width, height, source, target, strength, ref alphaReady);
            return;
        case 13:
            Dispatcher.RunModeSetF(width, height, source, target, strength, ref alphaReady);
            return;
        case 14:
            Dispatcher.RunModeSetG(width, height, source, target, strength, ref alphaReady);
            return;
        case 15:
            Dispatcher.RunModeSetH(width, height, source, target, strength, ref alphaReady);
            return;
        case 16:
            Dispatcher.RunModeSetI(width, height, source, target, strength, ref alphaReady);
            return;
        case 17:
            OperationDispatcher.DispatchOperationOne(width, height, source, target, strength, ref alphaReady);
            return;
        case 18:
            OperationDispatcher.DispatchOperationTwo(width, height, source, target, strength, ref alphaReady);
            return;
        case 19:
            OperationDispatcher.DispatchOperationThree(width, height, source, target, strength, ref alphaReady);
            return;
        case 20:
            OperationDispatcher.DispatchOperationFour(width, height, source, target, strength, ref alphaReady);
            return;
        case 21:
            OperationDispatcher.DispatchOperationFive(width, height, source, target, strength, ref alphaReady);
            return;
        case 22:
            OperationDispatcher.DispatchOperationSix(width, height, source, target, strength, ref alphaReady);
            return;
        case 23:
            OperationDispatcher.DispatchOperationSeven(width, height, source, target, strength, ref alphaReady);
            return;
        case 24:
            OperationDispatcher.DispatchOperationEight(width, height, source, target, strength, ref alphaReady);
            return;
        default:
            throw new LimitFault();
        }
    }
    /// <summary>
    /// Counterpart of RunMode for the alpha path, with the same validation and mode range. Its
    /// routines take no alphaReady flag, and ApplyAlphaFilter always tells ComposeOutput the fourth
    /// byte is ready afterwards.
    /// </summary>
    private static unsafe void RunBlock(int width, int height, uint* source, uint* target, int strength, int mode) {
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (target == null) {
            throw new IndexFault();
        }
        if (mode < 0 || mode > 24) {
            throw new IndexFault();
        }
        if (strength < 0 || strength > 4) {
            throw new IndexFault();
        }
        // Modes 0-3, 8 and 13-16 go to BlockDispatcher, 4-7 and 9-12 go to BlockDispatcher2, and
        // 17-24 go to TransformDispatcher.
        switch (mode) {
        case 0:
            BlockDispatcher.DiffBlock(width, height, source, target, strength);
            return;
        case 1:
            BlockDispatcher.TransformHorizontal(width, height, source, target, strength);
            return;
        case 2:
            BlockDispatcher.TransformVertical(width, height, source, target, strength);
            return;
        case 3:
            BlockDispatcher.ScaleBlock(width, height, source, target, strength);
            return;
        case 4:
            BlockDispatcher2.DispatchFirst(width, height, source, target, strength);
            return;
        case 5:
            BlockDispatcher2.DispatchSecond(width, height, source, target, strength);
            return;
        case 6:
            BlockDispatcher2.DispatchThird(width, height, source, target, strength);
            return;
        case 7:
            BlockDispatcher2.DispatchFourth(width, height, source, target, strength);
            return;
        case 8:
            BlockDispatcher.PackBlock(width, height, source, target, strength);
            return;
        case 9:
            BlockDispatcher2.DispatchFifth(width, height, source, target, strength);
            return;
        case 10:
            BlockDispatcher2.DispatchSixth(width, height, source, target, strength);
            return;
        case 11:
            BlockDispatcher2.DispatchSeventh(width, height, source, target, strength);
            return;
        case 12:
            BlockDispatcher2.DispatchEighth(width, height, source, target, strength);
            return;
        case 13:
            BlockDispatcher.UnpackBlock(width, height, source, target, strength);
            return;
        case 14:
            BlockDispatcher.FilterBlock(width, height, source, target, strength);
            return;
        case 15:
            BlockDispatcher.ReduceBlock(width, height, source, target, strength);
            return;
        case 16:
            BlockDispatcher.ComputeBlock(width, height, source, target, strength);
            return;
        case 17:
            TransformDispatcher.DispatchFirstPass(width, height, source, target, strength);
            return;
        case 18:
            TransformDispatcher.DispatchSecondPass(width, height, source, target, strength);
            return;
        case 19:
            TransformDispatcher.DispatchThirdPass(width, height, source, target, strength);
            return;
        case 20:
            TransformDispatcher.DispatchFourthPass(width, height, source, target, strength);
            return;
        case 21:
            TransformDispatcher.DispatchFifthPass(width, height, source, target, strength);
            return;
        case 22:
            TransformDispatcher.DispatchSixthPass(width, height, source, target, strength);
            return;
        case 23:
            TransformDispatcher.DispatchSeventhPass(width, height, source, target, strength);
            return;
        case 24:
            TransformDispatcher.DispatchEighthPass(width, height, source, target, strength);
            return;
        default:
            throw new LimitFault();
        }
    }
}
