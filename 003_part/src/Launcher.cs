/*
 * Entry point: enables visual styles, passes the name, domain, version, accepted product names and
 * two year values to AppEnvironment, then runs a SketchEffectController form.
 */
using System;
using System.Windows.Forms;
public class Launcher {
	[STAThread]
	private static void Main() {
		Application.EnableVisualStyles ();
		string appName = "Easy Sketcher";
		string domain = "drawing-studio.example";
		string version = "1.84";
		string[] productNames = new string[5];
		productNames [0] = "EASY SKETCHER";
		productNames [1] = "EASY PHOTO SKETCHER";
		productNames [2] = "THE EASY PHOTO SKETCHER";
		productNames [3] = "EASY PHOTO SKETCHER LITE";
		productNames [4] = "THE EASY PHOTO SKETCHER LITE";
		AppEnvironment.InitializeEnvironment (appName, domain, version, productNames, false, false, 2019, 2021);
		// Windows Forms accepts this call only before any window is created, so it follows
		// initialization directly.
		if (!AppEnvironment.IsMonoRuntime) {
			Application.SetCompatibleTextRenderingDefault (false);
		}
		if (AppEnvironment.IsClrCompatible) {
			AppEnvironment.RunApplicationWithForm (new SketchEffectController ());
		}
	}
	public Launcher() {
	}
}
