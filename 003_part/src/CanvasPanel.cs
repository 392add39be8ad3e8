/*
 * A Windows Forms panel that paints its own background and lightweight child elements, hit tests
 * clicks and double clicks against those children, and keeps every child in step with its own
 * counters. Children are attached through SetParent only while the panel is still building, from
 * construction until Render closes the update block the constructor opened. Each child goes into
 * one typed array, and only a child that fits none of them and is a Control becomes a native
 * control. Two nested counters are pushed down to all children: the layout suspension count driven
 * by Show and Arrange, and the wait-cursor count driven by Update and Repaint. Every instance is
 * also entered into a static, lock-guarded registry array that grows in steps of 1024.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// GetKind exposes suspendDepth and GetLayer exposes cursorLockCount. SetParent and OnControlAdded
/// compare them against a child's own values, so nested elements must move their counters in step
/// with this panel's calls.
/// </summary>
internal sealed class CanvasPanel : Panel, IDisplayable, ICursorStack, IAnchorable, IKeyHandler, IClickable, IControlElement, IMenuHost, IDockHost {
    //  private fields
    private bool skipReset;
    //  while false, child resets run whenever layout resumes
    private IControlElement lastClicked;
    //  holds a reference to the (nested) control which was most recently clicked by the user
    private int cursorLockCount;
    //  holds a count of how many times the wait cursor has been requested
    private int updateCount;
    //  holds a count of nested update blocks
    private TextLabel[] labels;
    //  holds any child labels
    private TextButton[] buttons;
    //  holds any child buttons
    private IPointerTarget[] pointerTargets;
    //  holds any child pointer targets
    private IControlElement[] children;
    //  holds every child element
    private IStyledElement[] styledElements;
    //  holds any child styled elements
    private IKeyHandler[] keyHandlers;
    //  holds any child key handlers
    private IPointProbe[] pointProbes;
    //  holds any child point probes
    private bool extendedOption;
    /// <summary>
    /// Raised by Show and lowered by Arrange. Layout, painting and targeted invalidation only
    /// happen while it is zero.
    /// </summary>
    private int suspendDepth;
    //  holds a count of how many times layout has been suspended
    private PooledBitmap backgroundStrip;
    
    //  internal constructors
    internal static CanvasPanel Create(IControlElement parent, System.Drawing.Point location, System.Drawing.Size size) {
        // Defaults: enabled, visible and the primary option true, the extended option false.
        return Create(parent, location, size, true, true, true, false);
    }
    
    internal static CanvasPanel Create(IControlElement parent, System.Drawing.Point location, System.Drawing.Size size, bool enabled) {
        return Create(parent, location, size, enabled, true, true, false);
    }
    
    internal static CanvasPanel Create(IControlElement parent, System.Drawing.Point location, System.Drawing.Size size, bool enabled, bool visible) {
        return Create(parent, location, size, enabled, visible, true, false);
    }
    
    internal static CanvasPanel Create(IControlElement parent, System.Drawing.Point location, System.Drawing.Size size, bool enabled, bool visible, bool option) {
        return Create(parent, location, size, enabled, visible, option, false);
    }
    
    internal static CanvasPanel Create(IControlElement parent, System.Drawing.Point location, System.Drawing.Size size, bool enabled, bool visible, bool option, bool extended) {
        CanvasPanel panel = null;
        // The constructor is private, so every panel is created through this method and attached
        // to a parent at once.
        if (parent == null) {
            throw new InvalidArgumentException();
        }
        panel = new CanvasPanel(location, size, enabled, visible, option, extended);
        // The parent adopts the new panel as a child. When the parent is a CanvasPanel this is its
        // SetParent, which needs that parent to still be building and raises the new panel's
        // counters to match its own.
        parent.SetParent(panel);
        return panel;
    }
    
    //  internal static global fields
    private static CriticalLock registryLock;
    //  guards access to the instance registry
    private static CanvasPanel[] instances;
    
    //  global constructor
    static CanvasPanel() {
        // Runs once before first use. It creates the lock and a registry of 1024 empty slots,
        // which Register fills before it ever grows the array.
        registryLock = new CriticalLock();
        instances = new CanvasPanel[1024];
        for (int index = 0; index < instances.Length; index++) {
            instances[index] = null;
        }
    }
    
    //  private fields
    private Cursor savedCursor = Cursors.Default;
    //  holds the cursor to restore once the wait cursor is released
    private Cursor currentCursor = Cursors.Default;
    //  holds the current cursor
    private bool isBuilding = true;
    //  true until Render is called; children may only be added meanwhile
    private bool primaryOption = true;
    private bool shown = true;
    //  indicates whether this control is visible
    private bool enabledFlag = true;
    //  indicates whether this control is enabled
    private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    
    //  private constructor
    private CanvasPanel(Point location, Size size, bool enabled, bool visible, bool option, bool extended) {
        // updateCount becomes 1 and Show raises suspendDepth to 1, so the panel stays suspended
        // until Render closes this block.
        this.BeginUpdate();
        //  suspend layout until construction is finished
        this.SetStyle(ControlStyles.UserPaint, true);
        //  the control paints itself
        this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        //  background erasing is skipped, all painting happens in WM_PAINT
        this.DoubleBuffered = true;
        this.AutoSize = false;
        this.AutoScroll = false;
        this.BackColor = Color.White;
        backgroundStrip = StripCache.GetColorBar(Color.White);
        //  make sure the cached background matches the current background color
        Margin = new Padding(0);
        //  default Margin is 3, 3, 3, 3; a good reason to explicitly set it
        BorderStyle = BorderStyle.None;
        // SetSize nests its own Show/Arrange pair inside the constructor's block when the size
        // differs, so suspendDepth goes 1, 2 and back to 1 and layout is not resumed here. A width
        // or height below 1 makes SetLeft or SetTop throw.
        this.SetLocation(location);
        //  set the location of this control
        this.SetSize(size);
        //  set the size of this control
        this.SetVisible(enabled);
        //  set whether this control is enabled
        this.SetEnabled(visible);
        //  set whether this control is visible
        primaryOption = option;
        extendedOption = extended;
        // Registration is the last step, so a constructor that throws earlier never leaves an
        // entry in the registry.
        Register(this);
    }
    
    /// <summary>
    /// Puts the panel into the first free slot of the static registry while holding registryLock. A
    /// panel that is already present is rejected.
    /// </summary>
    private static void Register(CanvasPanel panel) {
        int lockToken = 0;
        CanvasPanel[] previous = null;
        if (panel == null) {
            throw new InvalidArgumentException();
        }
        try {
            do {
                // Spins until TryEnter hands out a nonzero token. That token is passed to every
                // Exit below.
                registryLock.TryEnter(ref lockToken);
            } while (lockToken == 0);
            // The duplicate scan covers the whole array before any slot is taken, so a panel can
            // occupy at most one slot.
            for (int index = 0; index < instances.Length; index++) {
                if (instances[index] == panel) {
                    throw new InvalidStateException();
                }
                //  already added
            }
            // First fit: the lowest empty index is used, and the lock is released before
            // returning.
            for (int slot = 0; slot < instances.Length; slot++) {
                if (instances[slot] == null) {
                    //  slot is available, occupy it
                    instances[slot] = panel;
                    registryLock.Exit(lockToken);
                    return;
                }
            }
            //  the array was full, extend it
            previous = instances;
            // Grows by a fixed 1024 slots. A full array of 1024 becomes 2048, old entries are
            // copied to indexes 0 through 1023, the new panel goes into index 1024, and indexes
            // 1025 through 2047 stay empty.
            instances = new CanvasPanel[previous.Length + 1024];
            for (int index = 0; index < previous.Length; index++) {
                instances[index] = previous[index];
                // Each old entry is cleared as it is copied, so the old array holds no references
                // after the swap.
                previous[index] = null;
            }
            //  add the new element to the end
            instances[previous.Length] = panel;
            //  init remaining elements to null
            for (int rest = previous.Length + 1; rest < instances.Length; rest++) {
                instances[rest] = null;
            }
            previous = null;
            registryLock.Exit(lockToken);
            return;
        }
        catch (Exception) {
            //  release so that other threads waiting on this resource are not deadlocked
            if (lockToken != 0) {
                // The token is nonzero only once the lock was taken, so Exit is called only for a
                // lock this call actually holds.
                registryLock.Exit(lockToken);
            }
        }
    }
    
    /// <summary>
    /// Ends the building phase once. The first call clears isBuilding and closes the constructor's
    /// update block, which resumes layout and may invalidate the panel. Later calls do nothing, and
    /// from then on SetParent and OnControlAdded refuse new children.
    /// </summary>
    public void Render() {
        if (this.isBuilding) {
            // isBuilding is cleared before EndUpdate, so no child can be added even during the
            // layout pass that EndUpdate triggers.
            this.isBuilding = false;
            this.EndUpdate();
            //  ends the update block opened by the constructor
        }
    }
    
    /// <summary>
    /// True only before Render. A parent's SetParent uses it to expect one extra suspension on a
    /// child that is still building.
    /// </summary>
    public bool CanRender() {
        return this.isBuilding;
    }
    
    //  private instance method
    private void ResetClippedChildren() {
    }
    
    /// <summary>
    /// Update blocks nest separately from suspendDepth. Only the outermost BeginUpdate calls Show,
    /// so two nested blocks raise updateCount to 2 but suspendDepth by just 1.
    /// </summary>
    internal void BeginUpdate() {
        this.updateCount++;
        if (this.updateCount == 1) {
            //  is this the first update block?
            this.Show();
            //  suspend layout
        }
    }
    
    /// <summary>
    /// Closing the outermost block calls Arrange once, matching the single Show. A call without a
    /// matching BeginUpdate drives updateCount below zero and throws.
    /// </summary>
    internal void EndUpdate() {
        this.updateCount--;
        if (this.updateCount < 0) {
            throw new InvalidArgumentException();
        }
        //  catch unbalanced calling
        if (this.updateCount == 0) {
            this.ResetClippedChildren();
            this.Arrange();
            //  resume layout
        }
    }
    
    public System.Drawing.Point Location() {
        return base.Location;
    }
    
    public System.Drawing.Size ElementSize() {
        return base.Size;
    }
    
    public void SetLocation(System.Drawing.Point location) {
        base.Location = location;
    }
    
    /// <summary>
    /// Only a real change is applied. Both dimensions are set inside one Show/Arrange pair, so
    /// layout resumes once, after width and height are both in place, and only if nothing else
    /// holds the panel suspended.
    /// </summary>
    public void SetSize(System.Drawing.Size size) {
        if (size.Width != Width() || size.Height != Height()) {
            Show();
            SetLeft(size.Width);
            SetTop(size.Height);
            Arrange();
        }
    }
    
    /// <summary>
    /// SetLeft sets the width, not the position. Values below 1 throw before anything changes.
    /// </summary>
    public void SetLeft(int width) {
        if (width < 1) {
            throw new InvalidArgumentException();
        }
        base.Width = width;
    }
    
    /// <summary>
    /// SetTop sets the height, with the same lower bound of 1.
    /// </summary>
    public void SetTop(int height) {
        if (height < 1) {
            throw new InvalidArgumentException();
        }
        base.Height = height;
    }
    
    public int Width() {
        return base.Width;
    }
    
    public int Height() {
        return base.Height;
    }
    
    /// <summary>
    /// Returns the shown flag, the visibility this panel last set for itself.
    /// </summary>
    public bool IsPressed() {
        return shown;
    }
    
    /// <summary>
    /// Makes the panel visible. shown and Control.Visible are written together and only when shown
    /// changes, so repeated calls do nothing.
    /// </summary>
    public void Deactivate() {
        if (!shown) {
            shown = true;
            Visible = true;
        }
    }
    
    /// <summary>
    /// Hides the panel; the counterpart of Deactivate, with the same change-only rule.
    /// </summary>
    public void Reset() {
        if (shown) {
            shown = false;
            Visible = false;
        }
    }
    
    /// <summary>
    /// Toggles visibility by delegating to Deactivate or Reset, so shown stays in step with
    /// Visible.
    /// </summary>
    public void Activate() {
        //  set the visibility to its complement
        if (!shown) {
            //	not visible -> visible
            Deactivate();
        }
        else {
            //	visible -> not visible
            Reset();
        }
    }
    
    /// <summary>
    /// The parameter decides visibility through Deactivate/Reset. The constructor passes its enabled
    /// and visible flags to SetVisible and SetEnabled as they stand.
    /// </summary>
    public void SetEnabled(bool visible) {
        //  set the visibility to given value
        if (visible) {
            Deactivate();
        }
        else {
            Reset();
        }
    }
    
    /// <summary>
    /// Reads Control.Enabled, which Windows Forms also reports as false while a parent is disabled.
    /// It can therefore differ from enabledFlag, which IsDragging returns.
    /// </summary>
    public bool IsEnabled() {
        return Enabled;
    }
    
    /// <summary>
    /// Reads Control.Visible, which is also false while a parent is hidden. It can therefore differ
    /// from shown, and painting and invalidation check both.
    /// </summary>
    public bool IsActive() {
        return Visible;
    }
    
    /// <summary>
    /// Returns enabledFlag, the enablement last set through BeginDrag or EndDrag.
    /// </summary>
    public bool IsDragging() {
        return enabledFlag;
    }
    
    /// <summary>
    /// Enables the panel. The flag and Control.Enabled change together and only on a real change.
    /// </summary>
    public void BeginDrag() {
        if (!enabledFlag) {
            enabledFlag = true;
            Enabled = true;
        }
    }
    
    public void EndDrag() {
        if (enabledFlag) {
            enabledFlag = false;
            Enabled = false;
        }
    }
    
    /// <summary>
    /// Toggles enablement through BeginDrag or EndDrag.
    /// </summary>
    public void Collapse() {
        //  set the enablement to its complement
        if (!enabledFlag) {
            //	not enabled -> enabled
            BeginDrag();
        }
        else {
            //	enabled -> not enabled
            EndDrag();
        }
    }
    
    /// <summary>
    /// Sets enablement, not visibility; the constructor passes its enabled argument here.
    /// </summary>
    public void SetVisible(bool enabled) {
        //  set the enablement to given value
        if (enabled) {
            BeginDrag();
        }
        else {
            EndDrag();
        }
    }
    
    //  protected override methods
    
    protected sealed override void OnControlAdded(ControlEventArgs args) {
        // Base handling runs first, then the added native control is validated. Any failed check
        // throws, and a null control is refused as well.
        base.OnControlAdded(args);
        if (args.Control != null) {
            //  added control must be a child element
            if (!(args.Control is IControlElement)) {
                throw new InvalidStateException();
            }
            //  controls may only be added while building
            if (!isBuilding) {
                throw new InvalidStateException();
            }
            //  plain children must share this control's layout suspension count
            if (suspendDepth != ((IControlElement) args.Control).GetKind() && !(args.Control is IDisplayable)) {
                throw new InvalidStateException();
            }
            //  displayables still building must be one suspension ahead
            if (suspendDepth != ((IControlElement) args.Control).GetKind() - 1 && args.Control is IDisplayable && ((IDisplayable) args.Control).CanRender()) {
                throw new InvalidStateException();
            }
            //  finished displayables must share this control's layout suspension count
            if (suspendDepth != ((IControlElement) args.Control).GetKind() && args.Control is IDisplayable && !((IDisplayable) args.Control).CanRender()) {
                throw new InvalidStateException();
            }
        }
        else {
            throw new InvalidStateException();
        }
    }
    
    protected sealed override void OnControlRemoved(ControlEventArgs args) {
        // Any removal throws, so the child arrays are only ever appended to.
        throw new InvalidStateException();
    }
    
    protected sealed override void OnMouseDown(MouseEventArgs args) {
        // Keeps a copy of the press, with its button and coordinates, so a later Click or
        // DoubleClick that arrives without mouse coordinates can still be hit tested.
        lastMouseDown = new MouseEventArgs(args.Button, args.Clicks, args.X, args.Y, args.Delta);
        base.OnMouseDown(args);
    }
    
    protected sealed override void OnMouseUp(MouseEventArgs args) {
        base.OnMouseUp(args);
        // Restores the sentinel with coordinates -1, -1 after base handling, meaning no press is
        // pending. A click that then arrives without its own coordinates is refused in OnClick.
        lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    }
    
    /// <summary>
    /// Places the click using the event's own coordinates or else the last recorded press, and
    /// routes activation through CollapsiblePanel in every case that does not throw. A non-right
    /// click is then hit tested in a fixed order: buttons, pointer targets, labels, point probes,
    /// styled elements. The first child that reports a hit becomes lastClicked; if none does, the
    /// panel records itself.
    /// </summary>
    protected sealed override void OnClick(System.EventArgs args) {
        bool routed = false;
        MouseEventArgs mouseArgs = null;
        bool hit = false;
        Point point = new Point();
        if (args is MouseEventArgs) {
            //  handle events which carry their own coordinates
            mouseArgs = (MouseEventArgs) args;
            point.X = mouseArgs.X;
            point.Y = mouseArgs.Y;
            // A right-button click is routed for activation and ends there, without hit testing or
            // changing lastClicked.
            if (mouseArgs.Button == MouseButtons.Right) {
                CollapsiblePanel.RouteActivation(this, ref routed);
                return;
            }
        }
        else if (lastMouseDown.X >= 0 && lastMouseDown.Y >= 0) {
            //  fall back to the coordinates of the last mouse down
            point.X = lastMouseDown.X;
            point.Y = lastMouseDown.Y;
            if (lastMouseDown.Button == MouseButtons.Right) {
                CollapsiblePanel.RouteActivation(this, ref routed);
                return;
            }
        }
        else {
            // There are no coordinates and no recorded press, so the click cannot be placed.
            throw new InvalidStateException();
        }
        // Activation is routed before hit testing, so it happens even when the click lands on a
        // child.
        CollapsiblePanel.RouteActivation(this, ref routed);
        //  buttons
        hit = false;
        // A point inside both a button and a label goes to the button, because buttons are tested
        // first and a hit ends the search.
        if (buttons != null) {
            for (int index = 0; index < buttons.Length; index++) {
                hit = buttons[index].TryClick(point);
                if (hit) {
                    lastClicked = buttons[index];
                    return;
                }
            }
        }
        //  pointer targets
        hit = false;
        if (pointerTargets != null) {
            for (int index = 0; index < pointerTargets.Length; index++) {
                hit = pointerTargets[index].IsHit(point);
                if (hit) {
                    lastClicked = pointerTargets[index];
                    return;
                }
            }
        }
        //  labels
        hit = false;
        if (labels != null) {
            for (int index = 0; index < labels.Length; index++) {
                hit = labels[index].HitTest(point);
                if (hit) {
                    lastClicked = labels[index];
                    return;
                }
            }
        }
        //  point probes
        hit = false;
        if (pointProbes != null) {
            for (int index = 0; index < pointProbes.Length; index++) {
                hit = pointProbes[index].AcceptsPoint(point);
                if (hit) {
                    lastClicked = pointProbes[index];
                    return;
                }
            }
        }
        //  styled elements
        hit = false;
        if (styledElements != null) {
            for (int index = 0; index < styledElements.Length; index++) {
                hit = styledElements[index].AcceptsPointer(point);
                if (hit) {
                    lastClicked = styledElements[index];
                    return;
                }
            }
        }
        //  nothing was hit, the panel itself was clicked
        lastClicked = this;
    }
    
    /// <summary>
    /// Works like OnClick with two differences. Right-button double clicks are ignored without any
    /// activation routing, and the pointer target recorded as lastClicked is tested with IsOver
    /// instead of IsHit.
    /// </summary>
    protected sealed override void OnDoubleClick(System.EventArgs args) {
        MouseEventArgs mouseArgs = null;
        bool hit = false;
        Point point = new Point();
        if (args is MouseEventArgs) {
            //  handle events which carry their own coordinates
            mouseArgs = (MouseEventArgs) args;
            point.X = mouseArgs.X;
            point.Y = mouseArgs.Y;
            // Right-button double clicks change nothing, not even lastClicked.
            if (mouseArgs.Button == MouseButtons.Right) {
                return;
            }
        }
        else if (lastMouseDown.X >= 0 && lastMouseDown.Y >= 0) {
            //  fall back to the coordinates of the last mouse down
            point.X = lastMouseDown.X;
            point.Y = lastMouseDown.Y;
            if (lastMouseDown.Button == MouseButtons.Right) {
                return;
            }
        }
        else {
            throw new InvalidStateException();
        }
        //  buttons
        hit = false;
        if (buttons != null) {
            for (int index = 0; index < buttons.Length; index++) {
                hit = buttons[index].TryClick(point);
                if (hit) {
                    lastClicked = buttons[index];
                    return;
                }
            }
        }
        //  pointer targets
        hit = false;
        if (pointerTargets != null) {
            for (int index = 0; index < pointerTargets.Length; index++) {
                // Only the child recorded by the preceding click gets the IsOver test; every other
                // pointer target still uses IsHit.
                if (lastClicked == pointerTargets[index]) {
                    //  was it the last clicked control?
                    hit = pointerTargets[index].IsOver(point);
                }
                else {
                    hit = pointerTargets[index].IsHit(point);
                }
                if (hit) {
                    lastClicked = pointerTargets[index];
                    return;
                }
            }
        }
        //  labels
        hit = false;
        if (labels != null) {
            for (int index = 0; index < labels.Length; index++) {
                hit = labels[index].HitTest(point);
                if (hit) {
                    lastClicked = labels[index];
                    return;
                }
            }
        }
        //  point probes
        hit = false;
        if (pointProbes != null) {
            for (int index = 0; index < pointProbes.Length; index++) {
                hit = pointProbes[index].AcceptsPoint(point);
                if (hit) {
                    lastClicked = pointProbes[index];
                    return;
                }
            }
        }
        //  styled elements
        hit = false;
        if (styledElements != null) {
            for (int index = 0; index < styledElements.Length; index++) {
                hit = styledElements[index].AcceptsPointer(point);
                if (hit) {
                    lastClicked = styledElements[index];
                    return;
                }
            }
        }
        //  nothing was hit, the panel itself was clicked
        lastClicked = this;
    }
    
    //  public instance methods

    public void AttachMenu(IStyledElement element, bool full) {
        // Dock, Anchor, SetHitTarget and ProcessKeyState follow the same steps for their own
        // arrays. The element must already be registered, and an empty array or a missing element
        // throws. Nothing more happens while layout is suspended. Otherwise ResetClippedChildren
        // runs when full is set and skipReset is false, then a repaint is requested: the whole
        // panel with full, or only the element's bounds without.
        bool found = false;
        if (styledElements == null || styledElements.Length == 0) {
            throw new InvalidArgumentException();
        }
        for (int index = 0; index < styledElements.Length; index++) {
            if (styledElements[index] == element) {
                found = true;
                break;
            }
        }
        if (!found) {
            throw new InvalidArgumentException();
        }
        // While suspended nothing is invalidated here; Arrange can invalidate the whole panel once
        // the count returns to zero.
        if (suspendDepth == 0) {
            if (!skipReset) {
                if (full) {
                    ResetClippedChildren();
                }
            }
            // The cast requires the parent to be an IControlElement, otherwise it raises
            // InvalidCastException. The repaint is skipped while the parent's own suspension count
            // is above zero.
            if (shown && IsActive() && Parent != null && ((IControlElement)Parent).GetKind() == 0) {
                System.Drawing.Point location = element.Location();
                // Only horizontal overlap is checked. For a panel 100 wide, an element at X -30
                // with width 20 ends at -10 and is skipped, one at X 90 is repainted, and one at X
                // 100 is skipped; Y is not checked.
                if (location.X + element.Width() > 0) {
                    System.Drawing.Point start = element.Location();
                    if (start.X < this.Width()) {
                        if (full) {
                            Invalidate();
                        }
                        else {
                            Invalidate(new System.Drawing.Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Same steps as AttachMenu over pointProbes. An empty array throws InvalidArgumentException,
    /// while an unregistered probe throws InvalidStateException.
    /// </summary>
    public void Dock(IPointProbe element, bool full) {
        bool found = false;
        if (pointProbes == null || pointProbes.Length == 0) {
            throw new InvalidArgumentException();
        }
        for (int index = 0; index < pointProbes.Length; index++) {
            if (pointProbes[index] == element) {
                found = true;
                break;
            }
        }
        if (!found) {
            throw new InvalidStateException();
        }
        if (suspendDepth == 0) {
            if (!skipReset) {
                if (full) {
                    ResetClippedChildren();
                }
            }
            if (shown && IsActive() && Parent != null && ((IControlElement)Parent).GetKind() == 0) {
                System.Drawing.Point location = element.Location();
                if (location.X + element.Width() > 0) {
                    System.Drawing.Point start = element.Location();
                    if (start.X < this.Width()) {
                        if (full) {
                            Invalidate();
                        }
                        else {
                            Invalidate(new System.Drawing.Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Same steps as AttachMenu over labels.
    /// </summary>
    public void Anchor(TextLabel element, bool full) {
        bool found = false;
        if (labels == null || labels.Length == 0) {
            throw new InvalidArgumentException();
        }
        for (int index = 0; index < labels.Length; index++) {
            if (labels[index] == element) {
                found = true;
                break;
            }
        }
        if (!found) {
            throw new InvalidStateException();
        }
        if (suspendDepth == 0) {
            if (!skipReset) {
                if (full) {
                    ResetClippedChildren();
                }
            }
            if (shown && IsActive() && Parent != null && ((IControlElement)Parent).GetKind() == 0) {
                System.Drawing.Point location = element.Location();
                if (location.X + element.Width() > 0) {
                    System.Drawing.Point start = element.Location();
                    if (start.X < this.Width()) {
                        if (full) {
                            Invalidate();
                        }
                        else {
                            Invalidate(new System.Drawing.Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Same steps as AttachMenu over pointerTargets. Here an empty array also throws
    /// InvalidStateException.
    /// </summary>
    public void SetHitTarget(IPointerTarget element, bool full) {
        bool found = false;
        if (pointerTargets == null || pointerTargets.Length == 0) {
            throw new InvalidStateException();
        }
        for (int index = 0; index < pointerTargets.Length; index++) {
            if (pointerTargets[index] == element) {
                found = true;
                break;
            }
        }
        if (!found) {
            throw new InvalidStateException();
        }
        if (suspendDepth == 0) {
            if (!skipReset) {
                if (full) {
                    ResetClippedChildren();
                }
            }
            if (shown && IsActive() && Parent != null && ((IControlElement)Parent).GetKind() == 0) {
                System.Drawing.Point location = element.Location();
                if (location.X + element.Width() > 0) {
                    System.Drawing.Point start = element.Location();
                    if (start.X < this.Width()) {
                        if (full) {
                            Invalidate();
                        }
                        else {
                            Invalidate(new System.Drawing.Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Same steps as AttachMenu over buttons.
    /// </summary>
    public void ProcessKeyState(TextButton element, bool full) {
        bool found = false;
        if (buttons == null || buttons.Length == 0) {
            throw new InvalidArgumentException();
        }
        for (int index = 0; index < buttons.Length; index++) {
            if (buttons[index] == element) {
                found = true;
                break;
            }
        }
        if (!found) {
            throw new InvalidStateException();
        }
        if (suspendDepth == 0) {
            if (!skipReset) {
                if (full) {
                    ResetClippedChildren();
                }
            }
            if (shown && IsActive() && Parent != null && ((IControlElement)Parent).GetKind() == 0) {
                System.Drawing.Point location = element.Location();
                if (location.X + element.Width() > 0) {
                    System.Drawing.Point start = element.Location();
                    if (start.X < this.Width()) {
                        if (full) {
                            Invalidate();
                        }
                        else {
                            Invalidate(new System.Drawing.Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Raises the layout suspension count, calling SuspendLayout only on the step from 0 to 1.
    /// Every child is raised too, so each child's count stays equal to this panel's, or one above
    /// it for a child still building.
    /// </summary>
    public void Show() {
        suspendDepth++;
        //  increment the layout suspension count
        if (suspendDepth == 1) {
            //  is this the first layout suspension?
            base.SuspendLayout();
        }
        //  suspend the layout of all child elements as well
        if (children != null) {
            for (int index = 0; index < children.Length; index++) {
                children[index].Show();
            }
        }
    }
    
    /// <summary>
    /// Lowers the count. On reaching zero it resumes layout and invalidates the panel when shown,
    /// visible and the parent is not suspended. Children are then lowered one step each, mirroring
    /// Show.
    /// </summary>
    public void Arrange() {
        suspendDepth--;
        //  decrement the layout suspension count
        //  catch unbalanced suspension
        if (suspendDepth < 0) {
            throw new InvalidArgumentException();
        }
        if (suspendDepth == 0 && !skipReset) {
            ResetClippedChildren();
        }
        if (suspendDepth == 0) {
            // Passing true performs the layout that was held back while suspended.
            base.ResumeLayout(true);
            if (shown && IsActive() && Parent != null && ((IControlElement)Parent).GetKind() == 0) {
                base.Invalidate();
            }
        }
        //  resume the layout of all child elements as well
        if (children != null) {
            for (int index = 0; index < children.Length; index++) {
                children[index].Arrange();
            }
        }
    }
    
    public void Draw(Graphics graphics, Rectangle clip) {
    }
    
    /// <summary>
    /// Adopts a child. The child is appended to children, and to keyHandlers when it handles keys.
    /// Its two counters are then raised to this panel's values, and it is appended to the first
    /// typed array it fits, checked as TextLabel, TextButton, IPointerTarget, IStyledElement,
    /// IPointProbe. Only a child that fits none of these and is a Control is added to Controls,
    /// which runs OnControlAdded's checks.
    /// </summary>
    public void SetParent(IControlElement child) {
        IControlElement[] oldChildren = null;
        IKeyHandler[] oldHandlers = null;
        TextLabel[] oldLabels = null;
        TextButton[] oldButtons = null;
        IPointerTarget[] oldTargets = null;
        IStyledElement[] oldStyled = null;
        IPointProbe[] oldProbes = null;
        int missing = 0;
        int pending = 0;
        if (child == null) {
            throw new InvalidArgumentException();
        }
        //  children may only be added while building
        if (!isBuilding) {
            throw new InvalidStateException();
        }
        //  add the child to the list of all children
        if (children == null) {
            // Each array grows by exactly one slot per child, copying the old entries, so an array
            // is either null or full with no empty slot. The hit-test and paint loops call into
            // every entry.
            children = new IControlElement[1];
            children[0] = child;
        }
        else {
            oldChildren = children;
            children = new IControlElement[oldChildren.Length + 1];
            for (int index = 0; index < oldChildren.Length; index++) {
                children[index] = oldChildren[index];
            }
            oldChildren = null;
            children[children.Length - 1] = child;
        }
        //  key handlers are additionally kept in their own list
        if (child is IKeyHandler) {
            if (keyHandlers == null) {
                keyHandlers = new IKeyHandler[1];
                keyHandlers[0] = (IKeyHandler) child;
            }
            else {
                oldHandlers = keyHandlers;
                keyHandlers = new IKeyHandler[oldHandlers.Length + 1];
                for (int index = 0; index < oldHandlers.Length; index++) {
                    keyHandlers[index] = oldHandlers[index];
                }
                oldHandlers = null;
                keyHandlers[keyHandlers.Length - 1] = (IKeyHandler) child;
            }
        }
        //  bring the child's layout suspension count up to this control's
        if (child is IDisplayable && ((IDisplayable) child).CanRender()) {
            pending = 1;
        }
        // Example: this panel at depth 1 adopting a still-building displayable at depth 1 targets
        // 1 + 1 = 2, so Show is called once on the child. A child already above the target throws,
        // since it is never lowered here.
        if (suspendDepth + pending != child.GetKind()) {
            missing = suspendDepth + pending - child.GetKind();
            if (missing > 0) {
                for (int step = 0; step < missing; step++) {
                    child.Show();
                }
            }
            else {
                throw new InvalidStateException();
            }
        }
        //  bring the child's cursor lock count up to this control's
        if (cursorLockCount != child.GetLayer()) {
            // Update is called once per missing lock, so a child added while the wait cursor is
            // shown gets it too, and the matching Repaint calls release it. A child holding more
            // locks than this panel throws.
            missing = cursorLockCount - child.GetLayer();
            if (missing > 0) {
                for (int step = 0; step < missing; step++) {
                    child.Update();
                }
            }
            else {
                throw new InvalidStateException();
            }
        }
        // The first matching type wins and returns, so a child fitting several categories lives in
        // one typed array only and is hit tested and drawn once.
        if (child is TextLabel) {
            if (labels == null) {
                labels = new TextLabel[1];
                labels[0] = (TextLabel) child;
            }
            else {
                oldLabels = labels;
                labels = new TextLabel[oldLabels.Length + 1];
                for (int index = 0; index < oldLabels.Length; index++) {
                    labels[index] = oldLabels[index];
                }
                oldLabels = null;
                labels[labels.Length - 1] = (TextLabel) child;
            }
            return;
        }
        if (child is TextButton) {
            if (buttons == null) {
                buttons = new TextButton[1];
                buttons[0] = (TextButton) child;
            }
            else {
                oldButtons = buttons;
                buttons = new TextButton[oldButtons.Length + 1];
                for (int index = 0; index < oldButtons.Length; index++) {
                    buttons[index] = oldButtons[index];
                }
                oldButtons = null;
                buttons[buttons.Length - 1] = (TextButton) child;
            }
            return;
        }
        if (child is IPointerTarget) {
            if (pointerTargets == null) {
                pointerTargets = new IPointerTarget[1];
                pointerTargets[0] = (IPointerTarget) child;
            }
            else {
                oldTargets = pointerTargets;
                pointerTargets = new IPointerTarget[oldTargets.Length + 1];
                for (int index = 0; index < oldTargets.Length; index++) {
                    pointerTargets[index] = oldTargets[index];
                }
                oldTargets = null;
                pointerTargets[pointerTargets.Length - 1] = (IPointerTarget) child;
            }
            return;
        }
        if (child is IStyledElement) {
            if (styledElements == null) {
                styledElements = new IStyledElement[1];
                styledElements[0] = (IStyledElement) child;
            }
            else {
                oldStyled = styledElements;
                styledElements = new IStyledElement[oldStyled.Length + 1];
                for (int index = 0; index < oldStyled.Length; index++) {
                    styledElements[index] = oldStyled[index];
                }
                oldStyled = null;
                styledElements[styledElements.Length - 1] = (IStyledElement) child;
            }
            return;
        }
        if (child is IPointProbe) {
            if (pointProbes == null) {
                pointProbes = new IPointProbe[1];
                pointProbes[0] = (IPointProbe) child;
            }
            else {
                oldProbes = pointProbes;
                pointProbes = new IPointProbe[oldProbes.Length + 1];
                for (int index = 0; index < oldProbes.Length; index++) {
                    pointProbes[index] = oldProbes[index];
                }
                oldProbes = null;
                pointProbes[pointProbes.Length - 1] = (IPointProbe) child;
            }
            return;
        }
        // Native controls enter Controls only here, after the counters have been aligned, so
        // OnControlAdded's checks see the aligned values.
        if (child is Control) {
            base.Controls.Add((Control) child);
            return;
        }
        // A child that is neither one of the typed kinds nor a Control is rejected.
        throw new InvalidStateException();
    }
    
    /// <summary>
    /// Paints nothing while layout is suspended or the panel is hidden. Otherwise the background
    /// strip is tiled over the panel's full size, then the lightweight children are drawn group by
    /// group: pointer targets, labels, buttons, styled elements, point probes. Later groups paint
    /// over earlier ones, an order that differs from the hit-test order in OnClick.
    /// </summary>
    protected sealed override void OnPaint(PaintEventArgs args) {
        if (suspendDepth == 0 && shown && IsActive()) {
            //  background
            if (backgroundStrip != null) {
                StripCache.DrawTiled(args.Graphics, args.ClipRectangle, backgroundStrip, 0, 0, this.Width(), this.Height());
            }
            //  lightweight child elements; native controls paint themselves
            if (pointerTargets != null) {
                for (int index = 0; index < pointerTargets.Length; index++) {
                    pointerTargets[index].Draw(args.Graphics, args.ClipRectangle);
                }
            }
            if (labels != null) {
                for (int index = 0; index < labels.Length; index++) {
                    labels[index].Draw(args.Graphics, args.ClipRectangle);
                }
            }
            if (buttons != null) {
                for (int index = 0; index < buttons.Length; index++) {
                    buttons[index].Draw(args.Graphics, args.ClipRectangle);
                }
            }
            if (styledElements != null) {
                for (int index = 0; index < styledElements.Length; index++) {
                    styledElements[index].Draw(args.Graphics, args.ClipRectangle);
                }
            }
            if (pointProbes != null) {
                for (int index = 0; index < pointProbes.Length; index++) {
                    pointProbes[index].Draw(args.Graphics, args.ClipRectangle);
                }
            }
        }
    }
    
    /// <summary>
    /// Left empty together with the AllPaintingInWmPaint style, so no separate erase happens and
    /// OnPaint's tiled strip is the only background.
    /// </summary>
    protected sealed override void OnPaintBackground(PaintEventArgs args) {
    }
    
    /// <summary>
    /// Only a different color is applied. The old cached strip is released before one for the new
    /// color is fetched, so the panel holds one strip at a time. It repaints at once unless
    /// suspended or hidden.
    /// </summary>
    public void SetBackColor(System.Drawing.Color color) {
        if (this.BackColor != color) {
            BackColor = color;
            StripCache.ReleaseColorBar(backgroundStrip);
            backgroundStrip = StripCache.GetColorBar(color);
            //  keep the cached background in step with the background color
            if (suspendDepth == 0 && shown && IsActive()) {
                Invalidate();
            }
        }
    }
    
    /// <summary>
    /// Reports suspendDepth, which a parent's SetParent and OnControlAdded compare with their own
    /// count.
    /// </summary>
    public int GetKind() {
        return suspendDepth;
    }
    
    /// <summary>
    /// IsLocked and IsReadOnly both return a constant true.
    /// </summary>
    public bool IsLocked() {
        return true;
    }
    
    public bool IsReadOnly() {
        return true;
    }

    /// <summary>
    /// Offers the key to the buttons' shortcuts first, then to each registered key handler, and
    /// stops at the first that accepts it. Returns false when none does or no such children exist.
    /// </summary>
    public bool IsKeyHandled(Keys key) {
        if (buttons != null) {
            for (int index = 0; index < buttons.Length; index++) {
                if (buttons[index].HandleKeyShortcut(key)) {
                    return true;
                }
            }
        }
        if (keyHandlers != null) {
            for (int index = 0; index < keyHandlers.Length; index++) {
                if (keyHandlers[index].IsKeyHandled(key)) {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Takes a nested wait-cursor lock. The first lock saves the current cursor, switches to the
    /// wait cursor and sends message code 32 so WndProc applies it; deeper locks only count. Every
    /// child is locked one level per call.
    /// </summary>
    public void Update() {
        cursorLockCount++;
        //  increment the cursor lock count
        if (cursorLockCount == 1) {
            //  is this the first cursor lock?
            savedCursor = currentCursor;
            //  keep the cursor to restore later
            currentCursor = AppEnvironment.WaitCursor;
            if (base.Handle != System.IntPtr.Zero) {
                // Sends the same message code that WndProc intercepts, so the new currentCursor is
                // applied to the window right away.
                NativeMethods.SendMessage(base.Handle, 32, base.Handle, (System.IntPtr) 1);
            }
        }
        //  lock the cursor of all child elements as well
        if (children != null) {
            for (int index = 0; index < children.Length; index++) {
                children[index].Update();
            }
        }
    }
    
    /// <summary>
    /// Releases one lock; a release without a matching Update throws. Children are released before
    /// this panel restores its own cursor. Only the last release puts back savedCursor, which
    /// SetCursor may have replaced in the meantime.
    /// </summary>
    public void Repaint() {
        cursorLockCount--;
        //  decrement the cursor lock count
        //  catch unbalanced locks
        if (cursorLockCount < 0) {
            throw new InvalidStateException();
        }
        //  release the cursor of all child elements as well
        if (children != null) {
            for (int index = 0; index < children.Length; index++) {
                children[index].Repaint();
            }
        }
        if (cursorLockCount == 0) {
            //  is this the last cursor lock?
            currentCursor = savedCursor;
            //  restore the saved cursor
            if (base.Handle != System.IntPtr.Zero) {
                NativeMethods.SendMessage(base.Handle, 32, base.Handle, (System.IntPtr) 1);
            }
        }
    }
    
    public Cursor GetCursor() {
        // Callers see the cursor that returns once all locks end, never the wait cursor itself.
        if (currentCursor == AppEnvironment.WaitCursor) {
            return savedCursor;
            //  while the wait cursor is shown, report the saved one
        }
        return currentCursor;
    }
    
    /// <summary>
    /// Rejects null and the wait cursor, which only Update sets. While locked, the new cursor only
    /// replaces savedCursor: Update, then SetCursor with Cursors.Hand, then Repaint leaves the hand
    /// cursor showing.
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
            //  while the wait cursor is shown, save the new one for later use
            return;
        }
        currentCursor = cursor;
        if (base.Handle != System.IntPtr.Zero) {
            NativeMethods.SendMessage(base.Handle, 32, base.Handle, (System.IntPtr) 1);
        }
    }
    
    public int GetLayer() {
        return cursorLockCount;
    }
    
    /// <summary>
    /// For message code 32, Control.Cursor is aligned with currentCursor before default processing,
    /// so the lock logic above decides which cursor shows. Every other message goes straight to the
    /// base handler.
    /// </summary>
    protected sealed override void WndProc(ref Message message) {
        int code = message.Msg;
        if (code == 32) {
            //  WM_SETCURSOR: apply the current cursor before default handling
            if (Cursor != currentCursor) {
                Cursor = currentCursor;
            }
            base.WndProc(ref message);
        }
        else {
            base.WndProc(ref message);
        }
    }
}
