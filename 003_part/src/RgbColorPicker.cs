/*
 * Keeps three 256-entry count tables, one per colour channel, and draws each one as a strip laid
 * side by side, with one strip in the centre and the other two shown at its edges. LoadTables
 * fills a base copy and a current copy of each table. The Update, Refresh, Apply and Sync methods
 * rebuild a current table from the base table (or from itself) through a PixelBuffer transform,
 * refill only the strips that changed, and move the touched channel's strip to the centre. All
 * three strips share one scale, shownMax, which is the largest entry across the current tables, so
 * a change to it refills every strip. Show and Arrange bracket changes with a suspend counter, so
 * nested calls reach the client's SetHitTarget only after the outermost Arrange. Each new instance
 * is also added to a static registry under a lock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


internal sealed class RgbColorPicker : IPointChecker, IPointerTarget, IControlElement
{
	public const uint ZeroFlag = 0u;
	/// <summary>
	/// Looked up by IsHit on the first qualifying hit while trackPanel is set, and kept after that.
	/// </summary>
	private CollapsiblePanel ownerPanel = null;
	private bool dirty = false;	// changed but not yet displayed
	/// <summary>
	/// Extra pixels on each side of every strip. Each strip is 256 + 2 * margin wide, and the
	/// constructor rejects negative values.
	/// </summary>
	private int margin = 0;
	/// <summary>
	/// When set, IsHit resolves the owning CollapsiblePanel and routes activation through it before
	/// cycling strips.
	/// </summary>
	private bool trackPanel = true;
	private uint lineColor = unchecked((uint)System.Drawing.Color.Silver.ToArgb());
	/// <summary>
	/// Nesting depth of Update/Repaint. While it is above zero the wait cursor is in place, and
	/// IsHit and IsOver do not cycle strips.
	/// </summary>
	private int busyCount = 0;
	/// <summary>
	/// Cursor that Repaint restores when busyCount returns to zero. SetCursor also stores a request
	/// here when it is made while busy.
	/// </summary>
	private Cursor savedCursor = Cursors.Default;
	/// <summary>
	/// Cursor in use. It equals AppEnvironment.WaitCursor only while busyCount is above zero.
	/// </summary>
	private Cursor cursor = Cursors.Default;
	/// <summary>
	/// One strip per channel. Each is 256 + 2 * margin pixels wide, created at the initial height
	/// and filled with backColor.
	/// </summary>
	private PixelBuffer redView;
	private PixelBuffer greenView;
	private PixelBuffer blueView;
	/// <summary>
	/// Display order: index 1 is drawn in the centre, index 0 to its left and index 2 to its right.
	/// Every write keeps it at one of the cyclic orders red-green-blue, blue-red-green or
	/// green-blue-red, so the centre entry fixes the other two. The UpdateAll-style methods and
	/// AdoptChannel rely on this.
	/// </summary>
	private PixelBuffer[] views;
	private bool constructing = true;	// true while constructing
	/// <summary>
	/// Reported by IsPressed, and required by Draw and every hit test. The constructor's SetEnabled
	/// call replaces this start value with its argument.
	/// </summary>
	private bool pressed = true;
	/// <summary>
	/// Starts at 0 x 0, and the minimum width and height exclude that size, so the constructor's
	/// SetSize always applies the initial size.
	/// </summary>
	private Size size = default(Size);
	/// <summary>
	/// Reported by IsDragging. IsHit and IsOver cycle strips only while it is set. The constructor
	/// replaces this start value through SetVisible.
	/// </summary>
	private bool dragging = true;
	/// <summary>
	/// Base tables as last given to LoadTables. Every transform called with fromCurrent false
	/// starts from these.
	/// </summary>
	private unsafe uint* baseRed = null;
	private unsafe uint* baseGreen = null;
	private unsafe uint* baseBlue = null;
	/// <summary>
	/// Current tables, the ones drawn. A transform writes here only when its result differs from
	/// what is already stored.
	/// </summary>
	private unsafe uint* red = null;
	private unsafe uint* green = null;
	private unsafe uint* blue = null;
	/// <summary>
	/// Extra tables handed to PixelBuffer.CopyRegion together with work. The constructor does not
	/// clear them.
	/// </summary>
	private unsafe uint* scratchA = null;
	private unsafe uint* scratchB = null;
	/// <summary>
	/// Output of every PixelBuffer transform. It is first compared with the current table and then
	/// copied into it.
	/// </summary>
	private unsafe uint* work = null;
	/// <summary>
	/// Largest entry among the three base tables. Zero means no data, and every update method then
	/// returns false at once.
	/// </summary>
	private uint maxCount = 0u;
	/// <summary>
	/// Largest entry of each base table, saved by LoadTables and restored by the Sync methods.
	/// </summary>
	private uint baseRedMax = 0u;
	private uint baseGreenMax = 0u;
	private uint baseBlueMax = 0u;
	/// <summary>
	/// Scale passed to every strip fill: the largest of redMax, greenMax and blueMax. When it
	/// changes, all three strips are refilled.
	/// </summary>
	private uint shownMax = 0u;
	/// <summary>
	/// Largest entry of each current table.
	/// </summary>
	private uint redMax = 0u;
	private uint greenMax = 0u;
	private uint blueMax = 0u;
	/// <summary>
	/// ARGB value used to clear the strips and passed as the fill colour, converted with
	/// Color.FromArgb after an unchecked cast to int.
	/// </summary>
	private uint backColor;
	/// <summary>
	/// Parent passed to the constructor and cast to Control there. It must also be an IClickable:
	/// every notification calls SetHitTarget through an 'as' cast, and a null result fails with a
	/// NullReferenceException.
	/// </summary>
	private Control client;
	private Point location = default(Point);
	private int suspendCount = 0;	// non-zero while updates are suspended
	/// <summary>
	/// Guards every read and write of instances inside Register.
	/// </summary>
	private static CriticalLock registryLock;
	/// <summary>
	/// Registry of constructed pickers. It starts with 1024 slots and grows by 1024 when every slot
	/// is taken.
	/// </summary>
	private static RgbColorPicker[] instances;
	/// <summary>
	/// Backing memory for all nine 256-entry tables; the pointer fields above point into it.
	/// </summary>
	private PooledBlock tableBlock;

	/// <summary>
	/// Sets up the registry with 1024 empty slots before any picker is built.
	/// </summary>
	static RgbColorPicker()
	{
		RgbColorPicker.registryLock = new CriticalLock();
		RgbColorPicker.instances = new RgbColorPicker[1024];
		for (int i = 0; i < RgbColorPicker.instances.Length; i++)
		{
			RgbColorPicker.instances[i] = null;
		}
	}

	/// <summary>
	/// Defaults shared by the shorter factories: dragging and pressed on, a 5-pixel margin and
	/// panel tracking on. With margin 5 the width must be at least 276.
	/// </summary>
	internal static RgbColorPicker Create(IControlElement parent, uint backColor, Point location, Size size)
	{
		return RgbColorPicker.Construct(parent, backColor, location, size, true, true, 5, true);
	}

	internal static RgbColorPicker CreateIn(IControlElement parent, uint backColor, Point location, Size size, bool dragging)
	{
		return RgbColorPicker.Construct(parent, backColor, location, size, dragging, true, 5, true);
	}

	internal static RgbColorPicker CreateIs(IControlElement parent, uint backColor, Point location, Size size, bool dragging, bool pressed)
	{
		return RgbColorPicker.Construct(parent, backColor, location, size, dragging, pressed, 5, true);
	}

	internal static RgbColorPicker CreateOn(IControlElement parent, uint backColor, Point location, Size size, bool dragging, bool pressed, int margin)
	{
		return RgbColorPicker.Construct(parent, backColor, location, size, dragging, pressed, margin, true);
	}

	/// <summary>
	/// Checks parent for null, builds the picker, then hands it to parent.SetParent. The
	/// constructor therefore never sees a null parent.
	/// </summary>
	internal static RgbColorPicker Construct(IControlElement parent, uint backColor, Point location, Size size, bool dragging, bool pressed, int margin, bool trackPanel)
	{
		RgbColorPicker picker = null;
		if (parent == null) throw new InvalidArgumentException();
		picker = new RgbColorPicker(parent, backColor, location, size, dragging, pressed, margin, trackPanel);
		// Runs after construction, so the parent receives a picker that is registered and has
		// constructing cleared.
		parent.SetParent(picker);
		return picker;
	}

	/// <summary>
	/// Throws for a negative margin, for a parent that is not a Control (InvalidCastException from
	/// the cast), for a width below 256 + 2 * (margin + 5), for a height below 1, or when the
	/// allocation returns null.
	/// </summary>
	private unsafe RgbColorPicker(IControlElement parent, uint initialBackColor, Point initialLocation, Size initialSize, bool initialDragging, bool initialPressed, int initialMargin, bool initialTrackPanel)
	{
		if (initialMargin < 0) throw new InvalidArgumentException();
		// Opens a suspend bracket that the Arrange call near the end closes. Together with the
		// constructing flag, it keeps every setter below from notifying the client.
		Show();
		// The margin must be stored before SetSize, because SetLeft's minimum width depends on it.
		this.margin = initialMargin;
		this.trackPanel = initialTrackPanel;
		this.client = (Control)parent;
		this.backColor = initialBackColor;
		SetLocation(initialLocation);
		SetSize(initialSize);
		// One block of 9 × 256 uints (9216 bytes) holds the base, current, scratch and work tables
		// back to back, each starting 256 entries after the previous one.
		this.tableBlock = BlockAllocator.AllocateStandardBytes(sizeof(uint) * 256 * 9, false);
		if (this.tableBlock == null) throw new InvalidStateException();
		this.baseRed = (uint*)this.tableBlock.baseAddress;
		this.baseGreen = this.baseRed + 256;
		this.baseBlue = this.baseGreen + 256;
		this.red = this.baseBlue + 256;
		this.green = this.red + 256;
		this.blue = this.green + 256;
		this.scratchA = this.blue + 256;
		this.scratchB = this.scratchA + 256;
		this.work = this.scratchB + 256;
		this.redView = PooledBitmap.CreateWithFormat(0u, 256 + (this.margin << 1), initialSize.Height, this.backColor);
		this.greenView = PooledBitmap.CreateWithFormat(0u, 256 + (this.margin << 1), initialSize.Height, this.backColor);
		this.blueView = PooledBitmap.CreateWithFormat(0u, 256 + (this.margin << 1), initialSize.Height, this.backColor);
		this.views = new PixelBuffer[] {
			this.redView,
			this.greenView,
			this.blueView
		};
		// Only the base and current tables are cleared here.
		for (int i = 0; i < 256; i++)
		{
			this.baseRed[i] = 0;
			this.baseGreen[i] = 0;
			this.baseBlue[i] = 0;
			this.red[i] = 0;
			this.green[i] = 0;
			this.blue[i] = 0;
		}
		// Both fields start true and change only when the argument is false, so they end up equal
		// to the arguments.
		this.SetVisible(initialDragging);
		this.SetEnabled(initialPressed);
		// Closes the bracket opened at the top. dirty is set by now, but constructing is still
		// true, so no notification goes out.
		this.Arrange();
		// Register catches any exception raised inside it, so construction continues whether or
		// not a slot was taken.
		Register(this);
		this.constructing = false;
	}

	/// <summary>
	/// Places picker in the lowest empty slot of the static registry, and grows the array by 1024
	/// when no slot is empty.
	/// </summary>
	private static void Register(RgbColorPicker picker)
	{
		int token = 0;
		RgbColorPicker[] previous = null;
		if (picker == null) throw new InvalidArgumentException();
		try
		{
			// Spins until TryEnter hands back a non-zero token. The same token must be passed to
			// Exit.
			do
			{
				RgbColorPicker.registryLock.TryEnter(ref token);
			}
			while (token == 0);
			// The whole array is scanned for the same instance before any slot is taken.
			for (int i = 0; i < RgbColorPicker.instances.Length; i++)
			{
				if (RgbColorPicker.instances[i] == picker) throw new InvalidStateException();
			}
			// Takes the lowest empty index, then releases the lock and returns.
			for (int j = 0; j < RgbColorPicker.instances.Length; j++)
			{
				if (RgbColorPicker.instances[j] == null)
				{
					RgbColorPicker.instances[j] = picker;
					RgbColorPicker.registryLock.Exit(token);
					return;
				}
			}
			// No empty slot: the entries are copied into an array 1024 longer, and the old array
			// is cleared as it goes. With 1024 full slots, the picker lands at index 1024 of a
			// 2048-slot array.
			previous = RgbColorPicker.instances;
			RgbColorPicker.instances = new RgbColorPicker[previous.Length + 1024];
			for (int k = 0; k < previous.Length; k++)
			{
				RgbColorPicker.instances[k] = previous[k];
				previous[k] = null;
			}
			RgbColorPicker.instances[previous.Length] = picker;
			for (int m = previous.Length + 1; m < RgbColorPicker.instances.Length; m++)
			{
				RgbColorPicker.instances[m] = null;
			}
			previous = null;
			RgbColorPicker.registryLock.Exit(token);
		}
		catch (System.Exception)
		{
			// Every exception raised in the try ends here, including the duplicate check's
			// InvalidStateException, and none is rethrown. The lock is released only if a token
			// was obtained.
			if (token != 0) RgbColorPicker.registryLock.Exit(token);
		}
	}

	/// <summary>
	/// True until tables with a non-zero entry are loaded. It is true again after Reset2, or after
	/// a load of all-zero tables.
	/// </summary>
	internal bool IsIdle()
	{
		if (this.maxCount != 0u) return false;
		return true;
	}

	/// <summary>
	/// Clears every base and current table, their maxima and all three strips, which leaves the
	/// picker idle. It does nothing when the picker is already idle, and it keeps the view order.
	/// </summary>
	internal unsafe void Reset2()
	{
		if (this.maxCount != 0u)
		{
			for (int i = 0; i < 256; i++)
			{
				this.baseRed[i] = 0u;
				this.baseGreen[i] = 0u;
				this.baseBlue[i] = 0u;
				this.red[i] = 0u;
				this.green[i] = 0u;
				this.blue[i] = 0u;
			}
			this.maxCount = 0u;
			this.baseRedMax = 0u;
			this.baseGreenMax = 0u;
			this.baseBlueMax = 0u;
			this.shownMax = 0u;
			this.redMax = 0u;
			this.greenMax = 0u;
			this.blueMax = 0u;
			Show();
			// The strips are repainted to plain background here rather than filled from the zeroed
			// tables.
			this.redView.FillWithArgb(this.backColor);
			this.greenView.FillWithArgb(this.backColor);
			this.blueView.FillWithArgb(this.backColor);
			Arrange();
			this.dirty = true;
			if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		}
	}

	/// <summary>
	/// Rebuilds the red current table from baseRed with PixelBuffer.ScaleRows(amount) and puts the
	/// red strip in the centre. Returns false when idle, or when the result equals the current
	/// table and red was already centred. Returns true when either the table or the order changed.
	/// The other single-channel transform methods below follow these same steps and differ only in
	/// transform, source table and channel.
	/// </summary>
	internal unsafe bool ChannelFactory(int amount)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		// Any order with red out of the centre becomes blue-red-green, the only cyclic order that
		// has red in the middle.
		if (this.views[1] != this.redView)
		{
			this.views[0] = this.blueView;
			this.views[1] = this.redView;
			this.views[2] = this.greenView;
			reordered = true;
		}
		// work receives the transformed copy, and red stays untouched until the comparison shows a
		// difference.
		PixelBuffer.ScaleRows(amount, this.baseRed, this.work);
		diff = 0;
		// The OR of XORs is zero only when all 256 entries match, so one pass tells whether
		// anything changed.
		for (int i = 0; i < 256; i++) diff |= this.red[i] ^ this.work[i];
		if (diff == 0)
		{
			// Only the order changed, so no strip needs refilling. The client is still told,
			// because the strips now sit in different places. This path skips Show and Arrange.
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		// Opens a bracket that the Arrange below closes, so the strip fills do not notify on their
		// own.
		Show();
		channelMax = 0u;
		// Copies work into red while tracking a running maximum without branches. sign is -1 when
		// the entry is below the maximum so far and 0 otherwise, and the masks keep the larger
		// value. With maximum 5, entry 7 gives 2 >> 31 = 0 and takes 7, while entry 3 gives -2 >>
		// 31 = -1 and keeps 5. This holds while the two values differ by less than 2^31.
		for (int j = 0; j < 256; j++)
		{
			this.red[j] = this.work[j];
			sign = (int)(this.red[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.red[j]) | ((uint)sign & channelMax);
		}
		// Saved so that the other two strips are refilled only if the shared scale moves.
		previousMax = this.shownMax;
		// shownMax is recomputed only when red's own maximum moved. It becomes the largest of the
		// three channel maxima: red 40, green 55 and blue 30 give 55.
		if (channelMax != this.redMax)
		{
			this.redMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		// The red strip is always refilled because its table changed. The other two need it only
		// when their scale changed.
		this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		// Arrange notifies only if dirty was already set, and the last draw may have cleared it.
		// Setting dirty here and notifying directly covers that case.
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	/// <summary>
	/// Same steps as ChannelFactory for green: ScaleRows from baseGreen, with the green strip
	/// centred in red-green-blue order.
	/// </summary>
	internal unsafe bool UpdateGreen(int amount)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.greenView)
		{
			this.views[0] = this.redView;
			this.views[1] = this.greenView;
			this.views[2] = this.blueView;
			reordered = true;
		}
		PixelBuffer.ScaleRows(amount, this.baseGreen, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.green[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.green[j] = this.work[j];
			sign = (int)(this.green[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.green[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.greenMax)
		{
			this.greenMax = channelMax;
			// shownMax is rebuilt from red first, then compared with green and blue, so it ends as
			// the largest of all three whichever channel changed.
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	/// <summary>
	/// Same steps for blue; centring blue gives the green-blue-red order.
	/// </summary>
	internal unsafe bool UpdateBlue(int amount)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.blueView)
		{
			this.views[0] = this.greenView;
			this.views[1] = this.blueView;
			this.views[2] = this.redView;
			reordered = true;
		}
		PixelBuffer.ScaleRows(amount, this.baseBlue, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.blue[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.blue[j] = this.work[j];
			sign = (int)(this.blue[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.blue[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.blueMax)
		{
			this.blueMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	/// <summary>
	/// Runs all three ScaleRows updates inside one Show/Arrange bracket, so the inner calls do not
	/// notify and the client hears at the end. The channel already in the centre is updated last.
	/// Each call centres its own strip, so ending on the previously centred one restores the
	/// original order. With green centred: red gives blue-red-green, blue gives green-blue-red, and
	/// green brings back red-green-blue.
	/// </summary>
	internal bool UpdateAll(int redAmount, int greenAmount, int blueAmount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		if (this.views[1] == this.greenView)
		{
			changed += (uint)(this.ChannelFactory(redAmount)?1:0);
			changed += (uint)(this.UpdateBlue(blueAmount)?1:0);
			changed += (uint)(this.UpdateGreen(greenAmount)?1:0);
		}
		else
		if (this.views[1] == this.blueView)
		{
			changed += (uint)(this.ChannelFactory(redAmount)?1:0);
			changed += (uint)(this.UpdateGreen(greenAmount)?1:0);
			changed += (uint)(this.UpdateBlue(blueAmount)?1:0);
		}
		else
		{
			changed += (uint)(this.UpdateGreen(greenAmount)?1:0);
			changed += (uint)(this.UpdateBlue(blueAmount)?1:0);
			changed += (uint)(this.ChannelFactory(redAmount)?1:0);
		}
		Arrange();
		this.dirty = true;
		// The result is true when at least one inner call returned true, and the notification is
		// sent only in that case.
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	/// <summary>
	/// ScaleColumns counterpart of ChannelFactory; every other step is the same.
	/// </summary>
	internal unsafe bool UpdateRedAlt(int amount)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.redView)
		{
			this.views[0] = this.blueView;
			this.views[1] = this.redView;
			this.views[2] = this.greenView;
			reordered = true;
		}
		PixelBuffer.ScaleColumns(amount, this.baseRed, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.red[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.red[j] = this.work[j];
			sign = (int)(this.red[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.red[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.redMax)
		{
			this.redMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	internal unsafe bool UpdateGreenAlt(int amount)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.greenView)
		{
			this.views[0] = this.redView;
			this.views[1] = this.greenView;
			this.views[2] = this.blueView;
			reordered = true;
		}
		PixelBuffer.ScaleColumns(amount, this.baseGreen, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.green[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.green[j] = this.work[j];
			sign = (int)(this.green[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.green[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.greenMax)
		{
			this.greenMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	internal unsafe bool UpdateBlueAlt(int amount)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.blueView)
		{
			this.views[0] = this.greenView;
			this.views[1] = this.blueView;
			this.views[2] = this.redView;
			reordered = true;
		}
		PixelBuffer.ScaleColumns(amount, this.baseBlue, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.blue[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.blue[j] = this.work[j];
			sign = (int)(this.blue[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.blue[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.blueMax)
		{
			this.blueMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	/// <summary>
	/// ScaleColumns counterpart of UpdateAll, with the same centre-last ordering and a single
	/// bracket around the three calls.
	/// </summary>
	internal bool UpdateAllAlt(int redAmount, int greenAmount, int blueAmount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		if (this.views[1] == this.greenView)
		{
			changed += (uint)(UpdateRedAlt(redAmount)?1:0);
			changed += (uint)(UpdateBlueAlt(blueAmount)?1:0);
			changed += (uint)(UpdateGreenAlt(greenAmount)?1:0);
		}
		else
		if (this.views[1] == this.blueView)
		{
			changed += (uint)(UpdateRedAlt(redAmount)?1:0);
			changed += (uint)(UpdateGreenAlt(greenAmount)?1:0);
			changed += (uint)(UpdateBlueAlt(blueAmount)?1:0);
		}
		else
		{
			changed += (uint)(UpdateGreenAlt(greenAmount)?1:0);
			changed += (uint)(UpdateBlueAlt(blueAmount)?1:0);
			changed += (uint)(UpdateRedAlt(redAmount)?1:0);
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0;
	}

	/// <summary>
	/// RotateRows counterpart of ChannelFactory, starting from baseRed and centring red.
	/// </summary>
	internal unsafe bool UpdateRedCached(int amount)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.redView)
		{
			this.views[0] = this.blueView;
			this.views[1] = this.redView;
			this.views[2] = this.greenView;
			reordered = true;
		}
		PixelBuffer.RotateRows(amount, this.baseRed, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.red[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.red[j] = this.work[j];
			sign = (int)(this.red[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.red[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.redMax)
		{
			this.redMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	/// <summary>
	/// RotateRows on baseGreen, centring green; the remaining steps match UpdateGreen.
	/// </summary>
	internal unsafe bool UpdateGreenCached(int amount)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.greenView)
		{
			this.views[0] = this.redView;
			this.views[1] = this.greenView;
			this.views[2] = this.blueView;
			reordered = true;
		}
		PixelBuffer.RotateRows(amount, this.baseGreen, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.green[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.green[j] = this.work[j];
			sign = (int)(this.green[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.green[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.greenMax)
		{
			this.greenMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	/// <summary>
	/// RotateRows on baseBlue, centring blue; the remaining steps match UpdateBlue.
	/// </summary>
	internal unsafe bool UpdateBlueCached(int amount)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.blueView)
		{
			this.views[0] = this.greenView;
			this.views[1] = this.blueView;
			this.views[2] = this.redView;
			reordered = true;
		}
		PixelBuffer.RotateRows(amount, this.baseBlue, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.blue[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.blue[j] = this.work[j];
			sign = (int)(this.blue[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.blue[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.blueMax)
		{
			this.blueMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	/// <summary>
	/// RotateRows version of UpdateAll; the centred channel is again updated last.
	/// </summary>
	internal bool UpdateAllCached(int redAmount, int greenAmount, int blueAmount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		if (this.views[1] == this.greenView)
		{
			changed += (uint)(UpdateRedCached(redAmount)?1:0);
			changed += (uint)(UpdateBlueCached(blueAmount)?1:0);
			changed += (uint)(UpdateGreenCached(greenAmount)?1:0);
		}
		else
		if (this.views[1] == this.blueView)
		{
			changed += (uint)(UpdateRedCached(redAmount)?1:0);
			changed += (uint)(UpdateGreenCached(greenAmount)?1:0);
			changed += (uint)(UpdateBlueCached(blueAmount)?1:0);
		}
		else
		{
			changed += (uint)(UpdateGreenCached(greenAmount)?1:0);
			changed += (uint)(UpdateBlueCached(blueAmount)?1:0);
			changed += (uint)(UpdateRedCached(redAmount)?1:0);
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	/// <summary>
	/// Passes three values and baseRed to PixelBuffer.ComposeRegion; the remaining steps match
	/// ChannelFactory.
	/// </summary>
	internal unsafe bool UpdateRedWithRange(int first, int second, int third)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.redView)
		{
			this.views[0] = this.blueView;
			this.views[1] = this.redView;
			this.views[2] = this.greenView;
			reordered = true;
		}
		PixelBuffer.ComposeRegion(first, second, third, this.baseRed, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.red[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.red[j] = this.work[j];
			sign = (int)(this.red[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.red[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.redMax)
		{
			this.redMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	internal unsafe bool UpdateGreenWithRange(int first, int second, int third)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.greenView)
		{
			this.views[0] = this.redView;
			this.views[1] = this.greenView;
			this.views[2] = this.blueView;
			reordered = true;
		}
		PixelBuffer.ComposeRegion(first, second, third, this.baseGreen, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.green[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.green[j] = this.work[j];
			sign = (int)(this.green[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.green[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.greenMax)
		{
			this.greenMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	internal unsafe bool UpdateBlueWithRange(int first, int second, int third)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.blueView)
		{
			this.views[0] = this.greenView;
			this.views[1] = this.blueView;
			this.views[2] = this.redView;
			reordered = true;
		}
		PixelBuffer.ComposeRegion(first, second, third, this.baseBlue, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.blue[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.blue[j] = this.work[j];
			sign = (int)(this.blue[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.blue[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.blueMax)
		{
			this.blueMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	/// <summary>
	/// Arguments are grouped by position, not by channel: the three first values come first, then
	/// the three second values, then the three third values. Each channel call receives its own
	/// first, second and third value.
	/// </summary>
	internal bool UpdateAllWithRange(int redFirst, int greenFirst, int blueFirst, int redSecond, int greenSecond, int blueSecond, int redThird, int greenThird, int blueThird)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		if (this.views[1] == this.greenView)
		{
			changed += (uint)(this.UpdateRedWithRange(redFirst, redSecond, redThird)?1:0);
			changed += (uint)(this.UpdateBlueWithRange(blueFirst, blueSecond, blueThird)?1:0);
			changed += (uint)(this.UpdateGreenWithRange(greenFirst, greenSecond, greenThird)?1:0);
		}
		else
		if (this.views[1] == this.blueView)
		{
			changed += (uint)(this.UpdateRedWithRange(redFirst, redSecond, redThird)?1:0);
			changed += (uint)(this.UpdateGreenWithRange(greenFirst, greenSecond, greenThird)?1:0);
			changed += (uint)(this.UpdateBlueWithRange(blueFirst, blueSecond, blueThird)?1:0);
		}
		else
		{
			changed += (uint)(this.UpdateGreenWithRange(greenFirst, greenSecond, greenThird)?1:0);
			changed += (uint)(this.UpdateBlueWithRange(blueFirst, blueSecond, blueThird)?1:0);
			changed += (uint)(this.UpdateRedWithRange(redFirst, redSecond, redThird)?1:0);
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	/// <summary>
	/// Always starts from baseRed, so repeated calls with the same amount produce the same table
	/// rather than stacking.
	/// </summary>
	internal bool RefreshRed(int amount)
	{
		return this.ApplyRedRefresh(amount, false);
	}

	/// <summary>
	/// RotateColumns on red. fromCurrent chooses the source: the base table, or the current red
	/// table so that the rotation applies on top of an earlier transform.
	/// </summary>
	private unsafe bool ApplyRedRefresh(int amount, bool fromCurrent)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.redView)
		{
			this.views[0] = this.blueView;
			this.views[1] = this.redView;
			this.views[2] = this.greenView;
			reordered = true;
		}
		// Source and destination are separate tables, so reading red while writing work leaves the
		// input intact until the copy below.
		if (fromCurrent) PixelBuffer.RotateColumns(amount, this.red, this.work);
		else PixelBuffer.RotateColumns(amount, this.baseRed, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.red[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.red[j] = this.work[j];
			sign = (int)(this.red[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.red[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.redMax)
		{
			this.redMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	internal bool RefreshGreen(int amount)
	{
		return this.ApplyGreenRefresh(amount, false);
	}

	private unsafe bool ApplyGreenRefresh(int amount, bool fromCurrent)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.greenView)
		{
			this.views[0] = this.redView;
			this.views[1] = this.greenView;
			this.views[2] = this.blueView;
			reordered = true;
		}
		if (fromCurrent) PixelBuffer.RotateColumns(amount, this.green, this.work);
		else PixelBuffer.RotateColumns(amount, this.baseGreen, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.green[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.green[j] = this.work[j];
			sign = (int)(this.green[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.green[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.greenMax)
		{
			this.greenMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	internal bool RefreshBlue(int amount)
	{
		return this.ApplyBlueRefresh(amount, false);
	}

	private unsafe bool ApplyBlueRefresh(int amount, bool fromCurrent)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.blueView)
		{
			this.views[0] = this.greenView;
			this.views[1] = this.blueView;
			this.views[2] = this.redView;
			reordered = true;
		}
		if (fromCurrent) PixelBuffer.RotateColumns(amount, this.blue, this.work);
		else PixelBuffer.RotateColumns(amount, this.baseBlue, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.blue[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.blue[j] = this.work[j];
			sign = (int)(this.blue[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.blue[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.blueMax)
		{
			this.blueMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	internal bool RefreshAll(int redAmount, int greenAmount, int blueAmount)
	{
		return this.ApplyAllRefresh(redAmount, greenAmount, blueAmount, false);
	}

	/// <summary>
	/// fromCurrent is passed on to all three channel calls; RefreshAll always passes false. The
	/// order follows the same centre-last rule as UpdateAll.
	/// </summary>
	private bool ApplyAllRefresh(int redAmount, int greenAmount, int blueAmount, bool fromCurrent)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		if (this.views[1] == this.greenView)
		{
			changed += (uint)(this.ApplyRedRefresh(redAmount, fromCurrent)?1:0);
			changed += (uint)(this.ApplyBlueRefresh(blueAmount, fromCurrent)?1:0);
			changed += (uint)(this.ApplyGreenRefresh(greenAmount, fromCurrent)?1:0);
		}
		else
		if (this.views[1] == this.blueView)
		{
			changed += (uint)(this.ApplyRedRefresh(redAmount, fromCurrent)?1:0);
			changed += (uint)(this.ApplyGreenRefresh(greenAmount, fromCurrent)?1:0);
			changed += (uint)(this.ApplyBlueRefresh(blueAmount, fromCurrent)?1:0);
		}
		else
		{
			changed += (uint)(this.ApplyGreenRefresh(greenAmount, fromCurrent)?1:0);
			changed += (uint)(this.ApplyBlueRefresh(blueAmount, fromCurrent)?1:0);
			changed += (uint)(this.ApplyRedRefresh(redAmount, fromCurrent)?1:0);
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	/// <summary>
	/// Two-step chain inside one bracket: CopyRegion from baseRed, then RotateColumns on that
	/// result (fromCurrent true). A change in either step counts.
	/// </summary>
	internal bool RefreshRedLevel(int amount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		changed += (uint)(this.ApplyRedRegion(false)?1:0);
		changed += (uint)(this.ApplyRedRefresh(amount, true)?1:0);
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	internal bool RefreshGreenLevel(int amount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		changed += (uint)(this.ApplyGreenRegion(false)?1:0);
		changed += (uint)(this.ApplyGreenRefresh(amount, true)?1:0);
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	internal bool RefreshBlueLevel(int amount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		changed += (uint)(this.ApplyBlueRegion(false)?1:0);
		changed += (uint)(this.ApplyBlueRefresh(amount, true)?1:0);
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	/// <summary>
	/// Each per-channel call opens its own nested bracket. The outer Show keeps them all from
	/// notifying until the last Arrange here. The centred channel goes last, as in UpdateAll.
	/// </summary>
	internal bool RefreshAllLevels(int redAmount, int greenAmount, int blueAmount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		if (this.views[1] == this.greenView)
		{
			changed += (uint)(this.RefreshRedLevel(redAmount)?1:0);
			changed += (uint)(this.RefreshBlueLevel(blueAmount)?1:0);
			changed += (uint)(this.RefreshGreenLevel(greenAmount)?1:0);
		}
		else
		if (this.views[1] == this.blueView)
		{
			changed += (uint)(this.RefreshRedLevel(redAmount)?1:0);
			changed += (uint)(this.RefreshGreenLevel(greenAmount)?1:0);
			changed += (uint)(this.RefreshBlueLevel(blueAmount)?1:0);
		}
		else
		{
			changed += (uint)(this.RefreshGreenLevel(greenAmount)?1:0);
			changed += (uint)(this.RefreshBlueLevel(blueAmount)?1:0);
			changed += (uint)(this.RefreshRedLevel(redAmount)?1:0);
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	/// <summary>
	/// Reverse chain: RotateColumns from baseRed first, then CopyRegion on the rotated table.
	/// </summary>
	internal bool RefreshRedBoth(int amount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		changed += (uint)(this.ApplyRedRefresh(amount, false)?1:0);
		changed += (uint)(this.ApplyRedRegion(true)?1:0);
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	internal bool RefreshGreenBoth(int amount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		changed += (uint)(this.ApplyGreenRefresh(amount, false)?1:0);
		changed += (uint)(this.ApplyGreenRegion(true)?1:0);
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	internal bool RefreshBlueBoth(int amount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		changed += (uint)(this.ApplyBlueRefresh(amount, false)?1:0);
		changed += (uint)(this.ApplyBlueRegion(true)?1:0);
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	internal bool RefreshAllBoth(int redAmount, int greenAmount, int blueAmount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		if (this.views[1] == this.greenView)
		{
			changed += (uint)(this.RefreshRedBoth(redAmount)?1:0);
			changed += (uint)(this.RefreshBlueBoth(blueAmount)?1:0);
			changed += (uint)(this.RefreshGreenBoth(greenAmount)?1:0);
		}
		else
		if (this.views[1] == this.blueView)
		{
			changed += (uint)(this.RefreshRedBoth(redAmount)?1:0);
			changed += (uint)(this.RefreshGreenBoth(greenAmount)?1:0);
			changed += (uint)(this.RefreshBlueBoth(blueAmount)?1:0);
		}
		else
		{
			changed += (uint)(this.RefreshGreenBoth(greenAmount)?1:0);
			changed += (uint)(this.RefreshBlueBoth(blueAmount)?1:0);
			changed += (uint)(this.RefreshRedBoth(redAmount)?1:0);
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	/// <summary>
	/// CopyRegion from the base table, RotateColumns on that result, then CopyRegion again on the
	/// rotated table, all inside one bracket.
	/// </summary>
	internal bool RefreshRedTriple(int amount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		changed += (uint)(this.ApplyRedRegion(false)?1:0);
		changed += (uint)(this.ApplyRedRefresh(amount, true)?1:0);
		changed += (uint)(this.ApplyRedRegion(true)?1:0);
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	internal bool RefreshGreenTriple(int amount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		changed += (uint)(this.ApplyGreenRegion(false)?1:0);
		changed += (uint)(this.ApplyGreenRefresh(amount, true)?1:0);
		changed += (uint)(this.ApplyGreenRegion(true)?1:0);
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	internal bool RefreshBlueTriple(int amount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		changed += (uint)(this.ApplyBlueRegion(false)?1:0);
		changed += (uint)(this.ApplyBlueRefresh(amount, true)?1:0);
		changed += (uint)(this.ApplyBlueRegion(true)?1:0);
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	internal bool RefreshAllTriple(int redAmount, int greenAmount, int blueAmount)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		if (this.views[1] == this.greenView)
		{
			changed += (uint)(this.RefreshRedTriple(redAmount)?1:0);
			changed += (uint)(this.RefreshBlueTriple(blueAmount)?1:0);
			changed += (uint)(this.RefreshGreenTriple(greenAmount)?1:0);
		}
		else
		if (this.views[1] == this.blueView)
		{
			changed += (uint)(this.RefreshRedTriple(redAmount)?1:0);
			changed += (uint)(this.RefreshGreenTriple(greenAmount)?1:0);
			changed += (uint)(this.RefreshBlueTriple(blueAmount)?1:0);
		}
		else
		{
			changed += (uint)(this.RefreshGreenTriple(greenAmount)?1:0);
			changed += (uint)(this.RefreshBlueTriple(blueAmount)?1:0);
			changed += (uint)(this.RefreshRedTriple(redAmount)?1:0);
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	/// <summary>
	/// Rewrites the red table from baseRed through CopyRegion and centres the red strip, like the
	/// other update methods.
	/// </summary>
	internal bool ReadRedLevel()
	{
		return this.ApplyRedRegion(false);
	}

	internal bool ReadGreenLevel()
	{
		return this.ApplyGreenRegion(false);
	}

	internal bool ReadBlueLevel()
	{
		return this.ApplyBlueRegion(false);
	}

	/// <summary>
	/// CopyRegion takes the source table plus scratchA and scratchB and writes work; the rest
	/// follows ChannelFactory.
	/// </summary>
	private unsafe bool ApplyRedRegion(bool fromCurrent)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.redView)
		{
			this.views[0] = this.blueView;
			this.views[1] = this.redView;
			this.views[2] = this.greenView;
			reordered = true;
		}
		// With fromCurrent set, the input is red itself, so this result builds on whatever
		// transform ran before.
		if (fromCurrent) PixelBuffer.CopyRegion(this.red, this.scratchA, this.scratchB, this.work);
		else PixelBuffer.CopyRegion(this.baseRed, this.scratchA, this.scratchB, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.red[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.red[j] = this.work[j];
			sign = (int)(this.red[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.red[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.redMax)
		{
			this.redMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	private unsafe bool ApplyGreenRegion(bool fromCurrent)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.greenView)
		{
			this.views[0] = this.redView;
			this.views[1] = this.greenView;
			this.views[2] = this.blueView;
			reordered = true;
		}
		if (fromCurrent) PixelBuffer.CopyRegion(this.green, this.scratchA, this.scratchB, this.work);
		else PixelBuffer.CopyRegion(this.baseGreen, this.scratchA, this.scratchB, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.green[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.green[j] = this.work[j];
			sign = (int)(this.green[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.green[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.greenMax)
		{
			this.greenMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	private unsafe bool ApplyBlueRegion(bool fromCurrent)
	{
		uint diff = 0;
		uint channelMax = 0;
		uint previousMax = 0;
		bool reordered = false;
		int sign = 0;
		if (this.maxCount == 0u) return false;
		if (this.views[1] != this.blueView)
		{
			this.views[0] = this.greenView;
			this.views[1] = this.blueView;
			this.views[2] = this.redView;
			reordered = true;
		}
		if (fromCurrent) PixelBuffer.CopyRegion(this.blue, this.scratchA, this.scratchB, this.work);
		else PixelBuffer.CopyRegion(this.baseBlue, this.scratchA, this.scratchB, this.work);
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.blue[i] ^ this.work[i];
		if (diff == 0)
		{
			if (reordered)
			{
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return true;
			}
			return false;
		}
		Show();
		channelMax = 0u;
		for (int j = 0; j < 256; j++)
		{
			this.blue[j] = this.work[j];
			sign = (int)(this.blue[j] - channelMax) >> 31;
			channelMax = ((uint)~sign & this.blue[j]) | ((uint)sign & channelMax);
		}
		previousMax = this.shownMax;
		if (channelMax != this.blueMax)
		{
			this.blueMax = channelMax;
			this.shownMax = this.redMax;
			sign = (int)(this.greenMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
			sign = (int)(this.blueMax - this.shownMax) >> 31;
			this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		}
		this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	/// <summary>
	/// Applies CopyRegion from the base tables to all three channels, with the centre-last order
	/// and a single bracket.
	/// </summary>
	internal bool ApplyAll()
	{
		return this.ApplyAllRegions(false);
	}

	private bool ApplyAllRegions(bool fromCurrent)
	{
		uint changed = 0;
		if (this.maxCount == 0u) return false;
		Show();
		if (this.views[1] == this.greenView)
		{
			changed += (uint)(this.ApplyRedRegion(fromCurrent)?1:0);
			changed += (uint)(this.ApplyBlueRegion(fromCurrent)?1:0);
			changed += (uint)(this.ApplyGreenRegion(fromCurrent)?1:0);
		}
		else
		if (this.views[1] == this.blueView)
		{
			changed += (uint)(this.ApplyRedRegion(fromCurrent)?1:0);
			changed += (uint)(this.ApplyGreenRegion(fromCurrent)?1:0);
			changed += (uint)(this.ApplyBlueRegion(fromCurrent)?1:0);
		}
		else
		{
			changed += (uint)(this.ApplyGreenRegion(fromCurrent)?1:0);
			changed += (uint)(this.ApplyBlueRegion(fromCurrent)?1:0);
			changed += (uint)(this.ApplyRedRegion(fromCurrent)?1:0);
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
		return changed != 0u;
	}

	/// <summary>
	/// Copies all three base tables back into the current ones, which undoes every transform. The
	/// maxima come back from the values LoadTables saved, so none is recomputed. Returns without
	/// work when idle or when nothing differs. The view order is left as it is.
	/// </summary>
	internal unsafe void SyncFromBase()
	{
		uint diff = 0;
		if (this.maxCount == 0u) return;
		diff = 0;
		for (int i = 0; i < 256; i++)
		{
			diff |= this.red[i] ^ this.baseRed[i];
			diff |= this.green[i] ^ this.baseGreen[i];
			diff |= this.blue[i] ^ this.baseBlue[i];
		}
		if (diff == 0) return;
		Show();
		for (int j = 0; j < 256; j++)
		{
			this.red[j] = this.baseRed[j];
			this.green[j] = this.baseGreen[j];
			this.blue[j] = this.baseBlue[j];
		}
		// maxCount is the largest of the base maxima, which is exactly the scale that the restored
		// tables need.
		this.shownMax = this.maxCount;
		this.redMax = this.baseRedMax;
		this.greenMax = this.baseGreenMax;
		this.blueMax = this.baseBlueMax;
		this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
	}

	/// <summary>
	/// Restores only red. shownMax becomes the largest of the restored redMax and the other two
	/// current maxima. Unlike the update methods, shownMax is recomputed here even when redMax did
	/// not move.
	/// </summary>
	internal unsafe void SyncRed()
	{
		uint diff = 0;
		uint previousMax = 0;
		if (this.maxCount == 0u) return;
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.red[i] ^ this.baseRed[i];
		if (diff == 0) return;
		Show();
		for (int j = 0; j < 256; j++)
		{
			this.red[j] = this.baseRed[j];
		}
		this.redMax = this.baseRedMax;
		previousMax = this.shownMax;
		this.shownMax = this.redMax;
		// Plain comparisons leave shownMax as the largest of the three maxima.
		this.shownMax = (this.greenMax > this.shownMax)?this.greenMax : this.shownMax;
		this.shownMax = (this.blueMax > this.shownMax)?this.blueMax : this.shownMax;
		this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
	}

	internal unsafe void SyncGreen()
	{
		uint diff = 0;
		uint previousMax = 0;
		int sign = 0;
		if (this.maxCount == 0u) return;
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.green[i] ^ this.baseGreen[i];
		if (diff == 0) return;
		Show();
		for (int j = 0; j < 256; j++)
		{
			this.green[j] = this.baseGreen[j];
		}
		this.greenMax = this.baseGreenMax;
		previousMax = this.shownMax;
		this.shownMax = this.redMax;
		sign = (int)(this.greenMax - this.shownMax) >> 31;
		this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
		sign = (int)(this.blueMax - this.shownMax) >> 31;
		this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
	}

	internal unsafe void SyncBlue()
	{
		uint diff = 0;
		uint previousMax = 0;
		int sign = 0;
		if (this.maxCount == 0u) return;
		diff = 0;
		for (int i = 0; i < 256; i++) diff |= this.blue[i] ^ this.baseBlue[i];
		if (diff == 0) return;
		Show();
		for (int j = 0; j < 256; j++)
		{
			this.blue[j] = this.baseBlue[j];
		}
		this.blueMax = this.baseBlueMax;
		previousMax = this.shownMax;
		this.shownMax = this.redMax;
		sign = (int)(this.greenMax - this.shownMax) >> 31;
		this.shownMax = ((uint)~sign & this.greenMax) | ((uint)sign & this.shownMax);
		sign = (int)(this.blueMax - this.shownMax) >> 31;
		this.shownMax = ((uint)~sign & this.blueMax) | ((uint)sign & this.shownMax);
		this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		if (previousMax != this.shownMax)
		{
			this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
			this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		}
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
	}

	/// <summary>
	/// Takes source's current tables as this picker's new base and current tables, then copies
	/// source's view order. A null source throws, and LoadTables throws InvalidStateException if
	/// source's three tables have different totals.
	/// </summary>
	internal unsafe void CopyFrom(RgbColorPicker source)
	{
		uint changed = 0;
		if (source == null) throw new InvalidArgumentException();
		Show();
		// The finally closes the bracket even when LoadTables throws, which keeps suspendCount
		// balanced. Without it, suspendCount would stay above zero and later notifications and
		// Draw would be skipped.
		try
		{
			// Both steps run even when the first reports no change, so the order is copied
			// whenever it differs.
			changed += (uint)(LoadTables(source.red, source.green, source.blue)?1:0);
			changed += (uint)(this.AdoptChannel(source)?1:0);
		}
		finally
		{
			Arrange();
		}
		this.dirty = true;
		if (this.suspendCount == 0 && changed > 0u)(this.client as IClickable).SetHitTarget(this, false);
	}

	/// <summary>
	/// views only holds cyclic orders, so the slot that holds source's red strip fixes the whole
	/// order, and this picker is set to the order with red in the same slot. Returns true only if
	/// the order here changed. Tables are not touched.
	/// </summary>
	internal bool AdoptChannel(RgbColorPicker source)
	{
		bool reordered = false;
		if (source == null) throw new InvalidArgumentException();
		if (source.views[0] == source.redView)
		{
			if (this.views[0] != this.redView)
			{
				reordered = true;
				this.views[0] = this.redView;
				this.views[1] = this.greenView;
				this.views[2] = this.blueView;
			}
		}
		else
		if (source.views[1] == source.redView)
		{
			if (this.views[1] != this.redView)
			{
				reordered = true;
				this.views[0] = this.blueView;
				this.views[1] = this.redView;
				this.views[2] = this.greenView;
			}
		}
		else
		if (source.views[2] == source.redView)
		{
			if (this.views[2] != this.redView)
			{
				reordered = true;
				this.views[0] = this.greenView;
				this.views[1] = this.blueView;
				this.views[2] = this.redView;
			}
		}
		else
			throw new InvalidStateException();
		this.dirty = true;
		// There is no Show/Arrange here; the notification is sent directly, and it is suppressed
		// while CopyFrom's bracket is open.
		if (reordered && this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return reordered;
	}

	/// <summary>
	/// True when every entry of source's current red, green and blue tables equals this picker's
	/// base tables. This picker's current tables and view order are not consulted.
	/// </summary>
	internal unsafe bool MatchesSource(RgbColorPicker source)
	{
		uint diff = 0;
		if (source == null) throw new InvalidArgumentException();
		diff = 0;
		for (int i = 0; i < 256; i++)
		{
			diff |= source.red[i] ^ this.baseRed[i];
			diff |= source.green[i] ^ this.baseGreen[i];
			diff |= source.blue[i] ^ this.baseBlue[i];
		}
		if (diff == 0) return true;
		return false;
	}

	/// <summary>
	/// Each pointer must address 256 readable uints, and a null pointer throws
	/// InvalidArgumentException. The three tables must have the same total, or
	/// InvalidStateException is thrown. Returns false when the new tables already equal both the
	/// base and the current copies. Otherwise it replaces both copies, recomputes all maxima and
	/// refills every strip.
	/// </summary>
	internal unsafe bool LoadTables(uint* redTable, uint* greenTable, uint* blueTable)
	{
		uint redTotal = 0;
		uint greenTotal = 0;
		uint blueTotal = 0;
		uint diff = 0;
		int sign = 0;
		if (redTable == null) throw new InvalidArgumentException();
		if (greenTable == null) throw new InvalidArgumentException();
		if (blueTable == null) throw new InvalidArgumentException();
		// The sums use uint arithmetic, which wraps modulo 2^32 in the default unchecked context,
		// so totals are compared after wrapping.
		for (int i = 0; i < 256; i++)
		{
			redTotal += redTable[i];
			greenTotal += greenTable[i];
			blueTotal += blueTable[i];
		}
		// Red summing to 300 and green to 299 throws here, before any table is changed.
		if ((redTotal != greenTotal) || (redTotal != blueTotal)) throw new InvalidStateException();
		diff = 0u;
		for (int j = 0; j < 256; j++)
		{
			diff |= redTable[j] ^ this.baseRed[j];
			diff |= greenTable[j] ^ this.baseGreen[j];
			diff |= blueTable[j] ^ this.baseBlue[j];
			diff |= redTable[j] ^ this.red[j];
			diff |= greenTable[j] ^ this.green[j];
			diff |= blueTable[j] ^ this.blue[j];
		}
		// A difference in either the base or the current copy counts, so loading the same tables
		// after a transform still restores the current ones.
		if (diff == 0) return false;
		Show();
		this.baseRedMax = 0u;
		this.baseGreenMax = 0u;
		this.baseBlueMax = 0u;
		for (int k = 0; k < 256; k++)
		{
			this.baseRed[k] = redTable[k];
			this.red[k] = redTable[k];
			if (this.baseRedMax < redTable[k]) this.baseRedMax = redTable[k];
			this.baseGreen[k] = greenTable[k];
			this.green[k] = greenTable[k];
			if (this.baseGreenMax < greenTable[k]) this.baseGreenMax = greenTable[k];
			this.baseBlue[k] = blueTable[k];
			this.blue[k] = blueTable[k];
			if (this.baseBlueMax < blueTable[k]) this.baseBlueMax = blueTable[k];
		}
		// maxCount becomes the largest of the three base maxima. If every entry is zero it stays
		// 0, and the picker is idle afterwards.
		this.maxCount = this.baseRedMax;
		sign = (int)(this.baseGreenMax - this.maxCount) >> 31;
		this.maxCount = ((uint)~sign & this.baseGreenMax) | ((uint)sign & this.maxCount);
		sign = (int)(this.baseBlueMax - this.maxCount) >> 31;
		this.maxCount = ((uint)~sign & this.baseBlueMax) | ((uint)sign & this.maxCount);
		this.shownMax = this.maxCount;
		this.redMax = this.baseRedMax;
		this.greenMax = this.baseGreenMax;
		this.blueMax = this.baseBlueMax;
		this.redView.FillRegion(this.red, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		this.greenView.FillRegionBlended(this.green, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		this.blueView.FillRegionMasked(this.blue, this.shownMax, this.margin, Color.FromArgb(unchecked((int)this.backColor)));
		Arrange();
		this.dirty = true;
		if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		return true;
	}

	public Point Location()
	{
		return this.location;
	}

	public Size ElementSize()
	{
		return this.size;
	}

	/// <summary>
	/// Geometry changes notify with true, while content and state changes use false. No
	/// notification is sent during construction or inside a bracket.
	/// </summary>
	public void SetLocation(Point point)
	{
		this.location = point;
		this.dirty = true;
		if (!this.constructing && this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, true);
	}

	/// <summary>
	/// Wraps both setters in one bracket, so a joint width and height change produces one
	/// notification from Arrange. The width is applied before the height.
	/// </summary>
	public void SetSize(Size newSize)
	{
		if (newSize.Width != Width() || newSize.Height != Height())
		{
			Show();
			SetLeft(newSize.Width);
			SetTop(newSize.Height);
			Arrange();
		}
	}

	/// <summary>
	/// Changes size.Width only. The minimum is 256 + 2 * (margin + 5), so margin 5 needs at least
	/// 276.
	/// </summary>
	public void SetLeft(int width)
	{
		if (width < 256 + ((this.margin + 5) << 1)) throw new InvalidArgumentException();
		if (width != this.size.Width)
		{
			Show();
			this.size = new Size(width, this.size.Height);
			Arrange();
			this.dirty = true;
			if (!this.constructing && this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, true);
		}
	}

	/// <summary>
	/// Changes size.Height only, which must be at least 1. The strips keep the height they were
	/// created with.
	/// </summary>
	public void SetTop(int height)
	{
		if (height < 1) throw new InvalidArgumentException();
		if (height != this.size.Height)
		{
			Show();
			this.size = new Size(this.size.Width, height);
			Arrange();
			this.dirty = true;
			if (!this.constructing && this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, true);
		}
	}

	public Control GetControl()
	{
		return this.client;
	}

	public int Width()
	{
		return this.size.Width;
	}

	public int Height()
	{
		return this.size.Height;
	}

	public bool IsPressed()
	{
		return this.pressed;
	}

	/// <summary>
	/// Sets pressed to true and notifies if it was false; Reset does the reverse. Only a real
	/// change marks the picker dirty.
	/// </summary>
	public void Deactivate()
	{
		if (!this.pressed)
		{
			this.pressed = true;
			this.dirty = true;
			if (!this.constructing && this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		}
	}

	public void Reset()
	{
		if (this.pressed)
		{
			this.pressed = false;
			this.dirty = true;
			if (!this.constructing && this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		}
	}

	/// <summary>
	/// Toggles pressed through the two setters above.
	/// </summary>
	public void Activate()
	{
		if (!this.pressed)
		Deactivate();
		else
		Reset();
	}

	/// <summary>
	/// Maps onto Deactivate and Reset; pressed decides whether the picker is drawn and hit.
	/// </summary>
	public void SetEnabled(bool value)
	{
		if (value)
		Deactivate();
		else
		Reset();
	}

	/// <summary>
	/// Enabled and active state come from the client control, not from this picker's own flags.
	/// </summary>
	public bool IsEnabled()
	{
		return (this.client as IControlElement).IsEnabled();
	}

	public bool IsActive()
	{
		return (this.client as IControlElement).IsActive();
	}

	public bool IsDragging()
	{
		return this.dragging;
	}

	/// <summary>
	/// Sets dragging, while EndDrag clears it. Each notifies only on a real change.
	/// </summary>
	public void BeginDrag()
	{
		if (!this.dragging)
		{
			this.dragging = true;
			this.dirty = true;
			if (!this.constructing && this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		}
	}

	public void EndDrag()
	{
		if (this.dragging)
		{
			this.dragging = false;
			this.dirty = true;
			if (!this.constructing && this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		}
	}

	/// <summary>
	/// Toggles dragging through BeginDrag and EndDrag.
	/// </summary>
	public void Collapse()
	{
		if (!this.dragging)
		this.BeginDrag();
		else
		this.EndDrag();
	}

	public void SetVisible(bool value)
	{
		if (value)
		this.BeginDrag();
		else
		this.EndDrag();
	}

	/// <summary>
	/// Bounds check only: unlike IsHit, it never cycles strips or looks up the panel.
	/// Rectangle.Contains includes the left and top edges and excludes the right and bottom ones.
	/// </summary>
	internal bool HitTestEnabled(Point point)
	{
		if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
		{
			if ((IsPressed() && IsActive()))
			{
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Returns true for any point inside the bounds while pressed and active, whether or not a
	/// strip moved. Cycling, and the panel routing before it, also need dragging, an enabled client
	/// and busyCount zero.
	/// </summary>
	public bool IsHit(Point point)
	{
		bool handled = false;
		if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
		{
			if ((IsPressed() && IsActive()))
			{
				if ((IsDragging() && IsEnabled() && this.busyCount == 0))
				{
					// The owning panel is looked up only while ownerPanel is still null.
					if (this.trackPanel && (GetControl() != null) && (this.ownerPanel == null))
					{
						this.ownerPanel = CollapsiblePanel.FindOwningPanel((IControlElement)this.client);
					}
					if (this.trackPanel)
					{
						// handled is a local variable, so the value the call leaves in it is
						// dropped when IsHit returns.
						CollapsiblePanel.RouteActivation(this.client, ref handled);
					}
					CycleChannels(point);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	bool IPointChecker.IsPointInside(Point point)
	{
		return IsHit(point);
	}

	/// <summary>
	/// Same test and cycling as IsHit, without the panel lookup and routing.
	/// </summary>
	public bool IsOver(Point point)
	{
		if (new Rectangle(this.location.X, this.location.Y, this.size.Width, this.size.Height).Contains(point))
		{
			if ((IsPressed() && IsActive()))
			{
				if ((IsDragging() && IsEnabled() && this.busyCount == 0))
				{
					CycleChannels(point);
				}
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// A point left of the centre strip moves the left strip into the centre, and a point right of
	/// it moves the right strip in. Points on the centre strip, and any call while idle, change
	/// nothing. With margin 5, width 300 and X 100, the strip is 266 wide, leftSpace is 17 and the
	/// centre covers 117 to 382. A point at 110 turns red-green-blue into blue-red-green.
	/// </summary>
	private void CycleChannels(Point point)
	{
		PixelBuffer moved = null;
		int spare = 0;
		int leftSpace = 0;
		if (this.maxCount > 0)
		{
			// spare is at least 10 because SetLeft enforces the minimum width, so leftSpace is at
			// least 5.
			spare = Width() - (256 + (this.margin << 1));
			leftSpace = spare >> 1;
			if ((point.X >= Location().X + leftSpace) && (point.X < Location().X + leftSpace + (256 + (this.margin << 1))))
			{
				return;
			}
			if (point.X < (Location().X + leftSpace))
			{
				// Rotating right: the left entry becomes the centre and the old centre moves to
				// the right.
				moved = this.views[2];
				this.views[2] = this.views[1];
				this.views[1] = this.views[0];
				this.views[0] = moved;
				moved = null;
				this.dirty = true;
				if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
				return;
			}
			// Rotating left: the right entry becomes the centre and the old centre moves to the
			// left.
			moved = this.views[0];
			this.views[0] = this.views[1];
			this.views[1] = this.views[2];
			this.views[2] = moved;
			moved = null;
			this.dirty = true;
			if (this.suspendCount == 0)(this.client as IClickable).SetHitTarget(this, false);
		}
	}

	/// <summary>
	/// Paints only when not suspended, pressed and active, and only when the clip touches the
	/// picker's bounds.
	/// </summary>
	public void Draw(Graphics graphics, Rectangle clip)
	{
		if (((this.suspendCount == 0) && IsPressed() && IsActive()) && clip.IntersectsWith(new Rectangle(new Point(this.location.X, this.location.Y), this.size)))
		{
			DrawChannels(graphics, clip);
		}
	}

	/// <summary>
	/// The centre strip starts at X + leftSpace. The side strips overlap it by margin pixels. A
	/// side strip is painted whole when its space exceeds the strip width less margin; otherwise a
	/// narrower call is used. With margin 5 and width 300, the strip is 266 and both spaces are 17,
	/// which is below 261. The left strip is drawn at X with 244, 0, 22 and the height as extra
	/// arguments, and the right one at X + 278 with width 22, ending exactly at the right edge.
	/// </summary>
	private void DrawChannels(Graphics graphics, Rectangle clip)
	{
		int spare = 0;
		int leftSpace = 0;
		int rightSpace = 0;
		if ((this.suspendCount == 0) && IsPressed() && IsActive())
		{
			// Cleared before drawing, even when graphics is null. The next change must set dirty
			// again for Arrange to notify.
			this.dirty = false;
			if (graphics != null)
			{
				spare = Width() - (256 + (this.margin << 1));
				leftSpace = spare >> 1;
				rightSpace = spare - leftSpace;
				// Wide case: at width 900, leftSpace is 317, which exceeds 261, so the left strip
				// is drawn whole at X + 56.
				if (leftSpace > (256 + (this.margin << 1) - this.margin))
				{
					this.views[0].PaintTo(graphics, ((Location().X + leftSpace) - (256 + (this.margin << 1))) + this.margin, Location().Y);
				}
				else
				{
					this.views[0].PaintTransformedTo(graphics, Location().X, Location().Y, unchecked((uint)((256 + (this.margin << 1)) - (leftSpace + this.margin))), 0u, unchecked((uint)(leftSpace + this.margin)), unchecked((uint)Height()));
				}
				this.views[1].PaintTo(graphics, Location().X + leftSpace, Location().Y);
				if (rightSpace > (256 + (this.margin << 1) - this.margin))
				{
					this.views[2].PaintTo(graphics, ((Location().X + leftSpace) + (256 + (this.margin << 1))) - this.margin, Location().Y);
				}
				else
				{
					this.views[2].PaintScaledTo(graphics, ((Location().X + leftSpace) + (256 + (this.margin << 1))) - this.margin, Location().Y, unchecked((uint)(rightSpace + this.margin)), unchecked((uint)Height()));
				}
			}
		}
	}

	/// <summary>
	/// Suspends notifications and drawing while suspendCount is above zero. Each Show must be
	/// matched by exactly one Arrange.
	/// </summary>
	public void Show()
	{
		this.suspendCount++;
	}

	/// <summary>
	/// Throws if called more often than Show. The outermost Arrange notifies when something marked
	/// the picker dirty, unless it is still being constructed.
	/// </summary>
	public void Arrange()
	{
		this.suspendCount--;
		if(this.suspendCount<0)throw new InvalidStateException();
		if ((this.suspendCount == 0) && this.dirty && !this.constructing)(this.client as IClickable).SetHitTarget(this, false);
	}

	/// <summary>
	/// A picker cannot take child elements, so this always throws.
	/// </summary>
	public void SetParent(IControlElement child)
	{
		throw new InvalidStateException();
	}

	public void SetBackColor(Color color)
	{
	}

	/// <summary>
	/// Reports the current suspend depth.
	/// </summary>
	public int GetKind()
	{
		return this.suspendCount;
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
	/// Enters a busy section. Only the outermost call swaps in the wait cursor and saves the one in
	/// use; nested calls only count.
	/// </summary>
	public void Update()
	{
		this.busyCount++;
		if (this.busyCount == 1)
		{
			this.savedCursor = this.cursor;
			this.cursor = AppEnvironment.WaitCursor;
		}
	}

	/// <summary>
	/// Leaves a busy section and restores the saved cursor when the count reaches zero. Throws if
	/// called more often than Update.
	/// </summary>
	public void Repaint()
	{
		this.busyCount--;
		if (this.busyCount < 0) throw new InvalidStateException();
		if (this.busyCount == 0)this.cursor = this.savedCursor;
	}

	/// <summary>
	/// While busy, reports the cursor that will come back, not the wait cursor.
	/// </summary>
	public Cursor GetCursor()
	{
		if (this.cursor == AppEnvironment.WaitCursor) return this.savedCursor;
		return this.cursor;
	}

	/// <summary>
	/// Rejects null and the wait cursor. While busy, the request is kept in savedCursor and takes
	/// effect when Repaint ends the last busy section.
	/// </summary>
	public void SetCursor(Cursor newCursor)
	{
		if (newCursor == (Cursor)null) throw new InvalidArgumentException();
		if (newCursor == AppEnvironment.WaitCursor) throw new InvalidArgumentException();
		if (this.cursor == AppEnvironment.WaitCursor)
		{
			this.savedCursor = newCursor;
			return;
		}
		this.cursor = newCursor;
	}

	/// <summary>
	/// Reports the busy depth.
	/// </summary>
	public int GetLayer()
	{
		return this.busyCount;
	}
}
