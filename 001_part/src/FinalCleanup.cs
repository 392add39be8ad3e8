using System;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Base for a looping background task. Subclasses supply RunIteration, and each Release runs one
/// more iteration on a worker thread. Dispose stops that thread and waits for it to finish.
/// </summary>
internal abstract class BackgroundLoop : IDisposable
{
    internal BackgroundLoop(String name, ManagedStateCleaner.QueueLevel options)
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
            throw new EmptyStateException();
        }
        worker.Signal();
    }

    internal void StopAndWait()
    {
        if (disposed)
        {
            throw new EmptyStateException();
        }
        worker.StopAndWait();
    }

    internal void Cancel()
    {
        if (disposed)
        {
            throw new EmptyStateException();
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
            throw new EmptyStateException();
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

    private sealed class WorkerThread : FinalCleanup
    {
        internal WorkerThread(BackgroundLoop owner, String name, ManagedStateCleaner.QueueLevel options)
        {
            if (owner == null)
            {
                throw new InvalidArgumentException();
            }
            this.owner = owner;
            StartThread(Loop, options, String.Empty, false, false);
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
                WaitForSignal();
            }
        }
    }
}

/// <summary>
/// Worker threads linked into one process-wide registry, a doubly linked list under registryLock,
/// so they can all be woken and drained together at shutdown.
/// </summary>
internal abstract class FinalCleanup
{
    static FinalCleanup()
    {
        shuttingDown = 0;
        first = null;
        last = null;
        registryLock = new CriticalLock();
    }

    private static Int32 shuttingDown;

    private static FinalCleanup first;

    private static FinalCleanup last;

    private static CriticalLock registryLock;

    private Thread thread = null;

    private FinalCleanup previous = null;

    private FinalCleanup next = null;

    private volatile Int32 started = 0;

    private readonly CriticalLock startLock = new CriticalLock();

    private Int32 holdCount = 0;

    private ThreadStart body = null;

    private Int32 interval = 30;

    private Boolean runImmediately = true;

    protected volatile Boolean stopRequested = false;

    private Int32 alive = 1;

    private Boolean reservedFlag = false;

    internal FinalCleanup()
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
    internal static void SweepWorkers()
    {
        Int32 lockToken = 0;
        Int32 rounds = 0;
        FinalCleanup current = null;
        // Set before the sweep so that workers woken from Hold see shutdown and stop instead of
        // running their body again.
        System.Threading.Interlocked.Exchange(ref shuttingDown, 1);
        try
        {
            registryLock.Enter(ref lockToken);
            while (first != null)
            {
                current = first;
                while (current != null)
                {
                    // A count of exactly 1 means the worker is parked in Hold. Releasing it brings
                    // the count to 0 and interrupts it.
                    if (current.holdCount == 1)
                    {
                        current.Signal();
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
                ThreadYielder.Wait(20);
                rounds++;
                // Each branch fires only once, on round 10 and on round 25, and only if the sweep
                // is still going.
                if (rounds == 10)
                {
                    Application.DoEvents();
                }
                else if (rounds == 25)
                {
                    AppEnvironment.KillCurrentProcessForever();
                }
            }
        }
        finally
        {
            registryLock.Exit(lockToken);
        }
    }

    /// <summary>
    /// Creates and starts the thread once. A second call returns without effect because started is
    /// checked under startLock. When startRunning is false, the thread holds before running body
    /// until the first Release.
    /// </summary>
    protected void StartThread(ThreadStart body, ManagedStateCleaner.QueueLevel options, String name, Boolean startRunning, Boolean reservedFlag)
    {
        Int32 lockToken = 0;
        if (body == null)
        {
            throw new InvalidArgumentException();
        }
        this.reservedFlag = reservedFlag;
        try
        {
            try
            {
                startLock.Enter(ref lockToken);
                if (started == 1)
                {
                    return;
                }
                this.body = body;
                ManagedStateCleaner.QueueLevel selected = options;
                switch (selected)
                {
                    case ManagedStateCleaner.QueueLevel.Lowest:
                        thread = new Thread(ThreadMain);
                        break;
                    case ManagedStateCleaner.QueueLevel.Low:
                        thread = new Thread(ThreadMain);
                        break;
                    case ManagedStateCleaner.QueueLevel.Normal:
                        thread = new Thread(ThreadMain);
                        break;
                    case ManagedStateCleaner.QueueLevel.High:
                        thread = new Thread(ThreadMain);
                        break;
                    case ManagedStateCleaner.QueueLevel.Highest:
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
            startLock.Exit(lockToken);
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
            registryLock.Enter(ref lockToken);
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
            registryLock.Exit(lockToken);
        }
        if (!runImmediately)
        {
            WaitForSignal();
        }
        // Skip the body if shutdown began while the thread was starting or held. The worker is
        // marked not alive so PumpWorkers unlinks it.
        if (shuttingDown == 0)
        {
            try
            {
                body.Invoke();
            }
            // The abort Mono sends to threads still running at process exit is left alone, so it
            // ends the thread quietly instead of surfacing as an unhandled fault.
            catch (Exception error) when (!(error is ThreadAbortException))
            {
                // alive is cleared before rethrowing so the registry sweep can still drop this
                // worker after the body failed.
                fault = new LookupMissException(error);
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
                registryLock.Enter(ref lockToken);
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
                registryLock.Exit(lockToken);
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
    protected void WaitForSignal()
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
                ThreadYielder.Wait(1);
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
                    ThreadYielder.Wait(-1);
                }
                catch (ThreadInterruptedException)
                {
                    // Once shutdown has begun, a woken worker marks itself not alive exactly once
                    // and never leaves this loop, so it never runs its body again.
                    if (shuttingDown == 1)
                    {
                        while (true)
                        {
                            ThreadYielder.Wait(0);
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
    internal void Signal()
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
        Signal();
    }

    /// <summary>
    /// Sets the stop flag before releasing, so the woken loop exits instead of iterating again. It
    /// then blocks until the thread ends.
    /// </summary>
    internal void StopAndWait()
    {
        this.stopRequested = true;
        Signal();
        thread.Join();
    }

    /// <summary>
    /// Same as StopAndWait, but it gives up after timeout milliseconds and returns whether the
    /// thread ended.
    /// </summary>
    internal Boolean TryStopAndJoin(Int32 timeout)
    {
        this.stopRequested = true;
        Signal();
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

