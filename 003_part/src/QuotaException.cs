/*
 * A SilentException that ignores the name given to its constructor; TraceName calls survive only
 * in DEBUG builds.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class QuotaException : SilentException {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal QuotaException(string name) {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceName(string name) { }

}
