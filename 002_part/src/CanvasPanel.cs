/*
 * Implements a scrollable canvas panel that holds both real controls and painted elements. It lays
 * out a vertical scroll bar, a horizontal scroll bar and a corner filler around the combined
 * extent of that content, and moves children by the scroll delta when a bar moves. The factories
 * build the panel inside a construction batch and attach it to a host through the host's
 * SetParent; children are then added with SetParent until Render closes the batch and runs the
 * first layout. Show and Arrange form a counted layout suspension that recurses into children, and
 * Update and Repaint form a counted wait-cursor lock; SetParent raises each new child's counters
 * to match this panel's so the recursive calls stay balanced. Painted elements live in typed
 * arrays that OnPaint draws and OnClick and OnDoubleClick hit-test, and each constructed panel is
 * recorded in a static registry guarded by a spin lock.
 */
using System.Drawing;
using System.Windows.Forms;
using System;

/// <summary>
/// Implements IControlElement itself, so a panel can be the child of another panel: GetKind reports
/// its suspend count and GetLayer its cursor-lock depth, which a parent's SetParent and
/// OnControlAdded compare against their own.
/// </summary>
internal sealed class ScrollCanvasPanel :
System.Windows.Forms.Panel, IDisplayable, ICursorStack, IAnchorable, IKeyHandler, IClickable, IControlElement, IMenuHost, IDockHost
{
  /// <summary>
  /// Message number that Update, Repaint and SetCursor send to the panel's own handle; WndProc
  /// recognises it and applies currentCursor.
  /// </summary>
  private const int WmSetCursor = 32;

  /// <summary>
  /// Shorthand for CreateFull with no extra width or height, active and shown set, firstOption true
  /// and secondOption false; the other overloads below expose more of the same arguments.
  /// </summary>
  internal static ScrollCanvasPanel Create(IControlElement host, System.Drawing.Point location, System.Drawing.Size size)
  {
    return CreateFull(host, location, size, 0, 0, true, true, true, false);
  }

  internal static ScrollCanvasPanel CreateOffset(IControlElement host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight)
  {
    return CreateFull(host, location, size, extraWidth, extraHeight, true, true, true, false);
  }

  internal static ScrollCanvasPanel CreateScrollable(IControlElement host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active)
  {
    return CreateFull(host, location, size, extraWidth, extraHeight, active, true, true, false);
  }

  internal static ScrollCanvasPanel CreateWithLayout(IControlElement host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active, bool shown)
  {
    return CreateFull(host, location, size, extraWidth, extraHeight, active, shown, true, false);
  }

  internal static ScrollCanvasPanel CreateWithOptions(IControlElement host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active, bool shown, bool firstOption)
  {
    return CreateFull(host, location, size, extraWidth, extraHeight, active, shown, firstOption, false);
  }

  /// <summary>
  /// Builds the panel and hands it to host.SetParent, so the host records it as a child before the
  /// caller receives it. The panel comes back still inside its constructor's update batch: the
  /// caller adds children and must then call Render, or layout stays suspended and
  /// ArrangeScrollBars never does any work. A host that is itself a ScrollCanvasPanel throws from
  /// SetParent once its own Render has run.
  /// </summary>
  internal static ScrollCanvasPanel CreateFull(IControlElement host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active, bool shown, bool firstOption, bool secondOption)
  {
    ScrollCanvasPanel panel = null;

    // A null host is rejected before anything is built, so no panel is constructed or registered.
    if (host == null)
    {
      throw new InvalidArgumentException();
    }

    panel = new ScrollCanvasPanel(location, size, extraWidth, extraHeight, active, shown, firstOption, secondOption);
    host.SetParent(panel);

    return panel;
  }

  /// <summary>
  /// Cursor restored when the outermost Repaint ends the wait state; while a wait is in progress,
  /// SetCursor writes here instead of into currentCursor.
  /// </summary>
  private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;

  /// <summary>
  /// Cursor that WndProc copies into the Cursor property on each set-cursor message; it holds the
  /// wait cursor while cursorLockDepth is above zero.
  /// </summary>
  private System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursors.Default;

  /// <summary>
  /// True from construction until Render. While it is true, SetParent accepts children,
  /// OnControlAdded lets registered children through, and CanRender reports true.
  /// </summary>
  private bool initializing = true;

  /// <summary>
  /// True only while the constructor runs, so the scroll bars and corner panel created there skip
  /// the suspend and initializing checks in OnControlAdded; adding any of those three later throws.
  /// </summary>
  private bool constructing = true;

  private bool firstOption = true;

  private bool shown = true;

  private bool active = true;

  /// <summary>
  /// Last mouse press, copied in OnMouseDown. X and Y of -1 mark that no press is pending, and
  /// OnClick and OnDoubleClick throw in that case when their own args carry no position.
  /// </summary>
  private System.Windows.Forms.MouseEventArgs lastMouseDown = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, - 1, - 1, 0);

  private ScrollCanvasPanel(System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active, bool shown, bool firstOption, bool secondOption)
  {
    // Negative margins are refused; a margin of zero lets a bar appear as soon as the content
    // extends past the panel edge.
    if (extraWidth < 0)
    {
      throw new InvalidArgumentException();
    }

    if (extraHeight < 0)
    {
      throw new InvalidArgumentException();
    }

    // This batch stays open until Render. Scroll bars are not arranged while children are being
    // added.
    this.BeginUpdate();

    this.extraWidth = extraWidth;

    this.extraHeight = extraHeight;

    // UserPaint and AllPaintingInWmPaint with double buffering route all drawing through OnPaint,
    // which tiles backgroundTile itself.
    this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);

    this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);

    this.DoubleBuffered = true;

    this.AutoSize = false;

    // Built-in scrolling stays off because scrolling is done by moving children in
    // OnHorizontalScroll and OnVerticalScroll.
    this.AutoScroll = false;

    this.BackColor = System.Drawing.Color.White;

    // The tile is taken from StripCache, and SetBackColor hands it back before fetching one for a
    // new color.
    this.backgroundTile = StripCache.GetColorBar(
        System.Drawing.Color.White);

    this.Margin = new System.Windows.Forms.Padding(0);

    this.BorderStyle = System.Windows.Forms.BorderStyle.None;

    this.SetLocation(location);

    // Starts at 1 by 1 because SetLeft and SetTop reject values below 1.
    this.SetSize(new Size(1, 1));

    this.ClientSize = new Size(1, 1);

    // Inside the batch this only changes the size. SetSize's Show and Arrange leave suspendCount
    // at 1, and updateDepth is nonzero, so ArrangeScrollBars, including the call from
    // OnSizeChanged, returns without work.
    this.SetSize(size);

    // The active argument is applied through SetVisible, which drives the Enabled property. The
    // shown argument is applied through SetEnabled, which drives Visible.
    this.SetVisible(active);

    this.SetEnabled(shown);

    this.firstOption = firstOption;

    this.secondOption = secondOption;

    // Bars are created while constructing is still true, so OnControlAdded does not apply its
    // checks to them.
    this.verticalBar = CachedScrollBar.Create(this);

    // Scroll events feed OnVerticalScroll and OnHorizontalScroll, which move the content children
    // by the change in value.
    this.verticalBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnVerticalScroll);

    this.horizontalBar = SyncScrollBar.Create(this);

    this.horizontalBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnHorizontalScroll);

    // The corner panel starts at minus its own size, fully outside the client area;
    // ArrangeScrollBars moves it to the bottom-right only when both bars are shown.
    this.cornerPanel = CanvasPanel.Create(this, new System.Drawing.Point(
        - AppEnvironment.VerticalScrollWidth, - AppEnvironment.HorizontalScrollHeight),
        new System.Drawing.Size(
        AppEnvironment.VerticalScrollWidth,
        AppEnvironment.HorizontalScrollHeight),
      true, true);

    // Closes the corner panel's own construction batch at once.
    this.cornerPanel.Render();

    // Gives the corner panel the vertical bar's index in Controls. Lower indices draw on top in
    // Windows Forms, so the corner panel ends up above that bar where they overlap.
    this.Controls.SetChildIndex(
      this.cornerPanel,
      this.Controls.GetChildIndex(this.verticalBar));

    Register(this);

    // From here on, OnControlAdded applies its full checks.
    this.constructing = false;
  }

  /// <summary>
  /// Stores the panel in the first free slot of the static registry, growing the registry by 1024
  /// slots when it is full. Every exception, including the one from the duplicate check, is caught
  /// at the end and the lock is released if it was taken. A failed registration therefore leaves
  /// the panel unregistered and the constructor carries on.
  /// </summary>
  private static void Register(ScrollCanvasPanel panel)
  {
    int token = 0;
    ScrollCanvasPanel[] previous = null;

    if (panel == null)
    {
      throw new InvalidArgumentException();
    }

    try
    {
      // Spins without sleeping until TryEnter hands back a nonzero token; Exit must be given that
      // same token.
      do
      {
        registryLock.TryEnter(ref token);
      } while (token == 0);

      for (int index = 0;
        index < registry.Length; index++)
      {
        // A panel already present throws, and the catch below swallows it, so a second
        // registration adds nothing.
        if (registry[index] == panel)
        {
          throw new InvalidStateException();
        }
      }

      for (int index = 0;
        index < registry.Length; index++)
      {
        if (registry[index] == null)
        {
          registry[index] = panel;

          // The lock is released before returning, so no later path releases it a second time.
          registryLock.Exit(token);

          return;
        }
      }

      // The registry is full. For example, 1024 occupied slots become a 2048-slot array: the old
      // entries are copied to slots 0 to 1023 and the new panel goes to slot 1024.
      previous = registry;

      registry = new ScrollCanvasPanel[previous.Length + 1024];

      for (int index = 0;
        index < previous.Length; index++)
      {
        registry[index] = previous[index];

        // Each slot of the old array is cleared as soon as it has been copied.
        previous[index] = null;
      }

      registry[previous.Length] = panel;

      for (int index = previous.Length + 1;
        index < registry.Length; index++)
      {
        registry[index] = null;
      }

      previous = null;

      registryLock.Exit(token);
    }
    catch (System.Exception)
    {
      // The token is nonzero only after TryEnter succeeded, so Exit runs only for a lock this call
      // actually holds.
      if (token != 0)
      {
        registryLock.Exit(token);
      }
    }
  }

  public System.Drawing.Point Location()
  {
    return base.Location;
  }

  public System.Drawing.Size ElementSize()
  {
    return this.Size;
  }

  public void SetLocation(System.Drawing.Point location)
  {
    base.Location = location;
  }

  /// <summary>
  /// Brackets the width and height changes in Show and Arrange so layout stays suspended between
  /// them. When this brings suspendCount back to zero, one ArrangeScrollBars pass and ResumeLayout
  /// follow both changes. An unchanged size does nothing. SetLeft assigns the width and SetTop the
  /// height.
  /// </summary>
  public void SetSize(System.Drawing.Size size)
  {
    if (size.Width != this.Width() ||
      size.Height != this.Height())
    {
      this.Show();

      this.SetLeft(size.Width);

      this.SetTop(size.Height);

      this.Arrange();
    }
  }

  public void SetLeft(int width)
  {
    if (width < 1)
    {
      throw new InvalidArgumentException();
    }

    base.Width = width;
  }

  public void SetTop(int height)
  {
    if (height < 1)
    {
      throw new InvalidArgumentException();
    }

    base.Height = height;
  }

  public int Width()
  {
    return base.Width;
  }

  public int Height()
  {
    return base.Height;
  }

  /// <summary>
  /// Reports the shown flag, which mirrors Visible as set through Deactivate and Reset.
  /// ArrangeScrollBars, OnVisibleChanged, the item refresh methods, Arrange's invalidation and
  /// OnPaint all require it.
  /// </summary>
  public bool IsPressed()
  {
    return this.shown;
  }

  /// <summary>
  /// Sets shown and Visible to true, but only when the panel is hidden, so Visible (and
  /// OnVisibleChanged) changes only on a real transition.
  /// </summary>
  public void Deactivate()
  {
    if (!this.shown)
    {
      this.shown = true;

      this.Visible = true;
    }
  }

  /// <summary>
  /// Sets shown and Visible to false, but only when the panel is currently shown.
  /// </summary>
  public void Reset()
  {
    if (this.shown)
    {
      this.shown = false;

      this.Visible = false;
    }
  }

  /// <summary>
  /// Toggles: a hidden panel is shown and a shown panel is hidden.
  /// </summary>
  public void Activate()
  {
    if (!this.shown)
    {
      this.Deactivate();
    }
    else
    {
      this.Reset();
    }
  }

  /// <summary>
  /// true shows the panel through Deactivate and false hides it through Reset; the Enabled property
  /// is not touched here.
  /// </summary>
  public void SetEnabled(bool value)
  {
    if (value)
    {
      this.Deactivate();
    }
    else
    {
      this.Reset();
    }
  }

  public bool IsEnabled()
  {
    return this.Enabled;
  }

  public bool IsActive()
  {
    return this.Visible;
  }

  /// <summary>
  /// Reports the active flag, which mirrors the Enabled property.
  /// </summary>
  public bool IsDragging()
  {
    return this.active;
  }

  /// <summary>
  /// Sets active and Enabled to true, but only when they are currently false.
  /// </summary>
  public void BeginDrag()
  {
    if (!this.active)
    {
      this.active = true;

      this.Enabled = true;
    }
  }

  public void EndDrag()
  {
    if (this.active)
    {
      this.active = false;

      this.Enabled = false;
    }
  }

  /// <summary>
  /// Toggles active and Enabled between the two states.
  /// </summary>
  public void Collapse()
  {
    if (!this.active)
    {
      this.BeginDrag();
    }
    else
    {
      this.EndDrag();
    }
  }

  /// <summary>
  /// Maps true to BeginDrag and false to EndDrag, so this sets Enabled, not Visible.
  /// </summary>
  public void SetVisible(bool value)
  {
    if (value)
    {
      this.BeginDrag();
    }
    else
    {
      this.EndDrag();
    }
  }

  /// <summary>
  /// Moves every content child along X by OldValue minus NewValue. For example, scrolling from 0 to
  /// 30 moves a child at X 50 to X 20; the bars and corner panel stay in place.
  /// </summary>
  private void OnHorizontalScroll(object sender, ScrollEventArgs e)
  {
    bool ownsArrange = false;

    bool moved = false;

    if (this.children != null)
    {
      // Only the outermost caller takes the arranging flag and suspends layout. A call that
      // arrives while ArrangeScrollBars already holds the flag just moves children and leaves the
      // bookkeeping to that caller.
      if (!this.arranging)
      {
        ownsArrange = true;

        // Holding arranging also stops OnChildLocationChanged from re-laying the bars once per
        // moved child.
        this.arranging = true;

        this.Show();
      }

      // The walk is skipped entirely when children holds three or fewer entries.
      if (this.children.Length > 3)
      {
        for (int index = 0;
          index < this.children.Length; index++)
        {
          if (this.children[index] != this.horizontalBar &&
            this.children[index] != this.verticalBar &&
            this.children[index] != this.cornerPanel)
          {
            // Equal points mean a delta of zero, so such children are not touched and do not count
            // as moved.
            if (this.children[index].Location() != new Point(
              this.children[index].Location().X + e.OldValue - e.NewValue,
              this.children[index].Location().Y))
            {
              this.children[index].SetLocation(new Point(
                this.children[index].Location().X + e.OldValue - e.NewValue,
                this.children[index].Location().Y));

              moved = true;
            }
          }
        }
      }


      // The flag is released before Arrange so that, if suspendCount falls to zero, Arrange can
      // run its own layout pass. The explicit ArrangeScrollBars call happens only after an actual
      // move.
      if (ownsArrange)
      {
        this.arranging = false;

        if (moved)
        {
          this.ArrangeScrollBars();
        }

        this.Arrange();
      }
    }
  }

  /// <summary>
  /// Vertical twin of OnHorizontalScroll: it takes the arranging flag in the same way and leaves
  /// out the same three entries, but shifts Y instead of X.
  /// </summary>
  private void OnVerticalScroll(object sender, ScrollEventArgs e)
  {
    bool ownsArrange = false;

    bool moved = false;

    if (this.children != null)
    {
      if (!this.arranging)
      {
        ownsArrange = true;

        this.arranging = true;

        this.Show();
      }

      if (this.children.Length > 3)
      {
        for (int index = 0;
          index < this.children.Length; index++)
        {
          if (this.children[index] != this.horizontalBar &&
            this.children[index] != this.verticalBar &&
            this.children[index] != this.cornerPanel)
          {
            if (this.children[index].Location() != new Point(
              this.children[index].Location().X,
              this.children[index].Location().Y + e.OldValue - e.NewValue))
            {
              this.children[index].SetLocation(new Point(
                this.children[index].Location().X,
                this.children[index].Location().Y + e.OldValue - e.NewValue));

              moved = true;
            }
          }
        }
      }

      if (ownsArrange)
      {
        this.arranging = false;

        if (moved)
        {
          this.ArrangeScrollBars();
        }

        this.Arrange();
      }
    }
  }

  /// <summary>
  /// Measures the content extent, decides which bars are needed, sets their position, length, range
  /// and step sizes, and then places or parks the corner panel. It does nothing unless the panel
  /// has a Parent, no BeginUpdate batch is open, shown is set, the panel is Visible and no
  /// arrangement is already running. Passes repeat until two passes in a row change nothing, and
  /// the final Arrange then releases the suspension taken at the start.
  /// </summary>
  private void ArrangeScrollBars()
  {
    int maxRight = 0;
    int maxBottom = 0;
    int requiredWidth = 0;
    int requiredHeight = 0;
    int verticalRange = 0;
    int horizontalRange = 0;
    int horizontalOffset = 0;
    int verticalOffset = 0;
    bool changed = false;
    bool stable = false;

    if (this.Parent != null &&
      this.updateDepth == 0 &&
      this.IsPressed() &&
      this.IsActive() &&
      !this.arranging)
    {
      // Held for the whole loop so the scroll, size, location and visibility events raised by the
      // changes below do not re-enter this method.
      this.arranging = true;

      this.Show();

      while (true)
      {
        changed = false;

        maxRight = 0;

        maxBottom = 0;

        if (this.children.Length > 3)
        {
          horizontalOffset = this.horizontalBar.GetCurrentValue();

          verticalOffset = this.verticalBar.GetLogicalValue();

          for (int index = 0;
            index < this.children.Length; index++)
          {
            if (this.children[index] != this.horizontalBar &&
              this.children[index] != this.verticalBar &&
              this.children[index] != this.cornerPanel &&
              this.children[index].IsPressed())
            {
              // Offsets are added back because scrolled children sit at their content position
              // minus the offset. A child shown at X -30 with offset 30 and width 100 therefore
              // reaches 100 in content coordinates. Children whose IsPressed is false are left
              // out.
              if (this.children[index].Location().X + horizontalOffset + this.children[index].Width() >
                maxRight)
              {
                maxRight = this.children[index].Location().X + horizontalOffset + this.children[index].Width();
              }

              if (this.children[index].Location().Y + verticalOffset + this.children[index].Height() > maxBottom)
              {
                maxBottom = this.children[index].Location().Y + verticalOffset + this.children[index].Height();
              }
            }
          }
        }

        // A change in the measured content counts as a change, so the loop makes at least one more
        // pass after it.
        if (this.contentWidth != maxRight)
        {
          this.contentWidth = maxRight;

          changed = true;
        }

        if (this.contentHeight != maxBottom)
        {
          this.contentHeight = maxBottom;

          changed = true;
        }

        // The extra width and height are added past the content, so a bar appears only once
        // content plus margin exceeds the panel.
        requiredWidth =
          this.contentWidth +
          this.extraWidth;

        requiredHeight =
          this.contentHeight +
          this.extraHeight;

        // Both dimensions are short, so both bars are shown and each range is what the content
        // needs beyond the space the other bar leaves. With a 200 by 150 panel, 17-pixel bars and
        // 500 by 400 required, the vertical range is 400 - 133 = 267 and the horizontal range is
        // 500 - 183 = 317.
        if (this.Width() < requiredWidth && this.Height() < requiredHeight)
        {
          verticalRange = requiredHeight - (this.Height() - this.horizontalBar.Height());

          horizontalRange = requiredWidth - (this.Width() - this.verticalBar.Width());


          // The vertical bar is pinned to the right edge with its top at 0.
          if (this.verticalBar.Location() != new Point(this.Width() - this.verticalBar.Width(), 0))
          {
            this.verticalBar.SetLocation(new Point(this.Width() - this.verticalBar.Width(), 0));

            changed = true;
          }

          // The length is reduced by the horizontal bar's height and applied only while that
          // result is positive.
          if (this.Height() - this.horizontalBar.Height() > 0 &&
            this.verticalBar.Height() != this.Height() - this.horizontalBar.Height())
          {
            this.verticalBar.SetTop(this.Height() - this.horizontalBar.Height());

            changed = true;
          }

          // A new range also resets the steps. The minor step is a sixteenth of the range but at
          // least 1, so 267 gives 16. The major step is the bar's length, or the whole range when
          // that is smaller.
          if (this.verticalBar.GetMaximum() != verticalRange)
          {
            this.verticalBar.SetMaximum(verticalRange, true);

            this.verticalBar.SetMinorStep(verticalRange >> 4 > 1 ?
              verticalRange >> 4 : 1);

            if (verticalRange > this.verticalBar.Height())
            {
              this.verticalBar.SetMajorStep(this.verticalBar.Height());
            }
            else
            {
              this.verticalBar.SetMajorStep(verticalRange);
            }

            changed = true;
          }


          // The horizontal bar is pinned to the bottom edge, starting at the left.
          if (this.horizontalBar.Location() != new Point(0, this.Height() - this.horizontalBar.Height()))
          {
            this.horizontalBar.SetLocation(new Point(0, this.Height() - this.horizontalBar.Height()));

            changed = true;
          }

          if (this.Width() - this.verticalBar.Width() > 0 &&
            this.horizontalBar.Width() != this.Width() - this.verticalBar.Width())
          {
            this.horizontalBar.SetLeft(this.Width() - this.verticalBar.Width());

            changed = true;
          }

          // The same step rules apply through SetLineStep and SetTrackStep: a sixteenth of the
          // range with a minimum of 1, and the bar's width capped by the range.
          if (this.horizontalBar.GetMaximumValue() != horizontalRange)
          {
            this.horizontalBar.SetMaximum(horizontalRange, true);

            this.horizontalBar.SetLineStep(horizontalRange >> 4 > 1 ?
              horizontalRange >> 4 : 1);

            if (horizontalRange > this.horizontalBar.Width())
            {
              this.horizontalBar.SetTrackStep(this.horizontalBar.Width());
            }
            else
            {
              this.horizontalBar.SetTrackStep(horizontalRange);
            }

            changed = true;
          }

          // The corner panel fills the square between the two bars at the bottom-right; moving it
          // does not set changed.
          if (this.cornerPanel.Location() != new System.Drawing.Point(
            this.Width() - AppEnvironment.VerticalScrollWidth,
            this.Height() - AppEnvironment.HorizontalScrollHeight))
          {
            this.cornerPanel.SetLocation(new System.Drawing.Point(
              this.Width() - AppEnvironment.VerticalScrollWidth,
              this.Height() - AppEnvironment.HorizontalScrollHeight));
          }
        }
        else if (this.Width() < requiredWidth)
        {
          // Only the width is short. If the height still fits the content with the horizontal bar
          // added, only that bar is shown, across the full width. Otherwise the bar's height makes
          // the height short as well, and both bars are laid out as in the case above.
          if (this.Height() >= requiredHeight + this.horizontalBar.Height())
          {
            // With no vertical bar the full width counts: 500 required across a 200-wide panel
            // gives a range of 300.
            horizontalRange = requiredWidth - this.Width();

            if (this.horizontalBar.Location() != new Point(0, this.Height() - this.horizontalBar.Height()))
            {
              this.horizontalBar.SetLocation(new Point(0, this.Height() - this.horizontalBar.Height()));

              changed = true;
            }

            if (this.horizontalBar.Width() != this.Width())
            {
              this.horizontalBar.SetLeft(this.Width());

              changed = true;
            }

            // A maximum of 0 switches off an unneeded bar; GetVerticalBarWidth and
            // GetHorizontalBarHeight report 0 for such a bar.
            if (this.verticalBar.GetMaximum() != 0)
            {
              this.verticalBar.SetMaximum(0, true);

              changed = true;
            }

            if (this.horizontalBar.GetMaximumValue() != horizontalRange)
            {
              this.horizontalBar.SetMaximum(horizontalRange, true);

              this.horizontalBar.SetLineStep(horizontalRange >> 4 > 1 ?
                horizontalRange >> 4 : 1);

              if (horizontalRange > this.horizontalBar.Width())
              {
                this.horizontalBar.SetTrackStep(this.horizontalBar.Width());
              }
              else
              {
                this.horizontalBar.SetTrackStep(horizontalRange);
              }

              changed = true;
            }

            // Whenever fewer than two bars show, the corner panel is parked outside the client
            // area at minus its own size, as in the constructor.
            if (this.cornerPanel.Location() != new System.Drawing.Point(
              -AppEnvironment.VerticalScrollWidth,
              -AppEnvironment.HorizontalScrollHeight))
            {
              this.cornerPanel.SetLocation(new System.Drawing.Point(
                -AppEnvironment.VerticalScrollWidth,
                -AppEnvironment.HorizontalScrollHeight));
            }
          }
          else
          {
            // The horizontal bar would crowd the height, so both bars are laid out exactly as in
            // the both-short case.
            verticalRange = requiredHeight - (this.Height() - this.horizontalBar.Height());

            horizontalRange = requiredWidth - (this.Width() - this.verticalBar.Width());


            if (this.verticalBar.Location() != new Point(this.Width() - this.verticalBar.Width(), 0))
            {
              this.verticalBar.SetLocation(new Point(this.Width() - this.verticalBar.Width(), 0));

              changed = true;
            }

            if (this.Height() - this.horizontalBar.Height() > 0 &&
              this.verticalBar.Height() != this.Height() - this.horizontalBar.Height())
            {
              this.verticalBar.SetTop(this.Height() - this.horizontalBar.Height());

              changed = true;
            }

            if (this.verticalBar.GetMaximum() != verticalRange)
            {
              this.verticalBar.SetMaximum(verticalRange, true);

              this.verticalBar.SetMinorStep(verticalRange >> 4 > 1 ?
                verticalRange >> 4 : 1);

              if (verticalRange > this.verticalBar.Height())
              {
                this.verticalBar.SetMajorStep(this.verticalBar.Height());
              }
              else
              {
                this.verticalBar.SetMajorStep(verticalRange);
              }

              changed = true;
            }


            if (this.horizontalBar.Location() != new Point(0, this.Height() - this.horizontalBar.Height()))
            {
              this.horizontalBar.SetLocation(new Point(0, this.Height() - this.horizontalBar.Height()));

              changed = true;
            }

            if (this.Width() - this.verticalBar.Width() > 0 &&
              this.horizontalBar.Width() != this.Width() - this.verticalBar.Width())
            {
              this.horizontalBar.SetLeft(this.Width() - this.verticalBar.Width());

              changed = true;
            }

            if (this.horizontalBar.GetMaximumValue() != horizontalRange)
            {
              this.horizontalBar.SetMaximum(horizontalRange, true);

              this.horizontalBar.SetLineStep(horizontalRange >> 4 > 1 ?
                horizontalRange >> 4 : 1);

              if (horizontalRange > this.horizontalBar.Width())
              {
                this.horizontalBar.SetTrackStep(this.horizontalBar.Width());
              }
              else
              {
                this.horizontalBar.SetTrackStep(horizontalRange);
              }

              changed = true;
            }

            if (this.cornerPanel.Location() != new System.Drawing.Point(
              this.Width() - AppEnvironment.VerticalScrollWidth,
              this.Height() - AppEnvironment.HorizontalScrollHeight))
            {
              this.cornerPanel.SetLocation(new System.Drawing.Point(
                this.Width() - AppEnvironment.VerticalScrollWidth,
                this.Height() - AppEnvironment.HorizontalScrollHeight));
            }
          }
        }
        else if (this.Height() < requiredHeight)
        {
          // Only the height is short. This mirrors the width case and keeps just the vertical bar,
          // at full height, when the width still fits the content plus that bar.
          if (this.Width() >= requiredWidth + this.verticalBar.Width())
          {
            // With no horizontal bar the full panel height counts toward the range.
            verticalRange = requiredHeight - this.Height();

            if (this.verticalBar.Location() != new Point(this.Width() - this.verticalBar.Width(), 0))
            {
              this.verticalBar.SetLocation(new Point(this.Width() - this.verticalBar.Width(), 0));

              changed = true;
            }

            if (this.verticalBar.Height() != this.Height())
            {
              this.verticalBar.SetTop(this.Height());

              changed = true;
            }

            if (this.verticalBar.GetMaximum() != verticalRange)
            {
              this.verticalBar.SetMaximum(verticalRange, true);

              this.verticalBar.SetMinorStep(verticalRange >> 4 > 1 ?
                verticalRange >> 4 : 1);

              if (verticalRange > this.verticalBar.Height())
              {
                this.verticalBar.SetMajorStep(this.verticalBar.Height());
              }
              else
              {
                this.verticalBar.SetMajorStep(verticalRange);
              }

              changed = true;
            }


            if (this.horizontalBar.GetMaximumValue() != 0)
            {
              this.horizontalBar.SetMaximum(0, true);

              changed = true;
            }

            if (this.cornerPanel.Location() != new System.Drawing.Point(
              -AppEnvironment.VerticalScrollWidth,
              -AppEnvironment.HorizontalScrollHeight))
            {
              this.cornerPanel.SetLocation(new System.Drawing.Point(
                -AppEnvironment.VerticalScrollWidth,
                -AppEnvironment.HorizontalScrollHeight));
            }
          }
          else
          {
            // The vertical bar would crowd the width, so both bars are laid out as in the
            // both-short case.
            verticalRange = requiredHeight - (this.Height() - this.horizontalBar.Height());

            horizontalRange = requiredWidth - (this.Width() - this.verticalBar.Width());


            if (this.verticalBar.Location() != new Point(this.Width() - this.verticalBar.Width(), 0))
            {
              this.verticalBar.SetLocation(new Point(this.Width() - this.verticalBar.Width(), 0));

              changed = true;
            }

            if (this.Height() - this.horizontalBar.Height() > 0 &&
              this.verticalBar.Height() != this.Height() - this.horizontalBar.Height())
            {
              this.verticalBar.SetTop(this.Height() - this.horizontalBar.Height());

              changed = true;
            }

            if (this.verticalBar.GetMaximum() != verticalRange)
            {
              this.verticalBar.SetMaximum(verticalRange, true);

              this.verticalBar.SetMinorStep(verticalRange >> 4 > 1 ?
                verticalRange >> 4 : 1);

              this.verticalBar.SetMajorStep(verticalRange >> 3 > 2 ?
                verticalRange >> 3 : 2);

              if (verticalRange > this.verticalBar.Height())
              {
                this.verticalBar.SetMajorStep(this.verticalBar.Height());
              }
              else
              {
                this.verticalBar.SetMajorStep(verticalRange);
              }

              changed = true;
            }


            if (this.horizontalBar.Location() != new Point(0, this.Height() - this.horizontalBar.Height()))
            {
              this.horizontalBar.SetLocation(new Point(0, this.Height() - this.horizontalBar.Height()));

              changed = true;
            }

            if (this.Width() - this.verticalBar.Width() > 0 &&
              this.horizontalBar.Width() != this.Width() - this.verticalBar.Width())
            {
              this.horizontalBar.SetLeft(this.Width() - this.verticalBar.Width());

              changed = true;
            }

            if (this.horizontalBar.GetMaximumValue() != horizontalRange)
            {
              this.horizontalBar.SetMaximum(horizontalRange, true);

              this.horizontalBar.SetLineStep(horizontalRange >> 4 > 1 ?
                horizontalRange >> 4 : 1);

              if (horizontalRange > this.horizontalBar.Width())
              {
                this.horizontalBar.SetTrackStep(this.horizontalBar.Width());
              }
              else
              {
                this.horizontalBar.SetTrackStep(horizontalRange);
              }

              changed = true;
            }

            if (this.cornerPanel.Location() != new System.Drawing.Point(
              this.Width() - AppEnvironment.VerticalScrollWidth,
              this.Height() - AppEnvironment.HorizontalScrollHeight))
            {
              this.cornerPanel.SetLocation(new System.Drawing.Point(
                this.Width() - AppEnvironment.VerticalScrollWidth,
                this.Height() - AppEnvironment.HorizontalScrollHeight));
            }
          }
        }
        else
        {
          // Everything fits: both ranges drop to 0 and the corner panel is parked.
          if (this.verticalBar.GetMaximum() != 0)
          {
            this.verticalBar.SetMaximum(0, true);

            changed = true;
          }

          if (this.horizontalBar.GetMaximumValue() != 0)
          {
            this.horizontalBar.SetMaximum(0, true);

            changed = true;
          }

          if (this.cornerPanel.Location() != new System.Drawing.Point(
            -AppEnvironment.VerticalScrollWidth,
            -AppEnvironment.HorizontalScrollHeight))
          {
            this.cornerPanel.SetLocation(new System.Drawing.Point(
              -AppEnvironment.VerticalScrollWidth,
              -AppEnvironment.HorizontalScrollHeight));
          }
        }

        // The loop exits only after two consecutive quiet passes. A pass with changes clears
        // stable, the first quiet pass sets it, and the second quiet pass breaks out.
        if (!changed)
        {
          if (stable)
          {
            break;
          }

          stable = true;
        }
        else
        {
          stable = false;
        }
      }

      // Balances the Show taken at the start. Because arranging is still set, reaching zero here
      // resumes layout without calling back into this method.
      this.Arrange();

      this.arranging = false;
    }
  }

  /// <summary>
  /// Closes the batch opened in the constructor. The guard makes repeated calls harmless, and after
  /// this point SetParent and control additions are refused.
  /// </summary>
  public void Render()
  {
    if (this.initializing)
    {
      this.initializing = false;

      // Balances the constructor's BeginUpdate. Reaching updateDepth zero runs the first real
      // ArrangeScrollBars pass and the Arrange that lifts the suspension BeginUpdate took.
      this.EndUpdate();
    }
  }

  /// <summary>
  /// Returns true until Render. A parent panel's SetParent and OnControlAdded use this to expect
  /// one extra suspend level on a child that has not been rendered yet.
  /// </summary>
  public bool CanRender()
  {
    return this.initializing;
  }

  /// <summary>
  /// Nests update batches. Only the first level suspends layout through Show, and while any level
  /// is open ArrangeScrollBars returns at once.
  /// </summary>
  internal void BeginUpdate()
  {
    this.updateDepth++;

    if (this.updateDepth == 1)
    {
      this.Show();
    }
  }

  /// <summary>
  /// Unwinds one batch level and throws below zero. At zero the bars are laid out and the Arrange
  /// matching BeginUpdate's Show is made.
  /// </summary>
  internal void EndUpdate()
  {
    this.updateDepth--;

    if (this.updateDepth < 0)
    {
      throw new InvalidArgumentException();
    }

    if (this.updateDepth == 0)
    {
      this.ArrangeScrollBars();

      this.Arrange();
    }
  }

  /// <summary>
  /// Current scroll offsets. ArrangeScrollBars and OnControlAdded read the same bar values to
  /// convert between content and display positions.
  /// </summary>
  internal int GetHorizontalOffset()
  {
    return this.horizontalBar.GetCurrentValue();
  }

  internal int GetVerticalOffset()
  {
    return this.verticalBar.GetLogicalValue();
  }

  /// <summary>
  /// Guards every control added after construction. It accepts only IControlElement instances other
  /// than the bars and the corner panel, only while initializing, and only with a suspend count
  /// that matches this panel's, or is one higher for a displayable that has not rendered. SetParent
  /// raises a child's count before calling Controls.Add, so children arriving through it pass.
  /// </summary>
  protected sealed override void OnControlAdded(ControlEventArgs e)
  {
    IControlElement child = null;

    bool registered = false;

    base.OnControlAdded(e);

    if (e.Control != null)
    {
      if (e.Control is IControlElement)
      {
        if (!this.constructing)
        {
          if (e.Control != this.horizontalBar &&
            e.Control != this.verticalBar &&
            e.Control != this.cornerPanel)
          {
            // Any control added after Render throws.
            if (!this.initializing)
            {
              throw new InvalidStateException();
            }

            // A plain element must match suspendCount exactly.
            if (this.suspendCount != (e.Control as IControlElement).GetKind() &&
              !(e.Control is IDisplayable))
            {
              throw new InvalidStateException();
            }

            // A displayable that has not rendered must be exactly one level ahead, for example
            // parent at 1 and child at 2 after SetParent's extra Show.
            if (this.suspendCount != (e.Control as IControlElement).GetKind() - 1 &&
              e.Control is IDisplayable &&
              (e.Control as IDisplayable).CanRender())
            {
              throw new InvalidStateException();
            }

            // A displayable that has already rendered must match exactly.
            if (this.suspendCount != (e.Control as IControlElement).GetKind() &&
              e.Control is IDisplayable &&
              !(e.Control as IDisplayable).CanRender())
            {
              throw new InvalidStateException();
            }

            // Event hooks and the scroll offset apply only to children already recorded by
            // SetParent. A control added to Controls by any other path is not shifted.
            for (int index = 0;
              index < this.children.Length; index++)
            {
              if (e.Control == this.children[index])
              {
                registered = true;

                break;
              }
            }


            if (registered)
            {
              // These hooks feed OnChildResize, OnChildLocationChanged and OnChildVisibleChanged,
              // which re-lay the bars.
              e.Control.Resize +=
                  new System.EventHandler(this.OnChildResize);

              e.Control.LocationChanged +=
                  new System.EventHandler(this.OnChildLocationChanged);

              e.Control.VisibleChanged +=
                  new System.EventHandler(this.OnChildVisibleChanged);

              child = e.Control as IControlElement;

              // Converts the child's content position to a display position by subtracting the
              // current offsets. With a vertical offset of 300, a child placed at (50, 400) lands
              // at (50, 100).
              child.SetLocation(new System.Drawing.Point(
                child.Location().X - this.horizontalBar.GetCurrentValue(),
                child.Location().Y - this.verticalBar.GetLogicalValue()));
            }
          }
          else
          {
            // The two bars and the corner panel may only be added while constructing is true.
            throw new InvalidStateException();
          }
        }
      }
      else
      {
        // A control that is not an IControlElement is refused even during construction.
        throw new InvalidStateException();
      }
    }
  }

  protected sealed override void OnControlRemoved(ControlEventArgs e)
  {
    // Removing any control from this panel throws.
    throw new InvalidStateException();
  }

  /// <summary>
  /// Re-lays the bars when a content child's visibility changes, because children whose IsPressed
  /// is false are left out of the measured extent. Events from the bars, the corner panel, a
  /// control no longer parented here, or any event that arrives while arranging are ignored. A null
  /// or non-Control sender throws.
  /// </summary>
  private void OnChildVisibleChanged(object sender, System.EventArgs e)
  {
    System.Windows.Forms.Control control = null;

    if (sender != null)
    {
      if (sender is System.Windows.Forms.Control)
      {
        control = sender as System.Windows.Forms.Control;
        if (control.Parent == this &&
          control != this.horizontalBar &&
          control != this.verticalBar &&
          control != this.cornerPanel &&
          !this.arranging)
        {
          this.ArrangeScrollBars();
        }
      }
      else
      {
        throw new InvalidStateException();
      }
    }
    else
    {
      throw new InvalidStateException();
    }
  }

  /// <summary>
  /// Applies the same filtering as OnChildVisibleChanged, for size changes.
  /// </summary>
  private void OnChildResize(object sender, System.EventArgs e)
  {
    System.Windows.Forms.Control control = null;

    if (sender != null)
    {
      if (sender is System.Windows.Forms.Control)
      {
        control = sender as System.Windows.Forms.Control;
        if (control.Parent == this &&
          control != this.horizontalBar &&
          control != this.verticalBar &&
          control != this.cornerPanel &&
          !this.arranging)
        {
          this.ArrangeScrollBars();
        }
      }
      else
      {
        throw new InvalidStateException();
      }
    }
    else
    {
      throw new InvalidStateException();
    }
  }

  /// <summary>
  /// Applies the same filtering, for position changes. The scroll handlers hold arranging while
  /// they move children, so those moves are ignored here.
  /// </summary>
  private void OnChildLocationChanged(object sender, System.EventArgs e)
  {
    System.Windows.Forms.Control control = null;

    if (sender != null)
    {
      if (sender is System.Windows.Forms.Control)
      {
        control = sender as System.Windows.Forms.Control;
        if (control.Parent == this &&
          control != this.horizontalBar &&
          control != this.verticalBar &&
          control != this.cornerPanel &&
          !this.arranging)
        {
          this.ArrangeScrollBars();
        }
      }
      else
      {
        throw new InvalidStateException();
      }
    }
    else
    {
      throw new InvalidStateException();
    }
  }

  protected sealed override void OnSizeChanged(System.EventArgs e)
  {
    base.OnSizeChanged(e);

    // Resizing the panel changes the space available, so the bars are re-laid unless an
    // arrangement is already running.
    if (!this.arranging)
    {
      this.ArrangeScrollBars();
    }
  }

  protected sealed override void
      OnVisibleChanged(System.EventArgs e)
  {
    base.OnVisibleChanged(e);

    // Re-lays only when shown is set; ArrangeScrollBars also requires the panel to be Visible.
    if (this.IsPressed() && !this.arranging)
    {
      this.ArrangeScrollBars();
    }
  }

  protected sealed override void
      OnMouseDown(System.Windows.Forms.MouseEventArgs e)
  {
    // Copies the press so OnClick and OnDoubleClick can use its button and position when their own
    // event args carry none.
    this.lastMouseDown =
      new System.Windows.Forms.MouseEventArgs(
        e.Button,
        e.Clicks,
        e.X,
        e.Y,
        e.Delta);

    base.OnMouseDown(e);
  }

  protected sealed override void
      OnMouseUp(System.Windows.Forms.MouseEventArgs e)
  {
    base.OnMouseUp(e);

    // After base handling, resets to the (-1, -1) no-press marker.
    this.lastMouseDown =
      new System.Windows.Forms.MouseEventArgs(
      System.Windows.Forms.MouseButtons.Left, 1, - 1, - 1, 0);
  }

  /// <summary>
  /// A right click only routes activation. Any other click routes activation and then hit-tests the
  /// point against buttons, renderables, shapes, images and icons, in that order. The first element
  /// that accepts the point becomes lastClicked; with no hit, the panel itself does.
  /// </summary>
  protected sealed override void OnClick(System.EventArgs e)
  {
    bool handled = false;

    System.Windows.Forms.MouseEventArgs mouseArgs = null;

    bool hit = false;

    Point point;

    point = new System.Drawing.Point();

    // Mouse args give the point directly. Otherwise the stored press supplies it, and a click with
    // no recorded press throws.
    if (e is System.Windows.Forms.MouseEventArgs)
    {
      mouseArgs = e as System.Windows.Forms.MouseEventArgs;

      point.X = mouseArgs.X;

      point.Y = mouseArgs.Y;

      if (mouseArgs.Button ==
        System.Windows.Forms.MouseButtons.Right)
      {
        CollapsiblePanel.RouteActivation(this, ref handled);

        return;
      }
    }
    else if (this.lastMouseDown.X >= 0 &&
      this.lastMouseDown.Y >= 0)
    {
      point.X = this.lastMouseDown.X;

      point.Y = this.lastMouseDown.Y;

      if (this.lastMouseDown.Button ==
        System.Windows.Forms.MouseButtons.Right)
      {
        CollapsiblePanel.RouteActivation(this, ref handled);

        return;
      }
    }
    else
    {
      throw new InvalidStateException();
    }

    CollapsiblePanel.RouteActivation(this, ref handled);



    hit = false;

    if (this.buttons != null)
    {
      for (int index = 0;
        index < this.buttons.Length; index++)
      {
        // Each group stops at its first hit, so an earlier element in an array wins over a later
        // one under the same point.
        hit = this.buttons[index].TryClick(point);

        if (hit)
        {
          this.lastClicked = this.buttons[index];

          return;
        }
      }
    }



    hit = false;

    if (this.renderables != null)
    {
      for (int index = 0;
        index < this.renderables.Length; index++)
      {
        hit = this.renderables[index].IsHit(point);

        if (hit)
        {
          this.lastClicked = this.renderables[index];

          return;
        }
      }
    }



    hit = false;

    if (this.shapes != null)
    {
      for (int index = 0;
        index < this.shapes.Length; index++)
      {
        hit = this.shapes[index].HitTest(point);

        if (hit)
        {
          this.lastClicked = this.shapes[index];

          return;
        }
      }
    }



    hit = false;

    if (this.images != null)
    {
      for (int index = 0;
        index < this.images.Length; index++)
      {
        hit = this.images[index].AcceptsPoint(point);

        if (hit)
        {
          this.lastClicked = this.images[index];

          return;
        }
      }
    }



    hit = false;

    if (this.icons != null)
    {
      for (int index = 0;
        index < this.icons.Length; index++)
      {
        hit = this.icons[index].AcceptsPointer(point);

        if (hit)
        {
          this.lastClicked = this.icons[index];

          return;
        }
      }
    }


    // Nothing was hit, so the panel records itself, which is never equal to a renderable in
    // OnDoubleClick's comparison.
    this.lastClicked = this;
  }

  /// <summary>
  /// Uses the same lookup as OnClick but routes no activation, and a right button returns without
  /// any hit test.
  /// </summary>
  protected sealed override void OnDoubleClick(System.EventArgs e)
  {
    System.Windows.Forms.MouseEventArgs mouseArgs = null;

    bool hit = false;

    Point point;

    point = new System.Drawing.Point();

    if (e is System.Windows.Forms.MouseEventArgs)
    {
      mouseArgs = e as System.Windows.Forms.MouseEventArgs;

      point.X = mouseArgs.X;

      point.Y = mouseArgs.Y;

      if (mouseArgs.Button == System.Windows.Forms.MouseButtons.Right)
      {
        return;
      }
    }
    else if (this.lastMouseDown.X >= 0 &&
      this.lastMouseDown.Y >= 0)
    {
      point.X = this.lastMouseDown.X;

      point.Y = this.lastMouseDown.Y;

      if (this.lastMouseDown.Button == System.Windows.Forms.MouseButtons.Right)
      {
        return;
      }
    }
    else
    {
      throw new InvalidStateException();
    }



    hit = false;

    if (this.buttons != null)
    {
      for (int index = 0;
        index < this.buttons.Length; index++)
      {
        hit = this.buttons[index].TryClick(point);

        if (hit)
        {
          this.lastClicked = this.buttons[index];

          return;
        }
      }
    }



    hit = false;

    if (this.renderables != null)
    {
      for (int index = 0;
        index < this.renderables.Length; index++)
      {
        // Only the renderable chosen by the preceding click is tested with IsOver; every other
        // renderable uses IsHit, as in OnClick.
        if (this.lastClicked == this.renderables[index])
        {
          hit = this.renderables[index].IsOver(point);
        }
        else
        {
          hit = this.renderables[index].IsHit(point);
        }

        if (hit)
        {
          this.lastClicked = this.renderables[index];

          return;
        }
      }
    }



    hit = false;

    if (this.shapes != null)
    {
      for (int index = 0;
        index < this.shapes.Length; index++)
      {
        hit = this.shapes[index].HitTest(point);

        if (hit)
        {
          this.lastClicked = this.shapes[index];

          return;
        }
      }
    }


    hit = false;

    if (this.images != null)
    {
      for (int index = 0;
        index < this.images.Length; index++)
      {
        hit = this.images[index].AcceptsPoint(point);

        if (hit)
        {
          this.lastClicked = this.images[index];

          return;
        }
      }
    }



    hit = false;

    if (this.icons != null)
    {
      for (int index = 0;
        index < this.icons.Length; index++)
      {
        hit = this.icons[index].AcceptsPointer(point);

        if (hit)
        {
          this.lastClicked = this.icons[index];

          return;
        }
      }
    }


    this.lastClicked = this;
  }

  /// <summary>
  /// Returns the space the vertical bar takes: its width, or 0 when ArrangeScrollBars has set its
  /// maximum to 0 because no vertical scrolling is needed.
  /// </summary>
  internal int GetVerticalBarWidth()
  {
    if (this.verticalBar.Maximum <= 0)
    {
      return 0;
    }
    else
    {
      return this.verticalBar.Width();
    }
  }

  /// <summary>
  /// Returns the horizontal bar's height, or 0 when its maximum has been set to 0.
  /// </summary>
  internal int GetHorizontalBarHeight()
  {
    if (this.horizontalBar.Maximum <= 0)
    {
      return 0;
    }
    else
    {
      return this.horizontalBar.Height();
    }
  }

  /// <summary>
  /// Calls ScrollToStart on the vertical bar and ScrollToMinimum on the horizontal bar.
  /// </summary>
  internal void ResetScrolls()
  {
    this.verticalBar.ScrollToStart();

    this.horizontalBar.ScrollToMinimum();
  }

  internal void ScrollVerticalToMin()
  {
    this.verticalBar.ScrollToEnd();
  }

  internal void ResetVerticalScroll()
  {
    this.verticalBar.ScrollToStart();
  }

  internal void ScrollHorizontalToMin()
  {
    this.horizontalBar.ScrollToMaximum();
  }

  internal void ResetHorizontalScroll()
  {
    this.horizontalBar.ScrollToMinimum();
  }

  /// <summary>
  /// Refreshes one icon that this panel already holds. The item must be in icons, and it throws
  /// otherwise or when there are no icons. Nothing more happens while layout is suspended.
  /// Otherwise a full refresh first re-lays the bars, and the item is repainted only when the panel
  /// is shown and Visible, its parent reports a suspend count of 0, and the item overlaps the panel
  /// horizontally.
  /// </summary>
  public void AttachMenu(IStyledElement item, bool fullRefresh)
  {
    bool found = false;

    if (this.icons == null ||
      this.icons.Length == 0)
    {
      throw new InvalidStateException();
    }

    for (int index = 0;
      index < this.icons.Length; index++)
    {
      if (this.icons[index] == item)
      {
        found = true;

        break;
      }
    }

    if (!found)
    {
      throw new InvalidStateException();
    }

    if (this.suspendCount == 0)
    {
      if (!this.arranging)
      {
        if (fullRefresh)
        {
          this.ArrangeScrollBars();
        }
      }

      if (this.shown &&
        this.IsActive() &&
        this.Parent != null &&
        (this.Parent as IControlElement).GetKind() == 0)
        {
          // Horizontal overlap test: an item at X -40 with width 30 ends at -10 and is skipped,
          // and an item starting at X equal to the panel width is skipped too. The vertical
          // position is not checked.
          if (item.Location().X +
          item.Width() > 0)
          {
            if (item.Location().X <
            this.Width())
            {
              // A full refresh repaints the whole panel; otherwise only the item's rectangle is
              // repainted.
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.Location().X, item.Location().Y,
                item.Width(), item.Height()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Same rules as AttachMenu, applied to images.
  /// </summary>
  public void Dock(IPointProbe item, bool fullRefresh)
  {
    bool found = false;

    if (this.images == null ||
      this.images.Length == 0)
    {
      throw new InvalidStateException();
    }

    for (int index = 0;
      index < this.images.Length; index++)
    {
      if (this.images[index] == item)
      {
        found = true;

        break;
      }
    }

    if (!found)
    {
      throw new InvalidStateException();
    }

    if (this.suspendCount == 0)
    {
      if (!this.arranging)
      {
        if (fullRefresh)
        {
          this.ArrangeScrollBars();
        }
      }

      if (this.shown &&
        this.IsActive() &&
        this.Parent != null &&
        (this.Parent as IControlElement).GetKind() == 0)
        {
          if (item.Location().X +
          item.Width() > 0)
          {
            if (item.Location().X <
            this.Width())
            {
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.Location().X, item.Location().Y,
                item.Width(), item.Height()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Same rules as AttachMenu, applied to shapes.
  /// </summary>
  public void Anchor(TextLabel item, bool fullRefresh)
  {
    bool found = false;

    if (this.shapes == null ||
      this.shapes.Length == 0)
    {
      throw new InvalidStateException();
    }

    for (int index = 0;
      index < this.shapes.Length; index++)
    {
      if (this.shapes[index] == item)
      {
        found = true;

        break;
      }
    }

    if (!found)
    {
      throw new InvalidStateException();
    }

    if (this.suspendCount == 0)
    {
      if (!this.arranging)
      {
        if (fullRefresh)
        {
          this.ArrangeScrollBars();
        }
      }

      if (this.shown &&
        this.IsActive() &&
        this.Parent != null &&
        (this.Parent as IControlElement).GetKind() == 0)
        {
          if (item.Location().X +
          item.Width() > 0)
          {
            if (item.Location().X <
            this.Width())
            {
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.Location().X, item.Location().Y,
                item.Width(), item.Height()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Same rules as AttachMenu, applied to renderables.
  /// </summary>
  public void SetHitTarget(IPointerTarget item, bool fullRefresh)
  {
    bool found = false;

    if (this.renderables == null ||
      this.renderables.Length == 0)
    {
      throw new InvalidStateException();
    }

    for (int index = 0;
      index < this.renderables.Length; index++)
    {
      if (this.renderables[index] == item)
      {
        found = true;

        break;
      }
    }

    if (!found)
    {
      throw new InvalidStateException();
    }

    if (this.suspendCount == 0)
    {
      if (!this.arranging)
      {
        if (fullRefresh)
        {
          this.ArrangeScrollBars();
        }
      }

      if (this.shown &&
        this.IsActive() &&
        this.Parent != null &&
        (this.Parent as IControlElement).GetKind() == 0)
        {
          if (item.Location().X +
          item.Width() > 0)
          {
            if (item.Location().X <
            this.Width())
            {
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.Location().X, item.Location().Y,
                item.Width(), item.Height()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Same rules as AttachMenu, applied to buttons.
  /// </summary>
  public void ProcessKeyState(TextButton item, bool fullRefresh)
  {
    bool found = false;

    if (this.buttons == null ||
      this.buttons.Length == 0)
    {
      throw new InvalidStateException();
    }

    for (int index = 0;
      index < this.buttons.Length; index++)
    {
      if (this.buttons[index] == item)
      {
        found = true;

        break;
      }
    }

    if (!found)
    {
      throw new InvalidStateException();
    }

    if (this.suspendCount == 0)
    {
      if (!this.arranging)
      {
        if (fullRefresh)
        {
          this.ArrangeScrollBars();
        }
      }

      if (this.shown &&
        this.IsActive() &&
        this.Parent != null &&
        (this.Parent as IControlElement).GetKind() == 0)
        {
          if (item.Location().X +
          item.Width() > 0)
          {
            if (item.Location().X <
            this.Width())
            {
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.Location().X, item.Location().Y,
                item.Width(), item.Height()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Adds one level of the counted layout suspension. The first level calls SuspendLayout, and
  /// every call is passed to each child so their counts rise in step with this panel's. Each Show
  /// needs exactly one matching Arrange.
  /// </summary>
  public void Show()
  {
    this.suspendCount++;

    if (this.suspendCount == 1)
    {
      this.SuspendLayout();
    }

    if (this.children != null)
    {
      for (int index = 0;
        index < this.children.Length; index++)
      {
        this.children[index].Show();
      }
    }
  }

  /// <summary>
  /// Undoes one Show and throws below zero. On reaching zero, the bars are laid out (unless an
  /// arrangement is running) and layout resumes. The panel is then invalidated if it is shown and
  /// Visible and its parent is itself unsuspended. Each child is unwound one level afterwards,
  /// mirroring Show.
  /// </summary>
  public void Arrange()
  {
    this.suspendCount--;

    if (this.suspendCount < 0)
    {
      throw new InvalidStateException();
    }

    if (this.suspendCount == 0 && !this.arranging)
    {
      this.ArrangeScrollBars();
    }

    if (this.suspendCount == 0)
    {
      this.ResumeLayout(true);

      if (this.shown &&
      this.IsActive() &&
        this.Parent != null &&
        (this.Parent as IControlElement).GetKind() == 0)
      {
        this.Invalidate();
      }
    }

    if (this.children != null)
    {
      for (int index = 0;
        index < this.children.Length; index++)
      {
        this.children[index].Arrange();
      }
    }
  }

  public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
  {
  }

  /// <summary>
  /// Adds a child while the panel is still initializing. The child is appended to children and, if
  /// it handles keys, to keyHandlers, and its suspend and cursor-lock counts are raised to match
  /// this panel's. It then goes into the first matching typed array. A child that matches none of
  /// those types but is a Control is added to Controls, and anything else throws.
  /// </summary>
  public void SetParent(IControlElement child)
  {
    TextLabel[] previousShapes = null;

    TextButton[] previousButtons = null;

    IControlElement[] previousChildren = null;

    IKeyHandler[] previousKeyHandlers = null;

    IPointerTarget[] previousRenderables = null;

    IStyledElement[] previousIcons = null;

    IPointProbe[] previousImages = null;

    int difference = 0;

    int pinnedOffset = 0;

    if (child == null)
    {
      throw new InvalidArgumentException();
    }

    // Children may be added only between construction and Render.
    if (!this.initializing)
    {
      throw new InvalidStateException();
    }

    // Each array grows by exactly one, copying the old contents, so entries stay in the order they
    // were added.
    if (this.children == null)
    {
      this.children = new IControlElement[1];

      this.children[0] = child;
    }
    else
    {
      previousChildren = this.children;

      this.children = new IControlElement[previousChildren.Length + 1];

      for (int index = 0;
        index < previousChildren.Length; index++)
      {
        this.children[index] = previousChildren[index];
      }

      previousChildren = null;

      this.children[this.children.Length - 1] = child;
    }



    if (child is IKeyHandler)
    {
      if (this.keyHandlers == null)
      {
        this.keyHandlers = new IKeyHandler[1];

        this.keyHandlers[0] = (IKeyHandler)child;
      }
      else
      {
        previousKeyHandlers = this.keyHandlers;

        this.keyHandlers = new IKeyHandler[previousKeyHandlers.Length + 1];

        for (int index = 0;
          index < previousKeyHandlers.Length; index++)
        {
          this.keyHandlers[index] = previousKeyHandlers[index];
        }

        previousKeyHandlers = null;

        this.keyHandlers[this.keyHandlers.Length - 1] = (IKeyHandler)child;
      }
    }



    // A displayable that has not rendered still holds its own construction suspend level, so it is
    // expected one level above this panel.
    if (child is IDisplayable && (child as IDisplayable).CanRender())
    {
      pinnedOffset = 1;
    }



    // A child behind on suspends is raised to match, so later Arrange calls that walk the
    // children stay balanced. A child ahead of this panel is rejected.
    if (this.suspendCount + pinnedOffset != child.GetKind())
    {
      // For example, a panel at 1 and an unrendered child at 1 give a target of 2, a difference of
      // 1, and one child.Show.
      difference =
        this.suspendCount + pinnedOffset - child.GetKind();

      if (difference > 0)
      {
        for (int index = 0;
          index < difference; index++)
        {
          child.Show();
        }
      }
      else
      {
        throw new InvalidStateException();
      }
    }

    // Same matching for the wait-cursor lock: a child at a lower depth is raised with Update calls
    // so Repaint walking the children stays balanced, and a deeper child throws.
    if (this.cursorLockDepth != child.GetLayer())
    {
      difference = this.cursorLockDepth - child.GetLayer();

      if (difference > 0)
      {
        for (int index = 0;
          index < difference; index++)
        {
          child.Update();
        }
      }
      else
      {
        throw new InvalidStateException();
      }
    }


    // The order of these tests decides the array. A child matching several types is stored only
    // under the first, and painting, hit-testing and refresh all use that one array.
    if (child is TextLabel)
    {
      if (this.shapes == null)
      {
        this.shapes = new TextLabel[1];

        this.shapes[0] = child as TextLabel;
      }
      else
      {
        previousShapes = this.shapes;

        this.shapes = new TextLabel[
          previousShapes.Length + 1];

        for (int index = 0;
          index < previousShapes.Length; index++)
        {
          this.shapes[index] = previousShapes[index];
        }

        previousShapes = null;

        this.shapes[this.shapes.Length - 1] =
          child as TextLabel;
      }
    }
    else if (child is TextButton)
    {
      if (this.buttons == null)
      {
        this.buttons = new TextButton[1];

        this.buttons[0] = child as TextButton;
      }
      else
      {
        previousButtons = this.buttons;

        this.buttons = new TextButton[
          previousButtons.Length + 1];

        for (int index = 0;
          index < previousButtons.Length; index++)
        {
          this.buttons[index] = previousButtons[index];
        }

        previousButtons = null;

        this.buttons[this.buttons.Length - 1] =
          child as TextButton;
      }
    }
    else if (child is IPointerTarget)
    {
      if (this.renderables == null)
      {
        this.renderables = new IPointerTarget[1];

        this.renderables[0] = child as IPointerTarget;
      }
      else
      {
        previousRenderables = this.renderables;

        this.renderables = new IPointerTarget[
          previousRenderables.Length + 1];

        for (int index = 0;
          index < previousRenderables.Length; index++)
        {
          this.renderables[index] = previousRenderables[index];
        }

        previousRenderables = null;

        this.renderables[this.renderables.Length - 1] =
          child as IPointerTarget;
      }
    }
    else if (child is IStyledElement)
    {
      if (this.icons == null)
      {
        this.icons = new IStyledElement[1];

        this.icons[0] = child as IStyledElement;
      }
      else
      {
        previousIcons = this.icons;

        this.icons = new IStyledElement[
          previousIcons.Length + 1];

        for (int index = 0;
          index < previousIcons.Length; index++)
        {
          this.icons[index] = previousIcons[index];
        }

        previousIcons = null;

        this.icons[this.icons.Length - 1] =
          child as IStyledElement;
      }
    }
    else if (child is IPointProbe)
    {
      if (this.images == null)
      {
        this.images = new IPointProbe[1];

        this.images[0] = child as IPointProbe;
      }
      else
      {
        previousImages = this.images;

        this.images = new IPointProbe[
          previousImages.Length + 1];

        for (int index = 0;
          index < previousImages.Length; index++)
        {
          this.images[index] = previousImages[index];
        }

        previousImages = null;

        this.images[this.images.Length - 1] =
          child as IPointProbe;
      }
    }
    else if (child is System.Windows.Forms.Control)
    {
      // Only here is a control added to Controls, after children already holds it, so
      // OnControlAdded finds it registered, hooks its events and shifts it by the scroll offsets.
      this.Controls.Add(child as System.Windows.Forms.Control);
    }
    else
    {
      throw new InvalidStateException();
    }
  }

  /// <summary>
  /// Draws nothing while layout is suspended, hidden or not Visible. Otherwise the background tile
  /// is spread over the panel, and the typed arrays are drawn in the order renderables, shapes,
  /// buttons, icons, images, so later groups paint over earlier ones.
  /// </summary>
  protected sealed override void
      OnPaint(System.Windows.Forms.PaintEventArgs e)
  {
    if (this.suspendCount == 0 &&
      this.shown &&
      this.IsActive())
    {
      if (this.backgroundTile != null)
      {
        StripCache.DrawTiled(
            e.Graphics,
            e.ClipRectangle,
            this.backgroundTile ,
       0, 0, this.Width(), this.Height());
      }


      if (this.renderables != null)
      {
        for (int index = 0;
          index < this.renderables.Length; index++)
        {
          this.renderables[index].Draw(e.Graphics, e.ClipRectangle);
        }
      }



      if (this.shapes != null)
      {
        for (int index = 0;
          index < this.shapes.Length; index++)
        {
          this.shapes[index].Draw(e.Graphics, e.ClipRectangle);
        }
      }



      if (this.buttons != null)
      {
        for (int index = 0;
          index < this.buttons.Length; index++)
        {
          this.buttons[index].Draw(e.Graphics, e.ClipRectangle);
        }
      }



      if (this.icons != null)
      {
        for (int index = 0;
          index < this.icons.Length; index++)
        {
          this.icons[index].Draw(e.Graphics, e.ClipRectangle);
        }
      }



      if (this.images != null)
      {
        for (int index = 0;
          index < this.images.Length; index++)
        {
          this.images[index].Draw(e.Graphics, e.ClipRectangle);
        }
      }
    }
  }

  /// <summary>
  /// The default background fill is suppressed; OnPaint tiles the background instead.
  /// </summary>
  protected sealed override void
      OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
  {
  }

  /// <summary>
  /// Swaps the cached tile only when the color actually changes. The old tile goes back to
  /// StripCache before a tile for the new color is taken, and the panel repaints only if painting
  /// is currently allowed.
  /// </summary>
  public void SetBackColor(System.Drawing.Color color)
  {
    if (this.BackColor != color)
    {
      this.BackColor = color;

      StripCache.ReleaseColorBar(this.backgroundTile);

      this.backgroundTile = StripCache.GetColorBar(color);

      if (this.suspendCount == 0 &&
        this.shown &&
        this.IsActive())
      {
        this.Invalidate();
      }
    }
  }

  /// <summary>
  /// Reports suspendCount; a parent's SetParent and OnControlAdded compare it with their own count.
  /// </summary>
  public int GetKind()
  {
    return this.suspendCount;
  }

  public bool IsLocked()
  {
    return true;
  }

  public bool IsReadOnly()
  {
    return true;
  }

  /// <summary>
  /// Button shortcuts are tried before the key handlers collected in SetParent, and the first one
  /// that handles the key ends the search.
  /// </summary>
  public bool IsKeyHandled(System.Windows.Forms.Keys key)
  {
    if (this.buttons != null)
    {
      for (int index = 0;
        index < this.buttons.Length; index++)
      {
        if (this.buttons[index].HandleKeyShortcut(key))
        {
          return true;
        }
      }
    }

    if (this.keyHandlers != null)
    {
      for (int index = 0;
        index < keyHandlers.Length; index++)
      {
        if (this.keyHandlers[index].IsKeyHandled(key))
        {
          return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Adds one level of the wait-cursor lock. The first level saves the current cursor, switches to
  /// the wait cursor and sends the set-cursor message so WndProc applies it at once. Each level is
  /// passed to all children, and each Update needs one matching Repaint.
  /// </summary>
  public void Update()
  {
    this.cursorLockDepth++;

    if (this.cursorLockDepth == 1)
    {
      this.savedCursor = this.currentCursor;

      this.currentCursor = AppEnvironment.WaitCursor;

      if (this.Handle != System.IntPtr.Zero)
      {
        NativeMethods.SendMessage(
          this.Handle, WmSetCursor, this.Handle, new System.IntPtr(1));
      }
    }

    if (this.children != null)
    {
      for (int index = 0;
        index < this.children.Length; index++)
      {
        this.children[index].Update();
      }
    }
  }

  /// <summary>
  /// Undoes one Update and throws below zero. Children are unwound before this panel, and only at
  /// depth zero is the saved cursor restored and applied through the same message.
  /// </summary>
  public void Repaint()
  {
    this.cursorLockDepth--;

    if (this.cursorLockDepth < 0)
    {
      throw new InvalidStateException();
    }

    if (this.children != null)
    {
      for (int index = 0;
        index < this.children.Length; index++)
      {
        this.children[index].Repaint();
      }
    }

    if (this.cursorLockDepth == 0)
    {
      this.currentCursor = this.savedCursor;

      if (this.Handle != System.IntPtr.Zero)
      {
        NativeMethods.SendMessage(this.Handle, WmSetCursor,
            this.Handle, new System.IntPtr(1));
        }
    }
  }

  /// <summary>
  /// While a wait is in progress, returns the cursor that will come back afterwards rather than the
  /// wait cursor.
  /// </summary>
  public System.Windows.Forms.Cursor GetCursor()
  {
    if (this.currentCursor == AppEnvironment.WaitCursor)
    {
      return this.savedCursor;
    }
    else
    {
      return this.currentCursor;
    }
  }

  /// <summary>
  /// The wait cursor can only be set through Update. During a wait the new cursor is stored in
  /// savedCursor and takes effect at the last Repaint; otherwise it applies at once.
  /// </summary>
  public void SetCursor(System.Windows.Forms.Cursor cursor)
  {
    if (cursor == null)
    {
      throw new InvalidArgumentException();
    }

    if (cursor == AppEnvironment.WaitCursor)
    {
      throw new InvalidArgumentException();
    }

    if (this.currentCursor == AppEnvironment.WaitCursor)
    {
      this.savedCursor = cursor;

      return;
    }

    this.currentCursor = cursor;

    if (this.Handle != System.IntPtr.Zero)
    {
      NativeMethods.SendMessage(this.Handle, WmSetCursor,
            this.Handle, new System.IntPtr(1));
    }
  }

  public int GetLayer()
  {
    return this.cursorLockDepth;
  }

  protected sealed override void WndProc(ref System.Windows.Forms.Message message)
  {
    int messageId = message.Msg;

    // On the set-cursor message the Cursor property is synced to currentCursor before the base
    // handles the message, so the base applies that cursor.
    if (messageId == WmSetCursor)
    {
      if (this.Cursor != this.currentCursor)
      {
        this.Cursor = this.currentCursor;
      }

      base.WndProc(ref message);
    }
    else
    {
      base.WndProc(ref message);
    }
  }

  /// <summary>
  /// Element chosen by the last click or double click, or the panel itself when nothing was hit.
  /// </summary>
  private IControlElement lastClicked;

  /// <summary>
  /// Nesting depth of Update calls, reported by GetLayer.
  /// </summary>
  private int cursorLockDepth;

  /// <summary>
  /// Typed element arrays filled by SetParent; because of its else-if chain, each child sits in at
  /// most one of icons, shapes, buttons, renderables and images.
  /// </summary>
  private IStyledElement[] icons;

  private TextLabel[] shapes;

  private TextButton[] buttons;

  private IPointerTarget[] renderables;

  /// <summary>
  /// Every child passed to SetParent, in insertion order, whichever typed array or Controls it also
  /// went into.
  /// </summary>
  private IControlElement[] children;

  /// <summary>
  /// Children that implement IKeyHandler, asked by IsKeyHandled after the buttons.
  /// </summary>
  private IKeyHandler[] keyHandlers;

  private IPointProbe[] images;

  private bool secondOption;

  /// <summary>
  /// Content extent measured by the last ArrangeScrollBars pass, in content coordinates.
  /// </summary>
  private int contentWidth;

  private int contentHeight;

  /// <summary>
  /// Nesting depth of Show; layout resumes and painting is allowed only when it is zero.
  /// </summary>
  private int suspendCount;

  /// <summary>
  /// Nesting depth of BeginUpdate; ArrangeScrollBars does nothing while it is nonzero.
  /// </summary>
  private int updateDepth;

  /// <summary>
  /// Re-entry guard held by ArrangeScrollBars and by the outermost scroll handler.
  /// </summary>
  private bool arranging;

  /// <summary>
  /// Margins added past the content before deciding whether bars are needed; the constructor
  /// refuses negative values.
  /// </summary>
  private int extraWidth;

  private int extraHeight;

  private CachedScrollBar verticalBar;

  private SyncScrollBar horizontalBar;

  private CanvasPanel cornerPanel;

  private PooledBitmap backgroundTile;

  /// <summary>
  /// Shared by every panel: Register takes this lock before touching the registry.
  /// </summary>
  private static CriticalLock registryLock;

  private static ScrollCanvasPanel[] registry;

  /// <summary>
  /// The registry starts with 1024 empty slots, and Register grows it in steps of 1024.
  /// </summary>
  static ScrollCanvasPanel()
  {
    registryLock = new CriticalLock();

    registry = new ScrollCanvasPanel[1024];

    for (int index = 0;
      index < ScrollCanvasPanel.registry.Length; index++)
    {
      ScrollCanvasPanel.registry[index] = null;
    }
  }
}
