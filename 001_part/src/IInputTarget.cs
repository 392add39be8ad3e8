/// <summary>
/// Contract for receiving a ChildHolder input together with a handled flag.
/// </summary>
internal interface IInputTarget
{
    void HandleInput(ChildHolder holder, bool handled);
}
