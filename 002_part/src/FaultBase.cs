/*
 * Defines a family of exception types that all print as an empty string, plus a stack trace type
 * that captures its frames once and serves them from a private array. Each fault type passes
 * nothing to the base constructor and has a DEBUG-only static helper with an empty body. The stack
 * trace type throws IndexFault when a caller asks for a frame outside the captured range.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Drawing.Drawing2D;

// 例外基底クラス
internal abstract class FaultBase : Exception
{
    /// <summary>
    /// NoInlining keeps this constructor as a separate frame on the call stack rather than folding
    /// it into its caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal FaultBase() : base()
    { }

    // デバッグ用
    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    protected static void DebugLog(string message)
    {
    }
    // デバッグ用
    public sealed override string ToString()
    {
        // The override is sealed, so no fault type can change it, and printing or logging any
        // fault yields empty text regardless of its message or stack.
        return (string.Empty);
    }
}
/// <summary>
/// Used as a general-purpose fault with no details attached.
/// </summary>
internal sealed class UnspecifiedFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal UnspecifiedFault() : base()
    { }

    /// <summary>
    /// Conditional("DEBUG") makes the compiler drop every call to this method unless DEBUG is
    /// defined where the call is written, and the body is empty either way.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugMark()
    {
    }
}
internal sealed class TimeoutFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal TimeoutFault() : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugTick()
    {
    }
}
internal sealed class NamedArgumentFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal NamedArgumentFault(string name) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugLogName(string name)
    {
    }
}
internal sealed class ValidationFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ValidationFault() : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugLogCode(string code)
    {
    }
}
/// <summary>
/// The three constructors accept one, two or three values, and each calls the same parameterless
/// base constructor.
/// </summary>
internal sealed class FormatFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal FormatFault(object value) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal FormatFault(object value, object _) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal FormatFault(object value, object _, object __) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugDump(object value)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugDumpPair(object value, object _)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugDumpTriple(object value, object _, object __)
    {
    }
}
internal sealed class NotFoundFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal NotFoundFault(string key) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugLogKey(string key)
    {
    }
}
internal sealed class DuplicateFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal DuplicateFault(string tag) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugLogTag(string tag)
    {
    }
}
internal sealed class AccessFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal AccessFault(string label) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugLogLabel(string label)
    {
    }
}
/// <summary>
/// TrimmedStackTrace.GetFrame throws this when an index lies outside the captured frames.
/// </summary>
internal sealed class IndexFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal IndexFault() : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugLogPath(string path)
    {
    }
}
internal sealed class ClosedFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ClosedFault() : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugReset()
    {
    }
}
internal sealed class EmptyFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal EmptyFault() : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugFlush()
    {
    }
}
/// <summary>
/// Mirrors FormatFault's one-, two- and three-value constructor shapes.
/// </summary>
internal sealed class StateFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal StateFault(object value) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal StateFault(object value, object _) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal StateFault(object value, object _, object __) : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugEmit(object value)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugEmitPair(object value, object _)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugEmitTriple(object value, object _, object __)
    {
    }
}
internal sealed class LimitFault : FaultBase
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal LimitFault() : base()
    { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void DebugPulse()
    {
    }
}
/// <summary>
/// Replaces the usual lazily read frames with an array captured once in the constructor, and every
/// public read goes through that array.
/// </summary>
internal sealed class TrimmedStackTrace : StackTrace
{
    /// <summary>
    /// This is never null once the constructor returns, because every path assigns an array, which
    /// is empty if nothing could be captured.
    /// </summary>
    private StackFrame[] frames;

    /// <summary>
    /// NoInlining keeps this constructor as its own frame, so the frames skipped below are counted
    /// from a stable point.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal TrimmedStackTrace(uint skipFrames) : base()
    {
        StackTrace trace = null;
        try
        {
            // The uint is cast to int. A value above int.MaxValue, such as 4294967295, becomes -1,
            // which StackTrace rejects with an exception that sends control to the fallback.
            // Passing true requests file and line information.
            trace = new StackTrace((int)skipFrames, true);
            frames = trace.GetFrames();
            // GetFrames can return null when no frames were captured, so an empty array stands in
            // to keep FrameCount and GetFrame working.
            if (null == frames)
            {
                frames = new StackFrame[0];
            }
            trace = null;
        }
        catch (Exception ex)
        {
            try
            {
                // As a fallback, the trace is built from the caught exception instead, skipping
                // its first two frames.
                trace = new StackTrace(ex, 2, true);
                frames = trace.GetFrames();
                if (null == frames)
                {
                    frames = new StackFrame[0];
                }
                trace = null;
                return;
            }
            catch (Exception )
            {
                // If the fallback also fails, the trace simply has zero frames.
                frames = new StackFrame[0];
                trace = null;
                return;
            }
        }
    }

    public sealed override int FrameCount
    {
        get
        {
            return (frames.Length);
        }
    }

    public sealed override StackFrame GetFrame(int index)
    {
        // Both negative and too-large indexes are rejected. With 3 frames, -1 and 3 both throw
        // IndexFault instead of the array's own exception.
        if (0 > index || index >= frames.Length)
        {
            throw (new IndexFault());
        }
        return (frames[index]);
    }

    public sealed override StackFrame[] GetFrames()
    {
        StackFrame[] copy = null;
        // A fresh array is returned so callers cannot replace entries in the private one, although
        // the StackFrame objects themselves are shared.
        copy = new StackFrame[frames.Length];
        for (int i = 0; i < frames.Length; i++)
        {
            copy[i] = frames[i];
        }
        return (copy);
    }
    
    public sealed override string ToString()
    {
        // Like the faults, this prints as empty text whatever frames were captured.
        return (string.Empty);
    }
}
