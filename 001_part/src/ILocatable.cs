/*
 * Adds one point-containment query to the visual element contract.
 */
using System.Drawing;

internal interface ILocatable : IVisualElement
{
    bool ContainsPointAt(Point point);
}
