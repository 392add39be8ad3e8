/*
 * Shows a selection image in a panel drawn onto a host control, placed at one of four slot
 * positions, and lets mouse presses or moves choose the active slot. Panels are built only through
 * Create. Create checks the host, runs the private constructor with updates suspended, records the
 * panel in a static array guarded by a spin lock, then calls the host's AttachToHost. Each state
 * change sets needsRepaint and calls the host's L1 only when updates are not suspended, the panel
 * is visible, the host is shown and construction has finished. BeginUpdate/EndUpdate batch such
 * changes. A counted cursor lock swaps in a blank cursor and blocks mouse handling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// IHostContainer is implemented only as a leaf: AttachToHost throws, so nothing can be attached
/// beneath a panel.
/// </summary>
internal sealed class DockablePanel:ControlBase, IRenderable, IHostContainer
{
    public const uint NoFlags=0U;

    /// <summary>
    /// Invoked by NotifyChanged after the active slot changes, and only once a click dispatcher
    /// exists.
    /// </summary>
    public delegate void ChangedHandler( DockablePanel panel);

    /// <summary>
    /// Guards every read and write of registry inside Register.
    /// </summary>
    private static SpinLock registryLock;

    /// <summary>
    /// Process-wide list of constructed panels. It starts with 1024 null slots and grows by 1024
    /// when full; entries are never removed here.
    /// </summary>
    private static DockablePanel[] registry;

    private bool useClickDispatcher=true;

    /// <summary>
    /// Created lazily from the host the first time NotifyChanged or HandleMouseDown runs with
    /// useClickDispatcher set. While it stays null, NotifyChanged does nothing.
    /// </summary>
    private ClickDispatcher clickDispatcher=null;

    /// <summary>
    /// When false, mouse handlers return true without selecting a slot while cursorLockCount is
    /// nonzero.
    /// </summary>
    private bool allowWhileCursorLocked;

    /// <summary>
    /// Raised by every state change and cleared by Render. EndUpdate skips its work when this is
    /// false.
    /// </summary>
    private bool needsRepaint;

    /// <summary>
    /// Nesting depth of LockCursor calls. Only the 0→1 and 1→0 transitions swap cursors.
    /// </summary>
    private int cursorLockCount;

    /// <summary>
    /// Nesting depth of BeginUpdate. While nonzero, setters skip the host call and
    /// PaintIfVisible/Render draw nothing.
    /// </summary>
    private int suspendCount;

    /// <summary>
    /// Holds the cursor to restore while currentCursor is ProgramHost.BlankCursor. SetCursor writes
    /// here during a lock.
    /// </summary>
    private Cursor savedCursor=Cursors.Default;

    private Cursor currentCursor=Cursors.Default;

    private DockablePanel.ChangedHandler changedHandler=null;

    /// <summary>
    /// True until the constructor finishes registering, so the constructor's own setters and
    /// EndUpdate make no host calls or surface rebuilds.
    /// </summary>
    private bool initializing=true;

    private bool visible=true;

    private Size size=new Size();

    private bool enabled=true;

    /// <summary>
    /// The panel owns this buffer: ApplySelection disposes it when replaced, and callers pass in
    /// buffers they no longer keep.
    /// </summary>
    private PixelBuffer selection;

    /// <summary>
    /// Either the same object as selection, when m3's scaledWidth/scaledHeight already match it, or
    /// a separate buffer filled by E1 or made by r1. The reference check against selection decides
    /// which case applies.
    /// </summary>
    private PixelBuffer scaledSelection;

    /// <summary>
    /// A former separate scaledSelection kept for reuse, so the next size mismatch can refill it
    /// with E1 instead of allocating with r1.
    /// </summary>
    private PixelBuffer spareBuffer;

    private Surface surface;

    /// <summary>
    /// Passed unchanged to every Surface call.
    /// </summary>
    private uint flags;

    /// <summary>
    /// Stored as Control but cast to IHostContainer and ControlHost at use sites, so the object
    /// given to Create must be all three or those casts throw InvalidCastException.
    /// </summary>
    private Control host;

    private Point location=new Point();

    /// <summary>
    /// Top-left corners of the four slot rectangles, written by m3 in ApplySelection and
    /// RebuildSurface. Each rectangle's extent comes from scaledSelection's acl()/acm().
    /// </summary>
    private int slot0X;

    private int slot0Y;

    private int slot1X;

    private int slot1Y;

    private int slot2X;

    private int slot2Y;

    private int slot3X;

    private int slot3Y;

    /// <summary>
    /// Starts at 0. Only 0 to 3 map to a slot; DrawActiveSlot throws for any other value.
    /// </summary>
    private int activeSlot;

    /// <summary>
    /// Shorter overloads forward to the full Create with no handler, enabled, visible and
    /// useClickDispatcher all true.
    /// </summary>
    static internal DockablePanel Create( IHostContainer host, uint flags, Point location, Size size)
    {
        return DockablePanel.Create( host,  flags,  location,  size,  null,  true,  true,  true);
    }

    static internal DockablePanel Create( IHostContainer host, uint flags, Point location, Size size, DockablePanel.ChangedHandler changed)
    {
        return DockablePanel.Create( host,  flags,  location,  size,  changed,  true,  true,  true);
    }

    static internal DockablePanel Create( IHostContainer host, uint flags, Point location, Size size, DockablePanel.ChangedHandler changed, bool enabled)
    {
        return DockablePanel.Create( host,  flags,  location,  size,  changed,  enabled,  true,  true);
    }

    static internal DockablePanel Create( IHostContainer host, uint flags, Point location, Size size, DockablePanel.ChangedHandler changed, bool enabled, bool visible)
    {
        return DockablePanel.Create( host,  flags,  location,  size,  changed,  enabled,  visible,  true);
    }

    /// <summary>
    /// Builds and registers the panel in the constructor, then hands it to host.AttachToHost, so
    /// the host only ever sees a fully initialized panel.
    /// </summary>
    static internal DockablePanel Create( IHostContainer host, uint flags, Point location, Size size, DockablePanel.ChangedHandler changed, bool enabled, bool visible, bool useClickDispatcher)
    {
        DockablePanel result=null;
        if( host==null)
        {
            throw new IndexFault();
        }
        result=new DockablePanel( host,  flags,  location,  size,  changed,  enabled,  visible,  useClickDispatcher);
        // Runs after Register, so a panel whose attach throws is still left in the registry.
        host.AttachToHost( result);
        return result;
    }

    /// <summary>
    /// Adds panel to the static registry. A panel already present makes the method return without
    /// change: the LimitFault thrown inside the try is caught, the lock is released and the
    /// exception is discarded. A null panel throws IndexFault before the lock is taken.
    /// </summary>
    static private void Register( DockablePanel panel)
    {
        int token=0;
        DockablePanel[] previous=null;
        if( panel==null)
        {
            throw new IndexFault();
        }
        try
        {
            // Spins until the lock call leaves a nonzero token, which the catch also uses to tell
            // whether the lock must be released.
            do
            {
                DockablePanel.registryLock.due( ref token);
            }
            while( token==0);
            for( int i=0;i<DockablePanel.registry.Length;i++)
            {
                if( (object)DockablePanel.registry[i]==(object)panel)
                {
                    throw new LimitFault();
                }
            }
            // Fills the first null slot. Because nothing is removed, this is the next index after
            // the last insert.
            for( int i=0;i<DockablePanel.registry.Length;i++)
            {
                if( DockablePanel.registry[i]==null)
                {
                    DockablePanel.registry[i]=panel;
                    DockablePanel.registryLock.duf( token);
                    return;
                }
            }
            // Growth example: with all 1024 slots taken, a 2048-slot array is made, entries 0 to
            // 1023 are moved across, the new panel goes to index 1024, and 1025 to 2047 stay null.
            previous=DockablePanel.registry;
            DockablePanel.registry=new DockablePanel[previous.Length+1024];
            for( int i=0;i<previous.Length;i++)
            {
                DockablePanel.registry[i]=previous[i];
                previous[i]=null;
            }
            DockablePanel.registry[previous.Length]=panel;
            for( int i=previous.Length+1;i<DockablePanel.registry.Length;i++)
            {
                DockablePanel.registry[i]=null;
            }
            previous=null;
            DockablePanel.registryLock.duf( token);
        }
        catch( Exception)
        {
            // Releases the lock only if it was actually acquired, so an exception raised during
            // acquisition does not release a lock this call never held.
            if( token!=0)
            {
                DockablePanel.registryLock.duf( token);
            }
        }
    }

    /// <summary>
    /// BeginUpdate/EndUpdate bracket the setters so they only set fields and flags. Because
    /// initializing is still true, the closing EndUpdate returns before building a surface. The
    /// surface is created later, on first Render or ApplySelection.
    /// </summary>
    private DockablePanel( IHostContainer host, uint flags, Point location, Size size, DockablePanel.ChangedHandler changed, bool enabled, bool visible, bool useClickDispatcher)
    {
        this.BeginUpdate();
        this.changedHandler=changed;
        this.host=(Control)host;
        this.flags=flags;
        this.useClickDispatcher=useClickDispatcher;
        // Starts from 1x1 so SetSize compares against a valid size. A requested size of 1x1
        // therefore changes nothing, and width or height below 1 makes SetWidth/SetHeight throw
        // IndexFault.
        this.size=new Size( 1,  1);
        this.SetLocation( location);
        this.SetSize( size);
        this.SetEnabled( enabled);
        // Visible already defaults to true, so only visible == false does anything here. Hide's
        // guard tests initializing, so no host call happens during construction.
        this.SetVisible( visible);
        this.EndUpdate();
        DockablePanel.Register( this);
        // Cleared only after registration, so every later state change may reach the host.
        this.initializing=false;
    }

    /// <summary>
    /// Returns null when there is no selection, otherwise whatever selection.o1(1U) yields.
    /// Selection itself is never handed out.
    /// </summary>
    internal PixelBuffer CloneSelection()
    {
        if( this.selection==null)
        {
            return null;
        }
        return this.selection.o1( 1U);
    }

    public Point GetLocation()
    {
        return this.location;
    }

    public Size GetSize()
    {
        return this.size;
    }

    internal int GetActiveSlot()
    {
        return this.activeSlot;
    }

    /// <summary>
    /// Runs after the active slot changes. Without a dispatcher, for example when
    /// useClickDispatcher is false, neither changedHandler nor ChangeNotifier.C is reached.
    /// </summary>
    private void NotifyChanged()
    {
        if( this.useClickDispatcher&&this.GetHost()!=null&&this.clickDispatcher==null)
        {
            this.clickDispatcher=ClickDispatcher.M( (IHostContainer)this.host);
        }
        if( this.clickDispatcher!=null)
        {
            this.clickDispatcher.J3();
            if( this.changedHandler!=null)
            {
                this.changedHandler( this);
            }
            ChangeNotifier.C( (IHostContainer)this.host);
        }
    }

    /// <summary>
    /// Draws at the active slot's stored corner, using scaledSelection's acl()/acm() values and
    /// mode 2. Any c3 failure, or an activeSlot outside 0 to 3, throws LimitFault. Callers must
    /// ensure scaledSelection is non-null.
    /// </summary>
    private void DrawActiveSlot()
    {
        bool drawn=false;
        switch( activeSlot)
        {
            case 0:
                if(( surface.c3( slot0X,  slot0Y,  scaledSelection.acl( ),  scaledSelection.acm( ),  2,  ref drawn)==false))
                {
                    throw new LimitFault();
                }
                break;
            case 1:
                if(( surface.c3( slot1X,  slot1Y,  scaledSelection.acl( ),  scaledSelection.acm( ),  2,  ref drawn)==false))
                {
                    throw new LimitFault();
                }
                break;
            case 2:
                if(( surface.c3( slot2X,  slot2Y,  scaledSelection.acl( ),  scaledSelection.acm( ),  2,  ref drawn)==false))
                {
                    throw new LimitFault();
                }
                break;
            case 3:
                if(( surface.c3( slot3X,  slot3Y,  scaledSelection.acl( ),  scaledSelection.acm( ),  2,  ref drawn)==false))
                {
                    throw new LimitFault();
                }
                break;
            default:
                throw new LimitFault();
        }
    }

    /// <summary>
    /// When a scaled selection exists, draws once at the old slot, if it is 0 to 3, before
    /// switching, and once at the new slot after. The order matters because both draws use the
    /// current activeSlot. Setting the same slot again does nothing at all, not even a
    /// notification.
    /// </summary>
    internal void SetActiveSlot( int slot)
    {
        if( slot!=this.activeSlot)
        {
            if( this.scaledSelection!=null&&this.activeSlot>=0&&this.activeSlot<=3)
            {
                this.DrawActiveSlot();
            }
            // Assigned before any range check. A value outside 0 to 3 with a selection present
            // throws LimitFault from DrawActiveSlot with activeSlot already changed. Without a
            // selection it is stored and notified silently.
            this.activeSlot=slot;
            if( this.scaledSelection!=null)
            {
                this.DrawActiveSlot();
                this.needsRepaint=true;
                if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
                {
                    (( ControlHost)host).L1( this,  false);
                }
            }
            this.NotifyChanged();
        }
    }

    /// <summary>
    /// Has no equality check, so even an unchanged location raises needsRepaint. It passes true to
    /// L1, as the width and height setters do; other state changes pass false.
    /// </summary>
    public void SetLocation( Point value)
    {
        this.location=value;
        this.needsRepaint=true;
        if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
        {
            (( ControlHost)host).L1( this,  true);
        }
    }

    /// <summary>
    /// Brackets both setters in one update so, at the outermost level, EndUpdate rebuilds the
    /// surface once rather than after each dimension.
    /// </summary>
    public void SetSize( Size value)
    {
        if( value.Width!=this.GetWidth()||value.Height!=this.GetHeight())
        {
            this.BeginUpdate();
            this.SetWidth( value.Width);
            this.SetHeight( value.Height);
            this.EndUpdate();
        }
    }

    /// <summary>
    /// Example at suspendCount 0: BeginUpdate makes it 1, the size is stored, and EndUpdate returns
    /// it to 0. EndUpdate then sees the surface no longer matches and calls RebuildSurface. Finally
    /// needsRepaint is raised again and L1 is called with true.
    /// </summary>
    public void SetWidth( int value)
    {
        // Zero and negative widths are rejected before anything changes.
        if( value<1)
        {
            throw new IndexFault();
        }
        if( value!=this.size.Width)
        {
            this.BeginUpdate();
            this.size=new Size( value,  this.size.Height);
            this.needsRepaint=true;
            this.EndUpdate();
            this.needsRepaint=true;
            if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
            {
                (( ControlHost)host).L1( this,  true);
            }
        }
    }

    public void SetHeight( int value)
    {
        if( value<1)
        {
            throw new IndexFault();
        }
        if( value!=this.size.Height)
        {
            this.BeginUpdate();
            this.size=new Size( this.size.Width,  value);
            this.needsRepaint=true;
            this.EndUpdate();
            this.needsRepaint=true;
            if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
            {
                (( ControlHost)host).L1( this,  true);
            }
        }
    }

    public Control GetHost()
    {
        return this.host;
    }

    /// <summary>
    /// Brings the surface in line with the current size. If the surface is missing it is created
    /// and nothing else runs. A size match does nothing. Without a selection the surface is only
    /// resized with N1. With a selection, m3 recomputes scaledWidth/scaledHeight and all four slot
    /// corners for the new surface, scaledSelection is re-fitted, drawn back with adl, and the
    /// active slot is redrawn.
    /// </summary>
    private void RebuildSurface()
    {
        int scaledWidth=0;
        int scaledHeight=0;
        if( this.surface==null)
        {
            this.surface=Surface.agx( 9U,  this.GetWidth(),  this.GetHeight(),  this.flags);
            return;
        }
        if(this.surface.acl()!=this.GetWidth()||this.surface.acm()!=this.GetHeight())
        {
            if( this.selection!=null)
            {
                this.surface.N1( 9U,  this.GetWidth(),  this.GetHeight(),  this.flags);
                if(this.selection.m3( this.surface.acl(),  this.surface.acm(),  ref scaledWidth,  ref scaledHeight,  ref this.slot0X,  ref this.slot0Y,  ref this.slot1X,  ref this.slot1Y,  ref this.slot2X,  ref this.slot2Y,  ref this.slot3X,  ref this.slot3Y,  false)==false)
                {
                    throw new LimitFault();
                }
                // This branch handles scaledSelection being a separate buffer rather than an alias
                // of selection.
                if(this.scaledSelection!=this.selection)
                {
                    if(scaledWidth!=this.scaledSelection.acl()||scaledHeight!=this.scaledSelection.acm())
                    {
                        // If the new scaled size equals selection's own, selection is used
                        // directly and the separate buffer is parked as spareBuffer. Otherwise E1
                        // refills the existing separate buffer in place.
                        if(scaledWidth==this.selection.acl()&&scaledHeight==this.selection.acm())
                        {
                            this.spareBuffer=this.scaledSelection;
                            this.scaledSelection=this.selection;
                        }
                        else if(this.selection.E1( 1U,  (Surface)this.scaledSelection,  scaledWidth,  scaledHeight)==false)
                        {
                            throw new LimitFault();
                        }
                    }
                    this.surface.adl( this.scaledSelection,  true,  this.flags);
                    if( this.activeSlot>=0&&this.activeSlot<=3)
                    {
                        this.DrawActiveSlot();
                    }
                    this.needsRepaint=true;
                    if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
                    {
                        (( ControlHost)host).L1( this,  false);
                    }
                }
                else
                {
                    // This branch handles scaledSelection aliasing selection. A separate buffer is
                    // needed only if the sizes now differ: the spare is reused through E1 if one
                    // exists, otherwise r1 makes a new one.
                    if(scaledWidth!=this.selection.acl()||scaledHeight!=this.selection.acm())
                    {
                        if(this.spareBuffer!=null)
                        {
                            this.scaledSelection=this.spareBuffer;
                            this.spareBuffer=null;
                            if(this.selection.E1( 1U,  (Surface)this.scaledSelection,  scaledWidth,  scaledHeight)==false)
                            {
                                throw new LimitFault();
                            }
                        }
                        else
                        {
                            this.scaledSelection=this.selection.r1( 1U,  scaledWidth,  scaledHeight);
                            if(this.scaledSelection==null)
                            {
                                throw new LimitFault();
                            }
                        }
                    }
                    this.surface.adl( this.scaledSelection,  true,  this.flags);
                    if( this.activeSlot>=0&&this.activeSlot<=3)
                    {
                        this.DrawActiveSlot();
                    }
                    this.needsRepaint=true;
                    if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
                    {
                        (( ControlHost)host).L1( this,  false);
                    }
                }
                return;
            }
            // No selection: only the surface is resized.
            this.surface.N1( 9U,  this.GetWidth(),  this.GetHeight(),  this.flags);
            this.needsRepaint=true;
            if(this.suspendCount==0&&this.visible&&this.IsHostShown()&&this.initializing==false)
            {
                (( ControlHost)this.host).L1( this,  false);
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

    public bool IsVisible()
    {
        return visible;
    }

    public void Show()
    {
        if( visible==false)
        {
            visible=true;
            needsRepaint=true;
            if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
            {
                (( ControlHost)host).L1( this,  false);
            }
        }
    }

    public void Hide()
    {
        if( visible)
        {
            visible=false;
            needsRepaint=true;
            // The guard does not test visible, which was just set to false, so hiding asks the
            // host to repaint the area the panel covered.
            if( suspendCount==0&&IsHostShown()&&initializing==false)
            {
                (( ControlHost)host).L1( this,  false);
            }
        }
    }

    public void ToggleVisible()
    {
        if( visible==false)
        {
            Show();
            return;
        }
        Hide();
    }

    public void SetVisible( bool value)
    {
        if( value)
        {
            Show();
            return;
        }
        Hide();
    }

    public bool IsHostActive()
    {
        return (( IHostContainer)host).IsHostActive();
    }

    public bool IsHostShown()
    {
        return (( IHostContainer)host).IsHostShown();
    }

    public bool IsEnabled()
    {
        return enabled;
    }

    public void Enable()
    {
        if( enabled==false)
        {
            enabled=true;
            needsRepaint=true;
            if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
            {
                (( ControlHost)host).L1( this,  false);
            }
        }
    }

    public void Disable()
    {
        if( enabled)
        {
            enabled=false;
            needsRepaint=true;
            if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
            {
                (( ControlHost)host).L1( this,  false);
            }
        }
    }

    public void ToggleEnabled()
    {
        if( enabled==false)
        {
            Enable();
            return;
        }
        Disable();
    }

    public void SetEnabled( bool value)
    {
        if( value)
        {
            Enable();
            return;
        }
        Disable();
    }

    /// <summary>
    /// Tests bounds before visibility. Enabled state is not considered, so a disabled panel still
    /// reports containing the point.
    /// </summary>
    internal bool ContainsPoint( Point point)
    {
        Rectangle rectangle=new Rectangle( location.X,  location.Y,  size.Width,  size.Height);
        if( rectangle.Contains( point)==false)
        {
          return false;
        }
        if( (IsVisible()==false||IsHostShown()==false))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Expects coordinates relative to the panel and throws IndexFault outside 0 to width-1 or 0 to
    /// height-1. It does nothing when there is no selection, or when the point misses the slot
    /// rectangle of its quadrant.
    /// </summary>
    private void SelectSlotAt( int x, int y)
    {
        if( x<0||x>=GetWidth())
        {
            throw new IndexFault();
        }
        if( y<0||y>=GetHeight())
        {
            throw new IndexFault();
        }
        if( scaledSelection!=null)
        {
            // Quadrants split on half the size rounded down. With width 100, half is 50: x = 50
            // counts as left and x = 51 as right. Bottom-right maps to slot 2, top-right to 1,
            // bottom-left to 3, top-left to 0.
            if( x>(GetWidth()>>1))
            {
                if( y>(GetHeight()>>1))
                {
                    if( x>=slot2X&&x<slot2X+scaledSelection.acl()&&y>=slot2Y&&y<slot2Y+scaledSelection.acm())
                    {
                        SetActiveSlot( 2);
                        return;
                    }
                }
                else if( x>=slot1X&&x<slot1X+scaledSelection.acl()&&y>=slot1Y&&y<slot1Y+scaledSelection.acm())
                {
                    SetActiveSlot( 1);
                    return;
                }
            }
            else if( y>(GetHeight()>>1))
            {
                if( x>=slot3X&&x<slot3X+scaledSelection.acl()&&y>=slot3Y&&y<slot3Y+scaledSelection.acm())
                {
                    SetActiveSlot( 3);
                    return;
                }
            }
            else if( x>=slot0X&&x<slot0X+scaledSelection.acl()&&y>=slot0Y&&y<slot0Y+scaledSelection.acm())
            {
                SetActiveSlot( 0);
            }
        }
    }

    /// <summary>
    /// Returns false only when the point is outside the panel or the panel cannot be seen, letting
    /// the caller try other targets. Returns true when the event is consumed, even if a disabled
    /// panel, an inactive host or a cursor lock means nothing else happens.
    /// </summary>
    public bool HandleMouseDown( Point point)
    {
        int localX=0;
        int localY=0;
        bool handled=false;
        Rectangle rectangle=new Rectangle( location.X,  location.Y,  size.Width,  size.Height);
        if( rectangle.Contains( point)==false)
        {
          return false;
        }
        if( (IsVisible()==false||IsHostShown()==false))
        {
            return false;
        }
        if( this.IsEnabled()==false||this.IsHostActive()==false)
        {
          return true;
        }
        if( (cursorLockCount!=0&&allowWhileCursorLocked==false))
        {
            return true;
        }
        if( useClickDispatcher&&GetHost()!=null&&clickDispatcher==null)
        {
            clickDispatcher=ClickDispatcher.M( (IHostContainer)host);
        }
        if( useClickDispatcher)
        {
            ClickDispatcher.L( host,  ref handled);
        }
        // Rectangle.Contains accepted the point, so the local coordinates lie in 0 to width-1 and
        // 0 to height-1 and SelectSlotAt will not throw.
        localX=point.X-this.GetLocation().X;
        localY=point.Y-this.GetLocation().Y;
        SelectSlotAt( localX,  localY);
        return true;
    }

    /// <summary>
    /// Same filtering as HandleMouseDown but without the click dispatcher, so merely moving over a
    /// slot makes it active.
    /// </summary>
    public bool HandleMouseMove( Point point)
    {
        int localX=0;
        int localY=0;
        Rectangle rectangle=new Rectangle( location.X,  location.Y,  size.Width,  size.Height);
        if( rectangle.Contains( point)==false)
        {
          return false;
        }
        if( (IsVisible()==false||IsHostShown()==false))
        {
            return false;
        }
        if( this.IsEnabled()==false||this.IsHostActive()==false)
        {
          return true;
        }
        if( (cursorLockCount!=0&&allowWhileCursorLocked==false))
        {
            return true;
        }
        localX=point.X-this.GetLocation().X;
        localY=point.Y-this.GetLocation().Y;
        SelectSlotAt( localX,  localY);
        return true;
    }

    /// <summary>
    /// Skips work when suspended, hidden, or when the clip rectangle does not overlap the panel's
    /// bounds. Render repeats the first two checks for direct callers.
    /// </summary>
    public void PaintIfVisible( Graphics graphics, Rectangle clip)
    {
        if( suspendCount!=0)
        {
          return;
        }
        if(IsVisible()==false||IsHostShown()==false)
        {
          return;
        }
        Rectangle rect=new Rectangle( new Point( location.X,  location.Y),  size);
        if( clip.IntersectsWith(rect)==false)
        {
          return;
        }
        Render( graphics,  clip);
    }

    private void Render( Graphics graphics, Rectangle clip)
    {
        if( suspendCount!=0)
        {
          return;
        }
        if(IsVisible()==false||IsHostShown()==false)
        {
          return;
        }
        // Cleared before the null graphics check, so a call with null graphics still counts as the
        // repaint.
        needsRepaint=false;
        if( graphics==null)
        {
          return;
        }
        if( surface==null)
        {
            // Lazily builds the surface, since construction never creates one.
            RebuildSurface();
        }
        surface.x4( graphics,  this.GetLocation().X,  this.GetLocation().Y);
    }

    /// <summary>
    /// Clears the selection for null, but only if one exists. A buffer for which selection.adr
    /// reports true is ignored. Otherwise the o1(1U) result, not the caller's buffer, goes to
    /// ApplySelection, which then owns it.
    /// </summary>
    internal void SetSelection( PixelBuffer buffer)
    {
        if( buffer==null)
        {
            if( selection!=null)
            {
                ApplySelection( null);
            }
            return;
        }
        if( selection!=null)
        {
            if( (this.selection.adr( buffer)))
            {
                return;
            }
            ApplySelection( buffer.o1( 1U));
            return;
        }
        ApplySelection( buffer.o1( 1U));
    }

    /// <summary>
    /// Takes ownership of buffer: it is stored as selection, or disposed when adr matches the
    /// current one. Replacing moves a separate scaledSelection to spareBuffer and disposes the old
    /// selection before the new buffer is fitted. Null with no selection is a no-op.
    /// </summary>
    internal void ApplySelection( PixelBuffer buffer)
    {
        int scaledWidth=0;
        int scaledHeight=0;
        bool replaced=false;
        if( surface==null)
        {
            RebuildSurface();
        }
        if( selection!=null)
        {
            replaced=true;
            // Checked before anything is released, so an equal buffer leaves the current
            // selection, scaled buffer and slots untouched.
            if( buffer!=null&&selection.adr( buffer))
            {
                buffer.Dispose();
                buffer=null;
                return;
            }
            // An aliasing scaledSelection is only dropped, because disposing selection just below
            // covers it. A separate one is kept as spareBuffer for reuse.
            if( (System.Object)scaledSelection==(System.Object)selection)
            {
                scaledSelection=null;
            }
            else
            {
                spareBuffer=scaledSelection;
                scaledSelection=null;
            }
            selection.Dispose();
            selection=null;
        }
        else
        {
            if( buffer==null)
            {
              return;
            }
            replaced=false;
        }
        if( buffer!=null)
        {
            selection=buffer;
            if( (this.selection.m3( surface.acl(),  surface.acm(),  ref scaledWidth,  ref scaledHeight,  ref slot0X,  ref slot0Y,  ref slot1X,  ref slot1Y,  ref slot2X,  ref slot2Y,  ref slot3X,  ref slot3Y,  false))==false)
            {
                throw new LimitFault();
            }
            // Same three-way choice as RebuildSurface: use selection directly when sizes match,
            // refill the spare with E1, or allocate with r1. A null r1 result throws LimitFault.
            if( scaledWidth==selection.acl()&&scaledHeight==selection.acm())
            {
                scaledSelection=selection;
            }
            else if( spareBuffer!=null)
            {
                scaledSelection=spareBuffer;
                spareBuffer=null;
                if((this.selection.E1( 1U,  scaledSelection,  scaledWidth,  scaledHeight))==false)
                {
                    throw new LimitFault();
                }
            }
            else
            {
                scaledSelection=this.selection.r1( 1U,  scaledWidth,  scaledHeight);
                if( scaledSelection==null)
                {
                    throw new LimitFault();
                }
            }
            // adl gets true when an earlier selection was replaced and false when this is the
            // first one.
            if( replaced)
            {
                surface.adl( scaledSelection,  true,  flags);
            }
            else
            {
                surface.adl( scaledSelection,  false,  flags);
            }
            if( activeSlot>=0&&activeSlot<=3)
            {
                DrawActiveSlot();
            }
            needsRepaint=true;
            if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
            {
                (( ControlHost)host).L1( this,  false);
            }
            return;
        }
        // Reached only when an existing selection was cleared.
        surface.adn(GetWidth(),  GetHeight(),  true,  flags);
        needsRepaint=true;
        if( suspendCount==0&&visible&&IsHostShown()&&initializing==false)
        {
            (( ControlHost)host).L1( this,  false);
        }
    }

    internal bool HasSelection()
    {
        if( selection!=null)
        {
          return true;
        }
        return false;
    }

    /// <summary>
    /// Calls must be balanced with EndUpdate. Setters keep flagging needsRepaint while suspended,
    /// and the outermost EndUpdate acts on it.
    /// </summary>
    public void BeginUpdate()
    {
        suspendCount++;
    }

    public void EndUpdate()
    {
        suspendCount--;
        // An unmatched EndUpdate throws LimitFault after decrementing, which leaves the count at
        // -1.
        if(suspendCount<0)
        {
            throw new LimitFault();
        }
        if( suspendCount!=0)
        {
          return;
        }
        if( needsRepaint==false)
        {
          return;
        }
        if( initializing!=false)
        {
          return;
        }
        // RebuildSurface makes its own host call when a selection or a missing surface needs it,
        // so this path returns without a second L1.
        if( surface==null||surface.acl()!=GetWidth()||surface.acm()!=GetHeight())
        {
            RebuildSurface();
            return;
        }
        if(visible&&IsHostShown())
        {
            (( ControlHost)host).L1( this,  false);
        }
    }

    /// <summary>
    /// Always throws, so panels cannot act as hosts for other panels.
    /// </summary>
    public void AttachToHost( IHostContainer container)
    {
        throw new LimitFault();
    }

    public void SetTint( Color color)
    {
    }

    public int GetSuspendCount()
    {
        return suspendCount;
    }

    /// <summary>
    /// True only at exactly (0,0). IsPositionZero below gives the same result.
    /// </summary>
    public bool IsAtOrigin()
    {
        Point point=this.GetLocation();
        if( point.X==0)
        {
            if( GetLocation().Y==0)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsPositionZero()
    {
        Point point=this.GetLocation();
        if(point.X==0)
        {
            if( GetLocation().Y==0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only the first, outermost lock saves the current cursor and switches to the blank one.
    /// Example: locking twice then unlocking once keeps the blank cursor.
    /// </summary>
    public void LockCursor()
    {
        cursorLockCount++;
        if( cursorLockCount==1)
        {
            savedCursor=currentCursor;
            currentCursor=ProgramHost.BlankCursor;
        }
    }

    public void UnlockCursor()
    {
        // Unbalanced unlocking throws LimitFault with the count already at -1.
        cursorLockCount--;
        if(cursorLockCount<0)
        {
            throw new LimitFault();
        }
        if( cursorLockCount==0)
        {
            currentCursor=savedCursor;
        }
    }

    /// <summary>
    /// Reports the cursor that will return after unlocking rather than the blank one.
    /// </summary>
    public Cursor GetCursor()
    {
        if( currentCursor==ProgramHost.BlankCursor)
        {
            return savedCursor;
        }
        return currentCursor;
    }

    /// <summary>
    /// Rejecting BlankCursor keeps currentCursor == BlankCursor meaning a lock is held. During a
    /// lock the new cursor is only saved, and it appears when the last UnlockCursor runs.
    /// </summary>
    public void SetCursor( Cursor cursor)
    {
        if(cursor==null)
        {
            throw new IndexFault();
        }
        if(cursor==ProgramHost.BlankCursor)
        {
            throw new IndexFault();
        }
        if( currentCursor==ProgramHost.BlankCursor)
        {
            savedCursor=cursor;
            return;
        }
        currentCursor=cursor;
    }

    public int GetCursorLockCount()
    {
        return cursorLockCount;
    }

    /// <summary>
    /// Creates the lock and the first 1024 registry slots before any panel can register.
    /// </summary>
    static DockablePanel()
    {
        DockablePanel.registryLock=new SpinLock();
        DockablePanel.registry=new DockablePanel[1024];
        for( int i=0;i<DockablePanel.registry.Length;i++)
        {
            DockablePanel.registry[i]=null;
        }
    }
}
