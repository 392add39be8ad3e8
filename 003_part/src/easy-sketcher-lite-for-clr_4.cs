/*
 * Two horizontal bar elements that a host control lays out and paints, each drawing pooled strip
 * bitmaps from StripCache. Every instance adds itself at construction to a per-class static
 * registry array, guarded by a CriticalLock taken by spinning. Setters mark needsRepaint and
 * notify the host (IDockHost.Dock for StaticBar, IMenuHost.AttachMenu for AnimatedBar) unless
 * initializing is set or the Show/Arrange counter is above zero. AnimatedBar adds a timer-driven
 * position that grows a fore-color segment across the bar. Both also keep a nested wait-cursor
 * count through Update and Repaint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

internal sealed class StaticBar:IPointProbe,IControlElement
{
static CriticalLock registryLock;
/// <summary>
/// Null slots are free; the array starts at 1024 slots and grows by 1024 when full.
/// </summary>
static StaticBar[]registry;
static StaticBar()
{
// NB:static class constructor starts here.
registryLock=new CriticalLock();
registry=new StaticBar[1024];
for(var i=0;i<registry.Length;i++)
{
registry[i]=null;
}
// NB:static class constructor ends here. 
}
/// <summary>
/// These overloads default visible and enabled to true and height to 2.
/// </summary>
internal static StaticBar Create(IControlElement parent,Point position,int width)
{
return(Create(parent,position,width,true,true,2));
}
internal static StaticBar Create(IControlElement parent,Point position,int width,bool visible)
{
return(Create(parent,position,width,visible,true,2));
}
internal static StaticBar Create(IControlElement parent,Point position,int width,bool visible,bool enabled)
{
return(Create(parent,position,width,visible,enabled,2));
}
internal static StaticBar Create(IControlElement parent,Point position,int width,bool visible,bool enabled,int height)
{
StaticBar bar;
bar=null;
bar=new StaticBar(parent,position,width,visible,enabled,height);
// The bar is handed to the parent through SetParent once it is fully built.
parent.SetParent(bar);
return(bar);
}
Color backColor=Color.Black;
/// <summary>
/// While true, setters skip the host notification; the constructor clears it last.
/// </summary>
bool initializing=true;
Cursor savedCursor=Cursors.Default;
Cursor currentCursor=Cursors.Default;
/// <summary>
/// pressed is the state SetEnabled writes (true keeps it true), and dragging is the state
/// SetVisible writes.
/// </summary>
bool pressed=true;
bool dragging=true;
Size size=new Size();
Point location=new Point();
int thickness=1;
Control host;
/// <summary>
/// Nesting depth: Show raises it and Arrange lowers it; notifications and drawing happen only at
/// zero.
/// </summary>
int suspendCount;
PooledBitmap strip;
int waitCount;
StaticBar(IControlElement parent,Point position,int width,bool visible,bool enabled,int height)
{
if(width<1)
{
throw new InvalidArgumentException();
}
if(height<1)
{
throw new InvalidArgumentException();
}
if(object.ReferenceEquals(parent,null))
{
throw new InvalidArgumentException();
}
if(!(parent is IDockHost))
{
throw new InvalidArgumentException();
}
// Show suspends notifications during setup; the matching Arrange below still runs with
// initializing true, so construction ends without a host call.
Show();
thickness=height;
location=position;
// The explicit cast throws InvalidCastException if the parent is an IDockHost but not a Control.
host=(Control)parent;
size=new Size(width,thickness);
strip=(StripCache.GetHorizontalStrip(backColor,thickness));
SetVisible(visible);
SetEnabled(enabled);
Arrange();
Register(this);
initializing=false;
}
/// <summary>
/// NB:only to be called by class constructor.
/// </summary>
static void Register(StaticBar bar)
{
// A non-zero lockToken marks that the lock is held, which decides whether the catch block must
// release it.
var lockToken=0;
StaticBar[]oldRegistry=null;
if(object.ReferenceEquals(bar,null))
{
throw new InvalidArgumentException();
}
try
{
do
{
// Spins until TryEnter sets the token to non-zero.
registryLock.TryEnter(ref lockToken);
}while(lockToken==0);
{var count=registry.Length;for(var i=0;i<count;i++){if(object.ReferenceEquals(registry[i],bar))
{
// Adding the same bar twice throws here; the catch below releases the lock and does not rethrow.
throw new InvalidStateException();
}
}
}{var count=registry.Length;for(var i=0;i<count;i++){if(object.ReferenceEquals(registry[i],null))
{
registry[i]=bar;
registryLock.Exit(lockToken);
return;
}
}
}//No free slots.
// Full registry: with 1024 slots the new array has 2048, entries 0..1023 are copied, and the bar
// takes slot 1024.
oldRegistry=registry;
registry=new StaticBar[oldRegistry.Length+1024];
{{var count=oldRegistry.Length;for(var i=0;i<count;i++){registry[i]=oldRegistry[i];oldRegistry[i]=null;
}
}
}registry[oldRegistry.Length]=bar;
{{var count=registry.Length;for(var i=(oldRegistry.Length+1);i<count;i++){registry[i]=null;}
}
}oldRegistry=null;
registryLock.Exit(lockToken);
return;
}
catch(Exception)
{
if(lockToken!=0)
{
registryLock.Exit(lockToken);
}
}
}
public Point Location()
{
return(location);
}
public Control GetHost()
{
return(host);
}
public Size ElementSize()
{
return(size);
}
public void SetLocation(Point value)
{
// Geometry changes pass true to Dock; state and color changes pass false.
location=value;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IDockHost).Dock(this,true);
}
}
}
public void SetSize(Size value)
{
if(value!=size)
{
Show();
// SetLeft changes the width and SetTop the height.
SetLeft(value.Width);
SetTop(value.Height);
Arrange();
}
}
public void SetLeft(int width)
{
if(width<1)
{
throw new InvalidArgumentException();
}
if(width!=size.Width)
{
Show();
size=new Size(width,thickness);
Arrange();
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IDockHost).Dock(this,true);
}
}
}
}
public void SetTop(int value)
{
if(value!=thickness)
{
// Only the current thickness is accepted, so the height set at construction cannot change.
throw new InvalidArgumentException();
}
if(value!=size.Height)
{
Show();
size=new Size(size.Width,thickness);
if(object.ReferenceEquals(strip,null))
{
strip=(StripCache.GetHorizontalStrip(backColor,thickness));
}
else
{
// The old strip is released before a new one is taken for the same color and thickness.
StripCache.ReleaseHorizontalStrip(strip);
strip=(StripCache.GetHorizontalStrip(backColor,thickness));
}
Arrange();
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IDockHost).Dock(this,true);
}
}
}
}
public int Width()
{
return(size.Width);
}
public int Height()
{
return(size.Height);
}
public bool IsPressed()
{
return(pressed);
}
public void Deactivate()
{
if(pressed==false)
{
// Sets pressed back to true, the state that lets the bar draw and accept points.
pressed=true;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IDockHost).Dock(this,false);
}
}
}
}
public void Reset()
{
if(pressed==true)
{
// Clearing pressed hides the bar from Draw and AcceptsPoint.
pressed=false;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IDockHost).Dock(this,false);
}
}
}
}
/// <summary>
/// This toggles the pressed state. SetEnabled maps true to Deactivate and false to Reset.
/// </summary>
public void Activate()
{
if(pressed==false)
{
Deactivate();
}
else
{
Reset();
}
}
public void SetEnabled(bool value)
{
// true maps to Deactivate (pressed = true) and false to Reset (pressed = false).
if(value==true)
{
Deactivate();
}
else
{
Reset();
}
}
public bool IsEnabled()
{
var result=true;
// Enabled and active state come from the host, not from this bar's own flags.
result=((host as IControlElement)).IsEnabled();
return(result);
}
public bool IsActive()
{
var result=true;
result=((host as IControlElement)).IsActive();
return(result);
}
public bool IsDragging()
{
return(dragging);
}
public void BeginDrag()
{
if(dragging==false)
{
dragging=true;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IDockHost).Dock(this,false);
}
}
}
}
public void EndDrag()
{
if(dragging==true)
{
dragging=false;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IDockHost).Dock(this,false);
}
}
}
}
public void Collapse()
{
// Toggles dragging: false becomes true and true becomes false.
if(dragging==false)
{
BeginDrag();
}
else
{
EndDrag();
}
}
public void SetVisible(bool value)
{
// The visible flag is kept in dragging: true calls BeginDrag and false calls EndDrag.
if(value==true)
{
BeginDrag();
}
else
{
EndDrag();
}
}
/// <summary>
///displayrectangle
/// </summary>
internal Rectangle GetBounds()
{
var bounds=new Rectangle(this.Location(),this.ElementSize());
return(bounds);
}
public bool AcceptsPoint(Point point)
{
var result=false;
// A point is accepted only inside the bounds, with pressed set and the host active.
if(GetBounds().Contains(point)==true)
{
if((IsPressed()==true))
{
if((IsActive()==true))
{
result=true;
}
else
{
result=false;
}
}
else
{
result=false;
}
}
else
{
result=false;
}
return(result);
}
public void Draw(Graphics graphics,Rectangle clip)
{
// Drawing is skipped while suspended, while pressed is false, while the host is inactive, or when
// the clip misses the bounds.
if(suspendCount!=0)
{
return;
}
if(!IsPressed())
{
return;
}
if(!IsActive())
{
return;
}
if(!clip.IntersectsWith(new Rectangle(this.Location(),this.ElementSize())))
{
return;
}
Render(graphics,clip);
}
void Render(Graphics graphics,Rectangle clip)
{
if(suspendCount!=0)
{
return;
}
if(!IsPressed())
{
return;
}
if(!IsActive())
{
return;
}
// Clearing needsRepaint here means a later Arrange back to zero does not notify the host again for
// the same change.
needsRepaint=false;
if(!object.ReferenceEquals(graphics,null))
{
{
// One strip covers the whole bar rectangle.
StripCache.DrawTiled(graphics,clip,(strip),this.Location().X,this.Location().Y,this.Width(),this.Height());
}
}
}
public void Show()
{
suspendCount=checked(suspendCount+1);
}
public void Arrange()
{
// An Arrange without a matching Show drives the count below zero and throws.
suspendCount=checked(suspendCount-1);
if(suspendCount<0)
{
throw new InvalidStateException();
}
if(suspendCount==0)
{
if((needsRepaint==true)&&(initializing==false))
{
(host as IDockHost).Dock(this,false);
}
}
}
public void SetParent(IControlElement parent)
{
// Bars cannot take children; this always throws.
throw new InvalidStateException();
}
bool needsRepaint;
public void SetBackColor(Color value)
{
if(value!=backColor)
{
backColor=value;
StripCache.ReleaseHorizontalStrip(strip);
strip=(StripCache.GetHorizontalStrip(backColor,thickness));
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IDockHost).Dock(this,false);
}
}
}
}
/// <summary>
/// Returns the Show/Arrange nesting depth.
/// </summary>
public int GetKind()
{
return(suspendCount);
}
public bool IsLocked()
{
return(false);
}
public bool IsReadOnly()
{
return(false);
}
public void Update()
{
checked
{
// Nested wait cursor: the first Update saves the current cursor and switches to the wait cursor;
// after two Updates and one Repaint it is still the wait cursor.
++waitCount;
}
if(waitCount==1)
{
savedCursor=currentCursor;
currentCursor=(AppEnvironment.WaitCursor);
}
}
public void Repaint()
{
checked
{
--waitCount;
}
if(waitCount<0)
{
throw new InvalidStateException();
}
if(waitCount==0)
{
// The last Repaint restores the cursor saved by the first Update.
currentCursor=savedCursor;
}
}
public Cursor GetCursor()
{
// While the wait cursor is showing, callers see the cursor that will be restored.
if(currentCursor==(AppEnvironment.WaitCursor))
{
return(savedCursor);
}
else
{
return(currentCursor);
}
}
public void SetCursor(Cursor value)
{
if(value==null)
{
throw new InvalidArgumentException();
}
if(value==(AppEnvironment.WaitCursor))
{
throw new InvalidArgumentException();
}
// During a wait the new cursor goes into savedCursor, so the final Repaint applies it.
if(currentCursor==(AppEnvironment.WaitCursor))
{
savedCursor=value;
}
else
{
currentCursor=value;
}
}
public int GetLayer()
{
// Returns the wait-cursor nesting depth.
return(waitCount);
}
}
internal sealed class AnimatedBar:IStyledElement,IControlElement
{
static CriticalLock registryLock;
static AnimatedBar[]registry;
/// <summary>
/// The code below uses the literal 3 rather than this constant.
/// </summary>
internal const int BarThickness=3;
bool needsRepaint;
CallbackTimer timer;
/// <summary>
/// 0 means the animation is stopped; while running it cycles through 1..Width().
/// </summary>
int position;
PooledBitmap backStrip;
PooledBitmap foreStrip;
PooledBitmap borderStrip;
static AnimatedBar()
{
// NB:static class constructor starts here.
registryLock=new CriticalLock();
registry=new AnimatedBar[1024];
for(var i=0;i<registry.Length;i++)
{
registry[i]=null;
}
// NB:static class constructor ends here. 
}
internal static AnimatedBar Create(IControlElement parent,Point location,int width)
{
return(Create(parent,location,width,true,true));
}
internal static AnimatedBar Create(IControlElement parent,Point location,int width,bool visible)
{
return(Create(parent,location,width,visible,true));
}
internal static AnimatedBar Create(IControlElement parent,Point location,int width,bool visible,bool enabled)
{
AnimatedBar bar;
bar=null;
bar=new AnimatedBar(parent,location,width,visible,enabled);
parent.SetParent(bar);
return(bar);
}
Color backColor=Color.Black;
Color foreColor=Color.Red;
Color borderColor=Color.White;
bool initializing=true;
Cursor savedCursor=Cursors.Default;
Cursor currentCursor=Cursors.Default;
bool pressed=true;
bool dragging=true;
Size size=new Size();
Point location=new Point();
AnimatedBar(IControlElement parent,Point position,int width,bool visible,bool enabled)
{
// Only a zero width is rejected here; the parent must be non-null and an IMenuHost.
if(width==0)
{
throw new InvalidArgumentException();
}
if(object.ReferenceEquals(parent,null))
{
throw new InvalidArgumentException();
}
if(!(parent is IMenuHost))
{
throw new InvalidArgumentException();
}
Show();
location=position;
host=(Control)parent;
// Height is fixed at 3, matching the three strips taken just below.
size=new Size(width,3);
backStrip=(StripCache.GetHorizontalStrip(backColor,3));
foreStrip=(StripCache.GetHorizontalStrip(foreColor,3));
borderStrip=(StripCache.GetHorizontalStrip(borderColor,3));
SetVisible(visible);
SetEnabled(enabled);
Arrange();
// Each timer tick calls OnTimerTick; ShowBorder and HideBorder resume and pause the timer.
timer=new CallbackTimer(new System.Threading.TimerCallback(OnTimerTick),null,50,false);
Register(this);
initializing=false;
}
/// <summary>
/// NB:only to be called by class constructor.
/// </summary>
static void Register(AnimatedBar bar)
{
var lockToken=0;
AnimatedBar[]oldRegistry=null;
if(object.ReferenceEquals(bar,null))
{
throw new InvalidArgumentException();
}
try
{
do
{
registryLock.TryEnter(ref lockToken);
}while(lockToken==0);
{var count=registry.Length;for(var i=0;i<count;i++){if(object.ReferenceEquals(registry[i],bar))
{
throw new InvalidStateException();
}
}
}{var count=registry.Length;for(var i=0;i<count;i++){if(object.ReferenceEquals(registry[i],null))
{
registry[i]=bar;
registryLock.Exit(lockToken);
return;
}
}
}//No free slots.
oldRegistry=registry;
registry=new AnimatedBar[oldRegistry.Length+1024];
{{var count=oldRegistry.Length;for(var i=0;i<count;i++){registry[i]=oldRegistry[i];oldRegistry[i]=null;
}
}
}registry[oldRegistry.Length]=bar;
{{var count=registry.Length;for(var i=(oldRegistry.Length+1);i<count;i++){registry[i]=null;}
}
}oldRegistry=null;
registryLock.Exit(lockToken);
return;
}
catch(Exception)
{
if(lockToken!=0)
{
registryLock.Exit(lockToken);
}
}
}
int suspendCount;
void OnTimerTick(object state)
{
// Ticks do nothing while stopped, so a tick that arrives after HideBorder leaves position at 0.
if((position!=0))
{
checked
{
++position;
}
// Wraps past the width: with width 100, position goes 99, 100, then 101 becomes 1.
if(position>this.Width())
{
position=1;
}
needsRepaint=true;
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
/// <summary>
///starttheanimation.
///shouldalreadybeinitialised.
/// </summary>
public void ShowBorder()
{
// Starts at 1 so that OnTimerTick, which ignores position 0, advances it.
if(position==0)
{
position=1;
needsRepaint=true;
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
timer.Resume();
}
}
/// <summary>
///stoptheanimation.
///shouldalreadybeinitialised.
/// </summary>
public void HideBorder()
{
if(position!=0)
{
// Setting 0 stops the sweep, and Render then draws only the back strip.
position=0;
timer.Pause();
needsRepaint=true;
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
public Point Location()
{
return(location);
}
public Control GetHost()
{
return(host);
}
public Size ElementSize()
{
return(size);
}
Control host;
public void SetLocation(Point value)
{
location=value;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,true);
}
}
}
public void SetSize(Size value)
{
if(value!=size)
{
Show();
// The finally keeps Show and Arrange balanced even when SetLeft or SetTop throws.
try
{
SetLeft(value.Width);
SetTop(value.Height);
}
finally
{
Arrange();
}
}
}
public void SetLeft(int width)
{
if(width<1)
{
throw new InvalidArgumentException();
}
if(width!=size.Width)
{
Show();
size=new Size(width,size.Height);
Arrange();
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,true);
}
}
}
}
public void SetTop(int value)
{
// Only the fixed height 3 is accepted.
if(value!=3)
{
throw new InvalidArgumentException();
}
if(value!=size.Height)
{
Show();
size=new Size(size.Width,value);
Arrange();
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,true);
}
}
}
}
public int Width()
{
return(size.Width);
}
public int Height()
{
return(size.Height);
}
public bool IsPressed()
{
return(pressed);
}
public void Deactivate()
{
if(pressed==false)
{
pressed=true;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
}
public void Reset()
{
if(pressed==true)
{
pressed=false;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
}
public void Activate()
{
if(pressed==false)
{
Deactivate();
}
else
{
Reset();
}
}
public void SetEnabled(bool value)
{
if(value==true)
{
Deactivate();
}
else
{
Reset();
}
}
public bool IsEnabled()
{
var result=true;
result=((host as IControlElement)).IsEnabled();
return(result);
}
public bool IsActive()
{
var result=true;
result=((host as IControlElement)).IsActive();
return(result);
}
public bool IsDragging()
{
return(dragging);
}
public void BeginDrag()
{
if(dragging==false)
{
dragging=true;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
}
public void EndDrag()
{
if(dragging==true)
{
dragging=false;
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
}
public void Collapse()
{
if(dragging==false)
{
BeginDrag();
}
else
{
EndDrag();
}
}
public void SetVisible(bool value)
{
if(value==true)
{
BeginDrag();
}
else
{
EndDrag();
}
}
/// <summary>
///displayrectangle
/// </summary>
internal Rectangle GetBounds()
{
var bounds=new Rectangle(this.Location(),this.ElementSize());
return(bounds);
}
public bool AcceptsPointer(Point point)
{
var result=false;
if(GetBounds().Contains(point)==true)
{
if((IsPressed()==true))
{
if((IsActive()==true))
{
result=true;
}
else
{
result=false;
}
}
else
{
result=false;
}
}
else
{
result=false;
}
return(result);
}
public void Draw(Graphics graphics,Rectangle clip)
{
if(suspendCount!=0)
{
return;
}
if(!IsPressed())
{
return;
}
if(!IsActive())
{
return;
}
if(!clip.IntersectsWith(new Rectangle(this.Location(),this.ElementSize())))
{
return;
}
Render(graphics,clip);
}
void Render(Graphics graphics,Rectangle clip)
{
if(suspendCount!=0)
{
return;
}
if(!IsPressed())
{
return;
}
if(!IsActive())
{
return;
}
needsRepaint=false;
if(!object.ReferenceEquals(graphics,null))
{
// Running: for width 100 and position 30, the border strip covers the left 70 pixels and the fore
// strip the rightmost 30.
if((position>0))
{
if((position<this.Width()))
{
{
StripCache.DrawTiled(graphics,clip,(borderStrip),this.Location().X,this.Location().Y,(this.Width()-position),this.Height());
}
{
StripCache.DrawTiled(graphics,clip,(foreStrip),(this.Location().X+(this.Width()-position)),this.Location().Y,position,this.Height());
}
}
else
{
{
// Once position reaches the width, the fore strip fills the whole bar.
StripCache.DrawTiled(graphics,clip,(foreStrip),this.Location().X,this.Location().Y,this.Width(),this.Height());
}
}
}
else
{
{
// Stopped (position 0): the whole bar shows the back strip.
StripCache.DrawTiled(graphics,clip,(backStrip),this.Location().X,this.Location().Y,this.Width(),this.Height());
}
}
}
}
public void Show()
{
suspendCount=checked(suspendCount+1);
}
public void Arrange()
{
suspendCount=checked(suspendCount-1);
if(suspendCount<0)
{
throw new InvalidStateException();
}
if(suspendCount==0)
{
if((needsRepaint==true)&&(initializing==false))
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
public void SetParent(IControlElement parent)
{
throw new InvalidStateException();
}
public void SetBackColor(Color value)
{
if(value!=backColor)
{
backColor=value;
// Each color owns its own strip, released before a new one is taken at height 3.
StripCache.ReleaseHorizontalStrip(backStrip);
backStrip=(StripCache.GetHorizontalStrip(value,3));
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
}
public void SetForeColor(Color value)
{
if(value!=foreColor)
{
foreColor=value;
StripCache.ReleaseHorizontalStrip(foreStrip);
foreStrip=(StripCache.GetHorizontalStrip(value,3));
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
}
public void SetBorderColor(Color value)
{
if(value!=borderColor)
{
borderColor=value;
StripCache.ReleaseHorizontalStrip(borderStrip);
borderStrip=(StripCache.GetHorizontalStrip(value,3));
needsRepaint=true;
if(initializing==false)
{
if(suspendCount==0)
{
(host as IMenuHost).AttachMenu(this,false);
}
}
}
}
public int GetKind()
{
return(suspendCount);
}
public bool IsLocked()
{
return(false);
}
public bool IsReadOnly()
{
// Unlike StaticBar, this bar reports itself as read-only.
return(true);
}
int waitCount;
public void Update()
{
checked
{
++waitCount;
}
// Same nested wait-cursor count as in StaticBar: only the first Update saves the cursor, and only
// the last Repaint restores it.
if(waitCount==1)
{
savedCursor=currentCursor;
currentCursor=(AppEnvironment.WaitCursor);
}
}
public void Repaint()
{
checked
{
--waitCount;
}
if(waitCount<0)
{
throw new InvalidStateException();
}
if(waitCount==0)
{
currentCursor=savedCursor;
}
}
public Cursor GetCursor()
{
if(currentCursor==(AppEnvironment.WaitCursor))
{
return(savedCursor);
}
else
{
return(currentCursor);
}
}
public void SetCursor(Cursor value)
{
if(value==null)
{
throw new InvalidArgumentException();
}
if(value==(AppEnvironment.WaitCursor))
{
throw new InvalidArgumentException();
}
if(currentCursor==(AppEnvironment.WaitCursor))
{
savedCursor=value;
}
else
{
currentCursor=value;
}
}
public int GetLayer()
{
return(waitCount);
}
}
