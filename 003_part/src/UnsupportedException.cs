/*
 * A SilentException with no state; its TraceEvent hook is called only in builds that define DEBUG.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class UnsupportedException : SilentException {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal UnsupportedException() {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceEvent() { }

}
