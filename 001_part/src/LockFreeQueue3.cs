/*
 * Keeps a first-in, first-out queue of PooledBuffer items as a singly linked chain behind a
 * sentinel node. Producers link new nodes at the tail; consumers move head forward, and the
 * successor of the removed sentinel becomes the new sentinel. Reference swaps go through a private
 * CompareExchange that holds a static SpinLock shared by every queue instance, while count is
 * updated with Interlocked. Enqueue methods raise count before linking their nodes, so a consumer
 * that finds no node while count is nonzero waits instead of reporting empty. Tail may lag behind
 * the real end, and each method that reads it first advances it along Next links.
 */
using System.Runtime.CompilerServices;
using System.Threading;

internal sealed class LockFreeQueue3
{
	private class QueueNode
	{
		internal readonly PooledBuffer Item;

		internal QueueNode Next;

		public QueueNode(PooledBuffer item)
		{
			this.Item = item;
		}
	}

	/// <summary>
	/// Static, so one lock serializes the CompareExchange calls of all LockFreeQueue3 instances.
	/// </summary>
	private static SpinLock swapLock = new SpinLock();

	/// <summary>
	/// Counts items claimed by enqueuers and not yet taken. It can exceed the number of linked
	/// nodes while an enqueue is between its two steps.
	/// </summary>
	private int count;

	private QueueNode head;

	private QueueNode tail;

	public LockFreeQueue3()
	{
		this.head = new QueueNode(null);
		this.tail = this.head;
	}

	/// <summary>
	/// Under swapLock, sets location to value only when it still holds comparand, and returns what
	/// it held. Callers treat a return equal to comparand as success.
	/// </summary>
	private static QueueNode CompareExchange(ref QueueNode location, QueueNode value, QueueNode comparand)
	{
		int token = 0;
		QueueNode result = null;
		try
		{
			swapLock.Acquire(ref token);
			result = location;
			if (location == comparand)
			{
				location = value;
			}
		}
		finally
		{
			swapLock.Release(token);
		}
		return result;
	}

	/// <summary>
	/// Adds one item and returns 1, or returns 0 for null without touching wasEmpty. wasEmpty
	/// becomes true when count was 0 just before this call claimed its slot.
	/// </summary>
	public int Enqueue(PooledBuffer item, ref bool wasEmpty)
	{
		QueueNode node = null;
		QueueNode last = null;
		QueueNode next = null;
		SpinBackoff backoff = null;
		int newCount = 0;
		int oldCount = 0;
		int seen = 0;
		if (item == null)
		{
			return 0;
		}
		node = new QueueNode(item);
		while (true)
		{
			// Count is raised before the node is linked. Dequeue and DequeueAll rely on this order
			// to wait rather than report empty.
			oldCount = this.count;
			newCount = oldCount + 1;
			seen = Interlocked.CompareExchange(ref this.count, newCount, oldCount);
			if (seen == oldCount)
			{
				break;
			}
			if (backoff == null)
			{
				backoff = new SpinBackoff();
			}
			backoff.eai();
		}
		while (true)
		{
			last = this.tail;
			next = last.Next;
			// Moves a lagging tail to the real end before trying to link, so the link targets a
			// node whose Next was null when read.
			while (next != null)
			{
				LockFreeQueue3.CompareExchange(ref this.tail, next, last);
				last = this.tail;
				next = last.Next;
			}
			// Succeeds only if last is still the end. Otherwise another enqueuer linked first, and
			// the loop retries from the tail.
			if (LockFreeQueue3.CompareExchange(ref last.Next, node, null) == null)
			{
				if (oldCount == 0)
				{
					wasEmpty = true;
					break;
				}
				wasEmpty = false;
				break;
			}
			if (backoff == null)
			{
				backoff = new SpinBackoff();
			}
			backoff.eai();
		}
		// Moves tail to the new node unless another thread already moved it past last. In that
		// case, any later caller that walks tail closes the gap.
		LockFreeQueue3.CompareExchange(ref this.tail, node, last);
		return 1;
	}

	/// <summary>
	/// Links copies nodes, all referencing the same item, as one chain with a single link step, and
	/// returns copies. With copies of 3, this adds three entries and raises count by 3. A null item
	/// or copies below 1 returns 0.
	/// </summary>
	public int EnqueueCopies(PooledBuffer item, int copies, ref bool wasEmpty)
	{
		QueueNode first = null;
		QueueNode lastNew = null;
		QueueNode node = null;
		QueueNode last = null;
		QueueNode next = null;
		SpinBackoff backoff = null;
		int newCount = 0;
		int oldCount = 0;
		int seen = 0;
		if (item == null)
		{
			return 0;
		}
		if (copies < 1)
		{
			return 0;
		}
		first = new QueueNode(item);
		lastNew = first;
		for (int i = 1; i < copies; i++)
		{
			node = new QueueNode(item);
			lastNew.Next = node;
			lastNew = node;
		}
		while (true)
		{
			oldCount = this.count;
			newCount = oldCount + copies;
			seen = Interlocked.CompareExchange(ref this.count, newCount, oldCount);
			if (seen == oldCount)
			{
				break;
			}
			if (backoff == null)
			{
				backoff = new SpinBackoff();
			}
			backoff.eai();
		}
		while (true)
		{
			last = this.tail;
			next = last.Next;
			while (next != null)
			{
				LockFreeQueue3.CompareExchange(ref this.tail, next, last);
				last = this.tail;
				next = last.Next;
			}
			if (LockFreeQueue3.CompareExchange(ref last.Next, first, null) == null)
			{
				if (oldCount == 0)
				{
					wasEmpty = true;
					break;
				}
				wasEmpty = false;
				break;
			}
			if (backoff == null)
			{
				backoff = new SpinBackoff();
			}
			backoff.eai();
		}
		LockFreeQueue3.CompareExchange(ref this.tail, lastNew, last);
		return copies;
	}

	/// <summary>
	/// Enqueues the non-null entries in order as one chain and returns how many were added. For [a,
	/// null, b] it copies a and b into a two-element array, links two nodes and returns 2. When the
	/// array holds no nulls, it is used directly.
	/// </summary>
	public int EnqueueAll(PooledBuffer[] items, ref bool wasEmpty)
	{
		QueueNode first = null;
		QueueNode lastNew = null;
		QueueNode node = null;
		QueueNode last = null;
		QueueNode next = null;
		PooledBuffer[] compact = null;
		int nonNull = 0;
		int length = 0;
		int index = 0;
		SpinBackoff backoff = null;
		int newCount = 0;
		int oldCount = 0;
		int seen = 0;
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
				nonNull++;
			}
		}
		if (nonNull == 0)
		{
			return 0;
		}
		if (nonNull == length)
		{
			compact = items;
		}
		else
		{
			compact = new PooledBuffer[nonNull];
			for (int j = 0; j < length; j++)
			{
				if (items[j] != null)
				{
					compact[index] = items[j];
					index++;
				}
			}
		}
		first = new QueueNode(compact[0]);
		lastNew = first;
		for (int k = 1; k < nonNull; k++)
		{
			node = new QueueNode(compact[k]);
			lastNew.Next = node;
			lastNew = node;
		}
		while (true)
		{
			oldCount = this.count;
			newCount = oldCount + nonNull;
			seen = Interlocked.CompareExchange(ref this.count, newCount, oldCount);
			if (seen == oldCount)
			{
				break;
			}
			if (backoff == null)
			{
				backoff = new SpinBackoff();
			}
			backoff.eai();
		}
		while (true)
		{
			last = this.tail;
			next = last.Next;
			while (next != null)
			{
				LockFreeQueue3.CompareExchange(ref this.tail, next, last);
				last = this.tail;
				next = last.Next;
			}
			if (LockFreeQueue3.CompareExchange(ref last.Next, first, null) == null)
			{
				if (oldCount == 0)
				{
					wasEmpty = true;
					break;
				}
				wasEmpty = false;
				break;
			}
			if (backoff == null)
			{
				backoff = new SpinBackoff();
			}
			backoff.eai();
		}
		LockFreeQueue3.CompareExchange(ref this.tail, lastNew, last);
		return nonNull;
	}

	/// <summary>
	/// Moves head from the sentinel to its successor, returns that node's item, and leaves the node
	/// as the new sentinel. Count drops only after the move. Returns null only when there is no
	/// successor and count is 0.
	/// </summary>
	public PooledBuffer Dequeue()
	{
		QueueNode first = null;
		QueueNode next = null;
		SpinBackoff backoff = null;
		int newCount = 0;
		int oldCount = 0;
		int seen = 0;
		while (true)
		{
			first = this.head;
			next = first.Next;
			if (next == null)
			{
				// A nonzero count with no linked node means an enqueue has claimed a slot but not
				// linked it yet, so this waits for it.
				if (this.count != 0)
				{
					if (backoff == null)
					{
						backoff = new SpinBackoff();
					}
					backoff.eai();
					continue;
				}
				break;
			}
			if (LockFreeQueue3.CompareExchange(ref this.head, next, first) == first)
			{
				while (true)
				{
					oldCount = this.count;
					newCount = oldCount - 1;
					seen = Interlocked.CompareExchange(ref this.count, newCount, oldCount);
					if (seen == oldCount)
					{
						break;
					}
					if (backoff == null)
					{
						backoff = new SpinBackoff();
					}
					backoff.eai();
				}
				return next.Item;
			}
			if (backoff == null)
			{
				backoff = new SpinBackoff();
			}
			backoff.eai();
		}
		return null;
	}

	/// <summary>
	/// Takes every linked item in one move of head. Tail is first advanced to the true end, then
	/// head jumps straight to that last node, which becomes the new sentinel. For sentinel S linked
	/// to a and then b, taken is 2, the array is [a, b] and head becomes b's node. Returns null
	/// when nothing is linked and count is 0.
	/// </summary>
	public PooledBuffer[] DequeueAll()
	{
		QueueNode first = null;
		QueueNode last = null;
		QueueNode next = null;
		QueueNode node = null;
		PooledBuffer[] array = null;
		SpinBackoff backoff = null;
		int taken = 0;
		int newCount = 0;
		int oldCount = 0;
		int seen = 0;
		while (true)
		{
			first = this.head;
			last = this.tail;
			next = last.Next;
			while (next != null)
			{
				LockFreeQueue3.CompareExchange(ref this.tail, next, last);
				last = this.tail;
				next = last.Next;
			}
			if (LockFreeQueue3.CompareExchange(ref this.head, last, first) == first)
			{
				node = first;
				while (node != last)
				{
					taken++;
					node = node.Next;
				}
				// Head equal to the end with count nonzero means an enqueue is pending, so the
				// loop waits and retries. The swap that just succeeded left head unchanged.
				if (taken == 0)
				{
					if (this.count != 0)
					{
						if (backoff == null)
						{
							backoff = new SpinBackoff();
						}
						backoff.eai();
						continue;
					}
					break;
				}
				while (true)
				{
					oldCount = this.count;
					newCount = oldCount - taken;
					seen = Interlocked.CompareExchange(ref this.count, newCount, oldCount);
					if (seen == oldCount)
					{
						break;
					}
					if (backoff == null)
					{
						backoff = new SpinBackoff();
					}
					backoff.eai();
				}
				array = new PooledBuffer[taken];
				// Items are read starting after first because first is the old sentinel.
				node = first.Next;
				for (int i = 0; i < taken; i++)
				{
					array[i] = node.Item;
					node = node.Next;
				}
				return array;
			}
			if (backoff == null)
			{
				backoff = new SpinBackoff();
			}
			backoff.eai();
		}
		return null;
	}

	/// <summary>
	/// Reads the first item without removing it or locking. Null means no node is linked, even if
	/// an enqueue has already raised count.
	/// </summary>
	public PooledBuffer Peek()
	{
		QueueNode first = null;
		QueueNode next = null;
		first = this.head;
		next = first.Next;
		if (next != null)
		{
			return next.Item;
		}
		return null;
	}

	/// <summary>
	/// Advances tail to the end, then returns its item, or null when tail is the sentinel head.
	/// </summary>
	public PooledBuffer PeekLast()
	{
		QueueNode last = null;
		QueueNode next = null;
		last = this.tail;
		next = last.Next;
		while (next != null)
		{
			LockFreeQueue3.CompareExchange(ref this.tail, next, last);
			last = this.tail;
			next = last.Next;
		}
		if (last == this.head)
		{
			return null;
		}
		return last.Item;
	}

	public override string ToString()
	{
		return string.Empty;
	}
}
