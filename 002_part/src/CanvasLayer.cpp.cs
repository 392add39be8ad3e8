/// <summary>
/// Draws a picture layer inside a host control and passes clicks on it to an optional handler. A
/// source image is fit to the layer size in a scaled buffer, which is copied into a surface bitmap
/// of exactly the layer size, and a one-pixel column on that surface marks the current position out
/// of positionCount positions. Changes to location, size, image or state mark the layer dirty and,
/// unless Show calls are pending, call SetHitTarget on the host; the matching Arrange applies
/// deferred work and rebuilds the surface when its size no longer fits. The constructor adds each
/// layer to a static registry behind a spin-acquired lock, and Update/Repaint pairs swap in a wait
/// cursor and can hold back the handler.
/// </summary>
internal sealed class CheckControl : ControlBase, IPointerTarget, IControlElement
{
    public const uint ZeroId = 0u;
    /// <summary>
    /// Number of positions spread across the scaled image width; set by SetImageInternal and zero
    /// while no image is loaded.
    /// </summary>
    private uint positionCount;
    /// <summary>
    /// Current position, or -1 for a moment while the marker is rebuilt after a resize or an image
    /// change.
    /// </summary>
    private int positionIndex;
    /// <summary>
    /// Column in scaled coordinates, before the centring offset, where the marker was last drawn;
    /// -1 means no marker is on the surface.
    /// </summary>
    private int markerX;
    /// <summary>
    /// Owning panel, looked up lazily by IsHit the first time it routes a click.
    /// </summary>
    private CollapsiblePanel dispatcher;
    /// <summary>
    /// Set by every state change and cleared only in Render, so Arrange acts only while something
    /// is still unpainted.
    /// </summary>
    private bool dirty;
    private int borderWidth;
    private bool allowWhileLocked;
    /// <summary>
    /// Nesting depth of Update calls; while it is above zero, IsHit and IsOver skip the handler
    /// unless allowWhileLocked is set.
    /// </summary>
    private int lockCount;
    private ActionHandler handler;
    /// <summary>
    /// source is the owned image; scaled is source fit to the layer size and may be the same object
    /// as source; spareScaled keeps a separate scaled buffer for reuse while source itself serves
    /// as scaled.
    /// </summary>
    private PixelBuffer source;
    private PixelBuffer scaled;
    private PixelBuffer spareScaled;
    /// <summary>
    /// Bitmap of exactly Width x Height that Render paints; null until UpdateSurface first runs.
    /// </summary>
    private PooledBitmap surface;
    private uint layerId;
    private System.Windows.Forms.Control host;
    /// <summary>
    /// Show nesting depth; while it is above zero, changes are only recorded.
    /// </summary>
    private int suspendCount;
    /// <summary>
    /// Guards registry; Register spins on TryEnter until it gets a nonzero token and hands that
    /// token back to Exit.
    /// </summary>
    private static CriticalLock registryLock;
    /// <summary>
    /// Holds every registered layer; free slots are null and the array only grows, in steps of
    /// 1024.
    /// </summary>
    private static CheckControl[] registry;

    //  Methods

    static CheckControl()
    {
        registryLock = new CriticalLock();
        // Starts with 1024 empty slots; Register extends the array when all of them are taken.
        registry = new CheckControl[1024];
        for (int index = 0; index < registry.Length; index++)
        {
            registry[index] = null;
        }
    }

    /// <summary>
    /// Each call passes the layer that was clicked or invoked.
    /// </summary>
    public delegate void ActionHandler(CheckControl layer);

    internal static CheckControl Create(IControlElement container, uint id, System.Drawing.Point origin, System.Drawing.Size size)
    {
        // Defaults: no handler, enabled and visible, no border, silver background, aspect kept,
        // clicks routed through the owning panel.
        return CreateAndRegister(container, id, origin, size, null, true, true, 0, System.Drawing.Color.Silver, true, true);
    }

    internal static CheckControl CreateWithCallback(IControlElement container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback)
    {
        return CreateAndRegister(container, id, origin, size, callback, true, true, 0, System.Drawing.Color.Silver, true, true);
    }

    internal static CheckControl CreateWithCallbackFlag(IControlElement container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled)
    {
        return CreateAndRegister(container, id, origin, size, callback, enabled, true, 0, System.Drawing.Color.Silver, true, true);
    }
    internal static CheckControl CreateWithVisibility(IControlElement container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible)
    {
        return CreateAndRegister(container, id, origin, size, callback, enabled, visible, 0, System.Drawing.Color.Silver, true, true);
    }
    internal static CheckControl CreateWithZOrder(IControlElement container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible, int border)
    {
        return CreateAndRegister(container, id, origin, size, callback, enabled, visible, border, System.Drawing.Color.Silver, true, true);
    }
    internal static CheckControl CreateWithColor(IControlElement container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible, int border, System.Drawing.Color backColor, bool keepAspect)
    {
        return CreateAndRegister(container, id, origin, size, callback, enabled, visible, border, backColor, keepAspect, true);
    }

    internal static CheckControl CreateAndRegister(IControlElement container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible, int border, System.Drawing.Color backColor, bool keepAspect, bool dispatchClicks)
    {
        CheckControl layer = null;
        // A null container is rejected before any layer is built, so nothing reaches the registry.
        if (container == null)
        {
            throw new InvalidArgumentException();
        }
        layer = new CheckControl(container, id, origin, size, callback, enabled, visible, border, backColor, keepAspect, dispatchClicks);
        // The constructor has already registered the layer, so it is in the registry before the
        // container receives it.
        container.SetParent(layer);
        return layer;
    }

    /// <summary>
    /// These initializers run before the constructor body, which then overwrites each one from its
    /// arguments except savedCursor, cursor and constructing.
    /// </summary>
    private bool dispatchClicks = true;

    private bool ignoreAspect = true;

    private uint backColor = (uint)(System.Drawing.Color.Silver.ToArgb());

    /// <summary>
    /// savedCursor holds the cursor to restore while Update has put the wait cursor into cursor.
    /// </summary>
    private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;

    private System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursors.Default;

    private bool constructing = true;

    private bool visible = true;

    private System.Drawing.Size size = new System.Drawing.Size();

    private bool enabled = true;

    private System.Drawing.Point origin = new System.Drawing.Point();

    //  Constructors

    private CheckControl(IControlElement container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible, int border, System.Drawing.Color backColor, bool keepAspect, bool dispatchClicks)
    {
        // The border is checked before Show, so a negative value throws without leaving a
        // suspension open.
        if (border < 0)
        {
            throw new InvalidArgumentException();
        }
        // Setters run under Show and while constructing is true, so they never invalidate the
        // host during setup. The size is seeded to 1x1 so that SetSize sees a change for any valid
        // size.
        Show();
        ignoreAspect = !keepAspect;
        this.dispatchClicks = dispatchClicks;
        borderWidth = border;
        this.backColor = (uint)(backColor.ToArgb());
        handler = callback;
        // The cast through object throws InvalidCastException if the container is not a Windows
        // Forms Control.
        host = (System.Windows.Forms.Control)(object)container;
        layerId = id;
        this.size = new System.Drawing.Size(1, 1);
        SetLocation(origin);
        SetSize(size);
        // SetVisible stores into enabled and SetEnabled into visible, so each argument lands in
        // the field of its own name.
        SetVisible(enabled);
        SetEnabled(visible);
        // Balances the Show above; because constructing is still true it builds no surface, so the
        // surface is first made by SetImageInternal or by the first Arrange after construction,
        // since dirty is still set.
        Arrange();
        Register(this);

        // Cleared last, so setters called during construction never call SetHitTarget on the host.
        constructing = false;
    }

    //  Static methods

    private static void Register(CheckControl layer)
    {
        int token = 0;
        CheckControl[] old = null;
        if (layer == null)
        {
            throw new InvalidArgumentException();
        }
        try
        {
            do
            {
                // Spins until the lock hands out a nonzero token; there is no back-off or timeout.
                registryLock.TryEnter(ref token);
            }
            while (token == 0);

            // A layer already present throws; the catch below releases the lock and does not
            // rethrow, so a repeated registration returns quietly.
            for (int index = 0; index < registry.Length; index++)
            {
                if ((object)registry[index] == (object)layer)
                {
                    throw new InvalidStateException();
                }
            }
            for (int index = 0; index < registry.Length; index++)
            {
                if (registry[index] == null)
                {
                    registry[index] = layer;
                    registryLock.Exit(token);

                    return;
                }
            }
            // Full registry: 1024 taken slots become 2048, with the new layer at index 1024 and
            // slots 1025 to 2047 null.
            old = registry;
            registry = new CheckControl[old.Length + 1024];

            for (int index = 0; index < old.Length; index++)
            {
                registry[index] = old[index];
                old[index] = null;
            }
            registry[old.Length] = layer;

            for (int index = old.Length + 1; index < registry.Length; index++)
            {
                registry[index] = null;
            }
            old = null;
            registryLock.Exit(token);
        }
        catch (System.Exception)
        {
            // Any exception, the duplicate check included, ends here without being rethrown; the
            // lock is released only if a token was obtained.
            if (token != 0)
            {
                registryLock.Exit(token);
            }
        }
    }

    //  Instance methods

    public void SetAllowWhileLocked(bool allow)
    {
        // When true, IsHit and IsOver still call the handler while Update has raised lockCount.
        allowWhileLocked = allow;
    }

    internal PixelBuffer CloneSurface()
    {
        // Reads from the source image, not from the drawn surface, and returns null when no image
        // is set.
        if (source == null)
        {
            return null;
        }
        return source.Desaturate(9u);
    }

    public System.Drawing.Point Location()
    {
        return origin;
    }

    public System.Drawing.Size ElementSize()
    {
        return size;
    }

    public void SetLocation(System.Drawing.Point value)
    {
        // The value is stored and marked dirty even when unchanged; the host hears of it at once
        // only outside Show, while visible, with an active host and after construction.
        origin = value;
        dirty = true;
        if (suspendCount == 0 && visible)
        {
            if (IsActive())
            {
                if (!constructing)
                {
                    (host as IClickable).SetHitTarget(this, true);
                }
            }
        }
    }

    /// <summary>
    /// Width and height are changed under one Show, so a resize rebuilds the surface once
    /// instead of twice.
    /// </summary>
    public void SetSize(System.Drawing.Size value)
    {
        if (value.Width != Width() || value.Height != Height())
        {
            Show();
            // SetLeft sets the width and SetTop the height; inside this Show, neither one's own
            // Arrange nor its SetHitTarget check takes effect, so only the Arrange below rebuilds
            // the surface.
            SetLeft(value.Width);
            SetTop(value.Height);
            Arrange();
        }
    }

    public void SetLeft(int width)
    {
        // Zero or negative widths throw; an unchanged width does nothing.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (width != size.Width)
        {
            Show();
            size = new System.Drawing.Size(width, size.Height);
            dirty = true;
            // Called on its own, this Arrange rebuilds the surface for the new width before the
            // host gets SetHitTarget(this, true).
            Arrange();
            if (suspendCount == 0 && visible)
            {
                if (IsActive())
                {
                    if (!constructing)
                    {
                        (host as IClickable).SetHitTarget(this, true);
                    }
                }
            }
        }
    }

    public void SetTop(int height)
    {
        // Same rules as SetLeft, applied to the height.
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height != size.Height)
        {
            Show();
            size = new System.Drawing.Size(size.Width, height);
            dirty = true;
            Arrange();
            if (suspendCount == 0 && visible)
            {
                if (IsActive())
                {
                    if (!constructing)
                    {
                        (host as IClickable).SetHitTarget(this, true);
                    }
                }
            }
        }
    }

    public System.Windows.Forms.Control GetHostControl()
    {
        return host;
    }

    internal void SetCurrentUnit(int index)
    {
        int offsetX = 0;
        int offsetY = 0;
        bool changed = false;
        int newMarkerX = 0;
        // Needs an image and an index from 0 to positionCount - 1; the current index returns at
        // once.
        if (source == null)
        {
            throw new InvalidArgumentException();
        }
        if (index < 0)
        {
            throw new InvalidArgumentException();
        }
        if (index > (positionCount - 1u))
        {
            throw new InvalidArgumentException();
        }
        if (index == positionIndex)
        {
            return;
        }
        // Stored before the column check, so an index that maps to the same column still becomes
        // current.
        positionIndex = index;
        // Index to column is index * scaledWidth / positionCount, truncated: with a scaled width
        // of 200 and 400 positions, indices 150 and 151 both give 75, so the second returns below
        // without drawing.
        newMarkerX = (int)((positionIndex * (double)scaled.GetOriginX()) / positionCount);
        if (markerX == newMarkerX)
        {
            return;
        }
        // Centres scaled on the surface: a 100-wide surface and an 80-wide scaled give offsetX 10;
        // an 80-wide surface and a 100-wide scaled give -10.
        if (surface.GetOriginX() > scaled.GetOriginX())
        {
            offsetX = (surface.GetOriginX() - scaled.GetOriginX()) >> 1;
        }
        else
        {
            offsetX = -((scaled.GetOriginX() - surface.GetOriginX()) >> 1);
        }
        if (surface.GetOriginY() > scaled.GetOriginY())
        {
            offsetY = (surface.GetOriginY() - scaled.GetOriginY()) >> 1;
        }
        else
        {
            offsetY = -((scaled.GetOriginY() - surface.GetOriginY()) >> 1);
        }
        // The old column is passed first, skipped when markerX is -1, then the new one; each call
        // is one pixel wide over the scaled height, and a false return throws.
        if (markerX >= 0)
        {
            if (!surface.TryInvokeFiveIntsRefBool(markerX + offsetX, offsetY, 1, scaled.GetOriginY(), 1, ref changed))
            {
                throw new InvalidStateException();
            }
            dirty |= changed;
        }
        if (!surface.TryInvokeFiveIntsRefBool(newMarkerX + offsetX, offsetY, 1, scaled.GetOriginY(), 1, ref changed))
        {
            throw new InvalidStateException();
        }
        dirty |= changed;
        markerX = newMarkerX;
        // Asks for a repaint when dirty, which counts these column calls and any earlier unpainted
        // change, provided the layer is not suspended, is visible, has an active host and is
        // built.
        if (dirty && suspendCount == 0 && visible)
        {
            if (IsActive())
            {
                if (!constructing)
                {
                    (host as IClickable).SetHitTarget(this, false);
                }
            }
        }
    }

    private void UpdateSurface()
    {
        int fitWidth = 0;
        int fitHeight = 0;
        bool changed = false;
        int index = 0;
        // The first call only allocates a blank surface of the layer size and returns; image,
        // border and marker come from a later call or from SetImageInternal.
        if (surface == null)
        {
            surface = PooledBitmap.CreateWithFormat(9u, Width(), Height(), layerId);

            return;
        }
        // Nothing happens when the surface already matches Width x Height.
        if (surface.GetOriginX() != Width() || surface.GetOriginY() != Height())
        {
            if (source != null)
            {
                surface.ResizeAndFill(9u, Width(), Height(), layerId);
                // fitWidth and fitHeight are the size scaled must take for this layer size,
                // honouring ignoreAspect; a false return throws.
                if (!source.TryDispatchIntRefPair(Width(), Height(), ref fitWidth, ref fitHeight, ignoreAspect))
                {
                    throw new InvalidStateException();
                }
                // scaled is its own buffer. If the fit now equals the source size, source is used
                // directly and the buffer is parked in spareScaled; otherwise source is stamped
                // into scaled at the new fit.
                if ((object)scaled != (object)source)
                {
                    if (fitWidth != scaled.GetOriginX() || fitHeight != scaled.GetOriginY())
                    {
                        if (fitWidth == source.GetOriginX() && fitHeight == source.GetOriginY())
                        {
                            spareScaled = scaled;
                            scaled = source;
                        }
                        else
                        {
                            if (!source.StampMasked(9u, (object)scaled as PooledBitmap, fitWidth, fitHeight))
                            {
                                throw new InvalidStateException();
                            }
                        }
                    }
                    // The flag passed to ResizeFrom is false only when scaled has exactly the
                    // layer size.
                    if (scaled.GetOriginX() == Width() && scaled.GetOriginY() == Height())
                    {
                        surface.ResizeFrom(scaled, false, layerId);
                    }
                    else
                    {
                        surface.ResizeFrom(scaled, true, layerId);
                    }
                    dirty = true;
                    // Resetting positionIndex to -1 forces the marker to be redrawn on the resized
                    // surface. Without it, SetCurrentUnit would return early because the index is
                    // unchanged. markerX is -1 too, since the redraw wiped the old marker.
                    index = positionIndex;
                    positionIndex = -1;
                    markerX = -1;
                    SetCurrentUnit(index);
                }
                else
                {
                    // scaled is source itself. A different fit reuses spareScaled when present,
                    // stamping into it, or else builds a new buffer with Contrast; a null result
                    // throws.
                    if (fitWidth != source.GetOriginX() || fitHeight != source.GetOriginY())
                    {
                        if (spareScaled != null)
                        {
                            scaled = spareScaled;
                            spareScaled = null;
                            if (!source.StampMasked(9u, (object)scaled as PooledBitmap, fitWidth, fitHeight))
                            {
                                throw new InvalidStateException();
                            }
                        }
                        else
                        {
                            scaled = source.Contrast(9u, fitWidth, fitHeight);
                            if (scaled == null)
                            {
                                throw new InvalidStateException();
                            }
                        }
                    }
                    if (scaled.GetOriginX() == Width() && scaled.GetOriginY() == Height())
                    {
                        surface.ResizeFrom(scaled, false, layerId);
                    }
                    else
                    {
                        surface.ResizeFrom(scaled, true, layerId);
                    }
                    // Same marker reset as in the branch above.
                    dirty = true;
                    index = positionIndex;
                    positionIndex = -1;
                    markerX = -1;
                    SetCurrentUnit(index);
                }
            }
            else
            {
                // No image: the surface is resized, framed in backColor when borderWidth is
                // positive, and a repaint is requested.
                surface.ResizeAndFill(9u, Width(), Height(), layerId);
                if (borderWidth > 0)
                {
                    surface.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), backColor, borderWidth, ref changed);
                }
                dirty = true;
                if (suspendCount == 0 && visible)
                {
                    if (IsActive())
                    {
                        if (!constructing)
                        {
                            (host as IClickable).SetHitTarget(this, false);
                        }
                    }
                }
            }
        }
    }

    public int Width()
    {
        return size.Width;
    }

    public int Height()
    {
        return size.Height;
    }

    public bool IsPressed()
    {
        // Reports the visible field, which hit tests and drawing require.
        return visible;
    }

    public void Deactivate()
    {
        // Sets visible to true; only an actual change marks the layer dirty and asks the host to
        // repaint.
        if (!visible)
        {
            visible = true;
            dirty = true;
            if (suspendCount == 0 && visible)
            {
                if (IsActive())
                {
                    if (!constructing)
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }
            }
        }
    }

    public void Reset()
    {
        if (visible)
        {
            visible = false;
            dirty = true;
            // visible is not tested here because it was just cleared, so the change still reaches
            // the host.
            if (suspendCount == 0)
            {
                if (IsActive())
                {
                    if (!constructing)
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }
            }
        }
    }

    public void Activate()
    {
        // Toggles visible: hidden becomes shown and shown becomes hidden.
        if (!visible)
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
        // Writes visible through Deactivate for true and Reset for false.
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
        // Enabled and active state come from the host, not from this layer's own fields.
        return (host as IControlElement).IsEnabled();
    }

    public bool IsActive()
    {
        return (host as IControlElement).IsActive();
    }

    public bool IsDragging()
    {
        // Reports the enabled field, which decides whether clicks reach the handler.
        return enabled;
    }

    public void BeginDrag()
    {
        // Sets enabled to true; as with the other setters, only a change marks the layer dirty.
        if (!enabled)
        {
            enabled = true;
            dirty = true;
            if (suspendCount == 0 && visible)
            {
                if (IsActive())
                {
                    if (!constructing)
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }
            }
        }
    }

    public void EndDrag()
    {
        if (enabled)
        {
            enabled = false;
            dirty = true;
            if (suspendCount == 0 && visible)
            {
                if (IsActive())
                {
                    if (!constructing)
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }
            }
        }
    }

    public void Collapse()
    {
        // Toggles enabled.
        if (!enabled)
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
        // Writes enabled, not visible, through BeginDrag and EndDrag.
        if (value)
        {
            BeginDrag();
        }
        else
        {
            EndDrag();
        }
    }

    internal bool ContainsPoint(System.Drawing.Point point)
    {
        // Rectangle.Contains includes the left and top edges but not the right and bottom: with
        // origin (10,10) and size 20x20, (10,10) is inside and (30,30) is not. Only visibility and
        // host activity matter here.
        if (new System.Drawing.Rectangle(origin.X, origin.Y, size.Width, size.Height).Contains(point))
        {
            if (IsPressed() && IsActive())
            {
                return true;
            }

            return false;
        }

        return false;
    }

    public bool IsHit(System.Drawing.Point point)
    {
        bool handled = false;

        // Any visible hit on an active host returns true, whether or not the handler runs; the
        // handler also needs enabled, an enabled host, and lockCount zero unless allowWhileLocked
        // is set.
        if (new System.Drawing.Rectangle(origin.X, origin.Y, size.Width, size.Height).Contains(point))
        {
            if (IsPressed() && IsActive())
            {
                if (IsDragging() && IsEnabled())
                {
                    if (lockCount == 0 || allowWhileLocked)
                    {
                        // The owning panel is looked up once and cached; RouteActivation runs
                        // before the handler on every routed click.
                        if (dispatchClicks && GetHostControl() != null && dispatcher == null)
                        {
                            dispatcher = CollapsiblePanel.FindOwningPanel((IControlElement)(object)host);
                        }
                        if (dispatchClicks)
                        {
                            CollapsiblePanel.RouteActivation(host, ref handled);
                        }
                        if (handler != null)
                        {
                            handler((CheckControl)this);
                        }
                    }
                }
                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Same tests and return value as IsHit, but nothing is routed through CollapsiblePanel; only
    /// the handler runs.
    /// </summary>
    public bool IsOver(System.Drawing.Point point)
    {
        if (new System.Drawing.Rectangle(origin.X, origin.Y, size.Width, size.Height).Contains(point))
        {
            if (IsPressed() && IsActive())
            {
                if (IsDragging() && IsEnabled())
                {
                    if (lockCount == 0 || allowWhileLocked)
                    {
                        if (handler != null)
                        {
                            handler((CheckControl)this);
                        }
                    }
                }
                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Unlike IsHit, this ignores both the position and lockCount.
    /// </summary>
    internal bool TryActivate()
    {
        // Host activity is not checked either; the result is true whenever enabled, the host is
        // enabled and the layer is visible, even with no handler.
        if (IsDragging() && IsEnabled())
        {
            if (IsPressed())
            {
                if (handler != null)
                {
                    handler((CheckControl)this);
                }
                return true;
            }

            return false;
        }

        return false;
    }

    internal bool TryInvoke()
    {
        // The visibility test is dropped as well; only enabled and the host's enabled state
        // decide.
        if (IsDragging() && IsEnabled())
        {
            if (handler != null)
            {
                handler((CheckControl)this);
            }
            return true;
        }

        return false;
    }

    internal void InvokeHandler()
    {
        // Calls the handler with no state checks at all.
        if (handler != null)
        {
            handler((CheckControl)this);
        }
    }

    public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
    {
        // Skipped while suspended, hidden or with an inactive host, and when the clip misses the
        // layer bounds.
        if (suspendCount == 0 && IsPressed() && IsActive())
        {
            if (clip.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(origin.X, origin.Y), size)))
            {
                Render(graphics, clip);
            }
        }
    }

    private void Render(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
    {
        if (suspendCount == 0 && IsPressed() && IsActive())
        {
            // dirty is cleared even when graphics is null, so the next Arrange with no new change
            // does nothing.
            dirty = false;
            if (graphics != null)
            {
                // Paints the whole surface at the layer origin; the clip only feeds the
                // intersection test in Draw.
                surface.PaintTo(graphics, Location().X, Location().Y);
            }
        }
    }

    internal void SetImage(PixelBuffer buffer, uint count, int index)
    {
        // A null buffer clears the image only when one is set.
        if (buffer == null)
        {
            if (source != null)
            {
                SetImageInternal(null, count, index);
            }
        }
        else
        {
            if (source != null)
            {
                // A buffer compatible with the current source is ignored, together with its count
                // and index; otherwise the layer stores the result of buffer.Desaturate(9u), never
                // the caller's buffer.
                if (!source.IsCompatibleWith(buffer))
                {
                    SetImageInternal(buffer.Desaturate(9u), count, index);
                }
            }
            else
            {
                SetImageInternal(buffer.Desaturate(9u), count, index);
            }
        }
    }

    internal void SetImageInternal(PixelBuffer buffer, uint count, int index)
    {
        int oldWidth = 0;
        int oldHeight = 0;
        int fitWidth = 0;
        int fitHeight = 0;
        bool changed = false;
        // With an image, count must be at least the buffer width and index must lie in 0 to count
        // - 1; a 300-wide buffer needs count >= 300.
        if (buffer != null)
        {
            if (count < buffer.GetOriginX())
            {
                throw new InvalidArgumentException();
            }
            if (index > (count - 1u))
            {
                throw new InvalidArgumentException();
            }
            if (index < 0)
            {
                throw new InvalidArgumentException();
            }
        }
        // The surface has to exist before anything is drawn into it.
        if (surface == null)
        {
            UpdateSurface();
        }
        if (source != null)
        {
            // The buffer is owned once passed in: a compatible one is disposed here and nothing
            // else changes.
            if (buffer != null && source.IsCompatibleWith(buffer))
            {
                buffer.Dispose();

                buffer = null;

                return;
            }
            // The old scaled size is kept for the redraw below; a separate scaled buffer becomes
            // spareScaled for reuse, and the old source is disposed.
            oldWidth = scaled.GetOriginX();
            oldHeight = scaled.GetOriginY();
            if ((object)scaled == (object)source)
            {
                scaled = null;
            }
            else
            {
                spareScaled = scaled;
                scaled = null;
            }
            source.Dispose();
            source = null;
        }
        else
        {
            // No image before and none now, so there is nothing to do.
            if (buffer == null)
            {
                return;
            }
            oldWidth = 0;
            oldHeight = 0;
        }
        if (buffer != null)
        {
            source = buffer;
            if (!source.TryDispatchIntRefPair(Width(), Height(), ref fitWidth, ref fitHeight, ignoreAspect))
            {
                throw new InvalidStateException();
            }
            // scaled becomes source itself when the fit equals its size, else spareScaled
            // re-stamped, else a new buffer from Contrast; any failure throws.
            if (fitWidth == source.GetOriginX() && fitHeight == source.GetOriginY())
            {
                scaled = source;
            }
            else if (spareScaled != null)
            {
                scaled = spareScaled;
                spareScaled = null;
                if (!source.StampMasked(9u, (object)scaled as PooledBitmap, fitWidth, fitHeight))
                {
                    throw new InvalidStateException();
                }
            }
            else
            {
                scaled = source.Contrast(9u, fitWidth, fitHeight);
                if (scaled == null)
                {
                    throw new InvalidStateException();
                }
            }
            // oldWidth is nonzero only when an image was replaced; the surface is then rebuilt
            // from scaled, passing the old size when scaled does not fit exactly.
            if (oldWidth != 0)
            {
                if (Width() == scaled.GetOriginX() && Height() == scaled.GetOriginY())
                {
                    surface.ResizeFrom(scaled, false, layerId);
                }
                else
                {
                    surface.TryInvokeWithOptionalTarget(scaled, layerId, oldWidth, oldHeight);
                }
                dirty = true;
                // positionIndex and markerX are set to -1 so that SetCurrentUnit takes neither early
                // return and draws the marker for the new picture without inverting the old column.
                positionIndex = -1;
                markerX = -1;
                positionCount = count;
                SetCurrentUnit(index);
            }
            else
            {
                // First image on this surface: an optional border, then scaled copied in, then the
                // marker reset.
                if (borderWidth > 0)
                {
                    surface.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), layerId, borderWidth, ref changed);
                }
                surface.ResizeFrom(scaled, false, layerId);
                dirty = true;
                positionIndex = -1;
                markerX = -1;
                positionCount = count;
                SetCurrentUnit(index);
            }
        }
        else
        {
            // Clearing resets the position fields to zero, not -1, passes the old scaled size to
            // TryInvokeWithIntsAndFlags, draws the backColor border when borderWidth is positive
            // and asks for a repaint.
            positionCount = 0u;
            positionIndex = 0;
            markerX = 0;
            surface.TryInvokeWithIntsAndFlags(oldWidth, oldHeight, false, layerId);
            if (borderWidth > 0)
            {
                surface.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), backColor, borderWidth, ref changed);
            }
            dirty = true;

            if (suspendCount == 0 && visible)
            {
                if (IsActive())
                {
                    if (!constructing)
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }
            }
        }
    }

    internal bool HasImage()
    {
        if (source != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Show calls nest. While the count is above zero, changes only mark the layer dirty and
    /// neither paint nor invalidate the host.
    /// </summary>
    public void Show()
    {
        suspendCount++;
    }

    /// <summary>
    /// Calls must pair with Show. When the count drops below zero, it throws after it has
    /// already been decremented. On the last Arrange, pending changes are applied: the surface is
    /// rebuilt on a size mismatch, otherwise the host is asked to repaint.
    /// </summary>
    public void Arrange()
    {
        suspendCount--;
        if (suspendCount < 0)
        {
            throw new InvalidStateException();
        }
        // Only the outermost Arrange acts, and only after construction; dirty is left set until
        // Render clears it.
        if (suspendCount == 0 && dirty && !constructing)
        {
            if (surface == null || surface.GetOriginX() != Width() || surface.GetOriginY() != Height())
            {
                UpdateSurface();
            }
            else
            {
                if (visible)
                {
                    if (IsActive())
                    {
                        (host as IClickable).SetHitTarget(this, false);
                    }
                }
            }
        }
    }

    public void SetParent(IControlElement container)
    {
        // Throws on every call; the layer's host is fixed in its constructor.
        throw new InvalidStateException();
    }

    public void SetBackColor(System.Drawing.Color color)
    {
    }

    public int GetKind()
    {
        // Returns the Show nesting depth, zero when changes take effect at once.
        return suspendCount;
    }

    public bool IsLocked()
    {
        // True only when the layer sits at (0, 0); IsReadOnly below makes the same test.
        System.Drawing.Point point = Location();

        if (point.X == 0)
        {
            if (Location().Y == 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsReadOnly()
    {
        System.Drawing.Point point = Location();

        if (point.X == 0)
        {
            if (Location().Y == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Lock calls nest. Only the first one saves the cursor and shows the blank cursor, and only
    /// the last Repaint restores it.
    /// </summary>
    public void Update()
    {
        lockCount++;
        if (lockCount == 1)
        {
            savedCursor = cursor;
            cursor = AppEnvironment.WaitCursor;
        }
    }

    public void Repaint()
    {
        lockCount--;
        // An unmatched Repaint throws after the decrement and leaves lockCount at -1, so the next
        // Update reaches only 0 and does not save the cursor.
        if (lockCount < 0)
        {
            throw new InvalidStateException();
        }
        // Two Update calls then one Repaint leave lockCount 1 and the wait cursor in place; the
        // second Repaint restores savedCursor.
        if (lockCount == 0)
        {
            cursor = savedCursor;
        }
    }

    public System.Windows.Forms.Cursor GetCursor()
    {
        // While locked, reports the cursor that will be restored, not the wait cursor.
        if (cursor == AppEnvironment.WaitCursor)
        {
            return savedCursor;
        }

        return cursor;
    }

    public void SetCursor(System.Windows.Forms.Cursor value)
    {
        if (value == null)
        {
            throw new InvalidArgumentException();
        }
        // The wait cursor is reserved for Update; setting it directly throws.
        if (value == AppEnvironment.WaitCursor)
        {
            throw new InvalidArgumentException();
        }
        // While locked, the new cursor goes into savedCursor so it appears after the last Repaint.
        if (cursor == AppEnvironment.WaitCursor)
        {
            savedCursor = value;
        }
        else
        {
            cursor = value;
        }
    }

    public int GetLayer()
    {
        // Returns the Update nesting depth.
        return lockCount;
    }
}
