/*
 * Arranges same-size tiles, each stored as its own tightly packed run of 32-bit pixels, into a
 * grid of cells inside one width-by-height destination bitmap. Each routine first rejects null
 * pointers and non-positive sizes. It then works out a left and top margin and the gaps between
 * columns and rows from the slack left after the tiles, and from those the x and y of every cell.
 * If asked, it fills the whole destination with a background value so margins and gaps show it,
 * and then copies the tiles one pixel row at a time. The routines share no state and differ only
 * in tile count and in whether the grid shape depends on the width.
 */
using System;

internal sealed partial class BitmapBlitter
{
  /// <summary>
  /// Places fifteen planes of tileWidth by tileHeight pixels. When width fits five tiles plus four
  /// spare pixels, they go in five columns by three rows; otherwise they go in three columns by
  /// five rows. Planes fill cells left to right, then top to bottom. The destination must hold
  /// width*height pixels, each plane must hold tileWidth*tileHeight pixels, and every cell must fit
  /// inside the bitmap.
  /// </summary>
  internal static unsafe void InterleaveFifteenPlanes(int width, int height, uint* destination, uint* plane0, uint* plane1, uint* plane2, uint* plane3, uint* plane4, uint* plane5, uint* plane6, uint* plane7, uint* plane8, uint* plane9, uint* plane10, uint* plane11, uint* plane12, uint* plane13, uint* plane14, bool clear, uint background, int tileWidth, int tileHeight)
  {
    // Left x of each tile column. Columns the chosen layout does not use stay zero.
    int column0 = 0;
    int column1 = 0;
    int column2 = 0;
    int column3 = 0;
    int column4 = 0;
    // Top y of each tile row. row4 stays zero in the five-column layout, and the copy phase tests
    // that to pick its branch.
    int row0 = 0;
    int row1 = 0;
    int row2 = 0;
    int row3 = 0;
    int row4 = 0;
    // Margins before the first column and row. gap* are the widths between neighbouring columns
    // and rowGap* the heights between neighbouring rows.
    int leftMargin = 0;
    int topMargin = 0;
    int gap0 = 0;
    int gap1 = 0;
    int gap2 = 0;
    int gap3 = 0;
    int rowGap0 = 0;
    int rowGap1 = 0;
    int rowGap2 = 0;
    int rowGap3 = 0;
    int spare = 0;
    // Every pointer is checked before anything is written, so a null plane leaves the destination
    // untouched.
    if (new IntPtr((void*) destination) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane0) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane1) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane2) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane3) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane4) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane5) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane6) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane7) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane8) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane9) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane10) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane11) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane12) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane13) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane14) == IntPtr.Zero)
      throw new NullArgumentFault();
    // Non-positive sizes raise the same exception type as null pointers.
    if (width < 1)
      throw new NullArgumentFault();
    if (height < 1)
      throw new NullArgumentFault();
    if (tileWidth < 1)
      throw new NullArgumentFault();
    // The wide layout needs five tiles plus at least one pixel for each of the four column gaps.
    // For example, tileWidth 16 needs width of at least 84.
    if (width >= (tileWidth << 2) + tileWidth + 4)
    {
      spare = width - ((tileWidth << 2) + tileWidth);
      // With 9 or more spare pixels, 4 are held back for the gaps, and a sixth of the rest becomes
      // the margin on each side. Whatever remains is split over the four gaps. For width 100 and
      // tileWidth 16: spare 20 becomes 16, the margin is 2, the gap total is 16, and each gap is
      // 4.
      if (spare >= 9)
      {
        spare -= 4;
        int margin = spare / 6;
        leftMargin = margin;
        gap0 = width - ((tileWidth << 2) + tileWidth) - (margin << 1);
        gap1 = gap0 >> 2;
        gap2 = gap1;
        gap3 = gap1;
        // gap0 takes the rounding remainder of the quarter split, so the four gaps add up exactly
        // to the slack minus both margins.
        gap0 -= (gap1 << 1) + gap1;
      }
      else
      {
        // With 4 to 8 spare pixels there is no margin and all slack goes into gaps. For example,
        // spare 6 gives gap1..gap3 of 1 and gap0 of 3.
        leftMargin = 0;
        gap0 = width - ((tileWidth << 2) + tileWidth);
        gap1 = gap0 >> 2;
        gap2 = gap1;
        gap3 = gap1;
        gap0 -= (gap1 << 1) + gap1;
      }
      // Vertical slack for three rows, with 2 pixels held back for the two row gaps.
      spare = height - ((tileHeight << 1) + tileHeight) - 2;
      if (spare >= 5)
      {
        // A quarter of the slack becomes the top margin, and the bottom margin has the same size.
        // The rest is halved between the two row gaps, and the lower gap gets any odd pixel. For
        // height 60 and tileHeight 16: spare 10, margin 2, gaps 4 and 4, so rows start at 2, 22
        // and 42 and end at 58.
        int margin = spare >> 2;
        topMargin = margin;
        rowGap0 = height - ((tileHeight << 1) + tileHeight) - (margin << 1);
        rowGap1 = rowGap0 - (rowGap0 >> 1);
        rowGap0 >>= 1;
      }
      else
      {
        // With little vertical slack there is no top margin and the gaps take all of it.
        topMargin = 0;
        rowGap0 = height - ((tileHeight << 1) + tileHeight);
        rowGap1 = rowGap0 - (rowGap0 >> 1);
        rowGap0 >>= 1;
      }
      // Each column starts where the previous tile ends plus its gap. For the width-100 example
      // this gives 2, 22, 42, 62 and 82, leaving a right margin of 2.
      column0 = leftMargin;
      column1 = column0 + tileWidth + gap0;
      column2 = column1 + tileWidth + gap1;
      column3 = column2 + tileWidth + gap2;
      column4 = column3 + tileWidth + gap3;
      row0 = topMargin;
      row1 = row0 + tileHeight + rowGap0;
      row2 = row1 + tileHeight + rowGap1;
      // Zeroing the unused rows marks this as the five-column layout for the copy phase.
      row3 = 0;
      row4 = 0;
    }
    else
    {
      // Three columns: with 5 or more spare pixels, 2 are held back for the gaps and a quarter of
      // the rest becomes each side margin. The remaining slack is halved, and gap1 gets any odd
      // pixel. For width 60 and tileWidth 16: spare 12 becomes 10, the margin is 2, and the gaps
      // are 4 and 4.
      spare = width - ((tileWidth << 1) + tileWidth);
      if (spare >= 5)
      {
        spare -= 2;
        int margin = spare >> 2;
        leftMargin = margin;
        gap0 = width - ((tileWidth << 1) + tileWidth) - (margin << 1);
        gap1 = gap0 - (gap0 >> 1);
        gap0 >>= 1;
      }
      else
      {
        leftMargin = 0;
        gap0 = width - ((tileWidth << 1) + tileWidth);
        gap1 = gap0 - (gap0 >> 1);
        gap0 >>= 1;
      }
      // Five rows use the same scheme as the five-column case: 4 pixels are held back, a sixth of
      // the rest becomes the margin, and rowGap0 takes the remainder of the quarter split.
      spare = height - ((tileHeight << 2) + tileHeight);
      if (spare >= 9)
      {
        spare -= 4;
        int margin = spare / 6;
        topMargin = margin;
        rowGap0 = height - ((tileHeight << 2) + tileHeight) - (margin << 1);
        rowGap1 = rowGap0 >> 2;
        rowGap2 = rowGap1;
        rowGap3 = rowGap1;
        rowGap0 -= (rowGap1 << 1) + rowGap1;
      }
      else
      {
        topMargin = 0;
        rowGap0 = height - ((tileHeight << 2) + tileHeight);
        rowGap1 = rowGap0 >> 2;
        rowGap2 = rowGap1;
        rowGap3 = rowGap1;
        rowGap0 -= (rowGap1 << 1) + rowGap1;
      }
      // column3 and column4 stay zero because only three columns are used.
      column0 = leftMargin;
      column1 = column0 + tileWidth + gap0;
      column2 = column1 + tileWidth + gap1;
      column3 = 0;
      column4 = 0;
      row0 = topMargin;
      row1 = row0 + tileHeight + rowGap0;
      row2 = row1 + tileHeight + rowGap1;
      row3 = row2 + tileHeight + rowGap2;
      row4 = row3 + tileHeight + rowGap3;
    }
    // Filling first means margins and gaps end up with the background, because the tile copy only
    // overwrites cells. Without clear, those pixels keep whatever the destination already held.
    if (clear)
    {
      int pixelCount = width * height;
      uint* fill = destination;
      for (int index = 0; index < pixelCount; ++index)
      {
        *fill = background;
        ++fill;
      }
    }
    // Source cursors only move forward, tileWidth pixels per tile row. Each plane is therefore
    // read as packed rows with no padding.
    uint* src0 = plane0;
    uint* src1 = plane1;
    uint* src2 = plane2;
    uint* src3 = plane3;
    uint* src4 = plane4;
    uint* src5 = plane5;
    uint* src6 = plane6;
    uint* src7 = plane7;
    uint* src8 = plane8;
    uint* src9 = plane9;
    uint* src10 = plane10;
    uint* src11 = plane11;
    uint* src12 = plane12;
    uint* src13 = plane13;
    uint* src14 = plane14;
    // row4 is zero after the wide layout, so this branch copies five tiles per grid row.
    if (row4 == 0)
    {
      // skip is the number of pixels to the right of a tile in its bitmap row. skip plus column
      // equals width minus tileWidth, so after writing one tile row the cursor lands on the same
      // column one bitmap row down. For width 100, column1 22 and tileWidth 16: skip 62, and the
      // cursor moves 16 + 84 = 100.
      int skip0 = width - (column0 + tileWidth);
      int skip1 = width - (column1 + tileWidth);
      int skip2 = width - (column2 + tileWidth);
      int skip3 = width - (column3 + tileWidth);
      int skip4 = width - (column4 + tileWidth);
      int skip5 = width - (column0 + tileWidth);
      int skip6 = width - (column1 + tileWidth);
      int skip7 = width - (column2 + tileWidth);
      int skip8 = width - (column3 + tileWidth);
      int skip9 = width - (column4 + tileWidth);
      int skip10 = width - (column0 + tileWidth);
      int skip11 = width - (column1 + tileWidth);
      int skip12 = width - (column2 + tileWidth);
      int skip13 = width - (column3 + tileWidth);
      int skip14 = width - (column4 + tileWidth);
      // The first cell in a grid row starts at width times that row's y. Each destination cursor
      // then adds its column's x.
      uint* firstRow = destination + width * row0;
      uint* dst0 = firstRow + column0;
      uint* dst1 = firstRow + column1;
      uint* dst2 = firstRow + column2;
      uint* dst3 = firstRow + column3;
      uint* dst4 = firstRow + column4;
      uint* secondRow = destination + width * row1;
      uint* dst5 = secondRow + column0;
      uint* dst6 = secondRow + column1;
      uint* dst7 = secondRow + column2;
      uint* dst8 = secondRow + column3;
      uint* dst9 = secondRow + column4;
      uint* thirdRow = destination + width * row2;
      uint* dst10 = thirdRow + column0;
      uint* dst11 = thirdRow + column1;
      uint* dst12 = thirdRow + column2;
      uint* dst13 = thirdRow + column3;
      uint* dst14 = thirdRow + column4;
      // Each pass of the inner loop writes one pixel of all fifteen tiles. The whole loop
      // therefore covers one pixel row of every tile before any cursor moves down.
      for (int y = 0; y < tileHeight; ++y)
      {
        for (int x = 0; x < tileWidth; ++x)
        {
          *dst0 = *src0;
          *dst1 = *src1;
          *dst2 = *src2;
          *dst3 = *src3;
          *dst4 = *src4;
          *dst5 = *src5;
          *dst6 = *src6;
          *dst7 = *src7;
          *dst8 = *src8;
          *dst9 = *src9;
          *dst10 = *src10;
          *dst11 = *src11;
          *dst12 = *src12;
          *dst13 = *src13;
          *dst14 = *src14;
          ++dst0;
          ++dst1;
          ++dst2;
          ++dst3;
          ++dst4;
          ++dst5;
          ++dst6;
          ++dst7;
          ++dst8;
          ++dst9;
          ++dst10;
          ++dst11;
          ++dst12;
          ++dst13;
          ++dst14;
          ++src0;
          ++src1;
          ++src2;
          ++src3;
          ++src4;
          ++src5;
          ++src6;
          ++src7;
          ++src8;
          ++src9;
          ++src10;
          ++src11;
          ++src12;
          ++src13;
          ++src14;
        }
        // Moves each destination cursor to the start of its tile's next pixel row.
        dst0 += skip0 + column0;
        dst1 += skip1 + column1;
        dst2 += skip2 + column2;
        dst3 += skip3 + column3;
        dst4 += skip4 + column4;
        dst5 += skip5 + column0;
        dst6 += skip6 + column1;
        dst7 += skip7 + column2;
        dst8 += skip8 + column3;
        dst9 += skip9 + column4;
        dst10 += skip10 + column0;
        dst11 += skip11 + column1;
        dst12 += skip12 + column2;
        dst13 += skip13 + column3;
        dst14 += skip14 + column4;
      }
    }
    else
    {
      // The tall layout groups planes three to a grid row: 0 to 2 on row0, 3 to 5 on row1, and so
      // on up to 12 to 14 on row4. The skips therefore repeat a three-column pattern.
      int skip0 = width - (column0 + tileWidth);
      int skip1 = width - (column1 + tileWidth);
      int skip2 = width - (column2 + tileWidth);
      int skip3 = width - (column0 + tileWidth);
      int skip4 = width - (column1 + tileWidth);
      int skip5 = width - (column2 + tileWidth);
      int skip6 = width - (column0 + tileWidth);
      int skip7 = width - (column1 + tileWidth);
      int skip8 = width - (column2 + tileWidth);
      int skip9 = width - (column0 + tileWidth);
      int skip10 = width - (column1 + tileWidth);
      int skip11 = width - (column2 + tileWidth);
      int skip12 = width - (column0 + tileWidth);
      int skip13 = width - (column1 + tileWidth);
      int skip14 = width - (column2 + tileWidth);
      // Cursor starts for the five grid rows, three cells each.
      uint* firstRow = destination + width * row0;
      uint* dst0 = firstRow + column0;
      uint* dst1 = firstRow + column1;
      uint* dst2 = firstRow + column2;
      uint* secondRow = destination + width * row1;
      uint* dst3 = secondRow + column0;
      uint* dst4 = secondRow + column1;
      uint* dst5 = secondRow + column2;
      uint* thirdRow = destination + width * row2;
      uint* dst6 = thirdRow + column0;
      uint* dst7 = thirdRow + column1;
      uint* dst8 = thirdRow + column2;
      uint* fourthRow = destination + width * row3;
      uint* dst9 = fourthRow + column0;
      uint* dst10 = fourthRow + column1;
      uint* dst11 = fourthRow + column2;
      uint* fifthRow = destination + width * row4;
      uint* dst12 = fifthRow + column0;
      uint* dst13 = fifthRow + column1;
      uint* dst14 = fifthRow + column2;
      // Same lock-step copy as the wide branch, with fifteen tiles advanced together one pixel row
      // at a time.
      for (int y = 0; y < tileHeight; ++y)
      {
        for (int x = 0; x < tileWidth; ++x)
        {
          *dst0 = *src0;
          *dst1 = *src1;
          *dst2 = *src2;
          *dst3 = *src3;
          *dst4 = *src4;
          *dst5 = *src5;
          *dst6 = *src6;
          *dst7 = *src7;
          *dst8 = *src8;
          *dst9 = *src9;
          *dst10 = *src10;
          *dst11 = *src11;
          *dst12 = *src12;
          *dst13 = *src13;
          *dst14 = *src14;
          ++dst0;
          ++dst1;
          ++dst2;
          ++dst3;
          ++dst4;
          ++dst5;
          ++dst6;
          ++dst7;
          ++dst8;
          ++dst9;
          ++dst10;
          ++dst11;
          ++dst12;
          ++dst13;
          ++dst14;
          ++src0;
          ++src1;
          ++src2;
          ++src3;
          ++src4;
          ++src5;
          ++src6;
          ++src7;
          ++src8;
          ++src9;
          ++src10;
          ++src11;
          ++src12;
          ++src13;
          ++src14;
        }
        // Steps down one bitmap row, using each cursor's own column pattern.
        dst0 += skip0 + column0;
        dst1 += skip1 + column1;
        dst2 += skip2 + column2;
        dst3 += skip3 + column0;
        dst4 += skip4 + column1;
        dst5 += skip5 + column2;
        dst6 += skip6 + column0;
        dst7 += skip7 + column1;
        dst8 += skip8 + column2;
        dst9 += skip9 + column0;
        dst10 += skip10 + column1;
        dst11 += skip11 + column2;
        dst12 += skip12 + column0;
        dst13 += skip13 + column1;
        dst14 += skip14 + column2;
      }
    }
  }

  /// <summary>
  /// Places fifteen planes in three columns by five rows whatever the width. It repeats the tall
  /// layout and copy of InterleaveFifteenPlanes, with the same spacing rules and plane order.
  /// </summary>
  internal static unsafe void InterleaveFifteenPlanesOddLayout(int width, int height, uint* destination, uint* plane0, uint* plane1, uint* plane2, uint* plane3,
    uint* plane4, uint* plane5, uint* plane6, uint* plane7, uint* plane8, uint* plane9, uint* plane10, uint* plane11,
    uint* plane12, uint* plane13, uint* plane14, bool clear, uint background, int tileWidth, int tileHeight)
  {
    int column0 = 0;
    int column1 = 0;
    int column2 = 0;
    int row0 = 0;
    int row1 = 0;
    int row2 = 0;
    int row3 = 0;
    int row4 = 0;
    int leftMargin = 0;
    int topMargin = 0;
    int gap0 = 0;
    int gap1 = 0;
    int rowGap0 = 0;
    int rowGap1 = 0;
    int rowGap2 = 0;
    int rowGap3 = 0;
    int spare = 0;
    // Same null and size checks as the other routines, all raising the same exception type.
    if (new IntPtr((void*) destination) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane0) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane1) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane2) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane3) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane4) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane5) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane6) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane7) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane8) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane9) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane10) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane11) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane12) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane13) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane14) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (width < 1)
      throw new NullArgumentFault();
    if (height < 1)
      throw new NullArgumentFault();
    if (tileWidth < 1)
      throw new NullArgumentFault();
    // Three columns: 2 pixels are held back when spare is at least 5, a quarter of the rest
    // becomes each side margin, and the remainder is halved between two gaps. gap1 gets any odd
    // pixel.
    spare = width - ((tileWidth << 1) + tileWidth);
    if (spare >= 5)
    {
      spare -= 2;
      int margin = spare >> 2;
      leftMargin = margin;
      gap0 = width - ((tileWidth << 1) + tileWidth) - (margin << 1);
      gap1 = gap0 - (gap0 >> 1);
      gap0 >>= 1;
    }
    else
    {
      leftMargin = 0;
      gap0 = width - ((tileWidth << 1) + tileWidth);
      gap1 = gap0 - (gap0 >> 1);
      gap0 >>= 1;
    }
    // Five rows: 4 pixels are held back when spare is at least 9, a sixth of the rest becomes the
    // margin, and rowGap0 absorbs the remainder of the quarter split.
    spare = height - ((tileHeight << 2) + tileHeight);
    if (spare >= 9)
    {
      spare -= 4;
      int margin = spare / 6;
      topMargin = margin;
      rowGap0 = height - ((tileHeight << 2) + tileHeight) - (margin << 1);
      rowGap1 = rowGap0 >> 2;
      rowGap2 = rowGap1;
      rowGap3 = rowGap1;
      rowGap0 -= (rowGap1 << 1) + rowGap1;
    }
    else
    {
      topMargin = 0;
      rowGap0 = height - ((tileHeight << 2) + tileHeight);
      rowGap1 = rowGap0 >> 2;
      rowGap2 = rowGap1;
      rowGap3 = rowGap1;
      rowGap0 -= (rowGap1 << 1) + rowGap1;
    }
    // Cell positions are cumulative: each starts after the previous tile plus its gap.
    column0 = leftMargin;
    column1 = column0 + tileWidth + gap0;
    column2 = column1 + tileWidth + gap1;
    row0 = topMargin;
    row1 = row0 + tileHeight + rowGap0;
    row2 = row1 + tileHeight + rowGap1;
    row3 = row2 + tileHeight + rowGap2;
    row4 = row3 + tileHeight + rowGap3;
    // The optional fill runs before the copy so only margins and gaps keep the background.
    if (clear)
    {
      int pixelCount = width * height;
      uint* fill = destination;
      for (int index = 0; index < pixelCount; ++index)
      {
        *fill = background;
        ++fill;
      }
    }
    uint* src0 = plane0;
    uint* src1 = plane1;
    uint* src2 = plane2;
    uint* src3 = plane3;
    uint* src4 = plane4;
    uint* src5 = plane5;
    uint* src6 = plane6;
    uint* src7 = plane7;
    uint* src8 = plane8;
    uint* src9 = plane9;
    uint* src10 = plane10;
    uint* src11 = plane11;
    uint* src12 = plane12;
    uint* src13 = plane13;
    uint* src14 = plane14;
    // skip plus column equals width minus tileWidth, which moves a cursor one bitmap row down
    // within its tile.
    int skip0 = width - (column0 + tileWidth);
    int skip1 = width - (column1 + tileWidth);
    int skip2 = width - (column2 + tileWidth);
    int skip3 = width - (column0 + tileWidth);
    int skip4 = width - (column1 + tileWidth);
    int skip5 = width - (column2 + tileWidth);
    int skip6 = width - (column0 + tileWidth);
    int skip7 = width - (column1 + tileWidth);
    int skip8 = width - (column2 + tileWidth);
    int skip9 = width - (column0 + tileWidth);
    int skip10 = width - (column1 + tileWidth);
    int skip11 = width - (column2 + tileWidth);
    int skip12 = width - (column0 + tileWidth);
    int skip13 = width - (column1 + tileWidth);
    int skip14 = width - (column2 + tileWidth);
    // Plane order runs three to a grid row: 0 to 2 on row0, down to 12 to 14 on row4.
    uint* firstRow = destination + width * row0;
    uint* dst0 = firstRow + column0;
    uint* dst1 = firstRow + column1;
    uint* dst2 = firstRow + column2;
    uint* secondRow = destination + width * row1;
    uint* dst3 = secondRow + column0;
    uint* dst4 = secondRow + column1;
    uint* dst5 = secondRow + column2;
    uint* thirdRow = destination + width * row2;
    uint* dst6 = thirdRow + column0;
    uint* dst7 = thirdRow + column1;
    uint* dst8 = thirdRow + column2;
    uint* fourthRow = destination + width * row3;
    uint* dst9 = fourthRow + column0;
    uint* dst10 = fourthRow + column1;
    uint* dst11 = fourthRow + column2;
    uint* fifthRow = destination + width * row4;
    uint* dst12 = fifthRow + column0;
    uint* dst13 = fifthRow + column1;
    uint* dst14 = fifthRow + column2;
    // Copies one pixel row of all fifteen tiles per outer pass. The source cursors walk each
    // packed plane in order.
    for (int y = 0; y < tileHeight; ++y)
    {
      for (int x = 0; x < tileWidth; ++x)
      {
        *dst0 = *src0;
        *dst1 = *src1;
        *dst2 = *src2;
        *dst3 = *src3;
        *dst4 = *src4;
        *dst5 = *src5;
        *dst6 = *src6;
        *dst7 = *src7;
        *dst8 = *src8;
        *dst9 = *src9;
        *dst10 = *src10;
        *dst11 = *src11;
        *dst12 = *src12;
        *dst13 = *src13;
        *dst14 = *src14;
        ++dst0;
        ++dst1;
        ++dst2;
        ++dst3;
        ++dst4;
        ++dst5;
        ++dst6;
        ++dst7;
        ++dst8;
        ++dst9;
        ++dst10;
        ++dst11;
        ++dst12;
        ++dst13;
        ++dst14;
        ++src0;
        ++src1;
        ++src2;
        ++src3;
        ++src4;
        ++src5;
        ++src6;
        ++src7;
        ++src8;
        ++src9;
        ++src10;
        ++src11;
        ++src12;
        ++src13;
        ++src14;
      }
      // Moves each destination cursor to the next pixel row of its tile.
      dst0 += skip0 + column0;
      dst1 += skip1 + column1;
      dst2 += skip2 + column2;
      dst3 += skip3 + column0;
      dst4 += skip4 + column1;
      dst5 += skip5 + column2;
      dst6 += skip6 + column0;
      dst7 += skip7 + column1;
      dst8 += skip8 + column2;
      dst9 += skip9 + column0;
      dst10 += skip10 + column1;
      dst11 += skip11 + column2;
      dst12 += skip12 + column0;
      dst13 += skip13 + column1;
      dst14 += skip14 + column2;
    }
  }

  /// <summary>
  /// Places six planes (plane0 to plane5). When width fits three tiles plus two pixels they go in
  /// three columns by two rows; otherwise they go in two columns by three rows. Size rules match
  /// the fifteen-plane routines.
  /// </summary>
  internal static unsafe void CopySevenPlanesIntoBlocks(int width, int height, uint* destination, uint* plane0, uint* plane1, uint* plane2, uint* plane3,
    uint* plane4, uint* plane5, bool clear, uint background, int tileWidth, int tileHeight)
  {
    int column0 = 0;
    int column1 = 0;
    int column2 = 0;
    int row0 = 0;
    int row1 = 0;
    int row2 = 0;
    int leftMargin = 0;
    int topMargin = 0;
    int gap0 = 0;
    int gap1 = 0;
    int rowGap0 = 0;
    int rowGap1 = 0;
    int spare = 0;
    if (new IntPtr((void*) destination) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane0) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane1) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane2) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane3) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane4) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane5) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (width < 1)
      throw new NullArgumentFault();
    if (height < 1)
      throw new NullArgumentFault();
    if (tileWidth < 1)
      throw new NullArgumentFault();
    // Three columns need at least one spare pixel per gap. For example, tileWidth 16 needs width
    // of at least 50.
    if (width >= (tileWidth << 1) + tileWidth + 2)
    {
      spare = width - ((tileWidth << 1) + tileWidth);
      // Here gap0 gets the odd pixel, unlike the fifteen-plane routines. For width 61 and
      // tileWidth 16: spare 13 becomes 11, the margin is 2, and the gaps are 5 and 4. Columns
      // start at 2, 23 and 43, ending at 59 with a right margin of 2.
      if (spare >= 5)
      {
        spare -= 2;
        int margin = spare >> 2;
        leftMargin = margin;
        gap0 = width - ((tileWidth << 1) + tileWidth) - (margin << 1);
        gap1 = gap0 >> 1;
        gap0 -= gap1;
      }
      else
      {
        leftMargin = 0;
        gap0 = width - ((tileWidth << 1) + tileWidth);
        gap1 = gap0 >> 1;
        gap0 -= gap1;
      }
      // Two rows: with at least 3 spare pixels, 1 is held back for the gap and a third of the rest
      // becomes each of the top and bottom margins. For height 40 and tileHeight 16: spare 8
      // becomes 7, the margin is 2, and the gap is 4, so rows start at 2 and 22.
      spare = height - (tileHeight << 1);
      if (spare >= 3)
      {
        --spare;
        int margin = spare / 3;
        topMargin = margin;
        rowGap0 = height - (tileHeight << 1) - (margin << 1);
      }
      else
      {
        topMargin = 0;
        rowGap0 = height - (tileHeight << 1);
      }
      column0 = leftMargin;
      column1 = column0 + tileWidth + gap0;
      column2 = column1 + tileWidth + gap1;
      row0 = topMargin;
      row1 = row0 + tileHeight + rowGap0;
      // A zero row2 marks the three-column layout for the copy phase.
      row2 = 0;
    }
    else
    {
      // Two columns use the same third-of-slack margin and a single gap. For width 40 and
      // tileWidth 16 this gives margin 2, gap 4, and columns 2 and 22.
      spare = width - (tileWidth << 1);
      if (spare >= 3)
      {
        --spare;
        int margin = spare / 3;
        leftMargin = margin;
        gap0 = width - (tileWidth << 1) - (margin << 1);
      }
      else
      {
        leftMargin = 0;
        gap0 = width - (tileWidth << 1);
      }
      // Three rows: a quarter of the slack becomes the margin after 2 pixels are held back, and
      // the rest is split between two gaps. rowGap0 gets any odd pixel.
      spare = height - ((tileHeight << 1) + tileHeight);
      if (spare >= 5)
      {
        spare -= 2;
        int margin = spare >> 2;
        topMargin = margin;
        rowGap0 = height - ((tileHeight << 1) + tileHeight) - (margin << 1);
        rowGap1 = rowGap0 >> 1;
        rowGap0 -= rowGap1;
      }
      else
      {
        topMargin = 0;
        rowGap0 = height - ((tileHeight << 1) + tileHeight);
        rowGap1 = rowGap0 >> 1;
        rowGap0 -= rowGap1;
      }
      column0 = leftMargin;
      column1 = column0 + tileWidth + gap0;
      // column2 stays zero because only two columns are used.
      column2 = 0;
      row0 = topMargin;
      row1 = row0 + tileHeight + rowGap0;
      row2 = row1 + tileHeight + rowGap1;
    }
    // The fill covers all width*height pixels before any tile is copied.
    if (clear)
    {
      int pixelCount = width * height;
      uint* fill = destination;
      for (int index = 0; index < pixelCount; ++index)
      {
        *fill = background;
        ++fill;
      }
    }
    uint* src0 = plane0;
    uint* src1 = plane1;
    uint* src2 = plane2;
    uint* src3 = plane3;
    uint* src4 = plane4;
    uint* src5 = plane5;
    // row2 is zero after the wide layout, so this branch copies three tiles per grid row.
    if (row2 == 0)
    {
      // skip plus column is width minus tileWidth, so each cursor returns to its own column one
      // bitmap row down.
      int skip0 = width - (column0 + tileWidth);
      int skip1 = width - (column1 + tileWidth);
      int skip2 = width - (column2 + tileWidth);
      int skip3 = width - (column0 + tileWidth);
      int skip4 = width - (column1 + tileWidth);
      int skip5 = width - (column2 + tileWidth);
      // Planes 0 to 2 fill the top grid row and planes 3 to 5 the second.
      uint* firstRow = destination + width * row0;
      uint* dst0 = firstRow + column0;
      uint* dst1 = firstRow + column1;
      uint* dst2 = firstRow + column2;
      uint* secondRow = destination + width * row1;
      uint* dst3 = secondRow + column0;
      uint* dst4 = secondRow + column1;
      uint* dst5 = secondRow + column2;
      // Copies one pixel row of all six tiles per outer pass.
      for (int y = 0; y < tileHeight; ++y)
      {
        for (int x = 0; x < tileWidth; ++x)
        {
          *dst0 = *src0;
          *dst1 = *src1;
          *dst2 = *src2;
          *dst3 = *src3;
          *dst4 = *src4;
          *dst5 = *src5;
          ++dst0;
          ++dst1;
          ++dst2;
          ++dst3;
          ++dst4;
          ++dst5;
          ++src0;
          ++src1;
          ++src2;
          ++src3;
          ++src4;
          ++src5;
        }
        dst0 += skip0 + column0;
        dst1 += skip1 + column1;
        dst2 += skip2 + column2;
        dst3 += skip3 + column0;
        dst4 += skip4 + column1;
        dst5 += skip5 + column2;
      }
    }
    else
    {
      // The tall layout pairs planes per grid row: 0 and 1 on row0, 2 and 3 on row1, 4 and 5 on
      // row2.
      int skip0 = width - (column0 + tileWidth);
      int skip1 = width - (column1 + tileWidth);
      int skip2 = width - (column0 + tileWidth);
      int skip3 = width - (column1 + tileWidth);
      int skip4 = width - (column0 + tileWidth);
      int skip5 = width - (column1 + tileWidth);
      uint* firstRow = destination + width * row0;
      uint* dst0 = firstRow + column0;
      uint* dst1 = firstRow + column1;
      uint* secondRow = destination + width * row1;
      uint* dst2 = secondRow + column0;
      uint* dst3 = secondRow + column1;
      uint* thirdRow = destination + width * row2;
      uint* dst4 = thirdRow + column0;
      uint* dst5 = thirdRow + column1;
      // Same lock-step copy of six tiles, one pixel row per outer pass.
      for (int y = 0; y < tileHeight; ++y)
      {
        for (int x = 0; x < tileWidth; ++x)
        {
          *dst0 = *src0;
          *dst1 = *src1;
          *dst2 = *src2;
          *dst3 = *src3;
          *dst4 = *src4;
          *dst5 = *src5;
          ++dst0;
          ++dst1;
          ++dst2;
          ++dst3;
          ++dst4;
          ++dst5;
          ++src0;
          ++src1;
          ++src2;
          ++src3;
          ++src4;
          ++src5;
        }
        // Advances to the next pixel row, alternating between the two column offsets.
        dst0 += skip0 + column0;
        dst1 += skip1 + column1;
        dst2 += skip2 + column0;
        dst3 += skip3 + column1;
        dst4 += skip4 + column0;
        dst5 += skip5 + column1;
      }
    }
  }

  /// <summary>
  /// Places four planes (plane0 to plane3) in a fixed two-by-two grid: 0 and 1 on the top row, 2
  /// and 3 below. The grid has one column gap and one row gap.
  /// </summary>
  internal static unsafe void CopyFivePlanesIntoBlocks(int width, int height, uint* destination, uint* plane0, uint* plane1, uint* plane2, uint* plane3, bool clear, uint background, int tileWidth, int tileHeight)
  {
    int column0 = 0;
    int column1 = 0;
    int row0 = 0;
    int row1 = 0;
    int leftMargin = 0;
    int gap = 0;
    int topMargin = 0;
    int rowGap = 0;
    int spare = 0;
    if (new IntPtr((void*) destination) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane0) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane1) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane2) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (new IntPtr((void*) plane3) == IntPtr.Zero)
      throw new NullArgumentFault();
    if (width < 1)
      throw new NullArgumentFault();
    if (height < 1)
      throw new NullArgumentFault();
    if (tileWidth < 1)
      throw new NullArgumentFault();
    // With at least 3 spare pixels, 1 is held back for the gap and a third of the rest becomes
    // each side margin. For width 40 and tileWidth 16: spare 8 becomes 7, the margin is 2, and the
    // gap is 4.
    spare = width - (tileWidth << 1);
    if (spare >= 3)
    {
      --spare;
      int margin = spare / 3;
      leftMargin = margin;
      gap = width - (tileWidth << 1) - (margin << 1);
    }
    else
    {
      leftMargin = 0;
      gap = width - (tileWidth << 1);
    }
    // The single held-back pixel is taken before the test, and the margin is computed up front but
    // used only when spare is at least 3. For height 40 and tileHeight 16: spare 7, margin 2, row
    // gap 4, so rows start at 2 and 22.
    spare = height - (tileHeight << 1) - 1;
    int verticalMargin = spare / 3;
    if (spare >= 3)
    {
      topMargin = verticalMargin;
      rowGap = height - (tileHeight << 1) - (verticalMargin << 1);
    }
    else
    {
      topMargin = 0;
      rowGap = height - (tileHeight << 1);
    }
    // Each second cell starts after the first tile plus the gap.
    column0 = leftMargin;
    column1 = column0 + tileWidth + gap;
    row0 = topMargin;
    row1 = row0 + tileHeight + rowGap;
    // Optional background fill of every pixel before the tiles are copied.
    if (clear)
    {
      int pixelCount = width * height;
      uint* fill = destination;
      for (int index = 0; index < pixelCount; ++index)
      {
        *fill = background;
        ++fill;
      }
    }
    uint* src0 = plane0;
    uint* src1 = plane1;
    uint* src2 = plane2;
    uint* src3 = plane3;
    // Lower cells share the upper cells' columns, so their skips are reused.
    int skip0 = width - (column0 + tileWidth);
    int skip1 = width - (column1 + tileWidth);
    int skip2 = skip0;
    int skip3 = skip1;
    // Top row holds planes 0 and 1; the lower row holds planes 2 and 3.
    uint* firstRow = destination + width * row0;
    uint* dst0 = firstRow + column0;
    uint* dst1 = firstRow + column1;
    uint* secondRow = destination + width * row1;
    uint* dst2 = secondRow + column0;
    uint* dst3 = secondRow + column1;
    // Copies one pixel row of all four tiles per outer pass, reading each packed plane in order.
    for (int y = 0; y < tileHeight; ++y)
    {
      for (int x = 0; x < tileWidth; ++x)
      {
        *dst0 = *src0;
        *dst1 = *src1;
        *dst2 = *src2;
        *dst3 = *src3;
        ++dst0;
        ++dst1;
        ++dst2;
        ++dst3;
        ++src0;
        ++src1;
        ++src2;
        ++src3;
      }
      // skip plus column equals width minus tileWidth, moving each cursor one bitmap row down
      // within its tile.
      dst0 += skip0 + column0;
      dst1 += skip1 + column1;
      dst2 += skip2 + column0;
      dst3 += skip3 + column1;
    }
  }
}
