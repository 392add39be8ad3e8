/*
 * Shows three equally sized pixel tiles composed onto one pooled canvas and lets the pointer
 * select one of them. Tiles arrive through SetTiles or ReplaceTiles, which compute a layout, make
 * scaled versions when the canvas needs a different tile size, compose them into the canvas and
 * draw the selection mark. Rebuild repeats that work when the widget is resized. Show and Arrange
 * bracket batches of changes with a suspend counter, so the owner is told of changes, and the
 * canvas is rebuilt, only when the counter returns to zero. IsHit and IsOver turn a point into
 * widget coordinates and hit-test the tile rectangles, Draw paints the canvas at the widget's
 * location, and the constructor passes each new widget to a static registry guarded by a lock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class TiledWidget : ControlBase, IPointerTarget, IControlElement {
    public const uint DefaultId = 0u;
    /// <summary>
    /// Called by ActivatePanel after the selection changes, but only when an owning
    /// CollapsiblePanel was found.
    /// </summary>
    public delegate void SelectionHandler(TiledWidget widget);
    /// <summary>
    /// Looked up lazily from the owner when panelAware is set, then cached so later lookups are
    /// skipped.
    /// </summary>
    private CollapsiblePanel ownerPanel;
    /// <summary>
    /// When true, IsHit and IsOver still select tiles while busyCount is nonzero.
    /// </summary>
    private bool ignoreBusy;
    /// <summary>
    /// Set by every visible change and cleared by Paint; Arrange only rebuilds or notifies the
    /// owner when it is set.
    /// </summary>
    private bool dirty;
    /// <summary>
    /// Nesting depth of Update/Repaint pairs; while nonzero the wait cursor is shown and pointer
    /// selection is skipped unless ignoreBusy is set.
    /// </summary>
    private int busyCount;
    private SelectionHandler selectionHandler;
    /// <summary>
    /// Composed image that Paint draws; created lazily at the widget's size by Rebuild and
    /// recomposed whenever tiles, size or selection change.
    /// </summary>
    private PooledBitmap canvas;
    private uint fillColor;
    private System.Windows.Forms.Control owner;
    /// <summary>
    /// Show increments and Arrange decrements this; owner notifications from setters and rebuilds
    /// in Arrange happen only while it is zero.
    /// </summary>
    private int suspendCount;
    /// <summary>
    /// Top-left corners of the three tiles inside the canvas, written by TryDispatchNineRefs.
    /// Together with the size of scaledTiles[0] they give the tile rectangles used by SelectAt and
    /// DrawSelection.
    /// </summary>
    private int tile0X;
    private int tile0Y;
    private int tile1X;
    private int tile1Y;
    private int tile2X;
    private int tile2Y;
    /// <summary>
    /// Chooses the hit-test order in SelectAt: 0 tests by x as a row, 1 tests by y as a column, and
    /// 2 puts tile 2 below a row holding tiles 0 and 1.
    /// </summary>
    private int layoutMode;
    /// <summary>
    /// Index 0 to 2 of the selected tile, or -1 once deselected; starts at 0.
    /// </summary>
    private int selectedIndex;
    /// <summary>
    /// Lets SetSelectedIndex accept an out-of-range index as a request to clear the selection
    /// instead of throwing.
    /// </summary>
    private bool allowDeselect;
    private static CriticalLock registryLock;
    /// <summary>
    /// Slots are filled first-free and the array grows in steps of 1024 when full; empty slots are
    /// null.
    /// </summary>
    private static TiledWidget[] registry;
    static TiledWidget () {
        registryLock = new CriticalLock();
        registry = new TiledWidget[1024];
        for (int index = 0; index < registry.Length; index++) {
            registry[index] = null;
        }
    }
    /// <summary>
    /// The Create overloads differ only in which trailing arguments default to true: visible,
    /// enabled and panelAware.
    /// </summary>
    internal static TiledWidget Create(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size) {
        return CreateFull(parent, color, location, size, null, true, true, true);
    }
    internal static TiledWidget CreateWithChanged(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, SelectionHandler handler) {
        return CreateFull(parent, color, location, size, handler, true, true, true);
    }
    internal static TiledWidget CreateWithChangedFlag(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, SelectionHandler handler, bool visible) {
        return CreateFull(parent, color, location, size, handler, visible, true, true);
    }
    internal static TiledWidget CreateWithEnabled(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, SelectionHandler handler, bool visible, bool enabled) {
        return CreateFull(parent, color, location, size, handler, visible, enabled, true);
    }
    /// <summary>
    /// The constructor casts parent to Control, so the parent must also be a Control. After
    /// construction parent.SetParent links the widget into it; a null parent throws before anything
    /// is built.
    /// </summary>
    internal static TiledWidget CreateFull(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, SelectionHandler handler, bool visible, bool enabled, bool panelAware) {
        TiledWidget widget = null;

        if (parent == null) {
            throw new InvalidArgumentException();
        }
        widget = new TiledWidget(parent, color, location, size, handler, visible, enabled, panelAware);
        parent.SetParent(widget);
        return widget;
    }
    private bool panelAware = true;
    private Cursor savedCursor = Cursors.Default;
    private Cursor cursor = Cursors.Default;
    /// <summary>
    /// True until the constructor ends, so that the setters it calls neither notify the owner nor
    /// let Arrange rebuild the canvas.
    /// </summary>
    private bool constructing = true;
    private bool enabled = true;
    private Size size = default(Size);
    private bool visible = true;
    /// <summary>
    /// Source tiles as stored; either all three are set or all are null, and all share one size.
    /// </summary>
    private PixelBuffer[] tiles = new PixelBuffer[3];
    /// <summary>
    /// The buffers actually composed. A slot is the same object as the tile in tiles when no
    /// scaling is needed, otherwise a separate scaled buffer.
    /// </summary>
    private PixelBuffer[] scaledTiles = new PixelBuffer[3];
    /// <summary>
    /// Scaled buffers parked for reuse when the scale returns to the native size or tiles are
    /// replaced; later scaling stamps into them instead of allocating.
    /// </summary>
    private PixelBuffer[] spareTiles = new PixelBuffer[3];
    private Point location = default(Point);

    /// <summary>
    /// Show raises suspendCount so none of the setters below reach the owner; the matching Arrange
    /// lowers it again.
    /// </summary>
    private TiledWidget(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, SelectionHandler handler, bool visible, bool enabled, bool panelAware) {
        Show();
        selectionHandler = handler;
        owner = (Control) parent;
        fillColor = color;
        this.panelAware = panelAware;
        // Starts from the smallest size SetLeft and SetTop accept, so SetSize then changes only
        // the dimensions that differ.
        this.size = new Size(1, 1);
        SetLocation(location);
        SetSize(size);
        SetVisible(visible);
        SetEnabled(enabled);
        // Because constructing is still true, Arrange neither rebuilds nor notifies here, so the
        // canvas stays null until the first Paint or tile assignment creates it.
        Arrange();
        Register(this);
        constructing = false;
    }

    /// <summary>
    /// Adds the widget to the static registry under registryLock, throwing on null before the lock
    /// is taken.
    /// </summary>
    private static void Register(TiledWidget widget) {
        int token = 0;
        TiledWidget[] previous = null;

        if (widget == null) {
            throw new InvalidArgumentException();
        }

        try {
            // TryEnter is retried until it hands out a nonzero token, which Exit then needs.
            do {
                registryLock.TryEnter(ref token);
            } while (token == 0);
            // A widget already present raises InvalidStateException, which the catch below absorbs
            // after releasing the lock.
            for (int index = 0; index < registry.Length; index++) {
                if ((object) registry[index] == (object) widget) {
                    throw new InvalidStateException();
                }
            }
            for (int index = 0; index < registry.Length; index++) {
                if (registry[index] == null) {
                    registry[index] = widget;
                    registryLock.Exit(token);
                    return;
                }
            }
            // No free slot: the registry grows by 1024, entries move to the same positions, and
            // the widget takes the first new slot. With 1024 full slots it lands at index 1024 of
            // a 2048-slot array.
            previous = registry;
            registry = new TiledWidget[previous.Length + 1024];
            for (int index = 0; index < previous.Length; index++) {
                registry[index] = previous[index];
                previous[index] = null;
            }
            registry[previous.Length] = widget;
            for (int index = previous.Length + 1; index < registry.Length; index++) {
                registry[index] = null;
            }
            previous = null;
            registryLock.Exit(token);
        }
        catch (System.Exception) {
            // Any exception is swallowed once the lock is released, so Register returns normally
            // even when the widget was not added.
            if (token != 0) {
                registryLock.Exit(token);
            }
        }
    }
    public System.Drawing.Point Location() {
        return location;
    }

    /// <summary>
    /// Indexes above 2 throw; a missing tile gives null, otherwise the Desaturate(3u) result of the
    /// stored tile.
    /// </summary>
    internal PixelBuffer GetTile(uint index) {
        if (index >= tiles.Length) {
            throw new InvalidArgumentException();
        }
        if (tiles[(int) index] == null) {
            return null;
        }
        return tiles[(int) index].Desaturate(3u);
    }

    public System.Drawing.Size ElementSize() {
        return size;
    }

    internal int GetSelectedIndex() {
        return selectedIndex;
    }

    /// <summary>
    /// Called after every selection change. It finds the owning panel if needed, and only when one
    /// exists counts the entry, invokes the selection handler and activates the owner's section.
    /// </summary>
    private void ActivatePanel() {
        if (panelAware && GetOwner() != null && ownerPanel == null) {
            ownerPanel = CollapsiblePanel.FindOwningPanel((IControlElement) owner);
        }
        if (ownerPanel != null) {
            ownerPanel.CountPopupEntry();
            if (selectionHandler != null) {
                selectionHandler(this);
            }
            TitledStackPanel.ActivateSection((IControlElement) owner);
        }
    }

    /// <summary>
    /// Issues the canvas drawing call for the selected tile's corner, using scaledTiles[0]'s size
    /// for every tile because all tiles share one size. A false result or an index outside 0 to 2
    /// throws.
    /// </summary>
    private void DrawSelection() {
        bool ignored = false;

        switch (selectedIndex) {
        case 0:
            if (!canvas.TryInvokeFiveIntsRefBool(tile0X, tile0Y, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref ignored)) {
                throw new InvalidStateException();
            }
            break;
        case 1:
            if (!canvas.TryInvokeFiveIntsRefBool(tile1X, tile1Y, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref ignored)) {
                throw new InvalidStateException();
            }
            break;
        case 2:
            if (!canvas.TryInvokeFiveIntsRefBool(tile2X, tile2Y, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref ignored)) {
                throw new InvalidStateException();
            }
            break;
        default:
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Switches the selection to a tile from 0 to 2. An equal index does nothing. The drawing call
    /// runs on the old tile before the index changes and on the new one after, and the owner is
    /// told only when scaled tiles exist. ActivatePanel runs whether or not tiles exist.
    /// </summary>
    internal void SetSelectedIndex(int index) {
        if (index >= 0 && index <= 2) {
            if (index != selectedIndex) {
                if (scaledTiles[0] != null && selectedIndex >= 0 && selectedIndex <= 2) {
                    DrawSelection();
                }
                selectedIndex = index;
                if (scaledTiles[0] != null) {
                    DrawSelection();
                    dirty = true;
                    if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                        (owner as IClickable).SetHitTarget(this, false);
                    }
                }
                ActivatePanel();
            }
            return;
        }
        // Any other index, -1 included, clears the selection only when allowDeselect is set; the
        // old tile's drawing call still runs, and ActivatePanel is called even if nothing was
        // selected.
        if (allowDeselect) {
            if (scaledTiles[0] != null && selectedIndex >= 0 && selectedIndex <= 2) {
                DrawSelection();
                dirty = true;
                if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                    (owner as IClickable).SetHitTarget(this, false);
                }
            }
            selectedIndex = -1;
            ActivatePanel();
            return;
        }
        throw new InvalidArgumentException();
    }

    /// <summary>
    /// The location always marks the widget dirty, even when unchanged, and tells the owner with
    /// true, as the size setters do.
    /// </summary>
    public void SetLocation(System.Drawing.Point newLocation) {
        location = newLocation;
        dirty = true;
        if (suspendCount == 0 && enabled && IsActive() && !constructing) {
            (owner as IClickable).SetHitTarget(this, true);
        }
    }

    /// <summary>
    /// Brackets both dimension changes in one Show/Arrange pair, so a change to width and height
    /// gives a single rebuild when the outer Arrange brings suspendCount to zero.
    /// </summary>
    public void SetSize(System.Drawing.Size newSize) {
        if (newSize.Width != Width() || newSize.Height != Height()) {
            Show();
            SetLeft(newSize.Width);
            SetTop(newSize.Height);
            Arrange();
        }
    }

    /// <summary>
    /// Despite its name this sets the width. Values below 1 throw, and an equal width does nothing;
    /// the inner Show/Arrange rebuilds at once unless an outer Show is pending.
    /// </summary>
    public void SetLeft(int width) {
        if (width < 1) {
            throw new InvalidArgumentException();
        }

        if (width != size.Width) {
            Show();
            size = new Size(width, size.Height);
            dirty = true;
            Arrange();
            if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                (owner as IClickable).SetHitTarget(this, true);
            }
        }
    }

    /// <summary>
    /// Sets the height with the same rules as SetLeft: values below 1 throw and an equal value does
    /// nothing.
    /// </summary>
    public void SetTop(int height) {
        if (height < 1) {
            throw new InvalidArgumentException();
        }

        if (height != size.Height) {
            Show();
            size = new Size(size.Width, height);
            dirty = true;
            Arrange();
            if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                (owner as IClickable).SetHitTarget(this, true);
            }
        }
    }

    public System.Windows.Forms.Control GetOwner() {
        return owner;
    }

    /// <summary>
    /// Makes the canvas match the widget's size. A missing canvas is created blank and the method
    /// returns without composing tiles. An unchanged size does nothing.
    /// </summary>
    private void Rebuild() {
        int scaledWidth = 0;
        int scaledHeight = 0;

        if (canvas == null) {
            canvas = PooledBitmap.CreateWithFormat(9u, Width(), Height(), fillColor);
            return;
        }

        if (canvas.GetOriginX() != Width() || canvas.GetOriginY() != Height()) {
            // With tiles present, the canvas is resized and TryDispatchNineRefs recomputes the
            // scaled tile size, the three tile corners and layoutMode for the new canvas size.
            if (tiles[0] != null) {
                canvas.ResizeAndFill(9u, Width(), Height(), fillColor);
                if (!tiles[0].TryDispatchNineRefs(canvas.GetOriginX(), canvas.GetOriginY(), ref scaledWidth, ref scaledHeight,
                                                   ref tile0X, ref tile0Y, ref tile1X, ref tile1Y, ref tile2X, ref tile2Y,
                                                   ref layoutMode, false)) {
                    throw new InvalidStateException();
                }
                // The tiles were used at native size; they are rescaled only when the new scaled
                // size differs, reusing parked spare buffers through StampMasked or allocating
                // with Contrast.
                if ((object) scaledTiles[0] == (object) tiles[0]) {
                    if (tiles[0].GetOriginX() != scaledWidth || tiles[0].GetOriginY() != scaledHeight) {
                        for (int index = 0; index < tiles.Length; index++) {
                            if (spareTiles[index] != null) {
                                scaledTiles[index] = spareTiles[index];
                                spareTiles[index] = null;
                                if (!tiles[index].StampMasked(3u, scaledTiles[index] as PooledBitmap, scaledWidth, scaledHeight)) {
                                    throw new InvalidStateException();
                                }
                            }
                            else {
                                scaledTiles[index] = tiles[index].Contrast(3u, scaledWidth, scaledHeight);
                                if (scaledTiles[index] == null) {
                                    throw new InvalidStateException();
                                }
                            }
                        }
                    }
                    canvas.ComposeFrom(scaledTiles[0], scaledTiles[1], scaledTiles[2], true, fillColor);
                    if (selectedIndex >= 0 && selectedIndex <= 2) {
                        DrawSelection();
                    }

                    dirty = true;
                    if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                        (owner as IClickable).SetHitTarget(this, false);
                    }

                    return;
                }
                // The tiles were already scaled. If the new scaled size equals their native size
                // the scaled buffers are parked in spareTiles and the originals used directly;
                // otherwise the existing scaled buffers are restamped at the new size.
                if (scaledWidth != scaledTiles[0].GetOriginX() || scaledHeight != scaledTiles[0].GetOriginY()) {
                    if (tiles[0].GetOriginX() == scaledWidth && tiles[0].GetOriginY() == scaledHeight) {
                        for (int index = 0; index < tiles.Length; index++) {
                            spareTiles[index] = scaledTiles[index];
                            scaledTiles[index] = tiles[index];
                        }
                    }
                    else {
                        for (int index = 0; index < tiles.Length; index++) {
                            if (!tiles[index].StampMasked(3u, scaledTiles[index] as PooledBitmap, scaledWidth, scaledHeight)) {
                                throw new InvalidStateException();
                            }
                        }
                    }
                }
                canvas.ComposeFrom(scaledTiles[0], scaledTiles[1], scaledTiles[2], true, fillColor);
                if (selectedIndex >= 0 && selectedIndex <= 2) {
                    DrawSelection();
                }

                dirty = true;
                if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                    (owner as IClickable).SetHitTarget(this, false);
                }

                return;
            }
            // With no tiles the canvas is only resized and refilled with fillColor.
            canvas.ResizeAndFill(9u, Width(), Height(), fillColor);
            dirty = true;
            if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                (owner as IClickable).SetHitTarget(this, false);
            }
        }
    }

    public int Width() {
        return size.Width;
    }

    public int Height() {
        return size.Height;
    }

    /// <summary>
    /// Reports the enabled flag. Deactivate sets it and Reset clears it.
    /// </summary>
    public bool IsPressed() {
        return enabled;
    }

    /// <summary>
    /// Despite its name this enables the widget; it tells the owner only when the flag actually
    /// changes.
    /// </summary>
    public void Deactivate() {
        if (!enabled) {
            enabled = true;
            dirty = true;
            if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                (owner as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Clears the enabled flag. Its notification test leaves out enabled, which was just cleared,
    /// so the owner still learns that the widget was disabled.
    /// </summary>
    public void Reset() {
        if (enabled) {
            enabled = false;
            dirty = true;
            if (suspendCount == 0 && IsActive() && !constructing) {
                (owner as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Toggles the enabled flag through Deactivate or Reset.
    /// </summary>
    public void Activate() {
        if (!enabled) {
            Deactivate();
            return;
        }

        Reset();
    }

    public void SetEnabled(bool value) {
        if (value) {
            Deactivate();
            return;
        }

        Reset();
    }

    /// <summary>
    /// Reads the owner's state, not the widget's own flag; IsPressed gives the widget's flag.
    /// </summary>
    public bool IsEnabled() {
        return (owner as IControlElement).IsEnabled();
    }

    public bool IsActive() {
        return (owner as IControlElement).IsActive();
    }

    /// <summary>
    /// Despite its name this reports the visible flag, which BeginDrag sets and EndDrag clears.
    /// </summary>
    public bool IsDragging() {
        return visible;
    }

    public void BeginDrag() {
        if (!visible) {
            visible = true;
            dirty = true;
            if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                (owner as IClickable).SetHitTarget(this, false);
            }
        }
    }

    public void EndDrag() {
        if (visible) {
            visible = false;
            dirty = true;
            if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                (owner as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Toggles visibility through BeginDrag or EndDrag.
    /// </summary>
    public void Collapse() {
        if (!visible) {
            BeginDrag();
            return;
        }

        EndDrag();
    }

    public void SetVisible(bool value) {
        if (value) {
            BeginDrag();
            return;
        }

        EndDrag();
    }

    /// <summary>
    /// The point is in the owner's coordinates. It counts only when the widget's own flag is
    /// enabled and the owner is active; visibility is not checked.
    /// </summary>
    internal bool ContainsPoint(Point point) {
        if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point)) {
            if (IsPressed() && IsActive()) {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Takes coordinates relative to the widget and throws when they fall outside it. In layout 0
    /// with 32x32 tiles, tile corners x 4, 40 and 76 and y 4, a point (50,10) passes x&gt;=40,
    /// x&lt;72 and 4&lt;=y&lt;36, so tile 1 is selected. A point (38,10) is left of tile 1 but past
    /// tile 0's right edge 36, so nothing changes.
    /// </summary>
    private void SelectAt(int x, int y) {
        if (x < 0 || x >= Width()) {
            throw new InvalidArgumentException();
        }

        if (y < 0 || y >= Height()) {
            throw new InvalidArgumentException();
        }

        if (scaledTiles[0] != null) {
            // The tiles run left to right with tile0X <= tile1X <= tile2X, so the rightmost tile
            // whose left edge x has passed is the only candidate; a point in a gap selects
            // nothing.
            if (layoutMode == 0) {
                if (x >= tile2X) {
                    if (x < tile2X + scaledTiles[0].GetOriginX() && y >= tile2Y && y < tile2Y + scaledTiles[0].GetOriginY()) {
                        SetSelectedIndex(2);
                    }
                    return;
                }
                if (x >= tile1X) {
                    if (x < tile1X + scaledTiles[0].GetOriginX() && y >= tile1Y && y < tile1Y + scaledTiles[0].GetOriginY()) {
                        SetSelectedIndex(1);
                    }
                    return;
                }
                if (x >= tile0X && x < tile0X + scaledTiles[0].GetOriginX() && y >= tile0Y && y < tile0Y + scaledTiles[0].GetOriginY()) {
                    SetSelectedIndex(0);
                }
                return;
            }
            // The same scheme by y for a column, tile 2 lowest.
            if (layoutMode == 1) {
                if (y >= tile2Y) {
                    if (y < tile2Y + scaledTiles[0].GetOriginY() && x >= tile2X && x < tile2X + scaledTiles[0].GetOriginX()) {
                        SetSelectedIndex(2);
                    }
                    return;
                }
                if (y >= tile1Y) {
                    if (y < tile1Y + scaledTiles[0].GetOriginY() && x >= tile1X && x < tile1X + scaledTiles[0].GetOriginX()) {
                        SetSelectedIndex(1);
                    }
                    return;
                }
                if (y >= tile0Y && y < tile0Y + scaledTiles[0].GetOriginY() && x >= tile0X && x < tile0X + scaledTiles[0].GetOriginX()) {
                    SetSelectedIndex(0);
                }
                return;
            }
            // Tile 2 sits below, and tiles 0 and 1 share the row that starts at tile0Y; points
            // above that row select nothing.
            if (layoutMode == 2) {
                if (y >= tile2Y) {
                    if (y < tile2Y + scaledTiles[0].GetOriginY() && x >= tile2X && x < tile2X + scaledTiles[0].GetOriginX()) {
                        SetSelectedIndex(2);
                    }
                    return;
                }
                if (y >= tile0Y) {
                    if (x >= tile1X) {
                        if (x < tile1X + scaledTiles[0].GetOriginX() && y >= tile1Y && y < tile1Y + scaledTiles[0].GetOriginY()) {
                            SetSelectedIndex(1);
                        }
                        return;
                    }
                    if (x >= tile0X && x < tile0X + scaledTiles[0].GetOriginX() && y >= tile0Y && y < tile0Y + scaledTiles[0].GetOriginY()) {
                        SetSelectedIndex(0);
                    }
                }
                return;
            }
            // Any other layoutMode is treated as a broken state.
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// The point is in owner coordinates. It returns true whenever the point is inside the widget
    /// and both the widget's enabled flag and the owner's active state hold, even when visibility,
    /// the owner's enabled state or busyCount blocked the selection. Before selecting, the click is
    /// routed through the owning panel when panelAware is set.
    /// </summary>
    public bool IsHit(Point point) {
        int x = 0;
        int y = 0;
        bool handled = false;

        if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point)) {
            if (IsPressed() && IsActive()) {
                if (IsDragging() && IsEnabled()) {
                    if (busyCount == 0 || ignoreBusy) {
                        if (panelAware && GetOwner() != null && ownerPanel == null) {
                            ownerPanel = CollapsiblePanel.FindOwningPanel((IControlElement) owner);
                        }
                        if (panelAware) {
                            CollapsiblePanel.RouteActivation(owner, ref handled);
                        }
                        x = point.X - Location().X;
                        y = point.Y - Location().Y;
                        SelectAt(x, y);
                    }
                }

                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Like IsHit without the panel lookup and activation routing; a point inside still selects the
    /// tile under it.
    /// </summary>
    public bool IsOver(Point point) {
        int x = 0;
        int y = 0;

        if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point)) {
            if (IsPressed() && IsActive()) {
                if (IsDragging() && IsEnabled()) {
                    if (busyCount == 0 || ignoreBusy) {
                        x = point.X - Location().X;
                        y = point.Y - Location().Y;
                        SelectAt(x, y);
                    }
                }

                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Skips painting while suspended, disabled, the owner is inactive, or the clip misses the
    /// widget's rectangle.
    /// </summary>
    public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        if (suspendCount == 0 && IsPressed() && IsActive() &&
            clip.IntersectsWith(new Rectangle(new Point(location.X, location.Y), size))) {
            Paint(graphics, clip);
        }
    }

    /// <summary>
    /// Painting clears dirty. A missing canvas is created by Rebuild at the widget's size before
    /// being drawn at the widget's location.
    /// </summary>
    private void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        if (suspendCount == 0 && IsPressed() && IsActive()) {
            dirty = false;
            if (graphics != null) {
                if (canvas == null) {
                    Rebuild();
                }
                canvas.PaintTo(graphics, Location().X, Location().Y);
            }
        }
    }

    /// <summary>
    /// The caller keeps its buffers: each is passed through Desaturate(3u) and those results go to
    /// ReplaceTiles. An array whose length is not 3 throws. A null array, a null entry or tiles of
    /// unequal size clear any current tiles.
    /// </summary>
    internal void SetTiles(PixelBuffer[] newTiles) {
        PixelBuffer[] copies = null;
        bool invalid = false;
        bool unchanged = true;

        if (newTiles != null) {
            if (newTiles.Length != tiles.Length) {
                throw new InvalidArgumentException();
            }

            invalid = false;
            for (int index = 0; index < tiles.Length; index++) {
                if (newTiles[index] == null) {
                    invalid = true;
                    break;
                }

                if (index > 0) {
                    if (newTiles[0].GetOriginX() != newTiles[index].GetOriginX() || newTiles[0].GetOriginY() != newTiles[index].GetOriginY()) {
                        invalid = true;
                        break;
                    }
                }
            }
        }
        else {
            invalid = true;
        }

        if (invalid) {
            if (tiles[0] != null) {
                ReplaceTiles(null);
            }

            return;
        }

        // If every current tile reports IsCompatibleWith its new counterpart, nothing changes.
        if (tiles[0] != null) {
            unchanged = true;
            for (int index = 0; index < tiles.Length; index++) {
                if (!tiles[index].IsCompatibleWith(newTiles[index])) {
                    unchanged = false;
                    break;
                }
            }

            if (unchanged) {
                return;
            }

            // If any Desaturate result is null, the buffers already made are disposed and null is
            // passed on, so the current tiles are cleared.
            copies = new PixelBuffer[tiles.Length];
            for (int index = 0; index < tiles.Length; index++) {
                copies[index] = newTiles[index].Desaturate(3u);
                if (copies[index] == null) {
                    for (int done = 0; done < index; done++) {
                        copies[done].Dispose();
                        copies[done] = null;
                    }

                    copies = null;
                    break;
                }
            }

            ReplaceTiles(copies);
            return;
        }

        copies = new PixelBuffer[tiles.Length];
        for (int index = 0; index < tiles.Length; index++) {
            copies[index] = newTiles[index].Desaturate(3u);
            if (copies[index] == null) {
                for (int done = 0; done < index; done++) {
                    copies[done].Dispose();
                    copies[done] = null;
                }

                copies = null;
                break;
            }
        }

        ReplaceTiles(copies);
    }

    /// <summary>
    /// Takes ownership of the buffers in newTiles: each slot is nulled after it is disposed or
    /// stored. A null array, a null entry or unequal sizes clear the tiles; an array whose length
    /// is not 3 throws.
    /// </summary>
    internal void ReplaceTiles(PixelBuffer[] newTiles) {
        int scaledWidth = 0;
        int scaledHeight = 0;
        bool hadTiles = false;
        bool invalid = false;
        bool unchanged = true;
        bool keepScale = false;

        if (newTiles != null) {
            if (newTiles.Length != tiles.Length) {
                throw new InvalidArgumentException();
            }

            invalid = false;
            for (int index = 0; index < tiles.Length; index++) {
                if (newTiles[index] == null) {
                    invalid = true;
                    break;
                }

                if (index > 0) {
                    if (newTiles[0].GetOriginX() != newTiles[index].GetOriginX() ||
                        newTiles[0].GetOriginY() != newTiles[index].GetOriginY()) {
                        invalid = true;
                        break;
                    }
                }
            }

            // Rejected input is disposed here so no passed buffer leaks.
            if (invalid) {
                for (int index = 0; index < tiles.Length; index++) {
                    if (newTiles[index] != null) {
                        newTiles[index].Dispose();
                        newTiles[index] = null;
                    }
                }
            }
        }
        else {
            invalid = true;
        }

        // The canvas must exist before layout, because TryDispatchNineRefs needs its size.
        if (canvas == null) {
            Rebuild();
        }

        if (tiles[0] != null) {
            hadTiles = true;
            if (!invalid) {
                unchanged = true;
                // Slots whose old tile is compatible keep the old tile, dispose the new one and
                // set keepScale. Only if all three are compatible does the method return with
                // nothing changed.
                for (int index = 0; index < tiles.Length; index++) {
                    if (!tiles[index].IsCompatibleWith(newTiles[index])) {
                        unchanged = false;
                    }
                    else {
                        newTiles[index].Dispose();
                        newTiles[index] = null;
                        keepScale = true;
                    }
                }

                if (unchanged) {
                    return;
                }
            }

            // With no compatible slot, a new set of the same native size keeps the current scaled
            // size and tile corners, so layout is not recomputed. Every old tile is disposed, and
            // a scaled copy distinct from its tile is parked in spareTiles for reuse.
            if (!keepScale) {
                if (!invalid && tiles[0].GetOriginX() == newTiles[0].GetOriginX() && tiles[0].GetOriginY() == newTiles[0].GetOriginY()) {
                    keepScale = true;
                    scaledWidth = scaledTiles[0].GetOriginX();
                    scaledHeight = scaledTiles[0].GetOriginY();
                }

                for (int index = 0; index < tiles.Length; index++) {
                    if ((object) scaledTiles[index] == (object) tiles[index]) {
                        scaledTiles[index] = null;
                    }
                    else {
                        spareTiles[index] = scaledTiles[index];
                        scaledTiles[index] = null;
                    }

                    tiles[index].Dispose();
                    tiles[index] = null;
                }
            }
            else {
                // Some slots stay, so the scale is kept and only the slots with a new tile drop
                // their old tile, parking distinct scaled copies.
                scaledWidth = scaledTiles[0].GetOriginX();
                scaledHeight = scaledTiles[0].GetOriginY();
                for (int index = 0; index < tiles.Length; index++) {
                    if (newTiles[index] != null) {
                        if ((object) scaledTiles[index] == (object) tiles[index]) {
                            scaledTiles[index] = null;
                        }
                        else {
                            spareTiles[index] = scaledTiles[index];
                            scaledTiles[index] = null;
                        }

                        tiles[index].Dispose();
                        tiles[index] = null;
                    }
                }
            }
        }
        else {
            // Nothing to clear and nothing valid to install.
            if (invalid) {
                return;
            }

            hadTiles = false;
        }

        if (!invalid) {
            // A new layout is computed only when the scale was not kept; with 3 new 64x64 tiles
            // and a scaled size of 32x32, each slot then reuses its spare buffer through
            // StampMasked or gets a new one from Contrast.
            if (!keepScale && !newTiles[0].TryDispatchNineRefs(canvas.GetOriginX(), canvas.GetOriginY(), ref scaledWidth,
                                                              ref scaledHeight, ref tile0X, ref tile0Y, ref tile1X, ref tile1Y,
                                                              ref tile2X, ref tile2Y, ref layoutMode, false)) {
                throw new InvalidStateException();
            }

            for (int index = 0; index < tiles.Length; index++) {
                if (newTiles[index] != null) {
                    tiles[index] = newTiles[index];
                    newTiles[index] = null;
                    if (tiles[index].GetOriginX() == scaledWidth && tiles[index].GetOriginY() == scaledHeight) {
                        scaledTiles[index] = tiles[index];
                    }
                    else if (spareTiles[index] != null) {
                        scaledTiles[index] = spareTiles[index];
                        spareTiles[index] = null;
                        if (!tiles[index].StampMasked(3u, scaledTiles[index] as PooledBitmap, scaledWidth, scaledHeight)) {
                            throw new InvalidStateException();
                        }
                    }
                    else {
                        scaledTiles[index] = tiles[index].Contrast(3u, scaledWidth, scaledHeight);
                        if (scaledTiles[index] == null) {
                            throw new InvalidStateException();
                        }
                    }
                }
            }

            // The flag passed to ComposeFrom is true only when old tiles were replaced under a
            // freshly computed layout.
            if (hadTiles && !keepScale) {
                canvas.ComposeFrom(scaledTiles[0], scaledTiles[1], scaledTiles[2], true, fillColor);
            }
            else {
                canvas.ComposeFrom(scaledTiles[0], scaledTiles[1], scaledTiles[2], false, fillColor);
            }

            if (selectedIndex >= 0 && selectedIndex <= 2) {
                DrawSelection();
            }

            dirty = true;
            if (suspendCount == 0 && enabled && IsActive() && !constructing) {
                (owner as IClickable).SetHitTarget(this, false);
            }

            return;
        }

        // Clearing blanks the canvas at the widget's size with fillColor.
        canvas.TryInvokeWithIntsAndFlags(Width(), Height(), true, fillColor);
        dirty = true;
        if (suspendCount == 0 && enabled && IsActive() && !constructing) {
            (owner as IClickable).SetHitTarget(this, false);
        }
    }

    /// <summary>
    /// tiles[0] stands for all three, since tiles are always set or cleared together.
    /// </summary>
    internal bool HasTiles() {
        if (tiles[0] != null) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Must be paired with Arrange; nested pairs are allowed.
    /// </summary>
    public void Show() {
        suspendCount++;
    }

    /// <summary>
    /// Throws when called more often than Show. At zero, a dirty widget rebuilds if the canvas is
    /// missing or the wrong size; otherwise the owner is only notified.
    /// </summary>
    public void Arrange() {
        suspendCount--;
        if (suspendCount < 0) {
            throw new InvalidStateException();
        }
        if (suspendCount == 0 && dirty && !constructing) {
            if (canvas == null || canvas.GetOriginX() != Width() || canvas.GetOriginY() != Height()) {
                Rebuild();
                return;
            }

            if (enabled && IsActive()) {
                (owner as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Calling it always throws, so nothing can be set as this widget's child.
    /// </summary>
    public void SetParent(IControlElement parent) {
        throw new InvalidStateException();
    }

    public void SetBackColor(System.Drawing.Color color) {
    }

    /// <summary>
    /// Reports the current suspend depth from Show and Arrange.
    /// </summary>
    public int GetKind() {
        return suspendCount;
    }

    /// <summary>
    /// True exactly when the location is (0,0); IsReadOnly makes the same test.
    /// </summary>
    public bool IsLocked() {
        System.Drawing.Point point = Location();
        if (point.X == 0) {
            if (Location().Y == 0) {
                return true;
            }
        }
        return false;
    }

    public bool IsReadOnly() {
        System.Drawing.Point point = Location();
        if (point.X == 0) {
            if (Location().Y == 0) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only the outermost call saves the current cursor and swaps in the wait cursor; Repaint
    /// undoes it.
    /// </summary>
    public void Update() {
        busyCount++;
        if (busyCount == 1) {
            savedCursor = cursor;
            cursor = AppEnvironment.WaitCursor;
        }
    }

    /// <summary>
    /// Throws when called more often than Update; the cursor saved by the first Update returns when
    /// the count reaches zero.
    /// </summary>
    public void Repaint() {
        busyCount--;
        if (busyCount < 0) {
            throw new InvalidStateException();
        }
        if (busyCount == 0) {
            cursor = savedCursor;
        }
    }

    /// <summary>
    /// Hides the wait cursor: while busy it returns the cursor that will come back afterwards.
    /// </summary>
    public System.Windows.Forms.Cursor GetCursor() {
        if (cursor == AppEnvironment.WaitCursor) {
            return savedCursor;
        }

        return cursor;
    }

    /// <summary>
    /// Null and the wait cursor are rejected. While busy the new cursor is only saved, so it takes
    /// effect when the last Repaint restores it.
    /// </summary>
    public void SetCursor(System.Windows.Forms.Cursor newCursor) {
        if (newCursor == null) {
            throw new InvalidArgumentException();
        }

        if (newCursor == AppEnvironment.WaitCursor) {
            throw new InvalidArgumentException();
        }

        if (cursor == AppEnvironment.WaitCursor) {
            savedCursor = newCursor;
            return;
        }
        cursor = newCursor;
    }

    /// <summary>
    /// Reports the busy depth from Update and Repaint.
    /// </summary>
    public int GetLayer() {
        return busyCount;
    }
}
