using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The main window, made as Launcher.Main makes it, on its own UI thread. The thread pumps the
/// window's messages with DoEvents rather than Application.Run: under Mono the end of a Run loop
/// raises ApplicationExit, which would shut the program's services down for the tests that follow.
/// The author page can be built once per process, so every window test shares this one window.
/// </summary>
public sealed class WindowFixture : IDisposable
{
	internal SketchEffectController Window;
	internal string Folder;
	private readonly ManualResetEvent shown = new ManualResetEvent(false);
	private readonly Thread thread;
	private volatile bool stopping;

	public WindowFixture()
	{
		Folder = Path.Combine(Path.GetTempPath(), "es-window-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Folder);
		thread = new Thread(() =>
		{
			string[] productNames = new string[] { "EASY SKETCHER", "EASY PHOTO SKETCHER", "THE EASY PHOTO SKETCHER", "EASY PHOTO SKETCHER LITE", "THE EASY PHOTO SKETCHER LITE" };
			AppEnvironment.InitializeEnvironment("Easy Sketcher", "drawing-studio.example", "1.84", productNames, false, false, 2019, 2021);
			Window = new SketchEffectController();
			Window.Show();
			shown.Set();
			while (!stopping)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			// The program's services stop before the window goes, so that no timer is left
			// posting to a closed window when the process ends.
			AppEnvironment.ShutdownOnce();
			Window.Close();
			// The program's timers post to the window; their last messages are let through.
			for (int i = 0; i < 200; i++)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		});
		thread.SetApartmentState(ApartmentState.STA);
		thread.IsBackground = true;
		thread.Start();
		Assert.True(shown.WaitOne(TimeSpan.FromSeconds(60)), "the window did not show");
	}

	public void Dispose()
	{
		stopping = true;
		thread.Join(TimeSpan.FromSeconds(10));
		try
		{
			Directory.Delete(Folder, true);
		}
		catch (Exception)
		{
		}
	}
}

[CollectionDefinition("Window")]
public sealed class WindowCollection : ICollectionFixture<WindowFixture>
{
}

[Collection("Window")]
public sealed class WindowTests
{
	private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(120);
	private readonly WindowFixture fixture;

	public WindowTests(WindowFixture fixture)
	{
		this.fixture = fixture;
	}

	private T Ui<T>(Func<T> call)
	{
		return (T)fixture.Window.Invoke(call);
	}

	private void WaitFor(Func<bool> condition)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!Ui(condition))
		{
			Assert.True(watch.Elapsed < Timeout, "timed out");
			Thread.Sleep(20);
		}
	}

	private static CollapsiblePanel Find(Control control, string caption)
	{
		CollapsiblePanel found = null;
		if (control is CollapsiblePanel && ((CollapsiblePanel)control).GetCaption() == caption)
		{
			return (CollapsiblePanel)control;
		}
		foreach (Control child in control.Controls)
		{
			found = Find(child, caption);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	private CollapsiblePanel Bubble(string caption)
	{
		CollapsiblePanel bubble = Ui(() => Find(fixture.Window, caption));
		Assert.NotNull(bubble);
		return bubble;
	}

	// A photo with a gradient and a dark square, so the sketch has edges to find
	private string MakePhoto(int width, int height)
	{
		string path = Path.Combine(fixture.Folder, "photo-" + width + "x" + height + ".png");
		using (Bitmap photo = MakeBitmap(width, height))
		{
			photo.Save(path, ImageFormat.Png);
		}
		return path;
	}

	private static Bitmap MakeBitmap(int width, int height)
	{
		Bitmap photo = new Bitmap(width, height, PixelFormat.Format32bppArgb);
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				bool inside = x > width / 4 && x < width * 3 / 4 && y > height / 4 && y < height * 3 / 4;
				photo.SetPixel(x, y, inside ? Color.FromArgb(255, 30, 40, 50) : Color.FromArgb(255, 200 * x / width + 40, 180 * y / height + 50, 220));
			}
		}
		return photo;
	}

	private void Open(string path)
	{
		WaitFor(() => fixture.Window.OpenSource(path, null));
	}

	// The program's error box, if one is up
	private static Form FindErrorBox()
	{
		foreach (Form form in Application.OpenForms)
		{
			if (form.Text == "Error!")
			{
				return form;
			}
		}
		return null;
	}

	// Saves slot once it is built and no run is in progress, then waits for the file to read back.
	// An error box from the save is closed and fails the test.
	private Bitmap SaveAndReadBack(int slot, string name)
	{
		return SaveAndReadBack(slot, name, name);
	}

	// The same, for a name to which the save adds the extension: written is the file it writes.
	private Bitmap SaveAndReadBack(int slot, string name, string written)
	{
		string path = Path.Combine(fixture.Folder, written);
		Stopwatch watch = Stopwatch.StartNew();
		Form error = null;
		File.Delete(path);
		WaitFor(() => fixture.Window.SaveSlot(slot, Path.Combine(fixture.Folder, name)));
		while (true)
		{
			error = Ui(() => FindErrorBox());
			if (error != null)
			{
				Ui(() => { error.Close(); return true; });
				Assert.True(false, "saving " + name + " failed");
			}
			try
			{
				// A copy, since a bitmap keeps reading the stream it was made from.
				using (FileStream stream = File.OpenRead(path))
				using (Bitmap saved = new Bitmap(stream))
				{
					return new Bitmap(saved);
				}
			}
			catch (Exception)
			{
				Assert.True(watch.Elapsed < Timeout, "no file written");
				Thread.Sleep(20);
			}
		}
	}

	private void Apply(string caption)
	{
		CollapsiblePanel group = Bubble(caption);
		WaitFor(() => group.PollCapture());
	}

	private static bool SamePixels(Bitmap a, Bitmap b)
	{
		if (a.Width != b.Width || a.Height != b.Height)
		{
			return false;
		}
		for (int y = 0; y < a.Height; y++)
		{
			for (int x = 0; x < a.Width; x++)
			{
				if (a.GetPixel(x, y).ToArgb() != b.GetPixel(x, y).ToArgb())
				{
					return false;
				}
			}
		}
		return true;
	}

	[Fact]
	public void StartShowsSettingsAndOutputColumns()
	{
		Assert.True(Ui(() => fixture.Window.Visible));
		Bubble("Source - image to be sketched");
		Bubble("Sketch - creation options");
		Bubble("Before-and-after images' comparator - options");
		Bubble("Carbon-sketch - drama-enhanced image");
	}

	[Fact]
	public void OpenPhotoFillsTheSourceSlot()
	{
		Open(MakePhoto(64, 48));
		using (Bitmap source = SaveAndReadBack(4, "source.bmp"))
		{
			using (Bitmap photo = MakeBitmap(64, 48))
			{
				Assert.True(SamePixels(photo, source));
			}
		}
	}

	/// <summary>
	/// The run of a picture taken from the clipboard. Mono cannot read back an image its own process
	/// put on the clipboard, so the picture is handed over as OpenFromClipboard hands it.
	/// </summary>
	[Fact]
	public void OpenPhotoFromAClipboardPicture()
	{
		WaitFor(() => fixture.Window.OpenSource(string.Empty, MakeBitmap(40, 30)));
		using (Bitmap photo = SaveAndReadBack(4, "pasted.bmp"))
		using (Bitmap picture = MakeBitmap(40, 30))
		{
			Assert.True(SamePixels(picture, photo));
		}
	}

	[Fact]
	public void AFileThatIsNotAnImageShowsAnErrorAndKeepsTheWindow()
	{
		string path = Path.Combine(fixture.Folder, "not-an-image.png");
		Form error = null;
		File.WriteAllText(path, "this is not an image");
		Open(path);
		// The error box runs its own message loop, so the window's thread still answers.
		WaitFor(() => (error = FindErrorBox()) != null);
		Ui(() => { error.Close(); return true; });
		Open(MakePhoto(20, 10));
		using (Bitmap photo = SaveAndReadBack(4, "after-error.bmp"))
		{
			Assert.Equal(new Size(20, 10), photo.Size);
		}
	}

	// A pencil sketch, a mask or a carbon sketch: mostly light paper, with dark lines on it
	private static bool LooksLikeASketch(Bitmap image)
	{
		int light = 0;
		int dark = 0;
		for (int y = 0; y < image.Height; y++)
		{
			for (int x = 0; x < image.Width; x++)
			{
				Color pixel = image.GetPixel(x, y);
				int grey = (pixel.R * 299 + pixel.G * 587 + pixel.B * 114) / 1000;
				light += grey >= 200 ? 1 : 0;
				dark += grey < 64 ? 1 : 0;
			}
		}
		return light * 2 > image.Width * image.Height && dark * 100 > image.Width * image.Height;
	}

	[Theory]
	[InlineData("Sketch - creation options", 5)]
	[InlineData("Mask - extracted from sketch", 6)]
	[InlineData("Carbon-sketch - creation options", 7)]
	[InlineData("Carbon-sketch - brighteness-correction options", 8)]
	[InlineData("Carbon sketch - drama-enhancements options", 9)]
	[InlineData("Before-and-after images' comparator - options", 10)]
	public void ApplyBuildsTheGroupsSlot(string caption, int slot)
	{
		Open(MakePhoto(64, 48));
		Apply(caption);
		using (Bitmap built = SaveAndReadBack(slot, "slot" + slot + ".bmp"))
		{
			Assert.Equal(new Size(64, 48), built.Size);
			// The comparator's left part is the photo itself.
			Assert.True(slot == 10 || LooksLikeASketch(built), "slot " + slot + " is not a sketch");
		}
	}

	[Fact]
	public void SaveAsWritesTheSketchAsPngBmpAndJpg()
	{
		Open(MakePhoto(64, 48));
		Apply("Sketch - creation options");
		using (Bitmap png = SaveAndReadBack(5, "sketch.png"))
		using (Bitmap bmp = SaveAndReadBack(5, "sketch.bmp"))
		using (Bitmap jpg = SaveAndReadBack(5, "sketch.jpg"))
		using (Bitmap photo = MakeBitmap(64, 48))
		{
			Assert.True(SamePixels(png, bmp));
			Assert.False(SamePixels(png, photo));
			Assert.Equal(png.Size, jpg.Size);
		}
	}

	[Fact]
	public void CopyPutsTheSketchOnTheClipboard()
	{
		Open(MakePhoto(64, 48));
		Apply("Sketch - creation options");
		SaveAndReadBack(5, "copied.bmp").Dispose();
		Ui(() => { Clipboard.Clear(); return true; });
		Assert.False(Ui(() => Clipboard.ContainsImage()));
		WaitFor(() => fixture.Window.CopySlot(5));
		// Mono cannot read back an image its own process put on the clipboard, only see it there.
		Assert.True(Ui(() => Clipboard.ContainsImage()));
	}

	/// <summary>
	/// A name without extension, in a folder whose name has a dot, is saved in that folder with the
	/// extension the save adds (the dot of the folder was taken for the name's extension: the save
	/// failed, or went to the parent folder).
	/// </summary>
	[Fact]
	public void SaveWithoutExtensionInADottedFolderWritesInThatFolder()
	{
		Directory.CreateDirectory(Path.Combine(fixture.Folder, "out.d"));
		Open(MakePhoto(64, 48));
		Apply("Sketch - creation options");
		using (Bitmap saved = SaveAndReadBack(5, Path.Combine("out.d", "sketch"), Path.Combine("out.d", "sketch.jpeg")))
		{
			Assert.Equal(new Size(64, 48), saved.Size);
		}
		Assert.Empty(Directory.GetFiles(fixture.Folder, "out*"));
	}

	// Hiding the carbon sketch's options grid, in its open bubble, asks its panel to repaint the
	// grid's place, so the grid does not stay on screen; the request was made only when the flag
	// just cleared was still set.
	[Fact]
	public void HidingTheCarbonOptionsGridRepaintsItsPlace()
	{
		CollapsiblePanel bubble = Bubble("Carbon-sketch - creation options");
		CreationControl grid = (CreationControl)typeof(SketchEffectController).GetField("creationControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fixture.Window);
		Rectangle repainted = Rectangle.Empty;
		InvalidateEventHandler record = (sender, e) => repainted = e.InvalidRect;
		Ui(() =>
		{
			bubble.Collapse2();
			grid.GetHostControl().Invalidated += record;
			grid.Reset();
			grid.GetHostControl().Invalidated -= record;
			grid.Deactivate();
			bubble.Expand();
			return true;
		});
		Assert.Equal(new Rectangle(grid.Location(), grid.ElementSize()), repainted);
	}

	// The grid of pencil styles in the sketch's creation options
	private GridCell Styles()
	{
		return (GridCell)typeof(LayerBuilder).GetField("m_setup_pane", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fixture.Window);
	}

	// A click on a cell of the grid (0 to 8, row by row), at a point inside the cell as the grid laid
	// it out, given to the grid's panel as the mouse gives it
	private void ClickStyle(int cell)
	{
		GridCell styles = Styles();
		Ui(() =>
		{
			BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
			int x = styles.Location().X + (int)typeof(GridCell).GetField("columnLeft" + cell % 3, hidden).GetValue(styles) + 2;
			int y = styles.Location().Y + (int)typeof(GridCell).GetField("rowTop" + cell / 3, hidden).GetValue(styles) + 2;
			typeof(Control).GetMethod("OnClick", hidden).Invoke(styles.Host(), new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
			return true;
		});
	}

	/// <summary>
	/// Picking another pencil style rebuilds the sketch as a fresh run with that style does, not
	/// with the overlay made for the style picked before. The click itself applies: the group
	/// presses its apply button once the click is handled, so apply is not pressed again.
	/// </summary>
	[Fact]
	public void AnotherPencilStyleGivesTheSketchOfAFreshRunWithIt()
	{
		string photo = MakePhoto(64, 48);
		int other = Ui(() => Styles().SelectedIndex()) == 6 ? 0 : 6;
		Open(photo);
		Apply("Sketch - creation options");
		using (Bitmap first = SaveAndReadBack(5, "style-first.bmp"))
		{
			// Copy answers once no run is in progress, as a user clicks in an idle window.
			WaitFor(() => fixture.Window.CopySlot(5));
			ClickStyle(other);
			Assert.Equal(other, Ui(() => Styles().SelectedIndex()));
			using (Bitmap changed = SaveAndReadBack(5, "style-changed.bmp"))
			{
				Open(photo);
				Apply("Sketch - creation options");
				using (Bitmap fresh = SaveAndReadBack(5, "style-fresh.bmp"))
				{
					Assert.True(SamePixels(fresh, changed));
					Assert.False(SamePixels(fresh, first));
				}
			}
		}
	}
}
