/*
 * ProgramFault whose constructor takes a key string and discards it; ValidateKey is empty and
 * DEBUG-only.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class KeyFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal KeyFault(string key) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void ValidateKey(string key) {
    }
}
