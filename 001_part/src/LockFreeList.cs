/*
 * Keeps a singly linked list of PinnedSlab references behind a sentinel head node, with every read
 * and change made through a ListCursor that holds its own position. Each node carries an integer
 * state. A method takes a node by compare-exchanging its state from Idle to Busy, spinning with a
 * SpinBackoff while another holder has it Busy, and its finally block puts the state back only if
 * that call took it. Removal is logical: the node is marked Removed and stays linked. Later moves
 * and inserts step over removed nodes, and MoveFirst, the insert methods and the push methods
 * relink a predecessor past the removed nodes they skip.
 */
using System.Threading;
internal sealed class LockFreeList
{
    /// <summary>
    /// Sentinel node with a null Value. Every cursor made from this list copies this reference, so
    /// all of them contend on the same head state when they push or move to the front.
    /// </summary>
    private readonly ListNode head;
    internal LockFreeList()
    {
        head = new ListNode(null);
    }
    internal ListCursor CreateCursor()
    {
        return new ListCursor(this);
    }
    /// <summary>
    /// Always returns an empty string, whatever the list holds.
    /// </summary>
    public sealed override string ToString()
    {
        return string.Empty;
    }
    /// <summary>
    /// Node used both as the sentinel and as a value holder. State is a plain int so that
    /// Interlocked can compare-exchange it. Next is volatile, so a link written by one thread is
    /// seen by readers walking the chain without a lock.
    /// </summary>
    private class ListNode
    {
        /// <summary>
        /// The three State values are distinct nonzero numbers. The locking methods start their
        /// local state at 0, which equals none of them, so a finally block that runs before any
        /// compare-exchange releases nothing.
        /// </summary>
        internal const int Idle = 1;
        internal const int Busy = 2;
        internal const int Removed = 3;
        internal readonly PinnedSlab Value;
        internal int State = Idle;
        internal volatile ListNode Next;
        internal ListNode(PinnedSlab value)
        {
            Value = value;
        }
    }
    /// <summary>
    /// Position within one list. The head is fixed at construction, and current starts at the head,
    /// so the first MoveNext returns the first live item.
    /// </summary>
    internal sealed class ListCursor
    {
        private readonly ListNode head;
        private ListNode current;
        internal ListCursor(LockFreeList list)
        {
            if (list == null)
            {
                throw new NullArgumentFault();
            }
            this.head = list.head;
            this.current = this.head;
        }
        /// <summary>
        /// Takes the head, returns the first live value, and moves the cursor there. It returns
        /// null and parks the cursor on the head when no live node exists. Removed nodes at the
        /// front are cut out: for head -&gt; A(Removed) -&gt; B, next is A, FirstLiveFromHead
        /// returns B, head.Next becomes B and B.Value is returned.
        /// </summary>
        internal PinnedSlab MoveFirst()
        {
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    // Only a return of Idle means this call now owns the head. Busy makes the loop
                    // back off and retry; the head never becomes Removed, because TryRemoveCurrent
                    // refuses it.
                    state = Interlocked.CompareExchange(ref this.head.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode next = this.head.Next;
                        if (next == null)
                        {
                            this.current = this.head;
                            return null;
                        }
                        if (next.State != ListNode.Removed)
                        {
                            this.current = next;
                            return this.current.Value;
                        }
                        // next is Removed, so the walk from head.Next passes over it and any
                        // further removed nodes.
                        this.current = FirstLiveFromHead();
                        if (this.current == null)
                        {
                            // Every node after the head is removed, so the head is unlinked from
                            // all of them and the list reads as empty.
                            this.head.Next = null;
                            this.current = this.head;
                            return null;
                        }
                        this.head.Next = this.current;
                        return this.current.Value;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                // Releases the head only when this call took it. If the loop was still waiting,
                // state holds Busy and the other holder's lock is left alone.
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref this.head.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Advances to the next live node and returns its value. It returns null at the end and
        /// leaves current where it was. A cursor parked on a removed node moves without locking,
        /// because a Removed state cannot be compare-exchanged to Busy.
        /// </summary>
        internal PinnedSlab MoveNext()
        {
            ListNode next;
            ListNode live;
            if (this.current.State == ListNode.Removed)
            {
                next = this.current.Next;
                if (next != null && next.State != ListNode.Removed)
                {
                    this.current = next;
                    return this.current.Value;
                }
                live = FirstLiveAfterCurrent();
                if (live == null)
                {
                    return null;
                }
                this.current = live;
                return this.current.Value;
            }
            // The node is captured before the cursor moves, so the finally block releases the node
            // that was locked and not the one the cursor lands on.
            ListNode locked = this.current;
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref locked.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        // Holding current Busy keeps a concurrent insert after this node or a
                        // removal of this node from running until the successor has been read.
                        next = this.current.Next;
                        if (next != null && next.State != ListNode.Removed)
                        {
                            this.current = next;
                            return this.current.Value;
                        }
                        live = FirstLiveAfterCurrent();
                        if (live == null)
                        {
                            return null;
                        }
                        this.current = live;
                        return this.current.Value;
                    }
                    // The node was removed while this call waited. It is then handled like the
                    // unlocked path above, and its Next link is still followed to leave it.
                    if (state == ListNode.Removed)
                    {
                        next = this.current.Next;
                        if (next != null && next.State != ListNode.Removed)
                        {
                            this.current = next;
                            return this.current.Value;
                        }
                        live = FirstLiveAfterCurrent();
                        if (live == null)
                        {
                            return null;
                        }
                        this.current = live;
                        return this.current.Value;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref locked.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Walks from the first node without taking any lock. It moves the cursor to the first node
        /// whose Value is the same reference as item and that is not Removed, so duplicates resolve
        /// to the earliest live copy. A null item or no match returns false and leaves the cursor
        /// unchanged.
        /// </summary>
        internal bool SeekItem(PinnedSlab item)
        {
            if (item == null)
            {
                return false;
            }
            for (ListNode node = this.head.Next; node != null; node = node.Next)
            {
                if (object.ReferenceEquals(node.Value, item) && node.State != ListNode.Removed)
                {
                    this.current = node;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Positions on the item and then removes it. If the seek fails the cursor stays where it
        /// was. If the removal loses a race with another remover, false is returned and the cursor
        /// sits on the node that is now removed.
        /// </summary>
        internal bool RemoveItem(PinnedSlab item)
        {
            bool found = SeekItem(item);
            return found && TryRemoveCurrent();
        }
        /// <summary>
        /// Marks the node under the cursor as Removed. The node keeps its Next link and its
        /// predecessor still points at it. The cursor stays on it, so the next MoveNext follows
        /// that link without locking.
        /// </summary>
        internal bool TryRemoveCurrent()
        {
            // The sentinel can never be removed, which is what lets every walk start from
            // head.Next.
            if (object.ReferenceEquals(this.current, this.head))
            {
                return false;
            }
            if (this.current.State == ListNode.Removed)
            {
                return false;
            }
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref this.current.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Removed)
                    {
                        // Another cursor removed this node while this call waited, so only one
                        // remover ever gets true for a given node.
                        return false;
                    }
                    if (state == ListNode.Idle)
                    {
                        // Returning true here leads into the finally block, which stores Removed
                        // instead of Idle. Between the compare-exchange and that store the node
                        // stays Busy, and other cursors spin on it.
                        return true;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    // Removed is written unconditionally. That is safe only because this call owns
                    // the node in its Busy state at this point.
                    Interlocked.Exchange(ref this.current.State, ListNode.Removed);
                }
            }
        }
        /// <summary>
        /// Links a new node right after the cursor and moves the cursor onto it. A null item, or a
        /// current node already Removed, returns false and changes nothing. For current A with A
        /// -&gt; B(Removed) -&gt; C, the new node N gets N.Next = C, then A.Next = N, so B is no
        /// longer reachable from A.
        /// </summary>
        internal bool InsertAfterCurrent(PinnedSlab item)
        {
            if (item == null)
            {
                return false;
            }
            if (this.current.State == ListNode.Removed)
            {
                return false;
            }
            // The node is captured because the cursor moves to the new node before the finally
            // block runs, and that block must release A, not N.
            ListNode locked = this.current;
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref locked.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode node = new ListNode(item);
                        ListNode next = this.current.Next;
                        // When current is the last node, node.Next stays null and the item becomes
                        // the new tail.
                        if (next != null)
                        {
                            if (next.State != ListNode.Removed)
                            {
                                node.Next = next;
                            }
                            else
                            {
                                node.Next = FirstLiveAfterCurrent();
                            }
                        }
                        // node.Next is set before the node is published through current.Next, so a
                        // reader who reaches node through the volatile link never sees it without
                        // its successor.
                        this.current.Next = node;
                        this.current = node;
                        return true;
                    }
                    if (state == ListNode.Removed)
                    {
                        // The node became Removed while this call waited, so nothing is linked
                        // after a removed node.
                        return false;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref locked.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Builds a private chain of the non-null items in array order before taking any lock, so
        /// the lock covers only the splice. An empty or all-null array returns false. For [x, null,
        /// y] the chain is X -&gt; Y, it is spliced between current and its live successor, and the
        /// cursor lands on X, the first inserted node, not the last.
        /// </summary>
        internal bool InsertManyAfterCurrent(PinnedSlab[] items)
        {
            if (items == null)
            {
                return false;
            }
            if (this.current.State == ListNode.Removed)
            {
                return false;
            }
            ListNode first = null;
            ListNode last = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] != null)
                {
                    if (first == null)
                    {
                        first = new ListNode(items[i]);
                        last = first;
                    }
                    else
                    {
                        last.Next = new ListNode(items[i]);
                        last = last.Next;
                    }
                }
            }
            if (first == null)
            {
                return false;
            }
            ListNode locked = this.current;
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref locked.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode next = this.current.Next;
                        if (next != null)
                        {
                            if (next.State != ListNode.Removed)
                            {
                                // Only the tail of the private chain needs the successor. Its
                                // interior links were made while the chain was unreachable by
                                // other threads.
                                last.Next = next;
                            }
                            else
                            {
                                last.Next = FirstLiveAfterCurrent();
                            }
                        }
                        this.current.Next = first;
                        this.current = first;
                        return true;
                    }
                    if (state == ListNode.Removed)
                    {
                        return false;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref locked.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Same splice as InsertManyAfterCurrent, limited to items[offset] through items[offset +
        /// count - 1]. For example, offset 2 and count 3 read indices 2, 3 and 4, which needs a
        /// length of at least 5. A null array returns false before the bounds checks run. A
        /// negative offset, a count of zero or less, or a range past the end throws
        /// NullArgumentFault.
        /// </summary>
        internal bool InsertRangeAfterCurrent(PinnedSlab[] items, int offset, int count)
        {
            if (items == null)
            {
                return false;
            }
            if (offset < 0)
            {
                throw new NullArgumentFault();
            }
            if (count <= 0)
            {
                throw new NullArgumentFault();
            }
            if (offset + count > items.Length)
            {
                throw new NullArgumentFault();
            }
            // The state is checked only after the bounds checks, so bad arguments throw even when
            // the cursor sits on a removed node.
            if (this.current.State == ListNode.Removed)
            {
                return false;
            }
            int end = offset + count;
            ListNode first = null;
            ListNode last = null;
            for (int i = offset; i < end; i++)
            {
                if (items[i] != null)
                {
                    if (first == null)
                    {
                        first = new ListNode(items[i]);
                        last = first;
                    }
                    else
                    {
                        last.Next = new ListNode(items[i]);
                        last = last.Next;
                    }
                }
            }
            // The range held only nulls, so nothing is spliced and the call reports false.
            if (first == null)
            {
                return false;
            }
            ListNode locked = this.current;
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref locked.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode next = this.current.Next;
                        if (next != null)
                        {
                            if (next.State != ListNode.Removed)
                            {
                                last.Next = next;
                            }
                            else
                            {
                                last.Next = FirstLiveAfterCurrent();
                            }
                        }
                        this.current.Next = first;
                        this.current = first;
                        return true;
                    }
                    if (state == ListNode.Removed)
                    {
                        return false;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref locked.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Inserts one node after the cursor like InsertAfterCurrent, but the cursor stays on its
        /// node. The finally block can therefore release this.current directly, with no captured
        /// copy.
        /// </summary>
        internal bool TryAppendAfterCurrent(PinnedSlab item)
        {
            if (item == null)
            {
                return false;
            }
            if (this.current.State == ListNode.Removed)
            {
                return false;
            }
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref this.current.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode node = new ListNode(item);
                        ListNode next = this.current.Next;
                        if (next != null)
                        {
                            if (next.State != ListNode.Removed)
                            {
                                node.Next = next;
                            }
                            else
                            {
                                node.Next = FirstLiveAfterCurrent();
                            }
                        }
                        // The cursor does not advance, so repeated calls on the same position
                        // insert each new item in front of the previous one. Appending a then b
                        // after A gives A -> b -> a.
                        this.current.Next = node;
                        return true;
                    }
                    if (state == ListNode.Removed)
                    {
                        return false;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref this.current.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Splices the non-null items after the cursor in array order without moving the cursor. An
        /// empty or all-null array returns false. Because the cursor stays, a second call places
        /// its chain in front of the first one.
        /// </summary>
        internal bool AppendManyAfterCurrent(PinnedSlab[] items)
        {
            if (items == null)
            {
                return false;
            }
            if (this.current.State == ListNode.Removed)
            {
                return false;
            }
            ListNode first = null;
            ListNode last = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] != null)
                {
                    if (first == null)
                    {
                        first = new ListNode(items[i]);
                        last = first;
                    }
                    else
                    {
                        last.Next = new ListNode(items[i]);
                        last = last.Next;
                    }
                }
            }
            if (first == null)
            {
                return false;
            }
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref this.current.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode next = this.current.Next;
                        if (next != null)
                        {
                            if (next.State != ListNode.Removed)
                            {
                                last.Next = next;
                            }
                            else
                            {
                                last.Next = FirstLiveAfterCurrent();
                            }
                        }
                        // The chain becomes visible only with this single write to the volatile
                        // link, after its tail was attached to the successor.
                        this.current.Next = first;
                        return true;
                    }
                    if (state == ListNode.Removed)
                    {
                        return false;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref this.current.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Range version of AppendManyAfterCurrent. It uses the same argument rules as
        /// InsertRangeAfterCurrent, where NullArgumentFault covers every bounds failure, and the
        /// same splice with the cursor left in place.
        /// </summary>
        internal bool TryInsertSegmentAfterCurrent(PinnedSlab[] items, int offset, int count)
        {
            if (items == null)
            {
                return false;
            }
            if (offset < 0)
            {
                throw new NullArgumentFault();
            }
            if (count <= 0)
            {
                throw new NullArgumentFault();
            }
            if (offset + count > items.Length)
            {
                throw new NullArgumentFault();
            }
            if (this.current.State == ListNode.Removed)
            {
                return false;
            }
            int end = offset + count;
            ListNode first = null;
            ListNode last = null;
            for (int i = offset; i < end; i++)
            {
                if (items[i] != null)
                {
                    if (first == null)
                    {
                        first = new ListNode(items[i]);
                        last = first;
                    }
                    else
                    {
                        last.Next = new ListNode(items[i]);
                        last = last.Next;
                    }
                }
            }
            if (first == null)
            {
                return false;
            }
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref this.current.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode next = this.current.Next;
                        if (next != null)
                        {
                            if (next.State != ListNode.Removed)
                            {
                                last.Next = next;
                            }
                            else
                            {
                                last.Next = FirstLiveAfterCurrent();
                            }
                        }
                        this.current.Next = first;
                        return true;
                    }
                    if (state == ListNode.Removed)
                    {
                        return false;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref this.current.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Puts the item first by locking the head instead of the cursor's node, and moves the
        /// cursor onto the new node. A null item returns without changing the list or the cursor.
        /// Leading removed nodes are skipped, so for head -&gt; A(Removed) -&gt; B the result is
        /// head -&gt; N -&gt; B.
        /// </summary>
        internal void PushFront(PinnedSlab item)
        {
            if (item == null)
            {
                return;
            }
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref this.head.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode node = new ListNode(item);
                        ListNode next = this.head.Next;
                        if (next != null)
                        {
                            if (next.State != ListNode.Removed)
                            {
                                node.Next = next;
                            }
                            else
                            {
                                // This is called before head.Next is overwritten, so the walk
                                // still starts at the old first node and passes over the removed
                                // one.
                                node.Next = FirstLiveFromHead();
                            }
                        }
                        this.head.Next = node;
                        this.current = node;
                        return;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref this.head.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Pushes the non-null items as one chain ahead of the current first node, keeping array
        /// order: pushing [x, y] onto head -&gt; A gives head -&gt; X -&gt; Y -&gt; A. The cursor
        /// lands on X. An empty or all-null array returns with nothing changed.
        /// </summary>
        internal void PushFrontAll(PinnedSlab[] items)
        {
            if (items == null)
            {
                return;
            }
            ListNode first = null;
            ListNode last = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] != null)
                {
                    if (first == null)
                    {
                        first = new ListNode(items[i]);
                        last = first;
                    }
                    else
                    {
                        last.Next = new ListNode(items[i]);
                        last = last.Next;
                    }
                }
            }
            if (first == null)
            {
                return;
            }
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref this.head.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode next = this.head.Next;
                        if (next != null)
                        {
                            if (next.State != ListNode.Removed)
                            {
                                last.Next = next;
                            }
                            else
                            {
                                last.Next = FirstLiveFromHead();
                            }
                        }
                        this.head.Next = first;
                        this.current = first;
                        return;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref this.head.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// Range version of PushFrontAll, with the same NullArgumentFault bounds rules as the other
        /// range methods. A null array returns silently, and a range of only nulls leaves the list
        /// and cursor unchanged.
        /// </summary>
        internal void PushFrontRange(PinnedSlab[] items, int offset, int count)
        {
            if (items == null)
            {
                return;
            }
            if (offset < 0)
            {
                throw new NullArgumentFault();
            }
            if (count <= 0)
            {
                throw new NullArgumentFault();
            }
            if (offset + count > items.Length)
            {
                throw new NullArgumentFault();
            }
            int end = offset + count;
            ListNode first = null;
            ListNode last = null;
            for (int i = offset; i < end; i++)
            {
                if (items[i] != null)
                {
                    if (first == null)
                    {
                        first = new ListNode(items[i]);
                        last = first;
                    }
                    else
                    {
                        last.Next = new ListNode(items[i]);
                        last = last.Next;
                    }
                }
            }
            if (first == null)
            {
                return;
            }
            int state = 0;
            SpinBackoff backoff = null;
            try
            {
                while (true)
                {
                    state = Interlocked.CompareExchange(ref this.head.State, ListNode.Busy, ListNode.Idle);
                    if (state == ListNode.Idle)
                    {
                        ListNode next = this.head.Next;
                        if (next != null)
                        {
                            if (next.State != ListNode.Removed)
                            {
                                last.Next = next;
                            }
                            else
                            {
                                last.Next = FirstLiveFromHead();
                            }
                        }
                        this.head.Next = first;
                        this.current = first;
                        return;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
            finally
            {
                if (state == ListNode.Idle)
                {
                    Interlocked.Exchange(ref this.head.State, ListNode.Idle);
                }
            }
        }
        /// <summary>
        /// True right after construction, after MoveFirst finds no live node, and after every step
        /// that parks the cursor on the sentinel.
        /// </summary>
        internal bool IsAtHead()
        {
            return object.ReferenceEquals(this.current, this.head);
        }
        /// <summary>
        /// The sentinel is never reported as removed. Any other node reports Removed once a
        /// TryRemoveCurrent on it has finished, whichever cursor made that call.
        /// </summary>
        internal bool IsCurrentRemoved()
        {
            if (object.ReferenceEquals(this.current, this.head))
            {
                return false;
            }
            return this.current.State == ListNode.Removed;
        }
        /// <summary>
        /// Returns the value even when the current node has been removed, because only the sentinel
        /// is treated as having no value. Callers who need a live item check IsCurrentRemoved
        /// first.
        /// </summary>
        internal PinnedSlab CurrentValue()
        {
            if (!object.ReferenceEquals(this.current, this.head))
            {
                return this.current.Value;
            }
            return null;
        }
        /// <summary>
        /// Read-only walk with no locking, returning null when every node is removed or the list is
        /// empty. The callers hold the head Busy while they use its result to relink head.Next.
        /// </summary>
        private ListNode FirstLiveFromHead()
        {
            for (ListNode node = this.head.Next; node != null; node = node.Next)
            {
                if (node.State != ListNode.Removed)
                {
                    return node;
                }
            }
            return null;
        }
        /// <summary>
        /// Same walk starting after the cursor's node. The lock-holding callers use it when the
        /// direct successor is removed, and MoveNext also uses it on a removed node without a lock.
        /// </summary>
        private ListNode FirstLiveAfterCurrent()
        {
            for (ListNode node = this.current.Next; node != null; node = node.Next)
            {
                if (node.State != ListNode.Removed)
                {
                    return node;
                }
            }
            return null;
        }
    }
}
