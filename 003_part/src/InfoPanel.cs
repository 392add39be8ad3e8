/*
 * Hosts lightweight child elements (labels, buttons, pointer targets, styled elements, point
 * probes) in a WinForms panel, paints them itself in OnPaint and hit-tests them itself in OnClick
 * and OnDoubleClick. A panel starts in a building phase: the constructor opens an update, children
 * are attached through SetParent or Controls.Add only while building, and Render ends the phase by
 * closing that update. Three nesting counters share the state: updateDepth
 * (BeginUpdate/EndUpdate), layoutDepth (Show/Arrange, which suspends and resumes layout and
 * reaches every child) and cursorLayer (Update/Repaint, which swaps in the wait cursor). Every
 * instance is recorded in a static, growable registry under a lock. Navigation calls are forwarded
 * to the parent, which must be a CollapsiblePanel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The parent must be null or a CollapsiblePanel, and children cannot be removed once added. Layout
/// and cursor nesting depths are exposed through GetKind and GetLayer so that parent and child
/// depths can be compared and kept equal.
/// </summary>
internal sealed class InfoPanel: Panel, IDisplayable, ICursorStack, IAnchorable, IKeyHandler, IClickable, IControlElement, IMenuHost, IDockHost {
    /// <summary>
    /// Assigned once by the static constructor.
    /// </summary>
    internal static TextPathPicker SyncRoot = null;

/// <summary>
/// Static state for the single author page: the two labels, the three parallel arrays and
/// projectImageWidget are filled by CreateAuthorPage and then changed by ShowPreviousProject and
/// ShowNextProject.
/// </summary>
private static TextLabel projectNameLabel = null;

private static TextLabel projectUrlLabel = null;

/// <summary>
/// A non-null value makes a second CreateAuthorPage call throw, so only one author page can exist
/// per process.
/// </summary>
private static string[] projectNames = null;

private static string[] projectUrls = null;

private static PooledBitmap[] projectImages = null;

/// <summary>
/// True only when the constructor got cacheable and bit value 8 was set in pageFlags. IsCached
/// reads it.
/// </summary>
private bool cached;

/// <summary>
/// When true, Arrange and the per-element refresh methods skip RefreshContent.
/// </summary>
private bool refreshSuppressed = false;

/// <summary>
/// Found lazily by SetTop once a parent exists, then reused. While it is set, height changes re-lay
/// out the grandparent TitledStackPanel instead of this panel.
/// </summary>
private CollapsiblePanel owningPanel = null;

private static Widget projectImageWidget = null;

/// <summary>
/// Index into projectNames, projectUrls and projectImages, kept between 0 and the last index by the
/// two navigation methods.
/// </summary>
private static int projectIndex = 5;

/// <summary>
/// Element hit by the last click or double click, or this panel when nothing was hit. OnDoubleClick
/// uses it to choose IsOver over IsHit.
/// </summary>
private IControlElement lastHitElement = null;

/// <summary>
/// Nesting depth of Update/Repaint. While it is above zero, currentCursor holds the wait cursor and
/// savedCursor holds the cursor to restore.
/// </summary>
private int cursorLayer = 0;

/// <summary>
/// Nesting depth of BeginUpdate/EndUpdate. The constructor leaves it at 1 and Render brings it back
/// to 0.
/// </summary>
private int updateDepth = 0;
private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;

private System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursors.Default;

/// <summary>
/// True from construction until the first Render. SetParent and OnControlAdded reject children once
/// it is false, and CanRender reports it.
/// </summary>
private bool building = true;

private CollapsiblePanel.ActivatedHandler previousHandler = null;

private CollapsiblePanel.DeactivatedHandler nextHandler = null;

/// <summary>
/// Click handlers handed to the constructor, which rejects null but accepts an empty array.
/// GetCallbacks returns them, and the author page supplies two.
/// </summary>
private TextButton.SimpleClickHandler[] callbacks = null;

private bool allowsPrevious = true;

/// <summary>
/// Per-category element arrays. Each grows by one in SetParent; children holds every attached
/// element and keyHandlers those that also implement IKeyHandler.
/// </summary>
private TextLabel[] labels = null;

private IStyledElement[] styledElements = null;

private TextButton[] buttons = null;

private IPointerTarget[] pointerTargets = null;

private IControlElement[] children = null;

private IKeyHandler[] keyHandlers = null;

private IPointProbe[] pointProbes = null;

private bool allowsNext = true,
             navigable = true;
/// <summary>
/// Raw pageFlags from the constructor, returned by GetFlags. Bit value 8 also feeds the cached
/// flag.
/// </summary>
private uint flags;

/// <summary>
/// shown mirrors Visible and interactive mirrors Enabled. Each changes only together with its
/// property on a real transition.
/// </summary>
private bool shown = true,
            interactive = true;

/// <summary>
/// scrollAllowed below takes the constructor's canScroll only when this is true; otherwise it keeps
/// its default of true.
/// </summary>
private bool pinned = true;

private string title = string.Empty;

/// <summary>
/// Nesting depth of Show/Arrange, returned by GetKind. Painting and invalidation happen only when
/// it is 0, and it is 1 during the building phase.
/// </summary>
private int layoutDepth = 0;

/// <summary>
/// selectable is taken from canSelect only when the panel is navigable, so it stays false
/// otherwise.
/// </summary>
private bool selectable = false,
             scrollAllowed = true;

/// <summary>
/// Tiled over the client area by OnPaint in place of background erasing. SetBackColor releases it
/// and fetches the bar for the new color.
/// </summary>
private PooledBitmap backgroundStrip = null;
/// <summary>
/// A position of -1,-1 means no press is pending. OnClick and OnDoubleClick throw if they must fall
/// back to it while it holds that value.
/// </summary>
private System.Windows.Forms.MouseEventArgs lastMouseDown = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left,1,-1,-1,0);

/// <summary>
/// Windows message sent by Update, Repaint and SetCursor and handled in WndProc, so that a cursor
/// change is applied at once.
/// </summary>
private const int WM_SETCURSOR = 0x0020;

/// <summary>
/// Guards the instances registry in RegisterInstance.
/// </summary>
private static CriticalLock registryLock = new CriticalLock();

private static InfoPanel[] instances;

/// <summary>
/// Starts the registry with 1024 empty slots; RegisterInstance grows it in steps of 1024.
/// </summary>
static InfoPanel() {
    instances = new InfoPanel[1024];
    for (int j=0;j<instances.Length;j++) instances[j] = null;
    SyncRoot = new TextPathPicker();
}

/// <summary>
/// The shorter constructors each add one parameter and fill the rest with the same defaults:
/// visible true, canGoNext false, canSelect false, no activation handlers, canScroll true and
/// cacheable true.
/// </summary>
internal InfoPanel(string caption,uint pageFlags,TextButton.SimpleClickHandler[] handlers,bool canGoPrevious,bool canNavigate,bool isPinned,int initialHeight,bool enabled):
this(caption,pageFlags,handlers,canGoPrevious,canNavigate,isPinned,initialHeight,enabled,true,false,false,null,null,true,true) {
}

internal InfoPanel(string caption,uint pageFlags,TextButton.SimpleClickHandler[] handlers,bool canGoPrevious,bool canNavigate,bool isPinned,int initialHeight,bool enabled,bool visible):
this(caption,pageFlags,handlers,canGoPrevious,canNavigate,isPinned,initialHeight,enabled,visible,false,false,null,null,true,true) {
}

internal InfoPanel(string caption,uint pageFlags,TextButton.SimpleClickHandler[] handlers,bool canGoPrevious,bool canNavigate,bool isPinned,int initialHeight,bool enabled,bool visible,bool canGoNext):
this(caption,pageFlags,handlers,canGoPrevious,canNavigate,isPinned,initialHeight,enabled,visible,canGoNext,false,null,null,true,true) {
}

internal InfoPanel(string caption,uint pageFlags,TextButton.SimpleClickHandler[] handlers,bool canGoPrevious,bool canNavigate,bool isPinned,int initialHeight,bool enabled,bool visible,bool canGoNext,bool canSelect):
this(caption,pageFlags,handlers,canGoPrevious,canNavigate,isPinned,initialHeight,enabled,visible,canGoNext,canSelect,null,null,true,true) {
}

internal InfoPanel(string caption,uint pageFlags,TextButton.SimpleClickHandler[] handlers,bool canGoPrevious,bool canNavigate,bool isPinned,int initialHeight,bool enabled,bool visible,bool canGoNext,bool canSelect,CollapsiblePanel.ActivatedHandler onActivated,CollapsiblePanel.DeactivatedHandler onDeactivated):
this(caption,pageFlags,handlers,canGoPrevious,canNavigate,isPinned,initialHeight,enabled,visible,canGoNext,canSelect,onActivated,onDeactivated,true,true) {
}

internal InfoPanel(string caption,uint pageFlags,TextButton.SimpleClickHandler[] handlers,bool canGoPrevious,bool canNavigate,bool isPinned,int initialHeight,bool enabled,bool visible,bool canGoNext,bool canSelect,CollapsiblePanel.ActivatedHandler onActivated,CollapsiblePanel.DeactivatedHandler onDeactivated,bool canScroll):
this(caption,pageFlags,handlers,canGoPrevious,canNavigate,isPinned,initialHeight,enabled,visible,canGoNext,canSelect,onActivated,onDeactivated,canScroll,true) {
}

/// <summary>
/// Heights below 1 are rejected here because SetTop, reached through SetSize, would reject them
/// anyway. Null handlers are rejected because GetCallbacks hands them out.
/// </summary>
internal InfoPanel(string caption,uint pageFlags,TextButton.SimpleClickHandler[] handlers,bool canGoPrevious,bool canNavigate,bool isPinned,int initialHeight,bool enabled,bool visible,bool canGoNext,bool canSelect,CollapsiblePanel.ActivatedHandler onActivated,CollapsiblePanel.DeactivatedHandler onDeactivated,bool canScroll,bool cacheable) {
    if(initialHeight<1) throw new InvalidArgumentException();
    if(handlers==null) throw new InvalidArgumentException();
    // Opens the build-phase update. BeginUpdate calls Show, so layoutDepth becomes 1 and layout
    // stays suspended until Render calls EndUpdate.
    BeginUpdate();
    previousHandler = onActivated;
    nextHandler = onDeactivated;
    callbacks = handlers;
    allowsPrevious = canGoPrevious;
    allowsNext = canGoNext;
    pinned = isPinned;
    // Example: cacheable true with pageFlags 8 gives true; pageFlags 0 or 0x600000 gives false
    // whatever cacheable is.
    cached = (cacheable&&(pageFlags&8u)!=0);
    if(isPinned) scrollAllowed = canScroll;
    navigable = canNavigate;
    if(navigable) selectable = canSelect;
    // User painting, with all painting done in WM_PAINT and double buffering, so OnPaint alone
    // draws the panel, including the tiled background strip.
    base.SetStyle(ControlStyles.UserPaint,true);
    base.SetStyle(ControlStyles.AllPaintingInWmPaint,true);
    DoubleBuffered = true;
    AutoSize = false;
    AutoScroll = false;
    flags = pageFlags;
    BackColor = Color.White;
    backgroundStrip = StripCache.GetColorBar(Color.White);
    base.Margin = new Padding(0);
    base.BorderStyle = BorderStyle.None;
    // The Show/Arrange pairs inside SetSize nest under the depth opened by BeginUpdate, so layout
    // is not resumed here. Parent is still null, so SetTop takes the local branch.
    SetLocation(new Point(0,0));
    SetSize(new Size(100,initialHeight));
    // The enabled argument is passed to SetVisible, which drives Enabled through
    // BeginDrag/EndDrag. The visible argument is passed to SetEnabled, which drives Visible
    // through Deactivate/Reset. The names are crossed, so keep callers consistent with what the code
    // does.
    SetVisible(enabled);
    SetEnabled(visible);
    // A duplicate registration throws inside RegisterInstance, but that method catches the
    // exception itself.
    RegisterInstance(this);
    title = caption;
}

/// <summary>
/// Adds an instance to the first free registry slot, growing the array when every slot is taken.
/// The whole scan runs while the lock is held.
/// </summary>
private static void RegisterInstance(InfoPanel instance) {
    // A token of 0 means the lock is not held. The loop below retries TryEnter until it returns a
    // nonzero token.
    int lockToken = 0;
    if(instance==null) throw new InvalidArgumentException();
    try {
        do {
           registryLock.TryEnter(ref lockToken);
           } while(lockToken == 0);
        // A second registration of the same instance throws here, before any slot is used.
        for(int i=0;i<instances.Length;i++) if(instances[i] == instance) throw new InvalidStateException();
        for(int i=0;i<instances.Length;i++) {
            if(instances[i] == null) {
                instances[i] = instance;
                registryLock.Exit(lockToken);
                return;
            }
        }
        // Grow step. Example: with all 1024 slots taken, a new 2048-slot array gets the old
        // entries at 0..1023 and the new instance at index 1024.
        InfoPanel[] oldInstances = instances;
        instances = new InfoPanel[oldInstances.Length+1024];
        for(int i=0;i<oldInstances.Length;i++) {
            instances[i] = oldInstances[i];
            oldInstances[i] = null;
        }
        instances[oldInstances.Length] = instance;
        for(int i=oldInstances.Length+1;i<instances.Length;i++) instances[i] = null;
        oldInstances = null;
        registryLock.Exit(lockToken);
    }
    catch(Exception) {
        if(lockToken != 0) registryLock.Exit(lockToken);
    }
}
internal bool AllowsScroll() {
    return scrollAllowed;
}

/// <summary>
/// Only the first call ends the building phase and closes the constructor's update, which resumes
/// layout through Arrange. Later calls do nothing.
/// </summary>
public void Render() {
    if(building) {
        building = false;
        EndUpdate();
    }
}

/// <summary>
/// True until Render runs. SetParent and OnControlAdded use it on a child to expect that child's
/// extra build-phase Show.
/// </summary>
public bool CanRender() {
    return building;
}

private void RefreshContent() {
}

/// <summary>
/// Only the outermost call invokes Show, so any number of nested updates adds one level to
/// layoutDepth.
/// </summary>
internal void BeginUpdate() {
    updateDepth++;
    if(updateDepth == 1) Show();
}

/// <summary>
/// Unbalanced calls throw. The last one refreshes and calls Arrange to balance the Show made by the
/// first BeginUpdate.
/// </summary>
internal void EndUpdate() {
    updateDepth--;
    if(updateDepth<0) throw new InvalidStateException();
    if(updateDepth == 0) {
        RefreshContent();
        Arrange();
    }
}

internal CollapsiblePanel.ActivatedHandler GetPreviousHandler() {
    return previousHandler;
}

internal CollapsiblePanel.DeactivatedHandler GetNextHandler() {
    return nextHandler;
}

internal bool IsPinned() {
    return pinned;
}

internal new bool CanSelect() {
    return selectable;
}

/// <summary>
/// Builds a fixed text page: labels are created against the page top to bottom, each one placed
/// from the previous label's Y plus its height plus a gap. The page is then sized to the last label
/// and finished with Render.
/// </summary>
internal static InfoPanel CreateAboutPage() {
    InfoPanel page = null;
    TextLabel titleLabel = null,
       versionLabel = null,
       platformLabel = null,
       frameworkLabel = null,
       urlLabel = null,
       emailLabel = null,
       copyrightLabel = null;
    // The constructor arguments enabled and visible are both true. The height of 1 only satisfies
    // the constructor and is replaced by SetTop once the content height is known.
    page = new InfoPanel("Application - about...",0u,new TextButton.SimpleClickHandler[0],false,false,false,1,true,true);
    page.SetBackColor(Color.Black);
    // X 10 with width LayoutMetric01-20 leaves equal 10-pixel side margins. The title text is
    // AppEnvironment.StartupArgument.
    titleLabel = TextLabel.CreateWithEnabled(page,AppEnvironment.StartupArgument,new Point(10,20),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    titleLabel.SetFont("Verdana",9.5F,FontStyle.Bold);
    titleLabel.SetForeColor(Color.White);
    // Example: a title at Y 20 with height 16 puts this label at Y 56, with a 20-pixel gap. The
    // next two labels use 5-pixel gaps.
    versionLabel = TextLabel.CreateWithEnabled(page,"VERSION: "+AppEnvironment.SecondaryArgument+" LITE",new Point(10,titleLabel.Location().Y+titleLabel.Height()+20),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    versionLabel.SetForeColor(Color.White);
    versionLabel.SetFont("Verdana",8.5F,FontStyle.Regular);
    platformLabel = TextLabel.CreateWithEnabled(page,"PLATFORM: .NET CLR 4.0",new Point(10,versionLabel.Location().Y+versionLabel.Height()+5),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    platformLabel.SetForeColor(Color.White);
    platformLabel.SetFont("Verdana",8.5F,FontStyle.Regular);
    frameworkLabel = TextLabel.CreateWithEnabled(page,"FRAMEWORK: .NET FRAMEWORK 4.0",new Point(10,platformLabel.Location().Y+platformLabel.Height()+5),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    frameworkLabel.SetForeColor(Color.White);
    frameworkLabel.SetFont("Verdana",8.5F,FontStyle.Regular);
    urlLabel = TextLabel.CreateWithEnabled(page,"URL: www."+AppEnvironment.PrimaryArgument,new Point(10,frameworkLabel.Location().Y+frameworkLabel.Height()+20),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    urlLabel.SetForeColor(Color.White);
    urlLabel.SetFont("Verdana",8.5F,FontStyle.Regular);
    emailLabel = TextLabel.CreateWithEnabled(page,"EMAIL: software@developer.example",new Point(10,urlLabel.Location().Y+urlLabel.Height()+5),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    emailLabel.SetForeColor(Color.White);
    emailLabel.SetFont("Verdana",8.5F,FontStyle.Regular);
    // ActiveMode must be at least 2019 and no greater than DisplayOption, otherwise page building
    // throws.
    if(AppEnvironment.ActiveMode<2019) throw new InvalidStateException();
    if(AppEnvironment.ActiveMode>AppEnvironment.DisplayOption) throw new InvalidStateException();
    // When the two values are equal, the notice shows one value; otherwise it shows ActiveMode and
    // DisplayOption joined by a hyphen.
    if(AppEnvironment.ActiveMode == AppEnvironment.DisplayOption) {
        copyrightLabel = TextLabel.CreateWithEnabled(page,"©"+AppEnvironment.ActiveMode+" by Jane Doe, All Rights Reserved",new Point(10,emailLabel.Location().Y+emailLabel.Height()+20),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    }
    else {
        copyrightLabel = TextLabel.CreateWithEnabled(page,"©"+AppEnvironment.ActiveMode+"-"+AppEnvironment.DisplayOption+" by Jane Doe, All Rights Reserved",new Point(10,emailLabel.Location().Y+emailLabel.Height()+20),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    }
    copyrightLabel.SetFont("Verdana",6.5F,FontStyle.Bold);
    copyrightLabel.SetForeColor(Color.White);
    // The final height is the bottom of the last label plus 5. SetTop adjusts layout only because
    // the height actually changes from 1.
    page.SetTop(copyrightLabel.Height()+copyrightLabel.Location().Y+5);
    page.Render();
    return page;
}

/// <summary>
/// The content depends on two environment switches: with both set, two notice labels follow the
/// title; with one set, only its label; with neither, the title alone.
/// </summary>
internal static InfoPanel CreateAcknowledgementsPage() {
    InfoPanel page = null;
    TextLabel titleLabel = null,
	   lameLabel = null,
	   ffmpegLabel = null;
    page = new InfoPanel("Application - acknowledgements",0u,new TextButton.SimpleClickHandler[0],false,false,false,1,true,true);
    page.SetBackColor(Color.Black);
    titleLabel = TextLabel.CreateWithEnabled(page,AppEnvironment.StartupArgument+" LITE",new Point(10,20),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    titleLabel.SetFont("Verdana",9.5F,FontStyle.Bold);
    titleLabel.SetForeColor(Color.White);
    if(AppEnvironment.IsDebugMode && AppEnvironment.IsReadOnlyMode) {
        // The first notice starts 25 pixels below the title. In this branch the second notice
        // follows it 10 pixels lower.
        lameLabel = TextLabel.CreateWithEnabled(page,"Uses LAME (v3.100) mp3 encoding/decoding technology",new Point(10,titleLabel.Location().Y+titleLabel.Height()+25),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
        lameLabel.SetFont("Verdana",7F,FontStyle.Bold);
        lameLabel.SetForeColor(Color.White);
        ffmpegLabel = TextLabel.CreateWithEnabled(page,"Uses FFMPEG (audio and video) encoding/decoding technology",new Point(10,lameLabel.Location().Y+lameLabel.Height()+10),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
        ffmpegLabel.SetFont("Verdana",7F,FontStyle.Bold);
        ffmpegLabel.SetForeColor(Color.White);
        page.SetTop(ffmpegLabel.Height()+ffmpegLabel.Location().Y+10);
    }
    else if(AppEnvironment.IsDebugMode) {
        lameLabel = TextLabel.CreateWithEnabled(page,"Uses LAME (v3.100) mp3 encoding/decoding technology",new Point(10,titleLabel.Location().Y+titleLabel.Height()+25),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
        lameLabel.SetFont("Verdana",7F,FontStyle.Bold);
        lameLabel.SetForeColor(Color.White);
        page.SetTop(lameLabel.Height()+lameLabel.Location().Y+10);
    }
    else if(AppEnvironment.IsReadOnlyMode) {
        ffmpegLabel = TextLabel.CreateWithEnabled(page,"Uses FFMPEG (audio and video) encoding/decoding technology",new Point(10,titleLabel.Location().Y+titleLabel.Height()+25),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
        ffmpegLabel.SetFont("Verdana",7F,FontStyle.Bold);
        ffmpegLabel.SetForeColor(Color.White);
        page.SetTop(ffmpegLabel.Height()+ffmpegLabel.Location().Y+10);
    }
    else {
        // With no notices the page ends 20 pixels below the title.
        page.SetTop(titleLabel.Height()+titleLabel.Location().Y+20);
    }
    page.Render();
    return page;
}

/// <summary>
/// Three fixed paragraphs are stacked under the title. Their width subtracts LayoutBandW,
/// LayoutBandX and VerticalScrollWidth from LayoutMetric01.
/// </summary>
internal static InfoPanel CreateProVersionPage() {
    InfoPanel page = null;
    TextLabel titleLabel = null;
    TextLabel[] paragraphLabels = null;
    int top = 0;
    string[] paragraphs = {"Whenever you make a donation to this project, you will receive one license of the most up-to-date PRO version of the associated application for free.","To donate, you must visit the project's site, click on the button 'Donate and get the PRO version', and, then, click on the button corresponding to the amount that you pretend to donate. When you do all of this, you will be sent to Paypal's site to complete the donation.","As soon as the email (from Paypal) confirming the donation is received by me, an email (to your email associated with Paypal) is sent to you with the link from where you can download your licensed PRO version of the application."};
    // Unlike the other factories this page starts with height 500, but SetTop below still sets the
    // final height.
    page = new InfoPanel("Application - pro version",0u,new TextButton.SimpleClickHandler[0],false,false,false,500,true,true);
    page.SetBackColor(Color.Black);
    titleLabel = TextLabel.CreateWithEnabled(page,AppEnvironment.StartupArgument,new Point(10,20),false,new Size(AppEnvironment.LayoutMetric01-20-AppEnvironment.VerticalScrollWidth,0),true);
    titleLabel.SetFont("Verdana",9.5F,FontStyle.Bold);
    titleLabel.SetForeColor(Color.White);
    top = titleLabel.Location().Y+titleLabel.Height()+30;
    paragraphLabels = new TextLabel[paragraphs.Length];
    for(int i=0;i<paragraphLabels.Length;i++) {
        paragraphLabels[i] = TextLabel.CreateWithEnabled(page,paragraphs[i],new Point(AppEnvironment.LayoutBandW,top),false,new Size(AppEnvironment.LayoutMetric01-AppEnvironment.LayoutBandW-AppEnvironment.LayoutBandX-AppEnvironment.VerticalScrollWidth,0),true);
        paragraphLabels[i].SetFont("Verdana",8.5F,FontStyle.Bold);
        paragraphLabels[i].SetForeColor(Color.White);
        // The paragraph gap is LayoutMarginC shifted left by one, that is twice LayoutMarginC; for
        // example 5 gives 10 pixels.
        top += paragraphLabels[i].Height()+(AppEnvironment.LayoutMarginC<<1);
    }
    // The paragraph array is fixed at three entries, so its last index is 2 and never negative.
    page.SetTop(paragraphLabels[paragraphLabels.Length-1].Location().Y+paragraphLabels[paragraphLabels.Length-1].Height()+AppEnvironment.LayoutMarginD);
    page.Render();
    return page;
}

/// <summary>
/// Builds the project browser: it fills the static name, URL and image arrays, shows the last
/// project, and wires the two click handlers that step through the projects. Because it sets static
/// state, a second call throws.
/// </summary>
internal static InfoPanel CreateAuthorPage() {
    InfoPanel page = null;
    System.Drawing.Bitmap bitmap = null;
    ImageLoader loader = null;
    if(projectNames != null) throw new InvalidStateException();
    if(projectUrls != null) throw new InvalidStateException();
    projectNames = new string[10];
    projectUrls = new string[projectNames.Length];
    projectImages = new PooledBitmap[projectNames.Length];
    projectNames[0] = "Batch Mp3 Concatenator";
    projectNames[1] = "Batch Mp3 Converter";
    projectNames[2] = "Batch Photo 2 Data URI";
    projectNames[3] = "Batch Photo Editor";
    projectNames[4] = "Batch SlideShow Creator";
    projectNames[5] = "Easy Cartoonizer";
    projectNames[6] = "Easy Photo2Cartoon";
    projectNames[7] = "Easy Photo2Data URI";
    projectNames[8] = "Easy Photo Editor";
    projectNames[9] = "Easy Sketcher";
    projectUrls[0] = "www.product01.example";
    projectUrls[1] = "www.product02.example";
    projectUrls[2] = "www.product03.example";
    projectUrls[3] = "www.product04.example";
    projectUrls[4] = "www.product05.example";
    projectUrls[5] = "www.product06.example";
    projectUrls[6] = "www.product07.example";
    projectUrls[7] = "www.product08.example";
    projectUrls[8] = "www.product09.example";
    projectUrls[9] = "www.product10.example";
    loader = new ImageLoader();
    // Each bitmap is disposed right after PooledBitmap.CreateFromBitmap returns, so the pooled
    // image must not depend on it. All ten indices must yield a bitmap, or the Dispose call fails.
    for(int i=0;i<projectImages.Length;i++) {
        bitmap = loader.cl(i);
        projectImages[i] = PooledBitmap.CreateFromBitmap(0u,bitmap);
        bitmap.Dispose();
        bitmap = null;
    }
    loader = null;
    // Flags 0x600000 leave bit value 8 clear, so this page is not cached. The two handlers,
    // previous then next, are what GetCallbacks returns.
    page = new InfoPanel("Author - software projects",0x600000u,new TextButton.SimpleClickHandler[2]{new TextButton.SimpleClickHandler(ShowPreviousProject),new TextButton.SimpleClickHandler(ShowNextProject)},false,false,false,1,true,true);
    page.SetBackColor(Color.Black);
    projectImageWidget = Widget.Create(page,0xFF000000u,0xFF000000u,new Point(AppEnvironment.LayoutBandZ,AppEnvironment.LayoutMarginB),new Size(AppEnvironment.LayoutMarginF,AppEnvironment.LayoutMarginH),(Widget.WidgetActionHandler)null,(Widget.WidgetEventHandler)null,true,true,"Image to help during resizement");
    // Browsing starts at the last project, index 9, so only stepping back is possible at first.
    projectIndex = projectNames.Length-1;
    projectImageWidget.SetImage(projectImages[projectIndex]);
    // The name label sits LayoutMarginC shifted left by two, four times that margin, below the
    // image widget.
    projectNameLabel = TextLabel.CreateWithEnabled(page,projectNames[projectIndex],new Point(10,projectImageWidget.Location().Y+projectImageWidget.Height()+(AppEnvironment.LayoutMarginC<<2)),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    projectNameLabel.SetFont("Verdana",9F,FontStyle.Bold);
    projectNameLabel.SetForeColor(Color.White);
    projectUrlLabel = TextLabel.CreateWithEnabled(page,projectUrls[projectIndex],new Point(10,projectNameLabel.Height()+projectNameLabel.Location().Y+AppEnvironment.LayoutMarginC),false,new Size(AppEnvironment.LayoutMetric01-20,0),true);
    projectUrlLabel.SetForeColor(Color.White);
    projectUrlLabel.SetFont("Verdana",8F,FontStyle.Bold);
    page.SetTop(projectUrlLabel.Location().Y+projectUrlLabel.Height()+AppEnvironment.LayoutMarginD);
    page.Render();
    return page;
}

/// <summary>
/// Steps back one project when not at index 0. Leaving the last index calls OpenSideBar on the
/// panel holding the image widget, and reaching index 0 calls CloseResizeGrip. Example: from 9 it
/// opens the side bar and shows 8.
/// </summary>
private static void ShowPreviousProject() {
    if(projectIndex > 0) {
        if(projectIndex == projectUrls.Length-1) {
            (projectImageWidget.GetHostControl().Parent as CollapsiblePanel).OpenSideBar();
        }
        projectIndex--;
        projectImageWidget.SetImage(projectImages[projectIndex]);
        projectNameLabel.SetText(projectNames[projectIndex]);
        projectUrlLabel.SetText(projectUrls[projectIndex]);
        if(projectIndex == 0) {
            (projectImageWidget.GetHostControl().Parent as CollapsiblePanel).CloseResizeGrip();
        }
    }
}

/// <summary>
/// Mirror of ShowPreviousProject: leaving index 0 calls OpenResizeGrip and reaching the last index
/// calls CloseSideBar. The host control's parent must be a CollapsiblePanel, and CreateAuthorPage
/// must have run first.
/// </summary>
private static void ShowNextProject() {
    if(projectIndex < projectUrls.Length-1) {
        if(projectIndex == 0) {
            (projectImageWidget.GetHostControl().Parent as CollapsiblePanel).OpenResizeGrip();
        }
        projectIndex++;
        projectImageWidget.SetImage(projectImages[projectIndex]);
        projectNameLabel.SetText(projectNames[projectIndex]);
        projectUrlLabel.SetText(projectUrls[projectIndex]);
        if(projectIndex == projectUrls.Length-1) {
            (projectImageWidget.GetHostControl().Parent as CollapsiblePanel).CloseSideBar();
        }
    }
}

internal bool AllowsPrevious() {
    return allowsPrevious;
}

internal bool AllowsNext() {
    return allowsNext;
}

internal bool IsNavigable() {
    return navigable;
}

public new Point Location() {
    return base.Location;
}

public Size ElementSize() {
    return Size;
}

public void SetLocation(Point location) {
    base.Location = location;
}

/// <summary>
/// Acts only when either dimension differs. The outer Show/Arrange pair makes the width and height
/// changes resume layout once: from depth 0 the inner calls peak at 2 and only the final Arrange
/// returns to 0.
/// </summary>
public void SetSize(Size size) {
    if(size.Width != Width() || size.Height != Height()) {
        Show();
        SetLeft(size.Width);
        SetTop(size.Height);
        Arrange();
    }
}

/// <summary>
/// Sets base.Width inside its own Show/Arrange pair. It rejects values below 1 and ignores a width
/// equal to the current one.
/// </summary>
public void SetLeft(int width) {
    if(width<1) throw new InvalidArgumentException();
    if(width != Width()) {
        Show();
        base.Width = width;
        Arrange();
    }
}

/// <summary>
/// Sets the height. Inside an owning panel it suspends and re-arranges the grandparent
/// TitledStackPanel so the stack reflows around the new height; otherwise it uses its own
/// Show/Arrange.
/// </summary>
public void SetTop(int height) {
    if(height<1) throw new InvalidArgumentException();
    if(height != Height()) {
        // The owning panel is looked up only once a parent exists, and at most until a non-null
        // result is cached.
        if(Parent != null && owningPanel == null) {
            owningPanel = CollapsiblePanel.FindOwningPanel(this);
        }
        if(owningPanel != null) {
            (Parent.Parent as TitledStackPanel).Show();
            base.Height = height;
            (Parent.Parent as TitledStackPanel).Arrange();
        }
        else {
            Show();
            base.Height = height;
            Arrange();
        }
    }
}

public new int Width() {
    return base.Width;
}

public new int Height() {
    return base.Height;
}

internal bool IsCached() {
    return cached;
}

// override the OnPaint method
protected sealed override void OnPaint(PaintEventArgs i_paintEventArgs)     {
    // Draws nothing while a Show is pending, or while the panel is hidden or invisible.
    if(layoutDepth==0 && shown && IsActive()) {
        // Fast path: a single ControlBase child that covers the whole panel from the origin is
        // drawn alone through pointerTargets[0], without the background strip.
        if(children != null && children.Length == 1 && children[0].ElementSize() == ElementSize() && children[0].Location() == new Point(0,0) && children[0] is ControlBase) {
            pointerTargets[0].Draw(i_paintEventArgs.Graphics,i_paintEventArgs.ClipRectangle);
            return;
        }
        // The full-area background comes first; then pointer targets, labels, buttons, styled
        // elements and point probes, so later categories paint over earlier ones.
        if(backgroundStrip != null) StripCache.DrawTiled(i_paintEventArgs.Graphics,i_paintEventArgs.ClipRectangle,backgroundStrip,0,0,Width(),Height());
        if(pointerTargets != null) for(int i=0;i<pointerTargets.Length;i++) pointerTargets[i].Draw(i_paintEventArgs.Graphics,i_paintEventArgs.ClipRectangle);
        if(labels != null) for(int i=0;i<labels.Length;i++) labels[i].Draw(i_paintEventArgs.Graphics,i_paintEventArgs.ClipRectangle);
        if(buttons != null) for(int i=0;i<buttons.Length;i++) buttons[i].Draw(i_paintEventArgs.Graphics,i_paintEventArgs.ClipRectangle);
        if(styledElements != null) for(int i=0;i<styledElements.Length;i++) styledElements[i].Draw(i_paintEventArgs.Graphics,i_paintEventArgs.ClipRectangle);
        if(pointProbes != null) for(int i=0;i<pointProbes.Length;i++) pointProbes[i].Draw(i_paintEventArgs.Graphics,i_paintEventArgs.ClipRectangle);
    }
}

// override the OnPaintBackground method
protected sealed override void OnPaintBackground(PaintEventArgs i_paintEventArgs)     {
}

/// <summary>
/// Reports the shown flag, which follows Visible.
/// </summary>
public bool IsPressed() {
    return shown;
}

/// <summary>
/// Deactivate and Reset mirror the shown flag onto Visible. They change state only on an actual
/// transition.
/// </summary>
public void Deactivate() {
    if(!shown) {
        shown = true;
        Visible = true;
    }
}

public void Reset() {
    if(shown) {
        shown = false;
        Visible = false;
    }
}

/// <summary>
/// Toggles shown and Visible: hidden becomes shown and shown becomes hidden.
/// </summary>
public void Activate() {
    if(!shown) {
        Deactivate();
    }
    else {
        Reset();
    }
}

/// <summary>
/// True shows the panel and false hides it, through Deactivate and Reset.
/// </summary>
public void SetEnabled(bool i_v) {
    if(i_v) {
        Deactivate();
    }
    else {
        Reset();
    }
}

public bool IsEnabled() {
    return Enabled;
}

/// <summary>
/// Paint and invalidation checks use this together with shown.
/// </summary>
public bool IsActive() {
    return Visible;
}

public bool IsDragging() {
    return interactive;
}

/// <summary>
/// BeginDrag and EndDrag mirror interactive onto Enabled, changing state only on an actual
/// transition.
/// </summary>
public void BeginDrag() {
    if(!interactive) {
        interactive = true;
        Enabled = true;
    }
}

public void EndDrag() {
    if(interactive) {
        interactive = false;
        Enabled = false;
    }
}

/// <summary>
/// Toggles interactive and Enabled.
/// </summary>
public void Collapse() {
    if(!interactive) {
        BeginDrag();
    }
    else {
        EndDrag();
    }
}

/// <summary>
/// True enables and false disables, through BeginDrag and EndDrag.
/// </summary>
public void SetVisible(bool i_v) {
    if(i_v) {
        BeginDrag();
    }
    else {
        EndDrag();
    }
}

internal string GetTitleText() {
    return title;
}

/// <summary>
/// Passes the caption to the parent's SetCaption without changing title. It needs a parent, and
/// that parent must be a CollapsiblePanel.
/// </summary>
internal void ShowTitle(string caption) {
    if(Parent == null) throw new InvalidStateException();
    (Parent as CollapsiblePanel).SetCaption(caption);
}

internal uint GetFlags() {
    return flags;
}

internal TextButton.SimpleClickHandler[] GetCallbacks() {
    return callbacks;
}

/// <summary>
/// Asks the parent CollapsiblePanel whether it is collapsed. Like the forwarding methods below, it
/// throws InvalidStateException when there is no such parent.
/// </summary>
public bool QueryCanNavigatePrevious() {
    if(Parent != null && Parent is CollapsiblePanel) {
        return (Parent as CollapsiblePanel).IsCollapsedState();
    }
    throw new InvalidStateException();
}

/// <summary>
/// Forwards to the parent's Expand.
/// </summary>
public void NavigatePrevious() {
    if(Parent != null && Parent is CollapsiblePanel) {
        (Parent as CollapsiblePanel).Expand();
        return;
    }
    throw new InvalidStateException();
}

/// <summary>
/// Forwards to the parent's Collapse2.
/// </summary>
public void NavigateNext() {
    if(Parent != null && Parent is CollapsiblePanel) {
        (Parent as CollapsiblePanel).Collapse2();
        return;
    }
    throw new InvalidStateException();
}

/// <summary>
/// Forwards to the parent's ToggleCollapsed.
/// </summary>
public void CommitPage() {
    if(Parent != null && Parent is CollapsiblePanel) {
        (Parent as CollapsiblePanel).ToggleCollapsed();
        return;
    }
    throw new InvalidStateException();
}

/// <summary>
/// Forwards to the parent's Activate.
/// </summary>
public void ToggleParentVisibility() {
    if(Parent != null && Parent is CollapsiblePanel) {
        (Parent as CollapsiblePanel).Activate();
        return;
    }
    throw new InvalidStateException();
}

/// <summary>
/// Passes the flag straight to the parent's SetCollapsed.
/// </summary>
public void SetParentFlag(bool collapsed) {
    if(Parent != null && Parent is CollapsiblePanel) {
        (Parent as CollapsiblePanel).SetCollapsed(collapsed);
        return;
    }
    throw new InvalidStateException();
}

 protected sealed override void OnSizeChanged(EventArgs eventArgs)
{
    // A single child follows the panel's size: a locked child is stretched over the whole panel,
    // and a read-only child keeps its Y but takes the full width. This runs before base handling,
    // so size-change handlers see the child already resized.
    if(children!=null && children.Length == 1) {
        if(children[0].IsLocked()) {
            children[0].SetLocation(new Point(0,0));
            children[0].SetSize(ElementSize());
        }
        else if(children[0].IsReadOnly()) {
            children[0].SetLocation(new Point(0,children[0].Location().Y));
            children[0].SetLeft(Width());
        }
    }
    base.OnSizeChanged(eventArgs);
}

 protected sealed override void OnParentChanged(EventArgs eventArgs)
{
    base.OnParentChanged(eventArgs);
    // Rejects any parent other than a CollapsiblePanel once the parent has changed; a null parent
    // is allowed.
    if(Parent != null && (!(Parent is CollapsiblePanel)) && (!(Parent is CollapsiblePanel)))
        throw new InvalidStateException();
}

 protected sealed override void OnControlAdded(ControlEventArgs eventArgs)
{
    // Real WinForms controls are accepted only as IControlElement while building, and their depth
    // must match. A still-building displayable must be one level deeper than this panel, any other
    // control at the same level.
    base.OnControlAdded(eventArgs);
    if(eventArgs.Control != null) {
        if(!(eventArgs.Control is IControlElement)) throw new InvalidStateException();
        if(!building) throw new InvalidStateException();
        if(layoutDepth != (eventArgs.Control as IControlElement).GetKind() && (!(eventArgs.Control is IDisplayable))) throw new InvalidStateException();
        // Example: while this panel is at depth 1, a child panel still building must report 2,
        // which SetParent arranges by calling its Show once before adding it.
        if(layoutDepth != (eventArgs.Control as IControlElement).GetKind()-1 && eventArgs.Control is IDisplayable && (eventArgs.Control as IDisplayable).CanRender()) throw new InvalidStateException();
        if(layoutDepth != (eventArgs.Control as IControlElement).GetKind() && eventArgs.Control is IDisplayable && !(eventArgs.Control as IDisplayable).CanRender()) throw new InvalidStateException();
    }
}

 protected sealed override void OnControlRemoved(ControlEventArgs eventArgs)
{
    // Any removal throws, so controls added here stay for the panel's whole life.
    throw new InvalidStateException();
}

 protected sealed override void OnMouseDown(MouseEventArgs eventArgs)
{
    // Keeps a copy of the press so OnClick and OnDoubleClick can use it when their event arguments
    // carry no position.
    lastMouseDown = new MouseEventArgs(eventArgs.Button,eventArgs.Clicks,eventArgs.X,eventArgs.Y,eventArgs.Delta);
    base.OnMouseDown(eventArgs);
}

 protected sealed override void OnMouseUp(MouseEventArgs eventArgs)
{
 base.OnMouseUp(eventArgs);
 // The sentinel is restored only after base handling, so the press is still available while
 // base.OnMouseUp runs.
 lastMouseDown = new MouseEventArgs(System.Windows.Forms.MouseButtons.Left,1,-1,-1,0);
 }

/// <summary>
/// Finds the click point from the event or the last press and ignores right clicks. It routes
/// activation through CollapsiblePanel, then records the first element hit.
/// </summary>
protected sealed override void OnClick(EventArgs eventArgs) {
    bool hit = false,handled = false;
    MouseEventArgs mouseArgs = null;
    Point point = new Point();
    if(eventArgs is MouseEventArgs) {
        mouseArgs = eventArgs as MouseEventArgs;
        point.X = mouseArgs.X;
        point.Y = mouseArgs.Y;
        if(mouseArgs.Button == System.Windows.Forms.MouseButtons.Right) return;
    }
    else if(lastMouseDown.X>=0 && lastMouseDown.Y>=0) {
        point.X = lastMouseDown.X;
        point.Y = lastMouseDown.Y;
        if(lastMouseDown.Button == System.Windows.Forms.MouseButtons.Right) return;
    }
    else throw new InvalidStateException();
    // Activation routing runs before any hit test, so it also happens for clicks that hit nothing.
    CollapsiblePanel.RouteActivation(this,ref handled);
    hit = false;
    // Hit order is buttons, pointer targets, labels, point probes, then styled elements. The first
    // hit wins and ends the search; a miss leaves lastHitElement as the panel itself.
    if(buttons != null) for(int i=0;i<buttons.Length;i++) {
        hit = buttons[i].TryClick(point);
        if(hit) {
            lastHitElement = buttons[i];
            return;
        }
    }
    hit = false;
    if(pointerTargets != null) for(int i=0;i<pointerTargets.Length;i++) {
        hit = pointerTargets[i].IsHit(point);
        if(hit) {
            lastHitElement = pointerTargets[i];
            return;
        }
    }
    hit = false;
    if(labels != null) for(int i=0;i<labels.Length;i++) {
        hit = labels[i].HitTest(point);
        if(hit) {
            lastHitElement = labels[i];
            return;
        }
    }
    hit = false;
    if(pointProbes != null) for(int i=0;i<pointProbes.Length;i++) {
        hit = pointProbes[i].AcceptsPoint(point);
        if(hit) {
            lastHitElement = pointProbes[i];
            return;
        }
    }
    hit = false;
    if(styledElements != null) for(int i=0;i<styledElements.Length;i++) {
        hit = styledElements[i].AcceptsPointer(point);
        if(hit) {
            lastHitElement = styledElements[i];
            return;
        }
    }
    lastHitElement = this;
}

/// <summary>
/// Same search as OnClick, but without activation routing. A pointer target that took the previous
/// click is tested with IsOver instead of IsHit.
/// </summary>
protected sealed override void OnDoubleClick(EventArgs eventArgs) {
    bool hit = false;
    MouseEventArgs mouseArgs = null;
    Point point = new Point();
    if(eventArgs is MouseEventArgs) {
        mouseArgs = eventArgs as MouseEventArgs;
        point.X = mouseArgs.X;
        point.Y = mouseArgs.Y;
        if(mouseArgs.Button == System.Windows.Forms.MouseButtons.Right) return;
    }
    else if(lastMouseDown.X>=0 && lastMouseDown.Y>=0) {
        point.X = lastMouseDown.X;
        point.Y = lastMouseDown.Y;
        if(lastMouseDown.Button == System.Windows.Forms.MouseButtons.Right) return;
    }
    else throw new InvalidStateException();
    hit = false;
    if(buttons != null) for(int i=0;i<buttons.Length;i++) {
        hit = buttons[i].TryClick(point);
        if(hit) {
            lastHitElement = buttons[i];
            return;
        }
    }
    hit = false;
    if(pointerTargets != null) for(int i=0;i<pointerTargets.Length;i++) {
        if(lastHitElement == pointerTargets[i]) {
            hit = pointerTargets[i].IsOver(point);
        }
        else {
            hit = pointerTargets[i].IsHit(point);
        }
        if(hit) {
            lastHitElement = pointerTargets[i];
            return;
        }
    }
    hit = false;
    if(labels != null) for(int i=0;i<labels.Length;i++) {
        hit = labels[i].HitTest(point);
        if(hit) {
            lastHitElement = labels[i];
            return;
        }
    }
    hit = false;
    if(pointProbes != null) for(int i=0;i<pointProbes.Length;i++) {
        hit = pointProbes[i].AcceptsPoint(point);
        if(hit) {
            lastHitElement = pointProbes[i];
            return;
        }
    }
    hit = false;
    if(styledElements != null) for(int i=0;i<styledElements.Length;i++) {
        hit = styledElements[i].AcceptsPointer(point);
        if(hit) {
            lastHitElement = styledElements[i];
            return;
        }
    }
    lastHitElement = this;
}

/// <summary>
/// Each call adds one level. Only the first suspends layout, and every child gets a matching Show,
/// so child depths keep pace with this panel's.
/// </summary>
public new void Show() {
    layoutDepth++;
    if(layoutDepth == 1) {
        base.SuspendLayout();
    }
    if(children != null) for(int i=0;i<children.Length;i++) children[i].Show();
}

/// <summary>
/// Returning to 0 refreshes unless suppressed, resumes layout and invalidates when the panel is
/// visible and its parent's depth is 0. Children are arranged after this panel; unbalanced calls
/// throw.
/// </summary>
public void Arrange() {
    layoutDepth--;
    if(layoutDepth<0) throw new InvalidStateException();
    if(layoutDepth == 0 && refreshSuppressed == false) RefreshContent();
    if(layoutDepth == 0) {
        base.ResumeLayout(true);
        // The parent must implement IControlElement here. A parent still at a nonzero depth will
        // repaint later, so invalidating now would be premature.
        if(shown && IsActive() && Parent != null && (Parent as IControlElement).GetKind() == 0) base.Invalidate();
    }
    if(children != null) for(int i=0;i<children.Length;i++) children[i].Arrange();
}

/// <summary>
/// Repaints one styled element, which must already be attached, or it throws. Nothing happens while
/// a Show is pending. fullRefresh invalidates the whole panel; otherwise only the element's
/// rectangle is invalidated.
/// </summary>
public void AttachMenu(IStyledElement element,bool fullRefresh) {
    bool found = false;
    if(styledElements == null || styledElements.Length == 0) throw new InvalidStateException();
    for(int i=0;i<styledElements.Length;i++) {
        if(styledElements[i] == element) {
            found = true;
            break;
        }
    }
    if(!found) throw new InvalidStateException();
    if(layoutDepth == 0) {
        if(refreshSuppressed == false) {
            if(fullRefresh) {
                RefreshContent();
            }
        }
        if(shown && IsActive() && Parent != null && (Parent as IControlElement).GetKind() == 0) {
            Point location = element.Location();
            // Invalidates only when the element overlaps the panel horizontally. Example: X -30
            // with width 20 ends at -10 and is skipped; X 50 on a 100-wide panel is invalidated.
            if(location.X+element.Width()>0) {
                Point position = element.Location();
                if(position.X<Width()) {
                    if(fullRefresh) {
                        base.Invalidate();
                    }
                    else {
                        base.Invalidate(new Rectangle(element.Location().X,element.Location().Y,element.Width(),element.Height()));
                    }
                }
            }
        }
    }
}

/// <summary>
/// Same check and repaint pattern as AttachMenu, applied to the point probe array.
/// </summary>
public new void Dock(IPointProbe element,bool fullRefresh) {
    bool found = false;
    if(pointProbes == null || pointProbes.Length == 0) throw new InvalidStateException();
    for(int i=0;i<pointProbes.Length;i++) {
        if(pointProbes[i] == element) {
            found = true;
            break;
        }
    }
    if(!found) throw new InvalidStateException();
    if(layoutDepth == 0) {
        if(refreshSuppressed == false) {
            if(fullRefresh) {
                RefreshContent();
            }
        }
        if(shown && IsActive() && Parent != null && (Parent as IControlElement).GetKind() == 0) {
            Point location = element.Location();
            if(location.X+element.Width()>0) {
                Point position = element.Location();
                if(position.X<Width()) {
                    if(fullRefresh) {
                        base.Invalidate();
                    }
                    else {
                        base.Invalidate(new Rectangle(element.Location().X,element.Location().Y,element.Width(),element.Height()));
                    }
                }
            }
        }
    }
}

/// <summary>
/// Same check and repaint pattern, applied to the label array.
/// </summary>
public new void Anchor(TextLabel element,bool fullRefresh) {
    bool found = false;
    if(labels == null || labels.Length == 0) throw new InvalidStateException();
    for(int i=0;i<labels.Length;i++) {
        if(labels[i] == element) {
            found = true;
            break;
        }
    }
    if(!found) throw new InvalidStateException();
    if(layoutDepth == 0) {
        if(refreshSuppressed == false) {
            if(fullRefresh) {
                RefreshContent();
            }
        }
        if(shown && IsActive() && Parent != null && (Parent as IControlElement).GetKind() == 0) {
            Point location = element.Location();
            if(location.X+element.Width()>0) {
                Point position = element.Location();
                if(position.X<Width()) {
                    if(fullRefresh) {
                        base.Invalidate();
                    }
                    else {
                        base.Invalidate(new Rectangle(element.Location().X,element.Location().Y,element.Width(),element.Height()));
                    }
                }
            }
        }
    }
}

/// <summary>
/// Same check and repaint pattern, applied to the pointer target array.
/// </summary>
public void SetHitTarget(IPointerTarget element,bool fullRefresh) {
    bool found = false;
    if(pointerTargets == null || pointerTargets.Length == 0) throw new InvalidStateException();
    for(int i=0;i<pointerTargets.Length;i++) {
        if(pointerTargets[i] == element) {
            found = true;
            break;
        }
    }
    if(!found) throw new InvalidStateException();
    if(layoutDepth == 0) {
        if(refreshSuppressed == false) {
            if(fullRefresh) {
                RefreshContent();
            }
        }
        if(shown && IsActive() && Parent != null && (Parent as IControlElement).GetKind() == 0) {
            Point location = element.Location();
            if(location.X+element.Width()>0) {
                Point position = element.Location();
                if(position.X<Width()) {
                    if(fullRefresh) {
                        base.Invalidate();
                    }
                    else {
                        base.Invalidate(new Rectangle(element.Location().X,element.Location().Y,element.Width(),element.Height()));
                    }
                }
            }
        }
    }
}

/// <summary>
/// Same check and repaint pattern, applied to the button array, despite the method's name.
/// </summary>
public void ProcessKeyState(TextButton element,bool fullRefresh) {
    bool found = false;
    if(buttons == null || buttons.Length == 0) throw new InvalidStateException();
    for(int i=0;i<buttons.Length;i++) {
        if(buttons[i] == element) {
            found = true;
            break;
        }
    }
    if(!found) throw new InvalidStateException();
    if(layoutDepth == 0) {
        if(refreshSuppressed == false) {
            if(fullRefresh) {
                RefreshContent();
            }
        }
        if(shown && IsActive() && Parent != null && (Parent as IControlElement).GetKind() == 0) {
            Point location = element.Location();
            if(location.X+element.Width()>0) {
                Point position = element.Location();
                if(position.X<Width()) {
                    if(fullRefresh) {
                        base.Invalidate();
                    }
                    else {
                        base.Invalidate(new Rectangle(element.Location().X,element.Location().Y,element.Width(),element.Height()));
                    }
                }
            }
        }
    }
}

public void Draw(System.Drawing.Graphics i_graphics, System.Drawing.Rectangle i_clip) {
}

/// <summary>
/// Attaches a child during the building phase. It appends the child to children, and to keyHandlers
/// if the child handles keys, then raises the child's layout and cursor depths to match this
/// panel's. Finally it files the child under exactly one category, checked in a fixed order.
/// </summary>
public void SetParent(IControlElement i_child) {
    TextLabel[] oldLabels = null;
    TextButton[] oldButtons = null;
    IControlElement[] oldChildren = null;
    IKeyHandler[] oldKeyHandlers = null;
    IPointerTarget[] oldTargets = null;
    IStyledElement[] oldStyled = null;
    IPointProbe[] oldProbes = null;
    int missing = 0,extra=0;
    if(i_child == null) throw new InvalidArgumentException();
    if(!building) throw new InvalidStateException();
    if(children == null) {
        children = new IControlElement[1];
        children[0] = i_child;
    }
    else {
        oldChildren = children;
        children = new IControlElement[oldChildren.Length+1];
        for(int i=0;i<oldChildren.Length;i++) {
            children[i] = oldChildren[i];
        }
        oldChildren = null;
        children[children.Length-1] = i_child;
    }
    if(i_child is IKeyHandler) {
        if(keyHandlers == null) {
            keyHandlers = new IKeyHandler[1];
            keyHandlers[0] = (IKeyHandler)i_child;
        }
        else {
            oldKeyHandlers = keyHandlers;
            keyHandlers = new IKeyHandler[oldKeyHandlers.Length+1];
            for(int i=0;i<oldKeyHandlers.Length;i++) {
                keyHandlers[i] = oldKeyHandlers[i];
            }
            oldKeyHandlers = null;
            keyHandlers[keyHandlers.Length-1] = (IKeyHandler)i_child;
        }
    }
    // A displayable that is still building carries one extra Show from its own constructor, so it
    // is expected one level deeper.
    if(i_child is IDisplayable && (i_child as IDisplayable).CanRender()) extra = 1;
    // A child that is behind gets Show calls until it catches up; a child that is ahead throws.
    // Example: panel depth 1 and a plain label at 0 gives one Show call.
    if(layoutDepth+extra != i_child.GetKind()) {
        missing = layoutDepth+extra-i_child.GetKind();
        if(missing>0) {
            for(int i=0;i<missing;i++) {
                i_child.Show();
            }
        }
        else throw new InvalidStateException();
    }
    // The cursor layer is matched the same way, with Update calls, so a child joining during a
    // wait shows the wait cursor too.
    if(cursorLayer!=i_child.GetLayer()) {
        missing = cursorLayer-i_child.GetLayer();
        if(missing>0) {
            for(int i=0;i<missing;i++) {
                i_child.Update();
            }
        }
        else throw new InvalidStateException();
    }
    // The first matching type decides: TextLabel, TextButton, IPointerTarget, IStyledElement, then
    // IPointProbe. Those are not added to Controls here and reach the screen and the mouse only
    // through OnPaint and OnClick.
    if(i_child is TextLabel) {
        if(labels == null) {
            labels = new TextLabel[1];
            labels[0] = i_child as TextLabel;
        }
        else{
            oldLabels = labels;
            labels = new TextLabel[oldLabels.Length+1];
            for(int i=0;i<oldLabels.Length;i++) {
                labels[i] = oldLabels[i];
            }
            oldLabels = null;
            labels[labels.Length-1] = i_child as TextLabel;
        }
    }
    else if(i_child is TextButton) {
        if(buttons == null) {
            buttons = new TextButton[1];
            buttons[0] = i_child as TextButton;
        }
        else{
            oldButtons = buttons;
            buttons = new TextButton[oldButtons.Length+1];
            for(int i=0;i<oldButtons.Length;i++) {
                buttons[i] = oldButtons[i];
            }
            oldButtons = null;
            buttons[buttons.Length-1] = i_child as TextButton;
        }
    }
    else if(i_child is IPointerTarget) {
        if(pointerTargets == null) {
            pointerTargets = new IPointerTarget[1];
            pointerTargets[0] = i_child as IPointerTarget;
        }
        else{
            oldTargets = pointerTargets;
            pointerTargets = new IPointerTarget[oldTargets.Length+1];
            for(int i=0;i<oldTargets.Length;i++) {
                pointerTargets[i] = oldTargets[i];
            }
            oldTargets = null;
            pointerTargets[pointerTargets.Length-1] = i_child as IPointerTarget;
        }
    }
    else if(i_child is IStyledElement) {
        if(styledElements == null) {
            styledElements = new IStyledElement[1];
            styledElements[0] = i_child as IStyledElement;
        }
        else{
            oldStyled = styledElements;
            styledElements = new IStyledElement[oldStyled.Length+1];
            for(int i=0;i<oldStyled.Length;i++) {
                styledElements[i] = oldStyled[i];
            }
            oldStyled = null;
            styledElements[styledElements.Length-1] = i_child as IStyledElement;
        }
    }
    else if(i_child is IPointProbe) {
        if(pointProbes == null) {
            pointProbes = new IPointProbe[1];
            pointProbes[0] = i_child as IPointProbe;
        }
        else{
            oldProbes = pointProbes;
            pointProbes = new IPointProbe[oldProbes.Length+1];
            for(int i=0;i<oldProbes.Length;i++) {
                pointProbes[i] = oldProbes[i];
            }
            oldProbes = null;
            pointProbes[pointProbes.Length-1] = i_child as IPointProbe;
        }
    }
    else if(i_child is Control) {
        // Other controls join Controls, which runs the depth checks in OnControlAdded.
        base.Controls.Add(i_child as Control);
    }
    else {
        throw new InvalidStateException();
    }
}

/// <summary>
/// Acts only on a real color change. The old strip is released before the new one is fetched, and
/// the panel repaints only when it is paintable now.
/// </summary>
public void SetBackColor(Color color) {
  if(BackColor != color) {
    BackColor = color;
    StripCache.ReleaseColorBar(backgroundStrip);
    backgroundStrip = StripCache.GetColorBar(color);
    if(layoutDepth == 0 && shown && IsActive()) {
        base.Invalidate();
    }
  }
}

/// <summary>
/// Returns layoutDepth. SetParent, OnControlAdded and Arrange compare this value between parent and
/// child.
/// </summary>
public int GetKind() {
    return layoutDepth;
}

public bool IsLocked() {
    return false;
}

public bool IsReadOnly() {
    return false;
}

/// <summary>
/// Buttons' shortcuts are tried before the key-handling children, and the first one that handles
/// the key stops the search.
/// </summary>
public bool IsKeyHandled(System.Windows.Forms.Keys i_keyData) {
    if(buttons!=null) for(int i = 0; i<buttons.Length; i++) {
        if(buttons[i].HandleKeyShortcut(i_keyData)) return true;
    }
    if(keyHandlers!=null) for(int i = 0; i<keyHandlers.Length; i++) {
        if(keyHandlers[i].IsKeyHandled(i_keyData)) return true;
    }
    return false;
}

/// <summary>
/// The first level saves the current cursor, puts the wait cursor in its place and sends
/// WM_SETCURSOR so WndProc shows it at once. Every level is passed on to every child.
/// </summary>
public new void Update() {
    cursorLayer++;
    if(cursorLayer == 1) {
        savedCursor = currentCursor;
        currentCursor = AppEnvironment.WaitCursor;
        if(base.Handle!=IntPtr.Zero) NativeMethods.SendMessageSafe(base.Handle,WM_SETCURSOR,base.Handle,(IntPtr)1);
    }
    if(children != null) for(int i=0;i<children.Length;i++) children[i].Update();
}

/// <summary>
/// Unbalanced calls throw. Children are restored before this panel, and only the last level puts
/// back the saved cursor.
/// </summary>
public void Repaint() {
    cursorLayer--;
    if(cursorLayer < 0) throw new InvalidStateException();
    if(children != null) for(int i=0;i<children.Length;i++) children[i].Repaint();
    if(cursorLayer == 0) {
        currentCursor = savedCursor;
        if(base.Handle!=IntPtr.Zero) NativeMethods.SendMessageSafe(base.Handle,WM_SETCURSOR,base.Handle,(IntPtr)1);
    }
}

/// <summary>
/// During a wait it returns the cursor that will be restored, not the wait cursor.
/// </summary>
public System.Windows.Forms.Cursor GetCursor() {
    if(currentCursor == AppEnvironment.WaitCursor) {
        return savedCursor;
    }
    return currentCursor;
}

/// <summary>
/// Rejects null and the wait cursor. During a wait only savedCursor changes, so the new cursor
/// appears when Repaint ends the wait.
/// </summary>
public void SetCursor(System.Windows.Forms.Cursor cursor) {
    if(cursor == null) throw new InvalidArgumentException();
    if(cursor == AppEnvironment.WaitCursor) throw new InvalidArgumentException();
    if(currentCursor == AppEnvironment.WaitCursor) {
        savedCursor = cursor;
        return;
    }
    currentCursor = cursor;
    if(base.Handle!=IntPtr.Zero) NativeMethods.SendMessageSafe(base.Handle,WM_SETCURSOR,base.Handle,(IntPtr)1);
}

public int GetLayer() {
    return cursorLayer;
}

/// <summary>
/// On WM_SETCURSOR the Cursor property is brought in line with currentCursor before base handling,
/// so the shown cursor follows Update, Repaint and SetCursor.
/// </summary>
protected sealed override void WndProc(ref Message i_m) {
    int message = i_m.Msg;
    if(message==WM_SETCURSOR) {
        if(Cursor != currentCursor) Cursor = currentCursor;
        base.WndProc(ref i_m);
        return;
    }
    base.WndProc(ref i_m);
}
}
