/*
 * Multiline WinForms text box that caps its text at a set length, picks its scroll bars by
 * measuring the text against its own size, and keeps a nestable wait cursor. Callers go through
 * the Create overloads, which default the flags and pass to CreateInternal; the constructor
 * registers each instance in a static array guarded by a spin lock, and the manager then adopts
 * it. Text edits pass through OnTextChanged, which truncates, notifies ClickDispatcher and
 * ChangeNotifier, and calls Resize(true) to remeasure. Size and visibility changes call
 * Resize(false), which reuses the cached text extent. BeginUpdate/EndUpdate and
 * PushWaitCursor/PopWaitCursor are counters whose calls must be balanced.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class BoundedTextBox : System.Windows.Forms.TextBox, IHostContainer {
    /// <summary>
    /// Win32 message asking a window which cursor to show; HTCLIENT says the pointer is over the
    /// client area, and both are sent by the cursor methods below.
    /// </summary>
    private const int WM_SETCURSOR = 0x0020;
    private const int HTCLIENT = 1;
    /// <summary>
    /// Held by Add while it scans and changes RESET.
    /// </summary>
    private static SpinLock lockObj;
    /// <summary>
    /// Registry of constructed boxes: a null slot is free, and the array grows in blocks of 1024
    /// when every slot is taken.
    /// </summary>
    private static BoundedTextBox[] RESET;
    static BoundedTextBox() {
        lockObj = new SpinLock();
        RESET = new BoundedTextBox[1024];
        for (int i = 0; i < RESET.Length; i++) {
            RESET[i] = null;
        }
    }
    /// <summary>
    /// Shortest overload: enabled, visible, fit on focus, with right clicks filtered out of Click.
    /// </summary>
    internal static BoundedTextBox Create(IHostContainer manager, string text, int maxInputLength, Point startPos, Size startSize) {
        return CreateInternal(manager, text, maxInputLength, startPos, startSize, true, true, true, false);
    }
    internal static BoundedTextBox Create(IHostContainer manager, string text, int maxInputLength, Point startPos, Size startSize, bool startEnabled) {
        return CreateInternal(manager, text, maxInputLength, startPos, startSize, startEnabled, true, true, false);
    }
    internal static BoundedTextBox Create(IHostContainer manager, string text, int maxInputLength, Point startPos, Size startSize, bool startEnabled, bool startVisible) {
        return CreateInternal(manager, text, maxInputLength, startPos, startSize, startEnabled, startVisible, true, false);
    }
    internal static BoundedTextBox Create(IHostContainer manager, string text, int maxInputLength, Point startPos, Size startSize, bool startEnabled, bool startVisible, bool fitOnFocus) {
        return CreateInternal(manager, text, maxInputLength, startPos, startSize, startEnabled, startVisible, fitOnFocus, false);
    }
    /// <summary>
    /// A null manager throws IndexFault before any box is built; otherwise the box is built,
    /// registered by its constructor, then attached through AddChild.
    /// </summary>
    internal static BoundedTextBox CreateInternal(IHostContainer manager, string text, int maxInputLength, Point startPos, Size startSize, bool startEnabled, bool startVisible, bool fitOnFocus, bool allowRightClick) {
        BoundedTextBox tb = null;
        if (manager == null) throw new IndexFault();
        tb = new BoundedTextBox(text, maxInputLength, startPos, startSize, startEnabled, startVisible, fitOnFocus, allowRightClick);
        manager.AddChild(tb);
        return tb;
    }
    /// <summary>
    /// tempCursor is what WndProc applies to the control; normalCursor holds the cursor to bring
    /// back once every wait-cursor push is popped.
    /// </summary>
    private Cursor normalCursor = Cursors.Default;
    private Cursor tempCursor = Cursors.Default;
    private bool allowFit = true;
    /// <summary>
    /// Zero means no length cap in OnTextChanged.
    /// </summary>
    private int maximumLength;
    /// <summary>
    /// Filled lazily in OnTextChanged once the box has a parent control.
    /// </summary>
    private ClickDispatcher parent;
    /// <summary>
    /// Set while Resize runs so a nested call returns at once; every exit of Resize clears it.
    /// </summary>
    private bool singeltonCheck;
    /// <summary>
    /// visible and enabled mirror what this class last set, separate from Control.Visible and
    /// Control.Enabled, which also reflect the parent chain.
    /// </summary>
    private bool visible = true;
    private bool enabled = true;
    /// <summary>
    /// Last accepted text; OnTextChanged compares against it to drop repeated events and to restore
    /// text after truncation.
    /// </summary>
    private string trueText = String.Empty;
    private bool isInitializing;
    /// <summary>
    /// When true, right clicks reach the Click event; the constructor sets it from allowRightClick.
    /// </summary>
    private bool skinned;
    /// <summary>
    /// Nesting depth of PushWaitCursor calls.
    /// </summary>
    private int reset = 0;
    /// <summary>
    /// Nesting depth of BeginUpdate calls.
    /// </summary>
    private int overrideCounter = 0;
    /// <summary>
    /// Text extent measured by the last Resize(true), reused by Resize(false) and compared to
    /// detect which axis changed.
    /// </summary>
    private int sizeH = 0;
    private int sizeW;
    /// <summary>
    /// Button and position of the current mouse press; X and Y of -1 mean no press is pending.
    /// </summary>
    private MouseEventArgs clickData = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    /// <summary>
    /// Rejects null text and a negative cap with IndexFault; all setup runs inside one
    /// BeginUpdate/EndUpdate pair, so layout resumes once at the end.
    /// </summary>
    private BoundedTextBox(string nText, int maxInputLength, Point startPos, Size startSize, bool startEnabled, bool startVisible, bool fitOnFocus, bool allowRightClick) {
        if (nText == null) throw new IndexFault();
        if (maxInputLength < 0) throw new IndexFault();
        BeginUpdate();
        this.allowFit = fitOnFocus;
        this.maximumLength = maxInputLength;
        SetLocation(startPos);
        SetSize(startSize);
        this.Font = new Font("Verdana", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        this.Margin = new Padding(0);
        SetEnabled(startEnabled);
        SetVisible(startVisible);
        this.Text = nText;
        base.ReadOnly = false;
        base.WordWrap = false;
        this.BackColor = SystemColors.Window;
        // The native limit is set to its maximum, so the cap from maxInputLength is applied only
        // by OnTextChanged.
        base.MaxLength = 32767;
        // Multiline with AcceptsReturn and AcceptsTab lets Enter and Tab go into the text, and
        // gives Resize one Lines entry per line.
        this.Multiline = true;
        this.ScrollBars = ScrollBars.None;
        this.AcceptsReturn = true;
        this.AcceptsTab = true;
        this.WordWrap = false;
        this.skinned = allowRightClick;
        EndUpdate();
        // Registration comes last, so a box that throws during setup is never added.
        BoundedTextBox.Add(this);
    }
    /// <summary>
    /// Spins until GetInto hands back a nonzero token, then stores tb in the first free slot of
    /// RESET. If a throw happens after the lock was taken, the catch releases it and the exception
    /// does not reach the caller.
    /// </summary>
    private static void Add(BoundedTextBox tb) {
        int token = 0;
        BoundedTextBox[] insert = null;
        if (tb == null) throw new IndexFault();
        try {
            for (; ; ) {
                lockObj.GetInto(ref token);
                if (token != 0) break;
            }
            // A box already present throws LimitFault, which the catch below handles.
            for (int i = 0; i < RESET.Length; i++) {
                if (RESET[i] == tb) throw new LimitFault();
            }
            for (int i = 0; i < RESET.Length; i++) {
                if (RESET[i] == null) {
                    RESET[i] = tb;
                    lockObj.PassRelease(token);
                    return;
                }
            }
            // No free slot: e.g. a full 1024-slot array becomes 2048 slots, old entries are copied
            // and cleared from the old array, and tb lands at index 1024.
            insert = RESET;
            RESET = new BoundedTextBox[insert.Length + 1024];
            for (int i = 0; i < insert.Length; i++) {
                RESET[i] = insert[i];
                insert[i] = null;
            }
            RESET[insert.Length] = tb;
            for (int i = insert.Length + 1; i < RESET.Length; i++) {
                RESET[i] = null;
            }
            insert = null;
            lockObj.PassRelease(token);
        } catch (Exception) {
            if (token != 0) lockObj.PassRelease(token);
        }
    }
    public Point GetLocation() {
        return Location;
    }
    public Size GetSize() {
        return Size;
    }
    public void SetLocation(Point p) {
        Location = p;
    }
    /// <summary>
    /// Only touches the control when a dimension differs; BeginUpdate keeps the two writes to one
    /// layout pass.
    /// </summary>
    public void SetSize(Size s) {
        if (s.Width != GetWidth() || s.Height != GetHeight()) {
            BeginUpdate();
            SetWidth(s.Width);
            SetHeight(s.Height);
            EndUpdate();
        }
    }
    /// <summary>
    /// Widths and heights below 1 throw IndexFault.
    /// </summary>
    public void SetWidth(int w) {
        if (w < 1) throw new IndexFault();
        Width = w;
    }
    public void SetHeight(int h) {
        if (h < 1) throw new IndexFault();
        Height = h;
    }
    public int GetWidth() {
        return Width;
    }
    public int GetHeight() {
        return Height;
    }
    public bool IsShown() {
        return visible;
    }
    /// <summary>
    /// The mirror flag makes repeated Show or Hide calls skip writing Visible.
    /// </summary>
    public void Show() {
        if (!visible) {
            visible = true;
            this.Visible = true;
        }
    }
    public void Hide() {
        if (visible) {
            visible = false;
            this.Visible = false;
        }
    }
    public void ToggleVisible() {
        if (!visible) Show();
        else Hide();
    }
    public void SetVisible(bool value) {
        if (value) Show();
        else Hide();
    }
    public bool GetEnabled() {
        return this.Enabled;
    }
    /// <summary>
    /// Reads Control.Visible, which can be false while IsShown is true if a parent is hidden.
    /// </summary>
    public bool GetVisible() {
        return this.Visible;
    }
    public bool IsEnabled() {
        return enabled;
    }
    public void Enable() {
        if (!enabled) {
            enabled = true;
            this.Enabled = true;
        }
    }
    public void Disable() {
        if (enabled) {
            enabled = false;
            this.Enabled = false;
        }
    }
    public void ToggleEnabled() {
        if (!enabled) Enable();
        else Disable();
    }
    public void SetEnabled(bool value) {
        if (value) Enable();
        else Disable();
    }
    protected sealed override void OnDoubleClick(EventArgs e) {
        base.OnDoubleClick(e);
    }
    /// <summary>
    /// Copies the press so OnClick can find the button when it is handed plain EventArgs.
    /// </summary>
    protected sealed override void OnMouseDown(MouseEventArgs e) {
        clickData = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
        base.OnMouseDown(e);
    }
    protected sealed override void OnMouseUp(MouseEventArgs e) {
        base.OnMouseUp(e);
        // Back to the no-press marker with X and Y at -1.
        clickData = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    }
    /// <summary>
    /// Unless skinned, right clicks do not raise Click: the button comes from e when it is
    /// MouseEventArgs, else from clickData. E.g. a right press at (5,3) followed by a click with
    /// plain EventArgs returns early; plain EventArgs with no recorded press throws LimitFault.
    /// </summary>
    protected sealed override void OnClick(EventArgs e) {
        MouseEventArgs ex = null;
        if (!skinned) {
            if (e is MouseEventArgs) {
                ex = e as MouseEventArgs;
                if (ex.Button == MouseButtons.Right) return;
            } else if (clickData.X >= 0 && clickData.Y >= 0) {
                if (clickData.Button == MouseButtons.Right) return;
            } else throw new LimitFault();
        }
        base.OnClick(e);
    }
    /// <summary>
    /// When fitting is allowed, ClickDispatcher.Fit runs before the base handler, and
    /// isInitializing stops a focus event raised during Fit from calling it again.
    /// </summary>
    protected sealed override void OnGotFocus(EventArgs e) {
        bool b = false;
        if (allowFit && !isInitializing) {
            isInitializing = true;
            ClickDispatcher.Fit(this, ref b);
            isInitializing = false;
        }
        base.OnGotFocus(e);
    }
    /// <summary>
    /// Size changes keep the cached extent and only re-pick the scroll bars.
    /// </summary>
    protected sealed override void OnSizeChanged(EventArgs e) {
        base.OnSizeChanged(e);
        Resize(false);
    }
    protected sealed override void OnVisibleChanged(EventArgs e) {
        base.OnVisibleChanged(e);
        // Uses the mirror flag, so a box hidden by this class skips the check.
        if (IsShown()) Resize(false);
    }
    protected sealed override void OnFontChanged(EventArgs e) {
        base.OnFontChanged(e);
        // A new font changes the measured extent, so the text is remeasured.
        Resize(true);
    }
    protected sealed override void OnTextChanged(EventArgs e) {
        String held = String.Empty;
        // The dispatcher is looked up once, only when fitting is allowed and a parent exists.
        if (allowFit && this.Parent != null && parent == null) {
            parent = ClickDispatcher.GetForElement(this);
        }
        if (maximumLength > 0) {
            // Too long: text is cut to the cap, and setting Text re-enters this method. E.g. cap
            // 5, trueText "abcd", typed "abcdefg": trueText and Text become "abcde", the nested
            // call sees equal text and returns, and this call goes on to notify and remeasure.
            // With trueText already "abcde" and "abcdef" typed, Text is restored and this call
            // returns without raising the event.
            if (Text.Length > maximumLength) {
                held = Text.Substring(0, maximumLength);
                if (trueText.CompareTo(held) != 0) {
                    trueText = held;
                    Text = held;
                    held = String.Empty;
                } else {
                    Text = trueText;
                    held = String.Empty;
                    return;
                }
            } else if (Text.Length <= maximumLength) {
                if (trueText.CompareTo(Text) != 0) trueText = Text;
                else return;
            }
        } else {
            // Text equal to trueText is a repeat, so no event is raised and nothing is remeasured.
            if (trueText.CompareTo(Text) != 0) trueText = Text;
            else return;
        }
        // The opposite element's minimum-size calculation is reset before the event is raised, and
        // this element's minimum size after it.
        if (parent != null) parent.ResetMinimumSizeCalculationForOppositeElement();
        base.OnTextChanged(e);
        if (parent != null) ChangeNotifier.ResetMinimumSizeFromElement(this);
        Resize(true);
    }
    /// <summary>
    /// checkScroll true measures every line, false reuses sizeW and sizeH; the result then picks
    /// None, Vertical, Horizontal or Both by comparing it to the client size less padd.
    /// </summary>
    private void Resize(bool checkScroll) {
        bool a = false;
        bool b = false;
        string[] hold = null;
        int w = 0;
        int h = 0;
        int padd = 0;
        Size ns, humanSize;
        int notI = 0;
        StringFormat sform = StringFormat.GenericTypographic;
        SizeF sizef = new SizeF();
        if (singeltonCheck) return;
        singeltonCheck = true;
        // Border inset: 14 pixels for a 3D border, 10 for the other styles.
        padd = (BorderStyle == BorderStyle.Fixed3D ? 14 : 10);
        hold = Lines;
        // No lines: bars are removed and the cache is zeroed.
        if (hold == null || hold.Length == 0) {
            if (ScrollBars != ScrollBars.None) ScrollBars = ScrollBars.None;
            this.sizeH = 0;
            this.sizeW = 0;
            this.singeltonCheck = false;
            return;
        } else {
            w = 0;
            h = 0;
            if (checkScroll) {
                using (Graphics g2Dobj = this.CreateGraphics()) {
                    // Under Mono, Graphics.MeasureString with a typographic format counting
                    // trailing spaces is used; elsewhere TextRenderer.MeasureText.
                    if (ProgramHost.IsMono) {
                        g2Dobj.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        sform.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
                    }
                    ns = new Size(Int32.MaxValue, Int32.MaxValue);
                    if (ProgramHost.IsMono) {
                        // Height of a single space, used as the height of each empty line.
                        notI = (int)g2Dobj.MeasureString(" ", this.Font, ns, sform).Height;
                    } else {
                        notI = TextRenderer.MeasureText(g2Dobj, " ", this.Font, ns, (TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding)).Height;
                    }
                    for (int i = 0; i < hold.Length; i++) {
                        if (hold[i] != null && hold[i].Length > 0) {
                            if (ProgramHost.IsMono) {
                                sizef = g2Dobj.MeasureString(hold[i], this.Font, ns, sform);
                                humanSize = new Size((int)sizef.Width, (int)sizef.Height);
                            } else {
                                humanSize = TextRenderer.MeasureText(g2Dobj, hold[i], this.Font, ns, (TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding));
                            }
                            // Width is the widest line and height the sum of all line heights.
                            w = (w > humanSize.Width ? w : humanSize.Width);
                            h += humanSize.Height;
                        } else {
                            h += notI;
                        }
                    }
                }
            } else {
                h = this.sizeH;
                w = this.sizeW;
            }
            b = false;
            a = false;
            // b means wider than the inner width and a taller than the inner height; e.g. width
            // 100 gives 90 inside, so w 120 sets b.
            if (GetWidth() - padd < w) b = true;
            if (GetHeight() - padd < h) a = true;
            // Both axes overflow. Bars on an axis whose extent changed are dropped first, so the
            // check below sets Both again and scrolls to the caret.
            if (a) {
                if (b) {
                    if (this.sizeW != w && this.sizeH != h) {
                        if (ScrollBars != ScrollBars.None) ScrollBars = ScrollBars.None;
                    } else if (this.sizeW != w) {
                        if (ScrollBars == ScrollBars.Horizontal) {
                            ScrollBars = ScrollBars.None;
                        } else if (ScrollBars == ScrollBars.Both) {
                            ScrollBars = ScrollBars.Vertical;
                        }
                    } else if (this.sizeH != h) {
                        if (ScrollBars == ScrollBars.Vertical) {
                            ScrollBars = ScrollBars.None;
                        } else if (ScrollBars == ScrollBars.Both) {
                            ScrollBars = ScrollBars.Horizontal;
                        }
                    }
                    if (ScrollBars != ScrollBars.Both) {
                        ScrollBars = ScrollBars.Both;
                        this.ScrollToCaret();
                    }
                    this.sizeH = h;
                    this.sizeW = w;
                    this.singeltonCheck = false;
                    return;
                }
            } else if (!a && !b) {
                // Fits both ways: no bars; removing them scrolls to the caret.
                if (ScrollBars != ScrollBars.None) {
                    ScrollBars = ScrollBars.None;
                    this.ScrollToCaret();
                }
                this.sizeH = h;
                this.sizeW = w;
                this.singeltonCheck = false;
                return;
            }
            // Only taller: a vertical bar takes width, so with 90 inside, w 80 and ScrollBarWidth
            // 17, 97 exceeds 90 and both bars are needed.
            if (a) {
                if (GetWidth() - padd < w + ProgramHost.ScrollBarWidth) {
                    if (this.sizeW != w && this.sizeH != h) {
                        if (ScrollBars != ScrollBars.None) ScrollBars = ScrollBars.None;
                    } else if (this.sizeW != w) {
                        if (ScrollBars == ScrollBars.Horizontal) {
                            ScrollBars = ScrollBars.None;
                        } else if (ScrollBars == ScrollBars.Both) {
                            ScrollBars = ScrollBars.Vertical;
                        }
                    } else if (this.sizeH != h) {
                        if (ScrollBars == ScrollBars.Vertical) {
                            ScrollBars = ScrollBars.None;
                        } else if (ScrollBars == ScrollBars.Both) {
                            ScrollBars = ScrollBars.Horizontal;
                        }
                    }
                    if (ScrollBars != ScrollBars.Both) {
                        ScrollBars = ScrollBars.Both;
                        this.ScrollToCaret();
                    }
                    this.sizeH = h;
                    this.sizeW = w;
                    this.singeltonCheck = false;
                    return;
                } else {
                    // A changed height drops the vertical bar so the next check sets it again and
                    // scrolls to the caret.
                    if (this.sizeH != h) {
                        if (ScrollBars == ScrollBars.Vertical) {
                            ScrollBars = ScrollBars.None;
                        } else if (ScrollBars == ScrollBars.Both) {
                            ScrollBars = ScrollBars.None;
                        }
                    }
                    if (ScrollBars != ScrollBars.Vertical) {
                        ScrollBars = ScrollBars.Vertical;
                        this.ScrollToCaret();
                    }
                    this.sizeH = h;
                    this.sizeW = w;
                    this.singeltonCheck = false;
                    return;
                }
            } else {
                if (GetHeight() - padd < h + ProgramHost.ScrollBarHeight) {
                    if (this.sizeW != w && this.sizeH != h) {
                        if (ScrollBars != ScrollBars.None) ScrollBars = ScrollBars.None;
                    } else if (this.sizeW != w) {
                        if (ScrollBars == ScrollBars.Horizontal) {
                            ScrollBars = ScrollBars.None;
                        } else if (ScrollBars == ScrollBars.Both) {
                            ScrollBars = ScrollBars.Vertical;
                        }
                    } else if (this.sizeH != h) {
                        if (ScrollBars == ScrollBars.Vertical) {
                            ScrollBars = ScrollBars.None;
                        } else if (ScrollBars == ScrollBars.Both) {
                            ScrollBars = ScrollBars.Horizontal;
                        }
                    }
                    if (ScrollBars != ScrollBars.Both) {
                        ScrollBars = ScrollBars.Both;
                        this.ScrollToCaret();
                    }
                    this.sizeH = h;
                    this.sizeW = w;
                    this.singeltonCheck = false;
                    return;
                } else {
                    // A changed width drops the horizontal bar so it is set again with a scroll to
                    // the caret.
                    if (this.sizeW != w) {
                        if (ScrollBars == ScrollBars.Horizontal) {
                            ScrollBars = ScrollBars.None;
                        } else if (ScrollBars == ScrollBars.Both) {
                            ScrollBars = ScrollBars.None;
                        }
                    }
                    if (ScrollBars != ScrollBars.Horizontal) {
                        ScrollBars = ScrollBars.Horizontal;
                        this.ScrollToCaret();
                    }
                    this.sizeH = h;
                    this.sizeW = w;
                    this.singeltonCheck = false;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Nested calls suspend layout only on the outermost call.
    /// </summary>
    public void BeginUpdate() {
        overrideCounter++;
        if (overrideCounter == 1) {
            SuspendLayout();
        }
    }
    /// <summary>
    /// Unbalanced calls drive the counter below zero and throw LimitFault; the outermost call
    /// resumes layout and performs it.
    /// </summary>
    public void EndUpdate() {
        overrideCounter--;
        if (overrideCounter < 0) throw new LimitFault();
        if (overrideCounter == 0) {
            ResumeLayout(true);
        }
    }
    public void PaintContent(Graphics g2Dobj, Rectangle clippingArea) { }
    /// <summary>
    /// The box holds no children, so adding one throws LimitFault.
    /// </summary>
    public void AddChild(IHostContainer el) { throw new LimitFault(); }
    public void SetBackColor(Color c) { }
    public int GetSuspendDepth() { return overrideCounter; }
    public bool IsReadyForInput() { return true; }
    public bool IsSelectionLocked() { return false; }
    /// <summary>
    /// The first push saves the current cursor, shows ProgramHost.BlankCursor, and sends
    /// WM_SETCURSOR so WndProc applies it at once; later pushes only count.
    /// </summary>
    public void PushWaitCursor() {
        reset++;
        if (reset == 1) {
            normalCursor = tempCursor;
            tempCursor = ProgramHost.BlankCursor;
            if (this.Handle != System.IntPtr.Zero) {
                NativeMethods.SendMessage(this.Handle, WM_SETCURSOR, this.Handle, new System.IntPtr(HTCLIENT));
            }
        }
    }
    /// <summary>
    /// The last pop restores the saved cursor; popping more than was pushed throws LimitFault.
    /// </summary>
    public void PopWaitCursor() {
        reset--;
        if (reset < 0) throw new LimitFault();
        if (reset == 0) {
            tempCursor = normalCursor;
            if (this.Handle != System.IntPtr.Zero) {
                NativeMethods.SendMessage(this.Handle, WM_SETCURSOR, this.Handle, new System.IntPtr(HTCLIENT));
            }
        }
    }
    /// <summary>
    /// While a wait cursor is active, the saved cursor is reported.
    /// </summary>
    public Cursor GetCursor() {
        if (tempCursor == ProgramHost.BlankCursor) return normalCursor;
        return tempCursor;
    }
    /// <summary>
    /// Null or the blank cursor throws IndexFault. During a wait only the saved cursor changes, and
    /// it shows after the last pop.
    /// </summary>
    public void SetCursor(Cursor cE) {
        if (cE == null) throw new IndexFault();
        if (cE == ProgramHost.BlankCursor) throw new IndexFault();
        if (tempCursor == ProgramHost.BlankCursor) {
            normalCursor = cE;
        } else {
            tempCursor = cE;
            if (this.Handle != System.IntPtr.Zero) {
                NativeMethods.SendMessage(this.Handle, WM_SETCURSOR, this.Handle, new System.IntPtr(HTCLIENT));
            }
        }
    }
    public int GetCursorDepth() {
        return reset;
    }
    protected sealed override void WndProc(ref Message m) {
        int msg = m.Msg;
        // On WM_SETCURSOR the control's Cursor is synced to tempCursor before the base handler
        // runs.
        if (msg == WM_SETCURSOR) {
            if (this.Cursor != tempCursor) {
                this.Cursor = tempCursor;
            }
            base.WndProc(ref m);
        } else {
            base.WndProc(ref m);
        }
    }
}
