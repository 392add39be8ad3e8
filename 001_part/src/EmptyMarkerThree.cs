/*
 * Declares an empty sealed type with no members or behavior.
 */
using System.Runtime.CompilerServices;

internal sealed class EmptyMarkerThree
{
}
