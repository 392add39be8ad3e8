/*
 * Builds a single-line WinForms text box whose text is cut to a set length and which can ignore
 * right clicks. Every instance created through the static Create methods is recorded in a shared,
 * lock-guarded array that grows as needed. Visibility, enabled state, layout suspension and a wait
 * cursor are each kept by paired calls: flag pairs for the first two, nesting counters for the
 * last two. Text changes and focus are passed on to the owning CollapsiblePanel and
 * TitledStackPanel.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Drawing;

//TextBox
internal sealed class LimitedTextBox : TextBox, IControlElement
{
	const int DefaultWidth = 100;
	const int MaxObjects = 1024;
	const int WM_SETCURSOR = 0x0020;

	//attributes
	static LimitedTextBox()
	{
		// This one lock serializes every access to the shared objs array in AddObject.
		objLock = new CriticalLock();
		objs = new LimitedTextBox[MaxObjects];

		//initially all slots are not reserved
		for (int intI = 0; intI < objs.Length;intI++)
		{
			objs[intI] = null;
		}
	}

	//utilities
	internal static LimitedTextBox Create(IControlElement objContainer, string strText, int intMaxLength, Point pntLocation)
	{
		// Each shorter overload fills in the defaults: width 100, enabled, visible, normal mode,
		// no right click, not read-only.
		return Create(objContainer, strText, intMaxLength, pntLocation, DefaultWidth, true,  true,  true, false, false);
	}

	internal static LimitedTextBox Create(IControlElement objContainer, string strText, int intMaxLength, Point pntLocation, int intWidth)
	{
		return Create(objContainer, strText, intMaxLength, pntLocation, intWidth, true,  true,  true, false, false);
	}

	internal static LimitedTextBox Create(IControlElement objContainer, string strText, int intMaxLength, Point pntLocation, int intWidth, bool blnEnabled)
	{
		return Create(objContainer, strText, intMaxLength, pntLocation, intWidth,  blnEnabled,  true,  true, false, false);
	}

	internal static LimitedTextBox Create(IControlElement objContainer, string strText, int intMaxLength, Point pntLocation, int intWidth, bool blnEnabled, bool blnVisible)
	{
		return Create(objContainer, strText, intMaxLength, pntLocation, intWidth,  blnEnabled,  blnVisible,  true, false, false);
	}

	internal static LimitedTextBox Create(IControlElement objContainer, string strText, int intMaxLength, Point pntLocation, int intWidth, bool blnEnabled, bool blnVisible, bool blnNormalMode)
	{
		return Create(objContainer, strText, intMaxLength, pntLocation, intWidth,  blnEnabled,  blnVisible,  blnNormalMode, false, false);
	}

	internal static LimitedTextBox Create(IControlElement objContainer, string strText, int intMaxLength, Point pntLocation, int intWidth, bool blnEnabled, bool blnVisible, bool blnNormalMode, bool blnRightClickable)
	{
		return Create(objContainer, strText, intMaxLength, pntLocation, intWidth,  blnEnabled,  blnVisible,  blnNormalMode, blnRightClickable, false);
	}

	internal static LimitedTextBox Create(IControlElement objContainer, string strText, int intMaxLength, Point pntLocation, int intWidth, bool blnEnabled, bool blnVisible, bool blnNormalMode, bool blnRightClickable, bool blnReadOnly)
	{
		//returned object
		LimitedTextBox objLimitedTextBox = null;

		// A null container is rejected before any box is built, so nothing is registered for a
		// failed call.
		if (objContainer == null)
		{
			throw (new InvalidArgumentException());
		}

		objLimitedTextBox = new LimitedTextBox(strText, intMaxLength, pntLocation, intWidth, blnEnabled, blnVisible, blnNormalMode, blnRightClickable, blnReadOnly);

		//add to object container
		objContainer.SetParent(objLimitedTextBox);

		//return
		return objLimitedTextBox;
	}

	static CriticalLock objLock;
	static LimitedTextBox[] objs;

	//cursors
	System.Windows.Forms.Cursor objCursorLast = System.Windows.Forms.Cursors.Default;
	System.Windows.Forms.Cursor objCursorNext = System.Windows.Forms.Cursors.Default;
	/// <summary>
	/// Nesting depth of Update/Repaint; only the outermost pair swaps the wait cursor in and out.
	/// </summary>
	int intCursorLocks = 0;

	//misc
	bool blnNormalMode = true;
	bool blnVisible = true;
	bool blnEnabled = true;
	bool blnInTextChange = false;
	CollapsiblePanel objTextChangeWatcher = null;
	/// <summary>
	/// Maximum accepted text length; 0 turns the limit off in OnTextChanged.
	/// </summary>
	int intLength;
	/// <summary>
	/// Last accepted text, which OnTextChanged uses to detect real changes and to undo over-long
	/// input.
	/// </summary>
	string strText = String.Empty;
	bool blnRightClickable = false;
	/// <summary>
	/// Coordinates of -1 mark that no mouse press is pending; OnClick relies on this.
	/// </summary>
	MouseEventArgs objMouseEventArgsLast = new MouseEventArgs(MouseButtons.Left,1,-1,-1,0);
	/// <summary>
	/// Nesting depth of Show/Arrange; layout is suspended while it is above zero.
	/// </summary>
	int intPaintLocks = 0;

	private LimitedTextBox(string strText, int intMaxLength, Point pntLocation, int intWidth, bool blnEnabled, bool blnVisible, bool blnNormalMode, bool blnRightClickable, bool blnReadOnly)
	{
		if (intWidth < 1)
		{
			throw (new InvalidArgumentException());
		}

		if (strText == null)
		{
			throw (new InvalidArgumentException());
		}

		if (intMaxLength < 0)
		{
			throw (new InvalidArgumentException());
		}

		// Opens a layout suspension that the Arrange call at the end closes; SetSize adds a nested
		// pair in between.
		Show();

		this.blnNormalMode = blnNormalMode;
		this.intLength = intMaxLength;

		SetLocation(pntLocation);
		SetSize(new Size(intWidth, 21));

		this.Font = new Font("Verdana", 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
		base.Margin = new Padding(0);

		// SetVisible drives the Enabled property and SetEnabled drives Visible, so the blnEnabled
		// argument sets Enabled and blnVisible sets Visible.
		SetVisible(blnEnabled);
		SetEnabled(blnVisible);

		base.ReadOnly = blnReadOnly;
		this.Text = strText;
		base.WordWrap = false;
		this.BackColor = SystemColors.Window;
		// The base limit stays wide; the real limit is kept in intLength and enforced in
		// OnTextChanged.
		this.MaxLength = 32767;
		this.Multiline = false;
		base.ScrollBars = ScrollBars.None;
		base.AcceptsReturn = false;
		base.AcceptsTab = false;
		base.WordWrap = false;

		this.blnRightClickable = blnRightClickable;

		Arrange();

		AddObject(this);
	}

	//interfaces
	static void AddObject(LimitedTextBox objLimitedTextBox)
	{
		int intLockId = 0;
		LimitedTextBox[] objsCopy = null;

		//avoid wrong reference
		if (objLimitedTextBox == null)
		{
			throw (new InvalidArgumentException());
		}

		//avoid multiuser access errors
		try
		{
			//lock array data
			while (intLockId == 0)
			{
				// Spins until TryEnter hands back a nonzero lock id, which is then needed to exit.
				objLock.TryEnter(ref intLockId);
			}

			//avoid ID collision
			for (int intI = 0; intI < objs.Length;intI++)
			{
				// The same instance may not be listed twice.
				if (ReferenceEquals(objs[intI], objLimitedTextBox))
				{
					throw (new InvalidStateException());
				}
			}

			//add object to object list
			for (int intI = 0; intI < objs.Length;intI++)
			{
				if (objs[intI] == null)
				{
					// Fills the first free slot, so slots freed by setting them to null are
					// reused.
					objs[intI] = objLimitedTextBox;

					//unlock user
					objLock.Exit(intLockId);

					//job complete
					return;
				}
			}

			//no space left in list, expand list
			objsCopy = objs;
			// Grows by 1024 slots: a full array of 1024 becomes 2048 and the new box goes into
			// index 1024.
			objs = new LimitedTextBox[objsCopy.Length + MaxObjects];

			for(int intI = 0; intI < objsCopy.Length;intI++)
			{
				objs[intI] = objsCopy[intI];
				objsCopy[intI] = null;
			}

			objs[objsCopy.Length] = objLimitedTextBox;

			//set unassigned values to null
			for(int intI = objsCopy.Length + 1; intI < objs.Length;intI++)
			{
				objs[intI] = null;
			}

			objsCopy = null;

			//unlock user
			objLock.Exit(intLockId);
		}
		catch (Exception)
		{
			//be sure to limit lock
			if(intLockId != 0)
			{
				//unlock user
				objLock.Exit(intLockId);
			}
		}
	}

	//position
	public new Point Location()
	{
		return(base.Location);
	}

	//size
	public Size ElementSize()
	{
		return(base.Size);
	}

	public void SetLocation(Point pntLocation)
	{
		base.Location = pntLocation;
	}

	//size
	public void SetSize(Size Size)
	{
		// Only resizes when width or height actually differ, inside a nested layout suspension.
		if (Size.Width != Width() || Size.Height != Height())
		{
			Show();
			SetLeft(Size.Width);
			SetTop(Size.Height);
			Arrange();
		}
	}

	public void SetLeft(int intWidth)
	{
		if (intWidth < 1)
		{
			throw (new InvalidArgumentException());
		}

		base.Width = intWidth;
	}

	public void SetTop(int intHeight)
	{
		if (intHeight < 1)
		{
			throw (new InvalidArgumentException());
		}

		base.Height = intHeight;
	}

	public new int Width()
	{
		return(base.Width);
	}

	public new int Height()
	{
		return(base.Height);
	}

	/// <summary>
	/// Reports the visibility flag.
	/// </summary>
	public bool IsPressed()
	{
		// Returns the visibility flag kept by Deactivate and Reset.
		return(blnVisible);
	}

	public void Deactivate()
	{
		if (!blnVisible)
		{
			blnVisible = true;
			Visible = true;
		}
	}

	public void Reset()
	{
		// The flag mirrors Visible so a repeated call does not set the property again.
		if (blnVisible)
		{
			blnVisible = false;
			Visible = false;
		}
	}

	/// <summary>
	/// Toggles visibility.
	/// </summary>
	public void Activate()
	{
		if (!blnVisible)
		{
			Deactivate();
		}
		else
		{
			Reset();
		}
	}

	public void SetEnabled(bool blnVisibility)
	{
		if (blnVisibility)
		{
			Deactivate();
		}
		else
		{
			Reset();
		}
	}

	public bool IsEnabled()
	{
		return(this.Enabled);
	}

	public bool IsActive()
	{
		return(this.Visible);
	}

	//enabled
	public bool IsDragging()
	{
		return(blnEnabled);
	}

	public void BeginDrag()
	{
		if (!blnEnabled)
		{
			blnEnabled = true;
			this.Enabled = true;
		}
	}

	public void EndDrag()
	{
		if (blnEnabled)
		{
			blnEnabled = false;
			this.Enabled = false;
		}
	}

	/// <summary>
	/// Toggles the enabled state.
	/// </summary>
	public void Collapse()
	{
		if (!blnEnabled)
		{
			BeginDrag();
		}
		else
		{
			EndDrag();
		}
	}

	public void SetVisible(bool blnState)
	{
		if (blnState)
		{
			BeginDrag();
		}
		else
		{
			EndDrag();
		}
	}

	//misc
	protected sealed override void OnDoubleClick(EventArgs events)
	{
		base.OnDoubleClick(events);
	}

	protected sealed override void OnMouseDown(MouseEventArgs events)
	{
		objMouseEventArgsLast = new MouseEventArgs(events.Button, events.Clicks, events.X, events.Y, events.Delta);

		base.OnMouseDown(events);
	}

	protected sealed override void OnMouseUp(MouseEventArgs events)
	{
		base.OnMouseUp(events);
		objMouseEventArgsLast = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}

	protected sealed override void OnClick(EventArgs events)
	{
		MouseEventArgs objMouseEvents = null;

		// Right clicks are swallowed only when the box is not right-clickable.
		if (!blnRightClickable)
		{
			//cast event data
			if (events is MouseEventArgs)
			{
				//cast event data
				objMouseEvents = events as MouseEventArgs;

				if (objMouseEvents.Button == MouseButtons.Right)
				{
					return;
				}
			}
			else
			{
				// When the click arguments carry no mouse data, the button of the last mouse press
				// decides; with no pending press recorded, the call throws.
				if (objMouseEventArgsLast.X >= 0 && objMouseEventArgsLast.Y >= 0)
				{
					if (objMouseEventArgsLast.Button == MouseButtons.Right)
					{
						return;
					}
				}
				else
				{
					throw (new InvalidStateException());
				}
			}
		}

		base.OnClick(events);
	}

	protected sealed override void OnGotFocus(EventArgs events)
	{
		bool blnCanceled = false;

		if (blnNormalMode)
		{
			// The flag keeps RouteActivation from re-entering through a nested focus event.
			if (!this.blnInTextChange)
			{
				this.blnInTextChange = true;

				CollapsiblePanel.RouteActivation(this, ref blnCanceled);

				this.blnInTextChange = false;
			}
		}

		base.OnGotFocus(events);
	}

	protected sealed override void OnTextChanged(EventArgs events)
	{
		string strTextLast = String.Empty;

		//obtain owning panel
		if (blnNormalMode)
		{
			if (this.Parent != null)
			{
				// The owning panel is looked up once, on the first text change after the box has a
				// parent.
				if (objTextChangeWatcher == null)
				{
					objTextChangeWatcher = CollapsiblePanel.FindOwningPanel(this);
				}
			}
		}

		//validate text box length
		if (intLength > 0)
		{
			//correct and restore text
			if (this.Text.Length > intLength)
			{
				strTextLast = this.Text.Substring(0, intLength);

				if (strText.CompareTo(strTextLast) != 0)
				{
					strText = strTextLast;
					this.Text = strTextLast;
					strTextLast = String.Empty;
				}
				else
				{
					this.Text = strText;
					strTextLast = String.Empty;
					return;
				}
			}
			else
			{
				//remember accepted text
				if (this.Text.Length <= intLength)
				{
					// Unchanged text returns early, so setting Text to its current value raises
					// nothing.
					if (strText.CompareTo(this.Text) != 0)
					{
						strText = this.Text;
					}
					else
					{
						return;
					}
				}
			}
		}
		else
		{
			//no length limit
			if (strText.CompareTo(this.Text) != 0)
			{
				strText = this.Text;
			}
			else
			{
				return;
			}
		}

		if (objTextChangeWatcher != null)
		{
			// The owning panel counts the change before listeners run; the section is activated
			// only afterward.
			objTextChangeWatcher.CountPopupEntry();
		}

		base.OnTextChanged(events);

		if (objTextChangeWatcher != null)
		{
			TitledStackPanel.ActivateSection(this);
		}
	}

	//location
	public new void Show()
	{
		// Nested calls only count; only the first suspends layout.
		intPaintLocks++;

		if (intPaintLocks == 1)
		{
			this.SuspendLayout();
		}
	}

	public void Arrange()
	{
		intPaintLocks--;

		if (intPaintLocks < 0)
		{
			// More Arrange calls than Show calls throw here, after the counter has already gone
			// negative.
			throw (new InvalidStateException());
		}

		if (intPaintLocks == 0)
		{
			// Layout resumes with a pending layout performed once the outermost pair is closed.
			this.ResumeLayout(true);
		}
	}

	//ui drawing
	public void Draw(Graphics graphics, Rectangle recPaintCulling)
	{
	}

	//misc
	public void SetParent(IControlElement objParent)
	{
		throw (new InvalidStateException());
	}

	public void SetBackColor(Color clrColor)
	{
	}

	public int GetKind()
	{
		// Returns the layout-suspension depth.
		return(intPaintLocks);
	}

	public bool IsLocked()
	{
		return(false);
	}

	public bool IsReadOnly()
	{
		return(false);
	}

	//cursors
	public new void Update()
	{
		// Only the first nested call saves the current cursor and switches to the wait cursor.
		intCursorLocks++;

		if (intCursorLocks == 1)
		{
			//memorize last cursor
			objCursorLast = objCursorNext;
			objCursorNext = AppEnvironment.WaitCursor;

			//update cursor
			if (base.Handle != System.IntPtr.Zero)
			{
				// Sending WM_SETCURSOR makes WndProc apply objCursorNext at once.
				NativeMethods.SendMessage(base.Handle, WM_SETCURSOR, base.Handle, (System.IntPtr)1);
			}
		}
	}

	public void Repaint()
	{
		intCursorLocks--;

		if (intCursorLocks < 0)
		{
			throw (new InvalidStateException());
		}

		if (intCursorLocks == 0)
		{
			objCursorNext = objCursorLast;

			//update cursor
			if (base.Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(base.Handle, WM_SETCURSOR, base.Handle, (System.IntPtr)1);
			}
		}
	}

	public System.Windows.Forms.Cursor GetCursor()
	{
		// While the wait cursor shows, the cursor to be restored is reported.
		if (objCursorNext == AppEnvironment.WaitCursor)
		{
			return(objCursorLast);
		}

		return(objCursorNext);
	}

	public void SetCursor(System.Windows.Forms.Cursor objCursor)
	{
		//avoid wrong reference
		if (objCursor == null)
		{
			throw (new InvalidArgumentException());
		}

		//avoid wait cursor referencing
		if (objCursor == AppEnvironment.WaitCursor)
		{
			throw (new InvalidArgumentException());
		}

		// A cursor set during a wait is stored and shown once the last Repaint restores it.
		if (objCursorNext == AppEnvironment.WaitCursor)
		{
			objCursorLast = objCursor;
		}
		else
		{
			objCursorNext = objCursor;

			//update cursor
			if (base.Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(base.Handle, WM_SETCURSOR, base.Handle, (System.IntPtr)1);
			}
		}
	}

	public int GetLayer()
	{
		// Returns the wait-cursor nesting depth.
		return(intCursorLocks);
	}

	//windows process messages
	protected sealed override void WndProc(ref Message message)
	{
		int intMessage = message.Msg;

		if (intMessage == WM_SETCURSOR)
		{
			// Applies the cursor chosen by Update, Repaint or SetCursor before default handling.
			if (this.Cursor != objCursorNext)
			{
				this.Cursor = objCursorNext;
			}

			base.WndProc(ref message);

			return;
		}

		base.WndProc(ref message);
	}
}
