/// <summary>
/// Shows a horizontal strip of equal-size image tiles on a black panel, and scrolls them by moving
/// each tile's location rather than by using scrollbars. The constructor checks its arguments and
/// creates one tile per label. Tiles reach the tiles array through SetParent, which also matches
/// their layout-suspend count to the panel's, and the panel draws them itself in OnPaint.
/// SelectTile moves the chosen tile into view, and RealignTiles places the tiles again after a
/// resize. Select and Deselect form a counted layout-suspension bracket that reaches all children;
/// BringToFront and SendToBack keep a similar counter for a temporary cursor. Each constructed
/// panel is also added to a static array guarded by a spin lock.
/// </summary>
internal sealed class CarouselPanel : System.Windows.Forms.Panel, IPointerHandler, IVisualElement {
	/// <summary>
	/// The constructor checks item sizes against the literal 200 rather than these constants, so
	/// changing these values alone does not change that check.
	/// </summary>
	internal const int MinWidth=200;
	internal const int MinHeight=200;
	/// <summary>
	/// Horizontal spacing in pixels before the first tile and between neighbouring tiles, and the
	/// tolerance used when deciding whether to realign or pad.
	/// </summary>
	internal const int ItemGap=10;
	/// <summary>
	/// Size of every tile. Height must equal the panel height exactly, and width is the smallest
	/// panel width allowed.
	/// </summary>
	private System.Drawing.Size itemSize;
	/// <summary>
	/// Guards the instances array while Register scans and grows it.
	/// </summary>
	private static SpinLock registryLock=null;
	/// <summary>
	/// Static registry of constructed panels. Empty slots are null, and the array grows by 1024
	/// slots when full.
	/// </summary>
	private static CarouselPanel[] instances=null;
	static CarouselPanel() {
		registryLock=null;
		instances=null;
		registryLock=new SpinLock();
		instances=new CarouselPanel[1024];
		for(int index=0;index<instances.Length;index++) {
			instances[index]=null;
		}
	}
	/// <summary>
	/// Shortest overload: enabled and visible, border width 1 in Silver, and no hover text.
	/// </summary>
	internal static CarouselPanel Create(
		IVisualElement parent,
		System.Drawing.Size itemSize,
		CarouselPanel.ItemClickHandler clickHandler,
		int itemCount,
		System.Drawing.Point location,
		int width,
		string[] labels
		) {
		return Create(
			parent,
			itemSize,
			clickHandler,
			itemCount,
			location,
			width,
			labels,
			true,
			true,
			false,
			1,
			System.Drawing.Color.Silver,
			false,
			string.Empty
			);
	}
	/// <summary>
	/// Same defaults as the shortest overload, with the caller's enabled state.
	/// </summary>
	internal static CarouselPanel Create(
		IVisualElement parent,
		System.Drawing.Size itemSize,
		CarouselPanel.ItemClickHandler clickHandler,
		int itemCount,
		System.Drawing.Point location,
		int width,
		string[] labels,
		bool enabled
		) {
		return Create(
			parent,
			itemSize,
			clickHandler,
			itemCount,
			location,
			width,
			labels,
			enabled,
			true,
			false,
			1,
			System.Drawing.Color.Silver,
			false,
			string.Empty
			);
	}
	/// <summary>
	/// Same defaults as the shortest overload, with the caller's enabled and visible states.
	/// </summary>
	internal static CarouselPanel Create(
		IVisualElement parent,
		System.Drawing.Size itemSize,
		CarouselPanel.ItemClickHandler clickHandler,
		int itemCount,
		System.Drawing.Point location,
		int width,
		string[] labels,
		bool enabled,
		bool visible
		) {
		return Create(
			parent,
			itemSize,
			clickHandler,
			itemCount,
			location,
			width,
			labels,
			enabled,
			visible,
			false,
			1,
			System.Drawing.Color.Silver,
			false,
			string.Empty
			);
	}
	internal static CarouselPanel Create(
		IVisualElement parent,
		System.Drawing.Size itemSize,
		CarouselPanel.ItemClickHandler clickHandler,
		int itemCount,
		System.Drawing.Point location,
		int width,
		string[] labels,
		bool enabled,
		bool visible,
		bool option
		) {
		return Create(
			parent,
			itemSize,
			clickHandler,
			itemCount,
			location,
			width,
			labels,
			enabled,
			visible,
			false,
			1,
			System.Drawing.Color.Silver,
			false,
			string.Empty
			);
	}
	/// <summary>
	/// Forwards border settings and the option flag, and turns hover text off with an empty title.
	/// </summary>
	internal static CarouselPanel Create(
		IVisualElement parent,
		System.Drawing.Size itemSize,
		CarouselPanel.ItemClickHandler clickHandler,
		int itemCount,
		System.Drawing.Point location,
		int width,
		string[] labels,
		bool enabled,
		bool visible,
		bool option,
		int borderWidth,
		System.Drawing.Color borderColor
		) {
		return Create(
			parent,
			itemSize,
			clickHandler,
			itemCount,
			location,
			width,
			labels,
			enabled,
			visible,
			option,
			borderWidth,
			borderColor,
			false,
			string.Empty
			);
	}
	/// <summary>
	/// The only overload that does the work. It builds the panel and then hands it to the parent's
	/// SetParent, so the parent's child list and suspend count take the panel in.
	/// </summary>
	internal static CarouselPanel Create(
		IVisualElement parent,
		System.Drawing.Size itemSize,
		CarouselPanel.ItemClickHandler clickHandler,
		int itemCount,
		System.Drawing.Point location,
		int width,
		string[] labels,
		bool enabled,
		bool visible,
		bool option,
		int borderWidth,
		System.Drawing.Color borderColor,
		bool showHoverText,
		string hoverTitle
		) {
		CarouselPanel panel=null;
		// Checked before construction, so no panel is registered when the parent is missing.
		if(parent==null) {
			throw new NullArgumentFault();
		}
		panel=new CarouselPanel(
			itemSize,
			clickHandler,
			itemCount,
			location,
			width,
			labels,
			enabled,
			visible,
			option,
			borderWidth,
			borderColor,
			showHoverText,
			hoverTitle
			);
		parent.SetParent(panel);
		return panel;
	}
	private bool showHoverText=false;
	private string hoverTitle=string.Empty;
	private int tileBorderWidth=1;
	private System.Drawing.Color tileBorderColor=System.Drawing.Color.Silver;
	/// <summary>
	/// Tile (or the panel itself) found under the pointer by the last click or double-click.
	/// OnDoubleClick uses it to pick the stricter IsPointHit test for that tile.
	/// </summary>
	private IVisualElement lastHitElement=null;
	private System.Windows.Forms.Cursor savedCursor=
		System.Windows.Forms.Cursors.Default;
	private System.Windows.Forms.Cursor currentCursor=
		System.Windows.Forms.Cursors.Default;
	/// <summary>
	/// Nesting depth of BringToFront calls. The busy cursor stays while this is above zero.
	/// </summary>
	private int busyDepth=0;
	/// <summary>
	/// Index of the selected tile, or -1 before any selection.
	/// </summary>
	private int selectedIndex=-1;
	/// <summary>
	/// Total strip width at construction: one ItemGap, then item width plus gap per tile. For 3
	/// tiles of width 200 this is 10 + 3 × 210 = 640.
	/// </summary>
	private int contentWidth=0;
	private string[] labels=null;
	private CarouselPanel.ItemClickHandler itemClickHandler=null;
	/// <summary>
	/// Filled only through SetParent, in the order tiles are attached, so a tile's position here is
	/// the index passed to the click handler.
	/// </summary>
	private ImageView[] tiles=null;
	/// <summary>
	/// Every attached child. Select, Deselect, BringToFront and SendToBack are forwarded to each
	/// one.
	/// </summary>
	private IVisualElement[] children=null;
	private bool visibleFlag=true;
	private bool enabledFlag=true;
	private bool optionFlag=false;
	/// <summary>
	/// Layout-suspension depth. Painting and invalidation are skipped while it is above zero.
	/// </summary>
	private int suspendCount=0;
	private int itemCount=0;
	/// <summary>
	/// Stays true until the constructor ends, so the size changes made during construction do not
	/// call RealignTiles before any tile exists.
	/// </summary>
	private bool initializing=true;
	private PixelSurface backgroundSurface=null;
	/// <summary>
	/// Coordinates of -1 mark that no press is recorded. OnMouseUp restores this value, and OnClick
	/// and OnDoubleClick throw when they need a press and find these coordinates.
	/// </summary>
	private System.Windows.Forms.MouseEventArgs lastMouseDown=
		new System.Windows.Forms.MouseEventArgs(
			(System.Windows.Forms.MouseButtons)1048576,
			1,
			-1,
			-1,
			0
			);
	/// <summary>
	/// Every rejected argument throws NullArgumentFault, including counts and sizes that are out of
	/// range, not only null values.
	/// </summary>
	private CarouselPanel(
		System.Drawing.Size size,
		CarouselPanel.ItemClickHandler clickHandler,
		int count,
		System.Drawing.Point location,
		int width,
		string[] itemLabels,
		bool enabled,
		bool visible,
		bool option,
		int borderWidth,
		System.Drawing.Color borderColor,
		bool showHover,
		string title
		) {
		int position=0;
		// At least one tile is required, so tiles[0] and tiles[tiles.Length-1] are valid later.
		if(count<1) {
			throw new NullArgumentFault();
		}
		if(size.Width<200) {
			throw new NullArgumentFault();
		}
		if(size.Height<200) {
			throw new NullArgumentFault();
		}
		// The panel must be at least one tile wide. SetBorderWidth and OnSizeChanged keep this
		// true after construction.
		if(width<size.Width) {
			throw new NullArgumentFault();
		}
		// Labels give one name per tile. Many index checks elsewhere use labels.Length as the tile
		// count.
		if(itemLabels==null || itemLabels.Length!=count) {
			throw new NullArgumentFault();
		}
		for(int labelIndex=0;labelIndex<itemLabels.Length;labelIndex++) {
			if(itemLabels[labelIndex]==null) {
				throw new NullArgumentFault();
			}
		}
		if(borderWidth<0) {
			throw new NullArgumentFault();
		}
		// The tile must be at least twice the border wide and high. For example, a border of 100
		// needs a tile of at least 200 × 200.
		if(size.Width<borderWidth<<1) {
			throw new NullArgumentFault();
		}
		if(size.Height<borderWidth<<1) {
			throw new NullArgumentFault();
		}
		// Suspends layout for the whole setup. While children is still null this only raises the
		// panel's own count to 1, and tiles attached below are brought up to that count by
		// SetParent.
		this.Select();
		showHoverText=showHover;
		hoverTitle=title;
		tileBorderWidth=borderWidth;
		tileBorderColor=borderColor;
		labels=itemLabels;
		itemClickHandler=clickHandler;
		itemCount=count;
		itemSize=size;
		base.SetStyle(
			(System.Windows.Forms.ControlStyles)2,
			true
			);
		base.SetStyle(
			(System.Windows.Forms.ControlStyles)8192,
			true
			);
		((System.Windows.Forms.ScrollableControl)this).AutoScroll=false;
		this.BackColor=System.Drawing.Color.Black;
		backgroundSurface=TextDrawingHelper.ddk(System.Drawing.Color.Black);
		base.BorderStyle=(System.Windows.Forms.BorderStyle)0;
		this.SetLocation(location);
		// Height is the item height. SetSize checks width against the item width and height for
		// exact equality.
		this.SetSize(new System.Drawing.Size(width,size.Height));
		SetEnabled(enabled);
		SetSelected(visible);
		optionFlag=option;
		// The first tile starts one gap in from the left edge. Each later tile is placed item
		// width plus gap further right, so for width 200 the tiles land at 10, 220, 430.
		position=ItemGap;
		for(int tileIndex=0;tileIndex<itemCount;tileIndex++) {
			ImageView.D(
				this,
				0u,
				0u,
				new System.Drawing.Point(position,0),
				new System.Drawing.Size(itemSize.Width,itemSize.Height),
				new ImageView.TileClickHandler(this.OnTileClicked),
				null,
				true,
				true,
				string.Empty,
				tileBorderWidth,
				tileBorderColor
				);
			position+=itemSize.Width+ItemGap;
		}
		contentWidth=position;
		// Brings the count back to zero. The call is forwarded to each attached tile, which leaves
		// them at zero as well, and layout resumes.
		this.Deselect();
		Register(this);
		initializing=false;
	}
	/// <summary>
	/// Adds the panel to the first free slot, or grows the array by 1024 slots when none is free.
	/// </summary>
	private static void Register(CarouselPanel panel) {
		int token=0;
		CarouselPanel[] previous=null;
		if(panel==null) {
			throw new NullArgumentFault();
		}
		try {
			// Spins until TryAcquire sets a non-zero token, which is the value later passed to
			// Release.
			do {
				registryLock.TryAcquire(ref token);
			} while(token==0);
			// A panel already in the registry throws InvalidStateFault. That exception, like any
			// other here, is caught below.
			for(int checkIndex=0;checkIndex<instances.Length;checkIndex++) {
				if((object)instances[checkIndex]==(object)panel) {
					throw new InvalidStateFault();
				}
			}
			for(int freeIndex=0;freeIndex<instances.Length;freeIndex++) {
				if((object)instances[freeIndex]==null) {
					instances[freeIndex]=panel;
					registryLock.Release(token);
					return;
				}
			}
			// No free slot was found. Existing entries are copied into a larger array, the old
			// array is cleared, and the new panel takes the first added slot.
			previous=instances;
			instances=new CarouselPanel[previous.Length+1024];
			for(int copyIndex=0;copyIndex<previous.Length;copyIndex++) {
				instances[copyIndex]=previous[copyIndex];
				previous[copyIndex]=null;
			}
			instances[previous.Length]=panel;
			for(int clearIndex=previous.Length+1;clearIndex<instances.Length;clearIndex++) {
				instances[clearIndex]=null;
			}
			previous=null;
			registryLock.Release(token);
		} catch(System.Exception) {
			if(token!=0) {
				registryLock.Release(token);
			}
		}
	}
	/// <summary>
	/// Runs on each resize after construction. It picks the first matching case: the strip fits,
	/// there is empty space on the right, or the selected tile is clipped.
	/// </summary>
	private void RealignTiles() {
		int position=0;
		int overflow=0;
		int shiftIndex,alignIndex,resetIndex,afterIndex,beforeIndex,endIndex,leftIndex,rightIndex;
		// The panel is at least the content width minus 20. If the strip is scrolled left, it is
		// laid out again from the left. For content 640 and width 650 the overflow is 30, so the
		// first tile goes at 10; at width 625 it goes at 5.
		if(this.GetTabIndex()>=contentWidth-20) {
			overflow=this.GetTabIndex()-(contentWidth-20);
			if(tiles[0].GetLocation().X<0) {
				this.Select();
				if(overflow<10) {
					position=overflow;
				} else {
					position=10;
				}
				for(shiftIndex=0;shiftIndex<tiles.Length;shiftIndex++) {
					tiles[shiftIndex].SetLocation(new System.Drawing.Point(position,0));
					position+=itemSize.Width+ItemGap;
				}
				this.Deselect();
			}
		} else if(this.GetTabIndex()>=
			tiles[tiles.Length-1].GetLocation().X+tiles[tiles.Length-1].GetTabIndex()) {
			if((this.GetTabIndex()-(
				tiles[tiles.Length-1].GetLocation().X+tiles[tiles.Length-1].GetTabIndex()))
			<=ItemGap) {
				return;
			}
			this.Select();
			// Starting one gap past the right edge and stepping back by width plus gap places the
			// last tile at Width minus item width. For width 500 and item 200 the tiles land at
			// 300, 90, -120.
			position=base.Width+ItemGap;
			for(alignIndex=tiles.Length-1;alignIndex>=0;alignIndex--) {
				position-=itemSize.Width+ItemGap;
				tiles[alignIndex].SetLocation(new System.Drawing.Point(position,0));
			}
			this.Deselect();
		} else if(selectedIndex>=0) {
			if(tiles[selectedIndex].GetLocation().X<0 || tiles[selectedIndex].GetLocation().X+tiles[selectedIndex].GetTabIndex()>this.GetTabIndex()) {
				this.Select();
				if(tiles[selectedIndex].GetLocation().X<0) {
					if(selectedIndex==0) {
						position=0;
						for(resetIndex=0;resetIndex<tiles.Length;resetIndex++) {
							tiles[resetIndex].SetLocation(new System.Drawing.Point(position,0));
							position+=itemSize.Width+ItemGap;
						}
					} else {
						// The selected tile goes to the left edge with the following tiles to its
						// right. The preceding tiles are stacked leftward off-screen.
						position=0;
						for(afterIndex=selectedIndex;afterIndex<tiles.Length;afterIndex++) {
							tiles[afterIndex].SetLocation(new System.Drawing.Point(position,0));
							position+=itemSize.Width+ItemGap;
						}
						position=0;
						for(beforeIndex=selectedIndex-1;beforeIndex>=0;beforeIndex--) {
							position-=itemSize.Width+ItemGap;
							tiles[beforeIndex].SetLocation(new System.Drawing.Point(position,0));
						}
					}
				} else if(selectedIndex==tiles.Length-1) {
					position=base.Width+ItemGap;
					for(endIndex=tiles.Length-1;endIndex>=0;endIndex--) {
						position-=itemSize.Width+ItemGap;
						tiles[endIndex].SetLocation(new System.Drawing.Point(position,0));
					}
				} else {
					position=base.Width+ItemGap;
					for(leftIndex=selectedIndex;leftIndex>=0;leftIndex--) {
						position-=itemSize.Width+ItemGap;
						tiles[leftIndex].SetLocation(new System.Drawing.Point(position,0));
					}
					position=base.Width+ItemGap;
					for(rightIndex=selectedIndex+1;rightIndex<tiles.Length;rightIndex++) {
						tiles[rightIndex].SetLocation(new System.Drawing.Point(position,0));
						position+=itemSize.Width+ItemGap;
					}
				}
				this.Deselect();
			}
		}
	}
	internal int GetItemWidth() {
		return itemSize.Width;
	}
	internal int GetItemHeight() {
		return itemSize.Height;
	}
	/// <summary>
	/// Does nothing unless hover text is on. With a title "Pages" and selected label "Intro" the
	/// text becomes "Pages - Intro"; with no selection only the title is used.
	/// </summary>
	private void UpdateHoverText() {
		if(showHoverText) {
			if(selectedIndex>=0) {
				if(hoverTitle!=string.Empty) {
					HoverTracker.K(this,hoverTitle+" - "+labels[selectedIndex]);
				} else {
					HoverTracker.K(this,labels[selectedIndex]);
				}
			} else {
				HoverTracker.K(this,hoverTitle);
			}
		}
	}
	/// <summary>
	/// Selecting the index that is already selected does nothing at all, including no activation.
	/// Otherwise the tile is moved fully into view and, if requested, its W method is called.
	/// </summary>
	internal void SelectTile(int index,bool activate) {
		int position=0;
		if(index<0 || index>=labels.Length) {
			throw new NullArgumentFault();
		}
		if(index!=selectedIndex) {
			selectedIndex=index;
			// A tile already fully inside the panel is not moved. Only activation and hover text
			// are updated.
			if(tiles[selectedIndex].GetLocation().X>=0) {
				if(tiles[selectedIndex].GetLocation().X+tiles[selectedIndex].GetTabIndex()<=this.GetTabIndex()) {
					if(activate) {
						tiles[selectedIndex].W();
					}
					this.UpdateHoverText();
					return;
				}
			}
			this.Select();
			int resetIndex,afterIndex,beforeIndex;
			if(tiles[selectedIndex].GetLocation().X<0) {
				if(selectedIndex==0) {
					// When the strip is wider than the panel, the tile is placed flush with the
					// edge. Otherwise it keeps the ItemGap margin used at construction.
					if(contentWidth-ItemGap>this.GetTabIndex()) {
						position=0;
					} else {
						position=ItemGap;
					}
					for(resetIndex=0;resetIndex<tiles.Length;resetIndex++) {
						tiles[resetIndex].SetLocation(new System.Drawing.Point(position,0));
						position+=itemSize.Width+ItemGap;
					}
					this.UpdateHoverText();
					if(activate) {
						tiles[selectedIndex].W();
					}
					this.Deselect();
					return;
				}
				// The selected tile goes to the left edge (or one gap in), and later tiles follow
				// to the right of it.
				if(contentWidth-ItemGap>this.GetTabIndex()) {
					position=0;
				} else {
					position=ItemGap;
				}
				for(afterIndex=selectedIndex;afterIndex<tiles.Length;afterIndex++) {
					tiles[afterIndex].SetLocation(new System.Drawing.Point(position,0));
					position+=itemSize.Width+ItemGap;
				}
				// The padding is worked out again for the leftward pass, so the tiles before the
				// selection sit a full width plus gap to its left.
				if(contentWidth-ItemGap>this.GetTabIndex()) {
					position=0;
				} else {
					position=ItemGap;
				}
				for(beforeIndex=selectedIndex-1;beforeIndex>=0;beforeIndex--) {
					position-=itemSize.Width+ItemGap;
					tiles[beforeIndex].SetLocation(new System.Drawing.Point(position,0));
				}
				this.UpdateHoverText();
				if(activate) {
					tiles[selectedIndex].W();
				}
				this.Deselect();
				return;
			}
			int endIndex;
			// The last tile is right-aligned, ending at Width when the strip is wider than the
			// panel, or one gap before Width when it is not.
			if(selectedIndex==tiles.Length-1) {
				if(contentWidth-ItemGap>this.GetTabIndex()) {
					position=base.Width+ItemGap;
				} else {
					position=base.Width;
				}
				for(endIndex=tiles.Length-1;endIndex>=0;endIndex--) {
					position-=itemSize.Width+ItemGap;
					tiles[endIndex].SetLocation(new System.Drawing.Point(position,0));
				}
				this.UpdateHoverText();
				if(activate) {
					tiles[selectedIndex].W();
				}
				this.Deselect();
				return;
			}
			// For a middle tile clipped on the right, the selected tile is right-aligned with
			// earlier tiles to its left. Later tiles start at or past the right edge.
			if(contentWidth-ItemGap>this.GetTabIndex()) {
				position=base.Width+ItemGap;
			} else {
				position=base.Width;
			}
			int leftIndex;
			for(leftIndex=selectedIndex;leftIndex>=0;leftIndex--) {
				position-=itemSize.Width+ItemGap;
				tiles[leftIndex].SetLocation(new System.Drawing.Point(position,0));
			}
			if(contentWidth-ItemGap>this.GetTabIndex()) {
				position=base.Width+ItemGap;
			} else {
				position=base.Width;
			}
			int rightIndex;
			for(rightIndex=selectedIndex+1;rightIndex<tiles.Length;rightIndex++) {
				tiles[rightIndex].SetLocation(new System.Drawing.Point(position,0));
				position+=itemSize.Width+ItemGap;
			}
			this.UpdateHoverText();
			if(activate) {
				tiles[selectedIndex].W();
			}
			this.Deselect();
		}
	}
	internal void SelectFirst() {
		this.SelectTile(0,true);
	}
	internal void SelectLast() {
		this.SelectTile(tiles.Length-1,true);
	}
	/// <summary>
	/// Any selection at or below 1, including none (-1), goes to the first tile.
	/// </summary>
	internal void SelectPrevious() {
		if(selectedIndex<=1) {
			this.SelectTile(0,true);
			return;
		}
		this.SelectTile(selectedIndex-1,true);
	}
	/// <summary>
	/// With no selection this starts at the first tile, and at the last tile it stays put.
	/// SelectTile then does nothing because the index does not change.
	/// </summary>
	internal void SelectNext() {
		if(selectedIndex<0) {
			this.SelectTile(0,true);
			return;
		}
		if(selectedIndex>=(tiles.Length-1)) {
			this.SelectTile(tiles.Length-1,true);
			return;
		}
		this.SelectTile(selectedIndex+1,true);
	}
	/// <summary>
	/// Also returns true when nothing is selected (-1).
	/// </summary>
	internal bool CanSelectPrevious() {
		if(selectedIndex!=0) {
			return true;
		}
		return false;
	}
	internal bool CanSelectNext() {
		if(selectedIndex!=tiles.Length-1) {
			return true;
		}
		return false;
	}
	internal string GetLabel(int index) {
		if(index<0 || index>=labels.Length) {
			throw new NullArgumentFault();
		}
		return labels[index];
	}
	/// <summary>
	/// A null image is ignored when CanActivateTile reports false. Otherwise the image goes to the
	/// tile through Z, and the tile is selected and activated when an image was given or
	/// forceActivate is set.
	/// </summary>
	internal void SetTileImage(int index,IBitmap image,bool forceActivate) {
		if(index<0 || index>=labels.Length) {
			throw new NullArgumentFault();
		}
		if(image==null && !this.CanActivateTile(index)) {
			return;
		}
		// The outer Select and Deselect group the tile change and any scrolling into one layout
		// pass and one repaint.
		this.Select();
		tiles[index].Z(image);
		if(image!=null || forceActivate) {
			this.SelectTile(index,true);
		} else {
			this.SelectTile(index,false);
		}
		image=null;
		this.Deselect();
	}
	/// <summary>
	/// Same flow as SetTileImage, passing the flags on to the tile's byv.
	/// </summary>
	internal void SetTileImageFlags(int index,IBitmap image,uint flags,bool forceActivate) {
		if(index<0 || index>=labels.Length) {
			throw new NullArgumentFault();
		}
		if(image==null && !this.CanActivateTile(index)) {
			return;
		}
		this.Select();
		tiles[index].byv(image,flags);
		if(image!=null || forceActivate) {
			this.SelectTile(index,true);
		} else {
			this.SelectTile(index,false);
		}
		image=null;
		this.Deselect();
	}
	/// <summary>
	/// Same flow as SetTileImage, using the tile's byw instead of Z.
	/// </summary>
	internal void SetTileText(int index,IBitmap image,bool forceActivate) {
		if(index<0 || index>=labels.Length) {
			throw new NullArgumentFault();
		}
		if(image==null && !this.CanActivateTile(index)) {
			return;
		}
		this.Select();
		tiles[index].byw(image);
		if(image!=null || forceActivate) {
			this.SelectTile(index,true);
		} else {
			this.SelectTile(index,false);
		}
		image=null;
		this.Deselect();
	}
	/// <summary>
	/// Same flow as SetTileTextFlags' siblings, passing the flags on to the tile's byx.
	/// </summary>
	internal void SetTileTextFlags(int index,IBitmap image,uint flags,bool forceActivate) {
		if(index<0 || index>=labels.Length) {
			throw new NullArgumentFault();
		}
		if(image==null && !this.CanActivateTile(index)) {
			return;
		}
		this.Select();
		tiles[index].byx(image,flags);
		if(image!=null || forceActivate) {
			this.SelectTile(index,true);
		} else {
			this.SelectTile(index,false);
		}
		image=null;
		this.Deselect();
	}
	/// <summary>
	/// Range-checked passthrough to the tile's byy. The SetTile methods use it to decide whether a
	/// null image is worth handling.
	/// </summary>
	internal bool CanActivateTile(int index) {
		if(index<0 || index>=labels.Length) {
			throw new NullArgumentFault();
		}
		return tiles[index].byy();
	}
	/// <summary>
	/// Turns the clicked tile back into its index in tiles for the handler. A tile that is not in
	/// the array throws InvalidStateFault, and without a handler nothing happens.
	/// </summary>
	private void OnTileClicked(ImageView tile) {
		if(itemClickHandler!=null) {
			for(int tileIndex=0;tileIndex<tiles.Length;tileIndex++) {
				if((object)tiles[tileIndex]==(object)tile) {
					itemClickHandler.Invoke(tileIndex);
					return;
				}
			}
			throw new InvalidStateFault();
		}
	}
	public System.Drawing.Point GetLocation() {
		return base.Location;
	}
	public System.Drawing.Size GetSize() {
		return base.Size;
	}
	public void SetLocation(System.Drawing.Point location) {
		base.Location=location;
	}
	/// <summary>
	/// GetTabIndex returns Width and GetBorderWidth returns Height, so this updates only the
	/// dimensions that differ, inside one suspension bracket.
	/// </summary>
	public void SetSize(System.Drawing.Size size) {
		if(size.Width!=this.GetTabIndex() || size.Height!=this.GetBorderWidth()) {
			this.Select();
			this.SetBorderWidth(size.Width);
			this.SetTabIndex(size.Height);
			this.Deselect();
		}
	}
	/// <summary>
	/// Sets Width. It rejects widths narrower than one tile.
	/// </summary>
	public void SetBorderWidth(int width) {
		if(width<itemSize.Width) {
			throw new NullArgumentFault();
		}
		if(width!=this.GetTabIndex()) {
			this.Select();
			base.Width=width;
			this.Deselect();
		}
	}
	/// <summary>
	/// Sets Height. Any height other than the item height is rejected.
	/// </summary>
	public void SetTabIndex(int height) {
		if(height!=itemSize.Height) {
			throw new NullArgumentFault();
		}
		if(height!=this.GetBorderWidth()) {
			this.Select();
			base.Height=height;
			this.Deselect();
		}
	}
	/// <summary>
	/// A size changed from outside is corrected here. A width below the item width, or any other
	/// height, is reset, which enters this method again with the corrected size. Only accepted
	/// sizes reach RealignTiles and the base handler.
	/// </summary>
	protected sealed override void OnSizeChanged(System.EventArgs e) {
		if(this.GetTabIndex()<itemSize.Width) {
			this.SetBorderWidth(itemSize.Width);
			return;
		}
		if(this.GetBorderWidth()!=itemSize.Height) {
			this.SetTabIndex(itemSize.Height);
			return;
		}
		if(!initializing) {
			this.RealignTiles();
		}
		base.OnSizeChanged(e);
	}
	public int GetTabIndex() {
		return base.Width;
	}
	public int GetBorderWidth() {
		return base.Height;
	}
	/// <summary>
	/// Returns visibleFlag, the panel's own record of visibility.
	/// </summary>
	public bool IsPressed() {
		return visibleFlag;
	}
	public void MakeVisible() {
		if(!visibleFlag) {
			visibleFlag=true;
			base.Visible=true;
		}
	}
	public void UpdateState() {
		if(visibleFlag) {
			visibleFlag=false;
			base.Visible=false;
		}
	}
	/// <summary>
	/// Flips visibility: shows a hidden panel and hides a shown one.
	/// </summary>
	public void Release() {
		if(!visibleFlag) {
			MakeVisible();
			return;
		}
		UpdateState();
	}
	public void SetSelected(bool visible) {
		if(visible) {
			MakeVisible();
			return;
		}
		UpdateState();
	}
	public bool IsFocusable() {
		return base.Enabled;
	}
	public bool IsShown() {
		return base.Visible;
	}
	/// <summary>
	/// Returns enabledFlag, the panel's own record of being enabled.
	/// </summary>
	public bool IsVisible() {
		return enabledFlag;
	}
	/// <summary>
	/// Hides Control.Show and sets the enabled state, not visibility.
	/// </summary>
	public new void Show() {
		if(!enabledFlag) {
			enabledFlag=true;
			base.Enabled=true;
		}
	}
	public new void Hide() {
		if(enabledFlag) {
			enabledFlag=false;
			base.Enabled=false;
		}
	}
	/// <summary>
	/// Hides Control.Focus and flips the enabled state instead of taking focus.
	/// </summary>
	public new void Focus() {
		if(!enabledFlag) {
			this.Show();
			return;
		}
		Hide();
	}
	public void SetEnabled(bool enabled) {
		if(enabled) {
			this.Show();
			return;
		}
		Hide();
	}
	/// <summary>
	/// The panel hosts no WinForms child controls. Tiles are drawn by OnPaint, so adding a control
	/// throws after the base handler runs.
	/// </summary>
	protected sealed override void OnControlAdded(
		System.Windows.Forms.ControlEventArgs e
		) {
		base.OnControlAdded(e);
		throw new InvalidStateFault();
	}
	protected sealed override void OnControlRemoved(
		System.Windows.Forms.ControlEventArgs e
		) {
		throw new InvalidStateFault();
	}
	/// <summary>
	/// Records which tile, if any, lies under the double-click. The point comes from the event or
	/// from the last recorded press, and a button value of 2097152 is ignored.
	/// </summary>
	protected sealed override void OnDoubleClick(System.EventArgs e) {
		System.Windows.Forms.MouseEventArgs mouseArgs=null;
		bool hit=false;
		System.Drawing.Point point;
		point=new System.Drawing.Point();
		if((object)e is System.Windows.Forms.MouseEventArgs) {
			mouseArgs=(
				e as System.Windows.Forms.MouseEventArgs
				);
			point.X=mouseArgs.X;
			point.Y=mouseArgs.Y;
			if((int)mouseArgs.Button==2097152) {
				return;
			}
		} else if(lastMouseDown.X>=0 && lastMouseDown.Y>=0) {
			point.X=lastMouseDown.X;
			point.Y=lastMouseDown.Y;
			if((int)lastMouseDown.Button==2097152) {
				return;
			}
		} else {
			throw new InvalidStateFault();
		}
		hit=false;
		if(tiles!=null) {
			for(int tileIndex=0;tileIndex<tiles.Length;tileIndex++) {
				// The tile hit last time is checked with IsPointHit, and the others with
				// ContainsPoint.
				if((object)lastHitElement==(object)tiles[tileIndex]) {
					hit=tiles[tileIndex].IsPointHit(point);
				} else {
					hit=tiles[tileIndex].ContainsPoint(point);
				}
				if(hit) {
					lastHitElement=tiles[tileIndex];
					return;
				}
			}
		}
		// No tile was hit, so the panel itself is recorded.
		lastHitElement=this;
	}
	protected sealed override void OnMouseDown(
		System.Windows.Forms.MouseEventArgs e
		) {
		// The press is copied so OnClick and OnDoubleClick can find the point when their own event
		// data carries no coordinates.
		lastMouseDown=new System.Windows.Forms.MouseEventArgs(
			e.Button,
			e.Clicks,
			e.X,
			e.Y,
			e.Delta
			);
		base.OnMouseDown(e);
	}
	protected sealed override void OnMouseUp(
		System.Windows.Forms.MouseEventArgs e
		) {
		base.OnMouseUp(e);
		// Clears the recorded press back to the -1 marker after the base handler has run.
		lastMouseDown=new System.Windows.Forms.MouseEventArgs(
			(System.Windows.Forms.MouseButtons)1048576,
			1,
			-1,
			-1,
			0
			);
	}
	/// <summary>
	/// Calls HoverTracker.L on every accepted path, then records the tile under the point, or the
	/// panel when there is none.
	/// </summary>
	protected sealed override void OnClick(System.EventArgs e) {
		System.Windows.Forms.MouseEventArgs mouseArgs=null;
		bool hit=false;
		bool handled=false;
		System.Drawing.Point point;
		point=new System.Drawing.Point();
		if((object)e is System.Windows.Forms.MouseEventArgs) {
			mouseArgs=(
				e as System.Windows.Forms.MouseEventArgs
				);
			point.X=mouseArgs.X;
			point.Y=mouseArgs.Y;
			if((int)mouseArgs.Button==2097152) {
				HoverTracker.L(this,ref handled);
				return;
			}
		} else if(lastMouseDown.X>=0 && lastMouseDown.Y>=0) {
			point.X=lastMouseDown.X;
			point.Y=lastMouseDown.Y;
			if((int)lastMouseDown.Button==2097152) {
				HoverTracker.L(this,ref handled);
				return;
			}
		} else {
			throw new InvalidStateFault();
		}
		HoverTracker.L(this,ref handled);
		hit=false;
		if(tiles!=null) {
			for(int tileIndex=0;tileIndex<tiles.Length;tileIndex++) {
				hit=tiles[tileIndex].ContainsPoint(point);
				if(hit) {
					lastHitElement=tiles[tileIndex];
					return;
				}
			}
		}
		lastHitElement=this;
	}
	/// <summary>
	/// Lets a tile ask for a repaint. The tile must belong to this panel, and drawing happens only
	/// when nothing is suspended and the tile overlaps the visible width.
	/// </summary>
	public void HandlePointer(IHitTestable element,bool fullRedraw) {
		bool found=false;
		if(tiles==null || tiles.Length==0) {
			throw new InvalidStateFault();
		}
		for(int tileIndex=0;tileIndex<tiles.Length;tileIndex++) {
			if((object)tiles[tileIndex]==(object)element) {
				found=true;
				break;
			}
		}
		if(!found) {
			throw new InvalidStateFault();
		}
		if(suspendCount==0 && visibleFlag==true && IsShown() &&
		(object)base.Parent!=null
		&& ((object)base.Parent as IVisualElement).GetLayoutSuspendCount()==0) {
			// A tile at X = -250 with width 200 ends at -50, so it is off-screen and skipped.
			// Likewise, a tile starting at or beyond Width is skipped.
			if(element.GetLocation().X+element.GetTabIndex()>0) {
				if(element.GetLocation().X<this.GetTabIndex()) {
					// fullRedraw invalidates the whole panel; otherwise only the tile's rectangle
					// is invalidated.
					if(fullRedraw) {
						base.Invalidate();
					} else {
						base.Invalidate(new System.Drawing.Rectangle(
							element.GetLocation().X,
							element.GetLocation().Y,
							element.GetTabIndex(),
							element.GetBorderWidth()
							));
					}
				}
			}
		}
	}
	/// <summary>
	/// Hides Control.Select and acts as a nesting counter. Only the first call suspends layout, and
	/// every call is forwarded to each child, so the children's counts rise in step.
	/// </summary>
	public new void Select() {
		suspendCount++;
		if(suspendCount==1) {
			base.SuspendLayout();
		}
		if(children!=null) {
			for(int childIndex=0;childIndex<children.Length;childIndex++) {
				children[childIndex].Select();
			}
		}
	}
	/// <summary>
	/// Must match an earlier Select. Going below zero throws InvalidStateFault. When the count
	/// reaches zero, layout resumes and the panel repaints if it is visible and its parent is not
	/// suspended.
	/// </summary>
	public void Deselect() {
		suspendCount--;
		if(suspendCount<0) {
			throw new InvalidStateFault();
		}
		if(children!=null) {
			for(int childIndex=0;childIndex<children.Length;childIndex++) {
				children[childIndex].Deselect();
			}
		}
		if(suspendCount==0) {
			base.ResumeLayout(true);
			if(visibleFlag==true && IsShown() &&
			(object)base.Parent!=null
			&& ((object)base.Parent as IVisualElement).GetLayoutSuspendCount()==0) {
				base.Invalidate();
			}
		}
	}
	/// <summary>
	/// Empty: tiles are drawn by OnPaint, not through this method.
	/// </summary>
	public new void Paint(
		System.Drawing.Graphics graphics,
		System.Drawing.Rectangle clip
		) {
	}
	/// <summary>
	/// Adds a child and raises its suspend count to the panel's own (plus one when the child is an
	/// active IActivatable) by calling its Select. A child with a higher count throws. During
	/// construction the panel count is 1, so each new tile gets one Select call.
	/// </summary>
	public void SetParent(IVisualElement child) {
		IVisualElement[] previousChildren=null;
		ImageView[] previousTiles=null;
		int missing=0;
		int extra=0;
		if(child==null) {
			throw new NullArgumentFault();
		}
		if(children==null) {
			children=new IVisualElement[1];
			children[0]=child;
		} else {
			previousChildren=children;
			children=new IVisualElement[previousChildren.Length+1];
			for(int copyIndex=0;copyIndex<previousChildren.Length;copyIndex++) {
				children[copyIndex]=previousChildren[copyIndex];
			}
			previousChildren=null;
			children[children.Length-1]=child;
		}
		if((object)child is IActivatable && ((object)child as IActivatable).IsActive()) {
			extra=1;
		}
		if(suspendCount+extra!=child.GetLayoutSuspendCount()) {
			missing=(suspendCount+extra) - child.GetLayoutSuspendCount();
			if(missing>0) {
				for(int step=0;step<missing;step++) {
					child.Select();
				}
			} else {
				throw new InvalidStateFault();
			}
		}
		// Only ImageView children are accepted. They are appended to tiles, which fixes their
		// index.
		if((object)child is ImageView) {
			if(tiles==null) {
				tiles=new ImageView[1];
				tiles[0]=(object)child as ImageView;
				return;
			}
			previousTiles=tiles;
			tiles=new ImageView[previousTiles.Length+1];
			for(int copyIndex=0;copyIndex<previousTiles.Length;copyIndex++) {
				tiles[copyIndex]=previousTiles[copyIndex];
			}
			previousTiles=null;
			tiles[tiles.Length-1]=(object)child as ImageView;
			return;
		}
		throw new InvalidStateFault();
	}
	/// <summary>
	/// Fills the panel with the background surface and then draws every tile in array order, so
	/// later tiles paint over earlier ones. Nothing is drawn while suspended or hidden.
	/// </summary>
	protected sealed override void OnPaint(
		System.Windows.Forms.PaintEventArgs e
		) {
		if(suspendCount==0 && visibleFlag==true && IsShown()) {
			if(backgroundSurface!=null) {
				TextDrawingHelper.DrawTile(e.Graphics,e.ClipRectangle,backgroundSurface,0,0,this.GetTabIndex(),this.GetBorderWidth());
			}
			if(tiles!=null) {
				for(int tileIndex=0;tileIndex<tiles.Length;tileIndex++) {
					tiles[tileIndex].Paint(
						e.Graphics,
						e.ClipRectangle
						);
				}
			}
		}
	}
	/// <summary>
	/// Empty, so that OnPaint alone draws the background.
	/// </summary>
	protected sealed override void OnPaintBackground(
		System.Windows.Forms.PaintEventArgs e
		) {
	}
	/// <summary>
	/// Only a changed colour releases the old surface through ddl and makes a new one through ddk.
	/// </summary>
	public void SetBackColor(System.Drawing.Color color) {
		if(this.BackColor!=color) {
			this.BackColor=color;
			TextDrawingHelper.ddl(backgroundSurface);
			backgroundSurface=TextDrawingHelper.ddk(color);
			if(suspendCount==0 && visibleFlag==true && IsShown()) {
				base.Invalidate();
			}
		}
	}
	public int GetLayoutSuspendCount() {
		return suspendCount;
	}
	/// <summary>
	/// Constant answers for the IVisualElement contract.
	/// </summary>
	public bool IsDragging() {
		return false;
	}
	public bool IsEnabled() {
		return true;
	}
	/// <summary>
	/// Hides Control.BringToFront and acts as a nesting counter for the busy cursor. The first call
	/// saves the current cursor and switches to CursorCatalog.eaw. Message 32 sent to the panel's
	/// own handle makes WndProc apply the change, and each child gets the same call.
	/// </summary>
	public new void BringToFront() {
		busyDepth++;
		if(busyDepth==1) {
			savedCursor=currentCursor;
			currentCursor=CursorCatalog.eaw;
			if(base.Handle!=System.IntPtr.Zero) {
				NativeMethods.SendMessageSafe(
					base.Handle,
					32,
					(System.IntPtr)base.Handle,
					(System.IntPtr)1
					);
			}
		}
		if(children!=null) {
			for(int childIndex=0;childIndex<children.Length;childIndex++) {
				children[childIndex].BringToFront();
			}
		}
	}
	/// <summary>
	/// Mirrors BringToFront. Children are unwound first, and when the count returns to zero the
	/// saved cursor is restored and applied through message 32.
	/// </summary>
	public new void SendToBack() {
		busyDepth--;
		if(busyDepth<0) {
			throw new InvalidStateFault();
		}
		if(children!=null) {
			for(int childIndex=0;childIndex<children.Length;childIndex++) {
				children[childIndex].SendToBack();
			}
		}
		if(busyDepth==0) {
			currentCursor=savedCursor;
			if(base.Handle!=System.IntPtr.Zero) {
				NativeMethods.SendMessageSafe(
					base.Handle,
					32,
					(System.IntPtr)base.Handle,
					(System.IntPtr)1
					);
			}
		}
	}
	/// <summary>
	/// While the busy cursor is showing, this returns the cursor that will come back afterwards.
	/// </summary>
	public System.Windows.Forms.Cursor GetCursor() {
		if(currentCursor==CursorCatalog.eaw) {
			return savedCursor;
		}
		return currentCursor;
	}
	/// <summary>
	/// Rejects null and the busy cursor itself. During a busy period only the saved cursor is
	/// replaced, so it appears when SendToBack reaches zero.
	/// </summary>
	public void SetCursor(System.Windows.Forms.Cursor cursor) {
		if(cursor==(System.Windows.Forms.Cursor)null) {
			throw new NullArgumentFault();
		}
		if(cursor==CursorCatalog.eaw) {
			throw new NullArgumentFault();
		}
		if(currentCursor==CursorCatalog.eaw) {
			savedCursor=cursor;
			return;
		} else {
			currentCursor=cursor;
			if(base.Handle!=System.IntPtr.Zero) {
				NativeMethods.SendMessageSafe(
					base.Handle,
					32,
					(System.IntPtr)base.Handle,
					(System.IntPtr)1
					);
			}
		}
	}
	public int GetDepth() {
		return busyDepth;
	}
	protected sealed override void WndProc(
		ref System.Windows.Forms.Message m
		) {
		int message=m.Msg;
		// For the message number 32 sent by the cursor methods, the control's Cursor is set to
		// currentCursor before default processing.
		if(message==32) {
			if(
			this.Cursor!=currentCursor) {
				this.Cursor=currentCursor;
			}
			base.WndProc(ref m);
		} else {
			base.WndProc(ref m);
		}
	}
	/// <summary>
	/// Receives the index of the clicked tile in tiles.
	/// </summary>
	public delegate void ItemClickHandler(int index);
}
