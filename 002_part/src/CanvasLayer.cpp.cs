internal sealed class CanvasLayer : ControlBase, IRenderable, IHostContainer
{
    public const uint ZeroId = 0u;
    private uint positionCount;
    private int positionIndex;
    private int markerX;
    private ClickDispatcher dispatcher;
    private bool dirty;
    private int borderWidth;
    private bool allowWhileLocked;
    private int lockCount;
    private ActionHandler handler;
    private PixelBuffer source;
    private PixelBuffer scaled;
    private PixelBuffer spareScaled;
    private Surface surface;
    private uint layerId;
    private System.Windows.Forms.Control host;
    private int suspendCount;
    private static SpinLock registryLock;
    private static CanvasLayer[] registry;

    //  Methods

    static CanvasLayer()
    {
        registryLock = new SpinLock();
        registry = new CanvasLayer[1024];
        for (int index = 0; index < registry.Length; index++)
        {
            registry[index] = null;
        }
    }

    public delegate void ActionHandler(CanvasLayer layer);

    internal static CanvasLayer Create(IHostContainer container, uint id, System.Drawing.Point origin, System.Drawing.Size size)
    {
        return CreateAndRegister(container, id, origin, size, null, true, true, 0, System.Drawing.Color.Silver, true, true);
    }

    internal static CanvasLayer CreateWithCallback(IHostContainer container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback)
    {
        return CreateAndRegister(container, id, origin, size, callback, true, true, 0, System.Drawing.Color.Silver, true, true);
    }

    internal static CanvasLayer CreateWithCallbackFlag(IHostContainer container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled)
    {
        return CreateAndRegister(container, id, origin, size, callback, enabled, true, 0, System.Drawing.Color.Silver, true, true);
    }
    internal static CanvasLayer CreateWithEnabled(IHostContainer container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible)
    {
        return CreateAndRegister(container, id, origin, size, callback, enabled, visible, 0, System.Drawing.Color.Silver, true, true);
    }
    internal static CanvasLayer CreateWithZOrder(IHostContainer container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible, int border)
    {
        return CreateAndRegister(container, id, origin, size, callback, enabled, visible, border, System.Drawing.Color.Silver, true, true);
    }
    internal static CanvasLayer CreateWithColor(IHostContainer container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible, int border, System.Drawing.Color backColor, bool keepAspect)
    {
        return CreateAndRegister(container, id, origin, size, callback, enabled, visible, border, backColor, keepAspect, true);
    }

    internal static CanvasLayer CreateAndRegister(IHostContainer container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible, int border, System.Drawing.Color backColor, bool keepAspect, bool dispatchClicks)
    {
        CanvasLayer layer = null;
        // Creating a layer requires a container. The new layer is attached to it right after
        // construction.
        if (container == null)
        {
            throw new IndexFault();
        }
        layer = new CanvasLayer(container, id, origin, size, callback, enabled, visible, border, backColor, keepAspect, dispatchClicks);
        container.Attach(layer);
        return layer;
    }

    private bool dispatchClicks = true;

    private bool ignoreAspect = true;

    private uint backColor = (uint)(System.Drawing.Color.Silver.ToArgb());

    private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;

    private System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursors.Default;

    private bool constructing = true;

    private bool visible = true;

    private System.Drawing.Size size = new System.Drawing.Size();

    private bool enabled = true;

    private System.Drawing.Point origin = new System.Drawing.Point();

    //  Constructors

    private CanvasLayer(IHostContainer container, uint id, System.Drawing.Point origin, System.Drawing.Size size, ActionHandler callback, bool enabled, bool visible, int border, System.Drawing.Color backColor, bool keepAspect, bool dispatchClicks)
    {
        if (border < 0)
        {
            throw new IndexFault();
        }
        // Setters run under Suspend and while constructing is true, so they never invalidate the
        // host during setup. The size is seeded to 1x1 so that SetSize sees a change for any valid
        // size.
        Suspend();
        ignoreAspect = !keepAspect;
        this.dispatchClicks = dispatchClicks;
        borderWidth = border;
        this.backColor = (uint)(backColor.ToArgb());
        handler = callback;
        // The container is expected to be a Control. The cast throws if it is not.
        host = (System.Windows.Forms.Control)(object)container;
        layerId = id;
        this.size = new System.Drawing.Size(1, 1);
        SetOrigin(origin);
        SetSize(size);
        SetEnabled(enabled);
        SetVisible(visible);
        Resume();
        // Registering happens only after full setup, so the registry never holds a layer that is
        // partly initialized.
        Register(this);

        constructing = false;
    }

    //  Static methods

    private static void Register(CanvasLayer layer)
    {
        int token = 0;
        CanvasLayer[] old = null;
        if (layer == null)
        {
            throw new IndexFault();
        }
        try
        {
            // Acquire is retried until it hands back a nonzero token, and that token is needed to
            // release the lock.
            do
            {
                registryLock.Acquire(ref token);
            }
            while (token == 0);

            for (int index = 0; index < registry.Length; index++)
            {
                if ((object)registry[index] == (object)layer)
                {
                    throw new LimitFault();
                }
            }
            for (int index = 0; index < registry.Length; index++)
            {
                if (registry[index] == null)
                {
                    registry[index] = layer;
                    registryLock.Release(token);

                    return;
                }
            }
            // The old entries are copied over and cleared, and the new layer goes into the first
            // added slot.
            old = registry;
            registry = new CanvasLayer[old.Length + 1024];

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
            registryLock.Release(token);
        }
        catch (System.Exception)
        {
            if (token != 0)
            {
                registryLock.Release(token);
            }
        }
    }

    //  Instance methods

    public void SetAllowWhileLocked(bool allow)
    {
        allowWhileLocked = allow;
    }

    internal PixelBuffer CloneSurface()
    {
        if (source == null)
        {
            return null;
        }
        return source.Clone(9u);
    }

    public System.Drawing.Point GetOrigin()
    {
        return origin;
    }

    public System.Drawing.Size GetExtent()
    {
        return size;
    }

    public void SetOrigin(System.Drawing.Point value)
    {
        origin = value;
        dirty = true;
        if (suspendCount == 0 && visible)
        {
            if (IsHostVisible())
            {
                if (!constructing)
                {
                    ((object)host as ControlHost).InvalidateLayer(this, true);
                }
            }
        }
    }

    /// <summary>
    /// Width and height are changed under one Suspend, so a resize rebuilds the surface once
    /// instead of twice.
    /// </summary>
    public void SetSize(System.Drawing.Size value)
    {
        if (value.Width != GetWidth() || value.Height != GetHeight())
        {
            Suspend();
            SetWidth(value.Width);
            SetHeight(value.Height);
            Resume();
        }
    }

    /// <summary>
    /// Sizes below 1 are rejected, so the surface is never zero-sized.
    /// </summary>
    public void SetWidth(int width)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (width != size.Width)
        {
            Suspend();
            size = new System.Drawing.Size(width, size.Height);
            Resume();
            dirty = true;
            if (suspendCount == 0 && visible)
            {
                if (IsHostVisible())
                {
                    if (!constructing)
                    {
                        ((object)host as ControlHost).InvalidateLayer(this, true);
                    }
                }
            }
        }
    }

    public void SetHeight(int height)
    {
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (height != size.Height)
        {
            Suspend();
            size = new System.Drawing.Size(size.Width, height);
            Resume();
            dirty = true;
            if (suspendCount == 0 && visible)
            {
                if (IsHostVisible())
                {
                    if (!constructing)
                    {
                        ((object)host as ControlHost).InvalidateLayer(this, true);
                    }
                }
            }
        }
    }

    public System.Windows.Forms.Control GetHostControl()
    {
        return host;
    }

    internal void SetPosition(int index)
    {
        int offsetX = 0;
        int offsetY = 0;
        bool changed = false;
        int newMarkerX = 0;
        // A picture must be set first. scaled and surface are used below without null checks.
        if (source == null)
        {
            throw new IndexFault();
        }
        if (index < 0)
        {
            throw new IndexFault();
        }
        // positionCount is unsigned, so index is compared as unsigned too. With zero steps, count
        // - 1 wraps to the largest value, and no index is rejected by this test.
        if (index > (positionCount - 1u))
        {
            throw new IndexFault();
        }
        if (index == positionIndex)
        {
            return;
        }
        positionIndex = index;
        // The marker column is the step's share of the scaled width, rounded down. Example: step 3
        // of 10 on a 200-pixel-wide picture gives x = 60.
        newMarkerX = (int)((positionIndex * (double)scaled.GetWidth()) / positionCount);
        if (markerX == newMarkerX)
        {
            return;
        }
        // The offsets center the scaled picture on the surface and go negative when it is larger.
        // Example: a surface 100 wide with a picture 80 wide gives offsetX = 10.
        if (surface.GetWidth() > scaled.GetWidth())
        {
            offsetX = (surface.GetWidth() - scaled.GetWidth()) >> 1;
        }
        else
        {
            offsetX = -((scaled.GetWidth() - surface.GetWidth()) >> 1);
        }
        if (surface.GetHeight() > scaled.GetHeight())
        {
            offsetY = (surface.GetHeight() - scaled.GetHeight()) >> 1;
        }
        else
        {
            offsetY = -((scaled.GetHeight() - surface.GetHeight()) >> 1);
        }
        // The marker at the old column is drawn first, then one at the new column, so only the
        // current step stays marked.
        if (markerX >= 0)
        {
            if (!surface.DrawMarker(markerX + offsetX, offsetY, 1, scaled.GetHeight(), 1, ref changed))
            {
                throw new LimitFault();
            }
            dirty |= changed;
        }
        if (!surface.DrawMarker(newMarkerX + offsetX, offsetY, 1, scaled.GetHeight(), 1, ref changed))
        {
            throw new LimitFault();
        }
        dirty |= changed;
        markerX = newMarkerX;
        if (dirty && suspendCount == 0 && visible)
        {
            if (IsHostVisible())
            {
                if (!constructing)
                {
                    ((object)host as ControlHost).InvalidateLayer(this, false);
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
        if (surface == null)
        {
            surface = global::Surface.Create(9u, GetWidth(), GetHeight(), layerId);

            return;
        }
        if (surface.GetWidth() != GetWidth() || surface.GetHeight() != GetHeight())
        {
            if (source != null)
            {
                surface.Resize(9u, GetWidth(), GetHeight(), layerId);
                if (!source.ComputeFit(GetWidth(), GetHeight(), ref fitWidth, ref fitHeight, ignoreAspect))
                {
                    throw new LimitFault();
                }
                // Here scaled is a separate buffer. If the new fit equals the source size, the
                // source is shown directly and the old buffer is kept in spareScaled for later
                // reuse.
                if ((object)scaled != (object)source)
                {
                    if (fitWidth != scaled.GetWidth() || fitHeight != scaled.GetHeight())
                    {
                        if (fitWidth == source.GetWidth() && fitHeight == source.GetHeight())
                        {
                            spareScaled = scaled;
                            scaled = source;
                        }
                        else
                        {
                            if (!source.ScaleInto(9u, (object)scaled as Surface, fitWidth, fitHeight))
                            {
                                throw new LimitFault();
                            }
                        }
                    }
                    if (scaled.GetWidth() == GetWidth() && scaled.GetHeight() == GetHeight())
                    {
                        surface.DrawBuffer(scaled, false, layerId);
                    }
                    else
                    {
                        surface.DrawBuffer(scaled, true, layerId);
                    }
                    dirty = true;
                    // Resetting positionIndex to -1 forces the marker to be redrawn on the resized
                    // surface. Without it, SetPosition would return early because the index is
                    // unchanged.
                    index = positionIndex;
                    positionIndex = -1;
                    SetPosition(index);
                }
                else
                {
                    if (fitWidth != source.GetWidth() || fitHeight != source.GetHeight())
                    {
                        if (spareScaled != null)
                        {
                            scaled = spareScaled;
                            spareScaled = null;
                            if (!source.ScaleInto(9u, (object)scaled as Surface, fitWidth, fitHeight))
                            {
                                throw new LimitFault();
                            }
                        }
                        else
                        {
                            scaled = source.CreateScaled(9u, fitWidth, fitHeight);
                            if (scaled == null)
                            {
                                throw new LimitFault();
                            }
                        }
                    }
                    if (scaled.GetWidth() == GetWidth() && scaled.GetHeight() == GetHeight())
                    {
                        surface.DrawBuffer(scaled, false, layerId);
                    }
                    else
                    {
                        surface.DrawBuffer(scaled, true, layerId);
                    }
                    dirty = true;
                    index = positionIndex;
                    positionIndex = -1;
                    SetPosition(index);
                }
            }
            else
            {
                surface.Resize(9u, GetWidth(), GetHeight(), layerId);
                if (borderWidth > 0)
                {
                    surface.DrawBorder(0, 0, GetWidth(), GetHeight(), backColor, borderWidth, ref changed);
                }
                dirty = true;
                if (suspendCount == 0 && visible)
                {
                    if (IsHostVisible())
                    {
                        if (!constructing)
                        {
                            ((object)host as ControlHost).InvalidateLayer(this, false);
                        }
                    }
                }
            }
        }
    }

    public int GetWidth()
    {
        return size.Width;
    }

    public int GetHeight()
    {
        return size.Height;
    }

    public bool GetVisible()
    {
        return visible;
    }

    public void Show()
    {
        if (!visible)
        {
            visible = true;
            dirty = true;
            if (suspendCount == 0 && visible)
            {
                if (IsHostVisible())
                {
                    if (!constructing)
                    {
                        ((object)host as ControlHost).InvalidateLayer(this, false);
                    }
                }
            }
        }
    }

    public void Hide()
    {
        if (visible)
        {
            visible = false;
            dirty = true;
            if (suspendCount == 0 && visible)
            {
                if (IsHostVisible())
                {
                    if (!constructing)
                    {
                        ((object)host as ControlHost).InvalidateLayer(this, false);
                    }
                }
            }
        }
    }

    public void ToggleVisible()
    {
        if (!visible)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    public void SetVisible(bool value)
    {
        if (value)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    public bool IsHostEnabled()
    {
        return ((object)host as IHostContainer).IsHostEnabled();
    }

    public bool IsHostVisible()
    {
        return ((object)host as IHostContainer).IsHostVisible();
    }

    public bool GetEnabled()
    {
        return enabled;
    }

    public void Enable()
    {
        if (!enabled)
        {
            enabled = true;
            dirty = true;
            if (suspendCount == 0 && visible)
            {
                if (IsHostVisible())
                {
                    if (!constructing)
                    {
                        ((object)host as ControlHost).InvalidateLayer(this, false);
                    }
                }
            }
        }
    }

    public void Disable()
    {
        if (enabled)
        {
            enabled = false;
            dirty = true;
            if (suspendCount == 0 && visible)
            {
                if (IsHostVisible())
                {
                    if (!constructing)
                    {
                        ((object)host as ControlHost).InvalidateLayer(this, false);
                    }
                }
            }
        }
    }

    public void ToggleEnabled()
    {
        if (!enabled)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    public void SetEnabled(bool value)
    {
        if (value)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    internal bool ContainsPoint(System.Drawing.Point point)
    {
        if (new System.Drawing.Rectangle(origin.X, origin.Y, size.Width, size.Height).Contains(point))
        {
            if (GetVisible() && IsHostVisible())
            {
                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Returns true for any visible hit, even when the layer is disabled or locked, so the click is
    /// taken and does not fall through. The handler runs only when the layer is enabled and not
    /// locked, unless allowWhileLocked is set.
    /// </summary>
    public bool HandleClick(System.Drawing.Point point)
    {
        bool handled = false;

        if (new System.Drawing.Rectangle(origin.X, origin.Y, size.Width, size.Height).Contains(point))
        {
            if (GetVisible() && IsHostVisible())
            {
                if (GetEnabled() && IsHostEnabled())
                {
                    if (lockCount == 0 || allowWhileLocked)
                    {
                        // The dispatcher is created lazily on the first accepted click.
                        if (dispatchClicks && GetHostControl() != null && dispatcher == null)
                        {
                            dispatcher = global::ClickDispatcher.ForHost((IHostContainer)(object)host);
                        }
                        if (dispatchClicks)
                        {
                            global::ClickDispatcher.Dispatch(host, ref handled);
                        }
                        if (handler != null)
                        {
                            handler((CanvasLayer)this);
                        }
                    }
                }
                return true;
            }

            return false;
        }

        return false;
    }

    public bool HandlePress(System.Drawing.Point point)
    {
        if (new System.Drawing.Rectangle(origin.X, origin.Y, size.Width, size.Height).Contains(point))
        {
            if (GetVisible() && IsHostVisible())
            {
                if (GetEnabled() && IsHostEnabled())
                {
                    if (lockCount == 0 || allowWhileLocked)
                    {
                        if (handler != null)
                        {
                            handler((CanvasLayer)this);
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
    /// Unlike HandleClick, this ignores both the position and lockCount.
    /// </summary>
    internal bool TryActivate()
    {
        if (GetEnabled() && IsHostEnabled())
        {
            if (GetVisible())
            {
                if (handler != null)
                {
                    handler((CanvasLayer)this);
                }
                return true;
            }

            return false;
        }

        return false;
    }

    internal bool TryInvoke()
    {
        if (GetEnabled() && IsHostEnabled())
        {
            if (handler != null)
            {
                handler((CanvasLayer)this);
            }
            return true;
        }

        return false;
    }

    internal void InvokeHandler()
    {
        if (handler != null)
        {
            handler((CanvasLayer)this);
        }
    }

    /// <summary>
    /// Drawing happens only when the layer is not suspended, is visible and overlaps the clip.
    /// </summary>
    public void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
    {
        if (suspendCount == 0 && GetVisible() && IsHostVisible())
        {
            if (clip.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(origin.X, origin.Y), size)))
            {
                Render(graphics, clip);
            }
        }
    }

    private void Render(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
    {
        if (suspendCount == 0 && GetVisible() && IsHostVisible())
        {
            // Painting clears the dirty flag.
            dirty = false;
            if (graphics != null)
            {
                surface.Blit(graphics, GetOrigin().X, GetOrigin().Y);
            }
        }
    }

    /// <summary>
    /// The caller keeps its buffer. A clone is stored only when the content differs from the
    /// current source, and null clears the picture only if one is set.
    /// </summary>
    internal void SetSurface(PixelBuffer buffer, uint count, int index)
    {
        if (buffer == null)
        {
            if (source != null)
            {
                SetSurfaceInternal(null, count, index);
            }
        }
        else
        {
            if (source != null)
            {
                if (!source.ContentEquals(buffer))
                {
                    SetSurfaceInternal(buffer.Clone(9u), count, index);
                }
            }
            else
            {
                SetSurfaceInternal(buffer.Clone(9u), count, index);
            }
        }
    }

    internal void SetSurfaceInternal(PixelBuffer buffer, uint count, int index)
    {
        int oldWidth = 0;
        int oldHeight = 0;
        int fitWidth = 0;
        int fitHeight = 0;
        bool changed = false;
        if (buffer != null)
        {
            // The number of steps may not be smaller than the picture width. The index must then
            // lie in 0 to count - 1.
            if (count < buffer.GetWidth())
            {
                throw new IndexFault();
            }
            if (index > (count - 1u))
            {
                throw new IndexFault();
            }
            if (index < 0)
            {
                throw new IndexFault();
            }
        }
        if (surface == null)
        {
            UpdateSurface();
        }
        // When a source already exists, identical content is discarded and the current picture is
        // kept. Otherwise the old scaled buffer is parked in spareScaled unless it is the source
        // itself, so it can be reused without a new allocation.
        if (source != null)
        {
            if (buffer != null && source.ContentEquals(buffer))
            {
                buffer.Dispose();

                buffer = null;

                return;
            }
            oldWidth = scaled.GetWidth();
            oldHeight = scaled.GetHeight();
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
            if (!source.ComputeFit(GetWidth(), GetHeight(), ref fitWidth, ref fitHeight, ignoreAspect))
            {
                throw new LimitFault();
            }
            if (fitWidth == source.GetWidth() && fitHeight == source.GetHeight())
            {
                scaled = source;
            }
            else if (spareScaled != null)
            {
                scaled = spareScaled;
                spareScaled = null;
                if (!source.ScaleInto(9u, (object)scaled as Surface, fitWidth, fitHeight))
                {
                    throw new LimitFault();
                }
            }
            else
            {
                scaled = source.CreateScaled(9u, fitWidth, fitHeight);
                if (scaled == null)
                {
                    throw new LimitFault();
                }
            }
            // oldWidth is nonzero only when a previous picture existed. In that case the new one
            // is drawn over the old area, otherwise border and picture are drawn fresh.
            if (oldWidth != 0)
            {
                if (GetWidth() == scaled.GetWidth() && GetHeight() == scaled.GetHeight())
                {
                    surface.DrawBuffer(scaled, false, layerId);
                }
                else
                {
                    surface.DrawBufferOver(scaled, layerId, oldWidth, oldHeight);
                }
                dirty = true;
                // positionIndex is set to -1 so that SetPosition never takes its early return for
                // an unchanged index and always redraws the marker for the new picture.
                positionIndex = -1;
                positionCount = count;
                SetPosition(index);
            }
            else
            {
                if (borderWidth > 0)
                {
                    surface.DrawBorder(0, 0, GetWidth(), GetHeight(), layerId, borderWidth, ref changed);
                }
                surface.DrawBuffer(scaled, false, layerId);
                dirty = true;
                positionIndex = -1;
                positionCount = count;
                SetPosition(index);
            }
        }
        else
        {
            positionCount = 0u;
            positionIndex = 0;
            markerX = 0;
            surface.Clear(oldWidth, oldHeight, false, layerId);
            if (borderWidth > 0)
            {
                surface.DrawBorder(0, 0, GetWidth(), GetHeight(), backColor, borderWidth, ref changed);
            }
            dirty = true;

            if (suspendCount == 0 && visible)
            {
                if (IsHostVisible())
                {
                    if (!constructing)
                    {
                        ((object)host as ControlHost).InvalidateLayer(this, false);
                    }
                }
            }
        }
    }

    internal bool HasSurface()
    {
        if (source != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Suspend calls nest. While the count is above zero, changes only mark the layer dirty and
    /// neither paint nor invalidate the host.
    /// </summary>
    public void Suspend()
    {
        suspendCount++;
    }

    /// <summary>
    /// Calls must pair with Suspend. When the count drops below zero, it throws after it has
    /// already been decremented. On the last Resume, pending changes are applied: the surface is
    /// rebuilt on a size mismatch, otherwise the host is asked to repaint.
    /// </summary>
    public void Resume()
    {
        suspendCount--;
        if (suspendCount < 0)
        {
            throw new LimitFault();
        }
        if (suspendCount == 0 && dirty && !constructing)
        {
            if (surface == null || surface.GetWidth() != GetWidth() || surface.GetHeight() != GetHeight())
            {
                UpdateSurface();
            }
            else
            {
                if (visible)
                {
                    if (IsHostVisible())
                    {
                        ((object)host as ControlHost).InvalidateLayer(this, false);
                    }
                }
            }
        }
    }

    public void Attach(IHostContainer container)
    {
        throw new LimitFault();
    }

    public void SetBackColor(System.Drawing.Color color)
    {
    }

    public int GetSuspendCount()
    {
        return suspendCount;
    }

    public bool IsOriginZero()
    {
        System.Drawing.Point point = GetOrigin();

        if (point.X == 0)
        {
            if (GetOrigin().Y == 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsOriginAtZero()
    {
        System.Drawing.Point point = GetOrigin();

        if (point.X == 0)
        {
            if (GetOrigin().Y == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Lock calls nest. Only the first one saves the cursor and shows the blank cursor, and only
    /// the last PopCursor restores it.
    /// </summary>
    public void PushCursor()
    {
        lockCount++;
        if (lockCount == 1)
        {
            savedCursor = cursor;
            cursor = global::ProgramHost.BlankCursor;
        }
    }

    /// <summary>
    /// A pop without a matching push throws, leaving the count at -1.
    /// </summary>
    public void PopCursor()
    {
        lockCount--;
        if (lockCount < 0)
        {
            throw new LimitFault();
        }
        if (lockCount == 0)
        {
            cursor = savedCursor;
        }
    }

    /// <summary>
    /// While locked, the saved cursor is reported, because the blank cursor is only temporary.
    /// </summary>
    public System.Windows.Forms.Cursor GetCursor()
    {
        if (cursor == global::ProgramHost.BlankCursor)
        {
            return savedCursor;
        }

        return cursor;
    }

    /// <summary>
    /// While locked, the new cursor goes into savedCursor so that it takes effect when the lock is
    /// released. The blank cursor itself cannot be set.
    /// </summary>
    public void SetCursor(System.Windows.Forms.Cursor value)
    {
        if (value == null)
        {
            throw new IndexFault();
        }
        if (value == global::ProgramHost.BlankCursor)
        {
            throw new IndexFault();
        }
        if (cursor == global::ProgramHost.BlankCursor)
        {
            savedCursor = value;
        }
        else
        {
            cursor = value;
        }
    }

    public int GetLockCount()
    {
        return lockCount;
    }
}
