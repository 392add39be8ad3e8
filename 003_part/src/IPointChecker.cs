/*
 * Extends the control element contract with a containment test for a single point.
 */
using System.Windows.Forms;
using System.Drawing;

internal interface IPointChecker : IControlElement {
	bool IsPointInside(Point point);
}//IPointChecker
