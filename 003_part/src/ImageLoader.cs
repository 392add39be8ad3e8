using System.Drawing;

/// <summary>
/// Holder of the ten pictures of the author page's project carousel. The original packed them into
/// the program as an EmbeddedImageSet; the packed pictures are not in the tree, so cl() hands out
/// blank placeholders of the size of the carousel's image widget.
/// </summary>
internal sealed class ImageLoader
{
	// Count of the carousel's projects
	private const int PictureCount = 10;

	/// <summary>
	/// A new bitmap on every call; CreateAuthorPage converts it and disposes it. index runs from 0
	/// to 9, one picture per project name.
	/// </summary>
	internal Bitmap cl(int index)
	{
		if (index < 0 || index >= PictureCount)
		{
			throw new InvalidArgumentException();
		}
		return new Bitmap(AppEnvironment.LayoutMarginF, AppEnvironment.LayoutMarginH);
	}
}
