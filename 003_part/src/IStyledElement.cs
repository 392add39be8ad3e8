/*
 * Extends the control element contract with fore and border colors, showing or hiding the border,
 * and a pointer acceptance test for a point.
 */
using System.Windows.Forms;
using System.Drawing;

internal interface IStyledElement : IControlElement {
	void SetForeColor(Color color);
	void SetBorderColor(Color color);
	void ShowBorder();
	void HideBorder();
	bool AcceptsPointer(Point point);
}//IStyledElement
