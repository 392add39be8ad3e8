/*
 * Models a fixed-width vertical strip that a host control positions and paints by tiling a cached
 * bitmap. Each setter marks the element dirty and calls IDockHost.Dock on the host, unless a
 * Show/Arrange bracket is open or construction is still running; in those cases the last Arrange
 * sends one deferred notice. Update and Repaint nest a wait cursor that GetCursor hides and
 * SetCursor works around. Each new instance is also recorded in a static, growable array guarded
 * by a spin lock.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal sealed class Lamp : IPointProbe, IControlElement {
  /// <summary>
  /// Each factory fills in defaults and goes through CreateInternal, which builds the element and
  /// then hands it to subscriber.SetParent.
  /// </summary>
  internal static Lamp Create(IControlElement subscriber, Point location, int height) {
    return CreateInternal(subscriber, location, height, true, true, borderWidth);
  }
  internal static Lamp CreateVisible(IControlElement subscriber, Point location, int height, bool visible) {
    return CreateInternal(subscriber, location, height, visible, true, borderWidth);
  }
  internal static Lamp CreateWithEnabled(IControlElement subscriber, Point location, int height, bool visible, bool enabled) {
    return CreateInternal(subscriber, location, height, visible, enabled, borderWidth);
  }
  internal static Lamp CreateInternal(IControlElement subscriber, Point location, int height, bool visible, bool enabled, int boundWidth) {
    Lamp t = null;
    t = new Lamp(subscriber, location, height, visible, enabled, boundWidth);
    subscriber.SetParent(t);
    return t;
  }

  private Color color = Color.Black;
  /// <summary>
  /// Stays true until the constructor's last step, so changes made while building never reach the
  /// host.
  /// </summary>
  private bool ignoreStateChanges = true;
  /// <summary>
  /// Set by each visible change and cleared only in redraw; Arrange checks it to see whether a
  /// notice is owed.
  /// </summary>
  private bool isNeedUpdate;
  private bool isVisible = true;
  private Cursor savedCursor = Cursors.Default;
  int waitDepth;
  private Cursor cursor = Cursors.Default;
  private bool enabled = true;
  private Size size = new Size();
  private Point location = new Point();
  private Control parent;
  /// <summary>
  /// Depth of open Show calls; host notices and drawing wait while it is above zero.
  /// </summary>
  private int stateChanges;
  const int borderWidth = 2;
  private int px = borderWidth;
  private PooledBitmap strip;

  private Lamp(IControlElement subscriber, Point location, int height, bool visible, bool enabled, int boundWidth) {
    // Rejects a height or width below 1, a null host and a host that is not an IDockHost; the host
    // is also cast to Control.
    if (height < 1) { throw new InvalidArgumentException(); }
    if (boundWidth < 1) { throw new InvalidArgumentException(); }
    if (subscriber == null) { throw new InvalidArgumentException(); }
    if (!(subscriber is IDockHost)) { throw new InvalidArgumentException(); }
    // The open Show makes SetVisible and SetEnabled only record their changes. The matching
    // Arrange then sends nothing, because ignoreStateChanges is still true.
    Show();
    px = boundWidth;
    this.location = location;
    this.parent = (Control)(object)subscriber;
    this.size = new Size(px, height);
    strip = StripCache.GetVerticalStrip(color, px);
    SetVisible(visible);
    SetEnabled(enabled);
    Arrange();
    addToList(this);
    ignoreStateChanges = false;
  }

  public void Update() {
    // Only the outermost call swaps in the wait cursor. For example, Update, Update, Repaint
    // leaves the wait cursor on until a second Repaint returns waitDepth to 0.
    waitDepth++;
    if (1 == waitDepth)
    {
      savedCursor = cursor;
      cursor = AppEnvironment.WaitCursor;
    }
  }

  public void Repaint() {
    waitDepth--;
    if (waitDepth < 0) {
      throw new InvalidStateException();
    }
    if (0 == waitDepth)
    {
      cursor = savedCursor;
    }
  }

  private static CriticalLock locked;
  private static Lamp[] instances;

  static Lamp() {
    locked = new CriticalLock();
    instances = new Lamp[1024];
    for (int rc = 0; rc < instances.Length; rc++) {
      instances[rc] = null;
    }
  }

  /// <summary>
  /// Spins on TryEnter until the lock is held, scans the whole array for the same instance, then
  /// fills the first null slot. With no free slot, it builds a new array 1024 longer, copies the
  /// old one across, clears the old one and places the widget at the old length, e.g. index 1024
  /// when all 1024 slots were full. Any exception inside, the duplicate check's included, is caught
  /// here; the lock is released if held and the method returns normally.
  /// </summary>
  static void addToList(Lamp widget) {
    int lockTaken = 0;
    Lamp[] n = null;
    if (widget == null) { throw new InvalidArgumentException(); }
    try {
      do {
        locked.TryEnter(ref lockTaken);
      } while (0 == lockTaken);
      for (int i = 0; i < instances.Length; i++) {
        if (instances[i] == widget) { throw new InvalidStateException(); }
      }
      for (int i = 0; i < instances.Length; i++) {
        if (instances[i] == null) {
          instances[i] = widget;
          locked.Exit(lockTaken);
          return;
        }
      }
      n = instances;
      instances = new Lamp[n.Length + 1024];
      for (int i = 0; i < n.Length; i++) {
        instances[i] = n[i];
        n[i] = null;
      }
      instances[n.Length] = widget;
      for (int i = n.Length + 1; i < instances.Length; i++) {
        instances[i] = null;
      }
      n = null;
      locked.Exit(lockTaken);
    } catch (Exception) {
      if (lockTaken != 0) { locked.Exit(lockTaken); }
    }
  }

  public Point Location() {
    return location;
  }

  public Control GetHostControl() {
    return parent;
  }

  public Size ElementSize() {
    return size;
  }

  public void SetLocation(Point location) {
    // Geometry changes call Dock with true; appearance and state changes call it with false.
    this.location = location;
    isNeedUpdate = true;
    if (!ignoreStateChanges && 0 == stateChanges) {
      ((parent as IDockHost)).Dock(this, true);
    }
  }

  public void SetSize(Size size) {
    // The finally keeps Show and Arrange balanced if SetLeft throws. It also folds both nested
    // changes into at most one notice from Arrange.
    if (size != this.size) {
      Show();
      try {
        SetLeft(size.Width);
        SetTop(size.Height);
      } finally {
        Arrange();
      }
    }
  }

  public void SetLeft(int width) {

    // Only px is accepted as the width, so the body below runs only when the stored width differs
    // from px.
    if (width != px) { throw new InvalidArgumentException(); }
    if (width != size.Width) {
      Show();
      size = new Size(px, size.Height);
      if (strip == null) {
        strip = StripCache.GetVerticalStrip(color, px);
      } else {
        StripCache.ReleaseVerticalStrip(strip);
        strip = StripCache.GetVerticalStrip(color, px);
      }

      Arrange();
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IDockHost)).Dock(this, true);
      }
    }
  }

  public void SetTop(int height) {
    if (height < 1) { throw new InvalidArgumentException(); }
    if (height != size.Height) {
      Show();
      size = new Size(px, height);
      Arrange();
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IDockHost)).Dock(this, true);
      }
    }
  }

  public int Width() {
    return size.Width;
  }

  public int Height() {
    return size.Height;
  }

  public bool IsPressed() {
    return enabled;
  }

  public void Deactivate() {
    if (!enabled) {
      enabled = true;
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IDockHost)).Dock(this, false);
      }
    }
  }

  public void Reset() {
    if (enabled) {
      enabled = false;
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IDockHost)).Dock(this, false);
      }
    }
  }

  public void Activate() {
    if (!enabled) {
      Deactivate();
      return;
    }
    Reset();
  }

  public void SetEnabled(bool enabled) {
    if (enabled) {
      Deactivate();
      return;
    }
    Reset();
  }

  public bool IsEnabled() {
    // The host is the subscriber given at construction, which was an IControlElement, so this cast
    // finds it.
    return ((parent as IControlElement)).IsEnabled();
  }

  public bool IsActive() {
    return ((parent as IControlElement)).IsActive();
  }

  /// <summary>
  /// Reports isVisible, which BeginDrag sets, EndDrag clears and Collapse flips.
  /// </summary>
  public bool IsDragging() {
    return isVisible;
  }

  public void BeginDrag() {
    if (!isVisible) {
      isVisible = true;
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IDockHost)).Dock(this, false);
      }
    }
  }

  public void EndDrag() {
    if (isVisible) {
      isVisible = false;
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IDockHost)).Dock(this, false);
      }
    }
  }

  public void Collapse() {
    if (!isVisible) {
      BeginDrag();
      return;
    }
    EndDrag();
  }

  public void SetVisible(bool visible) {
    if (visible) {
      BeginDrag();
      return;
    }
    EndDrag();
  }

  internal Rectangle GetBounds() {
    return new Rectangle(location, size);
  }

  public bool AcceptsPoint(Point mouseLocation) {
    if (GetBounds().Contains(mouseLocation)) {
      if (IsPressed() && IsActive()) {
        return true;
      }
      return false;
    }
    return false;
  }

  public void Draw(Graphics graphics, Rectangle updateRectArea) {
    // Paints only when no Show is open, the element is enabled, the host is active and the update
    // area overlaps the bounds.
    if (0 == stateChanges && IsPressed() && IsActive() && updateRectArea.IntersectsWith(new Rectangle(location, size))) { redraw(graphics, updateRectArea); }
  }

  private void redraw(Graphics graphics, Rectangle updateRectArea) {
    if (0 == stateChanges && IsPressed() && IsActive()) {
      // Cleared even when graphics is null, so such a call still settles any notice Arrange would
      // owe.
      isNeedUpdate = false;
      if (graphics != null) {
        StripCache.DrawTiled(graphics, updateRectArea, strip, Location().X, Location().Y, Width(), Height());
      }
    }
  }

  public void Show() {
    stateChanges++;
  }

  public void Arrange() {
    // Closes one Show, and calling it more often than Show throws. When the last bracket closes
    // with a change pending and construction finished, one Dock(false) is sent.
    stateChanges--;
    if (stateChanges < 0) { throw new InvalidStateException(); }
    if (0 == stateChanges && isNeedUpdate && !ignoreStateChanges) {
      ((parent as IDockHost)).Dock(this, false);
    }
  }

  public void SetParent(IControlElement item) {
    throw new InvalidStateException();
  }

  public void SetBackColor(Color color) {
    if (color != this.color) {
      this.color = color;
      StripCache.ReleaseVerticalStrip(strip);
      strip = StripCache.GetVerticalStrip(color, px);
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IDockHost)).Dock(this, false);
      }
    }
  }

  public int GetKind() {
    return stateChanges;
  }

  public bool IsLocked() {
    return false;
  }

  public bool IsReadOnly() {
    return false;
  }

  public Cursor GetCursor() {
    if (cursor == AppEnvironment.WaitCursor) {
      return savedCursor;
    }
    return cursor;
  }

  public void SetCursor(Cursor cursor) {
    if (null == cursor) {
      throw new InvalidArgumentException();
    }
    // Null and the wait cursor itself are rejected. During a wait, the new cursor goes to
    // savedCursor so that Repaint restores it.
    if (cursor == AppEnvironment.WaitCursor) { throw new InvalidArgumentException(); }
    if (this.cursor == AppEnvironment.WaitCursor) {
      savedCursor = cursor;
      return;
    }
    this.cursor = cursor;
  }

  public int GetLayer() {
    return waitDepth;
  }
}
