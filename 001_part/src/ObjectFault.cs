/*
 * ProgramFault with constructors for one, two or three objects, none of which are kept, and three
 * matching trace hooks. Because the hooks carry Conditional("DEBUG"), calls to them are dropped
 * unless DEBUG is defined, and their arguments are then not evaluated either, so side effects in
 * those arguments disappear from other builds.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class ObjectFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ObjectFault(object first) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ObjectFault(object first, object second) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ObjectFault(object first, object second, object third) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void TraceObject(object first) {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void TraceObjectPair(object first, object second) {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void TraceObjectTriple(object first, object second, object third) {
    }
}
