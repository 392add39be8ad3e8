/*
 * A 4-by-4 grid picker drawn as one control element: sixteen images of equal size are laid out on
 * a pooled bitmap surface, and a point inside a cell selects that cell as state column + 4 * row.
 * SetImages copies the caller's images and hands the copies to ReplaceImages, which owns them,
 * fits them to the cell size computed from images[0] and composes the grid; RebuildSurface refits
 * them when the control is resized. Changes to the look set dirty and tell the host through
 * SetHitTarget, unless a Show/Arrange suspension is open or construction is still running. When
 * images are loaded, each state change reruns the surface's frame call for the old and new cells.
 * If an owning CollapsiblePanel is found, the panel is notified and the click handler runs. Every
 * instance is recorded in a shared, growable static array guarded by a spin-acquired lock.
 */
using System;

internal sealed class ThemedButton : ControlBase, IPointerTarget, IControlElement
{
	public const uint None = 0;
	/// <summary>
	/// Looked up lazily from the host and then cached; both NotifyPanel and IsHit fill it, and only
	/// when linkToPanel is true.
	/// </summary>
	private CollapsiblePanel owningPanel;
	/// <summary>
	/// When true, hit tests select cells even while busyCount is above zero.
	/// </summary>
	private bool ignoreBusy;
	/// <summary>
	/// Set by every change that affects the look and cleared only by Paint; Arrange checks it when
	/// the last suspension closes.
	/// </summary>
	private bool dirty;
	/// <summary>
	/// Nesting depth of Update/Repaint; a nonzero value shows the wait cursor and blocks cell
	/// selection in hit tests.
	/// </summary>
	private int busyCount;
	private ClickHandler clickHandler;
	/// <summary>
	/// Composed bitmap of all sixteen cells; RebuildSurface creates it lazily and Paint draws it.
	/// </summary>
	private PooledBitmap surface;
	private uint backgroundColor;
	/// <summary>
	/// The parent control; its IControlElement and IClickable sides are reached through as-casts.
	/// </summary>
	private System.Windows.Forms.Control host;
	/// <summary>
	/// Show/Arrange nesting depth; while it is above zero, host notifications and drawing are
	/// skipped.
	/// </summary>
	private int suspendCount;
	/// <summary>
	/// Left offsets of the four grid columns, followed by the top offsets of the four rows, all in
	/// surface pixels; TryDispatchTenRefsFlagged on images[0] fills all eight together with the
	/// cell size.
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
	/// Selected cell as column + 4 * row, so 0..15; for example, 6 is column2, row1.
	/// </summary>
	private int currentState;
	private static CriticalLock instancesLock;
	/// <summary>
	/// Registry of all buttons; a null slot is free, and the array grows in steps of 1024.
	/// </summary>
	private static ThemedButton[] instances;

	static ThemedButton()
	{
		instancesLock = new CriticalLock();
		instances = new ThemedButton[1024];
		for (int i = 0; i < instances.Length; i++)
		{
			instances[i] = null;
		}
	}

	/// <summary>
	/// The shorter overloads default handler to null and visible, enabled and linkPanel to true.
	/// </summary>
	internal static ThemedButton Create(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size)
	{
		return Create(parent, color, location, size, null, true, true, true);
	}

	internal static ThemedButton Create(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, ClickHandler handler)
	{
		return Create(parent, color, location, size, handler, true, true, true);
	}

	internal static ThemedButton Create(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, ClickHandler handler, bool visible)
	{
		return Create(parent, color, location, size, handler, visible, true, true);
	}

	internal static ThemedButton Create(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, ClickHandler handler, bool visible, bool enabled)
	{
		return Create(parent, color, location, size, handler, visible, enabled, true);
	}

	/// <summary>
	/// A null parent throws; after construction, the parent's SetParent receives the new button.
	/// </summary>
	internal static ThemedButton Create(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, ClickHandler handler, bool visible, bool enabled, bool linkPanel)
	{
		ThemedButton button = null;
		if (parent == null)
		{
			throw new InvalidArgumentException();
		}
		button = new ThemedButton(parent, color, location, size, handler, visible, enabled, linkPanel);
		parent.SetParent(button);
		return button;
	}

	/// <summary>
	/// When false, no owning panel is ever looked up, so NotifyPanel does nothing and the click
	/// handler never runs.
	/// </summary>
	private bool linkToPanel = true;
	/// <summary>
	/// Cursor restored when the busy count returns to zero.
	/// </summary>
	private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;
	private System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursors.Default;
	/// <summary>
	/// Stays true until the constructor ends, so the setters it calls neither notify the host nor
	/// let Arrange rebuild the surface.
	/// </summary>
	private bool initializing = true;
	/// <summary>
	/// Deactivate sets this flag, Reset clears it, and SetEnabled(true) sets it; drawing,
	/// ContainsPoint and the hit tests all need it true.
	/// </summary>
	private bool pressed = true;
	private System.Drawing.Size size = default(System.Drawing.Size);
	/// <summary>
	/// Written by SetVisible; hit tests select cells only when it is true.
	/// </summary>
	private bool dragging = true;
	/// <summary>
	/// Owned original images, one per cell, all with the same extents.
	/// </summary>
	private PixelBuffer[] images = new PixelBuffer[16];
	/// <summary>
	/// What ComposeGrid draws: each slot is either the very object in images[i], when that original
	/// already has the cell size, or a separate buffer fitted to the cell size.
	/// </summary>
	private PixelBuffer[] scaledImages = new PixelBuffer[16];
	/// <summary>
	/// Fitted buffers set aside so that a later refit can stamp into them instead of allocating new
	/// ones.
	/// </summary>
	private PixelBuffer[] spareImages = new PixelBuffer[16];
	private System.Drawing.Point location = default(System.Drawing.Point);

	private ThemedButton(IControlElement parent, uint color, System.Drawing.Point location, System.Drawing.Size size, ClickHandler handler, bool visible, bool enabled, bool linkPanel)
	{
		// Opens a suspension that the Arrange below closes, so the setters in between don't
		// rebuild anything. Because initializing is still true, that Arrange does nothing either,
		// and the first Paint builds the surface.
		this.Show();
		clickHandler = handler;
		// The cast throws InvalidCastException unless parent is a Control.
		host = (System.Windows.Forms.Control)(object)parent;
		backgroundColor = color;
		linkToPanel = linkPanel;
		// Starting at 1x1 means SetSize sees a change for any other size and routes it through
		// SetLeft/SetTop, which reject values below 1.
		this.size = new System.Drawing.Size(1, 1);
		this.SetLocation(location);
		this.SetSize(size);
		// Visibility and enabled state are stored as the dragging and pressed flags.
		this.SetVisible(visible);
		SetEnabled(enabled);
		this.Arrange();
		RegisterInstance(this);
		initializing = false;
	}

	/// <summary>
	/// Puts the button in the first free slot of the shared array and grows the array by 1024 when
	/// it is full; with 1024 buttons registered, the array becomes 2048 long and the new button
	/// lands at index 1024.
	/// </summary>
	private static void RegisterInstance(ThemedButton button)
	{
		int token = 0;
		ThemedButton[] oldInstances = null;
		if (button == null)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			do
			{
				// TryEnter is retried until it hands back a nonzero token, which Exit then needs.
				instancesLock.TryEnter(ref token);
			}
			while (token == 0);
			// Registering the same button twice throws.
			for (int i = 0; i < instances.Length; i++)
			{
				if ((object)instances[i] == (object)button)
				{
					throw new InvalidStateException();
				}
			}
			for (int i = 0; i < instances.Length; i++)
			{
				if (instances[i] == null)
				{
					instances[i] = button;
					instancesLock.Exit(token);
					return;
				}
			}
			// Entries are copied into the larger array and cleared in the old one.
			oldInstances = instances;
			instances = new ThemedButton[oldInstances.Length + 1024];
			for (int i = 0; i < oldInstances.Length; i++)
			{
				instances[i] = oldInstances[i];
				oldInstances[i] = null;
			}
			instances[oldInstances.Length] = button;
			for (int i = oldInstances.Length + 1; i < instances.Length; i++)
			{
				instances[i] = null;
			}
			oldInstances = null;
			instancesLock.Exit(token);
		}
		catch (System.Exception)
		{
			if (token != 0)
			{
				instancesLock.Exit(token);
			}
		}
	}

	public System.Drawing.Point Location()
	{
		return location;
	}

	/// <summary>
	/// Returns Desaturate(13) of the stored buffer, or null before any images are set; indexes of
	/// 16 or more throw.
	/// </summary>
	internal PixelBuffer GetImage(uint index)
	{
		if ((long)index >= images.Length)
		{
			throw new InvalidArgumentException();
		}
		if (images[(int)index] == null)
		{
			return null;
		}
		return images[(int)index].Desaturate(13u);
	}

	public System.Drawing.Size ElementSize()
	{
		return size;
	}

	internal int GetState()
	{
		return currentState;
	}

	/// <summary>
	/// Runs on each state change. When the owning panel is known, it is counted first, then the
	/// click handler runs, then the host's section is activated; without a panel nothing runs, not
	/// even the handler.
	/// </summary>
	private void NotifyPanel()
	{
		if (linkToPanel && GetHost() != null && owningPanel == null)
		{
			owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)(object)host);
		}
		if (owningPanel != null)
		{
			owningPanel.CountPopupEntry();
			if (clickHandler != null)
			{
				clickHandler(this);
			}
			TitledStackPanel.ActivateSection((IControlElement)(object)host);
		}
	}

	/// <summary>
	/// Runs the surface's frame call at the current cell's top-left corner (column state % 4, row
	/// state / 4), using scaledImages[0]'s extents as the cell size; state 9 uses column1 and row2.
	/// A false return, or a state outside 0..15, throws InvalidStateException. Both surface and
	/// scaledImages[0] must be set.
	/// </summary>
	private void ApplyStateFrame()
	{
		bool done = false;
		switch (currentState)
		{
			case 0:
				if (!surface.TryInvokeFiveIntsRefBool(column0, row0, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 1:
				if (!surface.TryInvokeFiveIntsRefBool(column1, row0, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 2:
				if (!surface.TryInvokeFiveIntsRefBool(column2, row0, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 3:
				if (!surface.TryInvokeFiveIntsRefBool(column3, row0, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 4:
				if (!surface.TryInvokeFiveIntsRefBool(column0, row1, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 5:
				if (!surface.TryInvokeFiveIntsRefBool(column1, row1, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 6:
				if (!surface.TryInvokeFiveIntsRefBool(column2, row1, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 7:
				if (!surface.TryInvokeFiveIntsRefBool(column3, row1, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 8:
				if (!surface.TryInvokeFiveIntsRefBool(column0, row2, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 9:
				if (!surface.TryInvokeFiveIntsRefBool(column1, row2, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 10:
				if (!surface.TryInvokeFiveIntsRefBool(column2, row2, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 11:
				if (!surface.TryInvokeFiveIntsRefBool(column3, row2, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 12:
				if (!surface.TryInvokeFiveIntsRefBool(column0, row3, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 13:
				if (!surface.TryInvokeFiveIntsRefBool(column1, row3, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 14:
				if (!surface.TryInvokeFiveIntsRefBool(column2, row3, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			case 15:
				if (!surface.TryInvokeFiveIntsRefBool(column3, row3, scaledImages[0].GetOriginX(), scaledImages[0].GetOriginY(), 2, ref done))
				{
					throw new InvalidStateException();
				}
				break;
			default:
				throw new InvalidStateException();
		}
	}

	internal void SetState(int state)
	{
		// Setting the same state again does nothing, not even notify the panel.
		if (state != currentState)
		{
			// The frame call runs on the old cell before the state changes and then on the new
			// cell. Without fitted images both calls are skipped, but the state still updates and
			// the panel is still notified.
			if (scaledImages[0] != null && currentState >= 0 && currentState <= 15)
			{
				ApplyStateFrame();
			}
			// No range check here: with images loaded, a value outside 0..15 makes ApplyStateFrame
			// throw after currentState has already changed.
			currentState = state;
			if (scaledImages[0] != null)
			{
				ApplyStateFrame();
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !initializing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}
			NotifyPanel();
		}
	}

	/// <summary>
	/// Moves the button without touching the surface; the host gets SetHitTarget(this, true), the
	/// form used for geometry changes, while changes to the look pass false.
	/// </summary>
	public void SetLocation(System.Drawing.Point location)
	{
		this.location = location;
		dirty = true;
		if (suspendCount == 0 && pressed && IsActive() && !initializing)
		{
			(host as IClickable).SetHitTarget(this, true);
		}
	}

	/// <summary>
	/// Wraps SetLeft and SetTop in one Show/Arrange pair so that the nested calls don't close the
	/// suspension. Traced from 0: Show gives 1, SetLeft goes to 2 and back to 1, SetTop does the
	/// same, and the final Arrange reaches 0 and rebuilds if dirty and the surface no longer
	/// matches.
	/// </summary>
	public void SetSize(System.Drawing.Size size)
	{
		if (size.Width != Width() || size.Height != Height())
		{
			Show();
			SetLeft(size.Width);
			SetTop(size.Height);
			this.Arrange();
		}
	}

	/// <summary>
	/// Sets size.Width; values below 1 throw.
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
			this.Arrange();
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, true);
			}
		}
	}

	/// <summary>
	/// Sets size.Height under the same rules as SetLeft.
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
			this.Arrange();
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, true);
			}
		}
	}

	public System.Windows.Forms.Control GetHost()
	{
		return host;
	}

	/// <summary>
	/// Brings the surface to the control size. It is created on first use. If it exists with
	/// extents other than Width()/Height(), it is resized and filled with the background; when
	/// images are loaded, the cell size and offsets are then recomputed from images[0] and the
	/// cells are refitted and recomposed. A surface that already matches is left alone.
	/// </summary>
	private void RebuildSurface()
	{
		int width = 0;
		int height = 0;
		if (surface == null)
		{
			surface = PooledBitmap.CreateWithFormat((uint)9, Width(), Height(), backgroundColor);
		}
		else if (surface.GetOriginX() != Width() || surface.GetOriginY() != Height())
		{
			if (images[0] != null)
			{
				surface.ResizeAndFill((uint)9, Width(), Height(), backgroundColor);
				// Fills width/height with the new cell size and all eight offsets for the new
				// surface extents.
				if (!images[0].TryDispatchTenRefsFlagged(surface.GetOriginX(), surface.GetOriginY(), ref width, ref height, ref column0, ref column1, ref column2, ref column3, ref row0, ref row1, ref row2, ref row3, false))
				{
					throw new InvalidStateException();
				}
				// Slot 0 stands for all sixteen. When the originals were drawn directly but no
				// longer have the cell size, fitted buffers are made, either by stamping into
				// spares or by creating new ones with Contrast.
				if ((object)scaledImages[0] == (object)images[0])
				{
					if (images[0].GetOriginX() != width || images[0].GetOriginY() != height)
					{
						for (int i = 0; i < images.Length; i++)
						{
							if (spareImages[i] != null)
							{
								scaledImages[i] = spareImages[i];
								spareImages[i] = null;
								if (!images[i].StampMasked((uint)13, scaledImages[i] as PooledBitmap, width, height))
								{
									throw new InvalidStateException();
								}
							}
							else
							{
								scaledImages[i] = images[i].Contrast((uint)13, width, height);
								if (scaledImages[i] == null)
								{
									throw new InvalidStateException();
								}
							}
						}
					}
					surface.ComposeGrid(scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], scaledImages[15], true, backgroundColor);
					// The selected cell's frame call is rerun after each recompose.
					if (currentState >= 0 && currentState <= 15)
					{
						ApplyStateFrame();
					}
					dirty = true;
					if (suspendCount == 0 && pressed && IsActive() && !initializing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
					return;
				}
				// Fitted buffers are in use and the cell size changed. If the originals now fit
				// exactly, the fitted buffers move to spareImages and the originals are drawn
				// directly; otherwise the originals are stamped again into the existing fitted
				// buffers at the new size.
				if (width != scaledImages[0].GetOriginX() || height != scaledImages[0].GetOriginY())
				{
					if (images[0].GetOriginX() == width && images[0].GetOriginY() == height)
					{
						for (int i = 0; i < images.Length; i++)
						{
							spareImages[i] = scaledImages[i];
							scaledImages[i] = images[i];
						}
					}
					else
					{
						for (int i = 0; i < images.Length; i++)
						{
							if (!images[i].StampMasked((uint)13, scaledImages[i] as PooledBitmap, width, height))
							{
								throw new InvalidStateException();
							}
						}
					}
				}
				surface.ComposeGrid(scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], scaledImages[15], true, backgroundColor);
				if (currentState >= 0 && currentState <= 15)
				{
					ApplyStateFrame();
				}
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !initializing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}
			else
			{
				// No images: the surface is only resized and filled with the background color.
				surface.ResizeAndFill((uint)9, Width(), Height(), backgroundColor);
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !initializing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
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
		return pressed;
	}

	/// <summary>
	/// SetEnabled(true) lands here.
	/// </summary>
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
			// The condition leaves out pressed, which is now false, so the host is still notified
			// of this change.
			if (suspendCount == 0 && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	/// <summary>
	/// Toggles pressed: false becomes true through Deactivate, true becomes false through Reset.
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
	/// Maps enabled onto pressed; IsEnabled doesn't read this back but asks the host.
	/// </summary>
	public void SetEnabled(bool value)
	{
		if (value)
		{
			Deactivate();
		}
		else
		{
			Reset();
		}
	}

	/// <summary>
	/// A host that isn't an IControlElement makes the as-cast yield null, and the call then throws
	/// NullReferenceException.
	/// </summary>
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
	/// Toggles dragging the same way Activate toggles pressed.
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
	/// Visibility is kept in the dragging flag; IsActive asks the host instead.
	/// </summary>
	public void SetVisible(bool value)
	{
		if (value)
		{
			BeginDrag();
		}
		else
		{
			EndDrag();
		}
	}

	/// <summary>
	/// True only inside the bounds while pressed and the host is active; unlike IsHit, it ignores
	/// dragging, enabled and busy state and never changes the selection. Rectangle.Contains
	/// excludes the right and bottom edges: at (10,10) with size 20x20, (29,29) is inside and
	/// (30,10) is not.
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
	/// Turns a button-relative point into a state. Coordinates outside 0..Width-1 or 0..Height-1
	/// throw. The column is the last start not greater than x and the row the last start not
	/// greater than y, and the point must also lie within the cell's extents from scaledImages[0].
	/// Otherwise, or with no images loaded, the state stays. Example: columns and rows start at 2,
	/// 34, 66 and 98 with 30x30 cells, so x=40, y=70 gives column1, row2 and, since 40&lt;64 and
	/// 70&lt;96, state 9.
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
		if (scaledImages[0] != null)
		{
			if (x >= column3)
			{
				if (y >= row3)
				{
					if (x < column3 + scaledImages[0].GetOriginX() && y < row3 + scaledImages[0].GetOriginY())
					{
						SetState(15);
					}
				}
				else if (y >= row2)
				{
					if (x < column3 + scaledImages[0].GetOriginX() && y < row2 + scaledImages[0].GetOriginY())
					{
						SetState(11);
					}
				}
				else if (y >= row1)
				{
					if (x < column3 + scaledImages[0].GetOriginX() && y < row1 + scaledImages[0].GetOriginY())
					{
						SetState(7);
					}
				}
				else if (y >= row0 && x < column3 + scaledImages[0].GetOriginX() && y < row0 + scaledImages[0].GetOriginY())
				{
					SetState(3);
				}
			}
			else if (x >= column2)
			{
				if (y >= row3)
				{
					if (x < column2 + scaledImages[0].GetOriginX() && y < row3 + scaledImages[0].GetOriginY())
					{
						SetState(14);
					}
				}
				else if (y >= row2)
				{
					if (x < column2 + scaledImages[0].GetOriginX() && y < row2 + scaledImages[0].GetOriginY())
					{
						SetState(10);
					}
				}
				else if (y >= row1)
				{
					if (x < column2 + scaledImages[0].GetOriginX() && y < row1 + scaledImages[0].GetOriginY())
					{
						SetState(6);
					}
				}
				else if (y >= row0 && x < column2 + scaledImages[0].GetOriginX() && y < row0 + scaledImages[0].GetOriginY())
				{
					SetState(2);
				}
			}
			else if (x >= column1)
			{
				if (y >= row3)
				{
					if (x < column1 + scaledImages[0].GetOriginX() && y < row3 + scaledImages[0].GetOriginY())
					{
						SetState(13);
					}
				}
				else if (y >= row2)
				{
					if (x < column1 + scaledImages[0].GetOriginX() && y < row2 + scaledImages[0].GetOriginY())
					{
						SetState(9);
					}
				}
				else if (y >= row1)
				{
					if (x < column1 + scaledImages[0].GetOriginX() && y < row1 + scaledImages[0].GetOriginY())
					{
						SetState(5);
					}
				}
				else if (y >= row0 && x < column1 + scaledImages[0].GetOriginX() && y < row0 + scaledImages[0].GetOriginY())
				{
					SetState(1);
				}
			}
			else
			{
				// Points left of the first column select nothing. In the other columns, a y above
				// row0 fails the final test the same way, and a point in a gap, such as x=33 in
				// the example, also selects nothing.
				if (x < column0)
				{
					return;
				}
				if (y >= row3)
				{
					if (x < column0 + scaledImages[0].GetOriginX() && y < row3 + scaledImages[0].GetOriginY())
					{
						SetState(12);
					}
				}
				else if (y >= row2)
				{
					if (x < column0 + scaledImages[0].GetOriginX() && y < row2 + scaledImages[0].GetOriginY())
					{
						SetState(8);
					}
				}
				else if (y >= row1)
				{
					if (x < column0 + scaledImages[0].GetOriginX() && y < row1 + scaledImages[0].GetOriginY())
					{
						SetState(4);
					}
				}
				else if (y >= row0 && x < column0 + scaledImages[0].GetOriginX() && y < row0 + scaledImages[0].GetOriginY())
				{
					SetState(0);
				}
			}
		}
	}

	/// <summary>
	/// Returns true for any point inside the bounds while pressed and active. This holds even when
	/// cell selection is skipped because the button isn't dragging, isn't enabled, or is busy while
	/// ignoreBusy is false.
	/// </summary>
	public bool IsHit(System.Drawing.Point point)
	{
		int x = 0;
		int y = 0;
		bool handled = false;
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				if (IsDragging() && IsEnabled())
				{
					if (busyCount == 0 || ignoreBusy)
					{
						if (linkToPanel && GetHost() != null && owningPanel == null)
						{
							owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)(object)host);
						}
						// Routing runs before SelectCellAt, and so before any SetState call
						// notifies the panel.
						if (linkToPanel)
						{
							CollapsiblePanel.RouteActivation(host, ref handled);
						}
						// Contains above guarantees the range that SelectCellAt requires.
						x = point.X - this.Location().X;
						y = point.Y - this.Location().Y;
						SelectCellAt(x, y);
					}
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Same tests and result as IsHit, but without the panel lookup and routing step.
	/// </summary>
	public bool IsOver(System.Drawing.Point point)
	{
		int x = 0;
		int y = 0;
		if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				if (IsDragging() && IsEnabled())
				{
					if (busyCount == 0 || ignoreBusy)
					{
						x = point.X - this.Location().X;
						y = point.Y - this.Location().Y;
						SelectCellAt(x, y);
					}
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Paints only when not suspended, pressed, the host is active and the clip overlaps the
	/// button's bounds.
	/// </summary>
	public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
	{
		if (suspendCount == 0 && IsPressed() && IsActive() && clip.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(location.X, location.Y), size)))
		{
			Paint(graphics, clip);
		}
	}

	/// <summary>
	/// Clears dirty before painting and builds a missing surface, which for a new button happens
	/// here because the constructor's Arrange skips it. With a null graphics, only the build
	/// happens.
	/// </summary>
	private void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
	{
		if (suspendCount == 0 && IsPressed() && IsActive())
		{
			dirty = false;
			if (surface == null)
			{
				RebuildSurface();
			}
			if (graphics != null)
			{
				surface.PaintTo(graphics, this.Location().X, this.Location().Y);
			}
		}
	}

	/// <summary>
	/// Validates a caller's image set and installs copies of it. An array length other than 16
	/// throws; a null array, a null entry, or any entry whose extents differ from entry 0 instead
	/// clears the current images, if any. Nothing changes when every current image IsCompatibleWith
	/// its counterpart. Each caller buffer goes through Desaturate(13); if any result is null, the
	/// results made so far are disposed and null is passed on, which clears.
	/// </summary>
	internal void SetImages(PixelBuffer[] newImages)
	{
		PixelBuffer[] copies = null;
		bool invalid = false;
		bool unchanged = true;
		if (newImages != null)
		{
			if (newImages.Length != images.Length)
			{
				throw new InvalidArgumentException();
			}
			invalid = false;
			for (int i = 0; i < images.Length; i++)
			{
				if (newImages[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0)
				{
					if (newImages[0].GetOriginX() != newImages[i].GetOriginX() || newImages[0].GetOriginY() != newImages[i].GetOriginY())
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
			if (images[0] != null)
			{
				ReplaceImages(null);
			}
			return;
		}
		if (images[0] != null)
		{
			unchanged = true;
			for (int i = 0; i < images.Length; i++)
			{
				if (!images[i].IsCompatibleWith(newImages[i]))
				{
					unchanged = false;
					break;
				}
			}
			if (unchanged)
			{
				return;
			}
			// The same copy step as the first-time path below.
			copies = new PixelBuffer[images.Length];
			for (int i = 0; i < images.Length; i++)
			{
				copies[i] = newImages[i].Desaturate((uint)13);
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
			ReplaceImages(copies);
			return;
		}
		copies = new PixelBuffer[images.Length];
		for (int i = 0; i < images.Length; i++)
		{
			copies[i] = newImages[i].Desaturate((uint)13);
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
		ReplaceImages(copies);
	}

	/// <summary>
	/// Takes ownership of the entries in newImages: each one is stored or disposed and then nulled
	/// in the caller's array. A wrong count throws. Otherwise, invalid input disposes what was
	/// passed and clears any loaded images. Slots whose current image IsCompatibleWith the new one
	/// keep the old buffer and dispose the new one; if all sixteen match, nothing else happens.
	/// </summary>
	internal void ReplaceImages(PixelBuffer[] newImages)
	{
		int width = 0;
		int height = 0;
		bool hadImages = false;
		bool invalid = false;
		bool unchanged = true;
		bool sameSize = false;
		if (newImages != null)
		{
			if (newImages.Length != images.Length)
			{
				throw new InvalidArgumentException();
			}
			invalid = false;
			for (int i = 0; i < images.Length; i++)
			{
				if (newImages[i] == null)
				{
					invalid = true;
					break;
				}
				if (i > 0)
				{
					if (newImages[0].GetOriginX() != newImages[i].GetOriginX() || newImages[0].GetOriginY() != newImages[i].GetOriginY())
					{
						invalid = true;
						break;
					}
				}
			}
			if (invalid)
			{
				for (int i = 0; i < images.Length; i++)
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
		// The layout step below reads the surface extents, so the surface has to exist first.
		if (surface == null)
		{
			RebuildSurface();
		}
		if (images[0] != null)
		{
			hadImages = true;
			if (invalid == false)
			{
				unchanged = true;
				for (int i = 0; i < images.Length; i++)
				{
					if (!images[i].IsCompatibleWith(newImages[i]))
					{
						unchanged = false;
					}
					else
					{
						newImages[i].Dispose();
						newImages[i] = null;
						// From here on, sameSize means at least one slot kept its old image; the
						// old cell size and offsets are then reused, and only the unmatched slots
						// are replaced.
						sameSize = true;
					}
				}
				if (unchanged)
				{
					return;
				}
			}
			// No slot was kept. If the new originals have the old extents, the old cell size and
			// offsets still apply. Either way, every old original is disposed and each separate
			// fitted buffer moves to spareImages.
			if (!sameSize)
			{
				if (!invalid && images[0].GetOriginX() == newImages[0].GetOriginX() && images[0].GetOriginY() == newImages[0].GetOriginY())
				{
					sameSize = true;
					width = scaledImages[0].GetOriginX();
					height = scaledImages[0].GetOriginY();
				}
				for (int i = 0; i < images.Length; i++)
				{
					// A slot pointing at the original itself is just dropped, since disposing
					// images[i] covers it.
					if ((object)scaledImages[i] == (object)images[i])
					{
						scaledImages[i] = null;
					}
					else
					{
						spareImages[i] = scaledImages[i];
						scaledImages[i] = null;
					}
					images[i].Dispose();
					images[i] = null;
				}
			}
			else
			{
				// Partial replacement: only slots that received a new image give up their old
				// original and fitted buffer.
				width = scaledImages[0].GetOriginX();
				height = scaledImages[0].GetOriginY();
				for (int i = 0; i < images.Length; i++)
				{
					if (newImages[i] != null)
					{
						if ((object)scaledImages[i] == (object)images[i])
						{
							scaledImages[i] = null;
						}
						else
						{
							spareImages[i] = scaledImages[i];
							scaledImages[i] = null;
						}
						images[i].Dispose();
						images[i] = null;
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
			hadImages = false;
		}
		if (!invalid)
		{
			// A fresh layout is computed only when no old cell size is reused.
			if (!sameSize && !newImages[0].TryDispatchTenRefsFlagged(surface.GetOriginX(), surface.GetOriginY(), ref width, ref height, ref column0, ref column1, ref column2, ref column3, ref row0, ref row1, ref row2, ref row3, false))
			{
				throw new InvalidStateException();
			}
			for (int i = 0; i < images.Length; i++)
			{
				if (newImages[i] != null)
				{
					images[i] = newImages[i];
					newImages[i] = null;
					// An original that already has the cell size is drawn directly; otherwise it
					// is fitted into a spare buffer or into a new one from Contrast(13).
					if (images[i].GetOriginX() == width && images[i].GetOriginY() == height)
					{
						scaledImages[i] = images[i];
						continue;
					}
					if (spareImages[i] != null)
					{
						scaledImages[i] = spareImages[i];
						spareImages[i] = null;
						if (!images[i].StampMasked((uint)13, scaledImages[i] as PooledBitmap, width, height))
						{
							throw new InvalidStateException();
						}
					}
					else
					{
						scaledImages[i] = images[i].Contrast((uint)13, width, height);
						if (scaledImages[i] == null)
						{
							throw new InvalidStateException();
						}
					}
				}
			}
			// ComposeGrid gets true only when images existed before and the layout was recomputed.
			if (hadImages && !sameSize)
			{
				surface.ComposeGrid(scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], scaledImages[15], true, backgroundColor);
			}
			else
			{
				surface.ComposeGrid(scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], scaledImages[15], false, backgroundColor);
			}
			if (currentState >= 0 && currentState <= 15)
			{
				ApplyStateFrame();
			}
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !initializing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
			return;
		}
		// Invalid input with images previously loaded ends here, after all old buffers were
		// disposed; the surface gets TryInvokeWithIntsAndFlags at the control size with the
		// background color.
		surface.TryInvokeWithIntsAndFlags(Width(), Height(), true, backgroundColor);
		dirty = true;
		if (suspendCount == 0 && pressed && IsActive() && !initializing)
		{
			(host as IClickable).SetHitTarget(this, false);
		}
	}

	internal bool HasImages()
	{
		// images[0] stands for the set, because ReplaceImages fills or empties all sixteen slots
		// together.
		if (images[0] != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Opens a suspension; calls may nest and must be paired with Arrange.
	/// </summary>
	public void Show()
	{
		suspendCount++;
	}

	/// <summary>
	/// Closes a suspension, and unbalanced calls throw. When the count reaches zero after
	/// construction and dirty is set, a missing or wrongly sized surface is rebuilt (RebuildSurface
	/// notifies the host itself in its resize branches); otherwise the host is told directly.
	/// </summary>
	public void Arrange()
	{
		suspendCount--;
		if (suspendCount < 0)
		{
			throw new InvalidStateException();
		}
		if (suspendCount == 0 && dirty && !initializing)
		{
			if (surface == null || surface.GetOriginX() != Width() || surface.GetOriginY() != Height())
			{
				RebuildSurface();
				return;
			}
			if (pressed && IsActive())
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void SetParent(IControlElement parent)
	{
		// Always throws InvalidStateException.
		throw new InvalidStateException();
	}

	public void SetBackColor(System.Drawing.Color color)
	{
	}

	/// <summary>
	/// Returns the Show/Arrange suspension depth.
	/// </summary>
	public int GetKind()
	{
		return suspendCount;
	}

	/// <summary>
	/// True exactly when the location is (0,0); IsReadOnly below applies the same test.
	/// </summary>
	public bool IsLocked()
	{
		System.Drawing.Point point = this.Location();
		if (point.X == 0)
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
		System.Drawing.Point point = this.Location();
		if (point.X == 0)
		{
			if (this.Location().Y == 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Marks the button busy. Only the outermost call saves the cursor and switches to the wait
	/// cursor, and each call must be paired with Repaint.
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
	/// Ends one busy level; an unbalanced call throws, and at zero the saved cursor comes back.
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
	/// While busy, this reports the cursor that will return instead of the wait cursor.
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
	/// Null and the wait cursor itself are rejected. While busy, only the saved cursor changes, so
	/// the new one appears when Repaint brings busyCount to zero.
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
			return;
		}
		currentCursor = cursor;
	}

	/// <summary>
	/// Returns the Update/Repaint busy depth.
	/// </summary>
	public int GetLayer()
	{
		return busyCount;
	}

	/// <summary>
	/// Called by NotifyPanel with this button after each state change, but only when an owning
	/// panel is found.
	/// </summary>
	public delegate void ClickHandler(ThemedButton button);
}
