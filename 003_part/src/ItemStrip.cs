/*
 * Lays out a row of same-size Widget items inside a Panel, draws them itself and keeps the
 * selected item scrolled into view by moving item positions. Build validates the arguments, runs
 * the private constructor and attaches the strip to its parent. The constructor creates the
 * widgets, records the strip in a static registry and ends the initializing phase. Show and
 * Arrange form a nesting counter around every layout change, and Update and Repaint form a second
 * counter that holds a wait cursor. Selection passes through SelectItem, which repositions items,
 * updates the ancestor caption and can raise the selected widget's default action.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

#pragma warning disable 1591
#pragma warning disable 8600
#pragma warning disable 8601
#pragma warning disable 8602
#pragma warning disable 8603
#pragma warning disable 8604
#pragma warning disable 8618
#pragma warning disable 8625

	sealed class ItemStrip:Panel,IClickable,IControlElement
	{
		/// <summary>
		/// These minimums match the literal 200 checks in the constructor, so changing them alone
		/// does not change validation.
		/// </summary>
		internal const int MinimumWidth=200;
		internal const int MinimumHeight=200;
		/// <summary>
		/// Horizontal spacing in pixels, used between items and as the leading margin before the
		/// first item.
		/// </summary>
		internal const int ItemGap=10;
		private bool captionEnabled;
		private string captionPrefix=string.Empty;
		private int itemBorder=1;
		private Color itemBorderColor=System.Drawing.Color.Silver;
		/// <summary>
		/// Cursor to restore when the wait nesting in waitCount drops back to zero.
		/// </summary>
		private Cursor savedCursor=Cursors.Default;
		private Cursor currentCursor=Cursors.Default;
		private IControlElement lastHit;
		/// <summary>
		/// Nesting depth of Update calls; while it is above zero currentCursor is
		/// AppEnvironment.WaitCursor.
		/// </summary>
		private int waitCount;
		/// <summary>
		/// -1 means no selection, which is the state until SelectItem is first called.
		/// </summary>
		private int selectedIndex=-1;
		/// <summary>
		/// Leading gap plus count times (item width + gap). For three 200-pixel items this is 10 +
		/// 3*210 = 640.
		/// </summary>
		private int contentWidth;
		private string[] labels;
		private ItemSelectedHandler itemSelected;
		private Widget[] items;
		private IControlElement[] children;
		private bool shown=true;
		private bool active=true;
		private bool extraOption;
		/// <summary>
		/// Nesting depth of Show calls; layout is suspended and painting skipped while it is above
		/// zero.
		/// </summary>
		private int suspendCount;
		private int itemCount;
		/// <summary>
		/// Keeps OnSizeChanged from calling RealignItems while the constructor is still building
		/// items.
		/// </summary>
		private bool initializing=true;
		private System.Drawing.Size itemSize;
		private PooledBitmap background;
		/// <summary>
		/// Coordinates of -1 mark that no mouse press has been recorded, which OnClick and
		/// OnDoubleClick treat as an error when the event carries no position.
		/// </summary>
		private MouseEventArgs lastMouse=new MouseEventArgs(MouseButtons.Left,1,-1,-1,0);
		private static CriticalLock registryLock;
		/// <summary>
		/// Static list of every constructed strip; free slots are null and the array grows in steps
		/// of 1024.
		/// </summary>
		private static ItemStrip[] registry;
		static ItemStrip()
		{
			registryLock=new CriticalLock();
			registry=new ItemStrip[1024];
			for(int index=0;index<registry.Length;index++)
			{
				registry[index]=null;
			}
		}
		/// <summary>
		/// The CreateStrip overloads only fill in defaults for Build: visible, enabled, no option,
		/// a 1-pixel silver border and no caption.
		/// </summary>
		internal static ItemStrip CreateStrip(IControlElement parent, Size itemSize, ItemSelectedHandler handler, int count, Point location, int width, 
			string[] labels)
		{
			return Build(parent,itemSize,handler,count,location,width,labels,true,true,false,1,System.Drawing.Color.Silver,false,string.Empty);
		}
		internal static ItemStrip CreateStripOr(IControlElement parent, Size itemSize, ItemSelectedHandler handler, int count, Point location, int width, 
			string[] labels, bool visible)
		{
			return Build(parent,itemSize,handler,count,location,width,labels,visible,true,false,1,System.Drawing.Color.Silver,false,string.Empty);
		}
		internal static ItemStrip CreateStripOrAdd(IControlElement parent, Size itemSize, ItemSelectedHandler handler, int count, Point location, int width, 
			string[] labels, bool visible, bool enabled)
		{
			return Build(parent,itemSize,handler,count,location,width,labels,visible,enabled,false,1,System.Drawing.Color.Silver,false,string.Empty);
		}
		internal static ItemStrip CreateStripFull(IControlElement parent, Size itemSize, ItemSelectedHandler handler, int count, Point location, int width, 
			string[] labels, bool visible, bool enabled, bool option)
		{
			return Build(parent,itemSize,handler,count,location,width,labels,visible,enabled,option,1,System.Drawing.Color.Silver,false,string.Empty);
		}
		internal static ItemStrip CreateStripColored(IControlElement parent, Size itemSize, ItemSelectedHandler handler, int count, Point location, int width, 
			string[] labels, bool visible, bool enabled, bool option, int border, Color borderColor)
		{
			return Build(parent,itemSize,handler,count,location,width,labels,visible,enabled,option,border,borderColor,false,string.Empty);
		}
		/// <summary>
		/// The parent is checked before construction so a null parent throws before any widgets are
		/// built.
		/// </summary>
		internal static ItemStrip Build(IControlElement parent, Size itemSize, ItemSelectedHandler handler, int count, Point location, int width, 
			string[] labels, bool visible, bool enabled, bool option, int border, Color borderColor, bool showCaption, 
			string caption)
		{
			ItemStrip strip=null;
			if(parent == null)
			{
				throw new InvalidArgumentException();
			}
			strip=new ItemStrip(itemSize,handler,count,location,width,labels,visible,enabled,option,border,borderColor,showCaption,caption);
			// The parent receives the finished strip only after the constructor has balanced its
			// own Show and Arrange.
			parent.SetParent(strip);
			return strip;
		}
		/// <summary>
		/// Throws InvalidArgumentException unless count is at least 1, the item size is at least
		/// 200 by 200, the strip width is at least one item wide, names holds exactly count
		/// non-null strings and the border is non-negative and fits twice in each item dimension.
		/// </summary>
		private ItemStrip(Size size, ItemSelectedHandler handler, int count, Point location, int width, string[] names, 
			bool visible, bool enabled, bool option, int border, Color borderColor, bool showCaption, string caption)
		{
			int left=0;
			if(count < 1)
			{
				throw new InvalidArgumentException();
			}
			if(size.Width < 200)
			{
				throw new InvalidArgumentException();
			}
			if(size.Height < 200)
			{
				throw new InvalidArgumentException();
			}
			if(width < size.Width)
			{
				throw new InvalidArgumentException();
			}
			if(names == null || names.Length != count)
			{
				throw new InvalidArgumentException();
			}
			for(int index=0;index<names.Length;index++)
			{
				if(names[index] == null)
				{
					throw new InvalidArgumentException();
				}
			}
			if(border < 0)
			{
				throw new InvalidArgumentException();
			}
			// The shift doubles the border, so a border of 1 needs items at least 2 pixels across;
			// in practice the 200-pixel minimums already cover small borders.
			if(size.Width < border << 1)
			{
				throw new InvalidArgumentException();
			}
			if(size.Height < border << 1)
			{
				throw new InvalidArgumentException();
			}
			// Starts a suspension that the Arrange call after the item loop closes, so the sizing
			// and item creation below run with layout suspended.
			this.Show();
			captionEnabled=showCaption;
			captionPrefix=caption;
			itemBorder=border;
			itemBorderColor=borderColor;
			labels=names;
			itemSelected=handler;
			itemCount=count;
			itemSize=size;
			SetStyle(ControlStyles.UserPaint,true);
			SetStyle(ControlStyles.AllPaintingInWmPaint,true);
			DoubleBuffered=true;
			AutoSize=false;
			AutoScroll=false;
			BackColor=System.Drawing.Color.Black;
			// Fetches a black color bar to match the BackColor above; SetBackColor later releases
			// it and fetches a new one.
			background=StripCache.GetColorBar(System.Drawing.Color.Black);
			Margin=new Padding(0);
			BorderStyle=BorderStyle.None;
			this.SetLocation(location);
			this.SetSize(new Size(width,size.Height));
			this.SetVisible(visible);
			this.SetEnabled(enabled);
			extraOption=option;
			// Items start left to right at X = 10, 220, 430 for 200-pixel items, and the final
			// left becomes contentWidth.
			left=ItemGap;
			for(int index=0;index<itemCount;index++)
			{
				// OnWidgetAction is given to each widget as its action callback; the items array
				// that the rest of the class indexes is filled through SetParent, which appends
				// every Widget child.
				Widget.Create(this,0,0,new Point(left,0),new System.Drawing.Size(itemSize.Width,itemSize.Height),new Widget.WidgetActionHandler(this.OnWidgetAction),null,
					true,true,string.Empty,itemBorder,
					itemBorderColor);
				left=left+itemSize.Width+ItemGap;
			}
			contentWidth=left;
			this.Arrange();
			Register(this);
			// Cleared last so that size changes from here on realign the items.
			initializing=false;
		}
		/// <summary>
		/// Spins on the lock until TryEnter hands out a non-zero token, refuses a strip that is
		/// already listed, then fills the first null slot or grows the array.
		/// </summary>
		private static void Register(ItemStrip strip)
		{
			int token=0;
			ItemStrip[] previous=null;
			if(strip == null)
			{
				throw new InvalidArgumentException();
			}
			// Any exception in this block, including the duplicate check, is caught below; the
			// lock is released if a token was taken and the exception is not rethrown.
			try {
				do
				{
					registryLock.TryEnter(ref token);
				}
				while(token == 0);
				for(int index=0;index<registry.Length;index++)
				{
					if(registry[index] == strip)
					{
						throw new InvalidStateException();
					}
				}
				for(int slot=0;slot<registry.Length;slot++)
				{
					if(registry[slot] == null)
					{
						registry[slot]=strip;
						registryLock.Exit(token);
						return;
					}
				}
				// Reached only when every slot is taken: the array grows by 1024, old entries are
				// copied, the strip goes into the first new slot and the old array is cleared.
				previous=registry;
				registry=new ItemStrip[previous.Length+1024];
				for(int copy=0;copy<previous.Length;copy++)
				{
					registry[copy]=previous[copy];
					previous[copy]=null;
				}
				registry[previous.Length]=strip;
				for(int rest=previous.Length+1;rest<registry.Length;rest++)
				{
					registry[rest]=null;
				}
				previous=null;
				registryLock.Exit(token);
			}
			catch ( Exception ) {if ( token != 0 ) registryLock.Exit(token);}
		}
		/// <summary>
		/// Called on size changes. It first checks whether the whole row fits, then whether the row
		/// ends short of the right edge, and finally whether the selected item needs scrolling into
		/// view.
		/// </summary>
		private void RealignItems()
		{
			int left=0;
			int spare=0;
			int fromStart=0;
			int fromEnd=0;
			int allFromStart=0;
			int fromSelected=0;
			int beforeSelected=0;
			int allFromEnd=0;
			int toSelected=0;
			int afterSelected=0;
			// contentWidth - 20 is the span from the first item's left edge to the last item's
			// right edge; for three 200-pixel items that is 620, so any width of 620 or more fits
			// all items.
			if(this.Width() >= contentWidth-20)
			{
				spare=this.Width()-(contentWidth-20);
				if(items[0].Location().X < 0)
				{
					this.Show();
					// The leading margin shrinks when space is short: at width 625 spare is 5, so
					// items restart at X = 5; at width 700 they restart at X = 10.
					if(spare < ItemGap)
					{
						left=spare;
					}
					else
					{
						left=ItemGap;
					}
					for(fromStart=0;fromStart<items.Length;fromStart++)
					{
						items[fromStart].SetLocation(new Point(left,0));
						left=left+itemSize.Width+ItemGap;
					}
					this.Arrange();
				}
				return;
			}
			// The row is wider than the strip but has been scrolled so that empty space shows
			// after the last item.
			if(this.Width() >= items[items.Length-1].Location().X+items[items.Length-1].Width())
			{
				// A gap of no more than ItemGap after the last item is accepted as it is.
				if(this.Width()-(items[(items.Length)-1].Location().X+items[(items.Length)-1].Width()) <= ItemGap)
				{
					return;
				}
				this.Show();
				// Starting at Width + gap and stepping back by item width plus gap puts the last
				// item's right edge exactly on the strip's right edge.
				left=base.Width+ItemGap;
				for(fromEnd=items.Length-1;fromEnd>=0;fromEnd--)
				{
					left=left-itemSize.Width-ItemGap;
					items[fromEnd].SetLocation(new Point(left,0));
				}
				this.Arrange();
				return;
			}
			// With no selection, nothing more is done once the row overflows on both sides.
			if(selectedIndex < 0)
			{
				return;
			}
			// A selected item that lies fully inside the strip needs no scrolling.
			if(items[selectedIndex].Location().X >= 0)
			{
				if(items[selectedIndex].Location().X+items[selectedIndex].Width() <= this.Width())
				{
					return;
				}
			}
			this.Show();
			// A selected item cut off on the left is moved to X = 0, and earlier items are placed
			// at negative positions before it.
			if(items[selectedIndex].Location().X < 0)
			{
				if(selectedIndex == 0)
				{
					left=0;
					for(allFromStart=0;allFromStart<items.Length;allFromStart++)
					{
						items[allFromStart].SetLocation(new Point(left,0));
						left=left+itemSize.Width+ItemGap;
					}
				}
				else
				{
					left=0;
					for(fromSelected=selectedIndex;fromSelected<items.Length;fromSelected++)
					{
						items[fromSelected].SetLocation(new Point(left,0));
						left=left+itemSize.Width+ItemGap;
					}
					left=0;
					for(beforeSelected=selectedIndex-1;beforeSelected>=0;beforeSelected--)
					{
						left=left-itemSize.Width-ItemGap;
						items[beforeSelected].SetLocation(new Point(left,0));
					}
				}
			}
			else if(selectedIndex == items.Length-1)
			{
				// A selected last item right-aligns the whole row so the row ends at the right
				// edge.
				left=base.Width+ItemGap;
				for(allFromEnd=items.Length-1;allFromEnd>=0;allFromEnd--)
				{
					left=left-itemSize.Width-ItemGap;
					items[allFromEnd].SetLocation(new Point(left,0));
				}
			}
			else
			{
				// Otherwise the selected item's right edge is placed on the strip's right edge,
				// and the items after it start at Width + gap, outside the visible area.
				left=base.Width+ItemGap;
				for(toSelected=selectedIndex;toSelected>=0;toSelected--)
				{
					left=left-itemSize.Width-ItemGap;
					items[toSelected].SetLocation(new Point(left,0));
				}
				left=base.Width+ItemGap;
				for(afterSelected=selectedIndex+1;afterSelected<items.Length;afterSelected++)
				{
					items[afterSelected].SetLocation(new Point(left,0));
					left=left+itemSize.Width+ItemGap;
				}
			}
			this.Arrange();
		}
		internal int GetItemWidth()
		{
			return itemSize.Width;
		}
		internal int GetItemHeight()
		{
			return itemSize.Height;
		}
		/// <summary>
		/// Only acts when captions are enabled. It writes "prefix - label", just the label when the
		/// prefix is empty, or just the prefix when nothing is selected.
		/// </summary>
		private void UpdateCaption()
		{
			if(captionEnabled)
			{
				if(selectedIndex >= 0)
				{
					if(captionPrefix != string.Empty)
					{
						CollapsiblePanel.SetCaptionOnAncestor(this,captionPrefix+" - "+labels[selectedIndex]);
					}
					else
					{
						CollapsiblePanel.SetCaptionOnAncestor(this,labels[selectedIndex]);
					}
				}
				else
				{
					CollapsiblePanel.SetCaptionOnAncestor(this,captionPrefix);
				}
			}
		}
		/// <summary>
		/// Throws for an index outside the labels. Choosing the item that is already selected does
		/// nothing and raises no action, even when notify is true.
		/// </summary>
		internal void SelectItem(int index, bool notify)
		{
			int left=0;
			if(index < 0 || index >= labels.Length)
			{
				throw new InvalidArgumentException();
			}
			if(index != selectedIndex)
			{
				selectedIndex=index;
				int fromStart=0;
				int fromSelected=0;
				int beforeSelected=0;
				int fromEnd=0;
				int toSelected=0;
				int afterSelected=0;
				// When the new item is already fully visible, no layout is done and no Show is
				// taken, so this path needs no matching Arrange.
				if(items[selectedIndex].Location().X >= 0)
				{
					if(items[selectedIndex].Location().X+items[selectedIndex].Width() <= this.Width())
					{
						if(notify)
						{
							items[selectedIndex].RaiseDefaultAction();
						}
						this.UpdateCaption();
						return;
					}
				}
				this.Show();
				if(items[selectedIndex].Location().X < 0)
				{
					if(selectedIndex == 0)
					{
						// contentWidth - ItemGap is the row including its leading gap (630 for
						// three 200-pixel items). Only when that exceeds the width do items sit
						// flush at the edge; otherwise a 10-pixel margin is kept.
						if(contentWidth-ItemGap > this.Width())
						{
							left=0;
						}
						else
						{
							left=ItemGap;
						}
						for(fromStart=0;fromStart<items.Length;fromStart++)
						{
							items[fromStart].SetLocation(new Point(left,0));
							left=left+itemSize.Width+ItemGap;
						}
						this.UpdateCaption();
						if(notify)
						{
							items[selectedIndex].RaiseDefaultAction();
						}
						this.Arrange();
						return;
					}
					// The selected item goes to the left edge, later items follow to its right and
					// earlier items are stacked at negative X before it.
					if(contentWidth-ItemGap > this.Width())
					{
						left=0;
					}
					else
					{
						left=ItemGap;
					}
					for(fromSelected=selectedIndex;fromSelected<items.Length;fromSelected++)
					{
						items[fromSelected].SetLocation(new Point(left,0));
						left=left+itemSize.Width+ItemGap;
					}
					if(contentWidth-ItemGap > this.Width())
					{
						left=0;
					}
					else
					{
						left=ItemGap;
					}
					for(beforeSelected=selectedIndex-1;beforeSelected>=0;beforeSelected--)
					{
						left=left-itemSize.Width-ItemGap;
						items[beforeSelected].SetLocation(new Point(left,0));
					}
					this.UpdateCaption();
					if(notify)
					{
						items[selectedIndex].RaiseDefaultAction();
					}
					this.Arrange();
					return;
				}
				if(selectedIndex == items.Length-1)
				{
					// Starting at base.Width rather than Width + gap leaves a 10-pixel margin
					// after the last item when the row does not overflow.
					if(contentWidth-ItemGap > this.Width())
					{
						left=base.Width+ItemGap;
					}
					else
					{
						left=base.Width;
					}
					for(fromEnd=items.Length-1;fromEnd>=0;fromEnd--)
					{
						left=left-itemSize.Width-ItemGap;
						items[fromEnd].SetLocation(new Point(left,0));
					}
					this.UpdateCaption();
					if(notify)
					{
						items[selectedIndex].RaiseDefaultAction();
					}
					this.Arrange();
					return;
				}
				// For a middle item, it and everything before it are aligned so its right edge
				// meets the right edge (less a margin if the row fits), and later items continue
				// past it.
				if(contentWidth-ItemGap > this.Width())
				{
					left=base.Width+ItemGap;
				}
				else
				{
					left=base.Width;
				}
				for(toSelected=selectedIndex;toSelected>=0;toSelected--)
				{
					left=left-itemSize.Width-ItemGap;
					items[toSelected].SetLocation(new Point(left,0));
				}
				if(contentWidth-ItemGap > this.Width())
				{
					left=base.Width+ItemGap;
				}
				else
				{
					left=base.Width;
				}
				for(afterSelected=selectedIndex+1;afterSelected<items.Length;afterSelected++)
				{
					items[afterSelected].SetLocation(new Point(left,0));
					left=left+itemSize.Width+ItemGap;
				}
				this.UpdateCaption();
				if(notify)
				{
					items[selectedIndex].RaiseDefaultAction();
				}
				this.Arrange();
			}
		}
		internal void SelectFirst()
		{
			this.SelectItem(0,true);
		}
		internal void SelectLast()
		{
			this.SelectItem(items.Length-1,true);
		}
		/// <summary>
		/// Any selection of 1 or lower, including -1, moves to item 0; when item 0 is already
		/// selected, SelectItem does nothing.
		/// </summary>
		internal void SelectPrevious()
		{
			if(selectedIndex <= 1)
			{
				this.SelectItem(0,true);
			}
			else
			{
				this.SelectItem(selectedIndex-1,true);
			}
		}
		/// <summary>
		/// No selection moves to the first item; on the last item the call selects it again and has
		/// no effect.
		/// </summary>
		internal void SelectNext()
		{
			if(selectedIndex < 0)
			{
				this.SelectItem(0,true);
			}
			else if(selectedIndex >= items.Length-1)
			{
				this.SelectItem(items.Length-1,true);
			}
			else
			{
				this.SelectItem(selectedIndex+1,true);
			}
		}
		/// <summary>
		/// True whenever the selection is not item 0, including when nothing is selected (-1).
		/// </summary>
		internal bool HasPrevious()
		{
			if(selectedIndex != 0)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// True whenever the selection is not the last item, including when nothing is selected.
		/// </summary>
		internal bool HasNext()
		{
			if(selectedIndex != items.Length-1)
			{
				return true;
			}
			return false;
		}
		internal string GetLabel(int index)
		{
			if(index < 0 || index >= labels.Length)
			{
				throw new InvalidArgumentException();
			}
			return labels[index];
		}
		/// <summary>
		/// Clearing the image of an item that has none returns early. Otherwise the change and the
		/// selection run inside one Show and Arrange pair, so layout resumes only once.
		/// </summary>
		internal void SetItemDecoration(int index, PixelBuffer image, bool select)
		{
			if(index < 0 || index >= labels.Length)
			{
				throw new InvalidArgumentException();
			}
			if(image == null && !HasItemDecoration(index))
			{
				return;
			}
			this.Show();
			items[index].SetImage(image);
			// Setting an image, or passing select, selects the item and raises its action;
			// clearing without select still selects the item but without notification.
			if(image != null || select)
			{
				this.SelectItem(index,true);
			}
			else
			{
				this.SelectItem(index,false);
			}
			image=null;
			this.Arrange();
		}
		/// <summary>
		/// Same flow as SetItemDecoration, except the image and layer go to the widget through
		/// SetImageWithLayer.
		/// </summary>
		internal void SetItemDecorationTimed(int index, PixelBuffer image, uint layer, bool select)
		{
			if(index < 0 || index >= labels.Length)
			{
				throw new InvalidArgumentException();
			}
			if(image == null && !HasItemDecoration(index))
			{
				return;
			}
			this.Show();
			items[index].SetImageWithLayer(image,layer);
			if(image != null || select)
			{
				this.SelectItem(index,true);
			}
			else
			{
				this.SelectItem(index,false);
			}
			image=null;
			this.Arrange();
		}
		/// <summary>
		/// Same flow as SetItemDecoration, except the widget is updated through SetImageKeepLayer.
		/// </summary>
		internal void SetItemDecorationPlain(int index, PixelBuffer image, bool select)
		{
			if(index < 0 || index >= labels.Length)
			{
				throw new InvalidArgumentException();
			}
			if(image == null && !HasItemDecoration(index))
			{
				return;
			}
			this.Show();
			items[index].SetImageKeepLayer(image);
			if(image != null || select)
			{
				this.SelectItem(index,true);
			}
			else
			{
				this.SelectItem(index,false);
			}
			image=null;
			this.Arrange();
		}
		/// <summary>
		/// Same flow as SetItemDecorationTimed, except the widget is updated through ApplyImage.
		/// </summary>
		internal void SetItemDecorationTimedPlain(int index, PixelBuffer image, uint layer, bool select)
		{
			if(index < 0 || index >= labels.Length)
			{
				throw new InvalidArgumentException();
			}
			if(image == null && !HasItemDecoration(index))
			{
				return;
			}
			this.Show();
			items[index].ApplyImage(image,layer);
			if(image != null || select)
			{
				this.SelectItem(index,true);
			}
			else
			{
				this.SelectItem(index,false);
			}
			image=null;
			this.Arrange();
		}
		internal bool HasItemDecoration(int index)
		{
			if(index < 0 || index >= labels.Length)
			{
				throw new InvalidArgumentException();
			}
			return items[index].HasImage();
		}
		/// <summary>
		/// Finds the calling widget's position in items by reference and passes that index to the
		/// handler; with no handler the action is ignored.
		/// </summary>
		private void OnWidgetAction(Widget widget)
		{
			if(itemSelected != null)
			{
				for(int index=0;index<items.Length;index++)
				{
					if(items[index] == widget)
					{
						this.itemSelected(index);
						return;
					}
				}
				// A widget that is not in items cannot be mapped to an index.
				throw new InvalidStateException();
			}
		}
		public new Point Location()
		{
			return base.Location;
		}
		public Size ElementSize()
		{
			return base.Size;
		}
		public void SetLocation(Point location)
		{
			base.Location=location;
		}
		/// <summary>
		/// Width and height are applied separately, each through its own validating setter, inside
		/// one suspension.
		/// </summary>
		public void SetSize(Size size)
		{
			if(size.Width != Width() || size.Height != Height())
			{
				this.Show();
				this.SetLeft(size.Width);
				this.SetTop(size.Height);
				this.Arrange();
			}
		}
		/// <summary>
		/// The strip may not become narrower than one item.
		/// </summary>
		public void SetLeft(int value)
		{
			if(value < itemSize.Width)
			{
				throw new InvalidArgumentException();
			}
			if(value != Width())
			{
				this.Show();
				base.Width=value;
				this.Arrange();
			}
		}
		/// <summary>
		/// The height must equal the item height exactly; any other value throws.
		/// </summary>
		public void SetTop(int value)
		{
			if(value != itemSize.Height)
			{
				throw new InvalidArgumentException();
			}
			if(value != Height())
			{
				this.Show();
				base.Height=value;
				this.Arrange();
			}
		}
		/// <summary>
		/// Forces the width up to at least one item and the height to exactly the item height. Each
		/// correction re-enters this method through the setter and returns without calling the base
		/// handler at this level.
		/// </summary>
		protected override sealed void OnSizeChanged(EventArgs e)
		{
			if(Width() < itemSize.Width)
			{
				this.SetLeft(itemSize.Width);
				return;
			}
			else if(Height() != itemSize.Height)
			{
				this.SetTop(itemSize.Height);
				return;
			}
			// RealignItems indexes items, which can still be incomplete during construction.
			if(!initializing)
			{
				this.RealignItems();
			}
			base.OnSizeChanged(e);
			return;
		}
		public new int Width()
		{
			return base.Width;
		}
		public new int Height()
		{
			return base.Height;
		}
		/// <summary>
		/// Reports the shown flag. Deactivate, Reset, Activate and SetEnabled all drive Visible
		/// through that flag.
		/// </summary>
		public bool IsPressed()
		{
			return shown;
		}
		/// <summary>
		/// Sets shown and makes the control visible; it does nothing if shown is already true.
		/// </summary>
		public void Deactivate()
		{
			if(!shown)
			{
				shown=true;
				Visible=true;
			}
		}
		public void Reset()
		{
			if(shown)
			{
				shown=false;
				Visible=false;
			}
		}
		/// <summary>
		/// Toggles shown: a hidden strip is shown through Deactivate and a shown strip is hidden
		/// through Reset.
		/// </summary>
		public void Activate()
		{
			if(!shown)
			{
				this.Deactivate();
			}
			else
			{
				this.Reset();
			}
		}
		/// <summary>
		/// true leads to Deactivate and false to Reset, so this method drives shown and Visible
		/// rather than the Enabled property.
		/// </summary>
		public void SetEnabled(bool value)
		{
			if(value)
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
			return Enabled;
		}
		public bool IsActive()
		{
			return Visible;
		}
		public bool IsDragging()
		{
			return active;
		}
		/// <summary>
		/// BeginDrag sets active and Enabled to true, EndDrag sets both to false, and Collapse
		/// toggles between the two.
		/// </summary>
		public void BeginDrag()
		{
			if(!active)
			{
				active=true;
				Enabled=true;
			}
		}
		public void EndDrag()
		{
			if(active)
			{
				active=false;
				Enabled=false;
			}
		}
		public void Collapse()
		{
			if(!active)
			{
				this.BeginDrag();
			}
			else
			{
				this.EndDrag();
			}
		}
		/// <summary>
		/// true leads to BeginDrag and false to EndDrag, so this method drives the Enabled property
		/// rather than Visible.
		/// </summary>
		public void SetVisible(bool value)
		{
			if(value)
			{
				this.BeginDrag();
			}
			else
			{
				this.EndDrag();
			}
		}
		/// <summary>
		/// Items are not WinForms child controls; they are painted in OnPaint. Adding a real
		/// control therefore throws after the base handler has run.
		/// </summary>
		protected override sealed void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			throw new InvalidStateException();
		}
		protected override sealed void OnControlRemoved(ControlEventArgs e)
		{
			// Removing a control throws without calling the base handler.
			throw new InvalidStateException();
		}
		/// <summary>
		/// Records which item a non-right double click landed on in lastHit, falling back to the
		/// strip itself. The position comes from the event, or from the last mouse press when the
		/// event carries none.
		/// </summary>
		protected override sealed void OnDoubleClick(EventArgs e)
		{
			MouseEventArgs mouse=null;
			bool hit=false;
			Point point=default(Point);
			// A right-button double click is ignored in both branches.
			if(e is MouseEventArgs)
			{
				mouse=e as MouseEventArgs;
				point.X=mouse.X;
				point.Y=mouse.Y;
				if(mouse.Button == MouseButtons.Right)
				{
					return;
				}
			}
			else if(lastMouse.X >= 0 && lastMouse.Y >= 0)
			{
				point.X=lastMouse.X;
				point.Y=lastMouse.Y;
				if(lastMouse.Button == MouseButtons.Right)
				{
					return;
				}
			}
			else
			{
				throw new InvalidStateException();
			}
			// The item hit last time is tested with IsOver and every other item with IsHit; the
			// first match becomes lastHit.
			hit=false;
			if(items != null)
			{
				for(int index=0;index<items.Length;index++)
				{
					if(lastHit == items[index])
					{
						hit=items[index].IsOver(point);
					}
					else
					{
						hit=items[index].IsHit(point);
					}
					if(hit)
					{
						lastHit=items[index];
						return;
					}
				}
			}
			lastHit=this;
		}
		/// <summary>
		/// Keeps the press position for Click and DoubleClick events that arrive without
		/// coordinates.
		/// </summary>
		protected override sealed void OnMouseDown(MouseEventArgs e)
		{
			lastMouse=new MouseEventArgs(e.Button,e.Clicks,e.X,e.Y,e.Delta);
			base.OnMouseDown(e);
		}
		/// <summary>
		/// Resets to the -1 sentinel after the base handler, marking that no press is pending.
		/// </summary>
		protected override sealed void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			lastMouse=new MouseEventArgs(MouseButtons.Left,1,-1,-1,0);
		}
		/// <summary>
		/// A right click only calls CollapsiblePanel.RouteActivation. Any other click calls it too,
		/// then records the item under the pointer, or the strip itself, in lastHit.
		/// </summary>
		protected override sealed void OnClick(EventArgs e)
		{
			MouseEventArgs mouse=null;
			bool hit=false;
			bool handled=false;
			Point point=default(Point);
			if(e is MouseEventArgs)
			{
				mouse=e as MouseEventArgs;
				point.X=mouse.X;
				point.Y=mouse.Y;
				if(mouse.Button == MouseButtons.Right)
				{
					CollapsiblePanel.RouteActivation(this,ref handled);
					return;
				}
			}
			else if(lastMouse.X >= 0 && lastMouse.Y >= 0)
			{
				point.X=lastMouse.X;
				point.Y=lastMouse.Y;
				if(lastMouse.Button == MouseButtons.Right)
				{
					CollapsiblePanel.RouteActivation(this,ref handled);
					return;
				}
			}
			else
			{
				throw new InvalidStateException();
			}
			CollapsiblePanel.RouteActivation(this,ref handled);
			hit=false;
			if(items != null)
			{
				for(int index=0;index<items.Length;index++)
				{
					hit=items[index].IsHit(point);
					if(hit)
					{
						lastHit=items[index];
						return;
					}
				}
			}
			lastHit=this;
		}
		/// <summary>
		/// The target must be one of the items, or InvalidStateException is thrown. Repainting
		/// happens only when nothing is suspended, the strip is shown and visible, and its parent
		/// reports kind 0.
		/// </summary>
		public void SetHitTarget(IPointerTarget target, bool full)
		{
			bool found=false;
			if(items == null || items.Length == 0)
			{
				throw new InvalidStateException();
			}
			for(int index=0;index<items.Length;index++)
			{
				if(items[index] == target)
				{
					found=true;
					break;
				}
			}
			if(!found)
			{
				throw new InvalidStateException();
			}
			if(suspendCount == 0 && shown && IsActive() && 
				this.Parent != null && 
				((Parent as IControlElement).GetKind() == 0))
			{
				Point start=target.Location();
				// The target is repainted only if it overlaps the strip horizontally: its right
				// edge past 0 and its left edge before Width. full repaints the whole strip,
				// otherwise only the target's rectangle.
				if(start.X+target.Width() > 0)
				{
					Point origin=target.Location();
					if(origin.X < this.Width())
					{
						if(full)
						{
							Invalidate();
						}
						else
						{
							Invalidate(new Rectangle(target.Location().X,target.Location().Y,target.Width(),target.Height()));
						}
					}
				}
			}
		}
		/// <summary>
		/// Each Show needs one matching Arrange. Only the first level calls SuspendLayout, and the
		/// call is passed on to every child so their counters stay in step.
		/// </summary>
		public new void Show()
		{
			suspendCount++;
			if(suspendCount == 1)
			{
				SuspendLayout();
			}
			if(children != null)
			{
				for(int index=0;index<children.Length;index++)
				{
					children[index].Show();
				}
			}
		}
		/// <summary>
		/// Throws if called more often than Show. At depth zero it resumes layout and repaints
		/// under the same shown, visible and parent kind 0 conditions as SetHitTarget.
		/// </summary>
		public void Arrange()
		{
			suspendCount--;
			if(suspendCount < 0)
			{
				throw new InvalidStateException();
			}
			if(children != null)
			{
				for(int index=0;index<children.Length;index++)
				{
					children[index].Arrange();
				}
			}
			if(suspendCount == 0)
			{
				ResumeLayout(true);
				if(shown && IsActive() && 
					this.Parent != null && 
					((Parent as IControlElement).GetKind() == 0))
				{
					Invalidate();
				}
			}
		}
		public void Draw(Graphics graphics, Rectangle clip)
		{}
		/// <summary>
		/// Appends the child, brings its suspension depth up to the strip's own, and records Widget
		/// children in items. Any other kind of child ends in InvalidStateException.
		/// </summary>
		public void SetParent(IControlElement child)
		{
			IControlElement[] previousChildren=null;
			Widget[] previousItems=null;
			int missing=0;
			int extra=0;
			if(child == null)
			{
				throw new InvalidArgumentException();
			}
			if(children == null)
			{
				children=new IControlElement[1];
				children[0]=child;
			}
			else
			{
				previousChildren=children;
				children=new IControlElement[previousChildren.Length+1];
				for(int index=0;index<previousChildren.Length;index++)
				{
					children[index]=previousChildren[index];
				}
				previousChildren=null;
				children[children.Length-1]=child;
			}
			// A child that can render is expected to sit one level deeper than the strip.
			if(child is IDisplayable && (child as IDisplayable).CanRender())
			{
				extra=1;
			}
			// The child's GetKind is its suspension depth. If the strip is at depth 1 and the
			// child can render, the child must reach 2, so a child at 0 gets two Show calls; a
			// child already deeper than expected throws.
			if(suspendCount+extra != child.GetKind())
			{
				missing=suspendCount+extra-child.GetKind();
				if(missing > 0)
				{
					for(int count=0;count<missing;count++)
					{
						child.Show();
					}
				}
				else
				{
					throw new InvalidStateException();
				}
			}
			if(child is Widget)
			{
				if(items == null)
				{
					items=new Widget[1];
					items[0]=child as Widget;
				}
				else
				{
					previousItems=items;
					items=new Widget[previousItems.Length+1];
					for(int index=0;index<previousItems.Length;index++)
					{
						items[index]=previousItems[index];
					}
					previousItems=null;
					items[items.Length-1]=child as Widget;
				}
				return;
			}
			throw new InvalidStateException();
		}
		/// <summary>
		/// Draws nothing while suspended, hidden or invisible. Otherwise it tiles the cached color
		/// bar over the whole strip within the clip rectangle, then lets each item draw itself in
		/// order.
		/// </summary>
		protected override sealed void OnPaint(PaintEventArgs e)
		{
			if(suspendCount == 0 && shown && IsActive())
			{
				if(background != null)
				{
					StripCache.DrawTiled(e.Graphics,e.ClipRectangle,background,0,0,
						this.Width(),this.Height());
				}
				if(items != null)
				{
					for(int index=0;index<items.Length;index++)
					{
						items[index].Draw(e.Graphics,e.ClipRectangle);
					}
				}
			}
		}
		/// <summary>
		/// Left empty because OnPaint covers the full area; with AllPaintingInWmPaint and double
		/// buffering this keeps the background from being erased before painting.
		/// </summary>
		protected override sealed void OnPaintBackground(PaintEventArgs e)
		{}
		/// <summary>
		/// The old color bar is released before a new one is fetched, keeping each StripCache get
		/// paired with one release; an unchanged color skips both steps.
		/// </summary>
		public void SetBackColor(Color color)
		{
			if(BackColor != color)
			{
				BackColor=color;
				StripCache.ReleaseColorBar(background);
				background=StripCache.GetColorBar(color);
				if(suspendCount == 0 && shown && IsActive())
				{
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Reports the Show nesting depth, which SetParent compares against the strip's own depth.
		/// </summary>
		public int GetKind()
		{
			return suspendCount;
		}
		public bool IsLocked()
		{
			return false;
		}
		public bool IsReadOnly()
		{
			return true;
		}
		/// <summary>
		/// The first level saves the current cursor, switches to AppEnvironment.WaitCursor and
		/// sends message 32 to the strip's own handle, which WndProc handles by applying
		/// currentCursor. Nested calls only count, and every child is updated too.
		/// </summary>
		public new void Update()
		{
			waitCount++;
			if(waitCount == 1)
			{
				savedCursor=currentCursor;
				currentCursor=AppEnvironment.WaitCursor;
				if(Handle != System.IntPtr.Zero)
				{
					NativeMethods.SendMessage(
						Handle,32,Handle,(System.IntPtr)1);
				}
			}
			if(children != null)
			{
				for(int index=0;index<children.Length;index++)
				{
					children[index].Update();
				}
			}
		}
		/// <summary>
		/// Mirrors Update: it throws if it is called more often than Update, and when the count
		/// reaches zero it restores the saved cursor and sends message 32 again so the change
		/// shows.
		/// </summary>
		public void Repaint()
		{
			waitCount--;
			if(waitCount < 0)
			{
				throw new InvalidStateException();
			}
			if(children != null)
			{
				for(int index=0;index<children.Length;index++)
				{
					children[index].Repaint();
				}
			}
			if(waitCount == 0)
			{
				currentCursor=savedCursor;
				if(Handle != System.IntPtr.Zero)
				{
					NativeMethods.SendMessage(
						Handle,32,Handle,(System.IntPtr)1);
				}
			}
		}
		/// <summary>
		/// While the wait cursor is active this reports the cursor that will come back afterwards,
		/// so callers never see the wait cursor.
		/// </summary>
		public Cursor GetCursor()
		{
			if(currentCursor == AppEnvironment.WaitCursor)
			{
				return savedCursor;
			}
			return currentCursor;
		}
		/// <summary>
		/// Null and the wait cursor itself are rejected, so the wait state can be entered only
		/// through Update.
		/// </summary>
		public void SetCursor(Cursor cursor)
		{
			if(cursor == (Cursor)null)
			{
				throw new InvalidArgumentException();
			}
			if(cursor == AppEnvironment.WaitCursor)
			{
				throw new InvalidArgumentException();
			}
			// During a wait the new cursor is kept in savedCursor and takes effect when Repaint
			// ends the wait.
			if(currentCursor == AppEnvironment.WaitCursor)
			{
				savedCursor=cursor;
			}
			else
			{
				currentCursor=cursor;
				if(Handle != System.IntPtr.Zero)
				{
					NativeMethods.SendMessage(
						Handle,32,Handle,(System.IntPtr)1);
				}
			}
		}
		public int GetLayer()
		{
			return waitCount;
		}
		/// <summary>
		/// For message 32 the control's Cursor is brought in line with currentCursor before default
		/// processing.
		/// </summary>
		protected override sealed void WndProc(ref Message message)
		{
			int msg=message.Msg;
			if(msg == 32)
			{
				if(Cursor != currentCursor)
				{
					Cursor=currentCursor;
				}
				base.WndProc(ref message);
				return;
			}
			else
			{
				base.WndProc(ref message);
				return;
			}
		}
		/// <summary>
		/// Receives the zero-based position of the item whose widget raised its action.
		/// </summary>
		public delegate void ItemSelectedHandler(int index);
	}
