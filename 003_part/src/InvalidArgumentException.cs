/*
 * A SilentException with no state, thrown by the code here for rejected arguments and indexes;
 * TraceArgument calls exist only under DEBUG.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class InvalidArgumentException : SilentException {
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal InvalidArgumentException() {
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  [Conditional("DEBUG")]
  internal static void TraceArgument(string argument) { }

}
