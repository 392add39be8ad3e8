using System.Drawing;
using System.Windows.Forms;
using System;

/// <summary>
/// Scrollable canvas that owns its children in typed arrays for hit-testing, painting and key
/// routing. It keeps nested suspend and cursor-lock counters in step with every child, and sizes
/// its own scroll bars to the content.
/// </summary>
internal sealed class CanvasPanel :
System.Windows.Forms.Panel, IPinnable, IDisplayable, IBordered, IKeyHandler, ControlHost, IHostContainer, IAutoSizable, IResizable
{
  /// <summary>
  /// The Win32 WM_SETCURSOR message.
  /// </summary>
  private const int WmSetCursor = 32;

  /// <summary>
  /// All the factory methods route to CreateFull. Unless a caller says otherwise, the panel is
  /// active, shown, and has the first option set.
  /// </summary>
  internal static CanvasPanel Create(IHostContainer host, System.Drawing.Point location, System.Drawing.Size size)
  {
    return CreateFull(host, location, size, 0, 0, true, true, true, false);
  }

  internal static CanvasPanel CreateOffset(IHostContainer host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight)
  {
    return CreateFull(host, location, size, extraWidth, extraHeight, true, true, true, false);
  }

  internal static CanvasPanel CreateScrollable(IHostContainer host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active)
  {
    return CreateFull(host, location, size, extraWidth, extraHeight, active, true, true, false);
  }

  internal static CanvasPanel CreateWithLayout(IHostContainer host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active, bool shown)
  {
    return CreateFull(host, location, size, extraWidth, extraHeight, active, shown, true, false);
  }

  internal static CanvasPanel CreateWithOptions(IHostContainer host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active, bool shown, bool firstOption)
  {
    return CreateFull(host, location, size, extraWidth, extraHeight, active, shown, firstOption, false);
  }

  /// <summary>
  /// A null host throws. The new panel is handed to the host straight after construction.
  /// </summary>
  internal static CanvasPanel CreateFull(IHostContainer host, System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active, bool shown, bool firstOption, bool secondOption)
  {
    CanvasPanel panel = null;

    if (host == null)
    {
      throw new IndexFault();
    }

    panel = new CanvasPanel(location, size, extraWidth, extraHeight, active, shown, firstOption, secondOption);
    host.AddChild(panel);

    return panel;
  }

  private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;

  private System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursors.Default;

  private bool initializing = true;

  private bool constructing = true;

  private bool firstOption = true;

  private bool shown = true;

  private bool active = true;

  private System.Windows.Forms.MouseEventArgs lastMouseDown = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, - 1, - 1, 0);

  /// <summary>
  /// Negative extra margins are rejected. Zero means content may reach the edge.
  /// </summary>
  private CanvasPanel(System.Drawing.Point location, System.Drawing.Size size, int extraWidth, int extraHeight, bool active, bool shown, bool firstOption, bool secondOption)
  {
    if (extraWidth < 0)
    {
      throw new IndexFault();
    }

    if (extraHeight < 0)
    {
      throw new IndexFault();
    }

    // This batch stays open until EndInit. Scroll bars are not arranged while children are being
    // added.
    this.BeginUpdate();

    this.extraWidth = extraWidth;

    this.extraHeight = extraHeight;

    this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);

    this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);

    this.DoubleBuffered = true;

    this.AutoSize = false;

    this.AutoScroll = false;

    this.BackColor = System.Drawing.Color.White;

    this.backgroundTile = TileCache.GetSolidTile(
        System.Drawing.Color.White);

    this.Margin = new System.Windows.Forms.Padding(0);

    this.BorderStyle = System.Windows.Forms.BorderStyle.None;

    this.SetLocation(location);

    // Starts at 1 by 1 because SetWidth and SetHeight reject values below 1.
    this.SetSize(new Size(1, 1));

    this.ClientSize = new Size(1, 1);

    this.SetActive(active);

    this.SetShown(shown);

    this.firstOption = firstOption;

    this.secondOption = secondOption;

    this.verticalBar = SyncScrollBar.Create(this);

    this.verticalBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnVerticalScroll);

    this.horizontalBar = SyncedScrollBar.Create(this);

    this.horizontalBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnHorizontalScroll);

    // The corner panel starts at negative coordinates, outside the view, until both bars are
    // shown.
    this.cornerPanel = PanelContainer.CreateWithEnabledState(this, new System.Drawing.Point(
        - ProgramHost.ScrollBarWidth, - ProgramHost.ScrollBarHeight),
        new System.Drawing.Size(
        ProgramHost.ScrollBarWidth,
        ProgramHost.ScrollBarHeight),
      true, true);

    this.cornerPanel.CompleteBuild();

    // Places the corner panel at the vertical bar's z-order position in the control collection.
    this.Controls.SetChildIndex(
      this.cornerPanel,
      this.Controls.GetChildIndex(this.verticalBar));

    // Must come after setup, since clearing the constructing flag switches on the Controls
    // admission rules.
    Register(this);

    this.constructing = false;
  }

  /// <summary>
  /// Adds the panel to a static table under a spin lock. The lock is retried until it hands out a
  /// non-zero token.
  /// </summary>
  private static void Register(CanvasPanel panel)
  {
    int token = 0;
    CanvasPanel[] previous = null;

    if (panel == null)
    {
      throw new IndexFault();
    }

    try
    {
      do
      {
        registryLock.TryAcquire(ref token);
      } while (token == 0);

      // A panel already in the table raises an exception. The catch below only releases the lock,
      // so the exception does not leave this method.
      for (int index = 0;
        index < registry.Length; index++)
      {
        if (registry[index] == panel)
        {
          throw new LimitFault();
        }
      }

      for (int index = 0;
        index < registry.Length; index++)
      {
        if (registry[index] == null)
        {
          registry[index] = panel;

          registryLock.Release(token);

          return;
        }
      }

      // When there is no free slot, the table grows by 1024 entries. The new panel goes in the
      // first new slot.
      previous = registry;

      registry = new CanvasPanel[previous.Length + 1024];

      for (int index = 0;
        index < previous.Length; index++)
      {
        registry[index] = previous[index];

        previous[index] = null;
      }

      registry[previous.Length] = panel;

      for (int index = previous.Length + 1;
        index < registry.Length; index++)
      {
        registry[index] = null;
      }

      previous = null;

      registryLock.Release(token);
    }
    catch (System.Exception)
    {
      // The lock is released only if it was acquired, so an exception before acquisition does not
      // release a lock this call never held.
      if (token != 0)
      {
        registryLock.Release(token);
      }
    }
  }

  public System.Drawing.Point GetLocation()
  {
    return this.Location;
  }

  public System.Drawing.Size GetSize()
  {
    return this.Size;
  }

  public void SetLocation(System.Drawing.Point location)
  {
    this.Location = location;
  }

  /// <summary>
  /// Width and height change inside one suspend, so the bars are arranged once for both rather than
  /// after each change.
  /// </summary>
  public void SetSize(System.Drawing.Size size)
  {
    if (size.Width != this.GetWidth() ||
      size.Height != this.GetHeight())
    {
      this.SuspendAll();

      this.SetWidth(size.Width);

      this.SetHeight(size.Height);

      this.ResumeAll();
    }
  }

  public void SetWidth(int width)
  {
    if (width < 1)
    {
      throw new IndexFault();
    }

    this.Width = width;
  }

  public void SetHeight(int height)
  {
    if (height < 1)
    {
      throw new IndexFault();
    }

    this.Height = height;
  }

  public int GetWidth()
  {
    return this.Width;
  }

  public int GetHeight()
  {
    return this.Height;
  }

  public bool IsShown()
  {
    return this.shown;
  }

  public void Show()
  {
    if (!this.shown)
    {
      this.shown = true;

      this.Visible = true;
    }
  }

  public void Hide()
  {
    if (this.shown)
    {
      this.shown = false;

      this.Visible = false;
    }
  }

  public void ToggleShown()
  {
    if (!this.shown)
    {
      this.Show();
    }
    else
    {
      this.Hide();
    }
  }

  public void SetShown(bool value)
  {
    if (value)
    {
      this.Show();
    }
    else
    {
      this.Hide();
    }
  }

  public bool IsControlEnabled()
  {
    return this.Enabled;
  }

  public bool IsControlVisible()
  {
    return this.Visible;
  }

  public bool IsActive()
  {
    return this.active;
  }

  public void Activate()
  {
    if (!this.active)
    {
      this.active = true;

      this.Enabled = true;
    }
  }

  public void Deactivate()
  {
    if (this.active)
    {
      this.active = false;

      this.Enabled = false;
    }
  }

  public void ToggleActive()
  {
    if (!this.active)
    {
      this.Activate();
    }
    else
    {
      this.Deactivate();
    }
  }

  public void SetActive(bool value)
  {
    if (value)
    {
      this.Activate();
    }
    else
    {
      this.Deactivate();
    }
  }

  /// <summary>
  /// Shifts every content child by the scroll delta. OldValue 10 and NewValue 30 move each child 20
  /// pixels left. The bars and corner panel stay in place.
  /// </summary>
  private void OnHorizontalScroll(object sender, ScrollEventArgs e)
  {
    bool ownsArrange = false;

    bool moved = false;

    // Only the outermost caller, the one that set the arranging flag, recomputes the bars and
    // resumes layout. A nested call only moves the children.
    if (this.children != null)
    {
      if (!this.arranging)
      {
        ownsArrange = true;

        this.arranging = true;

        this.SuspendAll();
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
            // Children already at the target position are left alone, so an unchanged scroll does
            // not trigger a rearrange.
            if (this.children[index].GetLocation() != new Point(
              this.children[index].GetLocation().X + e.OldValue - e.NewValue,
              this.children[index].GetLocation().Y))
            {
              this.children[index].SetLocation(new Point(
                this.children[index].GetLocation().X + e.OldValue - e.NewValue,
                this.children[index].GetLocation().Y));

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

        this.ResumeAll();
      }
    }
  }

  /// <summary>
  /// Vertical counterpart of the horizontal scroll handler. A delta of OldValue minus NewValue is
  /// added to each content child's Y.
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

        this.SuspendAll();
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
            if (this.children[index].GetLocation() != new Point(
              this.children[index].GetLocation().X,
              this.children[index].GetLocation().Y + e.OldValue - e.NewValue))
            {
              this.children[index].SetLocation(new Point(
                this.children[index].GetLocation().X,
                this.children[index].GetLocation().Y + e.OldValue - e.NewValue));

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

        this.ResumeAll();
      }
    }
  }

  /// <summary>
  /// Recomputes the content extent and then places and ranges both bars until the layout settles.
  /// It runs only when parented, visible and outside any update batch, and never re-enters itself.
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
      this.IsShown() &&
      this.IsControlVisible() &&
      !this.arranging)
    {
      this.arranging = true;

      this.SuspendAll();

      // Moving or resizing a bar can change the space left for content, so the pass repeats. It
      // stops only after two passes in a row change nothing, which means at least two passes
      // always run.
      while (true)
      {
        changed = false;

        maxRight = 0;

        maxBottom = 0;

        // The three excluded entries (two bars and the corner panel) are not content, so a count
        // of three or fewer leaves the extent at zero.
        if (this.children.Length > 3)
        {
          // The scroll offsets are added back so the extent is measured in unscrolled content
          // coordinates. For example, a child drawn at X 50 with width 100 while scrolled 200 to
          // the right gives a right edge of 350.
          horizontalOffset = this.horizontalBar.GetLogicalValue();

          verticalOffset = this.verticalBar.GetPendingValue();

          for (int index = 0;
            index < this.children.Length; index++)
          {
            if (this.children[index] != this.horizontalBar &&
              this.children[index] != this.verticalBar &&
              this.children[index] != this.cornerPanel &&
              this.children[index].IsShown())
            {
              if (this.children[index].GetLocation().X + horizontalOffset + this.children[index].GetWidth() >
                maxRight)
              {
                maxRight = this.children[index].GetLocation().X + horizontalOffset + this.children[index].GetWidth();
              }

              if (this.children[index].GetLocation().Y + verticalOffset + this.children[index].GetHeight() > maxBottom)
              {
                maxBottom = this.children[index].GetLocation().Y + verticalOffset + this.children[index].GetHeight();
              }
            }
          }
        }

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

        // The extra margins keep room past the last child. With content 800 wide and extraWidth
        // 20, the panel needs 820 pixels before it stops scrolling horizontally.
        requiredWidth =
          this.contentWidth +
          this.extraWidth;

        requiredHeight =
          this.contentHeight +
          this.extraHeight;

        // Both bars are needed here, so each bar's range is reduced by the space the other bar
        // takes. For example, height 300, a horizontal bar 17 high and needed height 900 give a
        // vertical range of 900 - 283 = 617.
        if (this.GetWidth() < requiredWidth && this.GetHeight() < requiredHeight)
        {
          verticalRange = requiredHeight - (this.GetHeight() - this.horizontalBar.GetHeight());

          horizontalRange = requiredWidth - (this.GetWidth() - this.verticalBar.GetWidth());


          if (this.verticalBar.GetLocation() != new Point(this.GetWidth() - this.verticalBar.GetWidth(), 0))
          {
            this.verticalBar.SetLocation(new Point(this.GetWidth() - this.verticalBar.GetWidth(), 0));

            changed = true;
          }

          if (this.GetHeight() - this.horizontalBar.GetHeight() > 0 &&
            this.verticalBar.GetHeight() != this.GetHeight() - this.horizontalBar.GetHeight())
          {
            this.verticalBar.SetHeight(this.GetHeight() - this.horizontalBar.GetHeight());

            changed = true;
          }

          if (this.verticalBar.GetMaximumChecked() != verticalRange)
          {
            this.verticalBar.SetRange(verticalRange, true);

            // The small step is one sixteenth of the range, and never less than 1. A range of 617
            // gives a step of 38, and a range of 10 gives 1.
            this.verticalBar.SetSmallStep(verticalRange >> 4 > 1 ?
              verticalRange >> 4 : 1);

            // The large step is one page: the bar's own length, or the whole range when that is
            // shorter.
            if (verticalRange > this.verticalBar.GetHeight())
            {
              this.verticalBar.SetLargeStep(this.verticalBar.GetHeight());
            }
            else
            {
              this.verticalBar.SetLargeStep(verticalRange);
            }

            changed = true;
          }


          if (this.horizontalBar.GetLocation() != new Point(0, this.GetHeight() - this.horizontalBar.GetHeight()))
          {
            this.horizontalBar.SetLocation(new Point(0, this.GetHeight() - this.horizontalBar.GetHeight()));

            changed = true;
          }

          if (this.GetWidth() - this.verticalBar.GetWidth() > 0 &&
            this.horizontalBar.GetWidth() != this.GetWidth() - this.verticalBar.GetWidth())
          {
            this.horizontalBar.SetWidth(this.GetWidth() - this.verticalBar.GetWidth());

            changed = true;
          }

          if (this.horizontalBar.GetCheckedMaximum() != horizontalRange)
          {
            this.horizontalBar.SetMaximum(horizontalRange, true);

            this.horizontalBar.SetSmallStep(horizontalRange >> 4 > 1 ?
              horizontalRange >> 4 : 1);

            if (horizontalRange > this.horizontalBar.GetWidth())
            {
              this.horizontalBar.SetLargeStep(this.horizontalBar.GetWidth());
            }
            else
            {
              this.horizontalBar.SetLargeStep(horizontalRange);
            }

            changed = true;
          }

          // The corner panel fills the square where the two bars meet. It moves in only when both
          // bars show.
          if (this.cornerPanel.GetLocation() != new System.Drawing.Point(
            this.GetWidth() - ProgramHost.ScrollBarWidth,
            this.GetHeight() - ProgramHost.ScrollBarHeight))
          {
            this.cornerPanel.SetLocation(new System.Drawing.Point(
              this.GetWidth() - ProgramHost.ScrollBarWidth,
              this.GetHeight() - ProgramHost.ScrollBarHeight));
          }
        }
        else if (this.GetWidth() < requiredWidth)
        {
          // Only width overflows. If the horizontal bar fits below the content without hiding it,
          // the vertical bar is dropped and the horizontal bar spans the full width.
          if (this.GetHeight() >= requiredHeight + this.horizontalBar.GetHeight())
          {
            horizontalRange = requiredWidth - this.GetWidth();

            if (this.horizontalBar.GetLocation() != new Point(0, this.GetHeight() - this.horizontalBar.GetHeight()))
            {
              this.horizontalBar.SetLocation(new Point(0, this.GetHeight() - this.horizontalBar.GetHeight()));

              changed = true;
            }

            if (this.horizontalBar.GetWidth() != this.GetWidth())
            {
              this.horizontalBar.SetWidth(this.GetWidth());

              changed = true;
            }

            if (this.verticalBar.GetMaximumChecked() != 0)
            {
              this.verticalBar.SetRange(0, true);

              changed = true;
            }

            if (this.horizontalBar.GetCheckedMaximum() != horizontalRange)
            {
              this.horizontalBar.SetMaximum(horizontalRange, true);

              this.horizontalBar.SetSmallStep(horizontalRange >> 4 > 1 ?
                horizontalRange >> 4 : 1);

              if (horizontalRange > this.horizontalBar.GetWidth())
              {
                this.horizontalBar.SetLargeStep(this.horizontalBar.GetWidth());
              }
              else
              {
                this.horizontalBar.SetLargeStep(horizontalRange);
              }

              changed = true;
            }

            // A negative position parks the corner panel just outside the client area, so it is
            // hidden without a visibility change.
            if (this.cornerPanel.GetLocation() != new System.Drawing.Point(
              -ProgramHost.ScrollBarWidth,
              -ProgramHost.ScrollBarHeight))
            {
              this.cornerPanel.SetLocation(new System.Drawing.Point(
                -ProgramHost.ScrollBarWidth,
                -ProgramHost.ScrollBarHeight));
            }
          }
          else
          {
            verticalRange = requiredHeight - (this.GetHeight() - this.horizontalBar.GetHeight());

            horizontalRange = requiredWidth - (this.GetWidth() - this.verticalBar.GetWidth());


            if (this.verticalBar.GetLocation() != new Point(this.GetWidth() - this.verticalBar.GetWidth(), 0))
            {
              this.verticalBar.SetLocation(new Point(this.GetWidth() - this.verticalBar.GetWidth(), 0));

              changed = true;
            }

            if (this.GetHeight() - this.horizontalBar.GetHeight() > 0 &&
              this.verticalBar.GetHeight() != this.GetHeight() - this.horizontalBar.GetHeight())
            {
              this.verticalBar.SetHeight(this.GetHeight() - this.horizontalBar.GetHeight());

              changed = true;
            }

            if (this.verticalBar.GetMaximumChecked() != verticalRange)
            {
              this.verticalBar.SetRange(verticalRange, true);

              this.verticalBar.SetSmallStep(verticalRange >> 4 > 1 ?
                verticalRange >> 4 : 1);

              if (verticalRange > this.verticalBar.GetHeight())
              {
                this.verticalBar.SetLargeStep(this.verticalBar.GetHeight());
              }
              else
              {
                this.verticalBar.SetLargeStep(verticalRange);
              }

              changed = true;
            }


            if (this.horizontalBar.GetLocation() != new Point(0, this.GetHeight() - this.horizontalBar.GetHeight()))
            {
              this.horizontalBar.SetLocation(new Point(0, this.GetHeight() - this.horizontalBar.GetHeight()));

              changed = true;
            }

            if (this.GetWidth() - this.verticalBar.GetWidth() > 0 &&
              this.horizontalBar.GetWidth() != this.GetWidth() - this.verticalBar.GetWidth())
            {
              this.horizontalBar.SetWidth(this.GetWidth() - this.verticalBar.GetWidth());

              changed = true;
            }

            if (this.horizontalBar.GetCheckedMaximum() != horizontalRange)
            {
              this.horizontalBar.SetMaximum(horizontalRange, true);

              this.horizontalBar.SetSmallStep(horizontalRange >> 4 > 1 ?
                horizontalRange >> 4 : 1);

              if (horizontalRange > this.horizontalBar.GetWidth())
              {
                this.horizontalBar.SetLargeStep(this.horizontalBar.GetWidth());
              }
              else
              {
                this.horizontalBar.SetLargeStep(horizontalRange);
              }

              changed = true;
            }

            if (this.cornerPanel.GetLocation() != new System.Drawing.Point(
              this.GetWidth() - ProgramHost.ScrollBarWidth,
              this.GetHeight() - ProgramHost.ScrollBarHeight))
            {
              this.cornerPanel.SetLocation(new System.Drawing.Point(
                this.GetWidth() - ProgramHost.ScrollBarWidth,
                this.GetHeight() - ProgramHost.ScrollBarHeight));
            }
          }
        }
        else if (this.GetHeight() < requiredHeight)
        {
          // Only height overflows. This mirrors the width case, with the vertical bar spanning the
          // full height and the horizontal range set to zero.
          if (this.GetWidth() >= requiredWidth + this.verticalBar.GetWidth())
          {
            verticalRange = requiredHeight - this.GetHeight();

            if (this.verticalBar.GetLocation() != new Point(this.GetWidth() - this.verticalBar.GetWidth(), 0))
            {
              this.verticalBar.SetLocation(new Point(this.GetWidth() - this.verticalBar.GetWidth(), 0));

              changed = true;
            }

            if (this.verticalBar.GetHeight() != this.GetHeight())
            {
              this.verticalBar.SetHeight(this.GetHeight());

              changed = true;
            }

            if (this.verticalBar.GetMaximumChecked() != verticalRange)
            {
              this.verticalBar.SetRange(verticalRange, true);

              this.verticalBar.SetSmallStep(verticalRange >> 4 > 1 ?
                verticalRange >> 4 : 1);

              if (verticalRange > this.verticalBar.GetHeight())
              {
                this.verticalBar.SetLargeStep(this.verticalBar.GetHeight());
              }
              else
              {
                this.verticalBar.SetLargeStep(verticalRange);
              }

              changed = true;
            }


            if (this.horizontalBar.GetCheckedMaximum() != 0)
            {
              this.horizontalBar.SetMaximum(0, true);

              changed = true;
            }

            if (this.cornerPanel.GetLocation() != new System.Drawing.Point(
              -ProgramHost.ScrollBarWidth,
              -ProgramHost.ScrollBarHeight))
            {
              this.cornerPanel.SetLocation(new System.Drawing.Point(
                -ProgramHost.ScrollBarWidth,
                -ProgramHost.ScrollBarHeight));
            }
          }
          else
          {
            verticalRange = requiredHeight - (this.GetHeight() - this.horizontalBar.GetHeight());

            horizontalRange = requiredWidth - (this.GetWidth() - this.verticalBar.GetWidth());


            if (this.verticalBar.GetLocation() != new Point(this.GetWidth() - this.verticalBar.GetWidth(), 0))
            {
              this.verticalBar.SetLocation(new Point(this.GetWidth() - this.verticalBar.GetWidth(), 0));

              changed = true;
            }

            if (this.GetHeight() - this.horizontalBar.GetHeight() > 0 &&
              this.verticalBar.GetHeight() != this.GetHeight() - this.horizontalBar.GetHeight())
            {
              this.verticalBar.SetHeight(this.GetHeight() - this.horizontalBar.GetHeight());

              changed = true;
            }

            if (this.verticalBar.GetMaximumChecked() != verticalRange)
            {
              this.verticalBar.SetRange(verticalRange, true);

              this.verticalBar.SetSmallStep(verticalRange >> 4 > 1 ?
                verticalRange >> 4 : 1);

              // The large step set here is overwritten just below by the page-length rule.
              this.verticalBar.SetLargeStep(verticalRange >> 3 > 2 ?
                verticalRange >> 3 : 2);

              if (verticalRange > this.verticalBar.GetHeight())
              {
                this.verticalBar.SetLargeStep(this.verticalBar.GetHeight());
              }
              else
              {
                this.verticalBar.SetLargeStep(verticalRange);
              }

              changed = true;
            }


            if (this.horizontalBar.GetLocation() != new Point(0, this.GetHeight() - this.horizontalBar.GetHeight()))
            {
              this.horizontalBar.SetLocation(new Point(0, this.GetHeight() - this.horizontalBar.GetHeight()));

              changed = true;
            }

            if (this.GetWidth() - this.verticalBar.GetWidth() > 0 &&
              this.horizontalBar.GetWidth() != this.GetWidth() - this.verticalBar.GetWidth())
            {
              this.horizontalBar.SetWidth(this.GetWidth() - this.verticalBar.GetWidth());

              changed = true;
            }

            if (this.horizontalBar.GetCheckedMaximum() != horizontalRange)
            {
              this.horizontalBar.SetMaximum(horizontalRange, true);

              this.horizontalBar.SetSmallStep(horizontalRange >> 4 > 1 ?
                horizontalRange >> 4 : 1);

              if (horizontalRange > this.horizontalBar.GetWidth())
              {
                this.horizontalBar.SetLargeStep(this.horizontalBar.GetWidth());
              }
              else
              {
                this.horizontalBar.SetLargeStep(horizontalRange);
              }

              changed = true;
            }

            if (this.cornerPanel.GetLocation() != new System.Drawing.Point(
              this.GetWidth() - ProgramHost.ScrollBarWidth,
              this.GetHeight() - ProgramHost.ScrollBarHeight))
            {
              this.cornerPanel.SetLocation(new System.Drawing.Point(
                this.GetWidth() - ProgramHost.ScrollBarWidth,
                this.GetHeight() - ProgramHost.ScrollBarHeight));
            }
          }
        }
        else
        {
          if (this.verticalBar.GetMaximumChecked() != 0)
          {
            this.verticalBar.SetRange(0, true);

            changed = true;
          }

          if (this.horizontalBar.GetCheckedMaximum() != 0)
          {
            this.horizontalBar.SetMaximum(0, true);

            changed = true;
          }

          if (this.cornerPanel.GetLocation() != new System.Drawing.Point(
            -ProgramHost.ScrollBarWidth,
            -ProgramHost.ScrollBarHeight))
          {
            this.cornerPanel.SetLocation(new System.Drawing.Point(
              -ProgramHost.ScrollBarWidth,
              -ProgramHost.ScrollBarHeight));
          }
        }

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

      // The resume runs while the arranging flag is still set, so its own call to arrange is
      // skipped.
      this.ResumeAll();

      this.arranging = false;
    }
  }

  /// <summary>
  /// Closes the batch opened in the constructor. The guard makes repeated calls harmless, and after
  /// this point AddChild and control additions are refused.
  /// </summary>
  public void EndInit()
  {
    if (this.initializing)
    {
      this.initializing = false;

      this.EndUpdate();
    }
  }

  public bool IsInitializing()
  {
    return this.initializing;
  }

  /// <summary>
  /// Update batches nest on their own counter. The first level also takes one suspend, and the
  /// matching EndUpdate at level zero arranges and resumes.
  /// </summary>
  internal void BeginUpdate()
  {
    this.updateDepth++;

    if (this.updateDepth == 1)
    {
      this.SuspendAll();
    }
  }

  /// <summary>
  /// The counter is decremented before the check, so an extra EndUpdate throws with the depth
  /// already at minus one.
  /// </summary>
  internal void EndUpdate()
  {
    this.updateDepth--;

    if (this.updateDepth < 0)
    {
      throw new IndexFault();
    }

    if (this.updateDepth == 0)
    {
      this.ArrangeScrollBars();

      this.ResumeAll();
    }
  }

  internal int GetHorizontalOffset()
  {
    return this.horizontalBar.GetLogicalValue();
  }

  internal int GetVerticalOffset()
  {
    return this.verticalBar.GetPendingValue();
  }

  /// <summary>
  /// Enforces that only host containers join the Controls collection, and only while the panel is
  /// still initializing. After construction, the bars and corner panel cannot be added again.
  /// </summary>
  protected sealed override void OnControlAdded(ControlEventArgs e)
  {
    IHostContainer child = null;

    bool registered = false;

    base.OnControlAdded(e);

    if (e.Control != null)
    {
      if (e.Control is IHostContainer)
      {
        if (!this.constructing)
        {
          if (e.Control != this.horizontalBar &&
            e.Control != this.verticalBar &&
            e.Control != this.cornerPanel)
          {
            if (!this.initializing)
            {
              throw new LimitFault();
            }

            // A joining child's suspend count must match this panel's. An initializing pinnable
            // child must be exactly one higher, because its own open initialization holds one
            // extra suspend.
            if (this.suspendCount != (e.Control as IHostContainer).GetSuspendCount() &&
              !(e.Control is IPinnable))
            {
              throw new LimitFault();
            }

            if (this.suspendCount != (e.Control as IHostContainer).GetSuspendCount() - 1 &&
              e.Control is IPinnable &&
              (e.Control as IPinnable).IsInitializing())
            {
              throw new LimitFault();
            }

            if (this.suspendCount != (e.Control as IHostContainer).GetSuspendCount() &&
              e.Control is IPinnable &&
              !(e.Control as IPinnable).IsInitializing())
            {
              throw new LimitFault();
            }

            // Event hooks and the scroll offset apply only to children already recorded by
            // AddChild. A control added to Controls by any other path is not shifted.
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
              e.Control.Resize +=
                  new System.EventHandler(this.OnChildResize);

              e.Control.LocationChanged +=
                  new System.EventHandler(this.OnChildLocationChanged);

              e.Control.VisibleChanged +=
                  new System.EventHandler(this.OnChildVisibleChanged);

              child = e.Control as IHostContainer;

              // Converts the child's content position to the current scrolled view. With the view
              // scrolled 40 down, a child placed at Y 100 lands at Y 60.
              child.SetLocation(new System.Drawing.Point(
                child.GetLocation().X - this.horizontalBar.GetLogicalValue(),
                child.GetLocation().Y - this.verticalBar.GetPendingValue()));
            }
          }
          else
          {
            throw new LimitFault();
          }
        }
      }
      else
      {
        throw new LimitFault();
      }
    }
  }

  /// <summary>
  /// Removing any control is rejected, so the children arrays and Controls never shrink.
  /// </summary>
  protected sealed override void OnControlRemoved(ControlEventArgs e)
  {
    throw new LimitFault();
  }

  /// <summary>
  /// A visibility change of a direct content child can change the extent, so the bars are
  /// rearranged unless a layout pass is already running.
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
        throw new LimitFault();
      }
    }
    else
    {
      throw new LimitFault();
    }
  }

  /// <summary>
  /// A size change of a direct content child can change the extent. The bars are rearranged unless
  /// a layout pass is running.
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
        throw new LimitFault();
      }
    }
    else
    {
      throw new LimitFault();
    }
  }

  /// <summary>
  /// A position change of a direct content child can change the extent. Scroll handlers move
  /// children while arranging is set, so those moves are skipped here.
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
        throw new LimitFault();
      }
    }
    else
    {
      throw new LimitFault();
    }
  }

  protected sealed override void OnSizeChanged(System.EventArgs e)
  {
    base.OnSizeChanged(e);

    if (!this.arranging)
    {
      this.ArrangeScrollBars();
    }
  }

  protected sealed override void
      OnVisibleChanged(System.EventArgs e)
  {
    base.OnVisibleChanged(e);

    if (this.IsShown() && !this.arranging)
    {
      this.ArrangeScrollBars();
    }
  }

  protected sealed override void
      OnMouseDown(System.Windows.Forms.MouseEventArgs e)
  {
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
    // Resets to the minus-one marker after the base handler, so a Click raised during mouse-up can
    // still read the press position.
    base.OnMouseUp(e);

    this.lastMouseDown =
      new System.Windows.Forms.MouseEventArgs(
      System.Windows.Forms.MouseButtons.Left, 1, - 1, - 1, 0);
  }

  /// <summary>
  /// A right click only notifies the dispatcher. Any other click is first reported to the
  /// dispatcher and then offered to buttons, renderables, shapes, images and icons in that order.
  /// The first one that accepts it becomes the last clicked item; if none does, the panel does.
  /// </summary>
  protected sealed override void OnClick(System.EventArgs e)
  {
    bool handled = false;

    System.Windows.Forms.MouseEventArgs mouseArgs = null;

    bool hit = false;

    Point point;

    point = new System.Drawing.Point();

    if (e is System.Windows.Forms.MouseEventArgs)
    {
      mouseArgs = e as System.Windows.Forms.MouseEventArgs;

      point.X = mouseArgs.X;

      point.Y = mouseArgs.Y;

      if (mouseArgs.Button ==
        System.Windows.Forms.MouseButtons.Right)
      {
        ClickDispatcher.NotifyClick(this, ref handled);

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
        ClickDispatcher.NotifyClick(this, ref handled);

        return;
      }
    }
    else
    {
      throw new LimitFault();
    }

    ClickDispatcher.NotifyClick(this, ref handled);



    hit = false;

    if (this.buttons != null)
    {
      for (int index = 0;
        index < this.buttons.Length; index++)
      {
        hit = this.buttons[index].HandleMouseClick(point);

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
        hit = this.renderables[index].HandleClick(point);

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
        hit = this.shapes[index].HandleClick(point);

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
        hit = this.images[index].HandleClick(point);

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
        hit = this.icons[index].HandleClick(point);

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
  /// Same routing as a single click, but a right double-click is ignored and the dispatcher is not
  /// told. Only the renderable clicked last gets a real double-click; the others get a normal
  /// click.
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
      throw new LimitFault();
    }



    hit = false;

    if (this.buttons != null)
    {
      for (int index = 0;
        index < this.buttons.Length; index++)
      {
        hit = this.buttons[index].HandleMouseClick(point);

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
        if (this.lastClicked == this.renderables[index])
        {
          hit = this.renderables[index].HandleDoubleClick(point);
        }
        else
        {
          hit = this.renderables[index].HandleClick(point);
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
        hit = this.shapes[index].HandleClick(point);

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
        hit = this.images[index].HandleClick(point);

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
        hit = this.icons[index].HandleClick(point);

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
  /// Reports zero when the bar has no range, so callers get the space the bar really takes up.
  /// </summary>
  internal int GetVerticalBarWidth()
  {
    if (this.verticalBar.Maximum <= 0)
    {
      return 0;
    }
    else
    {
      return this.verticalBar.GetWidth();
    }
  }

  internal int GetHorizontalBarHeight()
  {
    if (this.horizontalBar.Maximum <= 0)
    {
      return 0;
    }
    else
    {
      return this.horizontalBar.GetHeight();
    }
  }

  internal void ResetScrolls()
  {
    this.verticalBar.ScrollToMinimum();

    this.horizontalBar.ScrollToMinimum();
  }

  internal void ScrollVerticalToMin()
  {
    this.verticalBar.ScrollToMaximum();
  }

  internal void ResetVerticalScroll()
  {
    this.verticalBar.ScrollToMinimum();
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
  /// The item must belong to this panel, or the method throws. A full refresh also rearranges the
  /// bars. Otherwise only the item's own area is repainted, and nothing is drawn while this panel
  /// or its parent is suspended.
  /// </summary>
  public void InvalidateFrame(CanvasIcon item, bool fullRefresh)
  {
    bool found = false;

    if (this.icons == null ||
      this.icons.Length == 0)
    {
      throw new LimitFault();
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
      throw new LimitFault();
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
        this.IsControlVisible() &&
        this.Parent != null &&
        (this.Parent as IHostContainer).GetSuspendCount() == 0)
        {
          // Only the horizontal span is tested against the view. An item partly off the left or
          // right edge still repaints.
          if (item.GetLocation().X +
          item.GetWidth() > 0)
          {
            if (item.GetLocation().X <
            this.GetWidth())
            {
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.GetLocation().X, item.GetLocation().Y,
                item.GetWidth(), item.GetHeight()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Same rules as InvalidateFrame, applied to images.
  /// </summary>
  public void InvalidatePlate(CanvasImage item, bool fullRefresh)
  {
    bool found = false;

    if (this.images == null ||
      this.images.Length == 0)
    {
      throw new LimitFault();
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
      throw new LimitFault();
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
        this.IsControlVisible() &&
        this.Parent != null &&
        (this.Parent as IHostContainer).GetSuspendCount() == 0)
        {
          if (item.GetLocation().X +
          item.GetWidth() > 0)
          {
            if (item.GetLocation().X <
            this.GetWidth())
            {
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.GetLocation().X, item.GetLocation().Y,
                item.GetWidth(), item.GetHeight()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Same rules as InvalidateFrame, applied to shapes.
  /// </summary>
  public void InvalidateStrip(CanvasShape item, bool fullRefresh)
  {
    bool found = false;

    if (this.shapes == null ||
      this.shapes.Length == 0)
    {
      throw new LimitFault();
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
      throw new LimitFault();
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
        this.IsControlVisible() &&
        this.Parent != null &&
        (this.Parent as IHostContainer).GetSuspendCount() == 0)
        {
          if (item.GetLocation().X +
          item.GetWidth() > 0)
          {
            if (item.GetLocation().X <
            this.GetWidth())
            {
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.GetLocation().X, item.GetLocation().Y,
                item.GetWidth(), item.GetHeight()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Same rules as InvalidateFrame, applied to renderables.
  /// </summary>
  public void InvalidateHandle(IRenderable item, bool fullRefresh)
  {
    bool found = false;

    if (this.renderables == null ||
      this.renderables.Length == 0)
    {
      throw new LimitFault();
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
      throw new LimitFault();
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
        this.IsControlVisible() &&
        this.Parent != null &&
        (this.Parent as IHostContainer).GetSuspendCount() == 0)
        {
          if (item.GetLocation().X +
          item.GetWidth() > 0)
          {
            if (item.GetLocation().X <
            this.GetWidth())
            {
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.GetLocation().X, item.GetLocation().Y,
                item.GetWidth(), item.GetHeight()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Same rules as InvalidateFrame, applied to buttons.
  /// </summary>
  public void InvalidateButton(TextButton item, bool fullRefresh)
  {
    bool found = false;

    if (this.buttons == null ||
      this.buttons.Length == 0)
    {
      throw new LimitFault();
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
      throw new LimitFault();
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
        this.IsControlVisible() &&
        this.Parent != null &&
        (this.Parent as IHostContainer).GetSuspendCount() == 0)
        {
          if (item.GetLocation().X +
          item.GetWidth() > 0)
          {
            if (item.GetLocation().X <
            this.GetWidth())
            {
              if (fullRefresh)
              {
                this.Invalidate();
              }
              else
              {
                this.Invalidate(new System.Drawing.Rectangle(
                item.GetLocation().X, item.GetLocation().Y,
                item.GetWidth(), item.GetHeight()));
              }
            }
          }
        }
    }
  }

  /// <summary>
  /// Suspends are nested. Only the first one suspends Windows Forms layout, but every call is
  /// passed on to each child, so the counts stay equal across the tree.
  /// </summary>
  public void SuspendAll()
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
        this.children[index].SuspendAll();
      }
    }
  }

  /// <summary>
  /// Unwinds one suspend. A count below zero throws. At zero, bars are arranged before layout
  /// resumes, and the panel repaints only if its parent is not suspended as well.
  /// </summary>
  public void ResumeAll()
  {
    this.suspendCount--;

    if (this.suspendCount < 0)
    {
      throw new LimitFault();
    }

    if (this.suspendCount == 0 && !this.arranging)
    {
      this.ArrangeScrollBars();
    }

    if (this.suspendCount == 0)
    {
      this.ResumeLayout(true);

      if (this.shown &&
      this.IsControlVisible() &&
        this.Parent != null &&
        (this.Parent as IHostContainer).GetSuspendCount() == 0)
      {
        this.Invalidate();
      }
    }

    if (this.children != null)
    {
      for (int index = 0;
        index < this.children.Length; index++)
      {
        this.children[index].ResumeAll();
      }
    }
  }

  public void PaintContent(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
  {
  }

  /// <summary>
  /// Records a child in the general list, in the key-handler list when it handles keys, and in
  /// exactly one typed list. Only a plain control that matches no typed list joins Controls.
  /// </summary>
  public void AddChild(IHostContainer child)
  {
    CanvasShape[] previousShapes = null;

    TextButton[] previousButtons = null;

    IHostContainer[] previousChildren = null;

    IKeyHandler[] previousKeyHandlers = null;

    IRenderable[] previousRenderables = null;

    CanvasIcon[] previousIcons = null;

    CanvasImage[] previousImages = null;

    int difference = 0;

    int pinnedOffset = 0;

    if (child == null)
    {
      throw new IndexFault();
    }

    // Children may be added only between construction and EndInit.
    if (!this.initializing)
    {
      throw new LimitFault();
    }

    // Each array grows by one copy per add. Order of addition is the order of hit-testing and
    // painting.
    if (this.children == null)
    {
      this.children = new IHostContainer[1];

      this.children[0] = child;
    }
    else
    {
      previousChildren = this.children;

      this.children = new IHostContainer[previousChildren.Length + 1];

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



    // An initializing pinnable child holds one suspend of its own, so it is expected one level
    // above this panel.
    if (child is IPinnable && (child as IPinnable).IsInitializing())
    {
      pinnedOffset = 1;
    }



    // A child behind on suspends is raised to match, so later ResumeAll calls that walk the
    // children stay balanced. A child ahead of this panel is rejected.
    if (this.suspendCount + pinnedOffset != child.GetSuspendCount())
    {
      difference =
        this.suspendCount + pinnedOffset - child.GetSuspendCount();

      if (difference > 0)
      {
        for (int index = 0;
          index < difference; index++)
        {
          child.SuspendAll();
        }
      }
      else
      {
        throw new LimitFault();
      }
    }

    // The cursor lock is matched the same way, so a child added while a wait cursor is active also
    // shows it.
    if (this.cursorLockDepth != child.GetCursorLockDepth())
    {
      difference = this.cursorLockDepth - child.GetCursorLockDepth();

      if (difference > 0)
      {
        for (int index = 0;
          index < difference; index++)
        {
          child.LockCursor();
        }
      }
      else
      {
        throw new LimitFault();
      }
    }


    if (child is CanvasShape)
    {
      if (this.shapes == null)
      {
        this.shapes = new CanvasShape[1];

        this.shapes[0] = child as CanvasShape;
      }
      else
      {
        previousShapes = this.shapes;

        this.shapes = new CanvasShape[
          previousShapes.Length + 1];

        for (int index = 0;
          index < previousShapes.Length; index++)
        {
          this.shapes[index] = previousShapes[index];
        }

        previousShapes = null;

        this.shapes[this.shapes.Length - 1] =
          child as CanvasShape;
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
    else if (child is IRenderable)
    {
      if (this.renderables == null)
      {
        this.renderables = new IRenderable[1];

        this.renderables[0] = child as IRenderable;
      }
      else
      {
        previousRenderables = this.renderables;

        this.renderables = new IRenderable[
          previousRenderables.Length + 1];

        for (int index = 0;
          index < previousRenderables.Length; index++)
        {
          this.renderables[index] = previousRenderables[index];
        }

        previousRenderables = null;

        this.renderables[this.renderables.Length - 1] =
          child as IRenderable;
      }
    }
    else if (child is CanvasIcon)
    {
      if (this.icons == null)
      {
        this.icons = new CanvasIcon[1];

        this.icons[0] = child as CanvasIcon;
      }
      else
      {
        previousIcons = this.icons;

        this.icons = new CanvasIcon[
          previousIcons.Length + 1];

        for (int index = 0;
          index < previousIcons.Length; index++)
        {
          this.icons[index] = previousIcons[index];
        }

        previousIcons = null;

        this.icons[this.icons.Length - 1] =
          child as CanvasIcon;
      }
    }
    else if (child is CanvasImage)
    {
      if (this.images == null)
      {
        this.images = new CanvasImage[1];

        this.images[0] = child as CanvasImage;
      }
      else
      {
        previousImages = this.images;

        this.images = new CanvasImage[
          previousImages.Length + 1];

        for (int index = 0;
          index < previousImages.Length; index++)
        {
          this.images[index] = previousImages[index];
        }

        previousImages = null;

        this.images[this.images.Length - 1] =
          child as CanvasImage;
      }
    }
    else if (child is System.Windows.Forms.Control)
    {
      this.Controls.Add(child as System.Windows.Forms.Control);
    }
    else
    {
      throw new LimitFault();
    }
  }

  /// <summary>
  /// Draws the background tile first, then renderables, shapes, buttons, icons and images, so later
  /// groups draw over earlier ones. Nothing is drawn while suspended.
  /// </summary>
  protected sealed override void
      OnPaint(System.Windows.Forms.PaintEventArgs e)
  {
    if (this.suspendCount == 0 &&
      this.shown &&
      this.IsControlVisible())
    {
      if (this.backgroundTile != null)
      {
        TileCache.TileRectangle(
            e.Graphics,
            e.ClipRectangle,
            this.backgroundTile ,
       0, 0, this.GetWidth(), this.GetHeight());
      }


      if (this.renderables != null)
      {
        for (int index = 0;
          index < this.renderables.Length; index++)
        {
          this.renderables[index].PaintContent(e.Graphics, e.ClipRectangle);
        }
      }



      if (this.shapes != null)
      {
        for (int index = 0;
          index < this.shapes.Length; index++)
        {
          this.shapes[index].PaintContent(e.Graphics, e.ClipRectangle);
        }
      }



      if (this.buttons != null)
      {
        for (int index = 0;
          index < this.buttons.Length; index++)
        {
          this.buttons[index].Paint(e.Graphics, e.ClipRectangle);
        }
      }



      if (this.icons != null)
      {
        for (int index = 0;
          index < this.icons.Length; index++)
        {
          this.icons[index].PaintContent(e.Graphics, e.ClipRectangle);
        }
      }



      if (this.images != null)
      {
        for (int index = 0;
          index < this.images.Length; index++)
        {
          this.images[index].PaintContent(e.Graphics, e.ClipRectangle);
        }
      }
    }
  }

  /// <summary>
  /// Left empty because OnPaint fills the whole background from the tile. With AllPaintingInWmPaint
  /// and double buffering, this avoids a second erase.
  /// </summary>
  protected sealed override void
      OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
  {
  }

  /// <summary>
  /// The old tile goes back to the cache before a new one is taken, so each colour change keeps
  /// exactly one tile.
  /// </summary>
  public void SetBackgroundColor(System.Drawing.Color color)
  {
    if (this.BackColor != color)
    {
      this.BackColor = color;

      TileCache.ReleaseSolidTile(this.backgroundTile);

      this.backgroundTile = TileCache.GetSolidTile(color);

      if (this.suspendCount == 0 &&
        this.shown &&
        this.IsControlVisible())
      {
        this.Invalidate();
      }
    }
  }

  public int GetSuspendCount()
  {
    return this.suspendCount;
  }

  public bool IsSelectable()
  {
    return true;
  }

  public bool IsHoverable()
  {
    return true;
  }

  /// <summary>
  /// Button shortcuts take priority over other key handlers. The first handler that returns true
  /// stops the search.
  /// </summary>
  public bool HandleKey(System.Windows.Forms.Keys key)
  {
    if (this.buttons != null)
    {
      for (int index = 0;
        index < this.buttons.Length; index++)
      {
        if (this.buttons[index].ProcessShortcut(key))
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
        if (this.keyHandlers[index].HandleKey(key))
        {
          return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// Cursor locks nest. The first lock saves the cursor in use and swaps in the blank cursor, and
  /// every lock is passed on to the children.
  /// </summary>
  public void LockCursor()
  {
    this.cursorLockDepth++;

    if (this.cursorLockDepth == 1)
    {
      this.savedCursor = this.currentCursor;

      this.currentCursor = ProgramHost.BlankCursor;

      // Sends WM_SETCURSOR to itself so WndProc applies the new cursor straight away rather than
      // on the next mouse move.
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
        this.children[index].LockCursor();
      }
    }
  }

  /// <summary>
  /// Children are unlocked before this panel restores its own cursor. A count below zero throws.
  /// </summary>
  public void UnlockCursor()
  {
    this.cursorLockDepth--;

    if (this.cursorLockDepth < 0)
    {
      throw new LimitFault();
    }

    if (this.children != null)
    {
      for (int index = 0;
        index < this.children.Length; index++)
      {
        this.children[index].UnlockCursor();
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
  /// While locked, this reports the cursor that will come back, not the blank one.
  /// </summary>
  public System.Windows.Forms.Cursor GetCursor()
  {
    if (this.currentCursor == ProgramHost.BlankCursor)
    {
      return this.savedCursor;
    }
    else
    {
      return this.currentCursor;
    }
  }

  /// <summary>
  /// During a lock the new cursor is only stored, and it appears when the lock ends. The blank
  /// cursor is reserved for locking and is rejected here.
  /// </summary>
  public void SetCursor(System.Windows.Forms.Cursor cursor)
  {
    if (cursor == null)
    {
      throw new IndexFault();
    }

    if (cursor == ProgramHost.BlankCursor)
    {
      throw new IndexFault();
    }

    if (this.currentCursor == ProgramHost.BlankCursor)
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

  public int GetCursorLockDepth()
  {
    return this.cursorLockDepth;
  }

  /// <summary>
  /// On WM_SETCURSOR, the tracked cursor is copied to the Control.Cursor property before default
  /// handling, which then shows it.
  /// </summary>
  protected sealed override void WndProc(ref System.Windows.Forms.Message message)
  {
    int messageId = message.Msg;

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

  private IHostContainer lastClicked;

  private int cursorLockDepth;

  private CanvasIcon[] icons;

  private CanvasShape[] shapes;

  private TextButton[] buttons;

  private IRenderable[] renderables;

  private IHostContainer[] children;

  private IKeyHandler[] keyHandlers;

  private CanvasImage[] images;

  private bool secondOption;

  private int contentWidth;

  private int contentHeight;

  private int suspendCount;

  private int updateDepth;

  private bool arranging;

  private int extraWidth;

  private int extraHeight;

  private SyncScrollBar verticalBar;

  private SyncedScrollBar horizontalBar;

  private PanelContainer cornerPanel;

  private Surface backgroundTile;

  private static SpinLock registryLock;

  private static CanvasPanel[] registry;

  /// <summary>
  /// The static table starts with 1024 empty slots and grows by 1024 at a time in Register.
  /// </summary>
  static CanvasPanel()
  {
    registryLock = new SpinLock();

    registry = new CanvasPanel[1024];

    for (int index = 0;
      index < CanvasPanel.registry.Length; index++)
    {
      CanvasPanel.registry[index] = null;
    }
  }
}
