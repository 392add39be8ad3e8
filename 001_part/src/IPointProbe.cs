/*
 * Adds one query asking whether a point is over the element.
 */
using System.Drawing;

internal interface IPointProbe : IVisualElement
{
    bool IsPointOver(Point point);
}
