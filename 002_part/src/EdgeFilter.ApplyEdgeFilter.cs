internal sealed partial class EdgeFilter {
  /// <summary>
  /// Applies a 3×3 sharpening-style kernel to a width×height image of 32-bit pixels, one byte
  /// channel at a time. The kernel weights the centre sample by 15 and each of the eight neighbours
  /// by −1. Samples past an image border are taken from the nearest row or column inside the image.
  /// The result goes to target, or to a temporary page-rounded buffer when target is null. It is
  /// copied into source when copyBack is set or a temporary buffer was used. Invalid sizes or a
  /// null source throw IndexFault; any other failure is rethrown as FormatFault.
  /// </summary>
  private static unsafe void ApplyEdgeFilter(int width, int height, uint* source, uint* target, bool copyBack) {
    int count = 0;
    uint pixel = 0;
    // Byte view of the local pixel: the three computed channels and the alpha byte are written
    // through it at offsets 0 to 3, then the whole uint is stored in one write.
    byte* pixelBytes = null;
    uint* dest = null;
    int mask = 0;
    // The nine pointers address the byte of one channel in each cell of the 3×3 neighbourhood,
    // named by position relative to the output pixel; each section of the method aims them at
    // different source pixels.
    byte* top = null;
    byte* center = null;
    byte* left = null;
    byte* right = null;
    byte* bottomRight = null;
    byte* bottom = null;
    byte* bottomLeft = null;
    byte* topLeft = null;
    byte* topRight = null;
    int blue = 0;
    int green = 0;
    int red = 0;
    // Temporary output storage, only allocated when the caller passes no target; it is disposed
    // both on the normal path and in the catch block.
    NativeBuffer buffer = null;
    uint* output = null;
    // These argument checks sit outside the try, so IndexFault reaches the caller directly rather
    // than being wrapped in FormatFault.
    if (width < 1) {
      throw new IndexFault();
    }

    if (height < 1) {
      throw new IndexFault();
    }

    if (source == null) {
      throw new IndexFault();
    }

    try {
      // Total pixel count; it is used both to size the temporary buffer and as the length of the
      // final copy back into source.
      count = width * height;
      if (target == null) {
        // Rounds the byte size (count × 4) up to a whole multiple of 4096: for 1000 pixels, 4000
        // bytes gives 4000 >> 12 << 12 = 0, which differs from 4000, so 0 + 4096 = 4096 is
        // requested; 2048 pixels give exactly 8192, which is kept as is.
        buffer = BufferAllocator.dhx((int) (((long) (count << 2) >> 12) << 12 == (long) (count << 2) ? (long) (count << 2) : ((long) (count << 2) >> 12 << 12) + 4096L), false);
        // Thrown inside the try, so the caller sees it wrapped in FormatFault.
        if (buffer == null) {
          throw new EmptyFault();
        }

        // The buffer's memory is treated as an array of count uint pixels laid out in the same
        // order as source.
        output = (uint*) buffer.dhc;
      } else {
        output = target;
      }

      // Later sections reuse this alias; pixel is rebuilt completely for every output value, so
      // nothing carries over between pixels.
      pixelBytes = (byte*) &pixel;
      // Interior pass: every pixel with a full 3×3 neighbourhood, that is rows 1 to height−2 and
      // columns 1 to width−2. The later sections fill the border, so each output pixel is written
      // exactly once.
      if (width >= 3 && height >= 3) {
        // The first interior output is row 1, column 1.
        dest = output + width + 1;
        // Neighbour pointers start at rows 0, 1 and 2, columns 0, 1 and 2 of source; a row is
        // width × 4 bytes and a pixel is 4 bytes.
        topLeft = (byte*) source;
        left = topLeft + (width << 2);
        bottomLeft = left + (width << 2);
        top = topLeft + 4;
        center = left + 4;
        bottom = bottomLeft + 4;
        topRight = top + 4;
        right = center + 4;
        bottomRight = bottom + 4;
        // Each row produces width−2 outputs, so for a 5×4 image this runs two rows of three pixels
        // each.
        for (int row = 0; row < height - 2; ++row) {
          for (int column = 0; column < width - 2; ++column) {
            // Kernel sum for channel byte 0: 15 × centre minus the eight neighbours. For a centre
            // of 100 with all neighbours 10 the sum is 1500 − 80 = 1420. A dark centre in bright
            // surroundings can go negative, and a bright centre in dark surroundings can reach 15
            // × 255 = 3825.
            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
            // Clamps below at zero without branching: for a negative sum, blue >> 31 is −1 and its
            // complement is 0, so −20 becomes 0; non-negative sums pass unchanged.
            blue = ~(blue >> 31) & blue;
            // Arithmetic shift of 1785 − blue gives −1 (all bits set) only when blue exceeds 1785,
            // otherwise 0. Subtraction binds before the shift.
            mask = 1785 - blue >> 31;
            // Selects 1785 when the mask is set and blue otherwise, so 2000 becomes 1785 and 500
            // stays 500. The index is then always 0..1785, where 1785 = 7 × 255 is the sum when
            // all nine samples are 255.
            blue = ~mask & blue | mask & 1785;
            *pixelBytes = LookupTables.D[blue];
            // Same kernel, clamp and table lookup for channel byte 1; the pointers stay on byte 0
            // of each pixel and the offset picks the channel.
            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
            green = ~(green >> 31) & green;
            mask = 1785 - green >> 31;
            green = ~mask & green | mask & 1785;
            *(pixelBytes + 1) = LookupTables.D[green];
            // Same again for channel byte 2; byte 3 of the result is forced to 255 rather than
            // filtered.
            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
            red = ~(red >> 31) & red;
            mask = 1785 - red >> 31;
            red = ~mask & red | mask & 1785;
            *(pixelBytes + 2) = LookupTables.D[red];
            *(pixelBytes + 3) = byte.MaxValue;
            *dest = pixel;
            // Slide the whole window one pixel right: dest advances by one uint, the byte pointers
            // by 4 bytes.
            dest = dest + 1;
            topLeft = topLeft + 4;
            left = left + 4;
            bottomLeft = bottomLeft + 4;
            top = top + 4;
            center = center + 4;
            bottom = bottom + 4;
            topRight = topRight + 4;
            right = right + 4;
            bottomRight = bottomRight + 4;
          }

          // After width−2 steps the window's left column sits at column width−2; skipping two more
          // pixels wraps every pointer to column 0 of the next row, and dest to column 1 of its
          // next row.
          dest = dest + 2;
          topLeft = topLeft + 8;
          left = left + 8;
          bottomLeft = bottomLeft + 8;
          top = top + 8;
          center = center + 8;
          bottom = bottom + 8;
          topRight = topRight + 8;
          right = right + 8;
          bottomRight = bottomRight + 8;
        }
      }

      // Left and right border columns, excluding the corner rows 0 and height−1, which are handled
      // later.
      if (height >= 3) {
        // With width ≥ 2 a left and a right neighbour column both exist, so only the column
        // outside the image needs replicating.
        if (width >= 2) {
          // Row 1, column 0 of the output.
          dest = output + width;
          // The missing column −1 is filled from column 0: each left-side pointer equals its
          // centre-column pointer.
          topLeft = (byte*) source;
          left = topLeft + (width << 2);
          bottomLeft = left + (width << 2);
          top = topLeft;
          center = left;
          bottom = bottomLeft;
          topRight = top + 4;
          right = center + 4;
          bottomRight = bottom + 4;
          // One output per row for rows 1 to height−2, walking straight down.
          for (int row = 0; row < height - 2; ++row) {
            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
            blue = ~(blue >> 31) & blue;
            mask = 1785 - blue >> 31;
            blue = ~mask & blue | mask & 1785;
            *pixelBytes = LookupTables.D[blue];
            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
            green = ~(green >> 31) & green;
            mask = 1785 - green >> 31;
            green = ~mask & green | mask & 1785;
            *(pixelBytes + 1) = LookupTables.D[green];
            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
            red = ~(red >> 31) & red;
            mask = 1785 - red >> 31;
            red = ~mask & red | mask & 1785;
            *(pixelBytes + 2) = LookupTables.D[red];
            *(pixelBytes + 3) = byte.MaxValue;
            *dest = pixel;
            // Step one image row down; the pointers are rebuilt so the left-side ones keep
            // aliasing the centre column.
            dest = dest + width;
            topLeft = topLeft + (width << 2);
            left = left + (width << 2);
            bottomLeft = bottomLeft + (width << 2);
            top = topLeft;
            center = left;
            bottom = bottomLeft;
            topRight = top + 4;
            right = center + 4;
            bottomRight = bottom + 4;
          }

          // Row 1, last column of the output: 2 × width − 1 pixels from the start.
          dest = output + (width << 1) - 1;
          // Last pixel of row 0; the missing column width is replicated from the last column.
          topRight = (byte*) (source + width) - 4;
          right = topRight + (width << 2);
          bottomRight = right + (width << 2);
          top = topRight;
          center = right;
          bottom = bottomRight;
          // Only the left-side pointers reach one pixel back into a real column.
          topLeft = top - 4;
          left = center - 4;
          bottomLeft = bottom - 4;
          for (int row = 0; row < height - 2; ++row) {
            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
            blue = ~(blue >> 31) & blue;
            mask = 1785 - blue >> 31;
            blue = ~mask & blue | mask & 1785;
            *pixelBytes = LookupTables.D[blue];
            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
            green = ~(green >> 31) & green;
            mask = 1785 - green >> 31;
            green = ~mask & green | mask & 1785;
            *(pixelBytes + 1) = LookupTables.D[green];
            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
            red = ~(red >> 31) & red;
            mask = 1785 - red >> 31;
            red = ~mask & red | mask & 1785;
            *(pixelBytes + 2) = LookupTables.D[red];
            *(pixelBytes + 3) = byte.MaxValue;
            *dest = pixel;
            dest = dest + width;
            topRight = topRight + (width << 2);
            right = right + (width << 2);
            bottomRight = bottomRight + (width << 2);
            top = topRight;
            center = right;
            bottom = bottomRight;
            topLeft = top - 4;
            left = center - 4;
            bottomLeft = bottom - 4;
          }
        } else {
          // Single-column image of height ≥ 3: output rows 1 to height−2.
          dest = output + 1;
          topLeft = (byte*) source;
          // With width 1 the next pixel in memory is the next row, so +4 bytes moves down one row.
          left = topLeft + 4;
          bottomLeft = left + 4;
          top = topLeft;
          center = left;
          bottom = bottomLeft;
          // All three columns alias the same one, so each output depends only on its vertical
          // neighbours.
          topRight = top;
          right = center;
          bottomRight = bottom;
          for (int row = 0; row < height - 2; ++row) {
            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
            blue = ~(blue >> 31) & blue;
            mask = 1785 - blue >> 31;
            blue = ~mask & blue | mask & 1785;
            *pixelBytes = LookupTables.D[blue];
            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
            green = ~(green >> 31) & green;
            mask = 1785 - green >> 31;
            green = ~mask & green | mask & 1785;
            *(pixelBytes + 1) = LookupTables.D[green];
            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
            red = ~(red >> 31) & red;
            mask = 1785 - red >> 31;
            red = ~mask & red | mask & 1785;
            *(pixelBytes + 2) = LookupTables.D[red];
            *(pixelBytes + 3) = byte.MaxValue;
            *dest = pixel;
            dest = dest + 1;
            topLeft = topLeft + 4;
            left = left + 4;
            bottomLeft = bottomLeft + 4;
            top = topLeft;
            center = left;
            bottom = bottomLeft;
            topRight = top;
            right = center;
            bottomRight = bottom;
          }
        }
      }

      // Top and bottom border rows, excluding the corner columns 0 and width−1.
      if (width >= 3) {
        if (height >= 2) {
          // Row 0, column 1 of the output.
          dest = output + 1;
          // The missing row −1 is filled from row 0: top-side pointers equal their centre-row
          // pointers, and the bottom side reads row 1.
          topLeft = (byte*) source;
          left = topLeft;
          bottomLeft = left + (width << 2);
          top = topLeft + 4;
          center = top;
          bottom = bottomLeft + 4;
          topRight = top + 4;
          right = topRight;
          bottomRight = bottom + 4;
          // One output for each column 1 to width−2 of row 0.
          for (int column = 0; column < width - 2; ++column) {
            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
            blue = ~(blue >> 31) & blue;
            mask = 1785 - blue >> 31;
            blue = ~mask & blue | mask & 1785;
            *pixelBytes = LookupTables.D[blue];
            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
            green = ~(green >> 31) & green;
            mask = 1785 - green >> 31;
            green = ~mask & green | mask & 1785;
            *(pixelBytes + 1) = LookupTables.D[green];
            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
            red = ~(red >> 31) & red;
            mask = 1785 - red >> 31;
            red = ~mask & red | mask & 1785;
            *(pixelBytes + 2) = LookupTables.D[red];
            *(pixelBytes + 3) = byte.MaxValue;
            *dest = pixel;
            dest = dest + 1;
            topLeft = topLeft + 4;
            left = topLeft;
            bottomLeft = bottomLeft + 4;
            // All pointers are recomputed from topLeft and bottomLeft, so the top row keeps
            // aliasing the centre row.
            top = topLeft + 4;
            center = top;
            bottom = bottomLeft + 4;
            topRight = top + 4;
            right = topRight;
            bottomRight = bottom + 4;
          }

          // Last row, column 1 of the output.
          dest = output + width * height - width + 1;
          // Start of row height−2; the centre row is height−1 and the missing row below is
          // replicated from it.
          topLeft = (byte*) (source + width * height - (width << 1));
          left = topLeft + (width << 2);
          bottomLeft = left;
          top = topLeft + 4;
          center = left + 4;
          bottom = center;
          topRight = top + 4;
          right = center + 4;
          bottomRight = right;
          for (int column = 0; column < width - 2; ++column) {
            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
            blue = ~(blue >> 31) & blue;
            mask = 1785 - blue >> 31;
            blue = ~mask & blue | mask & 1785;
            *pixelBytes = LookupTables.D[blue];
            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
            green = ~(green >> 31) & green;
            mask = 1785 - green >> 31;
            green = ~mask & green | mask & 1785;
            *(pixelBytes + 1) = LookupTables.D[green];
            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
            red = ~(red >> 31) & red;
            mask = 1785 - red >> 31;
            red = ~mask & red | mask & 1785;
            *(pixelBytes + 2) = LookupTables.D[red];
            *(pixelBytes + 3) = byte.MaxValue;
            *dest = pixel;
            dest = dest + 1;
            topLeft = topLeft + 4;
            left = left + 4;
            bottomLeft = left;
            top = topLeft + 4;
            center = left + 4;
            bottom = center;
            topRight = top + 4;
            right = center + 4;
            bottomRight = right;
          }
        } else {
          // Single-row image of width ≥ 3: output columns 1 to width−2, with all three rows
          // aliasing row 0.
          dest = output + 1;
          // Only the horizontal neighbours differ, so each output depends on the pixel and its
          // left and right samples.
          topLeft = (byte*) source;
          left = topLeft;
          bottomLeft = left;
          top = topLeft + 4;
          center = top;
          bottom = center;
          topRight = top + 4;
          right = topRight;
          bottomRight = right;
          for (int column = 0; column < width - 2; ++column) {
            blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
            blue = ~(blue >> 31) & blue;
            mask = 1785 - blue >> 31;
            blue = ~mask & blue | mask & 1785;
            *pixelBytes = LookupTables.D[blue];
            green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
            green = ~(green >> 31) & green;
            mask = 1785 - green >> 31;
            green = ~mask & green | mask & 1785;
            *(pixelBytes + 1) = LookupTables.D[green];
            red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
            red = ~(red >> 31) & red;
            mask = 1785 - red >> 31;
            red = ~mask & red | mask & 1785;
            *(pixelBytes + 2) = LookupTables.D[red];
            *(pixelBytes + 3) = byte.MaxValue;
            *dest = pixel;
            dest = dest + 1;
            topLeft = topLeft + 4;
            left = topLeft;
            bottomLeft = left;
            top = topLeft + 4;
            center = top;
            bottom = center;
            topRight = top + 4;
            right = topRight;
            bottomRight = right;
          }
        }
      }

      // Four corners of an image at least 2 × 2. For exactly 2 × 2, these four writes are the
      // whole output, since every earlier section was skipped.
      if (width >= 2 && height >= 2) {
        // Top-left corner: row −1 and column −1 are both replicated from row 0 and column 0.
        dest = output;
        topLeft = (byte*) source;
        left = topLeft;
        bottomLeft = left + (width << 2);
        top = topLeft;
        center = top;
        bottom = bottomLeft;
        topRight = top + 4;
        right = topRight;
        bottomRight = bottom + 4;
        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
        blue = ~(blue >> 31) & blue;
        mask = 1785 - blue >> 31;
        blue = ~mask & blue | mask & 1785;
        *pixelBytes = LookupTables.D[blue];
        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
        green = ~(green >> 31) & green;
        mask = 1785 - green >> 31;
        green = ~mask & green | mask & 1785;
        *(pixelBytes + 1) = LookupTables.D[green];
        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
        red = ~(red >> 31) & red;
        mask = 1785 - red >> 31;
        red = ~mask & red | mask & 1785;
        *(pixelBytes + 2) = LookupTables.D[red];
        *(pixelBytes + 3) = byte.MaxValue;
        *dest = pixel;
        // Top-right corner: last pixel of row 0, with the missing column and row replicated from
        // the last column and row 0.
        dest = output + width - 1;
        topRight = (byte*) (source + width) - 4;
        right = topRight;
        bottomRight = right + (width << 2);
        top = topRight;
        center = top;
        bottom = bottomRight;
        topLeft = top - 4;
        left = topLeft;
        bottomLeft = bottom - 4;
        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
        blue = ~(blue >> 31) & blue;
        mask = 1785 - blue >> 31;
        blue = ~mask & blue | mask & 1785;
        *pixelBytes = LookupTables.D[blue];
        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
        green = ~(green >> 31) & green;
        mask = 1785 - green >> 31;
        green = ~mask & green | mask & 1785;
        *(pixelBytes + 1) = LookupTables.D[green];
        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
        red = ~(red >> 31) & red;
        mask = 1785 - red >> 31;
        red = ~mask & red | mask & 1785;
        *(pixelBytes + 2) = LookupTables.D[red];
        *(pixelBytes + 3) = byte.MaxValue;
        *dest = pixel;
        // Bottom-left corner: the centre row is height−1, the row above is height−2, and column −1
        // and the missing row below are replicated.
        dest = output + width * height - width;
        topLeft = (byte*) (source + width * height - (width << 1));
        left = topLeft + (width << 2);
        bottomLeft = left;
        top = topLeft;
        center = left;
        bottom = center;
        topRight = top + 4;
        right = center + 4;
        bottomRight = right;
        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
        blue = ~(blue >> 31) & blue;
        mask = 1785 - blue >> 31;
        blue = ~mask & blue | mask & 1785;
        *pixelBytes = LookupTables.D[blue];
        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
        green = ~(green >> 31) & green;
        mask = 1785 - green >> 31;
        green = ~mask & green | mask & 1785;
        *(pixelBytes + 1) = LookupTables.D[green];
        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
        red = ~(red >> 31) & red;
        mask = 1785 - red >> 31;
        red = ~mask & red | mask & 1785;
        *(pixelBytes + 2) = LookupTables.D[red];
        *(pixelBytes + 3) = byte.MaxValue;
        *dest = pixel;
        // Bottom-right corner: the last pixel of the image, with the window reaching back one row
        // and one column.
        dest = output + width * height - 1;
        topRight = (byte*) (source + width * height - width) - 4;
        right = topRight + (width << 2);
        bottomRight = right;
        top = topRight;
        center = right;
        bottom = center;
        topLeft = top - 4;
        left = center - 4;
        bottomLeft = left;
        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
        blue = ~(blue >> 31) & blue;
        mask = 1785 - blue >> 31;
        blue = ~mask & blue | mask & 1785;
        *pixelBytes = LookupTables.D[blue];
        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
        green = ~(green >> 31) & green;
        mask = 1785 - green >> 31;
        green = ~mask & green | mask & 1785;
        *(pixelBytes + 1) = LookupTables.D[green];
        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
        red = ~(red >> 31) & red;
        mask = 1785 - red >> 31;
        red = ~mask & red | mask & 1785;
        *(pixelBytes + 2) = LookupTables.D[red];
        *(pixelBytes + 3) = byte.MaxValue;
        *dest = pixel;
      } else if (width == 1 && height == 1) {
        // A 1 × 1 image: all nine pointers alias the one pixel, so each channel sum is 15c − 8c =
        // 7c. For c = 100 that gives index 700, and it never exceeds 1785.
        dest = output;
        topLeft = (byte*) source;
        left = topLeft;
        bottomLeft = left;
        top = topLeft;
        center = top;
        bottom = center;
        topRight = top;
        right = topRight;
        bottomRight = right;
        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
        blue = ~(blue >> 31) & blue;
        mask = 1785 - blue >> 31;
        blue = ~mask & blue | mask & 1785;
        *pixelBytes = LookupTables.D[blue];
        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
        green = ~(green >> 31) & green;
        mask = 1785 - green >> 31;
        green = ~mask & green | mask & 1785;
        *(pixelBytes + 1) = LookupTables.D[green];
        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
        red = ~(red >> 31) & red;
        mask = 1785 - red >> 31;
        red = ~mask & red | mask & 1785;
        *(pixelBytes + 2) = LookupTables.D[red];
        *(pixelBytes + 3) = byte.MaxValue;
        *dest = pixel;
      } else if (width == 1) {
        // A single column of height ≥ 2: only its first and last pixels remain; any middle rows
        // came from the width == 1 strip pass.
        dest = output;
        topLeft = (byte*) source;
        left = topLeft;
        // +4 bytes is row 1 here, so the top pixel sees itself above and row 1 below.
        bottomLeft = left + 4;
        top = topLeft;
        center = top;
        bottom = bottomLeft;
        topRight = top;
        right = center;
        bottomRight = bottom;
        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
        blue = ~(blue >> 31) & blue;
        mask = 1785 - blue >> 31;
        blue = ~mask & blue | mask & 1785;
        *pixelBytes = LookupTables.D[blue];
        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
        green = ~(green >> 31) & green;
        mask = 1785 - green >> 31;
        green = ~mask & green | mask & 1785;
        *(pixelBytes + 1) = LookupTables.D[green];
        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
        red = ~(red >> 31) & red;
        mask = 1785 - red >> 31;
        red = ~mask & red | mask & 1785;
        *(pixelBytes + 2) = LookupTables.D[red];
        *(pixelBytes + 3) = byte.MaxValue;
        *dest = pixel;
        // With width 1 this is pixel height−1. The window reads row height−2 above and replicates
        // the last row below.
        dest = output + width * height - width;
        topLeft = (byte*) (source + width * height - (width << 1));
        left = topLeft + 4;
        bottomLeft = left;
        top = topLeft;
        center = left;
        bottom = center;
        topRight = top;
        right = center;
        bottomRight = right;
        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
        blue = ~(blue >> 31) & blue;
        mask = 1785 - blue >> 31;
        blue = ~mask & blue | mask & 1785;
        *pixelBytes = LookupTables.D[blue];
        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
        green = ~(green >> 31) & green;
        mask = 1785 - green >> 31;
        green = ~mask & green | mask & 1785;
        *(pixelBytes + 1) = LookupTables.D[green];
        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
        red = ~(red >> 31) & red;
        mask = 1785 - red >> 31;
        red = ~mask & red | mask & 1785;
        *(pixelBytes + 2) = LookupTables.D[red];
        *(pixelBytes + 3) = byte.MaxValue;
        *dest = pixel;
      } else {
        // A single row of width ≥ 2: only its two end pixels remain; any middle columns came from
        // the height == 1 row pass.
        dest = output;
        topLeft = (byte*) source;
        left = topLeft;
        bottomLeft = left;
        top = topLeft;
        center = top;
        bottom = center;
        topRight = top + 4;
        right = topRight;
        bottomRight = right;
        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
        blue = ~(blue >> 31) & blue;
        mask = 1785 - blue >> 31;
        blue = ~mask & blue | mask & 1785;
        *pixelBytes = LookupTables.D[blue];
        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
        green = ~(green >> 31) & green;
        mask = 1785 - green >> 31;
        green = ~mask & green | mask & 1785;
        *(pixelBytes + 1) = LookupTables.D[green];
        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
        red = ~(red >> 31) & red;
        mask = 1785 - red >> 31;
        red = ~mask & red | mask & 1785;
        *(pixelBytes + 2) = LookupTables.D[red];
        *(pixelBytes + 3) = byte.MaxValue;
        *dest = pixel;
        // Rightmost pixel of the row; the missing column to the right is replicated from it.
        dest = output + width - 1;
        topRight = (byte*) (source + width) - 4;
        right = topRight;
        bottomRight = right;
        top = topRight;
        center = top;
        bottom = center;
        topLeft = top - 4;
        left = topLeft;
        bottomLeft = left;
        blue = -*topLeft + -*top + -*topRight + -*left + ((*center << 4) - *center) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
        blue = ~(blue >> 31) & blue;
        mask = 1785 - blue >> 31;
        blue = ~mask & blue | mask & 1785;
        *pixelBytes = LookupTables.D[blue];
        green = -*(topLeft + 1) + -*(top + 1) + -*(topRight + 1) + -*(left + 1) + ((*(center + 1) << 4) - *(center + 1)) + -*(right + 1) + -*(bottomLeft + 1) + -*(bottom + 1) + -*(bottomRight + 1);
        green = ~(green >> 31) & green;
        mask = 1785 - green >> 31;
        green = ~mask & green | mask & 1785;
        *(pixelBytes + 1) = LookupTables.D[green];
        red = -*(topLeft + 2) + -*(top + 2) + -*(topRight + 2) + -*(left + 2) + ((*(center + 2) << 4) - *(center + 2)) + -*(right + 2) + -*(bottomLeft + 2) + -*(bottom + 2) + -*(bottomRight + 2);
        red = ~(red >> 31) & red;
        mask = 1785 - red >> 31;
        red = ~mask & red | mask & 1785;
        *(pixelBytes + 2) = LookupTables.D[red];
        *(pixelBytes + 3) = byte.MaxValue;
        *dest = pixel;
      }

      // Neighbours were read only from source while results went to output, so source is
      // overwritten only after every pixel is computed. When a temporary buffer was used, this
      // copy is the only way the result reaches the caller.
      if (copyBack == true || buffer != null) {
        for (int index = 0; index < count; ++index) {
          *(source + index) = *(output + index);
        }
      }

      // Set to null after disposal, so the catch block does not dispose it a second time.
      if (buffer != null) {
        buffer.Dispose();
        buffer = null;
      }
    } catch (System.Exception ex) {
      // Any failure inside the try, including EmptyFault from a failed allocation, releases the
      // temporary buffer before rethrowing.
      if (buffer != null) {
        buffer.Dispose();
        buffer = null;
      }

      // The original exception is passed to FormatFault as an object, so callers only see
      // FormatFault from this region.
      throw new FormatFault((object) ex);
    }
  }
}
