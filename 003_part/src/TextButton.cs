/*
 * Draws one piece of text as a clickable element inside a host control and routes mouse and
 * keyboard activations to one of two handler kinds. The static factories build the button and then
 * pass it to the parent's SetParent. The private constructor measures the text, fixes the size and
 * the alignment offsets, and then adds the instance to a shared static registry guarded by a lock.
 * Setters that change text, font, size, location, alignment, color or flags mark a redraw and
 * notify the host through IKeyHandler.ProcessKeyState, except while the constructor is running or
 * layout is suspended by Show and Arrange. Drawing and hit testing depend on the pressed flag and
 * the host's IsActive. Invoking also depends on the dragging flag and the host's IsEnabled, and
 * for mouse clicks on a busy count of zero.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;

/// <summary>
/// Implements IControlElement for a text element that has no window of its own. It draws into the
/// host control it was created on and reads state from it, and all of its size, location and offset
/// fields are in that host's pixel coordinates.
/// </summary>
internal sealed class TextButton : IControlElement
{
	/// <summary>
	/// Handler kind that receives the clicked button. A button holds either this kind or
	/// SimpleClickHandler; the constructor rejects having both or neither.
	/// </summary>
	public delegate void ClickHandler(TextButton button);
	public delegate void SimpleClickHandler();
	/// <summary>
	/// Margin around the text used for hit testing; GetHitBounds applies the same 8 as a literal.
	/// </summary>
	public const int HitSlop = 8;
	public const int StateIdle = 0;
	public const int StateHover = 1;
	public const int StatePressed = 2;
	public const int AlignNear = 0;
	public const int AlignCenter = 1;
	public const int AlignFar = 2;
	/// <summary>
	/// Cursor to restore when the busy count drops back to zero; while the button is busy,
	/// SetCursor writes here instead of to cursor.
	/// </summary>
	private	Cursor	savedCursor			= Cursors.Default;
	private	Cursor	cursor				= Cursors.Default;
	/// <summary>
	/// True until the last step of the constructor. While it is set, no setter notifies the host,
	/// so building the button fires no ProcessKeyState calls.
	/// </summary>
	private	bool	initializing		= true;
	private	CollapsiblePanel	owningPanel	= null;
	/// <summary>
	/// Set by every visual change and cleared only by DrawItemLocal. Arrange checks it to decide
	/// whether leaving a suspended layout needs a host notification.
	/// </summary>
	private	bool	needsRedraw			= false;
	/// <summary>
	/// Nesting depth of Update and Repaint. While it is above zero, TryClick runs no handler and
	/// the cursor field holds the wait cursor.
	/// </summary>
	private	int		busyCount			= 0;
	private	ClickHandler		clickHandler		= null;
	private	SimpleClickHandler	simpleClickHandler	= null;
	private	Control	host				= null;
	/// <summary>
	/// Together with autoWidth, records which dimension is derived from the text; the sizing code
	/// never sets both to true, and SetFont and SetText re-measure according to these flags.
	/// </summary>
	private	bool	autoHeight			= false;
	private	bool	autoWidth			= false;
	/// <summary>
	/// In auto-height mode only, raises the measured height to at least 21 pixels.
	/// </summary>
	private	bool	enforceMinimumHeight	= false;
	/// <summary>
	/// Starts true and is switched by Reset and Deactivate. Draw, HitTest, TryClick and Invoke all
	/// require it to be true.
	/// </summary>
	private	bool	pressed				= true;
	/// <summary>
	/// Starts true and is switched by BeginDrag and EndDrag, and so by SetVisible. Invoking
	/// requires it, and DrawItemLocal uses it with the host's IsEnabled to pick the normal or the
	/// disabled color.
	/// </summary>
	private	bool	dragging			= true;
	private	Size	size				= new Size();
	/// <summary>
	/// Measured extent of the text, or of a single space when the text is empty. It feeds the
	/// alignment offsets, the text bounds and the hit bounds.
	/// </summary>
	private	Size	textSize			= new Size();
	private	Point	location			= new Point();
	private	Color	textColor			= Color.Black;
	/// <summary>
	/// Brushes are taken from BrushCache only on the Mono runtime, where text is drawn with
	/// Graphics.DrawString. Elsewhere they stay null and TextRenderer uses the colors directly.
	/// </summary>
	private	Brush	textBrush			= null;
	private	Color	disabledColor		= Color.Silver;
	private	Brush	disabledBrush		= null;
	private	String	fontName			= "Verdana";
	private	float	fontSize			= 8.0f;
	private	FontStyle	fontStyle		= FontStyle.Regular;
	private	Font	font				= null;
	private	String	text				= string.Empty;
	/// <summary>
	/// Alignment codes follow AlignNear, AlignCenter and AlignFar; vertical alignment starts
	/// centered and horizontal alignment starts near.
	/// </summary>
	private	int		verticalAlign		= 1;
	/// <summary>
	/// Pixel shift of the text's top-left corner from location. It is negative when the text is
	/// larger than the box and the alignment is not near.
	/// </summary>
	private	int		textOffsetY			= 0;
	private	int		horizontalAlign		= 0;
	private	int		textOffsetX			= 0;
	/// <summary>
	/// Nesting depth of Show and Arrange; while it is above zero, no host notification and no
	/// drawing happen.
	/// </summary>
	private	int		layoutSuspendCount	= 0;

	/// <summary>
	/// Guards registry; Register spins on TryEnter until it receives a nonzero token.
	/// </summary>
	private static	CriticalLock	registryLock	= new CriticalLock();
	/// <summary>
	/// Process-wide list of constructed buttons, grown by 1024 slots whenever it is full; free
	/// slots hold null.
	/// </summary>
	private static	TextButton[]	registry		= new TextButton[1024];
	static TextButton()
	{
		for (int index1 = 0; index1 < registry.Length; index1++)
		{
			registry[index1] = null;
		}
	}
	/// <summary>
	/// Builds a visible, enabled button whose handler receives the button itself.
	/// </summary>
	internal static TextButton CreateClickable(IControlElement parent, string text1, ClickHandler handler, Point point1, bool minimumHeight1, Size size1)
	{
		return CreateClickableFull(parent, text1, handler, point1, minimumHeight1, size1, true, true);
	}
	internal static TextButton CreateClickableEnabled(IControlElement parent, string text1, ClickHandler handler, Point point1, bool minimumHeight1, Size size1, bool visible1)
	{
		return CreateClickableFull(parent, text1, handler, point1, minimumHeight1, size1, visible1, true);
	}
	/// <summary>
	/// Constructs the button and only then passes it to the parent's SetParent, so the parent sees
	/// a button that is already measured and registered.
	/// </summary>
	internal static TextButton CreateClickableFull(IControlElement parent, string text1, ClickHandler handler, Point point1, bool minimumHeight1, Size size1, bool visible1, bool enabled1) {
		TextButton button = null;
		button = new TextButton(parent,text1,handler,null,point1,minimumHeight1,size1,visible1,enabled1);
		parent.SetParent(button);
		return button;
	}

	/// <summary>
	/// Same as CreateClickable, but with a handler that takes no arguments.
	/// </summary>
	internal static TextButton CreateSimple(IControlElement parent, string text1, SimpleClickHandler handler, Point point1, bool minimumHeight1, Size size1)
	{
		return CreateSimpleFull(parent, text1, handler, point1, minimumHeight1, size1, true, true);
	}
	internal static TextButton CreateSimpleEnabled(IControlElement parent, string text1, SimpleClickHandler handler, Point point1, bool minimumHeight1, Size size1, bool visible1)
	{
		return CreateSimpleFull(parent, text1, handler, point1, minimumHeight1, size1, visible1, true);
	}
	/// <summary>
	/// Constructs the button with a parameterless handler and then passes it to the parent's
	/// SetParent.
	/// </summary>
	internal static TextButton CreateSimpleFull(IControlElement parent, string text1, SimpleClickHandler handler, Point point1, bool minimumHeight1, Size size1, bool visible1, bool enabled1) {
		TextButton button = null;
		button = new TextButton(parent,text1,null,handler,point1,minimumHeight1,size1,visible1,enabled1);
		parent.SetParent(button);
		return button;
	}

	/// <summary>
	/// Validates the arguments, then measures and positions the text in one of three sizing modes,
	/// chosen by which dimension of size1 is zero. A height of 0 fixes the width and wraps the text
	/// to find the height. A width of 0 fixes the height and takes the width from one unwrapped
	/// line. A size with both dimensions nonzero is kept, and the text is measured only for
	/// alignment.
	/// </summary>
	private TextButton(IControlElement parent, string text1, ClickHandler clickHandler1, SimpleClickHandler simpleClickHandler1, Point point1, bool minimumHeight1, Size size1, bool visible1, bool enabled1)
	{
		StringFormat	format		= StringFormat.GenericTypographic;
		SizeF			measured	= new SizeF();

		// The text may be empty but not null. A zero-by-zero size is rejected because both
		// dimensions cannot be derived at the same time.
		if ( text1 == null			) throw new InvalidArgumentException();
		if ( size1.Height == 0
			&& size1.Width == 0	) throw new InvalidArgumentException();
		if ( parent == null			) throw new InvalidArgumentException();
		// The parent must be an IKeyHandler, since every change notification goes through it, and
		// a Control, because of the cast to host below.
		if ( !(parent is IKeyHandler) 		) throw new InvalidArgumentException();

		// Exactly one handler kind must be given; the click paths call simpleClickHandler whenever
		// clickHandler is null.
		if (clickHandler1 == null && simpleClickHandler1 == null) throw new InvalidArgumentException();
		if (clickHandler1 != null && simpleClickHandler1 != null) throw new InvalidArgumentException();

		// Suspends layout so the SetVisible and SetEnabled calls further down queue no
		// notifications; the matching Arrange follows them.
		Show();

		clickHandler = clickHandler1;
		simpleClickHandler = simpleClickHandler1;
		enforceMinimumHeight = minimumHeight1;

		// color related code
		if (AppEnvironment.IsMonoRuntime)
		{
			// On Mono the brushes must come from the cache, and a null brush aborts construction.
			textBrush = BrushCache.GetBrush(textColor);
			if (textBrush == null) throw new InvalidStateException();

			disabledBrush = BrushCache.GetBrush(disabledColor);
			if (disabledBrush == null) throw new InvalidStateException();
		}

		location = point1;
		text = text1;

		host = (Control)parent;

		// The font comes from FontCache, and SetFont hands it back to the cache when it is
		// replaced.
		font = FontCache.GetFont(fontName, fontSize, fontStyle);

		// Auto-height mode keeps the given width and takes the height from the text wrapped to
		// that width.
		if (size1.Height == 0)
		{
			autoHeight = true;
			autoWidth = false;
			
			size.Width = size1.Width;

			// A temporary Graphics of the host is used for measurement and is disposed at the end
			// of the using block.
			using (Graphics graphics = host.CreateGraphics())
			{
				if (AppEnvironment.IsMonoRuntime)
				{
					// On Mono the text is measured with anti-aliased GDI+ and a typographic
					// format. NoClip here allows wrapped lines, while the other two modes use
					// NoWrap to measure a single line.
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					format.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
				}
				
				// An empty text is measured as a single space so the box still gets one line of
				// height. Off Mono, TextRenderer measures with WordBreak inside the given width.
				if (text != string.Empty)
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						// Measures inside the fixed width with unlimited height.
						measured = graphics.MeasureString(text, font, (new Size(size.Width, int.MaxValue)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						// Rounds the measured height up to whole font lines. For a measured height
						// of 30 and a font height of 13, 30 % 13 = 4, so the height becomes (30 /
						// 13 + 1) * 13 = 39.
						textSize.Height = (textSize.Height % font.Height > 0) ? ( (textSize.Height / font.Height) + 1 ) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					
					// The derived height follows the text exactly before the minimum below is
					// applied.
					size.Height = textSize.Height;
				}
				else
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(" ", font, new Size(size.Width, int.MaxValue), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					
					size.Height = textSize.Height;
				}
			}
			
			// For example, a single line measured at 13 pixels becomes 21 when
			// enforceMinimumHeight is set.
			if (enforceMinimumHeight && size.Height < 21) size.Height = 21;
		}
		else if (size1.Width == 0)
		{
			// Auto-width mode keeps the given height and takes the width from the text measured on
			// an unbounded width.
			autoHeight = false;
			autoWidth = true;
			size.Height = size1.Height;

			using (Graphics graphics = host.CreateGraphics())
			{
				if (AppEnvironment.IsMonoRuntime)
				{
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					// NoWrap keeps the Mono measurement on one line, so the measured width covers
					// the whole text.
					format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
				}

				if (text != string.Empty)
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(text, font, (new Size(int.MaxValue, size.Height)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else  textSize = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					
					// The box width becomes exactly the measured text width, so in this mode the
					// horizontal offset comes out as 0 for any alignment.
					size.Width = textSize.Width;
				}
				else
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(" ", font, new Size(int.MaxValue, size.Height), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					
					size.Width = textSize.Width;
				}
			}
		}
		else
		{
			// Fixed mode keeps size1 and measures the text only for the offsets below; text larger
			// than the box gives negative offsets.
			autoHeight = false;
			autoWidth = false;

			size = size1;

			using (Graphics graphics = host.CreateGraphics())
			{
				if (AppEnvironment.IsMonoRuntime)
				{
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
				}

				if (text != string.Empty)
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(text, font, (new Size(int.MaxValue, size.Height)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
				}
				else
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(" ", font, new Size(int.MaxValue, size.Height), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
				}
			}
		}
		
		// vertical ...
		if (verticalAlign == 0) textOffsetY = 0;
		else if (verticalAlign == 1)
		{
			// Centering halves the slack with a shift. A box height of 21 and a text height of 13
			// give (21 - 13) >> 1 = 4. When the text is taller, for example 13 in a box of 10, the
			// offset is -((13 - 10) >> 1) = -1.
			if (size.Height >= textSize.Height) textOffsetY = (size.Height - textSize.Height) >> 1;
			else textOffsetY = -((textSize.Height - size.Height) >> 1);
		}
		else
		{
			// Far alignment puts the text against the bottom edge; a box of 21 and text of 13 give
			// an offset of 8.
			if (size.Height >= textSize.Height) textOffsetY = size.Height - textSize.Height;
			else textOffsetY = -(textSize.Height - size.Height);
		}

		// horizontal ...
		if (horizontalAlign == 0) textOffsetX = 0;
		else if (horizontalAlign == 1)
		{
			// With a box width of 100 and a text width of 61, the centered offset is 39 >> 1 = 19.
			if (size.Width >= textSize.Width) textOffsetX = (size.Width - textSize.Width) >> 1;
			else textOffsetX = -((textSize.Width - size.Width) >> 1);
		}
		else
		{
			if (size.Width >= textSize.Width) textOffsetX = size.Width - textSize.Width;
			else textOffsetX = -(textSize.Width - size.Width);
		}

		// True values set pressed and dragging, which both already start as true, so only false
		// values change a flag here.
		SetVisible(visible1);
		SetEnabled(enabled1);

		// Ends the suspension begun by Show. No notification is sent because initializing is still
		// true.
		Arrange();
		 
		// Registration comes last, so a constructor that throws earlier leaves nothing in the
		// registry.
		Register(this);
		
		// From this point on, setters notify the host.
		initializing = false;
	}

	/// <summary>
	/// Puts the button into the first free registry slot while holding registryLock, and grows the
	/// array when no slot is free.
	/// </summary>
	private static void Register(TextButton button)
	{
		int lockToken = 0;
		TextButton[] previous = null;
		
		if (button == null) throw new InvalidArgumentException();

		try
		{
			// Busy-waits until TryEnter hands out a nonzero token; the same token is needed to
			// Exit.
			do {registryLock.TryEnter(ref lockToken);} while (lockToken == 0);
			
			// A button already in the registry raises InvalidStateException. The catch below
			// absorbs it after releasing the lock, so the registry stays unchanged.
			for (int index1 = 0; index1 < registry.Length; index1++)
				if (ReferenceEquals(registry[index1],button)) throw new InvalidStateException();
		
			for (int index1 = 0; index1 < (registry.Length); index1++)
				if (registry[index1] == null) 
				{
					// Releases the lock and returns as soon as a free slot is filled.
					registry[index1] = button;
					registryLock.Exit(lockToken);
					return;
				}
		
			// No free slot is left, so the array grows by 1024. With 1024 full slots, the new
			// array has 2048 and the button goes into slot 1024.
			previous = registry;
			registry = new TextButton[previous.Length + 1024];
		
			for (int index1 = 0; index1 < previous.Length; index1++)
			{
				registry[index1] = previous[index1];
				// Each old slot is cleared after its entry is copied.
				previous[index1] = null;
			}
			
			registry[previous.Length] = button;
			
			for (int index1 = previous.Length + 1; index1 < (registry.Length); index1++) registry[index1] = null;

			previous = null;
			registryLock.Exit( lockToken );
		}
		catch (Exception)
		{
			// Any exception inside the try is caught here. The lock is released only if it was
			// acquired, and the exception is not rethrown.
			if (lockToken != 0) registryLock.Exit( lockToken );
		}
	}

	public Point Location()
	{
		return location;
	}
	
	public Control GetHostControl()
	{
		return host;
	}

	public Size ElementSize()
	{
		return size;
	}

	/// <summary>
	/// Moves the button; the text offsets are relative to location, so they need no recomputation.
	/// SetLocation, SetSize, SetLeft and SetTop pass true to ProcessKeyState, and all other changes
	/// pass false.
	/// </summary>
	public void SetLocation(Point point1)
	{
		location = point1;

		needsRedraw = true;

		if (!initializing && layoutSuspendCount == 0)	(host as IKeyHandler).ProcessKeyState(this,true);
	}

	/// <summary>
	/// Applies the same three sizing modes as the constructor, chosen by which dimension of size1
	/// is zero, and recomputes both offsets. A zero-by-zero size is not rejected here; it takes the
	/// auto-height path with a width of zero.
	/// </summary>
	public void SetSize(Size size1)
	{
		StringFormat	format		= StringFormat.GenericTypographic;
		SizeF			measured	= new SizeF();

		// The field is overwritten first so the auto paths keep the given fixed dimension.
		size = size1;

		if (size1.Height == 0)
		{
			autoHeight = true;
			autoWidth = false;
			
			size.Width = size1.Width;

			using (Graphics graphics = host.CreateGraphics())
			{
				if (AppEnvironment.IsMonoRuntime)
				{
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					format.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
				}

				if (text != string.Empty)
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(text, font, (new Size(size.Width, int.MaxValue)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					size.Height = textSize.Height;
				}
				else
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(" ", font, new Size(size.Width, int.MaxValue), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					size.Height = textSize.Height;
				}
			}
			
			if (enforceMinimumHeight && size.Height < 21) size.Height = 21;
		}
		else if (size1.Width == 0)
		{
			autoHeight = false;
			autoWidth = true;
			size.Height = size1.Height;

			using (Graphics graphics = host.CreateGraphics())
			{
				if (AppEnvironment.IsMonoRuntime)
				{
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
				}

				if (text != string.Empty)
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(text, font, (new Size(int.MaxValue, size.Height)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					size.Width = textSize.Width;
				}
				else
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(" ", font, new Size(int.MaxValue, size.Height), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					size.Width = textSize.Width;
				}
			}
		}
		else
		{
			autoHeight = false;
			autoWidth = false;

			size = size1;
			
			using (Graphics graphics = host.CreateGraphics())
			{	
				if (AppEnvironment.IsMonoRuntime)
				{
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
				}

				if (text != string.Empty)
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(text, font, (new Size(int.MaxValue, size.Height)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
				}
				else
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(" ", font, new Size(int.MaxValue, size.Height), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
				}
			}
		}

		// vertical ...
		if (verticalAlign == 0) textOffsetY = 0;
		else if (verticalAlign == 1)
		{
			if (size.Height >= textSize.Height) textOffsetY = (size.Height - textSize.Height) >> 1;
			else textOffsetY = -((textSize.Height - size.Height) >> 1);
		}
		else
		{
			if (size.Height >= textSize.Height) textOffsetY = size.Height - textSize.Height;
			else textOffsetY = -(textSize.Height - size.Height);
		}

		// horizontal ...
		if (horizontalAlign == 0) textOffsetX = 0;
		else if (horizontalAlign == 1)
		{
			if (size.Width >= textSize.Width) textOffsetX = (size.Width - textSize.Width) >> 1;
			else textOffsetX = -((textSize.Width - size.Width) >> 1);
		}
		else
		{
			if (size.Width >= textSize.Width) textOffsetX = size.Width - textSize.Width;
			else textOffsetX = -(textSize.Width - size.Width);
		}

		// Marks the change so a suspended layout reports it when Arrange runs.
		needsRedraw = true;

		if (!initializing && layoutSuspendCount == 0) (host as IKeyHandler).ProcessKeyState(this,true);
	}

	/// <summary>
	/// Replaces only the width. The height, mode flags, text size and offsets keep their values
	/// from the previous size. A width below 1 is rejected.
	/// </summary>
	public void SetLeft(int width)
	{
		if (width < 1) throw new InvalidArgumentException();

		size = new Size(width,size.Height);
		
		needsRedraw = true;

		if (!initializing && layoutSuspendCount == 0) (host as IKeyHandler).ProcessKeyState(this,true);
	}

	/// <summary>
	/// Replaces only the height, leaving the offsets as they were derived for the previous size; a
	/// height below 1 is rejected.
	/// </summary>
	public void SetTop(int height)
	{
		if (height < 1) throw new InvalidArgumentException();
		
		size = new Size(size.Width,height);

		needsRedraw = true;

		if (!initializing && layoutSuspendCount == 0) (host as IKeyHandler).ProcessKeyState(this,true);
	}

	public int Width()
	{
		return size.Width;
	}

	public int Height()
	{
		return size.Height;
	}

	/// <summary>
	/// Returns the pressed flag, which gates drawing, hit testing and keyboard invocation.
	/// </summary>
	public bool IsPressed()
	{
		return pressed;
	}

	/// <summary>
	/// Sets pressed to true if it was false, marks a redraw and notifies the host; when the flag is
	/// already true, nothing happens.
	/// </summary>
	public void Deactivate()
	{
		if (!pressed)
		{
			pressed = true;
			
			needsRedraw = true;

			if (!initializing && layoutSuspendCount == 0) (host as IKeyHandler).ProcessKeyState(this,false);
		}
	}

	/// <summary>
	/// Clears pressed if it was true, marks a redraw and notifies the host; when the flag is
	/// already false, nothing happens.
	/// </summary>
	public void Reset()
	{
		if (pressed)
		{
			pressed = false;
			needsRedraw = true;

			if (!initializing && layoutSuspendCount == 0) (host as IKeyHandler).ProcessKeyState(this,false);
		}
	}

	/// <summary>
	/// Toggles pressed: false becomes true through Deactivate, and true becomes false through
	/// Reset.
	/// </summary>
	public void Activate()
	{
		if (!pressed) Deactivate();
		else Reset();
	}

	/// <summary>
	/// Maps true to Deactivate and false to Reset, so it sets the pressed flag, not the host state
	/// that IsEnabled reports.
	/// </summary>
	public void SetEnabled(bool enabled1)
	{
		if (enabled1) Deactivate();
		else Reset();
	}

	/// <summary>
	/// Reads the host, not this button; the host is the parent, which is an IControlElement.
	/// </summary>
	public bool IsEnabled()
	{
		return (host as IControlElement).IsEnabled();
	}

	public bool IsActive()
	{
		return (host as IControlElement).IsActive();
	}

	public bool IsDragging()
	{
		return dragging;
	}

	/// <summary>
	/// Sets dragging to true if it was false, marks a redraw and notifies the host.
	/// </summary>
	public void BeginDrag()
	{
		if (!dragging)
		{
			dragging = true;
			needsRedraw = true;

			if (!initializing && layoutSuspendCount == 0) (host as IKeyHandler).ProcessKeyState(this,false);
		}
	}

	/// <summary>
	/// Clears dragging if it was true; afterwards the invoke paths refuse to run the handler.
	/// </summary>
	public void EndDrag()
	{
		if (dragging)
		{
			dragging = false;
			needsRedraw = true;

			if (!initializing && layoutSuspendCount == 0) (host as IKeyHandler).ProcessKeyState(this,false);
		}
	}

	/// <summary>
	/// Toggles dragging through BeginDrag or EndDrag.
	/// </summary>
	public void Collapse()
	{
		if (!dragging) BeginDrag();
		else EndDrag();
	}

	/// <summary>
	/// Maps true to BeginDrag and false to EndDrag, so it controls the dragging flag that the
	/// invoke paths and the draw color depend on.
	/// </summary>
	public void SetVisible(bool visible1)
	{
		if (visible1) BeginDrag();
		else EndDrag();
	}

	/// <summary>
	/// Replaces the font and re-measures in the mode recorded by autoHeight and autoWidth. In fixed
	/// mode only the text size and offsets change.
	/// </summary>
	internal void SetFont(string fontName1, float textSize1, FontStyle fontStyle1)
	{
		StringFormat	format		= StringFormat.GenericTypographic;
		SizeF			measured	= new SizeF();

		// The name must be non-empty and the size at least 5. The style must be exactly one of
		// five single values, so combined flags such as Bold | Italic are rejected.
		if (fontName1 == null	|| fontName1 == string.Empty	) throw new InvalidArgumentException();
		if (textSize1 < 5	) throw new InvalidArgumentException();
		if (fontStyle1 != FontStyle.Bold 
			&& fontStyle1 != FontStyle.Italic
			&& fontStyle1 != FontStyle.Regular
			&& fontStyle1 != FontStyle.Strikeout
			&& fontStyle1 != FontStyle.Underline) throw new InvalidArgumentException();

		// Returns early when the name (compared with the current culture's CompareTo), the size
		// and the style all match.
		if (fontName.CompareTo(fontName1) == 0 && fontSize == textSize1 && fontStyle == fontStyle1) return;

		fontName = fontName1;
		fontSize = textSize1;
		fontStyle = fontStyle1;

		// The old font goes back to FontCache before the new one is requested.
		FontCache.ReleaseFont(font);
		font = FontCache.GetFont(fontName,fontSize,fontStyle);

		if (autoHeight)
		{
			using (Graphics graphics = host.CreateGraphics())
			{	
				if (AppEnvironment.IsMonoRuntime)
				{
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					format.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
				}

				if (text != string.Empty)
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(text, font, (new Size(size.Width, int.MaxValue)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					size.Height = textSize.Height;
				}
				else
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(" ", font, (new Size(size.Width, int.MaxValue)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					size.Height = textSize.Height;
				}
			}
			
			// As in the constructor, the minimum of 21 applies only when the height is derived
			// from the text.
			if (enforceMinimumHeight && size.Height < 21) size.Height = 21;
		}
		else if (autoWidth)
		{
			using (Graphics graphics = host.CreateGraphics())
			{	
				if (AppEnvironment.IsMonoRuntime)
				{
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
				}

				if (text != string.Empty)
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(text, font, (new Size(int.MaxValue, size.Height)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					size.Width = textSize.Width;
				}
				else
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(" ", font, new Size(int.MaxValue, size.Height), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else	textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					size.Width = textSize.Width;
				}
			}
		}
		else
		{
			using (Graphics graphics = host.CreateGraphics())
			{	
				if (AppEnvironment.IsMonoRuntime)
				{
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
				}

				if (text != string.Empty)
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(text, font, (new Size(int.MaxValue, size.Height)), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					
				}
				else
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						measured = graphics.MeasureString(" ", font, new Size(int.MaxValue, size.Height), format);
						textSize = new Size((int)(measured.Width), (int)(measured.Height));
						textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
					}
					else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
				}
			}
		}
		
		// vertical ...
		if (verticalAlign == 0) textOffsetY = 0;
		else if (verticalAlign == 1)
		{
			if (size.Height >= textSize.Height) textOffsetY = (size.Height - textSize.Height) >> 1;
			else textOffsetY = -((textSize.Height - size.Height) >> 1);
		}
		else
		{
			if (size.Height >= textSize.Height) textOffsetY = size.Height - textSize.Height;
			else textOffsetY = -(textSize.Height - size.Height);
		}

		// horizontal ...
		if (horizontalAlign == 0) textOffsetX = 0;
		else if (horizontalAlign == 1)
		{
			if (size.Width >= textSize.Width) textOffsetX = (size.Width - textSize.Width) >> 1;
			else textOffsetX = -((textSize.Width - size.Width) >> 1);
		}
		else
		{
			if (size.Width >= textSize.Width) textOffsetX = size.Width - textSize.Width;
			else textOffsetX = -(textSize.Width - size.Width);
		}

		needsRedraw = true;

		// Notifies with false, even though the size can change in an auto mode.
		if (!initializing && layoutSuspendCount == 0) (host as IKeyHandler).ProcessKeyState(this,false);
	}

	internal string GetText()
	{
		return	text;
	}

	/// <summary>
	/// Re-measures only when the text actually changes. The mode flags decide whether the height,
	/// the width or neither follows the new text.
	/// </summary>
	internal void SetText(string text1)
	{
		StringFormat	format		= StringFormat.GenericTypographic;
		SizeF			measured	= new SizeF();
		
		if (text1 == null) throw new InvalidArgumentException();
		
		// Both the string inequality and the culture-aware CompareTo must report a difference
		// before anything is recomputed.
		if (text != text1 && text.CompareTo(text1) != 0)
		{
			text = text1;

			if (autoHeight)
			{
				using (Graphics graphics = host.CreateGraphics())
				{
					if (AppEnvironment.IsMonoRuntime)
					{
						graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
						format.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
					}

					if (text != string.Empty)
					{
						if (AppEnvironment.IsMonoRuntime)
						{
							measured = graphics.MeasureString(text, font, (new Size(size.Width, int.MaxValue)), format);
							textSize = new Size((int)(measured.Width), (int)(measured.Height));
							textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
						}
						else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
						
						size.Height = textSize.Height;
					}
					else
					{
						if (AppEnvironment.IsMonoRuntime)
						{
							measured = graphics.MeasureString(" ", font, (new Size(size.Width, int.MaxValue)), format);
							textSize = new Size((int)(measured.Width), (int)(measured.Height));
							textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
						}
						else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(size.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
						
						size.Height = textSize.Height;
					}
				}
				
				// The same 21-pixel floor as in the constructor keeps a short text from shrinking
				// the button.
				if (enforceMinimumHeight && size.Height < 21) size.Height = 21;
			}
			else if (autoWidth)	
			{
				using (Graphics graphics = host.CreateGraphics())
				{	
					if (AppEnvironment.IsMonoRuntime)
					{
						graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
						format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
					}

					if (text != string.Empty)
					{
						if (AppEnvironment.IsMonoRuntime)
						{
							measured = graphics.MeasureString(text, font, (new Size(int.MaxValue, size.Height)), format);
							textSize = new Size((int)(measured.Width), (int)(measured.Height));
							textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
						}
						else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
						
						size.Width = textSize.Width;
					}
					else
					{
						if (AppEnvironment.IsMonoRuntime)
						{
							measured = graphics.MeasureString(" ", font, new Size(int.MaxValue, size.Height), format);
							textSize = new Size((int)(measured.Width), (int)(measured.Height));
							textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
						}
						else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
						
						size.Width = textSize.Width;
					}
				}
			}
			else
			{
				using (Graphics graphics = host.CreateGraphics())
				{	
					if (AppEnvironment.IsMonoRuntime)
					{
						graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
						format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
					}

					if (text != string.Empty)
					{
						if (AppEnvironment.IsMonoRuntime)
						{
							measured = graphics.MeasureString(text, font, (new Size(int.MaxValue, size.Height)), format);
							textSize = new Size((int)(measured.Width), (int)(measured.Height));
							textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
						}
						else textSize = TextRenderer.MeasureText(graphics, text, font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					}
					else
					{
						if (AppEnvironment.IsMonoRuntime)
						{
							measured = graphics.MeasureString(" ", font, new Size(int.MaxValue, size.Height), format);
							textSize = new Size((int)(measured.Width), (int)(measured.Height));
							textSize.Height = (textSize.Height % font.Height > 0) ? ((textSize.Height / font.Height) + 1) * font.Height : (textSize.Height);
						}
						else textSize = TextRenderer.MeasureText(graphics, " ", font, new Size(int.MaxValue, size.Height), TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
					}
				}
			}
			
			// vertical ...
			if (verticalAlign == 0) textOffsetY = 0;
			else if (verticalAlign == 1)
			{
				if (size.Height >= textSize.Height) textOffsetY = (size.Height - textSize.Height) >> 1;
				else textOffsetY = -((textSize.Height - size.Height) >> 1);
			}
			else
			{
				if (size.Height >= textSize.Height) textOffsetY = size.Height - textSize.Height;
				else textOffsetY = -(textSize.Height - size.Height);
			}

			// horizontal ...
			if (horizontalAlign == 0) textOffsetX = 0;
			else if (horizontalAlign == 1)
			{
				if (size.Width >= textSize.Width) textOffsetX = (size.Width - textSize.Width) >> 1;
				else textOffsetX = -((textSize.Width - size.Width) >> 1);
			}
			else
			{
				if (size.Width >= textSize.Width) textOffsetX = size.Width - textSize.Width;
				else textOffsetX = -(textSize.Width - size.Width);
			}

			// Marking and notifying happen only inside the change branch, so setting the same text
			// again causes no redraw.
			needsRedraw = true;

			if (!initializing && layoutSuspendCount == 0)	(host as IKeyHandler).ProcessKeyState(this,false);
		}
	}

	internal Color GetTextColor()
	{
		return textColor;
	}

	/// <summary>
	/// On Mono the cached brush is swapped: the old brush is released before the new one is
	/// fetched, and a null brush at either point throws InvalidStateException.
	/// </summary>
	internal void SetTextColor(Color color1)
	{
		if (textColor != color1)
		{
			textColor = color1;
			
			if (AppEnvironment.IsMonoRuntime)
			{
				if (textBrush != null) BrushCache.ReleaseBrush(textBrush);
				else throw new InvalidStateException();

				textBrush = BrushCache.GetBrush(color1);

				if (textBrush == null) throw new InvalidStateException();
			}
			
			needsRedraw = true;

			if (!initializing && layoutSuspendCount == 0)	(host as IKeyHandler).ProcessKeyState(this,false);
		}
	}

	internal Color GetDisabledColor()
	{
		return disabledColor;
	}

	internal int GetVerticalAlign()
	{
		return verticalAlign;
	}

	/// <summary>
	/// Any value other than AlignFar or AlignCenter falls back to AlignNear. Only the vertical
	/// offset is recomputed, from the current size and text size.
	/// </summary>
	internal void SetVerticalAlign(int verticalAlign1)
	{
		if (verticalAlign1 == AlignFar) verticalAlign = TextButton.AlignFar;
		else if (verticalAlign1 == AlignCenter) verticalAlign = TextButton.AlignCenter;
		else verticalAlign = TextButton.AlignNear;

		if (verticalAlign == 0) textOffsetY = 0;
		else if (verticalAlign == 1)
		{
			if (size.Height >= textSize.Height) textOffsetY = (size.Height - textSize.Height) >> 1;
			else textOffsetY = -((textSize.Height - size.Height) >> 1);
		}
		else
		{
			if (size.Height >= textSize.Height) textOffsetY = size.Height - textSize.Height;
			else textOffsetY = -(textSize.Height - size.Height);
		}

		needsRedraw = true;

		if (!initializing && layoutSuspendCount == 0)	(host as IKeyHandler).ProcessKeyState(this,false);
	}

	internal int GetHorizontalAlign()
	{
		return horizontalAlign;
	}

	/// <summary>
	/// Any value other than AlignCenter or AlignFar falls back to AlignNear. Only the horizontal
	/// offset is recomputed.
	/// </summary>
	internal void SetHorizontalAlign(int horizontalAlign1)
	{
		if (horizontalAlign1 == AlignCenter) horizontalAlign = TextButton.AlignCenter;
		else if (horizontalAlign1 == AlignFar) horizontalAlign = TextButton.AlignFar;
		else horizontalAlign = TextButton.AlignNear;

		if (horizontalAlign == 0) textOffsetX = 0;
		else if (horizontalAlign == 1)
		{
			if (size.Width >= textSize.Width) textOffsetX = (size.Width - textSize.Width) >> 1;
			else textOffsetX = -((textSize.Width - size.Width) >> 1);
		}
		else
		{
			if (size.Width >= textSize.Width) textOffsetX = size.Width - textSize.Width;
			else textOffsetX = -(textSize.Width - size.Width);
		}

		needsRedraw = true;

		if (!initializing && layoutSuspendCount == 0)	(host as IKeyHandler).ProcessKeyState(this,false);
	}

	/// <summary>
	/// Off Mono only the color is stored, because TextRenderer takes colors directly; on Mono the
	/// disabled brush is swapped the same way as in SetTextColor.
	/// </summary>
	internal void SetDisabledColor(Color disabledColor1)
	{
		if (disabledColor != disabledColor1)
		{
			disabledColor = disabledColor1;
			
			if (AppEnvironment.IsMonoRuntime)
			{
				if (disabledBrush != null) BrushCache.ReleaseBrush(disabledBrush);
				else throw new InvalidStateException();

				disabledBrush = BrushCache.GetBrush(disabledColor1);

				if (disabledBrush == null) throw new InvalidStateException();
			}
			
			needsRedraw = true;

			if (!initializing && layoutSuspendCount == 0)	(host as IKeyHandler).ProcessKeyState(this,false);
		}
	}

	// internal functions

	internal Point GetTextLocation()
	{
		// Top-left corner of the text in host coordinates; with location (10, 5) and offsets (19,
		// 4), it is (29, 9).
		return new Point(location.X + textOffsetX,location.Y + textOffsetY);
	}
	
	internal Size GetTextSize()
	{
		return textSize;
	}

	internal Rectangle GetBounds()
	{
		return new Rectangle(location,size);
	}

	internal Rectangle GetTextBounds()
	{
		return new Rectangle(new Point(location.X + textOffsetX,location.Y + textOffsetY),textSize);
	}

	internal Rectangle GetHitBounds()
	{
		// The hit rectangle starts 8 pixels up and left of the text and is 8 pixels larger in each
		// dimension. For text at (29, 9) sized 61 x 13, it covers x from 21 to below 90 and y from
		// 1 to below 22.
		return new Rectangle(location.X + textOffsetX - 8,location.Y + textOffsetY - 8,textSize.Width + 8,textSize.Height + 8);
	}

	/// <summary>
	/// Paints only when layout is not suspended, pressed is set, the host is active and the clip
	/// rectangle touches the text bounds, so repaints of other regions skip this button.
	/// </summary>
	public void Draw(Graphics graphics1, Rectangle rectangle1)
	{
		if (layoutSuspendCount == 0 && IsPressed() && IsActive() && rectangle1.IntersectsWith(new Rectangle(new Point(location.X + textOffsetX,location.Y + textOffsetY),textSize))) DrawItemLocal(graphics1, rectangle1);
	}

	/// <summary>
	/// Returns true whenever the point is inside the hit bounds while pressed is set and the host
	/// is active. It does so even when the handler is skipped because dragging is off, the host is
	/// disabled or the button is busy.
	/// </summary>
	internal bool TryClick(Point mousePosition1)
	{
		if (GetHitBounds().Contains(mousePosition1))
		{
			if (IsPressed() && IsActive())
			{
				if (IsDragging() && IsEnabled() && busyCount == 0)
				{
					// For hosts other than ButtonBar, CollapsiblePanel2 and SideBar, looks up the
					// owning panel and caches it in owningPanel. A null result is looked up again
					// on the next click.
					if (!(host is ButtonBar) && !(host is CollapsiblePanel2) && !(host is SideBar) && (host != null && owningPanel == null)) owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
					// The popup entry is counted before the handler runs.
					if (owningPanel != null) owningPanel.CountPopupEntry();
					
					// The constructor guarantees exactly one handler, so the else branch always
					// has one to call.
					if (clickHandler != null) clickHandler(this);
					else simpleClickHandler();

					// After the handler returns, the host's section is activated when an owning
					// panel was found.
					if (!(host is ButtonBar) && !(host is CollapsiblePanel2) && !(host is SideBar) && (owningPanel != null)) TitledStackPanel.ActivateSection((IControlElement)host);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Applies the same checks as TryClick's outer conditions but never calls a handler.
	/// </summary>
	internal bool HitTest(Point mousePosition1)
	{
		if (GetHitBounds().Contains(mousePosition1))
		{
			if (IsPressed() && IsActive()) return true;
			return false;
		}
		return false;
	}

	// supports clicking with the keyboard in a control with focus
	internal bool Invoke()
	{
		// Keyboard path. Unlike TryClick, it ignores busyCount and IsActive but still needs the
		// pressed flag.
		if (IsDragging() && IsEnabled())
		{
			if (IsPressed())
			{	
				if (!(host is ButtonBar) && !(host is CollapsiblePanel2) && !(host is SideBar) && (host != null && owningPanel == null)) owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
				if (owningPanel != null) owningPanel.CountPopupEntry();
				
				if (clickHandler != null) clickHandler(this);
				else simpleClickHandler();

				if (!(host is ButtonBar) && !(host is CollapsiblePanel2) && !(host is SideBar) && (owningPanel != null)) TitledStackPanel.ActivateSection((IControlElement)host);
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Checks only the dragging flag and the host's IsEnabled; unlike Invoke, it does not require
	/// pressed.
	/// </summary>
	internal bool InvokeIfActive()
	{
		if (IsDragging() && IsEnabled())
		{
			if (!(host is ButtonBar) && !(host is CollapsiblePanel2) && !(host is SideBar) && (host != null && owningPanel == null)) owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
			if (owningPanel != null) owningPanel.CountPopupEntry();
			
			if (clickHandler != null) clickHandler(this);
			else simpleClickHandler();

			if (!(host is ButtonBar) && !(host is CollapsiblePanel2) && !(host is SideBar) && (owningPanel != null)) TitledStackPanel.ActivateSection((IControlElement)host);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Runs the same owning-panel, handler and section sequence with no checks at all.
	/// </summary>
	internal void RaiseClick()
	{	
		if (!(host is ButtonBar) && !(host is CollapsiblePanel2) && !(host is SideBar) && (host != null && owningPanel == null)) owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
		if (owningPanel != null) owningPanel.CountPopupEntry();
		
		if (clickHandler != null) clickHandler(this);
		else simpleClickHandler();

		if (!(host is ButtonBar) && !(host is CollapsiblePanel2) && !(host is SideBar) && (owningPanel != null)) TitledStackPanel.ActivateSection((IControlElement)host);
	}

	/// <summary>
	/// Repeats Draw's gate and clears needsRedraw before drawing. A null Graphics or an empty text
	/// draws nothing but still clears the flag.
	/// </summary>
	private void DrawItemLocal(Graphics graphics1, Rectangle rectangle1)
	{
		StringFormat stringFormat = StringFormat.GenericTypographic;
		
		if (layoutSuspendCount == 0 && IsPressed() && IsActive())
		{
			needsRedraw = false;

			if (graphics1 != null && text != string.Empty)
			{
				if (AppEnvironment.IsMonoRuntime)
				{
					graphics1.TextRenderingHint = TextRenderingHint.AntiAlias;
					// Text exactly one font line high is drawn with NoWrap; taller text uses
					// NoClip so its wrapped lines are not cut.
					if (textSize.Height == font.Height) stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;
					else stringFormat.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;

					// The layout rectangle starts at the text offset and shrinks by it, so an
					// offset of 19 in a box 100 wide leaves 81 pixels.
					graphics1.DrawString(text,font, dragging && (host as IControlElement).IsEnabled() ? textBrush : disabledBrush, new RectangleF(location.X + textOffsetX,location.Y + textOffsetY,size.Width - textOffsetX,size.Height - textOffsetY), stringFormat);
				}
				else TextRenderer.DrawText(graphics1, text, font, new Rectangle(location.X + textOffsetX,location.Y + textOffsetY,size.Width - textOffsetX,size.Height - textOffsetY), dragging && (host as IControlElement).IsEnabled() ? textColor : disabledColor, Color.Transparent, TextFormatFlags.WordBreak | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPadding);
			}
		}
	}
	
	/// <summary>
	/// Enters a layout suspension; each Show needs exactly one Arrange.
	/// </summary>
	public void Show()
	{
		layoutSuspendCount ++;
	}

	public void Arrange()
	{
		layoutSuspendCount --;

		// An unmatched Arrange throws and leaves the counter at -1.
		if (layoutSuspendCount < 0) throw new InvalidStateException();

		// Leaving the last suspension sends one notification if anything changed in the meantime.
		if (layoutSuspendCount == 0 && needsRedraw && !initializing) (host as IKeyHandler).ProcessKeyState(this,false);
	}

	/// <summary>
	/// A TextButton takes no children; every call throws.
	/// </summary>
	public void SetParent(IControlElement parent)
	{
		throw new InvalidStateException();
	}

	public void SetBackColor(Color color1)
	{
	}

	/// <summary>
	/// Reports the current Show and Arrange nesting depth.
	/// </summary>
	public int GetKind()
	{
		return layoutSuspendCount;
	}

	public bool IsLocked()
	{
		return false;
	}

	public bool IsReadOnly()
	{
		return false;
	}

	/// <summary>
	/// Maps a key to fixed button captions and calls Invoke only when the text equals one of them
	/// under culture-aware CompareTo; any other key or caption returns false. A key can match
	/// several captions, such as C for cancel, clean or copy, and paste answers to both P and V.
	/// </summary>
	public bool HandleKeyShortcut(Keys key1)
	{
		bool invoked = false;
		
		// The && short-circuits, so Invoke runs only after the caption matches.
		if (key1 == Keys.Home) return text.CompareTo("<<") == 0 && Invoke();
		else if (key1 == Keys.Left ) return text.CompareTo("<") == 0 && Invoke();
		else if (key1 == Keys.Right ) return text.CompareTo(">") == 0 && Invoke();
		else if (key1 == Keys.End  ) return text.CompareTo(">>") == 0 && Invoke();
		else if (key1 == Keys.A) return text.CompareTo("apply") == 0 && Invoke();
		else if (key1 == Keys.B)
		{
			if (text.CompareTo("browse") == 0)
			{
				invoked = Invoke();
				// Only after a successful keyboard invoke is SplitPanelHost.ClearPendingClose
				// called for this button.
				if (invoked) SplitPanelHost.ClearPendingClose(this);
				return invoked;
			}
			else return false;
		}
		else if (key1 == Keys.C)
		{
			if (text.CompareTo("cancel") == 0) return Invoke();
			else if (text.CompareTo("clean") == 0) return Invoke();
			else return text.CompareTo("copy") == 0 && Invoke();
		}
		else if (key1 == Keys.D) return text.CompareTo("delete") == 0 && Invoke();
		else if (key1 == Keys.Delete) return text.CompareTo("delete") == 0 && Invoke();
		else if (key1 == Keys.E) return text.CompareTo("edit") == 0 && Invoke();
		else if (key1 == Keys.N)
		{
			if (text.CompareTo("no") == 0) return Invoke();
			else if (text.CompareTo("save as") == 0)
			{
				invoked = Invoke();
				// Only after a successful keyboard invoke is SplitPanelHost.ClearPendingSelect
				// called for this button.
				if (invoked) SplitPanelHost.ClearPendingSelect(this);
				return invoked;
			}
			else return false;
		}
		else if (key1 == Keys.O)
		{
			if (text.CompareTo("ok") == 0) return Invoke();
			else if (text.CompareTo("open") == 0)
			{
				invoked = Invoke();
				// Only after a successful keyboard invoke is SplitPanelHost.ClearPendingOpen
				// called for this button.
				if (invoked) SplitPanelHost.ClearPendingOpen(this);
				return invoked;
			}
			else return false;
		}
		else if (key1 == Keys.P)
		{
			if (text.CompareTo("paste") == 0) return Invoke();
			else return text.CompareTo("pause") == 0 && Invoke();
		}
		else if (key1 == Keys.R)
		{
			if (text.CompareTo("reset") == 0)
			{
				invoked = Invoke();
				// EndDrag runs whether Invoke succeeded or not. It clears dragging, so later
				// Invoke calls return false and TryClick runs no handler until BeginDrag or
				// SetVisible(true).
				EndDrag();
				return invoked;
			}
			else return false;
		}
		else if (key1 == Keys.S)
		{
			if (text.CompareTo("start") == 0) return Invoke();
			else if (text.CompareTo("stop") == 0) return Invoke();
			else return text.CompareTo("save") == 0 && Invoke();
		}
		else if (key1 == Keys.U)
		{
			if (text.CompareTo("update") == 0) return Invoke();
			else return text.CompareTo("unlist") == 0 && Invoke();
		}
		else if (key1 == Keys.V) return text.CompareTo("paste") == 0 && Invoke();
		else if (key1 == Keys.Y) return text.CompareTo("yes") == 0 && Invoke();
		
		return false;
	}

	/// <summary>
	/// Enters a busy section; only the first nesting level stores the current cursor and switches
	/// to the wait cursor.
	/// </summary>
	public void Update()
	{
		busyCount ++;
		if (busyCount == 1)
		{
			savedCursor = cursor;
			cursor = AppEnvironment.WaitCursor;
		}
	}

	public void Repaint()
	{
		// Leaving the last busy level restores the saved cursor, and an unmatched call throws.
		busyCount --;
		if (busyCount < 0) throw new InvalidStateException();
		if (busyCount == 0) cursor = savedCursor;
	}

	public Cursor GetCursor()
	{
		// While busy, reports the cursor that will be restored rather than the wait cursor.
		if (cursor == AppEnvironment.WaitCursor) return savedCursor;
		return cursor;
	}

	/// <summary>
	/// While the button is busy, the new cursor is stored as the one to restore, so it takes effect
	/// when the busy count returns to zero. The wait cursor itself is refused.
	/// </summary>
	public void SetCursor(Cursor cursor1)
	{
		if (cursor1 == null) throw new InvalidArgumentException();
		if (cursor1 == AppEnvironment.WaitCursor) throw new InvalidArgumentException();
		
		if (cursor == AppEnvironment.WaitCursor) savedCursor = cursor1;
		else cursor = cursor1;
	}
	
	/// <summary>
	/// Reports the current Update and Repaint nesting depth.
	/// </summary>
	public int GetLayer()
	{
		return busyCount;
	}

}
