/*
 * Builds an edge-strength map from the fourth byte of each 32-bit pixel in a row-major
 * width-by-height buffer, writing one value per pixel into a destination of the same shape.
 * ComputeEdgeMap covers the image in passes: interior, left and right columns, top and bottom
 * rows, then the corners or the one-pixel-wide and one-pixel-high cases. Each pass passes eight
 * neighbour pointers to EdgePixel. At borders, a missing neighbour is replaced by the nearest
 * existing pixel, so reads stay inside the source. EdgePixel weights the neighbours, merges both
 * gradients through ImageLookupTables and stores the result in an otherwise zero pixel.
 */
using System;

internal sealed partial class SobelEdgeFilter2
{
  private static unsafe void ComputeEdgeMap(int width, int height, uint* source, uint* destination)
  {
    // These checks run before any pointer is used; that both buffers hold width*height pixels
    // cannot be checked here.
    if (width < 1)
      throw new InvalidArgumentException();
    if (height < 1)
      throw new InvalidArgumentException();
    if (source == null)
      throw new InvalidArgumentException();
    if (destination == null)
      throw new InvalidArgumentException();

    // Interior pass: output is row y+1, column x+1, and top, middle and bottom point at the
    // window's left column. With width 5, the first write goes to destination[6] from
    // source[0..2], [5..7] and [10..12].
    if (width >= 3 && height >= 3)
    {
      uint* output = destination + width + 1;
      uint* top = source;
      uint* middle = top + width;
      uint* bottom = middle + width;
      for (int y = 0; y < height - 2; ++y)
      {
        for (int x = 0; x < width - 2; ++x)
        {
          *output = EdgePixel(top, top + 1, top + 2, middle, middle + 2, bottom, bottom + 1, bottom + 2);
          ++output;
          ++top;
          ++middle;
          ++bottom;
        }
        // The inner loop advanced width-2, so two more steps skip the right border column and the
        // next left border column.
        output += 2;
        top += 2;
        middle += 2;
        bottom += 2;
      }
    }

    if (height >= 3)
    {
      if (width >= 2)
      {
        uint* output = destination + width;
        uint* top = source;
        uint* middle = top + width;
        uint* bottom = middle + width;
        // Left column, rows 1 to height-2: the missing left neighbours repeat the pixel's own
        // column.
        for (int y = 0; y < height - 2; ++y)
        {
          *output = EdgePixel(top, top, top + 1, middle, middle + 1, bottom, bottom, bottom + 1);
          output += width;
          top += width;
          middle += width;
          bottom += width;
        }

        // Right column starts at destination[2*width-1], the last pixel of row 1, and its right
        // neighbours repeat its own column.
        output = destination + (width << 1) - 1;
        top = source + width - 1;
        middle = top + width;
        bottom = middle + width;
        for (int y = 0; y < height - 2; ++y)
        {
          *output = EdgePixel(top - 1, top, top, middle - 1, middle, bottom - 1, bottom, bottom);
          output += width;
          top += width;
          middle += width;
          bottom += width;
        }
      }
      else
      {
        // Width 1: the column itself stands in for both the left and the right neighbours.
        uint* output = destination + 1;
        uint* top = source;
        uint* middle = top + 1;
        uint* bottom = middle + 1;
        for (int y = 0; y < height - 2; ++y)
        {
          *output = EdgePixel(top, top, top, middle, middle, bottom, bottom, bottom);
          ++output;
          ++top;
          ++middle;
          ++bottom;
        }
      }
    }

    if (width >= 3)
    {
      if (height >= 2)
      {
        uint* output = destination + 1;
        uint* top = source;
        uint* bottom = top + width;
        // Top row, columns 1 to width-2: row 0 stands in for the missing row above, so the upper
        // row and the sides both come from it.
        for (int x = 0; x < width - 2; ++x)
        {
          *output = EdgePixel(top, top + 1, top + 2, top, top + 2, bottom, bottom + 1, bottom + 2);
          ++output;
          ++top;
          ++bottom;
        }

        // Bottom row starts at column 1 of the last row; the last row replaces the missing row
        // below.
        output = destination + width * height - width + 1;
        top = source + width * height - (width << 1);
        bottom = top + width;
        for (int x = 0; x < width - 2; ++x)
        {
          *output = EdgePixel(top, top + 1, top + 2, bottom, bottom + 2, bottom, bottom + 1, bottom + 2);
          ++output;
          ++top;
          ++bottom;
        }
      }
      else
      {
        // Height 1: the one row supplies the upper, side and lower neighbours.
        uint* output = destination + 1;
        uint* row = source;
        for (int x = 0; x < width - 2; ++x)
        {
          *output = EdgePixel(row, row + 1, row + 2, row, row + 2, row, row + 1, row + 2);
          ++output;
          ++row;
        }
      }
    }

    // The four corners finish images of at least 2 by 2, so no later case applies.
    if (width >= 2 && height >= 2)
    {
      uint* upper = source;
      uint* lower = upper + width;
      *destination = EdgePixel(upper, upper, upper + 1, upper, upper + 1, lower, lower, lower + 1);

      upper = source + width - 1;
      lower = upper + width;
      destination[width - 1] = EdgePixel(upper - 1, upper, upper, upper - 1, upper, lower - 1, lower, lower);

      upper = source + width * height - (width << 1);
      lower = upper + width;
      destination[width * height - width] = EdgePixel(upper, upper, upper + 1, lower, lower + 1, lower, lower, lower + 1);

      upper = source + width * height - width - 1;
      lower = upper + width;
      destination[width * height - 1] = EdgePixel(upper - 1, upper, upper, lower - 1, lower, lower - 1, lower, lower);
      return;
    }

    // All eight neighbours are the pixel itself, so both weighted sums cancel to zero.
    if (width == 1 && height == 1)
    {
      *destination = EdgePixel(source, source, source, source, source, source, source, source);
      return;
    }

    // Width 1 and height at least 2: only the first and last rows are left.
    if (width == 1)
    {
      uint* first = source;
      uint* second = first + 1;
      *destination = EdgePixel(first, first, first, first, first, second, second, second);

      first = source + height - 2;
      second = first + 1;
      destination[height - 1] = EdgePixel(first, first, first, second, second, second, second, second);
      return;
    }

    // Only height 1 with width at least 2 reaches here; the two end pixels remain.
    uint* start = source;
    *destination = EdgePixel(start, start, start + 1, start, start + 1, start, start, start + 1);

    uint* end = source + width - 1;
    destination[width - 1] = EdgePixel(end - 1, end, end, end - 1, end, end - 1, end, end);
  }

  private static unsafe uint EdgePixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
  {
    // Vertical is lower row minus upper row and horizontal is left minus right. A zero upper row
    // over a 255 lower row gives vertical 255*24 = 6120.
    int vertical = -(Alpha4(topLeft) * 3) - Alpha4(top) * 18 - Alpha4(topRight) * 3 + Alpha4(bottomLeft) * 3 + Alpha4(bottom) * 18 + Alpha4(bottomRight) * 3;
    int horizontal = Alpha4(topLeft) * 3 - Alpha4(topRight) * 3 + Alpha4(left) * 18 - Alpha4(right) * 18 + Alpha4(bottomLeft) * 3 - Alpha4(bottomRight) * 3;
    vertical = Math.Abs(vertical);
    horizontal = Math.Abs(horizontal);
    // Both absolute sums lie in 0..6120, so SquareTable must hold at least 6121 entries.
    uint sum = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
    if ((int) sum - 65535 >= 0)
      sum = 65535U;
    // Only the fourth byte is set; the other three stay zero.
    uint pixel = 0U;
    ((byte*) &pixel)[3] = ImageLookupTables.SqrtByteTable[(int) sum];
    return pixel;
  }

  /// <summary>
  /// Reads the pixel's fourth byte in memory as 0..255.
  /// </summary>
  private static unsafe int Alpha4(uint* pixel)
  {
    return ((byte*) pixel)[3];
  }
}
