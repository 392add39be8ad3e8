/*
 * Represents a rectangular, clickable image drawn onto a parent that is used as an IHostContainer,
 * a Control and a ControlHost. Static factory methods check the parent, build the object through
 * the single private constructor and pass it to parent.Attach; the constructor also enters it into
 * a shared static registry guarded by a lock. Image data flows from a source PixelBuffer, through
 * a scaled PixelBuffer sized by k3, into a Surface that Render draws at the current location, with
 * a spare buffer kept for reuse when sizes change. Location, size, visibility, enabled state and
 * image changes mark needsRedraw and ask the host for a repaint only when no BeginUpdate is
 * outstanding, the object and host are visible and construction is over; EndUpdate flushes pending
 * work. Clicks and activations are hit-tested against the current bounds and routed to at most one
 * handler of each pair.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class ScreenObject : ControlBase, IRenderable, IHostContainer {
   /// <summary>
   /// Two handler shapes exist, one receiving the object and one parameterless; the CreateOnSurface
   /// family stores the first shape and the CreateOnFrame family the second.
   /// </summary>
   public delegate void ObjectClickHandler( ScreenObject reference );
   public delegate void ClickHandler();
   public delegate void ObjectActionHandler( ScreenObject reference );
   public delegate void ActionHandler();

   public const uint DefaultFlags = 0u;
   /// <summary>
   /// Created lazily by HandleClick on the first click that passes all checks while
   /// useClickDispatcher is set, then kept.
   /// </summary>
   private ClickDispatcher clickDispatcher;
   /// <summary>
   /// Guards registry; Register acquires it with due and releases it with duf.
   /// </summary>
   private static SpinLock registryLock;
   /// <summary>
   /// Shared, growable table of constructed objects; empty slots hold null.
   /// </summary>
   private static ScreenObject[] registry;

   /// <summary>
   /// Starts with 1024 slots; Register grows the table by 1024 more whenever no slot is free.
   /// </summary>
   static ScreenObject() {
      registryLock = new SpinLock();
      registry = new ScreenObject[ 1024 ];
      for ( int i = 0; i < registry.Length; i++ ) {
         registry[ i ] = null;
      }
   }

   /// <summary>
   /// Shortest factory: no handlers and all defaults, namely visible, enabled, empty text, no
   /// border, Silver border colour, antialiasing on (so scaleFlag is false) and the click
   /// dispatcher in use.
   /// </summary>
   internal static ScreenObject CreateSimple( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size ) {
      return CreateOnSurface( parent, bitmap, transparentpixel, location, size, null, null, true, true, string.Empty, 0, Color.Silver, true, true );
   }

   /// <summary>
   /// Each overload from here to CreateWithFlagsColorAndEnable forwards to CreateOnSurface, making
   /// one more argument explicit and keeping the other defaults of CreateSimple.
   /// </summary>
   internal static ScreenObject CreateWithActions( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ObjectClickHandler clickhandlera, ObjectActionHandler clickhandlerb ) {
      return CreateOnSurface( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, true, true, string.Empty, 0, Color.Silver, true, true );
   }

   internal static ScreenObject CreateWithActionsAndFlag( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ObjectClickHandler clickhandlera, ObjectActionHandler clickhandlerb, bool visible ) {
      return CreateOnSurface( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, true, string.Empty, 0, Color.Silver, true, true );
   }

   internal static ScreenObject CreateWithFlags( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ObjectClickHandler clickhandlera, ObjectActionHandler clickhandlerb, bool visible, bool active ) {
      return CreateOnSurface( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, active, string.Empty, 0, Color.Silver, true, true );
   }

   internal static ScreenObject CreateWithFlagsAndText( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ObjectClickHandler clickhandlera, ObjectActionHandler clickhandlerb, bool visible, bool active, string text ) {
      return CreateOnSurface( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, active, text, 0, Color.Silver, true, true );
   }

   internal static ScreenObject CreateWithFlagsTextAndIndex( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ObjectClickHandler clickhandlera, ObjectActionHandler clickhandlerb, bool visible, bool active, string text, int bordersize ) {
      return CreateOnSurface( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, active, text, bordersize, Color.Silver, true, true );
   }

   internal static ScreenObject CreateWithFlagsColorAndEnable( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ObjectClickHandler clickhandlera, ObjectActionHandler clickhandlerb, bool visible, bool active, string text, int bordersize, Color bordercolor, bool antialiasing ) {
      return CreateOnSurface( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, active, text, bordersize, bordercolor, antialiasing, true );
   }

   /// <summary>
   /// Full form for object-receiving handlers: a null parent raises IndexFault, the parameterless
   /// handler slots are left null, and parent.Attach is called before the object is returned.
   /// </summary>
   internal static ScreenObject CreateOnSurface( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ObjectClickHandler clickhandlera, ObjectActionHandler clickhandlerb, bool visible, bool active, string text, int bordersize, Color bordercolor, bool antialiasing, bool showtooltip ) {
      ScreenObject newbutton2d = null;
      if ( parent == null ) {
         throw new IndexFault();
      }

      newbutton2d = new ScreenObject( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, null, null, visible, active, text, bordersize, bordercolor, antialiasing, showtooltip );
      parent.Attach( newbutton2d );
      return newbutton2d;
   }

   /// <summary>
   /// Same defaults as CreateSimple but for parameterless handlers; every CreateOnFrame overload
   /// ends in CreateOnFrameFull.
   /// </summary>
   internal static ScreenObject CreateOnFrame( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ClickHandler clickhandlera, ActionHandler clickhandlerb ) {
      return CreateOnFrameFull( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, true, true, string.Empty, 0, Color.Silver, true, true );
   }

   internal static ScreenObject CreateOnFrameWithFlag( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ClickHandler clickhandlera, ActionHandler clickhandlerb, bool visible ) {
      return CreateOnFrameFull( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, true, string.Empty, 0, Color.Silver, true, true );
   }

   internal static ScreenObject CreateOnFrameWithFlags( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ClickHandler clickhandlera, ActionHandler clickhandlerb, bool visible, bool active ) {
      return CreateOnFrameFull( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, active, string.Empty, 0, Color.Silver, true, true );
   }

   internal static ScreenObject CreateOnFrameWithText( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ClickHandler clickhandlera, ActionHandler clickhandlerb, bool visible, bool active, string text ) {
      return CreateOnFrameFull( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, active, text, 0, Color.Silver, true, true );
   }

   internal static ScreenObject CreateOnFrameWithIndex( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ClickHandler clickhandlera, ActionHandler clickhandlerb, bool visible, bool active, string text, int bordersize ) {
      return CreateOnFrameFull( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, active, text, bordersize, Color.Silver, true, true );
   }

   internal static ScreenObject CreateOnFrameWithColor( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ClickHandler clickhandlera, ActionHandler clickhandlerb, bool visible, bool active, string text, int bordersize, Color bordercolor ) {
      return CreateOnFrameFull( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, active, text, bordersize, bordercolor, true, true );
   }

   internal static ScreenObject CreateOnFrameWithColorAndEnable( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ClickHandler clickhandlera, ActionHandler clickhandlerb, bool visible, bool active, string text, int bordersize, Color bordercolor, bool antialiasing ) {
      return CreateOnFrameFull( parent, bitmap, transparentpixel, location, size, clickhandlera, clickhandlerb, visible, active, text, bordersize, bordercolor, antialiasing, true );
   }

   /// <summary>
   /// Mirrors CreateOnSurface, but puts the handlers into the parameterless slots and leaves the
   /// object-receiving slots null.
   /// </summary>
   internal static ScreenObject CreateOnFrameFull( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ClickHandler clickhandlera, ActionHandler clickhandlerb, bool visible, bool active, string text, int bordersize, Color bordercolor, bool antialiasing, bool showtooltip ) {
      ScreenObject newbutton2d = null;
      if ( parent == null ) {
         throw new IndexFault();
      }

      newbutton2d = new ScreenObject( parent, bitmap, transparentpixel, location, size, null, null, clickhandlera, clickhandlerb, visible, active, text, bordersize, bordercolor, antialiasing, showtooltip );
      parent.Attach( newbutton2d );
      return newbutton2d;
   }

   /// <summary>
   /// Copied from the showtooltip argument; when false, HandleClick neither creates nor calls the
   /// click dispatcher.
   /// </summary>
   private bool useClickDispatcher = true;
   /// <summary>
   /// Region last asked of ApplyBounds, checked against the source buffer's extents; an all-zero
   /// rectangle means no request.
   /// </summary>
   private Rectangle requestedRegion = new Rectangle();
   /// <summary>
   /// Region that ads produced for requestedRegion and that was last passed to c3 on the surface.
   /// </summary>
   private Rectangle appliedRegion = new Rectangle();
   /// <summary>
   /// Set from !antialiasing and passed to k3 whenever a scaled size is computed.
   /// </summary>
   private bool scaleFlag = true;
   /// <summary>
   /// Set by visual changes and cleared only by Render; EndUpdate and ApplyBounds test it before
   /// asking the host to repaint.
   /// </summary>
   private bool needsRedraw;
   private int borderSize;
   /// <summary>
   /// ARGB value of the border colour, passed to b3 when a border is drawn.
   /// </summary>
   private uint borderColor = (uint)Color.Silver.ToArgb();
   /// <summary>
   /// When true, HandleClick and HandleActivate run handlers even while a cursor hold is active.
   /// </summary>
   private bool clickConfirmationRequired;
   /// <summary>
   /// Nesting count of BeginCursorHold calls; a non-zero count blocks handlers unless
   /// clickConfirmationRequired is set.
   /// </summary>
   private int cursorHoldCount;
   /// <summary>
   /// Cursor brought back when the last hold ends; while a hold is active GetCursor reports it and
   /// SetCursor replaces it.
   /// </summary>
   private Cursor savedCursor = Cursors.Default;
   private Cursor currentCursor = Cursors.Default;
   private ObjectClickHandler objectClickHandler;
   private ClickHandler clickHandler;
   private ObjectActionHandler objectActionHandler;
   private ActionHandler actionHandler;
   /// <summary>
   /// True until the constructor finishes; keeps EndUpdate and the setters from rebuilding the
   /// surface or notifying the host while fields are still being filled.
   /// </summary>
   private bool isConstructing = true;
   private bool isVisible = true;
   private System.Drawing.Size currentSize = new Size();
   private bool isEnabled = true;
   /// <summary>
   /// Image handed to ReplaceSurface; this object disposes it when it is replaced. Null means no
   /// image.
   /// </summary>
   private PixelBuffer sourceBuffer;
   /// <summary>
   /// Source resized to k3's result; may be the very same object as sourceBuffer when no resizing
   /// is needed.
   /// </summary>
   private PixelBuffer scaledBuffer;
   /// <summary>
   /// A former scaledBuffer kept so E1 can refill it instead of r1 creating a new buffer.
   /// </summary>
   private PixelBuffer spareBuffer;
   private Surface surface;
   /// <summary>
   /// Set from the constructor argument named bitmap and later from the transparentpixel arguments
   /// of the surface methods; passed to P2, ado and adp.
   /// </summary>
   private uint transparentPixel;
   /// <summary>
   /// Set from the constructor argument named transparentpixel; passed to agx, N1 and adn when the
   /// surface is created or cleared, and compared with transparentPixel to pick drawing modes.
   /// </summary>
   private uint fillPixel;
   /// <summary>
   /// The parent stored as a Control and cast back to IHostContainer or ControlHost where used, so
   /// a parent that is not all three makes a cast throw.
   /// </summary>
   private Control hostControl;
   /// <summary>
   /// BeginUpdate/EndUpdate nesting; host notifications and painting are skipped while it is above
   /// zero.
   /// </summary>
   private int updateDepth = 0;
   private Point currentLocation = new Point();
   private string currentText = string.Empty;

   /// <summary>
   /// Setting both forms of the click handler, both forms of the action handler, or a negative
   /// border size each raises IndexFault before any field is touched.
   /// </summary>
   private ScreenObject( IHostContainer parent, uint bitmap, uint transparentpixel, Point location, Size size, ObjectClickHandler clickhandlera, ObjectActionHandler clickhandlerb, ClickHandler clickhandleruia, ActionHandler clickhandleruib, bool visible, bool active, string text, int bordersize, Color bordercolor, bool antialiasing, bool showtooltip ) {
      if ( ( clickhandlera != null ) && ( clickhandleruia != null ) ) {
         throw new IndexFault();
      }

      if ( ( clickhandlerb != null ) && ( clickhandleruib != null ) ) {
         throw new IndexFault();
      }

      if ( bordersize < 0 ) {
         throw new IndexFault();
      }

      // Held open so the setter calls below do not rebuild or notify one by one; since
      // isConstructing is still true, the matching EndUpdate only lowers the count.
      this.BeginUpdate();

      this.scaleFlag = !antialiasing;
      useClickDispatcher = showtooltip;
      this.borderSize = bordersize;
      this.borderColor = (uint)bordercolor.ToArgb();
      this.objectClickHandler = clickhandlera;
      this.clickHandler = clickhandleruia;
      this.objectActionHandler = clickhandlerb;
      this.actionHandler = clickhandleruib;
      this.hostControl = (Control)parent;
      // The argument named bitmap becomes transparentPixel and the one named transparentpixel
      // becomes fillPixel.
      this.transparentPixel = bitmap;
      this.fillPixel = transparentpixel;
      // Starting at 1×1 gives SetSize a valid size to compare with: a requested 1×1 changes
      // nothing, any other size goes through SetWidth and SetHeight, so Size(0, 20) raises
      // IndexFault at SetWidth(0).
      this.currentSize = new Size( 1, 1 );
      this.SetLocation( location );
      this.SetSize( size );
      // The object starts visible and enabled, so true values here do nothing and only false
      // values change state.
      this.SetEnabled( active );
      this.SetVisible( visible );
      this.currentText = text;

      this.EndUpdate();

      // Registration comes after all fields are set; RebuildSurface then finds no surface and
      // creates a blank one of the current size filled with fillPixel.
      Register( (ScreenObject)this );
      this.RebuildSurface();
      // From here on the setters may rebuild the surface and notify the host.
      isConstructing = false;
   }

   /// <summary>
   /// Places the object in the first empty registry slot, growing the table when all are taken.
   /// </summary>
   private static void Register( ScreenObject newbutton2d ) {
      int lockindex = 0;
      ScreenObject[] buttonlist2d = null;

      if ( newbutton2d == null ) {
         throw new IndexFault();
      }

      try {
         // Spins until due reports a non-zero lock index, which is later handed to duf to release.
         do {
            registryLock.due( ref lockindex );
         } while ( lockindex == 0 );

         // Registering the same object twice raises LimitFault, which the catch below takes after
         // releasing the lock, so the object stays listed once.
         for ( int i = 0; i < registry.Length; i++ ) {
            if ( object.ReferenceEquals( registry[ i ], newbutton2d ) ) {
               throw new LimitFault();
            }
         }

         // The first null slot is used, and the lock is released before the early return.
         for ( int i = 0; i < registry.Length; i++ ) {
            if ( registry[ i ] == null ) {
               registry[ i ] = newbutton2d;
               registryLock.duf( lockindex );
               return;
            }
         }

         // No free slot: the table is replaced by one 1024 entries longer. With 1024 full slots
         // the new table has 2048, entries 0 to 1023 are moved over, the new object goes to index
         // 1024 and 1025 to 2047 stay null; old slots are cleared as they are copied.
         buttonlist2d = registry;
         registry = new ScreenObject[ buttonlist2d.Length + 1024 ];
         for ( int i = 0; i < buttonlist2d.Length; i++ ) {
            registry[ i ] = buttonlist2d[ i ];
            buttonlist2d[ i ] = null;
         }
         registry[ buttonlist2d.Length ] = newbutton2d;
         for ( int i = buttonlist2d.Length + 1; i < registry.Length; i++ ) {
            registry[ i ] = null;
         }
         buttonlist2d = null;

         registryLock.duf( lockindex );
      }
      catch ( Exception ) {
         // Any exception in the locked section ends here; the lock is released only if it was
         // acquired, and nothing is rethrown.
         if ( lockindex != 0 ) {
            registryLock.duf( lockindex );
         }
      }
   }

   /// <summary>
   /// Lets handlers run while a cursor hold is active; see HandleClick and HandleActivate.
   /// </summary>
   public void SetForcedClick( bool tooltipclickconfirmationrequired ) {
      clickConfirmationRequired = tooltipclickconfirmationrequired;
   }

   public string GetText() {
      return currentText;
   }

   public Point GetLocation() {
      return currentLocation;
   }

   /// <summary>
   /// Returns null when no image is set, otherwise whatever o1(9u) returns for the source buffer.
   /// </summary>
   internal PixelBuffer CreateSurfaceCopy() {
      if ( sourceBuffer == null ) {
         return null;
      }

      return sourceBuffer.o1( 9u );
   }

   public System.Drawing.Size GetSize() {
      return currentSize;
   }

   /// <summary>
   /// The location is not checked; like size changes it passes true as the second argument to the
   /// host, while image and state changes pass false.
   /// </summary>
   public void SetLocation( Point location ) {
      currentLocation = location;
      needsRedraw = true;

      if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
         ( (ControlHost)hostControl ).L1( this, true );
      }
   }

   /// <summary>
   /// An unchanged size costs nothing. Otherwise the outer BeginUpdate keeps the nested SetWidth
   /// and SetHeight from acting alone: each raises the depth to 2 and back to 1, and the final
   /// EndUpdate drops it to 0, finds needsRedraw set and, after construction, calls RebuildSurface
   /// once for the new size.
   /// </summary>
   public void SetSize( System.Drawing.Size size ) {
      if ( size.Width != this.GetWidth() || size.Height != this.GetHeight() ) {
         this.BeginUpdate();

         this.SetWidth( size.Width );
         this.SetHeight( size.Height );

         this.EndUpdate();
      }
   }

   /// <summary>
   /// Widths under 1 raise IndexFault; an unchanged width does nothing.
   /// </summary>
   public void SetWidth( int width ) {
      if ( width < 1 ) {
         throw new IndexFault();
      }

      if ( width != currentSize.Width ) {
         this.BeginUpdate();

         currentSize = new Size( width, currentSize.Height );

         this.EndUpdate();

         needsRedraw = true;

         if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
            ( (ControlHost)hostControl ).L1( this, true );
         }
      }
   }

   /// <summary>
   /// Heights under 1 raise IndexFault; an unchanged height does nothing.
   /// </summary>
   public void SetHeight( int height ) {
      if ( height < 1 ) {
         throw new IndexFault();
      }

      if ( height != currentSize.Height ) {
         this.BeginUpdate();

         currentSize = new Size( currentSize.Width, height );

         this.EndUpdate();

         needsRedraw = true;

         if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
            ( (ControlHost)hostControl ).L1( this, true );
         }
      }
   }

   public Control GetHostControl() {
      return hostControl;
   }

   /// <summary>
   /// Requests the whole source image, from (0, 0) with the source buffer's acl() and acm() as
   /// extents; does nothing without an image.
   /// </summary>
   internal void ResetBounds() {
      if ( sourceBuffer == null ) {
         return;
      }

      this.ApplyBounds( new Rectangle( 0, 0, sourceBuffer.acl(), sourceBuffer.acm() ) );
   }

   /// <summary>
   /// Maps a region of the source image through ads onto the scaled image, then calls c3 on the
   /// surface for the previous and the new mapped region, each shifted by the centring offset.
   /// </summary>
   internal void ApplyBounds( Rectangle useregion ) {
      bool graphicschanged1 = false;
      int deltax = 0;
      int deltay = 0;
      Rectangle region2d = new Rectangle();
      int x = 0;
      int y = 0;
      int width = 0;
      int height = 0;

      // A positive region must lie wholly inside the source: X in [0, acl()), Y in [0, acm()), and
      // X+Width and Y+Height no more than acl() and acm(). With acl() of 64, X 60 and Width 5 sum
      // to 65 and raise IndexFault.
      if ( ( useregion.Width > 0 ) && ( useregion.Height > 0 ) ) {
         if ( sourceBuffer == null ) {
            throw new IndexFault();
         }

         if ( useregion.X < 0 || useregion.X >= sourceBuffer.acl() ) {
            throw new IndexFault();
         }

         if ( useregion.Y < 0 || useregion.Y >= sourceBuffer.acm() ) {
            throw new IndexFault();
         }

         if ( useregion.X + useregion.Width > sourceBuffer.acl() ) {
            throw new IndexFault();
         }

         if ( useregion.Y + useregion.Height > sourceBuffer.acm() ) {
            throw new IndexFault();
         }
      }
      else if ( useregion.Width == 0 && useregion.Height != 0 ) {
         // A region with exactly one zero extent is rejected.
         throw new IndexFault();
      }
      else if ( useregion.Width != 0 && useregion.Height == 0 ) {
         throw new IndexFault();
      }
      else if ( useregion.Width == 0 && useregion.Height == 0 ) {
         // Both extents zero clear the region; it returns early when nothing was requested or
         // there is no image.
         if ( 0 == requestedRegion.Width ) {
            return;
         }

         if ( sourceBuffer == null ) {
            return;
         }
      }
      else {
         // Reached only for a negative width or height.
         throw new LimitFault();
      }

      // Repeating the current request does nothing, which is why RebuildSurface clears
      // requestedRegion before reapplying it.
      if ( requestedRegion.Equals( useregion ) ) {
         return;
      }

      // ads fills x, y, width and height from the source and scaled extents and the request; a
      // false result raises LimitFault.
      if ( !global::PixelBuffer.ads( sourceBuffer.acl(), sourceBuffer.acm(), scaledBuffer.acl(), scaledBuffer.acm(), useregion.Width, useregion.Height, useregion.X, useregion.Y, ref x, ref y, ref width, ref height ) ) {
         throw new LimitFault();
      }

      region2d = new Rectangle( x, y, width, height );

      // When the mapped region is unchanged only the request is recorded, so no surface call or
      // repaint happens.
      if ( appliedRegion.Equals( region2d ) ) {
         requestedRegion = useregion;
         return;
      }

      // Centring offset between surface and scaled image, halved with a right shift: surface 100
      // and scaled 60 give deltax 20, while surface 100 and scaled 121 give -(21 >> 1) = -10.
      if ( surface.acl() > scaledBuffer.acl() ) {
         deltax = ( surface.acl() - scaledBuffer.acl() ) >> 1;
      }
      else {
         deltax = -( ( scaledBuffer.acl() - surface.acl() ) >> 1 );
      }
      if ( surface.acm() > scaledBuffer.acm() ) {
         deltay = ( surface.acm() - scaledBuffer.acm() ) >> 1;
      }
      else {
         deltay = -( ( scaledBuffer.acm() - surface.acm() ) >> 1 );
      }

      // The previous mapped region goes to c3 first, then the new one; either may report a change
      // through graphicschanged1, which is folded into needsRedraw.
      if ( appliedRegion.Width > 0 ) {
         if ( !surface.c3( appliedRegion.X + deltax, appliedRegion.Y + deltay, appliedRegion.Width, appliedRegion.Height, 1, ref graphicschanged1 ) ) {
            throw new LimitFault();
         }

         needsRedraw = graphicschanged1 || needsRedraw;
      }

      if ( region2d.Width > 0 ) {
         if ( !surface.c3( region2d.X + deltax, region2d.Y + deltay, region2d.Width, region2d.Height, 1, ref graphicschanged1 ) ) {
            throw new LimitFault();
         }

         needsRedraw = graphicschanged1 || needsRedraw;
      }

      // Both regions are stored only after every surface call succeeds, so a LimitFault leaves the
      // earlier values in place.
      requestedRegion = useregion;
      appliedRegion = region2d;
      if ( needsRedraw && ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
         ( (ControlHost)hostControl ).L1( this, false );
      }
   }

   /// <summary>
   /// Brings the surface in line with the current size. The first call only creates it; later calls
   /// do nothing unless its extents differ from GetWidth and GetHeight.
   /// </summary>
   private void RebuildSurface() {
      int x = 0;
      int y = 0;
      bool graphicschanged1 = false;
      Rectangle useregion1d = new Rectangle();

      if ( surface == null ) {
         // Blank surface filled with fillPixel; no image or border is drawn on this first pass.
         surface = global::Surface.agx( 9u, this.GetWidth(), this.GetHeight(), fillPixel );
         return;
      }

      if ( surface.acl() != this.GetWidth() || surface.acm() != this.GetHeight() ) {
         if ( sourceBuffer != null ) {
            // N1 resizes and refills the surface before the image is drawn onto it again.
            surface.N1( 9u, this.GetWidth(), this.GetHeight(), fillPixel );

            // k3 gives the size x, y the image should take for this object's size and scaleFlag.
            if ( !sourceBuffer.k3( this.GetWidth(), this.GetHeight(), ref x, ref y, scaleFlag ) ) {
               throw new LimitFault();
            }

            // Separate scaled buffer: if the target equals the source's own extents the source is
            // used directly and the old scaled buffer is parked in spareBuffer; any other new size
            // is rendered by E1 into the existing scaled buffer.
            if ( !object.ReferenceEquals( scaledBuffer, sourceBuffer ) ) {
               if ( x != scaledBuffer.acl() || y != scaledBuffer.acm() ) {
                  if ( x == sourceBuffer.acl() && y == sourceBuffer.acm() ) {
                     spareBuffer = scaledBuffer;
                     scaledBuffer = sourceBuffer;
                  }
                  else {
                     if ( !sourceBuffer.E1( 9u, (Surface)scaledBuffer, x, y ) ) {
                        throw new LimitFault();
                     }
                  }
               }

               // P2 gets false only when the scaled image exactly fills the object, true
               // otherwise.
               if ( scaledBuffer.acl() == this.GetWidth() && scaledBuffer.acm() == this.GetHeight() ) {
                  surface.P2( scaledBuffer, false, transparentPixel );
               }
               else {
                  surface.P2( scaledBuffer, true, transparentPixel );
               }

               needsRedraw = true;

               // A stored region must be re-applied to the new scaled image. Both regions are
               // cleared first because ApplyBounds returns at once for a request equal to
               // requestedRegion; ApplyBounds then requests the repaint itself, hence the return.
               if ( requestedRegion.Width > 0 ) {
                  useregion1d = requestedRegion;
                  requestedRegion = new Rectangle();
                  appliedRegion = new Rectangle();
                  this.ApplyBounds( useregion1d );
                  return;
               }

               if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
                  ( (ControlHost)hostControl ).L1( this, false );
               }
            }
            else {
               // Shared buffer: a different target size needs its own scaled buffer, taken from
               // spareBuffer and filled by E1, or else created by r1, where a null result raises
               // LimitFault.
               if ( x != sourceBuffer.acl() || y != sourceBuffer.acm() ) {
                  if ( spareBuffer != null ) {
                     scaledBuffer = spareBuffer;
                     spareBuffer = null;
                     if ( !sourceBuffer.E1( 9u, (Surface)scaledBuffer, x, y ) ) {
                        throw new LimitFault();
                     }
                  }
                  else {
                     scaledBuffer = sourceBuffer.r1( 9u, x, y );
                     if ( scaledBuffer == null ) {
                        throw new LimitFault();
                     }
                  }
               }

               if ( scaledBuffer.acl() == this.GetWidth() && scaledBuffer.acm() == this.GetHeight() ) {
                  surface.P2( scaledBuffer, false, transparentPixel );
               }
               else {
                  surface.P2( scaledBuffer, true, transparentPixel );
               }

               needsRedraw = true;

               if ( requestedRegion.Width > 0 ) {
                  useregion1d = requestedRegion;
                  requestedRegion = new Rectangle();
                  appliedRegion = new Rectangle();
                  this.ApplyBounds( useregion1d );
                  return;
               }

               if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
                  ( (ControlHost)hostControl ).L1( this, false );
               }
            }
         }
         else {
            // Without an image the surface is resized and refilled with fillPixel, and a border,
            // if any, is drawn by b3 over the full size.
            surface.N1( 9u, this.GetWidth(), this.GetHeight(), fillPixel );

            if ( borderSize > 0 ) {
               surface.b3( 0, 0, this.GetWidth(), this.GetHeight(), borderColor, borderSize, ref graphicschanged1 );
            }

            needsRedraw = true;

            if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
               ( (ControlHost)hostControl ).L1( this, false );
            }
         }
      }
   }

   public int GetWidth() {
      return currentSize.Width;
   }

   public int GetHeight() {
      return currentSize.Height;
   }

   public bool IsVisible() {
      return isVisible;
   }

   /// <summary>
   /// Changes state only when hidden.
   /// </summary>
   public void Show() {
      if ( !isVisible ) {
         isVisible = true;
         needsRedraw = true;
         if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
            ( (ControlHost)hostControl ).L1( this, false );
         }
      }
   }

   /// <summary>
   /// The isVisible test is left out because the flag was just cleared, so the host is still asked
   /// to repaint after the object goes hidden.
   /// </summary>
   public void Hide() {
      if ( isVisible ) {
         isVisible = false;
         needsRedraw = true;
         if ( ( this.updateDepth == 0 ) && this.IsHostVisible() && !isConstructing ) {
            ( (ControlHost)hostControl ).L1( this, false );
         }
      }
   }

   public void ToggleVisible() {
      if ( !isVisible ) {
         this.Show();
      }
      else {
         this.Hide();
      }
   }

   public void SetVisible( bool visible ) {
      if ( visible ) {
         this.Show();
      }
      else {
         this.Hide();
      }
   }

   /// <summary>
   /// Both host queries go through the IHostContainer cast of the parent.
   /// </summary>
   public bool IsHostReady() {
      return ( (IHostContainer)hostControl ).IsHostReady();
   }

   public bool IsHostVisible() {
      return ( (IHostContainer)hostControl ).IsHostVisible();
   }

   public bool IsEnabled() {
      return isEnabled;
   }

   /// <summary>
   /// Within this class the enabled state only gates handlers in HandleClick, HandleActivate and
   /// TryRaiseClick*; a change still requests a repaint.
   /// </summary>
   public void Enable() {
      if ( !isEnabled ) {
         isEnabled = true;
         needsRedraw = true;
         if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
            ( (ControlHost)hostControl ).L1( this, false );
         }
      }
   }

   public void Disable() {
      if ( isEnabled ) {
         isEnabled = false;
         needsRedraw = true;
         if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
            ( (ControlHost)hostControl ).L1( this, false );
         }
      }
   }

   public void ToggleEnabled() {
      if ( !isEnabled ) {
         this.Enable();
      }
      else {
         this.Disable();
      }
   }

   public void SetEnabled( bool active ) {
      if ( active ) {
         this.Enable();
      }
      else {
         this.Disable();
      }
   }

   /// <summary>
   /// Hit test only: Rectangle.Contains includes the left and top edges and excludes the right and
   /// bottom. At (10, 10) with size 20×5, x 10 to 29 and y 10 to 14 hit, while (30, 12) misses.
   /// </summary>
   internal bool ContainsPointVisible( Point location ) {
      if ( new Rectangle( currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height ).Contains( location ) ) {
         if ( this.IsVisible() && this.IsHostVisible() ) {
            return true;
         }
         else {
            return false;
         }
      }
      else {
         return false;
      }
   }

   /// <summary>
   /// Returns true whenever the point hits a visible object on a visible host, even if no handler
   /// runs because the object is disabled, the host is not ready or a cursor hold blocks it; false
   /// means the point was outside or hidden.
   /// </summary>
   public bool HandleClick( Point location ) {
      bool graphicschanged1 = false;
      if ( new Rectangle( currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height ).Contains( location ) ) {
         if ( this.IsVisible() && this.IsHostVisible() ) {
            if ( this.IsEnabled() && this.IsHostReady() ) {
               if ( cursorHoldCount == 0 || clickConfirmationRequired ) {
                  // The dispatcher is created once, on the first click that passes all checks, and
                  // only when useClickDispatcher is set and a host exists.
                  if ( useClickDispatcher && this.GetHostControl() != null && clickDispatcher == null ) {
                     clickDispatcher = ClickDispatcher.M( (IHostContainer)hostControl );
                  }

                  if ( useClickDispatcher ) {
                     ClickDispatcher.L( hostControl, ref graphicschanged1 );
                  }
                  // The object-receiving handler comes first; the constructor allows at most one
                  // of the two to be set.
                  if ( objectClickHandler != null ) {
                     objectClickHandler( this );
                  }
                  else if ( clickHandler != null ) {
                     clickHandler();
                  }
               }
            }
            return true;
         }
         else {
            return false;
         }
      }
      else {
         return false;
      }
   }

   /// <summary>
   /// Same hit and gating rules as HandleClick but without the dispatcher; action handlers are
   /// tried first, then the click handlers, so an object with only a click handler still responds.
   /// </summary>
   public bool HandleActivate( Point location ) {
      if ( new Rectangle( currentLocation.X, currentLocation.Y, currentSize.Width, currentSize.Height ).Contains( location ) ) {
         if ( this.IsVisible() && this.IsHostVisible() ) {
            if ( this.IsEnabled() && this.IsHostReady() ) {
               if ( cursorHoldCount == 0 || clickConfirmationRequired ) {
                  if ( objectActionHandler != null ) {
                     objectActionHandler( this );
                  }
                  else if ( actionHandler != null ) {
                     actionHandler();
                  }
                  else if ( objectClickHandler != null ) {
                     objectClickHandler( this );
                  }
                  else if ( clickHandler != null ) {
                     clickHandler();
                  }
               }
            }
            return true;
         }
         else {
            return false;
         }
      }
      else {
         return false;
      }
   }

   /// <summary>
   /// No hit test; returns false when disabled, the host is not ready or the object is hidden, and
   /// true otherwise even if no handler is set. Host visibility and cursor holds are not checked.
   /// </summary>
   internal bool TryRaiseClick() {
      if ( this.IsEnabled() && this.IsHostReady() ) {
         if ( this.IsVisible() ) {
            if ( objectClickHandler != null ) {
               objectClickHandler( this );
            }
            else if ( clickHandler != null ) {
               clickHandler();
            }
            return true;
         }
         else {
            return false;
         }
      }
      else {
         return false;
      }
   }

   /// <summary>
   /// Like TryRaiseClick but ignores visibility.
   /// </summary>
   internal bool TryRaiseClickAlways() {
      if ( this.IsEnabled() && this.IsHostReady() ) {
         if ( objectClickHandler != null ) {
            objectClickHandler( this );
         }
         else if ( clickHandler != null ) {
            clickHandler();
         }
         return true;
      }
      else {
         return false;
      }
   }

   /// <summary>
   /// Runs the click handler with no checks at all.
   /// </summary>
   internal void RaiseClick() {
      if ( objectClickHandler != null ) {
         objectClickHandler( this );
      }
      else if ( clickHandler != null ) {
         clickHandler();
      }
   }

   /// <summary>
   /// Draws only outside an update, while visible, and when the clip rectangle overlaps the
   /// object's bounds.
   /// </summary>
   public void Paint( Graphics graphicscontext, Rectangle clipregion ) {
      if ( ( this.updateDepth == 0 ) && this.IsVisible() && this.IsHostVisible() ) {
         if ( clipregion.IntersectsWith( new Rectangle( new Point( currentLocation.X, currentLocation.Y ), currentSize ) ) ) {
            this.Render( graphicscontext, clipregion );
         }
      }
   }

   /// <summary>
   /// Repeats the update and visibility checks, clears needsRedraw even when graphicscontext is
   /// null, and has x4 draw the surface at the current location.
   /// </summary>
   private void Render( Graphics graphicscontext, Rectangle clipregion ) {
      if ( ( this.updateDepth == 0 ) && IsVisible() && IsHostVisible() ) {
         needsRedraw = false;

         if ( graphicscontext != null ) {
            surface.x4( graphicscontext, this.GetLocation().X, this.GetLocation().Y );
         }
      }
   }

   /// <summary>
   /// Keeps the current transparent mode. Both regions are cleared, so an earlier ApplyBounds
   /// request is dropped. Null removes any current image; an image for which adr on the source
   /// returns true is ignored; otherwise the result of grobject.o1(9u), not grobject, is handed to
   /// ReplaceSurface, which takes ownership of it.
   /// </summary>
   internal void SetSurface( PixelBuffer grobject ) {
      requestedRegion = new Rectangle();
      appliedRegion = new Rectangle();

      if ( grobject == null ) {
         if ( sourceBuffer != null ) {
            this.ReplaceSurface( null, transparentPixel );
         }

         return;
      }

      if ( sourceBuffer != null ) {
         if ( sourceBuffer.adr( grobject ) ) {
            return;
         }

         this.ReplaceSurface( grobject.o1( 9u ), transparentPixel );
      }
      else {
         this.ReplaceSurface( grobject.o1( 9u ), transparentPixel );
      }
   }

   /// <summary>
   /// Like SetSurface but with a new transparent mode. When adr on the source returns true, the
   /// image is kept and only the mode changes: ado is called over the scaled image's extents and
   /// any reported change joins needsRedraw. With no image and a null argument only the mode is
   /// recorded.
   /// </summary>
   internal void SetSurfaceWithMode( PixelBuffer grobject, uint transparentpixel ) {
      bool graphicschanged1 = false;
      requestedRegion = new Rectangle();
      appliedRegion = new Rectangle();

      if ( grobject == null ) {
         if ( sourceBuffer != null ) {
            this.ReplaceSurface( null, transparentpixel );
            return;
         }

         transparentPixel = transparentpixel;
         return;
      }

      if ( sourceBuffer != null ) {
         if ( sourceBuffer.adr( grobject ) ) {
            if ( transparentPixel == transparentpixel ) {
               return;
            }

            if ( surface == null ) {
               this.RebuildSurface();
            }

            if ( !surface.ado( scaledBuffer.acl(), scaledBuffer.acm(), transparentpixel, ref graphicschanged1 ) ) {
               throw new LimitFault();
            }

            transparentPixel = transparentpixel;

            needsRedraw = graphicschanged1 || needsRedraw;

            if ( needsRedraw && ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
               ( (ControlHost)hostControl ).L1( this, false );
            }
            return;
         }

         this.ReplaceSurface( grobject.o1( 9u ), transparentpixel );
      }
      else {
         this.ReplaceSurface( grobject.o1( 9u ), transparentpixel );
      }
   }

   /// <summary>
   /// Passes grobject itself to ReplaceSurface, which stores it as the source or disposes it, so
   /// the caller gives up ownership.
   /// </summary>
   internal void SetSurfaceKeepMode( PixelBuffer grobject ) {
      this.ReplaceSurface( grobject, transparentPixel );
   }

   /// <summary>
   /// Takes ownership of grobject, releases the old source, picks a scaled buffer and redraws the
   /// surface in one of several modes.
   /// </summary>
   internal void ReplaceSurface( PixelBuffer grobject, uint transparentpixel ) {
      int w0 = 0;
      int h0 = 0;
      int w1 = 0;
      int h1 = 0;
      bool graphicschanged1 = false;
      requestedRegion = new Rectangle();
      appliedRegion = new Rectangle();

      // Creates a blank surface if none exists yet.
      if ( surface == null ) {
         this.RebuildSurface();
      }

      if ( sourceBuffer != null ) {
         // When adr on the current source returns true, grobject is disposed and only a change of
         // mode is applied through ado.
         if ( grobject != null && sourceBuffer.adr( grobject ) ) {
            grobject.Dispose();
            grobject = null;

            if ( transparentPixel == transparentpixel ) {
               return;
            }

            if ( !surface.ado( scaledBuffer.acl(), scaledBuffer.acm(), transparentpixel, ref graphicschanged1 ) ) {
               throw new LimitFault();
            }

            transparentPixel = transparentpixel;

            needsRedraw = graphicschanged1 || needsRedraw;

            if ( needsRedraw && ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
               ( (ControlHost)hostControl ).L1( this, false );
            }
            return;
         }

         // The old scaled extents are kept in w0, h0 for the redraw below; a scaled buffer
         // separate from the source moves to spareBuffer for reuse, and the source is disposed.
         w0 = scaledBuffer.acl();
         h0 = scaledBuffer.acm();
         if ( object.ReferenceEquals( scaledBuffer, sourceBuffer ) ) {
            scaledBuffer = null;
         }
         else {
            spareBuffer = scaledBuffer;
            scaledBuffer = null;
         }
         sourceBuffer.Dispose();
         sourceBuffer = null;
      }
      else {
         // No image before and none now: only the mode is recorded.
         if ( grobject == null ) {
            transparentPixel = transparentpixel;
            return;
         }

         // w0 of 0 marks that there was no previous image.
         w0 = 0;
         h0 = 0;
      }

      if ( grobject != null ) {
         sourceBuffer = grobject;

         // k3 gives the scaled size w1, h1; the scaled buffer is the source itself when sizes
         // match, otherwise spareBuffer refilled by E1, otherwise a new buffer from r1.
         if ( !sourceBuffer.k3( this.GetWidth(), this.GetHeight(), ref w1, ref h1, scaleFlag ) ) {
            throw new LimitFault();
         }

         if ( w1 == sourceBuffer.acl() && h1 == sourceBuffer.acm() ) {
            scaledBuffer = sourceBuffer;
         }
         else if ( spareBuffer != null ) {
            scaledBuffer = spareBuffer;
            spareBuffer = null;
            if ( !sourceBuffer.E1( 9u, (Surface)scaledBuffer, w1, h1 ) ) {
               throw new LimitFault();
            }
         }
         else {
            scaledBuffer = sourceBuffer.r1( 9u, w1, h1 );
            if ( scaledBuffer == null ) {
               throw new LimitFault();
            }
         }

         // After a previous image: an exact fit draws with P2(false), an unchanged mode draws with
         // adp given the old extents w0, h0, and a changed mode draws with P2(true);
         // transparentPixel is updated before each P2 call.
         if ( w0 != 0 ) {
            if ( this.GetWidth() == scaledBuffer.acl() && this.GetHeight() == scaledBuffer.acm() ) {
               transparentPixel = transparentpixel;
               surface.P2( scaledBuffer, false, transparentPixel );
            }
            else if ( transparentpixel == transparentPixel ) {
               surface.adp( scaledBuffer, transparentPixel, w0, h0 );
            }
            else {
               transparentPixel = transparentpixel;
               surface.P2( scaledBuffer, true, transparentPixel );
            }

            needsRedraw = true;

            if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
               ( (ControlHost)hostControl ).L1( this, false );
            }
         }
         else {
            // With no previous image, fillPixel is compared with the old mode before it is
            // overwritten and again with the new one. Only when both match is the border drawn and
            // P2 called with false; with fillPixel 5, old mode 5 and new mode 7, P2 gets true and
            // no border is drawn.
            if ( fillPixel == transparentPixel ) {
               transparentPixel = transparentpixel;
               if ( fillPixel == transparentPixel ) {
                  if ( borderSize > 0 ) {
                     surface.b3( 0, 0, this.GetWidth(), this.GetHeight(), borderColor, borderSize, ref graphicschanged1 );
                  }
                  surface.P2( scaledBuffer, false, transparentPixel );
               }
               else {
                  surface.P2( scaledBuffer, true, transparentPixel );
               }
            }
            else {
               transparentPixel = transparentpixel;
               surface.P2( scaledBuffer, true, transparentPixel );
            }

            needsRedraw = true;

            if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
               ( (ControlHost)hostControl ).L1( this, false );
            }
         }
      }
      else {
         // Image removed: the same double comparison chooses adn over the old extents w0, h0 with
         // false when fillPixel matches both modes, or adn over the full size with true otherwise;
         // the border is redrawn afterwards in either case.
         if ( fillPixel == transparentPixel ) {
            transparentPixel = transparentpixel;
            if ( fillPixel == transparentPixel ) {
               surface.adn( w0, h0, false, fillPixel );
            }
            else {
               surface.adn( this.GetWidth(), this.GetHeight(), true, fillPixel );
            }
         }
         else {
            transparentPixel = transparentpixel;
            surface.adn( this.GetWidth(), this.GetHeight(), true, fillPixel );
         }

         if ( borderSize > 0 ) {
            surface.b3( 0, 0, this.GetWidth(), this.GetHeight(), borderColor, borderSize, ref graphicschanged1 );
         }

         needsRedraw = true;

         if ( ( this.updateDepth == 0 ) && isVisible && this.IsHostVisible() && !isConstructing ) {
            ( (ControlHost)hostControl ).L1( this, false );
         }
      }
   }

   /// <summary>
   /// Reports whether a source image is set; the surface itself exists from construction on.
   /// </summary>
   internal bool HasSurface() {
      if ( sourceBuffer != null ) {
         return true;
      }
      else {
         return false;
      }
   }

   /// <summary>
   /// Calls may nest; each needs a matching EndUpdate.
   /// </summary>
   public void BeginUpdate() {
      this.updateDepth++;
   }

   /// <summary>
   /// Dropping below zero raises LimitFault. On reaching zero with a redraw pending after
   /// construction, a surface whose size no longer matches is rebuilt, and RebuildSurface requests
   /// any repaint; otherwise the host is asked to repaint if both are visible.
   /// </summary>
   public void EndUpdate() {
      this.updateDepth--;
      if ( this.updateDepth < 0 ) {
         throw new LimitFault();
      }

      if ( ( this.updateDepth == 0 ) && needsRedraw && !isConstructing ) {
         if ( surface == null || surface.acl() != this.GetWidth() || surface.acm() != this.GetHeight() ) {
            this.RebuildSurface();
            return;
         }

         if ( isVisible && this.IsHostVisible() ) {
            ( (ControlHost)hostControl ).L1( this, false );
         }
      }
   }

   /// <summary>
   /// This object cannot hold children; any Attach call raises LimitFault.
   /// </summary>
   public void Attach( IHostContainer childview ) {
      throw new LimitFault();
   }

   public void SetFillColor( Color backgroundcolor ) {
   }

   /// <summary>
   /// Current BeginUpdate nesting depth.
   /// </summary>
   public int GetSuspendCount() {
      return this.updateDepth;
   }

   /// <summary>
   /// True only at (0, 0); IsAtOrigin performs the same test.
   /// </summary>
   public bool IsOriginLocation() {
      Point viewLocation = this.GetLocation();
      if ( viewLocation.X == 0 ) {
         if ( this.GetLocation().Y == 0 ) {
            return true;
         }
      }
      return false;
   }

   public bool IsAtOrigin() {
      Point viewLocation = this.GetLocation();
      if ( viewLocation.X == 0 ) {
         if ( this.GetLocation().Y == 0 ) {
            return true;
         }
      }
      return false;
   }

   /// <summary>
   /// Only the first of nested holds saves the current cursor and switches to
   /// ProgramHost.BlankCursor.
   /// </summary>
   public void BeginCursorHold() {
      this.cursorHoldCount++;
      if ( this.cursorHoldCount == 1 ) {
         savedCursor = currentCursor;
         currentCursor = ProgramHost.BlankCursor;
      }
   }

   /// <summary>
   /// Only the last release brings back the saved cursor; more releases than holds raise
   /// LimitFault.
   /// </summary>
   public void EndCursorHold() {
      this.cursorHoldCount--;
      if ( this.cursorHoldCount < 0 ) {
         throw new LimitFault();
      }
      if ( this.cursorHoldCount == 0 ) {
         currentCursor = savedCursor;
      }
   }

   /// <summary>
   /// While a hold is active the saved cursor is reported, which is the one that returns when the
   /// hold ends.
   /// </summary>
   public Cursor GetCursor() {
      if ( currentCursor == ProgramHost.BlankCursor ) {
         return savedCursor;
      }
      return currentCursor;
   }

   /// <summary>
   /// Null and ProgramHost.BlankCursor are rejected with IndexFault. During a hold the new cursor
   /// replaces the saved one, so it takes effect when the hold ends.
   /// </summary>
   public void SetCursor( Cursor mouseCursor ) {
      if ( mouseCursor == (System.Windows.Forms.Cursor)null ) {
         throw new IndexFault();
      }
      if ( mouseCursor == ProgramHost.BlankCursor ) {
         throw new IndexFault();
      }
      if ( currentCursor == ProgramHost.BlankCursor ) {
         savedCursor = mouseCursor;
      } else {
         currentCursor = mouseCursor;
      }
   }

   /// <summary>
   /// Reports the cursor hold count used by BeginCursorHold and EndCursorHold.
   /// </summary>
   public int GetPressDepth() {
      return this.cursorHoldCount;
   }
}
