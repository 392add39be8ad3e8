/*
 * Implements a 15-cell image picker drawn into an off-screen canvas. Fifteen same-sized source
 * frames are laid out in 3 columns by 5 rows and scaled to a common cell size when needed, and the
 * selected cell (frameIndex = row*3 + column) is marked with HighlightCell. Pointer input through
 * IsHit and IsOver is mapped to a cell by SelectCellAt, which calls SetFrameIndex, which in turn
 * notifies the owning CollapsiblePanel and the click handler when a panel is found. Setters mark
 * needsRepaint and report to the host through IClickable.SetHitTarget unless suspended by
 * Show/Arrange nesting or still initializing. Each constructed instance is added to a static,
 * lock-guarded registry, and Update/Repaint nest a busy state that swaps in a wait cursor.
 */
using System.Drawing;
using System.Windows.Forms;
using System;

internal sealed class TileButton : ControlBase , IPointerTarget , IControlElement {
	public const uint DefaultFlags = 0;

	/// <summary>
	/// Found lazily by CollapsiblePanel.FindOwningPanel and cached; it is assigned only in
	/// NotifyOwner and IsHit, both guarded by routeToPanel, and NotifyOwner does its panel count,
	/// click handler and section activation only when it is non-null.
	/// </summary>
	private CollapsiblePanel owningPanel;

	/// <summary>
	/// When true, IsHit and IsOver still select cells while busyCount is above zero.
	/// </summary>
	private bool acceptWhileBusy;

	/// <summary>
	/// Set by every change that affects the picture and cleared only in Render; Arrange uses it to
	/// decide whether to rebuild or report when the suspend count returns to zero.
	/// </summary>
	private bool needsRepaint;

	/// <summary>
	/// Nesting depth of Update/Repaint; 0 means not busy.
	/// </summary>
	private int busyCount;

	public delegate void ClickHandler(TileButton button);
	/// <summary>
	/// Invoked by NotifyOwner after the owning panel counts the entry; null means no callback.
	/// </summary>
	private ClickHandler clickHandler;

	/// <summary>
	/// The parent passed to Create, cast to Control here and to IControlElement and IClickable
	/// where used, so the parent must implement all three or those casts throw
	/// InvalidCastException.
	/// </summary>
	private Control host;

	/// <summary>
	/// Bitmap the button paints from; null until the first Render, RebuildCanvas or ApplyFrames,
	/// and kept at Width() by Height() as reported by GetOriginX/GetOriginY.
	/// </summary>
	private PooledBitmap canvas;

	/// <summary>
	/// Colour passed to every canvas create, resize, fill and stamp call; only the constructor
	/// assigns it.
	/// </summary>
	private uint fillColor;

	/// <summary>
	/// Nesting depth of Show/Arrange; non-zero suppresses host notification, drawing and canvas
	/// rebuilds.
	/// </summary>
	private int suspendCount;

	/// <summary>
	/// Left edges of the three cell columns in canvas pixels, written by TryDispatchTenRefsPaired;
	/// SelectCellAt tests column2X first, so it expects column0X &lt;= column1X &lt;= column2X.
	/// </summary>
	private int column0X;

	private int column1X;

	private int column2X;

	/// <summary>
	/// Top edges of the five cell rows, written together with the columns; row4Y is the bottom row
	/// and is tested first.
	/// </summary>
	private int row0Y;

	private int row1Y;

	private int row2Y;

	private int row3Y;

	private int row4Y;

	/// <summary>
	/// Selected cell as row*3 + column, so 7 is column 1 of row 2; -1 means none and is only
	/// reached through SetFrameIndex with allowNoFrame. It starts at 0, so cell 0 is highlighted as
	/// soon as frames are applied.
	/// </summary>
	private int frameIndex;

	/// <summary>
	/// Lets SetFrameIndex treat an index outside 0..14 as clearing the selection instead of
	/// throwing.
	/// </summary>
	private bool allowNoFrame;

	/// <summary>
	/// Guards registry across threads; Register spins on TryEnter until it hands back a non-zero
	/// token.
	/// </summary>
	private static CriticalLock registryLock = new CriticalLock();

	/// <summary>
	/// Holds every registered instance, with free slots null; Register grows it by 1024 when no
	/// slot is free.
	/// </summary>
	private static TileButton[] registry = new TileButton[1024];

	static TileButton() {
		for ( int index = 0;
			  index < registry.Length;
			  index++ ) {
		 registry[index] = null; 
		}
	}

	/// <summary>
	/// When true the button looks up its owning panel and routes activations to it; when false
	/// owningPanel stays null, so NotifyOwner never runs clickHandler.
	/// </summary>
	private bool routeToPanel=true;

	/// <summary>
	/// Cursor restored when busyCount returns to 0, and the one GetCursor reports while busy.
	/// </summary>
	private Cursor savedCursor=Cursors.Default;

	private Cursor cursor=Cursors.Default;

	/// <summary>
	/// True until the constructor's last step; while set, setters skip SetHitTarget and Arrange
	/// skips rebuilds, so construction builds no canvas.
	/// </summary>
	private bool initializing=true;

	/// <summary>
	/// Returned by IsPressed; Deactivate sets it true and Reset false. Drawing and hit tests
	/// require it, as do most host notifications.
	/// </summary>
	private bool enabled=true;

	/// <summary>
	/// The constructor sets 1x1 before SetSize so that any other extent registers as a change.
	/// </summary>
	private Size size = new Size();

	/// <summary>
	/// Returned by IsDragging; IsHit and IsOver select a cell only while it is true, but Draw does
	/// not check it.
	/// </summary>
	private bool visible = true;

	/// <summary>
	/// The 15 source images, all the same size; frames[0] == null means nothing is loaded, and all
	/// slots are filled or cleared together.
	/// </summary>
	private PixelBuffer[] frames = new PixelBuffer[15];

	/// <summary>
	/// Images stamped into the cells: either the same object as frames[i] when the source already
	/// matches the cell size, or a separate scaled buffer. HighlightCell and SelectCellAt take the
	/// cell size from scaledFrames[0].
	/// </summary>
	private PixelBuffer[] scaledFrames = new PixelBuffer[15];

	/// <summary>
	/// Scaled buffers parked when a slot starts using its source directly or its frame is replaced,
	/// so a later rescale can stamp into them with StampMasked instead of allocating with Contrast.
	/// </summary>
	private PixelBuffer[] spareFrames = new PixelBuffer[15];

	/// <summary>
	/// Top-left of the button in host coordinates; Render paints the canvas here and hit tests
	/// subtract it.
	/// </summary>
	private Point location = new Point();

	/// <summary>
	/// These shortcuts fill the remaining Create arguments with true: visible, enabled and routed
	/// to the owning panel.
	/// </summary>
	internal static TileButton CreateDefault(IControlElement parent , uint color , Point origin , Size extent) { 
		return Create(parent , color , origin , extent , null , true , true , true); 
	}

	internal static TileButton CreateWithHandler(IControlElement parent , uint color , Point origin , Size extent , ClickHandler handler) { 
		return Create(parent , color , origin , extent , handler , true , true , true); 
	}

	internal static TileButton CreateWithVisibility(IControlElement parent , uint color , Point origin , Size extent , ClickHandler handler , bool isVisible) { 
		return Create(parent , color , origin , extent , handler , isVisible , true , true); 
	}

	internal static TileButton CreateWithState(IControlElement parent , uint color , Point origin , Size extent , ClickHandler handler , bool isVisible , bool isEnabled) { 
		return Create(parent , color , origin , extent , handler , isVisible , isEnabled , true); 
	}

	/// <summary>
	/// A null parent throws before anything is built; after construction, which already registers
	/// the button, the parent is told about its new child through SetParent.
	/// </summary>
	internal static TileButton Create(IControlElement parent , uint color , Point origin , Size extent , ClickHandler handler , bool isVisible , bool isEnabled , bool route) {
	TileButton button=null;

		if ( parent == null )
		{ throw new InvalidArgumentException(); }

		button = new TileButton( parent , color , origin , extent , handler , isVisible , isEnabled , route );
		parent.SetParent( button );

		return( button );
	}

	/// <summary>
	/// All setup runs between one Show and one Arrange so the intermediate setters do not notify
	/// the host; initializing is still true at that Arrange, so the first Render builds the canvas.
	/// </summary>
	private TileButton( IControlElement parent , uint color , Point origin , Size extent , ClickHandler handler , bool isVisible , bool isEnabled , bool route){
		this.Show( );

		clickHandler = handler;

		host = (Control)( parent );

		fillColor = color;

		routeToPanel = route;

		// With an extent of exactly 1x1, SetSize sees no change; a zero or negative dimension
		// throws from SetLeft or SetTop.
		size = new Size( 1 , 1 );

		this.SetLocation( origin );
		this.SetSize( extent );

		this.SetVisible( isVisible );

		this.SetEnabled( isEnabled );

		this.Arrange( );

		Register( this );

		initializing=false;
	}

	/// <summary>
	/// Puts the button in the first free registry slot, or grows the array by 1024 and uses slot
	/// old.Length; with all 1024 slots full, the array becomes 2048 long and the button lands in
	/// slot 1024.
	/// </summary>
	private static void Register( TileButton button){
	int token=0;
	TileButton[] old=null;
	int index;
		if ( button==null )
		{ throw new InvalidArgumentException(); }

		try
		{
			// Spins without sleeping until the lock returns a non-zero token; the token also tells
			// the catch block whether the lock is held.
			do{
				registryLock.TryEnter( ref token );
			}while ( token==0 );

			for ( index=0;
				  index<registry.Length;
				  index++ ) {
				 // The object casts make this a reference comparison; a duplicate throws, and the
				 // catch below absorbs it.
				 if ( (object)(registry[index])==(object)(button) ) { throw new InvalidStateException(); } 
			}

			for ( index=0;
				  index<registry.Length;
				  index++ ) {
				// The lock is released on this early return as well as at the end.
				if ( registry[index]==null ) { registry[index]=button; registryLock.Exit( token ); return; }
			}

			old = registry;

			registry = new TileButton[old.Length+1024];

			for ( index=0;
				  index<old.Length;
				  index++ ) {
				registry[index]=old[index];
				// The old array's slots are cleared after each entry is copied into the new one.
				old[index]=null;
			}

			registry[old.Length]=button;

			for ( index=old.Length+1;
				  index<registry.Length;
				  index++ ) {
				registry[index]=null;
			}

			old=null;

			registryLock.Exit( token );
		}catch ( Exception ) {
			if ( token != 0 ) {
				registryLock.Exit( token );
			}
		}
	}

	public Point Location() { 
		return( location );
	}

	/// <summary>
	/// The index is unsigned, so only the upper bound is checked; the caller gets null when nothing
	/// is loaded, otherwise Desaturate(8)'s result rather than the stored buffer.
	/// </summary>
	internal PixelBuffer GetFrame( uint index ){
		if ( index>=frames.Length )
		{ throw new InvalidArgumentException(); }

		if ( frames[(int)(index)]==null )
		{ return( null ); }

		return( frames[(int)(index)].Desaturate( 8 ) );
	}

	public Size ElementSize() { 
		return( size );
	}

	internal int GetFrameIndex( ) {
		return( frameIndex );
	}

	/// <summary>
	/// Resolves the owning panel on first use. Only when a panel exists does it count the entry,
	/// run the click handler and activate the host's section, in that order.
	/// </summary>
	private void NotifyOwner( ) {
		if ( routeToPanel && GetHost( )!=null && owningPanel==null )
		{ owningPanel=CollapsiblePanel.FindOwningPanel((IControlElement)(host)); }

		if ( owningPanel != null ) {
			owningPanel.CountPopupEntry( );

			if ( clickHandler!=null )
			{ clickHandler(this); }

			TitledStackPanel.ActivateSection((IControlElement)(host));
		} 
	}

	/// <summary>
	/// Marks the cell at frameIndex on the canvas, with column frameIndex % 3 and row frameIndex /
	/// 3, so case 10 uses column1X and row3Y. The cell size comes from scaledFrames[0], which
	/// callers check or have just filled; a failed canvas call or an index outside 0..14 throws
	/// InvalidStateException.
	/// </summary>
	private void HighlightCell( ) {
	bool changed=false;

		switch( frameIndex ) {
			case 0:
				 // GetOriginX/GetOriginY act as the cell width and height here, as throughout this
				 // class.
				 if ( !canvas.TryInvokeFiveIntsRefBool( column0X , row0Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 1:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column1X , row0Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 2:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column2X , row0Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 3:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column0X , row1Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 4:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column1X , row1Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 5:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column2X , row1Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 6:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column0X , row2Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 7:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column1X , row2Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 8:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column2X , row2Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 9:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column0X , row3Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 10:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column1X , row3Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 11:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column2X , row3Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 12:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column0X , row4Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 13:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column1X , row4Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			case 14:
				 if ( !canvas.TryInvokeFiveIntsRefBool( column2X , row4Y , scaledFrames[0].GetOriginX( ) , scaledFrames[0].GetOriginY( ) , (byte)(2) , ref changed ) )
				 { throw new InvalidStateException(); }

				 break;

			default:
				 throw new InvalidStateException();
		}
	}

	/// <summary>
	/// Moves the selection. When scaled frames exist, the old cell gets HighlightCell before
	/// frameIndex changes and the new cell gets it after, then the host is told; NotifyOwner runs
	/// either way. Passing the current index again does nothing at all, not even NotifyOwner.
	/// </summary>
	internal void SetFrameIndex( int index ){
		if ( index>=0 && index<=14 ) {
			if ( index!=frameIndex ) {
				// frameIndex can be -1 here, and then there is no old cell to pass to
				// HighlightCell.
				if ( scaledFrames[0]!=null && frameIndex>=0 && frameIndex<=14 ) { 
					this.HighlightCell( );
				}

				frameIndex=index;

				if ( scaledFrames[0]!=null ) {
					this.HighlightCell( );
					needsRepaint=true;
					// The host hears of the change only when not suspended, enabled, host active
					// and past construction; most SetHitTarget calls below use this same test.
					if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
					IClickable target = ( IClickable )(host);

						target.SetHitTarget( this , false );
					}
				}

				this.NotifyOwner( );
			}
		}else {
			// With allowNoFrame, an out-of-range index clears the selection to -1 and still runs
			// NotifyOwner, even when it was already -1. Otherwise, for example, SetFrameIndex(15)
			// throws.
			if ( allowNoFrame==true ) {
				if ( scaledFrames[0]!=null && frameIndex>=0 && frameIndex<=14 ) { 
					this.HighlightCell( );
					needsRepaint=true;
					if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
					IClickable target = ( IClickable )(host);

						target.SetHitTarget( this , false );
					}
				}

				frameIndex=-1;

				this.NotifyOwner( );
			}else
			{ throw new InvalidArgumentException(); }
		}
	}

	/// <summary>
	/// Marks a repaint even when the point is unchanged, and reports with true, as the size setters
	/// do, where content changes pass false.
	/// </summary>
	public void SetLocation( Point value ) { 
		location = value;
		needsRepaint=true;
		if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
		IClickable target = ( IClickable )(host);

			target.SetHitTarget( this , true );
		}
	}

	/// <summary>
	/// Acts only when width or height differs. The outer Show/Arrange pair keeps SetLeft and SetTop
	/// from rebuilding on their own, so at most one rebuild happens, at the outer Arrange. Going
	/// from 40x20 to 60x20, SetLeft(60) changes the width and SetTop(20) does nothing.
	/// </summary>
	public void SetSize( Size value ) { 
		if ( value.Width!=this.Width( ) ||
			 value.Height!=this.Height( )  ) {

			this.Show( );
			this.SetLeft( value.Width );
			this.SetTop( value.Height );
			this.Arrange( );
		}
	}

	/// <summary>
	/// Sets the width; values below 1 throw, and an unchanged value does nothing.
	/// </summary>
	public void SetLeft( int value ) {
		if ( value<1 )
		{ throw new InvalidArgumentException(); }

		if ( value!=size.Width ) {
			this.Show( );
			size = new Size( value , size.Height );
			needsRepaint=true;
			this.Arrange( );
			if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
			IClickable target = ( IClickable )(host);

				target.SetHitTarget( this , true );
			}
		}
	}

	/// <summary>
	/// Sets the height, under the same rules as SetLeft.
	/// </summary>
	public void SetTop( int value ) { 
		if ( value<1 )
		{ throw new InvalidArgumentException(); }

		if ( value!=size.Height ) {
			this.Show( );
			size = new Size( size.Width , value );
			needsRepaint=true;
			this.Arrange( );
			if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
			IClickable target = ( IClickable )(host);

				target.SetHitTarget( this , true );
			}
		}
	}

	public Control GetHost() { 
		return( host );
	}

	/// <summary>
	/// Brings the canvas to Width() by Height(). With no canvas it creates a blank one filled with
	/// fillColor and draws no cells. With a canvas of the wrong size it resizes it, recomputes the
	/// layout from frames[0] when frames are loaded, rescales and stamps all 15 and rehighlights. A
	/// canvas already the right size is left alone.
	/// </summary>
	private void RebuildCanvas() {
	int scaledWidth=0;
	int scaledHeight=0;

		if ( canvas==null ) {
			canvas = PooledBitmap.CreateWithFormat( 9 , this.Width( ) , this.Height( ) , fillColor );

			return;
		}

		if ( canvas.GetOriginX( )!=this.Width( ) ||
			 canvas.GetOriginY( )!=this.Height( ) ) {

			if ( frames[0]!=null ) {
				canvas.ResizeAndFill( (byte)(9) , this.Width( ) , this.Height( ) , fillColor );
				// Writes the cell size into scaledWidth/scaledHeight and the cell positions into
				// the column and row fields for the new canvas size.
				if ( frames[0].TryDispatchTenRefsPaired( canvas.GetOriginX( ) , canvas.GetOriginY( ) , ref scaledWidth , ref scaledHeight , ref column0X , ref column1X , ref column2X , ref row0Y , ref row1Y , ref row2Y , ref row3Y , ref row4Y , (bool)(false) )==false )
				{ throw new InvalidStateException(); }

				// Slot 0 aliases its source, so the frames were being used unscaled.
				if ( (object)(scaledFrames[0])==(object)(frames[0]) ) {
					// Scaled buffers are needed only if the new cell size differs from the
					// sources; parked spares are stamped into, otherwise Contrast allocates, and
					// either failure throws.
					if ( frames[0].GetOriginX( )!=scaledWidth ||
						 frames[0].GetOriginY( )!=scaledHeight ) {

						for ( int index=0;
							  index<frames.Length;
							  index++ ) {
							if ( spareFrames[index]!=null ) {
								scaledFrames[index]=spareFrames[index];
								spareFrames[index]=null;

								if ( frames[index].StampMasked( 8 , (PooledBitmap)(scaledFrames[index]) , scaledWidth , scaledHeight )==false )
								{ throw new InvalidStateException(); }

							}else {
								scaledFrames[index] = frames[index].Contrast( (byte)(8) , scaledWidth , scaledHeight );
								if ( scaledFrames[index]==null )
								{ throw new InvalidStateException();}
							}
						}
					}

					canvas.TryInvokeWithFifteenObjects( scaledFrames[0] , scaledFrames[1] , scaledFrames[2] , scaledFrames[3] , scaledFrames[4] , scaledFrames[5] , scaledFrames[6] , scaledFrames[7] , scaledFrames[8] , scaledFrames[9] , scaledFrames[10] , scaledFrames[11] , scaledFrames[12] , scaledFrames[13] , scaledFrames[14] , (bool)(true) , fillColor );
					if ( frameIndex>=0 && frameIndex<=14)
					{ this.HighlightCell( );}

					needsRepaint=true;
					if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
					IClickable target = ( IClickable )(host);

						target.SetHitTarget( this , false );
					}
					return;
				}else {
					// The frames were already scaled. If the new cell size equals the source size,
					// the scaled buffers are parked and the sources used directly; otherwise each
					// source is stamped again into its existing buffer at the new size.
					if ( scaledWidth!=scaledFrames[0].GetOriginX( ) ||
						scaledHeight!=scaledFrames[0].GetOriginY( ) ) {

						if ( (frames[0].GetOriginX( )==scaledWidth) &&
							 (frames[0].GetOriginY( )==scaledHeight) ) {

							for ( int index=0;
								  index<frames.Length;
								  index++ ) {
								spareFrames[index]=scaledFrames[index];
								scaledFrames[index]=frames[index];
							}
						}else
						{
							for ( int index=0;
								  index<frames.Length;
								  index++ ) {
								if ( frames[index].StampMasked( 8 , (PooledBitmap)(scaledFrames[index]) , scaledWidth , scaledHeight )==false )
								{ throw new InvalidStateException(); }
							}
						}
					}

					canvas.TryInvokeWithFifteenObjects( scaledFrames[0] , scaledFrames[1] , scaledFrames[2] , scaledFrames[3] , scaledFrames[4] , scaledFrames[5] , scaledFrames[6] , scaledFrames[7] , scaledFrames[8] , scaledFrames[9] , scaledFrames[10] , scaledFrames[11] , scaledFrames[12] , scaledFrames[13] , scaledFrames[14] , (bool)(true) , fillColor );

					if ( frameIndex>=0 && frameIndex<=14)
					{ this.HighlightCell( );}

					needsRepaint=true;
					if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
					IClickable target = ( IClickable )(host);

						target.SetHitTarget( this , false );
					}
				}
			}else {
				// No frames are loaded, so the canvas is only resized and refilled.
				canvas.ResizeAndFill( (byte)(9) , this.Width( ) , this.Height( ) , fillColor );

				needsRepaint=true;

				if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
				IClickable target = ( IClickable )(host);

					target.SetHitTarget( this , false );
				}
			}
		}
	}

	public int Width( ) { 
		return( size.Width );
	}

	public int Height( ) { 
		return( size.Height );
	}

	/// <summary>
	/// Returns the enabled flag; Deactivate and Reset change it.
	/// </summary>
	public bool IsPressed( ) { 
		return( enabled );
	}

	/// <summary>
	/// Sets enabled to true and reports the change; does nothing when it is already true.
	/// </summary>
	public void Deactivate( ) {
		if ( enabled==false ) {
			enabled=true;
			needsRepaint=true;
			if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
			IClickable target = ( IClickable )(host);

				target.SetHitTarget( this , false );
			}
		}
	}

	/// <summary>
	/// Clears enabled. The host test leaves out enabled because it was just cleared, so the host
	/// still hears about the button turning off.
	/// </summary>
	public void Reset( ) { 
		if ( enabled ) {
			enabled=false;
			needsRepaint=true;
			if ( suspendCount==0 && this.IsActive( ) && initializing==false ) {
			IClickable target = ( IClickable )(host);

				target.SetHitTarget( this , false );
			}
		}
	}

	/// <summary>
	/// Toggles enabled: Deactivate when it is false, Reset when it is true.
	/// </summary>
	public void Activate( ) {
		if ( enabled==false ) { 
			this.Deactivate( ); 
		}else
		{ this.Reset( ); }
	}

	/// <summary>
	/// true goes through Deactivate and false through Reset, so each does nothing when the flag
	/// already matches.
	/// </summary>
	public void SetEnabled( bool value ) {
		if ( value ) { 
			this.Deactivate( ); 
		}else
		{ this.Reset( ); }
	}

	/// <summary>
	/// Both of these read the host's state; the button's own flag is read through IsPressed.
	/// </summary>
	public bool IsEnabled(){
	IControlElement parent = (IControlElement)(host);
		return parent.IsEnabled();
	}

	public bool IsActive(){
	IControlElement parent = (IControlElement)(host);
		return parent.IsActive();
	}

	public bool IsDragging( ){ 
		return( visible );
	}

	/// <summary>
	/// Sets visible to true and reports it; does nothing if already visible.
	/// </summary>
	public void BeginDrag( ) { 
		if ( visible==false ) {
			visible = true;
			needsRepaint=true;
			if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
			IClickable target = ( IClickable )(host);

				target.SetHitTarget( this , false );
			}
		}
	}

	/// <summary>
	/// Sets visible to false and reports it; does nothing if already hidden.
	/// </summary>
	public void EndDrag( ) { 
		if ( visible ) {
			visible = false;
			needsRepaint=true;
			if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
			IClickable target = ( IClickable )(host);

				target.SetHitTarget( this , false );
			}
		}
	}

	/// <summary>
	/// Toggles visible through BeginDrag or EndDrag.
	/// </summary>
	public void Collapse( ){ 
		if ( visible == false ) { 
			this.BeginDrag( ); 
		}else
		{ this.EndDrag( ); }
	}

	public void SetVisible( bool value ){
		if ( value ) { 
			this.BeginDrag( ); 
		}else
		{ this.EndDrag( ); }
	}

	/// <summary>
	/// True only inside the bounds while enabled and the host is active; visible is not consulted.
	/// Rectangle.Contains excludes the right and bottom edges, so a 40x20 button at (0,0) contains
	/// (39,19) but not (40,0).
	/// </summary>
	internal bool ContainsPoint(Point point) {
	Rectangle bounds = new Rectangle( location.X , location.Y , size.Width , size.Height );

		if ( bounds.Contains( point ) ) {
			if ( this.IsPressed( ) && this.IsActive( ) ) {
				return( true );
			}else
			{ return( false ); }
		}else
		{ return( false ); }
	}

	/// <summary>
	/// Maps a button-relative point to a cell and selects it. The column is found by testing
	/// column2X, column1X and then column0X, and the row from row4Y up to row0Y. The point must
	/// also fall within the cell's width and height, so gaps between cells select nothing. A point
	/// between column1X and column2X, within a cell height below row3Y, selects 10. With no frames
	/// it selects nothing; coordinates outside the button throw.
	/// </summary>
	private void SelectCellAt( int x , int y ){
		if ( x < 0 || x >= this.Width( ) ) { 
			throw new InvalidArgumentException( );
		}

		if ( y < 0 || y >= this.Height( ) ) { 
			throw new InvalidArgumentException( );
		}

		if ( scaledFrames[0] != null ) {
			if ( x >= column2X ) {
				if ( y >= row4Y ) {
					if ( x < column2X + scaledFrames[0].GetOriginX( ) && y < row4Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 14 ); }
				}else if ( y >= row3Y ) {
					if ( x < column2X + scaledFrames[0].GetOriginX( ) && y < row3Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 11 ); }
				}else if ( y >= row2Y ) {
					if ( x < column2X + scaledFrames[0].GetOriginX( ) && y < row2Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 8 ); }
				}else if ( y >= row1Y ) {
					if ( x < column2X + scaledFrames[0].GetOriginX( ) && y < row1Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 5 ); }
				}else if ( y >= row0Y ) {
					if ( x < column2X + scaledFrames[0].GetOriginX( ) && y < row0Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 2 ); }
				}
			}else if ( x >= column1X ) {
				if ( y >= row4Y ) {
					if ( x < column1X + scaledFrames[0].GetOriginX( ) && y < row4Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 13 ); }
				}else if ( y >= row3Y ) {
					if ( x < column1X + scaledFrames[0].GetOriginX( ) && y < row3Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 10 ); }
				}else if ( y >= row2Y ) {
					if ( x < column1X + scaledFrames[0].GetOriginX( ) && y < row2Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 7 ); }
				}else if ( y >= row1Y ) {
					if ( x < column1X + scaledFrames[0].GetOriginX( ) && y < row1Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 4 ); }
				}else if ( y >= row0Y ) {
					if ( x < column1X + scaledFrames[0].GetOriginX( ) && y < row0Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 1 ); }
				}
			}else if ( x >= column0X ) {
				if ( y >= row4Y ) {
					if ( x < column0X + scaledFrames[0].GetOriginX( ) && y < row4Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 12 ); }
				}else if ( y >= row3Y ) {
					if ( x < column0X + scaledFrames[0].GetOriginX( ) && y < row3Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 9 ); }
				}else if ( y >= row2Y ) {
					if ( x < column0X + scaledFrames[0].GetOriginX( ) && y < row2Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 6 ); }
				}else if ( y >= row1Y ) {
					if ( x < column0X + scaledFrames[0].GetOriginX( ) && y < row1Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 3 ); }
				}else if ( y >= row0Y ) {
					if ( x < column0X + scaledFrames[0].GetOriginX( ) && y < row0Y + scaledFrames[0].GetOriginY( ) ) { this.SetFrameIndex( 0 ); }
				}
			}
		}
	}

	/// <summary>
	/// Returns true for any point inside the bounds while enabled and the host is active, even when
	/// no cell gets selected. Selection also needs visible, the host enabled, and either no busy
	/// nesting or acceptWhileBusy; with routeToPanel it first resolves the panel and routes the
	/// activation.
	/// </summary>
	public bool IsHit( Point point ) {
	int offsetX=0;
	int offsetY=0;
	bool handled=false;

		if ( new Rectangle(location.X,location.Y,size.Width,size.Height).Contains(point) ) {
			if ( this.IsPressed( ) && this.IsActive( ) ) {
				if ( this.IsDragging( ) && this.IsEnabled() ) {
					if ( busyCount==0 ||
						 acceptWhileBusy ) {

						if ( routeToPanel && this.GetHost( )!=null && owningPanel==null )
						{ owningPanel=CollapsiblePanel.FindOwningPanel((IControlElement)(host)); }

						if ( routeToPanel )
						{ CollapsiblePanel.RouteActivation( host , ref handled ); }

						// Location (100,40) and point (130,75) give (30,35); the Contains test
						// above keeps this within the range SelectCellAt accepts.
						offsetX = point.X-this.Location().X;
						offsetY = point.Y-this.Location().Y;

						this.SelectCellAt( (int)(offsetX) , (int)(offsetY) );
					}
				}

				return( true );
			}else
			{ return( false ); }
		}else
		{ return( false ); }
	}

	/// <summary>
	/// Same tests and selection as IsHit, without the panel lookup or activation routing.
	/// </summary>
	public bool IsOver( Point point ) {
	int offsetX=0;
	int offsetY=0;

		if ( new Rectangle(location.X,location.Y,size.Width,size.Height).Contains(point) ) {
			if ( this.IsPressed( ) && this.IsActive( ) ) {
				if ( this.IsDragging( ) && this.IsEnabled() ) {
					if ( busyCount==0 ||
						 acceptWhileBusy ) {

						offsetX = point.X-this.Location().X;
						offsetY = point.Y-this.Location().Y;

						this.SelectCellAt( (int)(offsetX) , (int)(offsetY) );
					}
				}

				return( true );
			}else
			{ return( false ); }
		}else
		{ return( false ); }
	}

	/// <summary>
	/// Skips painting when suspended, disabled, the host is inactive or the clip misses the button.
	/// </summary>
	public void Draw( Graphics graphics , Rectangle clip ) {
	Rectangle bounds=new Rectangle( location.X , location.Y , size.Width , size.Height );

		if ( suspendCount==0 && this.IsPressed( ) && this.IsActive( ) && clip.IntersectsWith( bounds ) )
		{ this.Render( graphics , clip ); }
	}

	/// <summary>
	/// Clears needsRepaint, builds the canvas on first use, then paints it at Location(); a null
	/// Graphics still clears the flag and builds the canvas.
	/// </summary>
	private void Render( Graphics graphics , Rectangle clip ) {
		if ( suspendCount==0 && this.IsPressed( ) && this.IsActive( ) ) {
			needsRepaint=false;
			if ( canvas==null )
			{ this.RebuildCanvas( ); }
			if ( graphics != null )
			{ canvas.PaintTo( graphics , ( int )this.Location( ).X , ( int )this.Location( ).Y); }
		}
	}

	/// <summary>
	/// Takes 15 caller frames; a wrong array length throws. A null array, a null entry or a size
	/// differing from entry 0 clears the loaded frames through ApplyFrames(null), and a set
	/// IsCompatibleWith every loaded frame is ignored. Otherwise each frame goes through
	/// Desaturate(8) and the results, not the caller's buffers, go to ApplyFrames, which owns them
	/// from then on.
	/// </summary>
	internal void SetFrames( PixelBuffer[] newFrames ) {
	bool invalid;
	bool same;

		invalid=false;
		same=true;

		PixelBuffer[] copies=null;

		if ( newFrames!=null ) {
			if ( newFrames.Length!=frames.Length )
			{ throw new InvalidArgumentException(); }

			invalid=false;
			for ( int index=0 ;
				  index<frames.Length;
				  index++ ) {
				if ( newFrames[index]==null ) {invalid=true; break; }

				if ( index!=0 ) {
					if ( ( newFrames[0].GetOriginX()!=newFrames[index].GetOriginX() ) ||
						 ( newFrames[0].GetOriginY()!=newFrames[index].GetOriginY() ) ) {
						invalid=true; break;
					}
				}
			}
		}else invalid=true;

		if ( invalid ) {
			if ( frames[0]!=null ) {
				ApplyFrames(null);
				return;
			}else
			{ return; }
		}else {
			if ( frames[0]!=null ) {
				same=true;
				for ( int index=0;
					  index<frames.Length;
					  index++  ) {
					if ( frames[index].IsCompatibleWith(newFrames[index])==false ) {
						same=false; break;
					} 
				}
				if ( same ) { return; }

				copies = new PixelBuffer[frames.Length];

				for ( int index=0;
					  index<frames.Length;
					  index++  ) {
					copies[index] = newFrames[index].Desaturate( 8 );

					// If any Desaturate result is null, the earlier results are disposed and
					// copies becomes null, so ApplyFrames clears the loaded frames rather than
					// keeping them.
					if ( copies[index]==null ) {
						for ( int previous=0;
							  previous<index;
							  previous++ ) {
							copies[previous].Dispose();
							copies[previous]=null;
						}

						copies = null;

						break;
					}
				}

				ApplyFrames(copies);
				return;
			}else {
				// With nothing loaded there is nothing to compare, so the frames are always
				// converted and applied.
				copies = new PixelBuffer[frames.Length];

				for ( int index=0;
					  index<frames.Length;
					  index++  ) {
					copies[index] = newFrames[index].Desaturate( 8 );

					if ( copies[index]==null ) {
						for ( int previous=0;
							  previous<index;
							  previous++ ) {
							copies[previous].Dispose();
							copies[previous]=null;
						}

						copies = null;

						break;
					}
				}

				ApplyFrames(copies);
				return;
			}
		}
	}

	/// <summary>
	/// Installs 15 frames and owns the buffers passed in: each is either kept as a frame or
	/// disposed, and every slot of newFrames ends up null. Invalid input disposes what was given
	/// and clears the loaded frames. It ends by stamping the cells, rehighlighting and notifying
	/// the host, or by refilling the canvas when frames were cleared.
	/// </summary>
	internal void ApplyFrames( PixelBuffer[] newFrames ) {
	int scaledWidth;
	int scaledHeight;
	bool hadFrames;
	bool invalid;
	bool same;
	bool keepScale;

		scaledWidth=0;
		scaledHeight=0;
		hadFrames=false;
		invalid=false;
		same=true;
		keepScale=false;

		if ( newFrames!=null ) {
			if ( newFrames.Length!=frames.Length )
			{ throw new InvalidArgumentException(); }

			invalid=false;
			for ( int index=0 ;
				  index<frames.Length;
				  index++ ) {
				if ( newFrames[index]==null ) {invalid=true; break; }

				if ( index!=0 ) {
					if ( ( newFrames[0].GetOriginX()!=newFrames[index].GetOriginX() ) ||
						 ( newFrames[0].GetOriginY()!=newFrames[index].GetOriginY() ) ) {
						invalid=true; break;
					}
				}
			}

			if ( invalid ) {
				for ( int index=0 ;
					  index<frames.Length;
					  index++ ) {
					if ( newFrames[index]!=null ) {
						newFrames[index].Dispose();
						newFrames[index]=null;
					}
				}
			}
		}else invalid=true;

		// A canvas must exist before its size feeds the layout; it is built at the current size.
		if ( canvas==null )
		{ this.RebuildCanvas(); }

		if ( frames[0]!=null ) {
			hadFrames=true;

			if ( invalid==false ) {
				same=true;
				for ( int index=0;
					  index<frames.Length;
					  index++  ) {
					// A compatible slot keeps its loaded frame: the new buffer is disposed, and
					// keepScale records that an old frame stays, so the current cell layout is
					// kept.
					if ( frames[index].IsCompatibleWith(newFrames[index])==false ) {
						same=false;
					}else { 
						newFrames[index].Dispose();
						newFrames[index]=null;
						keepScale=true;
					}
				}
				// Every slot is compatible, so nothing changes.
				if ( same ) { return; }
			}

			if ( keepScale==false ) {
				// No old frame stays. If the new sources match the old source size, the old cell
				// size still fits and is read now, before the loop below nulls scaledFrames;
				// replacing 32x32 frames with other 32x32 frames skips the layout call.
				if ( (invalid==false) &&
					 (frames[0].GetOriginX()==newFrames[0].GetOriginX()) &&
					 (frames[0].GetOriginY()==newFrames[0].GetOriginY()) ) {

					keepScale=true;

					scaledWidth = scaledFrames[0].GetOriginX();
					scaledHeight = scaledFrames[0].GetOriginY();
				}

				for ( int index=0;
					  index<frames.Length;
					  index++ ) {

					// A slot that aliases its source is just dropped, and a separate scaled buffer
					// is parked in spareFrames; the old source is then disposed.
					if ( (object)(scaledFrames[index])==(object)(frames[index]) ) {
						scaledFrames[index]=null;
					}else {
						spareFrames[index]=scaledFrames[index];
						scaledFrames[index]=null;
					}

					frames[index].Dispose();
					frames[index]=null;
				}
			}else {
				// Some slots are kept, so the current cell size stays and only slots that received
				// a new frame are released.
				scaledWidth = scaledFrames[0].GetOriginX();
				scaledHeight = scaledFrames[0].GetOriginY();

				for ( int index=0;
					  index<frames.Length;
					  index++ ) {
					if ( newFrames[index]!=null ) {
						if ( (object)(scaledFrames[index])==(object)(frames[index]) ) {
							scaledFrames[index]=null;
						}else {
							spareFrames[index]=scaledFrames[index];
							scaledFrames[index]=null;
						}

						frames[index].Dispose();
						frames[index]=null;
					}
				}
			}
		}else {
			// Invalid input with nothing loaded leaves nothing to clear.
			if ( invalid ) { return; }else
			{ hadFrames=false; }
		}

		if ( invalid==false ) {
			if ( keepScale==false ) {
				// New layout for the current canvas size, derived from the new frame size.
				if ( newFrames[0].TryDispatchTenRefsPaired( canvas.GetOriginX( ) , canvas.GetOriginY( ) , ref scaledWidth , ref scaledHeight , ref column0X , ref column1X , ref column2X , ref row0Y , ref row1Y , ref row2Y , ref row3Y , ref row4Y , (bool)(false) )==false )
				{ throw new InvalidStateException(); }
			}

			for ( int index=0;
				  index<frames.Length;
				  index++ ) {
				if ( newFrames[index]!=null ) {
					frames[index]=newFrames[index];
					newFrames[index]=null;

					// Each slot uses the source directly if it matches the cell size, else stamps
					// into a parked buffer, else allocates through Contrast; a failure throws
					// after frames[index] has been replaced.
					if ( (frames[index].GetOriginX()==scaledWidth) &&
						 (frames[index].GetOriginY()==scaledHeight) ) {
						scaledFrames[index]=frames[index];
					}else if ( spareFrames[index]!=null ) { 
						scaledFrames[index]=spareFrames[index];
						spareFrames[index]=null;

						if ( frames[index].StampMasked( 8 , (PooledBitmap)(scaledFrames[index]) , scaledWidth , scaledHeight )==false )
						{ throw new InvalidStateException(); }
					}else {
						scaledFrames[index] = frames[index].Contrast( (byte)(8) , scaledWidth , scaledHeight );
						if ( scaledFrames[index]==null )
						{ throw new InvalidStateException();}
					}

				}
			}

			// The trailing flag is true only when existing frames are replaced under a freshly
			// computed layout; a first load or a kept layout passes false.
			if ( hadFrames && (keepScale==false) ) {
				canvas.TryInvokeWithFifteenObjects( scaledFrames[0] , scaledFrames[1] , scaledFrames[2] , scaledFrames[3] , scaledFrames[4] , scaledFrames[5] , scaledFrames[6] , scaledFrames[7] , scaledFrames[8] , scaledFrames[9] , scaledFrames[10] , scaledFrames[11] , scaledFrames[12] , scaledFrames[13] , scaledFrames[14] , (bool)(true) , fillColor );
			}else {
				canvas.TryInvokeWithFifteenObjects( scaledFrames[0] , scaledFrames[1] , scaledFrames[2] , scaledFrames[3] , scaledFrames[4] , scaledFrames[5] , scaledFrames[6] , scaledFrames[7] , scaledFrames[8] , scaledFrames[9] , scaledFrames[10] , scaledFrames[11] , scaledFrames[12] , scaledFrames[13] , scaledFrames[14] , (bool)(false) , fillColor );
			}

			if ( frameIndex>=0 && frameIndex<=14 ) { 
				this.HighlightCell( );
			}

			needsRepaint=true;
			if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
			IClickable target = ( IClickable )(host);

				target.SetHitTarget( this , false );
			}

			return;
		}else {
			// Frames were cleared, so the canvas gets the button size, true and fillColor.
			canvas.TryInvokeWithIntsAndFlags( this.Width() , this.Height() , true , fillColor );

			needsRepaint=true;
			if ( suspendCount==0 && enabled && this.IsActive( ) && initializing==false ) {
			IClickable target = ( IClickable )(host);

				target.SetHitTarget( this , false );
			}
		}
	}

	/// <summary>
	/// Slot 0 stands for the whole set, because all 15 are filled or cleared together.
	/// </summary>
	internal bool HasFrames( ) { 
		if ( frames[0]!=null ) { 
			return( true );
		}else
		{ return( false ); }
	}

	/// <summary>
	/// Raises the suspend count; every call must be matched by one Arrange.
	/// </summary>
	public void Show( ) {
		 suspendCount++; 
	}

	/// <summary>
	/// Ends one Show, and going below zero throws. When the count reaches zero with a pending
	/// repaint after construction, it rebuilds a missing or wrongly sized canvas, otherwise it only
	/// reports to the host; needsRepaint stays set until Render.
	/// </summary>
	public void Arrange( ) {
		suspendCount--;
		if ( suspendCount<0 )
		{ throw new InvalidStateException(); }

		if ( suspendCount==0 && needsRepaint && initializing==false ) {
			if ( canvas==null || canvas.GetOriginX( )!=this.Width( ) ||
				 canvas.GetOriginY( )!=this.Height( ) ) {

				this.RebuildCanvas( );
			}else {
				if ( enabled && this.IsActive( ) ) {
				IClickable target = ( IClickable )(host);

					target.SetHitTarget( this , false );
				}
			}
		}
	}

	/// <summary>
	/// Always throws, so using a TileButton as Create's parent fails at parent.SetParent, after the
	/// child is already built and registered.
	/// </summary>
	public void SetParent( IControlElement parent ) {
		throw new InvalidStateException( );
	}

	/// <summary>
	/// The colour is ignored; fillColor is set only by the constructor.
	/// </summary>
	public void SetBackColor( Color color ){ 
	}

	/// <summary>
	/// Returns the Show/Arrange nesting depth.
	/// </summary>
	public int GetKind( ) {
		return( suspendCount );
	}

	/// <summary>
	/// True only when the button sits at (0,0); IsReadOnly applies the same test.
	/// </summary>
	public bool IsLocked( ) {
	Point point=this.Location();

		if ( point.X==0 ) {
			if ( this.Location().Y==0 )
			{ return true; }
		}

		return false;
	}

	public bool IsReadOnly( ) {
	Point point=this.Location();

		if ( point.X==0 ) {
			if ( this.Location().Y==0 )
			{ return true; }
		}

		return false;
	}

	/// <summary>
	/// Enters a nested busy state; only the outermost call saves the cursor and switches to the
	/// wait cursor. After two Updates and one Repaint the wait cursor stays, and the second Repaint
	/// restores the saved one.
	/// </summary>
	public void Update() {
		this.busyCount++;

		if ( this.busyCount==1 ) {
			this.savedCursor=this.cursor;
			this.cursor=AppEnvironment.WaitCursor;
		}
	}

	/// <summary>
	/// Leaves one busy level; an unmatched call drives the count negative and throws.
	/// </summary>
	public void Repaint() {
		this.busyCount--;
		if ( this.busyCount<0 )
		{ throw new InvalidStateException(); }

		if ( this.busyCount==0 ) {
			this.cursor=this.savedCursor;
		}
	}

	/// <summary>
	/// While the wait cursor is set, this reports the cursor that will be restored instead.
	/// </summary>
	public Cursor GetCursor() {
		if ( this.cursor==AppEnvironment.WaitCursor )
		{ return( this.savedCursor );}
		else
		{ return( this.cursor ); }
	}

	/// <summary>
	/// Null and the wait cursor are rejected. While busy, the value becomes the one the last
	/// Repaint restores, and the wait cursor stays in place.
	/// </summary>
	public void SetCursor( Cursor value ) {
		if ( value==null )
		{ throw new InvalidArgumentException(); }

		if ( value==AppEnvironment.WaitCursor )
		{ throw new InvalidArgumentException(); }

		if ( this.cursor==AppEnvironment.WaitCursor ) {
			this.savedCursor=value;
			return;
		}

		this.cursor=value;
	}

	/// <summary>
	/// Returns the Update/Repaint nesting depth.
	/// </summary>
	public int GetLayer() {
		return( this.busyCount );
	}
}
