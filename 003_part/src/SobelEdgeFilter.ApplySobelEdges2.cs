/*
 * Computes an edge-strength image from a width-by-height buffer of 32-bit pixels, treating each of
 * a pixel's four bytes as a separate channel. ApplySobelEdges2 writes each destination pixel
 * exactly once: the interior first, then the left and right columns, then the top and bottom rows,
 * then the corners, with separate branches for one-pixel-wide or one-pixel-tall images. Positions
 * outside the image take the nearest edge row or column, done by passing repeated row pointers or
 * column indices to ComputeEdgePixel. ComputeEdgePixel applies two 3x3 gradient pairs per channel
 * and keeps the larger EdgeMagnitude result.
 */
using System;

internal sealed unsafe partial class SobelEdgeFilter
{
   private static unsafe void ApplySobelEdges2(int width, int height, uint* source, uint* destination)
   {
      // Both buffers are addressed as width*height pixels stored row after row, width pixels apart
      // with no padding.
      if (width < 1)
      {
         throw new InvalidArgumentException();
      }

      if (height < 1)
      {
         throw new InvalidArgumentException();
      }

      if (source == null)
      {
         throw new InvalidArgumentException();
      }

      if (destination == null)
      {
         throw new InvalidArgumentException();
      }

      // Interior pixels have all eight neighbours inside the image, so three consecutive source
      // rows are used unchanged; a 3x3 image gets only its centre pixel here.
      if (width >= 3 && height >= 3)
      {
         for (int row = 1; row < height - 1; row++)
         {
            uint* above = source + (row - 1) * width;
            uint* current = above + width;
            uint* below = current + width;
            uint* output = destination + row * width;
            for (int column = 1; column < width - 1; column++)
            {
               output[column] = ComputeEdgePixel(above, current, below, column - 1, column, column + 1);
            }
         }
      }

      if (height >= 3)
      {
         if (width >= 2)
         {
            for (int row = 1; row < height - 1; row++)
            {
               uint* above = source + (row - 1) * width;
               // The left neighbour index repeats column 0, so the kernel sees the edge column
               // twice, as if the image were extended by copying it.
               destination[row * width] = ComputeEdgePixel(above, above + width, above + 2 * width, 0, 0, 1);
            }

            for (int row = 1; row < height - 1; row++)
            {
               uint* above = source + (row - 1) * width;
               // The right neighbour index repeats column width-1 in the same way.
               destination[row * width + width - 1] = ComputeEdgePixel(above, above + width, above + 2 * width, width - 2, width - 1, width - 1);
            }
         }
         else
         {
            for (int row = 1; row < height - 1; row++)
            {
               // With width 1 each row is one pixel, so source + row is the row pointer and every
               // column index is 0.
               destination[row] = ComputeEdgePixel(source + row - 1, source + row, source + row + 1, 0, 0, 0);
            }
         }
      }

      if (width >= 3)
      {
         if (height >= 2)
         {
            uint* secondRow = source + width;
            for (int column = 1; column < width - 1; column++)
            {
               // Passing source as both above and current reuses row 0 for the missing row above
               // it.
               destination[column] = ComputeEdgePixel(source, source, secondRow, column - 1, column, column + 1);
            }

            uint* lastRow = source + (height - 1) * width;
            uint* rowBeforeLast = lastRow - width;
            uint* lastOutput = destination + (height - 1) * width;
            for (int column = 1; column < width - 1; column++)
            {
               // The last row stands in for the missing row below it.
               lastOutput[column] = ComputeEdgePixel(rowBeforeLast, lastRow, lastRow, column - 1, column, column + 1);
            }
         }
         else
         {
            for (int column = 1; column < width - 1; column++)
            {
               // With height 1 all three rows are row 0.
               destination[column] = ComputeEdgePixel(source, source, source, column - 1, column, column + 1);
            }
         }
      }

      if (width >= 2 && height >= 2)
      {
         uint* lastRow = source + (height - 1) * width;
         uint* rowBeforeLast = lastRow - width;
         uint* lastOutput = destination + (height - 1) * width;
         destination[0] = ComputeEdgePixel(source, source, source + width, 0, 0, 1);
         destination[width - 1] = ComputeEdgePixel(source, source, source + width, width - 2, width - 1, width - 1);
         lastOutput[0] = ComputeEdgePixel(rowBeforeLast, lastRow, lastRow, 0, 0, 1);
         lastOutput[width - 1] = ComputeEdgePixel(rowBeforeLast, lastRow, lastRow, width - 2, width - 1, width - 1);
         // Returning here keeps the single-row and single-column branches below from overwriting
         // the corners.
         return;
      }

      if (width == 1 && height == 1)
      {
         destination[0] = ComputeEdgePixel(source, source, source, 0, 0, 0);
         return;
      }

      if (width == 1)
      {
         // The row stride is 1 here, so source + 1 is the second row; the last output repeats the
         // final row as its own lower neighbour.
         destination[0] = ComputeEdgePixel(source, source, source + 1, 0, 0, 0);
         destination[height - 1] = ComputeEdgePixel(source + height - 2, source + height - 1, source + height - 1, 0, 0, 0);
         return;
      }

      // Only height 1 with width 2 or more reaches this point.
      destination[0] = ComputeEdgePixel(source, source, source, 0, 0, 1);
      destination[width - 1] = ComputeEdgePixel(source, source, source, width - 2, width - 1, width - 1);
   }

   /// <summary>
   /// Reads the eight neighbours of the given position; the centre pixel itself is never read.
   /// </summary>
   private static unsafe uint ComputeEdgePixel(uint* above, uint* current, uint* below, int leftColumn, int column, int rightColumn)
   {
      byte* topLeft = (byte*)(above + leftColumn);
      byte* top = (byte*)(above + column);
      byte* topRight = (byte*)(above + rightColumn);
      byte* left = (byte*)(current + leftColumn);
      byte* right = (byte*)(current + rightColumn);
      byte* bottomLeft = (byte*)(below + leftColumn);
      byte* bottom = (byte*)(below + column);
      byte* bottomRight = (byte*)(below + rightColumn);
      uint pixel = 0U;
      // The result is filled byte by byte in memory order, so output channel i always lines up
      // with byte i of each input pixel.
      byte* channels = (byte*)(&pixel);
      for (int channel = 0; channel < 4; channel++)
      {
         int tl = topLeft[channel];
         int t = top[channel];
         int tr = topRight[channel];
         int l = left[channel];
         int r = right[channel];
         int bl = bottomLeft[channel];
         int b = bottom[channel];
         int br = bottomRight[channel];
         // Each pair is a top-minus-bottom and a left-minus-right difference weighted 3, 18, 3;
         // diagonal rotates these weights 45 degrees. Example: top row 0, bottom row 255, l equal
         // to r gives 24*255 = 6120 and 0.
         byte straight = EdgeMagnitude(-3 * tl - 18 * t - 3 * tr + 3 * bl + 18 * b + 3 * br, 3 * tl - 3 * tr + 18 * l - 18 * r + 3 * bl - 3 * br);
         byte diagonal = EdgeMagnitude(-18 * tl - 3 * t - 3 * l + 3 * r + 3 * b + 18 * br, -3 * t - 18 * tr + 3 * l - 3 * r + 18 * bl + 3 * b);
         channels[channel] = straight < diagonal ? diagonal : straight;
      }

      return pixel;
   }

   private static byte EdgeMagnitude(int horizontal, int vertical)
   {
      // Absolute values, at most 6120, index SquareTable; the sum is capped at 65535 before
      // indexing SqrtByteTable, which supplies the output byte.
      uint sum = ImageLookupTables.SquareTable[Math.Abs(horizontal)] + ImageLookupTables.SquareTable[Math.Abs(vertical)];
      if (sum > 65535U)
      {
         sum = 65535U;
      }

      return ImageLookupTables.SqrtByteTable[(int)sum];
   }
}
