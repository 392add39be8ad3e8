/*
 * A WinForms panel that holds child controls and custom-drawn children (shapes, text buttons,
 * renderables, icons, images). It paints them itself over a tiled background, hit-tests clicks
 * against them and sends hot keys to them. Nested layout and cursor counters keep each child's
 * layout suspension and blank-cursor state in step with this panel. A panel is built with its
 * layout suspended and a construction flag set. Children can only be added through AddChild until
 * CompleteBuild ends that state. Each new instance is also recorded in a static registry guarded
 * by a lock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class PanelContainer : Panel, IPinnable, IDisplayable, IBordered, IKeyHandler, ControlHost, IHostContainer, IAutoSizable, IResizable
{
	/// <summary>
	/// Sets up the registry with 1024 empty slots before any panel is registered.
	/// </summary>
	static PanelContainer()
	{
		registryLock = new SpinLock();
		PanelContainer.registry = new PanelContainer[1024];
		for (int i = 0; i < PanelContainer.registry.Length; i++)
		{
			PanelContainer.registry[i] = null;
		}
	}

	/// <summary>
	/// Creates an enabled, visible panel that accepts input and does not capture keys, and attaches
	/// it to host.
	/// </summary>
	internal static PanelContainer Create(IHostContainer host, Point location, Size size)
	{
		return PanelContainer.CreateInternal(host, location, size, true, true, true, false);
	}

	/// <summary>
	/// Same as Create but with the first flag given by the caller; the rest keep Create's defaults.
	/// </summary>
	internal static PanelContainer CreateWithVisibility(IHostContainer host, Point location, Size size, bool enabled)
	{
		return PanelContainer.CreateInternal(host, location, size, enabled, true, true, false);
	}

	internal static PanelContainer CreateWithEnabledState(IHostContainer host, Point location, Size size, bool enabled, bool visible)
	{
		return PanelContainer.CreateInternal(host, location, size, enabled, visible, true, false);
	}

	internal static PanelContainer CreateWithInputFlags(IHostContainer host, Point location, Size size, bool enabled, bool visible, bool acceptsInput)
	{
		return PanelContainer.CreateInternal(host, location, size, enabled, visible, acceptsInput, false);
	}

	/// <summary>
	/// A null host raises IndexFault before anything is built. The panel comes back still under
	/// construction with its layout suspended, so the caller must add its children and then call
	/// CompleteBuild. If host is itself a PanelContainer, host.AddChild throws once that host has
	/// completed its build.
	/// </summary>
	internal static PanelContainer CreateInternal(IHostContainer host, Point location, Size size, bool enabled, bool visible, bool acceptsInput, bool capturesKeys)
	{
		PanelContainer panel = null;
		if (host == null)
		{
			throw new IndexFault();
		}
		panel = new PanelContainer(location, size, enabled, visible, acceptsInput, capturesKeys);
		host.AddChild(panel);
		return panel;
	}

	/// <summary>
	/// BeginUpdate runs first so the size, location and flag changes below nest inside one
	/// suspended layout instead of each triggering a refresh. The matching EndUpdate comes from
	/// CompleteBuild. Field initializers have already set both flags to true, so
	/// SetEnabledFlag(true) and SetVisibleFlag(true) change nothing.
	/// </summary>
	private PanelContainer(Point location, Size size, bool enabled, bool visible, bool acceptsInput, bool capturesKeys)
	{
		this.BeginUpdate();
		base.SetStyle(ControlStyles.UserPaint, true);
		base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		this.DoubleBuffered = true;
		this.AutoSize = false;
		this.AutoScroll = false;
		this.BackColor = Color.White;
		// The tile must match BackColor; SetBackground later releases this tile when the colour
		// changes.
		this.backgroundTile = TileCache.GetSolidTile(Color.White);
		this.Margin = new Padding(0);
		this.BorderStyle = BorderStyle.None;
		this.SetLocation(location);
		this.SetSize(size);
		this.SetEnabledFlag(enabled);
		this.SetVisibleFlag(visible);
		this.acceptsInput = acceptsInput;
		this.capturesKeys = capturesKeys;
		PanelContainer.Register(this);
	}

	/// <summary>
	/// Adds the panel to the first empty registry slot. The work runs under registryLock, and the
	/// method spins until TryAcquire sets a nonzero token. A panel already present raises
	/// LimitFault inside the try. The catch releases the lock if it was taken, and the exception is
	/// not rethrown, so the panel is not stored twice.
	/// </summary>
	private static void Register(PanelContainer panel)
	{
		int token = 0;
		if (panel == null)
		{
			throw new IndexFault();
		}
		try
		{
			do
			{
				PanelContainer.registryLock.TryAcquire(ref token);
			}
			while (token == 0);
			// The duplicate scan covers the whole array, including slots after the first empty
			// one.
			for (int i = 0; i < PanelContainer.registry.Length; i++)
			{
				if (PanelContainer.registry[i] == panel)
				{
					throw new LimitFault();
				}
			}
			for (int j = 0; j < PanelContainer.registry.Length; j++)
			{
				if (PanelContainer.registry[j] == null)
				{
					PanelContainer.registry[j] = panel;
					PanelContainer.registryLock.Release(token);
					return;
				}
			}
			// With no free slot the array grows by 1024. For example, a full 1024-slot registry
			// becomes 2048 slots, the old entries are copied to 0–1023, and the new panel goes
			// into slot 1024.
			PanelContainer[] array = PanelContainer.registry;
			PanelContainer.registry = new PanelContainer[array.Length + 1024];
			for (int k = 0; k < array.Length; k++)
			{
				PanelContainer.registry[k] = array[k];
				array[k] = null;
			}
			PanelContainer.registry[array.Length] = panel;
			for (int l = array.Length + 1; l < PanelContainer.registry.Length; l++)
			{
				PanelContainer.registry[l] = null;
			}
			array = null;
			PanelContainer.registryLock.Release(token);
		}
		catch (Exception)
		{
			if (token != 0)
			{
				PanelContainer.registryLock.Release(token);
			}
		}
	}

	/// <summary>
	/// One-shot end of construction: it clears the flag and closes the update opened in the
	/// constructor, which can resume layout and invalidate the panel. Calling it again does
	/// nothing. After it, AddChild and OnControlAdded reject new children.
	/// </summary>
	public void CompleteBuild()
	{
		if (this.underConstruction)
		{
			this.underConstruction = false;
			this.EndUpdate();
		}
	}

	public bool IsUnderConstruction()
	{
		return this.underConstruction;
	}

	private void RefreshLayout()
	{
	}

	/// <summary>
	/// updateDepth counts nested update brackets. Only the outermost one opens a layout level, so
	/// many nested updates cost one BeginLayout/EndLayout pair.
	/// </summary>
	internal void BeginUpdate()
	{
		this.updateDepth++;
		if (this.updateDepth == 1)
		{
			this.BeginLayout();
		}
	}

	/// <summary>
	/// Calls must pair with BeginUpdate. Going below zero raises IndexFault, after the counter has
	/// already been decremented.
	/// </summary>
	internal void EndUpdate()
	{
		this.updateDepth--;
		if (this.updateDepth < 0)
		{
			throw new IndexFault();
		}
		if (this.updateDepth == 0)
		{
			this.RefreshLayout();
			this.EndLayout();
		}
	}

	public Point GetLocation()
	{
		return base.Location;
	}

	public Size GetSize()
	{
		return base.Size;
	}

	public void SetLocation(Point location)
	{
		base.Location = location;
	}

	/// <summary>
	/// Does nothing when the size is unchanged. Otherwise width and height are set inside one
	/// layout bracket, so the panel refreshes once rather than after each dimension.
	/// </summary>
	public void SetSize(Size size)
	{
		if (size.Width != this.GetWidth() || size.Height != this.GetHeight())
		{
			this.BeginLayout();
			this.SetWidth(size.Width);
			this.SetHeight(size.Height);
			this.EndLayout();
		}
	}

	/// <summary>
	/// Widths below 1 raise IndexFault; for example, SetSize(new Size(0, 10)) throws here.
	/// </summary>
	public void SetWidth(int width)
	{
		if (width < 1)
		{
			throw new IndexFault();
		}
		base.Width = width;
	}

	public void SetHeight(int height)
	{
		if (height < 1)
		{
			throw new IndexFault();
		}
		base.Height = height;
	}

	public int GetWidth()
	{
		return base.Width;
	}

	public int GetHeight()
	{
		return base.Height;
	}

	/// <summary>
	/// visibleFlag is this panel's own requested state. IsVisible reads Control.Visible, which is
	/// also false while an ancestor is hidden.
	/// </summary>
	public bool GetVisibleFlag()
	{
		return this.visibleFlag;
	}

	/// <summary>
	/// base.Visible is touched only when the flag actually changes, so repeated calls cause no
	/// extra work.
	/// </summary>
	public void ShowFlag()
	{
		if (!this.visibleFlag)
		{
			this.visibleFlag = true;
			base.Visible = true;
		}
	}

	public void HideFlag()
	{
		if (this.visibleFlag)
		{
			this.visibleFlag = false;
			base.Visible = false;
		}
	}

	public void ToggleVisibleFlag()
	{
		if (!this.visibleFlag)
		{
			this.ShowFlag();
			return;
		}
		this.HideFlag();
	}

	public void SetVisibleFlag(bool visible)
	{
		if (visible)
		{
			this.ShowFlag();
			return;
		}
		this.HideFlag();
	}

	/// <summary>
	/// Reads Control.Enabled, which WinForms also reports as false when a parent is disabled;
	/// GetEnabledFlag returns only this panel's own setting.
	/// </summary>
	public bool IsControlEnabled()
	{
		return base.Enabled;
	}

	public bool IsVisible()
	{
		return base.Visible;
	}

	public bool GetEnabledFlag()
	{
		return this.enabledFlag;
	}

	/// <summary>
	/// As with the visibility pair, base.Enabled is written only on a real change of enabledFlag.
	/// </summary>
	public void EnableFlag()
	{
		if (!this.enabledFlag)
		{
			this.enabledFlag = true;
			base.Enabled = true;
		}
	}

	public void DisableFlag()
	{
		if (this.enabledFlag)
		{
			this.enabledFlag = false;
			base.Enabled = false;
		}
	}

	public void ToggleEnabledFlag()
	{
		if (!this.enabledFlag)
		{
			this.EnableFlag();
			return;
		}
		this.DisableFlag();
	}

	public void SetEnabledFlag(bool enabled)
	{
		if (enabled)
		{
			this.EnableFlag();
			return;
		}
		this.DisableFlag();
	}

	/// <summary>
	/// Runs when a control is added to Controls, which AddChild does only for children that are not
	/// canvas items. A null control, a control that is not an IHostContainer, or an add after
	/// CompleteBuild raises LimitFault. The layout depths must match what AddChild has already
	/// arranged. Plain hosts must be at this panel's depth. Pinnable children still under
	/// construction must be exactly one deeper, because of their own suspended build. Completed
	/// pinnable children must be at the same depth.
	/// </summary>
	protected sealed override void OnControlAdded(ControlEventArgs e)
	{
		base.OnControlAdded(e);
		if (e.Control != null)
		{
			if (!(e.Control is IHostContainer))
			{
				throw new LimitFault();
			}
			if (!this.underConstruction)
			{
				throw new LimitFault();
			}
			if (this.layoutDepth != (e.Control as IHostContainer).GetLayoutDepth() && !(e.Control is IPinnable))
			{
				throw new LimitFault();
			}
			if (this.layoutDepth != (e.Control as IHostContainer).GetLayoutDepth() - 1 && e.Control is IPinnable && (e.Control as IPinnable).IsUnderConstruction())
			{
				throw new LimitFault();
			}
			if (this.layoutDepth != (e.Control as IHostContainer).GetLayoutDepth() && e.Control is IPinnable && !(e.Control as IPinnable).IsUnderConstruction())
			{
				throw new LimitFault();
			}
			return;
		}
		else
		{
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Removing any control from this panel raises LimitFault, so children stay attached for the
	/// panel's lifetime.
	/// </summary>
	protected sealed override void OnControlRemoved(ControlEventArgs e)
	{
		throw new LimitFault();
	}

	/// <summary>
	/// Keeps a copy of the press so OnClick and OnDoubleClick can recover its position and button
	/// when they receive plain EventArgs.
	/// </summary>
	protected sealed override void OnMouseDown(MouseEventArgs e)
	{
		this.lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		base.OnMouseDown(e);
	}

	protected sealed override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		// Resets the stored press to the (-1, -1) marker after the base handler runs. A click that
		// arrives later without its own coordinates then raises LimitFault.
		this.lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}

	/// <summary>
	/// Right clicks go only to ClickDispatcher and skip hit-testing. Other clicks are dispatched,
	/// then hit-tested in the order buttons, renderables, shapes, images, icons. The first child
	/// whose HandleMouseClick returns true becomes activeChild and testing stops. If nothing is
	/// hit, the panel itself becomes active.
	/// </summary>
	protected sealed override void OnClick(EventArgs e)
	{
		bool handled = false;
		MouseEventArgs mouseEventArgs = null;
		bool hit = false;
		Point point = default(Point);
		if (e is MouseEventArgs)
		{
			mouseEventArgs = e as MouseEventArgs;
			point.X = mouseEventArgs.X;
			point.Y = mouseEventArgs.Y;
			if (mouseEventArgs.Button == MouseButtons.Right)
			{
				ClickDispatcher.Dispatch(this, ref handled);
				return;
			}
		}
		else
		{
			// Without mouse arguments the position comes from the last press; a negative
			// coordinate means no press is pending.
			if (this.lastMouseDown.X < 0 || this.lastMouseDown.Y < 0)
			{
				throw new LimitFault();
			}
			point.X = this.lastMouseDown.X;
			point.Y = this.lastMouseDown.Y;
			if (this.lastMouseDown.Button == MouseButtons.Right)
			{
				ClickDispatcher.Dispatch(this, ref handled);
				return;
			}
		}
		ClickDispatcher.Dispatch(this, ref handled);
		hit = false;
		if (this.buttons != null)
		{
			for (int i = 0; i < this.buttons.Length; i++)
			{
				hit = this.buttons[i].HandleMouseClick(point);
				if (hit)
				{
					this.activeChild = this.buttons[i];
					return;
				}
			}
		}
		hit = false;
		if (this.renderables != null)
		{
			for (int j = 0; j < this.renderables.Length; j++)
			{
				hit = this.renderables[j].HandleMouseClick(point);
				if (hit)
				{
					this.activeChild = this.renderables[j];
					return;
				}
			}
		}
		hit = false;
		if (this.shapes != null)
		{
			for (int k = 0; k < this.shapes.Length; k++)
			{
				hit = this.shapes[k].HandleMouseClick(point);
				if (hit)
				{
					this.activeChild = this.shapes[k];
					return;
				}
			}
		}
		hit = false;
		if (this.images != null)
		{
			for (int l = 0; l < this.images.Length; l++)
			{
				hit = this.images[l].HandleMouseClick(point);
				if (hit)
				{
					this.activeChild = this.images[l];
					return;
				}
			}
		}
		hit = false;
		if (this.icons != null)
		{
			for (int m = 0; m < this.icons.Length; m++)
			{
				hit = this.icons[m].HandleMouseClick(point);
				if (hit)
				{
					this.activeChild = this.icons[m];
					return;
				}
			}
		}
		this.activeChild = this;
	}

	/// <summary>
	/// Unlike OnClick, nothing goes to ClickDispatcher, and right double-clicks are ignored
	/// entirely. The same hit order applies.
	/// </summary>
	protected sealed override void OnDoubleClick(EventArgs e)
	{
		MouseEventArgs mouseEventArgs = null;
		bool hit = false;
		Point point = default(Point);
		if (e is MouseEventArgs)
		{
			mouseEventArgs = (e as MouseEventArgs);
			point.X = mouseEventArgs.X;
			point.Y = mouseEventArgs.Y;
			if (mouseEventArgs.Button == MouseButtons.Right)
			{
				return;
			}
		}
		else
		{
			if (this.lastMouseDown.X < 0 || this.lastMouseDown.Y < 0)
			{
				throw new LimitFault();
			}
			point.X = this.lastMouseDown.X;
			point.Y = this.lastMouseDown.Y;
			if (this.lastMouseDown.Button == MouseButtons.Right)
			{
				return;
			}
		}
		hit = false;
		if (this.buttons != null)
		{
			for (int i = 0; i < this.buttons.Length; i++)
			{
				hit = this.buttons[i].HandleMouseClick(point);
				if (hit)
				{
					this.activeChild = this.buttons[i];
					return;
				}
			}
		}
		hit = false;
		if (this.renderables != null)
		{
			for (int j = 0; j < this.renderables.Length; j++)
			{
				// Only a renderable made active by the preceding click gets the double-click call;
				// any other renderable is treated as receiving a fresh single click.
				if (this.activeChild == this.renderables[j])
				{
					hit = this.renderables[j].HandleMouseDoubleClick(point);
				}
				else
				{
					hit = this.renderables[j].HandleMouseClick(point);
				}
				if (hit)
				{
					this.activeChild = this.renderables[j];
					return;
				}
			}
		}
		hit = false;
		if (this.shapes != null)
		{
			for (int k = 0; k < this.shapes.Length; k++)
			{
				hit = this.shapes[k].HandleMouseClick(point);
				if (hit)
				{
					this.activeChild = this.shapes[k];
					return;
				}
			}
		}
		hit = false;
		if (this.images != null)
		{
			for (int l = 0; l < this.images.Length; l++)
			{
				hit = this.images[l].HandleMouseClick(point);
				if (hit)
				{
					this.activeChild = this.images[l];
					return;
				}
			}
		}
		hit = false;
		if (this.icons != null)
		{
			for (int m = 0; m < this.icons.Length; m++)
			{
				hit = this.icons[m].HandleMouseClick(point);
				if (hit)
				{
					this.activeChild = this.icons[m];
					return;
				}
			}
		}
		this.activeChild = this;
	}

	/// <summary>
	/// Repaints one icon after it changes. The icon must be in this panel's icons, otherwise
	/// IndexFault. While any layout level is open, nothing is invalidated, because the closing
	/// EndLayout invalidates the whole panel. With full set, the layout is refreshed and the whole
	/// panel invalidated; otherwise only the icon's rectangle is invalidated.
	/// </summary>
	public void RefreshChildO1(CanvasIcon child, bool full)
	{
		bool found = false;
		if (this.icons == null || this.icons.Length == 0)
		{
			throw new IndexFault();
		}
		for (int i = 0; i < this.icons.Length; i++)
		{
			if (this.icons[i] == child)
			{
				found = true;
				break;
			}
		}
		if (!found)
		{
			throw new IndexFault();
		}
		if (this.layoutDepth != 0)
		{
			return;
		}
		if (!this.layoutFrozen && full)
		{
			this.RefreshLayout();
		}
		// Repaint happens only when this panel and its parent host are both out of layout. The
		// overlap test uses X and width alone. For example, on a 40-wide panel, an icon at X = -30
		// with width 20 (right edge -10) is skipped, and one at X = 50 is skipped since 50 ≥ 40.
		if (this.visibleFlag && this.IsVisible() && base.Parent != null && (base.Parent as IHostContainer).GetLayoutDepth() == 0)
		{
			Point point = child.GetLocation();
			if (point.X + child.GetWidth() > 0)
			{
				point = child.GetLocation();
				if (point.X < this.GetWidth())
				{
					if (full)
					{
						base.Invalidate();
						return;
					}
					base.Invalidate(new Rectangle(child.GetLocation().X, child.GetLocation().Y, child.GetWidth(), child.GetHeight()));
				}
			}
		}
	}

	/// <summary>
	/// Same refresh rules as RefreshChildO1 for a member of images, except that a non-member raises
	/// LimitFault.
	/// </summary>
	public void RefreshChildN1(CanvasImage child, bool full)
	{
		bool found = false;
		if (this.images == null || this.images.Length == 0)
		{
			throw new IndexFault();
		}
		for (int i = 0; i < this.images.Length; i++)
		{
			if (this.images[i] == child)
			{
				found = true;
				break;
			}
		}
		if (!found)
		{
			throw new LimitFault();
		}
		if (this.layoutDepth != 0)
		{
			return;
		}
		if (!this.layoutFrozen && full)
		{
			this.RefreshLayout();
		}
		if (this.visibleFlag && this.IsVisible() && base.Parent != null && (base.Parent as IHostContainer).GetLayoutDepth() == 0)
		{
			Point point = child.GetLocation();
			if (point.X + child.GetWidth() > 0)
			{
				point = child.GetLocation();
				if (point.X < this.GetWidth())
				{
					if (full)
					{
						base.Invalidate();
						return;
					}
					base.Invalidate(new Rectangle(child.GetLocation().X, child.GetLocation().Y, child.GetWidth(), child.GetHeight()));
				}
			}
		}
	}

	/// <summary>
	/// Same refresh rules for a member of shapes; a null or empty collection raises IndexFault and
	/// a non-member LimitFault.
	/// </summary>
	public void RefreshChildM2(CanvasShape child, bool full)
	{
		bool found = false;
		if (this.shapes == null || this.shapes.Length == 0)
		{
			throw new IndexFault();
		}
		for (int i = 0; i < this.shapes.Length; i++)
		{
			if (this.shapes[i] == child)
			{
				found = true;
				break;
			}
		}
		if (!found)
		{
			throw new LimitFault();
		}
		if (this.layoutDepth != 0)
		{
			return;
		}
		if (!this.layoutFrozen && full)
		{
			this.RefreshLayout();
		}
		if (this.visibleFlag && this.IsVisible() && base.Parent != null && (base.Parent as IHostContainer).GetLayoutDepth() == 0)
		{
			Point point = child.GetLocation();
			if (point.X + child.GetWidth() > 0)
			{
				point = child.GetLocation();
				if (point.X < this.GetWidth())
				{
					if (full)
					{
						base.Invalidate();
						return;
					}
					base.Invalidate(new Rectangle(child.GetLocation().X, child.GetLocation().Y, child.GetWidth(), child.GetHeight()));
				}
			}
		}
	}

	/// <summary>
	/// Same refresh rules for a member of renderables; here both the empty case and a non-member
	/// raise LimitFault.
	/// </summary>
	public void RefreshChildM1(IRenderable child, bool full)
	{
		bool found = false;
		if (this.renderables == null || this.renderables.Length == 0)
		{
			throw new LimitFault();
		}
		for (int i = 0; i < this.renderables.Length; i++)
		{
			if (this.renderables[i] == child)
			{
				found = true;
				break;
			}
		}
		if (!found)
		{
			throw new LimitFault();
		}
		if (this.layoutDepth != 0)
		{
			return;
		}
		if (!this.layoutFrozen && full)
		{
			this.RefreshLayout();
		}
		if (this.visibleFlag && this.IsVisible() && base.Parent != null && (base.Parent as IHostContainer).GetLayoutDepth() == 0)
		{
			Point point = child.GetLocation();
			if (point.X + child.GetWidth() > 0)
			{
				point = child.GetLocation();
				if (point.X < this.GetWidth())
				{
					if (full)
					{
						base.Invalidate();
						return;
					}
					base.Invalidate(new Rectangle(child.GetLocation().X, child.GetLocation().Y, child.GetWidth(), child.GetHeight()));
				}
			}
		}
	}

	/// <summary>
	/// Same refresh rules for a member of buttons.
	/// </summary>
	public void RefreshChildB1(TextButton child, bool full)
	{
		bool found = false;
		if (this.buttons == null || this.buttons.Length == 0)
		{
			throw new IndexFault();
		}
		for (int i = 0; i < this.buttons.Length; i++)
		{
			if (this.buttons[i] == child)
			{
				found = true;
				break;
			}
		}
		if (!found)
		{
			throw new LimitFault();
		}
		if (this.layoutDepth != 0)
		{
			return;
		}
		if (!this.layoutFrozen && full)
		{
			this.RefreshLayout();
		}
		if (this.visibleFlag && this.IsVisible() && base.Parent != null && (base.Parent as IHostContainer).GetLayoutDepth() == 0)
		{
			Point point = child.GetLocation();
			if (point.X + child.GetWidth() > 0)
			{
				point = child.GetLocation();
				if (point.X < this.GetWidth())
				{
					if (full)
					{
						base.Invalidate();
						return;
					}
					base.Invalidate(new Rectangle(child.GetLocation().X, child.GetLocation().Y, child.GetWidth(), child.GetHeight()));
				}
			}
		}
	}

	/// <summary>
	/// Only the first level suspends WinForms layout, but every call is passed on to all children.
	/// Each child's depth therefore rises in step with this panel and keeps its offset (for
	/// example, one extra level while the child is still under construction).
	/// </summary>
	public void BeginLayout()
	{
		this.layoutDepth++;
		if (this.layoutDepth == 1)
		{
			base.SuspendLayout();
		}
		if (this.children != null)
		{
			for (int i = 0; i < this.children.Length; i++)
			{
				this.children[i].BeginLayout();
			}
		}
	}

	/// <summary>
	/// Must pair with BeginLayout. Below zero raises IndexFault. At zero, layout is resumed and the
	/// panel invalidated before the children are ended, so the children close their levels after
	/// the parent has already resumed.
	/// </summary>
	public void EndLayout()
	{
		this.layoutDepth--;
		if (this.layoutDepth < 0)
		{
			throw new IndexFault();
		}
		if (this.layoutDepth == 0 && !this.layoutFrozen)
		{
			this.RefreshLayout();
		}
		if (this.layoutDepth == 0)
		{
			base.ResumeLayout(true);
			if (this.visibleFlag && this.IsVisible() && base.Parent != null && (base.Parent as IHostContainer).GetLayoutDepth() == 0)
			{
				base.Invalidate();
			}
		}
		if (this.children != null)
		{
			for (int i = 0; i < this.children.Length; i++)
			{
				this.children[i].EndLayout();
			}
		}
	}

	public void RenderTo(Graphics graphics, Rectangle clip)
	{
	}

	/// <summary>
	/// Accepted only while this panel is under construction. The child is appended to children by
	/// copying into an array one slot longer, and also to keyHandlers when it handles keys. Its
	/// layout and cursor depths are then raised to match this panel. Finally it is filed under the
	/// first matching kind in the order CanvasShape, TextButton, IRenderable, CanvasIcon,
	/// CanvasImage. Any other child must be a Control and goes into Controls, which runs
	/// OnControlAdded.
	/// </summary>
	public void AddChild(IHostContainer child)
	{
		if (child == null)
		{
			throw new IndexFault();
		}
		if (!this.underConstruction)
		{
			throw new LimitFault();
		}
		if (this.children == null)
		{
			this.children = new IHostContainer[]
			{
				child
			};
		}
		else
		{
			IHostContainer[] array = this.children;
			this.children = new IHostContainer[array.Length + 1];
			for (int i = 0; i < array.Length; i++)
			{
				this.children[i] = array[i];
			}
			array = null;
			this.children[this.children.Length - 1] = child;
		}
		if (child is IKeyHandler)
		{
			if (this.keyHandlers == null)
			{
				this.keyHandlers = new IKeyHandler[]
				{
					child as IKeyHandler
				};
			}
			else
			{
				IKeyHandler[] array2 = this.keyHandlers;
				this.keyHandlers = new IKeyHandler[array2.Length + 1];
				for (int j = 0; j < array2.Length; j++)
				{
					this.keyHandlers[j] = array2[j];
				}
				array2 = null;
				this.keyHandlers[this.keyHandlers.Length - 1] = (child as IKeyHandler);
			}
		}
		// A child still under construction carries one extra level from its own BeginUpdate, so it
		// should sit one level deeper than this panel.
		int pending = 0;
		if (child is IPinnable && (child as IPinnable).IsUnderConstruction())
		{
			pending = 1;
		}
		// Only missing levels can be added. For example, with this panel at depth 2 and a new
		// pinnable child at depth 1 (pending 1), 2 + 1 - 1 = 2, so BeginLayout is called twice. A
		// child deeper than expected raises LimitFault.
		if (this.layoutDepth + pending != child.GetLayoutDepth())
		{
			int missingLayouts = this.layoutDepth + pending - child.GetLayoutDepth();
			if (missingLayouts <= 0)
			{
				throw new LimitFault();
			}
			for (int k = 0; k < missingLayouts; k++)
			{
				child.BeginLayout();
			}
		}
		// Brings the child up to this panel's cursor depth by pushing the missing levels; a child
		// with more cursor levels than this panel raises LimitFault.
		if (this.cursorDepth != child.GetCursorDepth())
		{
			int missingCursors = this.cursorDepth - child.GetCursorDepth();
			if (missingCursors <= 0)
			{
				throw new LimitFault();
			}
			for (int l = 0; l < missingCursors; l++)
			{
				child.PushCursor();
			}
		}
		// A child matching several kinds is stored only under the first; for example, a TextButton
		// that is also IRenderable is painted and hit-tested only as a button.
		if (child is CanvasShape)
		{
			if (this.shapes == null)
			{
				this.shapes = new CanvasShape[]
				{
					child as CanvasShape
				};
				return;
			}
			CanvasShape[] array3 = this.shapes;
			this.shapes = new CanvasShape[array3.Length + 1];
			for (int m = 0; m < array3.Length; m++)
			{
				this.shapes[m] = array3[m];
			}
			array3 = null;
			this.shapes[this.shapes.Length - 1] = (child as CanvasShape);
			return;
		}
		else
		{
			if (child is TextButton)
			{
				if (this.buttons == null)
				{
					this.buttons = new TextButton[]
					{
						child as TextButton
					};
					return;
				}
				TextButton[] array4 = this.buttons;
				this.buttons = new TextButton[array4.Length + 1];
				for (int n = 0; n < array4.Length; n++)
				{
					this.buttons[n] = array4[n];
				}
				array4 = null;
				this.buttons[this.buttons.Length - 1] = (child as TextButton);
				return;
			}
			else if (child is IRenderable)
			{
				if (this.renderables == null)
				{
					this.renderables = new IRenderable[]
					{
						child as IRenderable
					};
					return;
				}
				IRenderable[] array5 = this.renderables;
				this.renderables = new IRenderable[array5.Length + 1];
				for (int num4 = 0; num4 < array5.Length; num4++)
				{
					this.renderables[num4] = array5[num4];
				}
				array5 = null;
				this.renderables[this.renderables.Length - 1] = (child as IRenderable);
				return;
			}
			else if (child is CanvasIcon)
			{
				if (this.icons == null)
				{
					this.icons = new CanvasIcon[]
					{
						child as CanvasIcon
					};
					return;
				}
				CanvasIcon[] array6 = this.icons;
				this.icons = new CanvasIcon[array6.Length + 1];
				for (int num5 = 0; num5 < array6.Length; num5++)
				{
					this.icons[num5] = array6[num5];
				}
				array6 = null;
				this.icons[this.icons.Length - 1] = (child as CanvasIcon);
				return;
			}
			else if (child is CanvasImage)
			{
				if (this.images == null)
				{
					this.images = new CanvasImage[]
					{
						child as CanvasImage
					};
					return;
				}
				CanvasImage[] array7 = this.images;
				this.images = new CanvasImage[array7.Length + 1];
				for (int num6 = 0; num6 < array7.Length; num6++)
				{
					this.images[num6] = array7[num6];
				}
				array7 = null;
				this.images[this.images.Length - 1] = (child as CanvasImage);
				return;
			}
			else
			{
				if (!(child is Control))
				{
					throw new LimitFault();
				}
				base.Controls.Add(child as Control);
				return;
			}
		}
	}

	/// <summary>
	/// Draws nothing while layout is open or the panel is hidden. The background tile is laid
	/// across the full panel area, limited to the clip rectangle. Then children are drawn in the
	/// order renderables, shapes, buttons, icons, images, so later kinds appear on top.
	/// </summary>
	protected sealed override void OnPaint(PaintEventArgs e)
	{
		if (this.layoutDepth == 0 && this.visibleFlag && this.IsVisible())
		{
			if (this.backgroundTile != null)
			{
				TileCache.TileRectangle(e.Graphics, e.ClipRectangle, this.backgroundTile, 0, 0, this.GetWidth(), this.GetHeight());
			}
			if (this.renderables != null)
			{
				for (int i = 0; i < this.renderables.Length; i++)
				{
					this.renderables[i].RenderTo(e.Graphics, e.ClipRectangle);
				}
			}
			if (this.shapes != null)
			{
				for (int j = 0; j < this.shapes.Length; j++)
				{
					this.shapes[j].RenderTo(e.Graphics, e.ClipRectangle);
				}
			}
			if (this.buttons != null)
			{
				for (int k = 0; k < this.buttons.Length; k++)
				{
					this.buttons[k].Paint(e.Graphics, e.ClipRectangle);
				}
			}
			if (this.icons != null)
			{
				for (int l = 0; l < this.icons.Length; l++)
				{
					this.icons[l].RenderTo(e.Graphics, e.ClipRectangle);
				}
			}
			if (this.images != null)
			{
				for (int m = 0; m < this.images.Length; m++)
				{
					this.images[m].RenderTo(e.Graphics, e.ClipRectangle);
				}
			}
		}
	}

	/// <summary>
	/// Left empty so WinForms does not erase the background separately; OnPaint covers the whole
	/// area with the tile, which together with double buffering avoids flicker.
	/// </summary>
	protected sealed override void OnPaintBackground(PaintEventArgs e)
	{
	}

	/// <summary>
	/// Does nothing when the colour is unchanged. Otherwise the old tile is handed back to
	/// TileCache before a tile for the new colour is taken, keeping BackColor and the tile in step.
	/// </summary>
	public void SetBackground(Color color)
	{
		if (this.BackColor == color)
		{
			return;
		}
		this.BackColor = color;
		TileCache.ReleaseSolidTile(this.backgroundTile);
		this.backgroundTile = TileCache.GetSolidTile(color);
		if (this.layoutDepth == 0 && this.visibleFlag && this.IsVisible())
		{
			base.Invalidate();
		}
	}

	public int GetLayoutDepth()
	{
		return this.layoutDepth;
	}

	public bool CanAcceptChildren()
	{
		return true;
	}

	public bool CanReceiveInput()
	{
		return true;
	}

	/// <summary>
	/// Button shortcuts are tried before key handlers; the first that reports the key as handled
	/// stops the search. Nested panels are key handlers, so the search recurses through the child
	/// tree.
	/// </summary>
	public bool ProcessHotKey(Keys key)
	{
		if (this.buttons != null)
		{
			for (int i = 0; i < this.buttons.Length; i++)
			{
				if (this.buttons[i].ProcessShortcut(key))
				{
					return true;
				}
			}
		}
		if (this.keyHandlers != null)
		{
			for (int j = 0; j < this.keyHandlers.Length; j++)
			{
				if (this.keyHandlers[j].ProcessHotKey(key))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Only the first level saves the current cursor and swaps in ProgramHost.BlankCursor. It then
	/// sends WM_SETCURSOR (0x20, HTCLIENT) to the panel's own handle so WndProc applies the change
	/// at once. Every level is passed on to the children.
	/// </summary>
	public void PushCursor()
	{
		this.cursorDepth++;
		if (this.cursorDepth == 1)
		{
			this.savedCursor = this.currentCursor;
			this.currentCursor = ProgramHost.BlankCursor;
			if (base.Handle != IntPtr.Zero)
			{
				NativeMethods.SendMessage(base.Handle, 32u, base.Handle, (IntPtr)1);
			}
		}
		if (this.children != null)
		{
			for (int i = 0; i < this.children.Length; i++)
			{
				this.children[i].PushCursor();
			}
		}
	}

	/// <summary>
	/// Children are popped before this panel restores its own cursor at level zero. Popping below
	/// zero raises LimitFault after the counter has been decremented.
	/// </summary>
	public void PopCursor()
	{
		this.cursorDepth--;
		if (this.cursorDepth < 0)
		{
			throw new LimitFault();
		}
		if (this.children != null)
		{
			for (int i = 0; i < this.children.Length; i++)
			{
				this.children[i].PopCursor();
			}
		}
		if (this.cursorDepth == 0)
		{
			this.currentCursor = this.savedCursor;
			if (base.Handle != IntPtr.Zero)
			{
				NativeMethods.SendMessage(base.Handle, 32u, base.Handle, (IntPtr)1);
			}
		}
	}

	/// <summary>
	/// While the blank cursor is showing, returns the saved cursor, which is the one that will come
	/// back after the last PopCursor.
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
	/// Null and the blank cursor are rejected with IndexFault. While blanked, only the saved cursor
	/// changes, so the new cursor appears once the last PopCursor runs.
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
			return;
		}
		this.currentCursor = cursor;
		if (base.Handle != IntPtr.Zero)
		{
			NativeMethods.SendMessage(base.Handle, 32u, base.Handle, (IntPtr)1);
		}
	}

	public int GetCursorDepth()
	{
		return this.cursorDepth;
	}

	/// <summary>
	/// On WM_SETCURSOR, Control.Cursor is synchronised with currentCursor before default
	/// processing, so the push/pop state decides what the user sees.
	/// </summary>
	protected sealed override void WndProc(ref Message m)
	{
		int msg = m.Msg;
		if (msg == 32)
		{
			if (base.Cursor != this.currentCursor)
			{
				base.Cursor = this.currentCursor;
			}
			base.WndProc(ref m);
			return;
		}
		base.WndProc(ref m);
	}

	private System.Windows.Forms.Cursor savedCursor = Cursors.Default;

	private System.Windows.Forms.Cursor currentCursor = Cursors.Default;

	private bool underConstruction = true;

	private bool acceptsInput = true;

	private bool visibleFlag = true;

	private bool enabledFlag = true;

	private bool layoutFrozen;

	/// <summary>
	/// Target of the last click or double-click; the panel itself when nothing was hit.
	/// OnDoubleClick reads it to choose between click and double-click for renderables.
	/// </summary>
	private IHostContainer activeChild;

	private int cursorDepth;

	private int updateDepth;

	/// <summary>
	/// The (-1, -1) position marks "no press pending"; OnMouseUp restores it after each release.
	/// </summary>
	private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

	private CanvasShape[] shapes;

	private TextButton[] buttons;

	private IRenderable[] renderables;

	/// <summary>
	/// Every child added through AddChild, whatever its kind. BeginLayout, EndLayout, PushCursor
	/// and PopCursor are passed on through this array.
	/// </summary>
	private IHostContainer[] children;

	private CanvasIcon[] icons;

	private IKeyHandler[] keyHandlers;

	private CanvasImage[] images;

	private bool capturesKeys;

	/// <summary>
	/// Number of open layout levels. The panel starts at 1 from its constructor's BeginUpdate and
	/// returns to 0 once CompleteBuild runs and all other levels are closed.
	/// </summary>
	private int layoutDepth;

	private Surface backgroundTile;

	/// <summary>
	/// Shared by every instance and written only under registryLock. It grows in steps of 1024
	/// slots.
	/// </summary>
	private static PanelContainer[] registry;

	private static SpinLock registryLock;
}
