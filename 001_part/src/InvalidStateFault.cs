/*
 * ProgramFault thrown for broken state rules, such as unmatched Deselect calls; its empty check is
 * DEBUG-only.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class InvalidStateFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal InvalidStateFault() : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void ValidateState() {
    }
}
