/// <summary>
/// Sealed internal class with no members, holding no state or behavior.
/// </summary>
internal sealed class EmptyMarker
{
}
