/*
 * Picks one build of a companion program from a bin folder beside the launcher and starts it. Main
 * first probes HKEY_LOCAL_MACHINE for .NET runtime keys and records each runtime it finds as a
 * static flag. Which registry paths it reads depends on whether the launcher runs under WoW64. It
 * then checks which executables exist in the bin folder and sets a second group of availability
 * flags. Finally it walks a fixed preference order over both groups and starts the first build
 * that matches. All of this state lives in static fields, so the three steps must run in exactly
 * this order.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.InteropServices;

public class Launcher
{
	//IsWow64Process is imported from kernel32.dll; if calling it fails, the same function is tried from kernelbase.dll.

	[DllImport("kernel32.dll", EntryPoint = "IsWow64Process", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern UInt16 IsWow64Process(IntPtr hProcess, ref Boolean lpSystemInfo);

	[DllImport("kernelbase.dll", EntryPoint = "IsWow64Process", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern UInt16 IsWow64Process_From_Kernelbase(IntPtr hProcess, ref Boolean lpSystemInfo);

	#region Auxiliar Atributes

	//Is the launcher running under WoW64 (a 32-bit process on a 64-bit OS)?
	private static Boolean pv_User_Platform_Is_x64 = false;

	/// <summary>
	/// Set only in the WoW64 branch of UserClrsToDotNetClrs, from the registry paths without
	/// Wow6432Node; they gate the two 64-bit tiers in Bin__Launch_And_Check.
	/// </summary>
	private static Boolean pv_built_for_CLR_4_5_x64 = false;
	private static Boolean pv_built_for_CLR_2_x64 = false;

	/// <summary>
	/// Set in both branches of UserClrsToDotNetClrs; CLR_1 has no 64-bit counterpart, so 1.x builds
	/// are only ever launched from the 32-bit tier.
	/// </summary>
	private static Boolean pv_built_for_CLR_4_5 = false;
	private static Boolean pv_built_for_CLR_2 = false;
	private static Boolean pv_built_for_CLR_1 = false;

	/// <summary>
	/// Filled by Bin__Bins__Check. A flag can be turned on by an xAgnostic file alone, so a true
	/// flag does not prove the platform-specific file exists.
	/// </summary>
	private static Boolean pv_is_Lite_Bin_Available = false;
	private static Boolean pv_is_Lite2_Bin_Available = false;
	private static Boolean pv_is_Lite1_Bin_Available = false;

	private static Boolean pv_is_Lite_x64_Bin__Available = false;
	private static Boolean pv_is_Lite2_x64_Bin__Available = false;

	private static Boolean pv_is_Pro_Bin_Available = false;
	private static Boolean pv_is_Pro2_Bin_Available = false;
	private static Boolean pv_is_Pro1_Bin_Available = false;

	private static Boolean pv_is_Pro_x64_Bin_Available = false;
	private static Boolean pv_is_Pro2_x64_Bin_Available = false;

	/// <summary>
	/// Display name, used only inside the error message boxes.
	/// </summary>
	private static String pv_Entire_Application_Name = String.Empty;
	/// <summary>
	/// Base name for every candidate file; each file name is this plus a suffix such as
	/// -pro-for-clr_4.exe.
	/// </summary>
	private static String pv_Executable_Main_Name = String.Empty;

	/// <summary>
	/// Bin folder path ending in a backslash, set by Bin__Bins__Check; every launch path is built
	/// by appending a file name to it.
	/// </summary>
	private static String pv_Bin__Path = String.Empty;

	//This is for avoiding unnecessary processing while trying to find out the current platform the OS is running in.
	private static Boolean pv_Platform_Bitness_Tested = false;

	#endregion

	public Launcher()
	{
	}

	/// <summary>
	/// Windows Forms message boxes are shown from this thread, which needs the single-threaded
	/// apartment.
	/// </summary>
	[STAThread]
	private static void Main()
	{
		Application.EnableVisualStyles();

		pv_Entire_Application_Name = "Easy Sketcher";
		// Must be set before Bin__Bins__Check, because every probed file name is built from it.
		pv_Executable_Main_Name = "easy-sketcher";

		// The registry probe runs first so the runtime flags are known before any build is chosen.
		if (!UserClrsToDotNetClrs()) {
			MessageBox.Show
			(
			"There was a problem during the process in which the launcher verifies what are the CLRs (Common Language Runtimes) that are installed on your computer and, as so, the launcher has not been capable of deciding which version of the program " + pv_Entire_Application_Name + " is to be launched!\n\n" +
			"This is a fatal error!",
			"Error", MessageBoxButtons.OK);
			return;
		}

		// This fails only when the launcher's folder or its bin subfolder is missing. An empty bin
		// folder still passes here and is reported later by Bin__Launch_And_Check.
		if (!Bin__Bins__Check()) {
			MessageBox.Show
			(
			"There was a problem during the process in which the launcher verifies what are the available versions of the program " + pv_Entire_Application_Name + " that can be launched, as none of them has been found!\n\n" +
			"This is a fatal error!",
			"Error", MessageBoxButtons.OK);
			return;
		}

		Bin__Launch_And_Check();
	}

	/// <summary>
	/// Starts the file with no arguments and the bin folder as working directory, and does not wait
	/// for it to finish. If the file or the folder is missing, nothing starts and no message is
	/// shown. Only an exception from Process.Start produces the error box.
	/// </summary>
	private static void Bin__Launch(String Bin__PathName, String Folder__PathName)
	{
		ProcessStartInfo Bin__ProcessStartInfo = null;

		if ((File.Exists(Bin__PathName)) && (Directory.Exists(Folder__PathName))) {
			Bin__ProcessStartInfo = new ProcessStartInfo(Bin__PathName, String.Empty);
			// Runs the executable directly instead of going through the shell.
			Bin__ProcessStartInfo.UseShellExecute = false;
			Bin__ProcessStartInfo.RedirectStandardInput = false;
			Bin__ProcessStartInfo.CreateNoWindow = false;
			Bin__ProcessStartInfo.WorkingDirectory = Folder__PathName;
			try {
				Process.Start(Bin__ProcessStartInfo);
			}
			catch {
				MessageBox.Show
				(
				"There was an error while trying to launch the application " + pv_Entire_Application_Name + " !\n\n" +
				"This is a fatal error!",
				"Error", MessageBoxButtons.OK);
			}
		}
	}

	/// <summary>
	/// Relies on the flags and on pv_Bin__Path filled by the two earlier steps. Example: under
	/// WoW64 the 4.x 64-bit keys are found and only -pro-for-xAgnostic-clr_4.exe is present. That
	/// file sets both pro 4.x flags, so the first tier applies. The x64 file test then fails, and
	/// the agnostic file is started instead.
	/// </summary>
	private static void Bin__Launch_And_Check()
	{
		String Bin__PathName = String.Empty;

		//The first match is launched, in this order:
		//
		//    64-bit 4.x, 64-bit 2.x, 32-bit 4.x, 32-bit 2.x, 32-bit 1.x
		//
		//For each of them the pro release is preferred to the lite release and, when the
		//platform specific program (exe) is missing, the 'agnostic' program (exe) is launched.

		if (pv_built_for_CLR_4_5_x64) {
			if (pv_is_Pro_x64_Bin_Available) {
				//Launch 64-bit program (exe) 4.x

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-x64-clr_4.exe";
				// Needed because pv_is_Pro_x64_Bin_Available may have been set by the agnostic
				// file alone.
				if (!File.Exists(Bin__PathName)) {
					Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-xAgnostic-clr_4.exe";
				}

				Bin__Launch(Bin__PathName, pv_Bin__Path);
				return;
			}

			if (pv_is_Lite_x64_Bin__Available) {
				//Launch 64-bit program (exe) 4.x

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-x64-clr_4.exe";
				if (!File.Exists(Bin__PathName)) {
					Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-xAgnostic-clr_4.exe";
				}

				Bin__Launch(Bin__PathName, pv_Bin__Path);
				return;
			}
		}

		// Reached when the 4.x 64-bit tier started nothing, including when its runtime flag was
		// set but neither edition was available.
		if (pv_built_for_CLR_2_x64) {
			if (pv_is_Pro2_x64_Bin_Available) {
				//Launch 64-bit program (exe) 2.x

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-x64-clr_2.exe";
				if (!File.Exists(Bin__PathName)) {
					Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-xAgnostic-clr_2.exe";
				}

				Bin__Launch(Bin__PathName, pv_Bin__Path);
				return;
			}

			if (pv_is_Lite2_x64_Bin__Available) {
				//Launch 64-bit program (exe) 2.x

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-x64-clr_2.exe";
				if (!File.Exists(Bin__PathName)) {
					Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-xAgnostic-clr_2.exe";
				}

				Bin__Launch(Bin__PathName, pv_Bin__Path);
				return;
			}
		}

		// The 32-bit tiers use the runtime flags that both branches of UserClrsToDotNetClrs can
		// set.
		if (pv_built_for_CLR_4_5) {
			if (pv_is_Pro_Bin_Available) {
				//Launch 32-bit program (exe) 4.x

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-clr_4.exe";
				if (!File.Exists(Bin__PathName)) {
					Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-xAgnostic-clr_4.exe";
				}

				Bin__Launch(Bin__PathName, pv_Bin__Path);
				return;
			}

			if (pv_is_Lite_Bin_Available) {
				//Launch 32-bit program (exe) 4.x

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-clr_4.exe";
				if (!File.Exists(Bin__PathName)) {
					Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-xAgnostic-clr_4.exe";
				}

				Bin__Launch(Bin__PathName, pv_Bin__Path);
				return;
			}
		}

		if (pv_built_for_CLR_2) {
			if (pv_is_Pro2_Bin_Available) {
				//Launch 32-bit program (exe) 2.x

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-clr_2.exe";
				if (!File.Exists(Bin__PathName)) {
					Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-xAgnostic-clr_2.exe";
				}

				Bin__Launch(Bin__PathName, pv_Bin__Path);
				return;
			}

			if (pv_is_Lite2_Bin_Available) {
				//Launch 32-bit program (exe) 2.x

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-clr_2.exe";
				if (!File.Exists(Bin__PathName)) {
					Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-xAgnostic-clr_2.exe";
				}

				Bin__Launch(Bin__PathName, pv_Bin__Path);
				return;
			}
		}

		// No xAgnostic 1.x name is probed, so these flags are true only when the exact file exists
		// and no fallback is needed.
		if (pv_built_for_CLR_1) {
			//Launch 32-bit program (exe) 1.x

			if (pv_is_Pro1_Bin_Available) {
				Bin__Launch(pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-clr_1.exe", pv_Bin__Path);
				return;
			}

			if (pv_is_Lite1_Bin_Available) {
				Bin__Launch(pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-clr_1.exe", pv_Bin__Path);
				return;
			}
		}

		// Reached when no tier had both its runtime flag and an available edition, for example
		// when the bin folder holds none of the expected file names.
		MessageBox.Show
		(
		"No version of the application " + pv_Entire_Application_Name +
		" has been launched, because there has not been found a match in what regards the available versions of the latter application and the available (.NET-)CLR versions!\n\n" +
		"This is a fatal error!",
		"Error", MessageBoxButtons.OK);
	}

	/// <summary>
	/// Derives the launcher's own folder, then probes a fixed list of file names in its bin
	/// subfolder and sets the availability flags. It returns false only when a folder is missing.
	/// Flags are only ever set to true, never reset.
	/// </summary>
	private static Boolean Bin__Bins__Check()
	{
		String Bin__PathName = String.Empty;

		String pv_pathname = String.Empty;

		// Example: a location of C:\Tools\launcher.exe is cut after its last backslash to
		// C:\Tools\, so the bin folder becomes C:\Tools\bin\.
		pv_pathname = System.Reflection.Assembly.GetEntryAssembly().Location;
		// Forward slashes become backslashes so that LastIndexOf('\\') finds the last separator
		// whichever form the path uses.
		pv_pathname = pv_pathname.Replace('/', '\\');
		pv_pathname = pv_pathname.Substring(0, pv_pathname.LastIndexOf('\\') + 1);

		if (!Directory.Exists(pv_pathname)) {
			return false;
		}
		else {
			// Assigned before the existence check, so the field holds this path even when the
			// method then returns false.
			pv_Bin__Path = pv_pathname + @"bin\";
			if (!Directory.Exists(pv_Bin__Path)) {
				return false;
			}
			else {
				//The previous bin folder exists
				//Let us now try to find out the program release files

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-clr_4.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Lite_Bin_Available = true;
				}

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-clr_2.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Lite2_Bin_Available = true;
				}

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-clr_1.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Lite1_Bin_Available = true;
				}


				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-clr_4.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Pro_Bin_Available = true;
				}

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-clr_2.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Pro2_Bin_Available = true;
				}

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-clr_1.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Pro1_Bin_Available = true;
				}


				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-x64-clr_4.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Lite_x64_Bin__Available = true;
				}

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-x64-clr_2.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Lite2_x64_Bin__Available = true;
				}


				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-x64-clr_4.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Pro_x64_Bin_Available = true;
				}

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-x64-clr_2.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Pro2_x64_Bin_Available = true;
				}


				// Agnostic builds run under either bitness, so each one marks both the 32-bit and
				// the 64-bit flag for its edition and runtime.
				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-xAgnostic-clr_4.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Lite_x64_Bin__Available = true;
					pv_is_Lite_Bin_Available = true;
				}

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-lite-for-xAgnostic-clr_2.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Lite2_x64_Bin__Available = true;
					pv_is_Lite2_Bin_Available = true;
				}

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-xAgnostic-clr_4.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Pro_x64_Bin_Available = true;
					pv_is_Pro_Bin_Available = true;
				}

				Bin__PathName = pv_Bin__Path + pv_Executable_Main_Name + "-pro-for-xAgnostic-clr_2.exe";
				if (File.Exists(Bin__PathName)) {
					pv_is_Pro2_x64_Bin_Available = true;
					pv_is_Pro2_Bin_Available = true;
				}

				return true;
			}
		}
	}

	/// <summary>
	/// Returns the WoW64 status of the current process and caches it in pv_User_Platform_Is_x64.
	/// The result is true only for a 32-bit process on a 64-bit OS.
	/// </summary>
	private static Boolean Is_Environment_64_Bit_Capable()
	{
		Process pv_process_object = null;

		//The platform is only tested once; later calls return the stored result

		if (pv_Platform_Bitness_Tested) {
			return pv_User_Platform_Is_x64;
		}

		// Marked before the call so that a failure or exception is never retried; later calls get
		// the false stored below.
		pv_Platform_Bitness_Tested = true;
		try {
			pv_process_object = Process.GetCurrentProcess();

			// The cache field is passed by ref, so the API writes its answer straight into it. A
			// zero return means the call failed, and the value is then overwritten with false.
			if (IsWow64Process_Safe(pv_process_object.Handle, ref pv_User_Platform_Is_x64) != 0) {
				return pv_User_Platform_Is_x64;
			}
			else
			{
				pv_User_Platform_Is_x64 = false;
				return false;
			}
		}
		catch {
			pv_User_Platform_Is_x64 = false;
			return false;
		}
	}

	/// <summary>
	/// Opens the named subkey of HKEY_LOCAL_MACHINE read-only just to test that it exists, then
	/// closes it at once. Any exception, such as a security error, is treated as the key being
	/// absent.
	/// </summary>
	private static Boolean Is_RegistrySubKeyToBeAddressableHave(String path)
	{
		RegistryKey localMachine_registry_key = null;
		RegistryKey subkey_registry_key = null;

		try {
			localMachine_registry_key = Registry.LocalMachine;

			subkey_registry_key = localMachine_registry_key.OpenSubKey(path);
			if (subkey_registry_key == null) {
				return false;
			}
			else {
				subkey_registry_key.Close();
				subkey_registry_key = null;

				return true;
			}
		}
		catch {
			// The close is wrapped in its own try so that a second failure here cannot escape the
			// outer catch.
			if (!(subkey_registry_key == null)) {
				try {
					subkey_registry_key.Close();
					subkey_registry_key = null;
				}
				catch {
					subkey_registry_key = null;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Sets the runtime flags from registry key existence, choosing which path lists to read by
	/// WoW64 status. Each search stops at the first key found, so the order within a list affects
	/// only how many keys are opened, not the flag.
	/// </summary>
	private static Boolean UserClrsToDotNetClrs()
	{
		Boolean pv_result = true;

		String[] pv_test_version_4_paths = null;
		String[] pv_test_version_2_paths = null;
		String[] pv_test_version_1_paths = null;

		// pv_result is false when the launcher is not under WoW64, or when that check failed; both
		// cases take the first branch.
		if (!Is_Environment_64_Bit_Capable()) {
			pv_result = false;
		}

		// This branch reads only the plain Software paths and sets only the 32-bit flags, so both
		// 64-bit tiers are skipped at launch.
		if (!pv_result) {
			//It is now known we are not running under WoW64

			//Search the .NET 4 CLR
			pv_test_version_4_paths = new String[] {
				@"Software\Microsoft\NET Framework Setup\NDP\v4.0\Client",
				@"Software\Microsoft\NET Framework Setup\NDP\v4.0\Full",
				@"Software\Microsoft\NET Framework Setup\NDP\v4\Client",
				@"Software\Microsoft\NET Framework Setup\NDP\v4\Full",
				@"Software\Microsoft\.NETFramework\v4.0.30319",
				@"Software\Microsoft\.NETFramework\v4.5.50709"
			};
			foreach (String pv_string in pv_test_version_4_paths) {
				if (Is_RegistrySubKeyToBeAddressableHave(pv_string)) {
					pv_built_for_CLR_4_5 = true;

					break;
				}
			}

			//Search the .NET 2 CLR
			pv_test_version_2_paths = new String[] {
				@"Software\Microsoft\NET Framework Setup\NDP\v3.5",
				@"Software\Microsoft\NET Framework Setup\NDP\v3.0",
				@"Software\Microsoft\NET Framework Setup\NDP\v2.0.50727",
				@"Software\Microsoft\.NETFramework\v2.0.50727",
				@"Software\Microsoft\.NETFramework\v3.0"
			};
			foreach (String pv_string in pv_test_version_2_paths) {
				if (Is_RegistrySubKeyToBeAddressableHave(pv_string)) {
					pv_built_for_CLR_2 = true;

					break;
				}
			}

			//Search the .NET 1 CLR
			pv_test_version_1_paths= new String[] {
				@"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322",
				@"Software\Microsoft\.NETFramework\v1.0"
			};
			foreach (String pv_string in pv_test_version_1_paths) {
				if (Is_RegistrySubKeyToBeAddressableHave(pv_string)) {
					pv_built_for_CLR_1 = true;

					break;
				}
			}

			return true;
		}
		else {
			//It is now known we are running under WoW64 on a 64-bit operating system

			//Search the .NET 4 CLR on 32-bit
			pv_test_version_4_paths = new String[] {
				@"Software\Wow6432Node\Microsoft\NET Framework Setup\NDP\v4.0\Client",
				@"Software\Wow6432Node\Microsoft\NET Framework Setup\NDP\v4.0\Full",
				@"Software\Wow6432Node\Microsoft\NET Framework Setup\NDP\v4\Client",
				@"Software\Wow6432Node\Microsoft\NET Framework Setup\NDP\v4\Full",
				@"Software\Wow6432Node\Microsoft\.NETFramework\v4.0.30319",
				@"Software\Wow6432Node\Microsoft\.NETFramework\v4.5.50709"
			};
			// Under WoW64 the Wow6432Node paths feed the 32-bit flags and the plain paths further
			// down feed the x64 flags; 1.x is searched only in the Wow6432Node list.
			foreach (String pv_string in pv_test_version_4_paths) {
				if (Is_RegistrySubKeyToBeAddressableHave(pv_string)) {
					pv_built_for_CLR_4_5 = true;

					break;
				}
			}

			//Search the .NET 2 CLR on 32-bit
			pv_test_version_2_paths = new String[] {
				@"Software\Wow6432Node\Microsoft\NET Framework Setup\NDP\v3.5",
				@"Software\Wow6432Node\Microsoft\NET Framework Setup\NDP\v3.0",
				@"Software\Wow6432Node\Microsoft\NET Framework Setup\NDP\v2.0.50727",
				@"Software\Wow6432Node\Microsoft\.NETFramework\v2.0.50727",
				@"Software\Wow6432Node\Microsoft\.NETFramework\v3.0"
			};
			foreach (String pv_string in pv_test_version_2_paths) {
				if (Is_RegistrySubKeyToBeAddressableHave(pv_string)) {
					pv_built_for_CLR_2 = true;

					break;
				}
			}

			//Search the .NET 1 CLR on 32-bit
			pv_test_version_1_paths= new String[] {
				@"Software\Wow6432Node\Microsoft\NET Framework Setup\NDP\v1.1.4322",
				@"Software\Wow6432Node\Microsoft\.NETFramework\v1.0"
			};
			foreach (String pv_string in pv_test_version_1_paths) {
				if (Is_RegistrySubKeyToBeAddressableHave(pv_string)) {
					pv_built_for_CLR_1 = true;

					break;
				}
			}

			//Search the .NET 4 CLR on 64-bit
			pv_test_version_4_paths = new String[] {
				@"Software\Microsoft\NET Framework Setup\NDP\v4.0\Client",
				@"Software\Microsoft\NET Framework Setup\NDP\v4.0\Full",
				@"Software\Microsoft\NET Framework Setup\NDP\v4\Client",
				@"Software\Microsoft\NET Framework Setup\NDP\v4\Full",
				@"Software\Microsoft\.NETFramework\v4.0.30319",
				@"Software\Microsoft\.NETFramework\v4.5.50709"
			};
			// Same key list as the non-WoW64 branch, but here a match sets
			// pv_built_for_CLR_4_5_x64 instead of the 32-bit flag.
			foreach (String pv_string in pv_test_version_4_paths) {
				if (Is_RegistrySubKeyToBeAddressableHave(pv_string)) {
					pv_built_for_CLR_4_5_x64 = true;

					break;
				}
			}

			//Search the .NET 2 CLR on 64-bit
			pv_test_version_2_paths = new String[] {
				@"Software\Microsoft\NET Framework Setup\NDP\v3.5",
				@"Software\Microsoft\NET Framework Setup\NDP\v3.0",
				@"Software\Microsoft\NET Framework Setup\NDP\v2.0.50727",
				@"Software\Microsoft\.NETFramework\v2.0.50727",
				@"Software\Microsoft\.NETFramework\v3.0"
			};
			foreach (String pv_string in pv_test_version_2_paths) {
				if (Is_RegistrySubKeyToBeAddressableHave(pv_string)) {
					pv_built_for_CLR_2_x64 = true;

					break;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// Calls IsWow64Process from kernel32 first and, if that call throws, the same export from
	/// kernelbase. It returns 0 when both throw, which Is_Environment_64_Bit_Capable treats like a
	/// failed call.
	/// </summary>
	private static UInt16 IsWow64Process_Safe(IntPtr rv_process_handler, ref Boolean rv_result)
	{
		try {
			return IsWow64Process(rv_process_handler, ref rv_result);
		}
		catch {
			try {
				return IsWow64Process_From_Kernelbase(rv_process_handler, ref rv_result);
			}
			catch {
				return 0;
			}
		}
	}
}
