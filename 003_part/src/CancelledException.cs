/*
 * A SilentException with no state; TraceSource takes a string, but its calls are compiled only
 * when DEBUG is defined.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class CancelledException : SilentException {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal CancelledException() {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceSource(string source) { }

}
