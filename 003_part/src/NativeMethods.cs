using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// The user32 calls the program makes. Each one is imported from user32.dll (there is no second DLL
/// to try, as kernelbase is for kernel32), and when calling it fails a failure value is returned
/// (IntPtr.Zero, or nothing done). Under Mono there is no user32: a message sent or posted to one of the program's own
/// windows is then handed to that window's WndProc on the window's own thread through Windows Forms,
/// so the messages that carry a worker's result or a cursor change still arrive.
/// </summary>
internal static class NativeMethods
{
	/// <summary>
	/// EnumChildWindows callback: return true to go on with the next child.
	/// </summary>
	internal delegate bool EnumChildProc(IntPtr hwnd, IntPtr lParam);

	/// <summary>
	/// SHBrowseForFolder callback.
	/// </summary>
	internal delegate int BrowseCallbackProc(IntPtr hwnd, uint msg, IntPtr lParam, IntPtr data);

	/// <summary>
	/// RECT: left, top, right, bottom.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct RECT
	{
		internal int left;
		internal int top;
		internal int right;
		internal int bottom;
	}

	/// <summary>
	/// SCROLLINFO: size, mask, minimum, maximum, page, position, track position.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SCROLLINFO
	{
		internal uint cbSize;
		internal uint fMask;
		internal int nMin;
		internal int nMax;
		internal uint nPage;
		internal int nPos;
		internal int nTrackPos;
	}

	/// <summary>
	/// BROWSEINFOW: owner, root item list, display-name buffer, title, flags, callback, callback
	/// data, image index.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct BROWSEINFOW
	{
		internal IntPtr hwndOwner;
		internal IntPtr pidlRoot;
		internal IntPtr pszDisplayName;
		internal string lpszTitle;
		internal int ulFlags;
		internal BrowseCallbackProc lpfn;
		internal IntPtr callbackData;
		internal int imageIndex;
	}

	[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
	private static extern IntPtr SendMessageW(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
	private static extern IntPtr SendMessageText(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

	[DllImport("user32.dll", EntryPoint = "PostMessageW", CharSet = CharSet.Unicode)]
	private static extern int PostMessageW(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32.dll", EntryPoint = "RegisterHotKey", SetLastError = true)]
	private static extern int RegisterHotKey(IntPtr hWnd, int id, int modifiers, int virtualKey);

	[DllImport("user32.dll", EntryPoint = "GetWindowRect", SetLastError = true)]
	private static extern int GetWindowRect(IntPtr hWnd, out RECT rect);

	[DllImport("user32.dll", EntryPoint = "GetClientRect", SetLastError = true)]
	private static extern int GetClientRect(IntPtr hWnd, out RECT rect);

	[DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
	private static extern IntPtr GetActiveWindow();

	[DllImport("user32.dll", EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

	[DllImport("user32.dll", EntryPoint = "GetScrollInfo", SetLastError = true)]
	private static extern int GetScrollInfo(IntPtr hWnd, int bar, ref SCROLLINFO info);

	[DllImport("user32.dll", EntryPoint = "SetWindowPos", SetLastError = true)]
	private static extern int SetWindowPos(IntPtr hWnd, IntPtr insertAfter, int x, int y, int width, int height, uint flags);

	[DllImport("user32.dll", EntryPoint = "SetWindowTextW", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern int SetWindowText(IntPtr hWnd, string text);

	[DllImport("user32.dll", EntryPoint = "ShowWindow")]
	private static extern int ShowWindow(IntPtr hWnd, int command);

	[DllImport("user32.dll", EntryPoint = "EnumChildWindows")]
	private static extern int EnumChildWindows(IntPtr parent, EnumChildProc callback, IntPtr lParam);

	/// <summary>
	/// SendMessage. Under Mono the message goes to the window's own WndProc on its thread, and the
	/// caller waits for it as SendMessage waits; a handle that is not one of the program's windows
	/// goes to user32.
	/// </summary>
	internal static IntPtr SendMessageSafe(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
	{
		Control control;
		Message message;

		if (AppEnvironment.IsMonoRuntime && Control.FromHandle(hWnd) != null)
		{
			try
			{
				control = Control.FromHandle(hWnd);
				message = Message.Create(hWnd, msg, wParam, lParam);
				if (control.InvokeRequired)
				{
					return (IntPtr)control.Invoke(new Func<Message, IntPtr>(NativeMethods.Deliver), message);
				}
				return NativeMethods.Deliver(message);
			}
			catch
			{
				return IntPtr.Zero;
			}
		}
		try
		{
			return SendMessageW(hWnd, msg, wParam, lParam);
		}
		catch
		{
			return IntPtr.Zero;
		}
	}

	/// <summary>
	/// The same SendMessage under the name some controls call it by.
	/// </summary>
	internal static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
	{
		return NativeMethods.SendMessageSafe(hWnd, msg, wParam, lParam);
	}

	/// <summary>
	/// PostMessage: nonzero when the message was queued. Under Mono it is queued on the window's
	/// thread with BeginInvoke and then handed to the window's WndProc.
	/// </summary>
	internal static IntPtr PostMessageSafe(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
	{
		Control control;

		if (AppEnvironment.IsMonoRuntime && Control.FromHandle(hWnd) != null)
		{
			try
			{
				control = Control.FromHandle(hWnd);
				control.BeginInvoke(new Func<Message, IntPtr>(NativeMethods.Deliver), Message.Create(hWnd, msg, wParam, lParam));
				return (IntPtr)1;
			}
			catch
			{
				return IntPtr.Zero;
			}
		}
		try
		{
			return (IntPtr)PostMessageW(hWnd, msg, wParam, lParam);
		}
		catch
		{
			return IntPtr.Zero;
		}
	}

	/// <summary>
	/// Runs on the window's thread: the message goes through the window's own WndProc, as the
	/// system would deliver it.
	/// </summary>
	private static IntPtr Deliver(Message message)
	{
		Control control;

		control = Control.FromHandle(message.HWnd);
		if (control == null)
		{
			return IntPtr.Zero;
		}
		control.WindowTarget.OnMessage(ref message);
		return message.Result;
	}

	/// <summary>
	/// The calls below are made for their effect only; when one cannot be made, nothing is done
	/// (the structures passed out are left empty).
	/// </summary>
	internal static void SendMessageTextSafe(IntPtr hWnd, int msg, IntPtr wParam, string lParam)
	{
		try
		{
			SendMessageText(hWnd, msg, wParam, lParam);
		}
		catch
		{
		}
	}

	internal static void RegisterHotKeySafe(IntPtr hWnd, int id, int modifiers, Keys key)
	{
		try
		{
			RegisterHotKey(hWnd, id, modifiers, (int)key);
		}
		catch
		{
		}
	}

	internal static void GetWindowRectSafe(IntPtr hWnd, out RECT rect)
	{
		rect = default(RECT);
		try
		{
			GetWindowRect(hWnd, out rect);
		}
		catch
		{
		}
	}

	internal static void GetClientRectSafe(IntPtr hWnd, out RECT rect)
	{
		rect = default(RECT);
		try
		{
			GetClientRect(hWnd, out rect);
		}
		catch
		{
		}
	}

	internal static IntPtr GetActiveWindowSafe()
	{
		try
		{
			return GetActiveWindow();
		}
		catch
		{
			return IntPtr.Zero;
		}
	}

	internal static void GetClassNameSafe(IntPtr hWnd, StringBuilder className, int maxCount)
	{
		try
		{
			GetClassName(hWnd, className, maxCount);
		}
		catch
		{
		}
	}

	internal static void GetScrollInfoSafe(IntPtr hWnd, int bar, ref SCROLLINFO info)
	{
		try
		{
			GetScrollInfo(hWnd, bar, ref info);
		}
		catch
		{
		}
	}

	internal static void SetWindowPosSafe(IntPtr hWnd, IntPtr insertAfter, int x, int y, int width, int height, uint flags)
	{
		try
		{
			SetWindowPos(hWnd, insertAfter, x, y, width, height, flags);
		}
		catch
		{
		}
	}

	internal static void SetWindowTextSafe(IntPtr hWnd, string text)
	{
		try
		{
			SetWindowText(hWnd, text);
		}
		catch
		{
		}
	}

	internal static void ShowWindowSafe(IntPtr hWnd, int command)
	{
		try
		{
			ShowWindow(hWnd, command);
		}
		catch
		{
		}
	}

	internal static void EnumChildWindowsSafe(IntPtr parent, EnumChildProc callback, IntPtr lParam)
	{
		try
		{
			EnumChildWindows(parent, callback, lParam);
		}
		catch
		{
		}
	}
}
