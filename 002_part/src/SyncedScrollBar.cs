/*
 * Keeps a logicalValue for a horizontal scroll bar beside the control's Value and routes scroll
 * requests through OnScroll, which turns line, page, first, last and thumb events into EndScroll
 * events whose targets come from logicalValue, the step sizes and Maximum. On Windows,
 * OnValueChanged writes logicalValue back into a differing Value; on Mono it adopts Value instead.
 * Thumb dragging is followed through several flags, with WndProc recording mouse press and capture
 * change. CreateCore attaches each new bar to a container after the constructor records it in a
 * spin-locked static registry. Other members handle visibility, enabling, layout and cursor
 * locking.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class SyncedScrollBar :HScrollBar, IHostContainer
    {
    
    /// <summary>
    /// Shared by every instance; held by Register while it searches or grows registeredControls.
    /// </summary>
    static private SpinLock registryLock = new SpinLock();
    /// <summary>
    /// Registry of constructed bars, starting with 1024 slots, where a null slot counts as free and
    /// Register grows the array by another 1024 slots when none is left.
    /// </summary>
    static private SyncedScrollBar[] registeredControls = new SyncedScrollBar[1024];
    
    /// <summary>
    /// Sets every slot to null before any instance registers, matching Register's use of null as
    /// the free marker.
    /// </summary>
    static SyncedScrollBar()
        {
        for (int i = 0; i < registeredControls.Length; i++)
            {
            registeredControls[i] = null;
            }
        }
        
    /// <summary>
    /// Default factory: a synchronized bar that restores parent focus and does not defer
    /// notification.
    /// </summary>
    static internal SyncedScrollBar Create(IHostContainer container)
        {
        return CreateCore(container, true, true, false);
        }
        
    /// <summary>
    /// Same as Create but lets the caller turn synchronization off; notification is still not
    /// deferred.
    /// </summary>
    static internal SyncedScrollBar CreateWithSync(IHostContainer container, bool sync)
        {
        return CreateCore(container, sync, true, false);
        }
        
    /// <summary>
    /// Lets the caller choose synchronization and parent focus restoring; notification is still not
    /// deferred, so only a direct CreateCore call can request deferral.
    /// </summary>
    static internal SyncedScrollBar CreateWithFlags(IHostContainer container, bool sync, bool restoreFocus)
        {
        return CreateCore(container, sync, restoreFocus, false);
        }
        
    /// <summary>
    /// The only path to the private constructor. A null container is rejected with IndexFault
    /// before anything is built. deferNotification takes effect only when sync is true, because the
    /// constructor forces it off otherwise.
    /// </summary>
    static internal SyncedScrollBar CreateCore
        (
        IHostContainer container,
        bool sync,
        bool restoreFocus,
        bool deferNotification
        )
        {
        SyncedScrollBar scrollBar = null;
        if (container == null)
            {
            throw new IndexFault();
            }
            
        scrollBar = new SyncedScrollBar(sync, restoreFocus, deferNotification);
        // The bar is already in the registry at this point, since the constructor ends with
        // Register.
        container.Attach(scrollBar);
        return scrollBar;
        }
        
    
    public const int MouseDownMessage = 513; // Symbolic name for the WM_LBUTTONDOWN Windows message
    public const int CaptureChangedMessage = 533; // Symbolic name for the WM_CAPTURECHANGED Windows message
    private const int SetCursorMessage = 32; // Symbolic name for the WM_SETCURSOR Windows message
    private const int HitTestClient = 1; // Symbolic name for the HTCLIENT hit test value
    
    /// <summary>
    /// Cursor to return to when the last lock is released; while locked it also receives cursors
    /// passed to SetCursor.
    /// </summary>
    private Cursor savedCursor = Cursors.Default;
    /// <summary>
    /// Cursor that WndProc applies on WM_SETCURSOR; holds ProgramHost.BlankCursor while the cursor
    /// is locked.
    /// </summary>
    private Cursor activeCursor = Cursors.Default;
    /// <summary>
    /// Nesting depth of LockCursor calls.
    /// </summary>
    private int cursorLockDepth;
    /// <summary>
    /// Created on demand in OnValueChanged, OnScroll or SetValueTracked once a synced bar has a
    /// parent; while it is null, the J3 and C calls around value changes are skipped.
    /// </summary>
    private ClickDispatcher dispatcher;
    /// <summary>
    /// Fixed at construction; without it no dispatcher is created and MoveFocus never moves focus
    /// away.
    /// </summary>
    private bool isSynced = true;
    /// <summary>
    /// Requested visibility, kept apart from Visible.
    /// </summary>
    private bool isShown = true;
    /// <summary>
    /// Enabled state driven by SetMaximum and the enable methods, kept apart from Enabled.
    /// </summary>
    private bool isLogicallyEnabled = true;
    /// <summary>
    /// Whether committed changes are bracketed by the dispatcher calls; the constructor keeps it
    /// false for an unsynced bar.
    /// </summary>
    private bool defersNotification;
    /// <summary>
    /// Whether MoveFocus(true) may hand focus back to the parent.
    /// </summary>
    private bool restoresParentFocus = true;
    /// <summary>
    /// Reentrance guard for MoveFocus.
    /// </summary>
    private bool isMovingFocus;
    /// <summary>
    /// Set after a ThumbTrack has been processed; the next OnScroll call completes it.
    /// </summary>
    private bool thumbTrackPending;
    /// <summary>
    /// True while a value is being committed on purpose, from SetValueTracked or a re-issued
    /// EndScroll; OnValueChanged and OnScroll read it to tell those writes from outside changes.
    /// </summary>
    private bool isSettingValue;
    /// <summary>
    /// Line and page distances used by OnScroll, kept separate from SmallChange and LargeChange,
    /// which the constructor sets to 1.
    /// </summary>
    private int smallStep = 1;
    private int largeStep = 1;
    /// <summary>
    /// The value the bar commits and reports; on Windows the control's Value is pulled back to it.
    /// </summary>
    private int logicalValue;
    /// <summary>
    /// Position recorded with the last ThumbTrack or commit.
    /// </summary>
    private int lastScrollValue;
    /// <summary>
    /// True from the first ThumbTrack of a drag until ThumbPosition arrives.
    /// </summary>
    private bool isThumbTracking;
    /// <summary>
    /// Set by a left mouse press in WndProc; cleared by ThumbPosition or by the first commit after
    /// the capture is released.
    /// </summary>
    private bool thumbPositionPending;
    /// <summary>
    /// False between a left mouse press and the next capture change.
    /// </summary>
    private bool captureReleased = true;
    /// <summary>
    /// Nesting depth of BeginUpdate calls.
    /// </summary>
    private int updateDepth;
    
    private SyncedScrollBar
        (
        bool sync,
        bool restoreFocus,
        bool deferNotification
        ) :base()
        {
        // Suspends layout for the property changes below; the matching EndUpdate brings
        // updateDepth back to zero before construction ends.
        this.BeginUpdate();
        
        isSynced = sync;
        restoresParentFocus = restoreFocus;
        
        // Deferred notification needs synchronization, because an unsynced bar never creates the
        // dispatcher whose calls bracket the deferred changes.
        if (!isSynced)
            {
            defersNotification = false;
            }
        else
            {
            defersNotification = deferNotification;
            }
            
        // Pinned height; OnSizeChanged keeps enforcing it later.
        this.SetHeight(ProgramHost.ScrollBarHeight);
        // An empty 0..0 range: the bar starts logically disabled but still shown, and the first
        // SetMaximum with a nonzero value enables it.
        this.Maximum = 0;
        this.Minimum = 0;
        this.Value = 0;
        this.SmallChange = 1;
        this.LargeChange = 1;
        // isLogicallyEnabled starts true, so this call flips it and sets Enabled to false.
        this.DisableLogically();
        this.EndUpdate();
        // Registered last, once all properties are set.
        Register(this);
        return;
        }
        
    /// <summary>
    /// Adds a bar to the static registry under registryLock. Worked case: with all 1024 slots
    /// taken, the array becomes 2048 long, the old entries move to slots 0 to 1023, the new bar
    /// goes to slot 1024 and slots 1025 to 2047 stay null.
    /// </summary>
    static private void Register
        (
        SyncedScrollBar control
        )
        {
        int lockToken = 0;
        SyncedScrollBar[] previous = null;
        
        if (control == null)
            {
            throw new IndexFault();
            }
            
        try
            {
            // Spins until registryLock.due sets lockToken to a nonzero value; that token is later
            // handed to registryLock.duf, and a zero token means nothing is held.
            do
                {
                registryLock.due(ref lockToken);
                } while (lockToken == 0);

            // Validate that the control isn't already registered
            for (int i = 0; i < registeredControls.Length; i++)
                {
                if (ReferenceEquals(registeredControls[i], control))
                    {
                    throw new LimitFault();
                    }
                }

            // Scans from slot 0, so the bar takes the lowest null slot.
            for (int i = 0; i < registeredControls.Length; i++)
                {
                if (registeredControls[i] == null)
                    {
                    registeredControls[i] = control;

                    // Released before the early return; the growth path below releases it
                    // separately.
                    registryLock.duf(lockToken);

                    return;
                    }
                }

            // Grow the array of registered controls
            previous = registeredControls;
            registeredControls = new SyncedScrollBar[previous.Length + 1024];

            for (int i = 0; i < previous.Length; i++)
                {
                registeredControls[i] = previous[i];
                // The old array is cleared as it is copied.
                previous[i] = null;
                }

            registeredControls[previous.Length] = control;

            for (int i = previous.Length + 1; i < registeredControls.Length; i++)
                {
                registeredControls[i] = null;
                }

            previous = null;

            registryLock.duf(lockToken);
            }
        catch (Exception)
            {
            // Any exception inside the try ends here, including LimitFault for a bar that is
            // already registered: the lock is released if it was acquired, and Register returns
            // without rethrowing.
            if (lockToken != 0)
                {
                registryLock.duf(lockToken);
                }
            }
        }
        
    public Point GetLocation()
        {
        return Location;
        }
        
    public Size GetSize()
        {
        return Size;
        }
        
    public void SetLocation
        (
        Point location
        )
        {
        Location = location;
        }
        
    /// <summary>
    /// Changes width and height inside one BeginUpdate and EndUpdate pair, so layout resumes only
    /// once. A height other than ProgramHost.ScrollBarHeight does not last, because OnSizeChanged
    /// puts it back.
    /// </summary>
    public void SetSize
        (
        Size size
        )
        {
        // Equal sizes skip the update pair entirely.
        if (size.Width != GetWidth() || size.Height != GetHeight())
            {
            // Defer layout logic while the properties are being changed
            BeginUpdate();

            // Validate and change the properties
            SetWidth(size.Width);
            SetHeight(size.Height);

            // Immediately attempt to update the layout if any properties were changed
            EndUpdate();
            }
        }
        
    public void SetWidth
        (
        int width
        )
        {
        // Zero or negative widths are rejected with IndexFault.
        if (width < 1)
            {
            throw new IndexFault();
            }
            
        Width = width;
        }
        
    /// <summary>
    /// Accepts any height from 1 up, but OnSizeChanged resets Height to ProgramHost.ScrollBarHeight
    /// right afterwards, so any other value is replaced at once.
    /// </summary>
    public void SetHeight
        (
        int height
        )
        {
        if (height < 1)
            {
            throw new IndexFault();
            }
            
        Height = height;
        }
        
    public int GetWidth()
        {
        return Width;
        }
        
    public int GetHeight()
        {
        return Height;
        }
        
    /// <summary>
    /// Returns the stored flag rather than Visible, which can be false while this is true, for
    /// example when a parent control is hidden.
    /// </summary>
    public bool IsShown()
        {
        return isShown;
        }
        
    /// <summary>
    /// Hides Control.Show rather than overriding it, so isShown is kept only when the call is made
    /// through a SyncedScrollBar reference; a call through a Control reference changes Visible
    /// without touching the flag.
    /// </summary>
    public new void Show()
        {
        if (!isShown)
            {
            // Store the new property value
            isShown = true;

            // Update the control's Visible state
            Visible = true;
            }
        }
        
    /// <summary>
    /// Same pairing as Show: the flag and Visible change together only through this method.
    /// </summary>
    public new void Hide()
        {
        if (isShown)
            {
            // Store the new property value
            isShown = false;

            // Update the control's Visible state
            Visible = false;
            }
        }
        
    /// <summary>
    /// Chooses by the stored flag, not by Visible.
    /// </summary>
    public void ToggleVisible()
        {
        if (!isShown)
            {
            Show();
            }
        else
            {
            Hide();
            }
        }
        
    public void SetShown
        (
        bool shown
        )
        {
        if (shown)
            {
            Show();
            }
        else
            {
            Hide();
            }
        }
        
    /// <summary>
    /// Enabled also reflects the parent chain, so this can be false while IsLogicallyEnabled is
    /// true.
    /// </summary>
    public bool IsEnabledNow()
        {
        return Enabled;
        }
        
    public bool IsVisibleNow()
        {
        return Visible;
        }
        
    public bool IsLogicallyEnabled()
        {
        return isLogicallyEnabled;
        }
        
    /// <summary>
    /// Enabled is written only when the logical flag actually changes; SetMaximum calls this when
    /// the range becomes nonempty.
    /// </summary>
    public void EnableLogically()
        {
        if (!isLogicallyEnabled)
            {
            // Store the new property value
            isLogicallyEnabled = true;

            // Update the control's Enabled state
            Enabled = true;
            }
        }
        
    /// <summary>
    /// SetMaximum calls this when the range collapses to zero, and the constructor calls it for the
    /// initial empty range.
    /// </summary>
    public void DisableLogically()
        {
        if (isLogicallyEnabled)
            {
            // Store the new property value
            isLogicallyEnabled = false;

            // Update the control's Enabled state
            Enabled = false;
            }
        }
        
    public void ToggleLogicallyEnabled()
        {
        if (!isLogicallyEnabled)
            {
            EnableLogically();
            }
        else
            {
            DisableLogically();
            }
        }
        
    public void SetLogicallyEnabled
        (
        bool enabled
        )
        {
        if (enabled)
            {
            EnableLogically();
            }
        else
            {
            DisableLogically();
            }
        }
        
    protected sealed override void OnDoubleClick
        (
        EventArgs e
        )
        {
        base.OnDoubleClick(e);
        }
        
    /// <summary>
    /// Runs the base handler first, so SizeChanged subscribers see the requested size, then forces
    /// the height back. SetHeight raises this handler again, where the heights now match, so the
    /// recursion stops after one level.
    /// </summary>
    protected sealed override void OnSizeChanged
        (
        EventArgs e
        )
        {
        base.OnSizeChanged(e);
        
        // The height of the control is fixed
        if (GetHeight() != ProgramHost.ScrollBarHeight)
            {
            SetHeight(ProgramHost.ScrollBarHeight);
            }
        }
        
    /// <summary>
    /// True from a left mouse press recorded by WndProc until ThumbPosition or the first commit
    /// after capture release clears it.
    /// </summary>
    internal bool IsThumbPositionPending()
        {
        return thumbPositionPending;
        }
        
    internal int GetSmallStep()
        {
        return smallStep;
        }
        
    internal int GetLargeStep()
        {
        return largeStep;
        }
        
    /// <summary>
    /// Zero is accepted: with a step of 0, a SmallDecrement whose NewValue equals logicalValue
    /// matches the equal-step case in OnScroll and is forwarded unchanged.
    /// </summary>
    internal void SetSmallStep
        (
        int step
        )
        {
        if (step < 0)
            {
            throw new IndexFault();
            }
            
        smallStep = step;
        }
        
    /// <summary>
    /// Zero is accepted here too; OnScroll then treats an unchanged NewValue on a page event as a
    /// full step.
    /// </summary>
    internal void SetLargeStep
        (
        int step
        )
        {
        if (step < 0)
            {
            throw new IndexFault();
            }
            
        largeStep = step;
        }
        
    /// <summary>
    /// Throws IndexFault rather than returning a negative Maximum.
    /// </summary>
    internal int GetCheckedMaximum()
        {
        if (Maximum < 0)
            {
            throw new IndexFault();
            }
            
        return Maximum;
        }
        
    /// <summary>
    /// Changes the range while keeping logicalValue inside it, enabling the bar for a nonzero
    /// Maximum and disabling it for zero; updateVisibility also shows or hides it on a move between
    /// empty and nonempty ranges. Negative values throw IndexFault, and an unchanged Maximum does
    /// nothing.
    /// </summary>
    internal void SetMaximum
        (
        int maximum,
        bool updateVisibility
        )
        {
        int oldMaximum = 0;
        
        if (maximum < 0)
            {
            throw new IndexFault();
            }
            
        oldMaximum = Maximum;
		
        // If Maximum isn't changing, there isn't anything to do
        if (maximum != oldMaximum)
            {
            if (maximum != 0)
                {
                // Shrinking below logicalValue first moves the value through SetValueTracked while
                // the old Maximum still permits it. Example: Maximum 100, logicalValue 80,
                // SetMaximum(50): SetValueTracked(50) commits 50, then Maximum becomes 50.
                if (maximum < oldMaximum && logicalValue > maximum)
                    {
                    // Move the value into the new range before changing Maximum
                    SetValueTracked(maximum);
                    }

                // Change the range
                Maximum = maximum;

                if (!IsLogicallyEnabled())
                    {
                    EnableLogically();
                    }
                    
                // Shows the bar only on the move from an empty range to a nonempty one, and only
                // when the caller asks.
                if (updateVisibility && oldMaximum == 0)
                    {
                    // Update the control's Visible state
                    Show();
                    }
                }
            else
                {
                // The value is brought to 0 before the range collapses to 0..0.
                if (logicalValue != 0)
                    {
                    // Move the value to the start before changing Maximum
                    SetValueTracked(0);
                    }

                // Change the range
                Maximum = 0;

                if (IsLogicallyEnabled())
                    {
                    DisableLogically();
                    }
                    
                // oldMaximum is necessarily nonzero here, since it differs from the new value 0,
                // so updateVisibility alone decides whether the bar is hidden.
                if (updateVisibility && oldMaximum != 0)
                    {
                    // Update the control's Visible state
                    Hide();
                    }
                }
            }
        }
    
    /// <summary>
    /// Reconciles Value with logicalValue after each change of Value. On Windows a mismatch is
    /// undone by writing logicalValue back to Value, except during a drag, where
    /// SetValueTracked(Value) feeds the new position through OnScroll as a ThumbTrack; on Mono the
    /// same cases copy Value into logicalValue instead. base.OnValueChanged is not called, so
    /// ValueChanged handlers are not raised from here.
    /// </summary>
    protected sealed override void OnValueChanged
        (
        EventArgs e
        )
        {
        // The dispatcher is created lazily, only for a synced bar that already has a parent; until
        // then the dispatcher calls below are skipped.
        if (isSynced && Parent != null && dispatcher == null)
            {
            dispatcher = ClickDispatcher.M(this);
            }
            
        if (!ProgramHost.IsMono)
            {
            // With no ThumbTrack completion pending and no deliberate set in progress, a mismatch
            // is a change that did not come through logicalValue.
            if (!thumbTrackPending)
                {
                if (!isSettingValue)
                    {
                    if (logicalValue != Value)
                        {
                        // During a drag the new position is accepted, going through OnScroll's
                        // ThumbTrack path.
                        if (isThumbTracking)
                            {
                            // The thumb is being tracked
                            SetValueTracked(Value);
                            }
                        else
                            {
                            if (defersNotification)
                                {
                                // With deferral, the restore is bracketed by dispatcher.J3 and
                                // ChangeNotifier.C only after the mouse capture is released and no
                                // thumb position is pending; while the button is held, the plain
                                // restore runs.
                                if (captureReleased && !thumbPositionPending)
                                    {
                                    if (dispatcher != null)
                                        {
                                        dispatcher.J3();
                                        }

                                    // Restore the control value to the logical value
                                    Value = logicalValue;

                                    if (dispatcher != null)
                                        {
                                        ChangeNotifier.C(this);
                                        }
                                    }
                                else
                                    {
                                    // Restore the control value to the logical value
                                    Value = logicalValue;
                                    }
                                }
                            else
                                {
                                // Writing Value re-enters OnValueChanged, which finds the values
                                // equal and does nothing, so the recursion is one level deep.
                                Value = logicalValue;
                                }
                            }
                        }
                    }
                else if (logicalValue != Value)
                    {
                    // A deliberate set is running, but Value still differs, so it is restored the
                    // same way as above.
                    if (defersNotification)
                        {
                        if (captureReleased && !thumbPositionPending)
                            {
                            if (dispatcher != null)
                                {
                                dispatcher.J3();
                                }

                            // Restore the control value to the logical value
                            Value = logicalValue;

                            if (dispatcher != null)
                                {
                                ChangeNotifier.C(this);
                                }
                            }
                        else
                            {
                            // Restore the control value to the logical value
                            Value = logicalValue;
                            }
                        }
                    else
                        {
                        Value = logicalValue;
                        }
                    }
                else
                    {
                    // Value has reached logicalValue, which ends the deliberate set; OnScroll's
                    // commit path relies on this when its write to Value re-enters here.
                    isSettingValue = false;
                    }
                }
            else if (logicalValue != Value)
                {
                // A ThumbTrack has been handled but not yet completed; the ThumbTrack branch has
                // already set logicalValue, so a differing Value is pulled back to it.
                if (defersNotification)
                    {
                    if (captureReleased && !thumbPositionPending)
                        {
                        if (dispatcher != null)
                            {
                            dispatcher.J3();
                            }

                        // Restore the control value to the logical value
                        Value = logicalValue;

                        if (dispatcher != null)
                            {
                            ChangeNotifier.C(this);
                            }
                        }
                    else
                        {
                        // Restore the control value to the logical value
                        Value = logicalValue;
                        }
                    }
                else
                    {
                    Value = logicalValue;
                    }
                }
            }
        else if (!thumbTrackPending)
            {
            // Mono: the same decision tree as above, but each mismatch is resolved by adopting
            // Value as logicalValue rather than writing Value.
            if (!isSettingValue)
                {
                if (logicalValue != Value)
                    {
                    if (isThumbTracking)
                        {
                        // The thumb is being tracked
                        SetValueTracked(Value);
                        }
                    else
                        {
                        if (defersNotification)
                            {
                            if (captureReleased && !thumbPositionPending)
                                {
                                if (dispatcher != null)
                                    {
                                    dispatcher.J3();
                                    }

                                // Adopt the control value as the logical value
                                logicalValue = Value;

                                if (dispatcher != null)
                                    {
                                    ChangeNotifier.C(this);
                                    }
                                }
                            else
                                {
                                // Adopt the control value as the logical value
                                logicalValue = Value;
                                }
                            }
                        else
                            {
                            // Adopting does not write Value, so no re-entry follows.
                            logicalValue = Value;
                            }
                        }
                    }
                }
            else if (logicalValue != Value)
                {
                if (defersNotification)
                    {
                    if (captureReleased && !thumbPositionPending)
                        {
                        if (dispatcher != null)
                            {
                            dispatcher.J3();
                            }

                        // Adopt the control value as the logical value
                        logicalValue = Value;

                        if (dispatcher != null)
                            {
                            ChangeNotifier.C(this);
                            }
                        }
                    else
                        {
                        // Adopt the control value as the logical value
                        logicalValue = Value;
                        }
                    }
                else
                    {
                    logicalValue = Value;
                    }
                }
            else
                {
                // The values match, so the deliberate set is over.
                isSettingValue = false;
                }
            }
        else if (logicalValue != Value)
            {
            // A ThumbTrack completion is pending on Mono: Value is adopted.
            if (defersNotification)
                {
                if (captureReleased && !thumbPositionPending)
                    {
                    if (dispatcher != null)
                        {
                        dispatcher.J3();
                        }

                    // Adopt the control value as the logical value
                    logicalValue = Value;

                    if (dispatcher != null)
                        {
                        ChangeNotifier.C(this);
                        }
                    }
                else
                    {
                    // Adopt the control value as the logical value
                    logicalValue = Value;
                    }
                }
            else
                {
                logicalValue = Value;
                }
            }
        }
        
    /// <summary>
    /// Central state machine. A call made while thumbTrackPending is set only completes the
    /// previous ThumbTrack; otherwise the event type selects a target, and line, page, First and
    /// Last events are re-issued as EndScroll events carrying it. The final branch handles
    /// EndScroll and any other type and commits the target to logicalValue; Scroll is raised
    /// through base.OnScroll only there and in the ThumbTrack branch.
    /// </summary>
    protected sealed override void OnScroll
        (
        ScrollEventArgs e
        )
        {
        ScrollEventArgs forwarded = null;
        int small = 0;
        int large = 0;
        int page = 0;

        if (isSynced && Parent != null && dispatcher == null)
            {
            dispatcher = ClickDispatcher.M(this);
            }
        
        // The first OnScroll call after a ThumbTrack has been processed takes this branch,
        // whatever its type; its event arguments are not examined, and any drift of Value from
        // logicalValue is corrected through SetValueTracked.
        if (thumbTrackPending)
            {
            // A ThumbTrack scroll is being completed
            thumbTrackPending = false;
            
            // Ensure that Value is identical to the logical value
            if (Value != logicalValue)
                {
                SetValueTracked(logicalValue);
                }
                
            // thumbTrackPending is read again because SetValueTracked, during a drag, issues a new
            // ThumbTrack that sets it once more; focus returns to the parent only when no drag and
            // no new pending track remain.
            if (!thumbTrackPending && !isThumbTracking)
                {
                MoveFocus(true);
                }
            }
        else
            {
            // Step sizes come from smallStep and largeStep, while page is the base LargeChange;
            // the branches below measure how far the base bar moved NewValue from logicalValue
            // against these.
            small = smallStep;
            large = largeStep;
            page = LargeChange;
            
            // Moves logicalValue down by one large step, floored at 0. Example with large 10 and
            // logicalValue 30: NewValue 20 is forwarded as is, NewValue 25 or 15 both become 20,
            // and with logicalValue 8 the target is 0. A NewValue above logicalValue is re-issued
            // as a LargeIncrement unless logicalValue is within one step of 0.
            if (e.Type == ScrollEventType.LargeDecrement)
                {
                // Each line, page, First and Last request first moves focus away through
                // MoveFocus.
                MoveFocus(false);
                
                if (logicalValue - e.NewValue == large)
                    {
                    forwarded = new ScrollEventArgs
                        (
                        ScrollEventType.EndScroll,
                        e.OldValue,
                        e.NewValue,
                        ScrollOrientation.HorizontalScroll
                        );

                    OnScroll(forwarded);
                    }
                else if (logicalValue - e.NewValue < large)
                    {
                    if (logicalValue - e.NewValue >= 0)
                        {
                        if (logicalValue <= large)
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                0,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                        else
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                logicalValue - large,
                                ScrollOrientation.HorizontalScroll
                                );
                            }

                        OnScroll(forwarded);
                        }
                    else
                        {
                        if (logicalValue <= large)
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                0,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                        else
                            {
                            // The same NewValue is passed on, so the LargeIncrement branch sees it
                            // above logicalValue; for example, logicalValue 30, large 10 and
                            // NewValue 35 end at 40 when Maximum allows it.
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.LargeIncrement,
                                e.OldValue,
                                e.NewValue,
                                ScrollOrientation.HorizontalScroll
                                );
                            }

                        OnScroll(forwarded);
                        }
                    }
                else
                    {
                    forwarded = new ScrollEventArgs
                        (
                        ScrollEventType.EndScroll,
                        e.OldValue,
                        logicalValue - large,
                        ScrollOrientation.HorizontalScroll
                        );

                    OnScroll(forwarded);
                    }
                }
            else if (e.Type == ScrollEventType.LargeIncrement)
                {
                MoveFocus(false);
                
                if (e.NewValue - logicalValue == large)
                    {
                    forwarded = new ScrollEventArgs
                        (
                        ScrollEventType.EndScroll,
                        e.OldValue,
                        e.NewValue,
                        ScrollOrientation.HorizontalScroll
                        );

                    OnScroll(forwarded);
                    }
                else if (e.NewValue - logicalValue < large)
                    {
                    if (e.NewValue - logicalValue >= 0)
                        {
                        if (logicalValue + large >= Maximum)
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                Maximum,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                        else
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                logicalValue + large,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                        
                        OnScroll(forwarded);
                        }
                    else
                        {
                        if (logicalValue >= Maximum - large)
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                Maximum,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                        else
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.LargeDecrement,
                                e.OldValue,
                                e.NewValue,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                        
                        OnScroll(forwarded);
                        }
                    }
                else
                    {
                    // A move beyond one step is cut back to logicalValue plus large.
                    forwarded = new ScrollEventArgs
                        (
                        ScrollEventType.EndScroll,
                        e.OldValue,
                        logicalValue + large,
                        ScrollOrientation.HorizontalScroll
                        );
                    
                    OnScroll(forwarded);
                    }
                }
            else if (e.Type == ScrollEventType.SmallDecrement)
                {
                MoveFocus(false);

                // Same scheme with smallStep, except that a NewValue above logicalValue still
                // becomes a small decrement while logicalValue is below page, and is re-issued as
                // SmallIncrement otherwise. Example with small 1 and page 10: logicalValue 5 with
                // NewValue 6 targets 4, and logicalValue 0 with NewValue 1 targets 0.
                if (logicalValue - e.NewValue == small)
                    {
                    forwarded = new ScrollEventArgs
                        (
                        ScrollEventType.EndScroll,
                        e.OldValue,
                        e.NewValue,
                        ScrollOrientation.HorizontalScroll
                        );

                    OnScroll(forwarded);
                    }
                else if (logicalValue - e.NewValue < small)
                    {
                    if (logicalValue - e.NewValue >= 0)
                        {
                        if (logicalValue <= small)
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                0,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                        else
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                logicalValue - small,
                                ScrollOrientation.HorizontalScroll
                                );
                            }

                        OnScroll(forwarded);
                        }
                    else
                        {
                        if (logicalValue < page)
                            {
                            if (logicalValue < small)
                                {
                                forwarded = new ScrollEventArgs
                                    (
                                    ScrollEventType.EndScroll,
                                    e.OldValue,
                                    0,
                                    ScrollOrientation.HorizontalScroll
                                    );
                                }
                            else
                                {
                                forwarded = new ScrollEventArgs
                                    (
                                    ScrollEventType.EndScroll,
                                    e.OldValue,
                                    logicalValue - small,
                                    ScrollOrientation.HorizontalScroll
                                    );
                                }

                            OnScroll(forwarded);
                            }
                        else
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.SmallIncrement,
                                e.OldValue,
                                e.NewValue,
                                ScrollOrientation.HorizontalScroll
                                );
                            
                            OnScroll(forwarded);
                            }
                        }
                    }
                else
                    {
                    forwarded = new ScrollEventArgs
                        (
                        ScrollEventType.EndScroll,
                        e.OldValue,
                        logicalValue - small,
                        ScrollOrientation.HorizontalScroll
                        );

                    OnScroll(forwarded);
                    }
                }
            else if (e.Type == ScrollEventType.SmallIncrement)
                {
                MoveFocus(false);
                // Mirror of SmallDecrement: a NewValue below logicalValue still becomes a small
                // increment, capped at Maximum, while logicalValue lies in the last page, and is
                // re-issued as SmallDecrement otherwise. Example with Maximum 100, page 10 and
                // small 1: logicalValue 95 with NewValue 94 gives 96, and logicalValue 99 gives
                // 100.
                if (e.NewValue - logicalValue == small)
                    {
                    forwarded = new ScrollEventArgs
                        (
                        ScrollEventType.EndScroll,
                        e.OldValue,
                        e.NewValue,
                        ScrollOrientation.HorizontalScroll
                        );

                    OnScroll(forwarded);
                    }
                else if (e.NewValue - logicalValue < small)
                    {
                    if (e.NewValue - logicalValue >= 0)
                        {
                        if (logicalValue + small >= Maximum)
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                Maximum,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                        else
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                logicalValue + small,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                            
                        OnScroll(forwarded);
                        }
                    else
                        {
                        if (logicalValue >= Maximum - page)
                            {
                            if (logicalValue + small >= Maximum)
                                {
                                forwarded = new ScrollEventArgs
                                    (
                                    ScrollEventType.EndScroll,
                                    e.OldValue,
                                    Maximum,
                                    ScrollOrientation.HorizontalScroll
                                    );
                                }
                            else
                                {
                                forwarded = new ScrollEventArgs
                                    (
                                    ScrollEventType.EndScroll,
                                    e.OldValue,
                                    logicalValue + small,
                                    ScrollOrientation.HorizontalScroll
                                    );
                                }
                            }
                        else
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.SmallDecrement,
                                e.OldValue,
                                e.NewValue,
                                ScrollOrientation.HorizontalScroll
                                );
                            }
                        
                        OnScroll(forwarded);
                        }
                    }
                else
                    {
                    forwarded = new ScrollEventArgs
                        (
                        ScrollEventType.EndScroll,
                        e.OldValue,
                        logicalValue + small,
                        ScrollOrientation.HorizontalScroll
                        );
                    
                    OnScroll(forwarded);
                    }
                }
            else if (e.Type == ScrollEventType.First)
                {
                MoveFocus(false);

                // First and Last jump straight to 0 and to Maximum.
                forwarded = new ScrollEventArgs
                    (
                    ScrollEventType.EndScroll,
                    e.OldValue,
                    0,
                    ScrollOrientation.HorizontalScroll
                    );
                
                OnScroll(forwarded);
                }
            else if (e.Type == ScrollEventType.Last)
                {
                MoveFocus(false);

                forwarded = new ScrollEventArgs
                    (
                    ScrollEventType.EndScroll,
                    e.OldValue,
                    Maximum,
                    ScrollOrientation.HorizontalScroll
                    );
                
                OnScroll(forwarded);
                }
            else if (e.Type == ScrollEventType.ThumbPosition)
                {
                // The user releases the left mouse button to select a new value
                isThumbTracking = false;
                thumbPositionPending = false;
                
                // Both thumb flags are cleared before forwarding, so the final branch commits the
                // EndScroll instead of turning it back into a ThumbPosition.
                forwarded = new ScrollEventArgs
                    (
                    ScrollEventType.EndScroll,
                    e.OldValue,
                    e.NewValue,
                    ScrollOrientation.HorizontalScroll
                    );
                    
                // With deferral, the commit is bracketed by the dispatcher calls whenever a
                // dispatcher exists, whatever the capture state.
                if (defersNotification)
                    {
                    if (dispatcher != null)
                        {
                        dispatcher.J3();
                        }
                        
                    OnScroll(forwarded);
                    
                    if (dispatcher != null)
                        {
                        ChangeNotifier.C(this);
                        }
                    }
                else
                    {
                    OnScroll(forwarded);
                    }
                }
            else if (e.Type == ScrollEventType.ThumbTrack)
                {
                // logicalValue follows the thumb directly and base.OnScroll raises Scroll with the
                // live position; thumbTrackPending is set afterwards, so the next OnScroll
                // completes this step. On Windows Value is then pushed to the tracked value; on
                // Mono logicalValue is pulled back to a differing Value.
                if (!ProgramHost.IsMono)
                    {
                    // Enter the thumb tracking mode
                    if (!isThumbTracking)
                        {
                        // Focus moves away only on the first ThumbTrack of a drag.
                        isThumbTracking = true;
                        MoveFocus(false);
                        }

                    logicalValue = e.NewValue;

                    base.OnScroll(e);

                    lastScrollValue = logicalValue;

                    // The new value is in process
                    thumbTrackPending = true;

                    // Ensure that the control value is identical to the ScrollEventArgs value
                    if (Value != logicalValue)
                        {
                        // Writing Value re-enters OnValueChanged with thumbTrackPending set, and
                        // the values there are already equal.
                        Value = logicalValue;
                        }
                    }
                else
                    {
                    // Enter the thumb tracking mode
                    if (!isThumbTracking)
                        {
                        isThumbTracking = true;
                        MoveFocus(false);
                        }

                    logicalValue = e.NewValue;

                    base.OnScroll(e);

                    lastScrollValue = logicalValue;

                    // The new value is in process
                    thumbTrackPending = true;

                    // Ensure that the logical value is identical to the control value
                    if (Value != logicalValue)
                        {
                        logicalValue = Value;
                        }
                    }
                }
            else
                {
                // EndScroll, any type not matched above, and the events re-issued by the branches
                // above end here. isSettingValue separates a deliberate commit, which applies
                // e.NewValue, from an event whose target still has to be decided.
                if (isSettingValue)
                    {
                    // During a drag the event becomes a ThumbPosition, which ends tracking, and
                    // focus returns to the parent.
                    if (isThumbTracking)
                        {
                        forwarded = new ScrollEventArgs
                            (
                            ScrollEventType.ThumbPosition,
                            e.OldValue,
                            e.NewValue,
                            ScrollOrientation.HorizontalScroll
                            );
                            
                        OnScroll(forwarded);
                        MoveFocus(true);
                        }
                    else
                        {
                        // Commit path: logicalValue takes NewValue. If the mouse has been released
                        // while a thumb position is still pending, the pending flag is cleared,
                        // Value is written and the same event passes through OnScroll once more,
                        // inside the dispatcher calls when deferring.
                        logicalValue = e.NewValue;
                        lastScrollValue = logicalValue;
                        
                        if (captureReleased && thumbPositionPending)
                            {
                            thumbPositionPending = false;
                            Value = logicalValue;
                            
                            if (defersNotification)
                                {
                                if (dispatcher != null)
                                    {
                                    dispatcher.J3();
                                    }
                                    
                                OnScroll(e);
                                
                                if (dispatcher != null)
                                    {
                                    ChangeNotifier.C(this);
                                    }
                                }
                            else
                                {
                                OnScroll(e);
                                }
                            }
                        else if (Value != logicalValue)
                            {
                            // Writing Value re-enters OnValueChanged, which sees isSettingValue
                            // with equal values and clears the flag before Scroll is raised.
                            Value = logicalValue;
                            base.OnScroll(e);
                            }
                        else
                            {
                            base.OnScroll(e);
                            }

                        // Cleared in each commit path, so later Value changes count as outside
                        // changes again.
                        isSettingValue = false;
                        }
                    }
                else
                    {
                	// Not a deliberate commit: the target is decided from logicalValue first.
                	if (logicalValue != e.NewValue)
                        {
                        if (isThumbTracking)
                            {
                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.ThumbPosition,
                                e.OldValue,
                                e.NewValue,
                                ScrollOrientation.HorizontalScroll
                                );

                            OnScroll(forwarded);
                            MoveFocus(true);
                            }
                        else
                            {
                            // A differing NewValue is re-issued as EndScroll with isSettingValue
                            // set, so the nested call commits it. The flag is set again after that
                            // call returns, and OnValueChanged clears it later once Value and
                            // logicalValue match.
                            isSettingValue = true;

                            forwarded = new ScrollEventArgs
                                (
                                ScrollEventType.EndScroll,
                                e.OldValue,
                                e.NewValue,
                                ScrollOrientation.HorizontalScroll
                                );

                            OnScroll(forwarded);
                            isSettingValue = true;
                            }
                        }
                    else if (logicalValue >= Maximum - page)
                        {
                        // NewValue equals logicalValue inside the last page. If one small step
                        // would reach Maximum, the value is committed where it is, or during a
                        // drag the thumb goes to Maximum; otherwise it advances by one small step.
                        // Example with Maximum 100, page 10 and small 1: an EndScroll at 95 is
                        // re-issued at 96, and one at 99 is committed at 99.
                        if (logicalValue + small >= Maximum)
                            {
                            if (isThumbTracking)
                                {
                                forwarded = new ScrollEventArgs
                                    (
                                    ScrollEventType.ThumbPosition,
                                    e.OldValue,
                                    Maximum,
                                    ScrollOrientation.HorizontalScroll
                                    );

                                OnScroll(forwarded);
                                MoveFocus(true);
                                }
                            else
                                {
                                logicalValue = e.NewValue;
                                lastScrollValue = logicalValue;
                                
                                if (captureReleased && thumbPositionPending)
                                    {
                                    thumbPositionPending = false;
                                    Value = logicalValue;
                                    
                                    if (defersNotification)
                                        {
                                        if (dispatcher != null)
                                            {
                                            dispatcher.J3();
                                            }
                                            
                                        OnScroll(e);
                                        
                                        if (dispatcher != null)
                                            {
                                            ChangeNotifier.C(this);
                                            }
                                        }
                                    else
                                        {
                                        OnScroll(e);
                                        }
                                    }
                                else if (Value != logicalValue)
                                    {
                                    Value = logicalValue;
                                    base.OnScroll(e);
                                    }
                                else
                                    {
                                    base.OnScroll(e);
                                    }

                                isSettingValue = false;
                                }
                            }
                        else
                            {
                            if (isThumbTracking)
                                {
                                forwarded = new ScrollEventArgs
                                    (
                                    ScrollEventType.ThumbPosition,
                                    e.OldValue,
                                    logicalValue + small,
                                    ScrollOrientation.HorizontalScroll
                                    );

                                OnScroll(forwarded);
                                MoveFocus(true);
                                }
                            else
                                {
                                isSettingValue = true;

                                forwarded = new ScrollEventArgs
                                    (
                                    ScrollEventType.EndScroll,
                                    e.OldValue,
                                    logicalValue + small,
                                    ScrollOrientation.HorizontalScroll
                                    );

                                OnScroll(forwarded);
                                isSettingValue = true;
                                }
                            }
                        }
                    else if (isThumbTracking)
                        {
                        // Equal value below the last page during a drag: converted to a
                        // ThumbPosition at that value.
                        forwarded = new ScrollEventArgs
                            (
                            ScrollEventType.ThumbPosition,
                            e.OldValue,
                            e.NewValue,
                            ScrollOrientation.HorizontalScroll
                            );

                        OnScroll(forwarded);
                        MoveFocus(true);
                        }
                    else
                        {
                        // Equal value below the last page with no drag: committed as it is.
                        logicalValue = e.NewValue;
                        lastScrollValue = logicalValue;
                        
                        if (captureReleased && thumbPositionPending)
                            {
                            thumbPositionPending = false;
                            Value = logicalValue;
                            
                            if (defersNotification)
                                {
                                if (dispatcher != null)
                                    {
                                    dispatcher.J3();
                                    }
                                    
                                OnScroll(e);
                                
                                if (dispatcher != null)
                                    {
                                    ChangeNotifier.C(this);
                                    }
                                }
                            else
                                {
                                OnScroll(e);
                                }
                            }
                        else if (Value != logicalValue)
                            {
                            Value = logicalValue;
                            base.OnScroll(e);
                            }
                        else
                            {
                            base.OnScroll(e);
                            }

                        isSettingValue = false;
                        }
                    }
                }
            }
        }
        
    internal int GetLogicalValue()
        {
        return logicalValue;
        }
        
    internal int GetLastScrollValue()
        {
        return lastScrollValue;
        }
        
    /// <summary>
    /// Moves the bar to value, clamped to 0..Maximum (Maximum 0 gives 0), by feeding a synthetic
    /// event to OnScroll. During a drag it is a ThumbTrack and the method returns at once;
    /// otherwise an EndScroll is committed directly. Example with nothing pending: Maximum 100,
    /// logicalValue 20, value 150 commits 100, writes Value and raises Scroll. While
    /// thumbTrackPending is set, OnScroll's completion branch takes the call instead.
    /// </summary>
    internal void SetValueTracked
        (
        int value
        )
        {
        ScrollEventArgs args = null;

		if (isThumbTracking)
            {
            if (value < 0)
                {
                args = new ScrollEventArgs(ScrollEventType.ThumbTrack, logicalValue, 0);
                }
            else if (value >= Maximum)
                {
                if (Maximum > 0)
                    {
                    args = new ScrollEventArgs(ScrollEventType.ThumbTrack, logicalValue, Maximum);
                    }
                else
                    {
                    args = new ScrollEventArgs(ScrollEventType.ThumbTrack, logicalValue, 0);
                    }
                }
            else
                {
                args = new ScrollEventArgs(ScrollEventType.ThumbTrack, logicalValue, value);
                }
            
            OnScroll(args);
            return;
            }
            
        // Set before OnScroll so the final branch commits, and so OnValueChanged treats the write
        // to Value as part of this set.
        isSettingValue = true;
        
        if (isSynced && Parent != null && dispatcher == null)
            {
            dispatcher = ClickDispatcher.M(this);
            }
            
        // The whole update is bracketed by dispatcher.J3 and ChangeNotifier.C when a dispatcher
        // exists.
        if (dispatcher != null)
            {
            dispatcher.J3();
            }

        if (value < 0)
            {
            args = new ScrollEventArgs(ScrollEventType.EndScroll, logicalValue, 0);
            }
        else if (value >= Maximum)
            {
            if (Maximum > 0)
                {
                args = new ScrollEventArgs(ScrollEventType.EndScroll, logicalValue, Maximum);
                }
            else
                {
                args = new ScrollEventArgs(ScrollEventType.EndScroll, logicalValue, 0);
                }
            }
        else
            {
            args = new ScrollEventArgs(ScrollEventType.EndScroll, logicalValue, value);
            }
        
        OnScroll(args);
        
        if (dispatcher != null)
            {
            ChangeNotifier.C(this);
            }

        // Cleared on return whichever OnScroll branch ran.
        isSettingValue = false;
        }
        
    /// <summary>
    /// Both go through SetValueTracked, so they follow the same drag and clamping rules.
    /// </summary>
    internal void ScrollToMaximum()
        {
        SetValueTracked(Maximum);
        }
        
    internal void ScrollToMinimum()
        {
        SetValueTracked(0);
        }
        
    // Moves the focus away from the control or back to its parent
    private void MoveFocus
        (
        bool toParent
        )
        {
        // isMovingFocus makes a nested call, arriving while focus is being moved, return without
        // acting. Moving away happens only for a synced bar, through ClickDispatcher.L; moving
        // back calls Parent.Focus only when restoresParentFocus is set and the parent lacks focus.
        bool handled = false;
        
        // Guard against reentrance
        if (!isMovingFocus)
            {
            isMovingFocus = true;

            if (!toParent)
                {
                if (isSynced)
                    {
                    ClickDispatcher.L(this, ref handled);
                    }
                }
            else if (restoresParentFocus && Parent != null && !Parent.Focused)
                {
                Parent.Focus();
                }
                
            isMovingFocus = false;
            }
        }
        
    /// <summary>
    /// Nesting counter: only the outermost BeginUpdate suspends layout, and only the matching
    /// outermost EndUpdate resumes it, with ResumeLayout(true) running any pending layout. Example:
    /// Begin, Begin, End leaves depth 1 with layout still suspended.
    /// </summary>
    public void BeginUpdate()
        {
        updateDepth++;

		if (updateDepth == 1)
            {
            SuspendLayout();
            }
        }
        
    public void EndUpdate()
        {
        updateDepth--;

		// An EndUpdate without a matching BeginUpdate throws IndexFault.
		if (updateDepth < 0)
            {
            throw new IndexFault();
            }

        if (updateDepth == 0)
            {
            ResumeLayout(true);
            }
        }
        
    /// <summary>
    /// Draws nothing for this control.
    /// </summary>
    public void DrawBackground
        (
        Graphics graphics,
        Rectangle bounds
        )
        {
        }
        
    /// <summary>
    /// Attaching anything to a scroll bar is refused with LimitFault.
    /// </summary>
    public void Attach
        (
        IHostContainer container
        )
        {
        throw new LimitFault();
        }
        
    /// <summary>
    /// The tint is accepted and ignored.
    /// </summary>
    public void SetTint
        (
        Color color
        )
        {
        }
        
    public int GetUpdateDepth()
        {
        return updateDepth;
        }
        
    /// <summary>
    /// Fixed answers: the size is reported as changeable, although OnSizeChanged pins the height.
    /// </summary>
    public bool IsFixedSize()
        {
        return false;
        }
        
    public bool IsFlagged()
        {
        return false;
        }
        
    /// <summary>
    /// Only the first of nested locks saves activeCursor and switches to ProgramHost.BlankCursor;
    /// deeper locks only count. Sending WM_SETCURSOR with HTCLIENT to the bar's own window makes
    /// WndProc apply the new cursor at once rather than on the next mouse move.
    /// </summary>
    public void LockCursor()
        {
        cursorLockDepth++;

        if (cursorLockDepth == 1)
            {
            savedCursor = activeCursor;
            activeCursor = ProgramHost.BlankCursor;

	        // Force an update of the cursors
    	    if (Handle != IntPtr.Zero)
        	    {
	            NativeMethods.SendMessageSafe
    	            (
        	        Handle,
            	    SetCursorMessage,
                	Handle,
	                new IntPtr(HitTestClient)
    	            );
        	    }
            }
        }
        
    /// <summary>
    /// Only the outermost unlock restores savedCursor, including any cursor passed to SetCursor
    /// while locked, and refreshes it the same way. Unbalanced calls throw IndexFault.
    /// </summary>
    public void UnlockCursor()
        {
        cursorLockDepth--;
		
        if (cursorLockDepth < 0)
            {
            throw new IndexFault();
            }
            
        if (cursorLockDepth == 0)
            {
            activeCursor = savedCursor;

	        // Force an update of the cursors
            if (Handle != IntPtr.Zero)
    	        {
	            NativeMethods.SendMessageSafe
    	            (
    	            Handle,
    	            SetCursorMessage,
                	Handle,
	                new IntPtr(HitTestClient)
    	            );
    	        }
            }
        }
        
    /// <summary>
    /// While locked, reports the cursor that will come back on unlock rather than the blank one.
    /// </summary>
    public Cursor GetCursor()
        {
        if (activeCursor == ProgramHost.BlankCursor)
            {
            return savedCursor;
            }
        return activeCursor;
        }
        
    /// <summary>
    /// Null and the blank cursor are refused, which keeps BlankCursor for the lock. While locked
    /// only savedCursor changes, so the new cursor appears at the final UnlockCursor; otherwise it
    /// is applied and refreshed at once.
    /// </summary>
    public void SetCursor
        (
        Cursor cursor
        )
        {
        if (cursor == null)
            {
            throw new IndexFault();
            }
            
        if (cursor == ProgramHost.BlankCursor)
            {
            throw new IndexFault();
            }
            
        if (activeCursor == ProgramHost.BlankCursor)
            {
            savedCursor = cursor;
            return;
            }
            
        activeCursor = cursor;

	    // Force an update of the cursors
        if (Handle != IntPtr.Zero)
	        {
    	    NativeMethods.SendMessageSafe
        	    (
            	Handle,
	            SetCursorMessage,
    	        Handle,
        	    new IntPtr(HitTestClient)
            	);
	        }
        }
        
    public int GetCursorLockDepth()
        {
        return cursorLockDepth;
        }
        
    /// <summary>
    /// Hooks three messages around the base handling and passes all others through unchanged.
    /// </summary>
    protected sealed override void WndProc
        (
        ref Message m
        )
        {
        switch (m.Msg)
            {
            case SetCursorMessage:
                {
                // Copies activeCursor into the Cursor property before the base handler, which
                // shows the cursor from that property.
                if (Cursor != activeCursor)
                    {
                    Cursor = activeCursor;
                    }
                    
                base.WndProc(ref m);
                break;
                }
            case SyncedScrollBar.MouseDownMessage:
                {
                // Set before base processing so that scroll events raised while the button is held
                // see the press: captureReleased false holds back the dispatcher calls in
                // OnValueChanged, and after release the first commit in OnScroll takes the branch
                // that clears thumbPositionPending.
                captureReleased = false;
                thumbPositionPending = true;

                base.WndProc(ref m);
                break;
                }
            case SyncedScrollBar.CaptureChangedMessage:
                {
                // The mouse capture was released
                base.WndProc(ref m);
                // Set after the base handler, so anything it triggers still sees the capture as
                // held.
                captureReleased = true;
                break;
                }
            default:
                {
                base.WndProc(ref m);
                break;
                }
            }
        }
    }
