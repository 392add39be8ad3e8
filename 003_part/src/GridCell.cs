/*
 * Keeps a 3×3 grid of nine same-sized image tiles, composes them onto one surface bitmap, and lets
 * a pointer select one tile, which is marked with a highlight. ReplaceCells (usually reached
 * through SetCells) installs the tiles, and RebuildSurface rescales and recomposes them when the
 * control's size changes. Location, size and state changes are batched by the Show/Arrange counter
 * and reported to the host through IClickable.SetHitTarget. IsHit and IsOver turn a point into a
 * tile index through SelectAt and Select, and selection changes are sent on to the owning
 * CollapsiblePanel and the callback. Update/Repaint keep a separate busy counter that swaps in the
 * wait cursor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal sealed class GridCell:ControlBase,IPointerTarget,IControlElement
{
// Fields
private bool activatePanel=true;
/// <summary>
/// Found the first time it is needed and then cached; stays null if FindOwningPanel finds nothing.
/// </summary>
private CollapsiblePanel owningPanel=null;
private bool allowWhileBusy=false;
private bool needsRedraw=false;

/// <summary>
/// Nesting depth of Update/Repaint. While it is nonzero, hits do not change the selection unless
/// allowWhileBusy is set.
/// </summary>
private int busyDepth=0;
/// <summary>
/// Holds the cursor to restore when busyDepth returns to zero; it also receives SetCursor calls
/// made while busy.
/// </summary>
private System.Windows.Forms.Cursor savedCursor=Cursors.Default;
private System.Windows.Forms.Cursor currentCursor=Cursors.Default;
private CellCallback callback=null;

public const uint DefaultFlags=0U;
/// <summary>
/// Passed unchanged to every surface create, resize and compose call.
/// </summary>
private uint flags;
private System.Windows.Forms.Control host=null;

/// <summary>
/// True until the constructor has registered the cell. While it is set, Arrange does no redraw work
/// and no host notifications are sent.
/// </summary>
private bool initializing=true;
/// <summary>
/// Gates drawing and hit testing together with the host's IsActive. Deactivate sets it and Reset
/// clears it.
/// </summary>
private bool pressed=true;
private Size size=new Size(0,0);
private bool visible=true;
/// <summary>
/// Nesting depth of Show/Arrange. Host notifications and drawing are held back until it is zero.
/// </summary>
private int updateDepth=0;
/// <summary>
/// Created lazily by RebuildSurface; stays null until ReplaceCells or an Arrange with a pending
/// redraw runs after construction.
/// </summary>
private PooledBitmap surface=null;
/// <summary>
/// The nine tiles as installed, in row-major order. Either all are set or all are null, so cells[0]
/// stands for the set.
/// </summary>
private PixelBuffer[] cells=new PixelBuffer[9]{null,null,null,null,null,null,null,null,null};
/// <summary>
/// The tile-sized version of each tile that is actually composed. An entry is the same object as
/// its cells entry when the native size already equals the tile size.
/// </summary>
private PixelBuffer[] scaledCells=new PixelBuffer[9]{null,null,null,null,null,null,null,null,null};
/// <summary>
/// Scaled buffers that are no longer in use, kept so the next rescale can StampMasked into them
/// instead of creating a new one with Contrast.
/// </summary>
private PixelBuffer[] spareCells=new PixelBuffer[9]{null,null,null,null,null,null,null,null,null};
/// <summary>
/// Left edges of the three columns and top edges of the three rows. TryDispatchEightRefs fills them
/// from the surface size.
/// </summary>
private int columnLeft0=0;
private int columnLeft1=0;
private int columnLeft2=0;
private int rowTop0=0;
private int rowTop1=0;
private int rowTop2=0;
/// <summary>
/// Row-major tile index, index = row*3 + column, so 5 is row 1, column 2.
/// </summary>
private int selectedIndex=0;
private Point location=new Point(0,0);
private static CriticalLock registryLock;
/// <summary>
/// Process-wide table of constructed cells, guarded by registryLock; free slots are null.
/// </summary>
private static GridCell[] registry;
public delegate void CellCallback(GridCell cell);

// Static initializer
static GridCell()
{
GridCell.registryLock=new CriticalLock();

// Starts with 1024 slots and grows by 1024 each time it fills.
GridCell.registry=new GridCell[1*1024];
for(int index=0;index<GridCell.registry.Length;index++)
GridCell.registry[index]=(GridCell)null;
}

internal static GridCell Create(IControlElement parent,uint flags,Point location,Size size)
{return GridCell.CreateCore(parent,flags,location,size,(CellCallback)null,true,true,true);}

internal static GridCell CreateWithHandler(IControlElement parent,uint flags,Point location,Size size,CellCallback handler)
{return GridCell.CreateCore(parent,flags,location,size,handler,true,true,true);}

internal static GridCell CreateWithHandlerFlag(IControlElement parent,uint flags,Point location,Size size,CellCallback handler,bool visible)
{return GridCell.CreateCore(parent,flags,location,size,handler,visible,true,true);}

internal static GridCell CreateWithOptions(IControlElement parent,uint flags,Point location,Size size,CellCallback handler,bool visible,bool enabled)
{return GridCell.CreateCore(parent,flags,location,size,handler,visible,enabled,true);}

/// <summary>
/// Rejects a null parent. After construction it calls parent.SetParent with the new cell. The
/// constructor also casts parent to Control, so parent must be a Control as well.
/// </summary>
internal static GridCell CreateCore(IControlElement parent,uint flags,Point location,Size size,CellCallback handler,
	bool visible,bool enabled,bool activate)
{
GridCell cell=null;

if(parent==null)
throw new InvalidArgumentException();

cell=new GridCell(parent,flags,location,size,handler,visible,enabled,activate);

parent.SetParent(cell);

return cell;
}

// Methods
private GridCell(IControlElement parent,uint flags,Point location,Size size,CellCallback handler,
	bool visible,bool enabled,bool activate)
{
// Opens an update batch so that the setters below only record state; the matching Arrange closes
// it while initializing is still true, so no surface is built here.
this.Show();
this.callback=handler;
this.host=(Control)parent;
this.flags=flags;
this.activatePanel=activate;
// Starts at 1×1 so SetSize sees a change for any other size; a requested width or height below 1
// makes SetLeft or SetTop throw.
this.size=new Size(1,1);
this.SetLocation(location);
this.SetSize(size);
this.SetVisible(visible);
this.SetEnabled(enabled);
this.Arrange();

GridCell.Register(this);
// Cleared only after registration, so host notifications begin with the first change made after
// construction.
this.initializing=false;
}

private static void Register(GridCell cell)
{int token=0;
GridCell[] previous=null;

if(cell==null)
throw new InvalidArgumentException();

try
{
do
{
// Spins until TryEnter hands back a nonzero token; that token must be passed to Exit.
GridCell.registryLock.TryEnter(ref token);
}
while(token==0);

// Registering the same instance twice throws here, but the catch below releases the lock and
// swallows the exception, so Register returns normally.
for(int index=0;index<GridCell.registry.Length;index++)
{
if((object)GridCell.registry[index]==(object)cell)
	throw new InvalidStateException();
}

for(int index=0;index<GridCell.registry.Length;index++)
{
if(GridCell.registry[index]==null)
{
GridCell.registry[index]=cell;
GridCell.registryLock.Exit(token);
return;
}
}

// Reached only when every slot is full. For example, with 1024 full slots the table becomes 2048
// long and the cell lands in slot 1024.
previous=GridCell.registry;
GridCell.registry=new GridCell[previous.Length+1024];

for(int index=0;index<previous.Length;index++)
{
GridCell.registry[index]=previous[index];
previous[index]=null;
}

GridCell.registry[previous.Length]=cell;

for(int index=previous.Length+1;index<GridCell.registry.Length;index++)
GridCell.registry[index]=null;

previous=null;
GridCell.registryLock.Exit(token);
}
catch(Exception)
{
// The token is zero only if the lock was never taken, so Exit runs only when the lock was entered.
if(token!=0)
GridCell.registryLock.Exit(token);
}

return;}

public Point Location()
{return this.location;}

internal PixelBuffer GetCell(uint index)
{
// The ulong cast makes the bounds test a single comparison. The result is what Desaturate(6U)
// returns for the stored tile, not the stored tile itself, or null when no tiles are loaded.
if((ulong)index>=(ulong)this.cells.Length)
throw new InvalidArgumentException();

return (this.cells[(int)index]!=null)?(this.cells[(int)index].Desaturate(6U)):null;
}

public Size ElementSize()
{return this.size;}

internal int SelectedIndex()
{return this.selectedIndex;}

private void NotifySelectionChanged()
{
// The callback and ActivateSection run only when an owning panel was found, so a cell with no
// panel, or with activatePanel false, never calls its callback.
if(this.activatePanel && this.Host()!=null && this.owningPanel==null)
this.owningPanel=CollapsiblePanel.FindOwningPanel((IControlElement)(this.host));

if(this.owningPanel!=null)
{
this.owningPanel.CountPopupEntry();

if(this.callback!=null)
this.callback(this);

TitledStackPanel.ActivateSection((IControlElement)(this.host));
}

return;}

private void ApplySelectionHighlight()
{bool toggled=false;

// Maps index to column index%3 and row index/3. For example, 7 uses columnLeft1 and rowTop2. The
// extent always comes from scaledCells[0], since all tiles share one size. Requires a surface, and
// throws if the surface call reports failure or if the index is outside 0–8.
switch(this.selectedIndex)
{
case 0:

if(!this.surface.TryInvokeFiveIntsRefBool(this.columnLeft0,this.rowTop0,
	this.scaledCells[0].GetOriginX(),this.scaledCells[0].GetOriginY(),2,ref toggled))
	throw new InvalidStateException();

break;

case 1:

if(!this.surface.TryInvokeFiveIntsRefBool(this.columnLeft1,this.rowTop0,
	this.scaledCells[0].GetOriginX(),this.scaledCells[0].GetOriginY(),2,ref toggled))
	throw new InvalidStateException();

break;

case 2:

if(!this.surface.TryInvokeFiveIntsRefBool(this.columnLeft2,this.rowTop0,
	this.scaledCells[0].GetOriginX(),this.scaledCells[0].GetOriginY(),2,ref toggled))
	throw new InvalidStateException();

break;

case 3:

if(!this.surface.TryInvokeFiveIntsRefBool(this.columnLeft0,this.rowTop1,
	this.scaledCells[0].GetOriginX(),this.scaledCells[0].GetOriginY(),2,ref toggled))
	throw new InvalidStateException();

break;

case 4:

if(!this.surface.TryInvokeFiveIntsRefBool(this.columnLeft1,this.rowTop1,
	this.scaledCells[0].GetOriginX(),this.scaledCells[0].GetOriginY(),2,ref toggled))
	throw new InvalidStateException();

break;

case 5:

if(!this.surface.TryInvokeFiveIntsRefBool(this.columnLeft2,this.rowTop1,
	this.scaledCells[0].GetOriginX(),this.scaledCells[0].GetOriginY(),2,ref toggled))
	throw new InvalidStateException();

break;

case 6:

if(!this.surface.TryInvokeFiveIntsRefBool(this.columnLeft0,this.rowTop2,
	this.scaledCells[0].GetOriginX(),this.scaledCells[0].GetOriginY(),2,ref toggled))
	throw new InvalidStateException();

break;

case 7:

if(!this.surface.TryInvokeFiveIntsRefBool(this.columnLeft1,this.rowTop2,
	this.scaledCells[0].GetOriginX(),this.scaledCells[0].GetOriginY(),2,ref toggled))
	throw new InvalidStateException();

break;

case 8:

if(!this.surface.TryInvokeFiveIntsRefBool(this.columnLeft2,this.rowTop2,
	this.scaledCells[0].GetOriginX(),this.scaledCells[0].GetOriginY(),2,ref toggled))
	throw new InvalidStateException();

break;

default:
throw new InvalidStateException();}

return;}

/// <summary>
/// Does nothing when the index is unchanged, so the callback only fires on a real change. The index
/// is not range-checked; with tiles loaded, a value outside 0–8 throws from ApplySelectionHighlight
/// after it has been stored.
/// </summary>
internal void Select(int index)
{
if(index!=this.selectedIndex)
{
// Runs the same highlight call on the old tile before the index changes, and again on the new one
// afterwards.
if(this.scaledCells[0]!=null &&
	(this.selectedIndex>=0 && this.selectedIndex<=8))
this.ApplySelectionHighlight();

this.selectedIndex=index;

if(this.scaledCells[0]!=null)
{
this.ApplySelectionHighlight();
this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
	((IClickable)(this.host)).SetHitTarget(this,false);
}

this.NotifySelectionChanged();}

return;}

public void SetLocation(Point value)
{
this.location=value;
this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
((IClickable)(this.host)).SetHitTarget(this,true);

return;}

public void SetSize(Size value)
{
// Wraps both edge setters in one batch, so a change to width and height together causes at most
// one rebuild in the final Arrange.
if(value.Width!=this.Width() || value.Height!=this.Height())
{
this.Show();

this.SetLeft(value.Width);
this.SetTop(value.Height);

this.Arrange();
}

return;}

public void SetLeft(int value)
{
// Width and height must be at least 1; zero or a negative value throws.
if(value<1)
throw new InvalidArgumentException();

if(value!=this.size.Width)
{
this.Show();

this.size=new Size(value,this.size.Height);

this.needsRedraw=true;
this.Arrange();

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
	((IClickable)(this.host)).SetHitTarget(this,true);
}

return;}

public void SetTop(int value)
{
if(value<1)
throw new InvalidArgumentException();

if(value!=this.size.Height)
{
this.Show();

this.size=new Size(this.size.Width,value);

this.needsRedraw=true;
this.Arrange();

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
	((IClickable)(this.host)).SetHitTarget(this,true);
}

return;}

public Control Host()
{return this.host;}

private void RebuildSurface()
{int tileWidth=0;
int tileHeight=0;

// First call only creates a blank surface at the current size and returns. Tiles are composed into
// it later by ReplaceCells.
if(this.surface==null)
{
this.surface=PooledBitmap.CreateWithFormat(9U,this.Width(),this.Height(),this.flags);
return;
}
else if(this.surface.GetOriginX()!=this.Width() || this.surface.GetOriginY()!=this.Height())
{
// Size changed with tiles loaded: resize, recompute the tile size and grid offsets for the new
// surface size, then rescale and recompose.
if(this.cells[0]!=null)
{
this.surface.ResizeAndFill(9U,this.Width(),this.Height(),this.flags);

if(!(this.cells[0].TryDispatchEightRefs(this.surface.GetOriginX(),this.surface.GetOriginY(),ref tileWidth,ref tileHeight,ref this.columnLeft0,
	ref this.columnLeft1,ref this.columnLeft2,ref this.rowTop0,ref this.rowTop1,ref this.rowTop2,false)))
	throw new InvalidStateException();

// Case where the tiles are composed at their native size. They only need scaled copies if the new
// tile size differs, and each copy reuses a spare buffer when one exists.
if(this.scaledCells[0]==this.cells[0])
{
if(this.cells[0].GetOriginX()!=tileWidth || this.cells[0].GetOriginY()!=tileHeight)
{
for(int index=0;index<this.cells.Length;index++)
{
if(this.spareCells[index]!=null)
{
this.scaledCells[index]=this.spareCells[index];
this.spareCells[index]=null;
if(!(this.cells[index].StampMasked(6U,this.scaledCells[index] as PooledBitmap,tileWidth,
	tileHeight)))
	throw new InvalidStateException();
}
else
{
this.scaledCells[index]=this.cells[index].Contrast(6U,tileWidth,tileHeight);
if(this.scaledCells[index]==null)
	throw new InvalidStateException();
}
}
}

this.surface.ComposeTilesWeighted(this.scaledCells[0],this.scaledCells[1],this.scaledCells[2],this.scaledCells[3],this.scaledCells[4],this.scaledCells[5],
	this.scaledCells[6],this.scaledCells[7],this.scaledCells[8],true,this.flags);

if(this.selectedIndex>=0 && this.selectedIndex<=8)
ApplySelectionHighlight();

this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
	((IClickable)(this.host)).SetHitTarget(this,false);
}
else
{
// Case where scaled copies are in use. If the new tile size equals the native size, the copies go
// to spareCells and the originals are used directly; otherwise each copy is restamped in place.
if(tileWidth!=this.scaledCells[0].GetOriginX() || tileHeight!=this.scaledCells[0].GetOriginY())
{
if(this.cells[0].GetOriginX()==tileWidth && this.cells[0].GetOriginY()==tileHeight)
{
for(int index=0;index<this.cells.Length;index++)
{
this.spareCells[index]=this.scaledCells[index];
this.scaledCells[index]=this.cells[index];
}
}
else
{
for(int index=0;index<this.cells.Length;index++)
{
if(!(this.cells[index].StampMasked(6U,this.scaledCells[index] as PooledBitmap,tileWidth,
	tileHeight)))
	throw new InvalidStateException();
}
}
}

this.surface.ComposeTilesWeighted(this.scaledCells[0],this.scaledCells[1],this.scaledCells[2],this.scaledCells[3],this.scaledCells[4],this.scaledCells[5],
	this.scaledCells[6],this.scaledCells[7],this.scaledCells[8],true,this.flags);

if(this.selectedIndex>=0 && this.selectedIndex<=8)
ApplySelectionHighlight();

this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
	((IClickable)(this.host)).SetHitTarget(this,false);
}

return;
}
else
{
// Size changed with no tiles loaded: only the surface is resized and filled.
this.surface.ResizeAndFill(9U,this.Width(),this.Height(),this.flags);

this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
	((IClickable)(this.host)).SetHitTarget(this,false);
}}

return;}

public int Width()
{return this.size.Width;}

public int Height()
{return this.size.Height;}

public bool IsPressed()
{return this.pressed;}

/// <summary>
/// Sets pressed; the host is notified only on an actual change. Reset below is the counterpart and
/// clears it.
/// </summary>
public void Deactivate()
{
if(this.pressed==false)
{
this.pressed=true;
this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
((IClickable)(this.host)).SetHitTarget(this,false);
}

return;}

public void Reset()
{
if(this.pressed==true)
{
this.pressed=false;
this.needsRedraw=true;

if(this.updateDepth==0 && this.IsActive() && !this.initializing)
((IClickable)(this.host)).SetHitTarget(this,false);
}

return;}

/// <summary>
/// Flips pressed, just as Collapse flips the visible flag.
/// </summary>
public void Activate()
{
if(this.pressed==false)
this.Deactivate();
else
this.Reset();

return;}

/// <summary>
/// true maps to Deactivate (pressed set) and false to Reset (pressed cleared).
/// </summary>
public void SetEnabled(bool value)
{
if(value)
this.Deactivate();
else
this.Reset();

return;}

public bool IsEnabled()
{return ((IControlElement)(this.host)).IsEnabled();}

public bool IsActive()
{return ((IControlElement)(this.host)).IsActive();}

/// <summary>
/// Reports the visible field, which BeginDrag sets and EndDrag clears.
/// </summary>
public bool IsDragging()
{return this.visible;}

public void BeginDrag()
{
if(this.visible==false)
{
this.visible=true;
this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
((IClickable)(this.host)).SetHitTarget(this,false);
}

return;}

public void EndDrag()
{
if(this.visible==true)
{
this.visible=false;
this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
((IClickable)(this.host)).SetHitTarget(this,false);
}

return;}

public void Collapse()
{
if(!this.visible)
this.BeginDrag();
else
this.EndDrag();

return;}

public void SetVisible(bool value)
{
if(value)
this.BeginDrag();
else
this.EndDrag();

return;}

/// <summary>
/// True only for a point inside the bounds while pressed is set and the host is active.
/// </summary>
internal bool ContainsPoint(Point point)
{
if((new Rectangle(this.location.X,this.location.Y,this.size.Width,this.size.Height))
	.Contains(point)==false)
return false;

return (this.IsPressed() &&
	this.IsActive())?true:false;
}

/// <summary>
/// Takes coordinates local to the cell. It tests column 2 before 1 before 0, and row 2 before 1
/// before 0, so with ascending offsets the first test that passes is the containing column or row.
/// A point in the gap past a tile's extent selects nothing.
/// </summary>
private void SelectAt(int x,int y)
{
if(x<0 || x>=this.Width())
throw new InvalidArgumentException();

if(y<0 || y>=this.Height())
throw new InvalidArgumentException();

if(this.scaledCells[0]!=null)
{
// Example: offsets 0, 20, 40 and 16×16 tiles. Point (45,25) gives column 2, row 1, inside 40+16
// and 20+16, so Select(5). Point (57,25) fails 57<56 and selects nothing.
if(x>=(int)this.columnLeft2)
{
if(y>=(int)this.rowTop2)
{
if(x<(int)this.columnLeft2+this.scaledCells[0].GetOriginX() &&
	y<(int)this.rowTop2+this.scaledCells[0].GetOriginY())
this.Select(8);

return;
}
else if(y>=(int)this.rowTop1)
{
if(x<(int)this.columnLeft2+this.scaledCells[0].GetOriginX() &&
	y<(int)this.rowTop1+this.scaledCells[0].GetOriginY())
this.Select(5);

return;
}
else if(y>=(int)this.rowTop0 && x<(int)this.columnLeft2+this.scaledCells[0].GetOriginX() &&
	y<(int)this.rowTop0+this.scaledCells[0].GetOriginY())
this.Select(2);

return;
}
else if(x>=(int)this.columnLeft1)
{
if(y>=(int)this.rowTop2)
{
if(x<(int)this.columnLeft1+this.scaledCells[0].GetOriginX() &&
	y<(int)this.rowTop2+this.scaledCells[0].GetOriginY())
this.Select(7);

return;
}
else if(y>=(int)this.rowTop1)
{
if(x<(int)this.columnLeft1+this.scaledCells[0].GetOriginX() &&
	y<(int)this.rowTop1+this.scaledCells[0].GetOriginY())
this.Select(4);

return;
}
else if(y>=(int)this.rowTop0 && x<(int)this.columnLeft1+this.scaledCells[0].GetOriginX() &&
	y<(int)this.rowTop0+this.scaledCells[0].GetOriginY())
this.Select(1);

return;
}
else if(x>=(int)this.columnLeft0)
{
if(y>=(int)this.rowTop2)
{
if(x<(int)this.columnLeft0+this.scaledCells[0].GetOriginX() &&
	y<(int)this.rowTop2+this.scaledCells[0].GetOriginY())
this.Select(6);

return;
}
else if(y>=(int)this.rowTop1)
{
if(x<(int)this.columnLeft0+this.scaledCells[0].GetOriginX() &&
	y<(int)this.rowTop1+this.scaledCells[0].GetOriginY())
this.Select(3);

return ;
}
else if(y>=(int)this.rowTop0 && x<(int)this.columnLeft0+this.scaledCells[0].GetOriginX() &&
	y<(int)this.rowTop0+this.scaledCells[0].GetOriginY())
this.Select(0);

return;
}}

return;}

/// <summary>
/// Returns true whenever the point is inside, pressed is set and the host is active, even when the
/// selection is not changed. Unlike IsOver, it also routes activation through the owning panel.
/// </summary>
public bool IsHit(Point point)
{int offsetX;
int offsetY;
bool routed=false;

if(((new Rectangle(this.location.X,this.location.Y,this.size.Width,this.size.Height))
	.Contains(point))==false)
return false;

if(!(this.IsPressed() &&
	this.IsActive()))
return false;

// A hidden or disabled cell still takes the hit but leaves the selection alone.
if(!(this.IsDragging() && this.IsEnabled()))
return true;

if((this.busyDepth!=0 && !(this.allowWhileBusy)))
return true;

if(this.activatePanel && this.Host()!=null && this.owningPanel==null)
this.owningPanel=CollapsiblePanel.FindOwningPanel((IControlElement)(this.host));

if(this.activatePanel)
CollapsiblePanel.RouteActivation(this.host,ref routed);

// The bounds check above guarantees these offsets are within 0..Width-1 and 0..Height-1, which
// SelectAt requires.
offsetX=point.X-this.Location().X;
offsetY=point.Y-this.Location().Y;

this.SelectAt(offsetX,offsetY);

return true;}

public bool IsOver(Point point)
{int offsetX;
int offsetY;

if(((new Rectangle(this.location.X,this.location.Y,this.size.Width,this.size.Height))
	.Contains(point))==false)
return false;

if(!(this.IsPressed() &&
	this.IsActive()))
return false;

if(!(this.IsDragging() && this.IsEnabled()))
return true;

if((this.busyDepth!=0 && !(this.allowWhileBusy)))
return true;

offsetX=point.X-this.Location().X;
offsetY=point.Y-this.Location().Y;

this.SelectAt(offsetX,offsetY);

return true;}

/// <summary>
/// Paints only outside an update batch, while pressed is set and the host is active, and only when
/// the clip overlaps the bounds.
/// </summary>
public void Draw(Graphics graphics,Rectangle clip)
{
if(this.updateDepth==0 && this.IsPressed() &&
	this.IsActive())
if(clip.IntersectsWith(new Rectangle(new Point(this.location.X,
	this.location.Y),this.size)))
this.Render(graphics,clip);

return;}

private void Render(Graphics graphics,Rectangle clip)
{
if(this.updateDepth==0 && this.IsPressed() &&
	this.IsActive())
{
// Clears the pending-redraw flag even when there is no surface to paint yet.
this.needsRedraw=false;

if(graphics!=null && this.surface!=null)
this.surface.PaintTo(graphics,this.Location().X,this.Location().Y);
}

return;}

/// <summary>
/// Validates the caller's array and hands ReplaceCells the results of Desaturate(6U), never the
/// caller's buffers, which it never disposes. A length other than 9 throws, and a null tile or a
/// tile whose size differs from tile 0 clears the grid.
/// </summary>
internal void SetCells(PixelBuffer[] source)
{PixelBuffer[] copies=null;
bool valid=false;
bool unchanged=true;

if(source!=null)
{
if(source.Length!=this.cells.Length)
throw new InvalidArgumentException();

valid=true;

for(int index=0;index<this.cells.Length;index++)
{
if(source[index]==null)
{
valid=false;
break;
}

if(index>0)
{
if(source[0].GetOriginX()!=source[index].GetOriginX() || source[0].GetOriginY()!=source[index].GetOriginY())
{
valid=false;
break;
}
}
}
}
else
valid=false;

if(!valid)
{
if(this.cells[0]!=null)
this.ReplaceCells(null);

return;
}

// If every current tile IsCompatibleWith its new counterpart, nothing is copied or redrawn.
if(this.cells[0]!=null)
{
unchanged=true;

for(int index=0;index<this.cells.Length;index++)
{
if(!(this.cells[index].IsCompatibleWith(source[index])))
{
unchanged=false;
break;
}
}

if(unchanged)
return;

copies=new PixelBuffer[9]{null,null,null,null,
	null,null,null,null,null};

for(int index=0;index<this.cells.Length;index++)
{
copies[index]=source[index].Desaturate(6U);

if(copies[index]==null)
{
// If any Desaturate call returns null, the copies made so far are disposed and ReplaceCells gets
// null, which clears the existing tiles.
for(int previous=0;previous<index;previous++)
{
copies[previous].Dispose();
copies[previous]=null;
}
copies=null;

break;
}
}

this.ReplaceCells(copies);
}
else
{
copies=new PixelBuffer[9]{null,null,null,null,
	null,null,null,null,null};

for(int index=0;index<this.cells.Length;index++)
{
copies[index]=source[index].Desaturate(6U);

if(copies[index]==null)
{
for(int previous=0;previous<index;previous++)
{
copies[previous].Dispose();
copies[previous]=null;
}
copies=null;

break;
}
}

this.ReplaceCells(copies);
}

return;}

/// <summary>
/// Takes ownership of every buffer in source. Each one is either installed or disposed, and its
/// slot is set to null. A null or invalid source clears the grid.
/// </summary>
internal void ReplaceCells(PixelBuffer[] source)
{int tileWidth=0,tileHeight=0;
bool hadCells=false;
bool invalid=false;
bool allSame=true;
bool reused=false;

if(source!=null)
{
if(source.Length!=this.cells.Length)
throw new InvalidArgumentException();

invalid=false;

for(int index=0;index<this.cells.Length;index++)
{
if(source[index]==null)
{
invalid=true;
break;
}

if(index>0)
{
if(source[0].GetOriginX()!=source[index].GetOriginX() || source[0].GetOriginY()!=source[index].GetOriginY())
{
invalid=true;
break;
}
}
}

// Invalid input (a null entry or mismatched sizes) is disposed here and then treated like null.
if(invalid)
{
for(int index=0;index<this.cells.Length;index++)
{
if(source[index]!=null)
{
source[index].Dispose();
source[index]=null;
}
}
}
}
else
invalid=true;

// Ensures the surface exists, because the layout below is computed from its size.
if(this.surface==null)
this.RebuildSurface();

if(this.cells[0]!=null)
{
hadCells=true;

// Tiles compatible with the current ones keep the old buffer, and the new one is disposed. If all
// nine match, the method returns without redrawing.
if(!(invalid))
{
allSame=true;

for(int index=0;index<this.cells.Length;index++)
{
if(this.cells[index].IsCompatibleWith(source[index])==false)
{
allSame=false;
}
else
{
source[index].Dispose();
source[index]=null;
reused=true;
}
}

if(allSame)
return;
}

// Nothing was kept. If the new tiles have the same native size as the old ones, the current tile
// size is kept and the layout is not recomputed.
if(!(reused))
{
if(!(invalid) && this.cells[0].GetOriginX()==source[0].GetOriginX() &&
	this.cells[0].GetOriginY()==source[0].GetOriginY())
{
reused=true;

tileWidth=this.scaledCells[0].GetOriginX();
tileHeight=this.scaledCells[0].GetOriginY();
}

// Old scaled copies move to spareCells for reuse; entries that share the same object as the
// original tile are simply dropped.
for(int index=0;index<this.cells.Length;index++)
{
if(this.scaledCells[index]==this.cells[index])
this.scaledCells[index]=null;
else
{
this.spareCells[index]=this.scaledCells[index];
this.scaledCells[index]=null;
}

this.cells[index].Dispose();
this.cells[index]=null;
}
}
else
{
// Some tiles were kept, so the layout stays and only the slots still holding a new buffer are
// replaced.
tileWidth=this.scaledCells[0].GetOriginX();
tileHeight=this.scaledCells[0].GetOriginY();

for(int index=0;index<this.cells.Length;index++)
{
if(source[index]!=null)
{
if(this.scaledCells[index]==this.cells[index])
this.scaledCells[index]=null;
else
{
this.spareCells[index]=this.scaledCells[index];
this.scaledCells[index]=null;
}

this.cells[index].Dispose();
this.cells[index]=null;
}
}
}
}
else
{
// Clearing an empty grid does nothing.
if(invalid)
return;

hadCells=false;
}

if(!(invalid))
{
// The layout is recomputed only when no earlier step kept the tile size, and a failure throws.
if(!(reused) && !(source[0].TryDispatchEightRefs(this.surface.GetOriginX(),this.surface.GetOriginY(),ref tileWidth,ref tileHeight,ref this.columnLeft0,
	ref this.columnLeft1,ref this.columnLeft2,ref this.rowTop0,ref this.rowTop1,ref this.rowTop2,false)))
throw new InvalidStateException();

for(int index=0;index<this.cells.Length;index++)
{
if(source[index]!=null)
{
this.cells[index]=source[index];
source[index]=null;

// Each tile is used directly when its native size equals the tile size; otherwise a spare buffer
// is restamped, or Contrast creates a new scaled copy.
if(this.cells[index].GetOriginX()==tileWidth && this.cells[index].GetOriginY()==tileHeight)
this.scaledCells[index]=this.cells[index];
else if(this.spareCells[index]!=null)
{
this.scaledCells[index]=this.spareCells[index];
this.spareCells[index]=null;

if(!(this.cells[index].StampMasked(6U,this.scaledCells[index] as PooledBitmap,tileWidth,tileHeight)))
throw new InvalidStateException();
}
else
{
this.scaledCells[index]=this.cells[index].Contrast(6U,tileWidth,tileHeight);
if(this.scaledCells[index]==null)
throw new InvalidStateException();
}
}
}

// Passes true only when an earlier tile set was fully replaced, and false on a first load or
// partial reuse.
if(hadCells && !(reused))
this.surface.ComposeTilesWeighted(this.scaledCells[0],this.scaledCells[1],this.scaledCells[2],this.scaledCells[3],this.scaledCells[4],
	this.scaledCells[5],this.scaledCells[6],this.scaledCells[7],this.scaledCells[8],true,this.flags);
else
this.surface.ComposeTilesWeighted(this.scaledCells[0],this.scaledCells[1],this.scaledCells[2],this.scaledCells[3],this.scaledCells[4],
	this.scaledCells[5],this.scaledCells[6],this.scaledCells[7],this.scaledCells[8],false,this.flags);

if(this.selectedIndex>=0 && this.selectedIndex<=8)
this.ApplySelectionHighlight();

this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
((IClickable)(this.host)).SetHitTarget(this,false);
}
else
{
// With the grid now empty, the surface is redrawn at the current size without tiles.
this.surface.TryInvokeWithIntsAndFlags(this.Width(),this.Height(),true,this.flags);

this.needsRedraw=true;

if(this.updateDepth==0 && this.pressed && this.IsActive() && !this.initializing)
((IClickable)(this.host)).SetHitTarget(this,false);
}

return;}

/// <summary>
/// Tiles are loaded or cleared as a set, so checking cells[0] is enough.
/// </summary>
internal bool HasCells()
{
if(this.cells[0]!=null)
return true;

return false;}

/// <summary>
/// Opens an update batch; every call must be matched by Arrange.
/// </summary>
public void Show()
{this.updateDepth++;}

/// <summary>
/// Closing more batches than were opened throws. The outer Arrange rebuilds the surface if its size
/// no longer matches; otherwise it notifies the host of the pending redraw.
/// </summary>
public void Arrange()
{
this.updateDepth--;

if(this.updateDepth<0)
throw new InvalidStateException();

if(this.updateDepth==0 && this.needsRedraw && !(this.initializing))
{
if(this.surface==null ||
	this.surface.GetOriginX()!=this.Width() || this.surface.GetOriginY()!=this.Height())
{
this.RebuildSurface();
return;
}

if(this.pressed && this.IsActive())
((IClickable)(this.host)).SetHitTarget(this,false);
}

return;}

/// <summary>
/// A GridCell cannot take children, so this always throws.
/// </summary>
public void SetParent(IControlElement parent)
{
throw new InvalidStateException();}

public void SetBackColor(Color color)
{return;}

/// <summary>
/// Returns the current Show/Arrange nesting depth.
/// </summary>
public int GetKind()
{return this.updateDepth;}

/// <summary>
/// True only when the location is (0,0); IsReadOnly below uses the same test.
/// </summary>
public bool IsLocked()
{
Point point=this.Location();

if(point.X==0)
{
if(this.Location().Y==0)
return true;
}

return false;}

public bool IsReadOnly()
{
Point point=this.Location();

if(point.X==0)
{
if(this.Location().Y==0)
return true;
}

return false;}

/// <summary>
/// Only the outermost call saves the current cursor and switches to the wait cursor.
/// </summary>
public void Update()
{
this.busyDepth++;

if(this.busyDepth==1)
{
this.savedCursor=this.currentCursor;
this.currentCursor=(System.Windows.Forms.Cursor)(AppEnvironment.WaitCursor);}

return;}

/// <summary>
/// Dropping below zero throws. The outermost call restores the saved cursor.
/// </summary>
public void Repaint()
{
this.busyDepth--;

if(this.busyDepth<0)
throw new InvalidStateException();

if(this.busyDepth==0)
this.currentCursor=this.savedCursor;

return;}

/// <summary>
/// While busy, reports the cursor that will return afterwards rather than the wait cursor.
/// </summary>
public System.Windows.Forms.Cursor GetCursor()
{
return (this.currentCursor==(System.Windows.Forms.Cursor)(AppEnvironment.WaitCursor))?
	this.savedCursor:this.currentCursor;}

/// <summary>
/// Rejects null and the wait cursor. While busy, the new cursor is stored for restoration so it
/// does not replace the wait cursor.
/// </summary>
public void SetCursor(System.Windows.Forms.Cursor cursor)
{
if(cursor==null)
throw new InvalidArgumentException();

if(cursor==(System.Windows.Forms.Cursor)(AppEnvironment.WaitCursor))
throw new InvalidArgumentException();

if(this.currentCursor==(System.Windows.Forms.Cursor)(AppEnvironment.WaitCursor))
this.savedCursor=cursor;
else
this.currentCursor=cursor;

return;}

/// <summary>
/// Returns the current Update/Repaint nesting depth.
/// </summary>
public int GetLayer()
{return this.busyDepth;}
}
