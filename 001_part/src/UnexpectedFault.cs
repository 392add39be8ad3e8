/*
 * Data-free ProgramFault whose ValidateUnexpected hook is empty and called only in builds defining
 * DEBUG.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class UnexpectedFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal UnexpectedFault() : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void ValidateUnexpected() {
    }
}
