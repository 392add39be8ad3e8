/*
 * Presents fifteen equally sized pixel buffers as a grid inside a host control, with one cell
 * marked active. SetTiles and ApplyTiles fit the tiles to a cell size and origins computed from
 * the canvas size, keep the fitted versions in scaledTiles and combine them into canvas, and
 * DrawHighlight then marks the active cell. Setters mark the layer dirty and report to the host
 * through SetHitTarget only outside a Show/Arrange bracket and after construction; the last
 * Arrange rebuilds a canvas whose size no longer matches. IsHit and IsOver map host points to a
 * cell index, and each new layer joins a static, locked registry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Instances come only from the Create overloads. The host passed in must be both a Control and an
/// IClickable, because the constructor and the setters cast it to each.
/// </summary>
internal sealed class ScreenLayer : ControlBase, IPointerTarget, IControlElement
{
  /// <summary>
  /// When true, activation and hit handling look up the enclosing CollapsiblePanel and route
  /// through it. When false, NotifyActivated finds no panel and returns early.
  /// </summary>
  private bool usePanel = true;
  /// <summary>
  /// Found lazily on the first activation or hit, then cached. It stays null when no panel encloses
  /// the host.
  /// </summary>
  private CollapsiblePanel owningPanel;
  private bool ignoreBusy;
  private bool dirty;
  /// <summary>
  /// Counts Update calls not yet matched by Repaint. While it is above zero, pointer input selects
  /// no cell unless ignoreBusy is set.
  /// </summary>
  private int busyCount;
  /// <summary>
  /// Holds the cursor to restore when busyCount returns to zero, and the cursor GetCursor reports
  /// while busy.
  /// </summary>
  private Cursor savedCursor = Cursors.Default;
  private Cursor cursor = Cursors.Default;
  public const uint DefaultFlags = 0;
  private ScreenLayer.RefreshCallback refreshCallback;
  /// <summary>
  /// Stays true until the constructor finishes, so setters run during construction never notify the
  /// host and Arrange never rebuilds the canvas early.
  /// </summary>
  private bool constructing = true;
  /// <summary>
  /// Also gates IsOver and Paint, and every host notification except the one in Reset.
  /// </summary>
  private bool pressed = true;
  private Size size = new Size();
  /// <summary>
  /// Set by SetVisible(true) through BeginDrag and cleared by SetVisible(false) through EndDrag.
  /// While it is false, pointer input still reports a hit but selects no cell.
  /// </summary>
  private bool dragging = true;
  /// <summary>
  /// Holds the installed tiles at their own extent. Either all fifteen slots are null or all are
  /// filled, so tiles[0] stands for the whole set in null tests.
  /// </summary>
  private PixelBuffer[] tiles = new PixelBuffer[15];
  /// <summary>
  /// For each slot, holds the buffer actually combined into the canvas. This is the same object as
  /// tiles[i] when the tile already matches the cell size; otherwise it is a rescaled buffer
  /// belonging to that slot.
  /// </summary>
  private PixelBuffer[] scaledTiles = new PixelBuffer[15];
  /// <summary>
  /// Holds rescaled buffers set aside when their slot goes back to the original tile or the tile is
  /// released. A later rescale can then stamp into them through StampMasked instead of allocating
  /// with Contrast.
  /// </summary>
  private PixelBuffer[] spareTiles = new PixelBuffer[15];
  /// <summary>
  /// Holds the combined image of all cells plus the highlight, sized to Width by Height.
  /// RebuildCanvas creates it lazily and Paint draws it.
  /// </summary>
  private PooledBitmap canvas;
  private uint format;
  private Control host;
  private Point location = new Point();
  /// <summary>
  /// Nesting depth of Show/Arrange brackets. While it is non-zero, setters only mark the layer
  /// dirty and drawing is skipped.
  /// </summary>
  private int updateDepth;
  /// <summary>
  /// Left edges of the grid columns in canvas pixels. TryDispatchTwelveRefsSwitched fills them
  /// together with row0 to row4. In the three-column layout only column0 to column2 are read.
  /// </summary>
  private int column0;
  private int column1;
  private int column2;
  private int column3;
  private int column4;
  /// <summary>
  /// Top edges of the grid rows. A non-zero row4 (in SelectAt) or row3 (in DrawHighlight) switches
  /// from five columns by three rows to three columns by five rows.
  /// </summary>
  private int row0;
  private int row1;
  private int row2;
  private int row3;
  private int row4;
  /// <summary>
  /// Cell index in row-major order. Only values from 0 to 14 are highlighted.
  /// </summary>
  private int activeIndex;
  /// <summary>
  /// Guards registry. Register spins on TryEnter until it gets a non-zero token and hands that
  /// token back to Exit.
  /// </summary>
  private static CriticalLock registryLock = new CriticalLock();
  /// <summary>
  /// Holds each registered layer in the first free slot, and grows by 1024 slots when full.
  /// </summary>
  private static ScreenLayer[] registry = new ScreenLayer[1024];

  /// <summary>
  /// Each overload forwards to CreateCore and fills in true for every flag it does not take.
  /// </summary>
  internal static ScreenLayer Create(IControlElement host, uint format, Point location, Size size) => ScreenLayer.CreateCore(host, format, location, size, (ScreenLayer.RefreshCallback) null, true, true, true);

  internal static ScreenLayer Create(IControlElement host, uint format, Point location, Size size, ScreenLayer.RefreshCallback callback) => ScreenLayer.CreateCore(host, format, location, size, callback, true, true, true);

  internal static ScreenLayer Create(IControlElement host, uint format, Point location, Size size, ScreenLayer.RefreshCallback callback, bool visible) => ScreenLayer.CreateCore(host, format, location, size, callback, visible, true, true);

  internal static ScreenLayer Create(IControlElement host, uint format, Point location, Size size, ScreenLayer.RefreshCallback callback, bool visible, bool enabled) => ScreenLayer.CreateCore(host, format, location, size, callback, visible, enabled, true);

  /// <summary>
  /// Rejects a null host, builds the layer, then hands it to the host through SetParent. The layer
  /// is already registered by then, inside the constructor.
  /// </summary>
  internal static ScreenLayer CreateCore(IControlElement host, uint format, Point location, Size size, ScreenLayer.RefreshCallback callback, bool visible, bool enabled, bool usePanel)
  {
    if (host == null)
      throw new InvalidArgumentException();
    ScreenLayer layer = new ScreenLayer(host, format, location, size, callback, visible, enabled, usePanel);
    host.SetParent(layer);
    return layer;
  }

  private ScreenLayer(IControlElement host, uint format, Point location, Size size, ScreenLayer.RefreshCallback callback, bool visible, bool enabled, bool usePanel)
  {
    // Opens an update bracket so the setters below only record state. The Arrange further down
    // closes it, and because constructing is still true, that Arrange neither rebuilds the canvas
    // nor notifies the host.
    this.Show();
    this.refreshCallback = callback;
    this.host = (Control) host;
    this.format = format;
    this.usePanel = usePanel;
    // Starting from 1 by 1 makes SetSize see a change for any other requested size. A requested 1
    // by 1 hits SetSize's early return and is kept as is.
    this.size = new Size(1, 1);
    this.SetLocation(location);
    this.SetSize(size);
    this.SetVisible(visible);
    this.SetEnabled(enabled);
    this.Arrange();
    // Registration happens before constructing is cleared, so the layer is in the registry before
    // any notification to the host can occur.
    ScreenLayer.Register(this);
    this.constructing = false;
  }

  private static void Register(ScreenLayer layer)
  {
    int token = 0;
    if (layer == null)
      throw new InvalidArgumentException();
    try
    {
      do
      {
        // TryEnter can leave token at zero, so the loop retries until the lock is held.
        ScreenLayer.registryLock.TryEnter(ref token);
      }
      while (token == 0);
      // A layer already present raises InvalidStateException, which the catch below takes. The
      // lock is released, Register returns normally and the registry is unchanged.
      for (int index = 0; index < ScreenLayer.registry.Length; ++index)
      {
        if ((object) ScreenLayer.registry[index] == (object) layer)
          throw new InvalidStateException();
      }
      // Reuses the first null slot and releases the lock before returning.
      for (int index = 0; index < ScreenLayer.registry.Length; ++index)
      {
        if (ScreenLayer.registry[index] == null)
        {
          ScreenLayer.registry[index] = layer;
          ScreenLayer.registryLock.Exit(token);
          return;
        }
      }
      // With no free slot, the array grows by 1024 and the old entries move across. For example,
      // with 1024 layers the new one lands in slot 1024 of a 2048-slot array.
      ScreenLayer[] previous = ScreenLayer.registry;
      ScreenLayer.registry = new ScreenLayer[previous.Length + 1024];
      for (int index = 0; index < previous.Length; ++index)
      {
        ScreenLayer.registry[index] = previous[index];
        previous[index] = (ScreenLayer) null;
      }
      ScreenLayer.registry[previous.Length] = layer;
      for (int index = previous.Length + 1; index < ScreenLayer.registry.Length; ++index)
        ScreenLayer.registry[index] = (ScreenLayer) null;
      ScreenLayer.registryLock.Exit(token);
    }
    catch (Exception)
    {
      // A zero token means the lock was never taken, so there is nothing to release.
      if (token == 0)
        return;
      ScreenLayer.registryLock.Exit(token);
    }
  }

  public Point Location() => this.location;

  /// <summary>
  /// The index must be below 15. The caller receives what Desaturate(8U) returns for the stored
  /// tile, or null before any tiles are set.
  /// </summary>
  internal PixelBuffer GetTile(uint index)
  {
    if ((long) index >= (long) this.tiles.Length)
      throw new InvalidArgumentException();
    return this.tiles[(int) index] == null ? (PixelBuffer) null : this.tiles[(int) index].Desaturate(8U);
  }

  public Size ElementSize() => this.size;

  internal int GetActiveIndex() => this.activeIndex;

  /// <summary>
  /// Runs after each change of the active index. Without an owning panel it stops at once, so
  /// refreshCallback and ActivateSection fire only for layers placed inside a CollapsiblePanel.
  /// </summary>
  private void NotifyActivated()
  {
    if (this.usePanel && this.GetHost() != null && this.owningPanel == null)
      this.owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement) this.host);
    if (this.owningPanel == null)
      return;
    this.owningPanel.CountPopupEntry();
    if (this.refreshCallback != null)
      this.refreshCallback(this);
    TitledStackPanel.ActivateSection((IControlElement) this.host);
  }

  /// <summary>
  /// Maps activeIndex to a cell origin and marks that cell on the canvas, passing the cell extent
  /// from scaledTiles[0].GetOriginX/GetOriginY. With row3 zero the grid is five columns by three
  /// rows: column is index % 5 and row is index / 5, so index 7 gives column2, row1. Otherwise the
  /// grid is three by five, so index 7 gives column1, row2. An index outside 0 to 14, or a failed
  /// canvas call, raises InvalidStateException.
  /// </summary>
  private void DrawHighlight()
  {
    bool drawn = false;
    if (this.row3 == 0)
    {
      switch (this.activeIndex)
      {
        case 0:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column0, this.row0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 1:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column1, this.row0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 2:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column2, this.row0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 3:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column3, this.row0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 4:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column4, this.row0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 5:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column0, this.row1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 6:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column1, this.row1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 7:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column2, this.row1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 8:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column3, this.row1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 9:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column4, this.row1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 10:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column0, this.row2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 11:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column1, this.row2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 12:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column2, this.row2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 13:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column3, this.row2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 14:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column4, this.row2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        default:
          throw new InvalidStateException();
      }
    }
    else
    {
      switch (this.activeIndex)
      {
        case 0:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column0, this.row0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 1:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column1, this.row0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 2:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column2, this.row0, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 3:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column0, this.row1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 4:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column1, this.row1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 5:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column2, this.row1, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 6:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column0, this.row2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 7:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column1, this.row2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 8:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column2, this.row2, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 9:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column0, this.row3, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 10:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column1, this.row3, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 11:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column2, this.row3, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 12:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column0, this.row4, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 13:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column1, this.row4, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        case 14:
          if (!this.canvas.TryInvokeFiveIntsRefBool(this.column2, this.row4, this.scaledTiles[0].GetOriginX(), this.scaledTiles[0].GetOriginY(), 2, ref drawn))
            throw new InvalidStateException();
          break;
        default:
          throw new InvalidStateException();
      }
    }
  }

  internal void SetActiveIndex(int index)
  {
    // Repeating the current index does nothing, not even NotifyActivated.
    if (index == this.activeIndex)
      return;
    // With tiles installed, DrawHighlight runs for the outgoing cell before the index changes and
    // for the incoming cell after it. The incoming index must then be 0 to 14, or DrawHighlight
    // throws after activeIndex has already been updated.
    if (this.scaledTiles[0] != null && this.activeIndex >= 0 && this.activeIndex <= 14)
      this.DrawHighlight();
    this.activeIndex = index;
    if (this.scaledTiles[0] != null)
    {
      this.DrawHighlight();
      this.dirty = true;
      if (this.updateDepth == 0 && this.pressed && ((IControlElement) this.host).IsActive() && !this.constructing)
        ((IClickable) this.host).SetHitTarget(this, false);
    }
    // Without tiles the index is still stored and announced. It takes effect in the next
    // ApplyTiles or RebuildCanvas, which highlight it when it is in range.
    this.NotifyActivated();
  }

  /// <summary>
  /// Moves the layer without touching the canvas. The host is told through SetHitTarget with true,
  /// as the size setters do, whereas content changes pass false.
  /// </summary>
  public void SetLocation(Point location)
  {
    this.location = location;
    this.dirty = true;
    if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
      return;
    ((IClickable) this.host).SetHitTarget(this, true);
  }

  /// <summary>
  /// Wraps both dimension setters in one Show/Arrange bracket. Each inner setter opens and closes
  /// its own bracket, but its Arrange only brings updateDepth back to 1. So resizing from 100×50 to
  /// 200×80 rebuilds the canvas once, in the outer Arrange, rather than twice.
  /// </summary>
  public void SetSize(Size size)
  {
    if (size.Width == this.Width() && size.Height == this.Height())
      return;
    this.Show();
    this.SetLeft(size.Width);
    this.SetTop(size.Height);
    this.Arrange();
  }

  /// <summary>
  /// Sets the width, not a position. A width below 1 raises InvalidArgumentException, and an
  /// unchanged width returns before anything is marked dirty.
  /// </summary>
  public void SetLeft(int width)
  {
    if (width < 1)
      throw new InvalidArgumentException();
    if (width == this.size.Width)
      return;
    this.Show();
    this.size = new Size(width, this.size.Height);
    this.dirty = true;
    this.Arrange();
    if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
      return;
    ((IClickable) this.host).SetHitTarget(this, true);
  }

  /// <summary>
  /// Sets the height under the same rules as SetLeft.
  /// </summary>
  public void SetTop(int height)
  {
    if (height < 1)
      throw new InvalidArgumentException();
    if (height == this.size.Height)
      return;
    this.Show();
    this.size = new Size(this.size.Width, height);
    this.dirty = true;
    this.Arrange();
    if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
      return;
    ((IClickable) this.host).SetHitTarget(this, true);
  }

  public Control GetHost() => this.host;

  /// <summary>
  /// Brings canvas to the current Width by Height and refits the tiles to it. The first call only
  /// creates the canvas; later calls return early when the size already matches.
  /// </summary>
  private void RebuildCanvas()
  {
    int width = 0;
    int height = 0;
    if (this.canvas == null)
    {
      this.canvas = PooledBitmap.CreateWithFormat(9U, this.Width(), this.Height(), this.format);
    }
    else
    {
      if (this.canvas.GetOriginX() == this.Width() && this.canvas.GetOriginY() == this.Height())
        return;
      // Without tiles, the canvas is only resized and filled, in the else branch below.
      if (this.tiles[0] != null)
      {
        this.canvas.ResizeAndFill(9U, this.Width(), this.Height(), this.format);
        // Computes, for the new canvas size, the cell width and height into the locals and the
        // column and row origins into the fields.
        if (!this.tiles[0].TryDispatchTwelveRefsSwitched(this.canvas.GetOriginX(), this.canvas.GetOriginY(), ref width, ref height, ref this.column0, ref this.column1, ref this.column2, ref this.column3, ref this.column4, ref this.row0, ref this.row1, ref this.row2, ref this.row3, ref this.row4, false))
          throw new InvalidStateException();
        // When scaledTiles[0] is tiles[0], the tiles were in use unscaled. If the new cell size
        // differs, every slot gets a rescaled buffer, stamped into a spare when one exists and
        // otherwise allocated by Contrast.
        if ((object) this.scaledTiles[0] == (object) this.tiles[0])
        {
          if ((int) this.tiles[0].GetOriginX() != width || (int) this.tiles[0].GetOriginY() != height)
          {
            for (int index = 0; index < this.tiles.Length; ++index)
            {
              if (this.spareTiles[index] != null)
              {
                this.scaledTiles[index] = this.spareTiles[index];
                this.spareTiles[index] = (PixelBuffer) null;
                if (!this.tiles[index].StampMasked(8U, this.scaledTiles[index] as PooledBitmap, width, height))
                  throw new InvalidStateException();
              }
              else
              {
                this.scaledTiles[index] = this.tiles[index].Contrast(8U, width, height);
                if (this.scaledTiles[index] == null)
                  throw new InvalidStateException();
              }
            }
          }
          // All fifteen fitted tiles are recombined and the highlight redrawn, whether or not the
          // cell size changed.
          this.canvas.CombineLayersFiltered(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], true, this.format);
          if (this.activeIndex >= 0 && this.activeIndex <= 14)
            this.DrawHighlight();
          this.dirty = true;
          if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
            return;
          ((IClickable) this.host).SetHitTarget(this, false);
        }
        else
        {
          // Here the tiles were rescaled before. If the originals now fit the cell exactly, the
          // rescaled buffers become spares and the originals are used directly. Otherwise
          // StampMasked redraws each tile into its rescaled buffer at the new cell size.
          if ((int) this.scaledTiles[0].GetOriginX() != width || (int) this.scaledTiles[0].GetOriginY() != height)
          {
            if ((int) this.tiles[0].GetOriginX() == width && (int) this.tiles[0].GetOriginY() == height)
            {
              for (int index = 0; index < this.tiles.Length; ++index)
              {
                this.spareTiles[index] = this.scaledTiles[index];
                this.scaledTiles[index] = this.tiles[index];
              }
            }
            else
            {
              for (int index = 0; index < this.tiles.Length; ++index)
              {
                if (!this.tiles[index].StampMasked(8U, this.scaledTiles[index] as PooledBitmap, width, height))
                  throw new InvalidStateException();
              }
            }
          }
          this.canvas.CombineLayersFiltered(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], true, this.format);
          if (this.activeIndex >= 0 && this.activeIndex <= 14)
            this.DrawHighlight();
          this.dirty = true;
          if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
            return;
          ((IClickable) this.host).SetHitTarget(this, false);
        }
      }
      else
      {
        this.canvas.ResizeAndFill(9U, this.Width(), this.Height(), this.format);
        this.dirty = true;
        if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
          return;
        ((IClickable) this.host).SetHitTarget(this, false);
      }
    }
  }

  public int Width() => this.size.Width;

  public int Height() => this.size.Height;

  public bool IsPressed() => this.pressed;

  /// <summary>
  /// Deactivate and Reset are the enabled state (see SetEnabled). ContainsPoint, IsHit and Draw all
  /// ignore an element that is not pressed.
  /// </summary>
  public void Deactivate()
  {
    // When pressed is already set, nothing changes and the host is not notified.
    if (this.pressed)
      return;
    this.pressed = true;
    this.dirty = true;
    if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
      return;
    ((IClickable) this.host).SetHitTarget(this, false);
  }

  public void Reset()
  {
    if (!this.pressed)
      return;
    this.pressed = false;
    this.dirty = true;
    // This test leaves out pressed, which is now false, so the host still gets SetHitTarget after
    // the layer is turned off.
    if (this.updateDepth != 0 || !((IControlElement) this.host).IsActive() || this.constructing)
      return;
    ((IClickable) this.host).SetHitTarget(this, false);
  }

  /// <summary>
  /// Toggles pressed by calling whichever of Reset or Deactivate flips it.
  /// </summary>
  public void Activate()
  {
    if (this.pressed)
      this.Reset();
    else
      this.Deactivate();
  }

  public void SetEnabled(bool enabled)
  {
    if (enabled)
      this.Deactivate();
    else
      this.Reset();
  }

  public bool IsEnabled() => ((IControlElement) this.host).IsEnabled();

  public bool IsActive() => ((IControlElement) this.host).IsActive();

  public bool IsDragging() => this.dragging;

  /// <summary>
  /// Sets dragging; SetVisible(true) reaches the layer through this method.
  /// </summary>
  public void BeginDrag()
  {
    if (this.dragging)
      return;
    this.dragging = true;
    this.dirty = true;
    if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
      return;
    ((IClickable) this.host).SetHitTarget(this, false);
  }

  public void EndDrag()
  {
    if (!this.dragging)
      return;
    this.dragging = false;
    this.dirty = true;
    if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
      return;
    ((IClickable) this.host).SetHitTarget(this, false);
  }

  /// <summary>
  /// Toggles dragging the same way Activate toggles pressed.
  /// </summary>
  public void Collapse()
  {
    if (this.dragging)
      this.EndDrag();
    else
      this.BeginDrag();
  }

  public void SetVisible(bool visible)
  {
    if (visible)
      this.BeginDrag();
    else
      this.EndDrag();
  }

  /// <summary>
  /// The point and location share the host's coordinate space. A point on the right or bottom edge
  /// is outside, because Rectangle.Contains excludes those edges.
  /// </summary>
  internal bool ContainsPoint(Point point)
  {
    return new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point) && this.IsPressed() && this.IsActive();
  }

  /// <summary>
  /// Takes coordinates relative to the layer's top-left corner and selects the cell containing
  /// them. The index is left alone for a point left of the first column, above the first row, or in
  /// a gap past a cell's right or bottom edge.
  /// </summary>
  private void SelectAt(int x, int y)
  {
    if (x < 0 || x >= this.Width())
      throw new InvalidArgumentException();
    if (y < 0 || y >= this.Height())
      throw new InvalidArgumentException();
    if (this.scaledTiles[0] == null)
      return;
    int[] columns;
    int[] rows;
    // A zero row4 picks five columns by three rows; otherwise the grid is three columns by five
    // rows.
    if (this.row4 == 0)
    {
      columns = new int[] { this.column0, this.column1, this.column2, this.column3, this.column4 };
      rows = new int[] { this.row0, this.row1, this.row2 };
    }
    else
    {
      columns = new int[] { this.column0, this.column1, this.column2 };
      rows = new int[] { this.row0, this.row1, this.row2, this.row3, this.row4 };
    }
    // Scans from the last origin down to find the greatest one not beyond x. Example: columns at
    // 10, 60, 110, 160 and 210 with cells 40 wide, and x = 75. The scan stops at column 1 (60),
    // and 75 < 100, so the point is inside; in row 2 the index is 2 * 5 + 1 = 11. An x of 105 also
    // stops at column 1 but fails the width test, so nothing is selected.
    int column = columns.Length - 1;
    while (column >= 0 && x < columns[column])
      --column;
    if (column < 0)
      return;
    int row = rows.Length - 1;
    while (row >= 0 && y < rows[row])
      --row;
    if (row < 0)
      return;
    if (x >= columns[column] + (int) this.scaledTiles[0].GetOriginX() || y >= rows[row] + (int) this.scaledTiles[0].GetOriginY())
      return;
    this.SetActiveIndex(row * columns.Length + column);
  }

  /// <summary>
  /// Returns true for any point inside an enabled layer on an active host, whether or not a cell
  /// gets selected. Selection also needs dragging set, the host enabled, and no pending Update
  /// unless ignoreBusy is set.
  /// </summary>
  public bool IsHit(Point point)
  {
    bool handled = false;
    if (!new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point) || !this.IsPressed() || !this.IsActive())
      return false;
    if (this.IsDragging() && this.IsEnabled() && (this.busyCount == 0 || this.ignoreBusy))
    {
      if (this.usePanel && this.GetHost() != null && this.owningPanel == null)
        this.owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement) this.host);
      // With usePanel, the activation is routed through CollapsiblePanel before the cell is
      // selected.
      if (this.usePanel)
        CollapsiblePanel.RouteActivation((Control) this.host, ref handled);
      // Converts to layer-relative coordinates. The containment test above keeps them within 0 to
      // Width-1 and 0 to Height-1, as SelectAt requires.
      int x = point.X - this.Location().X;
      int y = point.Y - this.Location().Y;
      this.SelectAt(x, y);
    }
    return true;
  }

  /// <summary>
  /// Selects the same way as IsHit but without the panel lookup or routing, so hovering changes the
  /// active cell without going through CollapsiblePanel.
  /// </summary>
  public bool IsOver(Point point)
  {
    if (!new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point) || !this.IsPressed() || !this.IsActive())
      return false;
    if (this.IsDragging() && this.IsEnabled() && (this.busyCount == 0 || this.ignoreBusy))
    {
      int x = point.X - this.Location().X;
      int y = point.Y - this.Location().Y;
      this.SelectAt(x, y);
    }
    return true;
  }

  /// <summary>
  /// Skips painting when the clip rectangle misses the layer's bounds, during an update bracket, or
  /// while the layer or host is inactive.
  /// </summary>
  public void Draw(System.Drawing.Graphics graphics, Rectangle clip)
  {
    if (this.updateDepth != 0 || !this.IsPressed() || (!this.IsActive() || !clip.IntersectsWith(new Rectangle(new Point(this.location.X, this.location.Y), this.size))))
      return;
    this.Paint(graphics, clip);
  }

  private void Paint(System.Drawing.Graphics graphics, Rectangle clip)
  {
    if (this.updateDepth != 0 || !this.IsPressed() || !this.IsActive())
      return;
    // dirty is cleared before the null-graphics check, so a call with null graphics still counts
    // as a paint.
    this.dirty = false;
    if (graphics == null)
      return;
    // The constructor never creates the canvas, so the first paint builds it here at the current
    // size.
    if (this.canvas == null)
      this.RebuildCanvas();
    this.canvas.PaintTo(graphics, this.Location().X, this.Location().Y);
  }

  /// <summary>
  /// Accepts an array the caller keeps. The layer stores what Desaturate(8U) returns for each entry
  /// and leaves the caller's buffers alone. The array must hold exactly 15 entries. A null array, a
  /// null entry, or entries whose extent differs from source[0] clear any installed tiles instead.
  /// </summary>
  internal void SetTiles(PixelBuffer[] source)
  {
    PixelBuffer[] copies = (PixelBuffer[]) null;
    bool invalid = false;
    bool unchanged = true;
    if (source != null)
    {
      if (source.Length != this.tiles.Length)
      {
        throw new InvalidArgumentException();
      }
      else
      {
        invalid = false;
        for (int index = 0; index < this.tiles.Length; ++index)
        {
          if (source[index] == null)
          {
            invalid = true;
            break;
          }
          if (index > 0 && ((int) source[0].GetOriginX() != (int) source[index].GetOriginX() || (int) source[0].GetOriginY() != (int) source[index].GetOriginY()))
          {
            invalid = true;
            break;
          }
        }
      }
    }
    else
      invalid = true;
    if (invalid)
    {
      if (this.tiles[0] == null)
        return;
      this.ApplyTiles((PixelBuffer[]) null);
    }
    else if (this.tiles[0] != null)
    {
      // When every slot is compatible with what is installed, no work is done. Otherwise all
      // fifteen entries go through Desaturate, and ApplyTiles works out again which slots really
      // change.
      unchanged = true;
      for (int index = 0; index < this.tiles.Length; ++index)
      {
        if (!this.tiles[index].IsCompatibleWith(source[index]))
        {
          unchanged = false;
          break;
        }
      }
      if (unchanged)
        return;
      copies = new PixelBuffer[this.tiles.Length];
      for (int index = 0; index < this.tiles.Length; ++index)
      {
        copies[index] = source[index].Desaturate(8U);
        // A null result disposes the entries already produced and passes null on, so ApplyTiles
        // then clears the installed tiles.
        if (copies[index] == null)
        {
          for (int index1 = 0; index1 < index; ++index1)
          {
            copies[index1].Dispose();
            copies[index1] = (PixelBuffer) null;
          }
          copies = (PixelBuffer[]) null;
          break;
        }
      }
      this.ApplyTiles(copies);
    }
    else
    {
      copies = new PixelBuffer[this.tiles.Length];
      for (int index = 0; index < this.tiles.Length; ++index)
      {
        copies[index] = source[index].Desaturate(8U);
        if (copies[index] == null)
        {
          for (int index1 = 0; index1 < index; ++index1)
          {
            copies[index1].Dispose();
            copies[index1] = (PixelBuffer) null;
          }
          copies = (PixelBuffer[]) null;
          break;
        }
      }
      this.ApplyTiles(copies);
    }
  }

  /// <summary>
  /// Takes ownership of the array's entries. Each one is either installed or disposed, and its slot
  /// in source is set to null in both cases, so callers must not use those buffers afterwards.
  /// </summary>
  internal void ApplyTiles(PixelBuffer[] source)
  {
    int width = 0;
    int height = 0;
    bool hadTiles = false;
    bool invalid = false;
    bool allSame = true;
    bool reused = false;
    if (source != null)
    {
      if (source.Length != this.tiles.Length)
        throw new InvalidArgumentException();
      invalid = false;
      for (int index = 0; index < this.tiles.Length; ++index)
      {
        if (source[index] == null)
        {
          invalid = true;
          break;
        }
        if (index > 0 && ((int) source[0].GetOriginX() != (int) source[index].GetOriginX() || (int) source[0].GetOriginY() != (int) source[index].GetOriginY()))
        {
          invalid = true;
          break;
        }
      }
      // An invalid array is disposed here and then treated like null, which clears the layer.
      if (invalid)
      {
        for (int index = 0; index < this.tiles.Length; ++index)
        {
          if (source[index] != null)
          {
            source[index].Dispose();
            source[index] = (PixelBuffer) null;
          }
        }
      }
    }
    else
      invalid = true;
    // The canvas must exist before its size can drive the layout below.
    if (this.canvas == null)
      this.RebuildCanvas();
    // With tiles installed, each compatible new entry is disposed and its old tile kept. If all
    // fifteen match, nothing else changes.
    if (this.tiles[0] != null)
    {
      hadTiles = true;
      if (!invalid)
      {
        allSame = true;
        for (int index = 0; index < this.tiles.Length; ++index)
        {
          if (!this.tiles[index].IsCompatibleWith(source[index]))
          {
            allSame = false;
          }
          else
          {
            source[index].Dispose();
            source[index] = (PixelBuffer) null;
            reused = true;
          }
        }
        if (allSame)
          return;
      }
      // No slot was kept, so every old tile is disposed and any separate rescaled buffer moves to
      // spareTiles. If the new set has the same extent as the old one, the previous cell size is
      // kept and reused is set, so the layout is not recomputed.
      if (!reused)
      {
        if (!invalid && (int) this.tiles[0].GetOriginX() == (int) source[0].GetOriginX() && (int) this.tiles[0].GetOriginY() == (int) source[0].GetOriginY())
        {
          reused = true;
          width = this.scaledTiles[0].GetOriginX();
          height = this.scaledTiles[0].GetOriginY();
        }
        for (int index = 0; index < this.tiles.Length; ++index)
        {
          if ((object) this.scaledTiles[index] == (object) this.tiles[index])
            this.scaledTiles[index] = (PixelBuffer) null;
          else
          {
            this.spareTiles[index] = this.scaledTiles[index];
            this.scaledTiles[index] = (PixelBuffer) null;
          }
          this.tiles[index].Dispose();
          this.tiles[index] = (PixelBuffer) null;
        }
      }
      else
      {
        // Some slots were kept, so the grid and cell size stay as they are and only slots with a
        // new entry are released and replaced. For example, if only slot 14 differs, fourteen new
        // entries have been disposed and only slot 14 is rebuilt.
        width = this.scaledTiles[0].GetOriginX();
        height = this.scaledTiles[0].GetOriginY();
        for (int index = 0; index < this.tiles.Length; ++index)
        {
          if (source[index] != null)
          {
            if ((object) this.scaledTiles[index] == (object) this.tiles[index])
              this.scaledTiles[index] = (PixelBuffer) null;
            else
            {
              this.spareTiles[index] = this.scaledTiles[index];
              this.scaledTiles[index] = (PixelBuffer) null;
            }
            this.tiles[index].Dispose();
            this.tiles[index] = (PixelBuffer) null;
          }
        }
      }
    }
    else
    {
      // There are no tiles and nothing valid to install, so the canvas is left as it is.
      if (invalid)
        return;
      hadTiles = false;
    }
    if (!invalid)
    {
      // The cell layout is computed only for a fresh set. Otherwise the width and height locals
      // were taken from the previous scaledTiles[0].
      if (!reused && !source[0].TryDispatchTwelveRefsSwitched((int) this.canvas.GetOriginX(), (int) this.canvas.GetOriginY(), ref width, ref height, ref this.column0, ref this.column1, ref this.column2, ref this.column3, ref this.column4, ref this.row0, ref this.row1, ref this.row2, ref this.row3, ref this.row4, false))
        throw new InvalidStateException();
      for (int index = 0; index < this.tiles.Length; ++index)
      {
        if (source[index] != null)
        {
          this.tiles[index] = source[index];
          source[index] = (PixelBuffer) null;
          // A tile of exactly cell size is used directly. Otherwise a spare buffer is stamped, and
          // only when there is no spare is a new buffer allocated by Contrast.
          if ((int) this.tiles[index].GetOriginX() == width && (int) this.tiles[index].GetOriginY() == height)
            this.scaledTiles[index] = this.tiles[index];
          else if (this.spareTiles[index] != null)
          {
            this.scaledTiles[index] = this.spareTiles[index];
            this.spareTiles[index] = (PixelBuffer) null;
            if (!this.tiles[index].StampMasked(8U, this.scaledTiles[index] as PooledBitmap, width, height))
              throw new InvalidStateException();
          }
          else
          {
            this.scaledTiles[index] = this.tiles[index].Contrast(8U, width, height);
            if (this.scaledTiles[index] == null)
              throw new InvalidStateException();
          }
        }
      }
      // Passes true to CombineLayersFiltered only when a full set of a different extent replaced
      // existing tiles and the layout was recomputed. It passes false for a first set or when the
      // old layout was kept.
      if (hadTiles && !reused)
        this.canvas.CombineLayersFiltered(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], true, this.format);
      else
        this.canvas.CombineLayersFiltered(this.scaledTiles[0], this.scaledTiles[1], this.scaledTiles[2], this.scaledTiles[3], this.scaledTiles[4], this.scaledTiles[5], this.scaledTiles[6], this.scaledTiles[7], this.scaledTiles[8], this.scaledTiles[9], this.scaledTiles[10], this.scaledTiles[11], this.scaledTiles[12], this.scaledTiles[13], this.scaledTiles[14], false, this.format);
      if (this.activeIndex >= 0 && this.activeIndex <= 14)
        this.DrawHighlight();
      this.dirty = true;
      if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
        return;
      ((IClickable) this.host).SetHitTarget(this, false);
    }
    else
    {
      // When clearing, the canvas goes through TryInvokeWithIntsAndFlags at the current size and
      // the host is notified. The tile slots were already emptied above.
      this.canvas.TryInvokeWithIntsAndFlags((int) this.Width(), (int) this.Height(), true, this.format);
      this.dirty = true;
      if (this.updateDepth != 0 || !this.pressed || !((IControlElement) this.host).IsActive() || this.constructing)
        return;
      ((IClickable) this.host).SetHitTarget(this, false);
    }
  }

  internal bool HasTiles() => this.tiles[0] != null;

  /// <summary>
  /// Each Show must be matched by one Arrange, and such pairs can nest.
  /// </summary>
  public void Show() => ++this.updateDepth;

  public void Arrange()
  {
    --this.updateDepth;
    if (this.updateDepth < 0)
      throw new InvalidStateException();
    // Work happens only when the outermost bracket closes, something has changed, and construction
    // is over.
    if (this.updateDepth != 0 || !this.dirty || this.constructing)
      return;
    // A size mismatch needs a rebuild, which notifies the host itself. Otherwise only the host is
    // told, and only if the layer is enabled and the host active.
    if (this.canvas == null || (int) this.canvas.GetOriginX() != (int) this.Width() || (int) this.canvas.GetOriginY() != (int) this.Height())
    {
      this.RebuildCanvas();
    }
    else
    {
      if (!this.pressed || !((IControlElement) this.host).IsActive())
        return;
      ((IClickable) this.host).SetHitTarget(this, false);
    }
  }

  /// <summary>
  /// A layer cannot be given a parent; any call raises InvalidStateException.
  /// </summary>
  public void SetParent(IControlElement parent) => throw new InvalidStateException();

  public void SetBackColor(Color color)
  {
  }

  /// <summary>
  /// Returns the current update depth.
  /// </summary>
  public int GetKind() => this.updateDepth;

  /// <summary>
  /// IsLocked and IsReadOnly both report true only when the layer sits at the host origin (0, 0).
  /// </summary>
  public bool IsLocked()
  {
    Point current = this.Location();
    if (current.X == 0 && this.Location().Y == 0)
      return true;
    return false;
  }

  public bool IsReadOnly()
  {
    Point current = this.Location();
    if (current.X == 0 && this.Location().Y == 0)
      return true;
    return false;
  }

  /// <summary>
  /// Only the first of nested calls saves the cursor and shows the wait cursor; the matching last
  /// Repaint restores it.
  /// </summary>
  public void Update()
  {
    ++this.busyCount;
    if (this.busyCount != 1)
      return;
    this.savedCursor = this.cursor;
    this.cursor = AppEnvironment.WaitCursor;
  }

  public void Repaint()
  {
    // More Repaint calls than Update calls raise InvalidStateException.
    --this.busyCount;
    if (this.busyCount < 0)
      throw new InvalidStateException();
    if (this.busyCount != 0)
      return;
    this.cursor = this.savedCursor;
  }

  /// <summary>
  /// While busy, reports the saved cursor instead of the wait cursor, so callers see the cursor
  /// that will come back.
  /// </summary>
  public Cursor GetCursor() => this.cursor != AppEnvironment.WaitCursor ? this.cursor : this.savedCursor;

  /// <summary>
  /// Rejects null and the wait cursor. During a busy period the new cursor is stored in savedCursor
  /// and appears when the last Repaint runs.
  /// </summary>
  public void SetCursor(Cursor cursor)
  {
    if (cursor == (Cursor) null || cursor == AppEnvironment.WaitCursor)
      throw new InvalidArgumentException();
    else if (this.cursor == AppEnvironment.WaitCursor)
      this.savedCursor = cursor;
    else
      this.cursor = cursor;
  }

  /// <summary>
  /// Returns the busy nesting count.
  /// </summary>
  public int GetLayer() => this.busyCount;

  /// <summary>
  /// NotifyActivated calls this with the layer after its active cell changes, and only when an
  /// owning panel was found.
  /// </summary>
  public delegate void RefreshCallback(ScreenLayer layer);
}
