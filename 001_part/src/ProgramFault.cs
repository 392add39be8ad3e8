/*
 * Abstract Exception base of every fault type here; its sealed ToString returns an empty string
 * instead of exception details.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal abstract class ProgramFault : System.Exception {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ProgramFault() : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    protected static void LogDebug(string message) {
    }

    public sealed override string ToString() {
        return string.Empty;
    }
}
