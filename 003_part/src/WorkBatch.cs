/*
 * Runs a fixed number of callback invocations on the shared work queues and calls a completion
 * callback once when all have finished. Each constructor stores its callbacks, sets total and
 * remaining, then enqueues RunSingle or RunEach that many times. Every run claims tickets from
 * nextIndex until they exceed total, so each invocation happens exactly once however the queued
 * runs interleave. The first exception from any invocation is wrapped and passed to the completion
 * callback.
 */
using System;
using System.Threading;

internal sealed class WorkBatch
{
	private readonly CompletionCallback completionCallback;

	/// <summary>
	/// Counts invocations not yet finished; the call whose decrement reaches 0 is the one that
	/// calls completionCallback.
	/// </summary>
	private volatile int remaining;

	private volatile int total;

	/// <summary>
	/// Last ticket handed out; it starts at 0, so Interlocked.Increment yields tickets 1, 2, 3 and
	/// so on.
	/// </summary>
	private int nextIndex;

	private readonly CallbackState[] callbacks;

	private object completionState;

	/// <summary>
	/// Set only by the first failing invocation, through CompareExchange against null.
	/// </summary>
	private volatile Exception firstError;

	internal WorkBatch(int count, WaitCallback callback, CompletionCallback completion, object state, object completionState, ManagedStateCleaner.WorkItemFlags flags, ManagedStateCleaner.QueueLevel level)
	{
		if (count < 1)
		{
			throw new InvalidArgumentException();
		}
		if (callback == null)
		{
			throw new InvalidArgumentException();
		}
		if (completion == null)
		{
			throw new InvalidArgumentException();
		}
		completionCallback = completion;
		this.completionState = completionState;
		callbacks = new CallbackState[1];
		callbacks[0] = new CallbackState(callback, state);
		total = count;
		// All fields are set before EnqueueRepeated, since queued runs may start on other threads
		// before the constructor returns.
		remaining = count;
		ManagedStateCleaner.EnqueueRepeated(new WaitCallback(RunSingle), null, flags, count, level);
	}

	internal WorkBatch(WaitCallback callback, int countPerProcessor, CompletionCallback completion, object state, object completionState, ManagedStateCleaner.WorkItemFlags flags, ManagedStateCleaner.QueueLevel level)
	{
		if (countPerProcessor < 1)
		{
			throw new InvalidArgumentException();
		}
		if (callback == null)
		{
			throw new InvalidArgumentException();
		}
		if (completion == null)
		{
			throw new InvalidArgumentException();
		}
		// For example, 2 per processor on a 4-processor machine gives 8 invocations of the same
		// callback.
		countPerProcessor *= SpinLimiter.ProcessorCount;
		completionCallback = completion;
		this.completionState = completionState;
		callbacks = new CallbackState[1];
		callbacks[0] = new CallbackState(callback, state);
		total = countPerProcessor;
		remaining = countPerProcessor;
		ManagedStateCleaner.EnqueueRepeated(new WaitCallback(RunSingle), null, flags, countPerProcessor, level);
	}

	internal WorkBatch(WaitCallback[] callbackList, CompletionCallback completion, object state, object completionState, ManagedStateCleaner.WorkItemFlags flags, ManagedStateCleaner.QueueLevel level)
	{
		int length = 0;
		int valid = 0;
		int index = 0;
		if (callbackList == null)
		{
			throw new InvalidArgumentException();
		}
		length = callbackList.Length;
		if (length == 0)
		{
			throw new InvalidArgumentException();
		}
		// Null delegates are counted out and skipped; the rest are packed into callbacks in their
		// original order, all sharing the one state object.
		for (int i = 0; i < length; i++)
		{
			if (callbackList[i] != null)
			{
				valid++;
			}
		}
		if (valid == 0)
		{
			throw new InvalidStateException();
		}
		callbacks = new CallbackState[valid];
		for (int i = 0; i < length; i++)
		{
			if (callbackList[i] != null)
			{
				callbacks[index] = new CallbackState(callbackList[i], state);
				index++;
			}
		}
		completionCallback = completion;
		this.completionState = completionState;
		total = valid;
		remaining = valid;
		ManagedStateCleaner.EnqueueRepeated(new WaitCallback(RunEach), null, flags, valid, level);
	}

	internal WorkBatch(CallbackState[] items, CompletionCallback completion, object completionState, ManagedStateCleaner.WorkItemFlags flags, ManagedStateCleaner.QueueLevel level)
	{
		int length = 0;
		int valid = 0;
		int index = 0;
		if (items == null)
		{
			throw new InvalidArgumentException();
		}
		length = items.Length;
		if (length == 0)
		{
			throw new InvalidArgumentException();
		}
		for (int i = 0; i < length; i++)
		{
			if (items[i] != null)
			{
				valid++;
			}
		}
		if (valid == 0)
		{
			throw new InvalidStateException();
		}
		callbacks = new CallbackState[valid];
		for (int i = 0; i < length; i++)
		{
			if (items[i] != null)
			{
				// Each pair is copied into a new CallbackState, so replacing entries in the items
				// array afterwards does not affect the batch.
				callbacks[index] = new CallbackState(items[i].Callback, items[i].State);
				index++;
			}
		}
		completionCallback = completion;
		this.completionState = completionState;
		total = valid;
		remaining = valid;
		ManagedStateCleaner.EnqueueRepeated(new WaitCallback(RunEach), null, flags, valid, level);
	}

	private void RunSingle(object unused)
	{
		int ticket = 0;
		Exception error = null;
		while (true)
		{
			ticket = Interlocked.Increment(ref nextIndex);
			// For example, with total 3, tickets 1 to 3 run the callback and any later ticket
			// returns, ending that queued run.
			if (ticket > total)
			{
				return;
			}
			try
			{
				callbacks[0].Callback(callbacks[0].State);
			}
			catch (Exception ex)
			{
				// The exception is wrapped in LookupMissException; later failures are still
				// counted toward remaining, but only the first wrapped one is reported.
				error = new LookupMissException((object)ex);
				Interlocked.CompareExchange(ref firstError, error, null);
			}
			// Completion runs on whichever thread finishes the last invocation, and that thread
			// then loops once more until its next ticket exceeds total.
			if (Interlocked.Decrement(ref remaining) == 0)
			{
				completionCallback(completionState, firstError);
			}
		}
	}

	private void RunEach(object unused)
	{
		int ticket = 0;
		Exception error = null;
		while (true)
		{
			ticket = Interlocked.Increment(ref nextIndex);
			if (ticket > total)
			{
				return;
			}
			// Tickets start at 1, so subtracting one maps ticket 1 to callbacks[0] and ticket
			// total to the last entry.
			ticket--;
			try
			{
				callbacks[ticket].Callback(callbacks[ticket].State);
			}
			catch (Exception ex)
			{
				error = new LookupMissException((object)ex);
				Interlocked.CompareExchange(ref firstError, error, null);
			}
			if (Interlocked.Decrement(ref remaining) == 0)
			{
				completionCallback(completionState, firstError);
			}
		}
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}

	public delegate void CompletionCallback(object state, Exception error);
}
