extern alias launcher;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The launcher (004_part/src/Launcher.cs) run through its own private steps; its code is unchanged.
[Collection("launcher")]
public class LauncherTests : IDisposable {
	static readonly Type L = typeof(launcher::Launcher);
	/// <summary>
	/// The bin folder sits beside the test runner, and each test starts and ends without it.
	/// </summary>
	readonly string binDir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "bin");

	/// <summary>
	/// The launcher keeps its state in static fields, so every flag is cleared before each test.
	/// The shared collection keeps these tests from running at the same time.
	/// </summary>
	public LauncherTests() {
		foreach (FieldInfo f in L.GetFields(BindingFlags.NonPublic | BindingFlags.Static)) {
			if (f.FieldType == typeof(bool)) {
				f.SetValue(null, false);
			}
		}
		Set("pv_Entire_Application_Name", "Easy Sketcher");
		Set("pv_Executable_Main_Name", "easy-sketcher");
		// Removes files left by an earlier test so only this test's files are found.
		if (Directory.Exists(binDir)) {
			Directory.Delete(binDir, true);
		}
	}

	public void Dispose() {
		if (Directory.Exists(binDir)) {
			Directory.Delete(binDir, true);
		}
	}

	static void Set(string name, object value) {
		L.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
	}

	static object Get(string name) {
		return L.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	static object Call(string name, params object[] args) {
		return L.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
	}

	// Each program file is a script that writes its own name, so the test sees which one was started.
	string MakeBin(params string[] names) {
		Directory.CreateDirectory(binDir);
		string marker = Path.Combine(binDir, "started.txt");
		foreach (string name in names) {
			string path = Path.Combine(binDir, name);
			// The files carry .exe names but are shell scripts. The marker records which one the
			// launcher started.
			File.WriteAllText(path, "#!/bin/sh\necho " + name + " > '" + marker + "'\n");
			// Without the execute bit, Process.Start could not run the script.
			System.Diagnostics.Process.Start("chmod", "+x '" + path + "'").WaitForExit();
		}
		return marker;
	}

	// Runs a launcher step; every message box it shows is read and closed.
	static List<string> RunClosingMessages(Action step) {
		List<string> messages = new List<string>();
		bool done = false;
		// A message box blocks the step until it is closed, so a second thread finds and closes
		// it.
		Thread watcher = new Thread(() => {
			while (!Volatile.Read(ref done)) {
				Form[] forms;
				try {
					// The open forms can change while they are copied, which throws; the scan is
					// then retried.
					forms = new Form[Application.OpenForms.Count];
					((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
				} catch (InvalidOperationException) {
					continue;
				}
				foreach (Form form in forms) {
					if (form.IsHandleCreated && form.Visible) {
						lock (messages) {
							messages.Add(TextOf(form));
						}
						// The close is sent to the form's own thread. The pause lets it close
						// before the next scan, so one box is not read twice.
						form.BeginInvoke(new Action(form.Close));
						Thread.Sleep(300);
					}
				}
				Thread.Sleep(50);
			}
		});
		watcher.Start();
		try {
			step();
		} finally {
			// The watcher is stopped even when the step throws.
			Volatile.Write(ref done, true);
			watcher.Join();
		}
		return messages;
	}

	static string TextOf(Form form) {
		string text = form.Text;
		// Adds the string fields of every type between the form's class and Form, so the message
		// body is read along with the title.
		for (Type t = form.GetType(); t != typeof(Form); t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
				if (f.FieldType == typeof(string)) {
					text += "\n" + f.GetValue(form);
				}
			}
		}
		return text;
	}

	[Fact]
	public void ClrCheckFindsTheFramework4RecordOfTheRegistry() {
		Assert.True((bool)Call("UserClrsToDotNetClrs"));
		Assert.True((bool)Get("pv_built_for_CLR_4_5"));
		Assert.False((bool)Get("pv_built_for_CLR_2"));
		Assert.False((bool)Get("pv_built_for_CLR_1"));
		Assert.False((bool)Get("pv_built_for_CLR_4_5_x64"));
	}

	[Fact]
	public void AgnosticFileStandsInForBothPlatformsOfItsEdition() {
		MakeBin("easy-sketcher-lite-for-clr_2.exe", "easy-sketcher-pro-for-xAgnostic-clr_4.exe");
		Assert.True((bool)Call("Bin__Bins__Check"));
		Assert.True((bool)Get("pv_is_Pro_Bin_Available"));
		Assert.True((bool)Get("pv_is_Pro_x64_Bin_Available"));
		Assert.True((bool)Get("pv_is_Lite2_Bin_Available"));
		Assert.False((bool)Get("pv_is_Lite2_x64_Bin__Available"));
		Assert.False((bool)Get("pv_is_Lite_Bin_Available"));
		Assert.EndsWith(@"\bin\", (string)Get("pv_Bin__Path"));
	}

	[Fact]
	public void ProIsStartedBeforeLiteAndFramework4Before2() {
		string marker = MakeBin("easy-sketcher-lite-for-clr_4.exe", "easy-sketcher-pro-for-xAgnostic-clr_4.exe", "easy-sketcher-pro-for-clr_2.exe");
		Call("UserClrsToDotNetClrs");
		// With both frameworks allowed, all three files qualify, so the launch order decides.
		Set("pv_built_for_CLR_2", true);
		Assert.True((bool)Call("Bin__Bins__Check"));
		// Mono's Process.Start does not map backslashes: the same folder is handed on with slashes.
		Set("pv_Bin__Path", binDir + "/");
		List<string> messages = RunClosingMessages(() => Call("Bin__Launch_And_Check"));
		Assert.Empty(messages);
		// Waits up to 100 x 50 ms = 5 s for the script. The extra pause gives it time to finish
		// writing.
		for (int i = 0; i < 100 && !File.Exists(marker); i++) {
			Thread.Sleep(50);
		}
		Thread.Sleep(100);
		Assert.Equal("easy-sketcher-pro-for-xAgnostic-clr_4.exe", File.ReadAllText(marker).Trim());
	}

	[Fact]
	public void NoMatchingBuildEndsInTheFatalMessage() {
		MakeBin("easy-sketcher-lite-for-clr_1.exe");
		List<string> messages = RunClosingMessages(() => Call("Main"));
		Assert.Single(messages);
		Assert.Contains("No version of the application Easy Sketcher has been launched", messages[0]);
	}

	[Fact]
	public void MissingBinFolderEndsInTheFatalMessage() {
		List<string> messages = RunClosingMessages(() => Call("Main"));
		Assert.Single(messages);
		Assert.Contains("none of them has been found", messages[0]);
	}
}
