/// <summary>
/// Common base of the lightweight image controls; they draw into their parent control and take
/// nothing from it.
/// </summary>
internal abstract class ControlBase
{
}
