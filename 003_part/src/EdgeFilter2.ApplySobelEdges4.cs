internal sealed unsafe partial class EdgeFilter2
{
  /// <summary>
  /// Fills every destination pixel from the 3x3 neighbourhood of the same source pixel. It does the
  /// interior first, then the border rows and columns without their corners, then the corners. Both
  /// buffers must hold width * height pixels, and each branch below covers the cells that the
  /// others leave out.
  /// </summary>
  private static unsafe void ApplySobelEdges4(int width, int height, uint* source, uint* destination)
  {
    if (width < 1)
      throw new InvalidArgumentException();
    if (height < 1)
      throw new InvalidArgumentException();
    if (source == null)
      throw new InvalidArgumentException();
    if (destination == null)
      throw new InvalidArgumentException();
    // Interior pixels exist only when both sides are at least 3.
    if (width >= 3 && height >= 3)
    {
      for (int y = 1; y < height - 1; ++y)
      {
        for (int x = 1; x < width - 1; ++x)
          destination[y * width + x] = EdgeFilter2.SampleClampedEdges4(source, width, height, x, y);
      }
    }
    // The left and right columns skip their first and last rows. With width 1 these columns are
    // the same column, so it is written only once.
    if (height >= 3)
    {
      if (width >= 2)
      {
        for (int y = 1; y < height - 1; ++y)
          destination[y * width] = EdgeFilter2.SampleClampedEdges4(source, width, height, 0, y);
        for (int y = 1; y < height - 1; ++y)
          destination[y * width + width - 1] = EdgeFilter2.SampleClampedEdges4(source, width, height, width - 1, y);
      }
      else
      {
        for (int y = 1; y < height - 1; ++y)
          destination[y * width] = EdgeFilter2.SampleClampedEdges4(source, width, height, 0, y);
      }
    }
    // With height 1 the top and bottom rows are the same row, so the else branch writes it only
    // once.
    if (width >= 3)
    {
      if (height >= 2)
      {
        for (int x = 1; x < width - 1; ++x)
          destination[x] = EdgeFilter2.SampleClampedEdges4(source, width, height, x, 0);
        for (int x = 1; x < width - 1; ++x)
          destination[(height - 1) * width + x] = EdgeFilter2.SampleClampedEdges4(source, width, height, x, height - 1);
      }
      else
      {
        for (int x = 1; x < width - 1; ++x)
          destination[x] = EdgeFilter2.SampleClampedEdges4(source, width, height, x, 0);
      }
    }
    // The corners are written here once every side is at least 2. The smaller shapes end in the
    // cases below.
    if (width >= 2 && height >= 2)
    {
      destination[0] = EdgeFilter2.SampleClampedEdges4(source, width, height, 0, 0);
      destination[width - 1] = EdgeFilter2.SampleClampedEdges4(source, width, height, width - 1, 0);
      destination[(height - 1) * width] = EdgeFilter2.SampleClampedEdges4(source, width, height, 0, height - 1);
      destination[height * width - 1] = EdgeFilter2.SampleClampedEdges4(source, width, height, width - 1, height - 1);
      return;
    }
    if (width == 1 && height == 1)
    {
      destination[0] = EdgeFilter2.SampleClampedEdges4(source, width, height, 0, 0);
      return;
    }
    // For width 1 with height of at least 2, only the top and bottom cells are left. Any middle
    // cells were written by the single-column loop above.
    if (width == 1)
    {
      destination[0] = EdgeFilter2.SampleClampedEdges4(source, width, height, 0, 0);
      destination[(height - 1) * width] = EdgeFilter2.SampleClampedEdges4(source, width, height, 0, height - 1);
      return;
    }
    // Only height 1 with width of at least 2 reaches this line, so the two row ends remain.
    destination[0] = EdgeFilter2.SampleClampedEdges4(source, width, height, 0, 0);
    destination[width - 1] = EdgeFilter2.SampleClampedEdges4(source, width, height, width - 1, 0);
  }

  private static unsafe uint SampleClampedEdges4(uint* source, int width, int height, int x, int y)
  {
    // Neighbour indices are clamped to the image, so an edge pixel reuses itself in place of a
    // missing neighbour. For example, with width 1, left = right = 0.
    int left = x > 0 ? x - 1 : 0;
    int right = x < width - 1 ? x + 1 : width - 1;
    int top = y > 0 ? y - 1 : 0;
    int bottom = y < height - 1 ? y + 1 : height - 1;
    byte* topRow = (byte*) (source + top * width);
    byte* middleRow = (byte*) (source + y * width);
    byte* bottomRow = (byte*) (source + bottom * width);
    // Shifting by 2 turns a pixel index into a byte offset, because each pixel is 4 bytes.
    return EdgeFilter2.CombineEdges4(topRow + (left << 2), topRow + (x << 2), topRow + (right << 2), middleRow + (left << 2), middleRow + (right << 2), bottomRow + (left << 2), bottomRow + (x << 2), bottomRow + (right << 2));
  }

  private static unsafe uint CombineEdges4(byte* topLeft, byte* topCenter, byte* topRight, byte* middleLeft, byte* middleRight, byte* bottomLeft, byte* bottomCenter, byte* bottomRight)
  {
    uint result = 0U;
    byte* resultBytes = (byte*) &result;
    // Each of the four bytes of the pixel is filtered on its own, in memory order.
    for (int channel = 0; channel < 4; ++channel)
    {
      int tl = (int) topLeft[channel];
      int tc = (int) topCenter[channel];
      int tr = (int) topRight[channel];
      int ml = (int) middleLeft[channel];
      int mr = (int) middleRight[channel];
      int bl = (int) bottomLeft[channel];
      int bc = (int) bottomCenter[channel];
      int br = (int) bottomRight[channel];
      // The first pair weights the outer cells by 3 and the middle cell by 26. A flat area gives
      // 0, and the largest magnitude is 32 * 255 = 8160.
      int gradientX = -(tl * 3) - tc * 26 - tr * 3 + bl * 3 + bc * 26 + br * 3;
      int gradientY = tl * 3 - tr * 3 + ml * 26 - mr * 26 + bl * 3 - br * 3;
      byte straight = EdgeFilter2.EdgeMagnitude4(gradientX, gradientY);
      // The same weights are rotated a quarter turn, so corners such as tl and br now carry 26.
      // The output keeps the larger of the straight and diagonal magnitudes.
      gradientX = -(tl * 26) - tc * 3 - ml * 3 + mr * 3 + bc * 3 + br * 26;
      gradientY = -(tc * 3) - tr * 26 + ml * 3 - mr * 3 + bl * 26 + bc * 3;
      byte diagonal = EdgeFilter2.EdgeMagnitude4(gradientX, gradientY);
      resultBytes[channel] = straight < diagonal ? diagonal : straight;
    }
    return result;
  }

  private static byte EdgeMagnitude4(int gradientX, int gradientY)
  {
    if (gradientX < 0)
      gradientX = -gradientX;
    if (gradientY < 0)
      gradientY = -gradientY;
    // The squared magnitudes come from SquareTable, so its indices reach up to 8160. The sum is
    // capped at 65535 before the square-root lookup, so every result fits in a byte.
    uint sum = ImageLookupTables.SquareTable[gradientX] + ImageLookupTables.SquareTable[gradientY];
    if ((int) sum >= (int) ushort.MaxValue)
      sum = (uint) ushort.MaxValue;
    return ImageLookupTables.SqrtByteTable[(int) sum];
  }
}
