/*
 * Runs a 3 x 3 edge kernel over a 32-bit-per-pixel image. Each output pixel is 10 times the low
 * byte of its source pixel minus the low bytes of its eight neighbours, clamped to 0..510, mapped
 * through ImageLookupTables.Step2Table and stored as an opaque gray pixel. ProcessImage covers the
 * image in separate passes for the interior, the edge columns, the edge rows and the corners (or
 * the ends of a one-pixel-wide or one-pixel-high image), and each pass writes its own pixels.
 * Results go to outPixels when one is given, or to a page-rounded scratch block that is then
 * copied back into pPixels. DispatchFilter5 chooses between ProcessImage and ApplyEdgeFilter3 by
 * pixelBorderSize.
 */
using System;

using Math = System.Math;

internal sealed partial class EdgeFilter
{
    /// <summary>
    /// Reads width * height pixels from pPixels and writes the same number of pixels to outPixels,
    /// or to a scratch block that is copied into pPixels when outPixels is null. The argument
    /// checks run before the try block, so their exceptions reach the caller as thrown. Any failure
    /// inside the try is wrapped in LookupMissException after the scratch block is released.
    /// </summary>
    unsafe static private void ProcessImage(
        int width,
        int height,
        uint* pPixels,
        uint *outPixels,
        bool includeInterior)
    {
        // Both dimensions must be at least 1, because every pass and the final copy size
        // themselves from width and height.
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        // A null source is rejected, while a null outPixels is allowed and selects the
        // scratch-block path.
        if (pPixels == (uint *)0)
            throw new InvalidArgumentException();
        // Stays null unless a scratch block is allocated; the copy-back test and the catch block
        // both rely on that.
        PooledBlock pageDump = null;
        try
        {
            // One pixel count serves both the allocation size and the final copy loop.
            int num_pixels = width * height;
            uint* pDump;
            // With no destination given, the result is built in a separate block, so neighbour
            // reads from pPixels see only unmodified source values until every pass has finished.
            if (outPixels == (uint*) 0)
            {
                int storageSize = num_pixels * 4;
                // Rounds the byte size up to a multiple of 4096 by clearing the low 12 bits and
                // adding one page if anything was cleared. For example, 100 pixels need 400 bytes;
                // 400 >> 12 << 12 is 0, so 4096 bytes are requested. 1024 pixels need exactly 4096
                // bytes, so that size is kept as is.
                int pageIncrement = (storageSize >> 12 << 12) == storageSize
                    ? storageSize
                    : ((storageSize >> 12 << 12) + 0x1000);
                pageDump = BlockAllocator.AllocateStandardBytes(pageIncrement, false);
                // A null block is turned into AbortException, which the catch below then wraps
                // like any other failure.
                if (pageDump == null)
                    throw new AbortException();
                // Every pass writes through pDump, so from here on both paths share one
                // destination pointer.
                pDump = (uint *) pageDump.baseAddress;
            }
            else
                pDump = outPixels;

            // Scratch composite for one output pixel: each pass writes its gray byte into bytes 0
            // to 2 and 0xFF into byte 3 through pBytePixels, overwriting the starting value, and
            // then stores the whole uint.
            uint white_pixel_value = 0x00FFFFFF;
            byte *pBytePixels = (byte *) &white_pixel_value;
            byte *pBasePixels = (byte *) pPixels;
            // The code treats rows as packed 4-byte pixels with no padding, so moving a byte
            // pointer by line_pitch steps exactly one row down.
            int line_pitch = width * 4;
            uint *scan_pixels;
            int luminosity;
            int luminosity_mod;

            int ri;  // raster index
            int ci;  // column index

            // Each output pixel is computed from the low byte of the
            // pixels in its 3 x 3 neighbourhood: the rows above, at
            // and below the pixel, with byte offsets to the left and
            // right neighbours (0 where the neighbourhood is clamped
            // at the image edge).
            byte *up;
            byte *mid;
            byte *low;
            int left;
            int right;

            // interior
            if (width >= 3 && height >= 3)
            {
                // Interior pass: output starts at row 1, column 1, and up, mid and low point at
                // column 1 of rows 0, 1 and 2. Each pointer is therefore the centre column of its
                // row, and left and right reach the neighbours 4 bytes away on either side.
                scan_pixels = pDump + width + 1;
                up = pBasePixels + 4;
                mid = up + line_pitch;
                low = mid + line_pitch;
                left = -4;
                right = 4;
                // Visits the height - 2 interior rows, each of which has width - 2 interior
                // columns.
                for (ri = 0; ri < height - 2; ri++)
                {
                    for (ci = 0; ci < width - 2; ci++)
                    {
                        // For a flat area of value v, the eight subtractions total 8v, so the
                        // result is 2v: 100 gives 200 and 255 gives 510. A bright pixel of 255
                        // among zeros gives 2550, and a dark pixel of 0 among 255s gives -2040;
                        // the next steps clamp both.
                        luminosity = 10 * (*mid)
                            - up[left] - *up - up[right]
                            - mid[left] - mid[right]
                            - low[left] - *low - low[right];
                        // Branch-free clamp at zero. For a negative value the arithmetic shift
                        // yields -1, and its complement 0 masks the value to 0. For a non-negative
                        // value the mask is all ones, so the value is kept.
                        luminosity = ~(luminosity >> 31) & luminosity;
                        // The mask is -1 only when luminosity exceeds 510. For example, 2550 gives
                        // 510 - 2550 = -2040, which shifts to -1.
                        luminosity_mod = (510 - luminosity) >> 31;
                        // Selects 510 under the mask and the unchanged value otherwise, which
                        // leaves an index in 0..510; Step2Table must therefore hold at least 511
                        // entries.
                        luminosity = (~luminosity_mod & luminosity) |
                            (luminosity_mod & 510);
                        *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                        *(pBytePixels + 1) = *pBytePixels;
                        *(pBytePixels + 2) = *pBytePixels;
                        *(pBytePixels + 3) = 0xFF;
                        *scan_pixels = white_pixel_value;
                        // The output advances one pixel and each source pointer advances one pixel
                        // (4 bytes), keeping them in step.
                        scan_pixels++;
                        up += 4; mid += 4; low += 4;
                    }
                    // At the end of a row the pointers sit on the last column. Skipping 2 pixels
                    // (8 source bytes) lands them on column 1 of the next row; for example, width
                    // 5 ends at column 4 and moves to column 1 one row down.
                    scan_pixels += 2;
                    up += 8; mid += 8; low += 8;
                }
            }

            // The edge-column passes cover only rows 1 to height - 2, so they need at least three
            // rows. The top and bottom pixels of each column are left to the corner or end cases.
            if (height >= 3)
            {
                // Separate left and right column passes need a second column, so a width of 1
                // takes the single-column branch instead.
                if (width >= 2)
                {
                    // left column
                    scan_pixels = pDump + width;
                    // Left column pass: the output starts at row 1, column 0, with up at row 0,
                    // column 0. Setting left = 0 makes the missing left neighbour read the centre
                    // column again, so a flat area still sums to 8v and gives 2v.
                    up = pBasePixels;
                    mid = up + line_pitch;
                    low = mid + line_pitch;
                    left = 0;
                    right = 4;
                    for (ri = 0; ri < height - 2; ri++)
                    {
                        luminosity = 10 * (*mid)
                            - up[left] - *up - up[right]
                            - mid[left] - mid[right]
                            - low[left] - *low - low[right];
                        luminosity = ~(luminosity >> 31) & luminosity;
                        luminosity_mod = (510 - luminosity) >> 31;
                        luminosity = (~luminosity_mod & luminosity) |
                            (luminosity_mod & 510);
                        *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                        *(pBytePixels + 1) = *pBytePixels;
                        *(pBytePixels + 2) = *pBytePixels;
                        *(pBytePixels + 3) = 0xFF;
                        *scan_pixels = white_pixel_value;
                        // Steps one row down in both buffers on each iteration.
                        scan_pixels += width;
                        up += line_pitch; mid += line_pitch; low += line_pitch;
                    }

                    // right column
                    scan_pixels = pDump + width * 2 - 1;
                    // The right column pass mirrors the left one: output and source start at the
                    // last column, and right = 0 reuses the centre column for the missing right
                    // neighbour.
                    up = pBasePixels + line_pitch - 4;
                    mid = up + line_pitch;
                    low = mid + line_pitch;
                    left = -4;
                    right = 0;
                    for (ri = 0; ri < height - 2; ri++)
                    {
                        luminosity = 10 * (*mid)
                            - up[left] - *up - up[right]
                            - mid[left] - mid[right]
                            - low[left] - *low - low[right];
                        luminosity = ~(luminosity >> 31) & luminosity;
                        luminosity_mod = (510 - luminosity) >> 31;
                        luminosity = (~luminosity_mod & luminosity) |
                            (luminosity_mod & 510);
                        *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                        *(pBytePixels + 1) = *pBytePixels;
                        *(pBytePixels + 2) = *pBytePixels;
                        *(pBytePixels + 3) = 0xFF;
                        *scan_pixels = white_pixel_value;
                        scan_pixels += width;
                        up += line_pitch; mid += line_pitch; low += line_pitch;
                    }
                }
                else
                {
                    // single column image
                    scan_pixels = pDump + 1;
                    // With width 1, line_pitch is 4, so adding 4 bytes moves one row down. Both
                    // horizontal offsets are 0 because the column has no side neighbours.
                    up = pBasePixels;
                    mid = up + 4;
                    low = mid + 4;
                    left = 0;
                    right = 0;
                    for (ri = 0; ri < height - 2; ri++)
                    {
                        luminosity = 10 * (*mid)
                            - up[left] - *up - up[right]
                            - mid[left] - mid[right]
                            - low[left] - *low - low[right];
                        luminosity = ~(luminosity >> 31) & luminosity;
                        luminosity_mod = (510 - luminosity) >> 31;
                        luminosity = (~luminosity_mod & luminosity) |
                            (luminosity_mod & 510);
                        *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                        *(pBytePixels + 1) = *pBytePixels;
                        *(pBytePixels + 2) = *pBytePixels;
                        *(pBytePixels + 3) = 0xFF;
                        *scan_pixels = white_pixel_value;
                        // Each row holds one pixel here, so advancing by one pixel also advances
                        // one row.
                        scan_pixels++;
                        up += 4; mid += 4; low += 4;
                    }
                }
            }

            // The edge-row passes cover only columns 1 to width - 2, so they need at least three
            // columns.
            if (width >= 3)
            {
                if (height >= 2)
                {
                    // top row
                    scan_pixels = pDump + 1;
                    // Top row pass: there is no row above, so mid is aliased to up, and the row-0
                    // values stand in for the missing row.
                    up = pBasePixels + 4;
                    mid = up;
                    low = mid + line_pitch;
                    left = -4;
                    right = 4;
                    for (ci = 0; ci < width - 2; ci++)
                    {
                        luminosity = 10 * (*mid)
                            - up[left] - *up - up[right]
                            - mid[left] - mid[right]
                            - low[left] - *low - low[right];
                        luminosity = ~(luminosity >> 31) & luminosity;
                        luminosity_mod = (510 - luminosity) >> 31;
                        luminosity = (~luminosity_mod & luminosity) |
                            (luminosity_mod & 510);
                        *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                        *(pBytePixels + 1) = *pBytePixels;
                        *(pBytePixels + 2) = *pBytePixels;
                        *(pBytePixels + 3) = 0xFF;
                        *scan_pixels = white_pixel_value;
                        scan_pixels++;
                        up += 4; mid += 4; low += 4;
                    }

                    // bottom row
                    scan_pixels = pDump + width * height - width + 1;
                    // Bottom row pass: up points at row height - 2, column 1, and mid at the last
                    // row, while low repeats mid for the missing row below. The output starts at
                    // the matching position, width * height - width + 1.
                    up = pBasePixels + (height - 2) * line_pitch + 4;
                    mid = up + line_pitch;
                    low = mid;
                    left = -4;
                    right = 4;
                    for (ci = 0; ci < width - 2; ci++)
                    {
                        luminosity = 10 * (*mid)
                            - up[left] - *up - up[right]
                            - mid[left] - mid[right]
                            - low[left] - *low - low[right];
                        luminosity = ~(luminosity >> 31) & luminosity;
                        luminosity_mod = (510 - luminosity) >> 31;
                        luminosity = (~luminosity_mod & luminosity) |
                            (luminosity_mod & 510);
                        *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                        *(pBytePixels + 1) = *pBytePixels;
                        *(pBytePixels + 2) = *pBytePixels;
                        *(pBytePixels + 3) = 0xFF;
                        *scan_pixels = white_pixel_value;
                        scan_pixels++;
                        up += 4; mid += 4; low += 4;
                    }
                }
                else
                {
                    // single row image
                    scan_pixels = pDump + 1;
                    // Single-row image: with no rows above or below, up, mid and low all point at
                    // the same row.
                    up = pBasePixels + 4;
                    mid = up;
                    low = mid;
                    left = -4;
                    right = 4;
                    for (ci = 0; ci < width - 2; ci++)
                    {
                        luminosity = 10 * (*mid)
                            - up[left] - *up - up[right]
                            - mid[left] - mid[right]
                            - low[left] - *low - low[right];
                        luminosity = ~(luminosity >> 31) & luminosity;
                        luminosity_mod = (510 - luminosity) >> 31;
                        luminosity = (~luminosity_mod & luminosity) |
                            (luminosity_mod & 510);
                        *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                        *(pBytePixels + 1) = *pBytePixels;
                        *(pBytePixels + 2) = *pBytePixels;
                        *(pBytePixels + 3) = 0xFF;
                        *scan_pixels = white_pixel_value;
                        scan_pixels++;
                        up += 4; mid += 4; low += 4;
                    }
                }
            }

            // The corners need at least a 2 x 2 image, because each corner reads a side neighbour
            // and a vertical neighbour. Images one pixel wide or high fall through to the
            // single-pixel or end cases below.
            if (width >= 2 && height >= 2)
            {
                // upper left corner
                scan_pixels = pDump;
                // Upper left corner: mid = up replaces the missing row above, and left = 0
                // replaces the missing left column.
                up = pBasePixels;
                mid = up;
                low = mid + line_pitch;
                left = 0;
                right = 4;
                luminosity = 10 * (*mid)
                    - up[left] - *up - up[right]
                    - mid[left] - mid[right]
                    - low[left] - *low - low[right];
                luminosity = ~(luminosity >> 31) & luminosity;
                luminosity_mod = (510 - luminosity) >> 31;
                luminosity = (~luminosity_mod & luminosity) |
                    (luminosity_mod & 510);
                *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                *(pBytePixels + 1) = *pBytePixels;
                *(pBytePixels + 2) = *pBytePixels;
                *(pBytePixels + 3) = 0xFF;
                *scan_pixels = white_pixel_value;

                // upper right corner
                scan_pixels = pDump + width - 1;
                // Upper right corner: starts at the last pixel of row 0 and uses right = 0 for the
                // missing right column.
                up = pBasePixels + line_pitch - 4;
                mid = up;
                low = mid + line_pitch;
                left = -4;
                right = 0;
                luminosity = 10 * (*mid)
                    - up[left] - *up - up[right]
                    - mid[left] - mid[right]
                    - low[left] - *low - low[right];
                luminosity = ~(luminosity >> 31) & luminosity;
                luminosity_mod = (510 - luminosity) >> 31;
                luminosity = (~luminosity_mod & luminosity) |
                    (luminosity_mod & 510);
                *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                *(pBytePixels + 1) = *pBytePixels;
                *(pBytePixels + 2) = *pBytePixels;
                *(pBytePixels + 3) = 0xFF;
                *scan_pixels = white_pixel_value;

                // bottom left corner
                scan_pixels = pDump + width * height - width;
                // Bottom left corner: up is row height - 2, mid is the last row, and low = mid
                // stands in for the missing row below.
                up = pBasePixels + (height - 2) * line_pitch;
                mid = up + line_pitch;
                low = mid;
                left = 0;
                right = 4;
                luminosity = 10 * (*mid)
                    - up[left] - *up - up[right]
                    - mid[left] - mid[right]
                    - low[left] - *low - low[right];
                luminosity = ~(luminosity >> 31) & luminosity;
                luminosity_mod = (510 - luminosity) >> 31;
                luminosity = (~luminosity_mod & luminosity) |
                    (luminosity_mod & 510);
                *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                *(pBytePixels + 1) = *pBytePixels;
                *(pBytePixels + 2) = *pBytePixels;
                *(pBytePixels + 3) = 0xFF;
                *scan_pixels = white_pixel_value;

                // bottom right corner
                scan_pixels = pDump + width * height - 1;
                // (height - 1) * line_pitch - 4 is the last pixel of row height - 2, so mid lands
                // on the final pixel of the image.
                up = pBasePixels + (height - 1) * line_pitch - 4;
                mid = up + line_pitch;
                low = mid;
                left = -4;
                right = 0;
                luminosity = 10 * (*mid)
                    - up[left] - *up - up[right]
                    - mid[left] - mid[right]
                    - low[left] - *low - low[right];
                luminosity = ~(luminosity >> 31) & luminosity;
                luminosity_mod = (510 - luminosity) >> 31;
                luminosity = (~luminosity_mod & luminosity) |
                    (luminosity_mod & 510);
                *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                *(pBytePixels + 1) = *pBytePixels;
                *(pBytePixels + 2) = *pBytePixels;
                *(pBytePixels + 3) = 0xFF;
                *scan_pixels = white_pixel_value;
            }
            else if (width == 1 && height == 1)
            {
                // single pixel image
                scan_pixels = pDump;
                // Single-pixel image: all eight neighbour reads return the pixel itself, so the
                // result is always 10v - 8v = 2v.
                up = pBasePixels;
                mid = up;
                low = mid;
                left = 0;
                right = 0;
                luminosity = 10 * (*mid)
                    - up[left] - *up - up[right]
                    - mid[left] - mid[right]
                    - low[left] - *low - low[right];
                luminosity = ~(luminosity >> 31) & luminosity;
                luminosity_mod = (510 - luminosity) >> 31;
                luminosity = (~luminosity_mod & luminosity) |
                    (luminosity_mod & 510);
                *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                *(pBytePixels + 1) = *pBytePixels;
                *(pBytePixels + 2) = *pBytePixels;
                *(pBytePixels + 3) = 0xFF;
                *scan_pixels = white_pixel_value;
            }
            else if (width == 1)
            {
                // top end of a single column image
                scan_pixels = pDump;
                // Reached for width 1 with height at least 2, because the 1 x 1 case was handled
                // above. Here low is the next pixel, since line_pitch is 4, and up repeats mid.
                up = pBasePixels;
                mid = up;
                low = mid + 4;
                left = 0;
                right = 0;
                luminosity = 10 * (*mid)
                    - up[left] - *up - up[right]
                    - mid[left] - mid[right]
                    - low[left] - *low - low[right];
                luminosity = ~(luminosity >> 31) & luminosity;
                luminosity_mod = (510 - luminosity) >> 31;
                luminosity = (~luminosity_mod & luminosity) |
                    (luminosity_mod & 510);
                *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                *(pBytePixels + 1) = *pBytePixels;
                *(pBytePixels + 2) = *pBytePixels;
                *(pBytePixels + 3) = 0xFF;
                *scan_pixels = white_pixel_value;

                // bottom end of a single column image
                scan_pixels = pDump + height - 1;
                // The bottom end keeps left and right at 0 from the top end; up is the
                // second-to-last pixel and mid is the last.
                up = pBasePixels + (height - 2) * 4;
                mid = up + 4;
                low = mid;
                luminosity = 10 * (*mid)
                    - up[left] - *up - up[right]
                    - mid[left] - mid[right]
                    - low[left] - *low - low[right];
                luminosity = ~(luminosity >> 31) & luminosity;
                luminosity_mod = (510 - luminosity) >> 31;
                luminosity = (~luminosity_mod & luminosity) |
                    (luminosity_mod & 510);
                *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                *(pBytePixels + 1) = *pBytePixels;
                *(pBytePixels + 2) = *pBytePixels;
                *(pBytePixels + 3) = 0xFF;
                *scan_pixels = white_pixel_value;
            }
            else
            {
                // left end of a single row image
                scan_pixels = pDump;
                // Reached only for height 1 with width at least 2, since the earlier branches took
                // every other combination. Up, mid and low share the single row.
                up = pBasePixels;
                mid = up;
                low = mid;
                left = 0;
                right = 4;
                luminosity = 10 * (*mid)
                    - up[left] - *up - up[right]
                    - mid[left] - mid[right]
                    - low[left] - *low - low[right];
                luminosity = ~(luminosity >> 31) & luminosity;
                luminosity_mod = (510 - luminosity) >> 31;
                luminosity = (~luminosity_mod & luminosity) |
                    (luminosity_mod & 510);
                *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                *(pBytePixels + 1) = *pBytePixels;
                *(pBytePixels + 2) = *pBytePixels;
                *(pBytePixels + 3) = 0xFF;
                *scan_pixels = white_pixel_value;

                // right end of a single row image
                scan_pixels = pDump + width - 1;
                // Right end: takes the last pixel of the row, with right = 0 for the missing
                // neighbour.
                up = pBasePixels + line_pitch - 4;
                mid = up;
                low = mid;
                left = -4;
                right = 0;
                luminosity = 10 * (*mid)
                    - up[left] - *up - up[right]
                    - mid[left] - mid[right]
                    - low[left] - *low - low[right];
                luminosity = ~(luminosity >> 31) & luminosity;
                luminosity_mod = (510 - luminosity) >> 31;
                luminosity = (~luminosity_mod & luminosity) |
                    (luminosity_mod & 510);
                *pBytePixels = ImageLookupTables.Step2Table[luminosity];
                *(pBytePixels + 1) = *pBytePixels;
                *(pBytePixels + 2) = *pBytePixels;
                *(pBytePixels + 3) = 0xFF;
                *scan_pixels = white_pixel_value;
            }

            // A scratch result is always copied into pPixels, because it would otherwise be lost
            // when the block is freed. With a caller-supplied outPixels, the copy happens only
            // when includeInterior is set, and it overwrites the source with the filtered image.
            if (includeInterior || pageDump != null)
            {
                for (int i = 0; i < num_pixels; i++)
                    pPixels[i] = pDump[i];
            }

            // Released here on success; clearing the reference means the catch block won't dispose
            // it a second time.
            if (pageDump != null)
            {
                pageDump.Dispose();
                pageDump = null;
            }
        }
        catch (Exception e)
        {
            // Frees the scratch block before rethrowing, so a failed pass does not leave it
            // allocated.
            if (pageDump != null)
            {
                pageDump.Dispose();
                pageDump = null;
            }
            // Every failure inside the try, including AbortException from a failed allocation,
            // reaches the caller as LookupMissException, which is given the original exception.
            throw new LookupMissException((object)e);
        }
    }

    /// <summary>
    /// Routes a filter request by pixelBorderSize: 0 and 1 go to ApplyEdgeFilter3 and 2 goes to
    /// ProcessImage. The other arguments are passed through unchanged.
    /// </summary>
    unsafe static private void DispatchFilter5(
        int pixelBorderSize,
        int width,
        int height,
        uint* pPixels,
        uint *outPixels,
        bool includeInterior)
    {
        // Only 0, 1 and 2 are accepted, so the default case below is reached only if this check
        // and the switch cases stop matching.
        if (pixelBorderSize < 0 || pixelBorderSize > 2)
            throw new InvalidArgumentException();
        int PF_ARGB32 = pixelBorderSize;
        switch (PF_ARGB32)
        {
            // Cases 0 and 1 make the same call with the same arguments.
            case 0:
                ApplyEdgeFilter3(
                    width,
                    height,
                    pPixels,
                    outPixels,
                    includeInterior);
                break;
            case 1:
                ApplyEdgeFilter3(
                    width,
                    height,
                    pPixels,
                    outPixels,
                    includeInterior);
                break;
            // Only a value of 2 selects the 3 x 3 kernel in ProcessImage.
            case 2:
                ProcessImage(
                    width,
                    height,
                    pPixels,
                    outPixels,
                    includeInterior);
                break;
            default:
                throw new InvalidStateException();
        }
    }
}
