using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The thread pool (ManagedStateCleaner, its workers and timers). Each test runs in an application
/// domain of its own: the pool, the window registry and the shutdown state are static, and a
/// shutdown or a registered test window must not reach the other tests.
/// </summary>
public class PoolTests
{
	/// <summary>
	/// Hosts the window messages that carry CallbackTimer's runs; it only registers as the main window.
	/// </summary>
	private sealed class HostWindow : ScreenFormBase
	{
		internal HostWindow() : base(false, false, false, false, false, false, false, false)
		{
		}

		protected override void HandleF1() { }
		protected override void HandleF2() { }
		protected override void HandleF3() { }
		protected override void HandleF4() { }
		protected override void HandleF5() { }
		protected override void HandleF6() { }
		protected override void HandleF7() { }
		protected override void HandleTick(object state) { }
		protected override void HandleUpdate(object state) { }
		protected override object CreateFrameState(bool p0, int p1, bool p2, int p3, int p4, bool p5, bool p6, bool p7, bool p8, bool p9) { return null; }
		protected override void ProcessFrame(ref bool running) { }
		protected override InfoPanel[] GetRenderLayers() { return new InfoPanel[] { InfoPanel.CreateAboutPage() }; }
		protected override InfoPanel[] GetOverlayLayers() { return new InfoPanel[] { InfoPanel.CreateAcknowledgementsPage() }; }
	}

	private static string InOwnDomain(CrossAppDomainDelegate body)
	{
		AppDomain domain = AppDomain.CreateDomain("PoolTests", null, AppDomain.CurrentDomain.SetupInformation);
		domain.DoCallBack(body);
		return (string)domain.GetData("result");
	}

	private static void QueueAtTwoLevels()
	{
		CountdownEvent done = new CountdownEvent(2);
		Thread[] ranOn = new Thread[2];
		ManagedStateCleaner.Enqueue(s => { ranOn[0] = Thread.CurrentThread; done.Signal(); }, null, ManagedStateCleaner.WorkItemFlags.dvb, ManagedStateCleaner.QueueLevel.Highest);
		ManagedStateCleaner.Enqueue(s => { ranOn[1] = Thread.CurrentThread; done.Signal(); }, null, ManagedStateCleaner.WorkItemFlags.Timer, ManagedStateCleaner.QueueLevel.Lowest);
		bool ran = done.Wait(10000);
		// Each level has workers of its own, so the two jobs run on two pool threads.
		AppDomain.CurrentDomain.SetData("result", ran + " " + (ranOn[0] != Thread.CurrentThread && ranOn[1] != Thread.CurrentThread && ranOn[0] != ranOn[1]));
	}

	[Fact]
	public void QueuedWorkRunsOnEachLevelsWorkers()
	{
		Assert.Equal("True True", InOwnDomain(QueueAtTwoLevels));
	}

	private static void Record(List<string> steps, string step)
	{
		lock (steps)
		{
			steps.Add(step);
		}
	}

	private static void RunConditionalTimer()
	{
		List<string> steps = new List<string>();
		HostWindow window = new HostWindow();
		ConditionalTimer timer = new ConditionalTimer(s => { Thread.Sleep(100); Record(steps, "work"); }, s => Record(steps, "done"),
			(object s, ref bool satisfied) => { Record(steps, "check"); satisfied = true; }, 10, true);
		timer.Start(null);
		// The checks and the completion are posted to the window, which runs them while pumped here.
		DateTime end = DateTime.Now.AddSeconds(10);
		while (!steps.Contains("done") && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		timer.Dispose();
		window.Dispose();
		// Checks may run while the work runs; from the work on, repeats are folded: work, check, done.
		List<string> order = new List<string>();
		lock (steps)
		{
			for (int i = steps.IndexOf("work"); i >= 0 && i < steps.Count; i++)
			{
				if (order.Count == 0 || order[order.Count - 1] != steps[i])
				{
					order.Add(steps[i]);
				}
			}
		}
		AppDomain.CurrentDomain.SetData("result", string.Join(",", order.ToArray()));
	}

	[Fact]
	public void ConditionalTimerRunsWorkThenCheckThenCompletion()
	{
		Assert.Equal("work,check,done", InOwnDomain(RunConditionalTimer));
	}

	private static void ShutDown()
	{
		Thread worker = null;
		ManualResetEvent ran = new ManualResetEvent(false);
		ManagedStateCleaner.Enqueue(s => { worker = Thread.CurrentThread; ran.Set(); }, null, ManagedStateCleaner.WorkItemFlags.dvb, ManagedStateCleaner.QueueLevel.Highest);
		bool started = ran.WaitOne(10000);
		// Shutdown stops the idle workers: wait until this one has parked on its level's idle stack.
		DateTime end = DateTime.Now.AddSeconds(10);
		while (ManagedStateCleaner.IdleThreads2.Peek() == null && DateTime.Now < end)
		{
			Thread.Sleep(10);
		}
		AppEnvironment.ShutdownOnce();
		bool ended = started && worker.Join(5000);
		bool ranAfter = false;
		ManagedStateCleaner.Enqueue(s => ranAfter = true, null, ManagedStateCleaner.WorkItemFlags.dvb, ManagedStateCleaner.QueueLevel.Highest);
		Thread.Sleep(300);
		AppDomain.CurrentDomain.SetData("result", started + " " + ended + " " + ranAfter);
	}

	[Fact]
	public void ShutdownEndsTheWorkers()
	{
		Assert.Equal("True True False", InOwnDomain(ShutDown));
	}
}
