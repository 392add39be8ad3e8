/// <summary>
/// An empty internal sealed class that declares no fields, methods or state.
/// </summary>
internal sealed class FilterBuffer
{
}
