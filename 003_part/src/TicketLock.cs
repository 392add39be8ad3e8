/*
 * A first-come spin lock. Each Enter draws the next ticket from lastTicket and waits until
 * nowServing reaches it and the lock word is free, and Exit with the serving ticket frees the word
 * and moves nowServing to the next ticket.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Threading;
internal sealed class TicketLock
{
const int Free=0;volatile int locked;int lastTicket;volatile int nowServing=1;internal TicketLock()
{
}
[ReliabilityContract(Consistency.WillNotCorruptState,Cer.Success)]internal void Enter(ref int ticket)
{
SpinLimiter spinner=null;bool acquired=false;ticket=Interlocked.Increment(ref lastTicket);spinner=new SpinLimiter();while (true)
{
if(locked==Free&&nowServing==ticket)
{
Thread.BeginCriticalRegion();RuntimeHelpers.PrepareConstrainedRegions();try
{
}
finally
{
if (Interlocked.CompareExchange(ref locked,1,Free)==Free)
{
acquired=true;}
}
if (acquired)
{
return;}
Thread.EndCriticalRegion();}
spinner.Spin();}
}
[ReliabilityContract(Consistency.WillNotCorruptState,Cer.Success)]internal bool TryEnter(ref int ticket)
{
// Succeeds only when no ticket is waiting, that is when lastTicket+1 equals nowServing. After
// taking the lock word it claims that ticket by a compare-exchange on lastTicket, and it gives the
// word back if another thread drew the ticket first.
bool acquired=false;int next=0;next=lastTicket+1;if(locked==Free&&nowServing==next)
{
Thread.BeginCriticalRegion();RuntimeHelpers.PrepareConstrainedRegions();try
{
}
finally
{
if (Interlocked.CompareExchange(ref locked,1,Free)==Free)
{
if (Interlocked.CompareExchange(ref lastTicket,next,next-1)==next-1)
{
acquired=true;ticket=next;}
else
{
Interlocked.CompareExchange(ref locked,Free,1);}
}
}
if (acquired)
{
return   true;}
Thread.EndCriticalRegion();return   false;}
return   false;}
internal   void Exit(int ticket,bool flag)
{
if(nowServing!=ticket)
{
return;}
Interlocked.Exchange(ref locked,Free);Interlocked.Exchange(ref nowServing,ticket+1);Thread.EndCriticalRegion();}
public   override string ToString()
{
return string.Empty;}
}
