/*
 * Shows a 5-by-5 grid of 25 equally sized bitmaps on a parent control and lets pointer input mark
 * one cell as current. ApplyCells owns the bitmaps, whether it is called directly or through
 * SetCells' validation and cloning. It lays them out with s3, keeps resized copies in scaledCells
 * with spareCells for reuse, and composes everything onto a PixelSurface with V2; RebuildSurface
 * repeats the layout when the slot size changes. ContainsPoint and IsPointHit turn host
 * coordinates into slot-local ones, SelectAt finds the cell, and SetIndex moves the mark through
 * HighlightCurrent and reports the change through NotifyChanged. Every visible change sets
 * needsRedraw and asks the host to repaint through IPointerHandler, unless a Select/Deselect pair
 * is open, in which case Deselect flushes the pending work; Paint then draws the surface. A
 * separate BringToFront/SendToBack counter swaps the cursor and blocks selection, and a static
 * spin-locked table records registered slots.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal sealed partial class GridSlot : ControlBase, IHitTestable, IVisualElement
{
    /// <summary>
    /// Flag value with no bits set; the flags argument of the Create methods is passed straight to
    /// the constructor without being inspected in this code.
    /// </summary>
    public const uint NoFlags = 0;

    /// <summary>
    /// When true, NotifyChanged and ContainsPoint lazily obtain a HoverTracker for the host; every
    /// Create helper passes true for it.
    /// </summary>
    private bool hoverTracking = false;

    /// <summary>
    /// Created on first need from the host through HoverTracker.M; NotifyChanged only runs J3, the
    /// changed callback and ContentPane.C once this is non-null.
    /// </summary>
    private HoverTracker hoverTracker = null;

    /// <summary>
    /// Lets ContainsPoint and IsPointHit select cells even while busyCount is above zero.
    /// </summary>
    private bool ignoreBusy = false;

    /// <summary>
    /// Set by every change that alters what the slot shows; Render clears it, and Deselect reads it
    /// to decide whether a deferred rebuild or repaint is owed.
    /// </summary>
    private bool needsRedraw = false;

    /// <summary>
    /// Nesting depth of BringToFront/SendToBack; while it is above zero, pointer hits are claimed
    /// without selecting a cell unless ignoreBusy is set.
    /// </summary>
    private int busyCount = 0;

    /// <summary>
    /// Cursor to restore when busyCount falls back to zero; SetCursor writes here instead of to
    /// currentCursor while the busy cursor is in place.
    /// </summary>
    private Cursor savedCursor;

    /// <summary>
    /// Holds either the caller's cursor or CursorCatalog.eaw while busy; GetCursor hides the latter
    /// by reporting savedCursor instead.
    /// </summary>
    private Cursor currentCursor;

    public delegate void ChangedCallback(GridSlot sender);

    /// <summary>
    /// Invoked by NotifyChanged after the selection changes, but only when a hover tracker exists.
    /// </summary>
    private ChangedCallback changedCallback;

    /// <summary>
    /// When true, repaint requests to the host are skipped and Deselect does no flush, although
    /// needsRedraw is still set.
    /// </summary>
    private bool paintSuppressed = false;

    /// <summary>
    /// Gates drawing and hit testing: Paint, Render, HitTest, ContainsPoint and IsPointHit all
    /// require it, and most repaint requests check it too. Press sets it and UpdateState clears it.
    /// </summary>
    private bool pressed = false;

    /// <summary>
    /// Outer size of the slot; GetTabIndex returns its Width and GetBorderWidth its Height, and the
    /// surface is rebuilt whenever its acy()/acz() stop matching those two values.
    /// </summary>
    private Size slotSize;

    /// <summary>
    /// Toggled by Show and Hide; it only gates whether pointer hits select a cell, while painting
    /// depends on pressed.
    /// </summary>
    private bool visible = false;

    /// <summary>
    /// Cell bitmaps owned by this slot, read at indexes 0 to 24. A non-null entry 0 marks that a
    /// full set is installed, and all installed entries share the same acy()/acz() values.
    /// </summary>
    private IBitmap[] sourceCells = null;

    /// <summary>
    /// Per-cell bitmaps at the laid-out cell size that V2 composes. An entry is the same reference
    /// as its sourceCells entry when no resizing is needed; otherwise it is a separate bitmap.
    /// </summary>
    private IBitmap[] scaledCells = null;

    /// <summary>
    /// Parks former separate scaledCells entries so that a later resize can CopyToExact into them
    /// instead of calling DuplicateKeyed.
    /// </summary>
    private IBitmap[] spareCells = null;

    /// <summary>
    /// Composed image of the whole slot that Render draws; it is created by RebuildSurface and kept
    /// at the slot size.
    /// </summary>
    private PixelSurface surface = null;

    /// <summary>
    /// Fill colour passed to every surface creation, resize, V2 and aea call.
    /// </summary>
    private uint backgroundColor = 0;

    /// <summary>
    /// Control that receives repaint requests and answers IsDisplayed and IsFocusable. It must
    /// implement both IPointerHandler and IVisualElement, because it is cast to both without
    /// checks.
    /// </summary>
    private Control host = null;

    /// <summary>
    /// Top-left corner of the slot in host coordinates; pointer points are made slot-local by
    /// subtracting it, and Render draws at it.
    /// </summary>
    private Point slotLocation;

    /// <summary>
    /// Nesting depth of Select/Deselect; while it is non-zero, repaint requests are deferred and
    /// Paint and Render draw nothing.
    /// </summary>
    private int suspendCount = 0;

    /// <summary>
    /// Left edges of the five cell columns on the surface, written by s3. SelectAt's nested
    /// comparisons assume they ascend from cellX0 to cellX4.
    /// </summary>
    private int cellX0;

    private int cellX1;

    private int cellX2;

    private int cellX3;

    private int cellX4;

    /// <summary>
    /// Top edges of the five cell rows, written by s3 together with the column edges; row r and
    /// column c address cell r*5+c.
    /// </summary>
    private int cellY0;

    private int cellY1;

    private int cellY2;

    private int cellY3;

    private int cellY4;

    /// <summary>
    /// Index of the marked cell, from 0 to 24, or -1 for none; it starts at -1.
    /// </summary>
    private int currentIndex = -1;

    /// <summary>
    /// Lets SetIndex treat an out-of-range index as a request to clear the selection instead of
    /// throwing.
    /// </summary>
    private bool allowNoSelection = false;

    /// <summary>
    /// Guards registry; Register spins on TryAcquire until it hands back a non-zero token.
    /// </summary>
    private static SpinLock registryLock = null;

    /// <summary>
    /// Shared table of registered slots in which null marks a free entry; it grows in steps of 1024
    /// entries.
    /// </summary>
    private static GridSlot[] registry = null;

    /// <summary>
    /// Allocates the lock and a 1024-entry registry, with every entry explicitly null, before any
    /// slot can register.
    /// </summary>
    static GridSlot()
    {
        GridSlot.registryLock = null;
        GridSlot.registry = null;
        GridSlot.registryLock = new SpinLock();
        GridSlot.registry = new GridSlot[1024];
        for (int index = 0; index < GridSlot.registry.Length; index++)
        {
            GridSlot.registry[index] = null;
        }
    }

    /// <summary>
    /// The convenience overloads all end in CreateInternal; this one passes no callback and true
    /// for visible, pressed and hover tracking.
    /// </summary>
    internal static GridSlot Create(IVisualElement parent, uint flags, Point location, Size size)
    {
        return GridSlot.CreateInternal(parent, flags, location, size, null, true, true, true);
    }

    /// <summary>
    /// Same defaults as Create, plus a callback that NotifyChanged invokes after selection changes.
    /// </summary>
    internal static GridSlot CreateWithHandler(IVisualElement parent, uint flags, Point location, Size size, ChangedCallback callback)
    {
        return GridSlot.CreateInternal(parent, flags, location, size, callback, true, true, true);
    }

    /// <summary>
    /// Lets the caller choose the initial visible state; pressed and hover tracking stay true.
    /// </summary>
    internal static GridSlot CreateWithVisibility(IVisualElement parent, uint flags, Point location, Size size, ChangedCallback callback, bool visible)
    {
        return GridSlot.CreateInternal(parent, flags, location, size, callback, visible, true, true);
    }

    /// <summary>
    /// Lets the caller choose visible and pressed; only hover tracking is fixed to true.
    /// </summary>
    internal static GridSlot CreateWithState(IVisualElement parent, uint flags, Point location, Size size, ChangedCallback callback, bool visible, bool pressed)
    {
        return GridSlot.CreateInternal(parent, flags, location, size, callback, visible, pressed, true);
    }

    /// <summary>
    /// Rejects a null parent before constructing anything, then hands the new slot to
    /// parent.SetParent. A GridSlot cannot serve as the parent here, because its own SetParent
    /// always throws InvalidStateFault.
    /// </summary>
    internal static GridSlot CreateInternal(IVisualElement parent, uint flags, Point location, Size size, ChangedCallback callback, bool visible, bool pressed, bool hoverTracking)
    {
        GridSlot slot = null;

        if (parent == null)
        {
            throw new NullArgumentFault();
        }

        slot = new GridSlot(parent, flags, location, size, callback, visible, pressed, hoverTracking);
        parent.SetParent(slot);

        return slot;
    }

    /// <summary>
    /// Adds a slot to the shared registry under the spin lock. A slot that is already present
    /// raises InvalidStateFault, which the catch block swallows after releasing the lock, so a
    /// duplicate returns silently and the table is unchanged. Otherwise the first null entry is
    /// taken. If no entry is free, the table grows by 1024: a full 1024-entry table becomes 2048
    /// entries, with the new slot at index 1024.
    /// </summary>
    private static void Register(GridSlot slot)
    {
        int lockToken = 0;
        GridSlot[] oldRegistry = null;
        if (slot == null)
        {
            throw new NullArgumentFault();
        }

        try
        {
            // Busy-waits; TryAcquire leaves lockToken at 0 until the lock is obtained.
            do
            {
                GridSlot.registryLock.TryAcquire(ref lockToken);
            } while (lockToken == 0);

            // The duplicate scan covers the whole table before any insert, so a slot can occupy at
            // most one entry.
            for (int index = 0; index < GridSlot.registry.Length; index++)
            {
                if (object.ReferenceEquals(GridSlot.registry[index], slot))
                {
                    throw new InvalidStateFault();
                }
            }

            // The lock is released before the early return, so the catch block only releases it
            // when an exception leaves the token set.
            for (int index = 0; index < GridSlot.registry.Length; index++)
            {
                if (GridSlot.registry[index] == null)
                {
                    GridSlot.registry[index] = slot;
                    GridSlot.registryLock.Release(lockToken);
                    return;
                }
            }

            // No free entry: every reference moves into a larger table, and the old table's
            // entries are cleared.
            oldRegistry = GridSlot.registry;
            GridSlot.registry = new GridSlot[oldRegistry.Length + 1024];
            for (int index = 0; index < oldRegistry.Length; index++)
            {
                GridSlot.registry[index] = oldRegistry[index];
                oldRegistry[index] = null;
            }
            // The new slot goes into the first entry past the copied range.
            GridSlot.registry[oldRegistry.Length] = slot;
            for (int index = oldRegistry.Length + 1; index < GridSlot.registry.Length; index++)
            {
                GridSlot.registry[index] = null;
            }
            oldRegistry = null;
            GridSlot.registryLock.Release(lockToken);
        }
        catch (Exception)
        {
            // The token is non-zero only once the lock was obtained, so no release happens when
            // the failure came before acquisition.
            if (lockToken != 0)
            {
                GridSlot.registryLock.Release(lockToken);
            }
            return;
        }
    }

    public Point GetLocation()
    {
        return this.slotLocation;
    }

    /// <summary>
    /// Returns the result of CloneWithKeyed(18) on the stored cell, not the stored reference. An
    /// index past the array raises NullArgumentFault, and an empty entry yields null.
    /// </summary>
    internal IBitmap GetCell(uint index)
    {
        if (index >= this.sourceCells.Length)
        {
            throw new NullArgumentFault();
        }

        if (this.sourceCells[index] == null)
        {
            return null;
        }
        
        return this.sourceCells[index].CloneWithKeyed(18);
    }

    public Size GetSize()
    {
        return this.slotSize;
    }

    internal int GetCurrentIndex()
    {
        return this.currentIndex;
    }

    /// <summary>
    /// Reports a selection change. The tracker is created lazily when hover tracking is on and a
    /// host exists; then J3 runs, followed by the changed callback and then ContentPane.C on the
    /// host. With no tracker, because hover tracking is off or there is no host, the whole block is
    /// skipped, including the callback.
    /// </summary>
    private void NotifyChanged()
    {
        if ((this.hoverTracking == true) && (this.GetHost() != null) && (this.hoverTracker == null))
        {
            this.hoverTracker = HoverTracker.M((IVisualElement)this.host);
        }

        if (this.hoverTracker != null) {
            this.hoverTracker.J3();

            if(this.changedCallback != null)
                this.changedCallback(this);

            ContentPane.C((IVisualElement)this.host);
        }
    }

    /// <summary>
    /// Applies surface.c3 at the current cell's origin, sized by scaledCells[0], since every scaled
    /// cell shares that size. The column is currentIndex % 5 and the row currentIndex / 5: index 13
    /// uses cellX3 and cellY2, and index 20 uses cellX0 and cellY4. An index outside 0..24
    /// (including -1) or a false return from c3 raises InvalidStateFault, so callers check the
    /// range and that cells exist first.
    /// </summary>
    private void HighlightCurrent()
    {
        bool changed = false;

        switch (this.currentIndex)
        {
            case 0:
                if (this.surface.c3(this.cellX0, this.cellY0, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }

                break;
            case 1:
                if (this.surface.c3(this.cellX1, this.cellY0, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 2:
                if (this.surface.c3(this.cellX2, this.cellY0, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 3:
                if (this.surface.c3(this.cellX3, this.cellY0, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 4:
                if (this.surface.c3(this.cellX4, this.cellY0, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 5:
                if (this.surface.c3(this.cellX0, this.cellY1, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 6:
                if (this.surface.c3(this.cellX1, this.cellY1, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 7:
                if (this.surface.c3(this.cellX2, this.cellY1, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 8:
                if (this.surface.c3(this.cellX3, this.cellY1, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 9:
                if (this.surface.c3(this.cellX4, this.cellY1, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 10:
                if (this.surface.c3(this.cellX0, this.cellY2, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 11:
                if (this.surface.c3(this.cellX1, this.cellY2, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 12:
                if (this.surface.c3(this.cellX2, this.cellY2, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 13:
                if (this.surface.c3(this.cellX3, this.cellY2, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 14:
                if (this.surface.c3(this.cellX4, this.cellY2, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 15:
                if (this.surface.c3(this.cellX0, this.cellY3, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 16:
                if (this.surface.c3(this.cellX1, this.cellY3, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 17:
                if (this.surface.c3(this.cellX2, this.cellY3, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 18:
                if (this.surface.c3(this.cellX3, this.cellY3, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 19:
                if (this.surface.c3(this.cellX4, this.cellY3, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 20:
                if (this.surface.c3(this.cellX0, this.cellY4, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 21:
                if (this.surface.c3(this.cellX1, this.cellY4, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 22:
                if (this.surface.c3(this.cellX2, this.cellY4, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 23:
                if (this.surface.c3(this.cellX3, this.cellY4, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            case 24:
                if (this.surface.c3(this.cellX4, this.cellY4, this.scaledCells[0].acy(), this.scaledCells[0].acz(), 2, ref changed) == false)
                {
                    throw new InvalidStateFault();
                }
                break;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Moves the mark to an index from 0 to 24. An unchanged index does nothing, not even a
    /// notification. Otherwise c3 is applied at the old cell (when cells exist and an old index is
    /// set), currentIndex is updated, c3 is applied at the new cell, and a repaint is requested
    /// before NotifyChanged. Out-of-range values clear the selection to -1 when allowNoSelection is
    /// set; otherwise they raise NullArgumentFault.
    /// </summary>
    internal void SetIndex(int index)
    {
        if ((index >= 0) && (index <= 24))
        {
            if (index != this.currentIndex)
            {
                // The old cell is handled before currentIndex changes, because HighlightCurrent
                // reads currentIndex to choose its position.
                if ((this.scaledCells[0] != null) && (this.currentIndex >= 0) && (this.currentIndex <= 24))
                {
                    this.HighlightCurrent();
                }

                this.currentIndex = index;

                // Without cells there is nothing on the surface to mark, but the new index is
                // still stored and reported.
                if (this.scaledCells[0] != null)
                {
                    this.HighlightCurrent();
                    this.needsRedraw = true;

                    // This is the repaint rule repeated through the class: the host is asked only
                    // when no Select is pending, the slot is pressed and displayed, and painting
                    // is not suppressed. Otherwise needsRedraw waits for Deselect or the next
                    // Paint.
                    if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
                    {
                        ((IPointerHandler)this.host).HandlePointer(this, false);
                    }
                }

                this.NotifyChanged();
            }
        }
        else if (this.allowNoSelection == true)
        {
            // When clearing, c3 is applied at the previous cell only if one was set. currentIndex
            // becomes -1, and NotifyChanged fires even if it already was -1.
            if ((this.scaledCells[0] != null) && (this.currentIndex >= 0) && (this.currentIndex <= 24))
            {
                this.HighlightCurrent();
                this.needsRedraw = true;

                if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
                {
                    ((IPointerHandler)this.host).HandlePointer(this, false);
                }
            }

            this.currentIndex = -1;
            this.NotifyChanged();
        }
        else
        {
            throw new NullArgumentFault();
        }
    }

    /// <summary>
    /// Stores the new position and requests a repaint; this request passes true where the other
    /// repaint requests pass false. The surface itself is untouched, because Render reads the
    /// location at draw time.
    /// </summary>
    public void SetLocation(Point location)
    {
        this.slotLocation = location;
        this.needsRedraw = true;

        if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
        {
            ((IPointerHandler)this.host).HandlePointer(this, true);
        }
    }

    /// <summary>
    /// Compares the request with GetTabIndex (Width) and GetBorderWidth (Height). On a difference
    /// it calls SetBorderWidth with the width and SetTabIndex with the height inside a
    /// Select/Deselect pair, which holds repaints off during the two calls. Deselect then rebuilds
    /// the surface if its acy()/acz() no longer match the slot size, provided needsRedraw is set by
    /// then.
    /// </summary>
    public void SetSize(Size newSize)
    {
        if ((newSize.Width != this.GetTabIndex()) || (newSize.Height != this.GetBorderWidth()))
        {
            this.Select();
            this.SetBorderWidth(newSize.Width);
            this.SetTabIndex(newSize.Height);
            this.Deselect();
        }
    }

    public Control GetHost()
    {
        return this.host;
    }

    /// <summary>
    /// Brings the surface into line with slotSize. With no surface, it only creates one filled with
    /// backgroundColor, with no cells drawn and no repaint request. If the surface's acy()/acz()
    /// already match GetTabIndex()/GetBorderWidth(), it does nothing. Otherwise it resizes the
    /// surface. When cells are installed, it also recomputes the layout through s3, resizes the
    /// scaled cells, recomposes with V2 and restores the mark.
    /// </summary>
    private void RebuildSurface()
    {
        int cellWidth = 0;
        int cellHeight = 0;

        if (this.surface == null)
        {
            this.surface = PixelSurface.CreateFilled(9, this.GetTabIndex(), this.GetBorderWidth(), this.backgroundColor);
        }
        else
        {
            if((this.surface.acy() != this.GetTabIndex()) || (this.surface.acz() != this.GetBorderWidth()))
            {
                int index = 0;

                if (this.sourceCells[0] != null)
                {
                    // s3 receives the resized surface's acy()/acz() and writes back, by ref, the
                    // cell size and all ten column and row edges.
                    this.surface.ResizeFilled(9, this.GetTabIndex(), this.GetBorderWidth(), this.backgroundColor);

                    if (this.sourceCells[0].s3(this.surface.acy(), this.surface.acz(), ref cellWidth, ref cellHeight, ref this.cellX0, ref this.cellX1, ref this.cellX2, ref this.cellX3, ref this.cellX4, ref this.cellY0, ref this.cellY1, ref this.cellY2, ref this.cellY3, ref this.cellY4, false) == false)
                    {
                        throw new InvalidStateFault();
                    }

                    // In this branch the scaled cells are currently the source bitmaps themselves.
                    if (object.ReferenceEquals(this.scaledCells[0], this.sourceCells[0]))
                    {
                        // Separate scaled bitmaps are made only when the new layout needs a
                        // different cell size: from spareCells when a spare is parked there, and
                        // otherwise through DuplicateKeyed. If the sizes match, the shared
                        // references stay.
                        if ((this.sourceCells[0].acy() != cellWidth) || (this.sourceCells[0].acz() != cellHeight))
                        {
                            for (index = 0; index < (this.sourceCells.Length); index++)
                            {
                                if (this.spareCells[index] != null)
                                {
                                    this.scaledCells[index] = this.spareCells[index];
                                    this.spareCells[index] = null;

                                    if (this.sourceCells[index].CopyToExact(18, this.scaledCells[index] as PixelSurface, cellWidth, cellHeight) == false)
                                    {
                                        throw new InvalidStateFault();
                                    }
                                }
                                else
                                {
                                    this.scaledCells[index] = this.sourceCells[index].DuplicateKeyed(18, cellWidth, cellHeight);

                                    if (this.scaledCells[index] == null)
                                    {
                                        throw new InvalidStateFault();
                                    }
                                }
                            }
                        }

                        // Recomposes all 25 cells onto the resized surface; HighlightCurrent
                        // follows V2, so c3 is applied to the surface that V2 has just produced.
                        this.surface.V2(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4], this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10], this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], this.scaledCells[15], this.scaledCells[16], this.scaledCells[17], this.scaledCells[18], this.scaledCells[19], this.scaledCells[20], this.scaledCells[21], this.scaledCells[22], this.scaledCells[23], this.scaledCells[24], true, this.backgroundColor);

                        if ((this.currentIndex >= 0) && (this.currentIndex <= 24))
                        {
                            this.HighlightCurrent();
                        }

                        this.needsRedraw = true;

                        if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
                        {
                            ((IPointerHandler)this.host).HandlePointer(this, false);
                        }
                    }
                    else
                    {
                        // In this branch the scaled cells are separate bitmaps; they change only
                        // if their size differs from the new cell size.
                        if ((cellWidth != this.scaledCells[0].acy()) || (cellHeight != this.scaledCells[0].acz()))
                        {
                            // If the new size equals the source size, the separate bitmaps are
                            // parked in spareCells and the source bitmaps are used directly. For
                            // example, with source acy()/acz() of 32/32, old scaled 24/24 and a
                            // new cellWidth/cellHeight of 32/32, the slot swaps back to sharing.
                            if ((this.sourceCells[0].acy() == cellWidth) && (this.sourceCells[0].acz() == cellHeight))
                            {
                                for (index = 0; index < (this.sourceCells.Length); index++)
                                {
                                    this.spareCells[index] = this.scaledCells[index];
                                    this.scaledCells[index] = this.sourceCells[index];
                                }
                            }
                            else
                            {
                                // Otherwise the existing separate bitmaps are refilled from their
                                // sources at the new size through CopyToExact.
                                for (index = 0; index < (this.sourceCells.Length); index++)
                                {
                                    if (this.sourceCells[index].CopyToExact(18, this.scaledCells[index] as PixelSurface, cellWidth, cellHeight) == false)
                                    {
                                        throw new InvalidStateFault();
                                    }
                                }
                            }
                        }

                        this.surface.V2(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4], this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10], this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], this.scaledCells[15], this.scaledCells[16], this.scaledCells[17], this.scaledCells[18], this.scaledCells[19], this.scaledCells[20], this.scaledCells[21], this.scaledCells[22], this.scaledCells[23], this.scaledCells[24], true, this.backgroundColor);

                        if ((this.currentIndex >= 0) && (this.currentIndex <= 24))
                        {
                            this.HighlightCurrent();
                        }

                        this.needsRedraw = true;

                        if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
                        {
                            ((IPointerHandler)this.host).HandlePointer(this, false);
                        }
                    }
                }
                else
                {
                    // No cells are installed: the surface is resized and filled, then a repaint is
                    // requested.
                    this.surface.ResizeFilled(9, this.GetTabIndex(), this.GetBorderWidth(), this.backgroundColor);

                    this.needsRedraw = true;
                    
                    if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
                    {
                        ((IPointerHandler)this.host).HandlePointer(this, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns slotSize.Width; RebuildSurface, SelectAt and SetSize use it as the horizontal
    /// extent.
    /// </summary>
    public int GetTabIndex()
    {
        return this.slotSize.Width;
    }

    /// <summary>
    /// Returns slotSize.Height; used as the vertical extent alongside GetTabIndex.
    /// </summary>
    public int GetBorderWidth()
    {
        return this.slotSize.Height;
    }

    public bool IsPressed()
    {
        return this.pressed;
    }

    /// <summary>
    /// Sets pressed and requests a repaint; calling it when the slot is already pressed changes
    /// nothing.
    /// </summary>
    public void Press()
    {
        if (this.pressed == false)
        {
            this.pressed = true;
            this.needsRedraw = true;

            if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
            {
                ((IPointerHandler)this.host).HandlePointer(this, false);
            }
        }
    }

    /// <summary>
    /// Clears pressed and requests a repaint. The repaint check leaves out pressed, since it was
    /// just cleared, so the host still hears that the slot is no longer pressed.
    /// </summary>
    public void UpdateState()
    {
        if (this.pressed == true)
        {
            this.pressed = false;
            this.needsRedraw = true;

            if ((this.suspendCount == 0) && this.IsDisplayed() && (this.paintSuppressed == false))
            {
                ((IPointerHandler)this.host).HandlePointer(this, false);
            }
        }
    }

    /// <summary>
    /// Toggles pressed through Press or UpdateState; each call flips the state.
    /// </summary>
    public void Release()
    {
        if (this.pressed == false)
        {
            this.Press();
        }
        else
        {
            this.UpdateState();
        }
    }

    /// <summary>
    /// Maps true to Press and false to UpdateState, so repeated calls with the same value are
    /// no-ops.
    /// </summary>
    public void SetSelected(bool selected)
    {
        if (selected == true)
        {
            this.Press();
        }
        else
        {
            this.UpdateState();
        }
    }

    /// <summary>
    /// Delegates to the host. A null host, or one that does not implement IVisualElement, makes the
    /// as-cast yield null, and the call then throws NullReferenceException; the same holds for
    /// IsDisplayed.
    /// </summary>
    public bool IsFocusable()
    {
        return (this.host as IVisualElement).IsFocusable();
    }

    public bool IsDisplayed()
    {
        return (this.host as IVisualElement).IsDisplayed();
    }

    public bool IsVisible()
    {
        return this.visible;
    }

    /// <summary>
    /// Sets visible; the repaint happens only when the slot is pressed, because an unpressed slot
    /// does not paint.
    /// </summary>
    public void Show()
    {
        if (this.visible == false)
        {
            this.visible = true;
            this.needsRedraw = true;

            if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
            {
                ((IPointerHandler)this.host).HandlePointer(this, false);
            }
        }
    }

    /// <summary>
    /// Mirrors Show. Visible affects pointer selection, while painting depends on pressed.
    /// </summary>
    public void Hide()
    {
        if (this.visible == true)
        {
            this.visible = false;
            this.needsRedraw = true;

            if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
            {
                ((IPointerHandler)this.host).HandlePointer(this, false);
            }
        }
    }

    /// <summary>
    /// Toggles visible through Show or Hide.
    /// </summary>
    public void Focus()
    {
        if (this.visible == false)
        {
            this.Show();
        }
        else
        {
            this.Hide();
        }
    }

    /// <summary>
    /// Maps true to Show and false to Hide.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        if (enabled == true)
        {
            this.Show();
        }
        else
        {
            this.Hide();
        }
    }

    /// <summary>
    /// Reports a hit only when the point lies in the slot's rectangle and the slot is pressed and
    /// displayed; visible and busyCount play no part. Rectangle.Contains includes the left and top
    /// edges and excludes the right and bottom ones: with location (10,10) and size 50x30, (59,39)
    /// hits and (60,39) does not.
    /// </summary>
    internal bool HitTest(Point point)
    {
        Rectangle bounds = new Rectangle(this.slotLocation.X, this.slotLocation.Y, this.slotSize.Width, this.slotSize.Height);

        if (bounds.Contains(point))
        {
            if ((this.IsPressed()) && (this.IsDisplayed()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps slot-local coordinates to a cell and calls SetIndex. Coordinates outside the slot raise
    /// NullArgumentFault, and with no cells nothing happens. The column is the highest k with x
    /// &gt;= cellXk, and the row the highest r with y &gt;= cellYr. The point must also lie within
    /// scaledCells[0].acy()/acz() of those edges, so points in gaps, or before cellX0 or cellY0,
    /// change nothing. The cell index is r*5+k.
    /// </summary>
    private void SelectAt(int x, int y)
    {
        if ((x < 0) || (x >= this.GetTabIndex()))
        {
            throw new NullArgumentFault();
        }

        if ((y < 0) || (y >= this.GetBorderWidth()))
        {
            throw new NullArgumentFault();
        }

        if (this.scaledCells[0] != null)
        {
            // Example with columns and rows at 0, 20, 40, 60 and 80 and a cell extent of 16:
            // (45,27) falls in column 2 and row 1, and 45<56 and 27<36, so SetIndex(7) runs.
            // (58,27) lies past column 2's extent and selects nothing.
            if (x < this.cellX4)
            {
                if (x < this.cellX3)
                {
                    if (x < this.cellX2)
                    {
                        if (x < this.cellX1)
                        {
                            // Left of the first column: no cell.
                            if (x < this.cellX0)
                            {
                            }
                            else if (y < this.cellY0)
                            {
                            }
                            else if (y < this.cellY1)
                            {
                                // Row 0 of column 0; the pair of checks confines the hit to the
                                // cell itself rather than the gap after it.
                                if (x < (this.cellX0 + this.scaledCells[0].acy()))
                                {
                                    if (y < (this.cellY0 + this.scaledCells[0].acz()))
                                    {
                                        this.SetIndex(0);
                                    }
                                }
                            }
                            else if (y < this.cellY2)
                            {
                                if (x < (this.cellX0 + this.scaledCells[0].acy()))
                                {
                                    if (y < (this.cellY1 + this.scaledCells[0].acz()))
                                    {
                                        this.SetIndex(5);
                                    }
                                }
                            }
                            else if (y < this.cellY3)
                            {
                                if (x < (this.cellX0 + this.scaledCells[0].acy()))
                                {
                                    if (y < (this.cellY2 + this.scaledCells[0].acz()))
                                    {
                                        this.SetIndex(10);
                                    }
                                }
                            }
                            else if (y < this.cellY4)
                            {
                                if (x < (this.cellX0 + this.scaledCells[0].acy()))
                                {
                                    if (y < (this.cellY3 + this.scaledCells[0].acz()))
                                    {
                                        this.SetIndex(15);
                                    }
                                }
                            }
                            else
                            {
                                // At or below cellY4 is the last row, index 20, still limited by
                                // the cell extent.
                                if (x < (this.cellX0 + this.scaledCells[0].acy()))
                                {
                                    if (y < (this.cellY4 + this.scaledCells[0].acz()))
                                    {
                                        this.SetIndex(20);
                                    }
                                }
                            }
                        }
                        else if (y < this.cellY0)
                        {
                        }
                        else if (y < this.cellY1)
                        {
                            // Column 1 uses the same row split as column 0 and yields indexes 1,
                            // 6, 11, 16 and 21.
                            if (x < (this.cellX1 + this.scaledCells[0].acy()))
                            {
                                if (y < (this.cellY0 + this.scaledCells[0].acz()))
                                {
                                    this.SetIndex(1);
                                }
                            }
                        }
                        else if (y < this.cellY2)
                        {
                            if (x < (this.cellX1 + this.scaledCells[0].acy()))
                            {
                                if (y < (this.cellY1 + this.scaledCells[0].acz()))
                                {
                                    this.SetIndex(6);
                                }
                            }
                        }
                        else if (y < this.cellY3)
                        {
                            if (x < (this.cellX1 + this.scaledCells[0].acy()))
                            {
                                if (y < (this.cellY2 + this.scaledCells[0].acz()))
                                {
                                    this.SetIndex(11);
                                }
                            }
                        }
                        else if (y < this.cellY4)
                        {
                            if (x < (this.cellX1 + this.scaledCells[0].acy()))
                            {
                                if (y < (this.cellY3 + this.scaledCells[0].acz()))
                                {
                                    this.SetIndex(16);
                                }
                            }
                        }
                        else
                        {
                            if (x < (this.cellX1 + this.scaledCells[0].acy()))
                            {
                                if (y < (this.cellY4 + this.scaledCells[0].acz()))
                                {
                                    this.SetIndex(21);
                                }
                            }
                        }
                    }
                    else if (y < this.cellY0)
                    {
                    }
                    else if (y < this.cellY1)
                    {
                        // Column 2 yields indexes 2, 7, 12, 17 and 22.
                        if (x < (this.cellX2 + this.scaledCells[0].acy()))
                        {
                            if (y < (this.cellY0 + this.scaledCells[0].acz()))
                            {
                                this.SetIndex(2);
                            }
                        }
                    }
                    else if (y < this.cellY2)
                    {
                        if (x < (this.cellX2 + this.scaledCells[0].acy()))
                        {
                            if (y < (this.cellY1 + this.scaledCells[0].acz()))
                            {
                                this.SetIndex(7);
                            }
                        }
                    }
                    else if (y < this.cellY3)
                    {
                        if (x < (this.cellX2 + this.scaledCells[0].acy()))
                        {
                            if (y < (this.cellY2 + this.scaledCells[0].acz()))
                            {
                                this.SetIndex(12);
                            }
                        }
                    }
                    else if (y < this.cellY4)
                    {
                        if (x < (this.cellX2 + this.scaledCells[0].acy()))
                        {
                            if (y < (this.cellY3 + this.scaledCells[0].acz()))
                            {
                                this.SetIndex(17);
                            }
                        }
                    }
                    else
                    {
                        if (x < (this.cellX2 + this.scaledCells[0].acy()))
                        {
                            if (y < (this.cellY4 + this.scaledCells[0].acz()))
                            {
                                this.SetIndex(22);
                            }
                        }
                    }
                }
                else if (y < this.cellY0)
                {
                }
                else if (y < this.cellY1)
                {
                    // Column 3 yields indexes 3, 8, 13, 18 and 23.
                    if (x < (this.cellX3 + this.scaledCells[0].acy()))
                    {
                        if (y < (this.cellY0 + this.scaledCells[0].acz()))
                        {
                            this.SetIndex(3);
                        }
                    }
                }
                else if (y < this.cellY2)
                {
                    if (x < (this.cellX3 + this.scaledCells[0].acy()))
                    {
                        if (y < (this.cellY1 + this.scaledCells[0].acz()))
                        {
                            this.SetIndex(8);
                        }
                    }
                }
                else if (y < this.cellY3)
                {
                    if (x < (this.cellX3 + this.scaledCells[0].acy()))
                    {
                        if (y < (this.cellY2 + this.scaledCells[0].acz()))
                        {
                            this.SetIndex(13);
                        }
                    }
                }
                else if (y < this.cellY4)
                {
                    if (x < (this.cellX3 + this.scaledCells[0].acy()))
                    {
                        if (y < (this.cellY3 + this.scaledCells[0].acz()))
                        {
                            this.SetIndex(18);
                        }
                    }
                }
                else
                {
                    if (x < (this.cellX3 + this.scaledCells[0].acy()))
                    {
                        if (y < (this.cellY4 + this.scaledCells[0].acz()))
                        {
                            this.SetIndex(23);
                        }
                    }
                }
            }
            else if (y < this.cellY0)
            {
            }
            else if (y < this.cellY1)
            {
                // Column 4 covers everything from cellX4 to the slot's edge before the extent
                // check and yields indexes 4, 9, 14, 19 and 24.
                if (x < (this.cellX4 + this.scaledCells[0].acy()))
                {
                    if (y < (this.cellY0 + this.scaledCells[0].acz()))
                    {
                        this.SetIndex(4);
                    }
                }
            }
            else if (y < this.cellY2)
            {
                if (x < (this.cellX4 + this.scaledCells[0].acy()))
                {
                    if (y < (this.cellY1 + this.scaledCells[0].acz()))
                    {
                        this.SetIndex(9);
                    }
                }
            }
            else if (y < this.cellY3)
            {
                if (x < (this.cellX4 + this.scaledCells[0].acy()))
                {
                    if (y < (this.cellY2 + this.scaledCells[0].acz()))
                    {
                        this.SetIndex(14);
                    }
                }
            }
            else if (y < this.cellY4)
            {
                if (x < (this.cellX4 + this.scaledCells[0].acy()))
                {
                    if (y < (this.cellY3 + this.scaledCells[0].acz()))
                    {
                        this.SetIndex(19);
                    }
                }
            }
            else
            {
                if (x < (this.cellX4 + this.scaledCells[0].acy()))
                {
                    if (y < (this.cellY4 + this.scaledCells[0].acz()))
                    {
                        this.SetIndex(24);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pointer entry point with hover tracking. The return value says whether the slot claims the
    /// point (inside its bounds, pressed and displayed), whether or not a cell gets selected. A
    /// claimed point still returns true when the slot is not visible, not focusable, or busy
    /// without ignoreBusy. When selection is allowed, the hover tracker is created if needed and
    /// HoverTracker.L runs before the point is made slot-local and passed to SelectAt.
    /// </summary>
    public bool ContainsPoint(Point point)
    {
        int x = 0;
        int y = 0;
        bool changed = false;

        Rectangle bounds = new Rectangle(this.slotLocation.X, this.slotLocation.Y, this.slotSize.Width, this.slotSize.Height);

        if (bounds.Contains(point))
        {
            if ((this.IsPressed()) && (this.IsDisplayed()))
            {
                if ((this.IsVisible() == true) && (this.IsFocusable()))
                {
                    if ((this.busyCount == 0) || (this.ignoreBusy == true))
                    {
                        if ((this.hoverTracking == true) && (this.GetHost() != null) && (this.hoverTracker == null))
                        {
                            this.hoverTracker = HoverTracker.M((IVisualElement)this.host);
                        }

                        if (this.hoverTracking == true)
                        {
                            HoverTracker.L(this.host, ref changed);
                        }

                        // Converts to slot-local coordinates: location (10,10) and point (55,37)
                        // give (45,27). The bounds check above keeps the result inside the range
                        // that SelectAt checks.
                        x = point.X - this.GetLocation().X;
                        y = point.Y - this.GetLocation().Y;

                        this.SelectAt(x, y);
                    }
                }
                
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Same claiming and selection rules as ContainsPoint, without touching the hover tracker.
    /// </summary>
    public bool IsPointHit(Point point)
    {
        int x = 0;
        int y = 0;

        Rectangle bounds = new Rectangle(this.slotLocation.X, this.slotLocation.Y, this.slotSize.Width, this.slotSize.Height);

        if (bounds.Contains(point))
        {
            if ((this.IsPressed()) && (this.IsDisplayed()))
            {
                if ((this.IsVisible() == true) && (this.IsFocusable()))
                {
                    if ((this.busyCount == 0) || (this.ignoreBusy == true))
                    {
                        x = point.X - this.GetLocation().X;
                        y = point.Y - this.GetLocation().Y;

                        this.SelectAt(x, y);
                    }
                }
                
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Draws only when nothing is suspended, the slot is pressed and displayed, and the clip
    /// overlaps the slot's rectangle.
    /// </summary>
    public void Paint(Graphics graphics, Rectangle clip)
    {
        if ((this.suspendCount == 0) && (this.IsPressed()) && (this.IsDisplayed()) && clip.IntersectsWith(new Rectangle(new Point(this.slotLocation.X, this.slotLocation.Y), this.slotSize)))
        {
            Render(graphics, clip);
        }
    }

    /// <summary>
    /// Rechecks the Paint conditions and clears needsRedraw before drawing; it clears it even when
    /// graphics is null. The surface is drawn through x4 at the slot location, in host coordinates.
    /// </summary>
    private void Render(Graphics graphics, Rectangle clip)
    {
        if ((this.suspendCount == 0) && (this.IsPressed()) && (this.IsDisplayed()))
        {
            this.needsRedraw = false;

            if (graphics != null)
            {
                this.surface.x4(
                    graphics,
                    this.GetLocation().X,
                    this.GetLocation().Y);
            }
        }
    }

    /// <summary>
    /// Validates and clones a caller's cell array, so the caller's bitmaps never reach ApplyCells.
    /// The array's length must equal sourceCells.Length (otherwise NullArgumentFault), and every
    /// entry must be non-null and share cells[0]'s acy()/acz(). A null or invalid array clears
    /// installed cells through ApplyCells(null), and a set equal by aee to the installed one is
    /// ignored. Otherwise each entry is cloned with CloneWithKeyed(18), and the clones go to
    /// ApplyCells, which takes ownership of them.
    /// </summary>
    internal void SetCells(IBitmap[] cells)
    {
        IBitmap[] copies = null;
        bool invalid = false;
        bool unchanged = true;

        if (cells != null)
        {
            if (cells.Length != this.sourceCells.Length)
            {
                throw new NullArgumentFault();
            }

            invalid = false;

            for (int index = 0; index < this.sourceCells.Length; index++)
            {
                if (cells[index] == null)
                {
                    invalid = true;
                    break;
                }
                else
                {
                    if(index > 0)
                    {
                        if (((cells[0].acy() != cells[index].acy()) || (cells[0].acz() != cells[index].acz())))
                        {
                            invalid = true;
                            break;
                        }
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
            if (this.sourceCells[0] != null)
            {
                this.ApplyCells(null);
            }
        }
        else
        {
            // Skips all work when every position already holds an equal bitmap; one difference is
            // enough to replace the set.
            if (this.sourceCells[0] != null)
            {
                unchanged = true;

                for (int index = 0; index < this.sourceCells.Length; index++)
                {
                    if (this.sourceCells[index].aee(cells[index]) == false)
                    {
                        unchanged = false;
                        break;
                    }
                }

                if (unchanged)
                {
                    return;
                }
                else
                {
                    copies = new IBitmap[this.sourceCells.Length];
                    for (int index = 0; index < this.sourceCells.Length; index++)
                    {
                        // If any clone comes back null, the clones made so far are disposed and
                        // copies becomes null, so ApplyCells clears the slot instead of installing
                        // a partial set.
                        copies[index] = cells[index].CloneWithKeyed(18);

                        if (copies[index] == null)
                        {
                            for (int disposeIndex = 0; disposeIndex < index; disposeIndex++)
                            {
                                copies[disposeIndex].Dispose();
                                copies[disposeIndex] = null;
                            }

                            copies = null;
                            break;
                        }
                    }

                    this.ApplyCells(copies);
                }
            }
            else
            {
                copies = new IBitmap[this.sourceCells.Length];
                for (int index = 0; index < this.sourceCells.Length; index++)
                {
                    copies[index] = cells[index].CloneWithKeyed(18);

                    if (copies[index] == null)
                    {
                        for (int disposeIndex = 0; disposeIndex < index; disposeIndex++)
                        {
                            copies[disposeIndex].Dispose();
                            copies[disposeIndex] = null;
                        }

                        copies = null;
                        break;
                    }
                }

                this.ApplyCells(copies);
            }
        }
    }

    /// <summary>
    /// Installs or clears cell bitmaps and takes ownership of the array's entries: each entry is
    /// either moved into sourceCells or disposed, and its array slot is set to null. A wrong length
    /// throws. A null array, a null entry or mismatched acy()/acz() values clear the current cells.
    /// Entries equal by aee to installed ones are dropped, and the installed bitmap is kept.
    /// Replaced separate scaled bitmaps go to spareCells for reuse. After installing, the method
    /// lays out, composes with V2, reapplies the mark and requests a repaint.
    /// </summary>
    internal void ApplyCells(IBitmap[] cells)
    {
        int cellWidth = 0;
        int cellHeight = 0;
        bool hadCells = false;
        bool invalid = false;
        bool unchanged = true;
        bool reused = false;

        if (cells != null)
        {
            if (cells.Length != this.sourceCells.Length)
            {
                throw new NullArgumentFault();
            }

            invalid = false;

            for (int index = 0; index < this.sourceCells.Length; index++)
            {
                if (cells[index] == null)
                {
                    invalid = true;
                    break;
                }
                else
                {
                    if (index > 0)
                    {
                        if (((cells[0].acy() != cells[index].acy()) || (cells[0].acz() != cells[index].acz())))
                        {
                            invalid = true;
                            break;
                        }
                    }
                }
            }

            // An invalid set is disposed right away, so none of its bitmaps outlive the call.
            if (invalid)
            {
                for (int index = 0; index < this.sourceCells.Length; index++)
                {
                    if (cells[index] != null)
                    {
                        cells[index].Dispose();
                        cells[index] = null;
                    }
                }
            }
        }
        else
        {
            invalid = true;
        }

        // A surface must exist before s3 can read its size; RebuildSurface creates one filled with
        // backgroundColor.
        if (this.surface == null)
        {
            this.RebuildSurface();
        }

        if (this.sourceCells[0] != null)
        {
            hadCells = true;

            if (invalid == false)
            {
                unchanged = true;

                // Equal positions keep the installed bitmap: the incoming duplicate is disposed,
                // and reused records that at least one was kept, which also keeps the current
                // layout.
                for (int index = 0; index < this.sourceCells.Length; index++)
                {
                    if (this.sourceCells[index].aee(cells[index]) == false)
                    {
                        unchanged = false;
                    }
                    else
                    {
                        cells[index].Dispose();
                        cells[index] = null;
                        reused = true;
                    }
                }

                // All 25 positions are equal, so nothing is left to install, and every incoming
                // entry has already been disposed.
                if (unchanged)
                {
                    return;
                }
            }

            // No position was kept, so all installed cells are released. When the new set has the
            // same acy()/acz() as the old one, reused is set anyway and the current scaled size
            // carries over, which skips the s3 layout below.
            if (reused == false)
            {
                if ((invalid == false) && (this.sourceCells[0].acy() == cells[0].acy()) && (this.sourceCells[0].acz() == cells[0].acz()))
                {
                    reused = true;
                    cellWidth = this.scaledCells[0].acy();
                    cellHeight = this.scaledCells[0].acz();
                }

                // A scaled entry that only shares the source reference is dropped, while a
                // separate one moves to spareCells for later CopyToExact reuse; the source is then
                // disposed.
                for (int index = 0; index < this.sourceCells.Length; index++)
                {
                    if (object.ReferenceEquals(this.scaledCells[index], this.sourceCells[index]))
                    {
                        this.scaledCells[index] = null;
                    }
                    else
                    {
                        this.spareCells[index] = this.scaledCells[index];
                        this.scaledCells[index] = null;
                    }

                    this.sourceCells[index].Dispose();
                    this.sourceCells[index] = null;
                }
            }
            else
            {
                // Some positions were kept: only those with a new incoming bitmap are released,
                // and the layout keeps the current scaled size.
                cellWidth = this.scaledCells[0].acy();
                cellHeight = this.scaledCells[0].acz();

                for (int index = 0; index < this.sourceCells.Length; index++)
                {
                    if (cells[index] != null)
                    {
                        if (object.ReferenceEquals(this.scaledCells[index], this.sourceCells[index]))
                        {
                            this.scaledCells[index] = null;
                        }
                        else
                        {
                            this.spareCells[index] = this.scaledCells[index];
                            this.scaledCells[index] = null;
                        }

                        this.sourceCells[index].Dispose();
                        this.sourceCells[index] = null;
                    }
                }
            }
        }
        else
        {
            // No cells are installed and there is nothing valid to install, so there is nothing to
            // clear.
            if (invalid)
            {
                return;
            }

            hadCells = false;
        }

        if (invalid == false)
        {
            // Fresh layout: s3 runs on the first new cell with the surface's acy()/acz() and
            // writes the cell size and all ten edges.
            if (reused == false)
            {
                if(cells[0].s3(
                    this.surface.acy(), 
                    this.surface.acz(),
                    ref cellWidth,
                    ref cellHeight,
                    ref this.cellX0,
                    ref this.cellX1,
                    ref this.cellX2,
                    ref this.cellX3,
                    ref this.cellX4,
                    ref this.cellY0,
                    ref this.cellY1,
                    ref this.cellY2,
                    ref this.cellY3,
                    ref this.cellY4,
                    false
                    ) == false)
                {
                    throw new InvalidStateFault();
                }
            }

            // Moves each remaining entry into sourceCells. A cell already at the laid-out size is
            // shared as its own scaled bitmap. Otherwise a parked spare is refilled with
            // CopyToExact, or a new one comes from DuplicateKeyed.
            for (int index = 0; index < this.sourceCells.Length; index++)
            {
                if (cells[index] != null)
                {
                    this.sourceCells[index] = cells[index];
                    cells[index] = null;

                    if ((this.sourceCells[index].acy() == cellWidth) && (this.sourceCells[index].acz() == cellHeight))
                    {
                        this.scaledCells[index] = this.sourceCells[index];
                    }
                    else
                    {
                        if (this.spareCells[index] != null)
                        {
                            this.scaledCells[index] = this.spareCells[index];
                            this.spareCells[index] = null;

                            if (this.sourceCells[index].CopyToExact(18, this.scaledCells[index] as PixelSurface, cellWidth, cellHeight) == false)
                            {
                                throw new InvalidStateFault();
                            }
                        }
                        else
                        {
                            this.scaledCells[index] = this.sourceCells[index].DuplicateKeyed(18, cellWidth, cellHeight);

                            if (this.scaledCells[index] == null)
                            {
                                throw new InvalidStateFault();
                            }
                        }
                    }
                }
            }

            // V2's boolean is true only when a full old set was replaced under a fresh layout; it
            // is false for a first install and when the layout carried over.
            if ((hadCells == true) && (reused == false))
            {
                this.surface.V2(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4], this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10], this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], this.scaledCells[15], this.scaledCells[16], this.scaledCells[17], this.scaledCells[18], this.scaledCells[19], this.scaledCells[20], this.scaledCells[21], this.scaledCells[22], this.scaledCells[23], this.scaledCells[24], true, this.backgroundColor);
            }
            else
            {
                this.surface.V2(this.scaledCells[0], this.scaledCells[1], this.scaledCells[2], this.scaledCells[3], this.scaledCells[4], this.scaledCells[5], this.scaledCells[6], this.scaledCells[7], this.scaledCells[8], this.scaledCells[9], this.scaledCells[10], this.scaledCells[11], this.scaledCells[12], this.scaledCells[13], this.scaledCells[14], this.scaledCells[15], this.scaledCells[16], this.scaledCells[17], this.scaledCells[18], this.scaledCells[19], this.scaledCells[20], this.scaledCells[21], this.scaledCells[22], this.scaledCells[23], this.scaledCells[24], false, this.backgroundColor);
            }

            if ((this.currentIndex >= 0) && (this.currentIndex <= 24))
            {
                this.HighlightCurrent();
            }

            this.needsRedraw = true;

            if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
            {
                ((IPointerHandler)this.host).HandlePointer(this, false);
            }
        }
        else
        {
            // Cleared: aea refills the surface at the slot size with backgroundColor. currentIndex
            // keeps its value, so the next install reapplies the mark.
            this.surface.aea(this.GetTabIndex(), this.GetBorderWidth(), true, this.backgroundColor);

            this.needsRedraw = true;

            if ((this.suspendCount == 0) && (this.pressed == true) && this.IsDisplayed() && (this.paintSuppressed == false))
            {
                ((IPointerHandler)this.host).HandlePointer(this, false);
            }
        }
    }

    /// <summary>
    /// Entry 0 stands for the whole set, because sets are only installed when every entry is
    /// non-null, and entries are released together.
    /// </summary>
    internal bool HasCells()
    {
        if (this.sourceCells[0] != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a suspension; nested calls stack, and each one needs a matching Deselect before
    /// repaints resume.
    /// </summary>
    public void Select()
    {
        this.suspendCount++;
    }

    /// <summary>
    /// Ends one suspension; going below zero raises InvalidStateFault after the decrement. On
    /// reaching zero with needsRedraw set and painting not suppressed, a missing or mis-sized
    /// surface is rebuilt through RebuildSurface. Otherwise the host is asked to repaint when the
    /// slot is pressed and displayed.
    /// </summary>
    public void Deselect()
    {
        this.suspendCount--;
        if (this.suspendCount < 0)
        {
            throw new InvalidStateFault();
        }

        if ((this.suspendCount == 0) && (this.needsRedraw == true) && (this.paintSuppressed == false))
        {
            if((this.surface == null) ||
                ((this.surface.acy() != this.GetTabIndex()) || (this.surface.acz() != this.GetBorderWidth())) )
            {
                this.RebuildSurface();
            }
            else
            {
                if ((this.pressed == true) && this.IsDisplayed())
                {
                    ((IPointerHandler)this.host).HandlePointer(this, false);
                }
            }
        }
    }

    /// <summary>
    /// Always throws; CreateInternal calls SetParent on the parent, never on the slot.
    /// </summary>
    public void SetParent(IVisualElement parent)
    {
        throw new InvalidStateFault();
    }

    public void SetBackColor(Color color)
    {
    }

    /// <summary>
    /// Current Select/Deselect nesting depth.
    /// </summary>
    public int GetSuspendCount()
    {
        return this.suspendCount;
    }

    /// <summary>
    /// True only when the slot sits at (0,0); IsEnabled below applies the same test.
    /// </summary>
    public bool IsDragging()
    {
        if (this.GetLocation().X == 0)
        {
            if (this.GetLocation().Y == 0)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsEnabled()
    {
        if (this.GetLocation().X == 0)
        {
            if (this.GetLocation().Y == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Enters a busy section. The first level saves the current cursor and switches to
    /// CursorCatalog.eaw, and deeper levels only count. While busyCount is above zero,
    /// ContainsPoint and IsPointHit claim points without selecting, unless ignoreBusy is set.
    /// </summary>
    public void BringToFront()
    {
        this.busyCount++;

        if (this.busyCount == 1)
        {
            this.savedCursor = this.currentCursor;
            this.currentCursor = CursorCatalog.eaw;
        }
    }

    /// <summary>
    /// Leaves one busy level. Going below zero raises InvalidStateFault, and reaching zero restores
    /// the saved cursor.
    /// </summary>
    public void SendToBack()
    {
        this.busyCount--;
        if (this.busyCount < 0)
        {
            throw new InvalidStateFault();
        }

        if (this.busyCount == 0)
        {
            this.currentCursor = this.savedCursor;
        }
    }

    /// <summary>
    /// While the busy cursor is current, reports the cursor that will be restored, so callers never
    /// see CursorCatalog.eaw here.
    /// </summary>
    public Cursor GetCursor()
    {
        if (this.currentCursor == CursorCatalog.eaw)
        {
            return this.savedCursor;
        }

        return this.currentCursor;
    }

    /// <summary>
    /// Rejects null and CursorCatalog.eaw itself. While busy, the new cursor replaces savedCursor,
    /// so it takes effect when SendToBack brings busyCount back to zero; otherwise it applies at
    /// once.
    /// </summary>
    public void SetCursor(Cursor cursor)
    {
        if (cursor == null)
        {
            throw new NullArgumentFault();
        }

        if (cursor == CursorCatalog.eaw)
        {
            throw new NullArgumentFault();
        }

        if (this.currentCursor == CursorCatalog.eaw)
        {
            this.savedCursor = cursor;
        }
        else
        {
            this.currentCursor = cursor;
        }
    }

    /// <summary>
    /// Returns the BringToFront/SendToBack nesting depth.
    /// </summary>
    public int GetDepth()
    {
        return this.busyCount;
    }
}
