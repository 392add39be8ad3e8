/*
 * Captures the call stack once, at construction, into a private frame array, and answers
 * FrameCount, GetFrame and CopyFrames from that array rather than from the base class. The
 * constructor falls back step by step, so the array is never null and construction does not fail.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class SafeStackTrace : StackTrace {

    private StackFrame[] frames;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal SafeStackTrace(uint skipFrames) : base() {
        this.frames = null;
        try {
            // The StackTrace built here supplies the frames;
            // any exception falls through to the fallback below.
            this.frames = new StackTrace((int)skipFrames, @fNeedFileInfo: true).GetFrames();
            // GetFrames can return null; an empty array keeps FrameCount and the other members
            // working.
            if (this.frames == null) {
                this.frames = new StackFrame[0];
            }
        } catch (Exception ex) {
            try {
                this.frames = new StackTrace(ex, 2, @fNeedFileInfo: true).GetFrames();
                if (this.frames == null) {
                    this.frames = new StackFrame[0];
                }
            } catch (Exception) {
                this.frames = new StackFrame[0];
            }
        }
    }

    public sealed override int FrameCount => this.frames.Length;

    public sealed override StackFrame GetFrame(int index) {
        // Any index outside 0 to FrameCount - 1, which covers every index on an empty trace,
        // throws NullArgumentFault.
        if (index < 0 || index >= this.frames.Length) {
            throw new NullArgumentFault();
        }
        return this.frames[index];
    }

    /// <summary>
    /// Returns a new array, so callers cannot change the stored list, though the StackFrame objects
    /// themselves are shared.
    /// </summary>
    public StackFrame[] CopyFrames() {
        StackFrame[] array = null;
        array = new StackFrame[this.frames.Length];
        for (int i = 0; i < this.frames.Length; i++) {
            array[i] = this.frames[i];
        }
        return array;
    }

    public sealed override string ToString() {
        return string.Empty;
    }
}
