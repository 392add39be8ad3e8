/*
 * Holds a fixed pair of a non-null WaitCallback and its state object; WorkBatch keeps its
 * callbacks in these pairs and invokes Callback(State).
 */
using System.Threading;

internal sealed class CallbackState
{
	internal readonly WaitCallback Callback;

	internal readonly object State;

	internal CallbackState(WaitCallback callback, object state)
	{
		if (callback == null)
		{
			throw new InvalidArgumentException();
		}
		Callback = callback;
		State = state;
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}
}
