/*
 * Implements a lightweight element drawn inside a host Control. It composes two equally sized
 * images into an off-screen PooledBitmap surface, marks one of them as the active slot, and lets
 * pointer hits inside its bounds pick slot 0 or slot 1. Changes to location, size, images or state
 * set isDirty and, when painting is possible, ask the host through IClickable.SetHitTarget to
 * redraw. Show and Arrange bracket batches of such changes so the surface is rebuilt once, when
 * the outermost Arrange runs. Update and Repaint form a second counted pair that swaps in the wait
 * cursor while busy, and constructed instances are recorded in a static, lock-guarded table that
 * grows in blocks of 1024.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The host reaches the element through IPointerTarget and IControlElement, while the element
/// reaches back by casting the host to IControlElement and IClickable.
/// </summary>
internal sealed class CreationControl : ControlBase, IPointerTarget, IControlElement
{
    /// <summary>
    /// The overloads below all funnel into Create. Flags they do not take default to true (visible,
    /// enabled, panel tracking), and the handler defaults to null.
    /// </summary>
    internal static CreationControl CreateDefault(IControlElement parent, uint format, Point location, Size size)
    {
        return CreationControl.Create(parent, format, location, size, null, true, true, true);
    }

    internal static CreationControl CreateWithHandler(IControlElement parent, uint format, Point location, Size size, CreationChangedHandler handler)
    {
        return CreationControl.Create(parent, format, location, size, handler, true, true, true);
    }

    internal static CreationControl CreateWithHandlerAndFlag(IControlElement parent, uint format, Point location, Size size, CreationChangedHandler handler, bool visible)
    {
        return CreationControl.Create(parent, format, location, size, handler, visible, true, true);
    }

    internal static CreationControl CreateWithOptions(IControlElement parent, uint format, Point location, Size size, CreationChangedHandler handler, bool visible, bool enabled)
    {
        return CreationControl.Create(parent, format, location, size, handler, visible, enabled, true);
    }

    /// <summary>
    /// A null parent is rejected before anything is built. The element is then constructed and
    /// handed to parent.SetParent. The constructor casts parent to Control, so a parent that is not
    /// a Control fails there with InvalidCastException before SetParent is reached.
    /// </summary>
    internal static CreationControl Create(IControlElement parent, uint format, Point location, Size size, CreationChangedHandler handler, bool visible, bool enabled, bool trackPanel)
    {
        CreationControl result = null;
        if (parent == null)
        {
            throw new InvalidArgumentException();
        }
        result = new CreationControl(parent, format, location, size, handler, visible, enabled, trackPanel);
        parent.SetParent(result);
        return result;
    }

    private CreationControl(IControlElement parent, uint format, Point location, Size size, CreationChangedHandler handler, bool visible, bool enabled, bool trackPanel)
    {
        // Opens a suspend bracket so the setters below only record state. The matching Arrange
        // further down closes it, but isConstructing is still true then, so it neither builds the
        // surface nor notifies the host. The surface is therefore built later, by PaintSurface or
        // ApplyImages.
        this.Show();
        this.changedHandler = handler;
        this.host = (Control) parent;
        this.format = format;
        this.trackPanel = trackPanel;
        // Seeds the size with 1x1 so SetSize below sees a change for any other requested size. A
        // requested 1x1 is left as is, and a width or height below 1 throws from SetLeft or
        // SetTop.
        this.size = new Size(1, 1);
        this.SetLocation(location);
        this.SetSize(size);
        this.SetVisible(visible);
        this.SetEnabled(enabled);
        this.Arrange();
        // Registration happens before isConstructing is cleared, so the element is in the static
        // table before it can ever notify the host.
        CreationControl.RegisterInstance(this);
        this.isConstructing = false;
    }

    private static void RegisterInstance(CreationControl control)
    {
        int num = 0;
        CreationControl[] array = null;
        if (control == null)
        {
            throw new InvalidArgumentException();
        }
        try
        {
            do
            {
                // Spins until TryEnter takes the lock and sets num to nonzero. num is later passed
                // to Exit, and it tells the catch block whether the lock is held.
                CreationControl.registryLock.TryEnter(ref num);
            }
            while (num == 0);
            // A control already in the table throws here, but the catch below releases the lock
            // and swallows the exception. A repeated registration therefore returns without
            // changing the table.
            for (int i = 0; i < CreationControl.instances.Length; i++)
            {
                if (CreationControl.instances[i] == control)
                {
                    throw new InvalidStateException();
                }
            }
            // Reuses the first empty entry and leaves the table size unchanged.
            for (int j = 0; j < CreationControl.instances.Length; j++)
            {
                if (CreationControl.instances[j] == null)
                {
                    CreationControl.instances[j] = control;
                    CreationControl.registryLock.Exit(num);
                    return;
                }
            }
            // With no empty entry, the table grows by 1024 entries and the old ones are copied
            // across, clearing the old array as it goes. For example, a full table of 1024 becomes
            // 2048 entries with the new control at index 1024.
            array = CreationControl.instances;
            CreationControl.instances = new CreationControl[array.Length + 1024];
            for (int k = 0; k < array.Length; k++)
            {
                CreationControl.instances[k] = array[k];
                array[k] = null;
            }
            CreationControl.instances[array.Length] = control;
            for (int l = array.Length + 1; l < CreationControl.instances.Length; l++)
            {
                CreationControl.instances[l] = null;
            }
            array = null;
            CreationControl.registryLock.Exit(num);
        }
        catch (Exception)
        {
            // Any failure, including the duplicate case, ends here. The lock is released only if
            // it was actually acquired, and the exception is not rethrown.
            if (num != 0)
            {
                CreationControl.registryLock.Exit(num);
            }
        }
    }

    public Point Location()
    {
        return this.location;
    }

    internal PixelBuffer GetSlotImage(uint slot)
    {
        // Bounds-checks slot against the two image entries. An empty entry returns null; otherwise
        // the method returns the result of Desaturate(14u) on the stored image rather than the
        // stored entry itself.
        if ((long)(ulong)slot >= (long)((ulong)this.images.Length))
        {
            throw new InvalidArgumentException();
        }
        if (this.images[(int)slot] == null)
        {
            return null;
        }
        return this.images[(int)slot].Desaturate(14u);
    }

    public Size ElementSize()
    {
        return this.size;
    }

    internal int GetActiveSlot()
    {
        return this.activeSlot;
    }

    private void NotifySlotChanged()
    {
        // Resolves and caches the owning CollapsiblePanel on first use when trackPanel is set. The
        // popup count, the changedHandler callback and the section activation run only when such a
        // panel was found. With trackPanel false, or with no owning panel, a slot change raises no
        // callback.
        if (this.trackPanel && this.GetHostControl() != null && this.owningPanel == null)
        {
            this.owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)this.host);
        }
        if (this.owningPanel != null)
        {
            this.owningPanel.CountPopupEntry();
            if (this.changedHandler != null)
            {
                this.changedHandler(this);
            }
            TitledStackPanel.ActivateSection((IControlElement)this.host);
        }
    }

    private void ToggleSlotHighlight()
    {
        // Passes the active slot's origin and the shared slot size to the surface, together with
        // the constant 2. The size comes from scaledImages[0] because both images must be equal in
        // size. SetActiveSlot calls this on the old slot before changing activeSlot and on the new
        // slot after. A false return, or an activeSlot outside 0..1, throws InvalidStateException.
        switch (this.activeSlot)
        {
            case 0:
            {
                bool flag = false;
                if (!this.surface.TryInvokeFiveIntsRefBool(this.firstSlotX, this.firstSlotY, this.scaledImages[0].GetOriginX(), this.scaledImages[0].GetOriginY(), 2, ref flag))
                {
                    throw new InvalidStateException();
                }
                break;
            }
            case 1:
            {
                bool flag = false;
                if (!this.surface.TryInvokeFiveIntsRefBool(this.secondSlotX, this.secondSlotY, this.scaledImages[0].GetOriginX(), this.scaledImages[0].GetOriginY(), 2, ref flag))
                {
                    throw new InvalidStateException();
                }
                break;
            }
            default:
                throw new InvalidStateException();
        }
    }

    internal void SetActiveSlot(int slot)
    {
        // Accepts 0 or 1, and choosing the current slot does nothing and raises no notification.
        // The highlight steps run only when images are loaded, but NotifySlotChanged runs for
        // every real change, with or without images.
        if (slot >= 0 && slot <= 1)
        {
            if (slot != this.activeSlot)
            {
                if (this.scaledImages[0] != null && this.activeSlot >= 0 && this.activeSlot <= 1)
                {
                    this.ToggleSlotHighlight();
                }
                this.activeSlot = slot;
                if (this.scaledImages[0] != null)
                {
                    this.ToggleSlotHighlight();
                    this.isDirty = true;
                    if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
                    {
                        ((IClickable)this.host).SetHitTarget(this, false);
                    }
                }
                this.NotifySlotChanged();
            }
            return;
        }
        // Any other value clears the selection to -1 when allowNoSlot is set, removing the old
        // highlight first. This path notifies even if no slot was active before. Without
        // allowNoSlot it throws.
        if (this.allowNoSlot)
        {
            if (this.scaledImages[0] != null && this.activeSlot >= 0 && this.activeSlot <= 1)
            {
                this.ToggleSlotHighlight();
                this.isDirty = true;
                if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
                {
                    ((IClickable)this.host).SetHitTarget(this, false);
                }
            }
            this.activeSlot = -1;
            this.NotifySlotChanged();
            return;
        }
        throw new InvalidArgumentException();
    }

    public void SetLocation(Point location)
    {
        // Accepts any point without checks. Geometry changes pass true as SetHitTarget's second
        // argument, as SetLeft and SetTop do, while content and state changes pass false. The host
        // is contacted only when no suspend bracket is open, isPressed is set, the host is active
        // and construction has finished; the same four-part test recurs throughout.
        this.location = location;
        this.isDirty = true;
        if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
        {
            ((IClickable)this.host).SetHitTarget(this, true);
        }
    }

    public void SetSize(Size size)
    {
        // Both setters run inside this method's own Show/Arrange bracket. Going from 10x10 to
        // 20x30, for example, therefore rebuilds the surface once, at the final Arrange, instead
        // of once per dimension.
        if (size.Width != this.Width() || size.Height != this.Height())
        {
            this.Show();
            this.SetLeft(size.Width);
            this.SetTop(size.Height);
            this.Arrange();
        }
    }

    public void SetLeft(int width)
    {
        // Sets the width. Values below 1 throw, and an unchanged width does nothing.
        if (width < 1)
        {
            throw new InvalidArgumentException();
        }
        if (width != this.size.Width)
        {
            this.Show();
            this.size = new Size(width, this.size.Height);
            this.isDirty = true;
            this.Arrange();
            if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, true);
            }
        }
    }

    public void SetTop(int height)
    {
        // Sets the height, following the same rules as SetLeft.
        if (height < 1)
        {
            throw new InvalidArgumentException();
        }
        if (height != this.size.Height)
        {
            this.Show();
            this.size = new Size(this.size.Width, height);
            this.isDirty = true;
            this.Arrange();
            if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, true);
            }
        }
    }

    public Control GetHostControl()
    {
        return this.host;
    }

    private void RebuildSurface()
    {
        // Brings the surface and the scaled images in line with the current size. A missing
        // surface is only created, and the method returns without composing images. A surface
        // already of the right size is left alone. GetOriginX and GetOriginY are compared with
        // widths and heights throughout, so here they serve as buffer dimensions.
        int width = 0;
        int height = 0;
        if (this.surface == null)
        {
            this.surface = PooledBitmap.CreateWithFormat(9u, this.Width(), this.Height(), this.format);
            return;
        }
        if (this.surface.GetOriginX() == this.Width() && this.surface.GetOriginY() == this.Height())
        {
            return;
        }
        // With no images loaded, the surface is just resized and the host is told to redraw.
        if (this.images[0] == null)
        {
            this.surface.ResizeAndFill(9u, this.Width(), this.Height(), this.format);
            this.isDirty = true;
            if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
            return;
        }
        this.surface.ResizeAndFill(9u, this.Width(), this.Height(), this.format);
        // Asks the first image for the slot size (width, height) and the two slot origins that fit
        // the new surface size. Those origins drive highlighting and SelectSlotAt.
        if (!this.images[0].TryDispatchSixRefs(this.surface.GetOriginX(), this.surface.GetOriginY(), ref width, ref height, ref this.firstSlotX, ref this.firstSlotY, ref this.secondSlotX, ref this.secondSlotY, false))
        {
            throw new InvalidStateException();
        }
        // scaledImages[i] is either the original buffer itself, when its size already fits, or a
        // separate buffer of the fitted size. spareImages holds unused separate buffers so they
        // can be refilled instead of allocated. Here the originals were shown directly but no
        // longer fit, so each slot gets either a spare refilled by StampMasked or a new buffer
        // from Contrast.
        if (this.scaledImages[0] == this.images[0])
        {
            if (this.images[0].GetOriginX() != width || this.images[0].GetOriginY() != height)
            {
                for (int i = 0; i < this.images.Length; i++)
                {
                    if (this.spareImages[i] != null)
                    {
                        this.scaledImages[i] = this.spareImages[i];
                        this.spareImages[i] = null;
                        if (!this.images[i].StampMasked(14u, this.scaledImages[i] as PooledBitmap, width, height))
                        {
                            throw new InvalidStateException();
                        }
                    }
                    else
                    {
                        this.scaledImages[i] = this.images[i].Contrast(14u, width, height);
                        if (this.scaledImages[i] == null)
                        {
                            throw new InvalidStateException();
                        }
                    }
                }
            }
        }
        else if (width != this.scaledImages[0].GetOriginX() || height != this.scaledImages[0].GetOriginY())
        {
            // The scaled buffers no longer fit. If the originals now fit exactly, the scaled
            // buffers are parked as spares and the originals are used directly; otherwise the
            // existing scaled buffers are refilled at the new size.
            if (this.images[0].GetOriginX() == width && this.images[0].GetOriginY() == height)
            {
                for (int i = 0; i < this.images.Length; i++)
                {
                    this.spareImages[i] = this.scaledImages[i];
                    this.scaledImages[i] = this.images[i];
                }
            }
            else
            {
                for (int i = 0; i < this.images.Length; i++)
                {
                    if (!this.images[i].StampMasked(14u, this.scaledImages[i] as PooledBitmap, width, height))
                    {
                        throw new InvalidStateException();
                    }
                }
            }
        }
        // Recomposes both slots onto the surface, then reapplies the active slot's highlight over
        // the new composition.
        this.surface.ComposeFromPair(this.scaledImages[0], this.scaledImages[1], true, this.format);
        if (this.activeSlot >= 0 && this.activeSlot <= 1)
        {
            this.ToggleSlotHighlight();
        }
        this.isDirty = true;
        if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
        {
            ((IClickable)this.host).SetHitTarget(this, false);
        }
    }

    public int Width()
    {
        return this.size.Width;
    }

    public int Height()
    {
        return this.size.Height;
    }

    public bool IsPressed()
    {
        return this.isPressed;
    }

    public void Deactivate()
    {
        // Despite its name, this sets isPressed, and SetEnabled(true) relies on that. isPressed
        // gates drawing, hit tests and host notifications.
        if (!this.isPressed)
        {
            this.isPressed = true;
            this.isDirty = true;
            if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    public void Reset()
    {
        if (this.isPressed)
        {
            this.isPressed = false;
            this.isDirty = true;
            // The host test leaves out isPressed, which is now false. The host is therefore still
            // asked to redraw the area the element stops painting.
            if (this.suspendDepth == 0 && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    public void Activate()
    {
        // Flips isPressed.
        if (!this.isPressed)
        {
            this.Deactivate();
            return;
        }
        this.Reset();
    }

    public void SetEnabled(bool enabled)
    {
        // Maps enabled onto isPressed: true calls Deactivate, which sets it, and false calls
        // Reset, which clears it.
        if (enabled)
        {
            this.Deactivate();
            return;
        }
        this.Reset();
    }

    public bool IsEnabled()
    {
        // Reports the host's state, not isPressed.
        return ((IControlElement)this.host).IsEnabled();
    }

    public bool IsActive()
    {
        return ((IControlElement)this.host).IsActive();
    }

    public bool IsDragging()
    {
        return this.dragging;
    }

    public void BeginDrag()
    {
        // Sets dragging. SetVisible(true) relies on this, and IsHit and IsOver require it before
        // they select a slot.
        if (!this.dragging)
        {
            this.dragging = true;
            this.isDirty = true;
            if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    public void EndDrag()
    {
        if (this.dragging)
        {
            this.dragging = false;
            this.isDirty = true;
            if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    public void Collapse()
    {
        // Flips dragging.
        if (!this.dragging)
        {
            this.BeginDrag();
            return;
        }
        this.EndDrag();
    }

    public void SetVisible(bool visible)
    {
        // Maps visible onto dragging through BeginDrag and EndDrag.
        if (visible)
        {
            this.BeginDrag();
            return;
        }
        this.EndDrag();
    }

    internal bool ContainsPoint(Point point)
    {
        // A point counts only when it lies inside the bounds, isPressed is set and the host is
        // active. Rectangle.Contains excludes the right and bottom edges.
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsActive())
            {
                return true;
            }
            return false;
        }
        return false;
    }

    private void SelectSlotAt(int x, int y)
    {
        // Takes coordinates relative to the element's top-left corner and throws if they fall
        // outside its size. With no images loaded, nothing is selected.
        if (x < 0 || x >= this.Width())
        {
            throw new InvalidArgumentException();
        }
        if (y < 0 || y >= this.Height())
        {
            throw new InvalidArgumentException();
        }
        if (this.scaledImages[0] != null)
        {
            // When the slots share a row, slot 1 is tested for x at or beyond secondSlotX and slot
            // 0 otherwise. With slots at (2,2) and (20,2) and 16x16 images, x=25,y=10 selects slot
            // 1, while x=19 falls between the slots and selects nothing.
            if (this.firstSlotY == this.secondSlotY)
            {
                if (x >= this.secondSlotX)
                {
                    if (x < this.secondSlotX + this.scaledImages[0].GetOriginX() && y >= this.secondSlotY && y < this.secondSlotY + this.scaledImages[0].GetOriginY())
                    {
                        this.SetActiveSlot(1);
                    }
                    return;
                }
                if (x >= this.firstSlotX && x < this.firstSlotX + this.scaledImages[0].GetOriginX() && y >= this.firstSlotY && y < this.firstSlotY + this.scaledImages[0].GetOriginY())
                {
                    this.SetActiveSlot(0);
                }
                return;
            }
            else
            {
                // Otherwise the slots must share a column, or InvalidStateException is thrown. The
                // same test is then made along y.
                if (this.firstSlotX != this.secondSlotX)
                {
                    throw new InvalidStateException();
                }
                if (y >= this.secondSlotY)
                {
                    if (y < this.secondSlotY + this.scaledImages[0].GetOriginY() && x >= this.secondSlotX && x < this.secondSlotX + this.scaledImages[0].GetOriginX())
                    {
                        this.SetActiveSlot(1);
                    }
                    return;
                }
                if (y >= this.firstSlotY && y < this.firstSlotY + this.scaledImages[0].GetOriginY() && x >= this.firstSlotX && x < this.firstSlotX + this.scaledImages[0].GetOriginX())
                {
                    this.SetActiveSlot(0);
                }
            }
        }
    }

    public bool IsHit(Point point)
    {
        int key = 0;
        int i = 0;
        bool flag = false;
        // Returns true for any point inside the bounds while isPressed is set and the host is
        // active, whether or not a slot was picked. A slot is selected only when dragging is set,
        // the host is enabled and no Update bracket is open; allowWhileBusy lifts the last
        // condition. With trackPanel, the owning panel is resolved first and the activation routed
        // through CollapsiblePanel, whose flag result is not read.
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsActive())
            {
                if (this.IsDragging() && this.IsEnabled() && (this.busyDepth == 0 || this.allowWhileBusy))
                {
                    if (this.trackPanel && this.GetHostControl() != null && this.owningPanel == null)
                    {
                        this.owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)this.host);
                    }
                    if (this.trackPanel)
                    {
                        CollapsiblePanel.RouteActivation(this.host, ref flag);
                    }
                    // Converts to element-relative coordinates. The bounds check above keeps them
                    // within the range SelectSlotAt accepts.
                    key = (point.X - this.Location().X);
                    i = (point.Y - this.Location().Y);
                    this.SelectSlotAt(key, i);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    public bool IsOver(Point point)
    {
        int key = 0;
        int i = 0;
        // Applies the same tests and selection as IsHit, but without resolving or routing through
        // the owning panel.
        if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
        {
            if (this.IsPressed() && this.IsActive())
            {
                if (this.IsDragging() && this.IsEnabled() && (this.busyDepth == 0 || this.allowWhileBusy))
                {
                    key = (point.X - this.Location().X);
                    i = (point.Y - this.Location().Y);
                    this.SelectSlotAt(key, i);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    public void Draw(Graphics graphics, Rectangle clip)
    {
        // Skips painting while suspended, when isPressed is clear, when the host is inactive, or
        // when the clip misses the bounds.
        if (this.suspendDepth == 0 && this.IsPressed() && this.IsActive() && clip.IntersectsWith(new Rectangle(new Point(this.location.X, this.location.Y), this.size)))
        {
            this.PaintSurface(graphics, clip);
        }
    }

    private void PaintSurface(Graphics graphics, Rectangle clip)
    {
        if (this.suspendDepth == 0 && this.IsPressed() && this.IsActive())
        {
            // isDirty is cleared even when graphics is null, so a call with a null Graphics still
            // counts as a paint.
            this.isDirty = false;
            if (graphics != null)
            {
                // A surface that was never built is built here. RebuildSurface only creates it in
                // this case and composes no images.
                if (this.surface == null)
                {
                    this.RebuildSurface();
                }
                this.surface.PaintTo(graphics, this.Location().X, this.Location().Y);
            }
        }
    }

    internal void SetImages(PixelBuffer[] source)
    {
        PixelBuffer[] array = null;
        bool flag = false;
        bool flag2 = true;
        // A null array, a null entry or entries of differing size all count as a request to clear.
        // That request reaches ApplyImages(null) only when images are loaded. A wrong array length
        // throws.
        if (source != null)
        {
            if ((long)source.Length != (long)((ulong)this.images.Length))
            {
                throw new InvalidArgumentException();
            }
            flag = false;
            for (int i = 0; i < this.images.Length; i++)
            {
                if (source[i] == null)
                {
                    flag = true;
                    break;
                }
                if (i > 0)
                {
                    if (source[0].GetOriginX() != source[i].GetOriginX())
                    {
                        flag = true;
                        break;
                    }
                    if (source[0].GetOriginY() != source[i].GetOriginY())
                    {
                        flag = true;
                        break;
                    }
                }
            }
        }
        else
        {
            flag = true;
        }
        if (flag)
        {
            if (this.images[0] != null)
            {
                this.ApplyImages(null);
            }
            return;
        }
        // If every current image is compatible with its counterpart, nothing changes.
        if (this.images[0] != null)
        {
            flag2 = true;
            for (int i = 0; i < this.images.Length; i++)
            {
                if (!this.images[i].IsCompatibleWith(source[i]))
                {
                    flag2 = false;
                    break;
                }
            }
            if (flag2)
            {
                return;
            }
            // Builds Desaturate(14u) results for each source entry, so ApplyImages owns these
            // results and not the caller's entries. If any result is null, the ones already made
            // are disposed and ApplyImages receives null, which clears the loaded images.
            array = new PixelBuffer[this.images.Length];
            for (int j = 0; j < this.images.Length; j++)
            {
                array[j] = source[j].Desaturate(14u);
                if (array[j] == null)
                {
                    for (int k = 0; k < j; k++)
                    {
                        array[k].Dispose();
                        array[k] = null;
                    }
                    array = null;
                    break;
                }
            }
            this.ApplyImages(array);
            return;
        }
        // With no images loaded yet, the same copy step runs without the compatibility check.
        array = new PixelBuffer[this.images.Length];
        for (int j = 0; j < this.images.Length; j++)
        {
            array[j] = source[j].Desaturate(14u);
            if (array[j] == null)
            {
                for (int k = 0; k < j; k++)
                {
                    array[k].Dispose();
                    array[k] = null;
                }
                array = null;
                break;
            }
        }
        this.ApplyImages(array);
    }

    internal void ApplyImages(PixelBuffer[] source)
    {
        int key = 0;
        int i = 0;
        bool flag = false;
        bool flag2 = false;
        bool flag3 = true;
        bool flag4 = false;
        // Takes ownership of the entries in source: each is either moved into images, with its
        // source entry set to null, or disposed. A null or invalid array (a null entry or unequal
        // sizes) disposes whatever was passed and clears the element. A wrong length throws before
        // anything is disposed.
        if (source != null)
        {
            if ((long)source.Length != (long)((ulong)this.images.Length))
            {
                throw new InvalidArgumentException();
            }
            flag2 = false;
            for (int j = 0; j < this.images.Length; j++)
            {
                if (source[j] == null)
                {
                    flag2 = true;
                    break;
                }
                if (j > 0)
                {
                    if (source[0].GetOriginX() != source[j].GetOriginX())
                    {
                        flag2 = true;
                        break;
                    }
                    if (source[0].GetOriginY() != source[j].GetOriginY())
                    {
                        flag2 = true;
                        break;
                    }
                }
            }
            if (flag2)
            {
                for (int k = 0; k < this.images.Length; k++)
                {
                    if (source[k] != null)
                    {
                        source[k].Dispose();
                        source[k] = null;
                    }
                }
            }
        }
        else
        {
            flag2 = true;
        }
        // The surface must exist before its size is read for the layout below.
        if (this.surface == null)
        {
            this.RebuildSurface();
        }
        if (this.images[0] != null)
        {
            // flag records that images were loaded on entry.
            flag = true;
            if (!flag2)
            {
                // For each slot, a compatible new entry is disposed and the old image kept, and
                // flag4 marks that at least one was kept. If all entries are compatible, the call
                // ends here.
                flag3 = true;
                for (int j = 0; j < this.images.Length; j++)
                {
                    if (!this.images[j].IsCompatibleWith(source[j]))
                    {
                        flag3 = false;
                    }
                    else
                    {
                        source[j].Dispose();
                        source[j] = null;
                        flag4 = true;
                    }
                }
                if (flag3)
                {
                    return;
                }
            }
            // When no slot was kept and the new images match the old size, the current slot size
            // is reused, TryDispatchSixRefs below is skipped, and flag4 now means the layout is
            // known. Every old image is then disposed. A separate scaled buffer moves to
            // spareImages for reuse, while a scaled buffer that was the original itself is just
            // dropped.
            if (!flag4)
            {
                if (!flag2 && this.images[0].GetOriginX() == source[0].GetOriginX() && this.images[0].GetOriginY() == source[0].GetOriginY())
                {
                    flag4 = true;
                    key = this.scaledImages[0].GetOriginX();
                    i = this.scaledImages[0].GetOriginY();
                }
                for (int j = 0; j < this.images.Length; j++)
                {
                    if (this.scaledImages[j] == this.images[j])
                    {
                        this.scaledImages[j] = null;
                    }
                    else
                    {
                        this.spareImages[j] = this.scaledImages[j];
                        this.scaledImages[j] = null;
                    }
                    this.images[j].Dispose();
                    this.images[j] = null;
                }
            }
            else
            {
                // When some slots were kept, the layout stays as it was and only the slots
                // receiving a new entry release their old image.
                key = this.scaledImages[0].GetOriginX();
                i = this.scaledImages[0].GetOriginY();
                for (int j = 0; j < this.images.Length; j++)
                {
                    if (source[j] != null)
                    {
                        if (this.scaledImages[j] == this.images[j])
                        {
                            this.scaledImages[j] = null;
                        }
                        else
                        {
                            this.spareImages[j] = this.scaledImages[j];
                            this.scaledImages[j] = null;
                        }
                        this.images[j].Dispose();
                        this.images[j] = null;
                    }
                }
            }
        }
        else
        {
            // Nothing was loaded and nothing is to be loaded, so there is nothing to change.
            if (flag2)
            {
                return;
            }
            flag = false;
        }
        if (!flag2)
        {
            // Unless the layout is already known, computes the slot size into key and i, and the
            // slot origins, from the first new image.
            if (!flag4 && !source[0].TryDispatchSixRefs(this.surface.GetOriginX(), this.surface.GetOriginY(), ref key, ref i, ref this.firstSlotX, ref this.firstSlotY, ref this.secondSlotX, ref this.secondSlotY, false))
            {
                throw new InvalidStateException();
            }
            // Each installed image is used directly when it already has the slot size. Otherwise a
            // spare buffer is refilled with StampMasked, or a new one is made with Contrast.
            // Example: loading 32x32 images over old 32x32 ones shown at 24x24 reuses key=24,
            // i=24, and the spares parked above are refilled at 24x24.
            for (int j = 0; j < this.images.Length; j++)
            {
                if (source[j] != null)
                {
                    this.images[j] = source[j];
                    source[j] = null;
                    if (this.images[j].GetOriginX() == key && this.images[j].GetOriginY() == i)
                    {
                        this.scaledImages[j] = this.images[j];
                    }
                    else if (this.spareImages[j] != null)
                    {
                        this.scaledImages[j] = this.spareImages[j];
                        this.spareImages[j] = null;
                        if (!this.images[j].StampMasked(14u, this.scaledImages[j] as PooledBitmap, key, i))
                        {
                            throw new InvalidStateException();
                        }
                    }
                    else
                    {
                        this.scaledImages[j] = this.images[j].Contrast(14u, key, i);
                        if (this.scaledImages[j] == null)
                        {
                            throw new InvalidStateException();
                        }
                    }
                }
            }
            // Passes true to ComposeFromPair only when images were loaded on entry and the layout
            // was recomputed. A first load or a kept layout passes false.
            if (flag && !flag4)
            {
                this.surface.ComposeFromPair(this.scaledImages[0], this.scaledImages[1], true, this.format);
            }
            else
            {
                this.surface.ComposeFromPair(this.scaledImages[0], this.scaledImages[1], false, this.format);
            }
            if (this.activeSlot >= 0 && this.activeSlot <= 1)
            {
                this.ToggleSlotHighlight();
            }
            this.isDirty = true;
            if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
            return;
        }
        // On the clearing path, the surface receives the element's size, true and the format, and
        // is then marked dirty and the host told to redraw.
        this.surface.TryInvokeWithIntsAndFlags(this.Width(), this.Height(), true, this.format);
        this.isDirty = true;
        if (this.suspendDepth == 0 && this.isPressed && this.IsActive() && !this.isConstructing)
        {
            ((IClickable)this.host).SetHitTarget(this, false);
        }
    }

    internal bool HasImages()
    {
        // Checks only the first entry, because both entries are installed and released together.
        return this.images[0] != null;
    }

    public void Show()
    {
        // Opens a suspend bracket, and each call must be matched by Arrange. While any bracket is
        // open, no surface rebuild or host notification happens.
        this.suspendDepth++;
    }

    public void Arrange()
    {
        // Closes a bracket and throws if there are more closes than opens. Once construction has
        // finished, the outermost close acts on pending changes. A missing or wrongly sized
        // surface is rebuilt; only otherwise is the host asked here to redraw. isDirty is cleared
        // in PaintSurface, not here.
        this.suspendDepth--;
        if (this.suspendDepth < 0)
        {
            throw new InvalidStateException();
        }
        if (this.suspendDepth == 0 && this.isDirty && !this.isConstructing)
        {
            if (this.surface == null || this.surface.GetOriginX() != this.Width() || this.surface.GetOriginY() != this.Height())
            {
                this.RebuildSurface();
                return;
            }
            if (this.isPressed && this.IsActive())
            {
                ((IClickable)this.host).SetHitTarget(this, false);
            }
        }
    }

    public void SetParent(IControlElement parent)
    {
        // This element takes no children, so any call throws.
        throw new InvalidStateException();
    }

    public void SetBackColor(Color color)
    {
    }

    public int GetKind()
    {
        // Returns the open suspend depth.
        return this.suspendDepth;
    }

    public bool IsLocked()
    {
        // True only when the location is exactly (0,0). IsReadOnly below applies the same test.
        Point p = this.Location();
        return p.X == 0 && this.Location().Y == 0;
    }

    public bool IsReadOnly()
    {
        Point p = this.Location();
        return p.X == 0 && this.Location().Y == 0;
    }

    public void Update()
    {
        // Opens a busy bracket. The first one saves the current cursor and shows the wait cursor.
        // While any is open, IsHit and IsOver select no slot unless allowWhileBusy is set.
        this.busyDepth++;
        if (this.busyDepth == 1)
        {
            this.savedCursor = this.cursor;
            this.cursor = AppEnvironment.WaitCursor;
        }
    }

    public void Repaint()
    {
        // Closes a busy bracket and throws on an unmatched close. The last close restores the
        // saved cursor.
        this.busyDepth--;
        if (this.busyDepth < 0)
        {
            throw new InvalidStateException();
        }
        if (this.busyDepth == 0)
        {
            this.cursor = this.savedCursor;
        }
    }

    public Cursor GetCursor()
    {
        // While busy, this reports the saved cursor, so callers see the cursor that will come back
        // rather than the wait cursor.
        if (this.cursor == AppEnvironment.WaitCursor)
        {
            return this.savedCursor;
        }
        return this.cursor;
    }

    public void SetCursor(Cursor cursor)
    {
        // Null and the wait cursor itself are rejected. While busy, the new cursor is only saved,
        // and it takes effect when the last Repaint restores it.
        if (cursor == null)
        {
            throw new InvalidArgumentException();
        }
        if (cursor == AppEnvironment.WaitCursor)
        {
            throw new InvalidArgumentException();
        }
        if (this.cursor == AppEnvironment.WaitCursor)
        {
            this.savedCursor = cursor;
            return;
        }
        this.cursor = cursor;
    }

    public int GetLayer()
    {
        // Returns the open busy depth.
        return this.busyDepth;
    }

    public const uint NoHandle = 0u;

    /// <summary>
    /// Resolved lazily from the host when trackPanel is set, then cached.
    /// </summary>
    private CollapsiblePanel owningPanel;

    /// <summary>
    /// Lets IsHit and IsOver select a slot while an Update bracket is open.
    /// </summary>
    private bool allowWhileBusy;

    /// <summary>
    /// Set by every visual change and cleared only by PaintSurface. Arrange rebuilds or notifies
    /// only when this is set.
    /// </summary>
    private bool isDirty;

    /// <summary>
    /// Depth of open Update brackets.
    /// </summary>
    private int busyDepth;

    private bool trackPanel = true;

    /// <summary>
    /// Cursor restored when busyDepth returns to zero.
    /// </summary>
    private Cursor savedCursor = Cursors.Default;

    private Cursor cursor = Cursors.Default;

    private CreationChangedHandler changedHandler;

    /// <summary>
    /// Off-screen image of both slots at the element's size, painted at location by PaintSurface.
    /// </summary>
    private PooledBitmap surface;

    /// <summary>
    /// Passed unchanged to every surface creation, resize and composition.
    /// </summary>
    private uint format;

    /// <summary>
    /// The parent given to Create, cast to Control. It is also cast to IControlElement and
    /// IClickable where used.
    /// </summary>
    private Control host;

    /// <summary>
    /// Depth of open Show brackets.
    /// </summary>
    private int suspendDepth;

    /// <summary>
    /// True until the constructor finishes. This keeps Arrange and the setters from touching the
    /// host or building the surface during construction.
    /// </summary>
    private bool isConstructing = true;

    /// <summary>
    /// Starts true and is set by SetEnabled. It gates drawing, hit tests and host notifications.
    /// </summary>
    private bool isPressed = true;

    /// <summary>
    /// Top-left corners of the two slots within the surface, filled by TryDispatchSixRefs and read
    /// by highlighting and SelectSlotAt.
    /// </summary>
    private int firstSlotX;

    private int firstSlotY;

    private int secondSlotX;

    private int secondSlotY;

    /// <summary>
    /// Holds 0 or 1, or -1 for none when allowNoSlot permits. It starts at 0.
    /// </summary>
    private int activeSlot;

    private bool allowNoSlot;

    private Size size = default(Size);

    /// <summary>
    /// Starts true and is set by SetVisible. It must be set before a hit selects a slot.
    /// </summary>
    private bool dragging = true;

    /// <summary>
    /// The loaded image pair, owned and disposed by this element.
    /// </summary>
    private PixelBuffer[] images = new PixelBuffer[2];

    /// <summary>
    /// For each slot, either the same buffer as in images or a separately sized one matching the
    /// slot size.
    /// </summary>
    private PixelBuffer[] scaledImages = new PixelBuffer[2];

    /// <summary>
    /// Separate scaled buffers kept for reuse while the originals are shown directly.
    /// </summary>
    private PixelBuffer[] spareImages = new PixelBuffer[2];

    private Point location = default(Point);

    /// <summary>
    /// Guards instances; see RegisterInstance.
    /// </summary>
    private static CriticalLock registryLock = new CriticalLock();

    /// <summary>
    /// Table of registered controls, in which null entries are free.
    /// </summary>
    private static CreationControl[] instances = new CreationControl[1024];

    /// <summary>
    /// Signature of the callback that NotifySlotChanged runs after a slot change.
    /// </summary>
    public delegate void CreationChangedHandler(CreationControl control);
}
