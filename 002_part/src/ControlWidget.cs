/*
 * Implements a three-state image control hosted inside a Windows Forms control. It holds three
 * equally sized source images, derives scaled images that fit its current size, and draws them
 * onto a surface where the cell for the current state is marked. The static Create methods
 * construct the widget, record it in a growing static registry and attach it to its host. Changes
 * to location, size, enabled or active mark the widget dirty and, unless an update bracket is open
 * or construction is still running, hand it to the host's L1. Clicks and hovers turn host points
 * into local coordinates and pick a state from the layout that n3 computes, while a counted cursor
 * override can block that selection.
 */
using System.Windows.Forms;
using System.Drawing;

internal sealed class ControlWidget : ControlBase, IRenderable, IHostContainer
{
    public const uint DefaultId = 0U;

    /// <summary>
    /// This is the shortest factory: it passes no change callback, and the widget starts active,
    /// enabled and using the click dispatcher. Every overload funnels into CreateFull.
    /// </summary>
    internal static ControlWidget Create(IHostContainer host, uint id, Point location, Size size)
    {
        return CreateFull(host, id, location, size, null, true, true, true);
    }

    internal static ControlWidget CreateWithChanged(IHostContainer host, uint id, Point location, Size size, ChangeCallback changed)
    {
        return CreateFull(host, id, location, size, changed, true, true, true);
    }

    /// <summary>
    /// Keeps the defaults of Create, except that the caller supplies the change callback and the
    /// active flag.
    /// </summary>
    internal static ControlWidget CreateWithFlag(IHostContainer host, uint id, Point location, Size size, ChangeCallback changed, bool active)
    {
        return CreateFull(host, id, location, size, changed, active, true, true);
    }

    /// <summary>
    /// Only useDispatcher keeps its default of true.
    /// </summary>
    internal static ControlWidget CreateWithFlags(IHostContainer host, uint id, Point location, Size size, ChangeCallback changed, bool active, bool enabled)
    {
        return CreateFull(host, id, location, size, changed, active, enabled, true);
    }

    /// <summary>
    /// A null host is rejected before anything is built. The widget is fully constructed and
    /// already in the static registry before host.Attach receives it. The host must also be a
    /// System.Windows.Forms.Control, because the constructor casts it to one.
    /// </summary>
    internal static ControlWidget CreateFull(IHostContainer host, uint id, Point location, Size size, ChangeCallback changed, bool active, bool enabled, bool useDispatcher)
    {
        ControlWidget widget = null;

        if (host == null)
        {
            throw new IndexFault();
        }

        widget = new ControlWidget(host, id, location, size, changed, active, enabled, useDispatcher);
        host.Attach(widget);

        return widget;
    }

    /// <summary>
    /// NotifyChanged calls this after a state change, passing the widget that changed.
    /// </summary>
    public delegate void ChangeCallback(ControlWidget widget);

    /// <summary>
    /// When true, NotifyChanged and TryClick fetch a ClickDispatcher from the host. When false no
    /// dispatcher is ever fetched, so NotifyChanged skips the change callback and ChangeNotifier.C
    /// entirely.
    /// </summary>
    private bool usesDispatcher = true;

    /// <summary>
    /// Fetched through ClickDispatcher.M on first need, then kept.
    /// </summary>
    private ClickDispatcher clickDispatcher = null;

    /// <summary>
    /// Holds the cursor to restore when the outermost cursor override ends. GetCursor also reports
    /// it while the override is active.
    /// </summary>
    private Cursor savedCursor = System.Windows.Forms.Cursors.Default;

    /// <summary>
    /// Holds ProgramHost.BlankCursor while captureDepth is above zero; otherwise it holds the
    /// cursor given to SetCursor.
    /// </summary>
    private Cursor currentCursor = System.Windows.Forms.Cursors.Default;

    /// <summary>
    /// When true, clicks and hovers still select states while a cursor override is active.
    /// </summary>
    private bool allowDuringCapture = false;

    /// <summary>
    /// Set by each visible change and cleared only in PaintSurface. EndUpdate does work only when
    /// it is set.
    /// </summary>
    private bool isDirty = false;

    /// <summary>
    /// Nesting count of BeginCursorOverride calls. While it is above zero, TryClick and TryHover
    /// skip state selection unless allowDuringCapture is set.
    /// </summary>
    private int captureDepth = 0;

    /// <summary>
    /// Stays true until the constructor's last step. Until then no setter and no EndUpdate calls
    /// the host or rebuilds the surface, even though fields are still being filled.
    /// </summary>
    private bool isInitializing = true;

    private bool isEnabled = true;

    /// <summary>
    /// The constructor sets this to 1x1 before calling SetSize, so both dimensions already meet the
    /// minimum of 1 that SetWidth and SetHeight enforce.
    /// </summary>
    private Size currentSize = new Size();

    private bool isActive = true;

    /// <summary>
    /// These are the caller-supplied images, one per state. Whether slot 0 is null is the test used
    /// throughout for whether images are loaded.
    /// </summary>
    private PixelBuffer[] sourceImages = new PixelBuffer[3];

    /// <summary>
    /// These are the per-state images at the size n3 chose. An entry may be the very same object as
    /// the matching sourceImages entry when no resizing is needed. For that reason, release code
    /// only nulls such an alias instead of parking it as a spare.
    /// </summary>
    private PixelBuffer[] scaledImages = new PixelBuffer[3];

    /// <summary>
    /// Holds former scaled images kept for reuse. When a resize is needed again, E1 writes into a
    /// spare instead of r1 producing a new buffer.
    /// </summary>
    private PixelBuffer[] spareImages = new PixelBuffer[3];

    private ControlWidget.ChangeCallback changeCallback = null;

    private Point currentLocation = new Point();

    private Surface surface = null;

    private uint id = 0U;

    private System.Windows.Forms.Control hostControl = null;

    private int updateDepth = 0;

    /// <summary>
    /// These six fields hold the offsets of the three state cells. n3 writes them, and
    /// ApplyStateOverlay and SelectStateAt read them.
    /// </summary>
    private int state0X = 0;

    private int state0Y = 0;

    private int state1X = 0;

    private int state1Y = 0;

    private int state2X = 0;

    private int state2Y = 0;

    /// <summary>
    /// Holds the layout value written by n3. SelectStateAt handles 0, 1 and 2 and throws LimitFault
    /// for anything else.
    /// </summary>
    private int layoutMode = 0;

    /// <summary>
    /// Holds the current state, 0 to 2. It becomes -1 when SetState receives an out-of-range value
    /// while allowNoState is true.
    /// </summary>
    private int state = 0;

    /// <summary>
    /// While false, SetState rejects values outside 0 to 2 with IndexFault.
    /// </summary>
    private bool allowNoState = false;

    /// <summary>
    /// Guards registry. Register keeps calling due until it yields a non-zero token, and passes
    /// that token to duf to release.
    /// </summary>
    private static SpinLock registryLock = new SpinLock();

    /// <summary>
    /// Holds every constructed widget. It fills 1024 slots before the first reallocation and then
    /// grows in steps of 1024.
    /// </summary>
    private static ControlWidget[] registry = new ControlWidget[1024];

    static ControlWidget()
    {
        for (int index = 0; index < registry.Length; index++)
        {
            registry[index] = null;
        }
    }

    /// <summary>
    /// The update bracket opened here means the setters below only record values. Because
    /// isInitializing is also still true, neither the setters nor the closing EndUpdate reach the
    /// host or build a surface. The surface is created later, on first paint, on first image load,
    /// or by an EndUpdate that finds it missing. Registration follows the bracket, and
    /// isInitializing is cleared last.
    /// </summary>
    private ControlWidget(IHostContainer host, uint id, Point location, Size size, ChangeCallback changed, bool active, bool enabled, bool useDispatcher)
    {
        this.BeginUpdate();
        changeCallback = changed;
        // Throws InvalidCastException if the host is not a Control. Later code also casts this
        // field to ControlHost and back to IHostContainer.
        hostControl = (System.Windows.Forms.Control)host;
        this.id = id;
        usesDispatcher = useDispatcher;
        currentSize = new Size(1, 1);
        this.SetLocation(location);
        this.SetSize(size);
        this.SetActive(active);
        this.SetEnabled(enabled);
        this.EndUpdate();
        Register(this);
        isInitializing = false;
    }

    /// <summary>
    /// Adds a widget to the static registry under registryLock. If the widget is already present,
    /// LimitFault is raised and then absorbed by the catch below, so a repeat registration returns
    /// normally and changes nothing. Otherwise the first null slot is used. When every slot is
    /// taken, the array grows by 1024: a full 1024-slot array becomes 2048 slots, old entries are
    /// copied to indices 0 to 1023, and the new widget lands at index 1024.
    /// </summary>
    private static void Register(ControlWidget widget)
    {
        int token = 0;
        ControlWidget[] previous = null;

        if (widget == null)
        {
            throw new IndexFault();
        }

        try
        {
            // Repeats until due hands back a non-zero token. The catch block treats a token of 0
            // as not acquired.
            do
            {
                registryLock.due(ref token);
            } while (token == 0);

            // The whole array is scanned for this widget before any free slot is taken, so the
            // duplicate check does not stop at the first null.
            for (int index = 0; index < registry.Length; index++)
            {
                if (registry[index] == widget)
                {
                    throw new LimitFault();
                }
            }

            for (int index = 0; index < registry.Length; index++)
            {
                if (registry[index] == null)
                {
                    registry[index] = widget;
                    // Releases the lock on this early return; the growth path below releases it
                    // separately.
                    registryLock.duf(token);
                    return;
                }
            }

            // Reached only when no null slot was found.
            previous = registry;
            registry = new ControlWidget[previous.Length + 1024];

            for (int index = 0; index < previous.Length; index++)
            {
                registry[index] = previous[index];
                // Each old slot is cleared as it is copied, leaving the old array empty.
                previous[index] = null;
            }

            registry[previous.Length] = widget;

            for (int index = previous.Length + 1; index < registry.Length; index++)
            {
                registry[index] = null;
            }

            previous = null;
            registryLock.duf(token);
        }
        catch (System.Exception)
        {
            // Releases the lock only if due had handed out a token before the exception.
            if (token != 0)
            {
                registryLock.duf(token);
            }
        }
    }

    public Point GetLocation()
    {
        return currentLocation;
    }

    /// <summary>
    /// Valid indices are 0 to 2. An index of 3 or more throws IndexFault, and an empty slot returns
    /// null without calling o1.
    /// </summary>
    internal PixelBuffer GetCell(uint index)
    {
        if (index >= sourceImages.Length)
        {
            throw new IndexFault();
        }

        if (sourceImages[index] == null)
        {
            return null;
        }

        return sourceImages[index].o1(3U);
    }

    public Size GetSize()
    {
        return currentSize;
    }

    internal int GetState()
    {
        return state;
    }

    /// <summary>
    /// Runs only after a state change. When usesDispatcher is set and a host exists, a dispatcher
    /// is looked up on first use. Without one, J3, the change callback and ChangeNotifier.C are all
    /// skipped. The callback runs after J3 and before ChangeNotifier.C.
    /// </summary>
    private void NotifyChanged()
    {
        if (usesDispatcher && this.GetHost() != null)
        {
            if (clickDispatcher == null)
            {
                clickDispatcher = ClickDispatcher.M((IHostContainer)hostControl);
            }
        }

        if (clickDispatcher != null)
        {
            clickDispatcher.J3();

            if (changeCallback != null)
            {
                changeCallback(this);
            }

            ChangeNotifier.C((IHostContainer)hostControl);
        }
    }

    /// <summary>
    /// Passes the current state's offsets, together with scaledImages[0].acl() and acm(), to
    /// surface.c3 with mode 2. All three cells share the first image's acl and acm, because every
    /// scaled entry is sized to the same target. Both surface and scaledImages[0] must be non-null.
    /// A state outside 0 to 2 or a false result from c3 throws LimitFault, so callers check the
    /// range first.
    /// </summary>
    private void ApplyStateOverlay()
    {
        bool changed = false;

        switch (state)
        {
            case 0:
                {
                    if (!surface.c3(state0X, state0Y, scaledImages[0].acl(), scaledImages[0].acm(), 2, ref changed))
                    {
                        throw new LimitFault();
                    }

                    break;
                }
            case 1:
                {
                    if (!surface.c3(state1X, state1Y, scaledImages[0].acl(), scaledImages[0].acm(), 2, ref changed))
                    {
                        throw new LimitFault();
                    }

                    break;
                }
            case 2:
                {
                    if (!surface.c3(state2X, state2Y, scaledImages[0].acl(), scaledImages[0].acm(), 2, ref changed))
                    {
                        throw new LimitFault();
                    }

                    break;
                }
            default:
                {
                    throw new LimitFault();
                }
        }
    }

    /// <summary>
    /// A state change calls ApplyStateOverlay twice: once while state still holds the old value,
    /// then again after the assignment. In the other order the new cell would be applied twice and
    /// the old one not at all. Setting the value already held does nothing and raises no
    /// notification. For example, going from 0 to 2 applies the cell at (state0X, state0Y), then
    /// the one at (state2X, state2Y), marks the widget dirty, and calls the host's L1 if no bracket
    /// is open.
    /// </summary>
    internal void SetState(int value)
    {
        if (value >= 0 && value <= 2)
        {
            if (value != state)
            {
                // The old state can be -1 after an allowNoState reset; then there is no old cell
                // to apply.
                if (scaledImages[0] != null && state >= 0 && state <= 2)
                {
                    ApplyStateOverlay();
                }

                state = value;

                // Without images there is no surface work, but the change is still reported below.
                if (scaledImages[0] != null)
                {
                    ApplyStateOverlay();
                    isDirty = true;

                    if (updateDepth == 0 && isEnabled && IsHostShown())
                    {
                        if (!isInitializing)
                        {
                            ((ControlHost)hostControl).L1(this, false);
                        }
                    }
                }

                NotifyChanged();
            }
        }
        else if (allowNoState)
        {
            // With allowNoState set, an out-of-range value applies the old cell once more and sets
            // state to -1. Listeners are notified even if state was already -1.
            if (scaledImages[0] != null && state >= 0 && state <= 2)
            {
                ApplyStateOverlay();
                isDirty = true;

                if (updateDepth == 0 && isEnabled && IsHostShown())
                {
                    if (!isInitializing)
                    {
                        ((ControlHost)hostControl).L1(this, false);
                    }
                }
            }

            state = -1;
            NotifyChanged();
        }
        else
        {
            // Without allowNoState, an out-of-range value is refused before anything changes.
            throw new IndexFault();
        }
    }

    /// <summary>
    /// Moving does not touch the surface. Only the host's L1 is called, with true, and only once no
    /// bracket is open and the widget is enabled, shown and past construction.
    /// </summary>
    public void SetLocation(Point location)
    {
        currentLocation = location;
        isDirty = true;

        if (updateDepth == 0 && isEnabled && IsHostShown())
        {
            if (!isInitializing)
            {
                ((ControlHost)hostControl).L1(this, true);
            }
        }
    }

    /// <summary>
    /// Wraps both setters in one update bracket, so their own host calls are held back and the
    /// closing EndUpdate does a single rebuild. For example, going from 100x30 to 120x40 sets both
    /// dimensions while the nested EndUpdate calls stay above depth 0. The outer EndUpdate then
    /// finds the surface's acl and acm differ from 120 and 40 and calls RebuildSurface.
    /// </summary>
    public void SetSize(Size size)
    {
        if (size.Width != GetWidth() || size.Height != GetHeight())
        {
            BeginUpdate();
            SetWidth(size.Width);
            SetHeight(size.Height);
            EndUpdate();
        }
    }

    /// <summary>
    /// Values below 1 throw IndexFault. When called alone, its own EndUpdate rebuilds the surface
    /// for the new width, and the host's L1 is then called with true as well. Inside SetSize both
    /// of these are held back.
    /// </summary>
    public void SetWidth(int width)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }

        if (width != currentSize.Width)
        {
            BeginUpdate();
            currentSize = new Size(width, currentSize.Height);
            isDirty = true;
            EndUpdate();

            if (updateDepth == 0 && isEnabled && IsHostShown())
            {
                if (!isInitializing)
                {
                    ((ControlHost)hostControl).L1(this, true);
                }
            }
        }
    }

    /// <summary>
    /// Follows the same rules as SetWidth, applied to the height.
    /// </summary>
    public void SetHeight(int height)
    {
        if (height < 1)
        {
            throw new IndexFault();
        }

        if (height != currentSize.Height)
        {
            BeginUpdate();
            currentSize = new Size(currentSize.Width, height);
            isDirty = true;
            EndUpdate();

            if (updateDepth == 0 && isEnabled && IsHostShown())
            {
                if (!isInitializing)
                {
                    ((ControlHost)hostControl).L1(this, true);
                }
            }
        }
    }

    public System.Windows.Forms.Control GetHost()
    {
        return hostControl;
    }

    /// <summary>
    /// Brings the surface in line with the current size. A missing surface is created through
    /// Surface.agx, and nothing more happens in that case. If the surface exists with a different
    /// acl or acm and images are loaded, N1 resets it and n3 recomputes the target size, cell
    /// offsets and layoutMode. The scaled images are then refreshed, passed to Q2, and the state
    /// cell is reapplied. Without images only N1 runs. A surface that already matches is left
    /// alone.
    /// </summary>
    private void RebuildSurface()
    {
        int scaledWidth = 0;
        int scaledHeight = 0;

        if (surface == null)
        {
            surface = Surface.agx(9U, GetWidth(), GetHeight(), id);
        }
        else if (surface.acl() != GetWidth() || surface.acm() != GetHeight())
        {
            if (sourceImages[0] != null)
            {
                surface.N1(9U, GetWidth(), GetHeight(), id);

                if (!sourceImages[0].n3(surface.acl(), surface.acm(), ref scaledWidth, ref scaledHeight, ref state0X, ref state0Y, ref state1X, ref state1Y, ref state2X, ref state2Y, ref layoutMode, false))
                {
                    throw new LimitFault();
                }

                // The scaled images still alias the sources, so new buffers are needed only if the
                // target differs from the sources' own acl and acm. A spare is reused through E1
                // before r1 is asked for a fresh one.
                if (scaledImages[0] == sourceImages[0])
                {
                    if (sourceImages[0].acl() != scaledWidth || sourceImages[0].acm() != scaledHeight)
                    {
                        for (int index = 0; index < sourceImages.Length; index++)
                        {
                            if (spareImages[index] != null)
                            {
                                scaledImages[index] = spareImages[index];
                                spareImages[index] = null;

                                if (!sourceImages[index].E1(3U, scaledImages[index] as Surface, scaledWidth, scaledHeight))
                                {
                                    throw new LimitFault();
                                }
                            }
                            else
                            {
                                scaledImages[index] = sourceImages[index].r1(3U, scaledWidth, scaledHeight);

                                if (scaledImages[index] == null)
                                {
                                    throw new LimitFault();
                                }
                            }
                        }
                    }

                    surface.Q2(scaledImages[0], scaledImages[1], scaledImages[2], true, id);

                    if (state >= 0 && state <= 2)
                    {
                        ApplyStateOverlay();
                    }

                    isDirty = true;

                    if (updateDepth == 0 && isEnabled && IsHostShown())
                    {
                        if (!isInitializing)
                        {
                            ((ControlHost)hostControl).L1(this, false);
                        }
                    }
                }
                else
                {
                    // Here the scaled images are separate buffers. If the new target equals the
                    // sources' own dimensions, the sources become the scaled images again and the
                    // old buffers are parked as spares. Otherwise E1 rescales into the existing
                    // buffers.
                    if (scaledWidth != scaledImages[0].acl() || scaledHeight != scaledImages[0].acm())
                    {
                        if (sourceImages[0].acl() == scaledWidth && sourceImages[0].acm() == scaledHeight)
                        {
                            for (int index = 0; index < sourceImages.Length; index++)
                            {
                                spareImages[index] = scaledImages[index];
                                scaledImages[index] = sourceImages[index];
                            }
                        }
                        else
                        {
                            for (int index = 0; index < sourceImages.Length; index++)
                            {
                                if (!sourceImages[index].E1(3U, scaledImages[index] as Surface, scaledWidth, scaledHeight))
                                {
                                    throw new LimitFault();
                                }
                            }
                        }
                    }

                    surface.Q2(scaledImages[0], scaledImages[1], scaledImages[2], true, id);

                    if (state >= 0 && state <= 2)
                    {
                        ApplyStateOverlay();
                    }

                    isDirty = true;

                    if (updateDepth == 0 && isEnabled && IsHostShown())
                    {
                        if (!isInitializing)
                        {
                            ((ControlHost)hostControl).L1(this, false);
                        }
                    }
                }
            }
            else
            {
                // No images are loaded, so only the surface is reset to the new size.
                surface.N1(9U, GetWidth(), GetHeight(), id);
                isDirty = true;

                if (updateDepth == 0 && isEnabled && IsHostShown())
                {
                    if (!isInitializing)
                    {
                        ((ControlHost)hostControl).L1(this, false);
                    }
                }
            }
        }
    }

    public int GetWidth()
    {
        return currentSize.Width;
    }

    public int GetHeight()
    {
        return currentSize.Height;
    }

    public bool IsEnabled()
    {
        return isEnabled;
    }

    /// <summary>
    /// Each enabled and active setter does nothing when the flag already has the requested value,
    /// so repeated calls cause no extra L1 calls.
    /// </summary>
    public void Enable()
    {
        if (!isEnabled)
        {
            isEnabled = true;
            isDirty = true;

            if (updateDepth == 0 && isEnabled && IsHostShown())
            {
                if (!isInitializing)
                {
                    ((ControlHost)hostControl).L1(this, false);
                }
            }
        }
    }

    public void Disable()
    {
        if (isEnabled)
        {
            isEnabled = false;
            isDirty = true;

            // isEnabled is already false at this point, so it is left out of the check; the host
            // still gets L1 for the switch to disabled.
            if (updateDepth == 0 && IsHostShown())
            {
                if (!isInitializing)
                {
                    ((ControlHost)hostControl).L1(this, false);
                }
            }
        }
    }

    public void ToggleEnabled()
    {
        if (!isEnabled)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    public void SetEnabled(bool enabled)
    {
        if (enabled)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    /// <summary>
    /// Both host queries cast the host back to IHostContainer, so the host must implement it as
    /// well as being a Control.
    /// </summary>
    public bool IsHostReady()
    {
        return ((IHostContainer)hostControl).IsHostReady();
    }

    public bool IsHostShown()
    {
        return ((IHostContainer)hostControl).IsHostShown();
    }

    public bool IsActive()
    {
        return isActive;
    }

    /// <summary>
    /// An inactive widget is still drawn and still claims clicks and hovers, but TryClick and
    /// TryHover skip state selection for it.
    /// </summary>
    public void Activate()
    {
        if (!isActive)
        {
            isActive = true;
            isDirty = true;

            if (updateDepth == 0 && isEnabled && IsHostShown())
            {
                if (!isInitializing)
                {
                    ((ControlHost)hostControl).L1(this, false);
                }
            }
        }
    }

    public void Deactivate()
    {
        if (isActive)
        {
            isActive = false;
            isDirty = true;

            if (updateDepth == 0 && isEnabled && IsHostShown())
            {
                if (!isInitializing)
                {
                    ((ControlHost)hostControl).L1(this, false);
                }
            }
        }
    }

    public void ToggleActive()
    {
        if (!isActive)
        {
            Activate();
        }
        else
        {
            Deactivate();
        }
    }

    public void SetActive(bool active)
    {
        if (active)
        {
            Activate();
        }
        else
        {
            Deactivate();
        }
    }

    /// <summary>
    /// Hit-tests against the host-space rectangle, whose right and bottom edges are exclusive. For
    /// a widget at (10,10) sized 20x20, the point (29,29) is inside and (30,10) is not. A disabled
    /// widget or a hidden host reports no hit even inside the bounds.
    /// </summary>
    internal bool ContainsPoint(Point point)
    {
        if (new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height).Contains(point))
        {
            if (IsEnabled() && IsHostShown())
            {
                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Takes coordinates local to the widget and picks the state whose cell contains them.
    /// Coordinates outside 0 to width-1 or 0 to height-1 throw IndexFault. A point between cells,
    /// or no images loaded, leaves the state unchanged. Layout 0 tests x from state 2 down to state
    /// 0, layout 1 tests y the same way, and layout 2 separates state 2 by y and splits the rest by
    /// x.
    /// </summary>
    private void SelectStateAt(int x, int y)
    {
        if ((x < 0 || x >= GetWidth()) || (y < 0 || y >= GetHeight()))
        {
            throw new IndexFault();
        }

        if (scaledImages[0] != null)
        {
            // The cascade tests state2X first, so it relies on the offsets rising from state 0 to
            // state 2. With offsets 0, 20 and 40 and scaledImages[0].acl() of 20, x = 45 passes x
            // >= 40 and x < 60, so state 2 is chosen if y is also inside that cell. x = 25 falls
            // through to the state 1 test.
            if (layoutMode == 0)
            {
                if (x >= state2X)
                {
                    if ((x < state2X + scaledImages[0].acl() && y >= state2Y) && y < state2Y + scaledImages[0].acm())
                    {
                        SetState(2);
                    }
                }
                else if (x >= state1X)
                {
                    if ((x < state1X + scaledImages[0].acl() && y >= state1Y) && y < state1Y + scaledImages[0].acm())
                    {
                        SetState(1);
                    }
                }
                else if (x >= state0X && x < state0X + scaledImages[0].acl())
                {
                    if (y >= state0Y && y < state0Y + scaledImages[0].acm())
                    {
                        SetState(0);
                    }
                }
            }
            else if (layoutMode == 1)
            {
                // Follows the same cascade as layout 0, with x and y swapped.
                if (y >= state2Y)
                {
                    if ((y < state2Y + scaledImages[0].acm() && x >= state2X) && x < state2X + scaledImages[0].acl())
                    {
                        SetState(2);
                    }
                }
                else if (y >= state1Y)
                {
                    if ((y < state1Y + scaledImages[0].acm() && x >= state1X) && x < state1X + scaledImages[0].acl())
                    {
                        SetState(1);
                    }
                }
                else if ((y >= state0Y && y < state0Y + scaledImages[0].acm()) && x >= state0X && x < state0X + scaledImages[0].acl())
                {
                    SetState(0);
                }
            }
            else if (layoutMode == 2)
            {
                // State 2 is separated by y first. A point with y at least state0Y but below
                // state2Y is then split between states 1 and 0 by x, as in layout 0.
                if (y >= state2Y)
                {
                    if ((y < state2Y + scaledImages[0].acm() && x >= state2X) && x < state2X + scaledImages[0].acl())
                    {
                        SetState(2);
                    }
                }
                else if (y >= state0Y)
                {
                    if (x >= state1X)
                    {
                        if ((x < state1X + scaledImages[0].acl() && y >= state1Y) && y < state1Y + scaledImages[0].acm())
                        {
                            SetState(1);
                        }
                    }
                    else if ((x >= state0X && x < state0X + scaledImages[0].acl()) && y >= state0Y && y < state0Y + scaledImages[0].acm())
                    {
                        SetState(0);
                    }
                }
            }
            else
            {
                throw new LimitFault();
            }
        }
    }

    /// <summary>
    /// Returns true whenever the point lies inside an enabled widget on a shown host. This holds
    /// even when nothing is selected because the widget is inactive, the host is not ready, or a
    /// cursor override blocks input. When a dispatcher is used, it is fetched and its L is called
    /// before the local point is computed. For example, a widget at (100, 50) clicked at (130, 60)
    /// gets local (30, 10).
    /// </summary>
    public bool TryClick(Point point)
    {
        int x = 0;
        int y = 0;
        bool handled = false;

        if (new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height).Contains(point))
        {
            if (IsEnabled() && IsHostShown())
            {
                if (IsActive() && IsHostReady())
                {
                    if (captureDepth == 0 || allowDuringCapture)
                    {
                        if (usesDispatcher && this.GetHost() != null)
                        {
                            if (clickDispatcher == null)
                            {
                                clickDispatcher = ClickDispatcher.M((IHostContainer)hostControl);
                            }
                        }

                        if (usesDispatcher)
                        {
                            ClickDispatcher.L(hostControl, ref handled);
                        }

                        x = point.X - GetLocation().X;
                        y = point.Y - GetLocation().Y;
                        SelectStateAt(x, y);
                    }
                }

                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Applies the same gates and return value as TryClick, without involving the dispatcher.
    /// </summary>
    public bool TryHover(Point point)
    {
        int x = 0;
        int y = 0;

        if (new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height).Contains(point))
        {
            if (IsEnabled() && IsHostShown())
            {
                if (IsActive() && IsHostReady())
                {
                    if (captureDepth == 0 || allowDuringCapture)
                    {
                        x = point.X - GetLocation().X;
                        y = point.Y - GetLocation().Y;
                        SelectStateAt(x, y);
                    }
                }

                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Draws only outside update brackets, only when enabled on a shown host, and only if the clip
    /// rectangle overlaps the widget's bounds.
    /// </summary>
    public void Paint(System.Drawing.Graphics graphics, Rectangle clip)
    {
        if (updateDepth == 0 && IsEnabled() && IsHostShown())
        {
            if (clip.IntersectsWith(new Rectangle(new Point(currentLocation.X, currentLocation.Y), currentSize)))
            {
                PaintSurface(graphics, clip);
            }
        }
    }

    /// <summary>
    /// Clears isDirty before drawing, even when graphics is null. A missing surface is created on
    /// demand before it is passed to x4 with the widget's location.
    /// </summary>
    private void PaintSurface(System.Drawing.Graphics graphics, Rectangle clip)
    {
        if (updateDepth == 0 && IsEnabled() && IsHostShown())
        {
            isDirty = false;

            if (graphics != null)
            {
                if (surface == null)
                {
                    RebuildSurface();
                }

                surface.x4(graphics, GetLocation().X, GetLocation().Y);
            }
        }
    }

    /// <summary>
    /// A non-null set must have exactly three entries, or IndexFault is thrown. A null entry, or an
    /// entry whose acl or acm differs from entry 0, makes the set invalid, which clears any loaded
    /// images through ApplyImages(null). A set that adr matches entry by entry with the current
    /// sources is ignored. Otherwise each entry goes through o1(3U) and the results are handed to
    /// ApplyImages. If o1 returns null for any entry, the earlier results are disposed and
    /// ApplyImages receives null, which clears the images.
    /// </summary>
    internal void SetImages(PixelBuffer[] images)
    {
        PixelBuffer[] copies = null;
        bool invalid = false;
        bool same = true;

        if (images != null)
        {
            if (images.Length != sourceImages.Length)
            {
                throw new IndexFault();
            }

            invalid = false;

            for (int index = 0; index < sourceImages.Length; index++)
            {
                if (images[index] == null)
                {
                    invalid = true;

                    break;
                }
                else if (index > 0)
                {
                    if (images[0].acl() != images[index].acl() || images[0].acm() != images[index].acm())
                    {
                        invalid = true;

                        break;
                    }
                }
            }
        }
        else
        {
            invalid = true;
        }

        // Invalid input when nothing is loaded does nothing.
        if (invalid)
        {
            if (sourceImages[0] != null)
            {
                ApplyImages(null);
            }
        }
        else
        {
            if (sourceImages[0] != null)
            {
                same = true;

                for (int index = 0; index < sourceImages.Length; index++)
                {
                    if (!sourceImages[index].adr(images[index]))
                    {
                        same = false;

                        break;
                    }
                }

                if (same)
                {
                    return;
                }

                copies = new PixelBuffer[sourceImages.Length];

                for (int index = 0; index < sourceImages.Length; index++)
                {
                    copies[index] = images[index].o1(3U);

                    if (copies[index] == null)
                    {
                        for (int previous = 0; previous < index; previous++)
                        {
                            copies[previous].Dispose();
                            copies[previous] = null;
                        }

                        copies = null;

                        break;
                    }
                }

                ApplyImages(copies);
            }
            else
            {
                copies = new PixelBuffer[sourceImages.Length];

                for (int index = 0; index < sourceImages.Length; index++)
                {
                    copies[index] = images[index].o1(3U);

                    if (copies[index] == null)
                    {
                        for (int previous = 0; previous < index; previous++)
                        {
                            copies[previous].Dispose();
                            copies[previous] = null;
                        }

                        copies = null;

                        break;
                    }
                }

                ApplyImages(copies);
            }
        }
    }

    /// <summary>
    /// Takes ownership of the given buffers: any it does not keep are disposed, and accepted ones
    /// move into sourceImages with their input slots cleared. Null or invalid input releases the
    /// loaded images and resets the surface through adn. In a valid set, entries that adr matches
    /// against the current sources are dropped and those sources kept. If all three match, nothing
    /// changes.
    /// </summary>
    internal void ApplyImages(PixelBuffer[] images)
    {
        int width = 0;
        int height = 0;
        bool hadImages = false;
        bool invalid = false;
        bool allSame = true;
        bool keepLayout = false;

        if (images != null)
        {
            if (images.Length != sourceImages.Length)
            {
                throw new IndexFault();
            }

            invalid = false;

            for (int index = 0; index < sourceImages.Length; index++)
            {
                if (images[index] == null)
                {
                    invalid = true;

                    break;
                }
                else if (index > 0)
                {
                    if (images[0].acl() != images[index].acl() || images[0].acm() != images[index].acm())
                    {
                        invalid = true;

                        break;
                    }
                }
            }

            // Every non-null entry of a rejected set is disposed here, because ownership has
            // already passed to this method.
            if (invalid)
            {
                for (int index = 0; index < sourceImages.Length; index++)
                {
                    if (images[index] != null)
                    {
                        images[index].Dispose();
                        images[index] = null;
                    }
                }
            }
        }
        else
        {
            invalid = true;
        }

        // The surface must exist before n3 reads its acl and acm below.
        if (surface == null)
        {
            RebuildSurface();
        }

        if (sourceImages[0] != null)
        {
            hadImages = true;

            if (!invalid)
            {
                allSame = true;

                // The loop does not stop at the first mismatch. Every matching entry is disposed
                // and its slot nulled so the later loop skips it, and a single match is enough to
                // set keepLayout.
                for (int index = 0; index < sourceImages.Length; index++)
                {
                    if (!sourceImages[index].adr(images[index]))
                    {
                        allSame = false;
                    }
                    else
                    {
                        images[index].Dispose();
                        images[index] = null;
                        keepLayout = true;
                    }
                }

                if (allSame)
                {
                    return;
                }
            }

            // Reached when no entry matched or the input is invalid. If the new first image has
            // the same acl and acm as the old one, the previous scaled dimensions are reused and
            // n3 is skipped. Each scaled image is then released, aliases by nulling and separate
            // buffers by parking them in spareImages, and each source is disposed.
            if (!keepLayout)
            {
                if (!invalid && sourceImages[0].acl() == images[0].acl() && sourceImages[0].acm() == images[0].acm())
                {
                    keepLayout = true;
                    width = scaledImages[0].acl();
                    height = scaledImages[0].acm();
                }

                for (int index = 0; index < sourceImages.Length; index++)
                {
                    if (scaledImages[index] == sourceImages[index])
                    {
                        scaledImages[index] = null;
                    }
                    else
                    {
                        spareImages[index] = scaledImages[index];
                        scaledImages[index] = null;
                    }

                    sourceImages[index].Dispose();
                    sourceImages[index] = null;
                }
            }
            else
            {
                // Some entries matched, so the layout stays. Only slots that received a new image
                // lose their source and scaled buffer; matched slots keep theirs.
                width = scaledImages[0].acl();
                height = scaledImages[0].acm();

                for (int index = 0; index < sourceImages.Length; index++)
                {
                    if (images[index] != null)
                    {
                        if (scaledImages[index] == sourceImages[index])
                        {
                            scaledImages[index] = null;
                        }
                        else
                        {
                            spareImages[index] = scaledImages[index];
                            scaledImages[index] = null;
                        }

                        sourceImages[index].Dispose();
                        sourceImages[index] = null;
                    }
                }
            }
        }
        else
        {
            // Nothing is loaded and nothing valid was given, so the method returns having at most
            // created the surface above.
            if (invalid)
            {
                return;
            }

            hadImages = false;
        }

        if (!invalid)
        {
            // n3 fills the target width and height, the three cell offsets and layoutMode from the
            // surface's acl and acm; a false result throws LimitFault.
            if (!keepLayout)
            {
                if (!images[0].n3(surface.acl(), surface.acm(), ref width, ref height, ref state0X, ref state0Y, ref state1X, ref state1Y, ref state2X, ref state2Y, ref layoutMode, false))
                {
                    throw new LimitFault();
                }
            }

            // An accepted image becomes its own scaled image when its acl and acm already equal
            // the target, for example 48x48 sources with a 48x48 target. Otherwise a spare is
            // rescaled through E1, or r1 makes a new one.
            for (int index = 0; index < sourceImages.Length; index++)
            {
                if (images[index] != null)
                {
                    sourceImages[index] = images[index];
                    images[index] = null;

                    if (sourceImages[index].acl() == width && sourceImages[index].acm() == height)
                    {
                        scaledImages[index] = sourceImages[index];
                    }
                    else if (spareImages[index] != null)
                    {
                        scaledImages[index] = spareImages[index];
                        spareImages[index] = null;

                        if (!sourceImages[index].E1(3U, scaledImages[index] as Surface, width, height))
                        {
                            throw new LimitFault();
                        }
                    }
                    else
                    {
                        scaledImages[index] = sourceImages[index].r1(3U, width, height);

                        if (scaledImages[index] == null)
                        {
                            throw new LimitFault();
                        }
                    }
                }
            }

            // Q2's fourth argument is true only when images were replaced and the layout was
            // recomputed.
            if (hadImages && !keepLayout)
            {
                surface.Q2(scaledImages[0], scaledImages[1], scaledImages[2], true, id);
            }
            else
            {
                surface.Q2(scaledImages[0], scaledImages[1], scaledImages[2], false, id);
            }

            if (state >= 0 && state <= 2)
            {
                ApplyStateOverlay();
            }

            isDirty = true;

            if (updateDepth == 0 && isEnabled && IsHostShown())
            {
                if (!isInitializing)
                {
                    ((ControlHost)hostControl).L1(this, false);
                }
            }
        }
        else
        {
            // Invalid input ends with the surface reset to the widget's size through adn.
            surface.adn(GetWidth(), GetHeight(), true, id);
            isDirty = true;

            if (updateDepth == 0 && isEnabled && IsHostShown())
            {
                if (!isInitializing)
                {
                    ((ControlHost)hostControl).L1(this, false);
                }
            }
        }
    }

    /// <summary>
    /// Slot 0 stands for the whole set.
    /// </summary>
    internal bool HasImages()
    {
        if (sourceImages[0] != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Update brackets nest. Setters check updateDepth and hold back host calls while it is above
    /// zero.
    /// </summary>
    public void BeginUpdate()
    {
        updateDepth++;
    }

    /// <summary>
    /// Closing the outermost bracket does work only if something changed and construction is over.
    /// A missing or wrongly sized surface is rebuilt, and in the resize cases the rebuild calls L1
    /// itself. Otherwise the host's L1 is called directly if the widget is enabled and shown.
    /// Closing more brackets than were opened throws LimitFault.
    /// </summary>
    public void EndUpdate()
    {
        updateDepth--;

        if (updateDepth < 0)
        {
            throw new LimitFault();
        }

        if (updateDepth == 0 && isDirty && isInitializing == false)
        {
            if (surface == null || surface.acl() != GetWidth() || surface.acm() != GetHeight())
            {
                RebuildSurface();
            }
            else if (isEnabled && IsHostShown())
            {
                ((ControlHost)hostControl).L1(this, false);
            }
        }
    }

    /// <summary>
    /// A widget can never host others: Attach always throws LimitFault.
    /// </summary>
    public void Attach(IHostContainer host)
    {
        throw new LimitFault();
    }

    public void SetBackColor(System.Drawing.Color color)
    {
    }

    /// <summary>
    /// Reports the update bracket depth.
    /// </summary>
    public int GetSuspendCount()
    {
        return updateDepth;
    }

    /// <summary>
    /// Returns true only for a location of exactly (0, 0). IsOrigin gives the same answer.
    /// </summary>
    public bool IsAtOrigin()
    {
        Point location = GetLocation();

        if (location.X == 0)
        {
            if (GetLocation().Y == 0)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsOrigin()
    {
        Point location = GetLocation();

        if (location.X == 0)
        {
            if (GetLocation().Y == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only the outermost call saves the current cursor and swaps in ProgramHost.BlankCursor;
    /// nested calls just count. For example, after two Begin calls and one End the blank cursor
    /// stays, and the second End restores the saved one.
    /// </summary>
    public void BeginCursorOverride()
    {
        captureDepth++;

        if (captureDepth == 1)
        {
            savedCursor = currentCursor;
            currentCursor = ProgramHost.BlankCursor;
        }
    }

    /// <summary>
    /// Throws LimitFault once unmatched calls push the count below zero.
    /// </summary>
    public void EndCursorOverride()
    {
        captureDepth--;

        if (captureDepth < 0)
        {
            throw new LimitFault();
        }

        if (captureDepth == 0)
        {
            currentCursor = savedCursor;
        }
    }

    /// <summary>
    /// During an override, this reports the cursor that will be restored rather than the blank one.
    /// </summary>
    public Cursor GetCursor()
    {
        if (currentCursor == ProgramHost.BlankCursor)
        {
            return savedCursor;
        }

        return currentCursor;
    }

    /// <summary>
    /// Null and ProgramHost.BlankCursor are refused with IndexFault. During an override the new
    /// cursor replaces the saved one, so it takes effect when the override ends rather than
    /// removing the blank cursor early.
    /// </summary>
    public void SetCursor(Cursor cursor)
    {
        if (cursor == null)
        {
            throw new IndexFault();
        }

        if (cursor == ProgramHost.BlankCursor)
        {
            throw new IndexFault();
        }

        if (currentCursor == ProgramHost.BlankCursor)
        {
            savedCursor = cursor;
        }
        else
        {
            currentCursor = cursor;
        }
    }

    /// <summary>
    /// This count is above zero while a cursor override is open.
    /// </summary>
    public int GetCaptureDepth()
    {
        return captureDepth;
    }
}
