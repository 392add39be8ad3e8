/*
 * Keeps a singly linked list behind a sentinel head node whose Item is null, and walks and edits
 * it through Cursor2 objects that share that head. Every node carries a State word. A writer takes
 * a node by swapping it from StateFree to StateBusy with Interlocked.CompareExchange, waits
 * through SpinLimiter while it is busy, and sets it back in a finally block. Removal only marks a
 * node StateDeleted: it stays linked and readers skip it. An insert or First call that finds a
 * deleted successor links past the deleted run via FirstLive or NextLive. Each cursor keeps its
 * own current node, which starts at the head.
 */
using System.Runtime.CompilerServices;
using System.Threading;

internal sealed class ItemList<Element> where Element : class
{
	/// <summary>
	/// Holds one element with its lock state and successor. Once a node is set to StateDeleted,
	/// nothing in this code sets it back to StateFree, so every later CAS from StateFree on it
	/// fails.
	/// </summary>
	private class Node
	{
		internal const int StateFree = 1;

		internal const int StateBusy = 2;

		internal const int StateDeleted = 3;

		internal readonly Element Item;

		/// <summary>
		/// Changed through Interlocked calls. StateBusy means a cursor holds this node while it
		/// rewires Next or marks the node deleted.
		/// </summary>
		internal int State = StateFree;

		/// <summary>
		/// Marked volatile. Seek, FirstLive, NextLive and the deleted-node path of Next all read it
		/// without holding any lock.
		/// </summary>
		internal volatile Node Next;

		internal Node(Element item)
		{
			this.Item = item;
		}
	}
	/// <summary>
	/// Walks and edits one list. Several cursors may share the same head, but each cursor object
	/// keeps its own current field, which is not synchronized.
	/// </summary>
	internal sealed class Cursor2
	{
		private readonly Node head;

		/// <summary>
		/// Points either at the head (on a new cursor or after an empty First) or at a node this
		/// cursor last reached. That node may since have been marked deleted.
		/// </summary>
		private Node current;

		internal Cursor2(ItemList<Element> list)
		{
			if (list == null)
			{
				// Rejects a null list here rather than failing later on list.head.
				throw new InvalidArgumentException();
			}
			this.head = list.head;
			this.current = this.head;
		}

		/// <summary>
		/// Locks the head, moves current to the first non-deleted node and returns its item. When
		/// no live node exists, it returns null and resets current to the head. If the run after
		/// the head starts with deleted nodes, head.Next is relinked to the first live one (or to
		/// null), so those nodes drop out of the list.
		/// </summary>
		internal Element First()
		{
			int state = 0;
			SpinLimiter backoff = null;
			Node first = null;
			Element result;
			try
			{
				while (true)
				{
					// RemoveCurrent refuses the head, so the head is never deleted. Any result
					// other than StateFree therefore means another cursor holds it, and the loop
					// waits.
					state = Interlocked.CompareExchange(ref this.head.State, Node.StateBusy, Node.StateFree);
					if (state != Node.StateFree)
					{
						if (backoff == null)
						{
							backoff = new SpinLimiter();
						}
						backoff.Spin();
						continue;
					}
					break;
				}
				first = this.head.Next;
				if (first == null)
				{
					this.current = this.head;
					result = null;
				}
				else if (first.State != Node.StateDeleted)
				{
					this.current = first;
					result = this.current.Item;
				}
				else
				{
					this.current = this.FirstLive();
					if (this.current != null)
					{
						this.head.Next = this.current;
						result = this.current.Item;
					}
					else
					{
						this.head.Next = null;
						this.current = this.head;
						result = null;
					}
				}
			}
			finally
			{
				// Releases the head only when this call's CAS succeeded, so another holder's lock
				// is never overwritten.
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref this.head.State, Node.StateFree);
				}
			}
			return result;
		}

		/// <summary>
		/// Moves current to the next non-deleted node after it and returns that item. When none
		/// follows, it returns null and leaves current where it is. Unlike First, it only skips
		/// deleted nodes and never relinks around them.
		/// </summary>
		internal Element Next()
		{
			int state = 0;
			SpinLimiter backoff = null;
			Node live = null;
			Node next = null;
			// A deleted node can never be locked, so this step is taken without a lock. Its Next
			// still leads onward because deletion leaves links in place.
			if (this.current.State == Node.StateDeleted)
			{
				next = this.current.Next;
				if (next != null && next.State != Node.StateDeleted)
				{
					this.current = next;
					return this.current.Item;
				}
				live = this.NextLive();
				if (live == null)
				{
					return null;
				}
				this.current = live;
				return this.current.Item;
			}
			// Kept separately because current moves inside the loop, and the finally block must
			// release the node that was locked, not the one reached.
			Node locked = this.current;
			Element result;
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref locked.State, Node.StateBusy, Node.StateFree);
					if (state == Node.StateFree)
					{
						next = this.current.Next;
						if (next != null && next.State != Node.StateDeleted)
						{
							this.current = next;
							result = this.current.Item;
							break;
						}
						live = this.NextLive();
						if (live == null)
						{
							result = null;
							break;
						}
						this.current = live;
						result = this.current.Item;
						break;
					}
					// StateBusy means another cursor holds the node, so the loop waits and
					// retries. StateDeleted falls through to the unlocked step below.
					if (state != Node.StateDeleted)
					{
						if (backoff == null)
						{
							backoff = new SpinLimiter();
						}
						backoff.Spin();
						continue;
					}
					// The node was deleted while this call waited, so it is stepped over the same
					// way as the unlocked path above. Since state is StateDeleted here, the
					// finally block writes nothing.
					next = this.current.Next;
					if (next != null && next.State != Node.StateDeleted)
					{
						this.current = next;
						result = this.current.Item;
					}
					else
					{
						live = this.NextLive();
						if (live == null)
						{
							result = null;
						}
						else
						{
							this.current = live;
							result = this.current.Item;
						}
					}
					break;
				}
			}
			finally
			{
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref locked.State, Node.StateFree);
				}
			}
			return result;
		}

		/// <summary>
		/// Scans from the first node for a non-deleted node holding the same reference, and on a
		/// match moves current to it. The == here compares references because Element is
		/// constrained to class. No lock is taken. On a null item or no match it returns false and
		/// current stays unchanged.
		/// </summary>
		internal bool Seek(Element item)
		{
			Node node = null;
			if (item == null)
			{
				return false;
			}
			node = this.head.Next;
			while (node != null)
			{
				if (node.Item == item && node.State != Node.StateDeleted)
				{
					this.current = node;
					return true;
				}
				node = node.Next;
			}
			return false;
		}

		internal bool SeekAndRemove(Element item)
		{
			bool result = false;
			result = this.Seek(item);
			// RemoveCurrent runs only after a successful Seek. It can still return false if
			// another cursor deletes that node between the two calls.
			return result && this.RemoveCurrent();
		}

		/// <summary>
		/// Marks current as deleted without unlinking it. Returns false at the head or when the
		/// node is already deleted. Current keeps pointing at the deleted node, so a following Next
		/// takes its unlocked path.
		/// </summary>
		internal bool RemoveCurrent()
		{
			int state = 0;
			SpinLimiter backoff = null;
			if (this.current == this.head)
			{
				return false;
			}
			if (this.current.State == Node.StateDeleted)
			{
				return false;
			}
			bool result;
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref this.current.State, Node.StateBusy, Node.StateFree);
					if (state == Node.StateDeleted)
					{
						result = false;
						break;
					}
					if (state == Node.StateFree)
					{
						result = true;
						break;
					}
					if (backoff == null)
					{
						backoff = new SpinLimiter();
					}
					backoff.Spin();
				}
			}
			finally
			{
				if (state == Node.StateFree)
				{
					// Writing StateDeleted instead of StateFree both releases the lock and
					// performs the deletion.
					Interlocked.Exchange(ref this.current.State, Node.StateDeleted);
				}
			}
			return result;
		}

		/// <summary>
		/// Links a new node for item right after current and moves current onto it; at the head
		/// this puts the item first. Returns false for a null item or a deleted current, checked
		/// once up front and again through the CAS result.
		/// </summary>
		internal bool InsertAndAdvance(Element item)
		{
			Node locked = null;
			Node node = null;
			int state = 0;
			SpinLimiter backoff = null;
			Node next = null;
			if (item == null)
			{
				return false;
			}
			if (this.current.State == Node.StateDeleted)
			{
				return false;
			}
			// Kept because current is moved to the new node before the finally block runs.
			locked = this.current;
			bool result;
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref locked.State, Node.StateBusy, Node.StateFree);
					if (state == Node.StateFree)
					{
						node = new Node(item);
						next = this.current.Next;
						if (next != null)
						{
							if (next.State != Node.StateDeleted)
							{
								node.Next = next;
							}
							else
							{
								// A deleted successor is bypassed: the new node links to the first
								// live node after current, so the deleted run is no longer
								// reachable from current.
								node.Next = this.NextLive();
							}
						}
						// The new node's Next is set before the node is published through the
						// volatile current.Next, so a reader following Next finds it already
						// linked onward.
						this.current.Next = node;
						this.current = node;
						result = true;
						break;
					}
					if (state == Node.StateDeleted)
					{
						result = false;
						break;
					}
					if (backoff == null)
					{
						backoff = new SpinLimiter();
					}
					backoff.Spin();
				}
			}
			finally
			{
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref locked.State, Node.StateFree);
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a private chain from the non-null entries before taking any lock. It then splices
		/// the chain after current in one step and moves current to the chain's first node. For
		/// items [a, null, b] after node X with successor Y, the list becomes X, a, b, Y and
		/// current is a. A null array, an empty one or one holding only nulls returns false without
		/// locking.
		/// </summary>
		internal bool InsertAllAndAdvance(Element[] items)
		{
			Node locked = null;
			Node first = null;
			Node last = null;
			int i = 0;
			int state = 0;
			SpinLimiter backoff = null;
			Node next = null;
			if (items == null)
			{
				return false;
			}
			if (this.current.State == Node.StateDeleted)
			{
				return false;
			}
			for (i = 0; i < items.Length; i++)
			{
				if (items[i] != null)
				{
					if (first == null)
					{
						first = new Node(items[i]);
						last = first;
					}
					else
					{
						last.Next = new Node(items[i]);
						last = last.Next;
					}
				}
			}
			if (first == null)
			{
				return false;
			}
			locked = this.current;
			bool result;
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref locked.State, Node.StateBusy, Node.StateFree);
					if (state == Node.StateFree)
					{
						next = this.current.Next;
						if (next != null)
						{
							if (next.State != Node.StateDeleted)
							{
								last.Next = next;
							}
							else
							{
								last.Next = this.NextLive();
							}
						}
						this.current.Next = first;
						// Current lands on the first inserted node, not the last, so a later Next
						// visits the rest of the batch.
						this.current = first;
						result = true;
						break;
					}
					if (state == Node.StateDeleted)
					{
						result = false;
						break;
					}
					if (backoff == null)
					{
						backoff = new SpinLimiter();
					}
					backoff.Spin();
				}
			}
			finally
			{
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref locked.State, Node.StateFree);
				}
			}
			return result;
		}

		/// <summary>
		/// Works like InsertAllAndAdvance over items[offset] up to, but not including, items[offset
		/// + count]. For offset 1 and count 2, only indices 1 and 2 are used. A null array returns
		/// false. A negative offset, a count of zero or less, or a range past the end throws
		/// InvalidArgumentException.
		/// </summary>
		internal bool InsertRangeAndAdvance(Element[] items, int offset, int count)
		{
			Node locked = null;
			Node first = null;
			Node last = null;
			int state = 0;
			int end = 0;
			int i = 0;
			SpinLimiter backoff = null;
			Node next = null;
			if (items == null)
			{
				return false;
			}
			if (offset < 0)
			{
				throw new InvalidArgumentException();
			}
			if (count <= 0)
			{
				throw new InvalidArgumentException();
			}
			if (offset + count > items.Length)
			{
				throw new InvalidArgumentException();
			}
			// The deleted check comes after the range checks, so bad arguments throw even when
			// current is deleted.
			if (this.current.State == Node.StateDeleted)
			{
				return false;
			}
			end = offset + count;
			for (i = offset; i < end; i++)
			{
				if (items[i] != null)
				{
					if (first == null)
					{
						first = new Node(items[i]);
						last = first;
					}
					else
					{
						last.Next = new Node(items[i]);
						last = last.Next;
					}
				}
			}
			if (first == null)
			{
				return false;
			}
			locked = this.current;
			bool result;
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref locked.State, Node.StateBusy, Node.StateFree);
					if (state == Node.StateFree)
					{
						next = this.current.Next;
						if (next != null)
						{
							if (next.State != Node.StateDeleted)
							{
								last.Next = next;
							}
							else
							{
								last.Next = this.NextLive();
							}
						}
						this.current.Next = first;
						this.current = first;
						result = true;
						break;
					}
					if (state == Node.StateDeleted)
					{
						result = false;
						break;
					}
					if (backoff == null)
					{
						backoff = new SpinLimiter();
					}
					backoff.Spin();
				}
			}
			finally
			{
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref locked.State, Node.StateFree);
				}
			}
			return result;
		}

		/// <summary>
		/// Works like InsertAndAdvance but leaves current in place, so each call puts its item
		/// directly after current. Inserting a and then b after X gives X, b, a.
		/// </summary>
		internal bool InsertAfter(Element item)
		{
			Node node = null;
			int state = 0;
			SpinLimiter backoff = null;
			Node next = null;
			if (item == null)
			{
				return false;
			}
			if (this.current.State == Node.StateDeleted)
			{
				return false;
			}
			bool result;
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref this.current.State, Node.StateBusy, Node.StateFree);
					if (state == Node.StateFree)
					{
						node = new Node(item);
						next = this.current.Next;
						if (next != null)
						{
							if (next.State != Node.StateDeleted)
							{
								node.Next = next;
							}
							else
							{
								node.Next = this.NextLive();
							}
						}
						this.current.Next = node;
						result = true;
						break;
					}
					if (state == Node.StateDeleted)
					{
						result = false;
						break;
					}
					if (backoff == null)
					{
						backoff = new SpinLimiter();
					}
					backoff.Spin();
				}
			}
			finally
			{
				if (state == Node.StateFree)
				{
					// Current is not moved in this method, so this.current is still the node that
					// was locked.
					Interlocked.Exchange(ref this.current.State, Node.StateFree);
				}
			}
			return result;
		}

		/// <summary>
		/// Batch form of InsertAfter. The non-null items keep their array order directly after
		/// current, and current does not move.
		/// </summary>
		internal bool InsertAllAfter(Element[] items)
		{
			Node first = null;
			Node last = null;
			int state = 0;
			SpinLimiter backoff = null;
			Node next = null;
			if (items == null)
			{
				return false;
			}
			if (this.current.State == Node.StateDeleted)
			{
				return false;
			}
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i] != null)
				{
					if (first == null)
					{
						first = new Node(items[i]);
						last = first;
					}
					else
					{
						last.Next = new Node(items[i]);
						last = last.Next;
					}
				}
			}
			if (first == null)
			{
				return false;
			}
			bool result;
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref this.current.State, Node.StateBusy, Node.StateFree);
					if (state == Node.StateFree)
					{
						next = this.current.Next;
						if (next != null)
						{
							if (next.State != Node.StateDeleted)
							{
								last.Next = next;
							}
							else
							{
								last.Next = this.NextLive();
							}
						}
						this.current.Next = first;
						result = true;
						break;
					}
					if (state == Node.StateDeleted)
					{
						result = false;
						break;
					}
					if (backoff == null)
					{
						backoff = new SpinLimiter();
					}
					backoff.Spin();
				}
			}
			finally
			{
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref this.current.State, Node.StateFree);
				}
			}
			return result;
		}

		/// <summary>
		/// Range form of InsertAllAfter, with the same argument checks and exceptions as
		/// InsertRangeAndAdvance.
		/// </summary>
		internal bool InsertRangeAfter(Element[] items, int offset, int count)
		{
			Node first = null;
			Node last = null;
			int state = 0;
			int end = 0;
			int i = 0;
			SpinLimiter backoff = null;
			Node next = null;
			if (items == null)
			{
				return false;
			}
			if (offset < 0)
			{
				throw new InvalidArgumentException();
			}
			if (count <= 0)
			{
				throw new InvalidArgumentException();
			}
			if (offset + count > items.Length)
			{
				throw new InvalidArgumentException();
			}
			if (this.current.State == Node.StateDeleted)
			{
				return false;
			}
			end = offset + count;
			for (i = offset; i < end; i++)
			{
				if (items[i] != null)
				{
					if (first == null)
					{
						first = new Node(items[i]);
						last = first;
					}
					else
					{
						last.Next = new Node(items[i]);
						last = last.Next;
					}
				}
			}
			if (first == null)
			{
				return false;
			}
			bool result;
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref this.current.State, Node.StateBusy, Node.StateFree);
					if (state == Node.StateFree)
					{
						next = this.current.Next;
						if (next != null)
						{
							if (next.State != Node.StateDeleted)
							{
								last.Next = next;
							}
							else
							{
								last.Next = this.NextLive();
							}
						}
						this.current.Next = first;
						result = true;
						break;
					}
					if (state == Node.StateDeleted)
					{
						result = false;
						break;
					}
					if (backoff == null)
					{
						backoff = new SpinLimiter();
					}
					backoff.Spin();
				}
			}
			finally
			{
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref this.current.State, Node.StateFree);
				}
			}
			return result;
		}

		/// <summary>
		/// Puts item at the front of the list under the head lock and moves current to it, whatever
		/// position current had. A null item is ignored. If the old first node was deleted, the new
		/// node links to the first live node instead.
		/// </summary>
		internal void Add(Element item)
		{
			Node node = null;
			int state = 0;
			SpinLimiter backoff = null;
			Node next = null;
			if (item == null)
			{
				return;
			}
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref this.head.State, Node.StateBusy, Node.StateFree);
					if (state != Node.StateFree)
					{
						if (backoff == null)
						{
							backoff = new SpinLimiter();
						}
						backoff.Spin();
						continue;
					}
					break;
				}
				node = new Node(item);
				next = this.head.Next;
				if (next != null)
				{
					if (next.State != Node.StateDeleted)
					{
						node.Next = next;
					}
					else
					{
						// FirstLive starts from head.Next, which still holds the old first node
						// because head.Next is only replaced on the next step.
						node.Next = this.FirstLive();
					}
				}
				this.head.Next = node;
				this.current = node;
			}
			finally
			{
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref this.head.State, Node.StateFree);
				}
			}
		}

		/// <summary>
		/// Puts the non-null items at the front in array order and moves current to the first of
		/// them. A null array, an empty one or one holding only nulls does nothing.
		/// </summary>
		internal void AddAllFirst(Element[] items)
		{
			Node first = null;
			Node last = null;
			int state = 0;
			SpinLimiter backoff = null;
			Node next = null;
			if (items == null)
			{
				return;
			}
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i] != null)
				{
					if (first == null)
					{
						first = new Node(items[i]);
						last = first;
					}
					else
					{
						last.Next = new Node(items[i]);
						last = last.Next;
					}
				}
			}
			if (first == null)
			{
				return;
			}
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref this.head.State, Node.StateBusy, Node.StateFree);
					if (state != Node.StateFree)
					{
						if (backoff == null)
						{
							backoff = new SpinLimiter();
						}
						backoff.Spin();
						continue;
					}
					break;
				}
				next = this.head.Next;
				if (next != null)
				{
					if (next.State != Node.StateDeleted)
					{
						last.Next = next;
					}
					else
					{
						last.Next = this.FirstLive();
					}
				}
				this.head.Next = first;
				this.current = first;
			}
			finally
			{
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref this.head.State, Node.StateFree);
				}
			}
		}

		/// <summary>
		/// Range form of AddAllFirst. A null array returns quietly, but an invalid offset or count
		/// throws InvalidArgumentException before any node is built.
		/// </summary>
		internal void AddRangeFirst(Element[] items, int offset, int count)
		{
			Node first = null;
			Node last = null;
			int state = 0;
			int end = 0;
			int i = 0;
			SpinLimiter backoff = null;
			Node next = null;
			if (items == null)
			{
				return;
			}
			if (offset < 0)
			{
				throw new InvalidArgumentException();
			}
			if (count <= 0)
			{
				throw new InvalidArgumentException();
			}
			if (offset + count > items.Length)
			{
				throw new InvalidArgumentException();
			}
			end = offset + count;
			for (i = offset; i < end; i++)
			{
				if (items[i] != null)
				{
					if (first == null)
					{
						first = new Node(items[i]);
						last = first;
					}
					else
					{
						last.Next = new Node(items[i]);
						last = last.Next;
					}
				}
			}
			if (first == null)
			{
				return;
			}
			try
			{
				while (true)
				{
					state = Interlocked.CompareExchange(ref this.head.State, Node.StateBusy, Node.StateFree);
					if (state != Node.StateFree)
					{
						if (backoff == null)
						{
							backoff = new SpinLimiter();
						}
						backoff.Spin();
						continue;
					}
					break;
				}
				next = this.head.Next;
				if (next != null)
				{
					if (next.State != Node.StateDeleted)
					{
						last.Next = next;
					}
					else
					{
						last.Next = this.FirstLive();
					}
				}
				this.head.Next = first;
				this.current = first;
			}
			finally
			{
				if (state == Node.StateFree)
				{
					Interlocked.Exchange(ref this.head.State, Node.StateFree);
				}
			}
		}

		internal bool IsAtHead()
		{
			if (this.current == this.head)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false at the head, so true means current is a real node that some cursor has
		/// marked deleted.
		/// </summary>
		internal bool IsCurrentDeleted()
		{
			if (this.current == this.head)
			{
				return false;
			}
			if (this.current.State == Node.StateDeleted)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns null at the head. A node already marked deleted still returns its item.
		/// </summary>
		internal Element Current()
		{
			if (this.current != this.head)
			{
				return this.current.Item;
			}
			return null;
		}

		/// <summary>
		/// Walks from the first node without locking and returns the first one not marked deleted,
		/// or null when there is none.
		/// </summary>
		private Node FirstLive()
		{
			Node node = null;
			for (node = this.head.Next; node != null; node = node.Next)
			{
				if (node.State != Node.StateDeleted)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Same walk as FirstLive, but starting after current; current itself is not checked.
		/// </summary>
		private Node NextLive()
		{
			Node node = null;
			for (node = this.current.Next; node != null; node = node.Next)
			{
				if (node.State != Node.StateDeleted)
				{
					return node;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Sentinel whose Item is null. Every cursor from GetCursor shares it, and it is never removed.
	/// </summary>
	private readonly Node head;

	internal ItemList()
	{
		this.head = new Node(null);
	}

	/// <summary>
	/// Each call returns a new cursor starting at the head, independent of any other cursor.
	/// </summary>
	internal Cursor2 GetCursor()
	{
		return new Cursor2(this);
	}

	public override string ToString()
	{
		return string.Empty;
	}
}
