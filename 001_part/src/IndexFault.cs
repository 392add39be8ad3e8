/*
 * ProgramFault whose constructor accepts an index string without keeping it; the empty check runs
 * only under DEBUG.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class IndexFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal IndexFault(string index) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void ValidateIndex(string index) {
    }
}
