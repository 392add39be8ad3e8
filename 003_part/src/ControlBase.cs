/// <summary>
/// Base of the lightweight image controls (CarbonControl, GridCell, Widget, ...); nothing is called
/// through it.
/// </summary>
internal abstract class ControlBase
{
}
