/*
 * Declares one operation attaching a menu to a styled element, with a boolean flag passed
 * alongside.
 */
using System.Windows.Forms;


internal interface IMenuHost {
	void AttachMenu(IStyledElement element, bool attach);
}//IMenuHost
