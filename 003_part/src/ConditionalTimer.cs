/*
 * Runs a work callback on each successful Start, can then wait until a condition callback reports
 * satisfied after that work has ended, and then runs a completion callback. Start, under the gate,
 * resets the flags, builds a CallbackTimer bound to OnConditionCheck with the condition period,
 * and queues RunWork through ManagedStateCleaner. RunWork calls the work callback. When
 * waitForCondition is set, it then loops until OnConditionCheck sets conditionMet, pauses the
 * condition timer and creates a zero-period CallbackTimer bound to OnCompleted. OnCompleted runs
 * the completion callback and clears isRunning, which lets the next Start succeed. Exceptions from
 * all three callbacks are swallowed.
 */
using System;
using System.Threading;



internal sealed class ConditionalTimer : IDisposable
{
	/// <summary>
	/// The callback sets satisfied to true to report the condition; each check starts it at false.
	/// </summary>
	public delegate void ConditionCallback(object state, ref bool satisfied);

	private const ManagedStateCleaner.QueueLevel StackSize = (ManagedStateCleaner.QueueLevel)1048576;

	private CriticalLock gate = new CriticalLock();

	private volatile bool isDisposed;

	private volatile bool isRunning;

	private object state;

	private TimerCallback workCallback;

	private TimerCallback completedCallback;

	private ConditionCallback conditionCallback;

	private WaitCallback poolCallback;

	private CallbackTimer conditionTimer;

	private bool waitForCondition = true;

	private CallbackTimer completionTimer;

	private int conditionPeriod;

	private volatile bool workFinished;

	private volatile bool conditionMet;

	internal ConditionalTimer(TimerCallback workCallback, TimerCallback completedCallback, ConditionCallback conditionCallback,
		int conditionPeriod, bool waitForCondition)
	{
		// All three callbacks are required; a negative period is rejected but zero is allowed.
		if (workCallback == null)
		{
			throw new InvalidArgumentException();
		}
		if (completedCallback == null)
		{
			throw new InvalidArgumentException();
		}
		if (conditionCallback == null)
		{
			throw new InvalidArgumentException();
		}
		if (conditionPeriod < 0)
		{
			throw new InvalidArgumentException();
		}
		this.waitForCondition = waitForCondition;
		this.conditionPeriod = conditionPeriod;
		this.workCallback = workCallback;
		this.completedCallback = completedCallback;
		this.conditionCallback = conditionCallback;
		poolCallback = new WaitCallback(RunWork);
	}

	~ConditionalTimer()
	{
		Release(false);
	}

	/// <summary>
	/// The argument is ignored; the result is true from a successful Start until OnCompleted has
	/// run the completion callback.
	/// </summary>
	internal bool IsActive(object state)
	{
		return isRunning;
	}

	internal bool Start(object state)
	{
		int lockToken = 0;
		if (isDisposed)
		{
			throw new EmptyStateException();
		}
		// Unlocked test first, then a recheck under the gate, so of two racing Starts one returns
		// true and the other false.
		if (!isRunning)
		{
			try
			{
				gate.Enter(ref lockToken);
				if (isDisposed)
				{
					throw new EmptyStateException();
				}
				if (isRunning)
				{
					return false;
				}
				isRunning = true;
				this.workFinished = false;
				this.conditionMet = false;
				this.state = state;
				if (conditionTimer != null)
				{
					conditionTimer.Dispose();
					conditionTimer = null;
				}
				conditionTimer = new CallbackTimer(new TimerCallback(OnConditionCheck), this.state,
					this.conditionPeriod, true);
				ManagedStateCleaner.Enqueue(poolCallback, this.state, ManagedStateCleaner.WorkItemFlags.dvb, StackSize);
				return true;
			}
			finally
			{
				gate.Exit(lockToken);
			}
		}
		return false;
	}

	private void RunWork(object state)
	{
		int waitCount = 0;
		if (isDisposed)
		{
			return;
		}
		try
		{
			workCallback(state);
		}
		catch (Exception)
		{
		}
		if (this.waitForCondition)
		{
			// Set before waiting so that OnConditionCheck counts a satisfied result only if the
			// work had already ended when that check began.
			this.workFinished = true;
			while (true)
			{
				if (isDisposed)
				{
					return;
				}
				if (this.conditionMet)
				{
					break;
				}
				waitCount++;
				// After every 20 passes, each ending in ThreadYielder.Wait(10), TryFire is called
				// on a local copy of the condition timer, because Release may set the field to
				// null meanwhile.
				if (waitCount == 20)
				{
					waitCount = 0;
					CallbackTimer pollTimer = conditionTimer;
					if (isDisposed || pollTimer == null)
					{
						return;
					}
					pollTimer.TryFire();
				}
				ThreadYielder.Wait(10);
			}
		}
		CallbackTimer checkTimer = conditionTimer;
		if (isDisposed || checkTimer == null)
		{
			return;
		}
		checkTimer.Pause();
		if (completionTimer != null)
		{
			completionTimer.Dispose();
			completionTimer = null;
		}
		completionTimer = new CallbackTimer(new TimerCallback(OnCompleted), this.state, 0,
			true);
	}

	private void OnCompleted(object state)
	{
		if (isDisposed)
		{
			return;
		}
		completionTimer.Pause();
		try
		{
			completedCallback(this.state);
		}
		catch (Exception)
		{
		}
		// Cleared only after the completion callback returns or throws, so Start keeps refusing
		// until then.
		isRunning = false;
	}

	private void OnConditionCheck(object state)
	{
		bool finishedBefore = false;
		bool satisfied = false;
		if (isDisposed)
		{
			return;
		}
		if (this.waitForCondition)
		{
			finishedBefore = this.workFinished;
		}
		try
		{
			conditionCallback(this.state, ref satisfied);
		}
		catch (Exception)
		{
		}
		if (this.waitForCondition && finishedBefore && satisfied)
		{
			this.conditionMet = true;
		}
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}

	private void Release(bool disposing)
	{
		if (!isDisposed)
		{
			isDisposed = true;
			if (disposing)
			{
				if (completionTimer != null)
				{
					completionTimer.Dispose();
					completionTimer = null;
				}
				if (conditionTimer != null)
				{
					conditionTimer.Dispose();
					conditionTimer = null;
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
