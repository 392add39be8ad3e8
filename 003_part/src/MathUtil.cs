using System;

internal static class MathUtil
{
	/// <summary>
	/// Returns exactly what Math.Pow returns, including NaN and infinity results.
	/// </summary>
	internal static double Power(double value, double exponent)
	{
		return Math.Pow(value, exponent);
	}
}
