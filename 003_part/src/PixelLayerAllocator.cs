using System;
using System.Runtime.InteropServices;

/// <summary>
/// Reserves the working pixel layers that PixelBuffer's static constructor sets up: one block of
/// width * height 32-bit pixels per call, zeroed, described by its handle, its pixel pointer, its
/// size and its origin.
/// </summary>
internal static class PixelLayerAllocator
{
	internal sealed unsafe class LoaderState
	{
		internal IntPtr handle = IntPtr.Zero;

		internal uint* pixels = null;

		internal uint width = 0u;

		internal uint height = 0u;

		internal uint left = 0u;

		internal uint top = 0u;
	}

	/// <summary>
	/// Returns null when the size is not positive or the memory cannot be had. The layer starts at
	/// the origin (0, 0) and lives for the rest of the process.
	/// </summary>
	internal static unsafe LoaderState Allocate(int width, int height)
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
		state.handle = handle;
		state.pixels = pixels;
		state.width = (uint)width;
		state.height = (uint)height;
		state.left = 0u;
		state.top = 0u;
		return state;
	}
}
