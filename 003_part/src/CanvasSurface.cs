#pragma warning disable 1591

using System;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// This class represents image to display.
/// </summary>
internal sealed class CanvasSurface : ControlBase, IPointerTarget, IControlElement
{
/// <summary>
/// This delegate is called when the selected tile of this image changes.
/// </summary>
/// <param name="surface">This image.</param>
public delegate void SurfaceAction(CanvasSurface surface);

public const uint Revision = 0;



private bool notifyPanel = true;
private CollapsiblePanel owningPanel;
private bool ignoreCursorSuspend;
private bool needsRedraw;
private int cursorSuspendCount;
private Cursor savedCursor = Cursors.Default;
private Cursor cursor = Cursors.Default;
private SurfaceAction tileChanged;
private bool initializing = true;
private bool visible = true;
private Size size = new Size();
private bool enabled = true;
/// <summary>
/// Copies of the six tiles that this image owns. All six are set or cleared together and always
/// share one size, so index 0 stands for the whole set.
/// </summary>
private PixelBuffer[] sourceTiles = new PixelBuffer[6];
/// <summary>
/// Tiles at the grid cell size. An entry is the same object as the sourceTiles entry at that index
/// when no scaling is needed, otherwise a separate buffer. Only sourceTiles entries are disposed.
/// </summary>
private PixelBuffer[] fittedTiles = new PixelBuffer[6];
/// <summary>
/// Former separate fitted buffers, kept so a later resize can stamp into them instead of allocating
/// new ones.
/// </summary>
private PixelBuffer[] spareTiles = new PixelBuffer[6];
private PooledBitmap canvas;
private uint id;
private Control host;
private Point location = new Point();
private int layoutSuspendCount = 0;
/// <summary>
/// Grid positions inside the canvas, filled by TryDispatchEightRefsPlain. A row2Y of zero selects
/// the three-column, two-row layout; any other value selects two columns and three rows.
/// </summary>
private int column0X;
private int column1X;
private int column2X;
private int row0Y;
private int row1Y;
private int row2Y;
/// <summary>
/// -1 when no tile is selected, otherwise 0 to 5 in row-major order of the current layout.
/// </summary>
private int activeTile;
private bool allowClear;
private static CriticalLock registryLock;
private static CanvasSurface[] registry;




static CanvasSurface()
{
registryLock = new CriticalLock();

// The registry starts with 1024 slots and grows by 1024 whenever it is full.
registry = new CanvasSurface[1024];
for (int index = 0; index < registry.Length; index++)
{
registry[index] = null;
}
}






/// <summary>
/// Creates new image object.
/// </summary>
/// <param name="client">Dialog that this image uses as client dialog.</param>
/// <param name="imageId">Id of this image. Specify zero if you do not use ids.</param>
/// <param name="point">Location of this image.</param>
/// <param name="extent">Size of this image.</param>
/// <returns>Created object.</returns>
/// <exception cref="InvalidArgumentException">Specified client dialog is null.</exception>
internal static CanvasSurface Create(IControlElement client, uint imageId, Point point, Size extent)
{


return Create(client, imageId, point, extent, null, true, true, true);
}


/// <summary>
/// Creates new image object.
/// </summary>
/// <param name="client">Dialog that this image uses as client dialog.</param>
/// <param name="imageId">Id of this image. Specify zero if you do not use ids.</param>
/// <param name="point">Location of this image.</param>
/// <param name="extent">Size of this image.</param>
/// <param name="callback">Callback function. Specify null to use no callback function.</param>
/// <returns>Created object.</returns>
/// <exception cref="InvalidArgumentException">Specified client dialog is null.</exception>
internal static CanvasSurface Create(IControlElement client, uint imageId, Point point, Size extent, SurfaceAction callback)
{


return Create(client, imageId, point, extent, callback, true, true, true);
}


/// <summary>
/// Creates new image object.
/// </summary>
/// <param name="client">Dialog that this image uses as client dialog.</param>
/// <param name="imageId">Id of this image. Specify zero if you do not use ids.</param>
/// <param name="point">Location of this image.</param>
/// <param name="extent">Size of this image.</param>
/// <param name="callback">Callback function. Specify null to use no callback function.</param>
/// <param name="show">True to make visible this image, false to hide this image.</param>
/// <returns>Created object.</returns>
/// <exception cref="InvalidArgumentException">Specified client dialog is null.</exception>
internal static CanvasSurface Create(IControlElement client, uint imageId, Point point, Size extent, SurfaceAction callback, bool show)
{


return Create(client, imageId, point, extent, callback, show, true, true);
}


/// <summary>
/// Creates new image object.
/// </summary>
/// <param name="client">Dialog that this image uses as client dialog.</param>
/// <param name="imageId">Id of this image. Specify zero if you do not use ids.</param>
/// <param name="point">Location of this image.</param>
/// <param name="extent">Size of this image.</param>
/// <param name="callback">Callback function. Specify null to use no callback function.</param>
/// <param name="show">True to make visible this image, false to hide this image.</param>
/// <param name="enable">True to enable this image.</param>
/// <returns>Created object.</returns>
/// <exception cref="InvalidArgumentException">Specified client dialog is null.</exception>
internal static CanvasSurface Create(IControlElement client, uint imageId, Point point, Size extent, SurfaceAction callback, bool show, bool enable)
{


return Create(client, imageId, point, extent, callback, show, enable, true);
}


/// <summary>
/// Creates new image object.
/// </summary>
/// <param name="client">Dialog that this image uses as client dialog.</param>
/// <param name="imageId">Id of this image. Specify zero if you do not use ids.</param>
/// <param name="point">Location of this image.</param>
/// <param name="extent">Size of this image.</param>
/// <param name="callback">Callback function. Specify null to use no callback function.</param>
/// <param name="show">True to make visible this image, false to hide this image.</param>
/// <param name="enable">True to enable this image.</param>
/// <param name="notify">True to let this image notify its owning panel.</param>
/// <returns>Created object.</returns>
/// <exception cref="InvalidArgumentException">Specified client dialog is null.</exception>
internal static CanvasSurface Create(IControlElement client, uint imageId, Point point, Size extent, SurfaceAction callback, bool show, bool enable, bool notify)
{
CanvasSurface created = null;


if (client == null)
{
throw new InvalidArgumentException();
}


// The constructor runs with updates suspended and initializing set, so no canvas exists yet when
// the client receives the new image.
created = new CanvasSurface(client, imageId, point, extent, callback, show, enable, notify);
client.SetParent(created);
return created;
}




private static void Register(CanvasSurface surface)
{
int lockToken = 0;
CanvasSurface[] previous = null;


if (surface == null)
{
throw new InvalidArgumentException();
}


try
{
// Spins until TryEnter hands back a nonzero token; zero means the lock was not taken.
do
{
registryLock.TryEnter(ref lockToken);
} while (lockToken == 0);


// A surface may appear in the registry at most once.
for (int index = 0; index < registry.Length; index++)
{
if (registry[index] == surface)
{
throw new InvalidStateException();
}
}


for (int index = 0; index < registry.Length; index++)
{
if (registry[index] == null)
{
registry[index] = surface;
registryLock.Exit(lockToken);
return;
}
}




// The registry is full. For example, 1024 occupied slots become a 2048-slot array, with the new
// surface at index 1024 and the rest empty.
previous = registry;
registry = new CanvasSurface[previous.Length + 1024];
for (int index = 0; index < previous.Length; index++)
{
registry[index] = previous[index];
previous[index] = null;
}


registry[previous.Length] = surface;


for (int index = previous.Length + 1; index < registry.Length; index++)
{
registry[index] = null;
}


previous = null;

registryLock.Exit(lockToken);
}
catch (System.Exception)
{
// Only a nonzero token may be passed to Exit.
if (lockToken != 0)
{
registryLock.Exit(lockToken);
}
}
}




/// <summary>
/// Gets the location of this image.
/// </summary>
/// <returns>Location of this image.</returns>
public Point Location()
{
return location;
}




/// <summary>
/// Gets a copy of a tile image of this image.
/// </summary>
/// <param name="tileId">Id of the tile.</param>
/// <returns>Copy of the specified tile or null if this image has no such tile.</returns>
/// <exception cref="InvalidArgumentException">Specified id is out of range.</exception>
internal PixelBuffer GetTileBuffer(uint tileId)
{
PixelBuffer copy;


if (tileId >= sourceTiles.Length)
{
throw new InvalidArgumentException();
}


if (sourceTiles[tileId] == null)
{
return null;
}

// The returned buffer is a new copy owned by the caller; sourceTiles keeps its own buffer.
copy = sourceTiles[tileId].Desaturate(5);
return copy;
}




/// <summary>
/// Gets the size of this image.
/// </summary>
/// <returns>Size of this image.</returns>
public Size ElementSize()
{
return size;
}






internal int GetActiveTile()
{
return activeTile;
}






private void NotifyTileChanged()
{
// The owning panel is looked up once and then cached.
if (notifyPanel && GetHostControl() != null)
{
if (owningPanel == null)
{
owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
}
}


// The callback and section activation run only after a panel has been found, so with notifyPanel
// false none of this runs.
if (owningPanel != null)
{
owningPanel.CountPopupEntry();


if (tileChanged != null)
{
tileChanged(this);
}


TitledStackPanel.ActivateSection((IControlElement)host);
}
}






/// <summary>
/// Draws the highlight for activeTile at its grid cell, using the common tile size from
/// fittedTiles[0]. It throws for values outside 0 to 5, so callers check the range first. The
/// canvas and the fitted tiles must already exist.
/// </summary>
private void HighlightActiveTile()
{
bool drawn = false;
int tile = 0;


// Three columns by two rows: tiles 0 to 2 are on row0Y and tiles 3 to 5 on row1Y.
if (row2Y == 0)
{
tile = activeTile;
switch(tile)
{
default:
throw new InvalidStateException();
case 0:
if (!canvas.TryInvokeFiveIntsRefBool(column0X, row0Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 1:
if (!canvas.TryInvokeFiveIntsRefBool(column1X, row0Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 2:
if (!canvas.TryInvokeFiveIntsRefBool(column2X, row0Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 3:
if (!canvas.TryInvokeFiveIntsRefBool(column0X, row1Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 4:
if (!canvas.TryInvokeFiveIntsRefBool(column1X, row1Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 5:
if (!canvas.TryInvokeFiveIntsRefBool(column2X, row1Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
}
}
else
{
// Two columns by three rows: tiles 0-1, 2-3 and 4-5 are on row0Y, row1Y and row2Y.
tile = activeTile;
switch(tile)
{
default:
throw new InvalidStateException();
case 0:
if (!canvas.TryInvokeFiveIntsRefBool(column0X, row0Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 1:
if (!canvas.TryInvokeFiveIntsRefBool(column1X, row0Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 2:
if (!canvas.TryInvokeFiveIntsRefBool(column0X, row1Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 3:
if (!canvas.TryInvokeFiveIntsRefBool(column1X, row1Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 4:
if (!canvas.TryInvokeFiveIntsRefBool(column0X, row2Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
case 5:
if (!canvas.TryInvokeFiveIntsRefBool(column1X, row2Y, fittedTiles[0].GetOriginX(), fittedTiles[0].GetOriginY(), 2, ref drawn))
{
throw new InvalidStateException();
}
break;
}
}
}




/// <summary>
/// Selects a tile by merging its highlight into the canvas.
/// </summary>
/// <param name="tile">0, 1, 2, 3, 4, 5 to select a tile, -1 to clear the selection.</param>
/// <exception cref="InvalidArgumentException">Specified tile is invalid.</exception>
internal void SetActiveTile(int tile)
{
if (tile >= 0 && tile <= 5)
{
if (tile != activeTile)
{
// The previous tile gets the same call before activeTile changes, so the old cell is drawn over
// before the new one.
if (fittedTiles[0] != null && activeTile >= 0 && activeTile <= 5)
{
HighlightActiveTile();
}

activeTile = tile;
if (fittedTiles[0] != null)
{
HighlightActiveTile();
needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}

NotifyTileChanged();
}
}
else if (allowClear)
{
if (fittedTiles[0] != null && activeTile >= 0 && activeTile <= 5)
{
HighlightActiveTile();
needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}

activeTile = -1;
NotifyTileChanged();
}
else
{
throw new InvalidArgumentException();
}
}




/// <summary>
/// Moves this image in its client dialog.
/// </summary>
/// <param name="point">New location of this image.</param>
public void SetLocation(Point point)
{
location = point;

needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, true);
}
}
}







/// <summary>
/// Changes size of this image in its client dialog.
/// </summary>
/// <param name="extent">New size of this image.</param>
public void SetSize(Size extent)
{
// Bracketing both changes keeps the suspend count above zero, so the canvas is rebuilt at most
// once, in the final Arrange.
if (extent.Width != Width() || extent.Height != Height())
{
Show();
SetLeft(extent.Width);
SetTop(extent.Height);
Arrange();
}
}






/// <summary>
/// Changes width of this image in its client dialog.
/// </summary>
/// <param name="newWidth">New width of this image.</param>
public void SetLeft(int newWidth)
{
// Widths below 1 are rejected, so the canvas and grid always have at least one pixel.
if (newWidth < 1)
{
throw new InvalidArgumentException();
}


if (newWidth != size.Width)
{
Show();
size = new Size(newWidth, size.Height);
needsRedraw = true;

Arrange();

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, true);
}
}
}
}






/// <summary>
/// Changes height of this image in its client dialog.
/// </summary>
/// <param name="newHeight">New height of this image.</param>
public void SetTop(int newHeight)
{
if (newHeight < 1)
{
throw new InvalidArgumentException();
}


if (newHeight != size.Height)
{
Show();
size = new Size(size.Width, newHeight);
needsRedraw = true;

Arrange();

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, true);
}
}
}
}




/// <summary>
/// Gets the client dialog of this image.
/// </summary>
/// <returns>Client dialog.</returns>
public Control GetHostControl()
{
return host;
}








/// <summary>
/// Brings the canvas to the current size. If there is no canvas, it is created. On a size change
/// the canvas is resized and, when tiles exist, the grid is recomputed, the tiles are refitted and
/// drawn, and the highlight is restored.
/// </summary>
private void RebuildCanvas()
{
int fittedWidth = 0;
int fittedHeight = 0;


if (canvas == null)
{
canvas = global::PooledBitmap.CreateWithFormat(9, Width(), Height(), id);
}
else
{
// GetOriginX and GetOriginY are compared with Width and Height, so here they give the canvas
// extent.
if (canvas.GetOriginX() != Width() || canvas.GetOriginY() != Height())
{
if (sourceTiles[0] != null)
{
canvas.ResizeAndFill(9, Width(), Height(), id);

// Writes the fitted cell size and all column and row positions for the new canvas extent.
if (!sourceTiles[0].TryDispatchEightRefsPlain(canvas.GetOriginX(), canvas.GetOriginY(), ref fittedWidth, ref fittedHeight, ref column0X, ref column1X, ref column2X, ref row0Y, ref row1Y, ref row2Y, false))
{
throw new InvalidStateException();
}


// The fitted tiles alias the sources. If the cell size no longer matches the source size, separate
// buffers are needed again.
if (fittedTiles[0] == sourceTiles[0])
{
if (sourceTiles[0].GetOriginX() != fittedWidth || sourceTiles[0].GetOriginY() != fittedHeight)
{
for (int index = 0; index < sourceTiles.Length; index++)
{
// A parked spare is reused by stamping into it; otherwise a new scaled buffer is made.
if (spareTiles[index] != null)
{
fittedTiles[index] = spareTiles[index];
spareTiles[index] = null;
if (!sourceTiles[index].StampMasked(5, fittedTiles[index] as PooledBitmap, fittedWidth, fittedHeight))
{
throw new InvalidStateException();
}
}
else
{
fittedTiles[index] = sourceTiles[index].Contrast(5, fittedWidth, fittedHeight);
if (fittedTiles[index] == null)
{
throw new InvalidStateException();
}
}
}
}

canvas.TryInvokeWithSixObjects(fittedTiles[0], fittedTiles[1], fittedTiles[2], fittedTiles[3], fittedTiles[4], fittedTiles[5], true, id);
}
else
{
if (fittedWidth != fittedTiles[0].GetOriginX() || fittedHeight != fittedTiles[0].GetOriginY())
{
// The sources now match the cell size, so they are aliased and the old fitted buffers are parked
// as spares.
if (sourceTiles[0].GetOriginX() == fittedWidth && sourceTiles[0].GetOriginY() == fittedHeight)
{
for (int index = 0; index < sourceTiles.Length; index++)
{
spareTiles[index] = fittedTiles[index];
fittedTiles[index] = sourceTiles[index];
}
}
else
{
// The existing fitted buffers are restamped at the new size.
for (int index = 0; index < sourceTiles.Length; index++)
{
if (!sourceTiles[index].StampMasked(5, fittedTiles[index] as PooledBitmap, fittedWidth, fittedHeight))
{
throw new InvalidStateException();
}
}
}
}

canvas.TryInvokeWithSixObjects(fittedTiles[0], fittedTiles[1], fittedTiles[2], fittedTiles[3], fittedTiles[4], fittedTiles[5], true, id);
}


// The tiles were drawn again, so the highlight is applied again on top.
if (activeTile >= 0 && activeTile <= 5)
{
HighlightActiveTile();
}


needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}
else
{
// Without tiles only the canvas is resized.
canvas.ResizeAndFill(9, Width(), Height(), id);


needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}
}
}
}








/// <summary>
/// Gets the width of this image.
/// </summary>
/// <returns>Width of this image.</returns>
public int Width()
{
return size.Width;
}








/// <summary>
/// Gets the height of this image.
/// </summary>
/// <returns>Height of this image.</returns>
public int Height()
{
return size.Height;
}





/// <summary>
/// Gets a value indicating whether this image is visible.
/// </summary>
/// <returns>True if this image is shown, or false.</returns>
public bool IsPressed()
{
return visible;
}





/// <summary>
/// Shows this image.
/// </summary>
public void Deactivate()
{
if (!visible)
{
visible = true;
needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}
}





/// <summary>
/// Hides this image.
/// </summary>
public void Reset()
{
if (visible)
{
visible = false;
needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}
}





/// <summary>
/// Switches the visibility of this image.
/// </summary>
public void Activate()
{
if (!visible)
{
Deactivate();
}
else
{
Reset();
}
}





/// <summary>
/// Sets the visibility of this image.
/// </summary>
/// <param name="show">True to show this image, false to hide this image.</param>
public void SetEnabled(bool show)
{
if (show)
{
Deactivate();
}
else
{
Reset();
}
}





/// <summary>
/// Gets a value indicating whether this image is shown on the screen.
/// </summary>
/// <returns>True if this image is shown, or false.</returns>
public bool IsEnabled()
{
IControlElement client;
bool result;


client = (IControlElement)host;
result = client.IsEnabled();
return result;
}






/// <summary>
/// Gets a value indicating whether this image is enabled.
/// </summary>
/// <returns>True if this image is enabled, or false.</returns>
public bool IsActive()
{
IControlElement client;
bool result;


client = host as IControlElement;
result = client.IsActive();
return result;
}





/// <summary>
/// Gets a value indicating whether this image is enabled.
/// </summary>
/// <returns>True if this image is enabled, or false.</returns>
public bool IsDragging()
{
return enabled;
}






/// <summary>
/// Enables this image.
/// </summary>
public void BeginDrag()
{
if (!enabled)
{
enabled = true;
needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}
}





/// <summary>
/// Disables this image.
/// </summary>
public void EndDrag()
{
if (enabled)
{
enabled = false;
needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}
}







/// <summary>
/// Switches the enabled state of this image.
/// </summary>
public void Collapse()
{
if (!enabled)
{
BeginDrag();
}
else
{
EndDrag();
}
}







/// <summary>
/// Sets the enabled state of this image.
/// </summary>
/// <param name="enable">True to enable this image, false to disable this image.</param>
public void SetVisible(bool enable)
{
if (enable)
{
BeginDrag();
}
else
{
EndDrag();
}
}




/// <summary>
/// True only when the point is inside the bounds and the image is visible and available; the
/// enabled state is not checked.
/// </summary>
internal bool HitTest(Point point)
{
Rectangle bounds;


bounds = new Rectangle(location.X, location.Y, size.Width, size.Height);
if (bounds.Contains(point))
{
if (IsPressed() && IsActive())
{
return true;
}
return false;
}
return false;
}





/// <summary>
/// Maps a point relative to this image to a tile. Columns are tested right to left and rows bottom
/// to top, so the first start at or before the point wins, and a point in a gap between cells
/// selects nothing. For example, with column0X 4, a cell width of 40 and column1X 48, x 46 falls in
/// column 0 but is past 44, so no tile is selected.
/// </summary>
private void SelectTileAt(int x, int y)
{
// Callers pass offsets already inside the bounds; any other value throws.
if (x < 0 || x >= Width())
{
throw new InvalidArgumentException();
}


if (y < 0 || y >= Height())
{
throw new InvalidArgumentException();
}


// There are no tiles yet, so there is nothing to select.
if (fittedTiles[0] == null)
{
return;
}


if (row2Y == 0)
{
if (x >= column2X)
{
if (y >= row1Y)
{
if (x < column2X + fittedTiles[0].GetOriginX() && y < row1Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(5);
}
}
else if (y >= row0Y)
{
if (x < column2X + fittedTiles[0].GetOriginX() && y < row0Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(2);
}
}
}
else if (x >= column1X)
{
if (y >= row1Y)
{
if (x < column1X + fittedTiles[0].GetOriginX() && y < row1Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(4);
}
}
else if (y >= row0Y)
{
if (x < column1X + fittedTiles[0].GetOriginX() && y < row0Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(1);
}
}
}
else if (x >= column0X)
{
if (y >= row1Y)
{
if (x < column0X + fittedTiles[0].GetOriginX() && y < row1Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(3);
}
}
else if (y >= row0Y)
{
if (x < column0X + fittedTiles[0].GetOriginX() && y < row0Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(0);
}
}
}
}
else
{
if (x >= column1X)
{
if (y >= row2Y)
{
if (x < column1X + fittedTiles[0].GetOriginX() && y < row2Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(5);
}
}
else if (y >= row1Y)
{
if (x < column1X + fittedTiles[0].GetOriginX() && y < row1Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(3);
}
}
else if (y >= row0Y)
{
if (x < column1X + fittedTiles[0].GetOriginX() && y < row0Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(1);
}
}
}
else if (x >= column0X)
{
if (y >= row2Y)
{
if (x < column0X + fittedTiles[0].GetOriginX() && y < row2Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(4);
}
}
else if (y >= row1Y)
{
if (x < column0X + fittedTiles[0].GetOriginX() && y < row1Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(2);
}
}
else if (y >= row0Y)
{
if (x < column0X + fittedTiles[0].GetOriginX() && y < row0Y + fittedTiles[0].GetOriginY())
{
SetActiveTile(0);
}
}
}
}
}




/// <summary>
/// Processes mouse down event for this image.
/// </summary>
/// <param name="point">Mouse cursor position relative to client dialog.</param>
/// <returns>True to indicate that mouse cursor has been on this image, or false.</returns>
public bool IsHit(Point point)
{
int offsetX = 0;
int offsetY = 0;
bool handled = false;
Rectangle bounds;


bounds = new Rectangle(location.X, location.Y, size.Width, size.Height);
if (bounds.Contains(point))
{
if (IsPressed() && IsActive())
{
if (IsDragging() && IsEnabled())
{
// While the cursor is suspended, selection is skipped unless ignoreCursorSuspend is set.
if (cursorSuspendCount == 0 || ignoreCursorSuspend)
{
if (notifyPanel && GetHostControl() != null)
{
if (owningPanel == null)
{
owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
}
}


if (notifyPanel)
{
// Panel routing runs before the tile is selected.
CollapsiblePanel.RouteActivation(host, ref handled);
}


// Converts host coordinates to coordinates relative to this image.
offsetX = point.X - Location().X;
offsetY = point.Y - Location().Y;

SelectTileAt(offsetX, offsetY);
}
}
// True for any point inside a visible, available image, even when selection was skipped.
return true;
}
return false;
}
return false;
}




/// <summary>
/// Processes mouse move event for this image.
/// </summary>
/// <param name="point">Mouse cursor position relative to client dialog.</param>
/// <returns>True to indicate that mouse cursor has been on this image, or false.</returns>
public bool IsOver(Point point)
{
int offsetX = 0;
int offsetY = 0;
Rectangle bounds;


bounds = new Rectangle(location.X, location.Y, size.Width, size.Height);
if (bounds.Contains(point))
{
if (IsPressed() && IsActive())
{
if (IsDragging() && IsEnabled())
{
if (cursorSuspendCount == 0 || ignoreCursorSuspend)
{
offsetX = point.X - Location().X;
offsetY = point.Y - Location().Y;

// Hovering selects the tile under the pointer under the same rules as a click, but without panel
// routing.
SelectTileAt(offsetX, offsetY);
}
}
return true;
}
return false;
}
return false;
}




/// <summary>
/// Processes Draw event for this image.
/// </summary>
/// <param name="graphics">Graphics object.</param>
/// <param name="dirty">Dirty area to redraw.</param>
public void Draw(Graphics graphics, Rectangle dirty)
{
// Nothing is painted while updates are suspended; needsRedraw stays set until a later Render.
if (layoutSuspendCount == 0)
{
if (IsPressed() && IsActive())
{
if (dirty.IntersectsWith(new Rectangle(new Point(location.X, location.Y), size)))
{
Render(graphics, dirty);
}
}
}
}




private void Render(Graphics graphics, Rectangle dirty)
{
if (layoutSuspendCount == 0)
{
if (IsPressed() && IsActive())
{
// Cleared even when graphics is null.
needsRedraw = false;

if (graphics != null)
{
if (canvas == null)
{
RebuildCanvas();
}
canvas.PaintTo(graphics, Location().X, Location().Y);
}
}
}
}





/// <summary>
/// Copies the six given tiles, so the caller keeps ownership of the array and its buffers. A null
/// array, a null entry or differing tile sizes clears the current tiles, if there are any. Buffers
/// that are all compatible with the current ones change nothing.
/// </summary>
internal void SetTileBuffers(PixelBuffer[] tiles)
{
PixelBuffer[] copies;
bool invalid;
bool unchanged;


if (tiles != null)
{
if (tiles.Length != sourceTiles.Length)
{
throw new InvalidArgumentException();
}


invalid = false;
for (int index = 0; index < sourceTiles.Length; index++)
{
if (tiles[index] == null)
{
invalid = true;
break;
}


if (index > 0)
{
if (tiles[0].GetOriginX() != tiles[index].GetOriginX() || tiles[0].GetOriginY() != tiles[index].GetOriginY())
{
invalid = true;
break;
}
}
}
}
else
{
invalid = true;
}


if (invalid)
{
if (sourceTiles[0] != null)
{
ReplaceTileBuffers(null);
}
}
else
{
if (sourceTiles[0] != null)
{
unchanged = true;
for (int index = 0; index < sourceTiles.Length; index++)
{
if (!sourceTiles[index].IsCompatibleWith(tiles[index]))
{
unchanged = false;
break;
}
}


if (unchanged)
{
return;
}


// If any copy fails, the earlier copies are disposed and null is passed on, which clears the
// tiles.
copies = new PixelBuffer[sourceTiles.Length];
for (int index = 0; index < sourceTiles.Length; index++)
{
copies[index] = tiles[index].Desaturate(5);
if (copies[index] == null)
{
for (int previous = 0; previous < index; previous++)
{
copies[previous].Dispose();
copies[previous] = null;
}

copies = null;
break;
}
}


ReplaceTileBuffers(copies);
}
else
{
copies = new PixelBuffer[sourceTiles.Length];
for (int index = 0; index < sourceTiles.Length; index++)
{
copies[index] = tiles[index].Desaturate(5);
if (copies[index] == null)
{
for (int previous = 0; previous < index; previous++)
{
copies[previous].Dispose();
copies[previous] = null;
}

copies = null;
break;
}
}


ReplaceTileBuffers(copies);
}
}
}





/// <summary>
/// Takes ownership of the six buffers: each entry is either moved into sourceTiles or disposed, and
/// is set to null in the array. Invalid input is disposed and clears existing tiles; if there were
/// none, nothing happens.
/// </summary>
internal void ReplaceTileBuffers(PixelBuffer[] tiles)
{
int fittedWidth = 0;
int fittedHeight = 0;
bool hadTiles = false;
bool invalid = false;
bool unchanged = false;
bool reused = false;


if (tiles != null)
{
if (tiles.Length != sourceTiles.Length)
{
throw new InvalidArgumentException();
}


invalid = false;
for (int index = 0; index < sourceTiles.Length; index++)
{
if (tiles[index] == null)
{
invalid = true;
break;
}


if (index > 0)
{
if (tiles[0].GetOriginX() != tiles[index].GetOriginX() || tiles[0].GetOriginY() != tiles[index].GetOriginY())
{
invalid = true;
break;
}
}
}


if (invalid)
{
for (int index = 0; index < sourceTiles.Length; index++)
{
if (tiles[index] != null)
{
tiles[index].Dispose();
tiles[index] = null;
}
}
}
}
else
{
invalid = true;
}


// The grid is laid out from the canvas extent, so the canvas must exist first.
if (canvas == null)
{
RebuildCanvas();
}


if (sourceTiles[0] != null)
{
hadTiles = true;

if (!invalid)
{
unchanged = true;
// An entry compatible with the current tile is dropped and the current buffer kept; only the other
// entries are replaced below.
for (int index = 0; index < sourceTiles.Length; index++)
{
if (!sourceTiles[index].IsCompatibleWith(tiles[index]))
{
unchanged = false;
}
else
{
tiles[index].Dispose();
tiles[index] = null;
reused = true;
}
}


if (unchanged)
{
return;
}
}


if (!reused)
{
if (!invalid)
{
// For a full replacement with the same source size as before, the previous cell size and grid stay
// valid and are not recomputed.
if (sourceTiles[0].GetOriginX() == tiles[0].GetOriginX() && sourceTiles[0].GetOriginY() == tiles[0].GetOriginY())
{
reused = true;
fittedWidth = fittedTiles[0].GetOriginX();
fittedHeight = fittedTiles[0].GetOriginY();
}
}


for (int index = 0; index < sourceTiles.Length; index++)
{
// Aliased fitted entries go away with the source; separate ones are parked as spares.
if (fittedTiles[index] == sourceTiles[index])
{
fittedTiles[index] = null;
}
else
{
spareTiles[index] = fittedTiles[index];
fittedTiles[index] = null;
}


sourceTiles[index].Dispose();
sourceTiles[index] = null;
}
}
else
{
// A partial replacement keeps the grid and cell size of the current fitted tiles.
fittedWidth = fittedTiles[0].GetOriginX();
fittedHeight = fittedTiles[0].GetOriginY();


for (int index = 0; index < sourceTiles.Length; index++)
{
// Entries nulled above keep their current buffers.
if (tiles[index] != null)
{
if (fittedTiles[index] == sourceTiles[index])
{
fittedTiles[index] = null;
}
else
{
spareTiles[index] = fittedTiles[index];
fittedTiles[index] = null;
}


sourceTiles[index].Dispose();
sourceTiles[index] = null;
}
}
}
}
else
{
hadTiles = false;

if (invalid)
{
return;
}
}


if (!invalid)
{
if (!reused)
{
if (!tiles[0].TryDispatchEightRefsPlain(canvas.GetOriginX(), canvas.GetOriginY(), ref fittedWidth, ref fittedHeight, ref column0X, ref column1X, ref column2X, ref row0Y, ref row1Y, ref row2Y, false))
{
throw new InvalidStateException();
}
}


for (int index = 0; index < sourceTiles.Length; index++)
{
if (tiles[index] != null)
{
sourceTiles[index] = tiles[index];
tiles[index] = null;
// A source already at the cell size is used directly; otherwise a spare is stamped or a new scaled
// buffer is made.
if (sourceTiles[index].GetOriginX() == fittedWidth && sourceTiles[index].GetOriginY() == fittedHeight)
{
fittedTiles[index] = sourceTiles[index];
}
else if (spareTiles[index] != null)
{
fittedTiles[index] = spareTiles[index];
spareTiles[index] = null;
if (!sourceTiles[index].StampMasked(5, fittedTiles[index] as PooledBitmap, fittedWidth, fittedHeight))
{
throw new InvalidStateException();
}
}
else
{
fittedTiles[index] = sourceTiles[index].Contrast(5, fittedWidth, fittedHeight);
if (fittedTiles[index] == null)
{
throw new InvalidStateException();
}
}
}
}


if (hadTiles && !reused)
{
canvas.TryInvokeWithSixObjects(fittedTiles[0], fittedTiles[1], fittedTiles[2], fittedTiles[3], fittedTiles[4], fittedTiles[5], true, id);
}
else
{
canvas.TryInvokeWithSixObjects(fittedTiles[0], fittedTiles[1], fittedTiles[2], fittedTiles[3], fittedTiles[4], fittedTiles[5], false, id);
}


if (activeTile >= 0 && activeTile <= 5)
{
HighlightActiveTile();
}


needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}
else
{
// No tiles remain, so the canvas gets only its size.
canvas.TryInvokeWithIntsAndFlags(Width(), Height(), true, id);


needsRedraw = true;

if (layoutSuspendCount == 0)
{
if (visible && IsActive() && !initializing)
{
((IClickable)host).SetHitTarget(this, false);
}
}
}
}






internal bool HasTileBuffers()
{
if (sourceTiles[0] != null)
{
return true;
}
return false;
}





/// <summary>
/// Suspends the updating of this image.
/// </summary>
public void Show()
{
// Calls nest; each Show needs a matching Arrange.
layoutSuspendCount++;
}





/// <summary>
/// Resumes the updating of this image.
/// </summary>
public void Arrange()
{
layoutSuspendCount--;

// Going below zero throws. At zero, a pending redraw rebuilds the canvas if its extent differs,
// otherwise it only calls SetHitTarget on the host. Nothing happens while initializing, so
// construction never builds the canvas.
if (layoutSuspendCount < 0)
{
throw new InvalidStateException();
}
else if (layoutSuspendCount == 0)
{
if (needsRedraw)
{
if (!initializing)
{
if (canvas == null || canvas.GetOriginX() != Width() || canvas.GetOriginY() != Height())
{
RebuildCanvas();
}
else if (visible && IsActive())
{
((IClickable)host).SetHitTarget(this, false);
}
}
}
}
}







/// <summary>
/// Not supported by images; always throws.
/// </summary>
/// <param name="client">Ignored.</param>
/// <exception cref="InvalidStateException">Always thrown.</exception>
public void SetParent(IControlElement client)
{
throw new InvalidStateException();
}





/// <summary>
/// Changes the background color of this image. This has no effect.
/// </summary>
/// <param name="color">System.Drawing.Color object to represent new background color of this image.</param>
public void SetBackColor(Color color)
{
}





/// <summary>
/// Gets the self layout suspend count.
/// </summary>
/// <returns>Self layout suspend count.</returns>
public int GetKind()
{
return layoutSuspendCount;
}





/// <summary>
/// Gets a value indicating whether this image is located at the origin of its client dialog.
/// </summary>
/// <returns>True if this image is located at the origin, or false.</returns>
public bool IsLocked()
{
Point origin = new Point();

origin = Location();
if (origin.X == 0 && Location().Y == 0)
{
return true;
}
return false;
}






/// <summary>
/// Gets a value indicating whether this image is located at the origin of its client dialog.
/// </summary>
/// <returns>True if this image is located at the origin, or false.</returns>
public bool IsReadOnly()
{
Point origin = new Point();

origin = Location();
if (origin.X == 0 && Location().Y == 0)
{
return true;
}
return false;
}





/// <summary>
/// Suspends the updating of the cursor image.
/// </summary>
public void Update()
{
cursorSuspendCount++;
// Suspensions nest: only the first saves the cursor and shows the wait cursor, and only the last
// restores it.
if (cursorSuspendCount == 1)
{
savedCursor = cursor;
cursor = AppEnvironment.WaitCursor;
}
}




/// <summary>
/// Resumes the updating of the cursor image.
/// </summary>
public void Repaint()
{
cursorSuspendCount--;
if (cursorSuspendCount < 0)
{
throw new InvalidStateException();
}
else if (cursorSuspendCount == 0)
{
cursor = savedCursor;
}
}




/// <summary>
/// Gets the cursor that will be displayed when your mouse pointer is over this image.
/// </summary>
/// <returns>Cursor object that represent mouse cursor image.</returns>
public Cursor GetCursor()
{
// While suspended, the cursor to be restored is reported instead of the wait cursor.
if (cursor == AppEnvironment.WaitCursor)
{
return savedCursor;
}
return cursor;
}




/// <summary>
/// Sets the cursor that will be displayed when your mouse pointer is over this image.
/// </summary>
/// <param name="newCursor">Cursor object that represent mouse cursor image.</param>
/// <exception cref="InvalidArgumentException">Specified cursor is null or the wait cursor.</exception>
public void SetCursor(Cursor newCursor)
{
if (newCursor == null)
{
throw new InvalidArgumentException();
}


// The wait cursor marks the suspended state, so it cannot be set directly.
if (newCursor == AppEnvironment.WaitCursor)
{
throw new InvalidArgumentException();
}


// While suspended, the new cursor replaces the one to be restored.
if (cursor == AppEnvironment.WaitCursor)
{
savedCursor = newCursor;
}
else
{
cursor = newCursor;
}
}





/// <summary>
/// Gets the suspension count of the cursor image.
/// </summary>
/// <returns>Suspension count of the cursor image.</returns>
public int GetLayer()
{
return cursorSuspendCount;
}


/// <summary>
/// Initializes a new instance of the CanvasSurface class.
/// </summary>
/// <param name="client">Client dialog.</param>
/// <param name="imageId">Id.</param>
/// <param name="point">Location.</param>
/// <param name="extent">Size.</param>
/// <param name="callback">Callback function.</param>
/// <param name="show">Visible.</param>
/// <param name="enable">Enabled.</param>
/// <param name="notify">Notify the owning panel.</param>
private CanvasSurface(IControlElement client, uint imageId, Point point, Size extent, SurfaceAction callback, bool show, bool enable, bool notify)
{
// Updates stay suspended for the whole construction. initializing is still true at the Arrange
// below, so no canvas is built here.
Show();


tileChanged = callback;
host = (Control)client;
id = imageId;

notifyPanel = notify;


// A 1-by-1 start keeps the size valid; SetSize then applies the extent and rejects a width or
// height below 1.
size = new Size(1, 1);
SetLocation(point);
SetSize(extent);
SetVisible(show);
SetEnabled(enable);

Arrange();
Register(this);

initializing = false;
}
}
