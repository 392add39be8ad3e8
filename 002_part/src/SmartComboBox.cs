using System;
using System.Drawing;
using System.Windows.Forms;

//A ComboBox wrapper providing some custom behavior. 
internal sealed class SmartComboBox:ComboBox,IHostContainer
{
	//Some window message constants and window positioning flags. 
	public const int LayoutRefreshMessageA=330 ;
	public const int LayoutRefreshMessageB=323 ;
	public const int LayoutRefreshMessageC=324 ;
	public const int LayoutRefreshMessageD=331 ;
	public const int DropDownPositionMessage=308 ;
	public const int NoZOrderFlag=0x04 ;
	public const int NoActivateFlag=0x10 ;
	public const int FrameChangedFlag=0x20 ;
	public const int NoOwnerZOrderFlag=0x200 ;
	public const int NoSizeFlag=0x0001 ;
	//the # of nested cursor override calls
	int                           cursorOverrideDepth=0 ;
	//needed for correction behavior
	ClickDispatcher               correction=null ;
	//focus redirection flag (disable focusing parent)
	bool                       redirectingFocus ;
	//suspends size recalculation on item changes
	bool                       suspendResize ;
	//the # of nested layout suspensions
	int                           layoutDepth ;
	// Lock for interthread synchronization.
	static SpinLock                    registryLock=new SpinLock() ;
	//active components
	static SmartComboBox[]             registry=new SmartComboBox[1024] ;
	//cursor restored when the override ends
	Cursor                        fallbackCursor=ProgramHost.BlankCursor ;
	//cursor currently applied
	Cursor                        activeCursor=ProgramHost.BlankCursor ;
	//correction flag
	bool                       provideCorrections=true ;
	//shown state
	bool                       shownState=true ;
	//enabled state
	bool                       enabledState=true ;
	//last handled selection
	int                           currentIndex=-1 ;
	//handle of the drop down list
	IntPtr                        dropDownHandle=IntPtr.Zero ;
	//last recorded mouse event
	MouseEventArgs                lastMouseEvent=new MouseEventArgs(MouseButtons.Left,1,-1,-1,0) ;
	//class initialization
	static SmartComboBox()
	{
		int slot ;
		slot=0 ;
		while(slot<registry.Length)
		{
			registry[slot]=null ;
			slot++;
		}
	}
	
	//wrapped component creation on parent with default size
	internal static SmartComboBox Create(IHostContainer host,Point location)
	{
		return CreateFull(host,location,100,true,true,true,false);
	}
	
	//wrapped component creation on parent with specific width
	internal static SmartComboBox CreateSized(IHostContainer host,Point location,int width)
	{
		return CreateFull(host,location,width,true,true,true,false);
	}
	
	//wrapped component creation on parent with specific width and enabled state
	internal static SmartComboBox CreateVisible(IHostContainer host,Point location,int width,bool enabled)
	{
		return CreateFull(host,location,width,enabled,true,true,false);
	}
	
	//wrapped component creation on parent with specific width, enabled state and visibility
	internal static SmartComboBox CreateEnabled(IHostContainer host,Point location,int width,bool enabled,bool shown)
	{
		return CreateFull(host,location,width,enabled,shown,true,false);
	}
	
	//wrapped component creation on parent with specific width, enabled state, visibility and corrections
	internal static SmartComboBox CreateInteractive(IHostContainer host,Point location,int width,bool enabled,bool shown,bool corrections)
	{
		return CreateFull(host,location,width,enabled,shown,corrections,false);
	}
	
	//wrapped component creation on parent with all settings
	internal static SmartComboBox CreateFull(IHostContainer host,Point location,int width,bool enabled,bool shown,bool corrections,bool reserved)
	{
		SmartComboBox component=null ;
		if(host==null)
		{
			throw new IndexFault() ;
		}
		component=new SmartComboBox(location,width,enabled,shown,corrections,reserved) ;
		host.AddToContainer(component);
		return component ;
	}
	
	//default constructor
	private SmartComboBox(Point location,int width,bool enabled,bool shown,bool corrections,bool reserved)
	{
		if(width<1)
		{
			throw new IndexFault() ;
		}
		// BeginUpdate/EndUpdate bracket the whole setup, so layout resumes once at the end.
		this.BeginUpdate();
		provideCorrections=corrections;
		//Prepare combo box.
		FormattingEnabled=true ;
		SetLocation(location);
		SetSize(new Size(width,21));
		Font=new Font("Verdana",8,FontStyle.Regular,GraphicsUnit.Point,((byte)(0))) ;
		Margin=new Padding(0);
		IntegralHeight=false;
		DropDownStyle=ComboBoxStyle.DropDownList ;
		//Calculate max items to show in drop down . Numbers here corresponds to "screen height/item height/2"
		MaxDropDownItems=Math.Min(100,(Screen.PrimaryScreen.WorkingArea.Height>>1)/ItemHeight) ;
		DropDownWidth=GetWidth();
		//setup extra state
		SetEnabled(enabled);
		SetShown(shown);
		EndUpdate();
		DeclareComponentOnRegistry(this);
	}
	
	/// <summary>
	/// Registry slots are searched and filled only while the spin lock is held, so instances
	/// created on different threads never claim the same slot. A component that is already
	/// registered throws LimitFault. The catch releases the lock only when slot is nonzero, which
	/// means only when it was actually taken.
	/// </summary>
	private static void DeclareComponentOnRegistry(SmartComboBox component)
	{
		// Get unique task ID for interthread synchronization.
		int slot = 0;
		SmartComboBox[] tmp = null;

		if (component == null)
		{
			// Validate arguments.
			throw new IndexFault();
		}

		try
		{
			do
			{
				// Wait till access allowed for the single current task. 
				registryLock.due(ref slot);
			}while (slot == 0);

			// The uniqueness check runs over the whole table before any empty slot is claimed, so
			// a duplicate is never stored.
			for (int i = 0; i < registry.Length; i++)
			{
				// Check for unique binding.
				if (registry[i] == component)
				{
					throw new LimitFault();
				}
			}

			for (int i = 0; i < registry.Length; i++)
			{
				// First, try find an empty slot to store binding.
				if (registry[i] == null)
				{
					registry[i] = component;

					// Release mutual access queue
					registryLock.duf(slot);
					return ;
				}
			}

			tmp = registry;	// Store previous registry.
			// When every slot is full, the registry grows by 1024 entries. The new component goes
			// into the first new slot, at index tmp.Length. For example, a full 1024-slot table
			// becomes 2048 slots, and the new entry sits at index 1024.
			registry = new SmartComboBox[tmp.Length + 1024];	// Expand old storage by 1024 bindings.
    		
			for (int i = 0; i < tmp.Length; i++)
			{
				// Save old binding.
				registry[i] = tmp[i];
				tmp[i] = null;
			}

			// Append requested binding to the tail.
			registry[tmp.Length] = component;
    		
			for (int i = tmp.Length + 1; i < registry.Length; i++)
			{
				// Initialize rest of the slots by empty state.
				registry[i] = null;
			}

			tmp = null;	// Release memory.
			registryLock.duf(slot);	// Release mutual access queue!
		}
		catch (Exception)
		{
			if (slot != 0)
			{
				// release mutual access queue
				registryLock.duf(slot);
			}
		}
	}

	public System.Drawing.Point GetLocation()
	{
		return Location;
	}

	public Size GetSize()
	{
		return Size;
	}

	public void SetLocation(Point location)
	{
		Location = location;
	}

	public void SetSize(Size size)
	{
		// This skips the update entirely when the size is unchanged. A width or height below 1
		// throws.
		if (size.Width != GetWidth() ||
			size.Height != GetHeight())
		{
			BeginUpdate();
			SetWidth(size.Width);
			SetHeight(size.Height);
			EndUpdate();
		}
	}

	public void SetWidth(int width)
	{
		if (width < 1)
		{
			throw new IndexFault() ;
		}
		Width = width;
	}

	public void SetHeight(int height)
	{
		if (height < 1)
		{
			throw new IndexFault() ;
		}
		Height = height;
	}

	public int GetWidth()
	{
		return Width;
	}

	public int GetHeight()
	{
		return Height;
	}

	public bool GetShownState()
	{
		return shownState;
	}

	/// <summary>
	/// shownState mirrors Visible and is changed only through these methods, so repeated calls do
	/// nothing.
	/// </summary>
	public new void Show()
	{
		if (false == shownState)
		{
			shownState = true;
			Visible = true;
		}
	}

	public new void Hide()
	{
		if (true == shownState)
		{
			shownState = false;
			Visible = false;
		}
	}

	public void ToggleShown()
	{
		if (shownState)
		{
			Hide();
		}
		else
		{
			Show();
		}
	}

	public void SetShown(bool shown)
	{
		if (shown)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	public bool IsControlEnabled()
	{
		return Enabled;
	}

	public bool IsControlVisible()
	{
		return Visible;
	}
	
	public bool GetEnabledFlag()
	{
		return enabledState;
	}

	/// <summary>
	/// enabledState is kept separate from Enabled. Only these methods change it.
	/// </summary>
	public void Enable()
	{
		if (false == enabledState)
		{
			enabledState = true;
			Enabled = true;
		}
	}

	public void Disable()
	{
		if (true == enabledState)
		{
			enabledState = false;
			Enabled = false;
		}
	}

	public void ToggleEnabled()
	{
		if (enabledState)
		{
			Disable();
		}
		else
		{
			Enable();
		}
	}

	public void SetEnabled(bool enabled)
	{
		if (enabled)
		{
			Enable();
		}
		else
		{
			Disable();
		}
	}

	//Add items to the list.
	internal void AddItems(object[] items)
	{
		//Suspend size notifications.
		suspendResize = true;
		Items.AddRange(items);
		suspendResize = false;

		//Calculate new sizes.
		UpdateDropDownWidth();
		UpdateDropDownHeight();
	}

	protected sealed override void OnFontChanged(EventArgs e)
	{
		base.OnFontChanged(e);

		//Calculate new sizes.
		UpdateDropDownWidth();
		UpdateDropDownHeight();
	}

	protected sealed override void OnMouseDown(MouseEventArgs e)
	{
		//Record the original event args.
		lastMouseEvent = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		base.OnMouseDown(e);
	}

	/// <summary>
	/// The base runs before the reset, so handlers that run during mouse-up still see the recorded
	/// args.
	/// </summary>
	protected sealed override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);

		//Reset the recorded event args.
		lastMouseEvent = new MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
	}

	/// <summary>
	/// Right-button clicks are dropped, whether they arrive directly or were recorded by
	/// OnMouseDown. A click with no recorded mouse-down position (still -1,-1) throws LimitFault.
	/// </summary>
	protected sealed override void OnClick(EventArgs e)
	{
		MouseEventArgs args = null;

		//Is native Click?
		if (e is MouseEventArgs)
		{
			args = e as MouseEventArgs;
			if (args.Button == MouseButtons.Right)
			{
				return;
			}
		}
		else if (lastMouseEvent.X >= 0 && lastMouseEvent.Y >= 0)
		{
			//ignore Right-button states raised by host.
			if (lastMouseEvent.Button == MouseButtons.Right)
			{
				return;
			}
		}
		else
		{
			//Click misplacement.
			throw new LimitFault();
		}
		base.OnClick(e);
	}

	protected sealed override void OnDoubleClick(EventArgs e)
	{
		base.OnDoubleClick(e);
	}

	protected sealed override void OnGotFocus(EventArgs e)
	{
		bool focusable = false;

		//Does correction?
		if (provideCorrections && false == redirectingFocus)
		{
			//Not highlight parent.
			redirectingFocus = true;
			//Focus to root window.
			ClickDispatcher.L(this, ref focusable);
			redirectingFocus = false;
		}
		base.OnGotFocus(e);
	}

	/// <summary>
	/// The dispatcher is created once, on the first selection change after the control has a
	/// parent. The change is ignored when the index equals the last handled one, so neither the
	/// base event nor the notifications fire twice for the same index.
	/// </summary>
	protected sealed override void OnSelectedIndexChanged(EventArgs e)
	{
		//Correct parent view.
		if (provideCorrections && null != Parent && null == correction)
		{
			correction = ClickDispatcher.M(this);
		}

		//Check for changes.
		if (currentIndex == SelectedIndex)
		{
			return;
		}
		currentIndex = SelectedIndex;

		if (null != correction)
		{
			correction.J3();
		}

		base.OnSelectedIndexChanged(e);

		if (null != correction)
		{
			ChangeNotifier.C(this);
		}
	}

	//Fits the drop down width to the widest item.
	private void UpdateDropDownWidth()
	{
		int widest = 0;
		int itemWidth = 0;
		int scrollWidth = 0;

		if (Items.Count > 0)
		{
			if (Items.Count > MaxDropDownItems)
			{
				scrollWidth = ProgramHost.ScrollBarWidth;
			}

			using (Graphics graphics = CreateGraphics())
			{
				Size bounds = new Size(int.MaxValue, int.MaxValue);
				foreach (string item in Items)
				{
					itemWidth = TextRenderer.MeasureText(graphics, item, Font, bounds, TextFormatFlags.ExternalLeading).Width;
					if (itemWidth > widest)
					{
						widest = itemWidth;
					}
				}
			}

			if (widest > 0 && GetWidth() <= widest + scrollWidth)
			{
				itemWidth = widest + scrollWidth;
				if (DropDownWidth != itemWidth)
				{
					DropDownWidth = itemWidth;
				}
				return;
			}
		}

		if (DropDownWidth != GetWidth())
		{
			DropDownWidth = GetWidth();
		}
	}

	//Fits the drop down height to the visible items.
	private void UpdateDropDownHeight()
	{
		int listHeight = 0;

		if (Items.Count > 0)
		{
			// One extra row is added as margin. For example, 5 items with ItemHeight 13 give
			// (5+1)*13 = 78. An empty list uses the control height.
			listHeight = (Math.Min(Items.Count, MaxDropDownItems) + 1) * ItemHeight;
			if (DropDownHeight != listHeight)
			{
				DropDownHeight = listHeight;
			}
		}
		else if (DropDownHeight != GetHeight())
		{
			DropDownHeight = GetHeight();
		}
	}

	//Keeps the opened drop down list inside the screen.
	private void PositionDropDown()
	{
		Rectangle screenArea = Screen.PrimaryScreen.WorkingArea;
		Rectangle bounds = RectangleToScreen(ClientRectangle);
		int listHeight = 0;
		int top = 0;
		int left = 0;

		// The list is placed only when the control's left or right edge lies within the primary
		// screen's width. It opens below the control if it fits and otherwise goes above with a
		// 2-pixel gap. It is aligned to the left edge, then to the right edge, and finally to x=0.
		if ((bounds.X < screenArea.Width && bounds.X >= 0) ||
			(bounds.Right < screenArea.Width && bounds.Right >= 0))
		{
			listHeight = (Math.Min(Items.Count, MaxDropDownItems) + 1) * ItemHeight;

			if (listHeight + bounds.Bottom < screenArea.Height)
			{
				top = bounds.Bottom;
			}
			else
			{
				top = bounds.Top - listHeight - 2;
			}

			if (DropDownWidth <= screenArea.Width - bounds.X)
			{
				left = bounds.Left;
			}
			else if (bounds.X + bounds.Width - 1 - DropDownWidth >= 0)
			{
				left = bounds.Right - DropDownWidth;
			}
			else
			{
				left = 0;
			}

			NativeMethods.SetWindowPosSafe(dropDownHandle, IntPtr.Zero, left, top, DropDownWidth, listHeight, 1u);
		}
	}

	/// <summary>
	/// The four layout-refresh messages are passed to the base first, so the sizes are recalculated
	/// from the list as it stands after the base has handled them. While AddItems runs,
	/// suspendResize skips this so a batch is measured once rather than once per item.
	/// </summary>
	protected sealed override void WndProc(ref Message message)
	{
		switch (message.Msg)
		{
			case LayoutRefreshMessageA:
			case LayoutRefreshMessageB:
			case LayoutRefreshMessageC:
			case LayoutRefreshMessageD:
				base.WndProc(ref message);
				if (false == suspendResize)
				{
					//Calculate new sizes.
					UpdateDropDownWidth();
					UpdateDropDownHeight();
				}
				return;

			// The list handle comes from LParam and must be stored before PositionDropDown, which
			// moves that window. Under Mono this step is skipped and only the base handling runs.
			case DropDownPositionMessage:
				if (false == ProgramHost.IsMono)
				{
					//Place the list's content of items.
					dropDownHandle = message.LParam;
					PositionDropDown();
				}
				base.WndProc(ref message);
				return;

			// This is the same message code that the cursor methods send to this control.
			// Reapplying activeCursor here makes an override or a new cursor take effect at once.
			case 0x0020:
				if (Cursor != activeCursor)
				{
					Cursor = activeCursor;
				}
				base.WndProc(ref message);
				return;
		}
		base.WndProc(ref message);
	}

	/// <summary>
	/// Updates nest. Layout is suspended only at depth 1 and resumed only when the depth returns to
	/// 0. An EndUpdate without a matching BeginUpdate throws.
	/// </summary>
	public new void BeginUpdate()
	{
		layoutDepth++;
		if (1 == layoutDepth)
		{
			SuspendLayout();
		}
	}

	public new void EndUpdate()
	{
		layoutDepth--;
		if (layoutDepth < 0)
		{
			throw new IndexFault() ;
		}
		else if (0 == layoutDepth)
		{
			ResumeLayout(true);
		}
	}

	public void PaintCustom(Graphics graphics, Rectangle dirtyRect)
	{
	}

	/// <summary>
	/// This control cannot host other components, so adding to it always throws.
	/// </summary>
	public void AddToContainer(IHostContainer component)
	{
		throw new LimitFault();
	}

	public void SetBackground(Color color)
	{
	}

	public int GetLayoutDepth()
	{
		return layoutDepth;
	}

	public bool CanSelectItems()
	{
		return false;
	}

	public bool CanDropDown()
	{
		return false;
	}
	
	/// <summary>
	/// Overrides nest. Only the first push saves the cursor in use and switches to BlankCursor, and
	/// only the matching last pop restores it. Two pushes followed by one pop leave the blank
	/// cursor in place.
	/// </summary>
	public void PushBusyCursor()
	{
		cursorOverrideDepth++;
		if (1 == cursorOverrideDepth)
		{
			fallbackCursor = activeCursor;
			activeCursor = ProgramHost.BlankCursor;
			if (Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessageSafe(Handle, 0x0020, Handle, (System.IntPtr)1);
			}
		}
	}

	/// <summary>
	/// The depth going below zero throws. This means every pop needs an earlier push.
	/// </summary>
	public void PopBusyCursor()
	{
		cursorOverrideDepth--;
		if (cursorOverrideDepth < 0)
		{
			throw new IndexFault() ;
		}
		else if (0 == cursorOverrideDepth)
		{
			activeCursor = fallbackCursor;
			if (Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessageSafe(Handle, 0x0020, Handle, (System.IntPtr)1);
			}
		}
	}

	/// <summary>
	/// During an override this returns the cursor that will come back, not the blank one.
	/// </summary>
	public Cursor GetCurrentCursor()
	{
		if (ProgramHost.BlankCursor == activeCursor)
		{
			return (fallbackCursor) ;
		}
		return activeCursor;
	}

	/// <summary>
	/// While an override is active (cursorOverrideDepth above zero), the new cursor is only stored as
	/// the fallback. It becomes visible when the last PopBusyCursor restores it.
	/// </summary>
	public void SetCursor(Cursor cursor)
	{
		if (cursor == null)
		{
			throw(new IndexFault()) ;
		}
		else if (ProgramHost.BlankCursor == cursor)
		{
			throw(new IndexFault()) ;
		}
		else if (cursorOverrideDepth > 0)
		{
			fallbackCursor = cursor;
			return;
		}
		activeCursor = cursor;
		if (Handle != System.IntPtr.Zero)
		{
			NativeMethods.SendMessageSafe(Handle, 0x0020, Handle, (System.IntPtr)1);
		}
	}

	public int GetCursorOverrideDepth()
	{
		return cursorOverrideDepth;
	}
}
