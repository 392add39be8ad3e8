/*
 * Node of a singly linked timer queue: CallbackWorker compares DueTime with Environment.TickCount,
 * detaches due nodes through Next, and enqueues Callback with State at Priority.
 */
using System.Threading;

internal sealed class QueuedWorkItem
{
	internal readonly WaitCallback Callback;

	internal readonly object State;

	internal readonly long DueTime;

	internal QueuedWorkItem Next;

	internal ManagedStateCleaner.QueueLevel Priority = ManagedStateCleaner.QueueLevel.Critical;

	internal QueuedWorkItem(WaitCallback callback, object state, long dueTime, ManagedStateCleaner.QueueLevel priority)
	{
		if (callback == null)
		{
			throw new InvalidArgumentException();
		}
		Callback = callback;
		State = state;
		DueTime = dueTime;
		Priority = priority;
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}
}
