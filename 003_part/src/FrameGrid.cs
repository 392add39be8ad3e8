/*
 * Shows a grid of twenty equally sized image frames inside a host control, keeps one cell
 * selected, and turns pointer hits into cell selections. Frames arrive through SetFrames, which
 * makes its own copies and hands them to ReplaceFrames. ReplaceFrames and RebuildSurface work out
 * the cell size and the column and row offsets, keep one image per cell at that size, and pass all
 * twenty to the pooled surface that Draw paints. Changes set dirty and, unless held off by the
 * Show/Arrange counter, call the host's IClickable.SetHitTarget. A second counter, Update/Repaint,
 * shows the wait cursor and blocks selection while busy, and every constructed grid is added to a
 * shared static registry.
 */
using System;

internal sealed class FrameGrid : ControlBase, IPointerTarget, IControlElement
{
	public const uint DefaultFlags = 0u;

	/// <summary>
	/// Found once through CollapsiblePanel.FindOwningPanel and then cached, and only when
	/// attachToPanel is set.
	/// </summary>
	private CollapsiblePanel owningPanel;

	private bool acceptWhileBusy;

	private bool dirty;

	/// <summary>
	/// Raised by Update and lowered by Repaint. While it is above zero, pointer hits select nothing
	/// unless acceptWhileBusy is set.
	/// </summary>
	private int busyCount;

	private StateChangedHandler stateChanged;

	private PooledBitmap surface;

	private uint format;

	private System.Windows.Forms.Control host;

	/// <summary>
	/// Nesting depth of Show/Arrange pairs. Painting and host hit-target calls happen only when it
	/// is zero.
	/// </summary>
	private int suspendCount;

	/// <summary>
	/// Left offsets of the grid columns. They are passed by ref to TryDispatchTwelveRefsPlain and
	/// only the first four are used when row4 is non-zero.
	/// </summary>
	private int col0;

	private int col1;

	private int col2;

	private int col3;

	private int col4;

	/// <summary>
	/// Top offsets of the grid rows. A non-zero row4 switches the layout from 5 columns by 4 rows
	/// to 4 columns by 5 rows.
	/// </summary>
	private int row0;

	private int row1;

	private int row2;

	private int row3;

	private int row4;

	/// <summary>
	/// Starts at 0, so cell 0 counts as selected before any call. It becomes -1 only after a
	/// deselect.
	/// </summary>
	private int selectedIndex;

	private bool allowDeselect;

	private static CriticalLock registryLock;

	/// <summary>
	/// Shared by all instances and guarded by registryLock. Unused slots are null.
	/// </summary>
	private static FrameGrid[] registry;

	private bool attachToPanel = true;

	private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;

	private System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursors.Default;

	/// <summary>
	/// Stays true for the whole constructor, so none of the setters it calls reach the host and its
	/// closing Arrange does not build the surface.
	/// </summary>
	private bool initializing = true;

	/// <summary>
	/// Set by Deactivate and cleared by Reset. Painting, ContainsPoint and IsHit all require it to
	/// be true.
	/// </summary>
	private bool pressed = true;

	private System.Drawing.Size size = default(System.Drawing.Size);

	/// <summary>
	/// Set by BeginDrag and cleared by EndDrag. When false, pointer hits are still reported but
	/// select no cell.
	/// </summary>
	private bool dragging = true;

	/// <summary>
	/// Each of these three arrays has one slot per cell. frames holds the images as supplied, and
	/// scaledFrames holds what is drawn at the current cell size; a slot may be the same object as
	/// in frames. spareFrames keeps earlier scaled buffers so they can be drawn into again instead
	/// of created anew.
	/// </summary>
	private PixelBuffer[] frames = new PixelBuffer[20];

	private PixelBuffer[] scaledFrames = new PixelBuffer[20];

	private PixelBuffer[] spareFrames = new PixelBuffer[20];

	private System.Drawing.Point location = default(System.Drawing.Point);

	static FrameGrid()
	{
		// Starts with 1024 registry slots. Register grows the array in steps of 1024.
		registryLock = new CriticalLock();
		registry = new FrameGrid[1024];
		for (int i = 0; i < registry.Length; i++)
		{
			registry[i] = null;
		}
	}

	internal static FrameGrid Create(IControlElement owner, uint pixelFormat, System.Drawing.Point initialLocation, System.Drawing.Size initialSize)
	{
		return Create(owner, pixelFormat, initialLocation, initialSize, null, true, true, true);
	}

	internal static FrameGrid Create(IControlElement owner, uint pixelFormat, System.Drawing.Point initialLocation, System.Drawing.Size initialSize, StateChangedHandler handler)
	{
		return Create(owner, pixelFormat, initialLocation, initialSize, handler, true, true, true);
	}

	internal static FrameGrid Create(IControlElement owner, uint pixelFormat, System.Drawing.Point initialLocation, System.Drawing.Size initialSize, StateChangedHandler handler, bool visible)
	{
		return Create(owner, pixelFormat, initialLocation, initialSize, handler, visible, true, true);
	}

	internal static FrameGrid Create(IControlElement owner, uint pixelFormat, System.Drawing.Point initialLocation, System.Drawing.Size initialSize, StateChangedHandler handler, bool visible, bool enabled)
	{
		return Create(owner, pixelFormat, initialLocation, initialSize, handler, visible, enabled, true);
	}

	/// <summary>
	/// Every shorter overload sends true for each flag it omits. A null owner throws. Once the grid
	/// is built, it is passed to owner.SetParent.
	/// </summary>
	internal static FrameGrid Create(IControlElement owner, uint pixelFormat, System.Drawing.Point initialLocation, System.Drawing.Size initialSize, StateChangedHandler handler, bool visible, bool enabled, bool attach)
	{
		FrameGrid grid = null;
		if (owner == null)
		{
			throw new InvalidArgumentException();
		}
		grid = new FrameGrid(owner, pixelFormat, initialLocation, initialSize, handler, visible, enabled, attach);
		owner.SetParent(grid);
		return grid;
	}

	/// <summary>
	/// The owner is cast to System.Windows.Forms.Control, so any other type throws here. Hit-target
	/// calls later also need it to implement IClickable. Show at the start and Arrange at the end
	/// bracket the setup. Size is first set to 1x1, so SetSize only changes it when the requested
	/// size differs from that.
	/// </summary>
	private FrameGrid(IControlElement owner, uint pixelFormat, System.Drawing.Point initialLocation, System.Drawing.Size initialSize, StateChangedHandler handler, bool visible, bool enabled, bool attach)
	{
		Show();
		stateChanged = handler;
		host = (System.Windows.Forms.Control)owner;
		format = pixelFormat;
		attachToPanel = attach;
		size = new System.Drawing.Size(1, 1);
		SetLocation(initialLocation);
		SetSize(initialSize);
		SetVisible(visible);
		SetEnabled(enabled);
		Arrange();
		Register(this);
		initializing = false;
	}

	private static void Register(FrameGrid grid)
	{
		// Spins on TryEnter until the lock is held. Any exception in the body, including the one
		// from the duplicate check, lands in the catch, which releases the lock and rethrows
		// nothing, so that grid stays unregistered.
		int lockTaken = 0;
		FrameGrid[] previous = null;
		if (grid == null)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			do
			{
				registryLock.TryEnter(ref lockTaken);
			}
			while (lockTaken == 0);
			for (int i = 0; i < registry.Length; i++)
			{
				if (registry[i] == grid)
				{
					throw new InvalidStateException();
				}
			}
			for (int i = 0; i < registry.Length; i++)
			{
				if (registry[i] == null)
				{
					registry[i] = grid;
					registryLock.Exit(lockTaken);
					return;
				}
			}
			// Every slot is full. Entries are copied into an array 1024 slots longer and the new
			// grid goes into the first new slot, for example index 1024 when growing from 1024 to
			// 2048.
			previous = registry;
			registry = new FrameGrid[previous.Length + 1024];
			for (int j = 0; j < previous.Length; j++)
			{
				registry[j] = previous[j];
				previous[j] = null;
			}
			registry[previous.Length] = grid;
			for (int k = previous.Length + 1; k < registry.Length; k++)
			{
				registry[k] = null;
			}
			previous = null;
			registryLock.Exit(lockTaken);
		}
		catch (Exception)
		{
			if (lockTaken != 0)
			{
				registryLock.Exit(lockTaken);
			}
		}
	}

	public System.Drawing.Point Location()
	{
		return location;
	}

	/// <summary>
	/// Indexes 20 and above throw, an empty slot gives null, and otherwise the result of
	/// Desaturate(15u) on the stored frame is returned rather than the stored object itself.
	/// </summary>
	internal PixelBuffer GetFrame(uint index)
	{
		if (index >= frames.Length)
		{
			throw new InvalidArgumentException();
		}
		if (frames[(int)index] == null)
		{
			return null;
		}
		return frames[(int)index].Desaturate(15u);
	}

	public System.Drawing.Size ElementSize()
	{
		return size;
	}

	internal int GetSelectedIndex()
	{
		return selectedIndex;
	}

	/// <summary>
	/// Runs after every selection change. Only when an owning panel is found does it count the
	/// entry, invoke the stateChanged handler and activate the host's section.
	/// </summary>
	private void NotifySelectionChanged()
	{
		if (attachToPanel && GetHostControl() != null && owningPanel == null)
		{
			owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
		}
		if (owningPanel != null)
		{
			owningPanel.CountPopupEntry();
			if (stateChanged != null)
			{
				stateChanged(this);
			}
			TitledStackPanel.ActivateSection((IControlElement)host);
		}
	}

	/// <summary>
	/// Needs surface and scaledFrames[0] to be set. The index maps row-major onto the current
	/// layout: index 13 gives column 3, row 2 with 5 columns, and column 1, row 3 with 4 columns.
	/// </summary>
	private void HighlightSelection()
	{
		bool result = false;
		int columnCount = row4 == 0 ? 5 : 4;
		int[] columns = { col0, col1, col2, col3, col4 };
		int[] rows = { row0, row1, row2, row3, row4 };
		if (selectedIndex < 0 || selectedIndex > 19)
		{
			throw new InvalidStateException();
		}
		int column = selectedIndex % columnCount;
		int row = selectedIndex / columnCount;
		if (!surface.TryInvokeFiveIntsRefBool(columns[column], rows[row], scaledFrames[0].GetOriginX(), scaledFrames[0].GetOriginY(), 2, ref result))
		{
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Valid indexes are 0 to 19, and choosing the current index does nothing. HighlightSelection
	/// runs for the old index before selectedIndex changes and then for the new one. An
	/// out-of-range index throws unless allowDeselect is set, in which case the old cell goes
	/// through HighlightSelection and the selection becomes -1.
	/// </summary>
	internal void SelectCell(int index)
	{
		if (index >= 0 && index <= 19)
		{
			if (index != selectedIndex)
			{
				if (scaledFrames[0] != null && selectedIndex >= 0 && selectedIndex <= 19)
				{
					HighlightSelection();
				}
				selectedIndex = index;
				if (scaledFrames[0] != null)
				{
					HighlightSelection();
					dirty = true;
					if (suspendCount == 0 && pressed && IsActive() && !initializing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
				}
				NotifySelectionChanged();
			}
			return;
		}
		if (!allowDeselect)
		{
			throw new InvalidArgumentException();
		}
		if (scaledFrames[0] != null && selectedIndex >= 0 && selectedIndex <= 19)
		{
			HighlightSelection();
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
		selectedIndex = -1;
		NotifySelectionChanged();
	}

	/// <summary>
	/// Moving the grid passes true to SetHitTarget, whereas content-only changes pass false.
	/// </summary>
	public void SetLocation(System.Drawing.Point newLocation)
	{
		location = newLocation;
		dirty = true;
		if (suspendCount == 0 && pressed && IsActive() && !initializing)
		{
			(host as IClickable).SetHitTarget(this, true);
		}
	}

	/// <summary>
	/// Show and Arrange wrap both dimension changes. The inner Arrange calls in SetLeft and SetTop
	/// then return early, and only this outer Arrange rebuilds the surface, once.
	/// </summary>
	public void SetSize(System.Drawing.Size newSize)
	{
		if (newSize.Width == Width() && newSize.Height == Height())
		{
			return;
		}
		Show();
		SetLeft(newSize.Width);
		SetTop(newSize.Height);
		Arrange();
	}

	/// <summary>
	/// Despite its name, this sets the width. Values below 1 throw and an unchanged width does
	/// nothing.
	/// </summary>
	public void SetLeft(int width)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (width != size.Width)
		{
			Show();
			size = new System.Drawing.Size(width, size.Height);
			dirty = true;
			Arrange();
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, true);
			}
		}
	}

	/// <summary>
	/// Sets the height under the same rules as SetLeft.
	/// </summary>
	public void SetTop(int height)
	{
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height != size.Height)
		{
			Show();
			size = new System.Drawing.Size(size.Width, height);
			dirty = true;
			Arrange();
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, true);
			}
		}
	}

	public System.Windows.Forms.Control GetHostControl()
	{
		return host;
	}

	/// <summary>
	/// The first call only creates the surface. Later calls do nothing when the surface already
	/// matches Width() and Height(). Otherwise the surface is resized and, if frames exist, the
	/// layout is recomputed.
	/// </summary>
	private void RebuildSurface()
	{
		int cellWidth = 0;
		int cellHeight = 0;
		if (surface == null)
		{
			surface = PooledBitmap.CreateWithFormat(9u, Width(), Height(), format);
			return;
		}
		if (surface.GetOriginX() == Width() && surface.GetOriginY() == Height())
		{
			return;
		}
		if (frames[0] != null)
		{
			surface.ResizeAndFill(9u, Width(), Height(), format);
			if (!frames[0].TryDispatchTwelveRefsPlain(surface.GetOriginX(), surface.GetOriginY(), ref cellWidth, ref cellHeight, ref col0, ref col1, ref col2, ref col3, ref col4, ref row0, ref row1, ref row2, ref row3, ref row4, false))
			{
				throw new InvalidStateException();
			}
			// Slot 0 being shared means frames were drawn unscaled. If the new cell size differs,
			// each slot gets a scaled image, redrawn into a spare buffer when there is one and
			// made with Contrast otherwise.
			if (scaledFrames[0] == frames[0])
			{
				if (frames[0].GetOriginX() != cellWidth || frames[0].GetOriginY() != cellHeight)
				{
					for (int i = 0; i < frames.Length; i++)
					{
						if (spareFrames[i] != null)
						{
							scaledFrames[i] = spareFrames[i];
							spareFrames[i] = null;
							if (!frames[i].StampMasked(15u, scaledFrames[i] as PooledBitmap, cellWidth, cellHeight))
							{
								throw new InvalidStateException();
							}
							continue;
						}
						scaledFrames[i] = frames[i].Contrast(15u, cellWidth, cellHeight);
						if (scaledFrames[i] == null)
						{
							throw new InvalidStateException();
						}
					}
				}
			}
			else if (cellWidth != scaledFrames[0].GetOriginX() || cellHeight != scaledFrames[0].GetOriginY())
			{
				// The new cell size equals the original frame size again, so the scaled buffers
				// are kept as spares and the frames are drawn directly.
				if (frames[0].GetOriginX() == cellWidth && frames[0].GetOriginY() == cellHeight)
				{
					for (int j = 0; j < frames.Length; j++)
					{
						spareFrames[j] = scaledFrames[j];
						scaledFrames[j] = frames[j];
					}
				}
				else
				{
					for (int k = 0; k < frames.Length; k++)
					{
						if (!frames[k].StampMasked(15u, scaledFrames[k] as PooledBitmap, cellWidth, cellHeight))
						{
							throw new InvalidStateException();
						}
					}
				}
			}
			// Every scaled image goes to the surface. The selection is then highlighted again
			// because the new surface does not yet show it.
			surface.TryInvokeWithTwentyObjects(scaledFrames[0], scaledFrames[1], scaledFrames[2], scaledFrames[3], scaledFrames[4], scaledFrames[5], scaledFrames[6], scaledFrames[7], scaledFrames[8], scaledFrames[9], scaledFrames[10], scaledFrames[11], scaledFrames[12], scaledFrames[13], scaledFrames[14], scaledFrames[15], scaledFrames[16], scaledFrames[17], scaledFrames[18], scaledFrames[19], true, format);
			if (selectedIndex >= 0 && selectedIndex <= 19)
			{
				HighlightSelection();
			}
		}
		else
		{
			surface.ResizeAndFill(9u, Width(), Height(), format);
		}
		dirty = true;
		if (suspendCount == 0 && pressed && IsActive() && !initializing)
		{
			(host as IClickable).SetHitTarget(this, false);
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

	/// <summary>
	/// Reports the pressed flag, which Deactivate sets and Reset clears.
	/// </summary>
	public bool IsPressed()
	{
		return pressed;
	}

	public void Deactivate()
	{
		if (!pressed)
		{
			pressed = true;
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void Reset()
	{
		if (pressed)
		{
			pressed = false;
			dirty = true;
			if (suspendCount == 0 && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	/// <summary>
	/// Flips pressed: when it is false, Deactivate sets it, and otherwise Reset clears it.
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
	/// Passing true goes through Deactivate, which sets pressed, while false goes through Reset,
	/// which clears it.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		if (enabled)
		{
			Deactivate();
		}
		else
		{
			Reset();
		}
	}

	public bool IsEnabled()
	{
		return (host as IControlElement).IsEnabled();
	}

	public bool IsActive()
	{
		return (host as IControlElement).IsActive();
	}

	public bool IsDragging()
	{
		return dragging;
	}

	public void BeginDrag()
	{
		if (!dragging)
		{
			dragging = true;
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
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
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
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
	/// Visibility is stored in the dragging flag: true calls BeginDrag and false calls EndDrag.
	/// </summary>
	public void SetVisible(bool visible)
	{
		if (visible)
		{
			BeginDrag();
		}
		else
		{
			EndDrag();
		}
	}

	/// <summary>
	/// True only when the point lies inside the bounds and the grid is pressed and the host active.
	/// It never changes the selection.
	/// </summary>
	internal bool ContainsPoint(System.Drawing.Point point)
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
	/// Coordinates are relative to the grid, and values outside it throw. The column is the last
	/// one whose offset is at most x. For example, with offsets 0, 40, 80, 120, 160 and x = 95, the
	/// scan stops at column 2. The point must also fall within one cell extent of that offset, such
	/// as 95 &lt; 80 + 36. Gaps and points before the first offset select nothing.
	/// </summary>
	private void SelectCellAt(int x, int y)
	{
		if (x < 0 || x >= Width())
		{
			throw new InvalidArgumentException();
		}
		if (y < 0 || y >= Height())
		{
			throw new InvalidArgumentException();
		}
		if (scaledFrames[0] == null)
		{
			return;
		}
		int columnCount = row4 == 0 ? 5 : 4;
		int rowCount = row4 == 0 ? 4 : 5;
		int[] columns = { col0, col1, col2, col3, col4 };
		int[] rows = { row0, row1, row2, row3, row4 };
		int column = columnCount - 1;
		while (column >= 0 && x < columns[column])
		{
			column--;
		}
		if (column < 0)
		{
			return;
		}
		int row = rowCount - 1;
		while (row >= 0 && y < rows[row])
		{
			row--;
		}
		if (row < 0)
		{
			return;
		}
		if (x < columns[column] + scaledFrames[0].GetOriginX() && y < rows[row] + scaledFrames[0].GetOriginY())
		{
			SelectCell(row * columnCount + column);
		}
	}

	/// <summary>
	/// Returns true for any point inside while pressed and active, even when busy or not dragging
	/// blocks the selection. Only here is activation routed through the owning panel before
	/// selecting.
	/// </summary>
	public bool IsHit(System.Drawing.Point point)
	{
		int localX = 0;
		int localY = 0;
		bool routed = false;
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				if (IsDragging() && IsEnabled() && (busyCount == 0 || acceptWhileBusy))
				{
					if (attachToPanel && GetHostControl() != null && owningPanel == null)
					{
						owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
					}
					if (attachToPanel)
					{
						CollapsiblePanel.RouteActivation(host, ref routed);
					}
					localX = point.X - Location().X;
					localY = point.Y - Location().Y;
					SelectCellAt(localX, localY);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Works like IsHit but skips the panel lookup and activation routing.
	/// </summary>
	public bool IsOver(System.Drawing.Point point)
	{
		int localX = 0;
		int localY = 0;
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				if (IsDragging() && IsEnabled() && (busyCount == 0 || acceptWhileBusy))
				{
					localX = point.X - Location().X;
					localY = point.Y - Location().Y;
					SelectCellAt(localX, localY);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Painting is skipped while suspended, not pressed, host inactive, or when the clip misses the
	/// grid's bounds.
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
			// Clearing dirty here is what lets later changes mark the grid as needing repaint
			// again.
			dirty = false;
			if (graphics != null && surface != null)
			{
				surface.PaintTo(graphics, Location().X, Location().Y);
			}
		}
	}

	/// <summary>
	/// Needs exactly 20 frames; any other length throws. A null array, a null entry, or sizes
	/// differing from frame 0 count as invalid and clear any current frames. If every frame is
	/// compatible with the stored one, nothing changes. Otherwise each frame is copied with
	/// Desaturate(15u), and ReplaceFrames takes ownership of those copies.
	/// </summary>
	internal void SetFrames(PixelBuffer[] newFrames)
	{
		PixelBuffer[] copies = null;
		bool invalid = false;
		bool unchanged = true;
		if (newFrames != null)
		{
			if (newFrames.Length != frames.Length)
			{
				throw new InvalidArgumentException();
			}
			invalid = false;
			for (int i = 0; i < frames.Length; i++)
			{
				if (newFrames[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (newFrames[0].GetOriginX() != newFrames[i].GetOriginX() || newFrames[0].GetOriginY() != newFrames[i].GetOriginY()))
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
			if (frames[0] != null)
			{
				ReplaceFrames(null);
			}
			return;
		}
		if (frames[0] != null)
		{
			unchanged = true;
			for (int i = 0; i < frames.Length; i++)
			{
				if (!frames[i].IsCompatibleWith(newFrames[i]))
				{
					unchanged = false;
					break;
				}
			}
			if (unchanged)
			{
				return;
			}
			copies = new PixelBuffer[frames.Length];
			for (int k = 0; k < frames.Length; k++)
			{
				copies[k] = newFrames[k].Desaturate(15u);
				// A failed copy disposes the copies made so far and passes null on, so the grid
				// ends up cleared.
				if (copies[k] == null)
				{
					for (int j = 0; j < k; j++)
					{
						copies[j].Dispose();
						copies[j] = null;
					}
					copies = null;
					break;
				}
			}
			ReplaceFrames(copies);
			return;
		}
		copies = new PixelBuffer[frames.Length];
		for (int k = 0; k < frames.Length; k++)
		{
			copies[k] = newFrames[k].Desaturate(15u);
			if (copies[k] == null)
			{
				for (int j = 0; j < k; j++)
				{
					copies[j].Dispose();
					copies[j] = null;
				}
				copies = null;
				break;
			}
		}
		ReplaceFrames(copies);
	}

	/// <summary>
	/// Takes ownership of every entry of newFrames, which it either stores or disposes. Entries
	/// compatible with the stored frame are disposed, and the old frame is kept. If every entry is
	/// compatible, the method returns without changes.
	/// </summary>
	internal void ReplaceFrames(PixelBuffer[] newFrames)
	{
		int cellWidth = 0;
		int cellHeight = 0;
		bool hadFrames = false;
		bool invalid = false;
		bool unchanged = true;
		bool reused = false;
		if (newFrames != null)
		{
			if (newFrames.Length != frames.Length)
			{
				throw new InvalidArgumentException();
			}
			invalid = false;
			for (int i = 0; i < frames.Length; i++)
			{
				if (newFrames[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (newFrames[0].GetOriginX() != newFrames[i].GetOriginX() || newFrames[0].GetOriginY() != newFrames[i].GetOriginY()))
				{
					invalid = true;
					break;
				}
			}
			if (invalid)
			{
				for (int i = 0; i < frames.Length; i++)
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
		// Creates the surface on first use, since the constructor does not.
		if (surface == null)
		{
			RebuildSurface();
		}
		if (frames[0] != null)
		{
			hadFrames = true;
			if (!invalid)
			{
				unchanged = true;
				for (int j = 0; j < frames.Length; j++)
				{
					if (!frames[j].IsCompatibleWith(newFrames[j]))
					{
						unchanged = false;
					}
					else
					{
						newFrames[j].Dispose();
						newFrames[j] = null;
						reused = true;
					}
				}
				if (unchanged)
				{
					return;
				}
			}
			// No slot was compatible, so every old frame is disposed. Scaled buffers that are not
			// shared with frames are kept as spares. When the new frames have the old frame size,
			// the previous cell size and offsets are kept and the layout is not recomputed.
			if (!reused)
			{
				if (!invalid && frames[0].GetOriginX() == newFrames[0].GetOriginX() && frames[0].GetOriginY() == newFrames[0].GetOriginY())
				{
					reused = true;
					cellWidth = scaledFrames[0].GetOriginX();
					cellHeight = scaledFrames[0].GetOriginY();
				}
				for (int k = 0; k < frames.Length; k++)
				{
					if (scaledFrames[k] == frames[k])
					{
						scaledFrames[k] = null;
					}
					else
					{
						spareFrames[k] = scaledFrames[k];
						scaledFrames[k] = null;
					}
					frames[k].Dispose();
					frames[k] = null;
				}
			}
			else
			{
				// Some slots were kept, so the cell size stays the same and only the slots with
				// incoming frames are released.
				cellWidth = scaledFrames[0].GetOriginX();
				cellHeight = scaledFrames[0].GetOriginY();
				for (int k = 0; k < frames.Length; k++)
				{
					if (newFrames[k] != null)
					{
						if (scaledFrames[k] == frames[k])
						{
							scaledFrames[k] = null;
						}
						else
						{
							spareFrames[k] = scaledFrames[k];
							scaledFrames[k] = null;
						}
						frames[k].Dispose();
						frames[k] = null;
					}
				}
			}
		}
		else
		{
			// Clearing a grid that has no frames does nothing.
			if (invalid)
			{
				return;
			}
			hadFrames = false;
		}
		if (!invalid)
		{
			// Recomputes the cell size and column and row offsets only when nothing carried over
			// from the old layout.
			if (!reused && !newFrames[0].TryDispatchTwelveRefsPlain(surface.GetOriginX(), surface.GetOriginY(), ref cellWidth, ref cellHeight, ref col0, ref col1, ref col2, ref col3, ref col4, ref row0, ref row1, ref row2, ref row3, ref row4, false))
			{
				throw new InvalidStateException();
			}
			for (int n = 0; n < frames.Length; n++)
			{
				if (newFrames[n] != null)
				{
					frames[n] = newFrames[n];
					newFrames[n] = null;
					// A frame that already has the cell size is drawn directly without a second
					// buffer.
					if (frames[n].GetOriginX() == cellWidth && frames[n].GetOriginY() == cellHeight)
					{
						scaledFrames[n] = frames[n];
						continue;
					}
					if (spareFrames[n] != null)
					{
						scaledFrames[n] = spareFrames[n];
						spareFrames[n] = null;
						if (!frames[n].StampMasked(15u, scaledFrames[n] as PooledBitmap, cellWidth, cellHeight))
						{
							throw new InvalidStateException();
						}
						continue;
					}
					scaledFrames[n] = frames[n].Contrast(15u, cellWidth, cellHeight);
					if (scaledFrames[n] == null)
					{
						throw new InvalidStateException();
					}
				}
			}
			// The flag sent to the surface is true only when a full set of frames was replaced
			// with a new layout.
			if (hadFrames && !reused)
			{
				surface.TryInvokeWithTwentyObjects(scaledFrames[0], scaledFrames[1], scaledFrames[2], scaledFrames[3], scaledFrames[4], scaledFrames[5], scaledFrames[6], scaledFrames[7], scaledFrames[8], scaledFrames[9], scaledFrames[10], scaledFrames[11], scaledFrames[12], scaledFrames[13], scaledFrames[14], scaledFrames[15], scaledFrames[16], scaledFrames[17], scaledFrames[18], scaledFrames[19], true, format);
			}
			else
			{
				surface.TryInvokeWithTwentyObjects(scaledFrames[0], scaledFrames[1], scaledFrames[2], scaledFrames[3], scaledFrames[4], scaledFrames[5], scaledFrames[6], scaledFrames[7], scaledFrames[8], scaledFrames[9], scaledFrames[10], scaledFrames[11], scaledFrames[12], scaledFrames[13], scaledFrames[14], scaledFrames[15], scaledFrames[16], scaledFrames[17], scaledFrames[18], scaledFrames[19], false, format);
			}
			if (selectedIndex >= 0 && selectedIndex <= 19)
			{
				HighlightSelection();
			}
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
		else
		{
			// Invalid input leaves the grid empty, and the surface is reset to the grid size.
			surface.TryInvokeWithIntsAndFlags(Width(), Height(), true, format);
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	internal bool HasFrames()
	{
		if (frames[0] != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every Show must be matched by one Arrange. Changes in between only set dirty.
	/// </summary>
	public void Show()
	{
		suspendCount++;
	}

	/// <summary>
	/// Going below zero throws. When the count returns to zero with pending changes, a surface of
	/// the wrong size is rebuilt, and otherwise the host is notified.
	/// </summary>
	public void Arrange()
	{
		suspendCount--;
		if (suspendCount < 0)
		{
			throw new InvalidStateException();
		}
		if (suspendCount != 0 || !dirty || initializing)
		{
			return;
		}
		if (surface == null || surface.GetOriginX() != Width() || surface.GetOriginY() != Height())
		{
			RebuildSurface();
		}
		else if (pressed && IsActive())
		{
			(host as IClickable).SetHitTarget(this, false);
		}
	}

	/// <summary>
	/// This always throws InvalidStateException.
	/// </summary>
	public void SetParent(IControlElement parent)
	{
		throw new InvalidStateException();
	}

	public void SetBackColor(System.Drawing.Color color)
	{
	}

	public int GetKind()
	{
		return suspendCount;
	}

	/// <summary>
	/// True only when the location is (0, 0). IsReadOnly gives the same result.
	/// </summary>
	public bool IsLocked()
	{
		System.Drawing.Point point = Location();
		if (point.X == 0)
		{
			if (Location().Y == 0)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	public bool IsReadOnly()
	{
		System.Drawing.Point point = Location();
		if (point.X == 0)
		{
			if (Location().Y == 0)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Only the first of any nested calls saves the current cursor and switches to the wait cursor.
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
	/// The saved cursor is restored only when the last nested call returns the count to zero. Extra
	/// calls throw.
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
			currentCursor = savedCursor;
		}
	}

	/// <summary>
	/// While busy, this reports the cursor that will return afterwards rather than the wait cursor.
	/// </summary>
	public System.Windows.Forms.Cursor GetCursor()
	{
		if (currentCursor == AppEnvironment.WaitCursor)
		{
			return savedCursor;
		}
		return currentCursor;
	}

	/// <summary>
	/// Null and the wait cursor are rejected. While busy, the new cursor is stored as the one to
	/// restore, so it takes effect only after the last Repaint.
	/// </summary>
	public void SetCursor(System.Windows.Forms.Cursor cursor)
	{
		if (cursor == null)
		{
			throw new InvalidArgumentException();
		}
		if (cursor == AppEnvironment.WaitCursor)
		{
			throw new InvalidArgumentException();
		}
		if (currentCursor == AppEnvironment.WaitCursor)
		{
			savedCursor = cursor;
		}
		else
		{
			currentCursor = cursor;
		}
	}

	public int GetLayer()
	{
		return busyCount;
	}

	public delegate void StateChangedHandler(FrameGrid grid);
}
