/*
 * Wraps a WinForms drop-down-list combo box as an IControlElement and keeps a static registry of
 * every instance built through Create. The constructor suspends layout through the Show/Arrange
 * counter, applies size, font and drop-down limits, then resumes layout and registers the
 * instance. After items are added or changed, the drop-down width is fitted to the widest measured
 * item and the height to the visible item count. WndProc places the drop-down list on screen when
 * its handle arrives. Update/Repaint nest a wait cursor, and focus and selection changes are
 * routed to an owning CollapsiblePanel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class DropDownComboBox : ComboBox, IControlElement {
  /// <summary>
  /// WndProc compares against the literal values 323, 324, 330, 331 and 308, which equal these
  /// constants, rather than against the constants themselves.
  /// </summary>
  public const int WmLayoutBase = 330;

  public const int WmItemsChangedA = 323;

  public const int WmItemsChangedB = 324;

  public const int WmItemsChangedC = 331;

  public const int WmReflectMinimum = 308;

  public const int SwpNoZOrder = 4;

  public const int SwpNoSize = 16;

  public const int SwpFrameChanged = 32;

  public const int TextNoPrefix = 512;

  public const int FlagOne = 1;

  /// <summary>
  /// Guards every read and write of registry; Register spins on it until it hands out a nonzero
  /// token.
  /// </summary>
  private static CriticalLock registryLock;

  /// <summary>
  /// Grows in steps of 1024 slots; free slots hold null and the first free slot is reused.
  /// </summary>
  private static DropDownComboBox[] registry;

  private Cursor savedCursor;

  private Cursor currentCursor;

  /// <summary>
  /// Nesting count for Update/Repaint; only the 0→1 and 1→0 transitions swap the cursor.
  /// </summary>
  private int waitDepth;

  private CollapsiblePanel owningPanel;

  private bool routesActivation;

  /// <summary>
  /// Mirrors base.Visible; Deactivate, Reset, Activate and SetEnabled flip it together with
  /// Visible.
  /// </summary>
  private bool isShown;

  /// <summary>
  /// Mirrors base.Enabled; BeginDrag, EndDrag, Collapse and SetVisible flip it together with
  /// Enabled.
  /// </summary>
  private bool isInteractive;

  /// <summary>
  /// Set while RouteActivation runs so a focus event raised during routing is not routed again.
  /// </summary>
  private bool isRoutingFocus;

  /// <summary>
  /// Starts at -1 so the first real selection always counts as a change.
  /// </summary>
  private int lastSelectedIndex;

  /// <summary>
  /// True only during AddRange in AddItems, so WndProc skips per-message drop-down recalculation
  /// and AddItems recalculates once afterwards.
  /// </summary>
  private bool isAddingItems;

  /// <summary>
  /// Nesting count for Show/Arrange; layout is suspended at depth 1 and resumed on the return to 0.
  /// </summary>
  private int layoutDepth;

  private IntPtr dropDownHandle;

  /// <summary>
  /// Holds the last mouse-down; coordinates of -1,-1 mean no press is in progress, which OnClick
  /// relies on.
  /// </summary>
  private MouseEventArgs lastMouseDown;

  static DropDownComboBox() {
    registryLock = new CriticalLock();
    // The registry starts with 1024 empty slots.
    registry = new DropDownComboBox[1024];
    for (int i = 0; i < registry.Length; i++)
      registry[i] = null;
  }

  internal static DropDownComboBox Create(IControlElement parent, Point location) {
    return Create(parent, location, 100, true, true, true, false);
  }

  internal static DropDownComboBox Create(IControlElement parent, Point location, int width) {
    return Create(parent, location, width, true, true, true, false);
  }

  internal static DropDownComboBox Create(IControlElement parent, Point location, int width, bool interactive) {
    return Create(parent, location, width, interactive, true, true, false);
  }

  internal static DropDownComboBox Create(IControlElement parent, Point location, int width, bool interactive, bool shown) {
    return Create(parent, location, width, interactive, shown, true, false);
  }

  internal static DropDownComboBox Create(IControlElement parent, Point location, int width, bool interactive, bool shown, bool routesActivation) {
    return Create(parent, location, width, interactive, shown, routesActivation, false);
  }

  /// <summary>
  /// Throws on a null parent; otherwise builds the combo box and passes it to the parent's
  /// SetParent.
  /// </summary>
  internal static DropDownComboBox Create(IControlElement parent, Point location, int width, bool interactive, bool shown, bool routesActivation, bool reserved) {
    DropDownComboBox comboBox = null;
    if (parent == null)
      throw new InvalidArgumentException();
    comboBox = new DropDownComboBox(location, width, interactive, shown, routesActivation, reserved);
    parent.SetParent(comboBox);
    return comboBox;
  }

  private DropDownComboBox(Point location, int width, bool interactive, bool shown, bool routesActivation, bool reserved) {
    savedCursor = Cursors.Default;
    currentCursor = Cursors.Default;
    // Fields start at their defaults before the arguments are applied, so the Reset/Deactivate and
    // EndDrag/BeginDrag calls below compare against a known state.
    this.routesActivation = true;
    isShown = true;
    isInteractive = true;
    lastSelectedIndex = -1;
    dropDownHandle = IntPtr.Zero;
    lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    if (width < 1)
      throw new InvalidArgumentException();
    // Raises layoutDepth to 1 and suspends layout; the nested Show/Arrange inside SetSize only
    // moves it to 2 and back, and the closing Arrange resumes layout.
    Show();
    this.routesActivation = routesActivation;
    base.FormattingEnabled = true;
    SetLocation(location);
    SetSize(new Size(width, 21));
    base.Font = new Font("Verdana", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
    base.Margin = new Padding(0);
    base.IntegralHeight = false;
    base.DropDownStyle = ComboBoxStyle.DropDownList;
    // Caps the list at half the primary working-area height, for example 1040 / 2 / 15 = 34 rows
    // with 15-pixel items, and never above 100.
    base.MaxDropDownItems = Math.Min(100, Screen.PrimaryScreen.WorkingArea.Height / 2 / base.ItemHeight);
    base.DropDownWidth = Width();
    // SetVisible drives Enabled, and SetEnabled, given the shown argument, drives Visible.
    SetVisible(interactive);
    SetEnabled(shown);
    Arrange();
    // Called last, so only a fully configured instance enters the registry.
    Register(this);
  }

  private static void Register(DropDownComboBox comboBox) {
    int token = 0;
    DropDownComboBox[] previous = null;
    if (comboBox == null)
      throw new InvalidArgumentException();
    try {
      do {
        // Busy-waits until the lock yields a nonzero token.
        registryLock.TryEnter(ref token);
      } while (token == 0);
      for (int i = 0; i < registry.Length; i++) {
        // A second registration of the same instance throws; the catch below releases the lock and
        // drops that registration without rethrowing.
        if (registry[i] == comboBox)
          throw new InvalidStateException();
      }
      for (int j = 0; j < registry.Length; j++) {
        if (registry[j] == null) {
          registry[j] = comboBox;
          registryLock.Exit(token);
          return;
        }
      }
      // No free slot, so the array is copied into one 1024 slots larger, the old array's slots are
      // cleared, and the new instance goes in the first new slot.
      previous = registry;
      registry = new DropDownComboBox[previous.Length + 1024];
      for (int k = 0; k < previous.Length; k++) {
        registry[k] = previous[k];
        previous[k] = null;
      }
      registry[previous.Length] = comboBox;
      for (int n = previous.Length + 1; n < registry.Length; n++)
        registry[n] = null;
      previous = null;
      registryLock.Exit(token);
    } catch (Exception) {
      if (token != 0)
        registryLock.Exit(token);
    }
  }

  public new Point Location() {
    return base.Location;
  }

  public Size ElementSize() {
    return Size;
  }

  public void SetLocation(Point location) {
    base.Location = location;
  }

  public void SetSize(Size size) {
    // Only a real change wraps the resize in a Show/Arrange pair, so a single layout pass follows
    // setting both width and height.
    if (size.Width != Width() || size.Height != Height()) {
      Show();
      SetLeft(size.Width);
      SetTop(size.Height);
      Arrange();
    }
  }

  /// <summary>
  /// Despite its name, sets the control width; values below 1 throw.
  /// </summary>
  public void SetLeft(int width) {
    if (width < 1)
      throw new InvalidArgumentException();
    base.Width = width;
  }

  /// <summary>
  /// Sets the control height; values below 1 throw.
  /// </summary>
  public void SetTop(int height) {
    if (height < 1)
      throw new InvalidArgumentException();
    base.Height = height;
  }

  public new int Width() {
    return base.Width;
  }

  public new int Height() {
    return base.Height;
  }

  /// <summary>
  /// Reports the visibility flag isShown.
  /// </summary>
  public bool IsPressed() {
    return isShown;
  }

  public void Deactivate() {
    if (!isShown) {
      isShown = true;
      base.Visible = true;
    }
  }

  public void Reset() {
    if (isShown) {
      isShown = false;
      base.Visible = false;
    }
  }

  /// <summary>
  /// Toggles visibility: a shown control is hidden, and a hidden one is shown.
  /// </summary>
  public void Activate() {
    if (isShown) {
      Reset();
    } else {
      Deactivate();
    }
  }

  public void SetEnabled(bool value) {
    if (value) {
      Deactivate();
    } else {
      Reset();
    }
  }

  public bool IsEnabled() {
    return Enabled;
  }

  public bool IsActive() {
    return Visible;
  }

  public bool IsDragging() {
    return isInteractive;
  }

  public void BeginDrag() {
    if (!isInteractive) {
      isInteractive = true;
      base.Enabled = true;
    }
  }

  public void EndDrag() {
    if (isInteractive) {
      isInteractive = false;
      base.Enabled = false;
    }
  }

  /// <summary>
  /// Toggles Enabled through EndDrag or BeginDrag.
  /// </summary>
  public void Collapse() {
    if (isInteractive) {
      EndDrag();
      return;
    }
    BeginDrag();
  }

  public void SetVisible(bool value) {
    if (value) {
      BeginDrag();
      return;
    }
    EndDrag();
  }

  internal void AddItems(object[] items) {
    // AddRange raises item-change messages that WndProc would answer with a full re-measure each
    // time; the flag defers that to one pass below.
    this.isAddingItems = true;
    base.Items.AddRange(items);
    this.isAddingItems = false;
    UpdateDropDownWidth();
    UpdateDropDownHeight();
  }

  protected sealed override void OnFontChanged(EventArgs e) {
    base.OnFontChanged(e);
    UpdateDropDownWidth();
    UpdateDropDownHeight();
  }

  protected sealed override void OnMouseDown(MouseEventArgs e) {
    // Copies the event args so the button and position are still available in OnClick.
    this.lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
    base.OnMouseDown(e);
  }

  protected sealed override void OnMouseUp(MouseEventArgs e) {
    base.OnMouseUp(e);
    this.lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
  }

  /// <summary>
  /// Right-button clicks are suppressed. A click without mouse args uses the stored mouse-down, and
  /// if none is in progress (coordinates -1) it throws InvalidStateException.
  /// </summary>
  protected sealed override void OnClick(EventArgs e) {
    if (e is MouseEventArgs) {
      MouseEventArgs mouseEventArgs = e as MouseEventArgs;
      if (mouseEventArgs.Button == MouseButtons.Right)
        return;
    } else if (this.lastMouseDown.X >= 0 && this.lastMouseDown.Y >= 0) {
      if (this.lastMouseDown.Button == MouseButtons.Right)
        return;
    } else {
      throw new InvalidStateException();
    }
    base.OnClick(e);
  }

  protected sealed override void OnDoubleClick(EventArgs e) {
    base.OnDoubleClick(e);
  }

  protected sealed override void OnGotFocus(EventArgs e) {
    bool handled = false;
    // Only when activation routing is on and no routing is already running; the handled result is
    // not read.
    if (this.routesActivation && !this.isRoutingFocus) {
      this.isRoutingFocus = true;
      CollapsiblePanel.RouteActivation(this, ref handled);
      this.isRoutingFocus = false;
    }
    base.OnGotFocus(e);
  }

  protected sealed override void OnSelectedIndexChanged(EventArgs e) {
    // The owning panel is looked up lazily, once, after the control has a parent.
    if (this.routesActivation && Parent != null && this.owningPanel == null)
      this.owningPanel = CollapsiblePanel.FindOwningPanel(this);
    // Repeated notifications for an unchanged index are dropped, so the panel count and the base
    // event fire only on a real change; the count happens before the event and section activation
    // after it.
    if (this.lastSelectedIndex != SelectedIndex) {
      this.lastSelectedIndex = SelectedIndex;
      if (this.owningPanel != null)
        this.owningPanel.CountPopupEntry();
      base.OnSelectedIndexChanged(e);
      if (this.owningPanel != null)
        TitledStackPanel.ActivateSection(this);
    }
  }

  private void UpdateDropDownWidth() {
    int width = 0;
    int num1 = 0;
    int num2 = 0;
    if (base.Items.Count > 0) {
      // Adds scrollbar width only when the list will scroll, that is, when there are more items
      // than MaxDropDownItems.
      num2 = (base.Items.Count > base.MaxDropDownItems) ? AppEnvironment.VerticalScrollWidth : 0;
      Size proposedSize;
      using(Graphics graphics = base.CreateGraphics()) {
        proposedSize = new Size(int.MaxValue, int.MaxValue);
        // Each item is cast to string, so a non-string item raises InvalidCastException.
        foreach(string item in base.Items) {
          num1 = TextRenderer.MeasureText((IDeviceContext)graphics, item, this.Font, proposedSize, TextFormatFlags.ExternalLeading).Width;
          if (num1 > width)
            width = num1;
        }
      }
      if (width > 0) {
        // The drop-down is never narrower than the control: with width 100, widest item 60 and
        // scrollbar 17, 100 > 77 keeps 100; with widest item 120 it becomes 137.
        if (Width() > width + num2) {
          if (base.DropDownWidth != Width())
            base.DropDownWidth = Width();
        } else {
          num1 = width + num2;
          if (base.DropDownWidth != num1)
            base.DropDownWidth = num1;
        }
      } else if (base.DropDownWidth != Width()) {
        base.DropDownWidth = Width();
      }
    } else if (base.DropDownWidth != Width()) {
      base.DropDownWidth = Width();
    }
  }

  private void UpdateDropDownHeight() {
    int num = 0;
    if (base.Items.Count > 0) {
      // One extra row of padding: 5 items at ItemHeight 15 give (5 + 1) × 15 = 90; 200 items with
      // a cap of 34 give 35 × 15 = 525.
      num = ((base.Items.Count <= base.MaxDropDownItems) ? base.Items.Count : base.MaxDropDownItems) + 1;
      num *= base.ItemHeight;
      if (base.DropDownHeight != num)
        base.DropDownHeight = num;
    } else if (base.DropDownHeight != Height()) {
      // An empty list falls back to the control's own height.
      base.DropDownHeight = Height();
    }
  }

  private void PositionDropDown() {
    Rectangle rectangle1 = new Rectangle();
    Rectangle primaryScreen = new Rectangle();
    int num1 = 0;
    int num2 = 0;
    primaryScreen = Screen.PrimaryScreen.WorkingArea;
    rectangle1 = RectangleToScreen(base.ClientRectangle);
    // Repositions only when the left or right screen edge of the control lies between 0 and the
    // working-area width.
    if (rectangle1.X < primaryScreen.Width && rectangle1.X >= 0 || rectangle1.Right < primaryScreen.Width && rectangle1.Right >= 0) {
      num1 = ((base.Items.Count <= base.MaxDropDownItems) ? base.Items.Count : base.MaxDropDownItems) + 1;
      num1 *= base.ItemHeight;
      // The list opens below the control if it fits, otherwise above it, with a 2-pixel gap.
      if (num1 + rectangle1.Bottom < primaryScreen.Height) {
        num2 = rectangle1.Bottom;
      } else {
        num2 = rectangle1.Top - num1 - 2;
      }
      // The list is left-aligned if it fits to the right of the control, otherwise right-aligned
      // if that keeps it on screen, otherwise pinned to x = 0. Example: screen width 1920, X 1800,
      // control width 100, list width 300: 300 > 120, 1800 + 100 − 1 − 300 = 1599 ≥ 0, so x = 1900
      // − 300 = 1600.
      if (base.DropDownWidth <= primaryScreen.Width - rectangle1.X) {
        NativeMethods.SetWindowPosSafe(this.dropDownHandle, IntPtr.Zero, rectangle1.Left, num2, base.DropDownWidth, num1, 1U);
      } else if (rectangle1.X + rectangle1.Width - 1 - base.DropDownWidth >= 0) {
        NativeMethods.SetWindowPosSafe(this.dropDownHandle, IntPtr.Zero, rectangle1.Right - base.DropDownWidth, num2, base.DropDownWidth, num1, 1U);
      } else {
        NativeMethods.SetWindowPosSafe(this.dropDownHandle, IntPtr.Zero, 0, num2, base.DropDownWidth, num1, 1U);
      }
    }
  }

  protected sealed override void WndProc(ref Message m) {
    switch(m.Msg) {
    // Re-applies currentCursor; Update, Repaint and SetCursor send this same message to their own
    // handle to make a cursor change take effect.
    case 32:
      if (Cursor != this.currentCursor)
        Cursor = this.currentCursor;
      break;
    case 308:
      // The message's LParam is kept as the drop-down window handle and positioned, except on
      // Mono; the message still reaches base.WndProc afterwards.
      if (!AppEnvironment.IsMonoRuntime) {
        this.dropDownHandle = m.LParam;
        PositionDropDown();
      }
      break;
    case 330:
      // The base handler runs first so the item change is applied before re-measuring; during
      // AddItems the re-measure is skipped.
      base.WndProc(ref m);
      if (!this.isAddingItems) {
        UpdateDropDownWidth();
        UpdateDropDownHeight();
      }
      return;
    case 324:
      base.WndProc(ref m);
      if (!this.isAddingItems) {
        UpdateDropDownWidth();
        UpdateDropDownHeight();
      }
      return;
    case 323:
      base.WndProc(ref m);
      if (!this.isAddingItems) {
        UpdateDropDownWidth();
        UpdateDropDownHeight();
      }
      return;
    case 331:
      base.WndProc(ref m);
      if (!this.isAddingItems) {
        UpdateDropDownWidth();
        UpdateDropDownHeight();
      }
      return;
    }
    base.WndProc(ref m);
  }

  public new void Show() {
    this.layoutDepth++;
    if (this.layoutDepth == 1)
      base.SuspendLayout();
  }

  public void Arrange() {
    this.layoutDepth--;
    // An unmatched Arrange throws, and layoutDepth stays negative.
    if (this.layoutDepth < 0)
      throw new InvalidArgumentException();
    if (this.layoutDepth == 0)
      base.ResumeLayout(true);
  }

  public void Draw(Graphics graphics, Rectangle bounds) {}

  /// <summary>
  /// Always throws, so this control cannot act as a parent element.
  /// </summary>
  public void SetParent(IControlElement element) {
    throw new InvalidStateException();
  }

  public void SetBackColor(Color color) {}

  /// <summary>
  /// Returns the current layout-suspension depth.
  /// </summary>
  public int GetKind() {
    return this.layoutDepth;
  }

  public bool IsLocked() {
    return false;
  }

  public bool IsReadOnly() {
    return false;
  }

  public new void Update() {
    this.waitDepth++;
    if (this.waitDepth == 1) {
      // Only the outermost call saves the cursor and switches to the wait cursor.
      this.savedCursor = this.currentCursor;
      this.currentCursor = AppEnvironment.WaitCursor;
      if (base.Handle != IntPtr.Zero)
        NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, (IntPtr)1);
    }
  }

  public void Repaint() {
    this.waitDepth--;
    if (this.waitDepth < 0)
      throw new InvalidArgumentException();
    if (this.waitDepth == 0) {
      // The outermost Repaint restores the cursor saved by the matching Update; an unmatched call
      // throws and leaves waitDepth negative.
      this.currentCursor = this.savedCursor;
      if (base.Handle != IntPtr.Zero)
        NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, (IntPtr)1);
    }
  }

  /// <summary>
  /// While the wait cursor is showing, returns the cursor that Repaint will restore.
  /// </summary>
  public Cursor GetCursor() {
    if (this.currentCursor == AppEnvironment.WaitCursor)
      return this.savedCursor;
    return this.currentCursor;
  }

  public void SetCursor(Cursor cursor) {
    if (cursor == null)
      throw new InvalidArgumentException();
    if (cursor == AppEnvironment.WaitCursor)
      throw new InvalidArgumentException();
    // During a wait, the new cursor is stored for Repaint to restore; otherwise it applies at
    // once.
    if (this.currentCursor == AppEnvironment.WaitCursor) {
      this.savedCursor = cursor;
    } else {
      this.currentCursor = cursor;
      if (base.Handle != IntPtr.Zero)
        NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, (IntPtr)1);
    }
  }

  /// <summary>
  /// Returns the current wait-cursor nesting depth.
  /// </summary>
  public int GetLayer() {
    return this.waitDepth;
  }
}
