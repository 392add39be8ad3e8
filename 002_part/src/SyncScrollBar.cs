/*
 * A vertical scroll bar that keeps its own logical position (mSoftValue) apart from the native
 * Value and turns native scroll events into committed position changes. The native step sizes stay
 * at 1, and OnScroll rescales line and page steps to mSmallChange and mLargeChange. It clamps each
 * target to 0..Maximum and re-dispatches it to itself as EndScroll, which CommitScroll stores and
 * publishes through base.OnScroll. Thumb drags run in a capture mode started by ThumbTrack and
 * ended by ThumbPosition. Mouse messages in WndProc set flags that decide whether the parent's
 * notifier is told around a change. Instances are made only through the Create methods, attached
 * to a host and recorded in a shared, lock-guarded static array.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

//////////////////////////////////////////////////////////////////
// VERTICAL SCROLLBAR CLASS                                     //
//////////////////////////////////////////////////////////////////

internal sealed class SyncScrollBar : System.Windows.Forms.VScrollBar, IHostContainer
{
	/// <summary>
	/// Notifier of the enclosing design surface, looked up lazily by OnValueChanged and OnScroll
	/// once the bar has a parent and mActAsButton is set; while it is null, every
	/// Focused/ReportBackFocus pair is skipped.
	/// </summary>
	private ClickDispatcher mParentDesignNotifier = null;
	private System.Windows.Forms.Cursor mNormalCursor = System.Windows.Forms.Cursors.Default;
	private System.Windows.Forms.Cursor mOverCursor = System.Windows.Forms.Cursors.Default;
	/// <summary>
	/// Requested visibility and enablement; MakeShown/MakeHidden and Activate/Deactivate touch
	/// Visible and Enabled only when the requested state differs, so repeated calls do nothing.
	/// </summary>
	private bool mIsVisibleByDesign = true;
	private bool mIsEnabledByDesign = true;
	private bool mRaiseFocusedEvent = true;
	private bool mActAsButton = true;
	private bool mParentAllowedForFocus = true;
	/// <summary>
	/// The constructor sets this only when mActAsButton is true; when set, value changes and thumb
	/// releases are wrapped in the notifier's Focused call and ChangeNotifier.ReportBackFocus.
	/// </summary>
	private bool mAllowDoubleEventsForSoftValueChanged = false;
	/// <summary>
	/// Reentrancy guard for MoveCursorIfRequired, so a nested call made while focus is being moved
	/// or locked does nothing.
	/// </summary>
	private bool mMouseCursorChanging = false;
	/// <summary>
	/// Set after each ThumbTrack has pushed mSoftValue into Value; the next OnScroll call clears it
	/// and only resynchronises instead of handling its own event.
	/// </summary>
	private bool mHardValueUpdate = false;
	/// <summary>
	/// True while a target requested through ScrollTo or ForwardEndScroll is being re-dispatched;
	/// it tells the EndScroll handler to commit instead of forwarding again.
	/// </summary>
	private bool mSoftValueIsChanging = false;
	/// <summary>
	/// True from the first ThumbTrack until a ThumbPosition arrives; while set, ScrollTo emits
	/// ThumbTrack and the EndScroll handler finishes the drag through CompleteThumbCapture.
	/// </summary>
	private bool mAsynchronousCapture = false;
	/// <summary>
	/// Set when the left button goes down on the bar and cleared on thumb release or on a deferred
	/// commit; IsDeferred exposes it, and it suppresses the parent notification in OnValueChanged.
	/// </summary>
	private bool mClickedWhileDesignFocused = false;
	/// <summary>
	/// Nesting count for HoldCursor/ReleaseCursor.
	/// </summary>
	private int mOverCount = 0;
	/// <summary>
	/// Nesting count for BeginUpdate/EndUpdate.
	/// </summary>
	private int mSuspendLayoutCount = 0;

	///////////////////////////////////////////////////////
	// SCROLL STEP AND VALUE STATE						 //
	///////////////////////////////////////////////////////

	private int mSmallChange = 1;
	/// <summary>
	/// Page and line steps applied by OnScroll; the native LargeChange and SmallChange stay at 1,
	/// so native step events arrive one unit away and are rescaled to these.
	/// </summary>
	private int mLargeChange = 1;
	/// <summary>
	/// Logical position. OnValueChanged reverts the native Value to it whenever the two differ
	/// outside a drag, or adopts Value on Mono.
	/// </summary>
	private int mSoftValue = 0;
	/// <summary>
	/// Position recorded by each ThumbTrack and each commit, returned by GetLastScrollValue.
	/// </summary>
	private int mAsynchronousLastLargeCapturedScrollValue = 0;


	///////////////////////////////////////////////////////
	// CONSTANTS AND INPUT VARIABLES					 //
	///////////////////////////////////////////////////////

	public const int LeftButtonDownMessage = 513;
	public const int CaptureChangedMessage = 533;

	///////////////////////////////////////////////////////
	// STATIC VARIABLES AND LOCK MECHANISMS              //
	///////////////////////////////////////////////////////

	private static SpinLock	Mutex2;
	/// <summary>
	/// Registry of every constructed bar, filled by AppendControlToCollection; empty slots are null
	/// and the array grows by 1024 when full.
	/// </summary>
	private static SyncScrollBar[] mControlArray;

	static SyncScrollBar()
	{
		// A single lock guards every access to mControlArray; it is acquired by spinning on
		// TryEnter.
		Mutex2 = new SpinLock();
		
		mControlArray = new SyncScrollBar[1024];
		for(int i=0; i<mControlArray.Length; i++)
		{
			mControlArray[i] = null;
		}
	}

	///////////////////////////////////////////////////////
	// SHARED METHODS                                    //
	///////////////////////////////////////////////////////

	internal static SyncScrollBar Create(IHostContainer obj)
	{
		// Default options: acts as a button, parent notification enabled, parent focus transfer
		// off.
		return CreateCore(obj, true,true,false);
	}

	internal static SyncScrollBar CreateWithFocus(IHostContainer obj, bool ActAsButton)
	{
		return CreateCore(obj, ActAsButton, true,false);
	}

	internal static SyncScrollBar CreateWithOptions(IHostContainer obj, bool ActAsButton, bool	AllowDoubleEventsForSoftValueChanged)
	{
		return CreateCore(obj, ActAsButton, AllowDoubleEventsForSoftValueChanged,false);
	}

	/// <summary>
	/// Throws IndexFault for a null host, otherwise builds the bar and passes it to the host's
	/// Attach before returning it; because SyncScrollBar.Attach throws LimitFault, another
	/// SyncScrollBar cannot serve as host.
	/// </summary>
	internal static SyncScrollBar CreateCore(IHostContainer obj, bool ActAsButton, bool	AllowDoubleEventsForSoftValueChanged, bool	AllowDoubleEventsForSoftScroll)
	{
		SyncScrollBar tobj = null;

		if (obj == null)
		{
			throw new IndexFault();
		}
		tobj = new SyncScrollBar(ActAsButton, AllowDoubleEventsForSoftValueChanged, AllowDoubleEventsForSoftScroll);
		obj.Attach(tobj);
		return tobj;
	}

	///////////////////////////////////////////////////////
	// STATIC SCROLL BAR METHODS                         //
	///////////////////////////////////////////////////////

	private static void AppendControlToCollection(SyncScrollBar obj)
	{
		bool Status = false;
		SyncScrollBar[] mOldArray = null;

		//////////////////
		// LOCK SYSTEM  //
		//////////////////
		if (obj == null)
		{
			throw new IndexFault();
		}
		// Any exception inside, including the LimitFault raised for a bar already present, is
		// caught below; the lock is released if held and the call returns normally without adding
		// the bar.
		try
		{
			do 
			{
				// TryEnter without a timeout tries once and returns, so this loop spins until
				// Status becomes true.
				Mutex2.TryEnter(ref Status);
			} while(! Status);

			for (int i=0; i<=mControlArray.Length-1; i++)
			{
				if (mControlArray[i] == obj)
				{
					throw new LimitFault();
				}
			}

			for (int i=0; i<=mControlArray.Length-1; i++)
			{
				if (mControlArray[i] == null)
				{
					mControlArray[i] = obj;
					// Exit receives Status, which is true here, requesting a memory barrier on
					// release.
					Mutex2.Exit(Status);
					return;
				}
			}

			// No free slot, so the contents are copied into an array 1024 longer; a full array of
			// 1024 becomes 2048 entries with the new bar at index 1024.
			mOldArray = ((SyncScrollBar[]) (mControlArray.Clone()));
			mControlArray = new SyncScrollBar[mOldArray.Length+1024];
			for (int i=0; i<=mOldArray.Length-1; i++)
			{

				mControlArray[i] = mOldArray[i];
				mOldArray[i] = null;
			}

			mControlArray[mOldArray.Length] = obj;

			for (int i=mOldArray.Length+1; i<=mControlArray.Length-1; i++)
			{
				mControlArray[i] = null;
			}

			mOldArray = null;

			Mutex2.Exit(Status);
		}
		catch(System.Exception)
		{
			if (Status)
			{
				Mutex2.Exit(Status);
			}
		}

	}

	///////////////////////////////////////////////////////
	// HOST CONTAINER METHODS                            //
	///////////////////////////////////////////////////////

	public System.Drawing.Point GetLocation()
	{
		return this.Location;
	}

	public System.Drawing.Size GetSize()
	{
		return this.Size;
	}

	public void SetLocation(System.Drawing.Point Location)
	{
		this.Location = Location;
	}

	public void SetSize(System.Drawing.Size Size)
	{
		// Only a real change is applied, with layout suspended across both setters.
		if (Size.Width != GetWidth() || Size.Height != GetHeight())
		{
			this.BeginUpdate();
			this.SetWidth(Size.Width);
			this.SetHeight(Size.Height);
			this.EndUpdate();
		}
	}

	public void SetWidth(int width)
	{
		// Widths below 1 throw IndexFault; a valid width is still reset by OnSizeChanged unless it
		// equals ProgramHost.ScrollBarWidth.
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

	/// <summary>
	/// Reports the requested visibility, which can differ from IsVisible, because Visible reads
	/// false while a parent is hidden.
	/// </summary>
	public bool IsShown()
	{
		return mIsVisibleByDesign;
	}

	public void MakeShown()
	{
		if (! mIsVisibleByDesign)
		{
			mIsVisibleByDesign = true;
			this.Visible = true;
		}
	}

	public void MakeHidden()
	{
		if (mIsVisibleByDesign)
		{
			mIsVisibleByDesign = false;
			this.Visible = false;
		}
	}

	public void ToggleShown()
	{

		if (! mIsVisibleByDesign)
		{
			MakeShown();
		}
		else
		{
			MakeHidden();
		}
	}

	public void SetShown(bool Visibility)
	{
		if (Visibility)
		{
			MakeShown();
		}
		else
		{
			MakeHidden();
		}
	}

	public bool IsEnabled()
	{		
		return this.Enabled;
	}

	public bool IsVisible()
	{
		return this.Visible;
	}

	/// <summary>
	/// Requested enablement; IsEnabled reads the live Enabled property instead.
	/// </summary>
	public bool IsActive()
	{
		return mIsEnabledByDesign;
	}

	public void Activate()
	{
		if (! mIsEnabledByDesign)
		{
			mIsEnabledByDesign = true;
			this.Enabled = true;
		}
	}

	public void Deactivate()
	{
		if (mIsEnabledByDesign)
		{
			mIsEnabledByDesign = false;
			this.Enabled = false;
		}
	}

	public void ToggleActive()
	{
		if(! mIsEnabledByDesign)
		{
			this.Activate();
		}
		else
		{
			this.Deactivate();
		}
	}

	public void SetActive(bool Enabling)
	{
		if(Enabling)
		{
			this.Activate();
		}
		else
		{
			this.Deactivate();
		}

	}

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);

		// Pins the width to ProgramHost.ScrollBarWidth after every resize; SetWidth raises this
		// handler again, where the widths then match and it stops.
		if (GetWidth() != ProgramHost.ScrollBarWidth)
		{
			SetWidth(ProgramHost.ScrollBarWidth);
		}
	}


	///////////////////////////////////////////////////////
	// STEP AND MAXIMUM VALUE FUNCTIONS                  //
	///////////////////////////////////////////////////////

	internal bool IsDeferred()
	{
		return mClickedWhileDesignFocused;
	}

	internal int GetSmallStep()
	{
		return mSmallChange;
	}

	internal int GetLargeStep()
	{
		return mLargeChange;
	}

	internal void SetSmallStep(int Value)
	{
		// Zero is accepted; negative steps throw IndexFault.
		if (Value < 0)
		{
			throw new IndexFault();
		}

		mSmallChange = Value;
		return;
	}

	internal void SetLargeStep(int Value)
	{
		if (Value < 0)
		{
			throw new IndexFault();
		}

		mLargeChange = Value;
		return;
	}

	internal int GetMaximumChecked()
	{
		if (this.Maximum < 0)
		{
			throw new LimitFault();
		}
		return this.Maximum;
	}

	/// <summary>
	/// Sets Maximum after clamping the logical position. Value 0 scrolls to 0, disables the bar
	/// and, with KeepVisibleState, hides it if it had a range. A new positive Maximum enables the
	/// bar and, with KeepVisibleState, shows it when the old Maximum was 0. An unchanged positive
	/// Maximum does nothing.
	/// </summary>
	internal void SetRange(int Value, bool KeepVisibleState)
	{
		int OldMaximum = 0;

		if (Value < 0)
		{
			throw new IndexFault();
		}

		OldMaximum = this.Maximum;
		if (Value == 0)
		{
			if (mSoftValue != 0)
			{
				this.ScrollTo(0);
			}

			this.Maximum = 0;
			this.Deactivate();
			if (KeepVisibleState && OldMaximum != 0)
			{
				MakeHidden();
			}
			return;
		}
		else
		{
			if (Value != OldMaximum)
			{
				// Shrinking below the position moves it first; with Maximum 100 and position 80,
				// SetRange(50) scrolls to 50 and then sets Maximum to 50.
				if (Value < OldMaximum && mSoftValue > Value)
				{
					this.ScrollTo(Value);
				}

				this.Maximum = Value;
				this.Activate();
				if (KeepVisibleState && OldMaximum == 0)
				{
					MakeShown();
				}
				return;
			}
		}
	}

	protected override void OnValueChanged(EventArgs e)
	{
		bool notifyParent = false;

		if (mActAsButton && this.Parent != null && mParentDesignNotifier == null)
		{
			mParentDesignNotifier = ClickDispatcher.FindDesignNotifier(this);
		}

		// Nothing to reconcile; outside a drag resync this also closes a pending ScrollTo.
		if (mSoftValue == this.Value)
		{
			if (! mHardValueUpdate && mSoftValueIsChanging)
			{
				mSoftValueIsChanging = false;
			}
			return;
		}

		// ScrollTo here emits a ThumbTrack clamped to 0..Maximum.
		if (! mHardValueUpdate && ! mSoftValueIsChanging && mAsynchronousCapture)
		{
			/////////////////////////////////////////////////////////////////////////
			// THE USER IS DRAGGING THE THUMB: ROUTE THE NEW VALUE THROUGH SCROLL  //
			/////////////////////////////////////////////////////////////////////////
			this.ScrollTo(this.Value);
			return;
		}

		// The parent is notified only for bars created with that option, and not between a
		// left-button press and the capture release, nor while a click is deferred.
		notifyParent = mAllowDoubleEventsForSoftValueChanged && mRaiseFocusedEvent && ! mClickedWhileDesignFocused;
		if (notifyParent && mParentDesignNotifier != null)
		{
			mParentDesignNotifier.Focused();
		}

		// Elsewhere than Mono, Value is forced back to mSoftValue; that raises this handler once
		// more, and it returns at the equality check.
		if (ProgramHost.IsMono)
		{
			mSoftValue = this.Value;
		}
		else
		{
			this.Value = mSoftValue;
		}

		if (notifyParent && mParentDesignNotifier != null)
		{
			ChangeNotifier.ReportBackFocus(this);
		}
	}

	internal int GetPendingValue()
	{
		return mSoftValue;
	}

	internal int GetLastScrollValue()
	{
		return mAsynchronousLastLargeCapturedScrollValue;
	}

	protected override void OnDoubleClick(EventArgs e)
	{
		base.OnDoubleClick(e);
	}

	/// <summary>
	/// Clamps value to 0..Maximum and sends it through OnScroll. During a drag it goes as
	/// ThumbTrack; otherwise it goes as EndScroll with mSoftValueIsChanging set, so the EndScroll
	/// handler commits it directly. With Maximum 100, -5 sends 0 and 150 sends 100; with Maximum 0,
	/// every value sends 0.
	/// </summary>
	internal void ScrollTo(int value)
	{
		if (mAsynchronousCapture)
		{
			if (value < 0)
			{
				this.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, mSoftValue, 0, ScrollOrientation.VerticalScroll));
			}
			else
			{
				if (value >= this.Maximum)
				{
					if (this.Maximum > 0)
					{
						this.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, mSoftValue, this.Maximum, ScrollOrientation.VerticalScroll));
					}
					else
					{
						this.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, mSoftValue, 0, ScrollOrientation.VerticalScroll));
					}
				}
				else
				{
					this.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, mSoftValue, value, ScrollOrientation.VerticalScroll));
				}
			}

			return;
		}

		mSoftValueIsChanging = true;
		if (value < 0)
		{
			this.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, mSoftValue, 0, ScrollOrientation.VerticalScroll));
		}
		else
		{
			if (value >= this.Maximum)
			{
				if (this.Maximum > 0)
				{
					this.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, mSoftValue, this.Maximum, ScrollOrientation.VerticalScroll));
				}
				else
				{
					this.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, mSoftValue, 0, ScrollOrientation.VerticalScroll));
				}
			}
			else
			{
				this.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, mSoftValue, value, ScrollOrientation.VerticalScroll));
			}
		}
		mSoftValueIsChanging = false;
	}

	internal void ScrollToMaximum()
	{
		this.ScrollTo(this.Maximum);
	}

	internal void ScrollToMinimum()
	{
		this.ScrollTo(0);
	}

	/// <summary>
	/// Rewrites every request into a final EndScroll that carries the target position, re-entering
	/// itself for each rewrite. The EndScroll pass then commits, forwards once more, or finishes a
	/// drag. Step cases use the mSmallChange/mLargeChange values read on entry and, in some
	/// branches, the native LargeChange.
	/// </summary>
	protected override void OnScroll(ScrollEventArgs se)
	{
		ScrollEventArgs forwarded;
		int OldSmallChange = 0;
		int OldLargeChange = 0;
		int ControlLargeChange = 0;

		if (mActAsButton && this.Parent != null && mParentDesignNotifier == null)
		{
			mParentDesignNotifier = ClickDispatcher.FindDesignNotifier(this);
		}

		// This is the event after a ThumbTrack: the flag is cleared and Value is resynced to
		// mSoftValue. The incoming event itself is not handled; outside a drag, focus moves to the
		// parent, otherwise control falls to the final return.
		if (mHardValueUpdate)
		{
			mHardValueUpdate = false;
			if (this.Value != mSoftValue)
			{
				this.ScrollTo(mSoftValue);
			}

			if (! mHardValueUpdate && ! mAsynchronousCapture)
			{
				this.MoveCursorIfRequired(true);
				return;
			}
		}
		else
		{
			OldSmallChange = mSmallChange;
			OldLargeChange = mLargeChange;
			ControlLargeChange = this.LargeChange;

			// Page up: with native steps of 1, NewValue arrives one below the position, so the gap
			// is rescaled. With position 35 and page step 10, NewValue 34 becomes EndScroll to 25;
			// with position 6 it becomes EndScroll to 0. A gap equal to the step passes through,
			// and a larger gap is cut to one step.
			if (se.Type == ScrollEventType.LargeDecrement)
			{
				this.MoveCursorIfRequired(false);
				if (mSoftValue - se.NewValue == OldLargeChange)
				{
					forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, se.NewValue, ScrollOrientation.VerticalScroll);
					this.OnScroll(forwarded);
					return;
				}

				if (mSoftValue - se.NewValue < OldLargeChange)
				{
					if (mSoftValue - se.NewValue >= 0)
					{
						if (mSoftValue <= OldLargeChange)
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, 0, ScrollOrientation.VerticalScroll);
						}
						else
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue - OldLargeChange, ScrollOrientation.VerticalScroll);
						}

						this.OnScroll(forwarded);
						return;
					}
					else
					{
						// NewValue lies above the position: within one step of 0 the target is 0,
						// otherwise the event is re-dispatched as LargeIncrement with the same
						// values.
						if (mSoftValue <= OldLargeChange)
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, 0, ScrollOrientation.VerticalScroll);
						}
						else
						{
							forwarded = new ScrollEventArgs(ScrollEventType.LargeIncrement, se.OldValue, se.NewValue, ScrollOrientation.VerticalScroll);
						}

						this.OnScroll(forwarded);
						return;
					}
				}
				else
				{
					forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue - OldLargeChange, ScrollOrientation.VerticalScroll);
					this.OnScroll(forwarded);
					return;
				}

			}
			
			// Mirror of page up, clamped at Maximum; with Maximum 100, page step 10 and position
			// 95, NewValue 96 becomes EndScroll to 100.
			if (se.Type == ScrollEventType.LargeIncrement)
			{
				this.MoveCursorIfRequired(false);
				if (se.NewValue - mSoftValue == OldLargeChange)
				{
					forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, se.NewValue, ScrollOrientation.VerticalScroll);
					this.OnScroll(forwarded);
					return;
				}

				if (se.NewValue - mSoftValue < OldLargeChange)
				{
					if (se.NewValue - mSoftValue >= 0)
					{
						if (mSoftValue + OldLargeChange >= this.Maximum)
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, this.Maximum, ScrollOrientation.VerticalScroll);
						}
						else
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue + OldLargeChange, ScrollOrientation.VerticalScroll);
						}

						this.OnScroll(forwarded);
						return;
					}
					else
					{
						if (mSoftValue >= this.Maximum - OldLargeChange)
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, this.Maximum, ScrollOrientation.VerticalScroll);
						}
						else
						{
							forwarded = new ScrollEventArgs(ScrollEventType.LargeDecrement, se.OldValue, se.NewValue, ScrollOrientation.VerticalScroll);
						}

						this.OnScroll(forwarded);
						return;
					}
				}
				else
				{
					forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue + OldLargeChange, ScrollOrientation.VerticalScroll);
					this.OnScroll(forwarded);
					return;
				}

			}
			
			// Line up works like page up with mSmallChange. When NewValue lies above the position,
			// a position below the native LargeChange steps down one line (or to 0); otherwise the
			// event is re-dispatched as SmallIncrement.
			if (se.Type == ScrollEventType.SmallDecrement)
			{
				this.MoveCursorIfRequired(false);
				if (mSoftValue - se.NewValue == OldSmallChange)
				{
					forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, se.NewValue, ScrollOrientation.VerticalScroll);
					this.OnScroll(forwarded);
					return;
				}

				if (mSoftValue - se.NewValue < OldSmallChange)
				{
					if (mSoftValue - se.NewValue >= 0)
					{
						if (mSoftValue <= OldSmallChange)
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, 0, ScrollOrientation.VerticalScroll);
						}
						else
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue - OldSmallChange, ScrollOrientation.VerticalScroll);
						}

						this.OnScroll(forwarded);
						return;
					}
					else
					{
						if (mSoftValue < ControlLargeChange)
						{
							if (mSoftValue < OldSmallChange)
							{
								forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, 0, ScrollOrientation.VerticalScroll);
							}
							else
							{
								forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue - OldSmallChange, ScrollOrientation.VerticalScroll);
							}

							this.OnScroll(forwarded);
							return;
						}
						else
						{
							forwarded = new ScrollEventArgs(ScrollEventType.SmallIncrement, se.OldValue, se.NewValue, ScrollOrientation.VerticalScroll);
							this.OnScroll(forwarded);
							return;
						}
					}
				}
				else
				{
					forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue - OldSmallChange, ScrollOrientation.VerticalScroll);
					this.OnScroll(forwarded);
					return;
				}

			}
			// Line down. When NewValue lies below the position, a position within the native
			// LargeChange of Maximum steps up one line, capped at Maximum; otherwise the event is
			// re-dispatched as SmallDecrement.
			if (se.Type == ScrollEventType.SmallIncrement)
			{
				this.MoveCursorIfRequired(false);
				if (se.NewValue - mSoftValue == OldSmallChange)
				{
					forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, se.NewValue, ScrollOrientation.VerticalScroll);
					this.OnScroll(forwarded);
					return;
				}

				if (se.NewValue - mSoftValue < OldSmallChange)
				{
					if (se.NewValue - mSoftValue >= 0)
					{
						if (mSoftValue + OldSmallChange >= this.Maximum)
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, this.Maximum, ScrollOrientation.VerticalScroll);
						}
						else
						{
							forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue + OldSmallChange, ScrollOrientation.VerticalScroll);
						}

						this.OnScroll(forwarded);
						return;
					}
					else
					{
						if (mSoftValue >= this.Maximum - ControlLargeChange)
						{
							if (mSoftValue + OldSmallChange >= this.Maximum)
							{
								forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, this.Maximum, ScrollOrientation.VerticalScroll);
							}
							else
							{
								forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue + OldSmallChange, ScrollOrientation.VerticalScroll);
							}

							this.OnScroll(forwarded);
							return;
						}
						else
						{
							forwarded = new ScrollEventArgs(ScrollEventType.SmallDecrement, se.OldValue, se.NewValue, ScrollOrientation.VerticalScroll);
							this.OnScroll(forwarded);
							return;
						}
					}
				}
				else
				{
					forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, mSoftValue + OldSmallChange, ScrollOrientation.VerticalScroll);
					this.OnScroll(forwarded);
					return;
				}

			}
			// Home and End jump straight to 0 and to Maximum.
			if (se.Type == ScrollEventType.First)
			{
				this.MoveCursorIfRequired(false);
				forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, 0, ScrollOrientation.VerticalScroll);
				this.OnScroll(forwarded);
				return;

			}

			if (se.Type == ScrollEventType.Last)
			{
				this.MoveCursorIfRequired(false);
				forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, this.Maximum, ScrollOrientation.VerticalScroll);
				this.OnScroll(forwarded);
				return;

			}

			if (se.Type == ScrollEventType.ThumbPosition)
			{
				/////////////////////////////////////////////////////////////////////////////////
				// THIS CAPTURES MOUSE UP OR RELEASED OPERATION, EVEN WHEN THE VALUE DIDNT CHANGE
				/////////////////////////////////////////////////////////////////////////////////
				mAsynchronousCapture = false;
				// Capture is cleared before the EndScroll below is dispatched, so that pass
				// commits instead of calling CompleteThumbCapture, which would send ThumbPosition
				// back here.
				mClickedWhileDesignFocused = false;
				forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, se.NewValue, ScrollOrientation.VerticalScroll);
				if (mAllowDoubleEventsForSoftValueChanged)
				{
					if (mParentDesignNotifier != null)
					{
						mParentDesignNotifier.Focused();
					}

					this.OnScroll(forwarded);
					if (mParentDesignNotifier != null)
					{
						ChangeNotifier.ReportBackFocus(this);
					}
				}
				else
				{
					this.OnScroll(forwarded);
				}

				return;
			}

			if (se.Type == ScrollEventType.ThumbTrack)
			{
				// Drag step: the first one enters capture mode and locks focus. NewValue becomes
				// the position, and base.OnScroll raises Scroll to subscribers before the native
				// thumb is moved.
				if (! ProgramHost.IsMono)
				{
					if (! mAsynchronousCapture)
					{
						mAsynchronousCapture = true;
						this.MoveCursorIfRequired(false);
					}

					mSoftValue = se.NewValue;
					base.OnScroll(se);
					mAsynchronousLastLargeCapturedScrollValue = mSoftValue;
					mHardValueUpdate = true;

					if (this.Value != mSoftValue)
					{
						this.Value = mSoftValue;
					}

					return;
				}
				else
				{
					// On Mono the native thumb is not written; if it disagrees, mSoftValue is
					// taken back from Value after Scroll has been raised.
					if (! mAsynchronousCapture)
					{
						mAsynchronousCapture = true;
						this.MoveCursorIfRequired(false);
					}

					mSoftValue = se.NewValue;
					base.OnScroll(se);
					mAsynchronousLastLargeCapturedScrollValue = mSoftValue;
					mHardValueUpdate = true;
					if (this.Value != mSoftValue)
					{
						mSoftValue = this.Value;
					}

					return;
				}

			}
			else
			{
				// Only EndScroll reaches this block, whether native or rewritten above. A target
				// already marked by ScrollTo or ForwardEndScroll is committed, or, during a drag,
				// finished as ThumbPosition.
				if (mSoftValueIsChanging)
				{
					if (mAsynchronousCapture)
					{
						this.CompleteThumbCapture(se, se.NewValue);
						return;
					}

					this.CommitScroll(se);
					return;
				}

				// A new target not yet marked is marked through ForwardEndScroll and re-entered,
				// so the second pass commits it; position 20 with EndScroll to 30 is forwarded
				// once and then stored as 30.
				if (mSoftValue != se.NewValue)
				{
					if (mAsynchronousCapture)
					{
						this.CompleteThumbCapture(se, se.NewValue);
						return;
					}

					this.ForwardEndScroll(se, se.NewValue);
					return;
				}

				// The target equals the position near the end of the range: commit if one line
				// step would reach Maximum, otherwise move one line step.
				if (mSoftValue >= this.Maximum - ControlLargeChange)
				{
					if (mSoftValue + OldSmallChange >= this.Maximum)
					{
						if (mAsynchronousCapture)
						{
							this.CompleteThumbCapture(se, this.Maximum);
							return;
						}

						this.CommitScroll(se);
						return;
					}

					if (mAsynchronousCapture)
					{
						this.CompleteThumbCapture(se, mSoftValue + OldSmallChange);
						return;
					}

					this.ForwardEndScroll(se, mSoftValue + OldSmallChange);
					return;
				}

				if (mAsynchronousCapture)
				{
					this.CompleteThumbCapture(se, se.NewValue);
					return;
				}

				this.CommitScroll(se);
			}

		}

		return;


	}

	/// <summary>
	/// Ends a drag by re-dispatching as ThumbPosition, whose handler clears capture and commits,
	/// then moves focus to the parent when allowed.
	/// </summary>
	private void CompleteThumbCapture(ScrollEventArgs se, int newValue)
	{
		ScrollEventArgs forwarded = new ScrollEventArgs(ScrollEventType.ThumbPosition, se.OldValue, newValue, ScrollOrientation.VerticalScroll);
		this.OnScroll(forwarded);
		this.MoveCursorIfRequired(true);
	}

	/// <summary>
	/// Marks the target as requested and re-enters OnScroll, so the EndScroll handler commits it on
	/// the second pass.
	/// </summary>
	private void ForwardEndScroll(ScrollEventArgs se, int newValue)
	{
		mSoftValueIsChanging = true;
		ScrollEventArgs forwarded = new ScrollEventArgs(ScrollEventType.EndScroll, se.OldValue, newValue, ScrollOrientation.VerticalScroll);
		this.OnScroll(forwarded);
		mSoftValueIsChanging = true;
	}

	/// <summary>
	/// Stores the target as the position and publishes it. A click deferred until capture release
	/// sets Value and re-enters OnScroll, whose nested commit raises Scroll. Otherwise Scroll is
	/// raised directly, wrapped in parent notification only when the native Value had to be moved.
	/// </summary>
	private void CommitScroll(ScrollEventArgs se)
	{
		mSoftValue = se.NewValue;
		mAsynchronousLastLargeCapturedScrollValue = mSoftValue;
		// mRaiseFocusedEvent is false from a left-button press until capture is released, so this
		// path runs only for a commit after that release while the click flag is still set.
		if (mRaiseFocusedEvent && mClickedWhileDesignFocused)
		{
			mClickedWhileDesignFocused = false;
			this.Value = mSoftValue;
			if (mAllowDoubleEventsForSoftValueChanged)
			{
				if (mParentDesignNotifier != null)
				{
					mParentDesignNotifier.Focused();
				}

				this.OnScroll(se);
				if (mParentDesignNotifier != null)
				{
					ChangeNotifier.ReportBackFocus(this);
				}
			}
			else
			{
				this.OnScroll(se);
			}
		}
		else if (this.Value != mSoftValue)
		{
			this.Value = mSoftValue;
			if (mParentDesignNotifier != null)
			{
				mParentDesignNotifier.Focused();
			}

			base.OnScroll(se);
			if (mParentDesignNotifier != null)
			{
				ChangeNotifier.ReportBackFocus(this);
			}
		}
		else
		{
			base.OnScroll(se);
		}

		mSoftValueIsChanging = false;
	}

	/// <summary>
	/// With false, focus is locked through ClickDispatcher for button-like bars; with true, focus
	/// goes to the parent if the bar was created with parent focus allowed.
	/// </summary>
	private void MoveCursorIfRequired(bool AllowTransferFocus)
	{
		bool focusarg = false;
		if (! mMouseCursorChanging)
		{
			mMouseCursorChanging = true;
			if (! AllowTransferFocus)
			{
				if (mActAsButton)
				{
					ClickDispatcher.LockFocus(this, ref focusarg);
				}
			}
			else
			{
				if (mParentAllowedForFocus && this.Parent != null)
				{
					if (! this.Parent.Focused)
					{
						this.Parent.Focus();
					}
				}
			}

			mMouseCursorChanging = false;
		}

		return;
	}


	///////////////////////////////////////////////////////
	// CONSTRUCTORS                                      //
	///////////////////////////////////////////////////////

	private SyncScrollBar(bool ActAsButton, bool AllowDoubleEventsForSoftValueChanged, bool AllowDoubleEventsForSoftScroll)
	{
		// Layout is suspended while properties are set. The bar starts with range 0, value 0,
		// native steps of 1 and disabled, and it is registered in mControlArray last.
		this.BeginUpdate();
		mActAsButton = ActAsButton;
		// The third factory flag is stored as mParentAllowedForFocus.
		mParentAllowedForFocus = AllowDoubleEventsForSoftScroll;
		if (! mActAsButton)
		{
			mAllowDoubleEventsForSoftValueChanged = false;
		}
		else
		{
			mAllowDoubleEventsForSoftValueChanged = AllowDoubleEventsForSoftValueChanged;
		}

		this.SetWidth(ProgramHost.ScrollBarWidth);

		this.Maximum = 0;
		this.Minimum = 0;
		this.Value = 0;
		this.SmallChange = 1;
		this.LargeChange = 1;
		this.Deactivate();
		this.EndUpdate();
		AppendControlToCollection(this);
		return;
	}

	///////////////////////////////////////////////////////
	// LAYOUT UPDATE METHODS                             //
	///////////////////////////////////////////////////////

	public void BeginUpdate()
	{
		// Only the outermost call suspends layout; nested calls only count.
		mSuspendLayoutCount++;
		if (mSuspendLayoutCount == 1)
		{
			this.SuspendLayout();
		}
	}

	public void EndUpdate()
	{
		mSuspendLayoutCount--;
		// More EndUpdate than BeginUpdate calls throw LimitFault; the last matching call resumes
		// layout and lays out at once.
		if (mSuspendLayoutCount < 0)
		{
			throw new LimitFault();
		}

		if (mSuspendLayoutCount == 0)
		{
			this.ResumeLayout(true);
		}
	}

	///////////////////////////////////////////////////////
	// HOST CONTAINER VISUAL METHODS                     //
	///////////////////////////////////////////////////////

	public void PaintContent(System.Drawing.Graphics G, System.Drawing.Rectangle ClipRectangle)
	{
	}

	public void Attach(IHostContainer MatchNormalControl)
	{
		// A scroll bar cannot host other controls; attaching to it always throws.
		throw new LimitFault();
	}

	public void SetBackColor(System.Drawing.Color Colorarg)
	{
	}

	public int GetLayoutDepth()
	{
		return mSuspendLayoutCount;
	}

	public bool HasPendingUpdate()
	{
		return false;
	}

	public bool IsReadOnly()
	{
		return false;
	}

	public void HoldCursor()
	{
		// The first hold saves the current cursor in mOverCursor and swaps in
		// ProgramHost.BlankCursor; later holds only count. Message 32 is posted so WndProc
		// reapplies the cursor.
		mOverCount++;
		if (mOverCount == 1)
		{
			mOverCursor = mNormalCursor;
			mNormalCursor = ProgramHost.BlankCursor;
			if (this.Handle != System.IntPtr.Zero)
			{
				NativeMethods.PostMessage(this.Handle, 32, this.Handle, (System.IntPtr) 1);
			}
		}
	}

	public void ReleaseCursor()
	{
		// The last release restores the saved cursor; more releases than holds throw LimitFault.
		mOverCount--;
		if (mOverCount < 0)
		{
			throw new LimitFault();
		}

		if (mOverCount == 0)
		{
			mNormalCursor = mOverCursor;
			if (this.Handle != System.IntPtr.Zero)
			{
				NativeMethods.PostMessage(this.Handle, 32, this.Handle, (System.IntPtr) 1);
			}
		}
	}

	public System.Windows.Forms.Cursor GetCursor()
	{
		// While held, the saved cursor is reported, not the blank one.
		if (mNormalCursor == ProgramHost.BlankCursor)
		{
			return mOverCursor;
		}

		return mNormalCursor;
	}

	public void SetCursor(System.Windows.Forms.Cursor TargetCursor)
	{
		if (TargetCursor == (System.Windows.Forms.Cursor) null)
		{
			throw new IndexFault();
		}

		if (TargetCursor == ProgramHost.BlankCursor)
		{
			throw new IndexFault();
		}

		// During a hold the new cursor replaces the saved one and takes effect on the last
		// release.
		if (mNormalCursor == ProgramHost.BlankCursor)
		{
			mOverCursor = TargetCursor;
		}
		else
		{
			mNormalCursor = TargetCursor;
			if (this.Handle != System.IntPtr.Zero)
			{
				NativeMethods.PostMessage(this.Handle, 32, this.Handle, (System.IntPtr) 1);
			}
		}
	}

	public int GetCursorHoldCount()
	{
		return mOverCount;
	}


	protected override void WndProc(ref Message m)
	{
		switch (m.Msg)
		{
			///////////////////////////////////////////////////////////////////////////////
			case 32: // 0x20
			{
				// Message 32 applies mNormalCursor before default handling, so HoldCursor,
				// ReleaseCursor and SetCursor take effect when their posted message arrives.
				if (this.Cursor != mNormalCursor)
				{
					this.Cursor = mNormalCursor;
				}
				base.WndProc(ref m);
				break;
			}
			case LeftButtonDownMessage:
			{
				// The flags are set before base processing, so scroll events raised while the
				// press is handled see the click as deferred and skip parent notification.
				mRaiseFocusedEvent = false;
				mClickedWhileDesignFocused = true;
				base.WndProc(ref m);
				break;
			}
			case CaptureChangedMessage:
			{
				// mRaiseFocusedEvent is restored only after base processing, so events raised
				// while capture is released still see it false.
				base.WndProc(ref m);
				///////////////////////////////////////////////////////////
				mRaiseFocusedEvent = true;
				///////////////////////////////////////////////////////////
				break;
			}
			default:
			{
				base.WndProc(ref m);
				break;
			}
		}

	}
}
