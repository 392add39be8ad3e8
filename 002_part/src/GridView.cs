/*
 * Shows an 18-cell picture grid, three columns by six rows, on a surface bitmap owned by the view,
 * and tracks one highlighted cell. SetTiles and ReplaceTiles install equally sized tiles. A layout
 * call on the first tile sets the tile size and cell positions for the surface size, and tiles are
 * scaled when needed and composed onto the surface. Setters mark needsRedraw and, outside a
 * Show/Arrange batch, ask the host to redraw through SetHitTarget. IsHit and IsOver map a point to
 * a cell for SetActiveIndex, and a static registry records each constructed view.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal sealed class GridView : ControlBase, IPointerTarget, IControlElement
{
    
    /// <summary>
    /// NotifyChanged invokes this with the view after the active cell changes, and only once an
    /// owning panel has been found.
    /// </summary>
    public delegate void LayoutChangedHandler(GridView view);

    
    public const uint DefaultFlags = 0u;

    
    /// <summary>
    /// NotifyChanged or IsHit look this panel up lazily while handlesClicks is set. It stays null
    /// when no panel is found, and then the layout handler is never called.
    /// </summary>
    private CollapsiblePanel clickDispatcher;

    
    /// <summary>
    /// When set, IsHit and IsOver still pick cells while cursorLockDepth is above zero.
    /// </summary>
    private bool allowWhileLocked;

    
    /// <summary>
    /// Every visual change sets this, and only Render clears it. Arrange reads it to decide whether
    /// the end of a batch must rebuild the surface or ask the host to redraw.
    /// </summary>
    private bool needsRedraw;

    
    /// <summary>
    /// Counts Update calls not yet matched by Repaint. While it is above zero the wait cursor is
    /// current, and pointer hits do not reach HitTest unless allowWhileLocked is set.
    /// </summary>
    private int cursorLockDepth;

    
    /// <summary>
    /// When false, NotifyChanged never looks up a panel, so neither the panel nor the layout
    /// handler hears of index changes, and IsHit skips activation routing.
    /// </summary>
    private bool handlesClicks = true;

    
    private LayoutChangedHandler layoutChanged;

    
    /// <summary>
    /// The cursor to restore when the last Repaint closes a lock. GetCursor also reports it during
    /// a lock.
    /// </summary>
    private Cursor savedCursor = Cursors.Default;

    
    /// <summary>
    /// The cursor in effect. It is the wait cursor while cursorLockDepth is above zero.
    /// </summary>
    private Cursor currentCursor = Cursors.Default;

    
    /// <summary>
    /// The composed bitmap that Render paints. UpdateSurface creates it on first need with 9u at
    /// the view size. Its GetOriginX and GetOriginY give its width and height, which Arrange and
    /// UpdateSurface compare with size.
    /// </summary>
    private PooledBitmap surface;

    
    /// <summary>
    /// Passed unchanged to every surface creation, resize and compose call.
    /// </summary>
    private uint flags;

    
    /// <summary>
    /// The container given to Create. The code casts it to Control, IControlElement and IClickable,
    /// so it must derive from Control and implement both interfaces, or the cast throws
    /// InvalidCastException.
    /// </summary>
    private Control host;

    
    /// <summary>
    /// True from the start of the constructor until registration is done. While it is set, every
    /// host notification and Arrange's rebuild step are skipped.
    /// </summary>
    private bool isConstructing = true;

    
    /// <summary>
    /// The incoming tiles at their own size, owned by the view. They are loaded and cleared as a
    /// full set of 18, so a non-null slot 0 means all are present.
    /// </summary>
    private PixelBuffer[] tiles = new PixelBuffer[18];

    
    /// <summary>
    /// The buffers actually composed onto the surface, at the computed tile size. Each slot is
    /// either the same object as the matching tiles slot, when the sizes already agree, or a
    /// separately scaled buffer.
    /// </summary>
    private PixelBuffer[] scaledTiles = new PixelBuffer[18];

    
    /// <summary>
    /// Scaled buffers that are no longer in use. A later rescale can StampMasked into them instead
    /// of allocating a new one through Contrast.
    /// </summary>
    private PixelBuffer[] spareTiles = new PixelBuffer[18];

    
    /// <summary>
    /// Counts open Show calls. While it is above zero, setters only mark needsRedraw, and the
    /// outermost Arrange does the deferred work. GetKind returns this count.
    /// </summary>
    private int suspendDepth;

    
    /// <summary>
    /// IsPressed reads this, Deactivate sets it and Reset clears it. When false the view is not
    /// drawn, takes no pointer hits, and most setters do not notify the host.
    /// </summary>
    private bool shown = true;

    
    /// <summary>
    /// Both dimensions stay at least 1, because SetLeft and SetTop reject smaller values.
    /// </summary>
    private Size size = new Size();

    
    /// <summary>
    /// IsDragging reads this, and BeginDrag, EndDrag, Collapse and SetVisible switch it. When
    /// false, IsHit and IsOver still report the point as inside but do not pick a cell.
    /// </summary>
    private bool enabled = true;

    
    /// <summary>
    /// The top-left corner in host coordinates, used for bounds checks, for converting points to
    /// local coordinates, and for painting.
    /// </summary>
    private Point location = new Point();

    
    /// <summary>
    /// Left edges of the three columns in local coordinates, filled through the ref arguments of
    /// TryDispatchElevenRefs. HitTest's scan relies on them ascending.
    /// </summary>
    private int columnX0;

    
    private int columnX1;

    
    private int columnX2;

    
    /// <summary>
    /// Top edges of the six rows, filled by the same layout call. rowY0 is the first row.
    /// </summary>
    private int rowY0;

    
    private int rowY1;

    
    private int rowY2;

    
    private int rowY3;

    
    private int rowY4;

    
    private int rowY5;

    
    /// <summary>
    /// The highlighted cell as row * 3 + column, or -1 for none. It starts at 0, so the first cell
    /// is highlighted as soon as tiles are composed.
    /// </summary>
    private int activeIndex;

    
    /// <summary>
    /// When set, SetActiveIndex treats an out-of-range index as a request to clear the highlight
    /// instead of throwing.
    /// </summary>
    private bool allowClearIndex;

    
    /// <summary>
    /// Guards instances during RegisterInstance. Exit needs the non-zero token that TryEnter hands
    /// back.
    /// </summary>
    private static CriticalLock registryLock;

    
    /// <summary>
    /// Registered views, with null marking a free slot. It starts with 1024 slots and grows by 1024
    /// when full.
    /// </summary>
    private static GridView[] instances;

    
    private GridView(IControlElement container, uint surfaceFlags, Point initialLocation, Size initialSize, LayoutChangedHandler handler, bool initiallyEnabled, bool initiallyShown, bool clickHandling)
    {
        // The setters below run inside Show/Arrange with isConstructing true, so none of
        // them repaints the host. Arrange still sees isConstructing true and also skips the
        // surface build.
        this.Show();
        this.layoutChanged = handler;
        // The Control cast happens here, so a container that is not a Control fails during
        // construction, before registration.
        this.host = (Control)container;
        this.flags = surfaceFlags;
        this.handlesClicks = clickHandling;
        // This starts at 1x1 so SetLeft and SetTop see a change and their width and height
        // checks pass.
        this.size = new Size(1, 1);
        this.SetLocation(initialLocation);
        this.SetSize(initialSize);
        // SetVisible sets the enabled field read by IsDragging, and SetEnabled sets the shown
        // field read by IsPressed. So initiallyEnabled decides whether cells get picked, and
        // initiallyShown decides drawing and hit acceptance.
        this.SetVisible(initiallyEnabled);
        this.SetEnabled(initiallyShown);
        // With isConstructing still true this Arrange returns early, so no surface exists after
        // construction. A later rebuild or ReplaceTiles creates it.
        this.Arrange();
        RegisterInstance(this);
        // From here on, setters notify the host.
        this.isConstructing = false;
    }

    
    internal static GridView Create(IControlElement container, uint surfaceFlags, Point initialLocation, Size initialSize)
    {
        // The shorter overloads set the handler to null and every flag to true, and all of them
        // route to the last overload.
        return GridView.Create(container, surfaceFlags, initialLocation, initialSize, null, true, true, true);
    }

    
    internal static GridView Create(IControlElement container, uint surfaceFlags, Point initialLocation, Size initialSize, LayoutChangedHandler handler)
    {
        return GridView.Create(container, surfaceFlags, initialLocation, initialSize, handler, true, true, true);
    }

    
    internal static GridView Create(IControlElement container, uint surfaceFlags, Point initialLocation, Size initialSize, LayoutChangedHandler handler, bool initiallyEnabled)
    {
        return GridView.Create(container, surfaceFlags, initialLocation, initialSize, handler, initiallyEnabled, true, true);
    }

    
    internal static GridView Create(IControlElement container, uint surfaceFlags, Point initialLocation, Size initialSize, LayoutChangedHandler handler, bool initiallyEnabled, bool initiallyShown)
    {
        return GridView.Create(container, surfaceFlags, initialLocation, initialSize, handler, initiallyEnabled, initiallyShown, true);
    }

    
    internal static GridView Create(IControlElement container, uint surfaceFlags, Point initialLocation, Size initialSize, LayoutChangedHandler handler, bool initiallyEnabled, bool initiallyShown, bool clickHandling)
    {
        GridView view = null;
        // A null container throws before anything is built or registered.
        if (container == null)
        {
            throw new InvalidArgumentException();
        }
        view = new GridView(container, surfaceFlags, initialLocation, initialSize, handler, initiallyEnabled, initiallyShown, clickHandling);
        // The container hears of the view only after the view is constructed and registered.
        // GridView's own SetParent always throws, so a GridView cannot act as the container.
        container.SetParent(view);
        return view;
    }

    
    static GridView()
    {
        // Creates the lock and an empty 1024-slot registry before any view can register.
        GridView.registryLock = new CriticalLock();
        GridView.instances = new GridView[1024];
        for (int i = 0; i < GridView.instances.Length; i++)
        {
            GridView.instances[i] = null;
        }
    }

    private static void RegisterInstance(GridView view)
    {
        int lockToken = 0;
        if (view == null)
        {
            // This throw is outside the try, so unlike the failures inside it, it reaches the
            // caller.
            throw new InvalidArgumentException();
        }
        try
        {
            // Spins until TryEnter yields a non-zero token; there is no timeout.
            do
            {
                GridView.registryLock.TryEnter(ref lockToken);
            }
            while (lockToken == 0);
            // A duplicate throws InvalidStateException. The catch below takes that in after
            // releasing the lock, so RegisterInstance returns normally either way.
            for (int i = 0; i < GridView.instances.Length; i++)
            {
                if (GridView.instances[i] == view)
                {
                    throw new InvalidStateException();
                }
            }
            // The first free slot takes the view, and the lock is released as soon as the view is
            // stored.
            int slot = 0;
            while (slot < GridView.instances.Length)
            {
                if (GridView.instances[slot] == null)
                {
                    GridView.instances[slot] = view;
                    GridView.registryLock.Exit(lockToken);
                    break;
                }
                else
                {
                    slot++;
                }
            }
            if (slot < GridView.instances.Length)
            {
                return;
            }
            // With no free slot the registry grows by 1024. With 1024 views registered, the new
            // array has 2048 slots, old entries keep their indices, the old array is emptied, and
            // the view goes into slot 1024.
            GridView[] previous = GridView.instances;
            GridView.instances = new GridView[previous.Length + 1024];
            for (int i = 0; i < previous.Length; i++)
            {
                GridView.instances[i] = previous[i];
                previous[i] = null;
            }
            GridView.instances[previous.Length] = view;
            for (int i = previous.Length + 1; i < GridView.instances.Length; i++)
            {
                GridView.instances[i] = null;
            }
            previous = null;
            GridView.registryLock.Exit(lockToken);
        }
        catch (Exception)
        {
            // Any exception after the lock is taken ends here. The lock is released only if a
            // token was obtained.
            if (lockToken != 0)
            {
                GridView.registryLock.Exit(lockToken);
            }
        }
    }

    
    public Point Location()
    {
        return this.location;
    }

    
    internal PixelBuffer GetTile(uint index)
    {
        // Accepts indexes 0 to 17. Returns null when no tiles are loaded, otherwise the result of
        // Desaturate(16u) on the stored tile, the same call SetTiles applies to incoming tiles.
        if (index >= this.tiles.Length)
        {
            throw new InvalidArgumentException();
        }
        if (this.tiles[index] == null)
        {
            return null;
        }
        return this.tiles[index].Desaturate(16u);
    }

    
    public Size ElementSize()
    {
        return this.size;
    }

    
    internal int GetActiveIndex()
    {
        return this.activeIndex;
    }

    
    private void NotifyChanged()
    {
        // The panel lookup is retried on every call until one is found. With no panel, none of
        // CountPopupEntry, the layout handler or ActivateSection runs.
        if (this.handlesClicks && this.GetHost() != null && this.clickDispatcher == null)
        {
            this.clickDispatcher = CollapsiblePanel.FindOwningPanel((IControlElement)this.host);
        }
        if (this.clickDispatcher != null)
        {
            this.clickDispatcher.CountPopupEntry();
            if (this.layoutChanged != null)
            {
                this.layoutChanged(this);
            }
            TitledStackPanel.ActivateSection((IControlElement)this.host);
        }
    }

    
    private void DrawHighlight()
    {
        // Cell n sits in column n % 3 and row n / 3, so 7 uses columnX1 and rowY2. Every cell uses
        // scaledTiles[0]'s width and height and mode 2. A false return or an index outside 0 to 17
        // throws, and surface and scaledTiles[0] must exist.
        bool drawn = false;
        switch (this.activeIndex)
        {
            case 0:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX0, this.rowY0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 1:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX1, this.rowY0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 2:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX2, this.rowY0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 3:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX0, this.rowY1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 4:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX1, this.rowY1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 5:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX2, this.rowY1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 6:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX0, this.rowY2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 7:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX1, this.rowY2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 8:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX2, this.rowY2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 9:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX0, this.rowY3, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 10:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX1, this.rowY3, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 11:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX2, this.rowY3, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 12:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX0, this.rowY4, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 13:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX1, this.rowY4, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 14:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX2, this.rowY4, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 15:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX0, this.rowY5, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 16:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX1, this.rowY5, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            case 17:
                if (this.surface.TryInvokeFiveIntsRefBool(this.columnX2, this.rowY5, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
                {
                    return;
                }
                throw new InvalidStateException();
            default:
                throw new InvalidStateException();
        }
    }

    
    internal void SetActiveIndex(int index)
    {
        // An out-of-range index is allowed only with allowClearIndex. The current cell goes to
        // DrawHighlight once more before activeIndex becomes -1, and NotifyChanged runs even when
        // no highlight existed.
        if (index < 0 || index > 17)
        {
            if (this.allowClearIndex)
            {
                if (this.scaledTiles[0] != null && this.activeIndex >= 0 && this.activeIndex <= 17)
                {
                    this.DrawHighlight();
                    this.needsRedraw = true;
                    if (this.suspendDepth == 0 && this.shown && this.IsActive() && !this.isConstructing)
                    {
                        ((IClickable)this.host).SetHitTarget(this, false);
                    }
                }
                this.activeIndex = -1;
                this.NotifyChanged();
                return;
            }
            throw new InvalidArgumentException();
        }
        // Setting the same index again does nothing and does not call NotifyChanged.
        if (index != this.activeIndex)
        {
            // The old cell goes to DrawHighlight before the index moves, and the new cell after.
            // Moving from 4 to 7 draws at columnX1,rowY1 and then at columnX1,rowY2. Both calls
            // are skipped while no scaled tiles exist, but NotifyChanged still runs.
            if (this.scaledTiles[0] != null && this.activeIndex >= 0 && this.activeIndex <= 17)
            {
                this.DrawHighlight();
            }
            this.activeIndex = index;
            if (this.scaledTiles[0] != null)
            {
                this.DrawHighlight();
                this.needsRedraw = true;
                if (this.suspendDepth == 0 && this.shown && this.IsActive() && !this.isConstructing)
                {
                    ((IClickable)this.host).SetHitTarget(this, false);
                }
            }
            this.NotifyChanged();
        }
    }

    
    public void SetLocation(Point newLocation)
    {
        // There is no same-value check and no batch, so every call marks needsRedraw. Bounds
        // changes here, in SetLeft and in SetTop pass true to SetHitTarget; content-only changes
        // pass false.
        this.location = newLocation;
        this.needsRedraw = true;
        if (this.suspendDepth == 0 && this.shown && this.IsActive() && !this.isConstructing)
        {
            ((IClickable)this.host).SetHitTarget(this, true);
        }
    }

    
    public void SetSize(Size newSize)
    {
        if (newSize.Width != this.Width() || newSize.Height != this.Height())
        {
            // Wrapping both setters in one batch rebuilds the surface only once. From 100x50 to
            // 200x80, SetLeft and SetTop each close their own batch at depth 1 and do nothing. The
            // closing Arrange at depth 0 then calls UpdateSurface at 200x80.
            this.Show();
            this.SetLeft(newSize.Width);
            this.SetTop(newSize.Height);
            this.Arrange();
        }
    }

    
    public void SetLeft(int width)
    {
        // SetLeft changes the width, not a position. Values below 1 throw.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        // A changed dimension with no outstanding batch makes Arrange rebuild the surface at the
        // new size.
        if (width != this.size.Width)
        {
            this.Show();
            this.size = new Size(width, this.size.Height);
            this.needsRedraw = true;
            this.Arrange();
            // The host is notified only when this call was not nested inside another batch.
            if (this.suspendDepth == 0 && this.shown && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, true);
            }
        }
    }

    
    public void SetTop(int height)
    {
        // Changes the height, with the same checks and batch as SetLeft.
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height != this.size.Height)
        {
            this.Show();
            this.size = new Size(this.size.Width, height);
            this.needsRedraw = true;
            this.Arrange();
            if (this.suspendDepth == 0 && this.shown && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, true);
            }
        }
    }

    
    public Control GetHost()
    {
        return this.host;
    }

    
    private void UpdateSurface()
    {
        int tileWidth = 0;
        int tileHeight = 0;
        // The first call only creates the surface at the current size, without composing tiles or
        // notifying the host.
        if (this.surface == null)
        {
            this.surface = PooledBitmap.CreateWithFormat(9u, this.Width(), this.Height(), this.flags);
            return;
        }
        // Nothing happens when the surface already matches the view size.
        if (this.surface.GetOriginX() != this.Width() || this.surface.GetOriginY() != this.Height())
        {
            // With tiles loaded, the surface is resized. The layout call on tiles[0] then
            // recomputes the tile size and all nine column and row starts for the new surface
            // size.
            if (this.tiles[0] != null)
            {
                this.surface.ResizeAndFill(9u, this.Width(), this.Height(), this.flags);
                if (!this.tiles[0].TryDispatchElevenRefs(this.surface.GetOriginX(), this.surface.GetOriginY(), ref tileWidth, ref tileHeight, ref this.columnX0, ref this.columnX1, ref this.columnX2, ref this.rowY0, ref this.rowY1, ref this.rowY2, ref this.rowY3, ref this.rowY4, ref this.rowY5, false))
                {
                    throw new InvalidStateException();
                }
                // Tiles were in use at native size. If the new tile size differs, each slot gets a
                // scaled buffer, either a spare refilled through StampMasked or a new one from
                // Contrast, and any failure throws.
                if (object.ReferenceEquals(this.scaledTiles[0], this.tiles[0]))
                {
                    if (this.tiles[0].GetOriginX() != tileWidth || this.tiles[0].GetOriginY() != tileHeight)
                    {
                        for (int i = 0; i < this.tiles.Length; i++)
                        {
                            if (this.spareTiles[i] != null)
                            {
                                this.scaledTiles[i] = this.spareTiles[i];
                                this.spareTiles[i] = null;
                                if (!this.tiles[i].StampMasked(16u, this.scaledTiles[i] as PooledBitmap, tileWidth, tileHeight))
                                {
                                    throw new InvalidStateException();
                                }
                            }
                            else
                            {
                                this.scaledTiles[i] = this.tiles[i].Contrast(16u, tileWidth, tileHeight);
                                if (this.scaledTiles[i] == null)
                                {
                                    throw new InvalidStateException();
                                }
                            }
                        }
                    }
                    // All 18 buffers are composed onto the surface, and the current highlight is
                    // drawn again on the result.
                    this.surface.TryInvokeWithEighteenObjects(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], true, this.flags);
                    if (this.activeIndex >= 0 && this.activeIndex <= 17)
                    {
                        this.DrawHighlight();
                    }
                    this.needsRedraw = true;
                    if (this.suspendDepth != 0 || !this.shown || !this.IsActive() || this.isConstructing)
                    {
                        return;
                    }
                    ((IClickable)this.host).SetHitTarget(this, false);
                    return;
                }
                // Tiles were scaled separately. When the new size equals the native size, the
                // scaled buffers move to spareTiles and the tiles are used directly. Otherwise
                // each scaled buffer is restamped in place at the new size.
                if (tileWidth != this.scaledTiles[0].GetOriginX() || tileHeight != this.scaledTiles[0].GetOriginY())
                {
                    if (this.tiles[0].GetOriginX() == tileWidth && this.tiles[0].GetOriginY() == tileHeight)
                    {
                        for (int i = 0; i < this.tiles.Length; i++)
                        {
                            this.spareTiles[i] = this.scaledTiles[i];
                            this.scaledTiles[i] = this.tiles[i];
                        }
                    }
                    else
                    {
                        for (int i = 0; i < this.tiles.Length; i++)
                        {
                            if (!this.tiles[i].StampMasked(16u, this.scaledTiles[i] as PooledBitmap, tileWidth, tileHeight))
                            {
                                throw new InvalidStateException();
                            }
                        }
                    }
                }
                this.surface.TryInvokeWithEighteenObjects(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], true, this.flags);
                if (this.activeIndex >= 0 && this.activeIndex <= 17)
                {
                    this.DrawHighlight();
                }
                this.needsRedraw = true;
                if (this.suspendDepth != 0 || !this.shown || !this.IsActive() || this.isConstructing)
                {
                    return;
                }
                ((IClickable)this.host).SetHitTarget(this, false);
                return;
            }
            // Without tiles the surface is only resized and filled, and the host is asked to
            // redraw.
            this.surface.ResizeAndFill(9u, this.Width(), this.Height(), this.flags);
            this.needsRedraw = true;
            if (this.suspendDepth == 0 && this.shown && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    
    public int Width()
    {
        return this.size.Width;
    }

    
    public int Height()
    {
        return this.size.Height;
    }

    
    public bool IsPressed()
    {
        // Reports the shown field, not a pointer state.
        return this.shown;
    }

    
    public void Deactivate()
    {
        // Shows the view, and asks the host to redraw only if this changed it.
        if (!this.shown)
        {
            this.shown = true;
            this.needsRedraw = true;
            if (this.suspendDepth == 0 && this.shown && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    
    public void Reset()
    {
        if (this.shown)
        {
            this.shown = false;
            this.needsRedraw = true;
            // The shown test is left out because the flag was just cleared, so the host is still
            // notified when the view becomes hidden.
            if (this.suspendDepth == 0 && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    
    public void Activate()
    {
        // Toggles the shown field.
        if (this.shown)
        {
            this.Reset();
            return;
        }
        this.Deactivate();
    }

    
    public void SetEnabled(bool value)
    {
        // true shows the view through Deactivate; false hides it through Reset.
        if (value)
        {
            this.Deactivate();
            return;
        }
        this.Reset();
    }

    
    public bool IsEnabled()
    {
        // This and IsActive read the host, not any field of this view.
        return ((IControlElement)this.host).IsEnabled();
    }

    
    public bool IsActive()
    {
        return ((IControlElement)this.host).IsActive();
    }

    
    public bool IsDragging()
    {
        return this.enabled;
    }

    
    public void BeginDrag()
    {
        // Sets the enabled field, which lets IsHit and IsOver pick cells, and asks for a redraw if
        // it changed.
        if (!this.enabled)
        {
            this.enabled = true;
            this.needsRedraw = true;
            if (this.suspendDepth == 0 && this.shown && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    
    public void EndDrag()
    {
        // Clears the enabled field. The view still accepts hits but stops picking cells.
        if (this.enabled)
        {
            this.enabled = false;
            this.needsRedraw = true;
            if (this.suspendDepth == 0 && this.shown && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    
    public void Collapse()
    {
        // Toggles the enabled field.
        if (this.enabled)
        {
            this.EndDrag();
            return;
        }
        this.BeginDrag();
    }

    
    public void SetVisible(bool value)
    {
        // true calls BeginDrag and false calls EndDrag.
        if (value)
        {
            this.BeginDrag();
            return;
        }
        this.EndDrag();
    }

    
    internal bool ContainsPoint(Point point)
    {
        // Rectangle.Contains treats the right and bottom edges as outside. With location (10,20)
        // and size 30x40, x from 10 to 39 and y from 20 to 59 count. A point inside still returns
        // false while the view is hidden or the host is inactive.
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsActive())
            {
                return true;
            }
            return false;
        }
        return false;
    }

    
    private void HitTest(int x, int y)
    {
        // Takes view-local coordinates and throws for any point outside the view, so callers must
        // check bounds first.
        if (x < 0 || x >= this.Width())
        {
            throw new InvalidArgumentException();
        }
        if (y < 0 || y >= this.Height())
        {
            throw new InvalidArgumentException();
        }
        if (this.scaledTiles[0] == null)
        {
            return;
        }
        // Scans from the last column back to the first one that starts at or left of x, and
        // likewise for rows. A point left of the first column or above the first row is ignored.
        int[] columns = new int[] { this.columnX0, this.columnX1, this.columnX2 };
        int[] rows = new int[] { this.rowY0, this.rowY1, this.rowY2, this.rowY3, this.rowY4, this.rowY5 };
        int column = columns.Length - 1;
        while (column >= 0 && x < columns[column])
        {
            column--;
        }
        if (column < 0)
        {
            return;
        }
        int row = rows.Length - 1;
        while (row >= 0 && y < rows[row])
        {
            row--;
        }
        if (row < 0)
        {
            return;
        }
        // Only the tile area counts. With columns at 10, 60 and 110 and tiles 40 wide, x = 75
        // picks column 1 and hits, while x = 105 also picks column 1 but lands in the gap and is
        // ignored. A hit in row 2, column 1 selects index 7.
        if (x < columns[column] + this.scaledTiles[0].GetOriginX() && y < rows[row] + this.scaledTiles[0].GetOriginY())
        {
            this.SetActiveIndex(row * columns.Length + column);
        }
    }

    
    public bool IsHit(Point point)
    {
        bool dispatched = false;
        // Returns true for any point on a shown view with an active host, whether or not a cell
        // gets picked.
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsActive())
            {
                // A cell is picked only when the enabled field and the host's IsEnabled are both
                // true and the cursor is not locked, unless allowWhileLocked is set.
                if (this.IsDragging() && this.IsEnabled())
                {
                    if (this.cursorLockDepth == 0 || this.allowWhileLocked)
                    {
                        if (this.handlesClicks && this.GetHost() != null && this.clickDispatcher == null)
                        {
                            this.clickDispatcher = CollapsiblePanel.FindOwningPanel((IControlElement)this.host);
                        }
                        // With handlesClicks, the panel routes the activation for the host before
                        // the cell is picked.
                        if (this.handlesClicks)
                        {
                            CollapsiblePanel.RouteActivation(this.host, ref dispatched);
                        }
                        // Inside the bounds check these local values fall within 0 to Width - 1
                        // and 0 to Height - 1, so HitTest's range checks pass.
                        int localX = point.X - this.Location().X;
                        int localY = point.Y - this.Location().Y;
                        this.HitTest(localX, localY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }

    
    public bool IsOver(Point point)
    {
        // Same gates and cell selection as IsHit, but with no panel lookup or activation routing.
        // A call here also moves the highlight.
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsActive())
            {
                if (this.IsDragging() && this.IsEnabled())
                {
                    if (this.cursorLockDepth == 0 || this.allowWhileLocked)
                    {
                        int localX = point.X - this.Location().X;
                        int localY = point.Y - this.Location().Y;
                        this.HitTest(localX, localY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }

    
    public void Draw(Graphics graphics, Rectangle clip)
    {
        // Skips painting while a batch is open, while the view is hidden or the host inactive, and
        // when the clip misses the view's bounds.
        if (this.suspendDepth == 0 && this.IsPressed() && this.IsActive() && clip.IntersectsWith(new Rectangle(new Point(this.location.X, this.location.Y), this.size)))
        {
            this.Render(graphics, clip);
        }
    }

    
    /// <summary>
    /// Painting clears needsRedraw, so a later Arrange does not request another repaint.
    /// </summary>
    private void Render(Graphics graphics, Rectangle clip)
    {
        if (this.suspendDepth == 0 && this.IsPressed() && this.IsActive())
        {
            this.needsRedraw = false;
            // needsRedraw is cleared even when graphics is null.
            if (graphics != null)
            {
                // The whole surface is painted at the view's location. The clip only decides
                // whether painting happens.
                this.surface.PaintTo(graphics, this.Location().X, this.Location().Y);
            }
        }
    }

    
    internal void SetTiles(PixelBuffer[] newTiles)
    {
        PixelBuffer[] copies = null;
        bool invalid = false;
        bool unchanged = true;
        // The array must hold 18 entries or this throws. A null array, a null entry, or a tile
        // whose size differs from tile 0 counts as invalid, and invalid input clears any loaded
        // tiles through ReplaceTiles(null).
        if (newTiles != null)
        {
            if (newTiles.Length != this.tiles.Length)
            {
                throw new InvalidArgumentException();
            }
            invalid = false;
            for (int i = 0; i < this.tiles.Length; i++)
            {
                if (newTiles[i] == null)
                {
                    invalid = true;
                    break;
                }
                if (i > 0 && (newTiles[0].GetOriginX() != newTiles[i].GetOriginX() || newTiles[0].GetOriginY() != newTiles[i].GetOriginY()))
                {
                    invalid = true;
                    break;
                }
            }
        }
        else
        {
            invalid = true;
        }
        if (invalid)
        {
            if (this.tiles[0] != null)
            {
                this.ReplaceTiles(null);
            }
            return;
        }
        // If every loaded tile IsCompatibleWith its incoming counterpart, nothing is copied or
        // redrawn.
        if (this.tiles[0] != null)
        {
            unchanged = true;
            for (int i = 0; i < this.tiles.Length; i++)
            {
                if (!this.tiles[i].IsCompatibleWith(newTiles[i]))
                {
                    unchanged = false;
                    break;
                }
            }
            if (unchanged)
            {
                return;
            }
            // Incoming tiles are never stored. Each goes through Desaturate(16u), and ReplaceTiles
            // owns the results. If one result is null, the earlier results are disposed and
            // ReplaceTiles gets null, which clears the loaded tiles.
            copies = new PixelBuffer[this.tiles.Length];
            for (int i = 0; i < this.tiles.Length; i++)
            {
                copies[i] = newTiles[i].Desaturate(16u);
                if (copies[i] == null)
                {
                    for (int j = 0; j < i; j++)
                    {
                        copies[j].Dispose();
                        copies[j] = null;
                    }
                    copies = null;
                    break;
                }
            }
            this.ReplaceTiles(copies);
            return;
        }
        // With nothing loaded, the same copying runs without the compatibility check. A failed
        // copy passes null, which leaves the view empty.
        copies = new PixelBuffer[this.tiles.Length];
        for (int i = 0; i < this.tiles.Length; i++)
        {
            copies[i] = newTiles[i].Desaturate(16u);
            if (copies[i] == null)
            {
                for (int j = 0; j < i; j++)
                {
                    copies[j].Dispose();
                    copies[j] = null;
                }
                copies = null;
                break;
            }
        }
        this.ReplaceTiles(copies);
    }

    
    internal void ReplaceTiles(PixelBuffer[] newTiles)
    {
        int tileWidth = 0;
        int tileHeight = 0;
        bool hadTiles = false;
        bool invalid = false;
        bool unchanged = true;
        bool keepLayout = false;
        // Takes ownership of the entries: each is either moved into tiles or disposed, and its
        // array slot set to null. Invalid input, checked as in SetTiles, disposes every non-null
        // entry.
        if (newTiles != null)
        {
            if (newTiles.Length != this.tiles.Length)
            {
                throw new InvalidArgumentException();
            }
            invalid = false;
            for (int i = 0; i < this.tiles.Length; i++)
            {
                if (newTiles[i] == null)
                {
                    invalid = true;
                    break;
                }
                if (i > 0 && (newTiles[0].GetOriginX() != newTiles[i].GetOriginX() || newTiles[0].GetOriginY() != newTiles[i].GetOriginY()))
                {
                    invalid = true;
                    break;
                }
            }
            if (invalid)
            {
                for (int i = 0; i < this.tiles.Length; i++)
                {
                    if (newTiles[i] != null)
                    {
                        newTiles[i].Dispose();
                        newTiles[i] = null;
                    }
                }
            }
        }
        else
        {
            invalid = true;
        }
        // The surface must exist before the layout call below reads its size. UpdateSurface
        // creates it at the current view size.
        if (this.surface == null)
        {
            this.UpdateSurface();
        }
        if (this.tiles[0] != null)
        {
            hadTiles = true;
            // A slot whose loaded tile IsCompatibleWith the new one keeps the old tile and
            // disposes the new one, and any such slot keeps the current layout. If all 18 match,
            // nothing else changes.
            if (!invalid)
            {
                unchanged = true;
                int i = 0;
                while (i < this.tiles.Length)
                {
                    if (!this.tiles[i].IsCompatibleWith(newTiles[i]))
                    {
                        unchanged = false;
                    }
                    else
                    {
                        newTiles[i].Dispose();
                        newTiles[i] = null;
                        keepLayout = true;
                    }
                    i++;
                }
                if (unchanged)
                {
                    return;
                }
            }
            // No slot matched, or the input was invalid, so every old tile is disposed and each
            // separately scaled buffer moves to spareTiles. When the new tiles have the old native
            // size, the old scaled size is read first, before the loop nulls scaledTiles, and the
            // layout is kept.
            if (!keepLayout)
            {
                if (!invalid && this.tiles[0].GetOriginX() == newTiles[0].GetOriginX() && this.tiles[0].GetOriginY() == newTiles[0].GetOriginY())
                {
                    keepLayout = true;
                    tileWidth = this.scaledTiles[0].GetOriginX();
                    tileHeight = this.scaledTiles[0].GetOriginY();
                }
                for (int i = 0; i < this.tiles.Length; i++)
                {
                    if (object.ReferenceEquals(this.scaledTiles[i], this.tiles[i]))
                    {
                        this.scaledTiles[i] = null;
                    }
                    else
                    {
                        this.spareTiles[i] = this.scaledTiles[i];
                        this.scaledTiles[i] = null;
                    }
                    this.tiles[i].Dispose();
                    this.tiles[i] = null;
                }
            }
            else
            {
                // Partial replacement releases only the slots that have a new tile. The rest keep
                // their scaled buffers and the existing tile size.
                tileWidth = this.scaledTiles[0].GetOriginX();
                tileHeight = this.scaledTiles[0].GetOriginY();
                for (int i = 0; i < this.tiles.Length; i++)
                {
                    if (newTiles[i] != null)
                    {
                        if (object.ReferenceEquals(this.scaledTiles[i], this.tiles[i]))
                        {
                            this.scaledTiles[i] = null;
                        }
                        else
                        {
                            this.spareTiles[i] = this.scaledTiles[i];
                            this.scaledTiles[i] = null;
                        }
                        this.tiles[i].Dispose();
                        this.tiles[i] = null;
                    }
                }
            }
        }
        else
        {
            if (invalid)
            {
                // Nothing is loaded and the input is not valid, so there is nothing to clear.
                return;
            }
            hadTiles = false;
        }
        if (!invalid)
        {
            // A new layout is computed only when it is not kept. It fills tileWidth, tileHeight
            // and the column and row starts from the surface size.
            if (!keepLayout && !newTiles[0].TryDispatchElevenRefs(this.surface.GetOriginX(), this.surface.GetOriginY(), ref tileWidth, ref tileHeight, ref this.columnX0, ref this.columnX1, ref this.columnX2, ref this.rowY0, ref this.rowY1, ref this.rowY2, ref this.rowY3, ref this.rowY4, ref this.rowY5, false))
            {
                throw new InvalidStateException();
            }
            int i = 0;
            while (i < this.tiles.Length)
            {
                // A tile whose native size equals the tile size is used directly. Otherwise it is
                // scaled into a spare buffer or a new one from Contrast, and a failure throws.
                if (newTiles[i] != null)
                {
                    this.tiles[i] = newTiles[i];
                    newTiles[i] = null;
                    if (this.tiles[i].GetOriginX() == tileWidth && this.tiles[i].GetOriginY() == tileHeight)
                    {
                        this.scaledTiles[i] = this.tiles[i];
                    }
                    else if (this.spareTiles[i] != null)
                    {
                        this.scaledTiles[i] = this.spareTiles[i];
                        this.spareTiles[i] = null;
                        if (!this.tiles[i].StampMasked(16u, this.scaledTiles[i] as PooledBitmap, tileWidth, tileHeight))
                        {
                            throw new InvalidStateException();
                        }
                    }
                    else
                    {
                        this.scaledTiles[i] = this.tiles[i].Contrast(16u, tileWidth, tileHeight);
                        if (this.scaledTiles[i] == null)
                        {
                            throw new InvalidStateException();
                        }
                    }
                }
                i++;
            }
            // The compose flag is true only when old tiles were replaced under a newly computed
            // layout. It is false for a first load or a kept layout.
            if (hadTiles && !keepLayout)
            {
                this.surface.TryInvokeWithEighteenObjects(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], true, this.flags);
            }
            else
            {
                this.surface.TryInvokeWithEighteenObjects(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], false, this.flags);
            }
            if (this.activeIndex >= 0 && this.activeIndex <= 17)
            {
                this.DrawHighlight();
            }
            this.needsRedraw = true;
            if (this.suspendDepth != 0 || !this.shown || !this.IsActive() || this.isConstructing)
            {
                return;
            }
            ((IClickable)this.host).SetHitTarget(this, false);
            return;
        }
        // Invalid input after tiles were loaded gives the surface the view size and flags instead
        // of tiles, then asks the host to redraw.
        this.surface.TryInvokeWithIntsAndFlags(this.Width(), this.Height(), true, this.flags);
        this.needsRedraw = true;
        if (this.suspendDepth != 0 || !this.shown || !this.IsActive() || this.isConstructing)
        {
            return;
        }
        ((IClickable)this.host).SetHitTarget(this, false);
    }

    
    internal bool HasTiles()
    {
        // Slot 0 stands for the whole set, since tiles are loaded and cleared together.
        if (this.tiles[0] != null)
        {
            return true;
        }
        return false;
    }

    
    public void Show()
    {
        // Opens a batch. Calls nest, and each one must be closed by one Arrange.
        this.suspendDepth++;
    }

    
    /// <summary>
    /// Closes one Show. Only the outermost close acts on a pending redraw. A size mismatch
    /// rebuilds the surface, and that path also requests the repaint. Closing more times than
    /// opened throws.
    /// </summary>
    public void Arrange()
    {
        this.suspendDepth--;
        if (this.suspendDepth < 0)
        {
            throw new InvalidStateException();
        }
        if (this.suspendDepth != 0 || !this.needsRedraw || this.isConstructing)
        {
            return;
        }
        if (this.surface == null || this.surface.GetOriginX() != this.Width() || this.surface.GetOriginY() != this.Height())
        {
            this.UpdateSurface();
            return;
        }
        if (!this.shown || !this.IsActive())
        {
            return;
        }
        ((IClickable)this.host).SetHitTarget(this, false);
    }

    
    public void SetParent(IControlElement child)
    {
        // A GridView holds no children, so adding one always throws.
        throw new InvalidStateException();
    }

    
    public void SetBackColor(Color color)
    {
    }

    
    /// <summary>
    /// Reports the count of open Show calls.
    /// </summary>
    public int GetKind()
    {
        return this.suspendDepth;
    }

    
    public bool IsLocked()
    {
        // True only when the view sits at (0, 0). IsReadOnly below runs the same test.
        Point current = this.Location();
        if (current.X == 0)
        {
            if (this.Location().Y == 0)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    
    public bool IsReadOnly()
    {
        Point current = this.Location();
        if (current.X == 0)
        {
            if (this.Location().Y == 0)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    
    public void Update()
    {
        // Only the first of nested calls saves the current cursor and switches to the wait cursor.
        // While the count stays above zero, IsHit and IsOver stop picking cells unless
        // allowWhileLocked is set.
        this.cursorLockDepth++;
        if (this.cursorLockDepth == 1)
        {
            this.savedCursor = this.currentCursor;
            this.currentCursor = AppEnvironment.WaitCursor;
        }
    }

    
    public void Repaint()
    {
        // Closes one Update. The last close restores the saved cursor, and closing more times than
        // opened throws.
        this.cursorLockDepth--;
        if (this.cursorLockDepth < 0)
        {
            throw new InvalidStateException();
        }
        if (this.cursorLockDepth == 0)
        {
            this.currentCursor = this.savedCursor;
        }
    }

    
    public Cursor GetCursor()
    {
        // During a lock this reports the cursor that will be restored, not the wait cursor.
        if (this.currentCursor == AppEnvironment.WaitCursor)
        {
            return this.savedCursor;
        }
        return this.currentCursor;
    }

    
    /// <summary>
    /// While the cursor is locked, a new cursor is stored as the one to restore, so the blank
    /// cursor stays in effect until the last Repaint.
    /// </summary>
    public void SetCursor(Cursor cursor)
    {
        if (cursor == null)
        {
            throw new InvalidArgumentException();
        }
        // Rejecting the wait cursor here means only Update ever sets it.
        if (cursor == AppEnvironment.WaitCursor)
        {
            throw new InvalidArgumentException();
        }
        if (this.currentCursor == AppEnvironment.WaitCursor)
        {
            this.savedCursor = cursor;
            return;
        }
        this.currentCursor = cursor;
    }

    
    public int GetLayer()
    {
        // Reports the cursor lock depth.
        return this.cursorLockDepth;
    }
}
