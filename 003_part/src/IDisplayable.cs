/*
 * Declares a render operation and a query reporting whether rendering can be done.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

internal interface IDisplayable {
	void Render();
	bool CanRender();
}//IDisplayable
