/*
 * Draws a 5-by-5 grid of 25 image tiles into one pooled canvas bitmap and lets the pointer pick a
 * tile, reporting selection changes to a handler through an owning collapsible panel when one is
 * found. Callers pass tiles to SetFrames, which hands Desaturate copies to ApplyFrames.
 * ApplyFrames and RebuildCanvas work out a scaled tile size and five column and row offsets for
 * the canvas size, scale the tiles, compose them into the canvas and reapply the selection mark.
 * IsHit and IsOver turn pointer points into local coordinates for SelectAt, which maps them to a
 * cell for SelectIndex. Show and Arrange bracket batched changes through updateDepth, holding back
 * host notifications, painting and canvas rebuilds until the depth is zero, and each instance is
 * recorded in a static lock-guarded registry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class TileGridControl : ControlBase, IPointerTarget, IControlElement
{
    public const uint Zero = 0u;

    /// <summary>
    /// Found lazily by FindOwningPanel the first time a selection or hit needs it while
    /// routeToPanel is set; while it is null, NotifySelectionChanged reports nothing.
    /// </summary>
    private CollapsiblePanel owningPanel;
    /// <summary>
    /// When true, IsHit and IsOver still select tiles while busyCount is above zero.
    /// </summary>
    private bool ignoreBusy;
    /// <summary>
    /// Set by every visual change and cleared only in PaintCanvas; Arrange checks it when the
    /// outermost batch closes.
    /// </summary>
    private bool needsRepaint;
    /// <summary>
    /// Nesting count of Update/Repaint pairs; while above zero the wait cursor is current and
    /// pointer selection is skipped unless ignoreBusy is set.
    /// </summary>
    private int busyCount;
    /// <summary>
    /// Optional callback, invoked from NotifySelectionChanged only once an owning panel has been
    /// found.
    /// </summary>
    private ChangedHandler changedHandler;
    /// <summary>
    /// Composite of all 25 tiles at the control's size; created lazily by RebuildCanvas and drawn
    /// by PaintCanvas.
    /// </summary>
    private PooledBitmap canvas;
    /// <summary>
    /// Passed unchanged to every canvas creation, resize and composition call.
    /// </summary>
    private uint format;
    private Control host;
    /// <summary>
    /// Batch depth raised by Show and lowered by Arrange; host notifications, painting and canvas
    /// rebuilds wait until it returns to zero.
    /// </summary>
    private int updateDepth;
    /// <summary>
    /// Left edges of the five tile columns inside the canvas, filled by TryDispatchTwelveRefs and
    /// read by SelectAt and ToggleHighlight through GetColumnOffsets.
    /// </summary>
    private int columnX0;
    private int columnX1;
    private int columnX2;
    private int columnX3;
    private int columnX4;
    /// <summary>
    /// Top edges of the five tile rows, filled together with the column offsets and read through
    /// GetRowOffsets.
    /// </summary>
    private int rowY0;
    private int rowY1;
    private int rowY2;
    private int rowY3;
    private int rowY4;
    /// <summary>
    /// Row-major cell index 0..24 (row * 5 + column), or -1 after a deselect; as an int field it
    /// starts at 0, so the first cell counts as selected from construction.
    /// </summary>
    private int selectedIndex;
    /// <summary>
    /// When false, SelectIndex throws on an out-of-range index instead of clearing the selection.
    /// </summary>
    private bool allowDeselect;

    /// <summary>
    /// Guards registry; Register spins on TryEnter until it returns a nonzero token, which Exit
    /// needs.
    /// </summary>
    private static CriticalLock registryLock;
    /// <summary>
    /// Empty slots are null; the array grows by 1024 slots whenever every slot is taken.
    /// </summary>
    private static TileGridControl[] registry;

    static TileGridControl()
    {
        registryLock = new CriticalLock();
        // Starts with 1024 empty slots.
        registry = new TileGridControl[1024];
        for (int i = 0; i < registry.Length; i++)
        {
            registry[i] = null;
        }
    }

    /// <summary>
    /// These overloads fill in the defaults: no handler, visible, enabled and routed to the owning
    /// panel.
    /// </summary>
    internal static TileGridControl Create(IControlElement parent, uint format, Point location, Size size) => Create(parent, format, location, size, null, true, true, true);

    internal static TileGridControl Create(IControlElement parent, uint format, Point location, Size size, ChangedHandler handler) => Create(parent, format, location, size, handler, true, true, true);

    internal static TileGridControl Create(IControlElement parent, uint format, Point location, Size size, ChangedHandler handler, bool visible) => Create(parent, format, location, size, handler, visible, true, true);

    internal static TileGridControl Create(IControlElement parent, uint format, Point location, Size size, ChangedHandler handler, bool visible, bool enabled) => Create(parent, format, location, size, handler, visible, enabled, true);

    /// <summary>
    /// Builds the control, then calls SetParent on the parent with it so the parent attaches it; a
    /// null parent throws before anything is built.
    /// </summary>
    internal static TileGridControl Create(IControlElement parent, uint format, Point location, Size size, ChangedHandler handler, bool visible, bool enabled, bool routeToPanel)
    {
        TileGridControl control;
        if (parent == null) { throw new InvalidArgumentException(); }

        control = new TileGridControl(parent, format, location, size, handler, visible, enabled, routeToPanel);
        parent.SetParent(control);
        return (control);
    }

    /// <summary>
    /// Field initializers run before the constructor body, so these defaults are already in place
    /// when the constructor's setters run.
    /// </summary>
    private bool routeToPanel = true;
    private Cursor savedCursor = Cursors.Default;
    private Cursor currentCursor = Cursors.Default;
    private bool initializing = true;
    /// <summary>
    /// Set by Deactivate and cleared by Reset; it starts true, so SetEnabled(true) in the
    /// constructor changes nothing. While false the control is not drawn, not hit-tested and sends
    /// no host notifications.
    /// </summary>
    private bool pressed = true;
    private Size size = new Size();
    /// <summary>
    /// Set by BeginDrag and cleared by EndDrag; it starts true, so SetVisible(true) in the
    /// constructor changes nothing. While false, pointer hits still report true but select nothing.
    /// </summary>
    private bool dragging = true;
    /// <summary>
    /// The 25 owned tile images as supplied; entry 0 being non-null marks that tiles are loaded,
    /// and all entries then share entry 0's dimensions.
    /// </summary>
    private PixelBuffer[] sourceFrames = new PixelBuffer[25];
    /// <summary>
    /// Tiles at the current scaled size; an entry is the same object as its source when the sizes
    /// already match, otherwise a separately owned buffer.
    /// </summary>
    private PixelBuffer[] scaledFrames = new PixelBuffer[25];
    /// <summary>
    /// Scaled buffers retired from scaledFrames, kept so a later rescale can StampMasked into them
    /// instead of calling Contrast for a new image.
    /// </summary>
    private PixelBuffer[] spareFrames = new PixelBuffer[25];
    private Point location = new Point();

    private TileGridControl(IControlElement parent, uint format, Point location, Size size, ChangedHandler handler, bool visible, bool enabled, bool routeToPanel)
    {
        // Opens a batch so the setters below neither rebuild nor notify; the closing Arrange runs
        // while initializing is still true, so no canvas exists after construction.
        Show();
        changedHandler = handler;
        // The parent must be a Control, or this cast throws.
        host = (Control)parent;
        this.format = format;
        this.routeToPanel = routeToPanel;
        // A 1x1 start respects SetLeft and SetTop's lower bound of 1; a requested size of 1x1 then
        // makes SetSize do nothing.
        this.size = new Size(1, 1);

        SetLocation(location);
        SetSize(size);
        SetVisible(visible);
        SetEnabled(enabled);

        Arrange();
        // Registration comes before initializing is cleared, so host notifications stay off until
        // the instance is built and recorded.
        Register(this);
        initializing = false;
    }

    /// <summary>
    /// Stores the control in the first null registry slot while holding registryLock, growing the
    /// array when no slot is free.
    /// </summary>
    private static void Register(TileGridControl control)
    {
        int token = 0;
        TileGridControl[] previous = null;
        if (control == null) { throw new InvalidArgumentException(); }

        try
        {
            do
            {
                registryLock.TryEnter(ref token);
            }
            while (token == 0);

            // A control already present raises InvalidStateException, which the catch below takes.
            for (int i = 0; i < registry.Length; i++)
            {
                if ((object)(registry[i]) == (object)(control))
                {
                    throw new InvalidStateException();
                }
            }

            for (int i = 0; i < registry.Length; i++)
            {
                if (registry[i] == null)
                {
                    registry[i] = control;
                    registryLock.Exit(token);
                    return;
                }
            }

            // No free slot: with 1024 slots all taken, a 2048-slot array is made, the old entries
            // are copied over and cleared, and the control goes into slot 1024.
            previous = registry;
            registry = new TileGridControl[previous.Length + 1024];
            for (int i = 0; i < previous.Length; i++)
            {
                registry[i] = previous[i];
                previous[i] = null;
            }

            registry[previous.Length] = control;
            for (int i = previous.Length + 1; i < registry.Length; i++)
            {
                registry[i] = null;
            }

            previous = null;
            registryLock.Exit(token);
        }
        catch (Exception)
        {
            // Any exception in the body ends here; the lock is released only if it was acquired,
            // and the exception is not rethrown, so Register returns normally even after a
            // duplicate is found.
            if (token != 0) { registryLock.Exit(token); }
        }
    }

    public Point Location() => location;

    /// <summary>
    /// Returns Desaturate(18u) of the stored tile, the same call SetFrames uses for its copies, or
    /// null when no tiles are loaded; indexes of 25 or more throw.
    /// </summary>
    internal PixelBuffer CloneFrame(uint index)
    {
        if (index >= sourceFrames.Length) { throw new InvalidArgumentException(); }

        if (sourceFrames[index] == null) { return (null); }
        return (sourceFrames[index].Desaturate(18u));
    }

    public Size ElementSize() => size;

    internal int GetSelectedIndex() => selectedIndex;

    /// <summary>
    /// Looks up the owning panel on first use when routeToPanel is set. Without a panel nothing is
    /// reported, not even to changedHandler; with one, CountPopupEntry runs before the handler and
    /// the host's section is activated after it.
    /// </summary>
    private void NotifySelectionChanged()
    {
        if (routeToPanel && GetHost() != null && owningPanel == null)
        {
            owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
        }
        if (owningPanel != null)
        {
            owningPanel.CountPopupEntry();
            if (changedHandler != null)
            {
                changedHandler(this);
            }

            TitledStackPanel.ActivateSection((IControlElement)host);
        }
    }

    /// <summary>
    /// Copies the separate offset fields into an array so a cell can be indexed by column number.
    /// </summary>
    private int[] GetColumnOffsets() => new[] { columnX0, columnX1, columnX2, columnX3, columnX4 };

    private int[] GetRowOffsets() => new[] { rowY0, rowY1, rowY2, rowY3, rowY4 };

    /// <summary>
    /// Calls the canvas highlight routine for the selected cell with its column and row offsets,
    /// the scaled tile size from scaledFrames[0] and mode 2. Callers run it on the old cell before
    /// the index changes, on the new cell afterwards, and after every recomposition. Needs canvas
    /// and scaledFrames[0]; a false result throws.
    /// </summary>
    private void ToggleHighlight()
    {
        bool handled = false;
        if (selectedIndex < 0 || selectedIndex > 24)
        {
            throw new InvalidStateException();
        }

        int[] columns = GetColumnOffsets();
        int[] rows = GetRowOffsets();
        // Index 7, for example, gives column 7 % 5 = 2 and row 7 / 5 = 1.
        if (!canvas.TryInvokeFiveIntsRefBool(columns[selectedIndex % 5], rows[selectedIndex / 5],
            scaledFrames[0].GetOriginX(), scaledFrames[0].GetOriginY(), 2, ref handled))
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Moves the selection to an index 0..24 that differs from the current one; the canvas mark
    /// changes only if tiles are loaded, but the change is reported either way. Any other index
    /// clears the selection to -1 when allowDeselect is set and throws otherwise.
    /// </summary>
    internal void SelectIndex(int index)
    {
        if (index >= 0 && index <= 24)
        {
            // Choosing the index that is already selected does nothing and reports nothing.
            if (index != selectedIndex)
            {
                // Unmarks the old cell first; the range check skips this after a deselect, when
                // selectedIndex is -1.
                if (scaledFrames[0] != null && selectedIndex >= 0 && selectedIndex <= 24)
                {
                    ToggleHighlight();
                }

                selectedIndex = index;
                if (scaledFrames[0] != null)
                {
                    ToggleHighlight();
                    needsRepaint = true;
                    // This guard recurs throughout: the host is told only outside a batch, while
                    // pressed, while the host is active and after construction.
                    if (updateDepth == 0 && pressed && IsActive() && !initializing)
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }

                NotifySelectionChanged();
            }
        }
        else
        {
            if (allowDeselect)
            {
                if (scaledFrames[0] != null && selectedIndex >= 0 && selectedIndex <= 24)
                {
                    ToggleHighlight();
                    needsRepaint = true;
                    if (updateDepth == 0 && pressed && IsActive() && !initializing)
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }

                // Reported even when the selection was already -1.
                selectedIndex = -1;
                NotifySelectionChanged();
            }
            else
            {
                throw new InvalidArgumentException();
            }
        }
    }

    /// <summary>
    /// Takes any position; the host is told with true here, as for size changes, whereas content
    /// changes pass false.
    /// </summary>
    public void SetLocation(Point value)
    {
        location = value;
        needsRepaint = true;
        if (updateDepth == 0 && pressed && IsActive() && !initializing)
        {
            (host as IClickable).SetHitTarget(this, true);
        }
    }

    /// <summary>
    /// Wraps SetLeft and SetTop in one batch, so with no outer batch open the canvas is rebuilt at
    /// most once, by this Arrange.
    /// </summary>
    public void SetSize(Size value)
    {
        if (value.Width != Width() || value.Height != Height())
        {
            Show();
            SetLeft(value.Width);
            SetTop(value.Height);
            Arrange();
        }
    }

    /// <summary>
    /// Changes the width; values below 1 throw and an unchanged value does nothing. The
    /// Show/Arrange pair lets Arrange rebuild the canvas when no outer batch is open.
    /// </summary>
    public void SetLeft(int value)
    {
        if (value < 1) { throw new InvalidArgumentException(); }
        if (value != size.Width)
        {
            Show();
            size = new Size(value, size.Height);
            needsRepaint = true;
            Arrange();
            if (updateDepth == 0 && pressed && IsActive() && !initializing)
            {
                (host as IClickable).SetHitTarget(this, true);
            }
        }
    }

    /// <summary>
    /// Changes the height, with the same rules as SetLeft.
    /// </summary>
    public void SetTop(int value)
    {
        if (value < 1) { throw new InvalidArgumentException(); }
        if (value != size.Height)
        {
            Show();
            size = new Size(size.Width, value);
            needsRepaint = true;
            Arrange();
            if (updateDepth == 0 && pressed && IsActive() && !initializing)
            {
                (host as IClickable).SetHitTarget(this, true);
            }
        }
    }

    public Control GetHost() => host;

    /// <summary>
    /// Brings the canvas to the control's size. The first call only creates the canvas and returns.
    /// Later calls act only when the canvas's GetOriginX and GetOriginY, compared here as its
    /// dimensions, differ from Width() and Height(): with tiles loaded it resizes, recomputes the
    /// layout, rescales as needed and recomposes; without tiles it only resizes.
    /// </summary>
    private void RebuildCanvas()
    {
        int scaledWidth = 0;
        int scaledHeight = 0;
        if (canvas == null)
        {
            canvas = PooledBitmap.CreateWithFormat(9u, Width(), Height(), format);
            return;
        }

        if (canvas.GetOriginX() != Width() || canvas.GetOriginY() != Height())
        {
            // TryDispatchTwelveRefs works out, from sourceFrames[0] and the new canvas size, the
            // scaled tile size and the five column and row offsets.
            if (sourceFrames[0] != null)
            {
                canvas.ResizeAndFill(9u, Width(), Height(), format);
                if (!sourceFrames[0].TryDispatchTwelveRefs(canvas.GetOriginX(), canvas.GetOriginY(), ref scaledWidth, ref scaledHeight,
                ref columnX0, ref columnX1, ref columnX2, ref columnX3, ref columnX4,
                ref rowY0, ref rowY1, ref rowY2, ref rowY3, ref rowY4, false))
                {
                    throw new InvalidStateException();
                }

                // Tiles are in use unscaled; scaled images are needed only if the new tile size
                // differs from the source size.
                if ((object)scaledFrames[0] == (object)sourceFrames[0])
                {
                    if (sourceFrames[0].GetOriginX() != scaledWidth || sourceFrames[0].GetOriginY() != scaledHeight)
                    {
                        for (int i = 0; i < sourceFrames.Length; i++)
                        {
                            // A spare buffer is refilled by StampMasked; otherwise Contrast makes
                            // a new scaled image.
                            if (spareFrames[i] != null)
                            {
                                scaledFrames[i] = spareFrames[i];
                                spareFrames[i] = null;
                                if (!sourceFrames[i].StampMasked(18u, scaledFrames[i] as PooledBitmap, scaledWidth, scaledHeight))
                                {
                                    throw new InvalidStateException();
                                }
                            }
                            else
                            {
                                scaledFrames[i] = sourceFrames[i].Contrast(18u, scaledWidth, scaledHeight);
                                if (scaledFrames[i] == null) { throw new InvalidStateException(); }
                            }
                        }
                    }

                    canvas.ComposeGridLarge(scaledFrames[0], scaledFrames[1], scaledFrames[2], scaledFrames[3], scaledFrames[4], scaledFrames[5],
                    scaledFrames[6], scaledFrames[7], scaledFrames[8], scaledFrames[9], scaledFrames[10], scaledFrames[11], scaledFrames[12],
                    scaledFrames[13], scaledFrames[14], scaledFrames[15], scaledFrames[16], scaledFrames[17], scaledFrames[18],
                    scaledFrames[19], scaledFrames[20], scaledFrames[21], scaledFrames[22], scaledFrames[23], scaledFrames[24], true, format);
                    // Composition covers the old mark, so it is applied again to the selected
                    // cell.
                    if (selectedIndex >= 0 && selectedIndex <= 24)
                    {
                        ToggleHighlight();
                    }
                    needsRepaint = true;
                    if (updateDepth == 0 && pressed && IsActive() && !initializing)
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }
                else
                {
                    // Tiles are already scaled separately; rescaling is needed only if the tile
                    // size changed.
                    if (scaledWidth != scaledFrames[0].GetOriginX() || scaledHeight != scaledFrames[0].GetOriginY())
                    {
                        // The new size equals the source size, so the sources are used directly
                        // and the old scaled buffers become spares.
                        if (sourceFrames[0].GetOriginX() == scaledWidth && sourceFrames[0].GetOriginY() == scaledHeight)
                        {
                            for (int i = 0; i < sourceFrames.Length; i++)
                            {
                                spareFrames[i] = scaledFrames[i];
                                scaledFrames[i] = sourceFrames[i];
                            }
                        }
                        else
                        {
                            // Otherwise the sources are stamped into the existing scaled buffers
                            // at the new size.
                            for (int i = 0; i < sourceFrames.Length; i++)
                            {
                                if (!sourceFrames[i].StampMasked(18u, scaledFrames[i] as PooledBitmap, scaledWidth, scaledHeight))
                                {
                                    throw new InvalidStateException();
                                }
                            }
                        }
                    }

                    canvas.ComposeGridLarge(scaledFrames[0], scaledFrames[1], scaledFrames[2], scaledFrames[3], scaledFrames[4], scaledFrames[5],
                    scaledFrames[6], scaledFrames[7], scaledFrames[8], scaledFrames[9], scaledFrames[10], scaledFrames[11], scaledFrames[12],
                    scaledFrames[13], scaledFrames[14], scaledFrames[15], scaledFrames[16], scaledFrames[17], scaledFrames[18],
                    scaledFrames[19], scaledFrames[20], scaledFrames[21], scaledFrames[22], scaledFrames[23], scaledFrames[24], true, format);
                    if (selectedIndex >= 0 && selectedIndex <= 24)
                    {
                        ToggleHighlight();
                    }

                    needsRepaint = true;
                    if (updateDepth == 0 && pressed && IsActive() && !initializing)
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }
            }
            else
            {
                // No tiles: the canvas is only resized, with nothing composed.
                canvas.ResizeAndFill(9u, Width(), Height(), format);
                needsRepaint = true;
                if (updateDepth == 0 && pressed && IsActive() && !initializing)
                {
                    (host as IClickable).SetHitTarget(this, false);
                }
            }
        }
    }

    public int Width() => size.Width;
    public int Height() => size.Height;
    public bool IsPressed() => pressed;
    /// <summary>
    /// Sets pressed, which turns drawing and hit testing back on; SetEnabled(true) and Activate
    /// lead here.
    /// </summary>
    public void Deactivate()
    {
        if (!pressed)
        {
            pressed = true;
            needsRepaint = true;
            if (updateDepth == 0 && pressed && IsActive() && !initializing)
            {
                (host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Clears pressed; the guard leaves out pressed, which has just become false, so the host is
    /// still told of the change.
    /// </summary>
    public void Reset()
    {
        if (pressed)
        {
            pressed = false;
            needsRepaint = true;
            if (updateDepth == 0 && IsActive() && !initializing)
            {
                (host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Flips pressed: Deactivate when it is false, Reset when it is true.
    /// </summary>
    public void Activate()
    {
        if (!pressed)
        {
            Deactivate();
        }
        else
        {
            Reset();
        }
    }

    /// <summary>
    /// Maps enabled to the pressed flag: true calls Deactivate, false calls Reset.
    /// </summary>
    public void SetEnabled(bool value)
    {
        if (value)
        {
            Deactivate();
        }
        else
        {
            Reset();
        }
    }

    /// <summary>
    /// Enabled and active states come from the host as IControlElement, not from this control's own
    /// flags.
    /// </summary>
    public bool IsEnabled()
    {
        IControlElement parent = host as IControlElement;
        return (parent.IsEnabled());
    }

    public bool IsActive()
    {
        IControlElement parent = host as IControlElement;
        return (parent.IsActive());
    }
    public bool IsDragging() => dragging;

    /// <summary>
    /// Sets dragging; SetVisible(true) and Collapse lead here.
    /// </summary>
    public void BeginDrag()
    {
        if (!dragging)
        {
            dragging = true;
            needsRepaint = true;
            if (updateDepth == 0 && pressed && IsActive() && !initializing)
            {
                (host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    public void EndDrag()
    {
        if (dragging)
        {
            dragging = false;
            needsRepaint = true;
            if (updateDepth == 0 && pressed && IsActive() && !initializing)
            {
                (host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Flips dragging through BeginDrag or EndDrag.
    /// </summary>
    public void Collapse()
    {
        if (!dragging)
        {
            BeginDrag();
        }
        else
        {
            EndDrag();
        }
    }

    /// <summary>
    /// Maps visibility to the dragging flag, which gates selection but not drawing.
    /// </summary>
    public void SetVisible(bool value)
    {
        if (value)
        {
            BeginDrag();
        }
        else
        {
            EndDrag();
        }
    }

    /// <summary>
    /// True only for a point inside the bounds in host coordinates while pressed and the host is
    /// active; like any Rectangle.Contains, the right and bottom edges are outside.
    /// </summary>
    internal bool ContainsPoint(Point point)
    {
        if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
        {
            if (IsPressed() && IsActive())
            {
                return (true);
            }
            else { return false; }
        }
        else { return false; }
    }

    /// <summary>
    /// Maps a point relative to the control's top-left to a cell. The column is the last offset not
    /// greater than x, the row likewise; a point left of or above all offsets, or in a gap past the
    /// tile's width or height, selects nothing. Example: column offsets 0,40,80,120,160, row
    /// offsets 0,30,60,90,120, tile 36x26: (85,40) gives column 2, row 1, and 85&lt;116, 40&lt;56,
    /// so index 7; (118,40) lies in a gap.
    /// </summary>
    private void SelectAt(int x, int y)
    {
        // Points outside the control throw; IsHit and IsOver call this only for points inside the
        // bounds.
        if (x < 0 || x >= Width()) { throw new InvalidArgumentException(); }
        if (y < 0 || y >= Height()) { throw new InvalidArgumentException(); }

        // With no tiles loaded there is nothing to select and the offsets may not be set.
        if (scaledFrames[0] == null) { return; }

        int[] columns = GetColumnOffsets();
        int[] rows = GetRowOffsets();

        int column = columns.Length - 1;
        while (column >= 0 && x < columns[column])
        {
            column--;
        }
        if (column < 0) { return; }

        int row = rows.Length - 1;
        while (row >= 0 && y < rows[row])
        {
            row--;
        }
        if (row < 0) { return; }

        if (x < columns[column] + scaledFrames[0].GetOriginX() && y < rows[row] + scaledFrames[0].GetOriginY())
        {
            SelectIndex(row * 5 + column);
        }
    }

    /// <summary>
    /// Any point in the bounds while pressed and the host is active returns true, so the hit is
    /// claimed even when nothing is selected. Selection needs dragging, an enabled host and no busy
    /// period (or ignoreBusy); the activation is routed to the panel first when routeToPanel is
    /// set, then the point goes to SelectAt in local coordinates.
    /// </summary>
    public bool IsHit(Point point)
    {
        int x = 0;
        int y = 0;
        bool activated = false;
        if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
        {
            if (IsPressed() && IsActive())
            {
                if (IsDragging() && IsEnabled())
                {
                    if (busyCount == 0 || ignoreBusy)
                    {
                        if (routeToPanel && GetHost() != null && owningPanel == null)
                        {
                            owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
                        }

                        if (routeToPanel)
                        {
                            CollapsiblePanel.RouteActivation(host, ref activated);
                        }

                        x = point.X - Location().X;
                        y = point.Y - Location().Y;
                        SelectAt(x, y);
                    }
                }

                return (true);
            }
            else { return false; }
        }
        else { return false; }
    }

    /// <summary>
    /// Same checks and result as IsHit, but without finding the panel or routing an activation, so
    /// every call over a tile changes the selection.
    /// </summary>
    public bool IsOver(Point point)
    {
        int x = 0;
        int y = 0;
        if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
        {
            if (IsPressed() && IsActive())
            {
                if (IsDragging() && IsEnabled())
                {
                    if (busyCount == 0 || ignoreBusy)
                    {
                        x = point.X - Location().X;
                        y = point.Y - Location().Y;
                        SelectAt(x, y);
                    }
                }

                return (true);
            }
            else { return false; }
        }
        else { return false; }
    }

    /// <summary>
    /// Paints only outside a batch, while pressed and the host is active, and when the clip touches
    /// the control's bounds.
    /// </summary>
    public void Draw(Graphics graphics, Rectangle clip)
    {
        if (updateDepth == 0 && IsPressed() && IsActive() && clip.IntersectsWith(new Rectangle(new Point(location.X, location.Y), size)))
        {
            PaintCanvas(graphics, clip);
        }
    }

    /// <summary>
    /// needsRepaint is cleared even when there is no canvas yet or graphics is null.
    /// </summary>
    private void PaintCanvas(Graphics graphics, Rectangle clip)
    {
        if (updateDepth == 0 && IsPressed() && IsActive())
        {
            needsRepaint = false;
            if (graphics != null && canvas != null)
            {
                canvas.PaintTo(graphics, Location().X, Location().Y);
            }
        }
    }

    /// <summary>
    /// Takes 25 same-size tiles; the caller keeps its array and images, and the control works on
    /// the images Desaturate(18u) returns. A wrong length throws; a null array, null entry or size
    /// mismatch clears loaded tiles instead. When every loaded tile IsCompatibleWith its
    /// replacement nothing is copied. If any copy is null, earlier copies are disposed and
    /// ApplyFrames(null) clears the tiles.
    /// </summary>
    internal void SetFrames(PixelBuffer[] newFrames)
    {
        PixelBuffer[] copies = null;
        bool invalid = false;
        bool unchanged = true;
        if (newFrames != null)
        {
            if (newFrames.Length != sourceFrames.Length) { throw new InvalidArgumentException(); }
            invalid = false;
            for (int i = 0; i < sourceFrames.Length; i++)
            {
                if (newFrames[i] == null) { invalid = true; break; }
                if (i > 0)
                {
                    // Every tile must match tile 0's size, since one scaled size and one set of
                    // offsets serve the whole grid.
                    if (newFrames[0].GetOriginX() != newFrames[i].GetOriginX() || newFrames[0].GetOriginY() != newFrames[i].GetOriginY())
                    {
                        invalid = true; break;
                    }
                }
            }
        }
        else
        {
            invalid = true;
        }

        if (invalid)
        {
            if (sourceFrames[0] != null)
            {
                ApplyFrames(null);
            }

            return;
        }

        if (sourceFrames[0] != null)
        {
            unchanged = true;
            for (int i = 0; i < sourceFrames.Length; i++)
            {
                if (!sourceFrames[i].IsCompatibleWith(newFrames[i]))
                {
                    unchanged = false; break;
                }
            }

            if (unchanged) { return; }

            copies = new PixelBuffer[sourceFrames.Length];
            for (int i = 0; i < sourceFrames.Length; i++)
            {
                copies[i] = newFrames[i].Desaturate(18u);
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
            ApplyFrames(copies);
            return;
        }

        // No tiles loaded yet, so copies are made without a comparison.
        copies = new PixelBuffer[sourceFrames.Length];
        for (int i = 0; i < sourceFrames.Length; i++)
        {
            copies[i] = newFrames[i].Desaturate(18u);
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

        ApplyFrames(copies);
    }

    /// <summary>
    /// Installs 25 tiles and owns the passed entries: each is stored or disposed, and its slot
    /// nulled. Invalid input is disposed and clears loaded tiles. Loaded tiles that are
    /// IsCompatibleWith their replacements stay and the replacements are disposed. The layout is
    /// kept when any tile stayed or the new tiles have the old size, and recomputed otherwise,
    /// including the first load; then tiles are scaled, composed and the mark reapplied.
    /// </summary>
    internal void ApplyFrames(PixelBuffer[] newFrames)
    {
        int scaledWidth = 0;
        int scaledHeight = 0;
        bool hadFrames = false;
        bool invalid = false;
        bool unchanged = true;
        bool reused = false;
        if (newFrames != null)
        {
            if (newFrames.Length != sourceFrames.Length) { throw new InvalidArgumentException(); }

            invalid = false;
            for (int i = 0; i < sourceFrames.Length; i++)
            {
                if (newFrames[i] == null) { invalid = true; break; }
                if (i > 0)
                {
                    if (newFrames[0].GetOriginX() != newFrames[i].GetOriginX() || newFrames[0].GetOriginY() != newFrames[i].GetOriginY())
                    {
                        invalid = true; break;
                    }
                }
            }

            // Invalid input is still consumed: each non-null entry is disposed and nulled.
            if (invalid)
            {
                for (int i = 0; i < sourceFrames.Length; i++)
                {
                    if (newFrames[i] != null)
                    {
                        newFrames[i].Dispose();
                        newFrames[i] = null;
                    }
                }
            }
        }
        else
        {
            invalid = true;
        }
        // The canvas must exist before layout, which is computed from its size.
        if (canvas == null)
        {
            RebuildCanvas();
        }
        if (sourceFrames[0] != null)
        {
            hadFrames = true;
            if (!invalid)
            {
                unchanged = true;
                for (int i = 0; i < sourceFrames.Length; i++)
                {
                    // A compatible replacement is dropped and the loaded tile kept; any such slot
                    // means the current layout is reused.
                    if (!sourceFrames[i].IsCompatibleWith(newFrames[i]))
                    {
                        unchanged = false;
                    }
                    else
                    {
                        newFrames[i].Dispose();
                        newFrames[i] = null;
                        reused = true;
                    }
                }

                // All 25 matched, so every replacement is already disposed and nothing else
                // changes.
                if (unchanged) { return; }
            }

            if (!reused)
            {
                // Same size as before: the scaled size and offsets stay valid, so
                // TryDispatchTwelveRefs is skipped.
                if (!invalid && sourceFrames[0].GetOriginX() == newFrames[0].GetOriginX() && sourceFrames[0].GetOriginY() == newFrames[0].GetOriginY())
                {
                    reused = true;
                    scaledWidth = scaledFrames[0].GetOriginX();
                    scaledHeight = scaledFrames[0].GetOriginY();
                }

                for (int i = 0; i < sourceFrames.Length; i++)
                {
                    // A scaled entry that is the source itself is only dropped, since the source
                    // is disposed next; a separate scaled buffer is kept as a spare.
                    if ((object)(scaledFrames[i]) == (object)(sourceFrames[i]))
                    {
                        scaledFrames[i] = null;
                    }
                    else
                    {
                        spareFrames[i] = scaledFrames[i];
                        scaledFrames[i] = null;
                    }

                    sourceFrames[i].Dispose();
                    sourceFrames[i] = null;
                }
            }
            else
            {
                // Some tiles stayed: the current scaled size applies, and only slots with a
                // replacement retire their old images.
                scaledWidth = scaledFrames[0].GetOriginX();
                scaledHeight = scaledFrames[0].GetOriginY();
                for (int i = 0; i < sourceFrames.Length; i++)
                {
                    if (newFrames[i] != null)
                    {
                        if ((object)(scaledFrames[i]) == (object)(sourceFrames[i]))
                        {
                            scaledFrames[i] = null;
                        }
                        else
                        {
                            spareFrames[i] = scaledFrames[i];
                            scaledFrames[i] = null;
                        }

                        sourceFrames[i].Dispose();
                        sourceFrames[i] = null;
                    }
                }
            }
        }
        else
        {
            // Nothing loaded and nothing valid to load: no change at all.
            if (invalid) { return; }
            hadFrames = false;
        }

        if (!invalid)
        {
            // reused must be tested first, because in that case newFrames[0] may already be
            // disposed and null.
            if (!reused && !newFrames[0].TryDispatchTwelveRefs(canvas.GetOriginX(), canvas.GetOriginY(), ref scaledWidth, ref scaledHeight,
            ref columnX0, ref columnX1, ref columnX2, ref columnX3, ref columnX4,
            ref rowY0, ref rowY1, ref rowY2, ref rowY3, ref rowY4, false))
            {
                throw new InvalidStateException();
            }
            for (int i = 0; i < sourceFrames.Length; i++)
            {
                // Slots whose tile stayed are null here and are skipped.
                if (newFrames[i] != null)
                {
                    sourceFrames[i] = newFrames[i];
                    newFrames[i] = null;
                    // A tile already at the scaled size is shared as its own scaled image;
                    // otherwise a spare buffer is filled by StampMasked, or Contrast makes a new
                    // one.
                    if (sourceFrames[i].GetOriginX() == scaledWidth && sourceFrames[i].GetOriginY() == scaledHeight)
                    {
                        scaledFrames[i] = sourceFrames[i];
                    }
                    else if (spareFrames[i] != null)
                    {
                        scaledFrames[i] = spareFrames[i];
                        spareFrames[i] = null;
                        if (!sourceFrames[i].StampMasked(18u, scaledFrames[i] as PooledBitmap, scaledWidth, scaledHeight))
                        {
                            throw new InvalidStateException();
                        }
                    }
                    else
                    {
                        scaledFrames[i] = sourceFrames[i].Contrast(18u, scaledWidth, scaledHeight);
                        if (scaledFrames[i] == null)
                        {
                            throw new InvalidStateException();
                        }
                    }
                }
            }
            // ComposeGridLarge gets true only when loaded tiles were replaced and the layout
            // recomputed; the first load and the kept-layout cases pass false.
            if (hadFrames && !reused)
            {
                canvas.ComposeGridLarge(scaledFrames[0], scaledFrames[1], scaledFrames[2], scaledFrames[3], scaledFrames[4], scaledFrames[5],
                scaledFrames[6], scaledFrames[7], scaledFrames[8], scaledFrames[9], scaledFrames[10], scaledFrames[11], scaledFrames[12],
                scaledFrames[13], scaledFrames[14], scaledFrames[15], scaledFrames[16], scaledFrames[17], scaledFrames[18],
                scaledFrames[19], scaledFrames[20], scaledFrames[21], scaledFrames[22], scaledFrames[23], scaledFrames[24], true, format);
            }
            else
            {
                canvas.ComposeGridLarge(scaledFrames[0], scaledFrames[1], scaledFrames[2], scaledFrames[3], scaledFrames[4], scaledFrames[5],
                scaledFrames[6], scaledFrames[7], scaledFrames[8], scaledFrames[9], scaledFrames[10], scaledFrames[11], scaledFrames[12],
                scaledFrames[13], scaledFrames[14], scaledFrames[15], scaledFrames[16], scaledFrames[17], scaledFrames[18],
                scaledFrames[19], scaledFrames[20], scaledFrames[21], scaledFrames[22], scaledFrames[23], scaledFrames[24], false, format);
            }

            if (selectedIndex >= 0 && selectedIndex <= 24)
            {
                ToggleHighlight();
            }
            needsRepaint = true;
            if (updateDepth == 0 && pressed && IsActive() && !initializing)
            {
                (host as IClickable).SetHitTarget(this, false);
            }
        }
        else
        {
            // Invalid input while tiles were loaded: those tiles are already disposed, and the
            // canvas gets TryInvokeWithIntsAndFlags at the control's size instead of a
            // composition.
            canvas.TryInvokeWithIntsAndFlags(Width(), Height(), true, format);
            needsRepaint = true;
            if (updateDepth == 0 && pressed && IsActive() && !initializing)
            {
                (host as IClickable).SetHitTarget(this, false);
            }
        }
    }

    /// <summary>
    /// Entry 0 stands for the set, since ApplyFrames fills or clears all 25 slots together.
    /// </summary>
    internal bool HasFrames()
    {
        if (sourceFrames[0] != null) { return true; }
        return (false);
    }

    /// <summary>
    /// Opens a batch; each call needs a matching Arrange.
    /// </summary>
    public void Show() =>
        updateDepth++;

    /// <summary>
    /// Closes a batch; more Arrange than Show calls throw. When the outermost batch closes after
    /// construction with a repaint pending, the canvas is rebuilt if missing or the wrong size,
    /// otherwise the host is told when pressed and active. needsRepaint stays set until
    /// PaintCanvas.
    /// </summary>
    public void Arrange()
    {
        updateDepth--;
        if (updateDepth < 0) { throw new InvalidStateException(); }
        if (updateDepth == 0 && needsRepaint && !initializing)
        {
            if (canvas == null || canvas.GetOriginX() != Width() || canvas.GetOriginY() != Height())
            {
                RebuildCanvas();
                return;
            }
            if (pressed)
            {
                if (IsActive())
                {
                    (host as IClickable).SetHitTarget(this, false);
                }
            }
        }
    }

    /// <summary>
    /// Nothing can be placed inside this control, so any call throws.
    /// </summary>
    public void SetParent(IControlElement parent) => throw new InvalidStateException();
    public void SetBackColor(Color color)
    {
    }

    /// <summary>
    /// Reports the current batch depth.
    /// </summary>
    public int GetKind() => updateDepth;

    /// <summary>
    /// True only when the control sits at host position (0, 0); IsReadOnly applies the same test.
    /// </summary>
    public bool IsLocked()
    {
        if (Location().X == 0)
        {
            if (Location().Y == 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsReadOnly()
    {
        if (Location().X == 0)
        {
            if (Location().Y == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Opens a busy period; the first level saves the current cursor and switches to the wait
    /// cursor, nested calls only count.
    /// </summary>
    public void Update()
    {
        busyCount++;
        if (busyCount == 1)
        {
            savedCursor = currentCursor;
            currentCursor = AppEnvironment.WaitCursor;
        }
    }

    /// <summary>
    /// Closes a busy period; the outermost one restores the saved cursor, and an unmatched call
    /// throws.
    /// </summary>
    public void Repaint()
    {
        busyCount--;
        if (busyCount < 0) { throw new InvalidStateException(); }
        if (busyCount == 0)
        {
            currentCursor = savedCursor;
        }
    }

    /// <summary>
    /// While busy, reports the cursor to be restored rather than the wait cursor.
    /// </summary>
    public Cursor GetCursor()
    {
        if (currentCursor == AppEnvironment.WaitCursor)
        {
            return (savedCursor);
        }
        else
        {
            return (currentCursor);
        }
    }

    /// <summary>
    /// Null and the wait cursor itself are rejected; while busy, the new cursor replaces the saved
    /// one so it appears when the busy period ends.
    /// </summary>
    public void SetCursor(Cursor cursor)
    {
        if (cursor == null) { throw new InvalidArgumentException(); }
        if (cursor == AppEnvironment.WaitCursor) { throw new InvalidArgumentException(); }

        if (currentCursor == AppEnvironment.WaitCursor)
        {
            savedCursor = cursor;
        }
        else
        {
            currentCursor = cursor;
        }
    }

    /// <summary>
    /// Reports the current busy count.
    /// </summary>
    public int GetLayer() => busyCount;

    /// <summary>
    /// Receives the control whose selection changed; see NotifySelectionChanged for when it is
    /// called.
    /// </summary>
    public delegate void ChangedHandler(TileGridControl sender);
}
