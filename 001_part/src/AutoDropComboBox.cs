/*
 * Wraps a WinForms combo box in drop-down-list style that sizes its drop-down list to its contents
 * and places that list on the primary screen itself. Instances are built only through Create,
 * which hands each one to a parent IVisualElement, and the constructor adds it to a static,
 * lock-guarded registry. Item changes seen in WndProc, font changes and AddItems all lead to
 * UpdateDropDownWidth and UpdateDropDownHeight. The drop-down message supplies the list window
 * handle that those methods resize. Visibility, enabled state, layout suspension and a cursor
 * override are kept in fields and changed through paired or nested calls that must stay balanced.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class AutoDropComboBox : ComboBox, IVisualElement
{
	/// <summary>
	/// Register spins on this lock before it reads or writes registry.
	/// </summary>
	private static SpinLock registryLock;

	private Cursor storedCursor;

	private Cursor activeCursor;

	/// <summary>
	/// Nesting count for BringToFront and SendToBack; the override cursor is swapped in only at 1
	/// and restored only at 0.
	/// </summary>
	private int cursorOverrideDepth;

	/// <summary>
	/// Obtained lazily in OnSelectedIndexChanged; stays null while combineFocus is false or the
	/// control has no parent.
	/// </summary>
	private HoverTracker hoverTracker;

	private bool combineFocus;

	/// <summary>
	/// Mirrors base.Visible; MakeVisible and UpdateState touch the base property only when this
	/// flag actually changes.
	/// </summary>
	private bool visibleState;

	/// <summary>
	/// Mirrors base.Enabled in the same way for Show and Hide.
	/// </summary>
	private bool enabledState;

	/// <summary>
	/// Set while HoverTracker.L runs, so a focus event raised during that call does not call it
	/// again.
	/// </summary>
	private bool inFocusHandling;

	/// <summary>
	/// Starts at -1, so the first selection of index 0 or above always counts as a change.
	/// </summary>
	private int lastSelectedIndex;

	/// <summary>
	/// True only during AddItems, so the per-item messages in WndProc skip recomputing the
	/// drop-down size.
	/// </summary>
	private bool suppressRefresh;

	/// <summary>
	/// Select/Deselect nesting count; layout stays suspended while it is above zero.
	/// </summary>
	private int layoutDepth;

	/// <summary>
	/// Taken from LParam of message 308 in WndProc; until then it is zero and UpdateDropDownHeight
	/// does nothing.
	/// </summary>
	private IntPtr dropDownHandle;

	/// <summary>
	/// X and Y of -1 mark that no press is in progress; OnClick reads this when its argument is not
	/// a MouseEventArgs.
	/// </summary>
	private MouseEventArgs lastMouseDown;

	private static AutoDropComboBox[] registry;

	/// <summary>
	/// The four RefreshMessage values match the WndProc cases after which the drop-down size is
	/// recomputed.
	/// </summary>
	public const int RefreshMessageA = 330;

	public const int RefreshMessageB = 323;

	public const int RefreshMessageC = 324;

	public const int RefreshMessageD = 331;

	public const int DropDownMessage = 308;

	/// <summary>
	/// 4 + 16 + 32 + 512 sum to 0x234, the flag value UpdateDropDownHeight passes to
	/// SetWindowPosSafe.
	/// </summary>
	public const int FlagValueFour = 4;

	public const int FlagValueSixteen = 16;

	public const int FlagValueThirtyTwo = 32;

	public const int FlagValueFiveTwelve = 512;

	public const int FlagValueOne = 1;

	/// <summary>
	/// Starts with 1024 empty slots; Register treats a null slot as free.
	/// </summary>
	static AutoDropComboBox()
	{
		registryLock = null;
		registry = null;
		registryLock = new SpinLock();
		registry = new AutoDropComboBox[1024];
		for (int i = 0; i < registry.Length; i++)
		{
			registry[i] = null;
		}
	}

	/// <summary>
	/// The shorter overloads fill in defaults: width 100, enabled, visible, combineFocus on,
	/// reserved off.
	/// </summary>
	internal static AutoDropComboBox Create(IVisualElement parent, Point location)
	{
		return Create(parent, location, 100, true, true, true, false);
	}

	internal static AutoDropComboBox Create(IVisualElement parent, Point location, int width)
	{
		return Create(parent, location, width, true, true, true, false);
	}

	internal static AutoDropComboBox Create(IVisualElement parent, Point location, int width, bool enabled)
	{
		return Create(parent, location, width, enabled, true, true, false);
	}

	internal static AutoDropComboBox Create(IVisualElement parent, Point location, int width, bool enabled, bool visible)
	{
		return Create(parent, location, width, enabled, visible, true, false);
	}

	internal static AutoDropComboBox Create(IVisualElement parent, Point location, int width, bool enabled, bool visible, bool combineFocus)
	{
		return Create(parent, location, width, enabled, visible, combineFocus, false);
	}

	internal static AutoDropComboBox Create(IVisualElement parent, Point location, int width, bool enabled, bool visible, bool combineFocus, bool reserved)
	{
		AutoDropComboBox t = null;
		// A null parent throws before any control is created.
		if (parent == null)
		{
			throw new NullArgumentFault();
		}
		t = new AutoDropComboBox(location, width, enabled, visible, combineFocus, reserved);
		parent.SetParent(t);
		return t;
	}

	/// <summary>
	/// The body runs between Select and Deselect, so the size, font and style changes cause a
	/// single layout pass at the end.
	/// </summary>
	private AutoDropComboBox(Point _location, int _width, bool _enabled, bool _visible, bool _combineFocus, bool _reserved)
	{
		storedCursor = Cursors.Default;
		activeCursor = Cursors.Default;
		cursorOverrideDepth = 0;
		hoverTracker = null;
		combineFocus = true;
		visibleState = true;
		enabledState = true;
		inFocusHandling = false;
		lastSelectedIndex = -1;
		suppressRefresh = false;
		layoutDepth = 0;
		dropDownHandle = IntPtr.Zero;
		lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
		// A width below 1 throws NullArgumentFault; the height is always 21 here.
		if (_width < 1)
		{
			throw new NullArgumentFault();
		}
		Select();
		combineFocus = _combineFocus;
		SetLocation(_location);
		SetSize(new Size(_width, 21));
		Font = new Font("Verdana", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		base.IntegralHeight = false;
		base.DropDownStyle = ComboBoxStyle.DropDownList;
		// Half the primary working-area height measured in items, capped at 100: a 1040-pixel area
		// with 13-pixel items gives 520 / 13 = 40.
		base.MaxDropDownItems = Math.Min(100, (Screen.PrimaryScreen.WorkingArea.Height >> 1) / base.ItemHeight);
		base.DropDownWidth = GetTabIndex();
		SetEnabled(_enabled);
		SetSelected(_visible);
		Deselect();
		Register(this);
	}

	/// <summary>
	/// Spins on TryAcquire until num is nonzero, rejects a control that is already present, then
	/// fills the first null slot or grows the array. Any exception inside, including the duplicate
	/// InvalidStateFault, is caught at the end, which releases the lock and returns without
	/// rethrowing.
	/// </summary>
	private static void Register(AutoDropComboBox control)
	{
		int num = 0;
		AutoDropComboBox[] array = null;
		if (control == null)
		{
			throw new NullArgumentFault();
		}
		try
		{
			do
			{
				registryLock.TryAcquire(ref num);
			}
			while (num == 0);
			for (int i = 0; i < registry.Length; i++)
			{
				if (registry[i] == control)
				{
					throw new InvalidStateFault();
				}
			}
			for (int j = 0; j < registry.Length; j++)
			{
				if (registry[j] == null)
				{
					registry[j] = control;
					registryLock.Release(num);
					return;
				}
			}
			// Every slot is taken: copy into an array 1024 longer and put the control at the first
			// new index, for example index 1024 when growing from 1024 to 2048.
			array = registry;
			registry = new AutoDropComboBox[array.Length + 1024];
			for (int k = 0; k < array.Length; k++)
			{
				registry[k] = array[k];
				array[k] = null;
			}
			registry[array.Length] = control;
			for (int l = array.Length + 1; l < registry.Length; l++)
			{
				registry[l] = null;
			}
			array = null;
			registryLock.Release(num);
		}
		catch (Exception)
		{
			if (num != 0)
			{
				registryLock.Release(num);
			}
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
	/// The non-short-circuit | evaluates both comparisons (GetTabIndex is the width, GetBorderWidth
	/// the height); if either differs, both are set inside one Select/Deselect pair.
	/// </summary>
	public void SetSize(Size size)
	{
		if ((size.Width != GetTabIndex()) | (size.Height != GetBorderWidth()))
		{
			Select();
			SetBorderWidth(size.Width);
			SetTabIndex(size.Height);
			Deselect();
		}
	}

	/// <summary>
	/// Sets Width; values below 1 throw NullArgumentFault.
	/// </summary>
	public void SetBorderWidth(int width)
	{
		if (width < 1)
		{
			throw new NullArgumentFault();
		}
		base.Width = width;
	}

	/// <summary>
	/// Sets Height; values below 1 throw NullArgumentFault.
	/// </summary>
	public void SetTabIndex(int height)
	{
		if (height < 1)
		{
			throw new NullArgumentFault();
		}
		base.Height = height;
	}

	public int GetTabIndex()
	{
		return base.Width;
	}

	public int GetBorderWidth()
	{
		return base.Height;
	}

	public bool IsPressed()
	{
		return visibleState;
	}

	public void MakeVisible()
	{
		if (!visibleState)
		{
			visibleState = true;
			base.Visible = true;
		}
	}

	public void UpdateState()
	{
		if (visibleState)
		{
			visibleState = false;
			base.Visible = false;
		}
	}

	/// <summary>
	/// Flips the tracked visibility.
	/// </summary>
	public void Release()
	{
		if (!visibleState)
		{
			MakeVisible();
		}
		else
		{
			UpdateState();
		}
	}

	public void SetSelected(bool value)
	{
		if (value)
		{
			MakeVisible();
		}
		else
		{
			UpdateState();
		}
	}

	public bool IsFocusable()
	{
		return base.Enabled;
	}

	public bool IsControlVisible()
	{
		return base.Visible;
	}

	public bool IsVisible()
	{
		return enabledState;
	}

	/// <summary>
	/// Hides Control.Show only for calls made through this type; here it sets Enabled, not Visible.
	/// </summary>
	public new void Show()
	{
		if (!enabledState)
		{
			enabledState = true;
			base.Enabled = true;
		}
	}

	public new void Hide()
	{
		if (enabledState)
		{
			enabledState = false;
			base.Enabled = false;
		}
	}

	/// <summary>
	/// Flips the enabled state; it does not move keyboard focus.
	/// </summary>
	public new void Focus()
	{
		if (enabledState)
		{
			Hide();
		}
		else
		{
			Show();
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
	/// AddRange raises one message per item; suppressRefresh stops WndProc from measuring all items
	/// after each one, and the size is computed once afterwards.
	/// </summary>
	internal void AddItems(object[] items)
	{
		suppressRefresh = true;
		base.Items.AddRange(items);
		suppressRefresh = false;
		UpdateDropDownWidth();
		UpdateDropDownHeight();
	}

	protected sealed override void OnFontChanged(EventArgs e)
	{
		base.OnFontChanged(e);
		UpdateDropDownWidth();
		UpdateDropDownHeight();
	}

	/// <summary>
	/// A copy is kept so OnClick can check the button later; OnMouseUp restores the -1 sentinel
	/// after base handling.
	/// </summary>
	protected sealed override void OnMouseDown(MouseEventArgs e)
	{
		lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		base.OnMouseDown(e);
	}

	protected sealed override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}

	/// <summary>
	/// Right-button clicks are swallowed. For other argument types the last recorded press decides,
	/// and with no press recorded the sentinel coordinates make it throw InvalidStateFault.
	/// </summary>
	protected sealed override void OnClick(EventArgs e)
	{
		if (e is MouseEventArgs)
		{
			MouseEventArgs mouseEventArgs = e as MouseEventArgs;
			if (mouseEventArgs.Button == MouseButtons.Right)
			{
				return;
			}
		}
		else
		{
			if (lastMouseDown.X < 0 || lastMouseDown.Y < 0)
			{
				throw new InvalidStateFault();
			}
			if (lastMouseDown.Button == MouseButtons.Right)
			{
				return;
			}
		}
		base.OnClick(e);
	}

	protected sealed override void OnDoubleClick(EventArgs e)
	{
		base.OnDoubleClick(e);
	}

	protected sealed override void OnGotFocus(EventArgs e)
	{
		bool handled = false;
		// HoverTracker.L runs before base focus handling, only with combineFocus on and never
		// re-entrantly.
		if (combineFocus && !inFocusHandling)
		{
			inFocusHandling = true;
			HoverTracker.L(this, ref handled);
			inFocusHandling = false;
		}
		base.OnGotFocus(e);
	}

	protected sealed override void OnSelectedIndexChanged(EventArgs e)
	{
		if (combineFocus && base.Parent != null && hoverTracker == null)
		{
			hoverTracker = HoverTracker.M(this);
		}
		// Notifications for an unchanged SelectedIndex are dropped; with a tracker, J3 runs before
		// the event is raised and ContentPane.C after it.
		if (lastSelectedIndex != base.SelectedIndex)
		{
			lastSelectedIndex = base.SelectedIndex;
			if (hoverTracker != null)
			{
				hoverTracker.J3();
			}
			base.OnSelectedIndexChanged(e);
			if (hoverTracker != null)
			{
				ContentPane.C(this);
			}
		}
	}

	/// <summary>
	/// Takes the widest measured item and adds CursorCatalog.ebi when the items outnumber
	/// MaxDropDownItems, but never goes below the control width: width 100, widest 140, 30 items
	/// over a limit of 20 gives 140 + ebi, while widest 60 keeps 100.
	/// </summary>
	private void UpdateDropDownWidth()
	{
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		Size proposedSize;
		StringFormat genericTypographic = StringFormat.GenericTypographic;
		if (base.Items.Count > 0)
		{
			num3 = ((base.Items.Count <= base.MaxDropDownItems) ? 0 : CursorCatalog.ebi);
			Graphics graphics = CreateGraphics();
			try
			{
				proposedSize = new Size(int.MaxValue, int.MaxValue);
				graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				genericTypographic.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
				// The foreach casts each item to string, so a non-string item throws
				// InvalidCastException.
				foreach (string s in base.Items)
				{
					num2 = (int)graphics.MeasureString(s, Font, proposedSize, genericTypographic).Width;
					if (num2 > num)
					{
						num = num2;
					}
				}
			}
			finally
			{
				if (graphics != null)
				{
					((IDisposable)graphics).Dispose();
				}
			}
			if (num > 0)
			{
				if (GetTabIndex() > num + num3)
				{
					if (base.DropDownWidth != GetTabIndex())
					{
						base.DropDownWidth = GetTabIndex();
					}
				}
				else
				{
					num2 = num + num3;
					if (base.DropDownWidth != num2)
					{
						base.DropDownWidth = num2;
					}
				}
			}
			else if (base.DropDownWidth != GetTabIndex())
			{
				base.DropDownWidth = GetTabIndex();
			}
		}
		else if (base.DropDownWidth != GetTabIndex())
		{
			base.DropDownWidth = GetTabIndex();
		}
	}

	/// <summary>
	/// The height is one row more than the shown item count: 5 items at ItemHeight 13 give (5 + 1)
	/// * 13 = 78. An empty list takes the control height. Left, top and width come from the current
	/// rectangle, where dod - dob is the height.
	/// </summary>
	private void UpdateDropDownHeight()
	{
		int num = 0;
		NativeMethods.NativeRect lParam = default(NativeMethods.NativeRect);
		if (dropDownHandle != IntPtr.Zero)
		{
			NativeMethods.GetWindowRectSafe(dropDownHandle, out lParam);
			if (base.Items.Count > 0)
			{
				num = ((((base.Items.Count <= base.MaxDropDownItems) ? base.Items.Count : base.MaxDropDownItems) + 1) * base.ItemHeight);
				if (lParam.dod - lParam.dob != num)
				{
					NativeMethods.SetWindowPosSafe(dropDownHandle, IntPtr.Zero, lParam.doa, lParam.dob, lParam.doc - lParam.doa, num, 0x234u);
				}
			}
			else if (lParam.dod - lParam.dob != GetBorderWidth())
			{
				NativeMethods.SetWindowPosSafe(dropDownHandle, IntPtr.Zero, lParam.doa, lParam.dob, lParam.doc - lParam.doa, GetBorderWidth(), 0x234u);
			}
		}
	}

	private void PositionDropDown()
	{
		Rectangle screen = default(Rectangle);
		Rectangle workingArea = default(Rectangle);
		int num = 0;
		int num2 = 0;
		workingArea = Screen.PrimaryScreen.WorkingArea;
		screen = RectangleToScreen(base.ClientRectangle);
		// Acts only when the control's left or right screen edge lies in [0, working-area width).
		if ((screen.X < workingArea.Width && screen.X >= 0) || (screen.Right < workingArea.Width && screen.Right >= 0))
		{
			num = ((((base.Items.Count <= base.MaxDropDownItems) ? base.Items.Count : base.MaxDropDownItems) + 1) * base.ItemHeight);
			// The list goes below the control if its bottom stays under the working-area height;
			// otherwise it ends 2 pixels above the control.
			num2 = ((num + screen.Bottom < workingArea.Height) ? screen.Bottom : (screen.Top - num - 2));
			// In a 1920-wide area, a control at x 1800 of width 100 and drop width 300 fails 300
			// <= 120 but passes 1800 + 99 - 300 >= 0, so the list is right-aligned at x 1600.
			if (base.DropDownWidth <= workingArea.Width - screen.X)
			{
				NativeMethods.SetWindowPosSafe(dropDownHandle, IntPtr.Zero, screen.Left, num2, base.DropDownWidth, num, 1u);
			}
			else if (screen.X + screen.Width - 1 - base.DropDownWidth >= 0)
			{
				NativeMethods.SetWindowPosSafe(dropDownHandle, IntPtr.Zero, screen.Right - base.DropDownWidth, num2, base.DropDownWidth, num, 1u);
			}
			else
			{
				NativeMethods.SetWindowPosSafe(dropDownHandle, IntPtr.Zero, 0, num2, base.DropDownWidth, num, 1u);
			}
		}
	}

	protected sealed override void WndProc(ref Message m)
	{
		switch (m.Msg)
		{
		case 308:
			// Unless CursorCatalog.o1 is set, the handle is stored and the list is placed before
			// base handling.
			if (!CursorCatalog.o1)
			{
				dropDownHandle = m.LParam;
				PositionDropDown();
			}
			base.WndProc(ref m);
			break;
		case 32:
			// Applies activeCursor first, which lets BringToFront and SendToBack refresh the
			// cursor by sending this message.
			if (Cursor != activeCursor)
			{
				Cursor = activeCursor;
			}
			base.WndProc(ref m);
			break;
		case 330:
			// Base handling runs first so the item count already reflects the change when sizes
			// are recomputed.
			base.WndProc(ref m);
			if (!suppressRefresh)
			{
				UpdateDropDownWidth();
				UpdateDropDownHeight();
			}
			break;
		case 324:
			base.WndProc(ref m);
			if (!suppressRefresh)
			{
				UpdateDropDownWidth();
				UpdateDropDownHeight();
			}
			break;
		case 323:
			base.WndProc(ref m);
			if (!suppressRefresh)
			{
				UpdateDropDownWidth();
				UpdateDropDownHeight();
			}
			break;
		case 331:
			base.WndProc(ref m);
			if (!suppressRefresh)
			{
				UpdateDropDownWidth();
				UpdateDropDownHeight();
			}
			break;
		default:
			base.WndProc(ref m);
			break;
		}
	}

	/// <summary>
	/// Hides Control.Select for calls through this type; it only counts nesting and suspends layout
	/// on the first call.
	/// </summary>
	public new void Select()
	{
		layoutDepth++;
		if (layoutDepth == 1)
		{
			SuspendLayout();
		}
	}

	/// <summary>
	/// Must pair with each Select; going below zero throws NullArgumentFault, and reaching zero
	/// resumes and performs layout.
	/// </summary>
	public void Deselect()
	{
		layoutDepth--;
		if (layoutDepth < 0)
		{
			throw new NullArgumentFault();
		}
		if (layoutDepth == 0)
		{
			ResumeLayout(performLayout: true);
		}
	}

	public new void Paint(Graphics graphics, Rectangle bounds)
	{
	}

	/// <summary>
	/// This element takes no children, so attaching one always throws.
	/// </summary>
	public void SetParent(IVisualElement child)
	{
		throw new InvalidStateFault();
	}

	public void SetBackColor(Color color)
	{
	}

	public int GetLayoutDepth()
	{
		return layoutDepth;
	}

	public bool IsDragging()
	{
		return false;
	}

	public bool IsEnabled()
	{
		return false;
	}

	/// <summary>
	/// Hides Control.BringToFront; only the outermost call saves activeCursor, switches to
	/// CursorCatalog.eaw and sends message 32 to itself to apply it.
	/// </summary>
	public new void BringToFront()
	{
		cursorOverrideDepth++;
		if (cursorOverrideDepth == 1)
		{
			storedCursor = activeCursor;
			activeCursor = CursorCatalog.eaw;
			if (base.Handle != IntPtr.Zero)
			{
				NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, (IntPtr)1L);
			}
		}
	}

	/// <summary>
	/// Only the call that brings the count back to 0 restores the saved cursor; going below 0
	/// throws NullArgumentFault.
	/// </summary>
	public new void SendToBack()
	{
		cursorOverrideDepth--;
		if (cursorOverrideDepth < 0)
		{
			throw new NullArgumentFault();
		}
		if (cursorOverrideDepth == 0)
		{
			activeCursor = storedCursor;
			if (base.Handle != IntPtr.Zero)
			{
				NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, (IntPtr)1L);
			}
		}
	}

	/// <summary>
	/// While the override is active, callers see the cursor that will come back, not eaw.
	/// </summary>
	public Cursor GetCursor()
	{
		if (activeCursor == CursorCatalog.eaw)
		{
			return storedCursor;
		}
		return activeCursor;
	}

	/// <summary>
	/// Rejects null and eaw itself. During an override the new cursor is only stored and appears
	/// when SendToBack ends it.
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
		if (activeCursor == CursorCatalog.eaw)
		{
			storedCursor = cursor;
			return;
		}
		activeCursor = cursor;
		if (base.Handle != IntPtr.Zero)
		{
			NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, (IntPtr)1L);
		}
	}

	public int GetDepth()
	{
		return cursorOverrideDepth;
	}
}
