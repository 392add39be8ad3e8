/*
 * Measures and draws a string inside a rectangle on an owner that must be an IControlElement, an
 * IAnchorable and a Control. The size given at creation picks a layout mode: a zero height lets
 * the height follow the text wrapped to the given width, a zero width lets the width follow the
 * text, and a full size is kept as given, with alignment offsets placing the text inside it.
 * Setters remeasure, recompute those offsets, mark the label invalidated and call the owner's
 * Anchor, except during construction or between Show and Arrange, where the change waits for the
 * Arrange that brings the count back to zero. Drawing goes through TextRenderer, or through
 * Graphics.DrawString with cached brushes on Mono. The constructor records every instance in a
 * lock-guarded static array, and CreateInternal hands the new label to the owner's SetParent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The label never repaints by itself: each change is reported through the owner's
/// IAnchorable.Anchor, and pixels appear only when the owner calls Draw with a Graphics and a clip
/// rectangle.
/// </summary>
internal sealed class TextLabel: IControlElement {
    #region Constants

    /// <summary>
    /// Has the same value as the literal 8 that GetHitRectangle subtracts and adds; that method
    /// does not read this constant, so changing one does not change the other.
    /// </summary>
    public const int HitMargin = 8;
    /// <summary>
    /// Values for SetVerticalAlign; the offset code compares verticalAlign with the literals 0, 1
    /// and 2 rather than these names, and any value other than 1 or 2 becomes top.
    /// </summary>
    public const int VerticalAlignTop = 0;
    public const int VerticalAlignMiddle = 1;
    public const int VerticalAlignBottom = 2;
    /// <summary>
    /// Values for SetHorizontalAlign, handled the same way: 1 centres, 2 right-aligns, anything
    /// else falls back to left.
    /// </summary>
    public const int HorizontalAlignLeft = 0;
    public const int HorizontalAlignCenter = 1;
    public const int HorizontalAlignRight = 2;

    #endregion 

    #region Variables

    /// <summary>
    /// Guards registry; Register spins on TryEnter until it hands back a non-zero token, and that
    /// same token must be passed back to Exit.
    /// </summary>
    private static CriticalLock registryLock;
    /// <summary>
    /// Every TextLabel built through the constructor is stored here; free slots are null, and when
    /// none is left Register grows the array by another 1024 slots.
    /// </summary>
    private static TextLabel[] registry;

    /// <summary>
    /// Cursor to restore when the outermost Repaint balances Update; while the wait cursor is
    /// showing, SetCursor writes here instead of to currentCursor and GetCursor reports this value.
    /// </summary>
    private System.Windows.Forms.Cursor savedCursor;
    /// <summary>
    /// Cursor in effect now; it holds AppEnvironment.WaitCursor between the first Update and its
    /// matching Repaint.
    /// </summary>
    private System.Windows.Forms.Cursor currentCursor;
    /// <summary>
    /// True only while the constructor runs; every owner notification checks it, so the setters
    /// called during construction (SetVisible, SetEnabled, Arrange) never call Anchor on a
    /// half-built label.
    /// </summary>
    private bool initializing;
    /// <summary>
    /// Nesting depth of Update/Repaint pairs; only the step from 0 to 1 and the step back to 0 swap
    /// cursors, and GetLayer returns it.
    /// </summary>
    private int busyCount;
    /// <summary>
    /// Set by every change that affects what is drawn or where it is; RenderText clears it, and
    /// Arrange notifies the owner only if it is still set when the suspend count returns to zero.
    /// </summary>
    private bool invalidated;
    /// <summary>
    /// At most one of autoHeight and autoWidth is true; together they record which measuring mode
    /// the requested size selected, so SetFont and SetText can remeasure the same way.
    /// </summary>
    private bool autoHeight;
    private bool autoWidth;
    /// <summary>
    /// Set by SetEnabled(true) through Deactivate and cleared by SetEnabled(false) through Reset;
    /// Draw, RenderText and HitTest all require it to be true.
    /// </summary>
    private bool pressed;
    /// <summary>
    /// Set by SetVisible(true) through BeginDrag and cleared by SetVisible(false); RenderText uses
    /// it to choose between the normal and the disabled colour.
    /// </summary>
    private bool dragging;
    /// <summary>
    /// Outer box of the label in owner coordinates, together with labelLocation; in the auto modes
    /// one of its sides is taken from the measured text.
    /// </summary>
    private System.Drawing.Size labelSize;
    /// <summary>
    /// Measured extent of the text, or of a single space when the text is empty; it can be larger
    /// than labelSize, which produces negative offsets.
    /// </summary>
    private System.Drawing.Size textSize;
    /// <summary>
    /// Brushes are fetched from BrushCache only on the Mono runtime, where DrawString needs them;
    /// elsewhere they stay null and TextRenderer takes the colours directly.
    /// </summary>
    private System.Drawing.Brush foreBrush;
    private System.Drawing.Brush disabledBrush;
    private System.Drawing.Point labelLocation;
    /// <summary>
    /// Obtained from FontCache; SetFont hands it back with ReleaseFont before fetching the
    /// replacement.
    /// </summary>
    private System.Drawing.Font font;
    /// <summary>
    /// Left at its default value until SetFont changes it, and passed with fontName and fontSize to
    /// FontCache.
    /// </summary>
    private System.Drawing.FontStyle fontStyle;
    private System.Drawing.Color foreColor;
    private System.Drawing.Color disabledColor;
    private System.Windows.Forms.Control ownerControl;
    private int horizontalAlign;
    /// <summary>
    /// textOffsetX and textOffsetY place the text rectangle relative to labelLocation according to
    /// the alignments; they are recomputed whenever labelSize, textSize or an alignment changes.
    /// </summary>
    private int textOffsetY;
    private int textOffsetX;
    /// <summary>
    /// When true, auto-height layouts are never shorter than 21 pixels.
    /// </summary>
    private bool hasMinimumHeight;
    /// <summary>
    /// Depth of Show/Arrange pairs; while it is non-zero Draw paints nothing and setters skip
    /// Anchor. GetKind returns it.
    /// </summary>
    private int suspendCount;
    private string fontName;
    private float fontSize;
    private string labelText;
    /// <summary>
    /// Set to 1 (middle) by the constructor, while horizontalAlign is left at 0 (left).
    /// </summary>
    private int verticalAlign;

    /// <summary>
    /// Runs once before the first TextLabel is used, creating the lock and a 1024-slot registry
    /// with every slot null.
    /// </summary>
    static TextLabel() {
        registryLock = new CriticalLock();
        registry = new TextLabel[1024];
        for (int i = 0; i < registry.Length; i++) {
            registry[i] = null;
        }
    } // TextLabel

    #endregion 

    #region Constructors & Destructors

    /// <summary>
    /// Validates, measures and aligns in that order, then applies the visible and enabled flags and
    /// registers the instance. The owner must be a non-null IControlElement that is also
    /// IAnchorable and, because of the cast below, a Control. Show and Arrange bracket the work,
    /// and initializing stays true until the very end, so no Anchor call reaches the owner from the
    /// constructor.
    /// </summary>
    private TextLabel(IControlElement owner, string text, System.Drawing.Point location, bool useMinimumHeight, System.Drawing.Size size, bool visible, bool enabled) {
        savedCursor = System.Windows.Forms.Cursors.Default;
        currentCursor = System.Windows.Forms.Cursors.Default;
        // pressed and dragging start true, so SetEnabled(true) and SetVisible(true) further down
        // find nothing to change, while a false argument clears the flag.
        initializing = true;
        pressed = true;
        dragging = true;
        labelSize = default(System.Drawing.Size);
        textSize = default(System.Drawing.Size);
        labelLocation = default(System.Drawing.Point);
        foreColor = System.Drawing.Color.Black;
        disabledColor = System.Drawing.Color.Silver;
        fontName = "Verdana";
        fontSize = 8F;
        labelText = String.Empty;
        verticalAlign = 1;
        System.Drawing.StringFormat stringFormat = System.Drawing.StringFormat.GenericTypographic;
        System.Drawing.SizeF sizeF;
        sizeF = default(System.Drawing.SizeF);
        // A null text, a size with both sides zero, or an owner that is null or not IAnchorable is
        // rejected before Show raises the suspend count or any cache is touched.
        if (text == null) {
            throw new InvalidArgumentException();
        }
        if ((size.Height == 0) && (size.Width == 0)) {
            throw new InvalidArgumentException();
        }
        if (owner == null) {
            throw new InvalidArgumentException();
        }
        if (!(owner is IAnchorable)) {
            throw new InvalidArgumentException();
        }
        Show();
        this.hasMinimumHeight = useMinimumHeight;
        // Brushes are only needed by the DrawString path used on Mono; a null from BrushCache ends
        // construction with InvalidStateException.
        if (AppEnvironment.IsMonoRuntime) {
            this.foreBrush = BrushCache.GetBrush(foreColor);
            if (this.foreBrush == null) {
                throw new InvalidStateException();
            }
            this.disabledBrush = BrushCache.GetBrush(disabledColor);
            if (this.disabledBrush == null) {
                throw new InvalidStateException();
            }
        }
        this.labelLocation = location;
        this.labelText = text;
        // The cast requires owner to be a Control as well as an IControlElement; any other
        // implementation fails here with InvalidCastException.
        this.ownerControl = (System.Windows.Forms.Control) owner;
        // Uses the defaults set above: Verdana, size 8 and the default FontStyle value.
        this.font = FontCache.GetFont(fontName, fontSize, fontStyle);
        // A zero height selects auto-height: the given width is kept and the height follows the
        // text wrapped to that width.
        if (size.Height == 0) {
            this.autoHeight = true;
            this.autoWidth = false;
            this.labelSize.Width = size.Width;
            // The owner's Graphics is needed only for measuring and is disposed at the end of the
            // using block.
            using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                // On Mono, measuring uses GDI+ with anti-aliasing and NoClip; other runtimes use
                // TextRenderer with the same flags that RenderText draws with, so measured and
                // drawn text agree.
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
                }
                if (this.labelText != String.Empty) {
                    if (AppEnvironment.IsMonoRuntime) {
                        // MeasureString returns floats, which are truncated; the height is then
                        // rounded up to whole lines of the font. Example: a measured height of 30
                        // with a font height of 13 gives 30 % 13 = 4, so the height becomes (30 /
                        // 13 + 1) * 13 = 39.
                        sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(this.labelSize.Width, int.MaxValue), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        // The proposed size fixes the width and leaves the height unbounded, so
                        // WordBreak wraps the text within the label width and the height grows to
                        // fit.
                        this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(this.labelSize.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    this.labelSize.Height = this.textSize.Height;
                } else {
                    // Empty text is measured as a single space, so the label still gets the height
                    // of one line instead of zero.
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(this.labelSize.Width, int.MaxValue), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(this.labelSize.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    this.labelSize.Height = this.textSize.Height;
                }
            }
            // With useMinimumHeight, a one-line label measuring, say, 13 pixels is raised to 21;
            // taller text keeps its measured height.
            if (this.hasMinimumHeight && (this.labelSize.Height < 21)) {
                this.labelSize.Height = 21;
            }
        } else if (size.Width == 0) {
            this.autoHeight = false;
            this.autoWidth = true;
            this.labelSize.Height = size.Height;
            using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    // The measuring width is unbounded here, so no line has to wrap on either path
                    // and the label grows sideways instead.
                    stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                }
                if (this.labelText != String.Empty) {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    // Only the width is taken from the measurement; if the text height differs
                    // from the fixed label height, the vertical offset absorbs the difference.
                    this.labelSize.Width = this.textSize.Width;
                } else {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    this.labelSize.Width = this.textSize.Width;
                }
            }
        } else {
            // Both sides given: labelSize is used as is and the text is measured only to compute
            // the offsets, so text larger than the box yields negative offsets.
            this.autoHeight = false;
            this.autoWidth = false;
            this.labelSize = size;
            using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                }
                if (this.labelText != String.Empty) {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                } else if (AppEnvironment.IsMonoRuntime) {
                    sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), stringFormat);
                    this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                    this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                } else {
                    this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                }
            }
        }
        // Vertical offset: top is 0, middle splits the free space in half, bottom takes all of it.
        // Example: label height 21 and text height 13 give 4 for middle and 8 for bottom; text
        // height 39 in a 21-pixel label gives -9 for middle and -18 for bottom.
        if (this.verticalAlign == 0) {
            this.textOffsetY = 0;
        } else if (this.verticalAlign == 1) {
            if (this.labelSize.Height >= this.textSize.Height) {
                this.textOffsetY = (this.labelSize.Height - this.textSize.Height) >> 1;
            } else {
                // Shifting the positive difference and then negating rounds toward zero for odd
                // differences: a 5-pixel overflow gives -2, where shifting -5 directly would give
                // -3.
                this.textOffsetY = -((this.textSize.Height - this.labelSize.Height) >> 1);
            }
        } else {
            if (this.labelSize.Height >= this.textSize.Height) {
                this.textOffsetY = (this.labelSize.Height - this.textSize.Height);
            } else {
                this.textOffsetY = -(this.textSize.Height - this.labelSize.Height);
            }
        }
        // Horizontal offset follows the same rule with widths; horizontalAlign is still 0 at this
        // point, so a new label always starts left-aligned with an offset of 0.
        if (this.horizontalAlign == 0) {
            this.textOffsetX = 0;
        } else if (this.horizontalAlign == 1) {
            if (this.labelSize.Width >= this.textSize.Width) {
                this.textOffsetX = (this.labelSize.Width - this.textSize.Width) >> 1;
            } else {
                this.textOffsetX = -((this.textSize.Width - this.labelSize.Width) >> 1);
            }
        } else {
            if (this.labelSize.Width >= this.textSize.Width) {
                this.textOffsetX = (this.labelSize.Width - this.textSize.Width);
            } else {
                this.textOffsetX = -(this.textSize.Width - this.labelSize.Width);
            }
        }
        // SetVisible and SetEnabled run while suspended and initializing, so they only adjust
        // flags; Arrange then brings the suspend count back to zero without notifying the owner
        // because initializing is still true.
        this.SetVisible(visible);
        this.SetEnabled(enabled);
        Arrange();
        // Register runs only after layout has succeeded, so a constructor that throws earlier
        // leaves nothing in the registry.
        Register(this);
        // From here on, setters that find the suspend count at zero call the owner's Anchor.
        this.initializing = false;
    }

    #endregion 

    #region Methods

    #region Public Methods

    //add to a list
    private static void Register(TextLabel label) {
        // Searches the whole registry for the same instance first, then fills the first null slot,
        // and otherwise copies everything into an array 1024 slots longer and puts the label at
        // the first new index. Example: with all 1024 slots taken, the new array has 2048 slots
        // and the label lands at index 1024.
        int token = 0;
        TextLabel[] previous = null;
        if (label == null) {
            throw new InvalidArgumentException();
        }
        try {
            // Spins without sleeping until the lock grants a non-zero token.
            do {
                registryLock.TryEnter(ref token);
            } while (token == 0);
            for (int i = 0; i < registry.Length; i++) {
                if (registry[i] == label) {
                    // A duplicate raises InvalidStateException, which the catch below takes: it
                    // releases the lock and returns without rethrowing, so the caller sees no
                    // error and the label is not stored twice.
                    throw new InvalidStateException();
                }
            }
            for (int i = 0; i < registry.Length; i++) {
                if (registry[i] == null) {
                    registry[i] = label;
                    // The lock is released on this early return and again at the normal end; the
                    // catch releases it only when an exception interrupts the try block.
                    registryLock.Exit(token);
                    return;
                }
            }
            previous = registry;
            registry = new TextLabel[previous.Length + 1024];
            for (int i = 0; i < previous.Length; i++) {
                registry[i] = previous[i];
                // Each old slot is cleared as it is copied, so the old array no longer references
                // any label once the loop ends.
                previous[i] = null;
            }
            registry[previous.Length] = label;
            for (int i = previous.Length + 1; i < registry.Length; i++) {
                registry[i] = null;
            }
            previous = null;
            registryLock.Exit(token);
        } catch (Exception) {
            if (token != 0) {
                registryLock.Exit(token);
            }
        }
    }

    /// <summary>
    /// Location, GetOwner and ElementSize return the stored fields directly; in the auto modes
    /// labelSize holds a side derived from the text rather than the caller's value.
    /// </summary>
    public System.Drawing.Point Location() {
        return this.labelLocation;
    }

    public System.Windows.Forms.Control GetOwner() {
        return this.ownerControl;
    }

    public System.Drawing.Size ElementSize() {
        return this.labelSize;
    }

    /// <summary>
    /// Only moves the box; sizes and offsets stay, since the offsets are relative to labelLocation.
    /// Like SetSize, SetLeft and SetTop it passes true to Anchor, while colour, alignment and state
    /// changes pass false.
    /// </summary>
    public void SetLocation(System.Drawing.Point location) {
        this.labelLocation = location;
        this.invalidated = true;
        // The owner hears nothing while a Show is pending or during construction; invalidated
        // stays set, so the Arrange that brings the count back to zero notifies it.
        if ((!this.initializing) && (this.suspendCount == 0)) {
            ((IAnchorable) this.ownerControl).Anchor(this, true);
        }
    }

    /// <summary>
    /// Re-runs the constructor's three-way measurement on the new size: zero height means
    /// auto-height, zero width means auto-width, otherwise fixed. Unlike the constructor it does
    /// not reject a size with both sides zero; such a size takes the auto-height branch with a zero
    /// wrap width.
    /// </summary>
    public void SetSize(System.Drawing.Size size) {
        System.Drawing.StringFormat stringFormat = System.Drawing.StringFormat.GenericTypographic;
        System.Drawing.SizeF sizeF;
        sizeF = default(System.Drawing.SizeF);
        // labelSize is overwritten at once, before measuring, so the offset code below and the
        // owner's Anchor call both see the new box.
        this.labelSize = size;
        if (size.Height == 0) {
            this.autoHeight = true;
            this.autoWidth = false;
            this.labelSize.Width = size.Width;
            using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
                }
                if (this.labelText != String.Empty) {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(this.labelSize.Width, int.MaxValue), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(this.labelSize.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    this.labelSize.Height = this.textSize.Height;
                } else {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(this.labelSize.Width, int.MaxValue), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(this.labelSize.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    this.labelSize.Height = this.textSize.Height;
                }
            }
            // The 21-pixel floor applies here as well, so switching to auto-height through SetSize
            // keeps the same minimum the constructor enforces.
            if (this.hasMinimumHeight && (this.labelSize.Height < 21)) {
                this.labelSize.Height = 21;
            }
        } else if (size.Width == 0) {
            this.autoHeight = false;
            this.autoWidth = true;
            this.labelSize.Height = size.Height;
            using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                }
                if (this.labelText != String.Empty) {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    this.labelSize.Width = this.textSize.Width;
                } else {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    this.labelSize.Width = this.textSize.Width;
                }
            }
        } else {
            this.autoHeight = false;
            this.autoWidth = false;
            this.labelSize = size;
            using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                }
                if (this.labelText != String.Empty) {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                } else if (AppEnvironment.IsMonoRuntime) {
                    sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), stringFormat);
                    this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                    this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                } else {
                    this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(int.MaxValue, this.labelSize.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                }
            }
        }
        // Offsets are recomputed from the new labelSize exactly as in the constructor, so the text
        // stays aligned after a resize.
        if (this.verticalAlign == 0) {
            this.textOffsetY = 0;
        } else if (this.verticalAlign == 1) {
            if (this.labelSize.Height >= this.textSize.Height) {
                this.textOffsetY = (this.labelSize.Height - this.textSize.Height) >> 1;
            } else {
                this.textOffsetY = -((this.textSize.Height - this.labelSize.Height) >> 1);
            }
        } else {
            if (this.labelSize.Height >= this.textSize.Height) {
                this.textOffsetY = (this.labelSize.Height - this.textSize.Height);
            } else {
                this.textOffsetY = -(this.textSize.Height - this.labelSize.Height);
            }
        }
        if (this.horizontalAlign == 0) {
            this.textOffsetX = 0;
        } else if (this.horizontalAlign == 1) {
            if (this.labelSize.Width >= this.textSize.Width) {
                this.textOffsetX = (this.labelSize.Width - this.textSize.Width) >> 1;
            } else {
                this.textOffsetX = -((this.textSize.Width - this.labelSize.Width) >> 1);
            }
        } else {
            if (this.labelSize.Width >= this.textSize.Width) {
                this.textOffsetX = (this.labelSize.Width - this.textSize.Width);
            } else {
                this.textOffsetX = -(this.textSize.Width - this.labelSize.Width);
            }
        }
        // Unlike SetFont and SetText, the owner gets a single Anchor call, made after the new size
        // is already in place.
        this.invalidated = true;
        if ((!this.initializing) && (this.suspendCount == 0)) {
            ((IAnchorable) this.ownerControl).Anchor(this, true);
        }
    }

    /// <summary>
    /// Replaces only the width and keeps the height; values below 1 throw and an unchanged width
    /// does nothing. textSize and the text offsets are not recomputed here, so centred or
    /// right-aligned text keeps its previous offsets until something remeasures.
    /// </summary>
    public void SetLeft(int width) {
        if (width < 1) {
            throw new InvalidArgumentException();
        } else if (width != this.labelSize.Width) {
            // Show and Arrange bracket the change; Arrange runs before invalidated is set, so it
            // notifies the owner only if an earlier change was still undrawn, and the Anchor call
            // below follows whenever nothing else suspends updates.
            this.Show();
            this.labelSize = new System.Drawing.Size(width, this.labelSize.Height);
            this.Arrange();
            this.invalidated = true;
            if ((!this.initializing) && (this.suspendCount == 0)) {
                ((IAnchorable) this.ownerControl).Anchor(this, true);
            }
        }
    }

    /// <summary>
    /// Same as SetLeft but for the height: rejects values below 1, ignores an unchanged height, and
    /// leaves textSize and the offsets as they were.
    /// </summary>
    public void SetTop(int height) {
        if (height < 1) {
            throw new InvalidArgumentException();
        } else if (height != this.labelSize.Height) {
            this.Show();
            this.labelSize = new System.Drawing.Size(this.labelSize.Width, height);
            this.Arrange();
            this.invalidated = true;
            if ((!this.initializing) && (this.suspendCount == 0)) {
                ((IAnchorable) this.ownerControl).Anchor(this, true);
            }
        }
    }

    /// <summary>
    /// Width and Height read labelSize, which in the auto modes comes from the measured text rather
    /// than from the caller.
    /// </summary>
    public int Width() {
        return this.labelSize.Width;
    }

    public int Height() {
        return this.labelSize.Height;
    }

    /// <summary>
    /// Returns the flag that SetEnabled drives; Draw and HitTest additionally need the owner's
    /// IsActive.
    /// </summary>
    public bool IsPressed() {
        return this.pressed;
    }

    /// <summary>
    /// Deactivate and Reset notify the owner only when the flag actually changes, so repeated calls do
    /// not cause redraws.
    /// </summary>
    public void Deactivate() {
        if (!this.pressed) {
            this.pressed = true;
            this.invalidated = true;
            if ((!this.initializing) && (this.suspendCount == 0)) {
                ((IAnchorable) this.ownerControl).Anchor(this, false);
            }
        }
    }

    /// <summary>
    /// Clears pressed, which stops Draw and makes HitTest return false until Deactivate or
    /// SetEnabled(true) sets it again.
    /// </summary>
    public void Reset() {
        if (this.pressed) {
            this.pressed = false;
            this.invalidated = true;
            if ((!this.initializing) && (this.suspendCount == 0)) {
                ((IAnchorable) this.ownerControl).Anchor(this, false);
            }
        }
    }

    /// <summary>
    /// Flips pressed: a false flag goes through Deactivate to true and a true flag through Reset to
    /// false, so each call notifies the owner exactly once.
    /// </summary>
    public void Activate() {
        if (!this.pressed) {
            this.Deactivate();
        } else {
            this.Reset();
        }
    }

    /// <summary>
    /// Maps true to Deactivate and false to Reset, so this sets the same flag that IsPressed, Draw and
    /// HitTest read.
    /// </summary>
    public void SetEnabled(bool enabled) {
        if (enabled) {
            this.Deactivate();
        } else {
            this.Reset();
        }
    }

    /// <summary>
    /// IsEnabled and IsActive report the owner's state, not anything stored here; Draw, HitTest and
    /// the colour choice in RenderText combine them with the label's own flags.
    /// </summary>
    public bool IsEnabled() {
        return ((IControlElement) this.ownerControl).IsEnabled();
    }

    public bool IsActive() {
        return ((IControlElement) this.ownerControl).IsActive();
    }

    public bool IsDragging() {
        return this.dragging;
    }

    /// <summary>
    /// Sets dragging and notifies the owner only on a false-to-true change; EndDrag has the mirror
    /// guard, so repeated calls cause no extra Anchor calls.
    /// </summary>
    public void BeginDrag() {
        if (!this.dragging) {
            this.dragging = true;
            this.invalidated = true;
            if ((!this.initializing) && (this.suspendCount == 0)) {
                ((IAnchorable) this.ownerControl).Anchor(this, false);
            }
        }
    }

    public void EndDrag() {
        if (this.dragging) {
            this.dragging = false;
            this.invalidated = true;
            if ((!this.initializing) && (this.suspendCount == 0)) {
                ((IAnchorable) this.ownerControl).Anchor(this, false);
            }
        }
    }

    /// <summary>
    /// Flips dragging, through BeginDrag when it is false and through EndDrag when it is true.
    /// </summary>
    public void Collapse() {
        if (!this.dragging) {
            this.BeginDrag();
        } else {
            this.EndDrag();
        }
    }

    /// <summary>
    /// Maps true to BeginDrag and false to EndDrag, so the value decides whether RenderText uses
    /// foreColor or disabledColor; it does not stop Draw from painting.
    /// </summary>
    public void SetVisible(bool visible) {
        if (visible) {
            this.BeginDrag();
        } else {
            this.EndDrag();
        }
    }

    /// <summary>
    /// Validates, swaps the cached font, remeasures in the mode chosen at construction or by the
    /// last SetSize, and computes the offsets from a local size before storing it. The style must
    /// be exactly one of Regular, Bold, Italic, Underline or Strikeout, so a combination such as
    /// Bold | Italic is rejected; sizes below 5 and null or empty names also throw.
    /// </summary>
    internal void SetFont(string name, float emSize, System.Drawing.FontStyle style) {
        System.Drawing.Size size = default(System.Drawing.Size);
        System.Drawing.StringFormat stringFormat = System.Drawing.StringFormat.GenericTypographic;
        System.Drawing.SizeF sizeF;
        sizeF = default(System.Drawing.SizeF);
        if ((name == null) || (name == String.Empty)) {
            throw new InvalidArgumentException();
        }
        if (emSize < 5F) {
            throw new InvalidArgumentException();
        }
        if ((style != FontStyle.Bold) && (style != FontStyle.Italic) && (style != FontStyle.Regular) && (style != FontStyle.Strikeout) && (style != FontStyle.Underline)) {
            throw new InvalidArgumentException();
        }
        // Equal name, size and style means nothing to do; the name test uses CompareTo, which is
        // culture-sensitive.
        if (this.fontName.CompareTo(name) == 0) {
            if ((this.fontSize == emSize) && (this.fontStyle == style)) {
                return;
            }
        }
        this.fontName = name;
        this.fontSize = emSize;
        this.fontStyle = style;
        // The old font is released to FontCache before the replacement is requested, so font
        // always refers to the one most recently obtained.
        FontCache.ReleaseFont(this.font);
        this.font = FontCache.GetFont(this.fontName, this.fontSize, this.fontStyle);
        // Measures into the local size rather than into labelSize, so the old size is still
        // available for the comparison at the end.
        if (this.autoHeight) {
            size.Width = this.labelSize.Width;
            using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
                }
                if (this.labelText != String.Empty) {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(size.Width, int.MaxValue), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    size.Height = this.textSize.Height;
                } else {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(size.Width, int.MaxValue), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    size.Height = this.textSize.Height;
                }
            }
            // The 21-pixel floor applies again when useMinimumHeight was given at construction.
            if (this.hasMinimumHeight && size.Height < 21) {
                size.Height = 21;
            }
        } else if (this.autoWidth) {
            size.Height = this.labelSize.Height;
            using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                }
                if (this.labelText != String.Empty) {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(int.MaxValue, size.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    size.Width = this.textSize.Width;
                } else {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(int.MaxValue, size.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                    size.Width = this.textSize.Width;
                }
            }
        } else {
            // Fixed mode copies labelSize unchanged, so the comparison at the end always takes the
            // single-Anchor path.
            size.Width = this.labelSize.Width;
            size.Height = this.labelSize.Height;
            using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                }
                if (this.labelText != String.Empty) {
                    if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(int.MaxValue, size.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                } else if (AppEnvironment.IsMonoRuntime) {
                    sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(int.MaxValue, size.Height), stringFormat);
                    this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                    this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                } else {
                    this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                }
            }
        }
        // Offsets come from the local size, which is the size labelSize is about to take.
        if (this.verticalAlign == 0) {
            this.textOffsetY = 0;
        } else if (this.verticalAlign == 1) {
            if (size.Height >= this.textSize.Height) {
                this.textOffsetY = (size.Height - this.textSize.Height) >> 1;
            } else {
                this.textOffsetY = -((this.textSize.Height - size.Height) >> 1);
            }
        } else {
            if (size.Height >= this.textSize.Height) {
                this.textOffsetY = (size.Height - this.textSize.Height);
            } else {
                this.textOffsetY = -(this.textSize.Height - size.Height);
            }
        }
        if (this.horizontalAlign == 0) {
            this.textOffsetX = 0;
        } else if (this.horizontalAlign == 1) {
            if (size.Width >= this.textSize.Width) {
                this.textOffsetX = (size.Width - this.textSize.Width) >> 1;
            } else {
                this.textOffsetX = -((this.textSize.Width - size.Width) >> 1);
            }
        } else {
            if (size.Width >= this.textSize.Width) {
                this.textOffsetX = (size.Width - this.textSize.Width);
            } else {
                this.textOffsetX = -(this.textSize.Width - size.Width);
            }
        }
        this.invalidated = true;
        // While suspended or constructing, the new size is stored silently. Otherwise, if the
        // label keeps or grows both sides it is stored and the owner notified once; if either side
        // shrinks, the owner is notified while the old, larger box is still current and again
        // after the new one is stored. Example: 100x30 to 100x21 takes the two-call path.
        if (!this.initializing) {
            if (this.suspendCount == 0) {
                if ((this.labelSize.Width <= size.Width) && (this.labelSize.Height <= size.Height)) {
                    this.labelSize = size;
                    ((IAnchorable) this.ownerControl).Anchor(this, false);
                } else {
                    ((IAnchorable) this.ownerControl).Anchor(this, false);
                    this.labelSize = size;
                    ((IAnchorable) this.ownerControl).Anchor(this, false);
                }
            } else {
                this.labelSize = size;
            }
        } else {
            this.labelSize = size;
        }
    }

    internal string GetText() {
        return this.labelText;
    }

    /// <summary>
    /// Same remeasuring and notification order as SetFont, driven by the text instead of the font;
    /// a null text throws.
    /// </summary>
    internal void SetText(string text) {
        System.Drawing.Size size = default(System.Drawing.Size);
        System.Drawing.StringFormat stringFormat = System.Drawing.StringFormat.GenericTypographic;
        System.Drawing.SizeF sizeF;
        sizeF = default(System.Drawing.SizeF);
        if (text == null) {
            throw new InvalidArgumentException();
        }
        // The text counts as changed only if it differs under both the ordinal string inequality
        // operator and the culture-sensitive CompareTo; strings CompareTo treats as equal are
        // ignored even when their characters differ.
        if ((this.labelText != text) && (this.labelText.CompareTo(text) != 0)) {
            this.labelText = text;
            if (this.autoHeight) {
                size.Width = this.labelSize.Width;
                using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                    if (AppEnvironment.IsMonoRuntime) {
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        stringFormat.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
                    }
                    // An empty new text is measured as one space, so clearing the text leaves an
                    // auto-height label one line tall, or 21 pixels with the minimum, instead of
                    // collapsing it.
                    if (this.labelText != String.Empty) {
                        if (AppEnvironment.IsMonoRuntime) {
                            sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(size.Width, int.MaxValue), stringFormat);
                            this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                        } else {
                            this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                        }
                        size.Height = this.textSize.Height;
                    } else {
                        if (AppEnvironment.IsMonoRuntime) {
                            sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(size.Width, int.MaxValue), stringFormat);
                            this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                        } else {
                            this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                        }
                        size.Height = this.textSize.Height;
                    }
                }
                if (this.hasMinimumHeight && (size.Height < 21)) {
                    size.Height = 21;
                }
            } else if (this.autoWidth) {
                // Auto-width labels take the new text's measured width, so the box can grow or
                // shrink sideways here.
                size.Height = this.labelSize.Height;
                using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                    if (AppEnvironment.IsMonoRuntime) {
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                    }
                    if (this.labelText != String.Empty) {
                        if (AppEnvironment.IsMonoRuntime) {
                            sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(int.MaxValue, size.Height), stringFormat);
                            this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                        } else {
                            this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                        }
                        size.Width = this.textSize.Width;
                    } else {
                        if (AppEnvironment.IsMonoRuntime) {
                            sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(int.MaxValue, size.Height), stringFormat);
                            this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                        } else {
                            this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                        }
                        size.Width = this.textSize.Width;
                    }
                }
            } else {
                size.Width = this.labelSize.Width;
                size.Height = this.labelSize.Height;
                using(System.Drawing.Graphics graphics = this.ownerControl.CreateGraphics()) {
                    if (AppEnvironment.IsMonoRuntime) {
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                    }
                    if (this.labelText != String.Empty) {
                        if (AppEnvironment.IsMonoRuntime) {
                            sizeF = graphics.MeasureString(this.labelText, this.font, new System.Drawing.Size(int.MaxValue, size.Height), stringFormat);
                            this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                            this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                        } else {
                            this.textSize = TextRenderer.MeasureText(graphics, this.labelText, this.font, new System.Drawing.Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                        }
                    } else if (AppEnvironment.IsMonoRuntime) {
                        sizeF = graphics.MeasureString(" ", this.font, new System.Drawing.Size(int.MaxValue, size.Height), stringFormat);
                        this.textSize = new System.Drawing.Size((int) sizeF.Width, (int) sizeF.Height);
                        this.textSize.Height = ((this.textSize.Height % this.font.Height) > 0) ? ((this.textSize.Height / this.font.Height + 1) * this.font.Height) : (this.textSize.Height);
                    } else {
                        this.textSize = TextRenderer.MeasureText(graphics, " ", this.font, new System.Drawing.Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                    }
                }
            }
            if (this.verticalAlign == 0) {
                this.textOffsetY = 0;
            } else if (this.verticalAlign == 1) {
                if (size.Height >= this.textSize.Height) {
                    this.textOffsetY = (size.Height - this.textSize.Height) >> 1;
                } else {
                    this.textOffsetY = -((this.textSize.Height - size.Height) >> 1);
                }
            } else {
                if (size.Height >= this.textSize.Height) {
                    this.textOffsetY = (size.Height - this.textSize.Height);
                } else {
                    this.textOffsetY = -(this.textSize.Height - size.Height);
                }
            }
            if (this.horizontalAlign == 0) {
                this.textOffsetX = 0;
            } else if (this.horizontalAlign == 1) {
                if (size.Width >= this.textSize.Width) {
                    this.textOffsetX = (size.Width - this.textSize.Width) >> 1;
                } else {
                    this.textOffsetX = -((this.textSize.Width - size.Width) >> 1);
                }
            } else {
                if (size.Width >= this.textSize.Width) {
                    this.textOffsetX = (size.Width - this.textSize.Width);
                } else {
                    this.textOffsetX = -(this.textSize.Width - size.Width);
                }
            }
            this.invalidated = true;
            // Same notification order as SetFont: one Anchor call when the box does not shrink,
            // otherwise one before and one after storing the new size.
            if (!this.initializing) {
                if (this.suspendCount == 0) {
                    if ((this.labelSize.Width <= size.Width) && (this.labelSize.Height <= size.Height)) {
                        this.labelSize = size;
                        ((IAnchorable) this.ownerControl).Anchor(this, false);
                    } else {
                        ((IAnchorable) this.ownerControl).Anchor(this, false);
                        this.labelSize = size;
                        ((IAnchorable) this.ownerControl).Anchor(this, false);
                    }
                } else {
                    this.labelSize = size;
                }
            } else {
                this.labelSize = size;
            }
        }
    }

    internal System.Drawing.Color GetForeColor() {
        return this.foreColor;
    }

    /// <summary>
    /// On Mono the old brush is released and one for the new colour fetched; a null old brush or a
    /// null new one throws InvalidStateException. Other runtimes only store the colour, which
    /// RenderText passes straight to TextRenderer.
    /// </summary>
    internal void SetForeColor(System.Drawing.Color color) {
        if (this.foreColor != color) {
            this.foreColor = color;
            if (AppEnvironment.IsMonoRuntime) {
                if (this.foreBrush != null) {
                    BrushCache.ReleaseBrush(this.foreBrush);
                } else {
                    throw new InvalidStateException();
                }
                this.foreBrush = BrushCache.GetBrush(color);
                if (this.foreBrush == null) {
                    throw new InvalidStateException();
                }
            }
            this.invalidated = true;
            if ((!this.initializing) && (this.suspendCount == 0)) {
                ((IAnchorable) this.ownerControl).Anchor(this, false);
            }
        }
    }

    internal System.Drawing.Color GetDisabledColor() {
        return this.disabledColor;
    }

    internal int GetVerticalAlign() {
        return this.verticalAlign;
    }

    /// <summary>
    /// Any value other than 1 or 2 becomes 0 (top). Only textOffsetY is recomputed, from the
    /// current labelSize and textSize without remeasuring, and the owner is notified even when the
    /// value did not change.
    /// </summary>
    internal void SetVerticalAlign(int align) {
        if (align == 2) {
            this.verticalAlign = 2;
        } else if (align == 1) {
            this.verticalAlign = 1;
        } else {
            this.verticalAlign = 0;
        }
        if (this.verticalAlign == 0) {
            this.textOffsetY = 0;
        } else if (this.verticalAlign == 1) {
            if (this.labelSize.Height >= this.textSize.Height) {
                this.textOffsetY = (this.labelSize.Height - this.textSize.Height) >> 1;
            } else {
                this.textOffsetY = -((this.textSize.Height - this.labelSize.Height) >> 1);
            }
        } else {
            if (this.labelSize.Height >= this.textSize.Height) {
                this.textOffsetY = (this.labelSize.Height - this.textSize.Height);
            } else {
                this.textOffsetY = -(this.textSize.Height - this.labelSize.Height);
            }
        }
        this.invalidated = true;
        if ((!this.initializing) && (this.suspendCount == 0)) {
            ((IAnchorable) this.ownerControl).Anchor(this, false);
        }
    }

    internal int GetHorizontalAlign() {
        return this.horizontalAlign;
    }

    /// <summary>
    /// Mirror of SetVerticalAlign for the X offset. Example: a 200-pixel label with 150-pixel text
    /// gets an offset of 25 when centred and 50 when right-aligned.
    /// </summary>
    internal void SetHorizontalAlign(int align) {
        if (align == 1) {
            this.horizontalAlign = 1;
        } else if (align == 2) {
            this.horizontalAlign = 2;
        } else {
            this.horizontalAlign = 0;
        }
        if (this.horizontalAlign == 0) {
            this.textOffsetX = 0;
        } else if (this.horizontalAlign == 1) {
            if (this.labelSize.Width >= this.textSize.Width) {
                this.textOffsetX = (this.labelSize.Width - this.textSize.Width) >> 1;
            } else {
                this.textOffsetX = -((this.textSize.Width - this.labelSize.Width) >> 1);
            }
        } else {
            if (this.labelSize.Width >= this.textSize.Width) {
                this.textOffsetX = (this.labelSize.Width - this.textSize.Width);
            } else {
                this.textOffsetX = -(this.textSize.Width - this.labelSize.Width);
            }
        }
        this.invalidated = true;
        if ((!this.initializing) && (this.suspendCount == 0)) {
            ((IAnchorable) this.ownerControl).Anchor(this, false);
        }
    }

    /// <summary>
    /// Follows the same steps as SetForeColor for disabledColor and disabledBrush, which RenderText
    /// uses when dragging is false or the owner is disabled.
    /// </summary>
    internal void SetDisabledColor(System.Drawing.Color color) {
        if (this.disabledColor != color) {
            this.disabledColor = color;
            if (AppEnvironment.IsMonoRuntime) {
                if (this.disabledBrush != null) {
                    BrushCache.ReleaseBrush(this.disabledBrush);
                } else {
                    throw new InvalidStateException();
                }
                this.disabledBrush = BrushCache.GetBrush(color);
                if (this.disabledBrush == null) {
                    throw new InvalidStateException();
                }
            }
            this.invalidated = true;
            if ((!this.initializing) && (this.suspendCount == 0)) {
                ((IAnchorable) this.ownerControl).Anchor(this, false);
            }
        }
    }

    /// <summary>
    /// Text origin in owner coordinates: labelLocation plus the alignment offsets, which are
    /// negative when the text overflows the box.
    /// </summary>
    internal System.Drawing.Point GetTextLocation() {
        return new System.Drawing.Point(this.labelLocation.X + this.textOffsetX, this.labelLocation.Y + this.textOffsetY);
    }

    internal System.Drawing.Size GetTextSize() {
        return this.textSize;
    }

    /// <summary>
    /// GetBoundsRectangle covers the label box; GetTextRectangle covers only the measured text at
    /// its aligned position, the same rectangle Draw tests against the clip.
    /// </summary>
    internal System.Drawing.Rectangle GetBoundsRectangle() {
        return new System.Drawing.Rectangle(this.labelLocation, this.labelSize);
    }

    internal System.Drawing.Rectangle GetTextRectangle() {
        return new System.Drawing.Rectangle(new System.Drawing.Point(this.labelLocation.X + this.textOffsetX, this.labelLocation.Y + this.textOffsetY), this.textSize);
    }

    /// <summary>
    /// Moves the text rectangle's corner 8 pixels left and up and adds 8 to each side length.
    /// Example: text at (10,20) sized 50x13 gives (2,12) sized 58x21, so the right edge stays at 60
    /// and the bottom edge at 33.
    /// </summary>
    internal System.Drawing.Rectangle GetHitRectangle() {
        return new System.Drawing.Rectangle(this.labelLocation.X + this.textOffsetX - 8, this.labelLocation.Y + this.textOffsetY - 8, this.textSize.Width + 8, this.textSize.Height + 8);
    }

    /// <summary>
    /// A point inside the hit rectangle counts only when pressed is set and the owner is active;
    /// otherwise the answer is false whatever the position.
    /// </summary>
    internal bool HitTest(System.Drawing.Point point) {
        if (this.GetHitRectangle().Contains(point)) {
            if (this.IsPressed() && this.IsActive()) {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Paints only when no Show is pending, pressed is set and the owner is active, and only if the
    /// clip touches the text rectangle; a clip that misses the text leaves invalidated set.
    /// </summary>
    public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        if (((this.suspendCount == 0) && this.IsPressed()) && this.IsActive()) {
            if (clip.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(this.labelLocation.X + this.textOffsetX, this.labelLocation.Y + this.textOffsetY), this.textSize))) {
                this.RenderText(graphics, clip);
            }
        }
    }

    /// <summary>
    /// Repeats the checks from Draw, then clears invalidated before drawing, even when graphics is
    /// null or the text is empty and nothing is drawn.
    /// </summary>
    private void RenderText(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
        System.Drawing.StringFormat stringFormat = System.Drawing.StringFormat.GenericTypographic;
        if (((this.suspendCount == 0) && this.IsPressed()) && this.IsActive()) {
            this.invalidated = false;
            if ((graphics != null) && (this.labelText != String.Empty)) {
                if (AppEnvironment.IsMonoRuntime) {
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    // On Mono, a text height of exactly one font line selects NoWrap and anything
                    // taller selects NoClip, the two flag sets the measuring code uses.
                    if (this.textSize.Height == this.font.Height) {
                        stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
                    } else {
                        stringFormat.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
                    }
                    // The layout rectangle starts at the aligned text origin and ends at the
                    // label's right and bottom edges, so a negative offset makes it larger than
                    // the label. foreBrush is used only when dragging is set and the owner is
                    // enabled.
                    graphics.DrawString(this.labelText, this.font, ((this.dragging && ((IControlElement) this.ownerControl).IsEnabled())) ? this.foreBrush : this.disabledBrush, new System.Drawing.RectangleF(this.labelLocation.X + this.textOffsetX, this.labelLocation.Y + this.textOffsetY, this.labelSize.Width - this.textOffsetX, this.labelSize.Height - this.textOffsetY), stringFormat);
                } else {
                    // TextRenderer gets the same rectangle and the flags used for measuring, a
                    // transparent background, and foreColor or disabledColor chosen by the same
                    // rule.
                    TextRenderer.DrawText(graphics, this.labelText, this.font, new System.Drawing.Rectangle(this.labelLocation.X + this.textOffsetX, this.labelLocation.Y + this.textOffsetY, this.labelSize.Width - this.textOffsetX, this.labelSize.Height - this.textOffsetY), (this.dragging && ((IControlElement) this.ownerControl).IsEnabled()) ? this.foreColor : this.disabledColor, System.Drawing.Color.Transparent, TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
                }
            }
        }
    }

    /// <summary>
    /// Show and Arrange must be paired: each Show raises the suspend count that holds back Anchor
    /// calls and Draw.
    /// </summary>
    public void Show() {
        this.suspendCount++;
    }

    /// <summary>
    /// Throws when there is no matching Show. When the count reaches zero with a change still
    /// undrawn and construction over, the owner gets one Anchor call covering everything changed
    /// while suspended.
    /// </summary>
    public void Arrange() {
        this.suspendCount--;
        if (this.suspendCount < 0) {
            throw new InvalidStateException();
        }
        if (((this.suspendCount == 0) && this.invalidated) && !this.initializing) {
            ((IAnchorable) this.ownerControl).Anchor(this, false);
        }
    }

    /// <summary>
    /// Always throws; CreateInternal calls SetParent on the owner, passing the new label, never on
    /// the label itself.
    /// </summary>
    public void SetParent(IControlElement parent) {
        throw new InvalidStateException();
    }

    public void SetBackColor(Color color) {
    }

    /// <summary>
    /// Returns the current Show/Arrange suspend depth.
    /// </summary>
    public int GetKind() {
        return this.suspendCount;
    }

    public bool IsLocked() {
        return false;
    }

    public bool IsReadOnly() {
        return false;
    }

    /// <summary>
    /// Only the outermost call swaps in the wait cursor and remembers the previous one. Example:
    /// Update, Update, Repaint leaves the wait cursor in place; the second Repaint restores the
    /// saved cursor.
    /// </summary>
    public void Update() {
        this.busyCount++;
        if (this.busyCount == 1) {
            this.savedCursor = this.currentCursor;
            this.currentCursor = AppEnvironment.WaitCursor;
        }
    }

    /// <summary>
    /// An unmatched call throws once the count drops below zero; reaching zero restores the cursor
    /// saved by the first Update.
    /// </summary>
    public void Repaint() {
        this.busyCount--;
        if (this.busyCount < 0) {
            throw new InvalidStateException();
        }
        if (this.busyCount == 0) {
            this.currentCursor = this.savedCursor;
        }
    }

    /// <summary>
    /// While the wait cursor is showing, callers get the cursor that will be restored rather than
    /// the wait cursor itself.
    /// </summary>
    public System.Windows.Forms.Cursor GetCursor() {
        if (this.currentCursor == AppEnvironment.WaitCursor) {
            return this.savedCursor;
        }
        return this.currentCursor;
    }

    /// <summary>
    /// Rejects null and the wait cursor, which only Update installs. During an Update the new
    /// cursor becomes the one to restore, so it takes effect at the final Repaint instead of
    /// replacing the wait cursor.
    /// </summary>
    public void SetCursor(System.Windows.Forms.Cursor cursor) {
        if (cursor == null) {
            throw new InvalidArgumentException();
        }
        if (cursor == AppEnvironment.WaitCursor) {
            throw new InvalidArgumentException();
        }
        if (this.currentCursor == AppEnvironment.WaitCursor) {
            this.savedCursor = cursor;
        } else {
            this.currentCursor = cursor;
        }
    }

    /// <summary>
    /// Returns the current Update/Repaint depth.
    /// </summary>
    public int GetLayer() {
        return this.busyCount;
    }

    #endregion 

    #region Internal Methods

    /// <summary>
    /// Builds a label with visible and enabled both true.
    /// </summary>
    internal static TextLabel Create(IControlElement owner, string text, System.Drawing.Point location, bool useMinimumHeight, System.Drawing.Size size) {
        return CreateInternal(owner, text, location, useMinimumHeight, size, true, true);
    }

    /// <summary>
    /// Passes the caller's flag as visible and always true as enabled.
    /// </summary>
    internal static TextLabel CreateWithEnabled(IControlElement owner, string text, System.Drawing.Point location, bool useMinimumHeight, System.Drawing.Size size, bool visible) {
        return CreateInternal(owner, text, location, useMinimumHeight, size, visible, true);
    }

    /// <summary>
    /// Constructs the label, then calls SetParent on the owner with it; if the constructor throws,
    /// the owner's SetParent is never reached.
    /// </summary>
    internal static TextLabel CreateInternal(IControlElement owner, string text, System.Drawing.Point location, bool useMinimumHeight, System.Drawing.Size size, bool visible, bool enabled) {
        TextLabel label = null;
        label = new TextLabel(owner, text, location, useMinimumHeight, size, visible, enabled);
        owner.SetParent(label);
        return label;
    }

    #endregion

    #endregion 
} // TextLabel
