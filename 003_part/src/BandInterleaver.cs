/*
 * Pointer routines over 32-bit pixel buffers stored row after row with no gap between rows, so a
 * width by height buffer holds width*height values, and callers must supply buffers at least that
 * large. ScaleWithBorder centers a source in a destination without resampling: it crops any axis
 * that is too big and either paints or skips the margins of any axis that is too small, and
 * FitImage chooses its mode. PadWithColor and FillRectangle use the same centering split to paint
 * the margins or the centered area. FillRegion and InvertRegion work on a clipped rectangle, and
 * FillFrame and InvertFrame build outlines from four such calls.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

internal sealed partial class BandInterleaver {
  /// <summary>
  /// Copies width*height pixels from source to destination in one linear pass; no row stride is
  /// involved, so both buffers are treated as flat runs of at least that many values.
  /// </summary>
  internal static unsafe void CopyPixels(uint* destination, uint* source, int width, int height) {
       int count = 0;
       uint* src = null;
       uint* dst = null;
       if ((IntPtr)destination == IntPtr.Zero) throw new InvalidArgumentException();
       if ((IntPtr)source == IntPtr.Zero) throw new InvalidArgumentException();
       if (width <= 0) throw new InvalidArgumentException();
       if (height <= 0) throw new InvalidArgumentException();
       count = width * height;
       src = source;
       dst = destination;
       for (int i = 0; i < count; i++) {
        *dst = *src;
        src++;
        dst++;
       }
  }

  /// <summary>
  /// Extracts the width by height block whose top-left pixel is at (left, top) in a source that is
  /// sourceWidth pixels wide, and writes it to destination as a tightly packed width by height
  /// buffer.
  /// </summary>
  internal static unsafe void CopyRegion(uint* destination, int width, int height, uint* source, int sourceWidth, int sourceHeight, int left, int top) {
       uint* src = null;
       uint* dst = null;
       int rowSkip = 0;
       if ((IntPtr)destination == IntPtr.Zero) throw new InvalidArgumentException();
       if ((IntPtr)source == IntPtr.Zero) throw new InvalidArgumentException();
       if (width <= 0) throw new InvalidArgumentException();
       if (height <= 0) throw new InvalidArgumentException();
       if (sourceWidth <= 0) throw new InvalidArgumentException();
       if (sourceHeight <= 0) throw new InvalidArgumentException();
       if (left < 0) throw new InvalidArgumentException();
       if (top < 0) throw new InvalidArgumentException();
       // The block must lie entirely inside the source; unlike FillRegion there is no clipping, so
       // any overhang throws instead.
       if ((left + width) > sourceWidth) throw new InvalidArgumentException();
       if ((top + height) > sourceHeight) throw new InvalidArgumentException();
       // Row-major offset of the block's first pixel: top full source rows plus left pixels.
       src = source + ((sourceWidth * top) + left);
       dst = destination;
       rowSkip = sourceWidth - (width + left);
       for (int y = 0; y < height; ++y) {
        for (int x = 0; x < width; ++x) {
         *dst = *src;
         src++;
         dst++;
        }
        // After a row, src sits just past the block's right edge, and adding left plus rowSkip,
        // which equals sourceWidth minus width, lands on the block's left edge one row down. For
        // sourceWidth 10, width 4 and left 3, src ends at column 7, rowSkip is 3, and 7 + 6 = 13
        // is column 3 of the next row.
        src = src + (left + rowSkip);
       }
  }

  /// <summary>
  /// Places the source centered in the destination without resampling: each axis is copied as is,
  /// cropped on both sides, or enlarged with margins, and fillBorder decides whether margins get
  /// borderColor or keep whatever destination already held. When an axis is split, the side before
  /// gets excess &gt;&gt; 1 and the side after gets the rest, so an odd excess puts the extra pixel
  /// after.
  /// </summary>
  internal static unsafe void ScaleWithBorder(int width, int height, uint* destination, uint* source, bool fillBorder, uint borderColor, int sourceWidth, int sourceHeight) {
       int destinationCount = 0;
       int sourceCount = 0;
       uint* src = null;
       uint* dst = null;
       int excess = 0;
       int before = 0;
       int after = 0;
       int topCount = 0;
       int bottomCount = 0;
       if ((IntPtr)destination == IntPtr.Zero) throw new InvalidArgumentException();
       if ((IntPtr)source == IntPtr.Zero) throw new InvalidArgumentException();
       if (width < 1) throw new InvalidArgumentException();
       if (height < 1) throw new InvalidArgumentException();
       if (sourceWidth < 1) throw new InvalidArgumentException();
       if (sourceHeight < 1) throw new InvalidArgumentException();
       destinationCount = width * height;
       sourceCount = sourceWidth * sourceHeight;
       src = source;
       dst = destination;
       // The destination is at least as large on both axes, so nothing is cropped and only margins
       // can appear.
       if ((width >= sourceWidth) && (height >= sourceHeight)) {
        if ((width == sourceWidth) && (height == sourceHeight)) {
         for (int i = 0; i < destinationCount; i++) {
          *dst = *src;
          src++;
          dst++;
         }
         return;
        }
        // Exactly one axis is larger here, because the all-equal case has already returned.
        if ((width == sourceWidth) || (height == sourceHeight)) {
         if (width == sourceWidth) {
          if (fillBorder) {
           // Vertical margins only: for height 7 and sourceHeight 4, the excess of 3 gives 1
           // border row above and 2 below, each turned into a pixel count by multiplying by width.
           // The rows match in width, so the source is copied as one contiguous run.
           excess = height - sourceHeight;
           before = excess >> 1;
           after = (excess - before) * width;
           before *= width;
           for (int i = 0; i < before; i++) {
            *dst = borderColor;
            dst++;
           }
           for (int i = 0; i < sourceCount; i++) {
            *dst = *src;
            src++;
            dst++;
           }
           for (int i = 0; i < after; i++) {
            *dst = borderColor;
            dst++;
           }
           return;
          }
          // Without a border the top margin is skipped rather than written, and the bottom margin
          // is never touched.
          dst += (width * ((height - sourceHeight) >> 1));
          for (int i = 0; i < sourceCount; i++) {
           *dst = *src;
           src++;
           dst++;
          }
          return;
         }
         // Horizontal margins only: each row is written as left border, one source row, then right
         // border.
         if (fillBorder) {
          excess = width - sourceWidth;
          before = excess >> 1;
          after = excess - before;
          for (int y = 0; y < height; y++) {
           for (int x = 0; x < before; x++) {
            *dst = borderColor;
            dst++;
           }
           for (int x = 0; x < sourceWidth; x++) {
            *dst = *src;
            src++;
            dst++;
           }
           for (int x = 0; x < after; x++) {
            *dst = borderColor;
            dst++;
           }
          }
          return;
         }
         // Same horizontal split, but the margins are skipped: the pointer starts after the left
         // margin, then jumps after + before, which is width minus sourceWidth, to the content
         // start of the next row.
         excess = width - sourceWidth;
         before = excess >> 1;
         after = excess - before;
         dst += before;
         for (int y = 0; y < height; y++) {
          for (int x = 0; x < sourceWidth; x++) {
           *dst = *src;
           src++;
           dst++;
          }
          dst += (after + before);
         }
         return;
        }
        // Both axes are larger, so the output is whole border rows above, source rows framed by
        // side borders, then whole border rows below.
        if (fillBorder) {
         excess = width - sourceWidth;
         before = excess >> 1;
         after = excess - before;
         excess = height - sourceHeight;
         topCount = excess >> 1;
         bottomCount = (excess - topCount) * width;
         topCount *= width;
         for (int i = 0; i < topCount; i++) {
          *dst = borderColor;
          dst++;
         }
         for (int y = 0; y < sourceHeight; y++) {
          for (int x = 0; x < before; x++) {
           *dst = borderColor;
           dst++;
          }
          for (int x = 0; x < sourceWidth; x++) {
           *dst = *src;
           src++;
           dst++;
          }
          for (int x = 0; x < after; x++) {
           *dst = borderColor;
           dst++;
          }
         }
         for (int i = 0; i < bottomCount; i++) {
          *dst = borderColor;
          dst++;
         }
         return;
        }
        excess = width - sourceWidth;
        before = excess >> 1;
        after = excess - before;
        // The start offset is the left margin plus the top margin rows, so the source lands in the
        // same centered spot as in the fillBorder case.
        dst += (before + (((height - sourceHeight) >> 1) * width));
        for (int y = 0; y < sourceHeight; y++) {
         for (int x = 0; x < sourceWidth; x++) {
          *dst = *src;
          src++;
          dst++;
         }
         dst += (after + before);
        }
        return;
       }
       // Both axes are smaller, so this is a centered crop done the same way whatever fillBorder
       // is. For sourceWidth 10 and width 6, 2 columns are dropped on each side, and the start
       // skips (sourceHeight - height) >> 1 rows.
       if ((width < sourceWidth) && (height < sourceHeight)) {
        excess = sourceWidth - width;
        before = excess >> 1;
        after = excess - before;
        src += (before + (((sourceHeight - height) >> 1) * sourceWidth));
        for (int y = 0; y < height; y++) {
         for (int x = 0; x < width; x++) {
          *dst = *src;
          src++;
          dst++;
         }
         // Skips the right crop of this row and the left crop of the next, sourceWidth minus width
         // pixels in total.
         src += (after + before);
        }
        return;
       }
       // Both-smaller has returned above, so a narrower destination here implies height >=
       // sourceHeight.
       if (width < sourceWidth) {
        // Crops horizontally and adds vertical margins; only sourceHeight rows are copied, each
        // cut to its centered width-pixel slice.
        if (height > sourceHeight) {
         if (fillBorder) {
          excess = sourceWidth - width;
          before = excess >> 1;
          after = excess - before;
          excess = height - sourceHeight;
          topCount = excess >> 1;
          bottomCount = (excess - topCount) * width;
          topCount *= width;
          // Starts src at the left crop, so each copied row is the centered slice of the source
          // row.
          src += before;
          for (int i = 0; i < topCount; i++) {
           *dst = borderColor;
           dst++;
          }
          for (int y = 0; y < sourceHeight; y++) {
           for (int x = 0; x < width; x++) {
            *dst = *src;
            src++;
            dst++;
           }
           src = src + (after + before);
          }
          for (int i = 0; i < bottomCount; i++) {
           *dst = borderColor;
           dst++;
          }
          return;
         }
         excess = sourceWidth - width;
         before = excess >> 1;
         after = excess - before;
         dst += (((height - sourceHeight) >> 1) * width);
         src += before;
         for (int y = 0; y < sourceHeight; y++) {
          for (int x = 0; x < width; x++) {
           *dst = *src;
           src++;
           dst++;
          }
          src += (after + before);
         }
         return;
        }
        // The heights are equal, so only the horizontal crop applies and every destination row is
        // written.
        excess = sourceWidth - width;
        before = excess >> 1;
        after = excess - before;
        src += before;
        for (int y = 0; y < height; y++) {
         for (int x = 0; x < width; x++) {
          *dst = *src;
          src++;
          dst++;
         }
         src += (after + before);
        }
        return;
       }
       // A wider destination that failed the both-larger test must have height < sourceHeight, so
       // this adds side margins and crops rows equally from top and bottom.
       if (width > sourceWidth) {
        if (fillBorder) {
         excess = width - sourceWidth;
         before = excess >> 1;
         after = excess - before;
         // Skips the top crop; only height source rows are read, so the bottom crop is never
         // reached.
         src += (((sourceHeight - height) >> 1) * sourceWidth);
         for (int y = 0; y < height; y++) {
          for (int x = 0; x < before; x++) {
           *dst = borderColor;
           dst++;
          }
          for (int x = 0; x < sourceWidth; x++) {
           *dst = *src;
           src++;
           dst++;
          }
          for (int x = 0; x < after; x++) {
           *dst = borderColor;
           dst++;
          }
         }
         return;
        }
        excess = width - sourceWidth;
        before = excess >> 1;
        after = excess - before;
        dst += before;
        src += (((sourceHeight - height) >> 1) * sourceWidth);
        for (int y = 0; y < height; y++) {
         for (int x = 0; x < sourceWidth; x++) {
          *dst = *src;
          src++;
          dst++;
         }
         dst += (after + before);
        }
        return;
       }
       // Remaining case: widths are equal and the destination is shorter, so the centered band is
       // one contiguous run of destinationCount pixels starting (sourceHeight - height) >> 1 rows
       // in.
       src += (((sourceHeight - height) >> 1) * sourceWidth);
       for (int i = 0; i < destinationCount; i++) {
        *dst = *src;
        src++;
        dst++;
       }
  }

  /// <summary>
  /// Decides how to show source in a width by height destination relative to an areaWidth by
  /// areaHeight area. With a source, border painting is turned on only when the source is smaller
  /// than the area on some axis; otherwise ScaleWithBorder centers it and leaves margin pixels as
  /// they were. Without a source, the centered area is painted with color.
  /// </summary>
  internal static unsafe void FitImage(int width, int height, uint* destination, uint* source, uint color, int sourceWidth, int sourceHeight, int areaWidth, int areaHeight) {
       if (areaWidth < 0) throw new InvalidArgumentException();
       if (areaHeight < 0) throw new InvalidArgumentException();
       // Area width and height must be both zero or both positive; a 0 by 0 area is allowed and
       // makes the null-source path write nothing.
       if (((areaHeight == 0) && (areaWidth != 0)) || ((areaHeight != 0) && (areaWidth == 0))) throw new InvalidArgumentException();
       if (areaWidth > width) throw new InvalidArgumentException();
       if (areaHeight > height) throw new InvalidArgumentException();
       if ((IntPtr)source != IntPtr.Zero) {
        // For example, with area 100 by 80 and source 120 by 60, the source is shorter than the
        // area, so its top and bottom margins are painted with color.
        if ((sourceWidth < areaWidth) || (sourceHeight < areaHeight)) {
         ScaleWithBorder(width, height, destination, source, true, color, sourceWidth, sourceHeight);
         return;
        }

        ScaleWithBorder(width, height, destination, source, false, color, sourceWidth, sourceHeight);
        return;
       }
       // fillAll is false, so only the centered area is painted, which is the whole buffer only
       // when the area matches it.
       FillRectangle(width, height, destination, areaWidth, areaHeight, false, color);
       return;
  }

  /// <summary>
  /// Paints the margins around a centered contentWidth by contentHeight block with color and leaves
  /// the block itself untouched; content larger than the buffer is clamped to it. The margin split
  /// matches ScaleWithBorder, so passing the source size here paints exactly the margins that
  /// ScaleWithBorder skips when fillBorder is false.
  /// </summary>
  internal static unsafe void PadWithColor(int width, int height, uint* pixels, int contentWidth, int contentHeight, uint color, ref bool changed) {
       int total = 0;
       uint* dst = null;
       int topRows = 0;
       int bottomRows = 0;
       int leftPad = 0;
       int rightPad = 0;
       int usedWidth = 0;
       int usedHeight = 0;
       int count = 0;
       if ((IntPtr)pixels == IntPtr.Zero) throw new InvalidArgumentException();
       if (width < 1) throw new InvalidArgumentException();
       if (height < 1) throw new InvalidArgumentException();
       if (contentWidth < 0) throw new InvalidArgumentException();
       if (contentHeight < 0) throw new InvalidArgumentException();
       // Content size must be both zero or both positive, as in FillRectangle and FillRegion.
       if ((contentHeight == 0) && (contentWidth != 0)) throw new InvalidArgumentException();
       if ((contentWidth == 0) && (contentHeight != 0)) throw new InvalidArgumentException();
       changed = false;
       dst = pixels;
       // With no content everything is margin, so the whole buffer is painted.
       if (contentWidth == 0) {
        total = width * height;
        for (int i = 0; i < total; i++) {
         *dst = color;
         dst++;
        }
        changed = true;
        return;
       }
       if (contentWidth > width) usedWidth = width;
       else usedWidth = contentWidth;
       if (contentHeight > height) usedHeight = height;
       else usedHeight = contentHeight;
       // The content covers the buffer, so nothing is painted and changed stays false.
       if ((width == usedWidth) && (height == usedHeight)) return;
       if ((width == usedWidth) ||
           (height == usedHeight)) {
        if (width == usedWidth) {
         // Full-width content leaves only top and bottom bands: for height 9 and usedHeight 4, 2
         // rows go above and 3 below.
         topRows = (height - usedHeight) >> 1;
         bottomRows = (height - usedHeight) - topRows;
         if (topRows > 0) {
          count = width * topRows;
          for (int i = 0; i < count; i++) {
           *dst = color;
           dst++;
          }
         }
         // Steps over the content rows without writing them.
         dst = dst + (width * usedHeight);
         count = width * bottomRows;
         for (int i = 0; i < count; i++) {
          *dst = color;
          dst++;
         }
         changed = true;
         return;
        }
        // Full-height content leaves left and right bands on every row; width 10 with usedWidth 7
        // gives leftPad 1 and rightPad 2.
        count = width - usedWidth;
        leftPad = count >> 1;
        rightPad = count - leftPad;
        // leftPad is 0 only when the margin is a single column, which then goes entirely to the
        // right.
        if (leftPad == 0) {
         for (int y = 0; y < height; y++) {
          // Each row starts with content here, so the loop skips usedWidth and paints the right
          // margin, which ends exactly at the next row's start.
          dst = dst + usedWidth;
          for (int x = 0; x < rightPad; x++) {
           *dst = color;
           dst++;
          }
         }
         changed = true;
         return;
        }
        for (int y = 0; y < height; y++) {
         for (int x = 0; x < leftPad; x++) {
          *dst = color;
          dst++;
         }
         dst += usedWidth;
         for (int x = 0; x < rightPad; x++) {
          *dst = color;
          dst++;
         }
        }
        changed = true;
        return;
       }
       // Both axes have margins: a top band, side bands on the content rows only, then a bottom
       // band.
       topRows = (height - usedHeight) >> 1;
       bottomRows = (height - usedHeight) - topRows;
       if (topRows > 0) {
        count = width * topRows;
        for (int i = 0; i < count; ++i) {
         *dst = color;
         dst++;
        }
       }
       count = width - usedWidth;
       leftPad = count >> 1;
       rightPad = count - leftPad;
       if (leftPad == 0) {
        for (int y = 0; y < usedHeight; y++) {
         dst = dst + usedWidth;
         for (int x = 0; x < rightPad; x++) {
          *dst = color;
          dst++;
         }
        }
       } else {
        for (int y = 0; y < usedHeight; y++) {
         for (int x = 0; x < leftPad; x++) {
          *dst = color;
          dst++;
         }
         dst += usedWidth;
         for (int x = 0; x < rightPad; x++) {
          *dst = color;
          dst++;
         }
        }
       }
       // dst now sits at the first row below the content, so the bottom band is one contiguous
       // run.
       count = width * bottomRows;
       for (int i = 0; i < count; i++) {
        *dst = color;
        dst++;
       }
       changed = true;
  }

  /// <summary>
  /// Paints a centered rectWidth by rectHeight rectangle with color, clamped to the buffer, and
  /// leaves pixels outside it alone. fillAll, or a rectangle at least as large as the buffer,
  /// paints the whole buffer, and a 0 by 0 rectangle paints nothing.
  /// </summary>
  internal static unsafe void FillRectangle(int width, int height, uint* pixels, int rectWidth, int rectHeight, bool fillAll, uint color) {
       int total = 0;
       uint* dst = null;
       int extent = 0;
       int leftPad = 0;
       int rightPad = 0;
       int usedWidth = 0;
       int usedHeight = 0;
       if ((IntPtr)pixels == IntPtr.Zero) throw new InvalidArgumentException();
       if (width < 1) throw new InvalidArgumentException();
       if (height < 1) throw new InvalidArgumentException();
       if (rectWidth < 0) throw new InvalidArgumentException();
       if (rectHeight < 0) throw new InvalidArgumentException();
       if ((rectHeight == 0) && (rectWidth != 0)) throw new InvalidArgumentException();
       if ((rectWidth == 0) && (rectHeight != 0)) throw new InvalidArgumentException();
       // A zero width returns before any write; the checks above ensure the height is then zero as
       // well.
       if (rectWidth == 0) return;
       dst = pixels;
       if (rectWidth > width) usedWidth = width;
       else usedWidth = rectWidth;
       if (rectHeight > height) usedHeight = height;
       else usedHeight = rectHeight;
       if ((fillAll) ||
           ((width == usedWidth) && (height == usedHeight))) {
        total = width * height;
        for (int i = 0; i < total; ++i) {
         *dst = color;
         dst++;
        }
        return;
       }
       if ((width == usedWidth) ||
           (height == usedHeight)) {
        if (width == usedWidth) {
         // A full-width rectangle skips the top margin rows and paints usedHeight rows as one run.
         dst += (width * ((height - usedHeight) >> 1));
         extent = usedWidth * usedHeight;
         for (int i = 0; i < extent; ++i) {
          *dst = color;
          dst++;
         }
         return;
        }
        // A full-height rectangle paints usedWidth pixels per row starting leftPad in, then jumps
        // the width - usedWidth margin pixels to the next row's start.
        extent = width - usedWidth;
        leftPad = extent >> 1;
        rightPad = extent - leftPad;
        dst += leftPad;
        for (int y = 0; y < height; ++y) {
         for (int x = 0; x < usedWidth; ++x) {
          *dst = color;
          dst++;
         }
         dst += (rightPad + leftPad);
        }
        return;
       }
       extent = width - usedWidth;
       leftPad = extent >> 1;
       rightPad = extent - leftPad;
       // General case: offset by the left margin plus the top margin rows. This is the same split
       // as ScaleWithBorder and PadWithColor, so it paints exactly the area PadWithColor leaves.
       dst += (leftPad + (width * ((height - usedHeight) >> 1)));
       for (int y = 0; y < usedHeight; ++y) {
        for (int x = 0; x < usedWidth; ++x) {
         *dst = color;
         dst++;
        }
       dst = dst + (rightPad + leftPad);
       }
  }

  /// <summary>
  /// Paints the regionWidth by regionHeight rectangle whose top-left corner is (left, top), clipped
  /// to the buffer; left and top may be negative or past the edge. filled becomes true once pixels
  /// are written and stays false when the rectangle is empty or lies wholly outside.
  /// </summary>
  internal static unsafe void FillRegion(int width, int height, uint* pixels, int left, int top, int regionWidth, int regionHeight, bool fillAll, uint color, ref bool filled) {
       int total = 0;
       uint* dst = null;
       int extent = 0;
       int leftSkip = 0;
       int rightSkip = 0;
       int clippedWidth = 0;
       int clippedHeight = 0;
       int startX = 0;
       int startY = 0;
       if ((IntPtr)pixels == IntPtr.Zero) throw new InvalidArgumentException();
       if (width < 1) throw new InvalidArgumentException();
       if (height < 1) throw new InvalidArgumentException();
       if (regionWidth < 0) throw new InvalidArgumentException();
       if (regionHeight < 0) throw new InvalidArgumentException();
       if ((regionHeight == 0) && (regionWidth != 0)) throw new InvalidArgumentException();
       if ((regionWidth == 0) && (regionHeight != 0)) throw new InvalidArgumentException();
       filled = false;
       if (regionWidth == 0) return;
       // A start at or past the right or bottom edge leaves nothing visible.
       if ((left >= width) || (top >= height)) return;
       // Clips on the left: for left -2 and regionWidth 5 the visible part is columns 0 to 2, so
       // clippedWidth is 3, further capped at width for very wide regions. A region ending at or
       // before column 0 is invisible.
       if (left < 0) {
        if ((left + regionWidth) <= 0) return;
        startX = 0;
        clippedWidth = left + regionWidth;
        if (clippedWidth > width) clippedWidth = width;
       }
       else if ((left + regionWidth) >= width) {
        // Overhang on the right: for width 10, left 7 and regionWidth 5, the visible part is
        // columns 7 to 9, so clippedWidth is 3.
        startX = left;
        clippedWidth = width - left;
       } else {
        startX = left;
        clippedWidth = regionWidth;
       }
       // Clips rows the same way, with top and height in place of left and width.
       if (top < 0) {
        if ((top + regionHeight) <= 0) return;
        startY = 0;
        clippedHeight = top + regionHeight;
        if (clippedHeight > height) clippedHeight = height;
       }
       else if ((top + regionHeight) >= height) {
        startY = top;
        clippedHeight = height - top;
       } else {
        startY = top;
        clippedHeight = regionHeight;
       }
       dst = pixels;
       // A clipped rectangle that covers the whole buffer is painted as one run, the same as
       // fillAll.
       if ((fillAll) || ((width == clippedWidth) && (height == clippedHeight))) {
        total = width * height;
        for (int i = 0; i < total; i++) {
         *dst = color;
         dst++;
        }
        filled = true;
        return;
       }
       if ((width == clippedWidth) || (height == clippedHeight)) {
        if (width == clippedWidth) {
         // With a full-width clip, rows startY onward form one contiguous run of clippedHeight
         // rows.
         dst += (width * startY);
         extent = clippedWidth * clippedHeight;
         for (int i = 0; i < extent; i++) {
          *dst = color;
          dst++;
         }
         filled = true;
         return;
        }
        extent = width - clippedWidth;
        leftSkip = startX;
        // rightSkip plus leftSkip is width - clippedWidth, the stride from the end of one painted
        // span to the start of the next.
        rightSkip = extent - leftSkip;
        dst += leftSkip;
        // clippedHeight equals height here, so every row is painted.
        for (int y = 0; y < height; y++) {
         for (int x = 0; x < clippedWidth; x++) {
          *dst = color;
          dst++;
         }
         filled = true;
         dst += (rightSkip + leftSkip);
        }
        return;
       }
       extent = width - clippedWidth;
       leftSkip = startX;
       rightSkip = extent - leftSkip;
       dst += (leftSkip + (width * startY));
       for (int y = 0; y < clippedHeight; y++) {
        for (int x = 0; x < clippedWidth; x++) {
         *dst = color;
         dst++;
        }
       dst += (rightSkip + leftSkip);
       }
       filled = true;
  }

  /// <summary>
  /// Inverts colors inside the same clipped rectangle as FillRegion, with the same fast paths.
  /// Applying it twice to the same rectangle restores the original pixels, and inverted reports
  /// whether any pixel was inverted.
  /// </summary>
  internal static unsafe void InvertRegion(int width, int height, uint* pixels, int left, int top, int regionWidth, int regionHeight, bool invertAll, ref bool inverted) {
       int total = 0;
       uint* dst = null;
       int extent = 0;
       int leftSkip = 0;
       int rightSkip = 0;
       int clippedWidth = 0;
       int clippedHeight = 0;
       int startX = 0;
       int startY = 0;
       uint pixel = 0;
       byte* channels = null;
       if ((IntPtr)pixels == IntPtr.Zero) throw new InvalidArgumentException();
       if (width < 1) throw new InvalidArgumentException();
       if (height < 1) throw new InvalidArgumentException();
       if (regionWidth < 0) throw new InvalidArgumentException();
       if (regionHeight < 0) throw new InvalidArgumentException();
       if ((regionHeight == 0) && (regionWidth != 0)) throw new InvalidArgumentException();
       if ((regionWidth == 0) && (regionHeight != 0)) throw new InvalidArgumentException();
       inverted = false;
       if (regionWidth == 0) return;
       if ((left >= width) || (top >= height)) return;
       if (left < 0) {
        if ((left + regionWidth) <= 0) return;
        startX = 0;
        clippedWidth = left + regionWidth;
        if (clippedWidth > width) clippedWidth = width;
       }
       else if ((left + regionWidth) >= width) {
        startX = left;
        clippedWidth = width - left;
       } else {
        startX = left;
        clippedWidth = regionWidth;
       }
       if (top < 0) {
        if ((top + regionHeight) <= 0) return;
        startY = 0;
        clippedHeight = top + regionHeight;
        if (clippedHeight > height) clippedHeight = height;
       }
       else if ((top + regionHeight) >= height) {
        startY = top;
        clippedHeight = height - top;
       } else {
        startY = top;
        clippedHeight = regionHeight;
       }
       dst = pixels;
       // channels views the local pixel copy as bytes. Each loop loads a pixel, rewrites its first
       // three bytes in memory as 255 minus their value, keeps the fourth byte, and stores the
       // pixel back; on a little-endian machine those three bytes are the low 24 bits.
       channels = (byte*)&pixel;
       if ((invertAll) ||
           ((width == clippedWidth) && (height == clippedHeight))) {
        total = width * height;
        for (int i = 0; i < total; ++i) {
         pixel = *dst;
         *channels = (byte)(0xff - *channels);
         *(channels + 0x1) = (byte)(0xff - *(channels + 0x1));
         *(channels + 0x2) = (byte)(0xff - *(channels + 0x2));
         *dst = pixel;
         dst++;
        }
        inverted = true;
        return;
       }
       if ((width == clippedWidth) ||
           (height == clippedHeight)) {
        if (width == clippedWidth) {
         dst += (width * startY);
         extent = clippedWidth * clippedHeight;
         for (int i = 0; i < extent; ++i) {
          pixel = *dst;
          *channels = (byte)(0xff - *channels);
          *(channels + 0x1) = (byte)(0xff - *(channels + 0x1));
          *(channels + 0x2) = (byte)(0xff - *(channels + 0x2));
          *dst = pixel;
          dst++;
         }
         inverted = true;
         return;
        }
        extent = width - clippedWidth;
        leftSkip = startX;
        rightSkip = extent - leftSkip;
        dst += leftSkip;
        // clippedHeight equals height here, so the loop visits every row; height is at least 1, so
        // running the body before the test is harmless.
        int row = 0;
        do {
         for (int x = 0; x < clippedWidth; ++x) {
          pixel = *dst;
          *channels = (byte)(0xff - *channels);
          *(channels + 0x1) = (byte)(0xff - *(channels + 0x1));
          *(channels + 0x2) = (byte)(0xff - *(channels + 0x2));
          *dst = pixel;
          dst++;
         }
         dst += (rightSkip + leftSkip);
         ++row;
        } while (row < height);
        inverted = true;
        return;
       }
       extent = width - clippedWidth;
       leftSkip = startX;
       rightSkip = extent - leftSkip;
       dst += (leftSkip + (width * startY));
       // General case: starts at the clipped corner and inverts clippedWidth pixels on each of
       // clippedHeight rows.
       int y = 0;
       while (y < clippedHeight) {
        for (int x = 0; x < clippedWidth; ++x) {
         pixel = *dst;
         *channels = (byte)(0xff - *channels);
         *(channels + 0x1) = (byte)(0xff - *(channels + 0x1));
         *(channels + 0x2) = (byte)(0xff - *(channels + 0x2));
         *dst = pixel;
         dst++;
        }
       dst += (rightSkip + leftSkip);
        ++y;
       }
       inverted = true;
  }

  /// <summary>
  /// Paints a rectangular outline of the given thickness through FillRegion, so each edge is
  /// clipped to the buffer on its own. filled is true if any edge call painted; FillRegion resets
  /// its flag on each call, so edgeFilled holds only the latest result.
  /// </summary>
  internal static unsafe void FillFrame(int width, int height, uint* pixels, int left, int top, int frameWidth, int frameHeight, uint color, int thickness, ref bool filled) {
       bool edgeFilled = false;
       if (thickness < 0) throw new InvalidArgumentException();
       // Each side of the frame must be at least thickness long; a zero thickness then returns
       // without painting.
       if ((frameWidth < thickness) || (frameHeight < thickness)) throw new InvalidArgumentException();
       filled = false;
       if (thickness == 0) return;
       // When the two edges on an axis would meet or overlap there is no hole: for a 10 by 4 frame
       // of thickness 2, 4 <= 4, so the whole rectangle is painted in one call.
       if ((frameWidth <= (thickness << 1)) || (frameHeight <= (thickness << 1))) {
        FillRegion(width, height, pixels, left, top, frameWidth, frameHeight, false, color, ref edgeFilled);
        filled = edgeFilled ? true : filled;
        return;
       }
       // Otherwise the top, left, right and bottom edges are painted. The side edges span the full
       // height, so corners are painted twice, which is harmless for a solid color. For a 10 by 6
       // frame of thickness 2, the right edge starts at left + 8 and the bottom edge at top + 4.
       FillRegion(width, height, pixels, left, top, frameWidth, thickness, false, color, ref edgeFilled);
       filled = edgeFilled ? true : filled;
       FillRegion(width, height, pixels, left, top, thickness, frameHeight, false, color, ref edgeFilled);
       filled = edgeFilled ? true : filled;
       FillRegion(width, height, pixels, left + frameWidth - thickness, top, thickness, frameHeight, false, color, ref edgeFilled);
       filled = edgeFilled ? true : filled;
       FillRegion(width, height, pixels, left, top + frameHeight - thickness, frameWidth, thickness, false, color, ref edgeFilled);
       filled = edgeFilled ? true : filled;
  }

  /// <summary>
  /// Inverts the outline of a frame using the same thin-frame rule as FillFrame. Unlike FillFrame,
  /// the left and right edges span only the rows between the top and bottom edges, so no corner is
  /// inverted twice.
  /// </summary>
  internal static unsafe void InvertFrame(int width, int height, uint* pixels, int left, int top, int frameWidth, int frameHeight, int thickness, ref bool inverted) {
       bool edgeInverted = false;
       // Unlike FillFrame, this only requires a non-empty frame; thickness is not bounded by the
       // frame size, and a large thickness falls into the solid case below.
       if (thickness < 0) throw new InvalidArgumentException();
       if (frameWidth <= 0) throw new InvalidArgumentException();
       if (frameHeight <= 0) throw new InvalidArgumentException();
       inverted = false;
       if (thickness == 0) return;
       // A frame with no hole is inverted as one rectangle in a single call.
       if ((frameWidth <= (thickness << 1)) || (frameHeight <= (thickness << 1))) {
        InvertRegion(width, height, pixels, left, top, frameWidth, frameHeight, false, ref edgeInverted);
        inverted = edgeInverted ? true : inverted;
        return;
       }
       InvertRegion(width, height, pixels, left, top, frameWidth, thickness, false, ref edgeInverted);
       inverted = edgeInverted ? true : inverted;
       // For a 10 by 6 frame of thickness 2, each side edge is 6 - 4 = 2 rows tall, covering rows
       // top + 2 and top + 3.
       InvertRegion(width, height, pixels, left, top + thickness, thickness, frameHeight - (thickness << 1), false, ref edgeInverted);
       inverted = edgeInverted ? true : inverted;
       InvertRegion(width, height, pixels, left + frameWidth - thickness, top + thickness, thickness, frameHeight - (thickness << 1), false, ref edgeInverted);
       inverted = edgeInverted ? true : inverted;
       InvertRegion(width, height, pixels, left, top + frameHeight - thickness, frameWidth, thickness, false, ref edgeInverted);
       inverted = edgeInverted ? true : inverted;
  }
}
