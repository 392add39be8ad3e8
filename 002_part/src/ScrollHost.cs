/// <summary>
/// Maps a caller-facing integer range onto a single SyncedScrollBar child whose own range always
/// starts at zero, and keeps the bar's maximum, large step, position and enabled state in step with
/// that range. Every factory method funnels into CreateCore, which builds the panel and then adds
/// it to the given container. The constructor registers each new instance in a shared static array
/// guarded by a spin lock. Two nesting counters run through the class: layoutDepth pairs
/// Begin/EndLayoutUpdate calls and must agree with the child's own depth, and waitDepth pairs
/// Push/PopWaitCursor calls. Height is held at ProgramHost.ScrollBarHeight, and panel and bar sizes
/// follow each other.
/// </summary>
internal sealed class ScrollHost : System.Windows.Forms.Panel, IHostContainer {

	/// <summary>
	/// Guards every read and write of the instances array in Register.
	/// </summary>
	private static SpinLock registryLock;
	/// <summary>
	/// Registry of constructed hosts; free slots are null, and the array grows in blocks of 1024
	/// when full.
	/// </summary>
	private static ScrollHost[] instances;
	/// <summary>
	/// Number of unmatched PushWaitCursor calls; the blank cursor is in force while it is above
	/// zero.
	/// </summary>
	private int waitDepth;
	private bool allowRightClick;
	private SyncedScrollBar scrollBar;
	private int minValue;
	private int maxValue;
	/// <summary>
	/// Number of unmatched BeginLayoutUpdate calls; AddItem and OnControlAdded compare it with the
	/// child's depth.
	/// </summary>
	private int layoutDepth;

	static ScrollHost() {
		ScrollHost.registryLock = new SpinLock();

		ScrollHost.instances = new ScrollHost[1024];
		for (int i = 0; i < ScrollHost.instances.Length; i++) {
			ScrollHost.instances[i] = null;
		}
	}

	/// <summary>
	/// Defaults: range 0..0, small step 1, divisor 10, value 0, active, shown, clicks dispatched,
	/// right clicks ignored, flagged, large step 5; with min equal to max the bar starts logically
	/// disabled.
	/// </summary>
	internal static ScrollHost Create(IHostContainer container, System.Drawing.Point location, int width) {

		return ScrollHost.CreateCore(container, location, width, 0, 0, 1, 10, 0, true, true, true, false, true, 5);
	}

	internal static ScrollHost CreateRanged(IHostContainer container, System.Drawing.Point location, int width, int minimum, int maximum, int smallStep, int divisor, int value) {

		return ScrollHost.CreateCore(container, location, width, minimum, maximum, smallStep, divisor, value, true, true, true, false, true, 5);
	}

	internal static ScrollHost CreateToggled(IHostContainer container, System.Drawing.Point location, int width, int minimum, int maximum, int smallStep, int divisor, int value, bool active) {

		return ScrollHost.CreateCore(container, location, width, minimum, maximum, smallStep, divisor, value, active, true, true, false, true, 5);
	}

	internal static ScrollHost CreateWithFlags(IHostContainer container, System.Drawing.Point location, int width, int minimum, int maximum, int smallStep, int divisor, int value, bool active, bool shown) {

		return ScrollHost.CreateCore(container, location, width, minimum, maximum, smallStep, divisor, value, active, shown, true, false, true, 5);
	}

	internal static ScrollHost CreateWithOptions(IHostContainer container, System.Drawing.Point location, int width, int minimum, int maximum, int smallStep, int divisor, int value, bool active, bool shown, bool dispatchClicks) {

		return ScrollHost.CreateCore(container, location, width, minimum, maximum, smallStep, divisor, value, active, shown, dispatchClicks, false, true, 5);
	}

	internal static ScrollHost CreateWithStyle(IHostContainer container, System.Drawing.Point location, int width, int minimum, int maximum, int smallStep, int divisor, int value, bool active, bool shown, bool dispatchClicks, bool allowRightClick) {

		return ScrollHost.CreateCore(container, location, width, minimum, maximum, smallStep, divisor, value, active, shown, dispatchClicks, allowRightClick, true, 5);
	}

	internal static ScrollHost CreateWithAll(IHostContainer container, System.Drawing.Point location, int width, int minimum, int maximum, int smallStep, int divisor, int value, bool active, bool shown, bool dispatchClicks, bool allowRightClick, bool flagged) {

		return ScrollHost.CreateCore(container, location, width, minimum, maximum, smallStep, divisor, value, active, shown, dispatchClicks, allowRightClick, flagged, 5);
	}

	/// <summary>
	/// A null container throws IndexFault before anything is built; the host is fully constructed
	/// and registered before container.AddItem runs.
	/// </summary>
	internal static ScrollHost CreateCore(IHostContainer container, System.Drawing.Point location, int width, int minimum, int maximum, int smallStep, int divisor, int value, bool active, bool shown, bool dispatchClicks, bool allowRightClick, bool flagged, int step) {

		ScrollHost host;

		if (container == null) {
			throw new IndexFault();
		}
		host = new ScrollHost(location, width, minimum, maximum, smallStep, divisor, value, active, shown, dispatchClicks, allowRightClick, flagged, step);
		container.AddItem(host);

		return host;
	}

	/// <summary>
	/// Cursor to put back when the last wait level is popped, or the cursor set while waiting.
	/// </summary>
	private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;
	/// <summary>
	/// Cursor the WndProc override applies; equals ProgramHost.BlankCursor while waitDepth is above
	/// zero.
	/// </summary>
	private System.Windows.Forms.Cursor activeCursor = System.Windows.Forms.Cursors.Default;
	/// <summary>
	/// Cleared at the end of the constructor, after which OnControlAdded rejects any new child.
	/// </summary>
	private bool initializing = true;
	private bool dispatchClicks = true;
	private bool shown = true;
	private bool active = true;
	private int stepDivisor = 10;
	private int largeStep = 5;
	private int smallStep = 1;
	/// <summary>
	/// Sentinel press at (-1, -1) means no press is recorded; OnClick reads it when the click
	/// carries no mouse data.
	/// </summary>
	private System.Windows.Forms.MouseEventArgs lastMouseDown = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -1, -1, 0);

	internal ScrollHost(System.Drawing.Point location, int width, int minimum, int maximum, int smallStep, int divisor, int value, bool active, bool shown, bool dispatchClicks, bool allowRightClick, bool flagged, int step) {

		// Preconditions: width at least 1, minimum no greater than maximum, value within them,
		// small step not negative, divisor and large step at least 1; each failure throws
		// IndexFault.
		if (width < 1) {
			throw new IndexFault();
		}
		if (minimum > maximum) {
			throw new IndexFault();
		}
		if (value < minimum || value > maximum) {
			throw new IndexFault();
		}
		if (smallStep < 0) {
			throw new IndexFault();
		}
		if (divisor < 1) {
			throw new IndexFault();
		}
		if (step < 1) {
			throw new IndexFault();
		}

		// Opened before the scroll bar exists, so this level only suspends the panel's own layout;
		// it is closed by EndLayoutUpdate below.
		this.BeginLayoutUpdate();
		this.SetHeight(ProgramHost.ScrollBarHeight);
		this.SetStyle(System.Windows.Forms.ControlStyles.Selectable, true);
		base.TabStop = true;

		this.largeStep = step;
		this.stepDivisor = divisor;
		this.smallStep = smallStep;
		// Both bounds start at zero so the SetMaxValue and SetMinValue calls below see a change
		// and push the range to the bar.
		this.minValue = 0;
		this.maxValue = 0;
		this.scrollBar = SyncedScrollBar.CreateCore(this, true, true, flagged);
		this.scrollBar.SetLocation(new System.Drawing.Point(0, 0));
		this.scrollBar.SetWidth(this.GetWidth());
		this.scrollBar.Show();
		this.scrollBar.SizeChanged += new System.EventHandler(OnScrollBarSizeChanged);
		this.scrollBar.SetSmallStep(smallStep);
		// Maximum goes first. For -5..5: SetMaxValue(5) gives bar maximum 5, then SetMinValue(-5)
		// gives 10. For -10..-3: SetMaxValue(-3) falls below min 0 and collapses both bounds to
		// -3, then SetMinValue(-10) widens to a bar maximum of 7.
		this.SetMaxValue(maximum);
		this.SetMinValue(minimum);
		// Set only after the range is final, so the value converts to the right offset from
		// minValue.
		this.SetScrollPosition(value);
		if (this.maxValue == this.minValue) {
			this.scrollBar.DisableLogically();
		}
		else {
			this.scrollBar.EnableLogically();
		}

		this.SetLocation(location);
		this.SetWidth(width);
		this.SetActive(active);
		this.SetShown(shown);
		this.dispatchClicks = dispatchClicks;
		this.allowRightClick = allowRightClick;

		this.EndLayoutUpdate();
		// Registration comes after layout resumes; clearing initializing next closes the window
		// for adding children.
		Register(this);
		this.initializing = false;
	}

	/// <summary>
	/// Stores the host in the first free slot. A duplicate raises LimitFault inside the try, which
	/// the catch swallows after releasing the lock, so a second registration of the same host is
	/// ignored.
	/// </summary>
	private static void Register(ScrollHost host) {

		int token = 0;
		ScrollHost[] previous = null;

		if (host == null) {
			throw new IndexFault();
		}

		try {
			// Spins until Acquire hands out a non-zero token, which Release later needs.
			do {
				ScrollHost.registryLock.Acquire(ref token);
			} while (token == 0);

			for (int i = 0; i < ScrollHost.instances.Length; i++) {
				if (ScrollHost.instances[i] == host) {
					throw new LimitFault();
				}
			}

			for (int i = 0; i < ScrollHost.instances.Length; i++) {
				if (ScrollHost.instances[i] == null) {
					ScrollHost.instances[i] = host;
					ScrollHost.registryLock.Release(token);
					return;
				}
			}

			// No free slot: grow by 1024, copy the old entries, clear the old array, and place the
			// host at the first new index, e.g. index 1024 when growing from 1024 to 2048.
			previous = ScrollHost.instances;
			ScrollHost.instances = new ScrollHost[previous.Length + 1024];
			for (int i = 0; i < previous.Length; i++) {
				ScrollHost.instances[i] = previous[i];
				previous[i] = null;
			}

			ScrollHost.instances[previous.Length] = host;
			for (int i = previous.Length + 1; i < ScrollHost.instances.Length; i++) {
				ScrollHost.instances[i] = null;
			}
			previous = null;

			ScrollHost.registryLock.Release(token);
		}
		catch (System.Exception) {
			// Releases only when the lock was actually taken; every exception is swallowed here,
			// so only a null host makes Register throw.
			if (token != 0) {
				ScrollHost.registryLock.Release(token);
			}
		}
	}

	public System.Drawing.Point GetLocation() {

		return this.Location;
	}

	public System.Drawing.Size GetSize() {

		return this.Size;
	}

	public void SetLocation(System.Drawing.Point location) {

		this.Location = location;
	}

	/// <summary>
	/// Both dimensions change inside one layout update so they apply in a single pass;
	/// OnSizeChanged then forces the height back to ProgramHost.ScrollBarHeight.
	/// </summary>
	public void SetSize(System.Drawing.Size size) {

		if (size.Width != this.GetWidth() || size.Height != this.GetHeight()) {
			this.BeginLayoutUpdate();
			this.SetWidth(size.Width);
			this.SetHeight(size.Height);
			this.EndLayoutUpdate();
		}
	}

	public void SetWidth(int width) {

		if (width < 1) {
			throw new IndexFault();
		}
		this.Width = width;
	}

	public void SetHeight(int height) {

		if (height < 1) {
			throw new IndexFault();
		}
		this.Height = height;
	}

	public int GetWidth() {

		return this.Width;
	}

	public int GetHeight() {

		return this.Height;
	}

	public bool IsShown() {

		return this.shown;
	}

	/// <summary>
	/// shown records the requested state separately from Visible, which WinForms also ties to the
	/// parent's visibility.
	/// </summary>
	public void Show() {

		if (!this.shown) {
			this.shown = true;
			this.Visible = true;
		}
	}

	public void Hide() {

		if (this.shown) {
			this.shown = false;
			this.Visible = false;
		}
	}

	public void ToggleShown() {

		if (!this.shown) {
			this.Show();
		}
		else {
			this.Hide();
		}
	}

	public void SetShown(bool shown) {

		if (shown) {
			this.Show();
		}
		else {
			this.Hide();
		}
	}

	public bool IsEnabled() {

		return this.Enabled;
	}

	public bool IsVisible() {

		return this.Visible;
	}

	public bool IsActive() {

		return this.active;
	}

	/// <summary>
	/// active mirrors the requested Enabled state in the same way shown mirrors Visible.
	/// </summary>
	public void Activate() {

		if (!this.active) {
			this.active = true;
			this.Enabled = true;
		}
	}

	public void Deactivate() {

		if (this.active) {
			this.active = false;
			this.Enabled = false;
		}
	}

	public void ToggleActive() {

		if (!this.active) {
			this.Activate();
		}
		else {
			this.Deactivate();
		}
	}

	public void SetActive(bool active) {

		if (active) {
			this.Activate();
		}
		else {
			this.Deactivate();
		}
	}

	/// <summary>
	/// Sets the unit to which the bar's large step is rounded, then recomputes that step from the
	/// current range; an unchanged value returns early.
	/// </summary>
	internal void SetStep(int step) {

		int count = 0;
		int rounded = 0;

		if (step < 1) {
			throw new IndexFault();
		}
		if (step == this.largeStep) {
			return;
		}

		this.largeStep = step;
		// All three branches compute the same span, max minus min. Large step = span / divisor, at
		// least smallStep, rounded up to a multiple of largeStep. Range 0..73, divisor 10, step 5:
		// count 7, 7/5 = 1, remainder 2 adds 1, giving 2 * 5 = 10.
		if (this.minValue >= 0) {
			count = (this.maxValue - this.minValue) / this.stepDivisor;
			count = count < this.smallStep ? this.smallStep : count;
			rounded = count / this.largeStep;
			rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
			rounded = rounded * this.largeStep;
			this.scrollBar.SetLargeStep(rounded);
		}
		else if (this.maxValue >= 0) {
			count = (this.maxValue + (-this.minValue)) / this.stepDivisor;
			count = count < this.smallStep ? this.smallStep : count;
			rounded = count / this.largeStep;
			rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
			rounded = rounded * this.largeStep;
			this.scrollBar.SetLargeStep(rounded);
		}
		else {
			count = (this.maxValue - this.minValue) / this.stepDivisor;
			count = count < this.smallStep ? this.smallStep : count;
			rounded = count / this.largeStep;
			rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
			rounded = rounded * this.largeStep;
			this.scrollBar.SetLargeStep(rounded);
		}
	}

	/// <summary>
	/// A maximum at or above minValue becomes the new upper bound and resizes the bar; one below
	/// minValue collapses the range to that single value and disables the bar.
	/// </summary>
	internal void SetMaxValue(int newMax) {

		int count = 0;
		int rounded = 0;

		if (newMax >= this.minValue) {
			// Unchanged maximum: only the enabled state is refreshed, e.g. after the constructor's
			// first call.
			if (this.maxValue == newMax) {
				if (this.maxValue == this.minValue) {
					this.scrollBar.DisableLogically();
				}
				else {
					this.scrollBar.EnableLogically();
				}
			}
			else {
				this.maxValue = newMax;
				// Bar maximum is the span max minus min; the middle branch writes it as max +
				// (-min), the same number.
				if (this.minValue >= 0) {
					this.scrollBar.SetMaximum(this.maxValue - this.minValue, false);
					count = (this.maxValue - this.minValue) / this.stepDivisor;
					count = count < this.smallStep ? this.smallStep : count;
					rounded = count / this.largeStep;
					rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
					rounded = rounded * this.largeStep;
					this.scrollBar.SetLargeStep(rounded);
				}
				else if (this.maxValue >= 0) {
					this.scrollBar.SetMaximum(this.maxValue + (-this.minValue), false);
					count = (this.maxValue + (-this.minValue)) / this.stepDivisor;
					count = count < this.smallStep ? this.smallStep : count;
					rounded = count / this.largeStep;
					rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
					rounded = rounded * this.largeStep;
					this.scrollBar.SetLargeStep(rounded);
				}
				else {
					this.scrollBar.SetMaximum(this.maxValue - this.minValue, false);
					count = (this.maxValue - this.minValue) / this.stepDivisor;
					count = count < this.smallStep ? this.smallStep : count;
					rounded = count / this.largeStep;
					rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
					rounded = rounded * this.largeStep;
					this.scrollBar.SetLargeStep(rounded);
				}
				if (this.maxValue == this.minValue) {
					this.scrollBar.DisableLogically();
				}
				else {
					this.scrollBar.EnableLogically();
				}
			}
		}
		else {
			// Collapsed range: the large step comes from count 0 raised to smallStep, e.g.
			// smallStep 1 and largeStep 5 give 5; skipped when the bar maximum is already 0.
			this.maxValue = newMax;
			this.minValue = newMax;
			if (this.scrollBar.GetCheckedMaximum() != 0) {
				this.scrollBar.SetMaximum(0, false);
				count = 0;
				count = count < this.smallStep ? this.smallStep : count;
				rounded = count / this.largeStep;
				rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
				rounded = rounded * this.largeStep;
				this.scrollBar.SetLargeStep(rounded);
			}
			this.scrollBar.DisableLogically();
		}
	}

	/// <summary>
	/// Mirror of SetMaxValue: a minimum above maxValue collapses both bounds to it, otherwise the
	/// span and large step are recomputed.
	/// </summary>
	internal void SetMinValue(int newMin) {

		int count = 0;
		int rounded = 0;

		if (newMin <= this.maxValue) {
			if (this.minValue == newMin) {
				if (this.maxValue == this.minValue) {
					this.scrollBar.DisableLogically();
				}
				else {
					this.scrollBar.EnableLogically();
				}
			}
			else {
				this.minValue = newMin;
				if (this.minValue >= 0) {
					this.scrollBar.SetMaximum(this.maxValue - this.minValue, false);
					count = (this.maxValue - this.minValue) / this.stepDivisor;
					count = count < this.smallStep ? this.smallStep : count;
					rounded = count / this.largeStep;
					rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
					rounded = rounded * this.largeStep;
					this.scrollBar.SetLargeStep(rounded);
				}
				else if (this.maxValue >= 0) {
					this.scrollBar.SetMaximum(this.maxValue + (-this.minValue), false);
					count = (this.maxValue + (-this.minValue)) / this.stepDivisor;
					count = count < this.smallStep ? this.smallStep : count;
					rounded = count / this.largeStep;
					rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
					rounded = rounded * this.largeStep;
					this.scrollBar.SetLargeStep(rounded);
				}
				else {
					this.scrollBar.SetMaximum(this.maxValue - this.minValue, false);
					count = (this.maxValue - this.minValue) / this.stepDivisor;
					count = count < this.smallStep ? this.smallStep : count;
					rounded = count / this.largeStep;
					rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
					rounded = rounded * this.largeStep;
					this.scrollBar.SetLargeStep(rounded);
				}
				if (this.maxValue == this.minValue) {
					this.scrollBar.DisableLogically();
				}
				else {
					this.scrollBar.EnableLogically();
				}
			}
		}
		else {
			this.maxValue = newMin;
			this.minValue = newMin;
			if (this.scrollBar.GetCheckedMaximum() != 0) {
				this.scrollBar.SetMaximum(0, false);
				count = 0;
				count = count < this.smallStep ? this.smallStep : count;
				rounded = count / this.largeStep;
				rounded += count - (rounded * this.largeStep) > 0 ? 1 : 0;
				rounded = rounded * this.largeStep;
				this.scrollBar.SetLargeStep(rounded);
			}
			this.scrollBar.DisableLogically();
		}
	}

	internal int GetMaxValue() {

		return this.maxValue;
	}

	internal int GetMinValue() {

		return this.minValue;
	}

	/// <summary>
	/// Converts the bar's zero-based value back to the caller's range by adding minValue in every
	/// branch; min -5 and bar value 3 give -2.
	/// </summary>
	internal int GetScrollPosition() {

		if (this.minValue >= 0) {
			return this.scrollBar.GetLogicalValue() + this.minValue;
		}
		else if (this.maxValue >= 0) {
			return this.scrollBar.GetLogicalValue() - (-this.minValue);
		}
		else {
			return this.scrollBar.GetLogicalValue() + this.minValue;
		}
	}

	/// <summary>
	/// Clamps before converting: below min gives bar value 0, above max gives the span, otherwise
	/// position minus min; with -5..5, position 12 gives 10. The bar is only written when its value
	/// differs.
	/// </summary>
	internal void SetScrollPosition(int position) {

		if (position < this.minValue) {
			if (this.scrollBar.GetLogicalValue() != 0) {
				this.scrollBar.SetValueTracked(0);
			}
		}
		else if (position > this.maxValue) {
			if (this.minValue >= 0) {
				if (this.scrollBar.GetLogicalValue() != this.maxValue - this.minValue) {
					this.scrollBar.SetValueTracked(this.maxValue - this.minValue);
				}
			}
			else if (this.maxValue >= 0) {
				if (this.scrollBar.GetLogicalValue() != this.maxValue + (-this.minValue)) {
					this.scrollBar.SetValueTracked(this.maxValue + (-this.minValue));
				}
			}
			else {
				if (this.scrollBar.GetLogicalValue() != this.maxValue - this.minValue) {
					this.scrollBar.SetValueTracked(this.maxValue - this.minValue);
				}
			}
		}
		else if (this.minValue >= 0) {
			if (this.scrollBar.GetLogicalValue() != position - this.minValue) {
				this.scrollBar.SetValueTracked(position - this.minValue);
			}
		}
		else if (this.maxValue >= 0) {
			if (this.scrollBar.GetLogicalValue() != position + (-this.minValue)) {
				this.scrollBar.SetValueTracked(position + (-this.minValue));
			}
		}
		else {
			if (this.scrollBar.GetLogicalValue() != position - this.minValue) {
				this.scrollBar.SetValueTracked(position - this.minValue);
			}
		}
	}

	internal bool CanScroll() {

		return this.scrollBar.IsThumbPositionPending();
	}

	/// <summary>
	/// Wraps the handler in a ScrollEventHandler and subscribes it to the bar's Scroll event, so
	/// listeners see the bar's zero-based values, not the caller's range.
	/// </summary>
	internal void AddScrollListener(ScrollHandler listener) {

		this.scrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(listener);
	}

	internal void RemoveScrollListener(ScrollHandler listener) {

		this.scrollBar.Scroll -= new System.Windows.Forms.ScrollEventHandler(listener);
	}

	/// <summary>
	/// Keeps the panel width equal to the bar's; with OnSizeChanged pushing the panel size to the
	/// bar, the inequality checks end the back-and-forth once both match.
	/// </summary>
	private void OnScrollBarSizeChanged(object sender, System.EventArgs e) {

		if (this.GetWidth() != this.scrollBar.GetWidth()) {
			this.SetWidth(this.scrollBar.GetWidth());
		}
	}

	/// <summary>
	/// Children may be added only during construction; an unpinned child must share this panel's
	/// layout depth, a pinned one must be one level deeper, matching what AddItem prepares.
	/// </summary>
	protected sealed override void OnControlAdded(System.Windows.Forms.ControlEventArgs e) {

		base.OnControlAdded(e);
		if (!this.initializing) {
			throw new LimitFault();
		}

		if (this.layoutDepth != (e.Control as IHostContainer).GetLayoutDepth() && !(e.Control is IPinnable)) {
			throw new LimitFault();
		}

		if (this.layoutDepth != (e.Control as IHostContainer).GetLayoutDepth() - 1 && e.Control is IPinnable && (e.Control as IPinnable).IsPinned()) {
			throw new LimitFault();
		}

		if (this.layoutDepth != (e.Control as IHostContainer).GetLayoutDepth() && e.Control is IPinnable && !(e.Control as IPinnable).IsPinned()) {
			throw new LimitFault();
		}
	}

	/// <summary>
	/// Removing any control other than the scroll bar throws LimitFault.
	/// </summary>
	protected sealed override void OnControlRemoved(System.Windows.Forms.ControlEventArgs e) {

		base.OnControlRemoved(e);

		if (e.Control != null && e.Control != this.scrollBar) {
			throw new LimitFault();
		}
	}

	protected sealed override void OnSizeChanged(System.EventArgs e) {

		base.OnSizeChanged(e);

		// SetHeight raises SizeChanged again; the second pass finds the height correct and only
		// syncs the bar size.
		if (this.GetHeight() != ProgramHost.ScrollBarHeight) {
			this.SetHeight(ProgramHost.ScrollBarHeight);
		}

		if (this.scrollBar != null && this.scrollBar.GetSize() != this.GetSize()) {
			this.scrollBar.SetSize(this.GetSize());
		}
	}

	protected sealed override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {

		// A copy of the press is kept so OnClick can tell which button was used when its event
		// carries no mouse data.
		this.lastMouseDown = new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		base.OnMouseDown(e);
	}

	protected sealed override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {

		base.OnMouseUp(e);
		// Back to the sentinel after base handlers run, so a later click without a press is
		// detected.
		this.lastMouseDown = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -1, -1, 0);
	}

	protected sealed override void OnClick(System.EventArgs e) {

		System.Windows.Forms.MouseEventArgs mouseArgs = null;
		bool handled = false;

		// With right clicks disallowed, a right-button click returns before dispatch and before
		// Click subscribers; a click with no mouse data and no recorded press throws LimitFault.
		if (!this.allowRightClick) {
			if (e is System.Windows.Forms.MouseEventArgs) {
				mouseArgs = e as System.Windows.Forms.MouseEventArgs;
				if (mouseArgs.Button == System.Windows.Forms.MouseButtons.Right) {
					return;
				}
			}
			else if (this.lastMouseDown.X >= 0 && this.lastMouseDown.Y >= 0) {
				if (this.lastMouseDown.Button == System.Windows.Forms.MouseButtons.Right) {
					return;
				}
			}
			else {
				throw new LimitFault();
			}
		}
		// The dispatcher runs before base.OnClick, so it sees the click ahead of Click
		// subscribers.
		if (this.dispatchClicks) {
			ClickDispatcher.Dispatch(this, ref handled);
		}

		base.OnClick(e);
	}

	protected sealed override void OnDoubleClick(System.EventArgs e) {

		base.OnDoubleClick(e);
	}

	/// <summary>
	/// Only the outermost call suspends layout, but the bar gets BeginUpdate at every level so its
	/// nesting tracks this panel's.
	/// </summary>
	public void BeginLayoutUpdate() {

		this.layoutDepth++;

		if (this.layoutDepth == 1) {
			this.SuspendLayout();
		}

		if (this.scrollBar != null) {
			this.scrollBar.BeginUpdate();
		}
	}

	/// <summary>
	/// Unbalanced calls throw IndexFault; layout resumes with a layout pass only when the outermost
	/// level closes.
	/// </summary>
	public void EndLayoutUpdate() {

		this.layoutDepth--;

		if (this.layoutDepth < 0) {
			throw new IndexFault();
		}

		if (this.scrollBar != null) {
			this.scrollBar.EndUpdate();
		}

		if (this.layoutDepth == 0) {
			this.ResumeLayout(true);
		}
	}

	public void DrawOverlay(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds) {

	}

	/// <summary>
	/// Accepts exactly one child, which must be a SyncedScrollBar. A shallower child is raised to
	/// this depth, plus one if pinned, by calling its BeginLayoutUpdate; e.g. panel depth 1 and
	/// unpinned child at 0 gives one call. A deeper child throws LimitFault.
	/// </summary>
	public void AddItem(IHostContainer item) {

		int missing = 0;
		int pinnedOffset = 0;

		if (this.Controls.Count > 0) {
			throw new IndexFault();
		}
		if (item == null) {
			throw new IndexFault();
		}

		if (!(item is SyncedScrollBar)) {
			throw new IndexFault();
		}
		if (item is IPinnable && (item as IPinnable).IsPinned()) {
			pinnedOffset = 1;
		}
		if (this.layoutDepth + pinnedOffset != item.GetLayoutDepth()) {
			missing = this.layoutDepth + pinnedOffset - item.GetLayoutDepth();
			if (missing > 0) {
				for (int i = 0; i < missing; i++) {
					item.BeginLayoutUpdate();
				}
			}
			else {
				throw new LimitFault();
			}
		}

		this.Controls.Add(item as System.Windows.Forms.Control);
	}

	public void SetBackdropColor(System.Drawing.Color color) {

	}

	public int GetLayoutDepth() {

		return this.layoutDepth;
	}

	public bool CanDrag() {

		return false;
	}

	public bool HasHoverState() {

		return false;
	}

	/// <summary>
	/// The first level saves the active cursor and switches to the blank one, then sends the
	/// message WndProc handles so the change shows at once; every level also locks the bar's
	/// cursor.
	/// </summary>
	public void PushWaitCursor() {

		this.waitDepth++;

		if (this.waitDepth == 1) {
			this.savedCursor = this.activeCursor;
			this.activeCursor = ProgramHost.BlankCursor;
			if (this.Handle != System.IntPtr.Zero) {
				NativeMethods.SendMessage(this.Handle, 0x20, this.Handle, (System.IntPtr)1);
			}
		}

		this.scrollBar.LockCursor();
	}

	/// <summary>
	/// Every level unlocks the bar's cursor; the last level restores the saved cursor and sends the
	/// same message to apply it.
	/// </summary>
	public void PopWaitCursor() {

		this.waitDepth--;

		if (this.waitDepth < 0) {
			throw new IndexFault();
		}

		this.scrollBar.UnlockCursor();

		if (this.waitDepth == 0) {
			this.activeCursor = this.savedCursor;
			if (this.Handle != System.IntPtr.Zero) {
				NativeMethods.SendMessage(this.Handle, 0x20, this.Handle, (System.IntPtr)1);
			}
		}
	}

	/// <summary>
	/// While waiting, returns the cursor that will come back after the last PopWaitCursor rather
	/// than the blank one.
	/// </summary>
	public System.Windows.Forms.Cursor GetCursor() {

		if (this.activeCursor == ProgramHost.BlankCursor) {
			return this.savedCursor;
		}
		else {
			return this.activeCursor;
		}
	}

	/// <summary>
	/// While waiting, only the saved cursor changes, so the new cursor appears after the last
	/// PopWaitCursor; null and the blank cursor are rejected.
	/// </summary>
	public void SetCursor(System.Windows.Forms.Cursor cursor) {

		if (cursor == null) {
			throw new IndexFault();
		}
		if (cursor == ProgramHost.BlankCursor) {
			throw new IndexFault();
		}

		if (this.activeCursor == ProgramHost.BlankCursor) {
			this.savedCursor = cursor;
		}
		else {
			this.activeCursor = cursor;
			if (this.Handle != System.IntPtr.Zero) {
				NativeMethods.SendMessage(this.Handle, 0x20, this.Handle, (System.IntPtr)1);
			}
		}
	}

	public int GetWaitDepth() {

		return this.waitDepth;
	}

	protected override sealed void WndProc(ref System.Windows.Forms.Message message) {

		switch (message.Msg) {
		// Applies activeCursor to the Cursor property before base handling, which lets the
		// wait-cursor methods take effect through SendMessage.
		case 0x20:
			if (this.Cursor != this.activeCursor) {
				this.Cursor = this.activeCursor;
			}
			base.WndProc(ref message);
			break;

		default:
			base.WndProc(ref message);
			break;
		}
	}

	/// <summary>
	/// Shares ScrollEventHandler's signature so AddScrollListener and RemoveScrollListener can wrap
	/// it in one.
	/// </summary>
	public delegate void ScrollHandler(object sender, System.Windows.Forms.ScrollEventArgs e);
}
