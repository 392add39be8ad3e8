using System;
using System.Threading;

/// <summary>
/// State and entry points of the thread pool. Each of the six levels has three job slots (drained
/// in order 0, 1, 2), a jobs count, the running and idle worker counts and a stack of idle workers;
/// QueueWorker (the supervisor) numbers the levels 1..6 and WorkerThread serves them. Delayed work
/// waits in the timer list until CallbackWorker (the timer thread) hands it to the pool.
/// </summary>
internal sealed class ManagedStateCleaner
{
	/// <summary>
	/// The five named levels are the powers of two from 2^16 to 2^20, which is why the timer classes
	/// can pass High (524288) and Highest (1048576) as plain numbers. Critical and any other value
	/// go to level 1.
	/// </summary>
	internal enum QueueLevel
	{
		Critical = 0,
		Lowest = 65536,
		Low = 131072,
		Normal = 262144,
		High = 524288,
		Highest = 1048576
	}

	/// <summary>
	/// Picks the slot of a level: dvb work goes to slot 0, timer work to slot 1, anything else to 2.
	/// </summary>
	internal enum WorkItemFlags
	{
		dvb = 0,
		Timer = 1
	}

	/// <summary>
	/// Idle workers of one level, last in first out, kept in an ItemList.
	/// </summary>
	internal sealed class IdleStack
	{
		private readonly ItemList<WorkerThread> workers = new ItemList<WorkerThread>();

		internal void Push(WorkerThread worker)
		{
			workers.GetCursor().Add(worker);
		}

		internal WorkerThread Peek()
		{
			return workers.GetCursor().First();
		}

		/// <summary>
		/// A worker that another thread removes between First and RemoveCurrent is skipped, and the
		/// new first one is tried.
		/// </summary>
		internal WorkerThread Pop()
		{
			ItemList<WorkerThread>.Cursor2 cursor = workers.GetCursor();
			WorkerThread worker = cursor.First();
			while (worker != null && !cursor.RemoveCurrent())
			{
				worker = cursor.First();
			}
			return worker;
		}

		public sealed override string ToString()
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Set once by Shutdown; the supervisor and the timer thread stop and no new worker is started.
	/// </summary>
	internal static volatile int ShutdownState;

	/// <summary>
	/// Set by Shutdown: workers still take queued jobs off the queues but no longer run their
	/// callbacks.
	/// </summary>
	internal static volatile int CallbacksStopped;

	internal static readonly CriticalLock TimerLock = new CriticalLock();

	/// <summary>
	/// Delayed work, ordered by due time, under TimerLock.
	/// </summary>
	internal static QueuedWorkItem TimerQueueHead;

	// Level 1 (Critical and any other value).
	internal static readonly LockFreeQueue<CallbackState> n_slot_0 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> n_slot_1 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> n_slot_2 = new LockFreeQueue<CallbackState>();
	internal static int n_slot_0_count, n_slot_1_count, n_slot_2_count;
	internal static int QueuedCount1, LastQueuedCount1, ThreadCount1, IdleCount1;
	internal static readonly IdleStack IdleThreads1 = new IdleStack();

	// Level 2 (Highest).
	internal static readonly LockFreeQueue<CallbackState> highest_slot_0 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> highest_slot_1 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> highest_slot_2 = new LockFreeQueue<CallbackState>();
	internal static int highest_slot_0_count, highest_slot_1_count, highest_slot_2_count;
	internal static int QueuedCount2, LastQueuedCount2, ThreadCount2, IdleCount2;
	internal static readonly IdleStack IdleThreads2 = new IdleStack();

	// Level 3 (High).
	internal static readonly LockFreeQueue<CallbackState> high_slot_0 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> high_slot_1 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> high_slot_2 = new LockFreeQueue<CallbackState>();
	internal static int high_slot_0_count, high_slot_1_count, high_slot_2_count;
	internal static int QueuedCount3, LastQueuedCount3, ThreadCount3, IdleCount3;
	internal static readonly IdleStack IdleThreads3 = new IdleStack();

	// Level 4 (Normal).
	internal static readonly LockFreeQueue<CallbackState> normal_slot_0 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> normal_slot_1 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> normal_slot_2 = new LockFreeQueue<CallbackState>();
	internal static int normal_slot_0_count, normal_slot_1_count, normal_slot_2_count;
	internal static int QueuedCount4, LastQueuedCount4, ThreadCount4, IdleCount4;
	internal static readonly IdleStack IdleThreads4 = new IdleStack();

	// Level 5 (Low).
	internal static readonly LockFreeQueue<CallbackState> low_slot_0 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> low_slot_1 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> low_slot_2 = new LockFreeQueue<CallbackState>();
	internal static int low_slot_0_count, low_slot_1_count, low_slot_2_count;
	internal static int QueuedCount5, LastQueuedCount5, ThreadCount5, IdleCount5;
	internal static readonly IdleStack IdleThreads5 = new IdleStack();

	// Level 6 (Lowest).
	internal static readonly LockFreeQueue<CallbackState> lowest_slot_0 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> lowest_slot_1 = new LockFreeQueue<CallbackState>();
	internal static readonly LockFreeQueue<CallbackState> lowest_slot_2 = new LockFreeQueue<CallbackState>();
	internal static int lowest_slot_0_count, lowest_slot_1_count, lowest_slot_2_count;
	internal static int QueuedCount6, LastQueuedCount6, ThreadCount6, IdleCount6;
	internal static readonly IdleStack IdleThreads6 = new IdleStack();

	// Created last, after the state they read; both threads wait for their first Signal.
	private static readonly QueueWorker Supervisor = new QueueWorker();

	private static readonly CallbackWorker TimerThread = new CallbackWorker();

	/// <summary>
	/// Queues work to run after delay milliseconds: it waits in the timer list until the timer
	/// thread hands it to the pool at the given level.
	/// </summary>
	internal static void Enqueue(WaitCallback callback, object state, int delay, QueueLevel level)
	{
		int lockToken = 0;
		QueuedWorkItem item = new QueuedWorkItem(callback, state, (long)Environment.TickCount + delay, level);
		QueuedWorkItem previous = null;
		try
		{
			TimerLock.Enter(ref lockToken);
			// Items due at the same time keep their queueing order.
			for (QueuedWorkItem next = TimerQueueHead; next != null && next.DueTime <= item.DueTime; next = next.Next)
			{
				previous = next;
			}
			if (previous == null)
			{
				item.Next = TimerQueueHead;
				TimerQueueHead = item;
			}
			else
			{
				item.Next = previous.Next;
				previous.Next = item;
			}
		}
		finally
		{
			TimerLock.Exit(lockToken);
		}
		TimerThread.Signal();
	}

	internal static void Enqueue(WaitCallback callback, object state, WorkItemFlags flags, QueueLevel level)
	{
		EnqueueRepeated(callback, state, flags, 1, level);
	}

	/// <summary>
	/// Queues count runs of the callback at the level, then wakes the supervisor, which starts or
	/// wakes the workers.
	/// </summary>
	internal static void EnqueueRepeated(WaitCallback callback, object state, WorkItemFlags flags, int count, QueueLevel level)
	{
		CallbackState job = new CallbackState(callback, state);
		switch (level)
		{
		case QueueLevel.Highest:
			Put(job, count, flags, highest_slot_0, highest_slot_1, highest_slot_2, ref highest_slot_0_count, ref highest_slot_1_count, ref highest_slot_2_count, ref QueuedCount2);
			break;
		case QueueLevel.High:
			Put(job, count, flags, high_slot_0, high_slot_1, high_slot_2, ref high_slot_0_count, ref high_slot_1_count, ref high_slot_2_count, ref QueuedCount3);
			break;
		case QueueLevel.Normal:
			Put(job, count, flags, normal_slot_0, normal_slot_1, normal_slot_2, ref normal_slot_0_count, ref normal_slot_1_count, ref normal_slot_2_count, ref QueuedCount4);
			break;
		case QueueLevel.Low:
			Put(job, count, flags, low_slot_0, low_slot_1, low_slot_2, ref low_slot_0_count, ref low_slot_1_count, ref low_slot_2_count, ref QueuedCount5);
			break;
		case QueueLevel.Lowest:
			Put(job, count, flags, lowest_slot_0, lowest_slot_1, lowest_slot_2, ref lowest_slot_0_count, ref lowest_slot_1_count, ref lowest_slot_2_count, ref QueuedCount6);
			break;
		default:
			Put(job, count, flags, n_slot_0, n_slot_1, n_slot_2, ref n_slot_0_count, ref n_slot_1_count, ref n_slot_2_count, ref QueuedCount1);
			break;
		}
		Supervisor.Signal();
	}

	/// <summary>
	/// The jobs are queued before the counts rise, so a worker that sees a count finds its job.
	/// </summary>
	private static void Put(CallbackState job, int count, WorkItemFlags flags,
		LockFreeQueue<CallbackState> slot0, LockFreeQueue<CallbackState> slot1, LockFreeQueue<CallbackState> slot2,
		ref int slot0Count, ref int slot1Count, ref int slot2Count, ref int jobsCount)
	{
		int added = 0;
		if (flags == WorkItemFlags.dvb)
		{
			added = slot0.EnqueueRepeated(job, count);
			Interlocked.Add(ref slot0Count, added);
		}
		else if (flags == WorkItemFlags.Timer)
		{
			added = slot1.EnqueueRepeated(job, count);
			Interlocked.Add(ref slot1Count, added);
		}
		else
		{
			added = slot2.EnqueueRepeated(job, count);
			Interlocked.Add(ref slot2Count, added);
		}
		Interlocked.Add(ref jobsCount, added);
	}

	/// <summary>
	/// Called by the supervisor: nudges the timer thread when delayed work waits or a timer fired.
	/// </summary>
	internal static bool CheckPendingWork()
	{
		return TimerThread.TryRunOne();
	}

	/// <summary>
	/// Shuts the pool down: callbacks stop running, idle workers are stopped, and the supervisor and
	/// the timer thread are woken to see ShutdownState and end. Each is given a second to end before
	/// FinalCleanup.SweepWorkers sweeps the worker registry, so none is caught leaving as the sweep
	/// starts.
	/// </summary>
	internal static void Shutdown()
	{
		CallbacksStopped = 1;
		ShutdownState = 1;
		StopIdle(IdleThreads1);
		StopIdle(IdleThreads2);
		StopIdle(IdleThreads3);
		StopIdle(IdleThreads4);
		StopIdle(IdleThreads5);
		StopIdle(IdleThreads6);
		Supervisor.Signal();
		TimerThread.Signal();
		Supervisor.TryJoin(1000);
		TimerThread.TryJoin(1000);
	}

	private static void StopIdle(IdleStack idle)
	{
		WorkerThread worker = idle.Pop();
		while (worker != null)
		{
			worker.RequestStop();
			worker.Signal();
			worker.TryJoin(1000);
			worker = idle.Pop();
		}
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}
}
