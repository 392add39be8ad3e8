/*
 * Filters a 32-bit-per-pixel image with a 3×3 kernel that weighs the centre pixel by 12 and each
 * of its eight neighbours by −1, separately for the first three bytes of every pixel. Each sum is
 * clamped to 0..1020 and mapped through ImageLookupTables.Step4Table, and byte 3 of every result
 * is set to 255. The image is split into regions: the interior, the left and right columns, the
 * top and bottom rows, the four corners, and the one-pixel-wide or one-pixel-tall cases. Across
 * these regions each output pixel is written exactly once, and only the interior needs a full
 * window. At the borders, a missing neighbour is replaced by pointing its pointer at the nearest
 * pixel inside the image. Results go to the caller's buffer or to a pooled block, and are copied
 * over source when copyBack is set or a block was used.
 */
using System;

internal sealed partial class EdgeFilter
{
  /// <summary>
  /// source must hold width*height four-byte pixels, and a non-null buffer must hold as many. Every
  /// result is computed from source alone while being stored to output, so a buffer overlapping
  /// source would feed already filtered values into later windows.
  /// </summary>
  private static unsafe void DetectEdges2(int width, int height, uint* source, uint* buffer, bool copyBack)
  {
    // Pixel count; it also bounds the final copy back, which moves count uint values and never the
    // rounded allocation size.
    int count = 0;
    // Scratch word built one byte at a time through pixelBytes, then stored to *dst in a single
    // write.
    uint pixel = 0;
    byte* pixelBytes = null; uint* dst = null;
    // Becomes −1 (all bits set) when a sum exceeds 1020 and 0 otherwise, so the upper clamp needs
    // no branch.
    int mask = 0;
    // The nine pointers address the 3×3 window around the pixel being computed, which mc points
    // at. The t, m and b sets are one image row apart, and the l, c and r sets are one pixel (4
    // bytes) apart. At the borders, some of them are set equal to each other.
    byte* mc = null; byte* tc = null; byte* bc = null; byte* ml = null; byte* tl = null; byte* bl = null; byte* mr = null; byte* tr = null; byte* br = null;
    int x; int y; int value;
    // Non-null only when this method allocated scratch memory itself; that forces the copy back
    // and the release at the end.
    PooledBlock block = null;
    // Every result pixel is stored here, either into the caller's buffer or into the pooled block.
    uint* output = null;

    // These checks run before the try, so their exceptions reach the caller unwrapped, unlike
    // anything thrown inside the try.
    if (width < 1) { throw new InvalidArgumentException(); }
    if (height < 1) { throw new InvalidArgumentException(); }
    if (source == null) { throw new InvalidArgumentException(); }

    // Any exception thrown in this block, including AbortException from a failed allocation, is
    // caught below. The catch releases the block and rethrows it wrapped in LookupMissException.
    try
    {
      count = width * height;
      // The byte size count*4 is rounded up to a multiple of 4096. For count 1000, 4000 >> 12 <<
      // 12 is 0, which differs from 4000, so 0 + 4096 = 4096 bytes are requested. For count 1024,
      // the size is exactly 4096 and is kept. A null block aborts.
      if (buffer == null) { block = BlockAllocator.AllocateStandardBytes(count << 2 >> 12 << 12 == count << 2 ? count << 2 : (count << 2 >> 12 << 12) + 4096, false); if (block == null) { throw new AbortException(); } output = (uint*)block.baseAddress; }
      else { output = buffer; }

      // Lets bytes 0, 1 and 2 of pixel receive one channel each, in the same byte positions as the
      // source channels they come from.
      pixelBytes = (byte*)&pixel;

      // Interior pixels have all eight neighbours inside the image: rows 1..height−2 and columns
      // 1..width−2. Both sizes must be at least 3 for any to exist.
      if ((width >= 3) && (height >= 3)) //inner pixels
      {
        // dst starts at row 1, column 1, and the window's corner starts at source pixel (0,0). Row
        // steps are width*4 because these are byte pointers over four-byte pixels.
        dst = output + width + 1;
        tl = (byte*)source; ml = tl + ((uint)width << 2); bl = ml + ((uint)width << 2); tc = tl + 4; mc = ml + 4; bc = bl + 4; 
        tr = tc + 4; mr = mc + 4; br = bc + 4;

        // Runs height−2 times. For height 5, y = 0..2 fills rows 1..3.
        for (y = 0; y < height - 2; y++)
        {
          for (x = 0; x < width - 2; x++)
          {
            // mc*16 − mc*4 is 12 times the centre. The weights sum to 4, so a flat area of value
            // 100 gives 1200 − 800 = 400. Possible sums range from −2040 (centre 0, neighbours
            // 255) to 3060 (centre 255, neighbours 0).
            value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
            // value >> 31 is −1 for a negative sum and 0 otherwise. Its complement ANDed with
            // value turns −400 into 0 and leaves 400 unchanged.
            value = ((~(value >> 31)) & value);
            // After the lower clamp, 1020 − value is negative only when value exceeds 1020, so the
            // arithmetic shift yields −1 exactly then.
            mask = ((1020 - value) >> 31);
            // Picks 1020 when mask is −1, otherwise the value. A centre of 200 with all neighbours
            // 0 gives 2400, which becomes 1020. The index is thus 0..1020, and Step4Table needs at
            // least 1021 entries.
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes) = ImageLookupTables.Step4Table[value];

            // Same kernel and clamp on byte 1 of each pixel; the +1 offset selects that channel in
            // all nine window pixels.
            value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

            // Byte 2 is the last channel filtered; byte 3 of the source is never read, and the
            // output's byte 3 is fixed to 255 below.
            value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

            *(pixelBytes + 3) = 255;
            *dst = pixel;

            // Moves one pixel right: dst by one uint, and every window pointer by 4 bytes.
            dst++; 
            tl += 4; ml += 4; bl += 4; tc += 4; mc += 4; bc += 4; tr += 4; mr += 4; br += 4;
          }
          // At row end, dst sits on the last column. Adding 2 skips that column and column 0 of
          // the next row, landing on column 1, which is the next interior pixel.
          dst += 2;
          // tl has reached column width−2. Adding 8 bytes (two pixels) carries it to column 0 of
          // the next row, and the other pointers keep their offsets.
          tl += 8; ml += 8; bl += 8; tc += 8; mc += 8; bc += 8; tr += 8; mr += 8; br += 8;
        }
      }

      // Handles columns 0 and width−1 for rows 1..height−2. When width is 1 these are the same
      // column, which the else branch handles once.
      if (height >= 3) //left and right columns
      {
        if (width >= 2)
        { //left column
          // dst starts at row 1, column 0.
          dst = output + width;
          // The l pointers equal the c pointers on column 0, so the missing left neighbours repeat
          // the edge pixel; the r pointers sit on column 1.
          tl = (byte*)source; ml = tl + ((uint)width << 2); bl = ml + ((uint)width << 2); tc = tl; mc = ml; bc = bl;
          tr = tc + 4; mr = mc + 4; br = bc + 4;

          for (y = 0; y < height - 2; y++)
          {
            // With tl equal to tc, ml equal to mc and bl equal to bc, each column-0 pixel is
            // subtracted twice. The centre therefore nets 12 − 1 = 11, and the weights still sum
            // to 4.
            value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

            *(pixelBytes + 3) = 255;
            *dst = pixel;

            // Moves one row down: dst by width uints, and the l pointers by width*4 bytes.
            dst += width;
            // The c pointers are reset from the l pointers so that they stay aliased; advancing
            // them independently would also work but keeps no such link.
            tl += (width << 2); ml += (width << 2); bl += (width << 2); tc = tl; mc = ml; bc = bl; 
            // The r pointers stay one pixel right of column 0.
            tr = tc + 4; mr = mc + 4; br = bc + 4;
          }

          //right column
          dst = output + width + width - 1;
          // (source + width) points just past row 0, so stepping back 4 bytes lands on that row's
          // last pixel. The c pointers equal the r pointers on column width−1.
          tr = (byte*)(source + width) - 4; mr = tr + ((uint)width << 2); br = mr + ((uint)width << 2); tc = tr; mc = mr; bc = br;
          // The l pointers sit one pixel left, on column width−2.
          tl = tc - 4; ml = mc - 4; bl = bc - 4;

          for (y = 0; y < height - 2; y++)
          {
            value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

            *(pixelBytes + 3) = 255;
            *dst = pixel;

            dst += width;
            // The c pointers follow the r pointers down one row, keeping the right-edge
            // replication.
            tr += (width << 2); mr += (width << 2); br += (width << 2); tc = tr; mc = mr; bc = br; 
            tl = tc - 4; ml = mc - 4; bl = bc - 4;
          }
        }
        else //single column
        {
          // For width 1 and height ≥ 3, each row is a single pixel, so rows are 4 bytes apart. dst
          // = output + 1 is row 1.
          dst = output + 1;
          tl = (byte*)source; ml = tl + 4; bl = ml + 4; tc = tl; mc = ml; bc = bl;
          // All three columns alias the same pixel, so each row of the window counts three times.
          tr = tc; mr = mc; br = bc;

          for (y = 0; y < height - 2; y++)
          {
            // With the columns aliased, the sum reduces to −3·t + 10·m − 3·b. A flat column of 100
            // gives −300 + 1000 − 300 = 400, the same as the interior.
            value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

            *(pixelBytes + 3) = 255;
            *dst = pixel;

            // A one-row step is one pixel here, so both dst and the pointers advance by a single
            // pixel.
            dst++;
            tl += 4; ml += 4; bl += 4; tc = tl; mc = ml; bc = bl; 
            tr = tc; mr = mc; br = bc;
          }
        }
      }

      // Handles columns 1..width−2 of rows 0 and height−1. Corners are excluded, so this region
      // needs width ≥ 3.
      if (width >= 3) //top and bottom rows
      {
        if (height >= 2)
        { //top row
          // dst starts at row 0, column 1.
          dst = output + 1;
          // The t pointers equal the m pointers on row 0, replacing the missing row above; the b
          // pointers are on row 1.
          tl = (byte*)source; ml = tl; bl = ml + ((uint)width << 2); tc = tl + 4; mc = tc; bc = bl + 4;
          tr = tc + 4; mr = tr; br = bc + 4;

          for (x = 0; x < width - 2; x++)
          {
            value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

            *(pixelBytes + 3) = 255;
            *dst = pixel;

            dst++;
            // The m pointers are reset from the t pointers after each step so that the top-row
            // aliasing holds.
            tl += 4; ml = tl; bl += 4; tc = tl + 4; mc = tc; bc = bl + 4;
            tr = tc + 4; mr = tr; br = bc + 4;
          }

          //bottom row
          dst = output + width * height - width + 1;
          // source + width*height − 2*width is the start of row height−2. The b pointers equal the
          // m pointers on the last row, replacing the missing row below.
          tl = (byte*)(source + width * height - (width << 1)); ml = tl + ((uint)width << 2); bl = ml; tc = tl + 4; mc = ml + 4; bc = mc;
          tr = tc + 4; mr = mc + 4; br = mr;

          for (x = 0; x < width - 2; x++)
          {
            value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

            *(pixelBytes + 3) = 255;
            *dst = pixel;

            dst++;
            // The b pointers follow the m pointers so that the bottom row keeps standing in for
            // the row below.
            tl += 4; ml += 4; bl = ml; tc = tl + 4; mc = ml + 4; bc = mc;
            tr = tc + 4; mr = mc + 4; br = mr;
          }
        }
        else //single row
        {
          // For height 1 and width ≥ 3, all three window rows alias row 0.
          dst = output + 1;
          tl = (byte*)source; ml = tl; bl = ml; tc = tl + 4; mc = tc; bc = mc;
          tr = tc + 4; mr = tr; br = mr;

          for (x = 0; x < width - 2; x++)
          {
            // With the rows aliased, the sum is −3·l + 10·c − 3·r. A flat row of 50 gives −150 +
            // 500 − 150 = 200.
            value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

            value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
            value = ((~(value >> 31)) & value);
            mask = ((1020 - value) >> 31);
            value = ((~mask & value) | (mask & 1020));
            *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

            *(pixelBytes + 3) = 255;
            *dst = pixel;

            dst++;
            // All rows are re-aliased to the advanced tl after each step.
            tl += 4; ml = tl; bl = ml; tc = tl + 4; mc = tc; bc = mc;
            tr = tc + 4; mr = tr; br = mr;
          }
        }
      }

      // Corners need at least two rows and two columns. A width or height of 1 falls to the
      // branches below, which handle the two ends.
      if ((width >= 2) && (height >= 2)) //corners
      {
        //top left
        dst = output;
        // At the top-left, row 0 stands in for the row above and column 0 for the column to the
        // left. Pixel (0,0) thus fills tl, tc, ml and mc, with weight 12 − 3 = 9.
        tl = (byte*)source; ml = tl; bl = ml + ((uint)width << 2); tc = tl; mc = tc; bc = bl;
        // (0,1) fills tr and mr and (1,0) fills bl and bc, each with weight −2; (1,1) has weight
        // −1. The weights 9 − 2 − 2 − 1 sum to 4, as elsewhere.
        tr = tc + 4; mr = tr; br = bc + 4;

        value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

        *(pixelBytes + 3) = 255; 
        *dst = pixel;

        //top right
        dst = output + width - 1;
        // The last pixel of row 0 stands in for tr, tc, mr and mc; the b pointers sit on the last
        // pixel of row 1.
        tr = (byte*)(source + width) - 4; mr = tr; br = mr + ((uint)width << 2); tc = tr; mc = tc; bc = br;
        tl = tc - 4; ml = tl; bl = bc - 4;

        value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

        *(pixelBytes + 3) = 255; 
        *dst = pixel;

        //bottom left
        dst = output + width * height - width;
        // The bottom-left uses row height−2 for the t pointers and the last row for both the m and
        // b pointers, with column 0 repeated for the l pointers.
        tl = (byte*)(source + width * height - (width << 1)); ml = tl + ((uint)width << 2); bl = ml; tc = tl; mc = ml; bc = mc;
        tr = tc + 4; mr = mc + 4; br = mr;

        value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

        *(pixelBytes + 3) = 255; 
        *dst = pixel;

        //bottom right
        dst = output + width * height - 1;
        // source + width*height − width is the start of the last row. Minus 4 bytes, it is the
        // last pixel of row height−2; mr adds one row to reach the final pixel.
        tr = (byte*)(source + width * height - width) - 4; mr = tr + ((uint)width << 2); br = mr; tc = tr; mc = mr; bc = mc;
        // The l pointers sit one pixel left on those rows, and bl equals ml because there is no
        // row below.
        tl = tc - 4; ml = mc - 4; bl = ml;

        value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

        *(pixelBytes + 3) = 255; 
        *dst = pixel;
      }
      else if ((width == 1) && (height == 1)) //special case (one pixel)
      {
        // A 1×1 image is only reached when both sizes are 1, since the corner test failed.
        dst = output; 
        // All nine pointers alias the single pixel, so the sum is 12·p − 8·p = 4·p. For p = 100
        // the index is 400; for p = 255 it is 1020, exactly the clamp limit.
        tl = (byte*)source; ml = tl; bl = ml; tc = tl; mc = tc; bc = mc; 
        tr = tc; mr = tr; br = mr;

        value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

        *(pixelBytes + 3) = 255; 
        *dst = pixel;
      }
      else if (width == 1) //single column, top and bottom ends
      {
        // Width 1 and height ≥ 2: this is the top end of the column. The t and m pointers alias
        // row 0, and the b pointers point at row 1, 4 bytes later.
        dst = output; 
        tl = (byte*)source; ml = tl; bl = ml + 4; tc = tl; mc = tc; bc = bl;
        tr = tc; mr = tr; br = bc;

        value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

        *(pixelBytes + 3) = 255; 
        *dst = pixel;

        //bottom end
        dst = output + width * height - width;
        // The bottom end uses row height−2 for the t pointers and the last row, 4 bytes later, for
        // the m and b pointers. When height is 2, these two ends cover the whole image.
        tl = (byte*)(source + width * height - (width << 1)); ml = tl + 4; bl = ml; tc = tl; mc = ml; bc = mc;
        tr = tc; mr = mc; br = mr;

        value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

        *(pixelBytes + 3) = 255; 
        *dst = pixel;
      }
      else //height == 1, left and right ends
      {
        // Height 1 and width ≥ 2: this is the left end, where all rows alias row 0.
        dst = output; 
        tl = (byte*)source; ml = tl; bl = ml; tc = tl; mc = tc; bc = mc; 
        // The l and c pointers are column 0, and the r pointers are column 1.
        tr = tc + 4; mr = tr; br = mr;

        value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

        *(pixelBytes + 3) = 255; 
        *dst = pixel;

        //right end
        dst = output + width - 1;
        // The right end uses the last pixel for the c and r pointers and the one before it for the
        // l pointers. When width is 2, the two ends cover the whole image.
        tr = (byte*)(source + width) - 4; mr = tr; br = mr; tc = tr; mc = tc; bc = mc;
        tl = tc - 4; ml = tl; bl = ml;

        value = ((-(*tl)) + (-(*tc)) + (-(*tr)) + (-(*ml)) + (((*mc) * 16) - ((*mc) * 4)) + (-(*mr)) + (-(*bl)) + (-(*bc)) + (-(*br)));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 1))) + (-(*(tc + 1))) + (-(*(tr + 1))) + (-(*(ml + 1))) + ((((*(mc + 1)) * 16) - ((*(mc + 1)) * 4))) + (-(*(mr + 1))) + (-(*(bl + 1))) + (-(*(bc + 1))) + (-(*(br + 1))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 1) = ImageLookupTables.Step4Table[value];

        value = ((-(*(tl + 2))) + (-(*(tc + 2))) + (-(*(tr + 2))) + (-(*(ml + 2))) + (((*(mc + 2)) * 16) - ((*(mc + 2)) * 4)) + (-(*(mr + 2))) + (-(*(bl + 2))) + (-(*(bc + 2))) + (-(*(br + 2))));
        value = ((~(value >> 31)) & value);
        mask = ((1020 - value) >> 31);
        value = ((~mask & value) | (mask & 1020));
        *(pixelBytes + 2) = ImageLookupTables.Step4Table[value];

        *(pixelBytes + 3) = 255; 
        *dst = pixel;
      }

      // The copy happens when the caller asks for it, or whenever a pooled block was used. That
      // memory is released next, so without the copy the result would be lost.
      if (copyBack || (block != null))
      {
        for (x = 0; x < count; x++)
        {
          source[x] = output[x];
        }
      }

      // The block is released only after the copy. Setting it to null keeps the catch from
      // releasing it a second time.
      if (block != null) { block.Dispose(); block = null; }
    }
    catch (System.Exception ex) { if (block != null) { block.Dispose(); block = null; } throw new LookupMissException(ex); }
  }
}
