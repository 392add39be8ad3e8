/*
 * A WinForms panel that holds a mix of items, grows to fit them, and passes clicks, keys, painting
 * and cursor changes to them. Static factories build a panel and attach it to a host; the
 * constructor opens a defer level that FinishInitialization closes, and children may be added only
 * before that. AddChild sorts each child into typed arrays that OnPaint draws and the click
 * handlers hit-test, while plain Controls go into Controls and are watched for size, location and
 * visibility changes. Layout and painting suspension counters are pushed to every child so the
 * subtree stays at one depth.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal sealed class LayoutPanel : Panel, IPinnable, IDisplayable, IBordered, IKeyHandler, ControlHost, IHostContainer, IAutoSizable, IResizable {
	/// <summary>
	/// Item that last accepted a click. OnDoubleClick uses it to send HandleDoubleClick only to the
	/// renderable the first click landed on; it falls back to this panel when nothing under the
	/// point responds.
	/// </summary>
	private IHostContainer activeChild;
	/// <summary>
	/// Nesting depth of SuspendPainting calls; the cursor is restored when it returns to zero, and
	/// AddChild raises a new child's own count to match it.
	/// </summary>
	private int paintSuspendCount;
	/// <summary>
	/// Per-kind child arrays, grown by one slot in AddChild; each stays null until its first child
	/// arrives, which is why every loop over them checks for null first.
	/// </summary>
	private CanvasShape[] shapes;
	private TextButton[] buttons;
	private IRenderable[] renderables;
	/// <summary>
	/// Every child passed to AddChild, in insertion order and of any kind; used for the autosize
	/// bounds and for forwarding update and painting suspension.
	/// </summary>
	private IHostContainer[] children;
	/// <summary>
	/// Children that also implement IKeyHandler, consulted by HandleKeyInput after the buttons'
	/// shortcuts.
	/// </summary>
	private IKeyHandler[] keyHandlers;
	private CanvasIcon[] icons;
	private CanvasImage[] images;
	private bool secondaryOption;
	/// <summary>
	/// Right and bottom edge of the farthest shown child, as found by the last UpdateAutoSize pass;
	/// the panel's size is this plus the extra padding.
	/// </summary>
	private int contentWidth;
	private int contentHeight;
	/// <summary>
	/// Reentrancy guard, set while UpdateAutoSize runs so the size and child events it triggers do
	/// not start a nested pass.
	/// </summary>
	private bool isAutoSizing;
	/// <summary>
	/// Width and height passed to the factory, kept as padding beyond the children's extent rather
	/// than as a fixed size; e.g. a child ending at x=120 with extraWidth 10 gives a width of 130.
	/// </summary>
	private int extraWidth;
	private int extraHeight;
	/// <summary>
	/// Nesting depth of BeginUpdate; SuspendLayout is called only on the first level and
	/// ResumeLayout only on the return to zero. Children are kept at the same depth, or one deeper
	/// while they are still initializing.
	/// </summary>
	private int layoutSuspendCount;
	/// <summary>
	/// Nesting depth of BeginDefer; any nonzero value blocks UpdateAutoSize. The constructor opens
	/// one level that FinishInitialization closes.
	/// </summary>
	private int deferCount;
	/// <summary>
	/// Solid tile from TileCache matching BackColor; OnPaint tiles it over the clip area, and
	/// SetBackground releases it before fetching a new one.
	/// </summary>
	private Surface backgroundTile;

	/// <summary>
	/// Guards the static instances registry during Register.
	/// </summary>
	private static SpinLock registryLock = new SpinLock();
	/// <summary>
	/// Registry of constructed panels; slots are filled first-free and the array grows in steps of
	/// 1024 when full.
	/// </summary>
	private static LayoutPanel[] instances = new LayoutPanel[1024];

	static LayoutPanel() {	
			for (int idx = 0; idx < instances.Length; idx++) {
				instances[idx] = null;
			}
	}

	/// <summary>
	/// Shorthand factories: each forwards to CreateFull, filling the arguments it lacks with width
	/// and height 0 (no padding), enabled, shown, primary option true and extended option false.
	/// </summary>
	internal static LayoutPanel Create (IHostContainer host, Point location) {
		return CreateFull(host, location, 0, 0, true, true, true, false);
	}

	internal static LayoutPanel CreateWithSize (IHostContainer host, Point location, int width, int height) {
		return CreateFull(host, location, width, height, true, true, true, false);
	}

	internal static LayoutPanel CreateWithInput (IHostContainer host, Point location, int width, int height, bool enabled) {
		return CreateFull(host, location, width, height, enabled, true, true, false);
	}

	internal static LayoutPanel CreateWithInputAndState (IHostContainer host, Point location, int width, int height, bool enabled, bool shown) {
		return CreateFull(host, location, width, height, enabled, shown, true, false);
	}

	internal static LayoutPanel CreateWithOptions (IHostContainer host, Point location, int width, int height, bool enabled, bool shown, bool option) {
		return CreateFull(host, location, width, height, enabled, shown, option, false);
	}

	/// <summary>
	/// Builds the panel and hands it straight to host.AddChild, so a LayoutPanel host must still be
	/// initializing or that call throws; a null host throws IndexFault before anything is
	/// constructed.
	/// </summary>
	internal static LayoutPanel CreateFull(IHostContainer host, Point location, int width, int height, bool enabled, bool shown, bool option, bool extendedOption) {
		LayoutPanel panel = null;
		if (host == null) {
			throw new IndexFault();
		}
		panel = new LayoutPanel(location, width, height, enabled, shown, option, extendedOption);
		host.AddChild(panel);
		return panel;
	}

	/// <summary>
	/// currentCursor is what WndProc applies. While painting is suspended it holds
	/// ProgramHost.BlankCursor and savedCursor keeps the cursor to restore.
	/// </summary>
	private Cursor savedCursor = Cursors.Default;
	private Cursor currentCursor = Cursors.Default;
	/// <summary>
	/// True until FinishInitialization; AddChild and OnControlAdded refuse children once it is
	/// false.
	/// </summary>
	private bool initializing = true;
	private bool primaryOption = true;
	private bool shown = true;
	/// <summary>
	/// Requested states kept apart from Visible and Enabled, whose WinForms getters also reflect
	/// the parent's state; Show/Hide and Enable/Disable act only when the request itself changes.
	/// </summary>
	private bool enabledRequested = true;
	/// <summary>
	/// Position and button of the current press. X and Y of -1 mark that no press is pending, which
	/// OnClick and OnDoubleClick treat as an error when their event carries no mouse data.
	/// </summary>
	private MouseEventArgs lastMouseDown = new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -1, -1, 0);

	/// <summary>
	/// Negative sizes throw, but zero is allowed since these are padding values. BeginDefer comes
	/// first so the size, visibility and enabled changes made here cannot trigger autosizing before
	/// any children exist.
	/// </summary>
	private LayoutPanel(Point location, int width, int height, bool enabled, bool visible, bool option, bool extendedOption) {
		if (width < 0) {
			throw new IndexFault();
		}
		if (height < 0) {
			throw new IndexFault();
		}
		this.BeginDefer();
		extraWidth = width;
		extraHeight = height;
		// User painting plus double buffering: OnPaint draws everything itself, and
		// OnPaintBackground is left empty so there is no separate erase step.
		this.SetStyle(ControlStyles.UserPaint, true);
		this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		this.DoubleBuffered = true;
		this.AutoSize = false;
		this.AutoScroll = false;
		this.BackColor = System.Drawing.Color.White;
		backgroundTile = TileCache.GetSolidTile(System.Drawing.Color.White);
		this.Margin = new Padding(0);
		this.BorderStyle = BorderStyle.None;
		this.SetPosition(location);
		// Start at 1×1, the smallest size SetWidth and SetHeight accept; UpdateAutoSize grows it
		// later.
		this.SetSize(new Size(1, 1));
		this.SetEnabled(enabled);
		SetShown(visible);
		primaryOption = option;
		secondaryOption = extendedOption;
		Register(this);
	}

	/// <summary>
	/// Adds the panel to the static registry while holding registryLock. A panel already present
	/// throws LimitFault inside the try; the catch releases the lock if the token shows it is held
	/// and drops the exception, so the call returns without adding.
	/// </summary>
	private static void Register(LayoutPanel panel) {
		int token = 0;
		LayoutPanel[] array = null;
		if (panel == null) {
			throw new IndexFault();
		}
		try {
			// Enter is repeated until the token becomes nonzero; a nonzero token marks the lock as
			// held for the Exit calls below.
			do
				registryLock.Enter(ref token);
			while (token == 0);
			for (int i = 0; i < instances.Length; i++) {
				if (instances[i] == panel) 
				{
					throw new LimitFault();
				}
			}
			// First free slot wins, and the lock is released before the early return.
			for (int i = 0; i < instances.Length; i++) {
				if (instances[i] == null) {
					instances[i] = panel;
					registryLock.Exit(token);
					return;
				}
			}
			// No free slot: copy into an array 1024 longer (e.g. 1024 to 2048), put the panel at
			// the index equal to the old length, and clear the old array's references.
			array = instances;
			instances = new LayoutPanel[array.Length + 1024];
			for (int i = 0; i < array.Length; i++) {
				instances[i] = array[i];
				array[i] = null;
			}
			instances[array.Length] = panel;
			for (int i = array.Length + 1; i < instances.Length; i++) {
				instances[i] = null;
			}
			array = null;
			registryLock.Exit(token);
		} catch (Exception) {
			if (token != 0) {
				registryLock.Exit(token);
			}
		}
	}

	public Point GetPosition() {
		return this.Location;
	}

	public Size GetSize() {
		return this.Size;
	}

	public void SetPosition(Point point) {
		this.Location = point;
	}

	/// <summary>
	/// Does nothing when the size is unchanged; otherwise it wraps both setters in one
	/// BeginUpdate/EndUpdate pair, so layout is resumed and autosize re-run once rather than after
	/// each dimension.
	/// </summary>
	public void SetSize(Size size) {
		if (size.Width != this.GetWidth() || size.Height != this.GetHeight()) {
			this.BeginUpdate();
			this.SetWidth(size.Width);
			this.SetHeight(size.Height);
			this.EndUpdate();
		}
	}

	/// <summary>
	/// Widths below 1 throw, which is why UpdateAutoSize clamps its result to at least 1.
	/// </summary>
	public void SetWidth(int width) {
		if (width < 1) {
			throw new IndexFault();
		}
		this.Width = width;
	}

	public void SetHeight(int height) {
		if (height < 1) {
			throw new IndexFault();
		}
		this.Height = height;
	}

	public int GetWidth() {
		return this.Width;
	}

	public int GetHeight() {
		return this.Height;
	}

	public bool IsShowRequested() {
		return shown;
	}

	/// <summary>
	/// Hides Control.Show. The shown flag records the request, and Visible is set only when the
	/// request changes.
	/// </summary>
	public new void Show() {
		if (!shown) {
			shown = true;
			this.Visible = true;
		}
	}

	public new void Hide() {
		if (shown) {
			shown = false;
			this.Visible = false;
		}
	}

	public void ToggleShown() {
		if (!shown) {
			this.Show();
			return;
		}
		this.Hide();
	}

	public void SetShown(bool visible) {
		if (visible) {
			this.Show();
			return;
		}
		this.Hide();
	}

	public bool IsEnabledState() {
		return this.Enabled;
	}

	public bool IsVisibleState() {
		return this.Visible;
	}

	public bool IsEnabledRequested() {
		return enabledRequested;
	}

	public void Enable() {
		if (!enabledRequested) {
			enabledRequested = true;
			this.Enabled = true;
		}
	}

	public void Disable() {
		if (enabledRequested) {
			enabledRequested = false;
			this.Enabled = false;
		}
	}

	public void ToggleEnabled() {
		if (!enabledRequested) {
			this.Enable();
			return;
		}
		this.Disable();
	}

	public void SetEnabled(bool enabled) {
		if (enabled) {
			this.Enable();
			return;
		}
		this.Disable();
	}

	/// <summary>
	/// Resizes the panel to the farthest right and bottom edges of its shown children plus
	/// extraWidth and extraHeight, running only when the panel is requested shown, actually
	/// visible, not deferred and not already autosizing. Setting the size can move children and
	/// raise events, so it loops until two passes in a row change nothing: a pass with a change
	/// clears flag, the first quiet pass sets it, and the second quiet pass breaks.
	/// </summary>
	private void UpdateAutoSize() {
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		int num4 = 0;
		bool flag = false;
		bool flag2 = false;
		if (this.IsShowRequested() && this.IsVisibleState() && deferCount == 0 && !isAutoSizing) {
			isAutoSizing = true;
			// The held update level keeps layout suspended during the loop; the EndUpdate below
			// skips its own autosize because isAutoSizing is still true then.
			this.BeginUpdate();
			for (; ; ) {
				flag2 = false;
				num = 0;
				num2 = 0;
				// Only children with IsShowRequested count; e.g. children ending at (50,30) and
				// (80,20) give content of 80×30.
				if (children != null && children.Length > 0) {
					for (int i = 0; i < children.Length; i++) {
						if (children[i].IsShowRequested()) {
							if (children[i].GetPosition().X + children[i].GetWidth() > num) {
								num = children[i].GetPosition().X + children[i].GetWidth();
							}
							if (children[i].GetPosition().Y + children[i].GetHeight() > num2) {
								num2 = children[i].GetPosition().Y + children[i].GetHeight();
							}
						}
					}
				}
				if (contentWidth != num) {
					contentWidth = num;
					flag2 = true;
				}
				if (contentHeight != num2) {
					contentHeight = num2;
					flag2 = true;
				}
				// Example: content of 80×30 with extra 10×0 gives 90×30; with no shown children
				// and no extra both sums are 0 and the size is clamped to 1×1.
				num3 = (contentWidth + this.extraWidth);
				num4 = (contentHeight + this.extraHeight);
				if (this.GetSize() != new Size((num3 > 1) ? num3 : 1, (num4 > 1) ? num4 : 1)) {
					this.SetSize(new Size((num3 > 1) ? num3 : 1, (num4 > 1) ? num4 : 1));
					flag2 = true;
				}
				if (!flag2) {
					if (flag) {
						break;
					}
					flag = true;
				} else {
					flag = false;
				}
			}
			this.EndUpdate();
			isAutoSizing = false;
		}
	}

	/// <summary>
	/// Closes the constructor's defer level, once only; after that the first autosize can run and
	/// no more children can be added.
	/// </summary>
	public void FinishInitialization() {
		if (initializing) {
			initializing = false;
			this.EndDefer();
		}
	}

	public bool IsInitializing() {
		return initializing;
	}

	/// <summary>
	/// A defer level also holds one update level, taken on the first level only, so layout stays
	/// suspended for the whole deferral.
	/// </summary>
	internal void BeginDefer() {
		deferCount++;
		if (deferCount == 1) {
			this.BeginUpdate();
		}
	}

	/// <summary>
	/// Going below zero throws LimitFault. On the last level it autosizes before the matching
	/// EndUpdate, which may autosize again when its own count reaches zero.
	/// </summary>
	internal void EndDefer() {
		deferCount--;
		if (deferCount < 0) {
			throw new LimitFault();
		}
		if (deferCount == 0) {
			this.UpdateAutoSize();
			this.EndUpdate();
		}
	}

	/// <summary>
	/// Accepts only IHostContainer controls and only while initializing; anything else throws
	/// LimitFault. The child's layout depth must equal this panel's, or exceed it by one for an
	/// IPinnable still initializing, matching the alignment AddChild performs. Handlers are
	/// attached only to controls already listed in children, so a control put into Controls without
	/// AddChild is not tracked.
	/// </summary>
	protected sealed override void OnControlAdded(ControlEventArgs controleventargs) {
		bool flag = false;
		base.OnControlAdded(controleventargs);
		if (controleventargs.Control != null) {
			if (controleventargs.Control is IHostContainer) {
				if (!initializing) {
					throw new LimitFault();
				}
				if ((this.layoutSuspendCount != (controleventargs.Control as IHostContainer).GetLayoutSuspendCount()) && !(controleventargs.Control is IPinnable)) {
					throw new LimitFault();
				}
				if ((this.layoutSuspendCount != (controleventargs.Control as IHostContainer).GetLayoutSuspendCount() - 1) && (controleventargs.Control is IPinnable) && (controleventargs.Control as IPinnable).IsInitializing()) {
					throw new LimitFault();
				}
				if ((this.layoutSuspendCount != (controleventargs.Control as IHostContainer).GetLayoutSuspendCount()) && (controleventargs.Control is IPinnable) && !(controleventargs.Control as IPinnable).IsInitializing()) {
					throw new LimitFault();
				}
				for (int i = 0; i < children.Length; i++) {
					if (controleventargs.Control == this.children[i]) {
						flag = true;
						break;
					}
				}
				if (flag) {
					controleventargs.Control.Resize += new System.EventHandler(this.OnChildResize);
					controleventargs.Control.LocationChanged += new System.EventHandler(this.OnChildLocationChanged);
					controleventargs.Control.VisibleChanged += new System.EventHandler(this.OnChildVisibleChanged);
					if (!isAutoSizing) {
						this.UpdateAutoSize();
					}
				}
			} else {
				throw new LimitFault();
			}
		}
	}

	/// <summary>
	/// Removing any control throws LimitFault, so children stay for the panel's lifetime.
	/// </summary>
	protected sealed override void OnControlRemoved(ControlEventArgs controleventargs) {
		throw new LimitFault();
	}

	/// <summary>
	/// The three child handlers share one rule: re-run autosize for a direct child unless a pass is
	/// already running; a null or non-Control sender throws LimitFault.
	/// </summary>
	private void OnChildVisibleChanged(object obj, System.EventArgs eventargs) {
		Control control = null;
		if (obj != null) {
			if (obj is Control) {
				control = (Control)obj;
				if (control.Parent == this && !isAutoSizing) {
					this.UpdateAutoSize();
				}
			} else {
				throw new LimitFault();
			}
		} else {
			throw new LimitFault();
		}
	}

	private void OnChildResize(object obj, System.EventArgs eventargs) {
		Control control = null;
		if (obj != null) {
			if (obj is Control) {
				control = (Control)obj;
				if (control.Parent == this && !isAutoSizing) {
					this.UpdateAutoSize();
				}
			} else {
				throw new LimitFault();
			}
		} else {
			throw new LimitFault();
		}
	}

	private void OnChildLocationChanged(object obj, System.EventArgs eventargs) {
		Control control = null;
		if (obj != null) {
			if (obj is Control) {
				control = (Control)obj;
				if (control.Parent == this && !isAutoSizing) {
					this.UpdateAutoSize();
				}
			} else {
				throw new LimitFault();
			}
		} else {
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Size changes from outside trigger autosize, so the panel returns to its computed content
	/// size; changes made by UpdateAutoSize itself are skipped by the guard.
	/// </summary>
	protected sealed override void OnSizeChanged(System.EventArgs eventargs) {
		base.OnSizeChanged(eventargs);
		if (!isAutoSizing) {
			this.UpdateAutoSize();
		}
	}

	/// <summary>
	/// A panel becoming visible recomputes its size, since UpdateAutoSize does nothing while it is
	/// hidden.
	/// </summary>
	protected sealed override void OnVisibleChanged(System.EventArgs eventargs) {
		base.OnVisibleChanged(eventargs);
		if (this.IsShowRequested() && !isAutoSizing) {
			this.UpdateAutoSize();
		}
	}

	/// <summary>
	/// Copies the press so OnClick and OnDoubleClick can recover the point and button when their
	/// EventArgs is not a MouseEventArgs.
	/// </summary>
	protected sealed override void OnMouseDown(MouseEventArgs mouseeventargs) {
		this.lastMouseDown = new MouseEventArgs(mouseeventargs.Button, mouseeventargs.Clicks, mouseeventargs.X, mouseeventargs.Y, mouseeventargs.Delta);
		base.OnMouseDown(mouseeventargs);
	}

	protected sealed override void OnMouseUp(MouseEventArgs mouseeventargs) {
		base.OnMouseUp(mouseeventargs);
		// Resets to the -1 sentinel once the base handlers have run.
		this.lastMouseDown = new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -1, -1, 0);
	}

	/// <summary>
	/// Takes the point from the event or from lastMouseDown, throwing LimitFault if neither has
	/// one. Right clicks go to ClickDispatcher and stop there; other clicks are dispatched too,
	/// then hit-tested in a fixed priority: buttons, renderables, shapes, images, icons. The first
	/// item whose handler returns true becomes activeChild.
	/// </summary>
	protected sealed override void OnClick(System.EventArgs eventargs) {
		MouseEventArgs mouseeventargs = null;
		bool flag = false;
		Point point = new Point();
		bool restore = false;
		if (eventargs is MouseEventArgs) {
			mouseeventargs = (eventargs as MouseEventArgs);
			point.X = mouseeventargs.X;
			point.Y = mouseeventargs.Y;
			if (mouseeventargs.Button == System.Windows.Forms.MouseButtons.Right) {
				ClickDispatcher.Dispatch(this, ref restore);
				return;
			}
		} else if (this.lastMouseDown.X >= 0 && this.lastMouseDown.Y >= 0) {
			point.X = this.lastMouseDown.X;
			point.Y = this.lastMouseDown.Y;
			if (this.lastMouseDown.Button == System.Windows.Forms.MouseButtons.Right) {
				ClickDispatcher.Dispatch(this, ref restore);
				return;
			}
		} else {
			throw new LimitFault();
		}
		ClickDispatcher.Dispatch(this, ref restore);
		flag = false;
		if (this.buttons != null) {
			for (int i = 0; i < this.buttons.Length; i++) {
				flag = this.buttons[i].HandleMouseClick(point);
				if (flag) {
					this.activeChild = this.buttons[i];
					return;
				}
			}
		}
		flag = false;
		if (this.renderables != null) {
			for (int i = 0; i < this.renderables.Length; i++) {
				flag = this.renderables[i].HandleClick(point);
				if (flag) {
					this.activeChild = this.renderables[i];
					return;
				}
			}
		}
		flag = false;
		if (this.shapes != null) {
			for (int i = 0; i < this.shapes.Length; i++) {
				flag = this.shapes[i].HandleClick(point);
				if (flag) {
					this.activeChild = this.shapes[i];
					return;
				}
			}
		}
		flag = false;
		if (this.images != null) {
			for (int i = 0; i < this.images.Length; i++) {
				flag = this.images[i].HandleClick(point);
				if (flag) {
					this.activeChild = this.images[i];
					return;
				}
			}
		}
		flag = false;
		if (this.icons != null) {
			for (int i = 0; i < this.icons.Length; i++) {
				flag = this.icons[i].HandleClick(point);
				if (flag) {
					this.activeChild = this.icons[i];
					return;
				}
			}
		}
		// Nothing claimed the point, so the panel itself becomes the active target for a following
		// double click.
		this.activeChild = this;
	}

	/// <summary>
	/// Same point recovery and hit-test order as OnClick, but right double clicks are ignored and
	/// nothing goes to ClickDispatcher. Only renderables get HandleDoubleClick, and only the one
	/// that is already activeChild; every other candidate gets a plain HandleClick.
	/// </summary>
	protected sealed override void OnDoubleClick(System.EventArgs eventargs) {
		MouseEventArgs mouseeventargs = null;
		bool flag = false;
		Point point = new Point();
		if (eventargs is MouseEventArgs) {
			mouseeventargs = (eventargs as MouseEventArgs);
			point.X = mouseeventargs.X;
			point.Y = mouseeventargs.Y;
			if (mouseeventargs.Button == System.Windows.Forms.MouseButtons.Right) {
				return;
			}
		} else if (this.lastMouseDown.X >= 0 && this.lastMouseDown.Y >= 0) {
			point.X = this.lastMouseDown.X;
			point.Y = this.lastMouseDown.Y;
			if (this.lastMouseDown.Button == System.Windows.Forms.MouseButtons.Right) {
				return;
			}
		} else {
			throw new LimitFault();
		}
		flag = false;
		if (this.buttons != null) {
			for (int i = 0; i < this.buttons.Length; i++) {
				flag = this.buttons[i].HandleMouseClick(point);
				if (flag) {
					this.activeChild = this.buttons[i];
					return;
				}
			}
		}
		flag = false;
		if (this.renderables != null) {
			for (int i = 0; i < this.renderables.Length; i++) {
				// Example: a first click claimed renderables[2]; the double click tries
				// HandleClick on [0] and [1] before HandleDoubleClick on [2].
				if (this.activeChild == this.renderables[i]) {
					flag = this.renderables[i].HandleDoubleClick(point);
				} else {
					flag = this.renderables[i].HandleClick(point);
				}
				if (flag) {
					this.activeChild = this.renderables[i];
					return;
				}
			}
		}
		flag = false;
		if (this.shapes != null) {
			for (int i = 0; i < this.shapes.Length; i++) {
				flag = this.shapes[i].HandleClick(point);
				if (flag) {
					this.activeChild = this.shapes[i];
					return;
				}
			}
		}
		flag = false;
		if (this.images != null) {
			for (int i = 0; i < this.images.Length; i++) {
				flag = this.images[i].HandleClick(point);
				if (flag) {
					this.activeChild = this.images[i];
					return;
				}
			}
		}
		flag = false;
		if (this.icons != null) {
			for (int i = 0; i < this.icons.Length; i++) {
				flag = this.icons[i].HandleClick(point);
				if (flag) {
					this.activeChild = this.icons[i];
					return;
				}
			}
		}
		this.activeChild = this;
	}

	/// <summary>
	/// Repaints after an icon changes. The icon must belong to this panel, or LimitFault is thrown,
	/// including when there are no icons at all. Nothing happens while updates are suspended. A
	/// full refresh re-runs autosize, since the icon's bounds may have changed, and invalidates the
	/// whole panel; otherwise only the icon's rectangle is invalidated.
	/// </summary>
	public void RefreshIcon(CanvasIcon icon, bool fullRefresh) {

		bool flag = false;
		if (this.icons == null || this.icons.Length == 0) {
			throw new LimitFault();
		}
		for (int i = 0; i < this.icons.Length; i++) {
			if (this.icons[i] == icon) {
				flag = true;
				break;
			}
		}
		if (!flag) {
			throw new LimitFault();
		}
		if (this.layoutSuspendCount == 0) {
			if (!this.isAutoSizing) {
				if (fullRefresh) {
					this.UpdateAutoSize();
				}
			}
			// Invalidation also needs the panel shown and visible, a host parent with no pending
			// update, and the item overlapping the panel horizontally: with width 200, an icon at
			// x=-30 of width 20 ends at -10 and is skipped.
			if (this.shown && this.IsVisibleState() && this.Parent != null && (this.Parent as IHostContainer).GetLayoutSuspendCount() == 0 && icon.GetPosition().X + icon.GetWidth() > 0 && icon.GetPosition().X < this.GetWidth()) {
				if (fullRefresh) {
					this.Invalidate();
					return;
				}
				this.Invalidate(new Rectangle(icon.GetPosition().X, icon.GetPosition().Y, icon.GetWidth(), icon.GetHeight()));
			}
		}
	}

	/// <summary>
	/// Same contract as RefreshIcon, for images.
	/// </summary>
	public void RefreshImage(CanvasImage image, bool fullRefresh) {
		bool flag = false;
		if (this.images == null || this.images.Length == 0) {
			throw new LimitFault();
		}
		for (int i = 0; i < this.images.Length; i++) {
			if (this.images[i] == image) {
				flag = true;
				break;
			}
		}
		if (!flag) {
			throw new LimitFault();
		}
		if (this.layoutSuspendCount == 0) {
			if (!this.isAutoSizing) {
				if (fullRefresh) {
					this.UpdateAutoSize();
				}
			}
			if (this.shown && this.IsVisibleState() && this.Parent != null && (this.Parent as IHostContainer).GetLayoutSuspendCount() == 0 && image.GetPosition().X + image.GetWidth() > 0 && image.GetPosition().X < this.GetWidth()) {
				if (fullRefresh) {
					this.Invalidate();
					return;
				}
				this.Invalidate(new Rectangle(image.GetPosition().X, image.GetPosition().Y, image.GetWidth(), image.GetHeight()));
			}
		}
	}
	/// <summary>
	/// Same contract as RefreshIcon, for shapes.
	/// </summary>
	public void RefreshShape(CanvasShape shape, bool fullRefresh) {
		bool flag = false;
		if (this.shapes == null || this.shapes.Length == 0) {
			throw new LimitFault();
		}
		for (int i = 0; i < this.shapes.Length; i++) {
			if (this.shapes[i] == shape) {
				flag = true;
				break;
			}
		}
		if (!flag) {
			throw new LimitFault();
		}
		if (this.layoutSuspendCount == 0) {
			if (!this.isAutoSizing) {
				if (fullRefresh) {
					this.UpdateAutoSize();
				}
			}
			if (this.shown && this.IsVisibleState() && this.Parent != null && (this.Parent as IHostContainer).GetLayoutSuspendCount() == 0 && shape.GetPosition().X + shape.GetWidth() > 0 && shape.GetPosition().X < this.GetWidth()) {
				if (fullRefresh) {
					this.Invalidate();
					return;
				}
				this.Invalidate(new Rectangle(shape.GetPosition().X, shape.GetPosition().Y, shape.GetWidth(), shape.GetHeight()));
			}
		}
	}

	/// <summary>
	/// Same contract as RefreshIcon, for items in the renderables array.
	/// </summary>
	public void RefreshLabel(IRenderable label, bool fullRefresh) {
		bool flag = false;
		if (this.renderables == null || this.renderables.Length == 0) {
			throw new LimitFault();
		}
		for (int i = 0; i < this.renderables.Length; i++) {
			if (this.renderables[i] == label) {
				flag = true;
				break;
			}
		}
		if (!flag) {
			throw new LimitFault();
		}
		if (this.layoutSuspendCount == 0) {
			if (!this.isAutoSizing) {
				if (fullRefresh) {
					this.UpdateAutoSize();
				}
			}
			if (this.shown && this.IsVisibleState() && this.Parent != null && (this.Parent as IHostContainer).GetLayoutSuspendCount() == 0 && label.GetPosition().X + label.GetWidth() > 0 && label.GetPosition().X < this.GetWidth()) {
				if (fullRefresh) {
					this.Invalidate();
					return;
				}
				this.Invalidate(new Rectangle(label.GetPosition().X, label.GetPosition().Y, label.GetWidth(), label.GetHeight()));
			}
		}
	}

	/// <summary>
	/// Same contract as RefreshIcon, for buttons, which expose GetLocation rather than GetPosition.
	/// </summary>
	public void RefreshButton(TextButton button, bool fullRefresh) {
		bool flag = false;
		if (this.buttons == null || this.buttons.Length == 0) {
			throw new LimitFault();
		}
		for (int i = 0; i < this.buttons.Length; i++) {
			if (this.buttons[i] == button) {
				flag = true;
				break;
			}
		}
		if (!flag) {
			throw new LimitFault();
		}
		if (this.layoutSuspendCount == 0) {
			if (!this.isAutoSizing) {
				if (fullRefresh) {
					this.UpdateAutoSize();
				}
			}
			if (this.shown && this.IsVisibleState() && this.Parent != null && (this.Parent as IHostContainer).GetLayoutSuspendCount() == 0 && button.GetLocation().X + button.GetWidth() > 0 && button.GetLocation().X < this.GetWidth()) {
				if (fullRefresh) {
					this.Invalidate();
					return;
				}
				this.Invalidate(new Rectangle(button.GetLocation().X, button.GetLocation().Y, button.GetWidth(), button.GetHeight()));
			}
		}
	}

	/// <summary>
	/// Raises the layout depth, suspending WinForms layout on the first level only, and pushes one
	/// level to every child so all descendants keep the same depth that AddChild and OnControlAdded
	/// check for.
	/// </summary>
	public void BeginUpdate() {
		this.layoutSuspendCount++;
		if (this.layoutSuspendCount == 1) {
			this.SuspendLayout();
		}
		if (this.children != null) {
			for (int i = 0; i < this.children.Length; i++) {
				this.children[i].BeginUpdate();
			}
		}
	}

	/// <summary>
	/// Lowers the depth; going below zero throws LimitFault. At zero it autosizes unless a pass is
	/// running, resumes layout, and repaints if shown and the host parent has no pending update.
	/// Children are released after the panel, so when they reach zero their parent check already
	/// passes and they repaint too.
	/// </summary>
	public void EndUpdate() {
		this.layoutSuspendCount--;
		if (this.layoutSuspendCount < 0) {
			throw new LimitFault();
		}
		if (this.layoutSuspendCount == 0 && !isAutoSizing) {
			this.UpdateAutoSize();
		}
		if (this.layoutSuspendCount == 0) {
			this.ResumeLayout(true);
			if (this.shown && this.IsVisibleState() && this.Parent != null && (this.Parent as IHostContainer).GetLayoutSuspendCount() == 0) {
				this.Invalidate();
			}
		}
		if (children != null) {
			for (int i = 0; i < this.children.Length; i++) {
				this.children[i].EndUpdate();
			}
		}
	}

	/// <summary>
	/// Left empty; the panel draws its items in OnPaint instead.
	/// </summary>
	public void PaintContent(System.Drawing.Graphics graphics, Rectangle rectangle) {
	}

	/// <summary>
	/// Registers a child while initializing: it goes into children, into keyHandlers if it handles
	/// keys, and into the first matching typed array. Only when it matches none of those kinds and
	/// is a Control is it added to Controls, which fires OnControlAdded; anything else throws
	/// LimitFault.
	/// </summary>
	public void AddChild(IHostContainer child) {
		CanvasShape[] oldShapes = null;
		TextButton[] oldButtons = null;
		IHostContainer[] oldChildren = null;
		IKeyHandler[] oldKeyHandlers = null;
		IRenderable[] oldRenderables = null;
		CanvasIcon[] oldIcons = null;
		CanvasImage[] oldImages = null;
		int missing = 0;
		int initOffset = 0;
		if (child == null) {
			throw new IndexFault();
		}
		if (!this.initializing) {
			throw new LimitFault();
		}
		if (this.children == null) {
			this.children = new IHostContainer[1];
			this.children[0] = child;
		} else {
			oldChildren = this.children;
			this.children = new IHostContainer[oldChildren.Length + 1];
			for (int i = 0; i < oldChildren.Length; i++) {
				this.children[i] = oldChildren[i];
			}
			oldChildren = null;
			this.children[this.children.Length - 1] = child;
		}
		if (child is IKeyHandler) {
			if (this.keyHandlers == null) {
				this.keyHandlers = new IKeyHandler[1];
				this.keyHandlers[0] = (IKeyHandler)child;
			} else {
				oldKeyHandlers = this.keyHandlers;
				this.keyHandlers = new IKeyHandler[oldKeyHandlers.Length + 1];
				for (int i = 0; i < oldKeyHandlers.Length; i++) {
					this.keyHandlers[i] = oldKeyHandlers[i];
				}
				oldKeyHandlers = null;
				this.keyHandlers[this.keyHandlers.Length - 1] = (IKeyHandler)child;
			}
		}
		// A child still initializing is expected to be one level deeper, as a LayoutPanel is while
		// its constructor's defer level is open.
		if (child is IPinnable && (child as IPinnable).IsInitializing()) {
			initOffset = 1;
		}
		// Brings the child up to the expected depth; e.g. panel at 2 and an initializing child at
		// 1 give an expected 3, so two BeginUpdate calls. A child already deeper than expected
		// throws LimitFault.
		if (this.layoutSuspendCount + initOffset != child.GetLayoutSuspendCount()) {
			missing = this.layoutSuspendCount + initOffset - child.GetLayoutSuspendCount();
			if (missing > 0) {
				for (int i = 0; i < missing; i++) {
					child.BeginUpdate();
				}
			} else {
				throw new LimitFault();
			}
		}
		// Same catch-up for painting suspension, with no initializing offset.
		if (this.paintSuspendCount != child.GetPaintSuspendCount()) {
			missing = this.paintSuspendCount - child.GetPaintSuspendCount();
			if (missing > 0) {
				for (int i = 0; i < missing; i++) {
					child.SuspendPainting();
				}
			} else {
				throw new LimitFault();
			}
		}
		// Each array grows by copying into a new one a slot longer; the first match returns, so a
		// child fitting several kinds is listed once, under the earliest.
		if (child is CanvasShape) {
			if (this.shapes == null) {
				this.shapes = new CanvasShape[1];
				this.shapes[0] = child as CanvasShape;
				return;
			}
			oldShapes = this.shapes;
			this.shapes = new CanvasShape[oldShapes.Length + 1];
			for (int i = 0; i < oldShapes.Length; i++) {
				this.shapes[i] = oldShapes[i];
			}
			oldShapes = null;
			this.shapes[this.shapes.Length - 1] = child as CanvasShape;
			return;
		}
		if (child is TextButton) {
			if (this.buttons == null) {
				this.buttons = new TextButton[1];
				this.buttons[0] = child as TextButton;
				return;
			}
			oldButtons = this.buttons;
			this.buttons = new TextButton[oldButtons.Length + 1];
			for (int i = 0; i < oldButtons.Length; i++) {
				this.buttons[i] = oldButtons[i];
			}
			oldButtons = null;
			this.buttons[this.buttons.Length - 1] = child as TextButton;
			return;
		}
		if (child is IRenderable) {
			if (this.renderables == null) {
				this.renderables = new IRenderable[1];
				this.renderables[0] = child as IRenderable;
				return;
			}
			oldRenderables = this.renderables;
			this.renderables = new IRenderable[oldRenderables.Length + 1];
			for (int i = 0; i < oldRenderables.Length; i++) {
				this.renderables[i] = oldRenderables[i];
			}
			oldRenderables = null;
			this.renderables[this.renderables.Length - 1] = child as IRenderable;
			return;
		}
		if (child is CanvasIcon) {
			if (this.icons == null) {
				this.icons = new CanvasIcon[1];
				this.icons[0] = child as CanvasIcon;
				return;
			}
			oldIcons = this.icons;
			this.icons = new CanvasIcon[oldIcons.Length + 1];
			for (int i = 0; i < oldIcons.Length; i++) {
				this.icons[i] = oldIcons[i];
			}
			oldIcons = null;
			this.icons[this.icons.Length - 1] = child as CanvasIcon;
			return;
		}
		if (child is CanvasImage) {
			if (this.images == null) {
				this.images = new CanvasImage[1];
				this.images[0] = child as CanvasImage;
				return;
			}
			oldImages = this.images;
			this.images = new CanvasImage[oldImages.Length + 1];
			for (int i = 0; i < oldImages.Length; i++) {
				this.images[i] = oldImages[i];
			}
			oldImages = null;
			this.images[this.images.Length - 1] = child as CanvasImage;
			return;
		}
		if (child is Control) {
			this.Controls.Add(child as Control);
			return;
		}
		throw new LimitFault();
	}

	/// <summary>
	/// Draws nothing while updates are suspended or the panel is hidden. Otherwise it tiles the
	/// background, then paints renderables, shapes, buttons, icons and images in that order, so
	/// later kinds appear over earlier ones; this differs from the click order, where buttons are
	/// tested first.
	/// </summary>
	protected sealed override void OnPaint(PaintEventArgs painteventargs) {
		if (this.layoutSuspendCount == 0 && this.shown && this.IsVisibleState()) {
			if (backgroundTile != null) {
				TileCache.TileRectangle(painteventargs.Graphics, painteventargs.ClipRectangle, backgroundTile, 0, 0, this.GetWidth(), this.GetHeight());
			}
			if (this.renderables != null) {
				for (int i = 0; i < this.renderables.Length; i++) {
					this.renderables[i].PaintContent(painteventargs.Graphics, painteventargs.ClipRectangle);
				}
			}
			if (this.shapes != null) {
				for (int i = 0; i < this.shapes.Length; i++) {
					this.shapes[i].PaintContent(painteventargs.Graphics, painteventargs.ClipRectangle);
				}
			}
			if (this.buttons != null) {
				for (int i = 0; i < this.buttons.Length; i++) {
					this.buttons[i].Paint(painteventargs.Graphics, painteventargs.ClipRectangle);
				}
			}
			if (this.icons != null) {
				for (int i = 0; i < this.icons.Length; i++) {
					this.icons[i].PaintContent(painteventargs.Graphics, painteventargs.ClipRectangle);
				}
			}
			if (this.images != null) {
				for (int i = 0; i < this.images.Length; i++) {
					this.images[i].PaintContent(painteventargs.Graphics, painteventargs.ClipRectangle);
				}
			}
		}
	}

	/// <summary>
	/// Left empty so the background is drawn only by the tiling in OnPaint.
	/// </summary>
	protected sealed override void OnPaintBackground(PaintEventArgs painteventargs) {
	}

	/// <summary>
	/// Acts only on an actual color change; the old tile goes back to TileCache before a tile for
	/// the new color is fetched, and a repaint is requested only when OnPaint would draw.
	/// </summary>
	public void SetBackground(System.Drawing.Color color) {
		if (this.BackColor != color) {
			this.BackColor = color;
			TileCache.ReleaseSolidTile(this.backgroundTile);
			this.backgroundTile = TileCache.GetSolidTile(color);
			if (this.layoutSuspendCount == 0 && this.shown && this.IsVisibleState()) {
				this.Invalidate();
			}
		}
	}

	public int GetLayoutSuspendCount() {
		return this.layoutSuspendCount;
	}

	/// <summary>
	/// The panel itself never takes focus or hover.
	/// </summary>
	public bool IsFocusable() {
		return false;
	}

	public bool IsHoverable() {
		return false;
	}

	/// <summary>
	/// Offers the key first to each button's shortcut, then to each key-handling child in insertion
	/// order; the first to return true consumes it, and false means none did.
	/// </summary>
	public bool HandleKeyInput(Keys keys) {
		if (this.buttons != null) {
			for (int i = 0; i < this.buttons.Length; i++) {
				if (this.buttons[i].ProcessShortcut(keys)) {
					return true;
				}
			}
		}
		if (this.keyHandlers != null) {
			for (int i = 0; i < this.keyHandlers.Length; i++) {
				if (this.keyHandlers[i].HandleKeyInput(keys)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// On the first level it saves the cursor, swaps in ProgramHost.BlankCursor and, when a window
	/// handle exists, sends message 32 to itself so WndProc applies the new cursor at once. Every
	/// call is forwarded to all children.
	/// </summary>
	public void SuspendPainting() {
		this.paintSuspendCount++;
		if (this.paintSuspendCount == 1) {
			this.savedCursor = this.currentCursor;
			this.currentCursor = ProgramHost.BlankCursor;
			if (!this.Handle.Equals(IntPtr.Zero)) {
				NativeMethods.SendMessage(this.Handle, 32, this.Handle, (IntPtr)1);
			}
		}
		if (this.children != null) {
			for (int i = 0; i < this.children.Length; i++) {
				this.children[i].SuspendPainting();
			}
		}
	}

	/// <summary>
	/// Children are resumed before the panel restores its own cursor at depth zero; going below
	/// zero throws LimitFault.
	/// </summary>
	public void ResumePainting() {
		this.paintSuspendCount--;
		if (this.paintSuspendCount < 0) {
			throw new LimitFault();
		}
		if (this.children != null) {
			for (int i = 0; i < this.children.Length; i++) {
				this.children[i].ResumePainting();
			}
		}
		if (this.paintSuspendCount == 0) {
			this.currentCursor = this.savedCursor;
			if (!this.Handle.Equals(IntPtr.Zero)) {
				NativeMethods.SendMessage(this.Handle, 32, this.Handle, (IntPtr)1);
			}
		}
	}

	/// <summary>
	/// Reports the cursor the caller set, hiding the blank one used during suspension.
	/// </summary>
	public System.Windows.Forms.Cursor GetCurrentCursor() {
		if (this.currentCursor == ProgramHost.BlankCursor) {
			return this.savedCursor;
		}
		return this.currentCursor;
	}

	/// <summary>
	/// Null or the blank cursor throws IndexFault. While painting is suspended the new cursor only
	/// replaces savedCursor, for ResumePainting to apply; otherwise it is applied at once through
	/// the same message.
	/// </summary>
	public void SetCurrentCursor(System.Windows.Forms.Cursor cursor) {
		if (cursor == (Cursor)null) {
			throw new IndexFault();
		}
		if (cursor == ProgramHost.BlankCursor) {
			throw new IndexFault();
		}
		if (this.currentCursor == ProgramHost.BlankCursor) {
			this.savedCursor = cursor;
			return;
		}
		this.currentCursor = cursor;
		if (!this.Handle.Equals(IntPtr.Zero)) {
			NativeMethods.SendMessage(this.Handle, 32, this.Handle, (IntPtr)1);
		}
	}

	public int GetPaintSuspendCount() {
		return this.paintSuspendCount;
	}

	/// <summary>
	/// On message 32 it copies currentCursor into the Cursor property before the default handling;
	/// every other message passes straight through.
	/// </summary>
	protected sealed override void WndProc(ref Message message) {
		int num = message.Msg;
		if (num == 32) {
			if (this.Cursor != this.currentCursor) {
				this.Cursor = this.currentCursor;
			}
			base.WndProc(ref message);
			return;
		}
		base.WndProc(ref message);
	}
}
