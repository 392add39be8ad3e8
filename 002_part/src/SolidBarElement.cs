using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Threading;

// A solid bar of a single color drawn on a host surface. It may be visible or not, and may be pickable by the mouse or not.

internal sealed class SolidBarElement: CanvasImage, IHostContainer
{
	#region Internal static methods

	// Create a line, add it to the specified control and return to the caller.

	internal static SolidBarElement Create(IHostContainer host, Point location, int width)
	{
		// The default bar height is 2; only CreateCore lets a caller pick another height, and
		// SetHeight later accepts only that same value.
		return CreateCore(host, location, width, true, true, 2);
	}

	// Create a line, add it to the specified control and return to the caller.

	internal static SolidBarElement Create(IHostContainer host, Point location, int width, bool enabled)
	{
		return CreateCore(host, location, width, enabled, true, 2);
	}

	// Create a line, add it to the specified control and return to the caller.

	internal static SolidBarElement Create(IHostContainer host, Point location, int width, bool enabled, bool visible)
	{
		return CreateCore(host, location, width, enabled, visible, 2);
	}

	// Create a line, add it to the specified control and return to the caller.

	internal static SolidBarElement CreateCore(IHostContainer host, Point location, int width, bool enabled, bool visible, int height)
	{
		// Create the object.
		SolidBarElement element = null;
		// The constructor validates, builds the tile and registers the element before the host
		// sees it. Attach is called only after construction has succeeded, so a failed
		// construction leaves the host untouched.
		element = new SolidBarElement(host, location, width, enabled, visible, height);
		// Add it to the control.
		host.Attach(element);
		// Return it to the caller.
		return element;
	}

	#endregion

	#region Private static methods

	// Create the static list of all lines and its lock.

	static SolidBarElement()
	{
		// Each bar type keeps its own registry and lock. The registry starts with 1024 empty slots
		// and grows in steps of 1024.
		registryLock = new SpinLock();
		registry = new SolidBarElement[1024];
		for(int index = 0; index < registry.Length; index++)
			registry[index] = null;
	}

	/// <summary>
	/// Adds the element to the static registry under the spin lock. A null element is rejected
	/// before the lock is taken. An element already in the registry raises LimitFault inside the
	/// guarded block.
	/// </summary>
	private static void Register(SolidBarElement element)
	{
		// A zero token means the lock is not held. The catch block relies on this to decide
		// whether it must release the lock.
		int lockToken = 0;
		SolidBarElement[] previous = null;

		if(element == null)
			throw new IndexFault();

		try
		{
			// Spins until the lock hands out a nonzero token. There is no timeout.
			do
				registryLock.due(ref lockToken);
			while(lockToken == 0);

			// The duplicate check scans every slot, including empty ones, so its cost grows with
			// the registry size, not with the number of elements.
			for(int position = 0; position < registry.Length; position++)
				if((object) registry[position] == (object) element)
					throw new LimitFault();

			// The first null slot is reused. Slots freed by other code are filled before the array
			// grows.
			for(int index = 0; index < registry.Length; index++)
				if(registry[index] == null)
				{
					// The lock is released on each exit path. This one returns early and must
					// release it itself.
					registry[index] = element;
					registryLock.duf(lockToken);
					return;
				}

			// No room in registry.

			previous =  registry;
			// The registry grows by 1024 slots. For example, a full 1024-slot array becomes 2048
			// slots, and the new element goes into index 1024.
			registry = new SolidBarElement[previous.Length + 1024];
			for(int position = 0; position < previous.Length; position++)
			{
				registry[position] = previous[position];
				// Old slots are cleared as they are copied, so the discarded array holds no
				// references to elements.
				previous[position] = null;
			}
			// Index previous.Length is the first slot past the copied range, so it is always empty
			// at this point.
			registry[previous.Length] = element;
			for(int position = previous.Length + 1; position < registry.Length; position++)
				registry[position] = null;
			previous = null;
			registryLock.duf(lockToken);
		}
		catch(Exception)
		{
			// The lock is released only if this call acquired it. Any exception is caught here and
			// does not reach the caller.
			if(lockToken != 0)
				registryLock.duf(lockToken);
		}
	}

	#endregion

	#region Public methods

	// Return the line left upper corner.

	public Point GetLocation()
	{
		return location;
	}

	// Return the control which owns the line.

	public Control GetHost()
	{
		return host;
	}

	// Return the size of the lineb.

	public Size GetSize()
	{
		return size;
	}

	// Set the left upper corner of the line.

	public void SetLocation(Point value)
	{
		// Moving the bar notifies the host with true, as size changes do. Visibility, pickability
		// and colour changes pass false.
		location = value;
		// The line parameters were changed.
		changed = true;
		// We are not creating this line right now.
		if(!creating && updateDepth == 0)
			(host as IResizable).N1(this, true);
	}

	// Set the size of the line, width and height.

	public void SetSize(System.Drawing.Size value)
	{
		// Set values only in case of them being different from the current ones.

		if(value != size)
		{
			// The width and height changes are batched, so the host is notified once, by the outer
			// EndUpdate, rather than once per setter.
			BeginUpdate();
			try
			{
				SetHeight(value.Height);
				SetWidth(value.Width);
			}
			finally
			{
				EndUpdate();
			}
		}
	}

	/* Set the width of the line. This method verifies the current value before changing it. */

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
			size = new Size(value, height);
			// End of batch.
			EndUpdate();
			// The line parameters were changed.
			changed = true;
			// We are not creating this line right now.
			if(!creating && updateDepth == 0)
				(host as IResizable).N1(this, true);
		}
	}

	/* Set the height of the line. This method verifies the current value before changing it. */

	public void SetHeight(int value)
	{
		// Check.
		if(value != height)
			throw new IndexFault();

		// Set values only in case of them being different from the current ones.
		if(value != size.Height)
		{
			// Batch system calls.
			BeginUpdate();
			// Update.
			size = new Size(size.Width, height);
			// GDI+ the pen re-creation.
			if(barTile == null)
				barTile = TileCache.GetHeightTile(color, height);
			else
			{
				// The old tile is handed back to the cache before a new one is requested for the
				// current colour and height.
				TileCache.ReleaseHeightTile(barTile);
				barTile = TileCache.GetHeightTile(color, height);
			}
			// End of batch.
			EndUpdate();
			// The line parameters were changed.
			changed = true;
			// We are not creating this line right now.
			if(!creating && updateDepth == 0)
				(host as IResizable).N1(this, true);
		}
	}

	// Return the width of the line.

	public int GetWidth()
	{
		return size.Width;
	}
	
	// Return the height of the line.

	public int GetHeight()
	{
		return size.Height;
	}

	// Return if the line visible property is true.

	public bool IsVisible()
	{
		return visible;
	}

	// Make the line visible.

	public void Show()
	{
		if(!visible)
		{
			visible = true;
			// The line parameters were changed.
			changed = true;
			// We are not creating this line right now.
			if(!creating && updateDepth == 0)
				(host as IResizable).N1(this, false);
		}
	}

	// Make the line not visible.

	public void Hide()
	{
		if(visible)
		{
			visible = false;
			// The line parameters were changed.
			changed = true;
			// We are not creating this line right now.
			if(!creating && updateDepth == 0)
				(host as IResizable).N1(this, false);
		}
	}
	
	// Change the visible state of the line.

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
	
	// Return if the line visible property plus all graphical containers up to the surface base is true.

	public bool IsParentEnabled()
	{
		// This forwards to the host, which must also implement IHostContainer. The constructor
		// checks only IResizable.
		return (host as IHostContainer).IsParentEnabled();
	}

	// Return if the line draw property is true.

	public bool IsParentShown()
	{
		return (host as IHostContainer).IsParentShown();
	}

	// If the line is pickable by the mouse.

	public bool IsEnabled()
	{
		return enabled;
	}
	
	// Make the line pickable by the mouse.

	public void Enable()
	{
		if(!enabled)
		{
			enabled = true;
			// The line parameters were changed.
			changed = true;
			// We are not creating this line ridght now.
			if(!creating && updateDepth == 0)
				(host as IResizable).N1(this, false);
		}
	}

	// Make the line not pickable by the mouse.

	public void Disable()
	{
		if(enabled)
		{
			enabled = false;
			// The line parameters were changed.
			changed = true;
			// We are not creating this line right now.
			if(!creating && updateDepth == 0)
				(host as IResizable).N1(this, false);
		}
	}

	// Change the line pickable by the mouse property.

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

	// Return if a point is inside the current line, only when the line is shown.

	public bool ContainsPoint(Point value)
	{
		// A point counts as inside only when the bar and all of its parents are shown. The enabled
		// flag is not consulted here.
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

	// Draw the line in the control surface. The line may not be visible, in which case the method returns without doing it.

	public void Paint(Graphics graphics, System.Drawing.Rectangle clip)
	{
		// Check visibility.
		if(updateDepth == 0 && IsVisible() && IsParentShown() && clip.IntersectsWith(new Rectangle(location, size)))
			DrawBar(graphics, clip);
	}

	/// <summary>
	/// Clearing changed here means that only a real paint resets the pending-change flag. A paint
	/// skipped during a batch keeps the flag set.
	/// </summary>
	private void DrawBar(Graphics graphics, Rectangle clip)
	{
		// Check visibility.
		if(updateDepth == 0 && IsVisible() && IsParentShown())
		{
			// The line is drawn now.
			changed = false;

			// A null graphics still clears changed, so the change counts as handled even though
			// nothing is drawn.
			if(graphics != null)
				TileCache.TileRectangle(graphics, clip, barTile, GetLocation().X, GetLocation().Y, GetWidth(), GetHeight());
		}
	}

	#endregion
	
	#region Internal methods

	// Begin a batch of calls.

	public void BeginUpdate()
	{
		// Batches may nest. While the depth is above zero, setters skip host notification and
		// Paint draws nothing.
		updateDepth++;
	}

	// End a batch of calls, execute the respective system calls.

	public void EndUpdate()
	{
		// Only the outermost EndUpdate notifies the host, and only if something changed and
		// construction is over. An unmatched call raises LimitFault after the depth has already
		// gone negative.
		updateDepth--;
		if(updateDepth < 0)
			throw new LimitFault();
		if(updateDepth == 0)
			// We were updated by calls from the class user.
			if(changed && !creating)
				// Signal the control surface and the parents up to the base one. This change must be executed now.
				(host as IResizable).N1(this, false);
	}

	// Set a graphics container, this line can not contain containers.

	public void Attach(IHostContainer value)
	{
		// Bars are leaves, so attaching any child always fails.
		throw new LimitFault();
	}

	#endregion

	#region Public line methods

	// Set the lines Color.

	public void SetFillColor(Color value)
	{
		if(value != color)
		{
			color = value;
			// GDI+ the pen re-creation.
			TileCache.ReleaseHeightTile(barTile);
			// The tile depends on both colour and height, so a colour change swaps it for a tile
			// built with the current height.
			barTile = TileCache.GetHeightTile(color, height);
			// The line parameters were changed.
			changed = true;
			// We are not creating this line ridght now.
			if(!creating && updateDepth == 0)
				(host as IResizable).N1(this, false);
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
		// Both checks return constants, so the host must treat this bar as transparent with no
		// background of its own.
		return false;
	}

	// Has a background?

	public bool HasBackground()
	{
		return false;
	}

	// Hide the mouse cursor. Each call must be followed by an equivalent call to PopCursor.

	public void PushCursor()
	{
		// Only the first push of a nested series saves the cursor and installs the blank one.
		// Deeper pushes only count.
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
		// Only the pop that brings the depth back to zero restores the saved cursor. An extra pop
		// raises LimitFault.
		cursorDepth--;
		if(cursorDepth < 0)
			throw new LimitFault();
		if(cursorDepth == 0)
			cursor = savedCursor;
	}

	// Return the current mouse cursor.

	public Cursor GetCursor()
	{
        // While the cursor is hidden, this reports the cursor that will come back after the last
        // pop, not the blank one.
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
		// The blank cursor is reserved for hiding. Accepting it here would let a later pop restore
		// a hidden cursor.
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
		// A depth of zero means the cursor is shown. Any positive value is the number of pops
		// still owed.
		return cursorDepth;
	}

	#endregion

	#region private function for inicitalization.

	/// <summary>
	/// Construction runs with creating set to true, so none of the setters or EndUpdate calls
	/// notify the host. The host learns of the bar only through Attach in CreateCore.
	/// </summary>
	private SolidBarElement(IHostContainer host, Point location, int width, bool enabled, bool visible, int height)
	{
		// Check.
		if(width < 1)
			throw new IndexFault();

		// The host must be both a Control and IResizable. The later cast to Control throws if the
		// host is not a Control.
		if(height < 1)
			throw new IndexFault();

		if(host == null)
			throw new IndexFault();

		if(!((Object) host is IResizable))
			throw new IndexFault();

		// Initializations.
		BeginUpdate();

		// The height must be stored before the size and tile are built, because both read this
		// field rather than the parameter.
		this.height = height;
		// Set the initial line left upper point.
		this.location = location;
		// Set the control which owns this line.
		this.host = (Control) (object) host;
		// Set initial line width and height.
		size = new System.Drawing.Size(width, this.height);
		// Background operations.
		barTile = TileCache.GetHeightTile(color, this.height);
		// The fields start as true, so these calls only change state, and set changed, when false
		// is passed.
		SetEnabled(enabled);
		SetVisible(visible);

		// End the batch of changes.
		EndUpdate();
		
		// Add the base to the lines base class list.
		Register(this);

		// We are no longer creating this line.
		creating = false;
	}

	#endregion

	#region Private fields

	// If one of the line properties changed.

	private bool changed = false;

	// The mouse cursor hide depth.

	private int cursorDepth = 0;

	// The controls surface owner.

	private Control host = null;

	// Batch of calls.

	private int updateDepth = 0;

	// The lines color.

	private Color color = Color.Black;

	// If we are inside the lineal creation process.

	private bool creating = true;

	// The lines tile.

	private Surface barTile = null;

	// The lines cursor saved while it is hidden.

	private Cursor savedCursor = Cursors.Default;

	// The lines cursor.

	private Cursor cursor = Cursors.Default;

	// If the line is visible.

	private bool visible = true;

	// If the line is pickable by the mouse.

	private bool enabled = true;

	// The line width and height.

	private Size size = new Size();

	// The line left upper corner point.

	private Point location = new Point();

	// The lines height.

	private int height = 1;

	// A static list of all lines, for base coordination.

	private static SolidBarElement[] registry = null;

	// A static list of all lines, for synch access.
	
	private static SpinLock registryLock = null;
	#endregion
}
