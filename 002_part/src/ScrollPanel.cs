/*
 * Hosts a single SyncScrollBar inside a fixed-width panel and maps a signed minimum..maximum range
 * onto the bar's zero-based position (position = value - minimum). Construction validates every
 * argument, suspends layout, creates the bar, sets maximum before minimum and then value, and
 * finally records the panel in a static, lock-guarded registry. The range setters keep the bar's
 * range equal to maximum - minimum and recompute its large step from that span, the divisor, the
 * small step and the page size. Begin/EndUpdate and Begin/EndHighlight are nesting counters that
 * must be called in balanced pairs, and an unmatched End call throws. The panel's height and the
 * bar's size are kept in step in both directions, while the width stays at
 * ProgramHost.ScrollBarWidth.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

internal sealed class ScrollPanel : System.Windows.Forms.Panel, IHostContainer
{
	/// <summary>
	/// Signature matches ScrollEventHandler, so a listener can be wrapped and attached to the bar's
	/// Scroll event.
	/// </summary>
	public delegate void ScrollCallback(object sender, ScrollEventArgs e);
	/// <summary>
	/// Nesting count of BeginHighlight calls. The cursor is swapped only when it goes from 0 to 1
	/// and restored only when it returns to 0.
	/// </summary>
	private int highlightDepth = 0;
	/// <summary>
	/// Cursor to restore when highlighting ends. While activeCursor is the blank cursor, SetCursor
	/// writes here and GetCursor reads from here.
	/// </summary>
	private Cursor savedCursor = Cursors.Default;
	/// <summary>
	/// Cursor that WndProc applies whenever the cursor message arrives.
	/// </summary>
	private Cursor activeCursor = Cursors.Default;
	/// <summary>
	/// Stays true through the constructor so the scroll bar can be added as a child. It is cleared
	/// at the end, after which OnControlAdded throws for any control.
	/// </summary>
	private bool acceptsControls = true;
	/// <summary>
	/// When true, OnClick passes the click to ClickDispatcher before raising Click.
	/// </summary>
	private bool dispatchClicks = true;
	/// <summary>
	/// When false, OnClick drops right-button clicks.
	/// </summary>
	private bool acceptAnyButton = false;
	/// <summary>
	/// The panel's own shown request, kept apart from Visible. Visible also turns false when a
	/// parent is hidden.
	/// </summary>
	private bool shownFlag = true;
	/// <summary>
	/// The panel's own enabled request, kept apart from Enabled, which also reflects the parent
	/// chain.
	/// </summary>
	private bool enabledFlag = true;
	private SyncScrollBar scrollBar = null;
	/// <summary>
	/// Range bounds in caller units. The bar itself only sees 0..(maximumValue - minimumValue).
	/// </summary>
	private int minimumValue = 0;
	private int maximumValue = 0;
	/// <summary>
	/// Divides the range span to get the unrounded large step. The constructor guarantees a value
	/// of at least 1.
	/// </summary>
	private int stepDivisor = 10;
	/// <summary>
	/// The large step is always rounded up to a multiple of this value. It is at least 1, so the
	/// division in the step formula is defined.
	/// </summary>
	private int pageSize = 5;
	/// <summary>
	/// Lower bound on the large step before rounding, and also the bar's small step.
	/// </summary>
	private int smallStep = 1;
	/// <summary>
	/// Nesting count of BeginUpdate calls. Layout is suspended only at the first level, and
	/// AddChild/OnControlAdded compare a child's depth against it.
	/// </summary>
	private int layoutDepth = 0;
	/// <summary>
	/// Copy of the last mouse-down. X and Y of -1 mean no press is recorded, which is the initial
	/// value and the value reset on mouse-up.
	/// </summary>
	private MouseEventArgs lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	private static SpinLock registryLock = null;
	private static ScrollPanel[] instances = null;
	/// <summary>
	/// Starts the registry with 1024 empty slots. RegisterInstance grows it in blocks of 1024 when
	/// it fills up.
	/// </summary>
	static ScrollPanel()
	{
		registryLock = new SpinLock();
		instances = new ScrollPanel[System.Convert.ToInt32(1024)];
		for(System.Int32 
		__loopIndex = 0; __loopIndex < instances.Length; 
		__loopIndex += 1) {
				int index = __loopIndex;
			instances[index] = null;
		}
	}
	/// <summary>
	/// Throws IndexFault when height &lt; 1, minimum &gt; maximum, value lies outside
	/// minimum..maximum, minimumStep &lt; 0, divisor &lt; 1 or page &lt; 1. All checks run before
	/// any state changes.
	/// </summary>
	internal ScrollPanel(System.Drawing.Point location, int height, int minimum, int maximum, int minimumStep, int divisor, int value, bool enabled, bool shown, bool dispatchOnClick, bool anyButton, bool scrollBarOption, int page)
		: base() {
		if (Convert.ToInt32(height) < Convert.ToInt32(1))
		{
			throw new IndexFault();
		}
		if (Convert.ToInt32(minimum) > Convert.ToInt32(maximum))
		{
			throw new IndexFault();
		}
		if ((Convert.ToInt32(value) < Convert.ToInt32(minimum)) || (Convert.ToInt32(value) > Convert.ToInt32(maximum)))
		{
			throw new IndexFault();
		}
		if (Convert.ToInt32(minimumStep) < Convert.ToInt32(0))
		{
			throw new IndexFault();
		}
		if (Convert.ToInt32(divisor) < Convert.ToInt32(1))
		{
			throw new IndexFault();
		}
		if (Convert.ToInt32(page) < Convert.ToInt32(1))
		{
			throw new IndexFault();
		}
		// Opens a layout level that the EndUpdate at the end closes. The scroll bar does not exist
		// yet, so this call does not reach it. AddChild's depth catch-up is what raises a child's
		// nesting to the panel's level.
		BeginUpdate();
		SetWidth(Convert.ToInt32(ProgramHost.ScrollBarWidth));
		SetStyle(ControlStyles.Selectable, true);
		TabStop = true;
		pageSize = page;
		stepDivisor = divisor;
		smallStep = minimumStep;
		// Both bounds start at 0 so that SetMaximum and then SetMinimum move the range from an
		// empty state. Maximum goes first so that SetMinimum's check value <= maximumValue holds.
		// For example, min -20, max -5: SetMaximum(-5) collapses both bounds to -5, then
		// SetMinimum(-20) widens the range to 15.
		minimumValue = 0;
		maximumValue = 0;
		scrollBar = SyncScrollBar.CreateCore(this, true, true, scrollBarOption);
		scrollBar.SetLocation(new Point(0, 0));
		scrollBar.SetHeight(GetHeight());
		scrollBar.MakeShown();
		scrollBar.SizeChanged += new EventHandler(OnScrollBarSizeChanged);
		scrollBar.SetSmallStep(minimumStep);
		SetMaximum(maximum);
		SetMinimum(minimum);
		SetValue(value);
		// The bar is inactive exactly when the range is empty.
		if (Convert.ToInt32(maximumValue) == Convert.ToInt32(minimumValue))
		{
			scrollBar.Deactivate();
		}
		else
		{
			scrollBar.Activate();
		}
		SetPosition(location);
		SetHeight(height);
		SetEnabled(enabled);
		SetShown(shown);
		dispatchClicks = dispatchOnClick;
		acceptAnyButton = anyButton;
		EndUpdate();
		// Registration happens only after the panel is fully set up.
		RegisterInstance(this);
		acceptsControls = false;
	}
	/// <summary>
	/// Parameterless-range convenience overload. It uses range 0..0, small step 1, divisor 10,
	/// value 0, enabled, shown, click dispatch on, right clicks dropped, bar option true and page
	/// 5.
	/// </summary>
	internal static ScrollPanel Create(IHostContainer parent, System.Drawing.Point location, int height) {
		ScrollPanel panel = null;
		panel = Create(parent, location, height, Convert.ToInt32(0), Convert.ToInt32(0), Convert.ToInt32(1), Convert.ToInt32(10), Convert.ToInt32(0), true, true, true, false, true, Convert.ToInt32(5));
		return panel;
	}
	internal static ScrollPanel Create(IHostContainer parent, System.Drawing.Point location, int height, int minimum, int maximum, int minimumStep, int divisor, int value) {
		ScrollPanel panel = null;
		panel = Create(parent, location, height, minimum, maximum, minimumStep, divisor, value, true, true, true, false, true, Convert.ToInt32(5));
		return panel;
	}
	internal static ScrollPanel Create(IHostContainer parent, System.Drawing.Point location, int height, int minimum, int maximum, int minimumStep, int divisor, int value, bool enabled) {
		ScrollPanel panel = null;
		panel = Create(parent, location, height, minimum, maximum, minimumStep, divisor, value, enabled, true, true, false, true, Convert.ToInt32(5));
		return panel;
	}
	internal static ScrollPanel Create(IHostContainer parent, System.Drawing.Point location, int height, int minimum, int maximum, int minimumStep, int divisor, int value, bool enabled, bool shown) {
		ScrollPanel panel = null;
		panel = Create(parent, location, height, minimum, maximum, minimumStep, divisor, value, enabled, shown, true, false, true, Convert.ToInt32(5));
		return panel;
	}
	internal static ScrollPanel Create(IHostContainer parent, System.Drawing.Point location, int height, int minimum, int maximum, int minimumStep, int divisor, int value, bool enabled, bool shown, bool dispatchOnClick) {
		ScrollPanel panel = null;
		panel = Create(parent, location, height, minimum, maximum, minimumStep, divisor, value, enabled, shown, dispatchOnClick, false, true, Convert.ToInt32(5));
		return panel;
	}
	internal static ScrollPanel Create(IHostContainer parent, System.Drawing.Point location, int height, int minimum, int maximum, int minimumStep, int divisor, int value, bool enabled, bool shown, bool dispatchOnClick, bool anyButton) {
		ScrollPanel panel = null;
		panel = Create(parent, location, height, minimum, maximum, minimumStep, divisor, value, enabled, shown, dispatchOnClick, anyButton, true, Convert.ToInt32(5));
		return panel;
	}
	internal static ScrollPanel Create(IHostContainer parent, System.Drawing.Point location, int height, int minimum, int maximum, int minimumStep, int divisor, int value, bool enabled, bool shown, bool dispatchOnClick, bool anyButton, bool scrollBarOption) {
		ScrollPanel panel = null;
		panel = Create(parent, location, height, minimum, maximum, minimumStep, divisor, value, enabled, shown, dispatchOnClick, anyButton, scrollBarOption, Convert.ToInt32(5));
		return panel;
	}
	/// <summary>
	/// Every shorter overload ends here. A null parent throws before the panel is built, and the
	/// new panel is attached through the parent's AddChild.
	/// </summary>
	internal static ScrollPanel Create(IHostContainer parent, System.Drawing.Point location, int height, int minimum, int maximum, int minimumStep, int divisor, int value, bool enabled, bool shown, bool dispatchOnClick, bool anyButton, bool scrollBarOption, int page) {
		ScrollPanel panel = null;
		if (parent == null)
		{
			throw new IndexFault();
		}
		panel = new ScrollPanel(location, height, minimum, maximum, minimumStep, divisor, value, enabled, shown, dispatchOnClick, anyButton, scrollBarOption, page);
		parent.AddChild(panel);
		return panel;
	}
	/// <summary>
	/// Stores the panel in the first free slot of the shared registry. Enter is retried until it
	/// hands back a nonzero token, and that token must be passed back to Exit.
	/// </summary>
	private static void RegisterInstance(ScrollPanel panel) {
		int token = Convert.ToInt32(0);
		ScrollPanel[] previous = null;
		if (panel == null)
		{
			throw new IndexFault();
		}
		try
		{
			do
			{
				registryLock.Enter(ref token);
			}
			while (Convert.ToInt32(token) == Convert.ToInt32(0));
			// A panel already in the registry is not added again. The LimitFault thrown here is
			// caught below, which releases the lock without letting the exception out.
			for (int index = 0; index < instances.Length; index++)
			{
				if ((object)instances[index] == (object)panel)
				{
					throw new LimitFault();
				}
			}
			for (int index = 0; index < instances.Length; index++)
			{
				if (instances[index] == null)
				{
					instances[index] = panel;
					registryLock.Exit(token);
					return;
				}
			}
			// When no slot is free, the registry is replaced by an array 1024 slots longer. The
			// old entries are moved across and cleared from the old array, and the panel goes into
			// the first new slot.
			previous = instances;
			instances = new ScrollPanel[previous.Length + 1024];
			for (int index = 0; index < previous.Length; index++)
			{
				instances[index] = previous[index];
				previous[index] = null;
			}
			instances[previous.Length] = panel;
			for (int index = previous.Length + 1; index < instances.Length; index++)
			{
				instances[index] = null;
			}
			previous = null;
			registryLock.Exit(token);
		}
		catch (Exception)
		{
			// A nonzero token means the lock was taken, so it is released only in that case.
			if (Convert.ToInt32(token) != Convert.ToInt32(0))
			{
				registryLock.Exit(token);
			}
		}
	}
	public System.Drawing.Point GetPosition() {
		return this.Location;
	}
	public System.Drawing.Size GetSize() {
		return this.Size;
	}
	public void SetPosition(System.Drawing.Point position) {
		this.Location = position;
	}
	/// <summary>
	/// Resizes only when a dimension actually differs. The width and height changes are wrapped in
	/// one update level, so layout resumes once. OnSizeChanged still forces the width back to
	/// ScrollBarWidth.
	/// </summary>
	public void SetSize(System.Drawing.Size size) {
		if ((Convert.ToInt32(size.Width) != Convert.ToInt32(GetWidth())) || (Convert.ToInt32(size.Height) != Convert.ToInt32(GetHeight())))
		{
			BeginUpdate();
			SetWidth(size.Width);
			SetHeight(size.Height);
			EndUpdate();
		}
	}
	public void SetWidth(int width) {
		if (Convert.ToInt32(width) < Convert.ToInt32(1))
		{
			throw new IndexFault();
		}
		this.Width = width;
	}
	public void SetHeight(int height) {
		if (Convert.ToInt32(height) < Convert.ToInt32(1))
		{
			throw new IndexFault();
		}
		this.Height = height;
	}
	public int GetWidth() {
		return Convert.ToInt32(this.Width);
	}
	public int GetHeight() {
		return Convert.ToInt32(this.Height);
	}
	/// <summary>
	/// Recomputes only the large step; the range is left as it is. The three sign branches all use
	/// the span max - min. Example: range 0..95, divisor 10, small step 1, page 5 gives step 95/10
	/// = 9, then 9/5 = 1 with remainder 4, which rounds up to 2, so the large step is 10.
	/// </summary>
	internal void SetPageSize(int page) {
		int step = Convert.ToInt32(0);
		int roundedStep = Convert.ToInt32(0);
		if (Convert.ToInt32(page) < Convert.ToInt32(1))
		{
			throw new IndexFault();
		}
		if (Convert.ToInt32(page) == Convert.ToInt32(pageSize))
			return;
		pageSize = page;
		if (Convert.ToInt32(minimumValue) >= Convert.ToInt32(0))
		{
			step = Convert.ToInt32(maximumValue - minimumValue) / stepDivisor;
			step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
			roundedStep = Convert.ToInt32(step) / pageSize;
			roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
			roundedStep *= pageSize;
			scrollBar.SetLargeStep(roundedStep);
		}
		else
			if (Convert.ToInt32(maximumValue) >= Convert.ToInt32(0))
			{
				step = Convert.ToInt32(maximumValue + -minimumValue) / stepDivisor;
				step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
				roundedStep = Convert.ToInt32(step) / pageSize;
				roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
				roundedStep *= pageSize;
				scrollBar.SetLargeStep(roundedStep);
			}
			else
			{
				step = Convert.ToInt32(maximumValue - minimumValue) / stepDivisor;
				step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
				roundedStep = Convert.ToInt32(step) / pageSize;
				roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
				roundedStep *= pageSize;
				scrollBar.SetLargeStep(roundedStep);
			}
	}
	/// <summary>
	/// A value at or above the minimum sets a new maximum. A value equal to the current maximum
	/// only re-evaluates whether the bar is active. A value below the minimum collapses the range
	/// to that single value.
	/// </summary>
	internal void SetMaximum(int value) {
		int step = Convert.ToInt32(0);
		int roundedStep = Convert.ToInt32(0);
		if (Convert.ToInt32(value) >= Convert.ToInt32(minimumValue))
		{
			if (Convert.ToInt32(maximumValue) == Convert.ToInt32(value))
				if (Convert.ToInt32(maximumValue) == Convert.ToInt32(minimumValue))
				{
					scrollBar.Deactivate();
					return;
				}
				else
				{
					scrollBar.Activate();
					return;
				}
			// The bar's range becomes the span, and the large step is recomputed as in
			// SetPageSize. Example: min -20, max 100, divisor 10, page 5 gives span 120, step 12,
			// 12/5 = 2 with remainder 2, so 3 × 5 = 15.
			maximumValue = value;
			if (Convert.ToInt32(minimumValue) >= Convert.ToInt32(0))
			{
				scrollBar.SetRange(maximumValue - minimumValue, false);
				step = Convert.ToInt32(maximumValue - minimumValue) / stepDivisor;
				step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
				roundedStep = Convert.ToInt32(step) / pageSize;
				roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
				roundedStep *= pageSize;
				scrollBar.SetLargeStep(roundedStep);
			}
			else
				if (Convert.ToInt32(maximumValue) >= Convert.ToInt32(0))
				{
					scrollBar.SetRange(maximumValue + -minimumValue, false);
					step = Convert.ToInt32(maximumValue + -minimumValue) / stepDivisor;
					step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
					roundedStep = Convert.ToInt32(step) / pageSize;
					roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
					roundedStep *= pageSize;
					scrollBar.SetLargeStep(roundedStep);
				}
				else
				{
					scrollBar.SetRange(maximumValue - minimumValue, false);
					step = Convert.ToInt32(maximumValue - minimumValue) / stepDivisor;
					step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
					roundedStep = Convert.ToInt32(step) / pageSize;
					roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
					roundedStep *= pageSize;
					scrollBar.SetLargeStep(roundedStep);
				}
			if (Convert.ToInt32(maximumValue) == Convert.ToInt32(minimumValue))
			{
				scrollBar.Deactivate();
			}
			else
			{
				scrollBar.Activate();
			}
		}
		else
		{
			// The range is emptied by moving both bounds to the new value. The bar is reset only
			// when its maximum is not already 0. The large step then becomes the small step
			// rounded up to the page size, for example 1 becomes 5 and 0 stays 0.
			maximumValue = value;
			minimumValue = value;
			if (Convert.ToInt32(scrollBar.GetMaximumChecked()) != Convert.ToInt32(0))
			{
				scrollBar.SetRange(Convert.ToInt32(0), false);
				step = Convert.ToInt32(0);
				step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
				roundedStep = Convert.ToInt32(step) / pageSize;
				roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
				roundedStep *= pageSize;
				scrollBar.SetLargeStep(roundedStep);
			}
			scrollBar.Deactivate();
		}
	}
	/// <summary>
	/// Mirror of SetMaximum. A value at or below the maximum sets a new minimum, and a value above
	/// the maximum collapses both bounds to it.
	/// </summary>
	internal void SetMinimum(int value) {
		int step = Convert.ToInt32(0);
		int roundedStep = Convert.ToInt32(0);
		if (Convert.ToInt32(value) <= Convert.ToInt32(maximumValue))
		{
			if (Convert.ToInt32(minimumValue) == Convert.ToInt32(value))
				if (Convert.ToInt32(maximumValue) == Convert.ToInt32(minimumValue))
				{
					scrollBar.Deactivate();
					return;
				}
				else
				{
					scrollBar.Activate();
					return;
				}
			minimumValue = value;
			if (Convert.ToInt32(minimumValue) >= Convert.ToInt32(0))
			{
				scrollBar.SetRange(maximumValue - minimumValue, false);
				step = Convert.ToInt32(maximumValue - minimumValue) / stepDivisor;
				step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
				roundedStep = Convert.ToInt32(step) / pageSize;
				roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
				roundedStep *= pageSize;
				scrollBar.SetLargeStep(roundedStep);
			}
			else
				if (Convert.ToInt32(maximumValue) >= Convert.ToInt32(0))
				{
					scrollBar.SetRange(maximumValue + -minimumValue, false);
					step = Convert.ToInt32(maximumValue + -minimumValue) / stepDivisor;
					step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
					roundedStep = Convert.ToInt32(step) / pageSize;
					roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
					roundedStep *= pageSize;
					scrollBar.SetLargeStep(roundedStep);
				}
				else
				{
					scrollBar.SetRange(maximumValue - minimumValue, false);
					step = Convert.ToInt32(maximumValue - minimumValue) / stepDivisor;
					step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
					roundedStep = Convert.ToInt32(step) / pageSize;
					roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
					roundedStep *= pageSize;
					scrollBar.SetLargeStep(roundedStep);
				}
			if (Convert.ToInt32(maximumValue) == Convert.ToInt32(minimumValue))
			{
				scrollBar.Deactivate();
			}
			else
			{
				scrollBar.Activate();
			}
		}
		else
		{
			maximumValue = value;
			minimumValue = value;
			if (Convert.ToInt32(scrollBar.GetMaximumChecked()) != Convert.ToInt32(0))
			{
				scrollBar.SetRange(Convert.ToInt32(0), false);
				step = Convert.ToInt32(0);
				step = Convert.ToInt32(step) < Convert.ToInt32(smallStep) ? smallStep : step;
				roundedStep = Convert.ToInt32(step) / pageSize;
				roundedStep += Convert.ToInt32(step - roundedStep * pageSize) > 0 ? 1 : 0;
				roundedStep *= pageSize;
				scrollBar.SetLargeStep(roundedStep);
			}
			scrollBar.Deactivate();
		}
	}
	internal int GetMaximum() {
		return Convert.ToInt32(maximumValue);
	}
	internal int GetMinimum() {
		return Convert.ToInt32(minimumValue);
	}
	/// <summary>
	/// Converts the bar's zero-based position back to caller units by adding the minimum. The three
	/// branches give the same result. Example: min -20 with the bar at position 15 gives -5.
	/// </summary>
	internal int GetValue() {
		if (Convert.ToInt32(minimumValue) >= Convert.ToInt32(0))
		{
			return Convert.ToInt32(scrollBar.GetPendingValue() + minimumValue);
		}
		else
			if (Convert.ToInt32(maximumValue) >= Convert.ToInt32(0))
			{
				return Convert.ToInt32(scrollBar.GetPendingValue() - -minimumValue);
			}
			else
			{
				return Convert.ToInt32(scrollBar.GetPendingValue() + minimumValue);
			}
	}
	/// <summary>
	/// Clamps rather than rejects. A value below the minimum moves the bar to 0, and a value above
	/// the maximum moves it to max - min. Otherwise the bar moves to value - min. ScrollTo is
	/// called only when the bar's position would change.
	/// </summary>
	internal void SetValue(int value) {
		if (Convert.ToInt32(value) < Convert.ToInt32(minimumValue))
		{
			if (Convert.ToInt32(scrollBar.GetPendingValue()) != Convert.ToInt32(0))
			{
				scrollBar.ScrollTo(Convert.ToInt32(0));
			}
		}
		else
			if (Convert.ToInt32(value) > Convert.ToInt32(maximumValue))
			{
				if (Convert.ToInt32(minimumValue) >= Convert.ToInt32(0))
				{
					if (Convert.ToInt32(scrollBar.GetPendingValue()) != Convert.ToInt32(maximumValue - minimumValue))
					{
						scrollBar.ScrollTo(Convert.ToInt32(maximumValue - minimumValue));
					}
				}
				else
					if (Convert.ToInt32(maximumValue) >= Convert.ToInt32(0))
					{
						if (Convert.ToInt32(scrollBar.GetPendingValue()) != Convert.ToInt32(maximumValue + -minimumValue))
						{
							scrollBar.ScrollTo(Convert.ToInt32(maximumValue + -minimumValue));
						}
					}
					else
					{
						if (Convert.ToInt32(scrollBar.GetPendingValue()) != Convert.ToInt32(maximumValue - minimumValue))
						{
							scrollBar.ScrollTo(Convert.ToInt32(maximumValue - minimumValue));
						}
					}
			}
			else
				if (Convert.ToInt32(minimumValue) >= Convert.ToInt32(0))
				{
					if (Convert.ToInt32(scrollBar.GetPendingValue()) != Convert.ToInt32(value - minimumValue))
					{
						scrollBar.ScrollTo(Convert.ToInt32(value - minimumValue));
					}
				}
				else
					if (Convert.ToInt32(maximumValue) >= Convert.ToInt32(0))
					{
						if (Convert.ToInt32(scrollBar.GetPendingValue()) != Convert.ToInt32(value + -minimumValue))
						{
							scrollBar.ScrollTo(Convert.ToInt32(value + -minimumValue));
						}
					}
					else
					{
						if (Convert.ToInt32(scrollBar.GetPendingValue()) != Convert.ToInt32(value - minimumValue))
						{
							scrollBar.ScrollTo(Convert.ToInt32(value - minimumValue));
						}
					}
	}
	/// <summary>
	/// Reports the bar's IsDeferred result unchanged.
	/// </summary>
	internal bool IsScrollable() {
		return Convert.ToBoolean(scrollBar.IsDeferred());
	}
	/// <summary>
	/// Wraps the listener's Invoke in a ScrollEventHandler. RemoveScrollListener builds its wrapper
	/// the same way, so passing the listener that was added unsubscribes it.
	/// </summary>
	internal void AddScrollListener(ScrollPanel.ScrollCallback listener) {
		scrollBar.Scroll += new ScrollEventHandler(listener.Invoke);
	}
	internal void RemoveScrollListener(ScrollPanel.ScrollCallback listener) {
		scrollBar.Scroll -= new ScrollEventHandler(listener.Invoke);
	}
	/// <summary>
	/// Pulls the panel's height from the bar when the bar resizes. The inequality check, matched by
	/// the one in OnSizeChanged, stops the two from resizing each other without end.
	/// </summary>
	private void OnScrollBarSizeChanged(object sender, System.EventArgs e) {
		if (Convert.ToInt32(GetHeight()) != Convert.ToInt32(scrollBar.GetHeight()))
		{
			SetHeight(Convert.ToInt32(scrollBar.GetHeight()));
		}
	}
	/// <summary>
	/// After construction any added control throws. During construction the child's layout depth
	/// must equal the panel's, or be one more when the child is an IPinnable that is pinned. These
	/// are the same depths AddChild enforces.
	/// </summary>
	protected sealed override void OnControlAdded(System.Windows.Forms.ControlEventArgs e) {
		base.OnControlAdded(e);
		if (!acceptsControls)
		{
			throw new LimitFault();
		}
		if (Convert.ToInt32(layoutDepth) != Convert.ToInt32(((IHostContainer)e.Control).GetLayoutDepth()) && !(e.Control is IPinnable))
		{
			throw new LimitFault();
		}
		if (Convert.ToInt32(layoutDepth) != Convert.ToInt32(((IHostContainer)e.Control).GetLayoutDepth() - 1) && e.Control is IPinnable && ((IPinnable)e.Control).IsPinned())
		{
			throw new LimitFault();
		}
		if (Convert.ToInt32(layoutDepth) != Convert.ToInt32(((IHostContainer)e.Control).GetLayoutDepth()) && e.Control is IPinnable && !((IPinnable)e.Control).IsPinned())
		{
			throw new LimitFault();
		}
	}
	/// <summary>
	/// Only the scroll bar may be removed, and removing any other control throws after the base
	/// handler has run.
	/// </summary>
	protected sealed override void OnControlRemoved(System.Windows.Forms.ControlEventArgs e) {
		base.OnControlRemoved(e);
		if (e.Control != null && (object)e.Control != (object)scrollBar)
		{
			throw new LimitFault();
		}
	}
	/// <summary>
	/// Forces the width back to ScrollBarWidth and copies the panel's size onto the bar. The null
	/// check covers the constructor's SetWidth, which runs before the bar exists.
	/// </summary>
	protected sealed override void OnSizeChanged(System.EventArgs e) {
		base.OnSizeChanged(e);
		if (Convert.ToInt32(GetWidth()) != Convert.ToInt32(ProgramHost.ScrollBarWidth))
		{
			SetWidth(ProgramHost.ScrollBarWidth);
		}
		if ((scrollBar != null) && (scrollBar.GetSize() != GetSize()))
		{
			scrollBar.SetSize(GetSize());
		}
	}
	/// <summary>
	/// Keeps a copy of the press so OnClick can check its button when the click event carries no
	/// mouse data.
	/// </summary>
	protected sealed override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
		lastMouseDown = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		base.OnMouseDown(e);
	}
	protected sealed override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
		base.OnMouseUp(e);
		lastMouseDown = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}
	/// <summary>
	/// Unless any button is accepted, right clicks are dropped: the button comes from the event
	/// args when they are MouseEventArgs, otherwise from the recorded press. Throws when neither
	/// source gives a button, meaning no press is recorded.
	/// </summary>
	protected sealed override void OnClick(System.EventArgs e) {
		MouseEventArgs mouseArgs = null;
		bool handled = false;
		if (!acceptAnyButton)
		{
			if (e is MouseEventArgs)
			{
				mouseArgs = e as MouseEventArgs;
				if (mouseArgs.Button == MouseButtons.Right)
					return;
			}
			else
				if ((Convert.ToInt32(lastMouseDown.X) >= Convert.ToInt32(0)) && (Convert.ToInt32(lastMouseDown.Y) >= Convert.ToInt32(0)))
				{
					if (lastMouseDown.Button == MouseButtons.Right)
						return;
				}
				else
				{
					throw new LimitFault();
				}
		}
		if (dispatchClicks)
		{
			ClickDispatcher.HandleClick(this, ref handled);
		}
		base.OnClick(e);
	}
	protected sealed override void OnDoubleClick(System.EventArgs e) {
		base.OnDoubleClick(e);
	}
	/// <summary>
	/// Only the first level suspends layout, but every call is forwarded to the bar, so its nesting
	/// tracks the panel's nesting once it is attached.
	/// </summary>
	public void BeginUpdate() {
		layoutDepth = Convert.ToInt32(layoutDepth + 1);
		if (Convert.ToInt32(layoutDepth) == Convert.ToInt32(1))
		{
			this.SuspendLayout();
		}
		if (scrollBar != null)
		{
			scrollBar.BeginUpdate();
		}
	}
	/// <summary>
	/// Decrements first, so an EndUpdate with no open level throws. Layout resumes, with a pending
	/// layout performed, only when the outermost level closes.
	/// </summary>
	public void EndUpdate() {
		layoutDepth = Convert.ToInt32(layoutDepth - 1);
		if (Convert.ToInt32(layoutDepth) < Convert.ToInt32(0))
		{
			throw new LimitFault();
		}
		if (scrollBar != null)
		{
			scrollBar.EndUpdate();
		}
		if (Convert.ToInt32(layoutDepth) == Convert.ToInt32(0))
		{
			this.ResumeLayout(true);
		}
	}
	public new void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds) { }
	/// <summary>
	/// Accepts one child only, which must be a SyncScrollBar, and only while the panel has no
	/// controls. The child's depth must match the panel's (plus one when pinned). A shallower child
	/// gets BeginUpdate calls for the missing levels, for example panel 1 and child 0 gives one
	/// call, while a deeper child throws.
	/// </summary>
	public void AddChild(IHostContainer child) {
		int missingDepth = Convert.ToInt32(0);
		int pinnedOffset = Convert.ToInt32(0);
		if (Convert.ToInt32(this.Controls.Count) > Convert.ToInt32(0))
		{
			throw new LimitFault();
		}
		if (child == null)
		{
			throw new LimitFault();
		}
		if (!(child is SyncScrollBar))
		{
			throw new LimitFault();
		}
		if (child is IPinnable && ((IPinnable)child).IsPinned())
		{
			pinnedOffset = Convert.ToInt32(1);
		}
		if (Convert.ToInt32(layoutDepth + pinnedOffset) != Convert.ToInt32(child.GetLayoutDepth()))
		{
			missingDepth = Convert.ToInt32(layoutDepth + pinnedOffset - child.GetLayoutDepth());
			if (Convert.ToInt32(missingDepth) > Convert.ToInt32(0))
			{
				for(System.Int32 
				__loopIndex = 0; __loopIndex < Convert.ToInt32(missingDepth); 
				__loopIndex += 1) {
						int level = __loopIndex;
					child.BeginUpdate();
				}
			}
			else
			{
				throw new LimitFault();
			}
		}
		this.Controls.Add((System.Windows.Forms.Control)(child));
	}
	public void SetBackground(System.Drawing.Color color) { }
	public int GetLayoutDepth() {
		return Convert.ToInt32(layoutDepth);
	}
	/// <summary>
	/// The panel reports itself as never selectable and never dragging.
	/// </summary>
	public bool IsSelectable() {
		return false;
	}
	public bool IsDragging() {
		return false;
	}
	/// <summary>
	/// Reflects Visible, which is also false when a parent is hidden. IsShown reports only the
	/// panel's own request.
	/// </summary>
	public bool IsVisible() {
		return Convert.ToBoolean(this.Visible);
	}
	public bool IsShown() {
		return Convert.ToBoolean(shownFlag);
	}
	/// <summary>
	/// Show and Hide touch Visible only when the requested state actually changes.
	/// </summary>
	public new void Show() {
		if (!shownFlag)
		{
			shownFlag = true;
			this.Visible = Convert.ToBoolean(true);
		}
	}
	public new void Hide() {
		if (shownFlag)
		{
			shownFlag = false;
			this.Visible = Convert.ToBoolean(false);
		}
	}
	public void ToggleShown() {
		if (!shownFlag)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}
	public void SetShown(bool shown) {
		if (shown)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}
	/// <summary>
	/// Reflects Enabled, which also depends on the parent chain. IsEnabledFlag reports only the
	/// panel's own request.
	/// </summary>
	public bool IsControlEnabled() {
		return Convert.ToBoolean(this.Enabled);
	}
	public bool IsEnabledFlag() {
		return Convert.ToBoolean(enabledFlag);
	}
	public void Enable() {
		if (!enabledFlag)
		{
			enabledFlag = true;
			this.Enabled = Convert.ToBoolean(true);
		}
	}
	public void Disable() {
		if (enabledFlag)
		{
			enabledFlag = false;
			this.Enabled = Convert.ToBoolean(false);
		}
	}
	public void ToggleEnabled() {
		if (!enabledFlag)
		{
			Enable();
		}
		else
		{
			Disable();
		}
	}
	public void SetEnabled(bool enabled) {
		if (enabled)
		{
			Enable();
		}
		else
		{
			Disable();
		}
	}
	/// <summary>
	/// The first level saves the current cursor and swaps in the blank cursor. It sends the cursor
	/// message to the panel itself so WndProc applies the blank cursor at once. Every level, not
	/// just the first, asks the bar to hold its cursor.
	/// </summary>
	public void BeginHighlight() {
		highlightDepth = Convert.ToInt32(highlightDepth + 1);
		if (Convert.ToInt32(highlightDepth) == Convert.ToInt32(1))
		{
			savedCursor = activeCursor;
			activeCursor = ProgramHost.BlankCursor;
			if (this.Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(this.Handle, Convert.ToInt32(32), this.Handle, (System.IntPtr)1);
			}
		}
		scrollBar.HoldCursor();
	}
	/// <summary>
	/// Decrements first, so an EndHighlight with no open level throws. Every level releases the
	/// bar's cursor. The saved cursor comes back only when the outermost level closes, again pushed
	/// through the cursor message.
	/// </summary>
	public void EndHighlight() {
		highlightDepth = Convert.ToInt32(highlightDepth - 1);
		if (Convert.ToInt32(highlightDepth) < Convert.ToInt32(0))
		{
			throw new LimitFault();
		}
		scrollBar.ReleaseCursor();
		if (Convert.ToInt32(highlightDepth) == Convert.ToInt32(0))
		{
			activeCursor = savedCursor;
			if (this.Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(this.Handle, Convert.ToInt32(32), this.Handle, (System.IntPtr)1);
			}
		}
	}
	/// <summary>
	/// While highlighted, returns the cursor that will be restored rather than the blank cursor.
	/// </summary>
	public System.Windows.Forms.Cursor GetCursor() {
		if (activeCursor == ProgramHost.BlankCursor)
		{
			return savedCursor;
		}
		return activeCursor;
	}
	/// <summary>
	/// Rejects null and the blank cursor, since the blank cursor is reserved for highlighting.
	/// During a highlight the new cursor is only stored and takes effect when the highlight ends.
	/// Otherwise it is applied at once.
	/// </summary>
	public void SetCursor(System.Windows.Forms.Cursor cursor) {
		if (cursor == null)
		{
			throw new IndexFault();
		}
		if (cursor == ProgramHost.BlankCursor)
		{
			throw new IndexFault();
		}
		if (activeCursor == ProgramHost.BlankCursor)
		{
			savedCursor = cursor;
		}
		else
		{
			activeCursor = cursor;
			if (this.Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(this.Handle, Convert.ToInt32(32), this.Handle, (System.IntPtr)1);
			}
		}
	}
	public int GetHighlightDepth() {
		return Convert.ToInt32(highlightDepth);
	}
	/// <summary>
	/// Applies activeCursor on the same message number that the cursor methods send, before default
	/// handling runs. Every message still reaches the base WndProc.
	/// </summary>
	protected sealed override void WndProc(ref System.Windows.Forms.Message message) {
		int messageId = message.Msg;
		if (Convert.ToInt32(messageId) == Convert.ToInt32(32))
		{
			if (this.Cursor != activeCursor)
			{
				this.Cursor = activeCursor;
			}
			base.WndProc(ref message);
			return;
		}
		base.WndProc(ref message);
	}
}
