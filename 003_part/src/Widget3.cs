/*
 * Shows a rectangular element on a host control by painting a composite bitmap, built from an
 * optional back surface and an optional front surface, and runs activation delegates when a point
 * inside it is hit. Factory methods check the host, construct the widget and then pass it to
 * host.SetParent, and the constructor adds each widget to a static registry guarded by a lock. The
 * surface setters keep a front only next to a back of the same GetOriginX and GetOriginY, and they
 * either rebuild or recolour the composite. Afterwards they tell the host through
 * IClickable.SetHitTarget, but only when no Show/Arrange batch is open, pressed is set, the host
 * is active and construction is over. Draw paints the composite at the stored location. IsHit and
 * IsOver test a point and fire the primary or secondary delegates. Update/Repaint keep a lock
 * count that shows a wait cursor and holds back delegates unless allowWhileLocked is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A image sketch object. Remember the interactivity properties, to trigger a mouse click.
/// </summary>
internal sealed class Widget3 : ControlBase, IPointerTarget, IControlElement
{
	// Attributes

	public const uint EmptyFlags = 0u;

	/// <summary>
	/// Guards every read and write of registry in Register; the lock hands out a token that has to
	/// be given back to Exit.
	/// </summary>
	private static CriticalLock registryLock;
	/// <summary>
	/// Table of constructed widgets; it starts with 1024 slots and Register grows it in steps of
	/// 1024, with free slots left null.
	/// </summary>
	private static Widget3[] registry;

	/// <summary>
	/// Filled by IsHit with the panel found for the host, and looked up again on each routed hit
	/// while it is still null.
	/// </summary>
	private CollapsiblePanel owningPanel;
	/// <summary>
	/// The back surface GetOriginX that sourceOffset was last derived from; a different width
	/// resets sourceOffset to half of it, and removing the back sets this to 0.
	/// </summary>
	private uint backWidth;
	/// <summary>
	/// Passed to the composite drawing calls; SetSourceOffset keeps it below the back's GetOriginX,
	/// and the surface setters reset it to that value shifted right by one, e.g. 200 gives 100.
	/// </summary>
	private uint sourceOffset;
	/// <summary>
	/// Set by every change that affects the picture and cleared only by PaintComposite; Arrange
	/// reads it to decide whether a finished batch needs work.
	/// </summary>
	private bool needsRepaint;
	/// <summary>
	/// Border thickness drawn on the composite; the constructor rejects negative values, and 0
	/// draws no border.
	/// </summary>
	private int borderSize;
	private bool allowWhileLocked;
	/// <summary>
	/// Nesting count of Update/Repaint; while above 0, IsHit and IsOver fire no delegates unless
	/// allowWhileLocked is set.
	/// </summary>
	private int lockDepth;
	/// <summary>
	/// For each pair (activateHandler/activateAction, secondaryHandler/secondaryAction) at most one
	/// is set, because the constructor throws when both are given; wherever delegates fire, the
	/// handler is tried before the action.
	/// </summary>
	private ActivateHandler activateHandler;
	private ActivateAction activateAction;
	private SecondaryHandler secondaryHandler;
	private SecondaryAction secondaryAction;
	/// <summary>
	/// The image in front.
	/// </summary>
	private PixelBuffer frontSurface;
	/// <summary>
	/// Underlay.
	/// </summary>
	private PixelBuffer backSurface;
	/// <summary>
	/// The bitmap that is actually painted; EnsureComposite creates it on first need at Width() by
	/// Height(), filled with baseColor, and the surface changes draw into it rather than replacing
	/// it.
	/// </summary>
	private PooledBitmap composite;
	/// <summary>
	/// Current fill passed to the composite calls; the *WithState methods compare a requested
	/// colour with it to choose between an in-place recolour and a fuller redraw.
	/// </summary>
	private uint fillColor;
	/// <summary>
	/// Set once by the constructor; it fills a newly created composite and is drawn when the back
	/// surface is removed, and ApplyBackSurface compares fillColor with it.
	/// </summary>
	private uint baseColor;
	/// <summary>
	/// The host, cast to Control; enablement and active state are read from it through
	/// IControlElement, and redraw requests go to it through IClickable.
	/// </summary>
	private Control host;
	/// <summary>
	/// Nesting count of Show/Arrange; every SetHitTarget call is held back while it is above 0.
	/// </summary>
	private int updateDepth;
	private bool routeActivation = true;
	/// <summary>
	/// The region currently applied to the composite by SetDirtyRegion, in back-surface
	/// coordinates; a width of 0 means there is none.
	/// </summary>
	private Rectangle dirtyRegion = new Rectangle();
	private uint borderColor = (uint)Color.Silver.ToArgb();
	/// <summary>
	/// savedCursor is the cursor restored when the lock count drops to 0; currentCursor is what the
	/// widget uses now, which may be the wait cursor.
	/// </summary>
	private Cursor savedCursor = Cursors.Default;
	private Cursor currentCursor = Cursors.Default;
	/// <summary>
	/// True until the constructor has run Register; while it is set, no host notification is sent
	/// and Arrange does no composite work.
	/// </summary>
	private bool constructing = true;
	/// <summary>
	/// Starts true; Deactivate sets it and Reset clears it. HitTest, IsHit, IsOver,
	/// TriggerActivate, Draw and most host notifications require it.
	/// </summary>
	private bool pressed = true;
	private Size currentSize = new Size();
	/// <summary>
	/// Starts true and is written only by BeginDrag and EndDrag; IsHit, IsOver, TriggerActivate and
	/// TryActivate fire delegates only while it is true.
	/// </summary>
	private bool dragging = true;
	private Point currentLocation = new Point();
	private string label = string.Empty;

	/// <summary>
	/// Builds the lock and a 1024-slot registry before any widget is constructed.
	/// </summary>
	static Widget3()
	{
		registryLock = new CriticalLock();
		registry = new Widget3[1024];

		for (int i = 0; i < registry.Length; i++)
		{
			registry[i] = null;
		}
	}

	/// <summary>
	/// The factories from here to CreateWithLabelBorderAndColor all forward to CreateWidget with
	/// sender-taking delegates. They fill omitted arguments with visible and enabled true, an empty
	/// label, border 0, Color.Silver and panel routing on.
	/// </summary>
	internal static Widget3 CreateBasic(IControlElement host, uint fillColor, uint baseColor, Point location, Size size)
	{
		return CreateWidget(host, fillColor, baseColor, location, size, null, null, true, true, string.Empty, 0, Color.Silver, true);
	}

	internal static Widget3 CreateWithHandlers(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateHandler handler, SecondaryHandler secondary)
	{
		return CreateWidget(host, fillColor, baseColor, location, size, handler, secondary, true, true, string.Empty, 0, Color.Silver, true);
	}

	internal static Widget3 CreateWithHandlersAndVisibility(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateHandler handler, SecondaryHandler secondary, bool visible)
	{
		return CreateWidget(host, fillColor, baseColor, location, size, handler, secondary, visible, true, string.Empty, 0, Color.Silver, true);
	}

	internal static Widget3 CreateWithHandlersAndFlags(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateHandler handler, SecondaryHandler secondary, bool visible, bool enabled)
	{
		return CreateWidget(host, fillColor, baseColor, location, size, handler, secondary, visible, enabled, string.Empty, 0, Color.Silver, true);
	}

	internal static Widget3 CreateWithLabel(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateHandler handler, SecondaryHandler secondary, bool visible, bool enabled, string text)
	{
		return CreateWidget(host, fillColor, baseColor, location, size, handler, secondary, visible, enabled, text, 0, Color.Silver, true);
	}

	internal static Widget3 CreateWithLabelAndBorder(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateHandler handler, SecondaryHandler secondary, bool visible, bool enabled, string text, int border)
	{
		return CreateWidget(host, fillColor, baseColor, location, size, handler, secondary, visible, enabled, text, border, Color.Silver, true);
	}

	internal static Widget3 CreateWithLabelBorderAndColor(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateHandler handler, SecondaryHandler secondary, bool visible, bool enabled, string text, int border, Color aBordercolor)
	{
		return CreateWidget(host, fillColor, baseColor, location, size, handler, secondary, visible, enabled, text, border, aBordercolor, true);
	}

	/// <summary>
	/// Construct an image. Remember the interactivity properties, to trigger a mouse click.
	/// </summary>
	/// <returns>Returns the image sketch object.</returns>
	internal static Widget3 CreateWidget(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateHandler handler, SecondaryHandler secondary, bool visible, bool enabled, string text, int border, Color aBordercolor, bool routeToPanel)
	{
		// A null host throws before anything is built; the widget is fully constructed and
		// registered before host.SetParent receives it.
		Widget3 widget = null;

		if (host == null)
			throw new InvalidArgumentException();

		widget = new Widget3(host, fillColor, baseColor, location, size, handler, secondary, null, null, visible, enabled, text, border, aBordercolor, routeToPanel);
		host.SetParent(widget);

		return widget;
	}

	/// <summary>
	/// These factories mirror the ones above but take parameterless delegates, forwarding to
	/// CreateTemplatedWidget with the same defaults.
	/// </summary>
	internal static Widget3 CreateTemplated(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateAction action, SecondaryAction secondary)
	{
		return CreateTemplatedWidget(host, fillColor, baseColor, location, size, action, secondary, true, true, string.Empty, 0, Color.Silver, true);
	}

	internal static Widget3 CreateTemplatedWithVisibility(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateAction action, SecondaryAction secondary, bool visible)
	{
		return CreateTemplatedWidget(host, fillColor, baseColor, location, size, action, secondary, visible, true, string.Empty, 0, Color.Silver, true);
	}

	internal static Widget3 CreateTemplatedWithFlags(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateAction action, SecondaryAction secondary, bool visible, bool enabled)
	{
		return CreateTemplatedWidget(host, fillColor, baseColor, location, size, action, secondary, visible, enabled, string.Empty, 0, Color.Silver, true);
	}

	internal static Widget3 CreateTemplatedWithLabel(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateAction action, SecondaryAction secondary, bool visible, bool enabled, string text)
	{
		return CreateTemplatedWidget(host, fillColor, baseColor, location, size, action, secondary, visible, enabled, text, 0, Color.Silver, true);
	}

	internal static Widget3 CreateTemplatedWithBorder(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateAction action, SecondaryAction secondary, bool visible, bool enabled, string text, int border)
	{
		return CreateTemplatedWidget(host, fillColor, baseColor, location, size, action, secondary, visible, enabled, text, border, Color.Silver, true);
	}

	internal static Widget3 CreateTemplatedWithColor(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateAction action, SecondaryAction secondary, bool visible, bool enabled, string text, int border, Color aBordercolor)
	{
		return CreateTemplatedWidget(host, fillColor, baseColor, location, size, action, secondary, visible, enabled, text, border, aBordercolor, true);
	}

	/// <summary>
	/// Constructs an image.
	/// </summary>
	/// <returns>Returns the image object.</returns>
	internal static Widget3 CreateTemplatedWidget(IControlElement host, uint fillColor, uint baseColor, Point location, Size size, ActivateAction action, SecondaryAction secondary, bool visible, bool enabled, string text, int border, Color aBordercolor, bool routeToPanel)
	{
		// Same steps as CreateWidget, with the delegates placed in the action slots instead of the
		// handler slots.
		Widget3 widget = null;

		if (host == null)
			throw new InvalidArgumentException();

		widget = new Widget3(host, fillColor, baseColor, location, size, null, null, action, secondary, visible, enabled, text, border, aBordercolor, routeToPanel);
		host.SetParent(widget);

		return widget;
	}

	/// <summary>
	/// Rejects a handler and an action given for the same slot, and a negative border. The opening
	/// Show starts a batch, so the setters below change state without notifying the host. The
	/// closing Arrange still finds constructing true and creates no composite; that is left to
	/// later paints and surface changes.
	/// </summary>
	private Widget3(IControlElement aHost, uint aFillColor, uint aBaseColor, Point aLocation, Size aSize, ActivateHandler aHandler, SecondaryHandler aSecondaryHandler, ActivateAction anAction, SecondaryAction aSecondaryAction, bool visible, bool enabled, string text, int border, Color aBordercolor, bool routeToPanel)
	{
		if ((aHandler != null) && (anAction != null))
			throw new InvalidArgumentException();

		if ((aSecondaryHandler != null) && (aSecondaryAction != null))
			throw new InvalidArgumentException();

		if (border < 0)
			throw new InvalidArgumentException();

		Show();

		routeActivation = routeToPanel;
		borderSize = border;
		borderColor = (uint)aBordercolor.ToArgb();

		activateHandler = aHandler;
		activateAction = anAction;
		secondaryHandler = aSecondaryHandler;
		secondaryAction = aSecondaryAction;

		// The cast throws InvalidCastException when the IControlElement given is not a Control.
		host = (Control)aHost;
		fillColor = aFillColor;
		baseColor = aBaseColor;

		// Starting at 1×1 gives SetLeft and SetTop a valid size to compare against; a requested
		// 1×1 leaves SetSize nothing to do, and a width or height below 1 throws.
		currentSize = new Size(1, 1);

		// SetVisible and SetEnabled work through BeginDrag/EndDrag and Deactivate/Reset, so
		// afterwards dragging equals visible and pressed equals enabled.
		SetLocation(aLocation);
		SetSize(aSize);
		SetVisible(visible);
		SetEnabled(enabled);
		label = text;

		Arrange();

		// Registering before clearing constructing puts the widget in the registry before it can
		// send any host notification.
		Register(this);
		constructing = false;
	}

	/// <summary>
	/// Adds a widget to the registry of all widgets.
	/// </summary>
	/// <param name="widget">The item.</param>
	private static void Register(Widget3 widget)
	{
		// Spins until the lock gives a nonzero token, rejects a widget already present, then puts
		// it in the first null slot. When no slot is free the table grows by 1024: a full
		// 1024-slot table becomes 2048 slots with the widget at index 1024. Any exception inside
		// the try, the duplicate check included, is caught below; the lock is released and the
		// exception goes no further.
		int token = 0;
		Widget3[] previous = null;

		if (widget == null)
			throw new InvalidArgumentException();

		try
		{
			do
			{
				registryLock.TryEnter(ref token);
			}
			while (token == 0);

			for (int i = 0; i < registry.Length; i++)
			{
				if ((object)registry[i] == (object)widget)
					throw new InvalidStateException();
			}

			for (int i = 0; i < registry.Length; i++)
			{
				if (registry[i] == null)
				{
					registry[i] = widget;
					// The lock is released before each return, since the catch only runs when
					// something throws.
					registryLock.Exit(token);
					return;
				}
			}

			previous = registry;
			registry = new Widget3[previous.Length + 1024];

			// Old slots are copied and cleared one by one; the first new slot takes the widget and
			// the rest stay null.
			for (int i = 0; i < previous.Length; i++)
			{
				registry[i] = previous[i];
				previous[i] = null;
			}

			registry[previous.Length] = widget;

			for (int i = previous.Length + 1; i < registry.Length; i++)
			{
				registry[i] = null;
			}

			previous = null;
			registryLock.Exit(token);
		}
		catch (Exception)
		{
			if (token != 0)
				registryLock.Exit(token);
		}
	}

	/// <summary>
	/// Allows the activation even while the item is locked.
	/// </summary>
	/// <param name="newValue">true means "allow".</param>
	public void SetAllowWhileLocked(bool newValue)
	{
		// Read only by IsHit and IsOver, where it lets delegates fire while lockDepth is above 0.
		allowWhileLocked = newValue;
	}

	private void RebuildComposite(bool frontChanged, bool backChanged, bool fullRedraw, int width, int height)
	{
		// Redraws the composite from both surfaces, which must exist and share GetOriginX and
		// GetOriginY. When both surfaces are new, width and height may be the clamped size of the
		// previous back, and a mismatch takes the first branch. When only one is new, they must
		// equal the back's size or the call throws. With fullRedraw false, both branches make the
		// same TryInvokeObjectPairUintIntsUint call; only fullRedraw selects the other composite
		// call.
		bool sizeMatches = false;
		Rectangle region = new Rectangle(0, 0, 0, 0);

		if (frontSurface == null)
			throw new InvalidArgumentException();

		if (backSurface == null)
			throw new InvalidArgumentException();

		if ((frontSurface.GetOriginX() != backSurface.GetOriginX()) || (frontSurface.GetOriginY() != backSurface.GetOriginY()))
			throw new InvalidArgumentException();

		if (composite == null)
		{
			EnsureComposite();
		}

		if ((frontChanged == true) && (backChanged == true))
		{
			if ((width != backSurface.GetOriginX()) || (height != backSurface.GetOriginY()))
			{
				sizeMatches = false;
			}
			else
			{
				sizeMatches = true;
			}
		}
		else
		{
			if ((width != backSurface.GetOriginX()) || (height != backSurface.GetOriginY()))
			{
				throw new InvalidArgumentException();
			}

			sizeMatches = true;
		}

		if ((sizeMatches == false) || (fullRedraw == true))
		{
			if (fullRedraw == true)
			{
				composite.TryInvokeObjectPairFlagUints(frontSurface, backSurface, true, fillColor, sourceOffset);
			}
			else
			{
				composite.TryInvokeObjectPairUintIntsUint(frontSurface, backSurface, fillColor, width, height, sourceOffset);
			}

			// The saved region is cleared before SetDirtyRegion is called, because SetDirtyRegion
			// ignores a rectangle equal to the current one; this way the region is applied again
			// to the freshly drawn composite.
			if (dirtyRegion.Width > 0)
			{
				region = dirtyRegion;

				dirtyRegion = new Rectangle(0, 0, 0, 0);

				SetDirtyRegion(region);
			}

			needsRepaint = true;

			// This test (no open batch, pressed, host active, construction over) guards the
			// SetHitTarget calls throughout. Reset leaves out the pressed part, and the recolour
			// paths also require needsRepaint.
			if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, false);
			}

			return;
		}

		composite.TryInvokeObjectPairUintIntsUint(frontSurface, backSurface, fillColor, width, height, sourceOffset);

		if (dirtyRegion.Width > 0)
		{
			region = dirtyRegion;

			dirtyRegion = new Rectangle(0, 0, 0, 0);

			SetDirtyRegion(region);
		}

		needsRepaint = true;

		if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
		{
			(host as IClickable).SetHitTarget(this, false);
		}
	}

	/// <summary>
	/// When there is no composite, creates one at Width() by Height() filled with baseColor and
	/// returns without drawing any surface. Otherwise it acts only when the composite's
	/// GetOriginX/GetOriginY differ from the widget size. In that case it resizes and fills with
	/// fillColor, then redraws from both surfaces, from the back alone, or only the border,
	/// depending on which surfaces exist. A front without a back throws.
	/// </summary>
	private void EnsureComposite()
	{
		Rectangle region = new Rectangle(0, 0, 0, 0);
		bool changed = false;

		if (composite == null)
		{
			composite = PooledBitmap.CreateWithFormat(9u, Width(), Height(), baseColor);
			return;
		}

		if ((composite.GetOriginX() != Width()) || (composite.GetOriginY() != Height()))
		{
			if ((frontSurface != null) && (backSurface != null))
			{
				composite.ResizeAndFill(9u, Width(), Height(), fillColor);

				RebuildComposite(false, false, true, backSurface.GetOriginX(), backSurface.GetOriginY());

				return;
			}

			if (backSurface != null)
			{
				composite.ResizeAndFill(9u, Width(), Height(), fillColor);

				if ((int)backWidth != backSurface.GetOriginX())
				{
					throw new InvalidStateException();
				}

				composite.ResizeFrom(backSurface, true, fillColor);

				if (dirtyRegion.Width > 0)
				{
					region = dirtyRegion;
					dirtyRegion = new Rectangle(0, 0, 0, 0);

					SetDirtyRegion(region);
				}

				needsRepaint = true;

				if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
				{
					(host as IClickable).SetHitTarget(this, false);
				}

				return;
			}

			if (frontSurface != null)
			{
				throw new InvalidStateException();
			}

			composite.ResizeAndFill(9u, Width(), Height(), fillColor);

			// With no surfaces the composite shows only the fill and, for a positive borderSize, a
			// border of borderColor around the whole widget rectangle.
			if (borderSize > 0)
			{
				composite.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderSize, ref changed);
			}

			needsRepaint = true;

			if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	internal void SetSourceOffset(uint newOffset)
	{
		// Requires a back surface and an offset below its GetOriginX; for 200, the values 0 to 199
		// are accepted. An unchanged offset does nothing. The composite is redrawn with the new
		// and previous offsets only when a front exists; otherwise only the field changes, and
		// later redraws pass it on.
		uint previous = 0;

		if (backSurface == null)
			throw new InvalidArgumentException();

		if ((long)newOffset >= backSurface.GetOriginX())
			throw new InvalidArgumentException();

		if (sourceOffset != newOffset)
		{
			if ((int)backWidth != backSurface.GetOriginX())
				throw new InvalidStateException();

			previous = sourceOffset;

			sourceOffset = newOffset;

			if (frontSurface != null)
			{
				composite.TryInvokeObjectPairUints(frontSurface, backSurface, sourceOffset, previous);

				needsRepaint = true;

				if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}
		}
	}

	/// <summary>
	/// Gets the label.
	/// </summary>
	/// <returns>Returns the label.</returns>
	public string GetLabel()
	{
		return label;
	}

	/// <summary>
	/// Gets information about the location.
	/// </summary>
	/// <returns></returns>
	public Point Location()
	{
		return currentLocation;
	}

	internal PixelBuffer GetFrontImage()
	{
		// Returns the Desaturate(9u) result of the stored front rather than the stored object, or
		// null when there is no front.
		if (frontSurface == null)
		{
			return null;
		}

		return frontSurface.Desaturate(9u);
	}

	internal PixelBuffer GetBackImage()
	{
		// Same as GetFrontImage, for the back surface.
		if (backSurface == null)
		{
			return null;
		}

		return backSurface.Desaturate(9u);
	}

	/// <summary>
	/// Gets information about the size.
	/// </summary>
	/// <returns></returns>
	public Size ElementSize()
	{
		return currentSize;
	}

	/// <summary>
	/// Sets the location in the canvas.
	/// </summary>
	/// <param name="newValue"></param>
	public void SetLocation(Point newValue)
	{
		// Changes only the position used by painting and hit tests; the composite is not touched.
		// The host call passes true, as the size setters do, while content changes pass false.
		currentLocation = newValue;
		needsRepaint = true;

		if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
		{
			(host as IClickable).SetHitTarget(this, true);
		}
	}

	/// <summary>
	/// Sets the size.
	/// </summary>
	/// <param name="aNewSize"></param>
	public void SetSize(Size aNewSize)
	{
		// Wraps the two setters in a Show/Arrange batch, so the host hears of the change once,
		// from the closing Arrange; that Arrange also calls EnsureComposite when the composite's
		// size no longer matches.
		if ((aNewSize.Width != Width()) || (aNewSize.Height != Height()))
		{
			Show();

			SetLeft(aNewSize.Width);
			SetTop(aNewSize.Height);

			Arrange();
		}
	}

	/// <summary>
	/// Sets the width.
	/// </summary>
	/// <param name="newValue"></param>
	public void SetLeft(int newValue)
	{
		// Values below 1 throw. Its own Show/Arrange pair matters when it is called alone; inside
		// SetSize, the outer batch stops both the inner Arrange and the host call below from
		// acting.
		if (newValue < 1)
		{
			throw new InvalidArgumentException();
		}

		if (newValue != currentSize.Width)
		{
			Show();

			currentSize = new Size(newValue, currentSize.Height);

			Arrange();

			needsRepaint = true;

			if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, true);
			}
		}
	}

	/// <summary>
	/// Sets the height.
	/// </summary>
	/// <param name="newValue"></param>
	public void SetTop(int newValue)
	{
		// Mirrors SetLeft for the height, with the same lower bound of 1 and the same batching.
		if (newValue < 1)
		{
			throw new InvalidArgumentException();
		}

		if (newValue != currentSize.Height)
		{
			Show();

			currentSize = new Size(currentSize.Width, newValue);

			Arrange();

			needsRepaint = true;

			if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, true);
			}
		}
	}

	/// <summary>
	/// Gets the control, that the drawing object draws into.
	/// </summary>
	/// <returns>Returns the Control (Surface).</returns>
	public Control GetHostControl()
	{
		return host;
	}

	/// <summary>
	/// Gets the width.
	/// </summary>
	/// <returns>Returns the width.</returns>
	public int Width()
	{
		return currentSize.Width;
	}

	/// <summary>
	/// Gets the height.
	/// </summary>
	/// <returns>Returns the height.</returns>
	public int Height()
	{
		return currentSize.Height;
	}

	public bool IsPressed()
	{
		return pressed;
	}

	public void Deactivate()
	{
		// Sets pressed, which HitTest, IsHit, IsOver, TriggerActivate and Draw require; when
		// pressed is already true nothing happens.
		if (pressed == false)
		{
			pressed = true;

			needsRepaint = true;

			if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void Reset()
	{
		// Clears pressed; the host guard here leaves out the pressed test, so the host is still
		// told of the change after pressed has become false.
		if (pressed == true)
		{
			pressed = false;

			needsRepaint = true;

			if ((updateDepth == 0) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void Activate()
	{
		// Toggles pressed: false becomes true through Deactivate, and true becomes false through
		// Reset.
		if (pressed == false)
		{
			Deactivate();
			return;
		}

		Reset();
	}

	public void SetEnabled(bool newValue)
	{
		// Maps true to Deactivate and false to Reset, so it writes pressed; IsEnabled reads the
		// host instead.
		if (newValue == true)
		{
			Deactivate();
			return;
		}

		Reset();
	}

	public bool IsEnabled()
	{
		// Reads the host's state, not this widget's; the click methods need this and dragging
		// together.
		return (host as IControlElement).IsEnabled();
	}

	public bool IsActive()
	{
		// Also read from the host; painting, hit tests and host notifications all require it.
		return (host as IControlElement).IsActive();
	}

	public bool IsDragging()
	{
		return dragging;
	}

	public void BeginDrag()
	{
		// Sets dragging; the click methods fire delegates only while it is true.
		if (dragging == false)
		{
			dragging = true;

			needsRepaint = true;

			if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void EndDrag()
	{
		// Clears dragging; IsHit and IsOver still report hits afterwards but fire nothing.
		if (dragging == true)
		{
			dragging = false;

			needsRepaint = true;

			if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void Collapse()
	{
		// Toggles dragging through BeginDrag or EndDrag.
		if (dragging == false)
		{
			BeginDrag();
			return;
		}

		EndDrag();
	}

	public void SetVisible(bool newValue)
	{
		// Maps true to BeginDrag and false to EndDrag, so it writes dragging; it does not touch
		// pressed, which Draw tests.
		if (newValue == true)
		{
			BeginDrag();
			return;
		}

		EndDrag();
	}

	/// <summary>
	/// Checks, if a point belongs to the event source area of this item.
	/// </summary>
	/// <param name="pt">The point.</param>
	/// <returns>Returns true if it belongs.</returns>
	internal bool HitTest(Point pt)
	{
		// Rectangle.Contains includes the left and top edges and excludes the right and bottom
		// ones: at location (10,20) with size 30×5 it accepts x from 10 to 39 and y from 20 to 24.
		// Unlike IsHit, this fires nothing and ignores dragging, host enablement and the lock.
		if (new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height).Contains(pt) == true)
		{
			if ((IsPressed() == true) && (IsActive() == true))
			{
				return true;
			}

			return false;
		}

		return false;
	}

	public bool IsHit(Point pt)
	{
		// Reports a hit for any point inside while pressed and the host is active, whether or not
		// a delegate fires. Delegates fire only when dragging is set, the host is enabled, and the
		// lock count is 0 or allowWhileLocked is set.
		bool routed = false;

		if (new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height).Contains(pt) == true)
		{
			if ((IsPressed() == true) && (IsActive() == true))
			{
				if ((IsDragging() == true) && (IsEnabled() == true))
				{
					if ((lockDepth == 0) || (allowWhileLocked == true))
					{
						// With routing on, the owning panel is looked up while none is cached, and
						// RouteActivation receives the host before the activate handler or action
						// runs.
						if ((routeActivation == true) && (GetHostControl() != null) && (owningPanel == null))
						{
							owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
						}

						if (routeActivation == true)
						{
							CollapsiblePanel.RouteActivation(host, ref routed);
						}

						if (activateHandler != null)
						{
							activateHandler(this);
						}
						else if (activateAction != null)
						{
							activateAction();
						}
					}
				}

				return true;
			}

			return false;
		}

		return false;
	}

	public bool IsOver(Point pt)
	{
		// Same gate as IsHit but without panel routing. It prefers the secondary handler, then the
		// secondary action, and falls back to the activate delegates when neither secondary one is
		// set.
		if (new Rectangle(currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height).Contains(pt) == true)
		{
			if ((IsPressed() == true) && (IsActive() == true))
			{
				if ((IsDragging() == true) && (IsEnabled() == true))
				{
					if ((lockDepth == 0) || (allowWhileLocked == true))
					{
						if (secondaryHandler != null)
						{
							secondaryHandler(this);
						}
						else if (secondaryAction != null)
						{
							secondaryAction();
						}
						else if (activateHandler != null)
						{
							activateHandler(this);
						}
						else if (activateAction != null)
						{
							activateAction();
						}
					}
				}

				return true;
			}

			return false;
		}

		return false;
	}

	internal bool TriggerActivate()
	{
		// Ignores location, host activity and the lock count. It needs dragging, host enablement
		// and pressed, and it returns true even when no delegate is set.
		if ((IsDragging() == true) && (IsEnabled() == true))
		{
			if (IsPressed() == true)
			{
				if (activateHandler != null)
				{
					activateHandler(this);
				}
				else if (activateAction != null)
				{
					activateAction();
				}

				return true;
			}

			return false;
		}

		return false;
	}

	internal bool TryActivate()
	{
		// Like TriggerActivate but without the pressed test.
		if ((IsDragging() == true) && (IsEnabled() == true))
		{
			if (activateHandler != null)
			{
				activateHandler(this);
			}
			else if (activateAction != null)
			{
				activateAction();
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Fires an event.
	/// </summary>
	internal void ActivateNow()
	{
		// Fires with no state checks; the handler wins over the action.
		if (activateHandler != null)
		{
			activateHandler(this);
			return;
		}

		if (activateAction != null)
		{
			activateAction();
		}
	}

	public void Draw(Graphics aG, Rectangle aR)
	{
		// Paints only outside a Show/Arrange batch, while pressed and host-active, and only when
		// aR overlaps the widget's rectangle.
		if ((updateDepth == 0) && (IsPressed() == true) && (IsActive() == true) && (aR.IntersectsWith(new Rectangle(new Point(currentLocation.X, currentLocation.Y), currentSize)) == true))
		{
			PaintComposite(aG, aR);
		}
	}

	private void PaintComposite(Graphics aG, Rectangle aR)
	{
		if ((updateDepth == 0) && (IsPressed() == true) && (IsActive() == true))
		{
			// needsRepaint is cleared even when no Graphics object is given.
			needsRepaint = false;

			if ((object)aG != null)
			{
				if (composite == null)
				{
					EnsureComposite();
				}

				composite.PaintTo(aG, Location().X, Location().Y);
			}
		}
	}

	internal void SetFrontSurface(PixelBuffer image)
	{
		// Passes the image itself, so ApplyFrontSurface either disposes it or keeps it as the
		// front.
		ApplyFrontSurface(image, fillColor);
	}

	internal void AssignFrontSurface(PixelBuffer image)
	{
		// Checks the image as ApplyFrontSurface does, then passes on only image.Desaturate(9u), so
		// the image given stays with the caller. A null image removes an existing front, and an
		// image compatible with the current front changes nothing.
		if ((image != null) && (backSurface == null))
		{
			throw new InvalidArgumentException();
		}

		if (image != null)
		{
			if ((image.GetOriginX() != backSurface.GetOriginX()) || (image.GetOriginY() != backSurface.GetOriginY()))
			{
				throw new InvalidArgumentException();
			}
		}

		dirtyRegion = new Rectangle(0, 0, 0, 0);

		if (image == null)
		{
			if (frontSurface != null)
			{
				ApplyFrontSurface(null, fillColor);
			}

			return;
		}

		if (frontSurface != null)
		{
			if (frontSurface.IsCompatibleWith(image) == true)
			{
				return;
			}

			ApplyFrontSurface(image.Desaturate(9u), fillColor);
			return;
		}

		ApplyFrontSurface(image.Desaturate(9u), fillColor);
	}

	internal void AssignFrontSurfaceWithState(PixelBuffer image, uint aFillingColor)
	{
		// Like AssignFrontSurface, but with a fill colour. When the surfaces stay and only the
		// colour differs, the composite is recoloured in place over the back's GetOriginX by
		// GetOriginY. The host is told only if that call or an earlier change left needsRepaint
		// set. With no back and no image, only fillColor is stored.
		bool changed = false;

		if ((image != null) && (backSurface == null))
		{
			throw new InvalidArgumentException();
		}

		if (image != null)
		{
			if ((image.GetOriginX() != backSurface.GetOriginX()) || (image.GetOriginY() != backSurface.GetOriginY()))
			{
				throw new InvalidArgumentException();
			}
		}

		dirtyRegion = new Rectangle(0, 0, 0, 0);

		if (image == null)
		{
			if (frontSurface != null)
			{
				ApplyFrontSurface(null, aFillingColor);
				return;
			}

			if (backSurface == null)
			{
				fillColor = aFillingColor;
				return;
			}

			if (fillColor != aFillingColor)
			{
				if (composite == null)
				{
					EnsureComposite();
				}

				// A false result throws; needsRepaint is ORed with the changed flag, so a repaint
				// already pending is kept.
				if (composite.TryInvokeWithIntsAndOutFlag(backSurface.GetOriginX(), backSurface.GetOriginY(), aFillingColor, ref changed) == false)
				{
					throw new InvalidStateException();
				}

				needsRepaint = changed || needsRepaint;

				if ((needsRepaint == true) && (updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}

			return;
		}

		if (frontSurface != null)
		{
			if (frontSurface.IsCompatibleWith(image) == true)
			{
				if (aFillingColor == fillColor)
				{
					return;
				}

				if (composite == null)
				{
					EnsureComposite();
				}

				if (composite.TryInvokeWithIntsAndOutFlag(backSurface.GetOriginX(), backSurface.GetOriginY(), aFillingColor, ref changed) == false)
				{
					throw new InvalidStateException();
				}

				needsRepaint = changed || needsRepaint;

				if ((needsRepaint == true) && (updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
				{
					(host as IClickable).SetHitTarget(this, false);
				}

				return;
			}

			ApplyFrontSurface(image.Desaturate(9u), aFillingColor);
			return;
		}

		ApplyFrontSurface(image.Desaturate(9u), aFillingColor);
	}

	internal void ApplyFrontSurface(PixelBuffer image, uint aFillingColor)
	{
		// Takes ownership of a non-null image. It is disposed when IsCompatibleWith says it
		// matches the current front; otherwise it becomes the front and the old front is disposed.
		// A non-null image needs a back with the same GetOriginX and GetOriginY. A null image
		// disposes the front and redraws the composite from the back alone.
		bool changed = false;

		if ((image != null) && (backSurface == null))
		{
			throw new InvalidArgumentException();
		}

		if (image != null)
		{
			if ((image.GetOriginX() != backSurface.GetOriginX()) || (image.GetOriginY() != backSurface.GetOriginY()))
			{
				throw new InvalidArgumentException();
			}
		}

		// Dropping the region here means the rebuilt composite carries no region until
		// SetDirtyRegion is called again.
		dirtyRegion = new Rectangle(0, 0, 0, 0);

		if (image != null)
		{
			if (frontSurface != null)
			{
				if (frontSurface.IsCompatibleWith(image) == true)
				{
					// The matching image is disposed even when the colour changes below, so the
					// front already stored stays in use.
					image.Dispose();

					if (fillColor == aFillingColor)
					{
						return;
					}

					if (composite == null)
					{
						EnsureComposite();
					}

					if (composite.TryInvokeWithIntsAndOutFlag(backSurface.GetOriginX(), backSurface.GetOriginY(), aFillingColor, ref changed) == false)
					{
						throw new InvalidStateException();
					}

					needsRepaint = changed || needsRepaint;

					if ((needsRepaint == true) && (updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
					{
						(host as IClickable).SetHitTarget(this, false);
					}

					return;
				}

				// The old front is disposed before the new one is stored; RebuildComposite below
				// is given the back's own size, as it requires when only the front is new.
				frontSurface.Dispose();
				frontSurface = null;
			}

			frontSurface = image;

			RebuildComposite(true, false, false, backSurface.GetOriginX(), backSurface.GetOriginY());

			return;
		}

		if (frontSurface == null)
		{
			if (fillColor != aFillingColor)
			{
				if (composite == null)
				{
					EnsureComposite();
				}

				if (composite.TryInvokeWithIntsAndOutFlag(backSurface.GetOriginX(), backSurface.GetOriginY(), aFillingColor, ref changed) == false)
				{
					throw new InvalidStateException();
				}

				needsRepaint = changed || needsRepaint;

				if ((needsRepaint == true) && (updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}

			return;
		}

		frontSurface.Dispose();
		frontSurface = null;

		// ResizeFrom redraws from the back alone; its flag is true only when the fill colour
		// changes here.
		if (aFillingColor == fillColor)
		{
			if (composite == null)
			{
				EnsureComposite();
			}

			composite.ResizeFrom(backSurface, false, fillColor);
		}
		else
		{
			fillColor = aFillingColor;

			if (composite == null)
			{
				EnsureComposite();
			}

			composite.ResizeFrom(backSurface, true, fillColor);
		}

		needsRepaint = true;

		if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
		{
			(host as IClickable).SetHitTarget(this, false);
		}
	}

	internal void SetBackSurface(PixelBuffer image, bool dropFront)
	{
		// Passes the image itself, so ApplyBackSurface takes ownership of it.
		ApplyBackSurface(image, fillColor, dropFront);
	}

	/// <summary>
	/// Binds an image.
	/// </summary>
	/// <param name="image"></param>
	internal void ApplyBackSurface(PixelBuffer image, uint aFillingColor, bool dropFront)
	{
		// Replaces the back surface and takes ownership of image: a compatible image is disposed,
		// and any other one becomes the back while the old back is disposed. The front survives
		// only when dropFront is false, the image is non-null and its GetOriginX and GetOriginY
		// equal the front's. The old back's size, clamped to the composite's, decides between an
		// in-place TryInvokeWithOptionalTarget and ResizeFrom; with no old back that size is 0.
		int width = 0;
		int height = 0;
		bool changed = false;

		dirtyRegion = new Rectangle(0, 0, 0, 0);

		if (composite == null)
		{
			EnsureComposite();
		}

		if (image == null)
		{
			if (backSurface == null)
			{
				fillColor = aFillingColor;

				return;
			}
		}
		else if ((backSurface != null) && (backSurface.IsCompatibleWith(image) == true))
		{
			image.Dispose();

			// A compatible image keeps the current back, so only dropping an existing front or a
			// colour change is left to do.
			if ((dropFront == false) || ((dropFront == true) && (frontSurface == null)))
			{
				if (aFillingColor != fillColor)
				{
					if (composite.TryInvokeWithIntsAndOutFlag(backSurface.GetOriginX(), backSurface.GetOriginY(), aFillingColor, ref changed) == false)
					{
						throw new InvalidStateException();
					}

					needsRepaint = changed || needsRepaint;

					if ((needsRepaint == true) && (updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
					{
						(host as IClickable).SetHitTarget(this, false);
					}
				}

				return;
			}

			ApplyFrontSurface(null, aFillingColor);
			return;
		}

		if (frontSurface != null)
		{
			if (dropFront == true)
			{
				frontSurface.Dispose();
				frontSurface = null;
			}
			else if (image == null)
			{
				frontSurface.Dispose();
				frontSurface = null;
			}
			else if ((image.GetOriginX() != frontSurface.GetOriginX()) || (image.GetOriginY() != frontSurface.GetOriginY()))
			{
				frontSurface.Dispose();
				frontSurface = null;
			}
		}

		// When the width changes, the offset becomes half the new image's GetOriginX (200 gives
		// 100); when the back is removed it becomes 0. The old size is clamped to the composite,
		// so an old 200×150 back over a 100×100 composite gives 100 by 100.
		if (backSurface != null)
		{
			if (image == null)
			{
				sourceOffset = 0;
			}
			else if (backSurface.GetOriginX() != image.GetOriginX())
			{
				sourceOffset = (uint)(image.GetOriginX() >> 1);
			}

			width = backSurface.GetOriginX();
			height = backSurface.GetOriginY();

			if (width > composite.GetOriginX())
				width = composite.GetOriginX();

			if (height > composite.GetOriginY())
				height = composite.GetOriginY();

			backSurface.Dispose();
			backSurface = null;
		}
		else
		{
			// The image is non-null here, because the case of a null image with no back returned
			// above; width 0 marks that there is no old back to redraw in place.
			sourceOffset = (uint)(image.GetOriginX() >> 1);
			width = 0;
			height = 0;
		}

		if ((image == null) || (frontSurface == null))
		{
			if (image != null)
			{
				backSurface = image;

				// backWidth follows the new back, and a different width resets sourceOffset to
				// half of it.
				if ((int)backWidth != backSurface.GetOriginX())
				{
					backWidth = (uint)backSurface.GetOriginX();
					sourceOffset = (uint)(backSurface.GetOriginX() >> 1);
				}

				if (width != 0)
				{
					if (aFillingColor == fillColor)
					{
						composite.TryInvokeWithOptionalTarget(backSurface, fillColor, width, height);
					}
					else
					{
						fillColor = aFillingColor;

						// ResizeFrom gets false when the back is at least as large as the widget
						// in both directions, and true otherwise: for a 100×60 widget, a 120×60
						// back gives false and an 80×60 back gives true.
						if (backSurface.GetOriginX() >= Width() && backSurface.GetOriginY() >= Height())
						{
							composite.ResizeFrom(backSurface, false, fillColor);
						}
						else
						{
							composite.ResizeFrom(backSurface, true, fillColor);
						}
					}

					needsRepaint = true;

					if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
					{
						(host as IClickable).SetHitTarget(this, false);
					}

					return;
				}

				// When both the current and the new fill equal baseColor, a border in the fill
				// colour is drawn before ResizeFrom with false; the other cases use the size rule
				// above.
				if (fillColor == baseColor)
				{
					fillColor = aFillingColor;

					if (fillColor == baseColor)
					{
						if (borderSize > 0)
						{
							composite.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), fillColor, borderSize, ref changed);
						}

						composite.ResizeFrom(backSurface, false, fillColor);
					}
					else if (backSurface.GetOriginX() >= Width() && backSurface.GetOriginY() >= Height())
					{
						composite.ResizeFrom(backSurface, false, fillColor);
					}
					else
					{
						composite.ResizeFrom(backSurface, true, fillColor);
					}

					needsRepaint = true;

					if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
					{
						(host as IClickable).SetHitTarget(this, false);
					}

					return;
				}

				fillColor = aFillingColor;

				if (backSurface.GetOriginX() >= Width() && backSurface.GetOriginY() >= Height())
				{
					composite.ResizeFrom(backSurface, false, fillColor);
				}
				else
				{
					composite.ResizeFrom(backSurface, true, fillColor);
				}

				needsRepaint = true;

				if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
				{
					(host as IClickable).SetHitTarget(this, false);
				}

				return;
			}

			// The back was removed: backWidth is reset, the composite is redrawn with baseColor
			// through TryInvokeWithIntsAndFlags, and a border of borderColor is added when
			// borderSize is positive.
			backWidth = 0;

			if (baseColor == fillColor)
			{
				fillColor = aFillingColor;

				if (baseColor == fillColor)
				{
					// Only when fill and base colour stay equal is the redraw limited to the
					// clamped old back size; otherwise the full widget size is used.
					composite.TryInvokeWithIntsAndFlags(width, height, false, baseColor);
				}
				else
				{
					composite.TryInvokeWithIntsAndFlags(Width(), Height(), false, baseColor);
				}

				if (borderSize > 0)
				{
					composite.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderSize, ref changed);
				}

				needsRepaint = true;

				if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
				{
					(host as IClickable).SetHitTarget(this, false);
				}

				return;
			}

			fillColor = aFillingColor;

			composite.TryInvokeWithIntsAndFlags(Width(), Height(), false, baseColor);

			if (borderSize > 0)
			{
				composite.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderSize, ref changed);
			}

			needsRepaint = true;

			if ((updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, false);
			}

			return;
		}

		// The kept front has the image's size, so RebuildComposite, with only the back new,
		// receives the back's own size as it requires.
		backSurface = image;

		RebuildComposite(false, true, false, backSurface.GetOriginX(), backSurface.GetOriginY());
	}

	/// <summary>
	/// Assigns an image. It can be null.
	/// </summary>
	/// <param name="image">The picture.</param>
	internal void AssignBackSurface(PixelBuffer image, bool dropFront)
	{
		// Passes on only image.Desaturate(9u), leaving the image given untouched. A null image
		// removes an existing back. A compatible image changes nothing, except that dropFront
		// still removes an existing front.
		dirtyRegion = new Rectangle(0, 0, 0, 0);

		if (image == null)
		{
			if (backSurface != null)
			{
				ApplyBackSurface(null, fillColor, dropFront);
			}

			return;
		}

		if (backSurface != null)
		{
			if (backSurface.IsCompatibleWith(image) == true)
			{
				if (dropFront == true)
				{
					if (frontSurface == null)
					{
						return;
					}

					ApplyFrontSurface(null, fillColor);
				}

				return;
			}

			ApplyBackSurface(image.Desaturate(9u), fillColor, dropFront);
			return;
		}

		ApplyBackSurface(image.Desaturate(9u), fillColor, dropFront);
	}

	internal void AssignBackSurfaceWithState(PixelBuffer image, uint aFillingColor, bool dropFront)
	{
		// Like AssignBackSurface, but with a fill colour. When the back stays, a different colour
		// is applied by recolouring the composite in place, and a false result from that call
		// throws. With neither an image nor a back, only fillColor is stored.
		bool changed = false;

		dirtyRegion = new Rectangle(0, 0, 0, 0);

		if (image == null)
		{
			if (backSurface != null)
			{
				ApplyBackSurface(null, aFillingColor, dropFront);
				return;
			}

			fillColor = aFillingColor;
			return;
		}

		if (backSurface != null)
		{
			if (backSurface.IsCompatibleWith(image) == true)
			{
				if (dropFront == true)
				{
					if (frontSurface != null)
					{
						ApplyFrontSurface(null, aFillingColor);
						return;
					}

					if (aFillingColor != fillColor)
					{
						if (composite == null)
						{
							EnsureComposite();
						}

						if (composite.TryInvokeWithIntsAndOutFlag(backSurface.GetOriginX(), backSurface.GetOriginY(), aFillingColor, ref changed) == false)
						{
							throw new InvalidStateException();
						}

						needsRepaint = changed || needsRepaint;

						if ((needsRepaint == true) && (updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
						{
							(host as IClickable).SetHitTarget(this, false);
						}
					}

					return;
				}

				if (aFillingColor != fillColor)
				{
					if (composite == null)
					{
						EnsureComposite();
					}

					if (composite.TryInvokeWithIntsAndOutFlag(backSurface.GetOriginX(), backSurface.GetOriginY(), aFillingColor, ref changed) == false)
					{
						throw new InvalidStateException();
					}

					needsRepaint = changed || needsRepaint;

					if ((needsRepaint == true) && (updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
					{
						(host as IClickable).SetHitTarget(this, false);
					}
				}

				return;
			}

			ApplyBackSurface(image.Desaturate(9u), aFillingColor, dropFront);
			return;
		}

		ApplyBackSurface(image.Desaturate(9u), aFillingColor, dropFront);
	}

	/// <summary>
	/// Sets an image. It can be null.
	/// </summary>
	/// <param name="image"></param>
	internal void ReplaceBackSurface(PixelBuffer image)
	{
		// Always drops the front; the image itself is passed on, so ApplyBackSurface either stores
		// it or disposes it.
		SetBackSurface(image, true);
	}

	internal void ReplaceBackSurfaceWithState(PixelBuffer image, uint aFillingColor)
	{
		ApplyBackSurface(image, aFillingColor, true);
	}

	internal void AssignBackSurfaceDefault(PixelBuffer image)
	{
		// Passes dropFront true; the caller keeps the image, since AssignBackSurface passes on
		// only its Desaturate(9u) result.
		AssignBackSurface(image, true);
	}

	internal void AssignBackSurfaceWithStateDefault(PixelBuffer image, uint aFillingColor)
	{
		AssignBackSurfaceWithState(image, aFillingColor, true);
	}

	internal void SetSurfaces(PixelBuffer front, PixelBuffer back)
	{
		SetSurfacesWithState(front, back, fillColor);
	}

	internal void SetSurfacesWithState(PixelBuffer front, PixelBuffer back, uint aFillingColor)
	{
		// Installs a front and a back of equal GetOriginX and GetOriginY and takes ownership of
		// both. Each is either stored, disposing the surface it replaces, or disposed when
		// IsCompatibleWith says it matches the current one. A front stored without a back throws.
		// The composite is then rebuilt; the rebuild is full when the fill colour changes or, with
		// no earlier back, when the new fill differs from baseColor.
		bool frontChanged = true;
		bool backChanged = true;
		int width = 0;
		int height = 0;

		if (front == null)
		{
			throw new InvalidArgumentException();
		}

		if (back == null)
		{
			throw new InvalidArgumentException();
		}

		if ((front.GetOriginX() != back.GetOriginX()) || (front.GetOriginY() != back.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}

		dirtyRegion = new Rectangle(0, 0, 0, 0);

		if (composite == null)
		{
			EnsureComposite();
		}

		// When both surfaces are new, the old back's size, clamped to the composite, goes to
		// RebuildComposite. A 200×150 back on a 100×100 composite gives 100 by 100, which
		// RebuildComposite treats as a size mismatch unless the new back is also 100×100.
		if (backSurface != null)
		{
			width = backSurface.GetOriginX();
			height = backSurface.GetOriginY();

			if (width > composite.GetOriginX())
				width = composite.GetOriginX();

			if (height > composite.GetOriginY())
				height = composite.GetOriginY();

			if (frontSurface != null)
			{
				if (frontSurface.IsCompatibleWith(front) == false)
				{
					frontSurface.Dispose();
					frontChanged = true;
					frontSurface = front;
				}
				else
				{
					frontChanged = false;
					front.Dispose();
				}
			}
			else
			{
				frontChanged = true;
				frontSurface = front;
			}

			if (backSurface.IsCompatibleWith(back) == false)
			{
				backSurface.Dispose();
				backChanged = true;
				backSurface = back;
			}
			else
			{
				backChanged = false;
				back.Dispose();
			}
		}
		else
		{
			if (frontSurface != null)
			{
				throw new InvalidStateException();
			}

			width = 0;
			height = 0;
			frontChanged = true;
			backChanged = true;
			frontSurface = front;
			backSurface = back;
		}

		// Done before RebuildComposite, which passes sourceOffset on to the composite.
		if ((int)backWidth != backSurface.GetOriginX())
		{
			backWidth = (uint)backSurface.GetOriginX();
			sourceOffset = (uint)(backSurface.GetOriginX() >> 1);
		}

		// With only one surface new, RebuildComposite takes the back's own size, not the clamped one.
		if ((frontChanged == false) || (backChanged == false))
		{
			width = backSurface.GetOriginX();
			height = backSurface.GetOriginY();
		}

		// Width 0 means there was no back before; in that case the redraw is full only when the
		// new fill differs from baseColor.
		if (width == 0)
		{
			fillColor = aFillingColor;

			if (baseColor != fillColor)
			{
				RebuildComposite(frontChanged, backChanged, true, 0, 0);
				return;
			}

			RebuildComposite(frontChanged, backChanged, false, 0, 0);
			return;
		}

		if (fillColor != aFillingColor)
		{
			fillColor = aFillingColor;
			RebuildComposite(frontChanged, backChanged, true, width, height);
			return;
		}

		RebuildComposite(frontChanged, backChanged, false, width, height);
	}

	internal void AssignSurfaces(PixelBuffer front, PixelBuffer back)
	{
		// Compares each argument with the stored surface through IsCompatibleWith and replaces
		// only what differs, passing Desaturate(9u) results so both arguments stay with the
		// caller. A new back alone keeps the front; a new front alone goes through
		// SetFrontSurface; anything else goes through SetSurfacesWithState. When both match,
		// nothing happens.
		if (front == null)
		{
			throw new InvalidArgumentException();
		}

		if (back == null)
		{
			throw new InvalidArgumentException();
		}

		if ((front.GetOriginX() != back.GetOriginX()) || (front.GetOriginY() != back.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}

		if ((frontSurface != null) && (backSurface != null))
		{
			if ((frontSurface.IsCompatibleWith(front) == true) && (backSurface.IsCompatibleWith(back) == true))
			{
				return;
			}

			if (frontSurface.IsCompatibleWith(front) == true)
			{
				SetBackSurface(back.Desaturate(9u), false);
				return;
			}

			if (backSurface.IsCompatibleWith(back) == true)
			{
				SetFrontSurface(front.Desaturate(9u));
				return;
			}

			SetSurfacesWithState(front.Desaturate(9u), back.Desaturate(9u), fillColor);
			return;
		}

		// A stored front with no back breaks the pairing that the other setters keep.
		if ((frontSurface != null) && (backSurface == null))
		{
			throw new InvalidStateException();
		}

		// With only a back stored, a matching back means that only the front is added.
		if ((frontSurface == null) && (backSurface != null))
		{
			if (backSurface.IsCompatibleWith(back) == true)
			{
				SetFrontSurface(front.Desaturate(9u));
				return;
			}

			SetSurfacesWithState(front.Desaturate(9u), back.Desaturate(9u), fillColor);
			return;
		}

		SetSurfacesWithState(front.Desaturate(9u), back.Desaturate(9u), fillColor);
	}

	internal void AssignSurfacesWithState(PixelBuffer front, PixelBuffer back, uint aFillingColor)
	{
		// Makes the same choices as AssignSurfaces while carrying aFillingColor through; when both
		// surfaces match, only a colour change is applied, by recolouring the composite in place.
		bool changed = false;

		if (front == null)
		{
			throw new InvalidArgumentException();
		}

		if (back == null)
		{
			throw new InvalidArgumentException();
		}

		if ((front.GetOriginX() != back.GetOriginX()) || (front.GetOriginY() != back.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}

		if ((frontSurface != null) && (backSurface != null))
		{
			if ((frontSurface.IsCompatibleWith(front) == true) && (backSurface.IsCompatibleWith(back) == true))
			{
				if (aFillingColor != fillColor)
				{
					if (composite == null)
					{
						EnsureComposite();
					}

					if (composite.TryInvokeWithIntsAndOutFlag(backSurface.GetOriginX(), backSurface.GetOriginY(), aFillingColor, ref changed) == false)
					{
						throw new InvalidStateException();
					}

					needsRepaint = changed || needsRepaint;

					if ((needsRepaint == true) && (updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
					{
						(host as IClickable).SetHitTarget(this, false);
					}
				}

				return;
			}

			if (frontSurface.IsCompatibleWith(front) == true)
			{
				ApplyBackSurface(back.Desaturate(9u), aFillingColor, false);
				return;
			}

			if (backSurface.IsCompatibleWith(back) == true)
			{
				ApplyFrontSurface(front.Desaturate(9u), aFillingColor);
				return;
			}

			SetSurfacesWithState(front.Desaturate(9u), back.Desaturate(9u), aFillingColor);
			return;
		}

		if ((frontSurface != null) && (backSurface == null))
		{
			throw new InvalidStateException();
		}

		if ((frontSurface == null) && (backSurface != null))
		{
			if (backSurface.IsCompatibleWith(back) == true)
			{
				ApplyFrontSurface(front.Desaturate(9u), aFillingColor);
				return;
			}

			SetSurfacesWithState(front.Desaturate(9u), back.Desaturate(9u), aFillingColor);
			return;
		}

		SetSurfacesWithState(front.Desaturate(9u), back.Desaturate(9u), aFillingColor);
	}

	/// <summary>
	/// Updates a part of the image, or the entire it.
	/// </summary>
	/// <param name="aR"></param>
	internal void SetDirtyRegion(Rectangle aR)
	{
		// Moves the marked region of the composite from the old dirtyRegion to aR, calling
		// TryInvokeFiveIntsRefBool once for the old region and once for the new one. aR is in
		// back-surface coordinates and is shifted by half the size difference between composite
		// and back: a 120-wide composite over a 100-wide back gives an x offset of 10, and an
		// 80-wide one gives -10. A rectangle equal to the current one changes nothing.
		int anOffsetX = 0;
		int anOffsetY = 0;
		bool timetoreplytocanvas = false;

		// A non-empty rectangle must lie inside the back: for a 100×50 back, (90,0,10,10) passes
		// and (90,0,11,10) throws.
		if ((aR.Width > 0) && (aR.Height > 0))
		{
			if (backSurface == null)
			{
				throw new InvalidArgumentException();
			}

			if ((aR.X < 0) || (aR.X >= backSurface.GetOriginX()))
			{
				throw new InvalidArgumentException();
			}

			if ((aR.Y < 0) || (aR.Y >= backSurface.GetOriginY()))
			{
				throw new InvalidArgumentException();
			}

			if ((aR.X + aR.Width) > backSurface.GetOriginX())
			{
				throw new InvalidArgumentException();
			}

			if ((aR.Y + aR.Height) > backSurface.GetOriginY())
			{
				throw new InvalidArgumentException();
			}
		}
		else
		{
			// Among rectangles that are not positive in both directions, only 0×0 is accepted; one
			// zero side or any negative size throws. A 0×0 rectangle clears the current region,
			// and returns early when there is no region or no back.
			if ((aR.Width == 0) && (aR.Height != 0))
			{
				throw new InvalidArgumentException();
			}

			if ((aR.Width != 0) && (aR.Height == 0))
			{
				throw new InvalidArgumentException();
			}

			if ((aR.Width == 0) && (aR.Height == 0))
			{
				if (dirtyRegion.Width == 0)
				{
					return;
				}

				if (backSurface == null)
				{
					return;
				}
			}
			else
			{
				throw new InvalidStateException();
			}
		}

		if (dirtyRegion.Equals(aR) == false)
		{
			if (composite.GetOriginX() > backSurface.GetOriginX())
			{
				// The shift right by one halves the difference and rounds down odd values: 120
				// against 101 gives 9.
				anOffsetX = ((composite.GetOriginX() - backSurface.GetOriginX()) >> 1);
			}
			else
			{
				anOffsetX = - ((backSurface.GetOriginX() - composite.GetOriginX()) >> 1);
			}

			if (composite.GetOriginY() > backSurface.GetOriginY())
			{
				anOffsetY = ((composite.GetOriginY() - backSurface.GetOriginY()) >> 1);
			}
			else
			{
				anOffsetY = - ((backSurface.GetOriginY() - composite.GetOriginY()) >> 1);
			}

			if (dirtyRegion.Width > 0)
			{
				if (composite.TryInvokeFiveIntsRefBool(dirtyRegion.X + anOffsetX, dirtyRegion.Y + anOffsetY, dirtyRegion.Width, dirtyRegion.Height, 1, ref timetoreplytocanvas) == false)
				{
					throw new InvalidStateException();
				}

				needsRepaint = timetoreplytocanvas || needsRepaint;
			}

			if (aR.Width > 0)
			{
				if (composite.TryInvokeFiveIntsRefBool(aR.X + anOffsetX, aR.Y + anOffsetY, aR.Width, aR.Height, 1, ref timetoreplytocanvas) == false)
				{
					throw new InvalidStateException();
				}

				needsRepaint = timetoreplytocanvas || needsRepaint;
			}

			dirtyRegion = aR;

			if ((needsRepaint == true) && (updateDepth == 0) && (pressed == true) && (IsActive() == true) && (constructing == false))
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	/// <summary>
	/// Updates the whole image.
	/// </summary>
	internal void InvalidateAll()
	{
		// Without a back there is nothing to mark; when the whole back is already the region,
		// SetDirtyRegion changes nothing.
		if (backSurface == null)
			return;

		SetDirtyRegion(new Rectangle(0, 0, backSurface.GetOriginX(), backSurface.GetOriginY()));
	}

	/// <summary>
	/// Determines if the image is not null.
	/// </summary>
	/// <returns>Returns true if the image is not null.</returns>
	internal bool HasBackSurface()
	{
		if (backSurface != null)
		{
			return true;
		}

		return false;
	}

	// Show and Arrange bracket a batch of changes; the host is notified once the depth drops to 0.
	public void Show()
	{
		// Each Show needs a matching Arrange; GetKind reports this depth.
		updateDepth ++;
	}

	public void Arrange()
	{
		// Throws when called more often than Show. At depth 0 with a repaint pending, it first
		// brings the composite to the widget size through EnsureComposite and returns without the
		// host call below; the resize paths of EnsureComposite notify the host themselves.
		updateDepth --;

		if (updateDepth < 0)
		{
			throw new InvalidStateException();
		}

		if ((updateDepth == 0) && (needsRepaint == true) && (constructing == false))
		{
			if ((composite == null) || (composite.GetOriginX() != Width()) || (composite.GetOriginY() != Height()))
			{
				EnsureComposite();
				return;
			}

			if ((pressed == true) && (IsActive() == true))
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void SetParent(IControlElement AItemOwner)
	{
		throw new InvalidStateException();
	}

	public void SetBackColor(Color BackColor_V1)
	{
	}

	public int GetKind()
	{
		// Returns the Show/Arrange depth, which is 0 when no batch is open.
		return updateDepth;
	}

	public bool IsLocked()
	{
		// Returns true only when the widget sits at location (0,0); it does not read lockDepth,
		// which GetLayer returns.
		Point P1 = Location();

		if (P1.X == 0)
		{
			if (Location().Y == 0)
			{
				return true;
			}
		}

		return false;
	}

	public bool IsReadOnly()
	{
		// Same test as IsLocked: true only at location (0,0).
		Point P1 = Location();

		if (P1.X == 0)
		{
			if (Location().Y == 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Increases the lock depth.
	/// </summary>
	public void Update()
	{
		// Only the outermost call saves the cursor and shows the wait cursor, so nested calls keep
		// the first saved cursor.
		lockDepth ++;

		if (lockDepth == 1)
		{
			savedCursor = currentCursor;
			currentCursor = AppEnvironment.WaitCursor;
		}
	}

	/// <summary>
	/// Decrease the lock depth.
	/// </summary>
	public void Repaint()
	{
		// Reaching 0 restores the saved cursor, including one stored by SetCursor during the lock;
		// a call without a matching Update throws.
		lockDepth --;

		if (lockDepth < 0)
		{
			throw new InvalidStateException();
		}

		if (lockDepth == 0)
		{
			currentCursor = savedCursor;
		}
	}

	public Cursor GetCursor()
	{
		// While the wait cursor is shown, the cursor to be restored is reported instead.
		if (currentCursor == AppEnvironment.WaitCursor)
		{
			return savedCursor;
		}

		return currentCursor;
	}

	public void SetCursor(Cursor aCursor)
	{
		// Null and the wait cursor are rejected, so only Update can switch to the wait cursor.
		if (aCursor == null)
		{
			throw new InvalidArgumentException();
		}

		if (aCursor == AppEnvironment.WaitCursor)
		{
			throw new InvalidArgumentException();
		}

		// While locked, the cursor is kept for the moment the lock ends.

		if (currentCursor == AppEnvironment.WaitCursor)
		{
			savedCursor = aCursor;
			return;
		}

		currentCursor = aCursor;
	}

	/// <summary>
	/// Gets the lock depth.
	/// </summary>
	/// <returns>Returns the lock depth.</returns>
	public int GetLayer()
	{
		return lockDepth;
	}

	/// <summary>
	/// Handlers receive the widget that fired them; the parameterless actions are the alternative
	/// used by the templated factories, and each slot holds at most one of the two kinds.
	/// </summary>
	public delegate void ActivateHandler(Widget3 sender);

	public delegate void ActivateAction();

	public delegate void SecondaryHandler(Widget3 sender);

	public delegate void SecondaryAction();
}
