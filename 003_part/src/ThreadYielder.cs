/*
 * Waits the given milliseconds with Thread.Sleep, except that zero switches to another ready
 * thread through the native fallback call.
 */
using System.Threading;

internal sealed class ThreadYielder
{
	internal ThreadYielder()
	{
	}

	internal static void Wait(int milliseconds)
	{
		if (milliseconds != 0)
		{
			Thread.Sleep(milliseconds);
		}
		else
		{
			KernelNative.SwitchToThreadWithFallback();
		}
	}

	public sealed override string ToString()
	{
		return string.Empty;
	}
}
