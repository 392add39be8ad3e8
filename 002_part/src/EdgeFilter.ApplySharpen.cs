/*
 * Sharpens a 32-bit-per-pixel image with a 3x3 kernel that weights the centre pixel by 9 and each
 * of its eight neighbours by -1, on each of the first three bytes of every pixel, clamping each
 * sum to 0..255 and always setting the fourth output byte to 255. The interior is filtered first,
 * then the left and right columns, the top and bottom rows, and finally the corners or the
 * single-row and single-column cases. Border pixels reuse their own row or column wherever a
 * neighbour would fall outside the image. Results go to a caller-supplied target or, if none is
 * given, to a temporary pooled block that is copied back into the source and released. All pixel
 * reads come from the source and all writes go to the result, so the order of the passes does not
 * change the output.
 */
using System;

internal sealed partial class EdgeFilter {
  /// <summary>
  /// The pixels array must hold width * height four-byte pixels, and a non-null target must hold
  /// the same count. With a null target the source is always overwritten with the result. With a
  /// target, the source is overwritten only when writeBack is true; otherwise the target alone
  /// holds the result. Because the kernel weights sum to 1, a flat area keeps its values: all nine
  /// bytes equal to 50 give 450 - 400 = 50.
  /// </summary>
  private static unsafe void ApplySharpen(int width, int height, uint* pixels, uint* target, bool writeBack) {
    // These checks run before the try block, so their faults are thrown as they are and not
    // wrapped in LookupMissException.
    if (width < 1) {
      throw new InvalidArgumentException();
    }
    if (height < 1) {
      throw new InvalidArgumentException();
    }
    if ((IntPtr)pixels == IntPtr.Zero) {
      throw new InvalidArgumentException();
    }
    // Kept outside the try so the catch block can see it and dispose of a block that was allocated
    // before a later step failed.
    PooledBlock buffer = null;
    try {
      // This is the pixel count. It is reused for the final copy-back loop, and it sets how many
      // pixels the scratch block must hold.
      int count = width * height;
      uint* result;
      if ((IntPtr)target == IntPtr.Zero) {
        // Rounds the byte size count * 4 up to a whole multiple of 4096. For count = 1000, 4000 >>
        // 12 << 12 is 0, which differs from 4000, so the size is 0 + 4096 = 4096. For count = 1024
        // the product is exactly 4096, so it is kept as it is.
        int size = (count << 2) >> 12 << 12 == (count << 2) ? count << 2 : ((count << 2) >> 12 << 12) + 4096;
        buffer = BlockAllocator.AllocateStandardBytes(size, false);
        if (buffer == null) {
          // Thrown inside the try, so the caller sees it wrapped in LookupMissException.
          throw new AbortException();
        }
        // The kernel reads neighbours from pixels while it writes results. Writing into pixels
        // directly would let already-sharpened values feed later windows, so the output needs
        // separate memory until the copy-back below.
        result = (uint*)buffer.baseAddress;
      } else {
        result = target;
      }
      // Each output pixel is assembled byte by byte in this local and then stored with a single
      // four-byte write. Byte k of the output is built from byte k of the input, so channel
      // positions are kept whatever the machine's byte order.
      uint packed = 0;
      byte* channels = (byte*)(&packed);
      // Interior pass: every pixel that has all eight real neighbours, that is, rows 1..height-2
      // and columns 1..width-2. It needs at least a 3x3 image.
      if (width >= 3 && height >= 3) {
        // Starts the output at row 1, column 1, the centre of the first full 3x3 window.
        uint* output = result + width + 1;
        // The nine byte pointers cover a 3x3 window: the rows are pixels, pixels + one row and
        // pixels + two rows (width << 2 bytes each), and the columns step by 4 bytes. They all
        // move together, so the window slides one pixel at a time.
        byte* upLeft = (byte*)pixels, left = upLeft + (width << 2), downLeft = left + (width << 2);
        byte* up = upLeft + 4, center = left + 4, down = downLeft + 4;
        byte* upRight = up + 4, right = center + 4, downRight = down + 4;
        int blue;
        for (int y = 0; y < height - 2; y += 1) {
          for (int x = 0; x < width - 2; x += 1) {
            // The centre byte is multiplied by 9 as (c << 3) + c, and the eight neighbours are
            // subtracted. The sum ranges from -2040 to 2295, so it fits in an int. For a centre of
            // 100 with all neighbours 90, the sum is 900 - 720 = 180.
            blue = -(*upLeft) + -(*up) +
                        -(*upRight) + -(*left) + ((*center << 3) + *center) +
                      -(*right) + -(*downLeft) + -(*down) + -(*downRight);
            // Branch-free clamp to zero. For a negative sum, blue >> 31 is -1, its complement is
            // 0, and the AND clears the value, so -20 becomes 0. A non-negative sum is ANDed with
            // -1 and stays as it is.
            blue &= ~(blue >> 31);
            // mask is -1 only when the value exceeds 255, because 255 - value is then negative.
            // The next line uses it to pick 255, so 300 becomes 255, while 180 gives mask 0 and
            // stays 180.
            int mask = (255 - blue) >> 31;
            blue = (~mask & blue) | (mask & 255);
            *channels = (byte)blue;

            int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                        -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                      -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
            green &= ~(green >> 31);
            mask = (255 - green) >> 31;
            green = (~mask & green) | (mask & 255);
            *(channels + 1) = (byte)green;

            int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                        -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                      -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
            red &= ~(red >> 31);
            mask = (255 - red) >> 31;
            red = (~mask & red) | (mask & 255);
            *(channels + 2) = (byte)red;

            *(channels + 3) = 255;
            *output = packed;

            output += 1;
            upLeft += 4;
            left += 4;
            downLeft += 4;
            up += 4;
            center += 4;
            down += 4;
            upRight += 4;
            right += 4;
            downRight += 4;
          }
          // After width - 2 steps the window's left column sits at column width - 2. Adding 8
          // bytes moves the window to column 0 of the next row, and adding 2 moves the output from
          // column width - 1 to column 1 of the next output row.
          output += 2;
          upLeft += 8;
          left += 8;
          downLeft += 8;
          up += 8;
          center += 8;
          down += 8;
          upRight += 8;
          right += 8;
          downRight += 8;
        }
      }
      // Left and right column pass for rows 1..height-2. With width of at least 2, each edge pixel
      // uses itself in place of its missing outer neighbours. With width 1, the else branch
      // filters the single column.
      if (height >= 3) {
        if (width >= 2) {
          // Output begins at row 1, column 0 and then moves down one row per step.
          uint* output = result + width;
          byte* upLeft = (byte*)pixels, left = upLeft + (width << 2), downLeft = left + (width << 2);
          // The left column of the window is set to the centre column itself, so the missing left
          // neighbours are replaced by the edge pixels. The centre pixel is then subtracted three
          // times in total and the pixel to its right three times.
          byte* up = upLeft, center = left, down = downLeft;
          byte* upRight = up + 4, right = center + 4, downRight = down + 4;
          int blue;
          for (int i = 0; i < height - 2; i += 1) {
            blue = -(*upLeft) + -(*up) +
                        -(*upRight) + -(*left) + ((*center << 3) + *center) +
                      -(*right) + -(*downLeft) + -(*down) + -(*downRight);
            blue &= ~(blue >> 31);
            int mask = (255 - blue) >> 31;
            blue = (~mask & blue) | (mask & 255);
            *channels = (byte)blue;

            int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                        -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                      -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
            green &= ~(green >> 31);
            mask = (255 - green) >> 31;
            green = (~mask & green) | (mask & 255);
            *(channels + 1) = (byte)green;

            int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                        -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                      -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
            red &= ~(red >> 31);
            mask = (255 - red) >> 31;
            red = (~mask & red) | (mask & 255);
            *(channels + 2) = (byte)red;

            *(channels + 3) = 255;
            *output = packed;

            // All pointers are rebuilt from the left-column pointers each step. This keeps the
            // left-column aliasing and moves the window down one row of width << 2 bytes.
            output += width;
            upLeft += width << 2;
            left += width << 2;
            downLeft += width << 2;
            up = upLeft;
            center = left;
            down = downLeft;
            upRight = up + 4;
            right = center + 4;
            downRight = down + 4;
          }

          // Right edge: output at row 1, last column. upRight is computed as a uint pointer offset
          // (last pixel of row 0) before the byte cast, and then the right column of the window is
          // reused as its left-hand neighbours' column is set to one pixel earlier.
          output = (result + (width << 1)) - 1;
          upRight = (byte*)(pixels + width - 1);
          right = upRight + (width << 2);
          downRight = right + (width << 2);
          up = upRight;
          center = right;
          down = downRight;
          upLeft = up - 4;
          left = center - 4;
          downLeft = down - 4;
          for (int i = 0; i < height - 2; i += 1) {
            blue = -(*upLeft) + -(*up) +
                        -(*upRight) + -(*left) + ((*center << 3) + *center) +
                      -(*right) + -(*downLeft) + -(*down) + -(*downRight);
            blue &= ~(blue >> 31);
            int mask = (255 - blue) >> 31;
            blue = (~mask & blue) | (mask & 255);
            *channels = (byte)blue;

            int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                        -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                      -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
            green &= ~(green >> 31);
            mask = (255 - green) >> 31;
            green = (~mask & green) | (mask & 255);
            *(channels + 1) = (byte)green;

            int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                        -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                      -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
            red &= ~(red >> 31);
            mask = (255 - red) >> 31;
            red = (~mask & red) | (mask & 255);
            *(channels + 2) = (byte)red;

            *(channels + 3) = 255;
            *output = packed;

            output += width;
            upRight += width << 2;
            right += width << 2;
            downRight += width << 2;
            up = upRight;
            center = right;
            down = downRight;
            upLeft = up - 4;
            left = center - 4;
            downLeft = down - 4;
          }
        } else {
          // Single-column image with at least three rows: a row is one pixel, so the rows above
          // and below are 4 bytes apart. All three columns of the window are set to that same
          // column.
          uint* output = result + 1;
          byte* upLeft = (byte*)pixels, left = upLeft + 4, downLeft = left + 4;
          byte* up = upLeft, center = left, down = downLeft;
          byte* upRight = up, right = center, downRight = down;
          int blue;
          // Produces rows 1..height-2 of the one-pixel column. Each step moves the window and
          // output down by one pixel.
          for (int i = 0; i < height - 2; i += 1) {
            blue = -(*upLeft) + -(*up) +
                        -(*upRight) + -(*left) + ((*center << 3) + *center) +
                      -(*right) + -(*downLeft) + -(*down) + -(*downRight);
            blue &= ~(blue >> 31);
            int mask = (255 - blue) >> 31;
            blue = (~mask & blue) | (mask & 255);
            *channels = (byte)blue;

            int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                        -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                      -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
            green &= ~(green >> 31);
            mask = (255 - green) >> 31;
            green = (~mask & green) | (mask & 255);
            *(channels + 1) = (byte)green;

            int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                        -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                      -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
            red &= ~(red >> 31);
            mask = (255 - red) >> 31;
            red = (~mask & red) | (mask & 255);
            *(channels + 2) = (byte)red;

            *(channels + 3) = 255;
            *output = packed;

            output += 1;
            upLeft += 4;
            left += 4;
            downLeft += 4;
            up = upLeft;
            center = left;
            down = downLeft;
            upRight = up;
            right = center;
            downRight = down;
          }
        }
      }
      // Top and bottom row pass for columns 1..width-2. With height of at least 2, the missing row
      // is replaced by the edge row itself. With height 1, the else branch uses the single row for
      // all three window rows.
      if (width >= 3) {
        if (height >= 2) {
          uint* output = result + 1;
          // For the top row, the up row and the centre row point to the same pixels (row 0), and
          // the down row is row 1. Row 0 is therefore subtracted three times per column in place
          // of the missing row above.
          byte* upLeft = (byte*)pixels, left = upLeft, downLeft = left + (width << 2);
          byte* up = upLeft + 4, center = up, down = downLeft + 4;
          byte* upRight = up + 4, right = upRight, downRight = down + 4;
          int blue;
          for (int i = 0; i < width - 2; i += 1) {
            blue = -(*upLeft) + -(*up) +
                        -(*upRight) + -(*left) + ((*center << 3) + *center) +
                      -(*right) + -(*downLeft) + -(*down) + -(*downRight);
            blue &= ~(blue >> 31);
            int mask = (255 - blue) >> 31;
            blue = (~mask & blue) | (mask & 255);
            *channels = (byte)blue;

            int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                        -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                      -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
            green &= ~(green >> 31);
            mask = (255 - green) >> 31;
            green = (~mask & green) | (mask & 255);
            *(channels + 1) = (byte)green;

            int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                        -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                      -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
            red &= ~(red >> 31);
            mask = (255 - red) >> 31;
            red = (~mask & red) | (mask & 255);
            *(channels + 2) = (byte)red;

            *(channels + 3) = 255;
            *output = packed;

            output += 1;
            upLeft += 4;
            left = upLeft;
            downLeft += 4;
            up = upLeft + 4;
            center = up;
            down = downLeft + 4;
            upRight = up + 4;
            right = upRight;
            downRight = down + 4;
          }

          // Bottom row: output at the last row, column 1. The window starts at row height - 2, and
          // the down row is aliased to the last row, so the last row stands in for the missing row
          // below.
          output = (result + (width * height - width)) + 1;
          upLeft = (byte*)(pixels + (width * height - (width << 1)));
          left = upLeft + (width << 2);
          downLeft = left;
          up = upLeft + 4;
          center = left + 4;
          down = center;
          upRight = up + 4;
          right = center + 4;
          downRight = right;
          // The loop restores the aliasing after every step by rebuilding the down-row pointers
          // from the centre-row pointers, which move one pixel per step.
          for (int i = 0; i < width - 2; i += 1) {
            blue = -(*upLeft) + -(*up) +
                        -(*upRight) + -(*left) + ((*center << 3) + *center) +
                      -(*right) + -(*downLeft) + -(*down) + -(*downRight);
            blue &= ~(blue >> 31);
            int mask = (255 - blue) >> 31;
            blue = (~mask & blue) | (mask & 255);
            *channels = (byte)blue;

            int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                        -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                      -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
            green &= ~(green >> 31);
            mask = (255 - green) >> 31;
            green = (~mask & green) | (mask & 255);
            *(channels + 1) = (byte)green;

            int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                        -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                      -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
            red &= ~(red >> 31);
            mask = (255 - red) >> 31;
            red = (~mask & red) | (mask & 255);
            *(channels + 2) = (byte)red;

            *(channels + 3) = 255;
            *output = packed;

            output += 1;
            upLeft += 4;
            left += 4;
            downLeft = left;
            up = upLeft + 4;
            center = left + 4;
            down = center;
            upRight = up + 4;
            right = center + 4;
            downRight = right;
          }
        } else {
          uint* output = result + 1;
          // Single-row image: all three window rows point at the same bytes, so every column of
          // the kernel sees the row itself. Output runs from column 1 to column width - 2.
          byte* upLeft = (byte*)pixels, left = upLeft, downLeft = left;
          byte* up = upLeft + 4, center = up, down = center;
          byte* upRight = up + 4, right = upRight, downRight = right;
          int blue;
          for (int i = 0; i < width - 2; i += 1) {
            blue = -(*upLeft) + -(*up) +
                        -(*upRight) + -(*left) + ((*center << 3) + *center) +
                      -(*right) + -(*downLeft) + -(*down) + -(*downRight);
            blue &= ~(blue >> 31);
            int mask = (255 - blue) >> 31;
            blue = (~mask & blue) | (mask & 255);
            *channels = (byte)blue;

            int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                        -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                      -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
            green &= ~(green >> 31);
            mask = (255 - green) >> 31;
            green = (~mask & green) | (mask & 255);
            *(channels + 1) = (byte)green;

            int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                        -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                      -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
            red &= ~(red >> 31);
            mask = (255 - red) >> 31;
            red = (~mask & red) | (mask & 255);
            *(channels + 2) = (byte)red;

            *(channels + 3) = 255;
            *output = packed;

            output += 1;
            upLeft += 4;
            left = upLeft;
            downLeft = left;
            up = upLeft + 4;
            center = up;
            down = center;
            upRight = up + 4;
            right = upRight;
            downRight = right;
          }
        }
      }
      // Corner pass, chosen by the image shape. With at least 2x2 it filters the four corners. For
      // 1x1 it filters the lone pixel. For a single column it filters the top and bottom pixels.
      // Otherwise, for a single row, it filters the two end pixels.
      if (width >= 2 && height >= 2) {
        uint* output = result;
        // Top-left corner: the missing row above and the missing column to the left are replaced
        // by the corner's own row and column. With corner c = 100, right and down neighbours 80
        // and the diagonal 80, the sum is 9*100 - 3*100 - 2*80 - 2*80 - 80 = 200.
        byte* upLeft = (byte*)pixels, left = upLeft, downLeft = left + (width << 2);
        byte* up = upLeft, center = up, down = downLeft;
        byte* upRight = up + 4, right = upRight, downRight = down + 4;
        int blue;
        blue = -(*upLeft) + -(*up) +
                    -(*upRight) + -(*left) + ((*center << 3) + *center) +
                  -(*right) + -(*downLeft) + -(*down) + -(*downRight);
        blue &= ~(blue >> 31);
        int mask = (255 - blue) >> 31;
        blue = (~mask & blue) | (mask & 255);
        *channels = (byte)blue;

        int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                    -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                  -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
        green &= ~(green >> 31);
        mask = (255 - green) >> 31;
        green = (~mask & green) | (mask & 255);
        *(channels + 1) = (byte)green;

        int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                    -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                  -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
        red &= ~(red >> 31);
        mask = (255 - red) >> 31;
        red = (~mask & red) | (mask & 255);
        *(channels + 2) = (byte)red;

        *(channels + 3) = 255;
        *output = packed;

        // Top-right corner: output at the last column of row 0. The up row is aliased to row 0 and
        // the right column to the last column itself.
        output = (result + width) - 1;
        upRight = (byte*)(pixels + width - 1);
        right = upRight;
        downRight = right + (width << 2);
        up = upRight;
        center = right;
        down = downRight;
        upLeft = up - 4;
        left = upLeft;
        downLeft = down - 4;
        blue = -(*upLeft) + -(*up) +
                    -(*upRight) + -(*left) + ((*center << 3) + *center) +
                  -(*right) + -(*downLeft) + -(*down) + -(*downRight);
        blue &= ~(blue >> 31);
        mask = (255 - blue) >> 31;
        blue = (~mask & blue) | (mask & 255);
        *channels = (byte)blue;

        green = -(*(upLeft + 1)) + -(*(up + 1)) +
                    -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                  -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
        green &= ~(green >> 31);
        mask = (255 - green) >> 31;
        green = (~mask & green) | (mask & 255);
        *(channels + 1) = (byte)green;

        red = -(*(upLeft + 2)) + -(*(up + 2)) +
                    -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                  -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
        red &= ~(red >> 31);
        mask = (255 - red) >> 31;
        red = (~mask & red) | (mask & 255);
        *(channels + 2) = (byte)red;

        *(channels + 3) = 255;
        *output = packed;

        // Bottom-left corner: output at the first pixel of the last row. The window starts one row
        // higher, and the down row is aliased to the last row.
        output = result + (width * height - width);
        upLeft = (byte*)(pixels + (width * height - (width << 1)));
        left = upLeft + (width << 2);
        downLeft = left;
        up = upLeft;
        center = left;
        down = center;
        upRight = up + 4;
        right = center + 4;
        downRight = right;
        blue = -(*upLeft) + -(*up) +
                    -(*upRight) + -(*left) + ((*center << 3) + *center) +
                  -(*right) + -(*downLeft) + -(*down) + -(*downRight);
        blue &= ~(blue >> 31);
        mask = (255 - blue) >> 31;
        blue = (~mask & blue) | (mask & 255);
        *channels = (byte)blue;

        green = -(*(upLeft + 1)) + -(*(up + 1)) +
                    -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                  -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
        green &= ~(green >> 31);
        mask = (255 - green) >> 31;
        green = (~mask & green) | (mask & 255);
        *(channels + 1) = (byte)green;

        red = -(*(upLeft + 2)) + -(*(up + 2)) +
                    -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                  -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
        red &= ~(red >> 31);
        mask = (255 - red) >> 31;
        red = (~mask & red) | (mask & 255);
        *(channels + 2) = (byte)red;

        *(channels + 3) = 255;
        *output = packed;

        // Bottom-right corner: output at the final pixel. upRight is row height - 2, last column,
        // and both the down row and the right column fall back to the corner's own row and column.
        output = (result + (width * height)) - 1;
        upRight = (byte*)(pixels + (width * height - width) - 1);
        right = upRight + (width << 2);
        downRight = right;
        up = upRight;
        center = right;
        down = center;
        upLeft = up - 4;
        left = center - 4;
        downLeft = left;
        blue = -(*upLeft) + -(*up) +
                    -(*upRight) + -(*left) + ((*center << 3) + *center) +
                  -(*right) + -(*downLeft) + -(*down) + -(*downRight);
        blue &= ~(blue >> 31);
        mask = (255 - blue) >> 31;
        blue = (~mask & blue) | (mask & 255);
        *channels = (byte)blue;

        green = -(*(upLeft + 1)) + -(*(up + 1)) +
                    -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                  -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
        green &= ~(green >> 31);
        mask = (255 - green) >> 31;
        green = (~mask & green) | (mask & 255);
        *(channels + 1) = (byte)green;

        red = -(*(upLeft + 2)) + -(*(up + 2)) +
                    -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                  -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
        red &= ~(red >> 31);
        mask = (255 - red) >> 31;
        red = (~mask & red) | (mask & 255);
        *(channels + 2) = (byte)red;

        *(channels + 3) = 255;
        *output = packed;
      } else if (width == 1 && height == 1) {
        uint* output = result;
        // For a 1x1 image all nine pointers refer to the single pixel, so the sum is 9c - 8c = c.
        // The first three bytes come out unchanged, and only the fourth byte is set to 255.
        byte* upLeft = (byte*)pixels, left = upLeft, downLeft = left;
        byte* up = upLeft, center = up, down = center;
        byte* upRight = up, right = upRight, downRight = right;
        int blue;
        blue = -(*upLeft) + -(*up) +
                    -(*upRight) + -(*left) + ((*center << 3) + *center) +
                  -(*right) + -(*downLeft) + -(*down) + -(*downRight);
        blue &= ~(blue >> 31);
        int mask = (255 - blue) >> 31;
        blue = (~mask & blue) | (mask & 255);
        *channels = (byte)blue;

        int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                    -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                  -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
        green &= ~(green >> 31);
        mask = (255 - green) >> 31;
        green = (~mask & green) | (mask & 255);
        *(channels + 1) = (byte)green;

        int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                    -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                  -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
        red &= ~(red >> 31);
        mask = (255 - red) >> 31;
        red = (~mask & red) | (mask & 255);
        *(channels + 2) = (byte)red;

        *(channels + 3) = 255;
        *output = packed;
      } else if (width == 1) {
        uint* output = result;
        // Single column with exactly two rows here, because three or more rows were handled above
        // and 1x1 has its own branch. The top pixel uses itself for the up row and both side
        // columns, and its down row is the next pixel 4 bytes on.
        byte* upLeft = (byte*)pixels, left = upLeft, downLeft = left + 4;
        byte* up = upLeft, center = up, down = downLeft;
        byte* upRight = up, right = upRight, downRight = down;
        int blue;
        blue = -(*upLeft) + -(*up) +
                    -(*upRight) + -(*left) + ((*center << 3) + *center) +
                  -(*right) + -(*downLeft) + -(*down) + -(*downRight);
        blue &= ~(blue >> 31);
        int mask = (255 - blue) >> 31;
        blue = (~mask & blue) | (mask & 255);
        *channels = (byte)blue;

        int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                    -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                  -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
        green &= ~(green >> 31);
        mask = (255 - green) >> 31;
        green = (~mask & green) | (mask & 255);
        *(channels + 1) = (byte)green;

        int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                    -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                  -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
        red &= ~(red >> 31);
        mask = (255 - red) >> 31;
        red = (~mask & red) | (mask & 255);
        *(channels + 2) = (byte)red;

        *(channels + 3) = 255;
        *output = packed;

        // Bottom pixel of the single column: the window starts one pixel earlier, and the down row
        // is aliased to the last pixel.
        output = (result + width * height - width);
        upLeft = (byte*)(pixels + (width * height - (width << 1)));
        left = upLeft + 4;
        downLeft = left;
        up = upLeft;
        center = left;
        down = center;
        upRight = up;
        right = center;
        downRight = right;
        blue = -(*upLeft) + -(*up) +
                    -(*upRight) + -(*left) + ((*center << 3) + *center) +
                  -(*right) + -(*downLeft) + -(*down) + -(*downRight);
        blue &= ~(blue >> 31);
        mask = (255 - blue) >> 31;
        blue = (~mask & blue) | (mask & 255);
        *channels = (byte)blue;

        green = -(*(upLeft + 1)) + -(*(up + 1)) +
                    -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                  -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
        green &= ~(green >> 31);
        mask = (255 - green) >> 31;
        green = (~mask & green) | (mask & 255);
        *(channels + 1) = (byte)green;

        red = -(*(upLeft + 2)) + -(*(up + 2)) +
                    -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                  -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
        red &= ~(red >> 31);
        mask = (255 - red) >> 31;
        red = (~mask & red) | (mask & 255);
        *(channels + 2) = (byte)red;

        *(channels + 3) = 255;
        *output = packed;
      } else {
        // Single row with at least two columns: the left end uses itself for the missing left
        // column, and all three rows are the same row.
        uint* output = result;
        byte* upLeft = (byte*)pixels, left = upLeft, downLeft = left;
        byte* up = upLeft, center = up, down = center;
        byte* upRight = up + 4, right = upRight, downRight = right;
        int blue;
        blue = -(*upLeft) + -(*up) +
                    -(*upRight) + -(*left) + ((*center << 3) + *center) +
                  -(*right) + -(*downLeft) + -(*down) + -(*downRight);
        blue &= ~(blue >> 31);
        int mask = (255 - blue) >> 31;
        blue = (~mask & blue) | (mask & 255);
        *channels = (byte)blue;

        int green = -(*(upLeft + 1)) + -(*(up + 1)) +
                    -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                  -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
        green &= ~(green >> 31);
        mask = (255 - green) >> 31;
        green = (~mask & green) | (mask & 255);
        *(channels + 1) = (byte)green;

        int red = -(*(upLeft + 2)) + -(*(up + 2)) +
                    -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                  -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
        red &= ~(red >> 31);
        mask = (255 - red) >> 31;
        red = (~mask & red) | (mask & 255);
        *(channels + 2) = (byte)red;

        *(channels + 3) = 255;
        *output = packed;

        // Right end of the single row: output and window centre at the last pixel. The left column
        // is one pixel earlier, and the right column is aliased to the end pixel.
        output = (result + width) - 1;
        upRight = (byte*)(pixels + width - 1);
        right = upRight;
        downRight = right;
        up = upRight;
        center = right;
        down = center;
        upLeft = up - 4;
        left = upLeft;
        downLeft = left;
        blue = -(*upLeft) + -(*up) +
                    -(*upRight) + -(*left) + ((*center << 3) + *center) +
                  -(*right) + -(*downLeft) + -(*down) + -(*downRight);
        blue &= ~(blue >> 31);
        mask = (255 - blue) >> 31;
        blue = (~mask & blue) | (mask & 255);
        *channels = (byte)blue;

        green = -(*(upLeft + 1)) + -(*(up + 1)) +
                    -(*(upRight + 1)) + -(*(left + 1)) + ((*(center + 1) << 3) + *(center + 1)) +
                  -(*(right + 1)) + -(*(downLeft + 1)) + -(*(down + 1)) + -(*(downRight + 1));
        green &= ~(green >> 31);
        mask = (255 - green) >> 31;
        green = (~mask & green) | (mask & 255);
        *(channels + 1) = (byte)green;

        red = -(*(upLeft + 2)) + -(*(up + 2)) +
                    -(*(upRight + 2)) + -(*(left + 2)) + ((*(center + 2) << 3) + *(center + 2)) +
                  -(*(right + 2)) + -(*(downLeft + 2)) + -(*(down + 2)) + -(*(downRight + 2));
        red &= ~(red >> 31);
        mask = (255 - red) >> 31;
        red = (~mask & red) | (mask & 255);
        *(channels + 2) = (byte)red;

        *(channels + 3) = 255;
        *output = packed;
      }
      // With a scratch block, the copy is the only way the result reaches the caller. With a
      // caller's target, writeBack alone decides whether the source is overwritten. The copy runs
      // after every pass, so no pass reads a sharpened value.
      if (writeBack || buffer != null) {
        for (int i = 0; i < count; i += 1) {
          pixels[i] = result[i];
        }
      }
      if (buffer != null) {
        buffer.Dispose();
        // Clearing the reference after Dispose keeps the catch block from disposing of the same
        // block a second time.
        buffer = null;
      }
    }
    catch (Exception ex) {
      // Releases the scratch block when any step after its allocation fails, so the pooled memory
      // is returned before the wrapped exception propagates.
      if (buffer != null) {
        buffer.Dispose();
        buffer = null;
      }
      // Every failure inside the try, including AbortException, reaches the caller wrapped in
      // LookupMissException.
      throw new LookupMissException((object)ex);
    }
  }
}
