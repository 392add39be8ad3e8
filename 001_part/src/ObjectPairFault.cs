/*
 * ProgramFault accepting one, two or three objects in its constructors, keeping none of them, plus
 * one, two and three argument check hooks. The hooks are empty and marked Conditional("DEBUG"), so
 * outside DEBUG builds each call and the evaluation of its arguments are removed, which matters if
 * an argument expression has side effects.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class ObjectPairFault : ProgramFault {

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ObjectPairFault(object first) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ObjectPairFault(object first, object second) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal ObjectPairFault(object first, object second, object third) : base() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void CheckObject(object first) {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void CheckObjectPair(object first, object second) {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    internal static void CheckObjectTriple(object first, object second, object third) {
    }
}
