/*
 * Implements a drawable, clickable element hosted in a parent Control. It keeps a position, a size
 * of at least 1x1, an optional pixel image and a pooled surface bitmap that Render paints at its
 * location. Create overloads fill in defaults and funnel into one private constructor, which sets
 * the widget up inside a Show/Arrange batch and adds it to a static, lock-guarded registry. Each
 * state change sets dirty and, outside a batch and after construction, reports to the host through
 * IClickable.SetHitTarget; Render clears dirty. Hit tests and the Raise methods call one handler
 * from the two handler pairs, gated by the pressed and dragging flags, the host's state and the
 * Update/Repaint busy count.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


#pragma warning disable 1591


internal sealed class Widget : ControlBase, IPointerTarget, IControlElement
{
	public const uint DefaultFlags = 0u;


	/// <summary>
	/// When true, IsHit looks up the owning CollapsiblePanel and routes activation from the host
	/// before it calls the action handler.
	/// </summary>
	bool activatePanel = true;

	/// <summary>
	/// Result of CollapsiblePanel.FindOwningPanel; IsHit looks it up again on each qualifying hit
	/// while it is still null.
	/// </summary>
	CollapsiblePanel owningPanel;

	/// <summary>
	/// Set by each visible change and by the changed flag of surface calls, and cleared only by
	/// Render. MarkDirty and Arrange notify the host only while it is set.
	/// </summary>
	bool dirty;

	/// <summary>
	/// Last rectangle passed to MarkDirty, in image coordinates; a zero-width rectangle means
	/// nothing is marked. Image changes reset it so the next MarkDirty is not skipped as unchanged.
	/// </summary>
	Rectangle markedRegion;

	/// <summary>
	/// Border width in pixels, checked non-negative in the constructor; a frame in frameColor is
	/// drawn on the surface only when it is above zero.
	/// </summary>
	int frameWidth;

	/// <summary>
	/// Silver's ARGB value stored as uint; the constructor overwrites it from borderColor.
	/// </summary>
	uint frameColor = (uint)(Color.Silver.ToArgb());

	/// <summary>
	/// Lets IsHit and IsOver run handlers even while busyCount is above zero.
	/// </summary>
	bool bypassLock;


	/// <summary>
	/// Nesting count of Update/Repaint pairs; while it is above zero the wait cursor is current and
	/// hit handlers are held back unless bypassLock is set.
	/// </summary>
	int busyCount;

	/// <summary>
	/// Cursor to restore when busyCount returns to zero; SetCursor writes here during a busy
	/// period.
	/// </summary>
	Cursor savedCursor = Cursors.Default;

	Cursor currentCursor = Cursors.Default;

	/// <summary>
	/// The constructor rejects actionHandler together with simpleHandler, and eventHandler together
	/// with simpleEventHandler, so each dispatch chain below finds at most one handler of a pair.
	/// </summary>
	WidgetActionHandler actionHandler;

	WidgetSimpleHandler simpleHandler;

	WidgetEventHandler eventHandler;

	WidgetSimpleEventHandler simpleEventHandler;

	/// <summary>
	/// True until the constructor's last step; it suppresses host notifications and the surface
	/// rebuild in Arrange during setup.
	/// </summary>
	bool initializing = true;

	/// <summary>
	/// Set to true by SetEnabled(true) or Deactivate and to false by SetEnabled(false) or Reset;
	/// drawing and every hit test require it.
	/// </summary>
	bool pressed = true;

	/// <summary>
	/// Each dimension stays at least 1: the constructor starts it at 1x1 and SetLeft and SetTop
	/// reject smaller values.
	/// </summary>
	Size size;

	/// <summary>
	/// Set by SetVisible(true) or BeginDrag and cleared by SetVisible(false) or EndDrag; IsHit,
	/// IsOver, RaiseClick and RaiseDefaultAction dispatch only while it is true.
	/// </summary>
	bool dragging = true;

	/// <summary>
	/// Owned by the widget, so ApplyImage disposes it when it is replaced or cleared. ApplyImage
	/// creates the surface before storing an image, so the surface exists whenever this is set.
	/// </summary>
	PixelBuffer image;

	/// <summary>
	/// Bitmap that Render paints. It is created at the widget's size with format 9u on first need,
	/// and RebuildSurface resizes it when the size changes.
	/// </summary>
	PooledBitmap surface;

	/// <summary>
	/// Mode flags the surface operations receive for the image; ApplyImage compares them with
	/// surfaceMode to choose how to redraw.
	/// </summary>
	uint imageMode;

	uint surfaceMode;

	/// <summary>
	/// Parent from the constructor, cast to Control. It is also cast to IClickable for
	/// notifications and to IControlElement for IsEnabled and IsActive, so it must implement both.
	/// </summary>
	Control host;

	Point location;

	/// <summary>
	/// Nesting depth of Show/Arrange batches; host notifications and surface rebuilds happen only
	/// at zero.
	/// </summary>
	int updateDepth;

	string text = string.Empty;

	static CriticalLock registryLock;

	/// <summary>
	/// Each constructed widget, guarded by registryLock; null slots are free and the array grows by
	/// 1024 when none is left.
	/// </summary>
	static Widget[] registry;


	/// <summary>
	/// Starts the registry with 1024 empty slots.
	/// </summary>
	static Widget()    
	{
		registryLock = new CriticalLock();
		registry = new Widget[1024];
		for(int i = 0; i < registry.Length; i++) {
			registry[i] = null;
		}
	}


	/// <summary>
	/// Defaults used by the shorter overloads: visible, enabled, empty caption, no border, silver
	/// border colour, panel activation on and no handlers.
	/// </summary>
	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			(WidgetActionHandler)null,
			(WidgetEventHandler)null,
			true,
			true,
			string.Empty,
			0,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetActionHandler onAction,
	WidgetEventHandler onEvent	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			true,
			true,
			string.Empty,
			0,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetActionHandler onAction,
	WidgetEventHandler onEvent,
	bool visible	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			true,
			string.Empty,
			0,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetActionHandler onAction,
	WidgetEventHandler onEvent,
	bool visible,
	bool enabled	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			enabled,
			string.Empty,
			0,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetActionHandler onAction,
	WidgetEventHandler onEvent,
	bool visible,
	bool enabled,
	string caption	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			enabled,
			caption,
			0,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetActionHandler onAction,
	WidgetEventHandler onEvent,
	bool visible,
	bool enabled,
	string caption,
	int borderWidth	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			enabled,
			caption,
			borderWidth,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetActionHandler onAction,
	WidgetEventHandler onEvent,
	bool visible,
	bool enabled,
	string caption,
	int borderWidth,
	Color borderColor	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			enabled,
			caption,
			borderWidth,
			borderColor,
			true );
	 }


	/// <summary>
	/// Each action/event overload ends here. A null parent throws before anything is built, and the
	/// parent's SetParent receives the widget only after it is constructed and registered.
	/// </summary>
	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetActionHandler onAction,
	WidgetEventHandler onEvent,
	bool visible,
	bool enabled,
	string caption,
	int borderWidth,
	Color borderColor,
	bool activate	    )  
	 {
		 Widget widget;
		 widget = null;
		 if(parent == null) {
			 throw new InvalidArgumentException();
		 }
		 
		 widget = new Widget(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			null,
			null,
			visible,
			enabled,
			caption,
			borderWidth,
			borderColor,
			activate );
		 
		 parent.SetParent(widget);
		 
		 return widget;
	 }


	/// <summary>
	/// Same defaults as the action/event overloads, but for the parameterless handler pair, which
	/// reaches the constructor's simple slots.
	/// </summary>
	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetSimpleHandler onAction,
	WidgetSimpleEventHandler onEvent	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			true,
			true,
			string.Empty,
			0,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetSimpleHandler onAction,
	WidgetSimpleEventHandler onEvent,
	bool visible	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			true,
			string.Empty,
			0,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetSimpleHandler onAction,
	WidgetSimpleEventHandler onEvent,
	bool visible,
	bool enabled	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			enabled,
			string.Empty,
			0,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetSimpleHandler onAction,
	WidgetSimpleEventHandler onEvent,
	bool visible,
	bool enabled,
	string caption	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			enabled,
			caption,
			0,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetSimpleHandler onAction,
	WidgetSimpleEventHandler onEvent,
	bool visible,
	bool enabled,
	string caption,
	int borderWidth	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			enabled,
			caption,
			borderWidth,
			Color.Silver,
			true );
	 }


	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetSimpleHandler onAction,
	WidgetSimpleEventHandler onEvent,
	bool visible,
	bool enabled,
	string caption,
	int borderWidth,
	Color borderColor	    )  
	 {
		 return Create(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			onAction,
			onEvent,
			visible,
			enabled,
			caption,
			borderWidth,
			borderColor,
			true );
	 }


	/// <summary>
	/// Counterpart of the full action/event overload; here the handlers go into the constructor's
	/// simple slots and the action/event slots stay null.
	/// </summary>
	internal static Widget Create(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetSimpleHandler onAction,
	WidgetSimpleEventHandler onEvent,
	bool visible,
	bool enabled,
	string caption,
	int borderWidth,
	Color borderColor,
	bool activate	    )  
	 {
		 Widget widget;
		 widget = null;
		 if(parent == null) {
			 throw new InvalidArgumentException();
		 }
		 
		 widget = new Widget(
			parent,
			imageFlags,
			surfaceFlags,
			position,
			extent,
			null,
			null,
			onAction,
			onEvent,
			visible,
			enabled,
			caption,
			borderWidth,
			borderColor,
			activate );
		 
		 parent.SetParent(widget);
		 
		 return widget;
	 }


	private Widget(
	IControlElement parent,
	uint imageFlags,
	uint surfaceFlags,
	Point position,
	Size extent,
	WidgetActionHandler onAction,
	WidgetEventHandler onEvent,
	WidgetSimpleHandler onSimpleAction,
	WidgetSimpleEventHandler onSimpleEvent,
	bool visible,
	bool enabled,
	string caption,
	int borderWidth,
	Color borderColor,
	bool activate	    )  
	 {
		 // A widget carries at most one handler of each pair, so dispatch never has to pick
		 // between two.
		 if(onAction != null && onSimpleAction != null) {
			 throw new InvalidArgumentException();
		 }
		 
		 if(onEvent != null && onSimpleEvent != null) {
			 throw new InvalidArgumentException();
		 }
		 
		 if(borderWidth < 0) {
			 throw new InvalidArgumentException();
		 }
		 
		 // Opens a batch so the setters below only set dirty instead of each notifying the host;
		 // the Arrange at the end closes it.
		 Show();
		 
		 activatePanel = activate;
		 frameWidth = borderWidth;
		 frameColor = (uint)(borderColor.ToArgb());
		 actionHandler = onAction;
		 simpleHandler = onSimpleAction;
		 eventHandler = onEvent;
		 simpleEventHandler = onSimpleEvent;
		 // Throws InvalidCastException when the parent is not a Control.
		 host = (Control)parent;
		 imageMode = imageFlags;
		 surfaceMode = surfaceFlags;
		 
		 // Starting at 1x1 makes SetSize call SetLeft and SetTop for any other extent. An extent
		 // of exactly 1x1 passes without checks, while a width or height below 1 otherwise throws.
		 size = new Size(
			1,
			1 );
		 
		 SetLocation(position);
		 
		 SetSize(extent);
		 
		 SetVisible(visible);
		 
		 SetEnabled(enabled);
		 
		 text = caption;
		 
		 // initializing is still true, so Arrange closes the batch without building the surface or
		 // notifying; ApplyImage or the first Render creates the surface later.
		 Arrange();
		 
		 Register(this);
		 
		 initializing = false;
	 }


	static void Register(
	Widget widget	    )  
	 {
		 int token;
		 Widget[] previous;
		 if(widget == null) {
			 throw new InvalidArgumentException();
		 }
		 
		 token = 0;
		 previous = null;
		 try {
			 // Spins until TryEnter hands out a non-zero token; Exit needs that same token.
			 do {
				 registryLock.TryEnter(ref token);
				 
			 } while(token == 0);
			 
			 // Registering the same widget twice throws here, but the catch below swallows it, so
			 // the call returns with the registry unchanged.
			 for(int i = 0; i < registry.Length; i++) {
				 if(registry[i] == widget) {
					 throw new InvalidStateException();
				 }
			 }
			 
			 for(int i = 0; i < registry.Length; i++) {
				 if(registry[i] == null) {
					 registry[i] = widget;
					 
					 registryLock.Exit(token);
					 
					 return;
				 }
			 }
			 
			 // No free slot: the registry grows by 1024, e.g. from 1024 to 2048 entries with the
			 // new widget at index 1024, and the old array's references are cleared.
			 previous = registry;
			 
			 registry = new Widget[previous.Length + 1024];
			 for(int i = 0; i < previous.Length; i++) {
				 registry[i] = previous[i];
				 previous[i] = null;
			 }
			 
			 registry[previous.Length] = widget;
			 
			 for(int i = previous.Length + 1; i < registry.Length; i++) {
				 registry[i] = null;
			 }
			 
			 previous = null;
			 
			 registryLock.Exit(token);
			 
		 } catch(Exception)  {
			 // Any exception in the locked section releases the lock if it was taken and is not
			 // passed on.
			 if(token != 0) {
				 registryLock.Exit(token);
			 }
		 }
	 }


	/// <summary>
	/// Marks the whole image: from (0,0) across GetOriginX by GetOriginY, exactly the largest
	/// region MarkDirty accepts. Does nothing without an image.
	/// </summary>
	internal void MarkAllDirty()
	 {
		 if(image == null) {
			 return;
		 }
		 
		 MarkDirty(
			new Rectangle(
			   0,
			   0,
			   image.GetOriginX(),
			   image.GetOriginY() ) );
	 }


	/// <summary>
	/// Moves the marked rectangle. It redraws the old and the new region on the surface, shifted to
	/// centre the image on the surface. A positive region must lie fully inside the image, and a
	/// 0x0 region clears the mark.
	/// </summary>
	internal void MarkDirty(
	Rectangle region	    )  
	 {
		 int offsetX;
		 int offsetY;
		 bool changed;
		 offsetX = 0;
		 offsetY = 0;
		 changed = false;
		 // For a 100x80 image, (90,0,10,5) is accepted, but (90,0,11,5) throws because 90+11
		 // exceeds 100.
		 if(region.Width > 0 &&
		    region.Height > 0) {
			 if(image == null) {
				 throw new InvalidArgumentException();
			 }
			 
			 if(region.X < 0 ||
			    region.X >= image.GetOriginX()) {
				 throw new InvalidArgumentException();
			 }
			 
			 if(region.Y < 0 ||
			    region.Y >= image.GetOriginY()) {
				 throw new InvalidArgumentException();
			 }
			 
			 if(region.X + region.Width > image.GetOriginX()) {
				 throw new InvalidArgumentException();
			 }
			 
			 if(region.Y + region.Height > image.GetOriginY()) {
				 throw new InvalidArgumentException();
			 }
			 
		 } else if(region.Width == 0 &&
		           region.Height != 0) {
			     throw new InvalidArgumentException();
			     
		 } else if(region.Width != 0 &&
		           region.Height == 0) {
			     throw new InvalidArgumentException();
			     
		 } else if(region.Width == 0 &&
		           region.Height == 0) {
			     // A 0x0 region is a no-op when nothing is marked or there is no image.
			     if(markedRegion.Width == 0) {
				     return;
				 }
				 
				 if(image == null) {
					 return;
				 }
		           
		 } else {
			 // Reached only for a negative width or height, e.g. (0,0,-1,5), which throws
			 // InvalidStateException rather than InvalidArgumentException.
			 throw new InvalidStateException();
		 }
		 
		 // An unchanged region leaves the surface and dirty alone.
		 if(markedRegion.Equals(region) != true) {
			 // Rounds half the size difference toward zero both ways. A 100-wide surface with a
			 // 60-wide image gives +20; a 60-wide surface with a 101-wide image gives -(41>>1) =
			 // -20, where shifting -41 directly would give -21.
			 if(surface.GetOriginX() > image.GetOriginX() == true) {
				 offsetX = (surface.GetOriginX() - image.GetOriginX()) >> 1;
				 
			 } else {
				 offsetX = -((image.GetOriginX() - surface.GetOriginX()) >> 1);
			 }
			 
			 if(surface.GetOriginY() > image.GetOriginY() == true) {
				 offsetY = (surface.GetOriginY() - image.GetOriginY()) >> 1;
				 
			 } else {
				 offsetY = -((image.GetOriginY() - surface.GetOriginY()) >> 1);
			 }
			 
			 // The old mark is redrawn first, then the new one. Both calls share changed, which is
			 // ORed into dirty, and a failed call throws.
			 if(markedRegion.Width > 0) {
				 if(surface.TryInvokeFiveIntsRefBool(
					markedRegion.X + offsetX,
					markedRegion.Y + offsetY,
					markedRegion.Width,
					markedRegion.Height,
					1,
					ref changed ) == false) {
					 throw new InvalidStateException();
				 }
				 
				 dirty = changed || dirty;
			 }
			 
			 if(region.Width > 0) {
				 if(surface.TryInvokeFiveIntsRefBool(
					region.X + offsetX,
					region.Y + offsetY,
					region.Width,
					region.Height,
					1,
					ref changed ) == false) {
					 throw new InvalidStateException();
				 }
				 
				 dirty = changed || dirty;
			 }
			 
			 markedRegion = region;
			 
			 // Notifies with false only if something changed, and only outside a batch or
			 // construction, while pressed and on an active host.
			 if(dirty == true &&
			    updateDepth == 0 &&
			    pressed == true &&
			    IsActive() == true &&
			    initializing == false) {
				 ((IClickable)host).SetHitTarget(
					this,
					false );
			 }
		 }
	 }


	public void SetBypassLock(
	bool value	    )  
	 {
		 bypassLock = value;
	 }


	public string GetText()
	 {
		 return text;
	 }


	public Point Location()
	 {
		 return location;
	 }


	/// <summary>
	/// Returns Desaturate(9u) of the current image, the same call SetImage stores, or null when
	/// there is no image.
	/// </summary>
	internal PixelBuffer CopyPixelBuffer()
	 {
		 if(image == null) {
			 return null;
		 }
		 
		 return image.Desaturate( 9u );
	 }


	public Size ElementSize()
	 {
		 return size;
	 }


	/// <summary>
	/// Always sets dirty, even for the same point. The host hears true, the flag used for position
	/// and size changes, under the usual batch, pressed, active and construction guard.
	/// </summary>
	public void SetLocation(
	Point value	    )  
	 {
		 location = value;
		 
		 dirty = true;
		 
		 if(updateDepth == 0 &&
		    pressed == true &&
		    IsActive() == true &&
		    initializing == false) {
			 ((IClickable)host).SetHitTarget(
				this,
				true );
		 }
	 }


	/// <summary>
	/// Acts only when a dimension differs. The outer Show/Arrange holds back the notifications of
	/// SetLeft and SetTop, so both changes end in one rebuild at the final Arrange.
	/// </summary>
	public void SetSize(
	Size value	    )  
	 {
		 if(value.Width != this.Width() ||
		    value.Height != this.Height()) {
			 Show();
			 
			 SetLeft(value.Width);
			 
			 SetTop(value.Height);
			 
			 Arrange();
		 }
	 }


	/// <summary>
	/// Changes the width, and values below 1 throw. Its own Show/Arrange pair lets Arrange rebuild
	/// the surface once the depth is back at zero, and then the host hears true.
	/// </summary>
	public void SetLeft(
	int value	    )  
	 {
		 if(value < 1) {
			 throw new InvalidArgumentException();
		 }
		 
		 if(value != size.Width) {
			 Show();
			 
			 size = new Size(
				 value,
				 size.Height );
			 
			 dirty = true;
			 
			 Arrange();
			 
			 if(updateDepth == 0 &&
			    pressed == true &&
			    IsActive() == true &&
			    initializing == false) {
				 ((IClickable)host).SetHitTarget(
					this,
					true );
			 }
		 }
	 }


	/// <summary>
	/// Height counterpart of SetLeft, with the same rules and order.
	/// </summary>
	public void SetTop(
	int value	    )  
	 {
		 if(value < 1) {
			 throw new InvalidArgumentException();
		 }
		 
		 if(value != size.Height) {
			 Show();
			 
			 size = new Size(
				 size.Width,
				 value );
			 
			 dirty = true;
			 
			 Arrange();
			 
			 if(updateDepth == 0 &&
			    pressed == true &&
			    IsActive() == true &&
			    initializing == false) {
				 ((IClickable)host).SetHitTarget(
					this,
					true );
			 }
		 }
	 }


	public Control GetHostControl()
	 {
		 return host;
	 }


	/// <summary>
	/// Brings the surface to the widget's size. A missing surface is only created, without
	/// notifying, and one of the right size is left alone. Otherwise it is refilled and redrawn
	/// from the image, or from the frame when there is no image.
	/// </summary>
	void RebuildSurface()
	 {
		 bool changed;
		 Rectangle previous;
		 changed = false;
		 previous = new Rectangle(
			0,
			0,
			0,
			0 );
		 
		 if(surface == null) {
			 surface = PooledBitmap.CreateWithFormat(
				9u,
				this.Width(),
				this.Height(),
				surfaceMode );
				
		 } else {
			 if(surface.GetOriginX() != this.Width() ||
			    surface.GetOriginY() != this.Height()) {
				 if(image != null) {
					 surface.ResizeAndFill(
						 9u,
						 this.Width(),
						 this.Height(),
						 surfaceMode );
					 
					 // The false flag is used when the image covers the widget in both dimensions,
					 // and true when it is smaller in either. A 40x200 image on a 50x100 widget
					 // takes true.
					 if(image.GetOriginX() >= this.Width() &&
					    image.GetOriginY() >= this.Height()) {
						 surface.ResizeFrom(
							image,
							false,
							imageMode );
						 
					 } else {
						 surface.ResizeFrom(
							image,
							true,
							imageMode );
					 }
					 
					 // Clearing markedRegion first keeps MarkDirty from skipping the same
					 // rectangle as unchanged, so the mark is redrawn on the resized surface. The
					 // image has not changed, so the rectangle still passes MarkDirty's bounds
					 // checks.
					 if(markedRegion.Width > 0) {
						 previous = markedRegion;
						 markedRegion = new Rectangle(
						    0,
						    0,
						    0,
						    0 );
						 
						 MarkDirty(previous);
					 }
					 
					 dirty = true;
			 
					 if(updateDepth == 0 &&
						pressed == true &&
						IsActive() == true &&
						initializing == false) {
						 ((IClickable)host).SetHitTarget(
							this,
							false );
					 }
					 
				 } else {
					 surface.ResizeAndFill(
						 9u,
						 this.Width(),
						 this.Height(),
						 surfaceMode );
						 
					 // Without an image only the frame is drawn; its changed flag is not read.
					 if(frameWidth > 0) {
					     surface.TryInvokeFourIntsUintRefBool(
						    0,
						    0,
						    this.Width(),
						    this.Height(),
						    frameColor,
						    frameWidth,
						    ref changed );
					 }
					 
					 dirty = true;
			 
					 if(updateDepth == 0 &&
						pressed == true &&
						IsActive() == true &&
						initializing == false) {
						 ((IClickable)host).SetHitTarget(
							this,
							false );
					 }
				 }
			 }
		 }
	 }


	public int Width()
	 {
		 return size.Width;
	 }


	public int Height()
	 {
		 return size.Height;
	 }


	public bool IsPressed()
	 {
		 return pressed;
	 }


	public void Deactivate()
	 {
		 if(pressed == false) {
			 pressed = true;
			 
			 dirty = true;
			 
			 if(updateDepth == 0 &&
			    pressed == true &&
			    IsActive() == true &&
			    initializing == false) {
				 ((IClickable)host).SetHitTarget(
					this,
					false );
			 }
		 }
	 }


	/// <summary>
	/// Clears pressed. The notify guard leaves out the pressed test used elsewhere, because with
	/// pressed now false that test would always fail and the host would never be told.
	/// </summary>
	public void Reset()
	 {
		 if(pressed == true) {
			 pressed = false;
			 
			 dirty = true;
			 
			 if(updateDepth == 0 &&
			    IsActive() == true &&
			    initializing == false) {
				 ((IClickable)host).SetHitTarget(
					this,
					false );
			 }
		 }
	 }


	/// <summary>
	/// Toggles pressed.
	/// </summary>
	public void Activate()
	 {
		 if(pressed == false) {
			 Deactivate();
			 
		 } else {
			 Reset();
		 }
	 }


	public void SetEnabled(
	bool value	    )  
	 {
		 if(value == true) {
			 Deactivate();
			 
		 } else {
			 Reset();
		 }
	 }


	/// <summary>
	/// Enabled and active state come from the host, not from this widget's flags.
	/// </summary>
	public bool IsEnabled()
	 {
		 return ((IControlElement)host).IsEnabled();
	 }


	public bool IsActive()
	 {
		 return ((IControlElement)host).IsActive();
	 }


	public bool IsDragging()
	 {
		 return dragging;
	 }


	public void BeginDrag()
	 {
		 if(dragging == false) {
			 dragging = true;
			 
			 dirty = true;
			 
			 if(updateDepth == 0 &&
			    pressed == true &&
			    IsActive() == true &&
			    initializing == false) {
				 ((IClickable)host).SetHitTarget(
					this,
					false );
			 }
		 }
	 }


	public void EndDrag()
	 {
		 if(dragging == true) {
			 dragging = false;
			 
			 dirty = true;
			 
			 if(updateDepth == 0 &&
			    pressed == true &&
			    IsActive() == true &&
			    initializing == false) {
				 ((IClickable)host).SetHitTarget(
					this,
					false );
			 }
		 }
	 }


	/// <summary>
	/// Toggles dragging through BeginDrag or EndDrag.
	/// </summary>
	public void Collapse()
	 {
		 if(dragging == false) {
			 BeginDrag();
			 
		 } else {
			 EndDrag();
		 }
	 }


	public void SetVisible(
	bool value	    )  
	 {
		 if(value == true) {
			 BeginDrag();
			 
		 } else {
			 EndDrag();
		 }
	 }


	/// <summary>
	/// Bounds test without dispatch. Rectangle.Contains includes the left and top edges but not the
	/// right and bottom, so at (10,10) with size 5x5, (14,14) hits and (15,10) does not. It also
	/// needs pressed and an active host.
	/// </summary>
	internal bool IsHit2(
	Point point	    )  
	 {
		 if(new Rectangle(
		       location.X,
		       location.Y,
		       size.Width,
		       size.Height ).Contains(point) == true) {
			 if(IsPressed() == true &&
			    IsActive() == true) {
				 return true;
			 }
			 
			 return false;
		 }
		 
		 return false;
	 }


	/// <summary>
	/// Returns true for any point inside a pressed widget on an active host, even when nothing
	/// runs. The action handler runs only if dragging is set, the host is enabled, and no busy
	/// period blocks it.
	/// </summary>
	public bool IsHit(
	Point point	    )  
	 {
		 bool routed;
		 routed = false;
		 if(new Rectangle(
		       location.X,
		       location.Y,
		       size.Width,
		       size.Height ).Contains(point) == true) {
			 if(IsPressed() == true &&
			    IsActive() == true) {
				 if(IsDragging() == true &&
				    IsEnabled() == true) {
					 if(busyCount == 0 ||
					    bypassLock == true) {
						 // Activation is routed from the host before the handler runs.
						 if(activatePanel == true &&
						    GetHostControl() != null &&
						    owningPanel == null) {
							 owningPanel = CollapsiblePanel.FindOwningPanel(
								(IControlElement)host );
						 }
						 
						 if(activatePanel == true) {
							 CollapsiblePanel.RouteActivation(
								host,
								ref routed );
						 }
						 
						 if(actionHandler != null) {
							 actionHandler(
								this );
								
						 } else if(simpleHandler != null) {
							 simpleHandler();
						 }
					 }
				 }
				 
				 return true;
			 }
			 
			 return false;
		 }
		 
		 return false;
	 }


	/// <summary>
	/// Same gates and return value as IsHit, without panel routing. It calls the first handler set,
	/// preferring the event handlers and falling back to the action handlers.
	/// </summary>
	public bool IsOver(
	Point point	    )  
	 {
		 if(new Rectangle(
		       location.X,
		       location.Y,
		       size.Width,
		       size.Height ).Contains(point) == true) {
			 if(IsPressed() == true &&
			    IsActive() == true) {
				 if(IsDragging() == true &&
				    IsEnabled() == true) {
					 if(busyCount == 0 ||
					    bypassLock == true) {
						 if(eventHandler != null) {
							 eventHandler(
								this );
								
						 } else if(simpleEventHandler != null) {
							 simpleEventHandler();
						 
						 } else if(actionHandler != null) {
							 actionHandler(
								this );
								
						 } else if(simpleHandler != null) {
							 simpleHandler();
						 }
					 }
				 }
				 
				 return true;
			 }
			 
			 return false;
		 }
		 
		 return false;
	 }


	/// <summary>
	/// Runs the action handler without a bounds test, busy check or IsActive. It needs dragging, an
	/// enabled host and pressed, and returns whether those held.
	/// </summary>
	internal bool RaiseClick()
	 {
		 if(IsDragging() == true &&
		    IsEnabled() == true) {
			 if(IsPressed() == true) {
				 if(actionHandler != null) {
					 actionHandler(
						this );
						
				 } else if(simpleHandler != null) {
					 simpleHandler();
				 }
				 
				 return true;
			 }
			 
			 return false;
		 }
		 
		 return false;
	 }


	/// <summary>
	/// Needs only dragging and an enabled host; pressed and the busy count are ignored.
	/// </summary>
	internal bool RaiseDefaultAction()
	 {
		 if(IsDragging() == true &&
		    IsEnabled() == true) {
			 if(actionHandler != null) {
				 actionHandler(
					this );
					
			 } else if(simpleHandler != null) {
				 simpleHandler();
			 }
			 
			 return true;
		 }
		 
		 return false;
	 }


	/// <summary>
	/// Runs the action handler with no checks at all.
	/// </summary>
	internal void RaiseAction()
	 {
		 if(actionHandler != null) {
			 actionHandler(
				this );
				
		 } else if(simpleHandler != null) {
			 simpleHandler();
		 }
	 }


	/// <summary>
	/// Paints only outside a batch, while pressed, on an active host, and when the clip touches the
	/// widget's bounds.
	/// </summary>
	public void Draw(
	System.Drawing.Graphics graphics,
	System.Drawing.Rectangle clip	    )  
	 {
		 if(updateDepth == 0 &&
		    IsPressed() == true &&
		    IsActive() == true &&
		    clip.IntersectsWith(
		       new Rectangle(
		          new Point(
		             location.X,
		             location.Y ),
		          size ) ) == true) {
			 Render(
				graphics,
				clip );
		 }
	 }


	/// <summary>
	/// Clears dirty even when graphics is null and nothing is painted. On the first draw it creates
	/// the surface at the widget's size, then paints it at the location.
	/// </summary>
	void Render(
	System.Drawing.Graphics graphics,
	System.Drawing.Rectangle clip	    )  
	 {
		 if(updateDepth == 0 &&
		    IsPressed() == true &&
		    IsActive() == true) {
			dirty = false;
			
			if(graphics != null) {
				if(surface == null) {
					RebuildSurface();
				}
				
				surface.PaintTo(
					graphics,
					Location().X,
					Location().Y );
			}
		 }
	 }


	/// <summary>
	/// Stores the result of Desaturate rather than the caller's buffer. A source compatible with
	/// the current image changes nothing, not even the marked region.
	/// </summary>
	internal void SetImage(
	PixelBuffer source	    )  
	 {
		 // A null source clears the current image through ApplyImage, which disposes it and keeps
		 // imageMode.
		 if(source == null) {
			 if(image != null) {
				 ApplyImage(
					null,
					imageMode );
			 }
			 
			 return;
		 }
		 
		 if(image != null) {
			 if(image.IsCompatibleWith(source) == true) {
				 return;
			 }
			 
			 markedRegion = new Rectangle(
				0,
				0,
				0,
				0 );
			 
			 ApplyImage(
				source.Desaturate(9u),
				imageMode );
				
		 } else {
			ApplyImage(
			   source.Desaturate(9u),
			   imageMode );
		 }
	 }


	/// <summary>
	/// Unlike SetImage, it clears the mark every time and applies the given mode. A compatible
	/// source only changes the surface's mode, and a null source with no image only records the
	/// mode.
	/// </summary>
	internal void SetImageWithLayer(
	PixelBuffer source,
	uint mode	    )  
	 {
		 bool changed;
		 changed = false;
		 markedRegion = new Rectangle(
			0,
			0,
			0,
			0 );
		 
		 if(source == null) {
			 if(image != null) {
				 ApplyImage(
					null,
					mode );
				
			 } else {
				 imageMode = mode;
			 }
			 
			 return;
		 }
		 
		 if(image != null) {
			 if(image.IsCompatibleWith(source) == true) {
				 if(imageMode == mode) {
					 return;
				 }
				 
				 // The surface exists because an image does. The call redraws the image extent in
				 // the new mode, and its changed flag decides whether dirty is set.
				 if(surface.TryInvokeWithIntsAndOutFlag(
					image.GetOriginX(),
					image.GetOriginY(),
					mode,
					ref changed ) == false) {
					 throw new InvalidStateException();
				 }
				 
				 imageMode = mode;
				 
				 dirty = changed || dirty;
				 
				 if(dirty == true &&
				    updateDepth == 0 &&
				    pressed == true &&
				    IsActive() == true &&
				    initializing == false) {
					 ((IClickable)host).SetHitTarget(
						this,
						false );
				 }
				 
				 return;
				 
			 } else {
				 ApplyImage(
					source.Desaturate(9u),
					mode );
			 }
			 
		 } else {
			 ApplyImage(
				source.Desaturate(9u),
				mode );
		 }
	 }


	/// <summary>
	/// Passes the caller's buffer without Desaturate, so ApplyImage owns it from here: it disposes
	/// a buffer compatible with the current image and stores any other as the image.
	/// </summary>
	internal void SetImageKeepLayer(
	PixelBuffer source	    )  
	 {
		 ApplyImage(
			source,
			imageMode );
	 }


	/// <summary>
	/// Replaces or clears the image and redraws the surface in the given mode. The mark is always
	/// reset and a missing surface is created. The previous image is disposed when replaced or
	/// cleared, and a compatible source is disposed instead of being stored.
	/// </summary>
	internal void ApplyImage(
	PixelBuffer source,
	uint mode	    )  
	 {
		 int width;
		 int height;
		 bool changed;
		 width = 0;
		 height = 0;
		 changed = false;
		 markedRegion = new Rectangle(
			0,
			0,
			0,
			0 );
		 
		 if(surface == null) {
			 RebuildSurface();
		 }
		 
		 if(image != null) {
			 // A compatible source means only the mode can change, so the surface is redrawn in
			 // the new mode over the image extent and the old image is kept.
			 if(source != null &&
			    image.IsCompatibleWith(source) == true) {
				 
				 source.Dispose();
				 
				 source = null;
				 
				 if(imageMode == mode) {
					 return;
				 }
				 
				 if(surface.TryInvokeWithIntsAndOutFlag(
					image.GetOriginX(),
					image.GetOriginY(),
					mode,
					ref changed ) == false) {
					 throw new InvalidStateException();
				 }
				 
				 imageMode = mode;
				 
				 dirty = changed || dirty;
				 
				 if(dirty == true &&
				    updateDepth == 0 &&
				    pressed == true &&
				    IsActive() == true &&
				    initializing == false) {
					 ((IClickable)host).SetHitTarget(
						this,
						false );
				 }
				 
				 return;
				 
			 } else {
				 // The old image extent clamped to the surface: a 300x50 image on a 200x100
				 // surface gives 200x50. This size goes to TryInvokeWithOptionalTarget or
				 // TryInvokeWithIntsAndFlags below when the mode stays the same.
				 width = image.GetOriginX();
				 
				 height = image.GetOriginY();
				 
				 if(width > surface.GetOriginX()) {
					 width = surface.GetOriginX();
				 }
				 
				 if(height > surface.GetOriginY()) {
					 height = surface.GetOriginY();
				 }
				 
				 image.Dispose();
				 
				 image = null;
			 }
			 
		 } else {
			 if(source == null) {
				 imageMode = mode;
				 
				 return;
			 }
			 
			 // A width of 0 records that no image was replaced, which selects the fresh-image
			 // branch below.
			 width = 0;
			 
			 height = 0;
		 }
		 
		 if(source != null) {
			 image = source;
			 
			 // Replacing an image: one that covers the widget uses ResizeFrom with false. A
			 // smaller one keeps the mode and passes the clamped old extent, or on a mode change
			 // uses ResizeFrom with true.
			 if(width != 0) {
				 if(image.GetOriginX() >= this.Width() &&
				    image.GetOriginY() >= this.Height()) {
					 imageMode = mode;
					 
					 surface.ResizeFrom(
						image,
						false,
						imageMode );
						
				 } else {
					 if(mode == imageMode) {
						 surface.TryInvokeWithOptionalTarget(
							image,
							imageMode,
							width,
							height );
						 
					 } else {
						 imageMode = mode;
						 
						 surface.ResizeFrom(
							image,
							true,
							imageMode );
					 }
				 }
				 
				 dirty = true;
				 
				 if(updateDepth == 0 &&
					pressed == true &&
					IsActive() == true &&
					initializing == false) {
					 ((IClickable)host).SetHitTarget(
						this,
						false );
				 }
				 
				 return;
				 
			 } else {
				 // No image replaced: the frame is drawn and ResizeFrom gets false only when both
				 // the old and the new mode equal surfaceMode. Any other combination takes true
				 // and draws no frame here.
				 if(imageMode == surfaceMode) {
					 imageMode = mode;
					 
					 if(imageMode == surfaceMode) {
						 if(frameWidth > 0) {
						     surface.TryInvokeFourIntsUintRefBool(
							    0,
							    0,
							    this.Width(),
							    this.Height(),
							    frameColor,
							    frameWidth,
							    ref changed );
						 }
						 
						 surface.ResizeFrom(
							image,
							false,
							imageMode );
							
					 } else {
						 surface.ResizeFrom(
							image,
							true,
							imageMode );
					 }
					 
				 } else {
					 imageMode = mode;
					 
					 surface.ResizeFrom(
						image,
						true,
						imageMode );
				 }
		 
				 dirty = true;
				 
				 if(updateDepth == 0 &&
					pressed == true &&
					IsActive() == true &&
					initializing == false) {
					 ((IClickable)host).SetHitTarget(
						this,
						false );
				 }
				 
				 return;
			 }
		 }
		 
		 // Reached only when an existing image is cleared. If the mode stays equal to surfaceMode,
		 // only the clamped old extent is passed, with false; otherwise the whole widget, with
		 // true. The frame is then redrawn if there is one.
		 if(surfaceMode == imageMode) {
			 imageMode = mode;
			 
			 if(surfaceMode == imageMode) {
				 surface.TryInvokeWithIntsAndFlags(
					width,
					height,
					false,
					surfaceMode );
					
			 } else {
				 surface.TryInvokeWithIntsAndFlags(
					this.Width(),
					this.Height(),
					true,
					surfaceMode );
			 }
			 
		 } else {
			 imageMode = mode;
			 
			 surface.TryInvokeWithIntsAndFlags(
				this.Width(),
				this.Height(),
				true,
				surfaceMode );
		 }
		 
		if(frameWidth > 0) {
		    surface.TryInvokeFourIntsUintRefBool(
			    0,
			    0,
			    this.Width(),
			    this.Height(),
			    frameColor,
			    frameWidth,
			    ref changed );
		}
		 
		dirty = true;
		 
		if(updateDepth == 0 &&
		   pressed == true &&
		   IsActive() == true &&
		   initializing == false) {
			((IClickable)host).SetHitTarget(
			   this,
			   false );
		}
	 }


	internal bool HasImage()
	 {
		 if(image != null) {
			 return true;
		 }
		 
		 return false;
	 }


	/// <summary>
	/// Opens a batch; calls nest, and each must be matched by an Arrange.
	/// </summary>
	public void Show()
	 {
		 updateDepth++;
	 }


	/// <summary>
	/// Closes a batch, and more Arrange than Show calls throw. At depth zero with changes pending,
	/// a missing or wrongly sized surface is rebuilt; otherwise the host hears false. dirty stays
	/// set until Render. Show, SetLocation, SetLeft(50), Arrange gives one rebuild and no per-call
	/// notifications.
	/// </summary>
	public void Arrange()
	 {
		 updateDepth--;
		 
		 if(updateDepth < 0) {
			 throw new InvalidStateException();
		 }
		 
		 if(updateDepth == 0 &&
		    dirty == true &&
		    initializing == false) {
			 if(surface == null ||
			    surface.GetOriginX() != this.Width() ||
			    surface.GetOriginY() != this.Height()) {
				 RebuildSurface();
				 
			 } else {
				 if(pressed == true &&
				    IsActive() == true) {
					((IClickable)host).SetHitTarget(
						this,
						false );
				 }
			 }
		 }
	 }


	public void SetParent(
	IControlElement parent	    )  
	 {
		 // Always throws InvalidStateException, whatever element is passed.
		 throw new InvalidStateException();
	 }


	public void SetBackColor(
	Color color	    )  
	 {
	 }


	/// <summary>
	/// Returns the Show/Arrange depth.
	/// </summary>
	public int GetKind()
	 {
		 return updateDepth;
	 }


	/// <summary>
	/// True only when the location is exactly (0,0); IsReadOnly applies the same test.
	/// </summary>
	public bool IsLocked()
	 {
		 Point origin;
		 origin = Location();
		 if(origin.X == 0) {
			 if(Location().Y == 0) {
				 return true;
			 }
		 }
		 
		 return false;
	 }


	public bool IsReadOnly()
	 {
		 Point origin;
		 origin = Location();
		 if(origin.X == 0) {
			 if(Location().Y == 0) {
				 return true;
			 }
		 }
		 
		 return false;
	 }


	/// <summary>
	/// Starts or nests a busy period, and only the first call saves the cursor and switches to the
	/// wait cursor. Update, Update, Repaint leaves busyCount at 1 with the wait cursor still
	/// current; the next Repaint restores the saved one.
	/// </summary>
	public void Update()
	 {
		 busyCount++;
		 
		 if(busyCount == 1) {
			 savedCursor = currentCursor;
			 
			 currentCursor = AppEnvironment.WaitCursor;
		 }
	 }


	/// <summary>
	/// Ends one busy period. Going below zero throws, and reaching zero restores the saved cursor.
	/// </summary>
	public void Repaint()
	 {
		 busyCount--;
		 
		 if(busyCount < 0) {
			 throw new InvalidStateException();
		 }
		 
		 if(busyCount == 0) {
			 currentCursor = savedCursor;
		 }
	 }


	/// <summary>
	/// While busy, reports the cursor that Repaint will restore rather than the wait cursor.
	/// </summary>
	public Cursor GetCursor()
	 {
		 if(currentCursor == AppEnvironment.WaitCursor) {
			 return savedCursor;
		 }
		 
		 return currentCursor;
	 }


	/// <summary>
	/// Null and the wait cursor are rejected, so a saved cursor is never the wait cursor. During a
	/// busy period the new cursor is kept for restoring and does not replace the wait cursor.
	/// </summary>
	public void SetCursor(
	Cursor cursor	    )  
	 {
		 if(cursor == (Cursor)null) {
			 throw new InvalidArgumentException();
		 }
		 
		 if(cursor == AppEnvironment.WaitCursor) {
			 throw new InvalidArgumentException();
		 }
		 
		 if(currentCursor == AppEnvironment.WaitCursor) {
			 savedCursor = cursor;
			 
		 } else {
			 currentCursor = cursor;
		 }
	 }


	/// <summary>
	/// Returns busyCount.
	/// </summary>
	public int GetLayer()
	 {
		 return busyCount;
	 }


	/// <summary>
	/// The sender-taking and parameterless forms are alternatives; the constructor allows only one
	/// form per pair.
	/// </summary>
	public delegate void WidgetActionHandler(
	    Widget sender );

	public delegate void WidgetSimpleHandler();

	public delegate void WidgetEventHandler(
	    Widget sender );

	public delegate void WidgetSimpleEventHandler();


}


#pragma warning restore 1591
