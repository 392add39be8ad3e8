/*
 * Base contract that the hit-test, locating, probe, pointer and tint interfaces extend, covering
 * identity, parent link, painting, state queries, visibility, focus, selection, geometry, z-order
 * and cursor.
 */
using System.Drawing;

internal interface IVisualElement
{
    int GetIdentifier();
    void SetParent(IVisualElement parent);
    void Paint(Graphics graphics, Rectangle bounds);
    bool IsHovered();
    bool IsPressed();
    void Redraw();
    void UpdateState();
    void Release();
    void SetSelected(bool selected);
    bool IsFocusable();
    bool IsVisible();
    void Show();
    void Hide();
    void Focus();
    int GetDepth();
    void SetBackColor(Color color);
    void SetEnabled(bool enabled);
    Point GetLocation();
    Size GetSize();
    /// <summary>
    /// Location and size are exposed as separate getter and setter pairs rather than as one bounds
    /// value.
    /// </summary>
    void SetLocation(Point location);
    void SetSize(Size size);
    void SetBorderWidth(int width);
    void SetTabIndex(int index);
    int GetTabIndex();
    int GetBorderWidth();
    System.Windows.Forms.Cursor GetCursor();
    void SetCursor(System.Windows.Forms.Cursor cursor);
    void Select();
    void Deselect();
    void BringToFront();
    void SendToBack();
    bool IsDragging();
    bool IsEnabled();
}
