/*
 * ProgramFault without data, also used for rejected cursors and bad frame indexes; ValidateNull is
 * empty and DEBUG-only.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class NullArgumentFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal NullArgumentFault() : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void ValidateNull(string name) {
    }
}
