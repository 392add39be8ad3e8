/// <summary>
/// Empty class whose only member is an internal parameterless constructor.
/// </summary>
internal sealed class ImageUtilities
{


    internal ImageUtilities() { }
}
