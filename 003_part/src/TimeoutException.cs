/*
 * A SilentException that ignores its label argument; TraceLabel is Conditional on DEBUG, so its
 * calls disappear from other builds.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class TimeoutException : SilentException {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal TimeoutException(string label) {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceLabel(string label) { }

}
