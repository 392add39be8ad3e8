/*
 * A SilentException whose constructor ignores its target string; TraceTarget takes the same string
 * and is kept only in DEBUG builds.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class DuplicateException : SilentException {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal DuplicateException(string target) {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceTarget(string target) { }

}
