using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Klasa implementująca element interfejsu graficznego (GUI) wyświetlający siatkę piętnastu obrazów, z których jeden jest wybrany.
/// </summary>
internal sealed class ImageCell: ControlBase, IRenderable, IHostContainer
{
   #region Stałe i typy.

   /// <summary>
   /// Domyślne flagi powierzchni rysowania.
   /// </summary>
   public const uint DefaultFlags = 0u;

   /// <summary>
   /// Delegat wywoływany po zmianie wybranego obrazu.
   /// </summary>
   /// <param name="cell">
   /// Element, w którym nastąpiła zmiana.
   /// </param>
   public delegate void ChangedHandler( ImageCell cell );

   #endregion Stałe i typy.

   #region Pola.

   /// <summary>
   /// Rejestr wszystkich utworzonych elementów i blokada chroniąca go.
   /// </summary>
   private static SpinLock registryLock = new SpinLock();
   private static ImageCell[] registry = new ImageCell[1024];

   private ClickDispatcher clickDispatcher;
   private bool needsRedraw;
   private int busyDepth;
   private ChangedHandler changedHandler;
   private Surface surface;
   private uint surfaceFlags;
   private Control owner;
   private int suspendCount;

   /// <summary>
   /// Położenie kolumn i wierszy siatki obrazów na powierzchni rysowania.
   /// </summary>
   private int[] slotColumns = new int[5];
   private int[] slotRows = new int[5];

   private int currentSlot;
   private bool useClickDispatcher = true;
   private Cursor savedCursor = Cursors.Default;
   private Cursor cursor = Cursors.Default;
   private bool constructing = true;
   private bool visible = true;
   private Size size = default( Size );
   private bool enabled = true;

   /// <summary>
   /// Obrazy źródłowe, obrazy przeskalowane oraz obrazy zapasowe do ponownego użycia.
   /// </summary>
   private PixelBuffer[] images = new PixelBuffer[15];
   private PixelBuffer[] scaledImages = new PixelBuffer[15];
   private PixelBuffer[] spareImages = new PixelBuffer[15];

   private Point location = default( Point );

   #endregion Pola.

   #region Tworzenie.

   internal static ImageCell CreateDefault( IHostContainer host, uint flags, Point location, Size size )
   {
      return Create( host, flags, location, size, null, true, true, true );
   } // CreateDefault

   internal static ImageCell CreateWithCallback( IHostContainer host, uint flags, Point location, Size size, ChangedHandler handler )
   {
      return Create( host, flags, location, size, handler, true, true, true );
   } // CreateWithCallback

   internal static ImageCell CreateVisible( IHostContainer host, uint flags, Point location, Size size, ChangedHandler handler, bool enabled )
   {
      return Create( host, flags, location, size, handler, enabled, true, true );
   } // CreateVisible

   internal static ImageCell CreateEnabled( IHostContainer host, uint flags, Point location, Size size, ChangedHandler handler, bool enabled, bool visible )
   {
      return Create( host, flags, location, size, handler, enabled, visible, true );
   } // CreateEnabled

   /// <summary>
   /// Procedura tworzy element i dodaje go do wskazanego kontenera.
   /// </summary>
   internal static ImageCell Create( IHostContainer host, uint flags, Point location, Size size, ChangedHandler handler, bool enabled, bool visible, bool useClickDispatcher )
   {
      ImageCell cell;

      // A container is required, because the element is cast to it and added as its child.
      if ( host == null )
      {
         throw new IndexFault();
      } // if

      cell = new ImageCell( host, flags, location, size, handler, enabled, visible, useClickDispatcher );
      host.AddChild( cell );
      return cell;
   } // Create

   private ImageCell( IHostContainer host, uint flags, Point location, Size size, ChangedHandler handler, bool enabled, bool visible, bool useClickDispatcher )
   {
      // The whole setup runs suspended, and constructing stays true until the end, so the setters
      // below do not notify the host of a half-built element.
      SuspendLayout();
      changedHandler = handler;
      owner = (Control)host;
      surfaceFlags = flags;
      this.useClickDispatcher = useClickDispatcher;
      // Starting at a valid 1 by 1 size means SetSize sees any other requested size as a change.
      this.size = new Size( 1, 1 );
      SetLocation( location );
      SetSize( size );
      SetEnabled( enabled );
      SetVisible( visible );
      ResumeLayout();
      RebuildSurface();
      // The element is registered only after it has been fully set up.
      Register( this );
      constructing = false;
   } // ImageCell

   /// <summary>
   /// Procedura dopisuje element do rejestru, powiększając go w razie potrzeby.
   /// </summary>
   private static void Register( ImageCell cell )
   {
      int lockToken = 0;
      ImageCell[] previous;

      if ( cell == null )
      {
         throw new IndexFault();
      } // if

      try
      {
         // Spin until the lock hands out a nonzero token. Zero means the lock was not taken.
         do
         {
            registryLock.due( ref lockToken );
         } while ( lockToken == 0 );

         // Registering the same element twice raises LimitFault. The catch below only releases the
         // lock.
         for ( int index = 0; index < registry.Length; index++ )
         {
            if ( object.ReferenceEquals( registry[index], cell ) )
            {
               throw new LimitFault();
            } // if
         } // for

         for ( int index = 0; index < registry.Length; index++ )
         {
            if ( registry[index] == null )
            {
               registry[index] = cell;
               registryLock.duf( lockToken );
               return;
            } // if
         } // for

         previous = registry;
         // When the registry is full it grows by 1024. For example, 1024 slots grow to 2048, and
         // the new element goes at index 1024.
         registry = new ImageCell[previous.Length + 1024];
         Array.Copy( previous, registry, previous.Length );
         registry[previous.Length] = cell;
         registryLock.duf( lockToken );
      }
      catch ( Exception )
      {
         // The lock is released only if it was actually taken before the exception.
         if ( lockToken != 0 )
         {
            registryLock.duf( lockToken );
         } // if
      } // try
   } // Register

   #endregion Tworzenie.

   #region Własności.

   /// <summary>
   /// Procedura zwraca pozycję lewego górnego rogu elementu.
   /// </summary>
   public Point GetLocation()
   {
      return location;
   } // GetLocation

   /// <summary>
   /// Procedura zwraca rozmiar elementu.
   /// </summary>
   public Size GetSize()
   {
      return size;
   } // GetSize

   public int GetWidth()
   {
      return size.Width;
   } // GetWidth

   public int GetHeight()
   {
      return size.Height;
   } // GetHeight

   /// <summary>
   /// Procedura zwraca kopię obrazu źródłowego o wskazanym numerze lub null, gdy obraz nie został ustawiony.
   /// </summary>
   internal PixelBuffer GetSlotImage( uint slot )
   {
      if ( slot >= images.Length )
      {
         throw new IndexFault();
      } // if

      if ( images[slot] == null )
      {
         return null;
      } // if

      // A copy is returned so that the caller cannot change or dispose the stored image.
      return images[slot].o1( 8u );
   } // GetSlotImage

   /// <summary>
   /// Procedura zwraca numer wybranego obrazu.
   /// </summary>
   internal int GetCurrentSlot()
   {
      return currentSlot;
   } // GetCurrentSlot

   /// <summary>
   /// Procedura zwraca kontrolkę, w której znajduje się element.
   /// </summary>
   public Control GetOwner()
   {
      return owner;
   } // GetOwner

   internal bool HasImages()
   {
      // Only complete sets are ever stored, so the first slot stands for the whole set.
      return images[0] != null;
   } // HasImages

   public bool GetVisible()
   {
      return visible;
   } // GetVisible

   public bool GetEnabled()
   {
      return enabled;
   } // GetEnabled

   public bool IsHostReady()
   {
      return ( owner as IHostContainer ).IsHostReady();
   } // IsHostReady

   public bool IsHostVisible()
   {
      return ( owner as IHostContainer ).IsHostVisible();
   } // IsHostVisible

   public int GetSuspendCount()
   {
      return suspendCount;
   } // GetSuspendCount

   public int GetBusyDepth()
   {
      return busyDepth;
   } // GetBusyDepth

   public bool IsOriginLocation()
   {
      return GetLocation().X == 0 && GetLocation().Y == 0;
   } // IsOriginLocation

   public bool IsOriginPoint()
   {
      return GetLocation().X == 0 && GetLocation().Y == 0;
   } // IsOriginPoint

   #endregion Własności.

   #region Metody.

   /// <summary>
   /// Procedura zaznacza konieczność odświeżenia elementu i, gdy to możliwe, zgłasza to kontrolce nadrzędnej.
   /// </summary>
   /// <param name="layoutChanged">
   /// Czy zmieniło się położenie lub rozmiar elementu.
   /// </param>
   private void RequestRedraw( bool layoutChanged )
   {
      needsRedraw = true;

      // needsRedraw stays true when the host cannot be told yet, so ResumeLayout can pass the
      // request on later.
      if ( suspendCount == 0 && visible && IsHostVisible() && !constructing )
      {
         ( owner as ControlHost ).L1( this, layoutChanged );
      } // if
   } // RequestRedraw

   /// <summary>
   /// Procedura powiadamia o zmianie wybranego obrazu.
   /// </summary>
   private void NotifyChanged()
   {
      // The dispatcher is created on first use. Without a dispatcher no notification is sent, and
      // the callback is not called.
      if ( useClickDispatcher && GetOwner() != null && clickDispatcher == null )
      {
         clickDispatcher = ClickDispatcher.M( (IHostContainer)owner );
      } // if

      if ( clickDispatcher != null )
      {
         clickDispatcher.J3();

         if ( changedHandler != null )
         {
            changedHandler( this );
         } // if

         ChangeNotifier.C( (IHostContainer)owner );
      } // if
   } // NotifyChanged

   /// <summary>
   /// Procedura rysuje wyróżnienie wybranego obrazu na powierzchni rysowania.
   /// </summary>
   private void DrawCurrentSlot()
   {
      bool changed = false;
      int columns;

      // Only slots 0 to 14 can be highlighted. Any other value throws.
      if ( currentSlot < 0 || currentSlot > 14 )
      {
         throw new LimitFault();
      } // if

      // The grid is either 5 columns by 3 rows or 3 columns by 5 rows. For example, with 5 columns
      // slot 7 is column 7 % 5 = 2 and row 7 / 5 = 1.
      columns = ( slotRows[3] == 0 ) ? 5 : 3;

      if ( !surface.c3( slotColumns[currentSlot % columns], slotRows[currentSlot / columns], scaledImages[0].acl(), scaledImages[0].acm(), 2, ref changed ) )
      {
         throw new LimitFault();
      } // if
   } // DrawCurrentSlot

   /// <summary>
   /// Procedura ustala wybrany obraz.
   /// </summary>
   internal void SetSlot( int slot )
   {
      if ( slot != currentSlot )
      {
         // The current slot is drawn again before the change so its highlight is replaced, and
         // then the new slot is drawn.
         if ( scaledImages[0] != null && currentSlot >= 0 && currentSlot <= 14 )
         {
            DrawCurrentSlot();
         } // if

         currentSlot = slot;

         if ( scaledImages[0] != null )
         {
            DrawCurrentSlot();
            RequestRedraw( false );
         } // if

         // Listeners hear about the change even when no images are present yet.
         NotifyChanged();
      } // if
   } // SetSlot

   public void SetLocation( Point value )
   {
      location = value;
      RequestRedraw( true );
   } // SetLocation

   public void SetSize( Size value )
   {
      // Width and height are changed inside one suspension, so a combined change rebuilds the
      // surface once.
      if ( value.Width != GetWidth() || value.Height != GetHeight() )
      {
         SuspendLayout();
         SetWidth( value.Width );
         SetHeight( value.Height );
         ResumeLayout();
      } // if
   } // SetSize

   public void SetWidth( int width )
   {
      // Zero or negative sizes are rejected. The minimum is 1 pixel.
      if ( width < 1 )
      {
         throw new IndexFault();
      } // if

      if ( width != size.Width )
      {
         SuspendLayout();
         size = new Size( width, size.Height );
         needsRedraw = true;
         ResumeLayout();
         RequestRedraw( true );
      } // if
   } // SetWidth

   public void SetHeight( int height )
   {
      if ( height < 1 )
      {
         throw new IndexFault();
      } // if

      if ( height != size.Height )
      {
         SuspendLayout();
         size = new Size( size.Width, height );
         needsRedraw = true;
         ResumeLayout();
         RequestRedraw( true );
      } // if
   } // SetHeight

   /// <summary>
   /// Procedura przekazuje przeskalowane obrazy do powierzchni rysowania.
   /// </summary>
   private void CommitScaledImages( bool resetSurface )
   {
      surface.Y2( scaledImages[0], scaledImages[1], scaledImages[2], scaledImages[3], scaledImages[4], scaledImages[5], scaledImages[6], scaledImages[7], scaledImages[8], scaledImages[9], scaledImages[10], scaledImages[11], scaledImages[12], scaledImages[13], scaledImages[14], resetSurface, surfaceFlags );
   } // CommitScaledImages

   /// <summary>
   /// Procedura tworzy lub dopasowuje powierzchnię rysowania do rozmiaru elementu i ponownie skaluje obrazy.
   /// </summary>
   private void RebuildSurface()
   {
      int width = 0;
      int height = 0;

      if ( surface == null )
      {
         // A newly created surface has no images to place yet. Scaling happens when images are
         // applied.
         surface = Surface.agx( 9u, GetWidth(), GetHeight(), surfaceFlags );
         return;
      } // if

      if ( surface.acl() == GetWidth() && surface.acm() == GetHeight() )
      {
         return;
      } // if

      surface.N1( 9u, GetWidth(), GetHeight(), surfaceFlags );

      // Without images there is nothing to rescale, but the resized surface still needs
      // repainting.
      if ( images[0] == null )
      {
         RequestRedraw( false );
         return;
      } // if

      if ( !images[0].v3( surface.acl(), surface.acm(), ref width, ref height, ref slotColumns[0], ref slotColumns[1], ref slotColumns[2], ref slotColumns[3], ref slotColumns[4], ref slotRows[0], ref slotRows[1], ref slotRows[2], ref slotRows[3], ref slotRows[4], false ) )
      {
         throw new LimitFault();
      } // if

      // Scaled images share the source objects when the sources already have the fitted size.
      // Separate scaled copies are made only when the new fitted size differs.
      if ( object.ReferenceEquals( scaledImages[0], images[0] ) )
      {
         if ( images[0].acl() != width || images[0].acm() != height )
         {
            for ( int index = 0; index < images.Length; index++ )
            {
               // A spare from an earlier resize is reused as the target of rescaling, so no new
               // buffer is allocated.
               if ( spareImages[index] != null )
               {
                  scaledImages[index] = spareImages[index];
                  spareImages[index] = null;

                  if ( !images[index].E1( 8u, (object)scaledImages[index] as Surface, width, height ) )
                  {
                     throw new LimitFault();
                  } // if
               }
               else
               {
                  scaledImages[index] = images[index].r1( 8u, width, height );

                  if ( scaledImages[index] == null )
                  {
                     throw new LimitFault();
                  } // if
               } // if
            } // for
         } // if
      }
      else if ( width != scaledImages[0].acl() || height != scaledImages[0].acm() )
      {
         // The new fitted size equals the source size, so the scaled slots point at the sources
         // again. The old scaled buffers are kept as spares for a later resize.
         if ( images[0].acl() == width && images[0].acm() == height )
         {
            for ( int index = 0; index < images.Length; index++ )
            {
               spareImages[index] = scaledImages[index];
               scaledImages[index] = images[index];
            } // for
         }
         else
         {
            // Both the source and the fitted size differ, so the existing scaled buffers are
            // rescaled in place.
            for ( int index = 0; index < images.Length; index++ )
            {
               if ( !images[index].E1( 8u, (object)scaledImages[index] as Surface, width, height ) )
               {
                  throw new LimitFault();
               } // if
            } // for
         } // if
      } // if

      // The surface is reset here because the slot positions were recomputed for the new size.
      CommitScaledImages( true );

      if ( currentSlot >= 0 && currentSlot <= 14 )
      {
         DrawCurrentSlot();
      } // if

      RequestRedraw( false );
   } // RebuildSurface

   public void Show()
   {
      if ( !visible )
      {
         visible = true;
         RequestRedraw( false );
      } // if
   } // Show

   public void Hide()
   {
      if ( visible )
      {
         RequestRedraw( false );
         visible = false;
      } // if
   } // Hide

   public void ToggleVisible()
   {
      if ( !visible )
      {
         Show();
         return;
      } // if

      Hide();
   } // ToggleVisible

   public void SetVisible( bool value )
   {
      if ( value )
      {
         Show();
         return;
      } // if

      Hide();
   } // SetVisible

   public void Enable()
   {
      if ( !enabled )
      {
         enabled = true;
         RequestRedraw( false );
      } // if
   } // Enable

   public void Disable()
   {
      if ( enabled )
      {
         enabled = false;
         RequestRedraw( false );
      } // if
   } // Disable

   public void ToggleEnabled()
   {
      if ( !enabled )
      {
         Enable();
         return;
      } // if

      Disable();
   } // ToggleEnabled

   public void SetEnabled( bool value )
   {
      if ( value )
      {
         Enable();
         return;
      } // if

      Disable();
   } // SetEnabled

   /// <summary>
   /// Procedura sprawdza, czy punkt leży w widocznym elemencie.
   /// </summary>
   internal bool ContainsPoint( Point point )
   {
      if ( !new Rectangle( location, size ).Contains( point ) )
      {
         return false;
      } // if

      return GetVisible() && IsHostVisible();
   } // ContainsPoint

   /// <summary>
   /// Procedura wybiera obraz leżący pod wskazanym punktem (we współrzędnych elementu).
   /// </summary>
   private void SelectSlotAt( int x, int y )
   {
      int columns;
      int rows;
      int column;
      int row;

      if ( x < 0 || x >= GetWidth() )
      {
         throw new IndexFault();
      } // if

      if ( y < 0 || y >= GetHeight() )
      {
         throw new IndexFault();
      } // if

      if ( scaledImages[0] == null )
      {
         return;
      } // if

      // Slot number is row * columns + column. With 3 columns the rows are 15 / 3 = 5.
      columns = ( slotRows[4] == 0 ) ? 5 : 3;
      rows = 15 / columns;

      column = columns - 1;
      // Scanning from the last column backwards finds the rightmost column that starts at or
      // before x. A point left of the first column selects nothing.
      while ( column >= 0 && x < slotColumns[column] )
      {
         column--;
      } // while

      if ( column < 0 )
      {
         return;
      } // if

      row = rows - 1;
      while ( row >= 0 && y < slotRows[row] )
      {
         row--;
      } // while

      if ( row < 0 )
      {
         return;
      } // if

      // Points in the gap between cells, past the image's width or height, select nothing.
      if ( x < slotColumns[column] + scaledImages[0].acl() && y < slotRows[row] + scaledImages[0].acm() )
      {
         SetSlot( row * columns + column );
      } // if
   } // SelectSlotAt

   /// <summary>
   /// Procedura obsługuje naciśnięcie przycisku myszy.
   /// </summary>
   /// <returns>
   /// Czy punkt leży w widocznym elemencie.
   /// </returns>
   public bool HandleMouseDown( Point point )
   {
      bool captured = false;

      if ( !new Rectangle( location, size ).Contains( point ) )
      {
         return false;
      } // if

      if ( !( GetVisible() && IsHostVisible() ) )
      {
         return false;
      } // if

      // A click on a visible element is reported as handled even when the element is disabled or
      // busy. It only does not change the selection.
      if ( GetEnabled() && IsHostReady() && busyDepth == 0 )
      {
         if ( useClickDispatcher && GetOwner() != null && clickDispatcher == null )
         {
            clickDispatcher = ClickDispatcher.M( (IHostContainer)owner );
         } // if

         if ( useClickDispatcher )
         {
            ClickDispatcher.L( owner, ref captured );
         } // if

         // Selection takes coordinates relative to the element's top left corner.
         SelectSlotAt( point.X - GetLocation().X, point.Y - GetLocation().Y );
      } // if

      return true;
   } // HandleMouseDown

   /// <summary>
   /// Procedura obsługuje ruch myszy.
   /// </summary>
   /// <returns>
   /// Czy punkt leży w widocznym elemencie.
   /// </returns>
   public bool HandleMouseMove( Point point )
   {
      if ( !new Rectangle( location, size ).Contains( point ) )
      {
         return false;
      } // if

      if ( !( GetVisible() && IsHostVisible() ) )
      {
         return false;
      } // if

      if ( GetEnabled() && IsHostReady() && busyDepth == 0 )
      {
         SelectSlotAt( point.X - GetLocation().X, point.Y - GetLocation().Y );
      } // if

      return true;
   } // HandleMouseMove

   /// <summary>
   /// Procedura rysuje element, jeśli przecina on wskazany obszar.
   /// </summary>
   public void Paint( Graphics graphics, Rectangle clip )
   {
      if ( suspendCount == 0 && GetVisible() && IsHostVisible() && clip.IntersectsWith( new Rectangle( location, size ) ) )
      {
         Render( graphics, clip );
      } // if
   } // Paint

   private void Render( Graphics graphics, Rectangle clip )
   {
      if ( suspendCount == 0 && GetVisible() && IsHostVisible() )
      {
         // Painting clears the pending flag. Later requests set it again.
         needsRedraw = false;

         if ( graphics != null )
         {
            surface.x4( graphics, GetLocation().X, GetLocation().Y );
         } // if
      } // if
   } // Render

   /// <summary>
   /// Procedura sprawdza, czy zestaw obrazów jest niepełny lub zawiera obrazy różnych rozmiarów.
   /// </summary>
   private bool IsIncompleteSet( PixelBuffer[] set )
   {
      for ( int index = 0; index < images.Length; index++ )
      {
         if ( set[index] == null )
         {
            return true;
         } // if

         // A set is valid only when all fifteen images exist and all have the size of the first
         // one.
         if ( index > 0 && ( set[0].acl() != set[index].acl() || set[0].acm() != set[index].acm() ) )
         {
            return true;
         } // if
      } // for

      return false;
   } // IsIncompleteSet

   /// <summary>
   /// Procedura ustala obrazy elementu na podstawie kopii przekazanych obrazów.
   /// </summary>
   internal void SetImages( PixelBuffer[] source )
   {
      PixelBuffer[] copies;
      bool invalid;
      bool unchanged;

      if ( source != null )
      {
         if ( source.Length != images.Length )
         {
            throw new IndexFault();
         } // if

         invalid = IsIncompleteSet( source );
      }
      else
      {
         invalid = true;
      } // if

      if ( invalid )
      {
         if ( images[0] != null )
         {
            ApplyImages( null );
         } // if

         return;
      } // if

      if ( images[0] != null )
      {
         unchanged = true;

         // Equal images skip copying entirely.
         for ( int index = 0; index < images.Length; index++ )
         {
            if ( !images[index].adr( source[index] ) )
            {
               unchanged = false;
               break;
            } // if
         } // for

         if ( unchanged )
         {
            return;
         } // if
      } // if

      // Copies are taken so that ApplyImages can own and dispose them without touching the
      // caller's buffers.
      copies = new PixelBuffer[images.Length];

      for ( int index = 0; index < images.Length; index++ )
      {
         copies[index] = source[index].o1( 8u );

         if ( copies[index] == null )
         {
            // If any copy fails, the copies made so far are disposed. The null array then makes
            // ApplyImages clear the element instead of taking a partial set.
            for ( int done = 0; done < index; done++ )
            {
               copies[done].Dispose();
               copies[done] = null;
            } // for

            copies = null;
            break;
         } // if
      } // for

      ApplyImages( copies );
   } // SetImages

   /// <summary>
   /// Procedura zwalnia obraz źródłowy o wskazanym numerze, zachowując jego przeskalowaną kopię do ponownego użycia.
   /// </summary>
   private void ReleaseSlot( int index )
   {
      // When the scaled image is the source object itself, it is dropped rather than kept as a
      // spare, because the source is disposed just below.
      if ( object.ReferenceEquals( scaledImages[index], images[index] ) )
      {
         scaledImages[index] = null;
      }
      else
      {
         spareImages[index] = scaledImages[index];
         scaledImages[index] = null;
      } // if

      images[index].Dispose();
      images[index] = null;
   } // ReleaseSlot

   /// <summary>
   /// Procedura przejmuje przekazane obrazy (bez kopiowania) i przebudowuje powierzchnię rysowania.
   /// </summary>
   internal void ApplyImages( PixelBuffer[] source )
   {
      int width = 0;
      int height = 0;
      bool hadImages = false;
      bool invalid = false;
      bool unchanged = true;
      bool keepLayout = false;

      if ( source != null )
      {
         if ( source.Length != images.Length )
         {
            throw new IndexFault();
         } // if

         invalid = IsIncompleteSet( source );

         // This method owns what it is given. An incomplete or mixed-size set is disposed here and
         // never stored.
         if ( invalid )
         {
            for ( int index = 0; index < images.Length; index++ )
            {
               if ( source[index] != null )
               {
                  source[index].Dispose();
                  source[index] = null;
               } // if
            } // for
         } // if
      }
      else
      {
         invalid = true;
      } // if

      if ( surface == null )
      {
         RebuildSurface();
      } // if

      if ( images[0] != null )
      {
         hadImages = true;

         if ( !invalid )
         {
            unchanged = true;

            for ( int index = 0; index < images.Length; index++ )
            {
               // A slot whose image equals the incoming one keeps the current object. The incoming
               // duplicate is disposed and its entry cleared, so the loops below skip that slot.
               if ( !images[index].adr( source[index] ) )
               {
                  unchanged = false;
               }
               else
               {
                  source[index].Dispose();
                  source[index] = null;
                  // Keeping any slot means the layout must stay as it is, because the kept scaled
                  // images already have the current fitted size.
                  keepLayout = true;
               } // if
            } // for

            if ( unchanged )
            {
               return;
            } // if
         } // if

         if ( !keepLayout )
         {
            // New sources of the same size give the same layout, so the previous fitted size and
            // slot positions are reused and the size is not computed again.
            if ( !invalid && images[0].acl() == source[0].acl() && images[0].acm() == source[0].acm() )
            {
               keepLayout = true;
               width = scaledImages[0].acl();
               height = scaledImages[0].acm();
            } // if

            for ( int index = 0; index < images.Length; index++ )
            {
               ReleaseSlot( index );
            } // for
         }
         else
         {
            width = scaledImages[0].acl();
            height = scaledImages[0].acm();

            for ( int index = 0; index < images.Length; index++ )
            {
               if ( source[index] != null )
               {
                  ReleaseSlot( index );
               } // if
            } // for
         } // if
      }
      else
      {
         // No images before and none valid now, so there is nothing to change.
         if ( invalid )
         {
            return;
         } // if

         hadImages = false;
      } // if

      // An invalid set leaves the element empty. The surface is cleared to its current size and
      // repainted.
      if ( invalid )
      {
         surface.adn( GetWidth(), GetHeight(), true, surfaceFlags );
         RequestRedraw( false );
         return;
      } // if

      if ( !keepLayout && !source[0].v3( surface.acl(), surface.acm(), ref width, ref height, ref slotColumns[0], ref slotColumns[1], ref slotColumns[2], ref slotColumns[3], ref slotColumns[4], ref slotRows[0], ref slotRows[1], ref slotRows[2], ref slotRows[3], ref slotRows[4], false ) )
      {
         throw new LimitFault();
      } // if

      for ( int index = 0; index < images.Length; index++ )
      {
         if ( source[index] != null )
         {
            images[index] = source[index];
            source[index] = null;

            // A source that already has the fitted size is shown directly, sharing the same
            // object, so no copy is made.
            if ( images[index].acl() == width && images[index].acm() == height )
            {
               scaledImages[index] = images[index];
            }
            else if ( spareImages[index] != null )
            {
               scaledImages[index] = spareImages[index];
               spareImages[index] = null;

               if ( !images[index].E1( 8u, (object)scaledImages[index] as Surface, width, height ) )
               {
                  throw new LimitFault();
               } // if
            }
            else
            {
               scaledImages[index] = images[index].r1( 8u, width, height );

               if ( scaledImages[index] == null )
               {
                  throw new LimitFault();
               } // if
            } // if
         } // if
      } // for

      // The surface is reset only when an existing set is replaced with a new layout. A first set,
      // or a set that keeps the layout, is committed without a reset.
      CommitScaledImages( hadImages && !keepLayout );

      if ( currentSlot >= 0 && currentSlot <= 14 )
      {
         DrawCurrentSlot();
      } // if

      RequestRedraw( false );
   } // ApplyImages

   public void SuspendLayout()
   {
      suspendCount++;
   } // SuspendLayout

   public void ResumeLayout()
   {
      suspendCount--;

      // Each ResumeLayout must match an earlier SuspendLayout, and going below zero throws.
      if ( suspendCount < 0 )
      {
         throw new LimitFault();
      } // if

      // Requests made while layout was suspended are acted on only when the outermost suspension
      // ends.
      if ( suspendCount == 0 && needsRedraw && !constructing )
      {
         // A size that no longer matches the surface needs a rebuild first. RebuildSurface then
         // asks for its own repaint when it resizes.
         if ( surface == null || surface.acl() != GetWidth() || surface.acm() != GetHeight() )
         {
            RebuildSurface();
            return;
         } // if

         if ( visible && IsHostVisible() )
         {
            ( owner as ControlHost ).L1( this, false );
         } // if
      } // if
   } // ResumeLayout

   /// <summary>
   /// Element nie może zawierać innych elementów.
   /// </summary>
   public void AddChild( IHostContainer child )
   {
      // The element holds no children, so adding one always throws.
      throw new LimitFault();
   } // AddChild

   public void SetBackColor( Color color )
   {
   } // SetBackColor

   /// <summary>
   /// Procedura rozpoczyna stan zajętości, w którym element ignoruje wybór myszą i używa pustego kursora.
   /// </summary>
   public void BeginWait()
   {
      busyDepth++;

      // Waits can be nested. Only the outermost BeginWait saves the cursor, and only the matching
      // last EndWait restores it.
      if ( busyDepth == 1 )
      {
         savedCursor = cursor;
         cursor = ProgramHost.BlankCursor;
      } // if
   } // BeginWait

   public void EndWait()
   {
      busyDepth--;

      if ( busyDepth < 0 )
      {
         throw new LimitFault();
      } // if

      if ( busyDepth == 0 )
      {
         cursor = savedCursor;
      } // if
   } // EndWait

   public Cursor GetCursor()
   {
      // While busy, the cursor set by the caller is reported rather than the blank one.
      if ( cursor == ProgramHost.BlankCursor )
      {
         return savedCursor;
      } // if

      return cursor;
   } // GetCursor

   public void SetCursor( Cursor value )
   {
      if ( value == null )
      {
         throw new IndexFault();
      } // if

      // The blank cursor is reserved for the busy state and cannot be set directly.
      if ( value == ProgramHost.BlankCursor )
      {
         throw new IndexFault();
      } // if

      // During a wait, a new cursor is stored as the one to restore, so EndWait brings it back.
      if ( cursor == ProgramHost.BlankCursor )
      {
         savedCursor = value;
         return;
      } // if

      cursor = value;
   } // SetCursor

   #endregion Metody.
} // class ImageCell
