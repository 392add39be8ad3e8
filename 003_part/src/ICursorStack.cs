/// <summary>
/// Implemented by CachedPanel, CanvasPanel, InfoPanel and StackPanel; nothing is called through it.
/// </summary>
internal interface ICursorStack
{
}
