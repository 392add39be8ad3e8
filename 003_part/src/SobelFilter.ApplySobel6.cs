internal sealed partial class SobelFilter
{
    /// <summary>
    /// Writes, for each pixel, an edge strength taken from the alpha channel alone, using a 3x3
    /// kernel weighted 3, 9, 3. Border pixels stand in for the missing neighbours by repeating the
    /// nearest row or column. Each case below fills a disjoint set of destination pixels.
    /// </summary>
    private static unsafe void ApplySobel6(
      int width,
      int height,
      uint* source,
      uint* destination)
    {
      // Sizes must be positive and both buffers non-null, so every later pointer offset stays
      // inside a width*height buffer.
      if (width < 1)
        throw new InvalidArgumentException();
      if (height < 1)
        throw new InvalidArgumentException();
      if (source == null)
        throw new InvalidArgumentException();
      if (destination == null)
        throw new InvalidArgumentException();

      // Interior pixels.
      if (width >= 3 && height >= 3)
      {
        // Rows y-1, y and y+1 are consecutive in memory, each `width` pixels apart.
        for (int y = 1; y < height - 1; ++y)
        {
          uint* above = source + (y - 1) * width;
          uint* row = above + width;
          uint* below = row + width;
          uint* output = destination + y * width;
          for (int x = 1; x < width - 1; ++x)
            output[x] = EdgeAlpha(above, row, below, x - 1, x, x + 1);
        }
      }

      // Left and right columns, without the corners.
      if (height >= 3)
      {
        if (width >= 2)
        {
          for (int y = 1; y < height - 1; ++y)
          {
            uint* above = source + (y - 1) * width;
            // In the left column the left neighbour is clamped to column 0, so it equals the
            // centre column.
            destination[y * width] = EdgeAlpha(above, above + width, above + 2 * width, 0, 0, 1);
          }
          for (int y = 1; y < height - 1; ++y)
          {
            uint* above = source + (y - 1) * width;
            destination[y * width + width - 1] = EdgeAlpha(above, above + width, above + 2 * width, width - 2, width - 1, width - 1);
          }
        }
        else
        {
          for (int y = 1; y < height - 1; ++y)
          {
            // With width 1 the row stride is one pixel, and every column index is 0, so the
            // horizontal gradient is always zero.
            uint* above = source + (y - 1);
            destination[y] = EdgeAlpha(above, above + 1, above + 2, 0, 0, 0);
          }
        }
      }

      // Top and bottom rows, without the corners.
      if (width >= 3)
      {
        if (height >= 2)
        {
          // On the top row, `source` is passed as both the row above and the current row, which
          // repeats the edge row.
          for (int x = 1; x < width - 1; ++x)
            destination[x] = EdgeAlpha(source, source, source + width, x - 1, x, x + 1);

          uint* lastRow = source + width * height - width;
          uint* previousRow = lastRow - width;
          uint* output = destination + width * height - width;
          for (int x = 1; x < width - 1; ++x)
            output[x] = EdgeAlpha(previousRow, lastRow, lastRow, x - 1, x, x + 1);
        }
        else
        {
          // With height 1, all three rows are the same row, so the vertical gradient is zero.
          for (int x = 1; x < width - 1; ++x)
            destination[x] = EdgeAlpha(source, source, source, x - 1, x, x + 1);
        }
      }

      // Corners.
      if (width >= 2 && height >= 2)
      {
        uint* lastRow = source + width * height - width;
        uint* previousRow = lastRow - width;
        // Corners clamp both the row and the column at once.
        destination[0] = EdgeAlpha(source, source, source + width, 0, 0, 1);
        destination[width - 1] = EdgeAlpha(source, source, source + width, width - 2, width - 1, width - 1);
        destination[width * height - width] = EdgeAlpha(previousRow, lastRow, lastRow, 0, 0, 1);
        destination[width * height - 1] = EdgeAlpha(previousRow, lastRow, lastRow, width - 2, width - 1, width - 1);
        return;
      }

      // For a single pixel every neighbour is that pixel, so both gradients are zero.
      if (width == 1 && height == 1)
      {
        destination[0] = EdgeAlpha(source, source, source, 0, 0, 0);
        return;
      }

      if (width == 1)
      {
        // For width 1 and height 2, `source + height - 2` is `source` itself. Middle pixels were
        // already written by the width-1 column loop.
        destination[0] = EdgeAlpha(source, source, source + 1, 0, 0, 0);
        destination[height - 1] = EdgeAlpha(source + height - 2, source + height - 1, source + height - 1, 0, 0, 0);
        return;
      }

      // This point is reached only for height 1 and width of at least 2. Middle pixels were
      // already written by the height-1 loop.
      destination[0] = EdgeAlpha(source, source, source, 0, 0, 1);
      destination[width - 1] = EdgeAlpha(source, source, source, width - 2, width - 1, width - 1);
    }

    private static unsafe uint EdgeAlpha(
      uint* above,
      uint* row,
      uint* below,
      int left,
      int center,
      int right)
    {
      // The centre pixel has weight zero in both kernels and is never read.
      int topLeft = Alpha(above + left);
      int top = Alpha(above + center);
      int topRight = Alpha(above + right);
      int middleLeft = Alpha(row + left);
      int middleRight = Alpha(row + right);
      int bottomLeft = Alpha(below + left);
      int bottom = Alpha(below + center);
      int bottomRight = Alpha(below + right);

      // Each gradient peaks at 15*255 = 3825. For example, a top row of 255s over a bottom row of
      // 0s gives -3825, and the magnitude is 3825.
      int vertical = -(topLeft * 3) - top * 9 - topRight * 3 + bottomLeft * 3 + bottom * 9 + bottomRight * 3;
      int horizontal = topLeft * 3 - topRight * 3 + middleLeft * 9 - middleRight * 9 + bottomLeft * 3 - bottomRight * 3;
      if (vertical < 0)
        vertical = -vertical;
      if (horizontal < 0)
        horizontal = -horizontal;

      uint sum = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
      // Caps the sum of squares at 65535 so it can index the square-root table.
      if ((int) sum - 65535 >= 0)
        sum = 65535;
      // Puts the result in the top byte and leaves the other three bytes zero.
      return (uint) ImageLookupTables.SqrtByteTable[(int) sum] << 24;
    }

    private static unsafe int Alpha(uint* pixel)
    {
      // Reads the fourth byte in memory, which on a little-endian machine is bits 24–31, the same
      // byte the result is shifted into.
      return ((byte*) pixel)[3];
    }
}
