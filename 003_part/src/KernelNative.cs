using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The kernel32 calls the program makes. Each one is imported from kernel32.dll; if calling it
/// fails, the same function is tried from kernelbase.dll, and if that fails too a failure value is
/// returned (0, IntPtr.Zero, or nothing done). Where there is no kernel32 at all (Mono on Unix) every
/// call ends on its failure value, which the callers already handle.
/// </summary>
internal static class KernelNative
{
	[DllImport("kernel32.dll", EntryPoint = "GetModuleFileNameW", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern int GetModuleFileNameW(IntPtr hModule, StringBuilder fileName, int size);

	[DllImport("kernelbase.dll", EntryPoint = "GetModuleFileNameW", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern int GetModuleFileNameW_From_Kernelbase(IntPtr hModule, StringBuilder fileName, int size);

	[DllImport("kernel32.dll", EntryPoint = "IsProcessorFeaturePresent", SetLastError = true)]
	private static extern int IsProcessorFeaturePresent(int feature);

	[DllImport("kernelbase.dll", EntryPoint = "IsProcessorFeaturePresent", SetLastError = true)]
	private static extern int IsProcessorFeaturePresent_From_Kernelbase(int feature);

	[DllImport("kernel32.dll", EntryPoint = "IsWow64Process", SetLastError = true)]
	private static extern int IsWow64Process(IntPtr hProcess, ref bool wow64Process);

	[DllImport("kernelbase.dll", EntryPoint = "IsWow64Process", SetLastError = true)]
	private static extern int IsWow64Process_From_Kernelbase(IntPtr hProcess, ref bool wow64Process);

	[DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", SetLastError = true)]
	private static extern int SetThreadExecutionState(int flags);

	[DllImport("kernelbase.dll", EntryPoint = "SetThreadExecutionState", SetLastError = true)]
	private static extern int SetThreadExecutionState_From_Kernelbase(int flags);

	[DllImport("kernel32.dll", EntryPoint = "GetSystemInfo", SetLastError = true)]
	private static extern void GetSystemInfo(ref AppEnvironment.RawHeader info);

	[DllImport("kernelbase.dll", EntryPoint = "GetSystemInfo", SetLastError = true)]
	private static extern void GetSystemInfo_From_Kernelbase(ref AppEnvironment.RawHeader info);

	[DllImport("kernel32.dll", EntryPoint = "SwitchToThread", SetLastError = true)]
	private static extern int SwitchToThread();

	[DllImport("kernelbase.dll", EntryPoint = "SwitchToThread", SetLastError = true)]
	private static extern int SwitchToThread_From_Kernelbase();

	[DllImport("kernel32.dll", EntryPoint = "VirtualAlloc", SetLastError = true)]
	private static extern IntPtr VirtualAlloc(IntPtr address, IntPtr size, int allocationType, int protect);

	[DllImport("kernelbase.dll", EntryPoint = "VirtualAlloc", SetLastError = true)]
	private static extern IntPtr VirtualAlloc_From_Kernelbase(IntPtr address, IntPtr size, int allocationType, int protect);

	[DllImport("kernel32.dll", EntryPoint = "VirtualFree", SetLastError = true)]
	private static extern int VirtualFree(IntPtr address, IntPtr size, int freeType);

	[DllImport("kernelbase.dll", EntryPoint = "VirtualFree", SetLastError = true)]
	private static extern int VirtualFree_From_Kernelbase(IntPtr address, IntPtr size, int freeType);

	[DllImport("kernel32.dll", EntryPoint = "VirtualLock", SetLastError = true)]
	private static extern int VirtualLock(IntPtr address, IntPtr size);

	[DllImport("kernelbase.dll", EntryPoint = "VirtualLock", SetLastError = true)]
	private static extern int VirtualLock_From_Kernelbase(IntPtr address, IntPtr size);

	[DllImport("kernel32.dll", EntryPoint = "VirtualUnlock", SetLastError = true)]
	private static extern int VirtualUnlock(IntPtr address, IntPtr size);

	[DllImport("kernelbase.dll", EntryPoint = "VirtualUnlock", SetLastError = true)]
	private static extern int VirtualUnlock_From_Kernelbase(IntPtr address, IntPtr size);

	[DllImport("kernel32.dll", EntryPoint = "VirtualProtect", SetLastError = true)]
	private static extern int VirtualProtect(IntPtr address, IntPtr size, int newProtect, ref int oldProtect);

	[DllImport("kernelbase.dll", EntryPoint = "VirtualProtect", SetLastError = true)]
	private static extern int VirtualProtect_From_Kernelbase(IntPtr address, IntPtr size, int newProtect, ref int oldProtect);

	/// <summary>
	/// Returns the length written, or 0 when the name could not be read.
	/// </summary>
	internal static int GetModuleFileNameWWithFallback(IntPtr hModule, StringBuilder fileName, int size)
	{
		try
		{
			return GetModuleFileNameW(hModule, fileName, size);
		}
		catch
		{
			try
			{
				return GetModuleFileNameW_From_Kernelbase(hModule, fileName, size);
			}
			catch
			{
				return 0;
			}
		}
	}

	/// <summary>
	/// Returns 0 (feature absent) when the query cannot be made.
	/// </summary>
	internal static int IsProcessorFeaturePresentWithFallback(int feature)
	{
		try
		{
			return IsProcessorFeaturePresent(feature);
		}
		catch
		{
			try
			{
				return IsProcessorFeaturePresent_From_Kernelbase(feature);
			}
			catch
			{
				return 0;
			}
		}
	}

	/// <summary>
	/// A nonzero return means the call succeeded and the flag was written; 0 means it was not.
	/// </summary>
	internal static int IsWow64ProcessWithFallback(IntPtr hProcess, ref bool wow64Process)
	{
		try
		{
			return IsWow64Process(hProcess, ref wow64Process);
		}
		catch
		{
			try
			{
				return IsWow64Process_From_Kernelbase(hProcess, ref wow64Process);
			}
			catch
			{
				return 0;
			}
		}
	}

	internal static void SetThreadExecutionStateWithFallback(int flags)
	{
		try
		{
			SetThreadExecutionState(flags);
		}
		catch
		{
			try
			{
				SetThreadExecutionState_From_Kernelbase(flags);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// When neither DLL can be called, the page size and the processor count are taken from the
	/// runtime, so the memory segments and the spin limits still get usable values.
	/// </summary>
	internal static void GetSystemInfoWithFallback(ref AppEnvironment.RawHeader info)
	{
		try
		{
			GetSystemInfo(ref info);
		}
		catch
		{
			try
			{
				GetSystemInfo_From_Kernelbase(ref info);
			}
			catch
			{
				info.Size = (uint)Environment.SystemPageSize;
				info.Reserved1 = (uint)Environment.ProcessorCount;
			}
		}
	}

	/// <summary>
	/// Under Mono the runtime gives up the time slice itself: the spin loops call this often, and a
	/// thread stopped at exit while it is failing over a missing DLL brings the runtime down.
	/// </summary>
	internal static void SwitchToThreadWithFallback()
	{
		if (AppEnvironment.IsMonoRuntime)
		{
			System.Threading.Thread.Yield();
			return;
		}
		try
		{
			SwitchToThread();
		}
		catch
		{
			try
			{
				SwitchToThread_From_Kernelbase();
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Returns IntPtr.Zero when nothing could be reserved or committed; the callers then fall back
	/// to managed memory.
	/// </summary>
	internal static IntPtr VirtualAllocWithFallback(IntPtr address, int size, int allocationType, int protect)
	{
		try
		{
			return VirtualAlloc(address, (IntPtr)size, allocationType, protect);
		}
		catch
		{
			try
			{
				return VirtualAlloc_From_Kernelbase(address, (IntPtr)size, allocationType, protect);
			}
			catch
			{
				return IntPtr.Zero;
			}
		}
	}

	internal static void VirtualFreeWithFallback(IntPtr address, int size, int freeType)
	{
		try
		{
			VirtualFree(address, (IntPtr)size, freeType);
		}
		catch
		{
			try
			{
				VirtualFree_From_Kernelbase(address, (IntPtr)size, freeType);
			}
			catch
			{
			}
		}
	}

	internal static void VirtualLockWithFallback(IntPtr address, int size)
	{
		try
		{
			VirtualLock(address, (IntPtr)size);
		}
		catch
		{
			try
			{
				VirtualLock_From_Kernelbase(address, (IntPtr)size);
			}
			catch
			{
			}
		}
	}

	internal static void VirtualUnlockWithFallback(IntPtr address, int size)
	{
		try
		{
			VirtualUnlock(address, (IntPtr)size);
		}
		catch
		{
			try
			{
				VirtualUnlock_From_Kernelbase(address, (IntPtr)size);
			}
			catch
			{
			}
		}
	}

	internal static void VirtualProtectWithFallback(IntPtr address, int size, int newProtect, ref int oldProtect)
	{
		try
		{
			VirtualProtect(address, (IntPtr)size, newProtect, ref oldProtect);
		}
		catch
		{
			try
			{
				VirtualProtect_From_Kernelbase(address, (IntPtr)size, newProtect, ref oldProtect);
			}
			catch
			{
			}
		}
	}
}
