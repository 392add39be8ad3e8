using System;
using System.Runtime.InteropServices;

/// <summary>
/// Reserves the working pixel layers that PixelBuffer's static constructor sets up: one block of
/// width * height 32-bit pixels per call, zeroed, described by its handle, its pixel pointer, its
/// size and its origin.
/// </summary>
internal static class L
{
	internal sealed unsafe class LoaderState
	{
		internal IntPtr aje = IntPtr.Zero;

		internal uint* ajf = null;

		internal uint ajg = 0u;

		internal uint ajh = 0u;

		internal uint aji = 0u;

		internal uint ajj = 0u;
	}

	/// <summary>
	/// Returns null when the size is not positive or the memory cannot be had. The layer starts at
	/// the origin (0, 0) and lives for the rest of the process.
	/// </summary>
	internal static unsafe LoaderState aiv(int width, int height)
	{
		LoaderState state = null;
		IntPtr handle = IntPtr.Zero;
		if (width < 1 || height < 1)
		{
			return null;
		}
		try
		{
			handle = Marshal.AllocHGlobal((IntPtr)((long)width * (long)height * 4L));
		}
		catch (Exception)
		{
			return null;
		}
		uint* pixels = (uint*)(void*)handle;
		for (long i = 0L; i < (long)width * (long)height; i++)
		{
			pixels[i] = 0u;
		}
		state = new LoaderState();
		state.aje = handle;
		state.ajf = pixels;
		state.ajg = (uint)width;
		state.ajh = (uint)height;
		state.aji = 0u;
		state.ajj = 0u;
		return state;
	}
}
