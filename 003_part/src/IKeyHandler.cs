/*
 * Declares passing a TextButton with a state flag, and asking whether a given Keys value is
 * handled.
 */
using System.Windows.Forms;

internal interface IKeyHandler {
	void ProcessKeyState(TextButton button, bool state);
	bool IsKeyHandled(Keys key);
}//IKeyHandler
