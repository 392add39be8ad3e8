using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The Windows holders under Mono: a worker's posted message reaches the window's handler on the
/// window's thread, and the environment starts on the holders' fallbacks.
/// </summary>
public class NativeTests
{
	private sealed class ReceivingForm : Form
	{
		internal int Value = -1;
		internal int ThreadId;

		protected override void WndProc(ref Message m)
		{
			// 0x0803 is ScreenFormBase's routed message for handler 3, with the value in both params.
			if (m.Msg == 0x0803 && m.WParam == m.LParam)
			{
				Value = m.WParam.ToInt32();
				ThreadId = Thread.CurrentThread.ManagedThreadId;
			}
			base.WndProc(ref m);
		}
	}

	/// <summary>
	/// The window's messages are pumped with DoEvents rather than Application.Run: under Mono the
	/// end of a Run loop raises ApplicationExit, which would shut the program's services down for
	/// the tests that follow.
	/// </summary>
	[Fact]
	public void PostedMessageRunsOnTheWindowThread()
	{
		ReceivingForm form = new ReceivingForm();
		IntPtr handle = form.Handle;
		IntPtr posted = IntPtr.Zero;
		Thread worker = new Thread(() => posted = NativeMethods.PostMessageSafe(handle, 0x0803, (IntPtr)7, (IntPtr)7));
		worker.Start();
		worker.Join();
		DateTime end = DateTime.Now.AddSeconds(10);
		while (form.Value < 0 && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		form.Dispose();
		Assert.NotEqual(IntPtr.Zero, posted);
		Assert.Equal(7, form.Value);
		Assert.Equal(Thread.CurrentThread.ManagedThreadId, form.ThreadId);
	}

	[Fact]
	public void EnvironmentStartsOnTheFallbacks()
	{
		string entry = Assembly.GetEntryAssembly().Location.Replace('/', '\\');
		Assert.True(AppEnvironment.IsMonoRuntime);
		Assert.True(AppEnvironment.IsHostMismatch);
		Assert.Equal(entry.Substring(0, entry.LastIndexOf('\\') + 1), AppEnvironment.AssemblyFolder.get_real_contents_string());
		// No kernel32: GetSystemInfo's fallback gives the runtime's page size and processor count.
		Assert.Equal(Environment.SystemPageSize, NativeSegment.pageSize);
		Assert.Equal(Environment.ProcessorCount, SpinLimiter.ProcessorCount);
	}

	// A unique name in a folder that does not exist cannot be made: the call returns null
	// instead of trying ever higher suffixes. It runs on a background thread, so a loop fails the
	// Join rather than hanging the run.
	[Fact]
	public void UniqueFileStreamInAMissingFolderReturnsNull()
	{
		string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"), "report.txt");
		System.IO.FileStream stream = null;
		Thread worker = new Thread(() => stream = AppEnvironment.CreateUniqueFileStream(ref path, false, false, true));
		worker.IsBackground = true;
		worker.Start();
		Assert.True(worker.Join(5000));
		Assert.Null(stream);
	}
}

/// <summary>
/// ButtonBar and Widget2 on plain input, outside the window.
/// </summary>
public class ControlMendTests
{
	// A disposed bar leaves the static registry, so it can be collected.
	[Fact]
	public void DisposedButtonBarLeavesTheRegistry()
	{
		ButtonBar bar = new ButtonBar(System.Drawing.Point.Empty, AppEnvironment.LayoutMetric01, 0, new TextButton.SimpleClickHandler[0]);
		ButtonBar[] registry = (ButtonBar[])typeof(ButtonBar).GetField("instances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.Contains(bar, registry);
		bar.Dispose();
		Assert.DoesNotContain(bar, registry);
	}

	// A 10x10 element with a 1-pixel red border, key and background white, hidden (so no host call);
	// its host is an empty bar.
	private static object[] Args()
	{
		return new object[] { new ButtonBar(System.Drawing.Point.Empty, AppEnvironment.LayoutMetric01, 0, new TextButton.SimpleClickHandler[0]), 0xFFFFFFFFu, 0xFFFFFFFFu, System.Drawing.Point.Empty, new System.Drawing.Size(10, 10), null, null, null, null, false, false, string.Empty, 1, System.Drawing.Color.Red, true, true };
	}

	private static Widget2 MakeWidget()
	{
		return (Widget2)Activator.CreateInstance(typeof(Widget2), BindingFlags.NonPublic | BindingFlags.Instance, null, Args(), null);
	}

	private static unsafe uint Pixel(object widget, int index)
	{
		return PixelBuffer.PixelsOf((PixelBuffer)widget.GetType().GetField("surface", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(widget))[index];
	}

	// The first picture, smaller than the element, with the key equal to the background: the margin
	// keeps the background and the border is drawn in the border colour (Widget2, and Widget alike).
	[Fact]
	public void FirstPictureKeepsTheBorderColour()
	{
		Widget2 widget = MakeWidget();
		widget.ApplyLayer(PooledBitmap.CreateWithFormat(0u, 4, 4, 0xFF000000u), 0xFFFFFFFFu);
		Assert.Equal((uint)System.Drawing.Color.Red.ToArgb(), Pixel(widget, 0));
		Assert.Equal(0xFFFFFFFFu, Pixel(widget, 11));
		object[] args = Args();
		Array.Resize(ref args, 15);
		Widget sibling = (Widget)Activator.CreateInstance(typeof(Widget), BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
		sibling.ApplyImage(PooledBitmap.CreateWithFormat(0u, 4, 4, 0xFF000000u), 0xFFFFFFFFu);
		Assert.Equal((uint)System.Drawing.Color.Red.ToArgb(), Pixel(sibling, 0));
		Assert.Equal(0xFFFFFFFFu, Pixel(sibling, 11));
	}

	// The same picture with a new key (ApplyLayer, SetLayerWithKey) recolours the margin and stores
	// the key, so going back to the first key recolours it again.
	[Fact]
	public void SamePictureWithAnotherKeyStoresTheKey()
	{
		Widget2 widget = MakeWidget();
		widget.ApplyLayer(PooledBitmap.CreateWithFormat(0u, 4, 4, 0xFF000000u), 0xFFFFFFFFu);
		widget.ApplyLayer(PooledBitmap.CreateWithFormat(0u, 4, 4, 0xFF000000u), 0xFF00FF00u);
		Assert.Equal(0xFF00FF00u, Pixel(widget, 11));
		widget.ApplyLayer(PooledBitmap.CreateWithFormat(0u, 4, 4, 0xFF000000u), 0xFFFFFFFFu);
		Assert.Equal(0xFFFFFFFFu, Pixel(widget, 11));
		widget.SetLayerWithKey(PooledBitmap.CreateWithFormat(0u, 4, 4, 0xFF000000u), 0xFF00FF00u);
		widget.SetLayerWithKey(PooledBitmap.CreateWithFormat(0u, 4, 4, 0xFF000000u), 0xFFFFFFFFu);
		Assert.Equal(0xFFFFFFFFu, Pixel(widget, 11));
	}
}
