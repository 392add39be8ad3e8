/// <summary>
/// Shows a grid of fifteen equally sized pixel buffers, three columns by five rows, on a drawing
/// surface inside a host control, and lets the user pick one cell with the mouse. ApplyCells,
/// called directly or from SetCells, takes over the buffers, works out the layout with w3, keeps a
/// scaled version of each buffer and draws them all with adh. RebuildSurface does the same again
/// when the size changes, and InvertSelectedCell marks the selected cell. Setters set needsRedraw
/// and ask the owner to repaint through L1 only when no BeginUpdate is open, the owner is shown,
/// construction has finished and, except in Hide, the surface is visible. EndUpdate then flushes
/// the pending work. Mouse handlers turn owner coordinates into local ones, SelectCellAt maps them
/// to a cell index, and SelectCell applies it and notifies listeners through the click dispatcher
/// and the change handler; every instance is also recorded in a static, lock-guarded registry.
/// </summary>
internal sealed class ViewportSurface : ControlBase, IRenderable, IHostContainer {
    /// <summary>
    /// A flags value of zero. The flags given at creation are passed unchanged to agx, N1, adh and
    /// adn whenever the surface is built or redrawn.
    /// </summary>
    public const uint NoFlags = 0u;
    /// <summary>
    /// Signature of the callback that RaiseSelectionChanged invokes, with this surface as its
    /// argument, after the selection changes.
    /// </summary>
    public delegate void ChangeHandler(ViewportSurface sender);
    /// <summary>
    /// Created on first need from the owner, and only when useClickDispatcher is set. While it
    /// stays null, RaiseSelectionChanged notifies nobody.
    /// </summary>
    private ClickDispatcher clickDispatcher;
    /// <summary>
    /// When true, mouse input still changes the selection while busyDepth is above zero.
    /// </summary>
    private bool allowInputWhileBusy;
    /// <summary>
    /// Set by every change that alters what is drawn and cleared by Render. EndUpdate rebuilds the
    /// surface or asks for a repaint only while it is set.
    /// </summary>
    private bool needsRedraw;
    /// <summary>
    /// Nesting depth of PushBusy and PopBusy. While it is non-zero, mouse input is ignored unless
    /// allowInputWhileBusy is set.
    /// </summary>
    private int busyDepth;
    private ViewportSurface.ChangeHandler changeHandler;
    /// <summary>
    /// Created by RebuildSurface, so it is still null right after construction. Render draws
    /// nothing until it exists.
    /// </summary>
    private Surface surface;
    private uint flags;
    /// <summary>
    /// The host given at creation. It is cast to Control here, to IHostContainer for the shown and
    /// active queries, and to ControlHost for repaint requests, so the host must be all three.
    /// </summary>
    private System.Windows.Forms.Control owner;
    /// <summary>
    /// Nesting depth of BeginUpdate and EndUpdate. While it is above zero, no repaint is requested
    /// and Paint draws nothing.
    /// </summary>
    private int suspendCount;
    /// <summary>
    /// Left edges of the three grid columns in local pixels, written by w3 through ref parameters.
    /// SelectCellAt relies on column0X &lt; column1X &lt; column2X.
    /// </summary>
    private int column0X;
    private int column1X;
    private int column2X;
    /// <summary>
    /// Top edges of the five grid rows in local pixels, also written by w3. SelectCellAt relies on
    /// them increasing from row0Y to row4Y.
    /// </summary>
    private int row0Y;
    private int row1Y;
    private int row2Y;
    private int row3Y;
    private int row4Y;
    /// <summary>
    /// Index of the selected cell, computed as row * 3 + column, so it runs from 0 to 14; -1 means
    /// nothing is selected. It starts at 0, so cell 0 is marked as soon as cells are applied.
    /// </summary>
    private int selectedIndex;
    /// <summary>
    /// When set, SelectCell with an index outside 0..14 clears the selection instead of throwing
    /// IndexFault.
    /// </summary>
    private bool allowDeselect;
    /// <summary>
    /// Guards the instances array. Register spins on due until it gets a non-zero token, and
    /// releases the lock with duf.
    /// </summary>
    private static SpinLock registryLock;
    /// <summary>
    /// Registry of every constructed surface; a null entry is a free slot.
    /// </summary>
    private static ViewportSurface[] instances;
    
    static ViewportSurface() {
        ViewportSurface.registryLock = new SpinLock();
        instances = new ViewportSurface[1024];
        int index = 0;
        while (index < (int)ViewportSurface.instances.Length) {
            // Entries are nulled explicitly because Register treats null as a free slot.
            ViewportSurface.instances[index] = null;
            index++;
        }
    }
    
    /// <summary>
    /// Creates an enabled, visible surface with no change handler, and with the click dispatcher in
    /// use.
    /// </summary>
    internal static ViewportSurface CreateDefault(IHostContainer host, uint flags, System.Drawing.Point location, System.Drawing.Size size) {
        return ViewportSurface.CreateInternal((IHostContainer)host, flags, location, size, null, true, true, true);
    }
    
    /// <summary>
    /// Same as CreateDefault, but the handler is called after each selection change.
    /// </summary>
    internal static ViewportSurface CreateWithCallback(IHostContainer host, uint flags, System.Drawing.Point location, System.Drawing.Size size, ViewportSurface.ChangeHandler handler) {
        return ViewportSurface.CreateInternal((IHostContainer)host, flags, location, size, handler, true, true, true);
    }
    
    /// <summary>
    /// Same as CreateWithCallback, but the caller chooses the initial enabled state.
    /// </summary>
    internal static ViewportSurface CreateWithHitTest(IHostContainer host, uint flags, System.Drawing.Point location, System.Drawing.Size size, ViewportSurface.ChangeHandler handler, bool enabled) {
        return ViewportSurface.CreateInternal((IHostContainer)host, flags, location, size, handler, enabled, true, true);
    }
    
    /// <summary>
    /// Same as CreateWithHitTest, but the caller also chooses the initial visibility. The click
    /// dispatcher is still always used.
    /// </summary>
    internal static ViewportSurface CreateWithOptions(IHostContainer host, uint flags, System.Drawing.Point location, System.Drawing.Size size, ViewportSurface.ChangeHandler handler, bool enabled, bool visible) {
        return ViewportSurface.CreateInternal((IHostContainer)host, flags, location, size, handler, enabled, visible, true);
    }
    
    /// <summary>
    /// The single construction path for every Create method. A null host throws IndexFault before
    /// anything is built.
    /// </summary>
    internal static ViewportSurface CreateInternal(IHostContainer host, uint flags, System.Drawing.Point location, System.Drawing.Size size, ViewportSurface.ChangeHandler handler, bool enabled, bool visible, bool useClickDispatcher) {
        ViewportSurface created = null;
        if (host == null) {
            throw new IndexFault();
        }
        created = new ViewportSurface(host, flags, location, size, handler, enabled, visible, useClickDispatcher);
        // The surface is already constructed and registered when it is handed to the host's
        // RejectChild, so it stays in the registry whatever RejectChild does.
        host.RejectChild((IHostContainer)created);
        return created;
    }
    
    /// <summary>
    /// Turns on the click dispatcher for this surface. When false, selection changes raise no
    /// notification.
    /// </summary>
    private bool useClickDispatcher = true;
    /// <summary>
    /// The cursor to restore when the last PopBusy runs. While busy, SetCursor writes here instead
    /// of to activeCursor.
    /// </summary>
    private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;
    /// <summary>
    /// The cursor currently in effect. PushBusy swaps in ProgramHost.BlankCursor, and GetCursor and
    /// SetCursor compare against that value to tell whether the surface is busy.
    /// </summary>
    private System.Windows.Forms.Cursor activeCursor = System.Windows.Forms.Cursors.Default;
    /// <summary>
    /// True until the constructor finishes. While it is set, no repaint is requested and EndUpdate
    /// does not build the surface.
    /// </summary>
    private bool constructing = true;
    private bool visible = true;
    private System.Drawing.Size size = new System.Drawing.Size();
    private bool enabled = true;
    /// <summary>
    /// The buffers as supplied, one per grid cell. All fifteen are filled or all are null, so entry
    /// 0 stands for the whole set.
    /// </summary>
    private PixelBuffer[] cells = new PixelBuffer[15];
    /// <summary>
    /// The buffers sized to the cell size computed by w3. An entry is the same object as its cells
    /// entry when no scaling is needed. InvertSelectedCell and SelectCellAt use entry 0's size as
    /// the size of every cell.
    /// </summary>
    private PixelBuffer[] scaledCells = new PixelBuffer[15];
    /// <summary>
    /// Scaled buffers that have left scaledCells, kept per slot so a later rescale can redraw into
    /// them with E1 instead of allocating through r1.
    /// </summary>
    private PixelBuffer[] spareCells = new PixelBuffer[15];
    private System.Drawing.Point location = new System.Drawing.Point();
    
    /// <summary>
    /// The constructor is wrapped in BeginUpdate and EndUpdate so the setters only set needsRedraw.
    /// Because constructing is still true, EndUpdate neither builds the surface nor asks for a
    /// repaint.
    /// </summary>
    private ViewportSurface(IHostContainer host, uint flags, System.Drawing.Point location, System.Drawing.Size size, ViewportSurface.ChangeHandler handler, bool enabled, bool visible, bool useClickDispatcher) : base() {
        this.BeginUpdate();
        this.changeHandler = handler;
        this.owner = (System.Windows.Forms.Control)host;
        this.flags = flags;
        this.useClickDispatcher = useClickDispatcher;
        // size starts at 1x1, so any other requested size counts as a change and passes the
        // minimum-of-1 checks in SetWidth and SetHeight.
        this.size = new System.Drawing.Size(1, 1);
        this.SetLocation(location);
        this.SetSize(size);
        // visible and enabled already default to true, so true arguments change nothing here.
        // False arguments go through Disable and Hide.
        this.SetEnabled(enabled);
        this.SetVisible(visible);
        this.EndUpdate();
        // constructing is cleared only after registration. From then on, setters may ask the owner
        // to repaint.
        ViewportSurface.Register(this);
        this.constructing = false;
    }
    
    /// <summary>
    /// Puts the instance in the first free registry slot, growing the array when it is full. A null
    /// instance throws IndexFault before the lock is taken. Exceptions inside the try, including
    /// the LimitFault for an instance that is already present, are caught; the lock is released and
    /// the call ends without an error reaching the caller.
    /// </summary>
    private static void Register(ViewportSurface instance) {
        int token = 0;
        ViewportSurface[] previous = null;
        if (instance == null) {
            throw new IndexFault();
        }
        try {
            do {
                // Repeats until due hands back a non-zero token. The token stays 0 while nothing
                // is held, which the catch uses to decide whether to release.
                ViewportSurface.registryLock.due(ref token);
            } while (token == 0);
            int checkIndex = 0;
            // A full scan for the same reference runs before inserting, so one instance never
            // occupies two slots.
            while (checkIndex < (int)ViewportSurface.instances.Length) {
                if ((object)ViewportSurface.instances[checkIndex] == (object)instance) {
                    throw new LimitFault();
                }
                checkIndex++;
            }
            int slotIndex = 0;
            while (slotIndex < (int)ViewportSurface.instances.Length) {
                if (ViewportSurface.instances[slotIndex] == null) {
                    ViewportSurface.instances[slotIndex] = instance;
                    // The lock is released here before returning. The duf at the end covers only
                    // the path that grows the array.
                    ViewportSurface.registryLock.duf(token);
                    return;
                } else {
                    slotIndex++;
                }
            }
            // Every slot is taken, so the entries are moved into an array 1024 slots longer, the
            // old array is cleared, and the instance goes in the first new slot. Example: with
            // 1024 entries, the new array has 2048 slots and the instance lands at index 1024.
            previous = ViewportSurface.instances;
            ViewportSurface.instances = new ViewportSurface[(int)previous.Length + 1024];
            int copyIndex = 0;
            while (copyIndex < (int)previous.Length) {
                ViewportSurface.instances[copyIndex] = previous[copyIndex];
                previous[copyIndex] = null;
                copyIndex++;
            }
            ViewportSurface.instances[(int)previous.Length] = instance;
            int clearIndex = (int)previous.Length + 1;
            while (clearIndex < (int)ViewportSurface.instances.Length) {
                ViewportSurface.instances[clearIndex] = null;
                clearIndex++;
            }
            previous = null;
            ViewportSurface.registryLock.duf(token);
        } catch (System.Exception) {
            if (token != 0) {
                ViewportSurface.registryLock.duf(token);
            }
        }
    }
    
    public System.Drawing.Point GetLocation() {
        return this.location;
    }
    
    /// <summary>
    /// The index must be below the cell count of 15, or IndexFault is thrown. An empty slot yields
    /// null; otherwise the stored buffer is passed through o1(8u), and that result is what the
    /// caller gets.
    /// </summary>
    internal PixelBuffer GetCell(uint index) {
        if ((long)index >= (long)((ulong)this.cells.Length)) {
            throw new IndexFault();
        }
        if (this.cells[(int)index] == null) {
            return null;
        }
        return this.cells[(int)index].o1(8u);
    }
    
    public System.Drawing.Size GetSize() {
        return this.size;
    }
    
    internal int GetSelectedIndex() {
        return this.selectedIndex;
    }
    
    /// <summary>
    /// Notifies listeners only when a click dispatcher exists. The dispatcher is created here on
    /// first use if enabled, then J3 runs, the change handler is called, and ChangeNotifier.C is
    /// given the owner, in that order.
    /// </summary>
    private void RaiseSelectionChanged() {
        if (this.useClickDispatcher && this.GetOwner() != null && this.clickDispatcher == null) {
            this.clickDispatcher = ClickDispatcher.M((IHostContainer)this.owner);
        }
        if (this.clickDispatcher != null) {
            this.clickDispatcher.J3();
            if (this.changeHandler != null) {
                this.changeHandler((ViewportSurface)this);
            }
            ChangeNotifier.C((IHostContainer)this.owner);
        }
    }
    
    /// <summary>
    /// Calls c3 with mode 2 over the rectangle of the selected cell, at column selectedIndex % 3
    /// and row selectedIndex / 3, with the size of scaledCells[0]. Example: index 7 uses column1X
    /// and row2Y. It needs surface and scaledCells[0] to exist. A false return or an index outside
    /// 0..14 throws LimitFault.
    /// </summary>
    private void InvertSelectedCell() {
        bool changed = false;
        switch (this.selectedIndex) {
        case 0:
            if (!this.surface.c3(this.column0X, this.row0Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 1:
            if (!this.surface.c3(this.column1X, this.row0Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 2:
            if (!this.surface.c3(this.column2X, this.row0Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 3:
            if (!this.surface.c3(this.column0X, this.row1Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 4:
            if (!this.surface.c3(this.column1X, this.row1Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 5:
            if (!this.surface.c3(this.column2X, this.row1Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 6:
            if (!this.surface.c3(this.column0X, this.row2Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 7:
            if (!this.surface.c3(this.column1X, this.row2Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 8:
            if (!this.surface.c3(this.column2X, this.row2Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 9:
            if (!this.surface.c3(this.column0X, this.row3Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 10:
            if (!this.surface.c3(this.column1X, this.row3Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 11:
            if (!this.surface.c3(this.column2X, this.row3Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 12:
            if (!this.surface.c3(this.column0X, this.row4Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 13:
            if (!this.surface.c3(this.column1X, this.row4Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        case 14:
            if (!this.surface.c3(this.column2X, this.row4Y, this.scaledCells[0].acl(), this.scaledCells[0].acm(), 2, ref changed)) {
                throw new LimitFault();
            }
            break;
        default:
            throw new LimitFault();
        }
    }
    
    /// <summary>
    /// An index in 0..14 moves the selection. When scaled cells exist, the mark is taken off the
    /// old cell and put on the new one, and a repaint is requested; listeners are notified even
    /// when no cells are loaded. Selecting the current index does nothing. An index outside the
    /// range clears the selection only when allowDeselect is set; otherwise IndexFault is thrown.
    /// </summary>
    internal void SelectCell(int index) {
        if (index >= 0 && index <= 14) {
            if (index != this.selectedIndex) {
                // The old index is checked because it is -1 after a deselect, and then there is no
                // mark to remove.
                if (this.scaledCells[0] != null && this.selectedIndex >= 0 && this.selectedIndex <= 14) {
                    this.InvertSelectedCell();
                }
                this.selectedIndex = index;
                if (this.scaledCells[0] != null) {
                    this.InvertSelectedCell();
                    this.needsRedraw = true;
                    // The repaint guard requires no open update, a visible surface, a shown owner
                    // and finished construction. The same guard recurs after most state changes in
                    // this class.
                    if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                        ((ControlHost)this.owner).L1(this, false);
                    }
                }
                this.RaiseSelectionChanged();
            }
        } else {
            // This clearing path notifies listeners even when nothing was selected before.
            if (this.allowDeselect) {
                if (this.scaledCells[0] != null && this.selectedIndex >= 0 && this.selectedIndex <= 14) {
                    this.InvertSelectedCell();
                    this.needsRedraw = true;
                    if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                        ((ControlHost)this.owner).L1(this, false);
                    }
                }
                this.selectedIndex = -1;
                this.RaiseSelectionChanged();
                return;
            }
            throw new IndexFault();
        }
    }
    
    /// <summary>
    /// Only stores the position and asks for a repaint; the surface is not rebuilt, because Render
    /// uses location only as the drawing offset. L1 gets true here, as it does for size changes.
    /// </summary>
    public void SetLocation(System.Drawing.Point point) {
        this.location = point;
        this.needsRedraw = true;
        if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
            ((ControlHost)this.owner).L1(this, true);
        }
    }
    
    /// <summary>
    /// Both dimensions are set inside one update bracket, so the nested EndUpdate calls in SetWidth
    /// and SetHeight cannot rebuild. The EndUpdate that brings the count to zero rebuilds once for
    /// the final size. Example: going from 200x100 to 300x150 with no outer bracket calls
    /// RebuildSurface once, not twice.
    /// </summary>
    public void SetSize(System.Drawing.Size newSize) {
        if (newSize.Width != this.GetWidth() || newSize.Height != this.GetHeight()) {
            this.BeginUpdate();
            this.SetWidth(newSize.Width);
            this.SetHeight(newSize.Height);
            this.EndUpdate();
        }
    }
    
    /// <summary>
    /// The width must be at least 1, or IndexFault is thrown. The inner bracket lets EndUpdate
    /// rebuild the surface for the new width when no outer bracket is open; after that, the owner
    /// is asked to repaint with true.
    /// </summary>
    public void SetWidth(int width) {
        if (width < 1) {
            throw new IndexFault();
        }
        if (width != this.size.Width) {
            this.BeginUpdate();
            this.size = new System.Drawing.Size(width, this.size.Height);
            this.needsRedraw = true;
            this.EndUpdate();
            if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                ((ControlHost)this.owner).L1(this, true);
            }
        }
    }
    
    /// <summary>
    /// Same as SetWidth, for the height. A value below 1 throws IndexFault, and an unchanged height
    /// does nothing.
    /// </summary>
    public void SetHeight(int height) {
        if (height < 1) {
            throw new IndexFault();
        }
        if (height != this.size.Height) {
            this.BeginUpdate();
            this.size = new System.Drawing.Size(this.size.Width, height);
            this.needsRedraw = true;
            this.EndUpdate();
            if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                ((ControlHost)this.owner).L1(this, true);
            }
        }
    }
    
    public System.Windows.Forms.Control GetOwner() {
        return this.owner;
    }
    
    /// <summary>
    /// On the first call, creates the surface at the current size with nothing drawn on it. Later
    /// calls act only when the surface size differs from size. Then N1 resizes the surface and,
    /// when cells are loaded, w3 recomputes the cell size and grid edges. The scaled buffers are
    /// brought to that cell size, all fifteen are drawn with adh, and the selection mark is applied
    /// again.
    /// </summary>
    private void RebuildSurface() {
        int scaledWidth = 0;
        int scaledHeight = 0;
        if (this.surface == null) {
            this.surface = Surface.agx(9u, this.GetWidth(), this.GetHeight(), this.flags);
        } else {
            if (this.surface.acl() != this.GetWidth() || this.surface.acm() != this.GetHeight()) {
                if (this.cells[0] != null) {
                    this.surface.N1(9u, this.GetWidth(), this.GetHeight(), this.flags);
                    // w3 runs on the first cell only, because SetCells and ApplyCells make all
                    // fifteen the same size. It writes the cell size into scaledWidth and
                    // scaledHeight, and the grid edges into the column and row fields.
                    if (!this.cells[0].w3(this.surface.acl(), this.surface.acm(), ref scaledWidth, ref scaledHeight, ref this.column0X, ref this.column1X, ref this.column2X, ref this.row0Y, ref this.row1Y, ref this.row2Y, ref this.row3Y, ref this.row4Y, false)) {
                        throw new LimitFault();
                    }
                    // scaledCells[0] being the same object as cells[0] means the cells have been
                    // shown at their own size until now.
                    if ((object)this.scaledCells[0] == (object)this.cells[0]) {
                        // New scaled buffers are needed only when the computed cell size differs
                        // from the cells' own size. A spare from an earlier layout is redrawn with
                        // E1; otherwise r1 makes a new one, and either failing throws LimitFault.
                        if (this.cells[0].acl() != scaledWidth || this.cells[0].acm() != scaledHeight) {
                            int scaleIndex = 0;
                            while (scaleIndex < (int)this.cells.Length) {
                                if (this.spareCells[scaleIndex] != null) {
                                    this.scaledCells[scaleIndex] = this.spareCells[scaleIndex];
                                    this.spareCells[scaleIndex] = null;
                                    if (!this.cells[scaleIndex].E1(8u, this.scaledCells[scaleIndex] as Surface, scaledWidth, scaledHeight)) {
                                        throw new LimitFault();
                                    }
                                } else {
                                    this.scaledCells[scaleIndex] = this.cells[scaleIndex].r1(8u, scaledWidth, scaledHeight);
                                    if (this.scaledCells[scaleIndex] == null) {
                                        throw new LimitFault();
                                    }
                                }
                                scaleIndex++;
                            }
                        }
                        // Draws all fifteen scaled cells. The selection mark is then applied once
                        // without being removed first, and SelectCell later takes it off by
                        // repeating the same call.
                        this.surface.adh(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4], this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10], this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], true, this.flags);
                        if (this.selectedIndex >= 0 && this.selectedIndex <= 14) {
                            this.InvertSelectedCell();
                        }
                        this.needsRedraw = true;
                        if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                            ((ControlHost)this.owner).L1(this, false);
                        }
                    } else {
                        // The cells already have separate scaled buffers. If the new cell size
                        // equals the cells' own size, the scaled buffers move to spareCells and
                        // the cells are used directly; otherwise each scaled buffer is redrawn at
                        // the new size with E1. An unchanged scaled size skips both steps.
                        if (scaledWidth != this.scaledCells[0].acl() || scaledHeight != this.scaledCells[0].acm()) {
                            if (this.cells[0].acl() == scaledWidth && this.cells[0].acm() == scaledHeight) {
                                int swapIndex = 0;
                                while (swapIndex < (int)this.cells.Length) {
                                    this.spareCells[swapIndex] = this.scaledCells[swapIndex];
                                    this.scaledCells[swapIndex] = this.cells[swapIndex];
                                    swapIndex++;
                                }
                            } else {
                                int rescaleIndex = 0;
                                while (rescaleIndex < (int)this.cells.Length) {
                                    if (!this.cells[rescaleIndex].E1(8u, this.scaledCells[rescaleIndex] as Surface, scaledWidth, scaledHeight)) {
                                        throw new LimitFault();
                                    }
                                    rescaleIndex++;
                                }
                            }
                        }
                        this.surface.adh(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4], this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10], this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], true, this.flags);
                        if (this.selectedIndex >= 0 && this.selectedIndex <= 14) {
                            this.InvertSelectedCell();
                        }
                        this.needsRedraw = true;
                        if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                            ((ControlHost)this.owner).L1(this, false);
                        }
                    }
                } else {
                    // With no cells loaded, the surface is only resized and a repaint is
                    // requested.
                    this.surface.N1(9u, this.GetWidth(), this.GetHeight(), this.flags);
                    this.needsRedraw = true;
                    if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                        ((ControlHost)this.owner).L1(this, false);
                    }
                }
            }
        }
    }
    
    public int GetWidth() {
        return this.size.Width;
    }
    
    public int GetHeight() {
        return this.size.Height;
    }
    
    public bool IsVisible() {
        return this.visible;
    }
    
    public void Show() {
        if (!this.visible) {
            this.visible = true;
            this.needsRedraw = true;
            if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                ((ControlHost)this.owner).L1(this, false);
            }
        }
    }
    
    public void Hide() {
        if (this.visible) {
            this.visible = false;
            this.needsRedraw = true;
            // visible was just cleared, so the guard leaves that check out; with it, the owner
            // would never be told about the hide.
            if (this.suspendCount == 0 && this.IsOwnerShown() && !this.constructing) {
                ((ControlHost)this.owner).L1(this, false);
            }
        }
    }
    
    public void ToggleVisible() {
        if (!this.visible) {
            this.Show();
        } else {
            this.Hide();
        }
    }
    
    public void SetVisible(bool value) {
        if (value) {
            this.Show();
        } else {
            this.Hide();
        }
    }
    
    public bool IsOwnerActive() {
        return ((IHostContainer)this.owner).IsOwnerActive();
    }
    
    public bool IsOwnerShown() {
        return ((IHostContainer)this.owner).IsOwnerShown();
    }
    
    public bool IsEnabled() {
        return this.enabled;
    }
    
    public void Enable() {
        if (!this.enabled) {
            this.enabled = true;
            this.needsRedraw = true;
            if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                ((ControlHost)this.owner).L1(this, false);
            }
        }
    }
    
    public void Disable() {
        if (this.enabled) {
            this.enabled = false;
            this.needsRedraw = true;
            if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                ((ControlHost)this.owner).L1(this, false);
            }
        }
    }
    
    public void ToggleEnabled() {
        if (!this.enabled) {
            this.Enable();
        } else {
            this.Disable();
        }
    }
    
    public void SetEnabled(bool value) {
        if (value) {
            this.Enable();
        } else {
            this.Disable();
        }
    }
    
    /// <summary>
    /// The point is in the owner's coordinates, and Rectangle.Contains excludes the right and
    /// bottom edges. Example: at (10,10) with size 20x20, (29,29) is inside and (30,10) is not. A
    /// hidden surface or a hidden owner gives false.
    /// </summary>
    internal bool ContainsPoint(System.Drawing.Point point) {
        System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height);
        if (bounds.Contains(point)) {
            if (this.IsVisible() && this.IsOwnerShown()) {
                return true;
            }
            return false;
        }
        return false;
    }
    
    /// <summary>
    /// x and y are local to the surface and must lie within its size, or IndexFault is thrown. The
    /// column is the rightmost one whose left edge is at or before x, and the row is the lowest one
    /// whose top edge is at or above y. Cell row * 3 + column is selected only if the point also
    /// falls within that cell's width and height. Example: with column edges 4, 40 and 76 and a
    /// cell width of 32, x = 50 hits column 1, while x = 74 falls in the gap and selects nothing.
    /// </summary>
    private void SelectCellAt(int x, int y) {
        if (x < 0 || x >= this.GetWidth()) {
            throw new IndexFault();
        }
        if (y < 0 || y >= this.GetHeight()) {
            throw new IndexFault();
        }
        if (this.scaledCells[0] != null) {
            if (x >= this.column2X) {
                if (y >= this.row4Y) {
                    if (x < this.column2X + this.scaledCells[0].acl() && y < this.row4Y + this.scaledCells[0].acm()) {
                        this.SelectCell(14);
                    }
                } else {
                    if (y >= this.row3Y) {
                        if (x < this.column2X + this.scaledCells[0].acl() && y < this.row3Y + this.scaledCells[0].acm()) {
                            this.SelectCell(11);
                        }
                    } else {
                        if (y >= this.row2Y) {
                            if (x < this.column2X + this.scaledCells[0].acl() && y < this.row2Y + this.scaledCells[0].acm()) {
                                this.SelectCell(8);
                            }
                        } else {
                            if (y >= this.row1Y) {
                                if (x < this.column2X + this.scaledCells[0].acl() && y < this.row1Y + this.scaledCells[0].acm()) {
                                    this.SelectCell(5);
                                }
                            } else {
                                if (y >= this.row0Y) {
                                    if (x < this.column2X + this.scaledCells[0].acl() && y < this.row0Y + this.scaledCells[0].acm()) {
                                        this.SelectCell(2);
                                    }
                                }
                            }
                        }
                    }
                }
            } else {
                if (x >= this.column1X) {
                    if (y >= this.row4Y) {
                        if (x < this.column1X + this.scaledCells[0].acl() && y < this.row4Y + this.scaledCells[0].acm()) {
                            this.SelectCell(13);
                        }
                    } else {
                        if (y >= this.row3Y) {
                            if (x < this.column1X + this.scaledCells[0].acl() && y < this.row3Y + this.scaledCells[0].acm()) {
                                this.SelectCell(10);
                            }
                        } else {
                            if (y >= this.row2Y) {
                                if (x < this.column1X + this.scaledCells[0].acl() && y < this.row2Y + this.scaledCells[0].acm()) {
                                    this.SelectCell(7);
                                }
                            } else {
                                if (y >= this.row1Y) {
                                    if (x < this.column1X + this.scaledCells[0].acl() && y < this.row1Y + this.scaledCells[0].acm()) {
                                        this.SelectCell(4);
                                    }
                                } else {
                                    if (y >= this.row0Y) {
                                        if (x < this.column1X + this.scaledCells[0].acl() && y < this.row0Y + this.scaledCells[0].acm()) {
                                            this.SelectCell(1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                } else {
                    if (x >= this.column0X) {
                        if (y >= this.row4Y) {
                            if (x < this.column0X + this.scaledCells[0].acl() && y < this.row4Y + this.scaledCells[0].acm()) {
                                this.SelectCell(12);
                            }
                        } else {
                            if (y >= this.row3Y) {
                                if (x < this.column0X + this.scaledCells[0].acl() && y < this.row3Y + this.scaledCells[0].acm()) {
                                    this.SelectCell(9);
                                }
                            } else {
                                if (y >= this.row2Y) {
                                    if (x < this.column0X + this.scaledCells[0].acl() && y < this.row2Y + this.scaledCells[0].acm()) {
                                        this.SelectCell(6);
                                    }
                                } else {
                                    if (y >= this.row1Y) {
                                        if (x < this.column0X + this.scaledCells[0].acl() && y < this.row1Y + this.scaledCells[0].acm()) {
                                            this.SelectCell(3);
                                        }
                                    } else {
                                        if (y >= this.row0Y) {
                                            if (x < this.column0X + this.scaledCells[0].acl() && y < this.row0Y + this.scaledCells[0].acm()) {
                                                this.SelectCell(0);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Returns true for any point inside the bounds while the surface and its owner are shown, even
    /// when the surface is disabled, the owner is inactive or the surface is busy. In those cases
    /// the click counts as handled but changes nothing. Otherwise the dispatcher is created if
    /// needed, ClickDispatcher.L is called, and the point is made local before SelectCellAt.
    /// </summary>
    public bool HandleMouseDown(System.Drawing.Point point) {
        System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height);
        bool dispatched = false;
        if (bounds.Contains(point)) {
            if (this.IsVisible() && this.IsOwnerShown()) {
                if (this.IsEnabled() && this.IsOwnerActive()) {
                    if (this.busyDepth == 0 || this.allowInputWhileBusy) {
                        if (this.useClickDispatcher && this.GetOwner() != null && this.clickDispatcher == null) {
                            this.clickDispatcher = ClickDispatcher.M((IHostContainer)this.owner);
                        }
                        if (this.useClickDispatcher) {
                            ClickDispatcher.L(this.owner, ref dispatched);
                        }
                        // Bounds.Contains has already put the local point within the size, so
                        // SelectCellAt's range checks never throw from here.
                        int cellX = point.X - this.GetLocation().X;
                        int cellY = point.Y - this.GetLocation().Y;
                        this.SelectCellAt(cellX, cellY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }
    
    /// <summary>
    /// Same checks and return value as HandleMouseDown, but a move over a cell selects it directly,
    /// with no ClickDispatcher call.
    /// </summary>
    public bool HandleMouseMove(System.Drawing.Point point) {
        System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height);
        if (bounds.Contains(point)) {
            if (this.IsVisible() && this.IsOwnerShown()) {
                if (this.IsEnabled() && this.IsOwnerActive()) {
                    if (this.busyDepth == 0 || this.allowInputWhileBusy) {
                        int cellX = point.X - this.GetLocation().X;
                        int cellY = point.Y - this.GetLocation().Y;
                        this.SelectCellAt(cellX, cellY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }
    
    /// <summary>
    /// Draws only when no update is open, the surface and its owner are shown, and the clip
    /// rectangle overlaps the surface's bounds.
    /// </summary>
    public void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        if (this.suspendCount == 0 && this.IsVisible() && this.IsOwnerShown()) {
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(new System.Drawing.Point(this.location.X, this.location.Y), this.size);
            if (clip.IntersectsWith(bounds)) {
                this.Render(graphics, clip);
            }
        }
    }
    
    /// <summary>
    /// needsRedraw is cleared even while surface is still null, so a pending redraw counts as done
    /// once Paint gets here.
    /// </summary>
    private void Render(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        if (this.suspendCount == 0 && this.IsVisible() && this.IsOwnerShown()) {
            this.needsRedraw = false;
            if (graphics != null && this.surface != null) {
                this.surface.x4(graphics, this.GetLocation().X, this.GetLocation().Y);
            }
        }
    }
    
    /// <summary>
    /// A wrong length throws IndexFault. A null array, a null entry, or an entry whose size differs
    /// from entry 0 clears any loaded cells instead. When every entry matches the loaded cell by
    /// adr, nothing happens. Otherwise each entry is passed through o1(8u) into a separate array
    /// for ApplyCells, so newCells itself is never written to.
    /// </summary>
    internal void SetCells(PixelBuffer[] newCells) {
        PixelBuffer[] copies = null;
        bool invalid = false;
        bool allSame = true;
        if (newCells != null) {
            if ((int)newCells.Length != (int)this.cells.Length) {
                throw new IndexFault();
            }
            invalid = false;
            int checkIndex = 0;
            while (checkIndex < (int)this.cells.Length) {
                if (newCells[checkIndex] == null) {
                    invalid = true;
                    break;
                }
                if (checkIndex > 0) {
                    // Every entry must match entry 0 in acl and acm, the values compared elsewhere
                    // with width and height, so all fifteen cells share one size.
                    if (newCells[0].acl() != newCells[checkIndex].acl() || newCells[0].acm() != newCells[checkIndex].acm()) {
                        invalid = true;
                        break;
                    }
                }
                checkIndex++;
            }
        } else {
            invalid = true;
        }
        if (invalid) {
            if (this.cells[0] != null) {
                this.ApplyCells((PixelBuffer[])null);
            }
            return;
        }
        if (this.cells[0] != null) {
            allSame = true;
            int compareIndex = 0;
            while (compareIndex < (int)this.cells.Length) {
                // Stops at the first pair adr rejects. When all fifteen pass, the loaded set is
                // kept as it is.
                if (!this.cells[compareIndex].adr(newCells[compareIndex])) {
                    allSame = false;
                    break;
                } else {
                    compareIndex++;
                }
            }
            if (allSame) {
                return;
            }
            copies = new PixelBuffer[this.cells.Length];
            int copyIndex = 0;
            while (copyIndex < (int)this.cells.Length) {
                copies[copyIndex] = newCells[copyIndex].o1(8u);
                // A null from o1 abandons the whole set: earlier results are disposed and null is
                // passed on, which clears the cells rather than loading part of them.
                if (copies[copyIndex] == null) {
                    int cleanupIndex = 0;
                    while (cleanupIndex < copyIndex) {
                        copies[cleanupIndex].Dispose();
                        copies[cleanupIndex] = null;
                        cleanupIndex++;
                    }
                    copies = null;
                    break;
                } else {
                    copyIndex++;
                }
            }
            this.ApplyCells(copies);
        } else {
            // No cells are loaded yet, so there is nothing to compare against and every entry goes
            // straight through o1.
            copies = new PixelBuffer[this.cells.Length];
            int copyIndex = 0;
            while (copyIndex < (int)this.cells.Length) {
                copies[copyIndex] = newCells[copyIndex].o1(8u);
                if (copies[copyIndex] == null) {
                    int cleanupIndex = 0;
                    while (cleanupIndex < copyIndex) {
                        copies[cleanupIndex].Dispose();
                        copies[cleanupIndex] = null;
                        cleanupIndex++;
                    }
                    copies = null;
                    break;
                } else {
                    copyIndex++;
                }
            }
            this.ApplyCells(copies);
        }
    }
    
    /// <summary>
    /// On normal completion, every entry of newCells is either moved into cells, with its slot set
    /// to null, or disposed, so callers must not use those buffers afterwards. A wrong length
    /// throws IndexFault. Null input, or a set with a null entry or mixed sizes, clears the grid.
    /// Valid input replaces only the cells that differ by adr, keeps the current layout when the
    /// cell size is unchanged, and otherwise recomputes it with w3 before redrawing.
    /// </summary>
    internal void ApplyCells(PixelBuffer[] newCells) {
        int scaledWidth = 0;
        int scaledHeight = 0;
        bool hadCells = false;
        bool invalid = false;
        bool allSame = true;
        bool reused = false;
        if (newCells != null) {
            if ((int)newCells.Length != (int)this.cells.Length) {
                throw new IndexFault();
            }
            invalid = false;
            int checkIndex = 0;
            while (checkIndex < (int)this.cells.Length) {
                if (newCells[checkIndex] == null) {
                    invalid = true;
                    break;
                }
                if (checkIndex > 0) {
                    if (newCells[0].acl() != newCells[checkIndex].acl() || newCells[0].acm() != newCells[checkIndex].acm()) {
                        invalid = true;
                        break;
                    }
                }
                checkIndex++;
            }
            // Invalid sets are disposed at once, and the method goes on to clear any loaded cells.
            if (invalid) {
                int disposeIndex = 0;
                while (disposeIndex < (int)this.cells.Length) {
                    if (newCells[disposeIndex] != null) {
                        newCells[disposeIndex].Dispose();
                        newCells[disposeIndex] = null;
                    }
                    disposeIndex++;
                }
            }
        } else {
            invalid = true;
        }
        // The surface must exist before w3, adh and adn are used below; RebuildSurface creates it
        // at the current size.
        if (this.surface == null) {
            this.RebuildSurface();
        }
        if (this.cells[0] != null) {
            hadCells = true;
            if (!invalid) {
                allSame = true;
                int compareIndex = 0;
                while (compareIndex < (int)this.cells.Length) {
                    // A matching slot keeps its loaded buffer: the incoming one is disposed and
                    // its slot set to null, which later marks that slot as unchanged. If all
                    // fifteen match, the method returns with every input disposed.
                    if (!this.cells[compareIndex].adr(newCells[compareIndex])) {
                        allSame = false;
                    } else {
                        newCells[compareIndex].Dispose();
                        newCells[compareIndex] = null;
                        reused = true;
                    }
                    compareIndex++;
                }
                if (allSame) {
                    return;
                }
            }
            // No slot matched, or the input is invalid, so every loaded cell is released. When the
            // new cells are the same size as the old ones, the scaled size and grid edges are kept
            // and w3 is skipped. Example: replacing 32x32 cells with other 32x32 cells keeps the
            // layout, while 48x48 cells get a new one.
            if (!reused) {
                if (!invalid && this.cells[0].acl() == newCells[0].acl() && this.cells[0].acm() == newCells[0].acm()) {
                    reused = true;
                    scaledWidth = this.scaledCells[0].acl();
                    scaledHeight = this.scaledCells[0].acm();
                }
                int releaseIndex = 0;
                while (releaseIndex < (int)this.cells.Length) {
                    // A scaled entry that is the cell itself is dropped along with it. A separate
                    // scaled buffer moves to spareCells so a later step can redraw into it with
                    // E1.
                    if ((object)this.scaledCells[releaseIndex] == (object)this.cells[releaseIndex]) {
                        this.scaledCells[releaseIndex] = null;
                    } else {
                        this.spareCells[releaseIndex] = this.scaledCells[releaseIndex];
                        this.scaledCells[releaseIndex] = null;
                    }
                    this.cells[releaseIndex].Dispose();
                    this.cells[releaseIndex] = null;
                    releaseIndex++;
                }
            } else {
                // Some slots matched, so the layout is kept, and only slots with a non-null
                // incoming buffer release their old cell.
                scaledWidth = this.scaledCells[0].acl();
                scaledHeight = this.scaledCells[0].acm();
                int releaseIndex = 0;
                while (releaseIndex < (int)this.cells.Length) {
                    if (newCells[releaseIndex] != null) {
                        if ((object)this.scaledCells[releaseIndex] == (object)this.cells[releaseIndex]) {
                            this.scaledCells[releaseIndex] = null;
                        } else {
                            this.spareCells[releaseIndex] = this.scaledCells[releaseIndex];
                            this.scaledCells[releaseIndex] = null;
                        }
                        this.cells[releaseIndex].Dispose();
                        this.cells[releaseIndex] = null;
                    }
                    releaseIndex++;
                }
            }
        } else {
            // Nothing is loaded and nothing valid arrived, so the surface is left as it is.
            if (invalid) {
                return;
            }
            hadCells = false;
        }
        if (!invalid) {
            // Computes the cell size and grid edges from the surface size, unless the layout is
            // being kept.
            if (!reused && !newCells[0].w3(this.surface.acl(), this.surface.acm(), ref scaledWidth, ref scaledHeight, ref this.column0X, ref this.column1X, ref this.column2X, ref this.row0Y, ref this.row1Y, ref this.row2Y, ref this.row3Y, ref this.row4Y, false)) {
                throw new LimitFault();
            }
            int assignIndex = 0;
            while (assignIndex < (int)this.cells.Length) {
                if (newCells[assignIndex] != null) {
                    this.cells[assignIndex] = newCells[assignIndex];
                    newCells[assignIndex] = null;
                    // A new cell already at the layout size serves as its own scaled version.
                    // Otherwise a spare buffer is redrawn with E1 or a new one is made with r1,
                    // and a failure throws LimitFault.
                    if (this.cells[assignIndex].acl() == scaledWidth && this.cells[assignIndex].acm() == scaledHeight) {
                        this.scaledCells[assignIndex] = this.cells[assignIndex];
                    } else if (this.spareCells[assignIndex] != null) {
                        this.scaledCells[assignIndex] = this.spareCells[assignIndex];
                        this.spareCells[assignIndex] = null;
                        if (!this.cells[assignIndex].E1(8u, this.scaledCells[assignIndex] as Surface, scaledWidth, scaledHeight)) {
                            throw new LimitFault();
                        }
                    } else {
                        this.scaledCells[assignIndex] = this.cells[assignIndex].r1(8u, scaledWidth, scaledHeight);
                        if (this.scaledCells[assignIndex] == null) {
                            throw new LimitFault();
                        }
                    }
                }
                assignIndex++;
            }
            // adh gets true when every cell was replaced under a new layout, and false when the
            // layout was kept or no cells were loaded before.
            if (hadCells && !reused) {
                this.surface.adh(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4], this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10], this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], true, this.flags);
            } else {
                this.surface.adh(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4], this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10], this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], false, this.flags);
            }
            if (this.selectedIndex >= 0 && this.selectedIndex <= 14) {
                this.InvertSelectedCell();
            }
            this.needsRedraw = true;
            if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                ((ControlHost)this.owner).L1(this, false);
            }
        } else {
            // Invalid input clears the surface at the current size with adn; selectedIndex is left
            // unchanged.
            this.surface.adn(this.GetWidth(), this.GetHeight(), true, this.flags);
            this.needsRedraw = true;
            if (this.suspendCount == 0 && this.visible && this.IsOwnerShown() && !this.constructing) {
                ((ControlHost)this.owner).L1(this, false);
            }
        }
    }
    
    /// <summary>
    /// cells is filled or emptied as a whole, so entry 0 tells whether cells are loaded.
    /// </summary>
    internal bool HasCells() {
        if (this.cells[0] != null) {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Calls nest, and each one must be paired with an EndUpdate.
    /// </summary>
    public void BeginUpdate() {
        this.suspendCount++;
    }
    
    /// <summary>
    /// Going below zero throws LimitFault. When the last bracket closes with a redraw pending and
    /// construction done, a missing or wrongly sized surface is rebuilt; otherwise the owner is
    /// asked to repaint if the surface is visible and the owner is shown. Example: after two
    /// BeginUpdate calls and a SetWidth, the rebuild waits for the second EndUpdate.
    /// </summary>
    public void EndUpdate() {
        this.suspendCount--;
        if (this.suspendCount < 0) {
            throw new LimitFault();
        }
        if (this.suspendCount == 0 && this.needsRedraw && !this.constructing) {
            if (this.surface == null || this.surface.acl() != this.GetWidth() || this.surface.acm() != this.GetHeight()) {
                this.RebuildSurface();
            } else {
                if (this.visible && this.IsOwnerShown()) {
                    ((ControlHost)this.owner).L1(this, false);
                }
            }
        }
    }
    
    /// <summary>
    /// A viewport surface cannot host children, so any call throws LimitFault.
    /// </summary>
    public void RejectChild(IHostContainer child) {
        throw new LimitFault();
    }
    
    public void SetBackColor(System.Drawing.Color color) {
    }
    
    public int GetSuspendCount() {
        return this.suspendCount;
    }
    
    /// <summary>
    /// True only when the location is (0, 0).
    /// </summary>
    public bool IsAtOrigin() {
        System.Drawing.Point current = this.GetLocation();
        if (current.X == 0) {
            if (this.GetLocation().Y == 0) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Same test as IsAtOrigin.
    /// </summary>
    public bool IsAtZeroPoint() {
        System.Drawing.Point current = this.GetLocation();
        if (current.X == 0) {
            if (this.GetLocation().Y == 0) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Only the outermost call swaps the cursor, so the saved cursor is the one in use before the
    /// busy period began. Example: push, push, pop leaves the blank cursor in place, and the second
    /// pop restores the saved one.
    /// </summary>
    public void PushBusy() {
        this.busyDepth++;
        if (this.busyDepth == 1) {
            this.savedCursor = this.activeCursor;
            this.activeCursor = ProgramHost.BlankCursor;
        }
    }
    
    /// <summary>
    /// Going below zero throws LimitFault. At depth zero the saved cursor is restored, including
    /// any cursor set through SetCursor while busy.
    /// </summary>
    public void PopBusy() {
        this.busyDepth--;
        if (this.busyDepth < 0) {
            throw new LimitFault();
        }
        if (this.busyDepth == 0) {
            this.activeCursor = this.savedCursor;
        }
    }
    
    /// <summary>
    /// While busy, the saved cursor is reported instead of the blank one, so callers see the cursor
    /// that returns after PopBusy.
    /// </summary>
    public System.Windows.Forms.Cursor GetCursor() {
        if (this.activeCursor == ProgramHost.BlankCursor) {
            return this.savedCursor;
        }
        return this.activeCursor;
    }
    
    /// <summary>
    /// Null and ProgramHost.BlankCursor are rejected with IndexFault, because the blank cursor is
    /// how the busy state is recognised. While busy, the new cursor is stored as the one to restore
    /// and takes effect at the last PopBusy.
    /// </summary>
    public void SetCursor(System.Windows.Forms.Cursor cursor) {
        if (cursor == (System.Windows.Forms.Cursor)null) {
            throw new IndexFault();
        }
        if (cursor == ProgramHost.BlankCursor) {
            throw new IndexFault();
        }
        if (this.activeCursor == ProgramHost.BlankCursor) {
            this.savedCursor = cursor;
        } else {
            this.activeCursor = cursor;
        }
    }
    
    public int GetBusyDepth() {
        return this.busyDepth;
    }
}
