/*
 * Runs user callbacks from background work items and timers, coordinated by a token-based SpinLock
 * and, in RegisteredTimer and PeriodicWorker, by per-object version counters. RegisteredTimer
 * hands OnWork with its current version to X3.dyh. OnWork marks the timer running and posts a
 * signal through CallbackRegistration and BaseForm, and Fire then runs the callback and
 * reschedules. A static registry lets TickAll force every due timer. ThreadPoolTimerScheduler and
 * ConditionalTimer pass one run of work to X3.dyi and finish it through a zero-period
 * RegisteredTimer; ConditionalTimer also polls a condition through a second RegisteredTimer.
 * Pause, SetPeriod, Dispose and each unpaused finished run bump the version, so schedules made
 * earlier are dropped when they arrive.
 */
#pragma warning disable 0105
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;



#pragma warning restore 0105
#pragma warning disable 0219, 1573, 1570, 1584, 1591, 1658

/// <summary>
/// Runs OnTick once per successful TryStart, then OnComplete through a zero-period RegisteredTimer.
/// Running stays true from TryStart until RunComplete finishes, so any TryStart in between returns
/// false.
/// </summary>
internal sealed class ThreadPoolTimerScheduler : System.IDisposable
{

#pragma warning restore 1591

    internal const X3.ThreadOptions MaxWaitTime = X3.ThreadOptions.LongRunning;
    /// <summary>
    /// Guards only the check-and-set in TryStart; the other methods read the volatile flags without
    /// taking it.
    /// </summary>
    internal SpinLock StateLock = new SpinLock();
    internal volatile bool IsDisposed = false;
    internal volatile bool Running = false;
    /// <summary>
    /// Captured by TryStart; RunComplete passes this field to OnComplete rather than the argument
    /// it receives.
    /// </summary>
    internal object State = null;
    internal System.Threading.TimerCallback OnTick = null;
    internal System.Threading.TimerCallback OnComplete = null;
    internal System.Threading.WaitCallback WorkCallback = null;
    /// <summary>
    /// A fresh timer is made on every RunTick and replaces the previous run's timer. Dispose
    /// releases it, but the finalizer path does not.
    /// </summary>
    internal RegisteredTimer CurrentTimer = null;
#pragma warning disable 1591
    internal ThreadPoolTimerScheduler(System.Threading.TimerCallback onTick, System.Threading.TimerCallback onComplete)
    {
        OnTick = onTick;
        OnComplete = onComplete;
        WorkCallback = new System.Threading.WaitCallback(RunTick);
    }


    /// <summary>
    /// Passes false, so only the flag is set; the finalizer does not touch CurrentTimer, as is
    /// usual for finalizers that might run after the objects they reference.
    /// </summary>
    ~ThreadPoolTimerScheduler()
    {
        MarkDisposed(false);
    }
#pragma warning restore 1591


    /// <summary>
    /// The argument is not read. The result is true from a successful TryStart until RunComplete
    /// clears Running.
    /// </summary>
    internal bool IsActive(object state)
    {
        return Running;
    }
#pragma warning disable 1591


    /// <summary>
    /// Double-checked start. The unlocked read of Running skips the lock when a run is already
    /// active, and the re-check under the lock catches a start that another thread completed in
    /// between. Only the caller that flips Running gets true. Disposal is checked on both sides of
    /// the lock, so a Dispose that races the start still makes it throw.
    /// </summary>
    internal bool TryStart(object state)
    {
        int lockToken = 0;
        if (IsDisposed)
        {
            throw new InternalStateFault();
        }
        if (!Running)
        {
            try
            {
                StateLock.Acquire(ref lockToken);
                if (IsDisposed)
                {
                    throw new InternalStateFault();
                }
                if (Running)
                {
                    return false;
                }
                Running = true;
                State = state;
                // WorkCallback is handed off while StateLock is still held; RunTick itself never
                // takes the lock, so this cannot block on it.
                X3.dyi(WorkCallback, State, X3.Y3.High, X3.ThreadOptions.LongRunning);
                return true;
            }
            finally
            {
                // The finally also runs on the early return and on the throw inside the lock, so
                // every path that acquired the lock releases it.
                StateLock.Release(lockToken);
            }
        }
        return false;
    }


    /// <summary>
    /// OnTick exceptions are swallowed so that the completion timer is still created and Running is
    /// eventually cleared. Without that, one throwing tick would block every later TryStart.
    /// </summary>
    internal void RunTick(object state)
    {
        if (IsDisposed)
        {
            return;
        }
        try
        {
            OnTick(state);
        }
        catch (System.Exception)
        {
        }
        // The timer from the previous run is disposed before it is replaced, so its registry slot
        // and callback registration are released.
        if (CurrentTimer != null)
        {
            CurrentTimer.Dispose();
            CurrentTimer = null;
        }
        // Period 0 with start true sets dueTime to the current tick, so RunComplete is due at
        // once. RunComplete pauses the timer so it fires only this once.
        CurrentTimer = new RegisteredTimer(new System.Threading.TimerCallback(RunComplete), State, 0, true);
    }


    /// <summary>
    /// Returns without clearing Running when disposed; TryStart throws on a disposed instance
    /// anyway.
    /// </summary>
    internal void RunComplete(object state)
    {
        if (IsDisposed)
        {
            return;
        }
        // Pause sets paused and bumps the timer's version. When Fire returns from this callback it
        // therefore sees paused and does not reschedule the zero-period timer; without it
        // RunComplete would repeat with no delay.
        CurrentTimer.Pause();
        try
        {
            OnComplete(State);
        }
        catch (System.Exception)
        {
        }
        // Cleared only after OnComplete returns, so a new TryStart cannot overlap the completion
        // of the previous run.
        Running = false;
    }
    public sealed override string ToString()
    {
        return string.Empty;
    }


    /// <summary>
    /// The flag makes this idempotent. Only the explicit Dispose path (disposing true) touches
    /// CurrentTimer.
    /// </summary>
    internal void MarkDisposed(bool disposing)
    {
        if (!IsDisposed)
        {
            IsDisposed = true;
            if (disposing && CurrentTimer != null)
            {
                CurrentTimer.Dispose();
                CurrentTimer = null;
            }
        }
    }


    /// <summary>
    /// Release all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        if (IsDisposed)
        {
            return;
        }
        MarkDisposed(true);
        // Cleanup already ran, so the finalizer is not needed.
        System.GC.SuppressFinalize(this);
    }

}



/// <summary>
/// Like ThreadPoolTimerScheduler, but between onTick and onComplete it can wait until a polled
/// condition reports done. A RegisteredTimer runs Poll every pollPeriod while the wait lasts, and a
/// second zero-period RegisteredTimer runs onComplete.
/// </summary>
internal sealed class ConditionalTimer : System.IDisposable
{

#pragma warning restore 1591

    private const X3.ThreadOptions SchedulerOptions = X3.ThreadOptions.LongRunning;
    private SpinLock stateLock = new SpinLock();
    private volatile bool isDisposed = false;
    private volatile bool running = false;
    private object state = null;
    private System.Threading.TimerCallback onTick = null;
    private System.Threading.TimerCallback onComplete = null;
    /// <summary>
    /// Called by Poll with the run's state. It sets its ref argument to true when the wait may end.
    /// </summary>
    private ConditionalTimer.WorkDelegate condition = null;
    private System.Threading.WaitCallback workCallback = null;
    /// <summary>
    /// Recreated on every TryStart with pollPeriod and paused once RunWork stops waiting.
    /// </summary>
    private RegisteredTimer pollTimer = null;
    private RegisteredTimer completeTimer = null;
    private int pollPeriod = 0;
    /// <summary>
    /// When false, RunWork does not wait, and Poll still calls the condition but ignores its
    /// result.
    /// </summary>
    private bool waitForCondition = true;
    /// <summary>
    /// Written by RunWork and read by Poll on other threads without the lock, hence volatile; the
    /// same holds for conditionMet, which goes the other way.
    /// </summary>
    private volatile bool workDone = false;
    private volatile bool conditionMet = false;
#pragma warning disable 1591
    internal ConditionalTimer(System.Threading.TimerCallback tick, System.Threading.TimerCallback complete, ConditionalTimer.WorkDelegate check, int period, bool wait)
    {
        if (tick == null)
        {
            throw new NullArgumentFault();
        }
        if (complete == null)
        {
            throw new NullArgumentFault();
        }
        if (check == null)
        {
            throw new NullArgumentFault();
        }
        // Zero is accepted. With period 0 the poll timer is due again as soon as each Poll
        // finishes.
        if (period < 0)
        {
            throw new NullArgumentFault();
        }
        waitForCondition = wait;
        pollPeriod = period;
        onTick = tick;
        onComplete = complete;
        condition = check;
        workCallback = new System.Threading.WaitCallback(RunWork);
    }


    ~ConditionalTimer()
    {
        MarkDisposed(false);
    }
#pragma warning restore 1591


    internal bool IsActive(object value)
    {
        return running;
    }
#pragma warning disable 1591


    internal bool TryStart(object value)
    {
        int lockToken = 0;
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        if (!running)
        {
            try
            {
                stateLock.Acquire(ref lockToken);
                if (isDisposed)
                {
                    throw new InternalStateFault();
                }
                if (running)
                {
                    return false;
                }
                running = true;
                // Both flags are reset before the new poll timer starts. A conditionMet left over
                // from the last run would otherwise end this run's wait at once.
                workDone = false;
                conditionMet = false;
                state = value;
                if (pollTimer != null)
                {
                    pollTimer.Dispose();
                    pollTimer = null;
                }
                // Polling starts before the work is dispatched, so Poll can run while onTick is
                // still executing; Poll ignores results until workDone is set.
                pollTimer = new RegisteredTimer(new System.Threading.TimerCallback(Poll), state, pollPeriod, true);
                X3.dyi(workCallback, state, X3.Y3.High, X3.ThreadOptions.LongRunning);
                return true;
            }
            finally
            {
                stateLock.Release(lockToken);
            }
        }
        return false;
    }


    /// <summary>
    /// Runs on the work item dispatched by TryStart. The wait loop has no timeout, so a condition
    /// that never reports done keeps this thread here until it does.
    /// </summary>
    private void RunWork(object value)
    {
        int pollCount = 0;
        if (isDisposed)
        {
            return;
        }
        try
        {
            onTick(value);
        }
        catch (System.Exception)
        {
        }
        if (waitForCondition)
        {
            // Set only after onTick returns, so a poll that started during onTick cannot end the
            // wait.
            workDone = true;
            while (true)
            {
                if (conditionMet)
                {
                    break;
                }
                pollCount++;
                // Every 20th iteration calls TryTick, which signals the poll timer immediately
                // instead of waiting out a long pollPeriod. For example, pollCount runs 1 to 20,
                // TryTick fires, and the count restarts at 0.
                if (pollCount == 20)
                {
                    pollCount = 0;
                    pollTimer.TryTick();
                }
                MemoryPressure.eac(10);
            }
        }
        // Stops further polls once the wait ends; with waitForCondition false this happens right
        // after onTick.
        pollTimer.Pause();
        if (completeTimer != null)
        {
            completeTimer.Dispose();
            completeTimer = null;
        }
        // Same single-shot completion as ThreadPoolTimerScheduler; RunComplete pauses this timer
        // before calling onComplete so it does not repeat.
        completeTimer = new RegisteredTimer(new System.Threading.TimerCallback(RunComplete), state, 0, true);
    }


    private void RunComplete(object value)
    {
        if (isDisposed)
        {
            return;
        }
        completeTimer.Pause();
        try
        {
            onComplete(state);
        }
        catch (System.Exception)
        {
        }
        running = false;
    }


    /// <summary>
    /// workDone is read before the condition runs, and conditionMet is set only if the work had
    /// already finished when this check began. For example, if a poll starts during onTick (wasDone
    /// false) and onTick ends before the condition returns true, that true is ignored. The next
    /// poll, with wasDone and done both true, ends the wait.
    /// </summary>
    private void Poll(object value)
    {
        bool wasDone = false;
        bool done = false;
        if (isDisposed)
        {
            return;
        }
        if (waitForCondition)
        {
            wasDone = workDone;
        }
        try
        {
            // Uses the state field, not the argument. If the delegate throws after setting done,
            // the value it set is kept because done is passed by ref.
            condition(state, ref done);
        }
        catch (System.Exception)
        {
        }
        if (waitForCondition)
        {
            if (wasDone)
            {
                if (done)
                {
                    conditionMet = true;
                }
            }
        }
    }
    public sealed override string ToString()
    {
        return string.Empty;
    }


    /// <summary>
    /// Both timers are disposed only on explicit Dispose; the finalizer path just sets the flag.
    /// </summary>
    private void MarkDisposed(bool disposing)
    {
        if (!isDisposed)
        {
            isDisposed = true;
            if (disposing)
            {
                if (completeTimer != null)
                {
                    completeTimer.Dispose();
                    completeTimer = null;
                }
                if (pollTimer != null)
                {
                    pollTimer.Dispose();
                    pollTimer = null;
                }
            }
        }
    }


    /// <summary>
    /// Release all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        if (isDisposed)
        {
            return;
        }
        MarkDisposed(true);
        System.GC.SuppressFinalize(this);
    }

    public delegate void WorkDelegate(object state, ref bool done);

}



/// <summary>
/// Binds a SignalHandler to the slot returned by BaseForm.RegisterInvoke and passes that slot to
/// every later PostInvoke call.
/// </summary>
internal sealed class CallbackRegistration
{

#pragma warning restore 1591

    private int slot = 0;
#pragma warning disable 1591
    public CallbackRegistration(CallbackRegistration.SignalHandler handler)
    {
        slot = BaseForm.RegisterInvoke(handler);
        // A negative slot means registration failed. Because RegisteredTimer creates its
        // registration first, its constructor also throws before anything is scheduled.
        if (slot < 0)
        {
            throw new InvalidStateFault();
        }
    }
    /// <summary>
    /// No checks here; callers pass the version they have already validated.
    /// </summary>
    internal void Signal(uint version)
    {
        BaseForm.PostInvoke(version, slot);
    }

    public delegate void SignalHandler(uint version);
}



/// <summary>
/// Repeats a callback every period until paused or disposed. Each run either re-dispatches itself
/// through X3.dyh or, for short periods, loops on the same thread.
/// </summary>
internal class PeriodicWorker : System.IDisposable
{

#pragma warning restore 1591

    private const X3.ThreadOptions TimerOptions = X3.ThreadOptions.Periodic;
    private volatile bool isDisposed = false;
    private object state = null;
    /// <summary>
    /// Volatile because GetPeriod and the first comparison in SetPeriod read it without the lock.
    /// </summary>
    private volatile int period = 0;
    private System.Threading.TimerCallback callback = null;
    private System.Threading.WaitCallback workCallback = null;
    /// <summary>
    /// True only while the callback executes; MarkDisposed spins on it.
    /// </summary>
    private volatile bool running = false;
    private volatile bool paused = true;
    private SpinLock stateLock = new SpinLock();
    /// <summary>
    /// Each dispatch carries the version current when it was made, and Run executes only if that
    /// still matches. For example, Resume at version 3 dispatches 3; Pause bumps to 4; when the
    /// item arrives Run sees 3 ≠ 4 and exits.
    /// </summary>
    private int version = 0;
#pragma warning disable 1591
    internal PeriodicWorker(System.Threading.TimerCallback callback, object state, int period, bool start)
    {
        if (callback == null)
        {
            throw new NullArgumentFault();
        }
        if (period < 0)
        {
            throw new NullArgumentFault();
        }
        this.period = period;
        this.state = state;
        this.callback = callback;
        workCallback = new System.Threading.WaitCallback(Run);
        if (start)
        {
            paused = false;
            // The version is boxed as uint; Run unboxes it with the same type.
            X3.dyh(workCallback, (object)(uint)version, this.period, X3.ThreadOptions.Periodic);
            return;
        }
        paused = true;
    }


    ~PeriodicWorker()
    {
        MarkDisposed(false);
    }
#pragma warning restore 1591


    internal object GetState()
    {
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        return state;
    }
#pragma warning disable 1591
    internal int GetPeriod()
    {
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        return period;
    }


    /// <summary>
    /// Returns with no effect for an unchanged period. A change bumps the version so any pending
    /// run with the old period is dropped, then re-dispatches at once if running. While paused, the
    /// new period only takes effect on Resume.
    /// </summary>
    internal void SetPeriod(int value)
    {
        int lockToken = 0;
        int newVersion = 0;
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        if (value < 0)
        {
            throw new NullArgumentFault();
        }
        if (period != value)
        {
            try
            {
                stateLock.Acquire(ref lockToken);
                if (isDisposed)
                {
                    throw new InternalStateFault();
                }
                if (period == value)
                {
                    return;
                }
                period = value;
                newVersion = System.Threading.Interlocked.Increment(ref version);
                if (!paused)
                {
                    X3.dyh(workCallback, (object)(uint)newVersion, period, X3.ThreadOptions.Periodic);
                }
            }
            finally
            {
                stateLock.Release(lockToken);
            }
        }
    }


    /// <summary>
    /// Invalidates pending dispatches through the version bump but does not wait for a callback
    /// already executing.
    /// </summary>
    internal void Pause()
    {
        int lockToken = 0;
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        if (paused)
        {
            return;
        }
        try
        {
            stateLock.Acquire(ref lockToken);
            if (isDisposed)
            {
                throw new InternalStateFault();
            }
            if (paused)
            {
                return;
            }
            paused = true;
            System.Threading.Interlocked.Increment(ref version);
        }
        finally
        {
            stateLock.Release(lockToken);
        }
    }


    /// <summary>
    /// No version bump is needed: Pause already invalidated older dispatches, so one carrying the
    /// current version is the only live one.
    /// </summary>
    internal void Resume()
    {
        int lockToken = 0;
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        if (!paused)
        {
            return;
        }
        try
        {
            stateLock.Acquire(ref lockToken);
            if (isDisposed)
            {
                throw new InternalStateFault();
            }
            if (!paused)
            {
                return;
            }
            paused = false;
            X3.dyh(workCallback, (object)(uint)version, period, X3.ThreadOptions.Periodic);
        }
        finally
        {
            stateLock.Release(lockToken);
        }
    }


    /// <summary>
    /// The loop exits without running the callback when the worker is paused, another Run is
    /// mid-callback, or the dispatched version is stale.
    /// </summary>
    private void Run(object scheduledVersion)
    {
        int lockToken = 0;
        int currentVersion = 0;
        while (true)
        {
            if (isDisposed)
            {
                running = false;
                return;
            }
            try
            {
                stateLock.Acquire(ref lockToken);
                if (isDisposed)
                {
                    running = false;
                    break;
                }
                if (paused)
                {
                    break;
                }
                if (running)
                {
                    break;
                }
                currentVersion = version;
                if (currentVersion != (uint)scheduledVersion)
                {
                    break;
                }
                // Set under the lock so at most one Run executes the callback at a time.
                running = true;
            }
            finally
            {
                stateLock.Release(lockToken);
            }
            try
            {
                // Runs outside the lock. The SpinLock is not reentrant, so this lets the callback
                // call Pause or SetPeriod without spinning forever.
                callback(state);
            }
            catch (System.Exception)
            {
            }
            bool runAgain = false;
            try
            {
                stateLock.Acquire(ref lockToken);
                if (isDisposed)
                {
                    running = false;
                    break;
                }
                if (!paused)
                {
                    // The bump also invalidates anything dispatched during the callback. For
                    // example, SetPeriod during a run at version 5 dispatches 6; this bump to 7
                    // makes that item stale, and only the dispatch made here survives.
                    currentVersion = System.Threading.Interlocked.Increment(ref version);
                    // Periods of 50 or more re-dispatch and leave this thread. Shorter ones stay
                    // in the loop; for example, period 20 runs again here after the
                    // MemoryPressure.eac call.
                    if (period >= 50)
                    {
                        X3.dyh(workCallback, (object)(uint)currentVersion, period, X3.ThreadOptions.Periodic);
                        break;
                    }
                    scheduledVersion = (uint)currentVersion;
                    runAgain = true;
                }
            }
            finally
            {
                // Cleared on every path out of the second locked block, including the break, so
                // MarkDisposed's wait can end.
                running = false;
                stateLock.Release(lockToken);
            }
            if (!runAgain)
            {
                break;
            }
            MemoryPressure.eac(period);
        }
    }
    public sealed override string ToString()
    {
        return string.Empty;
    }


    /// <summary>
    /// The explicit path pauses and bumps the version under the lock, then spins until running
    /// clears. After Dispose returns, no callback is in progress, and later dispatches exit on
    /// isDisposed. The spin only ends once the current callback returns.
    /// </summary>
    private void MarkDisposed(bool disposing)
    {
        int lockToken = 0;
        SpinBackoff backoff = null;
        if (!isDisposed)
        {
            isDisposed = true;
            if (disposing)
            {
                try
                {
                    stateLock.Acquire(ref lockToken);
                    paused = true;
                    System.Threading.Interlocked.Increment(ref version);
                }
                finally
                {
                    stateLock.Release(lockToken);
                }
                while (running)
                {
                    // Created lazily, so disposal costs no allocation when no callback is running.
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
            }
        }
    }


    /// <summary>
    /// Release all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        if (isDisposed)
        {
            return;
        }
        MarkDisposed(true);
        System.GC.SuppressFinalize(this);
    }
}




/// <summary>
/// A versioned timer whose callback runs in Fire, reached through CallbackRegistration. Each
/// instance also sits in a static registry so TickAll can fire due timers early.
/// </summary>
internal sealed class RegisteredTimer : System.IDisposable
{

#pragma warning restore 1591

    private const X3.ThreadOptions TimerOptions = X3.ThreadOptions.Timer;
    private static SpinLock registryLock;

    /// <summary>
    /// Shared by all instances and guarded by registryLock. It starts at 1024 slots and grows by
    /// 1024 when full; null slots are free.
    /// </summary>
    private static RegisteredTimer[] registry;
    static RegisteredTimer()
    {
        registryLock = null;
        registry = null;
        registryLock = new SpinLock();
        registry = new RegisteredTimer[1024];
        for (int index = 0; index < registry.Length; index++)
        {
            registry[index] = null;
        }
    }

    private volatile bool isDisposed = false;
    private object state = null;
    private volatile int period = 0;
    private System.Threading.TimerCallback callback = null;
    private System.Threading.WaitCallback workCallback = null;
    private volatile bool running = false;
    private volatile bool paused = true;
    private SpinLock stateLock = new SpinLock();
    private int version = 0;
    /// <summary>
    /// The tick count at which the next tick is due. It is reset whenever a run is scheduled, and
    /// TickAll compares against it.
    /// </summary>
    private volatile int dueTime = 0;
    private CallbackRegistration registration = null;

#pragma warning disable 1591
    internal RegisteredTimer(System.Threading.TimerCallback callback, object state, int period, bool start)
    {
        if (callback == null)
        {
            throw new NullArgumentFault();
        }
        if (period < 0)
        {
            throw new NullArgumentFault();
        }
        // Created before anything else, so a failed registration throws before any dispatch or
        // registry entry exists.
        registration = new CallbackRegistration(new CallbackRegistration.SignalHandler(Fire));
        this.period = period;
        this.state = state;
        this.callback = callback;
        workCallback = new System.Threading.WaitCallback(OnWork);
        if (start)
        {
            paused = false;
            dueTime = System.Environment.TickCount + this.period;
            X3.dyh(workCallback, (object)(uint)version, this.period, X3.ThreadOptions.Timer);
        }
        else
        {
            paused = true;
        }
        // Registered after the first dispatch, so OnWork may already be running; only TickAll
        // reads the registry.
        Register(this);
    }
#pragma warning restore 1591


    ~RegisteredTimer()
    {
        MarkDisposed(false);
    }


    /// <summary>
    /// Spins on TryAcquire with no backoff until a nonzero token is obtained, then takes the first
    /// null slot. When all slots are full, the array grows by 1024; for example, with 1024 timers
    /// registered the new array has 2048 slots and the new timer goes at index 1024. Exceptions are
    /// swallowed, leaving the timer unregistered.
    /// </summary>
    private static void Register(RegisteredTimer timer)
    {
        int lockToken = 0;
        RegisteredTimer[] previous = null;
        try
        {
            do
            {
                registryLock.TryAcquire(ref lockToken);
            }
            while (lockToken == 0);
            for (int index = 0; index < registry.Length; index++)
            {
                if (registry[index] == null)
                {
                    registry[index] = timer;
                    registryLock.Release(lockToken);
                    return;
                }
            }
            previous = registry;
            registry = new RegisteredTimer[previous.Length + 1024];
            for (int index = 0; index < previous.Length; index++)
            {
                registry[index] = previous[index];
                previous[index] = null;
            }
            registry[previous.Length] = timer;
            for (int index = previous.Length + 1; index < registry.Length; index++) { registry[index] = null; } ;
            previous = null;
            registryLock.Release(lockToken);
        }
        catch (System.Exception) { if (lockToken != 0) { registryLock.Release(lockToken); } }
    }


    /// <summary>
    /// Clears the matching slot so Register can reuse it.
    /// </summary>
    private static void Unregister(RegisteredTimer timer)
    {
        int lockToken = 0;
        if (timer == null)
        {
            throw new NullArgumentFault();
        }
        try
        {
            do
            {
                registryLock.TryAcquire(ref lockToken);
            } while (lockToken == 0);
            for (int index = 0; index < registry.Length; index++)
            {
                if (registry[index] == timer)
                {
                    registry[index] = null;
                    registryLock.Release(lockToken);
                    return;
                }
            }
            registryLock.Release(lockToken);
            // This exception is caught by the catch below, so callers never see a missing entry.
            throw new InvalidStateFault();
        }
        catch (System.Exception) { if (lockToken != 0) { registryLock.Release(lockToken); } }
    }


    /// <summary>
    /// Signals every registered timer that is not paused and whose tick is due (the int difference
    /// stays right across a TickCount wraparound). A timer that throws is skipped so the others still
    /// tick. It returns true if at least one was signalled.
    /// </summary>
    internal static bool TickAll()
    {
        int lockToken = 0;
        bool ticked = false;
        try
        {
            do
            {
                registryLock.TryAcquire(ref lockToken);
            } while (lockToken == 0);
            for (int index = 0; index < registry.Length; index++)
            {
                if (registry[index] != null)
                {
                    try
                    {
                        // The subtraction is unchecked. For example, with dueTime set at TickCount
                        // 2147483600 plus period 100, dueTime wraps to -2147483596. At TickCount
                        // 2147483647 the difference wraps to -53, so the timer is not yet due,
                        // which matches the 53 ms left.
                        if (System.Environment.TickCount - registry[index].dueTime >= 0 && registry[index].TryTick())
                        {
                            ticked = true;
                        }
                    }
                    catch (System.Exception) { }
                }
            }
            registryLock.Release(lockToken);
            return ticked;
        }
        catch (System.Exception) { if (lockToken != 0) { registryLock.Release(lockToken); } return false; }
    }


    internal object GetState()
    {
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        return state;
    }
#pragma warning disable 1591


    internal int GetPeriod()
    {
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        return period;
    }
#pragma warning disable 1591


    /// <summary>
    /// Same versioning as PeriodicWorker.SetPeriod, and dueTime restarts from now so TickAll
    /// measures the new period.
    /// </summary>
    internal void SetPeriod(int value)
    {
        int lockToken = 0;
        int newVersion = 0;
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        if (value < 0)
        {
            throw new NullArgumentFault();
        }
        if (period != value)
        {
            try
            {
                stateLock.Acquire(ref lockToken);
                if (isDisposed)
                {
                    throw new InternalStateFault();
                }
                if (period == value)
                {
                    return;
                }
                period = value;
                newVersion = System.Threading.Interlocked.Increment(ref version);
                if (!paused)
                {
                    dueTime = System.Environment.TickCount + period;
                    X3.dyh(workCallback, (object)(uint)newVersion, period, X3.ThreadOptions.Timer);
                }
            }
            finally
            {
                stateLock.Release(lockToken);
            }
        }
    }


    internal void Pause()
    {
        int lockToken = 0;
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        if (paused)
        {
            return;
        }
        try
        {
            stateLock.Acquire(ref lockToken);
            if (isDisposed)
            {
                throw new InternalStateFault();
            }
            if (paused)
            {
                return;
            }
            paused = true;
            System.Threading.Interlocked.Increment(ref version);
        }
        finally
        {
            stateLock.Release(lockToken);
        }
    }
#pragma warning disable 1591


    /// <summary>
    /// dueTime is set from the current tick, so the first period after a resume is counted from the
    /// resume.
    /// </summary>
    internal void Resume()
    {
        int lockToken = 0;
        if (isDisposed)
        {
            throw new InternalStateFault();
        }
        if (!paused)
        {
            return;
        }
        try
        {
            stateLock.Acquire(ref lockToken);
            if (isDisposed)
            {
                throw new InternalStateFault();
            }
            if (!paused)
            {
                return;
            }
            paused = false;
            dueTime = System.Environment.TickCount + period;
            X3.dyh(workCallback, (object)(uint)version, period, X3.ThreadOptions.Timer);
        }
        finally
        {
            stateLock.Release(lockToken);
        }
    }


    /// <summary>
    /// Only gates and signals. The callback runs later in Fire, and running stays true from here
    /// until Fire clears it, so a second OnWork arriving meanwhile returns without signalling.
    /// </summary>
    private void OnWork(object scheduledVersion)
    {
        int lockToken = 0;
        int currentVersion = 0;
        if (isDisposed)
        {
            running = false;
            return;
        }
        try
        {
            stateLock.Acquire(ref lockToken);
            if (isDisposed)
            {
                running = false;
                return;
            }
            if (paused)
            {
                return;
            }
            if (running)
            {
                return;
            }
            currentVersion = version;
            if (currentVersion != (uint)scheduledVersion)
            {
                return;
            }
            running = true;
        }
        finally
        {
            stateLock.Release(lockToken);
        }
        // Signalled outside the lock with the version just validated.
        registration.Signal((uint)currentVersion);
    }
#pragma warning disable 1591


    /// <summary>
    /// Neither checks the version nor sets running; it signals with the current version. Fire runs
    /// the callback and bumps the version, so if a scheduled OnWork signals the same version too,
    /// the second Fire sees a mismatch and drops out.
    /// </summary>
    internal bool TryTick()
    {
        int lockToken = 0;
        if (isDisposed)
        {
            running = false;
            return false;
        }
        try
        {
            stateLock.Acquire(ref lockToken);
            if (isDisposed)
            {
                running = false;
                return false;
            }
            if (paused)
            {
                return false;
            }
        }
        finally
        {
            stateLock.Release(lockToken);
        }
        registration.Signal((uint)version);
        return true;
    }
#pragma warning disable 1591


    /// <summary>
    /// Every early return clears running, because OnWork set it before signalling.
    /// </summary>
    private void Fire(uint expectedVersion)
    {
        int lockToken = 0;
        int currentVersion = 0;
        if (isDisposed)
        {
            running = false;
            return;
        }
        try
        {
            stateLock.Acquire(ref lockToken);
            if (isDisposed)
            {
                running = false;
                return;
            }
            if (paused)
            {
                running = false;
                return;
            }
            currentVersion = version;
            if (currentVersion != expectedVersion)
            {
                running = false;
                return;
            }
        }
        finally
        {
            stateLock.Release(lockToken);
        }
        try
        {
            // Runs outside the lock so the callback can call Pause, SetPeriod or Resume on this
            // timer.
            callback(state);
        }
        catch (System.Exception) { }
        try
        {
            stateLock.Acquire(ref lockToken);
            if (isDisposed)
            {
                running = false;
                return;
            }
            if (!paused)
            {
                running = false;
                // The bump makes any duplicate signal carrying the old version stale. dueTime and
                // the new dispatch both start from the end of this callback, not from when it was
                // due.
                currentVersion = System.Threading.Interlocked.Increment(ref version);
                dueTime = System.Environment.TickCount + period;
                X3.dyh(workCallback, (object)(uint)currentVersion, period, X3.ThreadOptions.Timer);
                return;
            }
            running = false;
        }
        finally
        {
            stateLock.Release(lockToken);
        }
    }
    public sealed override string ToString()
    {
        return string.Empty;
    }


    /// <summary>
    /// Same pause-bump-and-wait sequence as PeriodicWorker, then removes the timer from the
    /// registry so TickAll stops signalling it. Errors from Unregister are swallowed.
    /// </summary>
    private void MarkDisposed(bool disposing)
    {
        int lockToken = 0;
        SpinBackoff backoff = null;
        if (!isDisposed)
        {
            isDisposed = true;
            if (disposing)
            {
                try
                {
                    stateLock.Acquire(ref lockToken);
                    paused = true;
                    System.Threading.Interlocked.Increment(ref version);
                }
                finally
                {
                    stateLock.Release(lockToken);
                }
                while (running)
                {
                    if (backoff == null)
                    {
                        backoff = new SpinBackoff();
                    }
                    backoff.eai();
                }
                try
                {
                    Unregister(this);
                }
                catch (System.Exception) { }
            }
        }
    }


    /// <summary>
    /// Release all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        if (isDisposed)
        {
            return;
        }
        MarkDisposed(true);
        System.GC.SuppressFinalize(this);
    }
}



/// <summary>
/// A single lock bit plus a counter of issued tokens; the token returned by Acquire must be passed
/// to Release. It is not reentrant, so acquiring it twice on one thread spins forever.
/// </summary>
internal sealed class SpinLock
{

#pragma warning restore 1591

    private const int Unlocked = 0;
    private int lockState = 0;
    private int nextToken = 1;
#pragma warning disable 1591
    internal SpinLock()
    {
    }


    /// <summary>
    /// Spins until the compare-exchange flips lockState from 0 to 1. The winner takes nextToken and
    /// advances it, calling backoff.eai between attempts. On a fresh lock the first token is 1 and
    /// nextToken becomes 2. After overflow, a nextToken of 0 is bumped to 1, because a token of 0
    /// means "not held".
    /// </summary>
    internal void Acquire(ref int token)
    {
        SpinBackoff backoff = null;
        backoff = new SpinBackoff();
        token = 0;
        while (true)
        {
            if (lockState == 0)
            {
                if (System.Threading.Interlocked.CompareExchange(ref lockState, 1, 0) == 0)
                {
                    token = nextToken;
                    if (token == 0)
                    {
                        token++;
                    }
                    nextToken = token + 1;
                }
                if (token != 0)
                {
                    return;
                }
            }
            backoff.eai();
        }
    }
#pragma warning disable 1591


    /// <summary>
    /// One attempt only; a token of 0 means it failed, which the registry methods loop on.
    /// </summary>
    internal bool TryAcquire(ref int token)
    {
        token = 0;
        if (lockState == 0)
        {
            if (System.Threading.Interlocked.CompareExchange(ref lockState, 1, 0) == 0)
            {
                token = nextToken;
                if (token == 0)
                {
                    token++;
                }
                nextToken = token + 1;
            }
            if (token != 0)
            {
                return true;
            }
            return false;
        }
        return false;
    }


    /// <summary>
    /// Clears the lock only when token is the most recently issued one, that is nextToken == token
    /// + 1. For example, the holder of token 5 leaves nextToken at 6, so Release(5) clears the lock
    /// and Release(4) does nothing. At token int.MaxValue both sides wrap to int.MinValue and still
    /// match.
    /// </summary>
    internal void Release(int token)
    {
        if (nextToken != token + 1)
        {
            return;
        }
        System.Threading.Interlocked.Exchange(ref lockState, 0);
    }
    public sealed override string ToString()
    {
        return string.Empty;
    }
}


/// <summary>
/// Probably fair lock.
/// </summary>
internal sealed class TicketLock
{

#pragma warning restore 1591

    private const int Unlocked = 0;
    private int lockState = 0;
    /// <summary>
    /// lastTicket is the last ticket handed out and servingTicket the one allowed in next; they
    /// start at 0 and 1, so the first Acquire enters at once.
    /// </summary>
    private int lastTicket = 0;
    private int servingTicket = 1;
#pragma warning disable 1591
    internal TicketLock()
    {
    }


    /// <summary>
    /// Takes a ticket with Interlocked.Increment and waits until servingTicket equals it and the
    /// lock bit is free, so callers enter in ticket order. For example, on a fresh lock the first
    /// caller gets 1 and enters, and a second caller gets 2 and waits for Release(1) to set
    /// servingTicket to 2.
    /// </summary>
    internal void Acquire(ref int ticket)
    {
        SpinBackoff backoff = null;
        bool acquired = false;
        ticket = System.Threading.Interlocked.Increment(ref lastTicket);
        backoff = new SpinBackoff();
        while (true)
        {
            if ((lockState == 0) && (servingTicket == ticket))
            {
                if (System.Threading.Interlocked.CompareExchange(ref lockState, 1, 0) == 0)
                {
                    acquired = true;
                }
                if (acquired)
                {
                    return;
                }
            }
            backoff.eai();
        }
    }
#pragma warning disable 1591


    /// <summary>
    /// Succeeds only when no one is queued: candidate is the ticket the next Increment would
    /// return, and it must already be the one being served. The lock bit is taken first, then the
    /// ticket by compare-exchange on lastTicket. If another thread took a ticket in between, the
    /// lock bit is handed back and false is returned.
    /// </summary>
    internal bool TryAcquire(ref int ticket)
    {
        bool acquired = false;
        int candidate = 0;
        candidate = lastTicket + 1;
        if ((lockState == 0) && (servingTicket == candidate))
        {
            if (System.Threading.Interlocked.CompareExchange(ref lockState, 1, 0) == 0)
            {
                if (System.Threading.Interlocked.CompareExchange(ref lastTicket, candidate, candidate - 1) == (candidate - 1))
                {
                    acquired = true;
                    ticket = candidate;
                }
                else
                {
                    System.Threading.Interlocked.CompareExchange(ref lockState, 0, 1);
                }
            }
            if (acquired)
            {
                return true;
            }
            return false;
        }
        return false;
    }
#pragma warning disable 1591


    /// <summary>
    /// Ignored unless ticket is the one being served. The lock bit is cleared before servingTicket
    /// advances; in between no waiter holds the still-current ticket, so no one can enter until the
    /// next ticket is served.
    /// </summary>
    internal void Release(int ticket, bool flag)
    {
        if (servingTicket != ticket)
        {
            return;
        }
        System.Threading.Interlocked.Exchange(ref lockState, 0);
        System.Threading.Interlocked.Exchange(ref servingTicket, ticket + 1);
    }
    public override string ToString()
    {
        return string.Empty;
    }
}
