using System;
using System.Runtime.InteropServices;

/// <summary>
/// Frees a shell item list without the shell's IMalloc (the path FolderBrowser takes under Mono).
/// </summary>
internal static class ItemListMemory
{
	/// <summary>
	/// Item lists come from the COM task allocator, so CoTaskMemFree releases them.
	/// </summary>
	internal static void Free(IntPtr itemList)
	{
		Marshal.FreeCoTaskMem(itemList);
	}
}
