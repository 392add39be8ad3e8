/*
 * Draws a fixed-height, 26-pixel header strip that holds one text label and one button and
 * forwards clicks on it to its parent CollapsiblePanel. The strip picks one of eight images from
 * its grandparent TitledStackPanel by highlight, expanded and visible state, and stretches that
 * image to its width. Two nesting counters shape its behaviour: Show/Arrange batch layout and
 * repaint, and Update/Repaint switch to a wait cursor, and both pass the same calls on to the
 * child label and button. SetParent attaches those children and first brings each child's counters
 * up to the panel's own. Every instance is also recorded in a static registry that grows in blocks
 * of 1024.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// Rejects WinForms child controls and parents other than CollapsiblePanel. The label and button
/// are drawn by this panel's OnPaint through their Draw methods.
/// </summary>
internal sealed class CollapsiblePanel2 : Panel, IControlElement, IKeyHandler, IAnchorable {
    /// <summary>
    /// Windows message number that asks a window to set its cursor. WndProc handles it, and Update,
    /// Repaint and SetCursor send it to apply currentCursor at once.
    /// </summary>
    private const int WM_SETCURSOR = 0x20;
    /// <summary>
    /// Nesting depth of Update calls that have not yet been matched by Repaint. While it is above
    /// zero, the wait cursor is shown.
    /// </summary>
    private int layerCount;
    /// <summary>
    /// Holds at most one label and one button. SetParent fills these arrays, so they stay null
    /// until each child has been attached.
    /// </summary>
    private TextLabel[] labels;
    private TextButton[] buttons;
    private bool highlighted;
    private bool expanded;
    /// <summary>
    /// Nesting depth of Show calls that have not yet been matched by Arrange. While it is above
    /// zero, layout is suspended and painting and invalidation are skipped. GetKind reports this
    /// value.
    /// </summary>
    private int suspendCount;
    private static CriticalLock registryLock;
    /// <summary>
    /// Static table of every constructed panel, guarded by registryLock. Null slots are free.
    /// </summary>
    private static CollapsiblePanel2[] registry;
    static CollapsiblePanel2() {
        registryLock = new CriticalLock();
        registry = new CollapsiblePanel2[1024];
        for (int i = 0; i < registry.Length; i++) {
            registry[i] = null;
        }
    }
    private Cursor savedCursor = Cursors.Default;
    private Cursor currentCursor = Cursors.Default;
    private bool shown = true;
    private bool enabledState = true;
    private bool collapsible = true;
    /// <summary>
    /// A location of (-1,-1) marks that no mouse button is currently held. OnClick and
    /// OnDoubleClick fall back to this value when their event carries no coordinates.
    /// </summary>
    private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    /// <summary>
    /// Width must be at least AppEnvironment.LayoutMetric01. The height is fixed at 26.
    /// </summary>
    internal CollapsiblePanel2(int width, string text, bool collapsible) {
        TextLabel label = null;
        TextButton button = null;
        if (width < AppEnvironment.LayoutMetric01) {
            throw new InvalidArgumentException();
        }

        // Opens a layout batch that is closed by the Arrange call at the end, so the setup below
        // runs with layout suspended and without repaints.
        Show();
        this.collapsible = collapsible;
        SetStyle(ControlStyles.UserPaint, true);
        SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        this.DoubleBuffered = true;

        // A collapsible strip starts expanded with a "+" button. A non-collapsible one starts
        // unexpanded with a "-" button. Expand and Collapse3 keep this same pairing of symbol and
        // state.
        if (collapsible) {
            expanded = true;
            button = TextButton.CreateClickableFull(this, "+", new TextButton.ClickHandler(OnButtonClick), new Point(0, 0), false, new Size(0, 26), true, this.collapsible);
        } else {
            expanded = false;
            button = TextButton.CreateClickableFull(this, "-", new TextButton.ClickHandler(OnButtonClick), new Point(0, 0), false, new Size(0, 26), true, this.collapsible);
        }
        button.SetFont("Verdana", 9f, FontStyle.Bold);
        button.SetTextColor(CollapsiblePanel.BorderGray);
        // Right-aligns the button with a 9-pixel margin. For width 200 and a button 20 wide, it
        // sits at x = 171. The label at x = 9 with width 182 leaves a matching 9-pixel margin on
        // each side.
        button.SetLocation(new Point(width - 9 - button.Width(), 0));
        label = TextLabel.CreateInternal(this, text, new Point(9, 0), false, new Size(width - 18, 26), true, true);
        label.SetFont("Verdana", 8f, FontStyle.Bold);
        label.SetForeColor(CollapsiblePanel.BorderGray);

        base.Margin = new Padding(0);
        base.BorderStyle = BorderStyle.None;
        this.AutoSize = false;
        this.AutoScroll = false;
        SetLocation(new Point(0, 0));
        SetSize(new Size(width, 26));
        SetVisible(true);
        SetEnabled(true);
        Arrange();
        Register(this);
    }
    /// <summary>
    /// Adds a panel to the static registry under registryLock, spinning until TryEnter hands back a
    /// non-zero token.
    /// </summary>
    private static void Register(CollapsiblePanel2 panel) {
        int token = 0;
        CollapsiblePanel2[] previous = null;
        if (panel == null) {
            throw new InvalidArgumentException();
        }
        try {
            do {
                registryLock.TryEnter(ref token);
            } while (token == 0);
            // Seeing the same panel a second time raises InvalidStateException inside the try
            // block.
            for (int i = 0; i < registry.Length; i++) {
                if (registry[i] == panel) {
                    throw new InvalidStateException();
                }
            }
            for (int i = 0; i < registry.Length; i++) {
                if (registry[i] == null) {
                    registry[i] = panel;
                    registryLock.Exit(token);
                    return;
                }
            }
            // No free slot is left, so the table grows by 1024. Example: with all 1024 slots
            // taken, it becomes 2048 long, the new panel goes into slot 1024, and the old array is
            // cleared.
            previous = registry;
            registry = new CollapsiblePanel2[previous.Length + 1024];
            for (int i = 0; i < previous.Length; i++) {
                registry[i] = previous[i];
                previous[i] = null;
            }
            registry[previous.Length] = panel;
            for (int i = previous.Length + 1; i < registry.Length; i++) {
                registry[i] = null;
            }
            previous = null;
            registryLock.Exit(token);
        } catch (Exception) {
            if (token != 0) {
                registryLock.Exit(token);
            }
        }
    }
    internal void SetText(string text) {
        if (text == null) {
            throw new InvalidArgumentException();
        }
        labels[0].SetText(text);
        // Repaints only when no layout batch is open, the shown flag is set and the control is
        // visible. The same three conditions guard every invalidation made by state changes in
        // this class.
        if (suspendCount == 0 && shown && IsActive()) {
            Invalidate();
        }
    }
    internal string GetText() {
        return labels[0].GetText();
    }
    private void OnButtonClick(TextButton button) {
        if (button == null) {
            throw new InvalidArgumentException();
        }
        // Only a collapsible strip reacts to its button, by asking the parent CollapsiblePanel to
        // toggle.
        if (collapsible) {
            (base.Parent as CollapsiblePanel).ToggleCollapsed();
        }
    }
    protected sealed override void OnPaint(PaintEventArgs e) {
        PixelBuffer image = null;
        int x = 0;
        int remaining = 0;
        int tile = 0;
        // Nothing is drawn while a layout batch is open. The chosen image depends on whether the
        // strip is shown and visible, on highlighted, and on expanded.
        if (suspendCount == 0) {
            if (shown && IsActive()) {
                if (highlighted) {
                    if (expanded == false) {
                        image = (Parent.Parent as TitledStackPanel).GetRedTopImage();
                    } else {
                        image = (Parent.Parent as TitledStackPanel).GetRedBottomImage();
                    }
                } else {
                    if (expanded == false) {
                        image = (Parent.Parent as TitledStackPanel).GetDarkRedTopImage();
                    } else {
                        image = (Parent.Parent as TitledStackPanel).GetDarkRedBottomImage();
                    }
                }
            } else {
                if (highlighted) {
                    if (expanded == false) {
                        image = (Parent.Parent as TitledStackPanel).GetRedTopInactiveImage();
                    } else {
                        image = (Parent.Parent as TitledStackPanel).GetRedBottomInactiveImage();
                    }
                } else {
                    if (expanded == false) {
                        image = (Parent.Parent as TitledStackPanel).GetDarkRedTopInactiveImage();
                    } else {
                        image = (Parent.Parent as TitledStackPanel).GetDarkRedBottomInactiveImage();
                    }
                }
            }
            if (image != null) {
                // The image's GetOriginX value is used as its width. A strip of equal width is
                // drawn as is. A narrower strip scales everything but the last 13 columns and then
                // adds those 13 columns as a right cap.
                if (base.Width == image.GetOriginX()) {
                    image.PaintTo(e.Graphics, 0, 0);
                } else if (base.Width < image.GetOriginX()) {
                    image.PaintScaledTo(e.Graphics, 0, 0, (uint)(base.Width - 13), (uint)image.GetOriginY());
                    image.PaintTransformedTo(e.Graphics, base.Width - 13, 0, (uint)(image.GetOriginX() - 13), 0u, 13u, (uint)image.GetOriginY());
                } else {
                    // A wider strip draws the left part, then repeats the middle strip that starts
                    // at column 13 and is tile = width − 26 wide, then adds the right cap.
                    // Example: image width 100, strip 250. The left part covers 87, remaining is
                    // 150 and tile is 74. Pieces land at x = 87 (74), 161 (74) and 235 (2), and
                    // the cap goes at 237.
                    image.PaintScaledTo(e.Graphics, 0, 0, (uint)(image.GetOriginX() - 13), (uint)image.GetOriginY());
                    remaining = base.Width - image.GetOriginX();
                    tile = image.GetOriginX() - 26;
                    x = image.GetOriginX() - 13;
                    while (true) {
                        if (remaining > tile) {
                            remaining -= tile;
                            image.PaintTransformedTo(e.Graphics, x, 0, 13u, 0u, (uint)tile, (uint)image.GetOriginY());
                            x += tile;
                        } else {
                            image.PaintTransformedTo(e.Graphics, x, 0, 13u, 0u, (uint)remaining, (uint)image.GetOriginY());
                            break;
                        }
                    }
                    image.PaintTransformedTo(e.Graphics, base.Width - 13, 0, (uint)(image.GetOriginX() - 13), 0u, 13u, (uint)image.GetOriginY());
                }
            }
            // Children are drawn after the background image so that they appear on top of it.
            for (int i = 0; i < labels.Length; i++) {
                labels[i].Draw(e.Graphics, e.ClipRectangle);
            }
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].Draw(e.Graphics, e.ClipRectangle);
            }
        }
    }
    /// <summary>
    /// Left empty so that only OnPaint draws. Together with AllPaintingInWmPaint and double
    /// buffering, this avoids a separate background erase.
    /// </summary>
    protected sealed override void OnPaintBackground(PaintEventArgs e) {
    }
    public new Point Location() {
        return base.Location;
    }
    public Size ElementSize() {
        return base.Size;
    }
    public void SetLocation(Point p) {
        base.Location = p;
    }
    /// <summary>
    /// SetLeft sets the width and SetTop sets the height, which must be 26. The surrounding
    /// Show/Arrange pair lets both changes share one layout pass.
    /// </summary>
    public void SetSize(Size s) {
        if (s.Width != base.Width || s.Height != base.Height) {
            Show();
            SetLeft(s.Width);
            SetTop(s.Height);
            Arrange();
        }
    }
    public void SetLeft(int width) {
        if (width < 1) {
            throw new InvalidArgumentException();
        }
        if (base.Width != width) {
            Show();
            // Moves the button first, so it stays 9 pixels from the new right edge, and resizes
            // the label to width − 18 before the panel width changes.
            buttons[0].SetLocation(new Point(width - 9 - buttons[0].Width(), 0));
            labels[0].SetLeft(width - 18);
            base.Width = width;
            Arrange();
        }
    }
    /// <summary>
    /// Any height other than 26 is rejected.
    /// </summary>
    public void SetTop(int height) {
        if (height != 26) {
            throw new InvalidArgumentException();
        }
        if (base.Height != height) {
            Show();
            base.Height = height;
            Arrange();
        }
    }
    public new int Width() {
        return base.Width;
    }
    public new int Height() {
        return base.Height;
    }
    public bool IsPressed() {
        return shown;
    }
    /// <summary>
    /// Deactivate and Reset toggle the shown flag together with Visible. IsPressed reports that flag.
    /// </summary>
    public void Deactivate() {
        if (shown == false) {
            shown = true;
            base.Visible = true;
        }
    }
    public void Reset() {
        if (shown) {
            shown = false;
            base.Visible = false;
        }
    }
    /// <summary>
    /// Flips the shown flag. SetEnabled maps true and false onto the same two methods, so it shows
    /// or hides the strip rather than changing Enabled.
    /// </summary>
    public void Activate() {
        if (shown == false) {
            Deactivate();
        } else {
            Reset();
        }
    }
    public void SetEnabled(bool b) {
        if (b) {
            Deactivate();
        } else {
            Reset();
        }
    }
    public bool IsEnabled() {
        return base.Enabled;
    }
    public bool IsActive() {
        return base.Visible;
    }
    public bool IsDragging() {
        return enabledState;
    }
    /// <summary>
    /// BeginDrag and EndDrag set enabledState and base.Enabled together. IsDragging reads that
    /// flag. Collapse flips it, and SetVisible maps true and false onto it.
    /// </summary>
    public void BeginDrag() {
        if (enabledState == false) {
            enabledState = true;
            base.Enabled = true;
        }
    }
    public void EndDrag() {
        if (enabledState) {
            enabledState = false;
            base.Enabled = false;
        }
    }
    public void Collapse() {
        if (enabledState == false) {
            BeginDrag();
        } else {
            EndDrag();
        }
    }
    public void SetVisible(bool b) {
        if (b) {
            BeginDrag();
        } else {
            EndDrag();
        }
    }
    /// <summary>
    /// Switches the label and button text to the light colour. Unhighlight restores the grey.
    /// OnPaint also uses this flag to choose between the red and dark-red images.
    /// </summary>
    internal void Highlight() {
        if (highlighted == false) {
            highlighted = true;
            labels[0].SetForeColor(CollapsiblePanel.LightBackground);
            buttons[0].SetTextColor(CollapsiblePanel.LightBackground);
            if (suspendCount == 0 && shown && IsActive()) {
                Invalidate();
            }
        }
    }
    internal void Unhighlight() {
        if (highlighted) {
            highlighted = false;
            labels[0].SetForeColor(CollapsiblePanel.BorderGray);
            buttons[0].SetTextColor(CollapsiblePanel.BorderGray);
            if (suspendCount == 0 && shown && IsActive()) {
                Invalidate();
            }
        }
    }
    /// <summary>
    /// Throws for a non-collapsible strip. Otherwise it shows "+", right-aligns the button again
    /// and narrows the label to width − 18 − button width. Example: width 200 and button 20 give
    /// the button x = 171 and the label a width of 162.
    /// </summary>
    internal void Expand() {
        if (collapsible == false) {
            throw new InvalidStateException();
        }
        if (expanded == false) {
            expanded = true;
            buttons[0].SetText("+");
            buttons[0].SetLocation(new Point(base.Width - 9 - buttons[0].Width(), 0));
            labels[0].SetLeft(base.Width - 18 - buttons[0].Width());
            if (suspendCount == 0 && shown && IsActive()) {
                Invalidate();
            }
        }
    }
    /// <summary>
    /// Mirrors Expand: it shows "-" and makes the same layout updates when leaving the expanded
    /// state.
    /// </summary>
    internal void Collapse3() {
        if (collapsible == false) {
            throw new InvalidStateException();
        }
        if (expanded) {
            expanded = false;
            buttons[0].SetText("-");
            buttons[0].SetLocation(new Point(base.Width - 9 - buttons[0].Width(), 0));
            labels[0].SetLeft(base.Width - 18 - buttons[0].Width());
            if (suspendCount == 0 && shown && IsActive()) {
                Invalidate();
            }
        }
    }
    protected sealed override void OnParentChanged(EventArgs e) {
        base.OnParentChanged(e);
        if (base.Parent != null && (base.Parent is CollapsiblePanel) == false) {
            throw new InvalidStateException();
        }
    }
    protected sealed override void OnControlAdded(ControlEventArgs e) {
        base.OnControlAdded(e);
        // Any real control added through Controls throws, because the children are not WinForms
        // controls.
        if (e.Control != null) {
            throw new InvalidStateException();
        }
    }
    protected sealed override void OnDoubleClick(EventArgs e) {
        MouseEventArgs mouse = null;
        bool handled = false;
        Point point = default(Point);
        // Takes the point from the event when it is a mouse event. Otherwise it uses the last
        // mouse-down, which is still recorded until OnMouseUp clears it. With neither available,
        // it throws. Right-button double-clicks are ignored.
        if (e is MouseEventArgs) {
            mouse = e as MouseEventArgs;
            point.X = mouse.X;
            point.Y = mouse.Y;
            if (mouse.Button == MouseButtons.Right) {
                return;
            }
        } else if (lastMouseDown.X >= 0 && lastMouseDown.Y >= 0) {
            point.X = lastMouseDown.X;
            point.Y = lastMouseDown.Y;
            if (lastMouseDown.Button == MouseButtons.Right) {
                return;
            }
        } else {
            throw new InvalidStateException();
        }
        handled = false;
        // A double-click that lands on a button is treated as a click on it. Elsewhere it asks the
        // parent to toggle through ToggleIfEnabled.
        if (buttons != null) {
            for (int i = 0; i < buttons.Length; i++) {
                handled = buttons[i].TryClick(point);
                if (handled) {
                    return;
                }
            }
        }
        (base.Parent as CollapsiblePanel).ToggleIfEnabled();
    }
    protected sealed override void OnMouseDown(MouseEventArgs e) {
        // Copies the event so that OnClick and OnDoubleClick can recover the position and button
        // later.
        lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
        base.OnMouseDown(e);
    }
    protected sealed override void OnMouseUp(MouseEventArgs e) {
        base.OnMouseUp(e);
        // Resets to the (-1,-1) marker once the button is released.
        lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    }
    protected sealed override void OnClick(EventArgs e) {
        MouseEventArgs mouse = null;
        bool handled = false;
        bool hitOnly = false;
        Point point = default(Point);
        if (e is MouseEventArgs) {
            mouse = e as MouseEventArgs;
            point.X = mouse.X;
            point.Y = mouse.Y;
            if (mouse.Button == MouseButtons.Right) {
                return;
            }
        } else if (lastMouseDown.X >= 0 && lastMouseDown.Y >= 0) {
            point.X = lastMouseDown.X;
            point.Y = lastMouseDown.Y;
            if (lastMouseDown.Button == MouseButtons.Right) {
                return;
            }
        } else {
            throw new InvalidStateException();
        }
        // RouteActivation may set hitOnly. The button is then only hit-tested, so a click on it is
        // absorbed without triggering it.
        CollapsiblePanel.RouteActivation(this, ref hitOnly);
        handled = false;
        if (buttons != null) {
            for (int i = 0; i < buttons.Length; i++) {
                if (hitOnly == false) {
                    handled = buttons[i].TryClick(point);
                } else {
                    handled = buttons[i].HitTest(point);
                }
                if (handled) {
                    return;
                }
            }
        }
        // The label is only hit-tested, so a click on it does nothing beyond stopping the search.
        handled = false;
        if (labels != null) {
            for (int i = 0; i < labels.Length; i++) {
                handled = labels[i].HitTest(point);
                if (handled) {
                    return;
                }
            }
        }
    }
    protected sealed override void OnSizeChanged(EventArgs e) {
        // Forces the height back to 26. SetLeft sees the width already in place and does nothing,
        // so the block below repositions the button and label for the new width.
        if (base.Height != 26) {
            SetTop(26);
        }
        SetLeft(base.Width);
        if (buttons != null && labels != null) {
            Show();
            buttons[0].SetLocation(new Point(base.Width - 9 - buttons[0].Width(), 0));
            labels[0].SetLeft(base.Width - 18);
            Arrange();
        }
        base.OnSizeChanged(e);
    }
    /// <summary>
    /// Called for a child label that needs redrawing. It throws if the label is not this panel's
    /// own. When visible and not batched, and the parent's GetKind is 0, it invalidates either the
    /// whole strip or just the label's rectangle.
    /// </summary>
    public new void Anchor(TextLabel label, bool whole) {
        bool found = false;
        for (int i = 0; i < labels.Length; i++) {
            if (labels[i] == label) {
                found = true;
                break;
            }
        }
        if (found == false) {
            throw new InvalidStateException();
        }
        if (suspendCount == 0 && shown && IsActive() && base.Parent != null && (base.Parent as IControlElement).GetKind() == 0) {
            Point start = label.Location();
            // Skips the redraw if the label lies wholly off the strip horizontally. Example: a
            // label at x = 9 that is 200 wide in a strip 150 wide passes both checks, since 209 >
            // 0 and 9 < 150.
            if (start.X + label.Width() > 0) {
                Point left = label.Location();
                if (left.X < base.Width) {
                    if (whole) {
                        Invalidate();
                        return;
                    }
                    Invalidate(new Rectangle(label.Location().X, label.Location().Y, label.Width(), label.Height()));
                }
            }
        }
    }
    /// <summary>
    /// Does for a child button what Anchor does for a label: it checks ownership and then
    /// invalidates the whole strip or the button's rectangle under the same conditions.
    /// </summary>
    public void ProcessKeyState(TextButton button, bool whole) {
        bool found = false;
        for (int i = 0; i < buttons.Length; i++) {
            if (buttons[i] == button) {
                found = true;
                break;
            }
        }
        if (found == false) {
            throw new InvalidStateException();
        }
        if (suspendCount == 0 && shown && IsActive() && base.Parent != null && (base.Parent as IControlElement).GetKind() == 0) {
            Point start = button.Location();
            if (start.X + button.Width() > 0) {
                Point left = button.Location();
                if (left.X < base.Width) {
                    if (whole) {
                        Invalidate();
                        return;
                    }
                    Invalidate(new Rectangle(button.Location().X, button.Location().Y, button.Width(), button.Height()));
                }
            }
        }
    }
    /// <summary>
    /// Opens one level of layout batching, suspending layout on the outermost call, and passes the
    /// call to the children. Each call must be matched by Arrange.
    /// </summary>
    public new void Show() {
        suspendCount++;
        if (suspendCount == 1) {
            SuspendLayout();
        }
        if (labels != null) {
            for (int i = 0; i < labels.Length; i++) {
                labels[i].Show();
            }
        }
        if (buttons != null) {
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].Show();
            }
        }
    }
    /// <summary>
    /// Closes one level. Going below zero throws. At zero it resumes layout and repaints if visible
    /// and the parent's GetKind is 0. The children are closed after the panel.
    /// </summary>
    public void Arrange() {
        suspendCount--;
        if (suspendCount < 0) {
            throw new InvalidStateException();
        }
        if (suspendCount == 0) {
            ResumeLayout(true);
            if (shown && IsActive() && Parent != null && (Parent as IControlElement).GetKind() == 0) {
                Invalidate();
            }
        }
        if (labels != null) {
            for (int i = 0; i < labels.Length; i++) {
                labels[i].Arrange();
            }
        }
        if (buttons != null) {
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].Arrange();
            }
        }
    }
    public void Draw(Graphics g, Rectangle r) {
    }
    /// <summary>
    /// Accepts one TextLabel and one TextButton, each at most once. Any other type, a second child
    /// of the same kind, or null is rejected.
    /// </summary>
    public void SetParent(IControlElement c) {
        int missing = 0;
        int extra = 0;
        if ((labels != null) && (c is TextLabel)) {
            throw new InvalidStateException();
        }
        if ((buttons != null) && (c is TextButton)) {
            throw new InvalidStateException();
        }
        if (c == null) {
            throw new InvalidArgumentException();
        }
        if ((c is TextLabel) == false) {
            if ((c is TextButton) == false) {
                throw new InvalidStateException();
            }
        }
        // A child whose CanRender returns true is expected to carry one more Show level than the
        // panel.
        if (c is IDisplayable) {
            if ((c as IDisplayable).CanRender()) {
                extra = 1;
            }
        }
        // Raises the child's Show and Update depths to match the panel's by calling Show or Update
        // the missing number of times. A child that is already deeper throws. Example: during
        // construction suspendCount is 1, so a child at depth 0 that does not render gets one Show
        // call.
        if (suspendCount + extra != c.GetKind()) {
            missing = (suspendCount + extra) - c.GetKind();
            if (missing > 0) {
                for (int l = 0; l < missing; l++) {
                    c.Show();
                }
            } else {
                throw new InvalidStateException();
            }
        }
        if (layerCount != c.GetLayer()) {
            missing = layerCount - c.GetLayer();
            if (missing > 0) {
                for (int l = 0; l < missing; l++) {
                    c.Update();
                }
            } else {
                throw new InvalidStateException();
            }
        }
        if (c is TextLabel) {
            labels = new TextLabel[1];
            labels[0] = c as TextLabel;
            return;
        }
        buttons = new TextButton[1];
        buttons[0] = c as TextButton;
    }
    public void SetBackColor(Color c) {
    }
    public int GetKind() {
        return suspendCount;
    }
    public bool IsLocked() {
        return false;
    }
    public bool IsReadOnly() {
        return true;
    }
    public bool IsKeyHandled(Keys k) {
        new InvalidStateException();
        return false;
    }
    /// <summary>
    /// Opens one wait level. The outermost call saves the current cursor, switches to the wait
    /// cursor and sends WM_SETCURSOR so that it appears at once.
    /// </summary>
    public new void Update() {
        layerCount++;
        if (layerCount == 1) {
            savedCursor = currentCursor;
            currentCursor = AppEnvironment.WaitCursor;
            if (Handle != IntPtr.Zero) {
                NativeMethods.SendMessage(Handle, WM_SETCURSOR, Handle, (IntPtr)1);
            }
        }
        if (buttons != null) {
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].Update();
            }
        }
        if (labels != null) {
            for (int i = 0; i < labels.Length; i++) {
                labels[i].Update();
            }
        }
    }
    /// <summary>
    /// Closes one wait level, throwing below zero. When the last level closes, it restores the
    /// saved cursor and sends WM_SETCURSOR again.
    /// </summary>
    public void Repaint() {
        layerCount--;
        if (layerCount < 0) {
            throw new InvalidStateException();
        }
        if (buttons != null) {
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].Repaint();
            }
        }
        if (labels != null) {
            for (int i = 0; i < labels.Length; i++) {
                labels[i].Repaint();
            }
        }
        if (layerCount == 0) {
            currentCursor = savedCursor;
            if (Handle != IntPtr.Zero) {
                NativeMethods.SendMessage(Handle, WM_SETCURSOR, Handle, (IntPtr)1);
            }
        }
    }
    /// <summary>
    /// While the wait cursor is shown, this reports the cursor that will come back afterwards.
    /// </summary>
    public Cursor GetCursor() {
        if (currentCursor == AppEnvironment.WaitCursor) {
            return savedCursor;
        }
        return currentCursor;
    }
    /// <summary>
    /// The wait cursor cannot be set directly. During a wait, the new cursor is only stored, and it
    /// takes effect when Repaint closes the last level.
    /// </summary>
    public void SetCursor(Cursor cursor) {
        if (cursor == null) {
            throw new InvalidArgumentException();
        }
        if (cursor == AppEnvironment.WaitCursor) {
            throw new InvalidArgumentException();
        }
        if (currentCursor == AppEnvironment.WaitCursor) {
            savedCursor = cursor;
        } else {
            currentCursor = cursor;
            if (Handle != IntPtr.Zero) {
                NativeMethods.SendMessage(Handle, WM_SETCURSOR, Handle, (IntPtr)1);
            }
        }
    }
    public int GetLayer() {
        return layerCount;
    }
    protected sealed override void WndProc(ref Message m) {
        int i = m.Msg;
        if (i != WM_SETCURSOR) {
            base.WndProc(ref m);
        } else {
            // Copies currentCursor into the Cursor property before the default handling, so the
            // window shows the cursor that this class tracks.
            if (Cursor != currentCursor) {
                Cursor = currentCursor;
            }
            base.WndProc(ref m);
        }
    }
}
