/*
 * Reads the processor count once for the whole process and provides a spin-then-yield step: Spin
 * only counts while within SpinLimit on a multiprocessor machine, then alternates between a thread
 * switch and a 1 ms sleep.
 */
using System;

internal sealed class SpinLimiter
{
	internal static readonly int ProcessorCount;

	private int spinCount;

	private int spinLimit = 10;

	static SpinLimiter()
	{
		ProcessorCount = 1;
		AppEnvironment.RawHeader info = default(AppEnvironment.RawHeader);
		try
		{
			KernelNative.GetSystemInfoWithFallback(ref info);
		}
		catch (Exception)
		{
		}
		// If the native call throws, info keeps its default value, Reserved1 reads zero and the
		// count falls back to 1.
		ProcessorCount = (int)info.Reserved1;
		if (ProcessorCount == 0)
		{
			ProcessorCount = 1;
		}
	}

	internal SpinLimiter()
	{
	}

	internal int SpinLimit
	{
		get
		{
			return spinLimit;
		}
		set
		{
			spinLimit = value;
		}
	}

	internal void Spin()
	{
		// With SpinLimit 10, calls at spinCount 0 to 10 only count; from 11 on, odd counts sleep 1
		// ms and even counts switch threads.
		if (spinCount <= spinLimit && ProcessorCount > 1)
		{
			spinCount++;
		}
		else if ((spinCount & 1) == 0)
		{
			spinCount++;
			ThreadYielder.Wait(0);
		}
		else
		{
			spinCount++;
			ThreadYielder.Wait(1);
		}
	}

	internal void Reset()
	{
		spinCount = 0;
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}
}
