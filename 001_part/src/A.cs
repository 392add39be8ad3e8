using System;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Unbounded FIFO of WorkItem references kept as a singly linked list that always starts with a
/// sentinel node; head points at the sentinel, and the first queued item sits in head.Next. Every
/// change to head, tail or a node's Next goes through the locked CompareExchange helper below, and
/// callers retry in loops until their own exchange succeeds.
/// </summary>
internal sealed class LockFreeQueue
{
    /// <summary>
    /// The queue starts as one sentinel node with a null Item, shared by head and tail, so neither
    /// field is ever null and every method can read head.Next or tail.Next without a null check.
    /// </summary>
    public LockFreeQueue()
    {
        head = new LockFreeQueueNode(null);
        tail = head;
    }

    /// <summary>
    /// Static, so one lock guards the exchanges of every LockFreeQueue instance, not just this one.
    /// </summary>
    private static SpinLock swapLock = new SpinLock();

    /// <summary>
    /// Always the current sentinel; its Item is never handed out again, and dequeuing replaces it
    /// with the node that held the returned item.
    /// </summary>
    private LockFreeQueueNode head = null;

    /// <summary>
    /// The last node or a node behind it, because appenders link first and move tail afterwards;
    /// any method that needs the real end walks tail forward along Next first.
    /// </summary>
    private LockFreeQueueNode tail = null;

    /// <summary>
    /// Returns whatever location held before the call, and writes value only when that equals
    /// comparand; callers test the result against comparand to learn whether their write took
    /// effect.
    /// </summary>
    private static LockFreeQueueNode CompareExchange(ref LockFreeQueueNode location, LockFreeQueueNode value, LockFreeQueueNode comparand)
    {
        Int32 lockToken = 0;
        LockFreeQueueNode original = null;
        try
        {
            // The acquire sits inside try so that the finally block releases the lock even if
            // anything after it throws.
            swapLock.Acquire(ref lockToken);
            original = location;
            if (location == comparand)
            {
                location = value;
            }
        }
        finally
        {
            swapLock.Release(lockToken);
        }
        return original;
    }

    /// <summary>
    /// Appends one item and returns 1, or returns 0 without touching the queue when item is null.
    /// </summary>
    public Int32 Enqueue(WorkItem item)
    {
        LockFreeQueueNode node = null;
        LockFreeQueueNode last = null;
        LockFreeQueueNode next = null;
        SpinBackoff backoff = null;
        // Rejecting null keeps a null result from Dequeue and Peek meaning only that nothing was
        // queued.
        if (item == null)
        {
            return 0;
        }
        node = new LockFreeQueueNode(item);
        while (true)
        {
            last = tail;
            next = last.Next;
            // A lagging tail is helped forward one node at a time until its Next is null, because
            // the new node may only be linked onto the true last node; a failed exchange here just
            // means another thread already moved tail, so the fresh tail is reread.
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            // Linking succeeds only if last.Next was still null; a non-null result means another
            // appender linked first, so this thread backs off and starts over from the new end.
            if (CompareExchange(ref last.Next, node, null) == null)
            {
                break;
            }
            // The backoff object is created on the first failed attempt, so an uncontended call
            // allocates only the node.
            if (backoff == null)
            {
                backoff = new SpinBackoff();
            }
            backoff.eai();
        }
        // Swings tail to the new node; if this fails another thread has already moved tail past
        // last, and the node stays reachable through last.Next either way.
        CompareExchange(ref tail, node, last);
        return 1;
    }

    /// <summary>
    /// Appends copies nodes that all refer to the same item instance and returns copies; a null
    /// item or a count below 1 returns 0 and changes nothing.
    /// </summary>
    public Int32 EnqueueCopies(WorkItem item, Int32 copies)
    {
        LockFreeQueueNode first = null;
        LockFreeQueueNode lastNew = null;
        LockFreeQueueNode created = null;
        LockFreeQueueNode last = null;
        LockFreeQueueNode next = null;
        SpinBackoff backoff = null;
        if (item == null)
        {
            return 0;
        }
        if (copies < 1)
        {
            return 0;
        }
        first = new LockFreeQueueNode(item);
        lastNew = first;
        // The chain is built privately, so its Next links need no exchange; other threads cannot
        // reach it until it is published. For copies = 3 the chain is first -> n2 -> lastNew.
        for (Int32 index = 1; index < copies; index++)
        {
            created = new LockFreeQueueNode(item);
            lastNew.Next = created;
            lastNew = created;
        }
        while (true)
        {
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            // One exchange publishes the whole chain, so the batch appears contiguous and no other
            // enqueue can land between its nodes.
            if (CompareExchange(ref last.Next, first, null) == null)
            {
                break;
            }
            if (backoff == null)
            {
                backoff = new SpinBackoff();
            }
            backoff.eai();
        }
        // Tail moves straight to the chain's last node; the helping loop in later calls covers any
        // failure here.
        CompareExchange(ref tail, lastNew, last);
        return copies;
    }

    /// <summary>
    /// Appends the non-null entries of items in array order and returns how many were queued; a
    /// null or empty array, or one holding only nulls, returns 0.
    /// </summary>
    public Int32 EnqueueRange(WorkItem[] items)
    {
        LockFreeQueueNode first = null;
        LockFreeQueueNode lastNew = null;
        LockFreeQueueNode created = null;
        LockFreeQueueNode last = null;
        LockFreeQueueNode next = null;
        WorkItem[] compacted = null;
        Int32 nonNullCount = 0;
        Int32 length = 0;
        Int32 position = 0;
        SpinBackoff backoff = null;
        if (items == null)
        {
            return 0;
        }
        length = items.Length;
        if (length == 0)
        {
            return 0;
        }
        for (Int32 index = 0; index < length; index++)
        {
            if (items[index] != null)
            {
                nonNullCount++;
            }
        }
        if (nonNullCount == 0)
        {
            return 0;
        }
        // With no nulls the caller's array is read directly rather than copied; it is only read,
        // never written.
        if (nonNullCount == length)
        {
            compacted = items;
        }
        else
        {
            // Example: items = [a, null, b] gives nonNullCount 2 and compacted = [a, b], so the
            // chain is a -> b and the call returns 2.
            compacted = new WorkItem[nonNullCount];
            for (Int32 index = 0; index < length; index++)
            {
                if (items[index] != null)
                {
                    compacted[position] = items[index];
                    position++;
                }
            }
        }
        // compacted[0] exists here because nonNullCount is at least 1 by this point.
        first = new LockFreeQueueNode(compacted[0]);
        lastNew = first;
        for (Int32 index = 1; index < nonNullCount; index++)
        {
            created = new LockFreeQueueNode(compacted[index]);
            lastNew.Next = created;
            lastNew = created;
        }
        while (true)
        {
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            if (CompareExchange(ref last.Next, first, null) == null)
            {
                break;
            }
            if (backoff == null)
            {
                backoff = new SpinBackoff();
            }
            backoff.eai();
        }
        CompareExchange(ref tail, lastNew, last);
        return nonNullCount;
    }

    /// <summary>
    /// Removes and returns the oldest item, or returns null when only the sentinel remains.
    /// </summary>
    public WorkItem Dequeue()
    {
        LockFreeQueueNode first = null;
        LockFreeQueueNode next = null;
        SpinBackoff backoff = null;
        while (true)
        {
            first = head;
            next = first.Next;
            if (next == null)
            {
                return null;
            }
            // Moving head to next retires the old sentinel; next becomes the new sentinel and its
            // Item is returned, although the node keeps that reference while it stays the
            // sentinel.
            if (CompareExchange(ref head, next, first) == first)
            {
                return next.Item;
            }
            if (backoff == null)
            {
                backoff = new SpinBackoff();
            }
            backoff.eai();
        }
    }

    /// <summary>
    /// Removes every item linked at the moment head is swung and returns them oldest first, or
    /// returns null rather than an empty array when there were none.
    /// </summary>
    public WorkItem[] DequeueAll()
    {
        LockFreeQueueNode first = null;
        LockFreeQueueNode last = null;
        LockFreeQueueNode next = null;
        LockFreeQueueNode cursor = null;
        WorkItem[] result = null;
        SpinBackoff backoff = null;
        Int32 taken = 0;
        while (true)
        {
            first = head;
            last = tail;
            next = last.Next;
            // Tail is first walked to the true end so that the snapshot takes every item linked so
            // far.
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            // Swinging head to last detaches the run from first up to last at once; last becomes
            // the new sentinel, and items linked after it stay queued.
            if (CompareExchange(ref head, last, first) == first)
            {
                cursor = first;
                // Counts the steps from the old sentinel to last. Example: sentinel S -> A -> B
                // with last = B steps S to A to B, so taken = 2 and the result is [A.Item,
                // B.Item].
                while (true)
                {
                    if (cursor == last)
                    {
                        break;
                    }
                    taken++;
                    cursor = cursor.Next;
                }
                if (taken == 0)
                {
                    return null;
                }
                result = new WorkItem[taken];
                // Copying starts at first.Next because the old sentinel's Item is not a queued
                // item.
                cursor = first.Next;
                for (Int32 index = 0; index < taken; index++)
                {
                    result[index] = cursor.Item;
                    cursor = cursor.Next;
                }
                return result;
            }
            if (backoff == null)
            {
                backoff = new SpinBackoff();
            }
            backoff.eai();
        }
    }

    /// <summary>
    /// Reads head without the lock, so with concurrent callers the returned item may already have
    /// been taken; null means nothing was queued when head was read.
    /// </summary>
    public WorkItem Peek()
    {
        LockFreeQueueNode first = null;
        LockFreeQueueNode next = null;
        first = head;
        next = first.Next;
        if (next != null)
        {
            return next.Item;
        }
        return null;
    }

    /// <summary>
    /// Returns the newest item after helping tail to the real end, or null when tail and head meet.
    /// </summary>
    public WorkItem PeekLast()
    {
        LockFreeQueueNode last = null;
        LockFreeQueueNode next = null;
        last = tail;
        next = last.Next;
        while (next != null)
        {
            CompareExchange(ref tail, next, last);
            last = tail;
            next = last.Next;
        }
        // Tail equal to head means the sentinel is the only node, so the queue is empty.
        if (last == head)
        {
            return null;
        }
        return last.Item;
    }

    /// <summary>
    /// Always returns the empty string, so the queue's state does not show up in text output.
    /// </summary>
    public sealed override String ToString()
    {
        return String.Empty;
    }

    /// <summary>
    /// List cell; Item stays fixed after construction while Next is filled once an appender links
    /// the following node.
    /// </summary>
    private class LockFreeQueueNode
    {
        public LockFreeQueueNode(WorkItem item)
        {
            Item = item;
        }

        internal readonly WorkItem Item = null;

        /// <summary>
        /// Null marks the current last node; appenders link a new node only where this is still
        /// null.
        /// </summary>
        internal LockFreeQueueNode Next = null;
    }
}

/// <summary>
/// Same sentinel list as LockFreeQueue, plus a running count that lets Dequeue tell a truly empty
/// queue from one whose appender has counted but not yet linked, and lets each enqueue report
/// whether it added to an empty queue.
/// </summary>
internal sealed class CountedQueue
{
    public CountedQueue()
    {
        head = new CountedQueueNode(null);
        tail = head;
    }

    /// <summary>
    /// A separate static lock, shared by all CountedQueue instances only.
    /// </summary>
    private static SpinLock swapLock = new SpinLock();

    /// <summary>
    /// Raised before a new node is linked and lowered after a node is unlinked, so at any instant
    /// it can be ahead of the number of linked items but never reflects an item before it has been
    /// counted in.
    /// </summary>
    private Int32 count = 0;

    private CountedQueueNode head = null;

    private CountedQueueNode tail = null;

    private static CountedQueueNode CompareExchange(ref CountedQueueNode location, CountedQueueNode value, CountedQueueNode comparand)
    {
        Int32 lockToken = 0;
        CountedQueueNode original = null;
        try
        {
            swapLock.Acquire(ref lockToken);
            original = location;
            if (location == comparand)
            {
                location = value;
            }
        }
        finally
        {
            swapLock.Release(lockToken);
        }
        return original;
    }

    /// <summary>
    /// Like LockFreeQueue.Enqueue, but first adds 1 to count and sets wasEmpty from the count seen
    /// just before that; on a null item it returns 0 and leaves wasEmpty as passed.
    /// </summary>
    public Int32 Enqueue(WorkItem item, ref Boolean wasEmpty)
    {
        CountedQueueNode node = null;
        CountedQueueNode last = null;
        CountedQueueNode next = null;
        SpinBackoff backoff = null;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        if (item == null)
        {
            return 0;
        }
        node = new CountedQueueNode(item);
        while (true)
        {
            // Classic Interlocked retry: read count, propose count + 1, and keep it only if no
            // other thread changed count in between. Example: two threads both read 4; one stores
            // 5, the other sees 5 and retries to store 6.
            oldCount = count;
            newCount = oldCount + 1;
            observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
            if (observed == oldCount)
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
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            if (CompareExchange(ref last.Next, node, null) == null)
            {
                // Only the caller whose increment started from 0 gets true, so among racing
                // appenders to an empty queue exactly one is told it was empty.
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
        CompareExchange(ref tail, node, last);
        return 1;
    }

    /// <summary>
    /// Appends copies nodes sharing one item, adds copies to count in one step, and sets wasEmpty
    /// as Enqueue does; invalid input returns 0 and leaves wasEmpty unset.
    /// </summary>
    public Int32 EnqueueCopies(WorkItem item, Int32 copies, ref Boolean wasEmpty)
    {
        CountedQueueNode first = null;
        CountedQueueNode lastNew = null;
        CountedQueueNode created = null;
        CountedQueueNode last = null;
        CountedQueueNode next = null;
        SpinBackoff backoff = null;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        if (item == null)
        {
            return 0;
        }
        if (copies < 1)
        {
            return 0;
        }
        first = new CountedQueueNode(item);
        lastNew = first;
        for (Int32 index = 1; index < copies; index++)
        {
            created = new CountedQueueNode(item);
            lastNew.Next = created;
            lastNew = created;
        }
        while (true)
        {
            oldCount = count;
            // The whole batch is counted at once. Example: count 2 with copies 3 stores 5 and
            // leaves wasEmpty false.
            newCount = oldCount + copies;
            observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
            if (observed == oldCount)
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
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            // The prebuilt chain is linked in one exchange, so the counted nodes appear together.
            if (CompareExchange(ref last.Next, first, null) == null)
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
        CompareExchange(ref tail, lastNew, last);
        return copies;
    }

    /// <summary>
    /// Compacts out null entries as LockFreeQueue.EnqueueRange does, adds the non-null total to
    /// count, and sets wasEmpty from the count before that addition.
    /// </summary>
    public Int32 EnqueueRange(WorkItem[] items, ref Boolean wasEmpty)
    {
        CountedQueueNode first = null;
        CountedQueueNode lastNew = null;
        CountedQueueNode created = null;
        CountedQueueNode last = null;
        CountedQueueNode next = null;
        WorkItem[] compacted = null;
        Int32 nonNullCount = 0;
        Int32 length = 0;
        Int32 position = 0;
        SpinBackoff backoff = null;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        if (items == null)
        {
            return 0;
        }
        length = items.Length;
        if (length == 0)
        {
            return 0;
        }
        for (Int32 index = 0; index < length; index++)
        {
            if (items[index] != null)
            {
                nonNullCount++;
            }
        }
        if (nonNullCount == 0)
        {
            return 0;
        }
        if (nonNullCount == length)
        {
            compacted = items;
        }
        else
        {
            compacted = new WorkItem[nonNullCount];
            for (Int32 index = 0; index < length; index++)
            {
                if (items[index] != null)
                {
                    compacted[position] = items[index];
                    position++;
                }
            }
        }
        first = new CountedQueueNode(compacted[0]);
        lastNew = first;
        for (Int32 index = 1; index < nonNullCount; index++)
        {
            created = new CountedQueueNode(compacted[index]);
            lastNew.Next = created;
            lastNew = created;
        }
        while (true)
        {
            oldCount = count;
            // Only non-null entries are counted. Example: [a, null, b] on an empty queue adds 2
            // and sets wasEmpty true.
            newCount = oldCount + nonNullCount;
            observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
            if (observed == oldCount)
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
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            if (CompareExchange(ref last.Next, first, null) == null)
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
        CompareExchange(ref tail, lastNew, last);
        return nonNullCount;
    }

    /// <summary>
    /// Removes the oldest item and lowers count by one; returns null only when no node is linked
    /// and count is 0.
    /// </summary>
    public WorkItem Dequeue()
    {
        CountedQueueNode first = null;
        CountedQueueNode next = null;
        SpinBackoff backoff = null;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        while (true)
        {
            first = head;
            next = first.Next;
            if (next == null)
            {
                // No linked node while count is non-zero means an appender has counted but not
                // linked yet, so the loop backs off and waits for that link instead of reporting
                // empty.
                if (count != 0)
                {
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                    continue;
                }
                return null;
            }
            if (CompareExchange(ref head, next, first) == first)
            {
                // Count is lowered only after the head exchange succeeds, so an item is never
                // uncounted while still reachable.
                while (true)
                {
                    oldCount = count;
                    newCount = oldCount - 1;
                    observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
                    if (observed == oldCount)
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
    }

    /// <summary>
    /// Takes every linked item as LockFreeQueue.DequeueAll does, then lowers count by how many were
    /// taken.
    /// </summary>
    public WorkItem[] DequeueAll()
    {
        CountedQueueNode first = null;
        CountedQueueNode last = null;
        CountedQueueNode next = null;
        CountedQueueNode cursor = null;
        WorkItem[] result = null;
        SpinBackoff backoff = null;
        Int32 taken = 0;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        while (true)
        {
            first = head;
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            if (CompareExchange(ref head, last, first) == first)
            {
                cursor = first;
                while (true)
                {
                    if (cursor == last)
                    {
                        break;
                    }
                    taken++;
                    cursor = cursor.Next;
                }
                if (taken == 0)
                {
                    // Nothing linked while count is non-zero means a counted item is still being
                    // linked, so the loop retries; taken is still 0 at that point.
                    if (count != 0)
                    {
                        if (backoff == null)
                        {
                            backoff = new SpinBackoff();
                        }
                        backoff.eai();
                        continue;
                    }
                    return null;
                }
                while (true)
                {
                    oldCount = count;
                    // Example: count 5 and taken 3 stores 2, leaving the two items that are
                    // counted but still unlinked or linked after last.
                    newCount = oldCount - taken;
                    observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
                    if (observed == oldCount)
                    {
                        break;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
                result = new WorkItem[taken];
                cursor = first.Next;
                for (Int32 index = 0; index < taken; index++)
                {
                    result[index] = cursor.Item;
                    cursor = cursor.Next;
                }
                return result;
            }
            if (backoff == null)
            {
                backoff = new SpinBackoff();
            }
            backoff.eai();
        }
    }

    /// <summary>
    /// Unlocked read of the oldest item; count is neither read nor changed.
    /// </summary>
    public WorkItem Peek()
    {
        CountedQueueNode first = null;
        CountedQueueNode next = null;
        first = head;
        next = first.Next;
        if (next != null)
        {
            return next.Item;
        }
        return null;
    }

    /// <summary>
    /// Returns the newest linked item after helping tail forward, or null when only the sentinel is
    /// left; count is not consulted.
    /// </summary>
    public WorkItem PeekLast()
    {
        CountedQueueNode last = null;
        CountedQueueNode next = null;
        last = tail;
        next = last.Next;
        while (next != null)
        {
            CompareExchange(ref tail, next, last);
            last = tail;
            next = last.Next;
        }
        if (last == head)
        {
            return null;
        }
        return last.Item;
    }

    /// <summary>
    /// Always returns the empty string.
    /// </summary>
    public sealed override String ToString()
    {
        return String.Empty;
    }

    /// <summary>
    /// List cell for CountedQueue, shaped like the one in LockFreeQueue.
    /// </summary>
    private class CountedQueueNode
    {
        public CountedQueueNode(WorkItem item)
        {
            Item = item;
        }

        internal readonly WorkItem Item = null;

        internal CountedQueueNode Next = null;
    }
}

/// <summary>
/// Same counted sentinel list as CountedQueue, holding Job references instead of WorkItem.
/// </summary>
internal sealed class CountedObjectQueue
{
    public CountedObjectQueue()
    {
        head = new CountedObjectQueueNode(null);
        tail = head;
    }

    /// <summary>
    /// Static, so all CountedObjectQueue instances share this one lock, separate from the other two
    /// classes.
    /// </summary>
    private static SpinLock swapLock = new SpinLock();

    /// <summary>
    /// Raised before linking and lowered after unlinking, as in CountedQueue, so Dequeue can wait
    /// out an append that has been counted but not yet linked.
    /// </summary>
    private Int32 count = 0;

    private CountedObjectQueueNode head = null;

    private CountedObjectQueueNode tail = null;

    private static CountedObjectQueueNode CompareExchange(ref CountedObjectQueueNode location, CountedObjectQueueNode value, CountedObjectQueueNode comparand)
    {
        Int32 lockToken = 0;
        CountedObjectQueueNode original = null;
        try
        {
            swapLock.Acquire(ref lockToken);
            original = location;
            if (location == comparand)
            {
                location = value;
            }
        }
        finally
        {
            swapLock.Release(lockToken);
        }
        return original;
    }

    /// <summary>
    /// Counts the job in, links its node, then sets wasEmpty true only if count was 0 before this
    /// call's increment; a null job returns 0 and leaves wasEmpty unchanged.
    /// </summary>
    public Int32 Enqueue(Job item, ref Boolean wasEmpty)
    {
        CountedObjectQueueNode node = null;
        CountedObjectQueueNode last = null;
        CountedObjectQueueNode next = null;
        SpinBackoff backoff = null;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        if (item == null)
        {
            return 0;
        }
        node = new CountedObjectQueueNode(item);
        while (true)
        {
            // A failed Interlocked exchange means another thread changed count, so the loop
            // rereads it and retries after backing off.
            oldCount = count;
            newCount = oldCount + 1;
            observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
            if (observed == oldCount)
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
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            // A non-null result means another appender took this end first, so the tail is reread
            // and the link retried.
            if (CompareExchange(ref last.Next, node, null) == null)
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
        CompareExchange(ref tail, node, last);
        return 1;
    }

    /// <summary>
    /// Queues copies nodes that all refer to the same Job and returns copies; a null job or a count
    /// below 1 returns 0.
    /// </summary>
    public Int32 EnqueueCopies(Job item, Int32 copies, ref Boolean wasEmpty)
    {
        CountedObjectQueueNode first = null;
        CountedObjectQueueNode lastNew = null;
        CountedObjectQueueNode created = null;
        CountedObjectQueueNode last = null;
        CountedObjectQueueNode next = null;
        SpinBackoff backoff = null;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        if (item == null)
        {
            return 0;
        }
        if (copies < 1)
        {
            return 0;
        }
        first = new CountedObjectQueueNode(item);
        lastNew = first;
        // Nodes are chained before anything is counted or linked, so a rejected call never touches
        // count.
        for (Int32 index = 1; index < copies; index++)
        {
            created = new CountedObjectQueueNode(item);
            lastNew.Next = created;
            lastNew = created;
        }
        while (true)
        {
            oldCount = count;
            newCount = oldCount + copies;
            observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
            if (observed == oldCount)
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
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            if (CompareExchange(ref last.Next, first, null) == null)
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
        CompareExchange(ref tail, lastNew, last);
        return copies;
    }

    /// <summary>
    /// Queues the non-null jobs in array order and returns how many; null, empty or all-null input
    /// returns 0 with count unchanged.
    /// </summary>
    public Int32 EnqueueRange(Job[] items, ref Boolean wasEmpty)
    {
        CountedObjectQueueNode first = null;
        CountedObjectQueueNode lastNew = null;
        CountedObjectQueueNode created = null;
        CountedObjectQueueNode last = null;
        CountedObjectQueueNode next = null;
        Job[] compacted = null;
        Int32 nonNullCount = 0;
        Int32 length = 0;
        Int32 position = 0;
        SpinBackoff backoff = null;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        if (items == null)
        {
            return 0;
        }
        length = items.Length;
        if (length == 0)
        {
            return 0;
        }
        for (Int32 index = 0; index < length; index++)
        {
            if (items[index] != null)
            {
                nonNullCount++;
            }
        }
        if (nonNullCount == 0)
        {
            return 0;
        }
        // With no nulls the caller's array is read directly rather than copied.
        if (nonNullCount == length)
        {
            compacted = items;
        }
        else
        {
            compacted = new Job[nonNullCount];
            for (Int32 index = 0; index < length; index++)
            {
                if (items[index] != null)
                {
                    compacted[position] = items[index];
                    position++;
                }
            }
        }
        first = new CountedObjectQueueNode(compacted[0]);
        lastNew = first;
        for (Int32 index = 1; index < nonNullCount; index++)
        {
            created = new CountedObjectQueueNode(compacted[index]);
            lastNew.Next = created;
            lastNew = created;
        }
        // The count rises by the whole batch before the chain becomes visible, keeping count ahead
        // of what is linked.
        while (true)
        {
            oldCount = count;
            newCount = oldCount + nonNullCount;
            observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
            if (observed == oldCount)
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
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            if (CompareExchange(ref last.Next, first, null) == null)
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
        CompareExchange(ref tail, lastNew, last);
        return nonNullCount;
    }

    /// <summary>
    /// Removes the oldest job and lowers count by one; returns null only when nothing is linked and
    /// count is 0.
    /// </summary>
    public Job Dequeue()
    {
        CountedObjectQueueNode first = null;
        CountedObjectQueueNode next = null;
        SpinBackoff backoff = null;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        while (true)
        {
            first = head;
            next = first.Next;
            if (next == null)
            {
                // A zero-item list with a non-zero count means an append is between counting and
                // linking, so the loop waits instead of returning null.
                if (count != 0)
                {
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                    continue;
                }
                return null;
            }
            // Head moves to next, which becomes the new sentinel; count is lowered only once this
            // exchange has succeeded.
            if (CompareExchange(ref head, next, first) == first)
            {
                while (true)
                {
                    oldCount = count;
                    newCount = oldCount - 1;
                    observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
                    if (observed == oldCount)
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
    }

    /// <summary>
    /// Detaches every job linked up to the real tail in one head exchange, returns them oldest
    /// first and subtracts their number from count; returns null when nothing is linked and count
    /// is 0.
    /// </summary>
    public Job[] DequeueAll()
    {
        CountedObjectQueueNode first = null;
        CountedObjectQueueNode last = null;
        CountedObjectQueueNode next = null;
        CountedObjectQueueNode cursor = null;
        Job[] result = null;
        SpinBackoff backoff = null;
        Int32 taken = 0;
        Int32 newCount = 0;
        Int32 oldCount = 0;
        Int32 observed = 0;
        while (true)
        {
            first = head;
            last = tail;
            next = last.Next;
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            // After this exchange, last is the new sentinel; jobs linked after it stay in the
            // queue.
            if (CompareExchange(ref head, last, first) == first)
            {
                cursor = first;
                while (true)
                {
                    if (cursor == last)
                    {
                        break;
                    }
                    taken++;
                    cursor = cursor.Next;
                }
                // Zero taken with a non-zero count means a counted job is still being linked, so
                // the loop backs off and retries.
                if (taken == 0)
                {
                    if (count != 0)
                    {
                        if (backoff == null)
                        {
                            backoff = new SpinBackoff();
                        }
                        backoff.eai();
                        continue;
                    }
                    return null;
                }
                // Example: count 4 with taken 4 stores 0, so a later Enqueue reports wasEmpty
                // true.
                while (true)
                {
                    oldCount = count;
                    newCount = oldCount - taken;
                    observed = System.Threading.Interlocked.CompareExchange(ref count, newCount, oldCount);
                    if (observed == oldCount)
                    {
                        break;
                    }
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
                result = new Job[taken];
                cursor = first.Next;
                for (Int32 index = 0; index < taken; index++)
                {
                    result[index] = cursor.Item;
                    cursor = cursor.Next;
                }
                return result;
            }
            if (backoff == null)
            {
                backoff = new SpinBackoff();
            }
            backoff.eai();
        }
    }

    /// <summary>
    /// Unlocked read of the oldest job; null means no job was linked when head was read.
    /// </summary>
    public Job Peek()
    {
        CountedObjectQueueNode first = null;
        CountedObjectQueueNode next = null;
        first = head;
        next = first.Next;
        if (next != null)
        {
            return next.Item;
        }
        return null;
    }

    /// <summary>
    /// Returns the newest linked job, or null when tail has caught up with head.
    /// </summary>
    public Job PeekLast()
    {
        CountedObjectQueueNode last = null;
        CountedObjectQueueNode next = null;
        last = tail;
        next = last.Next;
        while (next != null)
        {
            CompareExchange(ref tail, next, last);
            last = tail;
            next = last.Next;
        }
        if (last == head)
        {
            return null;
        }
        return last.Item;
    }

    /// <summary>
    /// Always returns the empty string.
    /// </summary>
    public sealed override String ToString()
    {
        return String.Empty;
    }

    /// <summary>
    /// List cell for CountedObjectQueue; the sentinel holds a null Job.
    /// </summary>
    private class CountedObjectQueueNode
    {
        public CountedObjectQueueNode(Job item)
        {
            Item = item;
        }

        /// <summary>
        /// Set once in the constructor; it is never cleared when the node becomes the sentinel.
        /// </summary>
        internal readonly Job Item = null;

        internal CountedObjectQueueNode Next = null;
    }
}
