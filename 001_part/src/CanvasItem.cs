/*
 * Keeps the state of one rectangular item drawn on a parent control: location, size, pressed and
 * visible flags, three colour surfaces, a nested cursor override and a scroll offset advanced by a
 * timer. Each state change marks the item dirty and calls the parent's IPressHandler.HandlePress
 * so the parent can repaint, unless notifications are suppressed or a Select/Deselect bracket is
 * open. Paint then draws through TextDrawingHelper, choosing the background, tint or highlight
 * surface from the scroll offset. Items are built by Create, which hands each one to its owner
 * through SetParent, and a static lock-guarded array holds registered items.
 */
using System;
using System.Drawing;

internal sealed partial class CanvasItem : ITintable, IVisualElement {

    internal const int BorderThickness = 3;

    private bool isDirty;

    private RegisteredTimer animationTimer;

    /// <summary>
    /// Zero means the animation is stopped; while it runs the value cycles from 1 up to
    /// GetBorderWidth() and back to 1, and DrawContent uses it as the height of the tint band.
    /// </summary>
    private int scrollOffset;

    private Color backColor;

    private Color tintColor;

    private Color highlightColor;

    private PixelSurface backSurface;

    private PixelSurface tintSurface;

    private PixelSurface highlightSurface;

    /// <summary>
    /// When true, most setters still mark the item dirty but skip the parent call; OnTimerTick,
    /// ResetTint and ClearHighlight do not check it.
    /// </summary>
    private bool notificationsSuppressed;

    /// <summary>
    /// Nesting depth of BringToFront calls; the busy cursor is in place while this is above zero.
    /// </summary>
    private int cursorDepth;

    /// <summary>
    /// Cursor to restore when cursorDepth returns to zero; SetCursor writes here while the busy
    /// cursor is active.
    /// </summary>
    private System.Windows.Forms.Cursor savedCursor;

    private System.Windows.Forms.Cursor currentCursor;

    private bool isPressed;

    private bool isVisible;

    private Size size;

    private Point location;

    private System.Windows.Forms.Control parent;

    /// <summary>
    /// Count of open Select calls; while above zero, parent calls and painting wait, and the
    /// closing Deselect sends one call if the item is dirty.
    /// </summary>
    private int suspendCount;

    private static SpinLock registryLock;

    /// <summary>
    /// Null entries are free slots; the array starts at 1024 entries and grows by 1024 when full.
    /// </summary>
    private static CanvasItem[] registry;

    static CanvasItem() {
        registryLock = null;
        registry = null;
        registryLock = new SpinLock();
        registry = new CanvasItem[1024];
        for (int i = 0; i < registry.Length; ++i) {
            registry[i] = null;
        }
    }

    internal static CanvasItem Create(IVisualElement owner, Point position, int length) {
        // Both flags default to true in this overload.
        return CreateAndRegister(owner, position, length, firstFlag: true, secondFlag: true);
    }

    internal static CanvasItem Create(IVisualElement owner, Point position, int length, bool firstFlag) {
        return CreateAndRegister(owner, position, length, firstFlag, secondFlag: true);
    }

    internal static CanvasItem CreateAndRegister(IVisualElement owner, Point position, int length, bool firstFlag, bool secondFlag) {
        CanvasItem item = null;
        item = new CanvasItem(owner, position, length, firstFlag, secondFlag);
        // The owner receives the new item here; because SetParent on this class always throws
        // InvalidStateFault, the owner cannot itself be a CanvasItem.
        owner.SetParent(item);
        return item;
    }

    private static void Register(CanvasItem item) {
        int token = 0;
        CanvasItem[] previous = null;
        if (item == null) {
            throw new NullArgumentFault();
        }
        try {
            do {
                // Spins until TryAcquire sets a nonzero token, which is then needed to release the
                // lock.
                registryLock.TryAcquire(ref token);
            } while (token == 0);
            for (int i = 0; i < registry.Length; ++i) {
                // Reference identity decides a duplicate; the InvalidStateFault thrown here is
                // caught below, so a repeated item is simply not added and the caller sees no
                // error.
                if (System.Runtime.CompilerServices.RuntimeHelpers.Equals(registry[i], item)) {
                    throw new InvalidStateFault();
                }
            }
            for (int j = 0; j < registry.Length; ++j) {
                if (registry[j] == null) {
                    registry[j] = item;
                    registryLock.Release(token);
                    return;
                }
            }
            // No free slot is left, so the array grows by 1024: a full 1024-entry array becomes
            // 2048 entries, the item lands at index 1024, entries 1025 to 2047 stay null, and the
            // old array is cleared.
            previous = registry;
            registry = new CanvasItem[previous.Length + 1024];
            for (int k = 0; k < previous.Length; ++k) {
                registry[k] = previous[k];
                previous[k] = null;
            }
            registry[previous.Length] = item;
            for (int num = previous.Length + 1; num < registry.Length; ++num) {
                registry[num] = null;
            }
            previous = null;
            registryLock.Release(token);
        } catch (Exception) {
            if (token != 0) {
                registryLock.Release(token);
            }
        }
    }

    /// <summary>
    /// Moves the tint band down one row per tick while animating; with a height of 3 the offset
    /// runs 1, 2, 3, 1, so the band grows until it fills the item and then restarts.
    /// </summary>
    private void OnTimerTick(object state) {
        if (scrollOffset != 0) {
            scrollOffset++;
            if (scrollOffset > this.GetBorderWidth()) {
                scrollOffset = 1;
            }
            isDirty = true;
            // The parent must implement IPressHandler; otherwise the as-cast yields null and this
            // call throws.
            if (suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
        }
    }

    public void ResetTint() {
        // Starts only from the stopped state, so repeated calls do not restart a running
        // animation.
        if (scrollOffset == 0) {
            scrollOffset = 1;
            isDirty = true;
            if (suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
            animationTimer.Resume();
        }
    }

    public void ClearHighlight() {
        // Stopping returns the item to the plain background surface; the timer is paused before
        // the parent is told.
        if (scrollOffset != 0) {
            scrollOffset = 0;
            animationTimer.Pause();
            isDirty = true;
            if (suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
        }
    }

    public Point GetLocation() {
        return location;
    }

    public System.Windows.Forms.Control GetParent() {
        return parent;
    }

    public Size GetSize() {
        return size;
    }

    public void SetLocation(Point value) {
        // Unlike the other setters, this marks the item dirty even when the location is unchanged,
        // and it passes true as HandlePress's second argument.
        location = value;
        isDirty = true;
        if (!notificationsSuppressed && suspendCount == 0) {
            (parent as IPressHandler).HandlePress(this, true);
        }
    }

    public void SetSize(Size value) {
        if (!value.Equals(size)) {
            // The two updates run inside a Select/Deselect bracket, so parent calls gated on
            // suspendCount wait until Deselect, which makes one call if the item ended up dirty.
            this.Select();
            this.SetBorderWidth(value.Width);
            this.SetTabIndex(value.Height);
            this.Deselect();
        }
    }

    public int GetTabIndex() {
        // Returns the width; DrawContent uses it as the drawn width.
        return size.Width;
    }

    public int GetBorderWidth() {
        // Returns the height; it is both the drawn height and the point where the scroll offset
        // wraps.
        return size.Height;
    }

    public bool IsPressed() {
        return isPressed;
    }

    public void Press() {
        if (!isPressed) {
            isPressed = true;
            isDirty = true;
            if (!notificationsSuppressed && suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
        }
    }

    public void UpdateState() {
        if (isPressed) {
            isPressed = false;
            isDirty = true;
            if (!notificationsSuppressed && suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
        }
    }

    public void Release() {
        // Toggles the pressed state.
        if (isPressed) {
            UpdateState();
        } else {
            Press();
        }
    }

    public void SetSelected(bool value) {
        if (value) {
            Press();
        } else {
            UpdateState();
        }
    }

    public bool IsFocusable() {
        return (parent as IVisualElement).IsFocusable();
    }

    public bool IsActive() {
        return (parent as IVisualElement).IsActive();
    }

    public bool IsVisible() {
        return isVisible;
    }

    public void Show() {
        if (!isVisible) {
            isVisible = true;
            isDirty = true;
            if (!notificationsSuppressed && suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
        }
    }

    public void Hide() {
        if (isVisible) {
            isVisible = false;
            isDirty = true;
            if (!notificationsSuppressed && suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
        }
    }

    public void Focus() {
        // Toggles visibility.
        if (isVisible) {
            Hide();
        } else {
            this.Show();
        }
    }

    public void SetEnabled(bool value) {
        if (value) {
            this.Show();
        } else {
            Hide();
        }
    }

    internal Rectangle GetBounds() {
        return new Rectangle(location, size);
    }

    public bool IsPointInside(Point point) {
        // A point hits only inside the bounds and only while the item is pressed and the parent
        // reports active; Rectangle.Contains excludes the right and bottom edges.
        if (this.GetBounds().Contains(point)) {
            if (IsPressed() && IsActive()) {
                return true;
            }
            return false;
        }
        return false;
    }

    public void Paint(Graphics graphics, Rectangle clip) {
        // Drawing is skipped while a Select bracket is open, while the item is not pressed, while
        // the parent is inactive, or when the clip misses the item.
        if (suspendCount == 0 && IsPressed() && IsActive() && clip.IntersectsWith(new Rectangle(location, size))) {
            this.DrawContent(graphics, clip);
        }
    }

    private void DrawContent(Graphics graphics, Rectangle clip) {
        if (suspendCount == 0 && IsPressed() && IsActive()) {
            // The flag is cleared even when graphics is null, so a later Deselect does not notify
            // again for changes already handled.
            isDirty = false;
            if (!(graphics is null)) {
                // With height 10 and offset 3, the highlight surface fills the top 7 rows and the
                // tint surface the bottom 3 rows starting at Y + 7; once the offset reaches the
                // height, tint covers the whole item.
                if (scrollOffset > 0) {
                    if (scrollOffset < this.GetBorderWidth()) {
                        TextDrawingHelper.DrawTile(graphics, clip, highlightSurface, this.GetLocation().X, this.GetLocation().Y, this.GetTabIndex(), this.GetBorderWidth() - scrollOffset);
                        TextDrawingHelper.DrawTile(graphics, clip, tintSurface, this.GetLocation().X, this.GetLocation().Y + (this.GetBorderWidth() - scrollOffset), this.GetTabIndex(), scrollOffset);
                    } else {
                        TextDrawingHelper.DrawTile(graphics, clip, tintSurface, this.GetLocation().X, this.GetLocation().Y, this.GetTabIndex(), this.GetBorderWidth());
                    }
                } else {
                    TextDrawingHelper.DrawTile(graphics, clip, backSurface, this.GetLocation().X, this.GetLocation().Y, this.GetTabIndex(), this.GetBorderWidth());
                }
            }
        }
    }

    public void Select() {
        suspendCount++;
    }

    public void Deselect() {
        // An unmatched call throws InvalidStateFault; when the outermost bracket closes, pending
        // changes produce a single HandlePress.
        suspendCount--;
        if (suspendCount < 0) {
            throw new InvalidStateFault();
        }
        if (suspendCount == 0 && isDirty && !notificationsSuppressed) {
            (parent as IPressHandler).HandlePress(this, false);
        }
    }

    public void SetParent(IVisualElement element) {
        throw new InvalidStateFault();
    }

    public void SetBackColor(Color color) {
        if (!color.Equals(backColor)) {
            backColor = color;
            // The old surface is released before its replacement is made; nothing happens when the
            // colour is unchanged.
            TextDrawingHelper.ReleaseSurface(backSurface);
            backSurface = TextDrawingHelper.CreateSurface(color, 3);
            isDirty = true;
            if (!notificationsSuppressed && suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
        }
    }

    public void SetTintColor(Color color) {
        if (!color.Equals(tintColor)) {
            tintColor = color;
            TextDrawingHelper.ReleaseSurface(tintSurface);
            // Tint surface used for the lower band of the animation.
            tintSurface = TextDrawingHelper.CreateSurface(color, 3);
            isDirty = true;
            if (!notificationsSuppressed && suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
        }
    }

    public void SetHighlightColor(Color color) {
        if (!color.Equals(highlightColor)) {
            highlightColor = color;
            TextDrawingHelper.ReleaseSurface(highlightSurface);
            // Highlight surface drawn above the tint band while the animation runs.
            highlightSurface = TextDrawingHelper.CreateSurface(color, 3);
            isDirty = true;
            if (!notificationsSuppressed && suspendCount == 0) {
                (parent as IPressHandler).HandlePress(this, false);
            }
        }
    }

    public int GetSuspendCount() {
        return suspendCount;
    }

    public bool IsDragging() {
        return true;
    }

    public bool IsEnabled() {
        return true;
    }

    public void BringToFront() {
        // Only the outermost call saves the current cursor and switches to the busy cursor; nested
        // calls only deepen the count.
        cursorDepth++;
        if (cursorDepth == 1) {
            savedCursor = currentCursor;
            currentCursor = CursorCatalog.BusyCursor;
        }
    }

    public void SendToBack() {
        // The last matching call restores the saved cursor; an extra call throws
        // InvalidStateFault.
        cursorDepth--;
        if (cursorDepth < 0) {
            throw new InvalidStateFault();
        }
        if (cursorDepth == 0) {
            currentCursor = savedCursor;
        }
    }

    public System.Windows.Forms.Cursor GetCursor() {
        // While busy, callers see the cursor that will be restored, never the busy cursor.
        if (currentCursor == CursorCatalog.BusyCursor) {
            return savedCursor;
        }
        return currentCursor;
    }

    public void SetCursor(System.Windows.Forms.Cursor cursor) {
        // Null and the busy cursor are both rejected with NullArgumentFault; while busy, the new
        // cursor is stored as the one to restore, so it appears after SendToBack.
        if (cursor is null) {
            throw new NullArgumentFault();
        }
        if (cursor == CursorCatalog.BusyCursor) {
            throw new NullArgumentFault();
        }
        if (currentCursor == CursorCatalog.BusyCursor) {
            savedCursor = cursor;
        } else {
            currentCursor = cursor;
        }
    }

    public int GetDepth() {
        return cursorDepth;
    }
}
