/// <summary>
/// Contract for elements that can be activated and report whether active.
/// </summary>
internal interface IActivatable
{
    void Activate();
    bool IsActive();
}
