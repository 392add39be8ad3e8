/*
 * Declares one operation that anchors a TextLabel, with a boolean flag passed alongside.
 */
using System.Windows.Forms;

internal interface IAnchorable {
	void Anchor(TextLabel label, bool anchor);
}//IAnchorable
