/*
 * ProgramFault with no fields, paired with an empty LogResource hook whose calls are kept only
 * under DEBUG.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class ResourceFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ResourceFault() : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void LogResource(string message) {
    }
}
