/*
 * Hosts two TitledStackPanel columns of collapsible InfoPanel pages side by side, along with a
 * SideBar and three Lamp strips. It rearranges them among split, folded (primary hidden) and
 * expanded (secondary filling the host) layouts, on either side. Keyboard input arrives through
 * HandleKeyDown and HandleKeyUp, which debounce held keys and either change the layout or offer
 * Ctrl shortcuts to the secondary panel. Layout changes are bracketed by Show and Arrange, which
 * nest a suspend depth pushed down to the children; Update and Repaint nest a separate wait depth
 * that swaps in the wait cursor. Each constructed host is recorded in a static, lock-guarded
 * registry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class SplitPanelHost: Panel,IControlElement,IDockHost
{
//====================
private static CriticalLock registryLock;
/// <summary>
/// Registry of constructed hosts; empty slots are null and the array grows in blocks of 1024.
/// </summary>
private static SplitPanelHost[] instances;
/// <summary>
/// Starts the registry with 1024 null slots.
/// </summary>
static SplitPanelHost()
{
registryLock=new CriticalLock();
instances=new SplitPanelHost[1024];
int i;
for(i=0;i<instances.Length;i++)
{
instances[i]=null;}}


/// <summary>
/// The shorter Create overloads fill omitted flags with enabled=true, visible=true, reversed=false,
/// secondaryNavigation=false and reserved=true.
/// </summary>
internal static SplitPanelHost Create(IControlElement owner, Point location, Size size){
return Create(owner,location,size,true,true,false,false,true);}

internal static SplitPanelHost Create(IControlElement owner, Point location, Size size, bool enabled){
return Create(owner,location,size,enabled,true,false,false,true);}

internal static SplitPanelHost Create(IControlElement owner, Point location, Size size, bool enabled,bool visible){
return Create(owner,location,size,enabled,visible,false,false,true);}

internal static SplitPanelHost Create(IControlElement owner, Point location, Size size, bool enabled,bool visible,bool reversed){
return Create(owner,location,size,enabled,visible,reversed,false,true);}

internal static SplitPanelHost Create(IControlElement owner, Point location, Size size, bool enabled,bool visible,bool reversed, bool secondaryNavigation){
return Create(owner,location,size,enabled,visible,reversed,secondaryNavigation,true);}

/// <summary>
/// Builds the host and passes it to owner.SetParent, so the owner adopts it; a null owner throws
/// before anything is constructed.
/// </summary>
internal static SplitPanelHost Create(IControlElement owner, Point location, Size size, bool enabled,bool visible,bool reversed, bool secondaryNavigation, bool reserved){
SplitPanelHost host;

host=null;
if(owner==null)
{
throw new InvalidArgumentException();}
host=new SplitPanelHost(location,size,enabled,visible,reversed,secondaryNavigation,reserved);
owner.SetParent(host);
return host;}
//====================



private bool navigateSecondary;
/// <summary>
/// Records whether the secondary panel was already floating when expansion began, so leaving
/// expansion unfloats it only if ToggleExpansion floated it.
/// </summary>
private bool wasFloating;
private bool dockRefreshSuppressed;

/// <summary>
/// Built-in pages created by SetPrimaryItems; the parent CollapsiblePanel of proVersionPage is what
/// IsParentDocked, RefreshParent and ShowParentPanel act on.
/// </summary>
private InfoPanel aboutPage;
private InfoPanel acknowledgementsPage;

private InfoPanel proVersionPage;
private InfoPanel authorPage;

/// <summary>
/// currentCursor is what WndProc applies; while waitDepth is above zero it holds the wait cursor,
/// and savedCursor holds the cursor to restore.
/// </summary>
private Cursor savedCursor=Cursors.Default;
private Cursor currentCursor=Cursors.Default;
private int waitDepth;

/// <summary>
/// Held-key flags, set on the first KeyDown of a key and cleared on its KeyUp, so auto-repeated
/// KeyDown events do not repeat the action.
/// </summary>
private bool f8Held;
private bool f9Held;
private bool f10Held;
private bool f12Held;
private bool escapeHeld;
private bool homeHeld;
private bool endHeld;
private bool returnHeld;
private bool keyAHeld;
private bool keyBHeld;
private bool keyCHeld;
private bool deleteHeld;
private bool keyDHeld;
private bool keyEHeld;
private bool keyNHeld;
private bool keyOHeld;
private bool keyPHeld;
private bool keyRHeld;
private bool keySHeld;
private bool keyUHeld;
private bool keyVHeld;
private bool keyYHeld;

/// <summary>
/// secondaryMaximized means the secondary panel fills the host with primary and sidebar hidden;
/// primaryFolded means the primary is hidden and the secondary widened.
/// </summary>
private bool secondaryMaximized;
/// <summary>
/// shown mirrors Visible through Deactivate and Reset; enabledState mirrors Enabled through
/// BeginDrag and EndDrag.
/// </summary>
private bool shown=true;
private bool enabledState=true;
private bool primaryFolded;
/// <summary>
/// The default is overwritten by the constructor's reversed argument.
/// </summary>
private bool reversedLayout=true;

/// <summary>
/// Nesting depth of Show/Arrange; layout is suspended while it is above zero, and GetKind reports
/// it.
/// </summary>
private int suspendCount;

private TitledStackPanel primaryPanel;
private TitledStackPanel secondaryPanel;

private SideBar sideBar;
private Lamp splitLamp;
private Lamp sideLamp;
private Lamp edgeLamp;

/// <summary>
/// Point probes registered through SetParent; the array grows by one entry per registration.
/// </summary>
private IPointProbe[] probes;
/// <summary>
/// Last mouse-down arguments; the position (-1,-1) marks that no press is in progress.
/// </summary>
private MouseEventArgs lastMouseDown=new MouseEventArgs(MouseButtons.Left,1,-1,-1,0);

/// <summary>
/// Strip bitmap from StripCache in the current BackColor, tiled under panels shorter than the host;
/// SetBackColor releases and replaces it.
/// </summary>
private PooledBitmap colorBar;
//====================
private SplitPanelHost(Point location, Size size, bool enabled, bool visible, bool reversed, bool secondaryNavigation, bool reserved)
{
// Opens a Show/Arrange bracket that is closed by the Arrange just before Register, keeping layout
// suspended while children are created.
Show();
// User painting into a double buffer; OnPaintBackground is empty, so OnPaint does all drawing of
// the host surface.
SetStyle(ControlStyles.UserPaint,true);
SetStyle(ControlStyles.AllPaintingInWmPaint,true);
DoubleBuffered=true;
Margin= new Padding(0);
base.BorderStyle=BorderStyle.None;
SetLocation(location);
SetSize(size);
// SetVisible drives Enabled through BeginDrag/EndDrag and SetEnabled drives Visible through
// Deactivate/Reset, so the enabled argument lands in Enabled and visible in Visible.
SetVisible(enabled);
SetEnabled(visible);
AutoSize=false;
AutoScroll=false;

navigateSecondary=secondaryNavigation;
reversedLayout=reversed;
// Reversed puts the sidebar at the right edge (x = Width-LayoutBandQ), measures the split and side
// lamps from the right and puts the edge lamp at x=0; the other branch mirrors this with the
// sidebar at x=0. Lamps are as tall as the primary screen's working area.
if(reversedLayout)
{
sideBar=SideBar.Create(this,size.Height,new Point(Width()-AppEnvironment.LayoutBandQ,0), false);
splitLamp=Lamp.CreateInternal(this,new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandR+AppEnvironment.LayoutBandT),0),Screen.PrimaryScreen.WorkingArea.Height, true, true, AppEnvironment.LayoutBandR+AppEnvironment.LayoutBandS);
sideLamp=Lamp.CreateInternal(this,new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandT),0),Screen.PrimaryScreen.WorkingArea.Height, true, true, AppEnvironment.LayoutBandS);
edgeLamp=Lamp.CreateInternal(this,new Point(0,0),Screen.PrimaryScreen.WorkingArea.Height, true, true, AppEnvironment.LayoutBandS);}
else
{
sideBar=SideBar.Create(this,size.Height,new Point(0,0), true);
splitLamp=Lamp.CreateInternal(this,new Point(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP-AppEnvironment.LayoutBandT,0),Screen.PrimaryScreen.WorkingArea.Height, true, true, AppEnvironment.LayoutBandR+AppEnvironment.LayoutBandS);
sideLamp=Lamp.CreateInternal(this,new Point(AppEnvironment.LayoutBandQ-AppEnvironment.LayoutBandT,0),Screen.PrimaryScreen.WorkingArea.Height, true, true, AppEnvironment.LayoutBandS);
edgeLamp=Lamp.CreateInternal(this,new Point(Width()-AppEnvironment.LayoutBandT,0),Screen.PrimaryScreen.WorkingArea.Height, true, true, AppEnvironment.LayoutBandS);}
// Host, lamps and color bar all start in CollapsiblePanel.DarkText; SetBackColor keeps them
// matched later.
BackColor=CollapsiblePanel.DarkText;
splitLamp.SetBackColor(CollapsiblePanel.DarkText);
edgeLamp.SetBackColor(CollapsiblePanel.DarkText);
sideLamp.SetBackColor(CollapsiblePanel.DarkText);
colorBar=StripCache.GetColorBar(CollapsiblePanel.DarkText);
Arrange();
Register(this);}
//====================
private static void Register(SplitPanelHost host)
{
// Puts the host in the first null slot, growing the array when full. The lock is taken by spinning
// until TryEnter yields a nonzero token and is released on each exit path. A host already present
// raises InvalidStateException, which the catch takes without rethrowing after releasing the lock,
// so the registry is left unchanged and Register returns normally.
int token;
SplitPanelHost[] previous;
int i;

token=0;
previous=null;
if(host==null)
{
throw new InvalidArgumentException();}
try
{
do
{
registryLock.TryEnter(ref token);}
while(token==0);
for(i=0;i<instances.Length;i++)
{
if(instances[i]==host)
{
throw new InvalidStateException();}}
for(i=0;i<instances.Length;i++)
{
if(instances[i]==null)
{
instances[i]=host;
registryLock.Exit(token);
return;}}
// No free slot: copy into an array 1024 longer, e.g. 1024 becomes 2048, and put the host at index
// previous.Length, the first new slot.
previous=instances;
instances=new SplitPanelHost[previous.Length+1024];
for(i=0;i<previous.Length;i++)
{
instances[i]=previous[i];
previous[i]=null;}
instances[previous.Length]=host;
for(i=previous.Length+1;i<instances.Length;i++)
{
instances[i]=null;}
previous=null;
registryLock.Exit(token);}
catch(Exception)
{
// Releases only if the lock was actually acquired.
if(token!=0)
{
registryLock.Exit(token);}}
}
//====================
private void RefreshDockedProbes()
{

}
//====================
internal bool IsTransitioning()
{
return secondaryMaximized;}

internal bool IsFolded()
{
return primaryFolded;}

/// <summary>
/// Switches between the split or folded layout and the expanded one. Entering needs the secondary
/// panel to float; if it is not floating and FloatPinnedSection fails, nothing changes. The primary
/// and sidebar get an extra Show that stays pending until the exit branch calls their Arrange, so
/// each keeps one outstanding suspend while hidden. Leaving always ends unfolded.
/// </summary>
internal void ToggleExpansion()
{
if(primaryPanel==null||secondaryPanel==null)
{
throw new InvalidStateException();}
if(secondaryMaximized==false)
{
// Checked before the host's Show, so an early return leaves no unbalanced bracket.
wasFloating=secondaryPanel.IsFloating();
if(wasFloating==false)
{
if(secondaryPanel.FloatPinnedSection()==false)
{
return;}}
secondaryMaximized=true;
Show();
// When folded, the primary already holds its extra Show from ToggleFold, so none is added here.
if(primaryFolded==false)
{
primaryPanel.Show();
primaryPanel.Visible=false;}
secondaryPanel.DetachAndArrange();
primaryPanel.ClearLinks();
sideBar.Show();
sideBar.Visible=false;
secondaryPanel.SetSize(new Size(Width(),Height()));
secondaryPanel.SetLocation(new Point(0,0));
Arrange();}
else
{
// Exit branch: relinks the panels, restores split widths (primary LayoutBandP, secondary Width
// less P+Q+R) and repositions lamps and sidebar for the current side.
primaryFolded=false;
Show();
// Releases the extra Show taken when the primary was hidden.
primaryPanel.Arrange();
primaryPanel.Visible=true;
if(reversedLayout)
{
primaryPanel.InsertAfterPanel(secondaryPanel);}
else
{
secondaryPanel.InsertBeforePanel(primaryPanel);}
secondaryPanel.SetLeft(Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandR));
primaryPanel.SetLeft(AppEnvironment.LayoutBandP);
if(reversedLayout==false)
{
secondaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandR,0));
primaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandQ,0));
splitLamp.SetLocation(new Point(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP-AppEnvironment.LayoutBandT,0));
sideLamp.SetLocation(new Point(AppEnvironment.LayoutBandQ-AppEnvironment.LayoutBandT,0));
edgeLamp.SetLocation(new Point(Width()-AppEnvironment.LayoutBandT,0));
sideBar.SetLocation(new Point(0,0));}
else
{
primaryPanel.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ),0));
splitLamp.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandR+AppEnvironment.LayoutBandT),0));
sideLamp.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandT),0));
edgeLamp.SetLocation(new Point(0,0));
sideBar.SetLocation(new Point(Width()-sideBar.Width(),0));}
sideBar.Arrange();
sideBar.Visible=true;
// Unfloats only if expansion itself floated the section.
if(wasFloating==false)
{
secondaryPanel.UnfloatSection();}
Arrange();
secondaryMaximized=false;}
}
//====================
internal void ShowSplitter()
{
// Only hides the sidebar's panel.
sideBar.HidePanel();
}
//====================
private void ToggleFold()
{
// Hides or restores the primary panel while the secondary widens to Width-LayoutBandQ. From the
// expanded layout it first leaves expansion, which also unfolds, so the fold branch runs next; the
// Show taken for that step is balanced by the second Arrange at the end.
bool restored;

restored=false;
if(primaryPanel==null||secondaryPanel==null)
{
throw new InvalidStateException();}
if(secondaryMaximized==true)
{
restored=true;
Show();
ToggleExpansion();}
if(primaryFolded==true)
{
if(restored==true)
{
restored=false;
Arrange();}
else
{
// Unfolding mirrors the exit branch of ToggleExpansion without moving the sidebar.
primaryFolded=false;
Show();
primaryPanel.Arrange();
primaryPanel.Visible=true;
if(reversedLayout)
{
primaryPanel.InsertAfterPanel(secondaryPanel);}
else
{
secondaryPanel.InsertBeforePanel(primaryPanel);}
secondaryPanel.SetLeft(Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandR));
primaryPanel.SetLeft(AppEnvironment.LayoutBandP);
if(reversedLayout==false)
{
secondaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandR,0));
primaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandQ,0));
splitLamp.SetLocation(new Point(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP-AppEnvironment.LayoutBandT,0));
sideLamp.SetLocation(new Point(AppEnvironment.LayoutBandQ-AppEnvironment.LayoutBandT,0));
edgeLamp.SetLocation(new Point(Width()-AppEnvironment.LayoutBandT,0));}
else
{
primaryPanel.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ),0));
splitLamp.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandR+AppEnvironment.LayoutBandT),0));
sideLamp.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandT),0));
edgeLamp.SetLocation(new Point(0,0));}
Arrange();}}
else
{
// Fold: the primary gets an extra Show kept until unfolding, and its links to the secondary are
// cleared.
primaryFolded=true;
Show();
primaryPanel.Show();
primaryPanel.Visible=false;
secondaryPanel.DetachAndArrange();
primaryPanel.ClearLinks();
// E.g. Width 800 and LayoutBandQ 40 give the secondary a width of 760; non-reversed, it sits right
// of the sidebar at x=LayoutBandQ.
secondaryPanel.SetLeft(Width()-AppEnvironment.LayoutBandQ);
if(reversedLayout==false)
{
secondaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandQ,0));}
Arrange();
if(restored==true)
{
Arrange();}}
}
//====================
private void CollapseCurrentSection()
{
// Collapses the current section of the secondary panel, or of the primary if there is no
// secondary; refused while expanded.
if(secondaryMaximized==true)
{
throw new InvalidStateException();}
if(secondaryPanel!=null)
{
secondaryPanel.CollapseCurrent();}
else if(primaryPanel!=null)
{
primaryPanel.CollapseCurrent();}
else
{
throw new InvalidStateException();}}
//====================
internal void SetSecondaryItems(InfoPanel[] items)
{
// Builds the secondary panel once, from a non-empty array without nulls, wrapping each page in a
// CollapsiblePanel. It is Width-(P+Q+R) wide, at x=0 when reversed and right of sidebar and
// primary otherwise. Without secondary navigation its pinned section floats at once. It is linked
// to the primary if that exists, so either SetItems call may come first.
CollapsiblePanel[] panels;
int i;

if(secondaryPanel!=null)
{
throw new InvalidStateException();}
if(items==null)
{
throw new InvalidArgumentException();}
if(items.Length<1)
{
throw new InvalidArgumentException();}
for(i=0;i<items.Length;i++)
{
if(items[i]==null)
{
throw new InvalidArgumentException();}}
panels=CollapsiblePanel.CreateMany(items);
if(reversedLayout)
{
secondaryPanel=new TitledStackPanel(panels,new Point(0,0),Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandR));
if(navigateSecondary==false)
{
secondaryPanel.FloatPinnedSection();}
if(primaryPanel!=null)
{
primaryPanel.InsertAfterPanel(secondaryPanel);}}
else
{
secondaryPanel=new TitledStackPanel(panels,new Point(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandR,0),Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandR));
if(navigateSecondary==false)
{
secondaryPanel.FloatPinnedSection();}
if(primaryPanel!=null)
{
secondaryPanel.InsertBeforePanel(primaryPanel);}}
// The field is set before SetParent because OnControlAdded rejects any TitledStackPanel that is
// not primaryPanel or secondaryPanel.
SetParent(secondaryPanel);}
//====================
internal bool IsParentDocked()
{
// Requires SetPrimaryItems to have run and the page's parent to be a CollapsiblePanel; the cast
// throws otherwise.
return((CollapsiblePanel)proVersionPage.Parent).IsCollapsedState();}

internal void RefreshParent()
{
((CollapsiblePanel)proVersionPage.Parent).ToggleCollapsed();}

internal void ShowParentPanel()
{
bool handled;

handled=false;
CollapsiblePanel.RouteActivation((CollapsiblePanel)proVersionPage.Parent,ref handled);}
//====================
internal void SetPrimaryItems(InfoPanel[] items)
{
// Builds the primary panel once. Four built-in pages take indexes 0 to 3 and the caller's items
// follow, e.g. 2 items give a 6-page array with them at 4 and 5.
InfoPanel[] pages;
CollapsiblePanel[] panels;
int i;

if(primaryPanel!=null)
{
throw new InvalidStateException();}
if(items==null)
{
throw new InvalidArgumentException();}
if(items.Length<1)
{
throw new InvalidArgumentException();}
for(i=0;i<items.Length;i++)
{
if(items[i]==null)
{
throw new InvalidArgumentException();}}
pages=new InfoPanel[items.Length+4];
authorPage=InfoPanel.CreateAuthorPage();
pages[0]=authorPage;
aboutPage=InfoPanel.CreateAboutPage();
pages[1]=aboutPage;
proVersionPage=InfoPanel.CreateProVersionPage();
pages[2]=proVersionPage;
acknowledgementsPage=InfoPanel.CreateAcknowledgementsPage();
pages[3]=acknowledgementsPage;
for(i=0;i<items.Length;i++)
{
pages[i+4]=items[i];}
panels=CollapsiblePanel.CreateMany(pages);

if(reversedLayout)
{
// The primary is LayoutBandP wide, at x=Width-(P+Q) when reversed and at x=LayoutBandQ, right of
// the sidebar, otherwise.
primaryPanel=new TitledStackPanel(panels,new Point(Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ),0), AppEnvironment.LayoutBandP);
if(secondaryPanel!=null)
{
primaryPanel.InsertAfterPanel(secondaryPanel);}}
else
{
primaryPanel=new TitledStackPanel(panels,new Point(AppEnvironment.LayoutBandQ,0),AppEnvironment.LayoutBandP);
if(secondaryPanel!=null)
{
secondaryPanel.InsertBeforePanel(primaryPanel);}}
SetParent(primaryPanel);

// Brackets the visibility toggle of the acknowledgements page, done only outside read-only and
// debug modes.
Show();
if(AppEnvironment.IsReadOnlyMode==false && AppEnvironment.IsDebugMode==false)
{
pages[3].ToggleParentVisibility();}
Arrange();
}
//====================


//====================
public Point Location()
{
return base.Location;}

public Size ElementSize()
{
return base.Size;}

public void SetLocation(Point location)
{
base.Location=location;}

/// <summary>
/// Acts only on a change; SetLeft and SetTop here set Width and Height with their minimum checks,
/// inside one Show/Arrange bracket.
/// </summary>
public void SetSize(Size size)
{
if(size.Width!=Width() || size.Height!=Height())
{
Show();
SetLeft(size.Width);
SetTop(size.Height);
Arrange();}}

/// <summary>
/// Sets the control's width, not its position; a value below LayoutBandN throws.
/// </summary>
public void SetLeft(int value)
{
if(value<AppEnvironment.LayoutBandN)
{
throw new InvalidArgumentException();}
if(value!=Width())
{
Show();
base.Width=value;
Arrange();}}

/// <summary>
/// Sets the height; a value below LayoutBandO throws.
/// </summary>
public void SetTop(int value)
{
if(value<AppEnvironment.LayoutBandO)
{
throw new InvalidArgumentException();}
if(value!=Height())
{
Show();
base.Height=value;
Arrange();}}

public int Width()
{
return base.Width;}

public int Height()
{
return base.Height;}


/// <summary>
/// IsPressed reports shown; Deactivate shows the host, Reset hides it and Activate toggles between
/// them.
/// </summary>
public bool IsPressed()
{
return shown;}

public void Deactivate()
{
if(shown==false)
{
shown=true;
Visible=true;}}

public void Reset()
{
if(shown==true)
{
shown=false;
Visible=false;}}

public void Activate()
{
if(shown==false)
{
Deactivate();}
else
{
Reset();}}


/// <summary>
/// Steps through ten layouts. The current one is numbered 0 to 9: full screen adds 5, expanded is 4
/// (or 9), else non-reversed unfolded 0, non-reversed folded 1, reversed unfolded 2, reversed
/// folded 3. The step is state+1, with 9 wrapping to 0. E.g. windowed, reversed and folded is 3, so
/// step 4 enters expansion; full screen and expanded is 9, so step 0 leaves full screen and shows
/// the left split.
/// </summary>
private void CycleLayout()
{
int step;
int state;

step=0;
state=0;
if(ParentHasState()==false)
{
if(IsTransitioning()==false)
{
if(IsReversedLayout()==false)
{
if(IsFolded()==false)

state=0;
else
state=1;}
else
{
if(IsFolded()==false)

state=2;
else

state=3;}}
else
{

state=4;}}
else
{
if(IsTransitioning()==false)
{
if(IsReversedLayout()==false)
{
if(IsFolded()==false)

state=5;
else
state=6;}
else
{
if(IsFolded()==false)

state=7;
else

state=8;}}
else
{

state=9;}}
if(state==9)
{
step=0;}
else
{
step=state+1;}
((IControlElement)Parent).Show();
switch(step)
{
case 0:
NotifyParentFlush();
ShowLeftPane();
break;
case 1:
MaximizeLeftPane();
break;
case 2:
ShowRightPane();
break;
case 3:
MaximizeRightPane();
break;
case 4:
ToggleExpansion();
break;
case 5:
NotifyParentCommit();
ShowLeftPane();
break;
case 6:
MaximizeLeftPane();
break;
case 7:
ShowRightPane();
break;
case 8:
MaximizeRightPane();
break;
case 9:
ToggleExpansion();
break;
default:
throw new InvalidStateException();}
((IControlElement)Parent).Arrange();}

/// <summary>
/// Moves the layout to the other side, leaving expansion first if needed. Unfolded: flips
/// reversedLayout, repositions panels, lamps and sidebar, and reverses the panel chain when both
/// panels exist. Folded: only the secondary and sidebar move. The second Arrange balances the Show
/// taken before leaving expansion.
/// </summary>
private void SwapSides()
{
bool restored;

restored=false;
if(secondaryMaximized==true)
{
restored=true;
Show();
ToggleExpansion();}
Show();
sideBar.ToggleExpanded();
if(primaryFolded==false)
{
if(reversedLayout==false)
{
reversedLayout=true;
if(secondaryPanel!=null)
{
secondaryPanel.SetLocation(new Point(0,0));}
if(primaryPanel!=null)
{
primaryPanel.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ),0));}
splitLamp.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandR+AppEnvironment.LayoutBandT),0));
sideLamp.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandT),0));
edgeLamp.SetLocation(new Point(0,0));
sideBar.SetLocation(new Point(Width()-sideBar.Width(), 0));}
else
{
reversedLayout=false;
if(secondaryPanel!=null)
{
secondaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandR,0));}
if(primaryPanel!=null)
{
primaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandQ,0));}
splitLamp.SetLocation(new Point(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP-AppEnvironment.LayoutBandT,0));
sideLamp.SetLocation(new Point(AppEnvironment.LayoutBandQ-AppEnvironment.LayoutBandT,0));
edgeLamp.SetLocation(new Point(Width()-AppEnvironment.LayoutBandT,0));
sideBar.SetLocation(new Point(0,0));}
if(primaryPanel!=null && secondaryPanel!=null)
{
secondaryPanel.ReverseChain();}}
else
{
if(reversedLayout==false)
{
reversedLayout=true;
secondaryPanel.SetLocation(new Point(0,0));
sideBar.SetLocation(new Point(Width()-sideBar.Width(),0));}
else
{
reversedLayout=false;
secondaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandQ,0));
sideBar.SetLocation(new Point(0,0));}}
Arrange();
if(restored==true)
{
Arrange();}}

/// <summary>
/// Both panels must exist; refreshes section images and shows the sidebar panel, which EndResize
/// undoes.
/// </summary>
internal void BeginResize()
{
if(primaryPanel==null||secondaryPanel==null)
{
throw new InvalidStateException();}
secondaryPanel.RefreshSectionImages();
primaryPanel.RefreshSectionImages();
sideBar.ShowPanel();}

internal void EndResize()
{
if(primaryPanel==null||secondaryPanel==null)
{
throw new InvalidStateException();}
secondaryPanel.UpdateSections();
primaryPanel.UpdateSections();
sideBar.HidePanel();}

/// <summary>
/// Expanded refreshes only the primary; otherwise the secondary, plus the primary when folded.
/// </summary>
internal void RefreshVisiblePane()
{
if(primaryPanel==null||secondaryPanel==null)
{
throw new InvalidStateException();}
if(secondaryMaximized==true)
{
primaryPanel.RefreshAllPanels();}
else
{
secondaryPanel.RefreshAllPanels();
if(primaryFolded==true)
{
primaryPanel.RefreshAllPanels();}}}

/// <summary>
/// These assume the parent is a Form or ScreenFormBase; the cast throws otherwise.
/// </summary>
internal void CloseParentForm()
{
((Form)Parent).Close();}

internal void NotifyParentUpdate()
{
((ScreenFormBase)Parent).MinimizeWindow();}

internal void NotifyParentCommit()
{
((ScreenFormBase)Parent).EnterFullScreen();}

internal void NotifyParentFlush()
{
((ScreenFormBase)Parent).ExitFullScreen();}

internal bool ParentHasState()
{
return((ScreenFormBase)Parent).IsFullScreen();}

/// <summary>
/// May still leave the host unexpanded if ToggleExpansion cannot float the secondary section.
/// </summary>
internal void EnsureExpanded()
{
if(secondaryMaximized==false)
{
ToggleExpansion();}}
internal bool IsReversedLayout()
{
return reversedLayout;}

/// <summary>
/// Restores the unfolded split on the current side: ShowRightPane when reversed, ShowLeftPane
/// otherwise.
/// </summary>
internal void CollapseOrExpandLeft()
{
if(reversedLayout==true)
{
ShowRightPane();}
else
{
ShowLeftPane();}}

/// <summary>
/// Folds the primary while staying on the current side.
/// </summary>
internal void CollapseOrExpandRight()
{
if(reversedLayout==true)
{
MaximizeRightPane();}
else
{
MaximizeLeftPane();}}

/// <summary>
/// Targets the non-reversed, unfolded, unexpanded layout and does nothing if it is already there.
/// Leaving expansion also unfolds, so only one of the two undo steps runs before SwapSides moves to
/// the non-reversed side.
/// </summary>
internal void ShowLeftPane()
{
if(reversedLayout==true||primaryFolded==true||secondaryMaximized==true)
{
Show();
if(secondaryMaximized==true)
{
ToggleExpansion();}
else if(primaryFolded==true)
{
ToggleFold();}
if(reversedLayout==true)
{
SwapSides();}
Arrange();}}

/// <summary>
/// Mirror of ShowLeftPane for the reversed side.
/// </summary>
internal void ShowRightPane()
{
if(reversedLayout==false||primaryFolded==true||secondaryMaximized==true)
{
Show();
if(secondaryMaximized==true)
{
ToggleExpansion();}
else if(primaryFolded==true)
{
ToggleFold();}
if(reversedLayout==false)
{
SwapSides();}
Arrange();}}

/// <summary>
/// Targets non-reversed and folded. From expansion it leaves (which unfolds) and folds again; from
/// the split it folds; then it swaps if reversed. E.g. reversed, folded and not expanded: only
/// SwapSides runs.
/// </summary>
internal void MaximizeLeftPane()
{
if(reversedLayout==true||primaryFolded==false||secondaryMaximized==true)
{
Show();
if(secondaryMaximized==true)
{
ToggleExpansion();
ToggleFold();}
else if(primaryFolded==false)
{
ToggleFold();}
if(reversedLayout==true)
{
SwapSides();}
Arrange();}}

internal void MaximizeRightPane()
{
if(reversedLayout==false||primaryFolded==false||secondaryMaximized==true)
{
Show();
if(secondaryMaximized==true)
{
ToggleExpansion();
ToggleFold();}
else if(primaryFolded==false)
{
ToggleFold();}
if(reversedLayout==false)
{
SwapSides();}
Arrange();}}

/// <summary>
/// With secondary navigation it moves between sections of the secondary panel (or of the primary if
/// there is none); otherwise it moves inside the primary panel. It throws while expanded, so
/// HandleKeyDown checks first.
/// </summary>
internal void ScrollUp()
{
if(secondaryMaximized==true)
{
throw new InvalidStateException();}
if(navigateSecondary==true)
{
if(secondaryPanel!=null)
{
secondaryPanel.SelectPreviousSection();}
else if(primaryPanel!=null)
{
primaryPanel.SelectPreviousSection();}
else
{
throw new InvalidStateException();}}
else
{
if(primaryPanel!=null)
{
primaryPanel.SelectPreviousInPanel();}
else
{
throw new InvalidStateException();}}}

/// <summary>
/// Same routing and precondition as ScrollUp.
/// </summary>
internal void ScrollDown()
{
if(secondaryMaximized==true)
{
throw new InvalidStateException();}
if(navigateSecondary==true)
{
if(secondaryPanel!=null)
{
secondaryPanel.SelectNextSection();}
else if(primaryPanel!=null)
{
primaryPanel.SelectNextSection();}
else
{
throw new InvalidStateException();}}
else
{
if(primaryPanel!=null)
{
primaryPanel.SelectNextInPanel();}
else
{
throw new InvalidStateException();}}}

internal void MoveToFirst()
{
if(secondaryMaximized==true)
{
throw new InvalidStateException();}
if(navigateSecondary==true)
{
if(secondaryPanel!=null)
{
secondaryPanel.SelectFirstInChain();}
else if(primaryPanel!=null)
{
primaryPanel.SelectFirstInChain();}
else
{
throw new InvalidStateException();}}
else
{
if(primaryPanel!=null)
{
primaryPanel.SelectFirstSectionLocal();}
else
{
throw new InvalidStateException();}}}

internal void MoveToLast()
{
if(secondaryMaximized==true)
{
throw new InvalidStateException();}
if(navigateSecondary==true)
{
if(secondaryPanel!=null)
{
secondaryPanel.SelectLastInChain();}
else if(primaryPanel!=null)
{
primaryPanel.SelectLastInChain();}
else
{
throw new InvalidStateException();}}
else
{
if(primaryPanel!=null)
{
primaryPanel.SelectLastSectionLocal();}
else
{
throw new InvalidStateException();}}}
//====================


public void SetEnabled(bool value)
{
// True shows and false hides through Deactivate/Reset, so this sets Visible, not Enabled.
if(value==true)
{
Deactivate();}
else
{
Reset();}}

public bool IsEnabled()
{
return Enabled;}

public bool IsActive()
{
return Visible;}
//====================


public bool IsDragging()
{
// IsDragging reports enabledState; BeginDrag enables the control, EndDrag disables it, Collapse
// toggles and SetVisible picks one.
return enabledState;}

public void BeginDrag()
{
if(enabledState==false)
{
enabledState=true;
Enabled=true;}}

public void EndDrag()
{
if(enabledState==true)
{
enabledState=false;
Enabled=false;}}

public void Collapse()
{
if(enabledState==false)
{
BeginDrag();}
else
{
EndDrag();}}

public void SetVisible(bool value)
{
if(value==true)
{
BeginDrag();}
else
{
EndDrag();}}
//====================


protected sealed override void OnControlAdded(ControlEventArgs e)
{
// Accepts only TitledStackPanel or SideBar children. The two panels must arrive with their suspend
// depth (GetKind) equal to the host's, or one higher for a displayable that can render; SetParent
// brings them there before adding. Any other TitledStackPanel throws.
base.OnControlAdded(e);

if(e.Control!=null)
{
if((e.Control is TitledStackPanel)==false && (e.Control is SideBar)==false)
{
throw new InvalidStateException();}

if(e.Control==secondaryPanel||e.Control==primaryPanel)
{
if(suspendCount!=((IControlElement)e.Control).GetKind()&&(e.Control is IDisplayable)==false)
{
throw new InvalidStateException();}
if(suspendCount!=((IControlElement)e.Control).GetKind()-1 && (e.Control is IDisplayable)==true && ((IDisplayable)e.Control).CanRender()==true)
{
throw new InvalidStateException();}
if(suspendCount!=((IControlElement)e.Control).GetKind()&&(e.Control is IDisplayable)==true && ((IDisplayable)e.Control).CanRender()==false)
{
throw new InvalidStateException();}}
else if(e.Control is TitledStackPanel)
{
throw new InvalidStateException();}}
else
{
throw new InvalidStateException();}}

protected sealed override void OnControlRemoved(ControlEventArgs e)
{
// Removing any child throws.
throw new InvalidStateException();}


/// <summary>
/// If too narrow, SetLeft widens the host to LayoutBandN, which raises a nested size change.
/// Otherwise children are re-laid for the current state: the split keeps the primary at width P and
/// the secondary at Width-(P+Q+R), folded gives the secondary Width-Q, and expanded makes it fill
/// the host. Lamps move only once probes are registered.
/// </summary>
protected sealed override void OnSizeChanged(EventArgs e)
{
base.OnSizeChanged(e);
Show();
if(Width()<AppEnvironment.LayoutBandN)
{
SetLeft(AppEnvironment.LayoutBandN);}
else
{
if(secondaryMaximized==false)
{
if(primaryFolded==false)
{
if(primaryPanel!=null)
{
primaryPanel.SetLeft(AppEnvironment.LayoutBandP);
if(reversedLayout==true)
{
primaryPanel.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ),0));}}
if(probes!=null)
{
if(reversedLayout==true)
{
if(splitLamp!=null)
{
splitLamp.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandR+AppEnvironment.LayoutBandT),0));
sideLamp.SetLocation(new Point(Width()-(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandT),0));
edgeLamp.SetLocation(new Point(0,0));}}
else
{
if(splitLamp!=null)
{
splitLamp.SetLocation(new Point(AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandP-AppEnvironment.LayoutBandT,0));
sideLamp.SetLocation(new Point(AppEnvironment.LayoutBandQ-AppEnvironment.LayoutBandT,0));
edgeLamp.SetLocation(new Point(Width()-AppEnvironment.LayoutBandT,0));}}}
if(secondaryPanel!=null)
{
secondaryPanel.SetLeft(Width()-(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandR));
if(secondaryPanel.IsFloating()==true)
{
// A floating secondary panel follows the host height.
secondaryPanel.SetTop(base.Height);}
if(reversedLayout==false)
{
secondaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandP+AppEnvironment.LayoutBandQ+AppEnvironment.LayoutBandR,0));}}
if(sideBar!=null && reversedLayout==true)
{
sideBar.SetLocation(new Point(Width()-sideBar.Width(), 0));}}
else
{
secondaryPanel.SetLeft(Width()-AppEnvironment.LayoutBandQ);
if(reversedLayout==false)
{
secondaryPanel.SetLocation(new Point(AppEnvironment.LayoutBandQ,0));}
else
{
sideBar.SetLocation(new Point(Width()-sideBar.Width(),0));}}}
else
{
secondaryPanel.SetSize(new Size(Width(),Height()));}
if(sideBar!=null)
{
sideBar.SetTop(base.Height);}}
Arrange();
}


protected sealed override void OnMouseDown(MouseEventArgs e)
{
// Copies the arguments instead of keeping the event object.
lastMouseDown=new MouseEventArgs(e.Button,e.Clicks,e.X,e.Y,e.Delta);
base.OnMouseDown(e);}

protected sealed override void OnMouseUp(MouseEventArgs e)
{
base.OnMouseUp(e);
lastMouseDown=new MouseEventArgs(MouseButtons.Left,1,-1,-1,0);}


protected sealed override void OnClick(EventArgs e)
{
base.OnClick(e);}

protected sealed override void OnDoubleClick(EventArgs e)
{
base.OnDoubleClick(e);}
//====================

public void Show()
{
int i;

// Opens one level of suspension: SuspendLayout on the first level only, plus the same Show on each
// child so their depth tracks the host's. Each call must be matched by Arrange.
suspendCount++;
if(suspendCount==1)
{
SuspendLayout();}
if(primaryPanel!=null)
{
primaryPanel.Show();}
if(probes!=null)
{
for(i=0;i<probes.Length;i++)
{
probes[i].Show();}}
if(secondaryPanel!=null)
{
secondaryPanel.Show();}
if(sideBar!=null)
{
sideBar.Show();}}

/// <summary>
/// Closes one level, throwing if unmatched, and passes Arrange to each child. At depth zero layout
/// resumes and the host repaints, but only when shown, visible and inside a parent whose own depth
/// is zero, so a suspended parent defers the repaint.
/// </summary>
public void Arrange()
{
int i;

suspendCount--;
if(suspendCount<0)
{
throw new InvalidStateException();}
if(primaryPanel!=null)
{
primaryPanel.Arrange();}
if(probes!=null)
{
for(i=0;i<probes.Length;i++)
{
probes[i].Arrange();}}
if(secondaryPanel!=null)
{
secondaryPanel.Arrange();}
if(sideBar!=null)
{
sideBar.Arrange();}
if(suspendCount==0)
{
ResumeLayout(true);
if(shown==true && IsActive()==true && Parent!=null && ((IControlElement)Parent).GetKind()==0)
{
Invalidate();}}}

public void Draw(Graphics g, Rectangle clip)
{
}
//====================

public void SetParent(IControlElement element)
{
// Raises the child's suspend depth to the host's (plus one for a renderable displayable) with
// Show, and its wait depth to the host's with Update; a child already deeper throws. E.g. host
// depth 2, child 0, not renderable: two Show calls. Panels and the sidebar become controls; probes
// are appended; other types throw.
int difference;
int offset;
IPointProbe[] previous;

offset=0;
previous=null;

if(element==null)
{
throw new InvalidArgumentException();}
if((element is IDisplayable)==true && ((IDisplayable)element).CanRender()==true)
{
offset=1;}
if(suspendCount+offset!=element.GetKind())
{
difference=suspendCount+offset-element.GetKind();
if(difference>0)
{
for(int i=0;i<difference;i++)
{
element.Show();}}
else
{
throw new InvalidStateException();}}
if(waitDepth!=element.GetLayer())
{
difference=waitDepth-element.GetLayer();
if(difference>0)
{
for(int i=0;i<difference;i++)
{
element.Update();}}
else
{
throw new InvalidStateException();}}
if(element is TitledStackPanel)
{
Controls.Add((Control)element);}
else if(element is SideBar)
{
Controls.Add((Control)element);}
else if(element is IPointProbe)
{
if(probes==null)
{
probes=new IPointProbe[1];
probes[0]=(IPointProbe)element;}
else
{
previous=probes;
probes=new IPointProbe[previous.Length+1];
for(int i=0;i<previous.Length;i++)
{
probes[i]=previous[i];}
previous=null;
probes[probes.Length-1]=(IPointProbe)element;}}
else
{
throw new InvalidStateException();}}

/// <summary>
/// Repaint request from a registered probe; unknown probes throw, and nothing happens while layout
/// is suspended. It repaints only if the probe overlaps the host horizontally: e.g. X=-10 and width
/// 20 give right edge 10&gt;0. whole=true invalidates the host, false only the probe's rectangle.
/// </summary>
public void Dock(IPointProbe probe,bool whole)
{
bool found;

found=false;
if(probes==null||probes.Length==0)
{
throw new InvalidStateException();}
for(int i=0;i<probes.Length;i++)
{
if(probes[i]==probe)
{
found=true;
break;}}
if(found==false)
{
throw new InvalidStateException();}
if(suspendCount==0)
{
if(dockRefreshSuppressed==false)
{
if(whole==true)
{
RefreshDockedProbes();}}
if(shown==true && IsActive()==true && Parent!=null && ((IControlElement)Parent).GetKind()==0)
{
if(probe.Location().X+probe.Width()>0)
{
if(probe.Location().X<Width())
{
if(whole==true)
{
Invalidate();}
else
{
Invalidate(new Rectangle(probe.Location().X,probe.Location().Y,probe.Width(),probe.Height()));}}}}}}
//====================

protected sealed override void OnPaint(PaintEventArgs e)
{
// Skipped while suspended, hidden or expanded. Under each panel shorter than the host it tiles the
// color bar over the gap, e.g. host 600 high and primary 400: a strip at y=400, 200 high, at the
// primary's X and width. Probes then draw themselves.
int i;
if(suspendCount==0)
{
if(shown==true && IsActive()==true && secondaryMaximized==false)
{
if(colorBar!=null)
{
if(base.Height!=primaryPanel.Height())
{
StripCache.DrawTiled(e.Graphics,e.ClipRectangle,colorBar,primaryPanel.Location().X, primaryPanel.Height(),primaryPanel.Width(),Height()-primaryPanel.Height());}
if(base.Height!=secondaryPanel.Height())
{
StripCache.DrawTiled(e.Graphics,e.ClipRectangle,colorBar,secondaryPanel.Location().X, secondaryPanel.Height(),secondaryPanel.Width(),Height()-secondaryPanel.Height());}}
if(probes!=null)
{
for(i=0;i<probes.Length;i++)
{
probes[i].Draw(e.Graphics,e.ClipRectangle);}}}}
}


/// <summary>
/// Left empty, so no background is erased before OnPaint.
/// </summary>
protected sealed override void OnPaintBackground(PaintEventArgs e)
{
}
//====================


public void SetBackColor(Color color)
{
// On a change it recolors host and lamps and swaps the cached color bar, returning the old one to
// StripCache before fetching the new one.
if(BackColor!=color)
{
Show();
BackColor=color;
edgeLamp.SetBackColor(color);
sideLamp.SetBackColor(color);
splitLamp.SetBackColor(color);
StripCache.ReleaseColorBar(colorBar);
colorBar=StripCache.GetColorBar(color);
Arrange();}}


/// <summary>
/// Reports the suspend depth, which SetParent, OnControlAdded and Arrange compare between parent
/// and child.
/// </summary>
public int GetKind()
{
return suspendCount;}
//====================
internal static void ClearPendingOpen(IControlElement element)
{
// Finds the host owning the element by walking up Parent links from its host control (or from the
// element itself as a Control), then clears its Ctrl+O held flag so the next Ctrl+O acts even if
// no KeyUp reached the host. Nothing happens without a host ancestor; any other element type must
// be a Control or the cast throws.
Control control;
SplitPanelHost host;

control=null;
host=null;
if(element==null)
{
throw new InvalidArgumentException();}
if(element is TextButton)
{
control=((TextButton)element).GetHostControl();}
else if(element is TextLabel)
{
control=((TextLabel)element).GetOwner();}
else if(element is Widget2)
{
control=((Widget2)element).GetHost();}
else if(element is OutputView)
{
control=((OutputView)element).GetHostControl();}
else if(element is SplitPanelHost)
{
host=(SplitPanelHost)element;
host.keyOHeld=false;
return;}
else
{
control=(Control)element;}
while(control.Parent!=null)
{
control=control.Parent;
if(control is SplitPanelHost)
{
host=(SplitPanelHost)control;
host.keyOHeld=false;
return;}}}
//====================
internal static void ClearPendingClose(IControlElement element)
{
// Same search as ClearPendingOpen; clears the Ctrl+B flag.
Control control;
SplitPanelHost host;

control=null;
host=null;
if(element==null)
{
throw new InvalidArgumentException();}
if(element is TextButton)
{
control=((TextButton)element).GetHostControl();}
else if(element is TextLabel)
{
control=((TextLabel)element).GetOwner();}
else if(element is Widget2)
{
control=((Widget2)element).GetHost();}
else if(element is OutputView)
{
control=((OutputView)element).GetHostControl();}
else if(element is SplitPanelHost)
{
host=(SplitPanelHost)element;
host.keyBHeld=false;
return;}
else
{
control=(Control)element;}
while(control.Parent!=null)
{
control=control.Parent;
if(control is SplitPanelHost)
{
host=(SplitPanelHost)control;
host.keyBHeld=false;
return;}}}
//====================
internal static void ClearPendingSelect(IControlElement element)
{
// Same search as ClearPendingOpen; clears the Ctrl+N flag.
Control control;
SplitPanelHost host;

control=null;
host=null;
if(element==null)
{
throw new InvalidArgumentException();}
if(element is TextButton)
{
control=((TextButton)element).GetHostControl();}
else if(element is TextLabel)
{
control=((TextLabel)element).GetOwner();}
else if(element is Widget2)
{
control=((Widget2)element).GetHost();}
else if(element is OutputView)
{
control=((OutputView)element).GetHostControl();}
else if(element is SplitPanelHost)
{
host=(SplitPanelHost)element;
host.keyNHeld=false;
return;}
else
{
control=(Control)element;}
while(control.Parent!=null)
{
control=control.Parent;
if(control is SplitPanelHost)
{
host=(SplitPanelHost)control;
host.keyNHeld=false;
return;}}}
//====================
internal void HandleKeyDown(System.Windows.Forms.KeyEventArgs e)
{
// Requires both panels. Function keys and Escape compare KeyData, so they act only with no
// modifier: F8 expands, Escape restores the split, F9 folds, F10 swaps sides and F12 cycles
// layouts. Each acts once per press; auto-repeats only set SuppressKeyPress.
if(secondaryPanel==null||primaryPanel==null)
{
throw new InvalidStateException();}
if(e.KeyData==Keys.F8)
{
if(f8Held==false)
{
f8Held=true;
ToggleExpansion();}
e.SuppressKeyPress=true;}
else if(e.KeyData==Keys.Escape)
{
if(escapeHeld==false)
{
escapeHeld=true;
CollapseOrExpandLeft();}
e.SuppressKeyPress=true;}
else if(e.KeyData==Keys.F9)
{
if(f9Held==false)
{
f9Held=true;
ToggleFold();}
e.SuppressKeyPress=true;}
else if(e.KeyData==Keys.F10)
{
if(f10Held==false)
{
f10Held=true;
SwapSides();}
e.SuppressKeyPress=true;}
else if(e.KeyData==Keys.F12)
{
if(f12Held==false)
{
f12Held=true;
CycleLayout();}
e.SuppressKeyPress=true;}
else if(e.Modifiers==Keys.Control)
{
if(e.KeyCode==Keys.Home)
{
if(homeHeld==false)
{
homeHeld=true;
if(secondaryPanel.DispatchKeyDown(1048576)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Left)
{
if(secondaryPanel.DispatchKeyDown(2097152)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Right)
{
if(secondaryPanel.DispatchKeyDown(4194304)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.End)
{
if(endHeld==false)
{
endHeld=true;
if(secondaryPanel.DispatchKeyDown(8388608)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.A)
{
if(keyAHeld==false)
{
keyAHeld=true;
if(secondaryPanel.DispatchKeyDown(8)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.B)
{
if(keyBHeld==false)
{
keyBHeld=true;
if(secondaryPanel.DispatchKeyDown(65536)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.C)
{
if(keyCHeld==false)
{
keyCHeld=true;
if(secondaryPanel.DispatchKeyDown(256)==true)
{
e.SuppressKeyPress=true;}
else if(secondaryPanel.DispatchKeyDown(131072)==true)
{
e.SuppressKeyPress=true;}
else if(secondaryPanel.DispatchKeyDown(262144)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.D)
{
if(keyDHeld==false)
{
keyDHeld=true;
if(secondaryPanel.DispatchKeyDown(64)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Delete)
{
if(deleteHeld==false)
{
deleteHeld=true;
if(secondaryPanel.DispatchKeyDown(64)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.E)
{
if(keyEHeld==false)
{
keyEHeld=true;
if(secondaryPanel.DispatchKeyDown(4096)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.N)
{
if(keyNHeld==false)
{
keyNHeld=true;
if(secondaryPanel.DispatchKeyDown(16384)==true)
{
e.SuppressKeyPress=true;}
else if(secondaryPanel.DispatchKeyDown(2)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.O)
{
if(keyOHeld==false)
{
keyOHeld=true;
if(secondaryPanel.DispatchKeyDown(32768)==true)
{
e.SuppressKeyPress=true;}
else if(secondaryPanel.DispatchKeyDown(32)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.P)
{
if(keyPHeld==false)
{
keyPHeld=true;
if(secondaryPanel.DispatchKeyDown(16)==true)
{
e.SuppressKeyPress=true;}
else if(secondaryPanel.DispatchKeyDown(1024)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.R)
{
if(keyRHeld==false)
{
keyRHeld=true;
if(secondaryPanel.DispatchKeyDown(4)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.S)
{
if(keySHeld==false)
{
keySHeld=true;
if(secondaryPanel.DispatchKeyDown(512)==true)
{
e.SuppressKeyPress=true;}
else if(secondaryPanel.DispatchKeyDown(2048)==true)
{
e.SuppressKeyPress=true;}
else if(secondaryPanel.DispatchKeyDown(1)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.U)
{
if(keyUHeld==false)
{
keyUHeld=true;
if(secondaryPanel.DispatchKeyDown(128)==true)
{
e.SuppressKeyPress=true;}
else if(secondaryPanel.DispatchKeyDown(524288)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.V)
{
if(keyVHeld==false)
{
keyVHeld=true;
if(secondaryPanel.DispatchKeyDown(16)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Y)
{
if(keyYHeld==false)
{
keyYHeld=true;
if(secondaryPanel.DispatchKeyDown(8192)==true)
{
e.SuppressKeyPress=true;}
else
{
secondaryPanel.ForwardKey(e.KeyCode);}}
e.SuppressKeyPress=true;}}
else if(e.Modifiers==Keys.Alt)
{
if(e.KeyCode==Keys.Return)
{
if(returnHeld==false)
{
returnHeld=true;
if(secondaryMaximized==false)
{
CollapseCurrentSection();}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Up)
{
if(secondaryMaximized==false)
{
ScrollUp();}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Down)
{
if(secondaryMaximized==false)
{
ScrollDown();}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Home)
{
if(homeHeld==false)
{
homeHeld=true;
if(secondaryMaximized==false)
{
MoveToFirst();}}
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.End)
{
if(endHeld==false)
{
endHeld=true;
if(secondaryMaximized==false)
{
MoveToLast();}}
e.SuppressKeyPress=true;}}
}
//====================
internal void HandleKeyUp(System.Windows.Forms.KeyEventArgs e)
{
// Clears held flags. Letters and navigation keys match on KeyCode, so a release counts even if the
// modifier was let go first, while function keys and Escape still match KeyData. PageUp, PageDown,
// Left and Right are only suppressed.
if(secondaryPanel==null||primaryPanel==null)
{
throw new InvalidStateException();}
if(e.KeyData==Keys.F8)
{
f8Held=false;
e.SuppressKeyPress=true;}
else if(e.KeyData==Keys.Escape)
{
escapeHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyData==Keys.F9)
{
f9Held=false;
e.SuppressKeyPress=true;}
else if(e.KeyData==Keys.F10)
{
f10Held=false;
e.SuppressKeyPress=true;}
else if(e.KeyData==Keys.F12)
{
f12Held=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.PageUp)
{
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.PageDown)
{
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Home)
{
homeHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Left)
{
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Right)
{
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.End)
{
endHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Return)
{
returnHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.A)
{
keyAHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.B)
{
keyBHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.C)
{
keyCHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.D)
{
keyDHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Delete)
{
deleteHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.E)
{
keyEHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.N)
{
keyNHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.O)
{
keyOHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.P)
{
keyPHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.R)
{
keyRHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.S)
{
keySHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.U)
{
keyUHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.V)
{
keyVHeld=false;
e.SuppressKeyPress=true;}
else if(e.KeyCode==Keys.Y)
{
keyYHeld=false;
e.SuppressKeyPress=true;}}
//====================

public bool IsLocked()
{
return true;}

public bool IsReadOnly()
{
return true;}
//====================
public void Update()
{
// Opens one wait level and passes it to each child. On the first level the cursor is saved, the
// wait cursor set, and a message sent to the host's own window, which WndProc handles by applying
// currentCursor.
int i;

waitDepth++;
if(waitDepth==1)
{
savedCursor=currentCursor;
currentCursor=AppEnvironment.WaitCursor;
if(Handle!=IntPtr.Zero)
{
NativeMethods.SendMessageSafe(Handle,32,Handle,(IntPtr)1);}}
if(primaryPanel!=null)
{
primaryPanel.Update();}
if(probes!=null)
{
for(i=0;i<probes.Length;i++)
{
probes[i].Update();}}
if(secondaryPanel!=null){
secondaryPanel.Update();}
if(sideBar!=null){
sideBar.Update();}}

/// <summary>
/// Closes one wait level, throwing if unmatched; at zero the saved cursor returns and is applied
/// the same way.
/// </summary>
public void Repaint()
{
int i;

waitDepth--;
if(waitDepth<0)
{
throw new InvalidStateException();}
if(primaryPanel!=null)
{
primaryPanel.Repaint();}
if(probes!=null)
{
for(i=0;i<probes.Length;i++)
{
probes[i].Repaint();}}
if(secondaryPanel!=null){
secondaryPanel.Repaint();}
if(sideBar!=null){
sideBar.Repaint();}
if(waitDepth==0)
{
currentCursor=savedCursor;
if(Handle!=IntPtr.Zero)
{
NativeMethods.SendMessageSafe(Handle,32,Handle,(IntPtr)1);}}}
//====================

public Cursor GetCursor()
{
// While waiting, returns the cursor that will be restored rather than the wait cursor.
if(currentCursor==AppEnvironment.WaitCursor)
{
return(savedCursor);}
else
{
return(currentCursor);}}
//====================

public void SetCursor(Cursor cursor)
{
// The wait cursor cannot be set directly. During a wait the new cursor only replaces savedCursor
// and appears when the wait ends.
if(cursor==null)
{
throw new InvalidArgumentException();}
if(cursor==AppEnvironment.WaitCursor)
{
throw new InvalidArgumentException();}
if(currentCursor==AppEnvironment.WaitCursor)
{
savedCursor=cursor;
return;}
else
{
currentCursor=cursor;}
if(Handle!=IntPtr.Zero)
{
NativeMethods.SendMessageSafe(Handle,32,Handle,(IntPtr)1);}}
//====================

public int GetLayer()
{
// Wait depth, which SetParent compares with the child's.
return waitDepth;}

/// <summary>
/// On message 32 it assigns currentCursor to Cursor if they differ, then does default handling;
/// other messages pass straight through.
/// </summary>
protected sealed override void WndProc(ref Message m)
{
int message;
message=m.Msg;
if(message==32)
{
if(Cursor!=currentCursor)
{
Cursor=currentCursor;}
base.WndProc(ref m);}
else
{
base.WndProc(ref m);}}

}
