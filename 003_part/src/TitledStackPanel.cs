/// <summary>
/// Stacks a fixed set of CollapsiblePanel sections vertically, sizes the panel to the stack and
/// scrolls it within its parent so the active section stays in view. Section events, OnSizeChanged,
/// UnlockLayout and Arrange all lead into LayoutSections, which repeats placement until two passes
/// in a row change nothing. Panels can be chained through previousPanel and nextPanel. Selection,
/// deactivation and layout locking walk that chain both ways, so selecting a section in one panel
/// deactivates sections in the others. Show/Arrange, LockLayout/UnlockLayout and Update/Repaint are
/// nesting pairs whose counters must stay balanced.
/// </summary>
internal sealed class TitledStackPanel : System.Windows.Forms.Panel, IControlElement, IDockHost
{
	public const int NoIndex = 0;
	/// <summary>
	/// Elements registered through SetParent that implement IPointProbe, kept in insertion order.
	/// They are the only things OnPaint draws, and they receive Show, Arrange, Update and Repaint
	/// along with the sections.
	/// </summary>
	private IPointProbe[] probes;
	/// <summary>
	/// Nesting depth of Update/Repaint. The wait cursor is shown while it is above zero, and
	/// GetLayer reports it.
	/// </summary>
	private int waitDepth;
	/// <summary>
	/// Nesting depth of LockLayout/UnlockLayout. While it is nonzero, LayoutSections returns
	/// without work, and the unlock that brings it back to zero runs a layout.
	/// </summary>
	private int layoutLockCount;
	/// <summary>
	/// Set by FloatPinnedSection and cleared by UnfloatSection. While it is set, LayoutSections
	/// only matches the panel height to the parent, and OnSizeChanged resizes floatingSection
	/// instead of laying out.
	/// </summary>
	private bool isFloating;
	private CollapsiblePanel floatingSection;
	/// <summary>
	/// Pixels by which the stack is shifted upward. Sections are placed starting at y =
	/// -scrollOffset, and LayoutSections keeps the value within the range that keeps the active
	/// section visible.
	/// </summary>
	private int scrollOffset;
	/// <summary>
	/// Chain neighbours. The chain walkers follow these links in each direction until they reach
	/// null.
	/// </summary>
	private TitledStackPanel previousPanel;
	private TitledStackPanel nextPanel;
	/// <summary>
	/// Fixed at construction to the same length as the items array. Every entry is non-null,
	/// because the constructor throws on a null item.
	/// </summary>
	private CollapsiblePanel[] sections;
	/// <summary>
	/// Re-entrancy guard held for the whole of a LayoutSections run. Moving and resizing sections
	/// raises events whose handlers check it and skip nested layouts.
	/// </summary>
	private bool isArranging;
	/// <summary>
	/// Nesting depth of Show/Arrange. GetKind exposes it, and SetParent and OnControlAdded compare
	/// children's GetKind values against it.
	/// </summary>
	private int suspendDepth;
	/// <summary>
	/// Header images built once by BuildImages at the panel width. Each "Inactive" field holds the
	/// inverted and smoothed copy of its active counterpart.
	/// </summary>
	private PixelBuffer redTopImage;
	private PixelBuffer redBottomImage;
	private PixelBuffer darkRedTopImage;
	private PixelBuffer darkRedBottomImage;
	private PixelBuffer silverImage;
	private PixelBuffer grayImage;
	private PixelBuffer redTopInactiveImage;
	private PixelBuffer redBottomInactiveImage;
	private PixelBuffer darkRedTopInactiveImage;
	private PixelBuffer darkRedBottomInactiveImage;
	private PixelBuffer silverInactiveImage;
	private PixelBuffer grayInactiveImage;
	/// <summary>
	/// True if any constructor item AllowsAutoSize. LayoutSections and FloatPinnedSection search
	/// for a CanExpand section only when this is set.
	/// </summary>
	private bool hasAutoSizeSection;
	/// <summary>
	/// Decorations created in the constructor. SetBackColor recolours all four, and OnSizeChanged
	/// moves rightLamp and bottomBar to stay 15 pixels from the right and bottom edges.
	/// </summary>
	private Lamp leftLamp;
	private Lamp rightLamp;
	private StaticBar topBar;
	private StaticBar bottomBar;

	/// <summary>
	/// Guards registry. Register spins on TryEnter until it gets a nonzero token and passes that
	/// token back to Exit.
	/// </summary>
	private static CriticalLock registryLock = new CriticalLock();
	/// <summary>
	/// Records every constructed panel. Free slots are null; when no slot is free the array grows
	/// by 1024.
	/// </summary>
	private static TitledStackPanel[] registry = new TitledStackPanel[1024];
	/// <summary>
	/// Sets each of the initial 1024 slots to null explicitly before any panel registers.
	/// </summary>
	static TitledStackPanel()
	{
		int index;
		for (index = 0; index < registry.Length; index++)
		{
			registry[index] = null;
		}
	}

	/// <summary>
	/// The shorter constructors pass true for each omitted flag.
	/// </summary>
	internal TitledStackPanel(CollapsiblePanel[] items, System.Drawing.Point location, int width) : this(items, location, width, true, true, true)
	{
	}

	internal TitledStackPanel(CollapsiblePanel[] items, System.Drawing.Point location, int width, bool enabled) : this(items, location, width, enabled, true, true)
	{
	}

	internal TitledStackPanel(CollapsiblePanel[] items, System.Drawing.Point location, int width, bool enabled, bool visible) : this(items, location, width, enabled, visible, true)
	{
	}

	/// <summary>
	/// Mirrors the collapseOthers constructor argument. When it is false, ExpandSection neither
	/// collapses the other sections nor runs Collapse2 on the target.
	/// </summary>
	private bool autoCollapse = true;
	/// <summary>
	/// The cursor that Repaint restores when waitDepth returns to zero. While waiting, SetCursor
	/// stores new cursors here.
	/// </summary>
	private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;
	/// <summary>
	/// The cursor applied to the control by WndProc when message 32 arrives.
	/// </summary>
	private System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursors.Default;
	/// <summary>
	/// OnControlAdded accepts child controls only while this is true, so sections can be added only
	/// from the constructor.
	/// </summary>
	private bool isConstructing = true;
	/// <summary>
	/// Changed only by Deactivate and Reset, each together with Visible. IsPressed returns it, and
	/// layout, painting and invalidation require it.
	/// </summary>
	private bool shown = true;
	/// <summary>
	/// Changed only by BeginDrag and EndDrag, each together with Enabled. IsDragging returns it.
	/// </summary>
	private bool enabledState = true;
	/// <summary>
	/// The most recent mouse-down arguments. OnMouseUp resets this to a left click at (-1, -1).
	/// </summary>
	private System.Windows.Forms.MouseEventArgs lastMouseDown = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -1, -1, 0);
	/// <summary>
	/// Builds the panel, adopts the items as child sections in array order, then runs the first
	/// layout and registers the panel. Throws if the width is below AppEnvironment.LayoutBandP, if
	/// items is null or empty, or if any item is null.
	/// </summary>
	internal TitledStackPanel(CollapsiblePanel[] items, System.Drawing.Point location, int width, bool enabled, bool visible, bool collapseOthers)
	{
		if (width < AppEnvironment.LayoutBandP)
		{
			throw new InvalidArgumentException();
		}
		if (items == null || items.Length == 0)
		{
			throw new InvalidArgumentException();
		}
		// Opens the outer Show level. The Arrange call after UnlockLayout closes it, so layout and
		// ResumeLayout wait until the sections are attached.
		this.Show();

		this.isConstructing = true;
		this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
		this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
		this.DoubleBuffered = true;
		this.autoCollapse = collapseOthers;

		// Raises layoutLockCount to 1, which also opens a second Show level, so suspendDepth is 2
		// while the sections are added.
		this.LockLayout();

		// Both lamps are 15 pixels wide and as tall as the primary screen's working area. The
		// right lamp starts at the current width minus 15, and OnSizeChanged moves it again after
		// each resize.
		this.leftLamp = Lamp.CreateInternal(this, new System.Drawing.Point(0, 0), System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height, true, true, 15);
		this.rightLamp = Lamp.CreateInternal(this, new System.Drawing.Point(this.Width() - 15, 0), System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height, true, true, 15);
		// Both bars are 15 pixels tall and as wide as the primary screen's working area. The
		// bottom bar is placed 15 pixels above the current bottom edge.
		this.topBar = global::StaticBar.Create(this, new System.Drawing.Point(0, 0), System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width, true, true, 15);
		this.bottomBar = global::StaticBar.Create(this, new System.Drawing.Point(0, this.Height() - 15), System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width, true, true, 15);

		this.BackColor = global::CollapsiblePanel.DarkText;
		this.leftLamp.SetBackColor(global::CollapsiblePanel.DarkText);
		this.rightLamp.SetBackColor(global::CollapsiblePanel.DarkText);
		this.topBar.SetBackColor(global::CollapsiblePanel.DarkText);
		this.bottomBar.SetBackColor(global::CollapsiblePanel.DarkText);
		this.Margin = new System.Windows.Forms.Padding(0);
		this.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.SetLocation(location);
		// The starting height of 26 is also the smallest height SetTop accepts. LayoutSections
		// later replaces it with the stack height.
		this.SetSize(new System.Drawing.Size(width, 26));
		this.AutoSize = false;
		this.AutoScroll = false;

		// BuildImages reads base.Width, so it must come after SetSize for the header images to
		// match the requested width.
		this.BuildImages();
		this.sections = new CollapsiblePanel[items.Length];
		for (int index = 0; index < items.Length; index++)
		{
			if (items[index] != null)
			{
				// Each section is brought to the panel width before it is attached, using its
				// SetLeft.
				if (items[index].Width() != width)
				{
					items[index].SetLeft(width);
				}
				if (items[index].AllowsAutoSize())
				{
					this.hasAutoSizeSection = true;
				}
				((System.Windows.Forms.Control)items[index]).VisibleChanged += new System.EventHandler(this.OnSectionVisibleChanged);
				((System.Windows.Forms.Control)items[index]).SizeChanged += new System.EventHandler(this.OnSectionSizeChanged);
				((System.Windows.Forms.Control)items[index]).LocationChanged += new System.EventHandler(this.OnSectionLocationChanged);
				// Each section's event handlers are hooked before SetParent adds it as a child. A
				// later null item throws, leaving the earlier sections already subscribed and
				// parented.
				this.sections[index] = items[index];
				// Adds the section as a child control. This has to happen while isConstructing is
				// true, because OnControlAdded rejects additions at any other time.
				this.SetParent(items[index]);
			}
			else
			{
				throw new InvalidStateException();
			}
		}

		this.SetVisible(enabled);
		this.SetEnabled(visible);
		// Drops the layout lock to zero, which runs LayoutSections and closes the Show level
		// opened by LockLayout. The next Arrange brings suspendDepth from 1 to 0, which runs a
		// final layout, resumes WinForms layout and may invalidate the panel.
		this.UnlockLayout();
		this.Arrange();
		TitledStackPanel.Register(this);
		// Cleared last, so from here on OnControlAdded throws on any new child.
		this.isConstructing = false;
	}

	/// <summary>
	/// Stores the panel in the first free registry slot, growing the array when every slot is
	/// taken. Exceptions raised after the lock is taken, including the one for a panel already
	/// present, release the lock in the catch block and go no further.
	/// </summary>
	private static void Register(TitledStackPanel panel)
	{
		int token = 0;
		TitledStackPanel[] oldRegistry = null;
		if (panel == null)
		{
			throw new InvalidArgumentException();
		}
		try
		{
			do
			{
				// Spins until TryEnter hands out a nonzero token. The token is both the proof of
				// ownership and the argument Exit needs.
				TitledStackPanel.registryLock.TryEnter(ref token);
			} while (token == 0);
			int index;
			// A full scan for the same panel comes first, so a panel is never stored twice.
			for (index = 0; index < TitledStackPanel.registry.Length; index++)
			{
				if (TitledStackPanel.registry[index] == panel)
				{
					throw new InvalidStateException();
				}
			}
			int freeIndex;
			// Reuses the lowest null slot and releases the lock before returning.
			for (freeIndex = 0; freeIndex < TitledStackPanel.registry.Length; freeIndex++)
			{
				if (TitledStackPanel.registry[freeIndex] == null)
				{
					TitledStackPanel.registry[freeIndex] = panel;
					TitledStackPanel.registryLock.Exit(token);
					return;
				}
			}
			// No slot was free. For example, a full 1024-slot array becomes 2048 slots: entries 0
			// to 1023 are copied, the panel goes into slot 1024, and slots 1025 to 2047 are set to
			// null.
			oldRegistry = TitledStackPanel.registry;
			TitledStackPanel.registry = new TitledStackPanel[oldRegistry.Length + 1024];
			int copyIndex;
			for (copyIndex = 0; copyIndex < oldRegistry.Length; copyIndex++)
			{
				TitledStackPanel.registry[copyIndex] = oldRegistry[copyIndex];
				// Each old slot is cleared as it is copied, so the discarded array holds no
				// references to panels.
				oldRegistry[copyIndex] = null;
			}
			TitledStackPanel.registry[oldRegistry.Length] = panel;
			int clearIndex;
			for (clearIndex = oldRegistry.Length + 1; clearIndex < TitledStackPanel.registry.Length; clearIndex++)
			{
				TitledStackPanel.registry[clearIndex] = null;
			}
			oldRegistry = null;
			TitledStackPanel.registryLock.Exit(token);
		}
		catch (System.Exception)
		{
			// A zero token means the lock was never acquired, so Exit is called only for a real
			// token.
			if (token != 0)
			{
				TitledStackPanel.registryLock.Exit(token);
			}
		}
	}

	private void PrepareRepaint()
	{
		return;
	}

	/// <summary>
	/// Calls DisableInteraction on the sections in order. The loop is bounded by the child control
	/// count; UpdateSections is the EnableInteraction counterpart.
	/// </summary>
	internal void RefreshSectionImages()
	{
		int index;
		for (index = 0; index < ((System.Windows.Forms.Layout.ArrangedElementCollection)this.Controls).Count; index++)
		{
			this.sections[index].DisableInteraction();
		}
	}

	internal void UpdateSections()
	{
		int index;
		for (index = 0; index < ((System.Windows.Forms.Layout.ArrangedElementCollection)this.Controls).Count; index++)
		{
			this.sections[index].EnableInteraction();
		}
	}

	/// <summary>
	/// QueryCapture is consulted only for sections whose HasCapture is true. The first section
	/// answering yes to both ends the scan with true.
	/// </summary>
	private bool HasCapturingSection()
	{
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index].HasCapture())
			{
				if (this.sections[index].QueryCapture())
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Walks from the element, or from a TextButton's host control, up the parent chain to the
	/// first CollapsiblePanel, whose parent must be a TitledStackPanel. That section is put into
	/// the inner-on state. If that reports a change, every section after it is put into the
	/// inner-off state and the matching exit routine runs. A null element, an unsupported type, no
	/// CollapsiblePanel ancestor, or a CollapsiblePanel hosted elsewhere all throw.
	/// </summary>
	internal static void ActivateSection(IControlElement element)
	{
		System.Windows.Forms.Control control = null;
		TitledStackPanel panel = null;
		bool capturing = false;
		if (element != null)
		{
			// A TextButton is accepted even when it is not a Control, and is replaced by its host
			// control before the walk.
			if (element is System.Windows.Forms.Control || element is TextButton)
			{
				if (element is TextButton)
				{
					control = ((TextButton)element).GetHostControl();
				}
				else
				{
					control = (System.Windows.Forms.Control)element;
				}

				while (true)
				{
					if (control is CollapsiblePanel)
					{
						if (control.Parent != null && control.Parent is TitledStackPanel)
						{
							panel = (TitledStackPanel)control.Parent;
							// Whether any section of the owning panel holds capture is computed
							// once and passed both to the target and to the sections after it.
							capturing = panel.HasCapturingSection();
							if (((CollapsiblePanel)control).ApplyInnerState(true, capturing))
							{
								panel.ApplyStateAfter((CollapsiblePanel)control, capturing);
								// With capture active the section leaves through ExitPopupEntry,
								// otherwise through ExitCaptureEntry.
								if (capturing)
								{
									(control as CollapsiblePanel).ExitPopupEntry();
								}
								else
								{
									(control as CollapsiblePanel).ExitCaptureEntry();
								}
							}
							return;
						}
						else
						{
							throw new InvalidStateException();
						}
					}
					if (control.Parent == null)
					{
						break;
					}
					control = control.Parent;
				}
				// Reached when the walk hits a control without a parent before finding a
				// CollapsiblePanel.
				throw new InvalidStateException();
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		else
		{
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Puts into the inner-off state only the sections that follow the given one in array order.
	/// For sections [A, B, C] and section B, only C is changed. A section not in this panel throws
	/// only after the loop, by which time no section has been touched.
	/// </summary>
	private void ApplyStateAfter(CollapsiblePanel section, bool capturing)
	{
		bool found = false;
		if (section == null)
		{
			throw new InvalidArgumentException();
		}
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (found)
			{
				this.sections[index].ApplyInnerState(false, capturing);
			}
			if (this.sections[index] == section)
			{
				found = true;
			}
		}
		if (!found)
		{
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Renders all twelve header images at the current width and a height of 26. The four red
	/// images share one bitmap and the two grey ones a second; each render repaints the whole
	/// bitmap before it is handed to PooledBitmap. If anything throws, the current bitmap is
	/// disposed and the exception goes no further, so images not yet built stay null.
	/// </summary>
	private void BuildImages()
	{
		System.Drawing.Bitmap bitmap = null;
		try
		{
			bitmap = new System.Drawing.Bitmap(base.Width, 26);
			System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), ((System.Drawing.Image)bitmap).Size);
			// Top variants are outlined with BuildTopRightPath and bottom variants with
			// BuildAllCornersPath. Each pair differs only in its gradient colours and fallback
			// brush.
			this.redTopImage = TitledStackPanel.RenderHeaderImage(bitmap, bounds, System.Drawing.Color.FromArgb(255, 0, 0), System.Drawing.Color.FromArgb(140, 0, 0), System.Drawing.Brushes.Red, global::CollapsiblePanel.BuildTopRightPath);
			this.redBottomImage = TitledStackPanel.RenderHeaderImage(bitmap, bounds, System.Drawing.Color.FromArgb(255, 0, 0), System.Drawing.Color.FromArgb(140, 0, 0), System.Drawing.Brushes.Red, global::CollapsiblePanel.BuildAllCornersPath);
			this.darkRedTopImage = TitledStackPanel.RenderHeaderImage(bitmap, bounds, System.Drawing.Color.FromArgb(110, 0, 0), System.Drawing.Color.FromArgb(15, 0, 0), System.Drawing.Brushes.DarkRed, global::CollapsiblePanel.BuildTopRightPath);
			this.darkRedBottomImage = TitledStackPanel.RenderHeaderImage(bitmap, bounds, System.Drawing.Color.FromArgb(110, 0, 0), System.Drawing.Color.FromArgb(15, 0, 0), System.Drawing.Brushes.DarkRed, global::CollapsiblePanel.BuildAllCornersPath);
			((System.Drawing.Image)bitmap).Dispose();

			bitmap = new System.Drawing.Bitmap(base.Width, 26);
			bounds = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), ((System.Drawing.Image)bitmap).Size);
			// The silver and grey variants both use BuildBottomRightPath.
			this.silverImage = TitledStackPanel.RenderHeaderImage(bitmap, bounds, System.Drawing.Color.FromArgb(215, 215, 215), System.Drawing.Color.FromArgb(35, 35, 35), System.Drawing.Brushes.Silver, global::CollapsiblePanel.BuildBottomRightPath);
			this.grayImage = TitledStackPanel.RenderHeaderImage(bitmap, bounds, System.Drawing.Color.FromArgb(150, 150, 150), System.Drawing.Color.FromArgb(5, 5, 5), System.Drawing.Brushes.Gray, global::CollapsiblePanel.BuildBottomRightPath);
			((System.Drawing.Image)bitmap).Dispose();

			// Each inactive image is produced by inverting its active image and then calling
			// Smooth(false) on the copy.
			this.redTopInactiveImage = this.redTopImage.Invert();
			this.redTopInactiveImage.Smooth(false);
			this.redBottomInactiveImage = this.redBottomImage.Invert();
			this.redBottomInactiveImage.Smooth(false);
			this.darkRedTopInactiveImage = this.darkRedTopImage.Invert();
			this.darkRedTopInactiveImage.Smooth(false);
			this.darkRedBottomInactiveImage = this.darkRedBottomImage.Invert();
			this.darkRedBottomInactiveImage.Smooth(false);
			this.silverInactiveImage = this.silverImage.Invert();
			this.silverInactiveImage.Smooth(false);
			this.grayInactiveImage = this.grayImage.Invert();
			this.grayInactiveImage.Smooth(false);
		}
		catch (System.Exception)
		{
			if (bitmap != null)
			{
				((System.Drawing.Image)bitmap).Dispose();
			}
		}
	}

	/// <summary>
	/// Fills the bitmap with a vertical gradient from topColor to bottomColor, outlines it with a
	/// black path, and converts the result through PooledBitmap. If the gradient fails,
	/// fallbackBrush fills instead. If the outline fails, it is omitted and its path and pen are
	/// disposed. The Graphics object is disposed on every path through the method.
	/// </summary>
	private static PixelBuffer RenderHeaderImage(System.Drawing.Bitmap bitmap, System.Drawing.Rectangle bounds, System.Drawing.Color topColor, System.Drawing.Color bottomColor, System.Drawing.Brush fallbackBrush, System.Func<System.Drawing.Rectangle, int, System.Drawing.Drawing2D.GraphicsPath> buildBorder)
	{
		System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage((System.Drawing.Image)bitmap);
		System.Drawing.Brush brush = null;
		System.Drawing.Pen pen = null;
		System.Drawing.Drawing2D.GraphicsPath path = null;
		try
		{
			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			try
			{
				brush = new System.Drawing.Drawing2D.LinearGradientBrush(bounds, topColor, bottomColor, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
				// The fill extends one pixel beyond every edge, from (-1, -1) at width + 2 and
				// height + 2, so the antialiased fill covers the border pixels as well.
				graphics.FillRectangle(brush, -1, -1, ((System.Drawing.Image)bitmap).Width + 2, ((System.Drawing.Image)bitmap).Height + 2);
				brush.Dispose();
			}
			catch (System.Exception)
			{
				if (brush != null)
				{
					try
					{
						brush.Dispose();
					}
					catch (System.Exception)
					{
					}
				}
				graphics.FillRectangle(fallbackBrush, -1, -1, ((System.Drawing.Image)bitmap).Width + 2, ((System.Drawing.Image)bitmap).Height + 2);
			}
			try
			{
				// The path builder receives the full bounds and 13. The 7-pixel pen is centred on
				// the path, so 3.5 pixels of the stroke fall on each side of it.
				path = buildBorder(bounds, 13);
				pen = new System.Drawing.Pen(System.Drawing.Color.Black, 7f);
				pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;
				graphics.DrawPath(pen, path);
				path.Dispose();
				path = null;
				pen.Dispose();
				pen = null;
			}
			catch (System.Exception)
			{
				if (path != null)
				{
					try
					{
						path.Dispose();
					}
					catch (System.Exception)
					{
					}
				}
				if (pen != null)
				{
					try
					{
						pen.Dispose();
					}
					catch (System.Exception)
					{
					}
				}
			}
			graphics.Flush();
		}
		finally
		{
			graphics.Dispose();
		}
		return global::PooledBitmap.CreateFromBitmapOptional(0u, bitmap, false);
	}

	/// <summary>
	/// The twelve getters hand out the stored buffers directly. A getter returns null when
	/// BuildImages stopped before reaching its image.
	/// </summary>
	internal PixelBuffer GetRedTopImage()
	{
		return this.redTopImage;
	}

	internal PixelBuffer GetRedBottomImage()
	{
		return this.redBottomImage;
	}

	internal PixelBuffer GetDarkRedTopImage()
	{
		return this.darkRedTopImage;
	}

	internal PixelBuffer GetDarkRedBottomImage()
	{
		return this.darkRedBottomImage;
	}

	internal PixelBuffer GetSilverImage()
	{
		return this.silverImage;
	}

	internal PixelBuffer GetGrayImage()
	{
		return this.grayImage;
	}


	internal PixelBuffer GetRedTopInactiveImage()
	{
		return this.redTopInactiveImage;
	}

	internal PixelBuffer GetRedBottomInactiveImage()
	{
		return this.redBottomInactiveImage;
	}

	internal PixelBuffer GetDarkRedTopInactiveImage()
	{
		return this.darkRedTopInactiveImage;
	}

	internal PixelBuffer GetDarkRedBottomInactiveImage()
	{
		return this.darkRedBottomInactiveImage;
	}

	internal PixelBuffer GetSilverInactiveImage()
	{
		return this.silverInactiveImage;
	}

	internal PixelBuffer GetGrayInactiveImage()
	{
		return this.grayInactiveImage;
	}

	/// <summary>
	/// Method forms of the Control Location, Size, Width and Height properties, used through
	/// IControlElement.
	/// </summary>
	public new System.Drawing.Point Location()
	{
		return ((System.Windows.Forms.Control)this).Location;
	}

	public System.Drawing.Size ElementSize()
	{
		return ((System.Windows.Forms.Control)this).Size;
	}

	public void SetLocation(System.Drawing.Point location)
	{
		((System.Windows.Forms.Control)this).Location = location;
	}

	/// <summary>
	/// Does nothing when both dimensions already match. Otherwise width and height are set inside
	/// one Show/Arrange bracket, so the Arrange calls inside SetLeft and SetTop stay above depth
	/// zero, and only the closing Arrange can reach the layout and ResumeLayout step.
	/// </summary>
	public void SetSize(System.Drawing.Size size)
	{
		if (size.Width != this.Width() || size.Height != this.Height())
		{
			this.Show();
			this.SetLeft(size.Width);
			this.SetTop(size.Height);
			this.Arrange();
		}
	}

	/// <summary>
	/// Sets the control's Width, rejecting values below AppEnvironment.LayoutBandP. An unchanged
	/// width causes no Show/Arrange cycle.
	/// </summary>
	public void SetLeft(int width)
	{
		if (width < AppEnvironment.LayoutBandP)
		{
			throw new InvalidArgumentException();
		}
		if (width != this.Width())
		{
			this.Show();
			((System.Windows.Forms.Control)this).Width = width;
			this.Arrange();
		}
	}

	/// <summary>
	/// Sets the control's Height. Values below 26, the header image height, are rejected, and an
	/// unchanged height causes nothing.
	/// </summary>
	public void SetTop(int height)
	{
		if (height < 26)
		{
			throw new InvalidArgumentException();
		}
		if (height != this.Height())
		{
			this.Show();
			((System.Windows.Forms.Control)this).Height = height;
			this.Arrange();
		}
	}

	public new int Width()
	{
		return ((System.Windows.Forms.Control)this).Width;
	}

	public new int Height()
	{
		return ((System.Windows.Forms.Control)this).Height;
	}

	public bool IsPressed()
	{
		return this.shown;
	}

	/// <summary>
	/// Sets shown and Visible to true together when shown is false. Reset clears both, Activate
	/// switches to the opposite state, and SetEnabled picks one of the two.
	/// </summary>
	public void Deactivate()
	{
		if (!this.shown)
		{
			this.shown = true;
			((System.Windows.Forms.Control)this).Visible = true;
		}
	}

	public void Reset()
	{
		if (this.shown)
		{
			this.shown = false;
			((System.Windows.Forms.Control)this).Visible = false;
		}
	}

	public void Activate()
	{
		if (!this.shown)
		{
			this.Deactivate();
		}
		else
		{
			this.Reset();
		}
	}

	public void SetEnabled(bool value)
	{
		if (value)
		{
			this.Deactivate();
		}
		else
		{
			this.Reset();
		}
	}

	public bool IsEnabled()
	{
		return ((System.Windows.Forms.Control)this).Enabled;
	}

	public bool IsActive()
	{
		return ((System.Windows.Forms.Control)this).Visible;
	}

	public bool IsDragging()
	{
		return this.enabledState;
	}

	/// <summary>
	/// Sets enabledState and the control's Enabled to true together. EndDrag clears both, Collapse
	/// switches between them, and SetVisible picks one.
	/// </summary>
	public void BeginDrag()
	{
		if (!this.enabledState)
		{
			this.enabledState = true;
			((System.Windows.Forms.Control)this).Enabled = true;
		}
	}

	public void EndDrag()
	{
		if (this.enabledState)
		{
			this.enabledState = false;
			((System.Windows.Forms.Control)this).Enabled = false;
		}
	}

	public void Collapse()
	{
		if (!this.enabledState)
		{
			this.BeginDrag();
		}
		else
		{
			this.EndDrag();
		}
	}

	public void SetVisible(bool value)
	{
		if (value)
		{
			this.BeginDrag();
		}
		else
		{
			this.EndDrag();
		}
	}

	/// <summary>
	/// Child removal always throws and never reaches the base class, so sections stay attached for
	/// the panel's lifetime.
	/// </summary>
	protected override void OnControlRemoved(System.Windows.Forms.ControlEventArgs e)
	{
		throw new InvalidStateException();
	}

	/// <summary>
	/// Accepts only CollapsiblePanel children added during construction, and only when their
	/// GetKind matches this panel's Show/Arrange depth. A rendering IDisplayable must be one level
	/// deeper, and any other child must be at exactly the same depth. For example, at suspendDepth
	/// 2 a section that can render must report 3. The base handler runs before the checks.
	/// </summary>
	protected override void OnControlAdded(System.Windows.Forms.ControlEventArgs e)
	{
		base.OnControlAdded(e);
		if (e.Control != null)
		{
			if ((object)e.Control is CollapsiblePanel)
			{
				if (this.isConstructing)
				{
					if (this.suspendDepth != ((IControlElement)e.Control).GetKind() && !(e.Control is IDisplayable))
					{
						throw new InvalidStateException();
					}
					if (this.suspendDepth != ((IControlElement)e.Control).GetKind() - 1 && e.Control is IDisplayable)
					{
						if (((IDisplayable)e.Control).CanRender())
						{
							throw new InvalidStateException();
						}
					}
					if (this.suspendDepth != ((IControlElement)e.Control).GetKind() && e.Control is IDisplayable && !((IDisplayable)e.Control).CanRender())
					{
						throw new InvalidStateException();
					}
				}
				else
				{
					throw new InvalidStateException();
				}
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		else
		{
			throw new InvalidStateException();
		}
	}


	protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
	{
		// A copy is kept because the base call can pass the same arguments on to other handlers.
		this.lastMouseDown = new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
		base.OnMouseDown(e);
	}

	protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
	{
		base.OnMouseUp(e);
		// The reset happens after the base handler, so handlers running during mouse-up still see
		// the pressed position.
		this.lastMouseDown = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -1, -1, 0);
	}

	protected override void OnClick(System.EventArgs e)
	{
		base.OnClick(e);
	}

	protected override void OnDoubleClick(System.EventArgs e)
	{
		base.OnDoubleClick(e);
	}

	/// <summary>
	/// A location change of one of this panel's sections triggers a full relayout unless a layout
	/// is already running. Senders whose parent is another control are ignored; a null or
	/// non-section sender throws.
	/// </summary>
	private void OnSectionLocationChanged(object sender, System.EventArgs e)
	{
		CollapsiblePanel section = null;
		if (sender != null)
		{
			if (sender is CollapsiblePanel)
			{
				section = (CollapsiblePanel)sender;
				if (section.Parent == this)
				{
					if (!this.isArranging)
					{
						// No section is passed here, so the layout does not expand the other
						// sections in the chain.
						this.LayoutSections(null);
					}
					return;
				}
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		else
		{
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// The section is passed to LayoutSections only when it IsPressed, IsActive, is not in the
	/// collapsed state and is not nested-open. Those are exactly the conditions ExpandOthersInChain
	/// requires, and it throws otherwise.
	/// </summary>
	private void OnSectionSizeChanged(object sender, System.EventArgs e)
	{
		CollapsiblePanel section = null;
		if (sender != null)
		{
			if (sender is CollapsiblePanel)
			{
				section = (CollapsiblePanel)sender;
				if (section.Parent == this)
				{
					if (!this.isArranging)
					{
						if (!section.IsPressed() || !section.IsActive() || section.IsCollapsedState() || section.IsNestedOpen())
						{
							this.LayoutSections(null);
						}
						else
						{
							this.LayoutSections(section);
						}
					}
					return;
				}
				else
				{
					return;
				}
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		else
		{
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Same routing as a size change. A section whose parent is not this panel is ignored, and a
	/// null or non-section sender throws.
	/// </summary>
	private void OnSectionVisibleChanged(object sender, System.EventArgs e)
	{
		CollapsiblePanel section = null;
		if (sender != null)
		{
			if (sender is CollapsiblePanel)
			{
				section = (CollapsiblePanel)sender;
				if (section.Parent == this)
				{
					if (!this.isArranging)
					{
						if (!section.IsPressed() || !section.IsActive() || section.IsCollapsedState() || section.IsNestedOpen())
						{
							this.LayoutSections(null);
						}
						else
						{
							this.LayoutSections(section);
						}
					}
					return;
				}
				else
				{
					return;
				}
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		else
		{
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Enforces a minimum width of AppEnvironment.LayoutMetric01 + 6 by calling SetLeft, which
	/// changes the size again and re-enters this handler with the corrected width.
	/// </summary>
	protected override void OnSizeChanged(System.EventArgs e)
	{
		base.OnSizeChanged(e);
		if (this.Width() < AppEnvironment.LayoutMetric01 + 6)
		{
			this.SetLeft(AppEnvironment.LayoutMetric01 + 6);
		}
		else if (!this.isFloating)
		{
			if (!this.isArranging)
			{
				this.LayoutSections(null);
			}
			// Null checks are needed because the lamps and bars do not exist until the constructor
			// creates them, while size events can come earlier.
			if (this.rightLamp != null)
			{
				this.rightLamp.SetLocation(new System.Drawing.Point(this.Width() - 15, 0));
			}
			if (this.bottomBar != null)
			{
				this.bottomBar.SetLocation(new System.Drawing.Point(0, this.Height() - 15));
			}
		}
		else
		{
			// A floating section overhangs the panel by 3 pixels on each side and 26 above and
			// below the parent height. With width 200 and parent height 400 it becomes 206 by 452,
			// placed at (-3, -26) by FloatPinnedSection.
			this.floatingSection.SetSize(new System.Drawing.Size(this.Width() + 6, ((System.Windows.Forms.Control)this).Parent.Height + 26 + 26));
		}
	}

	/// <summary>
	/// Relayout follows the panel becoming visible only if shown is set; a layout already running
	/// is left alone.
	/// </summary>
	protected override void OnVisibleChanged(System.EventArgs e)
	{
		base.OnVisibleChanged(e);
		if (this.shown && !this.isArranging)
		{
			this.LayoutSections(null);
		}
	}

	/// <summary>
	/// Runs only when the panel is not floating, is shown and Visible, has no layout lock and is
	/// not already arranging. It repeats passes that stretch one expandable section, choose
	/// scrollOffset, place the sections and set the panel height, and stops after two consecutive
	/// passes that change nothing. A floating panel only matches its height to the parent.
	/// </summary>
	private void LayoutSections(CollapsiblePanel changed)
	{
		int top = 0;
		bool changedAny = false;
		bool stable = false;
		CollapsiblePanel stretched = null;
		bool hasStretchable = false;
		int total = 0;
		int available = 0;
		int activeTop = 0;
		CollapsiblePanel active = null;
		if (!this.isFloating)
		{
			if (this.IsPressed() && this.IsActive())
			{
				if (this.layoutLockCount == 0)
				{
					if (!this.isArranging)
					{
						// Raised before any section is touched, so the events raised by the moves
						// below do not start nested layouts. It stays set through the final
						// Arrange, whose own zero-depth LayoutSections call is then skipped.
						this.isArranging = true;
						this.Show();
						if (changed != null)
						{
							// Passing a section first expands the other sections in every panel of
							// the chain, which is why the callers check its state beforehand.
							this.ExpandOthersInChain(changed);
						}
						while (true)
						{
							changedAny = false;
							if (this.sections != null)
							{
								if (this.hasAutoSizeSection)
								{
									hasStretchable = false;
									int checkIndex;
									for (checkIndex = 0; checkIndex < this.sections.Length; checkIndex++)
									{
										if (this.sections[checkIndex].CanExpand())
										{
											hasStretchable = true;
											break;
										}
									}
								}
								else
								{
									hasStretchable = false;
								}
								if (hasStretchable)
								{
									total = 0;
									stretched = null;
									int stretchIndex;
									// The first CanExpand section becomes the stretched one and
									// counts at its minimum height. Later expandable sections are
									// reset and counted at their height, and other sections count
									// only if IsPressed.
									for (stretchIndex = 0; stretchIndex < this.sections.Length; stretchIndex++)
									{
										if (this.sections[stretchIndex].CanExpand())
										{
											if (stretched != null)
											{
												this.sections[stretchIndex].ResetExpandedHeight();
												total += this.sections[stretchIndex].Height();
											}
											else
											{
												stretched = this.sections[stretchIndex];
												total += stretched.GetMinimumHeight();
											}
										}
										else
										{
											if (this.sections[stretchIndex].IsPressed())
											{
												total += this.sections[stretchIndex].Height();
											}
										}
									}
									// With no parent, or a parent no taller than the stack, the
									// stretched section is reset. Otherwise it absorbs the spare
									// room: for a parent of 500 and a total of 320 that includes a
									// minimum of 40, it gets 40 + 180 = 220, and the stack fills
									// 500.
									if (this.Parent == null || ((IControlElement)this.Parent).Height() <= total)
									{
										stretched.ResetExpandedHeight();
									}
									else
									{
										available = ((IControlElement)this.Parent).Height() - total;
										total += available;
										stretched.SetExpandedHeight(stretched.GetMinimumHeight() + available);
									}
								}
								active = null;
								total = 0;
								activeTop = 0;
								int sumIndex;
								// Sums the heights of the sections that IsPressed and records the
								// top offset of the one section that IsActive2. A second active
								// section throws.
								for (sumIndex = 0; sumIndex < this.sections.Length; sumIndex++)
								{
									if (this.sections[sumIndex].IsPressed())
									{
										if (this.sections[sumIndex].IsActive2())
										{
											if (active != null)
											{
												throw new InvalidStateException();
											}
											active = this.sections[sumIndex];
											activeTop = total;
										}
										total += this.sections[sumIndex].Height();
									}
								}
								// At least one pressed section with a positive height must exist.
								if (total <= 0)
								{
									throw new InvalidStateException();
								}
								if (this.scrollOffset < 0)
								{
									this.scrollOffset = 0;
									changedAny = true;
								}
								if (this.Parent != null)
								{
									available = ((IControlElement)this.Parent).Height();
									// Scrolling happens only when the stack is taller than the
									// parent. First the bottom of the stack is kept at or below
									// the parent's bottom: with total 800, available 500 and
									// offset 400, only 400 pixels would remain, so the offset
									// becomes 300.
									if (total > available)
									{
										if (total - this.scrollOffset < available)
										{
											this.scrollOffset = total - available;
											changedAny = true;
										}
										if (active != null)
										{
											// If the active section's top is above the view,
											// scroll so its top lines up with the top of the view.
											if (activeTop - this.scrollOffset < 0)
											{
												this.scrollOffset = activeTop;
												changedAny = true;
											}
											else if (activeTop + active.Height() - this.scrollOffset >= available)
											{
												// When the active section is last in the stack, its
												// bottom is aligned with the view if it fits,
												// otherwise its top.
												if (activeTop + active.Height() == total)
												{
													if (active.Height() <= available)
													{
														if (this.scrollOffset != activeTop + active.Height() - available)
														{
															this.scrollOffset = activeTop + active.Height() - available;
															changedAny = true;
														}
													}
													else if (this.scrollOffset != activeTop)
													{
														this.scrollOffset = activeTop;
														changedAny = true;
													}
												}
												else if (active.Height() + 27 <= available)
												{
													if (this.scrollOffset != activeTop + active.Height() + 26 - available)
													{
														this.scrollOffset = activeTop + active.Height() + 26 - available;
														changedAny = true;
													}
												}
												else if (active.Height() + 2 <= available)
												{
													if (this.scrollOffset != activeTop + active.Height() + 1 - available)
													{
														this.scrollOffset = activeTop + active.Height() + 1 - available;
														changedAny = true;
													}
												}
												else if (active.Height() <= available)
												{
													if (this.scrollOffset != activeTop + active.Height() - available)
													{
														this.scrollOffset = activeTop + active.Height() - available;
														changedAny = true;
													}
												}
												else if (this.scrollOffset != activeTop)
												{
													this.scrollOffset = activeTop;
													changedAny = true;
												}
											}
										}
									}
									else if (this.scrollOffset != 0)
									{
										this.scrollOffset = 0;
										changedAny = true;
									}
								}
								else if (this.scrollOffset != 0)
								{
									this.scrollOffset = 0;
									changedAny = true;
								}
								// Pressed sections are laid end to end from -scrollOffset at the
								// panel width. Sections that are not pressed keep their position
								// and size.
								top = -this.scrollOffset;
								int placeIndex;
								for (placeIndex = 0; placeIndex < this.sections.Length; placeIndex++)
								{
									if (this.sections[placeIndex].IsPressed())
									{
										if (this.sections[placeIndex].Width() != this.Width())
										{
											this.sections[placeIndex].SetLeft(this.Width());
											changedAny = true;
										}
										if (this.sections[placeIndex].Location() != new System.Drawing.Point(0, top))
										{
											this.sections[placeIndex].SetLocation(new System.Drawing.Point(0, top));
											changedAny = true;
										}
										top += this.sections[placeIndex].Height();
									}
								}
							}
							// After placement, top equals the pressed total minus scrollOffset. It
							// must be positive, and it stays 0 if sections is null.
							if (top <= 0)
							{
								throw new InvalidStateException();
							}
							// The panel becomes exactly as tall as the visible remainder of the
							// stack. SetTop still requires at least 26.
							if (this.Height() != top)
							{
								this.SetTop(top);
								changedAny = true;
							}
							// A pass with changes resets stable, so the loop ends only after two
							// clean passes in a row. A change such as a width update that alters a
							// section's height is then recomputed before the loop ends.
							if (!changedAny)
							{
								if (stable)
								{
									break;
								}
								stable = true;
							}
							else
							{
								stable = false;
							}
						}

						// Closes the Show level opened at the start of this run.
						this.Arrange();
						this.isArranging = false;
						return;
					}
				}
			}
		}
		else if (this.Parent != null && base.Height != this.Parent.Height)
		{
			this.SetTop(this.Parent.Height);
		}
	}

	/// <summary>
	/// Only the first lock opens a Show level. UnlockLayout closes it when the count returns to
	/// zero, after running one layout.
	/// </summary>
	internal void LockLayout()
	{
		this.layoutLockCount++;
		if (this.layoutLockCount == 1)
		{
			this.Show();
		}
	}

	/// <summary>
	/// Every LockLayout needs exactly one UnlockLayout. An extra unlock throws, after the counter
	/// has already gone negative.
	/// </summary>
	internal void UnlockLayout()
	{
		this.layoutLockCount--;
		if (this.layoutLockCount < 0)
		{
			throw new InvalidStateException();
		}
		if (this.layoutLockCount == 0)
		{
			this.LayoutSections(null);
			this.Arrange();
		}
	}

	/// <summary>
	/// Locks every panel in the chain, calls ExpandAll on each, and then unlocks them, so each
	/// panel lays out once at the end rather than after every change.
	/// </summary>
	internal void RefreshAllPanels()
	{
		TitledStackPanel panel = null;
		this.LockChainLayout();
		this.ExpandAll();
		panel = this;
		while (panel.previousPanel != null)
		{
			panel = panel.previousPanel;
			panel.ExpandAll();
		}
		panel = this;
		while (panel.nextPanel != null)
		{
			panel = panel.nextPanel;
			panel.ExpandAll();
		}
		this.UnlockChainLayout();
	}

	/// <summary>
	/// The probe must already be registered through SetParent. While the panel is not suspended, a
	/// probe that overlaps the range 0 to Width horizontally causes a repaint: of the whole panel
	/// when fullRepaint is set, otherwise of the probe's rectangle. A probe at X -10 with width 30
	/// ends at 20 and overlaps. The repaint also requires the panel to be shown and Visible, with a
	/// parent of kind 0.
	/// </summary>
	public new void Dock(IPointProbe probe, bool fullRepaint)
	{
		bool found = false;
		if (this.probes == null || this.probes.Length == 0)
		{
			throw new InvalidStateException();
		}
		int index;
		for (index = 0; index < this.probes.Length; index++)
		{
			if (this.probes[index] == probe)
			{
				found = true;
				break;
			}
		}
		if (!found)
		{
			throw new InvalidStateException();
		}
		if (this.suspendDepth == 0)
		{
			if (!this.isArranging)
			{
				if (fullRepaint)
				{
					this.PrepareRepaint();
				}
			}
			if (this.shown && this.IsActive() && this.Parent != null && ((IControlElement)this.Parent).GetKind() == 0)
			{
				System.Drawing.Point probeLocation = probe.Location();
				if (probeLocation.X + probe.Width() > 0)
				{
					System.Drawing.Point probeStart = probe.Location();
					if (probeStart.X < this.Width())
					{
						if (fullRepaint)
						{
							this.Invalidate();
							return;
						}
						else
						{
							this.Invalidate(new System.Drawing.Rectangle(probe.Location().X, probe.Location().Y, probe.Width(), probe.Height()));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Calls Expand on every section that is neither in the collapsed state nor nested-open.
	/// </summary>
	private void ExpandAll()
	{
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (!this.sections[index].IsCollapsedState())
			{
				if (!this.sections[index].IsNestedOpen())
				{
					this.sections[index].Expand();
				}
			}
		}
	}

	/// <summary>
	/// The section may belong to any panel in the chain. The guards repeat ExpandOthers'
	/// preconditions so a bad section is rejected before any panel is locked. Unlocking makes each
	/// other panel lay out once. This panel is inside LayoutSections, so its nested layout request
	/// returns early.
	/// </summary>
	private void ExpandOthersInChain(CollapsiblePanel section)
	{
		TitledStackPanel panel = null;
		if (section == null)
		{
			throw new InvalidArgumentException();
		}
		if (section.IsCollapsedState())
		{
			throw new InvalidArgumentException();
		}
		if (!section.IsPressed() || !section.IsActive())
		{
			throw new InvalidArgumentException();
		}
		if (section.IsNestedOpen())
		{
			throw new InvalidArgumentException();
		}
		this.LockChainLayout();
		this.ExpandOthers(section);
		panel = this;
		while (panel.previousPanel != null)
		{
			panel = panel.previousPanel;
			panel.ExpandOthers(section);
		}
		panel = this;
		while (panel.nextPanel != null)
		{
			panel = panel.nextPanel;
			panel.ExpandOthers(section);
		}
		this.UnlockChainLayout();
	}

	/// <summary>
	/// Sections are compared by identity, so only the given section is skipped. In the panels that
	/// do not hold it, every eligible section is expanded.
	/// </summary>
	private void ExpandOthers(CollapsiblePanel section)
	{
		if (section == null)
		{
			throw new InvalidArgumentException();
		}
		if (section.IsCollapsedState())
		{
			throw new InvalidArgumentException();
		}
		if (!section.IsPressed() || !section.IsActive())
		{
			throw new InvalidArgumentException();
		}
		if (section.IsNestedOpen())
		{
			throw new InvalidArgumentException();
		}
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (!this.sections[index].IsCollapsedState())
			{
				if (!this.sections[index].IsNestedOpen())
				{
					if (this.sections[index] != section)
					{
						this.sections[index].Expand();
					}
				}
			}
		}
	}

	/// <summary>
	/// Locks this panel, then each predecessor, then each successor. UnlockChainLayout releases
	/// them in the same order.
	/// </summary>
	private void LockChainLayout()
	{
		TitledStackPanel panel = null;
		this.LockLayout();
		panel = this;
		while (panel.previousPanel != null)
		{
			panel = panel.previousPanel;
			panel.LockLayout();
		}
		panel = this;
		while (panel.nextPanel != null)
		{
			panel = panel.nextPanel;
			panel.LockLayout();
		}
	}

	private void UnlockChainLayout()
	{
		TitledStackPanel panel = null;
		this.UnlockLayout();
		panel = this;
		while (panel.previousPanel != null)
		{
			panel = panel.previousPanel;
			panel.UnlockLayout();
		}
		panel = this;
		while (panel.nextPanel != null)
		{
			panel = panel.nextPanel;
			panel.UnlockLayout();
		}
	}

	/// <summary>
	/// Only this panel's previous link changes; the other panel's next link is not set. Any change
	/// then selects the first pressed section from the chain head. Clearing a link that is already
	/// null returns early, and linking to itself throws.
	/// </summary>
	internal void SetPreviousPanel(TitledStackPanel panel)
	{
		if (panel == this)
		{
			throw new InvalidArgumentException();
		}
		if (panel == null && this.previousPanel == null)
		{
			return;
		}
		this.previousPanel = panel;
		this.SelectFirstInChain();
	}

	/// <summary>
	/// Returns the index of the first section that IsActive2, or -1 if none does.
	/// </summary>
	internal int FindExpandedIndex()
	{
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index].IsActive2())
			{
				return index;
			}
		}
		return -1;
	}

	/// <summary>
	/// Undoes FloatPinnedSection. The Repaint matches its Update when the section is docked, and
	/// each other section's Arrange closes the Show level it opened. The floating section is sent
	/// back behind its siblings.
	/// </summary>
	internal void UnfloatSection()
	{
		if (!this.isFloating)
		{
			throw new InvalidStateException();
		}
		this.Show();
		if (this.floatingSection.IsDocked())
		{
			this.floatingSection.Repaint();
		}
		((System.Windows.Forms.Control)this.floatingSection).SendToBack();
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index] != this.floatingSection)
			{
				this.sections[index].Arrange();
			}
		}
		this.isFloating = false;
		this.floatingSection = null;
		this.Arrange();
	}

	/// <summary>
	/// Floats the first CanExpand section over the panel: it is activated, moved to (-3, -26),
	/// enlarged by 6 in width and 52 in height, and brought to front. The other sections are each
	/// held in an open Show level until UnfloatSection. Returns false when no section can expand.
	/// Calling it while already floating throws.
	/// </summary>
	internal bool FloatPinnedSection()
	{
		if (this.isFloating)
		{
			throw new InvalidStateException();
		}
		if (this.sections != null)
		{
			if (this.hasAutoSizeSection)
			{
				int index;
				for (index = 0; index < this.sections.Length; index++)
				{
					if (this.sections[index].CanExpand())
					{
						this.Show();
						this.floatingSection = this.sections[index];
						this.floatingSection.Activate2();
						this.isFloating = true;
						if (this.floatingSection.IsDocked())
						{
							this.floatingSection.Update();
						}
						this.floatingSection.SetLocation(new System.Drawing.Point(-3, -26));
						this.floatingSection.SetSize(new System.Drawing.Size(this.Width() + 6, ((System.Windows.Forms.Control)this).Height + 26 + 26));
						((System.Windows.Forms.Control)this.floatingSection).BringToFront();
						int other;
						for (other = 0; other < this.sections.Length; other++)
						{
							if (this.sections[other] != this.floatingSection)
							{
								this.sections[other].Show();
							}
						}
						this.Arrange();
						return true;
					}
				}
				return false;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Throws when no active section is found; otherwise toggles the active section's collapsed
	/// state.
	/// </summary>
	internal void CollapseCurrent()
	{
		CollapsiblePanel section = null;
		section = this.FindActiveSection();
		if (section == null)
		{
			throw new InvalidStateException();
		}
		section.ToggleCollapsed();
		section = null;
	}

	/// <summary>
	/// Keys are dropped when no section is active or the active one is in the collapsed state.
	/// </summary>
	internal void ForwardKey(System.Windows.Forms.Keys key)
	{
		CollapsiblePanel section = null;
		section = this.FindActiveSection();
		if (section == null)
		{
			return;
		}
		if (section.IsCollapsedState())
		{
			return;
		}
		section.ForwardKey(key);
	}

	/// <summary>
	/// Negative commands throw. When no section is active, or the active one is in the collapsed
	/// state, the method returns false. Each listed command value calls one TryTake method on the
	/// active section and returns its result; any other value throws.
	/// </summary>
	internal bool DispatchKeyDown(int command)
	{
		CollapsiblePanel section = null;
		if (command < 0)
		{
			throw new InvalidArgumentException();
		}
		section = this.FindActiveSection();
		if (section == null)
		{
			return false;
		}
		if (section.IsCollapsedState())
		{
			return false;
		}
		switch (command)
		{
		case 256:
			return section.TryTakeTitleBar();
		case 131072:
			return section.TryTakeStatusBar();
		case 262144:
			return section.TryTakeScrollBar();
		case 64:
			return section.TryTakeToolbar();
		case 4096:
			return section.TryTakeIconMenu();
		case 1048576:
			return section.TryTakeGrip();
		case 2097152:
			return section.TryTakeResizeGrip();
		case 4194304:
			return section.TryTakeSideBar();
		case 8388608:
			return section.TryTakeFooter();
		case 16384:
			return section.TryTakeHotTrack();
		case 32768:
			return section.TryTakeRounded();
		case 32:
			return section.TryTakeDrawer();
		case 1024:
			return section.TryTakeGlow();
		case 16:
			return section.TryTakePopup();
		case 4:
			return section.TryTakeKeyHandling();
		case 2:
			return section.TryTakeSecondary();
		case 1:
			return section.TryTakePrimary();
		case 65536:
			return section.TryTakeGradient();
		case 512:
			return section.TryTakeSnap();
		case 2048:
			return section.TryTakeTooltip();
		case 128:
			return section.TryTakeBorder();
		case 524288:
			return section.TryTakeShadow();
		case 8:
			return section.TryTakeCapture();
		case 8192:
			return section.TryTakeAnimation();
		default:
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Searches this panel and its predecessors first, then this panel and its successors. When no
	/// section is active, it selects the first pressed section from the chain head and searches
	/// again. SelectFirstSection throws when no panel in the chain has a pressed section.
	/// </summary>
	private CollapsiblePanel FindActiveSection()
	{
		CollapsiblePanel section = null;
		section = this.FindActiveSectionBackward();
		if (section != null)
		{
			return section;
		}
		section = this.FindActiveSectionForward();
		if (section == null)
		{
			this.SelectFirstInChain();
			return this.FindActiveSection();
		}
		else
		{
			return section;
		}
	}

	/// <summary>
	/// Recurses along nextPanel until a panel has an active section. FindActiveSectionBackward does
	/// the same along previousPanel.
	/// </summary>
	private CollapsiblePanel FindActiveSectionForward()
	{
		int index = -1;
		index = this.FindExpandedIndex();
		if (index >= 0)
		{
			return this.sections[index];
		}
		if (this.nextPanel != null)
		{
			return this.nextPanel.FindActiveSectionForward();
		}
		return null;
	}

	private CollapsiblePanel FindActiveSectionBackward()
	{
		int index = -1;
		index = this.FindExpandedIndex();
		if (index >= 0)
		{
			return this.sections[index];
		}
		if (this.previousPanel != null)
		{
			return this.previousPanel.FindActiveSectionBackward();
		}
		return null;
	}

	/// <summary>
	/// Expands the first pressed section here. Failing that, it tries the first pressed section in
	/// later panels, then the last pressed section in earlier panels. It throws when the whole
	/// chain has none. The expanded flag reported by ExpandSection is discarded.
	/// </summary>
	internal bool SelectFirstSection()
	{
		bool expanded = false;
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index].IsPressed())
			{
				this.ExpandSection(this.sections[index], ref expanded);
				return true;
			}
		}
		if (this.nextPanel != null && this.nextPanel.SelectFirstForward())
		{
			return true;
		}
		if (this.previousPanel != null && this.previousPanel.SelectLastBackward())
		{
			return true;
		}
		throw new InvalidStateException();
	}

	/// <summary>
	/// Chain helper that returns false instead of throwing when neither this panel nor any later
	/// one has a pressed section.
	/// </summary>
	private bool SelectFirstForward()
	{
		bool expanded = false;
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index].IsPressed())
			{
				this.ExpandSection(this.sections[index], ref expanded);
				return true;
			}
		}
		if (this.nextPanel != null && this.nextPanel.SelectFirstForward())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Searches from the last section downward, then continues into earlier panels.
	/// </summary>
	private bool SelectLastBackward()
	{
		bool expanded = false;
		int index;
		for (index = this.sections.Length - 1; index >= 0; index--)
		{
			if (this.sections[index].IsPressed())
			{
				this.ExpandSection(this.sections[index], ref expanded);
				return true;
			}
		}
		if (this.previousPanel != null && this.previousPanel.SelectLastBackward())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Mirror of SelectFirstSection: the last pressed section here, then earlier panels searched
	/// backward, then later panels searched forward, otherwise an exception.
	/// </summary>
	internal bool SelectLastSection()
	{
		bool expanded = false;
		int index;
		for (index = this.sections.Length - 1; index >= 0; index--)
		{
			if (this.sections[index].IsPressed())
			{
				this.ExpandSection(this.sections[index], ref expanded);
				return true;
			}
		}
		if (this.previousPanel != null && this.previousPanel.SelectLastBackward())
		{
			return true;
		}
		if (this.nextPanel != null && this.nextPanel.SelectFirstForward())
		{
			return true;
		}
		throw new InvalidStateException();
	}

	/// <summary>
	/// Walks to the panel with no predecessor and selects its first pressed section, falling back
	/// along the chain as SelectFirstSection does.
	/// </summary>
	internal void SelectFirstInChain()
	{
		TitledStackPanel panel = null;
		panel = this;
		while (panel.previousPanel != null)
		{
			panel = panel.previousPanel;
		}
		panel.SelectFirstSection();
	}

	internal void SelectLastInChain()
	{
		TitledStackPanel panel = null;
		panel = this;
		while (panel.nextPanel != null)
		{
			panel = panel.nextPanel;
		}
		panel.SelectLastSection();
	}

	/// <summary>
	/// Returns this panel if one of its sections IsActive2, otherwise the first such panel forward,
	/// then backward. Returns null if the whole chain has no active section.
	/// </summary>
	private TitledStackPanel FindActivePanel()
	{
		TitledStackPanel panel = null;
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index].IsActive2())
			{
				return this;
			}
		}
		if (this.nextPanel != null)
		{
			panel = this.nextPanel.FindActivePanelForward();
			if (panel != null)
			{
				return panel;
			}
		}
		if (this.previousPanel != null)
		{
			panel = this.previousPanel.FindActivePanelBackward();
			if (panel != null)
			{
				return panel;
			}
		}
		return null;
	}

	private CollapsiblePanel FindActiveLocalSection()
	{
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index].IsActive2())
			{
				return this.sections[index];
			}
		}
		return null;
	}

	private TitledStackPanel FindActivePanelForward()
	{
		TitledStackPanel panel = null;
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index].IsActive2())
			{
				return this;
			}
		}
		if (this.nextPanel != null)
		{
			panel = this.nextPanel.FindActivePanelForward();
			if (panel != null)
			{
				return panel;
			}
		}
		return null;
	}

	private TitledStackPanel FindActivePanelBackward()
	{
		TitledStackPanel panel = null;
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index].IsActive2())
			{
				return this;
			}
		}
		if (this.previousPanel != null)
		{
			panel = this.previousPanel.FindActivePanelBackward();
			if (panel != null)
			{
				return panel;
			}
		}
		return null;
	}

	/// <summary>
	/// Moves to the next pressed section after the active one within the same panel. For [A active,
	/// B not pressed, C pressed] that is C. Past the panel's end it moves into the next panel. At
	/// the chain's end nothing changes, and with nothing active it starts at the chain head.
	/// </summary>
	internal void SelectNextSection()
	{
		int activeIndex = 0;
		TitledStackPanel panel = null;
		bool expanded = false;
		panel = this.FindActivePanel();
		if (panel == null)
		{
			this.SelectFirstInChain();
			return;
		}
		activeIndex = panel.FindExpandedIndex();
		int index;
		for (index = activeIndex + 1; index < panel.sections.Length; index++)
		{
			if (panel.sections[index].IsPressed())
			{
				panel.ExpandSection(panel.sections[index], ref expanded);
				return;
			}
		}
		if (panel.nextPanel == null)
		{
			return;
		}
		panel.nextPanel.SelectFirstSection();
	}

	/// <summary>
	/// Mirror of SelectNextSection: earlier pressed sections first, then the last pressed section
	/// of the previous panel. With nothing active it starts at the chain tail.
	/// </summary>
	internal void SelectPreviousSection()
	{
		bool expanded = false;
		int activeIndex = 0;
		TitledStackPanel panel = null;
		panel = this.FindActivePanel();
		if (panel == null)
		{
			this.SelectLastInChain();
			return;
		}
		activeIndex = panel.FindExpandedIndex();
		int index;
		for (index = activeIndex - 1; index >= 0; index--)
		{
			if (panel.sections[index].IsPressed())
			{
				panel.ExpandSection(panel.sections[index], ref expanded);
				return;
			}
		}
		if (panel.previousPanel == null)
		{
			return;
		}
		panel.previousPanel.SelectLastSection();
	}

	/// <summary>
	/// Touches only this panel's sections. Returns false when none is pressed; the chain is not
	/// searched.
	/// </summary>
	internal bool SelectFirstSectionLocal()
	{
		bool expanded = false;
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (this.sections[index].IsPressed())
			{
				this.ExpandSection(this.sections[index], ref expanded);
				return true;
			}
		}
		return false;
	}

	internal bool SelectLastSectionLocal()
	{
		bool expanded = false;
		int index;
		for (index = this.sections.Length - 1; index >= 0; index--)
		{
			if (this.sections[index].IsPressed())
			{
				this.ExpandSection(this.sections[index], ref expanded);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// When the active section lies in another panel, or nowhere, the first local pressed section
	/// is selected. Otherwise the nearest earlier pressed section in this panel is selected. At the
	/// first one nothing changes.
	/// </summary>
	internal void SelectPreviousInPanel()
	{
		int activeIndex = 0;
		TitledStackPanel panel = null;
		bool expanded = false;
		panel = this.FindActivePanel();
		if (panel == null)
		{
			this.SelectFirstSectionLocal();
			return;
		}
		if (panel != this)
		{
			this.SelectFirstSectionLocal();
			return;
		}
		activeIndex = this.FindExpandedIndex();
		int index;
		for (index = activeIndex - 1; index >= 0; index--)
		{
			if (this.sections[index].IsPressed())
			{
				panel.ExpandSection(this.sections[index], ref expanded);
				return;
			}
		}
	}

	/// <summary>
	/// Mirror of SelectPreviousInPanel: it falls back to the last local pressed section and
	/// otherwise moves to the nearest later pressed section in this panel.
	/// </summary>
	internal void SelectNextInPanel()
	{
		int activeIndex = 0;
		TitledStackPanel panel = null;
		bool expanded = false;
		panel = this.FindActivePanel();
		if (panel == null)
		{
			this.SelectLastSectionLocal();
			return;
		}
		if (panel != this)
		{
			this.SelectLastSectionLocal();
			return;
		}
		activeIndex = this.FindExpandedIndex();
		int index;
		for (index = activeIndex + 1; index < this.sections.Length; index++)
		{
			if (panel.sections[index].IsPressed())
			{
				panel.ExpandSection(panel.sections[index], ref expanded);
				return;
			}
		}
	}

	internal bool IsFloating()
	{
		if (this.isFloating)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks this panel, then every successor, then every predecessor.
	/// </summary>
	internal bool IsFloatingInChain()
	{
		TitledStackPanel panel = null;
		if (this.isFloating)
		{
			return true;
		}
		panel = this;
		while (panel.nextPanel != null)
		{
			panel = panel.nextPanel;
			if (panel.isFloating)
			{
				return true;
			}
		}
		panel = this;
		while (panel.previousPanel != null)
		{
			panel = panel.previousPanel;
			if (panel.isFloating)
			{
				return true;
			}
		}
		return false;
	}

	internal bool IsFloatingNow()
	{
		if (this.isFloating)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Swaps previous and next on every panel of the chain. Called on B in A-B-C, it leaves A with
	/// previous B and no next, and C with no previous and next B, so following next from C gives C,
	/// B, A.
	/// </summary>
	internal void ReverseChain()
	{
		TitledStackPanel swap = null;
		if (this.nextPanel != null)
		{
			this.nextPanel.ReverseForward();
		}
		if (this.previousPanel != null)
		{
			this.previousPanel.ReverseBackward();
		}
		swap = this.previousPanel;
		this.previousPanel = this.nextPanel;
		this.nextPanel = swap;
		swap = null;
	}

	/// <summary>
	/// Recurses to the tail before swapping, so the recursion depth equals the number of
	/// successors.
	/// </summary>
	private void ReverseForward()
	{
		TitledStackPanel swap = null;
		if (this.nextPanel != null)
		{
			this.nextPanel.ReverseForward();
		}
		swap = this.previousPanel;
		this.previousPanel = this.nextPanel;
		this.nextPanel = swap;
		swap = null;
	}

	private void ReverseBackward()
	{
		TitledStackPanel swap = null;
		if (this.previousPanel != null)
		{
			this.previousPanel.ReverseBackward();
		}
		swap = this.previousPanel;
		this.previousPanel = this.nextPanel;
		this.nextPanel = swap;
		swap = null;
	}

	/// <summary>
	/// Clears only this panel's own links; the neighbours' links to it are left as they are. Then
	/// its sections are deactivated, and eligible ones are expanded.
	/// </summary>
	internal void DetachChain()
	{
		bool changed = false;
		this.nextPanel = null;
		this.previousPanel = null;
		this.DeactivateLocal(ref changed, false);
	}

	/// <summary>
	/// With both links cleared, SelectFirstInChain selects among this panel's own sections only,
	/// and throws if none is pressed.
	/// </summary>
	internal void DetachAndArrange()
	{
		this.nextPanel = null;
		this.previousPanel = null;
		this.SelectFirstInChain();
	}

	internal void ClearLinks()
	{
		this.nextPanel = null;
		this.previousPanel = null;
	}

	/// <summary>
	/// Both panels must be unlinked. The given panel's active section is remembered before both
	/// panels are deactivated, the panel is linked in as this panel's predecessor, and the
	/// remembered section is then re-activated through RouteActivation.
	/// </summary>
	internal void InsertBeforePanel(TitledStackPanel panel)
	{
		CollapsiblePanel active = null;
		bool changed = false;
		bool handled = false;
		if (panel == null)
		{
			throw new InvalidArgumentException();
		}
		if (panel == this)
		{
			throw new InvalidArgumentException();
		}
		if (panel.nextPanel != null)
		{
			throw new InvalidArgumentException();
		}
		if (panel.previousPanel != null)
		{
			throw new InvalidArgumentException();
		}
		if (this.previousPanel != null)
		{
			throw new InvalidArgumentException();
		}
		if (this.nextPanel != null)
		{
			throw new InvalidArgumentException();
		}
		active = panel.FindActiveLocalSection();
		panel.DeactivateLocal(ref changed, false);
		this.DeactivateLocal(ref changed, false);
		this.previousPanel = panel;
		panel.nextPanel = this;
		if (active != null)
		{
			global::CollapsiblePanel.RouteActivation(active, ref handled);
		}
	}

	/// <summary>
	/// Links exactly as InsertBeforePanel does, with the given panel becoming this panel's
	/// predecessor. The section remembered and re-activated is the one active in this panel.
	/// </summary>
	internal void InsertAfterPanel(TitledStackPanel panel)
	{
		CollapsiblePanel active = null;
		bool changed = false;
		bool handled = false;
		if (panel == null)
		{
			throw new InvalidArgumentException();
		}
		if (panel == this)
		{
			throw new InvalidArgumentException();
		}
		if (panel.nextPanel != null)
		{
			throw new InvalidArgumentException();
		}
		if (panel.previousPanel != null)
		{
			throw new InvalidArgumentException();
		}
		if (this.previousPanel != null)
		{
			throw new InvalidArgumentException();
		}
		if (this.nextPanel != null)
		{
			throw new InvalidArgumentException();
		}
		active = this.FindActiveLocalSection();
		panel.DeactivateLocal(ref changed, false);
		this.DeactivateLocal(ref changed, false);
		this.previousPanel = panel;
		panel.nextPanel = this;
		if (active != null)
		{
			global::CollapsiblePanel.RouteActivation(active, ref handled);
		}
	}

	/// <summary>
	/// Same preconditions and linking as the insert methods, but no section is re-activated
	/// afterwards.
	/// </summary>
	internal void LinkPanel(TitledStackPanel panel)
	{
		bool changed = false;
		if (panel == null)
		{
			throw new InvalidArgumentException();
		}
		if (panel == this)
		{
			throw new InvalidArgumentException();
		}
		if (panel.nextPanel != null)
		{
			throw new InvalidArgumentException();
		}
		if (panel.previousPanel != null)
		{
			throw new InvalidArgumentException();
		}
		if (this.previousPanel != null)
		{
			throw new InvalidArgumentException();
		}
		if (this.nextPanel != null)
		{
			throw new InvalidArgumentException();
		}
		panel.DeactivateLocal(ref changed, false);
		this.DeactivateLocal(ref changed, false);
		this.previousPanel = panel;
		panel.nextPanel = this;
	}

	/// <summary>
	/// Calls Deactivate2 on every section here and in each earlier panel. Unless keepOpen is set,
	/// sections with auto-collapse enabled that are neither nested-open nor in the collapsed state
	/// are expanded, and changed is set. The Forward and Local variants differ only in the
	/// direction walked.
	/// </summary>
	private void DeactivateBackward(ref bool changed, bool keepOpen)
	{
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			this.sections[index].Deactivate2();
			if (!keepOpen && !this.sections[index].IsNestedOpen() && !this.sections[index].IsCollapsedState() && this.sections[index].IsAutoCollapseEnabled())
			{
				this.sections[index].Expand();
				changed = true;
			}
		}
		if (this.previousPanel != null)
		{
			this.previousPanel.DeactivateBackward(ref changed, keepOpen);
		}
	}

	private void DeactivateForward(ref bool changed, bool keepOpen)
	{
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			this.sections[index].Deactivate2();
			if (!keepOpen && !this.sections[index].IsNestedOpen() && !this.sections[index].IsCollapsedState() && this.sections[index].IsAutoCollapseEnabled())
			{
				this.sections[index].Expand();
				changed = true;
			}
		}
		if (this.nextPanel != null)
		{
			this.nextPanel.DeactivateForward(ref changed, keepOpen);
		}
	}

	private void DeactivateLocal(ref bool changed, bool keepOpen)
	{
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			this.sections[index].Deactivate2();
			if (!keepOpen && !this.sections[index].IsNestedOpen() && !this.sections[index].IsCollapsedState() && this.sections[index].IsAutoCollapseEnabled())
			{
				this.sections[index].Expand();
				changed = true;
			}
		}
	}

	/// <summary>
	/// Walks up from a control to its enclosing CollapsiblePanel and selects it through the owning
	/// panel's ExpandSection. Unlike ActivateSection it does not accept a TextButton that is not a
	/// Control. The expanded flag is discarded.
	/// </summary>
	internal static void ExpandControl(object target)
	{
		System.Windows.Forms.Control control = null;
		bool expanded = false;
		if (target != null)
		{
			if (target is System.Windows.Forms.Control)
			{
				control = (System.Windows.Forms.Control)target;
				while (true)
				{
					if (control is CollapsiblePanel)
					{
						if (control.Parent != null && control.Parent is TitledStackPanel)
						{
							((TitledStackPanel)control.Parent).ExpandSection((CollapsiblePanel)control, ref expanded);
							return;
						}
						else
						{
							throw new InvalidStateException();
						}
					}
					if (control.Parent == null)
					{
						break;
					}
					control = control.Parent;
				}
				throw new InvalidStateException();
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		else
		{
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Makes the section, which must be a child of this panel, the only active one in the chain.
	/// Sections in other panels are deactivated, and expanded unless the target is nested-open.
	/// With autoCollapse on, the target runs Collapse2 if it is in the collapsed state, which sets
	/// expanded. Layout follows when something changed or the target lies outside the parent's
	/// visible area.
	/// </summary>
	internal void ExpandSection(CollapsiblePanel section, ref bool expanded)
	{
		bool found = false;
		bool needsLayout = false;
		bool nestedOpen = false;
		if (section == null)
		{
			throw new InvalidArgumentException();
		}
		if (((System.Windows.Forms.Control)section).Parent != this)
		{
			throw new InvalidArgumentException();
		}
		// The lock keeps the per-section changes below from each starting a layout. The unlock
		// after the loop runs one layout if this was the outermost lock.
		this.LockLayout();
		if (section.IsNestedOpen())
		{
			nestedOpen = true;
		}
		// needsLayout is passed by reference, so expansions in other panels also cause this panel
		// to lay out.
		if (this.previousPanel != null)
		{
			this.previousPanel.DeactivateBackward(ref needsLayout, nestedOpen);
		}
		if (this.nextPanel != null)
		{
			this.nextPanel.DeactivateForward(ref needsLayout, nestedOpen);
		}
		int index;
		for (index = 0; index < this.sections.Length; index++)
		{
			if (section == this.sections[index])
			{
				if (!section.IsActive2())
				{
					this.sections[index].Activate2();
				}
				if (this.autoCollapse)
				{
					if (this.sections[index].IsCollapsedState())
					{
						this.sections[index].Collapse2();
						expanded = true;
						needsLayout = true;
					}
				}
				if (this.Parent != null)
				{
					System.Drawing.Point parentLocation = this.Parent.Location;
					System.Drawing.Point sectionLocation = this.sections[index].Location();
					// For a parent at Y -100, a section at y 50 counts as hidden because 50 < 100.
					// A section whose bottom passes the parent's Y plus its height also counts.
					if ((parentLocation.Y < 0 && sectionLocation.Y < -parentLocation.Y) || sectionLocation.Y + this.sections[index].Height() > parentLocation.Y + this.Parent.Height)
					{
						needsLayout = true;
					}
				}
				else
				{
					needsLayout = true;
				}
				found = true;
			}
			else
			{
				this.sections[index].Deactivate2();
				if (this.autoCollapse)
				{
					if (!nestedOpen)
					{
						if (!this.sections[index].IsNestedOpen())
						{
							if (!this.sections[index].IsCollapsedState())
							{
								if (this.sections[index].IsAutoCollapseEnabled())
								{
									this.sections[index].Expand();
									needsLayout = true;
								}
							}
						}
					}
				}
			}
		}
		if (!found)
		{
			throw new InvalidStateException();
		}
		this.UnlockLayout();
		// The second layout runs only outside any enclosing lock; within one, the outermost
		// UnlockLayout performs it.
		if (needsLayout)
		{
			if (this.layoutLockCount == 0)
			{
				this.LayoutSections(null);
			}
		}
	}

	/// <summary>
	/// Only registered probes are painted, each with the full clip rectangle. Nothing is drawn
	/// while suspended, hidden, or without probes.
	/// </summary>
	protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
	{
		if (this.suspendDepth == 0 && this.shown && this.IsActive() && this.probes != null)
		{
			int index;
			for (index = 0; index < this.probes.Length; index++)
			{
				this.probes[index].Draw(e.Graphics, e.ClipRectangle);
			}
		}
	}

	protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
	{
	}

	/// <summary>
	/// Opens one Show level: the first level suspends WinForms layout, and every section and probe
	/// gets a matching Show call so their depths track this panel's.
	/// </summary>
	public new void Show()
	{
		this.suspendDepth++;
		if (this.suspendDepth == 1)
		{
			this.SuspendLayout();
		}
		if (this.sections != null)
		{
			int index;
			for (index = 0; index < this.sections.Length; index++)
			{
				this.sections[index].Show();
			}
		}
		if (this.probes != null)
		{
			int probeIndex;
			for (probeIndex = 0; probeIndex < this.probes.Length; probeIndex++)
			{
				this.probes[probeIndex].Show();
			}
		}
	}

	/// <summary>
	/// Closes one Show level; closing more levels than were opened throws. At depth zero the panel
	/// lays out before its sections and probes receive their Arrange calls. It then resumes
	/// WinForms layout and invalidates if shown, visible, and parented by an element of kind 0.
	/// </summary>
	public void Arrange()
	{
		this.suspendDepth--;
		if (this.suspendDepth < 0)
		{
			throw new InvalidStateException();
		}
		if (this.suspendDepth == 0 && !this.isArranging)
		{
			this.LayoutSections(null);
		}
		if (this.sections != null)
		{
			int index;
			for (index = 0; index < this.sections.Length; index++)
			{
				this.sections[index].Arrange();
			}
		}
		if (this.probes != null)
		{
			int probeIndex;
			for (probeIndex = 0; probeIndex < this.probes.Length; probeIndex++)
			{
				this.probes[probeIndex].Arrange();
			}
		}
		if (this.suspendDepth == 0)
		{
			this.ResumeLayout(true);
			if (this.shown && this.IsActive() && this.Parent != null && ((IControlElement)this.Parent).GetKind() == 0)
			{
				this.Invalidate();
			}
		}
	}

	public void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
	{
	}

	/// <summary>
	/// Raises the element's GetKind to match this panel's depth by calling its Show once per
	/// missing level, plus one extra for an IDisplayable that can render. At depth 2, a rendering
	/// element of kind 0 receives three Show calls; an element already deeper throws. Probes are
	/// then appended to a copied array one longer. Sections become child controls, and other types
	/// throw.
	/// </summary>
	public void SetParent(IControlElement element)
	{
		int missing = 0;
		int extra = 0;
		IPointProbe[] oldProbes = null;
		if (element == null)
		{
			throw new InvalidArgumentException();
		}
		if (element is IDisplayable)
		{
			if (((IDisplayable)element).CanRender())
			{
				extra = 1;
			}
		}
		if (this.suspendDepth + extra != element.GetKind())
		{
			missing = this.suspendDepth + extra - element.GetKind();
			if (missing > 0)
			{
				int index;
				for (index = 0; index < missing; index++)
				{
					element.Show();
				}
			}
			else
			{
				throw new InvalidStateException();
			}
		}
		// The probe test runs first, so an element that is both a probe and a section is stored
		// only as a probe.
		if (element is IPointProbe)
		{
			if (this.probes == null)
			{
				this.probes = new IPointProbe[1];
				this.probes[0] = (IPointProbe)element;
				return;
			}
			oldProbes = this.probes;
			this.probes = new IPointProbe[oldProbes.Length + 1];
			int copyIndex;
			for (copyIndex = 0; copyIndex < oldProbes.Length; copyIndex++)
			{
				this.probes[copyIndex] = oldProbes[copyIndex];
			}
			oldProbes = null;
			this.probes[this.probes.Length - 1] = (IPointProbe)element;
			return;
		}
		else if (element is CollapsiblePanel)
		{
			((System.Windows.Forms.Control)this).Controls.Add((System.Windows.Forms.Control)element);
			return;
		}
		else
		{
			throw new InvalidStateException();
		}
	}

	/// <summary>
	/// An unchanged colour does nothing. A new colour is copied to the four decorations, and the
	/// panel repaints only when not suspended and visible.
	/// </summary>
	public void SetBackColor(System.Drawing.Color color)
	{
		if (this.BackColor != color)
		{
			this.BackColor = color;
			this.leftLamp.SetBackColor(color);
			this.rightLamp.SetBackColor(color);
			this.topBar.SetBackColor(color);
			this.bottomBar.SetBackColor(color);
			if (this.suspendDepth == 0 && this.shown && this.IsActive())
			{
				this.Invalidate();
			}
		}
	}

	/// <summary>
	/// Reports the Show/Arrange depth, the value children are compared against in SetParent and
	/// OnControlAdded.
	/// </summary>
	public int GetKind()
	{
		return this.suspendDepth;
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
	/// Opens one wait level. The first level saves the current cursor, switches to
	/// AppEnvironment.WaitCursor and sends message 32 to the panel's own handle, which WndProc
	/// answers by applying the cursor. Every section and probe gets a matching Update.
	/// </summary>
	public new void Update()
	{
		this.waitDepth++;
		if (this.waitDepth == 1)
		{
			this.savedCursor = this.currentCursor;
			this.currentCursor = AppEnvironment.WaitCursor;
			if (this.Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(this.Handle, 32, this.Handle, (System.IntPtr)1);
			}
		}
		if (this.sections != null)
		{
			int index;
			for (index = 0; index < this.sections.Length; index++)
			{
				this.sections[index].Update();
			}
		}
		if (this.probes != null)
		{
			int probeIndex;
			for (probeIndex = 0; probeIndex < this.probes.Length; probeIndex++)
			{
				this.probes[probeIndex].Update();
			}
		}
	}

	/// <summary>
	/// Closes one wait level and passes Repaint to every section and probe. When the count returns
	/// to zero the saved cursor is restored and reapplied; closing more levels than were opened
	/// throws.
	/// </summary>
	public void Repaint()
	{
		this.waitDepth--;
		if (this.waitDepth < 0)
		{
			throw new InvalidStateException();
		}
		if (this.sections != null)
		{
			int index;
			for (index = 0; index < this.sections.Length; index++)
			{
				this.sections[index].Repaint();
			}
		}
		if (this.probes != null)
		{
			int probeIndex;
			for (probeIndex = 0; probeIndex < this.probes.Length; probeIndex++)
			{
				this.probes[probeIndex].Repaint();
			}
		}
		if (this.waitDepth == 0)
		{
			this.currentCursor = this.savedCursor;
			if (this.Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(this.Handle, 32, this.Handle, (System.IntPtr)1);
			}
		}
	}

	/// <summary>
	/// While the wait cursor is showing, this returns the saved cursor, which is the one Repaint
	/// will restore.
	/// </summary>
	public System.Windows.Forms.Cursor GetCursor()
	{
		if (this.currentCursor == AppEnvironment.WaitCursor)
		{
			return this.savedCursor;
		}
		else
		{
			return this.currentCursor;
		}
	}

	/// <summary>
	/// The wait cursor cannot be set directly. During a wait the new cursor replaces savedCursor
	/// and appears when the wait ends; otherwise it is applied at once.
	/// </summary>
	public void SetCursor(System.Windows.Forms.Cursor cursor)
	{
		if (cursor == null)
		{
			throw new InvalidArgumentException();
		}
		if (cursor == AppEnvironment.WaitCursor)
		{
			throw new InvalidArgumentException();
		}
		if (this.currentCursor == AppEnvironment.WaitCursor)
		{
			this.savedCursor = cursor;
		}
		else
		{
			this.currentCursor = cursor;
			if (this.Handle != System.IntPtr.Zero)
			{
				NativeMethods.SendMessage(this.Handle, 32, this.Handle, (System.IntPtr)1);
			}
		}
	}

	public int GetLayer()
	{
		return this.waitDepth;
	}

	/// <summary>
	/// On message 32 the Cursor property is brought in line with currentCursor before the base
	/// handler runs; all other messages pass straight to the base.
	/// </summary>
	protected override void WndProc(ref System.Windows.Forms.Message m)
	{
		int message = m.Msg;
		if (message == 32)
		{
			if (this.Cursor != this.currentCursor)
			{
				this.Cursor = this.currentCursor;
			}
			base.WndProc(ref m);
		}
		else
		{
			base.WndProc(ref m);
		}
	}
}
