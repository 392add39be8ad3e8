using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

/// <summary>
/// The thread pool (ManagedStateCleaner and its workers). Each test runs in an application domain of
/// its own, with a pool of its own, so that the shutdown does not reach the other tests. They use
/// the pool alone: AppEnvironment (which ShutdownOnce belongs to) needs an entry assembly, and a new
/// domain has none, so the shutdown test calls the pool's two steps of ShutdownOnce itself.
/// </summary>
public class PoolTests
{
	private static string InOwnDomain(CrossAppDomainDelegate body)
	{
		// The tests' own folder (not a shadow copy's, nor the runner's) holds the program.
		AppDomainSetup setup = new AppDomainSetup();
		setup.ApplicationBase = System.IO.Path.GetDirectoryName(new Uri(typeof(PoolTests).Assembly.CodeBase).LocalPath);
		AppDomain domain = AppDomain.CreateDomain("PoolTests", null, setup);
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
		ManagedStateCleaner.Shutdown();
		FinalCleanup.SweepWorkers();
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

/// <summary>
/// A ConditionalTimer's checks and completion are CallbackTimer runs, which are posted to the main
/// window and run on its thread: this test shares the Window collection's main window.
/// </summary>
[Collection("Window")]
public class ConditionalTimerTests
{
	private static void Record(List<string> steps, string step)
	{
		lock (steps)
		{
			steps.Add(step);
		}
	}

	[Fact]
	public void ConditionalTimerRunsWorkThenCheckThenCompletion()
	{
		List<string> steps = new List<string>();
		ManualResetEvent done = new ManualResetEvent(false);
		ConditionalTimer timer = new ConditionalTimer(s => { Thread.Sleep(100); Record(steps, "work"); }, s => { Record(steps, "done"); done.Set(); },
			(object s, ref bool satisfied) => { Record(steps, "check"); satisfied = true; }, 10, true);
		Assert.True(timer.Start(null));
		Assert.True(done.WaitOne(10000));
		timer.Dispose();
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
		Assert.Equal("work,check,done", string.Join(",", order.ToArray()));
	}
}

/// <summary>
/// CallbackTimer runs are posted to the main window, so these tests share the Window collection's
/// main window.
/// </summary>
[Collection("Window")]
public class CallbackTimerTests
{
	[Fact]
	public void FireDueTimersLeavesATimerThatIsNotDue()
	{
		ManualResetEvent ran = new ManualResetEvent(false);
		CallbackTimer timer = new CallbackTimer(s => ran.Set(), null, 60000, true);
		CallbackTimer.FireDueTimers();
		// A run would be posted to the window at once; none comes before the minute is up.
		bool early = ran.WaitOne(2000);
		timer.Dispose();
		Assert.False(early);
	}
}
