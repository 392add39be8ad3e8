/*
 * A multiline, non-wrapping text box that shows horizontal and vertical scroll bars only when its
 * measured text overflows the client area. It caps text length, routes focus and text changes to
 * an owning panel, and keeps a static registry of every instance it builds. Layout work is batched
 * through the Show/Arrange counter, and a wait cursor is pushed and popped through the
 * Update/Repaint counter. WndProc applies the cursor field whenever the message sent by those
 * cursor methods arrives. Scroll-bar decisions reuse cached text extents unless the text or font
 * changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class AutoScrollTextBox : TextBox, IControlElement {
    /// <summary>
    /// Overloads fill the flags left out with visible, enabled and routed set to true, and
    /// right-click clicks suppressed.
    /// </summary>
    internal static AutoScrollTextBox Create(IControlElement owner, string text, int maxCount, Point location, Size size) {
        return AutoScrollTextBox.CreateCore(owner, text, maxCount, location, size, true, true, true, false);
    }
    internal static AutoScrollTextBox Create(IControlElement owner, string text, int maxCount, Point location, Size size, bool vis) {
        return AutoScrollTextBox.CreateCore(owner, text, maxCount, location, size, vis, true, true, false);
    }
    internal static AutoScrollTextBox Create(IControlElement owner, string text, int maxCount, Point location, Size size, bool vis, bool enable) {
        return AutoScrollTextBox.CreateCore(owner, text, maxCount, location, size, vis, enable, true, false);
    }
    internal static AutoScrollTextBox Create(IControlElement owner, string text, int maxCount, Point location, Size size, bool vis, bool enable, bool route) {
        return AutoScrollTextBox.CreateCore(owner, text, maxCount, location, size, vis, enable, route, false);
    }
    /// <summary>
    /// Builds the box, then hands it to the owner through owner.SetParent; a null owner throws
    /// before anything is built.
    /// </summary>
    internal static AutoScrollTextBox CreateCore(IControlElement owner, string text, int maxCount, Point location, Size size, bool vis, bool enable, bool route, bool rightClick) {
        AutoScrollTextBox box = null;
        if (owner == null) {
            throw new InvalidArgumentException();
        }
        box = new AutoScrollTextBox(text, maxCount, location, size, vis, enable, route, rightClick);
        owner.SetParent(box);
        return box;
    }
    /// <summary>
    /// Guards the instances array, which Register scans and may grow while holding it.
    /// </summary>
    private static CriticalLock instancesLock = new CriticalLock();
    /// <summary>
    /// Registry of constructed boxes, starting with 1024 slots and growing by 1024 when full;
    /// nothing in this class clears a slot once filled.
    /// </summary>
    private static AutoScrollTextBox[] instances = new AutoScrollTextBox[1024];
    static AutoScrollTextBox() {
        for (int i = 0; i < AutoScrollTextBox.instances.Length; i++) {
            AutoScrollTextBox.instances[i] = null;
        }
    }
    /// <summary>
    /// Cursor to restore once the outermost Update/Repaint pair ends, and the one GetCursor reports
    /// while the wait cursor is shown.
    /// </summary>
    private Cursor noSetCursor = Cursors.Default;
    private Cursor currentCursor = Cursors.Default;
    /// <summary>
    /// Nesting depth of Update calls; only the first Update and the matching last Repaint change
    /// the cursor.
    /// </summary>
    private int cmdsOpenedCnt = 0;
    private CollapsiblePanel ownerPanel = null;
    /// <summary>
    /// Set from the route argument; when true, focus is routed through CollapsiblePanel and the
    /// owning panel is looked up on text changes.
    /// </summary>
    private bool batchVisiblePending = true;
    private bool isBusy = false;
    /// <summary>
    /// These two flags shadow Visible and Enabled so the toggle methods can skip setting the
    /// property when it already matches.
    /// </summary>
    private bool visible = true;
    private bool enabled = true;
    /// <summary>
    /// Zero means no length limit; any positive value truncates text in OnTextChanged.
    /// </summary>
    private int maxTextCount = 0;
    /// <summary>
    /// Set from the rightClick argument; when true, OnClick passes right-button clicks through
    /// instead of swallowing them.
    /// </summary>
    private bool increaseAnyway = false;
    /// <summary>
    /// Last accepted text, compared in OnTextChanged to tell a real change from the echo of the
    /// code setting Text itself.
    /// </summary>
    private string previousText = String.Empty;
    /// <summary>
    /// Re-entry guard for UpdateScrollBars; every exit path clears it.
    /// </summary>
    private bool isTextBoxUpdating = false;
    private int batchCnt = 0;
    /// <summary>
    /// Cached pixel extents of the text from the last scroll-bar pass, reused when no remeasure is
    /// requested and compared to detect a changed extent.
    /// </summary>
    private int maxWidth = 0;
    private int maxRows = 0;
    /// <summary>
    /// X and Y of -1 mark that no mouse press is recorded; OnMouseUp restores this value after each
    /// release.
    /// </summary>
    private MouseEventArgs mouseEventArgs = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    private AutoScrollTextBox(string text, int maxCount, Point location, Size size, bool vis, bool enable, bool route, bool rightClick) {
        if (text == null) {
            throw new InvalidArgumentException();
        }
        if (maxCount < 0) {
            throw new InvalidArgumentException();
        }
        // Opens a layout batch that the Arrange call at the end closes, so layout resumes once
        // after all properties are set.
        this.Show();
        this.batchVisiblePending = route;
        this.maxTextCount = maxCount;
        this.SetLocation(location);
        this.SetSize(size);
        this.Font = new Font("Verdana", 8F, FontStyle.Regular, GraphicsUnit.Point, 0x0);
        this.Margin = new Padding(0);
        // vis goes through SetVisible, which drives the enabled flag, while enable goes through
        // SetEnabled, which drives the visible flag.
        this.SetVisible(vis);
        this.SetEnabled(enable);
        this.Text = text;
        this.ReadOnly = false;
        this.WordWrap = false;
        this.BackColor = SystemColors.Window;
        this.MaxLength = 0x7fff;
        this.Multiline = true;
        this.ScrollBars = ScrollBars.None;
        this.AcceptsReturn = true;
        this.AcceptsTab = true;
        this.WordWrap = false;
        this.increaseAnyway = rightClick;
        this.Arrange();
        AutoScrollTextBox.Register(this);
    }
    /// <summary>
    /// Spins on the lock, rejects a box already present, then stores the box in the first empty
    /// slot or grows the array to make room.
    /// </summary>
    private static void Register(AutoScrollTextBox box) {
        int token = 0x0;
        AutoScrollTextBox[] previous = null;
        if (box == null) {
            throw new InvalidArgumentException();
        }
        try {
            // TryEnter leaves token at zero when the lock was not taken, so the loop keeps
            // retrying until a nonzero token shows it is held.
            for (; ; ) {
                AutoScrollTextBox.instancesLock.TryEnter(ref token);
                if (0x0 == token) {
                    continue;
                }
                break;
            }
            for (int i = 0x0; i < AutoScrollTextBox.instances.Length; i++) {
                if (AutoScrollTextBox.instances[i] == box) {
                    throw new InvalidStateException();
                }
            }
            for (int i = 0x0; i < AutoScrollTextBox.instances.Length; i++) {
                if (AutoScrollTextBox.instances[i] == null) {
                    AutoScrollTextBox.instances[i] = box;
                    // The lock is released here because the return skips the release at the end of
                    // the try block.
                    AutoScrollTextBox.instancesLock.Exit(token);
                    return;
                }
            }
            // Grows by 1024 slots: a full 1024-slot array becomes 2048 slots, the old entries are
            // copied over and the new box lands at index 1024.
            previous = AutoScrollTextBox.instances;
            AutoScrollTextBox.instances = new AutoScrollTextBox[previous.Length + 0x400];
            for (int i = 0x0; i < previous.Length; i++) {
                AutoScrollTextBox.instances[i] = previous[i];
                previous[i] = null;
            }
            AutoScrollTextBox.instances[previous.Length] = box;
            for (int i = previous.Length + 0x1; i < AutoScrollTextBox.instances.Length; i++) {
                AutoScrollTextBox.instances[i] = null;
            }
            previous = null;
            AutoScrollTextBox.instancesLock.Exit(token);
        }
        catch (Exception) {
            if (0x0 != token) {
                AutoScrollTextBox.instancesLock.Exit(token);
            }
        }
    }
    public new Point Location() {
        return base.Location;
    }
    public Size ElementSize() {
        return base.Size;
    }
    public void SetLocation(Point location) {
        base.Location = location;
    }
    /// <summary>
    /// Only a real size change opens a layout batch; SetLeft applies the width and SetTop the
    /// height, each rejecting values below 1.
    /// </summary>
    public void SetSize(Size size) {
        if (size.Width != this.Width() || size.Height != this.Height()) {
            this.Show();
            this.SetLeft(size.Width);
            this.SetTop(size.Height);
            this.Arrange();
        }
    }
    public void SetLeft(int i) {
        if (i < 0x1) {
            throw new InvalidArgumentException();
        }
        base.Width = i;
    }
    public void SetTop(int i) {
        if (i < 0x1) {
            throw new InvalidArgumentException();
        }
        base.Height = i;
    }
    public new int Width() {
        return base.Width;
    }
    public new int Height() {
        return base.Height;
    }
    public bool IsPressed() {
        return this.visible;
    }
    /// <summary>
    /// Deactivate shows the control, Reset hides it, and Activate flips between the two based on
    /// the visible flag.
    /// </summary>
    public void Deactivate() {
        if (false == this.visible) {
            this.visible = true;
            this.Visible = true;
        }
    }
    public void Reset() {
        if (true == this.visible) {
            this.visible = false;
            this.Visible = false;
        }
    }
    public void Activate() {
        if (false == this.visible) {
            this.Deactivate();
        }
        else {
            this.Reset();
        }
    }
    public void SetEnabled(bool t) {
        if (t) {
            this.Deactivate();
        }
        else {
            this.Reset();
        }
    }
    public bool IsEnabled() {
        return this.Enabled;
    }
    public bool IsActive() {
        return this.Visible;
    }
    public bool IsDragging() {
        return this.enabled;
    }
    /// <summary>
    /// BeginDrag enables the control, EndDrag disables it, and Collapse flips between the two based
    /// on the enabled flag.
    /// </summary>
    public void BeginDrag() {
        if (false == this.enabled) {
            this.enabled = true;
            this.Enabled = true;
        }
    }
    public void EndDrag() {
        if (true == this.enabled) {
            this.enabled = false;
            this.Enabled = false;
        }
    }
    public void Collapse() {
        if (false == this.enabled) {
            this.BeginDrag();
        }
        else {
            this.EndDrag();
        }
    }
    public void SetVisible(bool t) {
        if (t) {
            this.BeginDrag();
        }
        else {
            this.EndDrag();
        }
    }
    protected sealed override void OnDoubleClick(EventArgs a) {
        base.OnDoubleClick(a);
    }
    protected sealed override void OnMouseDown(MouseEventArgs a) {
        this.mouseEventArgs = new MouseEventArgs(a.Button, a.Clicks, a.X, a.Y, a.Delta);
        base.OnMouseDown(a);
    }
    protected sealed override void OnMouseUp(MouseEventArgs a) {
        base.OnMouseUp(a);
        this.mouseEventArgs = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    }
    /// <summary>
    /// Unless increaseAnyway is set, right-button clicks are dropped. Plain EventArgs carry no
    /// button, so the press recorded in OnMouseDown decides, and a click with no recorded press
    /// throws.
    /// </summary>
    protected sealed override void OnClick(EventArgs a) {
        if (false == this.increaseAnyway) {
            MouseEventArgs m;
            if (a is MouseEventArgs) {
                m = a as MouseEventArgs;
                if (MouseButtons.Right == m.Button) {
                    return;
                }
            }
            else if (0 <= this.mouseEventArgs.X && 0 <= this.mouseEventArgs.Y) {
                if (MouseButtons.Right == this.mouseEventArgs.Button) {
                    return;
                }
            }
            else {
                throw new InvalidStateException();
            }
        }
        base.OnClick(a);
    }
    protected sealed override void OnGotFocus(EventArgs a) {
        bool handled = false;
        // isBusy stops RouteActivation from re-entering this handler if it moves focus back here.
        if (this.batchVisiblePending && !this.isBusy) {
            this.isBusy = true;
            CollapsiblePanel.RouteActivation(this, ref handled);
            this.isBusy = false;
        }
        base.OnGotFocus(a);
    }
    /// <summary>
    /// Size and visibility changes reuse the cached text extents (measure false); only text and
    /// font changes pay for remeasuring.
    /// </summary>
    protected sealed override void OnSizeChanged(EventArgs a) {
        base.OnSizeChanged(a);
        this.UpdateScrollBars(false);
    }
    protected sealed override void OnVisibleChanged(EventArgs a) {
        base.OnVisibleChanged(a);
        if (this.IsPressed()) {
            this.UpdateScrollBars(false);
        }
    }
    protected sealed override void OnFontChanged(EventArgs a) {
        base.OnFontChanged(a);
        this.UpdateScrollBars(true);
    }
    protected sealed override void OnTextChanged(EventArgs a) {
        // The owning panel is looked up lazily, once the box has a parent, because no parent
        // exists during construction.
        string truncated = String.Empty;
        if (this.batchVisiblePending && null != this.Parent && null == this.ownerPanel) {
            this.ownerPanel = CollapsiblePanel.FindOwningPanel(this);
        }
        if (this.maxTextCount > 0x0) {
            // Example with a limit of 5: typing "abcdefg" yields "abcde"; if that differs from
            // previousText it is stored and assigned, the nested call returns early because it
            // equals previousText, and this outer call goes on to raise the event once.
            if (this.Text.Length > this.maxTextCount) {
                truncated = this.Text.Substring(0x0, this.maxTextCount);
                if (this.previousText.CompareTo(truncated) != 0x0) {
                    this.previousText = truncated;
                    this.Text = truncated;
                    truncated = String.Empty;
                } else {
                    this.Text = this.previousText;
                    truncated = String.Empty;
                    return;
                }
            }
            else if (this.Text.Length <= this.maxTextCount) {
                if (this.previousText.CompareTo(this.Text) != 0x0) {
                    this.previousText = this.Text;
                }
                else {
                    return;
                }
            }
        }
        else if (this.previousText.CompareTo(this.Text) != 0x0) {
            this.previousText = this.Text;
        } else {
            return;
        }
        // The panel is notified before subscribers see the change, and the section is activated
        // after them.
        if (null != this.ownerPanel) {
            this.ownerPanel.CountPopupEntry();
        }
        base.OnTextChanged(a);
        if (null != this.ownerPanel) {
            TitledStackPanel.ActivateSection(this);
        }
        this.UpdateScrollBars(true);
    }
    /// <summary>
    /// Picks the ScrollBars setting from the text extent against the client size minus a border
    /// allowance of 14 pixels for Fixed3D and 10 otherwise.
    /// </summary>
    private void UpdateScrollBars(bool measure) {
        bool needsVertical = false;
        bool needsHorizontal = false;
        string[] lines = null;
        int textWidth = 0x0;
        int textHeight = 0x0;
        int border = 0x0;
        Size lineSize, maxSize;
        int lineHeight = 0;
        StringFormat format = StringFormat.GenericTypographic;
        SizeF measured;
        measured = new SizeF();
        if (false == this.isTextBoxUpdating) {
            this.isTextBoxUpdating = true;
            border = ((BorderStyle.Fixed3D == this.BorderStyle) ? 0xe : 0xa);
            lines = this.Lines;
            // Empty text removes any scroll bars and clears the cache so the next measured pass
            // compares against zero.
            if (null == lines || 0x0 == lines.Length) {
                if (ScrollBars.None != this.ScrollBars) {
                    this.ScrollBars = ScrollBars.None;
                }
                this.maxRows = 0x0;
                this.maxWidth = 0x0;
                this.isTextBoxUpdating = false;
                return;
            }
            textWidth = 0x0;
            textHeight = 0x0;
            if (measure) {
                using (Graphics gr = this.CreateGraphics()) {
                    // Under Mono, GDI+ MeasureString is used with anti-aliasing and trailing
                    // spaces counted; elsewhere TextRenderer measures with no padding.
                    if (AppEnvironment.IsMonoRuntime) {
                        gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        format.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
                    }
                    maxSize = new Size(Int32.MaxValue, Int32.MaxValue);
                    if (AppEnvironment.IsMonoRuntime) {
                        // Height of a single space stands in for empty lines, which are not
                        // measured but still add a row.
                        lineHeight = ((Int32)gr.MeasureString(" ", this.Font, (SizeF)maxSize, format).Height);
                    }
                    else {
                        lineHeight = ((Int32)TextRenderer.MeasureText((IDeviceContext)gr, " ", this.Font, maxSize, (TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading)).Height);
                    }
                    for (int i = 0x0; i < lines.Length; i++) {
                        if (null != lines[i] && 0x0 < lines[i].Length) {
                            if (AppEnvironment.IsMonoRuntime) {
                                measured = gr.MeasureString(lines[i], this.Font, (SizeF)maxSize, format);
                                lineSize = new Size((Int32)measured.Width, (Int32)measured.Height);
                            }
                            else {
                                lineSize = TextRenderer.MeasureText((IDeviceContext)gr, lines[i], this.Font, maxSize, (TextFormatFlags.NoPadding | TextFormatFlags.ExternalLeading));
                            }
                            // Width is the widest line and height the sum of the line heights.
                            textWidth = ((textWidth > lineSize.Width) ? textWidth : lineSize.Width);
                            textHeight += lineSize.Height;
                        }
                        else {
                            textHeight += lineHeight;
                        }
                    }
                }
            } else {
                // Without a remeasure, the extents cached by the previous pass are reused.
                textHeight = this.maxRows;
                textWidth = this.maxWidth;
            }
            needsHorizontal = false;
            needsVertical = false;
            if (this.Width() - border < textWidth) {
                needsHorizontal = true;
            }
            if (this.Height() - border < textHeight) {
                needsVertical = true;
            }
            // Overflow both ways needs both bars. Before setting Both, the bar whose extent
            // changed since the cache is removed (or all bars if both changed), so re-adding it
            // picks up the new range.
            if (needsVertical) {
                if (needsHorizontal) {
                    if (this.maxWidth != textWidth && this.maxRows != textHeight) {
                        if (ScrollBars.None != this.ScrollBars) {
                            this.ScrollBars = ScrollBars.None;
                        }
                    }
                    else if (this.maxWidth != textWidth) {
                        if (ScrollBars.Horizontal == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.None;
                        }
                        else if (ScrollBars.Both == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.Vertical;
                        }
                    }
                    else if (this.maxRows != textHeight) {
                        if (ScrollBars.Vertical == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.None;
                        }
                        else if (ScrollBars.Both == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.Horizontal;
                        }
                    }
                    if (ScrollBars.Both != this.ScrollBars) {
                        this.ScrollBars = ScrollBars.Both;
                        this.ScrollToCaret();
                    }
                    this.maxRows = textHeight;
                    this.maxWidth = textWidth;
                    this.isTextBoxUpdating = false;
                    return;
                }
            }
            // Text fits both ways, so all bars are removed and the caret is scrolled back into
            // view.
            if (false == needsVertical && false == needsHorizontal) {
                if (ScrollBars.None != this.ScrollBars) {
                    this.ScrollBars = ScrollBars.None;
                    this.ScrollToCaret();
                }
                this.maxRows = textHeight;
                this.maxWidth = textWidth;
                this.isTextBoxUpdating = false;
                return;
            }
            if (needsVertical) {
                // A vertical bar narrows the client width. Example: width 200, border 10 and text
                // width 185 fit alone, but with a scroll width of 17, 185 + 17 exceeds 190, so
                // both bars are needed.
                if (this.Width() - border < textWidth + AppEnvironment.VerticalScrollWidth) {
                    if (this.maxWidth != textWidth && this.maxRows != textHeight) {
                        if (ScrollBars.None != this.ScrollBars) {
                            this.ScrollBars = ScrollBars.None;
                        }
                    }
                    else if (this.maxWidth != textWidth) {
                        if (ScrollBars.Horizontal == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.None;
                        }
                        else if (ScrollBars.Both == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.Vertical;
                        }
                    }
                    else if (this.maxRows != textHeight) {
                        if (ScrollBars.Vertical == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.None;
                        }
                        else if (ScrollBars.Both == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.Horizontal;
                        }
                    }
                    if (ScrollBars.Both != this.ScrollBars) {
                        this.ScrollBars = ScrollBars.Both;
                        this.ScrollToCaret();
                    }
                    this.maxRows = textHeight;
                    this.maxWidth = textWidth;
                    this.isTextBoxUpdating = false;
                    return;
                } else {
                    // A changed text height removes the current vertical bar first so setting
                    // Vertical rebuilds its range.
                    if (this.maxRows != textHeight) {
                        if (ScrollBars.Vertical == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.None;
                        }
                        else if (ScrollBars.Both == this.ScrollBars) {
                            this.ScrollBars = ScrollBars.None;
                        }
                    }
                    if (ScrollBars.Vertical != this.ScrollBars) {
                        this.ScrollBars = ScrollBars.Vertical;
                        this.ScrollToCaret();
                    }
                    this.maxRows = textHeight;
                    this.maxWidth = textWidth;
                    this.isTextBoxUpdating = false;
                    return;
                }
            }
            // A horizontal bar shortens the client height the same way, which can force the
            // vertical bar as well.
            if (this.Height() - border < textHeight + AppEnvironment.HorizontalScrollHeight) {
                if (this.maxWidth != textWidth && this.maxRows != textHeight) {
                    if (ScrollBars.None != this.ScrollBars) {
                        this.ScrollBars = ScrollBars.None;
                    }
                }
                else if (this.maxWidth != textWidth) {
                    if (ScrollBars.Horizontal == this.ScrollBars) {
                        this.ScrollBars = ScrollBars.None;
                    }
                    else if (ScrollBars.Both == this.ScrollBars) {
                        this.ScrollBars = ScrollBars.Vertical;
                    }
                }
                else if (this.maxRows != textHeight) {
                    if (ScrollBars.Vertical == this.ScrollBars) {
                        this.ScrollBars = ScrollBars.None;
                    }
                    else if (ScrollBars.Both == this.ScrollBars) {
                        this.ScrollBars = ScrollBars.Horizontal;
                    }
                }
                if (ScrollBars.Both != this.ScrollBars) {
                    this.ScrollBars = ScrollBars.Both;
                    this.ScrollToCaret();
                }
                this.maxRows = textHeight;
                this.maxWidth = textWidth;
                this.isTextBoxUpdating = false;
                return;
            } else {
                // A changed text width removes the current horizontal bar first so setting
                // Horizontal rebuilds its range.
                if (this.maxWidth != textWidth) {
                    if (ScrollBars.Horizontal == this.ScrollBars) {
                        this.ScrollBars = ScrollBars.None;
                    }
                    else if (ScrollBars.Both == this.ScrollBars) {
                        this.ScrollBars = ScrollBars.None;
                    }
                }
                if (ScrollBars.Horizontal != this.ScrollBars) {
                    this.ScrollBars = ScrollBars.Horizontal;
                    this.ScrollToCaret();
                }
                this.maxRows = textHeight;
                this.maxWidth = textWidth;
                this.isTextBoxUpdating = false;
                return;
            }
        }
    }
    /// <summary>
    /// Show and Arrange nest: the first Show suspends layout and the Arrange that brings the count
    /// back to zero resumes it; an unmatched Arrange throws.
    /// </summary>
    public new void Show() {
        this.batchCnt++;
        if (1 == this.batchCnt) {
            this.SuspendLayout();
        }
    }
    public void Arrange() {
        this.batchCnt--;
        if (0 > this.batchCnt) {
            throw new InvalidStateException();
        }
        else if (0 == this.batchCnt) {
            this.ResumeLayout(true);
        }
    }
    public void Draw(Graphics gr, Rectangle ir) {
    }
    /// <summary>
    /// A text box cannot own child elements, so this always throws.
    /// </summary>
    public void SetParent(IControlElement a) {
        throw new InvalidStateException();
    }
    public void SetBackColor(Color c) {
    }
    /// <summary>
    /// Reports the current layout batch depth.
    /// </summary>
    public int GetKind() {
        return this.batchCnt;
    }
    public bool IsLocked() {
        return true;
    }
    public bool IsReadOnly() {
        return false;
    }
    /// <summary>
    /// The first Update saves the current cursor and switches to the wait cursor, sending message
    /// 0x0020 to the control's own handle so WndProc applies it at once.
    /// </summary>
    public new void Update() {
        this.cmdsOpenedCnt++;
        if (1 == this.cmdsOpenedCnt) {
            this.noSetCursor = this.currentCursor;
            this.currentCursor = AppEnvironment.WaitCursor;
            if (IntPtr.Zero != this.Handle) {
                NativeMethods.SendMessageSafe(this.Handle, 0x0020, this.Handle, (System.IntPtr)0x0001);
            }
        }
    }
    /// <summary>
    /// Only the Repaint that closes the outermost Update restores the saved cursor; an unmatched
    /// call throws.
    /// </summary>
    public void Repaint() {
        this.cmdsOpenedCnt--;
        if (0 > this.cmdsOpenedCnt) {
            throw new InvalidStateException();
        }
        else if (0 == this.cmdsOpenedCnt) {
            this.currentCursor = this.noSetCursor;
            if (IntPtr.Zero != this.Handle) {
                NativeMethods.SendMessageSafe(this.Handle, 0x0020, this.Handle, (System.IntPtr)0x0001);
            }
        }
    }
    /// <summary>
    /// While the wait cursor is shown, the cursor to be restored is reported instead.
    /// </summary>
    public Cursor GetCursor() {
        if (this.currentCursor == AppEnvironment.WaitCursor) {
            return this.noSetCursor;
        }
        return this.currentCursor;
    }
    /// <summary>
    /// During a wait, the new cursor is saved for restoring later rather than replacing the wait
    /// cursor.
    /// </summary>
    public void SetCursor(Cursor c) {
        if (c == (Cursor)null) {
            throw new InvalidArgumentException();
        }
        if (c == AppEnvironment.WaitCursor) {
            throw new InvalidArgumentException();
        }
        if (this.currentCursor == AppEnvironment.WaitCursor) {
            this.noSetCursor = c;
            return;
        }
        this.currentCursor = c;
        if (IntPtr.Zero != this.Handle) {
            NativeMethods.SendMessageSafe(this.Handle, 0x0020, this.Handle, (System.IntPtr)0x0001);
        }
    }
    /// <summary>
    /// Reports the current Update nesting depth.
    /// </summary>
    public int GetLayer() {
        return this.cmdsOpenedCnt;
    }
    /// <summary>
    /// On message 0x0020 the Cursor property is synced to currentCursor before default handling, so
    /// the Update/Repaint and SetCursor changes take effect.
    /// </summary>
    protected sealed override void WndProc(ref Message ss) {
        int msg = ss.Msg;
        if (0x0020 == msg) {
            if (this.Cursor != this.currentCursor) {
                this.Cursor = this.currentCursor;
            }
            base.WndProc(ref ss);
            return;
        }
        base.WndProc(ref ss);
    }
}
