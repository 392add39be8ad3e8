using System.Drawing;

/// <summary>
/// Holder of the window icon. The original packed the icon into the program as an EmbeddedImageSet;
/// the packed picture is not in the tree, so cm() hands out a blank placeholder of the icon's size.
/// </summary>
internal sealed class Workspace
{
	// Size of the window and taskbar icon
	private const int IconSize = 32;

	/// <summary>
	/// A new bitmap on every call; ApplyWindowIcon takes it over and disposes it.
	/// </summary>
	internal Bitmap cm()
	{
		return new Bitmap(IconSize, IconSize);
	}
}
