/*
 * Extends the visual element contract with two point-based hit queries.
 */
using System.Drawing;
using System.Windows.Forms;

internal interface IHitTestable : IVisualElement
{
    bool ContainsPoint(Point point);
    bool IsPointHit(Point point);
}
