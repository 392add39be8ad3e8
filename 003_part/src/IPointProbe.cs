/*
 * Extends the control element contract with a test of whether a given point is accepted.
 */
using System.Windows.Forms;
using System.Drawing;

internal interface IPointProbe : IControlElement {
	bool AcceptsPoint(Point point);
}//IPointProbe
