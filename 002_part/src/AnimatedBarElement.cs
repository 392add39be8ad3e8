using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Threading;

// Boxes represent graphical fancy bars. They visually behave like a boxes.

internal sealed class AnimatedBarElement: CanvasIcon, IHostContainer
{
	// Internal initializations.

	// The height of the component.

	internal const int BarHeight = 3;

	#region Internal static methods

	// Create a box, add it to the specified control,  in the specified point, with the specified size.

	internal static AnimatedBarElement Create(IHostContainer host, Point location, int width)
	{
		// Create the object.
		return Create(host, location, width, true, true);
	}

	// Create a box, add it to the specified control,  in the specified point, with the specified size, pickable by the mouse or not.

	internal static AnimatedBarElement Create(IHostContainer host, Point location, int width, bool enabled)
	{
		// Create the object.
		return Create(host, location, width, enabled, true);
	}

	// Create a box, add it to the specified control,  in the specified point, with the specified size, make it visible or
	// not, pickable by the mouse or not.

	internal static AnimatedBarElement Create(IHostContainer host, Point location, int width, bool enabled, bool visible)
	{
		// Create the object.
		AnimatedBarElement element = null;
		// The bar is attached to the host only after the constructor has registered it and
		// finished initialising.
		element = new AnimatedBarElement(host, location, width, enabled, visible);
		// Add it to the control.
		host.Attach(element);
		// Return it to the caller.
		return element;
	}

	#endregion

	#region Private static methods

	// Create the static list of all boxes and its lock.

	static AnimatedBarElement()
	{
		// This registry and lock are separate from SolidBarElement's, so each bar type has its own
		// list.
		registryLock = new SpinLock();
		registry = new AnimatedBarElement[1024];
		for(int index = 0; index < registry.Length; index++)
			registry[index] = null;
	}

	/// <summary>
	/// Same registration rule as the solid bar: a null element is rejected, duplicates raise
	/// LimitFault under the lock, the first free slot is reused, and otherwise the array grows by
	/// 1024.
	/// </summary>
	private static void Register(AnimatedBarElement element)
	{
		// A zero token means the lock is not held. The catch block uses this to decide whether to
		// release it.
		int lockToken = 0;
		AnimatedBarElement[] previous = null;

		if(element == null)
			throw new IndexFault();

		try
		{
			// Spins with no timeout until a nonzero token is obtained.
			do
				registryLock.due(ref lockToken);
			while(lockToken == 0);

			// The duplicate scan covers the whole array, including empty slots.
			for(int position = 0; position < registry.Length; position++)
				if((object) registry[position] == (object) element)
					throw new LimitFault();

			for(int index = 0; index < registry.Length; index++)
				if(registry[index] == null)
				{
					// This path returns early, so it releases the lock itself.
					registry[index] = element;
					registryLock.duf(lockToken);
					return;
				}

			// No room in registry.

			previous =  registry;
			// The array grows by 1024 slots. For example, 1024 full slots become 2048, and the new
			// element goes into index 1024.
			registry = new AnimatedBarElement[previous.Length + 1024];
			for(int position = 0; position < previous.Length; position++)
			{
				registry[position] = previous[position];
				// Old slots are cleared as they are copied, so the discarded array keeps no
				// references to elements.
				previous[position] = null;
			}
			registry[previous.Length] = element;
			for(int position = previous.Length + 1; position < registry.Length; position++)
				registry[position] = null;
			previous = null;
			registryLock.duf(lockToken);
		}
		catch(Exception)
		{
			// The lock is released only if it was acquired. Exceptions are caught here and do not
			// reach the caller.
			if(lockToken != 0)
				registryLock.duf(lockToken);
		}
	}

	#endregion

	#region Private methods

	// Step from left to right to we reach the maximum width.

	private void Step(object state)
	{
		// Check.
		if(animationStep != 0)
		{
			// Set the new state.
			animationStep++;
			// Wrap around.
			if(animationStep > GetWidth())
				animationStep = 1;
			// The box changed its position.
			changed = true;
			// We are not creating this line right now.
			if(updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
		}
	}

	#endregion

	#region Public methods

	// Start the animation, from left to right.

	public void StartAnimation()
	{
		// Starting is idempotent. The step goes to 1 before the timer starts, so the first tick
		// advances it to 2.
		if(animationStep == 0)
		{
			// Set the new state.
			animationStep = 1;
			// The box changed its position.
			changed = true;
			// We are not creating this line right now.
			if(updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
			// Start.
			animationTimer.dtx();
		}
	}

	// Finish the animation, the box continues to be shown, but the animation is stop.

	public void StopAnimation()
	{
		// The step is reset to zero before the timer is stopped, so a tick that fires in between
		// is ignored by Step.
		if(animationStep != 0)
		{
			// Set the new state.
			animationStep = 0;
			// Stop.
			animationTimer.dtw();
			// The box changed its position.
			changed = true;
			// We are not creating this line right now.
			if(updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
		}
	}

	#endregion

	#region Public box methods.

	// Return the box left upper corner.

	public Point GetLocation()
	{
		return location;
	}

	// Return the control which owns the box.

	public Control GetHost()
	{
		return host;
	}

	// Return the size of the box.

	public Size GetSize()
	{
		return size;
	}

	// Set the left upper corner of the box.

	public void SetLocation(Point value)
	{
		// Position and size changes notify the host with true. Other changes pass false.
		location = value;
		// The box was changed.
		changed = true;
		// We are not creating this line right now.
		if(!creating && updateDepth == 0)
			(host as IAutoSizable).M1(this, true);
	}

	// Set the size of the box, width and height.

	public void SetSize(Size value)
	{
		// Set values only in case of them being different from the current ones.

		if(value != size)
		{
			// Batched so that the host sees one notification for the combined width and height
			// change.
			BeginUpdate();
			try
			{
				SetWidth(value.Width);
				SetHeight(value.Height);
			}
			finally
			{
				EndUpdate();
			}
		}
	}

	/* Set the width of the box. This method verifies the current value before changing it.
	   */

	public void SetWidth(int value)
	{
		// Check.
		if(value < 1)
			throw new IndexFault();

		// Set values only in case of them being different from the current ones.
		if(value != size.Width)
		{
			// Batch system calls.
			BeginUpdate();
			// Update.
			size = new Size(value, size.Height);
			// End of batch.
			EndUpdate();
			// The box was changed.
			changed = true;
			// We are not creating this line right now.
			if(!creating && updateDepth == 0)
				(host as IAutoSizable).M1(this, true);
		}
	}

	/* Set the height of the box. This method verifies the current value before changing it. */

	public void SetHeight(int value)
	{
		// Check.
		if(value != 3)
			throw new IndexFault();

		// Set values only in case of them being different from the current ones.
		if(value != size.Height)
		{
			// Batch system calls.
			BeginUpdate();
			// Update.
			size = new Size(size.Width, value);
			// End of batch.
			EndUpdate();
			// The box was changed.
			changed = true;
			// We are not creating this line right now.
			if(!creating && updateDepth == 0)
				(host as IAutoSizable).M1(this, true);
		}
	}

	// Return the width of the box.

	public int GetWidth()
	{
		return size.Width;
	}
	
	// Return the height of the box.

	public int GetHeight()
	{
		return size.Height;
	}

	// Return if the box visible property is true.

	public bool IsVisible()
	{
		return visible;
	}

	// Make the box visible.

	public void Show()
	{
		if(!visible)
		{
			visible = true;
			// The box was changed.
			changed = true;
			// We are not creating this line right now.
			if(!creating && updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
		}
	}

	// Make the box not visible.

	public void Hide()
	{
		if(visible)
		{
			visible = false;
			// The box was changed.
			changed = true;
			// We are not creating this line right now.
			if(!creating && updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
		}
	}
	
	// Change the visible state of the box.

	public void ToggleVisible()
	{
		if(!visible)
		{
			Show();
			return;
		}

		Hide();
	}
	
	// Set the lines visible property. If the user asks to set it, it really does it, without checking the value.

	public void SetVisible(bool value)
	{
		if(value)
		{
			Show();
			return;
		}

		Hide();
	}
	
	// Return if the box visible property plus all graphical containers up to the surface base is true.

	public bool IsParentEnabled()
	{
		// This forwards to the host, which must also implement IHostContainer. The constructor
		// checks only IAutoSizable.
		return (host as IHostContainer).IsParentEnabled();
	}

	// Return if the line draw property is true.

	public bool IsParentShown()
	{
		return (host as IHostContainer).IsParentShown();
	}

	// If the box is pickable by the mouse.

	public bool IsEnabled()
	{
		return enabled;
	}
	
	// Make the box pickable by the mouse.

	public void Enable()
	{
		if(!enabled)
		{
			enabled = true;
			// The box was changed.
			changed = true;
			// We are not creating this box ridght now.
			if(!creating && updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
		}
	}

	// Make the box not pickable by the mouse.

	public void Disable()
	{
		if(enabled)
		{
			enabled = false;
			// The box was changed.
			changed = true;
			// We are not creating this box right now.
			if(!creating && updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
		}
	}

	// Change the box pickable by the mouse property.

	public void ToggleEnabled()
	{
		if(!enabled)
		{
			Enable();
			return;
		}

		Disable();
	}

	// Set the pickable property. If the user asks us to set it, It really does it.

	public void SetEnabled(bool value)
	{
		if(value)
		{
			Enable();
			return;
		}

		Disable();
	}

	#endregion

	#region Internal methods

	// Return the lines rectangle.

	internal Rectangle GetBounds()
	{
		return new Rectangle(location, size);
	}

	#endregion

	#region Public methods

	// Return if a point is inside the current box, only when the box is shown.

	public bool ContainsPoint(Point value)
	{
		// Hit testing needs the bar and its parents to be shown. The enabled flag is not checked.
		if(GetBounds().Contains(value))
		{
			if(IsVisible() && IsParentShown())
				return true;
			return false;
		}
		else
			return false;
	}


	#endregion

	#region Public methods that overwrite the base class behaviour

	// Draw the box in the control surface. The box may not be visible, in which case the method returns without doing it.

	public void Paint(Graphics graphics, System.Drawing.Rectangle clip)
	{
		// Check visibility.
		if(updateDepth == 0 && IsVisible() && IsParentShown() && clip.IntersectsWith(new Rectangle(location, size)))
			DrawBar(graphics, clip);
	}

	/// <summary>
	/// Clearing changed only happens when an actual draw is attempted, so a paint skipped during a
	/// batch leaves the change pending.
	/// </summary>
	private void DrawBar(Graphics graphics, System.Drawing.Rectangle clip)
	{
		// Check visibility.
		if(updateDepth == 0 && IsVisible() && IsParentShown())
		{
			// The box is drawn now.
			changed = false;

			// A null graphics still counts as drawn, because changed has already been cleared.
			if(graphics != null)
			{
				// The parts with the two colors.
				if(animationStep > 0)
				{
					// Only we still didnt reach the full size yet.
					if(animationStep < GetWidth())
					{
						// Once the step reaches the width, the back part would have zero width, so
						// the whole bar is drawn in the right colour instead.
						TileCache.TileRectangle(graphics, clip, backTile, GetLocation().X, GetLocation().Y, GetWidth() - animationStep, GetHeight());
						TileCache.TileRectangle(graphics, clip, rightTile, GetLocation().X + (GetWidth() - animationStep), GetLocation().Y, animationStep, GetHeight());
					}
					else
						TileCache.TileRectangle(graphics, clip, rightTile, GetLocation().X, GetLocation().Y, GetWidth(), GetHeight());
				}
				else
					TileCache.TileRectangle(graphics, clip, leftTile, GetLocation().X, GetLocation().Y, GetWidth(), GetHeight());
			}
		}
	}

	#endregion
	
	#region Internal methods

	// Begin a batch of calls.

	public void BeginUpdate()
	{
		// Batches may nest. While the depth is above zero, notification and painting are
		// suppressed.
		updateDepth++;
	}

	// End a batch of calls, execute the respective system calls.

	public void EndUpdate()
	{
		// Only the outermost EndUpdate notifies the host, and only after construction. An
		// unmatched call raises LimitFault after the decrement.
		updateDepth--;
		if(updateDepth < 0)
			throw new LimitFault();
		if(updateDepth == 0)
			// We were updated by calls from the class user.
			if(changed && !creating)
				// Signal the control surface and the parents up to the base one. This change must be executed now.
				(host as IAutoSizable).M1(this, false);
	}

	// Set a graphics container, this boxmay not contain containers.

	public void Attach(IHostContainer value)
	{
		// Bars cannot hold children, so this always throws.
		throw new LimitFault();
	}

	#endregion

	#region Public bar methods

	// Set the boxs Left color, the default color is black.

	public void SetPrimaryColor(Color value)
	{
		// Each colour owns its own tile. The old tile is released before a new one is built at the
		// fixed height of 3.
		if(value != leftColor)
		{
			leftColor = value;
			TileCache.ReleaseHeightTile(leftTile);
			leftTile = TileCache.GetHeightTile(value, 3);

			// We'll have to redraw.
			changed = true;
			// We are not creating this line ridght now.
			if(!creating && updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
		}
	}

	// Set the boxs Right color, the default color is red.

	public void SetSecondaryColor(Color value)
	{
		if(value != rightColor)
		{
			rightColor = value;
			TileCache.ReleaseHeightTile(rightTile);
			rightTile = TileCache.GetHeightTile(value, 3);

			// We'll have to redraw.
			changed = true;
			// We are not creating this line ridght now.
			if(!creating && updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
		}
	}
	
	// Set the boxs Backcolor, the default color is white.

	public void SetTertiaryColor(Color value)
	{
		if(value != backColor)
		{
			backColor = value;
			TileCache.ReleaseHeightTile(backTile);
			backTile = TileCache.GetHeightTile(value, 3);

			// We'll have to redraw.
			changed = true;
			// We are not creating this line ridght now.
			if(!creating && updateDepth == 0)
				(host as IAutoSizable).M1(this, false);
		}
	}

	#endregion

	#region Public function methods

	// Return if the graphical object is inside a batch of updates.

	public int GetUpdateDepth()
	{
		return updateDepth;
	}

	#endregion

	#region Public mouse cursor methods and implementation of the interface

	// Is opaque?

	public bool IsOpaque()
	{
		return false;
	}

	// Has a background?

	public bool HasBackground()
	{
		// Unlike the solid bar, this bar reports a background, though it still reports that it is
		// not opaque.
		return true;
	}

	// Hide the mouse cursor. Each call must be followed by an equivalent call to PopCursor.

	public void PushCursor()
	{
		// Only the first push saves the cursor and installs the blank one. Nested pushes only
		// count.
		cursorDepth++;
        if(cursorDepth == 1)
        {
			savedCursor = cursor;
			cursor = ProgramHost.BlankCursor;
        }
	}

	// Show the mouse cursor again. It must be called as many times as PushCursor was.

	public void PopCursor()
	{
		// The cursor is restored only when the depth returns to zero. An extra pop raises
		// LimitFault.
		cursorDepth--;
		if(cursorDepth < 0)
			throw new LimitFault();
		if(cursorDepth == 0)
			cursor = savedCursor;
	}

	// Return the current mouse cursor.

	public Cursor GetCursor()
	{
		// While the cursor is hidden, this reports the cursor to be restored, not the blank one.
		if(cursor == ProgramHost.BlankCursor)
			return savedCursor;
		return cursor;
	}

	// Set the current mouse cursor. It does not affect the cursor visualization, this one is manipulated by the 'PushCursor' and 'PopCursor'
	// methods.

	public void SetCursor(Cursor value)
	{
		// Check.
		if(value == null)
			throw new IndexFault();
		// The blank cursor is reserved for hiding. While the cursor is hidden, a new cursor goes
		// to the saved slot so that the last pop restores it.
		if(value == ProgramHost.BlankCursor)
			throw new IndexFault();
		// Set.
		if(cursor == ProgramHost.BlankCursor)
			savedCursor = value;
		else
			cursor = value;
	}

	// Return the mouse cursor index in the stack.

	public int GetCursorDepth()
	{
		return cursorDepth;
	}

	#endregion

	#region private function for inicitalization.

	/// <summary>
	/// The host is notified only through Attach in Create. While creating is true, setters and
	/// EndUpdate stay silent.
	/// </summary>
	private AnimatedBarElement(IHostContainer host, Point location, int width, bool enabled, bool visible)
	{
		// Check.
		if(width == 0)
			throw new IndexFault();

		if(host == null)
			throw new IndexFault();

		// The host must be IAutoSizable and, for the cast below, a Control.
		if(!((Object) host is IAutoSizable))
			throw new IndexFault();

		// Initializations.
		BeginUpdate();

		// Set the initial line left upper point.
		this.location = location;
		// Set the control which owns this box.
		this.host = (Control) (object) host;
		// Set inicial box width; the height is standard.
		size = new Size(width, 3);
		// Background operations.
		leftTile = TileCache.GetHeightTile(leftColor, 3);
		// All three tiles are built before any draw can occur, using the default colours black,
		// red and white at height 3.
		rightTile = TileCache.GetHeightTile(rightColor, 3);
		backTile = TileCache.GetHeightTile(backColor, 3);
		// The fields start as true, so only a false argument changes state here.
		SetEnabled(enabled);
		SetVisible(visible);

		// End the batch of changes.
		EndUpdate();

		// Start the box animation.
		animationTimer = new AnimationTimer(new TimerCallback(this.Step), null, 50, false);

		// Add the base to the lines base class list.
		Register(this);

		// We are no longer creating this box.
		creating = false;
	}

	#endregion

	#region Private fields

	// If one of the box properties changed.

	private bool changed = false;

	// To temporize the animation heigth.

	private AnimationTimer animationTimer = null;

	// To show the animation, from left to right.

	private int animationStep = 0;

	// The boxs GDI+ pen, left color.

	private Surface leftTile = null;

	// The boxs GDI+ pen, right color.

	private Surface rightTile = null;

	// The boxs GDI+ pen, transition line.

	private Surface backTile = null;

	// The mouse cursor hide depth.

	private int cursorDepth = 0;

	// The controls surface owner.

	private Control host = null;

	// Batch of calls.

	private int updateDepth = 0;

	// The boxs left color.

	private Color leftColor = Color.Black;

	// The boxs right color.

	private Color rightColor = Color.Red;

	// The boxs backcolor color.

	private Color backColor = Color.White;

	// If we are inside the box creation process.

	private bool creating = true;

	// The boxs cursor saved while it is hidden.

	private Cursor savedCursor = Cursors.Default;

	// The boxs cursor.

	private Cursor cursor = Cursors.Default;

	// If the box is visible.

	private bool visible = true;

	// If the box is pickable by the mouse.

	private bool enabled = true;

	// The box width and height.

	private Size size = new Size();

	// The box left upper corner point.

	private Point location = new Point();

	// A static list of all boxes, for base coordination.

	private static AnimatedBarElement[] registry = null;

	// A static list of all boxes, for synch access.
	
	private static SpinLock registryLock = null;
	#endregion
}
