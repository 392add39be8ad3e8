/*
 * Keeps one screen element that shows one of 16 equally sized bitmaps, laid out as a 4-by-4 grid
 * of cells, on a PixelSurface drawn into its host control. SetBuffers or ReplaceBuffers take the
 * 16 source bitmaps. UpdateSurface keeps a second set, scaledBuffers, matched to the current cell
 * size, and hands that set to the surface. Hit tests turn a point into a cell index through
 * SelectCellAt and SetCellIndex, and DrawCell applies that index to the surface. Most setters set
 * the changed flag and call the host's HandlePointer, but only while nothing is suspended through
 * Select/Deselect.
 */
using System; 
using System.Drawing; 
using System.Windows.Forms; 

internal sealed partial class UiElement : ControlBase, IHitTestable, IVisualElement
{
	public System.Drawing.Point
	GetLocation()
	{ 
		return elementLocation;
	} /* 將側元件相對母控制物件左上角的座標傳回來 */

	/// <summary>
	/// Returns what CloneWithKeyed(13) gives for the stored buffer, not the stored reference
	/// itself, or null when that slot is empty.
	/// </summary>
	internal IBitmap GetBufferCopy(uint index)
	{
		// Any index past the array end throws, so callers must stay below buffers.Length.
		if (index >= this.buffers.Length)
		{
			throw new NullArgumentFault();
		}
		if (this.buffers[index] == null) return null;

		return this.buffers[index].CloneWithKeyed(13);
	}

  public System.Drawing.Size GetSize()
  {
    return elementSize;
  }

  internal int GetCellIndex()
  {
    return cellIndex;
  }

  /// <summary>
  /// Creates the hover tracker lazily and only when trackHover is set and a host exists. After
  /// that, each call runs J3, the change handler and ContentPane.C in that order. With no tracker,
  /// changedHandler is never invoked from here.
  /// </summary>
  private void UpdateHover()
  {
		if( trackHover && GetHost() != null && hoverTracker == null )
		{
			hoverTracker = HoverTracker.M( (IVisualElement)(object)GetHost() );
		}
		if( hoverTracker != null )
		{
			hoverTracker.J3();
			if( changedHandler != null )
			{
				changedHandler(this);
			}
			ContentPane.C( (IVisualElement)(object)GetHost() );
		}
	}


  /// <summary>
  /// Maps cellIndex to a grid origin, with column = index % 4 and row = index / 4. For example,
  /// index 6 gives column2 and row1, and index 13 gives column1 and row3. It then calls surface.c3
  /// with that origin and the size of scaledBuffers[0], because all cells share one size. A false
  /// return throws InvalidStateFault.
  /// </summary>
  private void DrawCell()
  {
    // Passed by ref to c3; its value after the call is not used.
    bool isRecycled = false;

    switch( cellIndex )
    {
    case 0:
      if( !surface.c3(column0, row0, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 1:
      if( !surface.c3(column1, row0, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 2:
      if( !surface.c3(column2, row0, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 3:
      if( !surface.c3(column3, row0, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 4:
      if( !surface.c3(column0, row1, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
			break;
		case 5:
      if( !surface.c3(column1, row1, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
			break;
		case 6:
      if( !surface.c3(column2, row1, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
			break;
		case 7:
      if( !surface.c3(column3, row1, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 8: 
      if( !surface.c3(column0, row2, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 9:
      if( !surface.c3(column1, row2, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 10:
      if( !surface.c3(column2, row2, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 11:
      if( !surface.c3(column3, row2, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 12: 
      if( !surface.c3(column0, row3, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 13:
      if( !surface.c3(column1, row3, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 14:
      if( !surface.c3(column2, row3, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;
    case 15:
      if( !surface.c3(column3, row3, scaledBuffers[0].acy(), scaledBuffers[0].acz(), 2, ref isRecycled) )
      {
        throw new InvalidStateFault();
      }
      break;

    // Any index outside 0..15 (including -1, meaning no cell) throws, so callers check the range
    // before calling DrawCell.
    default:
      throw new InvalidStateFault();
    }
  }


  /// <summary>
  /// Valid indexes are 0..15. When the index really changes, DrawCell runs once for the outgoing
  /// cell (while cellIndex still holds it) and once for the incoming cell. For example, 3 to 7
  /// calls c3 at (column3,row0) and then at (column3,row1). Setting the same index again does
  /// nothing, not even the hover update.
  /// </summary>
  internal void SetCellIndex(int index)
  {
    if( index >= 0 && index <= 15 )
    {
      if( index != cellIndex )
      {
        // This must run before cellIndex is overwritten; otherwise the old cell's coordinates are
        // lost.
        if( scaledBuffers[0] != null && cellIndex >= 0 && cellIndex <= 15 ) DrawCell();
        cellIndex = index;
  			// With no scaled buffers loaded, only the index is stored; nothing is drawn or marked
  			// changed.
  			if( scaledBuffers[0] != null )
  			{
  		    DrawCell();
  			  changed = true; // 記住發現此屬性值有所變更

          // The host is told only when no Select is open, the element is pressed and displayed,
          // and it is not detached. This same guard appears after every change below.
          if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
          {
            (GetHost() as IPointerHandler).HandlePointer( this, false );
          }
        }
        UpdateHover();
      }
      return;
    }

    // An out-of-range index is accepted only when allowNoCell is set. It turns into -1 after the
    // current cell, if any, gets its DrawCell call.
    if( allowNoCell )
    {
      if( scaledBuffers[0] != null && cellIndex >= 0 && cellIndex <= 15 )
      {
  		  DrawCell();
  		  changed = true; // 記住發現此屬性值有所變更

        if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
        {
          (GetHost() as IPointerHandler).HandlePointer( this, false );
        }
      }
      cellIndex = -1;
      UpdateHover();
      return;
    }

    // Out-of-range index while allowNoCell is false.
    throw new NullArgumentFault();
  }

  /// <summary>
  /// Of the notifications shown, this is the only one that passes true as HandlePointer's second
  /// argument; every other one passes false.
  /// </summary>
  public void SetLocation(System.Drawing.Point point)
  {
    elementLocation = point;

    // 記住發現此屬性值有所變更
    changed = true;

    if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
    {
      (GetHost() as IPointerHandler).HandlePointer( this, true );
    }
  }

  /// <summary>
  /// Runs the size setters inside a Select/Deselect pair. The closing Deselect sees changed and a
  /// surface whose size no longer matches, so it calls UpdateSurface once.
  /// </summary>
  public void SetSize(System.Drawing.Size newSize)
  {
    if( newSize.Width != GetTabIndex() || newSize.Height != GetBorderWidth() )
    {
      Select();

      SetBorderWidth(newSize.Width);
      SetTabIndex(newSize.Height);

      Deselect();
    }
  }

  public System.Windows.Forms.Control GetHost()
  {
    return host;
  }

  /// <summary>
  /// Brings the surface in line with the element size. With no surface yet, it is created filled.
  /// When the surface size already matches the width and height, nothing happens. Otherwise the
  /// surface is resized, and if bitmaps are loaded the scaled set is rebuilt for the new cell size.
  /// After the r3 call, cellWidth and cellHeight are the size every buffer is scaled to, and the
  /// column/row fields are the cell origins.
  /// </summary>
  private void UpdateSurface()
  {
    int cellWidth = 0;
    int cellHeight = 0;

    // 若不持有參考特效元件物件
    if( surface == null )
    {
      // 取得參考特效元件物件

      surface = PixelSurface.CreateFilled( 9, GetTabIndex(), GetBorderWidth(), key );
    }

    // 若已持有參考特效元件物件
    else
    {
      // 若「參考特效元件物件的寬與高」與「母控制物件側元件的寬與高」不一樣
      if( surface.acy() != GetTabIndex() || surface.acz() != GetBorderWidth() )
      {
        // 若持有參考側元件物件
        if( buffers[0] != null )
        {
          // The resize must happen first, because the r3 call reads the new surface size through
          // acy and acz.
          surface.ResizeFilled( 9, GetTabIndex(), GetBorderWidth(), key );

          // 持有參考側元件物件
          if( !buffers[0].r3( surface.acy(), surface.acz(), ref cellWidth, ref cellHeight, ref column0, ref column1, ref column2, ref column3, ref row0, ref row1, ref row2, ref row3, false ) )
          {
            throw new InvalidStateFault();
          }

          // Here slot 0 of the scaled set is the original bitmap itself, meaning no scaled copies
          // exist yet. If the originals no longer match the cell size, copies are made for all 16
          // slots.
          if( (object)scaledBuffers[0] == buffers[0] )
          {
            // 若必需取得新的「特效側元件物件」時
            if( buffers[0].acy() != cellWidth || buffers[0].acz() != cellHeight )
            {
              // 取得一個新的「特效側元件物件」


              for( int index = 0; index < buffers.Length; index++ )
              {
                // A spare kept from an earlier scaling is reused as the CopyToExact target.
                // Otherwise DuplicateKeyed allocates a new one.
                if( spareBuffers[index] != null )
                {
                  scaledBuffers[index] = (IBitmap) spareBuffers[index];
                  spareBuffers[index] = null;

                  if( !buffers[index].CopyToExact( 13, scaledBuffers[index] as PixelSurface, cellWidth, cellHeight ) )
                  {
                    throw new InvalidStateFault();
                  }
                }
                else
                {
                  // A null result means no scaled copy could be made, and that is treated as
                  // fatal.
                  scaledBuffers[index] = buffers[index].DuplicateKeyed( 13, cellWidth, cellHeight );
                  if( scaledBuffers[index] == null ) throw new InvalidStateFault();
                }
              }
            }

            // The surface always receives exactly slots 0..15 of the scaled set.
            surface.U2( scaledBuffers[0], scaledBuffers[1], scaledBuffers[2], scaledBuffers[3],
                         scaledBuffers[4], scaledBuffers[5], scaledBuffers[6], scaledBuffers[7],
                         scaledBuffers[8], scaledBuffers[9], scaledBuffers[10], scaledBuffers[11],
                         scaledBuffers[12], scaledBuffers[13], scaledBuffers[14], scaledBuffers[15],
                         true, key );

  				  // The current cell is drawn again on the rebuilt surface, so the selection stays
  				  // visible after a resize.
  				  if( cellIndex >= 0 && cellIndex <= 15 ) DrawCell();

            changed = true; // 記住發現此屬性值有所變更

            if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
            {
              (GetHost() as IPointerHandler).HandlePointer( this, false );
            }
  				  return;
          }

          // 若必需取得新的「側元件物件」時
          if( cellWidth != scaledBuffers[0].acy() || cellHeight != scaledBuffers[0].acz() )
          {
            // 若不必重新取得「側元件物件」時
            if( buffers[0].acy() == cellWidth && buffers[0].acz() == cellHeight )
            {

              // The originals already have the new cell size, so the scaled copies move into
              // spareBuffers for later reuse and each slot points back at its original.
              for( int index = 0; index < buffers.Length; index++ )
              {
                spareBuffers[index] = scaledBuffers[index];
                scaledBuffers[index] = buffers[index];
              }
            }

            // 若必需重新取得「側元件物件」時
            else
            {

              // Both sizes differ, so each original is copied again into the scaled bitmap already
              // in the slot, in place.
              for( int index = 0; index < buffers.Length; index++ )
              {
                if( !buffers[index].CopyToExact( 13, scaledBuffers[index] as PixelSurface, cellWidth, cellHeight ) )
                {
                  throw new InvalidStateFault();
                }
              }
            }
          }

          surface.U2( scaledBuffers[0], scaledBuffers[1], scaledBuffers[2], scaledBuffers[3],
                       scaledBuffers[4], scaledBuffers[5], scaledBuffers[6], scaledBuffers[7],
                       scaledBuffers[8], scaledBuffers[9], scaledBuffers[10], scaledBuffers[11],
                       scaledBuffers[12], scaledBuffers[13], scaledBuffers[14], scaledBuffers[15],
                       true, key );

					if( cellIndex >= 0 && cellIndex <= 15 ) DrawCell();

          changed = true; // 記住發現此屬性值有所變更

          if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
          {
            (GetHost() as IPointerHandler).HandlePointer( this, false );
          }
				  return;
        }

        // No bitmaps are loaded, so only the surface is resized.
        surface.ResizeFilled( 9, GetTabIndex(), GetBorderWidth(), key );

        changed = true; // 記住發現此屬性值有所變更

        if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
        {
          (GetHost() as IPointerHandler).HandlePointer( this, false );
        }
        return;
      }
    }
  }


	/// <summary>
	/// Returns elementSize.Width. UpdateSurface, SelectCellAt and SetSize use it as the horizontal
	/// extent.
	/// </summary>
	public int GetTabIndex()
	{
		return elementSize.Width;
	}

	/// <summary>
	/// Returns elementSize.Height, used as the vertical extent.
	/// </summary>
	public int GetBorderWidth()
	{
		return elementSize.Height;
	}

  public bool IsPressed()
  {
    return pressed;
  }

  /// <summary>
  /// pressed gates painting, hit testing and almost every host notification, so the element is
  /// inert until it is set.
  /// </summary>
  public void Press()
  {
    if( !pressed ) // 記住發現此屬性值有所變更
    {
      pressed = true;
      changed = true;

      if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
      {
        (GetHost() as IPointerHandler).HandlePointer( this, false );
      }
    }
  }

  /// <summary>
  /// Clears pressed. Unlike the other setters, its notification does not require pressed, so the
  /// host hears about the transition to false.
  /// </summary>
  public void UpdateState()
  {
    if( pressed ) // 記住發現此屬性值有所變更
    {
      pressed = false;
      changed = true;

      if( suspendCount == 0 && IsDisplayed() && !detached )
      {
        (GetHost() as IPointerHandler).HandlePointer( this, false );
      }
    }
  }

  /// <summary>
  /// Toggles pressed: Press when false, UpdateState when true.
  /// </summary>
  public void Release()
  {
    if( !pressed ) Press();
    else UpdateState();
  }

  public void SetSelected(bool value)
  {
    if( value ) Press();
    else UpdateState();
  }

  public bool IsFocusable()
  {
    return(GetHost() as IVisualElement).IsFocusable();
  }

  public bool IsDisplayed()
  {
    return(GetHost() as IVisualElement).IsDisplayed();
  }

  public bool IsVisible()
  {
    return visible;
  }

  public void Show()
  {
    if( !visible )// 記住發現此屬性值有所變更
    {
      visible = true;
      changed = true;

      if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
      {
        (GetHost() as IPointerHandler).HandlePointer( this, false );
      }
    }
  }

  public void Hide()
  {
    if( visible ) // 記住發現此屬性值有所變更
    {
      visible = false;
      changed = true;

      if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
      {
        (GetHost() as IPointerHandler).HandlePointer( this, false );
      }
    }
  }

  /// <summary>
  /// Toggles visible rather than giving focus.
  /// </summary>
  public void Focus()
  {
    if( !visible ) this.Show();
    else Hide();
  }

  public void SetEnabled(bool value)
  {
    if( value ) this.Show();
    else Hide();
  }

  /// <summary>
  /// Reports whether the point lies in the element bounds while pressed and displayed. It has no
  /// side effects on the cell index.
  /// </summary>
  internal bool ContainsPoint2(System.Drawing.Point point)
  {
    if( new System.Drawing.Rectangle( elementLocation.X, elementLocation.Y, elementSize.Width, elementSize.Height ) .Contains( point ) )
    {
      if( this.IsPressed() && this.IsDisplayed() )
      {
        return true;
      }
      return false;
    }

    return false;
  }

  /// <summary>
  /// Looks for a column by testing the thresholds from column3 down to column0, then a row from
  /// row3 down to row0, which assumes the origins increase. A point in the gap after a cell's width
  /// or height selects nothing. For example, with columns 0,20,40,60, rows 0,20,40,60 and 16x16
  /// cells, x=45 and y=25 give column2 and row1 and select 6, while x=57 gives nothing.
  /// </summary>
  private void SelectCellAt(int x, int y)
  {
    // Callers pass local coordinates. Rectangle.Contains already limits them to 0..width-1 and
    // 0..height-1, so this throw only triggers on direct misuse.
    if( x < 0 || x >= GetTabIndex() || y < 0 || y >= GetBorderWidth() )
    {
      throw new NullArgumentFault();
    }

    if( scaledBuffers[0] != null )
    {
      if( x >= column3 )
      {
        if( y >= row3 )
        {
          if( x < column3 + scaledBuffers[0].acy() && y < row3 + scaledBuffers[0].acz() ) SetCellIndex(15);
        }
        else if( y >= row2 )
        {
          if( x < column3 + scaledBuffers[0].acy() && y < row2 + scaledBuffers[0].acz() ) SetCellIndex(11);
        }
        else if( y >= row1 )
        {
          if( x < column3 + scaledBuffers[0].acy() && y < row1 + scaledBuffers[0].acz() ) SetCellIndex(7);
        }
        else if( y >= row0 )
        {
          if( x < column3 + scaledBuffers[0].acy() && y < row0 + scaledBuffers[0].acz() ) SetCellIndex(3);
        }
      }
      else if( x >= column2 )
      {
        if( y >= row3 )
        {
          if( x < column2 + scaledBuffers[0].acy() && y < row3 + scaledBuffers[0].acz() ) SetCellIndex(14);
        }
        else if( y >= row2 )
        {
          if( x < column2 + scaledBuffers[0].acy() && y < row2 + scaledBuffers[0].acz() ) SetCellIndex(10);
        }
        else if( y >= row1 )
        {
          if( x < column2 + scaledBuffers[0].acy() && y < row1 + scaledBuffers[0].acz() ) SetCellIndex(6);
        }
        else if( y >= row0 )
        {
          if( x < column2 + scaledBuffers[0].acy() && y < row0 + scaledBuffers[0].acz() ) SetCellIndex(2);
        }
      }
      else if( x >= column1 )
      {
        if( y >= row3 )
        {
          if( x < column1 + scaledBuffers[0].acy() && y < row3 + scaledBuffers[0].acz() ) SetCellIndex(13);
        }
        else if( y >= row2 )
        {
          if( x < column1 + scaledBuffers[0].acy() && y < row2 + scaledBuffers[0].acz() ) SetCellIndex(9);
        }
        else if( y >= row1 )
        {
          if( x < column1 + scaledBuffers[0].acy() && y < row1 + scaledBuffers[0].acz() ) SetCellIndex(5);
        }
        else if( y >= row0 )
        {
          if( x < column1 + scaledBuffers[0].acy() && y < row0 + scaledBuffers[0].acz() ) SetCellIndex(1);
        }
      }
      else if( x >= column0 )
      {
        if( y >= row3 )
        {
          if( x < column0 + scaledBuffers[0].acy() && y < row3 + scaledBuffers[0].acz() ) SetCellIndex(12);
        }
        else if( y >= row2 )
        {
          if( x < column0 + scaledBuffers[0].acy() && y < row2 + scaledBuffers[0].acz() ) SetCellIndex(8);
        }
        else if( y >= row1 )
        {
          if( x < column0 + scaledBuffers[0].acy() && y < row1 + scaledBuffers[0].acz() ) SetCellIndex(4);
        }
        else if( y >= row0 )
        {
          if( x < column0 + scaledBuffers[0].acy() && y < row0 + scaledBuffers[0].acz() ) SetCellIndex(0);
        }
      }
    }
  }


  /// <summary>
  /// Returns true for any point inside the bounds while pressed and displayed. It selects a cell
  /// only when the element is also visible, focusable and either not raised or allowed to hit while
  /// raised. It also sets up hover tracking before the selection.
  /// </summary>
  public bool ContainsPoint(System.Drawing.Point point)
  {
    int localX;
    int localY;
    bool tracked = false;

		if( new System.Drawing.Rectangle( elementLocation.X, elementLocation.Y, elementSize.Width, elementSize.Height ) .Contains( point ) )
    {
			if( this.IsPressed() && this.IsDisplayed() )
			{
				if( this.IsVisible() && this.IsFocusable() )
				{
					// While BringToFront is in effect, hits still report true but leave the cell
					// unchanged, unless hitWhileRaised is set.
					if( raiseDepth == 0 || hitWhileRaised )
					{
						if( trackHover && GetHost() != null && hoverTracker == null ) hoverTracker = HoverTracker.M( (IVisualElement)(object)GetHost() );
						if( trackHover ) HoverTracker.L( host, ref tracked );

						// Converts from host coordinates to element-local coordinates, which
						// SelectCellAt expects.
						localX = point.X - this.GetLocation().X;
						localY = point.Y - this.GetLocation().Y;

						SelectCellAt(localX, localY);
					}
				}

				return true;
			}

			return false;
		}

    return false;
  }

  /// <summary>
  /// Same as ContainsPoint, but without the hover tracker work.
  /// </summary>
  public bool IsPointHit(System.Drawing.Point point)
  {
    int localX;
    int localY;

    if( new System.Drawing.Rectangle( elementLocation.X, elementLocation.Y, elementSize.Width, elementSize.Height ) .Contains( point ) )
    {
			if( this.IsPressed() && this.IsDisplayed() )
			{
				if( this.IsVisible() && this.IsFocusable() )
				{
					if( raiseDepth == 0 || hitWhileRaised )
					{
						localX = point.X - this.GetLocation().X;
						localY = point.Y - this.GetLocation().Y;

						SelectCellAt(localX, localY);
					}
				}

				return true;
			}

			return false;
		}

    return false;
  }

  /// <summary>
  /// Draws only when no Select is open, the element is pressed and displayed, and the clip overlaps
  /// its bounds.
  /// </summary>
  public void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
  {
    if( suspendCount == 0 )
    {
      if( this.IsPressed() && this.IsDisplayed() )
      {
        if( clip.IntersectsWith( new System.Drawing.Rectangle(
               new System.Drawing.Point( elementLocation.X, elementLocation.Y ), elementSize ) ) )
        {
          Render(graphics, clip);
        }
      }
    }
  }

  /// <summary>
  /// Clears changed before drawing, even when graphics is null. It then blits the surface at the
  /// element location through x4.
  /// </summary>
  private void Render(System.Drawing.Graphics graphics, System.Drawing.Rectangle clip)
  {
    if( suspendCount == 0 )
    {
      if( this.IsPressed() && this.IsDisplayed() )
      {
        changed = false;

        if( graphics != null )
        {
          surface.x4(graphics, this.GetLocation().X, this.GetLocation().Y);
        }
      }
    }
  }


  /* 指定側元件物件 */
  internal void SetBuffers(IBitmap[] source)
  {
    // Checks the caller's array first: it needs the same length as buffers, no nulls, and every
    // entry the same acy/acz as entry 0. A failed check clears the current bitmaps. Otherwise the
    // entries are cloned with CloneWithKeyed(13), so ReplaceBuffers takes ownership of the clones
    // and never of the caller's objects.
    IBitmap[] copies;
    bool invalid;
    bool same = true;


    // 若側元件陣列不為 null
    if( source != null )
    {
      // A wrong length throws instead of counting as invalid.
      if( source.Length != buffers.Length ) throw new NullArgumentFault();

      invalid = false;
      for( int index = 0; index < buffers.Length; index++ )
      {
        if( source[index] == null )
        {
          invalid = true;
          break;
        }

        if( index > 0 )
        {
          if( source[0].acy() != source[index].acy() || source[0].acz() != source[index].acz() )
          {
            invalid = true;
            break;
          }
        }
      }
    }
    else invalid = true;


    // An invalid or null source clears the element, but only if something is loaded; an empty
    // element stays as it is.
    if( invalid )
    {
      if( buffers[0] != null ) ReplaceBuffers( (IBitmap[]) null );
      return;
    }


    // If aee returns true for every pair, nothing is cloned or redrawn.
    if( buffers[0] != null )
    {
      same = true;

      for( int index = 0; index < buffers.Length; index++ )
      {
        if( !buffers[index].aee( source[index] ) )
        {
          same = false;
          break;
        }
      }

      if( same ) return;


      copies = new IBitmap[buffers.Length] ;
      for( int index = 0; index < buffers.Length; index++ )
      {
        copies[index] = source[index].CloneWithKeyed(13);

        if( copies[index] == null )
        {
          // If any clone returns null, the clones made so far are disposed and null is passed on.
          // ReplaceBuffers then clears the element instead of keeping a partial set.
          for( int prior = 0; prior < index; prior++ )
          {
            copies[prior].Dispose();
            copies[prior] = null;
          }
          copies = null;
          break;
        }
      }

      ReplaceBuffers(copies);
      return;
    }

    copies = new IBitmap[buffers.Length] ;
    for( int index = 0; index < buffers.Length; index++ )
    {
      copies[index] = source[index].CloneWithKeyed(13);

      if( copies[index] == null )
      {
        for( int prior = 0; prior < index; prior++ )
        {
          copies[prior].Dispose();
          copies[prior] = null;
        }
        copies = null;
        break;
      }
    }

    ReplaceBuffers(copies);
  }

  /// <summary>
  /// Takes ownership of newBuffers. Every entry is either moved into buffers or disposed, and set
  /// to null in the caller's array. The validity rules are the same as in SetBuffers, and invalid
  /// input disposes the non-null entries and clears the element. Slots where aee reports a match
  /// keep the old bitmap and scaled copy, and only the other slots are replaced.
  /// </summary>
  internal void ReplaceBuffers(IBitmap[] newBuffers)
  {
    int cellWidth = 0;
    int cellHeight = 0;
    bool hadBuffers = false;
    bool invalid = false;
    bool allSame = true;
    bool reused = false;


    // 若側元件陣列不為 null
    if( newBuffers != null )
    {
      // A wrong length throws before anything is disposed.
      if( newBuffers.Length != buffers.Length ) throw new NullArgumentFault();

      invalid = false;
      for( int index = 0; index < buffers.Length; index++ )
      {
        if( newBuffers[index] == null )
        {
          invalid = true;
          break;
        }

        if( index > 0 )
        {
          if( newBuffers[0].acy() != newBuffers[index].acy() || newBuffers[0].acz() != newBuffers[index].acz() )
          {
            invalid = true;
            break;
          }
        }
      }

      // 若側元件陣列是低品質的
      if( invalid )
      {
        // Invalid input is still owned here, so its non-null entries are disposed.
        for( int index = 0; index < buffers.Length; index++ )
        {
          if( newBuffers[index] != null )
          {
            newBuffers[index].Dispose();
            newBuffers[index] = null;
          }
        }
      }
    }
    else invalid = true;




    // 若本控制項內尚未存在【另一】特效物件
    if( surface == null ) UpdateSurface();



    // Old bitmaps exist, so decide per slot what to keep.
    if( buffers[0] != null )
    {
      hadBuffers = true;



      // 若側元件陣列是高品質的
			if( !invalid )
			{
			  allSame = true;

			  // Matching slots dispose the incoming bitmap and keep the stored one. reused records
			  // that at least one slot was kept.
			  for( int index = 0; index < buffers.Length; index++ )
			  {
			    if( !buffers[index].aee( newBuffers[index] ) )
			    {
			      allSame = false;
			    }
			    else
			    {
			      newBuffers[index].Dispose();
			      newBuffers[index] = null;
			      reused = true;
			    }
			  }

			  // Every slot matched, so all incoming bitmaps have been disposed and the element is
			  // unchanged.
			  if( allSame ) return;
			}


      // No slot matched, or the input is invalid, so all 16 old bitmaps are released.
      if( !reused )
      {
        if( !invalid )
        {
          // The new set has the old size, so the current cell size is kept and the r3 call is
          // skipped later.
          if( buffers[0].acy() == newBuffers[0].acy() && buffers[0].acz() == newBuffers[0].acz() )
          {
            reused = true;
            cellWidth = scaledBuffers[0].acy();
            cellHeight = scaledBuffers[0].acz();
          }
        }

  			// A scaled slot that aliases its original is dropped. A separate scaled copy moves to
  			// spareBuffers, so it can be reused as a CopyToExact target, before the original is
  			// disposed.
  			for( int index = 0; index < buffers.Length; index++ )
  			{
  			  if( scaledBuffers[index] == buffers[index] )
  			  {
  			    scaledBuffers[index] = null;
  			  }
  			  else
  			  {
  			    spareBuffers[index] = (IBitmap) scaledBuffers[index];
  			    scaledBuffers[index] = null;
  			  }
  			  buffers[index].Dispose();
  			  buffers[index] = null;
  			}
      }

      else
      {
        // Partial reuse: the cell size stays the current one, and only the slots with a differing
        // incoming bitmap are released.
        cellWidth = scaledBuffers[0].acy();
        cellHeight = scaledBuffers[0].acz();

  			for( int index = 0; index < buffers.Length; index++ )
  			{
  			  if( newBuffers[index] != null )
  			  {
  			    if( scaledBuffers[index] == buffers[index] )
  			    {
  			      scaledBuffers[index] = null;
  			    }
  			    else
  			    {
  			      spareBuffers[index] = (IBitmap) scaledBuffers[index];
  			      scaledBuffers[index] = null;
  			    }
  			    buffers[index].Dispose();

  			    buffers[index] = null;
  			  }
  			}
      }
    }
    else
    {
      // There are no old bitmaps and the input is invalid, so there is nothing to clear.
      if( invalid ) return;
      hadBuffers = false;
    }


    if( !invalid )
    {
      // The r3 call runs only when the cell size was not carried over. A false result throws.
      if(
          !( reused ) &&

          // 若不是只必需取得新的「側元件陣列」時
          !newBuffers[0].r3( surface.acy(), surface.acz(), ref cellWidth, ref cellHeight,
                      ref column0, ref column1, ref column2, ref column3,
                      ref row0, ref row1, ref row2, ref row3, false )
        )
      {
        throw new InvalidStateFault();
      }

  		// Null entries here are the slots kept earlier, so they are skipped.
  		for( int index = 0; index < buffers.Length; index++ )
  		{
        // 若側元件陣列「不是」低品質陣列
        if( newBuffers[index] != null )
        {
          buffers[index] = newBuffers[index];
          newBuffers[index] = null;


          // A bitmap that already has the cell size is used directly as its scaled entry.
          // Otherwise a spare is filled by CopyToExact, or DuplicateKeyed makes a new copy.
          if( buffers[index].acy() == cellWidth && buffers[index].acz() == cellHeight )
          {
            scaledBuffers[index] = buffers[index];
          }
          else
          {
            if( spareBuffers[index] != null )
            {
              scaledBuffers[index] = (IBitmap) spareBuffers[index];
              spareBuffers[index] = null;

              if( !buffers[index].CopyToExact( 13, scaledBuffers[index] as PixelSurface, cellWidth, cellHeight ) )
              {
                throw new InvalidStateFault();
              }
            }
            else
            {
              scaledBuffers[index] = buffers[index].DuplicateKeyed(13, cellWidth, cellHeight);
              if( scaledBuffers[index] == null ) throw new InvalidStateFault();
            }
          }
        }
      }
      
      
  
      // Passes true to U2 only when old bitmaps existed and the cell size was recomputed;
      // otherwise it passes false.
      if( hadBuffers && !reused )
      {
        surface.U2( scaledBuffers[0], scaledBuffers[1], scaledBuffers[2], scaledBuffers[3],
                     scaledBuffers[4], scaledBuffers[5], scaledBuffers[6], scaledBuffers[7],
                     scaledBuffers[8], scaledBuffers[9], scaledBuffers[10], scaledBuffers[11],
                     scaledBuffers[12], scaledBuffers[13], scaledBuffers[14], scaledBuffers[15],
                     true, key );
      }
      else
      {
        surface.U2( scaledBuffers[0], scaledBuffers[1], scaledBuffers[2], scaledBuffers[3],
                     scaledBuffers[4], scaledBuffers[5], scaledBuffers[6], scaledBuffers[7],
                     scaledBuffers[8], scaledBuffers[9], scaledBuffers[10], scaledBuffers[11],
                     scaledBuffers[12], scaledBuffers[13], scaledBuffers[14], scaledBuffers[15],
                     false, key );
      }

  		if( cellIndex >= 0 && cellIndex <= 15 ) DrawCell();

      changed = true; // 記住發現此屬性值有所變更
  
      if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
      {
  			(GetHost() as IPointerHandler).HandlePointer( this, false );
  		}
			return;
  	}


		// Reached only for invalid input when old bitmaps existed. After disposal, the surface is
		// handed to aea at the element size.
		surface.aea( GetTabIndex(), GetBorderWidth(), true, key );

    changed = true; // 記住發現此屬性值有所變更

    if( suspendCount == 0 && pressed && IsDisplayed() && !detached )
    {
      (GetHost() as IPointerHandler).HandlePointer( this, false );
    }
  }

  internal bool HasBuffers()
  {
    if( buffers[0] != null ) return true;
    return false;
  }


	/// <summary>
	/// Select and Deselect nest. While suspendCount is above zero, painting and host notifications
	/// are held back.
	/// </summary>
	public void Select()
	{
		suspendCount++;
	}

	/// <summary>
	/// Calls must pair with Select; going below zero throws. The last Deselect after a change
	/// either rebuilds the surface or notifies the host, but never does both.
	/// </summary>
	public void Deselect()
	{
		suspendCount--;
		if( suspendCount < 0 )
		{
			throw new InvalidStateFault();
		}

    if( suspendCount == 0 && changed )
    {
      if( !detached )
      {
        // A missing or wrongly sized surface goes through UpdateSurface, which notifies the host
        // on its own when it rebuilds.
        if( surface == null || surface.acy() != this.GetTabIndex() || surface.acz() != this.GetBorderWidth() )
        {
          // 若本控制項內尚未存在【另一】特效物件
          UpdateSurface();
          return;
        }

        if( pressed && IsDisplayed() )
        {
          (GetHost() as IPointerHandler).HandlePointer( this, false );
        }
      }
    }
  }


  public void SetParent(IVisualElement parent)
  {
    throw new InvalidStateFault();
  }


  public void SetBackColor(System.Drawing.Color color)
  {
    /* 因為側元件沒有顏色 */
  }

  public int GetSuspendCount()
  {
    return suspendCount;
  }

  public bool IsDragging()
  {
		if( GetLocation().X == 0 && GetLocation().Y == 0 ) return true;
    return false;
  }

  public bool IsEnabled()
  {
		if( GetLocation().X == 0 && GetLocation().Y == 0 ) return true;
    return false;
  }

	/// <summary>
	/// Raises nest. Only the first raise saves the active cursor and switches it to
	/// CursorCatalog.eaw.
	/// </summary>
	public void BringToFront()
	{
		raiseDepth++;

		if( raiseDepth == 1 )
		{
			savedCursor = activeCursor;
			activeCursor = CursorCatalog.eaw;
		}
	}

	/// <summary>
	/// Only the last lowering restores the saved cursor. Lowering more often than raising throws.
	/// </summary>
	public void SendToBack()
	{
		raiseDepth--;
		if( raiseDepth < 0 ) throw new InvalidStateFault();
		if( raiseDepth == 0 ) activeCursor = savedCursor;
	}

	/// <summary>
	/// While raised, the saved cursor is returned instead of eaw.
	/// </summary>
	public System.Windows.Forms.Cursor GetCursor()
	{
		if( activeCursor != CursorCatalog.eaw ) return activeCursor;
		return savedCursor;
	}

	/// <summary>
	/// Rejects null and eaw. While raised, the new cursor goes into savedCursor, so SendToBack
	/// restores it.
	/// </summary>
	public void SetCursor(System.Windows.Forms.Cursor cursor)
	{
		if( cursor == null ) throw new NullArgumentFault();
		if( cursor == CursorCatalog.eaw ) throw new NullArgumentFault();
		if( activeCursor != CursorCatalog.eaw ) activeCursor = cursor;
		else savedCursor = cursor;
	}

	public int GetDepth()
	{
		return raiseDepth;
	}

	// 宣告一個【無回傳值】【非靜態】【公用的】【具有一個型別為 UiElement 參數】的委派型別
  public delegate void ElementChangedHandler(UiElement element);

  public const uint NoValue = 0;
  private bool trackHover;
  private HoverTracker hoverTracker;
  private bool hitWhileRaised;
  /// <summary>
  /// Set by every state change and cleared by Render. Deselect reads it to decide whether to act.
  /// </summary>
  private bool changed;
  /// <summary>
  /// Nesting count from BringToFront/SendToBack. When nonzero, hit tests skip cell selection.
  /// </summary>
  private int raiseDepth;
  private System.Windows.Forms.Cursor savedCursor;
  private System.Windows.Forms.Cursor activeCursor;
	private UiElement.ElementChangedHandler changedHandler;
	private bool detached;
  private bool pressed;
  private System.Drawing.Size elementSize;
  private bool visible;
  /// <summary>
  /// The 16 loaded bitmaps, owned by this element and disposed when replaced. Slot 0 being null
  /// means nothing is loaded.
  /// </summary>
  private IBitmap[] buffers;
  /// <summary>
  /// Per slot, either the same object as buffers[index] when sizes match or a separate copy at the
  /// cell size. Slot 0's acy/acz give the cell size.
  /// </summary>
  private IBitmap[] scaledBuffers;
  /// <summary>
  /// Scaled copies kept after a slot went back to aliasing its original, for reuse as copy targets.
  /// </summary>
  private IBitmap[] spareBuffers;
  private PixelSurface surface;
  private uint key;
  private System.Windows.Forms.Control host;
  private System.Drawing.Point elementLocation;
  /// <summary>
  /// Nesting depth of Select/Deselect.
  /// </summary>
  private int suspendCount;
  /// <summary>
  /// column0..column3 and row0..row3 are cell origins in element-local pixels. DrawCell and
  /// SelectCellAt read them.
  /// </summary>
  private int column0;
  private int column1;
  private int column2;
  private int column3;
  private int row0;
  private int row1;
  private int row2;
  private int row3;
  /// <summary>
  /// -1 means no cell; otherwise 0..15, row-major over the 4x4 grid.
  /// </summary>
  private int cellIndex;
  private bool allowNoCell;

  private static SpinLock registryLock;
  private static UiElement[] registry;


  /// <summary>
  /// Starts the registry with 1024 empty slots.
  /// </summary>
  static UiElement()
  {
    registryLock = null;
    registry = null;


    registryLock = new SpinLock();

    registry = new UiElement[1024];
		for( uint index = 0; index < registry.Length; index++ ) registry[index] = null;
  }


  /// <summary>
  /// Each Create overload fills in defaults and forwards to CreateFull.
  /// </summary>
  internal static UiElement CreateBasic(IVisualElement owner, uint key, System.Drawing.Point location, System.Drawing.Size size)
  {
  	return CreateFull(owner, key, location, size, null, true, true, true);
  }

  internal static UiElement CreateWithHandler(IVisualElement owner, uint key, System.Drawing.Point location, System.Drawing.Size size, UiElement.ElementChangedHandler handler)
  {
  	return CreateFull(owner, key, location, size, handler, true, true, true);
  }

internal static UiElement CreateWithState(IVisualElement owner, 
												uint key, 
												System.Drawing.Point location, 
												System.Drawing.Size size, 
												UiElement.ElementChangedHandler handler,
												bool stateFlag)
	{
		return CreateFull(owner, key, location, size, handler, stateFlag, true, true);
	}

internal static UiElement CreateWithEnable(IVisualElement owner, 
													uint key, 
													System.Drawing.Point location, 
													System.Drawing.Size size, 
													UiElement.ElementChangedHandler handler,
													bool stateFlag,
													bool enableFlag)
	{
		return CreateFull(owner, key, location, size, handler, stateFlag, enableFlag, true);
	}

  /// <summary>
  /// A null owner throws. After construction, the owner's SetParent is called with the new element.
  /// </summary>
  internal static UiElement CreateFull(IVisualElement owner, 
											 uint key, 
											 System.Drawing.Point location, 
											 System.Drawing.Size size, 
											 UiElement.ElementChangedHandler handler,
											 bool stateFlag,
											 bool enableFlag,
											 bool extraFlag )
  {
    UiElement element = null;

    if( owner == null ) throw new NullArgumentFault();

    element = new UiElement(owner, key, location, size, handler, stateFlag, enableFlag, extraFlag);

    owner.SetParent( (IVisualElement) element );

    return element;
  }

  /// <summary>
  /// Busy-waits on TryAcquire until a nonzero token is issued. It then puts the element in the
  /// first free slot, or grows the array by 1024 and puts it at the old length. If the element is
  /// already present, InvalidStateFault is raised inside the try block.
  /// </summary>
  private static void Register(UiElement element)
  {
    int token = 0;
    UiElement[] previous = null;

    if( element == null ) throw new NullArgumentFault();

    try
    {
      do
      {
        registryLock.TryAcquire( ref token );
      } while( token == 0 );



      for( int index = 0; index < registry.Length; index++ )
      {
        if( (object)registry[index] == element ) throw new InvalidStateFault();
      }


			for( int index = 0; index < registry.Length; index++)
			{
				if( registry[index] == null )
				{
					registry[index] = element;
					registryLock.Release( token );
					return;
				}
			}


		 	// Entries are copied into the larger array and cleared in the old one. The slots after
		 	// the new element stay null, so later searches find free space.
		 	previous = registry; 
			registry = new UiElement[previous.Length + 1024]; 
		 	for( int index = 0; index < previous.Length; index++)
		 	{
        registry[index] = previous[index];
        previous[index] = null;
      }

      registry[previous.Length] = element;

			for (int index = previous.Length + 1; index < registry.Length; index++)
			{
				registry[index] = null;
			}

      previous = null;


      registryLock.Release( token );
    }
    catch( System.Exception )
    {
      // The lock is released only if it was acquired; a zero token means it never was.
      if( token != 0 ) registryLock.Release( token );
    }
  }
}
