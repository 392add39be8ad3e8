/*
 * Implements a drawable grid control of 21 image cells in three columns and seven rows. At most
 * one cell is selected, and it is shown by inverting its rectangle on an off-screen pixel surface.
 * Cell images come in through SetBuffers or ReplaceBuffers, are scaled to the cell size that
 * ComputeLayout derives from the widget size, and are composed onto the surface; Paint then draws
 * that surface at the widget location. Pointer hits go through SelectCellAt to a cell index and
 * then to SetState, which moves the highlight and raises the change callback. Mutators set the
 * dirty flag and ask the host to react through HandlePointer, unless Select/Deselect nesting has
 * suspended updates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


internal sealed partial class GridWidget2 : ControlBase, IHitTestable, IVisualElement
{
	public const uint NoFlags = 0;

	/// <summary>
	/// When set, NotifyStateChanged and ContainsPoint create the hover tracker on demand once a
	/// host exists.
	/// </summary>
	private bool hoverEnabled;

	/// <summary>
	/// Created lazily. NotifyStateChanged fires the callback and invalidates the host only once
	/// this is non-null.
	/// </summary>
	private HoverTracker hoverTracker;

	/// <summary>
	/// Lets pointer hits still select cells while busyDepth is above zero.
	/// </summary>
	private bool allowWhileBusy;

	/// <summary>
	/// Set by every visual change and cleared by Render. Deselect uses it to decide whether a
	/// refresh or rebuild is owed when the last suspension ends.
	/// </summary>
	private bool dirty;

	/// <summary>
	/// Nesting depth of BringToFront/SendToBack. While it is positive, cursor holds the wait cursor
	/// and hits select nothing unless allowWhileBusy is set.
	/// </summary>
	private int busyDepth;

	/// <summary>
	/// The cursor in effect before the first BringToFront. SendToBack restores it and SetCursor
	/// updates it while busy.
	/// </summary>
	private Cursor savedCursor;

	private Cursor cursor;

	/// <summary>
	/// Invoked by NotifyStateChanged after the selected cell changes, but only when a hover tracker
	/// exists.
	/// </summary>
	private StateChangedHandler stateChanged;

	/// <summary>
	/// When true, mutators still mark the widget dirty but skip the host notification, and Deselect
	/// defers any refresh.
	/// </summary>
	private bool suppressRefresh;

	/// <summary>
	/// Despite its name, this flag gates drawing and hit testing. Paint, ContainsPoint and every
	/// host notification require it to be true.
	/// </summary>
	private bool pressed;

	private Size size;

	/// <summary>
	/// Controls only whether hits may select a cell. It does not stop painting.
	/// </summary>
	private bool visible;

	/// <summary>
	/// The caller-supplied cell images, owned by this widget once installed. Slot 0 being null
	/// means no image set is installed.
	/// </summary>
	private IBitmap[] sourceImages;

	/// <summary>
	/// The images actually composed, all of the computed cell size. An entry is the same object as
	/// its sourceImages entry when no scaling is needed, otherwise a separate scaled copy.
	/// </summary>
	private IBitmap[] scaledImages;

	/// <summary>
	/// Scaled buffers kept from a previous image set or layout so that CopyToExact can refill them
	/// instead of allocating through DuplicateKeyed.
	/// </summary>
	private IBitmap[] spareImages;

	/// <summary>
	/// Off-screen image of the whole widget. It is rebuilt to the widget size and receives the
	/// composed cells plus the inverted highlight.
	/// </summary>
	private PixelSurface surface;

	/// <summary>
	/// Fill value passed to every surface create, resize, compose and reset call.
	/// </summary>
	private uint backgroundKey;

	private Control host;

	private Point location;

	/// <summary>
	/// Nesting count of Select/Deselect. While it is non-zero, painting and host notifications are
	/// skipped.
	/// </summary>
	private int suspendCount;

	/// <summary>
	/// Left edges of the three cell columns, written by ComputeLayout. SelectCellAt assumes
	/// column0X &lt; column1X &lt; column2X.
	/// </summary>
	private int column0X;

	private int column1X;

	private int column2X;

	/// <summary>
	/// Top edges of the seven cell rows, written by ComputeLayout and assumed to increase from
	/// row0Y to row6Y.
	/// </summary>
	private int row0Y;

	private int row1Y;

	private int row2Y;

	private int row3Y;

	private int row4Y;

	private int row5Y;

	private int row6Y;

	/// <summary>
	/// Selected cell, numbered row * 3 + column in the range 0 to 20, or -1 for no selection when
	/// allowNoState permits it.
	/// </summary>
	private int stateIndex;

	/// <summary>
	/// Lets SetState accept an out-of-range value as a request to clear the selection instead of
	/// throwing.
	/// </summary>
	private bool allowNoState;

	/// <summary>
	/// Guards registry. Register spins on TryAcquire until it receives a non-zero token and
	/// releases with that token.
	/// </summary>
	private static SpinLock registryLock = null;

	/// <summary>
	/// Shared table of registered widgets, starting at 1024 null slots and growing in steps of
	/// 1024.
	/// </summary>
	private static GridWidget2[] registry = null;

	public delegate void StateChangedHandler(GridWidget2 widget);

	static GridWidget2()
	{
		// The fields are reset to null first and then given the lock and a 1024-slot table with
		// every slot explicitly null.
		registryLock = null;
		registry = null;
		registryLock = new SpinLock();
		registry = new GridWidget2[1024];
		for (int index = 0; index < registry.Length; index++)
		{
			registry[index] = null;
		}
	}

	/// <summary>
	/// The convenience factories differ only in which of the handler and the three options they
	/// forward; options they omit default to true.
	/// </summary>
	internal static GridWidget2 Create(IVisualElement parent, uint flags, Point location, Size size)
	{
		return CreateInternal(parent, flags, location, size, null, true, true, true);
	}

	internal static GridWidget2 CreateWithHandler(IVisualElement parent, uint flags, Point location, Size size, StateChangedHandler handler)
	{
		return CreateInternal(parent, flags, location, size, handler, true, true, true);
	}

	internal static GridWidget2 CreateWithHandlerAndFlag(IVisualElement parent, uint flags, Point location, Size size, StateChangedHandler handler, bool firstOption)
	{
		return CreateInternal(parent, flags, location, size, handler, firstOption, true, true);
	}

	internal static GridWidget2 CreateWithOptions(IVisualElement parent, uint flags, Point location, Size size, StateChangedHandler handler, bool firstOption, bool secondOption)
	{
		return CreateInternal(parent, flags, location, size, handler, firstOption, secondOption, true);
	}

	/// <summary>
	/// A null parent throws. After construction the widget is passed to the parent's SetParent, and
	/// the new widget is returned.
	/// </summary>
	internal static GridWidget2 CreateInternal(IVisualElement parent, uint flags, Point location, Size size, StateChangedHandler handler, bool firstOption, bool secondOption, bool thirdOption)
	{
		GridWidget2 widget = null;
		if (parent == null)
		{
			throw new NullArgumentFault();
		}
		widget = new GridWidget2(parent, flags, location, size, handler, firstOption, secondOption, thirdOption);
		parent.SetParent(widget);
		return widget;
	}

	/// <summary>
	/// Duplicates are scanned for before a free slot is taken. When no slot is free the table grows
	/// by 1024; for example, a full 1024-slot table becomes 2048 slots with the widget at index
	/// 1024 and the old array's entries nulled.
	/// </summary>
	private static void Register(GridWidget2 widget)
	{
		int token = 0;
		GridWidget2[] previous = null;
		if (widget == null)
		{
			throw new NullArgumentFault();
		}
		try
		{
			do
			{
				registryLock.TryAcquire(ref token);
			}
			while (token == 0);
			for (int i = 0; i < registry.Length; i++)
			{
				if (registry[i] == widget)
				{
					throw new InvalidStateFault();
				}
			}
			for (int i = 0; i < registry.Length; i++)
			{
				if (registry[i] == null)
				{
					registry[i] = widget;
					registryLock.Release(token);
					return;
				}
			}
			previous = registry;
			registry = new GridWidget2[previous.Length + 1024];
			for (int i = 0; i < previous.Length; i++)
			{
				registry[i] = previous[i];
				previous[i] = null;
			}
			registry[previous.Length] = widget;
			for (int i = previous.Length + 1; i < registry.Length; i++)
			{
				registry[i] = null;
			}
			previous = null;
			registryLock.Release(token);
		}
		catch (Exception)
		{
			if (token != 0)
			{
				registryLock.Release(token);
			}
		}
	}

	public Point GetLocation()
	{
		return location;
	}

	/// <summary>
	/// An index past the array end throws. An empty slot returns null, and a filled slot returns a
	/// fresh keyed clone, so the caller never receives the stored image itself.
	/// </summary>
	internal IBitmap GetBuffer(uint index)
	{
		if (index >= sourceImages.Length)
		{
			throw new NullArgumentFault();
		}
		if (sourceImages[index] == null)
		{
			return null;
		}
		return sourceImages[index].CloneWithKeyed(17u);
	}

	public Size GetSize()
	{
		return size;
	}

	internal int GetStateIndex()
	{
		return stateIndex;
	}

	/// <summary>
	/// Runs after every SetState that changes the selection. Without hover enabled and a host there
	/// is no tracker, so no callback and no invalidation happen.
	/// </summary>
	private void NotifyStateChanged()
	{
		if (hoverEnabled && GetHost() != null && hoverTracker == null)
		{
			hoverTracker = HoverTracker.Create((IVisualElement)host);
		}
		if (hoverTracker != null)
		{
			hoverTracker.Signal();
			if (stateChanged != null)
			{
				stateChanged(this);
			}
			ContentPane.Invalidate((IVisualElement)host);
		}
	}

	/// <summary>
	/// Inverts the current cell's rectangle. Because inverting twice restores the pixels, calling
	/// it once removes the highlight that a previous call drew. The column is stateIndex % 3 and
	/// the row is stateIndex / 3; for example, state 7 uses column1X and row2Y. Every cell uses the
	/// size of scaledImages[0]. An out-of-range index or a failed inversion throws.
	/// </summary>
	private void ToggleCellHighlight()
	{
		bool changed = false;
		switch (stateIndex)
		{
		case 0:
			if (!surface.InvertRegion(column0X, row0Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 1:
			if (!surface.InvertRegion(column1X, row0Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 2:
			if (!surface.InvertRegion(column2X, row0Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 3:
			if (!surface.InvertRegion(column0X, row1Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 4:
			if (!surface.InvertRegion(column1X, row1Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 5:
			if (!surface.InvertRegion(column2X, row1Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 6:
			if (!surface.InvertRegion(column0X, row2Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 7:
			if (!surface.InvertRegion(column1X, row2Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 8:
			if (!surface.InvertRegion(column2X, row2Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 9:
			if (!surface.InvertRegion(column0X, row3Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 10:
			if (!surface.InvertRegion(column1X, row3Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 11:
			if (!surface.InvertRegion(column2X, row3Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 12:
			if (!surface.InvertRegion(column0X, row4Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 13:
			if (!surface.InvertRegion(column1X, row4Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 14:
			if (!surface.InvertRegion(column2X, row4Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 15:
			if (!surface.InvertRegion(column0X, row5Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 16:
			if (!surface.InvertRegion(column1X, row5Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 17:
			if (!surface.InvertRegion(column2X, row5Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 18:
			if (!surface.InvertRegion(column0X, row6Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 19:
			if (!surface.InvertRegion(column1X, row6Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		case 20:
			if (!surface.InvertRegion(column2X, row6Y, scaledImages[0].GetWidth(), scaledImages[0].GetHeight(), 2, ref changed))
			{
				throw new InvalidStateFault();
			}
			break;
		default:
			throw new InvalidStateFault();
		}
	}

	/// <summary>
	/// Setting the current value again does nothing. When images exist, the old cell is inverted
	/// back before stateIndex changes and the new cell is inverted after, so exactly one cell stays
	/// highlighted.
	/// </summary>
	internal void SetState(int state)
	{
		if (state >= 0 && state <= 20)
		{
			if (state != stateIndex)
			{
				if (scaledImages[0] != null && stateIndex >= 0 && stateIndex <= 20)
				{
					ToggleCellHighlight();
				}
				stateIndex = state;
				if (scaledImages[0] != null)
				{
					ToggleCellHighlight();
					dirty = true;
					if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
					{
						(host as IPointerHandler).HandlePointer(this, false);
					}
				}
				NotifyStateChanged();
			}
			return;
		}
		// An out-of-range request clears the selection when allowNoState is set.
		// NotifyStateChanged then fires even if the selection was already -1. Without allowNoState
		// the request throws.
		if (allowNoState)
		{
			if (scaledImages[0] != null && stateIndex >= 0 && stateIndex <= 20)
			{
				ToggleCellHighlight();
				dirty = true;
				if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
				{
					(host as IPointerHandler).HandlePointer(this, false);
				}
			}
			stateIndex = -1;
			NotifyStateChanged();
			return;
		}
		throw new NullArgumentFault();
	}

	/// <summary>
	/// The only host notification that passes true; all others pass false.
	/// </summary>
	public void SetLocation(Point newLocation)
	{
		location = newLocation;
		dirty = true;
		if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
		{
			(host as IPointerHandler).HandlePointer(this, true);
		}
	}

	/// <summary>
	/// The setter pair runs inside Select/Deselect so the size change is handled once, when
	/// Deselect ends the suspension and finds the surface size out of date.
	/// </summary>
	public void SetSize(Size newSize)
	{
		if (newSize.Width != GetTabIndex() || newSize.Height != GetBorderWidth())
		{
			Select();
			SetBorderWidth(newSize.Width);
			SetTabIndex(newSize.Height);
			Deselect();
		}
	}

	public Control GetHost()
	{
		return host;
	}

	/// <summary>
	/// Brings the surface to the widget size. A missing surface is only created filled, with no
	/// layout or composition, and an unchanged size returns at once.
	/// </summary>
	private void RebuildSurface()
	{
		int cellWidth = 0;
		int cellHeight = 0;
		if (surface == null)
		{
			surface = PixelSurface.CreateFilled(9u, GetTabIndex(), GetBorderWidth(), backgroundKey);
			return;
		}
		if (surface.GetWidth() == GetTabIndex() && surface.GetHeight() == GetBorderWidth())
		{
			return;
		}
		// With images present, ComputeLayout recomputes the cell size and all column and row
		// origins for the new surface size before any image is rescaled.
		if (sourceImages[0] != null)
		{
			surface.ResizeFilled(9u, GetTabIndex(), GetBorderWidth(), backgroundKey);
			if (!sourceImages[0].ComputeLayout(surface.GetWidth(), surface.GetHeight(), ref cellWidth, ref cellHeight, ref column0X, ref column1X, ref column2X, ref row0Y, ref row1Y, ref row2Y, ref row3Y, ref row4Y, ref row5Y, ref row6Y, false))
			{
				throw new InvalidStateFault();
			}
			// Images were shared unscaled. If the new cell size differs from their native size, a
			// scaled copy is built for each slot, reusing a spare buffer where one exists.
			if (scaledImages[0] == sourceImages[0])
			{
				if (sourceImages[0].GetWidth() != cellWidth || sourceImages[0].GetHeight() != cellHeight)
				{
					for (int i = 0; i < sourceImages.Length; i++)
					{
						if (spareImages[i] != null)
						{
							scaledImages[i] = spareImages[i];
							spareImages[i] = null;
							if (!sourceImages[i].CopyToExact(17u, scaledImages[i] as PixelSurface, cellWidth, cellHeight))
							{
								throw new InvalidStateFault();
							}
							continue;
						}
						scaledImages[i] = sourceImages[i].DuplicateKeyed(17u, cellWidth, cellHeight);
						if (scaledImages[i] == null)
						{
							throw new InvalidStateFault();
						}
					}
				}
				// After composing, the current cell is inverted again so the selection still shows
				// on the new surface.
				surface.ComposeCells(scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], scaledImages[15], scaledImages[16], scaledImages[17], scaledImages[18], scaledImages[19], scaledImages[20], true, backgroundKey);
				if (stateIndex >= 0 && stateIndex <= 20)
				{
					ToggleCellHighlight();
				}
				dirty = true;
				if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
				{
					(host as IPointerHandler).HandlePointer(this, false);
				}
			}
			else if (cellWidth != scaledImages[0].GetWidth() || cellHeight != scaledImages[0].GetHeight())
			{
				// Scaled copies exist and the cell size changed. If the native size now fits
				// exactly, the copies move to spareImages and the sources are shared; otherwise
				// each existing copy is refilled at the new size.
				if (sourceImages[0].GetWidth() == cellWidth && sourceImages[0].GetHeight() == cellHeight)
				{
					for (int i = 0; i < sourceImages.Length; i++)
					{
						spareImages[i] = scaledImages[i];
						scaledImages[i] = sourceImages[i];
					}
				}
				else
				{
					for (int i = 0; i < sourceImages.Length; i++)
					{
						if (!sourceImages[i].CopyToExact(17u, scaledImages[i] as PixelSurface, cellWidth, cellHeight))
						{
							throw new InvalidStateFault();
						}
					}
				}
				surface.ComposeCells(scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], scaledImages[15], scaledImages[16], scaledImages[17], scaledImages[18], scaledImages[19], scaledImages[20], true, backgroundKey);
				if (stateIndex >= 0 && stateIndex <= 20)
				{
					ToggleCellHighlight();
				}
				dirty = true;
				if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
				{
					(host as IPointerHandler).HandlePointer(this, false);
				}
			}
			else
			{
				surface.ComposeCells(scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], scaledImages[15], scaledImages[16], scaledImages[17], scaledImages[18], scaledImages[19], scaledImages[20], true, backgroundKey);
				if (stateIndex >= 0 && stateIndex <= 20)
				{
					ToggleCellHighlight();
				}
				dirty = true;
				if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
				{
					(host as IPointerHandler).HandlePointer(this, false);
				}
			}
		}
		else
		{
			// With no images, the surface is only resized and filled with the background.
			surface.ResizeFilled(9u, GetTabIndex(), GetBorderWidth(), backgroundKey);
			dirty = true;
			if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
			{
				(host as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

	/// <summary>
	/// Returns the stored width; its counterpart GetBorderWidth returns the height. The rest of the
	/// file uses these two for the widget's size.
	/// </summary>
	public int GetTabIndex()
	{
		return size.Width;
	}

	public int GetBorderWidth()
	{
		return size.Height;
	}

	public bool IsPressed()
	{
		return pressed;
	}

	public void Press()
	{
		if (!pressed)
		{
			pressed = true;
			dirty = true;
			if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
			{
				(host as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

	/// <summary>
	/// Clears the pressed flag. The notify condition leaves out pressed, which is now false, so the
	/// host still hears that the widget went away.
	/// </summary>
	public void UpdateState()
	{
		if (pressed)
		{
			pressed = false;
			dirty = true;
			if (suspendCount == 0 && IsDisplayed() && !suppressRefresh)
			{
				(host as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

	/// <summary>
	/// Toggles the pressed flag: Press when clear, UpdateState when set.
	/// </summary>
	public void Release()
	{
		if (!pressed)
		{
			Press();
		}
		else
		{
			UpdateState();
		}
	}

	public void SetSelected(bool selected)
	{
		if (selected)
		{
			Press();
		}
		else
		{
			UpdateState();
		}
	}

	public bool IsFocusable()
	{
		return (host as IVisualElement).IsFocusable();
	}

	public bool IsDisplayed()
	{
		return (host as IVisualElement).IsDisplayed();
	}

	public bool IsVisible()
	{
		return visible;
	}

	/// <summary>
	/// Show and Hide notify the host only while pressed, since visibility affects selection, not
	/// drawing.
	/// </summary>
	public void Show()
	{
		if (!visible)
		{
			visible = true;
			dirty = true;
			if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
			{
				(host as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

	public void Hide()
	{
		if (visible)
		{
			visible = false;
			dirty = true;
			if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
			{
				(host as IPointerHandler).HandlePointer(this, false);
			}
		}
	}

	/// <summary>
	/// Toggles visibility by calling Show or Hide.
	/// </summary>
	public void Focus()
	{
		if (!visible)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	public void SetEnabled(bool enabled)
	{
		if (enabled)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	/// <summary>
	/// True only for a point inside the bounds while the widget is pressed and displayed. Unlike
	/// ContainsPoint, it never changes the selection.
	/// </summary>
	internal bool ContainsPoint6(Point point)
	{
		Rectangle rectangle = new Rectangle(location.X, location.Y, size.Width, size.Height);
		if (rectangle.Contains(point))
		{
			if (IsPressed() && IsDisplayed())
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Takes coordinates relative to the widget. A point outside the widget throws, and nothing
	/// happens before images exist. Columns are tested from the right and rows from the bottom, and
	/// a point in the gap past a cell's width or height leaves the state unchanged. For example,
	/// with column1X 40, column2X 76, cell width 30, row1Y 40, row2Y 76 and height 30, point (50,
	/// 45) selects 4, while (72, 45) falls in a gap.
	/// </summary>
	private void SelectCellAt(int x, int y)
	{
		if (x < 0 || x >= GetTabIndex())
		{
			throw new NullArgumentFault();
		}
		if (y < 0 || y >= GetBorderWidth())
		{
			throw new NullArgumentFault();
		}
		if (scaledImages[0] == null)
		{
			return;
		}
		if (x >= column2X)
		{
			if (y >= row6Y)
			{
				if (x < column2X + scaledImages[0].GetWidth() && y < row6Y + scaledImages[0].GetHeight())
				{
					SetState(20);
				}
			}
			else if (y >= row5Y)
			{
				if (x < column2X + scaledImages[0].GetWidth() && y < row5Y + scaledImages[0].GetHeight())
				{
					SetState(17);
				}
			}
			else if (y >= row4Y)
			{
				if (x < column2X + scaledImages[0].GetWidth() && y < row4Y + scaledImages[0].GetHeight())
				{
					SetState(14);
				}
			}
			else if (y >= row3Y)
			{
				if (x < column2X + scaledImages[0].GetWidth() && y < row3Y + scaledImages[0].GetHeight())
				{
					SetState(11);
				}
			}
			else if (y >= row2Y)
			{
				if (x < column2X + scaledImages[0].GetWidth() && y < row2Y + scaledImages[0].GetHeight())
				{
					SetState(8);
				}
			}
			else if (y >= row1Y)
			{
				if (x < column2X + scaledImages[0].GetWidth() && y < row1Y + scaledImages[0].GetHeight())
				{
					SetState(5);
				}
			}
			else if (y >= row0Y && x < column2X + scaledImages[0].GetWidth() && y < row0Y + scaledImages[0].GetHeight())
			{
				SetState(2);
			}
		}
		else if (x >= column1X)
		{
			if (y >= row6Y)
			{
				if (x < column1X + scaledImages[0].GetWidth() && y < row6Y + scaledImages[0].GetHeight())
				{
					SetState(19);
				}
			}
			else if (y >= row5Y)
			{
				if (x < column1X + scaledImages[0].GetWidth() && y < row5Y + scaledImages[0].GetHeight())
				{
					SetState(16);
				}
			}
			else if (y >= row4Y)
			{
				if (x < column1X + scaledImages[0].GetWidth() && y < row4Y + scaledImages[0].GetHeight())
				{
					SetState(13);
				}
			}
			else if (y >= row3Y)
			{
				if (x < column1X + scaledImages[0].GetWidth() && y < row3Y + scaledImages[0].GetHeight())
				{
					SetState(10);
				}
			}
			else if (y >= row2Y)
			{
				if (x < column1X + scaledImages[0].GetWidth() && y < row2Y + scaledImages[0].GetHeight())
				{
					SetState(7);
				}
			}
			else if (y >= row1Y)
			{
				if (x < column1X + scaledImages[0].GetWidth() && y < row1Y + scaledImages[0].GetHeight())
				{
					SetState(4);
				}
			}
			else if (y >= row0Y && x < column1X + scaledImages[0].GetWidth() && y < row0Y + scaledImages[0].GetHeight())
			{
				SetState(1);
			}
		}
		else
		{
			// Points left of the first column, like points above row0Y, select nothing.
			if (x < column0X)
			{
				return;
			}
			if (y >= row6Y)
			{
				if (x < column0X + scaledImages[0].GetWidth() && y < row6Y + scaledImages[0].GetHeight())
				{
					SetState(18);
				}
			}
			else if (y >= row5Y)
			{
				if (x < column0X + scaledImages[0].GetWidth() && y < row5Y + scaledImages[0].GetHeight())
				{
					SetState(15);
				}
			}
			else if (y >= row4Y)
			{
				if (x < column0X + scaledImages[0].GetWidth() && y < row4Y + scaledImages[0].GetHeight())
				{
					SetState(12);
				}
			}
			else if (y >= row3Y)
			{
				if (x < column0X + scaledImages[0].GetWidth() && y < row3Y + scaledImages[0].GetHeight())
				{
					SetState(9);
				}
			}
			else if (y >= row2Y)
			{
				if (x < column0X + scaledImages[0].GetWidth() && y < row2Y + scaledImages[0].GetHeight())
				{
					SetState(6);
				}
			}
			else if (y >= row1Y)
			{
				if (x < column0X + scaledImages[0].GetWidth() && y < row1Y + scaledImages[0].GetHeight())
				{
					SetState(3);
				}
			}
			else if (y >= row0Y && x < column0X + scaledImages[0].GetWidth() && y < row0Y + scaledImages[0].GetHeight())
			{
				SetState(0);
			}
		}
	}

	/// <summary>
	/// Reports a hit for any point in the bounds while pressed and displayed, even when selection
	/// is blocked by visibility, focusability or busy state. The point is made relative to the
	/// widget location before it reaches SelectCellAt.
	/// </summary>
	public bool ContainsPoint(Point point)
	{
		int localX = 0;
		int localY = 0;
		bool handled = false;
		Rectangle rectangle = new Rectangle(location.X, location.Y, size.Width, size.Height);
		if (rectangle.Contains(point))
		{
			if (IsPressed() && IsDisplayed())
			{
				if (IsVisible() && IsFocusable() && (busyDepth == 0 || allowWhileBusy))
				{
					if (hoverEnabled && GetHost() != null && hoverTracker == null)
					{
						hoverTracker = HoverTracker.Create((IVisualElement)host);
					}
					if (hoverEnabled)
					{
						HoverTracker.Track(host, ref handled);
					}
					localX = point.X - GetLocation().X;
					localY = point.Y - GetLocation().Y;
					SelectCellAt(localX, localY);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Same hit rule as ContainsPoint, without the hover tracking.
	/// </summary>
	public bool IsPointHit(Point point)
	{
		int localX = 0;
		int localY = 0;
		Rectangle rectangle = new Rectangle(location.X, location.Y, size.Width, size.Height);
		if (rectangle.Contains(point))
		{
			if (IsPressed() && IsDisplayed())
			{
				if (IsVisible() && IsFocusable() && (busyDepth == 0 || allowWhileBusy))
				{
					localX = point.X - GetLocation().X;
					localY = point.Y - GetLocation().Y;
					SelectCellAt(localX, localY);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Draws only when updates are not suspended, the widget is pressed and displayed, and the clip
	/// rectangle touches the widget bounds.
	/// </summary>
	public void Paint(Graphics graphics, Rectangle clip)
	{
		if (suspendCount == 0 && IsPressed() && IsDisplayed() && clip.IntersectsWith(new Rectangle(new Point(location.X, location.Y), size)))
		{
			Render(graphics, clip);
		}
	}

	/// <summary>
	/// Clears dirty even when graphics is null, so a null call only resets the flag.
	/// </summary>
	private void Render(Graphics graphics, Rectangle clip)
	{
		if (suspendCount == 0 && IsPressed() && IsDisplayed())
		{
			dirty = false;
			if (graphics != null)
			{
				surface.DrawAt(graphics, GetLocation().X, GetLocation().Y);
			}
		}
	}

	/// <summary>
	/// Leaves the caller's array untouched. It validates the array, skips work when every image
	/// matches the installed one, and otherwise hands keyed clones to ReplaceBuffers, which owns
	/// them. An array of the wrong length throws; a null array, a null entry, or a size differing
	/// from entry 0 clears installed images instead.
	/// </summary>
	internal void SetBuffers(IBitmap[] images)
	{
		IBitmap[] copies = null;
		bool invalid = false;
		bool allSame = true;
		if (images != null)
		{
			if (images.Length != sourceImages.Length)
			{
				throw new NullArgumentFault();
			}
			invalid = false;
			for (int i = 0; i < sourceImages.Length; i++)
			{
				if (images[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (images[0].GetWidth() != images[i].GetWidth() || images[0].GetHeight() != images[i].GetHeight()))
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
		if (!invalid)
		{
			if (sourceImages[0] != null)
			{
				allSame = true;
				for (int i = 0; i < sourceImages.Length; i++)
				{
					if (!sourceImages[i].SameContent(images[i]))
					{
						allSame = false;
						break;
					}
				}
				if (allSame)
				{
					return;
				}
				// If any clone fails, the clones made so far are disposed and null is passed,
				// which clears the installed images.
				copies = new IBitmap[sourceImages.Length];
				for (int i = 0; i < sourceImages.Length; i++)
				{
					copies[i] = images[i].CloneWithKeyed(17u);
					if (copies[i] != null)
					{
						continue;
					}
					for (int j = 0; j < i; j++)
					{
						copies[j].Dispose();
						copies[j] = null;
					}
					copies = null;
					break;
				}
				ReplaceBuffers(copies);
				return;
			}
			copies = new IBitmap[sourceImages.Length];
			for (int i = 0; i < sourceImages.Length; i++)
			{
				copies[i] = images[i].CloneWithKeyed(17u);
				if (copies[i] != null)
				{
					continue;
				}
				for (int j = 0; j < i; j++)
				{
					copies[j].Dispose();
					copies[j] = null;
				}
				copies = null;
				break;
			}
			ReplaceBuffers(copies);
		}
		else if (sourceImages[0] != null)
		{
			ReplaceBuffers(null);
		}
	}

	/// <summary>
	/// Takes ownership of the entries in images. Each entry is either stored or disposed, and the
	/// array slots are nulled. A null or inconsistent set clears the widget. An identical set is
	/// disposed and ignored. A partly identical set replaces only the differing slots; for example,
	/// if three entries match, those three new images are disposed and the other eighteen slots are
	/// swapped in on the existing layout.
	/// </summary>
	internal void ReplaceBuffers(IBitmap[] images)
	{
		int cellWidth = 0;
		int cellHeight = 0;
		bool hadImages = false;
		bool invalid = false;
		bool allSame = true;
		bool keepLayout = false;
		if (images != null)
		{
			if (images.Length != sourceImages.Length)
			{
				throw new NullArgumentFault();
			}
			invalid = false;
			for (int i = 0; i < sourceImages.Length; i++)
			{
				if (images[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0 && (images[0].GetWidth() != images[i].GetWidth() || images[0].GetHeight() != images[i].GetHeight()))
				{
					invalid = true;
					break;
				}
			}
			if (invalid)
			{
				for (int i = 0; i < sourceImages.Length; i++)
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
			invalid = true;
		}
		// The surface must exist before layout, since ComputeLayout reads its dimensions.
		if (surface == null)
		{
			RebuildSurface();
		}
		if (sourceImages[0] != null)
		{
			hadImages = true;
			if (!invalid)
			{
				allSame = true;
				for (int i = 0; i < sourceImages.Length; i++)
				{
					if (!sourceImages[i].SameContent(images[i]))
					{
						allSame = false;
					}
					else
					{
						images[i].Dispose();
						images[i] = null;
						keepLayout = true;
					}
				}
				if (allSame)
				{
					return;
				}
			}
			// Full replacement. If the new images have the old native size, the cell size and
			// layout are reused. Each old scaled copy is parked in spareImages for reuse, shared
			// ones are dropped, and every old source is disposed.
			if (!keepLayout)
			{
				if (!invalid && sourceImages[0].GetWidth() == images[0].GetWidth() && sourceImages[0].GetHeight() == images[0].GetHeight())
				{
					keepLayout = true;
					cellWidth = scaledImages[0].GetWidth();
					cellHeight = scaledImages[0].GetHeight();
				}
				for (int i = 0; i < sourceImages.Length; i++)
				{
					if (scaledImages[i] == sourceImages[i])
					{
						scaledImages[i] = null;
					}
					else
					{
						spareImages[i] = scaledImages[i];
						scaledImages[i] = null;
					}
					sourceImages[i].Dispose();
					sourceImages[i] = null;
				}
			}
			else
			{
				// Partial replacement keeps the current cell size and releases only the slots that
				// receive a new image.
				cellWidth = scaledImages[0].GetWidth();
				cellHeight = scaledImages[0].GetHeight();
				for (int i = 0; i < sourceImages.Length; i++)
				{
					if (images[i] == null)
					{
						continue;
					}
					if (scaledImages[i] == sourceImages[i])
					{
						scaledImages[i] = null;
					}
					else
					{
						spareImages[i] = scaledImages[i];
						scaledImages[i] = null;
					}
					sourceImages[i].Dispose();
					sourceImages[i] = null;
				}
			}
		}
		else
		{
			if (invalid)
			{
				return;
			}
			hadImages = false;
		}
		if (!invalid)
		{
			if (!keepLayout && !images[0].ComputeLayout(surface.GetWidth(), surface.GetHeight(), ref cellWidth, ref cellHeight, ref column0X, ref column1X, ref column2X, ref row0Y, ref row1Y, ref row2Y, ref row3Y, ref row4Y, ref row5Y, ref row6Y, false))
			{
				throw new InvalidStateFault();
			}
			// Each new image is shared when its native size equals the cell size, otherwise it is
			// rescaled into a spare buffer or a new keyed duplicate.
			for (int i = 0; i < sourceImages.Length; i++)
			{
				if (images[i] == null)
				{
					continue;
				}
				sourceImages[i] = images[i];
				images[i] = null;
				if (sourceImages[i].GetWidth() == cellWidth && sourceImages[i].GetHeight() == cellHeight)
				{
					scaledImages[i] = sourceImages[i];
				}
				else if (spareImages[i] != null)
				{
					scaledImages[i] = spareImages[i];
					spareImages[i] = null;
					if (!sourceImages[i].CopyToExact(17u, scaledImages[i] as PixelSurface, cellWidth, cellHeight))
					{
						throw new InvalidStateFault();
					}
				}
				else
				{
					scaledImages[i] = sourceImages[i].DuplicateKeyed(17u, cellWidth, cellHeight);
					if (scaledImages[i] == null)
					{
						throw new InvalidStateFault();
					}
				}
			}
			if (hadImages && !keepLayout)
			{
				surface.ComposeCells(scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], scaledImages[15], scaledImages[16], scaledImages[17], scaledImages[18], scaledImages[19], scaledImages[20], true, backgroundKey);
			}
			else
			{
				surface.ComposeCells(scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], scaledImages[15], scaledImages[16], scaledImages[17], scaledImages[18], scaledImages[19], scaledImages[20], false, backgroundKey);
			}
			if (stateIndex >= 0 && stateIndex <= 20)
			{
				ToggleCellHighlight();
			}
			dirty = true;
			if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
			{
				(host as IPointerHandler).HandlePointer(this, false);
			}
			return;
		}
		// The set was invalid while images were installed, so the surface is reset to a blank
		// background of the widget size and stateIndex is left as it was.
		surface.Reset(GetTabIndex(), GetBorderWidth(), true, backgroundKey);
		dirty = true;
		if (suspendCount == 0 && pressed && IsDisplayed() && !suppressRefresh)
		{
			(host as IPointerHandler).HandlePointer(this, false);
		}
	}

	/// <summary>
	/// Slot 0 stands for the whole set, because images are installed and cleared across all slots
	/// together.
	/// </summary>
	internal bool HasBuffers()
	{
		if (sourceImages[0] != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Calls must be paired with Deselect. Nested pairs only count, and the work happens when the
	/// outermost Deselect brings the count back to zero.
	/// </summary>
	public void Select()
	{
		suspendCount++;
	}

	/// <summary>
	/// Going below zero throws. At zero, a dirty widget either notifies the host, if the surface
	/// already matches the size, or rebuilds the surface, which then notifies the host.
	/// </summary>
	public void Deselect()
	{
		suspendCount--;
		if (suspendCount < 0)
		{
			throw new InvalidStateFault();
		}
		if (suspendCount != 0 || !dirty || suppressRefresh)
		{
			return;
		}
		if (surface != null && surface.GetWidth() == GetTabIndex() && surface.GetHeight() == GetBorderWidth())
		{
			if (pressed && IsDisplayed())
			{
				(host as IPointerHandler).HandlePointer(this, false);
			}
		}
		else
		{
			RebuildSurface();
		}
	}

	/// <summary>
	/// Always throws, so this widget cannot be given a parent through this interface.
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
		return suspendCount;
	}

	/// <summary>
	/// Both this and IsEnabled return true only when the location is exactly (0, 0).
	/// </summary>
	public bool IsDragging()
	{
		if (GetLocation().X == 0 && GetLocation().Y == 0)
		{
			return true;
		}
		return false;
	}

	public bool IsEnabled()
	{
		if (GetLocation().X == 0 && GetLocation().Y == 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only the first nesting level saves the current cursor and switches to the wait cursor.
	/// </summary>
	public void BringToFront()
	{
		busyDepth++;
		if (busyDepth == 1)
		{
			savedCursor = cursor;
			cursor = CursorCatalog.WaitCursor;
		}
	}

	/// <summary>
	/// Unbalanced calls that drop below zero throw. Reaching zero restores the saved cursor.
	/// </summary>
	public void SendToBack()
	{
		busyDepth--;
		if (busyDepth < 0)
		{
			throw new InvalidStateFault();
		}
		if (busyDepth == 0)
		{
			cursor = savedCursor;
		}
	}

	/// <summary>
	/// While busy, this reports the saved cursor, so callers never see the wait cursor.
	/// </summary>
	public Cursor GetCursor()
	{
		if (cursor == CursorCatalog.WaitCursor)
		{
			return savedCursor;
		}
		return cursor;
	}

	/// <summary>
	/// Null and the wait cursor are rejected. While busy the new cursor is stored as the saved one,
	/// so SendToBack applies it when the busy state ends.
	/// </summary>
	public void SetCursor(Cursor newCursor)
	{
		if (newCursor == null)
		{
			throw new NullArgumentFault();
		}
		if (newCursor == CursorCatalog.WaitCursor)
		{
			throw new NullArgumentFault();
		}
		if (cursor == CursorCatalog.WaitCursor)
		{
			savedCursor = newCursor;
		}
		else
		{
			cursor = newCursor;
		}
	}

	public int GetDepth()
	{
		return busyDepth;
	}
}
