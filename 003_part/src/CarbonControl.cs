/// <summary>
/// Shows twelve equally sized image tiles as a grid of four columns by three rows, or three by
/// four, on one pooled bitmap, and lets the pointer pick one cell as the current index. SetTiles
/// passes converted tiles to ReplaceTiles. ReplaceTiles asks tile 0 for a layout (cell size plus
/// column and row origins), scales tiles where needed, composes them with CombineLayers and marks
/// the current cell through ToggleHighlight. IsHit and IsOver turn a point into local coordinates
/// for SelectAt, which feeds SetIndex and then NotifyChanged. Show and Arrange nest a suspend count
/// that holds back rebuilds and host notices until it returns to zero; Update and Repaint nest a
/// busy count that swaps in the wait cursor.
/// </summary>
internal sealed class CarbonControl : ControlBase, IPointerTarget, IControlElement
{
	public const uint DefaultFlags = 0u;
	/// <summary>
	/// Owning panel, looked up the first time NotifyChanged or IsHit needs it while linkToPanel is
	/// set; it stays null if no panel is found for the host.
	/// </summary>
	private CollapsiblePanel ownerPanel;
	/// <summary>
	/// When true, pointer selection goes ahead even while busyCount is above zero.
	/// </summary>
	private bool ignoreBusy;
	/// <summary>
	/// Set by each change that needs a repaint; only PaintSurface clears it, and Arrange checks it
	/// when the suspend count returns to zero.
	/// </summary>
	private bool dirty;
	/// <summary>
	/// Nesting depth of Update and Repaint; while above zero, pointer selection is skipped unless
	/// ignoreBusy is set.
	/// </summary>
	private int busyCount;
	private CarbonControl.CarbonChangedHandler changedHandler;
	/// <summary>
	/// Composed image of all cells, created lazily at the control's size; PaintSurface draws all of
	/// it at the control's location.
	/// </summary>
	private PooledBitmap surface;
	/// <summary>
	/// Passed through to the surface's ResizeAndFill, CombineLayers and TryInvokeWithIntsAndFlags
	/// calls.
	/// </summary>
	private uint flags;
	/// <summary>
	/// The parent given at creation, cast to Control here and to IControlElement or IClickable
	/// where needed, so the parent must be all three.
	/// </summary>
	private System.Windows.Forms.Control host;
	/// <summary>
	/// Nesting depth of Show and Arrange; host notices and surface rebuilds wait until it is back
	/// to zero.
	/// </summary>
	private int suspendCount;
	/// <summary>
	/// Left edges of the grid columns and top edges of the rows, written by the layout call on tile
	/// 0. A zero row3 selects four columns by three rows; otherwise three columns by four rows are
	/// used and column3 is not read.
	/// </summary>
	private int column0;
	private int column1;
	private int column2;
	private int column3;
	private int row0;
	private int row1;
	private int row2;
	private int row3;
	/// <summary>
	/// Selected cell, 0 to 11, or -1 after SetIndex clears it; it starts at 0.
	/// </summary>
	private int currentIndex;
	/// <summary>
	/// Lets SetIndex treat an out-of-range index as clearing the selection instead of throwing.
	/// </summary>
	private bool allowNone;
	/// <summary>
	/// Guards registry; Register spins on TryEnter until it gets a nonzero token, and that token
	/// must be handed back to Exit.
	/// </summary>
	private static CriticalLock registryLock;
	/// <summary>
	/// Each control adds itself here at the end of its constructor; free slots are null.
	/// </summary>
	private static CarbonControl[] registry;
	/// <summary>
	/// Starts the registry with 1024 empty slots; Register grows it by 1024 whenever it is full.
	/// </summary>
	static CarbonControl()
	{
		registryLock = new CriticalLock();
		registry = new CarbonControl[1024];
		for (int i = 0; i < registry.Length; i++)
		{
			registry[i] = null;
		}
	}
	/// <summary>
	/// Creates a visible, enabled control that links to its panel and has no change handler.
	/// </summary>
	internal static CarbonControl Create(IControlElement parent, uint surfaceFlags, System.Drawing.Point position, System.Drawing.Size extent)
	{
		return CreateAndRegister(parent, surfaceFlags, position, extent, null, true, true, true);
	}
	internal static CarbonControl CreateWithHandler(IControlElement parent, uint surfaceFlags, System.Drawing.Point position, System.Drawing.Size extent, CarbonControl.CarbonChangedHandler handler)
	{
		return CreateAndRegister(parent, surfaceFlags, position, extent, handler, true, true, true);
	}
	internal static CarbonControl CreateChecked(IControlElement parent, uint surfaceFlags, System.Drawing.Point position, System.Drawing.Size extent, CarbonControl.CarbonChangedHandler handler, bool visible)
	{
		return CreateAndRegister(parent, surfaceFlags, position, extent, handler, visible, true, true);
	}
	internal static CarbonControl CreateOptioned(IControlElement parent, uint surfaceFlags, System.Drawing.Point position, System.Drawing.Size extent, CarbonControl.CarbonChangedHandler handler, bool visible, bool enabled)
	{
		return CreateAndRegister(parent, surfaceFlags, position, extent, handler, visible, enabled, true);
	}
	/// <summary>
	/// All creation paths end here. A null parent throws, the new control is built and registered
	/// by its constructor, and it is then passed to parent.SetParent.
	/// </summary>
	internal static CarbonControl CreateAndRegister(IControlElement parent, uint surfaceFlags, System.Drawing.Point position, System.Drawing.Size extent, CarbonControl.CarbonChangedHandler handler, bool visible, bool enabled, bool link)
	{
		CarbonControl control = null;
		if (parent == null)
		{
			throw new InvalidArgumentException();
		}
		control = new CarbonControl(parent, surfaceFlags, position, extent, handler, visible, enabled, link);
		parent.SetParent(control);
		return control;
	}
	/// <summary>
	/// Overwritten by the constructor's link argument; when true, the control looks up its owning
	/// panel and routes activation through it.
	/// </summary>
	private bool linkToPanel = true;
	private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;
	private System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursors.Default;
	/// <summary>
	/// True until the constructor finishes; while it is set, Arrange skips its rebuild and no
	/// setter notifies the host.
	/// </summary>
	private bool constructing = true;
	/// <summary>
	/// Enabled state, set to true by Deactivate and to false by Reset. IsPressed reports it, and
	/// drawing, hit tests and most host notices require it.
	/// </summary>
	private bool engaged = true;
	private System.Drawing.Size size = new System.Drawing.Size();
	/// <summary>
	/// Set by BeginDrag and cleared by EndDrag; IsDragging reports it, and pointer selection
	/// requires it.
	/// </summary>
	private bool isVisible = true;
	/// <summary>
	/// Tiles as supplied, one per cell, all the same size.
	/// </summary>
	private PixelBuffer[] sourceTiles = new PixelBuffer[12];
	/// <summary>
	/// Tiles at the current cell size. An entry is the same object as its source when no scaling is
	/// needed; otherwise it is a separate buffer.
	/// </summary>
	private PixelBuffer[] scaledTiles = new PixelBuffer[12];
	/// <summary>
	/// Scaled buffers set aside while a slot uses its source tile directly; they are reused through
	/// StampMasked before any new buffer is made with Contrast.
	/// </summary>
	private PixelBuffer[] spareTiles = new PixelBuffer[12];
	private System.Drawing.Point location = new System.Drawing.Point();
	/// <summary>
	/// Runs inside one Show/Arrange pair, so the setters below only mark the control dirty. Size
	/// starts at 1×1, so any other extent counts as a change in SetSize. Because constructing is
	/// still true at the final Arrange, no surface is built here; ReplaceTiles or PaintSurface
	/// builds it later.
	/// </summary>
	private CarbonControl(IControlElement parent, uint surfaceFlags, System.Drawing.Point position, System.Drawing.Size extent, CarbonControl.CarbonChangedHandler handler, bool visible, bool enabled, bool link)
	{
		this.Show();
		changedHandler = handler;
		// The double cast means a parent that is not a Control throws InvalidCastException here.
		host = (System.Windows.Forms.Control)(object)parent;
		flags = surfaceFlags;
		linkToPanel = link;
		size = new System.Drawing.Size(1, 1);
		this.SetLocation(position);
		this.SetSize(extent);
		this.SetVisible(visible);
		SetEnabled(enabled);
		this.Arrange();
		Register(this);
		constructing = false;
	}
	/// <summary>
	/// Puts the control in the first null slot while holding registryLock. Any exception inside the
	/// try, including the one thrown when the control is already present, is caught: the lock is
	/// released and the method returns without adding the control.
	/// </summary>
	private static void Register(CarbonControl control)
	{
		int token = 0;
		CarbonControl[] previous = null;
		if (control == null)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			do
			{
				// Spins until TryEnter hands out a nonzero token; there is no timeout.
				registryLock.TryEnter(ref token);
			}
			while (token == 0);
			for (int i = 0; i < registry.Length; i++)
			{
				if ((object)registry[i] == (object)control)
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
					return ;
				}
			}
			// No free slot, so the array grows by 1024 and the control goes into the first new
			// slot. With 1024 full slots, the array becomes 2048 long and the control lands at
			// index 1024.
			previous = registry;
			registry = new CarbonControl[previous.Length + 1024];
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
		catch (System.Exception )
		{
			if (token != 0)
			{
				registryLock.Exit(token);
			}
		}
	}
	/// <summary>
	/// Index must be 0 to 11; a larger value throws. Returns null for an empty slot, otherwise the
	/// result of Desaturate(7u) on the stored tile.
	/// </summary>
	internal PixelBuffer GetTile(uint index)
	{
		if ((long)(ulong)index >= sourceTiles.Length)
		{
			throw new InvalidArgumentException();
		}
		if (sourceTiles[(int)index] == null)
		{
			return null;
		}
		return sourceTiles[(int)index].Desaturate(7u);
	}
	public System.Drawing.Point Location()
	{
		return location;
	}
	public System.Drawing.Size ElementSize()
	{
		return size;
	}
	internal int GetCurrentIndex()
	{
		return currentIndex;
	}
	/// <summary>
	/// Finds the owning panel on first use when linked. If no panel is found, nothing below runs,
	/// so the change handler fires only for controls inside a panel.
	/// </summary>
	private void NotifyChanged()
	{
		if (linkToPanel && (object)GetHost() != null && (object)ownerPanel == null)
		{
			ownerPanel = CollapsiblePanel.FindOwningPanel((IControlElement)(object)host);
		}
		if ((object)ownerPanel != null)
		{
			ownerPanel.CountPopupEntry();
			if (changedHandler != null)
			{
				changedHandler(this);
			}
			TitledStackPanel.ActivateSection((IControlElement)(object)host);
		}
	}
	/// <summary>
	/// Applies the surface's cell call with mode 2 to the current cell's rectangle, sized like
	/// scaledTiles[0]. SetIndex calls it for the old cell before changing the index and for the new
	/// cell after. The rebuild paths call it after CombineLayers redraws the grid. An index outside
	/// 0 to 11, or a failed call, throws.
	/// </summary>
	private void ToggleHighlight()
	{
		bool result = false;
		// Four columns by three rows: index 6 is column2, row1.
		if (row3 == 0)
		{
			int index = currentIndex;
			switch (index)
			{
			case 0:
				if (!surface.TryInvokeFiveIntsRefBool(column0, row0, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 1:
				if (!surface.TryInvokeFiveIntsRefBool(column1, row0, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 2:
				if (!surface.TryInvokeFiveIntsRefBool(column2, row0, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 3:
				if (!surface.TryInvokeFiveIntsRefBool(column3, row0, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 4:
				if (!surface.TryInvokeFiveIntsRefBool(column0, row1, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 5:
				if (!surface.TryInvokeFiveIntsRefBool(column1, row1, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 6:
				if (!surface.TryInvokeFiveIntsRefBool(column2, row1, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 7:
				if (!surface.TryInvokeFiveIntsRefBool(column3, row1, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 8:
				if (!surface.TryInvokeFiveIntsRefBool(column0, row2, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 9:
				if (!surface.TryInvokeFiveIntsRefBool(column1, row2, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 10:
				if (!surface.TryInvokeFiveIntsRefBool(column2, row2, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			case 11:
				if (!surface.TryInvokeFiveIntsRefBool(column3, row2, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
				{
					throw new InvalidStateException();
				}
				return ;
			default:
				throw new InvalidStateException();
			}
		}
		// Three columns by four rows: index 7 is column1, row2, and index 9 is column0, row3.
		switch (currentIndex)
		{
		case 0:
			if (!surface.TryInvokeFiveIntsRefBool(column0, row0, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 1:
			if (!surface.TryInvokeFiveIntsRefBool(column1, row0, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 2:
			if (!surface.TryInvokeFiveIntsRefBool(column2, row0, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 3:
			if (!surface.TryInvokeFiveIntsRefBool(column0, row1, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 4:
			if (!surface.TryInvokeFiveIntsRefBool(column1, row1, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 5:
			if (!surface.TryInvokeFiveIntsRefBool(column2, row1, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 6:
			if (!surface.TryInvokeFiveIntsRefBool(column0, row2, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 7:
			if (!surface.TryInvokeFiveIntsRefBool(column1, row2, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 8:
			if (!surface.TryInvokeFiveIntsRefBool(column2, row2, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 9:
			if (!surface.TryInvokeFiveIntsRefBool(column0, row3, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 10:
			if (!surface.TryInvokeFiveIntsRefBool(column1, row3, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		case 11:
			if (!surface.TryInvokeFiveIntsRefBool(column2, row3, scaledTiles[0].GetOriginX(), scaledTiles[0].GetOriginY(), 2, ref result))
			{
				throw new InvalidStateException();
			}
			return ;
		default:
			throw new InvalidStateException();
		}
	}
	/// <summary>
	/// Indices 0 to 11 select a cell; setting the current index again does nothing and sends no
	/// notice. The highlight and host notice need tiles loaded, but NotifyChanged runs either way.
	/// </summary>
	internal void SetIndex(int index)
	{
		if (index >= 0 && index <= 11)
		{
			if (index != currentIndex)
			{
				// Unmarks the old cell first; the range check skips this when the old index is -1.
				if (scaledTiles[0] != null && currentIndex >= 0 && currentIndex <= 11)
				{
					this.ToggleHighlight();
				}
				currentIndex = index;
				if (scaledTiles[0] != null)
				{
					this.ToggleHighlight();
					dirty = true;
					if (suspendCount == 0 && engaged && IsActive() && !constructing)
					{
						((IClickable)host).SetHitTarget(this, false);
					}
				}
				this.NotifyChanged();
			}
			return ;
		}
		// Out-of-range input clears the selection only when allowNone is set, and NotifyChanged is
		// called even if the index was already -1.
		if (allowNone)
		{
			if (scaledTiles[0] != null && currentIndex >= 0 && currentIndex <= 11)
			{
				this.ToggleHighlight();
				dirty = true;
				if (suspendCount == 0 && engaged && IsActive() && !constructing)
				{
					((IClickable)host).SetHitTarget(this, false);
				}
			}
			currentIndex = -1;
			this.NotifyChanged();
			return ;
		}
		throw new InvalidArgumentException();
	}
	/// <summary>
	/// Stores the point without comparing it to the old value, so each call marks the control
	/// dirty. The host is told with true, as for the other geometry changes.
	/// </summary>
	public void SetLocation(System.Drawing.Point position)
	{
		location = position;
		dirty = true;
		if (suspendCount == 0 && engaged && IsActive() && !constructing)
		{
			((IClickable)host).SetHitTarget(this, true);
		}
	}
	/// <summary>
	/// Acts only if width or height differs, wrapping both setters in one Show/Arrange so the
	/// surface is rebuilt once. Resizing 100×50 to 120×60: the count goes to 1, each setter nests
	/// to 2 and back to 1, and the final Arrange reaches 0 and rebuilds.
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
	/// Sets the width; values under 1 throw, and an unchanged value does nothing.
	/// </summary>
	public void SetLeft(int width)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (width != size.Width)
		{
			this.Show();
			size = new System.Drawing.Size(width, size.Height);
			dirty = true;
			this.Arrange();
			if (suspendCount == 0 && engaged && IsActive() && !constructing)
			{
				((IClickable)host).SetHitTarget(this, true);
			}
		}
	}
	/// <summary>
	/// Sets the height, with the same rules as SetLeft.
	/// </summary>
	public void SetTop(int height)
	{
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height != size.Height)
		{
			this.Show();
			size = new System.Drawing.Size(size.Width, height);
			dirty = true;
			this.Arrange();
			if (suspendCount == 0 && engaged && IsActive() && !constructing)
			{
				((IClickable)host).SetHitTarget(this, true);
			}
		}
	}
	public System.Windows.Forms.Control GetHost()
	{
		return host;
	}
	/// <summary>
	/// A missing surface is created blank, with no tiles drawn on it. An existing surface that
	/// already matches the control's size is left alone.
	/// </summary>
	private void RebuildSurface()
	{
		int tileWidth = 0;
		int tileHeight = 0;
		if (surface == null)
		{
			surface = PooledBitmap.CreateBlank(9u, this.Width(), this.Height());
			return ;
		}
		// With tiles loaded, the surface is resized and the layout recomputed from its new size;
		// tiles are rescaled only when the new cell size differs.
		if (surface.GetOriginX() != this.Width() || surface.GetOriginY() != this.Height())
		{
			if (sourceTiles[0] != null)
			{
				surface.ResizeAndFill(9u, this.Width(), this.Height(), flags);
				if (!sourceTiles[0].TryDispatchTenRefsSwitched(surface.GetOriginX(), surface.GetOriginY(), ref tileWidth, ref tileHeight, ref column0, ref column1, ref column2, ref column3, ref row0, ref row1, ref row2, ref row3, false))
				{
					throw new InvalidStateException();
				}
				// Scaled slots are still the sources themselves. If the sources no longer fit the
				// cell size, each slot gets a scaled buffer, reusing a spare where one exists.
				if ((object)scaledTiles[0] == (object)sourceTiles[0])
				{
					if (sourceTiles[0].GetOriginX() != tileWidth || sourceTiles[0].GetOriginY() != tileHeight)
					{
						for (int i = 0; i < sourceTiles.Length; i++)
						{
							if (spareTiles[i] != null)
							{
								scaledTiles[i] = spareTiles[i];
								spareTiles[i] = null;
								if (!sourceTiles[i].StampMasked(7u, scaledTiles[i] as PooledBitmap, tileWidth, tileHeight))
								{
									throw new InvalidStateException();
								}
							}
							else
							{
								scaledTiles[i] = sourceTiles[i].Contrast(7u, tileWidth, tileHeight);
								if (scaledTiles[i] == null)
								{
									throw new InvalidStateException();
								}
							}
						}
					}
					surface.CombineLayers(scaledTiles[0], scaledTiles[1], scaledTiles[2], scaledTiles[3], scaledTiles[4], scaledTiles[5], scaledTiles[6], scaledTiles[7], scaledTiles[8], scaledTiles[9], scaledTiles[10], scaledTiles[11], true, flags);
					if (currentIndex >= 0 && currentIndex <= 11)
					{
						this.ToggleHighlight();
					}
					dirty = true;
					if (suspendCount == 0 && engaged && IsActive() && !constructing)
					{
						((IClickable)host).SetHitTarget(this, false);
					}
					return ;
				}
				// Scaled slots are separate buffers. When the cell size changes, the slots switch
				// back to the sources if those now fit exactly, parking the old buffers as spares;
				// otherwise the sources are stamped into the existing buffers.
				if (tileWidth != scaledTiles[0].GetOriginX() || tileHeight != scaledTiles[0].GetOriginY())
				{
					if (sourceTiles[0].GetOriginX() == tileWidth && sourceTiles[0].GetOriginY() == tileHeight)
					{
						for (int i = 0; i < sourceTiles.Length; i++)
						{
							spareTiles[i] = scaledTiles[i];
							scaledTiles[i] = sourceTiles[i];
						}
					}
					else
					{
						for (int i = 0; i < sourceTiles.Length; i++)
						{
							if (!sourceTiles[i].StampMasked(7u, scaledTiles[i] as PooledBitmap, tileWidth, tileHeight))
							{
								throw new InvalidStateException();
							}
						}
					}
				}
				surface.CombineLayers(scaledTiles[0], scaledTiles[1], scaledTiles[2], scaledTiles[3], scaledTiles[4], scaledTiles[5], scaledTiles[6], scaledTiles[7], scaledTiles[8], scaledTiles[9], scaledTiles[10], scaledTiles[11], true, flags);
				if (currentIndex >= 0 && currentIndex <= 11)
				{
					this.ToggleHighlight();
				}
				dirty = true;
				if (suspendCount == 0 && engaged && IsActive() && !constructing)
				{
					((IClickable)host).SetHitTarget(this, false);
				}
				return ;
			}
			// No tiles loaded, so the surface is only resized and filled.
			surface.ResizeAndFill(9u, this.Width(), this.Height(), flags);
			dirty = true;
			if (suspendCount == 0 && engaged && IsActive() && !constructing)
			{
				((IClickable)host).SetHitTarget(this, false);
			}
		}
	}
	public int Width()
	{
		return size.Width;
	}
	public int Height()
	{
		return size.Height;
	}
	public bool IsPressed()
	{
		return engaged;
	}
	/// <summary>
	/// Sets engaged to true and notifies the host; a control that is already engaged is left alone.
	/// </summary>
	public void Deactivate()
	{
		if (!engaged)
		{
			engaged = true;
			dirty = true;
			if (suspendCount == 0 && engaged && IsActive() && !constructing)
			{
				((IClickable)host).SetHitTarget(this, false);
			}
		}
	}
	/// <summary>
	/// Clears engaged. The host check leaves out the engaged test because the flag was just
	/// cleared, so the host still hears of the change.
	/// </summary>
	public void Reset()
	{
		if (engaged)
		{
			engaged = false;
			dirty = true;
			if (suspendCount == 0 && IsActive() && !constructing)
			{
				((IClickable)host).SetHitTarget(this, false);
			}
		}
	}
	/// <summary>
	/// Flips engaged.
	/// </summary>
	public void Activate()
	{
		if (!engaged)
		{
			Deactivate();
			return ;
		}
		Reset();
	}
	/// <summary>
	/// true goes to Deactivate, which sets engaged; false goes to Reset, which clears it.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		if (enabled)
		{
			Deactivate();
			return ;
		}
		Reset();
	}
	public bool IsEnabled()
	{
		return ((IControlElement)host).IsEnabled();
	}
	public bool IsActive()
	{
		return ((IControlElement)host).IsActive();
	}
	/// <summary>
	/// Reports isVisible.
	/// </summary>
	public bool IsDragging()
	{
		return isVisible;
	}
	public void BeginDrag()
	{
		if (!isVisible)
		{
			isVisible = true;
			dirty = true;
			if (suspendCount == 0 && engaged && IsActive() && !constructing)
			{
				((IClickable)host).SetHitTarget(this, false);
			}
		}
	}
	public void EndDrag()
	{
		if (isVisible)
		{
			isVisible = false;
			dirty = true;
			if (suspendCount == 0 && engaged && IsActive() && !constructing)
			{
				((IClickable)host).SetHitTarget(this, false);
			}
		}
	}
	/// <summary>
	/// Flips isVisible.
	/// </summary>
	public void Collapse()
	{
		if (!isVisible)
		{
			this.BeginDrag();
			return ;
		}
		this.EndDrag();
	}
	public void SetVisible(bool visible)
	{
		if (visible)
		{
			this.BeginDrag();
			return ;
		}
		this.EndDrag();
	}
	/// <summary>
	/// True only when the point is inside the control's rectangle, the control is engaged and its
	/// host is active.
	/// </summary>
	internal bool HitTest(System.Drawing.Point point)
	{
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				return true;
			}
			return false;
		}
		return false;
	}
	/// <summary>
	/// Coordinates are relative to the control and must lie inside its size. Columns are tried
	/// right to left and rows bottom to top, and the point must then fall inside that cell's
	/// extent, so gaps select nothing. Example: columns at 0, 30, 60, 90, rows at 0, 30, 60, 25×25
	/// cells. (70, 40) picks column2, row1, which is index 6; (88, 40) lands in a gap and changes
	/// nothing. Without tiles, nothing happens.
	/// </summary>
	private void SelectAt(int x, int y)
	{
		if (x < 0 || x >= this.Width())
		{
			throw new InvalidArgumentException();
		}
		if (y < 0 || y >= this.Height())
		{
			throw new InvalidArgumentException();
		}
		if (scaledTiles[0] != null)
		{
			if (row3 == 0)
			{
				if (x >= column3)
				{
					if (y >= row2)
					{
						if (x < column3 + scaledTiles[0].GetOriginX() && y < row2 + scaledTiles[0].GetOriginY())
						{
							this.SetIndex(11);
						}
						return ;
					}
					if (y >= row1)
					{
						if (x < column3 + scaledTiles[0].GetOriginX() && y < row1 + scaledTiles[0].GetOriginY())
						{
							this.SetIndex(7);
						}
						return ;
					}
					if (y >= row0 && x < column3 + scaledTiles[0].GetOriginX() && y < row0 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(3);
					}
					return ;
				}
				if (x >= column2)
				{
					if (y >= row2)
					{
						if (x < column2 + scaledTiles[0].GetOriginX() && y < row2 + scaledTiles[0].GetOriginY())
						{
							this.SetIndex(10);
						}
						return ;
					}
					if (y >= row1)
					{
						if (x < column2 + scaledTiles[0].GetOriginX() && y < row1 + scaledTiles[0].GetOriginY())
						{
							this.SetIndex(6);
						}
						return ;
					}
					if (y >= row0 && x < column2 + scaledTiles[0].GetOriginX() && y < row0 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(2);
					}
					return ;
				}
				if (x >= column1)
				{
					if (y >= row2)
					{
						if (x < column1 + scaledTiles[0].GetOriginX() && y < row2 + scaledTiles[0].GetOriginY())
						{
							this.SetIndex(9);
						}
						return ;
					}
					if (y >= row1)
					{
						if (x < column1 + scaledTiles[0].GetOriginX() && y < row1 + scaledTiles[0].GetOriginY())
						{
							this.SetIndex(5);
						}
						return ;
					}
					if (y >= row0 && x < column1 + scaledTiles[0].GetOriginX() && y < row0 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(1);
					}
					return ;
				}
				if (x >= column0)
				{
					if (y >= row2)
					{
						if (x < column0 + scaledTiles[0].GetOriginX() && y < row2 + scaledTiles[0].GetOriginY())
						{
							this.SetIndex(8);
						}
						return ;
					}
					if (y >= row1)
					{
						if (x < column0 + scaledTiles[0].GetOriginX() && y < row1 + scaledTiles[0].GetOriginY())
						{
							this.SetIndex(4);
						}
						return ;
					}
					if (y >= row0 && x < column0 + scaledTiles[0].GetOriginX() && y < row0 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(0);
					}
				}
				return ;
			}
			if (x >= column2)
			{
				if (y >= row3)
				{
					if (x < column2 + scaledTiles[0].GetOriginX() && y < row3 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(11);
					}
					return ;
				}
				if (y >= row2)
				{
					if (x < column2 + scaledTiles[0].GetOriginX() && y < row2 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(8);
					}
					return ;
				}
				if (y >= row1)
				{
					if (x < column2 + scaledTiles[0].GetOriginX() && y < row1 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(5);
					}
					return ;
				}
				if (y >= row0 && x < column2 + scaledTiles[0].GetOriginX() && y < row0 + scaledTiles[0].GetOriginY())
				{
					this.SetIndex(2);
				}
				return ;
			}
			if (x >= column1)
			{
				if (y >= row3)
				{
					if (x < column1 + scaledTiles[0].GetOriginX() && y < row3 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(10);
					}
					return ;
				}
				if (y >= row2)
				{
					if (x < column1 + scaledTiles[0].GetOriginX() && y < row2 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(7);
					}
					return ;
				}
				if (y >= row1)
				{
					if (x < column1 + scaledTiles[0].GetOriginX() && y < row1 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(4);
					}
					return ;
				}
				if (y >= row0 && x < column1 + scaledTiles[0].GetOriginX() && y < row0 + scaledTiles[0].GetOriginY())
				{
					this.SetIndex(1);
				}
				return ;
			}
			if (x >= column0)
			{
				if (y >= row3)
				{
					if (x < column0 + scaledTiles[0].GetOriginX() && y < row3 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(9);
					}
					return ;
				}
				if (y >= row2)
				{
					if (x < column0 + scaledTiles[0].GetOriginX() && y < row2 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(6);
					}
					return ;
				}
				if (y >= row1)
				{
					if (x < column0 + scaledTiles[0].GetOriginX() && y < row1 + scaledTiles[0].GetOriginY())
					{
						this.SetIndex(3);
					}
					return ;
				}
				if (y >= row0 && x < column0 + scaledTiles[0].GetOriginX() && y < row0 + scaledTiles[0].GetOriginY())
				{
					this.SetIndex(0);
				}
			}
		}
	}
	/// <summary>
	/// Returns true whenever the point is inside and the control is engaged with an active host,
	/// even if selection is skipped because it is hidden, disabled or busy. Before selecting, it
	/// resolves the owning panel and, when linked, routes activation through
	/// CollapsiblePanel.RouteActivation.
	/// </summary>
	public bool IsHit(System.Drawing.Point point)
	{
		int offsetX = 0;
		int offsetY = 0;
		bool handled = false;
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				if (IsDragging() && IsEnabled())
				{
					if (busyCount == 0 || ignoreBusy)
					{
						if (linkToPanel && (object)GetHost() != null && (object)ownerPanel == null)
						{
							ownerPanel = CollapsiblePanel.FindOwningPanel((IControlElement)(object)host);
						}
						if (linkToPanel)
						{
							CollapsiblePanel.RouteActivation(host, ref handled);
						}
						// Rectangle.Contains already kept the point inside, so these offsets fall
						// within the ranges SelectAt requires.
						offsetX = point.X - this.Location().X;
						offsetY = point.Y - this.Location().Y;
						this.SelectAt(offsetX, offsetY);
					}
				}
				return true;
			}
			return false;
		}
		return false;
	}
	/// <summary>
	/// Same checks and selection as IsHit, but without the panel lookup or activation routing.
	/// </summary>
	public bool IsOver(System.Drawing.Point point)
	{
		int offsetX = 0;
		int offsetY = 0;
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				if (IsDragging() && IsEnabled())
				{
					if (busyCount == 0 || ignoreBusy)
					{
						offsetX = point.X - this.Location().X;
						offsetY = point.Y - this.Location().Y;
						this.SelectAt(offsetX, offsetY);
					}
				}
				return true;
			}
			return false;
		}
		return false;
	}
	/// <summary>
	/// Paints only when not suspended, engaged, with an active host, and when the clip touches the
	/// control's rectangle; the whole surface is then drawn.
	/// </summary>
	public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
	{
		if (suspendCount == 0 && IsPressed() && IsActive() && clip.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(location.X, location.Y), size)))
		{
			PaintSurface(graphics, clip);
		}
	}
	private void PaintSurface(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
	{
		if (suspendCount == 0 && IsPressed() && IsActive())
		{
			// Clears dirty before painting; with a null Graphics the flag is still cleared and
			// nothing is drawn.
			dirty = false;
			if ((object)graphics != null)
			{
				if (surface == null)
				{
					// A first paint without a surface creates a blank one at the current size.
					RebuildSurface();
				}
				surface.PaintTo(graphics, this.Location().X, this.Location().Y);
			}
		}
	}
	/// <summary>
	/// Expects exactly twelve tiles of one size; an array of any other length throws. A null array,
	/// a null entry or a size mismatch clears any loaded tiles instead of throwing. If each slot
	/// IsCompatibleWith the loaded tile, nothing changes. Otherwise each tile goes through
	/// Desaturate(7u) and the results go to ReplaceTiles, which takes them over.
	/// </summary>
	internal void SetTiles(PixelBuffer[] tiles)
	{
		PixelBuffer[] copies = null;
		bool invalid = false;
		bool unchanged = true;
		if (tiles != null)
		{
			if (tiles.Length != sourceTiles.Length)
			{
				throw new InvalidArgumentException();
			}
			invalid = false;
			for (int i = 0; i < sourceTiles.Length; i++)
			{
				if (tiles[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0)
				{
					if (tiles[0].GetOriginX() != tiles[i].GetOriginX() || tiles[0].GetOriginY() != tiles[i].GetOriginY())
					{
						invalid = true;
						break;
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
			if (sourceTiles[0] != null)
			{
				ReplaceTiles(null);
			}
			return ;
		}
		if (sourceTiles[0] != null)
		{
			unchanged = true;
			for (int i = 0; i < sourceTiles.Length; i++)
			{
				if (!sourceTiles[i].IsCompatibleWith(tiles[i]))
				{
					unchanged = false;
					break;
				}
			}
			if (unchanged)
			{
				return ;
			}
			copies = new PixelBuffer[sourceTiles.Length];
			for (int i = 0; i < sourceTiles.Length; i++)
			{
				copies[i] = tiles[i].Desaturate(7u);
				// If any conversion yields null, the earlier results are disposed and null is
				// passed on, which clears the loaded tiles.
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
			ReplaceTiles(copies);
			return ;
		}
		copies = new PixelBuffer[sourceTiles.Length];
		for (int i = 0; i < sourceTiles.Length; i++)
		{
			copies[i] = tiles[i].Desaturate(7u);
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
		ReplaceTiles(copies);
	}
	/// <summary>
	/// Takes over the array's entries: each is either stored or disposed, and its slot is set to
	/// null. A length other than twelve throws. A null array, null entry or size mismatch disposes
	/// what was supplied and clears the loaded tiles.
	/// </summary>
	internal void ReplaceTiles(PixelBuffer[] tiles)
	{
		int tileWidth = 0;
		int tileHeight = 0;
		bool hadTiles = false;
		bool invalid = false;
		bool allSame = true;
		bool keepLayout = false;
		if (tiles != null)
		{
			if (tiles.Length != sourceTiles.Length)
			{
				throw new InvalidArgumentException();
			}
			invalid = false;
			for (int i = 0; i < sourceTiles.Length; i++)
			{
				if (tiles[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0)
				{
					if (tiles[0].GetOriginX() != tiles[i].GetOriginX() || tiles[0].GetOriginY() != tiles[i].GetOriginY())
					{
						invalid = true;
						break;
					}
				}
			}
			if (invalid)
			{
				for (int i = 0; i < sourceTiles.Length; i++)
				{
					if (tiles[i] != null)
					{
						tiles[i].Dispose();
						tiles[i] = null;
					}
				}
			}
		}
		else
		{
			invalid = true;
		}
		// The surface must exist first because the layout call reads its size.
		if (surface == null)
		{
			RebuildSurface();
		}
		if (sourceTiles[0] != null)
		{
			hadTiles = true;
			if (!invalid)
			{
				allSame = true;
				// A slot compatible with its loaded tile keeps the old tile and disposes the new
				// one, and any such match also keeps the current layout. If all twelve match,
				// there is nothing to do.
				for (int i = 0; i < sourceTiles.Length; i++)
				{
					if (!sourceTiles[i].IsCompatibleWith(tiles[i]))
					{
						allSame = false;
					}
					else
					{
						tiles[i].Dispose();
						tiles[i] = null;
						keepLayout = true;
					}
				}
				if (allSame)
				{
					return ;
				}
			}
			// No slot matched or the input was invalid, so every old source is disposed. If the
			// new tiles are the same size as the old ones, the old cell size and layout are kept.
			// Scaled buffers that are not the source itself become spares.
			if (!keepLayout)
			{
				if (!invalid && sourceTiles[0].GetOriginX() == tiles[0].GetOriginX() && sourceTiles[0].GetOriginY() == tiles[0].GetOriginY())
				{
					keepLayout = true;
					tileWidth = scaledTiles[0].GetOriginX();
					tileHeight = scaledTiles[0].GetOriginY();
				}
				for (int i = 0; i < sourceTiles.Length; i++)
				{
					if ((object)scaledTiles[i] == (object)sourceTiles[i])
					{
						scaledTiles[i] = null;
					}
					else
					{
						spareTiles[i] = scaledTiles[i];
						scaledTiles[i] = null;
					}
					sourceTiles[i].Dispose();
					sourceTiles[i] = null;
				}
			}
			else
			{
				// Partial match: only the slots whose new tile was not disposed above are
				// replaced.
				tileWidth = scaledTiles[0].GetOriginX();
				tileHeight = scaledTiles[0].GetOriginY();
				for (int i = 0; i < sourceTiles.Length; i++)
				{
					if (tiles[i] != null)
					{
						if ((object)scaledTiles[i] == (object)sourceTiles[i])
						{
							scaledTiles[i] = null;
						}
						else
						{
							spareTiles[i] = scaledTiles[i];
							scaledTiles[i] = null;
						}
						sourceTiles[i].Dispose();
						sourceTiles[i] = null;
					}
				}
			}
		}
		else
		{
			// Nothing is loaded and nothing valid was supplied.
			if (invalid)
			{
				return ;
			}
			hadTiles = false;
		}
		if (!invalid)
		{
			// Computes the layout from tile 0 and the surface size, writing the cell size and the
			// column and row origins.
			if (!keepLayout && !tiles[0].TryDispatchTenRefsSwitched(surface.GetOriginX(), surface.GetOriginY(), ref tileWidth, ref tileHeight, ref column0, ref column1, ref column2, ref column3, ref row0, ref row1, ref row2, ref row3, false))
			{
				throw new InvalidStateException();
			}
			for (int i = 0; i < sourceTiles.Length; i++)
			{
				if (tiles[i] != null)
				{
					sourceTiles[i] = tiles[i];
					tiles[i] = null;
					// A tile already at cell size serves as its own scaled tile.
					if (sourceTiles[i].GetOriginX() == tileWidth && sourceTiles[i].GetOriginY() == tileHeight)
					{
						scaledTiles[i] = sourceTiles[i];
					}
					else
					{
						if (spareTiles[i] != null)
						{
							scaledTiles[i] = spareTiles[i];
							spareTiles[i] = null;
							if (!sourceTiles[i].StampMasked(7u, scaledTiles[i] as PooledBitmap, tileWidth, tileHeight))
							{
								throw new InvalidStateException();
							}
						}
						else
						{
							scaledTiles[i] = sourceTiles[i].Contrast(7u, tileWidth, tileHeight);
							if (scaledTiles[i] == null)
							{
								throw new InvalidStateException();
							}
						}
					}
				}
			}
			// The CombineLayers flag is true only when tiles were loaded before and the layout was
			// recomputed.
			if (hadTiles && !keepLayout)
			{
				surface.CombineLayers(scaledTiles[0], scaledTiles[1], scaledTiles[2], scaledTiles[3], scaledTiles[4], scaledTiles[5], scaledTiles[6], scaledTiles[7], scaledTiles[8], scaledTiles[9], scaledTiles[10], scaledTiles[11], true, flags);
			}
			else
			{
				surface.CombineLayers(scaledTiles[0], scaledTiles[1], scaledTiles[2], scaledTiles[3], scaledTiles[4], scaledTiles[5], scaledTiles[6], scaledTiles[7], scaledTiles[8], scaledTiles[9], scaledTiles[10], scaledTiles[11], false, flags);
			}
			if (currentIndex >= 0 && currentIndex <= 11)
			{
				this.ToggleHighlight();
			}
			dirty = true;
			if (suspendCount == 0 && engaged && IsActive() && !constructing)
			{
				((IClickable)host).SetHitTarget(this, false);
			}
			return ;
		}
		// Invalid input after tiles were loaded: the old tiles have been disposed, and the surface
		// is reset at the current size.
		surface.TryInvokeWithIntsAndFlags(this.Width(), this.Height(), true, flags);
		dirty = true;
		if (suspendCount == 0 && engaged && IsActive() && !constructing)
		{
			((IClickable)host).SetHitTarget(this, false);
		}
	}
	/// <summary>
	/// ReplaceTiles fills or clears all twelve slots together, so slot 0 stands for the whole set.
	/// </summary>
	internal bool HasTiles()
	{
		if (sourceTiles[0] != null)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Starts a suspend section; each call must be paired with Arrange.
	/// </summary>
	public void Show()
	{
		suspendCount++;
	}
	/// <summary>
	/// Ends a suspend section; more Arrange calls than Show calls throws. At depth zero, a dirty
	/// control rebuilds its surface if it is missing or the wrong size, or else just notifies the
	/// host. dirty stays set here.
	/// </summary>
	public void Arrange()
	{
		suspendCount--;
		if (suspendCount < 0)
		{
			throw new InvalidStateException();
		}
		if (suspendCount == 0 && dirty && !constructing)
		{
			if (surface == null || surface.GetOriginX() != this.Width() || surface.GetOriginY() != this.Height())
			{
				RebuildSurface();
				return ;
			}
			if (engaged && IsActive())
			{
				((IClickable)host).SetHitTarget(this, false);
			}
		}
	}
	/// <summary>
	/// The control holds no children; any attempt to add one throws.
	/// </summary>
	public void SetParent(IControlElement child)
	{
		throw new InvalidStateException();
	}
	/// <summary>
	/// Ignored; the control keeps no back color.
	/// </summary>
	public void SetBackColor(System.Drawing.Color color)
	{
	}
	/// <summary>
	/// Returns the suspend depth.
	/// </summary>
	public int GetKind()
	{
		return suspendCount;
	}
	/// <summary>
	/// True only when the location is (0, 0); IsReadOnly applies the same test.
	/// </summary>
	public bool IsLocked()
	{
		System.Drawing.Point current = this.Location();
		if (current.X == 0)
		{
			if (this.Location().Y == 0)
			{
				return true;
			}
		}
		return false;
	}
	public bool IsReadOnly()
	{
		System.Drawing.Point current = this.Location();
		if (current.X == 0)
		{
			if (this.Location().Y == 0)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Starts a busy section; the first level saves the current cursor and shows the wait cursor.
	/// </summary>
	public void Update()
	{
		busyCount++;
		if (busyCount == 1)
		{
			savedCursor = cursor;
			cursor = AppEnvironment.WaitCursor;
		}
	}
	/// <summary>
	/// Ends a busy section; an extra call throws, and the last one restores the saved cursor.
	/// </summary>
	public void Repaint()
	{
		busyCount--;
		if (busyCount < 0)
		{
			throw new InvalidStateException();
		}
		if (busyCount == 0)
		{
			cursor = savedCursor;
		}
	}
	/// <summary>
	/// While busy, reports the cursor that will return afterwards rather than the wait cursor.
	/// </summary>
	public System.Windows.Forms.Cursor GetCursor()
	{
		if (cursor == AppEnvironment.WaitCursor)
		{
			return savedCursor;
		}
		return cursor;
	}
	/// <summary>
	/// Null and the wait cursor are rejected. While busy, the new cursor is stored as the one to
	/// restore, so it appears when the busy section ends.
	/// </summary>
	public void SetCursor(System.Windows.Forms.Cursor value)
	{
		if (value == (System.Windows.Forms.Cursor)null)
		{
			throw new InvalidArgumentException();
		}
		if (value == AppEnvironment.WaitCursor)
		{
			throw new InvalidArgumentException();
		}
		if (cursor == AppEnvironment.WaitCursor)
		{
			savedCursor = value;
			return ;
		}
		cursor = value;
	}
	/// <summary>
	/// Returns the busy depth.
	/// </summary>
	public int GetLayer()
	{
		return busyCount;
	}
	/// <summary>
	/// Handler that NotifyChanged calls with the control whose selection was set.
	/// </summary>
	public delegate void CarbonChangedHandler(CarbonControl control);
}
