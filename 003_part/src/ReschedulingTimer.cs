/*
 * Runs one callback per successful Start and then a completion callback, and refuses new Starts
 * while a run is in progress. Start queues RunWork through ManagedStateCleaner under the gate.
 * RunWork calls Callback, then replaces DueTimer with a zero-period CallbackTimer bound to
 * OnTimerFired, which pauses it, calls CompletedCallback and clears IsRunning. Exceptions from
 * both callbacks are swallowed.
 */
using System;
using System.Threading;



internal sealed class ReschedulingTimer : IDisposable
{
	internal const ManagedStateCleaner.QueueLevel StackSize = (ManagedStateCleaner.QueueLevel)1048576;

	internal CriticalLock Gate = new CriticalLock();

	internal volatile bool IsDisposed;

	internal volatile bool IsRunning;

	internal object State;

	internal TimerCallback Callback;

	internal TimerCallback CompletedCallback;

	internal WaitCallback PoolCallback;

	internal CallbackTimer DueTimer;

	internal ReschedulingTimer(TimerCallback callback, TimerCallback completedCallback)
	{
		Callback = callback;
		CompletedCallback = completedCallback;
		PoolCallback = new WaitCallback(RunWork);
	}

	~ReschedulingTimer()
	{
		Release(false);
	}

	/// <summary>
	/// The argument is ignored; only the running flag is reported.
	/// </summary>
	internal bool IsBusy(object state)
	{
		return IsRunning;
	}

	internal bool Start(object state)
	{
		int lockToken = 0;
		if (IsDisposed)
		{
			throw new EmptyStateException();
		}
		if (!IsRunning)
		{
			try
			{
				Gate.Enter(ref lockToken);
				if (IsDisposed)
				{
					throw new EmptyStateException();
				}
				// Rechecked under the gate so only one of two racing Starts returns true.
				if (IsRunning)
				{
					return false;
				}
				IsRunning = true;
				State = state;
				ManagedStateCleaner.Enqueue(PoolCallback, State, ManagedStateCleaner.WorkItemFlags.dvb, StackSize);
				return true;
			}
			finally
			{
				Gate.Exit(lockToken);
			}
		}
		return false;
	}

	internal void RunWork(object state)
	{
		if (IsDisposed)
		{
			return;
		}
		try
		{
			Callback(state);
		}
		catch (Exception)
		{
		}
		// A due timer left from the previous run is disposed before it is replaced.
		if (DueTimer != null)
		{
			DueTimer.Dispose();
			DueTimer = null;
		}
		DueTimer = new CallbackTimer(new TimerCallback(OnTimerFired), State, 0, true);
	}

	internal void OnTimerFired(object state)
	{
		if (IsDisposed)
		{
			return;
		}
		DueTimer.Pause();
		try
		{
			CompletedCallback(State);
		}
		catch (Exception)
		{
		}
		// Cleared last, so Start is refused until the completion callback has finished.
		IsRunning = false;
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}

	internal void Release(bool disposing)
	{
		if (!IsDisposed)
		{
			IsDisposed = true;
			if (disposing && DueTimer != null)
			{
				DueTimer.Dispose();
				DueTimer = null;
			}
		}
	}

	public void Dispose()
	{
		if (IsDisposed)
		{
			return;
		}
		Release(true);
		GC.SuppressFinalize(this);
	}
}
