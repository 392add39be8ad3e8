using System.Drawing.Imaging;
/// <summary>
/// Holds nothing; only a constructor is defined.
/// </summary>
internal sealed class PlaceholderHelper
{
    public PlaceholderHelper()
    {
        // Nothing to do here...
    }
}
