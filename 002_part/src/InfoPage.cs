/*
 * A WinForms panel that owns lightweight drawn children (shapes, text buttons, renderables, icons
 * and images) in separate per-kind arrays, paints them itself and hit-tests clicks and keys
 * against them in a fixed order. A page is built inside a layout bracket: the constructor opens it
 * with BeginLayout, AddChild is accepted only while the page is still initializing, and
 * FinishLayout closes the bracket, which resumes layout and may invalidate. Nested suspend and
 * cursor-lock counters are pushed down to every child, so a whole subtree is suspended or shows
 * the blank cursor together. AddChild brings each new child's counters up to the parent's level,
 * and OnControlAdded checks those levels. Static factories build four fixed information pages; the
 * author page keeps static state (current project index, preview element, two labels) that its
 * previous/next action handlers update. Every constructed page is passed to Register, which
 * records it in a static, growing array.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Rule violations are reported by throwing LimitFault or IndexFault rather than by return values.
/// OnControlRemoved always throws, so a child control is never detached once added.
/// </summary>
internal sealed class InfoPage : System.Windows.Forms.Panel, IPinnable, IDisplayable, IBordered, IKeyHandler, ControlHost, IHostContainer, IAutoSizable, IResizable 
{
	/// <summary>
	/// Runs once before the type is first used. The registry starts with 1024 slots, and Register
	/// grows it in steps of 1024.
	/// </summary>
	static InfoPage()
	{
		InfoPage.registryLock = new SpinLock();
		InfoPage.registry = new InfoPage[1024];
		for (int i = 0; i < InfoPage.registry.Length; i++)
			InfoPage.registry[i] = null;
		InfoPage.SharedLoader = new FileDialogs();
	}	
	
	/// <summary>
	/// currentCursor is what WndProc applies to Control.Cursor. While a cursor lock is held it is
	/// ProgramHost.BlankCursor, and savedCursor keeps the cursor to restore.
	/// </summary>
	private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default, currentCursor = System.Windows.Forms.Cursors.Default;
	
	/// <summary>
	/// initializing stays true until FinishLayout and gates AddChild and OnControlAdded. shown and
	/// enabledFlag mirror Visible and Enabled so that repeated Show, Hide, Enable and Disable calls
	/// do not set the control again.
	/// </summary>
	private bool initializing = true, bordered, modal, transparent = true, autoSize = true, hasClickHandler, shown = true, selectable = true, navigable = true, enabledFlag = true, layoutFrozen;
	
	private ClickDispatcher dispatcher;
		
	/// <summary>
	/// Static state for the single author page: the preview element and the index of the project it
	/// shows.
	/// </summary>
	private static Element previewElement;
	
	/// <summary>
	/// CreateAuthorPage overwrites this starting value with the last project index.
	/// </summary>
	private static int projectIndex = 5;

	internal static FileDialogs SharedLoader;
	
	/// <summary>
	/// Set by OnClick and OnDoubleClick to the child that accepted the click, or to this page when
	/// none did. OnDoubleClick uses it to decide which renderable gets HandlePress.
	/// </summary>
	private IHostContainer lastClicked;

	private string pageName = string.Empty;
	
	/// <summary>
	/// Nesting depths: cursorLockCount for BeginCursorLock/EndCursorLock, layoutDepth for
	/// BeginLayout/EndLayout, and suspendCount for BeginSuspend/EndSuspend, which AddChild also
	/// raises on children to match the parent.
	/// </summary>
	private int cursorLockCount, layoutDepth, suspendCount;
	
	private ClickDispatcher.LayoutCallback layoutCallback;
	
	private ClickDispatcher.PositionCallback positionCallback;
	
	/// <summary>
	/// Handlers passed to the constructor, which rejects null. The author page passes
	/// previous-project at index 0 and next-project at index 1.
	/// </summary>
	private TextButton.ActionHandler[] actionHandlers;
	
	/// <summary>
	/// Each per-kind array stays null until its first child of that kind and grows by one element
	/// per AddChild. Element order is the order in which children were added, which is also the
	/// order used for painting and hit-testing.
	/// </summary>
	private CanvasShape[] shapes;
	
	private CanvasIcon[] icons;
	
	private TextButton[] buttons;
	
	private IRenderable[] renderables;

	/// <summary>
	/// Children of every kind, in add order. These are the children that suspend and cursor-lock
	/// changes are pushed down to, and the ones OnSizeChanged may resize.
	/// </summary>
	private IHostContainer[] children;
	
	/// <summary>
	/// Children that implement IKeyHandler. HandleKey consults them after the buttons' shortcuts.
	/// </summary>
	private IKeyHandler[] keyHandlers;
	
	private CanvasImage[] images;
	
	/// <summary>
	/// Raw flags from the constructor. Bit 0x8 controls bordered, but only when
	/// blnAppendToGlobalList is set.
	/// </summary>
	private uint flags;
	
	/// <summary>
	/// The coordinates -1,-1 mark "no press recorded". OnClick and OnDoubleClick use this value
	/// only when their event args are not MouseEventArgs.
	/// </summary>
	private System.Windows.Forms.MouseEventArgs lastMouseDown = new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

	/// <summary>
	/// Solid tile matching BackColor, obtained from TileCache and tiled over the clip rectangle in
	/// OnPaint. SetBackgroundColor releases it before it gets a new one.
	/// </summary>
	private Surface backgroundTile;

	/// <summary>
	/// Guards registry. Register alone reads and writes the array, and only between the due loop
	/// and duf.
	/// </summary>
	private static SpinLock registryLock;
	
	private static InfoPage[] registry;

	/// <summary>
	/// Labels on the author page whose text ShowPreviousProject and ShowNextProject replace.
	/// </summary>
	private static CanvasShape projectNameLabel, projectUrlLabel;

	/// <summary>
	/// Parallel arrays indexed by projectIndex. CreateAuthorPage fills them once, and being
	/// non-null afterwards makes a second call throw.
	/// </summary>
	private static string[] projectNames, projectUrls;

	private static Surface[] projectImages;
	
	/// <summary>
	/// The shorter constructors chain to the full one with defaults: add-to-parent true,
	/// force-restore false, pausable false, callbacks null, refresh-app true, append-to-global-list
	/// true.
	/// </summary>
	internal InfoPage(string strAppName, uint flags, TextButton.ActionHandler[] arrDisplayKeys, bool blnHandleTab, bool blnShowMenu, bool blnNotifyKeyModifiedObservers, int intInitialHeight, bool blnClickThrough)
	  : this(strAppName, flags, arrDisplayKeys, blnHandleTab, blnShowMenu, blnNotifyKeyModifiedObservers, intInitialHeight, blnClickThrough, true, false, false, (ClickDispatcher.LayoutCallback)null, (ClickDispatcher.PositionCallback)null, true, true)
	{
	}
		
	internal InfoPage(string strAppName, uint flags, TextButton.ActionHandler[] arrDisplayKeys, bool blnHandleTab, bool blnShowMenu, bool blnNotifyKeyModifiedObservers, int intInitialHeight, bool blnClickThrough, bool blnAddToParent)
	  : this(strAppName, flags, arrDisplayKeys, blnHandleTab, blnShowMenu, blnNotifyKeyModifiedObservers, intInitialHeight, blnClickThrough, blnAddToParent, false, false, (ClickDispatcher.LayoutCallback)null, (ClickDispatcher.PositionCallback)null, true, true)
	{
	}

	internal InfoPage(string strAppName, uint flags, TextButton.ActionHandler[] arrDisplayKeys, bool blnHandleTab, bool blnShowMenu, bool blnNotifyKeyModifiedObservers, int intInitialHeight, bool blnClickThrough, bool blnAddToParent, bool blnForceResore)
	  : this(strAppName, flags, arrDisplayKeys, blnHandleTab, blnShowMenu, blnNotifyKeyModifiedObservers, intInitialHeight, blnClickThrough, blnAddToParent, blnForceResore, false, (ClickDispatcher.LayoutCallback)null, (ClickDispatcher.PositionCallback)null, true, true)
	{
	}

	internal InfoPage(string strAppName, uint flags, TextButton.ActionHandler[] arrDisplayKeys, bool blnHandleTab, bool blnShowMenu, bool blnNotifyKeyModifiedObservers, int intInitialHeight, bool blnClickThrough, bool blnAddToParent, bool blnForceResore, bool blnPausable)
	  : this(strAppName, flags, arrDisplayKeys, blnHandleTab, blnShowMenu, blnNotifyKeyModifiedObservers, intInitialHeight, blnClickThrough, blnAddToParent, blnForceResore, blnPausable, (ClickDispatcher.LayoutCallback)null, (ClickDispatcher.PositionCallback)null, true, true)
	{
	}
	
	internal InfoPage(string strAppName, uint flags, TextButton.ActionHandler[] arrDisplayKeys, bool blnHandleTab, bool blnShowMenu, bool blnNotifyKeyModifiedObservers, int intInitialHeight, bool blnClickThrough, bool blnAddToParent, bool blnForceResore, bool blnPausable, ClickDispatcher.LayoutCallback extraMenuStrip, ClickDispatcher.PositionCallback extraMenu)
	  : this(strAppName, flags, arrDisplayKeys, blnHandleTab, blnShowMenu, blnNotifyKeyModifiedObservers, intInitialHeight, blnClickThrough, blnAddToParent, blnForceResore, blnPausable, extraMenuStrip, extraMenu, true, true)
	{
	}

	internal InfoPage(string strAppName, uint flags, TextButton.ActionHandler[] arrDisplayKeys, bool blnHandleTab, bool blnShowMenu, bool blnNotifyKeyModifiedObservers, int intInitialHeight, bool blnClickThrough, bool blnAddToParent, bool blnForceResore, bool blnPausable, ClickDispatcher.LayoutCallback extraMenuStrip, ClickDispatcher.PositionCallback extraMenu, bool blnRefreshApp)
	  : this(strAppName, flags, arrDisplayKeys, blnHandleTab, blnShowMenu, blnNotifyKeyModifiedObservers, intInitialHeight, blnClickThrough, blnAddToParent, blnForceResore, blnPausable, extraMenuStrip, extraMenu, blnRefreshApp, true)
	{	
	}

	/// <summary>
	/// Full constructor. Each flag parameter is copied into a field whose name differs from it, as
	/// the assignments below show.
	/// </summary>
	internal InfoPage(string strAppName, uint flags, TextButton.ActionHandler[] arrDisplayKeys, bool blnHandleTab, bool blnShowMenu, bool blnNotifyKeyModifiedObservers, int intInitialHeight, bool blnClickThrough, bool blnAddToParent, bool blnForceResore, bool blnPausable, ClickDispatcher.LayoutCallback extraMenuStrip, ClickDispatcher.PositionCallback extraMenu, bool blnRefreshApp, bool blnAppendToGlobalList)
	{
		// An initial height below 1 is rejected before any state is set. SetHeight would reject it
		// later as well.
		if (intInitialHeight < 1)		
			throw new IndexFault();				
		
		if (arrDisplayKeys == null)
			throw new IndexFault();
							
		// Raises layoutDepth to 1, which raises suspendCount to 1, so none of the size, location
		// or visibility changes below paint. The bracket stays open until FinishLayout.
		this.BeginLayout();
		
		this.layoutCallback = extraMenuStrip;
		this.positionCallback = extraMenu;
		
		this.actionHandlers = arrDisplayKeys;
		
		// selectable comes from blnHandleTab, navigable from blnForceResore and modal from
		// blnNotifyKeyModifiedObservers.
		this.selectable = blnHandleTab;
		this.navigable = blnForceResore;
		this.modal = blnNotifyKeyModifiedObservers;	
				
		// Example: flags 0x600000 has bit 0x8 clear, so bordered is false even when
		// blnAppendToGlobalList is true.
		this.bordered = (blnAppendToGlobalList && ((flags & 8u) != 0));		
		
		// transparency keeps its default of true unless the page is modal.
		if (blnNotifyKeyModifiedObservers)
			this.transparent = blnRefreshApp;
		   
		this.autoSize = blnShowMenu;
		
		// hasClickHandler can become true only for auto-sized pages. Otherwise it keeps false.
		if (this.autoSize)
			this.hasClickHandler = blnPausable;

		// Together with DoubleBuffered and the empty OnPaintBackground, all drawing happens in
		// OnPaint into the buffer.
		this.SetStyle(ControlStyles.UserPaint, true);
		this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		this.DoubleBuffered = true;
		
		// Height is set explicitly, either by the factories once the content is measured or by
		// callers.
		this.AutoSize = false;
		this.AutoScroll = false;
		
		this.flags = flags;
		
		this.BackColor = Color.White;
		// The first tile must match the initial white BackColor, because SetBackgroundColor does
		// nothing when the colour is unchanged.
		this.backgroundTile = TileCache.GetSolidTile(Color.White);		
		
		this.Margin = new Padding(0);
		
		this.BorderStyle = BorderStyle.None;	
				
		// Width starts at 100. SetSize sets width and height inside one suspend. With no Parent
		// yet, SetHeight takes its plain suspend path.
		this.SetLocation(new Point(0, 0));
		this.SetSize(new Size(100, intInitialHeight));	
		
						
		// Enable and Show act only when their flag differs. Since both flags start true, passing
		// true changes nothing and passing false sets Enabled or Visible to false.
		this.SetEnabled(blnClickThrough);
		this.SetShown(blnAddToParent);
		
		// Registration runs before pageName is assigned, so pageName is still empty during
		// Register.
		InfoPage.Register(this);	
		
		pageName = strAppName;
	}

	/// <summary>
	/// Rejects a page already in the registry, otherwise uses the first null slot. When no slot is
	/// free, it copies into an array 1024 larger and puts the page at the old length. Example: with
	/// 1024 pages registered, the next one goes to index 1024 of a 2048-slot array.
	/// </summary>
	private static void Register(InfoPage page) 
	{
		int j = 0;
		InfoPage[] arrGuiObjects = null;
		
		if (page == null)
			throw new IndexFault();
			
		try 
		{
			// Repeats registryLock.due until it sets j to nonzero. A nonzero j marks the lock as
			// taken, and j is handed to duf on every exit path that took it.
			do
			{
				InfoPage.registryLock.due(ref j);
			}
			while (j == 0);
		
			// A duplicate throws LimitFault inside the try. The catch below hands j to duf and
			// does not rethrow, so the page is simply not added again.
			for (int i = 0; i < InfoPage.registry.Length; i++) 
				if ((object)InfoPage.registry[i] == (object)page)
					throw new LimitFault();

			// Returns as soon as a free slot is filled, handing j to duf first.
			for (int i = 0; i < InfoPage.registry.Length; i++)
				if (InfoPage.registry[i] == null) 
				{
					InfoPage.registry[i] = page;
					InfoPage.registryLock.duf(j);
					return;
				}
						
			// Growth path: each old slot is copied into the new array and then cleared in the old
			// one.
			arrGuiObjects = InfoPage.registry;
			InfoPage.registry = new InfoPage[arrGuiObjects.Length + 1024];		
									
			for (int i = 0; i < arrGuiObjects.Length; i++)
			{
				InfoPage.registry[i] = arrGuiObjects[i];
				arrGuiObjects[i] = null;
			}
					
			InfoPage.registry[arrGuiObjects.Length] = page;					
			
			for (int i = arrGuiObjects.Length + 1; i < InfoPage.registry.Length; i++)
				InfoPage.registry[i] = null;
				
			arrGuiObjects = null;
			InfoPage.registryLock.duf(j);
		}		
		catch (System.Exception)
		{
			if (j != 0) 
				InfoPage.registryLock.duf(j);
		}
	}

	internal bool GetTransparency() 
	{
		return transparent;
	}

	/// <summary>
	/// Runs only once. It drops layoutDepth from 1 to 0, which ends the constructor's suspend,
	/// resumes layout and may invalidate. Call it after the last AddChild, because AddChild throws
	/// once initializing is false.
	/// </summary>
	public void FinishLayout()
	{
		if (!this.initializing)		
			return;
		
		this.initializing = false;
		
		this.EndLayout();
	}

	/// <summary>
	/// Returns true while the page is still being built and false after FinishLayout. AddChild and
	/// OnControlAdded rely on this to expect one extra suspend level on such a child.
	/// </summary>
	public bool IsFinished()
	{
		return this.initializing;
	}

	/// <summary>
	/// Empty hook, called when layout or suspension reaches zero and from the Refresh methods when
	/// a full refresh is asked for.
	/// </summary>
	private void OnLayoutCompleted()
	{
	}

	/// <summary>
	/// Only the outermost BeginLayout starts a suspend, so nested layout brackets cost one suspend
	/// level in total.
	/// </summary>
	internal void BeginLayout()
	{
		this.layoutDepth++;
		if (this.layoutDepth == 1)		
			this.BeginSuspend();		
	}

	/// <summary>
	/// Going below zero throws. At zero the hook runs and then the single matching EndSuspend.
	/// </summary>
	internal void EndLayout()
	{
		this.layoutDepth--;
		if (this.layoutDepth < 0)
			throw new LimitFault();
		
		if (this.layoutDepth == 0)
		{
			this.OnLayoutCompleted();		
			this.EndSuspend();
		}
	}

	internal ClickDispatcher.LayoutCallback GetLayoutCallback()
	{		
		return this.layoutCallback;
	}

	internal ClickDispatcher.PositionCallback GetPositionCallback()
	{		
		return this.positionCallback;
	}

	internal bool IsModal()
	{
		return this.modal;
	}
	
	internal bool HasClickHandler()
	{
		return this.hasClickHandler;
	}

	/// <summary>
	/// Stacks white text blocks on a black page, each placed at the previous block's Y plus its
	/// height plus a gap of 20 or 5. The page is created one pixel high and resized to fit the last
	/// block.
	/// </summary>
	internal static InfoPage CreateAboutPage()
	{		
		InfoPage gui = null;
		
		CanvasShape a01 = null, a02 = null, a03 = null, a04 = null, a05 = null, a06 = null, a07 = null;
		
		gui = new InfoPage("Application - about...", 0u, new TextButton.ActionHandler[0], false, false, false, 1, true);
				
		gui.SetBackgroundColor(Color.Black);				
		
		// x = 10 with width PanelSize01 - 20 leaves a 10-pixel margin on both sides. The same
		// layout is used for every block on these pages.
		a01 = CanvasShape.y(gui, ProgramHost.Title, new System.Drawing.Point(10, 20), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);
		a01.C("Verdana", 9.5F, System.Drawing.FontStyle.Bold);		
		a01.G(Color.White);		
		
		a02 = CanvasShape.y(gui, "VERSION: " + ProgramHost.Header + " LITE", new System.Drawing.Point(10, a01.GetLocation().Y + a01.GetHeight() + 20), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);		
		a02.G(Color.White);
		a02.C("Verdana", 8.5F, System.Drawing.FontStyle.Regular);
		
		a03 = CanvasShape.y(gui, "PLATFORM: .NET CLR 2.0", new System.Drawing.Point(10, a02.GetLocation().Y + a02.GetHeight() + 5), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);		
		a03.G(Color.White);
		a03.C("Verdana", 8.5F, System.Drawing.FontStyle.Regular);		
		
		a04 = CanvasShape.y(gui, "FRAMEWORK: .NET FRAMEWORK 2.0-3.5", new System.Drawing.Point(10, a03.GetLocation().Y + a03.GetHeight() + 5), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);		
		a04.G(Color.White);
		a04.C("Verdana", 8.5F, System.Drawing.FontStyle.Regular);
		
		a05 = CanvasShape.y(gui, "URL: www." + ProgramHost.Footer, new System.Drawing.Point(10, a04.GetLocation().Y + a04.GetHeight() + 20), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);
		a05.G(Color.White);
		a05.C("Verdana", 8.5F, System.Drawing.FontStyle.Regular);
		
		a06 = CanvasShape.y(gui, "EMAIL: software@vendor.example", new System.Drawing.Point(10, a05.GetLocation().Y + a05.GetHeight() + 5), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);
		a06.G(Color.White);
		a06.C("Verdana", 8.5F, System.Drawing.FontStyle.Regular);		
		
		// ModeIndex must lie between 2019 and ProgramHost.Level, or LimitFault is thrown before
		// the last line is built.
		if (ProgramHost.ModeIndex < 2019)
			throw new LimitFault();
			
		if (ProgramHost.ModeIndex > ProgramHost.Level)
			throw new LimitFault();
		
		// When ModeIndex equals Level the line shows a single number. Otherwise it shows
		// "ModeIndex-Level".
		if (ProgramHost.ModeIndex == ProgramHost.Level)
			a07 = CanvasShape.y(gui, "©" + ProgramHost.ModeIndex +  " by Jordan Example, All Rights Reserved", new System.Drawing.Point(10, a06.GetLocation().Y + a06.GetHeight() + 20), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);
		else		
			a07 = CanvasShape.y(gui, "©" + ProgramHost.ModeIndex +  "-" + ProgramHost.Level + " by Jordan Example, All Rights Reserved", new System.Drawing.Point(10, a06.GetLocation().Y + a06.GetHeight() + 20), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);				
		
		a07.C("Verdana", 6.5F, System.Drawing.FontStyle.Bold);
		a07.G(Color.White);				
				
		// Final height is the bottom of the last block plus 5.
		gui.SetHeight(a07.GetHeight() + a07.GetLocation().Y + 5);	
						
		gui.FinishLayout();

		return gui;
	}
	
	/// <summary>
	/// Chooses one of four layouts from ProgramHost.IsReady and ProgramHost.IsFlagged, and sets the
	/// height from whichever block ends up last.
	/// </summary>
	internal static InfoPage CreateAcknowledgementsPage()
	{		
		InfoPage gui = null;
		
		CanvasShape a01 = null, a02 = null, a03 = null;
		
		gui = new InfoPage("Application - acknowledgements", 0u, new TextButton.ActionHandler[0], false, false, false, 1, true);
		
		gui.SetBackgroundColor(Color.Black);

		a01 = CanvasShape.y(gui, ProgramHost.Title + " LITE", new System.Drawing.Point(10, 20), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);
		a01.C("Verdana", 9.5F, System.Drawing.FontStyle.Bold);		
		a01.G(Color.White);
				
		// Both set: two lines under the title, then 10 pixels of bottom padding.
		if (ProgramHost.IsReady && ProgramHost.IsFlagged)
		{
			a02 = CanvasShape.y(gui, "Uses LAME (v3.100) mp3 encoding/decoding technology", new System.Drawing.Point(10, a01.GetLocation().Y + a01.GetHeight() + 25), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);		
			a02.C("Verdana", 7.0F, System.Drawing.FontStyle.Bold);
			a02.G(Color.White);							
			
			a03 = CanvasShape.y(gui, "Uses FFMPEG (audio and video) encoding/decoding technology", new System.Drawing.Point(10, a02.GetLocation().Y + a02.GetHeight() + 10), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);		
			a03.C("Verdana", 7.0F, System.Drawing.FontStyle.Bold);
			a03.G(Color.White);
							
			gui.SetHeight(a03.GetHeight() + a03.GetLocation().Y + 10);
		}
		else if (ProgramHost.IsReady)
		{
			a02 = CanvasShape.y(gui, "Uses LAME (v3.100) mp3 encoding/decoding technology", new System.Drawing.Point(10, a01.GetLocation().Y + a01.GetHeight() + 25), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);		
			a02.C("Verdana", 7.0F, System.Drawing.FontStyle.Bold);
			a02.G(Color.White);											
			
			gui.SetHeight(a02.GetHeight() + a02.GetLocation().Y + 10);
		}
		else if (ProgramHost.IsFlagged)
		{
			a03 = CanvasShape.y(gui, "Uses FFMPEG (audio and video) encoding/decoding technology", new System.Drawing.Point(10, a01.GetLocation().Y + a01.GetHeight() + 25), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);		
			a03.C("Verdana", 7.0F, System.Drawing.FontStyle.Bold);
			a03.G(Color.White);
										
			gui.SetHeight(a03.GetHeight() + a03.GetLocation().Y + 10);
		}
		else
			gui.SetHeight(a01.GetHeight() + a01.GetLocation().Y + 20);	
		
		gui.FinishLayout();

		return gui;
	}
	
	/// <summary>
	/// Builds three bullet paragraphs under a title. Widths also subtract
	/// ProgramHost.ScrollBarWidth, leaving that many pixels free on the right.
	/// </summary>
	internal static InfoPage CreateProVersionPage()
	{
		InfoPage gui = null;
		
		CanvasShape a01 = null;
		CanvasShape[] arrBullets = null;
		
		int intNewTop = 0;
		
		string[] arrBulletsContents = new string[]{"Whenever you make a donation to this project, you will receive one license of the most up-to-date PRO version of the associated application for free.",
												   "To donate, you must visit the project's site, click on the button 'Donate and get the PRO version', and, then, click on the button corresponding to the amount that you pretend to donate. When you do all of this, you will be sent to Paypal's site to complete the donation.",
												   "As soon as the email (from Paypal) confirming the donation is received by me, an email (to your email associated with Paypal) is sent to you with the link from where you can download your licensed PRO version of the application."};
		
		// Created 500 high and shrunk or grown to fit by SetHeight at the end.
		gui = new InfoPage("Application - pro version", 0u, new TextButton.ActionHandler[0], false, false, false, 500, true);
		
		gui.SetBackgroundColor(Color.Black);

		a01 = CanvasShape.y(gui, ProgramHost.Title, new System.Drawing.Point(10, 20), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20 - ProgramHost.ScrollBarWidth, 0), true);
		a01.C("Verdana", 9.5F, System.Drawing.FontStyle.Bold);		
		a01.G(Color.White);
		
		intNewTop = a01.GetLocation().Y + a01.GetHeight() + 30;				
		
		arrBullets = new CanvasShape[arrBulletsContents.Length];	
		
		for (int i = 0; i < arrBullets.Length; i++)
		{						
			arrBullets[i] = CanvasShape.y(gui, arrBulletsContents[i], new Point(ProgramHost.LayoutW, intNewTop), false, new Size(ProgramHost.PanelSize01 - ProgramHost.LayoutW - ProgramHost.LayoutX - ProgramHost.ScrollBarWidth, 0), true);
			
			arrBullets[i].C("Verdana", 8.5F, FontStyle.Bold);					
			arrBullets[i].G(Color.White);
			
			// Each bullet moves the next one down by its own height plus twice Extent03. Example:
			// a bullet 40 pixels high with Extent03 = 5 puts the next bullet 50 pixels lower.
			intNewTop += (arrBullets[i].GetHeight() + (ProgramHost.Extent03 << 1));
		}

		// The height ends Extent04 below the last bullet. The array always has three elements, so
		// the last index is 2.
		gui.SetHeight(arrBullets[arrBullets.Length - 1].GetLocation().Y + arrBullets[arrBullets.Length - 1].GetHeight() + ProgramHost.Extent04);
	
		gui.FinishLayout();
		
		return gui;
	}
	
	/// <summary>
	/// Can run only once per process. A second call finds projectNames or projectUrls already set
	/// and throws LimitFault. It fills the ten parallel name, URL and image arrays, builds the
	/// preview element and two labels in static fields, and wires the previous/next handlers.
	/// </summary>
	internal static InfoPage CreateAuthorPage()
	{
		InfoPage gui = null;		
								
		System.Drawing.Bitmap bmp = null;

		ImageLoader prj = null;
		
		if (InfoPage.projectNames != null)
			throw new LimitFault();
			
		if (InfoPage.projectUrls != null)
			throw new LimitFault();
		
		InfoPage.projectNames = new string[10];
		InfoPage.projectUrls = new string[InfoPage.projectNames.Length];
		InfoPage.projectImages = new Surface[InfoPage.projectNames.Length];
		
		InfoPage.projectNames[0] = "Batch Mp3 Concatenator";				InfoPage.projectUrls[0] = "www.batch-mp3-concatenator.example";
		InfoPage.projectNames[1] = "Batch Mp3 Converter";					InfoPage.projectUrls[1] = "www.batch-mp3-converter.example";
		InfoPage.projectNames[2] = "Batch Photo 2 Data URI";				InfoPage.projectUrls[2] = "www.batch-photo2data-uri.example";
		InfoPage.projectNames[3] = "Batch Photo Editor";					InfoPage.projectUrls[3] = "www.batch-photo-editor.example";
		InfoPage.projectNames[4] = "Batch SlideShow Creator";				InfoPage.projectUrls[4] = "www.batch-slideshow-creator.example";		
		InfoPage.projectNames[5] = "Easy Cartoonizer";						InfoPage.projectUrls[5] = "www.easy-cartoonizer.example";
		InfoPage.projectNames[6] = "Easy Photo2Cartoon";					InfoPage.projectUrls[6] = "www.easy-photo2cartoon.example";
		InfoPage.projectNames[7] = "Easy Photo2Data URI";					InfoPage.projectUrls[7] = "www.easy-photo2data-uri.example";
		InfoPage.projectNames[8] = "Easy Photo Editor";					InfoPage.projectUrls[8] = "www.easy-photo-editor.example";
		InfoPage.projectNames[9] = "Easy Sketcher";						InfoPage.projectUrls[9] = "www.easy-sketcher.example";
		
		prj = new ImageLoader();

		// Every bitmap from prj.cl is disposed right after Surface.agv has been called with it.
		for (int i = 0; i < InfoPage.projectImages.Length; i++)
		{
			bmp = prj.cl(i);
			
			InfoPage.projectImages[i] = Surface.agv(0u, bmp);
			
			bmp.Dispose();
			bmp = null;
		}
			
		prj = null;	
								
		// Action handler index 0 shows the previous project and index 1 the next.
		gui = new InfoPage("Author - software projects", 0x600000u, new TextButton.ActionHandler[]{new TextButton.ActionHandler(ShowPreviousProject), new TextButton.ActionHandler(ShowNextProject)}, false, false, false, 1, true);
		gui.SetBackgroundColor(Color.Black);

		InfoPage.previewElement = Element.CreateFromCanvas(gui, 0xff000000, 0xff000000, new System.Drawing.Point(ProgramHost.LayoutZ, ProgramHost.Extent02), new System.Drawing.Size(ProgramHost.Extent06, ProgramHost.Extent08), null, null, true, true, "Image to help during resizement");
		
		// The page opens on the last project (index 9), so ShowNextProject does nothing until
		// ShowPreviousProject has moved back.
		InfoPage.projectIndex = InfoPage.projectNames.Length - 1;
		
		InfoPage.previewElement.SetSurface(InfoPage.projectImages[InfoPage.projectIndex]);		
		
		// The name label sits four times Extent03 below the preview, and the URL label Extent03
		// below the name label.
		InfoPage.projectNameLabel = CanvasShape.y(gui, InfoPage.projectNames[InfoPage.projectIndex], new System.Drawing.Point(10, InfoPage.previewElement.GetLocation().Y + InfoPage.previewElement.GetHeight() + (ProgramHost.Extent03 << 2)), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);				
		InfoPage.projectNameLabel.C("Verdana", 9.0F, FontStyle.Bold);
		InfoPage.projectNameLabel.G(Color.White);
		
		InfoPage.projectUrlLabel = CanvasShape.y(gui, InfoPage.projectUrls[InfoPage.projectIndex], new System.Drawing.Point(10, InfoPage.projectNameLabel.GetHeight() + InfoPage.projectNameLabel.GetLocation().Y + ProgramHost.Extent03), false, new System.Drawing.Size(ProgramHost.PanelSize01 - 20, 0), true);		
		InfoPage.projectUrlLabel.G(Color.White);
		InfoPage.projectUrlLabel.C("Verdana", 8.0F, FontStyle.Bold);

		gui.SetHeight(InfoPage.projectUrlLabel.GetLocation().Y + InfoPage.projectUrlLabel.GetHeight() + ProgramHost.Extent04);
	
		gui.FinishLayout();
		
		return gui;		
	}	

	/// <summary>
	/// Requires CreateAuthorPage to have run and the preview's host control to have a
	/// ClickDispatcher parent. Nothing happens at index 0. j3 is called only when moving away from
	/// the last index, and G3 only on arriving at index 0. Example: from 9, j3 runs and the index
	/// becomes 8; from 1, the index becomes 0 and G3 runs.
	/// </summary>
	private static void ShowPreviousProject()
	{
		if (InfoPage.projectIndex > 0)
		{
			if (InfoPage.projectIndex == InfoPage.projectUrls.Length - 1)
				((ClickDispatcher)InfoPage.previewElement.GetHostControl().Parent).j3();
			
			InfoPage.projectIndex--;
			
			InfoPage.previewElement.SetSurface(InfoPage.projectImages[InfoPage.projectIndex]);
			
			InfoPage.projectNameLabel.E(InfoPage.projectNames[InfoPage.projectIndex]);
			InfoPage.projectUrlLabel.E(InfoPage.projectUrls[InfoPage.projectIndex]);
						
			if (InfoPage.projectIndex == 0)
				((ClickDispatcher)InfoPage.previewElement.GetHostControl().Parent).G3();
		}
	}
	
	/// <summary>
	/// Mirror of ShowPreviousProject. i3 is called only when leaving index 0, and H3 only on
	/// arriving at the last index. Example: from 8, the index becomes 9 and H3 runs; at 9 nothing
	/// happens.
	/// </summary>
	private static void ShowNextProject()
	{
		if (InfoPage.projectIndex < InfoPage.projectUrls.Length - 1)
		{
			if (InfoPage.projectIndex == 0)
				((ClickDispatcher)InfoPage.previewElement.GetHostControl().Parent).i3();
					
			InfoPage.projectIndex++;
			
			InfoPage.previewElement.SetSurface(InfoPage.projectImages[InfoPage.projectIndex]);
			
			InfoPage.projectNameLabel.E(InfoPage.projectNames[InfoPage.projectIndex]);
			InfoPage.projectUrlLabel.E(InfoPage.projectUrls[InfoPage.projectIndex]);		
						
			if (InfoPage.projectIndex == InfoPage.projectUrls.Length - 1)
				((ClickDispatcher)InfoPage.previewElement.GetHostControl().Parent).H3();		
		}
	}
		
	internal bool IsSelectable()
	{
		return this.selectable;
	}
	
	internal bool CanNavigate()
	{
		return this.navigable;
	}
	
	internal bool HasAutoSize()
	{
		return this.autoSize;
	}

	public Point GetLocation()
	{
		return this.Location;
	}

	public Size GetSize()
	{
		return this.Size;
	}
	
	public void SetLocation(Point pt)
	{				
		this.Location = pt;
	}
	
	/// <summary>
	/// Does nothing when both dimensions already match. Otherwise both changes share one suspend,
	/// so layout resumes and invalidation happens once at the end. Example: if only the height
	/// differs, SetWidth returns without change.
	/// </summary>
	public void SetSize(Size wh)
	{
		if (wh.Width != this.GetWidth() || wh.Height != this.GetHeight())
		{
			this.BeginSuspend();
			
			this.SetWidth(wh.Width);
			this.SetHeight(wh.Height);
			
			this.EndSuspend();
		}
	}	
	
	/// <summary>
	/// Widths below 1 throw IndexFault even when the width would be unchanged.
	/// </summary>
	public void SetWidth(int intWidth)
	{
		if (intWidth < 1)
			throw new IndexFault();
			
		if (intWidth != this.GetWidth())
		{
			this.BeginSuspend();
			
			this.Width = intWidth;
			
			this.EndSuspend();
		}
	}
	
	/// <summary>
	/// Once parented, the first height change stores the result of ClickDispatcher.M in dispatcher.
	/// When that is non-null, the change is bracketed by n() and o() on Parent.Parent, which must
	/// be a ChangeNotifier, and this page's own suspend is skipped. Before parenting, as in the
	/// factories, the plain suspend path runs.
	/// </summary>
	public void SetHeight(int intHeight)
	{
		if (intHeight < 1)
			throw new IndexFault();
		
		if (intHeight != this.GetHeight())
		{			
			if (this.Parent != null && this.dispatcher == null)
				this.dispatcher = ClickDispatcher.M(this);			
			
			if (this.dispatcher != null)
			{			
				((ChangeNotifier)this.Parent.Parent).n();
				
				this.Height = intHeight;
				
				((ChangeNotifier)this.Parent.Parent).o();
				
				return;
			}
			
			this.BeginSuspend();
				
			this.Height = intHeight;
		
			this.EndSuspend();
		}
	}
	
	public int GetWidth()
	{		
		return this.Width;
	}
	
	public int GetHeight()
	{		
		return this.Height;
	}
	
	internal bool IsBordered()
	{
		return this.bordered;
	}

	/// <summary>
	/// Paints nothing while suspended, hidden or not visible. Fast path: a single ControlBase child
	/// at the origin with exactly the page's size causes only renderables[0] to be drawn, and the
	/// background tile is skipped. Otherwise the order is background tile, renderables, shapes,
	/// buttons, icons, images, so later kinds are drawn over earlier ones.
	/// </summary>
	protected sealed override void OnPaint(PaintEventArgs pea)
	{
		if (this.suspendCount != 0)
			return;
		
		if (!this.shown)
			return;
			
		if (!this.IsVisibleNow())
			return;	
			
		if (this.children != null && this.children.Length == 1 && this.children[0].GetSize() == this.GetSize() && this.children[0].GetLocation() == new System.Drawing.Point(0, 0) && (this.children[0] is ControlBase))
		{
			this.renderables[0].Draw(pea.Graphics, pea.ClipRectangle);
			return;
		}
		
		if (this.backgroundTile != null)
			TileCache.TileRectangle(pea.Graphics, pea.ClipRectangle, this.backgroundTile, 0, 0, this.GetWidth(), this.GetHeight());

		if (this.renderables != null)		
			for (int i = 0; i < this.renderables.Length; i++)
				this.renderables[i].Draw(pea.Graphics, pea.ClipRectangle);
											 	
		if (this.shapes != null)		
			for (int i = 0; i < this.shapes.Length; i++)
				this.shapes[i].PaintContent(pea.Graphics, pea.ClipRectangle);
			
		if (this.buttons != null)		
			for (int i = 0; i < this.buttons.Length; i++)			
				this.buttons[i].Paint(pea.Graphics, pea.ClipRectangle);
				
		if (this.icons != null)		
			for (int i = 0; i < this.icons.Length; i++)			
				this.icons[i].PaintContent(pea.Graphics, pea.ClipRectangle);				
			
		if (this.images != null)		
			for (int i = 0; i < this.images.Length; i++)			
				this.images[i].PaintContent(pea.Graphics, pea.ClipRectangle);				
	}

	/// <summary>
	/// Left empty because OnPaint tiles the background itself, so there is no separate erase step.
	/// </summary>
	protected sealed override void OnPaintBackground(PaintEventArgs pea)
	{
	}
	
	public bool IsShown()
	{		
		return this.shown;
	}
	
	/// <summary>
	/// Declared with new, so only calls made through an InfoPage reference reach this method. Calls
	/// through a Control reference set Visible directly and leave shown stale.
	/// </summary>
	public new void Show()
	{
		if (!this.shown)
		{
			this.shown = true;
			
			this.Visible = true;
		}
	}
	
	public new void Hide()
	{
		if (this.shown)
		{
			this.shown = false;
			
			this.Visible = false;
		}
	}
	
	/// <summary>
	/// Switches on the tracked shown flag, not on Visible.
	/// </summary>
	public void Toggle()
	{
		if (!this.shown)
			this.Show();
		else
			this.Hide();
	}
	
	public void SetShown(bool blnVisible)
	{
		if (blnVisible)
			this.Show();
		else
			this.Hide();
	}
	
	public bool IsInteractive()
	{
		return this.Enabled;
	}

	/// <summary>
	/// Control.Visible is false whenever any ancestor is hidden, so it can differ from shown.
	/// </summary>
	public bool IsVisibleNow()
	{		
		return this.Visible;
	}		
	
	public bool GetEnabledFlag()
	{		
		return this.enabledFlag;
	}
	
	public void Enable()
	{
		if (!this.enabledFlag)
		{
			this.enabledFlag = true;
			
			this.Enabled = true;
		}
	}
	
	public void Disable()
	{
		if (this.enabledFlag)
		{
			this.enabledFlag = false;
			
			this.Enabled = false;
		}
	}
	
	/// <summary>
	/// Switches on enabledFlag, not on Control.Enabled.
	/// </summary>
	public void ToggleEnabled()
	{
		if (!this.enabledFlag)
			this.Enable();
		else
			this.Disable();
	}

	public void SetEnabled(bool blnEnable)
	{
		if (blnEnable)
			this.Enable();
		else
			this.Disable();
	}	

	internal string GetPageName()
	{		
		return this.pageName;
	}
	
	/// <summary>
	/// Requires a ClickDispatcher parent. A missing parent throws LimitFault, and a parent of
	/// another type fails the cast.
	/// </summary>
	internal void SetParentTitle(string strNewApp)
	{		
		if (this.Parent == null)
			throw new LimitFault();
			
		((ClickDispatcher)this.Parent).bdc(strNewApp);
	}	

	internal uint GetFlags()
	{
		return this.flags;
	}
	
	internal TextButton.ActionHandler[] GetActionHandlers()
	{
		return this.actionHandlers;
	}

	/// <summary>
	/// These Request methods and CanShowPrevious forward to the ClickDispatcher parent and throw
	/// LimitFault when the page has no parent or a parent of another type.
	/// </summary>
	public bool CanShowPrevious()
	{
		if (this.Parent == null || !(this.Parent is ClickDispatcher))
			throw new LimitFault();	
			
		return ((ClickDispatcher)this.Parent).W4();			
	}
	
	public void RequestPrevious()
	{
		if (this.Parent == null || !(this.Parent is ClickDispatcher))
			throw new LimitFault();	
			
		((ClickDispatcher)this.Parent).Y4();	
	}
	
	public void RequestNext()
	{
		if (this.Parent == null || !(this.Parent is ClickDispatcher))
			throw new LimitFault();	
			
		((ClickDispatcher)this.Parent).Z4();	
	}
	
	public void RequestRefresh()
	{
		if (this.Parent == null || !(this.Parent is ClickDispatcher))
			throw new LimitFault();	
			
		((ClickDispatcher)this.Parent).bcz();				
	}
	
	public void RequestToggle()
	{
		if (this.Parent == null || !(this.Parent is ClickDispatcher))
			throw new LimitFault();	
			
		((ClickDispatcher)this.Parent).cv();	
	}
	
	public void RequestVisible(bool blnNewPause)
	{
		if (this.Parent == null || !(this.Parent is ClickDispatcher))
			throw new LimitFault();	
			
		((ClickDispatcher)this.Parent).bdb(blnNewPause);
	}
	
	/// <summary>
	/// Resizes a child only when there is exactly one. A collapsible child is made to fill the
	/// page, and an expandable child takes the page's width and keeps its Y. base runs afterwards,
	/// so SizeChanged handlers see the child already adjusted.
	/// </summary>
	protected sealed override void OnSizeChanged(System.EventArgs e)
	{		
		if (this.children != null && this.children.Length == 1)		
		{
			if (this.children[0].IsCollapsible())
			{
				this.children[0].SetLocation(new Point(0, 0));
				this.children[0].SetSize(this.GetSize());				
			}
			else if (this.children[0].IsExpandable())
			{
				this.children[0].SetLocation(new Point(0, this.children[0].GetLocation().Y));
				this.children[0].SetWidth(this.GetWidth());				
			}
		}
		
		base.OnSizeChanged(e);
	}

	/// <summary>
	/// base runs first, so ParentChanged handlers fire before a parent other than ClickDispatcher
	/// causes LimitFault.
	/// </summary>
	protected override sealed void OnParentChanged(EventArgs e)
	{
		base.OnParentChanged(e);

		if (this.Parent != null && (!(this.Parent is ClickDispatcher) && !(this.Parent is ClickDispatcher)))
			throw new LimitFault();
	}

	/// <summary>
	/// Checks a control added to Controls: it must be an IHostContainer and the page must still be
	/// initializing. A non-IPinnable child must have the same suspendCount as this page. An
	/// IPinnable child that is still initializing (IsFinished true) must be exactly one higher, and
	/// one that has finished must be equal. AddChild brings the counts to these levels before it
	/// calls Controls.Add.
	/// </summary>
	protected sealed override void OnControlAdded(ControlEventArgs e)
	{
		base.OnControlAdded(e);
		
		if (e.Control != null)
		{
			if (!(e.Control is IHostContainer))
				throw new LimitFault();

			if (!this.initializing)
				throw new LimitFault();

			if (this.suspendCount != ((IHostContainer)e.Control).GetSuspendCount() && !(e.Control is IPinnable))
				throw new LimitFault();

			if (this.suspendCount != ((IHostContainer)e.Control).GetSuspendCount() - 1 && (e.Control is IPinnable && ((IPinnable)e.Control).IsFinished()))
				throw new LimitFault();
							
			if (this.suspendCount != ((IHostContainer)e.Control).GetSuspendCount() && (e.Control is IPinnable && !((IPinnable)e.Control).IsFinished()))
				throw new LimitFault();
		}
	}

	/// <summary>
	/// Any removal of a child control raises LimitFault.
	/// </summary>
	protected sealed override void OnControlRemoved(ControlEventArgs e)
	{
		throw new LimitFault();
	}

	/// <summary>
	/// Keeps a copy of the press position for OnClick and OnDoubleClick when they receive plain
	/// EventArgs.
	/// </summary>
	protected sealed override void OnMouseDown(MouseEventArgs e)
	{
		this.lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
	
		base.OnMouseDown(e);
	}
	
	protected sealed override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);

		// Reset after the base handlers run. A later Click that has no MouseEventArgs and no new
		// press then reaches the LimitFault branch.
		this.lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}
		
	/// <summary>
	/// Takes the point from the event args, or else from the recorded press, and ignores the right
	/// button. After ClickDispatcher.L, it hit-tests buttons, renderables, shapes, images and icons
	/// in that order. The first child that accepts the point becomes lastClicked and stops the
	/// search; if none accepts, the page itself becomes lastClicked. This order differs from the
	/// paint order.
	/// </summary>
	protected sealed override void OnClick(System.EventArgs e)
	{
		MouseEventArgs mea = null;
		
		bool bln = false, blnResetModal = false;
		
		Point pt = Point.Empty;		

		if (e is MouseEventArgs)
		{
			mea = (MouseEventArgs)e;
						
			pt.X = mea.X;
			pt.Y = mea.Y;

			if (mea.Button == MouseButtons.Right)
				return;
		}
		else if (this.lastMouseDown.X >= 0 && this.lastMouseDown.Y >= 0)
		{
			pt.X = this.lastMouseDown.X;
			pt.Y = this.lastMouseDown.Y;

			if (this.lastMouseDown.Button == MouseButtons.Right)
				return;
		}
		else
			throw new LimitFault();		
		
		ClickDispatcher.L(this, ref blnResetModal);
		
		// bln only holds the latest result. Each loop returns as soon as a child accepts.
		bln = false;
			
		if (this.buttons != null)
			for (int i = 0; i < this.buttons.Length; i++)				
				if ((bln = this.buttons[i].HandleMouseClick(pt)) != false)
				{
					this.lastClicked = this.buttons[i];					
					return;
				}
				
		bln = false;
			
		if (this.renderables != null)
			for (int i = 0; i < this.renderables.Length; i++)				
				if ((bln = this.renderables[i].HandleClick(pt)) != false)
				{
					this.lastClicked = this.renderables[i];					
					return;
				} 				
		
		bln = false;
		
		if (this.shapes != null)
			for (int i = 0; i < this.shapes.Length; i++)				
				if ((bln = this.shapes[i].S(pt)) != false)
				{
					this.lastClicked = this.shapes[i];					
					return;
				}
		
		bln = false;
					
		if (this.images != null)
			for (int i = 0; i < this.images.Length; i++)				
				if ((bln = this.images[i].Q1(pt)) != false)
				{
					this.lastClicked = this.images[i];				
					return;					
				} 				
			
		bln = false;
			
		if (this.icons != null)
			for (int i = 0; i < this.icons.Length; i++)				
				if ((bln = this.icons[i].Q1(pt)) != false)
				{
					this.lastClicked = this.icons[i];				
					return;					
				} 				
					
		this.lastClicked = this;
	}
	
	/// <summary>
	/// Same point handling and hit-test order as OnClick, without the ClickDispatcher.L call. The
	/// renderable that was lastClicked gets HandlePress instead of HandleClick. Example: if a
	/// single click was accepted by renderables[2], a double click calls
	/// renderables[2].HandlePress(pt) while the other renderables get HandleClick.
	/// </summary>
	protected sealed override void OnDoubleClick(System.EventArgs e)
	{
		MouseEventArgs mea = null;
		
		bool bln = false;
		
		Point pt = Point.Empty;				

		if (e is MouseEventArgs)
		{
			mea = (MouseEventArgs)e;
						
			pt.X = mea.X;
			pt.Y = mea.Y;

			if (mea.Button == MouseButtons.Right)
				return;
		}
		else if (this.lastMouseDown.X >= 0 && this.lastMouseDown.Y >= 0)
		{
			pt.X = this.lastMouseDown.X;
			pt.Y = this.lastMouseDown.Y;

			if (this.lastMouseDown.Button == MouseButtons.Right)
				return;
		}
		else
			throw new LimitFault();	
		
		bln = false;
		
		if (this.buttons != null)
			for (int i = 0; i < this.buttons.Length; i++) 				
				if ((bln = this.buttons[i].HandleMouseClick(pt)) != false)
				{
					this.lastClicked = this.buttons[i];
					return;
				}

		bln = false;
			
		if (this.renderables != null)
			for (int i = 0; i < this.renderables.Length; i++)				
				if ((object)this.lastClicked == (object)this.renderables[i]) 
				{
					if ((bln = this.renderables[i].HandlePress(pt)) != false)
					{
						this.lastClicked = this.renderables[i];						
						return;
					}
				}
				else
				{
					if ((bln = this.renderables[i].HandleClick(pt)) != false)
					{
						this.lastClicked = this.renderables[i];
						return;
					}
				} 										

		bln = false;
				
		if (this.shapes != null)
			for (int i = 0; i < this.shapes.Length; i++)				
				if ((bln = this.shapes[i].S(pt)) != false)
				{
					this.lastClicked = this.shapes[i];
					return;
				}
				
		bln = false;
			
		if (this.images != null)
			for (int i = 0; i < this.images.Length; i++)				
				if ((bln = this.images[i].Q1(pt)) != false)
				{
					this.lastClicked = this.images[i];				
					return;					
				} 				
			
		bln = false;
			
		if (this.icons != null)
			for (int i = 0; i < this.icons.Length; i++)				
				if ((bln = this.icons[i].Q1(pt)) != false)
				{
					this.lastClicked = this.icons[i];				
					return;					
				} 				
		
		this.lastClicked = this;
	}
	
	/// <summary>
	/// Only the 0-to-1 step calls SuspendLayout, but every call raises every child's count by one,
	/// so a child's count follows its parent's depth.
	/// </summary>
	public void BeginSuspend()
	{
		suspendCount++;
		
		if (suspendCount == 1)
			this.SuspendLayout();
		
		if (this.children != null)
		{
			for (int i = 0; i < this.children.Length; i++)
				this.children[i].BeginSuspend();
		}
	}
	
	/// <summary>
	/// Going below zero throws. At zero, layout resumes and the page invalidates only if it is
	/// shown and visible and its parent is not suspended; the parent is cast to IHostContainer.
	/// Children are decremented after this page reaches zero, so when their own counts hit zero
	/// they see a parent that is no longer suspended and can invalidate themselves.
	/// </summary>
	public void EndSuspend()
	{
		suspendCount--;				
		
		if (suspendCount < 0)
			throw new LimitFault();
		
		if (suspendCount == 0 && !this.layoutFrozen)		
			this.OnLayoutCompleted();		

		if (suspendCount == 0)
		{
			this.ResumeLayout(true);
			
			if (this.shown)
				if (this.IsVisibleNow())
					if (this.Parent != null)
						if (((IHostContainer)this.Parent).GetSuspendCount() == 0)
							this.Invalidate();
		}
		
		if (this.children != null)
		{
			for (int i = 0; i < this.children.Length; i++)
				this.children[i].EndSuspend();			
		}
	}

	/// <summary>
	/// The icon must be one of this page's icons, otherwise LimitFault; an empty or null list also
	/// throws. A redraw happens only if nothing is suspended, the page is shown and visible, and
	/// the icon's horizontal span overlaps 0..width. Passing true runs the hook and invalidates the
	/// whole page; passing false invalidates only the icon's rectangle. Example: X = -30 with width
	/// 20 gives -10, which is not above 0, so nothing happens; X = 50 with width 20 on a page 100
	/// wide invalidates (50, Y, 20, height).
	/// </summary>
	public void RefreshOverlay(CanvasIcon o1Obj, bool blnAlsoTurnOnPremium)
	{
		bool blnContainsObj = false;

		if (this.icons == null || this.icons.Length <= 0)
			throw new LimitFault();

		for (int i = 0; i < this.icons.Length; i++)
			if (this.icons[i] == o1Obj)
			{
				blnContainsObj = true;
				break;
			}
		
		if (!blnContainsObj)
			throw new LimitFault();

		if (this.suspendCount == 0)
		{
			if (!this.layoutFrozen)
				if (blnAlsoTurnOnPremium)
					this.OnLayoutCompleted();
	
			if (this.shown)
				if (this.IsVisibleNow())
					if (this.Parent != null)
						if (((IHostContainer)this.Parent).GetSuspendCount() == 0)
							if (o1Obj.GetLocation().X + o1Obj.GetWidth() > 0) 
								if (o1Obj.GetLocation().X < this.GetWidth())
								{				
									if (blnAlsoTurnOnPremium)
										this.Invalidate();
									else
										this.Invalidate(new Rectangle(o1Obj.GetLocation().X, o1Obj.GetLocation().Y, o1Obj.GetWidth(), o1Obj.GetHeight()));
								}	
		}
	}
	
	/// <summary>
	/// Same rules as RefreshOverlay, applied to the images array.
	/// </summary>
	public void RefreshHotspot(CanvasImage n1Obj, bool blnAlsoTurnOnPremium)
	{
		bool blnContainsObj = false;

		if (this.images == null || this.images.Length <= 0)
			throw new LimitFault();

		for (int i = 0; i < this.images.Length; i++)
			if (this.images[i] == n1Obj)
			{
				blnContainsObj = true;
				break;
			}
		
		if (!blnContainsObj)
			throw new LimitFault();

		if (this.suspendCount == 0)
		{
			if (!this.layoutFrozen)
				if (blnAlsoTurnOnPremium)
					this.OnLayoutCompleted();
	
			if (this.shown)
				if (this.IsVisibleNow())
					if (this.Parent != null)
						if (((IHostContainer)this.Parent).GetSuspendCount() == 0)
							if (n1Obj.GetLocation().X + n1Obj.GetWidth() > 0) 
								if (n1Obj.GetLocation().X < this.GetWidth())
								{				
									if (blnAlsoTurnOnPremium)
										this.Invalidate();
									else
										this.Invalidate(new Rectangle(n1Obj.GetLocation().X, n1Obj.GetLocation().Y, n1Obj.GetWidth(), n1Obj.GetHeight()));
								}	
		}
	}

	/// <summary>
	/// Same rules as RefreshOverlay, applied to the shapes array.
	/// </summary>
	public void RefreshLabel(CanvasShape m2Obj, bool blnAlsoTurnOnPremium)
	{
		bool blnContainsObj = false;

		if (this.shapes == null || this.shapes.Length <= 0)
			throw new LimitFault();

		for (int i = 0; i < this.shapes.Length; i++)
			if (this.shapes[i] == m2Obj)
			{
				blnContainsObj = true;
				break;
			}
		
		if (!blnContainsObj)
			throw new LimitFault();

		if (this.suspendCount == 0)
		{
			if (!this.layoutFrozen)
				if (blnAlsoTurnOnPremium)
					this.OnLayoutCompleted();
	
			if (this.shown)
				if (this.IsVisibleNow())
					if (this.Parent != null)
						if (((IHostContainer)this.Parent).GetSuspendCount() == 0)
							if (m2Obj.GetLocation().X + m2Obj.GetWidth() > 0) 
								if (m2Obj.GetLocation().X < this.GetWidth())
								{				
									if (blnAlsoTurnOnPremium)
										this.Invalidate();
									else
										this.Invalidate(new Rectangle(m2Obj.GetLocation().X, m2Obj.GetLocation().Y, m2Obj.GetWidth(), m2Obj.GetHeight()));
								}	
		}
	}

	/// <summary>
	/// Same rules as RefreshOverlay, applied to the renderables array.
	/// </summary>
	public void RefreshWidget(IRenderable m1Obj, bool blnAlsoTurnOnPremium)
	{
		bool blnContainsObj = false;

		if (this.renderables == null || this.renderables.Length <= 0)
			throw new LimitFault();

		for (int i = 0; i < this.renderables.Length; i++)
			if (this.renderables[i] == m1Obj)
			{
				blnContainsObj = true;
				break;
			}
		
		if (!blnContainsObj)
			throw new LimitFault();

		if (this.suspendCount == 0)
		{
			if (!this.layoutFrozen)
				if (blnAlsoTurnOnPremium)
					this.OnLayoutCompleted();
	
			if (this.shown)
				if (this.IsVisibleNow())
					if (this.Parent != null)
						if (((IHostContainer)this.Parent).GetSuspendCount() == 0)
							if (m1Obj.GetLocation().X + m1Obj.GetWidth() > 0) 
								if (m1Obj.GetLocation().X < this.GetWidth())
								{				
									if (blnAlsoTurnOnPremium)
										this.Invalidate();
									else
										this.Invalidate(new Rectangle(m1Obj.GetLocation().X, m1Obj.GetLocation().Y, m1Obj.GetWidth(), m1Obj.GetHeight()));
								}	
		}
	}
	
	/// <summary>
	/// Same rules as RefreshOverlay, applied to the buttons array.
	/// </summary>
	public void RefreshClickable(TextButton b1Obj, bool blnAlsoTurnOnPremium)
	{
		bool blnContainsObj = false;

		if (this.buttons == null || this.buttons.Length <= 0)
			throw new LimitFault();

		for (int i = 0; i < this.buttons.Length; i++)
			if (this.buttons[i] == b1Obj)
			{
				blnContainsObj = true;
				break;
			}
		
		if (!blnContainsObj)
			throw new LimitFault();

		if (this.suspendCount == 0)
		{
			if (!this.layoutFrozen)
				if (blnAlsoTurnOnPremium)
					this.OnLayoutCompleted();
	
			if (this.shown)
				if (this.IsVisibleNow())
					if (this.Parent != null)
						if (((IHostContainer)this.Parent).GetSuspendCount() == 0)
							if (b1Obj.GetLocation().X + b1Obj.GetWidth() > 0) 
								if (b1Obj.GetLocation().X < this.GetWidth())
								{				
									if (blnAlsoTurnOnPremium)
										this.Invalidate();
									else
										this.Invalidate(new Rectangle(b1Obj.GetLocation().X, b1Obj.GetLocation().Y, b1Obj.GetWidth(), b1Obj.GetHeight()));
								}	
		}
	}	
		
	/// <summary>
	/// Present only to satisfy an interface. The page paints in OnPaint instead.
	/// </summary>
	public void PaintContent(System.Drawing.Graphics g, System.Drawing.Rectangle rec)
	{
	}
	
	/// <summary>
	/// Allowed only while initializing. It appends ui to children, and to keyHandlers if ui is an
	/// IKeyHandler, then raises ui's suspend and cursor-lock counts to this page's level. Finally
	/// it files ui under the first matching kind: CanvasShape, TextButton, IRenderable, CanvasIcon,
	/// CanvasImage, or a Control added to Controls. If none matches, LimitFault is thrown, but ui
	/// stays in children.
	/// </summary>
	public void AddChild(IHostContainer ui)
	{
		CanvasShape[] arrGui01 = null;
		TextButton[] arrGui02 = null;
		IHostContainer[] arrGui03 = null;
		IKeyHandler[] arrGui04 = null;
		IRenderable[] arrGui05 = null;
		CanvasIcon[] arrGui06 = null;
		CanvasImage[] arrGui07 = null;
		
		int dif = 0, cnt = 0;
		
		if (ui == null)
			throw new IndexFault();
		
		if (!this.initializing)
			throw new LimitFault();

		if (this.children == null)
		{
			this.children = new IHostContainer[1];
			this.children[0] = ui;
		}
		else
		{
			arrGui03 = this.children;
			this.children = new IHostContainer[arrGui03.Length + 1];
			
			for (int i = 0; i < arrGui03.Length; i++)
				this.children[i] = arrGui03[i];
				
			arrGui03 = null;
			
			this.children[this.children.Length - 1] = ui;
		}				

		if (ui is IKeyHandler)
		{
			if (this.keyHandlers == null)
			{
				this.keyHandlers = new IKeyHandler[1];
				this.keyHandlers[0] = (IKeyHandler)ui;
			}
			else
			{
				arrGui04 = this.keyHandlers;
				this.keyHandlers = new IKeyHandler[arrGui04.Length + 1];
				
				for (int i = 0; i < arrGui04.Length; i++)
					this.keyHandlers[i] = arrGui04[i];
					
				arrGui04 = null;
				
				this.keyHandlers[this.keyHandlers.Length - 1] = (IKeyHandler)ui;
			}				
		}

		// An IPinnable child still initializing already holds its own construction suspend, so it
		// is expected one level above this page.
		if (ui is IPinnable && ((IPinnable)ui).IsFinished())
			cnt = 1;
				
		// Example: this page at 1 and a child page mid-construction at 1 with cnt 1 gives dif = 1,
		// so one BeginSuspend brings the child to 2. A child already deeper than expected gives a
		// negative dif and throws.
		if (this.suspendCount + cnt != ui.GetSuspendCount())
		{
			dif = this.suspendCount + cnt - ui.GetSuspendCount();
			
			if (dif > 0)
			{
				for (int j = 0; j < dif; j++)
					ui.BeginSuspend();
			}
			else
			 	throw new LimitFault();					 
		}		
		
		// Only raises the child's cursor-lock count. A child holding more locks than this page
		// throws LimitFault.
		if (this.cursorLockCount != ui.GetCursorLockCount())
		{
			dif = this.cursorLockCount - ui.GetCursorLockCount();
			
			if (dif > 0)
			{
				for (int j = 0; j < dif; j++)
					ui.BeginCursorLock();
			}
			else 
				throw new LimitFault();
		}						
									
		// Each first-of-kind branch returns early after creating a one-element array. Later
		// children of the same kind copy into an array one element larger.
		if (ui is CanvasShape)
		{
			if (this.shapes == null)
			{
				this.shapes = new CanvasShape[1];
				this.shapes[0] = (CanvasShape)ui;
				return;
			}

			arrGui01 = this.shapes;	
			this.shapes = new CanvasShape[arrGui01.Length + 1];
			
			for (int i = 0; i < arrGui01.Length; i++)
				this.shapes[i] = arrGui01[i];	                     
				
			arrGui01 = null;
			
			this.shapes[this.shapes.Length - 1] = (CanvasShape)ui;
		}
		else if (ui is TextButton)
		{
			if (this.buttons == null)
			{
				this.buttons = new TextButton[1];
				this.buttons[0] = (TextButton)ui;
				return;
			}

			arrGui02 = this.buttons;	
			this.buttons = new TextButton[arrGui02.Length + 1];
			
			for (int i = 0; i < arrGui02.Length; i++)
				this.buttons[i] = arrGui02[i];	                     
				
			arrGui02 = null;
			
			this.buttons[this.buttons.Length - 1] = (TextButton)ui;
		}
		else if (ui is IRenderable)
		{
			if (this.renderables == null)
			{
				this.renderables = new IRenderable[1];
				this.renderables[0] = (IRenderable)ui;
				return;
			}

			arrGui05 = this.renderables;
			this.renderables = new IRenderable[arrGui05.Length + 1];
			
			for (int i = 0; i < arrGui05.Length; i++)
				this.renderables[i] = arrGui05[i];	                     
				
			arrGui05 = null;
			
			this.renderables[this.renderables.Length - 1] = (IRenderable)ui;				
		}
		else if (ui is CanvasIcon)
		{
			if (this.icons == null)
			{
				this.icons = new CanvasIcon[1];
				this.icons[0] = (CanvasIcon)ui;
				return;
			}

			arrGui06 = this.icons;
			this.icons = new CanvasIcon[arrGui06.Length + 1];
			
			for (int i = 0; i < arrGui06.Length; i++)
				this.icons[i] = arrGui06[i];	                     
				
			arrGui06 = null;
			
			this.icons[this.icons.Length - 1] = (CanvasIcon)ui;				
		}
		else if (ui is CanvasImage)
		{
			if (this.images == null)
			{
				this.images = new CanvasImage[1];
				this.images[0] = (CanvasImage)ui;
				return;
			}

			arrGui07 = this.images;
			this.images = new CanvasImage[arrGui07.Length + 1];
			
			for (int i = 0; i < arrGui07.Length; i++)
				this.images[i] = arrGui07[i];	                     
				
			arrGui07 = null;
			
			this.images[this.images.Length - 1] = (CanvasImage)ui;				
		}		
		else if (ui is System.Windows.Forms.Control)
			this.Controls.Add((System.Windows.Forms.Control)ui);			
		else
			throw new LimitFault();
	}	
	
	/// <summary>
	/// Does nothing for the same colour. The old tile is released before the new one is taken, and
	/// the page repaints only when it is not suspended, is shown and is visible.
	/// </summary>
	public void SetBackgroundColor(System.Drawing.Color clr)
	{
		if (this.BackColor != clr)
		{
			this.BackColor = clr;
			
			TileCache.ReleaseSolidTile(this.backgroundTile);
			this.backgroundTile = TileCache.GetSolidTile(clr);
			
			if (this.suspendCount == 0)
				if (this.shown)
					if (this.IsVisibleNow())
						this.Invalidate();
		}
	}
	
	public int GetSuspendCount()
	{		
		return this.suspendCount;
	}
	
	/// <summary>
	/// Both return false, so a parent's OnSizeChanged never resizes this page.
	/// </summary>
	public bool IsCollapsible()
	{
		return false;
	}
	
	public bool IsExpandable()
	{
		return false;	
	}
	
	/// <summary>
	/// Button shortcuts are tried first, then key handlers in add order. The first handler that
	/// returns true ends the search.
	/// </summary>
	public bool HandleKey(System.Windows.Forms.Keys k)
	{
		if (this.buttons != null)
		{
			for (int i = 0; i < this.buttons.Length; i++)
				if (this.buttons[i].ProcessShortcut(k))
					return true;
		}
		
		if (this.keyHandlers != null)
		{
			for (int i = 0; i < this.keyHandlers.Length; i++)
				if (this.keyHandlers[i].HandleKey(k))
					return true;
		}
		
		return false;
	}

	/// <summary>
	/// On the 0-to-1 step the current cursor is saved and replaced by the blank cursor, and message
	/// 0x20 is sent to this window so that WndProc applies it. Every call is passed on to every
	/// child.
	/// </summary>
	public void BeginCursorLock()
	{
		this.cursorLockCount++;
		
		if (this.cursorLockCount == 1)
		{
			this.savedCursor = this.currentCursor;
			
			this.currentCursor = ProgramHost.BlankCursor;	
			
			if (this.Handle != System.IntPtr.Zero)	
				NativeMethods.SendMessageSafe(this.Handle, 0x20, this.Handle, (IntPtr)1);
		}
				
		if (this.children != null)
		{			
			for (int i = 0; i < this.children.Length; i++)			
				this.children[i].BeginCursorLock();			
		}
	}
	
	/// <summary>
	/// Children are unlocked before this page restores its own cursor, the reverse of
	/// BeginCursorLock. Going below zero throws.
	/// </summary>
	public void EndCursorLock()
	{
		this.cursorLockCount--;
		
		if (this.cursorLockCount < 0)
			throw new LimitFault();
	
		if (this.children != null)
		{			
			for (int i = 0; i < this.children.Length; i++)			
				this.children[i].EndCursorLock();			
		}

		if (this.cursorLockCount == 0)
		{
			this.currentCursor = this.savedCursor;
			
			if (this.Handle != System.IntPtr.Zero)
				NativeMethods.SendMessageSafe(this.Handle, 0x20, this.Handle, (IntPtr)1);
		}
	}
	
	/// <summary>
	/// During a lock this returns the cursor that will be restored, not the blank one.
	/// </summary>
	public System.Windows.Forms.Cursor GetCursor()
	{
		if (this.currentCursor == ProgramHost.BlankCursor)
			return this.savedCursor;
		else
			return this.currentCursor;
	}
	
	/// <summary>
	/// Null and the blank cursor are rejected. During a lock the new cursor is only stored in
	/// savedCursor and takes effect at unlock. Otherwise it is applied at once through message
	/// 0x20.
	/// </summary>
	public void SetCursor(System.Windows.Forms.Cursor c)
	{
		if (c == (System.Windows.Forms.Cursor)null)
			throw new IndexFault();
		
		if (c == (System.Windows.Forms.Cursor)ProgramHost.BlankCursor)
			throw new IndexFault();
			
		if (this.currentCursor == ProgramHost.BlankCursor)
			this.savedCursor = c;
		else
		{
			this.currentCursor = c;
			
			if (this.Handle != System.IntPtr.Zero)		
				NativeMethods.SendMessageSafe(this.Handle, 0x20, this.Handle, (IntPtr)1);
		}
	}
	
	public int GetCursorLockCount()
	{
		return this.cursorLockCount;
	}

	/// <summary>
	/// For message 0x20, Control.Cursor is brought in line with currentCursor before base handling.
	/// Every other message goes straight to base.
	/// </summary>
	protected sealed override void WndProc(ref Message m)
	{						
		int intMsg = m.Msg;				
		
		if (intMsg == 0x20)
		{
			if (this.Cursor != this.currentCursor)
				this.Cursor = this.currentCursor;
					
			base.WndProc(ref m);
			
			return;
		}
		
		base.WndProc(ref m);	
	}
}
