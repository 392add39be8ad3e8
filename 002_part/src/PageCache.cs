/*
 * Keeps a 3x3 grid of nine equally sized pixel buffers drawn onto a Surface inside a host control,
 * tracks one selected cell, and turns mouse presses and moves over the page into cell selection.
 * Every setter marks the page dirty. When no update is suspended, the page is enabled, the host is
 * shown and construction has finished, the setter asks the host to repaint through ControlHost.L1.
 * BeginUpdate and EndUpdate nest through suspendCount, and the outermost EndUpdate rebuilds the
 * surface when its size no longer matches the page. SetPatches copies caller buffers and passes
 * the copies to ReplacePatches, which takes ownership, disposes replaced buffers and recomputes
 * cell positions. Each constructed page is also entered into a static registry guarded by a spin
 * lock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class PageCache : ControlBase, IRenderable, IHostContainer
{
	/// <summary>
	/// Callback that NotifyChanged invokes with this page after the selected cell changes, but only
	/// once a dispatcher exists.
	/// </summary>
	public delegate void NotifyHandler(PageCache page);

	public const uint NoFlags = 0u;

	/// <summary>
	/// When true, a ClickDispatcher is obtained from the host on the first change notification or
	/// mouse press. Only the constructor sets it.
	/// </summary>
	private bool useDispatcher = true;

	/// <summary>
	/// Stays null until it is first needed. While it is null, NotifyChanged calls neither the
	/// handler nor ChangeNotifier.
	/// </summary>
	private ClickDispatcher dispatcher;

	/// <summary>
	/// When true, the mouse handlers act even while PushCursor is in effect.
	/// </summary>
	private bool ignoreCursorDepth;

	/// <summary>
	/// Set by every state change and cleared only in Paint. EndUpdate reads it to decide whether to
	/// rebuild or to request a repaint.
	/// </summary>
	private bool isDirty;

	/// <summary>
	/// Nesting count of PushCursor calls. Mouse selection is skipped while it is above zero, unless
	/// ignoreCursorDepth is set.
	/// </summary>
	private int cursorDepth;

	/// <summary>
	/// Cursor restored when the push depth returns to zero. GetCursor also reports it while the
	/// blank cursor is current.
	/// </summary>
	private Cursor savedCursor = Cursors.Default;

	private Cursor currentCursor = Cursors.Default;

	private PageCache.NotifyHandler notifyHandler;

	/// <summary>
	/// True while the constructor runs, so that setters neither request repaints nor rebuild the
	/// surface before the page is registered.
	/// </summary>
	private bool isConstructing = true;

	private bool enabled = true;

	private Size size = default(Size);

	private bool visible = true;

	/// <summary>
	/// Nine source buffers owned by this page. Entry 0 being null is the test for "no patches
	/// loaded" throughout. When loaded, all nine are non-null and share one width and height.
	/// </summary>
	private PixelBuffer[] patches = new PixelBuffer[9];

	/// <summary>
	/// Buffers handed to surface.T2. A slot either aliases the matching patches entry, when that
	/// entry already has the computed scaled size, or holds a separate buffer owned here.
	/// </summary>
	private PixelBuffer[] scaledPatches = new PixelBuffer[9];

	/// <summary>
	/// Separate scaled buffers set aside when their slot is replaced or re-aliased. They are
	/// refilled through E1 instead of being allocated again through r1.
	/// </summary>
	private PixelBuffer[] spareScaled = new PixelBuffer[9];

	/// <summary>
	/// Created by RebuildSurface through Surface.agx the first time it is needed. Paint draws it.
	/// </summary>
	private Surface surface;

	private uint flags;

	private Control host;

	private Point location = default(Point);

	private int suspendCount;

	/// <summary>
	/// Pixel origins, relative to the page, of the three columns and (below) the three rows,
	/// written by q3. Each cell extends from its origin by the width and height of
	/// scaledPatches[0].
	/// </summary>
	private int column0X;

	private int column1X;

	private int column2X;

	private int row0Y;

	private int row1Y;

	private int row2Y;

	/// <summary>
	/// Selected cell as row * 3 + column. For example, 5 is column2X and row1Y. The value is -1 for
	/// no selection, and it starts at 0.
	/// </summary>
	private int activeCell;

	/// <summary>
	/// When true, an out-of-range value passed to SetActiveCell clears the selection to -1 instead
	/// of throwing.
	/// </summary>
	private bool allowNoCell;

	private static SpinLock registryLock;

	/// <summary>
	/// Every constructed page, with null in the free slots. The array starts at 1024 slots, grows
	/// by 1024 when full, and is accessed only while registryLock is held.
	/// </summary>
	private static PageCache[] registry;

	static PageCache()
	{
		PageCache.registryLock = new SpinLock();
		PageCache.registry = new PageCache[1024];
		for (int i = 0; i < PageCache.registry.Length; i++)
		{
			PageCache.registry[i] = null;
		}
	}

	private PageCache(IHostContainer container, uint flags, Point location, Size size, PageCache.NotifyHandler handler, bool visible, bool enabled, bool useDispatcher)
	{
		// The setters below only record state while suspended. Because isConstructing is still
		// true, the EndUpdate call at the end neither rebuilds nor repaints, so the surface stays
		// null for now.
		this.BeginUpdate();
		this.notifyHandler = handler;
		this.host = (Control)(object)container;
		this.flags = flags;
		this.useDispatcher = useDispatcher;
		// Starting from 1x1 means SetSize sees a difference for any other requested size, and
		// SetWidth and SetHeight reject values below 1. A request for 1x1 changes nothing and
		// leaves this size.
		this.size = new Size(1, 1);
		this.SetLocation(location);
		this.SetSize(size);
		this.SetVisible(visible);
		this.SetEnabled(enabled);
		this.EndUpdate();
		// Registration happens after all the setters, and construction is marked finished only
		// afterwards.
		PageCache.Register(this);
		this.isConstructing = false;
	}

	/// <summary>
	/// Rejects a null page, then refuses a page that is already present. Otherwise it fills the
	/// first null slot. When every slot is taken, the array grows: with 1024 full slots the new
	/// array has 2048, the old entries are copied to 0 to 1023, the page goes to 1024, and 1025 to
	/// 2047 stay null.
	/// </summary>
	private static void Register(PageCache page)
	{
		int lockToken = 0;
		PageCache[] oldRegistry = null;
		if (page == null)
		{
			throw new IndexFault();
		}
		try
		{
			do
			{
				// Calls due repeatedly until it sets lockToken to a nonzero value. Each exit path,
				// including the catch below, releases the lock through duf with that token.
				PageCache.registryLock.due(ref lockToken);
			}
			while (lockToken == 0);
			// A duplicate throws LimitFault inside the try. The handler below catches it and
			// releases the lock, so Register then returns without adding the page.
			for (int i = 0; i < PageCache.registry.Length; i++)
			{
				if ((object)PageCache.registry[i] == (object)page)
				{
					throw new LimitFault();
				}
			}
			for (int i = 0; i < PageCache.registry.Length; i++)
			{
				if (PageCache.registry[i] == null)
				{
					PageCache.registry[i] = page;
					PageCache.registryLock.duf(lockToken);
					return;
				}
			}
			oldRegistry = PageCache.registry;
			PageCache.registry = new PageCache[oldRegistry.Length + 1024];
			for (int i = 0; i < oldRegistry.Length; i++)
			{
				PageCache.registry[i] = oldRegistry[i];
				oldRegistry[i] = null;
			}
			PageCache.registry[oldRegistry.Length] = page;
			for (int i = oldRegistry.Length + 1; i < PageCache.registry.Length; i++)
			{
				PageCache.registry[i] = null;
			}
			oldRegistry = null;
			PageCache.registryLock.duf(lockToken);
		}
		catch (Exception)
		{
			if (lockToken != 0)
			{
				PageCache.registryLock.duf(lockToken);
			}
		}
	}

	public Point GetLocation()
	{
		return this.location;
	}

	/// <summary>
	/// Accepts indices 0 to 8 and throws IndexFault for anything else. It returns null when no
	/// patches are loaded; otherwise it returns the result of o1(6u) on the stored buffer, the same
	/// call SetPatches uses to take copies.
	/// </summary>
	internal PixelBuffer GetPatch(uint index)
	{
		if ((ulong)index >= (ulong)((long)this.patches.Length))
		{
			throw new IndexFault();
		}
		if (this.patches[(int)index] == null)
		{
			return null;
		}
		return this.patches[(int)index].o1(6u);
	}

	public Size GetSize()
	{
		return this.size;
	}

	internal int GetActiveCell()
	{
		return this.activeCell;
	}

	/// <summary>
	/// Creates the dispatcher on first use when useDispatcher is set and a host exists, then runs
	/// J3, the handler and ChangeNotifier.C. When useDispatcher is false, nothing is notified.
	/// </summary>
	private void NotifyChanged()
	{
		if (this.useDispatcher && this.GetHostControl() != null && this.dispatcher == null)
		{
			this.dispatcher = ClickDispatcher.M((IHostContainer)(object)this.host);
		}
		if (this.dispatcher != null)
		{
			this.dispatcher.J3();
			if (this.notifyHandler != null)
			{
				this.notifyHandler(this);
			}
			ChangeNotifier.C((IHostContainer)(object)this.host);
		}
	}

	/// <summary>
	/// Picks the column origin from activeCell % 3 and the row origin from activeCell / 3, then
	/// calls c3 on a rectangle the size of scaledPatches[0]. Callers invoke it once for the old
	/// cell before changing activeCell and once for the new cell. A value of -1, or a false result
	/// from c3, throws LimitFault, so callers check the range and that scaledPatches[0] exists
	/// first.
	/// </summary>
	private void ToggleCellHighlight()
	{
		bool highlighted = false;
		switch (this.activeCell)
		{
		case 0:
			if (!this.surface.c3(this.column0X, this.row0Y, this.scaledPatches[0].acl(), this.scaledPatches[0].acm(), 2, ref highlighted))
			{
				throw new LimitFault();
			}
			break;
		case 1:
			if (!this.surface.c3(this.column1X, this.row0Y, this.scaledPatches[0].acl(), this.scaledPatches[0].acm(), 2, ref highlighted))
			{
				throw new LimitFault();
			}
			break;
		case 2:
			if (!this.surface.c3(this.column2X, this.row0Y, this.scaledPatches[0].acl(), this.scaledPatches[0].acm(), 2, ref highlighted))
			{
				throw new LimitFault();
			}
			break;
		case 3:
			if (!this.surface.c3(this.column0X, this.row1Y, this.scaledPatches[0].acl(), this.scaledPatches[0].acm(), 2, ref highlighted))
			{
				throw new LimitFault();
			}
			break;
		case 4:
			if (!this.surface.c3(this.column1X, this.row1Y, this.scaledPatches[0].acl(), this.scaledPatches[0].acm(), 2, ref highlighted))
			{
				throw new LimitFault();
			}
			break;
		case 5:
			if (!this.surface.c3(this.column2X, this.row1Y, this.scaledPatches[0].acl(), this.scaledPatches[0].acm(), 2, ref highlighted))
			{
				throw new LimitFault();
			}
			break;
		case 6:
			if (!this.surface.c3(this.column0X, this.row2Y, this.scaledPatches[0].acl(), this.scaledPatches[0].acm(), 2, ref highlighted))
			{
				throw new LimitFault();
			}
			break;
		case 7:
			if (!this.surface.c3(this.column1X, this.row2Y, this.scaledPatches[0].acl(), this.scaledPatches[0].acm(), 2, ref highlighted))
			{
				throw new LimitFault();
			}
			break;
		case 8:
			if (!this.surface.c3(this.column2X, this.row2Y, this.scaledPatches[0].acl(), this.scaledPatches[0].acm(), 2, ref highlighted))
			{
				throw new LimitFault();
			}
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// For 0 to 8, a changed cell unmarks the old cell, marks the new one, requests a repaint and
	/// notifies listeners. The notification happens even when no patches are loaded. Any other
	/// value clears the selection to -1 when allowNoCell is set, and notifies even if it was
	/// already -1; otherwise it throws IndexFault.
	/// </summary>
	internal void SetActiveCell(int cell)
	{
		if (cell >= 0 && cell <= 8)
		{
			if (cell != this.activeCell)
			{
				// The range test is needed because activeCell can be -1, for which
				// ToggleCellHighlight throws.
				if (this.scaledPatches[0] != null && this.activeCell >= 0 && this.activeCell <= 8)
				{
					this.ToggleCellHighlight();
				}
				this.activeCell = cell;
				if (this.scaledPatches[0] != null)
				{
					this.ToggleCellHighlight();
					this.isDirty = true;
					if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
					{
						(this.host as ControlHost).L1(this, false);
					}
				}
				this.NotifyChanged();
			}
			return;
		}
		if (this.allowNoCell)
		{
			if (this.scaledPatches[0] != null && this.activeCell >= 0 && this.activeCell <= 8)
			{
				this.ToggleCellHighlight();
				this.isDirty = true;
				if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
				{
					(this.host as ControlHost).L1(this, false);
				}
			}
			this.activeCell = -1;
			this.NotifyChanged();
			return;
		}
		throw new IndexFault();
	}

	/// <summary>
	/// There is no equality check, so every call dirties the page. Location and size changes pass
	/// true to L1, while content changes pass false.
	/// </summary>
	public void SetLocation(Point value)
	{
		this.location = value;
		this.isDirty = true;
		if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
		{
			(this.host as ControlHost).L1(this, true);
		}
	}

	/// <summary>
	/// Brackets both setters in one update. Their own repaint requests are then skipped, and the
	/// single outer EndUpdate rebuilds the surface once for the combined change.
	/// </summary>
	public void SetSize(Size value)
	{
		if (value.Width != this.GetWidth() || value.Height != this.GetHeight())
		{
			this.BeginUpdate();
			this.SetWidth(value.Width);
			this.SetHeight(value.Height);
			this.EndUpdate();
		}
	}

	/// <summary>
	/// Called on its own, the inner EndUpdate brings the count to zero and rebuilds the surface
	/// when the size now differs from it. Called inside SetSize, it only records the new width.
	/// </summary>
	public void SetWidth(int width)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (width != this.size.Width)
		{
			this.BeginUpdate();
			this.size = new Size(width, this.size.Height);
			this.isDirty = true;
			this.EndUpdate();
			this.isDirty = true;
			if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
			{
				(this.host as ControlHost).L1(this, true);
			}
		}
	}

	public void SetHeight(int height)
	{
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (height != this.size.Height)
		{
			this.BeginUpdate();
			this.size = new Size(this.size.Width, height);
			this.isDirty = true;
			this.EndUpdate();
			this.isDirty = true;
			if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
			{
				(this.host as ControlHost).L1(this, true);
			}
		}
	}

	public Control GetHostControl()
	{
		return this.host;
	}

	/// <summary>
	/// Creates a missing surface and returns without a repaint request. It does nothing when the
	/// surface already matches the page size. Otherwise it resizes the surface through N1. When
	/// patches are loaded, it then runs q3 for the new scaled size and cell origins, updates the
	/// scaled buffers, redraws through T2, marks the selected cell again and requests a repaint.
	/// </summary>
	private void RebuildSurface()
	{
		int scaledWidth = 0;
		int scaledHeight = 0;
		if (this.surface == null)
		{
			this.surface = Surface.agx(9u, this.GetWidth(), this.GetHeight(), this.flags);
			return;
		}
		if (this.surface.acl() != this.GetWidth() || this.surface.acm() != this.GetHeight())
		{
			if (this.patches[0] != null)
			{
				this.surface.N1(9u, this.GetWidth(), this.GetHeight(), this.flags);
				if (!this.patches[0].q3(this.surface.acl(), this.surface.acm(), ref scaledWidth, ref scaledHeight, ref this.column0X, ref this.column1X, ref this.column2X, ref this.row0Y, ref this.row1Y, ref this.row2Y, false))
				{
					throw new LimitFault();
				}
				// Slots alias their sources. If the new scaled size differs from the source size,
				// each slot gets a separate buffer, taken from a spare through E1 or created
				// through r1. If the size is unchanged, the aliases stay.
				if ((object)this.scaledPatches[0] == (object)this.patches[0])
				{
					if (this.patches[0].acl() != scaledWidth || this.patches[0].acm() != scaledHeight)
					{
						for (int i = 0; i < this.patches.Length; i++)
						{
							if (this.spareScaled[i] != null)
							{
								this.scaledPatches[i] = this.spareScaled[i];
								this.spareScaled[i] = null;
								if (!this.patches[i].E1(6u, this.scaledPatches[i] as Surface, scaledWidth, scaledHeight))
								{
									throw new LimitFault();
								}
							}
							else
							{
								this.scaledPatches[i] = this.patches[i].r1(6u, scaledWidth, scaledHeight);
								if (this.scaledPatches[i] == null)
								{
									throw new LimitFault();
								}
							}
						}
					}
					this.surface.T2(this.scaledPatches[0], this.scaledPatches[1], this.scaledPatches[2], this.scaledPatches[3], this.scaledPatches[4], this.scaledPatches[5], this.scaledPatches[6], this.scaledPatches[7], this.scaledPatches[8], true, this.flags);
					if (this.activeCell >= 0 && this.activeCell <= 8)
					{
						this.ToggleCellHighlight();
					}
					this.isDirty = true;
					if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
					{
						(this.host as ControlHost).L1(this, false);
					}
					return;
				}
				// Slots hold separate buffers. For example, with 10x10 sources and 20x20 scaled
				// buffers, a new scaled size of 10x10 moves the 20x20 buffers into spareScaled and
				// aliases the sources. Any other new size refills the existing buffers in place
				// through E1.
				if (scaledWidth != this.scaledPatches[0].acl() || scaledHeight != this.scaledPatches[0].acm())
				{
					if (this.patches[0].acl() == scaledWidth && this.patches[0].acm() == scaledHeight)
					{
						for (int i = 0; i < this.patches.Length; i++)
						{
							this.spareScaled[i] = this.scaledPatches[i];
							this.scaledPatches[i] = this.patches[i];
						}
					}
					else
					{
						for (int i = 0; i < this.patches.Length; i++)
						{
							if (!this.patches[i].E1(6u, this.scaledPatches[i] as Surface, scaledWidth, scaledHeight))
							{
								throw new LimitFault();
							}
						}
					}
				}
				this.surface.T2(this.scaledPatches[0], this.scaledPatches[1], this.scaledPatches[2], this.scaledPatches[3], this.scaledPatches[4], this.scaledPatches[5], this.scaledPatches[6], this.scaledPatches[7], this.scaledPatches[8], true, this.flags);
				if (this.activeCell >= 0 && this.activeCell <= 8)
				{
					this.ToggleCellHighlight();
				}
				this.isDirty = true;
				if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
				{
					(this.host as ControlHost).L1(this, false);
				}
				return;
			}
			// With no patches loaded, only the surface size changes.
			this.surface.N1(9u, this.GetWidth(), this.GetHeight(), this.flags);
			this.isDirty = true;
			if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
			{
				(this.host as ControlHost).L1(this, false);
			}
		}
	}

	public int GetWidth()
	{
		return this.size.Width;
	}

	public int GetHeight()
	{
		return this.size.Height;
	}

	public bool IsEnabled()
	{
		return this.enabled;
	}

	public void Enable()
	{
		if (!this.enabled)
		{
			this.enabled = true;
			this.isDirty = true;
			if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
			{
				(this.host as ControlHost).L1(this, false);
			}
		}
	}

	/// <summary>
	/// The enabled test used elsewhere is left out here, because it would always fail after the
	/// line above.
	/// </summary>
	public void Disable()
	{
		if (this.enabled)
		{
			this.enabled = false;
			this.isDirty = true;
			if (this.suspendCount == 0 && this.IsHostShown() && !this.isConstructing)
			{
				(this.host as ControlHost).L1(this, false);
			}
		}
	}

	public void ToggleEnabled()
	{
		if (!this.enabled)
		{
			this.Enable();
			return;
		}
		this.Disable();
	}

	public void SetEnabled(bool value)
	{
		if (value)
		{
			this.Enable();
			return;
		}
		this.Disable();
	}

	/// <summary>
	/// Both host queries rely on the host passed to the constructor also being an IHostContainer.
	/// </summary>
	public bool IsHostActive()
	{
		return (this.host as IHostContainer).IsHostActive();
	}

	public bool IsHostShown()
	{
		return (this.host as IHostContainer).IsHostShown();
	}

	public bool IsVisible()
	{
		return this.visible;
	}

	public void Show()
	{
		if (!this.visible)
		{
			this.visible = true;
			this.isDirty = true;
			if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
			{
				(this.host as ControlHost).L1(this, false);
			}
		}
	}

	public void Hide()
	{
		if (this.visible)
		{
			this.visible = false;
			this.isDirty = true;
			if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
			{
				(this.host as ControlHost).L1(this, false);
			}
		}
	}

	public void ToggleVisible()
	{
		if (!this.visible)
		{
			this.Show();
			return;
		}
		this.Hide();
	}

	public void SetVisible(bool value)
	{
		if (value)
		{
			this.Show();
			return;
		}
		this.Hide();
	}

	/// <summary>
	/// True only inside the page bounds while the page is enabled and the host is shown. Visibility
	/// and cursor depth are not considered.
	/// </summary>
	internal bool ContainsPoint(Point point)
	{
		return new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point) && this.IsEnabled() && this.IsHostShown();
	}

	/// <summary>
	/// Takes coordinates relative to the page and throws IndexFault outside it. Columns are tested
	/// from the rightmost origin down, then rows the same way, so the code relies on the origins
	/// ascending. The point must also fall within the cell's extent, so gaps between cells select
	/// nothing. For example, with column origins 0, 40 and 80 and a cell width of 30, x = 35 fails
	/// 35 &lt; 30 and leaves the selection unchanged.
	/// </summary>
	private void SelectCellAt(int x, int y)
	{
		if (x < 0 || x >= this.GetWidth())
		{
			throw new IndexFault();
		}
		if (y < 0 || y >= this.GetHeight())
		{
			throw new IndexFault();
		}
		if (this.scaledPatches[0] != null)
		{
			if (x >= this.column2X)
			{
				if (y >= this.row2Y)
				{
					if (x < this.column2X + this.scaledPatches[0].acl() && y < this.row2Y + this.scaledPatches[0].acm())
					{
						this.SetActiveCell(8);
					}
					return;
				}
				if (y >= this.row1Y)
				{
					if (x < this.column2X + this.scaledPatches[0].acl() && y < this.row1Y + this.scaledPatches[0].acm())
					{
						this.SetActiveCell(5);
					}
					return;
				}
				if (y >= this.row0Y && x < this.column2X + this.scaledPatches[0].acl() && y < this.row0Y + this.scaledPatches[0].acm())
				{
					this.SetActiveCell(2);
				}
				return;
			}
			if (x >= this.column1X)
			{
				if (y >= this.row2Y)
				{
					if (x < this.column1X + this.scaledPatches[0].acl() && y < this.row2Y + this.scaledPatches[0].acm())
					{
						this.SetActiveCell(7);
					}
					return;
				}
				if (y >= this.row1Y)
				{
					if (x < this.column1X + this.scaledPatches[0].acl() && y < this.row1Y + this.scaledPatches[0].acm())
					{
						this.SetActiveCell(4);
					}
					return;
				}
				if (y >= this.row0Y && x < this.column1X + this.scaledPatches[0].acl() && y < this.row0Y + this.scaledPatches[0].acm())
				{
					this.SetActiveCell(1);
				}
				return;
			}
			if (x >= this.column0X)
			{
				if (y >= this.row2Y)
				{
					if (x < this.column0X + this.scaledPatches[0].acl() && y < this.row2Y + this.scaledPatches[0].acm())
					{
						this.SetActiveCell(6);
					}
					return;
				}
				if (y >= this.row1Y)
				{
					if (x < this.column0X + this.scaledPatches[0].acl() && y < this.row1Y + this.scaledPatches[0].acm())
					{
						this.SetActiveCell(3);
					}
					return;
				}
				if (y >= this.row0Y && x < this.column0X + this.scaledPatches[0].acl() && y < this.row0Y + this.scaledPatches[0].acm())
				{
					this.SetActiveCell(0);
				}
			}
		}
	}

	/// <summary>
	/// Returns true for any point inside an enabled page on a shown host, even when selection is
	/// skipped because the page is hidden, the host is inactive or a cursor push is in effect.
	/// Rectangle.Contains excludes the right and bottom edges, so the local coordinates always
	/// satisfy SelectCellAt's range checks.
	/// </summary>
	public bool HandleMouseDown(Point point)
	{
		if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
		{
			if (this.IsEnabled() && this.IsHostShown())
			{
				if (this.IsVisible() && this.IsHostActive() && (this.cursorDepth == 0 || this.ignoreCursorDepth))
				{
					if (this.useDispatcher && this.GetHostControl() != null && this.dispatcher == null)
					{
						this.dispatcher = ClickDispatcher.M((IHostContainer)(object)this.host);
					}
					bool handled = false;
					if (this.useDispatcher)
					{
						ClickDispatcher.L(this.host, ref handled);
					}
					int x = point.X - this.GetLocation().X;
					int y = point.Y - this.GetLocation().Y;
					this.SelectCellAt(x, y);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Applies the same checks as a press but does not involve the dispatcher, so moving over a
	/// cell changes the selection.
	/// </summary>
	public bool HandleMouseMove(Point point)
	{
		if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
		{
			if (this.IsEnabled() && this.IsHostShown())
			{
				if (this.IsVisible() && this.IsHostActive() && (this.cursorDepth == 0 || this.ignoreCursorDepth))
				{
					int x = point.X - this.GetLocation().X;
					int y = point.Y - this.GetLocation().Y;
					this.SelectCellAt(x, y);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Paints only when no update is suspended, the page is enabled, the host is shown and the clip
	/// rectangle overlaps the page bounds.
	/// </summary>
	public void PaintIfVisible(Graphics graphics, Rectangle clip)
	{
		if (this.suspendCount == 0 && this.IsEnabled() && this.IsHostShown() && clip.IntersectsWith(new Rectangle(new Point(this.location.X, this.location.Y), this.size)))
		{
			this.Paint(graphics, clip);
		}
	}

	/// <summary>
	/// Clears isDirty before drawing. With null graphics, the dirty flag is still cleared but
	/// nothing is drawn.
	/// </summary>
	private void Paint(Graphics graphics, Rectangle clip)
	{
		if (this.suspendCount == 0 && this.IsEnabled() && this.IsHostShown())
		{
			this.isDirty = false;
			if (graphics != null)
			{
				this.surface.x4(graphics, this.GetLocation().X, this.GetLocation().Y);
			}
		}
	}

	/// <summary>
	/// The caller keeps ownership of its buffers. A null array, a null entry, or entries whose
	/// dimensions differ from entry 0 clear any loaded patches instead. When adr matches every
	/// current buffer, nothing changes. Otherwise each entry is copied through o1(6u). If a copy
	/// returns null, the earlier copies are disposed and null is passed on, which clears the
	/// patches.
	/// </summary>
	internal void SetPatches(PixelBuffer[] newPatches)
	{
		PixelBuffer[] copies = null;
		bool invalid = false;
		bool unchanged = true;
		if (newPatches != null)
		{
			// A wrong length throws IndexFault rather than being treated as invalid input.
			if (newPatches.Length != this.patches.Length)
			{
				throw new IndexFault();
			}
			invalid = false;
			for (int i = 0; i < this.patches.Length; i++)
			{
				if (newPatches[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (newPatches[0].acl() != newPatches[i].acl() || newPatches[0].acm() != newPatches[i].acm()))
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
			if (this.patches[0] != null)
			{
				this.ReplacePatches(null);
			}
			return;
		}
		if (this.patches[0] != null)
		{
			unchanged = true;
			for (int i = 0; i < this.patches.Length; i++)
			{
				if (!this.patches[i].adr(newPatches[i]))
				{
					unchanged = false;
					break;
				}
			}
			if (unchanged)
			{
				return;
			}
			copies = new PixelBuffer[this.patches.Length];
			for (int i = 0; i < this.patches.Length; i++)
			{
				copies[i] = newPatches[i].o1(6u);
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
			this.ReplacePatches(copies);
			return;
		}
		copies = new PixelBuffer[this.patches.Length];
		for (int i = 0; i < this.patches.Length; i++)
		{
			copies[i] = newPatches[i].o1(6u);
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
		this.ReplacePatches(copies);
	}

	/// <summary>
	/// Takes ownership of the array's buffers and nulls the caller's slots as it consumes them.
	/// Invalid input is disposed. It clears loaded patches, but does nothing when none are loaded
	/// apart from creating a missing surface. Entries that adr finds equal to the current buffers
	/// are disposed and the current buffers are kept. If every entry matches, the method returns
	/// early.
	/// </summary>
	internal void ReplacePatches(PixelBuffer[] newPatches)
	{
		int scaledWidth = 0;
		int scaledHeight = 0;
		bool hadPatches = false;
		bool invalid = false;
		bool unchanged = true;
		bool keepScale = false;
		if (newPatches != null)
		{
			if (newPatches.Length != this.patches.Length)
			{
				throw new IndexFault();
			}
			invalid = false;
			for (int i = 0; i < this.patches.Length; i++)
			{
				if (newPatches[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (newPatches[0].acl() != newPatches[i].acl() || newPatches[0].acm() != newPatches[i].acm()))
				{
					invalid = true;
					break;
				}
			}
			if (invalid)
			{
				for (int i = 0; i < this.patches.Length; i++)
				{
					if (newPatches[i] != null)
					{
						newPatches[i].Dispose();
						newPatches[i] = null;
					}
				}
			}
		}
		else
		{
			invalid = true;
		}
		// Makes sure a surface exists, because q3, T2 and adn below all use it.
		if (this.surface == null)
		{
			this.RebuildSurface();
		}
		if (this.patches[0] != null)
		{
			hadPatches = true;
			if (!invalid)
			{
				unchanged = true;
				for (int i = 0; i < this.patches.Length; i++)
				{
					if (!this.patches[i].adr(newPatches[i]))
					{
						unchanged = false;
					}
					else
					{
						newPatches[i].Dispose();
						newPatches[i] = null;
						keepScale = true;
					}
				}
				if (unchanged)
				{
					return;
				}
			}
			// No slot was kept, so every old buffer is disposed, and separate scaled buffers move
			// into spareScaled.
			if (!keepScale)
			{
				// Equal source dimensions keep the previous scaled size and cell origins, so q3 is
				// skipped. For example, replacing 16x16 patches with different 16x16 patches
				// reuses the old layout.
				if (!invalid && this.patches[0].acl() == newPatches[0].acl() && this.patches[0].acm() == newPatches[0].acm())
				{
					keepScale = true;
					scaledWidth = this.scaledPatches[0].acl();
					scaledHeight = this.scaledPatches[0].acm();
				}
				for (int i = 0; i < this.patches.Length; i++)
				{
					if ((object)this.scaledPatches[i] == (object)this.patches[i])
					{
						this.scaledPatches[i] = null;
					}
					else
					{
						this.spareScaled[i] = this.scaledPatches[i];
						this.scaledPatches[i] = null;
					}
					this.patches[i].Dispose();
					this.patches[i] = null;
				}
			}
			else
			{
				// Some slots matched. Only the slots with a differing new entry are disposed, and
				// the current scaled size is reused.
				scaledWidth = this.scaledPatches[0].acl();
				scaledHeight = this.scaledPatches[0].acm();
				for (int i = 0; i < this.patches.Length; i++)
				{
					if (newPatches[i] != null)
					{
						if ((object)this.scaledPatches[i] == (object)this.patches[i])
						{
							this.scaledPatches[i] = null;
						}
						else
						{
							this.spareScaled[i] = this.scaledPatches[i];
							this.scaledPatches[i] = null;
						}
						this.patches[i].Dispose();
						this.patches[i] = null;
					}
				}
			}
		}
		else
		{
			if (invalid)
			{
				return;
			}
			hadPatches = false;
		}
		if (!invalid)
		{
			// Computes the scaled size and all six cell origins from the surface dimensions, but
			// only when the layout is not being kept.
			if (!keepScale && !newPatches[0].q3(this.surface.acl(), this.surface.acm(), ref scaledWidth, ref scaledHeight, ref this.column0X, ref this.column1X, ref this.column2X, ref this.row0Y, ref this.row1Y, ref this.row2Y, false))
			{
				throw new LimitFault();
			}
			for (int i = 0; i < this.patches.Length; i++)
			{
				if (newPatches[i] != null)
				{
					this.patches[i] = newPatches[i];
					newPatches[i] = null;
					// A new buffer that already has the scaled size is aliased, so no separate
					// scaled buffer is needed.
					if (this.patches[i].acl() == scaledWidth && this.patches[i].acm() == scaledHeight)
					{
						this.scaledPatches[i] = this.patches[i];
					}
					else if (this.spareScaled[i] != null)
					{
						this.scaledPatches[i] = this.spareScaled[i];
						this.spareScaled[i] = null;
						if (!this.patches[i].E1(6u, this.scaledPatches[i] as Surface, scaledWidth, scaledHeight))
						{
							throw new LimitFault();
						}
					}
					else
					{
						this.scaledPatches[i] = this.patches[i].r1(6u, scaledWidth, scaledHeight);
						if (this.scaledPatches[i] == null)
						{
							throw new LimitFault();
						}
					}
				}
			}
			// True is passed only when a previous set was fully replaced with a recomputed layout.
			// First loads and layout-keeping replacements pass false.
			if (hadPatches && !keepScale)
			{
				this.surface.T2(this.scaledPatches[0], this.scaledPatches[1], this.scaledPatches[2], this.scaledPatches[3], this.scaledPatches[4], this.scaledPatches[5], this.scaledPatches[6], this.scaledPatches[7], this.scaledPatches[8], true, this.flags);
			}
			else
			{
				this.surface.T2(this.scaledPatches[0], this.scaledPatches[1], this.scaledPatches[2], this.scaledPatches[3], this.scaledPatches[4], this.scaledPatches[5], this.scaledPatches[6], this.scaledPatches[7], this.scaledPatches[8], false, this.flags);
			}
			if (this.activeCell >= 0 && this.activeCell <= 8)
			{
				this.ToggleCellHighlight();
			}
			this.isDirty = true;
			if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
			{
				(this.host as ControlHost).L1(this, false);
			}
			return;
		}
		// Reached only when invalid input cleared previously loaded patches.
		this.surface.adn(this.GetWidth(), this.GetHeight(), true, this.flags);
		this.isDirty = true;
		if (this.suspendCount == 0 && this.enabled && this.IsHostShown() && !this.isConstructing)
		{
			(this.host as ControlHost).L1(this, false);
		}
	}

	internal bool HasPatches()
	{
		return this.patches[0] != null;
	}

	/// <summary>
	/// Nestable. Each call must be paired with an EndUpdate.
	/// </summary>
	public void BeginUpdate()
	{
		this.suspendCount++;
	}

	/// <summary>
	/// A call without a matching BeginUpdate throws LimitFault after the decrement, leaving the
	/// count at -1. At the outermost level, a dirty, constructed page rebuilds when the surface is
	/// missing or has the wrong size; otherwise it requests a repaint when enabled and the host is
	/// shown.
	/// </summary>
	public void EndUpdate()
	{
		this.suspendCount--;
		if (this.suspendCount < 0)
		{
			throw new LimitFault();
		}
		if (this.suspendCount == 0 && this.isDirty && !this.isConstructing)
		{
			if (this.surface == null || this.surface.acl() != this.GetWidth() || this.surface.acm() != this.GetHeight())
			{
				this.RebuildSurface();
				return;
			}
			if (this.enabled && this.IsHostShown())
			{
				(this.host as ControlHost).L1(this, false);
			}
		}
	}

	/// <summary>
	/// The page cannot contain children, so this always throws.
	/// </summary>
	public void AddChild(IHostContainer child)
	{
		throw new LimitFault();
	}

	/// <summary>
	/// The color is ignored.
	/// </summary>
	public void SetBackColor(Color color)
	{
	}

	public int GetSuspendCount()
	{
		return this.suspendCount;
	}

	public bool IsAtOrigin()
	{
		Point current = this.GetLocation();
		return current.X == 0 && this.GetLocation().Y == 0;
	}

	public bool IsLocationZero()
	{
		Point current = this.GetLocation();
		return current.X == 0 && this.GetLocation().Y == 0;
	}

	/// <summary>
	/// Only the first push saves the current cursor and switches to ProgramHost.BlankCursor. Nested
	/// pushes only raise the count.
	/// </summary>
	public void PushCursor()
	{
		this.cursorDepth++;
		if (this.cursorDepth == 1)
		{
			this.savedCursor = this.currentCursor;
			this.currentCursor = ProgramHost.BlankCursor;
		}
	}

	/// <summary>
	/// Popping below zero throws LimitFault, leaving the depth at -1. Returning to zero restores
	/// the saved cursor.
	/// </summary>
	public void PopCursor()
	{
		this.cursorDepth--;
		if (this.cursorDepth < 0)
		{
			throw new LimitFault();
		}
		if (this.cursorDepth == 0)
		{
			this.currentCursor = this.savedCursor;
		}
	}

	/// <summary>
	/// While the blank cursor is active, this reports the saved cursor instead.
	/// </summary>
	public Cursor GetCursor()
	{
		if (this.currentCursor == ProgramHost.BlankCursor)
		{
			return this.savedCursor;
		}
		return this.currentCursor;
	}

	/// <summary>
	/// Rejects null and the blank cursor. During a push it updates the saved cursor, so the new
	/// choice appears on the final pop.
	/// </summary>
	public void SetCursor(Cursor cursor)
	{
		if (cursor == null)
		{
			throw new IndexFault();
		}
		if (cursor == ProgramHost.BlankCursor)
		{
			throw new IndexFault();
		}
		if (this.currentCursor == ProgramHost.BlankCursor)
		{
			this.savedCursor = cursor;
		}
		else
		{
			this.currentCursor = cursor;
		}
	}

	public int GetCursorDepth()
	{
		return this.cursorDepth;
	}

	/// <summary>
	/// Uses no handler, and visible, enabled and the dispatcher all default to true.
	/// </summary>
	internal static PageCache Create(IHostContainer container, uint flags, Point location, Size size)
	{
		return PageCache.CreateFull(container, flags, location, size, null, true, true, true);
	}

	internal static PageCache CreateWithHandler(IHostContainer container, uint flags, Point location, Size size, PageCache.NotifyHandler handler)
	{
		return PageCache.CreateFull(container, flags, location, size, handler, true, true, true);
	}

	internal static PageCache CreateWithHandlerFlag(IHostContainer container, uint flags, Point location, Size size, PageCache.NotifyHandler handler, bool visible)
	{
		return PageCache.CreateFull(container, flags, location, size, handler, visible, true, true);
	}

	internal static PageCache CreateWithOptions(IHostContainer container, uint flags, Point location, Size size, PageCache.NotifyHandler handler, bool visible, bool enabled)
	{
		return PageCache.CreateFull(container, flags, location, size, handler, visible, enabled, true);
	}

	/// <summary>
	/// A null container throws IndexFault before construction. The constructor registers the page,
	/// and only then is it added to the container through AddChild.
	/// </summary>
	internal static PageCache CreateFull(IHostContainer container, uint flags, Point location, Size size, PageCache.NotifyHandler handler, bool visible, bool enabled, bool useDispatcher)
	{
		PageCache result = null;
		if (container == null)
		{
			throw new IndexFault();
		}
		result = new PageCache(container, flags, location, size, handler, visible, enabled, useDispatcher);
		container.AddChild(result);
		return result;
	}
}
