/*
 * Widget paints an 18-cell grid of three columns by six rows onto a PixelSurface and tracks the
 * current cell in state, where the cell index is row times three plus column. Tile bitmaps arrive
 * through SetTiles or UpdateTiles and are resized into scaledTiles, with spareTiles keeping owned
 * surfaces for reuse. RebuildSurface and UpdateTiles lay the tiles out with adv and redraw the
 * current cell through DrawState. Pointer input flows from ContainsPoint or IsPointHit into
 * SelectTileAt, which maps the offset to a cell and calls SetState. Most changes set isDirty and
 * tell the host through HandlePointer only when updateDepth is zero, the widget is active and
 * displayed, and redraw is not suppressed; Select and Deselect bracket batched changes so Deselect
 * flushes them once. A separate busyDepth counter swaps the cursor while busy, and a static
 * registry grows in blocks of 1024 under a spin lock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed partial class Widget :
ControlBase, IHitTestable, IVisualElement
{

	/// <summary>
	/// When set, NotifyStateChanged and ContainsPoint create hoverTracker from the host on first
	/// use.
	/// </summary>
	private bool trackHover;

	/// <summary>
	/// Created lazily; NotifyStateChanged calls J3, the change handler and ContentPane.C only once
	/// this is non-null.
	/// </summary>
	private HoverTracker hoverTracker;

	/// <summary>
	/// Lets ContainsPoint and IsPointHit select cells even while busyDepth is above zero.
	/// </summary>
	private bool ignoreBusy;

	/// <summary>
	/// Set by each visual change and cleared only by PaintCore; Deselect reads it to decide whether
	/// a batched change needs flushing.
	/// </summary>
	private bool isDirty;

	/// <summary>
	/// Nesting count of BringToFront calls minus SendToBack calls; the cursor swap happens only
	/// when the count goes from zero to one and back to zero.
	/// </summary>
	private int busyDepth;

	/// <summary>
	/// Cursor to restore when busyDepth returns to zero; while busy, SetCursor writes here instead
	/// of currentCursor.
	/// </summary>
	private Cursor savedCursor;

	/// <summary>
	/// Holds CursorCatalog.eaw while busy, otherwise the cursor in effect.
	/// </summary>
	private Cursor currentCursor;

	/// <summary>
	/// Invoked from NotifyStateChanged after a state change, and only when hoverTracker exists.
	/// </summary>
	private ChangeHandler changeHandler;

	/// <summary>
	/// While true, changes still set isDirty but the host is never told, including from Deselect.
	/// </summary>
	private bool suppressRedraw;

	public const uint DefaultFlags = 0u;

	/// <summary>
	/// Reported by IsPressed; painting, HitTest and the point methods do nothing while it is false.
	/// </summary>
	private bool isActive;

	/// <summary>
	/// Width and height, reported by GetTabIndex and GetBorderWidth.
	/// </summary>
	private Size size;

	private bool isVisible;

	/// <summary>
	/// Source tiles as given; a null entry 0 means no tiles are installed. tiles, scaledTiles and
	/// spareTiles are parallel arrays indexed by cell, and adv reads entries 0 to 17, so they need
	/// at least 18 slots.
	/// </summary>
	private IBitmap[] tiles;

	/// <summary>
	/// Tiles at the current cell size; an entry may be the same object as the matching tiles entry
	/// when no resize is needed, which is how the code tells an owned copy from a shared one.
	/// </summary>
	private IBitmap[] scaledTiles;

	/// <summary>
	/// Owned surfaces parked while scaledTiles point back at the originals, refilled with
	/// CopyToExact instead of allocating with DuplicateKeyed.
	/// </summary>
	private IBitmap[] spareTiles;

	private PixelSurface surface;

	/// <summary>
	/// Passed to every surface fill and to adv.
	/// </summary>
	private uint fillColor;

	/// <summary>
	/// Cast to both IVisualElement and IPointerHandler, so the host must implement both.
	/// </summary>
	private Control host;

	private Point location;

	/// <summary>
	/// Batch depth raised by Select and lowered by Deselect; while above zero, host notification
	/// and painting are held back.
	/// </summary>
	private int updateDepth;

	/// <summary>
	/// X offsets of the three columns and, below, y offsets of the six rows; x3 writes them through
	/// ref, and they must increase from 0 to 2 and from 0 to 5 for the top-down checks in
	/// SelectTileAt to pick the right cell.
	/// </summary>
	private int column0;

	private int column1;

	private int column2;

	private int row0;

	private int row1;

	private int row2;

	private int row3;

	private int row4;

	private int row5;

	/// <summary>
	/// Current cell from 0 to 17, or -1 for none; cell = row * 3 + column, so 7 is column1 at row2.
	/// </summary>
	private int state;

	/// <summary>
	/// Lets SetState accept an out-of-range value, which clears the state to -1 instead of
	/// throwing.
	/// </summary>
	private bool allowNoState;

	/// <summary>
	/// Guards registry; Register spins on TryAcquire until it yields a non-zero token.
	/// </summary>
	private static SpinLock registryLock;

	/// <summary>
	/// Shared by all widgets; empty slots are null and the array grows by 1024 when full.
	/// </summary>
	private static Widget[] registry;

	public delegate void ChangeHandler(Widget widget);

	/// <summary>
	/// Starts the registry with 1024 empty slots.
	/// </summary>
	static Widget()
	{

		registryLock = null;
		registry = null;
		registryLock = new SpinLock();
		registry = new Widget[1024];
		for (int index = 0; index < registry.Length; index++)
		{
			registry[index] = null;
		}
	}

	/// <summary>
	/// Each Create overload forwards to CreateFull, filling the arguments it lacks with true and,
	/// here, a null handler.
	/// </summary>
	internal static Widget Create(IVisualElement parent, uint flags, Point location, Size size)
	{

		return Widget.CreateFull(parent, flags, location, size, null, true, true, true);
	}

	internal static Widget CreateWithHandler(IVisualElement parent, uint flags, Point location, Size size, ChangeHandler handler)
	{

		return Widget.CreateFull(parent, flags, location, size, handler, true, true, true);
	}

	internal static Widget CreateWithVisibility(IVisualElement parent, uint flags, Point location, Size size, ChangeHandler handler, bool visible)
	{

		return Widget.CreateFull(parent, flags, location, size, handler, visible, true, true);
	}

	internal static Widget CreateWithEnabled(IVisualElement parent, uint flags, Point location, Size size, ChangeHandler handler, bool visible, bool enabled)
	{

		return Widget.CreateFull(parent, flags, location, size, handler, visible, enabled, true);
	}

	/// <summary>
	/// Rejects a null parent before constructing, then calls SetParent on the parent with the new
	/// widget; the widget's own SetParent always throws, so it is the parent's method that links
	/// them.
	/// </summary>
	internal static Widget CreateFull(IVisualElement parent, uint flags, Point location, Size size, ChangeHandler handler, bool visible, bool enabled, bool hover)
	{

		Widget widget = null;
		if (parent == null)
		{
			throw new NullArgumentFault();
		}
		widget = new Widget(parent, flags, location, size, handler, visible, enabled, hover);
		parent.SetParent(widget);
		return widget;
	}

	/// <summary>
	/// Puts a widget in the first null slot and throws inside the lock on a duplicate. When no slot
	/// is free, the array is replaced by one 1024 larger: with 1024 full entries, the new array has
	/// 2048, the widget goes to index 1024, and indexes 1025 to 2047 stay null.
	/// </summary>
	private static void Register(Widget widget)
	{

		int lockToken = 0;
		Widget[] previous = null;
		if (widget == null)
		{
			throw new NullArgumentFault();
		}
		try
		{
			// Busy-waits until TryAcquire hands back a non-zero token.
			do
			{
				Widget.registryLock.TryAcquire(ref lockToken);
			}
			while (lockToken == 0);
			for (int index = 0; index < Widget.registry.Length; index++)
			{
				if (Widget.registry[index] == widget)
				{
					throw new InvalidStateFault();
				}
			}
			for (int slot = 0; slot < Widget.registry.Length; slot++)
			{
				if (Widget.registry[slot] == null)
				{
					Widget.registry[slot] = widget;
					Widget.registryLock.Release(lockToken);
					return;
				}
			}
			previous = Widget.registry;
			Widget.registry = new Widget[previous.Length + 1024];
			for (int index = 0; index < previous.Length; index++)
			{
				Widget.registry[index] = previous[index];
				// Each slot of the old array is nulled as it is copied, so that array keeps no
				// references.
				previous[index] = null;
			}
			Widget.registry[previous.Length] = widget;
			for (int rest = previous.Length + 1; rest < Widget.registry.Length; rest++)
			{
				Widget.registry[rest] = null;
			}
			previous = null;
			Widget.registryLock.Release(lockToken);
		}
		catch (Exception)
		{
			// Any exception, including the one from the duplicate check, lands here; the lock is
			// released if it was taken, and the method returns without rethrowing.
			if (lockToken != 0)
			{
				Widget.registryLock.Release(lockToken);
			}
		}
	}

	public Point GetLocation()
	{

		return this.location;
	}

	/// <summary>
	/// Throws for an index past the array and returns null for an empty slot; otherwise it returns
	/// the result of CloneWithKeyed(16u), not the stored tile.
	/// </summary>
	internal IBitmap GetTile(uint index)
	{

		if (index >= this.tiles.Length)
		{
			throw new NullArgumentFault();
		}
		if (this.tiles[index] == null)
		{
			return null;
		}
		return this.tiles[index].CloneWithKeyed(16u);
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
	/// The handler and ContentPane.C run only once a hoverTracker exists, which needs trackHover
	/// and a non-null host; otherwise a state change notifies nobody.
	/// </summary>
	private void NotifyStateChanged()
	{

		if (this.trackHover && this.GetHost() != null && this.hoverTracker == null)
		{
			this.hoverTracker = HoverTracker.M((IVisualElement)this.host);
		}
		if (this.hoverTracker != null)
		{
			this.hoverTracker.J3();
			if (this.changeHandler != null)
			{
				this.changeHandler(this);
			}
			ContentPane.C((IVisualElement)this.host);
		}
	}

	/// <summary>
	/// Calls c3 on the surface at the current cell's column and row offsets, using the size of
	/// scaledTiles[0], which all cells share. It reads this.state, so callers change state only
	/// between two calls. A false result from c3 throws, and so does any state outside 0 to 17,
	/// including -1.
	/// </summary>
	private void DrawState()
	{

		bool changed = false;
		int current = this.state;
		switch (current)
		{
			case 0:

			{
				if (!this.surface.c3(this.column0, this.row0, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 1:

			{
				if (!this.surface.c3(this.column1, this.row0, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 2:

			{
				if (!this.surface.c3(this.column2, this.row0, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 3:

			{
				if (!this.surface.c3(this.column0, this.row1, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 4:

			{
				if (!this.surface.c3(this.column1, this.row1, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 5:

			{
				if (!this.surface.c3(this.column2, this.row1, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 6:

			{
				if (!this.surface.c3(this.column0, this.row2, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 7:

			{
				if (!this.surface.c3(this.column1, this.row2, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 8:

			{
				if (!this.surface.c3(this.column2, this.row2, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 9:

			{
				if (!this.surface.c3(this.column0, this.row3, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 10:

			{
				if (!this.surface.c3(this.column1, this.row3, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 11:

			{
				if (!this.surface.c3(this.column2, this.row3, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 12:

			{
				if (!this.surface.c3(this.column0, this.row4, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 13:

			{
				if (!this.surface.c3(this.column1, this.row4, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 14:

			{
				if (!this.surface.c3(this.column2, this.row4, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 15:

			{
				if (!this.surface.c3(this.column0, this.row5, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 16:

			{
				if (!this.surface.c3(this.column1, this.row5, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
			case 17:

			{
				if (!this.surface.c3(this.column2, this.row5, this.scaledTiles[0].acy(), this.scaledTiles[0].acz(), 2, ref changed))
				{
					throw new InvalidStateFault();
				}
				return;
			}
		}
		throw new InvalidStateFault();
	}

	/// <summary>
	/// Out-of-range values throw unless allowNoState is set; in that case the old cell is drawn
	/// once more and state becomes -1. For a real change, DrawState runs on the old cell before
	/// state is replaced and again on the new one: a move from 1 to 4 draws at column1 row0, then
	/// at column1 row1. Setting the same value does nothing and fires no notification.
	/// </summary>
	internal void SetState(int newState)
	{

		if (newState < 0 || newState > 17)
		{
			if (!this.allowNoState)
			{
				throw new NullArgumentFault();
			}
			// Drawing needs installed tiles and a valid current cell; without them, only the state
			// and the notification change.
			if (this.scaledTiles[0] != null && this.state >= 0 && this.state <= 17)
			{
				this.DrawState();
				this.isDirty = true;
				if (this.updateDepth == 0 && this.isActive && this.IsDisplayed() && !this.suppressRedraw)
				{
					((IPointerHandler)this.host).HandlePointer(this, false);
				}
			}
			this.state = -1;
			this.NotifyStateChanged();
			return;
		}
		else
		{
			if (newState != this.state)
			{
				if (this.scaledTiles[0] != null && this.state >= 0 && this.state <= 17)
				{
					this.DrawState();
				}
				this.state = newState;
				if (this.scaledTiles[0] != null)
				{
					this.DrawState();
					this.isDirty = true;
					if (this.updateDepth == 0 && this.isActive && this.IsDisplayed() && !this.suppressRedraw)
					{
						((IPointerHandler)this.host).HandlePointer(this, false);
					}
				}
				this.NotifyStateChanged();
			}
			return;
		}
	}

	/// <summary>
	/// Passes true to HandlePointer, unlike the other change paths, which pass false.
	/// </summary>
	public void SetLocation(Point point)
	{

		this.location = point;
		this.isDirty = true;
		if (this.updateDepth == 0 && this.isActive && this.IsDisplayed() && !this.suppressRedraw)
		{
			((IPointerHandler)this.host).HandlePointer(this, true);
		}
	}

	/// <summary>
	/// Returns early when width and height already match. The two setters run with updateDepth
	/// raised, so the redraw decision is made once in Deselect, which either notifies the host or
	/// calls RebuildSurface.
	/// </summary>
	public void SetSize(Size newSize)
	{

		if (newSize.Width == this.GetTabIndex() && newSize.Height == this.GetBorderWidth())
		{
			return;
		}
		this.Select();
		this.SetBorderWidth(newSize.Width);
		this.SetTabIndex(newSize.Height);
		this.Deselect();
	}

	public Control GetHost()
	{

		return this.host;
	}

	/// <summary>
	/// Brings the surface to the widget's size. A missing surface is created filled and nothing
	/// else happens, a matching size returns at once, and without tiles the surface is only
	/// resized, refilled and reported.
	/// </summary>
	private void RebuildSurface()
	{

		int tileWidth = 0;
		int tileHeight = 0;
		if (this.surface == null)
		{
			this.surface = PixelSurface.CreateFilled(9u, this.GetTabIndex(), this.GetBorderWidth(), this.fillColor);
			return;
		}
		if (this.surface.acy() == this.GetTabIndex() && this.surface.acz() == this.GetBorderWidth())
		{
			return;
		}
		if (this.tiles[0] == null)
		{
			this.surface.ResizeFilled(9u, this.GetTabIndex(), this.GetBorderWidth(), this.fillColor);
			this.isDirty = true;
			if (this.updateDepth == 0 && this.isActive && this.IsDisplayed() && !this.suppressRedraw)
			{
				((IPointerHandler)this.host).HandlePointer(this, false);
			}
			return;
		}
		this.surface.ResizeFilled(9u, this.GetTabIndex(), this.GetBorderWidth(), this.fillColor);
		// x3 receives the surface size and writes tileWidth, tileHeight and the nine grid offsets
		// through ref; the code after it treats these as the new layout.
		if (!this.tiles[0].x3(this.surface.acy(), this.surface.acz(), ref tileWidth, ref tileHeight, ref this.column0, ref this.column1, ref this.column2, ref this.row0, ref this.row1, ref this.row2, ref this.row3, ref this.row4, ref this.row5, false))
		{
			throw new InvalidStateFault();
		}
		// scaledTiles[0] differing from tiles[0] means scaledTiles hold owned, resized copies.
		if (this.scaledTiles[0] != this.tiles[0])
		{
			if (tileWidth != this.scaledTiles[0].acy() || tileHeight != this.scaledTiles[0].acz())
			{
				// If the originals already have the new size, the copies are parked in spareTiles
				// and scaledTiles point back at the originals; otherwise the copies are refilled
				// in place with CopyToExact.
				if (this.tiles[0].acy() == tileWidth && this.tiles[0].acz() == tileHeight)
				{
					for (int index = 0; index < this.tiles.Length; index++)
					{
						this.spareTiles[index] = this.scaledTiles[index];
						this.scaledTiles[index] = this.tiles[index];
					}
				}
				else
				{
					for (int index = 0; index < this.tiles.Length; index++)
					{
						if (!this.tiles[index].CopyToExact(16u, this.scaledTiles[index] as PixelSurface, tileWidth, tileHeight))
						{
							throw new InvalidStateFault();
						}
					}
				}
			}
			this.surface.adv(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], true, this.fillColor);
			if (this.state >= 0 && this.state <= 17)
			{
				this.DrawState();
			}
			this.isDirty = true;
			if (this.updateDepth == 0 && this.isActive && this.IsDisplayed() && !this.suppressRedraw)
			{
				((IPointerHandler)this.host).HandlePointer(this, false);
			}
			return;
		}
		// Here scaledTiles share the originals, so new surfaces are needed only if the size
		// changed; a parked spare is refilled when present, else DuplicateKeyed makes one.
		if (this.tiles[0].acy() != tileWidth || this.tiles[0].acz() != tileHeight)
		{
			for (int index = 0; index < this.tiles.Length; index++)
			{
				if (this.spareTiles[index] != null)
				{
					this.scaledTiles[index] = this.spareTiles[index];
					this.spareTiles[index] = null;
					if (!this.tiles[index].CopyToExact(16u, this.scaledTiles[index] as PixelSurface, tileWidth, tileHeight))
					{
						throw new InvalidStateFault();
					}
				}
				else
				{
					this.scaledTiles[index] = this.tiles[index].DuplicateKeyed(16u, tileWidth, tileHeight);
					if (this.scaledTiles[index] == null)
					{
						throw new InvalidStateFault();
					}
				}
			}
		}
		this.surface.adv(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], true, this.fillColor);
		if (this.state >= 0 && this.state <= 17)
		{
			this.DrawState();
		}
		this.isDirty = true;
		// The same notification rule as elsewhere, written as an early return.
		if (this.updateDepth != 0 || !this.isActive || !this.IsDisplayed() || this.suppressRedraw)
		{
			return;
		}
		((IPointerHandler)this.host).HandlePointer(this, false);
	}

	/// <summary>
	/// Returns the width; GetBorderWidth below returns the height, and both serve as the surface's
	/// expected dimensions.
	/// </summary>
	public int GetTabIndex()
	{

		return this.size.Width;
	}

	public int GetBorderWidth()
	{

		return this.size.Height;
	}

	/// <summary>
	/// Reports isActive.
	/// </summary>
	public bool IsPressed()
	{

		return this.isActive;
	}

	public void Activate()
	{

		if (this.isActive)
		{
			return;
		}
		this.isActive = true;
		this.isDirty = true;
		if (this.updateDepth == 0 && this.isActive && this.IsDisplayed() && !this.suppressRedraw)
		{
			((IPointerHandler)this.host).HandlePointer(this, false);
		}
	}

	/// <summary>
	/// Clears isActive. The notification test leaves out isActive because the flag was just
	/// cleared, so the host still hears of the change when not batched.
	/// </summary>
	public void UpdateState()
	{

		if (!this.isActive)
		{
			return;
		}
		this.isActive = false;
		this.isDirty = true;
		if (this.updateDepth == 0 && this.IsDisplayed() && !this.suppressRedraw)
		{
			((IPointerHandler)this.host).HandlePointer(this, false);
		}
	}

	/// <summary>
	/// Toggles isActive through UpdateState or Activate.
	/// </summary>
	public void Release()
	{

		if (this.isActive)
		{
			this.UpdateState();
			return;
		}
		this.Activate();
	}

	public void SetSelected(bool selected)
	{

		if (selected)
		{
			this.Activate();
			return;
		}
		this.UpdateState();
	}

	public bool IsFocusable()
	{

		return ((IVisualElement)this.host).IsFocusable();
	}

	public bool IsDisplayed()
	{

		return ((IVisualElement)this.host).IsDisplayed();
	}

	public bool IsVisible()
	{

		return this.isVisible;
	}

	/// <summary>
	/// Visibility changes notify the host only while the widget is active.
	/// </summary>
	public void Show()
	{

		if (this.isVisible)
		{
			return;
		}
		this.isVisible = true;
		this.isDirty = true;
		if (this.updateDepth == 0 && this.isActive && this.IsDisplayed() && !this.suppressRedraw)
		{
			((IPointerHandler)this.host).HandlePointer(this, false);
		}
	}

	public void Hide()
	{

		if (!this.isVisible)
		{
			return;
		}
		this.isVisible = false;
		this.isDirty = true;
		if (this.updateDepth == 0 && this.isActive && this.IsDisplayed() && !this.suppressRedraw)
		{
			((IPointerHandler)this.host).HandlePointer(this, false);
		}
	}

	/// <summary>
	/// Toggles visibility through Hide or Show.
	/// </summary>
	public void Focus()
	{

		if (this.isVisible)
		{
			this.Hide();
			return;
		}
		this.Show();
	}

	/// <summary>
	/// True shows the widget and false hides it.
	/// </summary>
	public void SetEnabled(bool enabled)
	{

		if (enabled)
		{
			this.Show();
			return;
		}
		this.Hide();
	}

	/// <summary>
	/// True only when the point lies in the bounds and the widget is active and displayed; it never
	/// changes state.
	/// </summary>
	internal bool HitTest(Point point)
	{

		if (!new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
		{
			return false;
		}
		if (!this.IsPressed())
		{
			return false;
		}
		if (!this.IsDisplayed())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// x and y are offsets inside the widget; values outside 0 to width-1 or 0 to height-1 throw.
	/// Columns are checked from column2 down and rows from row5 down, so the first start at or
	/// before the point wins, and a cell is chosen only if the point also falls within that start
	/// plus the acy() and acz() of scaledTiles[0]. With column1 = 20, row2 = 40, acy and acz of 16,
	/// and column2 and row3 both above 45, offset (25, 45) gives state 7, while (37, 45) lies past
	/// 20 + 16 and leaves the state unchanged.
	/// </summary>
	private void SelectTileAt(int x, int y)
	{

		if (x < 0 || x >= this.GetTabIndex())
		{
			throw new NullArgumentFault();
		}
		if (y < 0 || y >= this.GetBorderWidth())
		{
			throw new NullArgumentFault();
		}
		// Without installed tiles there is no grid to hit.
		if (this.scaledTiles[0] == null)
		{
			return;
		}
		if (x >= this.column2)
		{
			if (y >= this.row5)
			{
				if (x < this.column2 + this.scaledTiles[0].acy() && y < this.row5 + this.scaledTiles[0].acz())
				{
					this.SetState(17);
				}
				return;
			}
			if (y >= this.row4)
			{
				if (x < this.column2 + this.scaledTiles[0].acy() && y < this.row4 + this.scaledTiles[0].acz())
				{
					this.SetState(14);
				}
				return;
			}
			if (y >= this.row3)
			{
				if (x < this.column2 + this.scaledTiles[0].acy() && y < this.row3 + this.scaledTiles[0].acz())
				{
					this.SetState(11);
				}
				return;
			}
			if (y >= this.row2)
			{
				if (x < this.column2 + this.scaledTiles[0].acy() && y < this.row2 + this.scaledTiles[0].acz())
				{
					this.SetState(8);
				}
				return;
			}
			if (y >= this.row1)
			{
				if (x < this.column2 + this.scaledTiles[0].acy() && y < this.row1 + this.scaledTiles[0].acz())
				{
					this.SetState(5);
				}
				return;
			}
			if (y >= this.row0 && x < this.column2 + this.scaledTiles[0].acy() && y < this.row0 + this.scaledTiles[0].acz())
			{
				this.SetState(2);
			}
			return;
		}
		if (x >= this.column1)
		{
			if (y >= this.row5)
			{
				if (x < this.column1 + this.scaledTiles[0].acy() && y < this.row5 + this.scaledTiles[0].acz())
				{
					this.SetState(16);
				}
				return;
			}
			if (y >= this.row4)
			{
				if (x < this.column1 + this.scaledTiles[0].acy() && y < this.row4 + this.scaledTiles[0].acz())
				{
					this.SetState(13);
				}
				return;
			}
			if (y >= this.row3)
			{
				if (x < this.column1 + this.scaledTiles[0].acy() && y < this.row3 + this.scaledTiles[0].acz())
				{
					this.SetState(10);
				}
				return;
			}
			if (y >= this.row2)
			{
				if (x < this.column1 + this.scaledTiles[0].acy() && y < this.row2 + this.scaledTiles[0].acz())
				{
					this.SetState(7);
				}
				return;
			}
			if (y >= this.row1)
			{
				if (x < this.column1 + this.scaledTiles[0].acy() && y < this.row1 + this.scaledTiles[0].acz())
				{
					this.SetState(4);
				}
				return;
			}
			if (y >= this.row0 && x < this.column1 + this.scaledTiles[0].acy() && y < this.row0 + this.scaledTiles[0].acz())
			{
				this.SetState(1);
			}
			return;
		}
		if (x < this.column0)
		{
			return;
		}
		if (y >= this.row5)
		{
			if (x < this.column0 + this.scaledTiles[0].acy() && y < this.row5 + this.scaledTiles[0].acz())
			{
				this.SetState(15);
			}
			return;
		}
		if (y >= this.row4)
		{
			if (x < this.column0 + this.scaledTiles[0].acy() && y < this.row4 + this.scaledTiles[0].acz())
			{
				this.SetState(12);
			}
			return;
		}
		if (y >= this.row3)
		{
			if (x < this.column0 + this.scaledTiles[0].acy() && y < this.row3 + this.scaledTiles[0].acz())
			{
				this.SetState(9);
			}
			return;
		}
		if (y >= this.row2)
		{
			if (x < this.column0 + this.scaledTiles[0].acy() && y < this.row2 + this.scaledTiles[0].acz())
			{
				this.SetState(6);
			}
			return;
		}
		if (y >= this.row1)
		{
			if (x < this.column0 + this.scaledTiles[0].acy() && y < this.row1 + this.scaledTiles[0].acz())
			{
				this.SetState(3);
			}
			return;
		}
		if (y >= this.row0 && x < this.column0 + this.scaledTiles[0].acy() && y < this.row0 + this.scaledTiles[0].acz())
		{
			this.SetState(0);
		}
	}

	/// <summary>
	/// Once the point is inside and the widget is active and displayed, the point is claimed with
	/// true even when the widget is hidden, not focusable or busy; only otherwise is a cell
	/// selected. With trackHover, the tracker is created if needed and HoverTracker.L is called
	/// before selection. Location (100, 50) and point (125, 95) give offset (25, 45), and the
	/// rectangle test keeps offsets within the bounds SelectTileAt enforces.
	/// </summary>
	public bool ContainsPoint(Point point)
	{

		if (!new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
		{
			return false;
		}
		if (!this.IsPressed())
		{
			return false;
		}
		if (!this.IsDisplayed())
		{
			return false;
		}
		if (!this.IsVisible())
		{
			return true;
		}
		if (!this.IsFocusable())
		{
			return true;
		}
		if (this.busyDepth != 0 && !this.ignoreBusy)
		{
			return true;
		}
		if (this.trackHover && this.GetHost() != null && this.hoverTracker == null)
		{
			this.hoverTracker = HoverTracker.M((IVisualElement)this.host);
		}
		if (this.trackHover)
		{
			bool handled = false;
			HoverTracker.L(this.host, ref handled);
		}
		int offsetX = point.X - this.GetLocation().X;
		this.SelectTileAt(offsetX, point.Y - this.GetLocation().Y);
		return true;
	}

	/// <summary>
	/// Same as ContainsPoint without the hover tracking.
	/// </summary>
	public bool IsPointHit(Point point)
	{

		if (!new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
		{
			return false;
		}
		if (!this.IsPressed())
		{
			return false;
		}
		if (!this.IsDisplayed())
		{
			return false;
		}
		if (!this.IsVisible())
		{
			return true;
		}
		if (!this.IsFocusable())
		{
			return true;
		}
		if (this.busyDepth != 0 && !this.ignoreBusy)
		{
			return true;
		}
		int offsetX = point.X - this.GetLocation().X;
		this.SelectTileAt(offsetX, point.Y - this.GetLocation().Y);
		return true;
	}

	/// <summary>
	/// Skips painting while batched, inactive or not displayed, or when clip misses the widget's
	/// bounds.
	/// </summary>
	public void Paint(Graphics graphics, Rectangle clip)
	{

		if (this.updateDepth != 0 || !this.IsPressed() || !this.IsDisplayed() || !clip.IntersectsWith(new Rectangle(new Point(this.location.X, this.location.Y), this.size)))
		{
			return;
		}
		this.PaintCore(graphics, clip);
	}

	/// <summary>
	/// Clears isDirty even when graphics is null, then draws the surface with x4 at the widget's
	/// location.
	/// </summary>
	private void PaintCore(Graphics graphics, Rectangle clip)
	{

		if (this.updateDepth != 0 || !this.IsPressed() || !this.IsDisplayed())
		{
			return;
		}
		this.isDirty = false;
		if (graphics != null)
		{
			this.surface.x4(graphics, this.GetLocation().X, this.GetLocation().Y);
		}
	}

	/// <summary>
	/// Checks source and installs copies of it. A length different from tiles throws. A null array,
	/// a null entry, or any entry whose acy() or acz() differs from source[0] counts as invalid and
	/// clears installed tiles through UpdateTiles(null). If every installed tile matches its source
	/// by aee, nothing changes. Otherwise each entry is cloned with CloneWithKeyed(16u) and the
	/// clones go to UpdateTiles, which takes ownership; the caller's bitmaps are not stored.
	/// </summary>
	internal void SetTiles(IBitmap[] source)
	{

		IBitmap[] copies = null;
		bool invalid = false;
		bool unchanged = true;
		if (source != null)
		{
			if (source.Length != this.tiles.Length)
			{
				throw new NullArgumentFault();
			}
			invalid = false;
			for (int i = 0; i < this.tiles.Length; i++)
			{
				if (source[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (source[0].acy() != source[i].acy() || source[0].acz() != source[i].acz()))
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
				this.UpdateTiles(null);
			}
			return;
		}
		if (this.tiles[0] != null)
		{
			unchanged = true;
			for (int j = 0; j < this.tiles.Length; j++)
			{
				if (!this.tiles[j].aee(source[j]))
				{
					unchanged = false;
					break;
				}
			}
			if (unchanged)
			{
				return;
			}
			copies = new IBitmap[this.tiles.Length];
			for (int k = 0; k < this.tiles.Length; k++)
			{
				copies[k] = source[k].CloneWithKeyed(16u);
				if (copies[k] != null)
				{
					continue;
				}
				// A failed clone disposes the earlier clones and passes null on, which clears the
				// tiles.
				for (int l = 0; l < k; l++)
				{
					copies[l].Dispose();
					copies[l] = null;
				}
				copies = null;
				break;
			}
			this.UpdateTiles(copies);
			return;
		}
		copies = new IBitmap[this.tiles.Length];
		for (int m = 0; m < this.tiles.Length; m++)
		{
			copies[m] = source[m].CloneWithKeyed(16u);
			if (copies[m] != null)
			{
				continue;
			}
			for (int n = 0; n < m; n++)
			{
				copies[n].Dispose();
				copies[n] = null;
			}
			copies = null;
			break;
		}
		this.UpdateTiles(copies);
	}

	/// <summary>
	/// Installs source and takes ownership of its entries: each one is either moved into tiles or
	/// disposed, and its slot is set to null. Invalid input (a null array, a null entry or
	/// mismatched sizes) disposes whatever was passed and clears the widget.
	/// </summary>
	internal void UpdateTiles(IBitmap[] source)
	{

		int tileWidth = 0;
		int tileHeight = 0;
		bool hadTiles = false;
		bool clearing = false;
		bool unchanged = true;
		bool reused = false;
		if (source != null)
		{
			if (source.Length != this.tiles.Length)
			{
				throw new NullArgumentFault();
			}
			clearing = false;
			for (int i = 0; i < this.tiles.Length; i++)
			{
				if (source[i] == null)
				{
					clearing = true;
					break;
				}
				if (i > 0 && (source[0].acy() != source[i].acy() || source[0].acz() != source[i].acz()))
				{
					clearing = true;
					break;
				}
			}
			if (clearing)
			{
				for (int j = 0; j < this.tiles.Length; j++)
				{
					if (source[j] != null)
					{
						source[j].Dispose();
						source[j] = null;
					}
				}
			}
		}
		else
		{
			clearing = true;
		}
		// A surface must exist before tiles can be laid out.
		if (this.surface == null)
		{
			this.RebuildSurface();
		}
		if (this.tiles[0] != null)
		{
			hadTiles = true;
			if (!clearing)
			{
				unchanged = true;
				// Entries equal by aee to the installed tile are disposed, the old tile is kept,
				// and reused is set; if all match, the method returns with nothing changed.
				for (int k = 0; k < this.tiles.Length; k++)
				{
					if (!this.tiles[k].aee(source[k]))
					{
						unchanged = false;
					}
					else
					{
						source[k].Dispose();
						source[k] = null;
						reused = true;
					}
				}
				if (unchanged)
				{
					return;
				}
			}
			if (!reused)
			{
				// With no match but the same source size as before, the previous scaled size is
				// reused and x3 is skipped; that size is read from scaledTiles[0] before the loop
				// below clears it.
				if (!clearing && this.tiles[0].acy() == source[0].acy() && this.tiles[0].acz() == source[0].acz())
				{
					reused = true;
					tileWidth = this.scaledTiles[0].acy();
					tileHeight = this.scaledTiles[0].acz();
				}
				// Releases every installed tile: scaled entries that are owned copies move to
				// spareTiles for reuse, shared ones are dropped, and the originals are disposed.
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
				// On a partial match, only slots with a new source are released and the matched
				// ones stay.
				tileWidth = this.scaledTiles[0].acy();
				tileHeight = this.scaledTiles[0].acz();
				for (int m = 0; m < this.tiles.Length; m++)
				{
					if (source[m] == null)
					{
						continue;
					}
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
		else if (clearing)
		{
			// No tiles are installed and nothing is being installed, so there is nothing to clear.
			return;
		}
		if (!clearing)
		{
			// x3 recomputes the tile size and grid offsets only when the layout is not being
			// reused.
			if (!reused && !source[0].x3(this.surface.acy(), this.surface.acz(), ref tileWidth, ref tileHeight, ref this.column0, ref this.column1, ref this.column2, ref this.row0, ref this.row1, ref this.row2, ref this.row3, ref this.row4, ref this.row5, false))
			{
				throw new InvalidStateFault();
			}
			for (int n = 0; n < this.tiles.Length; n++)
			{
				if (source[n] == null)
				{
					continue;
				}
				this.tiles[n] = source[n];
				source[n] = null;
				// Same order of preference as RebuildSurface: share the original when it already
				// has the target size, else refill a spare, else allocate with DuplicateKeyed.
				if (this.tiles[n].acy() == tileWidth && this.tiles[n].acz() == tileHeight)
				{
					this.scaledTiles[n] = this.tiles[n];
				}
				else if (this.spareTiles[n] == null)
				{
					this.scaledTiles[n] = this.tiles[n].DuplicateKeyed(16u, tileWidth, tileHeight);
					if (this.scaledTiles[n] == null)
					{
						throw new InvalidStateFault();
					}
				}
				else
				{
					this.scaledTiles[n] = this.spareTiles[n];
					this.spareTiles[n] = null;
					if (!this.tiles[n].CopyToExact(16u, this.scaledTiles[n] as PixelSurface, tileWidth, tileHeight))
					{
						throw new InvalidStateFault();
					}
				}
			}
			// adv gets false on a first install or when the layout was kept, and true when earlier
			// tiles were replaced without reuse.
			if (!hadTiles || reused)
			{
				this.surface.adv(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], false, this.fillColor);
			}
			else
			{
				this.surface.adv(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], this.scaledTiles[15], this.scaledTiles[16], this.scaledTiles[17], true, this.fillColor);
			}
			if (this.state >= 0 && this.state <= 17)
			{
				this.DrawState();
			}
			this.isDirty = true;
			if (this.updateDepth == 0 && this.isActive && this.IsDisplayed() && !this.suppressRedraw)
			{
				((IPointerHandler)this.host).HandlePointer(this, false);
			}
			return;
		}
		// On the clearing path, the surface is reset with aea at the widget's size and fill color.
		this.surface.aea(this.GetTabIndex(), this.GetBorderWidth(), true, this.fillColor);
		this.isDirty = true;
		if (this.updateDepth != 0 || !this.isActive || !this.IsDisplayed() || this.suppressRedraw)
		{
			return;
		}
		((IPointerHandler)this.host).HandlePointer(this, false);
	}

	/// <summary>
	/// Tiles are installed and cleared as a set, so slot 0 stands for all of them.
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
	/// Raises the batch depth; each call must be paired with Deselect.
	/// </summary>
	public void Select()
	{

		this.updateDepth++;
	}

	/// <summary>
	/// Throws if called more often than Select. At depth zero, with changes pending and redraw not
	/// suppressed, a surface already at the widget's size only notifies the host when active and
	/// displayed; a missing or wrongly sized surface goes through RebuildSurface instead. isDirty
	/// is left for PaintCore to clear.
	/// </summary>
	public void Deselect()
	{

		this.updateDepth--;
		if (this.updateDepth < 0)
		{
			throw new InvalidStateFault();
		}
		if (this.updateDepth != 0 || !this.isDirty || this.suppressRedraw)
		{
			return;
		}
		if (this.surface != null && this.surface.acy() == this.GetTabIndex() && this.surface.acz() == this.GetBorderWidth())
		{
			if (!this.isActive || !this.IsDisplayed())
			{
				return;
			}
			((IPointerHandler)this.host).HandlePointer(this, false);
			return;
		}
		this.RebuildSurface();
	}

	/// <summary>
	/// Always throws.
	/// </summary>
	public void SetParent(IVisualElement parent)
	{

		throw new InvalidStateFault();
	}

	public void SetBackColor(Color color)
	{
	}

	public int GetUpdateDepth()
	{

		return this.updateDepth;
	}

	/// <summary>
	/// True only when the location is (0, 0); IsEnabled below applies the same test.
	/// </summary>
	public bool IsDragging()
	{

		if (this.GetLocation().X != 0 || this.GetLocation().Y != 0)
		{
			return false;
		}
		return true;
	}

	public bool IsEnabled()
	{

		if (this.GetLocation().X != 0 || this.GetLocation().Y != 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Increments busyDepth; the first level saves the current cursor and substitutes
	/// CursorCatalog.eaw.
	/// </summary>
	public void BringToFront()
	{

		this.busyDepth++;
		if (this.busyDepth == 1)
		{
			this.savedCursor = this.currentCursor;
			this.currentCursor = CursorCatalog.eaw;
		}
	}

	/// <summary>
	/// Throws below zero; reaching zero restores the saved cursor.
	/// </summary>
	public void SendToBack()
	{

		this.busyDepth--;
		if (this.busyDepth < 0)
		{
			throw new InvalidStateFault();
		}
		if (this.busyDepth == 0)
		{
			this.currentCursor = this.savedCursor;
		}
	}

	/// <summary>
	/// While busy, reports the saved cursor rather than CursorCatalog.eaw.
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
	/// Rejects null and CursorCatalog.eaw. While busy, the new cursor is stored as savedCursor, so
	/// SendToBack applies it at depth zero; otherwise it takes effect at once.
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
		if (this.currentCursor != CursorCatalog.eaw)
		{
			this.currentCursor = cursor;
			return;
		}
		this.savedCursor = cursor;
	}

	/// <summary>
	/// Current busy nesting, the same counter the point methods check.
	/// </summary>
	public int GetDepth()
	{

		return this.busyDepth;
	}
}
