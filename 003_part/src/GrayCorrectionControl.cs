/*
 * Keeps a 256-entry level table in unmanaged memory, draws it as a bitmap between two tiled
 * color-bar bands, and tells the host control when it must be redrawn. LoadLevels and CopyFrom set
 * the original and current tables together. The transform methods have PixelBuffer compute a
 * result table, usually from the original, and compare it with the current one. When the two
 * differ, the result becomes current, its maximum is recomputed and the bitmap is refilled.
 * Show/Arrange brackets hold host notifications until the outermost bracket closes, and
 * Update/Repaint brackets swap in the wait cursor and block pointer handling. Every instance is
 * recorded in a static registry that grows as needed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class GrayCorrectionControl : IPointChecker, IPointerTarget, IControlElement
{
    public const UInt32 NoneValue = 0x00000000;

    /// <summary>
    /// Panel found through the host on the first routed hit in IsHit and cached here; it stays null
    /// while routeActivation is false.
    /// </summary>
    private CollapsiblePanel ownerPanel;
    /// <summary>
    /// Set by every change that needs a redraw and cleared only in PaintHistogram; Arrange checks
    /// it when the outermost update bracket closes.
    /// </summary>
    private bool needsRepaint;
    /// <summary>
    /// Pixels on each side of the 256 level columns: the level bitmap is 256 + 2 × margin wide, and
    /// SetLeft requires 10 more pixels than that.
    /// </summary>
    private int margin;
    /// <summary>
    /// Taken from the constructor's sbarv argument; when true, IsHit looks up the owning panel and
    /// routes activation before handling the pointer.
    /// </summary>
    private bool routeActivation = true;
    /// <summary>
    /// Depth of open Update/Repaint brackets; while above zero the wait cursor is set and IsHit and
    /// IsOver skip pointer handling.
    /// </summary>
    private int busyLevel = 0;
    /// <summary>
    /// Cursor restored when busyLevel returns to zero; while busy, SetCursor writes here instead of
    /// to cursor.
    /// </summary>
    private Cursor savedCursor = Cursors.Default;
    private Cursor cursor = Cursors.Default;
    /// <summary>
    /// True until the constructor finishes; it suppresses host notifications from the setters, the
    /// state changers and Arrange during construction.
    /// </summary>
    private bool initializing = true;
    /// <summary>
    /// Read through IsPressed by Contains, IsHit, IsOver and Draw; only a true value lets the
    /// element draw or be hit.
    /// </summary>
    private bool visible = true;
    private Size size = new Size();
    /// <summary>
    /// Read through IsDragging; it decides whether a hit inside the bounds goes on to activation
    /// routing and pointer handling.
    /// </summary>
    private bool enabled = true;
    /// <summary>
    /// Bitmap of 256 + 2 × margin columns, with the height given at construction, refilled from
    /// currentLevels after each change.
    /// </summary>
    private PooledBitmap levelBitmap;
    /// <summary>
    /// Five tables of 256 UInt32 entries taken in order from one 5 KB block: original, current, two
    /// scratch tables for CopyLevels, and the result of the last transform.
    /// </summary>
    private unsafe UInt32* originalLevels = null;
    private unsafe UInt32* currentLevels = null;
    private unsafe UInt32* scratchA = null;
    private unsafe UInt32* scratchB = null;
    private unsafe UInt32* resultLevels = null;
    /// <summary>
    /// Largest entry of originalLevels; zero marks the control as empty, and every transform then
    /// returns false without doing any work.
    /// </summary>
    private UInt32 originalMax;
    /// <summary>
    /// Largest entry of currentLevels; it is passed with the table whenever the bitmap is refilled.
    /// </summary>
    private UInt32 currentMax;
    /// <summary>
    /// ARGB value used for the background fill, the bitmap creation and the color-bar lookup.
    /// </summary>
    private UInt32 backColor;
    private Control host;
    private Point location = new Point();
    /// <summary>
    /// Depth of open Show/Arrange brackets; drawing and host notifications wait until it returns to
    /// zero.
    /// </summary>
    private int updateLevel = 0;
    /// <summary>
    /// Guards instances; Register spins on it until it is acquired.
    /// </summary>
    private static CriticalLock registryLock = new CriticalLock();
    /// <summary>
    /// Registry of every constructed control; it starts with 1024 slots and grows by 1024 whenever
    /// it is full.
    /// </summary>
    private static GrayCorrectionControl[] instances = new GrayCorrectionControl[1024];
    private PooledBitmap colorBar;
    /// <summary>
    /// Owns the memory behind the five level tables, so the pointers stay valid only while this
    /// block lives.
    /// </summary>
    private PooledBlock block;
    /// <summary>
    /// Sets every registry slot to null before the first registration.
    /// </summary>
    static GrayCorrectionControl()
    {
        for (int i = 0; i < instances.Length; i++)
            instances[i] = null;
    }

    /// <summary>
    /// Shorthand for the full Create with rulers shown, enabled, a margin of 5 and activation
    /// routing on; the overloads below fix fewer of these defaults.
    /// </summary>
    internal static GrayCorrectionControl Create(
      IControlElement parent,
      UInt32 color,
      Point position,
      Size dimensions)
    {
        return Create(parent, color, position, dimensions, true, true, 5, true);
    }

    internal static GrayCorrectionControl Create(
      IControlElement parent,
      UInt32 color,
      Point position,
      Size dimensions,
      bool showrulers)
    {
        return Create(parent, color, position, dimensions, showrulers, true, 5, true);
    }

    internal static GrayCorrectionControl Create(
      IControlElement parent,
      UInt32 color,
      Point position,
      Size dimensions,
      bool showrulers,
      bool enabled)
    {
        return Create(parent, color, position, dimensions, showrulers, enabled, 5, true);
    }

    internal static GrayCorrectionControl Create(
      IControlElement parent,
      UInt32 color,
      Point position,
      Size dimensions,
      bool showrulers,
      bool enabled,
      int sbarn)
    {
        return Create(parent, color, position, dimensions, showrulers, enabled, sbarn, true);
    }

    /// <summary>
    /// Rejects a null parent before building anything, and calls parent.SetParent only after the
    /// control is fully constructed and registered.
    /// </summary>
    internal static GrayCorrectionControl Create(
      IControlElement parent,
      UInt32 color,
      Point position,
      Size dimensions,
      bool showrulers,
      bool enabled,
      int sbarn,
      bool sbarv)
    {
        GrayCorrectionControl result = null;
        if (parent == null) throw new InvalidArgumentException();
        result = new GrayCorrectionControl(parent, color, position, dimensions, showrulers, enabled, sbarn, sbarv);
        parent.SetParent(result);
        return result;
    }

    private unsafe GrayCorrectionControl(
      IControlElement parent,
      UInt32 color,
      Point position,
      Size dimensions,
      bool showrulers,
      bool enabled,
      int sbarn,
      bool sbarv)
    {
        // A negative margin would shrink the bitmap width and the minimum width, so it is rejected
        // before any state is set.
        if (sbarn < 0) throw new InvalidArgumentException();
        // Opens an update bracket so the setters below cannot notify the host; the Arrange near
        // the end brings updateLevel back to zero while initializing is still true.
        Show();
        // The parent must also be a Control, otherwise this cast throws InvalidCastException.
        this.host = (Control)(object)parent;
        this.routeActivation = sbarv;
        // The margin is stored before SetSize so that SetLeft checks the width against the right
        // minimum; with margin 5, any width below 276 throws.
        this.margin = sbarn;
        this.backColor = color;
        SetLocation(position);
        SetSize(dimensions);
        // 5 × 1024 bytes gives five tables of 256 four-byte entries; each pointer below starts
        // 1024 bytes after the previous one.
        this.block = BlockAllocator.AllocateStandardBytes(5 * 1024, false);
        if (this.block == null) throw new InvalidStateException();
        this.originalLevels = (UInt32*)(this.block.baseAddress);
        this.currentLevels = (UInt32*)(((IntPtr)this.originalLevels) + (1 * 1024));
        this.scratchA = (UInt32*)(((IntPtr)this.originalLevels) + (2 * 1024));
        this.scratchB = (UInt32*)(((IntPtr)this.originalLevels) + (3 * 1024));
        this.resultLevels = (UInt32*)(((IntPtr)this.originalLevels) + (4 * 1024));
        // With margin 5 the bitmap is 266 pixels wide; its height comes from dimensions here, and
        // SetTop does not change it later.
        this.levelBitmap = PooledBitmap.CreateWithFormat(0, 256 + (this.margin << 1), dimensions.Height, this.backColor);
        // Zeroing both tables while originalMax keeps its default of zero leaves the new control
        // empty until levels are loaded.
        for (int i = 0; i < 256; i++)
        {
            this.originalLevels[i] = 0;
            this.currentLevels[i] = 0;
        }
        this.colorBar = StripCache.GetColorBar(Color.FromArgb((int)color));
        // showrulers reaches the enabled field through SetVisible, and enabled reaches the visible
        // field through SetEnabled.
        SetVisible(showrulers);
        SetEnabled(enabled);
        Arrange();
        Register(this);
        // Cleared only after the closing Arrange, so construction itself never notifies the host.
        initializing = false;
    }

    /// <summary>
    /// Spins until TryEnter reports a nonzero lock index, then rejects a duplicate, fills the first
    /// free slot, or grows the array.
    /// </summary>
    private static void Register(GrayCorrectionControl instance)
    {
        int lockindex = 0;
        GrayCorrectionControl[] previous = null;
        if (instance == null) throw new InvalidArgumentException();
        try
        {
            do
            {
                GrayCorrectionControl.registryLock.TryEnter(ref lockindex);
            } while (lockindex == 0);
            // The whole array is scanned for a duplicate; the InvalidStateException thrown here is
            // caught below, which releases the lock and returns without adding the instance.
            for (int i = 0; i < GrayCorrectionControl.instances.Length; i++)
            {
                if (GrayCorrectionControl.instances[i] == instance) throw new InvalidStateException();
            }
            for (int i = 0; i < GrayCorrectionControl.instances.Length; i++)
            {
                if (GrayCorrectionControl.instances[i] == null)
                {
                    GrayCorrectionControl.instances[i] = instance;
                    GrayCorrectionControl.registryLock.Exit(lockindex);
                    return;
                }
            }
            // Growth example: with all 1024 slots used, a 2048-slot array takes the old entries
            // (cleared in the old array), the instance goes to index 1024, and the rest are
            // nulled.
            previous = GrayCorrectionControl.instances;
            GrayCorrectionControl.instances = new GrayCorrectionControl[previous.Length + 1024];
            for (int i = 0; i < previous.Length; i++)
            {
                GrayCorrectionControl.instances[i] = previous[i];
                previous[i] = null;
            }
            GrayCorrectionControl.instances[previous.Length] = instance;
            for (int i = previous.Length + 1; i < GrayCorrectionControl.instances.Length; i++)
                GrayCorrectionControl.instances[i] = null;
            previous = null;
            GrayCorrectionControl.registryLock.Exit(lockindex);
        }
        catch (Exception)
        {
            // Releases the lock only if it was acquired; any exception ends here and never reaches
            // the caller.
            if (lockindex != 0) GrayCorrectionControl.registryLock.Exit(lockindex);
        }
    }

    /// <summary>
    /// Empty means originalMax is zero: nothing has been loaded since creation or ChannelMath, or
    /// every loaded entry was zero.
    /// </summary>
    internal bool IsEmpty()
    {
        if (originalMax != 0) return false;
        return true;
    }

    /// <summary>
    /// Clears both tables and maxima and fills the bitmap with the background color; does nothing
    /// when the control is already empty.
    /// </summary>
    internal unsafe void ChannelMath()
    {
        if (originalMax != 0)
        {
            for (int i = 0; i < 256; i++)
            {
                originalLevels[i] = 0;
                currentLevels[i] = 0;
            }
            originalMax = 0;
            currentMax = 0;
            Show();
            levelBitmap.FillWithArgb(backColor);
            Arrange();
            needsRepaint = true;
            // Arrange ran before needsRepaint was set, so this explicit call notifies the host; it
            // is skipped while an outer Show bracket is open, leaving the notification to that
            // outer Arrange.
            if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        }
    }

    /// <summary>
    /// Works from originalLevels, so repeated calls with different n do not build on each other;
    /// returns false and leaves the bitmap alone when the result equals the current table.
    /// </summary>
    internal unsafe bool ScaleLevelRows(int n)
    {
        UInt32 sum = 0;
        UInt32 max = 0;
        int s = 0;
        if (originalMax == 0) return false;
        PixelBuffer.ScaleRows(n, this.originalLevels, this.resultLevels);
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            // XOR is zero only for equal entries, so OR-ing all 256 gives zero exactly when the
            // two tables match.
            sum |= this.currentLevels[i] ^ this.resultLevels[i];
        }
        if (sum == 0) return false;
        Show();
        max = 0;
        for (int i = 0; i < 256; i++)
        {
            this.currentLevels[i] = this.resultLevels[i];
            // Branchless maximum: s is −1 when the entry is below max and 0 otherwise. Example:
            // max 10, entry 7 gives −3 as int, so s = −1 and max stays 10; entry 12 gives 2, so s
            // = 0 and max becomes 12. This holds while entries differ by less than 2^31.
            s = (int)(this.currentLevels[i] - max) >> 31;
            max = (~(uint)s & this.currentLevels[i]) | ((uint)s & max);
        }
        this.currentMax = max;
        // Refills the level bitmap from the new table, its maximum, the margin and the background
        // color.
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }

    /// <summary>
    /// Same compute, compare, copy and refill sequence as ScaleLevelRows, using
    /// PixelBuffer.ScaleColumns on the original table.
    /// </summary>
    internal unsafe bool ScaleLevelColumns(int n)
    {
        UInt32 sum = 0;
        UInt32 max = 0;
        int s = 0;
        if (originalMax == 0) return false;
        PixelBuffer.ScaleColumns(n, this.originalLevels, this.resultLevels);
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            sum |= this.currentLevels[i] ^ this.resultLevels[i];
        }
        if (sum == 0) return false;
        Show();
        max = 0;
        for (int i = 0; i < 256; i++)
        {
            this.currentLevels[i] = this.resultLevels[i];
            s = (int)(this.currentLevels[i] - max) >> 31;
            max = (~(uint)s & this.currentLevels[i]) | ((uint)s & max);
        }
        this.currentMax = max;
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }

    /// <summary>
    /// Same sequence as ScaleLevelRows, using PixelBuffer.RotateRows on the original table.
    /// </summary>
    internal unsafe bool RotateLevelRows(int n)
    {
        UInt32 sum = 0;
        UInt32 max = 0;
        int s = 0;
        if (originalMax == 0) return false;
        PixelBuffer.RotateRows(n, this.originalLevels, this.resultLevels);
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            sum |= this.currentLevels[i] ^ this.resultLevels[i];
        }
        if (sum == 0) return false;
        Show();
        max = 0;
        for (int i = 0; i < 256; i++)
        {
            this.currentLevels[i] = this.resultLevels[i];
            s = (int)(this.currentLevels[i] - max) >> 31;
            max = (~(uint)s & this.currentLevels[i]) | ((uint)s & max);
        }
        this.currentMax = max;
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }

    /// <summary>
    /// h, s and l go straight to ComposeRegion; the sign mask is called sdiff here because s is
    /// already a parameter.
    /// </summary>
    internal unsafe bool ComposeLevels(int h, int s, int l)
    {
        UInt32 sum = 0;
        UInt32 max = 0;
        int sdiff = 0;
        if (originalMax == 0) return false;
        PixelBuffer.ComposeRegion(h, s, l, this.originalLevels, this.resultLevels);
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            sum |= this.currentLevels[i] ^ this.resultLevels[i];
        }
        if (sum == 0) return false;
        Show();
        max = 0;
        for (int i = 0; i < 256; i++)
        {
            this.currentLevels[i] = this.resultLevels[i];
            sdiff = (int)(this.currentLevels[i] - max) >> 31;
            max = (~(uint)sdiff & this.currentLevels[i]) | ((uint)sdiff & max);
        }
        this.currentMax = max;
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }

    /// <summary>
    /// The public form always rotates from originalLevels.
    /// </summary>
    internal bool RotateLevelColumns(int addpercentage)
    {
        return RotateLevelColumns(addpercentage, false);
    }

    /// <summary>
    /// alllevels picks the source table: true builds on currentLevels and keeps earlier changes,
    /// while false starts again from originalLevels.
    /// </summary>
    private unsafe bool RotateLevelColumns(int addpercentage, bool alllevels)
    {
        UInt32 sum = 0;
        UInt32 max = 0;
        int s = 0;
        if (originalMax == 0) return false;
        if (alllevels) PixelBuffer.RotateColumns(addpercentage, this.currentLevels, this.resultLevels);
        else PixelBuffer.RotateColumns(addpercentage, this.originalLevels, this.resultLevels);
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            sum |= this.currentLevels[i] ^ this.resultLevels[i];
        }
        if (sum == 0) return false;
        Show();
        max = 0;
        for (int i = 0; i < 256; i++)
        {
            this.currentLevels[i] = this.resultLevels[i];
            s = (int)(this.currentLevels[i] - max) >> 31;
            max = (~(uint)s & this.currentLevels[i]) | ((uint)s & max);
        }
        this.currentMax = max;
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }

    /// <summary>
    /// Copies from the original table, then rotates the copied result. The outer Show keeps
    /// updateLevel above zero, so the inner steps cannot notify the host; a single notification
    /// follows here if either step changed the table.
    /// </summary>
    internal bool CopyThenRotate(int addpercentage)
    {
        uint changed = 0;
        if (originalMax == 0) return false;
        Show();
        changed += (uint)(CopyLevels(false) ? 1 : 0);
        changed += (uint)(RotateLevelColumns(addpercentage, true) ? 1 : 0);
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0 && changed > 0) (host as IClickable).SetHitTarget(this, false);
        return changed != 0;
    }

    /// <summary>
    /// The reverse order of CopyThenRotate: rotates from the original table, then copies from that
    /// rotated current table.
    /// </summary>
    internal bool RotateThenCopy(int addpercentage)
    {
        uint changed = 0;
        if (originalMax == 0) return false;
        Show();
        changed += (uint)(RotateLevelColumns(addpercentage, false) ? 1 : 0);
        changed += (uint)(CopyLevels(true) ? 1 : 0);
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0 && changed > 0) (host as IClickable).SetHitTarget(this, false);
        return changed != 0;
    }

    /// <summary>
    /// Copies from the original, rotates that result, then copies again from the rotated table;
    /// each step that makes no change is counted as zero.
    /// </summary>
    internal bool CopyRotateCopy(int addpercentage)
    {
        uint changed = 0;
        if (originalMax == 0) return false;
        Show();
        changed += (uint)(CopyLevels(false) ? 1 : 0);
        changed += (uint)(RotateLevelColumns(addpercentage, true) ? 1 : 0);
        changed += (uint)(CopyLevels(true) ? 1 : 0);
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0 && changed > 0) (host as IClickable).SetHitTarget(this, false);
        return changed != 0;
    }

    /// <summary>
    /// The public form always copies from originalLevels.
    /// </summary>
    internal bool CopyLevels()
    {
        return CopyLevels(false);
    }

    private unsafe bool CopyLevels(bool alllevels)
    {
        UInt32 sum = 0;
        UInt32 max = 0;
        int s = 0;
        if (originalMax == 0) return false;
        unsafe
        {
            UInt32* p = null;
            if (alllevels) p = this.currentLevels;
            else p = this.originalLevels;
            // scratchA and scratchB are passed to CopyRegion as working tables, and resultLevels
            // receives the output compared below.
            PixelBuffer.CopyRegion(p, this.scratchA, this.scratchB, this.resultLevels);
            sum = 0;
            for (int i = 0; i < 256; i++)
            {
                sum |= this.currentLevels[i] ^ this.resultLevels[i];
            }
            if (sum == 0) return false;
            Show();
            max = 0;
            for (int i = 0; i < 256; i++)
            {
                this.currentLevels[i] = this.resultLevels[i];
                s = (int)(this.currentLevels[i] - max) >> 31;
                max = (~(uint)s & this.currentLevels[i]) | ((uint)s & max);
            }
            this.currentMax = max;
            levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
            Arrange();
        }
        this.needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }

    /// <summary>
    /// Copies originalMax instead of rescanning, because the current table becomes an exact copy of
    /// the original.
    /// </summary>
    internal unsafe void Revert()
    {
        UInt32 sum = 0;
        if (originalMax == 0) return;
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            sum |= this.currentLevels[i] ^ this.originalLevels[i];
        }
        if (sum == 0) return;
        Show();
        for (int i = 0; i < 256; i++)
        {
            this.currentLevels[i] = this.originalLevels[i];
        }
        this.currentMax = this.originalMax;
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
    }

    /// <summary>
    /// Loads the other control's current table as this control's new original and current table;
    /// the host is notified only when LoadLevels reports a change.
    /// </summary>
    internal unsafe void CopyFrom(GrayCorrectionControl from)
    {
        UInt32 changed = 0;
        if (from == null) throw new InvalidArgumentException();
        Show();
        changed += (UInt32)(LoadLevels(from.currentLevels) ? 1 : 0);
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0 && changed > 0) (host as IClickable).SetHitTarget(this, false);
    }

    /// <summary>
    /// True only when all 256 entries of the other control's current table equal this control's
    /// original table; neither control is changed.
    /// </summary>
    internal unsafe bool MatchesOriginal(GrayCorrectionControl from)
    {
        UInt32 sum = 0;
        if (from == null) throw new InvalidArgumentException();
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            sum |= from.currentLevels[i] ^ this.originalLevels[i];
        }
        if (sum == 0) return true;
        return false;
    }

    /// <summary>
    /// from must point to at least 256 readable entries. Returns false only when from matches both
    /// the original and the current table; otherwise both tables become copies of from.
    /// </summary>
    internal unsafe bool LoadLevels(UInt32* from)
    {
        UInt32 max = 0;
        if (from == null) throw new InvalidArgumentException();
        max = 0;
        for (int i = 0; i < 256; i++)
        {
            max |= from[i] ^ this.originalLevels[i];
            max |= from[i] ^ this.currentLevels[i];
        }
        if (max == 0) return false;
        Show();
        this.originalMax = 0;
        for (int i = 0; i < 256; i++)
        {
            this.originalLevels[i] = from[i];
            this.currentLevels[i] = from[i];
            // If every entry is zero, originalMax stays zero and the control counts as empty
            // again.
            if (from[i] > this.originalMax) this.originalMax = from[i];
        }
        this.currentMax = this.originalMax;
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }

    public Point Location()
    {
        return location;
    }

    public Size ElementSize()
    {
        return size;
    }

    /// <summary>
    /// The point is not checked. In this class, SetHitTarget gets true after position or size
    /// changes and false after content or state changes.
    /// </summary>
    public void SetLocation(Point t)
    {
        location = t;
        needsRepaint = true;
        if (!initializing && updateLevel == 0) (host as IClickable).SetHitTarget(this, true);
    }

    /// <summary>
    /// Brackets both setters so the host gets a single notification from the closing Arrange
    /// instead of two; nothing happens when the size is unchanged.
    /// </summary>
    public void SetSize(Size s)
    {
        if (s.Width != Width() || s.Height != Height())
        {
            Show();
            SetLeft(s.Width);
            SetTop(s.Height);
            Arrange();
        }
    }

    public void SetLeft(int w)
    {
        // The minimum is 256 columns plus margin + 5 on each side. For margin 5 that is 276, which
        // leaves at least 5 pixels for each color band in PaintHistogram.
        if (w < (256 + ((this.margin + 5) << 1))) throw new InvalidArgumentException();
        if (w != this.size.Width)
        {
            Show();
            this.size = new Size(w, this.size.Height);
            Arrange();
            this.needsRepaint = true;
            if (!initializing && updateLevel == 0) (host as IClickable).SetHitTarget(this, true);
        }
    }

    public void SetTop(int h)
    {
        // The height only needs to be positive; levelBitmap keeps the height it was given at
        // construction.
        if (h < 1) throw new InvalidArgumentException();
        if (h != this.size.Height)
        {
            Show();
            this.size = new Size(this.size.Width, h);
            Arrange();
            needsRepaint = true;
            if (!initializing && updateLevel == 0) (host as IClickable).SetHitTarget(this, true);
        }
    }

    public Control GetHostControl()
    {
        return host;
    }

    public int Width()
    {
        return size.Width;
    }

    public int Height()
    {
        return size.Height;
    }

    /// <summary>
    /// This reports the visible flag, which Deactivate, Reset, Activate and SetEnabled change.
    /// </summary>
    public bool IsPressed()
    {
        return visible;
    }

    /// <summary>
    /// Sets visible to true and notifies only when it actually changes, so repeated calls cost
    /// nothing.
    /// </summary>
    public void Deactivate()
    {
        if (!visible)
        {
            visible = true;
            needsRepaint = true;
            if (!initializing && updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        }
    }

    /// <summary>
    /// Sets visible to false, which stops drawing and hits, and notifies only when it actually
    /// changes.
    /// </summary>
    public void Reset()
    {
        if (visible)
        {
            visible = false;
            needsRepaint = true;
            if (!initializing && updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        }
    }

    /// <summary>
    /// Toggles visible through Deactivate or Reset.
    /// </summary>
    public void Activate()
    {
        if (!this.visible) Deactivate();
        else Reset();
    }

    /// <summary>
    /// true sets visible through Deactivate and false clears it through Reset.
    /// </summary>
    public void SetEnabled(bool show)
    {
        if (show) Deactivate();
        else Reset();
    }

    /// <summary>
    /// Asks the host; the as-cast yields null if the host does not implement IControlElement.
    /// </summary>
    public bool IsEnabled()
    {
        return (host as IControlElement).IsEnabled();
    }

    public bool IsActive()
    {
        return (host as IControlElement).IsActive();
    }

    /// <summary>
    /// Reports the enabled field, which BeginDrag sets, EndDrag clears, Collapse toggles and
    /// SetVisible maps from its argument.
    /// </summary>
    public bool IsDragging()
    {
        return enabled;
    }

    public void BeginDrag()
    {
        if (!enabled)
        {
            this.enabled = true;
            this.needsRepaint = true;
            if (!initializing && updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        }
    }

    public void EndDrag()
    {
        if (enabled)
        {
            this.enabled = false;
            this.needsRepaint = true;
            if (!initializing && updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        }
    }

    public void Collapse()
    {
        if (!this.enabled) BeginDrag();
        else EndDrag();
    }

    public void SetVisible(bool enabled)
    {
        if (enabled) BeginDrag();
        else EndDrag();
    }

    /// <summary>
    /// Uses the same bounds and state test as IsHit but has no side effects.
    /// </summary>
    internal bool Contains(Point mouse)
    {
        if (new Rectangle(this.location.X,
                          this.location.Y,
                          this.size.Width,
                          this.size.Height)
                .Contains(mouse))
        {
            if (IsPressed() &&
                IsActive())
            {
                return true;
            }
            else return false;
        }
        return false;
    }

    /// <summary>
    /// Returns true for any point inside while visible and the host is active, even when handling
    /// is skipped because the enabled field is false, the host is disabled or a busy bracket is
    /// open.
    /// </summary>
    public bool IsHit(Point mouse)
    {
        bool done = false;
        if (new Rectangle(this.location.X,
                          this.location.Y,
                          this.size.Width,
                          this.size.Height)
                .Contains(mouse))
        {
            if (IsPressed() &&
                IsActive())
            {
                if (IsDragging() &&
                    IsEnabled() &&
                    this.busyLevel == 0)
                {
                    // The panel lookup runs only while ownerPanel is still null, so a successful
                    // lookup is done once and cached.
                    if (this.routeActivation &&
                        this.GetHostControl() != null &&
                        this.ownerPanel == null)
                    {
                        this.ownerPanel = CollapsiblePanel.FindOwningPanel((IControlElement)(object)(this.host));
                    }
                    if (this.routeActivation)
                    {
                        CollapsiblePanel.RouteActivation(this.host, ref done);
                    }
                    // HandlePointer has an empty body, so a hit changes no state beyond the panel
                    // lookup and routing above.
                    HandlePointer(mouse);
                }
                return true;
            }
            else return false;
        }
        return false;
    }

    /// <summary>
    /// Forwards to IsHit, including its panel lookup and activation routing.
    /// </summary>
    bool IPointChecker.IsPointInside(Point mouse)
    {
        return IsHit(mouse);
    }

    /// <summary>
    /// Same test as IsHit, but without the panel lookup and activation routing.
    /// </summary>
    public bool IsOver(Point mouse)
    {
        if (new Rectangle(this.location.X,
                          this.location.Y,
                          this.size.Width,
                          this.size.Height)
                .Contains(mouse))
        {
            if (IsPressed() &&
                IsActive())
            {
                if (IsDragging() &&
                    IsEnabled() &&
                    this.busyLevel == 0)
                {
                    HandlePointer(mouse);
                }
                return true;
            }
            else return false;
        }
        return false;
    }

    private void HandlePointer(Point mouse)
    {
    }

    /// <summary>
    /// Skips painting while an update bracket is open, while hidden or the host is inactive, or
    /// when rect does not touch the bounds.
    /// </summary>
    public void Draw(Graphics g, Rectangle rect)
    {
        if (this.updateLevel == 0 &&
            this.IsPressed() &&
            this.IsActive() &&
            rect.IntersectsWith(new Rectangle(
                    new Point(this.location.X, this.location.Y),
                    this.size)))
        {
            PaintHistogram(g, rect);
        }
    }

    private void PaintHistogram(Graphics g, Rectangle rect)
    {
        int o1 = 0;
        int b1 = 0;
        int b2 = 0;
        if (this.updateLevel == 0 &&
            this.IsPressed() &&
            this.IsActive())
        {
            // needsRepaint is cleared before the null check on g, so it is cleared even when
            // nothing is drawn.
            this.needsRepaint = false;
            if (g != null)
            {
                // o1 is the width left over for the color bands. Width 280 with margin 5 gives o1
                // = 14, b1 = 7, b2 = 7; width 277 gives o1 = 11, b1 = 5, b2 = 6, so an odd pixel
                // goes to the right band.
                o1 = this.Width() - (256 + (this.margin << 1));
                b1 = o1 >> 1;
                b2 = o1 - b1;
                if (b1 > 0)
                {
                    StripCache.DrawTiled(
                        g,
                        rect,
                        this.colorBar,
                        this.Location().X,
                        this.Location().Y,
                        b1,
                        this.Height());
                }
                // The level bitmap sits between the bands, starting b1 pixels from the left edge.
                this.levelBitmap.PaintTo(
                    g,
                    this.Location().X + b1,
                    this.Location().Y);
                if (b2 > 0)
                {
                    StripCache.DrawTiled(
                        g,
                        rect,
                        this.colorBar,
                        this.Location().X + (this.Width() - b2),
                        this.Location().Y,
                        b2,
                        this.Height());
                }
            }
        }
    }

    /// <summary>
    /// Opens an update bracket; every call needs a matching Arrange.
    /// </summary>
    public void Show()
    {
        this.updateLevel++;
    }

    public void Arrange()
    {
        this.updateLevel--;
        // More Arrange calls than Show calls throw InvalidStateException.
        if (this.updateLevel < 0) throw new InvalidStateException();
        // Only the outermost Arrange notifies the host, and only when a redraw was requested after
        // construction.
        if (this.updateLevel == 0 &&
            this.needsRepaint &&
            !this.initializing)
        {
            (this.host as IClickable).SetHitTarget(this, false);
        }
    }

    /// <summary>
    /// Always throws InvalidStateException, whatever argument is passed.
    /// </summary>
    public void SetParent(IControlElement tag)
    {
        throw new InvalidStateException();
    }

    /// <summary>
    /// Has no effect: the background color is fixed at construction.
    /// </summary>
    public void SetBackColor(Color desiredcolor)
    {
    }

    /// <summary>
    /// Returns updateLevel, which is nonzero while a Show bracket is open.
    /// </summary>
    public int GetKind()
    {
        return this.updateLevel;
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
    /// Opens a busy bracket; only the first level saves the cursor and switches to the wait cursor.
    /// </summary>
    public void Update()
    {
        this.busyLevel += 1;
        if (this.busyLevel == 1)
        {
            this.savedCursor = this.cursor;
            this.cursor = AppEnvironment.WaitCursor;
        }
    }

    /// <summary>
    /// Closes a busy bracket and restores the saved cursor at zero; more Repaint calls than Update
    /// calls throw.
    /// </summary>
    public void Repaint()
    {
        this.busyLevel -= 1;
        if (this.busyLevel < 0) throw new InvalidStateException();
        if (this.busyLevel == 0)
        {
            this.cursor = this.savedCursor;
        }
    }

    /// <summary>
    /// While busy, reports the cursor that will come back instead of the wait cursor.
    /// </summary>
    public Cursor GetCursor()
    {
        if (this.cursor == AppEnvironment.WaitCursor) return this.savedCursor;
        return this.cursor;
    }

    /// <summary>
    /// The wait cursor cannot be set directly; while busy, the new cursor is saved and appears
    /// after the last Repaint.
    /// </summary>
    public void SetCursor(Cursor c)
    {
        if (c == null) throw new InvalidArgumentException();
        if (c == AppEnvironment.WaitCursor) throw new InvalidArgumentException();
        if (this.cursor == AppEnvironment.WaitCursor) this.savedCursor = c;
        else this.cursor = c;
    }

    /// <summary>
    /// Returns the busy depth kept by Update and Repaint.
    /// </summary>
    public int GetLayer()
    {
        return this.busyLevel;
    }

    /// <summary>
    /// Same compute, compare, copy and refill sequence as the other transforms, with addpercentage
    /// passed to DigestRegion and the original table as the source.
    /// </summary>
    internal unsafe bool DigestLevels(int addpercentage)
    {
        UInt32 sum = 0;
        UInt32 max = 0;
        int s = 0;
        if (originalMax == 0) return false;
        PixelBuffer.DigestRegion(this.originalLevels, this.resultLevels, addpercentage);
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            sum |= this.currentLevels[i] ^ this.resultLevels[i];
        }
        if (sum == 0) return false;
        Show();
        max = 0;
        for (int i = 0; i < 256; i++)
        {
            this.currentLevels[i] = this.resultLevels[i];
            s = (int)(this.currentLevels[i] - max) >> 31;
            max = (~(uint)s & this.currentLevels[i]) | ((uint)s & max);
        }
        this.currentMax = max;
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }

    /// <summary>
    /// Same sequence, using EncodeRegion on the original table with addpercentage.
    /// </summary>
    internal unsafe bool EncodeLevels(int addpercentage)
    {
        UInt32 sum = 0;
        UInt32 max = 0;
        int s = 0;
        if (originalMax == 0) return false;
        PixelBuffer.EncodeRegion(this.originalLevels, this.resultLevels, addpercentage);
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            sum |= this.currentLevels[i] ^ this.resultLevels[i];
        }
        if (sum == 0) return false;
        Show();
        max = 0;
        for (int i = 0; i < 256; i++)
        {
            this.currentLevels[i] = this.resultLevels[i];
            s = (int)(this.currentLevels[i] - max) >> 31;
            max = (~(uint)s & this.currentLevels[i]) | ((uint)s & max);
        }
        this.currentMax = max;
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }

    /// <summary>
    /// Same sequence, using HashRegion on the original table with addpercentage; returns false when
    /// empty or when nothing changes.
    /// </summary>
    internal unsafe bool HashLevels(int addpercentage)
    {
        UInt32 sum = 0;
        UInt32 max = 0;
        int s = 0;
        if (originalMax == 0) return false;
        PixelBuffer.HashRegion(this.originalLevels, this.resultLevels, addpercentage);
        sum = 0;
        for (int i = 0; i < 256; i++)
        {
            sum |= this.currentLevels[i] ^ this.resultLevels[i];
        }
        if (sum == 0) return false;
        Show();
        max = 0;
        for (int i = 0; i < 256; i++)
        {
            this.currentLevels[i] = this.resultLevels[i];
            s = (int)(this.currentLevels[i] - max) >> 31;
            max = (~(uint)s & this.currentLevels[i]) | ((uint)s & max);
        }
        this.currentMax = max;
        levelBitmap.FillRegionClipped(this.currentLevels, this.currentMax, this.margin, Color.FromArgb((int)this.backColor));
        Arrange();
        needsRepaint = true;
        if (updateLevel == 0) (host as IClickable).SetHitTarget(this, false);
        return true;
    }
}
