/*
 * Renders a bitmap onto a PixelSurface, marks one position along it, and keeps the host control
 * informed through IPointerHandler.HandlePointer. ApplyImage adopts a new base image, picks or
 * builds scaledImage at the size baseImage.k3 reports, and paints it. It then stores the position
 * count in memberCount and calls SetPosition, which maps an index to a column and applies
 * surface.c3 at the old and new columns. Select and Deselect hold back notifications; on the last
 * Deselect a pending change either rebuilds a stale-sized surface or notifies the host. Hit tests
 * run clickCallback under visibility, focus and depth checks.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

internal sealed partial class SliderControl : ControlBase, IHitTestable, IVisualElement
{
	public delegate void ClickCallback(SliderControl cloneSheetChooser);


	public const uint Unset = 0u;

	private static readonly SpinLock registryLock = null;

	private static SliderControl[] registry = null;

	/// <summary>
	/// Number of positions the marker can take; SetPosition accepts indexes 0 through memberCount -
	/// 1 and divides by this value.
	/// </summary>
	private uint memberCount;

	/// <summary>
	/// Index last passed to SetPosition. Setting it to -1 forces the next SetPosition to run.
	/// </summary>
	private int currentMember;

	/// <summary>
	/// Column where the marker was last applied. At -1 no old column is touched again on the next
	/// SetPosition.
	/// </summary>
	private int markerOffset;

	private bool trackHover;

	/// <summary>
	/// Created on the first hover-tracked hit in ContainsPoint and reused afterwards.
	/// </summary>
	private HoverTracker hoverTracker = null;

	/// <summary>
	/// Passed to baseImage.k3 whenever scaled dimensions are computed.
	/// </summary>
	private bool keepAspect;

	private bool needsRedraw;

	/// <summary>
	/// When above zero, b3 is applied over the whole surface with this value after a resize or an
	/// image removal.
	/// </summary>
	private int backColorDepth;

	private uint backColorValue;

	/// <summary>
	/// Lets hit tests run clickCallback even while depth is above zero.
	/// </summary>
	private bool allowWhileLocked;

	private int depth;

	private Cursor savedCursor;

	private Cursor currentCursor;

	private ClickCallback clickCallback;

	private bool isDisposed;

	private bool pressed;

	private Size currentSize;

	private bool visible;

	/// <summary>
	/// The image currently adopted by ApplyImage. It is disposed when replaced or removed.
	/// </summary>
	private IBitmap baseImage;

	/// <summary>
	/// May be the same object as baseImage when no scaling is needed. Otherwise it is a separate
	/// buffer sized by k3.
	/// </summary>
	private IBitmap scaledImage;

	/// <summary>
	/// A separate scaled buffer parked for reuse, so a later rescale can CopyToExact into it
	/// instead of calling DuplicateKeyed.
	/// </summary>
	private IBitmap spareImage;

	private PixelSurface surface;

	/// <summary>
	/// Passed to every surface fill and paint call.
	/// </summary>
	private uint fillColor;

	private Control host;

	private Point currentLocation;

	private int suspendCount;

	static SliderControl()
	{
		registryLock = null;
		registry = null;

		registryLock = new SpinLock();

		registry = new SliderControl[1024];
		for (int I = 0; I < registry.Length; I++)
		{
			registry[I] = null;
		}
	}

	internal static SliderControl Create(IVisualElement parent, uint sheetMemberID, Point location, Size size)
	{
		// Each shorter overload fills in no callback, true for the flags, 0 for backColorDepth and
		// Color.Silver for the back colour.
		return Create(parent, sheetMemberID, location, size, null, true, true, 0, Color.Silver, true, true);
	}

	internal static SliderControl Create(IVisualElement parent, uint sheetMemberID, Point location, Size size, ClickCallback toolTipCallback)
	{
		return Create(parent, sheetMemberID, location, size, toolTipCallback, true, true, 0, Color.Silver, true, true);
	}

	internal static SliderControl Create(IVisualElement parent, uint sheetMemberID, Point location, Size size, ClickCallback toolTipCallback, bool renderFocusRectangle)
	{
		return Create(parent, sheetMemberID, location, size, toolTipCallback, renderFocusRectangle, true, 0, Color.Silver, true, true);
	}

	internal static SliderControl Create(IVisualElement parent, uint sheetMemberID, Point location, Size size, ClickCallback toolTipCallback, bool renderFocusRectangle, bool isVisible)
	{
		return Create(parent, sheetMemberID, location, size, toolTipCallback, renderFocusRectangle, isVisible, 0, Color.Silver, true, true);
	}

	internal static SliderControl Create(IVisualElement parent, uint sheetMemberID, Point location, Size size, ClickCallback toolTipCallback, bool renderFocusRectangle, bool isVisible, int backColorDepth)
	{
		return Create(parent, sheetMemberID, location, size, toolTipCallback, renderFocusRectangle, isVisible, backColorDepth, Color.Silver, true, true);
	}

	internal static SliderControl Create(IVisualElement parent, uint sheetMemberID, Point location, Size size, ClickCallback toolTipCallback, bool renderFocusRectangle, bool isVisible, int backColorDepth, Color backColor, bool repositionBackImage)
	{
		return Create(parent, sheetMemberID, location, size, toolTipCallback, renderFocusRectangle, isVisible, backColorDepth, backColor, repositionBackImage, true);
	}

	internal static SliderControl Create(IVisualElement parent, uint sheetMemberID, Point location, Size size, ClickCallback toolTipCallback, bool renderFocusRectangle, bool isVisible, int backColorDepth, Color backColor, bool repositionBackImage, bool isEnabled)
	{
		SliderControl widget = null;
		if (parent == null)
		{
			// Unlike AnimatedSprite.Create, a null parent is rejected before construction.
			throw new NullArgumentFault();
		}

		widget = new SliderControl(parent, sheetMemberID, location, size, toolTipCallback, renderFocusRectangle, isVisible, backColorDepth, backColor, repositionBackImage, isEnabled);

		// The parent's SetParent receives the widget. A SliderControl used as parent throws here,
		// because its SetParent always throws.
		parent.SetParent(widget);

		return widget;
	}


	/// <summary>
	/// Same locking, duplicate check and 1024-slot growth as AnimatedSprite.Register. Exceptions
	/// raised inside are caught after the lock is released.
	/// </summary>
	private static void Register(SliderControl widget)
	{
		int token = 0;
		SliderControl[] oldRegistry = null;
		if (widget == null)
		{
			throw new NullArgumentFault();
		}

		try
		{
			do
			{
				registryLock.TryAcquire(ref token);
			}
			while (token == 0);

			for (int i = 0; i < registry.Length; i++)
			{
				if ((object)registry[i] == (object)widget)
				{
					throw new InvalidStateFault();
				}
			}

			for (int j = 0; j < registry.Length; j++)
			{
				if (registry[j] == null)
				{
					registry[j] = widget;
					registryLock.Release(token);
					return;
				}
			}

			oldRegistry = registry;
			registry = new SliderControl[oldRegistry.Length + 1024];
			for (int k = 0; k < oldRegistry.Length; k++)
			{
				registry[k] = oldRegistry[k];
				oldRegistry[k] = null;
			}

			registry[oldRegistry.Length] = widget;
			for (int l = oldRegistry.Length + 1; l < registry.Length; l++)
			{
				registry[l] = null;
			}

			oldRegistry = null;
			registryLock.Release(token);
		}
		catch (Exception)
		{
			if (token != 0)
			{
				registryLock.Release(token);
			}
		}
	}

	public void SetAllowWhileLocked(bool allow)
	{
		allowWhileLocked = allow;
	}

	/// <summary>
	/// Hands out baseImage.CloneWithKeyed(9u) rather than the field itself, or null when there is
	/// no image.
	/// </summary>
	internal IBitmap GetBaseImage()
	{
		if (baseImage == null)
		{
			return null;
		}

		return baseImage.CloneWithKeyed(9u);
	}

	public Point GetLocation()
	{
		return currentLocation;
	}


	public Size GetSize()
	{
		return currentSize;
	}


	public void SetLocation(Point location)
	{
		currentLocation = location;
		needsRedraw = true;
		// Only SetLocation passes true to HandlePointer, and only while pressed and displayed.
		if (suspendCount == 0 && pressed && IsDisplayed() && !isDisposed)
		{
			((IPointerHandler)host).HandlePointer(this, true);
		}
	}

	/// <summary>
	/// The comparison uses GetTabIndex and GetBorderWidth, which read Width and Height of
	/// currentSize.
	/// </summary>
	public void SetSize(Size size)
	{
		if (size.Width != GetTabIndex() || size.Height != GetBorderWidth())
		{
			Select();
			SetBorderWidth(size.Width);
			SetTabIndex(size.Height);
			Deselect();
		}
	}

	public Control GetHost()
	{
		return host;
	}

	/// <summary>
	/// Requires an image to be set. Example: with memberCount 10, indexes 0–9 pass, while -1 and 10
	/// throw.
	/// </summary>
	internal void SetPosition(int sheetMemberID)
	{
		int anchorX = 0;
		int anchorY = 0;
		bool disposed = false;
		int column = 0;
		if (baseImage == null)
		{
			throw new NullArgumentFault();
		}

		if (sheetMemberID < 0)
		{
			throw new NullArgumentFault();
		}

		// memberCount - 1 is computed in uint and the comparison widens both sides to long.
		if (sheetMemberID > memberCount - 1)
		{
			throw new NullArgumentFault();
		}

		// Returns early when the index is unchanged. Callers that need a forced redraw set
		// currentMember and markerOffset to -1 first.
		if (sheetMemberID == currentMember)
		{
			return;
		}

		currentMember = sheetMemberID;
		// Example: index 3 with scaledImage.acy() 200 and memberCount 8 gives 3*200/8 = 75; the
		// cast truncates any fraction.
		column = (int)((double)currentMember * (double)scaledImage.acy() / (double)memberCount);
		if (markerOffset != column)
		{
			// Centres the image: half the difference, made negative when the image side is larger.
			// Halving the magnitude before negating keeps the rounding symmetric, so a difference
			// of 21 gives -10, not -11.
			if (surface.acy() > scaledImage.acy())
			{
				anchorX = surface.acy() - scaledImage.acy() >> 1;
			}
			else
			{
				anchorX = -(scaledImage.acy() - surface.acy() >> 1);
			}

			if (surface.acz() > scaledImage.acz())
			{
				anchorY = surface.acz() - scaledImage.acz() >> 1;
			}
			else
			{
				anchorY = -(scaledImage.acz() - surface.acz() >> 1);
			}

			// The previous column is processed first, then the new one. With markerOffset at -1,
			// as after a reset, only the new column is touched.
			if (markerOffset >= 0)
			{
				if (!surface.c3(markerOffset + anchorX, anchorY, 1, scaledImage.acz(), 1, ref disposed))
				{
					throw new InvalidStateFault();
				}

				// The out flag from c3 can only turn needsRedraw on here, never off.
				needsRedraw = (disposed || needsRedraw);
			}

			if (!surface.c3(column + anchorX, anchorY, 1, scaledImage.acz(), 1, ref disposed))
			{
				throw new InvalidStateFault();
			}

			needsRedraw = (disposed || needsRedraw);
			markerOffset = column;
			// Notifies only when something changed and the control is pressed, displayed and not
			// suspended.
			if (needsRedraw && suspendCount == 0 && pressed && IsDisplayed() && !isDisposed)
			{
				((IPointerHandler)host).HandlePointer(this, false);
			}
		}
	}

	/// <summary>
	/// Makes the surface match the current size. When the size is unchanged the method returns
	/// early, and a brand-new surface gets no image painted here.
	/// </summary>
	private void RebuildSurface()
	{
		int scaledWidth = 0;
		int scaledHeight = 0;
		bool disposed = false;
		int position = 0;
		if (surface == null)
		{
			surface = PixelSurface.CreateFilled(9u, GetTabIndex(), GetBorderWidth(), fillColor);
		}
		else
		{
			if (surface.acy() == GetTabIndex() && surface.acz() == GetBorderWidth())
			{
				return;
			}

			if (baseImage != null)
			{
				surface.ResizeFilled(9u, GetTabIndex(), GetBorderWidth(), fillColor);
				// k3 reports the scaled dimensions for the current size and keepAspect; a false
				// result throws.
				if (!baseImage.k3(GetTabIndex(), GetBorderWidth(), ref scaledWidth, ref scaledHeight, keepAspect))
				{
					throw new InvalidStateFault();
				}

				// Branch for a scaledImage held as its own buffer: rescale into it, or switch to
				// baseImage itself when that already has the target size.
				if ((object)scaledImage != (object)baseImage)
				{
					if (scaledWidth != scaledImage.acy() || scaledHeight != scaledImage.acz())
					{
						// The separate buffer is parked in spareImage so a later resize can reuse
						// it.
						if (scaledWidth == baseImage.acy() && scaledHeight == baseImage.acz())
						{
							spareImage = scaledImage;
							scaledImage = baseImage;
						}
						else if (!baseImage.CopyToExact(9u, scaledImage as PixelSurface, scaledWidth, scaledHeight))
						{
							throw new InvalidStateFault();
						}
					}

					// Passes false to P2 only when the scaled image exactly matches the control
					// size.
					if (scaledImage.acy() == GetTabIndex() && scaledImage.acz() == GetBorderWidth())
					{
						surface.P2(scaledImage, false, fillColor);
					}
					else
					{
						surface.P2(scaledImage, true, fillColor);
					}

					needsRedraw = true;
					// The index is saved before the reset so SetPosition redraws the marker at the
					// same index on the rebuilt surface.
					position = currentMember;
					currentMember = -1;
					markerOffset = -1;
					SetPosition(position);
				}
				else
				{
					// Branch for scaledImage sharing baseImage: a size change needs a separate
					// buffer, taken from spareImage when one is parked or else made with
					// DuplicateKeyed.
					if (scaledWidth != baseImage.acy() || scaledHeight != baseImage.acz())
					{
						if (spareImage != null)
						{
							scaledImage = spareImage;
							spareImage = null;
							if (!baseImage.CopyToExact(9u, scaledImage as PixelSurface, scaledWidth, scaledHeight))
							{
								throw new InvalidStateFault();
							}
						}
						else
						{
							scaledImage = baseImage.DuplicateKeyed(9u, scaledWidth, scaledHeight);
							if (scaledImage == null)
							{
								throw new InvalidStateFault();
							}
						}
					}

					if (scaledImage.acy() == GetTabIndex() && scaledImage.acz() == GetBorderWidth())
					{
						surface.P2(scaledImage, false, fillColor);
					}
					else
					{
						surface.P2(scaledImage, true, fillColor);
					}

					needsRedraw = true;
					position = currentMember;
					currentMember = -1;
					markerOffset = -1;
					SetPosition(position);
				}
			}
			else
			{
				// With no image the surface is only refilled, with b3 applied when backColorDepth
				// is positive.
				surface.ResizeFilled(9u, GetTabIndex(), GetBorderWidth(), fillColor);
				if (backColorDepth > 0)
				{
					surface.b3(0, 0, GetTabIndex(), GetBorderWidth(), backColorValue, backColorDepth, ref disposed);
				}

				needsRedraw = true;
				if (suspendCount == 0 && pressed && IsDisplayed() && !isDisposed)
				{
					((IPointerHandler)host).HandlePointer(this, false);
				}
			}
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
			// The redraw request is only sent while the control is pressed and its host is
			// displayed. Releasing (UpdateState) asks for it without the pressed check.
			if (suspendCount == 0 && pressed && IsDisplayed() && !isDisposed)
			{
				((IPointerHandler)host).HandlePointer(this, false);
			}
		}
	}

	public void UpdateState()
	{
		if (pressed)
		{
			pressed = false;
			needsRedraw = true;
			if (suspendCount == 0 && IsDisplayed() && !isDisposed)
			{
				((IPointerHandler)host).HandlePointer(this, false);
			}
		}
	}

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
			if (suspendCount == 0 && pressed && IsDisplayed() && !isDisposed)
			{
				((IPointerHandler)host).HandlePointer(this, false);
			}
		}
	}

	public void Hide()
	{
		if (visible)
		{
			visible = false;
			needsRedraw = true;
			if (suspendCount == 0 && pressed && IsDisplayed() && !isDisposed)
			{
				((IPointerHandler)host).HandlePointer(this, false);
			}
		}
	}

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

	internal bool IsPointInside(Point value)
	{
		if (new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height).Contains(value))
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
	/// Returns true for any point in the bounds while pressed and displayed, even when the deeper
	/// checks skip the callback.
	/// </summary>
	public bool ContainsPoint(Point value)
	{
		bool handled = false;
		if (new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height).Contains(value))
		{
			if (IsPressed() && IsDisplayed())
			{
				if (IsVisible() && IsFocusable())
				{
					if (depth == 0 || allowWhileLocked)
					{
						// The tracker is created lazily, only when hover tracking is on and a host
						// exists.
						if (trackHover && GetHost() != null && hoverTracker == null)
						{
							hoverTracker = HoverTracker.M((IVisualElement)host);
						}

						if (trackHover)
						{
							HoverTracker.L(host, ref handled);
						}

						if (clickCallback != null)
						{
							clickCallback(this);
						}
					}
				}

				return true;
			}

			return false;
		}

		return false;
	}

	/// <summary>
	/// Same as ContainsPoint without the hover step.
	/// </summary>
	public bool IsPointHit(Point value)
	{
		if (new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height).Contains(value))
		{
			if (IsPressed() && IsDisplayed())
			{
				if (IsVisible() && IsFocusable())
				{
					if (depth == 0 || allowWhileLocked)
					{
						if (clickCallback != null)
						{
							clickCallback(this);
						}
					}
				}

				return true;
			}

			return false;
		}

		return false;
	}

	/// <summary>
	/// Needs visibility, focus and the pressed state, but ignores depth and the point.
	/// </summary>
	internal bool TryActivate()
	{
		if (IsVisible() && IsFocusable())
		{
			if (IsPressed())
			{
				if (clickCallback != null)
				{
					clickCallback(this);
				}

				return true;
			}

			return false;
		}

		return false;
	}

	/// <summary>
	/// Runs the callback without checking pressed, depth or bounds.
	/// </summary>
	internal bool TryClick()
	{
		if (IsVisible() && IsFocusable())
		{
			if (clickCallback != null)
			{
				clickCallback(this);
			}

			return true;
		}

		return false;
	}

	internal void RaiseClicked()
	{
		if (clickCallback != null)
		{
			clickCallback(this);
		}
	}

	public void Paint(Graphics graphics, Rectangle clippingRectangle)
	{
		if (suspendCount == 0 && IsPressed() && IsDisplayed() && clippingRectangle.IntersectsWith(new Rectangle(new Point(currentLocation.X, currentLocation.Y), currentSize)))
		{
			DrawContent(graphics, clippingRectangle);
		}
	}

	private void DrawContent(Graphics graphics, Rectangle clippingRectangle)
	{
		if (suspendCount == 0 && IsPressed() && IsDisplayed())
		{
			// Cleared even when graphics is null, which cancels any deferred notification for the
			// pending change.
			needsRedraw = false;
			if (graphics != null)
			{
				surface.x4(graphics, GetLocation().X, GetLocation().Y);
			}
		}
	}

	/// <summary>
	/// Does nothing when the new image matches the current one by baseImage.aee. Otherwise it
	/// passes image.CloneWithKeyed(9u), not the caller's image, on to ApplyImage.
	/// </summary>
	internal void SetImage(IBitmap image, uint sheetWidth, int sheetMemberID)
	{
		int maxCell;
		if (image == null)
		{
			if (baseImage != null)
				ApplyImage(null, sheetWidth, sheetMemberID);
		}
		else
		{
			if (baseImage != null)
			{
				maxCell = baseImage.aee(image) ? 1 : 0;

				if (maxCell == 1)
				{
					return;
				}

				ApplyImage(image.CloneWithKeyed(9u), sheetWidth, sheetMemberID);
				return;
			}

			ApplyImage(image.CloneWithKeyed(9u), sheetWidth, sheetMemberID);
		}
	}

	/// <summary>
	/// Takes ownership of image: it either becomes baseImage or is disposed. A null image removes
	/// the current one.
	/// </summary>
	internal void ApplyImage(IBitmap image, uint sheetWidth, int sheetMemberID)
	{
		int previousWidth = 0;
		int previousHeight = 0;
		int scaledWidth = 0;
		int scaledHeight = 0;
		bool disposed = false;
		if (image != null)
		{
			// Example: sheetWidth 16 needs image.acy() of at most 16 and an index from 0 to 15.
			if (sheetWidth < image.acy())
			{
				throw new NullArgumentFault();
			}

			if (sheetMemberID > sheetWidth - 1)
			{
				throw new NullArgumentFault();
			}

			if (sheetMemberID < 0)
			{
				throw new NullArgumentFault();
			}
		}

		// Builds the surface first, so every later branch can draw on it.
		if (surface == null)
		{
			RebuildSurface();
		}

		if (baseImage == null)
		{
			if (image == null)
			{
				return;
			}

			previousWidth = 0;
			previousHeight = 0;
		}
		else
		{
			if (image != null)
			{
				// An image matching the current one is disposed here, since this method owns it.
				if (baseImage.aee(image))
				{
					image.Dispose();
					image = null;
					return;
				}
			}

			// The old scaled dimensions are recorded before release. aec and aea receive them, and
			// 0 marks that no image was set before.
			previousWidth = scaledImage.acy();
			previousHeight = scaledImage.acz();
			// A shared buffer is simply dropped; a separate one is kept in spareImage for reuse
			// below.
			if ((object)scaledImage == (object)baseImage)
			{
				scaledImage = null;
			}
			else
			{
				spareImage = scaledImage;
				scaledImage = null;
			}

			baseImage.Dispose();
			baseImage = null;
		}

		if (image != null)
		{
			baseImage = image;
			if (!baseImage.k3(GetTabIndex(), GetBorderWidth(), ref scaledWidth, ref scaledHeight, keepAspect))
			{
				throw new InvalidStateFault();
			}

			// The base image is used directly at its own size; otherwise a parked buffer is reused
			// or DuplicateKeyed makes a new one.
			if (scaledWidth == baseImage.acy() && scaledHeight == baseImage.acz())
			{
				scaledImage = baseImage;
			}
			else if (spareImage != null)
			{
				scaledImage = spareImage;
				spareImage = null;
				if (!baseImage.CopyToExact(9u, scaledImage as PixelSurface, scaledWidth, scaledHeight))
				{
					throw new InvalidStateFault();
				}
			}
			else
			{
				scaledImage = baseImage.DuplicateKeyed(9u, scaledWidth, scaledHeight);
				if (scaledImage == null)
				{
					throw new InvalidStateFault();
				}
			}

			if (previousWidth != 0)
			{
				if (GetTabIndex() == scaledImage.acy() && GetBorderWidth() == scaledImage.acz())
				{
					surface.P2(scaledImage, false, fillColor);
				}
				else
				{
					surface.aec(scaledImage, fillColor, previousWidth, previousHeight);
				}

				needsRedraw = true;
				currentMember = -1;
				markerOffset = -1;
				// memberCount is set before SetPosition, which checks the index against it and
				// divides by it.
				memberCount = sheetWidth;
				SetPosition(sheetMemberID);
			}
			else
			{
				// First image: the background is laid down with b3 before the scaled image is
				// painted.
				if (backColorDepth > 0)
				{
					surface.b3(0, 0, GetTabIndex(), GetBorderWidth(), fillColor, backColorDepth, ref disposed);
				}

				surface.P2(scaledImage, false, fillColor);
				needsRedraw = true;
				currentMember = -1;
				markerOffset = -1;
				memberCount = sheetWidth;
				SetPosition(sheetMemberID);
			}
		}
		else
		{
			// Resets to zero rather than -1. With baseImage now null, SetPosition would throw
			// until a new image is applied.
			memberCount = 0u;
			currentMember = 0;
			markerOffset = 0;
			surface.aea(previousWidth, previousHeight, false, fillColor);
			if (backColorDepth > 0)
			{
				surface.b3(0, 0, GetTabIndex(), GetBorderWidth(), backColorValue, backColorDepth, ref disposed);
			}

			needsRedraw = true;
			if (suspendCount == 0 && pressed && IsDisplayed() && !isDisposed)
			{
				((IPointerHandler)host).HandlePointer(this, false);
			}
		}
	}

	internal bool HasImage()
	{
		if (baseImage != null)
			return true;

		return false;
	}

	public void Select()
	{
		suspendCount++;
	}

	/// <summary>
	/// Ending the outermost suspension either rebuilds the surface, when its size no longer
	/// matches, or just notifies the host, and only when needsRedraw is set.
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
			if (surface == null || surface.acy() != GetTabIndex() || surface.acz() != GetBorderWidth())
			{
				RebuildSurface();
			}
			else
			{
				if (pressed && IsDisplayed())
				{
					((IPointerHandler)host).HandlePointer(this, false);
				}
			}
		}
	}

	/// <summary>
	/// Always throws, so a SliderControl cannot be a parent.
	/// </summary>
	public void SetParent(IVisualElement parent)
	{
		throw new InvalidStateFault();
	}

	public void SetBackColor(Color backgroundColor)
	{
	}

	public int GetSuspendCount()
	{
		return suspendCount;
	}

	public bool IsDragging()
	{
		if (GetLocation().X == 0 && GetLocation().Y == 0)
		{
			return true;
		}

		return false;
	}

	public bool IsEnabled()
	{
		if (GetLocation().X == 0 && GetLocation().Y == 0)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Same depth and cursor scheme as AnimatedSprite: the first nested call saves the cursor and
	/// installs CursorCatalog.eaw.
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

	public Cursor GetCursor()
	{
		if (currentCursor == CursorCatalog.eaw)
		{
			return savedCursor;
		}

		return currentCursor;
	}

	/// <summary>
	/// While depth is above zero the new cursor is stored as savedCursor, so SendToBack restores
	/// it.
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
