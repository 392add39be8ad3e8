/*
 * Runs one high-priority supervisor thread that, on every pass, visits six work levels in the
 * order Critical, Highest, High, Normal, Low, Lowest and adjusts each level's worker threads from
 * shared counters in ManagedStateCleaner. For a level with queued items it wakes idle workers or
 * constructs new WorkerThread objects, bounded per pass by the processor count and per level by
 * 500 running plus idle workers. For a level with nothing queued it stops workers that have been
 * idle longer than 20000 ms. After the six levels it either blocks on WaitForSignal or sleeps 200
 * ms. The loop runs while ShutdownState is 0, and any exception ends it silently.
 */
using System;
using System.Threading;

/// <summary>
/// Each level N from 1 to 6 has its own IdleCountN, QueuedCountN, ThreadCountN, LastQueuedCountN
/// and IdleThreadsN stack in ManagedStateCleaner; the six blocks in Run are identical apart from
/// those fields and the QueueLevel given to new WorkerThread objects.
/// </summary>
internal sealed class QueueWorker : FinalCleanup
{
	/// <summary>
	/// Starts the supervisor thread through StartThread as soon as the object is constructed, at
	/// the Critical level with an empty name.
	/// </summary>
	internal QueueWorker()
	{
		StartThread(new ThreadStart(Run), ManagedStateCleaner.QueueLevel.Critical, string.Empty, false, false);
	}

	/// <summary>
	/// Each loop iteration is one pass; busy records whether any level had running threads, queued
	/// items or idle workers, and decides between blocking and a 200 ms sleep at the end of the
	/// pass.
	/// </summary>
	private void Run()
	{
		int currentTickCount = 0;
		WorkerThread worker = null;
		WorkerThread popped = null;
		int drained = 0;
		int lastQueued = 0;
		int idle = 0;
		int threads = 0;
		int queued = 0;
		bool busy = false;
		int rounds = 0;
		bool putBack = false;
		// Set once before the loop, so every pass runs at the highest managed thread priority.
		Thread.CurrentThread.Priority = ThreadPriority.Highest;
		try
		{
			while (ManagedStateCleaner.ShutdownState == 0)
			{
				// Per-pass state is cleared here; rounds is not, because it counts passes across
				// iterations toward the periodic CheckPendingWork call.
				currentTickCount = 0;
				worker = null;
				drained = 0;
				lastQueued = 0;
				busy = false;
				// Level 1 (Critical) counters are read once as a snapshot; other threads may
				// change them while this block acts, so later Pop calls can find fewer idle
				// workers than idle says.
				idle = ManagedStateCleaner.IdleCount1;
				queued = ManagedStateCleaner.QueuedCount1;
				threads = ManagedStateCleaner.ThreadCount1;
				if (threads > 0)
				{
					busy = true;
				}
				// A level with neither queued items nor idle workers is skipped entirely, so
				// LastQueuedCount1 stays unchanged until the level becomes active again.
				if (queued > 0 || idle > 0)
				{
					// The previous pass's queue length is swapped for the current one, so drained
					// below measures how far the queue shrank since the last pass that looked at
					// this level.
					lastQueued = ManagedStateCleaner.LastQueuedCount1;
					ManagedStateCleaner.LastQueuedCount1 = queued;
					busy = true;
					if (queued > 0)
					{
						// For example, 10 queued last pass and 4 now give drained 6; a queue that
						// grew from 2 to 7 gives -5, which always passes the processor-count test
						// below.
						drained = lastQueued - queued;
						// With no running worker at all, exactly one is provided: an idle one is
						// woken if the stack yields one, otherwise a new WorkerThread is
						// constructed.
						if (threads == 0)
						{
							if (idle > 0)
							{
								// Pop can return null even though idle was positive, because the
								// snapshot may be stale; that case falls through to constructing a
								// worker.
								worker = ManagedStateCleaner.IdleThreads1.Pop();
								if (worker != null)
								{
									worker.Signal();
								}
								else
								{
									// ShutdownState 1 ends Run before any new thread is
									// constructed; the loop condition only tests for 0, so this
									// catches a shutdown that begins mid-pass.
									if (ManagedStateCleaner.ShutdownState == 1)
									{
										return;
									}
									try
									{
										// ThreadCount1 is raised before the constructor runs and
										// lowered again if it throws, so the count covers the new
										// worker from the start and never keeps one that was not
										// created.
										Interlocked.Increment(ref ManagedStateCleaner.ThreadCount1);
										worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Critical);
									}
									catch (Exception)
									{
										Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount1);
									}
								}
							}
							else
							{
								if (ManagedStateCleaner.ShutdownState == 1)
								{
									return;
								}
								try
								{
									Interlocked.Increment(ref ManagedStateCleaner.ThreadCount1);
									worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Critical);
								}
								catch (Exception)
								{
									Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount1);
								}
							}
						}
						else if (threads > 0)
						{
							// For example, with 4 processors, a drop from 12 queued to 6 gives
							// drained 6 and adds nothing in this pass; a drop from 12 to 10 gives
							// 2 and continues.
							if (threads + idle < 500 && drained < SpinLimiter.ProcessorCount)
							{
								// The queue length is re-read because workers may have taken items
								// since the snapshot; if it has reached zero nothing is woken or
								// created.
								queued = ManagedStateCleaner.QueuedCount1;
								if (queued > 0)
								{
									// Idle workers are used instead of new threads: up to
									// min(queued, ProcessorCount) of them are popped and
									// signalled, stopping early when the stack runs empty.
									if (idle > 0)
									{
										// For example, 3 queued on 8 processors wakes at most 3
										// workers, while 20 queued wakes at most 8.
										if (queued < SpinLimiter.ProcessorCount)
										{
											for (int i = 0; i < queued; i++)
											{
												worker = ManagedStateCleaner.IdleThreads1.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
										else
										{
											for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
											{
												worker = ManagedStateCleaner.IdleThreads1.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
									}
									else if (queued < SpinLimiter.ProcessorCount)
									{
										for (int i = 0; i < queued; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount1);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Critical);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount1);
											}
										}
									}
									else
									{
										// A queue at least as long as the processor count gets
										// exactly ProcessorCount construction attempts in this
										// pass; any further growth is handled in later passes.
										for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount1);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Critical);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount1);
											}
										}
									}
								}
							}
						}
						else
						{
							// Reached only when ThreadCount1 is negative; the exception leaves the
							// loop through the outer catch, which ends Run.
							throw new InvalidStateException();
						}
					}
					else
					{
						// Empty queue with idle workers: workers are retired from the top of the
						// stack while the top one has been idle longer than 20000 ms.
						currentTickCount = Environment.TickCount;
						putBack = false;
						while (true)
						{
							worker = ManagedStateCleaner.IdleThreads1.Peek();
							// For example, at tick 100000 a worker last active at 75000 has waited
							// 25000 ms and is stopped, while one last active at 85000 stays and
							// ends the loop.
							if (worker == null || currentTickCount - worker.lastActiveTick <= 20000)
							{
								break;
							}
							popped = ManagedStateCleaner.IdleThreads1.Pop();
							// Another thread changed the stack between Peek and Pop; the popped
							// worker, if any, is not the one checked, so it is pushed back instead
							// of stopped.
							if (worker != popped)
							{
								putBack = popped != null;
								break;
							}
							// RequestStop precedes Signal, so the woken worker runs with the stop
							// already requested; it is not pushed back, which leaves it off the
							// idle stack.
							worker.RequestStop();
							worker.Signal();
						}
						if (putBack)
						{
							// The pushed-back worker gets a fresh activity tick, so it will not
							// pass the 20000 ms test again until that much time has gone by.
							popped.lastActiveTick = Environment.TickCount;
							ManagedStateCleaner.IdleThreads1.Push(popped);
						}
					}
				}
				// Level 2 (Highest) repeats the level 1 steps with the ...2 counters, IdleThreads2
				// and QueueLevel.Highest; busy stays true if level 1 already set it.
				idle = ManagedStateCleaner.IdleCount2;
				queued = ManagedStateCleaner.QueuedCount2;
				threads = ManagedStateCleaner.ThreadCount2;
				if (threads > 0)
				{
					busy = true;
				}
				if (queued > 0 || idle > 0)
				{
					lastQueued = ManagedStateCleaner.LastQueuedCount2;
					ManagedStateCleaner.LastQueuedCount2 = queued;
					busy = true;
					if (queued > 0)
					{
						drained = lastQueued - queued;
						// No running Highest worker: one idle worker is woken or, failing that,
						// one new thread is constructed, never more than one in a single pass.
						if (threads == 0)
						{
							if (idle > 0)
							{
								worker = ManagedStateCleaner.IdleThreads2.Pop();
								if (worker != null)
								{
									worker.Signal();
								}
								else
								{
									if (ManagedStateCleaner.ShutdownState == 1)
									{
										return;
									}
									try
									{
										// The increment and its undo target ThreadCount2, the
										// counter for the level the new worker is created for.
										Interlocked.Increment(ref ManagedStateCleaner.ThreadCount2);
										worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Highest);
									}
									catch (Exception)
									{
										Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount2);
									}
								}
							}
							else
							{
								if (ManagedStateCleaner.ShutdownState == 1)
								{
									return;
								}
								try
								{
									Interlocked.Increment(ref ManagedStateCleaner.ThreadCount2);
									worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Highest);
								}
								catch (Exception)
								{
									Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount2);
								}
							}
						}
						else if (threads > 0)
						{
							// The 500 limit counts running and idle Highest workers together, from
							// this pass's snapshot, not totals across levels.
							if (threads + idle < 500 && drained < SpinLimiter.ProcessorCount)
							{
								queued = ManagedStateCleaner.QueuedCount2;
								if (queued > 0)
								{
									if (idle > 0)
									{
										if (queued < SpinLimiter.ProcessorCount)
										{
											for (int i = 0; i < queued; i++)
											{
												worker = ManagedStateCleaner.IdleThreads2.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
										else
										{
											for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
											{
												worker = ManagedStateCleaner.IdleThreads2.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
									}
									else if (queued < SpinLimiter.ProcessorCount)
									{
										for (int i = 0; i < queued; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount2);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Highest);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount2);
											}
										}
									}
									else
									{
										for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount2);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Highest);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount2);
											}
										}
									}
								}
							}
						}
						else
						{
							throw new InvalidStateException();
						}
					}
					else
					{
						currentTickCount = Environment.TickCount;
						putBack = false;
						while (true)
						{
							// Retirement checks only the top of IdleThreads2, so it stops at the
							// first worker idle 20000 ms or less even if deeper workers have
							// waited longer.
							worker = ManagedStateCleaner.IdleThreads2.Peek();
							if (worker == null || currentTickCount - worker.lastActiveTick <= 20000)
							{
								break;
							}
							popped = ManagedStateCleaner.IdleThreads2.Pop();
							// The Peek/Pop mismatch rule described for level 1 applies here: a
							// different popped worker is pushed back rather than stopped.
							if (worker != popped)
							{
								putBack = popped != null;
								break;
							}
							worker.RequestStop();
							worker.Signal();
						}
						if (putBack)
						{
							popped.lastActiveTick = Environment.TickCount;
							ManagedStateCleaner.IdleThreads2.Push(popped);
						}
					}
				}
				// Level 3 (High) uses the ...3 counters and IdleThreads3; its decisions depend
				// only on its own counters, not on what the higher levels did in this pass.
				idle = ManagedStateCleaner.IdleCount3;
				queued = ManagedStateCleaner.QueuedCount3;
				threads = ManagedStateCleaner.ThreadCount3;
				if (threads > 0)
				{
					busy = true;
				}
				if (queued > 0 || idle > 0)
				{
					lastQueued = ManagedStateCleaner.LastQueuedCount3;
					ManagedStateCleaner.LastQueuedCount3 = queued;
					busy = true;
					if (queued > 0)
					{
						// drained is recomputed from LastQueuedCount3, so the value left by level
						// 2 is never used for this level.
						drained = lastQueued - queued;
						if (threads == 0)
						{
							if (idle > 0)
							{
								worker = ManagedStateCleaner.IdleThreads3.Pop();
								if (worker != null)
								{
									worker.Signal();
								}
								else
								{
									if (ManagedStateCleaner.ShutdownState == 1)
									{
										return;
									}
									try
									{
										Interlocked.Increment(ref ManagedStateCleaner.ThreadCount3);
										// New workers for this level are constructed with
										// QueueLevel.High and counted in ThreadCount3.
										worker = new WorkerThread(ManagedStateCleaner.QueueLevel.High);
									}
									catch (Exception)
									{
										Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount3);
									}
								}
							}
							else
							{
								if (ManagedStateCleaner.ShutdownState == 1)
								{
									return;
								}
								try
								{
									Interlocked.Increment(ref ManagedStateCleaner.ThreadCount3);
									worker = new WorkerThread(ManagedStateCleaner.QueueLevel.High);
								}
								catch (Exception)
								{
									Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount3);
								}
							}
						}
						else if (threads > 0)
						{
							// When the 500 cap or the drained test fails, this level gets neither
							// woken nor new workers in this pass, even with items queued.
							if (threads + idle < 500 && drained < SpinLimiter.ProcessorCount)
							{
								queued = ManagedStateCleaner.QueuedCount3;
								if (queued > 0)
								{
									if (idle > 0)
									{
										if (queued < SpinLimiter.ProcessorCount)
										{
											for (int i = 0; i < queued; i++)
											{
												worker = ManagedStateCleaner.IdleThreads3.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
										else
										{
											for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
											{
												worker = ManagedStateCleaner.IdleThreads3.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
									}
									else if (queued < SpinLimiter.ProcessorCount)
									{
										for (int i = 0; i < queued; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount3);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.High);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount3);
											}
										}
									}
									else
									{
										for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount3);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.High);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount3);
											}
										}
									}
								}
							}
						}
						else
						{
							throw new InvalidStateException();
						}
					}
					else
					{
						// The tick for the idle test is taken once per level, so every worker
						// retired here is measured against the same moment.
						currentTickCount = Environment.TickCount;
						putBack = false;
						while (true)
						{
							worker = ManagedStateCleaner.IdleThreads3.Peek();
							if (worker == null || currentTickCount - worker.lastActiveTick <= 20000)
							{
								break;
							}
							popped = ManagedStateCleaner.IdleThreads3.Pop();
							if (worker != popped)
							{
								putBack = popped != null;
								break;
							}
							worker.RequestStop();
							worker.Signal();
						}
						if (putBack)
						{
							popped.lastActiveTick = Environment.TickCount;
							ManagedStateCleaner.IdleThreads3.Push(popped);
						}
					}
				}
				// Level 4 (Normal) follows the same steps with the ...4 counters, IdleThreads4 and
				// QueueLevel.Normal.
				idle = ManagedStateCleaner.IdleCount4;
				queued = ManagedStateCleaner.QueuedCount4;
				threads = ManagedStateCleaner.ThreadCount4;
				if (threads > 0)
				{
					busy = true;
				}
				if (queued > 0 || idle > 0)
				{
					lastQueued = ManagedStateCleaner.LastQueuedCount4;
					ManagedStateCleaner.LastQueuedCount4 = queued;
					busy = true;
					if (queued > 0)
					{
						// A steady queue gives drained 0, so with running workers and room under
						// 500, more are woken or created on every pass while items remain.
						drained = lastQueued - queued;
						if (threads == 0)
						{
							if (idle > 0)
							{
								worker = ManagedStateCleaner.IdleThreads4.Pop();
								if (worker != null)
								{
									worker.Signal();
								}
								else
								{
									if (ManagedStateCleaner.ShutdownState == 1)
									{
										return;
									}
									try
									{
										Interlocked.Increment(ref ManagedStateCleaner.ThreadCount4);
										worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Normal);
									}
									catch (Exception)
									{
										Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount4);
									}
								}
							}
							else
							{
								if (ManagedStateCleaner.ShutdownState == 1)
								{
									return;
								}
								try
								{
									Interlocked.Increment(ref ManagedStateCleaner.ThreadCount4);
									worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Normal);
								}
								catch (Exception)
								{
									Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount4);
								}
							}
						}
						else if (threads > 0)
						{
							if (threads + idle < 500 && drained < SpinLimiter.ProcessorCount)
							{
								queued = ManagedStateCleaner.QueuedCount4;
								if (queued > 0)
								{
									if (idle > 0)
									{
										// Idle Normal workers are woken instead of creating
										// threads whenever the snapshot shows any, even if fewer
										// can be popped than are queued.
										if (queued < SpinLimiter.ProcessorCount)
										{
											for (int i = 0; i < queued; i++)
											{
												worker = ManagedStateCleaner.IdleThreads4.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
										else
										{
											for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
											{
												worker = ManagedStateCleaner.IdleThreads4.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
									}
									else if (queued < SpinLimiter.ProcessorCount)
									{
										for (int i = 0; i < queued; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount4);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Normal);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount4);
											}
										}
									}
									else
									{
										for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount4);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Normal);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount4);
											}
										}
									}
								}
							}
						}
						else
						{
							throw new InvalidStateException();
						}
					}
					else
					{
						currentTickCount = Environment.TickCount;
						putBack = false;
						while (true)
						{
							worker = ManagedStateCleaner.IdleThreads4.Peek();
							if (worker == null || currentTickCount - worker.lastActiveTick <= 20000)
							{
								break;
							}
							popped = ManagedStateCleaner.IdleThreads4.Pop();
							if (worker != popped)
							{
								putBack = popped != null;
								break;
							}
							worker.RequestStop();
							worker.Signal();
						}
						if (putBack)
						{
							popped.lastActiveTick = Environment.TickCount;
							ManagedStateCleaner.IdleThreads4.Push(popped);
						}
					}
				}
				// Level 5 (Low) is handled with the ...5 counters, IdleThreads5 and
				// QueueLevel.Low, after the four higher levels of the same pass.
				idle = ManagedStateCleaner.IdleCount5;
				queued = ManagedStateCleaner.QueuedCount5;
				threads = ManagedStateCleaner.ThreadCount5;
				if (threads > 0)
				{
					busy = true;
				}
				if (queued > 0 || idle > 0)
				{
					lastQueued = ManagedStateCleaner.LastQueuedCount5;
					ManagedStateCleaner.LastQueuedCount5 = queued;
					busy = true;
					if (queued > 0)
					{
						drained = lastQueued - queued;
						if (threads == 0)
						{
							if (idle > 0)
							{
								worker = ManagedStateCleaner.IdleThreads5.Pop();
								if (worker != null)
								{
									worker.Signal();
								}
								else
								{
									// A shutdown seen before a construction returns from Run at
									// once, leaving Lowest unvisited in this pass.
									if (ManagedStateCleaner.ShutdownState == 1)
									{
										return;
									}
									try
									{
										Interlocked.Increment(ref ManagedStateCleaner.ThreadCount5);
										worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Low);
									}
									catch (Exception)
									{
										Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount5);
									}
								}
							}
							else
							{
								if (ManagedStateCleaner.ShutdownState == 1)
								{
									return;
								}
								try
								{
									Interlocked.Increment(ref ManagedStateCleaner.ThreadCount5);
									worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Low);
								}
								catch (Exception)
								{
									Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount5);
								}
							}
						}
						else if (threads > 0)
						{
							if (threads + idle < 500 && drained < SpinLimiter.ProcessorCount)
							{
								queued = ManagedStateCleaner.QueuedCount5;
								if (queued > 0)
								{
									if (idle > 0)
									{
										if (queued < SpinLimiter.ProcessorCount)
										{
											for (int i = 0; i < queued; i++)
											{
												worker = ManagedStateCleaner.IdleThreads5.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
										else
										{
											for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
											{
												worker = ManagedStateCleaner.IdleThreads5.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
									}
									else if (queued < SpinLimiter.ProcessorCount)
									{
										for (int i = 0; i < queued; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount5);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Low);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount5);
											}
										}
									}
									else
									{
										for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount5);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Low);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount5);
											}
										}
									}
								}
							}
						}
						else
						{
							throw new InvalidStateException();
						}
					}
					else
					{
						// Low workers are retired under the same 20000 ms limit as every other
						// level.
						currentTickCount = Environment.TickCount;
						putBack = false;
						while (true)
						{
							worker = ManagedStateCleaner.IdleThreads5.Peek();
							if (worker == null || currentTickCount - worker.lastActiveTick <= 20000)
							{
								break;
							}
							popped = ManagedStateCleaner.IdleThreads5.Pop();
							if (worker != popped)
							{
								putBack = popped != null;
								break;
							}
							worker.RequestStop();
							worker.Signal();
						}
						if (putBack)
						{
							popped.lastActiveTick = Environment.TickCount;
							ManagedStateCleaner.IdleThreads5.Push(popped);
						}
					}
				}
				// Level 6 (Lowest) is the last level visited, with the ...6 counters, IdleThreads6
				// and QueueLevel.Lowest.
				idle = ManagedStateCleaner.IdleCount6;
				queued = ManagedStateCleaner.QueuedCount6;
				threads = ManagedStateCleaner.ThreadCount6;
				if (threads > 0)
				{
					busy = true;
				}
				if (queued > 0 || idle > 0)
				{
					lastQueued = ManagedStateCleaner.LastQueuedCount6;
					ManagedStateCleaner.LastQueuedCount6 = queued;
					busy = true;
					if (queued > 0)
					{
						drained = lastQueued - queued;
						if (threads == 0)
						{
							if (idle > 0)
							{
								worker = ManagedStateCleaner.IdleThreads6.Pop();
								if (worker != null)
								{
									worker.Signal();
								}
								else
								{
									if (ManagedStateCleaner.ShutdownState == 1)
									{
										return;
									}
									try
									{
										Interlocked.Increment(ref ManagedStateCleaner.ThreadCount6);
										worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Lowest);
									}
									catch (Exception)
									{
										Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount6);
									}
								}
							}
							else
							{
								if (ManagedStateCleaner.ShutdownState == 1)
								{
									return;
								}
								try
								{
									Interlocked.Increment(ref ManagedStateCleaner.ThreadCount6);
									worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Lowest);
								}
								catch (Exception)
								{
									Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount6);
								}
							}
						}
						else if (threads > 0)
						{
							if (threads + idle < 500 && drained < SpinLimiter.ProcessorCount)
							{
								queued = ManagedStateCleaner.QueuedCount6;
								if (queued > 0)
								{
									if (idle > 0)
									{
										if (queued < SpinLimiter.ProcessorCount)
										{
											for (int i = 0; i < queued; i++)
											{
												worker = ManagedStateCleaner.IdleThreads6.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
										else
										{
											for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
											{
												worker = ManagedStateCleaner.IdleThreads6.Pop();
												if (worker == null)
												{
													break;
												}
												worker.Signal();
											}
										}
									}
									else if (queued < SpinLimiter.ProcessorCount)
									{
										for (int i = 0; i < queued; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount6);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Lowest);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount6);
											}
										}
									}
									else
									{
										// A failed constructor call is absorbed after undoing
										// ThreadCount6, and the loop still tries the remaining
										// constructions.
										for (int i = 0; i < SpinLimiter.ProcessorCount; i++)
										{
											if (ManagedStateCleaner.ShutdownState == 1)
											{
												return;
											}
											try
											{
												Interlocked.Increment(ref ManagedStateCleaner.ThreadCount6);
												worker = new WorkerThread(ManagedStateCleaner.QueueLevel.Lowest);
											}
											catch (Exception)
											{
												Interlocked.Decrement(ref ManagedStateCleaner.ThreadCount6);
											}
										}
									}
								}
							}
						}
						else
						{
							throw new InvalidStateException();
						}
					}
					else
					{
						currentTickCount = Environment.TickCount;
						putBack = false;
						while (true)
						{
							worker = ManagedStateCleaner.IdleThreads6.Peek();
							if (worker == null || currentTickCount - worker.lastActiveTick <= 20000)
							{
								break;
							}
							popped = ManagedStateCleaner.IdleThreads6.Pop();
							if (worker != popped)
							{
								putBack = popped != null;
								break;
							}
							worker.RequestStop();
							worker.Signal();
						}
						if (putBack)
						{
							popped.lastActiveTick = Environment.TickCount;
							ManagedStateCleaner.IdleThreads6.Push(popped);
						}
					}
				}
				// rounds counts passes; every 25th pass calls CheckPendingWork even if some level
				// was busy, and a true result keeps busy set.
				rounds++;
				if (rounds >= 25)
				{
					rounds = 0;
					if (ManagedStateCleaner.CheckPendingWork())
					{
						busy = true;
					}
				}
				// A pass with nothing found checks for pending work immediately and restarts the
				// 25-pass count, so the periodic check is measured from the last check.
				if (!busy)
				{
					rounds = 0;
					if (ManagedStateCleaner.CheckPendingWork())
					{
						busy = true;
					}
				}
				// Only a pass where nothing at all was found blocks on WaitForSignal; after waking
				// it checks pending work once and starts a new pass. A busy pass sleeps 200 ms
				// instead, which bounds how often the counters are re-read.
				if (!busy)
				{
					WaitForSignal();
					ManagedStateCleaner.CheckPendingWork();
				}
				else
				{
					ThreadYielder.Wait(200);
				}
			}
		}
		catch (Exception)
		{
		}
	}
}
