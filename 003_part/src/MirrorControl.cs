/// <summary>
/// Shows a pixel tile fitted into a bitmap surface the size of the control, with four corner
/// hotspots, and a click inside one of them selects that corner as the anchor. Show raises
/// updateDepth and Arrange lowers it, so a batch of changes can be grouped. Each change sets
/// needsRepaint, and when the depth is back to zero Arrange rebuilds the surface through
/// EnsureSurface or asks the host to refresh. ReplaceTile and EnsureSurface fit the tile, either
/// using it as displayTile or drawing it into a separate buffer, and keep an old buffer in
/// spareTile for reuse. Update and Repaint nest a busy state that shows the wait cursor and blocks
/// anchor selection.
/// </summary>
internal sealed class MirrorControl : ControlBase, IPointerTarget, IControlElement {
    public const uint DefaultFlags = 0u;
    /// <summary>
    /// Cached result of CollapsiblePanel.FindOwningPanel. It is only looked up when autoPaint is
    /// true, so with linking off it stays null and NotifyChanged does nothing.
    /// </summary>
    private CollapsiblePanel ownerPanel;
    /// <summary>
    /// When true, IsHit and IsOver select anchors even while busyCount is nonzero.
    /// </summary>
    private bool ignoreBusy;
    /// <summary>
    /// Set by every visible change. Arrange only acts when it is set, and PaintSurface clears it.
    /// </summary>
    private bool needsRepaint;
    /// <summary>
    /// Nesting depth of Update/Repaint calls. While it is nonzero the wait cursor is shown and
    /// clicks do not select an anchor.
    /// </summary>
    private int busyCount;
    public delegate void MirrorChangedHandler(MirrorControl control);
    /// <summary>
    /// Called from NotifyChanged, and only once an owning panel has been found.
    /// </summary>
    private MirrorChangedHandler changedHandler;
    /// <summary>
    /// Source buffer owned by this control. ReplaceTile disposes it when it is replaced or cleared.
    /// </summary>
    private PixelBuffer tile;
    /// <summary>
    /// Either the same object as tile, when the fitted size equals the tile's own size, or a
    /// separate buffer holding the tile drawn at the fitted size.
    /// </summary>
    private PixelBuffer displayTile;
    /// <summary>
    /// Holds a former separate display buffer so a later fit can stamp into it instead of
    /// allocating through Contrast.
    /// </summary>
    private PixelBuffer spareTile;
    /// <summary>
    /// Created lazily by EnsureSurface. Its GetOriginX/GetOriginY are compared with Width/Height to
    /// detect a size change.
    /// </summary>
    private PooledBitmap surface;
    private uint format;
    /// <summary>
    /// The constructor casts the parent to a WinForms Control. It is cast back to IControlElement
    /// and IClickable later, so the parent must support all three.
    /// </summary>
    private System.Windows.Forms.Control host;
    /// <summary>
    /// Show increments it and Arrange decrements it. While it is above zero, painting and host
    /// refresh requests are held back.
    /// </summary>
    private int updateDepth;
    /// <summary>
    /// Top-left positions of the four corner hotspots, written by TryDispatchTenRefs. Each hotspot
    /// is as large as displayTile.
    /// </summary>
    private int topLeftX;
    private int topLeftY;
    private int topRightX;
    private int topRightY;
    private int bottomRightX;
    private int bottomRightY;
    private int bottomLeftX;
    private int bottomLeftY;
    /// <summary>
    /// 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left. It is -1 for no anchor, which
    /// SetAnchorState only allows when allowNoAnchor is true.
    /// </summary>
    private int anchorState;
    /// <summary>
    /// When true, an out-of-range value passed to SetAnchorState clears the anchor to -1 instead of
    /// throwing.
    /// </summary>
    private bool allowNoAnchor;
    private static CriticalLock registryLock;
    /// <summary>
    /// Registry of constructed controls, guarded by registryLock. Null entries are free slots.
    /// </summary>
    private static MirrorControl[] instances;
    /// <summary>
    /// The registry starts with 1024 empty slots and grows in steps of 1024 in RegisterInstance.
    /// </summary>
    static MirrorControl() {
        registryLock = new CriticalLock();
        instances = new MirrorControl[1024];
        for (int index = 0; index < instances.Length; index++) {
            instances[index] = null;
        }
    }

    /// <summary>
    /// Defaults: no handler, visible, enabled, and panel linking on.
    /// </summary>
    internal static MirrorControl Create(IControlElement parent, uint pixelFormat, System.Drawing.Point startLocation, System.Drawing.Size startSize) {
        return CreateCore(parent, pixelFormat, startLocation, startSize, null, true, true, true);
    }
    internal static MirrorControl CreateWithHandler(IControlElement parent, uint pixelFormat, System.Drawing.Point startLocation, System.Drawing.Size startSize, MirrorChangedHandler handler) {
        return CreateCore(parent, pixelFormat, startLocation, startSize, handler, true, true, true);
    }
    internal static MirrorControl CreateWithHandlerAndFlag(IControlElement parent, uint pixelFormat, System.Drawing.Point startLocation, System.Drawing.Size startSize, MirrorChangedHandler handler, bool isVisible) {
        return CreateCore(parent, pixelFormat, startLocation, startSize, handler, isVisible, true, true);
    }
    internal static MirrorControl CreateFull(IControlElement parent, uint pixelFormat, System.Drawing.Point startLocation, System.Drawing.Size startSize, MirrorChangedHandler handler, bool isVisible, bool isEnabled) {
        return CreateCore(parent, pixelFormat, startLocation, startSize, handler, isVisible, isEnabled, true);
    }
    /// <summary>
    /// A null parent throws before anything is built. Only after construction, registration
    /// included, is the new control passed to parent.SetParent.
    /// </summary>
    internal static MirrorControl CreateCore(IControlElement parent, uint pixelFormat, System.Drawing.Point startLocation, System.Drawing.Size startSize, MirrorChangedHandler handler, bool isVisible, bool isEnabled, bool linkPanel) {
        MirrorControl control = null;
        if (parent == null) {
            throw new InvalidArgumentException();
        }
        control = new MirrorControl(parent, pixelFormat, startLocation, startSize, handler, isVisible, isEnabled, linkPanel);
        parent.SetParent(control);
        return control;
    }
    /// <summary>
    /// Whether the owning panel is looked up and notified automatically.
    /// </summary>
    private bool autoPaint;
    private System.Windows.Forms.Cursor savedCursor;
    private System.Windows.Forms.Cursor cursor;
    private bool initializing;
    private bool enabled;
    private System.Drawing.Size size;
    private bool visible;
    private System.Drawing.Point location;
    /// <summary>
    /// The whole setup runs inside one Show/Arrange pair with initializing set, so none of the
    /// setters asks the host to refresh and the surface is not built here.
    /// </summary>
    private MirrorControl(IControlElement parent, uint pixelFormat, System.Drawing.Point startLocation, System.Drawing.Size startSize, MirrorChangedHandler handler, bool isVisible, bool isEnabled, bool linkPanel) : base () {
        this.Show();
        savedCursor = System.Windows.Forms.Cursors.Default;
        cursor = System.Windows.Forms.Cursors.Default;
        initializing = true;
        enabled = true;
        size = new System.Drawing.Size();
        visible = true;
        location = new System.Drawing.Point();
        changedHandler = handler;
        // Throws InvalidCastException if the parent is not a WinForms Control.
        host = (System.Windows.Forms.Control)parent;
        format = pixelFormat;
        autoPaint = linkPanel;
        // The size starts at 1x1, so a 1x1 startSize leaves SetSize a no-op. A dimension below 1
        // makes SetLeft or SetTop throw.
        size = new System.Drawing.Size(1, 1);
        this.SetLocation(startLocation);
        this.SetSize(startSize);
        // visible and enabled are already true here, so passing true to either setter changes
        // nothing.
        this.SetVisible(isVisible);
        SetEnabled(isEnabled);
        // Brings updateDepth back to zero. Because initializing is still true, no surface is made,
        // and the first ReplaceTile or PaintSurface creates it.
        this.Arrange();
        RegisterInstance(this);
        initializing = false;
    }
    /// <summary>
    /// Adds the control to the shared registry under registryLock. It rejects an instance that is
    /// already present, fills the first null slot, and grows the array only when no slot is free.
    /// For example, a full 1024-entry array is replaced by a 2048-entry one, the old entries are
    /// copied, and the control goes to index 1024.
    /// </summary>
    private static void RegisterInstance(MirrorControl control) {
        int token = 0;
        MirrorControl[] previous = null;
        if (control == null) {
            throw new InvalidArgumentException();
        }
        try {
            do {
                // Spins until TryEnter hands back a nonzero token, which is the token Exit needs.
                registryLock.TryEnter(ref token);
            }
            while (token == 0);
            for (int index = 0; index < instances.Length; index++) {
                if ((object)instances[index] == (object)control) {
                    throw new InvalidStateException();
                }
            }
            for (int slot = 0; slot < instances.Length; slot++) {
                if (instances[slot] == null) {
                    instances[slot] = control;
                    // This early-return path has to release the lock itself before leaving.
                    registryLock.Exit(token);
                    return;
                }
            }
            previous = instances;
            instances = new MirrorControl[previous.Length + 1024];
            for (int copyIndex = 0; copyIndex < previous.Length; copyIndex++) {
                instances[copyIndex] = previous[copyIndex];
                // Clears the old array's entries as they are copied.
                previous[copyIndex] = null;
            }
            instances[previous.Length] = control;
            for (int clearIndex = previous.Length + 1; clearIndex < instances.Length; clearIndex++) {
                instances[clearIndex] = null;
            }
            previous = null;
            registryLock.Exit(token);
        }
        catch (System.Exception) {
            // A nonzero token means the lock was taken, so it is released here. The exception is
            // not rethrown.
            if (token != 0) {
                registryLock.Exit(token);
            }
        }
    }
    /// <summary>
    /// Returns null when no tile is set. Otherwise it returns the result of tile.Desaturate(1u),
    /// the same call AssignTile applies to incoming tiles.
    /// </summary>
    internal PixelBuffer CreateTileCopy() {
        if (tile == null) {
            return null;
        }
        return tile.Desaturate(1u);
    }
    public System.Drawing.Point Location() {
        return location;
    }
    public System.Drawing.Size ElementSize() {
        return size;
    }
    internal int GetAnchorState() {
        return anchorState;
    }
    /// <summary>
    /// Notifies the owning panel and invokes the change handler.
    /// </summary>
    private void NotifyChanged() {
        // Look up the owning panel once, when linking is enabled.
        if (autoPaint) {
            if (host != null && ownerPanel == null) {
                ownerPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
            }
        }
        // CountPopupEntry, the handler and ActivateSection only run once an owning panel is known,
        // so the handler never fires while autoPaint is false.
        if (ownerPanel != null) {
            ownerPanel.CountPopupEntry();
            if (changedHandler != null) {
                changedHandler(this);
            }
            TitledStackPanel.ActivateSection((IControlElement)host);
        }
    }
    /// <summary>
    /// Passes the selected corner's hotspot position, the displayTile size and the constant 2 to
    /// the surface. It needs both surface and displayTile to exist, and any anchorState outside
    /// 0–3, including -1, throws.
    /// </summary>
    private void ApplyAnchor() {
        bool result = false;
        switch (anchorState) {
            case 0: {
                if (!surface.TryInvokeFiveIntsRefBool(topLeftX, topLeftY, displayTile.GetOriginX(), displayTile.GetOriginY(), 2, ref result)) {
                    throw new InvalidStateException();
                }
                break;
            }
            case 1: {
                if (!surface.TryInvokeFiveIntsRefBool(topRightX, topRightY, displayTile.GetOriginX(), displayTile.GetOriginY(), 2, ref result)) {
                    throw new InvalidStateException();
                }
                break;
            }
            case 2: {
                if (!surface.TryInvokeFiveIntsRefBool(bottomRightX, bottomRightY, displayTile.GetOriginX(), displayTile.GetOriginY(), 2, ref result)) {
                    throw new InvalidStateException();
                }
                break;
            }
            case 3: {
                if (!surface.TryInvokeFiveIntsRefBool(bottomLeftX, bottomLeftY, displayTile.GetOriginX(), displayTile.GetOriginY(), 2, ref result)) {
                    throw new InvalidStateException();
                }
                break;
            }
            default: {
                throw new InvalidStateException();
            }
        }
    }
    /// <summary>
    /// For a state in 0–3 that differs from the current one, ApplyAnchor runs first for the old
    /// corner and then for the new one. A repaint is requested and the change is reported. Example:
    /// from 0 to 2 with a tile shown, the surface call runs at corner 0 and then at corner 2. With
    /// no displayTile only the state is stored, and ReplaceTile applies it later. Passing the
    /// current state does nothing and sends no notification.
    /// </summary>
    internal void SetAnchorState(int state) {
        if (state >= 0 && state <= 3) {
            if (state != anchorState) {
                if (displayTile != null && anchorState >= 0 && anchorState <= 3) {
                    this.ApplyAnchor();
                }
                anchorState = state;
                if (displayTile != null) {
                    this.ApplyAnchor();
                    needsRepaint = true;
                    if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                        ((IClickable)host).SetHitTarget(this, false);
                    }
                }
                this.NotifyChanged();
            }
            return;
        }
        // The -1 path notifies even when the anchor was already -1.
        if (allowNoAnchor) {
            if (displayTile != null && anchorState >= 0 && anchorState <= 3) {
                this.ApplyAnchor();
                needsRepaint = true;
                if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                    ((IClickable)host).SetHitTarget(this, false);
                }
            }
            anchorState = -1;
            this.NotifyChanged();
            return;
        }
        // Out of range while allowNoAnchor is false.
        throw new InvalidArgumentException();
    }
    /// <summary>
    /// Always marks a repaint, even for an unchanged point. It is the only setter that passes true
    /// to SetHitTarget.
    /// </summary>
    public void SetLocation(System.Drawing.Point newLocation) {
        location = newLocation;
        needsRepaint = true;
        if (updateDepth == 0 && enabled && IsActive() && !initializing) {
            ((IClickable)host).SetHitTarget(this, true);
        }
    }
    /// <summary>
    /// Wraps both dimension setters in one Show/Arrange so the surface is rebuilt once. Example:
    /// 10x10 to 20x30 at depth 0. Depth rises to 1, and SetLeft and SetTop each go to 2 and back to
    /// 1 without acting. The final Arrange reaches 0 and, with needsRepaint set, calls
    /// EnsureSurface once.
    /// </summary>
    public void SetSize(System.Drawing.Size newSize) {
        if (newSize.Width != this.Width() || newSize.Height != this.Height()) {
            this.Show();
            this.SetLeft(newSize.Width);
            this.SetTop(newSize.Height);
            this.Arrange();
        }
    }
    /// <summary>
    /// Sets the width; anything below 1 throws. Called on its own at depth zero, its Show/Arrange
    /// pair rebuilds the surface straight away.
    /// </summary>
    public void SetLeft(int width) {
        if (width < 1) {
            throw new InvalidArgumentException();
        }
        if (width != size.Width) {
            this.Show();
            size = new System.Drawing.Size(width, size.Height);
            needsRepaint = true;
            this.Arrange();
            if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                ((IClickable)host).SetHitTarget(this, true);
            }
        }
    }
    /// <summary>
    /// Sets the height, under the same rules as SetLeft.
    /// </summary>
    public void SetTop(int height) {
        if (height < 1) {
            throw new InvalidArgumentException();
        }
        if (height != size.Height) {
            this.Show();
            size = new System.Drawing.Size(size.Width, height);
            needsRepaint = true;
            this.Arrange();
            if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                ((IClickable)host).SetHitTarget(this, true);
            }
        }
    }
    public System.Windows.Forms.Control GetHostControl() {
        return host;
    }
    /// <summary>
    /// A missing surface is created at the control's size and the method returns without fitting
    /// any tile. If the surface size already matches, nothing is done. On a size change, the
    /// surface is resized and the tile is refitted, which also yields new corner positions. The
    /// display buffer is then chosen, drawn onto the surface, and the anchor is reapplied. With no
    /// tile the surface is only resized and filled.
    /// </summary>
    private void EnsureSurface() {
        int fitWidth = 0;
        int fitHeight = 0;
        if (surface == null) {
            surface = global::PooledBitmap.CreateWithFormat(9u, this.Width(), this.Height(), format);
            return;
        }
        if (surface.GetOriginX() != this.Width() || surface.GetOriginY() != this.Height()) {
            if (tile != null) {
                surface.ResizeAndFill(9u, this.Width(), this.Height(), format);
                // Fits the tile to the new surface size. It returns the fitted width and height
                // and all eight corner coordinates.
                if (!tile.TryDispatchTenRefs(surface.GetOriginX(), surface.GetOriginY(), ref fitWidth, ref fitHeight, ref topLeftX, ref topLeftY, ref topRightX, ref topRightY, ref bottomRightX, ref bottomRightY, 
                    ref bottomLeftX, ref bottomLeftY, false)) {
                    throw new InvalidStateException();
                }
                // Case: a separate display buffer is in use.
                if ((object)displayTile != tile) {
                    if (fitWidth != displayTile.GetOriginX() || fitHeight != displayTile.GetOriginY()) {
                        // The fit now equals the tile's own size, so the tile is shown directly
                        // and the old buffer is kept as spare.
                        if (fitWidth == tile.GetOriginX() && fitHeight == tile.GetOriginY()) {
                            spareTile = displayTile;
                            displayTile = tile;
                        }
                        else if (!tile.StampMasked(1u, displayTile as PooledBitmap, fitWidth, fitHeight)) {
                            throw new InvalidStateException();
                        }
                    }
                    surface.TryInvokeWithFlagOnly(displayTile, true, format);
                    if (anchorState >= 0 && anchorState <= 3) {
                        this.ApplyAnchor();
                    }
                    needsRepaint = true;
                    if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                        ((IClickable)host).SetHitTarget(this, false);
                    }
                    return;
                }
                // Case: the tile itself was shown but the fit differs. Example: a 40x40 fit for an
                // 80x80 tile takes the spare buffer if there is one, or else a new one from
                // Contrast(1u, 40, 40).
                if (fitWidth != tile.GetOriginX() || fitHeight != tile.GetOriginY()) {
                    if (spareTile != null) {
                        displayTile = spareTile;
                        spareTile = null;
                        if (!tile.StampMasked(1u, displayTile as PooledBitmap, fitWidth, fitHeight)) {
                            throw new InvalidStateException();
                        }
                    }
                    else {
                        displayTile = tile.Contrast(1u, fitWidth, fitHeight);
                        if (displayTile == null) {
                            throw new InvalidStateException();
                        }
                    }
                }
                surface.TryInvokeWithFlagOnly(displayTile, true, format);
                if (anchorState >= 0 && anchorState <= 3) {
                    this.ApplyAnchor();
                }
                needsRepaint = true;
                if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                    ((IClickable)host).SetHitTarget(this, false);
                }
                return;
            }
            // No tile: the surface is only resized to the control.
            surface.ResizeAndFill(9u, this.Width(), this.Height(), format);
            needsRepaint = true;
            if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                ((IClickable)host).SetHitTarget(this, false);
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
    /// Returns enabled. ContainsPoint, IsHit, IsOver and Draw use it as their enabled check.
    /// </summary>
    public bool IsPressed() {
        return enabled;
    }
    /// <summary>
    /// Turns enabled on; SetEnabled(true) routes here.
    /// </summary>
    public void Deactivate() {
        if (!enabled) {
            enabled = true;
            needsRepaint = true;
            if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                ((IClickable)host).SetHitTarget(this, false);
            }
        }
    }
    /// <summary>
    /// Turns enabled off. Its refresh check leaves out enabled, which is now false, so the host is
    /// still asked to redraw the control as disabled.
    /// </summary>
    public void Reset() {
        if (enabled) {
            enabled = false;
            needsRepaint = true;
            if (updateDepth == 0 && IsActive() && !initializing) {
                ((IClickable)host).SetHitTarget(this, false);
            }
        }
    }
    /// <summary>
    /// Toggles enabled.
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
    public bool IsEnabled() {
        return ((IControlElement)host).IsEnabled();
    }
    public bool IsActive() {
        return ((IControlElement)host).IsActive();
    }
    /// <summary>
    /// Returns visible.
    /// </summary>
    public bool IsDragging() {
        return visible;
    }
    /// <summary>
    /// Turns visible on; SetVisible(true) routes here.
    /// </summary>
    public void BeginDrag() {
        if (!visible) {
            visible = true;
            needsRepaint = true;
            if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                ((IClickable)host).SetHitTarget(this, false);
            }
        }
    }
    public void EndDrag() {
        if (visible) {
            visible = false;
            needsRepaint = true;
            if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                ((IClickable)host).SetHitTarget(this, false);
            }
        }
    }
    /// <summary>
    /// Toggles visible.
    /// </summary>
    public void Collapse() {
        if (!visible) {
            this.BeginDrag();
            return;
        }
        this.EndDrag();
    }
    public void SetVisible(bool value) {
        if (value) {
            this.BeginDrag();
            return;
        }
        this.EndDrag();
    }
    /// <summary>
    /// True for a point inside the bounds while the control is enabled and the host is active.
    /// Visibility is not checked.
    /// </summary>
    internal bool ContainsPoint(System.Drawing.Point point) {
        if (new System.Drawing.Rectangle(Location().X, Location().Y, size.Width, size.Height).Contains(point)) {
            if (IsPressed() && IsActive()) {
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Local coordinates outside the control throw. The point's half picks one corner, and that
    /// corner is selected only if the point falls inside its hotspot. Example: width 100 gives a
    /// split at 50, so x=50 counts as left and x=51 as right. With topRight at (70,0) and a 30x30
    /// displayTile, the point (80,10) lies in [70,100)x[0,30) and selects corner 1.
    /// </summary>
    private void SelectAnchorAt(int x, int y) {
        if (x < 0 || x >= this.Width()) {
            throw new InvalidArgumentException();
        }
        if (y < 0 || y >= this.Height()) {
            throw new InvalidArgumentException();
        }
        // If a tile is currently displayed...
        if (displayTile != null) {
            // If the x-coordinate of the specified point is in the 
            //	right half of the control...
            if (x > (this.Width() >> 1)) {
                // If the y-coordinate of the specified point is in the 
                //	bottom half of the control...
                if (y > (this.Height() >> 1)) {
                    // If the specified point is inside the hotspot
                    //	for the bottom right corner...
                    if (x >= bottomRightX && x < (bottomRightX + displayTile.GetOriginX()) && y >= bottomRightY && y < (bottomRightY + displayTile.GetOriginY())) {
                        // Select the bottom right corner.
                        this.SetAnchorState(2);
                    }
                }
                // Else the y-coordinate of the specified point is in 
                //	the top half of the control...
                else {
                    // If the specified point is inside the hotspot
                    //	for the top right corner...
                    if (x >= topRightX && x < (topRightX + displayTile.GetOriginX()) && y >= topRightY && y < (topRightY + displayTile.GetOriginY())) {
                        // Select the top right corner.
                        this.SetAnchorState(1);
                    }
                }
            }
            // Else the x-coordinate of the specified point is in the 
            //	left half of the control...
            else {
                // If the y-coordinate of the specified point is in the 
                //	bottom half of the control...
                if (y > (this.Height() >> 1)) {
                    // If the specified point is inside the hotspot
                    //	for the bottom left corner...
                    if (x >= bottomLeftX && x < (bottomLeftX + displayTile.GetOriginX()) && y >= bottomLeftY && y < (bottomLeftY + displayTile.GetOriginY())) {
                        // Select the bottom left corner.
                        this.SetAnchorState(3);
                    }
                }
                // Else the y-coordinate of the specified point is in 
                //	the top half of the control...
                else {
                    // If the specified point is inside the hotspot
                    //	for the top left corner...
                    if (x >= topLeftX && x < (topLeftX + displayTile.GetOriginX()) && y >= topLeftY && y < (topLeftY + displayTile.GetOriginY())) {
                        // Select the top left corner.
                        this.SetAnchorState(0);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns true for any point inside the bounds while the control is enabled and the host is
    /// active, even when it is hidden, busy or the host is disabled. Anchor selection happens only
    /// when all of those checks pass. With linking on, the owning panel is looked up and activation
    /// is routed first. Example: at Location (10,20), the point (15,27) becomes the local point
    /// (5,7).
    /// </summary>
    public bool IsHit(System.Drawing.Point point) {
        int localX = 0;
        int localY = 0;
        bool routed = false;
        if (new System.Drawing.Rectangle(Location().X, Location().Y, size.Width, size.Height).Contains(point)) {
            if (IsPressed() && IsActive()) {
                if (IsDragging() && IsEnabled()) {
                    if (busyCount == 0 || ignoreBusy) {
                        // Look up the owning panel once, when linking is enabled.
                        if (autoPaint) {
                            if (host != null && ownerPanel == null) {
                                ownerPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
                            }
                        }
                        if (autoPaint) {
                            CollapsiblePanel.RouteActivation(host, ref routed);
                        }
                        localX = point.X - Location().X;
                        localY = point.Y - Location().Y;
                        this.SelectAnchorAt(localX, localY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Same as IsHit, but without the panel lookup or activation routing.
    /// </summary>
    public bool IsOver(System.Drawing.Point point) {
        int localX = 0;
        int localY = 0;
        if (new System.Drawing.Rectangle(Location().X, Location().Y, size.Width, size.Height).Contains(point)) {
            if (IsPressed() && IsActive()) {
                if (IsDragging() && IsEnabled()) {
                    if (busyCount == 0 || ignoreBusy) {
                        localX = point.X - Location().X;
                        localY = point.Y - Location().Y;
                        this.SelectAnchorAt(localX, localY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Paints only at depth zero, while enabled and the host is active, and when the clip overlaps
    /// the control's bounds.
    /// </summary>
    public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        if (updateDepth == 0 && IsPressed() && IsActive() && clip.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(location.X, location.Y), size))) {
            this.PaintSurface(graphics, clip);
        }
    }
    private void PaintSurface(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        if (updateDepth == 0 && IsPressed() && IsActive()) {
            // Cleared before the null check, so a call with null graphics still drops the pending
            // repaint.
            needsRepaint = false;
            if (graphics != null) {
                if (surface == null) {
                    // Builds the surface on first paint if no tile has created it yet.
                    this.EnsureSurface();
                }
                // Paint the surface onto the graphics.
                surface.PaintTo(graphics, Location().X, Location().Y);
            }
        }
    }
    /// <summary>
    /// A null argument clears the current tile, if there is one. A tile compatible with the current
    /// one is ignored. Anything else is passed through Desaturate(1u), and ReplaceTile then owns
    /// the result.
    /// </summary>
    internal void AssignTile(PixelBuffer newTile) {
        if (newTile == null) {
            if (tile != null) {
                this.ReplaceTile(null);
            }
            return;
        }
        if (tile != null) {
            if (tile.IsCompatibleWith(newTile)) {
                return;
            }
            this.ReplaceTile(newTile.Desaturate(1u));
            return;
        }
        this.ReplaceTile(newTile.Desaturate(1u));
    }
    /// <summary>
    /// Takes ownership of newTile and disposes it if it is compatible with the current tile.
    /// Otherwise the old tile is disposed, the new one is fitted to the surface, the display buffer
    /// is chosen, it is drawn, and the anchor is reapplied. A null newTile clears the surface
    /// instead.
    /// </summary>
    internal void ReplaceTile(PixelBuffer newTile) {
        int fitWidth = 0;
        int fitHeight = 0;
        bool hadTile = false;
        // If the surface doesn't exist yet...
        if (surface == null) {
            // The fit below reads the surface size, so the surface must exist first.
            this.EnsureSurface();
        }
        // If a tile is currently set...
        if (tile != null) {
            hadTile = true;
            // If the new tile is equivalent to the current one...
            if (newTile != null && tile.IsCompatibleWith(newTile)) {
                // Dispose of the new tile and keep the current one.
                newTile.Dispose();
                newTile = null;
                return;
            }
            // If the displayed tile is the current tile itself...
            if (displayTile == tile) {
                // displayTile is the tile about to be disposed, so only the reference is dropped.
                displayTile = null;
            }
            // Otherwise keep the displayed tile for reuse.
            else {
                // A separate fitted buffer survives the tile's disposal and can be reused for the
                // next fit.
                spareTile = displayTile;
                displayTile = null;
            }
            // Dispose of the current tile.
            tile.Dispose();
            tile = null;
        }
        else {
            // No tile before and none now: there is nothing to change and no repaint is requested.
            if (newTile == null) {
                return;
            }
            hadTile = false;
        }
        // If the new tile isn't null...
        if (newTile != null) {
            tile = newTile;
            // Computes the fitted size and the four corner positions from the surface size.
            if (!tile.TryDispatchTenRefs(surface.GetOriginX(), surface.GetOriginY(), ref fitWidth, ref fitHeight, ref topLeftX, ref topLeftY, ref topRightX, ref topRightY, ref bottomRightX, ref bottomRightY, ref bottomLeftX, ref bottomLeftY, false)) {
                throw new InvalidStateException();
            }
            // If the tile fits the control as it is...
            if (fitWidth == tile.GetOriginX() && fitHeight == tile.GetOriginY()) {
                // Display the tile itself.
                displayTile = tile;
            }
            // Else...
            else {
                // If a spare tile is available...
                if (spareTile != null) {
                    // Reuse the spare tile for display.
                    displayTile = spareTile;
                    spareTile = null;
                    // Reuses the spare buffer by stamping the tile into it at the fitted size.
                    if (!tile.StampMasked(1u, displayTile as PooledBitmap, fitWidth, fitHeight)) {
                        throw new InvalidStateException();
                    }
                }
                else {
                    // No spare is available, so a new buffer at the fitted size comes from
                    // Contrast.
                    displayTile = tile.Contrast(1u, fitWidth, fitHeight);
                    if (displayTile == null) {
                        throw new InvalidStateException();
                    }
                }
            }
            // The flag passed to the surface is true only when an earlier tile was replaced.
            if (hadTile) {
                surface.TryInvokeWithFlagOnly(displayTile, true, format);
            }
            else {
                surface.TryInvokeWithFlagOnly(displayTile, false, format);
            }
            // Reapplies the current anchor at the newly computed corner positions. This is skipped
            // while the anchor is -1.
            if (anchorState >= 0 && anchorState <= 3) {
                this.ApplyAnchor();
            }
            needsRepaint = true;
            if (updateDepth == 0 && enabled && IsActive() && !initializing) {
                ((IClickable)host).SetHitTarget(this, false);
            }
            return;
        }
        // Else the new tile is null: clear the surface.
        surface.TryInvokeWithIntsAndFlags(this.Width(), this.Height(), true, format);
        needsRepaint = true;
        if (updateDepth == 0 && enabled && IsActive() && !initializing) {
            ((IClickable)host).SetHitTarget(this, false);
        }
    }
    internal bool HasPrimaryTile() {
        if (tile != null) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Opens an update batch; each call must be matched by one Arrange.
    /// </summary>
    public void Show() {
        updateDepth++;
    }
    /// <summary>
    /// An Arrange without a matching Show drives the depth negative and throws. When the last batch
    /// closes with a repaint pending, a missing or wrongly sized surface is rebuilt through
    /// EnsureSurface. Otherwise the host is asked to refresh if the control is enabled and the host
    /// is active. needsRepaint stays set until PaintSurface runs.
    /// </summary>
    public void Arrange() {
        updateDepth--;
        if (updateDepth < 0) {
            throw new InvalidStateException();
        }
        if (updateDepth == 0 && needsRepaint && !initializing) {
            if (surface == null || surface.GetOriginX() != this.Width() || surface.GetOriginY() != this.Height()) {
                this.EnsureSurface();
                return;
            }
            if (enabled && IsActive()) {
                ((IClickable)host).SetHitTarget(this, false);
            }
        }
    }
    public void SetParent(IControlElement parent) {
        // This control never accepts a parent assignment through this interface.
        throw new InvalidStateException();
    }
    /// <summary>
    /// Ignored; the surface draws all content.
    /// </summary>
    public void SetBackColor(System.Drawing.Color color) {
    }
    public int GetKind() {
        // Returns the current updateDepth.
        return updateDepth;
    }
    /// <summary>
    /// True only when the location is (0,0). IsReadOnly uses the same test.
    /// </summary>
    public bool IsLocked() {
        System.Drawing.Point current = Location();
        if (current.X == 0) {
            if (Location().Y == 0) {
                return true;
            }
        }
        return false;
    }
    public bool IsReadOnly() {
        System.Drawing.Point current = Location();
        if (current.X == 0) {
            if (Location().Y == 0) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Only the outermost call saves the cursor and switches to the wait cursor. Example: Update,
    /// Update, Repaint leaves the control busy, and the second Repaint restores the cursor.
    /// </summary>
    public void Update() {
        busyCount++;
        if (busyCount == 1) {
            savedCursor = cursor;
            cursor = AppEnvironment.WaitCursor;
        }
    }
    /// <summary>
    /// More Repaint calls than Update calls throw. At zero the saved cursor comes back.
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
    /// While busy, returns the cursor that will be restored rather than the wait cursor.
    /// </summary>
    public System.Windows.Forms.Cursor GetCursor() {
        if (cursor == AppEnvironment.WaitCursor) {
            return savedCursor;
        }
        return cursor;
    }
    /// <summary>
    /// Rejects null and the wait cursor, which is reserved for the busy state. While busy, the new
    /// cursor is stored as the one to restore, so a set made during Update still takes effect when
    /// Repaint ends the busy state.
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
    public int GetLayer() {
        // Returns the current busyCount.
        return busyCount;
    }
}
