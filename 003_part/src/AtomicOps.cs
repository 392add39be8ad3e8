/*
 * Reads a long atomically via a zero-for-zero compare-exchange that leaves it unchanged.
 */
using System.Threading;



internal sealed class AtomicOps
{
	public static long AtomicRead(ref long value)
	{
		return Interlocked.CompareExchange(ref value, 0L, 0L);
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}
}
