/*
 * Shows a background picture in four corner positions on an off-screen canvas and lets the pointer
 * pick one of them as the selected side, numbered 0 to 3 clockwise from the top-left. Static
 * factories all go through CreateInternal, which attaches the new control to its parent, and each
 * constructed control is recorded in a shared registry array guarded by a lock. A background given
 * to SetBackground or ReplaceLayer is fitted to the canvas by a layout call that yields one scaled
 * size and four corner positions, and the scaled buffer is drawn onto the canvas; sides 1 and 3
 * use its width and height swapped. Show and Arrange bracket changes with a suspend count, so the
 * canvas is rebuilt and the host is told only when the outermost Arrange runs. IsHit and IsOver
 * turn pointer positions into SetSide calls, and Draw paints the canvas at the control's location.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class RotationControl : ControlBase, IPointerTarget, IControlElement {

    public const uint NoOptions = 0u;
    /// <summary>
    /// Owning panel, looked up lazily from the host the first time it is needed and then cached; it
    /// stays null when usePanel is false.
    /// </summary>
    private CollapsiblePanel panel;
    private Boolean busyOverride;
    private Boolean dirty;
    /// <summary>
    /// Nesting depth of Update/Repaint pairs; while it is above zero, pointer input selects a side
    /// only if busyOverride is set.
    /// </summary>
    private int busyCount;
    private RotationChangedHandler rotationChanged;
    /// <summary>
    /// Source buffer; layer, scaledLayer and spareLayer are kept apart so a scaled copy can be
    /// reused instead of allocated on each resize.
    /// </summary>
    private PixelBuffer layer;
    /// <summary>
    /// Buffer drawn onto the canvas: either layer itself when the layout size equals the layer's
    /// size, or a separate buffer scaled from it.
    /// </summary>
    private PixelBuffer scaledLayer;
    /// <summary>
    /// Parked scaled buffer that ReplaceLayer and RebuildCanvas pick up again before creating a new
    /// one through Contrast.
    /// </summary>
    private PixelBuffer spareLayer;
    private PooledBitmap canvas;
    private uint format;
    private Control host;
    /// <summary>
    /// Depth of Show/Arrange brackets; hit-target notifications and drawing happen only while it is
    /// zero.
    /// </summary>
    private int suspendCount;
    /// <summary>
    /// The eight corner fields are canvas coordinates filled by the layer's layout call;
    /// SelectSideAt and HighlightSide read them as the origin of each side's box.
    /// </summary>
    private int topLeftX;
    private int topLeftY;
    private int topRightX;
    private int topRightY;
    private int bottomRightX;
    private int bottomRightY;
    private int bottomLeftX;
    private int bottomLeftY;
    /// <summary>
    /// 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left, -1 for none.
    /// </summary>
    private int selectedSide;
    private Boolean allowNoSide;

    private static CriticalLock registryLock;
    private static RotationControl[] instances;

    static RotationControl ()
    {
        registryLock = new CriticalLock ();
        // Registry starts with 1024 slots; RegisterInstance grows it in steps of 1024 when every
        // slot is taken.
        instances = new RotationControl[1024];
        for (int dex = 0; dex < instances.Length; dex++)
            instances[dex] = null;
    }

    internal static RotationControl Create (IControlElement parent, uint bufferFormat, Point location, Size size)
    {
        return CreateInternal (parent, bufferFormat, location, size, null, true, true, true);
    }


    internal static RotationControl CreateWithHandler (IControlElement parent, uint bufferFormat, Point location, Size size, RotationChangedHandler handler)
    {
        return CreateInternal (parent, bufferFormat, location, size, handler, true, true, true);
    }


    internal static RotationControl CreateWithHandlerAndVisibility (IControlElement parent, uint bufferFormat, Point location, Size size, RotationChangedHandler handler, Boolean visible)
    {
        return CreateInternal (parent, bufferFormat, location, size, handler, visible, true, true);
    }


    internal static RotationControl CreateWithOptions (IControlElement parent, uint bufferFormat, Point location, Size size, RotationChangedHandler handler, Boolean visible, Boolean enabled)
    {
        return CreateInternal (parent, bufferFormat, location, size, handler, visible, enabled, true);
    }


    /// <summary>
    /// Every public factory ends here; the caller's parent must also be a Control, because the
    /// constructor casts it to one.
    /// </summary>
    internal static RotationControl CreateInternal (IControlElement parent, uint bufferFormat, Point location, Size size, RotationChangedHandler handler,
                       Boolean visible, Boolean enabled, Boolean linkPanel)
    {
        RotationControl control = null;
        if (parent == null)
            throw new InvalidArgumentException ();
        control = new RotationControl (parent, bufferFormat, location, size, handler, visible, enabled, linkPanel);
        // The parent's SetParent is called here, not this control's own SetParent, which always
        // throws.
        parent.SetParent (control);
        return control;
    }


    /// <summary>
    /// The initializers run before the constructor body, so pressed and dragging begin true and
    /// initializing stays true until construction ends.
    /// </summary>
    private Boolean usePanel = true;
    private Cursor savedCursor = Cursors.Default;
    private Cursor cursor = Cursors.Default;
    private Boolean initializing = true;
    private Boolean pressed = true;
    private Size extent = new Size ();
    private Boolean dragging = true;
    private Point origin = new Point ();

    /// <summary>
    /// The whole setup runs inside one Show/Arrange bracket while initializing is true, so no
    /// hit-target call or canvas rebuild happens here; the canvas is first created by Render or
    /// ReplaceLayer.
    /// </summary>
    private RotationControl (IControlElement parent, uint bufferFormat, Point location, Size size, RotationChangedHandler handler,
                Boolean visible, Boolean enabled, Boolean linkPanel) : base ()
    {
        this.Show ();
        rotationChanged = handler;
        host = (Control)parent;
        format = bufferFormat;
        usePanel = linkPanel;
        // A 1 by 1 extent keeps the check in SetSize from seeing a size already set to 0 by 0, and
        // SetLeft and SetTop reject anything below 1.
        extent = new Size (1, 1);
        this.SetLocation (location);
        this.SetSize (size);
        this.SetVisible (visible);
        SetEnabled (enabled);
        this.Arrange ();
        RegisterInstance (this);
        // Cleared only after Arrange has brought the suspend count back to zero, so that last
        // Arrange skips the rebuild.
        initializing = false;
    }

    /// <summary>
    /// Adds the control to the first free slot of the shared array, rejecting a control already
    /// present.
    /// </summary>
    static void RegisterInstance (RotationControl control)
    {
        int token = 0;
        RotationControl[] previous = null;
        if (control == null)
            throw new InvalidArgumentException ();
        try {
            // Spins until TryEnter hands back a non-zero token; that token is what Exit needs and
            // what the catch checks before releasing.
            do {
                registryLock.TryEnter (ref (token));
            } while (token == 0);
            // A duplicate throws inside the try; the catch below only releases the lock, so the
            // exception does not reach the caller.
            for (int index = 0; index < instances.Length; index++)
                if (instances[index] == control)
                    throw new InvalidStateException ();
            for (int slot = 0; slot < instances.Length; slot++) {
                if (instances[slot] == null) {
                    instances[slot] = control;
                    registryLock.Exit (token); return;
                }
            }
            // Every slot is taken: for example, with 1024 full slots the array becomes 2048 long,
            // the old entries are copied, and the new control goes to index 1024.
            previous = instances;
            instances = new RotationControl[previous.Length + 1024];
            for (int copy = 0; copy < previous.Length; copy++) {
                instances[copy] = previous[copy];
                previous[copy] = null;
            }
            instances[previous.Length] = control;
            for (int rest = previous.Length + 1; rest < instances.Length; rest++)
                instances[rest] = null;
            previous = null;
            registryLock.Exit (token);
        } catch (Exception) {
            if (token != 0)
                registryLock.Exit (token);
        }
    }


    /// <summary>
    /// Returns null with no background; otherwise returns the result of Desaturate on the current
    /// layer, not the layer field itself.
    /// </summary>
    internal PixelBuffer GetCurrentLayer ()
    {
        if (layer == null)
            return null;
        return layer.Desaturate (2u);
    }


    public Point Location ()
    {
        return origin;
    }


    public Size ElementSize ()
    {
        return extent;
    }


    internal int GetSelectedSide ()
    {
        return selectedSide;
    }

    /// <summary>
    /// Finds the owning panel on first use; the handler and the section activation run only once a
    /// panel has been found, so with usePanel false they are never reached.
    /// </summary>
    private void NotifyRotationChanged ()
    {
        if (usePanel && GetControl () != null && panel == null)
            panel = CollapsiblePanel.FindOwningPanel ((IControlElement)host);
        if (panel != null) {
            panel.CountPopupEntry ();
            if (rotationChanged != null)
                rotationChanged (this);
            TitledStackPanel.ActivateSection ((IControlElement)host);
        }
    }

    /// <summary>
    /// Applies the canvas call at the selected corner with the scaled buffer's size; sides 1 and 3
    /// pass height before width, matching the swapped boxes tested in SelectSideAt. Throws when no
    /// side is selected.
    /// </summary>
    private void HighlightSide ()
    {
        bool ignored = false;
        switch (selectedSide) {
        case 0:
            if (!canvas.TryInvokeFiveIntsRefBool (topLeftX, topLeftY, scaledLayer.GetOriginX (), scaledLayer.GetOriginY (), 2, ref ignored))
                throw new InvalidStateException ();
            break;
        case 1:
            if (!canvas.TryInvokeFiveIntsRefBool (topRightX, topRightY, scaledLayer.GetOriginY (), scaledLayer.GetOriginX (), 2, ref ignored))
                throw new InvalidStateException ();
            break;
        case 2:
            if (!canvas.TryInvokeFiveIntsRefBool (bottomRightX, bottomRightY, scaledLayer.GetOriginX (), scaledLayer.GetOriginY (), 2, ref ignored))
                throw new InvalidStateException ();
            break;
        case 3:
            if (!canvas.TryInvokeFiveIntsRefBool (bottomLeftX, bottomLeftY, scaledLayer.GetOriginY (), scaledLayer.GetOriginX (), 2, ref ignored))
                throw new InvalidStateException ();
            break;
        default:
            throw new InvalidStateException ();
        }
    }

    /// <summary>
    /// Setting the side already selected does nothing and sends no notification.
    /// </summary>
    internal void SetSide (int side)
    {
        if (side >= 0 && side <= 3) {
            if (side != selectedSide) {
                // The side being left goes through HighlightSide first, then the new one, so the
                // canvas call is applied to both corners.
                if ((scaledLayer != null) && (selectedSide >= 0) && (selectedSide <= 3))
                    this.HighlightSide ();
                selectedSide = side;
                if (scaledLayer != null) {
                    this.HighlightSide ();
                    dirty = true;
                    if (suspendCount == 0 && pressed && IsActive ()
                        && !initializing)
                        (host as IClickable).SetHitTarget (this, false);
                }
                // Runs even when there is no scaled buffer yet, so the handler can fire before any
                // background is set.
                this.NotifyRotationChanged ();
            }
        } else {
            // Out-of-range values clear the selection only when allowNoSide is set; otherwise they
            // throw.
            if (allowNoSide) {
                if ((scaledLayer != null) && (selectedSide >= 0) && (selectedSide <= 3)) {
                    this.HighlightSide ();
                    dirty = true;
                    if (suspendCount == 0 && pressed && IsActive ()
                        && !initializing)
                        (host as IClickable).SetHitTarget (this, false);
                }
                selectedSide = -1;
                this.NotifyRotationChanged ();
                return;
            }
            throw new InvalidArgumentException ();
        }
    }


    public void SetLocation (Point location)
    {
        origin = location;
        dirty = true;
        // Position changes pass true to SetHitTarget, while content-only changes elsewhere pass
        // false.
        if (suspendCount == 0 && pressed && IsActive () && !initializing)
            (host as IClickable).SetHitTarget (this, true);
    }


    /// <summary>
    /// Wraps both dimension setters in one bracket so the canvas is rebuilt once, at the final
    /// Arrange, not after each dimension.
    /// </summary>
    public void SetSize (Size size)
    {
        if (size.Width != this.Width () || size.Height != this.Height ()) {
            this.Show ();
            this.SetLeft (size.Width);
            this.SetTop (size.Height);
            this.Arrange ();
        }
    }


    /// <summary>
    /// Sets the width despite its name; its own bracket only triggers a rebuild when called outside
    /// another Show/Arrange pair.
    /// </summary>
    public void SetLeft (int width)
    {
        if (width < 1)
            throw new InvalidArgumentException ();
        if (width != extent.Width) {
            this.Show ();
            extent = new Size (width, extent.Height);
            dirty = true;
            this.Arrange ();
            if (suspendCount == 0 && pressed && IsActive () && !initializing)
                (host as IClickable).SetHitTarget (this, true);
        }
    }


    /// <summary>
    /// Sets the height despite its name; like SetLeft, values below 1 throw and an unchanged value
    /// does nothing.
    /// </summary>
    public void SetTop (int height)
    {
        if (height < 1)
            throw new InvalidArgumentException ();
        if (height != extent.Height) {
            this.Show ();
            extent = new Size (extent.Width, height);
            dirty = true;
            this.Arrange ();
            if (suspendCount == 0 && pressed && IsActive ()
                && !initializing)
                (host as IClickable).SetHitTarget (this, true);
        }
    }


    public Control GetControl ()
    {
        return host;
    }


    /// <summary>
    /// Creates the canvas if missing; otherwise acts only when the canvas size no longer matches
    /// the extent, re-running the layout and refitting the scaled buffer.
    /// </summary>
    private void RebuildCanvas ()
    {
        int scaledWidth = 0;
        int scaledHeight = 0;
        if (canvas == null)
            canvas = PooledBitmap.CreateWithFormat (9u, this.Width (), this.Height (), format);
        else if (canvas.GetOriginX () != this.Width ()
                 || canvas.GetOriginY () != this.Height ()) {
            if (layer != null) {
                canvas.ResizeAndFill (9u, this.Width (), this.Height (), format);
                // The layout call fills the scaled size and all four corner positions from the new
                // canvas size; false from it is treated as an invalid state.
                if
                (!(layer.TryDispatchTenRefsPlain (canvas.GetOriginX (), canvas.GetOriginY (), ref (scaledWidth),
                           ref (scaledHeight), ref (topLeftX), ref (topLeftY), ref (topRightX),
                           ref (topRightY), ref (bottomRightX), ref (bottomRightY), ref (bottomLeftX),
                           ref (bottomLeftY), false)))
                    throw new InvalidStateException ();
                // Branch for a scaled buffer that is separate from the layer.
                if (scaledLayer != layer) {
                    if (scaledWidth != scaledLayer.GetOriginX () || scaledHeight != scaledLayer.GetOriginY ()) {
                        // The new size equals the layer's own size, so the layer is drawn directly
                        // and the old scaled buffer is parked in spareLayer.
                        if (scaledWidth == layer.GetOriginX () && scaledHeight == layer.GetOriginY ()) {
                            spareLayer = scaledLayer;
                            scaledLayer = layer;
                        } else {
                            // Otherwise the existing scaled buffer is refilled at the new size
                            // instead of being replaced.
                            if (!layer.StampMasked (2u, scaledLayer as PooledBitmap, scaledWidth, scaledHeight))
                                throw new InvalidStateException ();
                        }
                    }
                    canvas.TryInvokeWithFlagAlt (scaledLayer, true, format);
                    if ((selectedSide >= 0) && (selectedSide <= 3))
                        this.HighlightSide ();
                    dirty = true;
                    if (suspendCount == 0 && pressed
                        && IsActive () && !initializing)
                        (host as IClickable).SetHitTarget (this, false);
                } else {
                    // The layer was being drawn directly; a size change now needs a separate
                    // buffer, taken from spareLayer if present, else created by Contrast.
                    if (scaledWidth != layer.GetOriginX () || scaledHeight != layer.GetOriginY ()) {
                        if (spareLayer != null) {
                            scaledLayer = spareLayer;
                            spareLayer = null;
                            if (!layer.StampMasked (2u, scaledLayer as PooledBitmap, scaledWidth, scaledHeight))
                                throw new InvalidStateException ();
                        } else {
                            scaledLayer = layer.Contrast (2u, scaledWidth, scaledHeight);
                            if (scaledLayer == null)
                                throw new InvalidStateException ();
                        }
                    }
                    canvas.TryInvokeWithFlagAlt (scaledLayer, true, format);
                    if ((selectedSide >= 0) && (selectedSide <= 3))
                        this.HighlightSide ();
                    dirty = true;
                    if (suspendCount == 0 && pressed
                        && IsActive () && !initializing)
                        (host as IClickable).SetHitTarget (this, false);
                }
            } else {
                // With no layer the canvas is only resized and filled; there are no corners to
                // redraw.
                canvas.ResizeAndFill (9u, this.Width (), this.Height (), format);
                dirty = true;
                if (suspendCount == 0 && pressed && IsActive ()
                    && !initializing)
                    (host as IClickable).SetHitTarget (this, false);
            }
        }
    }


    public int Width ()
    {
        return extent.Width;
    }


    public int Height ()
    {
        return extent.Height;
    }


    public Boolean IsPressed ()
    {
        return pressed;
    }


    /// <summary>
    /// Despite its name, this sets pressed to true; pressed must be true for drawing, hit testing
    /// and hit-target calls.
    /// </summary>
    public void Deactivate ()
    {
        if (!pressed) {
            pressed = true;
            dirty = true;
            if (suspendCount == 0 && pressed && IsActive ()
                && !initializing)
                (host as IClickable).SetHitTarget (this, false);
        }
    }


    /// <summary>
    /// Clears pressed; the check below omits pressed so the host hears about this change even
    /// though pressed is now false.
    /// </summary>
    public void Reset ()
    {
        if (pressed) {
            pressed = false;
            dirty = true;
            if (suspendCount == 0 && IsActive ()
                && !initializing)
                (host as IClickable).SetHitTarget (this, false);
        }
    }


    /// <summary>
    /// Flips pressed: false becomes true through Deactivate, true becomes false through Reset.
    /// </summary>
    public void Activate ()
    {
        if (!pressed)
            Deactivate ();
        else
            Reset ();
    }


    /// <summary>
    /// enabled true sets pressed, false clears it; this is the pressed flag, not the host state
    /// that IsEnabled reads.
    /// </summary>
    public void SetEnabled (Boolean enabled)
    {
        if (enabled)
            Deactivate ();
        else
            Reset ();
    }


    public Boolean IsEnabled ()
    {
        return ((IControlElement)host).IsEnabled ();
    }


    public Boolean IsActive ()
    {
        return ((IControlElement)host).IsActive ();
    }


    public Boolean IsDragging ()
    {
        return dragging;
    }


    /// <summary>
    /// Sets dragging, which IsHit and IsOver require before they select a side.
    /// </summary>
    public void BeginDrag ()
    {
        if (!dragging) {
            dragging = true;
            dirty = true;
            if (suspendCount == 0 && pressed && IsActive ()
                && !initializing)
                (host as IClickable).SetHitTarget (this, false);
        }
    }


    public void EndDrag ()
    {
        if (dragging) {
            dragging = false;
            dirty = true;
            if (suspendCount == 0 && pressed && IsActive ()
                && !initializing)
                (host as IClickable).SetHitTarget (this, false);
        }
    }


    /// <summary>
    /// Flips dragging, as Activate flips pressed.
    /// </summary>
    public void Collapse ()
    {
        if (!dragging)
            this.BeginDrag ();
        else
            this.EndDrag ();
    }


    /// <summary>
    /// Visibility is stored as the dragging flag: true calls BeginDrag, false calls EndDrag.
    /// </summary>
    public void SetVisible (Boolean visible)
    {
        if (visible)
            this.BeginDrag ();
        else
            this.EndDrag ();
    }


    /// <summary>
    /// True only inside the bounds while both pressed and the host's active state hold.
    /// </summary>
    internal Boolean ContainsPoint (Point point)
    {
        if (new Rectangle (origin.X, origin.Y, extent.Width, extent.Height)
            .Contains (point)) {
            if (IsPressed ()
                && IsActive ())
                return true;
            return false;
        }
        return false;
    }

    /// <summary>
    /// Takes coordinates relative to the control; the quadrant picks one candidate side, and that
    /// side is set only if the point lies inside its corner box.
    /// </summary>
    private void SelectSideAt (int x, int y)
    {
        if (x < 0 || x >= this.Width ())
            throw new InvalidArgumentException ();
        if (y < 0 || y >= this.Height ())
            throw new InvalidArgumentException ();
        if (scaledLayer != null) {
            // Width >> 1 halves by shifting: with a width of 100 the midpoint is 50, and x = 50
            // falls in the left half because the test is strictly greater.
            if (x > this.Width () >> 1) {
                if (y > this.Height () >> 1) {
                    if (x >= bottomRightX && x < bottomRightX + scaledLayer.GetOriginX ()
                        && y >= bottomRightY
                        && y < bottomRightY + scaledLayer.GetOriginY ()) {
                        SetSide (2);
                    }
                } else {
                    // The right-hand side box is as wide as the scaled buffer is tall, and as tall
                    // as it is wide.
                    if (x >= topRightX && x < topRightX + scaledLayer.GetOriginY ()
                        && y >= topRightY
                        && y < topRightY + scaledLayer.GetOriginX ())
                        SetSide (1);
                }
            } else {
                if (y > this.Height () >> 1) {
                    if (x >= bottomLeftX && x < bottomLeftX + scaledLayer.GetOriginY ()
                        && y >= bottomLeftY
                        && y < bottomLeftY + scaledLayer.GetOriginX ())
                        SetSide (3);
                } else {
                    if (x >= topLeftX && x < topLeftX + scaledLayer.GetOriginX ()
                        && y >= topLeftY
                        && y < topLeftY + scaledLayer.GetOriginY ())
                        SetSide (0);
                }
            }
        }
    }

    /// <summary>
    /// Claims any point inside the bounds while pressed and active, returning true even when no
    /// side is selected because of the dragging, enabled or busy checks.
    /// </summary>
    public Boolean IsHit (Point point)
    {
        int x = 0;
        int y = 0;
        bool handled = false;
        if (new Rectangle (origin.X, origin.Y, extent.Width, extent.Height)
            .Contains (point)) {
            if (IsPressed ()
                && IsActive ()) {
                if (IsDragging () && IsEnabled ()) {
                    if (busyCount == 0 || busyOverride) {
                        if (usePanel && GetControl () != null && panel == null)
                            panel = CollapsiblePanel.FindOwningPanel ((IControlElement)host);
                        if (usePanel)
                            CollapsiblePanel.RouteActivation (host, ref (handled));
                        x = point.X - this.Location ().X;
                        y = point.Y - this.Location ().Y;
                        this.SelectSideAt (x, y);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }


    /// <summary>
    /// Same path as IsHit but without looking up or notifying the panel.
    /// </summary>
    public Boolean IsOver (Point point)
    {
        int x = 0;
        int y = 0;
        if (new Rectangle (origin.X, origin.Y, extent.Width, extent.Height)
            .Contains (point)) {
            if (IsPressed ()
                && IsActive ()) {
                if (IsDragging () && IsEnabled ()) {
                    if (busyCount == 0 || busyOverride) {
                        x = point.X - this.Location ().X;
                        y = point.Y - this.Location ().Y;
                        this.SelectSideAt (x, y);
                    }
                }
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Skips drawing while suspended, not pressed or inactive, or when the clip misses the
    /// control's rectangle.
    /// </summary>
    public void Draw (Graphics graphics, Rectangle clip)
    {
        if (suspendCount == 0 && IsPressed ()
            && IsActive ()
            && clip.IntersectsWith (new Rectangle
                                  (new Point (origin.X, origin.Y), extent)))
            Render (graphics, clip);
    }


    private void Render (Graphics graphics, Rectangle clip)
    {
        if (suspendCount == 0 && IsPressed ()
            && IsActive ()) {
            // Clears dirty before painting; a resized canvas is rebuilt by Arrange, not here, so
            // only a missing canvas is created.
            dirty = false;
            if (canvas == null)
                RebuildCanvas ();
            if (graphics != null)
                canvas.PaintTo (graphics, this.Location ().X, this.Location ().Y);
        }
    }


    /// <summary>
    /// An image whose IsCompatibleWith check against the current layer succeeds is ignored; other
    /// images go through Desaturate, and that result, not the caller's image, is handed to
    /// ReplaceLayer.
    /// </summary>
    internal void SetBackground (PixelBuffer image)
    {
        if (image == null) {
            if (layer != null)
                ReplaceLayer (null);
        } else {
            if (layer != null) {
                if (layer.IsCompatibleWith (image)) {
                    return;
                } else
                    ReplaceLayer (image.Desaturate (2u));
            } else
                ReplaceLayer (image.Desaturate (2u));
        }
    }


    /// <summary>
    /// Takes ownership of image: it is disposed if compatible with the current layer, otherwise it
    /// becomes the new layer and the old layer is disposed.
    /// </summary>
    internal void ReplaceLayer (PixelBuffer image)
    {
        int scaledWidth = 0;
        int scaledHeight = 0;
        bool hadLayer = false;
        if (layer != null) {
            hadLayer = true;
            if (image != null && layer.IsCompatibleWith (image)) {
                image.Dispose ();
                image = null;
                return;
            }
            // When the scaled buffer is separate it moves to spareLayer so the new layer can reuse
            // it.
            if (scaledLayer == layer)
                scaledLayer = null;
            else {
                spareLayer = scaledLayer;
                scaledLayer = null;
            }
            layer.Dispose ();
            layer = null;
        } else {
            if (image == null)
                return;
            else
                hadLayer = false;
        }
        // The layout below needs the canvas size, so a missing canvas is created first.
        if (canvas == null)
            RebuildCanvas ();
        if (image != null) {
            layer = image;
            if
            (!(layer.TryDispatchTenRefsPlain (canvas.GetOriginX (), canvas.GetOriginY (), ref (scaledWidth), ref (scaledHeight),
                       ref (topLeftX), ref (topLeftY), ref (topRightX), ref (topRightY),
                       ref (bottomRightX), ref (bottomRightY), ref (bottomLeftX), ref (bottomLeftY), false)))
                throw new InvalidStateException ();
            // An exact fit lets the layer serve as its own scaled buffer, as in RebuildCanvas.
            if (scaledWidth == layer.GetOriginX () && scaledHeight == layer.GetOriginY ())
                scaledLayer = layer;
            else {
                if (spareLayer != null) {
                    scaledLayer = spareLayer;
                    spareLayer = null;
                    if (!layer.StampMasked (2u, scaledLayer as PooledBitmap, scaledWidth, scaledHeight))
                        throw new InvalidStateException ();
                } else {
                    scaledLayer = layer.Contrast (2u, scaledWidth, scaledHeight);
                    if (scaledLayer == null)
                        throw new InvalidStateException ();
                }
            }
            // The flag passed to the canvas draw tells whether a previous layer was replaced or
            // this is the first layer.
            if (hadLayer)
                canvas.TryInvokeWithFlagAlt (scaledLayer, true, format);
            else
                canvas.TryInvokeWithFlagAlt (scaledLayer, false, format);
            if ((selectedSide >= 0) && (selectedSide <= 3))
                this.HighlightSide ();
            dirty = true;
            if (suspendCount == 0 && pressed && IsActive ()
                && !initializing)
                (host as IClickable).SetHitTarget (this, false);
        } else {
            // Clearing the background resets the canvas at the control's current size without any
            // corner drawing.
            canvas.TryInvokeWithIntsAndFlags (this.Width (), this.Height (), true, format);
            dirty = true;
            if (suspendCount == 0 && pressed && IsActive ()
                && !initializing)
                (host as IClickable).SetHitTarget (this, false);
        }
    }


    internal Boolean HasLayer ()
    {
        if (layer != null)
            return true;
        return false;
    }


    public void Show ()
    {
        // Each Show must be matched by one Arrange.
        suspendCount++;
    }


    /// <summary>
    /// Unmatched Arrange calls throw; the outermost one rebuilds the canvas if its size is stale,
    /// or else only notifies the host, and both need dirty set and construction finished.
    /// </summary>
    public void Arrange ()
    {
        suspendCount--;
        if (suspendCount < 0)
            throw new InvalidStateException ();
        if (suspendCount == 0 && dirty && !initializing) {
            if (canvas == null || canvas.GetOriginX () != this.Width ()
                || canvas.GetOriginY () != this.Height ())
                RebuildCanvas ();
            else {
                if (pressed && IsActive ())
                    (host as IClickable).SetHitTarget (this, false);
            }
        }
    }


    /// <summary>
    /// Always throws, so nothing can be attached beneath this control.
    /// </summary>
    public void SetParent (IControlElement parent)
    {
        throw new InvalidStateException ();
    }


    /// <summary>
    /// The color is ignored.
    /// </summary>
    public void SetBackColor (Color color)
    {
        return;
    }


    /// <summary>
    /// Returns the current suspend depth.
    /// </summary>
    public int GetKind ()
    {
        return suspendCount;
    }


    /// <summary>
    /// True exactly when the location is (0, 0); IsReadOnly applies the same test.
    /// </summary>
    public bool IsLocked ()
    {
        Point location = this.Location ();
        if (location.X == 0 && this.Location ().Y == 0)
            return true;
        return false;
    }


    public bool IsReadOnly ()
    {
        Point location = this.Location ();
        if (location.X == 0 && this.Location ().Y == 0)
            return true;
        return false;
    }


    /// <summary>
    /// The first of nested calls saves the current cursor and switches to the wait cursor; deeper
    /// calls only count.
    /// </summary>
    public void Update ()
    {
        busyCount++;
        if (busyCount == 1) {
            savedCursor = cursor;
            cursor = AppEnvironment.WaitCursor;
        }
    }


    /// <summary>
    /// Restores the saved cursor when the count returns to zero; more Repaint than Update calls
    /// throw.
    /// </summary>
    public void Repaint ()
    {
        busyCount--;
        if (busyCount < 0)
            throw new InvalidStateException ();
        if (busyCount == 0)
            cursor = savedCursor;
    }


    /// <summary>
    /// Hides the wait cursor from callers by reporting the cursor that will come back after
    /// Repaint.
    /// </summary>
    public Cursor GetCursor ()
    {
        if (cursor == AppEnvironment.WaitCursor)
            return savedCursor;
        return cursor;
    }


    /// <summary>
    /// While busy, the new cursor is stored as the one to restore, so it takes effect when the last
    /// Repaint runs.
    /// </summary>
    public void SetCursor (Cursor newCursor)
    {
        if (newCursor == null)
            throw new InvalidArgumentException ();
        if (newCursor == AppEnvironment.WaitCursor)
            throw new InvalidArgumentException ();
        if (cursor == AppEnvironment.WaitCursor)
            savedCursor = newCursor;
        else
            cursor = newCursor;
    }


    /// <summary>
    /// Returns the Update nesting depth.
    /// </summary>
    public int GetLayer ()
    {
        return busyCount;
    }


    /// <summary>
    /// Callback run by NotifyRotationChanged after a side change, once an owning panel has been
    /// found.
    /// </summary>
    public delegate void RotationChangedHandler (RotationControl control);
}
