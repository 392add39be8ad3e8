/*
 * ProgramFault taking a name that is not stored; the matching ValidateNamed hook is empty and
 * DEBUG-only.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class NamedFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal NamedFault(string name) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void ValidateNamed(string name) {
    }
}
