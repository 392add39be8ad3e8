/*
 * Visual element with separate tint and highlight colours, plus a point-inside test.
 */
using System.Drawing;

internal interface ITintable : IVisualElement
{
    void SetTintColor(Color color);
    void SetHighlightColor(Color color);
    void ResetTint();
    void ClearHighlight();
    bool IsPointInside(Point point);
}
