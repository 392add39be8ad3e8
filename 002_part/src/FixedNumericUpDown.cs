/* Imports */
using System;
using System.Drawing;
using System.Windows.Forms;

// Summary:
// Represents a box that shows up-down buttons and displays numeric values.
internal sealed class FixedNumericUpDown : NumericUpDown, IHostContainer
{
    /// <summary>
    /// To track cursor lock level.
    /// </summary>
    private int cursorLockDepth;

    /// <summary>
    /// To track the dispatcher of the parent.
    /// </summary>
    private ClickDispatcher dispatcher;

    /// <summary>
    /// To track if the dispatcher is being notified about focus (avoid duplication).
    /// </summary>
    private bool raisingFocus;

    /// <summary>
    /// To track if right clicks are raised.
    /// </summary>
    private bool raiseAllClicks;

    /// <summary>
    /// To track layout lock level.
    /// </summary>
    private int updateDepth;

    /// <summary>
    /// To track static lock.
    /// </summary>
    private static SpinLock instancesLock;

    /// <summary>
    /// To track instances.
    /// </summary>
    private static FixedNumericUpDown[] registeredInstances;

    // Summary:
    // Static constructor.
    static FixedNumericUpDown()
    {
        // One lock is shared by every FixedNumericUpDown, because the instance table is static.
        instancesLock = new SpinLock();

        // The table starts with 1024 slots and grows by 1024 in AddInstance.
        registeredInstances = new FixedNumericUpDown[1024];

        for (int index = 0; index < registeredInstances.Length; index++)
        {
            registeredInstances[index] = null;
        }
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="width">Width for instance.</param>
    internal static FixedNumericUpDown Create(IHostContainer password, Point point, int width)
    {
        // Defaults: enabled, shown, notifies the dispatcher, filters right clicks.
        return Create(password, point, width, true, true, true, false);
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="width">Width for instance.</param>
    /// <param name="enable_disable">Enable or Disable.</param>
    internal static FixedNumericUpDown Create(IHostContainer password, Point point, int width, bool enable_disable)
    {
        return Create(password, point, width, enable_disable, true, true, false);
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="width">Width for instance.</param>
    /// <param name="enable_disable">Enable or Disable.</param>
    /// <param name="show_hide">Show or Hide.</param>
    internal static FixedNumericUpDown Create(IHostContainer password, Point point, int width, bool enable_disable, bool show_hide)
    {
        return Create(password, point, width, enable_disable, show_hide, true, false);
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="width">Width for instance.</param>
    /// <param name="enable_disable">Enable or Disable.</param>
    /// <param name="show_hide">Show or Hide.</param>
    /// <param name="add_or_not">Notify or not the parent dispatcher.</param>
    internal static FixedNumericUpDown Create(IHostContainer password, Point point, int width, bool enable_disable, bool show_hide, bool add_or_not)
    {
        return Create(password, point, width, enable_disable, show_hide, add_or_not, false);
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="width">Width for instance.</param>
    /// <param name="enable_disable">Enable or Disable.</param>
    /// <param name="show_hide">Show or Hide.</param>
    /// <param name="add_or_not">Notify or not the parent dispatcher.</param>
    /// <param name="raise_or_not">Raise or not right clicks.</param>
    internal static FixedNumericUpDown Create(IHostContainer password, Point point, int width, bool enable_disable, bool show_hide, bool add_or_not, bool raise_or_not)
    {
        FixedNumericUpDown upDown = null;

        // A host is required because the new control is attached to it before being returned.
        if (password == null)
        {
            throw new IndexFault();
        }

        upDown = new FixedNumericUpDown(point, width, enable_disable, show_hide, add_or_not, raise_or_not);

        password.Attach(upDown);

        return upDown;
    }

    /// <summary>
    /// To track saved cursor.
    /// </summary>
    private Cursor savedCursor = Cursors.Default;

    /// <summary>
    /// To track current cursor.
    /// </summary>
    private Cursor currentCursor = Cursors.Default;

    /// <summary>
    /// To track if the parent dispatcher is notified.
    /// </summary>
    private bool notifyDispatcher = true;

    /// <summary>
    /// To track visible state.
    /// </summary>
    private bool shown = true;

    /// <summary>
    /// To track enable state.
    /// </summary>
    private bool allowed = true;

    /// <summary>
    /// To track last mouse down values.
    /// </summary>
    private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

    // Summary:
    // Constructor.
    private FixedNumericUpDown(Point point, int width, bool enable_disable, bool show_hide, bool add_or_not, bool raise_or_not)
    {
        // The width is checked first, before any state changes. The height is always fixed at 21.
        if (width < 1)
        {
            throw new IndexFault();
        }

        // Layout stays suspended until the matching EndUpdate.
        BeginUpdate();

        notifyDispatcher = add_or_not;

        SetPosition(point);

        // The height is fixed at 21 pixels. Only the width comes from the caller.
        SetSize(new Size(width, 21));

        Font = new Font("Verdana", 8.0f, FontStyle.Regular, GraphicsUnit.Point, 0);

        Margin = new Padding(0);

        // With zero decimal places, only whole numbers are shown.
        DecimalPlaces = 0;

        TextAlign = HorizontalAlignment.Right;

        SetAllowed(enable_disable);

        SetVisible(show_hide);

        raiseAllClicks = raise_or_not;

        // Layout resumes only here, when updateDepth returns to zero.
        EndUpdate();

        // Registered last, so the table only holds fully built instances.
        AddInstance(this);
    }

    // Summary:
    // To add on instance into instances.
    private static void AddInstance(FixedNumericUpDown instance)
    {
        // Stays zero until the lock has been taken, and the catch block uses this to decide
        // whether to release it.
        int inner_II_loop_lock_level = 0;

        FixedNumericUpDown[] instances = null;

        if (instance == null)
        {
            throw new IndexFault();
        }

        try
        {
            // Repeats until the lock call reports it was taken, by leaving a non-zero level.
            do
            {
                instancesLock.due(ref inner_II_loop_lock_level); // Lock...

            } while (inner_II_loop_lock_level == 0);

            // A full scan is needed, since free slots can be anywhere.
            for (int num_10 = 0; num_10 < registeredInstances.Length; num_10++)
            {
                if (registeredInstances[num_10] == instance) // If instance is already on the instances list...
                {
                    throw new LimitFault(); // Throw...
                }
            }

            // Reuses the first free slot before growing the table.
            for (int num_11 = 0; num_11 < registeredInstances.Length; num_11++)
            {
                if (registeredInstances[num_11] == null) // Look for first available null place...
                {
                    registeredInstances[num_11] = instance; // On found and...

                    // Every return inside the try must release the lock itself, since there is no
                    // finally block.
                    instancesLock.duf(inner_II_loop_lock_level); // Unlock...

                    return; // Exit...
                }
            }

            instances = registeredInstances; // Backup current...

            // Worked example: a full table of 1024 becomes 2048, and the new instance goes into
            // slot 1024.
            registeredInstances = new FixedNumericUpDown[instances.Length + 1024]; // Create new using length of current plus 1024...

            for (int num_12 = 0; num_12 < instances.Length; num_12++)
            {
                registeredInstances[num_12] = instances[num_12]; // Copy current into new...

                instances[num_12] = null; // Erase current...
            }

            registeredInstances[instances.Length] = instance; // Add instance as first available place on new...

            for (int num_13 = instances.Length + 1; num_13 < registeredInstances.Length; num_13++)
            {
                registeredInstances[num_13] = null; // Set the rest of new as nulls...
            }

            instances = null; // Erase current...

            instancesLock.duf(inner_II_loop_lock_level); // Unlock...
        }
        catch (Exception)
        {
            // A non-zero level means the lock is held, so it must be released here or later calls
            // would spin.
            if (inner_II_loop_lock_level != 0)
            {
                instancesLock.duf(inner_II_loop_lock_level); // Unlock if locked...
            }
        }
    }

    /// <summary>
    /// To get location.
    /// </summary>
    public Point GetPosition()
    {
        return Location;
    }

    /// <summary>
    /// To get size.
    /// </summary>
    public Size GetSize()
    {
        return Size;
    }

    /// <summary>
    /// To set location.
    /// </summary>
    public void SetPosition(Point point)
    {
        Location = point;
    }

    /// <summary>
    /// To set size.
    /// </summary>
    public void SetSize(Size size)
    {
        // An unchanged size is skipped, so no layout pass is triggered.
        if (size.Width != GetWidth() || size.Height != GetHeight()) // If size is different...
        {
            BeginUpdate(); // Lock GUI...

            SetWidth(size.Width); // Set new width...

            SetHeight(size.Height); // Set new height...

            EndUpdate(); // Unlock GUI...
        }
    }

    /// <summary>
    /// To set width.
    /// </summary>
    public void SetWidth(int width)
    {
        // Widths below 1 are rejected. The constructor checks for the same case.
        if (width < 1)
        {
            throw new IndexFault();
        }

        Width = width;
    }

    /// <summary>
    /// To set height.
    /// </summary>
    public void SetHeight(int height)
    {
        if (height < 1)
        {
            throw new IndexFault();
        }

        Height = height;
    }

    /// <summary>
    /// To get width.
    /// </summary>
    public int GetWidth()
    {
        return Width;
    }

    /// <summary>
    /// To get height.
    /// </summary>
    public int GetHeight()
    {
        return Height;
    }

    /// <summary>
    /// To get visible state.
    /// </summary>
    public bool IsShown()
    {
        return shown;
    }

    /// <summary>
    /// To show.
    /// </summary>
    public void MakeShown()
    {
        // The shown field is the requested state. Visible also depends on the parent.
        if (shown == false)
        {
            shown = true;

            Visible = true;
        }
    }

    /// <summary>
    /// To hide.
    /// </summary>
    public void MakeHidden()
    {
        if (shown == true)
        {
            shown = false;

            Visible = false;
        }
    }

    /// <summary>
    /// To show or hide according to actual visibility.
    /// </summary>
    public void ToggleVisibility()
    {
        if (shown == false)
        {
            MakeShown();
        }
        else
        {
            MakeHidden();
        }
    }

    /// <summary>
    /// To show or hide using parameter.
    /// </summary>
    public void SetVisible(bool show_or_hide)
    {
        if (show_or_hide == true)
        {
            MakeShown();
        }
        else
        {
            MakeHidden();
        }
    }

    /// <summary>
    /// To get actual state.
    /// </summary>
    public bool IsEnabled()
    {
        return Enabled;
    }

    /// <summary>
    /// To get actual visibility.
    /// </summary>
    public bool IsVisible()
    {
        return Visible;
    }

    /// <summary>
    /// To get enable state.
    /// </summary>
    public bool IsAllowed()
    {
        return allowed;
    }

    /// <summary>
    /// To enable.
    /// </summary>
    public void Allow()
    {
        // The allowed field is the requested state, kept apart from Enabled.
        if (allowed == false)
        {
            allowed = true;

            Enabled = true;
        }
    }

    /// <summary>
    /// To disable.
    /// </summary>
    public void Deny()
    {
        if (allowed == true)
        {
            allowed = false;

            Enabled = false;
        }
    }

    /// <summary>
    /// To enable or disable using actual state.
    /// </summary>
    public void ToggleAllowed()
    {
        if (allowed == false)
        {
            Allow();
        }
        else
        {
            Deny();
        }
    }

    /// <summary>
    /// To enable or disable using parameter.
    /// </summary>
    public void SetAllowed(bool enable_or_disable)
    {
        if (enable_or_disable == true)
        {
            Allow();
        }
        else
        {
            Deny();
        }
    }


    // Summary:
    // To ignore double clicks.
    protected sealed override void OnDoubleClick(EventArgs e)
    {
    }

    // Summary:
    // To get values from mouse event.
    protected sealed override void OnMouseDown(MouseEventArgs e)
    {
        // Get values...
        lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);

        base.OnMouseDown(e);
    }

    // Summary:
    // To reset values.
    protected sealed override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);

        // Reset values...
        lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    }

    // Summary:
    // To check for mouse events or simulated ones into underlying instance registers.
    protected sealed override void OnClick(EventArgs e)
    {
        MouseEventArgs me = null;

        // With raiseAllClicks false, right clicks never reach the Click event.
        if (raiseAllClicks == false) // If right clicks are not raised...
        {
            if (e is MouseEventArgs) // If mouse event arguments...
            {
                me = e as MouseEventArgs; // Get values...

                if (me.Button == MouseButtons.Right) // If mouse event raised a right 'click'...
                {
                    return; // Do nothing because "click" event is not allowed...
                }
            }
            else if (lastMouseDown.X >= 0 && lastMouseDown.Y >= 0) // If a mouse button is down...
            {
                if (lastMouseDown.Button == MouseButtons.Right) // If it is the right button...
                {
                    return; // Do nothing because "click" event is not allowed...
                }
            }
            else // ...else if is not a mouse event...
            {
                // A click with no mouse arguments and no button down is rejected while clicks are
                // filtered.
                throw new LimitFault(); // Throw...
            }
        }

        base.OnClick(e); // Raise event...
    }

    // Summary:
    // To notify the parent dispatcher on focus.
    protected sealed override void OnGotFocus(EventArgs e)
    {
        bool focus_for_UserStruct = false;

        // The raisingFocus flag stops a nested focus event from notifying the dispatcher again.
        if (notifyDispatcher == true && raisingFocus == false)
        {
            raisingFocus = true; // Using to know if the dispatcher is being notified...

            ClickDispatcher.L(this, ref focus_for_UserStruct);

            raisingFocus = false;
        }

        base.OnGotFocus(e); // Raise event...
    }

    // Summary:
    // To raise OnChange event to user interaction events for updown buttons depression for instance.
    protected sealed override void OnValueChanged(EventArgs e)
    {
        // The dispatcher is looked up on first use, because the parent exists only after the host
        // attaches the control.
        if (notifyDispatcher == true && Parent != null && dispatcher == null) // If notifying but dispatcher is not already got...
        {
            dispatcher = ClickDispatcher.M(this); // Get dispatcher...
        }

        // The dispatcher is notified before ValueChanged subscribers run, and ChangeNotifier runs
        // after them.
        if (dispatcher != null)
        {
            dispatcher.J3();
        }

        base.OnValueChanged(e); // Raise event...

        if (dispatcher != null)
        {
            ChangeNotifier.C(this);
        }
    }

    // Summary:
    // To raise OnChange event to user interaction events for textbox part changing.
    protected sealed override void OnTextChanged(EventArgs e)
    {
        // Typing in the text part has its own path, so edits are reported before they become a
        // value.
        if (notifyDispatcher == true && Parent != null && dispatcher == null) // If notifying but dispatcher is not already got...
        {
            dispatcher = ClickDispatcher.M(this); // Get dispatcher...
        }

        // Same order as for value changes: the dispatcher first, then subscribers, then
        // ChangeNotifier.
        if (dispatcher != null)
        {
            dispatcher.J3();
        }

        base.OnTextChanged(e); // Raise event...

        if (dispatcher != null)
        {
            ChangeNotifier.C(this);
        }
    }

    /// <summary>
    /// To suspend layout.
    /// </summary>
    public void BeginUpdate()
    {
        // Calls nest, and only the first call suspends layout.
        updateDepth++; // Count BeginUpdate() calls...

        if (updateDepth == 1) // Only on the first call...
        {
            SuspendLayout();
        }
    }

    /// <summary>
    /// To resume layout.
    /// </summary>
    public void EndUpdate()
    {
        updateDepth--; // Count EndUpdate() calls...

        // More EndUpdate calls than BeginUpdate calls throw, leaving the count negative.
        if (updateDepth < 0) // If lock level is less than zero...
        {
            throw new LimitFault(); // Throw because number of BeginUpdate() and EndUpdate() calls are not synchronized...
        }

        if (updateDepth == 0) // If lock level is zero after the call...
        {
            ResumeLayout(true); // Resume and perform layout...
        }
    }

    /// <summary>
    /// To call when the parent is Drawn.
    /// </summary>
    /// <param name="graphics">Reference to a graphics canvas to draw.</param>
    /// <param name="parent_visible_area">Visible area allowed to draw on it for the parent instance.</param>
    public void DrawContent(Graphics graphics, Rectangle parent_visible_area)
    {
    }

    /// <summary>
    /// Attaching children is not supported.
    /// </summary>
    /// <param name="ad0">Child to attach.</param>
    public void Attach(IHostContainer ad0)
    {
        throw new LimitFault();
    }

    /// <summary>
    /// Ignores BackColor changes.
    /// </summary>
    /// <param name="color">System.Drawing.Color to set.</param>
    public void SetBackColor(System.Drawing.Color color)
    {
    }

    /// <summary>
    /// To get internal lock status.
    /// </summary>
    public int GetUpdateDepth()
    {
        return updateDepth;
    }

    /// <summary>
    /// Always false.
    /// </summary>
    public new bool CanSelect()
    {
        return false;
    }

    /// <summary>
    /// Always false.
    /// </summary>
    public new bool CanFocus()
    {
        return false;
    }

    // Summary:
    // To lock cursor changes.
    public void PushCursor()
    {
        // Calls nest, and only the first one saves the real cursor and blanks it.
        cursorLockDepth++;

        if (cursorLockDepth == 1)
        {
            savedCursor = currentCursor;

            currentCursor = ProgramHost.BlankCursor;

            // Reading Handle creates the window handle if it does not exist yet. Message number 32
            // matches the one handled in WndProc.
            if (Handle != IntPtr.Zero)
            {
                NativeMethods.SendMessageSafe(Handle, 32, Handle, (IntPtr)1);
            }
        }
    }

    // Summary:
    // To unlock cursor changes.
    public void PopCursor()
    {
        cursorLockDepth--;

        // Unbalanced calls throw, leaving the count negative.
        if (cursorLockDepth < 0)
        {
            throw new LimitFault();
        }

        if (cursorLockDepth == 0)
        {
            currentCursor = savedCursor;

            if (Handle != IntPtr.Zero)
            {
                NativeMethods.SendMessageSafe(Handle, 32, Handle, (IntPtr)1);
            }
        }
    }

    // Summary:
    // To get current cursor value.
    public Cursor GetCursor()
    {
        // While blanked, callers see the saved cursor.
        if (currentCursor == ProgramHost.BlankCursor)
        {
            return savedCursor;
        }
        else
        {
            return currentCursor;
        }
    }

    // Summary:
    // To set current cursor value.
    public void SetCursor(Cursor cursor)
    {
        if (cursor == null)
        {
            throw new IndexFault();
        }

        // The blank cursor is reserved for PushCursor.
        if (cursor == ProgramHost.BlankCursor)
        {
            throw new IndexFault();
        }

        // While blanked, only the saved cursor changes, and it takes effect at the last PopCursor.
        if (currentCursor == ProgramHost.BlankCursor)
        {
            savedCursor = cursor;
        }
        else
        {
            currentCursor = cursor;

            if (Handle != IntPtr.Zero)
            {
                NativeMethods.SendMessageSafe(Handle, 32, Handle, (IntPtr)1);
            }
        }
    }

    // Summary:
    // To get lock.
    public int GetCursorDepth()
    {
        return cursorLockDepth;
    }

    /// <summary>
    /// To apply the current cursor on WM_SETCURSOR.
    /// </summary>
    protected sealed override void WndProc(ref Message m)
    {
        int windows_message_constant = m.Msg;

        switch (windows_message_constant)
        {
            // The currentCursor field is applied before the base handler runs for message 32.
            case 32: // WM_SETCURSOR...

                // Set cursor value...
                if (Cursor != currentCursor)
                {
                    Cursor = currentCursor;
                }

                base.WndProc(ref m);

                break;

            default:

                base.WndProc(ref m);

                break;
        }
    }
}
