using System;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Unbounded FIFO of WorkItem values. It keeps a permanent dummy head node, so head and tail are
/// never null and an empty queue is head.Next == null.
/// </summary>
internal sealed class LockFreeQueue
{
    public LockFreeQueue()
    {
        head = new LockFreeQueueNode(null);
        tail = head;
    }

    private static SpinLock swapLock = new SpinLock();

    private LockFreeQueueNode head = null;

    private LockFreeQueueNode tail = null;

    /// <summary>
    /// Compare-and-swap done under one lock shared by every queue of this type, so the value
    /// returned is the prior content of location. The swap happened only when that value equals
    /// comparand.
    /// </summary>
    private static LockFreeQueueNode CompareExchange(ref LockFreeQueueNode location, LockFreeQueueNode value, LockFreeQueueNode comparand)
    {
        Int32 lockToken = 0;
        LockFreeQueueNode original = null;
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
    /// Appends one item using the linked-list scheme: link the node after the true last node, then
    /// try to move tail forward. A null item adds nothing and returns 0.
    /// </summary>
    public Int32 Enqueue(WorkItem item)
    {
        LockFreeQueueNode node = null;
        LockFreeQueueNode last = null;
        LockFreeQueueNode next = null;
        SpinBackoff backoff = null;
        if (item == null)
        {
            return 0;
        }
        node = new LockFreeQueueNode(item);
        while (true)
        {
            last = tail;
            next = last.Next;
            // tail can lag behind the real end while another enqueue is between linking and
            // advancing. Help move it forward before linking.
            while (next != null)
            {
                CompareExchange(ref tail, next, last);
                last = tail;
                next = last.Next;
            }
            // Succeeds only if last is still the real end. Otherwise another producer linked
            // first, and the loop retries after backing off.
            if (CompareExchange(ref last.Next, node, null) == null)
            {
                break;
            }
            if (backoff == null)
            {
                backoff = new SpinBackoff();
            }
            backoff.eai();
        }
        // May fail harmlessly if another thread has already advanced tail past this node.
        CompareExchange(ref tail, node, last);
        return 1;
    }

    /// <summary>
    /// Builds the whole chain privately and links it with one swap, so the copies appear together
    /// and in order. For example, copies = 3 adds three nodes that share one item and returns 3.
    /// Zero or negative copies add nothing.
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
        return copies;
    }

    /// <summary>
    /// Null entries are skipped. For example, {a, null, b} enqueues a then b and returns 2. A null
    /// or all-null array returns 0.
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
        // With no nulls, the caller's array is read directly without a copy.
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
        // Advance tail to the last node of the new chain, not just its first node.
        CompareExchange(ref tail, lastNew, last);
        return nonNullCount;
    }

    /// <summary>
    /// head always points to a dummy node, and the first real item sits in head.Next. On success,
    /// the dequeued node becomes the new dummy.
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
    /// Detaches everything up to the current real end in one swap, by moving head to the last node.
    /// That node becomes the new dummy, so its item is returned but stays in the node. Returns null
    /// when empty, never an empty array.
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
                    // Counts the nodes from the old dummy up to the new one. For example, with
                    // dummy -> a -> b, first is the dummy and last is b, so taken is 2.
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
    /// Reads the front item without removing it. The result can be stale as soon as it returns.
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
    /// The tail is advanced first so the real last node is seen. last == head means only the dummy
    /// remains.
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
        if (last == head)
        {
            return null;
        }
        return last.Item;
    }

    public sealed override String ToString()
    {
        return String.Empty;
    }

    private class LockFreeQueueNode
    {
        public LockFreeQueueNode(WorkItem item)
        {
            Item = item;
        }

        internal readonly WorkItem Item = null;

        internal LockFreeQueueNode Next = null;
    }
}

/// <summary>
/// Base for a looping background task. Subclasses supply RunIteration, and each Release runs one
/// more iteration on a worker thread. Dispose stops that thread and waits for it to finish.
/// </summary>
internal abstract class BackgroundLoop : IDisposable
{
    internal BackgroundLoop(String name, X3.ThreadOptions options)
    {
        worker = new WorkerThread(this, name, options);
    }

    ~BackgroundLoop()
    {
        Dispose2(false);
    }

    internal static void SignalShutdown()
    {
        System.Threading.Interlocked.Exchange(ref shutdownRequested, 1);
    }

    /// <summary>
    /// Wakes the worker for one more iteration. Like the other members, this throws once disposed.
    /// </summary>
    protected void Release()
    {
        if (disposed)
        {
            throw new InternalStateFault();
        }
        worker.Release();
    }

    internal void StopAndWait()
    {
        if (disposed)
        {
            throw new InternalStateFault();
        }
        worker.StopAndWait();
    }

    internal void Cancel()
    {
        if (disposed)
        {
            throw new InternalStateFault();
        }
        worker.Cancel();
    }

    private static Int32 shutdownRequested = 0;

    private Boolean disposed = false;

    private WorkerThread worker = null;

    public sealed override String ToString()
    {
        if (disposed)
        {
            throw new InternalStateFault();
        }
        return String.Empty;
    }

    protected abstract void RunIteration();

    /// <summary>
    /// Only an explicit Dispose stops and joins the worker thread. From the finalizer the worker is
    /// left alone, because it may already be finalized.
    /// </summary>
    protected virtual void Dispose2(Boolean disposing)
    {
        if (disposed)
        {
            return;
        }
        disposed = true;
        if ((disposing) && (worker != null))
        {
            worker.StopAndWait();
            worker = null;
        }
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
        Dispose2(true);
        GC.SuppressFinalize(this);
    }

    private sealed class WorkerThread : WorkerBase
    {
        internal WorkerThread(BackgroundLoop owner, String name, X3.ThreadOptions options)
        {
            if (owner == null)
            {
                throw new NullArgumentFault();
            }
            this.owner = owner;
            Start(Loop, options, String.Empty, false, false);
        }

        private readonly BackgroundLoop owner = null;

        /// <summary>
        /// Each pass runs one iteration and then holds until Release, Cancel or StopAndWait wakes
        /// it. The stop flag is checked before the next iteration, so a stop ends the loop without
        /// another call to RunIteration.
        /// </summary>
        private void Loop()
        {
            while (true)
            {
                if (this.stopRequested)
                {
                    return;
                }
                try
                {
                    // Exceptions from one iteration are swallowed so the loop keeps serving later
                    // requests.
                    owner.RunIteration();
                }
                catch (Exception)
                {
                }
                // The process-wide shutdown flag ends every loop after its current iteration. It
                // is set by SignalShutdown.
                if (shutdownRequested != 0)
                {
                    break;
                }
                Hold();
            }
        }
    }
}

/// <summary>
/// Worker threads linked into one process-wide registry, a doubly linked list under registryLock,
/// so they can all be woken and drained together at shutdown.
/// </summary>
internal abstract class WorkerBase
{
    static WorkerBase()
    {
        shuttingDown = 0;
        first = null;
        last = null;
        registryLock = new SpinLock();
    }

    private static Int32 shuttingDown;

    private static WorkerBase first;

    private static WorkerBase last;

    private static SpinLock registryLock;

    private Thread thread = null;

    private WorkerBase previous = null;

    private WorkerBase next = null;

    private volatile Int32 started = 0;

    private readonly SpinLock startLock = new SpinLock();

    private Int32 holdCount = 0;

    private ThreadStart body = null;

    private Int32 interval = 30;

    private Boolean runImmediately = true;

    protected volatile Boolean stopRequested = false;

    private Int32 alive = 1;

    private Boolean reservedFlag = false;

    internal WorkerBase()
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal Int32 get_Interval()
    {
        return interval;
    }

    /// <summary>
    /// Values of zero or below are ignored, so interval stays positive.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal void set_Interval(Int32 value)
    {
        if ((interval != value) && (value > 0))
        {
            interval = value;
        }
    }

    /// <summary>
    /// Runs at shutdown while holding the registry lock. It keeps sweeping the worker list,
    /// releasing each parked worker and unlinking those marked not alive, and stops only when the
    /// list is empty.
    /// </summary>
    internal static void PumpWorkers()
    {
        Int32 lockToken = 0;
        Int32 rounds = 0;
        WorkerBase current = null;
        // Set before the sweep so that workers woken from Hold see shutdown and stop instead of
        // running their body again.
        System.Threading.Interlocked.Exchange(ref shuttingDown, 1);
        try
        {
            registryLock.Acquire(ref lockToken);
            while (first != null)
            {
                current = first;
                while (current != null)
                {
                    // A count of exactly 1 means the worker is parked in Hold. Releasing it brings
                    // the count to 0 and interrupts it.
                    if (current.holdCount == 1)
                    {
                        current.Release();
                    }
                    else if (current.alive == 0)
                    {
                        if (current == first)
                        {
                            first = current.next;
                            if (first == null)
                            {
                                last = null;
                            }
                            else
                            {
                                first.previous = null;
                            }
                        }
                        else if (current == last)
                        {
                            last = current.previous;
                            last.next = null;
                        }
                        else
                        {
                            current.previous.next = current.next;
                            current.next.previous = current.previous;
                        }
                    }
                    // current.next is still intact after an unlink, because only its neighbours'
                    // links were rewritten.
                    current = current.next;
                }
                MemoryPressure.eac(20);
                rounds++;
                // Each branch fires only once, on round 10 and on round 25, and only if the sweep
                // is still going.
                if (rounds == 10)
                {
                    Application.DoEvents();
                }
                else if (rounds == 25)
                {
                    CursorCatalog.B();
                }
            }
        }
        finally
        {
            registryLock.Release(lockToken);
        }
    }

    /// <summary>
    /// Creates and starts the thread once. A second call returns without effect because started is
    /// checked under startLock. When startRunning is false, the thread holds before running body
    /// until the first Release.
    /// </summary>
    protected void Start(ThreadStart body, X3.ThreadOptions options, String name, Boolean startRunning, Boolean reservedFlag)
    {
        Int32 lockToken = 0;
        if (body == null)
        {
            throw new NullArgumentFault();
        }
        this.reservedFlag = reservedFlag;
        try
        {
            try
            {
                startLock.Acquire(ref lockToken);
                if (started == 1)
                {
                    return;
                }
                this.body = body;
                X3.ThreadOptions selected = options;
                switch (selected)
                {
                    case X3.ThreadOptions.T16:
                        thread = new Thread(ThreadMain);
                        break;
                    case X3.ThreadOptions.T17:
                        thread = new Thread(ThreadMain);
                        break;
                    case X3.ThreadOptions.T18:
                        thread = new Thread(ThreadMain);
                        break;
                    case X3.ThreadOptions.T19:
                        thread = new Thread(ThreadMain);
                        break;
                    case X3.ThreadOptions.T20:
                        thread = new Thread(ThreadMain);
                        break;
                    default:
                        thread = new Thread(ThreadMain);
                        break;
                }
                // The name parameter is not applied to the thread.
                thread.Name = " ";
                if (!startRunning)
                {
                    runImmediately = false;
                }
                started = 1;
                // Marked as a background thread so it cannot keep the process alive on exit.
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception)
            {
            }
        }
        finally
        {
            startLock.Release(lockToken);
        }
    }

    /// <summary>
    /// Thread entry point. The worker links itself at the front of the shared registry before doing
    /// anything, so PumpWorkers can reach it even while it is held at start.
    /// </summary>
    private void ThreadMain()
    {
        Int32 lockToken = 0;
        Exception fault = null;
        try
        {
            registryLock.Acquire(ref lockToken);
            if (first == null)
            {
                first = this;
                last = this;
            }
            else
            {
                next = first;
                first.previous = this;
                first = this;
            }
        }
        finally
        {
            registryLock.Release(lockToken);
        }
        if (!runImmediately)
        {
            Hold();
        }
        // Skip the body if shutdown began while the thread was starting or held. The worker is
        // marked not alive so PumpWorkers unlinks it.
        if (shuttingDown == 0)
        {
            try
            {
                body.Invoke();
            }
            catch (Exception error)
            {
                // alive is cleared before rethrowing so the registry sweep can still drop this
                // worker after the body failed.
                fault = new ObjectFault(error);
                System.Threading.Interlocked.Exchange(ref alive, 0);
                throw fault;
            }
        }
        else
        {
            System.Threading.Interlocked.Exchange(ref alive, 0);
            return;
        }
        // After shutdown starts, PumpWorkers owns the registry and unlinks dead entries itself.
        // The worker only clears its alive flag in that case.
        if (shuttingDown == 0)
        {
            try
            {
                registryLock.Acquire(ref lockToken);
                // Unlink this worker under the registry lock, covering the cases of only entry,
                // first entry, last entry and middle entry.
                if (this == first)
                {
                    if (this == last)
                    {
                        first = null;
                        last = null;
                    }
                    else
                    {
                        first = next;
                        first.previous = null;
                    }
                    System.Threading.Interlocked.Exchange(ref alive, 0);
                    return;
                }
                if (this == last)
                {
                    last = previous;
                    last.next = null;
                    System.Threading.Interlocked.Exchange(ref alive, 0);
                    return;
                }
                next.previous = previous;
                previous.next = next;
                System.Threading.Interlocked.Exchange(ref alive, 0);
            }
            finally
            {
                registryLock.Release(lockToken);
            }
        }
        else
        {
            System.Threading.Interlocked.Exchange(ref alive, 0);
        }
    }

    /// <summary>
    /// Blocks the calling worker until a matching Release. holdCount counts holds minus releases: 1
    /// means a hold is waiting, and a negative value means releases arrived first. For example, a
    /// Release at -1 followed by a Hold returns at once and resets the count to 0.
    /// </summary>
    protected void Hold()
    {
        Int32 count = 0;
        Int32 observed = 0;
        Boolean firstInterrupt = true;
        // A result below zero means releases outnumbered holds before this call, so the hold is
        // consumed without waiting.
        count = System.Threading.Interlocked.Increment(ref holdCount);
        if (count < 0)
        {
            while (true)
            {
                // Reset to 0 only if no other Release or Hold changed the count in between.
                // Otherwise retry with the fresh value.
                observed = System.Threading.Interlocked.CompareExchange(ref holdCount, 0, count);
                if (observed == count)
                {
                    return;
                }
                MemoryPressure.eac(1);
                count = holdCount;
                if (!(count < 0))
                {
                    break;
                }
            }
            return;
        }
        // During shutdown the count is forced to 1, so the worker always parks and PumpWorkers can
        // find it by holdCount == 1 and release it.
        if (shuttingDown == 1)
        {
            count = 1;
            System.Threading.Interlocked.Exchange(ref holdCount, 1);
        }
        if (count == 1)
        {
            while (true)
            {
                try
                {
                    // Release wakes this wait with Thread.Interrupt, so the
                    // ThreadInterruptedException handler below is the normal way out.
                    MemoryPressure.eac(-1);
                }
                catch (ThreadInterruptedException)
                {
                    // Once shutdown has begun, a woken worker marks itself not alive exactly once
                    // and never leaves this loop, so it never runs its body again.
                    if (shuttingDown == 1)
                    {
                        while (true)
                        {
                            MemoryPressure.eac(0);
                            if (firstInterrupt)
                            {
                                firstInterrupt = false;
                                System.Threading.Interlocked.Exchange(ref alive, 0);
                            }
                        }
                    }
                    // A positive count after the interrupt means another hold is still pending, so
                    // the worker waits again instead of returning.
                    if (holdCount > 0)
                    {
                        continue;
                    }
                    break;
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Undoes one Hold. Only the transition to exactly 0 interrupts the thread, so surplus releases
    /// never interrupt a worker that is not waiting.
    /// </summary>
    internal void Release()
    {
        Int32 count = 0;
        count = System.Threading.Interlocked.Decrement(ref holdCount);
        if (count == 0)
        {
            thread.Interrupt();
            return;
        }
        // Releases with no matching hold push the count below zero. Past -65536 it is put back to
        // 0 so repeated releases cannot drive it toward overflow. The compare only succeeds if
        // nobody changed the count meanwhile.
        if (count < -65536)
        {
            System.Threading.Interlocked.CompareExchange(ref holdCount, 0, count);
        }
    }

    internal void Join()
    {
        thread.Join();
    }

    internal void Cancel()
    {
        this.stopRequested = true;
        Release();
    }

    /// <summary>
    /// Sets the stop flag before releasing, so the woken loop exits instead of iterating again. It
    /// then blocks until the thread ends.
    /// </summary>
    internal void StopAndWait()
    {
        this.stopRequested = true;
        Release();
        thread.Join();
    }

    /// <summary>
    /// Same as StopAndWait, but it gives up after timeout milliseconds and returns whether the
    /// thread ended.
    /// </summary>
    internal Boolean TryStopAndJoin(Int32 timeout)
    {
        this.stopRequested = true;
        Release();
        return thread.Join(timeout);
    }

    internal Boolean TryJoin(Int32 timeout)
    {
        return thread.Join(timeout);
    }

    public sealed override String ToString()
    {
        return String.Empty;
    }
}

/// <summary>
/// Variant of LockFreeQueue that also keeps a pending count. Enqueue reports through wasEmpty
/// whether the count was zero just before its own increment. That lets the caller tell which
/// enqueue turned an idle queue busy.
/// </summary>
internal sealed class CountedQueue
{
    public CountedQueue()
    {
        head = new CountedQueueNode(null);
        tail = head;
    }

    private static SpinLock swapLock = new SpinLock();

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
            // The count is raised before linking, and Dequeue spins while the count is nonzero but
            // nothing is linked yet. The order keeps callers from seeing an empty queue while an
            // enqueue is in flight.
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
                // oldCount comes from this thread's own successful increment, so at most one
                // concurrent enqueue sees zero.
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
                // A nonzero count with no linked node means a producer has counted but not linked
                // yet. Spin until the node appears rather than report empty.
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
                // The count is lowered only after head has moved, so it never drops below the
                // number of linked items.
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
                // Nothing was detached, but a pending producer has already counted its items.
                // Retry instead of returning null.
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
                while (true)
                {
                    oldCount = count;
                    // Subtract exactly the number of nodes taken, in one step. For example, a
                    // count of 5 with taken = 3 leaves 2.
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

    public sealed override String ToString()
    {
        return String.Empty;
    }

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
/// Same design as CountedQueue, holding Job values instead of WorkItem values. The count is raised
/// before a chain is linked and lowered only after head has moved past it, so a nonzero count with
/// no linked node means a producer is between those two steps.
/// </summary>
internal sealed class CountedObjectQueue
{
    public CountedObjectQueue()
    {
        head = new CountedObjectQueueNode(null);
        tail = head;
    }

    private static SpinLock swapLock = new SpinLock();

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
    /// Same protocol as CountedQueue.Enqueue: the count goes up first, and wasEmpty is set only
    /// when the item was actually linked. A null item leaves wasEmpty untouched and returns 0.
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
    /// Spins while the count is nonzero but no node is linked, so a null result means the queue was
    /// truly empty at that moment.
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
    /// Takes every linked Job in one swap and lowers the count by the number taken. Returns null
    /// only when both the list and the count are empty.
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

    public sealed override String ToString()
    {
        return String.Empty;
    }

    private class CountedObjectQueueNode
    {
        public CountedObjectQueueNode(Job item)
        {
            Item = item;
        }

        internal readonly Job Item = null;

        internal CountedObjectQueueNode Next = null;
    }
}
