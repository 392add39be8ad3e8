/*
 * Abstract base for the exceptions here: ToString yields an empty string, and calls to the
 * DEBUG-only trace hook are dropped from every other build.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal abstract class SilentException : Exception {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal SilentException() {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  protected static void TraceDebugMessage(string message) { }

  public sealed override string ToString() {
    return string.Empty;
  }
}
