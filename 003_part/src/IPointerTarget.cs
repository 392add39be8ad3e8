/*
 * Extends the control element contract with two point tests, a hit test and an over test.
 */
using System.Windows.Forms;
using System.Drawing;

internal interface IPointerTarget : IControlElement {
	bool IsHit(Point point);
	bool IsOver(Point point);
}//IPointerTarget
