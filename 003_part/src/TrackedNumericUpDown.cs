/*
 * Wraps a WinForms numeric spinner as an IControlElement with an 8 pt Verdana font, right-aligned
 * whole numbers and a starting height of 21. Instances come only from the Create methods: they
 * construct the control, attach it to the parent through SetParent, and record it in a static,
 * lock-guarded registry that Dispose clears again. Two nesting counters run alongside this.
 * Show/Arrange suspend and resume layout, and Update/Repaint switch to and from a wait cursor,
 * which WndProc applies on message 32. Visibility and enabled state are mirrored in private flags.
 * Value or text edits can notify the owning CollapsiblePanel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class TrackedNumericUpDown : NumericUpDown, IControlElement
{
	/// <summary>
	/// Guards every read and write of registry. Register and Dispose spin on TryEnter until it
	/// hands out a non-zero token, then pass that token to Exit.
	/// </summary>
	private static CriticalLock registryLock = new CriticalLock();

	/// <summary>
	/// A shared registry that grows in steps of 1024 slots. A slot is cleared when its spinner is disposed.
	/// </summary>
	private static TrackedNumericUpDown[] registry = new TrackedNumericUpDown[1024];

	/// <summary>
	/// Nesting depth of Update calls; the wait cursor is active while this is above zero.
	/// </summary>
	private int cursorWaitCount;

	/// <summary>
	/// Found on the first value or text change after the control has a parent, then kept.
	/// </summary>
	private CollapsiblePanel owningPanel;

	/// <summary>
	/// Cursor restored when the wait count returns to zero; GetCursor reports it during a wait.
	/// </summary>
	private Cursor savedCursor = Cursors.Default;

	private Cursor currentCursor = Cursors.Default;

	private bool trackPanel = true;

	/// <summary>
	/// Set while RouteActivation runs, so focus changes it causes do not route again.
	/// </summary>
	private bool activating;

	private bool allowRightClick;

	/// <summary>
	/// Mirrors base.Visible, so Deactivate and Reset only touch Visible when the state really
	/// changes.
	/// </summary>
	private bool shown = true;

	/// <summary>
	/// Mirrors base.Enabled the same way, driven by BeginDrag and EndDrag.
	/// </summary>
	private bool enabledState = true;

	/// <summary>
	/// Layout is suspended when this goes from 0 to 1 and resumed when Arrange brings it back to 0.
	/// </summary>
	private int layoutSuspendCount;

	/// <summary>
	/// Coordinates -1,-1 mean no press is recorded, which OnClick relies on.
	/// </summary>
	private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

	static TrackedNumericUpDown()
	{
		for (int i = 0; i < registry.Length; i++)
		{
			registry[i] = null;
		}
	}

	internal static TrackedNumericUpDown Create(IControlElement parent, Point location, int width)
	{
		return TrackedNumericUpDown.CreateAndRegister(parent, location, width, true, true, true, false);
	}

	internal static TrackedNumericUpDown Create(IControlElement parent, Point location, int width, bool enabled)
	{
		return TrackedNumericUpDown.CreateAndRegister(parent, location, width, enabled, true, true, false);
	}

	internal static TrackedNumericUpDown Create(IControlElement parent, Point location, int width, bool enabled, bool visible)
	{
		return TrackedNumericUpDown.CreateAndRegister(parent, location, width, enabled, visible, true, false);
	}

	internal static TrackedNumericUpDown Create(IControlElement parent, Point location, int width, bool enabled, bool visible, bool trackPanel)
	{
		return TrackedNumericUpDown.CreateAndRegister(parent, location, width, enabled, visible, trackPanel, false);
	}

	/// <summary>
	/// The parent is required and takes the new control through its own SetParent. A spinner cannot
	/// be that parent, since its SetParent always throws.
	/// </summary>
	internal static TrackedNumericUpDown CreateAndRegister(IControlElement parent, Point location, int width, bool enabled, bool visible, bool trackPanel, bool allowRightClick)
	{
		TrackedNumericUpDown upDown = null;
		if (parent == null)
		{
			throw new InvalidArgumentException();
		}
		upDown = new TrackedNumericUpDown(location, width, enabled, visible, trackPanel, allowRightClick);
		parent.SetParent(upDown);
		return upDown;
	}

	/// <summary>
	/// Show first and Arrange last keep all these settings inside one layout suspension; SetSize's
	/// own pair only nests. Width must be at least 1.
	/// </summary>
	private TrackedNumericUpDown(Point location, int width, bool enabled, bool visible, bool trackPanel, bool allowRightClick)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		this.Show();
		this.trackPanel = trackPanel;
		this.SetLocation(location);
		this.SetSize(new Size(width, 21));
		this.Font = new Font("Verdana", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		base.Margin = new Padding(0);
		base.DecimalPlaces = 0;
		base.TextAlign = HorizontalAlignment.Right;
		// SetVisible drives base.Enabled and SetEnabled drives base.Visible, so the enabled
		// argument controls Enabled and visible controls Visible.
		this.SetVisible(enabled);
		this.SetEnabled(visible);
		this.allowRightClick = allowRightClick;
		this.Arrange();
		TrackedNumericUpDown.Register(this);
	}

	/// <summary>
	/// Puts the control in the first empty slot. When every slot is full, it copies the registry
	/// into an array 1024 longer and takes the first new slot: a full 1024-slot array becomes 2048
	/// long, with the control at index 1024. Any exception inside, the duplicate check's included,
	/// releases the lock if held and is not rethrown.
	/// </summary>
	private static void Register(TrackedNumericUpDown upDown)
	{
		int token = 0;
		TrackedNumericUpDown[] oldRegistry = null;
		if (upDown == null)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			do
			{
				TrackedNumericUpDown.registryLock.TryEnter(ref token);
			}
			while (token == 0);
			for (int i = 0; i < TrackedNumericUpDown.registry.Length; i++)
			{
				if (TrackedNumericUpDown.registry[i] == upDown)
				{
					throw new InvalidStateException();
				}
			}
			for (int i = 0; i < TrackedNumericUpDown.registry.Length; i++)
			{
				if (TrackedNumericUpDown.registry[i] == null)
				{
					TrackedNumericUpDown.registry[i] = upDown;
					TrackedNumericUpDown.registryLock.Exit(token);
					return;
				}
			}
			oldRegistry = TrackedNumericUpDown.registry;
			TrackedNumericUpDown.registry = new TrackedNumericUpDown[oldRegistry.Length + 1024];
			for (int i = 0; i < oldRegistry.Length; i++)
			{
				TrackedNumericUpDown.registry[i] = oldRegistry[i];
				oldRegistry[i] = null;
			}
			TrackedNumericUpDown.registry[oldRegistry.Length] = upDown;
			for (int i = oldRegistry.Length + 1; i < TrackedNumericUpDown.registry.Length; i++)
			{
				TrackedNumericUpDown.registry[i] = null;
			}
			oldRegistry = null;
			TrackedNumericUpDown.registryLock.Exit(token);
		}
		catch (Exception)
		{
			if (token != 0)
			{
				TrackedNumericUpDown.registryLock.Exit(token);
			}
		}
	}

	/// <summary>
	/// Empties every slot holding this control before base disposal; the finally block releases the
	/// lock even if the scan throws.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		int token = 0;
		try
		{
			do
			{
				TrackedNumericUpDown.registryLock.TryEnter(ref token);
			}
			while (token == 0);
			for (int i = 0; i < TrackedNumericUpDown.registry.Length; i++)
			{
				if (TrackedNumericUpDown.registry[i] == this)
				{
					TrackedNumericUpDown.registry[i] = null;
				}
			}
		}
		finally
		{
			if (token != 0)
			{
				TrackedNumericUpDown.registryLock.Exit(token);
			}
		}
		base.Dispose(disposing);
	}

	public new Point Location()
	{
		return base.Location;
	}

	public Size ElementSize()
	{
		return base.Size;
	}

	public void SetLocation(Point location)
	{
		base.Location = location;
	}

	/// <summary>
	/// Does nothing for an unchanged size. Otherwise it sets width and height in one Show/Arrange
	/// pair, so one layout pass covers both; either value below 1 throws.
	/// </summary>
	public void SetSize(Size size)
	{
		if (size.Width != this.Width() || size.Height != this.Height())
		{
			this.Show();
			this.SetLeft(size.Width);
			this.SetTop(size.Height);
			this.Arrange();
		}
	}

	public void SetLeft(int width)
	{
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		base.Width = width;
	}

	public void SetTop(int height)
	{
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		base.Height = height;
	}

	public new int Width()
	{
		return base.Width;
	}

	public new int Height()
	{
		return base.Height;
	}

	public bool IsPressed()
	{
		return this.shown;
	}

	public void Deactivate()
	{
		if (!this.shown)
		{
			this.shown = true;
			base.Visible = true;
		}
	}

	public void Reset()
	{
		if (this.shown)
		{
			this.shown = false;
			base.Visible = false;
		}
	}

	/// <summary>
	/// Toggles visibility: a hidden control is shown and a shown one hidden.
	/// </summary>
	public void Activate()
	{
		if (!this.shown)
		{
			this.Deactivate();
		}
		else
		{
			this.Reset();
		}
	}

	public void SetEnabled(bool value)
	{
		if (value)
		{
			this.Deactivate();
		}
		else
		{
			this.Reset();
		}
	}

	public bool IsEnabled()
	{
		return base.Enabled;
	}

	public bool IsActive()
	{
		return base.Visible;
	}

	public bool IsDragging()
	{
		return this.enabledState;
	}

	public void BeginDrag()
	{
		if (!this.enabledState)
		{
			this.enabledState = true;
			base.Enabled = true;
		}
	}

	public void EndDrag()
	{
		if (this.enabledState)
		{
			this.enabledState = false;
			base.Enabled = false;
		}
	}

	/// <summary>
	/// Toggles the enabled state the way Activate toggles visibility.
	/// </summary>
	public void Collapse()
	{
		if (!this.enabledState)
		{
			this.BeginDrag();
		}
		else
		{
			this.EndDrag();
		}
	}

	public void SetVisible(bool value)
	{
		if (value)
		{
			this.BeginDrag();
		}
		else
		{
			this.EndDrag();
		}
	}

	/// <summary>
	/// Empty, so the base handler never runs and DoubleClick subscribers are not raised.
	/// </summary>
	protected sealed override void OnDoubleClick(EventArgs e)
	{
	}

	protected sealed override void OnMouseDown(MouseEventArgs e)
	{
		this.lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		base.OnMouseDown(e);
	}

	protected sealed override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		this.lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}

	/// <summary>
	/// Unless allowRightClick is set, right-button clicks are dropped. The button is read from the
	/// event arguments when they carry mouse data, otherwise from the recorded press; with neither,
	/// the method throws.
	/// </summary>
	protected sealed override void OnClick(EventArgs e)
	{
		MouseEventArgs mouseArgs = null;
		if (!this.allowRightClick)
		{
			if (e is MouseEventArgs)
			{
				mouseArgs = e as MouseEventArgs;
				if (mouseArgs.Button == MouseButtons.Right)
				{
					return;
				}
			}
			else if (this.lastMouseDown.X >= 0 && this.lastMouseDown.Y >= 0)
			{
				if (this.lastMouseDown.Button == MouseButtons.Right)
				{
					return;
				}
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		base.OnClick(e);
	}

	protected sealed override void OnGotFocus(EventArgs e)
	{
		bool handled = false;
		if (this.trackPanel && !this.activating)
		{
			this.activating = true;
			CollapsiblePanel.RouteActivation(this, ref handled);
			this.activating = false;
		}
		base.OnGotFocus(e);
	}

	/// <summary>
	/// The panel is counted before the base handler raises ValueChanged, and
	/// TitledStackPanel.ActivateSection runs after it.
	/// </summary>
	protected sealed override void OnValueChanged(EventArgs e)
	{
		if (this.trackPanel && base.Parent != null && this.owningPanel == null)
		{
			this.owningPanel = CollapsiblePanel.FindOwningPanel(this);
		}
		if (this.owningPanel != null)
		{
			this.owningPanel.CountPopupEntry();
		}
		base.OnValueChanged(e);
		if (this.owningPanel != null)
		{
			TitledStackPanel.ActivateSection(this);
		}
	}

	protected sealed override void OnTextChanged(EventArgs e)
	{
		if (this.trackPanel && base.Parent != null && this.owningPanel == null)
		{
			this.owningPanel = CollapsiblePanel.FindOwningPanel(this);
		}
		if (this.owningPanel != null)
		{
			this.owningPanel.CountPopupEntry();
		}
		base.OnTextChanged(e);
		if (this.owningPanel != null)
		{
			TitledStackPanel.ActivateSection(this);
		}
	}

	public new void Show()
	{
		this.layoutSuspendCount++;
		if (this.layoutSuspendCount == 1)
		{
			base.SuspendLayout();
		}
	}

	/// <summary>
	/// Must pair with an earlier Show; an unmatched call throws.
	/// </summary>
	public void Arrange()
	{
		this.layoutSuspendCount--;
		if (this.layoutSuspendCount < 0)
		{
			throw new InvalidStateException();
		}
		if (this.layoutSuspendCount == 0)
		{
			base.ResumeLayout(true);
		}
	}

	public void Draw(Graphics graphics, Rectangle bounds)
	{
	}

	/// <summary>
	/// Always throws, so no element can be placed inside this control.
	/// </summary>
	public void SetParent(IControlElement child)
	{
		throw new InvalidStateException();
	}

	public void SetBackColor(Color color)
	{
	}

	public int GetKind()
	{
		return this.layoutSuspendCount;
	}

	public bool IsLocked()
	{
		return false;
	}

	public bool IsReadOnly()
	{
		return false;
	}

	/// <summary>
	/// Only the outermost call saves the current cursor and switches to the wait cursor. It then
	/// sends message 32 to the control's own handle so WndProc applies the change at once.
	/// </summary>
	public new void Update()
	{
		this.cursorWaitCount++;
		if (this.cursorWaitCount == 1)
		{
			this.savedCursor = this.currentCursor;
			this.currentCursor = AppEnvironment.WaitCursor;
			if (base.Handle != IntPtr.Zero)
			{
				NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new IntPtr(1L));
			}
		}
	}

	/// <summary>
	/// On reaching zero it restores the saved cursor and sends message 32; calling it more often
	/// than Update throws.
	/// </summary>
	public void Repaint()
	{
		this.cursorWaitCount += -1;
		if (this.cursorWaitCount < 0)
		{
			throw new InvalidStateException();
		}
		if (this.cursorWaitCount == 0)
		{
			this.currentCursor = this.savedCursor;
			if (base.Handle != IntPtr.Zero)
			{
				NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new IntPtr(1L));
			}
		}
	}

	public Cursor GetCursor()
	{
		if (this.currentCursor == AppEnvironment.WaitCursor)
		{
			return this.savedCursor;
		}
		return this.currentCursor;
	}

	/// <summary>
	/// The wait cursor cannot be set directly. During a wait, the new cursor is only stored and
	/// appears after the last Repaint.
	/// </summary>
	public void SetCursor(Cursor cursor)
	{
		if (cursor == null)
		{
			throw new InvalidArgumentException();
		}
		if (cursor == AppEnvironment.WaitCursor)
		{
			throw new InvalidArgumentException();
		}
		if (this.currentCursor == AppEnvironment.WaitCursor)
		{
			this.savedCursor = cursor;
			return;
		}
		this.currentCursor = cursor;
		if (base.Handle != IntPtr.Zero)
		{
			NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new IntPtr(1L));
		}
	}

	public int GetLayer()
	{
		return this.cursorWaitCount;
	}

	/// <summary>
	/// Message 32 copies currentCursor into Cursor before base handling, which is how Update,
	/// Repaint and SetCursor take effect.
	/// </summary>
	protected sealed override void WndProc(ref Message m)
	{
		if (m.Msg == 32)
		{
			if (this.Cursor != this.currentCursor)
			{
				this.Cursor = this.currentCursor;
			}
			base.WndProc(ref m);
			return;
		}
		base.WndProc(ref m);
	}
}
