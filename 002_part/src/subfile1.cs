/*
 * Keeps a hosted drawing layer that composes four equally sized tile buffers into one surface and
 * marks one of them, in a two-by-two grid, as the active region. Instances come only from the
 * Create overloads, which run the private constructor, record the layer in a static growable
 * registry and then add it to the container. Tile data arrives through SetTiles, which hands its
 * own o1(4u) results to ReplaceTiles; ReplaceTiles and UpdateSurface keep tiles, scaledTiles and
 * spareTiles in step and recompose the surface with W2. Pointer presses and hovers become local
 * coordinates and then a region through SelectRegionAt. Most state changes set needsRepaint and
 * ask the host for L1 only when updates are not suspended, the layer is visible, the host is shown
 * and construction has finished; ResumeUpdates flushes what was held back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
internal sealed class CanvasLayer2 : ControlBase, IRenderable, IHostContainer 
{
/// <summary>
/// Fetched lazily from ClickDispatcher.M for the host, and only while useDispatcher is true;
/// NotifyChanged does nothing while this is null.
/// </summary>
private ClickDispatcher dispatcher;
private bool trackWhileCursorLocked;
private bool needsRepaint;
/// <summary>
/// Nesting depth of BeginCursorOverride and EndCursorOverride; pointer selection is skipped while
/// this is above zero unless trackWhileCursorLocked is set.
/// </summary>
private int cursorLockCount;
private LayerUpdateHandler updateHandler;
/// <summary>
/// Composed image of the tiles, built lazily by UpdateSurface, so it stays null until the first
/// paint, tile replacement or a later ResumeUpdates.
/// </summary>
private Surface surface;
/// <summary>
/// Passed unchanged to every surface creation, resize, W2 and adn call.
/// </summary>
private uint surfaceFlags;
public const uint NoFlags = 0;
private static SpinLock registryLock;
private Control hostControl;
/// <summary>
/// Nesting depth of SuspendUpdates; host repaint requests are held back while this is above zero.
/// </summary>
private int suspendCount;
/// <summary>
/// Column and row offsets of the scaled tiles inside the surface, produced by t3 and read by both
/// DrawActiveRegion and SelectRegionAt.
/// </summary>
private int firstColumnX;
private int secondColumnX;
private int firstRowY;
private int secondRowY;
/// <summary>
/// 0 is first column and first row, 1 second column and first row, 2 first column and second row, 3
/// second column and second row; -1 means none. Starts at 0.
/// </summary>
private int activeRegion;
private bool allowNoRegion;
private bool useDispatcher = true;
private Cursor savedCursor = Cursors.Default;
private Cursor currentCursor = Cursors.Default;
/// <summary>
/// Stays true until the constructor has registered the layer, so the setters it calls never reach
/// the host and ResumeUpdates skips building the surface.
/// </summary>
private bool isCreating = true;
private bool isVisible = true;
private Size layerSize = new Size();
private bool isEnabled = true;
private System.Drawing.Point layerLocation = new System.Drawing.Point();
/// <summary>
/// Source buffers owned by the layer; all four are either null or share one size.
/// </summary>
private PixelBuffer[] tiles = new PixelBuffer[4];
/// <summary>
/// Buffers actually drawn: each slot either aliases tiles[i] when no rescaling is needed or is a
/// separate buffer made by r1 or filled by E1.
/// </summary>
private PixelBuffer[] scaledTiles = new PixelBuffer[4];
/// <summary>
/// Separate scaled buffers set aside when a slot switches to aliasing its tile, reused by E1
/// instead of allocating again.
/// </summary>
private PixelBuffer[] spareTiles = new PixelBuffer[4];
public delegate void LayerUpdateHandler(CanvasLayer2 layer);
/// <summary>
/// Grows by 1024 slots when full; Register rejects duplicates.
/// </summary>
private static CanvasLayer2[] registry;
static CanvasLayer2() {
registryLock = new SpinLock();
registry = new CanvasLayer2[1024];
for (int i = 0; i < registry.Length; ++i) {
registry[i] = null;
}}
/// <summary>
/// The shorter overloads pass no handler and true for enabled, visible and useDispatcher.
/// </summary>
internal static CanvasLayer2 Create(IHostContainer container, uint flags, System.Drawing.Point location, System.Drawing.Size size) {
return CanvasLayer2.Create(container, flags, location, size, null, true, true, true);
}
internal static CanvasLayer2 Create(IHostContainer container, uint flags, System.Drawing.Point location, System.Drawing.Size size, CanvasLayer2.LayerUpdateHandler handler) {
return CanvasLayer2.Create(container, flags, location, size, handler, true, true, true);
}
internal static CanvasLayer2 Create(IHostContainer container, uint flags, System.Drawing.Point location, System.Drawing.Size size, CanvasLayer2.LayerUpdateHandler handler, bool enabled) {
return CanvasLayer2.Create(container, flags, location, size, handler, enabled, true, true);
}
#region Create
internal static CanvasLayer2 Create(IHostContainer container, uint flags, System.Drawing.Point location, System.Drawing.Size size, CanvasLayer2.LayerUpdateHandler handler, bool enabled, bool visible) {
return CanvasLayer2.Create(container, flags, location, size, handler, enabled, visible, true);
}
#endregion
#region Create with dispatcher option
/// <summary>
/// A null container throws IndexFault; the layer is added to the container only after the
/// constructor has run and registered it.
/// </summary>
internal static CanvasLayer2 Create(IHostContainer container, uint flags, System.Drawing.Point location, System.Drawing.Size size, CanvasLayer2.LayerUpdateHandler handler, bool enabled, bool visible, bool useDispatcher) {
CanvasLayer2 layer = null;
if (container == null) {
throw new IndexFault();
}
layer = new CanvasLayer2(container, flags, location, size, handler, enabled, visible, useDispatcher);
container.AddChild(layer);
return layer;
}
#endregion
#region Constructor
/// <summary>
/// One suspension held across the setters keeps them from calling the host, and the closing
/// ResumeUpdates still sees isCreating, so no surface is built here. The container must be a
/// Control or the cast throws. layerSize starts at 1 by 1 so SetSize has a valid size to compare
/// against.
/// </summary>
private CanvasLayer2(IHostContainer container, uint flags, System.Drawing.Point location, System.Drawing.Size size, CanvasLayer2.LayerUpdateHandler handler, bool enabled, bool visible, bool useDispatcher) {
this.SuspendUpdates();
this.updateHandler = handler;
this.hostControl = (Control)(object) container;
this.surfaceFlags = flags;
this.useDispatcher = useDispatcher;
this.layerSize = new Size(1, 1);
this.SetLocation(location);
this.SetSize(size);
this.SetEnabled(enabled);
this.SetVisible(visible);
this.ResumeUpdates();
CanvasLayer2.Register(this); 
this.isCreating = false;
}
#endregion
#region Registration
/// <summary>
/// Spins on due until it gets a nonzero token, then scans for the same instance, which throws
/// LimitFault, and for the first empty slot. With every slot taken the array grows by 1024: a full
/// 1024-slot registry becomes 2048 slots with the layer at index 1024. Each exit from the locked
/// section calls duf, and the catch releases only when a token was obtained.
/// </summary>
private static void Register(CanvasLayer2 layer) {
int lockToken = 0;
CanvasLayer2[] oldRegistry = null;
if (layer == null) {
throw new IndexFault();
}
try {
do {
CanvasLayer2.registryLock.due(ref lockToken);
} while (lockToken == 0);
for (int i = 0; i < CanvasLayer2.registry.Length; ++i) {
if (object.ReferenceEquals(CanvasLayer2.registry[i], layer)) {
throw new LimitFault();
}}
for (int i = 0; i < CanvasLayer2.registry.Length; ++i) {
if (CanvasLayer2.registry[i] == null) {
CanvasLayer2.registry[i] = layer;
CanvasLayer2.registryLock.duf(lockToken);
return;
}}
oldRegistry = CanvasLayer2.registry;
CanvasLayer2.registry = new CanvasLayer2[oldRegistry.Length + 1024];
for (int i = 0; i < oldRegistry.Length; ++i) {
CanvasLayer2.registry[i] = oldRegistry[i];
oldRegistry[i] = null;
}
CanvasLayer2.registry[oldRegistry.Length] = layer;
for (int i = oldRegistry.Length + 1; i < CanvasLayer2.registry.Length; ++i) {
CanvasLayer2.registry[i] = null;
}
oldRegistry = null;
CanvasLayer2.registryLock.duf(lockToken);
}
catch (System.Exception) {
if (lockToken != 0) {
CanvasLayer2.registryLock.duf(lockToken);
}}
}
#endregion
#region Location, tiles and size
public System.Drawing.Point GetLocation() {
return this.layerLocation;
}
/// <summary>
/// The index must be below 4; returns null when no tiles are set, otherwise the result of o1(4u) on
/// the stored tile.
/// </summary>
internal PixelBuffer GetTile(uint index) {
if (index >= this.tiles.Length) {
throw new IndexFault();
}
if (this.tiles[index] == null) {
return null;
}
return this.tiles[index].o1(4u);
}
public System.Drawing.Size GetSize() {
return this.layerSize;
}
internal int GetActiveRegion() {
return this.activeRegion;
}
#endregion
#region Change notification
/// <summary>
/// Gets the dispatcher on first use. Without one, because useDispatcher is false or there is no
/// host, neither J3, the update handler nor ChangeNotifier.C runs; otherwise the handler runs after
/// J3 and before C.
/// </summary>
private void NotifyChanged() {
if (this.useDispatcher && this.GetHostControl() != null && this.dispatcher == null) {
this.dispatcher = ClickDispatcher.M((IHostContainer)(object)this.hostControl);
}
if (this.dispatcher != null) {
this.dispatcher.J3();
if (this.updateHandler != null) {
this.updateHandler(this);
}
ChangeNotifier.C((IHostContainer)(object)this.hostControl);	
}
}
#endregion
#region Active region drawing
/// <summary>
/// Maps the region to its grid offsets and calls c3 with the size of scaledTiles[0], which holds
/// for every slot because the tiles share one size. A false result or a region outside 0 to 3
/// throws LimitFault, and callers must ensure scaledTiles[0] is set.
/// </summary>
private void DrawActiveRegion() {
bool drawn = false;
switch (this.activeRegion) {
case 0:
if (!this.surface.c3(this.firstColumnX, this.firstRowY, this.scaledTiles[0].acl(), this.scaledTiles[0].acm(), 2, ref drawn)) {
throw new LimitFault();
}
break;

case 1:
if (!this.surface.c3(this.secondColumnX, this.firstRowY, this.scaledTiles[0].acl(), this.scaledTiles[0].acm(), 2, ref drawn)) {
throw new LimitFault();
}
break;

case 2:
if (!this.surface.c3(this.firstColumnX, this.secondRowY, this.scaledTiles[0].acl(), this.scaledTiles[0].acm(), 2, ref drawn)) {
throw new LimitFault();
}
break;

case 3:
if (!this.surface.c3(this.secondColumnX, this.secondRowY, this.scaledTiles[0].acl(), this.scaledTiles[0].acm(), 2, ref drawn)) {
throw new LimitFault();
}
break;

default:
throw new LimitFault();
}
}  
#endregion
#region Active region
/// <summary>
/// The old region goes through DrawActiveRegion before activeRegion changes and the new one after,
/// both only when scaled tiles exist; reselecting the current region does nothing.
/// </summary>
internal void SetActiveRegion(int region) {
if (region >= 0 && region <= 3) {
if (region != this.activeRegion) {
if (this.scaledTiles[0] != null) {
if (this.activeRegion >= 0) {
if (this.activeRegion <= 3) {
this.DrawActiveRegion();
}}}
this.activeRegion = region;
if (this.scaledTiles[0] != null) {
this.DrawActiveRegion();
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}}
this.NotifyChanged();
}} else {
// Out-of-range input is accepted only when allowNoRegion is set: the current region is drawn once
// more and activeRegion becomes -1, with a notification even if it already was -1.
if (!this.allowNoRegion) {
throw new IndexFault();
}
if (this.scaledTiles[0] != null) {
if (this.activeRegion >= 0) {
if (this.activeRegion <= 3) {
this.DrawActiveRegion();
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}}}}
this.activeRegion = -1;
this.NotifyChanged();
}
}
#endregion
#region Placement
/// <summary>
/// Unlike most setters this passes true to L1, and it requests a repaint even when the location is
/// unchanged.
/// </summary>
public void SetLocation(System.Drawing.Point location) {
this.layerLocation = location;
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, true);
}}}}

/// <summary>
/// The outer suspension makes the surface rebuild once for both sides: going from 100x50 to 200x80,
/// each inner ResumeUpdates only drops the count from 2 to 1, and the outer one reaches 0, finds
/// the surface still 100x50 and calls UpdateSurface.
/// </summary>
public void SetSize(System.Drawing.Size size) {
if (size.Width != this.GetWidth() || size.Height != this.GetHeight()) {
this.SuspendUpdates(); 
this.SetWidth(size.Width);
this.SetHeight(size.Height);
this.ResumeUpdates();
}}

/// <summary>
/// Widths below 1 throw IndexFault. The inner suspend and resume let ResumeUpdates rebuild the
/// surface when no outer suspension is active; the L1 request after it also needs depth zero.
/// </summary>
public void SetWidth(int width) {
if (width < 1) {
throw new IndexFault();
}
if (width != this.layerSize.Width) {
this.SuspendUpdates();
this.layerSize = new Size(width, this.layerSize.Height);
this.needsRepaint = true;
this.ResumeUpdates();
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, true);
}}}}}

/// <summary>
/// Same steps as SetWidth, applied to the height.
/// </summary>
public void SetHeight(int height) {
if (height < 1) {
throw new IndexFault();
}
if (height != this.layerSize.Height) {
this.SuspendUpdates();
this.layerSize = new Size(this.layerSize.Width, height);
this.needsRepaint = true;
this.ResumeUpdates();
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, true);
}}}}}

public System.Windows.Forms.Control GetHostControl() {
return this.hostControl;
}
#endregion
#region Surface
/// <summary>
/// Makes the surface match the layer size. A missing surface is created by agx and nothing more is
/// done; a matching size returns at once; with no tiles N1 resizes and a repaint is requested. With
/// tiles, t3 recomputes the scaled size and grid offsets from the resized surface before the tiles
/// are recomposed.
/// </summary>
private void UpdateSurface() {
int scaledWidth = 0;
int scaledHeight = 0;
if (this.surface == null) {
this.surface = Surface.agx(9u, this.GetWidth(), this.GetHeight(), this.surfaceFlags);
return;
}
if (this.surface.acl() == this.GetWidth()) {
if (this.surface.acm() == this.GetHeight()) {
return;
}}
if (this.tiles[0] == null) {
this.surface.N1(9u, this.GetWidth(), this.GetHeight(), this.surfaceFlags);
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}
return;
}
this.surface.N1(9u, this.GetWidth(), this.GetHeight(), this.surfaceFlags);
if (!this.tiles[0].t3(this.surface.acl(), this.surface.acm(), ref scaledWidth, ref scaledHeight, ref this.firstColumnX, ref this.secondColumnX, ref this.firstRowY, ref this.secondRowY, false)) {
throw new LimitFault();
}
// scaledTiles[0] aliasing tiles[0] means every slot draws its tile directly; when t3 asks for
// another size each slot gets its own buffer, from spareTiles through E1 or newly made by r1. If
// the size still matches, nothing is rescaled.
if (object.ReferenceEquals(this.scaledTiles[0], this.tiles[0])) {
if (this.tiles[0].acl() != scaledWidth || this.tiles[0].acm() != scaledHeight) {
for (int i = 0; i < this.tiles.Length; ++i) {
if (this.spareTiles[i] != null) {
this.scaledTiles[i] = this.spareTiles[i];
this.spareTiles[i] = null;
if (!this.tiles[i].E1(4u, (object)this.scaledTiles[i] as Surface, scaledWidth, scaledHeight)) {
throw new LimitFault();
}
continue;
}
this.scaledTiles[i] = this.tiles[i].r1(4u, scaledWidth, scaledHeight);
if (this.scaledTiles[i] == null) {
throw new LimitFault();
}}}
this.surface.W2(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], true, this.surfaceFlags);
if (this.activeRegion >= 0) {
if (this.activeRegion <= 3) {
this.DrawActiveRegion();
}}
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}
return;
}
// Slots already hold separate scaled buffers: if the tiles now match the target size exactly,
// those buffers move to spareTiles and the slots alias the tiles; otherwise E1 rescales into the
// existing buffers.
if (!(this.tiles[0].acl() == scaledWidth)) {
for (int i = 0; i < this.tiles.Length; ++i) {
if (!this.tiles[i].E1(4u, (object)this.scaledTiles[i] as Surface, scaledWidth, scaledHeight)) {
throw new LimitFault();
}}
} else {
if (this.tiles[0].acm() == scaledHeight) {
for (int i = 0; i < this.tiles.Length; ++i) {
this.spareTiles[i] = this.scaledTiles[i];
this.scaledTiles[i] = this.tiles[i];
}
} else {
for (int i = 0; i < this.tiles.Length; ++i) {
if (!this.tiles[i].E1(4u, (object)this.scaledTiles[i] as Surface, scaledWidth, scaledHeight)) {
throw new LimitFault();
}}
}
}
this.surface.W2(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], true, this.surfaceFlags);
// After every recomposition the active region is drawn again.
if (this.activeRegion >= 0) {
if (this.activeRegion <= 3) {
this.DrawActiveRegion();
}}
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}
}
#endregion
public int GetWidth() {
return this.layerSize.Width;
}

public int GetHeight() {
return this.layerSize.Height;
}
public bool IsVisible() {
return this.isVisible;
}
#region Visibility
public void Show() {
if (!this.isVisible) {
this.isVisible = true;
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}}}

/// <summary>
/// The host request here skips the isVisible check, so hiding is reported even though the layer is
/// now invisible.
/// </summary>
public void Hide() {
if (this.isVisible) {
this.isVisible = false;
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}}}

public void ToggleVisible() {
if (!this.isVisible) {
this.Show();
return;
}
this.Hide();
}
#endregion
#region Host state
public void SetVisible(bool visible) {
if (visible) {
this.Show();
return;
}
this.Hide();
}
/// <summary>
/// Both host queries cast hostControl to IHostContainer, the type Create received.
/// </summary>
public bool IsHostEnabled() {
return ((object)this.hostControl as IHostContainer).IsHostEnabled();
}
public bool IsHostShown() {
return ((object)this.hostControl as IHostContainer).IsHostShown();
}
#endregion
#region Enabled state
public bool IsEnabled() {
return this.isEnabled;
}

public void Enable() {
if (!this.isEnabled) {
this.isEnabled = true;
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && this.IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}}}

public void Disable() {
if (this.isEnabled) {
this.isEnabled = false;
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && this.IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}}}

public void ToggleEnabled() {
if (!this.isEnabled) {
this.Enable();
return;
}
this.Disable();
}

public void SetEnabled(bool enabled) {
if (enabled) {
this.Enable();
return;
}
this.Disable();
}
#endregion
#region Hit testing
/// <summary>
/// Rectangle.Contains is half-open: at (10,10) with size 5x5, (14,14) is inside and (15,15) is not.
/// A hidden layer or hidden host never contains a point.
/// </summary>
internal bool ContainsPoint(System.Drawing.Point point) {
if (!new Rectangle(this.layerLocation.X, this.layerLocation.Y, this.layerSize.Width, this.layerSize.Height).Contains(point)) {
return false;
}
if (this.IsVisible()) {
if (this.IsHostShown()) {
return true;
}
return false;
}
return false;
}
#endregion
#region Region selection
/// <summary>
/// Takes coordinates relative to the layer, which must lie inside it. The second column and row are
/// tested first, and a point counts only inside a cell's scaled-tile extent. With columns 0 and 60,
/// rows 0 and 40 and tiles 50x30, (70,10) selects region 1, while (55,10) falls in the gap and
/// changes nothing.
/// </summary>
private void SelectRegionAt(int x, int y) {
if (x < 0 || x >= this.GetWidth()) {
throw new IndexFault();
}
if (y < 0 || y >= this.GetHeight()) {
throw new IndexFault();
}
if (this.scaledTiles[0] != null) {
if (x >= this.secondColumnX) {
if (y >= this.secondRowY) {
if (x < this.secondColumnX + this.scaledTiles[0].acl()) {
if (y < this.secondRowY + this.scaledTiles[0].acm()) {
this.SetActiveRegion(3);
}}
return;
}
if (y >= this.firstRowY) {
if (x < this.secondColumnX + this.scaledTiles[0].acl()) {
if (y < this.firstRowY + this.scaledTiles[0].acm()) {
this.SetActiveRegion(1);
}}}
return;
}
if (x >= this.firstColumnX) {
if (y >= this.secondRowY) {
if (x < this.firstColumnX + this.scaledTiles[0].acl()) {
if (y < this.secondRowY + this.scaledTiles[0].acm()) {
this.SetActiveRegion(2);
}}
return;
}
if (y >= this.firstRowY) {
if (x < this.firstColumnX + this.scaledTiles[0].acl()) {
if (y < this.firstRowY + this.scaledTiles[0].acm()) {
this.SetActiveRegion(0);
}}}}}
}
#endregion
#region Pointer input
/// <summary>
/// Returns true for any point inside a visible layer on a shown host, even when the layer or host
/// is disabled or a cursor override blocks selection; only outside points or a hidden layer give
/// false.
/// </summary>
public bool HandlePress(System.Drawing.Point point) {
int localX = 0;
int localY = 0;
bool dispatched = false;
if (new Rectangle(this.layerLocation.X, this.layerLocation.Y, this.layerSize.Width, this.layerSize.Height).Contains(point)) {
if (this.IsVisible()) {
if (this.IsHostShown()) {
if (this.IsEnabled() && this.IsHostEnabled()) {
if (this.cursorLockCount == 0 || this.trackWhileCursorLocked) {
if (this.useDispatcher && this.GetHostControl() != null) {
if (this.dispatcher == null) {
this.dispatcher = ClickDispatcher.M((IHostContainer)(object)this.hostControl);
}}
// ClickDispatcher.L runs with the host control whenever useDispatcher is set, after the dispatcher
// is fetched for NotifyChanged.
if (this.useDispatcher) {	
ClickDispatcher.L(this.hostControl, ref dispatched);
}
localX = point.X - this.GetLocation().X;
localY = point.Y - this.GetLocation().Y;
this.SelectRegionAt(localX, localY);
}}
return true;
}}
return false;
}
return false;
}

/// <summary>
/// Same rules and return value as HandlePress, without any dispatcher calls.
/// </summary>
public bool HandleHover(System.Drawing.Point point) {
int localX = 0;
int localY = 0;
if (new Rectangle(this.layerLocation.X, this.layerLocation.Y, this.layerSize.Width, this.layerSize.Height).Contains(point)) {
if (this.IsVisible()) {
if (this.IsHostShown()) {
if (this.IsEnabled() && this.IsHostEnabled()) {
if (this.cursorLockCount == 0 || this.trackWhileCursorLocked) {
localX = point.X - this.GetLocation().X;
localY = point.Y - this.GetLocation().Y;
this.SelectRegionAt(localX, localY);
}}
return true;
}}
return false;
}
return false;
		}
#endregion
#region Painting
/// <summary>
/// Draws only when not suspended, visible, on a shown host, and when the clip rectangle overlaps
/// the layer bounds.
/// </summary>
public void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
if (this.suspendCount == 0) {
if (this.IsVisible()) {
if (this.IsHostShown()) {
if (clip.IntersectsWith(new Rectangle(new System.Drawing.Point(this.layerLocation.X, this.layerLocation.Y), this.layerSize))) {
this.PaintSurface(graphics, clip);
}}}}
}

/// <summary>
/// Clears needsRepaint before drawing and builds the surface on first use; with null graphics the
/// surface is still built but nothing is drawn. x4 places it at the layer location.
/// </summary>
private void PaintSurface(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
if (this.suspendCount == 0) {
if (this.IsVisible()) {
if (this.IsHostShown()) {
this.needsRepaint = false; 
if (this.surface == null) {
this.UpdateSurface();
}
if (graphics != null) {
this.surface.x4(graphics, this.GetLocation().X, this.GetLocation().Y);
}}}}}
#endregion
#region Tile assignment
/// <summary>
/// Accepts exactly four tiles of one size; another array length throws, while a null array, a null
/// entry or a size mismatch clears any current tiles through ReplaceTiles(null). The caller's
/// buffers are not stored: each goes through o1(4u) and those results go to ReplaceTiles, which
/// takes ownership.
/// </summary>
internal void SetTiles(PixelBuffer[] newTiles) {
PixelBuffer[] copies = null;
bool invalid = false;
bool allSame = true;
if (newTiles != null) {
if (newTiles.Length != this.tiles.Length) {
throw new IndexFault();
}
invalid = false;
for (int i = 0; i < this.tiles.Length; ++i) {
if (newTiles[i] == null) {
invalid = true;
break;
}
if (i > 0) {
if (newTiles[0].acl() != newTiles[i].acl() || newTiles[0].acm() != newTiles[i].acm()) {
invalid = true;
break;
}
}}
} else {
invalid = true;
}
if (invalid) {
if (this.tiles[0] != null) {
this.ReplaceTiles(null);
}
return;
}
if (this.tiles[0] != null) {
allSame = true;
for (int i = 0; i < this.tiles.Length; ++i) {
// If adr holds for every slot the set counts as unchanged and nothing is copied.
if (!this.tiles[i].adr(newTiles[i])) {
allSame = false;
break;
}}
if (allSame) {
return;
}
copies = new PixelBuffer[this.tiles.Length];
for (int i = 0; i < this.tiles.Length; ++i) {
copies[i] = newTiles[i].o1(4u);
// A null result disposes the earlier results and passes null on, so a failed copy clears the
// layer's tiles.
if (copies[i] == null) {
for (int j = 0; j < i; ++j) {
copies[j].Dispose();
copies[j] = null;
}
copies = null;
break;
}}
this.ReplaceTiles(copies);
return;
}
copies = new PixelBuffer[this.tiles.Length];
for (int i = 0; i < this.tiles.Length; ++i) {
copies[i] = newTiles[i].o1(4u);
if (copies[i] == null) {
for (int j = 0; j < i; ++j) {
copies[j].Dispose();
copies[j] = null;
}
copies = null;
break;
}}
this.ReplaceTiles(copies);
}
#endregion
#region Tile replacement
/// <summary>
/// Takes ownership of the entries in newTiles: each is either stored in tiles or disposed, and its
/// slot in the caller's array is set to null. An invalid set disposes every entry and, if tiles
/// existed, clears them and blanks the surface with adn.
/// </summary>
internal void ReplaceTiles(PixelBuffer[] newTiles) {
int scaledWidth = 0;
int scaledHeight = 0;
bool hadTiles = false;
bool invalid = false;
bool allSame = true;
bool keepScale = false;
if (newTiles != null) {
if (newTiles.Length != this.tiles.Length) {
throw new IndexFault();
}
invalid = false;
for (int i = 0; i < this.tiles.Length; ++i) {
if (newTiles[i] == null) {
invalid = true;
break;
}
if (i > 0)
{if (newTiles[0].acl() != newTiles[i].acl() || newTiles[0].acm() != newTiles[i].acm()){
invalid = true;
break;
}}}
if (invalid) {
for (int i = 0; i < this.tiles.Length; ++i)
{if (newTiles[i] != null) {
newTiles[i].Dispose();
newTiles[i] = null;
}}
}
} else {
invalid = true;
}
// The surface must exist because t3, W2 and adn all use it.
if (this.surface == null) {
this.UpdateSurface();
}
if (this.tiles[0] != null) {
hadTiles = true;
if (!invalid) {
allSame = true;
// Entries for which adr holds are disposed and their old tiles kept; any such match sets keepScale
// so the current scaled size is reused, and a full match returns with nothing changed.
for (int i = 0; i < this.tiles.Length; ++i) {
if (!this.tiles[i].adr(newTiles[i])) {
allSame = false;
} else {
newTiles[i].Dispose();
newTiles[i] = null;
keepScale = true;
}}
if (allSame) {
return;
}}
if (!keepScale) {
if (!invalid) {
// No slot matched: when the new tiles have the old size, the old scaled size and offsets are kept
// and t3 is skipped.
if (this.tiles[0].acl() == newTiles[0].acl()) {
if (this.tiles[0].acm() == newTiles[0].acm()) {
keepScale = true;
scaledWidth = this.scaledTiles[0].acl();
scaledHeight = this.scaledTiles[0].acm();
}}}
for (int i = 0; i < this.tiles.Length; ++i) {
// An aliasing scaled slot is just dropped because the tile it points to is disposed next; a
// separate scaled buffer moves to spareTiles for reuse.
if (object.ReferenceEquals(this.scaledTiles[i], this.tiles[i])) {
this.scaledTiles[i] = null;
} else {
this.spareTiles[i] = this.scaledTiles[i];
this.scaledTiles[i] = null;
}
this.tiles[i].Dispose();
this.tiles[i] = null;
}} else {
scaledWidth = this.scaledTiles[0].acl();
scaledHeight = this.scaledTiles[0].acm();
// Partial match: only slots whose new entry survived are replaced; the others keep their tile and
// scaled buffer.
for (int i = 0; i < this.tiles.Length; ++i) {
if (newTiles[i] == null) {
continue;
}
if (object.ReferenceEquals(this.scaledTiles[i], this.tiles[i])) {
this.scaledTiles[i] = null;
}
else {
this.spareTiles[i] = this.scaledTiles[i];
this.scaledTiles[i] = null;
}
this.tiles[i].Dispose();
this.tiles[i] = null;
}}
} else {
if (invalid) {
return;
}
hadTiles = false;
}
if (!invalid) {
if (!keepScale) {
// A new tile size needs a fresh scaled size and offsets from t3 against the current surface.
if (!newTiles[0].t3(this.surface.acl(), this.surface.acm(), ref scaledWidth, ref scaledHeight, ref this.firstColumnX, ref this.secondColumnX, ref this.firstRowY, ref this.secondRowY, false)) {
throw new LimitFault();
}}
for (int i = 0; i < this.tiles.Length; ++i) {
if (newTiles[i] != null) {
this.tiles[i] = newTiles[i];
newTiles[i] = null;
// A tile already at the scaled size is aliased; otherwise a spare buffer is refilled by E1 or r1
// makes a new one, and failure throws LimitFault.
if (this.tiles[i].acl() == scaledWidth) {
if (this.tiles[i].acm() == scaledHeight) {
this.scaledTiles[i] = this.tiles[i];
continue;
}}
if (this.spareTiles[i] != null) {
this.scaledTiles[i] = this.spareTiles[i];
this.spareTiles[i] = null;
if (!this.tiles[i].E1(4u, (object)this.scaledTiles[i] as Surface, scaledWidth, scaledHeight)) {
throw new LimitFault();
}
continue;
}
this.scaledTiles[i] = this.tiles[i].r1(4u, scaledWidth, scaledHeight);
if (this.scaledTiles[i] == null) {
throw new LimitFault();
}}}
// W2 gets true only when old tiles existed and the scale was recomputed.
if (hadTiles) {
if (keepScale) {
this.surface.W2(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], false, this.surfaceFlags);
} else {
this.surface.W2(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], true, this.surfaceFlags);
}
} else {
this.surface.W2(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], false, this.surfaceFlags);
}
if (this.activeRegion >= 0) {
if (this.activeRegion <= 3) { 
this.DrawActiveRegion();
}}
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}
return;
}
// Invalid input with previous tiles ends here: adn blanks the surface at the layer size.
this.surface.adn(this.GetWidth(), this.GetHeight(), true, this.surfaceFlags);
this.needsRepaint = true;
if (this.suspendCount == 0) {
if (this.isVisible && IsHostShown()) {
if (!this.isCreating) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}}}
}
#endregion
#region Update suspension
/// <summary>
/// tiles[0] stands for the whole set because ReplaceTiles fills or clears all four slots together.
/// </summary>
internal bool HasTiles() {
if (this.tiles[0] != null) {
return true;
}
return false;
			}

public void SuspendUpdates() {
++this.suspendCount;
}

/// <summary>
/// Underflow throws LimitFault. At depth zero with a pending repaint after construction, a missing
/// or wrongly sized surface goes to UpdateSurface, which makes its own host requests; otherwise the
/// host gets L1 if the layer is visible and the host shown.
/// </summary>
public void ResumeUpdates() {
--this.suspendCount;
if (this.suspendCount < 0) {
throw new LimitFault();
}
if (this.suspendCount == 0 && this.needsRepaint && !this.isCreating) {
if (this.surface == null || this.surface.acl() != this.GetWidth() || this.surface.acm() != this.GetHeight()) {
this.UpdateSurface();
return;
}
if (this.isVisible && IsHostShown()) {
ControlHost host = (object)this.hostControl as ControlHost;
host.L1(this, false);
}
}
}
#endregion
#region Container members
/// <summary>
/// A layer cannot hold children; every call throws LimitFault.
/// </summary>
public void AddChild(IHostContainer child) {
throw new LimitFault();
}
public void SetBackColor(System.Drawing.Color color) {
} 
public int GetSuspendCount() {
return this.suspendCount;
}
#endregion
/// <summary>
/// True only when the location is (0,0); IsZeroLocation gives the same result.
/// </summary>
public bool IsAtOrigin() {
System.Drawing.Point location = this.GetLocation();
if (location.X == 0) {
				if (this.GetLocation().Y == 0) {
					return true;
				}
			}
			return false;
}


		public bool IsZeroLocation() {
			System.Drawing.Point location = this.GetLocation();
			if (location.X == 0) {
				if (this.GetLocation().Y == 0) {
					return true;
				}
			}
			return false;
		}


		#region Cursor
		/// <summary>
		/// Only the outermost call saves currentCursor and switches to ProgramHost.BlankCursor;
		/// nested calls just count.
		/// </summary>
		public void BeginCursorOverride() {	
			++this.cursorLockCount;
			if (this.cursorLockCount == 1) {
				this.savedCursor = this.currentCursor;
				this.currentCursor = ProgramHost.BlankCursor;
			}
		}
		/// <summary>
		/// The cursor is restored only when the last override ends; an unmatched call throws
		/// LimitFault.
		/// </summary>
		public void EndCursorOverride() {
			--this.cursorLockCount; 
			if (this.cursorLockCount < 0) {
				throw new LimitFault();
			}
			if (this.cursorLockCount == 0) {
				this.currentCursor = this.savedCursor;
			}
		}
		/// <summary>
		/// During an override this reports the saved cursor rather than the blank one, so callers
		/// see the cursor that will return.
		/// </summary>
		public System.Windows.Forms.Cursor GetCursor() {
			if (this.currentCursor == ProgramHost.BlankCursor) {
				return this.savedCursor;
			}
			return this.currentCursor;
		}
		/// <summary>
		/// Null and BlankCursor are rejected with IndexFault. During an override the new cursor
		/// replaces the saved one, so it appears once EndCursorOverride reaches zero.
		/// </summary>
		public void SetCursor(System.Windows.Forms.Cursor cursor) { 
			if (cursor == null) {
				throw new IndexFault();
			}
			if (cursor == ProgramHost.BlankCursor) {
				throw new IndexFault();
			}			
			if (this.currentCursor == ProgramHost.BlankCursor) { 
				this.savedCursor = cursor;
			} else {
				this.currentCursor = cursor;
			}
		}
		public int GetCursorLockCount() {	
return this.cursorLockCount;
}
#endregion
}
