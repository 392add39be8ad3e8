/*
 * Draws a vertical bar FixedWidth pixels wide in a host that must implement IMenuHost, and can
 * animate a fill that climbs from the bottom on a timer. When idle it tiles one strip. Once
 * ShowBorder starts the animation, each timer tick advances index, and redraw splits the bar
 * between a background strip on top and a scroll strip below. Changes mark the bar dirty and call
 * AttachMenu on the host, held back by Show/Arrange brackets and during construction. Instances
 * are kept in a static, growable, lock-guarded array, and Update/Repaint nest a wait cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

internal sealed class ScrollingBar : IStyledElement, IControlElement {
  internal const int FixedWidth = 3;
  /// <summary>
  /// The width argument of each factory becomes the bar's height; the horizontal size is always
  /// FixedWidth.
  /// </summary>
  internal static ScrollingBar Create(IControlElement subscriber, Point location, int width) {
    return CreateWithEnabled(subscriber, location, width, true, true);
  }
  internal static ScrollingBar CreateVisible(IControlElement subscriber, Point location, int width, bool visible) {
    return CreateWithEnabled(subscriber, location, width, visible, true);
  }
  internal static ScrollingBar CreateWithEnabled(IControlElement subscriber, Point location, int width, bool visible, bool enabled) {
    ScrollingBar t = null;
    t = new ScrollingBar(subscriber, location, width, visible, enabled);
    subscriber.SetParent(t);
    return t;
  }

  private Color color = Color.Black;
  private Color forScroll = Color.Red;
  private Color background = Color.White;
  /// <summary>
  /// True until the constructor ends, which keeps the setters' host notices back while the bar is
  /// being built.
  /// </summary>
  private bool ignoreStateChanges = true;
  private bool isNeedUpdate;
  private bool isVisible = true;
  private Cursor savedCursor = Cursors.Default;
  int waitDepth;
  private Cursor cursor = Cursors.Default;
  private bool enabled = true;
  private Size size = new Size();
  private Point location = new Point();
  private Control parent;
  int stateChanges;
  private ScrollingBar(IControlElement subscriber, Point location, int width, bool visible, bool enabled) {
    // A zero length, a null host and a host that is not an IMenuHost are rejected; the host is
    // also cast to Control.
    if (width == 0) { throw new InvalidArgumentException(); }
    if (subscriber == null) { throw new InvalidArgumentException(); }
    if (!(subscriber is IMenuHost)) { throw new InvalidArgumentException(); }
    // All three strips are taken under an open Show, so SetVisible and SetEnabled only record
    // their changes. The timer is created after Arrange and does nothing until index leaves 0.
    Show();
    this.location = location;
    parent = (Control)(object)subscriber;
    size = new Size(FixedWidth, width);
    strip = StripCache.GetVerticalStrip(color, FixedWidth);
    scrollStrip = StripCache.GetVerticalStrip(forScroll, FixedWidth);
    backgroundStrip = StripCache.GetVerticalStrip(background, FixedWidth);
    SetVisible(visible);
    SetEnabled(enabled);
    Arrange();
    timer = new CallbackTimer(new TimerCallback(checkPosition), null, timeoutStep, false);
    addToList(this);
    ignoreStateChanges = false;
  }

  /// <summary>
  /// 0 means idle. Otherwise it is the number of bottom rows drawn with the scroll strip, from 1 up
  /// to Height().
  /// </summary>
  int index;
  PooledBitmap strip;
  PooledBitmap scrollStrip;
  PooledBitmap backgroundStrip;
  const int timeoutStep = 50;
  CallbackTimer timer;

  /// <summary>
  /// Runs on each timer tick. While animating, it moves the fill up one row and wraps after the
  /// full height, e.g. with Height() 4, index runs 1, 2, 3, 4, 1. It notifies the host through
  /// AttachMenu(false) only when no Show is open.
  /// </summary>
  void checkPosition(object state)
  {
    if (0 != index)
    {
      index++;
      if (index > Height())
      {
        index = 1;
      }
      isNeedUpdate = true;
      if (0 == stateChanges)
      {
        ((parent as IMenuHost)).AttachMenu(this, false);
      }
    }
  }

  /// <summary>
  /// Starting from idle, it sets the fill to one row, notifies the host and resumes the timer;
  /// calling it again while animating changes nothing.
  /// </summary>
  public void ShowBorder()
  {
    if (0 == index)
    {
      index = 1;
      isNeedUpdate = true;
      if (0 == stateChanges)
      {
        ((parent as IMenuHost)).AttachMenu(this, false);
      }
      timer.Resume();
    }
  }

  /// <summary>
  /// Sets index to 0 before pausing, so a tick that arrives in between finds the bar idle and
  /// changes nothing.
  /// </summary>
  public void HideBorder()
  {
    if (0 != index)
    {
      index = 0;
      timer.Pause();
      isNeedUpdate = true;
      if (0 == stateChanges)
      {
        ((parent as IMenuHost)).AttachMenu(this, false);
      }
    }
  }
  private static CriticalLock locked;
  private static ScrollingBar[] instances;

  static ScrollingBar() {
    locked = new CriticalLock();
    instances = new ScrollingBar[1024];
    for (int rc = 0; rc < instances.Length; rc++) {
      instances[rc] = null;
    }
  }

  /// <summary>
  /// Same registry rules as for the other element type: spin until the lock is held, reject a
  /// repeat, then fill the first empty slot or grow the array by 1024. Any exception is caught, the
  /// lock is released if held, and the method returns normally.
  /// </summary>
  static void addToList(ScrollingBar widget) {
    int lockTaken = 0;
    ScrollingBar[] n = null;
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
      instances = new ScrollingBar[n.Length + 1024];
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
    this.location = location;
    isNeedUpdate = true;
    if (!ignoreStateChanges && 0 == stateChanges) {
      ((parent as IMenuHost)).AttachMenu(this, true);
    }
  }

  /// <summary>
  /// The Show/Arrange pair folds the nested notices from SetLeft and SetTop into at most one
  /// AttachMenu(false) from Arrange.
  /// </summary>
  public void SetSize(Size size) {
    if (size != this.size) {
      Show();
      SetLeft(size.Width);
      SetTop(size.Height);
      Arrange();
    }
  }

  public void SetLeft(int width) {

    // The width is fixed at FixedWidth; any other value throws.
    if (width != FixedWidth) { throw new InvalidArgumentException(); }
    if (width != size.Width) {
      Show();
      size = new Size(width, size.Height);
      Arrange();
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IMenuHost)).AttachMenu(this, true);
      }
    }
  }

  public void SetTop(int height) {
    if (height < 1) { throw new InvalidArgumentException(); }
    if (height != size.Height) {
      Show();
      size = new Size(size.Width, height);
      Arrange();
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IMenuHost)).AttachMenu(this, true);
      }
    }
  }

  public int Width() {
    return size.Width;
  }

  public int Height() {
    return size.Height;
  }

  /// <summary>
  /// Reports the enabled flag: Deactivate sets it, Reset clears it and Activate flips it.
  /// </summary>
  public bool IsPressed() {
    return enabled;
  }

  public void Deactivate() {
    if (!enabled) {
      enabled = true;
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IMenuHost)).AttachMenu(this, false);
      }
    }
  }

  public void Reset() {
    if (enabled) {
      enabled = false;
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IMenuHost)).AttachMenu(this, false);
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
    // The host is the IControlElement subscriber given at construction, so the cast finds it.
    return ((parent as IControlElement)).IsEnabled();
  }

  public bool IsActive() {
    return ((parent as IControlElement)).IsActive();
  }

  public bool IsDragging() {
    return isVisible;
  }

  public void BeginDrag() {
    if (!isVisible) {
      isVisible = true;
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IMenuHost)).AttachMenu(this, false);
      }
    }
  }

  public void EndDrag() {
    if (isVisible) {
      isVisible = false;
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IMenuHost)).AttachMenu(this, false);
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

  public bool AcceptsPointer(Point mouseLocation) {
    // A point hits only inside the bounds, while the bar is enabled and the host is active.
    if (GetBounds().Contains(mouseLocation)) {
      if (IsPressed() && IsActive()) {
        return true;
      }
      return false;
    }
    return false;
  }

  public void Draw(Graphics graphics, Rectangle updateRectArea) {
    // Paints only when no Show is open, the bar is enabled, the host is active and updateRectArea
    // overlaps the bar.
    if (0 == stateChanges && IsPressed() && IsActive() && updateRectArea.IntersectsWith(new Rectangle(location, size))) { redraw(graphics, updateRectArea); }
  }

  private void redraw(Graphics graphics, Rectangle updateRectArea) {
    if (0 == stateChanges && IsPressed() && IsActive()) {
      // Cleared even without graphics, so Arrange owes no further notice.
      isNeedUpdate = false;
      if (graphics != null) {
        Graphics g = graphics;

        // With Height() 10 and index 3, the background fills the top 7 rows from Y and the scroll
        // strip fills the bottom 3 from Y + 7. At index 10 the scroll strip covers the whole bar,
        // and at 0 the idle strip does.
        if (index > 0)
        {
          if (index < Height())
          {
            {
              StripCache.DrawTiled(g, updateRectArea, backgroundStrip, Location().X, Location().Y, Width(), Height() - index);
            }

            {
              StripCache.DrawTiled(g, updateRectArea, scrollStrip, Location().X, Location().Y + (Height() - index), Width(), index);
            }
          } else {
            {
              StripCache.DrawTiled(g, updateRectArea, scrollStrip, Location().X, Location().Y, Width(), Height());
            }
          }
        } else {
          {
            StripCache.DrawTiled(g, updateRectArea, strip, Location().X, Location().Y, Width(), Height());
          }
        }

      }

    }
  }

  public void Show() {
    stateChanges++;
  }

  public void Arrange() {
    // Closes one Show, and extra calls throw. The last close sends one AttachMenu(false) when a
    // change is pending and construction has finished.
    stateChanges--;
    if (stateChanges < 0) { throw new InvalidStateException(); }
    if (0 == stateChanges && isNeedUpdate && !ignoreStateChanges) {
      ((parent as IMenuHost)).AttachMenu(this, false);
    }
  }

  public void SetParent(IControlElement item) {
    // Bars accept no children: any call throws.
    throw new InvalidStateException();
  }

  public void SetBackColor(Color color) {
    // Each colour setter swaps only its own cached strip, releasing the old one first, and does
    // nothing when the colour is unchanged. The back colour is for the idle strip, the fore colour
    // for the fill and the border colour for the background.
    if (color != this.color) {
      this.color = color;
      StripCache.ReleaseVerticalStrip(strip);
      strip = StripCache.GetVerticalStrip(color, FixedWidth);
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IMenuHost)).AttachMenu(this, false);
      }
    }
  }

  public void SetForeColor(Color color) {
    if (color != forScroll) {
      forScroll = color;
      StripCache.ReleaseVerticalStrip(scrollStrip);
      scrollStrip = StripCache.GetVerticalStrip(color, FixedWidth);
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IMenuHost)).AttachMenu(this, false);
      }
    }
  }

  public void SetBorderColor(Color color) {
    if (color != background) {
      background = color;
      StripCache.ReleaseVerticalStrip(backgroundStrip);
      backgroundStrip = StripCache.GetVerticalStrip(color, FixedWidth);
      isNeedUpdate = true;
      if (!ignoreStateChanges && 0 == stateChanges) {
        ((parent as IMenuHost)).AttachMenu(this, false);
      }
    }
  }

  public int GetKind() {
    return stateChanges;
  }

  /// <summary>
  /// Both flags are fixed at true for this element.
  /// </summary>
  public bool IsLocked() {
    return true;
  }

  public bool IsReadOnly() {
    return true;
  }

  /// <summary>
  /// Only the first nested Update saves the cursor and swaps in the wait cursor. The matching last
  /// Repaint restores it, and an extra Repaint throws.
  /// </summary>
  public void Update() {
    waitDepth++;
    if (1 == waitDepth) {
      savedCursor = cursor;
      cursor = AppEnvironment.WaitCursor;
    }
  }

  public void Repaint() {
    waitDepth--;
    if (waitDepth < 0) {
      throw new InvalidStateException();
    }
    if (0 == waitDepth) {
      cursor = savedCursor;
    }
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
    // Null and the wait cursor are rejected; during a wait the cursor is stored for Repaint to
    // restore.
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
