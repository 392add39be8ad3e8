/*
 * Calls a callback repeatedly at a set period, with pause, resume and period changes, and uses a
 * generation counter as a ticket to cancel scheduled runs. Each scheduling call passes the current
 * generation to ManagedStateCleaner.Enqueue. OnWork runs the callback only if that ticket still
 * equals generation, the timer is unpaused and no callback is already running. Pause,
 * ChangePeriod, disposal and each finished run increment generation, which makes every earlier
 * ticket stale. After a run, OnWork either re-queues itself or, for short periods, loops on the
 * same thread.
 */
using System;
using System.Threading;



internal class PeriodicTimer : IDisposable
{
	private const ManagedStateCleaner.QueueLevel StackSize = (ManagedStateCleaner.QueueLevel)524288;

	private volatile bool isDisposed;

	private object state;

	private volatile int period;

	private TimerCallback callback;

	private WaitCallback poolCallback;

	private volatile bool inCallback;

	/// <summary>
	/// Lets Release skip its wait when disposal happens inside the callback, where waiting for
	/// inCallback to clear would never end.
	/// </summary>
	private volatile int callbackThread;

	/// <summary>
	/// 0 means running and 1 means paused; the constructor leaves it at 1 unless start is true.
	/// </summary>
	private volatile int paused = 1;

	private CriticalLock gate = new CriticalLock();

	private volatile int generation;

	internal PeriodicTimer(TimerCallback callback, object state, int period, bool start)
	{
		if (callback == null)
		{
			throw new InvalidArgumentException();
		}
		if (period < 0)
		{
			throw new InvalidArgumentException();
		}
		this.period = period;
		this.state = state;
		this.callback = callback;
		poolCallback = new WaitCallback(OnWork);
		if (start)
		{
			paused = 0;
			ManagedStateCleaner.Enqueue(poolCallback, (uint)generation, this.period, StackSize);
		}
		else
		{
			paused = 1;
		}
	}

	~PeriodicTimer()
	{
		Release(false);
	}

	internal object GetState()
	{
		if (isDisposed)
		{
			throw new EmptyStateException();
		}
		return state;
	}

	internal int GetPeriod()
	{
		if (isDisposed)
		{
			throw new EmptyStateException();
		}
		return period;
	}

	internal void ChangePeriod(int newPeriod)
	{
		int lockToken = 0;
		int current = 0;
		if (isDisposed)
		{
			throw new EmptyStateException();
		}
		if (newPeriod < 0)
		{
			throw new InvalidArgumentException();
		}
		if (period != newPeriod)
		{
			try
			{
				gate.Enter(ref lockToken);
				if (isDisposed)
				{
					throw new EmptyStateException();
				}
				if (period == newPeriod)
				{
					return;
				}
				period = newPeriod;
				// The bump makes any run queued under the old period exit at its ticket check.
				current = Interlocked.Increment(ref generation);
				if (paused == 0)
				{
					ManagedStateCleaner.Enqueue(poolCallback, (uint)current, period, StackSize);
				}
			}
			finally
			{
				gate.Exit(lockToken);
			}
		}
	}

	internal void Pause()
	{
		int lockToken = 0;
		if (isDisposed)
		{
			throw new EmptyStateException();
		}
		if (paused != 1)
		{
			try
			{
				gate.Enter(ref lockToken);
				if (isDisposed)
				{
					throw new EmptyStateException();
				}
				if (paused != 1)
				{
					paused = 1;
					Interlocked.Increment(ref generation);
				}
			}
			finally
			{
				gate.Exit(lockToken);
			}
		}
	}

	internal void Resume()
	{
		int lockToken = 0;
		if (isDisposed)
		{
			throw new EmptyStateException();
		}
		if (paused != 0)
		{
			try
			{
				gate.Enter(ref lockToken);
				if (isDisposed)
				{
					throw new EmptyStateException();
				}
				if (paused != 0)
				{
					paused = 0;
					// The generation is reused without a bump; Pause already incremented it, so
					// tickets queued before the pause stay stale.
					ManagedStateCleaner.Enqueue(poolCallback, (uint)generation, period, StackSize);
				}
			}
			finally
			{
				gate.Exit(lockToken);
			}
		}
	}

	private void OnWork(object ticket)
	{
		int lockToken = 0;
		int current = 0;
		while (true)
		{
			if (isDisposed)
			{
				return;
			}
			try
			{
				gate.Enter(ref lockToken);
				if (isDisposed)
				{
					break;
				}
				if (paused != 0)
				{
					break;
				}
				// A run already in progress makes this one exit, so callbacks do not overlap.
				if (inCallback)
				{
					break;
				}
				current = generation;
				if (current != (uint)ticket)
				{
					break;
				}
				callbackThread = Thread.CurrentThread.ManagedThreadId;
				inCallback = true;
			}
			finally
			{
				gate.Exit(lockToken);
			}
			try
			{
				callback(state);
			}
			catch (Exception)
			{
			}
			bool runAgain = false;
			try
			{
				gate.Enter(ref lockToken);
				if (isDisposed)
				{
					inCallback = false;
					break;
				}
				if (paused == 0)
				{
					current = Interlocked.Increment(ref generation);
					// Periods of 50 or more are re-queued and this call returns. Shorter ones loop
					// here with the new generation as ticket and wait period between runs, so
					// period 20 stays on this thread while period 100 is queued.
					if (period >= 50)
					{
						ManagedStateCleaner.Enqueue(poolCallback, (uint)current, period, StackSize);
						break;
					}
					ticket = (uint)current;
					runAgain = true;
				}
			}
			finally
			{
				inCallback = false;
				gate.Exit(lockToken);
			}
			if (!runAgain)
			{
				break;
			}
			ThreadYielder.Wait(period);
		}
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}

	private void Release(bool disposing)
	{
		int lockToken = 0;
		SpinLimiter spinner = null;
		if (!isDisposed)
		{
			isDisposed = true;
			if (disposing)
			{
				try
				{
					gate.Enter(ref lockToken);
					paused = 1;
					Interlocked.Increment(ref generation);
				}
				finally
				{
					gate.Exit(lockToken);
				}
				while (inCallback && callbackThread != Thread.CurrentThread.ManagedThreadId)
				{
					if (spinner == null)
					{
						spinner = new SpinLimiter();
					}
					spinner.Spin();
				}
			}
		}
	}

	public void Dispose()
	{
		if (isDisposed)
		{
			return;
		}
		Release(true);
		GC.SuppressFinalize(this);
	}
}
