/*
 * Draws a text-only button straight onto a host control instead of being a control itself, and
 * sizes the button from its measured label. Factory methods build an instance with exactly one of
 * two callback kinds and hand it to the host. The constructor validates its input, measures the
 * text, works out the text offsets and adds the button to a static registry. Setters update state,
 * set isDirty and ask the host for a refresh through IKeyHandler.J1, except during construction or
 * inside a BeginUpdate/EndUpdate batch. Mouse, activation and shortcut paths all run one shared
 * callback sequence.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Implements IHostContainer so a host can handle it like its other hosted items. Its AttachToHost
/// always throws, so a TextButton never holds children.
/// </summary>
internal sealed class TextButton : IHostContainer
{
    /// <summary>
    /// Sets up the shared registry with 1024 empty slots. Register grows it by another 1024 slots
    /// whenever every slot is taken.
    /// </summary>
    static TextButton()
    {
        TextButton.registryLock = new SpinLock();
        TextButton.registry = new TextButton[1024];
        for (int i = 0; i < TextButton.registry.Length; i++)
        {
            TextButton.registry[i] = null;
        }
    }

    /// <summary>
    /// Creates a button whose handler receives the button itself. It starts enabled and visible.
    /// </summary>
    internal static TextButton CreateWithClick(IHostContainer adRef, string objectLabel, TextButton.ButtonClickHandler callBack, Point position, bool graphicText, Size size)
    {
        return TextButton.CreateWithClickOptions(adRef, objectLabel, callBack, position, graphicText, size, true, true);
    }

    /// <summary>
    /// Same as CreateWithClick, except the caller chooses the starting enabled state. Visibility is
    /// always true.
    /// </summary>
    internal static TextButton CreateWithClickEnabled(IHostContainer adRef, string objectLabel, TextButton.ButtonClickHandler callBack, Point position, bool graphicText, Size size, bool enabled)
    {
        return TextButton.CreateWithClickOptions(adRef, objectLabel, callBack, position, graphicText, size, enabled, true);
    }

    /// <summary>
    /// Construction finishes before adRef.AttachToHost is called, including validation, measuring
    /// and registration, so the host receives a fully laid-out button. Passing null as the action
    /// callback satisfies the constructor's rule that exactly one callback is set.
    /// </summary>
    internal static TextButton CreateWithClickOptions(IHostContainer adRef, string objectLabel, TextButton.ButtonClickHandler callBack, Point position, bool graphicText, Size size, bool enabled, bool visible)
    {
        TextButton result = null;
        result = new TextButton(adRef, objectLabel, callBack, null, position, graphicText, size, enabled, visible);
        adRef.AttachToHost(result);
        return result;
    }

    /// <summary>
    /// Creates a button with a parameterless callback that starts enabled and visible. Otherwise it
    /// matches CreateWithClick.
    /// </summary>
    internal static TextButton CreateWithAction(IHostContainer adRef, string objectLabel, TextButton.ActionHandler callBack, Point position, bool graphicText, Size size)
    {
        return TextButton.CreateWithActionOptions(adRef, objectLabel, callBack, position, graphicText, size, true, true);
    }

    /// <summary>
    /// Same as CreateWithAction, except the caller chooses the starting enabled state. Visibility
    /// is always true.
    /// </summary>
    internal static TextButton CreateWithActionEnabled(IHostContainer adRef, string objectLabel, TextButton.ActionHandler callBack, Point position, bool graphicText, Size size, bool enabled)
    {
        return TextButton.CreateWithActionOptions(adRef, objectLabel, callBack, position, graphicText, size, enabled, true);
    }

    /// <summary>
    /// Mirror of CreateWithClickOptions. The callback goes in the second slot and null in the
    /// first, so the exactly-one-callback check passes.
    /// </summary>
    internal static TextButton CreateWithActionOptions(IHostContainer adRef, string objectLabel, TextButton.ActionHandler callBack, Point position, bool graphicText, Size size, bool enabled, bool visible)
    {
        TextButton result = null;
        result = new TextButton(adRef, objectLabel, null, callBack, position, graphicText, size, enabled, visible);
        adRef.AttachToHost(result);
        return result;
    }

    /// <summary>
    /// Validates the arguments, stores the callbacks and font, and measures the label according to
    /// the sizing mode chosen by the zero fields of size. It then computes the text offsets,
    /// applies the enabled and visible states, registers the button and only then clears
    /// isInitializing.
    /// </summary>
    private TextButton(IHostContainer adRef, string objectLabel, TextButton.ButtonClickHandler callBack, TextButton.ActionHandler callBack2, Point position, bool graphicText, Size size, bool enabled, bool visible)
    {
        // This StringFormat is used only by the Mono measuring calls below. Each sizing mode sets
        // its own FormatFlags on it before measuring.
        StringFormat stringFormat = StringFormat.GenericTypographic;
        SizeF sizeF = default(SizeF);
        // Each check raises IndexFault before any field is written: a null label, a 0x0 size, a
        // null host, a host without IKeyHandler, and either no callback or two callbacks.
        if (objectLabel == null)
        {
            throw new IndexFault();
        }

        if (size.Height == 0 && size.Width == 0)
        {
            throw new IndexFault();
        }

        if (adRef == null)
        {
            throw new IndexFault();
        }

        // Every refresh request casts hostControl to IKeyHandler, so this is required up front.
        // The later cast of adRef to Control also requires the host to be a Control; if it is not,
        // that cast raises InvalidCastException.
        if (!(adRef is IKeyHandler))
        {
            throw new IndexFault();
        }

        if (callBack == null && callBack2 == null)
        {
            throw new IndexFault();
        }

        // With both callbacks rejected, every click path can assume that when clickHandler is
        // null, actionHandler is set.
        if (callBack != null && callBack2 != null)
        {
            throw new IndexFault();
        }

        // Opens an update batch around setup. Together with isInitializing being true, this means
        // the SetEnabled/SetVisible calls and the closing EndUpdate never call the host while the
        // object is half built.
        BeginUpdate();
        clickHandler = callBack;
        actionHandler = callBack2;
        isGraphic = graphicText;
        // On Mono the label is drawn with Graphics.DrawString and needs brushes, so both are
        // fetched from BrushCache now; a null brush raises LimitFault. On other runtimes
        // TextRenderer takes Color values directly and the brushes stay null.
        if (ProgramHost.IsMono)
        {
            textBrush = BrushCache.GetBrush(textColor);
            if (textBrush == null)
            {
                throw new LimitFault();
            }

            disabledBrush = BrushCache.GetBrush(disabledColor);
            if (disabledBrush == null)
            {
                throw new LimitFault();
            }
        }

        location = position;
        text = objectLabel;
        hostControl = (Control)adRef;
        // Uses the field defaults: Verdana, 8 points, and the default FontStyle, which is Regular.
        // SetFont later hands this font back to FontCache before fetching a new one.
        font = FontCache.GetFont(fontName, fontSize, fontStyle);
        // A Height of 0 selects auto-height: the caller's width is kept, the text wraps to it, and
        // the button height becomes the measured text height. The autoHeight and autoWidth flags
        // are stored so SetFont and SetText can later remeasure in the same mode.
        if (size.Height == 0)
        {
            autoHeight = true;
            autoWidth = false;
            buttonSize.Width = size.Width;
            using (Graphics graphics = hostControl.CreateGraphics())
            {
                if (ProgramHost.IsMono)
                {
                    // Anti-aliasing plus NoClip matches how DrawLabel renders multi-line text on
                    // Mono. This keeps measured and drawn line breaks consistent.
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip);
                }

                // An empty label is measured as a single space, so an auto-sized button still gets
                // one line of height instead of collapsing.
                if (text != string.Empty)
                {
                    if (ProgramHost.IsMono)
                    {
                        // The width limit is the button width and the height limit is
                        // int.MaxValue, so long labels wrap into as many lines as they need.
                        sizeF = graphics.MeasureString(text, font, new Size(buttonSize.Width, int.MaxValue), stringFormat);
                        textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        // MeasureString returns a fractional height, which is truncated and then
                        // rounded up to whole font lines. For example, with font.Height 13 a
                        // measured 30 gives 30 % 13 = 4, so the height becomes (30 / 13 + 1) * 13
                        // = 39; an exact 26 stays 26.
                        textSize.Height = ((textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height + 1) * font.Height) : textSize.Height);
                    }
                    else
                    {
                        // The GDI path wraps words at the same width, with external leading and no
                        // padding. DrawLabel uses the same flags, so measured and drawn text
                        // agree.
                        textSize = TextRenderer.MeasureText(graphics, text, font, new Size(buttonSize.Width, int.MaxValue), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }

                    buttonSize.Height = textSize.Height;
                }
                else
                {
                    if (ProgramHost.IsMono)
                    {
                        // Same measurement as above, but for the single space used in place of an
                        // empty label.
                        sizeF = graphics.MeasureString(" ", font, new Size(buttonSize.Width, int.MaxValue), stringFormat);
                        textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        textSize.Height = ((textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height + 1) * font.Height) : textSize.Height);
                    }
                    else
                    {
                        textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(buttonSize.Width, int.MaxValue), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }

                    buttonSize.Height = textSize.Height;
                }
            }

            // In auto-height mode a graphic-style button is never shorter than 21 pixels. For
            // example, a single 13-pixel line becomes a 21-pixel box, and the vertical offset is
            // then computed against that taller box.
            if (isGraphic && buttonSize.Height < 21)
            {
                buttonSize.Height = 21;
            }
        }
        else
        {
            // A Width of 0 with a non-zero Height selects auto-width: the height stays fixed and
            // the button width becomes the measured text width.
            if (size.Width == 0)
            {
                autoHeight = false;
                autoWidth = true;
                buttonSize.Height = size.Height;
                using (Graphics graphics2 = hostControl.CreateGraphics())
                {
                    if (ProgramHost.IsMono)
                    {
                        graphics2.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        // NoWrap keeps the Mono measurement on one line, so the width reflects the
                        // whole label rather than a wrapped column.
                        stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
                    }

                    if (text != string.Empty)
                    {
                        if (ProgramHost.IsMono)
                        {
                            // The width is unlimited and the height is the fixed button height, so
                            // the text is measured at its natural single-line width.
                            sizeF = graphics2.MeasureString(text, font, new Size(int.MaxValue, buttonSize.Height), stringFormat);
                            textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            textSize.Height = ((textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height + 1) * font.Height) : textSize.Height);
                        }
                        else
                        {
                            // The available width is int.MaxValue, so WordBreak has no narrower
                            // width to wrap against here.
                            textSize = TextRenderer.MeasureText(graphics2, text, font, new Size(int.MaxValue, buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }

                        buttonSize.Width = textSize.Width;
                    }
                    else
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics2.MeasureString(" ", font, new Size(int.MaxValue, buttonSize.Height), stringFormat);
                            textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            textSize.Height = ((textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height + 1) * font.Height) : textSize.Height);
                        }
                        else
                        {
                            textSize = TextRenderer.MeasureText(graphics2, " ", font, new Size(int.MaxValue, buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }

                        buttonSize.Width = textSize.Width;
                    }
                }
            }
            else
            {
                // Fixed size: the given size is used as is. The text is measured only to place it,
                // and text bigger than the box gets negative offsets below.
                autoHeight = false;
                autoWidth = false;
                buttonSize = size;
                using (Graphics graphics3 = hostControl.CreateGraphics())
                {
                    if (ProgramHost.IsMono)
                    {
                        graphics3.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
                    }

                    if (text != string.Empty)
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics3.MeasureString(text, font, new Size(int.MaxValue, buttonSize.Height), stringFormat);
                            textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            textSize.Height = ((textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height + 1) * font.Height) : textSize.Height);
                        }
                        else
                        {
                            textSize = TextRenderer.MeasureText(graphics3, text, font, new Size(int.MaxValue, buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }
                    }
                    else if (ProgramHost.IsMono)
                    {
                        sizeF = graphics3.MeasureString(" ", font, new Size(int.MaxValue, buttonSize.Height), stringFormat);
                        textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        textSize.Height = ((textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height + 1) * font.Height) : textSize.Height);
                    }
                    else
                    {
                        textSize = TextRenderer.MeasureText(graphics3, " ", font, new Size(int.MaxValue, buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }
                }
            }
        }

        // Vertical offset: 0 is top, 1 is middle, anything else is bottom. For middle, the slack
        // is halved with >> 1, which applies after the subtraction. A box of 21 and text of 13
        // gives (21 - 13) >> 1 = 4. Text of 30 in a box of 21 gives -((30 - 21) >> 1) = -4, so
        // overflowing text starts above the box and stays centred on it.
        if (verticalAlignment == 0)
        {
            textOffsetY = 0;
        }
        else if (verticalAlignment == 1)
        {
            if (buttonSize.Height >= textSize.Height)
            {
                textOffsetY = buttonSize.Height - textSize.Height >> 1;
            }
            else
            {
                textOffsetY = -(textSize.Height - buttonSize.Height >> 1);
            }
        }
        else if (buttonSize.Height >= textSize.Height)
        {
            textOffsetY = buttonSize.Height - textSize.Height;
        }
        else
        {
            textOffsetY = -(textSize.Height - buttonSize.Height);
        }

        // Horizontal offset uses the same rule on widths: 0 is left, 1 is centre, anything else is
        // right. A 100-wide box with 61-wide text gives 19 for centre and 39 for right.
        if (horizontalAlignment == 0)
        {
            textOffsetX = 0;
        }
        else if (horizontalAlignment == 1)
        {
            if (buttonSize.Width >= textSize.Width)
            {
                textOffsetX = buttonSize.Width - textSize.Width >> 1;
            }
            else
            {
                textOffsetX = -(textSize.Width - buttonSize.Width >> 1);
            }
        }
        else if (buttonSize.Width >= textSize.Width)
        {
            textOffsetX = buttonSize.Width - textSize.Width;
        }
        else
        {
            textOffsetX = -(textSize.Width - buttonSize.Width);
        }

        // Both states default to true, so passing true does nothing. Passing false flips the state
        // and sets isDirty, but inside the batch and during initialization no host call is made.
        SetEnabled(enabled);
        SetVisible(visible);
        // Closes the batch opened above. isInitializing is still true, so even with isDirty set no
        // refresh is requested here.
        EndUpdate();
        // Registration comes after every check and measurement has succeeded. If the constructor
        // throws earlier, nothing has been added to the registry.
        Register(this);
        // From this point on, setters and EndUpdate are allowed to call back into the host.
        isInitializing = false;
    }

    /// <summary>
    /// Puts a button into the first empty slot of the shared registry while holding registryLock.
    /// If no slot is free, it grows the array first. A null item raises IndexFault before the lock
    /// is taken.
    /// </summary>
    private static void Register(TextButton item)
    {
        int token = 0;
        TextButton[] array = null;
        if (item == null)
        {
            throw new IndexFault();
        }

        try
        {
            // The acquire call is repeated until it leaves token non-zero. That same token is
            // passed to every release below, and the catch only releases when it was obtained.
            do
            {
                TextButton.registryLock.due(ref token);
            }
            while (token == 0);
            // Adding a button that is already registered raises LimitFault inside the try. The
            // catch below then only releases the lock, so a duplicate leaves the registry as it
            // was.
            for (int i = 0; i < TextButton.registry.Length; i++)
            {
                if (TextButton.registry[i] == item)
                {
                    throw new LimitFault();
                }
            }

            // Takes the first null slot anywhere in the array, so empty slots are reused before
            // the array is ever grown.
            for (int j = 0; j < TextButton.registry.Length; j++)
            {
                if (TextButton.registry[j] == null)
                {
                    TextButton.registry[j] = item;
                    TextButton.registryLock.duf(token);
                    return;
                }
            }

            // When every slot is full, the entries are copied into an array 1024 slots longer and
            // the old array is cleared. The item goes into the first new slot: a full 1024-slot
            // registry becomes 2048 slots with the item at index 1024.
            array = TextButton.registry;
            TextButton.registry = new TextButton[array.Length + 1024];
            for (int k = 0; k < array.Length; k++)
            {
                TextButton.registry[k] = array[k];
                array[k] = null;
            }

            TextButton.registry[array.Length] = item;
            for (int l = array.Length + 1; l < TextButton.registry.Length; l++)
            {
                TextButton.registry[l] = null;
            }

            array = null;
            TextButton.registryLock.duf(token);
        }
        catch (Exception)
        {
            if (token != 0)
            {
                TextButton.registryLock.duf(token);
            }
        }
    }

    public Point GetLocation()
    {
        return this.location;
    }

    public Control GetHostControl()
    {
        return this.hostControl;
    }

    public Size GetSize()
    {
        return this.buttonSize;
    }

    /// <summary>
    /// Only the position changes. Text offsets are relative to location, so nothing is remeasured.
    /// The host call passes true, as size changes do. Inside a batch, the later EndUpdate refresh
    /// passes false instead.
    /// </summary>
    public void SetLocation(Point position)
    {
        this.location = position;
        this.isDirty = true;
        if (!this.isInitializing && this.updateDepth == 0)
        {
            ((IKeyHandler)this.hostControl).J1(this, true);
        }
    }

    /// <summary>
    /// Repeats the constructor's sizing logic. A zero height or width switches to auto-height or
    /// auto-width and is replaced by the measured value, a non-zero pair keeps the box fixed, and
    /// both offsets are recomputed. Any size with Height 0 takes the auto-height path, whatever its
    /// Width, including 0.
    /// </summary>
    public void SetSize(Size size)
    {
        StringFormat stringFormat = StringFormat.GenericTypographic;
        SizeF sizeF = default(SizeF);
        // Stored first so the caller's width, height or both are in place before the chosen path
        // measures against them.
        this.buttonSize = size;
        if (size.Height == 0)
        {
            this.autoHeight = true;
            this.autoWidth = false;
            this.buttonSize.Width = size.Width;
            using (Graphics graphics = this.hostControl.CreateGraphics())
            {
                if (ProgramHost.IsMono)
                {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip);
                }

                if (this.text != string.Empty)
                {
                    if (ProgramHost.IsMono)
                    {
                        sizeF = graphics.MeasureString(this.text, this.font, new Size(this.buttonSize.Width, int.MaxValue), stringFormat);
                        this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                    }
                    else
                    {
                        this.textSize = TextRenderer.MeasureText(graphics, this.text, this.font, new Size(this.buttonSize.Width, int.MaxValue), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }

                    this.buttonSize.Height = this.textSize.Height;
                }
                else
                {
                    if (ProgramHost.IsMono)
                    {
                        sizeF = graphics.MeasureString(" ", this.font, new Size(this.buttonSize.Width, int.MaxValue), stringFormat);
                        this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                    }
                    else
                    {
                        this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new Size(this.buttonSize.Width, int.MaxValue), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }

                    this.buttonSize.Height = this.textSize.Height;
                }
            }

            // Same 21-pixel minimum as in the constructor for graphic buttons in auto-height mode.
            if (this.isGraphic && this.buttonSize.Height < 21)
            {
                this.buttonSize.Height = 21;
            }
        }
        else
        {
            // Auto-width: keeps the new height and replaces the width with the single-line text
            // width.
            if (size.Width == 0)
            {
                this.autoHeight = false;
                this.autoWidth = true;
                this.buttonSize.Height = size.Height;
                using (Graphics graphics2 = this.hostControl.CreateGraphics())
                {
                    if (ProgramHost.IsMono)
                    {
                        graphics2.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
                    }

                    if (this.text != string.Empty)
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics2.MeasureString(this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                            this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                        }
                        else
                        {
                            this.textSize = TextRenderer.MeasureText(graphics2, this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }

                        this.buttonSize.Width = this.textSize.Width;
                    }
                    else
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics2.MeasureString(" ", this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                            this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                        }
                        else
                        {
                            this.textSize = TextRenderer.MeasureText(graphics2, " ", this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }

                        this.buttonSize.Width = this.textSize.Width;
                    }
                }
            }
            else
            {
                // Fixed mode: the text is only measured so the offsets below can place it inside,
                // or overflowing, the given box.
                this.autoHeight = false;
                this.autoWidth = false;
                this.buttonSize = size;
                using (Graphics graphics3 = this.hostControl.CreateGraphics())
                {
                    if (ProgramHost.IsMono)
                    {
                        graphics3.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
                    }

                    if (this.text != string.Empty)
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics3.MeasureString(this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                            this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                        }
                        else
                        {
                            this.textSize = TextRenderer.MeasureText(graphics3, this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }
                    }
                    else if (ProgramHost.IsMono)
                    {
                        sizeF = graphics3.MeasureString(" ", this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                        this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                    }
                    else
                    {
                        this.textSize = TextRenderer.MeasureText(graphics3, " ", this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }
                }
            }
        }

        if (this.verticalAlignment == 0)
        {
            this.textOffsetY = 0;
        }
        else if (this.verticalAlignment == 1)
        {
            if (this.buttonSize.Height >= this.textSize.Height)
            {
                this.textOffsetY = this.buttonSize.Height - this.textSize.Height >> 1;
            }
            else
            {
                this.textOffsetY = -(this.textSize.Height - this.buttonSize.Height >> 1);
            }
        }
        else if (this.buttonSize.Height >= this.textSize.Height)
        {
            this.textOffsetY = this.buttonSize.Height - this.textSize.Height;
        }
        else
        {
            this.textOffsetY = -(this.textSize.Height - this.buttonSize.Height);
        }

        if (this.horizontalAlignment == 0)
        {
            this.textOffsetX = 0;
        }
        else if (this.horizontalAlignment == 1)
        {
            if (this.buttonSize.Width >= this.textSize.Width)
            {
                this.textOffsetX = this.buttonSize.Width - this.textSize.Width >> 1;
            }
            else
            {
                this.textOffsetX = -(this.textSize.Width - this.buttonSize.Width >> 1);
            }
        }
        else if (this.buttonSize.Width >= this.textSize.Width)
        {
            this.textOffsetX = this.buttonSize.Width - this.textSize.Width;
        }
        else
        {
            this.textOffsetX = -(this.textSize.Width - this.buttonSize.Width);
        }

        // The host call passes true here, as in SetLocation, SetWidth and SetHeight. Setters that
        // only change appearance pass false.
        this.isDirty = true;
        if (!this.isInitializing && this.updateDepth == 0)
        {
            ((IKeyHandler)this.hostControl).J1(this, true);
        }
    }

    /// <summary>
    /// Changes only the width; a value below 1 raises IndexFault. Text size, offsets and auto-size
    /// flags are not touched, so centred or right-aligned text keeps its old offset until SetSize,
    /// SetFont, SetText or SetHorizontalAlignment recomputes it.
    /// </summary>
    public void SetWidth(int width)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }

        this.buttonSize = new Size(width, this.buttonSize.Height);
        this.isDirty = true;
        if (!this.isInitializing && this.updateDepth == 0)
        {
            ((IKeyHandler)this.hostControl).J1(this, true);
        }
    }

    /// <summary>
    /// Changes only the height; a value below 1 raises IndexFault. As with SetWidth, the vertical
    /// offset stays as it was until a call that recomputes offsets runs.
    /// </summary>
    public void SetHeight(int height)
    {
        if (height < 1)
        {
            throw new IndexFault();
        }

        this.buttonSize = new Size(this.buttonSize.Width, height);
        this.isDirty = true;
        if (!this.isInitializing && this.updateDepth == 0)
        {
            ((IKeyHandler)this.hostControl).J1(this, true);
        }
    }

    public int GetWidth()
    {
        return this.buttonSize.Width;
    }

    public int GetHeight()
    {
        return this.buttonSize.Height;
    }

    public bool IsVisible()
    {
        return this.visibleState;
    }

    /// <summary>
    /// Only an actual change sets isDirty and asks for a refresh, so calling Show on a visible
    /// button does nothing.
    /// </summary>
    public void Show()
    {
        if (!this.visibleState)
        {
            this.visibleState = true;
            this.isDirty = true;
            if (!this.isInitializing && this.updateDepth == 0)
            {
                ((IKeyHandler)this.hostControl).J1(this, false);
            }
        }
    }

    /// <summary>
    /// Only an actual change sets isDirty and asks for a refresh, so calling Hide on a hidden
    /// button does nothing.
    /// </summary>
    public void Hide()
    {
        if (this.visibleState)
        {
            this.visibleState = false;
            this.isDirty = true;
            if (!this.isInitializing && this.updateDepth == 0)
            {
                ((IKeyHandler)this.hostControl).J1(this, false);
            }
        }
    }

    /// <summary>
    /// Delegates to Show or Hide, so it follows the same dirty-marking and refresh rules.
    /// </summary>
    public void ToggleVisible()
    {
        if (!this.visibleState)
        {
            this.Show();
        }
        else
        {
            this.Hide();
        }
    }

    /// <summary>
    /// Goes through Show or Hide, so a call that does not change the state has no effect.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (visible)
        {
            this.Show();
        }
        else
        {
            this.Hide();
        }
    }

    /// <summary>
    /// Asks the hosting control each time rather than caching the answer. The button's own enabled
    /// and visible flags are separate from the host's, and the click paths check both.
    /// </summary>
    public bool IsHostEnabled()
    {
        return ((IHostContainer)this.hostControl).IsHostEnabled();
    }

    public bool IsHostVisible()
    {
        return ((IHostContainer)this.hostControl).IsHostVisible();
    }

    public bool IsEnabled()
    {
        return this.enabledState;
    }

    /// <summary>
    /// A refresh is requested only when the state actually changes from disabled to enabled.
    /// </summary>
    public void Enable()
    {
        if (!this.enabledState)
        {
            this.enabledState = true;
            this.isDirty = true;
            if (!this.isInitializing && this.updateDepth == 0)
            {
                ((IKeyHandler)this.hostControl).J1(this, false);
            }
        }
    }

    /// <summary>
    /// A refresh is requested only when the state actually changes from enabled to disabled.
    /// </summary>
    public void Disable()
    {
        if (this.enabledState)
        {
            this.enabledState = false;
            this.isDirty = true;
            if (!this.isInitializing && this.updateDepth == 0)
            {
                ((IKeyHandler)this.hostControl).J1(this, false);
            }
        }
    }

    /// <summary>
    /// Delegates to Enable or Disable, so it follows their change-only behaviour.
    /// </summary>
    public void ToggleEnabled()
    {
        if (!this.enabledState)
        {
            this.Enable();
        }
        else
        {
            this.Disable();
        }
    }

    /// <summary>
    /// Goes through Enable or Disable, so passing the current state has no effect.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        if (enabled)
        {
            this.Enable();
        }
        else
        {
            this.Disable();
        }
    }

    /// <summary>
    /// Replaces the cached font and remeasures the text using the sizing mode remembered from the
    /// constructor or the last SetSize. A fixed-size button keeps its box and only gets new
    /// offsets; an auto-sized one also changes its height or width.
    /// </summary>
    internal void SetFont(string newFontName, float labelFontSize, FontStyle labelFontStyle)
    {
        StringFormat stringFormat = StringFormat.GenericTypographic;
        SizeF sizeF = default(SizeF);
        // Raises IndexFault for a null or empty name or a size under 5 points. It also raises
        // IndexFault for any style that is not exactly one of Bold, Italic, Regular, Strikeout or
        // Underline, so a combination such as Bold | Italic is refused.
        if (newFontName == null || newFontName == string.Empty)
        {
            throw new IndexFault();
        }

        if (labelFontSize < 5f)
        {
            throw new IndexFault();
        }

        if (labelFontStyle != FontStyle.Bold && labelFontStyle != FontStyle.Italic && labelFontStyle != FontStyle.Regular && labelFontStyle != FontStyle.Strikeout && labelFontStyle != FontStyle.Underline)
        {
            throw new IndexFault();
        }

        // If name, size and style all match the current settings, it returns before releasing
        // anything, so the cached font is not dropped and fetched again.
        if (this.fontName.CompareTo(newFontName) == 0 && this.fontSize == labelFontSize && this.fontStyle == labelFontStyle)
        {
            return;
        }

        this.fontName = newFontName;
        this.fontSize = labelFontSize;
        this.fontStyle = labelFontStyle;
        // Each GetFont is paired with one ReleaseFont when the font is replaced. The old font is
        // returned before the new one is taken.
        FontCache.ReleaseFont(this.font);
        this.font = FontCache.GetFont(this.fontName, this.fontSize, this.fontStyle);
        // autoHeight is checked first. No path sets both flags, because the constructor and
        // SetSize clear one whenever they set the other.
        if (this.autoHeight)
        {
            using (Graphics graphics = this.hostControl.CreateGraphics())
            {
                if (ProgramHost.IsMono)
                {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip);
                }

                if (this.text != string.Empty)
                {
                    if (ProgramHost.IsMono)
                    {
                        sizeF = graphics.MeasureString(this.text, this.font, new Size(this.buttonSize.Width, int.MaxValue), stringFormat);
                        this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                    }
                    else
                    {
                        this.textSize = TextRenderer.MeasureText(graphics, this.text, this.font, new Size(this.buttonSize.Width, int.MaxValue), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }

                    this.buttonSize.Height = this.textSize.Height;
                }
                else
                {
                    if (ProgramHost.IsMono)
                    {
                        sizeF = graphics.MeasureString(" ", this.font, new Size(this.buttonSize.Width, int.MaxValue), stringFormat);
                        this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                    }
                    else
                    {
                        this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new Size(this.buttonSize.Width, int.MaxValue), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }

                    this.buttonSize.Height = this.textSize.Height;
                }
            }

            if (this.isGraphic && this.buttonSize.Height < 21)
            {
                this.buttonSize.Height = 21;
            }
        }
        else if (this.autoWidth)
        {
            // Auto-width: recomputes the single-line width with the new font and keeps the height.
            using (Graphics graphics2 = this.hostControl.CreateGraphics())
            {
                if (ProgramHost.IsMono)
                {
                    graphics2.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
                }

                if (this.text != string.Empty)
                {
                    if (ProgramHost.IsMono)
                    {
                        sizeF = graphics2.MeasureString(this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                        this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                    }
                    else
                    {
                        this.textSize = TextRenderer.MeasureText(graphics2, this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }

                    this.buttonSize.Width = this.textSize.Width;
                }
                else
                {
                    if (ProgramHost.IsMono)
                    {
                        sizeF = graphics2.MeasureString(" ", this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                        this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                    }
                    else
                    {
                        this.textSize = TextRenderer.MeasureText(graphics2, " ", this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }

                    this.buttonSize.Width = this.textSize.Width;
                }
            }
        }
        else
        {
            // Fixed size: only textSize changes, and the offsets below adapt to it.
            using (Graphics graphics3 = this.hostControl.CreateGraphics())
            {
                if (ProgramHost.IsMono)
                {
                    graphics3.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
                }

                if (this.text != string.Empty)
                {
                    if (ProgramHost.IsMono)
                    {
                        sizeF = graphics3.MeasureString(this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                        this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                    }
                    else
                    {
                        this.textSize = TextRenderer.MeasureText(graphics3, this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }
                }
                else if (ProgramHost.IsMono)
                {
                    sizeF = graphics3.MeasureString(" ", this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                    this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                    this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                }
                else
                {
                    this.textSize = TextRenderer.MeasureText(graphics3, " ", this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                }
            }
        }

        if (this.verticalAlignment == 0)
        {
            this.textOffsetY = 0;
        }
        else if (this.verticalAlignment == 1)
        {
            if (this.buttonSize.Height >= this.textSize.Height)
            {
                this.textOffsetY = this.buttonSize.Height - this.textSize.Height >> 1;
            }
            else
            {
                this.textOffsetY = -(this.textSize.Height - this.buttonSize.Height >> 1);
            }
        }
        else if (this.buttonSize.Height >= this.textSize.Height)
        {
            this.textOffsetY = this.buttonSize.Height - this.textSize.Height;
        }
        else
        {
            this.textOffsetY = -(this.textSize.Height - this.buttonSize.Height);
        }

        if (this.horizontalAlignment == 0)
        {
            this.textOffsetX = 0;
        }
        else if (this.horizontalAlignment == 1)
        {
            if (this.buttonSize.Width >= this.textSize.Width)
            {
                this.textOffsetX = this.buttonSize.Width - this.textSize.Width >> 1;
            }
            else
            {
                this.textOffsetX = -(this.textSize.Width - this.buttonSize.Width >> 1);
            }
        }
        else if (this.buttonSize.Width >= this.textSize.Width)
        {
            this.textOffsetX = this.buttonSize.Width - this.textSize.Width;
        }
        else
        {
            this.textOffsetX = -(this.textSize.Width - this.buttonSize.Width);
        }

        // Requests a refresh with false, even when an auto-size path has just changed buttonSize.
        this.isDirty = true;
        if (!this.isInitializing && this.updateDepth == 0)
        {
            ((IKeyHandler)this.hostControl).J1(this, false);
        }
    }

    internal string GetText()
    {
        return this.text;
    }

    /// <summary>
    /// A null label raises IndexFault, and a label equal to the current one returns without
    /// remeasuring or refreshing. Otherwise the new text is measured in the remembered sizing mode,
    /// both offsets are recomputed and a refresh is requested.
    /// </summary>
    internal void SetText(string newLabel)
    {
        StringFormat stringFormat = StringFormat.GenericTypographic;
        SizeF sizeF = default(SizeF);
        if (newLabel == null)
        {
            throw new IndexFault();
        }

        if (this.text != newLabel && this.text.CompareTo(newLabel) != 0)
        {
            this.text = newLabel;
            // Auto-height: rewraps the new text within the current width and takes the resulting
            // height, with the 21-pixel minimum for graphic buttons.
            if (this.autoHeight)
            {
                using (Graphics graphics = this.hostControl.CreateGraphics())
                {
                    if (ProgramHost.IsMono)
                    {
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip);
                    }

                    if (this.text != string.Empty)
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics.MeasureString(this.text, this.font, new Size(this.buttonSize.Width, int.MaxValue), stringFormat);
                            this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                        }
                        else
                        {
                            this.textSize = TextRenderer.MeasureText(graphics, this.text, this.font, new Size(this.buttonSize.Width, int.MaxValue), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }

                        this.buttonSize.Height = this.textSize.Height;
                    }
                    else
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics.MeasureString(" ", this.font, new Size(this.buttonSize.Width, int.MaxValue), stringFormat);
                            this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                        }
                        else
                        {
                            this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new Size(this.buttonSize.Width, int.MaxValue), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }

                        this.buttonSize.Height = this.textSize.Height;
                    }
                }

                if (this.isGraphic && this.buttonSize.Height < 21)
                {
                    this.buttonSize.Height = 21;
                }
            }
            else if (this.autoWidth)
            {
                // Auto-width: the button width follows the new label's single-line width.
                using (Graphics graphics2 = this.hostControl.CreateGraphics())
                {
                    if (ProgramHost.IsMono)
                    {
                        graphics2.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
                    }

                    if (this.text != string.Empty)
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics2.MeasureString(this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                            this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                        }
                        else
                        {
                            this.textSize = TextRenderer.MeasureText(graphics2, this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }

                        this.buttonSize.Width = this.textSize.Width;
                    }
                    else
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics2.MeasureString(" ", this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                            this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                        }
                        else
                        {
                            this.textSize = TextRenderer.MeasureText(graphics2, " ", this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }

                        this.buttonSize.Width = this.textSize.Width;
                    }
                }
            }
            else
            {
                // Fixed size: the box stays as it is, and only the text size and offsets change.
                using (Graphics graphics3 = this.hostControl.CreateGraphics())
                {
                    if (ProgramHost.IsMono)
                    {
                        graphics3.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
                    }

                    if (this.text != string.Empty)
                    {
                        if (ProgramHost.IsMono)
                        {
                            sizeF = graphics3.MeasureString(this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                            this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                        }
                        else
                        {
                            this.textSize = TextRenderer.MeasureText(graphics3, this.text, this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                        }
                    }
                    else if (ProgramHost.IsMono)
                    {
                        sizeF = graphics3.MeasureString(" ", this.font, new Size(int.MaxValue, this.buttonSize.Height), stringFormat);
                        this.textSize = new Size((int)sizeF.Width, (int)sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : this.textSize.Height);
                    }
                    else
                    {
                        this.textSize = TextRenderer.MeasureText(graphics3, " ", this.font, new Size(int.MaxValue, this.buttonSize.Height), TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                    }
                }
            }

            if (this.verticalAlignment == 0)
            {
                this.textOffsetY = 0;
            }
            else if (this.verticalAlignment == 1)
            {
                if (this.buttonSize.Height >= this.textSize.Height)
                {
                    this.textOffsetY = this.buttonSize.Height - this.textSize.Height >> 1;
                }
                else
                {
                    this.textOffsetY = -(this.textSize.Height - this.buttonSize.Height >> 1);
                }
            }
            else if (this.buttonSize.Height >= this.textSize.Height)
            {
                this.textOffsetY = this.buttonSize.Height - this.textSize.Height;
            }
            else
            {
                this.textOffsetY = -(this.textSize.Height - this.buttonSize.Height);
            }

            if (this.horizontalAlignment == 0)
            {
                this.textOffsetX = 0;
            }
            else if (this.horizontalAlignment == 1)
            {
                if (this.buttonSize.Width >= this.textSize.Width)
                {
                    this.textOffsetX = this.buttonSize.Width - this.textSize.Width >> 1;
                }
                else
                {
                    this.textOffsetX = -(this.textSize.Width - this.buttonSize.Width >> 1);
                }
            }
            else if (this.buttonSize.Width >= this.textSize.Width)
            {
                this.textOffsetX = this.buttonSize.Width - this.textSize.Width;
            }
            else
            {
                this.textOffsetX = -(this.textSize.Width - this.buttonSize.Width);
            }

            this.isDirty = true;
            if (!this.isInitializing && this.updateDepth == 0)
            {
                ((IKeyHandler)this.hostControl).J1(this, false);
            }
        }
    }

    internal Color GetTextColor()
    {
        return this.textColor;
    }

    /// <summary>
    /// Only a different colour triggers any work. On Mono the existing brush must be present: it is
    /// returned to BrushCache and replaced, and a missing old or new brush raises LimitFault. On
    /// other runtimes only the Color is stored, because TextRenderer draws with it directly.
    /// </summary>
    internal void SetTextColor(Color color)
    {
        if (this.textColor != color)
        {
            this.textColor = color;
            if (ProgramHost.IsMono)
            {
                if (this.textBrush != null)
                {
                    BrushCache.ReleaseBrush(this.textBrush);
                }
                else
                {
                    throw new LimitFault();
                }

                this.textBrush = BrushCache.GetBrush(color);
                if (this.textBrush == null)
                {
                    throw new LimitFault();
                }
            }

            this.isDirty = true;
            if (!this.isInitializing && this.updateDepth == 0)
            {
                ((IKeyHandler)this.hostControl).J1(this, false);
            }
        }
    }

    internal Color GetDisabledColor()
    {
        return this.disabledColor;
    }

    internal int GetVerticalAlignment()
    {
        return this.verticalAlignment;
    }

    /// <summary>
    /// Values other than 1 and 2 fall back to 0 (top), matching the alignment constants. The
    /// vertical offset is recomputed from the current sizes without remeasuring, and a refresh is
    /// requested even when the value was already set.
    /// </summary>
    internal void SetVerticalAlignment(int alignment)
    {
        if (alignment == 2)
        {
            this.verticalAlignment = 2;
        }
        else if (alignment == 1)
        {
            this.verticalAlignment = 1;
        }
        else
        {
            this.verticalAlignment = 0;
        }

        if (this.verticalAlignment == 0)
        {
            this.textOffsetY = 0;
        }
        else if (this.verticalAlignment == 1)
        {
            if (this.buttonSize.Height >= this.textSize.Height)
            {
                this.textOffsetY = this.buttonSize.Height - this.textSize.Height >> 1;
            }
            else
            {
                this.textOffsetY = -(this.textSize.Height - this.buttonSize.Height >> 1);
            }
        }
        else if (this.buttonSize.Height >= this.textSize.Height)
        {
            this.textOffsetY = this.buttonSize.Height - this.textSize.Height;
        }
        else
        {
            this.textOffsetY = -(this.textSize.Height - this.buttonSize.Height);
        }

        this.isDirty = true;
        if (!this.isInitializing && this.updateDepth == 0)
        {
            ((IKeyHandler)this.hostControl).J1(this, false);
        }
    }

    internal int GetHorizontalAlignment()
    {
        return this.horizontalAlignment;
    }

    /// <summary>
    /// Values other than 1 and 2 fall back to 0 (left). Only the horizontal offset is recomputed,
    /// from the current box and text widths.
    /// </summary>
    internal void SetHorizontalAlignment(int alignment)
    {
        if (alignment == 1)
        {
            this.horizontalAlignment = 1;
        }
        else if (alignment == 2)
        {
            this.horizontalAlignment = 2;
        }
        else
        {
            this.horizontalAlignment = 0;
        }

        if (this.horizontalAlignment == 0)
        {
            this.textOffsetX = 0;
        }
        else if (this.horizontalAlignment == 1)
        {
            if (this.buttonSize.Width >= this.textSize.Width)
            {
                this.textOffsetX = this.buttonSize.Width - this.textSize.Width >> 1;
            }
            else
            {
                this.textOffsetX = -(this.textSize.Width - this.buttonSize.Width >> 1);
            }
        }
        else if (this.buttonSize.Width >= this.textSize.Width)
        {
            this.textOffsetX = this.buttonSize.Width - this.textSize.Width;
        }
        else
        {
            this.textOffsetX = -(this.textSize.Width - this.buttonSize.Width);
        }

        this.isDirty = true;
        if (!this.isInitializing && this.updateDepth == 0)
        {
            ((IKeyHandler)this.hostControl).J1(this, false);
        }
    }

    /// <summary>
    /// Works like SetTextColor, but for the disabled brush and colour. On Mono, a missing old or
    /// new brush raises LimitFault.
    /// </summary>
    internal void SetDisabledColor(Color color)
    {
        if (this.disabledColor != color)
        {
            this.disabledColor = color;
            if (ProgramHost.IsMono)
            {
                if (this.disabledBrush != null)
                {
                    BrushCache.ReleaseBrush(this.disabledBrush);
                }
                else
                {
                    throw new LimitFault();
                }

                this.disabledBrush = BrushCache.GetBrush(color);
                if (this.disabledBrush == null)
                {
                    throw new LimitFault();
                }
            }

            this.isDirty = true;
            if (!this.isInitializing && this.updateDepth == 0)
            {
                ((IKeyHandler)this.hostControl).J1(this, false);
            }
        }
    }

    /// <summary>
    /// Top-left of the drawn text: location plus the alignment offsets. It can lie left of or above
    /// the box when the text overflows it.
    /// </summary>
    internal Point GetTextLocation()
    {
        return new Point(this.location.X + this.textOffsetX, this.location.Y + this.textOffsetY);
    }

    internal Size GetTextSize()
    {
        return this.textSize;
    }

    /// <summary>
    /// The full button box, which can be smaller than the text rectangle in fixed-size mode.
    /// </summary>
    internal Rectangle GetBounds()
    {
        return new Rectangle(this.location, this.buttonSize);
    }

    internal Rectangle GetTextBounds()
    {
        return new Rectangle(new Point(this.location.X + this.textOffsetX, this.location.Y + this.textOffsetY), this.textSize);
    }

    /// <summary>
    /// The hit area starts HitPadding (8) pixels left of and above the text and is 8 pixels larger,
    /// so it ends at the text's right and bottom edges. For example, text at (50, 20) sized 40x13
    /// gives the rectangle (42, 12, 48, 21), and Contains accepts x from 42 to 89.
    /// </summary>
    internal Rectangle GetHitBounds()
    {
        return new Rectangle(this.location.X + this.textOffsetX - 8, this.location.Y + this.textOffsetY - 8, this.textSize.Width + 8, this.textSize.Height + 8);
    }

    /// <summary>
    /// Draws nothing inside an update batch, when the button or host is hidden, or when the clip
    /// rectangle misses the text rectangle. The clip test uses the text rectangle, not the box.
    /// </summary>
    public void Paint(Graphics graphicsObj, Rectangle clipRectangle)
    {
        if (this.updateDepth == 0 && this.IsVisible() && this.IsHostVisible())
        {
            if (clipRectangle.IntersectsWith(new Rectangle(new Point(this.location.X + this.textOffsetX, this.location.Y + this.textOffsetY), this.textSize)))
            {
                this.DrawLabel(graphicsObj, clipRectangle);
            }
        }
    }

    /// <summary>
    /// Returns true whenever the point is inside the hit area and both button and host are visible,
    /// even if the button is disabled or a wait is in progress. The callback runs only when button
    /// and host are enabled and waitDepth is 0. False means the point was outside the hit area or
    /// the button was not visible.
    /// </summary>
    internal bool HandleMouseClick(Point mouseCoordinates)
    {
        if (this.GetHitBounds().Contains(mouseCoordinates))
        {
            if (this.IsVisible() && this.IsHostVisible())
            {
                if (this.IsEnabled() && this.IsHostEnabled() && this.waitDepth == 0)
                {
                    // For hosts other than ToolStripHost, FormHost and ScrollableHost, a
                    // ClickDispatcher is obtained once from ClickDispatcher.M, cached, and has J3
                    // called before the callback.
                    if (!(this.hostControl is ToolStripHost) && !(this.hostControl is FormHost) && !(this.hostControl is ScrollableHost))
                    {
                        if (this.hostControl != null && this.clickDispatcher == null)
                        {
                            this.clickDispatcher = ClickDispatcher.M((IHostContainer)this.hostControl);
                        }

                        if (this.clickDispatcher != null)
                        {
                            this.clickDispatcher.J3();
                        }
                    }

                    // The constructor guarantees exactly one callback, so when clickHandler is
                    // null, actionHandler is the one to call.
                    if (this.clickHandler != null)
                    {
                        this.clickHandler(this);
                    }
                    else
                    {
                        this.actionHandler();
                    }

                    // ChangeNotifier.C runs after the callback only for the same host types, and
                    // only if a dispatcher was obtained.
                    if (!(this.hostControl is ToolStripHost) && !(this.hostControl is FormHost) && !(this.hostControl is ScrollableHost) && this.clickDispatcher != null)
                    {
                        ChangeNotifier.C((IHostContainer)this.hostControl);
                    }
                }

                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Uses the same area and visibility test as HandleMouseClick but runs nothing. Enabled state
    /// and waitDepth are ignored.
    /// </summary>
    internal bool HitTest(Point mouseCoordinates)
    {
        if (this.GetHitBounds().Contains(mouseCoordinates))
        {
            if (this.IsVisible() && this.IsHostVisible())
            {
                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Runs the click sequence only when button and host are enabled and the button is visible.
    /// Host visibility and waitDepth are not checked here. The return value says whether the
    /// sequence ran, and ProcessShortcut passes it back to its caller.
    /// </summary>
    internal bool Activate()
    {
        if (this.IsEnabled() && this.IsHostEnabled())
        {
            if (this.IsVisible())
            {
                if (!(this.hostControl is ToolStripHost) && !(this.hostControl is FormHost) && !(this.hostControl is ScrollableHost))
                {
                    if (this.hostControl != null && this.clickDispatcher == null)
                    {
                        this.clickDispatcher = ClickDispatcher.M((IHostContainer)this.hostControl);
                    }

                    if (this.clickDispatcher != null)
                    {
                        this.clickDispatcher.J3();
                    }
                }

                if (this.clickHandler != null)
                {
                    this.clickHandler(this);
                }
                else
                {
                    this.actionHandler();
                }

                if (!(this.hostControl is ToolStripHost) && !(this.hostControl is FormHost) && !(this.hostControl is ScrollableHost) && this.clickDispatcher != null)
                {
                    ChangeNotifier.C((IHostContainer)this.hostControl);
                }

                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Like Activate, but visibility is not checked, so a hidden yet enabled button still fires.
    /// </summary>
    internal bool ActivateIfEnabled()
    {
        if (this.IsEnabled() && this.IsHostEnabled())
        {
            if (!(this.hostControl is ToolStripHost) && !(this.hostControl is FormHost) && !(this.hostControl is ScrollableHost))
            {
                if (this.hostControl != null && this.clickDispatcher == null)
                {
                    this.clickDispatcher = ClickDispatcher.M((IHostContainer)this.hostControl);
                }

                if (this.clickDispatcher != null)
                {
                    this.clickDispatcher.J3();
                }
            }

            if (this.clickHandler != null)
            {
                this.clickHandler(this);
            }
            else
            {
                this.actionHandler();
            }

            if (!(this.hostControl is ToolStripHost) && !(this.hostControl is FormHost) && !(this.hostControl is ScrollableHost) && this.clickDispatcher != null)
            {
                ChangeNotifier.C((IHostContainer)this.hostControl);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the dispatcher, callback and notify sequence with no enabled, visibility or wait
    /// checks.
    /// </summary>
    internal void FireClick()
    {
        if (!(this.hostControl is ToolStripHost) && !(this.hostControl is FormHost) && !(this.hostControl is ScrollableHost))
        {
            if (this.hostControl != null && this.clickDispatcher == null)
            {
                this.clickDispatcher = ClickDispatcher.M((IHostContainer)this.hostControl);
            }

            if (this.clickDispatcher != null)
            {
                this.clickDispatcher.J3();
            }
        }

        if (this.clickHandler != null)
        {
            this.clickHandler(this);
        }
        else
        {
            this.actionHandler();
        }

        if (!(this.hostControl is ToolStripHost) && !(this.hostControl is FormHost) && !(this.hostControl is ScrollableHost) && this.clickDispatcher != null)
        {
            ChangeNotifier.C((IHostContainer)this.hostControl);
        }
    }

    /// <summary>
    /// Clears isDirty as soon as a draw is allowed. It draws nothing for a null Graphics or an
    /// empty label, even though an empty label was measured as a space.
    /// </summary>
    private void DrawLabel(Graphics gp, Rectangle cr)
    {
        StringFormat stringFormat = StringFormat.GenericTypographic;
        if (this.updateDepth == 0 && this.IsVisible() && this.IsHostVisible())
        {
            this.isDirty = false;
            if (gp != null && this.text != string.Empty)
            {
                if (ProgramHost.IsMono)
                {
                    gp.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    // If the measured height is exactly one font line, the text is drawn NoWrap.
                    // Taller text uses NoClip so wrapped lines beyond the layout rectangle still
                    // appear.
                    if (this.textSize.Height == this.font.Height)
                    {
                        stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
                    }
                    else
                    {
                        stringFormat.FormatFlags = (StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip);
                    }

                    // The layout rectangle starts at the text origin and ends at the box's far
                    // edges; for centred 61-wide text in a 100-wide box its width is 100 - 19 =
                    // 81. The disabled brush is used when either the button or its host is
                    // disabled.
                    gp.DrawString(this.text, this.font, (this.enabledState && ((IHostContainer)this.hostControl).IsHostEnabled()) ? this.textBrush : this.disabledBrush, new RectangleF((float)(this.location.X + this.textOffsetX), (float)(this.location.Y + this.textOffsetY), (float)(this.buttonSize.Width - this.textOffsetX), (float)(this.buttonSize.Height - this.textOffsetY)), stringFormat);
                    return;
                }

                // The GDI path uses the same flags as measuring and a transparent background, with
                // the colour chosen by the same enabled test.
                TextRenderer.DrawText(gp, this.text, this.font, new Rectangle(this.location.X + this.textOffsetX, this.location.Y + this.textOffsetY, this.buttonSize.Width - this.textOffsetX, this.buttonSize.Height - this.textOffsetY), (this.enabledState && ((IHostContainer)this.hostControl).IsHostEnabled()) ? this.textColor : this.disabledColor, Color.Transparent, TextFormatFlags.ExternalLeading | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
            }
        }
    }

    /// <summary>
    /// Batches can nest, and each BeginUpdate needs a matching EndUpdate. While the depth is above
    /// 0, setters skip host calls and Paint draws nothing.
    /// </summary>
    public void BeginUpdate()
    {
        this.updateDepth++;
    }

    /// <summary>
    /// Going below 0 raises LimitFault. When the outermost batch closes, isDirty is set and
    /// initialization is over, one refresh is requested with false.
    /// </summary>
    public void EndUpdate()
    {
        this.updateDepth--;
        if (this.updateDepth < 0)
        {
            throw new LimitFault();
        }

        if (this.updateDepth == 0 && this.isDirty && !this.isInitializing)
        {
            ((IKeyHandler)this.hostControl).J1(this, false);
        }
    }

    /// <summary>
    /// A text button cannot contain other hosted items, so any attach raises LimitFault.
    /// </summary>
    public void AttachToHost(IHostContainer asPanel)
    {
        throw new LimitFault();
    }

    /// <summary>
    /// Has no effect. Neither drawing path paints a background: the GDI call passes
    /// Color.Transparent and DrawString draws only glyphs.
    /// </summary>
    public void SetBackColor(Color color)
    {
    }

    public int GetUpdateDepth()
    {
        return this.updateDepth;
    }

    /// <summary>
    /// Always false; the button has no checked state.
    /// </summary>
    public bool IsChecked()
    {
        return false;
    }

    /// <summary>
    /// Always false; the button has no pressed state.
    /// </summary>
    public bool IsPressed()
    {
        return false;
    }

    /// <summary>
    /// A key activates the button only when its label is exactly the listed word. CompareTo is
    /// case-sensitive, so a label of "OK" does not match "ok". The result is the Activate result,
    /// so a disabled, hidden or host-disabled button returns false.
    /// </summary>
    public bool ProcessShortcut(Keys keyName)
    {
        bool result = false;
        // Home, Left, Right and End map to the navigation labels "<<", "<", ">" and ">>".
        if (keyName == Keys.Home)
        {
            return this.text.CompareTo("<<") == 0 && this.Activate();
        }

        if (keyName == Keys.Left)
        {
            return this.text.CompareTo("<") == 0 && this.Activate();
        }

        if (keyName == Keys.Right)
        {
            return this.text.CompareTo(">") == 0 && this.Activate();
        }

        if (keyName == Keys.End)
        {
            return this.text.CompareTo(">>") == 0 && this.Activate();
        }

        if (keyName == Keys.A)
        {
            return this.text.CompareTo("apply") == 0 && this.Activate();
        }

        // For "browse", and likewise "save as" and "open" below, CommandDispatcher.d1, e1 or c1 is
        // called with the button only after Activate has returned true.
        if (keyName == Keys.B)
        {
            if (this.text.CompareTo("browse") == 0)
            {
                result = this.Activate();
                bool flag = result;
                if (flag)
                {
                    CommandDispatcher.d1(this);
                }

                return result;
            }

            return false;
        }
        else
        {
            // C serves three labels, checked in the order "cancel", "clean", "copy". Since labels
            // are compared exactly, at most one can match.
            if (keyName == Keys.C)
            {
                if (this.text.CompareTo("cancel") == 0)
                {
                    return this.Activate();
                }

                if (this.text.CompareTo("clean") == 0)
                {
                    return this.Activate();
                }

                if (this.text.CompareTo("copy") == 0)
                {
                    return this.Activate();
                }

                return false;
            }
            else if (keyName == Keys.D)
            {
                if (this.text.CompareTo("delete") == 0)
                {
                    return this.Activate();
                }

                return false;
            }
            else if (keyName == Keys.Delete)
            {
                // The Delete key reaches "delete" as well as D.
                return this.text.CompareTo("delete") == 0 && this.Activate();
            }
            else if (keyName == Keys.E)
            {
                return this.text.CompareTo("edit") == 0 && this.Activate();
            }
            else if (keyName == Keys.N)
            {
                // N serves both "no" and "save as"; only "save as" calls CommandDispatcher.e1
                // after a successful activation.
                if (this.text.CompareTo("no") == 0)
                {
                    return this.Activate();
                }

                if (this.text.CompareTo("save as") == 0)
                {
                    result = this.Activate();
                    bool flag = result;
                    if (flag)
                    {
                        CommandDispatcher.e1(this);
                    }

                    return result;
                }

                return false;
            }
            else if (keyName == Keys.O)
            {
                if (this.text.CompareTo("ok") == 0)
                {
                    return this.Activate();
                }

                if (this.text.CompareTo("open") == 0)
                {
                    result = this.Activate();
                    bool flag = result;
                    if (flag)
                    {
                        CommandDispatcher.c1(this);
                    }

                    return result;
                }

                return false;
            }
            else if (keyName == Keys.P)
            {
                if (this.text.CompareTo("paste") == 0)
                {
                    return this.Activate();
                }

                return this.text.CompareTo("pause") == 0 && this.Activate();
            }
            else if (keyName == Keys.R)
            {
                // "reset" activates and then disables the button, even when Activate did not run
                // the callback.
                if (this.text.CompareTo("reset") == 0)
                {
                    result = this.Activate();
                    this.Disable();
                    return result;
                }

                return false;
            }
            else if (keyName == Keys.S)
            {
                if (this.text.CompareTo("start") == 0)
                {
                    return this.Activate();
                }

                if (this.text.CompareTo("stop") == 0)
                {
                    return this.Activate();
                }

                if (this.text.CompareTo("save") == 0)
                {
                    return this.Activate();
                }

                return false;
            }
            else if (keyName == Keys.U)
            {
                if (this.text.CompareTo("update") == 0)
                {
                    return this.Activate();
                }

                return this.text.CompareTo("unlist") == 0 && this.Activate();
            }
            else if (keyName == Keys.V)
            {
                // V reaches "paste" as well as P.
                return this.text.CompareTo("paste") == 0 && this.Activate();
            }
            else
            {
                // Every remaining key returns false, except Y on a button labelled "yes".
                return keyName == Keys.Y && (this.text.CompareTo("yes") == 0 && this.Activate());
            }
        }
    }

    /// <summary>
    /// A nested wait counter. The first push saves the current cursor and replaces it with
    /// ProgramHost.BlankCursor, and later pushes only count. While waitDepth is above 0,
    /// HandleMouseClick does not fire the callback.
    /// </summary>
    public void PushWaitCursor()
    {
        this.waitDepth++;
        if (this.waitDepth == 1)
        {
            this.savedCursor = this.currentCursor;
            this.currentCursor = ProgramHost.BlankCursor;
        }
    }

    /// <summary>
    /// The cursor saved at the first push comes back when the last push is popped. An unmatched pop
    /// raises LimitFault.
    /// </summary>
    public void PopWaitCursor()
    {
        this.waitDepth--;
        if (this.waitDepth < 0)
        {
            throw new LimitFault();
        }

        if (this.waitDepth == 0)
        {
            this.currentCursor = this.savedCursor;
        }
    }

    /// <summary>
    /// During a wait, reports the cursor that will be restored rather than the blank one.
    /// </summary>
    public Cursor GetCursor()
    {
        if (this.currentCursor == ProgramHost.BlankCursor)
        {
            return this.savedCursor;
        }

        return this.currentCursor;
    }

    /// <summary>
    /// Null and BlankCursor raise IndexFault. During a wait the new cursor goes into savedCursor,
    /// so it takes effect at the final pop instead of replacing the blank cursor early.
    /// </summary>
    public void SetCursor(Cursor asCursor)
    {
        if (asCursor == null)
        {
            throw new IndexFault();
        }

        if (asCursor == ProgramHost.BlankCursor)
        {
            throw new IndexFault();
        }

        if (this.currentCursor == ProgramHost.BlankCursor)
        {
            this.savedCursor = asCursor;
            return;
        }

        this.currentCursor = asCursor;
    }

    public int GetWaitDepth()
    {
        return this.waitDepth;
    }

    /// <summary>
    /// Same value as the literal 8 used by GetHitBounds to widen the hit area.
    /// </summary>
    public const int HitPadding = 8;

    /// <summary>
    /// Values accepted by SetVerticalAlignment; any other value is stored as 0.
    /// </summary>
    public const int VerticalAlignTop = 0;

    public const int VerticalAlignMiddle = 1;

    public const int VerticalAlignBottom = 2;

    /// <summary>
    /// Values accepted by SetHorizontalAlignment; any other value is stored as 0.
    /// </summary>
    public const int HorizontalAlignLeft = 0;

    public const int HorizontalAlignCenter = 1;

    public const int HorizontalAlignRight = 2;

    /// <summary>
    /// Filled lazily by the click sequence. It stays null for ToolStripHost, FormHost and
    /// ScrollableHost hosts.
    /// </summary>
    private ClickDispatcher clickDispatcher;

    /// <summary>
    /// Set by every state change and cleared only when DrawLabel runs. EndUpdate reads it to decide
    /// whether the outermost batch needs a refresh.
    /// </summary>
    private bool isDirty;

    /// <summary>
    /// Nesting count for Push/PopWaitCursor. A value above 0 blocks callbacks from mouse clicks
    /// only.
    /// </summary>
    private int waitDepth;

    /// <summary>
    /// Exactly one of this and actionHandler is non-null, as enforced at construction.
    /// </summary>
    private TextButton.ButtonClickHandler clickHandler;

    private TextButton.ActionHandler actionHandler;

    /// <summary>
    /// At most one of autoHeight and autoWidth is true. They decide how SetFont and SetText
    /// remeasure the text.
    /// </summary>
    private bool autoHeight;

    private bool autoWidth;

    /// <summary>
    /// Cursor to restore when the outermost wait ends, and the one GetCursor reports while waiting.
    /// </summary>
    private Cursor savedCursor = Cursors.Default;

    private Cursor currentCursor = Cursors.Default;

    /// <summary>
    /// True until the constructor finishes, which stops every host call during construction.
    /// </summary>
    private bool isInitializing = true;

    private bool visibleState = true;

    private bool enabledState = true;

    /// <summary>
    /// The button box; in auto-height or auto-width mode one side comes from the text measurement.
    /// </summary>
    private Size buttonSize = default(Size);

    /// <summary>
    /// Measured label size (a space when the label is empty), which may exceed the box. It is the
    /// basis for the offsets, Paint's clip test and the hit area.
    /// </summary>
    private Size textSize = default(Size);

    private Point location = default(Point);

    /// <summary>
    /// Used only on Mono. It is fetched from and returned to BrushCache whenever textColor changes.
    /// </summary>
    private Brush textBrush;

    private Color textColor = Color.Black;

    /// <summary>
    /// Used only on Mono when the button or host is disabled, and managed like textBrush.
    /// </summary>
    private Brush disabledBrush;

    private Color disabledColor = Color.Silver;

    private string fontName = "Verdana";

    private Font font;

    private float fontSize = 8f;

    /// <summary>
    /// Defaults to FontStyle.Regular; SetFont accepts only single style values.
    /// </summary>
    private FontStyle fontStyle;

    private string text = string.Empty;

    /// <summary>
    /// Same object as the host passed at construction. It is also cast to IKeyHandler for refreshes
    /// and to IHostContainer for host state.
    /// </summary>
    private Control hostControl;

    /// <summary>
    /// Starts at middle (1), while horizontal alignment starts at left (0).
    /// </summary>
    private int verticalAlignment = 1;

    private int horizontalAlignment;

    /// <summary>
    /// Offsets of the text from location. They are negative when centred or far-aligned text is
    /// larger than the box.
    /// </summary>
    private int textOffsetY;

    private int textOffsetX;

    /// <summary>
    /// When true, auto-height boxes are at least 21 pixels tall.
    /// </summary>
    private bool isGraphic;

    /// <summary>
    /// BeginUpdate/EndUpdate nesting count. Any value above 0 suppresses host calls and drawing.
    /// </summary>
    private int updateDepth;

    /// <summary>
    /// Guards every access to registry inside Register.
    /// </summary>
    private static SpinLock registryLock;

    /// <summary>
    /// Registry of constructed buttons. Register fills the first null slot and grows the array in
    /// steps of 1024.
    /// </summary>
    private static TextButton[] registry;

    /// <summary>
    /// Callback that receives the button that fired; used by the CreateWithClick factories.
    /// </summary>
    public delegate void ButtonClickHandler(TextButton button);

    /// <summary>
    /// Parameterless callback used by the CreateWithAction factories.
    /// </summary>
    public delegate void ActionHandler();
}
