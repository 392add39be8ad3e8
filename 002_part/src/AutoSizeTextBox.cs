/* Imports */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

// Summary:
// Represents a borderless multiline text box that resizes itself to fit its text.
internal sealed class AutoSizeTextBox : TextBox, IHostContainer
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
    /// To track maximum text length.
    /// </summary>
    private int maxTextLength;

    /// <summary>
    /// To track if right clicks are raised.
    /// </summary>
    private bool raiseAllClicks;

    /// <summary>
    /// To track if an auto-resize is running.
    /// </summary>
    private bool autoResizing;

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
    private static AutoSizeTextBox[] registeredInstances;

    // Summary:
    // Static constructor.
    static AutoSizeTextBox()
    {
        // The lock is shared by every AutoSizeTextBox, because the instance table below is static.
        instancesLock = new SpinLock();

        // The table starts with 1024 slots. AddInstance grows it by 1024 more each time every slot
        // is taken.
        registeredInstances = new AutoSizeTextBox[1024];

        for (int index = 0; index < registeredInstances.Length; index++)
        {
            registeredInstances[index] = null;
        }
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="text">Text for content.</param>
    /// <param name="size">Maximum text length (zero for none).</param>
    /// <param name="point">Location for instance.</param>
    internal static AutoSizeTextBox Create(IHostContainer password, string text, int size, Point point)
    {
        // Defaults: enabled, shown, notifies the dispatcher, filters right clicks, read only.
        return Create(password, text, size, point, true, true, true, false, true);
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="text">Text for content.</param>
    /// <param name="size">Maximum text length (zero for none).</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="enable_disable">Enable or Disable.</param>
    internal static AutoSizeTextBox Create(IHostContainer password, string text, int size, Point point, bool enable_disable)
    {
        return Create(password, text, size, point, enable_disable, true, true, false, true);
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="text">Text for content.</param>
    /// <param name="size">Maximum text length (zero for none).</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="enable_disable">Enable or Disable.</param>
    /// <param name="show_hide">Show or Hide.</param>
    internal static AutoSizeTextBox Create(IHostContainer password, string text, int size, Point point, bool enable_disable, bool show_hide)
    {
        return Create(password, text, size, point, enable_disable, show_hide, true, false, true);
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="text">Text for content.</param>
    /// <param name="size">Maximum text length (zero for none).</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="enable_disable">Enable or Disable.</param>
    /// <param name="show_hide">Show or Hide.</param>
    /// <param name="add_or_not">Notify or not the parent dispatcher.</param>
    internal static AutoSizeTextBox Create(IHostContainer password, string text, int size, Point point, bool enable_disable, bool show_hide, bool add_or_not)
    {
        return Create(password, text, size, point, enable_disable, show_hide, add_or_not, false, true);
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="text">Text for content.</param>
    /// <param name="size">Maximum text length (zero for none).</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="enable_disable">Enable or Disable.</param>
    /// <param name="show_hide">Show or Hide.</param>
    /// <param name="add_or_not">Notify or not the parent dispatcher.</param>
    /// <param name="raise_or_not">Raise or not right clicks.</param>
    internal static AutoSizeTextBox Create(IHostContainer password, string text, int size, Point point, bool enable_disable, bool show_hide, bool add_or_not, bool raise_or_not)
    {
        return Create(password, text, size, point, enable_disable, show_hide, add_or_not, raise_or_not, true);
    }

    /// <summary>
    /// To create new instance.
    /// </summary>
    /// <param name="password">Parent user interaction layout.</param>
    /// <param name="text">Text for content.</param>
    /// <param name="size">Maximum text length (zero for none).</param>
    /// <param name="point">Location for instance.</param>
    /// <param name="enable_disable">Enable or Disable.</param>
    /// <param name="show_hide">Show or Hide.</param>
    /// <param name="add_or_not">Notify or not the parent dispatcher.</param>
    /// <param name="raise_or_not">Raise or not right clicks.</param>
    /// <param name="read_only">Text read only.</param>
    internal static AutoSizeTextBox Create(IHostContainer password, string text, int size, Point point, bool enable_disable, bool show_hide, bool add_or_not, bool raise_or_not, bool read_only)
    {
        AutoSizeTextBox box = null;

        // A host is required because the new box is attached to it before being returned.
        if (password == null)
        {
            throw new IndexFault();
        }

        // The box is fully built and registered before the host sees it in Attach.
        box = new AutoSizeTextBox(text, size, point, enable_disable, show_hide, add_or_not, raise_or_not, read_only);

        // Attach on the host takes ownership of placing the box. The box itself never attaches
        // children, since its own Attach always throws.
        password.Attach(box);

        return box;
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
    /// To track last known text.
    /// </summary>
    private string lastText = String.Empty;

    /// <summary>
    /// To track last mouse down values.
    /// </summary>
    private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

    // Summary:
    // Constructor.
    private AutoSizeTextBox(string text, int size, Point point, bool enable_disable, bool show_hide, bool add_or_not, bool raise_or_not, bool read_only)
    {
        // A null text is rejected rather than treated as empty, so Text and lastText start from a
        // real string.
        if (text == null)
        {
            throw new IndexFault();
        }

        // Zero means no length cap, and a negative cap is rejected. OnTextChanged only truncates
        // when the cap is greater than zero.
        if (size < 0)
        {
            throw new IndexFault();
        }

        // Layout stays suspended across every property set below. It resumes only once, at the
        // final EndUpdate, when updateDepth returns to zero.
        BeginUpdate();

        notifyDispatcher = add_or_not;

        // The cap must be stored before Text is assigned, because that assignment runs
        // OnTextChanged, which reads it.
        maxTextLength = size;
        
        SetPosition(point);
        
        // A placeholder size of 1 by 1 passes the width and height checks. AutoResize later
        // replaces it with the measured size.
        SetSize(new Size(1, 1));
        
        Font = new Font("Verdana", 8.0f, FontStyle.Regular, GraphicsUnit.Point, 0);

        Margin = new Padding(0);

        SetAllowed(enable_disable);

        SetVisible(show_hide);

        // Setting Text runs OnTextChanged, and that may already truncate it to maxTextLength.
        Text = text;

        ReadOnly = read_only;

        WordWrap = false;

        BackColor = Color.White;

        ForeColor = Color.Black;

        // The base MaxLength is left very large, so that only maxTextLength truncates text.
        MaxLength = short.MaxValue;

        // Multiline must be on for Lines to split the text on line breaks, and AutoResize sizes
        // from Lines.
        Multiline = true;

        ScrollBars = ScrollBars.None;

        // Return and Tab insert characters only when the text is editable. In read-only mode they
        // are left to the form.
        if (read_only == false)
        {
            AcceptsReturn = true;

            AcceptsTab = true;
        }
        else
        {
            AcceptsReturn = false;

            AcceptsTab = false;
        }

        WordWrap = false;

        BorderStyle = BorderStyle.None;

        raiseAllClicks = raise_or_not;

        // Runs after the font, border and text are final, because every one of them feeds the
        // measurement.
        AutoResize();

        EndUpdate();

        // Registration happens last, so the table only ever holds fully built instances.
        AddInstance(this);
    }

    // Summary:
    // To add on instance into instances.
    private static void AddInstance(AutoSizeTextBox instance)
    {
        // Stays zero until the lock has been taken. The catch block uses this to decide whether
        // there is a lock to release.
        int inner_II_loop_lock_level = 0;

        AutoSizeTextBox[] instances = null;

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

            // A full scan is needed because slots may be set to null anywhere, so entries are not
            // packed at the front.
            for (int num_10 = 0; num_10 < registeredInstances.Length; num_10++)
            {
                if (registeredInstances[num_10] == instance) // If instance is already on the instances list...
                {
                    throw new LimitFault(); // Throw...
                }
            }

            // Reuses the first free slot, so the table only grows when every slot is occupied.
            for (int num_11 = 0; num_11 < registeredInstances.Length; num_11++)
            {
                if (registeredInstances[num_11] == null) // Look for first available null place...
                {
                    registeredInstances[num_11] = instance; // On found and...

                    // Every return path inside the try must release the lock itself, since there
                    // is no finally block.
                    instancesLock.duf(inner_II_loop_lock_level); // Unlock...

                    return; // Exit...
                }
            }

            instances = registeredInstances; // Backup current...

            // Worked example: a full table of 1024 becomes 2048, and the new instance goes into
            // slot 1024.
            registeredInstances = new AutoSizeTextBox[instances.Length + 1024]; // Create new using length of current plus 1024...

            for (int num_12 = 0; num_12 < instances.Length; num_12++)
            {
                registeredInstances[num_12] = instances[num_12]; // Copy current into new...

                // Clearing the old array drops its references, so the old array no longer holds
                // any instance alive.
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
            // A non-zero level means the lock was taken before the exception, so it must be
            // released here or every later call would spin.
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
        // Skipping an unchanged size avoids a Resize cycle, which would call OnSizeChanged and
        // then AutoResize again.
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
        // Widths below 1 are rejected. This is why AutoResize always falls back to twice the font
        // size instead of zero.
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
        // The shown field is this control's own requested state. Visible can still read false
        // while the parent is hidden, which is why IsShown and IsVisible are separate methods.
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
        // The allowed field is the requested state, kept apart from Enabled, which also reflects
        // the parent.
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
    // To raise double click.
    protected sealed override void OnDoubleClick(EventArgs e)
    {
        base.OnDoubleClick(e); // Raise event...
    }

    // Summary:
    // To get values from mouse event.
    protected sealed override void OnMouseDown(MouseEventArgs e)
    {
        // Get values...
        lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);

        base.OnMouseDown(e); // Raise event...
    }

    // Summary:
    // To reset values.
    protected sealed override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e); // Raise event...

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
                // filtered, for example a click raised from code.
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

        // The raisingFocus flag stops a nested focus event, raised during the dispatcher call,
        // from notifying the dispatcher a second time.
        if (notifyDispatcher == true && raisingFocus == false)
        {
            raisingFocus = true; // Using to know if the dispatcher is being notified...

            ClickDispatcher.L(this, ref focus_for_UserStruct);

            raisingFocus = false;
        }

        base.OnGotFocus(e); // Raise event...
    }

    // Summary:
    // To refresh.
    protected sealed override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e); // Raise event...

        // Text auto-resize.
        AutoResize();
    }

    // Summary:
    // To refresh.
    protected sealed override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e); // Raise event...

        // Text auto-resize.
        AutoResize();
    }

    // Summary:
    // To get a copy of the lines text (not the real ones, this values are not editable).
    internal string[] GetLines() // To prevent to get the returned value to be assigned into the Lines property.
    {
        string[] copy = null;

        if (Lines == null || Lines.Length == 0) // If Lines property has not valid strings...
        {
            return (new string[] { }); // Return empty valid string...
        }

        copy = new string[Lines.Length]; // Create copy...

        for (int pos = 0; pos < copy.Length; pos++)
        {
            copy[pos] = Lines[pos]; // Copy values...
        }

        return (copy); // Return copy...
    }

    // Summary:
    // To raise OnChange event to user interaction events for textbox content changing.
    protected sealed override void OnTextChanged(EventArgs e)
    {
        string aux_text = String.Empty;

        // Reacts to user typing...

        if (notifyDispatcher == true && Parent != null && dispatcher == null) // If notifying but dispatcher is not already got...
        {
            dispatcher = ClickDispatcher.M(this); // Get dispatcher...
        }

        // A cap of zero skips truncation entirely.
        if (maxTextLength > 0) // If maximum text length is greater than zero...
        {
            // Truncates text...

            if (Text.Length > maxTextLength) // If text is greater than maximum text length...
            {
                // Remove excess...

                aux_text = Text.Substring(0, maxTextLength); // Remove text next to maximum length...

                // Assigning Text below runs this method again. That inner call finds lastText
                // equal and returns, so only this outer call notifies the dispatcher and raises
                // the event.
                if (lastText.CompareTo(aux_text) != 0) // If text is different...
                {
                    lastText = aux_text; // Refresh...

                    Text = aux_text; // Set new text...

                    aux_text = String.Empty; // Free...
                }
                else // Text is the same then...
                {
                    // Restore the truncated text.
                    Text = lastText;

                    aux_text = String.Empty; // Free...

                    return; // To forget it.
                }
            }
            else if (Text.Length <= maxTextLength) // ...else if text length is less or equal to that limit...
            {
                // Equal text returns early, so repeated TextChanged calls with the same content
                // are ignored.
                if (lastText.CompareTo(Text) != 0) // If text is different...
                {
                    // To prevent further entering here.
                    lastText = Text;
                }
                else // Text is the same then...
                {
                    return; // To forget it.
                }
            }
        }
        else if (lastText.CompareTo(Text) != 0) // ...else if text is different...
        {
            lastText = Text; // Refresh...
        }
        else // Text is the same then..
        {
            return; // To forget it.
        }

        // Notify the dispatcher about the change then...

        if (dispatcher != null)
        {
            dispatcher.J3();
        }

        base.OnTextChanged(e); // Raise event...

        if (dispatcher != null)
        {
            ChangeNotifier.C(this);
        }

        // Text auto-resize.
        AutoResize();
    }

    // Summary:
    // To auto-resize.
    private void AutoResize()
    {
        string[] lines = null;

        int wide = 0;

        int high = 0;

        int size_calculated_discounted_border_secure_sure_increments_width = 0;

        int size_calculated_discounted_border_secure_sure_increments_hight = 0;

        int borders_width_height_increments = 0;

        Size size_measured_aux = new Size(0, 0);

        Size max_size = new Size(0, 0);

        int A_ascent_pixel_text_line_increments = 0;

        StringFormat GenericTypographic2 = StringFormat.GenericTypographic;

        SizeF iso88591_measured_chars_FULL_FONT_HEIGHT = new SizeF(0, 0);

        // A guard against re-entry. SetSize raises OnSizeChanged, which calls back into this
        // method.
        if (autoResizing == false) // If not already auto-resizing...
        {
            autoResizing = true; // Lock...

            // Worked example: the border is None here, so the value is 10, and 14 only for
            // Fixed3D.
            borders_width_height_increments = BorderStyle == BorderStyle.Fixed3D ? 14 : 10; // Border increments...

            lines = Lines; // Get text lines...

            if (lines == null || lines.Length == 0) // If there are no text lines...
            {
                // Worked example: an empty box is 20 plus Font.Height high, and (int)8.0 times 2,
                // or 16 pixels, wide.
                size_calculated_discounted_border_secure_sure_increments_hight = borders_width_height_increments << 1; // Twice the border increments...

                // Size at least as font height...
                size_calculated_discounted_border_secure_sure_increments_hight += Font.Height;

                // Size at least as twice the font size...
                size_calculated_discounted_border_secure_sure_increments_width = ((int)Font.Size << 1);

                if (GetSize() != new Size(size_calculated_discounted_border_secure_sure_increments_width, size_calculated_discounted_border_secure_sure_increments_hight)) // If size is different... avoid loop...
                {
                    SetSize(new Size(size_calculated_discounted_border_secure_sure_increments_width, size_calculated_discounted_border_secure_sure_increments_hight)); // Auto-size...
                }

                // The guard must be cleared on this early return as well, or later resizes would
                // be skipped forever.
                autoResizing = false; // Unlock...

                return; // Exit method...
            }

            wide = 0; // TotalWidth...

            high = 0; // TotalHeight...

            Graphics canvas2 = CreateGraphics(); // To measure text...

            try
            {
                // Measured with no bounds, so long lines are never wrapped or clipped during
                // measurement.
                max_size = new Size(Int32.MaxValue, Int32.MaxValue); // Unbounded...

                // The GDI+ measuring path is used only under Mono. Elsewhere TextRenderer, which
                // is GDI based, is used.
                if (ProgramHost.IsMono == true) // If running under Mono...
                {
                    // Set GDI+ anti aliasing...
                    canvas2.TextRenderingHint = TextRenderingHint.AntiAlias;

                    // Set measuring flags...
                    GenericTypographic2.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
                }

                // Get height of a single space line...

                if (ProgramHost.IsMono == true) // If running under Mono, measure with GDI+...
                {
                    A_ascent_pixel_text_line_increments = (int)canvas2.MeasureString(" ", Font, max_size, GenericTypographic2).Height;
                }
                else
                {
                    A_ascent_pixel_text_line_increments = TextRenderer.MeasureText(canvas2, String.Empty + (char)32, Font, max_size, TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding).Height;
                }

                for (int pos = 0; pos < lines.Length; pos++) // Iterate lines...
                {
                    if (lines[pos] != null && lines[pos].Length > 0) // If the line is not null or empty...
                    {
                        // Get measured width and height of that line of text...

                        if (ProgramHost.IsMono == true) // If running under Mono, measure with GDI+...
                        {
                            iso88591_measured_chars_FULL_FONT_HEIGHT = canvas2.MeasureString(lines[pos], Font, max_size, GenericTypographic2);

                            size_measured_aux = new Size((int)iso88591_measured_chars_FULL_FONT_HEIGHT.Width, (int)iso88591_measured_chars_FULL_FONT_HEIGHT.Height);
                        }
                        else
                        {
                            size_measured_aux = TextRenderer.MeasureText(canvas2, lines[pos], Font, max_size, TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                        }

                        // Set width as maximum width on any text line...
                        wide = wide > size_measured_aux.Width ? wide : size_measured_aux.Width;

                        // Add line height...
                        high += A_ascent_pixel_text_line_increments;
                    }
                    else // ...else if the line has no text...
                    {
                        // Add line height...
                        high += A_ascent_pixel_text_line_increments;
                    }
                }
            }
            finally // Release the canvas...
            {
                // Graphics from CreateGraphics must be disposed, even if measuring throws.
                if (canvas2 != null)
                {
                    (canvas2 as IDisposable).Dispose();
                }
            }

            // Set at least twice the font size to prevent zero values...
            if (wide == 0)
            {
                size_calculated_discounted_border_secure_sure_increments_width = (int)Font.Size << 1;
            }
            else
            {
                size_calculated_discounted_border_secure_sure_increments_width = wide;
            }

            // Height is the number of lines times the height of one space line. Border increments
            // are added only in the empty-text case above.
            if (high == 0)
            {
                size_calculated_discounted_border_secure_sure_increments_hight = (int)Font.Size << 1;
            }
            else
            {
                size_calculated_discounted_border_secure_sure_increments_hight = high;
            }

            // Comparing first avoids calling SetSize when nothing changed.
            if (GetSize() != new Size(size_calculated_discounted_border_secure_sure_increments_width, size_calculated_discounted_border_secure_sure_increments_hight)) // If size is different... avoid loop...
            {
                SetSize(new Size(size_calculated_discounted_border_secure_sure_increments_width, size_calculated_discounted_border_secure_sure_increments_hight)); // Auto-size...
            }

            // Cleared only on the path where the guard was set. A re-entrant call leaves it
            // untouched.
            autoResizing = false; // Unlock...
        }
    }

    /// <summary>
    /// To suspend layout.
    /// </summary>
    public void BeginUpdate()
    {
        // Calls nest. Only the first call suspends layout, and only the matching last EndUpdate
        // resumes it.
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

        // More EndUpdate calls than BeginUpdate calls throw. The count is left at the negative
        // value.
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
    /// To set BackColor property.
    /// </summary>
    /// <param name="color">System.Drawing.Color to set.</param>
    public void SetBackColor(System.Drawing.Color color)
    {
        if (BackColor != color) // If color is different...
        {
            BackColor = color;

            // To redraw if visible...
            if (shown && IsVisible())
            {
                Invalidate();
            }
        }
    }

    /// <summary>
    /// To set ForeColor property.
    /// </summary>
    /// <param name="color">System.Drawing.Color to set.</param>
    public void SetForeColor(System.Drawing.Color color)
    {
        if (ForeColor != color) // If color is different...
        {
            ForeColor = color;

            // To redraw if visible...
            if (shown && IsVisible())
            {
                Invalidate();
            }
        }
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
        // Calls nest, and only the first one swaps in the blank cursor.
        cursorLockDepth++;

        if (cursorLockDepth == 1)
        {
            // Saves the real cursor, to be put back by the matching last PopCursor.
            savedCursor = currentCursor;

            currentCursor = ProgramHost.BlankCursor;

            // Reading Handle creates the window handle if it does not exist yet.
            if (Handle != IntPtr.Zero)
            {
                // Passes message number 32, the same one handled in WndProc.
                NativeMethods.SendMessageSafe(Handle, 32, Handle, (IntPtr)1);
            }
        }
    }

    // Summary:
    // To unlock cursor changes.
    public void PopCursor()
    {
        cursorLockDepth--;

        // Unbalanced calls throw, and the count is left negative.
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
        // While blanked, callers see the saved cursor, never the blank one.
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

        // The blank cursor is reserved for PushCursor. Accepting it here would break GetCursor.
        if (cursor == ProgramHost.BlankCursor)
        {
            throw new IndexFault();
        }

        // While blanked, the new cursor is only saved and takes effect at the last PopCursor.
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
            // The currentCursor field is applied before the base handler processes message 32, so
            // the base handler uses the cursor this control chose.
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
