/*
 * A SilentException whose constructors accept one, two or three objects and store none of them.
 * The TraceValue overloads mirror those signatures and, being Conditional on DEBUG, leave no calls
 * behind in other builds.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class LookupMissException : SilentException {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal LookupMissException(object first) {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal LookupMissException(object first, object second) {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal LookupMissException(object first, object second, object third) {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceValue(object first) { }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceValue(object first, object second) { }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceValue(object first, object second, object third) { }

}
