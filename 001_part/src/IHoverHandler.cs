/// <summary>
/// Contract for receiving a hover probe together with a handled flag.
/// </summary>
internal interface IHoverHandler
{
    void HandleHover(IPointProbe target, bool handled);
}
