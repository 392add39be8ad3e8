internal sealed partial class SobelEdgeFilter3 {
  /// <summary>
  /// Computes an edge magnitude for every pixel of a width-by-height image stored row by row,
  /// writing pixel (x, y) to target[y * width + x]. Any neighbour outside the image is replaced by
  /// the nearest pixel inside it, so borders and tiny images each need their own cases. The code
  /// reads and writes up to index width * height - 1, so both buffers must hold at least that many
  /// uints.
  /// </summary>
  private static unsafe void ApplySobel(int width, int height, uint* source, uint* target) {
    if (width < 1) {
      throw new InvalidArgumentException();
    }
    if (height < 1) {
      throw new InvalidArgumentException();
    }
    if (source == null) {
      throw new InvalidArgumentException();
    }
    if (target == null) {
      throw new InvalidArgumentException();
    }
    // Interior pixels have all eight neighbours; above, row and below point at the starts of rows
    // y-1, y and y+1.
    if (width >= 3 && height >= 3) {
      for (int y = 1; y < height - 1; y++) {
        uint* above = source + (y - 1) * width;
        uint* row = above + width;
        uint* below = row + width;
        uint* output = target + y * width;
        for (int x = 1; x < width - 1; x++) {
          output[x] = ComputeEdge(above + x - 1, above + x, above + x + 1, row + x - 1, row + x + 1, below + x - 1, below + x, below + x + 1);
        }
      }
    }
    // Left and right columns without corners: the missing column x-1 (or x+1) is replaced by the
    // column itself, so its pointers repeat.
    if (height >= 3) {
      if (width >= 2) {
        for (int y = 1; y < height - 1; y++) {
          uint* above = source + (y - 1) * width;
          uint* row = above + width;
          uint* below = row + width;
          target[y * width] = ComputeEdge(above, above, above + 1, row, row + 1, below, below, below + 1);
        }
        for (int y = 1; y < height - 1; y++) {
          // This points at the last pixel of row y-1, so row and below are the last pixels of rows
          // y and y+1.
          uint* above = source + y * width - 1;
          uint* row = above + width;
          uint* below = row + width;
          target[(y + 1) * width - 1] = ComputeEdge(above - 1, above, above, row - 1, row, below - 1, below, below);
        }
      } else {
        // A one-pixel-wide image has every column equal, so the horizontal gradient is zero and
        // only the vertical one counts.
        for (int y = 1; y < height - 1; y++) {
          uint* above = source + y - 1;
          uint* row = above + 1;
          uint* below = row + 1;
          target[y] = ComputeEdge(above, above, above, row, row, below, below, below);
        }
      }
    }
    // Top and bottom rows without corners: the missing row above or below is replaced by the edge
    // row itself.
    if (width >= 3) {
      if (height >= 2) {
        uint* top = source;
        uint* next = source + width;
        for (int x = 1; x < width - 1; x++) {
          target[x] = ComputeEdge(top + x - 1, top + x, top + x + 1, top + x - 1, top + x + 1, next + x - 1, next + x, next + x + 1);
        }
        uint* previous = source + (height - 2) * width;
        uint* last = previous + width;
        uint* output = target + (height - 1) * width;
        for (int x = 1; x < width - 1; x++) {
          output[x] = ComputeEdge(previous + x - 1, previous + x, previous + x + 1, last + x - 1, last + x + 1, last + x - 1, last + x, last + x + 1);
        }
      } else {
        // A one-pixel-high image repeats its only row three times, so the vertical gradient is
        // zero.
        for (int x = 1; x < width - 1; x++) {
          target[x] = ComputeEdge(source + x - 1, source + x, source + x + 1, source + x - 1, source + x + 1, source + x - 1, source + x, source + x + 1);
        }
      }
    }
    // Corners replicate both the edge row and the edge column; these four writes finish any image
    // of at least 2x2.
    if (width >= 2 && height >= 2) {
      uint* next = source + width;
      target[0] = ComputeEdge(source, source, source + 1, source, source + 1, next, next, next + 1);

      uint* topEnd = source + width - 1;
      uint* nextEnd = topEnd + width;
      target[width - 1] = ComputeEdge(topEnd - 1, topEnd, topEnd, topEnd - 1, topEnd, nextEnd - 1, nextEnd, nextEnd);

      uint* previous = source + (height - 2) * width;
      uint* last = previous + width;
      target[(height - 1) * width] = ComputeEdge(previous, previous, previous + 1, last, last + 1, last, last, last + 1);

      uint* previousEnd = previous + width - 1;
      uint* lastEnd = last + width - 1;
      target[height * width - 1] = ComputeEdge(previousEnd - 1, previousEnd, previousEnd, lastEnd - 1, lastEnd, lastEnd - 1, lastEnd, lastEnd);
      return;
    }
    if (width == 1 && height == 1) {
      // All eight neighbours are the pixel itself, so both gradients are zero.
      target[0] = ComputeEdge(source, source, source, source, source, source, source, source);
      return;
    }
    if (width == 1) {
      uint* next = source + 1;
      target[0] = ComputeEdge(source, source, source, source, source, next, next, next);

      uint* previous = source + height - 2;
      uint* last = previous + 1;
      target[height - 1] = ComputeEdge(previous, previous, previous, last, last, last, last, last);
      return;
    }
    // Only height 1 with width of at least 2 reaches here: the two end pixels of the single row.
    uint* right = source + 1;
    target[0] = ComputeEdge(source, source, right, source, right, source, source, right);

    uint* end = source + width - 1;
    uint* beforeEnd = end - 1;
    target[width - 1] = ComputeEdge(beforeEnd, end, end, beforeEnd, end, beforeEnd, end, end);
  }

  /// <summary>
  /// Reads byte 3 of each neighbour, which is the most significant byte on little-endian platforms.
  /// It weights the neighbours 3, 8, 3 in two directions and returns the clamped gradient magnitude
  /// in byte 3 of an otherwise zero result.
  /// </summary>
  private static unsafe uint ComputeEdge(uint* topLeft, uint* top, uint* topRight, uint* left, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight) {
    int topLeftValue = ((byte*)topLeft)[3];
    int topValue = ((byte*)top)[3];
    int topRightValue = ((byte*)topRight)[3];
    int leftValue = ((byte*)left)[3];
    int rightValue = ((byte*)right)[3];
    int bottomLeftValue = ((byte*)bottomLeft)[3];
    int bottomValue = ((byte*)bottom)[3];
    int bottomRightValue = ((byte*)bottomRight)[3];

    // Bottom row minus top row; with byte values each absolute gradient is at most 14 * 255 =
    // 3570.
    int vertical = -3 * topLeftValue - 8 * topValue - 3 * topRightValue + 3 * bottomLeftValue + 8 * bottomValue + 3 * bottomRightValue;
    int horizontal = 3 * topLeftValue - 3 * topRightValue + 8 * leftValue - 8 * rightValue + 3 * bottomLeftValue - 3 * bottomRightValue;
    if (vertical < 0) {
      vertical = -vertical;
    }
    if (horizontal < 0) {
      horizontal = -horizontal;
    }

    uint sum = ImageLookupTables.SquareTable[vertical] + ImageLookupTables.SquareTable[horizontal];
    // The mask is -1 when sum is below 65535 and 0 otherwise. For example, 70000 gives mask 0 and
    // is clamped to 65535, while 100 gives mask -1 and passes through unchanged.
    int mask = ((int)sum - 65535) >> 31;
    sum = (uint)(~mask & 65535) | (uint)mask & sum;

    uint result = 0U;
    ((byte*)&result)[3] = ImageLookupTables.SqrtByteTable[(int)sum];
    return result;
  }
}
