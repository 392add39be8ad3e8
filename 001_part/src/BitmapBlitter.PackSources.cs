internal sealed partial class BitmapBlitter
{
    /// <summary>
    /// Places three tiles of tileWidth by tileHeight pixels into a row-major destination buffer
    /// that is width pixels wide and height rows tall, optionally filling it with fillColor first.
    /// It picks one of three arrangements from the sizes: two tiles on top with one centred below,
    /// three in a horizontal row, or three in a vertical column. Each source is read as
    /// tileWidth*tileHeight contiguous pixels, row by row. Writes go through raw pointers with no
    /// bounds checks, so the caller must size the buffers and tiles so every position stays inside
    /// the destination.
    /// </summary>
    internal static unsafe void
    PackThreeSources(int     width,int height,
      uint*   destination,uint* first,uint* second,uint* third,
      bool    clear,uint   fillColor,
      int     tileWidth,int   tileHeight)
    {
      // All locals start at their defaults and only the ones used by the chosen layout are given
      // real values below; layout records the choice (0 row, 1 column, 2 two-over-one) for the
      // copy stage.
      uint* firstTarget = default;
      uint* secondTarget = default;
      uint* thirdTarget = default;
      uint* firstSource = default;
      uint* secondSource = default;
      uint* thirdSource = default;
      uint* fillCursor = default;
      int   firstX = default;
      int   firstY = default;
      int   secondX = default;
      int   secondY = default;
      int   thirdX = default;
      int   thirdY = default;
      int   firstSkip = default;
      int   secondSkip = default;
      int   thirdSkip = default;
      int   leftMargin = default;
      int   leftGap = default;
      int   rightGap = default;
      int   topMargin = default;
      int   topGap = default;
      int   bottomGap = default;
      int   diagonalLeft = default;
      int   diagonalRight = default;
      int   diagonalTop = default;
      int   diagonalBottom = default;
      int   layout = default;
      int   extent = default;
      int   step = default;
      uint* rowStart = default;
      int   pixelCount = default;
      // Every pointer must be non-null, and width, height and tileWidth must be at least 1. Each
      // failure throws NullArgumentFault, including the size checks.
      if (destination == null) throw new NullArgumentFault();
      if (first == null) throw new NullArgumentFault();
      if (second == null) throw new NullArgumentFault();
      if (third == null)
        throw new NullArgumentFault();
      if (width           <         1)
        throw new NullArgumentFault();
      if (height           <         1)
        throw new NullArgumentFault();
      if (tileWidth           <         1)
        throw new NullArgumentFault();
      // Layout 2 is taken when the destination is no wider than three tiles and no taller than
      // three tiles. Both conditions must hold; otherwise the row or column layout is chosen
      // below.
      if (width <= (tileWidth << 1)+tileWidth  &&
          height <= (tileHeight << 1)+tileHeight)
      {
        layout           =   2;
        // Spare width is what is left beside two tiles. With at least 3 spare pixels, a third of
        // it goes to each side margin. For example, width 50 and tileWidth 20 leave 10, so each
        // margin is 3.
        extent           =   width - (tileWidth << 1);
        if (extent >= 3)
        {
          step = extent / 3;
          diagonalLeft           = step;
          diagonalRight           = step;
        }
        else 
        {
          diagonalLeft =       0;
          diagonalRight =       0;
        }
        // The same split is applied vertically using two tile heights. For example, height 25 and
        // tileHeight 10 leave 5, so the top and bottom margins are 1 each.
        extent = height - (tileHeight << 1);
        if (extent >= 3)
        {
          step              =  extent / 3;
          diagonalTop = step;
          diagonalBottom = step;
        }
        else 
        {
          diagonalTop =       0;
          diagonalBottom =       0;
        }
        // The first tile sits at the top-left margins and the second at the top-right, flush
        // against the right margin. Continuing the example, firstX is 3 and secondX is
        // 50-(3+20)=27, both at y 1.
        firstX = diagonalLeft;
        firstY = diagonalTop;
        secondX = width -(diagonalRight +  tileWidth);
        secondY = firstY;
        // Shift binds looser than subtraction, so the third tile is centred horizontally:
        // (50-20)>>1 = 15. It sits bottomMargin above the bottom edge: 25-(1+10) = 14.
        thirdX = (width -  tileWidth) >> 1;
        thirdY =   height - (diagonalBottom + tileHeight);
      }
      else if (tileWidth+ (tileWidth<<1) <= width- 2)
      {
        // Layout 0 puts the three tiles side by side. It is used when three tile widths leave at
        // least 2 spare columns.
        layout           = 0;
        // With at least 5 spare columns, 2 are set aside, a quarter of the rest becomes the outer
        // margin, and what remains after two margins forms the two inner gaps. Example: width 100
        // and tileWidth 20 give spare 40, then 38, step 9, and inner total 40-18 = 22.
        extent = width - ((tileWidth<<1) + tileWidth);
        if (extent >= 5)
        {
          extent -=       2;
          step        = extent / 4;
          leftMargin           = step;
          leftGap = width -((tileWidth<<1) + tileWidth)-
                     (step      <<   1);
          // The inner total is halved with the odd pixel going to the right gap. With 22 both gaps
          // are 11; with 21 the left gap would be 10 and the right 11.
          rightGap = leftGap - (leftGap>>   1);
          leftGap >>=   1;
        }
        else  
        {
          // With fewer than 5 spare columns there is no outer margin, and all the spare width is
          // split between the two inner gaps.
          leftMargin =       0;
          leftGap = width - ((tileWidth<<1) + tileWidth);
          rightGap = leftGap - (leftGap>>   1);
          leftGap >>=   1;
        }
        // Tiles follow each other from the left margin. In the example the x positions are 9, 40
        // and 71, and the last tile ends at 91, leaving a matching right margin of 9.
        firstX  = leftMargin;
        // This parses as (height - tileHeight) >> 1, so the row is vertically centred. For
        // example, height 50 and tileHeight 10 give y 20.
        firstY =   height -  tileHeight>>1;
        secondX = firstX+ tileWidth+leftGap;
        secondY = firstY;
        thirdX = secondX+ tileWidth+rightGap;
        thirdY = firstY;
      }
      else
      {
        // Layout 1 stacks the tiles in one column. It is the same spacing rule as layout 0 applied
        // to heights. For example, height 100 and tileHeight 20 give y positions 9, 40 and 71.
        layout           = 1;
        extent = height - ((tileHeight<<1) + tileHeight);
        if (extent >= 5)
        {
          extent -=       2;
          step        = extent / 4;
          topMargin           = step;
          topGap =   height  -((tileHeight<<1) + tileHeight)-
                     (step      <<   1);
          bottomGap = topGap - (topGap>>   1);
          topGap >>=   1;
        }
        else  
        {
          topMargin =       0;
          topGap =   height  - ((tileHeight<<1) + tileHeight);
          bottomGap = topGap - (topGap>>   1);
          topGap >>=   1;
        }
        // The column is horizontally centred: (width - tileWidth) >> 1. For example, width 30 and
        // tileWidth 20 give x 5 for all three tiles.
        firstX  =  width -  tileWidth>>1;
        firstY  = topMargin;
        secondX  = firstX;
        secondY  = firstY  +  tileHeight       +topGap;
        thirdX  = firstX;
        thirdY  = secondY  +  tileHeight       +bottomGap;
      }
      // The fill must run before the copy so the tiles overwrite the background rather than being
      // painted over. When clear is false, pixels outside the tiles keep whatever the buffer
      // already held.
      if (clear)
      {
        // Fills every pixel of the width*height destination, one uint per pixel.
        pixelCount =  width  *   height;
        fillCursor  =  destination;
        for (int pixel =   0; 
                 pixel  < pixelCount; 
          ++     pixel)
        {
          *fillCursor = fillColor;
          ++fillCursor;
        }
      }
      // Source cursors start at each tile's first pixel and are only ever incremented, so each
      // source is consumed once in row-major order.
      firstSource = first;
      secondSource = second;
      thirdSource = third;
      // In layout 0 all three tiles share a top row, so their start pointers come from one row
      // base plus each x offset.
      if (  layout == 0)
      {
        // A skip is the count of pixels to the right of a tile in a destination row. Adding it to
        // the tile's x moves a cursor from just past a tile row to the start of the same tile's
        // next row.
        firstSkip = width - (firstX +tileWidth);
        secondSkip = width - (secondX +tileWidth);
        thirdSkip = width - (thirdX +tileWidth);
        rowStart =  destination + width * firstY;
        firstTarget =  rowStart + firstX;
        secondTarget =  rowStart + secondX;
        thirdTarget =  rowStart + thirdX;
        for (int row =   0; 
                 row  <tileHeight; 
          ++     row)
        {
          // The inner loop copies one tile row from each of the three sources in lockstep,
          // advancing every target and source cursor by one pixel.
          for (int column =   0; 
                   column  < tileWidth; 
            ++     column)
          {
            *firstTarget = *firstSource;
            *secondTarget = *secondSource;
            *thirdTarget = *thirdSource;
            ++firstTarget;
            ++secondTarget;
            ++thirdTarget;
            ++firstSource;
            ++secondSource;
            ++thirdSource;
          }
          // After tileWidth pixels, skip+x equals width - tileWidth. This lands each cursor at the
          // same column one destination row lower.
          firstTarget +=firstSkip+firstX;
          secondTarget +=secondSkip+secondX;
          thirdTarget +=thirdSkip+thirdX;
        }
      }
      else if (layout == 1)
      {
        // In layout 1 the tiles share one x, so their skips are equal. Each target needs its own
        // row base because the y positions differ.
        firstSkip = width - (firstX +tileWidth);
            firstTarget =  destination + width * firstY      + firstX;
            secondTarget =  destination + width * secondY      + secondX;
            thirdTarget =  destination + width * thirdY      + thirdX;
        for (int row =   0; 
                 row  <tileHeight; 
          ++     row)
        {
          for (int column =  0; 
                   column < tileWidth; 
            ++     column)
          {
            *firstTarget = *firstSource;
            *secondTarget = *secondSource;
            *thirdTarget = *thirdSource;
            ++firstTarget;
            ++secondTarget;
            ++thirdTarget;
            ++firstSource;
            ++secondSource;
            ++thirdSource;
          }
          // One advance value serves all three targets because the tiles share the same x and
          // width. The value is width - tileWidth.
          extent     =firstSkip+firstX;
          firstTarget +=extent;
          secondTarget +=extent;
          thirdTarget +=extent;
        }
      }
      else
      {
        // In layout 2 the first two tiles share a row base. The third lies lower and is centred,
        // so it gets its own base and skip.
        firstSkip = width - (firstX +tileWidth);
        secondSkip = width - (secondX +tileWidth);
        thirdSkip = width - (thirdX +tileWidth);
        rowStart =  destination + width * firstY;
        firstTarget =  rowStart + firstX;
        secondTarget =  rowStart + secondX;
            // The third target is computed from its own y and x rather than from rowStart, since
            // it starts on a different row.
            thirdTarget =  destination + width * thirdY      + thirdX;
        for (int row =   0; 
                 row  <tileHeight; 
          ++     row)
        {
          for (int column          =   0; 
                   column           < tileWidth; 
            ++     column              )
          {
            *firstTarget = *firstSource;
            *secondTarget = *secondSource;
            *thirdTarget = *thirdSource;
            ++firstTarget;
            ++secondTarget;
            ++thirdTarget;
            ++firstSource;
            ++secondSource;
            ++thirdSource;
          }
          firstTarget +=firstSkip+firstX;
          secondTarget +=secondSkip+secondX;
          thirdTarget +=thirdSkip+thirdX;
        }
      }
    }
    /// <summary>
    /// Places nine tiles into a row-major destination buffer that is width by height, optionally
    /// clearing it to fillColor first. If the destination fits three tiles across and three down,
    /// it uses a 3x3 grid. Otherwise it uses two columns of four tiles with the ninth centred
    /// below. Sources are read as contiguous tileWidth*tileHeight blocks, and writes are not
    /// bounds-checked.
    /// </summary>
    internal static unsafe void
    PackNineSourcesAdaptive(int    width,int height,
      uint*  destination,uint* source1,uint* source2,uint* source3,
      uint*  source4, uint* source5,uint* source6,uint* source7,
      uint*  source8,  uint* source9,
      bool   clear,  uint  fillColor,
      int    tileWidth,  int   tileHeight)
    {
      uint* to1 = default;
      uint* to2 = default;
      uint* to3 = default;
      uint* to4 = default;
      uint* to5 = default;
      uint* to6 = default;
      uint* to7 = default;
      uint* to8 = default;
      uint* to9 = default;
      uint* from1 = default;
      uint* from2 = default;
      uint* from3 = default;
      uint* from4 = default;
      uint* from5 = default;
      uint* from6 = default;
      uint* from7 = default;
      uint* from8 = default;
      uint* from9 = default;
      uint* fillCursor = default;
      int   x1 = default;
      int   y1 = default;
      int   x2 = default;
      int   x3 = default;
      int   y3 = default;
      int   x4 = default;
      int   y4 = default;
      int   x5 = default;
      int   y5 = default;
      int   x6 = default;
      int   x7 = default;
      int   y7 = default;
      int   x8 = default;
      int   x9 = default;
      int   y9 = default;
      int   skip1 = default;
      int   skip2 = default;
      int   skip3 = default;
      int   skip4 = default;
      int   skip5 = default;
      int   skip6 = default;
      int   skip7 = default;
      int   skip8 = default;
      int   skip9 = default;
      int   marginX = default;
      int   gapX1 = default;
      int   gapX2 = default;
      int   marginY = default;
      int   gapY1 = default;
      int   gapY2 = default;
      int   leftMargin = default;
      int   rightMargin = default;
      int   topMargin = default;
      int   rowGap1 = default;
      int   rowGap2 = default;
      int   rowGap3 = default;
      int   rowGap4 = default;
      bool  grid = default;
      int   extent = default;
      int   step = default;
      uint* rowStart = default;
      int   pixelCount = default;
      // Throws NullArgumentFault for any null pointer or for width, height or tileWidth below 1.
      if (destination == null) throw new NullArgumentFault();
      if (source1 == null) throw new NullArgumentFault();
      if (source2 == null) throw new NullArgumentFault();
      if (source3 == null) throw new NullArgumentFault();
      if (source4 == null) throw new NullArgumentFault();
      if (source5 == null) throw new NullArgumentFault();
      if (source6 == null) throw new NullArgumentFault();
      if (source7 == null) throw new NullArgumentFault();
      if (source8 == null) throw new NullArgumentFault();
      if (source9 == null) throw new NullArgumentFault();
      if (width           <         1)
        throw new NullArgumentFault();
      if (height           <         1)
        throw new NullArgumentFault();
      if (tileWidth           <         1)
        throw new NullArgumentFault();
      // Grid mode needs room for at least three tile widths and three tile heights. Unlike
      // PackThreeSources, this test uses >=.
      if (width >= (tileWidth << 1)+tileWidth  &&
          height >= (tileHeight << 1)+tileHeight)
      {
        grid =  true;
        // Horizontal spacing follows the same rule as the row layout of PackThreeSources. For
        // example, width 100 and tileWidth 20 give margin 9 and gaps 11 and 11, so the columns are
        // at x 9, 40 and 71.
        extent = width -  ((tileWidth <<1) +
                       tileWidth);
        if (extent >= 5)
        {
--             extent;
--             extent;
          step = extent /    4;
          marginX = step;
                    gapX1= width  - ((tileWidth <<  1) +
                                   tileWidth)-
                                  (step << 1);
          // The odd pixel of the gap total goes to the second gap: gapX2 is the larger half and
          // gapX1 the smaller.
          gapX2 = gapX1 -  (gapX1     >> 1); 
                    gapX1 >>=        1;
        }
        else  
        {
          marginX =   0;
                    gapX1 = width - ((tileWidth <<  1) +
                                  tileWidth);
          gapX2 = gapX1 -  (gapX1     >> 1); 
                    gapX1 >>=        1;
        }
        // Vertical spacing is the same rule applied to three tile heights. For example, height 50
        // and tileHeight 10 leave 20, then 18, step 4, and gaps (20-8)/2 = 6 each, giving rows at
        // y 4, 20 and 36.
        extent = height  - ((tileHeight <<  1) +
                      tileHeight);
        if (extent >= 5)
        {
--             extent;
--             extent;
          step = extent /    4;
          marginY = step;
          gapY1 = height  - ((tileHeight <<  1) +
                        tileHeight) -
                      (step << 1);
          gapY2 = gapY1 - (gapY1     >> 1); 
                      gapY1 >>= 1;
        }
        else  
        {
          marginY =   0;
          gapY1 = height  - ((tileHeight <<  1) +
                       tileHeight);
          gapY2 = gapY1 - (gapY1     >> 1); 
                      gapY1 >>= 1;
        }
        // Grid positions are numbered left to right, then top to bottom. Rows share y1, y4 and y7,
        // and columns share x1, x2 and x3.
        x1 = marginX;
        y1 = marginY;
        x2 = x1 + tileWidth + gapX1;
        x3 = x2 + tileWidth + gapX2;
        y3 = y1;
        x4 = x1;
        y4 = y1 + tileHeight + gapY1;
        x5 = x2;
        y5 = y4;
        x6 = x3;
        x7 = x1;
        y7 = y4 + tileHeight + gapY2;
        x8 = x2;
        x9 = x3;
        y9 = y7;
      }
      else
      {
        // Fallback mode uses two columns of four tiles, with tile 9 alone and centred beneath
        // them.
        grid = false;
        // Side margins take a third of the width left beside two tiles, as in layout 2 of
        // PackThreeSources. For example, width 50 and tileWidth 20 give margins of 3, so the left
        // column is at x 3 and the right at x 27.
        extent = width - (tileWidth << 1);
        if (extent >=  3)
        {
          step = extent / 3;
          leftMargin =  step;
          rightMargin =  step;
        }
        else 
        {
          leftMargin =    0;
          rightMargin =    0;
        }
        // Vertical spare space is measured against five tile heights: four paired rows plus the
        // row for tile 9. A sixth of it becomes the step, and a non-positive spare gives step 0.
        extent = height - ((tileHeight << 2) + tileHeight);
        step = extent > 0 ? extent / 6 : 0;
        if (extent >=  9)
        {
          topMargin =     step;
          // This parses as (extent - 2*step) >> 2, giving each of the first three row gaps a
          // quarter of the space left after two step-sized margins. For example, height 120 and
          // tileHeight 20 give extent 20 and step 3, so each gap is 14>>2 = 3.
          rowGap1 =     extent - (step << 1)>> 2;
          rowGap2 =     rowGap1;
          rowGap3 =     rowGap2;
          // The fourth gap takes what the first three leave, absorbing the rounding. Continuing
          // the example, it is 14 - 9 = 5, so the rows land at y 3, 26, 49, 72 and 95.
          rowGap4 =     extent - (step << 1)-
                         (rowGap2 + (rowGap2 << 1));
        }
        else 
        {
          // Below 9 spare rows there is no top margin, but the row gaps are still computed from
          // the same formula.
          topMargin =           0;
          rowGap1 =     extent - (step << 1)>> 2;
          rowGap2 =     rowGap1;
          rowGap3 =     rowGap2;
          rowGap4 =     extent - (step << 1)-
                         (rowGap2 + (rowGap2 << 1));
        }
        // Odd-numbered tiles 1, 3, 5 and 7 take the left column and even-numbered tiles 2 to 8 the
        // right. Each pair shares a row.
        x1 = leftMargin;
        y1 = topMargin;
        x2 = width - (rightMargin + tileWidth);
        x3 = x1;
        y3 = y1 + tileHeight + rowGap1;
        x4 = x2;
        y4 = y3;
        x5 = x1;
        y5 = y3  + tileHeight + rowGap2;
        x6 = x2;
        x7 = x1;
        y7 = y5  + tileHeight + rowGap3;
        x8 = x2;
        // Parses as (width - tileWidth) >> 1, which centres tile 9. For example, width 50 and
        // tileWidth 20 give x 15.
        x9 = width - tileWidth >> 1;
       y9 = y7  + tileHeight + rowGap4;
      }
      // Fills the whole destination before any tile is copied, so the tiles end up on top of the
      // background.
      if (clear)
      {
        pixelCount =  width  *   height;
         fillCursor =  destination;
       for (int pixel =   0; 
                pixel  < pixelCount; 
        ++     pixel)
       {
         *fillCursor = fillColor;
         ++fillCursor;
       }
      }
      from1  = source1;
      from2  = source2;
      from3  = source3;
      from4  = source4;
      from5  = source5;
      from6  = source6;
      from7  = source7;
      from8   =  source8;
      from9   =  source9;
      // In grid mode the three tiles of each row share a row base, and each column's skip is
      // reused for all three rows.
      if (  grid)
      {
        // Skips depend only on the column, so skip4 to skip9 repeat skip1 to skip3.
        skip1 =  width   -(x1 + tileWidth);
        skip2 =  width   -(x2 + tileWidth);
        skip3 =  width   -(x3 + tileWidth);
        skip4 =  skip1;
        skip5 =  skip2;
        skip6 =  skip3;
        skip7 =  skip1;
        skip8 =  skip2;
        skip9 =  skip3;
        // The row base is recomputed for each grid row (y1, y4, y7) and then offset by the column
        // x.
        rowStart =   destination + width * y1;
        to1 =   rowStart + x1;
        to2 =   rowStart + x2;
        to3 =   rowStart + x3;
        rowStart =   destination + width * y4;
        to4 =   rowStart + x4;
        to5 =   rowStart + x5;
        to6 =   rowStart + x6;
        rowStart =   destination + width * y7;
        to7 =   rowStart + x7;
        to8 =   rowStart + x8;
        to9 =   rowStart + x9;
        // Copies one row of every tile per outer pass. All nine sources advance in lockstep, one
        // pixel per inner step.
        for (int row =   0; 
                 row  <  tileHeight; 
          ++     row)
        {
          for (int column =   0; 
                   column  <  tileWidth; 
            ++     column)
          {
            *to1 = *from1;
            *to2 = *from2;
            *to3 = *from3;
            *to4 = *from4;
            *to5 = *from5;
            *to6 = *from6;
            *to7 = *from7;
            *to8 = *from8;
            *to9 = *from9;
            ++to1;
            ++to2;
            ++to3;
            ++to4;
            ++to5;
            ++to6;
            ++to7;
            ++to8;
            ++to9;
            ++from1;
            ++from2;
            ++from3;
            ++from4;
            ++from5;
            ++from6;
            ++from7;
            ++from8;
            ++from9;
          }
          // Each skip+x equals width - tileWidth, moving each target down one destination row to
          // its tile's left edge.
          to1 +=skip1+x1;
          to2 +=skip2+x2;
          to3 +=skip3+x3;
          to4 +=skip4+x4;
          to5 +=skip5+x5;
          to6 +=skip6+x6;
          to7 +=skip7+x7;
          to8 +=skip8+x8;
          to9 +=skip9+x9;
        }
      }
      else                                  
      {
        // The left-column tiles share skip1 and the right-column tiles share skip2. Tile 9 has its
        // own skip because it is centred.
        skip1 =width - (x1+tileWidth);
        skip2 =width - (x2+tileWidth);
        skip3 =   skip1;
        skip4 =   skip2;
        skip5 =   skip1;
        skip6 =   skip2;
        skip7 =   skip1;
        skip8 =   skip2;
        skip9 =width - (x9+tileWidth);
        // Tiles in the same row pair share the offset width*y, which is computed once per row into
        // extent.
        extent =width  * y1;
        to1 =   destination + extent  +   x1;
        to2 =   destination + extent  +   x2;
        extent =width  * y3;
        to3 =   destination + extent  +   x3;
        to4 =   destination + extent  +   x4;
        extent =width  * y5;
        to5 =   destination + extent  +   x5;
        to6 =   destination + extent  +   x6;
        extent =width  * y7;
        to7 =   destination + extent  +   x7;
        to8 =    destination + extent  +   x8;
        // Tile 9 is placed from its own y and x because it is alone on its row.
        to9 =destination  + width * y9 + x9;
        for (int row =   0; 
                 row  <  tileHeight; 
          ++     row)
        {
          for (int column =   0; 
                   column  <  tileWidth; 
            ++     column)
          {
            *to1 = *from1;
            *to2 = *from2;
            *to3 = *from3;
            *to4 = *from4;
            *to5 = *from5;
            *to6 = *from6;
            *to7 = *from7;
            *to8 = *from8;
            *to9 = *from9;
            ++to1;
            ++to2;
            ++to3;
            ++to4;
            ++to5;
            ++to6;
            ++to7;
            ++to8;
            ++to9;
            ++from1;
            ++from2;
            ++from3;
            ++from4;
            ++from5;
            ++from6;
            ++from7;
            ++from8;
            ++from9;
          }
                      // The left column, the right column and tile 9 each get one advance value.
                      // All three equal width - tileWidth, since every tile has the same width.
                      extent =  skip1+x1;
          to1 += extent;
          to3 += extent;
          to5 += extent;
          to7 += extent;
          extent =  skip2+x2;
          to2 += extent;
          to4 += extent;
          to6 += extent;
          to8 += extent;
                  extent =  skip9+x9;
          to9 +=extent;
        }
      }
    }
    /// <summary>
    /// Places nine tiles in a 3x3 grid in a row-major width-by-height destination, optionally
    /// filling it with fillColor first. Unlike PackNineSourcesAdaptive, it never switches layout;
    /// the spacing is computed the same way for any size. Each source is a contiguous
    /// tileWidth*tileHeight block. Positions are not checked against the buffer bounds.
    /// </summary>
    internal static unsafe void
    PackNineSourcesFixed(int    width,int height,
      uint*  destination,uint* source1,uint* source2,uint* source3,
      uint*  source4, uint* source5,uint* source6,uint* source7,
      uint*  source8,  uint* source9,
      bool   clear,  uint  fillColor,
      int    tileWidth,  int   tileHeight)
    {
      uint* to1 = default;
      uint* to2 = default;
      uint* to3 = default;
      uint* to4 = default;
      uint* to5 = default;
      uint* to6 = default;
      uint* to7 = default;
      uint* to8 = default;
      uint* to9 = default;
      uint* from1 = default;
      uint* from2 = default;
      uint* from3 = default;
      uint* from4 = default;
      uint* from5 = default;
      uint* from6 = default;
      uint* from7 = default;
      uint* from8 = default;
      uint* from9 = default;
      uint* fillCursor = default;
      int   skip1 = default;
      int   skip2 = default;
      int   skip3 = default;
      int   skip4 = default;
      int   skip5 = default;
      int   skip6 = default;
      int   skip7 = default;
      int   skip8 = default;
      int   skip9 = default;
      int   x1 = default;
      int   x2 = default;
      int   x3 = default;
      int   y1 = default;
      int   y2 = default;
      int   y3 = default;
      int   marginX = default;
      int   gapX1 = default;
      int   gapX2 = default;
      int   marginY = default;
      int   gapY1 = default;
      int   gapY2 = default;
      int   extent = default;
      int   step = default;
      uint* rowStart = default;
      int   pixelCount = default;
      // Any null pointer, or a width, height or tileWidth below 1, throws NullArgumentFault.
      if (destination == null) throw new NullArgumentFault();
      if (source1 == null) throw new NullArgumentFault();
      if (source2 == null)
        throw new NullArgumentFault();
      if (source3 == null)
        throw new NullArgumentFault();
      if (source4 == null) throw new NullArgumentFault();
      if (source5 == null) throw new NullArgumentFault();
      if (source6 == null) throw new NullArgumentFault();
      if (source7 == null) throw new NullArgumentFault();
      if (source8 == null) throw new NullArgumentFault();
      if (source9 == null) throw new NullArgumentFault();
      if (width           <         1)
        throw new NullArgumentFault();
      if (height           <         1)
        throw new NullArgumentFault();
      if (tileWidth           <         1)
        throw new NullArgumentFault();
      // Horizontal margin and gaps follow the three-column rule. For example, width 100 and
      // tileWidth 20 give margin 9 and gaps 11 and 11, so the columns are at x 9, 40 and 71.
      extent = width - ((tileWidth << 1) + tileWidth);
      if (extent >= 5)
      {
        extent -=      2;
        step =  extent /    4;
        marginX =  step;
                  gapX1 =  width -((tileWidth <<    1) +
                                tileWidth)-
                            (step <<    1);
        gapX2 =  gapX1 -  (gapX1>>   1); 
                  gapX1 >>=      1;
      }
      else  
      {
        marginX =    0;
        gapX1 =  width -((tileWidth <<   1) +
                      tileWidth);
        gapX2 =  gapX1 -  (gapX1>>   1); 
                  gapX1 >>=      1;
      }
      // Vertically the 2 reserved rows are subtracted before the threshold test, so at least 7
      // spare rows are needed for a margin. For example, height 50 and tileHeight 10 give extent
      // 18, step 4, margin 4 and gaps of 6 each.
      extent =  height  -((tileHeight <<   1) +
                    tileHeight) -
                     2;
      step =  extent /    4;
      if (extent >= 5)
      {        
        marginY = step;
                  gapY1 = height  -((tileHeight << 1) +
                               tileHeight)     -
                           (step << 1);
        gapY2 =  gapY1 -  (gapY1    >> 1); 
                  gapY1 >>=      1;
      }
      else  
      {
        // Without a margin, all the spare height is split between the two gaps, with the larger
        // half in gapY2.
        marginY =    0;
                  gapY1 =  height   -((tileHeight << 1) +
                                 tileHeight);
       gapY2 =  gapY1 -  (gapY1    >> 1); 
                  gapY1 >>=      1;
      }
      // There are only three x and three y values; tile n sits in column (n-1)%3 and row (n-1)/3.
      // In the example the rows are at y 4, 20 and 36.
      x1 =   marginX;
      x2 =   x1+tileWidth  +gapX1;
      x3 =   x2+tileWidth  +gapX2;
      y1 =       marginY;
     y2 =   y1+tileHeight  +gapY1;
     y3 =   y2 + tileHeight + gapY2;
      // Fills the full width*height area before the copy, so the tiles overwrite the fill colour.
      if (clear)
     {
        pixelCount =    width  *   height;
       fillCursor =    destination;
       for (int pixel =   0; 
                pixel  < pixelCount; 
         ++     pixel)
       {
         *fillCursor = fillColor;
         ++fillCursor;
       }
     }
      from1  =  source1;
      from2  =  source2;
      from3  =  source3;
      from4  =  source4;
      from5  =  source5;
      from6  = source6;
      from7  = source7;
      from8  =  source8;
      from9  =  source9;
      // Skips depend only on the column, so each row of the grid reuses skip1 to skip3.
      skip1  =    width    -(x1 +    tileWidth);
      skip2  =    width    -(x2 +    tileWidth);
      skip3  =    width    -(x3 +    tileWidth);
      skip4  =    skip1;
      skip5  =    skip2;
      skip6  =    skip3;
      skip7  =    skip1;
      skip8  =    skip2;
      skip9  =    skip3;
      // One row base per grid row, offset by the column x values x1, x2 and x3.
      rowStart  =    destination         +  width   *   y1;
      to1  =    rowStart         +      x1;
      to2  =    rowStart         +      x2;
      to3  =    rowStart         +      x3;
      rowStart  =    destination         +  width   *   y2;
      to4  =    rowStart         +      x1;
      to5  =    rowStart         +      x2;
      to6  =    rowStart         +      x3;
      rowStart  =    destination         +  width   *   y3;
      to7  =    rowStart         +      x1;
      to8  =    rowStart         +      x2;
      to9  =    rowStart         +      x3;
      // Each outer pass copies one row of all nine tiles, and every source advances by tileWidth
      // pixels per pass.
      for (int row =  0; 
               row <  tileHeight; 
        ++     row)
      {
        for (int column = 0; 
                 column < tileWidth; 
          ++     column)
        {
          *to1 = *from1;
          *to2 = *from2;
          *to3 = *from3;
          *to4 = *from4;
          *to5 = *from5;
          *to6 = *from6;
          *to7 = *from7;
          *to8 = *from8;
          *to9 = *from9;
          ++to1;
          ++to2;
          ++to3;
          ++to4;
          ++to5;
          ++to6;
          ++to7;
          ++to8;
          ++to9;
          ++from1;
          ++from2;
          ++from3;
          ++from4;
          ++from5;
          ++from6;
          ++from7;
          ++from8;
          ++from9;
        }
        // skip+x is width - tileWidth for every tile, stepping each cursor to the next destination
        // row at its tile's left edge.
        to1 +=skip1+x1;
        to2 +=skip2+x2;
        to3 +=skip3+x3;
        to4 +=skip4+x1;
        to5 +=skip5+x2;
        to6 +=skip6+x3;
        to7 +=skip7+x1;
        to8 +=skip8+x2;
        to9 +=skip9+x3;
      }
    }
    /// <summary>
    /// Places the twelve given source tiles into a row-major width-by-height destination,
    /// optionally clearing it to fillColor first. If the width fits four tiles plus 3 pixels, it
    /// uses four columns by three rows; otherwise it uses three columns by four rows. The choice is
    /// recorded by leaving y4 or x4 at 0, and y4 selects the copy loop. Sources are contiguous
    /// tileWidth*tileHeight blocks, and writes are not bounds-checked.
    /// </summary>
    internal static unsafe void
    PackThirteenSources(int    width,int height,
      uint*  destination,uint* source1,uint* source2,uint* source3,
      uint*  source4, uint* source5,uint* source6,uint* source7,
      uint*  source8,  uint* source9,  uint* source10,   uint* source11,   uint* source12,
      bool   clear,  uint  fillColor,
      int    tileWidth,  int   tileHeight)
    {
      uint* to1 = default;
      uint* to2 = default;
      uint* to3 = default;
      uint* to4 = default;
      uint* to5 = default;
      uint* to6 = default;
      uint* to7 = default;
      uint* to8 = default;
      uint* to9 = default;
      uint* to10 = default;
      uint* to11 = default;
      uint* to12 = default;
      uint* from1 = default;
      uint* from2 = default;
      uint* from3 = default;
      uint* from4 = default;
      uint* from5 = default;
      uint* from6 = default;
      uint* from7 = default;
      uint* from8 = default;
      uint* from9 = default;
      uint* from10 = default;
      uint* from11 = default;
      uint* from12 = default;
      uint* fillCursor = default;
      int   x1 = default;
      int   x2 = default;
      int   x3 = default;
      int   x4 = default;
      int   y1 = default;
      int   y2 = default;
      int   y3 = default;
      int   y4 = default;
      int   skip1 = default;
      int   skip2 = default;
      int   skip3 = default;
      int   skip4 = default;
      int   skip5 = default;
      int   skip6 = default;
      int   skip7 = default;
      int   skip8 = default;
      int   skip9 = default;
      int   skip10 = default;
      int   skip11 = default;
      int   skip12 = default;
      int   marginX = default;
      int   gapX1 = default;
      int   gapX2 = default;
      int   gapX3 = default;
      int   marginY = default;
      int   gapY1 = default;
      int   gapY2 = default;
      int   gapY3 = default;
      int   extent = default;
      int   step = default;
      uint* rowStart = default;
      int   pixelCount = default;

      // Each null pointer, and each of width, height or tileWidth below 1, throws
      // NullArgumentFault.
      if (destination == null)
        throw new NullArgumentFault();
      if (source1 == null)
        throw new NullArgumentFault();
      if (source2 == null)
        throw new NullArgumentFault();
      if (source3 == null)
        throw new NullArgumentFault();
      if (source4 == null)
        throw new NullArgumentFault();
      if (source5 == null)
        throw new NullArgumentFault();
      if (source6 == null)
        throw new NullArgumentFault();
      if (source7 == null)
        throw new NullArgumentFault();
      if (source8 == null)
        throw new NullArgumentFault();
      if (source9 == null)
        throw new NullArgumentFault();
      if (source10 == null)
        throw new NullArgumentFault();
      if (source11 == null)
        throw new NullArgumentFault();
      if (source12 == null)
        throw new NullArgumentFault();
      if (width           <         1)
        throw new NullArgumentFault();
      if (height           <         1)
        throw new NullArgumentFault();
      if (tileWidth           <         1)
        throw new NullArgumentFault();
      
      // Four columns are used only when the width exceeds four tile widths by at least 3 pixels.
      if (width >= (tileWidth << 2)+3)
      {
         // With at least 7 spare columns, 3 are set aside and a fifth of the rest becomes the
         // outer margin. For example, width 100 and tileWidth 20 give spare 20, then 17, so the
         // margin is 3.
         extent = width - (tileWidth << 2);
         if (extent >= 7)
         {
           extent -=      3;
           step =  extent /    5;
           marginX =  step;
                     gapX1 =  width -  (tileWidth << 2)-
                                  (step << 1);
                 // The inner total is split in three, with gapX2 and gapX3 taking the floor of a
                 // third and gapX1 the remainder. Continuing the example, the total 14 gives gaps
                 // 6, 4 and 4, so the columns are at x 3, 29, 53 and 77.
                 gapX2 = gapX1 / 3;
           gapX3 = gapX2;
                     gapX1   -=     (gapX2 << 1);
         }
         else  
         {
            // Without a margin, all the spare width is split into three gaps. For example, width
            // 83 and tileWidth 20 give gaps 1, 1 and 1, so the columns are at x 0, 21, 42 and 63.
            marginX =    0;
                     gapX1 =  width -  (tileWidth << 2);
                 gapX2 = gapX1 / 3;
           gapX3 = gapX2;
                     gapX1   -=     (gapX2 << 1);
         }
        // The three rows are spaced exactly as in PackNineSourcesFixed. For example, height 50 and
        // tileHeight 10 give rows at y 4, 20 and 36.
        extent =  height  -((tileHeight <<      1) +
                      tileHeight) -
                       2;
        step =  extent /    4;
         if (extent >= 5)
         {        
           marginY =  step;
                    gapY1 =  height -((tileHeight <<  1) +
                                 tileHeight)-
                            (step << 1);
           gapY2 =  gapY1 - (gapY1    >> 1); 
                    gapY1 >>=      1;
         }
         else  
         {
            marginY =  0;
                     gapY1 =  height -((tileHeight <<  1) +
                                  tileHeight);
           gapY2 =  gapY1 - (gapY1    >> 1); 
                    gapY1 >>=      1;
         }
         x1 =  marginX;
         x2 =  x1+tileWidth
          +   gapX1;
         x3 =  x2+tileWidth+gapX2;
         x4 =  x3+tileWidth+gapX3;
         y1 =  marginY;
       y2 =  y1+tileHeight
        +   gapY1;
       y3 =  y2+tileHeight+gapY2;
       // y4 is left at 0 to mark the four-column layout for the branch at the copy stage.
       y4 =  0;
     }
     else
     {
       // Three columns are spaced by the three-column rule, with the larger half of the gap total
       // going to gapX2.
       extent =width - ((tileWidth << 1)+tileWidth);
       if (extent >= 5)
       {
         extent -=      2;
         step =  extent / 4;
         marginX =  step;
                  gapX1 = width - ((tileWidth << 1)+tileWidth)-
                             (step << 1);
         gapX2 = gapX1 - (gapX1     >> 1); 
                  gapX1 >>=      1;
       }
       else  
       {
         marginX =  0;
                  gapX1 = width - ((tileWidth << 1)+tileWidth);
         gapX2 = gapX1 - (gapX1     >> 1); 
                  gapX1 >>=      1;
       }
       // Four rows use the same fifth-and-thirds rule as the four-column width. For example,
       // height 100 and tileHeight 20 give rows at y 3, 29, 53 and 77.
       extent = height - (tileHeight << 2);
       if (extent >= 7)
       {
         extent -=     3;
         step =  extent / 5;
         marginY =  step;
                  gapY1 =  height  -(tileHeight << 2)-
                            (step << 1);
         gapY2 =  gapY1 / 3;
         gapY3 =  gapY2;
                  gapY1     -=  (gapY2 << 1);
       }
       else  
       {
         marginY =    0;
                  gapY1 =  height  -(tileHeight << 2);
         gapY2 =  gapY1 / 3;
         gapY3 =  gapY2;
                  gapY1     -=  (gapY2 << 1);
       }
       x1 =  marginX;
       x2 =  x1+tileWidth
        +   gapX1;
       x3 =  x2+tileWidth
        +   gapX2;
       // x4 stays 0 because this layout has only three columns.
       x4 =  0;
       y1 =  marginY;
       y2 =  y1+tileHeight
        +   gapY1;
       y3 =  y2+tileHeight+gapY2;
       y4 =  y3+tileHeight+gapY3;
     }
     // The fill comes first so that the tiles copied afterwards overwrite it.
     if (clear)
     {
        pixelCount =    width  *   height;
       fillCursor =    destination;
       for (int pixel =   0; 
                pixel  < pixelCount; 
         ++     pixel)
       {
         *fillCursor = fillColor;
         ++fillCursor;
       }
     }
      from1   =  source1;
      from2   =  source2;
      from3   =  source3;
      from4   =  source4;
      from5   =  source5;
      from6   =  source6;
      from7   =  source7;
      from8   =  source8;
      from9   =  source9;
      from10   =  source10;
      from11   =  source11;
      from12   =  source12;
    // y4 is 0 in the four-column layout, so this branch handles three rows of four tiles, numbered
    // left to right, then top to bottom.
    if (y4 == 0)
    {
      // Skips depend only on the column, so the pattern x1 to x4 repeats for each row.
      skip1 =    width   -(x1 +    tileWidth);
      skip2 =    width   -(x2 +    tileWidth);
      skip3 =    width   -(x3 +    tileWidth);
      skip4 =    width   -(x4 +    tileWidth);
      skip5 =    width   -(x1 +    tileWidth);
      skip6 =    width   -(x2 +    tileWidth);
      skip7 =    width   -(x3 +    tileWidth);
      skip8 =    width   -(x4 +    tileWidth);
      skip9 =    width   -(x1 +    tileWidth);
      skip10 =    width   -(x2 +    tileWidth);
      skip11 =    width   -(x3 +    tileWidth);
      skip12 =    width   -(x4 +    tileWidth);
      // Rows y1, y2 and y3 each provide the base for four tiles.
      rowStart =    destination         +  width   *   y1;
      to1 =    rowStart         +      x1;
      to2 =    rowStart         +      x2;
      to3 =    rowStart         +      x3;
      to4 =    rowStart         +      x4;
      rowStart =    destination         +  width   *   y2;
      to5 =    rowStart         +      x1;
      to6 =    rowStart         +      x2;
      to7 =    rowStart         +      x3;
      to8 =    rowStart         +      x4;
      rowStart =    destination         +  width   *   y3;
      to9 =    rowStart         +      x1;
      to10 =    rowStart         +      x2;
      to11 =    rowStart         +      x3;
      to12 =    rowStart         +      x4;
      // One outer pass copies one row from each of the twelve sources, keeping all cursors in
      // step.
      for (int row =   0; 
               row  <  tileHeight; 
        ++     row)
      {
        for (int column =   0; 
                 column  <  tileWidth; 
          ++     column)
        {
          *to1 = *from1;
          *to2 = *from2;
          *to3 = *from3;
          *to4 = *from4;
          *to5 = *from5;
          *to6 = *from6;
          *to7 = *from7;
          *to8 = *from8;
          *to9 = *from9;
          *to10 = *from10;
          *to11 = *from11;
          *to12 = *from12;
          ++to1;
          ++to2;
          ++to3;
          ++to4;
          ++to5;
          ++to6;
          ++to7;
          ++to8;
          ++to9;
          ++to10;
          ++to11;
          ++to12;
          ++from1;
          ++from2;
          ++from3;
          ++from4;
          ++from5;
          ++from6;
          ++from7;
          ++from8;
          ++from9;
          ++from10;
          ++from11;
          ++from12;
        }
        // skip+x equals width - tileWidth, moving each target to its tile's next row.
        to1 +=skip1+x1;
        to2 +=skip2+x2;
        to3 +=skip3+x3;
        to4 +=skip4+x4;
        to5 +=skip5+x1;
        to6 +=skip6+x2;
        to7 +=skip7+x3;
        to8 +=skip8+x4;
        to9 +=skip9+x1;
        to10 +=skip10+x2;
        to11 +=skip11+x3;
        to12 +=skip12+x4;
      }
    }
    else
    {
      // In the three-column layout the twelve tiles form four rows of three. The skips cycle
      // through x1, x2 and x3.
      skip1 =    width   -(x1 +    tileWidth);
      skip2 =    width   -(x2 +    tileWidth);
      skip3 =    width   -(x3 +    tileWidth);
      skip4 =    width   -(x1 +    tileWidth);
      skip5 =    width   -(x2 +    tileWidth);
      skip6 =    width   -(x3 +    tileWidth);
      skip7 =    width   -(x1 +    tileWidth);
      skip8 =    width   -(x2 +    tileWidth);
      skip9 =    width   -(x3 +    tileWidth);
      skip10 =    width   -(x1 +    tileWidth);
      skip11 =    width   -(x2 +    tileWidth);
      skip12 =    width   -(x3 +    tileWidth);
      rowStart =    destination         +  width   *   y1;
      to1 =    rowStart         +      x1;
      to2 =    rowStart         +      x2;
      to3 =    rowStart         +      x3;
      rowStart =    destination         +  width   *   y2;
      to4 =    rowStart         +      x1;
      to5 =    rowStart         +      x2;
      to6 =    rowStart         +      x3;
      rowStart =    destination         +  width   *   y3;
      to7 =    rowStart         +      x1;
      to8 =    rowStart         +      x2;
      to9 =    rowStart         +      x3;
      // The fourth row at y4 holds tiles 10 to 12.
      rowStart =    destination         +  width   *   y4;
      to10 =    rowStart         +      x1;
      to11 =    rowStart         +      x2;
      to12 =    rowStart         +      x3;
      for (int row =   0; 
               row  <  tileHeight; 
        ++     row)
      {
        for (int column =   0; 
                 column  <  tileWidth; 
          ++     column)
        {
          *to1 = *from1;
          *to2 = *from2;
          *to3 = *from3;
          *to4 = *from4;
          *to5 = *from5;
          *to6 = *from6;
          *to7 = *from7;
          *to8 = *from8;
          *to9 = *from9;
          *to10 = *from10;
          *to11 = *from11;
          *to12 = *from12;
          ++to1;
          ++to2;
          ++to3;
          ++to4;
          ++to5;
          ++to6;
          ++to7;
          ++to8;
          ++to9;
          ++to10;
          ++to11;
          ++to12;
          ++from1;
          ++from2;
          ++from3;
          ++from4;
          ++from5;
          ++from6;
          ++from7;
          ++from8;
          ++from9;
          ++from10;
          ++from11;
          ++from12;
        }
        // Each advance is width - tileWidth, the same stride used in the four-column branch.
        to1 +=skip1+x1;
        to2 +=skip2+x2;
        to3 +=skip3+x3;
        to4 +=skip4+x1;
        to5 +=skip5+x2;
        to6 +=skip6+x3;
        to7 +=skip7+x1;
        to8 +=skip8+x2;
        to9 +=skip9+x3;
        to10 +=skip10+x1;
        to11 +=skip11+x2;
        to12 +=skip12+x3;
      }
    }
  }
}
