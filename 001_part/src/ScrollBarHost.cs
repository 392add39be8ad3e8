/*
 * Wraps a WinForms horizontal scroll bar so that scrolling follows a separately kept logical
 * position and custom step sizes, instead of the native Value and SmallChange. OnScroll rewrites
 * each native step event into an EndScroll (or the opposite step type) whose target is computed
 * from logicalValue and customSmallChange/customLargeChange. OnValueChanged and SetLogicalValue
 * keep Value and logicalValue in step. The shared flags internalScroll, thumbTracking,
 * afterThumbTrack, mouseDown and captureReleased, the last two set in WndProc, decide which side
 * wins in each case. Visibility, input, layout suspension and a cursor override are each kept as
 * separate state with idempotent or counted setters, and each constructed bar is passed to a
 * static, growable registry guarded by a spin lock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class ScrollBarHost : HScrollBar, IVisualElement
{
    /// <summary>
    /// Defaults: useTracker and focusParent on, notifyOnScroll off.
    /// </summary>
    internal static ScrollBarHost Create(IVisualElement diagram)
    {
        return CreateAttached(diagram, true, true, false);
    }

    /// <summary>
    /// Like the one-argument overload, but the caller chooses the first constructor flag, which
    /// becomes useTracker.
    /// </summary>
    internal static ScrollBarHost Create(IVisualElement diagram, bool disableScroll)
    {
        return CreateAttached(diagram, disableScroll, true, false);
    }

    /// <summary>
    /// The second flag becomes focusParent, so passing false keeps HandleScrollFocus(true) from
    /// moving focus to the parent.
    /// </summary>
    internal static ScrollBarHost Create(IVisualElement diagram, bool disableScroll, bool disableSelect)
    {
        return CreateAttached(diagram, disableScroll, disableSelect, false);
    }

    /// <summary>
    /// Arguments map by position to the constructor: disableScroll sets useTracker, disableSelect
    /// sets focusParent and useScrollEventToChange sets notifyOnScroll, which is forced false when
    /// useTracker is false. A null diagram throws NullArgumentFault before anything is created.
    /// Construction, and with it registration, happens before diagram.SetParent is called.
    /// </summary>
    internal static ScrollBarHost CreateAttached(IVisualElement diagram, bool disableScroll, bool disableSelect, bool useScrollEventToChange)
    {
        ScrollBarHost newinst = null;
        if (diagram == null)
            throw new NullArgumentFault();
        newinst = new ScrollBarHost(disableScroll,
                            disableSelect,
                            useScrollEventToChange);

        // The diagram receives the new bar through its own SetParent. Passing another
        // ScrollBarHost as the diagram throws InvalidStateFault, because this class's SetParent
        // always throws.
        diagram.SetParent(newinst);
        return newinst;
    }

    /// <summary>
    /// Cursor that WndProc applies on SetCursorMessage. It holds CursorCatalog.eaw while a
    /// BringToFront override is active.
    /// </summary>
    private Cursor currentCursor = Cursors.Default;

    /// Holds the cursor to restore once the cursor override ends.
    private Cursor savedCursor = Cursors.Default;

    /// <summary>
    /// Message IDs matched in WndProc to follow a left-button press and the capture change that
    /// ends it.
    /// </summary>
    public const int LeftButtonDownMessage = 0x0201,
                        CaptureChangedMessage = 0x0215;

    /// <summary>
    /// BringToFront, SendToBack and SetCursor send this to the bar's own handle, so WndProc
    /// reapplies currentCursor at once.
    /// </summary>
    private const int SetCursorMessage = 0x0020;

    /// <summary>
    /// Nesting depth of BringToFront calls. The override starts when it reaches 1 and ends when
    /// SendToBack brings it back to 0; GetDepth reports it.
    /// </summary>
    private int cursorDisableCount = 0;

    /// <summary>
    /// Created by HoverTracker.M the first time a scroll, a value change or SetLogicalValue runs
    /// while useTracker is true and a Parent exists. J3 and ContentPane.C are called only while it
    /// is non-null.
    /// </summary>
    private HoverTracker hoverTracker = null;
    /// <summary>
    /// Controls whether the hover tracker is created and whether HoverTracker.L runs when scrolling
    /// starts.
    /// </summary>
    private bool useTracker = true;
    /// <summary>
    /// Mirrors Visible for MakeVisible and UpdateState, so they act only on a real change.
    /// </summary>
    private bool isShown = true;
    /// <summary>
    /// When true, committed changes made while the mouse is not held are bracketed by
    /// hoverTracker.J3() before and ContentPane.C(this) after. It is only ever true if useTracker
    /// is true.
    /// </summary>
    private bool notifyOnScroll = false;
    /// <summary>
    /// When true, HandleScrollFocus(true) gives focus to the parent if the parent lacks it.
    /// </summary>
    private bool focusParent = true;
    /// <summary>
    /// Re-entry guard for HandleScrollFocus.
    /// </summary>
    private bool updatingFocus = false;
    /// <summary>
    /// Set by each ThumbTrack event. The next OnScroll call only clears it and resynchronises, and
    /// while it is set, OnValueChanged skips the thumb-drag SetLogicalValue case.
    /// </summary>
    private bool afterThumbTrack = false;
    /// <summary>
    /// True while a value change started by this class is in progress (SetLogicalValue, or an
    /// EndScroll re-raised by OnScroll). OnValueChanged and OnScroll treat such a change as already
    /// decided and clear the flag once Value and logicalValue agree.
    /// </summary>
    private bool internalScroll = false;
    /// <summary>
    /// Step sizes OnScroll uses for small and large steps. The native SmallChange and LargeChange
    /// are set to 1 by the constructor, and LargeChange is still read as the page size.
    /// </summary>
    private int customSmallChange = 1;
    private int customLargeChange = 1;
    /// <summary>
    /// Position this class treats as current. SetLogicalValue clamps it to 0..Maximum, but OnScroll
    /// assigns event values to it unclamped.
    /// </summary>
    private int logicalValue = 0;
    /// <summary>
    /// Last position committed by OnScroll or SetLogicalValue, read through GetLastScrollValue.
    /// After a ThumbTrack with CursorCatalog.o1 set it can differ from logicalValue.
    /// </summary>
    private int lastScrollValue = 0;
    /// <summary>
    /// True from the first ThumbTrack until ThumbPosition clears it. While set, SetLogicalValue
    /// only raises ThumbTrack events, and EndScroll handling re-raises ThumbPosition instead of
    /// committing.
    /// </summary>
    private bool thumbTracking = false;
    /// <summary>
    /// Set in WndProc: a left-button press sets mouseDown and clears captureReleased, and the
    /// capture change sets captureReleased again. When both are true, a click has finished but has
    /// not yet been consumed by an EndScroll, which then clears mouseDown.
    /// </summary>
    private bool mouseDown = false;
    private bool captureReleased = true;
    /// <summary>
    /// Nesting depth of Select calls; layout is suspended while it is above 0.
    /// </summary>
    private int layoutSuspendCount = 0;

    /// <summary>
    /// Runs inside a Select/Deselect pair, so all property writes lead to a single layout pass at
    /// the end. The bar starts with range 0..0, value 0, native steps of 1 and height
    /// CursorCatalog.ebh. Input is disabled through Hide while isShown stays true; SetMaximum
    /// enables input once a nonzero maximum arrives. Registration is the last step.
    /// </summary>
    private ScrollBarHost(bool trackScroll, bool focusParentOnScroll, bool notifyContent)
    {
        this.Select();
        this.useTracker = trackScroll;
        this.focusParent = focusParentOnScroll;
        if (!this.useTracker)
        {
            this.notifyOnScroll = false;
        }
        else
        {
            this.notifyOnScroll = notifyContent;
        }
        // SetTabIndex writes Height and throws NullArgumentFault if CursorCatalog.ebh is below 1.
        this.SetTabIndex(CursorCatalog.ebh);
        this.Maximum = 0;
        this.Minimum = 0;
        this.Value = 0;
        this.SmallChange = 1;
        this.LargeChange = 1;
        this.Hide();
        this.Deselect();
        Register(this);
    }

    #region static


    /// <summary>
    /// Guards instances inside Register. TryAcquire is retried until it writes a nonzero token into
    /// the caller's variable.
    /// </summary>
    private static SpinLock registryLock = null;

    /// <summary>
    /// Entries are only added in this class, never removed, so every registered bar stays
    /// referenced by this array.
    /// </summary>
    private static ScrollBarHost[] instances = null;             // capacity by increments of 1024

    /// <summary>
    /// Runs before the first Register call, so the lock and the array exist before any instance is
    /// created.
    /// </summary>
    static ScrollBarHost()
    {
        registryLock = new SpinLock();
        instances = new ScrollBarHost[1024];
        for (int i = 0; i < instances.Length; i++)
        {
            instances[i] = null;
        }
    }


    /// <summary>
    /// Spins until the lock is held, rejects an instance that is already present, then stores the
    /// bar in the first null slot. When no slot is free, the array is replaced by one 1024 slots
    /// longer, the old entries are copied across and the new bar is placed at the old length. For
    /// example, the 1025th bar grows the array from 1024 to 2048 and lands at index 1024. An
    /// exception thrown while the lock is held, including the duplicate InvalidStateFault, is
    /// caught here and does not reach the caller.
    /// </summary>
    private static void Register(ScrollBarHost newobj)
    {
        // Stays 0 until TryAcquire succeeds; the catch block uses it to decide whether the lock
        // must be released.
        int lockobj=0;
        if (newobj == null)
            throw new NullArgumentFault();

        try
        {
            do
            {
                registryLock.TryAcquire(ref lockobj);
            } while(lockobj == 0);
            for (int i = 0; i < instances.Length; i++)
            {
                if (instances[i] == newobj)
                    throw new InvalidStateFault();
            }

            for (int i = 0; i < instances.Length; i++)
            {
                if (instances[i] == null)
                {
                    instances[i] = newobj;
                    // Released before the early return, because the only other release points are
                    // the end of the growth path and the catch.
                    registryLock.Release(lockobj);
                    return;
                }
            }

            ScrollBarHost[] tempobj = instances;


            instances = new ScrollBarHost[tempobj.Length + 1024];
            for (int i = 0; i < tempobj.Length; i++)
            {
                instances[i] = tempobj[i];
                tempobj[i] = null;
            }
            instances[tempobj.Length] = newobj;
            for (int i = tempobj.Length + 1; i < instances.Length; i++)
            {
                instances[i] = null;
            }
            tempobj = null;

            registryLock.Release(lockobj);
        }
        catch (Exception)
        {
            if (lockobj != 0)
                registryLock.Release(lockobj);
        }
    }

    #endregion Static


    #region Location


    public Point GetLocation()
    {
        return base.Location;
    }


    public Size GetSize()
    {
        return base.Size;
    }


    public void SetLocation(Point newP)
    {
        base.Location = newP;
    }

    ///
    /// Sets the width and height to the supplied values.
    ///
    public void SetSize(Size newP)
    {
        // GetTabIndex returns Width and GetBorderWidth returns Height; SetBorderWidth writes Width
        // and SetTabIndex writes Height, each throwing NullArgumentFault below 1. Both writes
        // share one Select/Deselect pair, so layout resumes only once. OnSizeChanged then forces
        // the height back to CursorCatalog.ebh: SetSize(new Size(200, 30)) leaves Width 200 and
        // Height ebh.
        if (newP.Width != GetTabIndex() ||
            newP.Height != GetBorderWidth())
        {
            Select();

            SetBorderWidth(newP.Width);
            SetTabIndex(newP.Height);

            Deselect();
        }
    }


    public void SetBorderWidth(int ew)
    {
        // Zero or negative widths throw NullArgumentFault; SetTabIndex applies the same rule to
        // the height.
        if (ew < 1)
            throw new NullArgumentFault();

        base.Width = ew;
    }


    public void SetTabIndex(int eh)
    {
        if (eh < 1)
            throw new NullArgumentFault();

        base.Height = eh;
    }


    /// <summary>
    /// Returns Width, the value SetBorderWidth writes.
    /// </summary>
    public int GetTabIndex()
    {
        return base.Width;
    }


    /// <summary>
    /// Returns Height, the value SetTabIndex writes.
    /// </summary>
    public int GetBorderWidth()
    {
        return base.Height;
    }


    #endregion location


    #region
    public bool IsPressed()
    {
        // Reports isShown, the visibility flag kept by MakeVisible and UpdateState; the mouse
        // state is reported by IsMouseDown.
        return this.isShown;
    }


    ///
    /// Makes the object visible.
    ///
    public void MakeVisible()
    {

        // The isShown check makes repeated calls do nothing.
        if (!this.isShown)
        {
            this.isShown = true;
            this.Visible = true;
        }

    }


    ///
    /// Makes the object invisible.
    ///
    public void UpdateState()
    {

        // Only visibility changes here; whether the bar takes input is controlled separately by
        // Show and Hide.
        if (this.isShown)
        {
            this.isShown = false;
            this.Visible = false;
        }

    }

    /// Changes the Visible flag.
    public void Release()
    {

        // Toggles on isShown: a hidden bar is made visible and a shown one is hidden.
        if (!this.isShown)
        {
            this.MakeVisible();
            return;
        }
        this.UpdateState();

    }

    /// Changes the Visible flag.
    public void SetSelected(bool newvis)
    {
        // True maps to MakeVisible and false to UpdateState, so Enabled is never touched here.
        if (newvis)
        {
            this.MakeVisible();
            return;
        }

        this.UpdateState();

    }

    public bool IsFocusable()
    {
        // Enabled is the value Show and Hide write.
        return this.Enabled;
    }

    public bool IsControlVisible()
    {
        return this.Visible;
    }
    #endregion

    #region

    /// <summary>
    /// Mirrors Enabled for Show and Hide, so they act only on a change; IsVisible reports it.
    /// </summary>
    private bool inputEnabled = true;

    /// This flag determines whether the object is enabled for
    /// mouse input events.
    ///
    /// True if allowed to process mouse input events.
    public bool IsVisible()
    {
        return this.inputEnabled;
    }


    ///
    /// Allows this object to accept input events.
    ///
    public new void Show()
    {
        // Hides Control.Show, so a call through a ScrollBarHost reference enables input instead of
        // showing the control. A call through a Control reference still reaches the base method.
        if (!this.inputEnabled)
        {
            this.inputEnabled = true;
            this.Enabled = true;
        }
    }


    ///
    /// Stops this object from accepting input events.
    ///
    public new void Hide()
    {
        // The constructor and SetMaximum with 0 call this, so a bar with no range ignores input.
        if (this.inputEnabled)
        {
            this.inputEnabled = false;
            this.Enabled = false;
        }

    }

    ///
    /// Toggles whether this object accepts input events.
    ///
    public new void Focus()
    {
        // Hides Control.Focus; through a ScrollBarHost reference it toggles input instead of
        // taking focus.
        if (this.inputEnabled)
        {
            this.Hide();
            return;
        }
        this.Show();

    }


    ///
    /// Sets whether this object accepts input events.
    ///
    public void SetEnabled(bool ib)
    {
        if (ib)
        {
            this.Show();
            return;
        }
        this.Hide();

    }

    #endregion pickable



    #region Event_Handlers

    ///
    /// Called when the user double-clicks the scroller.
    ///
    protected sealed override void OnDoubleClick(EventArgs e)
    {
        base.OnDoubleClick(e);
    }


    ///
    /// Keeps the height at the standard scroll bar height when the size changes.
    ///
    protected sealed override void OnSizeChanged(EventArgs e)
    {
        // base runs first, so SizeChanged handlers see the requested size before the height is
        // forced back. Setting Height here raises OnSizeChanged again, which finds the height
        // already correct and stops.
        base.OnSizeChanged(e);

        if (GetBorderWidth() != CursorCatalog.ebh)
        {
            SetTabIndex(CursorCatalog.ebh);
        }
    }
    #endregion

    internal bool IsMouseDown()
    {
        return this.mouseDown;
    }

    internal int GetCustomSmallChange()
    {
        return this.customSmallChange;
    }

    internal int GetCustomLargeChange()
    {
        return this.customLargeChange;
    }

    internal void SetCustomSmallChange(int smallChange)
    {
        // Zero is accepted; negative values throw NullArgumentFault. SetCustomLargeChange follows
        // the same rule.
        if (smallChange < 0)
            throw new NullArgumentFault();
        this.customSmallChange = smallChange;
    }

    internal void SetCustomLargeChange(int largeChange)
    {
        if (largeChange < 0)
            throw new NullArgumentFault();
        this.customLargeChange = largeChange;
    }

    internal int GetCheckedMaximum()
    {
        // Throws NullArgumentFault if Maximum is negative; SetMaximum never stores a negative
        // value.
        if (this.Maximum < 0)
            throw new NullArgumentFault();
        return this.Maximum;
    }

    /// <summary>
    /// Negative values throw NullArgumentFault. A nonzero value enables input and, when
    /// toggleVisibility is set and the old maximum was 0, also shows the bar. Zero resets the
    /// position to 0, disables input and, with toggleVisibility and a previous nonzero maximum,
    /// hides the bar. Example: SetMaximum(50, true) on a new bar leaves Maximum 50, input enabled
    /// and the bar visible.
    /// </summary>
    internal void SetMaximum(int maximum, bool toggleVisibility)
    {
        int oldMaximum = 0;

        if (maximum < 0)
            throw new NullArgumentFault();

        oldMaximum = this.Maximum;
        // An unchanged maximum returns without touching position, input or visibility.
        if (maximum != oldMaximum)
        {
            if (maximum != 0)
            {
                // The logical position is clamped while the old range still contains the new
                // target. Value is then inside the new range before Maximum shrinks.
                if (maximum < oldMaximum && this.logicalValue > maximum)
                {
                    this.SetLogicalValue(maximum);
                }
                this.Maximum = maximum;
                if (!this.IsVisible())
                {
                    this.Show();
                }
                if (toggleVisibility && oldMaximum == 0)
                {
                    this.MakeVisible();
                    return;
                }
            }
            else
            {
                // The position is moved to 0 before Maximum drops to 0, for the same reason as the
                // clamp above.
                if (this.logicalValue != 0)
                {
                    this.SetLogicalValue(0);
                }
                this.Maximum = 0;
                if (this.IsVisible())
                {
                    this.Hide();
                }
                if (toggleVisibility && oldMaximum != 0)
                {
                    this.UpdateState();
                }
            }
        }
    }

    /// <summary>
    /// Reconciles the native Value with logicalValue after every Value change. When
    /// CursorCatalog.o1 is false, a mismatch is resolved by writing logicalValue back into Value;
    /// when it is true, logicalValue takes Value instead. The other outcomes are a
    /// SetLogicalValue(Value) call during a thumb drag (when neither afterThumbTrack nor
    /// internalScroll is set) and clearing internalScroll when an internal change finds both values
    /// equal. Writing Value here re-enters this method, which then finds equal values and does
    /// nothing.
    /// </summary>
    protected sealed override void OnValueChanged(EventArgs e)
    {
        if (this.useTracker && this.Parent != null && this.hoverTracker == null)
        {
            this.hoverTracker = HoverTracker.M(this);
        }
        // Branch in which Value is pushed back to logicalValue.
        if (!CursorCatalog.o1)
        {
            if (!this.afterThumbTrack)
            {
                if (!this.internalScroll)
                {
                    if (this.logicalValue != this.Value)
                    {
                        // During a drag the dragged Value goes to SetLogicalValue. In tracking
                        // mode that only raises a ThumbTrack event and leaves logicalValue
                        // unchanged.
                        if (this.thumbTracking)
                        {
                            this.SetLogicalValue(this.Value);
                            return;
                        }
                        // With notifications on, a change made while the mouse is not held is
                        // bracketed by hoverTracker.J3() and ContentPane.C(this); a change during
                        // a press is applied without them. Example: logicalValue 10, Value set to
                        // 15, no flags, notifyOnScroll false: Value is written back to 10, and the
                        // nested call finds 10 == 10 and returns.
                        if (this.notifyOnScroll)
                        {
                            if (this.captureReleased && !this.mouseDown)
                            {
                                if (this.hoverTracker != null)
                                {
                                    this.hoverTracker.J3();
                                }
                                this.Value = this.logicalValue;
                                if (this.hoverTracker != null)
                                {
                                    ContentPane.C(this);
                                    return;
                                }
                            }
                            else
                            {
                                this.Value = this.logicalValue;
                                return;
                            }
                        }
                        else
                        {
                            this.Value = this.logicalValue;
                            return;
                        }
                    }
                }
                else if (this.logicalValue != this.Value)
                {
                    // Same reconciliation for a change this class started, without the thumb-drag
                    // case.
                    if (this.notifyOnScroll)
                    {
                        if (this.captureReleased && !this.mouseDown)
                        {
                            if (this.hoverTracker != null)
                            {
                                this.hoverTracker.J3();
                            }
                            this.Value = this.logicalValue;
                            if (this.hoverTracker != null)
                            {
                                ContentPane.C(this);
                                return;
                            }
                        }
                        else
                        {
                            this.Value = this.logicalValue;
                            return;
                        }
                    }
                    else
                    {
                        this.Value = this.logicalValue;
                        return;
                    }
                }
                else
                {
                    // An internal change whose values already match ends the internal sequence
                    // here.
                    this.internalScroll = false;
                    return;
                }
            }
            else if (this.logicalValue != this.Value)
            {
                // After a ThumbTrack, only a mismatch is acted on; afterThumbTrack itself is
                // cleared by the next OnScroll, not here.
                if (this.notifyOnScroll)
                {
                    if (this.captureReleased && !this.mouseDown)
                    {
                        if (this.hoverTracker != null)
                        {
                            this.hoverTracker.J3();
                        }
                        this.Value = this.logicalValue;
                        if (this.hoverTracker != null)
                        {
                            ContentPane.C(this);
                            return;
                        }
                    }
                    else
                    {
                        this.Value = this.logicalValue;
                        return;
                    }
                }
                else
                {
                    this.Value = this.logicalValue;
                    return;
                }
            }
        }
        else if (!this.afterThumbTrack)
        {
            // CursorCatalog.o1 set: the same cases as above, but logicalValue adopts the native
            // Value instead.
            if (!this.internalScroll)
            {
                if (this.logicalValue != this.Value)
                {
                    if (this.thumbTracking)
                    {
                        this.SetLogicalValue(this.Value);
                        return;
                    }
                    if (this.notifyOnScroll)
                    {
                        if (this.captureReleased && !this.mouseDown)
                        {
                            if (this.hoverTracker != null)
                            {
                                this.hoverTracker.J3();
                            }
                            this.logicalValue = this.Value;
                            if (this.hoverTracker != null)
                            {
                                ContentPane.C(this);
                                return;
                            }
                        }
                        else
                        {
                            this.logicalValue = this.Value;
                            return;
                        }
                    }
                    else
                    {
                        this.logicalValue = this.Value;
                        return;
                    }
                }
            }
            else if (this.logicalValue != this.Value)
            {
                if (this.notifyOnScroll)
                {
                    if (this.captureReleased && !this.mouseDown)
                    {
                        if (this.hoverTracker != null)
                        {
                            this.hoverTracker.J3();
                        }
                        this.logicalValue = this.Value;
                        if (this.hoverTracker != null)
                        {
                            ContentPane.C(this);
                            return;
                        }
                    }
                    else
                    {
                        this.logicalValue = this.Value;
                        return;
                    }
                }
                else
                {
                    this.logicalValue = this.Value;
                    return;
                }
            }
            else
            {
                this.internalScroll = false;
                return;
            }
        }
        else if (this.logicalValue != this.Value)
        {
            if (this.notifyOnScroll)
            {
                if (this.captureReleased && !this.mouseDown)
                {
                    if (this.hoverTracker != null)
                    {
                        this.hoverTracker.J3();
                    }
                    this.logicalValue = this.Value;
                    if (this.hoverTracker != null)
                    {
                        ContentPane.C(this);
                        return;
                    }
                }
                else
                {
                    this.logicalValue = this.Value;
                    return;
                }
            }
            else
            {
                this.logicalValue = this.Value;
            }
        }
    }

    /// <summary>
    /// Turns each native scroll event into the Scroll event that handlers receive. Small and large
    /// steps, First and Last are replaced by an EndScroll whose target comes from logicalValue and
    /// the custom step sizes, or by the opposite step type when the native value moved the other
    /// way. ThumbTrack and ThumbPosition manage the drag flags, and EndScroll commits the position
    /// into logicalValue and Value. HandleScrollFocus(false) runs when a step or drag begins and
    /// HandleScrollFocus(true) when a drag ends.
    /// </summary>
    protected sealed override void OnScroll(ScrollEventArgs e)
    {
        ScrollEventArgs args;
        int smallChange = 0;
        int largeChange = 0;
        int pageSize = 0;
        if (this.useTracker && this.Parent != null && this.hoverTracker == null)
        {
            this.hoverTracker = HoverTracker.M(this);
        }
        // The first event after a ThumbTrack is consumed here and not passed on. The flag is
        // cleared, SetLogicalValue re-applies logicalValue if the native Value drifted, and
        // end-of-scroll focus handling runs when no drag is in progress.
        if (this.afterThumbTrack)
        {
            this.afterThumbTrack = false;
            if (this.Value != this.logicalValue)
            {
                this.SetLogicalValue(this.logicalValue);
            }
            if (!this.afterThumbTrack && !this.thumbTracking)
            {
                this.HandleScrollFocus(true);
                return;
            }
        }
        else
        {
            smallChange = this.customSmallChange;
            largeChange = this.customLargeChange;
            // The native LargeChange serves only as a page-sized edge zone, used when a small step
            // moved the wrong way and for an EndScroll near the end.
            pageSize = this.LargeChange;
            // Cases depend on how far the native value fell below logicalValue. Example with
            // logicalValue 40, customLargeChange 10 and native LargeChange 1: NewValue is 39, the
            // drop of 1 is below 10 and not negative, so EndScroll targets 30; with logicalValue 8
            // the target would be 0. A drop of exactly 10 keeps the native value, and a larger
            // drop targets logicalValue - 10.
            if (e.Type == ScrollEventType.LargeDecrement)
            {
                this.HandleScrollFocus(false);
                if (this.logicalValue - e.NewValue == largeChange)
                {
                    args = new ScrollEventArgs(ScrollEventType.EndScroll, e.NewValue);
                    base.OnScroll(args);
                    return;
                }
                if (this.logicalValue - e.NewValue < largeChange)
                {
                    if (this.logicalValue - e.NewValue >= 0)
                    {
                        if (this.logicalValue <= largeChange)
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, 0);
                        }
                        else
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue - largeChange);
                        }
                        base.OnScroll(args);
                        return;
                    }
                    // The native value rose on a page-down request. Within one step of the start
                    // the target is 0; otherwise the event is re-raised as LargeIncrement with the
                    // native value.
                    if (this.logicalValue <= largeChange)
                    {
                        args = new ScrollEventArgs(ScrollEventType.EndScroll, 0);
                    }
                    else
                    {
                        args = new ScrollEventArgs(ScrollEventType.LargeIncrement, e.NewValue);
                    }
                    base.OnScroll(args);
                    return;
                }
                args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue - largeChange);
                base.OnScroll(args);
                return;
            }
            // Mirror of the decrement case; the target is capped at Maximum only when the rise is
            // between 0 and the step. Example: Maximum 100, logicalValue 95, customLargeChange 10,
            // NewValue 96: the rise of 1 is below 10 and 95 + 10 >= 100, so EndScroll targets 100.
            // A rise larger than the step targets logicalValue + 10 without a cap.
            if (e.Type == ScrollEventType.LargeIncrement)
            {
                this.HandleScrollFocus(false);
                if (e.NewValue - this.logicalValue == largeChange)
                {
                    args = new ScrollEventArgs(ScrollEventType.EndScroll, e.NewValue);
                    base.OnScroll(args);
                    return;
                }
                if (e.NewValue - this.logicalValue < largeChange)
                {
                    if (e.NewValue - this.logicalValue >= 0)
                    {
                        if (this.logicalValue + largeChange >= this.Maximum)
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.Maximum);
                        }
                        else
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue + largeChange);
                        }
                        base.OnScroll(args);
                        return;
                    }
                    // The native value fell on a page-up request. Within one step of Maximum the
                    // target is Maximum; otherwise the event is re-raised as LargeDecrement.
                    if (this.logicalValue >= this.Maximum - largeChange)
                    {
                        args = new ScrollEventArgs(ScrollEventType.EndScroll, this.Maximum);
                    }
                    else
                    {
                        args = new ScrollEventArgs(ScrollEventType.LargeDecrement, e.NewValue);
                    }
                    base.OnScroll(args);
                    return;
                }
                args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue + largeChange);
                base.OnScroll(args);
                return;
            }
            // Same shape as LargeDecrement, using customSmallChange. A non-negative drop goes to 0
            // when logicalValue <= step, while a native rise goes to 0 only when logicalValue <
            // step.
            if (e.Type == ScrollEventType.SmallDecrement)
            {
                this.HandleScrollFocus(false);
                if (this.logicalValue - e.NewValue == smallChange)
                {
                    args = new ScrollEventArgs(ScrollEventType.EndScroll, e.NewValue);
                    base.OnScroll(args);
                    return;
                }
                if (this.logicalValue - e.NewValue < smallChange)
                {
                    if (this.logicalValue - e.NewValue >= 0)
                    {
                        if (this.logicalValue <= smallChange)
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, 0);
                        }
                        else
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue - smallChange);
                        }
                        base.OnScroll(args);
                        return;
                    }
                    // A native rise is re-raised as SmallIncrement only outside the first page
                    // (logicalValue >= pageSize); inside it the bar steps down by
                    // customSmallChange or to 0. Example: pageSize 10, step 3, logicalValue 5
                    // targets 2; logicalValue 2 targets 0.
                    if (this.logicalValue < pageSize)
                    {
                        if (this.logicalValue < smallChange)
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, 0);
                        }
                        else
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue - smallChange);
                        }
                        base.OnScroll(args);
                        return;
                    }
                    args = new ScrollEventArgs(ScrollEventType.SmallIncrement, e.NewValue);
                    base.OnScroll(args);
                    return;
                }
                args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue - smallChange);
                base.OnScroll(args);
                return;
            }
            // Mirror of SmallDecrement towards Maximum.
            if (e.Type == ScrollEventType.SmallIncrement)
            {
                this.HandleScrollFocus(false);
                if (e.NewValue - this.logicalValue == smallChange)
                {
                    args = new ScrollEventArgs(ScrollEventType.EndScroll, e.NewValue);
                    base.OnScroll(args);
                    return;
                }
                if (e.NewValue - this.logicalValue < smallChange)
                {
                    if (e.NewValue - this.logicalValue >= 0)
                    {
                        if (this.logicalValue + smallChange >= this.Maximum)
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.Maximum);
                        }
                        else
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue + smallChange);
                        }
                        base.OnScroll(args);
                        return;
                    }
                    // Inside the last page (logicalValue >= Maximum - pageSize), a native drop
                    // still steps up, capped at Maximum. Outside it the event is re-raised as
                    // SmallDecrement.
                    if (this.logicalValue >= this.Maximum - pageSize)
                    {
                        if (this.logicalValue + smallChange >= this.Maximum)
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.Maximum);
                        }
                        else
                        {
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue + smallChange);
                        }
                        base.OnScroll(args);
                        return;
                    }
                    args = new ScrollEventArgs(ScrollEventType.SmallDecrement, e.NewValue);
                    base.OnScroll(args);
                    return;
                }
                args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue + smallChange);
                base.OnScroll(args);
                return;
            }
            // First and Last jump straight to 0 and Maximum.
            if (e.Type == ScrollEventType.First)
            {
                this.HandleScrollFocus(false);
                args = new ScrollEventArgs(ScrollEventType.EndScroll, 0);
                base.OnScroll(args);
                return;
            }
            if (e.Type == ScrollEventType.Last)
            {
                this.HandleScrollFocus(false);
                args = new ScrollEventArgs(ScrollEventType.EndScroll, this.Maximum);
                base.OnScroll(args);
                return;
            }
            // Clears thumbTracking and mouseDown and raises EndScroll at the released position,
            // with the J3/ContentPane.C bracket when notifications are on and a tracker exists;
            // logicalValue is not changed here. Every ThumbTrack sets afterThumbTrack, so a
            // ThumbPosition that directly follows a ThumbTrack is consumed by the first branch
            // instead of reaching this one.
            if (e.Type == ScrollEventType.ThumbPosition)
            {
                this.thumbTracking = false;
                this.mouseDown = false;
                args = new ScrollEventArgs(ScrollEventType.EndScroll, e.NewValue);
                if (this.notifyOnScroll)
                {
                    if (this.hoverTracker != null)
                    {
                        this.hoverTracker.J3();
                    }
                    base.OnScroll(args);
                    if (this.hoverTracker != null)
                    {
                        ContentPane.C(this);
                        return;
                    }
                }
                else
                {
                    base.OnScroll(args);
                }
                return;
            }
            // The first ThumbTrack of a drag sets thumbTracking and calls
            // HandleScrollFocus(false). The event is raised unchanged, its value is recorded in
            // logicalValue and lastScrollValue, and afterThumbTrack is set so the next OnScroll
            // call only resynchronises.
            if (e.Type == ScrollEventType.ThumbTrack)
            {
                if (!CursorCatalog.o1)
                {
                    if (!this.thumbTracking)
                    {
                        this.thumbTracking = true;
                        this.HandleScrollFocus(false);
                    }
                    this.logicalValue = e.NewValue;
                    base.OnScroll(e);
                    this.lastScrollValue = this.logicalValue;
                    this.afterThumbTrack = true;
                    // Value follows the thumb; the nested OnValueChanged finds equal values and
                    // does nothing.
                    if (this.Value != this.logicalValue)
                    {
                        this.Value = this.logicalValue;
                        return;
                    }
                }
                else
                {
                    if (!this.thumbTracking)
                    {
                        this.thumbTracking = true;
                        this.HandleScrollFocus(false);
                    }
                    this.logicalValue = e.NewValue;
                    base.OnScroll(e);
                    this.lastScrollValue = this.logicalValue;
                    this.afterThumbTrack = true;
                    // With CursorCatalog.o1 set the native Value wins: Value 5 and a drag to 8
                    // leave lastScrollValue at 8 but logicalValue back at 5.
                    if (this.Value != this.logicalValue)
                    {
                        this.logicalValue = this.Value;
                        return;
                    }
                }
            }
            else
            {
                // Only EndScroll reaches this branch, since every other ScrollEventType is handled
                // above. With internalScroll set, a change this class started is committed here
                // unless a drag is in progress, in which case ThumbPosition is raised instead.
                if (this.internalScroll)
                {
                    if (this.thumbTracking)
                    {
                        args = new ScrollEventArgs(ScrollEventType.ThumbPosition, e.NewValue);
                        base.OnScroll(args);
                        this.HandleScrollFocus(true);
                        return;
                    }
                    this.logicalValue = e.NewValue;
                    this.lastScrollValue = this.logicalValue;
                    // A press whose capture has been released is consumed here: mouseDown is
                    // cleared, Value is set and the event is raised, bracketed when notifyOnScroll
                    // is on. Otherwise Value is only synchronised if needed before raising.
                    if (this.captureReleased && this.mouseDown)
                    {
                        this.mouseDown = false;
                        this.Value = this.logicalValue;
                        if (this.notifyOnScroll)
                        {
                            if (this.hoverTracker != null)
                            {
                                this.hoverTracker.J3();
                            }
                            base.OnScroll(e);
                            if (this.hoverTracker != null)
                            {
                                ContentPane.C(this);
                            }
                        }
                        else
                        {
                            base.OnScroll(e);
                        }
                    }
                    else if (this.Value != this.logicalValue)
                    {
                        this.Value = this.logicalValue;
                        base.OnScroll(e);
                    }
                    else
                    {
                        base.OnScroll(e);
                    }
                    // Closes the sequence opened by the EndScroll re-raise below or by
                    // SetLogicalValue.
                    this.internalScroll = false;
                    return;
                }
                // An outside EndScroll with a new value is not committed here. It is re-raised as
                // an EndScroll with internalScroll set, and the flag is set again after the call
                // so it still holds on return even if a handler reached SetLogicalValue, which
                // clears it. A later EndScroll then takes the committing branch above.
                if (this.logicalValue != e.NewValue)
                {
                    if (this.thumbTracking)
                    {
                        args = new ScrollEventArgs(ScrollEventType.ThumbPosition, e.NewValue);
                        base.OnScroll(args);
                        this.HandleScrollFocus(true);
                        return;
                    }
                    this.internalScroll = true;
                    args = new ScrollEventArgs(ScrollEventType.EndScroll, e.NewValue);
                    base.OnScroll(args);
                    this.internalScroll = true;
                    return;
                }
                // Same value as logicalValue and within the last page: if one small step reaches
                // Maximum the position is committed, or ThumbPosition at Maximum is raised during
                // a drag; otherwise an EndScroll one step further is raised as above. Example:
                // Maximum 100, LargeChange 10, customSmallChange 3, logicalValue and NewValue 92:
                // 92 >= 90 and 95 < 100, so EndScroll targets 95.
                if (this.logicalValue >= this.Maximum - pageSize)
                {
                    if (this.logicalValue + smallChange >= this.Maximum)
                    {
                        if (this.thumbTracking)
                        {
                            args = new ScrollEventArgs(ScrollEventType.ThumbPosition, this.Maximum);
                            base.OnScroll(args);
                            this.HandleScrollFocus(true);
                            return;
                        }
                        if (this.logicalValue != e.NewValue)
                        {
                            this.internalScroll = true;
                            args = new ScrollEventArgs(ScrollEventType.EndScroll, this.Maximum);
                            base.OnScroll(args);
                            this.internalScroll = true;
                            return;
                        }
                        this.logicalValue = e.NewValue;
                        this.lastScrollValue = this.logicalValue;
                        if (this.captureReleased && this.mouseDown)
                        {
                            this.mouseDown = false;
                            this.Value = this.logicalValue;
                            if (this.notifyOnScroll)
                            {
                                if (this.hoverTracker != null)
                                {
                                    this.hoverTracker.J3();
                                }
                                base.OnScroll(e);
                                if (this.hoverTracker != null)
                                {
                                    ContentPane.C(this);
                                }
                            }
                            else
                            {
                                base.OnScroll(e);
                            }
                        }
                        else if (this.Value != this.logicalValue)
                        {
                            this.Value = this.logicalValue;
                            base.OnScroll(e);
                        }
                        else
                        {
                            base.OnScroll(e);
                        }
                        this.internalScroll = false;
                        return;
                    }
                    if (this.thumbTracking)
                    {
                        args = new ScrollEventArgs(ScrollEventType.ThumbPosition, this.logicalValue + smallChange);
                        base.OnScroll(args);
                        this.HandleScrollFocus(true);
                        return;
                    }
                    this.internalScroll = true;
                    args = new ScrollEventArgs(ScrollEventType.EndScroll, this.logicalValue + smallChange);
                    base.OnScroll(args);
                    this.internalScroll = true;
                    return;
                }
                // Outside the last page, an unchanged EndScroll is committed directly, or turned
                // into ThumbPosition during a drag.
                if (this.thumbTracking)
                {
                    args = new ScrollEventArgs(ScrollEventType.ThumbPosition, e.NewValue);
                    base.OnScroll(args);
                    this.HandleScrollFocus(true);
                    return;
                }
                this.logicalValue = e.NewValue;
                this.lastScrollValue = this.logicalValue;
                if (this.captureReleased && this.mouseDown)
                {
                    this.mouseDown = false;
                    this.Value = this.logicalValue;
                    if (this.notifyOnScroll)
                    {
                        if (this.hoverTracker != null)
                        {
                            this.hoverTracker.J3();
                        }
                        base.OnScroll(e);
                        if (this.hoverTracker != null)
                        {
                            ContentPane.C(this);
                        }
                    }
                    else
                    {
                        base.OnScroll(e);
                    }
                }
                else if (this.Value != this.logicalValue)
                {
                    this.Value = this.logicalValue;
                    base.OnScroll(e);
                }
                else
                {
                    base.OnScroll(e);
                }
                this.internalScroll = false;
            }
        }
    }

    internal int GetLogicalValue()
    {
        return this.logicalValue;
    }

    internal int GetLastScrollValue()
    {
        return this.lastScrollValue;
    }

    /// <summary>
    /// Moves the logical position to value clamped to 0..Maximum (0 when Maximum is 0) and raises
    /// an EndScroll for it. During a drag it only raises a ThumbTrack event with the clamped value
    /// and leaves logicalValue, lastScrollValue and Value unchanged. Example: with Maximum 100,
    /// SetLogicalValue(150) stores 100 and raises EndScroll 100, and SetLogicalValue(-5) stores 0.
    /// </summary>
    internal void SetLogicalValue(int value)
    {
        if (this.thumbTracking)
        {
            if (value < 0)
            {
                base.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, 0));
                return;
            }
            if (value >= this.Maximum)
            {
                if (this.Maximum > 0)
                {
                    base.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, this.Maximum));
                    return;
                }
                base.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, 0));
                return;
            }
            else
            {
                base.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, value));
                return;
            }
        }
        // Marks the coming Value change as internal so OnValueChanged does not undo it. The nested
        // call may clear the flag once the values match, and it is cleared again at the end.
        this.internalScroll = true;
        if (this.useTracker && this.Parent != null && this.hoverTracker == null)
        {
            this.hoverTracker = HoverTracker.M(this);
        }
        if (this.hoverTracker != null)
        {
            this.hoverTracker.J3();
        }
        // Negative values map to 0 before Maximum is checked; a Maximum of 0 maps every value to
        // 0.
        int target = value < 0 ? 0 : (value >= this.Maximum ? (this.Maximum > 0 ? this.Maximum : 0) : value);
        this.logicalValue = target;
        this.lastScrollValue = target;
        if (this.Value != target)
        {
            this.Value = target;
        }
        if (value < 0)
        {
            base.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, 0));
        }
        else if (value >= this.Maximum)
        {
            if (this.Maximum > 0)
            {
                base.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, this.Maximum));
            }
            else
            {
                base.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, 0));
            }
        }
        else
        {
            base.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, value));
        }
        // ContentPane.C(this) follows J3 only when a tracker exists, the same bracket used in
        // OnScroll and OnValueChanged.
        if (this.hoverTracker != null)
        {
            ContentPane.C(this);
        }
        this.internalScroll = false;
    }

    /// <summary>
    /// Both scroll helpers inherit SetLogicalValue's drag behaviour: during a drag they only raise
    /// ThumbTrack.
    /// </summary>
    internal void ScrollToMaximum()
    {
        this.SetLogicalValue(this.Maximum);
    }

    internal void ScrollToMinimum()
    {
        this.SetLogicalValue(0);
    }

    /// <summary>
    /// With scrollEnded false, HoverTracker.L runs if useTracker is set; with true, focus moves to
    /// the parent when focusParent is set and the parent lacks focus. updatingFocus keeps nested
    /// calls, such as those from events raised while focus moves, from running either action again.
    /// </summary>
    private void HandleScrollFocus(bool scrollEnded)
    {
        bool handled = false;
        if (!this.updatingFocus)
        {
            this.updatingFocus = true;
            if (!scrollEnded)
            {
                if (this.useTracker)
                {
                    HoverTracker.L(this, ref handled);
                }
            }
            else if (this.focusParent && this.Parent != null && !this.Parent.Focused)
            {
                this.Parent.Focus();
            }
            this.updatingFocus = false;
        }
    }

    /// <summary>
    /// Hides Control.Select. Nested calls share one SuspendLayout: the first call suspends, and
    /// Deselect resumes with a layout pass only when the count returns to 0. The constructor and
    /// SetSize use this pairing.
    /// </summary>
    public new void Select()
    {
        this.layoutSuspendCount++;
        if (this.layoutSuspendCount == 1)
        {
            base.SuspendLayout();
        }
    }

    public void Deselect()
    {
        // A Deselect without a matching Select throws NullArgumentFault.
        this.layoutSuspendCount--;
        if (this.layoutSuspendCount < 0)
            throw new NullArgumentFault();
        if (this.layoutSuspendCount == 0)
        {
            base.ResumeLayout(true);
        }
    }

    public new void Paint(Graphics graphics, Rectangle bounds)
    {
    }

    /// <summary>
    /// Always throws InvalidStateFault, so a bar cannot receive a parent through this interface;
    /// CreateAttached calls the diagram's SetParent instead.
    /// </summary>
    public void SetParent(IVisualElement parent)
    {
        throw new InvalidStateFault();
    }

    public void SetBackColor(Color color)
    {
    }

    public int GetLayoutSuspendCount()
    {
        return this.layoutSuspendCount;
    }

    public bool IsDragging()
    {
        return false;
    }

    /// <summary>
    /// Returns false regardless of Enabled; input state is reported by IsFocusable and IsVisible.
    /// </summary>
    public bool IsEnabled()
    {
        return false;
    }

    /// <summary>
    /// Hides Control.BringToFront and does no z-ordering; it starts a nested cursor override
    /// instead. The first call saves the current cursor, switches to CursorCatalog.eaw and sends
    /// SetCursorMessage to the bar's own handle, so WndProc applies the cursor at once. Reading
    /// Handle creates the window handle if it does not exist yet.
    /// </summary>
    public new void BringToFront()
    {
        this.cursorDisableCount++;
        if (this.cursorDisableCount == 1)
        {
            this.savedCursor = this.currentCursor;
            this.currentCursor = CursorCatalog.eaw;
            if (base.Handle != IntPtr.Zero)
            {
                NativeMethods.SendMessageSafe(base.Handle, SetCursorMessage, base.Handle, new IntPtr(1));
            }
        }
    }

    /// <summary>
    /// Ends one level of the override, and at depth 0 the saved cursor returns. More SendToBack
    /// calls than BringToFront calls throw NullArgumentFault.
    /// </summary>
    public new void SendToBack()
    {
        this.cursorDisableCount--;
        if (this.cursorDisableCount < 0)
            throw new NullArgumentFault();
        if (this.cursorDisableCount == 0)
        {
            this.currentCursor = this.savedCursor;
            if (base.Handle != IntPtr.Zero)
            {
                NativeMethods.SendMessageSafe(base.Handle, SetCursorMessage, base.Handle, new IntPtr(1));
            }
        }
    }

    public Cursor GetCursor()
    {
        // During the override the saved cursor is reported, so callers see the cursor that will
        // return rather than CursorCatalog.eaw.
        if (this.currentCursor == CursorCatalog.eaw)
        {
            return this.savedCursor;
        }
        return this.currentCursor;
    }

    public void SetCursor(Cursor cursor)
    {
        if (cursor == null)
            throw new NullArgumentFault();
        if (cursor == CursorCatalog.eaw)
            throw new NullArgumentFault();
        // While the override is active, the new cursor only replaces savedCursor and appears when
        // SendToBack ends the override.
        if (this.currentCursor == CursorCatalog.eaw)
        {
            this.savedCursor = cursor;
            return;
        }
        this.currentCursor = cursor;
        if (base.Handle != IntPtr.Zero)
        {
            NativeMethods.SendMessageSafe(base.Handle, SetCursorMessage, base.Handle, new IntPtr(1));
        }
    }

    /// <summary>
    /// Reports the nesting depth of the cursor override.
    /// </summary>
    public int GetDepth()
    {
        return this.cursorDisableCount;
    }

    protected sealed override void WndProc(ref Message m)
    {
        switch (m.Msg)
        {
            case SetCursorMessage:
                // Copies currentCursor into Cursor before default handling, so the base class
                // shows the override or the cursor from SetCursor.
                if (this.Cursor != this.currentCursor)
                {
                    this.Cursor = this.currentCursor;
                }
                base.WndProc(ref m);
                return;
            case LeftButtonDownMessage:
                // The flags are set before base handling, so any scroll events raised while the
                // press is processed already see mouseDown true.
                this.captureReleased = false;
                this.mouseDown = true;
                base.WndProc(ref m);
                return;
            case CaptureChangedMessage:
                // captureReleased is set only after base handling, so OnScroll calls made during
                // it still see the capture as held.
                base.WndProc(ref m);
                this.captureReleased = true;
                return;
            default:
                base.WndProc(ref m);
                return;
        }
    }
}
