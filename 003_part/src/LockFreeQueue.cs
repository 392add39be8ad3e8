/*
 * Keeps a singly linked FIFO queue of non-null items that several threads can use without locks,
 * using compare-and-swap on node links. head points to a sentinel node whose successor is the
 * oldest item, and tail points at the final node or somewhere before it. Producers first help a
 * lagging tail forward, then link their node or prebuilt chain onto the final node's null Next,
 * then try to swing tail. Consumers move head to its successor, which becomes the new sentinel, so
 * an empty queue reads as null.
 */
using System.Threading;



internal sealed class LockFreeQueue<T> where T : class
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

	private volatile Node head;

	private volatile Node tail;

	internal LockFreeQueue()
	{
		head = new Node(default(T));
		tail = head;
	}

	internal int Enqueue(T item)
	{
		Node node = null;
		Node last = null;
		Node next = null;
		SpinLimiter spinner = null;
		// Nulls are refused with 0, which keeps a null result from Dequeue or Peek meaning empty.
		if (item == null)
		{
			return 0;
		}
		node = new Node(item);
		while (true)
		{
			last = tail;
			next = last.Next;
			// Advance tail past nodes that other producers linked but have not yet swung tail to,
			// so last is the true end.
			while (next != null)
			{
				Interlocked.CompareExchange(ref tail, next, last);
				last = tail;
				next = last.Next;
			}
			if (Interlocked.CompareExchange(ref last.Next, node, null) ==
				null)
			{
				break;
			}
			if (spinner == null)
			{
				spinner = new SpinLimiter();
			}
			spinner.Spin();
		}
		// If this swing loses a race, the helper loops in later calls move tail forward instead.
		Interlocked.CompareExchange(ref tail, node, last);
		return 1;
	}

	internal int EnqueueRepeated(T item, int repeat)
	{
		Node first = null;
		Node chainEnd = null;
		Node node = null;
		Node last = null;
		Node next = null;
		SpinLimiter spinner = null;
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
		// The chain is linked privately before it is published, so one CAS appends all repeat
		// nodes together; repeat 3 adds three nodes holding the same item and returns 3.
		for (int i = 1; i < repeat; i++)
		{
			node = new Node(item);
			chainEnd.Next = node;
			chainEnd = node;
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
			if (Interlocked.CompareExchange(ref last.Next, first, null) ==
				null)
			{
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

	internal int EnqueueArray(T[] items)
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
		// An array with no nulls is read directly; otherwise nulls are compacted out, so {a, null,
		// b} becomes {a, b} and 2 is returned.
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
			last = tail;
			next = last.Next;
			while (next != null)
			{
				Interlocked.CompareExchange(ref tail, next, last);
				last = tail;
				next = last.Next;
			}
			if (Interlocked.CompareExchange(ref last.Next, first, null) ==
				null)
			{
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
		while (true)
		{
			first = head;
			next = first.Next;
			if (next == null)
			{
				return default(T);
			}
			// The removed node becomes the new sentinel, so its Value stays referenced until the
			// next removal.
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
			// Swinging head to the final node detaches everything after the old sentinel, and the
			// hops from first to last give the count taken; sentinel, a, b yields {a, b}.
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
				// Null rather than an empty array signals that nothing was queued.
				if (taken == 0)
				{
					return null;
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
		// tail equal to head means only the sentinel is left.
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
