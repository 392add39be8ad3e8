/*
 * Declares one public constant, 1024, and an empty constructor, and holds no state.
 */
using System.Windows.Forms;

internal sealed class RenderLimits
{
    public const int MaxDimension = 1024;

    public RenderLimits()
    {
    }
}
