/*
 * Extends the control element contract with one method assigning a pointer target under a boolean
 * flag.
 */
using System.Windows.Forms;

internal interface IClickable : IControlElement {
	void SetHitTarget(IPointerTarget target, bool set);
}//IClickable
