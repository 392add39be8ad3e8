/// <summary>
/// Contract for receiving a tintable target together with a handled flag.
/// </summary>
internal interface IPressHandler
{
    void HandlePress(ITintable target, bool handled);
}
