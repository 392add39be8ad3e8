/*
 * Draws a rectangular element from one of three single-colour tiles and keeps its host control
 * informed of changes. Each state change sets needsRedraw and, while suspendCount is zero, calls
 * the host's IPressHandler.HandlePress. Select and Deselect bracket a batch of changes, so one
 * deferred call goes out when the count drops back to zero. While animationStep is nonzero,
 * OnTimerTick advances it and DrawContent splits the element between the highlight and tint tiles.
 * A depth counter swaps the cursor for CursorCatalog.eaw while it is above zero, and a static
 * spin-locked array holds registered instances.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal sealed partial class AnimatedSprite : ITintable, IVisualElement
{
	internal const int BorderWidth = 3;

	/// <summary>
	/// Guards every read and write of registry inside Register; TryAcquire hands back a nonzero
	/// token once the lock is held.
	/// </summary>
	private static readonly SpinLock registryLock = null;

	/// <summary>
	/// A null entry is a free slot. The array starts at 1024 entries and grows by 1024 only when no
	/// null slot is left.
	/// </summary>
	private static AnimatedSprite[] registry = null;

	/// <summary>
	/// Set by every visible change and cleared only in DrawContent. Deselect checks it to decide
	/// whether a deferred host notification is still owed.
	/// </summary>
	private bool needsRedraw = false;

	private RegisteredTimer animationTimer;

	/// <summary>
	/// Zero means idle and the back tile is drawn. From 1 up to GetTabIndex() it is how much of the
	/// element the tint tile covers.
	/// </summary>
	private int animationStep;

	private Color backColor;

	private Color tintColor;

	private Color highlightColor;

	private PixelSurface backSurface;

	private PixelSurface tintSurface;

	private PixelSurface highlightSurface;

	private bool isDisposed;

	/// <summary>
	/// Nesting count for BringToFront and SendToBack; the cursor is swapped only on the 0→1 and 1→0
	/// transitions.
	/// </summary>
	private int depth;

	/// <summary>
	/// Holds the cursor to restore and to report while currentCursor is CursorCatalog.eaw.
	/// </summary>
	private Cursor savedCursor;

	private Cursor currentCursor;

	private bool pressed;

	private bool visible;

	private Size currentSize;

	private Point currentLocation;

	private Control host;

	/// <summary>
	/// Nesting count from Select and Deselect; any value above zero holds back host notifications
	/// and painting.
	/// </summary>
	private int suspendCount;

	static AnimatedSprite()
	{
		registryLock = null;
		registry = null;

		registryLock = new SpinLock();

		registry = new AnimatedSprite[1024];
		for (int I = 0; I < registry.Length; I++)
		{
			registry[I] = null;
		}
	}

	/// <summary>
	/// Both shorter overloads pass true for any visible or enabled flag they leave out.
	/// </summary>
	internal static AnimatedSprite Create(IVisualElement parent, Point location, int pieceImageResourceID)
	{
		return Create(parent, location, pieceImageResourceID, true, true);
	}

	internal static AnimatedSprite Create(IVisualElement parent, Point location, int pieceImageResourceID, bool visible)
	{
		return Create(parent, location, pieceImageResourceID, visible, true);
	}

	internal static AnimatedSprite Create(IVisualElement parent, Point location, int pieceImageResourceID, bool visible, bool enabled)
	{
		AnimatedSprite labelPiece = null;

		labelPiece = new AnimatedSprite(parent, location, pieceImageResourceID, visible, enabled);
		// The new element is handed to the parent's SetParent. Passing an AnimatedSprite as parent
		// therefore throws, because its SetParent always does.
		parent.SetParent(labelPiece);

		return labelPiece;
	}


	/// <summary>
	/// Takes the lock, then rejects an element already present by reference. It stores the element
	/// in the first null slot, or in a larger array when none is free.
	/// </summary>
	private static void Register(AnimatedSprite labelPiece)
	{
		int token = 0;
		AnimatedSprite[] oldRegistry = null;
		if (labelPiece == null)
		{
			throw new NullArgumentFault();
		}

		try
		{
			// Busy-waits: TryAcquire is retried until it sets a nonzero token, with no timeout.
			do
			{
				registryLock.TryAcquire(ref token);
			}
			while (token == 0);

			for (int i = 0; i < registry.Length; i++)
			{
				if ((object)registry[i] == (object)labelPiece)
				{
					throw new InvalidStateFault();
				}
			}

			for (int j = 0; j < registry.Length; j++)
			{
				if (registry[j] == null)
				{
					registry[j] = labelPiece;
					registryLock.Release(token);
					return;
				}
			}

			// Example: with all 1024 slots filled, the new array has 2048 entries, the old entries
			// are moved to indexes 0–1023, and the element lands at index 1024.
			oldRegistry = registry;
			registry = new AnimatedSprite[oldRegistry.Length + 1024];
			for (int k = 0; k < oldRegistry.Length; k++)
			{
				registry[k] = oldRegistry[k];
				oldRegistry[k] = null;
			}

			registry[oldRegistry.Length] = labelPiece;
			for (int l = oldRegistry.Length + 1; l < registry.Length; l++)
			{
				registry[l] = null;
			}

			oldRegistry = null;
			registryLock.Release(token);
		}
		catch (Exception)
		{
			// A nonzero token means the lock is still held. Any exception, including the duplicate
			// check's, is caught here and does not reach the caller.
			if (token != 0)
			{
				registryLock.Release(token);
			}
		}
	}

	/// <summary>
	/// Runs only while animating. Example: with GetTabIndex() at 5, the step goes 1, 2, 3, 4, 5 and
	/// then wraps to 1, asking the host to redraw each time.
	/// </summary>
	private void OnTimerTick(object state)
	{
		if (animationStep != 0)
		{
			animationStep++;
			if (animationStep > GetTabIndex())
			{
				animationStep = 1;
			}

			needsRedraw = true;
			if (suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}
		}
	}

	/// <summary>
	/// Starts the animation only from the idle step 0, so calling it again while animating changes
	/// nothing.
	/// </summary>
	public void ResetTint()
	{
		if (animationStep == 0)
		{
			animationStep = 1;
			needsRedraw = true;
			if (suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}

			// The timer is resumed only after step 1 is set, so the first tick moves straight to
			// step 2.
			animationTimer.Resume();
		}
	}

	/// <summary>
	/// Stops the animation: with the step back at 0 and the timer paused, DrawContent falls back to
	/// the back tile.
	/// </summary>
	public void ClearHighlight()
	{
		if (animationStep != 0)
		{
			animationStep = 0;
			animationTimer.Pause();
			needsRedraw = true;
			if (suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}
		}
	}

	public Point GetLocation()
	{
		return currentLocation;
	}


	public Control GetHost()
	{
		return host;
	}


	public Size GetSize()
	{
		return currentSize;
	}


	/// <summary>
	/// SetLocation is the only method in this class that passes true to HandlePress; every other
	/// change passes false.
	/// </summary>
	public void SetLocation(Point location)
	{
		currentLocation = location;
		needsRedraw = true;
		if (!isDisposed && suspendCount == 0)
		{
			((IPressHandler)host).HandlePress(this, true);
		}
	}

	/// <summary>
	/// Both setters run inside a Select/Deselect pair, so the host gets at most one deferred
	/// notification for the whole resize.
	/// </summary>
	public void SetSize(Size size)
	{
		if (size != currentSize)
		{
			Select();
			SetBorderWidth(size.Width);
			SetTabIndex(size.Height);
			Deselect();
		}
	}


	public int GetTabIndex()
	{
		return currentSize.Width;
	}


	public int GetBorderWidth()
	{
		return currentSize.Height;
	}


	public bool IsPressed()
	{
		return pressed;
	}

	public void MarkPressed()
	{
		if (!pressed)
		{
			pressed = true;
			needsRedraw = true;
			if (!isDisposed && suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}
		}
	}

	public void UpdateState()
	{
		if (pressed)
		{
			pressed = false;
			needsRedraw = true;
			if (!isDisposed && suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}
		}
	}

	/// <summary>
	/// Toggles pressed by delegating to MarkPressed or UpdateState, each of which notifies only
	/// when the flag really changes.
	/// </summary>
	public void Release()
	{
		if (!pressed)
		{
			MarkPressed();
		}
		else
		{
			UpdateState();
		}
	}

	public void SetSelected(bool value)
	{
		if (value)
		{
			MarkPressed();
		}
		else
		{
			UpdateState();
		}
	}

	public bool IsFocusable()
	{
		return ((IVisualElement)host).IsFocusable();
	}

	public bool IsDisplayed()
	{
		return ((IVisualElement)host).IsDisplayed();
	}

	public bool IsVisible()
	{
		return visible;
	}

	public void Show()
	{
		if (!visible)
		{
			visible = true;
			needsRedraw = true;
			if (!isDisposed && suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}
		}
	}

	public void Hide()
	{
		if (visible)
		{
			visible = false;
			needsRedraw = true;
			if (!isDisposed && suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}
		}
	}

	/// <summary>
	/// Toggles visible through Show or Hide.
	/// </summary>
	public void Focus()
	{
		if (!visible)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	public void SetEnabled(bool isEnabled)
	{
		if (isEnabled)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	internal Rectangle GetBounds()
	{
		return new Rectangle(currentLocation, currentSize);
	}


	/// <summary>
	/// A point inside the bounds still misses unless the element is pressed and its host reports
	/// itself displayed.
	/// </summary>
	public bool IsPointInside(Point value)
	{
		if (GetBounds().Contains(value))
		{
			if (IsPressed() && IsDisplayed())
			{
				return true;
			}

			return false;
		}

		return false;
	}

	/// <summary>
	/// Skips drawing while suspended, unpressed, undisplayed, or when the clip rectangle does not
	/// touch the element's bounds.
	/// </summary>
	public void Paint(Graphics graphics, Rectangle clippingRectangle)
	{
		if (suspendCount == 0 && IsPressed() && IsDisplayed() && clippingRectangle.IntersectsWith(new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height)))
		{
			DrawContent(graphics, clippingRectangle);
		}
	}

	/// <summary>
	/// Example: with GetTabIndex() at 10 and animationStep at 4, the highlight tile is drawn 6 wide
	/// at X and the tint tile 4 wide at X+6. A step of 10 or more paints the tint tile across the
	/// full width.
	/// </summary>
	private void DrawContent(Graphics graphics, Rectangle clippingRectangle)
	{
		if (suspendCount == 0 && IsPressed() && IsDisplayed())
		{
			// Cleared even when graphics is null, so a later Deselect will not send a notification
			// for this change.
			needsRedraw = false;
			if (graphics != null)
			{
				if (animationStep > 0)
				{
					if (animationStep < GetTabIndex())
					{
						TextDrawingHelper.DrawTile(graphics, clippingRectangle, highlightSurface, GetLocation().X, GetLocation().Y, GetTabIndex() - animationStep, GetBorderWidth());
						TextDrawingHelper.DrawTile(graphics, clippingRectangle, tintSurface, GetLocation().X + (GetTabIndex() - animationStep), GetLocation().Y, animationStep, GetBorderWidth());
						return;
					}

					TextDrawingHelper.DrawTile(graphics, clippingRectangle, tintSurface, GetLocation().X, GetLocation().Y, GetTabIndex(), GetBorderWidth());
				}
				else
				{
					TextDrawingHelper.DrawTile(graphics, clippingRectangle, backSurface, GetLocation().X, GetLocation().Y, GetTabIndex(), GetBorderWidth());
				}
			}
		}
	}

	public void Select()
	{
		suspendCount++;
	}

	/// <summary>
	/// Ending the outermost Select sends the single notification the batch held back, and only if
	/// something set needsRedraw meanwhile.
	/// </summary>
	public void Deselect()
	{
		suspendCount--;
		if (suspendCount < 0)
		{
			throw new InvalidStateFault();
		}

		if (suspendCount == 0 && needsRedraw && !isDisposed)
		{
			((IPressHandler)host).HandlePress(this, false);
		}
	}

	/// <summary>
	/// Always throws, so nothing can be parented to an AnimatedSprite.
	/// </summary>
	public void SetParent(IVisualElement parent)
	{
		throw new InvalidStateFault();
	}

	/// <summary>
	/// Color's == also compares named state, so Color.Red and an unnamed colour with the same ARGB
	/// value count as different and rebuild the tile.
	/// </summary>
	public void SetBackColor(Color backgroundColor)
	{
		if (backgroundColor != backColor)
		{
			backColor = backgroundColor;
			// The old tile is passed to TextDrawingHelper.ddp before it is replaced with the one
			// ddo builds from the new colour.
			TextDrawingHelper.ddp(backSurface);
			backSurface = TextDrawingHelper.ddo(backgroundColor, 3);
			needsRedraw = true;
			if (!isDisposed && suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}
		}
	}

	public void SetTintColor(Color backgroundColor)
	{
		if (backgroundColor != tintColor)
		{
			tintColor = backgroundColor;
			TextDrawingHelper.ddp(tintSurface);
			tintSurface = TextDrawingHelper.ddo(backgroundColor, 3);
			needsRedraw = true;
			if (!isDisposed && suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}
		}
	}

	public void SetHighlightColor(Color backgroundColor)
	{
		if (backgroundColor != highlightColor)
		{
			highlightColor = backgroundColor;
			TextDrawingHelper.ddp(highlightSurface);
			highlightSurface = TextDrawingHelper.ddo(backgroundColor, 3);
			needsRedraw = true;
			if (!isDisposed && suspendCount == 0)
			{
				((IPressHandler)host).HandlePress(this, false);
			}
		}
	}

	public int GetSuspendCount()
	{
		return suspendCount;
	}

	public bool IsDragging()
	{
		return false;
	}

	public bool IsEnabled()
	{
		return true;
	}

	/// <summary>
	/// Only the first nested call saves the real cursor and puts CursorCatalog.eaw in its place.
	/// </summary>
	public void BringToFront()
	{
		depth++;
		if (depth == 1)
		{
			savedCursor = currentCursor;
			currentCursor = CursorCatalog.eaw;
		}
	}

	public void SendToBack()
	{
		depth--;
		if (depth < 0)
		{
			throw new InvalidStateFault();
		}

		if (depth == 0)
		{
			currentCursor = savedCursor;
		}
	}

	/// <summary>
	/// While the sentinel is in place, callers see the saved cursor instead of CursorCatalog.eaw.
	/// </summary>
	public Cursor GetCursor()
	{
		if (currentCursor == CursorCatalog.eaw)
		{
			return savedCursor;
		}

		return currentCursor;
	}

	/// <summary>
	/// Rejects null and the sentinel itself. While depth is above zero the new cursor goes into
	/// savedCursor, so SendToBack restores it rather than the older one.
	/// </summary>
	public void SetCursor(Cursor cursor)
	{
		if (cursor == null)
		{
			throw new NullArgumentFault();
		}

		if (cursor == CursorCatalog.eaw)
		{
			throw new NullArgumentFault();
		}

		if (currentCursor == CursorCatalog.eaw)
		{
			savedCursor = cursor;
		}
		else
		{
			currentCursor = cursor;
		}
	}

	public int GetDepth()
	{
		return depth;
	}
}
