internal sealed unsafe partial class SobelEdgeFilter3
{
 /// <summary>
 /// Splits the image into interior, side columns, top and bottom rows, and corners, so each
 /// destination index is written once. Every region still calls EdgePixel, which clamps its own
 /// neighbours. Both buffers are indexed up to width*height - 1.
 /// </summary>
 private static unsafe void ApplyEdgeFilter3(int width, int height, uint* source, uint* destination)
 {
  // Non-positive sizes or null buffers throw before any pixel is written.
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

  // interior pixels
  if (width >= 3 && height >= 3)
  {
   // Covers rows and columns 1 to n-2. For example, width 4 and height 3 writes indices 5 and 6.
   for (int y = 1; y < height - 1; y++)
   {
    for (int x = 1; x < width - 1; x++)
    {
     destination[y * width + x] = EdgePixel(source, width, height, x, y);
    }
   }
  }

  // left and right columns without the corners
  if (height >= 3)
  {
   if (width >= 2)
   {
    for (int y = 1; y < height - 1; y++)
    {
     destination[y * width] = EdgePixel(source, width, height, 0, y);
    }
    for (int y = 1; y < height - 1; y++)
    {
     destination[y * width + width - 1] = EdgePixel(source, width, height, width - 1, y);
    }
   }
   else
   {
    // With width 1 each row holds one pixel, so the row index y is also the array index.
    for (int y = 1; y < height - 1; y++)
    {
     destination[y] = EdgePixel(source, width, height, 0, y);
    }
   }
  }

  // top and bottom rows without the corners
  if (width >= 3)
  {
   if (height >= 2)
   {
    for (int x = 1; x < width - 1; x++)
    {
     destination[x] = EdgePixel(source, width, height, x, 0);
    }
    // The bottom row starts at width*height - width, which is the first index of row height-1.
    for (int x = 1; x < width - 1; x++)
    {
     destination[width * height - width + x] = EdgePixel(source, width, height, x, height - 1);
    }
   }
   else
   {
    // With height 1 only the top row exists, so a separate bottom-row loop would rewrite the same
    // pixels.
    for (int x = 1; x < width - 1; x++)
    {
     destination[x] = EdgePixel(source, width, height, x, 0);
    }
   }
  }

  // corners
  if (width >= 2 && height >= 2)
  {
   // Four distinct corners exist only when both sides are at least 2. Each case returns early so
   // the smaller shapes below are not written twice.
   destination[0] = EdgePixel(source, width, height, 0, 0);
   destination[width - 1] = EdgePixel(source, width, height, width - 1, 0);
   destination[width * height - width] = EdgePixel(source, width, height, 0, height - 1);
   destination[width * height - 1] = EdgePixel(source, width, height, width - 1, height - 1);
   return;
  }
  if (width == 1 && height == 1)
  {
   destination[0] = EdgePixel(source, width, height, 0, 0);
   return;
  }
  // A single column of height 2 or more has its ends at index 0 and index height-1.
  if (width == 1)
  {
   destination[0] = EdgePixel(source, width, height, 0, 0);
   destination[width * height - width] = EdgePixel(source, width, height, 0, height - 1);
   return;
  }
  // Only a single row of width 2 or more reaches here, and its ends are index 0 and index width-1.
  destination[0] = EdgePixel(source, width, height, 0, 0);
  destination[width - 1] = EdgePixel(source, width, height, width - 1, 0);
 }

 /// <summary>
 /// Builds two gradient pairs from the 3x3 byte-3 neighbourhood, one axis-aligned and one rotated
 /// 45 degrees, and keeps the larger result. The returned pixel has only byte 3 set.
 /// </summary>
 private static unsafe uint EdgePixel(uint* source, int width, int height, int x, int y)
 {
  int topLeft = AlphaAt(source, width, height, x - 1, y - 1);
  int top = AlphaAt(source, width, height, x, y - 1);
  int topRight = AlphaAt(source, width, height, x + 1, y - 1);
  int left = AlphaAt(source, width, height, x - 1, y);
  int right = AlphaAt(source, width, height, x + 1, y);
  int bottomLeft = AlphaAt(source, width, height, x - 1, y + 1);
  int bottom = AlphaAt(source, width, height, x, y + 1);
  int bottomRight = AlphaAt(source, width, height, x + 1, y + 1);

  // The first term is the bottom row minus the top row and the second is the left column minus the
  // right column, each weighted 3, 14, 3.
  byte straight = GradientMagnitude(
   -3 * topLeft - 14 * top - 3 * topRight + 3 * bottomLeft + 14 * bottom + 3 * bottomRight,
   3 * topLeft - 3 * topRight + 14 * left - 14 * right + 3 * bottomLeft - 3 * bottomRight);
  byte diagonal = GradientMagnitude(
   -14 * topLeft - 3 * top - 3 * left + 3 * right + 3 * bottom + 14 * bottomRight,
   -3 * top - 14 * topRight + 3 * left - 3 * right + 14 * bottomLeft + 3 * bottom);

  // The result goes to the same byte position that AlphaAt reads, and the other three bytes stay
  // zero.
  uint pixel = 0u;
  ((byte*)&pixel)[3] = straight >= diagonal ? straight : diagonal;
  return pixel;
 }

 /// <summary>
 /// Clamping repeats the nearest edge pixel for out-of-range neighbours. For example, x = -1 reads
 /// column 0.
 /// </summary>
 private static unsafe byte AlphaAt(uint* source, int width, int height, int x, int y)
 {
  if (x < 0)
  {
   x = 0;
  }
  else if (x >= width)
  {
   x = width - 1;
  }
  if (y < 0)
  {
   y = 0;
  }
  else if (y >= height)
  {
   y = height - 1;
  }
  return ((byte*)(source + y * width + x))[3];
 }

 private static byte GradientMagnitude(int gradientX, int gradientY)
 {
  if (gradientX < 0)
  {
   gradientX = -gradientX;
  }
  if (gradientY < 0)
  {
   gradientY = -gradientY;
  }
  // Negated components index the first table, and the combined value is capped at 65535 before
  // indexing the second table.
  uint sum = (uint)(ImageLookupTables.SquareTable[gradientX] + ImageLookupTables.SquareTable[gradientY]);
  if (sum > 65535u)
  {
   sum = 65535u;
  }
  return ImageLookupTables.SqrtByteTable[(int)sum];
 }
}
