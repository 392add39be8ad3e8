/// <summary>
/// Counts calls to TryYield, which returns true on every nonzero multiple of YieldInterval (default
/// 25, which must not be 0 since it is the divisor) and otherwise waits: counts 0–1 sleep 1 ms, 2–3
/// switch threads, repeating every four.
/// </summary>
internal sealed class BackoffCounter
{
	private int count;

	private int yieldInterval = 25;

	internal BackoffCounter()
	{
	}

	internal int YieldInterval
	{
		get
		{
			return yieldInterval;
		}
		set
		{
			yieldInterval = value;
		}
	}

	internal bool TryYield()
	{
		if (count % yieldInterval == 0 && count != 0)
		{
			count++;
			return true;
		}
		if ((count & 2) != 0)
		{
			count++;
			ThreadYielder.Wait(0);
			return false;
		}
		count++;
		ThreadYielder.Wait(1);
		return false;
	}

	internal void Reset()
	{
		count = 0;
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}
}
