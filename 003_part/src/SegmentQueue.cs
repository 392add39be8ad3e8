/*
 * Keeps a lock-free FIFO of non-null items as a linked list headed by a sentinel node, with links
 * and tail moved by compare-and-swap, plus an item count kept by compare-and-swap loops. Producers
 * raise count before linking their nodes and report through wasEmpty whether count was zero at
 * that moment. Consumers lower count only after unlinking. Because count can run ahead of the
 * linked list, Dequeue and DequeueAll that find no linked item but a nonzero count spin until the
 * pending producer links its node, instead of reporting empty.
 */
using System.Threading;



internal sealed class SegmentQueue<T> where T : class
{
	private class Node
	{
		internal volatile Node Next;

		internal readonly T Value = default(T);

		internal Node(T value)
		{
			Value = value;
		}
	}

	/// <summary>
	/// Items reserved by producers minus items unlinked by consumers; it is never less than the
	/// number of linked items.
	/// </summary>
	private volatile int count;

	private volatile Node head;

	private volatile Node tail;

	internal SegmentQueue()
	{
		head = new Node(default(T));
		tail = head;
	}

	/// <summary>
	/// wasEmpty is set only on success and is left untouched when null is refused.
	/// </summary>
	internal int Enqueue(T item, ref bool wasEmpty)
	{
		Node node = null;
		Node last = null;
		Node next = null;
		SpinLimiter spinner = null;
		int newCount = 0;
		int oldCount = 0;
		int observed = 0;
		if (item == null)
		{
			return 0;
		}
		node = new Node(item);
		while (true)
		{
			// Reserving the count before linking tells a consumer that sees no node but a nonzero
			// count that an item is on its way.
			oldCount = count;
			newCount = oldCount + 1;
			observed = Interlocked.CompareExchange(ref count, newCount, oldCount);
			if (observed == oldCount)
			{
				break;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
		while (true)
		{
			last = tail;
			next = last.Next;
			while (next != null)
			{
				Interlocked.CompareExchange(ref tail, next, last);
				last = tail;
				next = last.Next;
			}
			if (Interlocked.CompareExchange(ref last.Next, node, null) == null)
			{
				// oldCount is the value this thread's CAS replaced, so only the producer that
				// moved count off 0 gets true.
				if (oldCount == 0)
				{
					wasEmpty = true;
					break;
				}
				wasEmpty = false;
				break;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
		// A failed swing here is repaired by the helper loops in later calls.
		Interlocked.CompareExchange(ref tail, node, last);
		return 1;
	}

	internal int EnqueueRepeated(T item, int repeat, ref bool wasEmpty)
	{
		Node first = null;
		Node chainEnd = null;
		Node node = null;
		Node last = null;
		Node next = null;
		SpinLimiter spinner = null;
		int newCount = 0;
		int oldCount = 0;
		int observed = 0;
		if (item == null)
		{
			return 0;
		}
		if (repeat < 1)
		{
			return 0;
		}
		first = new Node(item);
		chainEnd = first;
		for (int i = 1; i < repeat; i++)
		{
			node = new Node(item);
			chainEnd.Next = node;
			chainEnd = node;
		}
		while (true)
		{
			oldCount = count;
			// Example: count 2 and repeat 3 give count 5 and wasEmpty false.
			newCount = oldCount + repeat;
			observed = Interlocked.CompareExchange(ref count, newCount, oldCount);
			if (observed == oldCount)
			{
				break;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
		while (true)
		{
			last = tail;
			next = last.Next;
			while (next != null)
			{
				Interlocked.CompareExchange(ref tail, next, last);
				last = tail;
				next = last.Next;
			}
			if (Interlocked.CompareExchange(ref last.Next, first,
				null) == null)
			{
				if (oldCount == 0)
				{
					wasEmpty = true;
					break;
				}
				wasEmpty = false;
				break;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
		Interlocked.CompareExchange(ref tail, chainEnd, last);
		return repeat;
	}

	internal int EnqueueArray(T[] items, ref bool wasEmpty)
	{
		Node first = null;
		Node chainEnd = null;
		Node node = null;
		Node last = null;
		Node next = null;
		T[] source = null;
		int validCount = 0;
		int length = 0;
		int index = 0;
		SpinLimiter spinner = null;
		int newCount = 0;
		int oldCount = 0;
		int observed = 0;
		if (items == null)
		{
			return 0;
		}
		length = items.Length;
		if (length == 0)
		{
			return 0;
		}
		for (int i = 0; i < length; i++)
		{
			if (items[i] != null)
			{
				validCount++;
			}
		}
		if (validCount == 0)
		{
			return 0;
		}
		// Nulls are filtered out first, so count rises by validCount; {a, null, b} adds 2.
		if (validCount == length)
		{
			source = items;
		}
		else
		{
			source = new T[validCount];
			for (int i = 0; i < length; i++)
			{
				if (items[i] != null)
				{
					source[index] = items[i];
					index++;
				}
			}
		}
		// The nodes are chained before count is raised, so the reservation covers exactly
		// validCount nodes.
		first = new Node(source[0]);
		chainEnd = first;
		for (int i = 1; i < validCount; i++)
		{
			node = new Node(source[i]);
			chainEnd.Next = node;
			chainEnd = node;
		}
		while (true)
		{
			oldCount = count;
			newCount = oldCount + validCount;
			observed = Interlocked.CompareExchange(ref count, newCount, oldCount);
			if (observed == oldCount)
			{
				break;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
		while (true)
		{
			last = tail;
			next = last.Next;
			while (next != null)
			{
				Interlocked.CompareExchange(ref tail, next, last);
				last = tail;
				next = last.Next;
			}
			if (Interlocked.CompareExchange(ref last.Next, first,
				null) == null)
			{
				if (oldCount == 0)
				{
					wasEmpty = true;
					break;
				}
				wasEmpty = false;
				break;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
		Interlocked.CompareExchange(ref tail, chainEnd, last);
		return validCount;
	}

	internal T Dequeue()
	{
		Node first = null;
		Node next = null;
		SpinLimiter spinner = null;
		int newCount = 0;
		int oldCount = 0;
		int observed = 0;
		while (true)
		{
			first = head;
			next = first.Next;
			if (next == null)
			{
				// No linked node but a nonzero count means a producer has reserved a slot without
				// linking yet, so this waits for the link instead of returning empty.
				if (count != 0)
				{
					if (spinner == null)
					{
						spinner = new SpinLimiter();
					}
					spinner.Spin();
					continue;
				}
				return default(T);
			}
			if (Interlocked.CompareExchange(ref head, next, first) == first)
			{
				break;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
		// Lowered only after the unlink succeeded, which keeps count at or above the number of
		// linked items.
		while (true)
		{
			oldCount = count;
			newCount = oldCount - 1;
			observed = Interlocked.CompareExchange(ref count, newCount, oldCount);
			if (observed == oldCount)
			{
				break;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
		return next.Value;
	}

	internal T[] DequeueAll()
	{
		Node first = null;
		Node last = null;
		Node next = null;
		Node current = null;
		T[] result = null;
		SpinLimiter spinner = null;
		int taken = 0;
		int newCount = 0;
		int oldCount = 0;
		int observed = 0;
		while (true)
		{
			first = head;
			last = tail;
			next = last.Next;
			while (next != null)
			{
				Interlocked.CompareExchange(ref tail, next, last);
				last = tail;
				next = last.Next;
			}
			// Swinging head to the final node detaches every linked item at once, and the hops
			// from first to last give taken.
			if (Interlocked.CompareExchange(ref head, last, first) == first)
			{
				current = first;
				while (true)
				{
					if (current == last)
					{
						break;
					}
					taken++;
					current = current.Next;
				}
				if (taken == 0)
				{
					// This is the same pending-producer case as in Dequeue; taken is still 0, so
					// the retry starts clean.
					if (count != 0)
					{
						if (spinner == null)
						{
							spinner = new SpinLimiter();
						}
						spinner.Spin();
						continue;
					}
					return null;
				}
				// Example: three nodes detached while count is 5 leaves count 2 for items still
				// being linked.
				while (true)
				{
					oldCount = count;
					newCount = oldCount - taken;
					observed = Interlocked.CompareExchange(ref count, newCount, oldCount);
					if (observed == oldCount)
					{
						break;
					}
					if (spinner == null)
					{
						spinner = new SpinLimiter();
					}
					spinner.Spin();
				}
				result = new T[taken];
				current = first.Next;
				for (int i = 0; i < taken; i++)
				{
					result[i] = current.Value;
					current = current.Next;
				}
				return result;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
	}

	internal T Peek()
	{
		Node first = null;
		Node next = null;
		first = head;
		next = first.Next;
		if (next != null)
		{
			return next.Value;
		}
		return default(T);
	}

	internal T PeekTail()
	{
		Node last = null;
		Node next = null;
		last = tail;
		next = last.Next;
		while (next != null)
		{
			Interlocked.CompareExchange(ref tail, next, last);
			last = tail;
			next = last.Next;
		}
		// tail equal to head means only the sentinel is left, so null is returned.
		if (last == head)
		{
			return default(T);
		}
		return last.Value;
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}
}
