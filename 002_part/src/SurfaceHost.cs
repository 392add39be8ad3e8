/*
 * Hosts a six-frame picture inside a container control and tracks which of the six frames is
 * selected. SetFrames checks and copies the caller's buffers and hands the results to ApplyFrames.
 * ApplyFrames takes ownership of them, lays out a grid through A3 against the surface size, and
 * fills frames with either the source buffers or resized versions, reusing spareFrames where it
 * can. UpdateSurface redoes that layout when the control size changes, and DrawActiveFrame and
 * SelectFrameAt map between an index and the cell given by the column and row fields. Most setters
 * mark the instance dirty and call the host's L1 only while suspendCount is zero, the host is
 * shown and construction has finished, so callers batch changes with BeginSuspend and EndSuspend.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class SurfaceHost : ControlBase, IRenderable, IHostContainer
{
	public const uint NoneId = 0U;
	public delegate void StateChangedHandler(SurfaceHost host);

	internal static SurfaceHost CreateSimple(IHostContainer container, uint surfaceId, Point initialLocation, Size initialSize)
	{
		return SurfaceHost.CreateFull(container, surfaceId, initialLocation, initialSize, null, true, true, true);
	}

	internal static SurfaceHost CreateWithHandler(IHostContainer container, uint surfaceId, Point initialLocation, Size initialSize, SurfaceHost.StateChangedHandler handler)
	{
		return SurfaceHost.CreateFull(container, surfaceId, initialLocation, initialSize, handler, true, true, true);
	}

	internal static SurfaceHost CreateWithHandlerState(IHostContainer container, uint surfaceId, Point initialLocation, Size initialSize, SurfaceHost.StateChangedHandler handler, bool startEnabled)
	{
		return SurfaceHost.CreateFull(container, surfaceId, initialLocation, initialSize, handler, startEnabled, true, true);
	}

	internal static SurfaceHost CreateWithVisibility(IHostContainer container, uint surfaceId, Point initialLocation, Size initialSize, SurfaceHost.StateChangedHandler handler, bool startEnabled, bool startVisible)
	{
		return SurfaceHost.CreateFull(container, surfaceId, initialLocation, initialSize, handler, startEnabled, startVisible, true);
	}

	/// <summary>
	/// The other factories forward here with their defaults: no handler, enabled, visible and
	/// dispatcher on. A null container throws IndexFault before anything is built, and the instance
	/// is attached to the container only after the constructor, including registration, has
	/// completed.
	/// </summary>
	internal static SurfaceHost CreateFull(IHostContainer container, uint surfaceId, Point initialLocation, Size initialSize, SurfaceHost.StateChangedHandler handler, bool startEnabled, bool startVisible, bool useDispatcher)
	{
		SurfaceHost created = null;
		if (container == null) {
			throw new IndexFault();
		}

		created = new SurfaceHost(container, surfaceId, initialLocation, initialSize, handler, startEnabled, startVisible, useDispatcher);
		container.Attach(created);
		return created;
	}

	/// <summary>
	/// Setup runs inside a suspend so the setter calls below do not notify the host. initializing
	/// stays true until after EndSuspend, so that EndSuspend neither builds the surface nor calls
	/// L1. The container must be a Control for the cast below, and the setters later cast it to
	/// ControlHost as well.
	/// </summary>
	private SurfaceHost(IHostContainer container, uint surfaceId, Point initialLocation, Size initialSize, StateChangedHandler handler, bool startEnabled, bool startVisible, bool useDispatcher)
	{
		this.BeginSuspend();
		stateChanged = handler;
		host = (Control)(object)container;
		id = surfaceId;
		usesClickDispatcher = useDispatcher;
		// size starts at 1x1 rather than the 0x0 default so it is already valid; if initialSize is
		// also 1x1, SetSize returns at once and neither SetWidth nor SetHeight runs.
		size = new Size(1, 1);
		this.SetLocation(initialLocation);
		this.SetSize(initialSize);
		this.SetEnabled(startEnabled);
		this.SetVisible(startVisible);
		this.EndSuspend();
		SurfaceHost.Register(this);
		initializing = false;
	}

	/// <summary>
	/// Adds the instance to the first empty registry slot while holding registryLock: due is called
	/// until it gives back a nonzero token, and duf takes that token to release. When no slot is
	/// free the array grows by 1024. For example, with all 1024 slots full, a 2048-slot array is
	/// made, the old entries are copied to 0..1023, the new entry lands at 1024 and slots
	/// 1025..2047 stay null.
	/// </summary>
	private static void Register(SurfaceHost entry)
	{
		int token = 0;
		SurfaceHost[] previous = null;
		if (entry == null) {
			throw new IndexFault();
		}
		try {
			do {
				registryLock.due(ref token);
			} while (token == 0);

			for (int existing = 0; existing < registry.Length; existing++) {
				if (registry[existing] == entry) {
					// Registering the same instance twice throws here; the catch below releases
					// the lock because token is already set.
					throw new LimitFault();
				}

			}

			for (int free = 0; free < registry.Length; free++) {
				if (registry[free] == null) {
					registry[free] = entry;
					registryLock.duf(token);
					return;
				}

			}

			previous = registry;
			registry = new SurfaceHost[previous.Length + 1024];
			for (int copied = 0; copied < previous.Length; copied++) {
				registry[copied] = previous[copied];
				previous[copied] = null;
			}

			registry[previous.Length] = entry;
			for (int cleared = previous.Length + 1; cleared < registry.Length; cleared++) {
				registry[cleared] = null;
			}

			previous = null;
			registryLock.duf(token);
		} catch (Exception) {
			if (token != 0) {
				registryLock.duf(token);
			}
		}
	}

	public Point GetLocation()
	{
		return location;
	}

	/// <summary>
	/// Throws IndexFault for an index of six or more and returns null when no frames are loaded.
	/// Otherwise it returns what o1(5U) gives for the stored source buffer, the same call SetFrames
	/// uses to fill its copies array.
	/// </summary>
	internal PixelBuffer GetBaseFrame(uint index)
	{
		if (index >= sourceFrames.Length) {
			throw new IndexFault();
		}

		if (sourceFrames[index] == null) {
			return null;
		}

		return sourceFrames[index].o1(5U);
	}

	public Size GetSize()
	{
		return size;
	}

	internal int GetActiveIndex()
	{
		return activeIndex;
	}

	/// <summary>
	/// The dispatcher is created lazily on the first state change once a host is present. When
	/// usesClickDispatcher is false, no dispatcher exists, so J3, the stateChanged handler and
	/// ChangeNotifier.C are all skipped; the handler given to the factories only fires for
	/// instances built with the dispatcher enabled.
	/// </summary>
	private void RaiseStateChanged()
	{
		if (usesClickDispatcher && this.GetControl() != null && clickDispatcher == null) {
			clickDispatcher = ClickDispatcher.M((IHostContainer)host);
		}

		if (clickDispatcher != null) {
			clickDispatcher.J3();
			if (stateChanged != null) {
				stateChanged(this);
			}

			ChangeNotifier.C((IHostContainer)host);
		}
	}

	/// <summary>
	/// Passes the cell origin for activeIndex to surface.c3, together with frames[0]'s dimensions,
	/// which stand for all six frames because ApplyFrames only accepts frames of one size. When
	/// row2 is zero the indices fill three columns across two rows, so index 4 goes to (column1,
	/// row1); otherwise they fill two columns down three rows and index 4 goes to (column0, row2).
	/// An out-of-range index or a false result from c3 throws LimitFault.
	/// </summary>
	private void DrawActiveFrame()
	{
		bool drawn = false;

		if (row2 == 0) {
			switch (activeIndex) {
			case 0:
				if (!surface.c3(column0, row0, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 1:
				if (!surface.c3(column1, row0, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 2:
				if (!surface.c3(column2, row0, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 3:
				if (!surface.c3(column0, row1, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 4:
				if (!surface.c3(column1, row1, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 5:
				if (!surface.c3(column2, row1, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			default:
				throw new LimitFault();
			}
		} else {
			switch (activeIndex) {
			case 0:
				if (!surface.c3(column0, row0, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 1:
				if (!surface.c3(column1, row0, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 2:
				if (!surface.c3(column0, row1, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 3:
				if (!surface.c3(column1, row1, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 4:
				if (!surface.c3(column0, row2, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			case 5:
				if (!surface.c3(column1, row2, frames[0].acl(), frames[0].acm(), 2, ref drawn)) {
					throw new LimitFault();
				}

				break;
			default:
				throw new LimitFault();
			}
		}
	}

	/// <summary>
	/// For indices 0 to 5, setting the current index again does nothing. On a change,
	/// DrawActiveFrame runs for the old cell before activeIndex is updated and for the new cell
	/// after, so both positions pass through c3. Any other index clears the selection to -1 when
	/// allowNoSelection is set, and otherwise throws IndexFault. Drawing is skipped while no frames
	/// are loaded, but the state change is still raised.
	/// </summary>
	internal void SetActiveIndex(int index)
	{
		if (index >= 0 && index <= 5) {
			if (index != activeIndex) {
				if (frames[0] != null && activeIndex >= 0 && activeIndex <= 5) {
					this.DrawActiveFrame();
				}

				activeIndex = index;
				if (frames[0] != null) {
					this.DrawActiveFrame();
					dirty = true;
					if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
						((ControlHost)host).L1(this, false);
					}
				}

				this.RaiseStateChanged();
			}

			return;
		}

		if (allowNoSelection) {
			if (frames[0] != null && activeIndex >= 0 && activeIndex <= 5) {
				this.DrawActiveFrame();
				dirty = true;
				if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
					((ControlHost)host).L1(this, false);
				}
			}

			activeIndex = -1;
			this.RaiseStateChanged();
			return;
		}

		throw new IndexFault();
	}

	/// <summary>
	/// The old location is not compared, so every call marks the instance dirty. Like the size
	/// setters it passes true to L1, while content and state changes pass false.
	/// </summary>
	public void SetLocation(Point newLocation)
	{
		location = newLocation;
		dirty = true;
		if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
			((ControlHost)host).L1(this, true);
		}
	}

	/// <summary>
	/// The outer suspend lets both dimensions change before EndSuspend checks the surface, so it is
	/// resized once. The inner EndSuspend calls in SetWidth and SetHeight leave the count above
	/// zero, so their own L1 calls are skipped.
	/// </summary>
	public void SetSize(Size newSize)
	{
		if (newSize.Width == this.GetWidth() && newSize.Height == this.GetHeight()) {
			return;
		}

		this.BeginSuspend();
		this.SetWidth(newSize.Width);
		this.SetHeight(newSize.Height);
		this.EndSuspend();
	}

	/// <summary>
	/// Widths below one throw IndexFault, and an unchanged width returns early. When no outer
	/// suspend is active, the suspend pair lets EndSuspend see that the new size differs from the
	/// surface and run UpdateSurface; L1 is then called with true as well.
	/// </summary>
	public void SetWidth(int width)
	{
		if (width < 1) {
			throw new IndexFault();
		}

		if (width == size.Width) {
			return;
		}

		this.BeginSuspend();
		size = new Size(width, size.Height);
		dirty = true;
		this.EndSuspend();
		if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
			((ControlHost)host).L1(this, true);
		}
	}

	public void SetHeight(int height)
	{
		if (height < 1) {
			throw new IndexFault();
		}

		if (height == size.Height) {
			return;
		}

		this.BeginSuspend();
		size = new Size(size.Width, height);
		dirty = true;
		this.EndSuspend();
		if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
			((ControlHost)host).L1(this, true);
		}
	}

	public Control GetControl()
	{
		return host;
	}

	/// <summary>
	/// The first call only creates the surface at the current size through agx and returns without
	/// laying out frames. Later calls do nothing when the surface already has the control's size.
	/// Otherwise the surface is resized with N1 and, when frames are loaded, A3 recomputes the
	/// target frame size and the cell columns and rows for the new surface dimensions.
	/// </summary>
	private void UpdateSurface()
	{
		int targetWidth = 0;
		int targetHeight = 0;

		if (surface == null) {
			surface = Surface.agx(9U, this.GetWidth(), this.GetHeight(), id);
			return;
		}

		if (surface.acl() == this.GetWidth() && surface.acm() == this.GetHeight()) {
			return;
		}

		if (sourceFrames[0] == null) {
			surface.N1(9U, this.GetWidth(), this.GetHeight(), id);
			dirty = true;
			if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
				((ControlHost)host).L1(this, false);
			}
		} else {
			surface.N1(9U, this.GetWidth(), this.GetHeight(), id);
			if (!sourceFrames[0].A3(surface.acl(), surface.acm(), ref targetWidth, ref targetHeight, ref column0, ref column1, ref column2, ref row0, ref row1, ref row2, false)) {
				throw new LimitFault();
			}

			// frames[0] being the same object as sourceFrames[0] means the displayed frames are
			// the source buffers themselves. If the new target size differs from theirs, each slot
			// gets a buffer at the target size: refilled through E1 from a spare when one is kept,
			// built with r1 otherwise. The sources stay in sourceFrames.
			if (frames[0] == sourceFrames[0]) {
				if (sourceFrames[0].acl() != targetWidth || sourceFrames[0].acm() != targetHeight) {
					for (int frame = 0; frame < sourceFrames.Length; frame++) {
						if (spareFrames[frame] != null) {
							frames[frame] = spareFrames[frame];
							spareFrames[frame] = null;
							if (!sourceFrames[frame].E1(5U, frames[frame] as Surface, targetWidth, targetHeight)) {
								throw new LimitFault();
							}
						} else {
							frames[frame] = sourceFrames[frame].r1(5U, targetWidth, targetHeight);
							if (frames[frame] == null) {
								throw new LimitFault();
							}
						}
					}
				}

				surface.adk(frames[0], frames[1], frames[2], frames[3], frames[4], frames[5], true, id);
				if (activeIndex >= 0 && activeIndex <= 5) {
					this.DrawActiveFrame();
				}

				dirty = true;
				if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
					((ControlHost)host).L1(this, false);
				}
			} else {
				// Here the displayed frames are separate resized buffers. When the target size
				// changes and the sources already match it, the sources are displayed directly and
				// the resized buffers are kept in spareFrames for later reuse. Otherwise the
				// existing resized buffers are refilled through E1 at the new size.
				if (targetWidth != frames[0].acl() || targetHeight != frames[0].acm()) {
					if (sourceFrames[0].acl() == targetWidth && sourceFrames[0].acm() == targetHeight) {
						for (int frame = 0; frame < sourceFrames.Length; frame++) {
							spareFrames[frame] = frames[frame];
							frames[frame] = sourceFrames[frame];
						}
					} else {
						for (int frame = 0; frame < sourceFrames.Length; frame++) {
							if (!sourceFrames[frame].E1(5U, frames[frame] as Surface, targetWidth, targetHeight)) {
								throw new LimitFault();
							}
						}
					}
				}

				surface.adk(frames[0], frames[1], frames[2], frames[3], frames[4], frames[5], true, id);
				if (activeIndex >= 0 && activeIndex <= 5) {
					this.DrawActiveFrame();
				}

				dirty = true;
				if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
					((ControlHost)host).L1(this, false);
				}
			}
		}
	}

	public int GetWidth()
	{
		return size.Width;
	}

	public int GetHeight()
	{
		return size.Height;
	}

	public bool IsVisible()
	{
		return visible;
	}

	public void Show()
	{
		if (!visible) {
			visible = true;
			dirty = true;
			if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
				((ControlHost)host).L1(this, false);
			}
		}
	}

	public void Hide()
	{
		if (visible) {
			visible = false;
			dirty = true;
			// The visible check used by the other setters is left out because visible was just
			// cleared; the host is still notified after hiding.
			if (suspendCount == 0 && this.IsHostShown() && !initializing) {
				((ControlHost)host).L1(this, false);
			}
		}
	}

	public void ToggleVisible()
	{
		if (visible) {
			this.Hide();
		} else {
			this.Show();
		}
	}

	public void SetVisible(bool value)
	{
		if (value) {
			this.Show();
		} else {
			this.Hide();
		}
	}

	public bool IsHostEnabled()
	{
		return ((IHostContainer)host).IsHostEnabled();
	}

	public bool IsHostShown()
	{
		return ((IHostContainer)host).IsHostShown();
	}

	public bool IsEnabled()
	{
		return enabled;
	}

	public void Enable()
	{
		if (!enabled) {
			enabled = true;
			dirty = true;
			if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
				((ControlHost)host).L1(this, false);
			}
		}
	}

	public void Disable()
	{
		if (enabled) {
			enabled = false;
			dirty = true;
			if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
				((ControlHost)host).L1(this, false);
			}
		}
	}

	public void ToggleEnabled()
	{
		if (enabled) {
			this.Disable();
		} else {
			this.Enable();
		}
	}

	public void SetEnabled(bool value)
	{
		if (value) {
			this.Enable();
		} else {
			this.Disable();
		}
	}

	/// <summary>
	/// Rectangle.Contains excludes the right and bottom edges, so with location (10,10) and size
	/// 20x20, (29,29) hits and (30,30) does not. A hidden control or a hidden host also misses.
	/// </summary>
	internal bool HitTest(Point point)
	{
		if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point)) {
			if (this.IsVisible() && this.IsHostShown()) {
				return true;
			}

			return false;
		}

		return false;
	}

	/// <summary>
	/// Points outside the control throw IndexFault. Each branch picks the column and row whose
	/// start the point has passed, then checks that the point also falls within frames[0]'s size
	/// from that start, so gaps between cells select nothing. Example with row2 zero, columns 0, 40
	/// and 80, rows 0 and 40, and 32x32 frames: (85,45) selects 5, while (75,10) is past column1
	/// but beyond 40+32 and changes nothing.
	/// </summary>
	private void SelectFrameAt(int x, int y)
	{
		if (x < 0 || x >= this.GetWidth()) {
			throw new IndexFault();
		}

		if (y < 0 || y >= this.GetHeight()) {
			throw new IndexFault();
		}

		if (frames[0] != null) {
			if (row2 == 0) {
				if (x >= column2) {
					if (y >= row1) {
						if (x < column2 + frames[0].acl() && y < row1 + frames[0].acm()) {
							this.SetActiveIndex(5);
						}
					} else if (y >= row0 && x < column2 + frames[0].acl() && y < row0 + frames[0].acm()) {
						this.SetActiveIndex(2);
					}
				} else if (x >= column1) {
					if (y >= row1) {
						if (x < column1 + frames[0].acl() && y < row1 + frames[0].acm()) {
							this.SetActiveIndex(4);
						}
					} else {
						if (y >= row0 && x < column1 + frames[0].acl() && y < row0 + frames[0].acm()) {
							this.SetActiveIndex(1);
						}
					}
				} else {
					if (x >= column0) {
						if (y >= row1) {
							if (x < column0 + frames[0].acl() && y < row1 + frames[0].acm()) {
								this.SetActiveIndex(3);
							}
						} else {
							if (y >= row0 && x < column0 + frames[0].acl() && y < row0 + frames[0].acm()) {
								this.SetActiveIndex(0);
							}
						}
					}
				}
			} else {
				if (x >= column1) {
					if (y >= row2) {
						if (x < column1 + frames[0].acl() && y < row2 + frames[0].acm()) {
							this.SetActiveIndex(5);
						}
					} else if (y >= row1) {
						if (x < column1 + frames[0].acl() && y < row1 + frames[0].acm()) {
							this.SetActiveIndex(3);
						}
					} else {
						if (y >= row0 && x < column1 + frames[0].acl() && y < row0 + frames[0].acm()) {
							this.SetActiveIndex(1);
						}
					}
				} else {
					if (x >= column0) {
						if (y >= row2) {
							if (x < column0 + frames[0].acl() && y < row2 + frames[0].acm()) {
								this.SetActiveIndex(4);
							}
						} else if (y >= row1) {
							if (x < column0 + frames[0].acl() && y < row1 + frames[0].acm()) {
								this.SetActiveIndex(2);
							}
						} else {
							if (y >= row0 && x < column0 + frames[0].acl() && y < row0 + frames[0].acm()) {
								this.SetActiveIndex(0);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true for any point inside a visible control on a shown host, even when it is
	/// disabled or blocked by the cursor override; in that case nothing is selected. Enabled
	/// controls pass the click to ClickDispatcher.L and then select the cell under the point,
	/// converted to control-relative coordinates.
	/// </summary>
	public bool HandleMouseDown(Point point)
	{
		int localX = 0;
		int localY = 0;
		bool handled = false;

		if (new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point)) {
			if (this.IsVisible() && this.IsHostShown()) {
				if (this.IsEnabled() && this.IsHostEnabled() && (cursorOverrideDepth == 0 || allowDuringCursorOverride)) {
					if (usesClickDispatcher && this.GetControl() != null && clickDispatcher == null) {
						clickDispatcher = ClickDispatcher.M((IHostContainer)host);
					}

					if (usesClickDispatcher) {
						ClickDispatcher.L(host, ref handled);
					}

					localX = point.X - this.GetLocation().X;
					localY = point.Y - this.GetLocation().Y;
					this.SelectFrameAt(localX, localY);
				}

				return true;
			}

			return false;
		}

		return false;
	}

	/// <summary>
	/// Selects the cell under the pointer in the same way as a click, but without going through the
	/// click dispatcher.
	/// </summary>
	public bool HandleMouseHover(Point point)
	{
		if (!new Rectangle(location.X, location.Y, size.Width, size.Height).Contains(point)) {
			return false;
		}

		int localX = 0;
		int localY = 0;
		if (!(this.IsVisible() && this.IsHostShown())) {
			return false;
		}

		if (this.IsEnabled() && this.IsHostEnabled() && (cursorOverrideDepth == 0 || allowDuringCursorOverride)) {
			localX = point.X - this.GetLocation().X;
			localY = point.Y - this.GetLocation().Y;
			this.SelectFrameAt(localX, localY);
		}

		return true;
	}

	public void Paint(Graphics graphics, Rectangle clip)
	{
		if (suspendCount == 0 && this.IsVisible() && this.IsHostShown() && clip.IntersectsWith(new Rectangle(new Point(location.X, location.Y), size))) {
			this.Render(graphics, clip);
		}
	}

	/// <summary>
	/// dirty is cleared whenever the visibility checks pass, even when graphics or surface is null
	/// and nothing is drawn.
	/// </summary>
	private void Render(Graphics graphics, Rectangle clip)
	{
		if (suspendCount == 0 && this.IsVisible() && this.IsHostShown()) {
			dirty = false;
			if (graphics != null && surface != null) {
				surface.x4(graphics, this.GetLocation().X, this.GetLocation().Y);
			}
		}
	}

	/// <summary>
	/// Accepts a full set of six non-null, equally sized buffers; a wrong array length throws
	/// IndexFault. A null array or an incomplete or mismatched set unloads any current frames
	/// through ApplyFrames(null). If every loaded frame compares equal to the new one through adr,
	/// nothing happens. Otherwise each buffer goes through o1(5U), and the results, not the
	/// caller's buffers, are passed to ApplyFrames.
	/// </summary>
	internal void SetFrames(PixelBuffer[] source)
	{
		PixelBuffer[] copies = null;
		bool invalid = false;
		bool unchanged = true;
		if (source != null) {
			if (source.Length != sourceFrames.Length) {
				throw new IndexFault();
			}

			invalid = false;
			for (int frame = 0; frame < sourceFrames.Length; frame++) {
				if (source[frame] == null) {
					invalid = true;
					break;
				}

				if (frame > 0 && (source[0].acl() != source[frame].acl() || source[0].acm() != source[frame].acm())) {
					invalid = true;
					break;
				}
			}
		} else {
			invalid = true;
		}

		if (invalid) {
			if (sourceFrames[0] != null) {
				this.ApplyFrames(null);
			}

			return;
		}

		if (sourceFrames[0] != null) {
			unchanged = true;
			for (int frame = 0; frame < sourceFrames.Length; frame++) {
				if (!sourceFrames[frame].adr(source[frame])) {
					unchanged = false;
					break;
				}
			}

			if (unchanged) {
				return;
			}

			copies = new PixelBuffer[sourceFrames.Length];
			for (int frame = 0; frame < sourceFrames.Length; frame++) {
				copies[frame] = source[frame].o1(5U);
				// If one o1 call returns null, the results made so far are disposed and null is
				// passed on. A failed copy therefore unloads the current frames rather than
				// applying part of a set.
				if (copies[frame] == null) {
					for (int copied = 0; copied < frame; copied++) {
						copies[copied].Dispose();
						copies[copied] = null;
					}

					copies = null;
					break;
				}
			}

			this.ApplyFrames(copies);
		} else {
			copies = new PixelBuffer[sourceFrames.Length];
			for (int frame = 0; frame < sourceFrames.Length; frame++) {
				copies[frame] = source[frame].o1(5U);
				if (copies[frame] == null) {
					for (int copied = 0; copied < frame; copied++) {
						copies[copied].Dispose();
						copies[copied] = null;
					}

					copies = null;
					break;
				}
			}

			this.ApplyFrames(copies);
		}
	}

	/// <summary>
	/// Takes ownership of incoming: each buffer in it is either disposed or moved into
	/// sourceFrames, and its slot is set to null, so the caller must not use them afterwards. An
	/// invalid set is disposed at once. It then clears the surface through adn when frames were
	/// loaded, and returns with no change when none were.
	/// </summary>
	internal void ApplyFrames(PixelBuffer[] incoming)
	{
		int targetWidth = 0;
		int targetHeight = 0;
		bool hadFrames = false;
		bool invalid = false;
		bool unchanged = true;
		bool keepLayout = false;
		if (incoming != null) {
			if (incoming.Length != sourceFrames.Length) {
				throw new IndexFault();
			}

			invalid = false;
			for (int frame = 0; frame < sourceFrames.Length; frame++) {
				if (incoming[frame] == null) {
					invalid = true;
					break;
				}

				if (frame > 0 && (incoming[0].acl() != incoming[frame].acl() || incoming[0].acm() != incoming[frame].acm())) {
					invalid = true;
					break;
				}
			}

			if (invalid) {
				for (int frame = 0; frame < sourceFrames.Length; frame++) {
					if (incoming[frame] != null) {
						incoming[frame].Dispose();
						incoming[frame] = null;
					}
				}
			}
		} else {
			invalid = true;
		}

		if (surface == null) {
			this.UpdateSurface();
		}

		if (sourceFrames[0] != null) {
			hadFrames = true;
			if (!invalid) {
				unchanged = true;
				// Each incoming frame that adr finds equal to the loaded one is disposed. The loop
				// does not stop at the first difference, because every matching buffer must be
				// released. If all six match, nothing else changes; otherwise one match sets
				// keepLayout, so only the changed slots are replaced below, at the current
				// displayed size.
				for (int frame = 0; frame < sourceFrames.Length; frame++) {
					if (!sourceFrames[frame].adr(incoming[frame])) {
						unchanged = false;
					} else {
						incoming[frame].Dispose();
						incoming[frame] = null;
						keepLayout = true;
					}
				}

				if (unchanged) {
					return;
				}
			}

			// Without a matching frame, the old layout is still kept when the new set has the same
			// size as the old sources, and the current displayed size becomes the target. All old
			// sources are disposed. Resized buffers move to spareFrames for reuse by the refill
			// below, while displayed slots that were the sources themselves are just cleared.
			if (!keepLayout) {
				if (!invalid && sourceFrames[0].acl() == incoming[0].acl() && sourceFrames[0].acm() == incoming[0].acm()) {
					keepLayout = true;
					targetWidth = frames[0].acl();
					targetHeight = frames[0].acm();
				}

				for (int frame = 0; frame < sourceFrames.Length; frame++) {
					if (frames[frame] == sourceFrames[frame]) {
						frames[frame] = null;
					} else {
						spareFrames[frame] = frames[frame];
						frames[frame] = null;
					}

					sourceFrames[frame].Dispose();
					sourceFrames[frame] = null;
				}
			} else {
				targetWidth = frames[0].acl();
				targetHeight = frames[0].acm();
				for (int frame = 0; frame < sourceFrames.Length; frame++) {
					if (incoming[frame] != null) {
						if (frames[frame] == sourceFrames[frame]) {
							frames[frame] = null;
						} else {
							spareFrames[frame] = frames[frame];
							frames[frame] = null;
						}

						sourceFrames[frame].Dispose();
						sourceFrames[frame] = null;
					}
				}
			}
		} else {
			if (invalid) {
				return;
			}

			hadFrames = false;
		}

		// A3 is called only when the layout changes; it writes the target size and cell positions
		// from the surface size. Each new buffer already at the target size is displayed directly.
		// The others get a resized buffer, refilled from a spare through E1 or built with r1, and
		// a false or null result throws LimitFault.
		if (!invalid) {
			if (!keepLayout && !incoming[0].A3(surface.acl(), surface.acm(), ref targetWidth, ref targetHeight, ref column0, ref column1, ref column2, ref row0, ref row1, ref row2, false)) {
				throw new LimitFault();
			}

			for (int frame = 0; frame < sourceFrames.Length; frame++) {
				if (incoming[frame] != null) {
					sourceFrames[frame] = incoming[frame];
					incoming[frame] = null;
					if (sourceFrames[frame].acl() == targetWidth && sourceFrames[frame].acm() == targetHeight) {
						frames[frame] = sourceFrames[frame];
					} else {
						if (spareFrames[frame] != null) {
							frames[frame] = spareFrames[frame];
							spareFrames[frame] = null;
							if (!sourceFrames[frame].E1(5U, frames[frame] as Surface, targetWidth, targetHeight)) {
								throw new LimitFault();
							}
						} else {
							frames[frame] = sourceFrames[frame].r1(5U, targetWidth, targetHeight);
							if (frames[frame] == null) {
								throw new LimitFault();
							}
						}
					}
				}
			}

			// adk receives true only when loaded frames were replaced by a set with a new layout,
			// and false for a first load or when the layout was kept.
			if (hadFrames && !keepLayout) {
				surface.adk(frames[0], frames[1], frames[2], frames[3], frames[4], frames[5], true, id);
			} else {
				surface.adk(frames[0], frames[1], frames[2], frames[3], frames[4], frames[5], false, id);
			}

			if (activeIndex >= 0 && activeIndex <= 5) {
				this.DrawActiveFrame();
			}

			dirty = true;
			if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
				((ControlHost)host).L1(this, false);
			}
		} else {
			surface.adn(this.GetWidth(), this.GetHeight(), true, id);
			dirty = true;
			if (suspendCount == 0 && visible && this.IsHostShown() && !initializing) {
				((ControlHost)host).L1(this, false);
			}
		}
	}

	internal bool HasFrames()
	{
		// Only slot 0 is checked because sets are loaded and unloaded six at a time.
		if (sourceFrames[0] != null) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Calls nest, and each BeginSuspend needs a matching EndSuspend.
	/// </summary>
	public void BeginSuspend()
	{
		suspendCount++;
	}

	public void EndSuspend()
	{
		// Going below zero throws LimitFault. When the last suspend ends with pending changes and
		// construction is over, a surface that is missing or differs from the control size is
		// rebuilt through UpdateSurface. Otherwise the host is notified only if the control is
		// visible and the host shown.
		suspendCount--;
		if (suspendCount < 0) {
			throw new LimitFault();
		}

		if (suspendCount == 0 && dirty && !initializing) {
			if (surface == null || surface.acl() != this.GetWidth() || surface.acm() != this.GetHeight()) {
				this.UpdateSurface();
			} else {
				if (visible && this.IsHostShown()) {
					((ControlHost)host).L1(this, false);
				}
			}
		}
	}

	/// <summary>
	/// A surface host cannot hold children, so attaching one always throws LimitFault.
	/// </summary>
	public void Attach(IHostContainer child)
	{
		throw new LimitFault();
	}

	public void SetBackColor(Color color)
	{
	}

	public int GetSuspendCount()
	{
		return suspendCount;
	}

	public bool IsLocationZero()
	{
		Point current = this.GetLocation();
		if (current.X == 0) {
			if (this.GetLocation().Y == 0) {
				return true;
			}
		}

		return false;
	}

	public bool IsOriginZero()
	{
		Point current = this.GetLocation();
		if (current.X == 0) {
			if (this.GetLocation().Y == 0) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Only the first nested push saves the current cursor and switches to BlankCursor, and only
	/// the pop that brings the depth back to zero restores it. Example: push, push, SetCursor(x),
	/// pop, pop leaves cursor set to x, because SetCursor stored x in savedCursor while the
	/// override was active.
	/// </summary>
	public void PushCursorOverride()
	{
		cursorOverrideDepth++;
		if (cursorOverrideDepth == 1) {
			savedCursor = cursor;
			cursor = ProgramHost.BlankCursor;
		}
	}

	public void PopCursorOverride()
	{
		// More pops than pushes throw LimitFault.
		cursorOverrideDepth--;
		if (cursorOverrideDepth < 0) {
			throw new LimitFault();
		}

		if (cursorOverrideDepth == 0) {
			cursor = savedCursor;
		}
	}

	public Cursor GetCursor()
	{
		// While the override is active, callers see the saved cursor rather than BlankCursor.
		if (cursor == ProgramHost.BlankCursor) {
			return savedCursor;
		}

		return cursor;
	}

	public void SetCursor(Cursor newCursor)
	{
		// Null and BlankCursor are rejected with IndexFault, so within this class BlankCursor is
		// only set by PushCursorOverride.
		if (newCursor == null) {
			throw new IndexFault();
		}

		if (newCursor == ProgramHost.BlankCursor) {
			throw new IndexFault();
		}

		if (cursor == ProgramHost.BlankCursor) {
			savedCursor = newCursor;
		} else {
			cursor = newCursor;
		}
	}

	public int GetCursorOverrideDepth()
	{
		return cursorOverrideDepth;
	}

	/// <summary>
	/// When true, clicks and state changes go through a ClickDispatcher created lazily for the
	/// host.
	/// </summary>
	private bool usesClickDispatcher = true;
	private ClickDispatcher clickDispatcher;
	/// <summary>
	/// Lets clicks and hovers select cells even while the cursor override is pushed.
	/// </summary>
	private bool allowDuringCursorOverride;
	/// <summary>
	/// Set by each visible change and cleared by Render; EndSuspend only acts when the count
	/// reaches zero while this is set.
	/// </summary>
	private bool dirty;
	private Point location = new Point();
	private Size size = new Size();
	private bool visible = true;
	private bool enabled = true;
	/// <summary>
	/// True until the constructor finishes, which stops setters and EndSuspend from notifying the
	/// host during construction.
	/// </summary>
	private bool initializing = true;
	private int suspendCount;
	private int cursorOverrideDepth;
	private Cursor savedCursor = Cursors.Default;
	private Cursor cursor = Cursors.Default;
	private StateChangedHandler stateChanged;
	private Surface surface;
	private uint id;
	private Control host;
	/// <summary>
	/// The selected cell, 0 to 5, or -1 when no cell is selected; starts at 0.
	/// </summary>
	private int activeIndex;
	/// <summary>
	/// Cell origins written by A3; row2 being zero switches the grid between three columns by two
	/// rows and two columns by three rows.
	/// </summary>
	private int column0;
	private int column1;
	private int column2;
	private int row0;
	private int row1;
	private int row2;
	private bool allowNoSelection;
	/// <summary>
	/// Buffers as passed to ApplyFrames, owned and disposed by this instance.
	/// </summary>
	private PixelBuffer[] sourceFrames = new PixelBuffer[6];
	/// <summary>
	/// Displayed buffers at the layout's target size; a slot is either the same object as its
	/// source or a separate resized buffer.
	/// </summary>
	private PixelBuffer[] frames = new PixelBuffer[6];
	/// <summary>
	/// Resized buffers kept back from frames so they can be refilled through E1 instead of building
	/// new ones with r1.
	/// </summary>
	private PixelBuffer[] spareFrames = new PixelBuffer[6];
	private static SpinLock registryLock = new SpinLock();
	/// <summary>
	/// Shared by all instances and grown in blocks of 1024; Register only touches it while holding
	/// registryLock.
	/// </summary>
	private static SurfaceHost[] registry = new SurfaceHost[1024];
}
