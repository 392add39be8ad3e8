/*
 * A SilentException whose constructor drops its key string; TraceKey takes one too and is compiled
 * only under DEBUG.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class ParseException : SilentException {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal ParseException(string key) {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceKey(string key) { }

}
