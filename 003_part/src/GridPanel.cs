/*
 * Shows a grid of 21 equally sized images, three columns by seven rows, drawn onto one offscreen
 * surface, and tracks which cell is selected as index row * 3 + column, with -1 meaning none.
 * Pointer points are turned into local coordinates, matched against the column and row edges that
 * the layout call computes, and passed to SelectIndex, which moves the highlight and notifies the
 * owning panel and handler. Show and Arrange form a nesting counter: setters change state and set
 * isDirty, and only when the count returns to zero does Arrange rebuild the surface or ask the
 * host to repaint through SetHitTarget. The tiles, scaledTiles and spareTiles arrays are kept in
 * step by ReplaceTiles and RebuildSurface, and each constructed panel is also recorded in a
 * static, lock-guarded registry that grows in steps of 1024.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class GridPanel : ControlBase, IPointerTarget, IControlElement
{
    /// <summary>
    /// Creates the registry lock and a 1024-slot instance table with every slot null, so Register
    /// can treat a null slot as free.
    /// </summary>
    static GridPanel()
    {
        registryLock = new CriticalLock();
        instances = new GridPanel[1024];
        for (int i = 0; i < instances.Length; i++)
        {
            instances[i] = null;
        }
    }

    /// <summary>
    /// Convenience overload: no handler, and visible, enabled and owning-panel tracking all true.
    /// </summary>
    internal static GridPanel Create(IControlElement parent, uint flags, System.Drawing.Point position, System.Drawing.Size extent)
    {
        return CreateInternal(parent, flags, position, extent, null, true, true, true);
    }

    internal static GridPanel CreateHandled(IControlElement parent, uint flags, System.Drawing.Point position, System.Drawing.Size extent, StateChangedHandler handler)
    {
        return CreateInternal(parent, flags, position, extent, handler, true, true, true);
    }

    internal static GridPanel CreateTracked(IControlElement parent, uint flags, System.Drawing.Point position, System.Drawing.Size extent, StateChangedHandler handler, bool visible)
    {
        return CreateInternal(parent, flags, position, extent, handler, visible, true, true);
    }

    internal static GridPanel CreateEnabled(IControlElement parent, uint flags, System.Drawing.Point position, System.Drawing.Size extent, StateChangedHandler handler, bool visible, bool enabled)
    {
        return CreateInternal(parent, flags, position, extent, handler, visible, enabled, true);
    }

    /// <summary>
    /// A null parent throws before anything is built; otherwise the new panel is handed to the
    /// parent's SetParent after construction.
    /// </summary>
    internal static GridPanel CreateInternal(IControlElement parent, uint flags, System.Drawing.Point position, System.Drawing.Size extent, StateChangedHandler handler, bool visible, bool enabled, bool trackPanel)
    {
        GridPanel panel = null;
        if (parent == null)
        {
            throw new InvalidArgumentException();
        }
        panel = new GridPanel(parent, flags, position, extent, handler, visible, enabled, trackPanel);
        parent.SetParent(panel);
        return panel;
    }

    public delegate void StateChangedHandler(GridPanel panel);

    public const uint DefaultFlags = 0u;

    /// <summary>
    /// Found lazily from the host on first need and then cached; it stays null while
    /// trackOwningPanel is false or no owning panel is found.
    /// </summary>
    private CollapsiblePanel owningPanel;

    private bool allowWhileBusy;

    private bool isDirty;

    /// <summary>
    /// Nesting count of Update and Repaint calls; while it is above zero, pointer selection is
    /// ignored unless allowWhileBusy is set.
    /// </summary>
    private int busyCount;

    private StateChangedHandler stateChanged;

    private PooledBitmap surface;

    private uint bufferFlags;

    private Control host;

    /// <summary>
    /// Nesting count of Show and Arrange calls; host notification, drawing and surface rebuilds
    /// happen only while it is zero.
    /// </summary>
    private int updateDepth;

    /// <summary>
    /// Left edges of the three columns and top edges of the seven rows in surface coordinates,
    /// written by TryDispatchTwelveRefsExtended and read by SelectAt and ToggleHighlight.
    /// </summary>
    private int column0X;

    private int column1X;

    private int column2X;

    private int row0Y;

    private int row1Y;

    private int row2Y;

    private int row3Y;

    private int row4Y;

    private int row5Y;

    private int row6Y;

    /// <summary>
    /// Starts at 0 by field default, so cell 0 counts as selected until SelectIndex changes it; -1
    /// means no selection.
    /// </summary>
    private int selectedIndex;

    /// <summary>
    /// Only when this is true can SelectIndex take an out-of-range index to clear the selection;
    /// otherwise such an index throws.
    /// </summary>
    private bool allowDeselect;

    private static CriticalLock registryLock;

    private static GridPanel[] instances;

    private bool trackOwningPanel = true;

    private Cursor savedCursor = Cursors.Default;

    private Cursor currentCursor = Cursors.Default;

    private bool isInitializing = true;

    private bool isShown = true;

    private System.Drawing.Size size = default(System.Drawing.Size);

    private bool isInteractive = true;

    /// <summary>
    /// The 21 images in grid order. tiles[0] being non-null is the test for "has tiles", because
    /// ReplaceTiles fills or clears all entries together.
    /// </summary>
    private PixelBuffer[] tiles = new PixelBuffer[21];

    /// <summary>
    /// The buffer actually drawn for each cell: either the same object as tiles[i] when its size
    /// already matches the layout's cell size, or a separate buffer at that size.
    /// </summary>
    private PixelBuffer[] scaledTiles = new PixelBuffer[21];

    /// <summary>
    /// Holds separate scaled buffers that are not in use so a later resize or replacement can write
    /// into them with StampMasked instead of creating new ones through Contrast.
    /// </summary>
    private PixelBuffer[] spareTiles = new PixelBuffer[21];

    private System.Drawing.Point location = default(System.Drawing.Point);

    /// <summary>
    /// Show runs first so updateDepth is 1 throughout, and isInitializing is still true, so none of
    /// the setters notifies the host. Size starts at 1x1, so an extent of 1x1 leaves SetSize doing
    /// nothing. The final Arrange returns the depth to 0 but, with isInitializing still set, does
    /// not build the surface; it is created later by ReplaceTiles or an Arrange after construction.
    /// </summary>
    private GridPanel(IControlElement parent, uint flags, System.Drawing.Point position, System.Drawing.Size extent, StateChangedHandler handler, bool visible, bool enabled, bool trackPanel)
    {
        this.Show();
        this.stateChanged = handler;
        this.host = (Control)parent;
        this.bufferFlags = flags;
        this.trackOwningPanel = trackPanel;
        this.size = new System.Drawing.Size(1, 1);
        this.SetLocation(position);
        this.SetSize(extent);
        this.SetVisible(visible);
        this.SetEnabled(enabled);
        this.Arrange();
        Register(this);
        this.isInitializing = false;
    }

    /// <summary>
    /// Spins on TryEnter until a nonzero ticket is issued. A panel already present raises
    /// InvalidStateException, which the catch below absorbs after releasing the lock, so a
    /// duplicate leaves the table unchanged and the caller sees no exception. When every slot is
    /// taken, the table grows by 1024: from 1024 full slots it becomes 2048, entries 0 to 1023 move
    /// across, the old array is cleared, and the panel goes into slot 1024.
    /// </summary>
    private static void Register(GridPanel panel)
    {
        int ticket = 0;
        GridPanel[] previous = null;
        if (panel == null)
        {
            throw new InvalidArgumentException();
        }
        try
        {
            do
            {
                registryLock.TryEnter(ref ticket);
            }
            while (ticket == 0);
            for (int i = 0; i < instances.Length; i++)
            {
                if (instances[i] == panel)
                {
                    throw new InvalidStateException();
                }
            }
            for (int j = 0; j < instances.Length; j++)
            {
                if (instances[j] == null)
                {
                    instances[j] = panel;
                    registryLock.Exit(ticket);
                    return;
                }
            }
            previous = instances;
            instances = new GridPanel[previous.Length + 1024];
            for (int k = 0; k < previous.Length; k++)
            {
                instances[k] = previous[k];
                previous[k] = null;
            }
            instances[previous.Length] = panel;
            for (int l = previous.Length + 1; l < instances.Length; l++)
            {
                instances[l] = null;
            }
            previous = null;
            registryLock.Exit(ticket);
        }
        catch (Exception)
        {
            if (ticket != 0)
            {
                registryLock.Exit(ticket);
            }
        }
    }

    public System.Drawing.Point Location()
    {
        return this.location;
    }

    /// <summary>
    /// Indices 0 to 20 are accepted, 21 or more throws. An empty slot gives null; otherwise the
    /// caller gets the result of Desaturate(17u) on the stored tile, not the tiles entry itself.
    /// </summary>
    internal PixelBuffer GetTile(uint index)
    {
        if (index >= this.tiles.Length)
        {
            throw new InvalidArgumentException();
        }
        if (this.tiles[(int)index] == null)
        {
            return null;
        }
        return this.tiles[(int)index].Desaturate(17u);
    }

    public System.Drawing.Size ElementSize()
    {
        return this.size;
    }

    internal int GetSelectedIndex()
    {
        return this.selectedIndex;
    }

    /// <summary>
    /// Nothing happens, including the stateChanged handler, unless an owning panel is found; the
    /// lookup runs again on later calls for as long as it keeps returning null.
    /// </summary>
    private void NotifySelectionChanged()
    {
        if (this.trackOwningPanel && this.GetHostControl() != null && this.owningPanel == null)
        {
            this.owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)this.host);
        }
        if (this.owningPanel != null)
        {
            this.owningPanel.CountPopupEntry();
            if (this.stateChanged != null)
            {
                this.stateChanged(this);
            }
            TitledStackPanel.ActivateSection((IControlElement)this.host);
        }
    }

    /// <summary>
    /// Maps the selected index to its cell edges, for example index 14 gives column 14 % 3 = 2 and
    /// row 14 / 3 = 4, and passes them with the cell size from scaledTiles[0] to the surface. A
    /// false result throws. Callers invoke this once for the old index before changing
    /// selectedIndex and once for the new one after.
    /// </summary>
    private void ToggleHighlight()
    {
        bool toggled = false;
        int[] columns;
        int[] rows;
        if (this.selectedIndex < 0 || this.selectedIndex > 20)
        {
            throw new InvalidStateException();
        }
        columns = new int[] { this.column0X, this.column1X, this.column2X };
        rows = new int[] { this.row0Y, this.row1Y, this.row2Y, this.row3Y, this.row4Y, this.row5Y, this.row6Y };
        if (!this.surface.TryInvokeFiveIntsRefBool(columns[this.selectedIndex % 3], rows[this.selectedIndex / 3], this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref toggled))
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// An out-of-range index is the deselect path: the old highlight is passed to ToggleHighlight
    /// if tiles exist, the index becomes -1 and listeners are told. An in-range index equal to the
    /// current one does nothing and sends no notification. Otherwise, for example moving from 4 to
    /// 10, ToggleHighlight runs for cell 4, then for cell 10, then the change is reported.
    /// </summary>
    internal void SelectIndex(int index)
    {
        if (index < 0 || index > 20)
        {
            if (!this.allowDeselect)
            {
                throw new InvalidArgumentException();
            }
            // The highlight is only touched when tiles exist, because ToggleHighlight reads the
            // cell size from scaledTiles[0].
            if (this.scaledTiles[0] != null && this.selectedIndex >= 0 && this.selectedIndex <= 20)
            {
                this.ToggleHighlight();
                this.isDirty = true;
                if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
                {
                    (this.host as IClickable).SetHitTarget(this, false);
                }
            }
            this.selectedIndex = -1;
            this.NotifySelectionChanged();
            return;
        }
        if (index != this.selectedIndex)
        {
            if (this.scaledTiles[0] != null && this.selectedIndex >= 0 && this.selectedIndex <= 20)
            {
                this.ToggleHighlight();
            }
            this.selectedIndex = index;
            if (this.scaledTiles[0] != null)
            {
                this.ToggleHighlight();
                this.isDirty = true;
                if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
                {
                    (this.host as IClickable).SetHitTarget(this, false);
                }
            }
            this.NotifySelectionChanged();
        }
    }

    /// <summary>
    /// Moving the panel passes true to SetHitTarget, whereas content changes pass false; the call
    /// is skipped inside a Show/Arrange span, while hidden or inactive, and during construction.
    /// </summary>
    public void SetLocation(System.Drawing.Point position)
    {
        this.location = position;
        this.isDirty = true;
        if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
        {
            (this.host as IClickable).SetHitTarget(this, true);
        }
    }

    /// <summary>
    /// The outer Show keeps updateDepth above zero while SetLeft and SetTop run, so their own
    /// Arrange calls do not reach zero; the final Arrange here sees the isDirty they set and
    /// rebuilds the surface once for both dimensions.
    /// </summary>
    public void SetSize(System.Drawing.Size extent)
    {
        if (extent.Width != this.Width() || extent.Height != this.Height())
        {
            this.Show();
            this.SetLeft(extent.Width);
            this.SetTop(extent.Height);
            this.Arrange();
        }
    }

    /// <summary>
    /// Sets the width; values below 1 throw. Its Arrange runs before isDirty is set, so when called
    /// alone the rebuild depends on isDirty already being set from earlier work.
    /// </summary>
    public void SetLeft(int width)
    {
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (width != this.size.Width)
        {
            this.Show();
            this.size = new System.Drawing.Size(width, this.size.Height);
            this.Arrange();
            this.isDirty = true;
            if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
            {
                (this.host as IClickable).SetHitTarget(this, true);
            }
        }
    }

    /// <summary>
    /// Same as SetLeft but for the height.
    /// </summary>
    public void SetTop(int height)
    {
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height != this.size.Height)
        {
            this.Show();
            this.size = new System.Drawing.Size(this.size.Width, height);
            this.Arrange();
            this.isDirty = true;
            if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
            {
                (this.host as IClickable).SetHitTarget(this, true);
            }
        }
    }

    public Control GetHostControl()
    {
        return this.host;
    }

    /// <summary>
    /// The first call only creates a blank surface at the panel size and returns, drawing nothing.
    /// Later calls act only when the surface size differs from the panel size. With tiles, the
    /// surface is resized, the layout recomputes the cell size and grid edges, the scaled buffers
    /// are brought to the new cell size, all 21 are drawn, and the highlight is applied again.
    /// Without tiles, the surface is just resized and filled.
    /// </summary>
    private void RebuildSurface()
    {
        int scaledWidth = 0;
        int scaledHeight = 0;
        if (this.surface == null)
        {
            this.surface = global::PooledBitmap.CreateWithFormat(9u, this.Width(), this.Height(), this.bufferFlags);
            return;
        }
        if (this.surface.GetOriginX() != this.Width() || this.surface.GetOriginY() != this.Height())
        {
            if (this.tiles[0] != null)
            {
                this.surface.ResizeAndFill(9u, this.Width(), this.Height(), this.bufferFlags);
                if (!this.tiles[0].TryDispatchTwelveRefsExtended(this.surface.GetOriginX(), this.surface.GetOriginY(), ref scaledWidth, ref scaledHeight, ref this.column0X, ref this.column1X, ref this.column2X, ref this.row0Y, ref this.row1Y, ref this.row2Y, ref this.row3Y, ref this.row4Y, ref this.row5Y, ref this.row6Y, false))
                {
                    throw new InvalidStateException();
                }
                // Scaled buffers currently share objects with tiles, so separate ones are made
                // only if the new cell size differs: a spare buffer is reused through StampMasked
                // when one exists, otherwise Contrast creates one. A null or false result throws.
                if (this.scaledTiles[0] == this.tiles[0])
                {
                    if (this.tiles[0].GetOriginX() != scaledWidth || this.tiles[0].GetOriginY() != scaledHeight)
                    {
                        for (int i = 0; i < this.tiles.Length; i++)
                        {
                            if (this.spareTiles[i] != null)
                            {
                                this.scaledTiles[i] = this.spareTiles[i];
                                this.spareTiles[i] = null;
                                if (!this.tiles[i].StampMasked(17u, this.scaledTiles[i] as PooledBitmap, scaledWidth, scaledHeight))
                                {
                                    throw new InvalidStateException();
                                }
                            }
                            else
                            {
                                this.scaledTiles[i] = this.tiles[i].Contrast(17u, scaledWidth, scaledHeight);
                                if (this.scaledTiles[i] == null)
                                {
                                    throw new InvalidStateException();
                                }
                            }
                        }
                    }
                    this.surface.TryInvokeWithTwentyTwoObjects(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], this.scaledTiles[18], this.scaledTiles[19], this.scaledTiles[20], true, this.bufferFlags);
                    if (this.selectedIndex >= 0 && this.selectedIndex <= 20)
                    {
                        this.ToggleHighlight();
                    }
                    this.isDirty = true;
                    if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
                    {
                        (this.host as IClickable).SetHitTarget(this, false);
                    }
                    return;
                }
                // Scaled buffers are separate. If the new cell size equals the tiles' own size,
                // the separate buffers move to spareTiles and the tiles are drawn directly;
                // otherwise the existing separate buffers are written again at the new size.
                if (scaledWidth != this.scaledTiles[0].GetOriginX() || scaledHeight != this.scaledTiles[0].GetOriginY())
                {
                    if (this.tiles[0].GetOriginX() == scaledWidth && this.tiles[0].GetOriginY() == scaledHeight)
                    {
                        for (int j = 0; j < this.tiles.Length; j++)
                        {
                            this.spareTiles[j] = this.scaledTiles[j];
                            this.scaledTiles[j] = this.tiles[j];
                        }
                    }
                    else
                    {
                        for (int k = 0; k < this.tiles.Length; k++)
                        {
                            if (!this.tiles[k].StampMasked(17u, this.scaledTiles[k] as PooledBitmap, scaledWidth, scaledHeight))
                            {
                                throw new InvalidStateException();
                            }
                        }
                    }
                }
                this.surface.TryInvokeWithTwentyTwoObjects(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], this.scaledTiles[18], this.scaledTiles[19], this.scaledTiles[20], true, this.bufferFlags);
                if (this.selectedIndex >= 0 && this.selectedIndex <= 20)
                {
                    this.ToggleHighlight();
                }
                this.isDirty = true;
                if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
                {
                    (this.host as IClickable).SetHitTarget(this, false);
                }
                return;
            }
            // No tiles are loaded, so the surface is only resized and filled and the host is asked
            // to repaint.
            this.surface.ResizeAndFill(9u, this.Width(), this.Height(), this.bufferFlags);
            this.isDirty = true;
            if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
            {
                (this.host as IClickable).SetHitTarget(this, false);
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

    /// <summary>
    /// Returns isShown, which Deactivate sets to true and Reset sets to false.
    /// </summary>
    public bool IsPressed()
    {
        return this.isShown;
    }

    public void Deactivate()
    {
        if (!this.isShown)
        {
            this.isShown = true;
            this.isDirty = true;
            if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
            {
                (this.host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// The notify condition leaves out isShown, because it has just become false and the host still
    /// has to be told.
    /// </summary>
    public void Reset()
    {
        if (this.isShown)
        {
            this.isShown = false;
            this.isDirty = true;
            if (this.updateDepth == 0 && this.IsActive() && !this.isInitializing)
            {
                (this.host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Flips isShown: calls Deactivate when it is false and Reset when it is true.
    /// </summary>
    public void Activate()
    {
        if (!this.isShown)
        {
            this.Deactivate();
            return;
        }
        this.Reset();
    }

    /// <summary>
    /// The constructor's enabled argument arrives here: true calls Deactivate, which sets isShown,
    /// and false calls Reset, which clears it.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        if (enabled)
        {
            this.Deactivate();
            return;
        }
        this.Reset();
    }

    /// <summary>
    /// Both this and IsActive defer to the host control cast to IControlElement.
    /// </summary>
    public bool IsEnabled()
    {
        return (this.host as IControlElement).IsEnabled();
    }

    public bool IsActive()
    {
        return (this.host as IControlElement).IsActive();
    }

    /// <summary>
    /// Returns isInteractive, which BeginDrag sets to true and EndDrag sets to false.
    /// </summary>
    public bool IsDragging()
    {
        return this.isInteractive;
    }

    public void BeginDrag()
    {
        if (!this.isInteractive)
        {
            this.isInteractive = true;
            this.isDirty = true;
            if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
            {
                (this.host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    public void EndDrag()
    {
        if (this.isInteractive)
        {
            this.isInteractive = false;
            this.isDirty = true;
            if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
            {
                (this.host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Flips isInteractive the same way Activate flips isShown.
    /// </summary>
    public void Collapse()
    {
        if (!this.isInteractive)
        {
            this.BeginDrag();
            return;
        }
        this.EndDrag();
    }

    /// <summary>
    /// The constructor's visible argument arrives here and sets isInteractive through BeginDrag or
    /// EndDrag.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (visible)
        {
            this.BeginDrag();
            return;
        }
        this.EndDrag();
    }

    /// <summary>
    /// True only when the point lies in the panel bounds and the panel is shown with an active
    /// host; there is no selection side effect.
    /// </summary>
    internal bool HitTest(System.Drawing.Point point)
    {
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

    /// <summary>
    /// Coordinates are local to the panel and must lie inside its size or the call throws. The
    /// column is found by stepping back from the rightmost edge while x is left of it, and the row
    /// likewise. For example, with column edges {0, 40, 80} and x = 55, the scan passes 80 and
    /// stops at 40, giving column 1. The final check drops points in the gap after a cell: with a
    /// 30-wide tile, x must be below 70. Points before the first edge return without selecting.
    /// </summary>
    private void SelectAt(int x, int y)
    {
        int column;
        int row;
        int[] columns;
        int[] rows;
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
        columns = new int[] { this.column0X, this.column1X, this.column2X };
        rows = new int[] { this.row0Y, this.row1Y, this.row2Y, this.row3Y, this.row4Y, this.row5Y, this.row6Y };
        column = columns.Length - 1;
        while (column >= 0 && x < columns[column])
        {
            column--;
        }
        if (column < 0)
        {
            return;
        }
        row = rows.Length - 1;
        while (row >= 0 && y < rows[row])
        {
            row--;
        }
        if (row < 0)
        {
            return;
        }
        if (x < columns[column] + this.scaledTiles[0].GetOriginX() && y < rows[row] + this.scaledTiles[0].GetOriginY())
        {
            this.SelectIndex(row * 3 + column);
        }
    }

    /// <summary>
    /// Returns true for any point inside the bounds of a shown panel with an active host, even when
    /// selection is skipped because the panel is not interactive, the host is disabled or the panel
    /// is busy. When tracking is on, the owning panel lookup is retried and activation is routed
    /// through CollapsiblePanel before the local point is passed to SelectAt.
    /// </summary>
    public bool IsHit(System.Drawing.Point point)
    {
        int localX = 0;
        int localY = 0;
        bool routed = false;
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsActive())
            {
                if (this.IsDragging() && this.IsEnabled() && (this.busyCount == 0 || this.allowWhileBusy))
                {
                    if (this.trackOwningPanel && this.GetHostControl() != null && this.owningPanel == null)
                    {
                        this.owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)this.host);
                    }
                    if (this.trackOwningPanel)
                    {
                        CollapsiblePanel.RouteActivation(this.host, ref routed);
                    }
                    localX = point.X - this.Location().X;
                    localY = point.Y - this.Location().Y;
                    this.SelectAt(localX, localY);
                }
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Same bounds and state checks as IsHit and the same selection from the local point, without
    /// the owning panel lookup or activation routing.
    /// </summary>
    public bool IsOver(System.Drawing.Point point)
    {
        int localX = 0;
        int localY = 0;
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsActive())
            {
                if (this.IsDragging() && this.IsEnabled() && (this.busyCount == 0 || this.allowWhileBusy))
                {
                    localX = point.X - this.Location().X;
                    localY = point.Y - this.Location().Y;
                    this.SelectAt(localX, localY);
                }
                return true;
            }
            return false;
        }
        return false;
    }

    public void Draw(global::System.Drawing.Graphics graphics, global::System.Drawing.Rectangle clip)
    {
        if (this.updateDepth == 0 && this.IsPressed() && this.IsActive() && clip.IntersectsWith(new Rectangle(new System.Drawing.Point(this.location.X, this.location.Y), this.size)))
        {
            this.Render(graphics, clip);
        }
    }

    /// <summary>
    /// isDirty is cleared even when graphics is null, in which case nothing is painted.
    /// </summary>
    private void Render(global::System.Drawing.Graphics graphics, global::System.Drawing.Rectangle clip)
    {
        if (this.updateDepth == 0 && this.IsPressed() && this.IsActive())
        {
            this.isDirty = false;
            if (graphics != null)
            {
                this.surface.PaintTo(graphics, this.Location().X, this.Location().Y);
            }
        }
    }

    /// <summary>
    /// The input must have exactly 21 entries or it throws. A null array, any null entry, or
    /// entries that differ in size from source[0] count as invalid and clear existing tiles through
    /// ReplaceTiles(null). When every existing tile reports IsCompatibleWith its new entry, nothing
    /// changes. Otherwise each entry goes through Desaturate(17u); if any result is null, the
    /// earlier results are disposed and ReplaceTiles receives null, which also clears the tiles.
    /// </summary>
    internal void SetTiles(PixelBuffer[] source)
    {
        PixelBuffer[] copies = null;
        bool invalid = false;
        bool identical = true;
        if (source != null)
        {
            if (source.Length != this.tiles.Length)
            {
                throw new InvalidArgumentException();
            }
            invalid = false;
            for (int i = 0; i < this.tiles.Length; i++)
            {
                if (source[i] == null)
                {
                    invalid = true;
                    break;
                }
                if (i > 0 && (source[0].GetOriginX() != source[i].GetOriginX() || source[0].GetOriginY() != source[i].GetOriginY()))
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
        if (this.tiles[0] != null)
        {
            identical = true;
            for (int j = 0; j < this.tiles.Length; j++)
            {
                if (!this.tiles[j].IsCompatibleWith(source[j]))
                {
                    identical = false;
                    break;
                }
            }
            if (identical)
            {
                return;
            }
            copies = new PixelBuffer[this.tiles.Length];
            for (int k = 0; k < this.tiles.Length; k++)
            {
                copies[k] = source[k].Desaturate(17u);
                if (copies[k] == null)
                {
                    for (int l = 0; l < k; l++)
                    {
                        copies[l].Dispose();
                        copies[l] = null;
                    }
                    copies = null;
                    break;
                }
            }
            this.ReplaceTiles(copies);
            return;
        }
        copies = new PixelBuffer[this.tiles.Length];
        for (int m = 0; m < this.tiles.Length; m++)
        {
            copies[m] = source[m].Desaturate(17u);
            if (copies[m] == null)
            {
                for (int n = 0; n < m; n++)
                {
                    copies[n].Dispose();
                    copies[n] = null;
                }
                copies = null;
                break;
            }
        }
        this.ReplaceTiles(copies);
    }

    /// <summary>
    /// Takes ownership of the array's buffers: every entry it does not keep is disposed and nulled.
    /// On invalid input all supplied entries are disposed. New entries compatible with existing
    /// tiles are disposed and the old tiles kept, and the keepLayout flag is set so the layout is
    /// not recomputed. If every entry is compatible the call returns with nothing changed.
    /// </summary>
    internal void ReplaceTiles(PixelBuffer[] newTiles)
    {
        int scaledWidth = 0;
        int scaledHeight = 0;
        bool hadTiles = false;
        bool invalid = false;
        bool unchanged = true;
        bool keepLayout = false;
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
                for (int j = 0; j < this.tiles.Length; j++)
                {
                    if (newTiles[j] != null)
                    {
                        newTiles[j].Dispose();
                        newTiles[j] = null;
                    }
                }
            }
        }
        else
        {
            invalid = true;
        }
        // Makes sure a surface exists before the layout call below reads its size.
        if (this.surface == null)
        {
            this.RebuildSurface();
        }
        if (this.tiles[0] != null)
        {
            hadTiles = true;
            if (!invalid)
            {
                unchanged = true;
                for (int k = 0; k < this.tiles.Length; k++)
                {
                    if (!this.tiles[k].IsCompatibleWith(newTiles[k]))
                    {
                        unchanged = false;
                        continue;
                    }
                    newTiles[k].Dispose();
                    newTiles[k] = null;
                    keepLayout = true;
                }
                if (unchanged)
                {
                    return;
                }
            }
            // No existing tile is kept. If the new set has the same size as the old, the previous
            // cell size is reused and layout is skipped. All old tiles are disposed; separate
            // scaled buffers go to spareTiles for reuse and shared ones are just dropped. On
            // invalid input this path leaves no tiles, and the surface is cleared at the end.
            if (!keepLayout)
            {
                if (!invalid && this.tiles[0].GetOriginX() == newTiles[0].GetOriginX() && this.tiles[0].GetOriginY() == newTiles[0].GetOriginY())
                {
                    keepLayout = true;
                    scaledWidth = this.scaledTiles[0].GetOriginX();
                    scaledHeight = this.scaledTiles[0].GetOriginY();
                }
                for (int l = 0; l < this.tiles.Length; l++)
                {
                    if (this.scaledTiles[l] == this.tiles[l])
                    {
                        this.scaledTiles[l] = null;
                    }
                    else
                    {
                        this.spareTiles[l] = this.scaledTiles[l];
                        this.scaledTiles[l] = null;
                    }
                    this.tiles[l].Dispose();
                    this.tiles[l] = null;
                }
            }
            else
            {
                // Some tiles are kept: only slots with a new entry are released, and the existing
                // cell size applies to the replacements.
                scaledWidth = this.scaledTiles[0].GetOriginX();
                scaledHeight = this.scaledTiles[0].GetOriginY();
                for (int m = 0; m < this.tiles.Length; m++)
                {
                    if (newTiles[m] != null)
                    {
                        if (this.scaledTiles[m] == this.tiles[m])
                        {
                            this.scaledTiles[m] = null;
                        }
                        else
                        {
                            this.spareTiles[m] = this.scaledTiles[m];
                            this.scaledTiles[m] = null;
                        }
                        this.tiles[m].Dispose();
                        this.tiles[m] = null;
                    }
                }
            }
        }
        else if (invalid)
        {
            return;
        }
        // Each new tile is placed and its scaled buffer chosen in this order: the tile itself if
        // it already has the cell size, then a spare buffer written through StampMasked, then a
        // new one from Contrast; failure throws. The surface draw passes true only when old tiles
        // were replaced by a set of a different size.
        if (!invalid)
        {
            if (!keepLayout && !newTiles[0].TryDispatchTwelveRefsExtended(this.surface.GetOriginX(), this.surface.GetOriginY(), ref scaledWidth, ref scaledHeight, ref this.column0X, ref this.column1X, ref this.column2X, ref this.row0Y, ref this.row1Y, ref this.row2Y, ref this.row3Y, ref this.row4Y, ref this.row5Y, ref this.row6Y, false))
            {
                throw new InvalidStateException();
            }
            for (int n = 0; n < this.tiles.Length; n++)
            {
                if (newTiles[n] != null)
                {
                    this.tiles[n] = newTiles[n];
                    newTiles[n] = null;
                    if (this.tiles[n].GetOriginX() == scaledWidth && this.tiles[n].GetOriginY() == scaledHeight)
                    {
                        this.scaledTiles[n] = this.tiles[n];
                    }
                    else if (this.spareTiles[n] != null)
                    {
                        this.scaledTiles[n] = this.spareTiles[n];
                        this.spareTiles[n] = null;
                        if (!this.tiles[n].StampMasked(17u, this.scaledTiles[n] as PooledBitmap, scaledWidth, scaledHeight))
                        {
                            throw new InvalidStateException();
                        }
                    }
                    else
                    {
                        this.scaledTiles[n] = this.tiles[n].Contrast(17u, scaledWidth, scaledHeight);
                        if (this.scaledTiles[n] == null)
                        {
                            throw new InvalidStateException();
                        }
                    }
                }
            }
            if (hadTiles && !keepLayout)
            {
                this.surface.TryInvokeWithTwentyTwoObjects(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], this.scaledTiles[18], this.scaledTiles[19], this.scaledTiles[20], true, this.bufferFlags);
            }
            else
            {
                this.surface.TryInvokeWithTwentyTwoObjects(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], this.scaledTiles[18], this.scaledTiles[19], this.scaledTiles[20], false, this.bufferFlags);
            }
            if (this.selectedIndex >= 0 && this.selectedIndex <= 20)
            {
                this.ToggleHighlight();
            }
            this.isDirty = true;
            if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
            {
                (this.host as IClickable).SetHitTarget(this, false);
            }
            return;
        }
        // Invalid or empty input with tiles removed: the surface is reset at the panel size
        // instead of drawing tiles.
        this.surface.TryInvokeWithIntsAndFlags(this.Width(), this.Height(), true, this.bufferFlags);
        this.isDirty = true;
        if (this.updateDepth == 0 && this.isShown && this.IsActive() && !this.isInitializing)
        {
            (this.host as IClickable).SetHitTarget(this, false);
        }
    }

    /// <summary>
    /// Checking slot 0 is enough because the tile slots are filled or cleared together.
    /// </summary>
    internal bool HasTiles()
    {
        if (this.tiles[0] != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Begins an update span; each call must be matched by Arrange.
    /// </summary>
    public void Show()
    {
        this.updateDepth++;
    }

    /// <summary>
    /// Ends an update span; more Arrange calls than Show calls throw. At depth zero with pending
    /// changes and after construction, a surface missing or of the wrong size is rebuilt (which
    /// notifies the host itself); otherwise the host is asked to repaint if the panel is shown and
    /// active.
    /// </summary>
    public void Arrange()
    {
        this.updateDepth--;
        if (this.updateDepth < 0)
        {
            throw new InvalidStateException();
        }
        if (this.updateDepth == 0 && this.isDirty && !this.isInitializing)
        {
            if (this.surface == null || this.surface.GetOriginX() != this.Width() || this.surface.GetOriginY() != this.Height())
            {
                this.RebuildSurface();
                return;
            }
            if (this.isShown && this.IsActive())
            {
                (this.host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// This panel takes no parent through this method; every call throws.
    /// </summary>
    public void SetParent(IControlElement parent)
    {
        throw new InvalidStateException();
    }

    public void SetBackColor(System.Drawing.Color color)
    {
    }

    /// <summary>
    /// Reports the current update nesting depth.
    /// </summary>
    public int GetKind()
    {
        return this.updateDepth;
    }

    /// <summary>
    /// Both this and IsReadOnly report true only when the panel sits at (0, 0).
    /// </summary>
    public bool IsLocked()
    {
        System.Drawing.Point point = this.Location();
        return point.X == 0 && this.Location().Y == 0;
    }

    public bool IsReadOnly()
    {
        System.Drawing.Point point = this.Location();
        return point.X == 0 && this.Location().Y == 0;
    }

    /// <summary>
    /// On the first nested call the current cursor is saved and replaced with the wait cursor;
    /// deeper calls only increase the count.
    /// </summary>
    public void Update()
    {
        this.busyCount++;
        if (this.busyCount == 1)
        {
            this.savedCursor = this.currentCursor;
            this.currentCursor = AppEnvironment.WaitCursor;
        }
    }

    /// <summary>
    /// More Repaint calls than Update calls throw; when the count returns to zero the saved cursor
    /// is restored.
    /// </summary>
    public void Repaint()
    {
        this.busyCount--;
        if (this.busyCount < 0)
        {
            throw new InvalidStateException();
        }
        if (this.busyCount == 0)
        {
            this.currentCursor = this.savedCursor;
        }
    }

    /// <summary>
    /// While the wait cursor is active this reports the saved cursor, which is the one that Repaint
    /// will bring back.
    /// </summary>
    public Cursor GetCursor()
    {
        if (this.currentCursor == AppEnvironment.WaitCursor)
        {
            return this.savedCursor;
        }
        return this.currentCursor;
    }

    /// <summary>
    /// Null and the wait cursor are rejected. While busy, the new cursor replaces the saved one, so
    /// it takes effect when Repaint brings the count to zero.
    /// </summary>
    public void SetCursor(Cursor cursor)
    {
        if (cursor == null)
        {
            throw new InvalidArgumentException();
        }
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

    /// <summary>
    /// Reports the current Update and Repaint nesting count.
    /// </summary>
    public int GetLayer()
    {
        return this.busyCount;
    }
}
