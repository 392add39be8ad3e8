/*
 * Visual element that receives hit-testable targets with a handled flag.
 */
using System.Windows.Forms;

internal interface IPointerHandler : IVisualElement
{
    void HandlePointer(IHitTestable target, bool handled);
}
