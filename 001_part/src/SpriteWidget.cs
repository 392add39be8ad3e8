/*
 * Composes nine equally sized bitmap layers into a 3×3 grid of cells on one PixelSurface, marks
 * the cell for the current state index (row * 3 + column), and maps pointer positions inside the
 * widget bounds back to a state index. Layers arrive through SetLayers or ReplaceLayers. They are
 * scaled to the cell size that ComputeGrid derives from the widget size, and RebuildSurface
 * rescales them again whenever the size changes. Every visual change sets needsRedraw and calls
 * the owner's IPointerHandler.HandlePointer, but only when the Select/Deselect suspend count is
 * zero, pressed is set, the owner is rendered and the widget is not detached. A separate
 * BringToFront/SendToBack counter swaps in the busy cursor and blocks pointer picking, and a
 * static, lock-guarded registry of widgets grows in blocks of 1024.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed partial class SpriteWidget : ControlBase, IHitTestable, IVisualElement {
    /// <summary>
    /// Callback type that NotifyStateChanged invokes with this widget after a state change.
    /// </summary>
    public delegate void WidgetAction(SpriteWidget obj);
    public const uint NoFlags = 0u;
    /// <summary>
    /// When true, NotifyStateChanged and ContainsPoint attach a HoverTracker to the owner lazily,
    /// on first use after an owner exists.
    /// </summary>
    private bool trackHover;
    private HoverTracker hoverTracker;
    /// <summary>
    /// Lets ContainsPoint and IsPointHit pick a state even while busyCount is above zero.
    /// </summary>
    private bool ignoreBusy;
    /// <summary>
    /// Set by every visual change and cleared only in Render; Deselect reads it to decide whether
    /// to rebuild or notify once the suspend count returns to zero.
    /// </summary>
    private bool needsRedraw;
    /// <summary>
    /// Nesting depth of BringToFront/SendToBack; while it is above zero the cursor field holds the
    /// busy cursor and pointer picking is skipped unless ignoreBusy is set.
    /// </summary>
    private int busyCount;
    /// <summary>
    /// Cursor that is restored when busyCount drops back to zero; SetCursor writes here instead of
    /// to cursor while the busy cursor is active.
    /// </summary>
    private Cursor savedCursor;
    private Cursor cursor;
    private WidgetAction action;
    private bool detached;
    /// <summary>
    /// Must be true before the widget paints, hit-tests or notifies its owner; Activate,
    /// UpdateState and Release change it.
    /// </summary>
    private bool pressed;
    private Size size;
    private bool visible;
    /// <summary>
    /// Layers as installed by ReplaceLayers; a null slot 0 means the widget holds no layers at all.
    /// </summary>
    private IBitmap[] sourceLayers;
    /// <summary>
    /// Layers at the current cell size; a slot refers to the same object as sourceLayers when no
    /// scaling was needed, and to its own scaled surface otherwise.
    /// </summary>
    private IBitmap[] scaledLayers;
    /// <summary>
    /// Scaled surfaces kept from an earlier cell size, so a later rescale can copy into them with
    /// CopyToExact instead of allocating with DuplicateKeyed.
    /// </summary>
    private IBitmap[] spareLayers;
    /// <summary>
    /// Composite image of all nine cells at the widget size, created lazily by RebuildSurface and
    /// drawn by Render.
    /// </summary>
    private PixelSurface surface;
    private uint keyColor;
    private Control owner;
    private Point location;
    /// <summary>
    /// Nesting depth of Select/Deselect; while it is above zero, changes only set needsRedraw and
    /// the owner is not notified.
    /// </summary>
    private int suspendCount;
    /// <summary>
    /// Left edges of the three grid columns, filled by ComputeGrid; cell state s starts at column
    /// (s % 3) and row (s / 3).
    /// </summary>
    private int column0;
    private int column1;
    private int column2;
    /// <summary>
    /// Top edges of the three grid rows, filled by ComputeGrid together with the column edges.
    /// </summary>
    private int row0;
    private int row1;
    private int row2;
    /// <summary>
    /// Current cell, 0 through 8, or -1 for none when allowNoState permits it.
    /// </summary>
    private int stateIndex;
    /// <summary>
    /// When true, SetState treats an out-of-range value as "no state" instead of throwing.
    /// </summary>
    private bool allowNoState;
    /// <summary>
    /// Guards registry; Register spins on it and releases it on every exit path it reaches.
    /// </summary>
    private static SpinLock registryLock;
    private static SpriteWidget[] registry;
    /// <summary>
    /// Starts the registry with 1024 empty slots; Register grows it in further steps of 1024.
    /// </summary>
    static SpriteWidget() {
        registryLock = null;
        registry = null;
        registryLock = new SpinLock();
        registry = new SpriteWidget[1024];
        for (var i = 0; i < registry.Length; i++) {
            registry[i] = null;
        }
    }
    /// <summary>
    /// Same as CreateCore with no callback and with visibility, enabled state and hover tracking
    /// all true.
    /// </summary>
    internal static SpriteWidget Create(IVisualElement parent, uint flags, Point position, Size extent) {
        return CreateCore(parent, flags, position, extent, null, true, true, true);
    }
    internal static SpriteWidget CreateWithAction(IVisualElement parent, uint flags, Point position, Size extent, WidgetAction onChange) {
        return CreateCore(parent, flags, position, extent, onChange, true, true, true);
    }
    /// <summary>
    /// Like CreateWithAction but lets the caller choose visibility; enabled state and hover
    /// tracking stay true.
    /// </summary>
    internal static SpriteWidget CreateWithVisibility(IVisualElement parent, uint flags, Point position, Size extent, WidgetAction onChange, bool isVisible) {
        return CreateCore(parent, flags, position, extent, onChange, isVisible, true, true);
    }
    internal static SpriteWidget CreateWithEnabled(IVisualElement parent, uint flags, Point position, Size extent, WidgetAction onChange, bool isVisible, bool isEnabled) {
        return CreateCore(parent, flags, position, extent, onChange, isVisible, isEnabled, true);
    }
    /// <summary>
    /// Common factory for all Create overloads. A null parent raises NullArgumentFault before
    /// anything is built. After construction the parent receives the widget through SetParent, so
    /// the widget is already linked to the parent when it is returned.
    /// </summary>
    internal static SpriteWidget CreateCore(IVisualElement parent, uint flags, Point position, Size extent, WidgetAction onChange, bool isVisible, bool isEnabled, bool hasHover) {
        SpriteWidget widget = null;
        if (parent == null) {
            throw new NullArgumentFault();
        }
        widget = new SpriteWidget(parent, flags, position, extent, onChange, isVisible, isEnabled, hasHover);
        parent.SetParent(widget);
        return widget;
    }
    /// <summary>
    /// Adds a widget to the static registry under registryLock. A widget that is already present
    /// raises InvalidStateFault, and a null widget is rejected before the lock is taken.
    /// </summary>
    private static void Register(SpriteWidget widget) {
        var token = 0;
        SpriteWidget[] previous = null;
        if (widget == null) {
            throw new NullArgumentFault();
        }
        try {
            // Busy-waits until TryAcquire hands out a nonzero token; there is no timeout.
            do {
                registryLock.TryAcquire(ref token);
            } while (token == 0);
            for (var i = 0; i < registry.Length; i++) {
                if ((object)registry[i] == (object)widget) {
                    throw new InvalidStateFault();
                }
            }
            // Uses the first empty slot and releases the lock before returning, so the growth code
            // below runs only when every slot is taken.
            for (var i = 0; i < registry.Length; i++) {
                if (registry[i] == null) {
                    registry[i] = widget;
                    registryLock.Release(token);
                    return;
                }
            }
            // Grows the table by 1024 and keeps indices stable. For example, a full 1024-slot
            // table becomes 2048 slots, entries 0 to 1023 are copied across, and the new widget
            // lands at index 1024.
            previous = registry;
            registry = new SpriteWidget[previous.Length + 1024];
            for (var i = 0; i < previous.Length; i++) {
                registry[i] = previous[i];
                previous[i] = null;
            }
            registry[previous.Length] = widget;
            for (var i = previous.Length + 1; i < registry.Length; i++) {
                registry[i] = null;
            }
            previous = null;
            registryLock.Release(token);
        } catch (Exception) {
            if (token != 0) {
                registryLock.Release(token);
            }
        }
    }
    public Point GetLocation() {
        return location;
    }
    /// <summary>
    /// Returns the CloneWithKeyed result of the stored layer, not the stored bitmap itself, or null
    /// for an empty slot; an index at or past the array length raises NullArgumentFault.
    /// </summary>
    internal IBitmap GetLayer(uint index) {
        if (index >= sourceLayers.Length) {
            throw new NullArgumentFault();
        }
        if (sourceLayers[index] == null) {
            return null;
        }
        return sourceLayers[index].CloneWithKeyed(6u);
    }
    public Size GetSize() {
        return size;
    }
    internal int GetStateIndex() {
        return stateIndex;
    }
    /// <summary>
    /// Nothing beyond attaching the tracker happens until a HoverTracker exists, so the action
    /// callback and the ContentPane refresh run only for widgets whose tracker has been attached,
    /// here or in ContainsPoint.
    /// </summary>
    private void NotifyStateChanged() {
        if (trackHover && GetOwnerControl() != null && hoverTracker == null) {
            hoverTracker = HoverTracker.Attach((IVisualElement)owner);
        }
        if (hoverTracker != null) {
            hoverTracker.Refresh();
            if (action != null) {
                action(this);
            }
            ContentPane.Refresh((IVisualElement)owner);
        }
    }
    /// <summary>
    /// Blends the cell of the current state with mode 2 using the scaled cell size; states 0 to 2
    /// use row0, 3 to 5 row1 and 6 to 8 row2, with the column chosen by state % 3. For example,
    /// state 5 maps to column2 and row1. A failed blend or an index outside 0 to 8 raises
    /// InvalidStateFault.
    /// </summary>
    private void HighlightState() {
        var changed = false;
        switch (stateIndex) {
        case 0:
            if (!surface.BlendRegion(column0, row0, scaledLayers[0].GetWidth(), scaledLayers[0].GetHeight(), 2, ref changed)) {
                throw new InvalidStateFault();
            }

            break;
        case 1:
            if (!surface.BlendRegion(column1, row0, scaledLayers[0].GetWidth(), scaledLayers[0].GetHeight(), 2, ref changed)) {
                throw new InvalidStateFault();
            }

            break;
        case 2:
            if (!surface.BlendRegion(column2, row0, scaledLayers[0].GetWidth(), scaledLayers[0].GetHeight(), 2, ref changed)) {
                throw new InvalidStateFault();
            }

            break;
        case 3:
            if (!surface.BlendRegion(column0, row1, scaledLayers[0].GetWidth(), scaledLayers[0].GetHeight(), 2, ref changed)) {
                throw new InvalidStateFault();
            }

            break;
        case 4:
            if (!surface.BlendRegion(column1, row1, scaledLayers[0].GetWidth(), scaledLayers[0].GetHeight(), 2, ref changed)) {
                throw new InvalidStateFault();
            }

            break;
        case 5:
            if (!surface.BlendRegion(column2, row1, scaledLayers[0].GetWidth(), scaledLayers[0].GetHeight(), 2, ref changed)) {
                throw new InvalidStateFault();
            }

            break;
        case 6:
            if (!surface.BlendRegion(column0, row2, scaledLayers[0].GetWidth(), scaledLayers[0].GetHeight(), 2, ref changed)) {
                throw new InvalidStateFault();
            }

            break;
        case 7:
            if (!surface.BlendRegion(column1, row2, scaledLayers[0].GetWidth(), scaledLayers[0].GetHeight(), 2, ref changed)) {
                throw new InvalidStateFault();
            }

            break;
        case 8:
            if (!surface.BlendRegion(column2, row2, scaledLayers[0].GetWidth(), scaledLayers[0].GetHeight(), 2, ref changed)) {
                throw new InvalidStateFault();
            }

            break;
        default:
            throw new InvalidStateFault();
        }
    }
    /// <summary>
    /// Moves the highlight to a new cell: the outgoing cell is blended first, then the incoming
    /// one, and the owner is notified only for an actual change. Setting the current value again
    /// does nothing.
    /// </summary>
    internal void SetState(int state) {
        if (state >= 0 && state <= 8) {
            if (state != stateIndex) {
                // The outgoing cell is blended only if layers exist and the old index is a real
                // cell, so -1 is skipped.
                if (scaledLayers[0] != null && stateIndex >= 0 && stateIndex <= 8) {
                    HighlightState();
                }
                stateIndex = state;
                if (scaledLayers[0] != null) {
                    HighlightState();
                    needsRedraw = true;
                    if (suspendCount == 0 && pressed && IsRendered() && !detached) {
                        ((IPointerHandler)owner).HandlePointer(this, false);
                    }
                }
                NotifyStateChanged();
            }
            return;
        }
        // Out-of-range input either clears the state to -1 (when allowNoState is set) or raises
        // NullArgumentFault; the clearing path notifies even if the state was already -1.
        if (allowNoState) {
            if (scaledLayers[0] != null && stateIndex >= 0 && stateIndex <= 8) {
                HighlightState();
                needsRedraw = true;
                if (suspendCount == 0 && pressed && IsRendered() && !detached) {
                    ((IPointerHandler)owner).HandlePointer(this, false);
                }
            }
            stateIndex = -1;
            NotifyStateChanged();
            return;
        }
        throw new NullArgumentFault();
    }
    /// <summary>
    /// Stores the new position and marks a redraw; unlike the other mutators, it passes true to
    /// HandlePointer.
    /// </summary>
    public void SetLocation(Point point) {
        location = point;
        needsRedraw = true;
        if (suspendCount == 0 && pressed && IsRendered() && !detached) {
            ((IPointerHandler)owner).HandlePointer(this, true);
        }
    }
    /// <summary>
    /// Acts only when the size differs, and brackets the two setters in Select/Deselect so that the
    /// owner is not notified between them and Deselect handles the pending redraw.
    /// </summary>
    public void SetSize(Size newSize) {
        if (newSize.Width != GetTabIndex() || newSize.Height != GetBorderWidth()) {
            Select();
            SetBorderWidth(newSize.Width);
            SetTabIndex(newSize.Height);
            Deselect();
        }
    }
    public Control GetOwnerControl() {
        return owner;
    }
    /// <summary>
    /// Keeps the composite surface in step with the widget size. The first call only creates a
    /// blank surface, and an unchanged size returns early. Otherwise the grid is recomputed from
    /// layer 0, the layers are rescaled to the new cell size and the cells are composed again.
    /// </summary>
    private void RebuildSurface() {
        var cellWidth = 0;
        var cellHeight = 0;
        // The first creation needs no grid or compose step; ReplaceLayers calls this before it
        // installs any layers.
        if (surface == null) {
            surface = PixelSurface.CreateFilled(9u, GetTabIndex(), GetBorderWidth(), keyColor);

            return;
        }
        if (!(surface.GetWidth() != GetTabIndex() || surface.GetHeight() != GetBorderWidth())) {
            return;
        }
        if (sourceLayers[0] != null) {
            surface.ResizeFilled(9u, GetTabIndex(), GetBorderWidth(), keyColor);
            // ComputeGrid writes the new cell size and all six column and row edges; failure
            // raises InvalidStateFault.
            if (!sourceLayers[0].ComputeGrid(surface.GetWidth(), surface.GetHeight(), ref cellWidth, ref cellHeight, ref column0, ref column1, ref column2, ref row0, ref row1, ref row2, false)) {
                throw new InvalidStateFault();
            }
            // The scaled slots still share the source bitmaps. If the new cell size differs, each
            // slot gets its own copy, reusing a spare surface when one exists and duplicating
            // otherwise.
            if ((object)scaledLayers[0] == (object)sourceLayers[0]) {
                if (sourceLayers[0].GetWidth() != cellWidth || sourceLayers[0].GetHeight() != cellHeight) {
                    for (var i = 0; i < sourceLayers.Length; i++) {
                        if (spareLayers[i] != null) {
                            scaledLayers[i] = spareLayers[i];
                            spareLayers[i] = null;
                            if (!sourceLayers[i].CopyToExact(6u, scaledLayers[i] as PixelSurface, cellWidth, cellHeight)) {
                                throw new InvalidStateFault();
                            }
                        } else {
                            scaledLayers[i] = sourceLayers[i].DuplicateKeyed(6u, cellWidth, cellHeight);
                            if (scaledLayers[i] == null) {
                                throw new InvalidStateFault();
                            }
                        }
                    }
                }
                surface.ComposeStates(scaledLayers[0], scaledLayers[1], scaledLayers[2], scaledLayers[3], scaledLayers[4], scaledLayers[5], scaledLayers[6], scaledLayers[7], scaledLayers[8], true, keyColor);
                if (stateIndex >= 0 && stateIndex <= 8) {
                    HighlightState();
                }
                needsRedraw = true;
                if (suspendCount == 0 && pressed && IsRendered() && !detached) {
                    ((IPointerHandler)owner).HandlePointer(this, false);
                }
                return;
            }
            // The scaled slots are separate copies. If the source already matches the new cell
            // size, the copies move to spareLayers and the sources are shared; otherwise the
            // sources are copied into the existing scaled surfaces.
            if (cellWidth != scaledLayers[0].GetWidth() || cellHeight != scaledLayers[0].GetHeight()) {
                if (sourceLayers[0].GetWidth() == cellWidth && sourceLayers[0].GetHeight() == cellHeight) {
                    for (var i = 0; i < sourceLayers.Length; i++) {
                        spareLayers[i] = scaledLayers[i];
                        scaledLayers[i] = sourceLayers[i];
                    }
                } else {
                    for (var i = 0; i < sourceLayers.Length; i++) {
                        if (!sourceLayers[i].CopyToExact(6u, scaledLayers[i] as PixelSurface, cellWidth, cellHeight)) {
                            throw new InvalidStateFault();
                        }
                    }
                }
            }
            surface.ComposeStates(scaledLayers[0], scaledLayers[1], scaledLayers[2], scaledLayers[3], scaledLayers[4], scaledLayers[5], scaledLayers[6], scaledLayers[7], scaledLayers[8], true, keyColor);
            if (stateIndex >= 0 && stateIndex <= 8) {
                HighlightState();
            }
            needsRedraw = true;
            if (suspendCount == 0 && pressed && IsRendered() && !detached) {
                ((IPointerHandler)owner).HandlePointer(this, false);
            }
            return;
        }
        // Without layers, the surface only needs to be resized to the new size before the redraw
        // is flagged.
        surface.ResizeFilled(9u, GetTabIndex(), GetBorderWidth(), keyColor);
        needsRedraw = true;
        if (suspendCount == 0 && pressed && IsRendered() && !detached) {
            ((IPointerHandler)owner).HandlePointer(this, false);
        }
    }
    /// <summary>
    /// Returns size.Width, which RebuildSurface and SelectStateAt use as the surface width.
    /// </summary>
    public int GetTabIndex() {
        return size.Width;
    }
    /// <summary>
    /// Returns size.Height, used as the surface height in the same places.
    /// </summary>
    public int GetBorderWidth() {
        return size.Height;
    }
    public bool IsPressed() {
        return pressed;
    }
    /// <summary>
    /// Sets pressed and, if nothing is suspended, notifies the owner; a second call while pressed
    /// does nothing.
    /// </summary>
    public void Activate() {
        if (!pressed) {
            pressed = true;
            needsRedraw = true;
            if (suspendCount == 0 && pressed && IsRendered() && !detached) {
                ((IPointerHandler)owner).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Clears pressed and notifies the owner without checking pressed, because pressed has just
    /// become false; this lets the owner learn that the widget stopped being drawn.
    /// </summary>
    public void UpdateState() {
        if (pressed) {
            pressed = false;
            needsRedraw = true;
            if (suspendCount == 0 && IsRendered() && !detached) {
                ((IPointerHandler)owner).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Toggles pressed: Activate when it is clear, UpdateState when it is set.
    /// </summary>
    public void Release() {
        if (!pressed) {
            Activate();
            return;
        }
        UpdateState();
    }
    public void SetSelected(bool selected) {
        if (selected) {
            Activate();
            return;
        }
        UpdateState();
    }
    /// <summary>
    /// Forwards to the owner, which must implement IVisualElement or the cast throws; IsRendered
    /// below does the same.
    /// </summary>
    public bool IsFocusable() {
        return ((IVisualElement)owner).IsFocusable();
    }
    public bool IsRendered() {
        return ((IVisualElement)owner).IsRendered();
    }
    public bool IsVisible() {
        return visible;
    }
    /// <summary>
    /// Show and Hide change only the visible flag, which gates pointer picking in ContainsPoint and
    /// IsPointHit; painting depends on pressed instead.
    /// </summary>
    public void Show() {
        if (!visible) {
            visible = true;
            needsRedraw = true;
            if (suspendCount == 0 && pressed && IsRendered() && !detached) {
                ((IPointerHandler)owner).HandlePointer(this, false);
            }
        }
    }
    public void Hide() {
        if (visible) {
            visible = false;
            needsRedraw = true;
            if (suspendCount == 0 && pressed && IsRendered() && !detached) {
                ((IPointerHandler)owner).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Toggles visible: Show when it is hidden, Hide when it is shown.
    /// </summary>
    public void Focus() {
        if (!visible) {
            Show();
            return;
        }
        Hide();
    }
    public void SetEnabled(bool enabled) {
        if (enabled) {
            Show();
            return;
        }
        Hide();
    }
    /// <summary>
    /// True only for a point inside the bounds while pressed is set and the owner is rendered.
    /// </summary>
    internal bool HitTest(Point point) {
        if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point)) {
            if (IsPressed() && IsRendered()) {
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Maps a widget-local point to a cell and selects it. Coordinates outside the widget raise
    /// NullArgumentFault. Columns are tested from right to left and rows from bottom to top, and
    /// the point must also lie inside that cell's width and height. For example, with column1 = 40,
    /// column2 = 80 and a cell width of 32, x = 50 falls in the middle column, while x = 75 lies in
    /// the gap before column2, so the state is left unchanged.
    /// </summary>
    private void SelectStateAt(int x, int y) {
        if (x < 0 || x >= GetTabIndex()) {
            throw new NullArgumentFault();
        }
        if (y < 0 || y >= GetBorderWidth()) {
            throw new NullArgumentFault();
        }
        // Without layers the grid edges mean nothing, so no state is picked.
        if (scaledLayers[0] != null) {
            if (x >= column2) {
                if (y >= row2) {
                    if (x < column2 + scaledLayers[0].GetWidth() && y < row2 + scaledLayers[0].GetHeight()) {
                        SetState(8);
                    }
                    return;
                }
                if (y >= row1) {
                    if (x < column2 + scaledLayers[0].GetWidth() && y < row1 + scaledLayers[0].GetHeight()) {
                        SetState(5);
                    }
                    return;
                }
                if (y >= row0 && x < column2 + scaledLayers[0].GetWidth() && y < row0 + scaledLayers[0].GetHeight()) {
                    SetState(2);
                }
                return;
            }
            if (x >= column1) {
                if (y >= row2) {
                    if (x < column1 + scaledLayers[0].GetWidth() && y < row2 + scaledLayers[0].GetHeight()) {
                        SetState(7);
                    }
                    return;
                }
                if (y >= row1) {
                    if (x < column1 + scaledLayers[0].GetWidth() && y < row1 + scaledLayers[0].GetHeight()) {
                        SetState(4);
                    }
                    return;
                }
                if (y >= row0 && x < column1 + scaledLayers[0].GetWidth() && y < row0 + scaledLayers[0].GetHeight()) {
                    SetState(1);
                }
                return;
            }
            if (x >= column0) {
                if (y >= row2) {
                    if (x < column0 + scaledLayers[0].GetWidth() && y < row2 + scaledLayers[0].GetHeight()) {
                        SetState(6);
                    }
                    return;
                }
                if (y >= row1) {
                    if (x < column0 + scaledLayers[0].GetWidth() && y < row1 + scaledLayers[0].GetHeight()) {
                        SetState(3);
                    }
                    return;
                }
                if (y >= row0 && x < column0 + scaledLayers[0].GetWidth() && y < row0 + scaledLayers[0].GetHeight()) {
                    SetState(0);
                }
            }
        }
    }
    /// <summary>
    /// Pointer entry point that also drives hover tracking. It returns true whenever the point is
    /// inside the bounds while pressed and rendered, even when visibility, focusability or the busy
    /// counter prevent a state from being picked.
    /// </summary>
    public bool ContainsPoint(Point point) {
        int offsetX = 0;
        var offsetY = 0;
        var tracked = false;
        if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point)) {
            if (IsPressed() && IsRendered()) {
                if (IsVisible() && IsFocusable()) {
                    if (busyCount == 0 || ignoreBusy) {
                        if (trackHover && GetOwnerControl() != null && hoverTracker == null) {
                            hoverTracker = HoverTracker.Attach((IVisualElement)owner);
                        }
                        if (trackHover) {
                            HoverTracker.Track(owner, ref tracked);
                        }
                        // Converts to widget-local coordinates; for example, location (10, 20) and
                        // point (55, 30) give (45, 10).
                        offsetX = point.X - GetLocation().X;
                        offsetY = point.Y - GetLocation().Y;
                        SelectStateAt(offsetX, offsetY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Same test and state picking as ContainsPoint, without attaching or updating a HoverTracker.
    /// </summary>
    public bool IsPointHit(Point point) {
        var offsetX = 0;
        var offsetY = 0;
        if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point)) {
            if (IsPressed() && IsRendered()) {
                if (IsVisible() && IsFocusable()) {
                    if (busyCount == 0 || ignoreBusy) {
                        offsetX = point.X - GetLocation().X;
                        offsetY = point.Y - GetLocation().Y;
                        SelectStateAt(offsetX, offsetY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Draws only when not suspended, pressed and rendered, and only if the clip rectangle overlaps
    /// the widget bounds.
    /// </summary>
    public void Paint(Graphics graphics, Rectangle clip) {
        if (suspendCount == 0 && IsPressed() && IsRendered() && clip.IntersectsWith(new Rectangle(new Point(location.X, location.Y), size))) {
            Render(graphics, clip);
        }
    }
    /// <summary>
    /// Clears needsRedraw even when graphics is null, then copies the composite surface to the
    /// widget location.
    /// </summary>
    private void Render(Graphics graphics, Rectangle clip) {
        if (suspendCount == 0 && IsPressed() && IsRendered()) {
            needsRedraw = false;
            if ((object)graphics != null) {
                surface.DrawTo(graphics, GetLocation().X, GetLocation().Y);
            }
        }
    }
    /// <summary>
    /// Public path for new layers. It validates the input, skips the work when the content equals
    /// the current layers, and otherwise passes keyed clones to ReplaceLayers, so the caller keeps
    /// its own bitmaps.
    /// </summary>
    internal void SetLayers(IBitmap[] layers) {
        IBitmap[] copies = null;
        var invalid = false;
        var same = true;
        if (layers != null) {
            // The array must match the layer count exactly; a null slot or a size that differs
            // from layer 0 counts as invalid input instead.
            if (layers.Length != sourceLayers.Length) {
                throw new NullArgumentFault();
            }
            invalid = false;
            for (var i = 0; i < sourceLayers.Length; i++) {
                if (layers[i] == null) {
                    invalid = true;

                    break;
                }
                if (i > 0) {
                    if (layers[0].GetWidth() != layers[i].GetWidth() || layers[0].GetHeight() != layers[i].GetHeight()) {
                        invalid = true;

                        break;
                    }
                }
            }
        } else {
            invalid = true;
        }
        // Invalid input clears any existing layers and is otherwise ignored.
        if (invalid) {
            if (sourceLayers[0] != null) {
                ReplaceLayers(null);
            }
            return;
        }
        if (sourceLayers[0] != null) {
            same = true;
            for (var i = 0; i < sourceLayers.Length; i++) {
                if (!sourceLayers[i].ContentEquals(layers[i])) {
                    same = false;

                    break;
                }
            }
            if (same) {
                return;
            }
            // If any clone comes back null, the clones made so far are disposed and ReplaceLayers
            // receives null, which clears the current layers.
            copies = new IBitmap[sourceLayers.Length];
            for (var i = 0; i < sourceLayers.Length; i++) {
                copies[i] = layers[i].CloneWithKeyed(6u);
                if (copies[i] == null) {
                    for (var j = 0; j < i; j++) {
                        copies[j].Dispose();
                        copies[j] = null;
                    }
                    copies = null;

                    break;
                }
            }
            ReplaceLayers(copies);

            return;
        }
        copies = new IBitmap[sourceLayers.Length];
        for (var i = 0; i < sourceLayers.Length; i++) {
            copies[i] = layers[i].CloneWithKeyed(6u);
            if (copies[i] == null) {
                for (var j = 0; j < i; j++) {
                    copies[j].Dispose();
                    copies[j] = null;
                }
                copies = null;

                break;
            }
        }
        ReplaceLayers(copies);
    }
    /// <summary>
    /// Takes ownership of the elements of layers: each one is either stored in sourceLayers or
    /// disposed, and its slot is set to null. Null or invalid input clears the widget to a blank
    /// surface. Otherwise only the layers whose content changed are swapped, and the scaled copies
    /// are rebuilt before all nine cells are composed again.
    /// </summary>
    internal void ReplaceLayers(IBitmap[] layers) {
        var cellWidth = 0;
        var cellHeight = 0;
        var hadLayers = false;
        var empty = false;
        var allSame = true;
        var reuseGrid = false;
        if (layers != null) {
            if (layers.Length != sourceLayers.Length) {
                throw new NullArgumentFault();
            }
            empty = false;
            for (var i = 0; i < sourceLayers.Length; i++) {
                if (layers[i] == null) {
                    empty = true;

                    break;
                }
                if (i > 0) {
                    if (layers[0].GetWidth() != layers[i].GetWidth() || layers[0].GetHeight() != layers[i].GetHeight()) {
                        empty = true;

                        break;
                    }
                }
            }
            // Invalid input is disposed here, since this method owns it.
            if (empty) {
                for (var i = 0; i < sourceLayers.Length; i++) {
                    if (layers[i] != null) {
                        layers[i].Dispose();
                        layers[i] = null;
                    }
                }
            }
        } else {
            empty = true;
        }
        // Makes sure a surface exists before the grid is computed from its size.
        if (surface == null) {
            RebuildSurface();
        }
        if (sourceLayers[0] != null) {
            hadLayers = true;
            if (!empty) {
                allSame = true;
                // Disposes each incoming layer that equals the stored one, so only differing slots
                // are replaced; if every slot matches, nothing changes.
                for (var i = 0; i < sourceLayers.Length; i++) {
                    if (!sourceLayers[i].ContentEquals(layers[i])) {
                        allSame = false;
                    } else {
                        layers[i].Dispose();
                        layers[i] = null;
                        reuseGrid = true;
                    }
                }
                if (allSame) {
                    return;
                }
            }
            // Full replacement: every old slot is released. Scaled copies move to spareLayers for
            // reuse, while slots that shared the source are just cleared.
            if (!reuseGrid) {
                // When the new layers have the same dimensions as the old ones, the current cell
                // size and grid edges stay valid and ComputeGrid is skipped.
                if (!empty && sourceLayers[0].GetWidth() == layers[0].GetWidth() && sourceLayers[0].GetHeight() == layers[0].GetHeight()) {
                    reuseGrid = true;
                    cellWidth = scaledLayers[0].GetWidth();
                    cellHeight = scaledLayers[0].GetHeight();
                }
                for (var i = 0; i < sourceLayers.Length; i++) {
                    if ((object)scaledLayers[i] == (object)sourceLayers[i]) {
                        scaledLayers[i] = null;
                    } else {
                        spareLayers[i] = scaledLayers[i];
                        scaledLayers[i] = null;
                    }
                    sourceLayers[i].Dispose();
                    sourceLayers[i] = null;
                }
            } else {
                // Partial replacement keeps the grid and cell size and releases only the slots
                // that have a new layer.
                cellWidth = scaledLayers[0].GetWidth();
                cellHeight = scaledLayers[0].GetHeight();
                for (var i = 0; i < sourceLayers.Length; i++) {
                    if (layers[i] != null) {
                        if ((object)scaledLayers[i] == (object)sourceLayers[i]) {
                            scaledLayers[i] = null;
                        } else {
                            spareLayers[i] = scaledLayers[i];
                            scaledLayers[i] = null;
                        }
                        sourceLayers[i].Dispose();
                        sourceLayers[i] = null;
                    }
                }
            }
        } else {
            if (empty) {
                return;
            }
            hadLayers = false;
        }
        if (!empty) {
            // ComputeGrid runs only when the grid cannot be reused; it sets the cell size and all
            // six edges.
            if (!reuseGrid && !layers[0].ComputeGrid(surface.GetWidth(), surface.GetHeight(), ref cellWidth, ref cellHeight, ref column0, ref column1, ref column2, ref row0, ref row1, ref row2, false)) {
                throw new InvalidStateFault();
            }
            for (var i = 0; i < sourceLayers.Length; i++) {
                if (layers[i] != null) {
                    sourceLayers[i] = layers[i];
                    layers[i] = null;
                    // A layer already at cell size is shared directly; otherwise it is scaled into
                    // a spare surface or into a fresh duplicate, and a failure raises
                    // InvalidStateFault.
                    if (sourceLayers[i].GetWidth() == cellWidth && sourceLayers[i].GetHeight() == cellHeight) {
                        scaledLayers[i] = sourceLayers[i];
                    } else if (spareLayers[i] != null) {
                        scaledLayers[i] = spareLayers[i];
                        spareLayers[i] = null;
                        if (!sourceLayers[i].CopyToExact(6u, scaledLayers[i] as PixelSurface, cellWidth, cellHeight)) {
                            throw new InvalidStateFault();
                        }
                    } else {
                        scaledLayers[i] = sourceLayers[i].DuplicateKeyed(6u, cellWidth, cellHeight);
                        if (scaledLayers[i] == null) {
                            throw new InvalidStateFault();
                        }
                    }
                }
            }
            // ComposeStates gets true only when old layers existed and the grid was recomputed;
            // first installs and reused grids pass false.
            if (hadLayers && !reuseGrid) {
                surface.ComposeStates(scaledLayers[0], scaledLayers[1], scaledLayers[2], scaledLayers[3], scaledLayers[4], scaledLayers[5], scaledLayers[6], scaledLayers[7], scaledLayers[8], true, keyColor);
            } else {
                surface.ComposeStates(scaledLayers[0], scaledLayers[1], scaledLayers[2], scaledLayers[3], scaledLayers[4], scaledLayers[5], scaledLayers[6], scaledLayers[7], scaledLayers[8], false, keyColor);
            }
            if (stateIndex >= 0 && stateIndex <= 8) {
                HighlightState();
            }
            needsRedraw = true;
            if (suspendCount == 0 && pressed && IsRendered() && !detached) {
                ((IPointerHandler)owner).HandlePointer(this, false);
            }
            return;
        }
        // No layers remain, so the surface is reset to the widget size filled with keyColor.
        surface.ResetFilled(GetTabIndex(), GetBorderWidth(), true, keyColor);
        needsRedraw = true;
        if (suspendCount == 0 && pressed && IsRendered() && !detached) {
            ((IPointerHandler)owner).HandlePointer(this, false);
        }
    }
    /// <summary>
    /// Slot 0 alone decides whether layers are present; ReplaceLayers fills or clears all slots
    /// together.
    /// </summary>
    internal bool HasLayers() {
        if (sourceLayers[0] != null) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Suspends owner notifications; every call must be paired with Deselect.
    /// </summary>
    public void Select() {
        suspendCount++;
    }
    /// <summary>
    /// Closes one Select. Going below zero raises InvalidStateFault. At zero, a pending redraw
    /// either rebuilds the surface when its size no longer matches, which itself notifies the
    /// owner, or notifies the owner directly.
    /// </summary>
    public void Deselect() {
        suspendCount--;
        if (suspendCount < 0) {
            throw new InvalidStateFault();
        }
        if (suspendCount == 0 && needsRedraw && !detached) {
            if (surface == null || !(surface.GetWidth() == GetTabIndex() && surface.GetHeight() == GetBorderWidth())) {
                RebuildSurface();
                return;
            }
            if (pressed && IsRendered()) {
                ((IPointerHandler)owner).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Always raises InvalidStateFault; the widget cannot accept a parent element.
    /// </summary>
    public void SetParent(IVisualElement parent) {
        throw new InvalidStateFault();
    }
    public void SetBackColor(Color color) {
    }
    public int GetSuspendCount() {
        return suspendCount;
    }
    public bool IsDragging() {
        if (GetLocation().X == 0) {
            if (GetLocation().Y == 0) {
                return true;
            }
        }
        return false;
    }
    public bool IsEnabled() {
        if (GetLocation().X == 0) {
            if (GetLocation().Y == 0) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Only the outermost call saves the current cursor and swaps in the busy cursor; nested calls
    /// just count.
    /// </summary>
    public void BringToFront() {
        busyCount++;
        if (busyCount == 1) {
            savedCursor = cursor;
            cursor = CursorCatalog.Busy;
        }
    }
    /// <summary>
    /// Undoes one BringToFront. Going below zero raises InvalidStateFault, and the saved cursor
    /// comes back only at zero.
    /// </summary>
    public void SendToBack() {
        busyCount--;
        if (busyCount < 0) {
            throw new InvalidStateFault();
        }
        if (busyCount == 0) {
            cursor = savedCursor;
        }
    }
    /// <summary>
    /// Hides the busy cursor from callers by returning the cursor that will be restored.
    /// </summary>
    public Cursor GetCursor() {
        if (cursor == CursorCatalog.Busy) {
            return savedCursor;
        }
        return cursor;
    }
    /// <summary>
    /// Rejects null and the busy cursor itself. While busy, the new cursor is stored as the one to
    /// restore, so SendToBack applies it later.
    /// </summary>
    public void SetCursor(Cursor newCursor) {
        if (newCursor == null) {
            throw new NullArgumentFault();
        }
        if (newCursor == CursorCatalog.Busy) {
            throw new NullArgumentFault();
        }
        if (cursor == CursorCatalog.Busy) {
            savedCursor = newCursor;
            return;
        }
        cursor = newCursor;
    }
    /// <summary>
    /// Reports the busy nesting depth, not a drawing order.
    /// </summary>
    public int GetDepth() {
        return busyCount;
    }
}
