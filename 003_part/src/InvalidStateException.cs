/*
 * A SilentException with no state, thrown for unbalanced counters, repeat registration and refused
 * SetParent calls; TraceState is DEBUG-only.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class InvalidStateException : SilentException {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal InvalidStateException() {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceState() { }

}
