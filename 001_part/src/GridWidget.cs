using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed partial class GridWidget : ControlBase, IHitTestable, IVisualElement
{
    public const uint ZeroFlags = 0u;
    /// <summary>
    /// When set, NotifyLayoutChanged and ContainsPoint create a HoverTracker on first use, and
    /// ContainsPoint also calls HoverTracker.Track on each qualifying hit.
    /// </summary>
    private bool trackHover;
    /// <summary>
    /// Created lazily, and only once a host control exists; NotifyLayoutChanged runs the layout
    /// callback and the pane refresh only while this is non-null.
    /// </summary>
    private HoverTracker hoverTracker;
    /// <summary>
    /// Lets ContainsPoint and IsPointHit still select slots while cursorLockCount is above zero.
    /// </summary>
    private bool hitWhileLocked;
    /// <summary>
    /// Set by every change that alters what is drawn and cleared only by DrawSurface; Deselect
    /// reads it to decide whether deferred work must run when the update count returns to zero.
    /// </summary>
    private bool needsRepaint;
    /// <summary>
    /// Nesting depth of BringToFront over SendToBack; the cursor swap happens only on the 0 to 1
    /// and 1 to 0 transitions.
    /// </summary>
    private int cursorLockCount;
    /// <summary>
    /// Holds the cursor that was current when the lock began; SetCursor writes here instead of
    /// currentCursor while the lock is held.
    /// </summary>
    private Cursor savedCursor;
    /// <summary>
    /// Holds CursorCatalog.Default while the cursor lock is held, which GetCursor and SetCursor
    /// test to detect the locked state.
    /// </summary>
    private Cursor currentCursor;
    /// <summary>
    /// Callback passed to Create; NotifyLayoutChanged invokes it with this widget after the active
    /// slot changes, but only when a hover tracker exists.
    /// </summary>
    private GridWidget.LayoutChangedHandler layoutChanged;
    /// <summary>
    /// Checked before every repaint request and in Deselect; while set, state changes are still
    /// recorded but the owner is not asked to handle the widget.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Set to true by every Create overload that does not take it as an argument.
    /// </summary>
    private bool pressed;
    /// <summary>
    /// Widget width and height; GetTabIndex returns Width and GetBorderWidth returns Height, and
    /// RebuildSurface compares the surface dimensions against them.
    /// </summary>
    private Size size;
    /// <summary>
    /// Read by ContainsPoint and IsPointHit to decide whether a hit selects a slot; Show, Hide,
    /// Focus and SetEnabled change it.
    /// </summary>
    private bool visible;
    /// <summary>
    /// Caller bitmaps at natural size, one per slot; ReplaceCells fills and empties them as a set
    /// and disposes them when they are replaced.
    /// </summary>
    private IBitmap[] cells;
    /// <summary>
    /// Per-slot bitmaps at the cell size GetDimension computed; an entry may be the very object in
    /// cells when no scaling is needed, which ReplaceCells checks so an aliased bitmap is never
    /// moved into spareCells.
    /// </summary>
    private IBitmap[] scaledCells;
    /// <summary>
    /// Previously scaled bitmaps kept for reuse; when a slot next needs scaling, CopyToExact
    /// refills the spare instead of DuplicateKeyed creating a new bitmap.
    /// </summary>
    private IBitmap[] spareCells;
    /// <summary>
    /// Off-screen image at widget size holding the drawn cells and the highlight; DrawSurface draws
    /// it to the Graphics at the widget location.
    /// </summary>
    private PixelSurface surface;
    /// <summary>
    /// Passed unchanged to every surface create, resize, draw and clear call.
    /// </summary>
    private uint renderingIntent;
    /// <summary>
    /// Host control; cast to IVisualElement for availability and focus checks and to
    /// IPointerHandler for repaint requests.
    /// </summary>
    private Control owner;
    /// <summary>
    /// Top-left corner in the owner's coordinates; hit tests subtract it to get widget-local
    /// points.
    /// </summary>
    private Point position;
    /// <summary>
    /// Deferral count raised by Select and lowered by Deselect; while above zero, painting and
    /// owner repaint requests are skipped and only needsRepaint is recorded.
    /// </summary>
    private int requestedUpdates;
    /// <summary>
    /// Left edges of the cell columns, written by GetDimension; all five are used when row4 is
    /// zero, otherwise column4 is ignored.
    /// </summary>
    private int column0;
    private int column1;
    private int column2;
    private int column3;
    private int column4;
    /// <summary>
    /// Top edges of the cell rows, also written by GetDimension; row4 equal to zero selects the
    /// five-column, four-row layout, any other value the four-column, five-row layout.
    /// </summary>
    private int row0;
    private int row1;
    private int row2;
    private int row3;
    private int row4;
    /// <summary>
    /// Index 0 to 19 of the highlighted slot, or -1 for none when allowNoSelection permits it.
    /// </summary>
    private int activeSlot;
    /// <summary>
    /// When set, SetActiveSlot treats an out-of-range index as clearing the selection instead of
    /// throwing.
    /// </summary>
    private bool allowNoSelection;
    /// <summary>
    /// Guards registry; Register spins on TryAcquire until it receives a non-zero token, which
    /// Release needs.
    /// </summary>
    private static SpinLock slotLock;
    /// <summary>
    /// Static table of widgets; null entries are free slots, and Register grows it by 1024 entries
    /// when it is full.
    /// </summary>
    private static GridWidget[] registry;

    /// <summary>
    /// Starts the registry with 1024 free slots before any widget exists.
    /// </summary>
    static GridWidget()
    {
        GridWidget.slotLock = new SpinLock();
        GridWidget.registry = new GridWidget[1024];
        for (int index = 0; index < GridWidget.registry.Length; index++)
        {
            GridWidget.registry[index] = null;
        }
    }

    /// <summary>
    /// Convenience overloads: the layout callback defaults to null, and hover tracking, pressed and
    /// visible default to true; each forwards to CreateInternal.
    /// </summary>
    internal static GridWidget Create(IVisualElement owner, uint renderingIntent, Point position, Size size)
    {
        return CreateInternal(owner, renderingIntent, position, size, null, true, true, true);
    }

    internal static GridWidget Create(IVisualElement owner, uint renderingIntent, Point position, Size size, LayoutChangedHandler handler)
    {
        return CreateInternal(owner, renderingIntent, position, size, handler, true, true, true);
    }

    /// <summary>
    /// Lets the caller turn hover tracking off; with it off and no tracker, NotifyLayoutChanged
    /// never calls the layout callback.
    /// </summary>
    internal static GridWidget Create(IVisualElement owner, uint renderingIntent, Point position, Size size, LayoutChangedHandler handler, bool trackHover)
    {
        return CreateInternal(owner, renderingIntent, position, size, handler, trackHover, true, true);
    }

    /// <summary>
    /// Visible is not exposed by any of these overloads and is always passed as true.
    /// </summary>
    internal static GridWidget Create(IVisualElement owner, uint renderingIntent, Point position, Size size, LayoutChangedHandler handler, bool trackHover, bool pressed)
    {
        return CreateInternal(owner, renderingIntent, position, size, handler, trackHover, pressed, true);
    }

    /// <summary>
    /// Rejects a null owner with NullArgumentFault before constructing anything, then passes the
    /// new widget to owner.SetParent before returning it. The widget's own SetParent throws, so the
    /// link is made only through the owner's method.
    /// </summary>
    internal static GridWidget CreateInternal(IVisualElement owner, uint renderingIntent, Point position, Size size, LayoutChangedHandler handler, bool trackHover, bool pressed, bool visible)
    {
        GridWidget obj = null;
        if (owner == null)
        {
            throw new NullArgumentFault();
        }

        obj = new GridWidget(owner, renderingIntent, position, size, handler, trackHover,
        pressed, visible);

        owner.SetParent(obj);
        return obj;
    }

    /// <summary>
    /// Adds a widget to the first free registry slot under slotLock. A widget already present
    /// raises InvalidStateFault, which the catch block absorbs after releasing the lock, so the
    /// call returns with the registry unchanged; any other exception is absorbed the same way.
    /// </summary>
    private static void Register(GridWidget widget)
    {
        int token = 0;
        GridWidget[] oldRegistry = null;
        if (widget == null)
        {
            throw new NullArgumentFault();
        }

        try
        {
            // Spin until the lock hands back a non-zero token; the same token must be given to
            // Release.
            do
            {
                GridWidget.slotLock.TryAcquire(ref token);
            }
            while (token == 0);

            // The duplicate scan covers the whole table before any slot is taken.
            for (int index = 0; index < GridWidget.registry.Length; index++)
            {
                if (GridWidget.registry[index] == widget)
                {
                    throw new InvalidStateFault();
                }
            }

            // The first free slot wins, and the lock is released before returning from inside the
            // loop.
            for (int index = 0; index < GridWidget.registry.Length; index++)
            {
                if (GridWidget.registry[index] == null)
                {
                    GridWidget.registry[index] = widget;
                    GridWidget.slotLock.Release(token);
                    return;
                }
            }

            // Table full: grow by 1024. With 1024 entries the new table has 2048, old entries are
            // copied to 0..1023, the widget goes to index 1024 and 1025..2047 stay free. Old
            // entries are nulled so the discarded array holds no references.
            oldRegistry = GridWidget.registry;
            GridWidget.registry = new GridWidget[oldRegistry.Length + 1024];
            for (int index = 0; index < oldRegistry.Length; index++)
            {
                GridWidget.registry[index] = oldRegistry[index];
                oldRegistry[index] = null;
            }
            GridWidget.registry[oldRegistry.Length] = widget;
            for (int index = oldRegistry.Length + 1; index < GridWidget.registry.Length; index++)
            {
                GridWidget.registry[index] = null;
            }
            oldRegistry = null;
            GridWidget.slotLock.Release(token);
        }
        catch (Exception)
        {
            // Release only when the lock was taken; a fault before acquisition leaves the token at
            // zero.
            if (token != 0)
            {
                GridWidget.slotLock.Release(token);
            }
        }
    }

    public Point GetLocation()
    {
        return this.position;
    }

    /// <summary>
    /// An index at or past the cell count raises NullArgumentFault and an empty slot returns null;
    /// otherwise the caller receives what CloneWithKeyed returns rather than the stored entry.
    /// </summary>
    internal IBitmap GetCell(uint index)
    {
        if (index >= this.cells.Length)
        {
            throw new NullArgumentFault();
        }

        if (this.cells[index] == null)
        {
            return null;
        }

        return this.cells[index].CloneWithKeyed(15u);
    }

    public Size GetSize()
    {
        return this.size;
    }

    internal int GetActiveSlot()
    {
        return this.activeSlot;
    }

    /// <summary>
    /// Runs after the active slot changes. It creates the hover tracker when tracking is on and a
    /// host is set, and only when a tracker exists does it update the tracker, call layoutChanged
    /// and refresh the owner's content pane; with tracking off and no tracker, none of that
    /// happens.
    /// </summary>
    private void NotifyLayoutChanged()
    {
        if (this.trackHover && GetHostControl() != null && this.hoverTracker == null)
        {
            this.hoverTracker = HoverTracker.Create((IVisualElement)this.owner);
        }

        if (this.hoverTracker != null)
        {
            this.hoverTracker.ActivateOrUpdate();

            if (this.layoutChanged != null)
            {
                this.layoutChanged(this);
            }

            ContentPane.Refresh((IVisualElement)this.owner);
        }
    }

    /// <summary>
    /// Draws at the active slot's cell rectangle, using the scaled size of slot 0 for every slot
    /// because all cells share one size. Slots map row-major: slot 7 goes to column2, row1 in the
    /// five-column layout and to column3, row1 in the four-column one. A failed DrawImage raises
    /// InvalidStateFault.
    /// </summary>
    private void HighlightActiveSlot()
    {
        bool clipped = false;
        // Five columns by four rows: slots 0 to 4 are on row0, 5 to 9 on row1, 10 to 14 on row2
        // and 15 to 19 on row3, so the slot is row times five plus column.
        if (this.row4 == 0)
        {
            switch (this.activeSlot)
            {
                case 0:
                    if (!this.surface.DrawImage(this.column0, this.row0, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 1:
                    if (!this.surface.DrawImage(this.column1, this.row0, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 2:
                    if (!this.surface.DrawImage(this.column2, this.row0, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 3:
                    if (!this.surface.DrawImage(this.column3, this.row0, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 4:
                    if (!this.surface.DrawImage(this.column4, this.row0, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 5:
                    if (!this.surface.DrawImage(this.column0, this.row1, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 6:
                    if (!this.surface.DrawImage(this.column1, this.row1, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 7:
                    if (!this.surface.DrawImage(this.column2, this.row1, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 8:
                    if (!this.surface.DrawImage(this.column3, this.row1, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 9:
                    if (!this.surface.DrawImage(this.column4, this.row1, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 10:
                    if (!this.surface.DrawImage(this.column0, this.row2, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 11:
                    if (!this.surface.DrawImage(this.column1, this.row2, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 12:
                    if (!this.surface.DrawImage(this.column2, this.row2, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 13:
                    if (!this.surface.DrawImage(this.column3, this.row2, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 14:
                    if (!this.surface.DrawImage(this.column4, this.row2, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 15:
                    if (!this.surface.DrawImage(this.column0, this.row3, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 16:
                    if (!this.surface.DrawImage(this.column1, this.row3, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 17:
                    if (!this.surface.DrawImage(this.column2, this.row3, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 18:
                    if (!this.surface.DrawImage(this.column3, this.row3, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 19:
                    if (!this.surface.DrawImage(this.column4, this.row3, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                // Reached for -1 or any index past 19, so callers check the range before calling.
                default:
                    throw new InvalidStateFault();
            }
        }
        else
        {
            // Four columns by five rows, column4 unused: the slot is row times four plus column,
            // so slots 0 to 3 are on row0 and 16 to 19 on row4.
            switch (this.activeSlot)
            {
                case 0:
                    if (!this.surface.DrawImage(this.column0, this.row0, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 1:
                    if (!this.surface.DrawImage(this.column1, this.row0, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 2:
                    if (!this.surface.DrawImage(this.column2, this.row0, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 3:
                    if (!this.surface.DrawImage(this.column3, this.row0, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 4:
                    if (!this.surface.DrawImage(this.column0, this.row1, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 5:
                    if (!this.surface.DrawImage(this.column1, this.row1, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 6:
                    if (!this.surface.DrawImage(this.column2, this.row1, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 7:
                    if (!this.surface.DrawImage(this.column3, this.row1, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 8:
                    if (!this.surface.DrawImage(this.column0, this.row2, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 9:
                    if (!this.surface.DrawImage(this.column1, this.row2, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 10:
                    if (!this.surface.DrawImage(this.column2, this.row2, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 11:
                    if (!this.surface.DrawImage(this.column3, this.row2, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 12:
                    if (!this.surface.DrawImage(this.column0, this.row3, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 13:
                    if (!this.surface.DrawImage(this.column1, this.row3, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 14:
                    if (!this.surface.DrawImage(this.column2, this.row3, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 15:
                    if (!this.surface.DrawImage(this.column3, this.row3, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 16:
                    if (!this.surface.DrawImage(this.column0, this.row4, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 17:
                    if (!this.surface.DrawImage(this.column1, this.row4, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 18:
                    if (!this.surface.DrawImage(this.column2, this.row4, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                case 19:
                    if (!this.surface.DrawImage(this.column3, this.row4, this.scaledCells[0].GetWidth(), this.scaledCells[0].GetHeight(), 2, ref clipped))
                    {
                        throw new InvalidStateFault();
                    }

                    break;

                default:
                    throw new InvalidStateFault();
            }
        }
    }

    /// <summary>
    /// Accepts indices 0 to 19. Setting the current slot again does nothing, not even a layout
    /// notification. A change draws at the old slot, stores the new index, draws at the new slot,
    /// requests a repaint and calls NotifyLayoutChanged; the drawing steps are skipped while no
    /// scaled cells exist.
    /// </summary>
    internal void SetActiveSlot(int slot)
    {
        if (slot >= 0 && slot <= 19)
        {
            if (slot != this.activeSlot)
            {
                // The old slot must be drawn before the index moves, since HighlightActiveSlot
                // only reads activeSlot; swapping these steps would draw at the new slot twice and
                // never at the old one.
                if (this.scaledCells[0] != null && this.activeSlot >= 0 && this.activeSlot <= 19)
                {
                    HighlightActiveSlot();
                }

                this.activeSlot = slot;
                if (this.scaledCells[0] != null)
                {
                    HighlightActiveSlot();
                    this.needsRepaint = true;
                    // The repaint guard used throughout: while requestedUpdates is above zero the
                    // request waits for Deselect, and it is skipped entirely when not pressed,
                    // unavailable or disposed.
                    if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
                    {
                        (this.owner as IPointerHandler).HandlePointer(this, false);
                    }
                }

                // Runs even when no cells are loaded, because the index itself changed.
                NotifyLayoutChanged();
            }

            return;
        }

        // Out of range with no-selection allowed: the current highlight slot is drawn over and the
        // index becomes -1. This path notifies every time, even when the slot was already -1.
        if (this.allowNoSelection)
        {
            if (this.scaledCells[0] != null && this.activeSlot >= 0 && this.activeSlot <= 19)
            {
                HighlightActiveSlot();
                this.needsRepaint = true;
                if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
                {
                    (this.owner as IPointerHandler).HandlePointer(this, false);
                }
            }

            this.activeSlot = -1;
            NotifyLayoutChanged();
            return;
        }

        // Out of range while no-selection is not allowed.
        throw new NullArgumentFault();
    }

    /// <summary>
    /// Moves the widget without touching the surface, since the surface is drawn at the current
    /// location only at paint time. Unlike the other state changes, it passes true to
    /// HandlePointer.
    /// </summary>
    public void SetLocation(Point location)
    {
        this.position = location;
        this.needsRepaint = true;
        if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
        {
            (this.owner as IPointerHandler).HandlePointer(this, true);
        }
    }

    /// <summary>
    /// Compares the requested size with the stored one through GetTabIndex (width) and
    /// GetBorderWidth (height); the parameter shadows the size field. The two setters run between
    /// Select and Deselect, so no repaint is requested in between; Deselect then calls
    /// RebuildSurface if needsRepaint is set and the surface dimensions no longer match.
    /// </summary>
    public void SetSize(Size size)
    {
        if (size.Width != GetTabIndex() || size.Height != GetBorderWidth())
        {
            Select();
            SetBorderWidth(size.Width);
            SetTabIndex(size.Height);
            Deselect();
        }
    }

    public Control GetHostControl()
    {
        return this.owner;
    }

    /// <summary>
    /// Brings the surface in line with the widget size. A missing surface is created at widget size
    /// and the method returns at once, without laying out cells or requesting a repaint. Matching
    /// dimensions leave everything alone. Otherwise the surface is resized and, if cells are
    /// loaded, the layout is recomputed, the scaled cells are rebuilt as needed, all twenty are
    /// drawn, the highlight is reapplied and a repaint is requested.
    /// </summary>
    private void RebuildSurface()
    {
        int scaledWidth = 0;
        int scaledHeight = 0;
        if (this.surface == null)
        {
            this.surface = PixelSurface.CreateFilled(9u, GetTabIndex(), GetBorderWidth(), this.renderingIntent);
            return;
        }

        if (!((this.surface.GetWidth() == GetTabIndex()) && (this.surface.GetHeight() == GetBorderWidth())))
        {
            // Cells are loaded, so the cell size and origins must be recomputed for the new
            // surface size.
            if (this.cells[0] != null)
            {
                this.surface.ResizeFilled(9u, GetTabIndex(), GetBorderWidth(), this.renderingIntent);

                // GetDimension writes the scaled cell size and the ten origin fields; a false
                // result is raised as InvalidStateFault.
                if (!this.cells[0].GetDimension(this.surface.GetWidth(), this.surface.GetHeight(), ref scaledWidth,
                    ref scaledHeight, ref this.column0, ref this.column1, ref this.column2, ref this.column3,
                    ref this.column4, ref this.row0, ref this.row1, ref this.row2, ref this.row3, ref this.row4, false))
                {
                    throw new InvalidStateFault();
                }

                // Scaled entries alias the originals, so no scaling was in use. If the new cell
                // size differs from the natural size, each slot gets its own scaled bitmap, either
                // a spare refilled by CopyToExact or a new one from DuplicateKeyed.
                if (this.scaledCells[0] == this.cells[0])
                {
                    if (this.cells[0].GetWidth() != scaledWidth || this.cells[0].GetHeight() != scaledHeight)
                    {
                        for (int index = 0; index < this.cells.Length; index++)
                        {
                            if (this.spareCells[index] != null)
                            {
                                this.scaledCells[index] = this.spareCells[index];
                                this.spareCells[index] = null;
                                // The spare is cast to PixelSurface as the CopyToExact target; a
                                // false result is raised as InvalidStateFault.
                                if (!this.cells[index].CopyToExact(15u, this.scaledCells[index] as PixelSurface, scaledWidth, scaledHeight))
                                {
                                    throw new InvalidStateFault();
                                }
                            }
                            else
                            {
                                this.scaledCells[index] = this.cells[index].DuplicateKeyed(15u, scaledWidth, scaledHeight);
                                if (this.scaledCells[index] == null)
                                {
                                    throw new InvalidStateFault();
                                }
                            }
                        }
                    }

                    // All twenty scaled cells go to the surface in one call, and
                    // HighlightActiveSlot follows so the active slot is marked again on the newly
                    // drawn cells.
                    this.surface.Draw(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4],
                      this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10],
                      this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], this.scaledCells[15], this.scaledCells[16], this.scaledCells[17],
                      this.scaledCells[18], this.scaledCells[19], true, this.renderingIntent);
                    if (this.activeSlot >= 0 && this.activeSlot <= 19)
                    {
                        HighlightActiveSlot();
                    }

                    this.needsRepaint = true;
                    if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
                    {
                        (this.owner as IPointerHandler).HandlePointer(this, false);
                    }

                    return;
                }

                // Scaled entries are separate bitmaps. For 32 by 32 originals with old 24 by 24
                // scaled cells, a new cell size of 32 moves the scaled bitmaps into spareCells and
                // aliases the originals again, while a new size of 28 refills the existing scaled
                // bitmaps at 28 by 28.
                if (scaledWidth != this.scaledCells[0].GetWidth() || scaledHeight != this.scaledCells[0].GetHeight())
                {
                    if (this.cells[0].GetWidth() == scaledWidth && this.cells[0].GetHeight() == scaledHeight)
                    {
                        for (int index = 0; index < this.cells.Length; index++)
                        {
                            this.spareCells[index] = this.scaledCells[index];
                            this.scaledCells[index] = this.cells[index];
                        }
                    }
                    else
                    {
                        for (int index = 0; index < this.cells.Length; index++)
                        {
                            if (!this.cells[index].CopyToExact(15u, this.scaledCells[index] as PixelSurface, scaledWidth, scaledHeight))
                            {
                                throw new InvalidStateFault();
                            }
                        }
                    }
                }

                this.surface.Draw(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4],
                  this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10],
                  this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], this.scaledCells[15], this.scaledCells[16], this.scaledCells[17],
                  this.scaledCells[18], this.scaledCells[19], true, this.renderingIntent);
                if (this.activeSlot >= 0 && this.activeSlot <= 19)
                {
                    HighlightActiveSlot();
                }

                this.needsRepaint = true;
                if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
                {
                    (this.owner as IPointerHandler).HandlePointer(this, false);
                }

                return;
            }

            // No cells loaded: only the surface is resized, then a repaint is requested.
            this.surface.ResizeFilled(9u, GetTabIndex(), GetBorderWidth(), this.renderingIntent);
            this.needsRepaint = true;
            if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
            {
                (this.owner as IPointerHandler).HandlePointer(this, false);
            }
        }
    }

    /// <summary>
    /// Returns the stored width, which layout, surface and hit-test code use as the widget width.
    /// </summary>
    public int GetTabIndex()
    {
        return this.size.Width;
    }

    /// <summary>
    /// Returns the stored height, used the same way as the widget height.
    /// </summary>
    public int GetBorderWidth()
    {
        return this.size.Height;
    }

    public bool IsPressed()
    {
        return this.pressed;
    }

    /// <summary>
    /// Press and UpdateState set the pressed flag directly. Paint, hit testing and repaint requests
    /// require it to be set, except the repaint UpdateState asks for when it clears the flag.
    /// </summary>
    public void Press()
    {
        // Only the false to true transition requests a repaint; a second Press does nothing.
        if (!this.pressed)
        {
            this.pressed = true;
            this.needsRepaint = true;
            if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
            {
                (this.owner as IPointerHandler).HandlePointer(this, false);
            }
        }
    }

    public void UpdateState()
    {
        // A widget that is not pressed is left alone, so repeated calls request nothing.
        if (this.pressed)
        {
            this.pressed = false;
            this.needsRepaint = true;
            if (this.requestedUpdates == 0 && IsAvailable() && !this.disposed)
            {
                (this.owner as IPointerHandler).HandlePointer(this, false);
            }
        }
    }

    /// <summary>
    /// Toggles the pressed flag through Press or UpdateState, so the side effects of those methods
    /// apply.
    /// </summary>
    public void Release()
    {
        if (!this.pressed)
        {
            Press();
            return;
        }
        UpdateState();
    }

    /// <summary>
    /// Maps true to Press and false to UpdateState.
    /// </summary>
    public void SetSelected(bool on)
    {
        if (on)
        {
            Press();
            return;
        }
        UpdateState();
    }

    /// <summary>
    /// Both checks delegate to the owner viewed as IVisualElement.
    /// </summary>
    public bool IsFocusable()
    {
        return (this.owner as IVisualElement).IsFocusable();
    }

    public bool IsAvailable()
    {
        return (this.owner as IVisualElement).IsAvailable();
    }

    public bool IsVisible()
    {
        return this.visible;
    }

    /// <summary>
    /// Changes visibility only on an actual transition; the repaint request still needs the widget
    /// to be pressed.
    /// </summary>
    public void Show()
    {
        if (!this.visible)
        {
            this.visible = true;
            this.needsRepaint = true;
            if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
            {
                (this.owner as IPointerHandler).HandlePointer(this, false);
            }
        }
    }

    public void Hide()
    {
        if (this.visible)
        {
            this.visible = false;
            this.needsRepaint = true;
            if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
            {
                (this.owner as IPointerHandler).HandlePointer(this, false);
            }
        }
    }

    /// <summary>
    /// Toggles visibility: shows a hidden widget and hides a visible one.
    /// </summary>
    public void Focus()
    {
        if (!this.visible)
        {
            Show();
            return;
        }
        Hide();
    }

    /// <summary>
    /// Maps true to Show and false to Hide.
    /// </summary>
    public void SetEnabled(bool on)
    {
        if (on)
        {
            Show();
            return;
        }
        Hide();
    }

    /// <summary>
    /// True only when the point is in the widget rectangle and the widget is pressed and available;
    /// unlike ContainsPoint, it never changes the active slot. Rectangle.Contains excludes the
    /// right and bottom edges: at position (10,20) with size 50 by 30, (59,49) hits and (60,20)
    /// misses.
    /// </summary>
    internal bool HitTest(Point point)
    {
        if (new Rectangle(this.position.X, this.position.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (IsPressed() && IsAvailable())
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Takes a widget-local point, which must lie in 0..width-1 and 0..height-1 or
    /// NullArgumentFault is raised. Columns are tried from the rightmost and rows from the bottom,
    /// so the first origin at or before the point picks the cell, which relies on origins
    /// increasing left to right and top to bottom. A point in the gap between cells passes the
    /// origin test but fails the extent test, and the selection stays as it was.
    /// </summary>
    private void SelectSlotAt(int x, int y)
    {
        if ((x < 0) || (x >= GetTabIndex()))
        {
            throw new NullArgumentFault();
        }

        if ((y < 0) || (y >= GetBorderWidth()))
        {
            throw new NullArgumentFault();
        }

        // Without scaled cells there is no layout, so nothing is selected.
        if (this.scaledCells[0] != null)
        {
            if (this.row4 == 0)
            {
                // With columns at 0, 20, 40, 60 and 80 and 16-pixel cells, x = 85 lands here and
                // can select in column4, while x = 97 also lands here but fails x < 96 and selects
                // nothing.
                if (x >= this.column4)
                {
                    if (y >= this.row3)
                    {
                        // Extent check: the point must fall inside the cell, not just past its
                        // origin.
                        if (x < this.column4 + this.scaledCells[0].GetWidth() && y < this.row3 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(19);
                        }
                        return;
                    }
                    if (y >= this.row2)
                    {
                        if (x < this.column4 + this.scaledCells[0].GetWidth() && y < this.row2 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(14);
                        }
                        return;
                    }
                    if (y >= this.row1)
                    {
                        if (x < this.column4 + this.scaledCells[0].GetWidth() && y < this.row1 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(9);
                        }
                        return;
                    }
                    // Top row; a point above row0 falls through and nothing is selected.
                    if (y >= this.row0 && x < this.column4 + this.scaledCells[0].GetWidth() && y < this.row0 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(4);
                    }
                    return;
                }

                if (x >= this.column3)
                {
                    if (y >= this.row3)
                    {
                        if (x < this.column3 + this.scaledCells[0].GetWidth() && y < this.row3 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(18);
                        }
                        return;
                    }
                    if (y >= this.row2)
                    {
                        if (x < this.column3 + this.scaledCells[0].GetWidth() && y < this.row2 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(13);
                        }
                        return;
                    }
                    if (y >= this.row1)
                    {
                        if (x < this.column3 + this.scaledCells[0].GetWidth() && y < this.row1 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(8);
                        }
                        return;
                    }
                    if (y >= this.row0 && x < this.column3 + this.scaledCells[0].GetWidth() && y < this.row0 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(3);
                    }
                    return;
                }

                if (x >= this.column2)
                {
                    if (y >= this.row3)
                    {
                        if (x < this.column2 + this.scaledCells[0].GetWidth() && y < this.row3 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(17);
                        }
                        return;
                    }
                    if (y >= this.row2)
                    {
                        if (x < this.column2 + this.scaledCells[0].GetWidth() && y < this.row2 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(12);
                        }
                        return;
                    }
                    if (y >= this.row1)
                    {
                        if (x < this.column2 + this.scaledCells[0].GetWidth() && y < this.row1 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(7);
                        }
                        return;
                    }
                    if (y >= this.row0 && x < this.column2 + this.scaledCells[0].GetWidth() && y < this.row0 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(2);
                    }
                    return;
                }

                if (x >= this.column1)
                {
                    if (y >= this.row3)
                    {
                        if (x < this.column1 + this.scaledCells[0].GetWidth() && y < this.row3 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(16);
                        }
                        return;
                    }
                    if (y >= this.row2)
                    {
                        if (x < this.column1 + this.scaledCells[0].GetWidth() && y < this.row2 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(11);
                        }
                        return;
                    }
                    if (y >= this.row1)
                    {
                        if (x < this.column1 + this.scaledCells[0].GetWidth() && y < this.row1 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(6);
                        }
                        return;
                    }
                    if (y >= this.row0 && x < this.column1 + this.scaledCells[0].GetWidth() && y < this.row0 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(1);
                    }
                    return;
                }

                // Leftmost column; a point left of column0 skips this block and nothing is
                // selected.
                if (x >= this.column0)
                {
                    if (y >= this.row3)
                    {
                        if (x < this.column0 + this.scaledCells[0].GetWidth() && y < this.row3 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(15);
                        }
                        return;
                    }
                    if (y >= this.row2)
                    {
                        if (x < this.column0 + this.scaledCells[0].GetWidth() && y < this.row2 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(10);
                        }
                        return;
                    }
                    if (y >= this.row1)
                    {
                        if (x < this.column0 + this.scaledCells[0].GetWidth() && y < this.row1 + this.scaledCells[0].GetHeight())
                        {
                            SetActiveSlot(5);
                        }
                        return;
                    }
                    if (y >= this.row0 && x < this.column0 + this.scaledCells[0].GetWidth() && y < this.row0 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(0);
                    }
                }
                return;
            }

            // Four-column layout, used when row4 is non-zero; column4 is ignored and the slot is
            // row times four plus column, so column3 on row4 gives slot 19.
            if (x >= this.column3)
            {
                if (y >= this.row4)
                {
                    if (x < this.column3 + this.scaledCells[0].GetWidth() && y < this.row4 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(19);
                    }
                    return;
                }
                if (y >= this.row3)
                {
                    if (x < this.column3 + this.scaledCells[0].GetWidth() && y < this.row3 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(15);
                    }
                    return;
                }
                if (y >= this.row2)
                {
                    if (x < this.column3 + this.scaledCells[0].GetWidth() && y < this.row2 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(11);
                    }
                    return;
                }
                if (y >= this.row1)
                {
                    if (x < this.column3 + this.scaledCells[0].GetWidth() && y < this.row1 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(7);
                    }
                    return;
                }
                if (y >= this.row0 && x < this.column3 + this.scaledCells[0].GetWidth() && y < this.row0 + this.scaledCells[0].GetHeight())
                {
                    SetActiveSlot(3);
                }
                return;
            }

            if (x >= this.column2)
            {
                if (y >= this.row4)
                {
                    if (x < this.column2 + this.scaledCells[0].GetWidth() && y < this.row4 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(18);
                    }
                    return;
                }
                if (y >= this.row3)
                {
                    if (x < this.column2 + this.scaledCells[0].GetWidth() && y < this.row3 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(14);
                    }
                    return;
                }
                if (y >= this.row2)
                {
                    if (x < this.column2 + this.scaledCells[0].GetWidth() && y < this.row2 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(10);
                    }
                    return;
                }
                if (y >= this.row1)
                {
                    if (x < this.column2 + this.scaledCells[0].GetWidth() && y < this.row1 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(6);
                    }
                    return;
                }
                if (y >= this.row0 && x < this.column2 + this.scaledCells[0].GetWidth() && y < this.row0 + this.scaledCells[0].GetHeight())
                {
                    SetActiveSlot(2);
                }
                return;
            }

            if (x >= this.column1)
            {
                if (y >= this.row4)
                {
                    if (x < this.column1 + this.scaledCells[0].GetWidth() && y < this.row4 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(17);
                    }
                    return;
                }
                if (y >= this.row3)
                {
                    if (x < this.column1 + this.scaledCells[0].GetWidth() && y < this.row3 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(13);
                    }
                    return;
                }
                if (y >= this.row2)
                {
                    if (x < this.column1 + this.scaledCells[0].GetWidth() && y < this.row2 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(9);
                    }
                    return;
                }
                if (y >= this.row1)
                {
                    if (x < this.column1 + this.scaledCells[0].GetWidth() && y < this.row1 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(5);
                    }
                    return;
                }
                if (y >= this.row0 && x < this.column1 + this.scaledCells[0].GetWidth() && y < this.row0 + this.scaledCells[0].GetHeight())
                {
                    SetActiveSlot(1);
                }
                return;
            }

            // Leftmost column of the four-column layout, holding slots 0, 4, 8, 12 and 16 from top
            // to bottom.
            if (x >= this.column0)
            {
                if (y >= this.row4)
                {
                    if (x < this.column0 + this.scaledCells[0].GetWidth() && y < this.row4 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(16);
                    }
                    return;
                }
                if (y >= this.row3)
                {
                    if (x < this.column0 + this.scaledCells[0].GetWidth() && y < this.row3 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(12);
                    }
                    return;
                }
                if (y >= this.row2)
                {
                    if (x < this.column0 + this.scaledCells[0].GetWidth() && y < this.row2 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(8);
                    }
                    return;
                }
                if (y >= this.row1)
                {
                    if (x < this.column0 + this.scaledCells[0].GetWidth() && y < this.row1 + this.scaledCells[0].GetHeight())
                    {
                        SetActiveSlot(4);
                    }
                    return;
                }
                if (y >= this.row0 && x < this.column0 + this.scaledCells[0].GetWidth() && y < this.row0 + this.scaledCells[0].GetHeight())
                {
                    SetActiveSlot(0);
                }
            }
        }
    }

    /// <summary>
    /// Checks whether a point lies inside the widget and, if so, selects the cell under it.
    /// </summary>
    /// <param name="point">A point to check.</param>
    /// <returns>A boolean value.</returns>
    public bool ContainsPoint(Point point)
    {
        int x = 0;
        int y = 0;
        bool tracked = false;
        // The return value depends only on containment, pressed and available; visibility,
        // focusability and the cursor lock decide only whether a slot is selected, so a hidden
        // widget still reports a hit.
        if (new Rectangle(this.position.X, this.position.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (IsPressed() && IsAvailable())
            {
                if (IsVisible() && IsFocusable())
                {
                    // While the cursor lock is held, selection is skipped unless hitWhileLocked is
                    // set.
                    if (this.cursorLockCount == 0 || this.hitWhileLocked)
                    {
                        // Creates the hover tracker on the first qualifying hit, under the same
                        // rule NotifyLayoutChanged uses.
                        if (this.trackHover && GetHostControl() != null && this.hoverTracker == null)
                        {
                            this.hoverTracker = HoverTracker.Create((IVisualElement)this.owner);
                        }

                        if (this.trackHover)
                        {
                            HoverTracker.Track(this.owner, ref tracked);
                        }

                        // Converts to widget-local coordinates; the containment test above keeps
                        // the result inside SelectSlotAt's accepted range. Position (10,20) and
                        // point (35,28) give (25,8).
                        x = point.X - GetLocation().X;
                        y = point.Y - GetLocation().Y;
                        SelectSlotAt(x, y);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Checks whether a point lies inside the widget and, if so, selects the cell under it.
    /// </summary>
    /// <param name="point">A point to check.</param>
    /// <returns>A boolean value.</returns>
    public bool IsPointHit(Point point)
    {
        int x = 0;
        int y = 0;
        // Same rules and result as ContainsPoint, but without any hover tracker work.
        if (new Rectangle(this.position.X, this.position.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (IsPressed() && IsAvailable())
            {
                if (IsVisible() && IsFocusable())
                {
                    if (this.cursorLockCount == 0 || this.hitWhileLocked)
                    {
                        x = point.X - GetLocation().X;
                        y = point.Y - GetLocation().Y;
                        SelectSlotAt(x, y);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Draws the widget inside a paint event callback.
    /// </summary>
    /// <param name="graphics">A graphics context.</param>
    /// <param name="rectangle">A rectangle within the paint event.</param>
    public void Paint(Graphics graphics, Rectangle rectangle)
    {
        // The intersection test keeps paint events for other regions from redrawing this widget.
        if (this.requestedUpdates == 0 && IsPressed() && IsAvailable() && rectangle.IntersectsWith(new Rectangle(new Point(this.position.X, this.position.Y), this.size)))
        {
            DrawSurface(graphics, rectangle);
        }
    }

    /// <summary>
    /// The surface is drawn at the current location, so moving the widget needs only a repaint, not
    /// a surface rebuild.
    /// </summary>
    private void DrawSurface(Graphics graphics, Rectangle rectangle)
    {
        if (this.requestedUpdates == 0 && IsPressed() && IsAvailable())
        {
            // Clearing the flag here stops Deselect from requesting another repaint for work
            // already painted.
            this.needsRepaint = false;
            if (graphics != null)
            {
                this.surface.Draw(graphics, GetLocation().X, GetLocation().Y);
            }
        }
    }

    /// <summary>
    /// Does not keep the caller's bitmaps: each is copied with CloneWithKeyed and the copies go to
    /// ReplaceCells, which owns them. A null array, any null entry or any entry whose size differs
    /// from entry 0 clears the widget instead, and an array of the wrong length raises
    /// NullArgumentFault. If every entry matches the current cell by CheckEquals, nothing is
    /// copied.
    /// </summary>
    internal void SetCells(IBitmap[] original)
    {
        IBitmap[] clonedCopy = null;
        bool reset = false;
        bool unchanged = true;
        if (original != null)
        {
            if (original.Length != this.cells.Length)
            {
                throw new NullArgumentFault();
            }

            reset = false;
            for (int index = 0; index < this.cells.Length; index++)
            {
                if (original[index] == null)
                {
                    reset = true;
                    break;
                }

                if (index > 0)
                {
                    if ((original[0].GetWidth() != original[index].GetWidth()) ||
                    (original[0].GetHeight() != original[index].GetHeight()))
                    {
                        reset = true;
                        break;
                    }
                }
            }
        }
        else
        {
            reset = true;
        }

        // Invalid input clears any loaded cells; with nothing loaded there is nothing to clear.
        if (reset)
        {
            if (this.cells[0] != null)
            {
                ReplaceCells(null);
            }

            return;
        }

        if (this.cells[0] != null)
        {
            unchanged = true;
            for (int index1 = 0; index1 < this.cells.Length; index1++)
            {
                if (!this.cells[index1].CheckEquals(original[index1]))
                {
                    unchanged = false;
                    break;
                }
            }

            if (unchanged)
            {
                return;
            }

            // If any clone comes back null, the clones made so far are disposed and null is passed
            // on, so a failed copy clears the widget instead of loading a partial set.
            clonedCopy = new IBitmap[this.cells.Length];
            for (int index2 = 0; index2 < this.cells.Length; index2++)
            {
                clonedCopy[index2] = original[index2].CloneWithKeyed(15u);
                if (clonedCopy[index2] == null)
                {
                    for (int index3 = 0; index3 < index2; index3++)
                    {
                        clonedCopy[index3].Dispose();
                        clonedCopy[index3] = null;
                    }
                    clonedCopy = null;
                    break;
                }
            }
            ReplaceCells(clonedCopy);
            return;
        }

        // No cells loaded yet, so the copies are made without any comparison.
        clonedCopy = new IBitmap[this.cells.Length];
        for (int index4 = 0; index4 < this.cells.Length; index4++)
        {
            clonedCopy[index4] = original[index4].CloneWithKeyed(15u);
            if (clonedCopy[index4] == null)
            {
                for (int index5 = 0; index5 < index4; index5++)
                {
                    clonedCopy[index5].Dispose();
                    clonedCopy[index5] = null;
                }
                clonedCopy = null;
                break;
            }
        }
        ReplaceCells(clonedCopy);
    }

    /// <summary>
    /// Takes ownership of the bitmaps in the given array: each entry is either moved into cells or
    /// disposed, and its array slot is set to null either way, so callers must not use those
    /// bitmaps afterwards. Invalid input (a null entry or a mismatched size; a wrong length raises
    /// NullArgumentFault) is disposed and treated as a request to clear. Entries equal to the
    /// current cell are dropped, and only the differing slots are replaced within the existing
    /// layout.
    /// </summary>
    internal void ReplaceCells(IBitmap[] original)
    {
        int scaledWidth = 0;
        int scaledHeight = 0;
        bool hadCells = false;
        bool empty = false;
        bool unchanged = true;
        bool keepLayout = false;
        if (original != null)
        {
            if (original.Length != this.cells.Length)
            {
                throw new NullArgumentFault();
            }

            empty = false;
            for (int index = 0; index < this.cells.Length; index++)
            {
                if (original[index] == null)
                {
                    empty = true;
                    break;
                }

                if (index > 0)
                {
                    if ((original[0].GetWidth() != original[index].GetWidth()) ||
                    (original[0].GetHeight() != original[index].GetHeight()))
                    {
                        empty = true;
                        break;
                    }
                }
            }
            // Invalid set: whatever the array holds is disposed, then the call continues as a
            // clear request.
            if (empty)
            {
                for (int index1 = 0; index1 < this.cells.Length; index1++)
                {
                    if (original[index1] != null)
                    {
                        original[index1].Dispose();
                        original[index1] = null;
                    }
                }
            }
        }
        else
        {
            empty = true;
        }

        // The surface must exist before cells are laid out on it; RebuildSurface creates it at
        // widget size.
        if (this.surface == null)
        {
            RebuildSurface();
        }

        if (this.cells[0] != null)
        {
            hadCells = true;
            if (!empty)
            {
                unchanged = true;
                // A matching entry is disposed and set to null in the input, which later loops
                // read as keep this slot; a single match is enough to keep the current layout.
                for (int index2 = 0; index2 < this.cells.Length; index2++)
                {
                    if (!this.cells[index2].CheckEquals(original[index2]))
                    {
                        unchanged = false;
                    }
                    else
                    {
                        original[index2].Dispose();
                        original[index2] = null;
                        keepLayout = true;
                    }
                }

                // Every entry matched, so the input has been fully disposed and nothing changes.
                if (unchanged)
                {
                    return;
                }
            }

            // No slot matched, or the request is to clear: every old cell is released.
            if (!keepLayout)
            {
                // New cells with the same natural size reuse the current cell size and origins, so
                // GetDimension is skipped; the scaled size must be read here, before the loop
                // below nulls scaledCells.
                if (!empty && (this.cells[0].GetWidth() == original[0].GetWidth()) && (this.cells[0].GetHeight() == original[0].GetHeight()))
                {
                    keepLayout = true;
                    scaledWidth = this.scaledCells[0].GetWidth();
                    scaledHeight = this.scaledCells[0].GetHeight();
                }

                for (int index3 = 0; index3 < this.cells.Length; index3++)
                {
                    // An aliased scaled entry is only the original, so it is dropped; a separate
                    // scaled bitmap moves into spareCells for reuse. The original is then
                    // disposed.
                    if (this.scaledCells[index3] == this.cells[index3])
                    {
                        this.scaledCells[index3] = null;
                    }
                    else
                    {
                        this.spareCells[index3] = this.scaledCells[index3];
                        this.scaledCells[index3] = null;
                    }
                    this.cells[index3].Dispose();
                    this.cells[index3] = null;
                }
            }
            else
            {
                // Partial replace: the scaled size is kept, and only slots that receive a new
                // bitmap are released.
                scaledWidth = this.scaledCells[0].GetWidth();
                scaledHeight = this.scaledCells[0].GetHeight();
                for (int index4 = 0; index4 < this.cells.Length; index4++)
                {
                    if (original[index4] != null)
                    {
                        if (this.scaledCells[index4] == this.cells[index4])
                        {
                            this.scaledCells[index4] = null;
                        }
                        else
                        {
                            this.spareCells[index4] = this.scaledCells[index4];
                            this.scaledCells[index4] = null;
                        }
                        this.cells[index4].Dispose();
                        this.cells[index4] = null;
                    }
                }
            }
        }
        else
        {
            // Nothing loaded and nothing to load, so the method returns without drawing; the
            // surface may still have been created above.
            if (empty)
            {
                return;
            }

            hadCells = false;
        }

        if (!empty)
        {
            // A fresh layout is computed from the new first cell and the surface size whenever the
            // old one cannot be kept.
            if (!keepLayout && !original[0].GetDimension(this.surface.GetWidth(), this.surface.GetHeight(), ref scaledWidth,
                ref scaledHeight, ref this.column0, ref this.column1, ref this.column2, ref this.column3, ref this.column4,
                ref this.row0, ref this.row1, ref this.row2, ref this.row3, ref this.row4, false))
            {
                throw new InvalidStateFault();
            }

            for (int index5 = 0; index5 < this.cells.Length; index5++)
            {
                if (original[index5] != null)
                {
                    this.cells[index5] = original[index5];
                    original[index5] = null;
                    // A cell already at the target size is used directly; otherwise a spare is
                    // refilled or a new scaled copy is made. For 32 by 32 cells, a 24 by 24 target
                    // gets scaled bitmaps, while a 32 by 32 target makes the scaled entries the
                    // originals themselves.
                    if ((this.cells[index5].GetWidth() == scaledWidth) && (this.cells[index5].GetHeight() == scaledHeight))
                    {
                        this.scaledCells[index5] = this.cells[index5];
                    }
                    else if (this.spareCells[index5] != null)
                    {
                        this.scaledCells[index5] = this.spareCells[index5];
                        this.spareCells[index5] = null;
                        if (!this.cells[index5].CopyToExact(15u, this.scaledCells[index5] as PixelSurface, scaledWidth, scaledHeight))
                        {
                            throw new InvalidStateFault();
                        }
                    }
                    else
                    {
                        this.scaledCells[index5] = this.cells[index5].DuplicateKeyed(15u, scaledWidth, scaledHeight);
                        if (this.scaledCells[index5] == null)
                        {
                            throw new InvalidStateFault();
                        }
                    }
                }
            }

            // The final argument to surface.Draw is true only when old cells were replaced under a
            // new layout; first loads and same-layout replacements pass false.
            if (hadCells && !keepLayout)
            {
                this.surface.Draw(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4],
                  this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10],
                  this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], this.scaledCells[15], this.scaledCells[16], this.scaledCells[17],
                  this.scaledCells[18], this.scaledCells[19], true, this.renderingIntent);
            }
            else
            {
                this.surface.Draw(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4],
                  this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10],
                  this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], this.scaledCells[15], this.scaledCells[16], this.scaledCells[17],
                  this.scaledCells[18], this.scaledCells[19], false, this.renderingIntent);
            }

            // The highlight is reapplied over the redrawn cells.
            if (this.activeSlot >= 0 && this.activeSlot <= 19)
            {
                HighlightActiveSlot();
            }
            this.needsRepaint = true;
            if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
            {
                (this.owner as IPointerHandler).HandlePointer(this, false);
            }
            return;
        }

        // Clearing path: the surface is wiped at widget size and a repaint is requested;
        // activeSlot keeps its value.
        this.surface.Clear(GetTabIndex(), GetBorderWidth(), true, this.renderingIntent);
        this.needsRepaint = true;
        if (this.requestedUpdates == 0 && this.pressed && IsAvailable() && !this.disposed)
        {
            (this.owner as IPointerHandler).HandlePointer(this, false);
        }
    }

    /// <summary>
    /// Entry 0 stands for the whole set, because ReplaceCells fills and empties the cells together.
    /// </summary>
    internal bool HasCells()
    {
        if (this.cells[0] != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Raises the deferral count; calls nest, and each must be matched by one Deselect.
    /// </summary>
    public void Select()
    {
        this.requestedUpdates++;
    }

    /// <summary>
    /// Lowers the deferral count; going below zero raises InvalidStateFault with the count already
    /// decremented. On reaching zero with a pending repaint, a surface whose size no longer matches
    /// is rebuilt first, since RebuildSurface requests its own repaint after a resize; a missing
    /// surface is only created. Otherwise the owner is asked to handle the widget if it is pressed
    /// and available.
    /// </summary>
    public void Deselect()
    {
        this.requestedUpdates--;
        if (this.requestedUpdates < 0)
        {
            throw new InvalidStateFault();
        }

        if (this.requestedUpdates == 0 && this.needsRepaint && !this.disposed)
        {
            if (this.surface == null || !((this.surface.GetWidth() == GetTabIndex()) && (this.surface.GetHeight() == GetBorderWidth())))
            {
                RebuildSurface();
                return;
            }
            if (this.pressed && IsAvailable())
            {
                (this.owner as IPointerHandler).HandlePointer(this, false);
            }
        }
    }

    /// <summary>
    /// The widget cannot take a parent; the owner link is made through CreateInternal instead.
    /// </summary>
    public void SetParent(IVisualElement element)
    {
        throw new InvalidStateFault();
    }

    /// <summary>
    /// Accepts any color and changes nothing.
    /// </summary>
    public void SetBackColor(Color color)
    {
    }

    /// <summary>
    /// Reports the Select and Deselect deferral count.
    /// </summary>
    public int GetSuspendCount()
    {
        return this.requestedUpdates;
    }

    /// <summary>
    /// True only when the location is exactly (0,0); IsEnabled applies the same test.
    /// </summary>
    public bool IsDragging()
    {
        if (GetLocation().X == 0)
        {
            if (GetLocation().Y == 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsEnabled()
    {
        if (GetLocation().X == 0)
        {
            if (GetLocation().Y == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Enters the cursor lock. The first level stores the current cursor in savedCursor and
    /// switches to CursorCatalog.Default; deeper levels only count. While the count is above zero,
    /// hits do not select slots unless hitWhileLocked is set.
    /// </summary>
    public void BringToFront()
    {
        this.cursorLockCount++;
        if (this.cursorLockCount == 1)
        {
            this.savedCursor = this.currentCursor;
            this.currentCursor = CursorCatalog.Default;
        }
    }

    /// <summary>
    /// Leaves one lock level; going below zero raises InvalidStateFault with the count left at -1.
    /// On reaching zero, savedCursor, including any cursor SetCursor stored during the lock,
    /// becomes current again.
    /// </summary>
    public void SendToBack()
    {
        this.cursorLockCount--;
        if (this.cursorLockCount < 0)
        {
            throw new InvalidStateFault();
        }

        if (this.cursorLockCount == 0)
        {
            this.currentCursor = this.savedCursor;
        }
    }

    /// <summary>
    /// During the lock it reports savedCursor, so callers see the cursor that will come back
    /// instead of the default.
    /// </summary>
    public Cursor GetCursor()
    {
        if (this.currentCursor == CursorCatalog.Default)
        {
            return this.savedCursor;
        }

        return this.currentCursor;
    }

    /// <summary>
    /// Null and CursorCatalog.Default are rejected with NullArgumentFault, which keeps Default
    /// usable as the lock marker. While locked, the new cursor goes into savedCursor and takes
    /// effect when the lock ends.
    /// </summary>
    public void SetCursor(Cursor cursor)
    {
        if (cursor == null)
        {
            throw new NullArgumentFault();
        }

        if (cursor == CursorCatalog.Default)
        {
            throw new NullArgumentFault();
        }

        if (this.currentCursor == CursorCatalog.Default)
        {
            this.savedCursor = cursor;
            return;
        }

        this.currentCursor = cursor;
    }

    /// <summary>
    /// Returns the cursor lock depth.
    /// </summary>
    public int GetDepth()
    {
        return this.cursorLockCount;
    }

    /// <summary>
    /// Signature of the callback that NotifyLayoutChanged invokes with the widget whose active slot
    /// changed.
    /// </summary>
    public delegate void LayoutChangedHandler(GridWidget p0);
}
