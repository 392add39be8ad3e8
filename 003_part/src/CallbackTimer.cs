/*
 * Runs a callback over and over at a set period in milliseconds. After each run it schedules
 * itself again through ManagedStateCleaner.Enqueue, and it keeps every live instance in a shared
 * static array so FireDueTimers can also fire timers whose due time has passed. Each instance
 * guards its paused, generation and firing state with its own CriticalLock, and the array has a
 * separate lock. Each queued wakeup carries the generation it was queued under, and Pause,
 * SetPeriod, Dispose and each run that reschedules increment the generation, so older wakeups are
 * ignored.
 */
using System;
using System.Threading;
internal sealed class CallbackTimer:IDisposable{
const ManagedStateCleaner.QueueLevel ScheduleLevel=ManagedStateCleaner.QueueLevel.Normal;
/// <summary>
/// firing is true from the moment OnScheduled claims a run until RunCallback finishes with it, and
/// Dispose waits on it; dueTime is the TickCount at which FireDueTimers treats the timer as due; a
/// null slot in timers is free.
/// </summary>
volatile bool disposed;private object state;private volatile int period;private              TimerCallback callback;private WaitCallback waitCallback;private volatile bool             firing;volatile bool paused=true;volatile int generation;volatile int dueTime;CriticalLock instanceLock=new CriticalLock();ValueSlot valueSlot;private static CriticalLock registryLock;private static CallbackTimer[] timers;static CallbackTimer ()
{
registryLock=new CriticalLock();timers=new CallbackTimer[1024];for (int i=0;i<timers.Length;i++)
{
timers[i]=null;}
}
internal CallbackTimer(TimerCallback timerCallback,object timerState,int timerPeriod,bool start)
{
if (timerCallback==null)
{
throw new InvalidArgumentException();}
if (timerPeriod<0)
{
throw   new InvalidArgumentException();}
valueSlot=new ValueSlot(new ValueSlot.ValueCallback(RunCallback));period=timerPeriod;state=timerState;callback=timerCallback;waitCallback=new WaitCallback (OnScheduled);if(start)
{
// Example: period 500 at TickCount 1000 gives dueTime 1500, and the first wakeup is queued under
// generation 0, boxed as a uint.
paused=false;dueTime=Environment.TickCount+period;ManagedStateCleaner.Enqueue(waitCallback,(object)(uint)generation,period,ScheduleLevel);}
else
{
paused=true;}
Register(this);
}
~CallbackTimer(){Dispose(false);}
/// <summary>
/// Spins on TryEnter until it gets a nonzero token, then stores the timer in the first null slot;
/// when every slot is taken it copies them into an array 1024 slots longer and uses the first new
/// slot, so with 1024 full the timer lands in slot 1024.
/// </summary>
static void Register(CallbackTimer timer)
{
int token=0;CallbackTimer []previous=null;try
{
do
{
registryLock.TryEnter(ref token);}
while (token==0);for (int i=0;i<timers.Length;i++)
{
if (timers[i]==null)
{
timers[i]=timer;registryLock.Exit(token);return;}
}
previous=timers;timers=new CallbackTimer[previous.Length+1024];for (int i=0;i<previous.Length;i++)
{
timers[i]=previous [i];previous[i]=null;}
timers[previous.Length]=timer;for (int i=previous.Length+1;i<timers.Length;i++)
{
timers[i]=null;}
previous=null;registryLock.Exit(token);}
catch
(Exception)
{
if (token!=0)
{
registryLock.Exit(token);}
}
}
static void Unregister(CallbackTimer timer)
{
int token=0;if (timer==null)
{
throw   new InvalidArgumentException();}
try
{
do
{
registryLock.TryEnter(ref token);}
while (token==0);for (int i=0;i<timers.Length;i++)
{
if ((object)timers[i]==(object)timer)
{
timers[i]=null;registryLock.Exit(token);return;}
}
registryLock.Exit(token);throw new InvalidStateException();}
catch (Exception)
{
if (token!=0)
{
registryLock.Exit(token);}
}
}
/// <summary>
/// Rechecks disposed, paused and the generation under the lock, then runs the user callback outside
/// it, so the callback can call Pause or SetPeriod, which take the same lock. It swallows the
/// callback's exceptions and queues the next run under a new generation unless the timer was paused
/// in the meantime; every return path clears firing.
/// </summary>
private void RunCallback(uint expected)
{
int token=0;int current=0;if (disposed)
{
firing=false;return;}
try
{
instanceLock.Enter(ref token);if (disposed)
{
firing=false;return;}
if (paused)
{
firing=false;return;}
current=generation;if(current!=expected)
{
firing=false;return;}
}
finally
{
instanceLock.Exit(token);}
try
{
callback(state);}
catch
(Exception)
{
}
try
{
instanceLock.Enter(ref token);if (disposed)
{
firing=false;return;}
if (!paused)
{
firing=false;current=Interlocked.Increment(ref generation);dueTime=Environment.TickCount+period;ManagedStateCleaner.Enqueue(waitCallback,(object)(uint)current,period,ScheduleLevel);return;}
firing=false;}
finally
{
instanceLock.Exit(token);}
}
/// <summary>
/// Holds the registry lock for the whole scan and returns true if TryFire accepted at least one due
/// timer; if the scan itself throws, it returns false.
/// </summary>
internal static bool FireDueTimers()
{
int token=0;bool fired=false;try
{
do
{
registryLock.TryEnter(ref token);}
while (token==0);for (int i=0;i<timers.Length;i++)
{
if (timers[i]!=null)
{
try
{
// An exception from one timer does not stop the remaining timers from being tried. Only a timer
// whose run is due is fired; the int difference stays right across a TickCount wraparound.
if (Environment.TickCount-timers[i].dueTime>=0&&timers[i].TryFire())
{
fired=true;}
}
catch
(Exception)
{
}
}
}
registryLock.Exit(token);return fired;}
catch (Exception)
{
if (token!=0)
{
registryLock.Exit(token);}
return false;}
}
internal object GetState()
{
if (disposed)
{
throw new EmptyStateException();}
return state;
}
internal int GetPeriod()
{
if (disposed)
{
throw new EmptyStateException();}
return period;
}
internal void SetPeriod(int value)
{
int token=0;int current=0;if (disposed)
{
throw   new EmptyStateException();}
if (value<0)
{
throw new InvalidArgumentException();}
if (period!=value)
{
try
{
instanceLock.Enter(ref token);if (disposed)
{
throw new EmptyStateException();}
if (period==value)
{
return;}
// The generation is bumped even while paused, so a wakeup queued under the old period is dropped:
// with generation 3 queued, the new value 4 no longer matches in OnScheduled.
period=value;current=Interlocked.Increment(ref generation);if(!paused)
{
dueTime=Environment.TickCount+period;ManagedStateCleaner.Enqueue(waitCallback,(object)(uint)current,period,ScheduleLevel);}
}
finally
{
instanceLock.Exit(token);}
}
}
internal void Pause()
{
int token=0;if (disposed)
{
throw   new EmptyStateException();}
if (paused)
{
return;}
try
{
instanceLock.Enter(ref token);if (disposed)
{
throw   new EmptyStateException();}
if (paused)
{
return;}
// The wakeup already queued stays in place and is ignored when it arrives, because its generation
// no longer matches.
paused=true;Interlocked.Increment(ref generation);}
finally
{
instanceLock.Exit(token);}
}
internal void Resume()
{
int token=0;if (disposed)
{
throw   new EmptyStateException();}
if (!paused)
{
return;}
try
{
instanceLock.Enter(ref token);if (disposed)
{
throw   new EmptyStateException();}
if (!paused)
{
return;}
paused=false;dueTime=Environment.TickCount+period;ManagedStateCleaner.Enqueue(waitCallback,(object)(uint)generation,period,ScheduleLevel);}
finally
{
instanceLock.Exit(token);}
}
/// <summary>
/// Rejects the wakeup if the timer is paused, already firing, or the wakeup carries an older
/// generation; otherwise it sets firing and passes the generation to the ValueSlot built over
/// RunCallback.
/// </summary>
private void OnScheduled(object value)
{
int token=0;int current=0;if (disposed)
{
firing=false;return;}
try
{
instanceLock.Enter(ref token);if (disposed)
{
firing=false;return;}
if (paused)
{
return;}
if (firing)
{
return;}
current=generation;if(current!=(long)(ulong)(uint)value)
{
return;}
firing=true;}
finally
{
instanceLock.Exit(token);}
valueSlot.Apply((uint)current);
}
internal bool TryFire()
{
int token=0;if (disposed)
{
firing=false;return false;}
try
{
instanceLock.Enter(ref token);if (disposed)
{
firing=false;return false;}
if (paused)
{
return false;}
}
finally
{
instanceLock.Exit(token);}
valueSlot.Apply((uint)generation);return true;}
public sealed override string ToString()
{
return string.Empty;}
/// <summary>
/// With disposing true it pauses under the lock, spins until any run in progress clears firing, and
/// only then removes the timer from the registry; from the finalizer it only sets disposed.
/// </summary>
void Dispose(bool disposing)
{
int token=0;SpinLimiter spinner=null;if (!disposed)
{
disposed=true;if (disposing)
{
try
{
instanceLock.Enter(ref token);paused=true;Interlocked.Increment(ref generation);}
finally
{
instanceLock.Exit(token);}
while (firing)
{
if (spinner==null)
{
spinner=new SpinLimiter();}
spinner.Spin();}
try
{
Unregister(this);}
catch (Exception)
{
}
}
}
}
public void Dispose()
{
if (disposed)
{
return;}
Dispose(true);GC.SuppressFinalize(this);}
}
