using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// Элемент из шестнадцати картинок (4 x 4) с выбором ячейки мышью.
/// </summary>
internal sealed class Widget : ControlBase, IRenderable, IHostContainer {
	/// <summary>
	/// Состояние по умолчанию.
	/// </summary>
	public const uint DefaultState = 0u;

	/// <summary>
	/// Обработчик изменений состояния объекта <see cref="Widget"/>.
	/// </summary>
	/// <param name="widget">Ссылка на изменяемый объект <see cref="Widget"/>.</param>
	public delegate void WidgetCallback(Widget widget);

	/// <summary>
	/// монитор реестра
	/// </summary>
	private static SpinLock registryLock;
	/// <summary>
	/// реестр созданных объектов
	/// </summary>
	private static Widget[] registry;

	static Widget() {
		registryLock = new SpinLock();
		registry = new Widget[1024];
		for (var i = 0; i < registry.Length; i++) {
			registry[i] = null;
		}
	}

	/// <summary>
	/// получить экземпляр <see cref="Widget"/>
	/// </summary>
	/// <param name="host">контейнер</param>
	/// <param name="mode">режим поверхности</param>
	/// <param name="location">положение</param>
	/// <param name="size">размер</param>
	/// <returns>ссылка на новый объект <see cref="Widget"/></returns>
	internal static Widget Create(IHostContainer host, uint mode, Point location, Size size) {
		return Widget.CreateFull(host, mode, location, size, null, true, true, true);
	}
	/// <summary>
	/// получить экземпляр <see cref="Widget"/>
	/// </summary>
	/// <param name="host">контейнер</param>
	/// <param name="mode">режим поверхности</param>
	/// <param name="location">положение</param>
	/// <param name="size">размер</param>
	/// <param name="callback">обработчик</param>
	/// <returns>ссылка на новый объект <see cref="Widget"/></returns>
	internal static Widget CreateWithHandler(IHostContainer host, uint mode, Point location, Size size, WidgetCallback callback) {
		return Widget.CreateFull(host, mode, location, size, callback, true, true, true);
	}
	/// <summary>
	/// получить экземпляр <see cref="Widget"/>
	/// </summary>
	/// <param name="host">контейнер</param>
	/// <param name="mode">режим поверхности</param>
	/// <param name="location">положение</param>
	/// <param name="size">размер</param>
	/// <param name="callback">обработчик</param>
	/// <param name="enabled">доступен</param>
	/// <returns>ссылка на новый объект <see cref="Widget"/></returns>
	internal static Widget CreateWithVisibility(IHostContainer host, uint mode, Point location, Size size, WidgetCallback callback, bool enabled) {
		return Widget.CreateFull(host, mode, location, size, callback, enabled, true, true);
	}
	/// <summary>
	/// получить экземпляр <see cref="Widget"/>
	/// </summary>
	/// <param name="host">контейнер</param>
	/// <param name="mode">режим поверхности</param>
	/// <param name="location">положение</param>
	/// <param name="size">размер</param>
	/// <param name="callback">обработчик</param>
	/// <param name="enabled">доступен</param>
	/// <param name="visible">видимо</param>
	/// <returns>ссылка на новый объект <see cref="Widget"/></returns>
	internal static Widget CreateWithState(IHostContainer host, uint mode, Point location, Size size, WidgetCallback callback, bool enabled, bool visible) {
		return Widget.CreateFull(host, mode, location, size, callback, enabled, visible, true);
	}
	/// <summary>
	/// создать объект <see cref="Widget"/> и добавить его в контейнер
	/// </summary>
	/// <param name="host">контейнер</param>
	/// <param name="mode">режим поверхности</param>
	/// <param name="location">место в контейнере</param>
	/// <param name="size">размер объекта в контейнере</param>
	/// <param name="callback">обработчик изменений</param>
	/// <param name="enabled">доступность объекта</param>
	/// <param name="visible">видимость объекта в контейнере</param>
	/// <param name="handleClicks">обрабатывать ли нажатия через диспетчер</param>
	/// <returns>ссылка на <see cref="Widget"/></returns>
	internal static Widget CreateFull(IHostContainer host, uint mode, Point location, Size size, WidgetCallback callback, bool enabled, bool visible, bool handleClicks) {
		Widget widget = null;
		if (host == null) {
			throw new IndexFault();
		}
		widget = new Widget(host, mode, location, size, callback, enabled, visible, handleClicks);
		host.AddChild(widget);
		return widget;
	}

	/// <summary>
	/// обрабатывать ли нажатия через диспетчер
	/// </summary>
	private bool handlesClicks = true;
	/// <summary>
	/// диспетчер нажатий
	/// </summary>
	private ClickDispatcher clickDispatcher;
	/// <summary>
	/// флаг необходимости перерисовки
	/// </summary>
	private bool dirty;
	/// <summary>
	/// глубина подмены курсора
	/// </summary>
	private int cursorOverrideDepth;
	/// <summary>
	/// сохранённый курсор
	/// </summary>
	private Cursor savedCursor = Cursors.Default;
	/// <summary>
	/// текущий курсор
	/// </summary>
	private Cursor currentCursor = Cursors.Default;
	/// <summary>
	/// обработчик изменения состояния
	/// </summary>
	private WidgetCallback changeCallback;
	/// <summary>
	/// объект ещё создаётся
	/// </summary>
	private bool initializing = true;
	/// <summary>
	/// видимость
	/// </summary>
	private bool visible = true;
	/// <summary>
	/// размер объекта
	/// </summary>
	private Size size = default(Size);
	/// <summary>
	/// доступность
	/// </summary>
	private bool enabled = true;
	/// <summary>
	/// исходные картинки ячеек
	/// </summary>
	private PixelBuffer[] cells = new PixelBuffer[16];
	/// <summary>
	/// картинки ячеек в текущем масштабе
	/// </summary>
	private PixelBuffer[] scaledCells = new PixelBuffer[16];
	/// <summary>
	/// запасные буферы для масштабирования
	/// </summary>
	private PixelBuffer[] spareCells = new PixelBuffer[16];
	/// <summary>
	/// поверхность рисования
	/// </summary>
	private Surface surface;
	/// <summary>
	/// режим поверхности
	/// </summary>
	private uint surfaceMode;
	/// <summary>
	/// контейнер
	/// </summary>
	private Control owner;
	/// <summary>
	/// положение объекта
	/// </summary>
	private Point location = default(Point);
	/// <summary>
	/// глубина отложенного обновления
	/// </summary>
	private int suspendDepth;
	/// <summary>
	/// смещения столбцов
	/// </summary>
	private int columnX0;
	private int columnX1;
	private int columnX2;
	private int columnX3;
	/// <summary>
	/// смещения строк
	/// </summary>
	private int rowY0;
	private int rowY1;
	private int rowY2;
	private int rowY3;
	/// <summary>
	/// выбранная ячейка
	/// </summary>
	private int selectedIndex;

	/// <summary>
	/// приватный конструктор для инициализации экземпляра
	/// </summary>
	private Widget(IHostContainer host, uint mode, Point location, Size size, WidgetCallback callback, bool enabled, bool visible, bool handleClicks) {
		// Updates are held back while the setters run, so repeated MarkDirty calls do not notify
		// the owner. Because initializing is still true, EndUpdate does not build the surface here
		// either.
		this.BeginUpdate();
		this.changeCallback = callback;
		// The host must be a Control, or this cast throws. MarkDirty and EndUpdate also cast owner
		// to ControlHost.
		this.owner = (Control)host;
		this.surfaceMode = mode;
		this.handlesClicks = handleClicks;
		// A starting size of 1x1 ensures SetSize sees a difference and applies the requested size,
		// since SetWidth and SetHeight reject values below 1.
		this.size = new Size(1, 1);
		this.SetLocation(location);
		this.SetSize(size);
		this.SetEnabled(enabled);
		this.SetVisible(visible);
		this.EndUpdate();
		Register(this);
		this.initializing = false;
	}

	/// <summary>
	/// запись в реестр <see cref="Widget"/>
	/// </summary>
	/// <param name="widget">регистрируемый объект</param>
	private static void Register(Widget widget) {
		int token = 0;
		Widget[] previous = null;
		if (widget == null) {
			throw new IndexFault();
		}
		try {
			do {
				// Repeats until the lock hands back a non-zero token. The later release calls only
				// run when token is non-zero.
				registryLock.due(ref token);
			} while (token == 0);
			for (var i = 0; i < registry.Length; i++) {
				// Registering the same object twice throws LimitFault. The catch below swallows it
				// after releasing the lock, so a duplicate is silently ignored.
				if (registry[i] == widget) {
					throw new LimitFault();
				}
			}
			for (var i = 0; i < registry.Length; i++) {
				if (registry[i] == null) {
					registry[i] = widget;
					registryLock.duf(token);
					return;
				}
			}
			previous = registry;
			// When the registry is full it grows by 1024 slots, and the new object takes the first
			// new slot. For example, a full registry of 1024 grows to 2048, with the new object at
			// index 1024.
			registry = new Widget[previous.Length + 1024];
			for (var i = 0; i < previous.Length; i++) {
				registry[i] = previous[i];
				previous[i] = null;
			}
			registry[previous.Length] = widget;
			for (var i = (previous.Length + 1); i < registry.Length; i++) {
				registry[i] = null;
			}
			previous = null;
			registryLock.duf(token);
		} catch (System.Exception) {
			if (token != 0) {
				registryLock.duf(token);
			}
		}
	}

	/// <summary>
	/// положение объекта
	/// </summary>
	public Point GetLocation() {
		return this.location;
	}
	/// <summary>
	/// взять картинку ячейки
	/// </summary>
	/// <param name="index">номер ячейки</param>
	/// <returns>копия картинки или null</returns>
	internal PixelBuffer GetCell(uint index) {
		if (index >= this.cells.Length) {
			throw new IndexFault();
		}
		if (this.cells[index] == null) {
			return null;
		}
		return this.cells[index].o1(13u);
	}
	/// <summary>
	/// размер объекта
	/// </summary>
	public Size GetSize() {
		return this.size;
	}
	/// <summary>
	/// номер выбранной ячейки
	/// </summary>
	internal int GetSelectedIndex() {
		return this.selectedIndex;
	}
	/// <summary>
	/// оповещение об изменении выбора
	/// </summary>
	private void NotifyChanged() {
		// The dispatcher is created lazily on first use. Without it, neither changeCallback nor
		// ChangeNotifier is called.
		if (handlesClicks && GetOwnerControl() != null && clickDispatcher == null) {
			clickDispatcher = ClickDispatcher.M((IHostContainer)owner);
		}
		if (clickDispatcher != null) {
			clickDispatcher.J3();
			if (changeCallback != null) {
				changeCallback(this);
			}
			ChangeNotifier.C((IHostContainer)owner);
		}
	}
	/// <summary>
	/// переключить подсветку выбранной ячейки
	/// </summary>
	private void HighlightSelection() {
		bool changed = false;
		if (selectedIndex < 0 || selectedIndex > 15) {
			throw new LimitFault();
		}
		int[] columns = { columnX0, columnX1, columnX2, columnX3 };
		int[] rows = { rowY0, rowY1, rowY2, rowY3 };
		// Toggles the highlight rather than setting it, so calling this twice on the same cell
		// restores the plain picture. That is why SetSelectedIndex calls it once for the old cell
		// and once for the new one. The cell rectangle is taken from the first scaled picture,
		// since every scaled cell has that same size.
		if (!surface.c3(columns[selectedIndex % 4], rows[selectedIndex / 4], scaledCells[0].acl(), scaledCells[0].acm(), 2, ref changed)) {
			throw new LimitFault();
		}
	}
	/// <summary>
	/// выбрать ячейку
	/// </summary>
	/// <param name="index">номер ячейки</param>
	internal void SetSelectedIndex(int index) {
		if (index != selectedIndex) {
			// Removes the highlight from the previous cell before the index changes. It is skipped
			// when the old index is outside 0..15, so a cell that was never highlighted is not
			// toggled on by mistake.
			if (scaledCells[0] != null && selectedIndex >= 0 && selectedIndex <= 15) {
				HighlightSelection();
			}
			// The new index is stored before being checked. An index outside 0..15 then makes
			// HighlightSelection throw LimitFault with the value already saved.
			selectedIndex = index;
			if (scaledCells[0] != null) {
				HighlightSelection();
				MarkDirty(false);
			}
			NotifyChanged();
		}
	}
	/// <summary>
	/// установить положение
	/// </summary>
	public void SetLocation(Point point) {
		location = point;
		MarkDirty(true);
	}
	/// <summary>
	/// установить размер
	/// </summary>
	public void SetSize(Size value) {
		if (value.Width != GetWidth() || value.Height != GetHeight()) {
			BeginUpdate();
			SetWidth(value.Width);
			SetHeight(value.Height);
			EndUpdate();
		}
	}
	/// <summary>
	/// установить ширину
	/// </summary>
	public void SetWidth(int width) {
		if (width < 1) {
			throw new IndexFault();
		}
		if (width != size.Width) {
			BeginUpdate();
			size = new Size(width, size.Height);
			dirty = true;
			EndUpdate();
			MarkDirty(true);
		}
	}
	/// <summary>
	/// установить высоту
	/// </summary>
	public void SetHeight(int height) {
		if (height < 1) {
			throw new IndexFault();
		}
		if (height != size.Height) {
			BeginUpdate();
			size = new Size(size.Width, height);
			dirty = true;
			EndUpdate();
			MarkDirty(true);
		}
	}
	/// <summary>
	/// контейнер объекта
	/// </summary>
	public Control GetOwnerControl() {
		return owner;
	}
	/// <summary>
	/// отметить необходимость перерисовки и сообщить контейнеру
	/// </summary>
	private void MarkDirty(bool moved) {
		dirty = true;
		// Notification is deferred while updates are suspended, the object or owner is hidden, or
		// construction is still running. The dirty flag records the pending work for EndUpdate.
		if (suspendDepth == 0 && visible && IsOwnerVisible() && !initializing) {
			(owner as ControlHost).L1(this, moved);
		}
	}
	/// <summary>
	/// отмасштабировать картинку ячейки
	/// </summary>
	private void ScaleCell(int index, int width, int height) {
		// Reuses a spare buffer when there is one. This is the counterpart of ReleaseCell and the
		// shared-source branch of RebuildSurface.
		if (spareCells[index] != null) {
			scaledCells[index] = spareCells[index];
			spareCells[index] = null;
			if (!cells[index].E1(13u, (object)scaledCells[index] as Surface, width, height)) {
				throw new LimitFault();
			}
		} else {
			scaledCells[index] = cells[index].r1(13u, width, height);
			if (scaledCells[index] == null) {
				throw new LimitFault();
			}
		}
	}
	/// <summary>
	/// освободить картинку ячейки
	/// </summary>
	private void ReleaseCell(int index) {
		// A scaled cell that is the source itself must not be kept as a spare, because the source
		// is disposed just below.
		if ((object)scaledCells[index] == (object)cells[index]) {
			scaledCells[index] = null;
		} else {
			// A separate scaled buffer survives the source's disposal and becomes a spare for the
			// next ScaleCell on this index.
			spareCells[index] = scaledCells[index];
			scaledCells[index] = null;
		}
		cells[index].Dispose();
		cells[index] = null;
	}
	/// <summary>
	/// передать картинки ячеек поверхности
	/// </summary>
	private void PushCellsToSurface(bool full) {
		surface.U2(scaledCells[0], scaledCells[1], scaledCells[2], scaledCells[3], scaledCells[4], scaledCells[5], scaledCells[6], scaledCells[7], scaledCells[8], scaledCells[9], scaledCells[10], scaledCells[11], scaledCells[12], scaledCells[13], scaledCells[14], scaledCells[15], full, surfaceMode);
	}
	/// <summary>
	/// перестроить поверхность под текущий размер
	/// </summary>
	private void RebuildSurface() {
		int scaledWidth = 0;
		int scaledHeight = 0;
		if (surface == null) {
			surface = Surface.agx(9u, GetWidth(), GetHeight(), surfaceMode);
			return;
		}
		if (surface.acl() == GetWidth() && surface.acm() == GetHeight()) {
			return;
		}
		surface.N1(9u, GetWidth(), GetHeight(), surfaceMode);
		if (cells[0] == null) {
			MarkDirty(false);
			return;
		}
		// Recomputes the scaled cell size and the four column and row offsets for the new surface
		// size. These offsets are what SelectCellAt and HighlightSelection use to locate cells.
		if (!cells[0].r3(surface.acl(), surface.acm(), ref scaledWidth, ref scaledHeight, ref columnX0, ref columnX1, ref columnX2, ref columnX3, ref rowY0, ref rowY1, ref rowY2, ref rowY3, false)) {
			throw new LimitFault();
		}
		// Scaled cells may be the source pictures themselves, shared by reference. In that case
		// new buffers must be made, because the sources must not be overwritten.
		if ((object)scaledCells[0] == (object)cells[0]) {
			if (cells[0].acl() != scaledWidth || cells[0].acm() != scaledHeight) {
				for (var i = 0; i < cells.Length; i++) {
					ScaleCell(i, scaledWidth, scaledHeight);
				}
			}
		} else if (scaledWidth != scaledCells[0].acl() || scaledHeight != scaledCells[0].acm()) {
			// The new scaled size matches the source size again. The scaled buffers are kept in
			// spareCells and the sources are shared, so a later resize can reuse those buffers
			// instead of allocating.
			if (cells[0].acl() == scaledWidth && cells[0].acm() == scaledHeight) {
				for (var i = 0; i < cells.Length; i++) {
					spareCells[i] = scaledCells[i];
					scaledCells[i] = cells[i];
				}
			} else {
				for (var i = 0; i < cells.Length; i++) {
					// Rescales into the existing scaled buffers in place.
					if (!cells[i].E1(13u, (object)scaledCells[i] as Surface, scaledWidth, scaledHeight)) {
						throw new LimitFault();
					}
				}
			}
		}
		PushCellsToSurface(true);
		// A rebuilt surface has no highlight, so the selected cell is highlighted again.
		if (selectedIndex >= 0 && selectedIndex <= 15) {
			HighlightSelection();
		}
		MarkDirty(false);
	}
	/// <summary>
	/// ширина
	/// </summary>
	public int GetWidth() {
		return this.size.Width;
	}
	/// <summary>
	/// высота
	/// </summary>
	public int GetHeight() {
		return this.size.Height;
	}
	/// <summary>
	/// видим ли объект
	/// </summary>
	public bool IsVisible() {
		return visible;
	}
	/// <summary>
	/// показать
	/// </summary>
	public void Show() {
		if (!visible) {
			visible = true;
			MarkDirty(false);
		}
	}
	/// <summary>
	/// скрыть
	/// </summary>
	public void Hide() {
		if (visible) {
			MarkDirty(false);
			visible = false;
		}
	}
	/// <summary>
	/// переключить видимость
	/// </summary>
	public void ToggleVisible() {
		if (!visible) {
			Show();
			return;
		}
		Hide();
	}
	/// <summary>
	/// управление видимостью
	/// </summary>
	public void SetVisible(bool value) {
		if (value) {
			Show();
			return;
		}
		Hide();
	}
	/// <summary>
	/// активен ли контейнер
	/// </summary>
	public bool IsOwnerActive() {
		return (owner as IHostContainer).IsOwnerActive();
	}
	/// <summary>
	/// виден ли контейнер
	/// </summary>
	public bool IsOwnerVisible() {
		return (owner as IHostContainer).IsOwnerVisible();
	}
	/// <summary>
	/// доступен ли объект
	/// </summary>
	public bool IsEnabled() {
		return enabled;
	}
	/// <summary>
	/// сделать доступным
	/// </summary>
	public void Enable() {
		if (!enabled) {
			enabled = true;
			MarkDirty(false);
		}
	}
	/// <summary>
	/// сделать недоступным
	/// </summary>
	public void Disable() {
		if (enabled) {
			enabled = false;
			MarkDirty(false);
		}
	}
	/// <summary>
	/// переключить доступность
	/// </summary>
	public void ToggleEnabled() {
		if (!enabled) {
			Enable();
			return;
		}
		Disable();
	}
	/// <summary>
	/// управление доступностью
	/// </summary>
	public void SetEnabled(bool value) {
		if (value) {
			Enable();
			return;
		}
		Disable();
	}
	/// <summary>
	/// попадание точки в область объекта в контейнере
	/// </summary>
	internal bool ContainsPoint(Point point) {
		Rectangle bounds = new Rectangle(location.X, location.Y, size.Width, size.Height);
		if (!bounds.Contains(point)) {
			return false;
		}
		if (IsVisible() && IsOwnerVisible()) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// выбрать ячейку по точке внутри объекта
	/// </summary>
	private void SelectCellAt(int x, int y) {
		int column;
		int row;
		int[] columns = { columnX0, columnX1, columnX2, columnX3 };
		int[] rows = { rowY0, rowY1, rowY2, rowY3 };
		if (x < 0 || x >= GetWidth()) {
			throw new IndexFault();
		}
		if (y < 0 || y >= GetHeight()) {
			throw new IndexFault();
		}
		if (scaledCells[0] == null) {
			return;
		}
		column = 3;
		// Scans from the rightmost column down to the first offset not greater than x. If x lies
		// left of every column, column ends at -1 and nothing is selected. For example, with
		// column offsets 2, 30, 58, 86 and x = 40, the result is column 1.
		while (column >= 0 && x < columns[column]) {
			column--;
		}
		if (column < 0) {
			return;
		}
		row = 3;
		while (row >= 0 && y < rows[row]) {
			row--;
		}
		if (row < 0) {
			return;
		}
		// Points in the gap between a cell's right or bottom edge and the next offset select
		// nothing.
		if (x < columns[column] + scaledCells[0].acl() && y < rows[row] + scaledCells[0].acm()) {
			// Cells are numbered row by row: row 2, column 1 gives index 9.
			SetSelectedIndex(row * 4 + column);
		}
	}
	/// <summary>
	/// нажатие мыши
	/// </summary>
	public bool HandleMouseDown(Point point) {
		int x = 0;
		int y = 0;
		bool handled = false;
		Rectangle bounds = new Rectangle(location.X, location.Y, size.Width, size.Height);
		if (bounds.Contains(point)) {
			if (IsVisible() && IsOwnerVisible()) {
				if (IsEnabled() && IsOwnerActive()) {
					// Clicks are ignored while a cursor override is active, but a hit inside the
					// bounds still reports true.
					if (cursorOverrideDepth == 0) {
						if (handlesClicks && GetOwnerControl() != null && clickDispatcher == null) {
							clickDispatcher = ClickDispatcher.M((IHostContainer)owner);
						}
						if (handlesClicks) {
							ClickDispatcher.L(owner, ref handled);
						}
						// Converts to coordinates relative to the widget, which SelectCellAt
						// requires to lie within 0..width-1 and 0..height-1.
						x = point.X - GetLocation().X;
						y = point.Y - GetLocation().Y;
						SelectCellAt(x, y);
					}
				}
				return true;
			}
			return false;
		}
		return false;
	}
	/// <summary>
	/// движение мыши
	/// </summary>
	public bool HandleMouseMove(Point point) {
		int x = 0;
		int y = 0;
		Rectangle bounds = new Rectangle(location.X, location.Y, size.Width, size.Height);
		if (bounds.Contains(point)) {
			if (IsVisible() && IsOwnerVisible()) {
				if (IsEnabled() && IsOwnerActive()) {
					if (cursorOverrideDepth == 0) {
						x = point.X - GetLocation().X;
						y = point.Y - GetLocation().Y;
						// Moving the mouse over a cell selects it too, just as a click does.
						SelectCellAt(x, y);
					}
				}
				return true;
			}
			return false;
		}
		return false;
	}
	/// <summary>
	/// отрисовка
	/// </summary>
	public void Paint(Graphics graph, Rectangle area) {
		if (suspendDepth == 0 && IsVisible() && IsOwnerVisible() && area.IntersectsWith(new Rectangle(new Point(location.X, location.Y), size))) {
			Render(graph, area);
		}
	}
	/// <summary>
	/// вывод поверхности
	/// </summary>
	private void Render(Graphics graph, Rectangle area) {
		if (suspendDepth == 0 && IsVisible() && IsOwnerVisible()) {
			dirty = false;
			if (surface == null) {
				RebuildSurface();
			}
			if (graph != null) {
				surface.x4(graph, GetLocation().X, GetLocation().Y);
			}
		}
	}
	/// <summary>
	/// установить картинки ячеек (копированием)
	/// </summary>
	internal void SetCells(PixelBuffer[] source) {
		PixelBuffer[] copies = null;
		bool invalid = false;
		bool same = true;
		if (source != null) {
			if (source.Length != cells.Length) {
				throw new IndexFault();
			}
			invalid = false;
			for (var i = 0; i < cells.Length; i++) {
				if (source[i] == null) {
					invalid = true;
					break;
				}
				if (i > 0) {
					if (source[0].acl() != source[i].acl() || source[0].acm() != source[i].acm()) {
						invalid = true;
						break;
					}
				}
			}
		} else {
			invalid = true;
		}
		if (invalid) {
			if (cells[0] != null) {
				ReplaceCells(null);
			}
			return;
		}
		// Identical pictures cause an early return, so no copies are made and the surface is not
		// touched.
		if (cells[0] != null) {
			same = true;
			for (var i = 0; i < cells.Length; i++) {
				if (!cells[i].adr(source[i])) {
					same = false;
					break;
				}
			}
			if (same) {
				return;
			}
		}
		copies = new PixelBuffer[cells.Length];
		for (var i = 0; i < cells.Length; i++) {
			// If any copy fails, the copies made so far are disposed and null is passed on. That
			// clears the cells instead of leaving a partial set.
			copies[i] = source[i].o1(13u);
			if (copies[i] == null) {
				for (var j = 0; j < i; j++) {
					copies[j].Dispose();
					copies[j] = null;
				}
				copies = null;
				break;
			}
		}
		ReplaceCells(copies);
	}
	/// <summary>
	/// заменить картинки ячеек (переданные буферы переходят объекту)
	/// </summary>
	internal void ReplaceCells(PixelBuffer[] source) {
		int scaledWidth = 0;
		int scaledHeight = 0;
		bool hadCells = false;
		bool invalid = false;
		bool allSame = true;
		bool keepLayout = false;
		// Ownership of every buffer in source passes to this object. Invalid sets and pictures
		// equal to current ones are disposed here, and accepted ones are moved into cells with
		// their slot set to null.
		if (source != null) {
			if (source.Length != cells.Length) {
				throw new IndexFault();
			}
			invalid = false;
			for (var i = 0; i < cells.Length; i++) {
				if (source[i] == null) {
					invalid = true;
					break;
				}
				if (i > 0) {
					if (source[0].acl() != source[i].acl() || source[0].acm() != source[i].acm()) {
						invalid = true;
						break;
					}
				}
			}
			// An invalid set is any null entry or any picture whose size differs from the first.
			if (invalid) {
				for (var i = 0; i < cells.Length; i++) {
					if (source[i] != null) {
						source[i].Dispose();
						source[i] = null;
					}
				}
			}
		} else {
			invalid = true;
		}
		if (surface == null) {
			RebuildSurface();
		}
		if (cells[0] != null) {
			hadCells = true;
			if (!invalid) {
				allSame = true;
				// Cells whose picture is unchanged keep their current buffers, and the incoming
				// duplicate is disposed. Only cells with a non-null source entry get replaced
				// later.
				for (var i = 0; i < cells.Length; i++) {
					if (!cells[i].adr(source[i])) {
						allSame = false;
					} else {
						source[i].Dispose();
						source[i] = null;
						keepLayout = true;
					}
				}
				if (allSame) {
					return;
				}
			}
			if (!keepLayout) {
				// Pictures of the same size keep the current scaled size and offsets, so no layout
				// is recomputed.
				if (!invalid && cells[0].acl() == source[0].acl() && cells[0].acm() == source[0].acm()) {
					keepLayout = true;
					scaledWidth = scaledCells[0].acl();
					scaledHeight = scaledCells[0].acm();
				}
				for (var i = 0; i < cells.Length; i++) {
					ReleaseCell(i);
				}
			} else {
				scaledWidth = scaledCells[0].acl();
				scaledHeight = scaledCells[0].acm();
				for (var i = 0; i < cells.Length; i++) {
					if (source[i] != null) {
						ReleaseCell(i);
					}
				}
			}
		} else {
			// With no pictures held, an empty or invalid set leaves the surface untouched.
			if (invalid) {
				return;
			}
			hadCells = false;
		}
		if (!invalid) {
			if (!keepLayout && !source[0].r3(surface.acl(), surface.acm(), ref scaledWidth, ref scaledHeight, ref columnX0, ref columnX1, ref columnX2, ref columnX3, ref rowY0, ref rowY1, ref rowY2, ref rowY3, false)) {
				throw new LimitFault();
			}
			for (var i = 0; i < cells.Length; i++) {
				if (source[i] != null) {
					cells[i] = source[i];
					source[i] = null;
					if (cells[i].acl() == scaledWidth && cells[i].acm() == scaledHeight) {
						scaledCells[i] = cells[i];
					} else {
						ScaleCell(i, scaledWidth, scaledHeight);
					}
				}
			}
			// The surface is fully redrawn only when earlier pictures existed and the layout
			// changed.
			PushCellsToSurface(hadCells && !keepLayout);
			if (selectedIndex >= 0 && selectedIndex <= 15) {
				HighlightSelection();
			}
			MarkDirty(false);
			return;
		}
		// An empty or invalid set clears the surface to its current size.
		surface.adn(GetWidth(), GetHeight(), true, surfaceMode);
		MarkDirty(false);
	}
	/// <summary>
	/// проверка присутствия картинок
	/// </summary>
	internal bool HasCells() {
		if (cells[0] != null) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// начать отложенное обновление
	/// </summary>
	public void BeginUpdate() {
		suspendDepth++;
	}
	/// <summary>
	/// закончить отложенное обновление
	/// </summary>
	public void EndUpdate() {
		// Calls must pair with BeginUpdate, and an extra EndUpdate throws LimitFault. Only the
		// outermost call applies pending work: it rebuilds the surface when the size differs,
		// otherwise it notifies the owner.
		suspendDepth--;
		if (suspendDepth < 0) {
			throw new LimitFault();
		}
		if (suspendDepth == 0 && dirty && !initializing) {
			if (surface == null || surface.acl() != GetWidth() || surface.acm() != GetHeight()) {
				RebuildSurface();
				return;
			}
			if (visible && IsOwnerVisible()) {
				(owner as ControlHost).L1(this, false);
			}
		}
	}
	/// <summary>
	/// вложенные объекты не поддерживаются
	/// </summary>
	public void AddChild(IHostContainer child) {
		throw new LimitFault();
	}
	public void SetBackColor(Color color) {
	}
	public int GetSuspendDepth() {
		return suspendDepth;
	}
	public bool IsAtOrigin() {
		Point point = GetLocation();
		if (point.X == 0) {
			if (GetLocation().Y == 0) {
				return true;
			}
		}
		return false;
	}
	public bool IsOrigin() {
		Point point = GetLocation();
		if (point.X == 0) {
			if (GetLocation().Y == 0) {
				return true;
			}
		}
		return false;
	}
	public void PushCursorOverride() {
		cursorOverrideDepth++;
		// Only the first nested override saves the cursor and blanks it. Each push must be matched
		// by PopCursorOverride.
		if (cursorOverrideDepth == 1) {
			savedCursor = currentCursor;
			currentCursor = ProgramHost.BlankCursor;
		}
	}
	public void PopCursorOverride() {
		cursorOverrideDepth--;
		if (cursorOverrideDepth < 0) {
			throw new LimitFault();
		}
		if (cursorOverrideDepth == 0) {
			currentCursor = savedCursor;
		}
	}
	public Cursor GetCursor() {
		// During an override the saved cursor is returned instead of the blank one.
		if (currentCursor == ProgramHost.BlankCursor) {
			return savedCursor;
		}
		return currentCursor;
	}
	public void SetCursor(Cursor cursor) {
		if (cursor == (Cursor)null) {
			throw new IndexFault();
		}
		if (cursor == ProgramHost.BlankCursor) {
			throw new IndexFault();
		}
		// During an override the new cursor is stored as the saved one, so it takes effect when
		// the override ends.
		if (currentCursor == ProgramHost.BlankCursor) {
			savedCursor = cursor;
			return;
		}
		currentCursor = cursor;
	}
	public int GetCursorOverrideDepth() {
		return cursorOverrideDepth;
	}
}
