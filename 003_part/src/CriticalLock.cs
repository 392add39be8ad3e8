/*
 * A spin lock that hands out a nonzero token each time it is taken, and Exit releases it only when
 * given the most recent token. The lock is taken inside a constrained finally block within a
 * critical region, and that region stays open until Exit.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Threading;
internal sealed class CriticalLock{
const int Free=0;volatile int locked;int nextToken=1;internal CriticalLock()
{
}
[ReliabilityContract(Consistency.WillNotCorruptState,Cer.Success)]internal void Enter(ref int token)
{
SpinLimiter spinner=null;spinner=new SpinLimiter();token=0;while (true)
{
if(locked==Free)
{
Thread.BeginCriticalRegion();RuntimeHelpers.PrepareConstrainedRegions();try
{
}
finally
{
if (Interlocked.CompareExchange(ref locked,1,Free)==Free)
{
// Token 0 means the lock was not taken, so it is skipped: the first holder gets 1 and nextToken
// becomes 2, which Exit(1) then matches.
token=nextToken;if (token==0)
{
token=token+1;}
nextToken=token+1;}
}
if (token!=0)
{
return;}
Thread.EndCriticalRegion();}
spinner.Spin();}
}
[ReliabilityContract(Consistency.WillNotCorruptState,Cer.Success)]internal bool TryEnter(ref int token)
{
token=0;if (locked==Free)
{
Thread.BeginCriticalRegion();RuntimeHelpers.PrepareConstrainedRegions();try
{
}
finally
{
if (Interlocked.CompareExchange(ref locked,1,Free)==Free)
{
token=nextToken;if(token==0)
{
token=token+1;}
nextToken=token+1;}
}
if (token!=0)
{
return   true;}
Thread.EndCriticalRegion();return false;}
return   false;}
internal   void Exit(int token)
{
if (nextToken!=token+1)
{
return;}
Interlocked.Exchange(ref locked,Free);Thread.EndCriticalRegion();}
public sealed override string ToString()
{
return string.Empty;}
}
