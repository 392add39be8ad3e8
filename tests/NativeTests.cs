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
				Close();
			}
			base.WndProc(ref m);
		}
	}

	[Fact]
	public void PostedMessageRunsOnTheWindowThread()
	{
		ReceivingForm form = null;
		int windowThread = 0;
		IntPtr posted = IntPtr.Zero;
		Thread ui = new Thread(() =>
		{
			windowThread = Thread.CurrentThread.ManagedThreadId;
			form = new ReceivingForm();
			IntPtr handle = form.Handle;
			form.Load += (s, e) => new Thread(() => posted = NativeMethods.c(handle, 0x0803, (IntPtr)7, (IntPtr)7)).Start();
			Application.Run(form);
		});
		ui.SetApartmentState(ApartmentState.STA);
		ui.Start();
		Assert.True(ui.Join(30000));
		Assert.NotEqual(IntPtr.Zero, posted);
		Assert.Equal(7, form.Value);
		Assert.Equal(windowThread, form.ThreadId);
	}

	[Fact]
	public void EnvironmentStartsOnTheFallbacks()
	{
		string entry = Assembly.GetEntryAssembly().Location.Replace('/', '\\');
		Assert.True(AppEnvironment.IsMonoRuntime);
		Assert.True(AppEnvironment.IsHostMismatch);
		Assert.Equal(entry.Substring(0, entry.LastIndexOf('\\') + 1), AppEnvironment.AssemblyFolder.dnc());
		// No kernel32: GetSystemInfo's fallback gives the runtime's page size and processor count.
		Assert.Equal(Environment.SystemPageSize, NativeSegment.pageSize);
		Assert.Equal(Environment.ProcessorCount, SpinLimiter.ProcessorCount);
	}
}
