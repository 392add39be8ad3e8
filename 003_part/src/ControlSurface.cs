/// <summary>
/// A rectangular element drawn inside a host control that shows four same-sized images in a
/// two-by-two grid of slots and lets the pointer pick one slot as the active, highlighted one.
/// Images handed in through SetFrames are transformed and stored as frames, scaled to a cell size
/// fitted to the element's size, and combined into one pooled bitmap that Draw paints at the
/// element's position. Hit tests from the host convert pointer positions to element coordinates and
/// map them to a slot. Geometry and content setters mark a pending redraw and ask the host to
/// refresh through SetHitTarget once the Show/Arrange lock count is zero, the element is visible,
/// the host is active and construction has finished. A separate busy count swaps in a wait cursor,
/// and each constructed instance is added to a static, lock-guarded registry that grows in steps of
/// 1024.
/// </summary>
internal sealed class ControlSurface : ControlBase, IPointerTarget, IControlElement {

    /// <summary>MapArea class constructor.</summary>
    internal static ControlSurface Create(IControlElement parent, uint map_key, System.Drawing.Point position, System.Drawing.Size size) {
        // Defaults are no change callback, enabled, visible and clipped; the overloads below fill
        // in progressively more of these before delegating to CreateCore.
        return ControlSurface.CreateCore(parent, map_key, position, size, null, true, true, true);
    }

    /// <summary>MapArea class constructor.</summary>
    internal static ControlSurface Create(IControlElement parent, uint map_key, System.Drawing.Point position, System.Drawing.Size size, ControlHandler on_map_area_changed) {
        return ControlSurface.CreateCore(parent, map_key, position, size, on_map_area_changed, true, true, true);
    }
    /// <summary>MapArea class constructor.</summary>
    internal static ControlSurface Create(IControlElement parent, uint map_key, System.Drawing.Point position, System.Drawing.Size size, ControlHandler on_map_area_changed, bool enabled) {
        return ControlSurface.CreateCore(parent, map_key, position, size, on_map_area_changed, enabled, true, true);
    }

    /// <summary>MapArea class constructor.</summary>
    internal static ControlSurface Create(IControlElement parent, uint map_key, System.Drawing.Point position, System.Drawing.Size size, ControlHandler on_map_area_changed, bool enabled, bool visible) {
        return ControlSurface.CreateCore(parent, map_key, position, size, on_map_area_changed, enabled, visible, true);
    }

    internal static ControlSurface CreateCore(IControlElement parent, uint map_key, System.Drawing.Point position, System.Drawing.Size size, ControlHandler on_map_area_changed, bool enabled, bool visible, bool clipped) {
        ControlSurface map_area = null;
        // A null parent is rejected here because the constructor casts it to a Windows Forms
        // Control and every host notification goes through it.
        if (parent == null) { throw new InvalidArgumentException(); }
        map_area = new ControlSurface(parent, map_key, position, size, on_map_area_changed, enabled, visible, clipped);
        // The new instance is handed to the parent through the parent's SetParent; the surface's
        // own SetParent, by contrast, always throws.
        parent.SetParent(map_area);
        return map_area;
    }

    /// <summary>
    /// Callback type invoked by NotifySlotChanged with the surface whose active slot changed, and
    /// only when an owning panel was found.
    /// </summary>
    public delegate void ControlHandler(ControlSurface map_area);

    public const uint NoneFlags = 0U;

    /// <summary>
    /// When true, slot changes and hits look up the owning CollapsiblePanel and route activation
    /// through it.
    /// </summary>
    private bool clipped = true;

    /// <summary>
    /// Cursor to restore once busy_count falls back to zero; also what GetCursor reports while
    /// busy.
    /// </summary>
    private System.Windows.Forms.Cursor saved_cursor = System.Windows.Forms.Cursors.Default;
    private System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursors.Default;

    /// <summary>
    /// True until the constructor has registered the instance; while set, no host notifications or
    /// buffer rebuilds are triggered.
    /// </summary>
    private bool initializing = true;

    private bool visible = true;

    private System.Drawing.Size size = new System.Drawing.Size();

    private bool enabled = true;

    /// <summary>
    /// Four input images, one per slot, stored by ReplaceFrames; they are installed and cleared as
    /// a set, so frames[0] stands for all four.
    /// </summary>
    private PixelBuffer[] frames = new PixelBuffer[4];

    /// <summary>
    /// Images actually combined into the buffer: for each slot either the frame itself, when it
    /// already has the cell size, or a separate scaled buffer.
    /// </summary>
    private PixelBuffer[] cells = new PixelBuffer[4];

    /// <summary>
    /// Scaled buffers set aside when a slot switches to using its frame directly, kept so
    /// StampMasked can reuse them instead of allocating a new one through Contrast.
    /// </summary>
    private PixelBuffer[] spare_cells = new PixelBuffer[4];

    /// <summary>
    /// Composite image of the whole element at Width() by Height(), created on demand and painted
    /// by PaintBuffer.
    /// </summary>
    private PooledBitmap buffer;

    /// <summary>
    /// Passed with each buffer allocation, resize, combine and reset.
    /// </summary>
    private uint map_key;

    private CollapsiblePanel owning_panel;
    /// <summary>
    /// Lets pointer tracking select slots even while busy_count is above zero.
    /// </summary>
    private bool track_while_busy;

    /// <summary>
    /// Set by each visual change and cleared when the buffer is painted; Arrange acts on it only
    /// once the lock count reaches zero.
    /// </summary>
    private bool needs_redraw;

    /// <summary>
    /// Nesting depth of Update/Repaint; above zero the wait cursor is shown and slot selection by
    /// pointer is skipped unless track_while_busy is set.
    /// </summary>
    private int busy_count;

    private ControlSurface.ControlHandler on_map_area_changed;

    /// <summary>
    /// Host control; it must also implement IControlElement and IClickable, since it is cast to
    /// both.
    /// </summary>
    private System.Windows.Forms.Control host;

    private System.Drawing.Point position = new System.Drawing.Point();

    /// <summary>
    /// Nesting depth of Show/Arrange; the constructor starts with one Show so the setters it calls
    /// neither notify the host nor rebuild.
    /// </summary>
    private int lock_count;

    /// <summary>
    /// Pixel offsets inside the buffer of the two grid columns and two rows, filled in by
    /// TryDispatchSixRefsFlag together with the cell size.
    /// </summary>
    private int column0_x;
    private int column1_x;
    private int row0_y;
    private int row1_y;
    /// <summary>
    /// Selected slot: 0 at (column0_x, row0_y), 1 at (column1_x, row0_y), 2 at (column0_x, row1_y),
    /// 3 at (column1_x, row1_y), or -1 for none.
    /// </summary>
    private int active_slot;

    /// <summary>
    /// Only when true may SetActiveSlot accept a value outside 0 to 3, which clears the selection
    /// to -1.
    /// </summary>
    private bool allow_no_slot = false;

    private static CriticalLock registry_lock = new CriticalLock();

    /// <summary>
    /// Static list of constructed surfaces; null entries are free places, and RegisterInstance
    /// grows it by 1024 when all are taken.
    /// </summary>
    private static ControlSurface[] registry = new ControlSurface[1024];

    private ControlSurface(IControlElement parent, uint map_key, System.Drawing.Point position, System.Drawing.Size size, ControlHandler on_map_area_changed, bool enabled, bool visible, bool clipped) {
        // Opens a lock that the Arrange call below closes, so the setters in between only record
        // state; since initializing is still true at that Arrange, no buffer is built there and it
        // is created later on demand.
        this.Show();
        this.on_map_area_changed = on_map_area_changed;
        this.host = (System.Windows.Forms.Control)parent;
        // Set the map_key
        this.map_key = map_key;
        this.clipped = clipped;

        // Starts from a valid 1 by 1 size, so SetLeft and SetTop, which reject values below 1, see
        // a difference and apply the requested size; a requested 1 by 1 size leaves it as is.
        this.size = new System.Drawing.Size(1, 1);
        this.SetLocation(position);
        this.SetSize(size);
        // SetVisible routes to BeginDrag/EndDrag, which set the enabled field, and SetEnabled
        // routes to Deactivate/Reset, which set the visible field, so each argument reaches the
        // field it is named after.
        this.SetVisible(enabled);
        this.SetEnabled(visible);

        this.Arrange();
        // Add the MapArea to MapArea list
        ControlSurface.RegisterInstance(this);
        // Cleared only after registration, so host notifications begin with the first call after
        // construction.
        this.initializing = false;
    }

    /// <summary>Adds "MapArea map_area" to the MapArea list.</summary>
    private static void RegisterInstance(ControlSurface map_area) {
        int key = 0;
        ControlSurface[] old_list = null;

        if (map_area == null) { throw new InvalidArgumentException(); }
        try {
            do {
                // Spins until TryEnter hands out a nonzero key, which Exit needs to release the
                // lock.
                ControlSurface.registry_lock.TryEnter(ref key);
            } while (key == 0);

            for (int i = 0; i < ControlSurface.registry.Length; i++) {
                // Registering the same instance twice throws inside the try; the catch below
                // releases the lock and swallows the exception, so the call returns without adding
                // a second entry.
                if (ControlSurface.registry[i] == map_area) { throw new InvalidStateException(); }
            }
            for (int i = 0; i < ControlSurface.registry.Length; i++) {
                if (ControlSurface.registry[i] == null) {
                    ControlSurface.registry[i] = map_area;
                    ControlSurface.registry_lock.Exit(key);
                    return;
                }
            }

            // No free place: the list is replaced by one 1024 entries longer, e.g. 1024 full
            // entries become 2048 with the new surface at index 1024.
            old_list = ControlSurface.registry;
            ControlSurface.registry = new ControlSurface[old_list.Length + 1024];

            for (int i = 0; i < old_list.Length; i++) {
                ControlSurface.registry[i] = old_list[i];
                old_list[i] = null;
            }
            ControlSurface.registry[old_list.Length] = map_area;

            for (int i = old_list.Length + 1; i < ControlSurface.registry.Length; i++) {
                ControlSurface.registry[i] = null;
            }
            old_list = null;
            ControlSurface.registry_lock.Exit(key);
        }
        catch (System.Exception) {
            // Any failure releases the lock if it was taken and is not rethrown.
            if (key != 0) { ControlSurface.registry_lock.Exit(key); }
        }
    }



    /// <summary>Gets the MapArea position.</summary>
    public System.Drawing.Point Location() {
        return this.position;
    }

    internal PixelBuffer GetFrame(uint shift) {
        // Valid shifts are 0 to 3; an empty slot returns null, otherwise the stored frame is
        // passed through Desaturate(4U), the same transform SetFrames applies to incoming images,
        // and that result is returned.
        if (shift >= this.frames.Length) { throw new InvalidArgumentException(); }
        if (this.frames[shift] == null) { return null; }

        return this.frames[shift].Desaturate(4U);
    }

    /// <summary>Gets the MapArea size.</summary>
    public System.Drawing.Size ElementSize() {
        return this.size;
    }

    internal int GetActiveSlot() {
        return this.active_slot;
    }

    private void NotifySlotChanged() {
        // The owning panel is looked up once and cached for clipped surfaces; without an owning
        // panel nothing is notified, not even on_map_area_changed.
        if (this.clipped && (object)this.GetHostControl() != null && this.owning_panel == null) {
            this.owning_panel = CollapsiblePanel.FindOwningPanel((IControlElement)this.host);
        }
        if (this.owning_panel != null) {
            this.owning_panel.CountPopupEntry();
            if (this.on_map_area_changed != null) { this.on_map_area_changed(this); }
            TitledStackPanel.ActivateSection((IControlElement)this.host);
        }
    }

    /// <summary>
    /// Marks a slot in the buffer by calling TryInvokeFiveIntsRefBool at that slot's column and row
    /// offsets with the cell size from cells[0]. It needs the buffer and cells[0] to exist, and any
    /// value outside 0 to 3, including -1, throws, so callers range-check first. SetActiveSlot
    /// calls it for the outgoing slot before changing active_slot and again for the new one
    /// afterwards.
    /// </summary>
    private void HighlightActiveSlot() {
        bool out_of_bounds = false;
        switch (this.active_slot) {
        case 0:
            if (!this.buffer.TryInvokeFiveIntsRefBool(this.column0_x, this.row0_y, this.cells[0].GetOriginX(), this.cells[0].GetOriginY(), 2, ref out_of_bounds)) {
                throw new InvalidStateException();
            }
            break;
        case 1:
            if (!this.buffer.TryInvokeFiveIntsRefBool(this.column1_x, this.row0_y, this.cells[0].GetOriginX(), this.cells[0].GetOriginY(), 2, ref out_of_bounds)) {
                throw new InvalidStateException();
            }
            break;
        case 2:
            if (!this.buffer.TryInvokeFiveIntsRefBool(this.column0_x, this.row1_y, this.cells[0].GetOriginX(), this.cells[0].GetOriginY(), 2, ref out_of_bounds)) {
                throw new InvalidStateException();
            }
            break;
        case 3:
            if (!this.buffer.TryInvokeFiveIntsRefBool(this.column1_x, this.row1_y, this.cells[0].GetOriginX(), this.cells[0].GetOriginY(), 2, ref out_of_bounds)) {
                throw new InvalidStateException();
            }
            break;
        default:
            throw new InvalidStateException();
        }
    }

    internal void SetActiveSlot(int current_cell) {
        if (current_cell >= 0 && current_cell <= 3) {
            // Selecting the slot already active does nothing, so no callback fires.
            if (current_cell != this.active_slot) {
                // Highlight work only happens once cells exist; without them the value is still
                // stored and listeners are still notified.
                if (this.cells[0] != null && (this.active_slot >= 0 && this.active_slot <= 3)) { this.HighlightActiveSlot(); }
                this.active_slot = current_cell;
                if (this.cells[0] != null) {
                    this.HighlightActiveSlot();
                    this.needs_redraw = true;
                    // The host is asked to refresh only when no Show lock is open, the surface is
                    // visible, the host is active and construction has finished; the same test
                    // guards the SetHitTarget calls below.
                    if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
                }
                this.NotifySlotChanged();
            }
        }
        else {
            // -1 or any other out-of-range value is accepted only when allow_no_slot is set;
            // clearing notifies listeners even if no slot was active.
            if (!this.allow_no_slot) { throw new InvalidArgumentException(); }
            if (this.cells[0] != null && (this.active_slot >= 0 && this.active_slot <= 3)) {
                this.HighlightActiveSlot();
                this.needs_redraw = true;
                if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
            }
            this.active_slot = -1;
            this.NotifySlotChanged();
        }
    }
    /// <summary>Sets the MapArea position.</summary>
    public void SetLocation(System.Drawing.Point position) {
        this.position = position;
        this.needs_redraw = true;
        // Position is in host coordinates; the true flag passed here and by SetLeft/SetTop
        // accompanies geometry changes, while content and state changes pass false.
        if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) {
            ((IClickable)this.host).SetHitTarget(this, true);
        }
    }

    /// <summary>Sets the MapArea size.</summary>
    public void SetSize(System.Drawing.Size size) {
        // Brackets both setters in its own Show/Arrange so the Arrange calls inside SetLeft and
        // SetTop leave the count above zero; from 0 the count goes 1, 2, 1, 2, 1, and only the
        // final Arrange reaches 0 and rebuilds the buffer once for the new size.
        if (size.Width != this.Width() || size.Height != this.Height()) {
            this.Show();
            this.SetLeft(size.Width);
            this.SetTop(size.Height);
            this.Arrange();
        }
    }

    /// <summary>Sets the MapArea width.</summary>
    public void SetLeft(int width) {
        // Sets the width; values below 1 throw, and an unchanged width returns without marking a
        // redraw.
        if (width < 1) { throw new InvalidArgumentException(); }
        if (width != this.size.Width) {
            // The inner Show/Arrange makes a standalone call rebuild the buffer at Arrange, since
            // the new width no longer matches it.
            this.Show();
            this.size = new System.Drawing.Size(width, this.size.Height);
            this.needs_redraw = true;
            this.Arrange();
            if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, true); }
        }
    }

    /// <summary>Sets the MapArea height.</summary>
    public void SetTop(int height) {
        // Sets the height under the same rules as SetLeft sets the width.
        if (height < 1) { throw new InvalidArgumentException(); }
        if (height != this.size.Height) {
            this.Show();
            this.size = new System.Drawing.Size(this.size.Width, height);
            this.needs_redraw = true;
            this.Arrange();
            if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, true); }
        }
    }

    /// <summary>Gets the MapArea parent.</summary>
    public System.Windows.Forms.Control GetHostControl() {
        return this.host;
    }

    /// <summary>Creates the in-buffer MapArea image.</summary>
    private void RebuildBuffer() {
        int cell_width_new = 0, cell_height_new = 0;

        // A first build only allocates the buffer at the current size; no cells are laid out on
        // this path.
        if (this.buffer == null) {
            this.buffer = global::PooledBitmap.CreateWithFormat(9U, this.Width(), this.Height(), this.map_key);
        }
        else {
            // Nothing happens when the buffer already has the element's size.
            if (this.buffer.GetOriginX() != this.Width() || this.buffer.GetOriginY() != this.Height()) {
                if (this.frames[0] != null) {
                    // Resizing changes the grid, so the cell size and the column and row offsets
                    // are recomputed from the new buffer size before any cell is rebuilt.
                    this.buffer.ResizeAndFill(9U, this.Width(), this.Height(), this.map_key);

                    if (!this.frames[0].TryDispatchSixRefsFlag(this.buffer.GetOriginX(), this.buffer.GetOriginY(), ref cell_width_new, ref cell_height_new, ref this.column0_x, ref this.column1_x, ref this.row0_y, ref this.row1_y, false)) { throw new InvalidStateException(); }

                    // cells[0] being the frame itself means the frames were used unscaled at the
                    // old cell size.
                    if (this.cells[0] == this.frames[0]) {
                        // The MapArea painter is the cells array, so recreate the cells array
                        if (this.frames[0].GetOriginX() != cell_width_new || this.frames[0].GetOriginY() != cell_height_new) {
                            for (int i = 0; i < this.frames.Length; i++) {
                                if (this.spare_cells[i] != null) {
                                    this.cells[i] = this.spare_cells[i];
                                    this.spare_cells[i] = null;
                                    if (!this.frames[i].StampMasked(4U, this.cells[i] as PooledBitmap, cell_width_new, cell_height_new)) { throw new InvalidStateException(); }
                                }
                                else {
                                    this.cells[i] = this.frames[i].Contrast(4U, cell_width_new, cell_height_new);
                                    if (this.cells[i] == null) { throw new InvalidStateException(); }
                                }
                            }
                        }
                        // Recombines all four cells into the resized buffer, then reapplies the
                        // highlight on the active slot.
                        this.buffer.CombineFour(this.cells[0], this.cells[1], this.cells[2], this.cells[3], true, this.map_key);

                        if (this.active_slot >= 0 && this.active_slot <= 3) { this.HighlightActiveSlot(); }
                        this.needs_redraw = true;
                        if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
                    }
                    else {
                        // Cells were scaled buffers: if the frames now match the cell size
                        // exactly, the scaled buffers move to spare_cells and the frames are used
                        // directly; otherwise the existing scaled buffers are restamped at the new
                        // size.
                        if (this.frames[0].GetOriginX() == cell_width_new && this.frames[0].GetOriginY() == cell_height_new) {
                            for (int i = 0; i < this.frames.Length; i++) {
                                this.spare_cells[i] = this.cells[i];
                                this.cells[i] = this.frames[i];
                            }
                        }
                        else {
                            for (int i = 0; i < this.frames.Length; i++) {
                                if (!this.frames[i].StampMasked(4U, this.cells[i] as PooledBitmap, cell_width_new, cell_height_new)) { throw new InvalidStateException(); }
                            }
                        }
                        this.buffer.CombineFour(this.cells[0], this.cells[1], this.cells[2], this.cells[3], true, this.map_key);

                        if (this.active_slot >= 0 && this.active_slot <= 3) { this.HighlightActiveSlot(); }
                        this.needs_redraw = true;
                        if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
                    }
                }
                else {
                    // No painter, cells not defined
                    this.buffer.ResizeAndFill(9U, this.Width(), this.Height(), this.map_key);
                    // Without frames the buffer is only resized and filled; there are no cells to
                    // combine and no slot to highlight.
                    this.needs_redraw = true;
                    if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
                }
            }
        }
    }

    /// <summary>Gets the MapArea width.</summary>
    public int Width() {
        return this.size.Width;
    }

    /// <summary>Gets the MapArea height.</summary>
    public int Height() {
        return this.size.Height;
    }

    /// <summary>Gets a value that indicates if the MapArea is visible.</summary>
    public bool IsPressed() {
        // Reports the visible field, which ContainsPoint, the hit tests and drawing all require.
        return this.visible;
    }
    /// <summary>Shows the MapArea map.</summary>
    public void Deactivate() {
        // Sets the surface visible; repeated calls do nothing.
        if (!this.visible) {
            this.visible = true;
            this.needs_redraw = true;
            if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
        }
    }

    /// <summary>Hides the MapArea map.</summary>
    public void Reset() {
        if (this.visible) {
            this.visible = false;
            this.needs_redraw = true;
            // The visibility test is left out because visible has just become false, so hiding
            // still reaches the host under the remaining conditions.
            if (this.lock_count == 0 && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
        }
    }
    /// <summary>Toggles MapArea visibility.</summary>
    public void Activate() {
        if (!this.visible) { this.Deactivate(); }
        else { this.Reset(); }
    }

    /// <summary>Sets MapArea visibility.</summary>
    public void SetEnabled(bool on_off) {
        // true shows through Deactivate and false hides through Reset.
        if (on_off) { this.Deactivate(); } else { this.Reset(); }
    }

    public bool IsEnabled() {
        // Enabled state and activity come from the host, cast to IControlElement, not from this
        // surface's own fields.
        return (this.host as IControlElement).IsEnabled();
    }

    public bool IsActive() {
        return (this.host as IControlElement).IsActive();
    }

    /// <summary>Gets a value that indicates if the MapArea is enabled.</summary>
    public bool IsDragging() {
        // Reports the surface's own enabled field; IsHit and IsOver require both this and the
        // host's IsEnabled before selecting a slot.
        return this.enabled;
    }

    /// <summary>Enables the MapArea.</summary>
    public void BeginDrag() {
        // Sets the enabled field; repeated calls do nothing.
        if (!this.enabled) {
            this.enabled = true;
            this.needs_redraw = true;
            if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
        }
    }

    /// <summary>Disables the MapArea.</summary>
    public void EndDrag() {
        if (this.enabled) {
            this.enabled = false;
            this.needs_redraw = true;
            if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
        }
    }

    /// <summary>Toggles MapArea enabled.</summary>
    public void Collapse() {
        if (!this.enabled) { this.BeginDrag(); }
        else { this.EndDrag(); }
    }

    /// <summary>Sets MapArea enabled.</summary>
    public void SetVisible(bool on_off) {
        // true enables through BeginDrag and false disables through EndDrag.
        if (on_off) { this.BeginDrag(); }
        else { this.EndDrag(); }
    }

    /// <summary>
    /// The point is in host coordinates; points on the right or bottom edge fall outside, as
    /// Rectangle.Contains excludes them, and a hidden surface or inactive host contains nothing.
    /// </summary>
    internal bool ContainsPoint(System.Drawing.Point position) {
        // To determine whether the position button is over the MapArea
        if (new System.Drawing.Rectangle(this.position.X, this.position.Y, this.size.Width, this.size.Height).Contains(position)) {
            if (this.IsPressed() && this.IsActive()) { return true; }
            else { return false; }
        }
        else { return false; }
    }


    /// <summary>
    /// Takes coordinates relative to the surface's top-left corner. The right column or bottom row
    /// is chosen by comparing with column1_x and row1_y, then the point must fall inside that
    /// cell's extent, so gaps around cells select nothing. With column0_x 2, column1_x 52, row0_y
    /// 2, row1_y 52 and 48 by 48 cells, (60,10) selects slot 1, while (51,10) is left of column1_x
    /// but past 2 + 48, so nothing changes.
    /// </summary>
    private void SelectSlotAt(int x, int y) {
        if (x < 0 || x >= this.Width()) { throw new InvalidArgumentException(); }
        if (y < 0 || y >= this.Height()) { throw new InvalidArgumentException(); }

        // Without cells there is no grid, so the call is ignored.
        if (this.cells[0] != null) {
            if (x >= this.column1_x) {
                if (y >= this.row1_y) {
                    if (x < this.column1_x + this.cells[0].GetOriginX() && y < this.row1_y + this.cells[0].GetOriginY()) { this.SetActiveSlot(3); }
                }
                else {
                    if (y >= this.row0_y && x < this.column1_x + this.cells[0].GetOriginX() && y < this.row0_y + this.cells[0].GetOriginY()) { this.SetActiveSlot(1); }
                }
            }
            else {
                if (x >= this.column0_x) {
                    if (y >= this.row1_y) {
                        if (x < this.column0_x + this.cells[0].GetOriginX() && y < this.row1_y + this.cells[0].GetOriginY()) { this.SetActiveSlot(2); }
                    }
                    else {
                        if (y >= this.row0_y && x < this.column0_x + this.cells[0].GetOriginX() && y < this.row0_y + this.cells[0].GetOriginY()) { this.SetActiveSlot(0); }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true for any point inside a visible surface of an active host, even when the surface
    /// is disabled or busy and no slot changes.
    /// </summary>
    public bool IsHit(System.Drawing.Point position) {
        int x_absolute = 0, y_absolute = 0;
        bool window_locked = false;

        // To determine whether the position button is over the MapArea
        if (new System.Drawing.Rectangle(this.position.X, this.position.Y, this.size.Width, this.size.Height).Contains(position)) {
            if (this.IsPressed() && this.IsActive()) {
                // To determine whether the position button is over the MapArea cell
                if (this.IsDragging() && this.IsEnabled()) {
                    if (this.busy_count == 0 || this.track_while_busy) {
                        // To lock the window
                        if (this.clipped && this.GetHostControl() != null && this.owning_panel == null) { this.owning_panel = CollapsiblePanel.FindOwningPanel((IControlElement)this.host); }
                        if (this.clipped) { CollapsiblePanel.RouteActivation(this.host, ref window_locked); }

                        // Converts from host to surface coordinates, which Rectangle.Contains
                        // above keeps within SelectSlotAt's accepted range.
                        x_absolute = position.X - this.Location().X;
                        y_absolute = position.Y - this.Location().Y;

                        this.SelectSlotAt(x_absolute, y_absolute);
                    }
                }
                return true;
            }
            else { return false; }
        }
        else { return false; }
    }

    public bool IsOver(System.Drawing.Point position) {
        int x_absolute = 0, y_absolute = 0;

        // To determine whether the position button is over the MapArea
        if (new System.Drawing.Rectangle(this.position.X, this.position.Y, this.size.Width, this.size.Height).Contains(position)) {
            if (this.IsPressed() && this.IsActive()) {
                // To determine whether the position button is over the MapArea cell
                if (this.IsDragging() && this.IsEnabled()) {
                    // Same gate as IsHit: selection is skipped while busy unless track_while_busy
                    // is set.
                    if (this.busy_count == 0 || this.track_while_busy) {
                        x_absolute = position.X - this.Location().X;
                        y_absolute = position.Y - this.Location().Y;

                        this.SelectSlotAt(x_absolute, y_absolute);
                    }
                }
                return true;
            }
            else { return false; }
        }
        else { return false; }
    }

    public void Draw(System.Drawing.Graphics device, System.Drawing.Rectangle rect) {
        // Paints only when unlocked, visible, the host active and the given rectangle overlapping
        // the surface bounds.
        if (this.lock_count == 0 && this.IsPressed() && this.IsActive() && rect.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(this.position.X, this.position.Y), this.size))) { this.PaintBuffer(device, rect); }
    }

    private void PaintBuffer(System.Drawing.Graphics device, System.Drawing.Rectangle rect) {
        if (this.lock_count == 0 && this.IsPressed() && this.IsActive()) {
            // needs_redraw is cleared before painting and a missing buffer is built here on first
            // draw; a null device still goes through both steps but paints nothing.
            this.needs_redraw = false;
            if (this.buffer == null) { this.RebuildBuffer(); }
            if (device != null) {
                this.buffer.PaintTo(device, this.Location().X, this.Location().Y);
            }
        }
    }

    /// <summary>Loads the cells array.</summary>
    internal void SetFrames(PixelBuffer[] cells) {
        PixelBuffer[] cells_copy = null;
        bool painter_remove = false; bool painter_change = true;

        // Input counts as a removal when it is null or any of its four entries is null or differs
        // in size from entry 0; a wrong length throws instead.
        if (cells != null) {
            if (cells.Length != this.frames.Length) { throw new InvalidArgumentException(); }
            painter_remove = false;
            for (int i = 0; i < this.frames.Length; i++) {
                if (cells[i] == null) { painter_remove = true; break; }
                else {
                    if (i > 0) {
                        if (cells[0].GetOriginX() != cells[i].GetOriginX() || cells[0].GetOriginY() != cells[i].GetOriginY()) { painter_remove = true; break; }
                    }
                }
            }
        }
        else { painter_remove = true; }

        // Removal clears stored frames through ReplaceFrames(null); with none stored there is
        // nothing to do.
        if (painter_remove) {
            if (this.frames[0] != null) {
                this.ReplaceFrames(null);
            }
            return;
        }

        if (this.frames[0] != null) {  // Exists a previous cells painter
            painter_change = true;
            for (int i = 0; i < this.frames.Length; i++) {
                // When every stored frame reports IsCompatibleWith its counterpart, the call
                // returns without change.
                if (!this.frames[i].IsCompatibleWith(cells[i])) { painter_change = false; break; }
            }
            if (painter_change) { return; }

            // Queue the painter change
            cells_copy = new PixelBuffer[this.frames.Length];
            // The caller's buffers are not stored: each is passed through Desaturate(4U) and the
            // results are handed to ReplaceFrames. If any result is null, those already made are
            // disposed and null is passed, which removes the current frames.
            for (int i = 0; i < this.frames.Length; i++) {
                cells_copy[i] = cells[i].Desaturate(4U);

                if (cells_copy[i] == null) {
                    for (int j = 0; j < i; j++) { cells_copy[j].Dispose(); cells_copy[j] = null; }
                    cells_copy = null; break;
                }
            }
            this.ReplaceFrames(cells_copy);
        }
        else {
            // With no stored frames there is nothing to compare, so the transformed set is
            // installed directly.
            cells_copy = new PixelBuffer[this.frames.Length];
            for (int i = 0; i < this.frames.Length; i++) {
                cells_copy[i] = cells[i].Desaturate(4U);

                if (cells_copy[i] == null) {
                    for (int j = 0; j < i; j++) { cells_copy[j].Dispose(); cells_copy[j] = null; }
                    cells_copy = null; break;
                }
            }
            this.ReplaceFrames(cells_copy);
        }
    }

    /// <summary>Loads the cells array.</summary>
    internal void ReplaceFrames(PixelBuffer[] cells) {
        // Takes over the entries of the given array: each is either disposed or moved into frames,
        // and its place in the caller's array is set to null.
        int cell_width_new = 0, cell_height_new = 0;
        bool painter_changed = false;
        bool painter_remove = false; bool painter_change = true;
        bool painter_same_metrics = false;

        if (cells != null) {
            if (cells.Length != this.frames.Length) { throw new InvalidArgumentException(); }
            painter_remove = false;
            for (int i = 0; i < this.frames.Length; i++) {
                if (cells[i] == null) { painter_remove = true; break; }
                else {
                    if (i > 0) {
                        if (cells[0].GetOriginX() != cells[i].GetOriginX() || cells[0].GetOriginY() != cells[i].GetOriginY()) { painter_remove = true; break; }
                    }
                }
            }
            // An invalid set is disposed entirely and then handled as a removal.
            if (painter_remove) { for (int i = 0; i < this.frames.Length; i++) { if (cells[i] != null) { cells[i].Dispose(); cells[i] = null; } } }
        }
        else { painter_remove = true; }

        // The buffer must exist before cell sizes can be derived from its dimensions.
        if (this.buffer == null) { this.RebuildBuffer(); }
        if (this.frames[0] != null) {  // Exists a previous cells painter
            painter_changed = true;

            if (!painter_remove) {
                painter_change = true;
                // Compatible slots keep their stored frame and cell and the new buffer is
                // disposed; if every slot is compatible nothing else changes. One compatible slot
                // is enough to reuse the current cell size and only swap the other slots.
                for (int i = 0; i < this.frames.Length; i++) {
                    if (!this.frames[i].IsCompatibleWith(cells[i])) { painter_change = false; }
                    else { cells[i].Dispose(); cells[i] = null; painter_same_metrics = true; }
                }
                if (painter_change) { return; }   // No painter change required: the same <cells>
            }


            if (!painter_same_metrics) {
                // With no compatible slot, new frames of the same size as the old ones still reuse
                // the cell size; it is read from cells[0] here because the loop below clears
                // cells.
                if (!painter_remove && this.frames[0].GetOriginX() == cells[0].GetOriginX() && this.frames[0].GetOriginY() == cells[0].GetOriginY()) {
                    painter_same_metrics = true;
                    cell_width_new = this.cells[0].GetOriginX();
                    cell_height_new = this.cells[0].GetOriginY();
                }

                // Releases every slot: a cell that is the frame itself is dropped, a scaled cell
                // is kept in spare_cells for reuse, and the old frame is disposed; on removal this
                // leaves frames and cells empty.
                for (int i = 0; i < this.frames.Length; i++) {
                    if (this.cells[i] == this.frames[i]) { this.cells[i] = null; }
                    else {
                        this.spare_cells[i] = this.cells[i];
                        this.cells[i] = null;
                    }

                    this.frames[i].Dispose();
                    this.frames[i] = null;
                }
            }
            else {   // The same metrics
                cell_width_new = this.cells[0].GetOriginX();
                cell_height_new = this.cells[0].GetOriginY();

                // Only slots receiving a new frame are released; compatible slots keep their old
                // frame and cell.
                for (int i = 0; i < this.frames.Length; i++) {
                    if (cells[i] != null) {
                        if (this.cells[i] == this.frames[i]) { this.cells[i] = null; }
                        else {
                            this.spare_cells[i] = this.cells[i];
                            this.cells[i] = null;
                        }

                        this.frames[i].Dispose();
                        this.frames[i] = null;
                    }
                }
            }
        }
        else {  // No previous cells painter
            // Removing when nothing is stored leaves the buffer untouched.
            if (painter_remove) { return; }
            painter_changed = false;
        }

        if (!painter_remove) {
            // To calculate the cells width and height
            if (!painter_same_metrics && !cells[0].TryDispatchSixRefsFlag(this.buffer.GetOriginX(), this.buffer.GetOriginY(), ref cell_width_new, ref cell_height_new, ref this.column0_x, ref this.column1_x, ref this.row0_y, ref this.row1_y, false)) { throw new InvalidStateException(); }

            for (int i = 0; i < this.frames.Length; i++) {
                if (cells[i] != null) {
                    this.frames[i] = cells[i];
                    cells[i] = null;

                    // A frame that already has the cell size is combined as is; others get a
                    // scaled buffer, reusing a spare when one exists.
                    if (this.frames[i].GetOriginX() == cell_width_new && this.frames[i].GetOriginY() == cell_height_new) {
                        this.cells[i] = this.frames[i];
                    }
                    else {
                        if (this.spare_cells[i] != null) {
                            this.cells[i] = this.spare_cells[i];
                            this.spare_cells[i] = null;
                            if (!this.frames[i].StampMasked(4U, this.cells[i] as PooledBitmap, cell_width_new, cell_height_new)) { throw new InvalidStateException(); }
                        }
                        else {
                            this.cells[i] = this.frames[i].Contrast(4U, cell_width_new, cell_height_new);
                            if (this.cells[i] == null) { throw new InvalidStateException(); }
                        }
                    }
                }
            }

            // The true flag is passed only when stored frames were replaced by ones of a different
            // size; same-size replacements and first-time installs pass false.
            if (painter_changed && !painter_same_metrics) { this.buffer.CombineFour(this.cells[0], this.cells[1], this.cells[2], this.cells[3], true, this.map_key); }
            else { this.buffer.CombineFour(this.cells[0], this.cells[1], this.cells[2], this.cells[3], false, this.map_key); }
            if (this.active_slot >= 0 && this.active_slot <= 3) { this.HighlightActiveSlot(); }
            this.needs_redraw = true;
            if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
        }
        else {
            // On removal the buffer is reset at its full size instead of being combined, and no
            // slot highlight is drawn.
            this.buffer.TryInvokeWithIntsAndFlags(this.Width(), this.Height(), true, this.map_key);
            this.needs_redraw = true;
            if (this.lock_count == 0 && this.visible && this.IsActive() && !this.initializing) { ((IClickable)this.host).SetHitTarget(this, false); }
        }
    }

    internal bool HasFrames() {
        // frames[0] stands for the whole set, since frames are installed and cleared four at a
        // time.
        if (this.frames[0] != null) { return true; }
        else { return false; }
    }

    /// <summary>Locks the MapArea.</summary>
    public void Show() {
        // Each call must be matched by one Arrange; while the count is above zero, changes only
        // set needs_redraw.
        this.lock_count++;
    }

    /// <summary>Unlocks the MapArea.</summary>
    public void Arrange() {
        this.lock_count--;
        // Arrange without a matching Show throws.
        if (this.lock_count < 0) { throw new InvalidStateException(); }

        // When the last lock is released with a pending change, a missing or wrongly sized buffer
        // is rebuilt; otherwise the host is asked to refresh if the surface is visible and the
        // host active.
        if (this.lock_count == 0 && this.needs_redraw && !this.initializing) {
            // Update the image in buffer
            if (this.buffer == null || this.buffer.GetOriginX() != this.Width() || this.buffer.GetOriginY() != this.Height()) { this.RebuildBuffer(); }
            else {
                if (this.visible && this.IsActive()) { ((IClickable)this.host).SetHitTarget(this, false); }
            }
        }
    }

    public void SetParent(IControlElement target) {
        // A surface takes no children; any call throws.
        throw new InvalidStateException();
    }

    public void SetBackColor(System.Drawing.Color color) {
    }

    public int GetKind() {
        // Returns the current Show/Arrange nesting depth.
        return this.lock_count;
    }

    public bool IsLocked() {
        // True only when the surface sits at the host origin (0,0).
        System.Drawing.Point position = this.Location();
        if (position.X == 0) {
            if (this.Location().Y == 0) { return true; }
        }
        return false;
    }
    public bool IsReadOnly() {
        // Same test as IsLocked.
        System.Drawing.Point position = this.Location();
        if (position.X == 0) {
            if (this.Location().Y == 0) { return true; }
        }
        return false;
    }

    public void Update() {
        // Nested calls only count up; the cursor is saved and replaced by the wait cursor on the
        // first one, so two Update calls need two Repaint calls before the saved cursor returns.
        this.busy_count++;
        if (this.busy_count == 1) {
            this.saved_cursor = this.cursor;
            this.cursor = AppEnvironment.WaitCursor;
        }
    }
    public void Repaint() {
        this.busy_count--;
        // Repaint without a matching Update throws.
        if (this.busy_count < 0) { throw new InvalidStateException(); }
        if (this.busy_count == 0) {
            this.cursor = this.saved_cursor;
        }
    }

    public System.Windows.Forms.Cursor GetCursor() {
        // While busy, callers see the cursor that will be restored rather than the wait cursor.
        if (this.cursor == AppEnvironment.WaitCursor) { return this.saved_cursor; }
        else { return this.cursor; }
    }

    public void SetCursor(System.Windows.Forms.Cursor cursor) {
        // The cursor reference
        if (cursor == null) { throw new InvalidArgumentException(); }
        else {
            // Null and the wait cursor itself are rejected, so only Update can switch to the wait
            // cursor.
            if (cursor == AppEnvironment.WaitCursor) { throw new InvalidArgumentException(); }
            // The mouse cursor
            else {
                // While busy, the new cursor is stored as the one to restore, and the wait cursor
                // stays shown.
                if (this.cursor == AppEnvironment.WaitCursor) { this.saved_cursor = cursor; }
                else { this.cursor = cursor; }
            }
        }
    }

    public int GetLayer() {
        // Returns the Update/Repaint nesting depth.
        return this.busy_count;
    }
}
