/*
 * Implements a mouse-selectable grid of twelve pixel buffers that is drawn through a Surface.
 * Depending on the offsets that u3 computes, the cells are laid out as four columns by three rows
 * (when row3 is 0) or as three columns by four rows. ReplaceTiles installs the buffers and
 * RebuildSurface re-lays them out after a resize. Both pass the displayed buffers to the surface
 * with X2 and then draw the selection mark again. Mouse input is hit-tested by SelectAt, which
 * drives SetSelectedIndex and from there the change callback. Every state change sets isDirty and
 * asks the host to repaint through L1, unless the control is inside a BeginUpdate/EndUpdate pair
 * or still in its constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class TileGrid : ControlBase, IRenderable, IHostContainer
{
	public const uint RootId = 0u;

	/// <summary>
	/// When false, no dispatcher is ever created, so ClickDispatcher.L is skipped on mouse down and
	/// RaiseSelectionChanged neither invokes changeHandler nor notifies the host.
	/// </summary>
	private bool dispatchEnabled = true;

	/// <summary>
	/// Obtained lazily from the host on the first mouse down or selection change, and only while
	/// dispatchEnabled is true.
	/// </summary>
	private ClickDispatcher dispatcher;

	/// <summary>
	/// When true, mouse input still changes the selection while a cursor override is active.
	/// </summary>
	private bool ignoreCursorOverride;

	/// <summary>
	/// Set by every visible change and cleared only in Render; EndUpdate acts only when it is set.
	/// </summary>
	private bool isDirty;

	/// <summary>
	/// Nesting count for BeginCursorOverride/EndCursorOverride; while it is above 0, mouse input
	/// does not change the selection.
	/// </summary>
	private int cursorOverrideDepth;

	private ChangeHandler changeHandler;

	/// <summary>
	/// Cursor to restore when the outermost cursor override ends; also what GetCursor reports
	/// during an override.
	/// </summary>
	private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;

	private System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursors.Default;

	/// <summary>
	/// True until the constructor finishes, so the setters it calls neither request repaints nor
	/// let EndUpdate rebuild the surface.
	/// </summary>
	private bool isInitializing = true;

	private bool isVisible = true;

	/// <summary>
	/// Starts at 0x0; SetWidth and SetHeight reject values below 1.
	/// </summary>
	private System.Drawing.Size size = default(System.Drawing.Size);

	private bool isEnabled = true;

	/// <summary>
	/// Buffers this grid owns and disposes; tiles[0] being non-null is the test for whether tiles
	/// are loaded.
	/// </summary>
	private PixelBuffer[] tiles = new PixelBuffer[12];

	/// <summary>
	/// Buffers actually handed to the surface; each entry is the same object as the tiles entry
	/// when its acl/acm already match the cell size, otherwise a separate rescaled buffer.
	/// </summary>
	private PixelBuffer[] scaledTiles = new PixelBuffer[12];

	/// <summary>
	/// Rescaled buffers kept for reuse, so that E1 can render into them instead of r1 allocating
	/// new ones.
	/// </summary>
	private PixelBuffer[] spareTiles = new PixelBuffer[12];

	private Surface surface;

	/// <summary>
	/// Passed unchanged to N1, X2 and adn on the surface.
	/// </summary>
	private uint surfaceKey;

	private System.Windows.Forms.Control host;

	private System.Drawing.Point location = default(System.Drawing.Point);

	private int updateDepth;

	/// <summary>
	/// Cell offsets, written as out parameters of u3; when row3 is 0, column3 is used and row3 is
	/// not, otherwise the reverse.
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
	/// 0..11 for a selected cell, or -1 for none.
	/// </summary>
	private int selectedIndex;

	private bool allowNoSelection;

	/// <summary>
	/// Guards registry; Register spins on due until it returns a nonzero token, which it later
	/// hands to duf.
	/// </summary>
	private static SpinLock registryLock;

	/// <summary>
	/// Global list of every constructed grid; empty slots are null and the array grows by 1024 when
	/// full.
	/// </summary>
	private static TileGrid[] registry;

	/// <summary>
	/// The Create* overloads all forward to CreateInternal with dispatch enabled; unspecified
	/// arguments default to no handler, enabled and visible.
	/// </summary>
	internal static TileGrid Create(IHostContainer owner, uint key, System.Drawing.Point position, System.Drawing.Size dimensions)
	{
		return CreateInternal(owner, key, position, dimensions, null, true, true, true);
	}

	internal static TileGrid CreateWithCallback(IHostContainer owner, uint key, System.Drawing.Point position, System.Drawing.Size dimensions, ChangeHandler handler)
	{
		return CreateInternal(owner, key, position, dimensions, handler, true, true, true);
	}

	internal static TileGrid CreateWithFlag(IHostContainer owner, uint key, System.Drawing.Point position, System.Drawing.Size dimensions, ChangeHandler handler, bool enabled)
	{
		return CreateInternal(owner, key, position, dimensions, handler, enabled, true, true);
	}

	internal static TileGrid CreateFull(IHostContainer owner, uint key, System.Drawing.Point position, System.Drawing.Size dimensions, ChangeHandler handler, bool enabled, bool visible)
	{
		return CreateInternal(owner, key, position, dimensions, handler, enabled, visible, true);
	}

	/// <summary>
	/// Throws IndexFault for a null owner; the constructor, including registration, runs before the
	/// owner's AddToParent adds the grid.
	/// </summary>
	internal static TileGrid CreateInternal(IHostContainer owner, uint key, System.Drawing.Point position, System.Drawing.Size dimensions, ChangeHandler handler, bool enabled, bool visible, bool dispatch)
	{
		TileGrid grid = null;
		if (owner == null)
		{
			throw new IndexFault();
		}
		grid = new TileGrid(owner, key, position, dimensions, handler, enabled, visible, dispatch);
		owner.AddToParent(grid);
		return grid;
	}

	/// <summary>
	/// Indices 12 and above throw; the result is whatever o1(7u) returns for the stored buffer, not
	/// the field itself, and it is null when no tiles are loaded.
	/// </summary>
	internal PixelBuffer GetTile(uint index)
	{
		if ((ulong)index >= (ulong)tiles.Length)
		{
			throw new IndexFault();
		}
		if (tiles[(int)index] == null)
		{
			return null;
		}
		return tiles[(int)index].o1(7u);
	}

	/// <summary>
	/// Applies every setting inside one BeginUpdate/EndUpdate pair; because isInitializing is still
	/// true, EndUpdate does not build the surface, so the surface is first made lazily by Render or
	/// ReplaceTiles.
	/// </summary>
	private TileGrid(IHostContainer owner, uint key, System.Drawing.Point position, System.Drawing.Size dimensions, ChangeHandler handler, bool enabled, bool visible, bool dispatch)
	{
		BeginUpdate();
		changeHandler = handler;
		host = (System.Windows.Forms.Control)owner;
		surfaceKey = key;
		dispatchEnabled = dispatch;
		// Moves the size off 0x0 so that a requested size differing from 1x1 is seen as a change
		// by SetSize.
		size = new System.Drawing.Size(1, 1);
		SetLocation(position);
		SetSize(dimensions);
		SetEnabled(enabled);
		SetVisible(visible);
		EndUpdate();
		// Registration happens only after the grid is fully set up, so the registry never holds a
		// half-built instance.
		Register(this);
		// From here on, setters may request repaints and EndUpdate may rebuild the surface.
		isInitializing = false;
	}

	/// <summary>
	/// Adds the grid to the first free slot of registry under registryLock.
	/// </summary>
	private static void Register(TileGrid grid)
	{
		int token = 0;
		TileGrid[] previous = null;
		if (grid == null)
		{
			throw new IndexFault();
		}
		try
		{
			do
			{
				registryLock.due(out token);
			}
			while (token == 0);
			// A grid already present raises LimitFault, which the catch below handles.
			for (int i = 0; i < registry.Length; i++)
			{
				if (registry[i] == grid)
				{
					throw new LimitFault();
				}
			}
			// The lock is released before each early return, because the catch runs only on
			// exceptions.
			for (int j = 0; j < registry.Length; j++)
			{
				if (registry[j] == null)
				{
					registry[j] = grid;
					registryLock.duf(token);
					return;
				}
			}
			// With no free slot, the array grows by 1024; for example, a full 1024-slot array
			// becomes 2048 slots, existing entries keep their indices and the new grid lands at
			// index 1024.
			previous = registry;
			registry = new TileGrid[previous.Length + 1024];
			for (int k = 0; k < previous.Length; k++)
			{
				registry[k] = previous[k];
				previous[k] = null;
			}
			registry[previous.Length] = grid;
			for (int l = previous.Length + 1; l < registry.Length; l++)
			{
				registry[l] = null;
			}
			previous = null;
			registryLock.duf(token);
		}
		catch (System.Exception)
		{
			// Releases the lock only if due actually handed out a token; the exception is not
			// rethrown.
			if (token != 0)
			{
				registryLock.duf(token);
			}
		}
	}

	public System.Drawing.Point GetLocation()
	{
		return location;
	}

	public System.Drawing.Size GetSize()
	{
		return size;
	}

	/// <summary>
	/// Returns -1 when no cell is selected.
	/// </summary>
	internal int GetSelectedIndex()
	{
		return selectedIndex;
	}

	/// <summary>
	/// Runs after every accepted selection change; handler and host notification happen only once a
	/// dispatcher exists, and in the order J3, changeHandler, ChangeNotifier.C.
	/// </summary>
	private void RaiseSelectionChanged()
	{
		if (dispatchEnabled && GetHost() != null && dispatcher == null)
		{
			dispatcher = ClickDispatcher.M((IHostContainer)host);
		}
		if (dispatcher != null)
		{
			dispatcher.J3();
			if (changeHandler != null)
			{
				changeHandler(this);
			}
			ChangeNotifier.C((IHostContainer)host);
		}
	}

	/// <summary>
	/// Applies c3 with mode 2 over one cell of scaledTiles[0]'s acl/acm at the selected cell's
	/// offsets. SetSelectedIndex applies the same call to the old cell first and then to the new
	/// one. A c3 failure throws LimitFault.
	/// </summary>
	private void ToggleSelectionHighlight()
	{
		bool changed = false;
		// Four-column layout: index = row*4 + column, so index 6 maps to column2,row1.
		if (row3 == 0)
		{
			int index = selectedIndex;
			switch (index)
			{
			case 0:
				if (!surface.c3(column0, row0, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 1:
				if (!surface.c3(column1, row0, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 2:
				if (!surface.c3(column2, row0, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 3:
				if (!surface.c3(column3, row0, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 4:
				if (!surface.c3(column0, row1, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 5:
				if (!surface.c3(column1, row1, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 6:
				if (!surface.c3(column2, row1, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 7:
				if (!surface.c3(column3, row1, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 8:
				if (!surface.c3(column0, row2, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 9:
				if (!surface.c3(column1, row2, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 10:
				if (!surface.c3(column2, row2, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			case 11:
				if (!surface.c3(column3, row2, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
				{
					throw new LimitFault();
				}
				return;
			// An index of -1 lands here and throws, so every caller checks 0..11 first.
			default:
				throw new LimitFault();
			}
		}
		// Three-column layout: index = row*3 + column, so index 6 maps to column0,row2 and column3
		// is never used.
		switch (selectedIndex)
		{
		case 0:
			if (!surface.c3(column0, row0, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 1:
			if (!surface.c3(column1, row0, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 2:
			if (!surface.c3(column2, row0, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 3:
			if (!surface.c3(column0, row1, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 4:
			if (!surface.c3(column1, row1, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 5:
			if (!surface.c3(column2, row1, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 6:
			if (!surface.c3(column0, row2, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 7:
			if (!surface.c3(column1, row2, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 8:
			if (!surface.c3(column2, row2, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 9:
			if (!surface.c3(column0, row3, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 10:
			if (!surface.c3(column1, row3, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		case 11:
			if (!surface.c3(column2, row3, scaledTiles[0].acl(), scaledTiles[0].acm(), 2, ref changed))
			{
				throw new LimitFault();
			}
			break;
		default:
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Setting the current index again returns at once, without redrawing or raising the change.
	/// </summary>
	internal void SetSelectedIndex(int index)
	{
		if (index >= 0 && index <= 11)
		{
			if (index == selectedIndex)
			{
				return;
			}
			// Removes the mark from the old cell before selectedIndex changes; skipped while no
			// tiles are loaded, because c3 reads scaledTiles[0].
			if (scaledTiles[0] != null && selectedIndex >= 0 && selectedIndex <= 11)
			{
				ToggleSelectionHighlight();
			}
			selectedIndex = index;
			if (scaledTiles[0] != null)
			{
				ToggleSelectionHighlight();
				isDirty = true;
				// The repaint is deferred while updates are suspended, the grid or host is hidden,
				// or the constructor is running; EndUpdate picks up isDirty later.
				if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
				{
					(host as ControlHost).L1(this, false);
				}
			}
			// Raised even when no tiles are loaded, since only the drawing depends on scaledTiles.
			RaiseSelectionChanged();
		}
		else
		{
			// Any index outside 0..11 means "no selection"; this is refused with IndexFault unless
			// allowNoSelection is set.
			if (!allowNoSelection)
			{
				throw new IndexFault();
			}
			// Only a real previous selection has a mark to remove.
			if (scaledTiles[0] != null && selectedIndex >= 0 && selectedIndex <= 11)
			{
				ToggleSelectionHighlight();
				isDirty = true;
				if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
				{
					(host as ControlHost).L1(this, false);
				}
			}
			// Unlike the in-range path, this clears and raises the change even when selectedIndex
			// is already -1.
			selectedIndex = -1;
			RaiseSelectionChanged();
		}
	}

	/// <summary>
	/// Location and size changes pass true to L1, whereas content, selection, visibility and
	/// enabled changes pass false.
	/// </summary>
	public void SetLocation(System.Drawing.Point position)
	{
		location = position;
		isDirty = true;
		if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
		{
			(host as ControlHost).L1(this, true);
		}
	}

	/// <summary>
	/// Wraps both setters in one update pair, so a change to both dimensions causes at most one
	/// rebuild, in the final EndUpdate.
	/// </summary>
	public void SetSize(System.Drawing.Size dimensions)
	{
		if (dimensions.Width != GetWidth() || dimensions.Height != GetHeight())
		{
			BeginUpdate();
			SetWidth(dimensions.Width);
			SetHeight(dimensions.Height);
			EndUpdate();
		}
	}

	/// <summary>
	/// Widths below 1 throw IndexFault. The inner EndUpdate rebuilds the surface only when this is
	/// the outermost update; inside SetSize, that happens at SetSize's EndUpdate.
	/// </summary>
	public void SetWidth(int width)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		if (width != size.Width)
		{
			BeginUpdate();
			size = new System.Drawing.Size(width, size.Height);
			isDirty = true;
			EndUpdate();
			// isDirty is set again because a rebuild in EndUpdate may have run Render, which
			// clears it.
			isDirty = true;
			if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
			{
				(host as ControlHost).L1(this, true);
			}
		}
	}

	public void SetHeight(int height)
	{
		if (height < 1)
		{
			throw new IndexFault();
		}
		if (height != size.Height)
		{
			BeginUpdate();
			size = new System.Drawing.Size(size.Width, height);
			isDirty = true;
			EndUpdate();
			isDirty = true;
			if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
			{
				(host as ControlHost).L1(this, true);
			}
		}
	}

	public System.Windows.Forms.Control GetHost()
	{
		return host;
	}

	/// <summary>
	/// Brings the surface to the current size and re-lays out the tiles. A missing surface is only
	/// created with agy, with no layout and no repaint, and a surface whose acl/acm already match
	/// the size is left alone.
	/// </summary>
	private void RebuildSurface()
	{
		int tileWidth = 0;
		int tileHeight = 0;
		if (surface == null)
		{
			surface = Surface.agy(9u, GetWidth(), GetHeight());
			return;
		}
		if (surface.acl() == GetWidth() && surface.acm() == GetHeight())
		{
			return;
		}
		// With tiles loaded, the surface is resized and u3 recomputes the cell size (tileWidth,
		// tileHeight) and all eight offsets.
		if (tiles[0] != null)
		{
			surface.N1(9u, GetWidth(), GetHeight(), surfaceKey);
			if (!tiles[0].u3(surface.acl(), surface.acm(), out tileWidth, out tileHeight, out column0, out column1, out column2, out column3, out row0, out row1, out row2, out row3, false))
			{
				throw new LimitFault();
			}
			// Case where the displayed buffers are the originals themselves, for example 32x32
			// tiles in 32x32 cells; if the new cells are 24x24, separate scaled buffers must now
			// be produced.
			if (scaledTiles[0] == tiles[0])
			{
				if (tiles[0].acl() != tileWidth || tiles[0].acm() != tileHeight)
				{
					for (int index = 0; index < tiles.Length; index++)
					{
						if (spareTiles[index] != null)
						{
							// A spare buffer is reused by rendering into it with E1, and its slot
							// is cleared so it is not owned twice.
							scaledTiles[index] = spareTiles[index];
							spareTiles[index] = null;
							if (!tiles[index].E1(7u, scaledTiles[index] as Surface, tileWidth, tileHeight))
							{
								throw new LimitFault();
							}
						}
						else
						{
							// Without a spare, r1 supplies a new buffer; a null result throws
							// LimitFault.
							scaledTiles[index] = tiles[index].r1(7u, tileWidth, tileHeight);
							if (scaledTiles[index] == null)
							{
								throw new LimitFault();
							}
						}
					}
				}
				// X2 receives all twelve buffers, and the selection mark is drawn again
				// afterwards.
				surface.X2(scaledTiles[0], scaledTiles[1], scaledTiles[2], scaledTiles[3], scaledTiles[4], scaledTiles[5], scaledTiles[6], scaledTiles[7], scaledTiles[8], scaledTiles[9], scaledTiles[10], scaledTiles[11], true, surfaceKey);
				if (selectedIndex >= 0 && selectedIndex <= 11)
				{
					ToggleSelectionHighlight();
				}
				isDirty = true;
				if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
				{
					(host as ControlHost).L1(this, false);
				}
			}
			else
			{
				// Case where separate scaled buffers are already displayed; nothing is re-rendered
				// if they already match the new cell size.
				if (tileWidth != scaledTiles[0].acl() || tileHeight != scaledTiles[0].acm())
				{
					// If the originals now fit the cells exactly, they are displayed directly and
					// the scaled buffers are parked in spareTiles for later reuse.
					if (tiles[0].acl() == tileWidth && tiles[0].acm() == tileHeight)
					{
						for (int i = 0; i < tiles.Length; i++)
						{
							spareTiles[i] = scaledTiles[i];
							scaledTiles[i] = tiles[i];
						}
					}
					else
					{
						// Otherwise the existing scaled buffers are rendered again at the new cell
						// size.
						for (int j = 0; j < tiles.Length; j++)
						{
							if (!tiles[j].E1(7u, scaledTiles[j] as Surface, tileWidth, tileHeight))
							{
								throw new LimitFault();
							}
						}
					}
				}
				surface.X2(scaledTiles[0], scaledTiles[1], scaledTiles[2], scaledTiles[3], scaledTiles[4], scaledTiles[5], scaledTiles[6], scaledTiles[7], scaledTiles[8], scaledTiles[9], scaledTiles[10], scaledTiles[11], true, surfaceKey);
				if (selectedIndex >= 0 && selectedIndex <= 11)
				{
					ToggleSelectionHighlight();
				}
				isDirty = true;
				if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
				{
					(host as ControlHost).L1(this, false);
				}
			}
		}
		else
		{
			// With no tiles loaded, only the surface is resized.
			surface.N1(9u, GetWidth(), GetHeight(), surfaceKey);
			isDirty = true;
			if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
			{
				(host as ControlHost).L1(this, false);
			}
		}
	}

	public int GetWidth()
	{
		return size.Width;
	}

	public int GetHeight()
	{
		return size.Height;
	}

	public bool IsVisible()
	{
		return isVisible;
	}

	/// <summary>
	/// The condition re-checks isVisible after setting it, which matches the other setters.
	/// </summary>
	public void Show()
	{
		if (!isVisible)
		{
			isVisible = true;
			isDirty = true;
			if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
			{
				(host as ControlHost).L1(this, false);
			}
		}
	}

	public void Hide()
	{
		if (isVisible)
		{
			isVisible = false;
			isDirty = true;
			// isVisible is not tested here because it has just become false; the repaint is still
			// requested so that the area the grid occupied is redrawn.
			if (updateDepth == 0 && IsHostVisible() && !isInitializing)
			{
				(host as ControlHost).L1(this, false);
			}
		}
	}

	/// <summary>
	/// Flips visibility through Show or Hide so their repaint logic runs.
	/// </summary>
	public void ToggleVisible()
	{
		if (!isVisible)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	public void SetVisible(bool visible)
	{
		if (visible)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	public bool IsHostActive()
	{
		return ((IHostContainer)host).IsHostActive();
	}

	public bool IsHostVisible()
	{
		return ((IHostContainer)host).IsHostVisible();
	}

	public bool IsEnabled()
	{
		return isEnabled;
	}

	public void Enable()
	{
		if (!isEnabled)
		{
			isEnabled = true;
			isDirty = true;
			if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
			{
				(host as ControlHost).L1(this, false);
			}
		}
	}

	public void Disable()
	{
		if (isEnabled)
		{
			isEnabled = false;
			isDirty = true;
			if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
			{
				(host as ControlHost).L1(this, false);
			}
		}
	}

	public void ToggleEnabled()
	{
		if (!isEnabled)
		{
			Enable();
		}
		else
		{
			Disable();
		}
	}

	public void SetEnabled(bool enabled)
	{
		if (enabled)
		{
			Enable();
		}
		else
		{
			Disable();
		}
	}

	/// <summary>
	/// A point inside the bounds still counts as outside while the grid or its host is hidden.
	/// </summary>
	internal bool ContainsPoint(System.Drawing.Point point)
	{
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsVisible() && IsHostVisible())
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Maps a point relative to the grid's top-left corner to a cell and selects it; points in gaps
	/// between cells select nothing. Coordinates outside 0..width-1 or 0..height-1 throw
	/// IndexFault.
	/// </summary>
	private void SelectAt(int x, int y)
	{
		if (x < 0 || x >= GetWidth())
		{
			throw new IndexFault();
		}
		if (y < 0 || y >= GetHeight())
		{
			throw new IndexFault();
		}
		// No tiles means no cell geometry, so input is ignored.
		if (scaledTiles[0] == null)
		{
			return;
		}
		if (row3 == 0)
		{
			// Columns are tested from the rightmost down, so the first offset not greater than x
			// picks the column. For example, with offsets 0,20,40,60, rows 0,20,40 and 18x18
			// cells, x=45,y=25 selects column2,row1 after checking 45<58 and 25<38, which gives
			// index 6.
			if (x >= column3)
			{
				if (y >= row2)
				{
					if (x < column3 + scaledTiles[0].acl() && y < row2 + scaledTiles[0].acm())
					{
						SetSelectedIndex(11);
					}
				}
				else if (y >= row1)
				{
					if (x < column3 + scaledTiles[0].acl() && y < row1 + scaledTiles[0].acm())
					{
						SetSelectedIndex(7);
					}
				}
				else if (y >= row0 && x < column3 + scaledTiles[0].acl() && y < row0 + scaledTiles[0].acm())
				{
					SetSelectedIndex(3);
				}
			}
			else if (x >= column2)
			{
				if (y >= row2)
				{
					if (x < column2 + scaledTiles[0].acl() && y < row2 + scaledTiles[0].acm())
					{
						SetSelectedIndex(10);
					}
				}
				else if (y >= row1)
				{
					if (x < column2 + scaledTiles[0].acl() && y < row1 + scaledTiles[0].acm())
					{
						SetSelectedIndex(6);
					}
				}
				else if (y >= row0 && x < column2 + scaledTiles[0].acl() && y < row0 + scaledTiles[0].acm())
				{
					SetSelectedIndex(2);
				}
			}
			else if (x >= column1)
			{
				if (y >= row2)
				{
					if (x < column1 + scaledTiles[0].acl() && y < row2 + scaledTiles[0].acm())
					{
						SetSelectedIndex(9);
					}
				}
				else if (y >= row1)
				{
					if (x < column1 + scaledTiles[0].acl() && y < row1 + scaledTiles[0].acm())
					{
						SetSelectedIndex(5);
					}
				}
				else if (y >= row0 && x < column1 + scaledTiles[0].acl() && y < row0 + scaledTiles[0].acm())
				{
					SetSelectedIndex(1);
				}
			}
			else if (x >= column0)
			{
				if (y >= row2)
				{
					if (x < column0 + scaledTiles[0].acl() && y < row2 + scaledTiles[0].acm())
					{
						SetSelectedIndex(8);
					}
				}
				else if (y >= row1)
				{
					if (x < column0 + scaledTiles[0].acl() && y < row1 + scaledTiles[0].acm())
					{
						SetSelectedIndex(4);
					}
				}
				else if (y >= row0 && x < column0 + scaledTiles[0].acl() && y < row0 + scaledTiles[0].acm())
				{
					SetSelectedIndex(0);
				}
			}
		}
		else if (x >= column2)
		{
			// Three-column layout: the same descending test over column2..column0 and row3..row0,
			// giving index = row*3 + column.
			if (y >= row3)
			{
				if (x < column2 + scaledTiles[0].acl() && y < row3 + scaledTiles[0].acm())
				{
					SetSelectedIndex(11);
				}
			}
			else if (y >= row2)
			{
				if (x < column2 + scaledTiles[0].acl() && y < row2 + scaledTiles[0].acm())
				{
					SetSelectedIndex(8);
				}
			}
			else if (y >= row1)
			{
				if (x < column2 + scaledTiles[0].acl() && y < row1 + scaledTiles[0].acm())
				{
					SetSelectedIndex(5);
				}
			}
			else if (y >= row0 && x < column2 + scaledTiles[0].acl() && y < row0 + scaledTiles[0].acm())
			{
				SetSelectedIndex(2);
			}
		}
		else if (x >= column1)
		{
			if (y >= row3)
			{
				if (x < column1 + scaledTiles[0].acl() && y < row3 + scaledTiles[0].acm())
				{
					SetSelectedIndex(10);
				}
			}
			else if (y >= row2)
			{
				if (x < column1 + scaledTiles[0].acl() && y < row2 + scaledTiles[0].acm())
				{
					SetSelectedIndex(7);
				}
			}
			else if (y >= row1)
			{
				if (x < column1 + scaledTiles[0].acl() && y < row1 + scaledTiles[0].acm())
				{
					SetSelectedIndex(4);
				}
			}
			else if (y >= row0 && x < column1 + scaledTiles[0].acl() && y < row0 + scaledTiles[0].acm())
			{
				SetSelectedIndex(1);
			}
		}
		else if (x >= column0)
		{
			if (y >= row3)
			{
				if (x < column0 + scaledTiles[0].acl() && y < row3 + scaledTiles[0].acm())
				{
					SetSelectedIndex(9);
				}
			}
			else if (y >= row2)
			{
				if (x < column0 + scaledTiles[0].acl() && y < row2 + scaledTiles[0].acm())
				{
					SetSelectedIndex(6);
				}
			}
			else if (y >= row1)
			{
				if (x < column0 + scaledTiles[0].acl() && y < row1 + scaledTiles[0].acm())
				{
					SetSelectedIndex(3);
				}
			}
			else if (y >= row0 && x < column0 + scaledTiles[0].acl() && y < row0 + scaledTiles[0].acm())
			{
				SetSelectedIndex(0);
			}
		}
	}

	/// <summary>
	/// Returns true whenever the point is over the visible grid, even when it is disabled, blocked
	/// by a cursor override or lands in a gap, so the click counts as handled.
	/// </summary>
	public bool HandleMouseDown(System.Drawing.Point point)
	{
		int offsetX = 0;
		int offsetY = 0;
		bool handled = false;
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsVisible() && IsHostVisible())
			{
				// Selection changes only when the grid is enabled, the host is active, and there
				// is no cursor override unless ignoreCursorOverride is set.
				if (IsEnabled() && IsHostActive() && (cursorOverrideDepth == 0 || ignoreCursorOverride))
				{
					if (dispatchEnabled && GetHost() != null && dispatcher == null)
					{
						dispatcher = ClickDispatcher.M((IHostContainer)host);
					}
					// The host's click dispatch runs before the selection changes, so it precedes
					// J3 and the change callback.
					if (dispatchEnabled)
					{
						ClickDispatcher.L(host, out handled);
					}
					// Converts host coordinates to grid-relative ones; Contains guarantees that
					// they lie within SelectAt's accepted range.
					offsetX = point.X - GetLocation().X;
					offsetY = point.Y - GetLocation().Y;
					SelectAt(offsetX, offsetY);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// No button state is checked, so any move over an enabled grid selects the cell under the
	/// pointer; apart from the dispatcher step, the rules match HandleMouseDown.
	/// </summary>
	public bool HandleMouseMove(System.Drawing.Point point)
	{
		int offsetX = 0;
		int offsetY = 0;
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsVisible() && IsHostVisible())
			{
				if (IsEnabled() && IsHostActive() && (cursorOverrideDepth == 0 || ignoreCursorOverride))
				{
					offsetX = point.X - GetLocation().X;
					offsetY = point.Y - GetLocation().Y;
					SelectAt(offsetX, offsetY);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Draws only when updates are not suspended, the grid and host are visible, and the clip
	/// rectangle touches the grid's bounds.
	/// </summary>
	public void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
	{
		if (updateDepth == 0 && IsVisible() && IsHostVisible() && clip.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(location.X, location.Y), size)))
		{
			Render(graphics, clip);
		}
	}

	/// <summary>
	/// Clears isDirty, then draws the surface at the grid's location with x4; a Graphics of null
	/// still clears isDirty but draws nothing.
	/// </summary>
	private void Render(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
	{
		if (updateDepth == 0 && IsVisible() && IsHostVisible())
		{
			isDirty = false;
			if (graphics != null)
			{
				if (surface == null)
				{
					// The first paint creates a surface through RebuildSurface's agy path, without
					// any tile layout.
					RebuildSurface();
				}
				surface.x4(graphics, GetLocation().X, GetLocation().Y);
			}
		}
	}

	/// <summary>
	/// Loads buffers made with o1(7u) from the caller's array, so the caller's own buffers are
	/// never given to ReplaceTiles.
	/// </summary>
	internal void SetTiles(PixelBuffer[] source)
	{
		PixelBuffer[] copies = null;
		bool invalid = false;
		bool allSame = true;
		// A wrong array length throws. Any null entry, or any entry whose acl/acm differ from
		// source[0]'s, makes the input invalid, and invalid input clears the loaded tiles.
		if (source != null)
		{
			if (source.Length != tiles.Length)
			{
				throw new IndexFault();
			}
			invalid = false;
			for (int i = 0; i < tiles.Length; i++)
			{
				if (source[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (source[0].acl() != source[i].acl() || source[0].acm() != source[i].acm()))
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
			if (tiles[0] != null)
			{
				ReplaceTiles(null);
			}
			return;
		}
		// When adr accepts every loaded tile against the matching source entry, nothing changes.
		if (tiles[0] != null)
		{
			allSame = true;
			for (int j = 0; j < tiles.Length; j++)
			{
				if (!tiles[j].adr(source[j]))
				{
					allSame = false;
					break;
				}
			}
			if (allSame)
			{
				return;
			}
			// If o1 returns null for any entry, the copies made so far are disposed, and
			// ReplaceTiles receives null, which clears the grid.
			copies = new PixelBuffer[tiles.Length];
			for (int k = 0; k < tiles.Length; k++)
			{
				copies[k] = source[k].o1(7u);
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
			ReplaceTiles(copies);
			return;
		}
		// Same copying as above, for a grid with no tiles loaded yet.
		copies = new PixelBuffer[tiles.Length];
		for (int m = 0; m < tiles.Length; m++)
		{
			copies[m] = source[m].o1(7u);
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
		ReplaceTiles(copies);
	}

	/// <summary>
	/// Takes ownership of every entry in source: each entry is either stored or disposed, and its
	/// slot is set to null either way. Passing null, or a set with a null entry or mismatched
	/// acl/acm, unloads all tiles.
	/// </summary>
	internal void ReplaceTiles(PixelBuffer[] source)
	{
		int tileWidth = 0;
		int tileHeight = 0;
		bool hadTiles = false;
		bool invalid = false;
		bool allSame = true;
		bool keepLayout = false;
		if (source != null)
		{
			if (source.Length != tiles.Length)
			{
				throw new IndexFault();
			}
			invalid = false;
			for (int i = 0; i < tiles.Length; i++)
			{
				if (source[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (source[0].acl() != source[i].acl() || source[0].acm() != source[i].acm()))
				{
					invalid = true;
					break;
				}
			}
			// Entries of an invalid set are disposed here, so the caller must not use them
			// afterwards.
			if (invalid)
			{
				for (int j = 0; j < tiles.Length; j++)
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
			invalid = true;
		}
		// Makes sure the surface exists, because u3, X2 and adn below all read or write it.
		if (surface == null)
		{
			RebuildSurface();
		}
		// When tiles are already loaded, each new entry that adr accepts against the old one is
		// dropped, and the old tile stays.
		if (tiles[0] != null)
		{
			hadTiles = true;
			if (!invalid)
			{
				allSame = true;
				for (int k = 0; k < tiles.Length; k++)
				{
					if (!tiles[k].adr(source[k]))
					{
						allSame = false;
						continue;
					}
					source[k].Dispose();
					source[k] = null;
					keepLayout = true;
				}
				// If every entry matched, all of source has already been disposed and nothing
				// needs redrawing.
				if (allSame)
				{
					return;
				}
			}
			// Either nothing matched or the input is invalid: all old tiles are disposed, and
			// separate scaled buffers move to spareTiles.
			if (!keepLayout)
			{
				// If the new tiles have the same acl/acm as the old ones, the current cell size
				// and offsets are kept and u3 is skipped. For example, old 32x32 tiles shown as
				// 24x24 keep tileWidth=tileHeight=24.
				if (!invalid && tiles[0].acl() == source[0].acl() && tiles[0].acm() == source[0].acm())
				{
					keepLayout = true;
					tileWidth = scaledTiles[0].acl();
					tileHeight = scaledTiles[0].acm();
				}
				for (int l = 0; l < tiles.Length; l++)
				{
					if (scaledTiles[l] == tiles[l])
					{
						scaledTiles[l] = null;
					}
					else
					{
						spareTiles[l] = scaledTiles[l];
						scaledTiles[l] = null;
					}
					tiles[l].Dispose();
					tiles[l] = null;
				}
			}
			else
			{
				// Some tiles matched: the layout stays, and only the slots that still hold a new
				// entry are freed for replacement.
				tileWidth = scaledTiles[0].acl();
				tileHeight = scaledTiles[0].acm();
				for (int m = 0; m < tiles.Length; m++)
				{
					if (source[m] == null)
					{
						continue;
					}
					if (scaledTiles[m] == tiles[m])
					{
						scaledTiles[m] = null;
					}
					else
					{
						spareTiles[m] = scaledTiles[m];
						scaledTiles[m] = null;
					}
					tiles[m].Dispose();
					tiles[m] = null;
				}
			}
		}
		else
		{
			// Nothing was loaded and nothing valid was given, so there is nothing to draw or
			// repaint.
			if (invalid)
			{
				return;
			}
			hadTiles = false;
		}
		if (!invalid)
		{
			// Only a fresh layout calls u3, and it computes the cell size from the surface's
			// current acl/acm.
			if (!keepLayout && !source[0].u3(surface.acl(), surface.acm(), out tileWidth, out tileHeight, out column0, out column1, out column2, out column3, out row0, out row1, out row2, out row3, false))
			{
				throw new LimitFault();
			}
			for (int n = 0; n < tiles.Length; n++)
			{
				if (source[n] == null)
				{
					continue;
				}
				tiles[n] = source[n];
				source[n] = null;
				// A tile that already fits the cell is displayed directly; otherwise a spare is
				// re-rendered with E1, or r1 allocates a new buffer.
				if (tiles[n].acl() == tileWidth && tiles[n].acm() == tileHeight)
				{
					scaledTiles[n] = tiles[n];
				}
				else if (spareTiles[n] != null)
				{
					scaledTiles[n] = spareTiles[n];
					spareTiles[n] = null;
					if (!tiles[n].E1(7u, scaledTiles[n] as Surface, tileWidth, tileHeight))
					{
						throw new LimitFault();
					}
				}
				else
				{
					scaledTiles[n] = tiles[n].r1(7u, tileWidth, tileHeight);
					if (scaledTiles[n] == null)
					{
						throw new LimitFault();
					}
				}
			}
			// X2 gets true only when tiles were loaded before and the layout was recomputed; a
			// first load or a kept layout passes false.
			if (hadTiles && !keepLayout)
			{
				surface.X2(scaledTiles[0], scaledTiles[1], scaledTiles[2], scaledTiles[3], scaledTiles[4], scaledTiles[5], scaledTiles[6], scaledTiles[7], scaledTiles[8], scaledTiles[9], scaledTiles[10], scaledTiles[11], true, surfaceKey);
			}
			else
			{
				surface.X2(scaledTiles[0], scaledTiles[1], scaledTiles[2], scaledTiles[3], scaledTiles[4], scaledTiles[5], scaledTiles[6], scaledTiles[7], scaledTiles[8], scaledTiles[9], scaledTiles[10], scaledTiles[11], false, surfaceKey);
			}
			if (selectedIndex >= 0 && selectedIndex <= 11)
			{
				ToggleSelectionHighlight();
			}
		}
		else
		{
			// With no tiles left, adn is called over the full grid size.
			surface.adn(GetWidth(), GetHeight(), true, surfaceKey);
		}
		isDirty = true;
		if (updateDepth == 0 && isVisible && IsHostVisible() && !isInitializing)
		{
			(host as ControlHost).L1(this, false);
		}
	}

	/// <summary>
	/// Uses tiles[0] as the marker, which ReplaceTiles sets or clears together with the rest of the
	/// set.
	/// </summary>
	internal bool HasTiles()
	{
		if (tiles[0] != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Calls nest; repaints and surface rebuilds are deferred until the matching EndUpdate brings
	/// the count back to 0.
	/// </summary>
	public void BeginUpdate()
	{
		updateDepth++;
	}

	/// <summary>
	/// More EndUpdate than BeginUpdate calls throw LimitFault.
	/// </summary>
	public void EndUpdate()
	{
		updateDepth--;
		if (updateDepth < 0)
		{
			throw new LimitFault();
		}
		// Only the outermost EndUpdate, after the constructor has finished and with pending
		// changes, does any work.
		if (updateDepth == 0 && isDirty && !isInitializing)
		{
			// A size mismatch goes through RebuildSurface, which requests its own repaint, except
			// when it only creates a missing surface.
			if (surface == null || surface.acl() != GetWidth() || surface.acm() != GetHeight())
			{
				RebuildSurface();
			}
			else if (isVisible && IsHostVisible())
			{
				(host as ControlHost).L1(this, false);
			}
		}
	}

	/// <summary>
	/// The grid cannot hold children, so every call throws.
	/// </summary>
	public void AddToParent(IHostContainer child)
	{
		throw new LimitFault();
	}

	public void SetBackColor(System.Drawing.Color color)
	{
	}

	/// <summary>
	/// Reports the BeginUpdate nesting depth.
	/// </summary>
	public int GetSuspendCount()
	{
		return updateDepth;
	}

	/// <summary>
	/// True only when location is (0,0); IsAtOriginCheck below does the same.
	/// </summary>
	public bool IsAtOrigin()
	{
		System.Drawing.Point point = GetLocation();
		if (point.X == 0 && GetLocation().Y == 0)
		{
			return true;
		}
		return false;
	}

	public bool IsAtOriginCheck()
	{
		System.Drawing.Point point = GetLocation();
		if (point.X == 0 && GetLocation().Y == 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only the outermost call saves the current cursor and switches to BlankCursor; nested calls
	/// only count.
	/// </summary>
	public void BeginCursorOverride()
	{
		cursorOverrideDepth++;
		if (cursorOverrideDepth == 1)
		{
			savedCursor = currentCursor;
			currentCursor = ProgramHost.BlankCursor;
		}
	}

	/// <summary>
	/// Unbalanced calls throw; the saved cursor comes back only when the count reaches 0.
	/// </summary>
	public void EndCursorOverride()
	{
		cursorOverrideDepth--;
		if (cursorOverrideDepth < 0)
		{
			throw new LimitFault();
		}
		if (cursorOverrideDepth == 0)
		{
			currentCursor = savedCursor;
		}
	}

	/// <summary>
	/// During an override, this reports the cursor that will be restored rather than BlankCursor.
	/// </summary>
	public System.Windows.Forms.Cursor GetCursor()
	{
		if (currentCursor == ProgramHost.BlankCursor)
		{
			return savedCursor;
		}
		return currentCursor;
	}

	/// <summary>
	/// Null and BlankCursor are refused. During an override, the new cursor is stored as the one to
	/// restore, so it takes effect when the override ends.
	/// </summary>
	public void SetCursor(System.Windows.Forms.Cursor cursor)
	{
		if (cursor == null)
		{
			throw new IndexFault();
		}
		if (cursor == ProgramHost.BlankCursor)
		{
			throw new IndexFault();
		}
		if (currentCursor == ProgramHost.BlankCursor)
		{
			savedCursor = cursor;
		}
		else
		{
			currentCursor = cursor;
		}
	}

	public int GetLockDepth()
	{
		return cursorOverrideDepth;
	}

	/// <summary>
	/// Starts the registry with 1024 empty slots before any grid registers.
	/// </summary>
	static TileGrid()
	{
		registryLock = new SpinLock();
		registry = new TileGrid[1024];
		for (int i = 0; i < registry.Length; i++)
		{
			registry[i] = null;
		}
	}

	/// <summary>
	/// Called with the grid after a selection change, once a dispatcher exists.
	/// </summary>
	public delegate void ChangeHandler(TileGrid grid);
}
