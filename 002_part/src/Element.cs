/// <summary>
/// Implements a rectangular control that the host draws. Each element owns a source image buffer
/// and an element-sized drawing surface, and sends clicks and presses to optional callbacks.
/// Factory methods check the host, build the element, attach it to the host and add it to a static
/// registry. Every visual change sets needsRedraw. The host is asked to redraw only when nothing is
/// suspended, the element and host are shown and construction has finished. Suspend and Resume
/// batch changes, and the last Resume rebuilds the surface when its size no longer matches. Image
/// changes go through ReplaceSurface, which redraws the surface; InvalidateRegion marks a
/// highlighted rectangle by inverting pixels.
/// </summary>
internal sealed class Element : ControlBase, IRenderable, IHostContainer {
    /// <summary>
    /// There are two handler shapes: one receives the element, the other takes no arguments. The
    /// private constructor accepts at most one of each action pair and at most one of each press
    /// pair.
    /// </summary>
    public delegate void ElementActionHandler(Element element);
    public delegate void SimpleActionHandler();
    public delegate void ElementEventHandler(Element element);
    public delegate void SimpleEventHandler();

    public const uint DefaultFlags = 0;

    /// <summary>
    /// When true, HandleClick creates the dispatcher on first use and calls
    /// ClickDispatcher.Dispatch before running the action handler.
    /// </summary>
    private bool useClickDispatcher = true;
    /// <summary>
    /// Created lazily by HandleClick, so it stays null until the first accepted click made with
    /// dispatching on.
    /// </summary>
    private ClickDispatcher dispatcher;
    /// <summary>
    /// Every visual change sets this, and only Render clears it. Resume and the highlight and
    /// recolor paths test it before asking the host to redraw.
    /// </summary>
    private bool needsRedraw;
    /// <summary>
    /// Rectangle in source-image coordinates that is currently inverted on the canvas; a zero width
    /// means no highlight. It is zeroed without repainting whenever the source image is replaced.
    /// </summary>
    private System.Drawing.Rectangle highlightRegion = default(System.Drawing.Rectangle);
    /// <summary>
    /// The border is drawn only when the canvas is rebuilt without an image, when the image is
    /// removed, or on a first image whose key color matches the background. Zero draws none, and
    /// the constructor rejects negative values.
    /// </summary>
    private int borderWidth;
    /// <summary>
    /// Stored as 32-bit ARGB from Color.ToArgb; it is Silver unless a factory passes another color.
    /// </summary>
    private uint borderColor = (uint)System.Drawing.Color.Silver.ToArgb();
    /// <summary>
    /// Lets clicks and presses reach their handlers even while waitDepth is above zero.
    /// </summary>
    private bool forceActivation;
    /// <summary>
    /// Nesting depth of BeginWait/EndWait; any nonzero value blocks click and press handlers unless
    /// forceActivation is set.
    /// </summary>
    private int waitDepth;
    /// <summary>
    /// Holds the cursor to restore after a wait, and the cursor to report while the blank wait
    /// cursor is in place.
    /// </summary>
    private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;
    private System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursors.Default;
    private Element.ElementActionHandler actionHandler;
    private Element.SimpleActionHandler simpleActionHandler;
    private Element.ElementEventHandler eventHandler;
    private Element.SimpleEventHandler simpleEventHandler;
    /// <summary>
    /// Stays true until the constructor's last line. Setters called during construction therefore
    /// change state without asking the host to redraw, and Resume skips canvas work.
    /// </summary>
    private bool constructing = true;
    private bool visible = true;
    /// <summary>
    /// Image buffer owned by the element; ReplaceSurface disposes the old buffer when it is
    /// replaced or removed.
    /// </summary>
    private PixelBuffer source;
    /// <summary>
    /// Element-sized surface that is painted onto Graphics. RebuildCanvas creates it lazily on
    /// first render, on a surface change or on a resize.
    /// </summary>
    private Surface canvas;
    /// <summary>
    /// Color passed to every image draw and color replacement; ReplaceSurface and the SetSurface
    /// methods update it.
    /// </summary>
    private uint keyColor;
    private uint backgroundColor;
    /// <summary>
    /// Receives redraw requests, and is cast to Control, ControlHost or IHostContainer depending on
    /// the call.
    /// </summary>
    private System.Windows.Forms.Control host;
    private System.Drawing.Size size = default(System.Drawing.Size);
    private bool enabled = true;
    private System.Drawing.Point location = default(System.Drawing.Point);
    /// <summary>
    /// Nesting count for Suspend/Resume; redraw requests and canvas rebuilds happen only when it is
    /// zero.
    /// </summary>
    private int suspendCount;
    private string tag = string.Empty;
    /// <summary>
    /// Guards registry; Register spins on it until it hands back a nonzero token.
    /// </summary>
    private static SpinLock registryLock;
    /// <summary>
    /// Static table of every constructed element, grown in steps of 1024, with empty slots held as
    /// null.
    /// </summary>
    private static Element[] registry;

    /// <summary>
    /// Starts the registry with 1024 empty slots.
    /// </summary>
    static Element() {
        registryLock = new SpinLock();
        registry = new Element[1024];
        for (int i = 0; i < registry.Length; i++) {
            registry[i] = null;
        }
    }

    /// <summary>
    /// Shortest factory, using these defaults: no handlers, enabled and visible, empty tag, no
    /// border, Silver border color, click dispatching on. Each overload below fills its missing
    /// parameters with the same defaults and ends in the full overload.
    /// </summary>
    internal static Element Create(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size) {
        return Create(host, keyColor, backgroundColor, location, size, null, null, true, true, string.Empty, 0, System.Drawing.Color.Silver, true);
    }

    internal static Element Create(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, ElementActionHandler action, ElementEventHandler pressHandler) {
        return Create(host, keyColor, backgroundColor, location, size, action, pressHandler, true, true, string.Empty, 0, System.Drawing.Color.Silver, true);
    }

    internal static Element Create(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, ElementActionHandler action, ElementEventHandler pressHandler, bool enabled) {
        return Create(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, true, string.Empty, 0, System.Drawing.Color.Silver, true);
    }

    internal static Element Create(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, ElementActionHandler action, ElementEventHandler pressHandler, bool enabled, bool visible) {
        return Create(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, visible, string.Empty, 0, System.Drawing.Color.Silver, true);
    }

    internal static Element Create(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, ElementActionHandler action, ElementEventHandler pressHandler, bool enabled, bool visible, string tag) {
        return Create(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, visible, tag, 0, System.Drawing.Color.Silver, true);
    }

    internal static Element Create(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, ElementActionHandler action, ElementEventHandler pressHandler, bool enabled, bool visible, string tag, int borderWidth) {
        return Create(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, visible, tag, borderWidth, System.Drawing.Color.Silver, true);
    }

    internal static Element Create(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, ElementActionHandler action, ElementEventHandler pressHandler, bool enabled, bool visible, string tag, int borderWidth, System.Drawing.Color borderColor) {
        return Create(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, visible, tag, borderWidth, borderColor, true);
    }

    /// <summary>
    /// Throws IndexFault for a null host before anything is built. The element is attached only
    /// after its constructor has finished and registered it, so Attach receives a fully set-up
    /// element.
    /// </summary>
    internal static Element Create(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, ElementActionHandler action, ElementEventHandler pressHandler, bool enabled, bool visible, string tag, int borderWidth, System.Drawing.Color borderColor, bool useDispatcher) {
        Element element = null;
        if (host == null) {
            throw new IndexFault();
        }
        // Passes the element-receiving handlers and null for the parameterless pair, which
        // satisfies the constructor's one-of-each rule.
        element = new Element(host, keyColor, backgroundColor, location, size, action, pressHandler, null, null, enabled, visible, tag, borderWidth, borderColor, useDispatcher);
        host.Attach(element);
        return element;
    }

    /// <summary>
    /// Counterpart family that takes parameterless handlers; its defaults match the Create
    /// overloads.
    /// </summary>
    internal static Element CreateFromCanvas(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, SimpleActionHandler action, SimpleEventHandler pressHandler) {
        return CreateFromCanvas(host, keyColor, backgroundColor, location, size, action, pressHandler, true, true, string.Empty, 0, System.Drawing.Color.Silver, true);
    }

    internal static Element CreateFromCanvas(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, SimpleActionHandler action, SimpleEventHandler pressHandler, bool enabled) {
        return CreateFromCanvas(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, true, string.Empty, 0, System.Drawing.Color.Silver, true);
    }

    internal static Element CreateFromCanvas(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, SimpleActionHandler action, SimpleEventHandler pressHandler, bool enabled, bool visible) {
        return CreateFromCanvas(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, visible, string.Empty, 0, System.Drawing.Color.Silver, true);
    }

    internal static Element CreateFromCanvas(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, SimpleActionHandler action, SimpleEventHandler pressHandler, bool enabled, bool visible, string tag) {
        return CreateFromCanvas(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, visible, tag, 0, System.Drawing.Color.Silver, true);
    }

    internal static Element CreateFromCanvas(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, SimpleActionHandler action, SimpleEventHandler pressHandler, bool enabled, bool visible, string tag, int borderWidth) {
        return CreateFromCanvas(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, visible, tag, borderWidth, System.Drawing.Color.Silver, true);
    }

    internal static Element CreateFromCanvas(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, SimpleActionHandler action, SimpleEventHandler pressHandler, bool enabled, bool visible, string tag, int borderWidth, System.Drawing.Color borderColor) {
        return CreateFromCanvas(host, keyColor, backgroundColor, location, size, action, pressHandler, enabled, visible, tag, borderWidth, borderColor, true);
    }

    /// <summary>
    /// Same null-host check and attach order as the full Create, with the two handler pairs
    /// swapped.
    /// </summary>
    internal static Element CreateFromCanvas(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, SimpleActionHandler action, SimpleEventHandler pressHandler, bool enabled, bool visible, string tag, int borderWidth, System.Drawing.Color borderColor, bool useDispatcher) {
        Element element = null;
        if (host == null) {
            throw new IndexFault();
        }
        element = new Element(host, keyColor, backgroundColor, location, size, null, null, action, pressHandler, enabled, visible, tag, borderWidth, borderColor, useDispatcher);
        host.Attach(element);
        return element;
    }

    /// <summary>
    /// Before any field changes, this throws IndexFault in three cases: both handlers of a pair are
    /// given, or the border width is negative.
    /// </summary>
    private Element(IHostContainer host, uint keyColor, uint backgroundColor, System.Drawing.Point location, System.Drawing.Size size, ElementActionHandler action, ElementEventHandler pressHandler, SimpleActionHandler simpleAction, SimpleEventHandler simplePressHandler, bool enabled, bool visible, string tag, int borderWidth, System.Drawing.Color borderColor, bool useDispatcher) {
        if (action != null && simpleAction != null) {
            throw new IndexFault();
        }
        if (pressHandler != null && simplePressHandler != null) {
            throw new IndexFault();
        }
        if (borderWidth < 0) {
            throw new IndexFault();
        }
        // Suspended for the whole setup, so the setters below only mark needsRedraw. Because
        // constructing is still true, the matching Resume does no canvas work either.
        this.Suspend();
        useClickDispatcher = useDispatcher;
        this.borderWidth = borderWidth;
        this.borderColor = (uint)borderColor.ToArgb();
        actionHandler = action;
        simpleActionHandler = simpleAction;
        eventHandler = pressHandler;
        simpleEventHandler = simplePressHandler;
        // The host must be a Windows Forms Control; otherwise the cast throws
        // InvalidCastException. Later redraw requests cast the same object to ControlHost.
        this.host = (System.Windows.Forms.Control)host;
        this.keyColor = keyColor;
        this.backgroundColor = backgroundColor;
        // Seeds a valid 1x1 size so SetSize compares against real dimensions. For example, a
        // requested 40x20 runs SetWidth(40) then SetHeight(20). A requested 0x10 reaches
        // SetWidth(0), which throws IndexFault, and a requested 1x1 changes nothing.
        this.size = new System.Drawing.Size(1, 1);
        this.SetLocation(location);
        this.SetSize(size);
        // Enabled and visible both start true, so these calls change state only when false is
        // requested.
        this.SetEnabled(enabled);
        SetVisible(visible);
        this.tag = tag;
        this.Resume();
        // Registered only after every setter has succeeded, so a constructor that throws leaves no
        // registry entry.
        Register(this);
        constructing = false;
    }

    /// <summary>
    /// Spins until the lock yields a nonzero token. It then checks for a duplicate, and either
    /// fills the first null slot or grows the table.
    /// </summary>
    private static void Register(Element element) {
        int token = 0;
        Element[] previous = null;
        if (element == null) {
            throw new IndexFault();
        }
        try {
            do {
                registryLock.Enter(ref token);
            } while (token == 0);
            // Registering the same instance a second time throws LimitFault. The catch below
            // absorbs it after releasing the lock, so the method returns without adding the
            // element again.
            for (int j = 0; j < registry.Length; j++) {
                if (object.ReferenceEquals(registry[j], element)) {
                    throw new LimitFault();
                }
            }
            for (int j = 0; j < registry.Length; j++) {
                if (registry[j] == null) {
                    registry[j] = element;
                    registryLock.Exit(token);
                    return;
                }
            }
            // When no slot is free, the table grows by 1024, every entry moves across, the old
            // array is emptied, and the element goes into the first new index. With 1024 full
            // slots, the table becomes 2048 long and the element lands in slot 1024.
            previous = registry;
            registry = new Element[previous.Length + 1024];
            for (int j = 0; j < previous.Length; j++) {
                registry[j] = previous[j];
                previous[j] = null;
            }
            registry[previous.Length] = element;
            for (int j = previous.Length + 1; j < registry.Length; j++) {
                registry[j] = null;
            }
            previous = null;
            registryLock.Exit(token);
        } catch (System.Exception) {
            if (token != 0) {
                registryLock.Exit(token);
            }
        }
    }

    /// <summary>
    /// Does nothing without a source image. Otherwise it highlights the whole image, a rectangle
    /// that passes InvalidateRegion's bounds checks exactly because X plus Width equals the image
    /// width.
    /// </summary>
    internal void UpdateSurfaceSize() {
        if (source == null) {
            return;
        }
        InvalidateRegion(new System.Drawing.Rectangle(0, 0, source.GetWidth(), source.GetHeight()));
    }

    /// <summary>
    /// Moves the highlight to region. A positive region must lie wholly inside the source image, or
    /// IndexFault is thrown. An all-zero region clears the highlight, or returns at once when no
    /// highlight or no image is set. Exactly one zero side throws IndexFault; any other
    /// non-positive size throws LimitFault.
    /// </summary>
    internal void InvalidateRegion(System.Drawing.Rectangle region) {
        int offsetX = 0;
        int offsetY = 0;
        bool changed = false;
        if (region.Width > 0 && region.Height > 0) {
            if (source == null) {
                throw new IndexFault();
            }
            if (region.X < 0 || region.X >= source.GetWidth()) {
                throw new IndexFault();
            }
            if (region.Y < 0 || region.Y >= source.GetHeight()) {
                throw new IndexFault();
            }
            if (region.X + region.Width > source.GetWidth()) {
                throw new IndexFault();
            }
            if (region.Y + region.Height > source.GetHeight()) {
                throw new IndexFault();
            }
        } else {
            if (region.Width == 0 && region.Height != 0) {
                throw new IndexFault();
            }
            if (region.Width != 0 && region.Height == 0) {
                throw new IndexFault();
            }
            if (region.Width == 0 && region.Height == 0) {
                if (highlightRegion.Width == 0) {
                    return;
                }
                if (source == null) {
                    return;
                }
            } else {
                throw new LimitFault();
            }
        }
        // When the region equals the current highlight nothing happens, so a repeated call neither
        // inverts again nor asks for a redraw.
        if (!highlightRegion.Equals(region)) {
            // Each offset is half the size difference between canvas and image, positive when the
            // canvas is larger; the subtraction happens before the shift. A 100-wide canvas with a
            // 60-wide image gives offsetX 20, and a 120-wide image on the same canvas gives -10.
            if (canvas.GetWidth() > source.GetWidth()) {
                offsetX = canvas.GetWidth() - source.GetWidth() >> 1;
            } else {
                offsetX = -(source.GetWidth() - canvas.GetWidth() >> 1);
            }
            if (canvas.GetHeight() > source.GetHeight()) {
                offsetY = canvas.GetHeight() - source.GetHeight() >> 1;
            } else {
                offsetY = -(source.GetHeight() - canvas.GetHeight() >> 1);
            }
            // The previous highlight is inverted before the new region, and any InvertRect failure
            // throws LimitFault. Each changed result can only set needsRedraw, never clear it.
            if (highlightRegion.Width > 0) {
                if (!canvas.InvertRect(highlightRegion.X + offsetX, highlightRegion.Y + offsetY, highlightRegion.Width, highlightRegion.Height, 1, ref changed)) {
                    throw new LimitFault();
                }
                needsRedraw = changed || needsRedraw;
            }
            if (region.Width > 0) {
                if (!canvas.InvertRect(region.X + offsetX, region.Y + offsetY, region.Width, region.Height, 1, ref changed)) {
                    throw new LimitFault();
                }
                needsRedraw = changed || needsRedraw;
            }
            // Stored even when region is empty, which is how the highlight is cleared.
            highlightRegion = region;
            // A redraw is requested only if an inversion changed pixels or an earlier change is
            // still pending.
            if (needsRedraw && suspendCount == 0 && visible && IsHostShown() && !constructing) {
                ((ControlHost)host).RequestRedraw(this, false);
            }
        }
    }

    public void SetForceActivation(bool force) {
        forceActivation = force;
    }

    public string GetTag() {
        return tag;
    }

    public System.Drawing.Point GetLocation() {
        return location;
    }

    /// <summary>
    /// Returns what source.Clone(9) yields rather than the owned buffer itself, or null when no
    /// image is set.
    /// </summary>
    internal PixelBuffer GetSurfaceSnapshot() {
        if (source == null) {
            return null;
        }
        return source.Clone(9);
    }

    public System.Drawing.Size GetSize() {
        return size;
    }

    /// <summary>
    /// Marks a redraw even when the point is unchanged. Like the size setters it passes true to
    /// RequestRedraw, whereas content changes pass false.
    /// </summary>
    public void SetLocation(System.Drawing.Point newLocation) {
        location = newLocation;
        needsRedraw = true;
        if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
            ((ControlHost)host).RequestRedraw(this, true);
        }
    }

    /// <summary>
    /// Acts only on a change. The outer Suspend keeps the inner setters' Resume calls and redraw
    /// checks idle, so the final Resume rebuilds the canvas once for both dimensions.
    /// </summary>
    public void SetSize(System.Drawing.Size newSize) {
        if (newSize.Width != this.GetWidth() || newSize.Height != this.GetHeight()) {
            this.Suspend();
            this.SetWidth(newSize.Width);
            this.SetHeight(newSize.Height);
            this.Resume();
        }
    }

    /// <summary>
    /// Widths below 1 throw IndexFault. When nothing else is suspended, the inner Resume rebuilds
    /// the canvas to the new width, and the host redraw request follows.
    /// </summary>
    public void SetWidth(int width) {
        if (width < 1) {
            throw new IndexFault();
        }
        if (width != size.Width) {
            this.Suspend();
            size = new System.Drawing.Size(width, size.Height);
            needsRedraw = true;
            this.Resume();
            if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
                ((ControlHost)host).RequestRedraw(this, true);
            }
        }
    }

    /// <summary>
    /// Same rules and order as SetWidth, applied to the height.
    /// </summary>
    public void SetHeight(int height) {
        if (height < 1) {
            throw new IndexFault();
        }
        if (height != size.Height) {
            this.Suspend();
            size = new System.Drawing.Size(size.Width, height);
            needsRedraw = true;
            this.Resume();
            if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
                ((ControlHost)host).RequestRedraw(this, true);
            }
        }
    }

    public System.Windows.Forms.Control GetHostControl() {
        return host;
    }

    /// <summary>
    /// Brings the canvas to the element's size. A missing canvas is created empty in the background
    /// color and returned at once, without the image, highlight or border. An existing canvas of
    /// the right size is left untouched.
    /// </summary>
    private void RebuildCanvas() {
        bool changed = false;
        System.Drawing.Rectangle region = new System.Drawing.Rectangle(0, 0, 0, 0);
        if (canvas == null) {
            canvas = Surface.Create(9, this.GetWidth(), this.GetHeight(), backgroundColor);
            return;
        }
        if (canvas.GetWidth() != this.GetWidth() || canvas.GetHeight() != this.GetHeight()) {
            // With an image, the second DrawImage argument is false only when the image covers the
            // element in both dimensions.
            if (source != null) {
                canvas.Reset(9, this.GetWidth(), this.GetHeight(), backgroundColor);
                if (source.GetWidth() >= this.GetWidth() && source.GetHeight() >= this.GetHeight()) {
                    canvas.DrawImage(source, false, keyColor);
                } else {
                    canvas.DrawImage(source, true, keyColor);
                }
                // The highlight is zeroed before calling InvalidateRegion so that the equality
                // check there fails and the saved rectangle is inverted on the fresh canvas alone.
                if (highlightRegion.Width > 0) {
                    region = highlightRegion;
                    highlightRegion = new System.Drawing.Rectangle(0, 0, 0, 0);
                    InvalidateRegion(region);
                }
                needsRedraw = true;
                if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
                    ((ControlHost)host).RequestRedraw(this, false);
                }
                return;
            }
            // Without an image, the reset canvas gets only the border.
            canvas.Reset(9, this.GetWidth(), this.GetHeight(), backgroundColor);
            if (borderWidth > 0) {
                canvas.DrawBorder(0, 0, this.GetWidth(), this.GetHeight(), borderColor, borderWidth, ref changed);
            }
            needsRedraw = true;
            if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
                ((ControlHost)host).RequestRedraw(this, false);
            }
        }
    }

    public int GetWidth() {
        return size.Width;
    }

    public int GetHeight() {
        return size.Height;
    }

    public bool IsVisible() {
        return visible;
    }

    /// <summary>
    /// Acts only when hidden, then follows the shared redraw rule.
    /// </summary>
    public void Show() {
        if (!visible) {
            visible = true;
            needsRedraw = true;
            if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
                ((ControlHost)host).RequestRedraw(this, false);
            }
        }
    }

    public void Hide() {
        if (visible) {
            visible = false;
            needsRedraw = true;
            // Unlike the other setters, this skips the visible test, because the element has just
            // become hidden and the host still has to repaint the area it covered.
            if (suspendCount == 0 && IsHostShown() && !constructing) {
                ((ControlHost)host).RequestRedraw(this, false);
            }
        }
    }

    public void ToggleVisible() {
        if (!visible) {
            Show();
        } else {
            Hide();
        }
    }

    public void SetVisible(bool show) {
        if (show) {
            Show();
        } else {
            Hide();
        }
    }

    /// <summary>
    /// Both host queries cast host back to IHostContainer, the type it was passed in as.
    /// </summary>
    public bool IsHostLoaded() {
        return ((IHostContainer)host).IsHostLoaded();
    }

    public bool IsHostShown() {
        return ((IHostContainer)host).IsHostShown();
    }

    public bool IsEnabled() {
        return enabled;
    }

    /// <summary>
    /// Changing the enabled state marks a redraw just as visibility does, although Render paints
    /// the same canvas either way.
    /// </summary>
    public void Enable() {
        if (!enabled) {
            enabled = true;
            needsRedraw = true;
            if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
                ((ControlHost)host).RequestRedraw(this, false);
            }
        }
    }

    public void Disable() {
        if (enabled) {
            enabled = false;
            needsRedraw = true;
            if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
                ((ControlHost)host).RequestRedraw(this, false);
            }
        }
    }

    public void ToggleEnabled() {
        if (!enabled) {
            Enable();
        } else {
            Disable();
        }
    }

    public void SetEnabled(bool enable) {
        if (enable) {
            Enable();
        } else {
            Disable();
        }
    }

    /// <summary>
    /// Hit test in host coordinates using location and size. Rectangle.Contains excludes the right
    /// and bottom edges, so a 10-wide element at X 5 accepts X 5 through 14.
    /// </summary>
    internal bool ContainsPointActive(System.Drawing.Point p) {
        if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(p)) {
            if (IsVisible() && IsHostShown()) {
                return true;
            }
            return false;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Returns true for any hit on a visible element in a shown host, even when it is disabled,
    /// unloaded or waiting. The click then counts as taken while no handler runs. Returns false in
    /// every other case.
    /// </summary>
    public bool HandleClick(System.Drawing.Point p) {
        bool dispatched = false;
        if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(p)) {
            if (IsVisible() && IsHostShown()) {
                if (IsEnabled() && IsHostLoaded()) {
                    if (waitDepth == 0 || forceActivation) {
                        // The dispatcher is created once, on the first accepted click made with a
                        // host control present; Dispatch then runs before the action handler.
                        if (useClickDispatcher && GetHostControl() != null) {
                            if (dispatcher == null) {
                                dispatcher = ClickDispatcher.Create((IHostContainer)host);
                            }
                        }
                        if (useClickDispatcher) {
                            ClickDispatcher.Dispatch(host, ref dispatched);
                        }
                        // The element-receiving handler is used when present; the constructor
                        // ensures at most one of the two is set.
                        if (actionHandler != null) {
                            actionHandler(this);
                        } else if (simpleActionHandler != null) {
                            simpleActionHandler();
                        }
                    }
                }
                return true;
            }
            return false;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Same hit rules, state rules and return value as HandleClick, without the dispatcher. It
    /// falls back from press handlers to action handlers, so an element with only an action still
    /// responds to presses.
    /// </summary>
    public bool HandlePress(System.Drawing.Point p) {
        if (new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height).Contains(p)) {
            if (IsVisible() && IsHostShown()) {
                if (IsEnabled() && IsHostLoaded()) {
                    if (waitDepth == 0 || forceActivation) {
                        if (eventHandler != null) {
                            eventHandler(this);
                        } else if (simpleEventHandler != null) {
                            simpleEventHandler();
                        } else if (actionHandler != null) {
                            actionHandler(this);
                        } else if (simpleActionHandler != null) {
                            simpleActionHandler();
                        }
                    }
                }
                return true;
            }
            return false;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Runs the action with no hit test and ignores waitDepth. It needs the element enabled, the
    /// host loaded and the element visible. Returns true when those hold, even if no handler is
    /// set.
    /// </summary>
    internal bool TryInvokeAction() {
        if (IsEnabled() && IsHostLoaded()) {
            if (IsVisible()) {
                if (actionHandler != null) {
                    actionHandler(this);
                } else if (simpleActionHandler != null) {
                    simpleActionHandler();
                }
                return true;
            }
            return false;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Same as TryInvokeAction, except that visibility is not required.
    /// </summary>
    internal bool TryInvokeDefaultAction() {
        if (IsEnabled() && IsHostLoaded()) {
            if (actionHandler != null) {
                actionHandler(this);
            } else if (simpleActionHandler != null) {
                simpleActionHandler();
            }
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Runs whichever action handler is set, with no state checks at all.
    /// </summary>
    internal void InvokeAction() {
        if (actionHandler != null) {
            actionHandler(this);
        } else if (simpleActionHandler != null) {
            simpleActionHandler();
        }
    }

    /// <summary>
    /// Skips work when suspended, hidden, with the host not shown, or when the clip misses the
    /// element's bounds in host coordinates.
    /// </summary>
    public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        if (suspendCount == 0 && IsVisible() && IsHostShown()) {
            if (clip.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(location.X, location.Y), size))) {
                this.Render(graphics, clip);
            }
        }
    }

    /// <summary>
    /// Clears needsRedraw, builds the canvas on first use and paints it at the element's location.
    /// A null Graphics still clears the flag and builds the canvas. The clip is not applied further
    /// here.
    /// </summary>
    private void Render(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        if (suspendCount == 0 && IsVisible() && IsHostShown()) {
            needsRedraw = false;
            if (canvas == null) {
                RebuildCanvas();
            }
            if (graphics != null) {
                canvas.Paint(graphics, this.GetLocation().X, this.GetLocation().Y);
            }
        }
    }

    /// <summary>
    /// Keeps the current key color. Null removes any image. A buffer whose content equals the
    /// current image returns without work. Otherwise a clone goes to ReplaceSurface, so the
    /// caller's own buffer is never stored or disposed.
    /// </summary>
    internal void SetSurface(PixelBuffer buffer) {
        if (buffer == null) {
            if (source != null) {
                ReplaceSurface(null, keyColor);
            }
            return;
        }
        if (source != null) {
            if (source.ContentEquals(buffer)) {
                return;
            }
            highlightRegion = new System.Drawing.Rectangle(0, 0, 0, 0);
            ReplaceSurface(buffer.Clone(9), keyColor);
        } else {
            ReplaceSurface(buffer.Clone(9), keyColor);
        }
    }

    /// <summary>
    /// Like SetSurface, but also applies color. Null with no image only stores the color for a
    /// later image. Same content with a new color rewrites pixels in place through ReplaceColor
    /// over the image's extent, instead of redrawing.
    /// </summary>
    internal void SetSurfaceWithColor(PixelBuffer buffer, uint color) {
        bool changed = false;
        if (buffer == null) {
            if (source != null) {
                ReplaceSurface(null, color);
                return;
            }
            keyColor = color;
            return;
        }
        if (source != null) {
            if (source.ContentEquals(buffer)) {
                if (keyColor == color) {
                    return;
                }
                if (!canvas.ReplaceColor(source.GetWidth(), source.GetHeight(), color, ref changed)) {
                    throw new LimitFault();
                }
                keyColor = color;
                needsRedraw = changed || needsRedraw;
                if (needsRedraw && suspendCount == 0 && visible && IsHostShown() && !constructing) {
                    ((ControlHost)host).RequestRedraw(this, false);
                }
                return;
            }
            ReplaceSurface(buffer.Clone(9), color);
        } else {
            ReplaceSurface(buffer.Clone(9), color);
        }
    }

    /// <summary>
    /// Passes the caller's buffer straight to ReplaceSurface, so ownership moves to the element.
    /// The buffer is either kept as the source or disposed when its content matches the current
    /// image.
    /// </summary>
    internal void SetSurfaceKeepColor(PixelBuffer buffer) {
        ReplaceSurface(buffer, keyColor);
    }

    /// <summary>
    /// Main image path. It takes ownership of buffer and makes sure a canvas exists. It then
    /// recolors in place, swaps images, sets a first image or removes the image, and applies the
    /// shared redraw rule at the end.
    /// </summary>
    internal void ReplaceSurface(PixelBuffer buffer, uint color) {
        int width = 0;
        int height = 0;
        bool changed = false;
        if (canvas == null) {
            RebuildCanvas();
        }
        if (source != null) {
            if (buffer != null) {
                // For identical content, the incoming buffer is disposed and only the key color
                // can change, through ReplaceColor, keeping the existing pixels.
                if (source.ContentEquals(buffer)) {
                    buffer.Dispose();
                    buffer = null;
                    if (keyColor == color) {
                        return;
                    }
                    if (!canvas.ReplaceColor(source.GetWidth(), source.GetHeight(), color, ref changed)) {
                        throw new LimitFault();
                    }
                    keyColor = color;
                    needsRedraw = changed || needsRedraw;
                    if (needsRedraw && suspendCount == 0 && visible && IsHostShown() && !constructing) {
                        ((ControlHost)host).RequestRedraw(this, false);
                    }
                    return;
                }
            }
            // When replacing or removing an image, the old image's size, capped at the canvas
            // size, is kept in width and height before disposal. A 300x50 image on a 200x80 canvas
            // gives 200 and 50.
            highlightRegion = new System.Drawing.Rectangle(0, 0, 0, 0);
            width = source.GetWidth();
            height = source.GetHeight();
            if (width > canvas.GetWidth()) {
                width = canvas.GetWidth();
            }
            if (height > canvas.GetHeight()) {
                height = canvas.GetHeight();
            }
            source.Dispose();
            source = null;
        } else {
            // With no old image and no new one, only the key color is stored.
            if (buffer == null) {
                keyColor = color;
                return;
            }
            // A zero width records that there was no previous image.
            width = 0;
            height = 0;
        }
        if (buffer != null) {
            source = buffer;
            // Swap rules: a full redraw with the false flag when the new image covers the element.
            // A partial draw limited to the old extents when the key color is unchanged. Otherwise
            // a full draw with the true flag and the new color.
            if (width != 0) {
                if (source.GetWidth() >= this.GetWidth() && source.GetHeight() >= this.GetHeight()) {
                    keyColor = color;
                    canvas.DrawImage(source, false, keyColor);
                } else if (color == keyColor) {
                    canvas.DrawImagePartial(source, keyColor, width, height);
                } else {
                    keyColor = color;
                    canvas.DrawImage(source, true, keyColor);
                }
                needsRedraw = true;
                if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
                    ((ControlHost)host).RequestRedraw(this, false);
                }
                return;
            }
            // First image: when the key and background colors match both before and after the
            // update, the border is drawn and the image uses the false flag. Any other combination
            // draws with the true flag. In every case keyColor takes color.
            if (keyColor == backgroundColor) {
                keyColor = color;
                if (keyColor == backgroundColor) {
                    if (borderWidth > 0) {
                        canvas.DrawBorder(0, 0, this.GetWidth(), this.GetHeight(), borderColor, borderWidth, ref changed);
                    }
                    canvas.DrawImage(source, false, keyColor);
                } else {
                    canvas.DrawImage(source, true, keyColor);
                }
            } else {
                keyColor = color;
                canvas.DrawImage(source, true, keyColor);
            }
            needsRedraw = true;
            if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
                ((ControlHost)host).RequestRedraw(this, false);
            }
            return;
        }
        // Removal: when the colors match both before and after, only the old image's area is
        // cleared, with the false flag. Otherwise the whole element is cleared with the true flag.
        // The border is then redrawn.
        if (backgroundColor == keyColor) {
            keyColor = color;
            if (backgroundColor == keyColor) {
                canvas.Clear(width, height, false, backgroundColor);
            } else {
                canvas.Clear(this.GetWidth(), this.GetHeight(), true, backgroundColor);
            }
        } else {
            keyColor = color;
            canvas.Clear(this.GetWidth(), this.GetHeight(), true, backgroundColor);
        }
        if (borderWidth > 0) {
            canvas.DrawBorder(0, 0, this.GetWidth(), this.GetHeight(), borderColor, borderWidth, ref changed);
        }
        needsRedraw = true;
        if (suspendCount == 0 && visible && IsHostShown() && !constructing) {
            ((ControlHost)host).RequestRedraw(this, false);
        }
    }

    internal bool HasSurface() {
        if (source != null) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Calls nest, and each one must be matched by a Resume.
    /// </summary>
    public void Suspend() {
        suspendCount++;
    }

    /// <summary>
    /// Going below zero throws LimitFault. At zero, with a pending change and construction
    /// finished, a missing or wrongly sized canvas is rebuilt; otherwise the host is asked to
    /// redraw when visible.
    /// </summary>
    public void Resume() {
        suspendCount--;
        if (suspendCount < 0) {
            throw new LimitFault();
        }
        if (suspendCount == 0 && needsRedraw && !constructing) {
            if (canvas == null || canvas.GetWidth() != this.GetWidth() || canvas.GetHeight() != this.GetHeight()) {
                RebuildCanvas();
            } else if (visible && IsHostShown()) {
                ((ControlHost)host).RequestRedraw(this, false);
            }
        }
    }

    /// <summary>
    /// An element cannot hold children, so attaching always throws LimitFault.
    /// </summary>
    public void Attach(IHostContainer child) {
        throw new LimitFault();
    }

    public void SetBackground(System.Drawing.Color color) {
    }

    public int GetSuspendCount() {
        return suspendCount;
    }

    /// <summary>
    /// True only when the location is exactly (0, 0).
    /// </summary>
    public bool IsAtOrigin() {
        System.Drawing.Point current = this.GetLocation();
        if (current.X == 0) {
            if (this.GetLocation().Y == 0) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same test: true only when the location is exactly (0, 0).
    /// </summary>
    public bool IsAtOriginCheck() {
        System.Drawing.Point current = this.GetLocation();
        if (current.X == 0) {
            if (this.GetLocation().Y == 0) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only the outermost call saves the current cursor and swaps in the blank cursor; nested calls
    /// only deepen the count.
    /// </summary>
    public void BeginWait() {
        waitDepth++;
        if (waitDepth == 1) {
            savedCursor = cursor;
            cursor = ProgramHost.BlankCursor;
        }
    }

    /// <summary>
    /// Unbalanced calls throw LimitFault once the depth goes negative. The saved cursor returns
    /// only when the last level ends.
    /// </summary>
    public void EndWait() {
        waitDepth--;
        if (waitDepth < 0) {
            throw new LimitFault();
        }
        if (waitDepth == 0) {
            cursor = savedCursor;
        }
    }

    /// <summary>
    /// Reports the saved cursor during a wait, so callers never see the blank one.
    /// </summary>
    public System.Windows.Forms.Cursor GetCursor() {
        if (object.ReferenceEquals(cursor, ProgramHost.BlankCursor)) {
            return savedCursor;
        } else {
            return cursor;
        }
    }

    /// <summary>
    /// Null and the blank cursor throw IndexFault. During a wait, the new cursor is stored as the
    /// saved one and appears when the wait ends.
    /// </summary>
    public void SetCursor(System.Windows.Forms.Cursor newCursor) {
        if (object.ReferenceEquals(newCursor, null)) {
            throw new IndexFault();
        }
        if (object.ReferenceEquals(newCursor, ProgramHost.BlankCursor)) {
            throw new IndexFault();
        }
        if (object.ReferenceEquals(cursor, ProgramHost.BlankCursor)) {
            savedCursor = newCursor;
        } else {
            cursor = newCursor;
        }
    }

    /// <summary>
    /// A nonzero result means click and press handlers are blocked unless forceActivation is set.
    /// </summary>
    public int GetWaitDepth() {
        return waitDepth;
    }
}
