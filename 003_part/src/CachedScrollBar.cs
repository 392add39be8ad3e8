/*
 * A vertical scroll bar that keeps its own position in logicalValue and treats the control's Value
 * as a display pushed back to it, except on the Mono runtime, where Value is adopted instead.
 * OnScroll turns each arrow, page, home/end and thumb event into an EndScroll or ThumbTrack whose
 * target comes from minorStep, majorStep and Maximum, and OnValueChanged resyncs the two values
 * afterwards. Which branch runs is steered by the flags tracking, trackHandled, internalScroll,
 * mouseDown and captureFree, which those handlers, ScrollTo and WndProc set and clear. With
 * notifyPanel, committed moves are bracketed by CountPopupEntry on the owning CollapsiblePanel and
 * TitledStackPanel.ActivateSection. Show/Arrange and Update/Repaint are nesting counters around
 * layout suspension and a wait cursor, and each constructed bar is added to a shared static
 * registry.
 */
using System.Windows.Forms;
internal sealed class CachedScrollBar : System.Windows.Forms.VScrollBar, IControlElement {
  /// <summary>
  /// Only reachable through Create, which attaches the new bar to a parent. All setup runs inside
  /// one Show/Arrange pair, so width, range and enabled state are applied with layout suspended;
  /// the Arrange at the end brings layoutDepth back to zero and resumes layout.
  /// </summary>
  private CachedScrollBar(bool trackPanel, bool focusParent, bool notifyPanel) : base() {
    Show();
    this.trackPanel = trackPanel;
    this.focusParent = focusParent;
    // notifyPanel is forced off without trackPanel, because the panel calls it enables go through
    // owningPanel, which is only looked up when trackPanel is set.
    if (!this.trackPanel) {
      this.notifyPanel = false;
    }
    else {
      this.notifyPanel = notifyPanel;
    }
    SetLeft(AppEnvironment.VerticalScrollWidth);
    // The range starts at 0..0, so there is nothing to scroll until SetMaximum. Arrow and page
    // steps come from minorStep and majorStep; LargeChange is read by OnScroll only as the size of
    // the zones near 0 and Maximum.
    base.Maximum = 0;
    base.Minimum = 0;
    base.Value = 0;
    base.SmallChange = 1;
    base.LargeChange = 1;
    // interactive starts true, so this EndDrag takes effect and leaves the bar disabled until
    // SetMaximum gives it a nonzero range.
    EndDrag();
    Arrange();
    Register(this);
  }
  /// <summary>
  /// Defaults: track the owning panel, give focus back to the parent, no panel notifications.
  /// </summary>
  internal static CachedScrollBar Create(IControlElement parent) {
    return Create(parent, true, true, false);
  }
  internal static CachedScrollBar Create(IControlElement parent, bool trackPanel) {
    return Create(parent, trackPanel, true, false);
  }
  internal static CachedScrollBar Create(IControlElement parent, bool trackPanel, bool focusParent) {
    return Create(parent, trackPanel, focusParent, false);
  }
  /// <summary>
  /// A null parent throws before anything is built, so no bar is registered for it. The parent does
  /// the attaching through its own SetParent.
  /// </summary>
  internal static CachedScrollBar Create(IControlElement parent, bool trackPanel, bool focusParent, bool notifyPanel) {
    CachedScrollBar bar = null;
    if (parent == null)
      throw new InvalidArgumentException();
    bar = new CachedScrollBar(trackPanel, focusParent, notifyPanel);
    parent.SetParent(bar);
    return bar;
  }
  /// <summary>
  /// Adds bar to the static instances table under registryLock, spinning on TryEnter until it hands
  /// back a nonzero token. The first empty slot is reused; when none is free the table grows by
  /// 1024, e.g. a full 1024-slot table becomes 2048 slots with the new bar at index 1024.
  /// </summary>
  private static void Register(CachedScrollBar bar) {
    int token = 0;
    CachedScrollBar[] previous = null;
    if (bar == null)
      throw new InvalidArgumentException();
    try {
      do {
        registryLock.TryEnter(ref token);
      }
      while(token == 0);
      // Registering the same bar twice throws InvalidStateException, which the catch below
      // swallows, so a repeated call leaves the table unchanged.
      for (int i = 0; i < instances.Length; i++) {
        if (instances[i] == bar)
          throw new InvalidStateException();
      }
      for (int i = 0; i < instances.Length; i++) {
        if (instances[i] == null) {
          instances[i] = bar;
          // The lock is released on every way out: here, after growth, or in the catch once a
          // token was obtained.
          registryLock.Exit(token);
          return;
        }
      }
      previous = instances;
      instances = new CachedScrollBar[previous.Length + 1024];
      for (int i = 0; i < previous.Length; i++) {
        instances[i] = previous[i];
        // Old slots are nulled so the discarded array keeps no references to bars.
        previous[i] = null;
      }
      instances[previous.Length] = bar;
      for (int i = previous.Length + 1; i < instances.Length; i++) {
        instances[i] = null;
      }
      previous = null;
      registryLock.Exit(token);
    }
    catch (System.Exception) {
      if (token != 0) {
        registryLock.Exit(token);
      }
    }
  }
  public new System.Drawing.Point Location() {
    return base.Location;
  }
  public System.Drawing.Size ElementSize() {
    return base.Size;
  }
  public void SetLocation(System.Drawing.Point location) {
    base.Location = location;
  }
  /// <summary>
  /// Acts only when the size differs; both dimensions are set inside one Show/Arrange pair so
  /// layout resumes once. OnSizeChanged puts any width other than
  /// AppEnvironment.VerticalScrollWidth back, so in effect only the height sticks.
  /// </summary>
  public void SetSize(System.Drawing.Size size) {
    if (size.Width != Width() || size.Height != Height()) {
      Show();
      SetLeft(size.Width);
      SetTop(size.Height);
      Arrange();
    }
  }
  /// <summary>
  /// Sets Width; values below 1 throw.
  /// </summary>
  public void SetLeft(int width) {
    if (width < 1)
      throw new InvalidArgumentException();
    base.Width = width;
  }
  /// <summary>
  /// Sets Height; values below 1 throw.
  /// </summary>
  public void SetTop(int height) {
    if (height < 1)
      throw new InvalidArgumentException();
    base.Height = height;
  }
  public new int Width() {
    return base.Width;
  }
  public new int Height() {
    return base.Height;
  }
  /// <summary>
  /// Reports the shown flag that Deactivate and Reset keep in step with Visible, not any mouse
  /// state; IsPressed2 reports the mouse.
  /// </summary>
  public bool IsPressed() {
    return shown;
  }
  /// <summary>
  /// shown controls Visible and is what IsPressed reports. Deactivate and Reset do nothing when the
  /// state is already set.
  /// </summary>
  public void Deactivate() {
    if (!shown) {
      shown = true;
      base.Visible = true;
    }
  }
  public void Reset() {
    if (shown) {
      shown = false;
      base.Visible = false;
    }
  }
  /// <summary>
  /// Flips visibility: hides a shown bar, shows a hidden one.
  /// </summary>
  public void Activate() {
    if (!shown) {
      Deactivate();
    }
    else {
      Reset();
    }
  }
  /// <summary>
  /// true shows the bar, false hides it; Enabled is not touched.
  /// </summary>
  public void SetEnabled(bool value) {
    if (value) {
      Deactivate();
    }
    else {
      Reset();
    }
  }
  public bool IsEnabled() {
    return base.Enabled;
  }
  /// <summary>
  /// Reads Visible directly, so it can disagree with IsPressed if Visible is changed without going
  /// through Deactivate or Reset.
  /// </summary>
  public bool IsActive() {
    return base.Visible;
  }
  /// <summary>
  /// interactive mirrors Enabled the way shown mirrors Visible: BeginDrag enables, EndDrag
  /// disables, and each does nothing when already in that state.
  /// </summary>
  public bool IsDragging() {
    return interactive;
  }
  public void BeginDrag() {
    if (!interactive) {
      interactive = true;
      base.Enabled = true;
    }
  }
  public void EndDrag() {
    if (interactive) {
      interactive = false;
      base.Enabled = false;
    }
  }
  /// <summary>
  /// Flips the enabled state.
  /// </summary>
  public void Collapse() {
    if (!interactive) {
      BeginDrag();
    }
    else {
      EndDrag();
    }
  }
  /// <summary>
  /// true enables the bar, false disables it; visibility is not touched.
  /// </summary>
  public void SetVisible(bool value) {
    if (value) {
      BeginDrag();
    }
    else {
      EndDrag();
    }
  }
  /// <summary>
  /// Pins the width: after the base handler runs, any width other than
  /// AppEnvironment.VerticalScrollWidth is set back, which raises this handler once more with the
  /// pinned width, where the check passes.
  /// </summary>
  protected sealed override void OnSizeChanged(System.EventArgs e) {
    base.OnSizeChanged(e);
    if (Width() != AppEnvironment.VerticalScrollWidth) {
      SetLeft(AppEnvironment.VerticalScrollWidth);
    }
  }
  /// <summary>
  /// True from a left-button press seen in WndProc until a ThumbPosition or a committing EndScroll
  /// clears it.
  /// </summary>
  internal bool IsPressed2() {
    return mouseDown;
  }
  internal int GetMinorStep() {
    return minorStep;
  }
  internal int GetMajorStep() {
    return majorStep;
  }
  /// <summary>
  /// Step for arrow moves in OnScroll; 0 is accepted, negatives throw.
  /// </summary>
  internal void SetMinorStep(int step) {
    if (step < 0)
      throw new InvalidArgumentException();
    minorStep = step;
  }
  /// <summary>
  /// Step for page moves in OnScroll, under the same range rule.
  /// </summary>
  internal void SetMajorStep(int step) {
    if (step < 0)
      throw new InvalidArgumentException();
    majorStep = step;
  }
  internal int GetMaximum() {
    if (base.Maximum < 0)
      throw new InvalidStateException();
    return base.Maximum;
  }
  /// <summary>
  /// Sets the range to 0..maximum and keeps position, enabled state and, with autoHide, visibility
  /// consistent with it. A zero maximum moves the position to 0, disables the bar and, with
  /// autoHide, hides it if it had a range before; a new nonzero maximum enables the bar and, with
  /// autoHide, shows it when coming from 0. Setting the same nonzero maximum again changes nothing.
  /// </summary>
  internal void SetMaximum(int maximum, bool autoHide) {
    int oldMaximum = 0;
    if (maximum < 0)
      throw new InvalidArgumentException();
    oldMaximum = base.Maximum;
    if (maximum == 0) {
      // The move to 0 goes through ScrollTo before Maximum shrinks, so logicalValue follows the
      // change and not just the control's Value.
      if (logicalValue != 0) {
        ScrollTo(0);
      }
      base.Maximum = 0;
      EndDrag();
      if (autoHide && oldMaximum != 0) {
        Reset();
      }
    }
    else if (maximum != oldMaximum) {
      if (maximum != 0) {
        // Shrinking below the current position first scrolls to the new maximum while the old,
        // larger Maximum is still set, so ScrollTo's clamp does not cut the move short. Example:
        // Maximum 100, position 80, SetMaximum(50, …) scrolls to 50, then sets Maximum to 50.
        if (maximum < oldMaximum && logicalValue > maximum) {
          ScrollTo(maximum);
        }
        base.Maximum = maximum;
        BeginDrag();
        if (autoHide && oldMaximum == 0) {
          Deactivate();
        }
      }
      else {
        if (logicalValue != 0) {
          ScrollTo(0);
        }
        base.Maximum = 0;
        EndDrag();
        if (autoHide && oldMaximum != 0) {
          Reset();
        }
      }
    }
  }
  /// <summary>
  /// Reconciles Value with logicalValue after any Value change. Outside Mono logicalValue wins and
  /// is written back into Value; on Mono Value wins and is copied into logicalValue. During a drag
  /// not yet handled by a ThumbTrack, a differing Value is instead passed to ScrollTo, which feeds
  /// it to OnScroll as a ThumbTrack. base.OnValueChanged is not called, so ValueChanged subscribers
  /// are not raised from here.
  /// </summary>
  protected sealed override void OnValueChanged(System.EventArgs e) {
    // owningPanel is looked up lazily, once the bar has a parent; OnScroll opens with the same
    // lookup.
    if (trackPanel && base.Parent != null && owningPanel == null) {
      owningPanel = CollapsiblePanel.FindOwningPanel(this);
    }
    if (!AppEnvironment.IsMonoRuntime) {
      if (!trackHandled) {
        if (!internalScroll) {
          if (logicalValue != base.Value) {
            if (tracking) {
              ScrollTo(base.Value);
            }
            else {
              if (notifyPanel) {
                // The panel calls wrap the write-back only when the mouse is up and capture has
                // been released; during a press the value is synced without them.
                if (captureFree && !mouseDown) {
                  if (owningPanel != null) {
                    owningPanel.CountPopupEntry();
                  }
                  // Writing Value here raises OnValueChanged again, which then finds the two
                  // values equal.
                  base.Value = logicalValue;
                  if (owningPanel != null) {
                    TitledStackPanel.ActivateSection(this);
                  }
                }
                else {
                  base.Value = logicalValue;
                }
              }
              else {
                base.Value = logicalValue;
              }
            }
          }
        }
        else if (logicalValue != base.Value) {
          if (notifyPanel) {
            if (captureFree && !mouseDown) {
              if (owningPanel != null) {
                owningPanel.CountPopupEntry();
              }
              base.Value = logicalValue;
              if (owningPanel != null) {
                TitledStackPanel.ActivateSection(this);
              }
            }
            else {
              base.Value = logicalValue;
            }
          }
          else {
            base.Value = logicalValue;
          }
        }
        else {
          // An equal pair while internalScroll is set ends the internal move.
          internalScroll = false;
        }
      }
      else if (logicalValue != base.Value) {
        if (notifyPanel) {
          if (captureFree && !mouseDown) {
            if (owningPanel != null) {
              owningPanel.CountPopupEntry();
            }
            base.Value = logicalValue;
            if (owningPanel != null) {
              TitledStackPanel.ActivateSection(this);
            }
          }
          else {
            base.Value = logicalValue;
          }
        }
        else {
          base.Value = logicalValue;
        }
      }
    }
    else {
      if (!trackHandled) {
        if (!internalScroll) {
          if (logicalValue != base.Value) {
            if (tracking) {
              ScrollTo(base.Value);
            }
            else {
              if (notifyPanel) {
                if (captureFree && !mouseDown) {
                  if (owningPanel != null) {
                    owningPanel.CountPopupEntry();
                  }
                  logicalValue = base.Value;
                  if (owningPanel != null) {
                    TitledStackPanel.ActivateSection(this);
                  }
                }
                else {
                  logicalValue = base.Value;
                }
              }
              else {
                logicalValue = base.Value;
              }
            }
          }
        }
        else if (logicalValue != base.Value) {
          if (notifyPanel) {
            if (captureFree && !mouseDown) {
              if (owningPanel != null) {
                owningPanel.CountPopupEntry();
              }
              logicalValue = base.Value;
              if (owningPanel != null) {
                TitledStackPanel.ActivateSection(this);
              }
            }
            else {
              logicalValue = base.Value;
            }
          }
          else {
            logicalValue = base.Value;
          }
        }
        else {
          internalScroll = false;
        }
      }
      else if (logicalValue != base.Value) {
        if (notifyPanel) {
          if (captureFree && !mouseDown) {
            if (owningPanel != null) {
              owningPanel.CountPopupEntry();
            }
            logicalValue = base.Value;
            if (owningPanel != null) {
              TitledStackPanel.ActivateSection(this);
            }
          }
          else {
            logicalValue = base.Value;
          }
        }
        else {
          logicalValue = base.Value;
        }
      }
    }
  }
  protected sealed override void OnDoubleClick(System.EventArgs e) {
    base.OnDoubleClick(e);
  }
  /// <summary>
  /// Translates each scroll event into a final move with a target computed here and re-dispatches
  /// it to itself as EndScroll, or as ThumbTrack/ThumbPosition for thumb drags. Only the ThumbTrack
  /// and EndScroll commit paths call base.OnScroll, so Scroll subscribers see the translated
  /// events, not the raw ones. Arrow and page steps are measured from logicalValue, not from the
  /// control's Value.
  /// </summary>
  protected sealed override void OnScroll(ScrollEventArgs e) {
    ScrollEventArgs args;
    int minor = 0;
    int major = 0;
    int page = 0;
    if (trackPanel && base.Parent != null && owningPanel == null) {
      owningPanel = CollapsiblePanel.FindOwningPanel(this);
    }
    // The event right after a handled ThumbTrack lands here whatever its type: it clears
    // trackHandled and, if Value has drifted from logicalValue, scrolls back to it; once neither
    // flag is set again, focus goes back to the parent.
    if (trackHandled) {
      trackHandled = false;
      if (base.Value != logicalValue) {
        ScrollTo(logicalValue);
      }
      if (!trackHandled && !tracking) {
        HandleFocus(true);
      }
    }
    else {
      minor = minorStep;
      major = majorStep;
      page = base.LargeChange;
      // Example: logicalValue 50, majorStep 10, Windows reports NewValue 49 (one LargeChange of
      // 1): the gap 1 is under 10 and not negative and 50 > 10, so the bar ends at 40.
      if (e.Type == ScrollEventType.LargeDecrement) {
        // Each arrow, page, home or end event first lets the owning panel route activation.
        HandleFocus(false);
        // A gap of exactly majorStep already matches the bar's own step, so NewValue is used as it
        // is.
        if (logicalValue - e.NewValue == major) {
          args = new ScrollEventArgs(
          ScrollEventType.EndScroll,
          e.OldValue,
          e.NewValue,
          ScrollOrientation.VerticalScroll);
          OnScroll(args);
        }
        else if (logicalValue - e.NewValue < major) {
          if (logicalValue - e.NewValue >= 0) {
            if (logicalValue <= major) {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              0,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
            else {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              logicalValue - major,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
          }
          else {
            // A negative gap means Windows reported a value above logicalValue; unless the
            // position is within one majorStep of 0, the event is re-dispatched as LargeIncrement
            // with the same NewValue, where each case ends in an EndScroll.
            if (logicalValue <= major) {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              0,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
            else {
              args = new ScrollEventArgs(
              ScrollEventType.LargeIncrement,
              e.OldValue,
              e.NewValue,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
          }
        }
        else {
          // A gap larger than majorStep is cut back to one majorStep below logicalValue.
          args = new ScrollEventArgs(
          ScrollEventType.EndScroll,
          e.OldValue,
          logicalValue - major,
          ScrollOrientation.VerticalScroll);
          OnScroll(args);
        }
      }
      else if (e.Type == ScrollEventType.LargeIncrement) {
        HandleFocus(false);
        if (e.NewValue - logicalValue == major) {
          args = new ScrollEventArgs(
          ScrollEventType.EndScroll,
          e.OldValue,
          e.NewValue,
          ScrollOrientation.VerticalScroll);
          OnScroll(args);
        }
        else if (e.NewValue - logicalValue < major) {
          if (e.NewValue - logicalValue >= 0) {
            if (logicalValue + major >= base.Maximum) {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              base.Maximum,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
            else {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              logicalValue + major,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
          }
          else {
            if (logicalValue >= base.Maximum - major) {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              base.Maximum,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
            else {
              args = new ScrollEventArgs(
              ScrollEventType.LargeDecrement,
              e.OldValue,
              e.NewValue,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
          }
        }
        else {
          args = new ScrollEventArgs(
          ScrollEventType.EndScroll,
          e.OldValue,
          logicalValue + major,
          ScrollOrientation.VerticalScroll);
          OnScroll(args);
        }
      }
      else if (e.Type == ScrollEventType.SmallDecrement) {
        HandleFocus(false);
        if (logicalValue - e.NewValue == minor) {
          args = new ScrollEventArgs(
          ScrollEventType.EndScroll,
          e.OldValue,
          e.NewValue,
          ScrollOrientation.VerticalScroll);
          OnScroll(args);
        }
        else if (logicalValue - e.NewValue < minor) {
          if (logicalValue - e.NewValue >= 0) {
            if (logicalValue <= minor) {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              0,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
            else {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              logicalValue - minor,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
          }
          else {
            if (logicalValue < page) {
              if (logicalValue < minor) {
                args = new ScrollEventArgs(
                ScrollEventType.EndScroll,
                e.OldValue,
                0,
                ScrollOrientation.VerticalScroll);
                OnScroll(args);
              }
              else {
                args = new ScrollEventArgs(
                ScrollEventType.EndScroll,
                e.OldValue,
                logicalValue - minor,
                ScrollOrientation.VerticalScroll);
                OnScroll(args);
              }
            }
            else {
              args = new ScrollEventArgs(
              ScrollEventType.SmallIncrement,
              e.OldValue,
              e.NewValue,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
          }
        }
        else {
          args = new ScrollEventArgs(
          ScrollEventType.EndScroll,
          e.OldValue,
          logicalValue - minor,
          ScrollOrientation.VerticalScroll);
          OnScroll(args);
        }
      }
      else if (e.Type == ScrollEventType.SmallIncrement) {
        HandleFocus(false);
        if (e.NewValue - logicalValue == minor) {
          args = new ScrollEventArgs(
          ScrollEventType.EndScroll,
          e.OldValue,
          e.NewValue,
          ScrollOrientation.VerticalScroll);
          OnScroll(args);
        }
        else if (e.NewValue - logicalValue < minor) {
          if (e.NewValue - logicalValue >= 0) {
            if (logicalValue + minor >= base.Maximum) {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              base.Maximum,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
            else {
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              logicalValue + minor,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
          }
          else {
            if (logicalValue >= base.Maximum - page) {
              if (logicalValue + minor >= base.Maximum) {
                args = new ScrollEventArgs(
                ScrollEventType.EndScroll,
                e.OldValue,
                base.Maximum,
                ScrollOrientation.VerticalScroll);
                OnScroll(args);
              }
              else {
                args = new ScrollEventArgs(
                ScrollEventType.EndScroll,
                e.OldValue,
                logicalValue + minor,
                ScrollOrientation.VerticalScroll);
                OnScroll(args);
              }
            }
            else {
              args = new ScrollEventArgs(
              ScrollEventType.SmallDecrement,
              e.OldValue,
              e.NewValue,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
            }
          }
        }
        else {
          args = new ScrollEventArgs(
          ScrollEventType.EndScroll,
          e.OldValue,
          logicalValue + minor,
          ScrollOrientation.VerticalScroll);
          OnScroll(args);
        }
      }
      else if (e.Type == ScrollEventType.First) {
        HandleFocus(false);
        args = new ScrollEventArgs(
        ScrollEventType.EndScroll,
        e.OldValue,
        0,
        ScrollOrientation.VerticalScroll);
        OnScroll(args);
      }
      else if (e.Type == ScrollEventType.Last) {
        HandleFocus(false);
        args = new ScrollEventArgs(
        ScrollEventType.EndScroll,
        e.OldValue,
        base.Maximum,
        ScrollOrientation.VerticalScroll);
        OnScroll(args);
      }
      else if (e.Type == ScrollEventType.ThumbPosition) {
        tracking = false;
        mouseDown = false;
        args = new ScrollEventArgs(
        ScrollEventType.EndScroll,
        e.OldValue,
        e.NewValue,
        ScrollOrientation.VerticalScroll);
        if (notifyPanel) {
          if (owningPanel != null) {
            owningPanel.CountPopupEntry();
          }
          OnScroll(args);
          if (owningPanel != null) {
            TitledStackPanel.ActivateSection(this);
          }
        }
        else {
          OnScroll(args);
        }
      }
      else if (e.Type == ScrollEventType.ThumbTrack) {
        if (!AppEnvironment.IsMonoRuntime) {
          if (!tracking) {
            tracking = true;
            // Panel activation is routed once per drag, on its first ThumbTrack.
            HandleFocus(false);
          }
          logicalValue = e.NewValue;
          base.OnScroll(e);
          lastValue = logicalValue;
          trackHandled = true;
          if (base.Value != logicalValue) {
            base.Value = logicalValue;
          }
        }
        else {
          if (!tracking) {
            tracking = true;
            HandleFocus(false);
          }
          logicalValue = e.NewValue;
          base.OnScroll(e);
          lastValue = logicalValue;
          trackHandled = true;
          if (base.Value != logicalValue) {
            // On Mono a disagreeing Value is adopted rather than overwritten.
            logicalValue = base.Value;
          }
        }
      }
      else {
        // The only remaining type is EndScroll. internalScroll marks one issued by this class
        // (from ScrollTo or a re-dispatch); those are committed here.
        if (internalScroll) {
          if (tracking) {
            // Still dragging: finish through ThumbPosition, which clears tracking and mouseDown
            // and comes back here as EndScroll, then hand focus back.
            args = new ScrollEventArgs(
            ScrollEventType.ThumbPosition,
            e.OldValue,
            e.NewValue,
            ScrollOrientation.VerticalScroll);
            OnScroll(args);
            HandleFocus(true);
          }
          else {
            // Commit: logicalValue and lastValue take the target.
            logicalValue = e.NewValue;
            lastValue = logicalValue;
            // After a press whose capture has been released, the press is cleared, Value is set,
            // and the event is re-dispatched with mouseDown now off.
            if (captureFree && mouseDown) {
              mouseDown = false;
              base.Value = logicalValue;
              if (notifyPanel) {
                if (owningPanel != null) {
                  owningPanel.CountPopupEntry();
                }
                OnScroll(e);
                if (owningPanel != null) {
                  TitledStackPanel.ActivateSection(this);
                }
              }
              else {
                OnScroll(e);
              }
            }
            else if (base.Value != logicalValue) {
              base.Value = logicalValue;
              if (owningPanel != null) {
                owningPanel.CountPopupEntry();
              }
              base.OnScroll(e);
              if (owningPanel != null) {
                TitledStackPanel.ActivateSection(this);
              }
            }
            else {
              base.OnScroll(e);
            }
            internalScroll = false;
          }
        }
        else {
          // An EndScroll from Windows. A differing target is re-dispatched with internalScroll set
          // so the branch above commits it; the flag is set again after the nested call cleared
          // it, and OnValueChanged clears it when, outside a handled ThumbTrack, it finds the
          // values equal.
          if (logicalValue != e.NewValue) {
            if (tracking) {
              args = new ScrollEventArgs(
              ScrollEventType.ThumbPosition,
              e.OldValue,
              e.NewValue,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
              HandleFocus(true);
            }
            else {
              internalScroll = true;
              args = new ScrollEventArgs(
              ScrollEventType.EndScroll,
              e.OldValue,
              e.NewValue,
              ScrollOrientation.VerticalScroll);
              OnScroll(args);
              internalScroll = true;
            }
          }
          else {
            // The target equals logicalValue. Within one LargeChange of Maximum the bar can still
            // move: when one minorStep would reach Maximum, a drag is finished at Maximum and
            // otherwise the unchanged value is committed; further out in that zone it moves by one
            // minorStep. Example: Maximum 100, LargeChange 10, minorStep 1, logicalValue 95: 95 ≥
            // 90 and 96 < 100, so it moves to 96.
            if (logicalValue >= base.Maximum - page) {
              if (logicalValue + minor >= base.Maximum) {
                if (tracking) {
                  args = new ScrollEventArgs(
                  ScrollEventType.ThumbPosition,
                  e.OldValue,
                  base.Maximum,
                  ScrollOrientation.VerticalScroll);
                  OnScroll(args);
                  HandleFocus(true);
                }
                else {
                  if (logicalValue != e.NewValue) {
                    internalScroll = true;
                    args = new ScrollEventArgs(
                    ScrollEventType.EndScroll,
                    e.OldValue,
                    base.Maximum,
                    ScrollOrientation.VerticalScroll);
                    OnScroll(args);
                    internalScroll = true;
                  }
                  else {
                    logicalValue = e.NewValue;
                    lastValue = logicalValue;
                    if (captureFree && mouseDown) {
                      mouseDown = false;
                      base.Value = logicalValue;
                      if (notifyPanel) {
                        if (owningPanel != null) {
                          owningPanel.CountPopupEntry();
                        }
                        OnScroll(e);
                        if (owningPanel != null) {
                          TitledStackPanel.ActivateSection(this);
                        }
                      }
                      else {
                        OnScroll(e);
                      }
                    }
                    else if (base.Value != logicalValue) {
                      base.Value = logicalValue;
                      if (owningPanel != null) {
                        owningPanel.CountPopupEntry();
                      }
                      base.OnScroll(e);
                      if (owningPanel != null) {
                        TitledStackPanel.ActivateSection(this);
                      }
                    }
                    else {
                      base.OnScroll(e);
                    }
                    internalScroll = false;
                  }
                }
              }
              else {
                if (tracking) {
                  args = new ScrollEventArgs(
                  ScrollEventType.ThumbPosition,
                  e.OldValue,
                  logicalValue + minor,
                  ScrollOrientation.VerticalScroll);
                  OnScroll(args);
                  HandleFocus(true);
                }
                else {
                  internalScroll = true;
                  args = new ScrollEventArgs(
                  ScrollEventType.EndScroll,
                  e.OldValue,
                  logicalValue + minor,
                  ScrollOrientation.VerticalScroll);
                  OnScroll(args);
                  internalScroll = true;
                }
              }
            }
            else {
              // Away from the end, the unchanged value is committed as it is.
              if (tracking) {
                args = new ScrollEventArgs(
                ScrollEventType.ThumbPosition,
                e.OldValue,
                e.NewValue,
                ScrollOrientation.VerticalScroll);
                OnScroll(args);
                HandleFocus(true);
              }
              else {
                logicalValue = e.NewValue;
                lastValue = logicalValue;
                if (captureFree && mouseDown) {
                  mouseDown = false;
                  base.Value = logicalValue;
                  if (notifyPanel) {
                    if (owningPanel != null) {
                      owningPanel.CountPopupEntry();
                    }
                    OnScroll(e);
                    if (owningPanel != null) {
                      TitledStackPanel.ActivateSection(this);
                    }
                  }
                  else {
                    OnScroll(e);
                  }
                }
                else if (base.Value != logicalValue) {
                  base.Value = logicalValue;
                  if (owningPanel != null) {
                    owningPanel.CountPopupEntry();
                  }
                  base.OnScroll(e);
                  if (owningPanel != null) {
                    TitledStackPanel.ActivateSection(this);
                  }
                }
                else {
                  base.OnScroll(e);
                }
                internalScroll = false;
              }
            }
          }
        }
      }
    }
  }
  /// <summary>
  /// The position this class treats as current; it can differ from Value between an event and the
  /// resync that follows it.
  /// </summary>
  internal int GetLogicalValue() {
    return logicalValue;
  }
  /// <summary>
  /// Last position committed by a ThumbTrack or an EndScroll commit.
  /// </summary>
  internal int GetLastValue() {
    return lastValue;
  }
  /// <summary>
  /// Moves the bar in code by feeding OnScroll a synthetic event, so the same commit and
  /// notification paths run as for user input. The target is clamped to 0..Maximum: -3 gives 0, 150
  /// with Maximum 100 gives 100, anything with Maximum 0 gives 0. During a drag it is sent as
  /// ThumbTrack, so the drag goes on; otherwise as EndScroll with internalScroll set, which is
  /// cleared again afterwards.
  /// </summary>
  internal void ScrollTo(int value) {
    if (tracking) {
      if (value < 0) {
        OnScroll(
        new ScrollEventArgs(
        ScrollEventType.ThumbTrack,
        logicalValue,
        0,
        ScrollOrientation.VerticalScroll));
      }
      else if (value >= base.Maximum) {
        if (base.Maximum > 0) {
          OnScroll(
          new ScrollEventArgs(
          ScrollEventType.ThumbTrack,
          logicalValue,
          base.Maximum,
          ScrollOrientation.VerticalScroll));
        }
        else {
          OnScroll(
          new ScrollEventArgs(
          ScrollEventType.ThumbTrack,
          logicalValue,
          0,
          ScrollOrientation.VerticalScroll));
        }
      }
      else {
        OnScroll(
        new ScrollEventArgs(
        ScrollEventType.ThumbTrack,
        logicalValue,
        value,
        ScrollOrientation.VerticalScroll));
      }
    }
    else {
      internalScroll = true;
      if (value < 0) {
        OnScroll(
        new ScrollEventArgs(
        ScrollEventType.EndScroll,
        logicalValue,
        0,
        ScrollOrientation.VerticalScroll));
      }
      else if (value >= base.Maximum) {
        if (base.Maximum > 0) {
          OnScroll(
          new ScrollEventArgs(
          ScrollEventType.EndScroll,
          logicalValue,
          base.Maximum,
          ScrollOrientation.VerticalScroll));
        }
        else {
          OnScroll(
          new ScrollEventArgs(
          ScrollEventType.EndScroll,
          logicalValue,
          0,
          ScrollOrientation.VerticalScroll));
        }
      }
      else {
        OnScroll(
        new ScrollEventArgs(
        ScrollEventType.EndScroll,
        logicalValue,
        value,
        ScrollOrientation.VerticalScroll));
      }
      internalScroll = false;
    }
  }
  internal void ScrollToEnd() {
    ScrollTo(base.Maximum);
  }
  internal void ScrollToStart() {
    ScrollTo(0);
  }
  /// <summary>
  /// With release false, CollapsiblePanel routes activation for this bar (only with trackPanel);
  /// with release true, the parent gets focus when focusParent is set and it is not already
  /// focused. The focusing flag stops re-entry if either call leads back here; the handled result
  /// is not read.
  /// </summary>
  private void HandleFocus(bool release) {
    bool handled = false;
    if (!focusing) {
      focusing = true;
      if (!release) {
        if (trackPanel) {
          CollapsiblePanel.RouteActivation(this, ref handled);
        }
      }
      else if (focusParent && base.Parent != null && !base.Parent.Focused) {
        base.Parent.Focus();
      }
      focusing = false;
    }
  }
  /// <summary>
  /// Nestable layout suspension: only the outermost Show suspends layout and only the matching
  /// outermost Arrange resumes it, so Show, Show, Arrange, Arrange suspends once and resumes once.
  /// Visibility is not changed.
  /// </summary>
  public new void Show() {
    layoutDepth++;
    if (layoutDepth == 1) {
      base.SuspendLayout();
    }
  }
  public void Arrange() {
    layoutDepth--;
    // More Arrange than Show calls throws.
    if (layoutDepth < 0)
      throw new InvalidStateException();
    if (layoutDepth == 0) {
      base.ResumeLayout(true);
    }
  }
  /// <summary>
  /// Draw and SetBackColor do nothing; the bar keeps the stock scroll bar look.
  /// </summary>
  public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds) {
  }
  /// <summary>
  /// Always throws: a scroll bar takes no child elements.
  /// </summary>
  public void SetParent(IControlElement child) {
    throw new InvalidStateException();
  }
  public void SetBackColor(System.Drawing.Color color) {
  }
  /// <summary>
  /// Returns the current Show/Arrange nesting depth.
  /// </summary>
  public int GetKind() {
    return layoutDepth;
  }
  public bool IsLocked() {
    return false;
  }
  public bool IsReadOnly() {
    return false;
  }
  /// <summary>
  /// Nestable wait-cursor scope: the outermost Update saves the active cursor and switches to
  /// AppEnvironment.WaitCursor, and the matching outermost Repaint restores it. Each switch sends
  /// message 32 to the bar's own window, which WndProc handles by applying activeCursor.
  /// </summary>
  public new void Update() {
    updateDepth++;
    if (updateDepth == 1) {
      savedCursor = activeCursor;
      activeCursor = AppEnvironment.WaitCursor;
      if (base.Handle != System.IntPtr.Zero) {
        NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new System.IntPtr(1));
      }
    }
  }
  public void Repaint() {
    updateDepth--;
    // More Repaint than Update calls throws.
    if (updateDepth < 0)
      throw new InvalidStateException();
    if (updateDepth == 0) {
      activeCursor = savedCursor;
      if (base.Handle != System.IntPtr.Zero) {
        NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new System.IntPtr(1));
      }
    }
  }
  /// <summary>
  /// While the wait cursor is up, reports the cursor that will come back rather than the wait
  /// cursor.
  /// </summary>
  public System.Windows.Forms.Cursor GetCursor() {
    if (activeCursor == AppEnvironment.WaitCursor) {
      return savedCursor;
    }
    else {
      return activeCursor;
    }
  }
  /// <summary>
  /// The wait cursor is reserved for Update, so it is rejected here along with null. Inside an
  /// Update scope the new cursor is only stored and takes effect at the outermost Repaint.
  /// </summary>
  public void SetCursor(System.Windows.Forms.Cursor cursor) {
    if (cursor == null)
      throw new InvalidArgumentException();
    if (cursor == AppEnvironment.WaitCursor)
      throw new InvalidArgumentException();
    if (activeCursor == AppEnvironment.WaitCursor) {
      savedCursor = cursor;
    }
    else {
      activeCursor = cursor;
      if (base.Handle != System.IntPtr.Zero) {
        NativeMethods.SendMessageSafe(base.Handle, 32, base.Handle, new System.IntPtr(1));
      }
    }
  }
  /// <summary>
  /// Returns the current Update/Repaint nesting depth.
  /// </summary>
  public int GetLayer() {
    return updateDepth;
  }
  /// <summary>
  /// Records the left-button press and capture release that OnScroll and OnValueChanged read
  /// through mouseDown and captureFree.
  /// </summary>
  protected sealed override void WndProc(ref System.Windows.Forms.Message message) {
    switch (message.Msg)
    {
      case 32: {
        // Applies activeCursor, which Update, Repaint and SetCursor change before sending this
        // message.
        if (this.Cursor != activeCursor) {
          this.Cursor = activeCursor;
        }
        base.WndProc(ref message);
        break;
      }
      case LeftButtonDown: {
        // Set before base processing, so anything it triggers already sees the press.
        captureFree = false;
        mouseDown = true;
        base.WndProc(ref message);
        break;
      }
      case CaptureChanged: {
        base.WndProc(ref message);
        // captureFree turns true only after base processing has handled the capture change.
        captureFree = true;
        break;
      }
      default: {
        base.WndProc(ref message);
        break;
      }
    }
  }
  public const int LeftButtonDown = 513;
  public const int CaptureChanged = 533;
  /// <summary>
  /// Found lazily by CollapsiblePanel.FindOwningPanel once the bar has a parent; never looked up
  /// when trackPanel is off.
  /// </summary>
  private CollapsiblePanel owningPanel;
  /// <summary>
  /// Cursor to restore at the outermost Repaint, and where SetCursor stores its cursor while the
  /// wait cursor is up.
  /// </summary>
  private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;
  /// <summary>
  /// Cursor WndProc applies on message 32.
  /// </summary>
  private System.Windows.Forms.Cursor activeCursor = System.Windows.Forms.Cursors.Default;
  private int updateDepth = 0;
  private bool trackPanel = true;
  private bool notifyPanel = false;
  /// <summary>
  /// Mirrors Visible; changed only through Deactivate and Reset.
  /// </summary>
  private bool shown = true;
  /// <summary>
  /// Mirrors Enabled; changed only through BeginDrag and EndDrag.
  /// </summary>
  private bool interactive = true;
  private bool focusParent = true;
  /// <summary>
  /// Re-entry guard for HandleFocus.
  /// </summary>
  private bool focusing = false;
  /// <summary>
  /// Set by a ThumbTrack that already updated logicalValue; the next OnScroll call consumes it.
  /// </summary>
  private bool trackHandled;
  /// <summary>
  /// Marks an EndScroll issued by this class, so OnScroll commits it instead of re-dispatching it.
  /// </summary>
  private bool internalScroll;
  private int minorStep = 1;
  private int majorStep = 1;
  private int logicalValue;
  private int lastValue;
  /// <summary>
  /// True from the first ThumbTrack of a drag until ThumbPosition.
  /// </summary>
  private bool tracking;
  private bool mouseDown;
  /// <summary>
  /// False between a left-button press and the next capture change.
  /// </summary>
  private bool captureFree = true;
  private int layoutDepth = 0;
  /// <summary>
  /// Guards instances; Register takes it by spinning on TryEnter.
  /// </summary>
  private static CriticalLock registryLock = new CriticalLock();
  /// <summary>
  /// Shared registry filled by Register; grows in blocks of 1024.
  /// </summary>
  private static CachedScrollBar[] instances = new CachedScrollBar[1024];
  /// <summary>
  /// Register treats a null slot as free.
  /// </summary>
  static CachedScrollBar() {
    for (int i = 0; i < instances.Length; i++) {
      instances[i] = null;
    }
  }
}
