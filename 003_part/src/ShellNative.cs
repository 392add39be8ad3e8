using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The shell32 calls behind the native folder browser. Each one is imported from shell32.dll (no
/// other DLL exports them), and when calling it fails a failure value is returned: an error code
/// for the HRESULT calls, IntPtr.Zero or 0 for the others. Unix takes FolderBrowserDialog instead
/// and never comes here.
/// </summary>
internal static class ShellNative
{
	/// <summary>
	/// The shell's IMalloc. Alloc and Realloc are declared only to keep Free in its vtable slot.
	/// </summary>
	[ComImport, Guid("00000002-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IMalloc
	{
		[PreserveSig]
		IntPtr Alloc(int size);
		[PreserveSig]
		IntPtr Realloc(IntPtr block, int size);
		/// <summary>
		/// Free.
		/// </summary>
		[PreserveSig]
		void Free(IntPtr block);
	}

	private const int Failed = unchecked((int)0x80004005);

	[DllImport("shell32.dll", EntryPoint = "SHGetMalloc")]
	private static extern int SHGetMalloc(out IMalloc allocator);

	[DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderLocation")]
	private static extern int SHGetSpecialFolderLocation(IntPtr owner, int folder, out IntPtr itemList);

	[DllImport("shell32.dll", EntryPoint = "SHBrowseForFolderW", CharSet = CharSet.Unicode)]
	private static extern IntPtr SHBrowseForFolder(ref NativeMethods.BROWSEINFOW browseInfo);

	[DllImport("shell32.dll", EntryPoint = "SHGetPathFromIDListW", CharSet = CharSet.Unicode)]
	private static extern int SHGetPathFromIDList(IntPtr itemList, StringBuilder path);

	/// <summary>
	/// SHGetMalloc: 0 with the allocator, or an error code with null.
	/// </summary>
	internal static int SHGetMallocSafe(out IMalloc allocator)
	{
		allocator = null;
		try
		{
			return SHGetMalloc(out allocator);
		}
		catch
		{
			return ShellNative.Failed;
		}
	}

	/// <summary>
	/// SHGetSpecialFolderLocation: 0 with the folder's item list, or an error code with
	/// IntPtr.Zero.
	/// </summary>
	internal static int SHGetSpecialFolderLocationSafe(IntPtr owner, int folder, out IntPtr itemList)
	{
		itemList = IntPtr.Zero;
		try
		{
			return SHGetSpecialFolderLocation(owner, folder, out itemList);
		}
		catch
		{
			return ShellNative.Failed;
		}
	}

	/// <summary>
	/// SHBrowseForFolder: the chosen item list, or IntPtr.Zero when nothing was chosen.
	/// </summary>
	internal static IntPtr SHBrowseForFolderSafe(ref NativeMethods.BROWSEINFOW browseInfo)
	{
		try
		{
			return SHBrowseForFolder(ref browseInfo);
		}
		catch
		{
			return IntPtr.Zero;
		}
	}

	/// <summary>
	/// SHGetPathFromIDList: nonzero when the path was written, 0 otherwise.
	/// </summary>
	internal static int SHGetPathFromIDListSafe(IntPtr itemList, StringBuilder path)
	{
		try
		{
			return SHGetPathFromIDList(itemList, path);
		}
		catch
		{
			return 0;
		}
	}
}
