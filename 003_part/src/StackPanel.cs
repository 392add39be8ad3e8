/*
 * Hosts child elements on a double-buffered WinForms panel. Some children become real controls in
 * Controls, while labels, buttons, pointer targets, styled elements and point probes are painted
 * by this panel in OnPaint and hit-tested by it in OnClick and OnDoubleClick. Children can be
 * registered only through SetParent, and only while the panel is building, that is until Render
 * releases the construction suspend. RecalculateLayout stretches each child to the panel width
 * minus rightPadding and fits the panel height to the lowest shown child plus bottomPadding; it
 * can also follow the parent's width and push the height back to the parent. Two nested counters
 * are mirrored into every child: Show/Arrange (reported by GetKind) suspends layout and painting,
 * and Update/Repaint (reported by GetLayer) swaps in the wait cursor, so each call must be paired.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class StackPanel : Panel, IDisplayable, ICursorStack, IAnchorable, IKeyHandler, IClickable, IControlElement, IMenuHost, IDockHost
{
    /// <summary>
    /// Guards every change to instances. RegisterInstance spins on TryEnter until it gets a
    /// non-zero token, which it must pass back to Exit.
    /// </summary>
    private static CriticalLock registryLock;

    /// <summary>
    /// Registry of constructed panels. Unused slots hold null, and the array grows by 1024 slots
    /// when no null slot is left.
    /// </summary>
    private static StackPanel[] instances;

    /// <summary>
    /// The element that the last click or double-click landed on, or this panel when no element
    /// accepted the point. OnDoubleClick uses it to ask the already-active pointer target IsOver
    /// instead of IsHit.
    /// </summary>
    private IControlElement activeElement;

    /// <summary>
    /// Nesting depth of Update/Repaint, returned by GetLayer. While it is above zero the wait
    /// cursor is shown.
    /// </summary>
    private int busyDepth;

    /// <summary>
    /// A child registered by SetParent goes into at most one of labels, buttons, pointerTargets,
    /// styledElements or pointProbes. These children are drawn and hit-tested by this panel instead
    /// of being added to Controls.
    /// </summary>
    private IStyledElement[] styledElements;

    private TextLabel[] labels;

    private TextButton[] buttons;

    private IPointerTarget[] pointerTargets;

    /// <summary>
    /// Every registered child in registration order, whatever its kind. Layout, Show/Arrange and
    /// Update/Repaint walk this list.
    /// </summary>
    private IControlElement[] elements;

    /// <summary>
    /// Children that implement IKeyHandler, in registration order. They can also sit in one of the
    /// typed lists.
    /// </summary>
    private IKeyHandler[] keyHandlers;

    private IPointProbe[] pointProbes;

    /// <summary>
    /// Cursor to restore when busyDepth returns to zero. While busy, SetCursor writes here instead
    /// of to currentCursor.
    /// </summary>
    private Cursor savedCursor = Cursors.Default;

    /// <summary>
    /// Cursor that WndProc applies on message 32. It equals AppEnvironment.WaitCursor while
    /// busyDepth is above zero.
    /// </summary>
    private Cursor currentCursor = Cursors.Default;

    /// <summary>
    /// Parent whose SizeChanged is subscribed. It is kept so that OnParentChanged can unsubscribe
    /// from the old parent.
    /// </summary>
    private Control watchedParent;

    /// <summary>
    /// True from construction until Render. SetParent and OnControlAdded throw once it is false, so
    /// children can only be added while building; CanRender also reports it.
    /// </summary>
    private bool isBuilding = true;

    private bool primaryOption = true;

    private bool secondaryOption;

    /// <summary>
    /// Re-entrancy guard for RecalculateLayout. Size, location and visibility events raised by its
    /// own changes check this flag and do not start another pass.
    /// </summary>
    private bool isLayingOut;

    /// <summary>
    /// When set, RecalculateLayout gives this panel the parent's width. This flag or
    /// syncParentHeight makes OnParentChanged watch the parent's size.
    /// </summary>
    private bool fillParentWidth;

    /// <summary>
    /// Only used together with fillParentWidth: RecalculateLayout then copies this panel's height
    /// to the parent.
    /// </summary>
    private bool syncParentHeight;

    /// <summary>
    /// Lowest bottom edge (Y + height) among the shown children, as found by the last layout pass.
    /// </summary>
    private int contentHeight;

    /// <summary>
    /// Children are stretched to end this many pixels before the panel's right edge.
    /// </summary>
    private int rightPadding;

    /// <summary>
    /// Extra height added below contentHeight when the panel is sized.
    /// </summary>
    private int bottomPadding;

    /// <summary>
    /// Nesting depth of Show/Arrange, returned by GetKind. WinForms layout is suspended and OnPaint
    /// draws nothing while it is above zero.
    /// </summary>
    private int suspendCount;

    /// <summary>
    /// Nesting of BeginSuspend/EndSuspend. RecalculateLayout does nothing while it is above zero;
    /// the constructor takes one level, which Render releases.
    /// </summary>
    private int buildSuspendCount;

    /// <summary>
    /// Colour strip that OnPaint tiles over the client area. It comes from StripCache and goes back
    /// through ReleaseColorBar when the colour changes.
    /// </summary>
    private PooledBitmap background;

    /// <summary>
    /// Last mouse press, or the sentinel (-1, -1) when none is pending. The click handlers fall
    /// back to it when their args carry no position.
    /// </summary>
    private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

    /// <summary>
    /// The panel's own visibility flag. Deactivate and Reset mirror it into base.Visible, and
    /// IsPressed reads it.
    /// </summary>
    private bool isShown = true;

    /// <summary>
    /// The panel's own enabled flag. BeginDrag and EndDrag mirror it into base.Enabled, and
    /// IsDragging reads it.
    /// </summary>
    private bool isActive = true;

    /// <summary>
    /// Starts the registry with 1024 empty slots.
    /// </summary>
    static StackPanel()
    {
        registryLock = new CriticalLock();
        instances = new StackPanel[1024];
        for (int num = 0; num < instances.Length; num++)
        {
            instances[num] = null;
        }
    }

    /// <summary>
    /// Each Create* overload forwards to CreateInternal and exposes one more parameter than the
    /// previous overload. The remaining parameters get defaults: enabled and visible true,
    /// fillParentWidth and syncParentHeight false, primaryOption true, secondaryOption false.
    /// </summary>
    internal static StackPanel Create(IControlElement owner, Point location)
    {
        return CreateInternal(owner, location, 0, 0, true, true, false, false, true, false);
    }

    internal static StackPanel CreateWithOffset(IControlElement owner, Point location, int rightPadding, int bottomPadding)
    {
        return CreateInternal(owner, location, rightPadding, bottomPadding, true, true, false, false, true, false);
    }

    internal static StackPanel CreateWithAutoSize(IControlElement owner, Point location, int rightPadding, int bottomPadding, bool enabled)
    {
        return CreateInternal(owner, location, rightPadding, bottomPadding, enabled, true, false, false, true, false);
    }

    internal static StackPanel CreateWithAlignment(IControlElement owner, Point location, int rightPadding, int bottomPadding, bool enabled, bool visible)
    {
        return CreateInternal(owner, location, rightPadding, bottomPadding, enabled, visible, false, false, true, false);
    }

    internal static StackPanel CreateWithBorder(IControlElement owner, Point location, int rightPadding, int bottomPadding, bool enabled, bool visible, bool fillParentWidth)
    {
        return CreateInternal(owner, location, rightPadding, bottomPadding, enabled, visible, fillParentWidth, false, true, false);
    }

    internal static StackPanel CreateWithScrolling(IControlElement owner, Point location, int rightPadding, int bottomPadding, bool enabled, bool visible, bool fillParentWidth, bool syncParentHeight)
    {
        return CreateInternal(owner, location, rightPadding, bottomPadding, enabled, visible, fillParentWidth, syncParentHeight, true, false);
    }

    internal static StackPanel CreateWithDragging(IControlElement owner, Point location, int rightPadding, int bottomPadding, bool enabled, bool visible, bool fillParentWidth, bool syncParentHeight, bool primaryOption)
    {
        return CreateInternal(owner, location, rightPadding, bottomPadding, enabled, visible, fillParentWidth, syncParentHeight, primaryOption, false);
    }

    /// <summary>
    /// Builds the panel and then hands it to owner.SetParent, so the new panel is registered as a
    /// child of owner while it is still building. A null owner throws.
    /// </summary>
    internal static StackPanel CreateInternal(IControlElement owner, Point location, int rightPadding, int bottomPadding, bool enabled, bool visible, bool fillParentWidth, bool syncParentHeight, bool primaryOption, bool secondaryOption)
    {
        StackPanel panel = null;
        if (owner == null)
        {
            throw new InvalidArgumentException();
        }
        panel = new StackPanel(location, rightPadding, bottomPadding, enabled, visible, fillParentWidth, syncParentHeight, primaryOption, secondaryOption);
        // The panel still holds its construction suspend here, so CanRender is true. The owner's
        // SetParent therefore expects this panel's GetKind to be one above the owner's own.
        owner.SetParent(panel);
        return panel;
    }

    private StackPanel(Point location, int right, int bottom, bool enabled, bool visible, bool fillWidth, bool syncHeight, bool firstOption, bool secondOption)
    {
        // Negative paddings are rejected; zero is allowed.
        if (right < 0)
        {
            throw new InvalidArgumentException();
        }
        if (bottom < 0)
        {
            throw new InvalidArgumentException();
        }
        // Takes the construction suspend that Render releases. Until then RecalculateLayout
        // returns early and suspendCount stays at least 1.
        BeginSuspend();
        rightPadding = right;
        bottomPadding = bottom;
        base.SetStyle(ControlStyles.UserPaint, value: true);
        base.SetStyle(ControlStyles.AllPaintingInWmPaint, value: true);
        DoubleBuffered = true;
        AutoSize = false;
        AutoScroll = false;
        BackColor = Color.White;
        // The strip must match BackColor, because SetBackColor replaces the strip only when the
        // colour changes.
        background = StripCache.GetColorBar(Color.White);
        base.Margin = new Padding(0);
        base.BorderStyle = BorderStyle.None;
        SetLocation(location);
        // Shrinks the panel to 1 by 1. The size events this raises do not lay out yet, because
        // buildSuspendCount is 1.
        SetSize(new Size(1, 1));
        // The enabled argument goes through SetVisible, which sets base.Enabled. The visible
        // argument goes through SetEnabled, which sets base.Visible.
        SetVisible(enabled);
        SetEnabled(visible);
        fillParentWidth = fillWidth;
        syncParentHeight = syncHeight;
        primaryOption = firstOption;
        secondaryOption = secondOption;
        RegisterInstance(this);
    }

    /// <summary>
    /// Puts the panel into the first null slot of instances while holding registryLock, and grows
    /// the array when no slot is free.
    /// </summary>
    private static void RegisterInstance(StackPanel panel)
    {
        int lockToken = 0;
        StackPanel[] previous = null;
        if (panel == null)
        {
            throw new InvalidArgumentException();
        }
        try
        {
            // Spins without sleeping until TryEnter sets a non-zero token.
            while (true)
            {
                registryLock.TryEnter(ref lockToken);
                if (lockToken != 0)
                {
                    break;
                }
            }
            // A panel that is already present raises InvalidStateException. The catch below
            // absorbs it, so a duplicate leaves the registry unchanged.
            for (int i = 0; i < instances.Length; i++)
            {
                if (instances[i] == panel)
                {
                    throw new InvalidStateException();
                }
            }
            for (int j = 0; j < instances.Length; j++)
            {
                if (instances[j] == null)
                {
                    instances[j] = panel;
                    registryLock.Exit(lockToken);
                    return;
                }
            }
            // With no free slot, the entries are copied into an array 1024 slots longer and the
            // panel takes the first new slot. For example, a full 1024-slot array becomes 2048
            // slots with the panel at index 1024; the old array's slots are cleared.
            previous = instances;
            instances = new StackPanel[previous.Length + 1024];
            for (int k = 0; k < previous.Length; k++)
            {
                instances[k] = previous[k];
                previous[k] = null;
            }
            instances[previous.Length] = panel;
            for (int l = previous.Length + 1; l < instances.Length; l++)
            {
                instances[l] = null;
            }
            previous = null;
            registryLock.Exit(lockToken);
        }
        catch (Exception)
        {
            // Releases the lock only if it was taken. The exception is not rethrown.
            if (lockToken != 0)
            {
                registryLock.Exit(lockToken);
            }
        }
    }

    /// <summary>
    /// Location, Width and Height are methods that hide the base properties. Inside this class,
    /// base.X reaches the properties themselves.
    /// </summary>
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
    /// Does nothing when the size is unchanged. Otherwise it brackets the width and height changes
    /// in Show/Arrange, so WinForms layout and painting stay suspended between them, and the
    /// closing Arrange lays out and repaints once suspendCount reaches zero.
    /// </summary>
    public void SetSize(Size value)
    {
        if (value.Width != Width() || value.Height != Height())
        {
            Show();
            SetLeft(value.Width);
            SetTop(value.Height);
            Arrange();
        }
    }

    /// <summary>
    /// Sets the width. Values below 1 throw, which is why layout never sets a size below 1.
    /// </summary>
    public void SetLeft(int value)
    {
        if (value < 1)
        {
            throw new InvalidArgumentException();
        }
        base.Width = value;
    }

    /// <summary>
    /// Sets the height. Values below 1 throw.
    /// </summary>
    public void SetTop(int value)
    {
        if (value < 1)
        {
            throw new InvalidArgumentException();
        }
        base.Height = value;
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
        return isShown;
    }

    /// <summary>
    /// Shows the panel if it is hidden, setting isShown and base.Visible together.
    /// </summary>
    public void Deactivate()
    {
        if (!isShown)
        {
            isShown = true;
            base.Visible = true;
        }
    }

    public void Reset()
    {
        if (isShown)
        {
            isShown = false;
            base.Visible = false;
        }
    }

    /// <summary>
    /// Toggles between shown and hidden.
    /// </summary>
    public void Activate()
    {
        if (!isShown)
        {
            Deactivate();
        }
        else
        {
            Reset();
        }
    }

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

    public bool IsEnabled()
    {
        return base.Enabled;
    }

    /// <summary>
    /// Returns base.Visible, which WinForms also reports as false when an ancestor is hidden;
    /// IsPressed only reflects this panel's own flag.
    /// </summary>
    public bool IsActive()
    {
        return base.Visible;
    }

    public bool IsDragging()
    {
        return isActive;
    }

    public void BeginDrag()
    {
        if (!isActive)
        {
            isActive = true;
            base.Enabled = true;
        }
    }

    public void EndDrag()
    {
        if (isActive)
        {
            isActive = false;
            base.Enabled = false;
        }
    }

    /// <summary>
    /// Toggles between enabled and disabled.
    /// </summary>
    public void Collapse()
    {
        if (!isActive)
        {
            BeginDrag();
        }
        else
        {
            EndDrag();
        }
    }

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
    /// Stretches children to the available width and fits the panel height to them. It runs only
    /// when the panel is shown by its own flag and by WinForms, Render has ended construction, and
    /// no pass is already running.
    /// </summary>
    private void RecalculateLayout()
    {
        if (!(IsPressed() && IsActive() && buildSuspendCount == 0 && !isLayingOut))
        {
            return;
        }
        isLayingOut = true;
        // Suspends this panel and every child for the whole pass; the Arrange at the end releases
        // them.
        Show();
        bool settled = false;
        while (true)
        {
            bool changed = false;
            int bottom = 0;
            if (elements != null && elements.Length > 0)
            {
                for (int i = 0; i < elements.Length; i++)
                {
                    // Only shown children count toward the bottom edge, but hidden children are
                    // still given a width.
                    if (elements[i].IsPressed() && elements[i].Location().Y + elements[i].Height() > bottom)
                    {
                        bottom = elements[i].Location().Y + elements[i].Height();
                    }
                    // Width example: a panel width of 300 and a rightPadding of 10 give a child at
                    // X 20 a width of 270. A child at X 295 or beyond has no room and gets the
                    // minimum width of 1.
                    if (elements[i].Location().X >= Width() - rightPadding)
                    {
                        if (elements[i].Width() != 1)
                        {
                            elements[i].SetLeft(1);
                            changed = true;
                        }
                    }
                    else
                    {
                        int available = Width() - rightPadding - elements[i].Location().X;
                        if (elements[i].Width() != available)
                        {
                            elements[i].SetLeft(available);
                            changed = true;
                        }
                    }
                }
            }
            if (contentHeight != bottom)
            {
                contentHeight = bottom;
                changed = true;
            }
            // The target height is contentHeight plus bottomPadding, never below 1. With no shown
            // children and a bottomPadding of 0 it is 1.
            int total = contentHeight + bottomPadding;
            if (!fillParentWidth)
            {
                if (Height() != ((total > 1) ? total : 1))
                {
                    SetTop((total > 1) ? total : 1);
                    changed = true;
                }
            }
            else if (base.Parent != null)
            {
                // Filling the parent's width requires the parent to be an IControlElement; any
                // other parent throws.
                if (!(base.Parent is IControlElement))
                {
                    throw new InvalidStateException();
                }
                IControlElement parent = base.Parent as IControlElement;
                if (ElementSize() != new Size(parent.Width(), (total > 1) ? total : 1))
                {
                    SetSize(new Size(parent.Width(), (total > 1) ? total : 1));
                    changed = true;
                }
                if (syncParentHeight && parent.Height() != Height())
                {
                    // Pushing this height to the parent does not set changed, so it alone never
                    // forces another pass.
                    parent.SetTop(Height());
                }
            }
            else if (Height() != ((total > 1) ? total : 1))
            {
                SetTop((total > 1) ? total : 1);
                changed = true;
            }
            // Resizing a child or this panel can change the children's sizes again, and those
            // events skip layout while isLayingOut is set. The loop therefore ends only after two
            // consecutive passes with no change.
            if (!changed)
            {
                if (settled)
                {
                    break;
                }
                settled = true;
            }
            else
            {
                settled = false;
            }
        }
        // Arrange runs while isLayingOut is still set. It resumes layout and repaints without
        // starting a nested pass.
        Arrange();
        isLayingOut = false;
    }

    /// <summary>
    /// Ends the building phase, only on the first call. It clears isBuilding and releases the
    /// construction suspend, which lays the panel out for the first time.
    /// </summary>
    public void Render()
    {
        if (isBuilding)
        {
            isBuilding = false;
            EndSuspend();
        }
    }

    /// <summary>
    /// True while the panel is still building. SetParent and OnControlAdded then expect one extra
    /// suspend level on it.
    /// </summary>
    public bool CanRender()
    {
        return isBuilding;
    }

    /// <summary>
    /// Outer suspend level that blocks RecalculateLayout. The first level also takes a Show level,
    /// which EndSuspend gives back through Arrange.
    /// </summary>
    internal void BeginSuspend()
    {
        buildSuspendCount++;
        if (buildSuspendCount == 1)
        {
            Show();
        }
    }

    /// <summary>
    /// When the last level is released, lays out and then calls Arrange to pair with the Show taken
    /// in BeginSuspend. Releasing more levels than were taken throws.
    /// </summary>
    internal void EndSuspend()
    {
        buildSuspendCount--;
        if (buildSuspendCount < 0)
        {
            throw new InvalidStateException();
        }
        if (buildSuspendCount == 0)
        {
            RecalculateLayout();
            Arrange();
        }
    }

    /// <summary>
    /// When either fill flag is set, moves the SizeChanged subscription from the old parent to the
    /// new one and lays out against the new parent.
    /// </summary>
    protected sealed override void OnParentChanged(EventArgs e)
    {
        base.OnParentChanged(e);
        if (watchedParent != null && (fillParentWidth || syncParentHeight))
        {
            watchedParent.SizeChanged -= HandleParentSizeChanged;
        }
        watchedParent = base.Parent;
        if (watchedParent != null && (fillParentWidth || syncParentHeight))
        {
            watchedParent.SizeChanged += HandleParentSizeChanged;
            if (!isLayingOut)
            {
                RecalculateLayout();
            }
        }
    }

    /// <summary>
    /// Lays out again only for the parent currently watched, so events from a replaced parent are
    /// ignored.
    /// </summary>
    private void HandleParentSizeChanged(object sender, EventArgs e)
    {
        if ((fillParentWidth || syncParentHeight) && sender != null && sender is Control && (Control)sender == watchedParent && !isLayingOut)
        {
            RecalculateLayout();
        }
    }

    /// <summary>
    /// Accepts only IControlElement children added while building, and only when their suspend
    /// depth matches what SetParent set up. That depth equals this panel's GetKind, or is one more
    /// for an IDisplayable child that is still building. Children found in elements get handlers
    /// that re-run layout; a control that is not an IControlElement throws.
    /// </summary>
    protected sealed override void OnControlAdded(ControlEventArgs e)
    {
        bool flag = false;
        base.OnControlAdded(e);
        if (e.Control == null)
        {
            return;
        }
        if (e.Control is IControlElement)
        {
            if (!isBuilding)
            {
                throw new InvalidStateException();
            }
            if (suspendCount != (e.Control as IControlElement).GetKind() && !(e.Control is IDisplayable))
            {
                throw new InvalidStateException();
            }
            if (suspendCount != (e.Control as IControlElement).GetKind() - 1 && e.Control is IDisplayable && (e.Control as IDisplayable).CanRender())
            {
                throw new InvalidStateException();
            }
            if (suspendCount != (e.Control as IControlElement).GetKind() && e.Control is IDisplayable && !(e.Control as IDisplayable).CanRender())
            {
                throw new InvalidStateException();
            }
            // SetParent appends to elements before it calls Controls.Add, so a child added through
            // SetParent is found here.
            for (int i = 0; i < elements.Length; i++)
            {
                if (e.Control == elements[i])
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                e.Control.Resize += HandleChildResize;
                e.Control.LocationChanged += HandleChildLocationChanged;
                e.Control.VisibleChanged += HandleChildVisibleChanged;
                if (!isLayingOut)
                {
                    RecalculateLayout();
                }
            }
        }
        else
        {
            throw new InvalidStateException();
        }
    }

    protected sealed override void OnControlRemoved(ControlEventArgs e)
    {
        // Removing any child control throws.
        throw new InvalidStateException();
    }

    /// <summary>
    /// A child's visibility decides whether it counts toward the bottom edge. Events from a control
    /// no longer parented here are ignored, and a null or non-Control sender throws.
    /// </summary>
    private void HandleChildVisibleChanged(object sender, EventArgs e)
    {
        if (sender != null)
        {
            if (sender is Control)
            {
                Control control = (Control)sender;
                if (control.Parent == this && !isLayingOut)
                {
                    RecalculateLayout();
                }
            }
            else
            {
                throw new InvalidStateException();
            }
        }
        else
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// A child's new size can move the bottom edge. The sender checks match
    /// HandleChildVisibleChanged.
    /// </summary>
    private void HandleChildResize(object sender, EventArgs e)
    {
        if (sender != null)
        {
            if (sender is Control)
            {
                Control control = (Control)sender;
                if (control.Parent == this && !isLayingOut)
                {
                    RecalculateLayout();
                }
            }
            else
            {
                throw new InvalidStateException();
            }
        }
        else
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// A child's new X changes its stretched width, and a new Y can move the bottom edge. The
    /// sender checks match HandleChildVisibleChanged.
    /// </summary>
    private void HandleChildLocationChanged(object sender, EventArgs e)
    {
        if (sender != null)
        {
            if (sender is Control)
            {
                Control control = (Control)sender;
                if (control.Parent == this && !isLayingOut)
                {
                    RecalculateLayout();
                }
            }
            else
            {
                throw new InvalidStateException();
            }
        }
        else
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// A change to the panel's own size re-runs layout; for example, a new width re-stretches every
    /// child.
    /// </summary>
    protected sealed override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        if (!isLayingOut)
        {
            RecalculateLayout();
        }
    }

    /// <summary>
    /// Becoming visible re-runs layout, because RecalculateLayout skips while the panel is hidden.
    /// </summary>
    protected sealed override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        if (IsPressed() && !isLayingOut)
        {
            RecalculateLayout();
        }
    }

    protected sealed override void OnMouseDown(MouseEventArgs e)
    {
        // Records the press, so that OnClick and OnDoubleClick can recover its position and button
        // when they get plain EventArgs.
        lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
        base.OnMouseDown(e);
    }

    protected sealed override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        // Goes back to the (-1, -1) sentinel after the release.
        lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    }

    /// <summary>
    /// Makes the element under the click the activeElement. It tests buttons, pointer targets,
    /// labels, point probes and styled elements in that order and stops at the first hit, an order
    /// that differs from OnPaint's drawing order. When nothing accepts the point, the panel itself
    /// becomes active.
    /// </summary>
    protected sealed override void OnClick(EventArgs e)
    {
        bool flag = false;
        bool handled = false;
        Point point = default(Point);
        if (e is MouseEventArgs)
        {
            MouseEventArgs mouseEventArgs = e as MouseEventArgs;
            point.X = mouseEventArgs.X;
            point.Y = mouseEventArgs.Y;
            if (mouseEventArgs.Button == MouseButtons.Right)
            {
                // Right clicks only go to CollapsiblePanel.RouteActivation and leave activeElement
                // unchanged.
                CollapsiblePanel.RouteActivation(this, ref handled);
                return;
            }
        }
        else
        {
            // Without a position in the args, the last press is used. The sentinel, meaning no
            // press has been recorded, throws.
            if (lastMouseDown.X < 0 || lastMouseDown.Y < 0)
            {
                throw new InvalidStateException();
            }
            point.X = lastMouseDown.X;
            point.Y = lastMouseDown.Y;
            if (lastMouseDown.Button == MouseButtons.Right)
            {
                CollapsiblePanel.RouteActivation(this, ref handled);
                return;
            }
        }
        // Other buttons also go through RouteActivation before hit testing.
        CollapsiblePanel.RouteActivation(this, ref handled);
        flag = false;
        if (buttons != null)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                flag = buttons[i].TryClick(point);
                if (flag)
                {
                    activeElement = buttons[i];
                    return;
                }
            }
        }
        flag = false;
        if (pointerTargets != null)
        {
            for (int j = 0; j < pointerTargets.Length; j++)
            {
                flag = pointerTargets[j].IsHit(point);
                if (flag)
                {
                    activeElement = pointerTargets[j];
                    return;
                }
            }
        }
        flag = false;
        if (labels != null)
        {
            for (int k = 0; k < labels.Length; k++)
            {
                flag = labels[k].HitTest(point);
                if (flag)
                {
                    activeElement = labels[k];
                    return;
                }
            }
        }
        flag = false;
        if (pointProbes != null)
        {
            for (int l = 0; l < pointProbes.Length; l++)
            {
                flag = pointProbes[l].AcceptsPoint(point);
                if (flag)
                {
                    activeElement = pointProbes[l];
                    return;
                }
            }
        }
        flag = false;
        if (styledElements != null)
        {
            for (int m = 0; m < styledElements.Length; m++)
            {
                flag = styledElements[m].AcceptsPointer(point);
                if (flag)
                {
                    activeElement = styledElements[m];
                    return;
                }
            }
        }
        activeElement = this;
    }

    /// <summary>
    /// Uses the same hit-test order as OnClick, but without RouteActivation. Right double-clicks
    /// are ignored entirely.
    /// </summary>
    protected sealed override void OnDoubleClick(EventArgs e)
    {
        bool flag = false;
        Point point = default(Point);
        if (e is MouseEventArgs)
        {
            MouseEventArgs mouseEventArgs = e as MouseEventArgs;
            point.X = mouseEventArgs.X;
            point.Y = mouseEventArgs.Y;
            if (mouseEventArgs.Button == MouseButtons.Right)
            {
                return;
            }
        }
        else
        {
            if (lastMouseDown.X < 0 || lastMouseDown.Y < 0)
            {
                throw new InvalidStateException();
            }
            point.X = lastMouseDown.X;
            point.Y = lastMouseDown.Y;
            if (lastMouseDown.Button == MouseButtons.Right)
            {
                return;
            }
        }
        flag = false;
        if (buttons != null)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                flag = buttons[i].TryClick(point);
                if (flag)
                {
                    activeElement = buttons[i];
                    return;
                }
            }
        }
        flag = false;
        if (pointerTargets != null)
        {
            for (int j = 0; j < pointerTargets.Length; j++)
            {
                // The pointer target that is already active is asked IsOver instead of IsHit.
                if (activeElement == pointerTargets[j])
                {
                    flag = pointerTargets[j].IsOver(point);
                }
                else
                {
                    flag = pointerTargets[j].IsHit(point);
                }
                if (flag)
                {
                    activeElement = pointerTargets[j];
                    return;
                }
            }
        }
        flag = false;
        if (labels != null)
        {
            for (int k = 0; k < labels.Length; k++)
            {
                flag = labels[k].HitTest(point);
                if (flag)
                {
                    activeElement = labels[k];
                    return;
                }
            }
        }
        flag = false;
        if (pointProbes != null)
        {
            for (int l = 0; l < pointProbes.Length; l++)
            {
                flag = pointProbes[l].AcceptsPoint(point);
                if (flag)
                {
                    activeElement = pointProbes[l];
                    return;
                }
            }
        }
        flag = false;
        if (styledElements != null)
        {
            for (int m = 0; m < styledElements.Length; m++)
            {
                flag = styledElements[m].AcceptsPointer(point);
                if (flag)
                {
                    activeElement = styledElements[m];
                    return;
                }
            }
        }
        activeElement = this;
    }

    /// <summary>
    /// Tells the panel that a styled element changed. It throws if the element is not in
    /// styledElements. It lays out when relayout is set and nothing is suspended, then repaints if
    /// the panel is shown and its parent is not suspended. Dock, Anchor, SetHitTarget and
    /// ProcessKeyState do the same for point probes, labels, pointer targets and buttons.
    /// </summary>
    public void AttachMenu(IStyledElement element, bool relayout)
    {
        bool flag = false;
        if (styledElements != null && styledElements.Length != 0)
        {
            int num = 0;
            while (true)
            {
                if (num >= styledElements.Length)
                {
                    break;
                }
                if (styledElements[num] == element)
                {
                    flag = true;
                    break;
                }
                num++;
            }
            if (!flag)
            {
                throw new InvalidStateException();
            }
            if (suspendCount == 0 && !isLayingOut && relayout)
            {
                RecalculateLayout();
            }
            // Repaints only if the element overlaps the panel horizontally; an element at X -50
            // with width 40 ends at -10 and is skipped. With relayout the whole panel is
            // invalidated, otherwise only the element's rectangle.
            if (isShown && IsActive() && base.Parent != null && (base.Parent as IControlElement).GetKind() == 0 && element.Location().X + element.Width() > 0 && element.Location().X < Width())
            {
                if (relayout)
                {
                    Invalidate();
                }
                else
                {
                    Invalidate(new Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                }
            }
        }
        else
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Same steps as AttachMenu, for an element that must be in pointProbes.
    /// </summary>
    public new void Dock(IPointProbe element, bool relayout)
    {
        bool flag = false;
        if (pointProbes != null && pointProbes.Length != 0)
        {
            int num = 0;
            while (true)
            {
                if (num >= pointProbes.Length)
                {
                    break;
                }
                if (pointProbes[num] == element)
                {
                    flag = true;
                    break;
                }
                num++;
            }
            if (!flag)
            {
                throw new InvalidStateException();
            }
            if (suspendCount == 0 && !isLayingOut && relayout)
            {
                RecalculateLayout();
            }
            if (isShown && IsActive() && base.Parent != null && (base.Parent as IControlElement).GetKind() == 0 && element.Location().X + element.Width() > 0 && element.Location().X < Width())
            {
                if (relayout)
                {
                    Invalidate();
                }
                else
                {
                    Invalidate(new Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                }
            }
        }
        else
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Same steps as AttachMenu, for an element that must be in labels.
    /// </summary>
    public new void Anchor(TextLabel element, bool relayout)
    {
        bool flag = false;
        if (labels != null && labels.Length != 0)
        {
            int num = 0;
            while (true)
            {
                if (num >= labels.Length)
                {
                    break;
                }
                if (labels[num] == element)
                {
                    flag = true;
                    break;
                }
                num++;
            }
            if (!flag)
            {
                throw new InvalidStateException();
            }
            if (suspendCount == 0 && !isLayingOut && relayout)
            {
                RecalculateLayout();
            }
            if (isShown && IsActive() && base.Parent != null && (base.Parent as IControlElement).GetKind() == 0 && element.Location().X + element.Width() > 0 && element.Location().X < Width())
            {
                if (relayout)
                {
                    Invalidate();
                }
                else
                {
                    Invalidate(new Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                }
            }
        }
        else
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Same steps as AttachMenu, for an element that must be in pointerTargets.
    /// </summary>
    public void SetHitTarget(IPointerTarget element, bool relayout)
    {
        bool flag = false;
        if (pointerTargets != null && pointerTargets.Length != 0)
        {
            int num = 0;
            while (true)
            {
                if (num >= pointerTargets.Length)
                {
                    break;
                }
                if (pointerTargets[num] == element)
                {
                    flag = true;
                    break;
                }
                num++;
            }
            if (!flag)
            {
                throw new InvalidStateException();
            }
            if (suspendCount == 0 && !isLayingOut && relayout)
            {
                RecalculateLayout();
            }
            if (isShown && IsActive() && base.Parent != null && (base.Parent as IControlElement).GetKind() == 0 && element.Location().X + element.Width() > 0 && element.Location().X < Width())
            {
                if (relayout)
                {
                    Invalidate();
                }
                else
                {
                    Invalidate(new Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                }
            }
        }
        else
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Same steps as AttachMenu, for an element that must be in buttons.
    /// </summary>
    public void ProcessKeyState(TextButton element, bool relayout)
    {
        bool flag = false;
        if (buttons != null && buttons.Length != 0)
        {
            int num = 0;
            while (true)
            {
                if (num >= buttons.Length)
                {
                    break;
                }
                if (buttons[num] == element)
                {
                    flag = true;
                    break;
                }
                num++;
            }
            if (!flag)
            {
                throw new InvalidStateException();
            }
            if (suspendCount == 0 && !isLayingOut && relayout)
            {
                RecalculateLayout();
            }
            if (isShown && IsActive() && base.Parent != null && (base.Parent as IControlElement).GetKind() == 0 && element.Location().X + element.Width() > 0 && element.Location().X < Width())
            {
                if (relayout)
                {
                    Invalidate();
                }
                else
                {
                    Invalidate(new Rectangle(element.Location().X, element.Location().Y, element.Width(), element.Height()));
                }
            }
        }
        else
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Enters one suspend level and forwards it to every child, so each child's GetKind stays in
    /// step with this panel's. WinForms layout is suspended on the first level only.
    /// </summary>
    public new void Show()
    {
        suspendCount++;
        if (suspendCount == 1)
        {
            SuspendLayout();
        }
        if (elements != null)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].Show();
            }
        }
    }

    /// <summary>
    /// Leaves one suspend level. At zero it lays out, resumes WinForms layout and repaints when the
    /// parent is not suspended, then forwards the call to every child. Unbalanced calls throw.
    /// </summary>
    public void Arrange()
    {
        suspendCount--;
        if (suspendCount < 0)
        {
            throw new InvalidStateException();
        }
        if (suspendCount == 0 && !isLayingOut)
        {
            // RecalculateLayout calls Show and Arrange itself. That inner Arrange sees isLayingOut
            // and does not start another pass.
            RecalculateLayout();
        }
        if (suspendCount == 0)
        {
            ResumeLayout(performLayout: true);
            if (isShown && IsActive() && base.Parent != null && (base.Parent as IControlElement).GetKind() == 0)
            {
                Invalidate();
            }
        }
        // Children are released after this panel, and each child's own Arrange can lay that child
        // out.
        if (elements != null)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].Arrange();
            }
        }
    }

    /// <summary>
    /// Draws nothing; this panel paints in OnPaint.
    /// </summary>
    public void Draw(Graphics graphics, Rectangle clip)
    {
    }

    /// <summary>
    /// Registers a child while the panel is building. It appends the child to elements and,
    /// depending on its type, to keyHandlers and one typed list, then brings the child's Show and
    /// Update depths up to this panel's. Only children that fit none of the typed lists are added
    /// to Controls, which runs OnControlAdded.
    /// </summary>
    public void SetParent(IControlElement child)
    {
        if (child == null)
        {
            throw new InvalidArgumentException();
        }
        if (!isBuilding)
        {
            throw new InvalidStateException();
        }
        if (elements == null)
        {
            elements = new IControlElement[1] { child };
        }
        else
        {
            IControlElement[] array = elements;
            elements = new IControlElement[array.Length + 1];
            for (int i = 0; i < array.Length; i++)
            {
                elements[i] = array[i];
            }
            array = null;
            elements[elements.Length - 1] = child;
        }
        if (child is IKeyHandler)
        {
            if (keyHandlers == null)
            {
                keyHandlers = new IKeyHandler[1] { (IKeyHandler)child };
            }
            else
            {
                IKeyHandler[] array2 = keyHandlers;
                keyHandlers = new IKeyHandler[array2.Length + 1];
                for (int j = 0; j < array2.Length; j++)
                {
                    keyHandlers[j] = array2[j];
                }
                array2 = null;
                keyHandlers[keyHandlers.Length - 1] = (IKeyHandler)child;
            }
        }
        int num = 0;
        // A child that is still building holds its own construction suspend, so it must sit one
        // level deeper. For example, with this panel at GetKind 1, a building child at 1 must
        // reach 2, so child.Show() is called once. A child already deeper than expected throws.
        if (child is IDisplayable && (child as IDisplayable).CanRender())
        {
            num = 1;
        }
        if (suspendCount + num != child.GetKind())
        {
            int num2 = suspendCount + num - child.GetKind();
            if (num2 > 0)
            {
                for (int k = 0; k < num2; k++)
                {
                    child.Show();
                }
            }
            else
            {
                throw new InvalidStateException();
            }
        }
        // The busy depth gets the same catch-up: missing levels are made up with child.Update(),
        // and a child deeper than this panel throws.
        if (busyDepth != child.GetLayer())
        {
            int num3 = busyDepth - child.GetLayer();
            if (num3 > 0)
            {
                for (int l = 0; l < num3; l++)
                {
                    child.Update();
                }
            }
            else
            {
                throw new InvalidStateException();
            }
        }
        // The first matching type wins: TextLabel, TextButton, IPointerTarget, IStyledElement,
        // then IPointProbe. These children never become real child controls.
        if (child is TextLabel)
        {
            if (labels == null)
            {
                labels = new TextLabel[1] { child as TextLabel };
                return;
            }
            TextLabel[] array3 = labels;
            labels = new TextLabel[array3.Length + 1];
            for (int m = 0; m < array3.Length; m++)
            {
                labels[m] = array3[m];
            }
            array3 = null;
            labels[labels.Length - 1] = child as TextLabel;
            return;
        }
        if (child is TextButton)
        {
            if (buttons == null)
            {
                buttons = new TextButton[1] { child as TextButton };
                return;
            }
            TextButton[] array4 = buttons;
            buttons = new TextButton[array4.Length + 1];
            for (int n = 0; n < array4.Length; n++)
            {
                buttons[n] = array4[n];
            }
            array4 = null;
            buttons[buttons.Length - 1] = child as TextButton;
            return;
        }
        if (child is IPointerTarget)
        {
            if (pointerTargets == null)
            {
                pointerTargets = new IPointerTarget[1] { child as IPointerTarget };
                return;
            }
            IPointerTarget[] array5 = pointerTargets;
            pointerTargets = new IPointerTarget[array5.Length + 1];
            for (int num4 = 0; num4 < array5.Length; num4++)
            {
                pointerTargets[num4] = array5[num4];
            }
            array5 = null;
            pointerTargets[pointerTargets.Length - 1] = child as IPointerTarget;
            return;
        }
        if (child is IStyledElement)
        {
            if (styledElements == null)
            {
                styledElements = new IStyledElement[1] { child as IStyledElement };
                return;
            }
            IStyledElement[] array6 = styledElements;
            styledElements = new IStyledElement[array6.Length + 1];
            for (int num5 = 0; num5 < array6.Length; num5++)
            {
                styledElements[num5] = array6[num5];
            }
            array6 = null;
            styledElements[styledElements.Length - 1] = child as IStyledElement;
        }
        else if (child is IPointProbe)
        {
            if (pointProbes == null)
            {
                pointProbes = new IPointProbe[1] { child as IPointProbe };
                return;
            }
            IPointProbe[] array7 = pointProbes;
            pointProbes = new IPointProbe[array7.Length + 1];
            for (int num6 = 0; num6 < array7.Length; num6++)
            {
                pointProbes[num6] = array7[num6];
            }
            array7 = null;
            pointProbes[pointProbes.Length - 1] = child as IPointProbe;
        }
        else
        {
            // Any other child must be a Control. Adding it raises OnControlAdded, which re-checks
            // the depths and subscribes to the child's events.
            if (!(child is Control))
            {
                throw new InvalidStateException();
            }
            base.Controls.Add(child as Control);
        }
    }

    /// <summary>
    /// Draws nothing while the panel is suspended or hidden. Otherwise it tiles the background
    /// strip over the whole client size and draws pointer targets, labels, buttons, styled elements
    /// and point probes in that order, so later kinds appear on top where they overlap.
    /// </summary>
    protected sealed override void OnPaint(PaintEventArgs e)
    {
        if (suspendCount != 0 || !isShown || !IsActive())
        {
            return;
        }
        if (background != null)
        {
            StripCache.DrawTiled(e.Graphics, e.ClipRectangle, background, 0, 0, Width(), Height());
        }
        if (pointerTargets != null)
        {
            for (int i = 0; i < pointerTargets.Length; i++)
            {
                pointerTargets[i].Draw(e.Graphics, e.ClipRectangle);
            }
        }
        if (labels != null)
        {
            for (int j = 0; j < labels.Length; j++)
            {
                labels[j].Draw(e.Graphics, e.ClipRectangle);
            }
        }
        if (buttons != null)
        {
            for (int k = 0; k < buttons.Length; k++)
            {
                buttons[k].Draw(e.Graphics, e.ClipRectangle);
            }
        }
        if (styledElements != null)
        {
            for (int l = 0; l < styledElements.Length; l++)
            {
                styledElements[l].Draw(e.Graphics, e.ClipRectangle);
            }
        }
        if (pointProbes != null)
        {
            for (int m = 0; m < pointProbes.Length; m++)
            {
                pointProbes[m].Draw(e.Graphics, e.ClipRectangle);
            }
        }
    }

    /// <summary>
    /// Left empty because OnPaint covers the client area with the background strip itself.
    /// </summary>
    protected sealed override void OnPaintBackground(PaintEventArgs e)
    {
    }

    /// <summary>
    /// Replaces the cached strip only when the colour changes, returning the old strip to
    /// StripCache first.
    /// </summary>
    public void SetBackColor(Color color)
    {
        if (BackColor != color)
        {
            BackColor = color;
            StripCache.ReleaseColorBar(background);
            background = StripCache.GetColorBar(color);
            if (suspendCount == 0 && isShown && IsActive())
            {
                Invalidate();
            }
        }
    }

    /// <summary>
    /// The Show/Arrange depth. SetParent and OnControlAdded compare it, and a parent value of 0
    /// lets the element-change methods and Arrange repaint.
    /// </summary>
    public int GetKind()
    {
        return suspendCount;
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
    /// Offers the key to the buttons' shortcuts first and then to each IKeyHandler child; the first
    /// one to accept it ends the search.
    /// </summary>
    public bool IsKeyHandled(Keys keys)
    {
        if (buttons != null)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].HandleKeyShortcut(keys))
                {
                    return true;
                }
            }
        }
        if (keyHandlers != null)
        {
            for (int j = 0; j < keyHandlers.Length; j++)
            {
                if (keyHandlers[j].IsKeyHandled(keys))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Enters one busy level. The first level saves the current cursor, switches to
    /// AppEnvironment.WaitCursor and sends message 32 to itself, so WndProc applies the cursor at
    /// once; the call is then forwarded to every child.
    /// </summary>
    public new void Update()
    {
        busyDepth++;
        if (busyDepth == 1)
        {
            savedCursor = currentCursor;
            currentCursor = AppEnvironment.WaitCursor;
            if (base.Handle != IntPtr.Zero)
            {
                NativeMethods.SendMessage(base.Handle, 32, base.Handle, (IntPtr)1);
            }
        }
        if (elements != null)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].Update();
            }
        }
    }

    /// <summary>
    /// Leaves one busy level, releasing the children first. Reaching zero restores the saved cursor
    /// and applies it the same way; unbalanced calls throw.
    /// </summary>
    public void Repaint()
    {
        busyDepth--;
        if (busyDepth < 0)
        {
            throw new InvalidStateException();
        }
        if (elements != null)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].Repaint();
            }
        }
        if (busyDepth == 0)
        {
            currentCursor = savedCursor;
            if (base.Handle != IntPtr.Zero)
            {
                NativeMethods.SendMessage(base.Handle, 32, base.Handle, (IntPtr)1);
            }
        }
    }

    /// <summary>
    /// While the panel is busy, reports the cursor that comes back after the last Repaint instead
    /// of the wait cursor.
    /// </summary>
    public Cursor GetCursor()
    {
        if (currentCursor == AppEnvironment.WaitCursor)
        {
            return savedCursor;
        }
        return currentCursor;
    }

    /// <summary>
    /// Rejects null and the wait cursor, which only Update sets. While busy, the value is stored as
    /// the cursor to restore, so it appears once the last Repaint runs.
    /// </summary>
    public void SetCursor(Cursor value)
    {
        if (value == null)
        {
            throw new InvalidArgumentException();
        }
        if (value == AppEnvironment.WaitCursor)
        {
            throw new InvalidArgumentException();
        }
        if (currentCursor == AppEnvironment.WaitCursor)
        {
            savedCursor = value;
            return;
        }
        currentCursor = value;
        if (base.Handle != IntPtr.Zero)
        {
            NativeMethods.SendMessage(base.Handle, 32, base.Handle, (IntPtr)1);
        }
    }

    /// <summary>
    /// Returns busyDepth, which a parent's SetParent compares with its own.
    /// </summary>
    public int GetLayer()
    {
        return busyDepth;
    }

    /// <summary>
    /// For message 32, makes the control's Cursor match currentCursor before default handling; all
    /// other messages go straight to the base handler.
    /// </summary>
    protected sealed override void WndProc(ref Message m)
    {
        int msg = m.Msg;
        if (msg == 32)
        {
            if (Cursor != currentCursor)
            {
                Cursor = currentCursor;
            }
            base.WndProc(ref m);
        }
        else
        {
            base.WndProc(ref m);
        }
    }
}
