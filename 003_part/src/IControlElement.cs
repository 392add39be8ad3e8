/*
 * Defines the shared contract for control elements: kind and layer queries, parent linkage,
 * drawing into given bounds, activation, pressed, enabled, drag and visibility state, geometry,
 * cursor and back color, plus lock and read-only queries.
 */
using System.Windows.Forms;
using System.Drawing;

internal interface IControlElement {
	int GetKind();
	void SetParent(IControlElement parent);
	void Draw(System.Drawing.Graphics graphics,System.Drawing.Rectangle bounds);
	bool IsActive();
	bool IsPressed();
	void Deactivate();
	void Reset();
	void Activate();
	void SetEnabled(bool enabled);
	bool IsEnabled();
	bool IsDragging();
	void BeginDrag();
	void EndDrag();
	void Collapse();
	void SetVisible(bool visible);
	/// <summary>
	/// Geometry is exposed both as Point and Size pairs and as separate left, top, width and height
	/// members.
	/// </summary>
	Point Location();
	Size ElementSize();
	void SetLocation(Point location);
	void SetSize(Size size);
	void SetLeft(int left);
	void SetTop(int top);
	int Width();
	int Height();
	void Show();
	void Arrange();
	void Update();
	void Repaint();
	Cursor GetCursor();
	void SetCursor(Cursor cursor);
	int GetLayer();
	void SetBackColor(Color color);
	bool IsLocked();
	bool IsReadOnly();
}//IControlElement
