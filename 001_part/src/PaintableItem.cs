/*
 * Keeps a rectangular element that owns a set of same-sized state images. It lays the images out
 * as cells on a pixel surface and tracks which cell is current (state 0 to 5, or -1 for none).
 * Points arriving through ContainsPoint or IsPointHit become local coordinates, which
 * UpdateStateAt maps to a cell; SetState redraws that cell and reports it through
 * NotifyStateChanged. Images enter through SetImages, which validates and clones, and
 * ReplaceImages, which takes ownership and computes the layout; RebuildSurface redoes that layout
 * after a resize. Select and Deselect bracket batched changes, and most visible changes end by
 * notifying the owner.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
internal sealed partial class PaintableItem : ControlBase, IHitTestable, IVisualElement
{
    public const uint NoFlags = 0u;

    /// <summary>
    /// When true, the first NotifyStateChanged or ContainsPoint that finds an owner creates
    /// hoverTracker from that owner, and ContainsPoint also calls HoverTracker.L on each accepted
    /// hit.
    /// </summary>
    private bool trackHover;

    private HoverTracker hoverTracker;

    /// <summary>
    /// Lets ContainsPoint and IsPointHit update the state even while depth is above zero.
    /// </summary>
    private bool ignoreDepth;

    /// <summary>
    /// Set by every change that alters what would be painted and cleared only by PaintSurface;
    /// Deselect reads it to decide whether a finished batch needs flushing.
    /// </summary>
    private bool invalidated;

    /// <summary>
    /// Nesting count of BringToFront calls not yet matched by SendToBack; while above zero, point
    /// tests skip the state update unless ignoreDepth is set.
    /// </summary>
    private int depth;

    /// <summary>
    /// Holds the cursor to restore when depth returns to zero; while depth is above zero, GetCursor
    /// returns it and SetCursor writes here.
    /// </summary>
    private Cursor savedCursor;

    private Cursor currentCursor;

    /// <summary>
    /// Invoked from NotifyStateChanged only once a hover tracker exists, so with trackHover off
    /// this handler never runs.
    /// </summary>
    private PaintableItem.ItemChangedHandler stateChanged;

    /// <summary>
    /// When true, blocks every HandlePointer call to the owner, including the one Deselect makes
    /// when a batch ends.
    /// </summary>
    private bool suppressNotify;

    /// <summary>
    /// Gates painting, all three point tests and the owner notifications; Press, UpdateState,
    /// Release and SetSelected change it.
    /// </summary>
    private bool pressed;

    /// <summary>
    /// Width is read through GetTabIndex and height through GetBorderWidth, and the surface is kept
    /// at this size.
    /// </summary>
    private Size size;

    private bool visible;

    /// <summary>
    /// Source image per state; images[0] being null means no set is loaded, which HasImages and the
    /// layout code both test.
    /// </summary>
    private IBitmap[] images;

    /// <summary>
    /// Per-state image at the current cell size. An entry is either the same reference as
    /// images[i], when that image already has the cell size, or a separate bitmap, and the
    /// ReferenceEquals checks elsewhere depend on telling these two cases apart.
    /// </summary>
    private IBitmap[] scaledImages;

    /// <summary>
    /// Separate scaled bitmaps parked while unused, so a later resize can refill them with
    /// CopyToExact instead of calling DuplicateKeyed again.
    /// </summary>
    private IBitmap[] spareImages;

    private PixelSurface surface;

    /// <summary>
    /// Fill value passed to every surface create, resize, adx and aea call.
    /// </summary>
    private uint fillColor;

    private Control owner;

    private Point location;

    /// <summary>
    /// Count of Select calls not yet matched by Deselect; while it is above zero, painting and
    /// owner notifications are held back.
    /// </summary>
    private int suspendCount;

    /// <summary>
    /// column0 to column2 and row0 to row2 are cell origins written by A3. When row2 is 0 the
    /// layout is three columns by two rows, otherwise two columns by three rows, and DrawStateCell
    /// and UpdateStateAt both follow this choice.
    /// </summary>
    private int column0;

    private int column1;

    private int column2;

    private int row0;

    private int row1;

    private int row2;

    /// <summary>
    /// Current cell, 0 to 5, or -1 for none; only SetState stores -1, and only when allowNoState is
    /// set.
    /// </summary>
    private int state;

    private bool allowNoState;

    /// <summary>
    /// Guards registry; it is taken by spinning on TryAcquire until that call fills a nonzero
    /// token.
    /// </summary>
    private static SpinLock registryLock;

    /// <summary>
    /// Table of registered items in which null marks a free slot; it starts with 1024 entries and
    /// grows by 1024 when full.
    /// </summary>
    private static PaintableItem[] registry;


    public delegate void ItemChangedHandler(PaintableItem item);
    /// <summary>
    /// Fills the registry with 1024 null slots before any item can register.
    /// </summary>
    static PaintableItem()
    {
        global::PaintableItem.registryLock = null;
        global::PaintableItem.registry = null;
        global::PaintableItem.registryLock = new SpinLock();
        global::PaintableItem.registry = new PaintableItem[1024];
        int index = 0;
        while (index < global::PaintableItem.registry.Length)
        {
            global::PaintableItem.registry[index] = null;
            index++;
        }
    }
	/// <summary>
	/// The shorter Create overloads pass a null handler and true for each option they leave out.
	/// </summary>
	internal static PaintableItem Create(IVisualElement parent, uint flags, Point location, Size size)
	{
		return PaintableItem.Create(parent, flags, location, size, null, true, true, true);
	}
	internal static PaintableItem Create(IVisualElement parent, uint flags, Point location, Size size, PaintableItem.ItemChangedHandler handler)
	{
		return PaintableItem.Create(parent, flags, location, size, handler, true, true, true);
	}
	internal static PaintableItem Create(IVisualElement parent, uint flags, Point location, Size size, PaintableItem.ItemChangedHandler handler, bool option1)
	{
		return PaintableItem.Create(parent, flags, location, size, handler, option1, true, true);
	}
	internal static PaintableItem Create(IVisualElement parent, uint flags, Point location, Size size, PaintableItem.ItemChangedHandler handler, bool option1, bool option2)
	{
		return PaintableItem.Create(parent, flags, location, size, handler, option1, option2, true);
	}
	/// <summary>
	/// Rejects a null parent, then builds the item and calls parent.SetParent with it. Because
	/// PaintableItem.SetParent always throws, another PaintableItem cannot serve as the parent
	/// here.
	/// </summary>
	internal static PaintableItem Create(IVisualElement parent, uint flags, Point location, Size size, PaintableItem.ItemChangedHandler handler, bool option1, bool option2, bool option3)
	{
		PaintableItem item = null;
		if (parent == null)
		{
			throw new NullArgumentFault();
		}
		item = new PaintableItem(parent, flags, location, size, handler, option1, option2, option3);
		parent.SetParent(item);
		return item;
	}
    /// <summary>
    /// Puts an item in the first free slot and grows the table when none is free. A null item
    /// throws before the lock is taken. Anything thrown while the lock is held, including the
    /// duplicate check below, is caught: the lock is released, the item is not added and the caller
    /// sees no exception.
    /// </summary>
    private static void RegisterInstance(PaintableItem item)
    {
        int token = 0;
        PaintableItem[] previous = null;
        if (item == null)
        {
            throw new NullArgumentFault();
        }
        try
        {
            // TryAcquire is retried until it sets token, and the catch block uses the same token
            // to tell whether the lock is held.
            while (token == 0)
            {
                global::PaintableItem.registryLock.TryAcquire(ref token);
            }
            // Null slots never match, because item is known to be non-null here.
            foreach (PaintableItem registered in global::PaintableItem.registry)
            {
                if (object.ReferenceEquals(registered, item))
                {
                    throw new InvalidStateFault();
                }
            }
            for (int slot = 0; slot < global::PaintableItem.registry.Length; slot++)
            {
                if (global::PaintableItem.registry[slot] == null)
                {
                    global::PaintableItem.registry[slot] = item;
                    global::PaintableItem.registryLock.Release(token);
                    return;
                }
            }
            // Example: with all 1024 slots taken, the new array has 2048 entries. The old items
            // keep indices 0 to 1023, the new item lands at 1024, and 1025 to 2047 stay null.
            previous = global::PaintableItem.registry;
            global::PaintableItem.registry = new PaintableItem[previous.Length + 1024];
            for (int copied = 0; copied < previous.Length; copied++)
            {
                global::PaintableItem.registry[copied] = previous[copied];
                previous[copied] = null;
            }
            global::PaintableItem.registry[previous.Length] = item;
            for (int rest = previous.Length + 1; rest < global::PaintableItem.registry.Length; rest++)
            {
                global::PaintableItem.registry[rest] = null;
            }
            previous = null;
            global::PaintableItem.registryLock.Release(token);
        }
        catch (Exception)
        {
            if (token != 0)
            {
                global::PaintableItem.registryLock.Release(token);
            }
        }
    }
    public Point GetLocation()
    {
        return this.location;
    }
    /// <summary>
    /// An index past the end throws and an empty slot gives null; otherwise the caller gets the
    /// result of CloneWithKeyed(5u) rather than the stored reference.
    /// </summary>
    internal IBitmap GetImage(uint index)
    {
        if (index >= (long)((ulong)this.images.Length))
        {
            throw new NullArgumentFault();
        }
        if (this.images[(int)index] == null)
        {
            return null;
        }
        return this.images[(int)index].CloneWithKeyed(5u);
    }
    public Size GetSize()
    {
        return this.size;
    }
    internal int GetState()
    {
        return this.state;
    }
    /// <summary>
    /// Creates the hover tracker lazily, as ContainsPoint does. J3, the stateChanged handler and
    /// ContentPane.C run only when a tracker exists, so without one a state change is recorded but
    /// nobody hears of it.
    /// </summary>
    private void NotifyStateChanged()
    {
        if (this.trackHover && this.GetOwner() != null && this.hoverTracker == null)
        {
            this.hoverTracker = HoverTracker.M((IVisualElement)(object)this.owner);
        }
        if (this.hoverTracker != null)
        {
            this.hoverTracker.J3();
            if (this.stateChanged != null)
            {
                this.stateChanged(this);
            }
            ContentPane.C((IVisualElement)(object)this.owner);
        }
    }
    /// <summary>
    /// Calls surface.c3 with the origin of the current state's cell and the first scaled image's
    /// acy() and acz(). A false result, or a state outside 0 to 5, throws InvalidStateFault. The
    /// cell follows state = column + columns × row.
    /// </summary>
    private void DrawStateCell()
    {
        bool flag = false;
        // Three columns by two rows: state 4 is column 1, row 1, so c3 gets column1 and row1.
        if (this.row2 == 0)
        {
            switch (this.state)
            {
            case 0:
                if (!this.surface.c3(this.column0, this.row0, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 1:
                if (!this.surface.c3(this.column1, this.row0, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 2:
                if (!this.surface.c3(this.column2, this.row0, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 3:
                if (!this.surface.c3(this.column0, this.row1, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 4:
                if (!this.surface.c3(this.column1, this.row1, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 5:
                if (!this.surface.c3(this.column2, this.row1, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            default:
                throw new InvalidStateFault();
            }
        }
        else
        {
            // Two columns by three rows: state 4 is column 0, row 2, so c3 gets column0 and row2.
            switch (this.state)
            {
            case 0:
                if (!this.surface.c3(this.column0, this.row0, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 1:
                if (!this.surface.c3(this.column1, this.row0, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 2:
                if (!this.surface.c3(this.column0, this.row1, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 3:
                if (!this.surface.c3(this.column1, this.row1, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 4:
                if (!this.surface.c3(this.column0, this.row2, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
                {
                    throw new InvalidStateFault();
                }
                break;
            case 5:
                if (!this.surface.c3(this.column1, this.row2, this.scaledImages[0].acy(), this.scaledImages[0].acz(), 2, ref flag))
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
    /// Values 0 to 5 select a cell. Any other value means no cell and is accepted only when
    /// allowNoState is set; otherwise it throws NullArgumentFault. For example, SetState(7) with
    /// allowNoState set stores -1 and notifies.
    /// </summary>
    internal void SetState(int value)
    {
        if (value < 0 || value > 5)
        {
            if (this.allowNoState)
            {
                // A cell that was shown goes through DrawStateCell once more before state becomes
                // -1. Unlike the in-range path there is no equality check, so each out-of-range
                // call notifies again.
                if (this.scaledImages[0] != null && this.state >= 0 && this.state <= 5)
                {
                    this.DrawStateCell();
                    this.invalidated = true;
                    if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
                    {
                        ((IPointerHandler)this.owner).HandlePointer(this, false);
                    }
                }
                this.state = -1;
                this.NotifyStateChanged();
                return;
            }
            throw new NullArgumentFault();
        }
        else
        {
            // Setting the current value again returns without drawing or notifying.
            if (value == this.state)
            {
                return;
            }
            // The old cell goes to DrawStateCell before the state changes and the new cell after
            // it, so both cells pass through c3.
            if (this.scaledImages[0] != null && this.state >= 0 && this.state <= 5)
            {
                this.DrawStateCell();
            }
            this.state = value;
            // Without images nothing is drawn or invalidated, but the state still changes and
            // NotifyStateChanged still runs.
            if (this.scaledImages[0] != null)
            {
                this.DrawStateCell();
                this.invalidated = true;
                if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
                {
                    ((IPointerHandler)this.owner).HandlePointer(this, false);
                }
            }
            this.NotifyStateChanged();
            return;
        }
    }
    /// <summary>
    /// Unlike the other notifications, this one passes true to HandlePointer, and the surface
    /// itself is not redrawn for a move.
    /// </summary>
    public void SetLocation(Point value)
    {
        this.location = value;
        this.invalidated = true;
        if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
        {
            ((IPointerHandler)this.owner).HandlePointer(this, true);
        }
    }
    /// <summary>
    /// Compares the value against GetTabIndex and GetBorderWidth, then writes through
    /// SetBorderWidth and SetTabIndex inside a Select/Deselect pair. This holds suspendCount above
    /// zero while both setters run, so Deselect's size check sees both changes together.
    /// </summary>
    public void SetSize(Size value)
    {
        if (value.Width != this.GetTabIndex() || value.Height != this.GetBorderWidth())
        {
            this.Select();
            this.SetBorderWidth(value.Width);
            this.SetTabIndex(value.Height);
            this.Deselect();
        }
    }
    public Control GetOwner()
    {
        return this.owner;
    }
    /// <summary>
    /// Brings the surface to the current size. With no surface, one is created filled and nothing
    /// is laid out. If the size is unchanged, nothing happens. With images loaded, A3 recomputes
    /// the cell size and origins and the scaled images are rebuilt to match; without images, the
    /// surface is only resized.
    /// </summary>
    private void RebuildSurface()
    {
        int width = 0;
        int height = 0;
        if (this.surface == null)
        {
            this.surface = global::PixelSurface.CreateFilled(9u, this.GetTabIndex(), this.GetBorderWidth(), this.fillColor);
            return;
        }
        if (this.surface.acy() == this.GetTabIndex() && this.surface.acz() == this.GetBorderWidth())
        {
            return;
        }
        if (this.images[0] != null)
        {
            this.surface.ResizeFilled(9u, this.GetTabIndex(), this.GetBorderWidth(), this.fillColor);
            // A3 takes the surface size and writes the cell width and height into the locals and
            // the origins into the six column and row fields.
            if (!this.images[0].A3(this.surface.acy(), this.surface.acz(), ref width, ref height, ref this.column0, ref this.column1, ref this.column2, ref this.row0, ref this.row1, ref this.row2, false))
            {
                throw new InvalidStateFault();
            }
            // Here the scaled images are the originals themselves, so new bitmaps are needed only
            // if the cell size no longer equals the image size. Spare bitmaps are refilled first,
            // DuplicateKeyed covers the rest, and either one failing throws.
            if (object.ReferenceEquals(this.scaledImages[0], this.images[0]))
            {
                if (this.images[0].acy() != width || this.images[0].acz() != height)
                {
                    for (int i = 0; i < this.images.Length; i++)
                    {
                        if (this.spareImages[i] != null)
                        {
                            this.scaledImages[i] = this.spareImages[i];
                            this.spareImages[i] = null;
                            if (!this.images[i].CopyToExact(5u, this.scaledImages[i] as PixelSurface, width, height))
                            {
                                throw new InvalidStateFault();
                            }
                        }
                        else
                        {
                            this.scaledImages[i] = this.images[i].DuplicateKeyed(5u, width, height);
                            if (this.scaledImages[i] == null)
                            {
                                throw new InvalidStateFault();
                            }
                        }
                    }
                }
                // adx receives scaledImages[0] through [5], so the image arrays need at least six
                // entries.
                this.surface.adx(this.scaledImages[0], this.scaledImages[1], this.scaledImages[2], this.scaledImages[3], this.scaledImages[4], this.scaledImages[5], true, this.fillColor);
                if (this.state >= 0 && this.state <= 5)
                {
                    this.DrawStateCell();
                }
                this.invalidated = true;
                if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
                {
                    ((IPointerHandler)this.owner).HandlePointer(this, false);
                }
                return;
            }
            // The scaled images are already separate. When the cell size changes they are refilled
            // in place, unless the originals now match the cell size. Example: with 40×40 images,
            // an old cell of 30×30 and a new cell of 40×40, each scaledImages[i] is parked as a
            // spare and replaced by images[i].
            if (width != this.scaledImages[0].acy() || height != this.scaledImages[0].acz())
            {
                if (this.images[0].acy() != width || this.images[0].acz() != height)
                {
                    for (int j = 0; j < this.images.Length; j++)
                    {
                        if (!this.images[j].CopyToExact(5u, this.scaledImages[j] as PixelSurface, width, height))
                        {
                            throw new InvalidStateFault();
                        }
                    }
                }
                else
                {
                    for (int k = 0; k < this.images.Length; k++)
                    {
                        this.spareImages[k] = this.scaledImages[k];
                        this.scaledImages[k] = this.images[k];
                    }
                }
            }
            this.surface.adx(this.scaledImages[0], this.scaledImages[1], this.scaledImages[2], this.scaledImages[3], this.scaledImages[4], this.scaledImages[5], true, this.fillColor);
            if (this.state >= 0 && this.state <= 5)
            {
                this.DrawStateCell();
            }
            this.invalidated = true;
            if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
            {
                ((IPointerHandler)this.owner).HandlePointer(this, false);
            }
            return;
        }
        // No images are loaded, so only the surface is resized.
        this.surface.ResizeFilled(9u, this.GetTabIndex(), this.GetBorderWidth(), this.fillColor);
        this.invalidated = true;
        if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
        {
            ((IPointerHandler)this.owner).HandlePointer(this, false);
        }
    }
    /// <summary>
    /// Returns size.Width, which the surface and layout code use as the width.
    /// </summary>
    public int GetTabIndex()
    {
        return this.size.Width;
    }
    public int GetBorderWidth()
    {
        return this.size.Height;
    }
    public bool IsPressed()
    {
        return this.pressed;
    }
    /// <summary>
    /// Sets pressed and notifies; pressed is already true at the check, so the condition reduces to
    /// suspension, display and suppressNotify.
    /// </summary>
    public void Press()
    {
        if (!this.pressed)
        {
            this.pressed = true;
            this.invalidated = true;
            if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
            {
                ((IPointerHandler)this.owner).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Clears pressed. The notification check leaves out pressed because it was just cleared, so
    /// the owner still hears of the change.
    /// </summary>
    public void UpdateState()
    {
        if (this.pressed)
        {
            this.pressed = false;
            this.invalidated = true;
            if (this.suspendCount == 0 && this.IsDisplayed() && !this.suppressNotify)
            {
                ((IPointerHandler)this.owner).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Toggles pressed.
    /// </summary>
    public void Release()
    {
        if (this.pressed)
        {
            this.UpdateState();
            return;
        }
        this.Press();
    }
    public void SetSelected(bool value)
    {
        if (value)
        {
            this.Press();
            return;
        }
        this.UpdateState();
    }
    public bool IsFocusable()
    {
        return ((IVisualElement)((object)this.owner)).IsFocusable();
    }
    public bool IsDisplayed()
    {
        return ((IVisualElement)((object)this.owner)).IsDisplayed();
    }
    /// <summary>
    /// visible is not checked by Paint; it only decides whether point tests update the state.
    /// </summary>
    public bool IsVisible()
    {
        return this.visible;
    }
    public void Show()
    {
        if (!this.visible)
        {
            this.visible = true;
            this.invalidated = true;
            if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
            {
                ((IPointerHandler)this.owner).HandlePointer(this, false);
            }
        }
    }
    public void Hide()
    {
        if (this.visible)
        {
            this.visible = false;
            this.invalidated = true;
            if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
            {
                ((IPointerHandler)this.owner).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Toggles visibility through Hide and Show.
    /// </summary>
    public void Focus()
    {
        if (this.visible)
        {
            this.Hide();
            return;
        }
        this.Show();
    }
    public void SetEnabled(bool value)
    {
        if (value)
        {
            this.Show();
            return;
        }
        this.Hide();
    }
    /// <summary>
    /// True only for a point inside the bounds while the item is pressed and displayed; it never
    /// changes the state.
    /// </summary>
    internal bool HitTest(Point point)
    {
        bool result;
        // Rectangle.Contains excludes the right and bottom edges, so accepted points give local
        // coordinates from 0 to width-1 and 0 to height-1, the range UpdateStateAt requires.
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (!this.IsPressed() || !this.IsDisplayed())
            {
                result = false;
                return result;
            }
            result = true;
            return result;
        }
        result = false;
        return result;
    }
    /// <summary>
    /// Maps a local point to the cell under it and selects that state. Points outside every cell,
    /// such as gaps between cells or left of column0, leave the state alone. Columns are tested
    /// from the right, so the origins must ascend for the right cell to be picked.
    /// </summary>
    private void UpdateStateAt(int x, int y)
    {
        if (x < 0 || x >= this.GetTabIndex())
        {
            throw new NullArgumentFault();
        }
        if (y < 0 || y >= this.GetBorderWidth())
        {
            throw new NullArgumentFault();
        }
        if (this.scaledImages[0] == null)
        {
            return;
        }
        int cellWidth = this.scaledImages[0].acy();
        int cellHeight = this.scaledImages[0].acz();
        if (this.row2 == 0)
        {
            // Example: with 20×20 cells at column0 0, column1 20, column2 40, row0 0 and row1 20,
            // the point (45, 25) passes x >= 40 and y >= 20, lies inside 40..59 by 20..39, and
            // selects state 5.
            if (x >= this.column2)
            {
                if (y >= this.row1)
                {
                    if (x < this.column2 + cellWidth && y < this.row1 + cellHeight)
                    {
                        this.SetState(5);
                    }
                }
                else if (y >= this.row0 && x < this.column2 + cellWidth && y < this.row0 + cellHeight)
                {
                    this.SetState(2);
                }
            }
            else if (x >= this.column1)
            {
                if (y >= this.row1)
                {
                    if (x < this.column1 + cellWidth && y < this.row1 + cellHeight)
                    {
                        this.SetState(4);
                    }
                }
                else if (y >= this.row0 && x < this.column1 + cellWidth && y < this.row0 + cellHeight)
                {
                    this.SetState(1);
                }
            }
            else if (x >= this.column0)
            {
                if (y >= this.row1)
                {
                    if (x < this.column0 + cellWidth && y < this.row1 + cellHeight)
                    {
                        this.SetState(3);
                    }
                }
                else if (y >= this.row0 && x < this.column0 + cellWidth && y < this.row0 + cellHeight)
                {
                    this.SetState(0);
                }
            }
        }
        else
        {
            // Example: with 20×20 cells, column1 20 and row2 40, the point (25, 45) passes x >= 20
            // and y >= 40, lies inside 20..39 by 40..59, and selects state 5.
            if (x >= this.column1)
            {
                if (y >= this.row2)
                {
                    if (x < this.column1 + cellWidth && y < this.row2 + cellHeight)
                    {
                        this.SetState(5);
                    }
                }
                else if (y >= this.row1)
                {
                    if (x < this.column1 + cellWidth && y < this.row1 + cellHeight)
                    {
                        this.SetState(3);
                    }
                }
                else if (y >= this.row0 && x < this.column1 + cellWidth && y < this.row0 + cellHeight)
                {
                    this.SetState(1);
                }
            }
            else if (x >= this.column0)
            {
                if (y >= this.row2)
                {
                    if (x < this.column0 + cellWidth && y < this.row2 + cellHeight)
                    {
                        this.SetState(4);
                    }
                }
                else if (y >= this.row1)
                {
                    if (x < this.column0 + cellWidth && y < this.row1 + cellHeight)
                    {
                        this.SetState(2);
                    }
                }
                else if (y >= this.row0 && x < this.column0 + cellWidth && y < this.row0 + cellHeight)
                {
                    this.SetState(0);
                }
            }
        }
    }
    /// <summary>
    /// Accepts points as HitTest does. When the item is visible, focusable and at depth zero (or
    /// ignoreDepth is set), it also informs the hover tracker and updates the state from the point.
    /// It returns true for any accepted point, whether or not the state changed.
    /// </summary>
    public bool ContainsPoint(Point point)
    {
        int x = 0;
        int y = 0;
        bool flag = false;
        bool result;
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (!this.IsPressed() || !this.IsDisplayed())
            {
                result = false;
                return result;
            }
            if (this.IsVisible() && this.IsFocusable() && (this.depth == 0 || this.ignoreDepth))
            {
                if (this.trackHover && this.GetOwner() != null && this.hoverTracker == null)
                {
                    this.hoverTracker = HoverTracker.M((IVisualElement)(object)this.owner);
                }
                if (this.trackHover)
                {
                    HoverTracker.L(this.owner, ref flag);
                }
                // Example: a location of (10, 20) and a point of (15, 27) give the local point (5,
                // 7).
                x = point.X - this.GetLocation().X;
                y = point.Y - this.GetLocation().Y;
                this.UpdateStateAt(x, y);
            }
            result = true;
            return result;
        }
        result = false;
        return result;
    }
    /// <summary>
    /// Behaves like ContainsPoint without the hover tracker steps.
    /// </summary>
    public bool IsPointHit(Point point)
    {
        int x = 0;
        int y = 0;
        bool result;
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (!this.IsPressed() || !this.IsDisplayed())
            {
                result = false;
                return result;
            }
            if (this.IsVisible() && this.IsFocusable() && (this.depth == 0 || this.ignoreDepth))
            {
                x = point.X - this.GetLocation().X;
                y = point.Y - this.GetLocation().Y;
                this.UpdateStateAt(x, y);
            }
            result = true;
            return result;
        }
        result = false;
        return result;
    }
    /// <summary>
    /// Draws only when not suspended, pressed, displayed and the clip meets the bounds; visible is
    /// not consulted.
    /// </summary>
    public void Paint(Graphics graphics, Rectangle clip)
    {
        if (this.suspendCount == 0 && this.IsPressed() && this.IsDisplayed() && clip.IntersectsWith(new Rectangle(new Point(this.location.X, this.location.Y), this.size)))
        {
            this.PaintSurface(graphics, clip);
        }
    }
    /// <summary>
    /// Clears invalidated even when graphics is null, so a null call marks the item as painted
    /// without drawing anything. x4 receives the item's location.
    /// </summary>
    private void PaintSurface(Graphics graphics, Rectangle clip)
    {
        if (this.suspendCount == 0 && this.IsPressed() && this.IsDisplayed())
        {
            this.invalidated = false;
            if (graphics != null)
            {
                this.surface.x4(graphics, this.GetLocation().X, this.GetLocation().Y);
            }
        }
    }
	/// <summary>
	/// Validates a new set and hands ReplaceImages the CloneWithKeyed results, leaving the caller's
	/// bitmaps with the caller. A null set, a null entry, or an entry whose acy() or acz() differs
	/// from the first entry's counts as invalid and clears any loaded images. A length that differs
	/// from the current arrays throws, and a set whose every entry passes aee against the loaded
	/// one is ignored.
	/// </summary>
	internal void SetImages(IBitmap[] newImages)
	{
		IBitmap[] copies = null;
		bool invalid = false;
		bool identical = true;
		if (newImages != null)
		{
			if (newImages.Length != this.images.Length)
			{
				throw new NullArgumentFault();
			}
			invalid = false;
			for (int i = 0; i < this.images.Length; i++)
			{
				if (newImages[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (newImages[0].acy() != newImages[i].acy() || newImages[0].acz() != newImages[i].acz()))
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
			if (this.images[0] != null)
			{
				this.ReplaceImages(null);
			}
			return;
		}
		if (this.images[0] != null)
		{
			identical = true;
			for (int i = 0; i < this.images.Length; i++)
			{
				if (!this.images[i].aee(newImages[i]))
				{
					identical = false;
					break;
				}
			}
			if (identical)
			{
				return;
			}
			// If any clone comes back null, the clones made so far are disposed and ReplaceImages
			// gets null, which clears the loaded images.
			copies = new IBitmap[this.images.Length];
			for (int i = 0; i < this.images.Length; i++)
			{
				copies[i] = newImages[i].CloneWithKeyed(5u);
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
			this.ReplaceImages(copies);
			return;
		}
		// With no images loaded yet, this does the same cloning as above without the aee
		// comparison.
		copies = new IBitmap[this.images.Length];
		int k;
		for (k = 0; k < this.images.Length; k++)
		{
			copies[k] = newImages[k].CloneWithKeyed(5u);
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
		this.ReplaceImages(copies);
	}
	/// <summary>
	/// Takes ownership of each newImages entry: an entry is either moved into images, with its slot
	/// in the caller's array set to null, or disposed. The validity rules match SetImages. An
	/// invalid set is disposed and clears the loaded images, after which the surface is reset
	/// through aea.
	/// </summary>
	internal void ReplaceImages(IBitmap[] newImages)
	{
		int width = 0;
		int height = 0;
		bool hadImages = false;
		bool invalid = false;
		bool keepLayout = false;
		if (newImages != null)
		{
			if (newImages.Length != this.images.Length)
			{
				throw new NullArgumentFault();
			}
			invalid = false;
			for (int i = 0; i < this.images.Length; i++)
			{
				if (newImages[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (newImages[0].acy() != newImages[i].acy() || newImages[0].acz() != newImages[i].acz()))
				{
					invalid = true;
					break;
				}
			}
			if (invalid)
			{
				for (int i = 0; i < this.images.Length; i++)
				{
					if (newImages[i] != null)
					{
						newImages[i].Dispose();
						newImages[i] = null;
					}
				}
			}
		}
		else
		{
			invalid = true;
		}
		// Creates the surface first so that A3 below has a size to lay out against.
		if (this.surface == null)
		{
			this.RebuildSurface();
		}
		if (this.images[0] != null)
		{
			hadImages = true;
			if (!invalid)
			{
				bool identical = true;
				// Entries that pass aee keep the loaded image, and the new one is disposed. For
				// example, if only entries 0 and 3 pass, keepLayout becomes true and only slots 1,
				// 2, 4 and 5 are replaced below, keeping the current cell size and origins.
				for (int i = 0; i < this.images.Length; i++)
				{
					if (!this.images[i].aee(newImages[i]))
					{
						identical = false;
					}
					else
					{
						newImages[i].Dispose();
						newImages[i] = null;
						keepLayout = true;
					}
				}
				if (identical)
				{
					return;
				}
			}
			if (!keepLayout)
			{
				// A new set with the same size as the old one keeps the current cell size and
				// origins, so A3 is skipped.
				if (!invalid && this.images[0].acy() == newImages[0].acy() && this.images[0].acz() == newImages[0].acz())
				{
					keepLayout = true;
					width = this.scaledImages[0].acy();
					height = this.scaledImages[0].acz();
				}
				int i;
				for (i = 0; i < this.images.Length; i++)
				{
					// A scaled entry shared with its original is only dropped, so the dispose
					// below frees that bitmap once; a separate one is parked in spareImages for
					// reuse.
					if (object.ReferenceEquals(this.scaledImages[i], this.images[i]))
					{
						this.scaledImages[i] = null;
					}
					else
					{
						this.spareImages[i] = this.scaledImages[i];
						this.scaledImages[i] = null;
					}
					this.images[i].Dispose();
					this.images[i] = null;
				}
			}
			else
			{
				width = this.scaledImages[0].acy();
				height = this.scaledImages[0].acz();
				int i;
				for (i = 0; i < this.images.Length; i++)
				{
					if (newImages[i] != null)
					{
						if (object.ReferenceEquals(this.scaledImages[i], this.images[i]))
						{
							this.scaledImages[i] = null;
						}
						else
						{
							this.spareImages[i] = this.scaledImages[i];
							this.scaledImages[i] = null;
						}
						this.images[i].Dispose();
						this.images[i] = null;
					}
				}
			}
		}
		else
		{
			// With no images loaded and an invalid set, there is nothing to clear.
			if (invalid)
			{
				return;
			}
			hadImages = false;
		}
		if (!invalid)
		{
			if (!keepLayout && !newImages[0].A3(this.surface.acy(), this.surface.acz(), ref width, ref height, ref this.column0, ref this.column1, ref this.column2, ref this.row0, ref this.row1, ref this.row2, false))
			{
				throw new InvalidStateFault();
			}
			int i;
			for (i = 0; i < this.images.Length; i++)
			{
				if (newImages[i] != null)
				{
					this.images[i] = newImages[i];
					newImages[i] = null;
					// An image already at the cell size is used directly. Otherwise a spare bitmap
					// is refilled or DuplicateKeyed makes one, and failure throws.
					if (this.images[i].acy() == width && this.images[i].acz() == height)
					{
						this.scaledImages[i] = this.images[i];
					}
					else if (this.spareImages[i] != null)
					{
						this.scaledImages[i] = this.spareImages[i];
						this.spareImages[i] = null;
						if (!this.images[i].CopyToExact(5u, this.scaledImages[i] as PixelSurface, width, height))
						{
							throw new InvalidStateFault();
						}
					}
					else
					{
						this.scaledImages[i] = this.images[i].DuplicateKeyed(5u, width, height);
						if (this.scaledImages[i] == null)
						{
							throw new InvalidStateFault();
						}
					}
				}
			}
			// adx receives true only when old images were replaced under a fresh layout, and false
			// for a first load or a kept layout.
			if (hadImages && !keepLayout)
			{
				this.surface.adx(this.scaledImages[0], this.scaledImages[1], this.scaledImages[2], this.scaledImages[3], this.scaledImages[4], this.scaledImages[5], true, this.fillColor);
			}
			else
			{
				this.surface.adx(this.scaledImages[0], this.scaledImages[1], this.scaledImages[2], this.scaledImages[3], this.scaledImages[4], this.scaledImages[5], false, this.fillColor);
			}
			if (this.state >= 0 && this.state <= 5)
			{
				this.DrawStateCell();
			}
			this.invalidated = true;
			if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
			{
				((IPointerHandler)this.owner).HandlePointer(this, false);
			}
			return;
		}
		// Reached with an invalid set after the loaded images were released; the surface is reset
		// through aea at the current size.
		this.surface.aea(this.GetTabIndex(), this.GetBorderWidth(), true, this.fillColor);
		this.invalidated = true;
		if (this.suspendCount == 0 && this.pressed && this.IsDisplayed() && !this.suppressNotify)
		{
			((IPointerHandler)this.owner).HandlePointer(this, false);
		}
	}
    internal bool HasImages()
    {
        bool result;
        if (this.images[0] == null)
        {
            result = false;
            return result;
        }
        result = true;
        return result;
    }
    /// <summary>
    /// Only increments, so pairs with Deselect can nest.
    /// </summary>
    public void Select()
    {
        this.suspendCount++;
    }
    /// <summary>
    /// Ends one level of suspension; unbalanced calls throw. At zero, pending changes are flushed:
    /// a surface of the wrong size is rebuilt, with RebuildSurface doing any notifying, and
    /// otherwise a pressed, displayed item notifies the owner. invalidated stays set until the next
    /// paint.
    /// </summary>
    public void Deselect()
    {
        this.suspendCount--;
        if (this.suspendCount < 0)
        {
            throw new InvalidStateFault();
        }
        if (this.suspendCount == 0 && this.invalidated && !this.suppressNotify)
        {
            if (this.surface == null || this.surface.acy() != this.GetTabIndex() || this.surface.acz() != this.GetBorderWidth())
            {
                this.RebuildSurface();
                return;
            }
            if (this.pressed && this.IsDisplayed())
            {
                ((IPointerHandler)this.owner).HandlePointer(this, false);
            }
        }
    }
    /// <summary>
    /// Always throws, which is also why Create rejects a PaintableItem parent.
    /// </summary>
    public void SetParent(IVisualElement parent)
    {
        throw new InvalidStateFault();
    }
    public void SetBackColor(Color color)
    {
    }
    public int GetSuspendCount()
    {
        return this.suspendCount;
    }
    /// <summary>
    /// True only when the location is (0, 0); IsEnabled below makes the same test.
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
    /// Only the first level swaps the cursor and saves the current one; nested calls just count.
    /// </summary>
    public void BringToFront()
    {
        this.depth++;
        if (this.depth == 1)
        {
            this.savedCursor = this.currentCursor;
            this.currentCursor = CursorCatalog.eaw;
        }
    }
    /// <summary>
    /// Only the return to zero restores the saved cursor, and going below zero throws.
    /// </summary>
    public void SendToBack()
    {
        this.depth--;
        if (this.depth < 0)
        {
            throw new InvalidStateFault();
        }
        if (this.depth == 0)
        {
            this.currentCursor = this.savedCursor;
        }
    }
    /// <summary>
    /// While depth is above zero, callers see the saved cursor rather than CursorCatalog.eaw.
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
    /// Null and CursorCatalog.eaw are refused. While depth is above zero, the new cursor goes into
    /// savedCursor, so SendToBack brings it back when depth reaches zero.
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
            return;
        }
        this.currentCursor = cursor;
    }
    public int GetDepth()
    {
        return this.depth;
    }
}
