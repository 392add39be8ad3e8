/// <summary>
/// Shows a fixed-height horizontal row of equally sized Element items, spaced ItemGap apart, in a
/// panel that may be narrower than the row, and scrolls by moving the items instead of using scroll
/// bars. The constructor creates the items, which reach the items array only through AddChild, and
/// records the strip in a shared static table guarded by a spin lock. SelectItem and RealignItems
/// move items so the selected one stays in view, and element actions are mapped to an index and
/// passed to ItemSelectedHandler. Layout suspension and the busy cursor are nesting counters that
/// the strip keeps in step with all its children.
/// </summary>
internal sealed class ItemStrip : System.Windows.Forms.Panel, ControlHost, IHostContainer {
    internal const int MinWidth = 200;
    internal const int MinHeight = 200;
    internal const int ItemGap = 10;
    /// <summary>
    /// Windows message value for WM_SETCURSOR; RefreshCursor sends it to the strip itself so that
    /// WndProc copies currentCursor into Cursor.
    /// </summary>
    private const int WmSetCursor = 0x20;
    private bool showStatus;
    /// <summary>
    /// The element that last handled a click or double-click, or the strip itself when none did;
    /// OnDoubleClick uses it to send a repeat press to the same element through HandlePress.
    /// </summary>
    private IHostContainer activeTarget;
    /// <summary>
    /// Nesting depth of BeginCursorBusy calls; the blank cursor is shown only while it is above
    /// zero.
    /// </summary>
    private int cursorBusyDepth;
    /// <summary>
    /// Full span of the laid-out row including the leading and trailing gap: ItemGap plus count
    /// times (item width + ItemGap). With 3 items 200 wide it is 10 + 3 × 210 = 640.
    /// </summary>
    private int contentWidth;
    private string[] labels;
    private ItemStrip.ItemSelectedHandler itemSelected;
    private Element[] items;
    private IHostContainer[] children;
    private bool addable;
    /// <summary>
    /// Nesting depth of BeginLayout; painting and invalidation are skipped while it is not zero.
    /// </summary>
    private int suspendCount;
    private int itemCount;
    private System.Drawing.Size itemSize;
    private Surface backgroundTile;

    private static SpinLock registryLock;
    private static ItemStrip[] registry;

    // chiamala una sola volta alla prima invocazione della classe, alla prima istanziazione
    static ItemStrip() {
        // The table starts with 1024 empty slots; Register grows it in steps of 1024 when every
        // slot is taken.
        registryLock = new SpinLock();
        registry = new ItemStrip[1024];
        for (int index = 0; index < registry.Length; index++) {
            registry[index] = null;
        }
    }

    internal static ItemStrip Create(IHostContainer container, System.Drawing.Size size, ItemStrip.ItemSelectedHandler handler, int count, System.Drawing.Point location, int width, string[] captions) {
        // Defaults: enabled, visible, not addable, a 1-pixel silver frame, no status text and an
        // empty caption.
        return ItemStrip.CreateInternal(container, size, handler, count, location, width, captions, true, true, false, 1, System.Drawing.Color.Silver, false, string.Empty);
    }

    internal static ItemStrip CreateVisible(IHostContainer container, System.Drawing.Size size, ItemStrip.ItemSelectedHandler handler, int count, System.Drawing.Point location, int width, string[] captions, bool enabled) {
        return ItemStrip.CreateInternal(container, size, handler, count, location, width, captions, enabled, true, false, 1, System.Drawing.Color.Silver, false, string.Empty);
    }

    internal static ItemStrip CreateAddable(IHostContainer container, System.Drawing.Size size, ItemStrip.ItemSelectedHandler handler, int count, System.Drawing.Point location, int width, string[] captions, bool enabled, bool visible) {
        return ItemStrip.CreateInternal(container, size, handler, count, location, width, captions, enabled, visible, false, 1, System.Drawing.Color.Silver, false, string.Empty);
    }

    internal static ItemStrip CreateWithOptions(IHostContainer container, System.Drawing.Size size, ItemStrip.ItemSelectedHandler handler, int count, System.Drawing.Point location, int width, string[] captions, bool enabled, bool visible, bool canAdd) {
        return ItemStrip.CreateInternal(container, size, handler, count, location, width, captions, enabled, visible, canAdd, 1, System.Drawing.Color.Silver, false, string.Empty);
    }

    internal static ItemStrip CreateWithBorder(IHostContainer container, System.Drawing.Size size, ItemStrip.ItemSelectedHandler handler, int count, System.Drawing.Point location, int width, string[] captions, bool enabled, bool visible, bool canAdd, int frameWidth, System.Drawing.Color frameColor) {
        // The frame width and color are handed on to every Element the constructor creates.
        return ItemStrip.CreateInternal(container, size, handler, count, location, width, captions, enabled, visible, canAdd, frameWidth, frameColor, false, string.Empty);
    }

    internal static ItemStrip CreateInternal(IHostContainer container, System.Drawing.Size size, ItemStrip.ItemSelectedHandler handler, int count, System.Drawing.Point location, int width, string[] captions, bool enabled, bool visible, bool canAdd, int frameWidth, System.Drawing.Color frameColor, bool statusEnabled, string caption) {
        ItemStrip strip = null;

        // A null container raises IndexFault before any strip is built, so nothing is registered.
        if (container == null) {
            throw new IndexFault();
        }
        strip = new ItemStrip(size, handler, count, location, width, captions, enabled, visible, canAdd, frameWidth, frameColor, statusEnabled, caption);
        // The strip is added to the container only after its constructor has created its items and
        // registered it.
        container.AddChild(strip);
        return strip;
    }


    private string title = string.Empty;
    private int borderWidth = 1;
    private System.Drawing.Color borderColor = System.Drawing.Color.Silver;
    private System.Windows.Forms.Cursor savedCursor = System.Windows.Forms.Cursors.Default;
    private System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursors.Default;
    /// <summary>
    /// -1 means no item is selected; SelectItem is the only place that sets it.
    /// </summary>
    private int selectedIndex = -1;
    private bool shown = true;
    private bool active = true;
    /// <summary>
    /// Stays true until the constructor ends, so OnSizeChanged skips RealignItems while items is
    /// still null during the early SetSize call.
    /// </summary>
    private bool initializing = true;

    /// <summary>
    /// Sentinel with X and Y of -1 meaning no button is down; the click handlers raise LimitFault
    /// if they need it while it still holds these values.
    /// </summary>
    private System.Windows.Forms.MouseEventArgs lastMouseDown = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -1, -1, 0);

    private ItemStrip(System.Drawing.Size size, ItemStrip.ItemSelectedHandler handler, int count, System.Drawing.Point location, int width, string[] captions, bool enabled, bool visible, bool canAdd, int frameWidth, System.Drawing.Color frameColor, bool statusEnabled, string caption) {
        int offset = 0;

        // Rules kept here: at least one item, items at least 200×200, a strip at least one item
        // wide, exactly one non-null caption per item, and a frame no thicker than half the item
        // width or height.
        if (count < 1) {
            throw new IndexFault();
        }
        if (size.Width < 200) {
            throw new IndexFault();
        }
        if (size.Height < 200) {
            throw new IndexFault();
        }
        if (width < size.Width) {
            throw new IndexFault();
        }
        if (captions == null || captions.Length != count) {
            throw new IndexFault();
        }
        for (int index = 0; index < captions.Length; index++) {
            if (captions[index] == null) {
                throw new IndexFault();
            }
        }
        if (frameWidth < 0) {
            throw new IndexFault();
        }
        if (size.Width < frameWidth << 1) {
            throw new IndexFault();
        }
        if (size.Height < frameWidth << 1) {
            throw new IndexFault();
        }
        // Layout stays suspended until the EndLayout below, so each item created in the loop finds
        // suspendCount at 1 and AddChild raises the item's count to match; the final EndLayout
        // then brings strip and items back to zero together.
        this.BeginLayout();
        showStatus = statusEnabled;
        title = caption;
        borderWidth = frameWidth;
        borderColor = frameColor;
        labels = captions;
        itemSelected = handler;
        itemCount = count;
        itemSize = size;
        // permette di ridefinire OnPaint e OnPaintBackground
        base.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
        base.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
        base.DoubleBuffered = true;
        this.AutoSize = false;
        this.AutoScroll = false;
        this.BackColor = System.Drawing.Color.Black;
        // The tile must follow BackColor, because SetBackColor compares against BackColor before
        // releasing and replacing the tile.
        backgroundTile = TileCache.GetSolidTile(System.Drawing.Color.Black);
        this.Margin = new System.Windows.Forms.Padding(0);
        this.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.SetLocation(location);
        // The strip gets the requested width but the item height, since SetHeight rejects any
        // other height.
        this.SetSize(new System.Drawing.Size(width, size.Height));
        this.SetEnabled(enabled);
        this.SetVisible(visible);
        addable = canAdd;
        // Items are placed left to right from one gap in; with width 200 their X values are 10,
        // 220, 430 and so on.
        offset = ItemGap;
        for (int index = 0; index < itemCount; index++) {
            // Each Element gets this strip as its container and OnElementAction as its action
            // handler.
            Element.Create(this, 0u, 0u, new System.Drawing.Point(offset, 0), new System.Drawing.Size(itemSize.Width, itemSize.Height), new Element.ElementActionHandler(this.OnElementAction), null, true, true, string.Empty, borderWidth, borderColor);
            offset += itemSize.Width + ItemGap;
        }
        contentWidth = offset;
        this.EndLayout();
        // Registration happens after layout has resumed; a duplicate registration is swallowed
        // inside Register.
        ItemStrip.Register(this);
        initializing = false;
    }

    private static void Register(ItemStrip strip) {
        int token = 0;
        ItemStrip[] previous = null;

        if (strip == null) {
            throw new IndexFault();
        }
        try {
            // Acquire is repeated until it hands back a non-zero token, which Release and the
            // catch block then use as proof of ownership.
            do {
                ItemStrip.registryLock.Acquire(ref token);
            }
            while (token == 0);
            // Any exception in the locked section, including the LimitFault for a strip already
            // present, is caught below, which releases the lock and returns without rethrowing.
            for (int index = 0; index < ItemStrip.registry.Length; index++) {
                if (object.ReferenceEquals(ItemStrip.registry[index], strip)) {
                    throw new LimitFault();
                }
            }
            // The first empty slot is reused, so free slots are filled before the table grows.
            for (int index = 0; index < ItemStrip.registry.Length; index++) {
                if (ItemStrip.registry[index] == null) {
                    ItemStrip.registry[index] = strip;
                    ItemStrip.registryLock.Release(token);
                    return;
                }
            }
            // With no free slot the table grows by 1024, e.g. from 1024 to 2048 slots with the new
            // strip in slot 1024, and the old array is cleared.
            previous = ItemStrip.registry;
            ItemStrip.registry = new ItemStrip[previous.Length + 1024];
            for (int index = 0; index < previous.Length; index++) {
                ItemStrip.registry[index] = previous[index];
                previous[index] = null;
            }
            ItemStrip.registry[previous.Length] = strip;
            for (int index = previous.Length + 1; index < ItemStrip.registry.Length; index++) {
                ItemStrip.registry[index] = null;
            }
            ItemStrip.registryLock.Release(token);
        } catch (System.Exception) {
            if (token != 0) {
                ItemStrip.registryLock.Release(token);
            }
        }
    }

    /// <summary>
    /// Moves items after a resize, trying three cases in order: the whole row fits, there is empty
    /// space right of the last item, or the selected item has left the view. contentWidth minus 20,
    /// twice ItemGap, is the span from the first item's left edge to the last item's right edge.
    /// </summary>
    private void RealignItems() {
        int position = 0;
        int spare = 0;
        Element last = items[items.Length - 1];

        // Row fits: it is moved only when it was scrolled left, and then starts at the smaller of
        // the spare width and ItemGap. With content 640 and width 625 the spare is 5, so items
        // land at 5, 215 and 425 and the last ends exactly at 625.
        if (this.GetWidth() >= contentWidth - 20) {
            spare = this.GetWidth() - (contentWidth - 20);
            if (items[0].GetLocation().X < 0) {
                this.BeginLayout();
                position = spare < ItemGap ? spare : ItemGap;
                for (int index = 0; index < items.Length; index++) {
                    items[index].SetLocation(new System.Drawing.Point(position, 0));
                    position += itemSize.Width + ItemGap;
                }
                this.EndLayout();
            }
            return;
        }
        // Row is wider than the strip but ends short of the right edge: when that gap exceeds
        // ItemGap the row is packed right. Starting at Width + ItemGap makes the last item end
        // flush at Width; with width 500 and 200-wide items the X values are 300, 90, -120.
        if (this.GetWidth() >= last.GetLocation().X + last.GetWidth()) {
            if (this.GetWidth() - (last.GetLocation().X + last.GetWidth()) <= ItemGap) {
                return;
            }
            this.BeginLayout();
            position = this.Width + ItemGap;
            for (int index = items.Length - 1; index >= 0; index--) {
                position -= itemSize.Width + ItemGap;
                items[index].SetLocation(new System.Drawing.Point(position, 0));
            }
            this.EndLayout();
            return;
        }
        // Otherwise only the selected item matters, and nothing moves if there is no selection or
        // it is fully visible.
        if (selectedIndex < 0) {
            return;
        }
        Element selected = items[selectedIndex];
        if (selected.GetLocation().X >= 0 && selected.GetLocation().X + selected.GetWidth() <= this.GetWidth()) {
            return;
        }
        this.BeginLayout();
        // Selected item cut off on the left: it is placed at X 0, later items follow to its right
        // and earlier ones are stacked leftwards into negative X.
        if (selected.GetLocation().X < 0) {
            if (selectedIndex == 0) {
                position = 0;
                for (int index = 0; index < items.Length; index++) {
                    items[index].SetLocation(new System.Drawing.Point(position, 0));
                    position += itemSize.Width + ItemGap;
                }
            } else {
                position = 0;
                for (int index = selectedIndex; index < items.Length; index++) {
                    items[index].SetLocation(new System.Drawing.Point(position, 0));
                    position += itemSize.Width + ItemGap;
                }
                position = 0;
                for (int index = selectedIndex - 1; index >= 0; index--) {
                    position -= itemSize.Width + ItemGap;
                    items[index].SetLocation(new System.Drawing.Point(position, 0));
                }
            }
        } else if (selectedIndex == items.Length - 1) {
            position = this.Width + ItemGap;
            for (int index = items.Length - 1; index >= 0; index--) {
                position -= itemSize.Width + ItemGap;
                items[index].SetLocation(new System.Drawing.Point(position, 0));
            }
        } else {
            position = this.Width + ItemGap;
            for (int index = selectedIndex; index >= 0; index--) {
                position -= itemSize.Width + ItemGap;
                items[index].SetLocation(new System.Drawing.Point(position, 0));
            }
            // Items after the selection start one gap past the right edge, keeping the usual
            // spacing outside the view.
            position = this.Width + ItemGap;
            for (int index = selectedIndex + 1; index < items.Length; index++) {
                items[index].SetLocation(new System.Drawing.Point(position, 0));
                position += itemSize.Width + ItemGap;
            }
        }
        this.EndLayout();
    }

    internal int GetItemWidth() {
        return itemSize.Width;
    }

    internal int GetItemHeight() {
        return itemSize.Height;
    }

    /// <summary>
    /// Shows the caption, the selected label, or both joined by " - ", through ClickDispatcher; it
    /// does nothing unless status was enabled at creation, and with no selection it shows only the
    /// caption, which may be empty.
    /// </summary>
    private void UpdateStatusText() {
        if (!showStatus) {
            return;
        }
        if (selectedIndex >= 0) {
            if (title != string.Empty) {
                ClickDispatcher.SetStatusText(this, title + " - " + labels[selectedIndex]);
            } else {
                ClickDispatcher.SetStatusText(this, labels[selectedIndex]);
            }
            return;
        }
        ClickDispatcher.SetStatusText(this, title);
    }

    /// <summary>
    /// Selects an item, scrolls it into view when needed and optionally invokes its default action.
    /// Re-selecting the current index returns at once, so no action runs then. Indexes are checked
    /// against labels, which holds one caption per item.
    /// </summary>
    internal void SelectItem(int index, bool activate) {
        int position = 0;
        bool overflowing = false;

        if (index < 0 || index >= labels.Length) {
            throw new IndexFault();
        }
        if (index == selectedIndex) {
            return;
        }
        selectedIndex = index;
        Element selected = items[selectedIndex];
        // Already fully visible: no item moves, so no layout suspension is needed.
        if (selected.GetLocation().X >= 0 && selected.GetLocation().X + selected.GetWidth() <= this.GetWidth()) {
            if (activate) {
                selected.TryInvokeDefaultAction();
            }
            this.UpdateStatusText();
            return;
        }
        // The suspension wraps the moves, the status update and the action, so the strip repaints
        // once at the closing EndLayout.
        this.BeginLayout();
        // overflowing is true when the row minus one gap is wider than the strip; the selection is
        // then aligned flush to the edge it moves toward, otherwise one ItemGap is left. On the
        // right side the selected item ends at Width when overflowing and at Width - 10 when not;
        // on the left it starts at 0 or 10.
        overflowing = contentWidth - ItemGap > this.GetWidth();
        if (selected.GetLocation().X < 0) {
            if (selectedIndex == 0) {
                position = overflowing ? 0 : ItemGap;
                for (int current = 0; current < items.Length; current++) {
                    items[current].SetLocation(new System.Drawing.Point(position, 0));
                    position += itemSize.Width + ItemGap;
                }
            } else {
                position = overflowing ? 0 : ItemGap;
                for (int current = selectedIndex; current < items.Length; current++) {
                    items[current].SetLocation(new System.Drawing.Point(position, 0));
                    position += itemSize.Width + ItemGap;
                }
                position = overflowing ? 0 : ItemGap;
                for (int current = selectedIndex - 1; current >= 0; current--) {
                    position -= itemSize.Width + ItemGap;
                    items[current].SetLocation(new System.Drawing.Point(position, 0));
                }
            }
        } else if (selectedIndex == items.Length - 1) {
            position = overflowing ? this.Width + ItemGap : this.Width;
            for (int current = items.Length - 1; current >= 0; current--) {
                position -= itemSize.Width + ItemGap;
                items[current].SetLocation(new System.Drawing.Point(position, 0));
            }
        } else {
            position = overflowing ? this.Width + ItemGap : this.Width;
            for (int current = selectedIndex; current >= 0; current--) {
                position -= itemSize.Width + ItemGap;
                items[current].SetLocation(new System.Drawing.Point(position, 0));
            }
            position = overflowing ? this.Width + ItemGap : this.Width;
            for (int current = selectedIndex + 1; current < items.Length; current++) {
                items[current].SetLocation(new System.Drawing.Point(position, 0));
                position += itemSize.Width + ItemGap;
            }
        }
        // On this path the status text is set before the default action runs.
        this.UpdateStatusText();
        if (activate) {
            selected.TryInvokeDefaultAction();
        }
        this.EndLayout();
    }

    internal void SelectFirst() {
        this.SelectItem(0, true);
    }

    internal void SelectLast() {
        this.SelectItem(items.Length - 1, true);
    }

    /// <summary>
    /// With no selection (-1) or at index 0 or 1 this selects item 0; at 0 the call does nothing
    /// since the index is unchanged.
    /// </summary>
    internal void SelectPrevious() {
        if (selectedIndex <= 1) {
            this.SelectItem(0, true);
            return;
        }
        this.SelectItem(selectedIndex - 1, true);
    }

    /// <summary>
    /// With no selection the first item is selected; at the last item it is selected again, which
    /// does nothing.
    /// </summary>
    internal void SelectNext() {
        if (selectedIndex < 0) {
            this.SelectItem(0, true);
            return;
        }
        if (selectedIndex >= items.Length - 1) {
            this.SelectItem(items.Length - 1, true);
            return;
        }
        this.SelectItem(selectedIndex + 1, true);
    }

    /// <summary>
    /// With no selection selectedIndex is -1, so this and HasNext both return true.
    /// </summary>
    internal bool HasPrevious() {
        return selectedIndex != 0;
    }

    internal bool HasNext() {
        return selectedIndex != items.Length - 1;
    }

    internal string GetLabel(int index) {
        if (index < 0 || index >= labels.Length) {
            throw new IndexFault();
        }
        return labels[index];
    }

    /// <summary>
    /// Sets one item's picture and selects it. A null picture on an item that has none is ignored;
    /// otherwise the selection invokes the default action when a picture is given or activate is
    /// set. The outer suspension keeps SelectItem from repainting before the surface change is
    /// complete.
    /// </summary>
    internal void AttachItem(int index, PixelBuffer picture, bool activate) {
        if (index < 0 || index >= labels.Length) {
            throw new IndexFault();
        }
        if (picture == null && !this.IsItemActive(index)) {
            return;
        }
        this.BeginLayout();
        items[index].SetSurface(picture);
        this.SelectItem(index, picture != null || activate);
        this.EndLayout();
    }

    /// <summary>
    /// Same flow as AttachItem, passing the color to the element together with the picture.
    /// </summary>
    internal void AttachItemWithKey(int index, PixelBuffer picture, uint color, bool activate) {
        if (index < 0 || index >= labels.Length) {
            throw new IndexFault();
        }
        if (picture == null && !this.IsItemActive(index)) {
            return;
        }
        this.BeginLayout();
        items[index].SetSurfaceWithColor(picture, color);
        this.SelectItem(index, picture != null || activate);
        this.EndLayout();
    }

    /// <summary>
    /// Same flow as AttachItem, using the element's SetSurfaceKeepColor.
    /// </summary>
    internal void DetachItem(int index, PixelBuffer picture, bool activate) {
        if (index < 0 || index >= labels.Length) {
            throw new IndexFault();
        }
        if (picture == null && !this.IsItemActive(index)) {
            return;
        }
        this.BeginLayout();
        items[index].SetSurfaceKeepColor(picture);
        this.SelectItem(index, picture != null || activate);
        this.EndLayout();
    }

    /// <summary>
    /// Same flow as AttachItemWithKey, using the element's ReplaceSurface.
    /// </summary>
    internal void DetachItemWithKey(int index, PixelBuffer picture, uint color, bool activate) {
        if (index < 0 || index >= labels.Length) {
            throw new IndexFault();
        }
        if (picture == null && !this.IsItemActive(index)) {
            return;
        }
        this.BeginLayout();
        items[index].ReplaceSurface(picture, color);
        this.SelectItem(index, picture != null || activate);
        this.EndLayout();
    }

    /// <summary>
    /// An item counts as active when its element currently has a surface.
    /// </summary>
    internal bool IsItemActive(int index) {
        if (index < 0 || index >= labels.Length) {
            throw new IndexFault();
        }
        return items[index].HasSurface();
    }

    /// <summary>
    /// Turns an element action into that element's index for the owner's handler. With no handler
    /// the action is dropped; an element not in items raises LimitFault.
    /// </summary>
    private void OnElementAction(Element element) {
        if (itemSelected == null) {
            return;
        }
        for (int index = 0; index < items.Length; index++) {
            if (object.ReferenceEquals(items[index], element)) {
                itemSelected.Invoke(index);
                return;
            }
        }
        throw new LimitFault();
    }

    public System.Drawing.Point GetLocation() {
        return this.Location;
    }

    public System.Drawing.Size GetSize() {
        return this.Size;
    }

    public void SetLocation(System.Drawing.Point location) {
        this.Location = location;
    }

    /// <summary>
    /// Applies width then height inside one suspension so a valid size repaints once; the height
    /// must equal the item height or SetHeight raises IndexFault.
    /// </summary>
    public void SetSize(System.Drawing.Size size) {
        if (size.Width != this.GetWidth() || size.Height != this.GetHeight()) {
            this.BeginLayout();
            this.SetWidth(size.Width);
            this.SetHeight(size.Height);
            this.EndLayout();
        }
    }

    /// <summary>
    /// The strip can never be narrower than one item.
    /// </summary>
    public void SetWidth(int width) {
        if (width < itemSize.Width) {
            throw new IndexFault();
        }
        if (width != this.GetWidth()) {
            this.BeginLayout();
            this.Width = width;
            this.EndLayout();
        }
    }

    /// <summary>
    /// The strip's height is fixed to the item height; any other value raises IndexFault.
    /// </summary>
    public void SetHeight(int height) {
        if (height != itemSize.Height) {
            throw new IndexFault();
        }
        if (height != this.GetHeight()) {
            this.BeginLayout();
            this.Height = height;
            this.EndLayout();
        }
    }

    /// <summary>
    /// Corrects sizes set directly on the control: a width below one item or a wrong height is
    /// reset, and setting it raises SizeChanged again, so the base event and realignment run only
    /// in that nested, valid call.
    /// </summary>
    protected sealed override void OnSizeChanged(System.EventArgs e) {
        if (this.GetWidth() < itemSize.Width) {
            this.SetWidth(itemSize.Width);
            return;
        }
        if (this.GetHeight() != itemSize.Height) {
            this.SetHeight(itemSize.Height);
            return;
        }
        if (!initializing) {
            this.RealignItems();
        }
        base.OnSizeChanged(e);
    }

    public int GetWidth() {
        return this.Width;
    }

    public int GetHeight() {
        return this.Height;
    }

    /// <summary>
    /// shown mirrors Visible as set through Reveal and Conceal; painting and invalidation check
    /// both.
    /// </summary>
    public bool IsShown() {
        return shown;
    }

    public void Reveal() {
        if (!shown) {
            shown = true;
            this.Visible = true;
        }
    }

    public void Conceal() {
        if (shown) {
            shown = false;
            this.Visible = false;
        }
    }

    public void ToggleVisible() {
        if (!shown) {
            this.Reveal();
            return;
        }
        this.Conceal();
    }

    public void SetVisible(bool visible) {
        if (visible) {
            this.Reveal();
            return;
        }
        this.Conceal();
    }

    public bool IsEnabled() {
        return this.Enabled;
    }

    public bool IsVisible() {
        return this.Visible;
    }

    /// <summary>
    /// active tracks Enabled as set through Enable and Disable, while IsEnabled reads the control
    /// property instead.
    /// </summary>
    public bool IsActive() {
        return active;
    }

    public void Enable() {
        if (!active) {
            active = true;
            this.Enabled = true;
        }
    }

    public void Disable() {
        if (active) {
            active = false;
            this.Enabled = false;
        }
    }

    public void ToggleEnabled() {
        if (!active) {
            this.Enable();
            return;
        }
        this.Disable();
    }

    public void SetEnabled(bool enabled) {
        if (enabled) {
            this.Enable();
            return;
        }
        this.Disable();
    }

    /// <summary>
    /// Items are not WinForms child controls; adding any control to Controls raises LimitFault
    /// after the base handling, and removing one raises it without calling the base.
    /// </summary>
    protected sealed override void OnControlAdded(System.Windows.Forms.ControlEventArgs e) {
        base.OnControlAdded(e);
        throw new LimitFault();
    }

    protected sealed override void OnControlRemoved(System.Windows.Forms.ControlEventArgs e) {
        throw new LimitFault();
    }

    /// <summary>
    /// Coordinates come from the event when it carries mouse data, otherwise from the last
    /// mouse-down; right-button double-clicks are ignored. The element that handled the previous
    /// click gets HandlePress, others get HandleClick, and the first that accepts becomes
    /// activeTarget.
    /// </summary>
    protected sealed override void OnDoubleClick(System.EventArgs e) {
        System.Windows.Forms.MouseEventArgs mouse = e as System.Windows.Forms.MouseEventArgs;
        bool handled = false;
        System.Drawing.Point point = default(System.Drawing.Point);

        if (mouse != null) {
            point.X = mouse.X;
            point.Y = mouse.Y;
            if (mouse.Button == System.Windows.Forms.MouseButtons.Right) {
                return;
            }
        } else if (lastMouseDown.X >= 0 && lastMouseDown.Y >= 0) {
            point.X = lastMouseDown.X;
            point.Y = lastMouseDown.Y;
            if (lastMouseDown.Button == System.Windows.Forms.MouseButtons.Right) {
                return;
            }
        } else {
            throw new LimitFault();
        }
        if (items != null) {
            for (int index = 0; index < items.Length; index++) {
                if (object.ReferenceEquals(activeTarget, items[index])) {
                    handled = items[index].HandlePress(point);
                } else {
                    handled = items[index].HandleClick(point);
                }
                if (handled) {
                    activeTarget = items[index];
                    return;
                }
            }
        }
        activeTarget = this;
    }

    protected sealed override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
        // A copy of the press is kept so the click handlers can recover position and button when
        // their EventArgs carry no mouse data.
        lastMouseDown = new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
        base.OnMouseDown(e);
    }

    protected sealed override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
        base.OnMouseUp(e);
        // Reset to the sentinel once the button is released, so a later click without mouse data
        // raises LimitFault.
        lastMouseDown = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, -1, -1, 0);
    }

    /// <summary>
    /// ClickDispatcher.Dispatch runs for every click; a right click stops there, while other
    /// buttons are hit-tested against items in order and the first element whose HandleClick
    /// accepts becomes activeTarget, else the strip does.
    /// </summary>
    protected sealed override void OnClick(System.EventArgs e) {
        System.Windows.Forms.MouseEventArgs mouse = e as System.Windows.Forms.MouseEventArgs;
        bool handled = false;
        bool dispatched = false;
        System.Drawing.Point point = default(System.Drawing.Point);

        if (mouse != null) {
            point.X = mouse.X;
            point.Y = mouse.Y;
            if (mouse.Button == System.Windows.Forms.MouseButtons.Right) {
                ClickDispatcher.Dispatch(this, ref dispatched);
                return;
            }
        } else if (lastMouseDown.X >= 0 && lastMouseDown.Y >= 0) {
            point.X = lastMouseDown.X;
            point.Y = lastMouseDown.Y;
            if (lastMouseDown.Button == System.Windows.Forms.MouseButtons.Right) {
                ClickDispatcher.Dispatch(this, ref dispatched);
                return;
            }
        } else {
            throw new LimitFault();
        }
        ClickDispatcher.Dispatch(this, ref dispatched);
        if (items != null) {
            for (int index = 0; index < items.Length; index++) {
                handled = items[index].HandleClick(point);
                if (handled) {
                    activeTarget = items[index];
                    return;
                }
            }
        }
        activeTarget = this;
    }

    /// <summary>
    /// The item must belong to this strip or LimitFault is raised. No repaint happens while this
    /// strip or its parent has layout suspended or while the strip is hidden.
    /// </summary>
    public void OnItemInvalidated(IRenderable item, bool whole) {
        bool found = false;

        if (items == null || items.Length == 0) {
            throw new LimitFault();
        }
        for (int index = 0; index < items.Length; index++) {
            if (object.ReferenceEquals(items[index], item)) {
                found = true;
                break;
            }
        }
        if (!found) {
            throw new LimitFault();
        }
        if (suspendCount != 0 || !shown || !this.IsVisible() || this.Parent == null || (this.Parent as IHostContainer).GetSuspendCount() != 0) {
            return;
        }
        // Only items overlapping the visible width are redrawn; whole repaints the full strip,
        // otherwise just the item's rectangle.
        if (item.GetLocation().X + item.GetWidth() > 0 && item.GetLocation().X < this.GetWidth()) {
            if (whole) {
                this.Invalidate();
                return;
            }
            this.Invalidate(new System.Drawing.Rectangle(item.GetLocation().X, item.GetLocation().Y, item.GetWidth(), item.GetHeight()));
        }
    }

    /// <summary>
    /// Every call is passed on to every child, so each child's count moves with the strip's; only
    /// the first level suspends WinForms layout.
    /// </summary>
    public void BeginLayout() {
        suspendCount++;
        if (suspendCount == 1) {
            this.SuspendLayout();
        }
        if (children != null) {
            for (int index = 0; index < children.Length; index++) {
                children[index].BeginLayout();
            }
        }
    }

    /// <summary>
    /// Children are ended before the strip resumes; at zero the strip resumes layout and repaints
    /// fully when shown and its parent is not suspended. Going below zero raises LimitFault.
    /// </summary>
    public void EndLayout() {
        suspendCount--;
        if (suspendCount < 0) {
            throw new LimitFault();
        }
        if (children != null) {
            for (int index = 0; index < children.Length; index++) {
                children[index].EndLayout();
            }
        }
        if (suspendCount == 0) {
            this.ResumeLayout(true);
            if (shown && this.IsVisible() && this.Parent != null && (this.Parent as IHostContainer).GetSuspendCount() == 0) {
                this.Invalidate();
            }
        }
    }

    /// <summary>
    /// Empty: the strip draws nothing over its items.
    /// </summary>
    public void DrawOverlay(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip) {
    }

    /// <summary>
    /// Registers a child for layout and cursor propagation and, when it is an Element, as the next
    /// item. The child's suspend count is raised to the strip's, plus one if it reports itself
    /// pinned: with the strip at 1 and a fresh unpinned child at 0, one BeginLayout is sent; a
    /// child already above that raises LimitFault, and so does a child that is not an Element.
    /// </summary>
    public void AddChild(IHostContainer child) {
        IHostContainer[] previousChildren = null;
        Element[] previousItems = null;
        int missing = 0;
        int pinned = 0;
        IPinnable pinnable = child as IPinnable;
        Element element = child as Element;

        if (child == null) {
            throw new IndexFault();
        }
        if (children == null) {
            children = new IHostContainer[1];
            children[0] = child;
        } else {
            previousChildren = children;
            children = new IHostContainer[previousChildren.Length + 1];
            for (int index = 0; index < previousChildren.Length; index++) {
                children[index] = previousChildren[index];
            }
            children[children.Length - 1] = child;
        }
        if (pinnable != null && pinnable.IsPinned()) {
            pinned = 1;
        }
        if (suspendCount + pinned != child.GetSuspendCount()) {
            missing = suspendCount + pinned - child.GetSuspendCount();
            if (missing <= 0) {
                throw new LimitFault();
            }
            for (int index = 0; index < missing; index++) {
                child.BeginLayout();
            }
        }
        if (element == null) {
            throw new LimitFault();
        }
        // The arrays grow by one per call and keep insertion order, which is the left-to-right
        // item order every index-based method relies on.
        if (items == null) {
            items = new Element[1];
            items[0] = element;
            return;
        }
        previousItems = items;
        items = new Element[previousItems.Length + 1];
        for (int index = 0; index < previousItems.Length; index++) {
            items[index] = previousItems[index];
        }
        items[items.Length - 1] = element;
    }

    /// <summary>
    /// Nothing is drawn while suspended or hidden. The cached solid tile covers the dirty
    /// rectangle, then every item draws itself clipped to it.
    /// </summary>
    protected sealed override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
        if (suspendCount != 0 || !shown || !this.IsVisible()) {
            return;
        }
        if (backgroundTile != null) {
            TileCache.TileRectangle(e.Graphics, e.ClipRectangle, backgroundTile, 0, 0, this.GetWidth(), this.GetHeight());
        }
        if (items != null) {
            for (int index = 0; index < items.Length; index++) {
                items[index].Draw(e.Graphics, e.ClipRectangle);
            }
        }
    }

    /// <summary>
    /// Left empty because OnPaint covers the area with the background tile, so there is no separate
    /// erase.
    /// </summary>
    protected sealed override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e) {
    }

    /// <summary>
    /// An unchanged color returns early; otherwise the old tile goes back to TileCache before the
    /// tile for the new color is taken.
    /// </summary>
    public void SetBackColor(System.Drawing.Color color) {
        if (this.BackColor == color) {
            return;
        }
        this.BackColor = color;
        TileCache.ReleaseSolidTile(backgroundTile);
        backgroundTile = TileCache.GetSolidTile(color);
        if (suspendCount == 0 && shown && this.IsVisible()) {
            this.Invalidate();
        }
    }

    public int GetSuspendCount() {
        return suspendCount;
    }

    public bool IsSelectionLocked() {
        return false;
    }

    public bool CanSelect() {
        return true;
    }

    /// <summary>
    /// The first nested call saves the current cursor and shows ProgramHost.BlankCursor; every call
    /// is passed on to every child so their depths match.
    /// </summary>
    public void BeginCursorBusy() {
        cursorBusyDepth++;
        if (cursorBusyDepth == 1) {
            savedCursor = currentCursor;
            currentCursor = ProgramHost.BlankCursor;
            this.RefreshCursor();
        }
        if (children != null) {
            for (int index = 0; index < children.Length; index++) {
                children[index].BeginCursorBusy();
            }
        }
    }

    /// <summary>
    /// The saved cursor comes back only when the depth returns to zero, after the children have
    /// been ended; going below zero raises LimitFault.
    /// </summary>
    public void EndCursorBusy() {
        cursorBusyDepth--;
        if (cursorBusyDepth < 0) {
            throw new LimitFault();
        }
        if (children != null) {
            for (int index = 0; index < children.Length; index++) {
                children[index].EndCursorBusy();
            }
        }
        if (cursorBusyDepth == 0) {
            currentCursor = savedCursor;
            this.RefreshCursor();
        }
    }

    /// <summary>
    /// Sends WM_SETCURSOR to the strip's own window so WndProc applies currentCursor at once
    /// instead of waiting for the mouse to move.
    /// </summary>
    private void RefreshCursor() {
        if (this.Handle != System.IntPtr.Zero) {
            NativeMethods.SendMessage(this.Handle, WmSetCursor, this.Handle, new System.IntPtr(1));
        }
    }

    /// <summary>
    /// While busy this reports the cursor that will return, not the blank one.
    /// </summary>
    public System.Windows.Forms.Cursor GetCursor() {
        if (currentCursor == ProgramHost.BlankCursor) {
            return savedCursor;
        }
        return currentCursor;
    }

    /// <summary>
    /// While busy, a new cursor is only stored in savedCursor and shown when EndCursorBusy reaches
    /// zero; the blank cursor itself cannot be set here.
    /// </summary>
    public void SetCursor(System.Windows.Forms.Cursor cursor) {
        if (cursor == null) {
            throw new IndexFault();
        }
        if (cursor == ProgramHost.BlankCursor) {
            throw new IndexFault();
        }
        if (currentCursor == ProgramHost.BlankCursor) {
            savedCursor = cursor;
            return;
        }
        currentCursor = cursor;
        this.RefreshCursor();
    }

    public int GetCursorDepth() {
        return cursorBusyDepth;
    }

    /// <summary>
    /// Copies currentCursor into the Cursor property before the base handles WM_SETCURSOR, so the
    /// base applies the strip's chosen cursor.
    /// </summary>
    protected sealed override void WndProc(ref System.Windows.Forms.Message m) {
        if (m.Msg == WmSetCursor && this.Cursor != currentCursor) {
            this.Cursor = currentCursor;
        }
        base.WndProc(ref m);
    }

    /// <summary>
    /// Receives the index of the item whose element raised its action.
    /// </summary>
    public delegate void ItemSelectedHandler(int index);
}
