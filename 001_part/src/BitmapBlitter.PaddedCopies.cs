using System;

internal sealed partial class BitmapBlitter
{
   /// <summary>
   /// Builds the whole vertical layout in pDestination: pixelLengthBeforeSource rows, the source,
   /// pixelLengthAfterSource rows, the surround area, then pixelLengthAfterSurroundArea rows, with
   /// both images centered horizontally. When isFrom0x0OfTarget is true every destination pixel is
   /// written in order, padding getting pixelColorComponentInSurroundArea; when false only the two
   /// images are copied and padding pixels keep whatever they already held. pSource is read as
   /// sourceWidth * sourceHeight packed pixels and pSurroundArea as totalWidthOfSurroundArea *
   /// totalHeightOfSurroundArea.
   /// </summary>
   internal unsafe static void CopyPaddedTile(uint* pDestination, Int32 destWidth, Int32 destHeight, uint* pSource, Int32 sourceWidth, Int32 sourceHeight, uint* pSurroundArea, Int32 totalWidthOfSurroundArea, Int32 totalHeightOfSurroundArea, uint pixelColorComponentInSurroundArea, Int32 pixelLengthBeforeSource, Int32 pixelLengthAfterSource, Int32 pixelLengthAfterSurroundArea, Boolean isFrom0x0OfTarget)
   {
      // pixelLength2 is reused for each full-row padding band, while pixelLength3 and pixelLength4
      // are recomputed as the left and right margins of whichever image is being placed.
      Int32 pixelLength = 0;
      Int32 pixelLength2 = 0;
      Int32 pixelLength3 = 0;
      Int32 pixelLength4 = 0;
      Int32 pixelLength5 = 0;
      // ptrHead walks the source, ptrHead2 the surround area and ptrHead3 the destination; each
      // advances one pixel per write, so every band begins exactly where the previous one ended.
      uint* ptrHead = null;
      uint* ptrHead2 = null;
      uint* ptrHead3 = null;

      // Every rejection below, size mismatches included, throws the same NullArgumentFault, so a
      // caller cannot tell a null pointer from a bad dimension by the exception type.
      if (pDestination == null)
      {
         throw new NullArgumentFault();
      }
      if (pSurroundArea == null)
      {
         throw new NullArgumentFault();
      }
      if (pSource == null)
      {
         throw new NullArgumentFault();
      }
      if (destWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (totalWidthOfSurroundArea <= 0)
      {
         throw new NullArgumentFault();
      }

      if (totalHeightOfSurroundArea <= 0)
      {
         throw new NullArgumentFault();
      }

      // Both images must fit within the destination width; narrower images get centered, and wider
      // ones are rejected here rather than clipped.
      if (destWidth < sourceWidth)
      {
         throw new NullArgumentFault();
      }

      if (destWidth < totalWidthOfSurroundArea)
      {
         throw new NullArgumentFault();
      }

      // The height must equal the two image heights plus the three padding bands exactly: source
      // 4, surround 2, before 3, after 1 and trailing 3 require destHeight 13. Only the sum is
      // compared here; the fill loops below skip any band whose count is not positive.
      if (destHeight != sourceHeight + totalHeightOfSurroundArea + (pixelLengthBeforeSource + pixelLengthAfterSource + pixelLengthAfterSurroundArea)) {
         throw new NullArgumentFault();
      }

      ptrHead = pSource;
      ptrHead2 = pSurroundArea;
      ptrHead3 = pDestination;
      // Full-write path: ptrHead3 moves from the first destination pixel to the last, writing
      // padding and image pixels strictly in layout order.
      if (isFrom0x0OfTarget)
      {
         if (pixelLengthBeforeSource > 0)
         {
            // A band of padding rows is one contiguous run of count * destWidth pixels, because
            // rows are packed with no stride.
            pixelLength2 = pixelLengthBeforeSource * destWidth;
            for (Int32 l = 0; l < pixelLength2; l++)
            {
               *ptrHead3 = pixelColorComponentInSurroundArea;
               ptrHead3++;
            }
         }
         // When the source spans the full width there are no side margins, so all of its pixels go
         // across as a single run of sourceWidth * sourceHeight.
         if (destWidth == sourceWidth)
         {
            pixelLength = sourceWidth * sourceHeight;
            for (Int32 k = 0; k < pixelLength; k++)
            {
               *ptrHead3 = *ptrHead;
               ptrHead++;
               ptrHead3++;
            }
         }
         else
         {
            // Shift binds looser than subtraction, so this is (destWidth - sourceWidth) / 2
            // rounded down, and the right margin takes the remainder: for destWidth 10 and
            // sourceWidth 7 the left margin is 1 and the right margin 2, so an odd leftover column
            // goes to the right.
            pixelLength3 = destWidth - sourceWidth >> 1;
            pixelLength4 = destWidth - sourceWidth - pixelLength3;
            // Left margin, one source row and right margin add up to exactly destWidth pixels, so
            // each iteration leaves ptrHead3 on the first pixel of the next row.
            for (Int32 j = 0; j < sourceHeight; j++)
            {
               for (Int32 i = 0; i < pixelLength3; i++)
               {
                  *ptrHead3 = pixelColorComponentInSurroundArea;
                  ptrHead3++;
               }

               for (Int32 c = 0; c < sourceWidth; c++)
               {
                  *ptrHead3 = *ptrHead;
                  ptrHead++;
                  ptrHead3++;
               }

               for (Int32 b = 0; b < pixelLength4; b++)
               {
                  *ptrHead3 = pixelColorComponentInSurroundArea;
                  ptrHead3++;
               }
            }
         }

         // Gap rows separating the source from the surround area.
         if (pixelLengthAfterSource > 0)
         {
            pixelLength2 = pixelLengthAfterSource * destWidth;
            for (Int32 num = 0; num < pixelLength2; num++)
            {
               *ptrHead3 = pixelColorComponentInSurroundArea;
               ptrHead3++;
            }
         }

         // The surround area is placed like the source, with margins recomputed from
         // totalWidthOfSurroundArea instead of sourceWidth.
         if (destWidth == totalWidthOfSurroundArea)
         {
            pixelLength5 = totalWidthOfSurroundArea * totalHeightOfSurroundArea;
            for (Int32 m = 0; m < pixelLength5; m++)
            {
               *ptrHead3 = *ptrHead2;
               ptrHead2++;
               ptrHead3++;
            }
         }
         else
         {
            pixelLength3 = destWidth - totalWidthOfSurroundArea >> 1;
            pixelLength4 = destWidth - totalWidthOfSurroundArea - pixelLength3;
            for (Int32 n = 0; n < totalHeightOfSurroundArea; n++)
            {
               for (Int32 num2 = 0; num2 < pixelLength3; num2++)
               {
                  *ptrHead3 = pixelColorComponentInSurroundArea;
                  ptrHead3++;
               }

               for (Int32 num3 = 0; num3 < totalWidthOfSurroundArea; num3++)
               {
                  *ptrHead3 = *ptrHead2;
                  ptrHead2++;
                  ptrHead3++;
               }

               for (Int32 num4 = 0; num4 < pixelLength4; num4++)
               {
                  *ptrHead3 = pixelColorComponentInSurroundArea;
                  ptrHead3++;
               }
            }
         }

         // Trailing rows; once written, ptrHead3 has advanced destWidth * destHeight pixels in
         // total.
         if (pixelLengthAfterSurroundArea > 0)
         {
            pixelLength2 = pixelLengthAfterSurroundArea * destWidth;
            for (Int32 num5 = 0; num5 < pixelLength2; num5++)
            {
               *ptrHead3 = pixelColorComponentInSurroundArea;
               ptrHead3++;
            }
         }

         return;
      }

      // Copy-only path: padding pixels are left untouched, so the pointer jumps over the leading
      // band instead of filling it.
      ptrHead3 += pixelLengthBeforeSource * destWidth;

      if (destWidth == sourceWidth)
      {
         pixelLength = sourceWidth * sourceHeight;
         for (Int32 num6 = 0; num6 < pixelLength; num6++)
         {
            *ptrHead3 = *ptrHead;
            ptrHead++;
            ptrHead3++;
         }
      }
      else
      {
         pixelLength3 = destWidth - sourceWidth >> 1;
         pixelLength4 = destWidth - sourceWidth - pixelLength3;
         // Start at the first row's left margin; after each copied row, skipping the right margin
         // plus the next row's left margin, destWidth - sourceWidth pixels in total, lands on the
         // next row's first source position.
         ptrHead3 += pixelLength3;
         for (Int32 num7 = 0; num7 < sourceHeight; num7++)
         {
            for (Int32 num8 = 0; num8 < sourceWidth; num8++)
            {
               *ptrHead3 = *ptrHead;
               ptrHead++;
               ptrHead3++;
            }
            ptrHead3 += pixelLength4 + pixelLength3;
         }
         // The last row's skip overshoots into the row below the source by the left margin, so
         // that amount is taken back to leave ptrHead3 at a row start before the gap band is
         // skipped.
         ptrHead3 -= pixelLength3;
      }

      // Skip the gap rows to reach the first row of the surround area.
      ptrHead3 += pixelLengthAfterSource * destWidth;
      if (destWidth == totalWidthOfSurroundArea)
      {
         pixelLength5 = totalWidthOfSurroundArea * totalHeightOfSurroundArea;
         for (Int32 num9 = 0; num9 < pixelLength5; num9++)
         {
            *ptrHead3 = *ptrHead2;
            ptrHead2++;
            ptrHead3++;
         }
      }
      else
      {
         pixelLength3 = destWidth - totalWidthOfSurroundArea >> 1;
         pixelLength4 = destWidth - totalWidthOfSurroundArea - pixelLength3;
         // Same margin stepping as for the source; no correction is needed afterwards because
         // nothing is written after the surround area.
         ptrHead3 += pixelLength3;
         for (Int32 num10 = 0; num10 < totalHeightOfSurroundArea; num10++)
         {
            for (Int32 num11 = 0; num11 < totalWidthOfSurroundArea; num11++)
            {
               *ptrHead3 = *ptrHead2;
               ptrHead2++;
               ptrHead3++;
            }
            ptrHead3 += pixelLength4 + pixelLength3;
         }
      }
   }

   /// <summary>
   /// Paints only the padding of the horizontal layout, whose widths must sum to destWidth: leading
   /// columns, first area, gap columns, second area, trailing columns. Each area is centered
   /// vertically in destHeight, with any odd row going below it. Pixels inside the areas are
   /// stepped over and left unchanged, so the areas can be copied in before or after this call.
   /// </summary>
   internal unsafe static void FillCenteredPadding(uint* pDestination, Int32 destWidth, Int32 destHeight, Int32 firstAreaWidth, Int32 firstAreaHeight, Int32 secondAreaWidth, Int32 secondAreaHeight, uint pixelColorComponentOfSurroundArea, Int32 pixelLengthBeforeFirstArea, Int32 pixelLengthBetweenAreas, Int32 pixelLengthAfterSecondArea)
   {
      // pixelLength and num become the padding rows above and below the first area, pixelLength2
      // and pixelLength3 those above and below the second; extend2 and extend3 count the rows
      // above and below the shorter area that only the taller area occupies.
      Int32 pixelLength = 0;
      Int32 extend = 0;
      Int32 extend2 = 0;
      Int32 extend3 = 0;
      Int32 num = 0;
      Int32 pixelLength2 = 0;
      Int32 pixelLength3 = 0;
      uint* ptrHead = null;

      if (pDestination == null)
      {
         throw new NullArgumentFault();
      }
      
      if (destWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (firstAreaWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (firstAreaHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (secondAreaWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (secondAreaHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight < firstAreaHeight)
      {
         throw new NullArgumentFault();
      }

      if (destHeight < secondAreaHeight)
      {
         throw new NullArgumentFault();
      }

      // Column counts must add up to the width exactly, while heights only need to fit, since
      // vertical placement comes from centering.
      if (destWidth != firstAreaWidth + secondAreaWidth + (pixelLengthBeforeFirstArea + pixelLengthBetweenAreas + pixelLengthAfterSecondArea))
      {
         throw new NullArgumentFault();
      }

      ptrHead = pDestination;
      // Equal heights: both areas occupy the same rows, so every area row is padding, skipped
      // first area, padding, skipped second area, padding.
      if (firstAreaHeight == secondAreaHeight)
      {
         // Rows above the areas are (destHeight - firstAreaHeight) / 2 rounded down and the rest
         // go below; for destHeight 9 and area height 4 that is 2 above and 3 below.
         pixelLength = destHeight - firstAreaHeight >> 1;
         num = destHeight - firstAreaHeight - pixelLength;
         if (pixelLength > 0)
         {
            extend = pixelLength * destWidth;
            for (Int32 l = 0; l < extend; l++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         for (Int32 k = 0; k < firstAreaHeight; k++)
         {
            for (int j = 0; j < pixelLengthBeforeFirstArea; j++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            // Step over the first area's pixels without writing them.
            ptrHead += firstAreaWidth;
            for (int i = 0; i < pixelLengthBetweenAreas; i++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += secondAreaWidth;
            for (int c = 0; c < pixelLengthAfterSecondArea; c++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         if (num > 0)
         {
            extend = num * destWidth;
            for (Int32 b = 0; b < extend; b++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         return;
      }

      // First area taller: rows run top band, rows where only the first area is present, rows
      // shared by both, further first-only rows, bottom band; in first-only rows the second area's
      // columns are painted as padding.
      if (firstAreaHeight > secondAreaHeight)
      {
         pixelLength = destHeight - firstAreaHeight >> 1;
         num = destHeight - firstAreaHeight - pixelLength;
         pixelLength2 = destHeight - secondAreaHeight >> 1;
         pixelLength3 = destHeight - secondAreaHeight - pixelLength2;
         // For destHeight 10, first height 6, second height 3: 2 rows above and 2 below the first
         // area, 3 above and 4 below the second, so extend2 is 1 and extend3 is 2. The rows go 2
         // padding, 1 first-only, 3 shared, 2 first-only, 2 padding, totalling 10.
         extend2 = pixelLength2 - pixelLength;
         extend3 = pixelLength3 - num;
         if (pixelLength > 0)
         {
            extend = pixelLength * destWidth;
            for (Int32 num2 = 0; num2 < extend; num2++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         // In these rows only the first area is present, so everything from the gap to the row's
         // end, the second area's columns included, is a single run of padding.
         for (Int32 num3 = 0; num3 < extend2; num3++)
         {
            for (Int32 num4 = 0; num4 < pixelLengthBeforeFirstArea; num4++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += firstAreaWidth;
            for (Int32 num5 = 0; num5 < pixelLengthBetweenAreas + secondAreaWidth + pixelLengthAfterSecondArea; num5++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         // The shared row count, firstAreaHeight - (extend2 + extend3), works out to
         // secondAreaHeight, and the second area begins at row pixelLength2, the same row
         // CopyRegionIntoColumns copies it to.
         for (Int32 num6 = 0; num6 < firstAreaHeight - (extend2 + extend3); num6++)
         {
            for (Int32 num7 = 0; num7 < pixelLengthBeforeFirstArea; num7++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += firstAreaWidth;
            for (Int32 num8 = 0; num8 < pixelLengthBetweenAreas; num8++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += secondAreaWidth;
            for (Int32 num10 = 0; num10 < pixelLengthAfterSecondArea; num10++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         // First-only rows below the second area, painted the same way as those above it.
         for (Int32 num11 = 0; num11 < extend3; num11++)
         {
            for (Int32 num12 = 0; num12 < pixelLengthBeforeFirstArea; num12++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += firstAreaWidth;
            for (Int32 num13 = 0; num13 < pixelLengthBetweenAreas + secondAreaWidth + pixelLengthAfterSecondArea; num13++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         // Bottom band under the first area, sized by the first area's centering.
         if (num > 0)
         {
            extend = num * destWidth;
            for (Int32 num14 = 0; num14 < extend; num14++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         return;
      }

      // Second area taller: the mirror case, with the outer bands taken from the second area's
      // centering and the first area's columns painted in rows where the first area is absent.
      if (firstAreaHeight < secondAreaHeight)
      {
         pixelLength = destHeight - firstAreaHeight >> 1;
         num = destHeight - firstAreaHeight - pixelLength;
         pixelLength2 = destHeight - secondAreaHeight >> 1;
         pixelLength3 = destHeight - secondAreaHeight - pixelLength2;
         extend2 = pixelLength - pixelLength2;
         extend3 = num - pixelLength3;
         if (pixelLength2 > 0)
         {
            extend = pixelLength2 * destWidth;
            for (Int32 num15 = 0; num15 < extend; num15++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         for (Int32 num16 = 0; num16 < extend2; num16++)
         {
            // Leading columns, the first area's columns and the gap form one run of padding, after
            // which the second area is stepped over.
            for (Int32 num17 = 0; num17 < pixelLengthBeforeFirstArea + firstAreaWidth + pixelLengthBetweenAreas; num17++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += secondAreaWidth;
            for (Int32 num18 = 0; num18 < pixelLengthAfterSecondArea; num18++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         // Shared rows, which number exactly firstAreaHeight here.
         for (Int32 num19 = 0; num19 < secondAreaHeight - (extend2 + extend3); num19++)
         {
            for (Int32 num20 = 0; num20 < pixelLengthBeforeFirstArea; num20++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += firstAreaWidth;
            for (Int32 num21 = 0; num21 < pixelLengthBetweenAreas; num21++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += secondAreaWidth;
            for (Int32 num22 = 0; num22 < pixelLengthAfterSecondArea; num22++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         for (Int32 num23 = 0; num23 < extend3; num23++)
         {
            for (Int32 num24 = 0; num24 < pixelLengthBeforeFirstArea + firstAreaWidth + pixelLengthBetweenAreas; num24++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += secondAreaWidth;
            for (Int32 num25 = 0; num25 < pixelLengthAfterSecondArea; num25++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         if (pixelLength3 > 0)
         {
            extend = pixelLength3 * destWidth;
            for (Int32 num26 = 0; num26 < extend; num26++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }

         return;
      }

      throw new InvalidStateFault();
   }

   /// <summary>
   /// Paints only the padding of the vertical layout that CopyPaddedTile builds: the leading rows,
   /// the side margins beside each area, the gap rows and the trailing rows. Area pixels are
   /// stepped over rather than written. Each area is centered horizontally with the odd column on
   /// the right, the same placement CopyRowsWithOffset and CopyStridedRows use when copying into
   /// those slots.
   /// </summary>
   internal unsafe static void FillRowPadding(uint* pDestination, Int32 destWidth, Int32 destHeight, Int32 firstAreaWidth, Int32 firstAreaHeight, Int32 secondAreaWidth, Int32 secondAreaHeight, uint pixelColorComponentOfSurroundArea, Int32 pixelLengthBeforeFirstArea, Int32 pixelLengthBetweenAreas, Int32 pixelLengthAfterSecondArea)
   {
      Int32 extend = 0;
      Int32 pixelLength = 0;
      Int32 pixelLength2 = 0;
      Int32 pixelLength3 = 0;
      Int32 num = 0;
      uint* ptrHead = null;

      if (pDestination == null)
      {
         throw new NullArgumentFault();
      }
      
      if (destWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (firstAreaWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (firstAreaHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (secondAreaWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (secondAreaHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destWidth < firstAreaWidth)
      {
         throw new NullArgumentFault();
      }

      if (destWidth < secondAreaWidth)
      {
         throw new NullArgumentFault();
      }

      // Row counts must total destHeight exactly; each padding band below is filled only when its
      // count is positive.
      if (destHeight != firstAreaHeight + secondAreaHeight + (pixelLengthBeforeFirstArea + pixelLengthBetweenAreas + pixelLengthAfterSecondArea))
      {
         throw new NullArgumentFault();
      }

      ptrHead = pDestination;
      if (pixelLengthBeforeFirstArea > 0)
      {
         pixelLength = pixelLengthBeforeFirstArea * destWidth;
         for (Int32 l = 0; l < pixelLength; l++)
         {
            *ptrHead = pixelColorComponentOfSurroundArea;
            ptrHead++;
         }
      }

      // A full-width area has no side margins, so the pointer jumps over all of its pixels at
      // once.
      if (destWidth == firstAreaWidth)
      {
         num = firstAreaWidth * firstAreaHeight;
         ptrHead += num;
      }
      else
      {
         // Left margin (destWidth - firstAreaWidth) / 2 rounded down, right margin the remainder;
         // each row writes the left margin, skips the area's row and writes the right margin.
         pixelLength2 = destWidth - firstAreaWidth >> 1;
         pixelLength3 = destWidth - firstAreaWidth - pixelLength2;
         for (Int32 k = 0; k < firstAreaHeight; k++)
         {
            for (Int32 j = 0; j < pixelLength2; j++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += firstAreaWidth;
            for (Int32 i = 0; i < pixelLength3; i++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }
      }

      // Gap rows between the two areas.
      if (pixelLengthBetweenAreas > 0)
      {
         pixelLength = pixelLengthBetweenAreas * destWidth;
         for (Int32 c = 0; c < pixelLength; c++)
         {
            *ptrHead = pixelColorComponentOfSurroundArea;
            ptrHead++;
         }
      }

      // The second area is stepped over the same way, with margins recomputed from its own width.
      if (destWidth == secondAreaWidth)
      {
         extend = secondAreaWidth * secondAreaHeight;
         ptrHead += extend;
      }
      else
      {
         pixelLength2 = destWidth - secondAreaWidth >> 1;
         pixelLength3 = destWidth - secondAreaWidth - pixelLength2;
         for (Int32 b = 0; b < secondAreaHeight; b++)
         {
            for (Int32 a = 0; a < pixelLength2; a++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }

            ptrHead += secondAreaWidth;
            for (Int32 m = 0; m < pixelLength3; m++)
            {
               *ptrHead = pixelColorComponentOfSurroundArea;
               ptrHead++;
            }
         }
      }

      // Trailing rows after the second area.
      if (pixelLengthAfterSecondArea > 0)
      {
         pixelLength = pixelLengthAfterSecondArea * destWidth;
         for (Int32 num2 = 0; num2 < pixelLength; num2++)
         {
            *ptrHead = pixelColorComponentOfSurroundArea;
            ptrHead++;
         }
      }
   }

   /// <summary>
   /// Copies pSource into the upper slot of the vertical layout: pixelLengthBeforeSource rows down,
   /// centered horizontally. Only source pixels are written. The second area's sizes and the
   /// remaining padding counts are only used to check that the layout adds up to destHeight.
   /// </summary>
   internal unsafe static void CopyRowsWithOffset(uint* pDestination, Int32 destWidth, Int32 destHeight, uint* pSource, Int32 sourceWidth, Int32 sourceHeight, Int32 secondAreaWidth, Int32 secondAreaHeight, Int32 pixelLengthBeforeSource, Int32 pixelLengthBetweenAreas, Int32 pixelLengthAfterSecondArea)
   {
      Int32 pixelLength = 0;
      Int32 pixelLength2 = 0;
      Int32 extend = 0;
      uint* ptrHead = null;
      uint* ptrHead2 = null;

      if (pDestination == null)
      {
         throw new NullArgumentFault();
      }
      if (pSource == null)
      {
         throw new NullArgumentFault();
      }
      if (destWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (secondAreaWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (secondAreaHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destWidth < sourceWidth)
      {
         throw new NullArgumentFault();
      }

      if (destWidth < secondAreaWidth)
      {
         throw new NullArgumentFault();
      }

      if (destHeight != sourceHeight + secondAreaHeight + (pixelLengthBeforeSource + pixelLengthBetweenAreas + pixelLengthAfterSecondArea))
      {
         throw new NullArgumentFault();
      }

      ptrHead2 = pSource;
      ptrHead = pDestination;
      // Skip the leading padding rows, whose pixels this method never writes.
      ptrHead += pixelLengthBeforeSource * destWidth;
      if (destWidth == sourceWidth)
      {
         pixelLength = sourceWidth * sourceHeight;
         for (Int32 l = 0; l < pixelLength; l++)
         {
            *ptrHead = *ptrHead2;
            ptrHead2++;
            ptrHead++;
         }
      }
      else
      {
         // Left margin rounded down with the remainder on the right, as in FillRowPadding, and the
         // pointer starts at the first row's left margin.
         pixelLength2 = destWidth - sourceWidth >> 1;
         extend = destWidth - sourceWidth - pixelLength2;
         ptrHead += pixelLength2;
         for (Int32 k = 0; k < sourceHeight; k++)
         {
            for (Int32 j = 0; j < sourceWidth; j++)
            {
               *ptrHead = *ptrHead2;
               ptrHead2++;
               ptrHead++;
            }
            // Skipping the right margin plus the left margin moves from the end of one copied row
            // to the start of the next, destWidth - sourceWidth pixels; for widths 10 and 7 that
            // is 3.
            ptrHead += extend + pixelLength2;
         }
      }
   }

   /// <summary>
   /// Copies pSource into the lower slot of the vertical layout, below the leading rows, the first
   /// area's rows and the gap rows, centered horizontally. The first area itself is not written;
   /// its size only locates the slot and enters the height check.
   /// </summary>
   internal unsafe static void CopyStridedRows(uint* pDestination, Int32 destWidth, Int32 destHeight, Int32 firstAreaWidth, Int32 firstAreaHeight, uint* pSource, Int32 sourceWidth, Int32 sourceHeight, Int32 pixelLengthBeforeFirstArea, Int32 pixelLengthBetweenAreas, Int32 pixelLengthAfterSource)
   {
      Int32 pixelLength = 0;
      Int32 pixelLength2 = 0;
      Int32 extend = 0;
      uint* ptrHead = null;
      uint* ptrHead2 = null;

      if (pDestination == null)
      {
         throw new NullArgumentFault();
      }
      if (pSource == null)
      {
         throw new NullArgumentFault();
      }
      if (destWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (firstAreaWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (firstAreaHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destWidth < firstAreaWidth)
      {
         throw new NullArgumentFault();
      }

      if (destWidth < sourceWidth)
      {
         throw new NullArgumentFault();
      }

      if (destHeight != firstAreaHeight + sourceHeight + (pixelLengthBeforeFirstArea + pixelLengthBetweenAreas + pixelLengthAfterSource))
      {
         throw new NullArgumentFault();
      }

      ptrHead2 = pSource;
      ptrHead = pDestination;
      // The rows above the lower slot are whole destWidth-pixel rows: before 2, firstAreaHeight 5
      // and between 1 with destWidth 8 move the pointer 64 pixels.
      ptrHead += pixelLengthBeforeFirstArea * destWidth;
      ptrHead += firstAreaHeight * destWidth;
      ptrHead += pixelLengthBetweenAreas * destWidth;
      if (destWidth == sourceWidth)
      {
         pixelLength = sourceWidth * sourceHeight;
         for (Int32 l = 0; l < pixelLength; l++)
         {
            *ptrHead = *ptrHead2;
            ptrHead2++;
            ptrHead++;
         }
      }
      else
      {
         // Same centering and row stepping as in CopyRowsWithOffset.
         pixelLength2 = destWidth - sourceWidth >> 1;
         extend = destWidth - sourceWidth - pixelLength2;
         ptrHead += pixelLength2;
         for (Int32 k = 0; k < sourceHeight; k++)
         {
            for (Int32 j = 0; j < sourceWidth; j++)
            {
               *ptrHead = *ptrHead2;
               ptrHead2++;
               ptrHead++;
            }
            ptrHead += extend + pixelLength2;
         }
      }
   }

   /// <summary>
   /// Copies pSource into the left slot of the horizontal layout: pixelLengthBeforeSource columns
   /// in, with (destHeight - sourceHeight) / 2 rows above, rounded down. This is the row where
   /// FillCenteredPadding leaves the first area. Nothing else in the destination is written.
   /// </summary>
   internal unsafe static void CopyRegionIntoRows(uint* pDestination, Int32 destWidth, Int32 destHeight, uint* pSource, Int32 sourceWidth, Int32 sourceHeight, Int32 secondAreaWidth, Int32 secondAreaHeight, Int32 pixelLengthBeforeSource, Int32 pixelLengthBetweenAreas, Int32 pixelLengthAfterSecondArea)
   {
      Int32 extend = 0;
      Int32 num = 0;
      uint* ptrHead = null;
      uint* ptrHead2 = null;

      if (pDestination == null)
      {
         throw new NullArgumentFault();
      }
      if (pSource == null)
      {
         throw new NullArgumentFault();
      }
      if (destWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (secondAreaWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (secondAreaHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight < sourceHeight)
      {
         throw new NullArgumentFault();
      }

      if (destHeight < secondAreaHeight)
      {
         throw new NullArgumentFault();
      }

      // Widths must sum to destWidth exactly, which is what makes the per-row skips below land on
      // row starts.
      if (destWidth != sourceWidth + secondAreaWidth + (pixelLengthBeforeSource + pixelLengthBetweenAreas + pixelLengthAfterSecondArea))
      {
         throw new NullArgumentFault();
      }

      ptrHead2 = pSource;
      ptrHead = pDestination;
      // For destHeight 10 and sourceHeight 3 this gives 3 rows above the source and leaves 4
      // below.
      extend = destHeight - sourceHeight >> 1;
      ptrHead += extend * destWidth;
      // Pixels to the right of the source in each row; together with the leading skip and
      // sourceWidth they span exactly destWidth, so each iteration ends on the next row's first
      // pixel.
      num = pixelLengthBetweenAreas + secondAreaWidth + pixelLengthAfterSecondArea;
      for (Int32 i = 0; i < sourceHeight; i++)
      {
         ptrHead += pixelLengthBeforeSource;
         for (Int32 j = 0; j < sourceWidth; j++)
         {
            *ptrHead = *ptrHead2;
            ptrHead2++;
            ptrHead++;
         }
         ptrHead += num;
      }
   }

   /// <summary>
   /// Copies pSource into the right slot of the horizontal layout, after the leading columns, the
   /// first area's columns and the gap, centered vertically the same way as CopyRegionIntoRows.
   /// Only source pixels are written.
   /// </summary>
   internal unsafe static void CopyRegionIntoColumns(uint* pDestination, Int32 destWidth, Int32 destHeight, Int32 firstAreaWidth, Int32 firstAreaHeight, uint* pSource, Int32 sourceWidth, Int32 sourceHeight, Int32 pixelLengthBeforeFirstArea, Int32 pixelLengthBetweenAreas, Int32 pixelLengthAfterSource)
   {
      Int32 extend = 0;
      Int32 num = 0;
      uint* ptrHead = null;
      uint* ptrHead2 = null;

      if (pDestination == null)
      {
         throw new NullArgumentFault();
      }
      if (pSource == null)
      {
         throw new NullArgumentFault();
      }
      if (destWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (firstAreaWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (firstAreaHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (sourceHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (destHeight < firstAreaHeight)
      {
         throw new NullArgumentFault();
      }

      if (destHeight < sourceHeight)
      {
         throw new NullArgumentFault();
      }

      if (destWidth != firstAreaWidth + sourceWidth + (pixelLengthBeforeFirstArea + pixelLengthBetweenAreas + pixelLengthAfterSource))
      {
         throw new NullArgumentFault();
      }

      ptrHead2 = pSource;
      ptrHead = pDestination;
      extend = destHeight - sourceHeight >> 1;
      ptrHead = pDestination;
      ptrHead += extend * destWidth;
      // Columns to the left of the source in each row; plus sourceWidth and pixelLengthAfterSource
      // they make destWidth, so each iteration ends on the next row's start.
      num = pixelLengthBeforeFirstArea + firstAreaWidth + pixelLengthBetweenAreas;
      for (Int32 i = 0; i < sourceHeight; i++)
      {
         ptrHead += num;
         for (Int32 j = 0; j < sourceWidth; j++)
         {
            *ptrHead = *ptrHead2;
            ptrHead2++;
            ptrHead++;
         }
         ptrHead += pixelLengthAfterSource;
      }
   }

   /// <summary>
   /// Copies a copyWidth by copyHeight window from pInput, starting
   /// pixelLengthToLeftSideOfInputDataToCopy columns and pixelLengthToTopSideOfInputDataToCopy rows
   /// in, to the top-left of pOutput. Output columns right of copyWidth and rows below copyHeight
   /// are left unchanged. The branches below pick pointer stepping by which of four gaps are zero,
   /// and each gives the same result.
   /// </summary>
   internal unsafe static void CopyCroppedRegion(uint* pOutput, Int32 outputWidth, Int32 outputHeight, uint* pInput, Int32 inputWidth, Int32 inputHeight, Int32 copyWidth, Int32 copyHeight, Int32 pixelLengthToLeftSideOfInputDataToCopy, Int32 pixelLengthToTopSideOfInputDataToCopy)
   {
      Int32 num = 0;
      Int32 num2 = 0;
      Int32 num3 = 0;
      uint* ptrHead = null;
      uint* ptrHead2 = null;

      if (pOutput == null)
      {
         throw new NullArgumentFault();
      }
      if (pInput == null)
      {
         throw new NullArgumentFault();
      }
      if (outputWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (outputHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (inputWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (inputHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (copyWidth <= 0)
      {
         throw new NullArgumentFault();
      }

      if (copyHeight <= 0)
      {
         throw new NullArgumentFault();
      }

      if (pixelLengthToLeftSideOfInputDataToCopy < 0)
      {
         throw new NullArgumentFault();
      }

      if (pixelLengthToTopSideOfInputDataToCopy < 0)
      {
         throw new NullArgumentFault();
      }

      // The window must lie inside the input, and the output must be at least as large as the
      // window.
      if (pixelLengthToLeftSideOfInputDataToCopy + copyWidth > inputWidth)
      {
         throw new NullArgumentFault();
      }

      if (pixelLengthToTopSideOfInputDataToCopy + copyHeight > inputHeight)
      {
         throw new NullArgumentFault();
      }

      if (copyWidth > outputWidth)
      {
         throw new NullArgumentFault();
      }

      if (copyHeight > outputHeight)
      {
         throw new NullArgumentFault();
      }

      // num is the number of output pixels skipped after each copied row, num2 the number of input
      // columns right of the window; inputWidth 10, left offset 2 and copyWidth 5 give num2 = 3,
      // and outputWidth 8 gives num = 3.
      num = outputWidth - copyWidth;
      num2 = inputWidth - (copyWidth + pixelLengthToLeftSideOfInputDataToCopy);
      // Output rows are exactly copyWidth wide, so the output pointer never skips in this block.
      if (num == 0)
      {
         if (num2 == 0)
         {
            // With no input columns on either side of the window, input rows are contiguous as
            // well, so the whole window is one run.
            if (pixelLengthToLeftSideOfInputDataToCopy == 0)
            {
               if (pixelLengthToTopSideOfInputDataToCopy == 0)
               {
                  ptrHead = pInput;
                  ptrHead2 = pOutput;
                  num3 = copyHeight * copyWidth;
                  for (Int32 l = 0; l < num3; l++)
                  {
                     *ptrHead2 = *ptrHead;
                     ptrHead++;
                     ptrHead2++;
                  }
                  return;
               }
               // Only the start differs: the window's first row begins top offset * inputWidth
               // pixels in.
               ptrHead = pInput + pixelLengthToTopSideOfInputDataToCopy * inputWidth;
               ptrHead2 = pOutput;
               num3 = copyHeight * copyWidth;
               for (Int32 k = 0; k < num3; k++)
               {
                  *ptrHead2 = *ptrHead;
                  ptrHead++;
                  ptrHead2++;
               }
               return;
            }
            // The window reaches the input's right edge but not its left, so skipping the left
            // offset before each row's copy keeps the pointer aligned, and a row's end is the next
            // row's start.
            if (pixelLengthToTopSideOfInputDataToCopy == 0)
            {
               ptrHead = pInput;
               ptrHead2 = pOutput;
               for (Int32 j = 0; j < copyHeight; j++)
               {
                  ptrHead += pixelLengthToLeftSideOfInputDataToCopy;
                  for (Int32 i = 0; i < copyWidth; i++)
                  {
                     *ptrHead2 = *ptrHead;
                     ptrHead++;
                     ptrHead2++;
                  }
               }
               return;
            }
            ptrHead = pInput + pixelLengthToTopSideOfInputDataToCopy * inputWidth;
            ptrHead2 = pOutput;
            for (Int32 n = 0; n < copyHeight; n++)
            {
               ptrHead += pixelLengthToLeftSideOfInputDataToCopy;
               for (Int32 m = 0; m < copyWidth; m++)
               {
                  *ptrHead2 = *ptrHead;
                  ptrHead++;
                  ptrHead2++;
               }
            }
            return;
         }
         // Window at column 0 but short of the right edge: after each row the num2 columns to its
         // right are skipped.
         if (pixelLengthToLeftSideOfInputDataToCopy == 0)
         {
            if (pixelLengthToTopSideOfInputDataToCopy == 0)
            {
               ptrHead = pInput;
               ptrHead2 = pOutput;
               for (Int32 num4 = 0; num4 < copyHeight; num4++)
               {
                  for (Int32 num5 = 0; num5 < copyWidth; num5++)
                  {
                     *ptrHead2 = *ptrHead;
                     ptrHead++;
                     ptrHead2++;
                  }
                  ptrHead += num2;
               }
               return;
            }
            ptrHead = pInput + pixelLengthToTopSideOfInputDataToCopy * inputWidth;
            ptrHead2 = pOutput;
            for (Int32 num6 = 0; num6 < copyHeight; num6++)
            {
               for (Int32 num7 = 0; num7 < copyWidth; num7++)
               {
                  *ptrHead2 = *ptrHead;
                  ptrHead++;
                  ptrHead2++;
               }
               ptrHead += num2;
            }
            return;
         }
         // Columns on both sides: start at the left offset, then after each row skip num2 plus the
         // left offset, which carries the pointer from the window's last column to the next row's
         // window start.
         if (pixelLengthToTopSideOfInputDataToCopy == 0)
         {
            ptrHead = pInput + pixelLengthToLeftSideOfInputDataToCopy;
            ptrHead2 = pOutput;
            for (Int32 num8 = 0; num8 < copyHeight; num8++)
            {
               for (Int32 num9 = 0; num9 < copyWidth; num9++)
               {
                  *ptrHead2 = *ptrHead;
                  ptrHead++;
                  ptrHead2++;
               }
               ptrHead += num2 + pixelLengthToLeftSideOfInputDataToCopy;
            }
            return;
         }
         // First window pixel lies top * inputWidth + left pixels into the input.
         ptrHead = pInput + pixelLengthToTopSideOfInputDataToCopy * inputWidth + pixelLengthToLeftSideOfInputDataToCopy;
         ptrHead2 = pOutput;
         for (Int32 num24 = 0; num24 < copyHeight; num24++)
         {
            for (Int32 num25 = 0; num25 < copyWidth; num25++)
            {
               *ptrHead2 = *ptrHead;
               ptrHead++;
               ptrHead2++;
            }
            ptrHead += num2 + pixelLengthToLeftSideOfInputDataToCopy;
         }
         return;
      }

      // Output wider than the window: from here on each copied row is followed by skipping num
      // output pixels, which stay unchanged.
      if (num2 == 0)
      {
         if (pixelLengthToLeftSideOfInputDataToCopy == 0)
         {
            if (pixelLengthToTopSideOfInputDataToCopy == 0)
            {
               ptrHead = pInput;
               ptrHead2 = pOutput;
               for (Int32 num10 = 0; num10 < copyHeight; num10++)
               {
                  for (Int32 num11 = 0; num11 < copyWidth; num11++)
                  {
                     *ptrHead2 = *ptrHead;
                     ptrHead++;
                     ptrHead2++;
                  }
                  ptrHead2 += num;
               }
               return;
            }
            ptrHead = pInput + pixelLengthToTopSideOfInputDataToCopy * inputWidth;
            ptrHead2 = pOutput;
            for (Int32 num12 = 0; num12 < copyHeight; num12++)
            {
               for (Int32 num13 = 0; num13 < copyWidth; num13++)
               {
                  *ptrHead2 = *ptrHead;
                  ptrHead++;
                  ptrHead2++;
               }
               ptrHead2 += num;
            }
            return;
         }
         // Input stepping matches the corresponding num == 0 branch; only the output skip is
         // added.
         if (pixelLengthToTopSideOfInputDataToCopy == 0)
         {
            ptrHead = pInput;
            ptrHead2 = pOutput;
            for (Int32 num14 = 0; num14 < copyHeight; num14++)
            {
               ptrHead += pixelLengthToLeftSideOfInputDataToCopy;
               for (Int32 num15 = 0; num15 < copyWidth; num15++)
               {
                  *ptrHead2 = *ptrHead;
                  ptrHead++;
                  ptrHead2++;
               }
               ptrHead2 += num;
            }
            return;
         }
         ptrHead = pInput + pixelLengthToTopSideOfInputDataToCopy * inputWidth;
         ptrHead2 = pOutput;
         for (Int32 num16 = 0; num16 < copyHeight; num16++)
         {
            ptrHead += pixelLengthToLeftSideOfInputDataToCopy;
            for (Int32 num17 = 0; num17 < copyWidth; num17++)
            {
               *ptrHead2 = *ptrHead;
               ptrHead++;
               ptrHead2++;
            }
            ptrHead2 += num;
         }
         return;
      }

      // Neither input nor output rows match the window width, so both pointers skip after every
      // row.
      if (pixelLengthToLeftSideOfInputDataToCopy == 0)
      {
         if (pixelLengthToTopSideOfInputDataToCopy == 0)
         {
            ptrHead = pInput;
            ptrHead2 = pOutput;
            for (Int32 num18 = 0; num18 < copyHeight; num18++)
            {
               for (Int32 num19 = 0; num19 < copyWidth; num19++)
               {
                  *ptrHead2 = *ptrHead;
                  ptrHead++;
                  ptrHead2++;
               }
               ptrHead += num2;
               ptrHead2 += num;
            }
            return;
         }
         ptrHead = pInput + pixelLengthToTopSideOfInputDataToCopy * inputWidth;
         ptrHead2 = pOutput;
         for (Int32 num20 = 0; num20 < copyHeight; num20++)
         {
            for (Int32 num21 = 0; num21 < copyWidth; num21++)
            {
               *ptrHead2 = *ptrHead;
               ptrHead++;
               ptrHead2++;
            }
            ptrHead += num2;
            ptrHead2 += num;
         }
         return;
      }
      // The input skip of num2 plus the left offset again takes the pointer from the window's last
      // column to the next row's window start.
      if (pixelLengthToTopSideOfInputDataToCopy == 0)
      {
         ptrHead = pInput + pixelLengthToLeftSideOfInputDataToCopy;
         ptrHead2 = pOutput;
         for (Int32 num22 = 0; num22 < copyHeight; num22++)
         {
            for (Int32 num23 = 0; num23 < copyWidth; num23++)
            {
               *ptrHead2 = *ptrHead;
               ptrHead++;
               ptrHead2++;
            }
            ptrHead += num2 + pixelLengthToLeftSideOfInputDataToCopy;
            ptrHead2 += num;
         }
         return;
      }
      // General case, with both offsets applied to the start and both pointers skipping after each
      // row.
      ptrHead = pInput + pixelLengthToTopSideOfInputDataToCopy * inputWidth + pixelLengthToLeftSideOfInputDataToCopy;
      ptrHead2 = pOutput;
      for (Int32 num26 = 0; num26 < copyHeight; num26++)
      {
         for (Int32 num27 = 0; num27 < copyWidth; num27++)
         {
            *ptrHead2 = *ptrHead;
            ptrHead++;
            ptrHead2++;
         }
         ptrHead += num2 + pixelLengthToLeftSideOfInputDataToCopy;
         ptrHead2 += num;
      }
   }
}
