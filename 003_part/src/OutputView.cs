/// <summary>
/// Displays a canvas composed from up to two pixel buffers, a primary and a secondary, and passes
/// pointer hits to the click or change handlers it was created with. The frame setters take or
/// replace the buffers and fit each one to the view size as a scaled buffer, reusing a spare buffer
/// or the buffer itself when the sizes already match. They then call ApplyMode, which composites
/// directly in mode 0 or, for modes 1 to 3, computes a layout and hands it to ApplyScaledMode. Each
/// content change sets dirty and asks the host for a repaint through SetHitTarget, unless Show has
/// raised suspendCount, the view is disabled, the host is inactive or construction is still
/// running. Constructed views are recorded in a static registry guarded by a spin lock.
/// </summary>
internal sealed class OutputView : ControlBase, IPointerTarget, IControlElement
{
	/// <summary>
	/// Mode values accepted by SetMode run from 0 to 3, and anything above 3 throws
	/// InvalidStateException. ModeZero and ModeNone share the value 0.
	/// </summary>
	public const uint ModeZero = 0u;

	public const uint ModeNone = 0u;

	public const uint ModeOne = 1u;

	public const uint ModeTwo = 2u;

	public const uint ModeThree = 3u;

	/// <summary>
	/// Both size constants equal the literal 25 that ApplyScaledMode passes to its layout helpers,
	/// once in modes 1 and 2 and twice in mode 3.
	/// </summary>
	public const uint DefaultSize = 25u;

	public const uint DefaultSizeLimit = 25u;

	/// <summary>
	/// Set by CollapsiblePanel.FindOwningPanel on the first routed hit. While it stays null, IsHit
	/// repeats the lookup.
	/// </summary>
	private CollapsiblePanel owningPanel;

	/// <summary>
	/// When true, IsHit looks up the owning panel and calls CollapsiblePanel.RouteActivation before
	/// it runs the click handler.
	/// </summary>
	private bool routeActivation = true;

	/// <summary>
	/// Line layout values from the mode 1 or mode 3 calculation in ApplyScaledMode. They are kept
	/// so that a group-only change can redraw through TryDrawLine without computing the layout
	/// again. In mode 0 they are all zero.
	/// </summary>
	private int lineFirst;

	private int lineThird;

	private int lineSecond;

	/// <summary>
	/// Frame layout values from the mode 2 or mode 3 calculation. When lineMode is false they are
	/// used the same way, with TryDrawFrame.
	/// </summary>
	private int frameFirst;

	private int frameThird;

	private int frameSecond;

	/// <summary>
	/// The current clip in secondary pixels, where a zero width means no clip. SetClipRect returns
	/// early when a request equals this value, so code that reapplies a clip clears this field
	/// first.
	/// </summary>
	private System.Drawing.Rectangle clipArea = default(System.Drawing.Rectangle);

	/// <summary>
	/// clipArea mapped by PixelBuffer.TryRasterize into scaledSecondary coordinates. This is the
	/// region that is actually handed to the canvas.
	/// </summary>
	private System.Drawing.Rectangle scaledClipArea = default(System.Drawing.Rectangle);

	/// <summary>
	/// True when the last scaled composite produced line values rather than frame values. It
	/// decides between TryDrawLine and TryDrawFrame for group-only redraws in modes 1 to 3.
	/// </summary>
	private bool lineMode = true;

	/// <summary>
	/// While no primary exists, SetMode only stores the new mode here. Once frames exist, ApplyMode
	/// and ApplyScaledMode write it themselves.
	/// </summary>
	private uint mode;

	/// <summary>
	/// The secondary width that scrollOffset refers to. When a new secondary of a different width
	/// is installed, the offset is recentred and this value updated. Paths that do not expect a
	/// width change throw InvalidStateException if it differs.
	/// </summary>
	private uint scrollBase;

	/// <summary>
	/// Scroll position in secondary pixels, always kept below the secondary width.
	/// </summary>
	private uint scrollOffset;

	/// <summary>
	/// scrollOffset rescaled to the width of scaledSecondary and clamped to its last column. For
	/// example, 320 out of 640 becomes 100 on a fitted width of 200.
	/// </summary>
	private uint scaledScrollOffset;

	/// <summary>
	/// Set whenever the canvas or the geometry changes, and cleared by PaintCore. Arrange acts only
	/// when a change is still pending.
	/// </summary>
	private bool dirty;

	/// <summary>
	/// Border thickness used by TryInvokeFourIntsUintRefBool when the canvas is refilled without a
	/// fitted pair. Zero draws no border, and the constructor rejects negative values.
	/// </summary>
	private int borderWidth;

	/// <summary>
	/// ARGB value of the border colour. It is Silver unless a Create overload supplies another
	/// colour.
	/// </summary>
	private uint borderColor = (uint)System.Drawing.Color.Silver.ToArgb();

	/// <summary>
	/// Lets IsHit and IsOver run handlers even while Update has raised busyCount above zero.
	/// </summary>
	private bool repeatClickAllowed;

	/// <summary>
	/// Nesting depth of Update and Repaint. While it is above zero, the wait cursor is current and
	/// handlers fire only if repeatClickAllowed is set.
	/// </summary>
	private int busyCount;

	/// <summary>
	/// True selects exact sizing in the fitting and layout calls. The constructor stores the
	/// inverse of the approximate argument here.
	/// </summary>
	private bool exactFit = true;

	/// <summary>
	/// The cursor restored when busyCount returns to zero. SetCursor calls made while busy are
	/// stored here.
	/// </summary>
	private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;

	private System.Windows.Forms.Cursor cursor = System.Windows.Forms.Cursors.Default;

	/// <summary>
	/// Of each pair, the item click and plain click handlers or the item change and resize
	/// handlers, the constructor lets at most one be set.
	/// </summary>
	private OutputView.ItemClickHandler itemClickHandler;

	private OutputView.PlainClickHandler plainClickHandler;

	private OutputView.ItemChangeHandler itemChangeHandler;

	private OutputView.ResizeHandler resizeHandler;

	/// <summary>
	/// True until the constructor has registered the view. While true it suppresses every repaint
	/// request and stops Arrange from creating the canvas.
	/// </summary>
	private bool constructing = true;

	private bool pressed = true;

	/// <summary>
	/// The view's width and height. The constructor sets 1 by 1 before calling SetSize, so
	/// SetSize's change check passes for any other requested size.
	/// </summary>
	private System.Drawing.Size viewSize = default(System.Drawing.Size);

	/// <summary>
	/// primary is the buffer as supplied, and scaledPrimary is that buffer fitted to the view,
	/// which may be the same object when no resize is needed. sparePrimary holds a former fitted
	/// buffer that StampMasked can render into instead of Contrast allocating a new one.
	/// </summary>
	private PixelBuffer primary;

	private PixelBuffer scaledPrimary;

	private PixelBuffer sparePrimary;

	/// <summary>
	/// The secondary buffer and its fitted and spare companions, handled in the same way as the
	/// primary ones. The secondary is the buffer that can be shown alone.
	/// </summary>
	private PixelBuffer secondary;

	private PixelBuffer scaledSecondary;

	private PixelBuffer spareSecondary;

	/// <summary>
	/// The composition target that PaintCore copies to the screen. EnsureCanvas creates it lazily
	/// at the view size with baseGroup.
	/// </summary>
	private PooledBitmap canvas;

	/// <summary>
	/// group is passed to the canvas with each composite. baseGroup is used when the canvas is
	/// created, when the secondary is removed, and to decide when the border is drawn.
	/// </summary>
	private uint group;

	private uint baseGroup;

	/// <summary>
	/// The parent control. The constructor casts the IControlElement host to Control, and repaint
	/// requests go to it cast as IClickable.
	/// </summary>
	private System.Windows.Forms.Control host;

	/// <summary>
	/// The visibility flag that SetVisible drives through BeginDrag and EndDrag. Hits run handlers
	/// only while it is true.
	/// </summary>
	private bool dragging = true;

	/// <summary>
	/// Nesting count raised by Show and lowered by Arrange. While it is above zero, drawing and
	/// repaint requests are held.
	/// </summary>
	private int suspendCount;

	private System.Drawing.Point viewLocation = default(System.Drawing.Point);

	private string label = string.Empty;

	/// <summary>
	/// Shared by all instances. Register fills the slots while holding the lock.
	/// </summary>
	private static CriticalLock registryLock;

	private static OutputView[] registry;

	static OutputView()
	{
		// The registry starts with 1024 empty slots, and Register grows it by 1024 whenever every
		// slot is taken.
		registryLock = new CriticalLock();
		registry = new OutputView[1024];
		for (int i = 0; i < registry.Length; i++)
		{
			registry[i] = null;
		}
	}

	/// <summary>
	/// These overloads fill the omitted arguments with defaults: visible, enabled, an empty label,
	/// no border, a Silver border colour, approximate sizing and activation routing.
	/// </summary>
	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size)
	{
		return Create(host, group, baseGroup, location, size, (ItemClickHandler)null, (ItemChangeHandler)null, true, true, string.Empty, 0, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, ItemClickHandler onItemClick, ItemChangeHandler onItemChange)
	{
		return Create(host, group, baseGroup, location, size, onItemClick, onItemChange, true, true, string.Empty, 0, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, ItemClickHandler onItemClick, ItemChangeHandler onItemChange, bool visible)
	{
		return Create(host, group, baseGroup, location, size, onItemClick, onItemChange, visible, true, string.Empty, 0, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, ItemClickHandler onItemClick, ItemChangeHandler onItemChange, bool visible, bool enabled)
	{
		return Create(host, group, baseGroup, location, size, onItemClick, onItemChange, visible, enabled, string.Empty, 0, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, ItemClickHandler onItemClick, ItemChangeHandler onItemChange, bool visible, bool enabled, string label)
	{
		return Create(host, group, baseGroup, location, size, onItemClick, onItemChange, visible, enabled, label, 0, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, ItemClickHandler onItemClick, ItemChangeHandler onItemChange, bool visible, bool enabled, string label, int borderWidth)
	{
		return Create(host, group, baseGroup, location, size, onItemClick, onItemChange, visible, enabled, label, borderWidth, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, ItemClickHandler onItemClick, ItemChangeHandler onItemChange, bool visible, bool enabled, string label, int borderWidth, System.Drawing.Color borderColor)
	{
		return Create(host, group, baseGroup, location, size, onItemClick, onItemChange, visible, enabled, label, borderWidth, borderColor, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, ItemClickHandler onItemClick, ItemChangeHandler onItemChange, bool visible, bool enabled, string label, int borderWidth, System.Drawing.Color borderColor, bool approximate)
	{
		return Create(host, group, baseGroup, location, size, onItemClick, onItemChange, visible, enabled, label, borderWidth, borderColor, approximate, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, ItemClickHandler onItemClick, ItemChangeHandler onItemChange, bool visible, bool enabled, string label, int borderWidth, System.Drawing.Color borderColor, bool approximate, bool routeActivation)
	{
		OutputView result = null;
		// A null host throws before anything is built. After construction, the host receives the
		// new view through SetParent.
		if (host == null)
		{
			throw new InvalidArgumentException();
		}
		// This family passes null for the plain click and resize handlers, so the constructor's
		// exclusivity checks cannot fail here.
		result = new OutputView(host, group, baseGroup, location, size, onItemClick, onItemChange, null, null, visible, enabled, label, borderWidth, borderColor, approximate, routeActivation);
		host.SetParent(result);
		return result;
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, PlainClickHandler onPlainClick, ResizeHandler onResize)
	{
		// The plain-handler overloads use the same defaults as the item-handler ones.
		return Create(host, group, baseGroup, location, size, onPlainClick, onResize, true, true, string.Empty, 0, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, PlainClickHandler onPlainClick, ResizeHandler onResize, bool visible)
	{
		return Create(host, group, baseGroup, location, size, onPlainClick, onResize, visible, true, string.Empty, 0, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, PlainClickHandler onPlainClick, ResizeHandler onResize, bool visible, bool enabled)
	{
		return Create(host, group, baseGroup, location, size, onPlainClick, onResize, visible, enabled, string.Empty, 0, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, PlainClickHandler onPlainClick, ResizeHandler onResize, bool visible, bool enabled, string label)
	{
		return Create(host, group, baseGroup, location, size, onPlainClick, onResize, visible, enabled, label, 0, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, PlainClickHandler onPlainClick, ResizeHandler onResize, bool visible, bool enabled, string label, int borderWidth)
	{
		return Create(host, group, baseGroup, location, size, onPlainClick, onResize, visible, enabled, label, borderWidth, System.Drawing.Color.Silver, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, PlainClickHandler onPlainClick, ResizeHandler onResize, bool visible, bool enabled, string label, int borderWidth, System.Drawing.Color borderColor)
	{
		return Create(host, group, baseGroup, location, size, onPlainClick, onResize, visible, enabled, label, borderWidth, borderColor, true, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, PlainClickHandler onPlainClick, ResizeHandler onResize, bool visible, bool enabled, string label, int borderWidth, System.Drawing.Color borderColor, bool approximate)
	{
		return Create(host, group, baseGroup, location, size, onPlainClick, onResize, visible, enabled, label, borderWidth, borderColor, approximate, true);
	}

	internal static OutputView Create(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, PlainClickHandler onPlainClick, ResizeHandler onResize, bool visible, bool enabled, string label, int borderWidth, System.Drawing.Color borderColor, bool approximate, bool routeActivation)
	{
		OutputView result = null;
		if (host == null)
		{
			throw new InvalidArgumentException();
		}
		// The mirror of the item-handler form, with the two pairs of handler slots swapped.
		result = new OutputView(host, group, baseGroup, location, size, null, null, onPlainClick, onResize, visible, enabled, label, borderWidth, borderColor, approximate, routeActivation);
		host.SetParent(result);
		return result;
	}

	private OutputView(IControlElement host, uint group, uint baseGroup, System.Drawing.Point location, System.Drawing.Size size, ItemClickHandler onItemClick, ItemChangeHandler onItemChange, PlainClickHandler onPlainClick, ResizeHandler onResize, bool visible, bool enabled, string label, int borderWidth, System.Drawing.Color borderColor, bool approximate, bool routeActivation)
	{
		// At most one handler of each pair may be supplied. IsHit and IsOver try the item handlers
		// first, so a second handler would be ignored.
		if (onItemClick != null && onPlainClick != null)
		{
			throw new InvalidArgumentException();
		}
		if (onItemChange != null && onResize != null)
		{
			throw new InvalidArgumentException();
		}
		if (borderWidth < 0)
		{
			throw new InvalidArgumentException();
		}
		// Show raises suspendCount so the setters below only record state. The Arrange call near
		// the end lowers it again, and because constructing is still true, Arrange neither creates
		// the canvas nor requests a repaint.
		Show();
		exactFit = !approximate;
		this.routeActivation = routeActivation;
		this.borderWidth = borderWidth;
		this.borderColor = (uint)borderColor.ToArgb();
		itemClickHandler = onItemClick;
		plainClickHandler = onPlainClick;
		itemChangeHandler = onItemChange;
		resizeHandler = onResize;
		this.host = (System.Windows.Forms.Control)host;
		this.group = group;
		this.baseGroup = baseGroup;
		viewSize = new System.Drawing.Size(1, 1);
		SetLocation(location);
		SetSize(size);
		SetVisible(visible);
		SetEnabled(enabled);
		this.label = label;
		Arrange();
		// Registration comes before constructing is cleared, so repaint requests can only come
		// from calls made after Create returns.
		Register(this);
		constructing = false;
	}

	private static void Register(OutputView view)
	{
		// token stays 0 until TryEnter succeeds. The catch checks it to decide whether the lock
		// must be released.
		int token = 0;
		OutputView[] oldRegistry = null;
		if (view == null)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			// Spins until the lock is obtained, with no timeout.
			do
			{
				registryLock.TryEnter(ref token);
			}
			while (token == 0);
			// A view already in the registry throws InvalidStateException. The catch below absorbs
			// it after releasing the lock, so a repeat registration returns without adding a
			// second entry.
			for (int i = 0; i < registry.Length; i++)
			{
				if (registry[i] == view)
				{
					throw new InvalidStateException();
				}
			}
			// The first free slot is used, and the lock is released before the early return.
			for (int j = 0; j < registry.Length; j++)
			{
				if (registry[j] == null)
				{
					registry[j] = view;
					registryLock.Exit(token);
					return;
				}
			}
			// When every slot is taken, the array grows by 1024, entries move across, and the view
			// goes right after the old ones. With 1024 views registered, the new array has 2048
			// slots and the view lands in slot 1024.
			oldRegistry = registry;
			registry = new OutputView[oldRegistry.Length + 1024];
			for (int k = 0; k < oldRegistry.Length; k++)
			{
				registry[k] = oldRegistry[k];
				oldRegistry[k] = null;
			}
			registry[oldRegistry.Length] = view;
			for (int l = oldRegistry.Length + 1; l < registry.Length; l++)
			{
				registry[l] = null;
			}
			oldRegistry = null;
			registryLock.Exit(token);
		}
		catch (System.Exception)
		{
			// Every exception raised under the lock ends here, and Register then returns normally.
			if (token != 0)
			{
				registryLock.Exit(token);
			}
		}
	}

	public void SetRepeatClickAllowed(bool enable)
	{
		repeatClickAllowed = enable;
	}

	internal PixelBuffer GetPrimaryFrame()
	{
		// Returns the result of Desaturate(9u) on the primary rather than the stored buffer, or
		// null when there is no primary. GetSecondaryFrame does the same for the secondary.
		if (primary == null)
		{
			return null;
		}
		return primary.Desaturate(9u);
	}

	internal PixelBuffer GetSecondaryFrame()
	{
		if (secondary == null)
		{
			return null;
		}
		return secondary.Desaturate(9u);
	}

	internal void SetMode(uint newMode)
	{
		uint oldMode = 0u;
		// Values above 3 are rejected before any state changes.
		if (newMode > 3u)
		{
			throw new InvalidStateException();
		}
		// Mode 0 needs primary and secondary buffers of equal size, so the switch is refused while
		// a stored pair differs.
		if (newMode == 0u && primary != null && (primary.GetOriginX() != secondary.GetOriginX() || primary.GetOriginY() != secondary.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}
		if (newMode != mode)
		{
			oldMode = mode;
			// With frames present, ApplyMode performs the switch and stores the mode. Without a
			// primary, only the value is stored, and it takes effect when frames arrive.
			if (primary != null)
			{
				ApplyMode(false, false, oldMode, newMode, false);
				return;
			}
			mode = newMode;
		}
	}

	/// <summary>
	/// Recomposes the canvas after a frame or mode change. primaryChanged and secondaryChanged say
	/// which buffer was replaced, and force demands a full composite. Mode 0 is handled here; other
	/// modes go to ApplyScaledMode, and force is passed on as oldMode 0 so that its mode comparison
	/// triggers a full composite.
	/// </summary>
	private void ApplyMode(bool primaryChanged, bool secondaryChanged, uint oldMode, uint newMode, bool force)
	{
		int oldWidth = 0;
		int oldHeight = 0;
		int primaryWidth = 0;
		int primaryHeight = 0;
		int secondaryWidth = 0;
		int secondaryHeight = 0;
		bool unchanged = false;
		uint previousMode = 0u;
		System.Drawing.Rectangle area = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (primary == null)
		{
			throw new InvalidArgumentException();
		}
		if (secondary == null)
		{
			throw new InvalidArgumentException();
		}
		// The canvas is created at the view size if it is null, because every composite below
		// draws into it.
		if (canvas == null)
		{
			EnsureCanvas();
		}
		if (oldMode > 3u)
		{
			throw new InvalidStateException();
		}
		if (newMode > 3u)
		{
			throw new InvalidStateException();
		}
		if (newMode == 0u && (primary.GetOriginX() != secondary.GetOriginX() || primary.GetOriginY() != secondary.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}
		if (newMode == 0u)
		{
			// Mode 0 uses no layout values, so all stored line and frame values are zeroed.
			lineFirst = (frameFirst = (lineSecond = (frameSecond = (lineThird = (frameThird = 0)))));
			// previousMode records the mode on entry, so the clip step below can tell a real
			// switch from a repeat. A switch also forces a full composite.
			previousMode = mode;
			if (newMode != mode)
			{
				force = true;
				mode = newMode;
			}
			// An existing fitted primary is kept only while its size still equals the size fitted
			// to the view. Its dimensions go into oldWidth and oldHeight for the partial
			// composite.
			if (scaledPrimary != null)
			{
				oldWidth = scaledPrimary.GetOriginX();
				oldHeight = scaledPrimary.GetOriginY();
				// A new primary always releases the old fitted buffer, even at an unchanged size,
				// because that buffer holds the previous primary's pixels. unchanged records
				// whether the size matched.
				if (primaryChanged)
				{
					if (!primary.TryDispatchIntRefPair(Width(), Height(), ref primaryWidth, ref primaryHeight, exactFit))
					{
						throw new InvalidStateException();
					}
					if (scaledPrimary.GetOriginX() == primaryWidth && scaledPrimary.GetOriginY() == primaryHeight)
					{
						unchanged = true;
					}
					else
					{
						unchanged = false;
					}
					// A fitted buffer that is the primary object itself is simply dropped. Any
					// other fitted buffer becomes the spare, for reuse.
					if (scaledPrimary == primary)
					{
						scaledPrimary = null;
					}
					else
					{
						sparePrimary = scaledPrimary;
						scaledPrimary = null;
					}
				}
				else
				{
					if (!primary.TryDispatchIntRefPair(Width(), Height(), ref primaryWidth, ref primaryHeight, exactFit))
					{
						throw new InvalidStateException();
					}
					if (scaledPrimary.GetOriginX() != primaryWidth || scaledPrimary.GetOriginY() != primaryHeight)
					{
						if (scaledPrimary == primary)
						{
							scaledPrimary = null;
						}
						else
						{
							sparePrimary = scaledPrimary;
							scaledPrimary = null;
						}
						unchanged = false;
					}
					else
					{
						unchanged = true;
					}
				}
			}
			else
			{
				// With no fitted primary there is nothing to keep, so the composite cannot be a
				// partial one.
				oldWidth = (oldHeight = 0);
				unchanged = false;
				if (!primary.TryDispatchIntRefPair(Width(), Height(), ref primaryWidth, ref primaryHeight, exactFit))
				{
					throw new InvalidStateException();
				}
			}
			// Rebuilds the fitted primary in one of three ways: the primary itself when the fitted
			// size equals its own, StampMasked into the spare when there is one, or a new buffer
			// from Contrast. A 640 by 480 primary fitted to 640 by 480 makes no new buffer.
			if (scaledPrimary == null)
			{
				if (primaryWidth == primary.GetOriginX() && primaryHeight == primary.GetOriginY())
				{
					scaledPrimary = primary;
				}
				else if (sparePrimary != null)
				{
					scaledPrimary = sparePrimary;
					sparePrimary = null;
					if (!primary.StampMasked(9u, scaledPrimary as PooledBitmap, primaryWidth, primaryHeight))
					{
						throw new InvalidStateException();
					}
				}
				else
				{
					scaledPrimary = primary.Contrast(9u, primaryWidth, primaryHeight);
					if (scaledPrimary == null)
					{
						throw new InvalidStateException();
					}
				}
			}
			else
			{
				unchanged = true;
			}
			// The secondary is fitted in the same way. When a fitted secondary exists, its size
			// overwrites oldWidth and oldHeight, so the partial composite receives the previous
			// secondary size.
			if (scaledSecondary != null)
			{
				oldWidth = scaledSecondary.GetOriginX();
				oldHeight = scaledSecondary.GetOriginY();
				if (secondaryChanged)
				{
					if (!secondary.TryDispatchIntRefPair(Width(), Height(), ref secondaryWidth, ref secondaryHeight, exactFit))
					{
						throw new InvalidStateException();
					}
					if (scaledSecondary.GetOriginX() == secondaryWidth && scaledSecondary.GetOriginY() == secondaryHeight)
					{
						unchanged = true;
					}
					if (scaledSecondary == secondary)
					{
						scaledSecondary = null;
					}
					else
					{
						spareSecondary = scaledSecondary;
						scaledSecondary = null;
					}
				}
				else
				{
					if (!secondary.TryDispatchIntRefPair(Width(), Height(), ref secondaryWidth, ref secondaryHeight, exactFit))
					{
						throw new InvalidStateException();
					}
					if (scaledSecondary.GetOriginX() != secondaryWidth || scaledSecondary.GetOriginY() != secondaryHeight)
					{
						if (scaledSecondary == secondary)
						{
							scaledSecondary = null;
						}
						else
						{
							spareSecondary = scaledSecondary;
							scaledSecondary = null;
						}
					}
					else
					{
						unchanged = true;
					}
				}
			}
			else if (!secondary.TryDispatchIntRefPair(Width(), Height(), ref secondaryWidth, ref secondaryHeight, exactFit))
			{
				throw new InvalidStateException();
			}
			if (scaledSecondary == null)
			{
				if (secondaryWidth == secondary.GetOriginX() && secondaryHeight == secondary.GetOriginY())
				{
					scaledSecondary = secondary;
				}
				else if (spareSecondary != null)
				{
					scaledSecondary = spareSecondary;
					spareSecondary = null;
					if (!secondary.StampMasked(9u, scaledSecondary as PooledBitmap, secondaryWidth, secondaryHeight))
					{
						throw new InvalidStateException();
					}
				}
				else
				{
					scaledSecondary = secondary.Contrast(9u, secondaryWidth, secondaryHeight);
					if (scaledSecondary == null)
					{
						throw new InvalidStateException();
					}
				}
			}
			else
			{
				unchanged = true;
			}
			// A new secondary of another width recentres the scroll position; for example, a
			// 640-pixel secondary gets scrollOffset 320. Without a new secondary, the width must
			// still equal scrollBase.
			if (secondaryChanged)
			{
				if ((int)scrollBase != secondary.GetOriginX())
				{
					scrollBase = (uint)secondary.GetOriginX();
					scrollOffset = (uint)(secondary.GetOriginX() >> 1);
				}
			}
			else if ((int)scrollBase != secondary.GetOriginX())
			{
				throw new InvalidStateException();
			}
			// Rescales the offset to the fitted secondary. The product is computed in long so the
			// multiplication cannot overflow, and the result is clamped to the last column: offset
			// 320 of 640 on a fitted width of 200 gives 100.
			if (secondary == scaledSecondary)
			{
				scaledScrollOffset = scrollOffset;
			}
			else if (scrollOffset == 0u)
			{
				scaledScrollOffset = 0u;
			}
			else
			{
				scaledScrollOffset = (uint)((long)scrollOffset * scaledSecondary.GetOriginX() / secondary.GetOriginX());
				if (scaledScrollOffset >= scaledSecondary.GetOriginX())
				{
					scaledScrollOffset = (uint)(scaledSecondary.GetOriginX() - 1);
				}
			}
			// A full composite follows a non-zero old mode, a forced call or a size change.
			// Otherwise only the shorter path at the end of this branch runs.
			if (oldMode != 0u || !unchanged || force)
			{
				// Coming from another mode, or when forced, the pair is drawn with the flag-taking
				// call. A size change alone uses the variant that is given the previous
				// dimensions.
				if (oldMode != 0u || force)
				{
					canvas.TryInvokeObjectPairFlagUints(scaledPrimary, scaledSecondary, true, group, scaledScrollOffset);
				}
				else
				{
					canvas.TryInvokeObjectPairUintIntsUint(scaledPrimary, scaledSecondary, group, oldWidth, oldHeight, scaledScrollOffset);
				}
				// When nothing but a redraw happened, the saved clip is reapplied. clipArea is
				// cleared first because SetClipRect ignores a request equal to it. Any real change
				// discards the clip.
				if (!primaryChanged && !secondaryChanged && oldMode == newMode && previousMode == newMode)
				{
					if (clipArea.Width > 0)
					{
						area = clipArea;
						clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
						scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
						SetClipRect(area);
					}
				}
				else
				{
					clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
					scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
				}
				// dirty is set before the repaint request, so a later Arrange still sees the
				// change if suspendCount holds the request now.
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
				return;
			}
			// With unchanged sizes in mode 0, the current fitted secondary size is passed as the
			// previous size.
			oldWidth = scaledSecondary.GetOriginX();
			oldHeight = scaledSecondary.GetOriginY();
			canvas.TryInvokeObjectPairUintIntsUint(scaledPrimary, scaledSecondary, group, oldWidth, oldHeight, scaledScrollOffset);
			if (!primaryChanged && !secondaryChanged && oldMode == newMode && previousMode == newMode)
			{
				if (clipArea.Width > 0)
				{
					area = clipArea;
					clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
					scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
					SetClipRect(area);
				}
			}
			else
			{
				clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
				scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
			}
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
		else if (force)
		{
			// Force maps to oldMode 0, so ApplyScaledMode sees a mode difference and redraws
			// everything.
			ApplyScaledMode(primaryChanged, secondaryChanged, 0u, newMode, true);
		}
		else
		{
			ApplyScaledMode(primaryChanged, secondaryChanged, oldMode, newMode, false);
		}
	}

	/// <summary>
	/// Composes the canvas for modes 1 to 3. It gets fitted sizes and three layout values from the
	/// PixelBuffer helpers, refits both scaled buffers, and stores the layout in the line or frame
	/// fields. It then chooses a full composite or a partial update according to what changed.
	/// </summary>
	private void ApplyScaledMode(bool primaryChanged, bool secondaryChanged, uint oldMode, uint newMode, bool force)
	{
		int frameA = 0;
		int frameB = 0;
		int frameC = 0;
		int lineA = 0;
		int lineB = 0;
		int lineC = 0;
		int primaryWidth = 0;
		int primaryHeight = 0;
		int secondaryWidth = 0;
		int secondaryHeight = 0;
		int oldPrimaryWidth = 0;
		int oldPrimaryHeight = 0;
		int oldSecondaryWidth = 0;
		int oldSecondaryHeight = 0;
		bool useLine = true;
		bool modeChanged = false;
		if (primary == null)
		{
			throw new InvalidArgumentException();
		}
		if (secondary == null)
		{
			throw new InvalidArgumentException();
		}
		if (canvas == null)
		{
			EnsureCanvas();
		}
		if (oldMode > 3u)
		{
			throw new InvalidStateException();
		}
		// Leaving mode 0 starts from no stored layout.
		if (oldMode == 0u)
		{
			lineFirst = (lineSecond = (lineThird = (frameFirst = (frameSecond = (frameThird = 0)))));
		}
		if (newMode == 0u)
		{
			throw new InvalidArgumentException();
		}
		if (newMode > 3u)
		{
			throw new InvalidStateException();
		}
		// In these modes any clip is discarded and is not reapplied.
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (newMode != mode)
		{
			modeChanged = true;
			mode = newMode;
		}
		// Approximate sizing uses the first set of helpers and exact sizing the second. Each
		// helper returns the fitted primary and secondary sizes plus three layout values: mode 1
		// yields line values, and mode 2 yields frame values.
		if (!exactFit)
		{
			switch (mode)
			{
			case 1u:
				PixelBuffer.TryInvert(primary.GetOriginX(), primary.GetOriginY(), ref primaryWidth, ref primaryHeight, Width(), Height(), 25, secondary.GetOriginX(), secondary.GetOriginY(), ref secondaryWidth, ref secondaryHeight, ref lineA, ref lineB, ref lineC);
				useLine = true;
				break;
			case 2u:
				PixelBuffer.TryTint(primary.GetOriginX(), primary.GetOriginY(), ref primaryWidth, ref primaryHeight, Width(), Height(), 25, secondary.GetOriginX(), secondary.GetOriginY(), ref secondaryWidth, ref secondaryHeight, ref frameA, ref frameB, ref frameC);
				useLine = false;
				break;
			case 3u:
				PixelBuffer.TryStroke(primary.GetOriginX(), primary.GetOriginY(), ref primaryWidth, ref primaryHeight, Width(), Height(), 25, 25, secondary.GetOriginX(), secondary.GetOriginY(), ref secondaryWidth, ref secondaryHeight, ref frameA, ref frameB, ref frameC, ref useLine);
				// In mode 3 the helper reports through useLine which kind it produced. A line
				// result is copied into the line variables, so the code below reads a single set.
				if (useLine)
				{
					lineA = frameA;
					lineC = frameC;
					lineB = frameB;
				}
				break;
			default:
				throw new InvalidStateException();
			}
		}
		else
		{
			switch (mode)
			{
			case 1u:
				PixelBuffer.TryBlendEightInts(primary.GetOriginX(), primary.GetOriginY(), ref primaryWidth, ref primaryHeight, Width(), Height(), 25, secondary.GetOriginX(), secondary.GetOriginY(), ref secondaryWidth, ref secondaryHeight, ref lineA, ref lineB, ref lineC);
				useLine = true;
				break;
			case 2u:
				PixelBuffer.TryBlendEightIntsNative(primary.GetOriginX(), primary.GetOriginY(), ref primaryWidth, ref primaryHeight, Width(), Height(), 25, secondary.GetOriginX(), secondary.GetOriginY(), ref secondaryWidth, ref secondaryHeight, ref frameA, ref frameB, ref frameC);
				useLine = false;
				break;
			case 3u:
				PixelBuffer.TryScaleSixIntsNative(primary.GetOriginX(), primary.GetOriginY(), ref primaryWidth, ref primaryHeight, Width(), Height(), 25, 25, secondary.GetOriginX(), secondary.GetOriginY(), ref secondaryWidth, ref secondaryHeight, ref frameA, ref frameB, ref frameC, ref useLine);
				if (useLine)
				{
					lineA = frameA;
					lineC = frameC;
					lineB = frameB;
				}
				break;
			default:
				throw new InvalidStateException();
			}
		}
		// A fitted buffer survives only when its frame is unchanged and its size equals the new
		// fitted size. The old sizes are recorded so a layout change can be detected below.
		if (scaledPrimary != null)
		{
			oldPrimaryWidth = scaledPrimary.GetOriginX();
			oldPrimaryHeight = scaledPrimary.GetOriginY();
			if (primaryChanged)
			{
				if (scaledPrimary == primary)
				{
					scaledPrimary = null;
				}
				else
				{
					sparePrimary = scaledPrimary;
					scaledPrimary = null;
				}
			}
			else if (scaledPrimary.GetOriginX() != primaryWidth || scaledPrimary.GetOriginY() != primaryHeight)
			{
				if (scaledPrimary == primary)
				{
					scaledPrimary = null;
				}
				else
				{
					sparePrimary = scaledPrimary;
					scaledPrimary = null;
				}
			}
		}
		else
		{
			oldPrimaryWidth = 0;
			oldPrimaryHeight = 0;
		}
		// Rebuilt as in ApplyMode: the primary itself, StampMasked into the spare, or a new buffer
		// from Contrast.
		if (scaledPrimary == null)
		{
			if (primary.GetOriginX() == primaryWidth && primary.GetOriginY() == primaryHeight)
			{
				scaledPrimary = primary;
			}
			else if (sparePrimary != null)
			{
				scaledPrimary = sparePrimary;
				sparePrimary = null;
				if (!primary.StampMasked(9u, scaledPrimary as PooledBitmap, primaryWidth, primaryHeight))
				{
					throw new InvalidStateException();
				}
			}
			else
			{
				scaledPrimary = primary.Contrast(9u, primaryWidth, primaryHeight);
				if (scaledPrimary == null)
				{
					throw new InvalidStateException();
				}
			}
		}
		if (scaledSecondary != null)
		{
			oldSecondaryWidth = scaledSecondary.GetOriginX();
			oldSecondaryHeight = scaledSecondary.GetOriginY();
			if (secondaryChanged)
			{
				if (scaledSecondary == secondary)
				{
					scaledSecondary = null;
				}
				else
				{
					spareSecondary = scaledSecondary;
					scaledSecondary = null;
				}
			}
			else if (scaledSecondary.GetOriginX() != secondaryWidth || scaledSecondary.GetOriginY() != secondaryHeight)
			{
				if (scaledSecondary == secondary)
				{
					scaledSecondary = null;
				}
				else
				{
					spareSecondary = scaledSecondary;
					scaledSecondary = null;
				}
			}
		}
		else
		{
			oldSecondaryWidth = 0;
			oldSecondaryHeight = 0;
		}
		if (scaledSecondary == null)
		{
			if (secondary.GetOriginX() == secondaryWidth && secondary.GetOriginY() == secondaryHeight)
			{
				scaledSecondary = secondary;
			}
			else if (spareSecondary != null)
			{
				scaledSecondary = spareSecondary;
				spareSecondary = null;
				if (!secondary.StampMasked(9u, scaledSecondary as PooledBitmap, secondaryWidth, secondaryHeight))
				{
					throw new InvalidStateException();
				}
			}
			else
			{
				scaledSecondary = secondary.Contrast(9u, secondaryWidth, secondaryHeight);
				if (scaledSecondary == null)
				{
					throw new InvalidStateException();
				}
			}
		}
		// For a line layout, the values are stored and the frame values zeroed, so lineMode and
		// the fields agree for later group-only redraws.
		if (useLine)
		{
			lineMode = true;
			lineFirst = lineA;
			lineSecond = lineB;
			lineThird = lineC;
			frameFirst = (frameSecond = (frameThird = 0));
			// A mode switch or any change in a fitted size redraws everything. mode already holds
			// newMode here, so a forced call, which passes oldMode 0, always ends up in this
			// branch.
			if (mode != oldMode || oldPrimaryWidth != primaryWidth || oldPrimaryHeight != primaryHeight || oldSecondaryWidth != secondaryWidth || oldSecondaryHeight != secondaryHeight || modeChanged)
			{
				canvas.TryAlphaBlendWith(scaledPrimary, scaledSecondary, group, lineA, lineB, lineC, true);
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
				return;
			}
			// With the same layout, partial updates follow. Two new frames redraw both without the
			// full flag, a new primary alone uses TryMaskCopy, and a new secondary alone uses
			// TryMaskBlend. With neither, the method returns without marking dirty.
			if (primaryChanged && secondaryChanged)
			{
				canvas.TryAlphaBlendWith(scaledPrimary, scaledSecondary, group, lineA, lineB, lineC, false);
			}
			else if (primaryChanged)
			{
				canvas.TryMaskCopy(scaledPrimary, scaledSecondary, lineA, lineB, lineC);
			}
			else
			{
				if (!secondaryChanged)
				{
					return;
				}
				canvas.TryMaskBlend(scaledPrimary, scaledSecondary, lineA, lineB, lineC);
			}
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
			return;
		}
		// The frame layout path, which mirrors the line path using the frame compositing calls.
		lineMode = false;
		lineFirst = (lineSecond = (lineThird = 0));
		frameFirst = frameA;
		frameSecond = frameB;
		frameThird = frameC;
		if (mode != oldMode || oldPrimaryWidth != primaryWidth || oldPrimaryHeight != primaryHeight || oldSecondaryWidth != secondaryWidth || oldSecondaryHeight != secondaryHeight || modeChanged)
		{
			canvas.TryAlphaBlendScaled(scaledPrimary, scaledSecondary, group, frameA, frameB, frameC, true);
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
			return;
		}
		// Partial updates: both frames new, only the primary through Compositor, or only the
		// secondary through TryAddWith. With neither, nothing is drawn.
		if (primaryChanged && secondaryChanged)
		{
			canvas.TryAlphaBlendScaled(scaledPrimary, scaledSecondary, group, frameA, frameB, frameC, false);
		}
		else if (primaryChanged)
		{
			canvas.Compositor(scaledPrimary, scaledSecondary, frameA, frameB, frameC);
		}
		else
		{
			if (!secondaryChanged)
			{
				return;
			}
			canvas.TryAddWith(scaledPrimary, scaledSecondary, frameA, frameB, frameC);
		}
		dirty = true;
		if (suspendCount == 0 && pressed && IsActive() && !constructing)
		{
			(host as IClickable).SetHitTarget(this, false);
		}
	}

	/// <summary>
	/// Creates the canvas, or resizes it and redraws its content when the view size no longer
	/// matches. A canvas of the right size is left alone.
	/// </summary>
	private void EnsureCanvas()
	{
		int fitWidth = 0;
		int fitHeight = 0;
		bool changed = false;
		System.Drawing.Rectangle area = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (canvas == null)
		{
			// A new canvas is allocated with baseGroup and returned without drawing anything or
			// requesting a repaint.
			canvas = PooledBitmap.CreateWithFormat(9u, Width(), Height(), baseGroup);
			return;
		}
		if (canvas.GetOriginX() != Width() || canvas.GetOriginY() != Height())
		{
			// With both buffers present, the canvas is resized and ApplyMode is rerun, forced, at
			// the current mode. This rebuilds the fitted buffers and the whole composite.
			if (primary != null && secondary != null)
			{
				canvas.ResizeAndFill(9u, Width(), Height(), group);
				ApplyMode(false, false, mode, mode, true);
				return;
			}
			// With only a secondary, it is refitted to the new size, the scaled scroll offset is
			// recomputed, and the secondary is drawn. Its width must still equal scrollBase.
			if (secondary != null)
			{
				canvas.ResizeAndFill(9u, Width(), Height(), group);
				if (!secondary.TryDispatchIntRefPair(Width(), Height(), ref fitWidth, ref fitHeight, exactFit))
				{
					throw new InvalidStateException();
				}
				if (scaledSecondary.GetOriginX() != fitWidth || scaledSecondary.GetOriginY() != fitHeight)
				{
					if (scaledSecondary == secondary)
					{
						scaledSecondary = null;
					}
					else
					{
						spareSecondary = scaledSecondary;
						scaledSecondary = null;
					}
					if (fitWidth == secondary.GetOriginX() && fitHeight == secondary.GetOriginY())
					{
						scaledSecondary = secondary;
					}
					else if (spareSecondary != null)
					{
						scaledSecondary = spareSecondary;
						spareSecondary = null;
						if (!secondary.StampMasked(9u, scaledSecondary as PooledBitmap, fitWidth, fitHeight))
						{
							throw new InvalidStateException();
						}
					}
					else
					{
						scaledSecondary = secondary.Contrast(9u, fitWidth, fitHeight);
						if (scaledSecondary == null)
						{
							throw new InvalidStateException();
						}
					}
				}
				if ((int)scrollBase != secondary.GetOriginX())
				{
					throw new InvalidStateException();
				}
				if (secondary == scaledSecondary)
				{
					scaledScrollOffset = scrollOffset;
				}
				else if (scrollOffset == 0u)
				{
					scaledScrollOffset = 0u;
				}
				else
				{
					scaledScrollOffset = (uint)((long)scrollOffset * scaledSecondary.GetOriginX() / secondary.GetOriginX());
					if (scaledScrollOffset >= scaledSecondary.GetOriginX())
					{
						scaledScrollOffset = (uint)(scaledSecondary.GetOriginX() - 1);
					}
				}
				canvas.ResizeFrom(scaledSecondary, true, group);
				dirty = true;
				// A saved clip is reapplied through SetClipRect, which issues the repaint request
				// itself because dirty is set. Without a clip, the request is made here.
				if (clipArea.Width > 0)
				{
					area = clipArea;
					clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
					scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
					SetClipRect(area);
				}
				else if (suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}
			else
			{
				// Without a secondary, a primary on its own is an invalid state. The empty canvas
				// is refilled and the border drawn if there is one.
				if (primary != null)
				{
					throw new InvalidStateException();
				}
				canvas.ResizeAndFill(9u, Width(), Height(), group);
				if (borderWidth > 0)
				{
					canvas.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderWidth, ref changed);
				}
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}
		}
	}

	internal void ResetClip()
	{
		// Without a secondary there is nothing to clip. Otherwise the clip is set to cover the
		// whole secondary, for example 0,0,640,480.
		if (secondary == null)
		{
			return;
		}
		SetClipRect(new System.Drawing.Rectangle(0, 0, secondary.GetOriginX(), secondary.GetOriginY()));
	}

	/// <summary>
	/// Limits the shown part of the secondary to visibleArea, given in secondary pixels, and
	/// updates the canvas for both the old and the new scaled region. An all-zero rectangle clears
	/// the clip.
	/// </summary>
	internal void SetClipRect(System.Drawing.Rectangle visibleArea)
	{
		int offsetX = 0;
		int offsetY = 0;
		bool changed = false;
		System.Drawing.Rectangle scaledArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		int scaledX = 0;
		int scaledY = 0;
		int scaledWidth = 0;
		int scaledHeight = 0;
		// A non-empty area must lie entirely inside the secondary. On a secondary 640 pixels wide,
		// X 600 with width 50 ends at 650 and throws.
		if (visibleArea.Width > 0 && visibleArea.Height > 0)
		{
			if (secondary == null)
			{
				throw new InvalidArgumentException();
			}
			if (visibleArea.X < 0 || visibleArea.X >= secondary.GetOriginX())
			{
				throw new InvalidArgumentException();
			}
			if (visibleArea.Y < 0 || visibleArea.Y >= secondary.GetOriginY())
			{
				throw new InvalidArgumentException();
			}
			if (visibleArea.X + visibleArea.Width > secondary.GetOriginX())
			{
				throw new InvalidArgumentException();
			}
			if (visibleArea.Y + visibleArea.Height > secondary.GetOriginY())
			{
				throw new InvalidArgumentException();
			}
		}
		else
		{
			// An empty area must have both sides zero, and a single zero side throws. Clearing
			// when no clip is set, or when there is no secondary, does nothing. Two non-zero sides
			// with either one negative throw InvalidStateException.
			if (visibleArea.Width == 0 && visibleArea.Height != 0)
			{
				throw new InvalidArgumentException();
			}
			if (visibleArea.Width != 0 && visibleArea.Height == 0)
			{
				throw new InvalidArgumentException();
			}
			if (visibleArea.Width == 0 && visibleArea.Height == 0)
			{
				if (clipArea.Width == 0)
				{
					return;
				}
				if (secondary == null)
				{
					return;
				}
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		// An identical request is ignored. This is why callers that reapply a clip clear clipArea
		// first.
		if (clipArea.Equals(visibleArea))
		{
			return;
		}
		// Maps the area to scaledSecondary coordinates. If it lands on the same scaled rectangle
		// as before, only the record in secondary pixels changes and the canvas is left untouched.
		if (!PixelBuffer.TryRasterize(secondary.GetOriginX(), secondary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), visibleArea.Width, visibleArea.Height, visibleArea.X, visibleArea.Y, ref scaledX, ref scaledY, ref scaledWidth, ref scaledHeight))
		{
			throw new InvalidStateException();
		}
		scaledArea = new System.Drawing.Rectangle(scaledX, scaledY, scaledWidth, scaledHeight);
		if (scaledClipArea.Equals(scaledArea))
		{
			clipArea = visibleArea;
			return;
		}
		// The offset is half the size difference between the canvas and the fitted secondary, and
		// it is negative when the secondary is larger. A 300-wide canvas with a 200-wide secondary
		// gives 50, and the reverse gives -50. The shift binds more loosely than the subtraction,
		// so the whole difference is halved.
		if (canvas.GetOriginX() > scaledSecondary.GetOriginX())
		{
			offsetX = canvas.GetOriginX() - scaledSecondary.GetOriginX() >> 1;
		}
		else
		{
			offsetX = -(scaledSecondary.GetOriginX() - canvas.GetOriginX() >> 1);
		}
		if (canvas.GetOriginY() > scaledSecondary.GetOriginY())
		{
			offsetY = canvas.GetOriginY() - scaledSecondary.GetOriginY() >> 1;
		}
		else
		{
			offsetY = -(scaledSecondary.GetOriginY() - canvas.GetOriginY() >> 1);
		}
		// The old scaled region is passed first, then the new one. Each call reports through
		// changed whether pixels changed, and that result feeds dirty.
		if (scaledClipArea.Width > 0)
		{
			if (!canvas.TryInvokeFiveIntsRefBool(scaledClipArea.X + offsetX, scaledClipArea.Y + offsetY, scaledClipArea.Width, scaledClipArea.Height, 1, ref changed))
			{
				throw new InvalidStateException();
			}
			dirty = changed || dirty;
		}
		if (scaledArea.Width > 0)
		{
			if (!canvas.TryInvokeFiveIntsRefBool(scaledArea.X + offsetX, scaledArea.Y + offsetY, scaledArea.Width, scaledArea.Height, 1, ref changed))
			{
				throw new InvalidStateException();
			}
			dirty = changed || dirty;
		}
		clipArea = visibleArea;
		scaledClipArea = scaledArea;
		if (dirty && suspendCount == 0 && pressed && IsActive() && !constructing)
		{
			(host as IClickable).SetHitTarget(this, false);
		}
	}

	/// <summary>
	/// Moves the scroll position within the secondary. When a primary exists, the canvas is redrawn
	/// with the new and the previous scaled offsets; without one, only the offsets are stored.
	/// </summary>
	internal void SetScrollOffset(uint offset)
	{
		uint previousScaledOffset = 0u;
		if (secondary == null)
		{
			throw new InvalidArgumentException();
		}
		// offset must be below the secondary width; for a width of 640, at most 639.
		if (offset >= secondary.GetOriginX())
		{
			throw new InvalidArgumentException();
		}
		if (scrollOffset != offset)
		{
			// The secondary width must not have changed since scrollBase was recorded.
			if ((int)scrollBase != secondary.GetOriginX())
			{
				throw new InvalidStateException();
			}
			previousScaledOffset = scaledScrollOffset;
			scrollOffset = offset;
			if (secondary == scaledSecondary)
			{
				scaledScrollOffset = scrollOffset;
			}
			else if (scrollOffset == 0u)
			{
				scaledScrollOffset = 0u;
			}
			else
			{
				scaledScrollOffset = (uint)((long)scrollOffset * scaledSecondary.GetOriginX() / secondary.GetOriginX());
				if (scaledScrollOffset >= scaledSecondary.GetOriginX())
				{
					scaledScrollOffset = (uint)(scaledSecondary.GetOriginX() - 1);
				}
			}
			if (primary != null)
			{
				canvas.TryInvokeObjectPairUints(scaledPrimary, scaledSecondary, scaledScrollOffset, previousScaledOffset);
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}
		}
	}

	public string GetLabel()
	{
		return label;
	}

	public System.Drawing.Point Location()
	{
		return viewLocation;
	}

	public System.Drawing.Size ElementSize()
	{
		return viewSize;
	}

	public void SetLocation(System.Drawing.Point location)
	{
		// A move passes true to SetHitTarget, while content changes pass false.
		viewLocation = location;
		dirty = true;
		if (suspendCount == 0 && pressed && IsActive() && !constructing)
		{
			(host as IClickable).SetHitTarget(this, true);
		}
	}

	public void SetSize(System.Drawing.Size size)
	{
		// Show and Arrange wrap the two setters, so their nested suspensions resolve together when
		// this call's Arrange lowers the count.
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
		// Sets the width, and values below 1 throw. Like a move, a change is reported to
		// SetHitTarget with true.
		if (width < 1)
		{
			throw new InvalidArgumentException();
		}
		if (width != viewSize.Width)
		{
			Show();
			viewSize = new System.Drawing.Size(width, viewSize.Height);
			Arrange();
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, true);
			}
		}
	}

	public void SetTop(int height)
	{
		// Sets the height, with the same rules as SetLeft.
		if (height < 1)
		{
			throw new InvalidArgumentException();
		}
		if (height != viewSize.Height)
		{
			Show();
			viewSize = new System.Drawing.Size(viewSize.Width, height);
			Arrange();
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, true);
			}
		}
	}

	public System.Windows.Forms.Control GetHostControl()
	{
		return host;
	}

	public int Width()
	{
		return viewSize.Width;
	}

	public int Height()
	{
		return viewSize.Height;
	}

	/// <summary>
	/// pressed holds the enabled state that SetEnabled drives through Deactivate and Reset. Drawing, hit
	/// tests and repaint requests all require it, and it starts true.
	/// </summary>
	public bool IsPressed()
	{
		// The flag is returned as stored and does not consult the host.
		return pressed;
	}

	public void Deactivate()
	{
		// Only a change from false takes effect. The repaint request that follows requires
		// pressed, which is now true.
		if (!pressed)
		{
			pressed = true;
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void Reset()
	{
		// The repaint condition leaves out pressed, so the host is still asked to repaint even
		// though Draw skips this view from now on.
		if (pressed)
		{
			pressed = false;
			dirty = true;
			if (suspendCount == 0 && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void Activate()
	{
		// Toggles pressed.
		if (!pressed)
		{
			Deactivate();
		}
		else
		{
			Reset();
		}
	}

	public void SetEnabled(bool enable)
	{
		if (enable)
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
		// Enabled and active states come from the host, cast to IControlElement. pressed and
		// dragging are the view's own flags.
		return (host as IControlElement).IsEnabled();
	}

	public bool IsActive()
	{
		return (host as IControlElement).IsActive();
	}

	public bool IsDragging()
	{
		return dragging;
	}

	public void BeginDrag()
	{
		// Sets dragging, the flag that SetVisible drives, and requests a repaint only when the
		// value changes.
		if (!dragging)
		{
			dragging = true;
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void EndDrag()
	{
		if (dragging)
		{
			dragging = false;
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void Collapse()
	{
		// Toggles dragging.
		if (!dragging)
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

	internal bool ContainsPoint(System.Drawing.Point point)
	{
		// A point counts only inside the bounds, while pressed is set and the host is active. No
		// handler runs.
		if (new System.Drawing.Rectangle(viewLocation.X, viewLocation.Y, viewSize.Width, viewSize.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				return true;
			}
			return false;
		}
		return false;
	}

	public bool IsHit(System.Drawing.Point point)
	{
		bool routed = false;
		// Inside the bounds of a pressed view on an active host, the hit is claimed and true is
		// returned even when no handler runs. Handlers additionally need dragging, an enabled
		// host, and either no Update in progress or repeatClickAllowed.
		if (new System.Drawing.Rectangle(viewLocation.X, viewLocation.Y, viewSize.Width, viewSize.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				if (IsDragging() && IsEnabled())
				{
					if (busyCount == 0 || repeatClickAllowed)
					{
						// The owning panel is looked up once and cached. The routing call runs
						// before the click handler on every handled hit.
						if (routeActivation && GetHostControl() != null && owningPanel == null)
						{
							owningPanel = CollapsiblePanel.FindOwningPanel((IControlElement)host);
						}
						if (routeActivation)
						{
							CollapsiblePanel.RouteActivation(host, ref routed);
						}
						// itemClickHandler takes precedence over plainClickHandler, and the
						// constructor allows only one of them.
						if (itemClickHandler != null)
						{
							itemClickHandler(this);
						}
						else if (plainClickHandler != null)
						{
							plainClickHandler();
						}
					}
				}
				return true;
			}
			return false;
		}
		return false;
	}

	public bool IsOver(System.Drawing.Point point)
	{
		// Same gating as IsHit, without activation routing. The change handlers are tried first
		// and then the click handlers, so a view created with only a click handler runs it here as
		// well.
		if (new System.Drawing.Rectangle(viewLocation.X, viewLocation.Y, viewSize.Width, viewSize.Height).Contains(point))
		{
			if (IsPressed() && IsActive())
			{
				if (IsDragging() && IsEnabled())
				{
					if (busyCount == 0 || repeatClickAllowed)
					{
						if (itemChangeHandler != null)
						{
							itemChangeHandler(this);
						}
						else if (resizeHandler != null)
						{
							resizeHandler();
						}
						else if (itemClickHandler != null)
						{
							itemClickHandler(this);
						}
						else if (plainClickHandler != null)
						{
							plainClickHandler();
						}
					}
				}
				return true;
			}
			return false;
		}
		return false;
	}

	internal bool TryInvokeClick()
	{
		// Skips the bounds, host-active and busy checks that IsHit makes. Returns true whenever
		// dragging, an enabled host and pressed all hold, whether or not a handler exists.
		if (IsDragging() && IsEnabled())
		{
			if (IsPressed())
			{
				if (itemClickHandler != null)
				{
					itemClickHandler(this);
				}
				else if (plainClickHandler != null)
				{
					plainClickHandler();
				}
				return true;
			}
			return false;
		}
		return false;
	}

	internal bool TryInvokeChange()
	{
		// Calls the click handlers rather than the change handlers, and unlike TryInvokeClick it
		// does not check pressed.
		if (IsDragging() && IsEnabled())
		{
			if (itemClickHandler != null)
			{
				itemClickHandler(this);
			}
			else if (plainClickHandler != null)
			{
				plainClickHandler();
			}
			return true;
		}
		return false;
	}

	internal void InvokeHandler()
	{
		// Runs the click handler without any state checks.
		if (itemClickHandler != null)
		{
			itemClickHandler(this);
			return;
		}
		if (plainClickHandler != null)
		{
			plainClickHandler();
		}
	}

	public void Draw(System.Drawing.Graphics g, System.Drawing.Rectangle updatedArea)
	{
		// Paints only when not suspended, pressed, on an active host, and when updatedArea
		// overlaps the view bounds.
		if (suspendCount == 0 && IsPressed() && IsActive() && updatedArea.IntersectsWith(new System.Drawing.Rectangle(new System.Drawing.Point(viewLocation.X, viewLocation.Y), viewSize)))
		{
			PaintCore(g, updatedArea);
		}
	}

	private void PaintCore(System.Drawing.Graphics g, System.Drawing.Rectangle area)
	{
		if (suspendCount == 0 && IsPressed() && IsActive())
		{
			// dirty is cleared even when g is null, so a null Graphics acknowledges a pending
			// change without drawing it.
			dirty = false;
			if (g != null)
			{
				// The whole canvas is drawn at the view location, and area is not used to crop it.
				canvas.PaintTo(g, Location().X, Location().Y);
			}
		}
	}

	internal void SetFrame(PixelBuffer frame)
	{
		// Keeps the current group.
		SetFrameWithGroup(frame, group);
	}

	/// <summary>
	/// Installs frame as the primary and takes ownership of it. A frame compatible with the current
	/// primary is disposed, and only a group change is drawn. A different frame replaces the
	/// primary and goes through ApplyMode. A null frame removes the primary and redraws the
	/// secondary alone.
	/// </summary>
	internal void SetFrameWithGroup(PixelBuffer frame, uint newGroup)
	{
		bool firstFrame = false;
		int fitWidth = 0;
		int fitHeight = 0;
		bool changed = false;
		// A primary needs an existing secondary, and in mode 0 it must match the secondary's size.
		if (frame != null && secondary == null)
		{
			throw new InvalidArgumentException();
		}
		if (frame != null && secondary != null && mode == 0u && (frame.GetOriginX() != secondary.GetOriginX() || frame.GetOriginY() != secondary.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (canvas == null)
		{
			EnsureCanvas();
		}
		if (frame != null)
		{
			if (primary != null)
			{
				// When IsCompatibleWith accepts the frame, it is disposed. Only a differing
				// newGroup is drawn, through the canvas call that takes the fitted secondary size.
				if (primary.IsCompatibleWith(frame))
				{
					frame.Dispose();
					frame = null;
					if (group == newGroup)
					{
						return;
					}
					if (!canvas.TryInvokeWithIntsAndOutFlag(scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, ref changed))
					{
						throw new InvalidStateException();
					}
					dirty = changed || dirty;
					if (dirty && suspendCount == 0 && pressed && IsActive() && !constructing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
					return;
				}
				// An old primary that also serves as scaledPrimary is not disposed. ApplyMode then
				// finds scaledPrimary unequal to the new primary and moves it into sparePrimary
				// for reuse.
				if (scaledPrimary == primary)
				{
					primary = null;
				}
				else
				{
					primary.Dispose();
					primary = null;
				}
				firstFrame = false;
			}
			else
			{
				firstFrame = true;
			}
			primary = frame;
			// A first primary in a non-zero mode passes oldMode 0 and force, so ApplyScaledMode
			// draws the full layout. In mode 0 the absent fitted primary already counts as a
			// change.
			if (firstFrame)
			{
				if (mode == 0u)
				{
					ApplyMode(true, false, mode, mode, false);
				}
				else
				{
					ApplyMode(true, false, 0u, mode, true);
				}
			}
			else
			{
				ApplyMode(true, false, mode, mode, false);
			}
			return;
		}
		// The primary is being removed, so the stored layout values no longer apply.
		lineFirst = (lineSecond = (lineThird = (frameFirst = (frameSecond = (frameThird = 0)))));
		// With no primary to remove, only a group change is drawn, and this requires
		// scaledSecondary to exist.
		if (primary == null)
		{
			if (group != newGroup)
			{
				if (!canvas.TryInvokeWithIntsAndOutFlag(scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, ref changed))
				{
					throw new InvalidStateException();
				}
				dirty = changed || dirty;
				if (dirty && suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}
			return;
		}
		// The fitted primary is kept as a spare unless it is the primary object itself, which is
		// disposed with it.
		if (scaledPrimary == primary)
		{
			scaledPrimary = null;
		}
		else
		{
			sparePrimary = scaledPrimary;
			scaledPrimary = null;
		}
		primary.Dispose();
		primary = null;
		// In modes 1 to 3, the fitted secondary size came from the layout helpers. So the
		// secondary is refitted on its own with TryDispatchIntRefPair, the scroll offset is
		// rescaled, and the canvas is redrawn with the resize flag set when the secondary does not
		// fill the view.
		if (mode != 0u)
		{
			if (!secondary.TryDispatchIntRefPair(Width(), Height(), ref fitWidth, ref fitHeight, exactFit))
			{
				throw new InvalidStateException();
			}
			if (scaledSecondary.GetOriginX() != fitWidth || scaledSecondary.GetOriginY() != fitHeight)
			{
				if (scaledSecondary == secondary)
				{
					scaledSecondary = null;
				}
				else
				{
					spareSecondary = scaledSecondary;
					scaledSecondary = null;
				}
				if (fitWidth == secondary.GetOriginX() && fitHeight == secondary.GetOriginY())
				{
					scaledSecondary = secondary;
				}
				else if (spareSecondary != null)
				{
					scaledSecondary = spareSecondary;
					spareSecondary = null;
					if (!secondary.StampMasked(9u, scaledSecondary as PooledBitmap, fitWidth, fitHeight))
					{
						throw new InvalidStateException();
					}
				}
				else
				{
					scaledSecondary = secondary.Contrast(9u, fitWidth, fitHeight);
					if (scaledSecondary == null)
					{
						throw new InvalidStateException();
					}
				}
			}
			if ((int)scrollBase != secondary.GetOriginX())
			{
				throw new InvalidStateException();
			}
			if (secondary == scaledSecondary)
			{
				scaledScrollOffset = scrollOffset;
			}
			else if (scrollOffset == 0u)
			{
				scaledScrollOffset = 0u;
			}
			else
			{
				scaledScrollOffset = (uint)((long)scrollOffset * scaledSecondary.GetOriginX() / secondary.GetOriginX());
				if (scaledScrollOffset >= scaledSecondary.GetOriginX())
				{
					scaledScrollOffset = (uint)(scaledSecondary.GetOriginX() - 1);
				}
			}
			group = newGroup;
			if (scaledSecondary.GetOriginX() == Width() && scaledSecondary.GetOriginY() == Height())
			{
				canvas.ResizeFrom(scaledSecondary, false, group);
			}
			else
			{
				canvas.ResizeFrom(scaledSecondary, true, group);
			}
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
			return;
		}
		// In mode 0 the fitted secondary already has its own fit and is simply drawn again, with
		// the current group or the new one.
		if (newGroup == group)
		{
			canvas.ResizeFrom(scaledSecondary, false, group);
		}
		else
		{
			group = newGroup;
			if (scaledSecondary.GetOriginX() == Width() || scaledSecondary.GetOriginY() == Height())
			{
				canvas.ResizeFrom(scaledSecondary, false, group);
			}
			else
			{
				canvas.ResizeFrom(scaledSecondary, true, group);
			}
		}
		dirty = true;
		if (suspendCount == 0 && pressed && IsActive() && !constructing)
		{
			(host as IClickable).SetHitTarget(this, false);
		}
	}

	internal void SetSecondaryFrame(PixelBuffer frame)
	{
		// Feeds SetFrameWithGroup, so it changes the primary. It passes the result of
		// Desaturate(9u) on frame, never frame itself. It does nothing beyond clearing the clip
		// when frame is compatible with the current primary.
		if (frame != null && secondary == null)
		{
			throw new InvalidArgumentException();
		}
		if (frame != null && secondary != null && mode == 0u && (frame.GetOriginX() != secondary.GetOriginX() || frame.GetOriginY() != secondary.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		// A null frame removes the primary, if there is one.
		if (frame == null)
		{
			if (primary != null)
			{
				SetFrameWithGroup(null, group);
			}
		}
		else if (primary != null)
		{
			if (!primary.IsCompatibleWith(frame))
			{
				SetFrameWithGroup(frame.Desaturate(9u), group);
			}
		}
		else
		{
			SetFrameWithGroup(frame.Desaturate(9u), group);
		}
	}

	internal void SetSecondaryFrameWithGroup(PixelBuffer frame, uint newGroup)
	{
		// Like SetSecondaryFrame, but with a group. A compatible frame only redraws for a new
		// group, using the stored line or frame layout in modes 1 to 3 rather than computing it
		// again.
		bool changed = false;
		if (frame != null && secondary == null)
		{
			throw new InvalidArgumentException();
		}
		if (frame != null && secondary != null && mode == 0u && (frame.GetOriginX() != secondary.GetOriginX() || frame.GetOriginY() != secondary.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (frame == null)
		{
			if (primary != null)
			{
				SetFrameWithGroup(null, newGroup);
				return;
			}
			// With no buffers at all, only the group is stored.
			if (secondary == null)
			{
				group = newGroup;
				return;
			}
			if (group != newGroup)
			{
				if (canvas == null)
				{
					EnsureCanvas();
				}
				if (!canvas.TryInvokeWithIntsAndOutFlag(scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, ref changed))
				{
					throw new InvalidStateException();
				}
				dirty = changed || dirty;
				if (dirty && suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
			}
		}
		else if (primary != null)
		{
			if (primary.IsCompatibleWith(frame))
			{
				if (newGroup == group)
				{
					return;
				}
				if (mode == 0u)
				{
					if (canvas == null)
					{
						EnsureCanvas();
					}
					if (!canvas.TryInvokeWithIntsAndOutFlag(scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, ref changed))
					{
						throw new InvalidStateException();
					}
					dirty = changed || dirty;
					if (dirty && suspendCount == 0 && pressed && IsActive() && !constructing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
				}
				else if (lineMode)
				{
					if (canvas == null)
					{
						EnsureCanvas();
					}
					if (!canvas.TryDrawLine(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, lineFirst, lineSecond, lineThird))
					{
						throw new InvalidStateException();
					}
					dirty = true;
					if (suspendCount == 0 && pressed && IsActive() && !constructing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
				}
				else
				{
					if (canvas == null)
					{
						EnsureCanvas();
					}
					if (!canvas.TryDrawFrame(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, frameFirst, frameSecond, frameThird))
					{
						throw new InvalidStateException();
					}
					dirty = true;
					if (suspendCount == 0 && pressed && IsActive() && !constructing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
				}
			}
			else
			{
				SetFrameWithGroup(frame.Desaturate(9u), newGroup);
			}
		}
		else
		{
			SetFrameWithGroup(frame.Desaturate(9u), newGroup);
		}
	}

	internal void ReplaceFrame(PixelBuffer frame, bool releasePrimary)
	{
		// Keeps the current group.
		ReplaceFrameWithGroup(frame, group, releasePrimary);
	}

	/// <summary>
	/// Installs frame as the secondary, takes ownership of it, and decides whether the primary
	/// survives. If the primary is kept, ApplyMode recomposes the pair. Otherwise the secondary is
	/// drawn alone, or, when frame is null, the canvas is refilled with its border.
	/// </summary>
	internal void ReplaceFrameWithGroup(PixelBuffer frame, uint newGroup, bool releasePrimary)
	{
		int oldWidth = 0;
		int oldHeight = 0;
		int fitWidth = 0;
		int fitHeight = 0;
		bool firstPrimary = true;
		bool changed = false;
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (canvas == null)
		{
			EnsureCanvas();
		}
		// With no secondary and no frame, only the group is stored.
		if (frame == null)
		{
			if (secondary == null)
			{
				group = newGroup;
				return;
			}
		}
		else if (secondary != null && secondary.IsCompatibleWith(frame))
		{
			// A compatible frame is disposed. The view then either drops the primary through
			// SetFrameWithGroup or redraws only for a group change.
			frame.Dispose();
			frame = null;
			if (!releasePrimary || primary == null)
			{
				if (newGroup != group)
				{
					if (mode == 0u)
					{
						if (!canvas.TryInvokeWithIntsAndOutFlag(scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, ref changed))
						{
							throw new InvalidStateException();
						}
						dirty = changed || dirty;
						if (dirty && suspendCount == 0 && pressed && IsActive() && !constructing)
						{
							(host as IClickable).SetHitTarget(this, false);
						}
						return;
					}
					if (lineMode)
					{
						if (!canvas.TryDrawLine(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, lineFirst, lineSecond, lineThird))
						{
							throw new InvalidStateException();
						}
						dirty = true;
						if (suspendCount == 0 && pressed && IsActive() && !constructing)
						{
							(host as IClickable).SetHitTarget(this, false);
						}
						return;
					}
					if (!canvas.TryDrawFrame(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, frameFirst, frameSecond, frameThird))
					{
						throw new InvalidStateException();
					}
					dirty = true;
					if (suspendCount == 0 && pressed && IsActive() && !constructing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
				}
				return;
			}
			SetFrameWithGroup(null, newGroup);
			return;
		}
		// The primary is dropped when releasePrimary is set, when the secondary is being removed,
		// or in mode 0 when the new frame's size differs from the primary. Its fitted buffer is
		// kept as a spare unless it is the primary itself.
		if (primary != null)
		{
			firstPrimary = false;
			if (releasePrimary)
			{
				if (scaledPrimary == primary)
				{
					scaledPrimary = null;
				}
				else
				{
					sparePrimary = scaledPrimary;
					scaledPrimary = null;
				}
				primary.Dispose();
				primary = null;
			}
			else if (frame == null)
			{
				if (scaledPrimary == primary)
				{
					scaledPrimary = null;
				}
				else
				{
					sparePrimary = scaledPrimary;
					scaledPrimary = null;
				}
				primary.Dispose();
				primary = null;
			}
			else if (mode == 0u && (frame.GetOriginX() != primary.GetOriginX() || frame.GetOriginY() != primary.GetOriginY()))
			{
				if (scaledPrimary == primary)
				{
					scaledPrimary = null;
				}
				else
				{
					sparePrimary = scaledPrimary;
					scaledPrimary = null;
				}
				primary.Dispose();
				primary = null;
			}
		}
		else
		{
			firstPrimary = true;
		}
		if (secondary != null)
		{
			// Removal resets the scroll position to 0, and a frame of another width recentres it;
			// for example, an 800-pixel frame gives 400. The previous fitted size is kept for a
			// partial redraw.
			if (frame == null)
			{
				scrollOffset = 0u;
			}
			else if (secondary.GetOriginX() != frame.GetOriginX())
			{
				scrollOffset = (uint)(frame.GetOriginX() >> 1);
			}
			oldWidth = scaledSecondary.GetOriginX();
			oldHeight = scaledSecondary.GetOriginY();
			if (scaledSecondary == secondary)
			{
				scaledSecondary = null;
			}
			else
			{
				spareSecondary = scaledSecondary;
				scaledSecondary = null;
			}
			secondary.Dispose();
			secondary = null;
		}
		else
		{
			// frame is non-null here, because the case with neither a frame nor a secondary
			// returned earlier. The scroll starts centred.
			scrollOffset = (uint)(frame.GetOriginX() >> 1);
			oldWidth = 0;
			oldHeight = 0;
		}
		// The result is a single buffer, because either the primary was dropped or the secondary
		// removed.
		if (frame == null || primary == null)
		{
			lineFirst = (lineSecond = (lineThird = (frameFirst = (frameSecond = (frameThird = 0)))));
			if (frame != null)
			{
				secondary = frame;
				// Fits the new secondary, reusing the spare buffer when one exists.
				if (!secondary.TryDispatchIntRefPair(Width(), Height(), ref fitWidth, ref fitHeight, exactFit))
				{
					throw new InvalidStateException();
				}
				if (fitWidth == secondary.GetOriginX() && fitHeight == secondary.GetOriginY())
				{
					scaledSecondary = secondary;
				}
				else if (spareSecondary != null)
				{
					scaledSecondary = spareSecondary;
					spareSecondary = null;
					if (!secondary.StampMasked(9u, scaledSecondary as PooledBitmap, fitWidth, fitHeight))
					{
						throw new InvalidStateException();
					}
				}
				else
				{
					scaledSecondary = secondary.Contrast(9u, fitWidth, fitHeight);
					if (scaledSecondary == null)
					{
						throw new InvalidStateException();
					}
				}
				// Any change in width recentres the scroll and updates scrollBase before the
				// scaled offset is computed.
				if ((int)scrollBase != secondary.GetOriginX())
				{
					scrollBase = (uint)secondary.GetOriginX();
					scrollOffset = (uint)(secondary.GetOriginX() >> 1);
				}
				if (secondary == scaledSecondary)
				{
					scaledScrollOffset = scrollOffset;
				}
				else if (scrollOffset == 0u)
				{
					scaledScrollOffset = 0u;
				}
				else
				{
					scaledScrollOffset = (uint)((long)scrollOffset * scaledSecondary.GetOriginX() / secondary.GetOriginX());
					if (scaledScrollOffset >= scaledSecondary.GetOriginX())
					{
						scaledScrollOffset = (uint)(scaledSecondary.GetOriginX() - 1);
					}
				}
				// When a previous secondary existed, mode 0 with the same group updates the canvas
				// using the previous fitted size. Otherwise the group is stored and the canvas
				// redrawn, with the resize flag true when the fitted secondary does not cover the
				// whole view.
				if (oldWidth != 0)
				{
					if (mode == 0u)
					{
						if (newGroup == group)
						{
							canvas.TryInvokeWithOptionalTarget(scaledSecondary, group, oldWidth, oldHeight);
						}
						else
						{
							group = newGroup;
							if (scaledSecondary.GetOriginX() == Width() && scaledSecondary.GetOriginY() == Height())
							{
								canvas.ResizeFrom(scaledSecondary, false, group);
							}
							else
							{
								canvas.ResizeFrom(scaledSecondary, true, group);
							}
						}
						dirty = true;
						if (suspendCount == 0 && pressed && IsActive() && !constructing)
						{
							(host as IClickable).SetHitTarget(this, false);
						}
						return;
					}
					group = newGroup;
					if (scaledSecondary.GetOriginX() == Width() && scaledSecondary.GetOriginY() == Height())
					{
						canvas.ResizeFrom(scaledSecondary, false, group);
					}
					else
					{
						canvas.ResizeFrom(scaledSecondary, true, group);
					}
					dirty = true;
					if (suspendCount == 0 && pressed && IsActive() && !constructing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
					return;
				}
				// For a first secondary, the border is drawn before it only while the group stays
				// baseGroup. Other groups are drawn without a border.
				if (group == baseGroup)
				{
					group = newGroup;
					if (group == baseGroup)
					{
						if (borderWidth > 0)
						{
							canvas.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderWidth, ref changed);
						}
						canvas.ResizeFrom(scaledSecondary, false, group);
					}
					else if (scaledSecondary.GetOriginX() == Width() && scaledSecondary.GetOriginY() == Height())
					{
						canvas.ResizeFrom(scaledSecondary, false, group);
					}
					else
					{
						canvas.ResizeFrom(scaledSecondary, true, group);
					}
				}
				else
				{
					group = newGroup;
					if (scaledSecondary.GetOriginX() == Width() && scaledSecondary.GetOriginY() == Height())
					{
						canvas.ResizeFrom(scaledSecondary, false, group);
					}
					else
					{
						canvas.ResizeFrom(scaledSecondary, true, group);
					}
				}
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
				return;
			}
			// With the secondary removed, scrollBase is reset so the next secondary recentres
			// whatever its width. The previous fitted size with false is passed only when the
			// group was and stays baseGroup and the view had no primary or was in mode 0. Every
			// other case passes the full view with true, and the border follows.
			scrollBase = 0u;
			if (firstPrimary)
			{
				if (baseGroup == group)
				{
					group = newGroup;
					if (baseGroup == group)
					{
						canvas.TryInvokeWithIntsAndFlags(oldWidth, oldHeight, false, baseGroup);
					}
					else
					{
						canvas.TryInvokeWithIntsAndFlags(Width(), Height(), true, baseGroup);
					}
					if (borderWidth > 0)
					{
						canvas.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderWidth, ref changed);
					}
					dirty = true;
					if (suspendCount == 0 && pressed && IsActive() && !constructing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
					return;
				}
				group = newGroup;
				canvas.TryInvokeWithIntsAndFlags(Width(), Height(), true, baseGroup);
				if (borderWidth > 0)
				{
					canvas.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderWidth, ref changed);
				}
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
				return;
			}
			if (mode == 0u)
			{
				if (baseGroup == group)
				{
					group = newGroup;
					if (baseGroup == group)
					{
						canvas.TryInvokeWithIntsAndFlags(oldWidth, oldHeight, false, baseGroup);
					}
					else
					{
						canvas.TryInvokeWithIntsAndFlags(Width(), Height(), true, baseGroup);
					}
					if (borderWidth > 0)
					{
						canvas.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderWidth, ref changed);
					}
					dirty = true;
					if (suspendCount == 0 && pressed && IsActive() && !constructing)
					{
						(host as IClickable).SetHitTarget(this, false);
					}
					return;
				}
				group = newGroup;
				canvas.TryInvokeWithIntsAndFlags(Width(), Height(), true, baseGroup);
				if (borderWidth > 0)
				{
					canvas.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderWidth, ref changed);
				}
				dirty = true;
				if (suspendCount == 0 && pressed && IsActive() && !constructing)
				{
					(host as IClickable).SetHitTarget(this, false);
				}
				return;
			}
			group = newGroup;
			canvas.TryInvokeWithIntsAndFlags(Width(), Height(), true, baseGroup);
			if (borderWidth > 0)
			{
				canvas.TryInvokeFourIntsUintRefBool(0, 0, Width(), Height(), borderColor, borderWidth, ref changed);
			}
			dirty = true;
			if (suspendCount == 0 && pressed && IsActive() && !constructing)
			{
				(host as IClickable).SetHitTarget(this, false);
			}
			return;
		}
		// The primary is kept and a new frame was supplied. The secondary slot was already cleared
		// above, so the frame is installed and the pair recomposed with secondaryChanged set.
		if (scaledSecondary == secondary)
		{
			secondary = null;
		}
		else
		{
			secondary.Dispose();
			secondary = null;
		}
		secondary = frame;
		ApplyMode(false, true, mode, mode, false);
	}

	internal void ReplaceSecondary(PixelBuffer frame, bool releasePrimary)
	{
		// Applies frame as the secondary through ReplaceFrameWithGroup, passing the result of
		// Desaturate(9u) rather than frame itself. A compatible frame only drops the primary, and
		// only when releasePrimary asks for it.
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (frame == null)
		{
			if (secondary != null)
			{
				ReplaceFrameWithGroup(null, group, releasePrimary);
			}
		}
		else if (secondary != null)
		{
			if (secondary.IsCompatibleWith(frame))
			{
				if (releasePrimary && primary != null)
				{
					SetFrameWithGroup(null, group);
				}
			}
			else
			{
				ReplaceFrameWithGroup(frame.Desaturate(9u), group, releasePrimary);
			}
		}
		else
		{
			ReplaceFrameWithGroup(frame.Desaturate(9u), group, releasePrimary);
		}
	}

	internal void ReplaceSecondaryWithGroup(PixelBuffer frame, uint newGroup, bool releasePrimary)
	{
		// Like ReplaceSecondary, but with a group. A compatible frame redraws only for a group
		// change, through the mode 0 call or the stored line or frame layout.
		bool changed = false;
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (frame == null)
		{
			if (secondary != null)
			{
				ReplaceFrameWithGroup(null, newGroup, releasePrimary);
				return;
			}
			group = newGroup;
		}
		else if (secondary != null)
		{
			if (secondary.IsCompatibleWith(frame))
			{
				if (releasePrimary)
				{
					if (primary != null)
					{
						SetFrameWithGroup(null, newGroup);
						return;
					}
					if (newGroup != group)
					{
						if (mode == 0u)
						{
							if (canvas == null)
							{
								EnsureCanvas();
							}
							if (!canvas.TryInvokeWithIntsAndOutFlag(scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, ref changed))
							{
								throw new InvalidStateException();
							}
							dirty = changed || dirty;
							if (dirty && suspendCount == 0 && pressed && IsActive() && !constructing)
							{
								(host as IClickable).SetHitTarget(this, false);
							}
						}
						else if (lineMode)
						{
							if (canvas == null)
							{
								EnsureCanvas();
							}
							if (!canvas.TryDrawLine(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, lineFirst, lineSecond, lineThird))
							{
								throw new InvalidStateException();
							}
							dirty = true;
							if (suspendCount == 0 && pressed && IsActive() && !constructing)
							{
								(host as IClickable).SetHitTarget(this, false);
							}
						}
						else
						{
							if (canvas == null)
							{
								EnsureCanvas();
							}
							if (!canvas.TryDrawFrame(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, frameFirst, frameSecond, frameThird))
							{
								throw new InvalidStateException();
							}
							dirty = true;
							if (suspendCount == 0 && pressed && IsActive() && !constructing)
							{
								(host as IClickable).SetHitTarget(this, false);
							}
						}
					}
				}
				else if (newGroup != group)
				{
					if (mode == 0u)
					{
						if (canvas == null)
						{
							EnsureCanvas();
						}
						if (!canvas.TryInvokeWithIntsAndOutFlag(scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, ref changed))
						{
							throw new InvalidStateException();
						}
						dirty = changed || dirty;
						if (dirty && suspendCount == 0 && pressed && IsActive() && !constructing)
						{
							(host as IClickable).SetHitTarget(this, false);
						}
					}
					else if (lineMode)
					{
						if (canvas == null)
						{
							EnsureCanvas();
						}
						if (!canvas.TryDrawLine(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, lineFirst, lineSecond, lineThird))
						{
							throw new InvalidStateException();
						}
						dirty = true;
						if (suspendCount == 0 && pressed && IsActive() && !constructing)
						{
							(host as IClickable).SetHitTarget(this, false);
						}
					}
					else
					{
						if (canvas == null)
						{
							EnsureCanvas();
						}
						if (!canvas.TryDrawFrame(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, frameFirst, frameSecond, frameThird))
						{
							throw new InvalidStateException();
						}
						dirty = true;
						if (suspendCount == 0 && pressed && IsActive() && !constructing)
						{
							(host as IClickable).SetHitTarget(this, false);
						}
					}
				}
			}
			else
			{
				ReplaceFrameWithGroup(frame.Desaturate(9u), newGroup, releasePrimary);
			}
		}
		else
		{
			ReplaceFrameWithGroup(frame.Desaturate(9u), newGroup, releasePrimary);
		}
	}

	internal void SetImage(PixelBuffer frame)
	{
		// Replaces the secondary and always releases the primary.
		ReplaceFrame(frame, true);
	}

	internal void SetImageWithGroup(PixelBuffer frame, uint newGroup)
	{
		ReplaceFrameWithGroup(frame, newGroup, true);
	}

	internal void SetSecondaryImage(PixelBuffer frame)
	{
		ReplaceSecondary(frame, true);
	}

	internal void SetSecondaryImageWithGroup(PixelBuffer frame, uint newGroup)
	{
		ReplaceSecondaryWithGroup(frame, newGroup, true);
	}

	internal void SetImagePair(PixelBuffer primaryFrame, PixelBuffer secondaryFrame, uint newMode)
	{
		SetImagePairCore(primaryFrame, secondaryFrame, group, newMode);
	}

	/// <summary>
	/// Installs both frames and takes ownership of them. Each frame compatible with its stored
	/// buffer is disposed and marked unchanged, and each different frame replaces its buffer.
	/// ApplyMode then recomposes using those change flags.
	/// </summary>
	internal void SetImagePairCore(PixelBuffer primaryFrame, PixelBuffer secondaryFrame, uint newGroup, uint newMode)
	{
		bool firstPair = false;
		bool primaryChanged = true;
		bool secondaryChanged = true;
		if (primaryFrame == null)
		{
			throw new InvalidArgumentException();
		}
		if (secondaryFrame == null)
		{
			throw new InvalidArgumentException();
		}
		// Mode 0 requires equal sizes, as SetMode does.
		if (newMode == 0 && (primaryFrame.GetOriginX() != secondaryFrame.GetOriginX() || primaryFrame.GetOriginY() != secondaryFrame.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (canvas == null)
		{
			EnsureCanvas();
		}
		if (secondary != null)
		{
			if (primary != null)
			{
				firstPair = false;
				if (!primary.IsCompatibleWith(primaryFrame))
				{
					// As in SetFrameWithGroup, an old primary that doubles as its fitted buffer is
					// left for ApplyMode to move into the spare slot.
					if (scaledPrimary == primary)
					{
						primary = null;
					}
					else
					{
						primary.Dispose();
						primary = null;
					}
					primaryChanged = true;
					primary = primaryFrame;
				}
				else
				{
					primaryChanged = false;
					primaryFrame.Dispose();
					primaryFrame = null;
				}
			}
			else
			{
				firstPair = true;
				primaryChanged = true;
				primary = primaryFrame;
			}
			if (!secondary.IsCompatibleWith(secondaryFrame))
			{
				if (scaledSecondary == secondary)
				{
					secondary = null;
				}
				else
				{
					secondary.Dispose();
					secondary = null;
				}
				secondaryChanged = true;
				secondary = secondaryFrame;
			}
			else
			{
				secondaryChanged = false;
				secondaryFrame.Dispose();
				secondaryFrame = null;
			}
		}
		else
		{
			firstPair = true;
			primaryChanged = true;
			secondaryChanged = true;
			primary = primaryFrame;
			secondary = secondaryFrame;
		}
		// Without a previous pair, non-zero modes force a full layout by passing oldMode 0.
		if (firstPair)
		{
			if (newMode == 0)
			{
				ApplyMode(primaryChanged, secondaryChanged, 0u, newMode, false);
			}
			else
			{
				ApplyMode(primaryChanged, secondaryChanged, 0u, newMode, true);
			}
		}
		else
		{
			ApplyMode(primaryChanged, secondaryChanged, mode, newMode, false);
		}
	}

	internal void SetImagePairWithMode(PixelBuffer primaryFrame, PixelBuffer secondaryFrame, uint newMode)
	{
		// Picks the smallest update for the pair. At the same mode: nothing when both frames are
		// compatible, a secondary-only or primary-only replacement when one is, otherwise a full
		// SetImagePairCore. A mode change always takes the full path. Only Desaturate(9u) results
		// are passed on, never the callers' frames.
		if (primaryFrame == null)
		{
			throw new InvalidArgumentException();
		}
		if (secondaryFrame == null)
		{
			throw new InvalidArgumentException();
		}
		if (newMode == 0 && (primaryFrame.GetOriginX() != secondaryFrame.GetOriginX() || primaryFrame.GetOriginY() != secondaryFrame.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (mode == newMode)
		{
			if (primary != null && secondary != null)
			{
				if (primary.IsCompatibleWith(primaryFrame) && secondary.IsCompatibleWith(secondaryFrame))
				{
					return;
				}
				if (primary.IsCompatibleWith(primaryFrame))
				{
					ReplaceFrame(secondaryFrame.Desaturate(9u), false);
					return;
				}
				if (secondary.IsCompatibleWith(secondaryFrame))
				{
					SetFrame(primaryFrame.Desaturate(9u));
					return;
				}
				SetImagePairCore(primaryFrame.Desaturate(9u), secondaryFrame.Desaturate(9u), group, newMode);
				return;
			}
			// A primary without a secondary is an invalid state.
			if (primary != null && secondary == null)
			{
				throw new InvalidStateException();
			}
			if (primary == null && secondary != null)
			{
				if (secondary.IsCompatibleWith(secondaryFrame))
				{
					SetFrame(primaryFrame.Desaturate(9u));
					return;
				}
				SetImagePairCore(primaryFrame.Desaturate(9u), secondaryFrame.Desaturate(9u), group, newMode);
				return;
			}
			SetImagePairCore(primaryFrame.Desaturate(9u), secondaryFrame.Desaturate(9u), group, newMode);
			return;
		}
		SetImagePairCore(primaryFrame.Desaturate(9u), secondaryFrame.Desaturate(9u), group, newMode);
	}

	internal void SetImagePairWithModeCore(PixelBuffer primaryFrame, PixelBuffer secondaryFrame, uint newGroup, uint newMode)
	{
		// Makes the same decisions as SetImagePairWithMode, with an explicit group. When both
		// frames are compatible, only a group change is drawn.
		bool changed = false;
		if (primaryFrame == null)
		{
			throw new InvalidArgumentException();
		}
		if (secondaryFrame == null)
		{
			throw new InvalidArgumentException();
		}
		if (newMode == 0 && (primaryFrame.GetOriginX() != secondaryFrame.GetOriginX() || primaryFrame.GetOriginY() != secondaryFrame.GetOriginY()))
		{
			throw new InvalidArgumentException();
		}
		clipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		scaledClipArea = new System.Drawing.Rectangle(0, 0, 0, 0);
		if (mode == newMode)
		{
			if (primary != null && secondary != null)
			{
				if (primary.IsCompatibleWith(primaryFrame) && secondary.IsCompatibleWith(secondaryFrame))
				{
					if (newGroup != group)
					{
						if (mode == 0u)
						{
							if (canvas == null)
							{
								EnsureCanvas();
							}
							if (!canvas.TryInvokeWithIntsAndOutFlag(scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, ref changed))
							{
								throw new InvalidStateException();
							}
							dirty = changed || dirty;
							if (dirty && suspendCount == 0 && pressed && IsActive() && !constructing)
							{
								(host as IClickable).SetHitTarget(this, false);
							}
						}
						else if (lineMode)
						{
							if (canvas == null)
							{
								EnsureCanvas();
							}
							if (!canvas.TryDrawLine(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, lineFirst, lineSecond, lineThird))
							{
								throw new InvalidStateException();
							}
							dirty = true;
							if (suspendCount == 0 && pressed && IsActive() && !constructing)
							{
								(host as IClickable).SetHitTarget(this, false);
							}
						}
						else
						{
							if (canvas == null)
							{
								EnsureCanvas();
							}
							if (!canvas.TryDrawFrame(scaledPrimary.GetOriginX(), scaledPrimary.GetOriginY(), scaledSecondary.GetOriginX(), scaledSecondary.GetOriginY(), newGroup, frameFirst, frameSecond, frameThird))
							{
								throw new InvalidStateException();
							}
							dirty = true;
							if (suspendCount == 0 && pressed && IsActive() && !constructing)
							{
								(host as IClickable).SetHitTarget(this, false);
							}
						}
					}
					return;
				}
				if (primary.IsCompatibleWith(primaryFrame))
				{
					ReplaceFrameWithGroup(secondaryFrame.Desaturate(9u), newGroup, false);
					return;
				}
				if (secondary.IsCompatibleWith(secondaryFrame))
				{
					SetFrameWithGroup(primaryFrame.Desaturate(9u), newGroup);
					return;
				}
				SetImagePairCore(primaryFrame.Desaturate(9u), secondaryFrame.Desaturate(9u), newGroup, newMode);
				return;
			}
			if (primary != null && secondary == null)
			{
				throw new InvalidStateException();
			}
			if (primary == null && secondary != null)
			{
				if (secondary.IsCompatibleWith(secondaryFrame))
				{
					SetFrameWithGroup(primaryFrame.Desaturate(9u), newGroup);
					return;
				}
				SetImagePairCore(primaryFrame.Desaturate(9u), secondaryFrame.Desaturate(9u), newGroup, newMode);
				return;
			}
			SetImagePairCore(primaryFrame.Desaturate(9u), secondaryFrame.Desaturate(9u), newGroup, newMode);
			return;
		}
		SetImagePairCore(primaryFrame.Desaturate(9u), secondaryFrame.Desaturate(9u), newGroup, newMode);
	}

	internal bool HasSecondaryFrame()
	{
		if (secondary != null)
		{
			return true;
		}
		return false;
	}

	public void Show()
	{
		// Each Show must be matched by an Arrange. While the count is above zero, drawing and
		// repaint requests are held.
		suspendCount++;
	}

	public void Arrange()
	{
		// Going below zero throws. At zero, with a change pending, a null or wrongly sized canvas
		// is rebuilt by EnsureCanvas, which requests a repaint itself whenever it redraws.
		// Otherwise the host is asked to repaint here.
		suspendCount--;
		if (suspendCount < 0)
		{
			throw new InvalidStateException();
		}
		if (suspendCount == 0 && dirty && !constructing)
		{
			if (canvas == null || canvas.GetOriginX() != Width() || canvas.GetOriginY() != Height())
			{
				EnsureCanvas();
				return;
			}
			if (pressed && IsActive())
			{
				(host as IClickable).SetHitTarget(this, false);
			}
		}
	}

	public void SetParent(IControlElement parent)
	{
		// Always throws InvalidStateException.
		throw new InvalidStateException();
	}

	public void SetBackColor(System.Drawing.Color c)
	{
	}

	public int GetKind()
	{
		// Returns the Show nesting depth.
		return suspendCount;
	}

	public bool IsLocked()
	{
		// True only when the view sits at 0,0. IsReadOnly applies the same test.
		System.Drawing.Point point = Location();
		if (point.X == 0 && Location().Y == 0)
		{
			return true;
		}
		return false;
	}

	public bool IsReadOnly()
	{
		System.Drawing.Point point = Location();
		if (point.X == 0 && Location().Y == 0)
		{
			return true;
		}
		return false;
	}

	public void Update()
	{
		// Only the outermost call saves the cursor and switches to the wait cursor. Nested calls
		// only increase the count.
		busyCount++;
		if (busyCount == 1)
		{
			savedCursor = cursor;
			cursor = AppEnvironment.WaitCursor;
		}
	}

	public void Repaint()
	{
		// Unbalanced calls throw once the count goes negative. The saved cursor returns when the
		// last call ends.
		busyCount--;
		if (busyCount < 0)
		{
			throw new InvalidStateException();
		}
		if (busyCount == 0)
		{
			cursor = savedCursor;
		}
	}

	public System.Windows.Forms.Cursor GetCursor()
	{
		// While busy, this reports the cursor that will be restored rather than the wait cursor.
		if (cursor == AppEnvironment.WaitCursor)
		{
			return savedCursor;
		}
		return cursor;
	}

	public void SetCursor(System.Windows.Forms.Cursor newCursor)
	{
		// Null and the wait cursor are rejected. While busy, the new cursor is stored for
		// restoring later instead of replacing the wait cursor.
		if (newCursor == null)
		{
			throw new InvalidArgumentException();
		}
		if (newCursor == AppEnvironment.WaitCursor)
		{
			throw new InvalidArgumentException();
		}
		if (cursor == AppEnvironment.WaitCursor)
		{
			savedCursor = newCursor;
		}
		else
		{
			cursor = newCursor;
		}
	}

	public int GetLayer()
	{
		// Returns the Update nesting depth.
		return busyCount;
	}

	/// <summary>
	/// The item handlers receive the view, and the plain click and resize handlers take no
	/// arguments.
	/// </summary>
	public delegate void ItemClickHandler(OutputView view);

	public delegate void PlainClickHandler();

	public delegate void ItemChangeHandler(OutputView view);

	public delegate void ResizeHandler();
}
