using System.Collections.Generic;
using System.Drawing;
using Xunit;

public class Part002Tests
{
	// Blend (from 002 PixelBuffer.BlendAndComposite.cs) weighs the foreground by amount / 1024 and
	// the background by the rest, channel by channel. Foreground B 200, G 100, R 0; background B 0,
	// G 100, R 200. At amount 100: blue 200 * 100 / 1024 = 19.5 -> 19, green 100 * 100 / 1024 +
	// 100 * 924 / 1024 = 100, red 200 * 924 / 1024 = 180.5 -> 180, alpha left 0. Only amount 1024
	// copies the foreground whole.
	[Fact]
	public unsafe void BlendWeighsTheForegroundByAmountOver1024()
	{
		PooledBitmap foreground = PooledBitmap.CreateWithFormat(0u, 2, 1, 0xFF0064C8u);
		PooledBitmap background = PooledBitmap.CreateWithFormat(0u, 2, 1, 0xFFC86400u);
		PooledBitmap target = PooledBitmap.CreateBlank(0u, 2, 1);
		Assert.True(target.Blend(foreground, background, 100));
		Assert.Equal(0x00B46413u, PixelBuffer.PixelsOf(target)[1]);
		Assert.True(target.Blend(foreground, background, 1024));
		Assert.Equal(0xFF0064C8u, PixelBuffer.PixelsOf(target)[1]);
	}

	// What a control draws over its whole size
	private static Bitmap Picture(IControlElement control)
	{
		Bitmap picture = new Bitmap(control.Width(), control.Height());
		using (Graphics graphics = Graphics.FromImage(picture))
		{
			control.Draw(graphics, new Rectangle(0, 0, control.Width(), control.Height()));
		}
		return picture;
	}

	// The colours GridView draws, alpha left out
	private static HashSet<int> Drawn(GridView view)
	{
		HashSet<int> colours = new HashSet<int>();
		using (Bitmap picture = Picture(view))
		{
			for (int y = 0; y < picture.Height; y++)
			{
				for (int x = 0; x < picture.Width; x++)
				{
					colours.Add(picture.GetPixel(x, y).ToArgb() & 0xFFFFFF);
				}
			}
		}
		return colours;
	}

	private static PixelBuffer[] Tiles(int size)
	{
		PixelBuffer[] tiles = new PixelBuffer[18];
		for (int i = 0; i < 18; i++)
		{
			tiles[i] = PooledBitmap.CreateWithFormat(0u, size, size, 0xFF000000u | (uint)(i + 1) * 0x0D0B09u);
		}
		return tiles;
	}

	// GridView draws its eighteen tiles three to a row, cell i with tile i: the last two cells (16
	// and 17) showed tiles 13 and 14, after SetTiles, after a resize and after a new set of
	// another size.
	[Fact]
	public void GridViewDrawsEachTileInItsOwnCell()
	{
		InfoPanel host = new InfoPanel("tiles", 0u, new TextButton.SimpleClickHandler[0], false, false, false, 1, true);
		GridView view = GridView.Create(host, 0u, Point.Empty, new Size(200, 400));
		host.Render();
		view.SetTiles(Tiles(40));
		Assert.Contains(17 * 0x0D0B09, Drawn(view));
		Assert.Contains(18 * 0x0D0B09, Drawn(view));
		view.SetSize(new Size(120, 240));
		Assert.Contains(17 * 0x0D0B09, Drawn(view));
		Assert.Contains(18 * 0x0D0B09, Drawn(view));
		view.SetSize(new Size(200, 400));
		Assert.Contains(17 * 0x0D0B09, Drawn(view));
		Assert.Contains(18 * 0x0D0B09, Drawn(view));
		view.SetTiles(Tiles(30));
		Assert.Contains(17 * 0x0D0B09, Drawn(view));
		Assert.Contains(18 * 0x0D0B09, Drawn(view));
	}

	// The colour CheckControl draws at (x, 5), alpha left out
	private static int DrawnAt(CheckControl preview, int x)
	{
		using (Bitmap picture = Picture(preview))
		{
			return picture.GetPixel(x, 5).ToArgb() & 0xFFFFFF;
		}
	}

	// The comparator's preview marks the step's column (5 of 20 on a 20-pixel picture) by inverting
	// it, and no other column. A new picture at the same step, and a wider preview that centres the
	// picture, each show the mark once: the redraws left the old column recorded, so column 0 was
	// inverted with the first picture and no mark was drawn after the others.
	[Fact]
	public void CheckControlMarksTheStepAfterANewPictureAndAResize()
	{
		InfoPanel host = new InfoPanel("preview", 0u, new TextButton.SimpleClickHandler[0], false, false, false, 1, true);
		CheckControl preview = CheckControl.CreateWithVisibility(host, 0u, Point.Empty, new Size(20, 10), null, true, true);
		host.Render();
		preview.SetImageInternal(PooledBitmap.CreateWithFormat(0u, 20, 10, 0xFF102030u), 20u, 5);
		Assert.Equal(0xEFDFCF, DrawnAt(preview, 5));
		Assert.Equal(0x102030, DrawnAt(preview, 0));
		preview.SetImageInternal(PooledBitmap.CreateWithFormat(0u, 20, 10, 0xFF405060u), 20u, 5);
		Assert.Equal(0x405060, DrawnAt(preview, 4));
		Assert.Equal(0xBFAF9F, DrawnAt(preview, 5));
		preview.SetLeft(40);
		Assert.Equal(0x405060, DrawnAt(preview, 14));
		Assert.Equal(0xBFAF9F, DrawnAt(preview, 15));
	}
}
