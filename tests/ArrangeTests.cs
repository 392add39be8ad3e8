using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Arranging the main window with its keys, as SplitPanelHost takes them from the window.
/// </summary>
[Collection("Window")]
public sealed class ArrangeTests
{
	private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(120);
	private readonly WindowFixture fixture;

	public ArrangeTests(WindowFixture fixture)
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

	// The window's only child
	private SplitPanelHost Host()
	{
		return (SplitPanelHost)fixture.Window.Controls[0];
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

	// A click on the bubble's caption
	private CollapsiblePanel Activate(string caption)
	{
		return Ui(() =>
		{
			bool handled = false;
			CollapsiblePanel bubble = Find(fixture.Window, caption);
			CollapsiblePanel.RouteActivation(bubble, ref handled);
			return bubble;
		});
	}

	private void Press(Keys key)
	{
		Ui(() =>
		{
			Host().HandleKeyDown(new KeyEventArgs(key));
			Host().HandleKeyUp(new KeyEventArgs(key));
			return true;
		});
	}

	[Fact]
	public void F8FloatsTheOpenOutputOverTheWindowAndBack()
	{
		CollapsiblePanel output = Activate("Sketch - created image");
		Assert.False(Ui(() => output.IsCollapsedState()));
		Press(Keys.F8);
		Assert.True(Ui(() => Host().IsTransitioning()));
		// Caption and buttons just outside, the image over the whole window
		Assert.Equal(new Rectangle(-3, -26, Ui(() => Host().Width()) + 6, Ui(() => Host().Height()) + 52), Ui(() => output.Bounds));
		Press(Keys.F8);
		Assert.False(Ui(() => Host().IsTransitioning()));
		Assert.False(Ui(() => output.IsCollapsedState()));
		Assert.Equal(0, Ui(() => output.Bounds.Top));
		// Back in the output column, with the other outputs' captions below it
		Assert.Equal(Ui(() => output.Parent.Width), Ui(() => output.Bounds.Width));
		Assert.True(Ui(() => output.Bounds.Height <= Host().Height() - 5 * 26));
	}

	/// <summary>
	/// While F8 floats the output, a new width of the host is covered as well: the image spans the
	/// whole new width (it fell 30 px short of the right edge). Then the width and F8 are undone.
	/// Only the width changes, and the X server's size events are let in before it is undone:
	/// under Mono an event for an older size that comes in late is taken as the window's size, and
	/// a window that goes back to that size in the meantime keeps its stale bounds.
	/// </summary>
	[Fact]
	public void F8OutputCoversTheWholeWidthAfterAResize()
	{
		CollapsiblePanel output = Activate("Sketch - created image");
		int width = Ui(() => Host().Width());
		int height = Ui(() => Host().Height());
		Press(Keys.F8);
		try
		{
			Ui(() => { Host().SetLeft(1000); return true; });
			Assert.Equal(new Rectangle(-3, -26, 1006, height + 52), Ui(() => output.Bounds));
		}
		finally
		{
			Thread.Sleep(500);
			Ui(() => { Host().SetLeft(width); return true; });
			Press(Keys.F8);
		}
		Assert.False(Ui(() => Host().IsTransitioning()));
		Assert.Equal(Ui(() => output.Parent.Width), Ui(() => output.Bounds.Width));
	}

	/// <summary>
	/// Ctrl+N on an output takes its save as button: the save dialog comes up, here closed.
	/// </summary>
	[Fact]
	public void CtrlNOnAnOutputOpensItsSaveDialog()
	{
		string path = Path.Combine(fixture.Folder, "arrange.png");
		Form dialog = null;
		IAsyncResult pressed = null;
		using (Bitmap photo = new Bitmap(40, 30, PixelFormat.Format32bppArgb))
		{
			photo.Save(path, ImageFormat.Png);
		}
		WaitFor(() => fixture.Window.OpenSource(path, null));
		WaitFor(() => Find(fixture.Window, "Sketch - creation options").PollCapture());
		WaitFor(() => fixture.Window.CopySlot(5));
		Activate("Sketch - created image");
		pressed = fixture.Window.BeginInvoke(new MethodInvoker(() => Host().HandleKeyDown(new KeyEventArgs(Keys.Control | Keys.N))));
		Stopwatch watch = Stopwatch.StartNew();
		while (dialog == null && !pressed.IsCompleted)
		{
			Assert.True(watch.Elapsed < Timeout, "timed out");
			Thread.Sleep(20);
			dialog = Ui(() =>
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form != fixture.Window && form.Visible)
					{
						return form;
					}
				}
				return null;
			});
		}
		if (dialog == null)
		{
			// What the key threw
			fixture.Window.EndInvoke(pressed);
		}
		Assert.NotNull(dialog);
		Ui(() => { dialog.Close(); return true; });
		fixture.Window.EndInvoke(pressed);
		Ui(() => { Host().HandleKeyUp(new KeyEventArgs(Keys.Control | Keys.N)); return true; });
	}
}
