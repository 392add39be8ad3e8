/*
 * Runs a dedicated worker thread that drains one priority level of the ManagedStateCleaner job
 * queues, where each level is split into three slots, each with its own counter. The constructor
 * picks the Run method for the level, and that method passes ServeQueues references to the level's
 * shared static counters, its dequeue delegates and its idle stack. ServeQueues takes jobs until
 * PickSlot finds none, then marks itself idle, pushes itself onto the idle stack and blocks in
 * WaitForSignal until woken. The shared counters are changed only through Interlocked calls, and
 * RequestStop takes effect at the next wake-up.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
internal sealed class WorkerThread:FinalCleanup
{
	internal WorkerThread(ManagedStateCleaner.QueueLevel level) 
	{
		switch (level)
		{
		case ManagedStateCleaner.QueueLevel.Lowest:
			StartThread(new System.Threading.ThreadStart(RunLowestQueue), ManagedStateCleaner.QueueLevel.Lowest, string.Empty, true, false);
			break;
		case ManagedStateCleaner.QueueLevel.Low:
			StartThread(new System.Threading.ThreadStart(RunLowQueue), ManagedStateCleaner.QueueLevel.Low, string.Empty, true, false);
			break;
		case ManagedStateCleaner.QueueLevel.Normal:
			StartThread(new System.Threading.ThreadStart(RunNormalQueue), ManagedStateCleaner.QueueLevel.Normal, string.Empty, true, false);
			break;
		case ManagedStateCleaner.QueueLevel.High:
			StartThread(new System.Threading.ThreadStart(RunHighQueue), ManagedStateCleaner.QueueLevel.High, string.Empty, true, false);
			break;
		case ManagedStateCleaner.QueueLevel.Highest:
			StartThread(new System.Threading.ThreadStart(RunHighestQueue), ManagedStateCleaner.QueueLevel.Highest, string.Empty, true, false);
			break;
		default:
			// Any unlisted level still starts a thread reported as Normal, but it serves the
			// separate n_ slot set and the counters numbered 1, not the Normal set numbered 4.
			StartThread(new System.Threading.ThreadStart(RunDefaultQueue), ManagedStateCleaner.QueueLevel.Normal, string.Empty, true, false);
			break;
		}
	}

	private void RunLowestQueue()
	{
		// Levels map to counter sets by number: Lowest 6, Low 5, Normal 4, High 3, Highest 2,
		// default 1. The three slot counters and the three dequeue delegates must be passed in the
		// same slot order.
		ServeQueues( ref ManagedStateCleaner.QueuedCount6,
			ref ManagedStateCleaner.lowest_slot_0_count, ref ManagedStateCleaner.lowest_slot_1_count, ref ManagedStateCleaner.lowest_slot_2_count,
			() => ManagedStateCleaner.lowest_slot_0.Dequeue(), () => ManagedStateCleaner.lowest_slot_1.Dequeue(), () => ManagedStateCleaner.lowest_slot_2.Dequeue(),
			ref ManagedStateCleaner.ThreadCount6, ref ManagedStateCleaner.IdleCount6,
			worker => ManagedStateCleaner.IdleThreads6.Push( worker ) );
	}

	private void RunLowQueue()
	{
		ServeQueues( ref ManagedStateCleaner.QueuedCount5,
			ref ManagedStateCleaner.low_slot_0_count, ref ManagedStateCleaner.low_slot_1_count, ref ManagedStateCleaner.low_slot_2_count,
			() => ManagedStateCleaner.low_slot_0.Dequeue(), () => ManagedStateCleaner.low_slot_1.Dequeue(), () => ManagedStateCleaner.low_slot_2.Dequeue(),
			ref ManagedStateCleaner.ThreadCount5, ref ManagedStateCleaner.IdleCount5,
			worker => ManagedStateCleaner.IdleThreads5.Push( worker ) );
	}

	private void RunNormalQueue()
	{
		ServeQueues( ref ManagedStateCleaner.QueuedCount4,
			ref ManagedStateCleaner.normal_slot_0_count, ref ManagedStateCleaner.normal_slot_1_count, ref ManagedStateCleaner.normal_slot_2_count,
			() => ManagedStateCleaner.normal_slot_0.Dequeue(), () => ManagedStateCleaner.normal_slot_1.Dequeue(), () => ManagedStateCleaner.normal_slot_2.Dequeue(),
			ref ManagedStateCleaner.ThreadCount4, ref ManagedStateCleaner.IdleCount4,
			worker => ManagedStateCleaner.IdleThreads4.Push( worker ) );
	}

	private void RunDefaultQueue()
	{
		ServeQueues( ref ManagedStateCleaner.QueuedCount1,
			ref ManagedStateCleaner.n_slot_0_count, ref ManagedStateCleaner.n_slot_1_count, ref ManagedStateCleaner.n_slot_2_count,
			() => ManagedStateCleaner.n_slot_0.Dequeue(), () => ManagedStateCleaner.n_slot_1.Dequeue(), () => ManagedStateCleaner.n_slot_2.Dequeue(),
			ref ManagedStateCleaner.ThreadCount1, ref ManagedStateCleaner.IdleCount1,
			worker => ManagedStateCleaner.IdleThreads1.Push( worker ) );
	}

	private void RunHighQueue()
	{
		ServeQueues( ref ManagedStateCleaner.QueuedCount3,
			ref ManagedStateCleaner.high_slot_0_count, ref ManagedStateCleaner.high_slot_1_count, ref ManagedStateCleaner.high_slot_2_count,
			() => ManagedStateCleaner.high_slot_0.Dequeue(), () => ManagedStateCleaner.high_slot_1.Dequeue(), () => ManagedStateCleaner.high_slot_2.Dequeue(),
			ref ManagedStateCleaner.ThreadCount3, ref ManagedStateCleaner.IdleCount3,
			worker => ManagedStateCleaner.IdleThreads3.Push( worker ) );
	}

	private void RunHighestQueue()
	{
		ServeQueues( ref ManagedStateCleaner.QueuedCount2,
			ref ManagedStateCleaner.highest_slot_0_count, ref ManagedStateCleaner.highest_slot_1_count, ref ManagedStateCleaner.highest_slot_2_count,
			() => ManagedStateCleaner.highest_slot_0.Dequeue(), () => ManagedStateCleaner.highest_slot_1.Dequeue(), () => ManagedStateCleaner.highest_slot_2.Dequeue(),
			ref ManagedStateCleaner.ThreadCount2, ref ManagedStateCleaner.IdleCount2,
			worker => ManagedStateCleaner.IdleThreads2.Push( worker ) );
	}

	// returns the first slot (0..2) that holds work, never the skipped one; -1 when there is none
	private static int PickSlot( int jobsCount, int slot0Count, int slot1Count, int slot2Count, int skip )
	{
		// A zero or negative total means no work even if a slot counter is still positive; for
		// example, jobsCount 0 with counts (1,0,0) gives -1.
		if ( jobsCount <= 0 ) return -1;
		// Slots are tried in the order 0, 1, 2. With counts (0,1,1) and skip -1 the result is 1,
		// and if slot 1 then yields nothing, skip 1 moves the pick on to 2.
		if ( skip != 0 && slot0Count > 0 ) return 0;
		if ( skip != 1 && slot1Count > 0 ) return 1;
		if ( skip != 2 && slot2Count > 0 ) return 2;
		return -1;
	}

	private void ServeQueues( ref int jobsCount, ref int slot0Count, ref int slot1Count, ref int slot2Count,
		Func<CallbackState> takeSlot0, Func<CallbackState> takeSlot1, Func<CallbackState> takeSlot2,
		ref int running, ref int free, Action<WorkerThread> announceFree )
	{
		// Priority is raised once, when the thread starts serving, not before each job.
		System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
		// The first slot is read from the counters at start, so a thread created while jobs are
		// pending begins working without waiting for a signal.
		int slot = PickSlot( jobsCount, slot0Count, slot1Count, slot2Count, -1 );
		while ( true )
		{
			while ( slot >= 0 )
			{
				// A slot counter is decremented only after a successful dequeue, so it can still
				// be positive when its queue returns null.
				CallbackState job = slot == 0 ? takeSlot0() : ( slot == 1 ? takeSlot1() : takeSlot2() );
				if ( job == null )
				{
					// On a null job the empty slot is skipped in the next pick, so its stale
					// counter does not send the thread straight back to it.
					slot = PickSlot( jobsCount, slot0Count, slot1Count, slot2Count, slot );
					continue;
				}
				// Counters drop only for jobs actually taken: the slot counter first, then the
				// level total.
				if ( slot == 0 ) System.Threading.Interlocked.Decrement( ref slot0Count );
				else if ( slot == 1 ) System.Threading.Interlocked.Decrement( ref slot1Count );
				else System.Threading.Interlocked.Decrement( ref slot2Count );
				System.Threading.Interlocked.Decrement( ref jobsCount );
				try
				{
					// When CallbacksStopped is nonzero the job is still dequeued and counted as done,
					// but its callback is not invoked.
					if ( ManagedStateCleaner.CallbacksStopped == 0 ) job.Callback.Invoke( job.State );
				}
				catch ( System.Exception ee )
				{
					// The job's counters were already decremented, so only running is adjusted
					// before the wrapped exception leaves ServeQueues.
					System.Exception _expatom = new LookupMissException( ee );
					System.Threading.Interlocked.Decrement( ref running );
					throw _expatom;
				}
				// Counts are re-read after every job, so work queued in any slot during the
				// callback is picked up without going idle.
				slot = PickSlot( jobsCount, slot0Count, slot1Count, slot2Count, -1 );
			}
			// Going idle moves this thread from the running count to the free count before it
			// announces itself.
			System.Threading.Interlocked.Increment( ref free );
			System.Threading.Interlocked.Decrement( ref running );
			while ( true )
			{
				// lastActiveTick holds Environment.TickCount, in milliseconds, from the moment the
				// thread last went idle.
				lastActiveTick = System.Environment.TickCount;
				// let the main queue know we are ready to jump into another task
				announceFree( this );
				// let the main queue decide where we are going
				WaitForSignal();
				// our task started
				System.Threading.Interlocked.Decrement( ref free );
				// The stop flag is checked only after a wake-up, so a stop requested while a job
				// runs takes effect only after the thread next idles and is signaled.
				if ( _stop_requested == 1 ) return;
				slot = PickSlot( jobsCount, slot0Count, slot1Count, slot2Count, -1 );
				if ( slot >= 0 )
				{
					System.Threading.Interlocked.Increment( ref running );
					break;
				}
				// A wake-up with no pending work puts the thread back in the free count and, on
				// the next pass, back on the idle stack.
				System.Threading.Interlocked.Increment( ref free );
			}
		}
	}

	internal void RequestStop()
	{
		// Setting the flag does not wake the thread; it is seen only when WaitForSignal returns.
		System.Threading.Interlocked.Exchange( ref _stop_requested, 1 );
	}

	/// <summary>
	/// Stays -1 until the thread first goes idle.
	/// </summary>
	internal int lastActiveTick = -1;

	/// <summary>
	/// volatile so the serving loop reads the value written by RequestStop from another thread.
	/// </summary>
	private volatile int _stop_requested;
}
