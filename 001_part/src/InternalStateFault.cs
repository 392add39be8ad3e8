/*
 * Data-free ProgramFault paired with an empty ValidateInternal hook whose calls exist only when
 * DEBUG is defined.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class InternalStateFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal InternalStateFault() : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void ValidateInternal() {
    }
}
