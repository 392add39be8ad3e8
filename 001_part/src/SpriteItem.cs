/*
 * Lays fifteen equally sized bitmaps out as a grid of cells on one PixelSurface, five columns by
 * three rows or three by five, tracks which cell is selected and maps points to cells. Frames
 * enter through SetFrames, which clones the caller's bitmaps, and ApplyFrames, which takes
 * ownership, computes cell size and offsets with v3, scales copies where needed and composes them
 * with Y2; UpdateSurface repeats that work when the item's size changes. Selection flows from
 * ContainsPoint or IsPointHit through SelectFrameAt to SetFrameIndex, which marks cells with
 * ToggleFrameHighlight and notifies listeners. Repaint requests go to the host as IPointerHandler
 * only while updateDepth is zero, so Select and Deselect bracket batches of changes. A static
 * registry guarded by a spin lock holds items added through Register.
 */
using System;
internal sealed partial class SpriteItem : ControlBase, IHitTestable, IVisualElement
{
    /// <summary>
    /// Type of the frameChanged callback, which NotifyFrameChanged invokes with this item after its
    /// frame index changes.
    /// </summary>
    public delegate void SpriteItemHandler(SpriteItem item);
    public const uint DefaultCode = 0U;
    /// <summary>
    /// Guards registry; Register spins on it until acquired and releases it on each exit from its
    /// try block.
    /// </summary>
    private static SpinLock registryLock;
    /// <summary>
    /// Slot table of registered items, where null marks a free slot; it starts with 1024 slots and
    /// Register grows it by 1024 when none is free.
    /// </summary>
    private static SpriteItem[] registry;
    /// <summary>
    /// When set, NotifyFrameChanged and ContainsPoint create hoverTracker from the host the first
    /// time a host is present.
    /// </summary>
    private bool trackHover;
    private HoverTracker hoverTracker;
    /// <summary>
    /// Lets ContainsPoint and IsPointHit still select cells while depth is above zero.
    /// </summary>
    private bool activeWhenRaised;
    /// <summary>
    /// Set by each visual change; Deselect reads it to decide whether deferred work is pending, and
    /// Draw clears it.
    /// </summary>
    private bool needsRedraw;
    /// <summary>
    /// Nesting count from BringToFront and SendToBack; the cursor is swapped to CursorCatalog.eaw
    /// on the step to 1 and restored on the return to 0.
    /// </summary>
    private int depth;
    /// <summary>
    /// Cursor reported by GetCursor and restored by SendToBack while depth is above zero.
    /// </summary>
    private System.Windows.Forms.Cursor savedCursor;
    private System.Windows.Forms.Cursor cursor;
    private SpriteItemHandler frameChanged;
    /// <summary>
    /// When true, every repaint request sent to the host and the deferred work in Deselect are
    /// skipped.
    /// </summary>
    private bool suppressRedraw;
    /// <summary>
    /// Read through IsPressed; Paint, Draw and most repaint requests require it, so an inactive
    /// item neither paints nor normally asks to be painted.
    /// </summary>
    private bool active;
    /// <summary>
    /// Item width and height; GetTabIndex returns the width and GetBorderWidth the height.
    /// </summary>
    private System.Drawing.Size size;
    /// <summary>
    /// Toggled by Show and Hide; hit testing needs it set before it selects a cell, but Paint does
    /// not check it.
    /// </summary>
    private bool visible;
    /// <summary>
    /// Bitmaps as stored by ApplyFrames, owned by this item and disposed when replaced; slot 0
    /// being null means no frames are loaded.
    /// </summary>
    private IBitmap[] sourceFrames;
    /// <summary>
    /// Cell-sized bitmaps actually composed onto the surface; each slot either refers to the same
    /// object as sourceFrames or holds a scaled copy.
    /// </summary>
    private IBitmap[] scaledFrames;
    /// <summary>
    /// Scaled copies kept after their frame was released, so the next rescale can copy into them
    /// with CopyToExact instead of allocating through DuplicateKeyed.
    /// </summary>
    private IBitmap[] spareFrames;
    /// <summary>
    /// Item-sized composite of all cells, drawn by Draw and rebuilt by UpdateSurface and
    /// ApplyFrames.
    /// </summary>
    private PixelSurface surface;
    /// <summary>
    /// Passed to every surface fill and compose call as the background key value.
    /// </summary>
    private uint colorKey;
    private System.Windows.Forms.Control host;
    private System.Drawing.Point location;
    /// <summary>
    /// Nesting count from Select and Deselect; while it is non-zero, repaint requests and Paint are
    /// held back.
    /// </summary>
    private int updateDepth;
    /// <summary>
    /// Left edges of the cell columns inside the surface, written by v3; the three-column branches
    /// read only column0 to column2.
    /// </summary>
    private int column0;
    private int column1;
    private int column2;
    private int column3;
    private int column4;
    /// <summary>
    /// Top edges of the cell rows, written by v3; row3 and row4 are read only in the three-column
    /// branches, and ToggleFrameHighlight tests row3 while SelectFrameAt tests row4 for zero to
    /// pick the five-column layout.
    /// </summary>
    private int row0;
    private int row1;
    private int row2;
    private int row3;
    private int row4;
    /// <summary>
    /// Selected cell from 0 to 14, or -1 after SetFrameIndex cleared it with allowNoFrame set.
    /// </summary>
    private int frameIndex;
    /// <summary>
    /// Lets SetFrameIndex accept an out-of-range value as no selection instead of throwing.
    /// </summary>
    private bool allowNoFrame;
    /// <summary>
    /// Starts the registry with 1024 slots, all null so Register sees them as free, and a fresh
    /// lock.
    /// </summary>
    static SpriteItem()
    {
        registryLock = null;
        registry = null;
        registryLock = new SpinLock();
        registry = new SpriteItem[1024];
        for (int i = 0; i < registry.Length; i++)
        {
            registry[i] = null;
        }
    }
    /// <summary>
    /// Shorthand for CreateWithOptions with no handler and drawBorder, drawImage and immediateDraw
    /// all true.
    /// </summary>
    internal static SpriteItem Create(IVisualElement adRef, uint nFormat, System.Drawing.Point point, System.Drawing.Size size)
    {
        return CreateWithOptions(adRef, nFormat, point, size, null, true, true, true);
    }
    /// <summary>
    /// Same defaults as the shorter overload, but the caller supplies the frame-changed handler.
    /// </summary>
    internal static SpriteItem Create(IVisualElement adRef, uint nFormat, System.Drawing.Point point, System.Drawing.Size size, SpriteItemHandler eventHandler)
    {
        return CreateWithOptions(adRef, nFormat, point, size, eventHandler, true, true, true);
    }
    /// <summary>
    /// Lets the caller choose drawBorder; drawImage and immediateDraw stay true.
    /// </summary>
    internal static SpriteItem Create(IVisualElement adRef, uint nFormat, System.Drawing.Point point, System.Drawing.Size size, SpriteItemHandler eventHandler, bool drawBorder)
    {
        return CreateWithOptions(adRef, nFormat, point, size, eventHandler, drawBorder, true, true);
    }
    /// <summary>
    /// Lets the caller choose drawBorder and drawImage; immediateDraw stays true.
    /// </summary>
    internal static SpriteItem Create(IVisualElement adRef, uint nFormat, System.Drawing.Point point, System.Drawing.Size size, SpriteItemHandler eventHandler, bool drawBorder, bool drawImage)
    {
        return CreateWithOptions(adRef, nFormat, point, size, eventHandler, drawBorder, drawImage, true);
    }
    /// <summary>
    /// Requires adRef; after constructing the item it hands the new item to adRef.SetParent, so the
    /// element passed in is linked to it before the caller receives it.
    /// </summary>
    internal static SpriteItem CreateWithOptions(IVisualElement adRef, uint nFormat, System.Drawing.Point point, System.Drawing.Size size, SpriteItemHandler eventHandler, bool drawBorder, bool drawImage, bool immediateDraw)
    {
        SpriteItem buttonRef = null;
        if (adRef == null)
        {
            // A null adRef fails before anything is constructed.
            throw new NullArgumentFault();
        }
        buttonRef = new SpriteItem(adRef, nFormat, point, size, eventHandler, drawBorder, drawImage, immediateDraw);
        adRef.SetParent(buttonRef);
        return buttonRef;
    }
    /// <summary>
    /// Adds an item to the first free registry slot under registryLock. Growth example: with all
    /// 1024 slots taken, a 2048-slot array is built, the old entries are moved over and the old
    /// array cleared, the item goes to index 1024 and slots 1025 to 2047 stay null.
    /// </summary>
    private static void Register(SpriteItem buttonRef)
    {
        int iIndex = 0;
        SpriteItem[] bVar2 = null;
        if (buttonRef == null)
        {
            // Thrown before the try block, so a null item reaches the caller.
            throw new NullArgumentFault();
        }
        try
        {
            do
            {
                // Spins until TryAcquire reports success by setting iIndex non-zero; that value is
                // the token Release needs.
                registryLock.TryAcquire(ref iIndex);
            }
            while (iIndex == 0);
            // The InvalidStateFault raised for an item already present is caught below, which
            // releases the lock, so a duplicate call returns normally and leaves the registry as
            // it was.
            for (int j = 0; j < registry.Length; j++)
            {
                if (registry[j] == buttonRef)
                {
                    throw new InvalidStateFault();
                }
            }
            // The first null slot wins; the lock is released before returning.
            for (int i = 0; i < registry.Length; i++)
            {
                if (registry[i] == null)
                {
                    registry[i] = buttonRef;
                    registryLock.Release(iIndex);
                    return;
                }
            }
            // No free slot: the table grows by 1024 and the item takes the first new slot.
            bVar2 = registry;
            registry = new SpriteItem[bVar2.Length + 1024];
            for (int j = 0; j < bVar2.Length; j++)
            {
                registry[j] = bVar2[j];
                bVar2[j] = null;
            }
            registry[bVar2.Length] = buttonRef;
            for (int j = bVar2.Length + 1; j < registry.Length; j++)
            {
                registry[j] = null;
            }
            bVar2 = null;
            registryLock.Release(iIndex);
        }
        catch (Exception)
        {
            // Releases only if the lock was acquired; any failure inside the try block is
            // swallowed here.
            if (iIndex != 0)
            {
                registryLock.Release(iIndex);
            }
        }
    }
    public System.Drawing.Point GetLocation()
    {
        return this.location;
    }
    /// <summary>
    /// Returns a new keyed clone of one stored source frame rather than the stored bitmap; an empty
    /// slot yields null and an index past the array throws NullArgumentFault.
    /// </summary>
    internal IBitmap GetFrame(uint format)
    {
        if (format >= this.sourceFrames.Length)
        {
            throw new NullArgumentFault();
        }
        if (this.sourceFrames[format] == null)
        {
            return null;
        }
        return this.sourceFrames[format].CloneWithKeyed(8u);
    }
    public System.Drawing.Size GetSize()
    {
        return this.size;
    }
    /// <summary>
    /// Returns -1 when no cell is selected.
    /// </summary>
    internal int GetFrameIndex()
    {
        return this.frameIndex;
    }
    /// <summary>
    /// Runs after each frame index change. The J3 call, the frameChanged listener and the
    /// ContentPane.C refresh all fire only once a hoverTracker exists, which needs trackHover and a
    /// host; without them the change passes silently.
    /// </summary>
    private void NotifyFrameChanged()
    {
        if (this.trackHover && this.GetHost() != null && this.hoverTracker == null)
        {
            this.hoverTracker = HoverTracker.M((IVisualElement)this.host);
        }
        if (this.hoverTracker != null)
        {
            this.hoverTracker.J3();
            if (this.frameChanged != null)
            {
                this.frameChanged(this);
            }
            ContentPane.C((IVisualElement)this.host);
        }
    }
    /// <summary>
    /// Calls c3 on the cell of the current frameIndex, using the size of scaledFrames[0] as the
    /// cell size. SetFrameIndex calls it for the old cell before changing the index and for the new
    /// cell after, and the compose paths call it again after Y2.
    /// </summary>
    private void ToggleFrameHighlight()
    {
        bool changed=false;
        // Zero row3 selects the five-column mapping, column = index % 5 and row = index / 5, so
        // index 7 goes to column2, row1.
        if (this.row3 == 0)
        {
            switch (this.frameIndex)
            {
                case 0: if (!this.surface.c3(this.column0, this.row0, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 1: if (!this.surface.c3(this.column1, this.row0, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 2: if (!this.surface.c3(this.column2, this.row0, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 3: if (!this.surface.c3(this.column3, this.row0, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 4: if (!this.surface.c3(this.column4, this.row0, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 5: if (!this.surface.c3(this.column0, this.row1, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 6: if (!this.surface.c3(this.column1, this.row1, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 7: if (!this.surface.c3(this.column2, this.row1, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 8: if (!this.surface.c3(this.column3, this.row1, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 9: if (!this.surface.c3(this.column4, this.row1, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 10: if (!this.surface.c3(this.column0, this.row2, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 11: if (!this.surface.c3(this.column1, this.row2, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 12: if (!this.surface.c3(this.column2, this.row2, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 13: if (!this.surface.c3(this.column3, this.row2, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 14: if (!this.surface.c3(this.column4, this.row2, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                // Any index outside 0 to 14, including -1, throws, so callers check the range
                // first.
                default: throw new InvalidStateFault();
            }
        }
        else
        {
            // Three-column mapping, column = index % 3 and row = index / 3, so index 7 goes to
            // column1, row2 and index 11 to column2, row3.
            switch (this.frameIndex)
            {
                case 0: if (!this.surface.c3(this.column0, this.row0, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 1: if (!this.surface.c3(this.column1, this.row0, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 2: if (!this.surface.c3(this.column2, this.row0, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 3: if (!this.surface.c3(this.column0, this.row1, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 4: if (!this.surface.c3(this.column1, this.row1, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 5: if (!this.surface.c3(this.column2, this.row1, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 6: if (!this.surface.c3(this.column0, this.row2, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 7: if (!this.surface.c3(this.column1, this.row2, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 8: if (!this.surface.c3(this.column2, this.row2, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 9: if (!this.surface.c3(this.column0, this.row3, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 10: if (!this.surface.c3(this.column1, this.row3, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 11: if (!this.surface.c3(this.column2, this.row3, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 12: if (!this.surface.c3(this.column0, this.row4, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 13: if (!this.surface.c3(this.column1, this.row4, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                case 14: if (!this.surface.c3(this.column2, this.row4, this.scaledFrames[0].acy(), this.scaledFrames[0].acz(), 2, ref changed)){throw new InvalidStateFault();}break;
                default: throw new InvalidStateFault();
            }
        }
    }
    /// <summary>
    /// Moves the selection. A new in-range value clears the old cell's highlight, stores the value,
    /// highlights the new cell, requests a repaint and notifies; an unchanged value does nothing at
    /// all. An out-of-range value clears the selection to -1 only when allowNoFrame is set and
    /// otherwise throws NullArgumentFault.
    /// </summary>
    internal void SetFrameIndex(int value)
    {
        if (value >= 0 && value <= 14)
        {
            if (value != this.frameIndex)
            {
                // The old highlight is removed first; skipped when no frames are loaded or nothing
                // was selected.
                if (this.scaledFrames[0] != null && (this.frameIndex >= 0 && this.frameIndex <= 14))
                {
                    this.ToggleFrameHighlight();
                }
                this.frameIndex = value;
                // Without frames only the index is stored and needsRedraw stays as it was.
                if (this.scaledFrames[0] != null)
                {
                    this.ToggleFrameHighlight();
                    this.needsRedraw = true;
                    // Repaint goes out only outside Select/Deselect brackets, while active,
                    // displayed and not suppressed; inside a bracket the needsRedraw flag lets
                    // Deselect repaint later.
                    if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
                    {
                        (this.host as IPointerHandler).HandlePointer(this, false);
                    }
                }
                // Listeners hear about each actual change, even when no frames are loaded.
                this.NotifyFrameChanged();
            }
        }
        else
        {
            // Clearing also runs when the index is already -1, so listeners are notified again.
            if (this.allowNoFrame)
            {
                if (this.scaledFrames[0] != null && (this.frameIndex >= 0 && this.frameIndex <= 14))
                {
                    this.ToggleFrameHighlight();
                    this.needsRedraw = true;
                    if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
                    {
                        (this.host as IPointerHandler).HandlePointer(this, false);
                    }
                }
                this.frameIndex = -1;
                this.NotifyFrameChanged();
            }else{throw new NullArgumentFault();}
        }
    }
    /// <summary>
    /// Moves the item and requests a repaint; this is the only repaint request in the class that
    /// passes true as HandlePointer's second argument.
    /// </summary>
    public void SetLocation(System.Drawing.Point point)
    {
        this.location = point;
        this.needsRedraw = true;
        if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
        {
            (this.host as IPointerHandler).HandlePointer(this, true);
        }
    }
    /// <summary>
    /// Updates both dimensions inside a Select/Deselect bracket, so the deferred work in Deselect
    /// runs once, after both setters; a size equal to the current width and height leaves
    /// everything untouched.
    /// </summary>
    public void SetSize(System.Drawing.Size size)
    {
        if (size.Width != this.GetTabIndex() || size.Height != this.GetBorderWidth())
        {
            this.Select();
            this.SetBorderWidth(size.Width);
            this.SetTabIndex(size.Height);
            this.Deselect();
        }
    }
    public System.Windows.Forms.Control GetHost()
    {
        return this.host;
    }
    /// <summary>
    /// Brings the composite surface in line with the current size. The first call creates it; later
    /// calls act only when the size differs. With frames loaded, v3 recomputes cell size and
    /// offsets from sourceFrames[0], scaledFrames are rebuilt to that cell size, all cells are
    /// recomposed, the selection is marked again and a repaint is requested; without frames the
    /// surface is only resized and refilled.
    /// </summary>
    private void UpdateSurface()
    {
        int iWidth = 0;
        int iHeight = 0;
        if (this.surface == null)
        {
            // A new surface is only filled with colorKey; frames are laid out on it later by
            // ApplyFrames.
            this.surface = PixelSurface.CreateFilled(9U, this.GetTabIndex(), this.GetBorderWidth(), this.colorKey);
        }
        else
        {
            if (this.surface.acy() != this.GetTabIndex() || this.surface.acz() != this.GetBorderWidth())
            {
                if (this.sourceFrames[0] != null)
                {
                    this.surface.ResizeFilled(9U, this.GetTabIndex(), this.GetBorderWidth(), this.colorKey);
                    // v3 writes the new cell size into iWidth and iHeight and all ten column and
                    // row offsets.
                    if (!this.sourceFrames[0].v3(this.surface.acy(), this.surface.acz(), ref iWidth, ref iHeight, ref this.column0, ref this.column1, ref this.column2, ref this.column3, ref this.column4, ref this.row0, ref this.row1, ref this.row2, ref this.row3, ref this.row4, false))
                    {
                        throw new InvalidStateFault();
                    }
                    // Scaled slots still share the source bitmaps, meaning the previous cell size
                    // equalled the source size.
                    if (this.scaledFrames[0] == this.sourceFrames[0])
                    {
                        // Copies are needed only if the new cell size differs from the source,
                        // e.g. 32×32 sources and a 24×24 cell give 24×24 copies.
                        if (this.sourceFrames[0].acy() != iWidth || this.sourceFrames[0].acz() != iHeight)
                        {
                            for (int i = 0; i < this.sourceFrames.Length; i++)
                            {
                                // A spare buffer from an earlier layout is reused and filled by
                                // CopyToExact; otherwise DuplicateKeyed allocates a new copy.
                                if (this.spareFrames[i] != null)
                                {
                                    this.scaledFrames[i] = this.spareFrames[i];
                                    this.spareFrames[i] = null;
                                    if (!this.sourceFrames[i].CopyToExact(8U, this.scaledFrames[i] as PixelSurface, iWidth, iHeight))
                                    {
                                        throw new InvalidStateFault();
                                    }
                                }
                                else
                                {
                                    this.scaledFrames[i] = this.sourceFrames[i].DuplicateKeyed(8U, iWidth, iHeight);
                                    if (this.scaledFrames[i] == null)
                                    {
                                        throw new InvalidStateFault();
                                    }
                                }
                            }
                        }
                        // Recomposes all fifteen cells onto the resized surface.
                        this.surface.Y2(this.scaledFrames[0], this.scaledFrames[1], this.scaledFrames[2], this.scaledFrames[3], this.scaledFrames[4], this.scaledFrames[5], this.scaledFrames[6], this.scaledFrames[7], this.scaledFrames[8], this.scaledFrames[9], this.scaledFrames[10], this.scaledFrames[11], this.scaledFrames[12], this.scaledFrames[13], this.scaledFrames[14], true, this.colorKey);
                        // The selected cell is marked again after composing, as in ApplyFrames.
                        if (this.frameIndex >= 0 && this.frameIndex <= 14)
                        {
                            this.ToggleFrameHighlight();
                        }
                        this.needsRedraw = true;
                        if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
                        {
                            (this.host as IPointerHandler).HandlePointer(this, false);
                        }
                    }
                    else
                    {
                        // Scaled copies are redone only if the cell size changed.
                        if (iWidth != this.scaledFrames[0].acy() || iHeight != this.scaledFrames[0].acz())
                        {
                            // The new cell size equals the source size, so the sources are used
                            // directly again and the copies are parked in spareFrames.
                            if (this.sourceFrames[0].acy() == iWidth && this.sourceFrames[0].acz() == iHeight)
                            {
                                for (int i = 0; i < this.sourceFrames.Length; i++)
                                {
                                    this.spareFrames[i] = this.scaledFrames[i];
                                    this.scaledFrames[i] = this.sourceFrames[i];
                                }
                            }
                            else
                            {
                                // Otherwise the existing copies are overwritten at the new cell
                                // size.
                                for (int i = 0; i < this.sourceFrames.Length; i++)
                                {
                                    if (!this.sourceFrames[i].CopyToExact(8U, this.scaledFrames[i] as PixelSurface, iWidth, iHeight))
                                    {
                                        throw new InvalidStateFault();
                                    }
                                }
                            }
                        }
                        this.surface.Y2(this.scaledFrames[0], this.scaledFrames[1], this.scaledFrames[2], this.scaledFrames[3], this.scaledFrames[4], this.scaledFrames[5], this.scaledFrames[6], this.scaledFrames[7], this.scaledFrames[8], this.scaledFrames[9], this.scaledFrames[10], this.scaledFrames[11], this.scaledFrames[12], this.scaledFrames[13], this.scaledFrames[14], true, this.colorKey);
                        if (this.frameIndex >= 0 && this.frameIndex <= 14)
                        {
                            this.ToggleFrameHighlight();
                        }
                        this.needsRedraw = true;
                        if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
                        {
                            (this.host as IPointerHandler).HandlePointer(this, false);
                        }
                    }
                }
                else
                {
                    // No frames loaded: only resize and refill, then request a repaint.
                    this.surface.ResizeFilled(9U, this.GetTabIndex(), this.GetBorderWidth(), this.colorKey);
                    this.needsRedraw = true;
                    if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
                    {
                        (this.host as IPointerHandler).HandlePointer(this, false);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns size.Width; UpdateSurface, SelectFrameAt, SetSize and ApplyFrames use it as the item
    /// width.
    /// </summary>
    public int GetTabIndex()
    {
        return this.size.Width;
    }
    /// <summary>
    /// Returns size.Height, used in the same places as the item height.
    /// </summary>
    public int GetBorderWidth()
    {
        return this.size.Height;
    }
    /// <summary>
    /// Returns the active flag.
    /// </summary>
    public bool IsPressed()
    {
        return this.active;
    }
    /// <summary>
    /// Turns the item on and requests a repaint; nothing happens if it already is on.
    /// </summary>
    public void Activate()
    {
        if (!this.active)
        {
            this.active = true;
            this.needsRedraw = true;
            if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
            {
                (this.host as IPointerHandler).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Turns the item off. The repaint check leaves out active, which was just cleared, so the host
    /// still receives a request after deactivation where every other request site would skip it.
    /// </summary>
    public void UpdateState()
    {
        if (this.active)
        {
            this.active = false;
            this.needsRedraw = true;
            if (this.updateDepth == 0 && (this.IsDisplayed() && !this.suppressRedraw))
            {
                (this.host as IPointerHandler).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Flips active through Activate or UpdateState.
    /// </summary>
    public void Release()
    {
        if (!this.active)
        {
            this.Activate();
        }
        else
        {
            this.UpdateState();
        }
    }
    /// <summary>
    /// true maps to Activate and false to UpdateState.
    /// </summary>
    public void SetSelected(bool value)
    {
        if (value)
        {
            this.Activate();
        }
        else
        {
            this.UpdateState();
        }
    }
    /// <summary>
    /// Delegates to the host, which must implement IVisualElement, or the as cast yields null and
    /// the call throws NullReferenceException.
    /// </summary>
    public bool IsFocusable()
    {
        return (this.host as IVisualElement).IsFocusable();
    }
    /// <summary>
    /// Same delegation and precondition as IsFocusable; most repaint and hit-test paths depend on
    /// it.
    /// </summary>
    public bool IsDisplayed()
    {
        return (this.host as IVisualElement).IsDisplayed();
    }
    public bool IsVisible()
    {
        return this.visible;
    }
    /// <summary>
    /// The repaint request needs active, so showing an inactive item only sets needsRedraw.
    /// </summary>
    public void Show()
    {
        if (!this.visible)
        {
            this.visible = true;
            this.needsRedraw = true;
            if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
            {
                (this.host as IPointerHandler).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Same rule as Show: hiding an inactive item only sets needsRedraw.
    /// </summary>
    public void Hide()
    {
        if (this.visible)
        {
            this.visible = false;
            this.needsRedraw = true;
            if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
            {
                (this.host as IPointerHandler).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Flips visibility through Show or Hide.
    /// </summary>
    public void Focus()
    {
        if (!this.visible)
        {
            this.Show();
        }
        else
        {
            this.Hide();
        }
    }
    /// <summary>
    /// true maps to Show and false to Hide.
    /// </summary>
    public void SetEnabled(bool value)
    {
        if (value)
        {
            this.Show();
        }
        else
        {
            this.Hide();
        }
    }
    /// <summary>
    /// True only when the point is inside the bounds, the item is active and the host is displayed.
    /// Rectangle.Contains excludes the right and bottom edges, so at location (10,20) with size
    /// 30×40, x 10 to 39 and y 20 to 59 hit.
    /// </summary>
    internal bool ContainsPoint4(System.Drawing.Point point)
    {
        if (new System.Drawing.Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsDisplayed())
            {
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Maps a point local to the item to a cell and selects it. Columns are tried from the
    /// rightmost down and rows from the bottom up, taking the last offset not past the point, and
    /// the point must then lie within that cell's width and height; points in gaps between cells
    /// select nothing. The cascade assumes offsets increase from column0 and row0.
    /// </summary>
    private void SelectFrameAt(int x, int y)
    {
        // Out-of-bounds local coordinates throw NullArgumentFault; both callers pass only points
        // already found inside the item's rectangle.
        if (x < 0 || x >= this.GetTabIndex())
        {
            throw new NullArgumentFault();
        }
        if (y < 0 || y >= this.GetBorderWidth())
        {
            throw new NullArgumentFault();
        }
        // With no frames loaded nothing is selected.
        if (this.scaledFrames[0] != null)
        {
            // row4 zero means five columns by three rows, index = row * 5 + column.
            if (this.row4 == 0)
            {
                // Any x at or past column4 can only belong to the rightmost column.
                if (x >= this.column4)
                {
                    if (y >= this.row2)
                    {
                        if (x < this.column4 + this.scaledFrames[0].acy() && y < this.row2 + this.scaledFrames[0].acz())
                        {
                            this.SetFrameIndex(14);
                        }
                    }
                    else
                    {
                        if (y >= this.row1)
                        {
                            if (x < this.column4 + this.scaledFrames[0].acy() && y < this.row1 + this.scaledFrames[0].acz())
                            {
                                this.SetFrameIndex(9);
                            }
                        }
                        else if (y >= this.row0 && x < this.column4 + this.scaledFrames[0].acy() && y < this.row0 + this.scaledFrames[0].acz())
                        {
                            this.SetFrameIndex(4);
                        }
                    }
                }
                else
                {
                    if (x >= this.column3)
                    {
                        if (y >= this.row2)
                        {
                            if (x < this.column3 + this.scaledFrames[0].acy() && y < this.row2 + this.scaledFrames[0].acz())
                            {
                                this.SetFrameIndex(13);
                            }
                        }
                        else
                        {
                            if (y >= this.row1)
                            {
                                if (x < this.column3 + this.scaledFrames[0].acy() && y < this.row1 + this.scaledFrames[0].acz())
                                {
                                    this.SetFrameIndex(8);
                                }
                            }
                            else if (y >= this.row0 && x < this.column3 + this.scaledFrames[0].acy() && y < this.row0 + this.scaledFrames[0].acz())
                            {
                                this.SetFrameIndex(3);
                            }
                        }
                    }
                    else
                    {
                        // Example with column offsets 0, 20, 40, 60, 80 and 16-wide cells: x 45
                        // lands in column2 because 45 < 56, while x 58 passes column2 but fails
                        // the width test and selects nothing.
                        if (x >= this.column2)
                        {
                            if (y >= this.row2)
                            {
                                if (x < this.column2 + this.scaledFrames[0].acy() && y < this.row2 + this.scaledFrames[0].acz())
                                {
                                    this.SetFrameIndex(12);
                                }
                            }
                            else
                            {
                                if (y >= this.row1)
                                {
                                    if (x < this.column2 + this.scaledFrames[0].acy() && y < this.row1 + this.scaledFrames[0].acz())
                                    {
                                        this.SetFrameIndex(7);
                                    }
                                }
                                else if (y >= this.row0 && x < this.column2 + this.scaledFrames[0].acy() && y < this.row0 + this.scaledFrames[0].acz())
                                {
                                    this.SetFrameIndex(2);
                                }
                            }
                        }
                        else
                        {
                            if (x >= this.column1)
                            {
                                if (y >= this.row2)
                                {
                                    if (x < this.column1 + this.scaledFrames[0].acy() && y < this.row2 + this.scaledFrames[0].acz())
                                    {
                                        this.SetFrameIndex(11);
                                    }
                                }
                                else
                                {
                                    if (y >= this.row1)
                                    {
                                        if (x < this.column1 + this.scaledFrames[0].acy() && y < this.row1 + this.scaledFrames[0].acz())
                                        {
                                            this.SetFrameIndex(6);
                                        }
                                    }
                                    else if (y >= this.row0 && x < this.column1 + this.scaledFrames[0].acy() && y < this.row0 + this.scaledFrames[0].acz())
                                    {
                                        this.SetFrameIndex(1);
                                    }
                                }
                            }
                            else
                            {
                                if (x >= this.column0)
                                {
                                    if (y >= this.row2)
                                    {
                                        if (x < this.column0 + this.scaledFrames[0].acy() && y < this.row2 + this.scaledFrames[0].acz())
                                        {
                                            this.SetFrameIndex(10);
                                        }
                                    }
                                    else
                                    {
                                        if (y >= this.row1)
                                        {
                                            if (x < this.column0 + this.scaledFrames[0].acy() && y < this.row1 + this.scaledFrames[0].acz())
                                            {
                                                this.SetFrameIndex(5);
                                            }
                                        }
                                        else if (y >= this.row0 && x < this.column0 + this.scaledFrames[0].acy() && y < this.row0 + this.scaledFrames[0].acz())
                                        {
                                            this.SetFrameIndex(0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Otherwise three columns by five rows, index = row * 3 + column, so column1, row3
                // gives 10.
                if (x >= this.column2)
                {
                    if (y >= this.row4)
                    {
                        if (x < this.column2 + this.scaledFrames[0].acy() && y < this.row4 + this.scaledFrames[0].acz())
                        {
                            this.SetFrameIndex(14);
                        }
                    }
                    else
                    {
                        if (y >= this.row3)
                        {
                            if (x < this.column2 + this.scaledFrames[0].acy() && y < this.row3 + this.scaledFrames[0].acz())
                            {
                                this.SetFrameIndex(11);
                            }
                        }
                        else
                        {
                            if (y >= this.row2)
                            {
                                if (x < this.column2 + this.scaledFrames[0].acy() && y < this.row2 + this.scaledFrames[0].acz())
                                {
                                    this.SetFrameIndex(8);
                                }
                            }
                            else
                            {
                                if (y >= this.row1)
                                {
                                    if (x < this.column2 + this.scaledFrames[0].acy() && y < this.row1 + this.scaledFrames[0].acz())
                                    {
                                        this.SetFrameIndex(5);
                                    }
                                }
                                else if (y >= this.row0 && x < this.column2 + this.scaledFrames[0].acy() && y < this.row0 + this.scaledFrames[0].acz())
                                {
                                    this.SetFrameIndex(2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (x >= this.column1)
                    {
                        if (y >= this.row4)
                        {
                            if (x < this.column1 + this.scaledFrames[0].acy() && y < this.row4 + this.scaledFrames[0].acz())
                            {
                                this.SetFrameIndex(13);
                            }
                        }
                        else
                        {
                            if (y >= this.row3)
                            {
                                if (x < this.column1 + this.scaledFrames[0].acy() && y < this.row3 + this.scaledFrames[0].acz())
                                {
                                    this.SetFrameIndex(10);
                                }
                            }
                            else
                            {
                                if (y >= this.row2)
                                {
                                    if (x < this.column1 + this.scaledFrames[0].acy() && y < this.row2 + this.scaledFrames[0].acz())
                                    {
                                        this.SetFrameIndex(7);
                                    }
                                }
                                else
                                {
                                    if (y >= this.row1)
                                    {
                                        if (x < this.column1 + this.scaledFrames[0].acy() && y < this.row1 + this.scaledFrames[0].acz())
                                        {
                                            this.SetFrameIndex(4);
                                        }
                                    }
                                    else if (y >= this.row0 && x < this.column1 + this.scaledFrames[0].acy() && y < this.row0 + this.scaledFrames[0].acz())
                                    {
                                        this.SetFrameIndex(1);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (x >= this.column0)
                        {
                            if (y >= this.row4)
                            {
                                if (x < this.column0 + this.scaledFrames[0].acy() && y < this.row4 + this.scaledFrames[0].acz())
                                {
                                    this.SetFrameIndex(12);
                                }
                            }
                            else
                            {
                                if (y >= this.row3)
                                {
                                    if (x < this.column0 + this.scaledFrames[0].acy() && y < this.row3 + this.scaledFrames[0].acz())
                                    {
                                        this.SetFrameIndex(9);
                                    }
                                }
                                else
                                {
                                    if (y >= this.row2)
                                    {
                                        if (x < this.column0 + this.scaledFrames[0].acy() && y < this.row2 + this.scaledFrames[0].acz())
                                        {
                                            this.SetFrameIndex(6);
                                        }
                                    }
                                    else
                                    {
                                        if (y >= this.row1)
                                        {
                                            if (x < this.column0 + this.scaledFrames[0].acy() && y < this.row1 + this.scaledFrames[0].acz())
                                            {
                                                this.SetFrameIndex(3);
                                            }
                                        }
                                        else if (y >= this.row0 && x < this.column0 + this.scaledFrames[0].acy() && y < this.row0 + this.scaledFrames[0].acz())
                                        {
                                            this.SetFrameIndex(0);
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
    /// Hit test that also selects. Returns true whenever the point lies in the bounds of an active
    /// item on a displayed host, even when the cell selection is skipped because the item is
    /// hidden, the host is not focusable, or the item is raised without activeWhenRaised.
    /// </summary>
    public bool ContainsPoint(System.Drawing.Point point)
    {
        int dX = 0;
        int dY = 0;
        bool isMouseMove = false;
        if (new System.Drawing.Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsDisplayed())
            {
                if (this.IsVisible() && this.IsFocusable())
                {
                    if (this.depth == 0 || this.activeWhenRaised)
                    {
                        // Hover tracking is set up on first need, as in NotifyFrameChanged, and
                        // HoverTracker.L receives the host before the selection changes.
                        if (this.trackHover && this.GetHost() != null && this.hoverTracker == null)
                        {
                            this.hoverTracker = HoverTracker.M((IVisualElement)this.host);
                        }
                        if (this.trackHover)
                        {
                            HoverTracker.L(this.host, ref isMouseMove);
                        }
                        // Converts to item-local coordinates: a point (35,50) on an item at
                        // (10,20) becomes (25,30).
                        dX = point.X - this.GetLocation().X;
                        dY = point.Y - this.GetLocation().Y;
                        SelectFrameAt(dX, dY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Same test, return value and selection as ContainsPoint, without touching the hover tracker.
    /// </summary>
    public bool IsPointHit(System.Drawing.Point point)
    {
        int dX = 0;
        int dY = 0;
        if (new System.Drawing.Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsDisplayed())
            {
                if (this.IsVisible() && this.IsFocusable())
                {
                    if (this.depth == 0 || this.activeWhenRaised)
                    {
                        dX = point.X - this.GetLocation().X;
                        dY = point.Y - this.GetLocation().Y;
                        SelectFrameAt(dX, dY);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Draws only outside Select/Deselect brackets, when active and displayed, and when the
    /// rectangle overlaps the item's bounds; visibility is not checked here.
    /// </summary>
    public void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle rect)
    {
        if (this.updateDepth == 0 && (this.IsPressed() && this.IsDisplayed() && rect.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(this.location.X, this.location.Y), this.size))))
        {
            Draw(graphics, rect);
        }
    }
    /// <summary>
    /// Clears needsRedraw even when graphics is null, then draws the surface at the item's
    /// location.
    /// </summary>
    private void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle rect)
    {
        if (this.updateDepth == 0 && this.IsPressed() && this.IsDisplayed())
        {
            this.needsRedraw = false;
            if (graphics != null)
            {
                this.surface.x4(graphics, this.GetLocation().X, this.GetLocation().Y);
            }
        }
    }
    /// <summary>
    /// Installs copies of the caller's bitmaps; the caller keeps its own array and objects. A null
    /// array, a null entry or an entry whose size differs from entry 0 counts as a request to
    /// clear, which reaches ApplyFrames(null) only if frames are loaded. A length different from
    /// sourceFrames throws NullArgumentFault.
    /// </summary>
    internal void SetFrames(IBitmap[] image)
    {
        IBitmap[] cloneImages = null;
        bool differentSizes = false;
        bool sameImages = true;
        if (image != null)
        {
            if (image.Length != this.sourceFrames.Length)
            {
                throw new NullArgumentFault();
            }
            differentSizes = false;
            int i = 0;
            for (i = 0; i < this.sourceFrames.Length; i++)
            {
                if (image[i] == null)
                {
                    differentSizes = true;
                    break;
                }
                if (i > 0)
                {
                    if (image[0].acy() != image[i].acy() || image[0].acz() != image[i].acz())
                    {
                        differentSizes = true;
                        break;
                    }
                }
            }
        }
        else
        {
            differentSizes = true;
        }
        if (differentSizes)
        {
            if (this.sourceFrames[0] != null)
            {
                this.ApplyFrames(null);
            }
            return;
        }
        // If every new bitmap compares equal to the stored one through aee, nothing changes;
        // otherwise all entries are cloned, matching ones included.
        if (this.sourceFrames[0] != null)
        {
            sameImages = true;
            int i = 0;
            for (i = 0; i < this.sourceFrames.Length; i++)
            {
                if (!this.sourceFrames[i].aee(image[i]))
                {
                    sameImages = false;
                    break;
                }
            }
            if (sameImages)
            {
                return;
            }
            cloneImages = new IBitmap[this.sourceFrames.Length];
            for (i = 0; i < this.sourceFrames.Length; i++)
            {
                cloneImages[i] = image[i].CloneWithKeyed(8U);
                // A failed clone disposes the clones made so far and passes null, which clears the
                // loaded frames.
                if (cloneImages[i] == null)
                {
                    for (int j = 0; j < i; j++)
                    {
                        cloneImages[j].Dispose();
                        cloneImages[j] = null;
                    }
                    cloneImages = null;
                    break;
                }
            }
            this.ApplyFrames(cloneImages);
        }
        else
        {
            // First load: clone every entry, with the same rollback on a failed clone.
            cloneImages = new IBitmap[this.sourceFrames.Length];
            int i = 0;
            for (i = 0; i < this.sourceFrames.Length; i++)
            {
                cloneImages[i] = image[i].CloneWithKeyed(8U);
                if (cloneImages[i] == null)
                {
                    for (int j = 0; j < i; j++)
                    {
                        cloneImages[j].Dispose();
                        cloneImages[j] = null;
                    }
                    cloneImages = null;
                    break;
                }
            }
            this.ApplyFrames(cloneImages);
        }
    }
    /// <summary>
    /// Takes ownership of the bitmaps in images: each is either stored or disposed and nulled in
    /// the array. An invalid set (null array, null entry, mixed sizes) clears the loaded frames. A
    /// valid set replaces the old frames, laying cells out with v3 unless the cell size can be
    /// kept, scales each frame to the cell size, composes all cells with Y2, marks the selection
    /// again and requests a repaint.
    /// </summary>
    internal void ApplyFrames(IBitmap[] images)
    {
        int iWidth = 0;
        int iHeight = 0;
        bool useColorKey = false;
        bool differentSizes = false;
        bool sameImages = true;
        bool buttonSplitted = false;
        if (images != null)
        {
            if (images.Length != this.sourceFrames.Length)
            {
                throw new NullArgumentFault();
            }
            differentSizes = false;
            int i = 0;
            for (i = 0; i < this.sourceFrames.Length; i++)
            {
                if (images[i] == null)
                {
                    differentSizes = true;
                    break;
                }
                if (i > 0)
                {
                    if (images[0].acy() != images[i].acy() || images[0].acz() != images[i].acz())
                    {
                        differentSizes = true;
                        break;
                    }
                }
            }
            // The set will not be stored, so every entry it holds is disposed here.
            if (differentSizes)
            {
                for (i = 0; i < this.sourceFrames.Length; i++)
                {
                    if (images[i] != null)
                    {
                        images[i].Dispose();
                        images[i] = null;
                    }
                }
            }
        }
        else
        {
            differentSizes = true;
        }
        // Ensures a surface exists; on first use UpdateSurface creates it at the item size.
        if (this.surface == null)
        {
            this.UpdateSurface();
        }
        if (this.sourceFrames[0] != null)
        {
            // useColorKey records that earlier frames are being replaced; it chooses Y2's flag
            // below.
            useColorKey = true;
            if (!differentSizes)
            {
                sameImages = true;
                int i = 0;
                // Per-slot comparison: equal new bitmaps are disposed and the stored ones kept,
                // and buttonSplitted marks that some slots survive, so the cell size is kept. If
                // all compare equal the call ends here with every new bitmap disposed.
                for (i = 0; i < this.sourceFrames.Length; i++)
                {
                    if (!this.sourceFrames[i].aee(images[i]))
                    {
                        sameImages = false;
                    }
                    else
                    {
                        images[i].Dispose();
                        images[i] = null;
                        buttonSplitted = true;
                    }
                }
                if (sameImages)
                {
                    return;
                }
            }
            if (!buttonSplitted)
            {
                // No slot survives but the new frame size equals the old source size, so the old
                // cell size and offsets stay valid and v3 is skipped; e.g. 32×32 sources shown in
                // 24×24 cells keep 24×24 cells.
                if (!differentSizes && this.sourceFrames[0].acy() == images[0].acy() && this.sourceFrames[0].acz() == images[0].acz())
                {
                    buttonSplitted = true;
                    iWidth = this.scaledFrames[0].acy();
                    iHeight = this.scaledFrames[0].acz();
                }
                int i = 0;
                for (i = 0; i < this.sourceFrames.Length; i++)
                {
                    // Releasing old frames: shared slots are just dropped, scaled copies move to
                    // spareFrames for reuse, and each source bitmap is disposed.
                    if (this.scaledFrames[i] == this.sourceFrames[i])
                    {
                        this.scaledFrames[i] = null;
                    }
                    else
                    {
                        this.spareFrames[i] = this.scaledFrames[i];
                        this.scaledFrames[i] = null;
                    }
                    this.sourceFrames[i].Dispose();
                    this.sourceFrames[i] = null;
                }
            }
            else
            {
                // Partial replacement keeps the current cell size and releases only the slots that
                // receive a new bitmap.
                iWidth = this.scaledFrames[0].acy();
                iHeight = this.scaledFrames[0].acz();
                int i = 0;
                for (i = 0; i < this.sourceFrames.Length; i++)
                {
                    if (images[i] != null)
                    {
                        if (this.scaledFrames[i] == this.sourceFrames[i])
                        {
                            this.scaledFrames[i] = null;
                        }
                        else
                        {
                            this.spareFrames[i] = this.scaledFrames[i];
                            this.scaledFrames[i] = null;
                        }
                        this.sourceFrames[i].Dispose();
                        this.sourceFrames[i] = null;
                    }
                }
            }
        }
        else
        {
            // Nothing loaded and nothing valid to load, so there is no work.
            if (differentSizes)
            {
                return;
            }
            useColorKey = false;
        }
        if (!differentSizes)
        {
            // A fresh layout is computed from the new first frame unless the cell size was kept.
            if (!buttonSplitted && !images[0].v3(this.surface.acy(), this.surface.acz(), ref iWidth, ref iHeight, ref this.column0, ref this.column1, ref this.column2, ref this.column3, ref this.column4, ref this.row0, ref this.row1, ref this.row2, ref this.row3, ref this.row4, false))
            {
                throw new InvalidStateFault();
            }
            {
                int i = 0;
                for (i = 0; i < this.sourceFrames.Length; i++)
                {
                    if (images[i] != null)
                    {
                        this.sourceFrames[i] = images[i];
                        images[i] = null;
                        // A frame already at cell size is shared with scaledFrames; otherwise a
                        // spare is reused or a copy allocated. Continuing the example, a new 32×32
                        // frame with 24×24 cells is copied into the spare left by the old frame.
                        if (this.sourceFrames[i].acy() == iWidth && this.sourceFrames[i].acz() == iHeight)
                        {
                            this.scaledFrames[i] = this.sourceFrames[i];
                        }
                        else if (this.spareFrames[i] != null)
                        {
                            this.scaledFrames[i] = this.spareFrames[i];
                            this.spareFrames[i] = null;
                            if (!this.sourceFrames[i].CopyToExact(8U, this.scaledFrames[i] as PixelSurface, iWidth, iHeight))
                            {
                                throw new InvalidStateFault();
                            }
                        }
                        else
                        {
                            this.scaledFrames[i] = this.sourceFrames[i].DuplicateKeyed(8U, iWidth, iHeight);
                            if (this.scaledFrames[i] == null)
                            {
                                throw new InvalidStateFault();
                            }
                        }
                    }
                }
            }
            // Y2 gets true only when earlier frames were replaced under a new layout; a first load
            // or a kept cell size passes false.
            if (useColorKey && !buttonSplitted)
            {
                this.surface.Y2(this.scaledFrames[0], this.scaledFrames[1], this.scaledFrames[2], this.scaledFrames[3], this.scaledFrames[4], this.scaledFrames[5], this.scaledFrames[6], this.scaledFrames[7], this.scaledFrames[8], this.scaledFrames[9], this.scaledFrames[10], this.scaledFrames[11], this.scaledFrames[12], this.scaledFrames[13], this.scaledFrames[14], true, this.colorKey);
            }
            else
            {
                this.surface.Y2(this.scaledFrames[0], this.scaledFrames[1], this.scaledFrames[2], this.scaledFrames[3], this.scaledFrames[4], this.scaledFrames[5], this.scaledFrames[6], this.scaledFrames[7], this.scaledFrames[8], this.scaledFrames[9], this.scaledFrames[10], this.scaledFrames[11], this.scaledFrames[12], this.scaledFrames[13], this.scaledFrames[14], false, this.colorKey);
            }
            if (this.frameIndex >= 0 && this.frameIndex <= 14)
            {
                this.ToggleFrameHighlight();
            }
            this.needsRedraw = true;
            if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
            {
                (this.host as IPointerHandler).HandlePointer(this, false);
            }
        }
        else
        {
            // Clearing refills the whole surface through aea and requests a repaint; frameIndex is
            // left unchanged.
            this.surface.aea(this.GetTabIndex(), this.GetBorderWidth(), true, this.colorKey);
            this.needsRedraw = true;
            if (this.updateDepth == 0 && (this.active && this.IsDisplayed() && !this.suppressRedraw))
            {
                (this.host as IPointerHandler).HandlePointer(this, false);
            }
        }
    }
    internal bool HasFrames()
    {
        // sourceFrames[0] stands for the whole set, since ApplyFrames stores only complete,
        // equally sized sets.
        if (this.sourceFrames[0] != null)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Opens an update bracket; calls nest and each must be matched by Deselect.
    /// </summary>
    public void Select()
    {
        this.updateDepth++;
    }
    /// <summary>
    /// Closes a bracket. When the last one closes with work pending and not suppressed, a size
    /// mismatch triggers UpdateSurface; otherwise an active item on a displayed host asks for a
    /// repaint. Going below zero throws, with the counter already decremented.
    /// </summary>
    public void Deselect()
    {
        this.updateDepth--;
        if (this.updateDepth < 0)
        {
            throw new InvalidStateFault();
        }
        // needsRedraw is not cleared here; Draw clears it when the surface is actually painted.
        if (this.updateDepth == 0 && this.needsRedraw && !this.suppressRedraw)
        {
            if (this.surface == null || (this.surface.acy() != this.GetTabIndex() || this.surface.acz() != this.GetBorderWidth()))
            {
                this.UpdateSurface();
            }
            else
            {
                if (this.active && this.IsDisplayed())
                {
                    (this.host as IPointerHandler).HandlePointer(this, false);
                }
            }
        }
    }
    /// <summary>
    /// Always throws InvalidStateFault, whatever element is passed.
    /// </summary>
    public void SetParent(IVisualElement adRef)
    {
        throw new InvalidStateFault();
    }
    /// <summary>
    /// The color is ignored.
    /// </summary>
    public void SetBackColor(System.Drawing.Color value)
    {
    }
    public int GetUpdateDepth()
    {
        return this.updateDepth;
    }
    /// <summary>
    /// True only at location (0,0); IsEnabled below applies the same test.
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
    /// Increments depth; only the first raise saves the current cursor and switches to
    /// CursorCatalog.eaw, so nested raises keep the first saved cursor.
    /// </summary>
    public void BringToFront()
    {
        ++this.depth;
        if (this.depth == 1)
        {
            this.savedCursor = this.cursor;
            this.cursor = CursorCatalog.eaw;
        }
    }
    /// <summary>
    /// Restores the saved cursor when the last raise is undone; going below zero throws after the
    /// decrement.
    /// </summary>
    public void SendToBack()
    {
        --this.depth;
        if (this.depth < 0)
        {
            throw new InvalidStateFault();
        }
        if (this.depth == 0)
        {
            this.cursor = this.savedCursor;
        }
    }
    /// <summary>
    /// While CursorCatalog.eaw is in place, the saved cursor is reported instead.
    /// </summary>
    public System.Windows.Forms.Cursor GetCursor()
    {
        if (this.cursor == CursorCatalog.eaw)
        {
            return this.savedCursor;
        }
        return this.cursor;
    }
    /// <summary>
    /// Rejects null and the temporary cursor. While raised, the new value goes to savedCursor, so
    /// the temporary cursor stays in place and SendToBack restores the new value.
    /// </summary>
    public void SetCursor(System.Windows.Forms.Cursor value)
    {
        if (value == null)
        {
            throw new NullArgumentFault();
        }
        if (value == CursorCatalog.eaw)
        {
            throw new NullArgumentFault();
        }
        if (this.cursor == CursorCatalog.eaw)
        {
            this.savedCursor = value;
        }
        else
        {
            this.cursor = value;
        }
    }
    /// <summary>
    /// Current nesting count from BringToFront and SendToBack.
    /// </summary>
    public int GetDepth()
    {
        return this.depth;
    }
}
