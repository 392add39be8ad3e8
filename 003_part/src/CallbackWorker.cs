/*
 * Runs a highest-priority thread that moves due items from ManagedStateCleaner's shared timer
 * queue into the work queues, and calls CallbackTimer.FireDueTimers periodically or when idle.
 * TryRunOne checks the same two sources from another thread and wakes this one with Signal when
 * either has work.
 */
using System;
using System.Threading;

internal sealed class CallbackWorker : FinalCleanup
{
	internal CallbackWorker()
	{
		StartThread(new ThreadStart(Run), ManagedStateCleaner.QueueLevel.Critical, string.Empty, false, false);
	}

	internal bool TryRunOne()
	{
		int lockToken = 0;
		QueuedWorkItem head = null;
		try
		{
			ManagedStateCleaner.TimerLock.Enter(ref lockToken);
			head = ManagedStateCleaner.TimerQueueHead;
		}
		finally
		{
			ManagedStateCleaner.TimerLock.Exit(lockToken);
		}
		// A non-empty timer queue, or any timer fired by this call, wakes the thread and reports
		// true.
		if (head != null)
		{
			Signal();
			return true;
		}
		if (CallbackTimer.FireDueTimers())
		{
			Signal();
			return true;
		}
		return false;
	}

	private void Run()
	{
		long now = 0L;
		int lockToken = 0;
		QueuedWorkItem item = null;
		QueuedWorkItem lastDue = null;
		bool found = false;
		int idleRounds = 0;
		// Starts at -1 so the increment at the top of the first pass makes it 0.
		int cycles = -1;
		Thread.CurrentThread.Priority = ThreadPriority.Highest;
		try
		{
			while (ManagedStateCleaner.ShutdownState == 0)
			{
				now = Environment.TickCount;
				cycles++;
				try
				{
					ManagedStateCleaner.TimerLock.Enter(ref lockToken);
					item = ManagedStateCleaner.TimerQueueHead;
					if (item != null)
					{
						idleRounds = 0;
						// The scan stops at the first item not yet due, leaving that item and
						// everything after it in the queue.
						for (; item != null; item = item.Next)
						{
							if (now < item.DueTime)
							{
								break;
							}
							found = true;
							lastDue = item;
						}
						if (found)
						{
							// The due prefix from the old head through lastDue is cut off under
							// the lock; nulling lastDue.Next ends the detached chain there.
							item = ManagedStateCleaner.TimerQueueHead;
							ManagedStateCleaner.TimerQueueHead = lastDue.Next;
							lastDue.Next = null;
							lastDue = null;
						}
					}
				}
				finally
				{
					ManagedStateCleaner.TimerLock.Exit(lockToken);
				}
				if (found)
				{
					// Items are enqueued after the lock is released, in queue order, each at its
					// own Priority.
					while (item != null)
					{
						ManagedStateCleaner.Enqueue(item.Callback, item.State, ManagedStateCleaner.WorkItemFlags.Timer, item.Priority);
						item = item.Next;
					}
					found = false;
					// cycles counts passes, so more than 120 since its last reset fire due timers
					// on both the busy and the idle path.
					if (cycles > 120)
					{
						cycles = 0;
						CallbackTimer.FireDueTimers();
					}
					continue;
				}
				idleRounds++;
				// Every 20th idle pass fires due timers; if any fired the loop repeats at once,
				// otherwise the thread blocks on WaitForSignal.
				if (idleRounds == 20)
				{
					idleRounds = 0;
					if (CallbackTimer.FireDueTimers())
					{
						cycles = 0;
					}
					else
					{
						WaitForSignal();
					}
				}
				else
				{
					if (cycles > 120)
					{
						cycles = 0;
						idleRounds = 0;
						if (CallbackTimer.FireDueTimers())
						{
							continue;
						}
					}
					ThreadYielder.Wait(20);
				}
			}
		}
		catch (Exception)
		{
		}
	}
}
