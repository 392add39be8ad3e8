/*
 * Builds a WinForms panel that stacks a caption panel, a content page and a button bar. It can
 * shrink to its 26-pixel caption or grow to the content height plus 52 pixels. The constructor
 * copies the page's options and button flags into fields, adds the three children through
 * SetParent while layout is suspended, and then records the panel in a static, lock-guarded
 * registry array that grows by 1024 slots at a time. Layout suspension is a counter: Show raises
 * layoutDepth and Arrange lowers it. Each change of state (showing, hiding, shrinking, growing,
 * resizing) wraps its work in that pair on the panel or on its TitledStackPanel host, which is the
 * only parent accepted. Four invisible buttons steer tab focus, Update and Repaint nest a wait
 * cursor, and a long series of per-button methods forwards to the button bar, throwing when the
 * constructor's flags did not include that button.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// A collapsible panel hosted by a TitledStackPanel.

internal sealed class CollapsiblePanel : Panel, IControlElement
{
	public const int CaptionRowHeight=32;
	public const int CaptionTextHeight=21;
	/// <summary>
	/// The value 26 is the caption height that the layout code below writes as a literal. The
	/// caption-only height is 26, the content sits at y 26, and the full height is the content
	/// height plus 26 for the caption and 26 for the button bar.
	/// </summary>
	public const int TitleBarHeight=26;
	public const int ExpandedOffset=26;
	/// <summary>
	/// Single-bit values. The constructor tests the same bits on the page's flags, for example
	/// flags&amp;256 (FlagTwoFiftySix) sets hasCancelButton.
	/// </summary>
	public const uint FlagOne=1u;
	public const uint FlagTwo=2u;
	public const uint FlagFour=4u;
	public const uint FlagEight=8u;
	public const uint FlagSixteen=16u;
	public const uint FlagThirtyTwo=32u;
	public const uint FlagSixtyFour=64u;
	public const uint FlagOneTwentyEight=128u;
	public const uint FlagTwoFiftySix=256u;
	public const uint FlagFiveTwelve=512u;
	public const uint FlagOneK=1024u;
	public const uint FlagTwoK=2048u;
	public const uint FlagFourK=4096u;
	public const uint FlagEightK=8192u;
	public const uint FlagSixteenK=16384u;
	public const uint FlagThirtyTwoK=32768u;
	public const uint FlagSixtyFourK=65536u;
	public const uint FlagOneTwentyEightK=131072u;
	public const uint FlagTwoFiftySixK=262144u;
	public const uint FlagFiveTwelveK=524288u;
	public const uint FlagOneM=1048576u;
	public const uint FlagTwoM=2097152u;
	public const uint FlagFourM=4194304u;
	public const uint FlagEightM=8388608u;
	/// <summary>
	/// MaskDockFlags is FlagTwoM|FlagFourM (2097152+4194304), the bits the constructor maps to the
	/// previous and next-page buttons. MaskSizeFlags adds FlagOneM and FlagEightM, covering all
	/// four page buttons (1048576+2097152+4194304+8388608 = 15728640).
	/// </summary>
	public const uint MaskDockFlags=6291456u;
	public const uint MaskSizeFlags=15728640u;
	public const uint MaskAllFlags=16252992u;
	public const uint MaskBorderHints=130u;
	public const uint MaskShadowHints=65568u;
	public const uint FlagTwoHint=2u;
	public const uint MaskResizeHints=262146u;
	public const uint MaskEdgeHints=12u;
	public const uint MaskCornerHints=786506u;
	public const uint MaskRedrawHints=262159u;
	public const uint MaskLayoutHints=262158u;
	public const uint MaskLowNibble=15u;
	public const uint MaskMediumHints=4481u;
	public const uint MaskWideHints=6295937u;
	public const uint MaskStatusHints=2560u;
	public const uint MaskPanelHints=133632u;
	public const uint MaskFrameHints=24576u;
	public const uint MaskHeaderHints=33024u;
	public const uint MaskFooterHints=3584u;
	public const uint FlagFourLow=4u;
	public const uint FlagTwoFiftySixKHigh=262144u;
	public const uint FlagSixtyFourKHigh=65536u;
	public const uint FlagOneLow=1u;
	public const uint FlagTwoLow=2u;
	public const uint FlagFourLow2=4u;
	public const uint FlagEightLow=8u;
	public const uint MaskThree=3u;
	public const uint MaskTwelve=12u;
	public const uint MaskNine=9u;
	public const uint MaskSix=6u;
	public const uint MaskFifteen=15u;
	/// <summary>
	/// 13 is the radius OnSizeChanged passes to BuildRoundedPath. Its diameter, 26, equals the
	/// caption height, which is the lowest height given a rounded region.
	/// </summary>
	public const int CornerRadius=13;
	public const int CornerRadiusCopy=13;
	public const int CornerRadiusAlt=13;
	/// <summary>
	/// 7 matches the pen width OnPaint uses for the side edges.
	/// </summary>
	public const int BorderWidth=7;

	public static Color LightBackground;
	public static Color BorderGray;
	internal static Color DarkText;

	/// <summary>
	/// Re-entry guard for RouteActivation, shared by every panel. While one routing is in progress,
	/// a nested call returns without doing anything.
	/// </summary>
	private static bool routing;
	/// <summary>
	/// Spin lock guarding registry. Register loops on TryEnter until it gets a non-zero token, and
	/// that token must be passed back to Exit.
	/// </summary>
	private static CriticalLock registryLock;
	/// <summary>
	/// Holds every constructed panel. Register fills the lowest null slot and grows the array by
	/// 1024 when no slot is free.
	/// </summary>
	private static CollapsiblePanel[] registry;

	/// <summary>
	/// Copy of the last mouse press. X and Y of -1 mark that no press is pending, and OnClick tests
	/// for that when a click arrives without mouse data.
	/// </summary>
	private MouseEventArgs lastMouseDown=new MouseEventArgs(MouseButtons.Left,1,-1,-1,0);
	/// <summary>
	/// savedCursor holds the cursor to restore when the Update/Repaint wait-cursor nesting ends.
	/// currentCursor is what WndProc applies on the set-cursor message.
	/// </summary>
	private Cursor savedCursor=Cursors.Default;
	private Cursor currentCursor=Cursors.Default;

	/// <summary>
	/// Nesting count for the apply button. CountPopupEntry raises it; ExitPopupEntry and
	/// ExitCaptureEntry lower it. It changes only when the apply button exists.
	/// </summary>
	private int applyEntryCount;
	private bool isCached;
	/// <summary>
	/// Taken from the page's AllowsScroll. When false, the panel stays at full height, and Expand,
	/// Collapse2 and SetCollapsed throw.
	/// </summary>
	private bool autoCollapse=true;
	private bool canSelect;
	/// <summary>
	/// Depth of nested Update calls. The wait cursor is in place while it is above zero.
	/// </summary>
	private int waitCursorDepth;
	private ActivatedHandler activatedHandler;
	private DeactivatedHandler deactivatedHandler;
	/// <summary>
	/// Four 1x1 buttons placed at x -2, outside the client area, that catch tab focus. Lead and
	/// trail pass focus on into the children. The collapse button sends it to the guard, and the
	/// guard is where focus is parked when no child can take it.
	/// </summary>
	private Button leadFocusButton;
	private Button guardFocusButton;
	private Button collapseFocusButton;
	private Button trailFocusButton;
	/// <summary>
	/// Content height at construction plus 52. It is the minimum full height and the height
	/// ResetExpandedHeight restores, and only the constructor sets it.
	/// </summary>
	private int expandedHeight;
	private bool allowsPrevious=true;
	private bool allowsNext=true;
	private bool allowsAutoSize=true;
	/// <summary>
	/// True until the constructor's last line. Until then OnSizeChanged skips resizing children,
	/// which may still be null. Afterwards OnControlAdded rejects every new child.
	/// </summary>
	private bool isConstructing=true;
	/// <summary>
	/// Kept equal to base.Visible: Reset clears both and Deactivate sets both.
	/// </summary>
	private bool isShown=true;
	/// <summary>
	/// Kept equal to base.Enabled through BeginDrag and EndDrag. Activate2 does nothing while it is
	/// false.
	/// </summary>
	private bool interactionEnabled=true;
	/// <summary>
	/// Set by Activate2 and cleared by Deactivate2. It controls the caption highlight, the button
	/// bar hover and the two callbacks.
	/// </summary>
	private bool isActive;
	/// <summary>
	/// True while the panel shows only its 26-pixel caption, which Expand sets. False at full
	/// height, which Collapse2 sets, as does the constructor when auto-collapse is off. Starts
	/// true.
	/// </summary>
	private bool isCollapsed=true;
	private CollapsiblePanel2 captionPanel;
	private ButtonBar buttonBar;
	private InfoPanel content;
	/// <summary>
	/// contentHeight caches the content's last known height, so OnContentResize and OnSizeChanged
	/// can tell a real change and do not keep resizing each other. contentTop is the fixed y of the
	/// content, 26.
	/// </summary>
	private int contentHeight;
	private int contentTop;
	/// <summary>
	/// One presence flag per button, each set from one bit of the page's flags in the constructor
	/// and not assigned anywhere else. The per-button methods below throw InvalidStateException
	/// when their flag is false, except the focused-state group.
	/// </summary>
	private bool hasApplyButton;
	private bool hasResetButton;
	private bool hasSaveButton;
	private bool hasSaveAsButton;
	private bool hasPrimaryButton;
	private bool hasOpenButton;
	private bool hasDeleteButton;
	private bool hasUpdateButton;
	private bool hasUnlistButton;
	private bool hasStartButton;
	private bool hasStopButton;
	private bool hasPauseButton;
	private bool hasCancelButton;
	private bool hasCleanButton;
	private bool hasCopyButton;
	private bool hasEditButton;
	private bool hasFirstPageButton;
	private bool hasPreviousButton;
	private bool hasNextPageButton;
	private bool hasLastPageButton;
	private bool hasYesButton;
	private bool hasNoButton;
	private bool hasOkButton;
	private bool hasBrowseButton;
	private bool isPinned;
	/// <summary>
	/// Layout suspension counter. Show raises it and calls SuspendLayout on the step from 0 to 1;
	/// Arrange lowers it and resumes layout at 0. GetKind reports it, and SetParent and
	/// OnControlAdded compare each child's counter against it.
	/// </summary>
	private int layoutDepth;

	static CollapsiblePanel()
	{
		// Runs once before any panel exists: sets the shared colours, clears the routing guard and
		// allocates the registry with 1024 empty slots.
		LightBackground=Color.FromArgb(245,245,245);
		BorderGray=Color.FromArgb(192,192,192);
		DarkText=Color.FromArgb(7,7,7);

		routing=false;

		registryLock=new CriticalLock();

		registry=new CollapsiblePanel[1024];

		for(int i=0;i<registry.Length;i++)
			registry[i]=null;
	}

// Constructors

	internal CollapsiblePanel(InfoPanel page) : this(page,true,true)
	{
	}

	/// <summary>
	/// Two-argument form: shown defaults to true.
	/// </summary>
	internal CollapsiblePanel(InfoPanel page,bool enabled) : this(page,enabled,true)
	{
	}

	/// <summary>
	/// Builds the panel around page. The two flags are applied as follows. enabled goes to
	/// SetVisible, which sets base.Enabled through BeginDrag and EndDrag. shown goes to SetEnabled,
	/// which shows or hides the panel through Deactivate and Reset.
	/// </summary>
	internal CollapsiblePanel(InfoPanel page,bool enabled,bool shown)
	{
		uint flags=0;

		// A null page throws before any state is changed.
		if(page==null)
			throw new InvalidArgumentException();

		// Opens a layout suspension (layoutDepth 0 to 1) that the Arrange call near the end
		// closes. The child fields are still null here, so only this control is suspended.
		Show();

		// A page narrower than AppEnvironment.LayoutMetric01 is widened to that value through its
		// SetLeft before the panel width is derived from it.
		if(page.Width()<global::AppEnvironment.LayoutMetric01)
			page.SetLeft(global::AppEnvironment.LayoutMetric01);

		// With UserPaint and AllPaintingInWmPaint, all drawing goes through OnPaint, and the empty
		// OnPaintBackground leaves nothing to erase. Double buffering draws off-screen first.
		SetStyle(ControlStyles.UserPaint,true);
		SetStyle(ControlStyles.AllPaintingInWmPaint,true);

		DoubleBuffered=true;

		Margin=new Padding(0);

		BorderStyle=BorderStyle.None;

		AutoSize=false;
		AutoScroll=false;

		// SetLeft sets the width. Page width plus 6 leaves 3 pixels on each side, because the
		// content is placed at x 3 and OnContentResize keeps it at Width()-6. A width below
		// AppEnvironment.LayoutBandP throws.
		SetLeft(page.Width()+6);

		// Invisible focus guard buttons, located out of view.

		leadFocusButton=new Button();
		leadFocusButton.Text=string.Empty;
		leadFocusButton.Size=new Size(1,1);
		// x = -(1+1) = -2 puts the 1-pixel button entirely left of the client area, so it can hold
		// focus without being seen. The other three guard buttons use the same placement.
		leadFocusButton.Location=new Point(-(leadFocusButton.Width+1),0);
		leadFocusButton.Enabled=true;
		// When this button gets focus, OnLeadButtonFocus moves focus forward into the children.
		leadFocusButton.GotFocus+=new EventHandler(OnLeadButtonFocus);
		Controls.Add(leadFocusButton);

		guardFocusButton=new Button();
		guardFocusButton.Text=string.Empty;
		guardFocusButton.Size=new Size(1,1);
		guardFocusButton.Location=new Point(-(guardFocusButton.Width+1),0);
		guardFocusButton.Enabled=true;
		// No handler: focus parked here stays inside the panel without landing on any visible
		// control.
		Controls.Add(guardFocusButton);

		collapseFocusButton=new Button();
		collapseFocusButton.Text=string.Empty;
		collapseFocusButton.Size=new Size(1,1);
		collapseFocusButton.Location=new Point(-(collapseFocusButton.Width+1),0);
		collapseFocusButton.Enabled=true;
		// Enabled only while isCollapsed is true, and any focus it receives is moved to the guard.
		collapseFocusButton.GotFocus+=new EventHandler(OnCollapseButtonFocus);
		Controls.Add(collapseFocusButton);

		// Effect input values.

		content=page;

		// Options are read once from the page and copied into fields; nothing below reads them
		// from the page again.
		allowsPrevious=content.AllowsPrevious();
		allowsNext=content.AllowsNext();
		allowsAutoSize=content.IsNavigable();
		isPinned=content.IsPinned();
		// Both callbacks come from the page. Activate2 calls the first and Deactivate2 the second,
		// each with this panel.
		activatedHandler=content.GetPreviousHandler();
		deactivatedHandler=content.GetNextHandler();
		canSelect=content.CanSelect();
		isCached=content.IsCached();
		// Bits select the buttons. 1 save, 2 save-as, 4 reset, 8 apply, 16 primary, 32 open, 64
		// delete, 128 update, 256 cancel, 512 start, 1024 pause, 2048 stop, 4096 edit, 8192 yes,
		// 16384 no, 32768 ok, 65536 browse, 131072 clean, 262144 copy, 524288 unlist, and 1048576
		// to 8388608 first, previous, next and last page. The same value goes to the ButtonBar,
		// and higher bits are not tested here.
		flags=content.GetFlags();
		autoCollapse=content.AllowsScroll();

		// SetParent raises the caption's layout counter to match this panel's before adding it to
		// Controls, so the depth check in OnControlAdded passes.
		captionPanel=new CollapsiblePanel2(Width(),content.GetTitleText(),autoCollapse);
		SetParent(captionPanel);

		// Content sits below the caption, with room for the button bar beneath.

		contentTop=26;
		// Full height is caption 26 + content + button bar 26. For example, content 100 gives 152.
		expandedHeight=content.Height()+26+26;

		// x 3 and contentTop 26 place the content just below the caption, and
		// OnContentLocationChanged keeps it there.
		content.SetLocation(new Point(3,contentTop));

		contentHeight=content.Height();

		// Resize keeps the button bar and the panel height in step with the content.
		// LocationChanged pins the content in place. VisibleChanged makes the panel follow the
		// content's shown state.
		content.Resize+=new EventHandler(OnContentResize);
		content.LocationChanged+=new EventHandler(OnContentLocationChanged);
		content.VisibleChanged+=new EventHandler(OnContentVisibleChanged);

		// The content is added after the caption and before the button bar, which is positioned
		// from its height.
		SetParent(content);

		// The button bar starts at the content's bottom edge, y = 26 + contentHeight.
		buttonBar=new ButtonBar(new Point(0,contentTop+contentHeight),Width(),flags,content.GetCallbacks());
		SetParent(buttonBar);

		trailFocusButton=new Button();
		trailFocusButton.Text=string.Empty;
		trailFocusButton.Size=new Size(1,1);
		trailFocusButton.Location=new Point(-(trailFocusButton.Width+1),0);
		trailFocusButton.Enabled=true;
		// Added last. Its handler searches backward through the button bar, content and caption.
		trailFocusButton.GotFocus+=new EventHandler(OnTrailButtonFocus);
		Controls.Add(trailFocusButton);

		// When enabled is false, EndDrag disables the control. When shown is false, Reset hides
		// the panel; Reset wraps its work in Show/Arrange, so layoutDepth returns to its value
		// here.
		SetVisible(enabled);

		SetEnabled(shown);

		// Auto-collapse panels start at the caption height 26 with isCollapsed still true. The
		// extra Show on the button bar and content mirrors the calls Expand makes, and Collapse2
		// balances them with Arrange.
		if(autoCollapse)
		{
			SetTop(26);

			buttonBar.Show();
			content.Show();

			captionPanel.Expand();
		}
		else
		{
			// A fixed panel starts at full height with the collapse guard disabled. With
			// isCollapsed false, OnContentResize also resizes the panel when the content height
			// changes.
			isCollapsed=false;

			collapseFocusButton.Enabled=false;

			guardFocusButton.Focus();

			SetTop(content.Height()+26+26);
		}

		// Effect the buttons present.

		if((flags&256)!=0)
			hasCancelButton=true;

		if((flags&131072)!=0)
			hasCleanButton=true;

		if((flags&262144)!=0)
			hasCopyButton=true;

		if((flags&64)!=0)
			hasDeleteButton=true;

		if((flags&4096)!=0)
			hasEditButton=true;

		if((flags&1048576)!=0)
			hasFirstPageButton=true;

		if((flags&2097152)!=0)
			hasPreviousButton=true;

		if((flags&4194304)!=0)
			hasNextPageButton=true;

		if((flags&8388608)!=0)
			hasLastPageButton=true;

		if((flags&32)!=0)
			hasOpenButton=true;

		if((flags&1024)!=0)
			hasPauseButton=true;

		if((flags&16)!=0)
			hasPrimaryButton=true;

		if((flags&4)!=0)
			hasResetButton=true;

		if((flags&2)!=0)
			hasSaveAsButton=true;

		if((flags&1)!=0)
			hasSaveButton=true;

		if((flags&512)!=0)
			hasStartButton=true;

		if((flags&2048)!=0)
			hasStopButton=true;

		if((flags&128)!=0)
			hasUpdateButton=true;

		if((flags&524288)!=0)
			hasUnlistButton=true;

		if((flags&8)!=0)
			hasApplyButton=true;

		if((flags&8192)!=0)
			hasYesButton=true;

		if((flags&16384)!=0)
			hasNoButton=true;

		if((flags&32768)!=0)
			hasOkButton=true;

		if((flags&65536)!=0)
			hasBrowseButton=true;

		// Lay out children as unsuspended.

		Arrange();

		// Effect relationship.

		Register(this);

		// Arrange just above closed the suspension opened at the start, returning layoutDepth to 0
		// and resuming layout, and Register has stored the panel. From here on OnSizeChanged
		// resizes the children and OnControlAdded throws for any new child.
		isConstructing=false;
	}

// Private support functions

	private static void Register(CollapsiblePanel panel)
	{
		int token=0;

		CollapsiblePanel[] previous=null;

		if(panel==null)
			throw new InvalidArgumentException();

		// Every path out of the try releases the lock: the success paths call Exit themselves, and
		// the catch exits when a token was obtained. The catch also swallows the exception, so
		// registering a panel that is already present leaves the registry unchanged and the caller
		// sees no error.
		try
		{
			do
			{
				// Spins until TryEnter gives a non-zero token, with no timeout.
				registryLock.TryEnter(ref token);
			}
			while(token==0);

			// Search for the one.

			for(int i=0;i<registry.Length;i++)
				if(registry[i]==panel)
					throw new InvalidStateException();

			// Search for empty.

			for(int i=0;i<registry.Length;i++)
				if(registry[i]==null)
				{
					// Takes the lowest free slot and returns at once, releasing the lock.
					registry[i]=panel;

					registryLock.Exit(token);

					return;
				}

			// Found none empty, so must increase.

			previous=registry;

			// No free slot, so the array grows by 1024. For example, a full 1024-slot array
			// becomes 2048 slots, the old entries are copied across, and the new panel goes to
			// index 1024.
			registry=new CollapsiblePanel[(previous.Length)+1024];

			for(int i=0;i<previous.Length;i++)
			{
				registry[i]=previous[i];

				previous[i]=null;
			}

			registry[previous.Length]=panel;

			for(int i=(previous.Length)+1;i<registry.Length;i++)
				registry[i]=null;

			previous=null;

			registryLock.Exit(token);
		}
		catch(Exception)
		{
			if(token!=0)
				registryLock.Exit(token);
		}
	}

	internal bool IsNestedOpen()
	{
		return isPinned;
	}

	internal bool IsDocked()
	{
		return canSelect;
	}

	private void OnLeadButtonFocus(object sender,EventArgs e)
	{
		// Either forward focus to next control or keep it on the guard.

		if(isCollapsed!=true)
		{
			// Only at full height. It tries the caption, then the content, then the button bar,
			// each from its first tab stop, moving forward without wrapping. If none accepts
			// focus, or only the caption is showing, the guard takes it.
			if(captionPanel.SelectNextControl(null,true,true,true,false)==false && content.SelectNextControl(null,true,true,true,false)==false && buttonBar.SelectNextControl(null,true,true,true,false)==false)
				guardFocusButton.Focus();
		}
		else
			guardFocusButton.Focus();
	}

	private void OnCollapseButtonFocus(object sender,EventArgs e)
	{
		// The caption-only state allows no focus in the children, so focus moves on to the guard.
		guardFocusButton.Focus();
	}

	private void OnTrailButtonFocus(object sender,EventArgs e)
	{
		// Tabbing backward: the button bar, then the content, then the caption, each searched from
		// its last tab stop; the guard takes focus if none accepts.
		if(buttonBar.SelectNextControl(null,false,true,true,false)==false && content.SelectNextControl(null,false,true,true,false)==false && captionPanel.SelectNextControl(null,false,true,true,false)==false)
			guardFocusButton.Focus();
	}

// Class services

	internal static CollapsiblePanel[] CreateMany(InfoPanel[] pages)
	{
		CollapsiblePanel[] panels=null;

		// Validate.

		if(pages==null)
			throw new InvalidArgumentException();

		// A null or empty array throws. Each page then gets one shown, enabled panel, in order. A
		// null element makes its constructor throw InvalidArgumentException, and any panels built
		// before it have already been registered.
		if(pages.Length<1)
			throw new InvalidArgumentException();

		for(int i=0;i<pages.Length;i++)
			if(pages[i]==null && pages==null)
				throw new InvalidArgumentException();

		panels=new CollapsiblePanel[pages.Length];

		for(int i=0;i<pages.Length;i++)
		{
			panels[i]=new CollapsiblePanel(pages[i],true,true);
		}

		return panels;
	}

	internal void DisableInteraction()
	{
		// allowsPrevious disables both content and button bar; otherwise allowsNext disables only
		// the button bar; with neither, nothing changes. An active panel moves focus to the guard
		// first, so focus is not left on a control that is being disabled.
		if(allowsPrevious==true)
		{
			if(isActive==true)
				guardFocusButton.Focus();

			content.Enabled=false;
			buttonBar.Enabled=false;

			return;
		}

		if(allowsNext==true)
		{
			if(isActive==true)
				guardFocusButton.Focus();

			buttonBar.Enabled=false;
		}
	}

	internal void EnableInteraction()
	{
		// Mirror of DisableInteraction with the same precedence between the two options. Focus is
		// not moved.
		if(allowsPrevious==true)
		{
			content.Enabled=true;
			buttonBar.Enabled=true;

			return;
		}

		if(allowsNext==true)
			buttonBar.Enabled=true;
	}

// Miscellaneous services

	public new Point Location()
	{
		// Location, ElementSize and SetLocation pass straight through to the base properties.
		return base.Location;
	}

	public Size ElementSize()
	{
		return base.Size;
	}

	public void SetLocation(Point location)
	{
		base.Location=location;
	}

	public void SetSize(Size size)
	{
		// Acts only when the size really changes. The Show/Arrange pair suspends layout so that
		// width and height are applied with a single layout pass. SetLeft sets the width and
		// SetTop the height.
		if(size.Width!=Width() || size.Height!=Height())
		{
			Show();
			SetLeft(size.Width);
			SetTop(size.Height);
			Arrange();
		}
	}

	public void SetLeft(int width)
	{
		// Widths below AppEnvironment.LayoutBandP throw. The width is assigned only when it
		// changes.
		if(width<global::AppEnvironment.LayoutBandP)
			throw new InvalidArgumentException();

		if(width!=Width())
			base.Width=width;
	}

	public void SetTop(int height)
	{
		// Heights below 1 throw. A changed height raises OnSizeChanged, which resizes the content
		// at full height and rebuilds the rounded region.
		if(height<1)
			throw new InvalidArgumentException();

		base.Height=height;
	}

	public new int Width()
	{
		return base.Width;
	}

	public new int Height()
	{
		return base.Height;
	}

	/// <summary>
	/// Builds a closed outline of bounds in which each corner is rounded or square according to
	/// corners: bit 1 top-left, 2 top-right, 4 bottom-right, 8 bottom-left. Sides are added
	/// clockwise from the top-left, and GraphicsPath joins each new segment to the end of the
	/// previous one.
	/// </summary>
	internal static GraphicsPath BuildRoundedPath(Rectangle bounds,int radius,uint corners)
	{
		// Create rectangles from which to define arcs.

		Rectangle topLeft,topRight,bottomRight,bottomLeft;

		Point[] points=null;

		GraphicsPath path=null;

		int diameter=0;

		if(radius<1)
			throw new InvalidArgumentException();

		// diameter is the size of each arc's box. Bounds narrower or shorter than it throw.
		diameter=radius<<1;

		// Validate.

		if(bounds.Width<diameter)
			throw new InvalidArgumentException();

		if(bounds.Height<diameter)
			throw new InvalidArgumentException();

		// The left and top arc boxes start one pixel outside bounds. The left and top edges
		// therefore run at Left-1 and Top-1, while the right and bottom edges use Right and
		// Bottom.
		topLeft=new Rectangle((bounds.Left)-1,(bounds.Top)-1,diameter,diameter);

		topRight=new Rectangle((bounds.Right)-diameter,(bounds.Top)-1,diameter,diameter);

		bottomRight=new Rectangle((bounds.Right)-diameter,(bounds.Bottom)-diameter,diameter,diameter);

		bottomLeft=new Rectangle((bounds.Left)-1,(bounds.Bottom)-diameter,diameter,diameter);

		// The code reads entries 1, 4, 7 and 10: the corners (Left-1,Top-1), (Right,Top-1),
		// (Right,Bottom) and (Left-1,Bottom). With bounds (0,0,100,26) and radius 13 these are
		// (-1,-1), (100,-1), (100,26) and (-1,26).
		points=new Point[]
		{
			new Point(topLeft.Left,topLeft.Bottom),
			new Point(topLeft.Left,topLeft.Top),
			new Point(topLeft.Right,topLeft.Top),
			new Point(topRight.Left,topRight.Top),
			new Point(topRight.Right,topRight.Top),
			new Point(topRight.Right,topRight.Bottom),
			new Point(bottomRight.Right,bottomRight.Top),
			new Point(bottomRight.Right,bottomRight.Bottom),
			new Point(bottomRight.Left,bottomRight.Bottom),
			new Point(bottomLeft.Right,bottomLeft.Bottom),
			new Point(bottomLeft.Left,bottomLeft.Bottom),
			new Point(bottomLeft.Left,bottomLeft.Top)};

		path=new GraphicsPath();

		path.StartFigure();

		// Top left.

		if((corners&1)==1)
		{
			// A rounded corner is an arc followed by a straight edge that starts radius past the
			// corner point. In the example the top edge runs from (12,-1) to (87,-1), and height
			// 26 with radius 13 leaves a one-pixel left edge from (-1,13) to (-1,12).
			path.AddArc(topLeft,180,90);

			if((corners&2)==2)
			{
				if(points[1].X+radius!=points[4].X-radius)
					path.AddLine(new Point((points[1].X)+radius,points[1].Y),new Point((points[4].X)-radius,points[4].Y));
			}
			else
				path.AddLine(new Point((points[1].X)+radius,points[1].Y),points[4]);
		}
		else
		{
			// A square corner starts its edge at the corner point itself, and the next corner
			// decides where that edge stops.
			if((corners&2)==2)
				path.AddLine(points[1],new Point((points[4].X)-radius,points[4].Y));
			else
				path.AddLine(points[1],points[4]);
		}

		// Top right.

		if((corners&2)==2)
		{
			path.AddArc(topRight,270,90);

			if((corners&4)==4)
			{
				if(points[4].Y+radius!=points[7].Y-radius)
					path.AddLine(new Point(points[4].X,(points[4].Y)+radius),new Point(points[7].X,(points[7].Y)-radius));
			}
			else
				path.AddLine(new Point(points[4].X,(points[4].Y)+radius),points[7]);
		}
		else
		{
			if((corners&4)==4)
				path.AddLine(points[4],new Point(points[7].X,(points[7].Y)-radius));
			else
				path.AddLine(points[4],points[7]);
		}

		// Bottom right.

		if((corners&4)==4)
		{
			path.AddArc(bottomRight,0,90);

			if((corners&8)==8)
			{
				if(points[7].X-radius!=points[10].X+radius)
					path.AddLine(new Point((points[7].X)-radius,points[7].Y),new Point((points[10].X)+radius,points[10].Y));
			}
			else
				path.AddLine(new Point((points[7].X)-radius,points[7].Y),points[10]);
		}
		else
		{
			if((corners&8)==8)
				path.AddLine(points[7],new Point((points[10].X)+radius,points[10].Y));
			else
				path.AddLine(points[7],points[10]);
		}

		// Bottom left.

		if((corners&8)==8)
		{
			path.AddArc(bottomLeft,90,90);

			if((corners&1)==1)
			{
				if(points[10].Y-radius!=points[1].Y+radius)
					path.AddLine(new Point(points[10].X,(points[10].Y)-radius),new Point(points[1].X,(points[1].Y)+radius));
			}
			else
				path.AddLine(new Point(points[10].X,(points[10].Y)-radius),points[1]);
		}
		else
		{
			if((corners&1)==1)
				path.AddLine(points[10],new Point(points[1].X,(points[1].Y)+radius));
			else
				path.AddLine(points[10],points[1]);
		}

		// CloseFigure joins the last edge back to the start of the first segment.
		path.CloseFigure();

		return path;
	}

	/// <summary>
	/// Builds an open outline of the bottom part of bounds. It consists of a right side from radius
	/// above the bottom up to bounds.Height above it, the bottom-right arc, the bottom edge, the
	/// bottom-left arc, and a matching left side. Height need only reach the radius; at exactly the
	/// radius the side lines are left out. No CloseFigure is called, so the top stays open.
	/// </summary>
	internal static GraphicsPath BuildBottomRightPath(Rectangle bounds,int radius)
	{
		// Create rectangles from which to define arcs.

		Rectangle right,left;

		Point[] points=null;

		GraphicsPath path=null;

		int diameter=0;

		if(radius<1)
			throw new InvalidArgumentException();

		diameter=radius<<1;

		// Validate.

		if(bounds.Width<diameter)
			throw new InvalidArgumentException();

		if(bounds.Height<radius)
			throw new InvalidArgumentException();

		right=new Rectangle((bounds.Right)-diameter,(bounds.Bottom)-diameter,diameter,diameter);

		left=new Rectangle((bounds.Left)-1,(bounds.Bottom)-diameter,diameter,diameter);

		points=new Point[]
		{
			new Point(right.Right,right.Top),
			new Point(right.Right,right.Bottom),
			new Point(right.Left,right.Bottom),
			new Point(left.Right,left.Bottom),
			new Point(left.Left,left.Bottom),
			new Point(left.Left,left.Top)};

		path=new GraphicsPath();

		if(bounds.Height>radius)
			path.AddLine(new Point(points[1].X,(points[1].Y)-radius),new Point(points[1].X,(points[1].Y)-bounds.Height));

		path.AddArc(right,0,90);

		if(points[1].X-radius!=points[4].X+radius)
			path.AddLine(new Point((points[1].X)-radius,points[1].Y),new Point((points[4].X)+radius,points[4].Y));

		path.AddArc(left,90,90);

		if(bounds.Height>radius)
			path.AddLine(new Point(points[4].X,(points[4].Y)-radius),new Point(points[4].X,(points[4].Y)-bounds.Height));

		return path;
	}

	/// <summary>
	/// Mask 15 sets all four corner bits.
	/// </summary>
	internal static GraphicsPath BuildAllCornersPath(Rectangle bounds,int radius)
	{
		return BuildRoundedPath(bounds,radius,15);
	}

	/// <summary>
	/// Top counterpart of BuildBottomRightPath. The sides run from radius below the top down to
	/// bounds.Height below it and are joined by the top-left arc, the top edge and the top-right
	/// arc, with the bottom left open.
	/// </summary>
	internal static GraphicsPath BuildTopRightPath(Rectangle bounds,int radius)
	{
		// Create rectangles from which to define arcs.

		Rectangle right,left;

		Point[] points=null;

		GraphicsPath path=null;

		int diameter=0;

		if(radius<1)
			throw new InvalidArgumentException();

		diameter=radius<<1;

		// Validate.

		if(bounds.Width<diameter)
			throw new InvalidArgumentException();

		if(bounds.Height<radius)
			throw new InvalidArgumentException();

		left=new Rectangle((bounds.Left)-1,(bounds.Top)-1,diameter,diameter);

		right=new Rectangle((bounds.Right)-diameter,(bounds.Top)-1,diameter,diameter);

		points=new Point[]
		{
			new Point(left.Left,left.Bottom),
			new Point(left.Left,left.Top),
			new Point(left.Right,left.Top),
			new Point(right.Left,right.Top),
			new Point(right.Right,right.Top),
			new Point(right.Right,right.Bottom)};

		path=new GraphicsPath();

		if(bounds.Height>radius)
			path.AddLine(new Point(points[1].X,(points[1].Y)+radius),new Point(points[1].X,(points[1].Y)+bounds.Height));

		path.AddArc(left,180,90);

		if(points[1].X+radius!=points[4].X-radius)
			path.AddLine(new Point((points[1].X)+radius,points[1].Y),new Point((points[4].X)-radius,points[4].Y));

		path.AddArc(right,270,90);

		if(bounds.Height>radius)
			path.AddLine(new Point(points[4].X,(points[4].Y)+radius),new Point(points[4].X,(points[4].Y)+bounds.Height));

		return path;
	}

	internal static void SetCaptionOnAncestor(object source,string caption)
	{
		// Walks up from source itself to the nearest CollapsiblePanel and sets its caption. Throws
		// InvalidStateException when source is null, is not a Control, or has no such panel in its
		// parent chain.
		Control control=null;

		if(source!=null)
		{
			if(source is Control)
			{
				control=(Control)source;

				do
				{
					if(control is CollapsiblePanel)
					{
						((CollapsiblePanel)control).SetCaption(caption);

						return;
					}

					if(control.Parent==null)
						break;

					control=control.Parent;
				}
				while(true);

				throw new InvalidStateException();
			}
			else
				throw new InvalidStateException();
		}
		else
			throw new InvalidStateException();
	}

	internal static void RouteActivation(object source,ref bool handled)
	{
		// Finds the nearest CollapsiblePanel at or above source and asks its TitledStackPanel host
		// to ExpandSection it, passing handled through. While one routing is running, the shared
		// flag makes any further call return at once without touching handled. A panel with no
		// TitledStackPanel parent, a null or non-Control source, or a chain with no panel throws
		// InvalidStateException.
		Control control=null;

		// Allow no re-entry.

		if(routing==false)
		{
			routing=true;

			if(source!=null)
			{
				if(source is Control)
				{
					control=(Control)source;

					do
					{
						if(control is CollapsiblePanel)
						{
							// Forward request.

							if(control.Parent!=null && control.Parent is TitledStackPanel)
							{
								((TitledStackPanel)control.Parent).ExpandSection((CollapsiblePanel)control,ref handled);

								routing=false;

								return;
							}
							else
								throw new InvalidStateException();
						}

						if(control.Parent==null)
							break;

						control=control.Parent;
					}
					while(true);

					throw new InvalidStateException();
				}
				else
					throw new InvalidStateException();
			}
			else
				throw new InvalidStateException();
		}
		else
			return;
	}

	public bool IsPressed()
	{
		// Reports the shown flag that Deactivate and Reset maintain.
		return isShown;
	}

	public void Deactivate()
	{
		// Shows a hidden panel. It suspends layout on the host (or on itself when unhosted) and
		// Arranges the three children to balance the Show each got in Reset. It then sets isShown
		// and Visible and Arranges the host, so the host lays out once with this panel visible.
		// Does nothing when already shown.
		if(isShown==false)
		{
			if(Parent==null)
				Show();
			else
				((TitledStackPanel)Parent).Show();

			content.Arrange();
			buttonBar.Arrange();
			captionPanel.Arrange();

			isShown=true;

			base.Visible=true;

			if(Parent==null)
				Arrange();
			else
				((TitledStackPanel)Parent).Arrange();
		}
		else
			return;
	}

	public void Reset()
	{
		// Hides a shown panel, the reverse of Deactivate. Each child gets one Show that stays in
		// place until Deactivate's Arrange, so the children keep layout suspended while the panel
		// is hidden.
		if(isShown==true)
		{
			if(Parent==null)
				Show();
			else
				((TitledStackPanel)Parent).Show();

			content.Show();
			buttonBar.Show();
			captionPanel.Show();

			isShown=false;

			base.Visible=false;

			if(Parent==null)
				Arrange();
			else
				((TitledStackPanel)Parent).Arrange();
		}
		else
			return;
	}

	public void Activate()
	{
		// Flips between shown and hidden.
		if(isShown==false)
			Deactivate();
		else
			Reset();
	}

	public void SetEnabled(bool shown)
	{
		// true shows the panel through Deactivate and false hides it through Reset; each does
		// nothing when the panel is already in that state.
		if(shown)
			Deactivate();
		else
			Reset();
	}

	public bool IsEnabled()
	{
		// IsEnabled reports base.Enabled and IsActive reports base.Visible. OnPaint and Arrange
		// use IsActive as their visibility test.
		return base.Enabled;
	}

	public bool IsActive()
	{
		return base.Visible;
	}

	public bool IsDragging()
	{
		// Reports interactionEnabled, which BeginDrag and EndDrag keep equal to base.Enabled.
		return interactionEnabled;
	}

	public void BeginDrag()
	{
		// Enables the control only when it is disabled; EndDrag below is the reverse.
		if(interactionEnabled==false)
		{
			interactionEnabled=true;

			base.Enabled=true;
		}
	}

	public void EndDrag()
	{
		if(interactionEnabled==true)
		{
			interactionEnabled=false;

			base.Enabled=false;
		}
	}

	public void Collapse()
	{
		// Flips between enabled and disabled. It does not touch the caption-only state, which
		// Expand and Collapse2 handle.
		if(interactionEnabled==false)
			BeginDrag();
		else
			EndDrag();
	}

	public void SetVisible(bool enabled)
	{
		// true enables and false disables the control; visibility is not touched.
		if(enabled==true)
			BeginDrag();
		else
			EndDrag();
	}

	internal static CollapsiblePanel FindOwningPanel(IControlElement element)
	{
		// Walks up from element, which must be a Control because it is cast to one, to the nearest
		// CollapsiblePanel. Returns that panel only when its parent is a TitledStackPanel, and
		// null otherwise or when the chain has no panel. A null element throws
		// InvalidStateException.
		Control control=null;

		if(element!=null)
		{
			control=(Control)(object)element;

			do
			{
				if(control is CollapsiblePanel)
				{
					if(control.Parent!=null && control.Parent is TitledStackPanel)
						return (CollapsiblePanel)control;
					else
						return null;
				}

				if(control.Parent==null)
					break;

				control=control.Parent;
			}
			while(true);

			return null;
		}

		throw new InvalidStateException();
	}

	internal bool IsActive2()
	{
		return isActive;
	}

	private bool ContainsActiveControl()
	{
		// Finds the nearest IContainerControl above this panel and follows ActiveControl down
		// through nested containers to the innermost focused control, then walks up that control's
		// parents looking for this panel. Returns false when there is no container, when the
		// innermost container reached has no ActiveControl, or when the active control lies
		// outside this panel. The upward walk starts at the active control's parent, so the panel
		// itself being active also gives false.
		IContainerControl container=null;

		Control control=null;

		control=this;

		while(control.Parent!=null)
		{
			control=control.Parent;

			if(control is IContainerControl)
			{
				container=(IContainerControl)control;
				break;
			}
		}

		if(container==null)
			return false;

		control=null;

		while(container!=null)
		{
			control=container.ActiveControl;

			if(control==null)
				break;

			container=control as IContainerControl;
		}

		if(control==null)
			return false;

		while(control.Parent!=null)
		{
			control=control.Parent;

			if(control==this)
				return true;
		}

		return false;
	}

	internal void Activate2()
	{
		bool handled=false;

		// A disabled panel never activates. Parent is cast to TitledStackPanel below, so an
		// unhosted panel throws NullReferenceException there.
		if(interactionEnabled!=true)
			return;

		if(isActive!=true)
		{
			// The three branches run identical steps. isActive is set before RouteActivation, so a
			// nested Activate2 reached through the host during routing takes the already-active
			// path instead of repeating them. Focus moves to the guard only when it is not already
			// inside this panel, and the callback runs last.
			if(((TitledStackPanel)Parent).IsFloatingInChain()!=true)
			{
				isActive=true;

				RouteActivation(this,ref handled);

				captionPanel.Highlight();

				buttonBar.BeginHover();

				if(ContainsActiveControl()==false)
					guardFocusButton.Focus();

				if(activatedHandler!=null)
					activatedHandler(this);

				return;
			}
			else if(((TitledStackPanel)Parent).IsFloatingNow()==true)
			{
				isActive=true;

				RouteActivation(this,ref handled);

				captionPanel.Highlight();

				buttonBar.BeginHover();

				if(ContainsActiveControl()==false)
					guardFocusButton.Focus();

				if(activatedHandler!=null)
					activatedHandler(this);

				return;
			}
			else
			{
				isActive=true;

				RouteActivation(this,ref handled);

				captionPanel.Highlight();

				buttonBar.BeginHover();

				if(ContainsActiveControl()==false)
					guardFocusButton.Focus();

				if(activatedHandler!=null)
					activatedHandler(this);

				return;
			}
		}
		else
		{
			// Already active: only makes sure that focus is somewhere inside this panel.
			if(ContainsActiveControl()==false)
				guardFocusButton.Focus();
		}
	}

	internal void Deactivate2()
	{
		// Only when active: removes the highlight and hover, then calls the deactivation callback.
		if(isActive==true)
		{
			isActive=false;

			captionPanel.Unhighlight();

			buttonBar.EndHover();

			if(deactivatedHandler!=null)
				deactivatedHandler(this);
		}
	}

	internal void ToggleActive()
	{
		// ToggleActive flips the active state and SetActive sets it; both go through Activate2 and
		// Deactivate2 with their guards.
		if(isActive!=true)
			Activate2();
		else
			Deactivate2();
	}

	internal void SetActive(bool active)
	{
		if(active==true)
			Activate2();
		else
			Deactivate2();
	}

	internal bool CanExpand()
	{
		// True only for a shown panel at full height whose page allowed auto-sizing, the same
		// preconditions SetExpandedHeight and ResetExpandedHeight enforce.
		return isShown && ((isCollapsed==false) && allowsAutoSize);
	}

	internal bool AllowsAutoSize()
	{
		return allowsAutoSize;
	}

	internal void SetExpandedHeight(int height)
	{
		// Throws InvalidStateException unless auto-size is allowed, the panel is shown and it is
		// at full height.
		if(allowsAutoSize==true)
		{
			if(isShown==true)
			{
				if(isCollapsed==false)
				{
					// Clamps the request to the minimum. With expandedHeight 152, a request of 120
					// sets 152 and 200 sets 200. At 200, OnSizeChanged then sets the content to
					// 200-52 = 148 and moves the button bar to 26+148 = 174.
					if(height<expandedHeight)
						SetTop(expandedHeight);
					else
						SetTop(height);

					return;
				}
				else
					throw new InvalidStateException();
			}
			else
				throw new InvalidStateException();
		}
		else
			throw new InvalidStateException();
	}

	internal void ResetExpandedHeight()
	{
		// Same preconditions as SetExpandedHeight, checked in a different order. Returns the panel
		// to the full height recorded at construction.
		if(isShown==true)
		{
			if(isCollapsed==false)
			{
				if(allowsAutoSize==true)
					SetTop(expandedHeight);
				else
					throw new InvalidStateException();
			}
			else
				throw new InvalidStateException();
		}
		else
			throw new InvalidStateException();
	}

	internal int GetMinimumHeight()
	{
		// The full height recorded at construction.
		return expandedHeight;
	}

	internal int GetCurrentHeight()
	{
		// Height the host should allot: 0 when hidden, 26 caption-only, the real height when
		// auto-size is off, and expandedHeight otherwise. expandedHeight keeps its construction
		// value, so a larger height set by SetExpandedHeight is not reported here.
		if(isShown==true)
		{
			if(isCollapsed==true)
				return 26;

			if(allowsAutoSize==false)
				return Height();

			return expandedHeight;
		}
		else
			return 0;
	}

// Button presence

	internal bool HasPopupFlag()
	{
		// Each accessor in this group reports one presence flag fixed in the constructor. The
		// method names do not match the buttons they read: HasPopupFlag reads the primary button
		// (bit 16) and HasCapture the apply button (bit 8).
		return hasPrimaryButton;
	}

	internal bool HasDrawer()
	{
		return hasOpenButton;
	}

	internal bool HasToolbar()
	{
		return hasDeleteButton;
	}

	internal bool HasBorder()
	{
		return hasUpdateButton;
	}

	internal bool HasShadow()
	{
		return hasUnlistButton;
	}

	internal bool HasCapture()
	{
		return hasApplyButton;
	}

	internal bool HasAnimation()
	{
		return hasYesButton;
	}

	internal bool HasHotTrack()
	{
		return hasNoButton;
	}

	internal bool HasRoundedCorners()
	{
		return hasOkButton;
	}

	internal bool HasGradient()
	{
		return hasBrowseButton;
	}

	internal bool HasKeyHandling()
	{
		return hasResetButton;
	}

	internal bool HasSecondary()
	{
		return hasSaveAsButton;
	}

	internal bool HasPrimary()
	{
		return hasSaveButton;
	}

	internal bool HasSnap()
	{
		return hasStartButton;
	}

	internal bool HasTooltip()
	{
		return hasStopButton;
	}

	internal bool HasGlow()
	{
		return hasPauseButton;
	}

	internal bool HasTitleBar()
	{
		return hasCancelButton;
	}

	internal bool HasStatusBar()
	{
		return hasCleanButton;
	}

	internal bool HasScrollBar()
	{
		return hasCopyButton;
	}

	internal bool HasIconMenu()
	{
		return hasEditButton;
	}

	internal bool HasGrip()
	{
		return hasFirstPageButton;
	}

	internal bool HasResizeGrip()
	{
		return hasPreviousButton;
	}

	internal bool HasSideBar()
	{
		return hasNextPageButton;
	}

	internal bool HasFooter()
	{
		return hasLastPageButton;
	}

	internal bool ApplyInnerState(bool resetEnabled,bool enableApply)
	{
		// The reset button is enabled when present and resetEnabled is true. Then, only when an
		// apply button exists and is not yet enabled, apply is enabled if enableApply is true.
		// Save, save-as and copy are disabled, whichever exist, even when enableApply is false.
		// The return value says whether an apply button exists, whatever changed.
		if(hasResetButton==true)
		{
			if(resetEnabled==true)
				buttonBar.EnableResetButton();
		}

		if(hasApplyButton==true)
		{
			if(buttonBar.IsApplyButtonEnabled()!=true)
			{
				if(enableApply==true)
					buttonBar.EnableApplyButton();

				if(hasSaveButton==true)
					buttonBar.DisableSaveButton();

				if(hasSaveAsButton==true)
					buttonBar.DisableSaveAsButton();

				if(hasCopyButton==true)
					buttonBar.DisableCopyButton();
			}

			return true;
		}
		else
			return false;
	}

// Button shown state

	internal bool ReadPopup()
	{
		// Each method in this group returns the button bar's shown state for one button and throws
		// InvalidStateException when the constructor's flags left that button out. Names map as in
		// the presence group; for example, ReadPopup reads the primary button.
		if(hasPrimaryButton==true)
			return buttonBar.IsPrimaryButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadDrawer()
	{
		if(hasOpenButton==true)
			return buttonBar.IsOpenButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadToolbar()
	{
		if(hasDeleteButton==true)
			return buttonBar.IsDeleteButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadBorder()
	{
		if(hasUpdateButton==true)
			return buttonBar.IsUpdateButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadShadow()
	{
		if(hasUnlistButton==true)
			return buttonBar.IsUnlistButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadCapture()
	{
		if(hasApplyButton==true)
			return buttonBar.IsApplyButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadAnimation()
	{
		if(hasYesButton==true)
			return buttonBar.IsYesButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadHotTrack()
	{
		if(hasNoButton==true)
			return buttonBar.IsNoButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadRounded()
	{
		if(hasOkButton==true)
			return buttonBar.IsOkButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadGradient()
	{
		if(hasBrowseButton==true)
			return buttonBar.IsBrowseButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadKeyHandling()
	{
		if(hasResetButton==true)
			return buttonBar.IsResetButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadSecondary()
	{
		if(hasSaveAsButton==true)
			return buttonBar.IsSaveAsButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadPrimary()
	{
		if(hasSaveButton==true)
			return buttonBar.IsSaveButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadSnap()
	{
		if(hasStartButton==true)
			return buttonBar.IsStartButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadTooltip()
	{
		if(hasStopButton==true)
			return buttonBar.IsStopButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadGlow()
	{
		if(hasPauseButton==true)
			return buttonBar.IsPauseButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadTitleBar()
	{
		if(hasCancelButton==true)
			return buttonBar.IsCancelButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadStatusBar()
	{
		if(hasCleanButton==true)
			return buttonBar.IsCleanButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadScrollBar()
	{
		if(hasCopyButton==true)
			return buttonBar.IsCopyButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadIconMenu()
	{
		if(hasEditButton==true)
			return buttonBar.IsEditButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadGrip()
	{
		if(hasFirstPageButton==true)
			return buttonBar.IsFirstPageButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadResizeGrip()
	{
		if(hasPreviousButton==true)
			return buttonBar.IsPreviousButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadSideBar()
	{
		if(hasNextPageButton==true)
			return buttonBar.IsNextPageButtonShown();
		else
			throw new InvalidStateException();
	}

	internal bool ReadFooter()
	{
		if(hasLastPageButton==true)
			return buttonBar.IsLastPageButtonShown();
		else
			throw new InvalidStateException();
	}

// Button showing

	internal void TriggerPopup()
	{
		// Showing group: each method asks the button bar to show one button and throws
		// InvalidStateException when that button is absent.
		if(hasPrimaryButton==true)
			buttonBar.ShowPrimaryButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerDrawer()
	{
		if(hasOpenButton==true)
			buttonBar.ShowOpenButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerToolbar()
	{
		if(hasDeleteButton==true)
			buttonBar.ShowDeleteButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerBorder()
	{
		if(hasUpdateButton==true)
			buttonBar.ShowUpdateButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerShadow()
	{
		if(hasUnlistButton==true)
			buttonBar.ShowUnlistButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerCapture()
	{
		if(hasApplyButton==true)
			buttonBar.ShowApplyButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerAnimation()
	{
		if(hasYesButton==true)
			buttonBar.ShowYesButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerHotTrack()
	{
		if(hasNoButton==true)
			buttonBar.ShowNoButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerRounded()
	{
		if(hasOkButton==true)
			buttonBar.ShowOkButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerGradient()
	{
		if(hasBrowseButton==true)
			buttonBar.ShowBrowseButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerKeyHandling()
	{
		if(hasResetButton==true)
			buttonBar.ShowResetButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerSecondary()
	{
		if(hasSaveAsButton==true)
			buttonBar.ShowSaveAsButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerPrimary()
	{
		if(hasSaveButton==true)
			buttonBar.ShowSaveButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerSnap()
	{
		if(hasStartButton==true)
			buttonBar.ShowStartButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerTooltip()
	{
		if(hasStopButton==true)
			buttonBar.ShowStopButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerGlow()
	{
		if(hasPauseButton==true)
			buttonBar.ShowPauseButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerTitleBar()
	{
		if(hasCancelButton==true)
			buttonBar.ShowCancelButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerStatusBar()
	{
		if(hasCleanButton==true)
			buttonBar.ShowCleanButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerScrollBar()
	{
		if(hasCopyButton==true)
			buttonBar.ShowCopyButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerIconMenu()
	{
		if(hasEditButton==true)
			buttonBar.ShowEditButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerGrip()
	{
		if(hasFirstPageButton==true)
			buttonBar.ButtonBarEvents();
		else
			throw new InvalidStateException();
	}

	internal void TriggerResizeGrip()
	{
		if(hasPreviousButton==true)
			buttonBar.ShowPreviousButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerSideBar()
	{
		if(hasNextPageButton==true)
			buttonBar.ShowNextPageButton();
		else
			throw new InvalidStateException();
	}

	internal void TriggerFooter()
	{
		if(hasLastPageButton==true)
			buttonBar.ShowLastPageButton();
		else
			throw new InvalidStateException();
	}

// Button hiding

	internal void ResetPopup()
	{
		// Hiding group: each method asks the button bar to hide one button, with the same presence
		// check.
		if(hasPrimaryButton==true)
			buttonBar.HidePrimaryButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetDrawer()
	{
		if(hasOpenButton==true)
			buttonBar.HideOpenButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetToolbar()
	{
		if(hasDeleteButton==true)
			buttonBar.HideDeleteButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetBorder()
	{
		if(hasUpdateButton==true)
			buttonBar.HideUpdateButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetShadow()
	{
		if(hasUnlistButton==true)
			buttonBar.HideUnlistButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetCapture()
	{
		if(hasApplyButton==true)
			buttonBar.HideApplyButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetAnimation()
	{
		if(hasYesButton==true)
			buttonBar.HideYesButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetHotTrack()
	{
		if(hasNoButton==true)
			buttonBar.HideNoButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetRounded()
	{
		if(hasOkButton==true)
			buttonBar.HideOkButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetGradient()
	{
		if(hasBrowseButton==true)
			buttonBar.HideBrowseButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetKeyHandling()
	{
		if(hasResetButton==true)
			buttonBar.HideResetButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetSecondary()
	{
		if(hasSaveAsButton==true)
			buttonBar.HideSaveAsButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetPrimary()
	{
		if(hasSaveButton==true)
			buttonBar.HideSaveButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetSnap()
	{
		if(hasStartButton==true)
			buttonBar.HideStartButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetTooltip()
	{
		if(hasStopButton==true)
			buttonBar.HideStopButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetGlow()
	{
		if(hasPauseButton==true)
			buttonBar.HidePauseButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetTitleBar()
	{
		if(hasCancelButton==true)
			buttonBar.HideCancelButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetStatusBar()
	{
		if(hasCleanButton==true)
			buttonBar.HideCleanButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetScrollBar()
	{
		if(hasCopyButton==true)
			buttonBar.HideCopyButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetIconMenu()
	{
		if(hasEditButton==true)
			buttonBar.HideEditButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetGrip()
	{
		if(hasFirstPageButton==true)
			buttonBar.HideFirstPageButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetResizeGrip()
	{
		if(hasPreviousButton==true)
			buttonBar.HidePreviousButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetSideBar()
	{
		if(hasNextPageButton==true)
			buttonBar.HideNextPageButton();
		else
			throw new InvalidStateException();
	}

	internal void ResetFooter()
	{
		if(hasLastPageButton==true)
			buttonBar.HideLastPageButton();
		else
			throw new InvalidStateException();
	}

	internal bool IsInteractive()
	{
		// Reports the page's IsCached value read at construction. The same flag decides whether
		// ExitPopupEntry commits the apply button.
		return isCached;
	}

// Button enabled state

	internal bool QueryPopup()
	{
		// Enabled-state group: each method returns one button's enabled state and throws when that
		// button is absent.
		if(hasPrimaryButton==true)
			return buttonBar.IsPrimaryButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryDrawer()
	{
		if(hasOpenButton==true)
			return buttonBar.IsOpenButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryToolbar()
	{
		if(hasDeleteButton==true)
			return buttonBar.IsDeleteButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryBorder()
	{
		if(hasUpdateButton==true)
			return buttonBar.IsUpdateButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryShadow()
	{
		if(hasUnlistButton==true)
			return buttonBar.IsUnlistButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryCapture()
	{
		if(hasApplyButton==true)
			return buttonBar.IsApplyButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryAnimation()
	{
		if(hasYesButton==true)
			return buttonBar.IsYesButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryHotTrack()
	{
		if(hasNoButton==true)
			return buttonBar.IsNoButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryRounded()
	{
		if(hasOkButton==true)
			return buttonBar.IsOkButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryGradient()
	{
		if(hasBrowseButton==true)
			return buttonBar.IsBrowseButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryKeyHandling()
	{
		if(hasResetButton==true)
			return buttonBar.IsResetButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QuerySecondary()
	{
		if(hasSaveAsButton==true)
			return buttonBar.IsSaveAsButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryPrimary()
	{
		if(hasSaveButton==true)
			return buttonBar.IsSaveButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QuerySnap()
	{
		if(hasStartButton==true)
			return buttonBar.IsStartButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryTooltip()
	{
		if(hasStopButton==true)
			return buttonBar.IsStopButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryGlow()
	{
		if(hasPauseButton==true)
			return buttonBar.IsPauseButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryTitleBar()
	{
		if(hasCancelButton==true)
			return buttonBar.IsCancelButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryStatusBar()
	{
		if(hasCleanButton==true)
			return buttonBar.IsCleanButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryScrollBar()
	{
		if(hasCopyButton==true)
			return buttonBar.IsCopyButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryIconMenu()
	{
		if(hasEditButton==true)
			return buttonBar.IsEditButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryGrip()
	{
		if(hasFirstPageButton==true)
			return buttonBar.IsFirstPageButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryResizeGrip()
	{
		if(hasPreviousButton==true)
			return buttonBar.IsPreviousButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QuerySideBar()
	{
		if(hasNextPageButton==true)
			return buttonBar.IsNextPageButtonEnabled();
		else
			throw new InvalidStateException();
	}

	internal bool QueryFooter()
	{
		if(hasLastPageButton==true)
			return buttonBar.IsLastPageButtonEnabled();
		else
			throw new InvalidStateException();
	}

// Button enabling

	internal void OpenPopup()
	{
		// Enabling group: each method enables one button and throws when that button is absent.
		if(hasPrimaryButton==true)
			buttonBar.EnablePrimaryButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenDrawer()
	{
		if(hasOpenButton==true)
			buttonBar.EnableOpenButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenToolbar()
	{
		if(hasDeleteButton==true)
			buttonBar.EnableDeleteButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenBorder()
	{
		if(hasUpdateButton==true)
			buttonBar.EnableUpdateButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenShadow()
	{
		if(hasUnlistButton==true)
			buttonBar.EnableUnlistButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenCapture()
	{
		if(hasApplyButton==true)
			buttonBar.EnableApplyButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenAnimation()
	{
		if(hasYesButton==true)
			buttonBar.EnableYesButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenHotTrack()
	{
		if(hasNoButton==true)
			buttonBar.EnableNoButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenRounded()
	{
		if(hasOkButton==true)
			buttonBar.EnableOkButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenGradient()
	{
		if(hasBrowseButton==true)
			buttonBar.EnableBrowseButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenKeyHandling()
	{
		if(hasResetButton==true)
			buttonBar.EnableResetButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenSecondary()
	{
		if(hasSaveAsButton==true)
			buttonBar.EnableSaveAsButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenPrimary()
	{
		if(hasSaveButton==true)
			buttonBar.EnableSaveButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenSnap()
	{
		if(hasStartButton==true)
			buttonBar.EnableStartButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenTooltip()
	{
		if(hasStopButton==true)
			buttonBar.EnableStopButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenGlow()
	{
		if(hasPauseButton==true)
			buttonBar.EnablePauseButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenTitleBar()
	{
		if(hasCancelButton==true)
			buttonBar.EnableCancelButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenStatusBar()
	{
		if(hasCleanButton==true)
			buttonBar.EnableCleanButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenScrollBar()
	{
		if(hasCopyButton==true)
			buttonBar.EnableCopyButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenIconMenu()
	{
		if(hasEditButton==true)
			buttonBar.EnableEditButton();
		else
			throw new InvalidStateException();
	}

	internal void NativeMethods()
	{
		// Enables the first-page button (bit 1048576), throwing when it is absent like the rest of
		// this group.
		if(hasFirstPageButton==true)
			buttonBar.EnableFirstPageButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenResizeGrip()
	{
		if(hasPreviousButton==true)
			buttonBar.EnablePreviousButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenSideBar()
	{
		if(hasNextPageButton==true)
			buttonBar.EnableNextPageButton();
		else
			throw new InvalidStateException();
	}

	internal void OpenFooter()
	{
		if(hasLastPageButton==true)
			buttonBar.EnableLastPageButton();
		else
			throw new InvalidStateException();
	}

// Button disabling

	internal void ClosePopup()
	{
		// Disabling group: each method disables one button and throws when that button is absent.
		if(hasPrimaryButton==true)
			buttonBar.DisablePrimaryButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseDrawer()
	{
		if(hasOpenButton==true)
			buttonBar.DisableOpenButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseToolbar()
	{
		if(hasDeleteButton==true)
			buttonBar.DisableDeleteButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseBorder()
	{
		if(hasUpdateButton==true)
			buttonBar.DisableUpdateButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseShadow()
	{
		if(hasUnlistButton==true)
			buttonBar.DisableUnlistButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseCapture()
	{
		if(hasApplyButton==true)
			buttonBar.DisableApplyButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseAnimation()
	{
		if(hasYesButton==true)
			buttonBar.DisableYesButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseHotTrack()
	{
		if(hasNoButton==true)
			buttonBar.DisableNoButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseRounded()
	{
		if(hasOkButton==true)
			buttonBar.DisableOkButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseGradient()
	{
		if(hasBrowseButton==true)
			buttonBar.DisableBrowseButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseKeyHandling()
	{
		if(hasResetButton==true)
			buttonBar.DisableResetButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseSecondary()
	{
		if(hasSaveAsButton==true)
			buttonBar.DisableSaveAsButton();
		else
			throw new InvalidStateException();
	}

	internal void ClosePrimary()
	{
		if(hasSaveButton==true)
			buttonBar.DisableSaveButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseSnap()
	{
		if(hasStartButton==true)
			buttonBar.DisableStartButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseTooltip()
	{
		if(hasStopButton==true)
			buttonBar.DisableStopButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseGlow()
	{
		if(hasPauseButton==true)
			buttonBar.DisablePauseButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseTitleBar()
	{
		if(hasCancelButton==true)
			buttonBar.DisableCancelButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseStatusBar()
	{
		if(hasCleanButton==true)
			buttonBar.DisableCleanButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseScrollBar()
	{
		if(hasCopyButton==true)
			buttonBar.DisableCopyButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseIconMenu()
	{
		if(hasEditButton==true)
			buttonBar.DisableEditButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseGrip()
	{
		if(hasFirstPageButton==true)
			buttonBar.DisableFirstPageButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseResizeGrip()
	{
		if(hasPreviousButton==true)
			buttonBar.DisablePreviousButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseSideBar()
	{
		if(hasNextPageButton==true)
			buttonBar.DisableNextPageButton();
		else
			throw new InvalidStateException();
	}

	internal void CloseFooter()
	{
		if(hasLastPageButton==true)
			buttonBar.DisableLastPageButton();
		else
			throw new InvalidStateException();
	}

// Apply entry counting

	internal void CountPopupEntry()
	{
		// Counts only when the apply button exists, and pairs with ExitPopupEntry.
		if(hasApplyButton==true)
			applyEntryCount++;
	}

	internal void ExitPopupEntry()
	{
		if(hasApplyButton==true)
		{
			// Reaching zero commits the apply button when the page is cached. For example, two
			// Count calls followed by two Exit calls commit on the second Exit. An Exit without a
			// matching Count takes the count below zero and throws.
			applyEntryCount--;

			if(applyEntryCount==0)
			{
				if(isCached==true)
					buttonBar.CommitApplyButton();

				return;
			}

			if(applyEntryCount<0)
				throw new InvalidStateException();
		}
	}

	internal void ExitCaptureEntry()
	{
		// Decrements only when the apply button exists and is currently disabled, and never
		// commits. Reaching zero is allowed; going below zero throws.
		if(hasApplyButton==true && buttonBar.IsApplyButtonEnabled()==false)
		{
			applyEntryCount--;

			// Zero is okay.

			if(applyEntryCount<0)
				throw new InvalidStateException();
		}
	}

// Button pressed state

	internal bool PollPopup()
	{
		// Pressed-state group: each method returns whether one button is pressed and throws when
		// that button is absent.
		if(hasPrimaryButton==true)
			return buttonBar.IsPressedPrimaryButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollDrawer()
	{
		if(hasOpenButton==true)
			return buttonBar.IsPressedOpenButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollToolbar()
	{
		if(hasDeleteButton==true)
			return buttonBar.IsPressedDeleteButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollBorder()
	{
		if(hasUpdateButton==true)
			return buttonBar.IsPressedUpdateButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollShadow()
	{
		if(hasUnlistButton==true)
			return buttonBar.IsPressedUnlistButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollCapture()
	{
		if(hasApplyButton==true)
			return buttonBar.IsPressedApplyButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollAnimation()
	{
		if(hasYesButton==true)
			return buttonBar.IsPressedYesButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollHotTrack()
	{
		if(hasNoButton==true)
			return buttonBar.IsPressedNoButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollRounded()
	{
		if(hasOkButton==true)
			return buttonBar.IsPressedOkButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollGradient()
	{
		if(hasBrowseButton==true)
			return buttonBar.IsPressedBrowseButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollKeyHandling()
	{
		if(hasResetButton==true)
			return buttonBar.IsPressedResetButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollSecondary()
	{
		if(hasSaveAsButton==true)
			return buttonBar.IsPressedSaveAsButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollPrimary()
	{
		if(hasSaveButton==true)
			return buttonBar.IsPressedSaveButton();
		else
			throw new InvalidStateException();
	}

	/// <summary>
	/// Reports whether the start button (bit 512) is pressed, with the same presence rule.
	/// </summary>
	internal bool PanelDefaults()
	{
		if(hasStartButton==true)
			return buttonBar.IsPressedStartButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollTooltip()
	{
		if(hasStopButton==true)
			return buttonBar.IsPressedStopButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollGlow()
	{
		if(hasPauseButton==true)
			return buttonBar.IsPressedPauseButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollTitleBar()
	{
		if(hasCancelButton==true)
			return buttonBar.IsPressedCancelButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollStatusBar()
	{
		if(hasCleanButton==true)
			return buttonBar.IsPressedCleanButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollScrollBar()
	{
		if(hasCopyButton==true)
			return buttonBar.IsPressedCopyButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollIconMenu()
	{
		if(hasEditButton==true)
			return buttonBar.IsPressedEditButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollGrip()
	{
		if(hasFirstPageButton==true)
			return buttonBar.IsPressedFirstPageButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollResizeGrip()
	{
		if(hasPreviousButton==true)
			return buttonBar.IsPressedPreviousButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollSideBar()
	{
		if(hasNextPageButton==true)
			return buttonBar.IsPressedNextPageButton();
		else
			throw new InvalidStateException();
	}

	internal bool PollFooter()
	{
		if(hasLastPageButton==true)
			return buttonBar.IsPressedLastPageButton();
		else
			throw new InvalidStateException();
	}

// Button releasing

	internal void FinishPopup()
	{
		// Releasing group: each method releases one button and throws when that button is absent.
		if(hasPrimaryButton==true)
			buttonBar.ReleasePrimaryButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishDrawer()
	{
		if(hasOpenButton==true)
			buttonBar.ReleaseOpenButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishToolbar()
	{
		if(hasDeleteButton==true)
			buttonBar.ReleaseDeleteButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishBorder()
	{
		if(hasUpdateButton==true)
			buttonBar.ReleaseUpdateButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishShadow()
	{
		if(hasUnlistButton==true)
			buttonBar.ReleaseUnlistButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishCapture()
	{
		if(hasApplyButton==true)
			buttonBar.ReleaseApplyButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishAnimation()
	{
		if(hasYesButton==true)
			buttonBar.ReleaseYesButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishHotTrack()
	{
		if(hasNoButton==true)
			buttonBar.ReleaseNoButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishRounded()
	{
		if(hasOkButton==true)
			buttonBar.ReleaseOkButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishGradient()
	{
		if(hasBrowseButton==true)
			buttonBar.ReleaseBrowseButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishKeyHandling()
	{
		if(hasResetButton==true)
			buttonBar.ReleaseResetButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishSecondary()
	{
		if(hasSaveAsButton==true)
			buttonBar.ReleaseSaveAsButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishPrimary()
	{
		if(hasSaveButton==true)
			buttonBar.ReleaseSaveButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishSnap()
	{
		if(hasStartButton==true)
			buttonBar.ReleaseStartButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishTooltip()
	{
		if(hasStopButton==true)
			buttonBar.ReleaseStopButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishGlow()
	{
		if(hasPauseButton==true)
			buttonBar.ReleasePauseButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishTitleBar()
	{
		if(hasCancelButton==true)
			buttonBar.ReleaseCancelButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishStatusBar()
	{
		if(hasCleanButton==true)
			buttonBar.ReleaseCleanButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishScrollBar()
	{
		if(hasCopyButton==true)
			buttonBar.ReleaseCopyButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishIconMenu()
	{
		if(hasEditButton==true)
			buttonBar.ReleaseEditButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishGrip()
	{
		if(hasFirstPageButton==true)
			buttonBar.ReleaseFirstPageButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishResizeGrip()
	{
		if(hasPreviousButton==true)
			buttonBar.ReleasePreviousButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishSideBar()
	{
		if(hasNextPageButton==true)
			buttonBar.ReleaseNextPageButton();
		else
			throw new InvalidStateException();
	}

	internal void FinishFooter()
	{
		if(hasLastPageButton==true)
			buttonBar.ReleaseLastPageButton();
		else
			throw new InvalidStateException();
	}

// Button focused state

	internal bool TryTakePopup()
	{
		// Focused-state group: unlike the other groups, these return false for an absent button
		// instead of throwing, because && stops before the button bar is asked.
		return hasPrimaryButton==true && buttonBar.IsFocusedPrimaryButton();
	}

	internal bool TryTakeDrawer()
	{
		return hasOpenButton==true && buttonBar.IsFocusedOpenButton();
	}

	internal bool TryTakeToolbar()
	{
		return hasDeleteButton==true && buttonBar.IsFocusedDeleteButton();
	}

	internal bool TryTakeBorder()
	{
		return hasUpdateButton==true && buttonBar.IsFocusedUpdateButton();
	}

	internal bool TryTakeShadow()
	{
		return hasUnlistButton==true && buttonBar.IsFocusedUnlistButton();
	}

	internal bool TryTakeCapture()
	{
		return hasApplyButton==true && buttonBar.IsFocusedApplyButton();
	}

	internal bool TryTakeAnimation()
	{
		return hasYesButton==true && buttonBar.IsFocusedYesButton();
	}

	internal bool TryTakeHotTrack()
	{
		return hasNoButton==true && buttonBar.IsFocusedNoButton();
	}

	internal bool TryTakeRounded()
	{
		return hasOkButton==true && buttonBar.IsFocusedOkButton();
	}

	internal bool TryTakeGradient()
	{
		return hasBrowseButton==true && buttonBar.IsFocusedBrowseButton();
	}

	internal bool TryTakeKeyHandling()
	{
		return hasResetButton==true && buttonBar.IsFocusedResetButton();
	}

	internal bool TryTakeSecondary()
	{
		return hasSaveAsButton==true && buttonBar.IsFocusedSaveAsButton();
	}

	internal bool TryTakePrimary()
	{
		return hasSaveButton==true && buttonBar.IsFocusedSaveButton();
	}

	internal bool TryTakeSnap()
	{
		return hasStartButton==true && buttonBar.IsFocusedStartButton();
	}

	internal bool TryTakeTooltip()
	{
		return hasStopButton==true && buttonBar.IsFocusedStopButton();
	}

	internal bool TryTakeGlow()
	{
		return hasPauseButton==true && buttonBar.IsFocusedPauseButton();
	}

	internal bool TryTakeTitleBar()
	{
		return hasCancelButton==true && buttonBar.IsFocusedCancelButton();
	}

	internal bool TryTakeStatusBar()
	{
		return hasCleanButton==true && buttonBar.IsFocusedCleanButton();
	}

	internal bool TryTakeScrollBar()
	{
		return hasCopyButton==true && buttonBar.IsFocusedCopyButton();
	}

	internal bool TryTakeIconMenu()
	{
		return hasEditButton==true && buttonBar.IsFocusedEditButton();
	}

	internal bool TryTakeGrip()
	{
		return hasFirstPageButton==true && buttonBar.IsFocusedFirstPageButton();
	}

	internal bool TryTakeResizeGrip()
	{
		return hasPreviousButton==true && buttonBar.IsFocusedPreviousButton();
	}

	internal bool TryTakeSideBar()
	{
		return hasNextPageButton==true && buttonBar.IsFocusedNextPageButton();
	}

	internal bool TryTakeFooter()
	{
		return hasLastPageButton==true && buttonBar.IsFocusedLastPageButton();
	}

// Collapsing

	internal bool IsCollapsedState()
	{
		// True while only the caption shows.
		return isCollapsed;
	}

	internal bool IsAutoCollapseEnabled()
	{
		return autoCollapse;
	}

	internal void Expand()
	{
		// Throws when auto-collapse is off. Shrinks the panel to its 26-pixel caption and sets
		// isCollapsed; does nothing when already caption-only.
		if(autoCollapse!=true)
			throw new InvalidStateException();

		if(isCollapsed!=true)
		{
			// Set before SetTop(26) so that OnSizeChanged skips resizing the content; otherwise it
			// would compute a content height of 26-52 = -26.
			isCollapsed=true;

			collapseFocusButton.Enabled=true;

			// Focus goes to the guard before the content is hidden, so it does not stay on a
			// hidden control.
			guardFocusButton.Focus();

			// Layout is suspended on the host, or on this panel when unhosted, and resumed after
			// the height change, so the host re-stacks its sections once.
			if(Parent==null)
				Show();
			else
				((TitledStackPanel)Parent).Show();

			// These Show calls on the button bar and content are balanced by the Arrange calls in
			// Collapse2.
			buttonBar.Show();
			content.Show();
			content.Visible=false;

			captionPanel.Expand();

			SetTop(26);

			if(Parent==null)
				Arrange();
			else
				((TitledStackPanel)Parent).Arrange();

			// The caption repaints for its new state.
			captionPanel.Invalidate();
		}
		else
			return;
	}

	internal void Collapse2()
	{
		// Throws when auto-collapse is off. Grows the panel back to content height plus 52 and
		// clears isCollapsed; does nothing when already at full height.
		if(autoCollapse!=true)
			throw new InvalidStateException();

		if(isCollapsed==true)
		{
			// Cleared before SetTop so that OnSizeChanged works in full-height mode. It computes
			// Height()-52, which equals contentHeight because OnContentResize keeps that value
			// current, so the content is not resized again.
			isCollapsed=false;

			collapseFocusButton.Enabled=false;

			guardFocusButton.Focus();

			if(Parent==null)
				Show();
			else
				((TitledStackPanel)Parent).Show();

			// Balances the Show calls Expand made, then shows the content again.
			buttonBar.Arrange();
			content.Visible=true;
			content.Arrange();

			captionPanel.Collapse3();

			SetTop(content.Height()+26+26);

			if(Parent==null)
				Arrange();
			else
				((TitledStackPanel)Parent).Arrange();

			captionPanel.Invalidate();
		}
		else
			return;
	}

	internal void ToggleCollapsed()
	{
		// Silently does nothing without auto-collapse, where Expand and Collapse2 would throw.
		if(autoCollapse!=true)
			return;

		if(isCollapsed!=true)
			Expand();
		else
			Collapse2();
	}

	internal void ToggleIfEnabled()
	{
		// Same effect as ToggleCollapsed, written as a single test.
		if(autoCollapse==true)
		{
			if(isCollapsed!=true)
				Expand();
			else
				Collapse2();
		}
	}

	internal void SetCollapsed(bool collapsed)
	{
		// true leads to the caption-only state through Expand, false to full height through
		// Collapse2. Throws without auto-collapse.
		if(autoCollapse!=true)
			throw new InvalidStateException();

		if(collapsed==true)
			Expand();
		else
			Collapse2();
	}

	internal void SetCaption(string caption)
	{
		// The caption text is held by the caption panel; SetCaption and GetCaption only forward to
		// it.
		captionPanel.SetText(caption);
	}

	internal string GetCaption()
	{
		return captionPanel.GetText();
	}

// Control implementations

	protected sealed override void OnPaint(PaintEventArgs e)
	{
		Pen pen=null;

		// Paints only when layout is not suspended, the panel is shown and it is Visible. Draws
		// 7-pixel black lines on the left and right edges from y 25 to Height()-24, between the
		// caption and the button bar. The pen is centred on x 0 and Width()-1, so about half of
		// each line falls outside the control. For example, height 152 gives lines from 25 to 128.
		if(layoutDepth==0)
		{
			if(isShown==true)
			{
				if(IsActive()==true)
				{
					// Draw the side edges from caption to button bar.

					try
					{
						pen=new Pen(Color.Black,7f);

						pen.Alignment=PenAlignment.Center;

						e.Graphics.DrawLine(pen,0,25,0,(Height()-26)+2);

						e.Graphics.DrawLine(pen,(Width()-1),25,(Width()-1),(Height()-26)+2);

						pen.Dispose();
						pen=null;
					}
					catch(Exception)
					{
						// A drawing error is swallowed after the pen is disposed, so a failed
						// paint leaves the edges undrawn instead of raising the error.
						if(pen!=null)
						{
							try
							{
								pen.Dispose();
							}
							catch(Exception)
							{
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Left empty so no background is erased; together with AllPaintingInWmPaint, this removes
	/// background painting altogether.
	/// </summary>
	protected sealed override void OnPaintBackground(PaintEventArgs e)
	{
	}

	private void OnContentVisibleChanged(object sender,EventArgs e)
	{
		// The panel's shown state follows the content. When content.IsPressed() is true the panel
		// is shown through Deactivate; otherwise it is hidden through Reset.
		if(content.IsPressed()==true)
			Deactivate();
		else
			Reset();
	}

	protected sealed override void OnMouseDown(MouseEventArgs e)
	{
		// Record e for future click processing.

		lastMouseDown=new MouseEventArgs(e.Button,e.Clicks,e.X,e.Y,e.Delta);

		base.OnMouseDown(e);
	}

	protected sealed override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);

		// After the base handlers have run, the record returns to the (-1,-1) sentinel, so a later
		// click with no recorded press can be detected.
		lastMouseDown=new MouseEventArgs(MouseButtons.Left,1,-1,-1,0);
	}

	protected sealed override void OnClick(EventArgs e)
	{
		MouseEventArgs mouse=null;

		bool handled=false;

		// Every path that does not throw makes exactly one RouteActivation call, asking the host
		// to expand this panel; the right-button checks only decide whether that call returns
		// early. A click that carries no mouse data while no press is recorded throws
		// InvalidStateException.
		if(e is MouseEventArgs)
		{
			mouse=(MouseEventArgs)e;

			if(mouse.Button==MouseButtons.Right)
			{
				RouteActivation(this,ref handled);

				return;
			}
		}
		else
		{
			if(lastMouseDown.X>=0 && lastMouseDown.Y>=0)
			{
				if(lastMouseDown.Button==MouseButtons.Right)
				{
					RouteActivation(this,ref handled);

					return;
				}
			}
			else
				throw new InvalidStateException();
		}

		RouteActivation(this,ref handled);
	}

	protected sealed override void OnDoubleClick(EventArgs e)
	{
		base.OnDoubleClick(e);
	}

	private void OnContentResize(object sender,EventArgs e)
	{
		// Keep the content width just inside this control.

		if(content.Width()!=Width()-6)
			content.SetLeft(Width()-6);

		// Follow the content height.

		if(contentHeight!=content.Height())
		{
			// contentHeight is updated first, so the SetTop below, and the OnSizeChanged it
			// triggers, find Height()-52 equal to it and do not resize the content again. For
			// example, content at y 26 that grows to 120 moves the bar to 146, and a full-height
			// panel becomes 172.
			contentHeight=content.Height();

			// The button bar follows the content's bottom edge even while only the caption shows,
			// so it is in place when the panel grows.
			buttonBar.SetLocation(new Point(0,(content.Location().Y)+(content.Height())));

			if(isCollapsed!=true)
				SetTop(content.Height()+(content.Location().Y)+26);
		}
	}

	/// <summary>
	/// Setting the location back raises LocationChanged again, but that second call finds the
	/// content in place and stops.
	/// </summary>
	private void OnContentLocationChanged(object sender,EventArgs e)
	{
		// Keep the content in place.

		if(content.Location()!=new Point(3,contentTop))
			content.SetLocation(new Point(3,contentTop));
	}

	protected sealed override void OnControlAdded(ControlEventArgs e)
	{
		base.OnControlAdded(e);

		if(e.Control!=null)
		{
			// Is control of approved type?

			if(e.Control!=captionPanel && e.Control!=content && e.Control!=buttonBar && e.Control!=leadFocusButton && e.Control!=guardFocusButton && e.Control!=collapseFocusButton && e.Control!=trailFocusButton)
				throw new InvalidStateException();

			// Children can be added only while the constructor runs; any later Controls.Add
			// throws.
			if(isConstructing!=true)
				throw new InvalidStateException();

			// Is the layout depth of the child in accord with this control?

			if(e.Control==captionPanel || e.Control==content || e.Control==buttonBar)
			{
				// Layout counters must line up. A child's GetKind must equal this panel's
				// layoutDepth, or layoutDepth+1 for an IDisplayable that CanRender. SetParent
				// establishes this same rule before adding the child.
				if(layoutDepth!=((IControlElement)e.Control).GetKind() && !(e.Control is IDisplayable))
					throw new InvalidStateException();

				if(layoutDepth!=((IControlElement)e.Control).GetKind()-1 && (e.Control is IDisplayable) && ((IDisplayable)e.Control).CanRender())
					throw new InvalidStateException();

				if(layoutDepth!=((IControlElement)e.Control).GetKind() && (e.Control is IDisplayable) && !((IDisplayable)e.Control).CanRender())
					throw new InvalidStateException();
			}
		}
	}

	protected sealed override void OnSizeChanged(EventArgs e)
	{
		int height=0;

		base.OnSizeChanged(e);

		// Skipped during construction, when the children may still be null. The caption and button
		// bar take the full width, and the content takes Width()-6.
		if(isConstructing!=true)
		{
			captionPanel.SetLeft(Width());

			content.SetLeft(Width()-6);

			buttonBar.SetLeft(Width());

			if(isCollapsed!=true)
			{
				// At full height the content gets everything except the caption and button bar:
				// Height()-52. A change is accepted only when the content is navigable and throws
				// otherwise. For example, height 200 with contentHeight 100 sets the content to
				// 148 and the button bar to y 174.
				height=(Height()-52);

				if(height!=contentHeight)
				{
					if(content.IsNavigable()==true)
					{
						content.SetTop(height);

						contentHeight=height;

						buttonBar.SetLocation(new Point(0,(contentTop)+(contentHeight)));
					}
					else
						throw new InvalidStateException();
				}
			}
		}

		// Once the height reaches the 26-pixel diameter, the region rounds all four corners with
		// radius 13; lower heights get a plain rectangle. A width under 26 at such heights makes
		// BuildRoundedPath throw.
		if(Height()>=26)
			base.Region=new Region(BuildRoundedPath(new Rectangle(0,0,Width(),Height()),(isCollapsed==true ? 13 : 13),15));
		else
			base.Region=new Region(new Rectangle(0,0,Width(),Height()));
	}

	protected sealed override void OnParentChanged(EventArgs e)
	{
		// A null parent is allowed, as happens on removal. Any host other than a TitledStackPanel
		// throws after the base handler has run.
		base.OnParentChanged(e);

		// Respect only a TitledStackPanel as host.

		if(Parent!=null)
		{
			if(!(Parent is TitledStackPanel))
				throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Opens one level of layout suspension. Only the step from 0 to 1 calls SuspendLayout, and
	/// each existing child gets its own Show. Each call must be paired with Arrange.
	/// </summary>
	public new void Show()
	{
		layoutDepth++;

		if(layoutDepth==1)
			base.SuspendLayout();

		if(captionPanel!=null)
			captionPanel.Show();

		if(content!=null)
			content.Show();

		if(buttonBar!=null)
			buttonBar.Show();
	}

	public void Arrange()
	{
		// Closes one level and calls Arrange on each existing child; going below zero throws. At
		// zero, layout resumes with an immediate pass. The panel then repaints when it is shown,
		// Visible and hosted by an element whose GetKind is 0.
		layoutDepth--;

		if(layoutDepth<0)
			throw new InvalidStateException();

		if(captionPanel!=null)
			captionPanel.Arrange();

		if(content!=null)
			content.Arrange();

		if(buttonBar!=null)
			buttonBar.Arrange();

		if(layoutDepth==0)
		{
			base.ResumeLayout(true);

			if(isShown && IsActive() && Parent!=null && (Parent as IControlElement).GetKind()==0)
				base.Invalidate();
		}
	}

	/// <summary>
	/// Draw and SetBackColor do nothing for this panel.
	/// </summary>
	public void Draw(Graphics graphics,Rectangle bounds)
	{
	}

	/// <summary>
	/// Adds one of the three owned children to Controls after aligning its layout counter with this
	/// panel's. offset is 1 for an IDisplayable that can render. When the child's GetKind is below
	/// layoutDepth+offset, element.Show() is called once per missing level; for example,
	/// layoutDepth 1, offset 1 and GetKind 0 give two calls. A child already above the target
	/// throws, as does any element that is not one of the three or not a Control.
	/// </summary>
	public void SetParent(IControlElement element)
	{
		int missing=0;

		int offset=0;

		if(element==null)
			throw new InvalidArgumentException();

		if(element!=buttonBar && element!=captionPanel && element!=content)
			throw new InvalidStateException();

		if(element is IDisplayable && ((IDisplayable)element).CanRender())
			offset=1;

		if(layoutDepth+offset!=element.GetKind())
		{
			missing=layoutDepth+offset-element.GetKind();

			if(missing>0)
			{
				for(int i=0;i<missing;i++)
					element.Show();
			}
			else
				throw new InvalidStateException();
		}

		if(element is Control)
		{
			Controls.Add((Control)element);

			return;
		}

		throw new InvalidStateException();
	}

	public void SetBackColor(Color color)
	{
	}

	public int GetKind()
	{
		// Exposes layoutDepth, the counter OnControlAdded and SetParent compare children against.
		// Arrange reads the host's GetKind in the same way before repainting.
		return layoutDepth;
	}

	public bool IsLocked()
	{
		// IsLocked and IsReadOnly always return false.
		return false;
	}

	public bool IsReadOnly()
	{
		return false;
	}

	internal void ForwardKey(Keys key)
	{
		// Hands the key to the content; whether the content handled it is discarded.
		content.IsKeyHandled(key);
	}

	public new void Update()
	{
		// Opens one level of wait-cursor nesting. Only the first level saves the current cursor,
		// installs AppEnvironment.WaitCursor and sends the set-cursor message (32) to this window,
		// so WndProc applies the new cursor at once. The call is then forwarded to the content,
		// caption and button bar. Each Update must be paired with Repaint.
		waitCursorDepth++;

		if(waitCursorDepth==1)
		{
			savedCursor=currentCursor;

			currentCursor=global::AppEnvironment.WaitCursor;

			if(base.Handle!=IntPtr.Zero)
				global::NativeMethods.SendMessageSafe(base.Handle,32,base.Handle,(IntPtr)1);
		}

		content.Update();

		captionPanel.Update();

		buttonBar.Update();
	}

	public void Repaint()
	{
		// Closes one level; going below zero throws. The children are forwarded first. Only when
		// the count returns to 0 is the saved cursor restored and applied again with the same
		// message.
		waitCursorDepth--;

		if(waitCursorDepth<0)
			throw new InvalidStateException();

		content.Repaint();

		captionPanel.Repaint();

		buttonBar.Repaint();

		if(waitCursorDepth==0)
		{
			currentCursor=savedCursor;

			if(base.Handle!=IntPtr.Zero)
				global::NativeMethods.SendMessageSafe(base.Handle,32,base.Handle,(IntPtr)1);
		}
	}

	public Cursor GetCursor()
	{
		// During a wait this reports the cursor that will come back, not the wait cursor.
		if(currentCursor==global::AppEnvironment.WaitCursor)
			return savedCursor;
		else
			return currentCursor;
	}

	public void SetCursor(Cursor cursor)
	{
		// Null and the wait cursor itself are rejected, so only Update can install the wait
		// cursor. During a wait the new cursor replaces savedCursor and appears when the wait
		// ends; otherwise it is applied at once.
		if(cursor==(Cursor)null)
			throw new InvalidArgumentException();

		if(cursor==global::AppEnvironment.WaitCursor)
			throw new InvalidArgumentException();

		if(currentCursor==global::AppEnvironment.WaitCursor)
			savedCursor=cursor;
		else
		{
			currentCursor=cursor;

			if(base.Handle!=IntPtr.Zero)
				global::NativeMethods.SendMessageSafe(base.Handle,32,base.Handle,(IntPtr)1);
		}
	}

	public int GetLayer()
	{
		// Reports the wait-cursor nesting depth.
		return waitCursorDepth;
	}

	protected sealed override void WndProc(ref Message m)
	{
		int message=m.Msg;

		// Consider set-cursor message special.

		if(message==32)
		{
			// On the set-cursor message, the Cursor property is brought in line with currentCursor
			// before the base handler runs, so the base handling applies the chosen cursor. The
			// property is assigned only when it differs.
			if(Cursor!=currentCursor)
				Cursor=currentCursor;

			base.WndProc(ref m);
		}
		else
			base.WndProc(ref m);
	}

	/// <summary>
	/// Called with this panel at the end of Activate2 when the panel becomes active; the handler
	/// comes from the page's GetPreviousHandler.
	/// </summary>
	public delegate void ActivatedHandler(CollapsiblePanel panel);

	/// <summary>
	/// Called with this panel at the end of Deactivate2; the handler comes from the page's
	/// GetNextHandler.
	/// </summary>
	public delegate void DeactivatedHandler(CollapsiblePanel panel);
}
