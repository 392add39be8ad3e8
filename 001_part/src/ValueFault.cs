/*
 * ProgramFault whose constructor receives a value string and drops it; ValidateValue is empty and
 * DEBUG-only.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class ValueFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ValueFault(string value) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void ValidateValue(string value) {
    }
}
