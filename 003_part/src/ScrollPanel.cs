/*
 * Wraps a SyncScrollBar in a fixed-height panel that exposes an integer range
 * minOffset..maxOffset, which may be negative, by shifting it onto the bar's 0..(max - min) scale
 * and deriving the bar's track step from the span. Instances come from the CreateFull family,
 * which builds the panel and hands it to an owner's SetParent; the constructor also registers each
 * panel in a static, lock-guarded array. Two nesting counters are shared across members:
 * suspendCount, raised by Show and lowered by Arrange around layout changes and compared with
 * children's GetKind, and waitCount, raised by Update and lowered by Repaint to swap in a wait
 * cursor. Calls in each pair must balance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class ScrollPanel : Panel, IControlElement
{
		/// <summary>
		/// Starts the shared registry with 1024 empty slots; Register grows it in further blocks of
		/// 1024 when every slot is taken.
		/// </summary>
		static ScrollPanel()
		{
            registryLock = new CriticalLock();
            registry = new ScrollPanel[1024];

			for(int i = 0; i < registry.Length; i++)
			{
				registry[i] = null;
			}
		}
		
		/// <summary>
		/// Defaults used here and by the shorter overloads: an empty 0..0 range with value 0,
		/// minimum step 1, divisor 10, enabled, shown and routing clicks, right clicks ignored, bar
		/// flag set and a page multiple of 5. Each longer overload takes one more of these from the
		/// caller.
		/// </summary>
		internal static ScrollPanel Create(IControlElement owner, Point location, int width)
		{
			return CreateFull(owner, location, width, 0, 0, 1, 10, 0, true, true, true, false, true, 5);
		}
		
		internal static ScrollPanel CreateRanged(IControlElement owner, Point location, int width, int minimum, int maximum, int minimumStep, int stepDivisor, int value)
		{
			return CreateFull(owner, location, width, minimum, maximum, minimumStep, stepDivisor, value, true, true, true, false, true, 5);
		}
		
		internal static ScrollPanel CreateWithAdd(IControlElement owner, Point location, int width, int minimum, int maximum, int minimumStep, int stepDivisor, int value, bool enabled)
		{
			return CreateFull(owner, location, width, minimum, maximum, minimumStep, stepDivisor, value, enabled, true, true, false, true, 5);
		}
		
		internal static ScrollPanel CreateWithAnd(IControlElement owner, Point location, int width, int minimum, int maximum, int minimumStep, int stepDivisor, int value, bool enabled, bool shown)
		{
			return CreateFull(owner, location, width, minimum, maximum, minimumStep, stepDivisor, value, enabled, shown, true, false, true, 5);
		}
		
		internal static ScrollPanel CreateWithFlag(IControlElement owner, Point location, int width, int minimum, int maximum, int minimumStep, int stepDivisor, int value, bool enabled, bool shown, bool routeClicks)
		{
			return CreateFull(owner, location, width, minimum, maximum, minimumStep, stepDivisor, value, enabled, shown, routeClicks, false, true, 5);
		}
		
		internal static ScrollPanel CreateWithTwoFlags(IControlElement owner, Point location, int width, int minimum, int maximum, int minimumStep, int stepDivisor, int value, bool enabled, bool shown, bool routeClicks, bool acceptRight)
		{
			return CreateFull(owner, location, width, minimum, maximum, minimumStep, stepDivisor, value, enabled, shown, routeClicks, acceptRight, true, 5);
		}
		
		internal static ScrollPanel CreateWithThreeFlags(IControlElement owner, Point location, int width, int minimum, int maximum, int minimumStep, int stepDivisor, int value, bool enabled, bool shown, bool routeClicks, bool acceptRight, bool barFlag)
		{
			return CreateFull(owner, location, width, minimum, maximum, minimumStep, stepDivisor, value, enabled, shown, routeClicks, acceptRight, barFlag, 5);
		}
		
		/// <summary>
		/// Only the owner is checked here; every range and size rule is checked by the constructor,
		/// which throws before the owner sees anything. The finished panel is passed to
		/// owner.SetParent so the owner attaches it.
		/// </summary>
		internal static ScrollPanel CreateFull(IControlElement owner, Point location, int width, int minimum, int maximum, int minimumStep, int stepDivisor, int value, bool enabled, bool shown, bool routeClicks, bool acceptRight, bool barFlag, int pageMultiple)
		{
			ScrollPanel panel = null;

			if(owner == null)
			{
				throw new InvalidArgumentException();
			}

			panel = new ScrollPanel(location, width, minimum, maximum, minimumStep, stepDivisor, value, enabled, shown, routeClicks, acceptRight, barFlag, pageMultiple);
			
			owner.SetParent(panel);
			
			return panel;
		}
		
		/// <summary>
		/// Adds a panel to the static registry under registryLock. Token 0 means the lock is not
		/// held, so the loop spins until TryEnter hands out a nonzero token, and the catch block
		/// releases the lock only when one was obtained.
		/// </summary>
		private static void Register(ScrollPanel panel)
		{
            if (panel == null)
            {
                throw new InvalidArgumentException();
            }

            int token = 0;
            try
            {
                do
                {
                    registryLock.TryEnter(ref token);
                } while (token == 0);

                // A panel may appear once; registering the same instance again throws here.
                for (int i = 0; i < registry.Length; i++)
                {
                    if (registry[i] == panel)
                    {
                        throw new InvalidStateException();
                    }
                }

                // Reuses the first empty slot and releases the lock before returning, since this
                // path skips the code after the loops.
                for (int i = 0; i < registry.Length; i++)
                {
                    if (registry[i] == null)
                    {
                        registry[i] = panel;
                        registryLock.Exit(token);

                        return;
                    }
                }

                // Every slot is taken: the array grows by 1024, old entries are copied and
                // cleared, and the new panel goes into the first slot past the old length, e.g.
                // index 1024 when growing from 1024 to 2048.
                ScrollPanel[] previous = registry;

                registry = new ScrollPanel[previous.Length + 1024];

                for (int i = 0; i < previous.Length; i++)
                {
                    registry[i] = previous[i];
                    previous[i] = null;
                }

                registry[previous.Length] = panel;

                for (int i = previous.Length + 1; i < registry.Length; i++)
                {
                    registry[i] = null;
                }

                previous = null;
                registryLock.Exit(token);
            }
            catch (Exception)
            {
                if (token != 0)
                {
                    registryLock.Exit(token);
                }
            }
		}
		
		/// <summary>
		/// currentCursor is what WndProc applies; savedCursor keeps the caller's cursor while
		/// Update has replaced currentCursor with the wait cursor.
		/// </summary>
		private Cursor savedCursor = Cursors.Default;
		private Cursor currentCursor = Cursors.Default;
		/// <summary>
		/// True only while the constructor runs; OnControlAdded rejects any child added after it is
		/// cleared.
		/// </summary>
		private bool initializing = true;
		
		/// <summary>
		/// Nesting depth of Update calls; the wait cursor is in place while it is above zero.
		/// </summary>
		private int waitCount;
		
		/// <summary>
		/// routeActivation decides whether OnClick passes clicks to
		/// CollapsiblePanel.RouteActivation; acceptRightClick lets right-button clicks through.
		/// </summary>
		private bool routeActivation = true;
		/// <summary>
		/// shown mirrors Visible and enabledState mirrors Enabled; the setter methods compare
		/// against these fields, not the properties, so changes made directly to Visible or Enabled
		/// are not seen by them.
		/// </summary>
		private bool shown = true;
		private bool enabledState = true;
		private bool acceptRightClick;
		
		/// <summary>
		/// Nesting depth of Show calls; layout stays suspended while it is above zero, and GetKind
		/// reports it.
		/// </summary>
		private int suspendCount;
		
		/// <summary>
		/// Track step settings: the span is divided by stepDivisor, raised to at least minimumStep,
		/// then rounded up to a multiple of stepMultiple.
		/// </summary>
		private int stepMultiple = 5;
		private int stepDivisor = 10;
		private int minimumStep = 1;
		private SyncScrollBar scrollBar;		
		/// <summary>
		/// Public range bounds; the bar's maximum is set to maxOffset - minOffset so its positions
		/// start at 0.
		/// </summary>
		private int minOffset;
		
		private int maxOffset;
		private static CriticalLock registryLock;
		
		private static ScrollPanel[] registry;
		/// <summary>
		/// X and Y of -1 mark that no press is recorded; OnMouseDown stores a copy of each press
		/// and OnMouseUp restores this marker.
		/// </summary>
		private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);

        /// <summary>
        /// Checks every argument before touching the control: width at least 1, minimum &lt;= value
        /// &lt;= maximum, minimumStep not negative, stepDivisor and pageMultiple at least 1. The
        /// last two bounds keep the later divisions by stepDivisor and stepMultiple away from zero.
        /// </summary>
        internal ScrollPanel(Point location, int width, int minimum, int maximum, int minimumStep, int stepDivisor, int value, bool enabled, bool shown, bool routeClicks, bool acceptRight, bool barFlag, int pageMultiple)
        {
            if (width < 1)
            {
                throw new InvalidArgumentException();
            }

            if (minimum > maximum)
            {
                throw new InvalidArgumentException();
            }

            if (value < minimum || value > maximum)
            {
                throw new InvalidArgumentException();
            }

            if (minimumStep < 0)
            {
                throw new InvalidArgumentException();
            }

            if (stepDivisor < 1)
            {
                throw new InvalidArgumentException();
            }

            if (pageMultiple < 1)
            {
                throw new InvalidArgumentException();
            }
			
			// Raises suspendCount to 1 and suspends layout until the Arrange call below, so the
			// bar and sizes are set up without intermediate layout passes.
			this.Show();

            // OnSizeChanged restores this height whenever the panel is resized.
            this.SetTop(AppEnvironment.HorizontalScrollHeight);

            SetStyle(ControlStyles.Selectable, true);
			
			TabStop = true;
			
			this.stepMultiple = pageMultiple;
			
			this.stepDivisor = stepDivisor;
			
			this.minimumStep = minimumStep;

			minOffset = 0;
			
			maxOffset = 0;
			
			// The bar is created while suspendCount is 1 and initializing is still true, since
			// OnControlAdded refuses children once construction ends.
			scrollBar = global::SyncScrollBar.Create(this, true, true, barFlag);
			
			scrollBar.SetLocation(new Point(0, 0));
			
			// Gives the bar the panel's current width; the requested width is applied to the panel
			// later, and OnScrollBarSizeChanged keeps the two in step from the next line on.
			scrollBar.SetLeft(this.Width());
			
			scrollBar.Deactivate();

			((Control)scrollBar).SizeChanged += new EventHandler(this.OnScrollBarSizeChanged);
			
			scrollBar.SetLineStep(minimumStep);
			
			// Bounds start at 0..0, and setting the maximum before the minimum reaches any valid
			// range: for -10..-3, SetMaxOffset(-3) is below minOffset 0 and collapses both to -3,
			// then SetMinOffset(-10) widens it to a bar maximum of 7.
			SetMaxOffset(maximum);
			
			SetMinOffset(minimum);
			
			// Set after the range so the value is shifted by the final minOffset.
			SetValue(value);
			
			// BeginDrag on the bar when the range is wider than one value, EndDrag when it is a
			// single value, the same choice SetMaxOffset and SetMinOffset make.
			if(maxOffset == minOffset)
			{
				scrollBar.EndDrag();
			}
			else
			{
				scrollBar.BeginDrag();
			}

            this.SetLocation(location);

            this.SetLeft(width);
			
			// enabled goes to SetVisible, which drives Enabled through BeginDrag or EndDrag, and
			// shown goes to SetEnabled, which drives Visible through Deactivate or Reset.
			this.SetVisible(enabled);
			
			SetEnabled(shown);
			
			routeActivation = routeClicks;
			
			acceptRightClick = acceptRight;
			
			// Balances the Show at the top; suspendCount returns to 0 and layout resumes.
			this.Arrange();

			// Registration comes after every argument check, so a panel whose constructor throws
			// is never stored.
			Register(this);
			
			initializing = false;
        }

	public new Point Location()
	{
		return base.Location;
	}

	public Size ElementSize()
	{
		return base.Size;
	}
	public void SetLocation(Point location)
	{
		base.Location = location;
	}

	/// <summary>
	/// Resizes only when a dimension differs, inside a Show/Arrange pair so layout runs once. The
	/// height given here is replaced again by OnSizeChanged with
	/// AppEnvironment.HorizontalScrollHeight.
	/// </summary>
	public void SetSize(Size size)
	{
		if(size.Width != this.Width() || size.Height != this.Height())
		{
			this.Show();

			this.SetLeft(size.Width);

			this.SetTop(size.Height);

            this.Arrange();
		}
	}
	
	/// <summary>
	/// Sets the width; values below 1 throw.
	/// </summary>
	public void SetLeft(int value)
	{
		if(value < 1)
		{
			throw new InvalidArgumentException();
		}
		
		base.Width = value;
	}
   
	/// <summary>
	/// Sets the height; values below 1 throw.
	/// </summary>
	public void SetTop(int value)
	{
		if(value < 1)
		{
			throw new InvalidArgumentException();
		}
		
		base.Height = value;
	}
	
	public new int Width()
	{
		return base.Width;
	}

	public new int Height()
	{
		return base.Height;
	}
	
	public bool IsPressed()
	{
		return shown;
	}
	/// <summary>
	/// Makes the panel visible when the shown field says it is hidden; repeated calls do nothing.
	/// </summary>
	public void Deactivate()
	{
		if(!shown)
		{
			shown = true;
			
			Visible = true;
		}
	}
	public void Reset()
	{
		if(shown)
		{
			shown = false;
			
			Visible = false;
		}
	}
	
	/// <summary>
	/// Toggles visibility through Deactivate or Reset according to the shown field.
	/// </summary>
	public void Activate()
	{
		if(!shown)
		{
			this.Deactivate();
		}
		else
		{
			this.Reset();
		}
	}
	
	public void SetEnabled(bool value)
	{
		if(value)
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
		return Enabled;
	}

	public bool IsActive()
	{
		return Visible;
	}
	
	public bool IsDragging()
	{
		return enabledState;
	}
	
	/// <summary>
	/// Turns Enabled on when enabledState is false; EndDrag is its inverse and Collapse toggles
	/// between the two.
	/// </summary>
	public void BeginDrag()
	{
		if(!enabledState)
		{
			enabledState = true;
			Enabled = true;
		}
	}
	
	public void EndDrag()
	{
		if(enabledState)
		{
			enabledState = false;
			Enabled = false;
		}
	}

	public void Collapse()
	{
		if (!enabledState)
		{
			this.BeginDrag();
		}
		else
		{
			this.EndDrag();
		}
	}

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
	/// Changes the rounding multiple for the bar's track step and recomputes the step from the
	/// current span; an unchanged value returns early. Span 73, divisor 10 and multiple 5 give step
	/// 7, page 1, plus 1 for the remainder, times 5: a track step of 10.
	/// </summary>
	internal void SetPageSize(int value)
	{
		int step = 0;
		int page = 0;

        if (value < 1)
        {
            throw new InvalidArgumentException();
        }

        if (value == stepMultiple)
        {
            return;
        }

        stepMultiple = value;

        // All three branches compute the same span, maxOffset - minOffset, written differently by
        // the signs of the bounds.
        if (minOffset >= 0)
        {
            step = (maxOffset - minOffset) / this.stepDivisor;

            step = step < this.minimumStep ? this.minimumStep : step;

            page = step / stepMultiple;

            // Rounds up: a nonzero remainder after dividing by stepMultiple adds one more
            // multiple.
            page += step - page * stepMultiple > 0 ? 1 : 0;

            page *= stepMultiple;

            this.scrollBar.SetTrackStep(page);
        }
        else
        {
            if (maxOffset >= 0)
            {
                step = (maxOffset + -minOffset) / this.stepDivisor;

                step = step < this.minimumStep ? this.minimumStep : step;

                page = step / stepMultiple;

                page += step - page * stepMultiple > 0 ? 1 : 0;

                page *= stepMultiple;

                this.scrollBar.SetTrackStep(page);
            }
            else
            {
                // When both bounds are negative the span is maxOffset - minOffset as well, the
                // bar's raw range. For -10..-3 that is 7, as in the other two branches.
                step = (maxOffset - minOffset) / stepDivisor;

                step = step < minimumStep ? minimumStep : step;

                page = step / stepMultiple;

                page += step - page * stepMultiple > 0 ? 1 : 0;

                page *= stepMultiple;

                this.scrollBar.SetTrackStep(page);
            }
        }
    }
	
	/// <summary>
	/// Moves the upper bound and updates the bar's maximum and track step to match. A value equal
	/// to the current one only refreshes the bar's drag state, and a value below minOffset
	/// collapses the range to that single value.
	/// </summary>
	internal void SetMaxOffset(int value)
	{
		int step = 0;
		int page = 0;

        if (value >= minOffset)
        {
            if (maxOffset == value)
            {
                if (maxOffset == minOffset)
                {
                    this.scrollBar.EndDrag();
                }
                else
                {
                    this.scrollBar.BeginDrag();
                }

                return;
            }

            maxOffset = value;

            if (minOffset >= 0)
            {
                // The bar's maximum is the span: bounds 5..20 give a bar running 0..15.
                this.scrollBar.SetMaximum(maxOffset - minOffset, false);
                step = (maxOffset - minOffset) / stepDivisor;

                step = step < minimumStep ? minimumStep : step;

                page = step / stepMultiple;

                page += step - page * stepMultiple > 0 ? 1 : 0;

                page *= stepMultiple;

                this.scrollBar.SetTrackStep(page);
            }
            else
            {
                if (maxOffset >= 0)
                {
                    this.scrollBar.SetMaximum(maxOffset + -minOffset, false);
                    step = (maxOffset + -minOffset) / stepDivisor;

                    step = step < minimumStep ? minimumStep : step;

                    page = step / stepMultiple;

                    page += step - page * stepMultiple > 0 ? 1 : 0;

                    page *= stepMultiple;

                    this.scrollBar.SetTrackStep(page);
                }
                else
                {
                    // The negative-only range maps onto 0..(max - min), matching the offset
                    // that GetCurrentValue and SetValue use in the same branch. All three must
                    // change together.
                    this.scrollBar.SetMaximum(maxOffset - minOffset, false);

                    step = (maxOffset - minOffset) / stepDivisor;

                    step = step < minimumStep ? minimumStep : step;

                    page = step / stepMultiple;

                    page += step - page * stepMultiple > 0 ? 1 : 0;

                    page *= stepMultiple;

                    this.scrollBar.SetTrackStep(page);
                }
            }

            // A single-value range ends dragging on the bar; any wider range allows it again.
            if (maxOffset == minOffset)
            {
                this.scrollBar.EndDrag();
            }
            else
            {
                this.scrollBar.BeginDrag();
            }

            return;
        }

        // Both bounds take the new value, so the span is 0 and the track step falls back to
        // minimumStep rounded up, e.g. minimumStep 1 and multiple 5 give 5.
        maxOffset = value;
        minOffset = value;
        // The bar is only rewritten when it still has a nonzero maximum.
        if (this.scrollBar.GetMaximumValue() != 0)
        {
            this.scrollBar.SetMaximum(0, false);

            step = 0;

            step = step < minimumStep ? minimumStep : step;

            page = step / stepMultiple;

            page += step - page * stepMultiple > 0 ? 1 : 0;

            page *= stepMultiple;

            this.scrollBar.SetTrackStep(page);
        }

        this.scrollBar.EndDrag();
    }
	
	/// <summary>
	/// Mirror of SetMaxOffset for the lower bound: a value above maxOffset collapses the range to
	/// it, otherwise the bar's maximum and track step follow the new span.
	/// </summary>
	internal void SetMinOffset(int value)
	{
		int step = 0;
		int page = 0;

        if (value <= maxOffset)
        {
            if (minOffset == value)
            {
                if (maxOffset == minOffset)
                {
                    this.scrollBar.EndDrag();
                }
                else
                {
                    this.scrollBar.BeginDrag();
                }

                return;
            }

            // Changing minOffset changes the shift between public values and bar positions, so the
            // same bar position now reads as a different value; the bar is not moved here.
            minOffset = value;

            if (minOffset >= 0)
            {
                this.scrollBar.SetMaximum(maxOffset - minOffset, false);

                step = (maxOffset - minOffset) / stepDivisor;

                step = step < minimumStep ? minimumStep : step;

                page = step / stepMultiple;

                page += step - page * stepMultiple > 0 ? 1 : 0;

                page *= stepMultiple;

                this.scrollBar.SetTrackStep(page);
            }
            else
            {
                if (maxOffset >= 0)
                {
                    this.scrollBar.SetMaximum(maxOffset + -minOffset, false);

                    step = (maxOffset + -minOffset) / stepDivisor;

                    step = step < minimumStep ? minimumStep : step;

                    page = step / stepMultiple;

                    page += step - page * stepMultiple > 0 ? 1 : 0;

                    page *= stepMultiple;

                    this.scrollBar.SetTrackStep(page);
                }
                else
                {
                    this.scrollBar.SetMaximum(maxOffset - minOffset, false);

                    step = (maxOffset - minOffset) / stepDivisor;

                    step = step < minimumStep ? minimumStep : step;

                    page = step / stepMultiple;

                    page += step - page * stepMultiple > 0 ? 1 : 0;

                    page *= stepMultiple;

                    this.scrollBar.SetTrackStep(page);
                }
            }

            if (maxOffset == minOffset)
            {
                this.scrollBar.EndDrag();
            }
            else
            {
                this.scrollBar.BeginDrag();
            }

            return;
        }

        maxOffset = value;

        minOffset = value;

        if (this.scrollBar.GetMaximumValue() != 0)
        {
            this.scrollBar.SetMaximum(0, false);

            step = 0;

            step = step < minimumStep ? minimumStep : step;

            page = step / stepMultiple;

            page += step - page * stepMultiple > 0 ? 1 : 0;

            page *= stepMultiple;

            this.scrollBar.SetTrackStep(page);
        }
        this.scrollBar.EndDrag();
    }
	
	internal int GetMaxOffset()
	{
		return maxOffset;
	}
	internal int GetMinOffset()
	{
        return minOffset;
    }

    /// <summary>
    /// Converts the bar position back to the public range by adding minOffset; the three branches
    /// give the same sum, since subtracting -minOffset adds it. For -10..20, bar position 15 reads
    /// as 5.
    /// </summary>
    internal int GetCurrentValue()
	{
        if (minOffset >= 0)
        {
            return scrollBar.GetCurrentValue() + minOffset;
        }
        if (maxOffset >= 0)
        {
            return scrollBar.GetCurrentValue() - -minOffset;
        }

        return scrollBar.GetCurrentValue() + minOffset;
    }

	/// <summary>
	/// Clamps value into minOffset..maxOffset and moves the bar to value - minOffset, calling
	/// ScrollToValue only when the position differs. For -10..20, value 5 goes to position 15,
	/// value 30 to position 30 and value -12 to 0.
	/// </summary>
	internal void SetValue(int value)
	{
        if (value < minOffset)
        {
            if (scrollBar.GetCurrentValue() != 0)
            {
                scrollBar.ScrollToValue(0);
            }
        }
        else
        {
            // Above the range the bar goes to its end, the span.
            if (value > maxOffset)
            {
                if (minOffset >= 0)
                {
                    if (scrollBar.GetCurrentValue() != maxOffset - minOffset)
                    {
                        scrollBar.ScrollToValue(maxOffset - minOffset);
                    }
                }
                else
                {
                    if (maxOffset >= 0)
                    {
                        if (scrollBar.GetCurrentValue() != maxOffset + -minOffset)
                        {
                            scrollBar.ScrollToValue(maxOffset + -minOffset);
                        }
                    }
                    else
                    {
                        if (scrollBar.GetCurrentValue() != maxOffset - minOffset)
                        {
                            scrollBar.ScrollToValue(maxOffset - minOffset);
                        }
                    }
                }
            }
            else
            {
                if (minOffset >= 0)
                {
                    if (scrollBar.GetCurrentValue() != value - minOffset)
                    {
                        scrollBar.ScrollToValue(value - minOffset);
                    }
                }
                else
                {
                    if (maxOffset >= 0)
                    {
                        if (scrollBar.GetCurrentValue() != value + -minOffset)
                        {
                            scrollBar.ScrollToValue(value + -minOffset);
                        }
                    }
                    else
                    {
                        if (scrollBar.GetCurrentValue() != value - minOffset)
                        {
                            scrollBar.ScrollToValue(value - minOffset);
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// Forwards the bar's IsMouseDown state.
	/// </summary>
	internal bool IsAtEnd()
	{
        return scrollBar.IsMouseDown();
    }

	/// <summary>
	/// Subscribes callback.Invoke to the bar's Scroll event. RemoveScrollListener builds a new
	/// delegate over Invoke, which equals this one only when the same callback instance is passed.
	/// </summary>
	internal void AddScrollListener(ScrollCallback callback)
	{
        ((ScrollBar)scrollBar).Scroll += new ScrollEventHandler(callback.Invoke);
    }

	internal void RemoveScrollListener(ScrollCallback callback)
	{
        ((ScrollBar)scrollBar).Scroll -= new ScrollEventHandler(callback.Invoke);
    }

    /// <summary>
    /// Keeps the panel width equal to the bar's. OnSizeChanged sizes the bar to the panel in turn,
    /// and the inequality checks in both stop them from resizing each other endlessly.
    /// </summary>
    private void OnScrollBarSizeChanged(object sender, EventArgs e)
    {
        if (Width() != scrollBar.Width())
        {
            SetLeft(scrollBar.Width());
        }
    }

    /// <summary>
    /// Children may only be added during construction. An added control must implement
    /// IControlElement, and its GetKind must equal suspendCount, or be one higher when it is an
    /// IDisplayable whose CanRender is true, the same offset SetParent adds.
    /// </summary>
    protected sealed override void OnControlAdded(ControlEventArgs e)
	{
        base.OnControlAdded(e);

        if (!initializing)
        {
            throw new InvalidStateException();
        }

        // A non-displayable child must have exactly this depth.
        if (suspendCount != (e.Control as IControlElement).GetKind())
        {
            if (!(e.Control is IDisplayable))
            {
                throw new InvalidStateException();
            }
        }
        // A displayable child that can render must sit one level deeper.
        if (suspendCount != (e.Control as IControlElement).GetKind() - 1)
        {
            if (e.Control is IDisplayable && ((IDisplayable)e.Control).CanRender())
            {
                throw new InvalidStateException();
            }
        }
        // A displayable child that cannot render must match exactly.
        if (suspendCount != (e.Control as IControlElement).GetKind())
        {
            if (e.Control is IDisplayable && !((IDisplayable)e.Control).CanRender())
            {
                throw new InvalidStateException();
            }
        }
    }

    /// <summary>
    /// Removing anything but the scroll bar throws, after base processing has already run.
    /// </summary>
    protected sealed override void OnControlRemoved(ControlEventArgs e)
	{
        base.OnControlRemoved(e);

        if (e.Control != null && e.Control != scrollBar)
        {
            throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Forces the height back to AppEnvironment.HorizontalScrollHeight, then resizes the bar to the
    /// panel; scrollBar is still null when the constructor sets the first height.
    /// </summary>
    protected sealed override void OnSizeChanged(EventArgs e)
	{
        base.OnSizeChanged(e);

        if (Height() != AppEnvironment.HorizontalScrollHeight)
        {
            SetTop(AppEnvironment.HorizontalScrollHeight);
        }

        if (scrollBar != null && scrollBar.ElementSize() != ElementSize())
        {
            scrollBar.SetSize(ElementSize());
        }
    }

	/// <summary>
	/// Copies the arguments so OnClick can read the button later when it only receives plain
	/// EventArgs.
	/// </summary>
	protected sealed override void OnMouseDown(MouseEventArgs e)
	{
		lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		
		base.OnMouseDown(e);
	}

	protected sealed override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
    }

	/// <summary>
	/// Without acceptRightClick, right-button clicks are dropped: the button comes from
	/// MouseEventArgs when given, otherwise from the recorded press, and a plain EventArgs click
	/// with no recorded press throws. Remaining clicks go to CollapsiblePanel.RouteActivation when
	/// routeActivation is set, then to the base handler.
	/// </summary>
	protected sealed override void OnClick(EventArgs e)
	{
		MouseEventArgs mea = null;
		bool handled = false;
		
		if(!acceptRightClick)
		{
			if(e is MouseEventArgs)
			{
				mea = e as MouseEventArgs;

                if (mea.Button == MouseButtons.Right)
                {
                    return;
                }
            }
            else
            {
                if (lastMouseDown.X >= 0 && lastMouseDown.Y >= 0)
                {
                    if (lastMouseDown.Button == MouseButtons.Right)
                    {
                        return;
                    }
                }
                else
                {
                    throw new InvalidStateException();
                }
            }
        }

        if (routeActivation)
        {
            CollapsiblePanel.RouteActivation(this, ref handled);
        }

        base.OnClick(e);
    }
	
	protected sealed override void OnDoubleClick(EventArgs e)
	{
		base.OnDoubleClick(e);
	}
	
	/// <summary>
	/// Each call raises suspendCount, and only the first suspends layout. The bar receives a
	/// matching Show, paired with the Arrange call it gets later.
	/// </summary>
	public new void Show()
	{
		++suspendCount;
		
		if(suspendCount == 1)
		{
			SuspendLayout();
		}

        if (scrollBar != null)
        {
            scrollBar.Show();
        }
    }
	
	/// <summary>
	/// Lowers suspendCount and throws if it goes negative. The bar is arranged first, and this
	/// panel resumes layout with a pass only when its count reaches 0.
	/// </summary>
	public void Arrange()
	{
		--suspendCount;
		
		if(suspendCount < 0)
		{
			throw new InvalidArgumentException();
		}
		
		if(scrollBar != null)
		{
			scrollBar.Arrange();
		}
		
		if(suspendCount == 0)
		{
			ResumeLayout(true);
		}
	}
	
	public void Draw(Graphics graphics, Rectangle bounds)
	{
	}
	
	/// <summary>
	/// Attaches the scroll bar as the only child: it must be a SyncScrollBar and the panel must
	/// have no controls yet. The child's GetKind must equal suspendCount, plus one when it can
	/// render. A lower value is raised with the missing number of Show calls, e.g. depth 1 and a
	/// rendering child at 0 get two, while a higher value throws.
	/// </summary>
	public void SetParent(IControlElement element)
	{
		int missing = 0;
		int extra = 0;

        if (Controls.Count > 0)
        {
            throw new InvalidArgumentException();
        }

        if (element == null)
        {
            throw new InvalidArgumentException();
        }

        if (!(element is SyncScrollBar))
        {
            throw new InvalidArgumentException();
        }

        if (element is IDisplayable && ((IDisplayable)element).CanRender())
        {
            extra=1;
        }

        if (suspendCount + extra != element.GetKind())
        {
            missing = suspendCount + extra - element.GetKind();
            if (missing > 0)
            {
                for (int i = 0; i < missing; ++i)
                {
                    element.Show();
                }
            }
            else
            {
                throw new InvalidStateException();
            }
        }

        // Adding the control runs OnControlAdded, which throws unless the constructor is still
        // running.
        Controls.Add((Control)element);
    }
	
	public void SetBackColor(Color color)
	{
		
	}
	
	public int GetKind()
	{
		return suspendCount;
	}
	
	public bool IsLocked()
	{
		return false;
	}
	
	public bool IsReadOnly()
	{
		return false;
	}
	
	/// <summary>
	/// The outermost call saves the current cursor, swaps in AppEnvironment.WaitCursor and sends
	/// message 32 to this window so WndProc applies it at once; nested calls only count. The bar
	/// gets a matching Update, and every call needs a later Repaint.
	/// </summary>
	public new void Update()
	{
		++waitCount;
		
		if(waitCount == 1)
		{
			savedCursor = currentCursor;
			
			currentCursor = AppEnvironment.WaitCursor;
			
			if(Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(Handle, 32, Handle, (System.IntPtr)1);
			}
		}

        scrollBar.Update();
    }
	
	/// <summary>
	/// Undoes one Update, and going below zero throws. When the count returns to 0 the saved cursor
	/// is restored and message 32 is sent so WndProc shows it.
	/// </summary>
	public void Repaint()
	{
		--waitCount;
		if(waitCount < 0)
		{
			throw new InvalidArgumentException();
		}

		scrollBar.Repaint();

        if (waitCount == 0)
		{
			currentCursor = savedCursor;
			if(Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(Handle, 32, Handle, (System.IntPtr)1);
			}
		}
	}
	
	/// <summary>
	/// During a wait, returns the cursor that will come back afterwards rather than the wait
	/// cursor.
	/// </summary>
	public Cursor GetCursor()
	{
		if(currentCursor == AppEnvironment.WaitCursor)
		{
			return savedCursor;
		}
		return currentCursor;
	}
	
	/// <summary>
	/// Null and the wait cursor are refused. During a wait the new cursor is only saved and takes
	/// effect when Repaint ends the wait; otherwise it is applied at once through message 32.
	/// </summary>
	public void SetCursor(Cursor cursor)
	{
		if(cursor == (Cursor)null)
		{
			throw new InvalidArgumentException();
		}
		if(cursor == AppEnvironment.WaitCursor)
		{
			throw new InvalidArgumentException();
		}
		
		if(currentCursor == AppEnvironment.WaitCursor)
		{
			savedCursor = cursor;
			
			return;
		}
		
		currentCursor = cursor;
		if(Handle != System.IntPtr.Zero)
		{
			NativeMethods.SendMessage(Handle, 32, Handle, (System.IntPtr)1);
		}
	}
	
	/// <summary>
	/// Reports the Update nesting depth.
	/// </summary>
	public int GetLayer()
	{
		return waitCount;
	}
	
	/// <summary>
	/// On message 32, copies currentCursor into the Cursor property before base processing, which
	/// is how the changes made by Update, Repaint and SetCursor become visible.
	/// </summary>
	protected sealed override void WndProc(ref Message m)
	{
		int message = m.Msg;
        switch (message)
        {
            case 32:
                {
                    if (Cursor != currentCursor)
                    {
                        Cursor = currentCursor;
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }

        base.WndProc(ref m);
	}

    
    /// <summary>
    /// Same signature as ScrollEventHandler, so AddScrollListener can wrap its Invoke.
    /// </summary>
    public delegate void ScrollCallback(object sender, ScrollEventArgs e);
}
