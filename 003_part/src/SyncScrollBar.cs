/*
 * Horizontal scroll bar that keeps its own position in currentValue and routes every scroll and
 * value change through OnScroll, so the position moves by its own line and track steps rather than
 * the base SmallChange and LargeChange, which the constructor fixes at 1. Arrow and page clicks,
 * First and Last are rewritten as EndScroll events at a clamped target and sent back into
 * OnScroll. Its default branch commits the target into Value, raises the base Scroll event and,
 * for bars built with notify, brackets the change with CountPopupEntry on the owning panel and
 * TitledStackPanel.ActivateSection. OnValueChanged then reconciles Value with currentValue:
 * outside Mono it pushes currentValue back into Value, and on Mono it copies Value into
 * currentValue. WndProc tracks the press and capture state that gates those panel calls, and
 * applies a cursor that Update and Repaint swap for a wait cursor in nested pairs.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal sealed class SyncScrollBar : HScrollBar, IControlElement
{
	/// <summary>
	/// Equals 513, the value WndProc matches to set mouseDown and clear captureReleased.
	/// </summary>
	public const int LeftButtonDownMessage = 0x201;
	/// <summary>
	/// Equals 0x215, the value WndProc matches to set captureReleased again after the base
	/// handling.
	/// </summary>
	public const int CaptureChangedMessage = 533;
	/// <summary>
	/// Nesting count of Update/Repaint pairs; the wait cursor is active while it is above zero.
	/// </summary>
	private int waitCursorDepth;
	/// <summary>
	/// Cursor to restore once waitCursorDepth returns to zero.
	/// </summary>
	private Cursor savedCursor = Cursors.Default;
	private Cursor activeCursor = Cursors.Default;
	/// <summary>
	/// Found lazily through CollapsiblePanel.FindOwningPanel the first time a value or scroll event
	/// arrives while attached and parented; it stays null otherwise.
	/// </summary>
	private CollapsiblePanel owningPanel;
	private bool attachToPanel = true;
	private bool shown = true;
	private bool active = true;
	/// <summary>
	/// Only true when attachToPanel is also true; the constructor forces it off for detached bars.
	/// </summary>
	private bool notifyPanel;
	private bool focusParent = true;
	/// <summary>
	/// Re-entry guard for RouteFocus, since focus or activation changes can raise scroll events
	/// that call it again.
	/// </summary>
	private bool routing;
	/// <summary>
	/// Set by a ThumbTrack event; the next OnScroll clears it and snaps Value back to currentValue.
	/// </summary>
	private bool thumbPending;
	/// <summary>
	/// Marks a programmatic move in progress; OnScroll's default branch and OnValueChanged clear it
	/// once the value is committed or already matches.
	/// </summary>
	private bool settingValue;
	/// <summary>
	/// Step used for arrow clicks in place of SmallChange.
	/// </summary>
	private int lineStep = 1;
	/// <summary>
	/// Step used for page clicks in place of LargeChange.
	/// </summary>
	private int trackStep = 1;
	/// <summary>
	/// The position this class treats as authoritative; Value is reconciled against it.
	/// </summary>
	private int currentValue;
	private int lastScrollValue;
	private bool tracking;
	private bool mouseDown;
	/// <summary>
	/// False from a left-button press until capture changes; panel notifications in OnValueChanged
	/// need it true.
	/// </summary>
	private bool captureReleased = true;
	/// <summary>
	/// Nesting count of Show/Arrange pairs; layout is suspended while it is above zero.
	/// </summary>
	private int layoutDepth;
	private static CriticalLock registryLock;
	private static SyncScrollBar[] registry;
	/// <summary>
	/// Starts the registry with 1024 empty slots; Register grows it in further blocks of 1024.
	/// </summary>
	static SyncScrollBar()
	{
		registryLock = new CriticalLock();
		registry = new SyncScrollBar[1024];
		for (int index = 0; index < registry.Length; index++)
		{
			registry[index] = null;
		}
	}

/// <summary>
/// Defaults: attached to a panel, focuses the parent after scrolling, no panel notification.
/// </summary>
internal static SyncScrollBar Create(IControlElement parent)
{
	return Create(parent, true, true, false);
}
internal static SyncScrollBar Create(IControlElement parent, bool attach)
{
	return Create(parent, attach, true, false);
}
internal static SyncScrollBar Create(IControlElement parent, bool attach, bool focus)
{
	return Create(parent, attach, focus, false);
}
/// <summary>
/// The parent must not be null; parent.SetParent receives the new bar so the parent element can
/// take it in.
/// </summary>
internal static SyncScrollBar Create(IControlElement parent, bool attach, bool focus, bool notify)
{
	SyncScrollBar scrollBar = null;
	if ((object)parent == null)
	{
		throw new InvalidArgumentException();
	}
	scrollBar = new SyncScrollBar(attach, focus, notify);
	parent.SetParent(scrollBar);
	return scrollBar;
}
/// <summary>
/// Show and Arrange bracket the setup so layout stays suspended until every property is set.
/// </summary>
private SyncScrollBar(bool attach, bool focus, bool notify)
	: base()
{
	Show();
	attachToPanel = attach;
	focusParent = focus;
	if (!attachToPanel)
	{
		notifyPanel = false;
	}
	else
	{
		notifyPanel = notify;
	}
	// Height comes from AppEnvironment.HorizontalScrollHeight, which OnSizeChanged also enforces.
	SetTop(AppEnvironment.HorizontalScrollHeight);
	Maximum = 0;
	Minimum = 0;
	Value = 0;
	SmallChange = 1;
	LargeChange = 1;
	// active starts true, so this disables the bar until SetMaximum sets a nonzero range.
	EndDrag();
	Arrange();
	Register(this);
}
/// <summary>
/// Spins on TryEnter until it yields a nonzero token, then stores the bar in the first empty slot.
/// A bar already present raises InvalidStateException, which the catch below swallows after
/// releasing the lock, so the registry is left unchanged.
/// </summary>
private static void Register(SyncScrollBar scrollBar)
{
	int token = 0;
	SyncScrollBar[] previous = null;
	if ((object)scrollBar == null)
	{
		throw new InvalidArgumentException();
	}
	try
	{
		do
		{
			registryLock.TryEnter(ref token);
		}
		while (token == 0);
		for (int index = 0; index < registry.Length; index++)
		{
			if ((object)registry[index] == (object)scrollBar)
			{
				throw new InvalidStateException();
			}
		}
		for (int index = 0; index < registry.Length; index++)
		{
			if ((object)registry[index] == null)
			{
				registry[index] = scrollBar;
				registryLock.Exit(token);
				return;
			}
		}
		// No free slot: a copy 1024 longer is made and the bar goes in the first new slot, so a
		// full 1024-slot array becomes 2048 with the bar at index 1024.
		previous = registry;
		registry = new SyncScrollBar[previous.Length + 1024];
		for (int index = 0; index < previous.Length; index++)
		{
			registry[index] = previous[index];
			previous[index] = null;
		}
		registry[previous.Length] = scrollBar;
		for (int index = previous.Length + 1; index < registry.Length; index++)
		{
			registry[index] = null;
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
public new Point Location()
{
	return base.Location;
}
public Size ElementSize()
{
	return Size;
}
public void SetLocation(Point location)
{
	base.Location = location;
}
/// <summary>
/// SetLeft and SetTop set width and height here; OnSizeChanged resets the height to
/// HorizontalScrollHeight whenever a size change reaches it.
/// </summary>
public void SetSize(Size size)
{
	if (size.Width != Width() || size.Height != Height())
	{
		Show();
		SetLeft(size.Width);
		SetTop(size.Height);
		Arrange();
	}
}
public void SetLeft(int width)
{
	if (width < 1)
	{
		throw new InvalidArgumentException();
	}
	base.Width = width;
}
public void SetTop(int height)
{
	if (height < 1)
	{
		throw new InvalidArgumentException();
	}
	base.Height = height;
}
public new int Width()
{
	return base.Width;
}
public new int Height()
{
	return base.Height;
}
/// <summary>
/// Returns the visibility flag that Deactivate sets and Reset clears.
/// </summary>
public bool IsPressed()
{
	return shown;
}
/// <summary>
/// Makes the bar visible; the flag keeps repeated calls from touching Visible again.
/// </summary>
public void Deactivate()
{
	if (!shown)
	{
		shown = true;
		Visible = true;
	}
}
/// <summary>
/// Hides the bar; the opposite of Deactivate.
/// </summary>
public void Reset()
{
	if (shown)
	{
		shown = false;
		Visible = false;
	}
}
/// <summary>
/// Toggles visibility through Deactivate and Reset.
/// </summary>
public void Activate()
{
	if (!shown)
	{
		Deactivate();
	}
	else
	{
		Reset();
	}
}
public void SetEnabled(bool visible)
{
	if (visible)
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
	return Enabled;
}
public bool IsActive()
{
	return Visible;
}
/// <summary>
/// Returns the flag that mirrors Enabled through BeginDrag and EndDrag.
/// </summary>
public bool IsDragging()
{
	return active;
}
/// <summary>
/// Enables the bar; SetMaximum calls it when the range becomes nonzero.
/// </summary>
public void BeginDrag()
{
	if (!active)
	{
		active = true;
		Enabled = true;
	}
}
/// <summary>
/// Disables the bar; used when the range drops to zero.
/// </summary>
public void EndDrag()
{
	if (active)
	{
		active = false;
		Enabled = false;
	}
}
/// <summary>
/// Toggles Enabled through BeginDrag and EndDrag.
/// </summary>
public void Collapse()
{
	if (!active)
	{
		BeginDrag();
	}
	else
	{
		EndDrag();
	}
}
public void SetVisible(bool enabled)
{
	if (enabled)
	{
		BeginDrag();
	}
	else
	{
		EndDrag();
	}
}
protected override void OnDoubleClick(EventArgs e)
{
	base.OnDoubleClick(e);
}
protected override void OnSizeChanged(EventArgs e)
{
	base.OnSizeChanged(e);
	if (Height() != AppEnvironment.HorizontalScrollHeight)
	{
		SetTop(AppEnvironment.HorizontalScrollHeight);
	}
}
internal bool IsMouseDown()
{
	return mouseDown;
}
internal int GetLineStep()
{
	return lineStep;
}
internal int GetTrackStep()
{
	return trackStep;
}
/// <summary>
/// Zero is accepted; a step of 0 makes arrow clicks resolve to the current position.
/// </summary>
internal void SetLineStep(int step)
{
	if (step < 0)
	{
		throw new InvalidArgumentException();
	}
	lineStep = step;
}
internal void SetTrackStep(int step)
{
	if (step < 0)
	{
		throw new InvalidArgumentException();
	}
	trackStep = step;
}
internal int GetMaximumValue()
{
	if (Maximum < 0)
	{
		throw new InvalidArgumentException();
	}
	return Maximum;
}
/// <summary>
/// Keeps the bar consistent with the new range: a shrinking range first scrolls back inside it, a
/// zero range scrolls to 0 and disables, and toggleVisibility shows or hides the bar only when the
/// range crosses to or from zero.
/// </summary>
internal void SetMaximum(int maximum, bool toggleVisibility)
{
	int oldMaximum = 0;
	if (maximum < 0)
	{
		throw new InvalidArgumentException();
	}
	oldMaximum = Maximum;
	if (maximum != oldMaximum)
	{
		if (maximum != 0)
		{
			// Example: old maximum 100, currentValue 80, new maximum 50 scrolls to 50 before
			// Maximum is lowered.
			if (maximum < oldMaximum && currentValue > maximum)
			{
				ScrollToValue(maximum);
			}
			Maximum = maximum;
			if (!IsDragging())
			{
				BeginDrag();
			}
			if (toggleVisibility && oldMaximum == 0)
			{
				Deactivate();
			}
		}
		else
		{
			// Scrolls to 0 while the old Maximum is still set, then clears the range.
			if (currentValue != 0)
			{
				ScrollToValue(0);
			}
			Maximum = 0;
			if (IsDragging())
			{
				EndDrag();
			}
			if (toggleVisibility && oldMaximum != 0)
			{
				Reset();
			}
		}
	}
}
/// <summary>
/// base.OnValueChanged is never called here; the handler only re-applies currentValue when Value
/// drifts from it. Setting Value re-enters this method, which then finds the two equal and stops.
/// </summary>
protected override void OnValueChanged(EventArgs e)
{
	// Finds the owning panel on first use so the notification calls below have a target.
	if (attachToPanel && (object)Parent != null && (object)owningPanel == null)
	{
		owningPanel = CollapsiblePanel.FindOwningPanel(this);
	}
	if (!AppEnvironment.IsMonoRuntime)
	{
		if (!thumbPending)
		{
			if (!settingValue)
			{
				if (currentValue != Value)
				{
					// While the thumb is dragged, a direct Value change goes through
					// ScrollToValue, which issues a ThumbTrack event.
					if (tracking)
					{
						ScrollToValue(Value);
					}
					else
					{
						if (notifyPanel)
						{
							// Panel notifications fire only after capture has been released and no
							// press is pending, so changes made during a mouse press skip them.
							if (captureReleased && !mouseDown)
							{
								if ((object)owningPanel != null)
								{
									owningPanel.CountPopupEntry();
								}
								Value = currentValue;
								if ((object)owningPanel != null)
								{
									TitledStackPanel.ActivateSection(this);
								}
							}
							else
							{
								Value = currentValue;
							}
						}
						else
						{
							Value = currentValue;
						}
					}
				}
			}
			else
			{
				if (currentValue != Value)
				{
					if (notifyPanel)
					{
						if (captureReleased && !mouseDown)
						{
							if ((object)owningPanel != null)
							{
								owningPanel.CountPopupEntry();
							}
							Value = currentValue;
							if ((object)owningPanel != null)
							{
								TitledStackPanel.ActivateSection(this);
							}
						}
						else
						{
							Value = currentValue;
						}
					}
					else
					{
						Value = currentValue;
					}
				}
				else
				{
					// Value already matches, so the programmatic move is done.
					settingValue = false;
				}
			}
		}
		else if (currentValue != Value)
		{
			if (notifyPanel)
			{
				if (captureReleased && !mouseDown)
				{
					if ((object)owningPanel != null)
					{
						owningPanel.CountPopupEntry();
					}
					Value = currentValue;
					if ((object)owningPanel != null)
					{
						TitledStackPanel.ActivateSection(this);
					}
				}
				else
				{
					Value = currentValue;
				}
			}
			else
			{
				Value = currentValue;
			}
		}
	}
	else if (!thumbPending)
	{
		if (!settingValue)
		{
			if (currentValue != Value)
			{
				if (tracking)
				{
					ScrollToValue(Value);
				}
				else
				{
					if (notifyPanel)
					{
						if (captureReleased && !mouseDown)
						{
							if ((object)owningPanel != null)
							{
								owningPanel.CountPopupEntry();
							}
							currentValue = Value;
							if ((object)owningPanel != null)
							{
								TitledStackPanel.ActivateSection(this);
							}
						}
						else
						{
							currentValue = Value;
						}
					}
					else
					{
						currentValue = Value;
					}
				}
			}
		}
		else
		{
			if (currentValue != Value)
			{
				if (notifyPanel)
				{
					if (captureReleased && !mouseDown)
					{
						if ((object)owningPanel != null)
						{
							owningPanel.CountPopupEntry();
						}
						currentValue = Value;
						if ((object)owningPanel != null)
						{
							TitledStackPanel.ActivateSection(this);
						}
					}
					else
					{
						currentValue = Value;
					}
				}
				else
				{
					currentValue = Value;
				}
			}
			else
			{
				settingValue = false;
			}
		}
	}
	else if (currentValue != Value)
	{
		if (notifyPanel)
		{
			if (captureReleased && !mouseDown)
			{
				if ((object)owningPanel != null)
				{
					owningPanel.CountPopupEntry();
				}
				currentValue = Value;
				if ((object)owningPanel != null)
				{
					TitledStackPanel.ActivateSection(this);
				}
			}
			else
			{
				currentValue = Value;
			}
		}
		else
		{
			currentValue = Value;
		}
	}
}
/// <summary>
/// Every non-thumb event is reduced to an EndScroll or ThumbPosition at a target computed from
/// currentValue and sent back into this method. The default branch then commits that target, so
/// each user action settles in one place.
/// </summary>
protected override void OnScroll(ScrollEventArgs e)
{
	ScrollEventArgs args;
	int line = 0;
	int track = 0;
	int page = 0;
	if (attachToPanel && (object)Parent != null && (object)owningPanel == null)
	{
		owningPanel = CollapsiblePanel.FindOwningPanel(this);
	}
	// Follow-up to a ThumbTrack: the pending flag is cleared before ScrollToValue, which can set
	// it again. Focus returns to the parent only when the drag has not started another track.
	if (thumbPending)
	{
		thumbPending = false;
		if (Value != currentValue)
		{
			ScrollToValue(currentValue);
		}
		if (!thumbPending && !tracking)
		{
			RouteFocus(true);
		}
	}
	else
	{
		line = lineStep;
		track = trackStep;
		page = LargeChange;
		switch (e.Type)
		{
			case ScrollEventType.LargeDecrement:
				{
					RouteFocus(false);
					// Page left: the target is currentValue minus trackStep, clamped at 0.
					// Example: currentValue 10, trackStep 4 and base NewValue 9 resolve to
					// EndScroll at 6; with currentValue 3 they resolve to 0.
					if (currentValue - e.NewValue == track)
					{
						args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, e.NewValue);
						this.OnScroll(args);
					}
					else
					{
						if (currentValue - e.NewValue < track)
						{
							if (currentValue - e.NewValue >= 0)
							{
								if (currentValue <= track)
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, 0);
								}
								else
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue - track);
								}
								this.OnScroll(args);
							}
							else
							{
								// NewValue lies above currentValue, so the event is resent as
								// LargeIncrement unless currentValue is within one track step of
								// 0.
								if (currentValue <= track)
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, 0);
								}
								else
								{
									args = new ScrollEventArgs(ScrollEventType.LargeIncrement, e.OldValue, e.NewValue);
								}
								this.OnScroll(args);
							}
						}
						else
						{
							args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue - track);
							this.OnScroll(args);
						}
					}
					break;
				}
			case ScrollEventType.LargeIncrement:
				{
					RouteFocus(false);
					// Page right, mirrored: the target is currentValue plus trackStep, clamped at
					// Maximum.
					if (e.NewValue - currentValue == track)
					{
						args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, e.NewValue);
						this.OnScroll(args);
					}
					else
					{
						if (e.NewValue - currentValue < track)
						{
							if (e.NewValue - currentValue >= 0)
							{
								if (currentValue + track >= Maximum)
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, Maximum);
								}
								else
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue + track);
								}
								this.OnScroll(args);
							}
							else
							{
								if (currentValue >= Maximum - track)
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, Maximum);
								}
								else
								{
									args = new ScrollEventArgs(ScrollEventType.LargeDecrement, e.OldValue, e.NewValue);
								}
								this.OnScroll(args);
							}
						}
						else
						{
							args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue + track);
							this.OnScroll(args);
						}
					}
					break;
				}
			case ScrollEventType.SmallDecrement:
				{
					RouteFocus(false);
					// Arrow left, using lineStep. When NewValue lies above currentValue,
					// LargeChange decides whether to clamp locally or resend as SmallIncrement.
					if (currentValue - e.NewValue == line)
					{
						args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, e.NewValue);
						this.OnScroll(args);
					}
					else
					{
						if (currentValue - e.NewValue < line)
						{
							if (currentValue - e.NewValue >= 0)
							{
								if (currentValue <= line)
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, 0);
								}
								else
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue - line);
								}
								this.OnScroll(args);
							}
							else
							{
								if (currentValue < page)
								{
									if (currentValue < line)
									{
										args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, 0);
									}
									else
									{
										args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue - line);
									}
									this.OnScroll(args);
								}
								else
								{
									args = new ScrollEventArgs(ScrollEventType.SmallIncrement, e.OldValue, e.NewValue);
									this.OnScroll(args);
								}
							}
						}
						else
						{
							args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue - line);
							this.OnScroll(args);
						}
					}
					break;
				}
			case ScrollEventType.SmallIncrement:
				{
					RouteFocus(false);
					// Arrow right, mirrored: Maximum minus LargeChange is the threshold for
					// clamping locally instead of resending as SmallDecrement.
					if (e.NewValue - currentValue == line)
					{
						args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, e.NewValue);
						this.OnScroll(args);
					}
					else
					{
						if (e.NewValue - currentValue < line)
						{
							if (e.NewValue - currentValue >= 0)
							{
								if (currentValue + line >= Maximum)
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, Maximum);
								}
								else
								{
									args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue + line);
								}
								this.OnScroll(args);
							}
							else
							{
								if (currentValue >= Maximum - page)
								{
									if (currentValue + line >= Maximum)
									{
										args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, Maximum);
									}
									else
									{
										args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue + line);
									}
									this.OnScroll(args);
								}
								else
								{
									args = new ScrollEventArgs(ScrollEventType.SmallDecrement, e.OldValue, e.NewValue);
									this.OnScroll(args);
								}
							}
						}
						else
						{
							args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue + line);
							this.OnScroll(args);
						}
					}
					break;
				}
			case ScrollEventType.First:
				{
					RouteFocus(false);
					args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, 0);
					this.OnScroll(args);
					break;
				}
			case ScrollEventType.Last:
				{
					RouteFocus(false);
					args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, Maximum);
					this.OnScroll(args);
					break;
				}
			// Thumb released: ends tracking and the press, then commits the final position as
			// EndScroll, bracketed by the panel calls when notify is set.
			case ScrollEventType.ThumbPosition:
				{
					tracking = false;
					mouseDown = false;
					args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, e.NewValue);
					if (notifyPanel)
					{
						if ((object)owningPanel != null)
						{
							owningPanel.CountPopupEntry();
						}
						this.OnScroll(args);
						if ((object)owningPanel != null)
						{
							TitledStackPanel.ActivateSection(this);
						}
					}
					else
					{
						this.OnScroll(args);
					}
					break;
				}
			case ScrollEventType.ThumbTrack:
				{
					// Each drag step records the position and raises the base Scroll event
					// directly, without resending. It then marks thumbPending so the next event
					// reconciles Value.
					if (!AppEnvironment.IsMonoRuntime)
					{
						if (!tracking)
						{
							tracking = true;
							RouteFocus(false);
						}
						currentValue = e.NewValue;
						base.OnScroll(e);
						lastScrollValue = currentValue;
						thumbPending = true;
						if (Value != currentValue)
						{
							Value = currentValue;
						}
					}
					else
					{
						if (!tracking)
						{
							tracking = true;
							RouteFocus(false);
						}
						currentValue = e.NewValue;
						base.OnScroll(e);
						lastScrollValue = currentValue;
						thumbPending = true;
						if (Value != currentValue)
						{
							// On Mono, Value wins over the dragged position.
							currentValue = Value;
						}
					}
					break;
				}
			default:
				{
					// A programmatic move: while tracking it becomes ThumbPosition, otherwise the
					// target is committed here.
					if (settingValue)
					{
						if (tracking)
						{
							args = new ScrollEventArgs(ScrollEventType.ThumbPosition, e.OldValue, e.NewValue);
							this.OnScroll(args);
							RouteFocus(true);
						}
						else
						{
							currentValue = e.NewValue;
							lastScrollValue = currentValue;
							// Press finished and capture released: mouseDown is cleared and this
							// event is sent back into OnScroll. That call takes the Value-equal
							// path, raises base.OnScroll once and clears settingValue.
							if (captureReleased && mouseDown)
							{
								mouseDown = false;
								Value = currentValue;
								if (notifyPanel)
								{
									if ((object)owningPanel != null)
									{
										owningPanel.CountPopupEntry();
									}
									this.OnScroll(e);
									if ((object)owningPanel != null)
									{
										TitledStackPanel.ActivateSection(this);
									}
								}
								else
								{
									this.OnScroll(e);
								}
							}
							else if (Value != currentValue)
							{
								Value = currentValue;
								base.OnScroll(e);
							}
							else
							{
								base.OnScroll(e);
							}
							settingValue = false;
						}
					}
					else if (currentValue != e.NewValue)
					{
						if (tracking)
						{
							args = new ScrollEventArgs(ScrollEventType.ThumbPosition, e.OldValue, e.NewValue);
							this.OnScroll(args);
							RouteFocus(true);
						}
						else
						{
							// A user-driven target differs from currentValue, so it is resent as a
							// programmatic EndScroll. settingValue is true again on return until a
							// later commit, or OnValueChanged with matching values, clears it.
							settingValue = true;
							args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, e.NewValue);
							this.OnScroll(args);
							settingValue = true;
						}
					}
					else
					{
						// An EndScroll that repeats currentValue within one page of the end is
						// nudged forward. Example: Maximum 100, LargeChange 10, lineStep 1 and
						// currentValue 95 give EndScroll at 96; from 99 or above it commits
						// Maximum.
						if (currentValue >= Maximum - page)
						{
							if (currentValue + line >= Maximum)
							{
								if (tracking)
								{
									args = new ScrollEventArgs(ScrollEventType.ThumbPosition, e.OldValue, Maximum);
									this.OnScroll(args);
									RouteFocus(true);
								}
								else
								{
									if (currentValue != e.NewValue)
									{
										settingValue = true;
										args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, Maximum);
										this.OnScroll(args);
										settingValue = true;
									}
									else
									{
										currentValue = e.NewValue;
										lastScrollValue = currentValue;
										if (captureReleased && mouseDown)
										{
											mouseDown = false;
											Value = currentValue;
											if (notifyPanel)
											{
												if ((object)owningPanel != null)
												{
													owningPanel.CountPopupEntry();
												}
												this.OnScroll(e);
												if ((object)owningPanel != null)
												{
													TitledStackPanel.ActivateSection(this);
												}
											}
											else
											{
												this.OnScroll(e);
											}
										}
										else if (Value != currentValue)
										{
											Value = currentValue;
											base.OnScroll(e);
										}
										else
										{
											base.OnScroll(e);
										}
										settingValue = false;
									}
								}
							}
							else if (tracking)
							{
								args = new ScrollEventArgs(ScrollEventType.ThumbPosition, e.OldValue, currentValue + line);
								this.OnScroll(args);
								RouteFocus(true);
							}
							else
							{
								settingValue = true;
								args = new ScrollEventArgs(ScrollEventType.EndScroll, e.OldValue, currentValue + line);
								this.OnScroll(args);
								settingValue = true;
							}
						}
						else if (tracking)
						{
							args = new ScrollEventArgs(ScrollEventType.ThumbPosition, e.OldValue, e.NewValue);
							this.OnScroll(args);
							RouteFocus(true);
						}
						else
						{
							currentValue = e.NewValue;
							lastScrollValue = currentValue;
							if (captureReleased && mouseDown)
							{
								mouseDown = false;
								Value = currentValue;
								if (notifyPanel)
								{
									if ((object)owningPanel != null)
									{
										owningPanel.CountPopupEntry();
									}
									this.OnScroll(e);
									if ((object)owningPanel != null)
									{
										TitledStackPanel.ActivateSection(this);
									}
								}
								else
								{
									this.OnScroll(e);
								}
							}
							else if (Value != currentValue)
							{
								Value = currentValue;
								base.OnScroll(e);
							}
							else
							{
								base.OnScroll(e);
							}
							settingValue = false;
						}
					}
					break;
				}
		}
	}
}
/// <summary>
/// Authoritative position, which may differ briefly from Value while events are reconciled.
/// </summary>
internal int GetCurrentValue()
{
	return currentValue;
}
/// <summary>
/// Position recorded by the last committed scroll or thumb-track step.
/// </summary>
internal int GetLastScrollValue()
{
	return lastScrollValue;
}
/// <summary>
/// Clamps value into 0..Maximum and issues a ThumbTrack while dragging, or otherwise a programmatic
/// EndScroll wrapped in the panel calls. Example: with Maximum 50, 70 becomes 50 and -3 becomes 0;
/// with Maximum 0, every value becomes 0.
/// </summary>
internal void ScrollToValue(int value)
{
	if (tracking)
	{
		if (value < 0)
		{
			this.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, currentValue, 0));
		}
		else if (value >= Maximum)
		{
			if (Maximum > 0)
			{
				this.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, currentValue, Maximum));
			}
			else
			{
				this.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, currentValue, 0));
			}
		}
		else
		{
			this.OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, currentValue, value));
		}
	}
	else
	{
		// Set before the EndScroll so OnScroll's default branch commits the target directly;
		// cleared afterwards whatever that branch left.
		settingValue = true;
		if (attachToPanel && (object)Parent != null && (object)owningPanel == null)
		{
			owningPanel = CollapsiblePanel.FindOwningPanel(this);
		}
		if ((object)owningPanel != null)
		{
			owningPanel.CountPopupEntry();
		}
		if (value < 0)
		{
			this.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, currentValue, 0));
		}
		else if (value >= Maximum)
		{
			if (Maximum > 0)
			{
				this.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, currentValue, Maximum));
			}
			else
			{
				this.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, currentValue, 0));
			}
		}
		else
		{
			this.OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, currentValue, value));
		}
		if ((object)owningPanel != null)
		{
			TitledStackPanel.ActivateSection(this);
		}
		settingValue = false;
	}
}
internal void ScrollToMaximum()
{
	ScrollToValue(Maximum);
}
internal void ScrollToMinimum()
{
	ScrollToValue(0);
}
/// <summary>
/// With toParent false, activation goes through CollapsiblePanel.RouteActivation when the bar is
/// attached. With true, the parent receives focus if focusParent is set and it is not already
/// focused.
/// </summary>
private void RouteFocus(bool toParent)
{
	bool handled = false;
	if (!routing)
	{
		routing = true;
		if (!toParent)
		{
			if (attachToPanel)
			{
				CollapsiblePanel.RouteActivation(this, ref handled);
			}
		}
		else if (focusParent && (object)Parent != null && !Parent.Focused)
		{
			Parent.Focus();
		}
		routing = false;
	}
}
/// <summary>
/// Hides Control.Show: it suspends layout instead of showing, and must be paired with Arrange.
/// </summary>
public new void Show()
{
	layoutDepth++;
	if (layoutDepth == 1)
	{
		base.SuspendLayout();
	}
}
/// <summary>
/// Resumes layout when the outermost Show is matched; an extra call throws.
/// </summary>
public void Arrange()
{
	layoutDepth--;
	if (layoutDepth < 0)
	{
		throw new InvalidArgumentException();
	}
	if (layoutDepth == 0)
	{
		ResumeLayout(true);
	}
}
public void Draw(Graphics graphics, Rectangle bounds)
{
	return;
}
/// <summary>
/// A scroll bar holds no child elements, so handing it one is refused.
/// </summary>
public void SetParent(IControlElement child)
{
	throw new InvalidStateException();
}
public void SetBackColor(Color color)
{
	return;
}
/// <summary>
/// Returns the current Show/Arrange nesting depth.
/// </summary>
public int GetKind()
{
	return layoutDepth;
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
/// Hides Control.Update: it switches to the wait cursor on the outermost call and must be paired
/// with Repaint. Message 32 is the one WndProc answers by applying activeCursor, so the change
/// shows at once.
/// </summary>
public new void Update()
{
	waitCursorDepth++;
	if (waitCursorDepth == 1)
	{
		savedCursor = activeCursor;
		activeCursor = AppEnvironment.WaitCursor;
		if (Handle != IntPtr.Zero)
		{
			NativeMethods.SendMessage(Handle, 32, Handle, (IntPtr)0x1);
		}
	}
}
/// <summary>
/// Restores the saved cursor when the outermost Update is matched; an extra call throws.
/// </summary>
public void Repaint()
{
	waitCursorDepth--;
	if (waitCursorDepth < 0)
	{
		throw new InvalidArgumentException();
	}
	if (waitCursorDepth == 0)
	{
		activeCursor = savedCursor;
		if (Handle != IntPtr.Zero)
		{
			NativeMethods.SendMessage(Handle, 32, Handle, (IntPtr)0x1);
		}
	}
}
/// <summary>
/// While the wait cursor is active, returns the cursor that Repaint will restore.
/// </summary>
public Cursor GetCursor()
{
	if (activeCursor == AppEnvironment.WaitCursor)
	{
		return savedCursor;
	}
	else
	{
		return activeCursor;
	}
}
/// <summary>
/// During a wait period the new cursor is only saved, so Repaint applies it; the wait cursor itself
/// is rejected to keep the nesting intact.
/// </summary>
public void SetCursor(Cursor cursor)
{
	if (cursor == (Cursor)null)
	{
		throw new InvalidArgumentException();
	}
	if (cursor == AppEnvironment.WaitCursor)
	{
		throw new InvalidArgumentException();
	}
	if (activeCursor == AppEnvironment.WaitCursor)
	{
		savedCursor = cursor;
	}
	else
	{
		activeCursor = cursor;
		if (Handle != IntPtr.Zero)
		{
			NativeMethods.SendMessage(Handle, 32, Handle, (IntPtr)0x1);
		}
	}
}
/// <summary>
/// Returns the current Update/Repaint nesting depth.
/// </summary>
public int GetLayer()
{
	return waitCursorDepth;
}
protected override sealed void WndProc(ref Message m)
{
	switch (m.Msg)
	{
		case 32:
			{
				// Applies the cursor chosen through Update, Repaint and SetCursor before default
				// handling.
				if (Cursor != activeCursor)
				{
					Cursor = activeCursor;
				}
				base.WndProc(ref m);
				break;
			}
		case 513:
			{
				// The flags are set before the base handling, so scroll events raised during the
				// press see mouseDown set.
				captureReleased = false;
				mouseDown = true;
				base.WndProc(ref m);
				break;
			}
		case 533:
			{
				// captureReleased is set only after the base handling, so events raised during it
				// still see capture held.
				base.WndProc(ref m);
				captureReleased = true;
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
