/*
 * Computes a gray edge map from an image of 4-byte pixels. Each output pixel is 14 times the first
 * byte of its input pixel minus the first bytes of its eight neighbours, clamped to 0..1530,
 * mapped through ImageLookupTables.Step6Table, and written as an opaque gray pixel. RenderHueEdges
 * reads only from destination and writes into source, using a pooled scratch block when source is
 * null, then copies the result back when asked or when scratch was used. The image is split into
 * interior, sides, corners and one-row or one-column cases, and missing border neighbours are
 * replaced by pointing at the centre row or column. DispatchEdgeFilter selects this routine or
 * ApplyEdgeHue by an op code.
 */
using System;

internal sealed partial class EdgeFilter
{
    /// <summary>
    /// Treats destination as the input image and source as the output buffer, each width*height
    /// pixels in row order. Every neighbour read comes from destination while every write goes to
    /// source, so each output depends only on the unmodified input no matter which region is
    /// processed first.
    /// </summary>
    private static unsafe void RenderHueEdges(int width, int height, uint* destination, uint* source, bool forceToDestination)
    {
        // These checks sit outside the try block, so they surface as InvalidArgumentException,
        // while any failure inside the try reaches the caller wrapped in LookupMissException.
        if (width < 1) { throw new InvalidArgumentException(); }
        if (height < 1) { throw new InvalidArgumentException(); }
        if (destination == null) { throw new InvalidArgumentException(); }

        // Non-null only when this method allocated the output buffer itself, and that decides
        // below whether the result must be copied into destination and the block released.
        PooledBlock sourceOwner = null;
        try
        {
            // One output pixel is assembled here byte by byte through bgraBytes and then stored as
            // a single uint.
            uint bgra = 0;
            var bgraBytes = (byte*)&bgra;
            int length = width * height;
            // Bytes per row, used to move the up, mid and down pointers between rows; for example,
            // width 10 gives 40.
            int rowBytes = width << 2;
            if (source == null)
            {
                // The byte size of the image is rounded up to a multiple of 4096: a 10 by 10 image
                // needs 400 bytes, (400 + 4095) >> 12 is 1, and shifting back gives 4096.
                sourceOwner = BlockAllocator.AllocateStandardBytes(((length << 2) + 4095) >> 12 << 12, false);
                // A null block is turned into AbortException, which the catch below wraps like any
                // other failure.
                if (sourceOwner == null) { throw new AbortException(); }
                source = (uint*)sourceOwner.baseAddress;
            }

            uint* pd;
            byte* up, mid, down;
            // up, mid and down point at the first byte of the centre column in the row above, the
            // same row and the row below. left and right are byte offsets to the neighbour
            // columns, -4 and +4 inside the image. At a border, an offset of 0, or two row
            // pointers set equal, makes the missing neighbour reuse the centre's own row or
            // column.
            int left, right, sum;

            // The interior covers rows 1..height-2 and columns 1..width-2; it exists only when
            // both sides are at least 3.
            if (width >= 3 && height >= 3)
            {
                // pd starts at output pixel (row 1, column 1), and up at column 1 of row 0, so mid
                // sits directly over the pixel being computed.
                pd = source + width + 1;
                up = (byte*)destination + 4;
                mid = up + rowBytes;
                down = mid + rowBytes;
                left = -4;
                right = 4;
                for (int i = 0; i < height - 2; ++i)
                {
                    for (int j = 0; j < width - 2; ++j)
                    {
                        // (c << 4) - (c << 1) is 14c, and the eight neighbours are subtracted. A
                        // flat area of value v gives 14v - 8v = 6v, so 100 yields 600; the full
                        // span before clamping is -2040 to 3570.
                        sum = (mid[0] << 4) - (mid[0] << 1)
                            - up[left] - up[0] - up[right]
                            - mid[left] - mid[right]
                            - down[left] - down[0] - down[right];
                        // The upper bound 1530 is 6 * 255, the value a flat area of 255 produces;
                        // the clamp keeps the index inside 0..1530.
                        sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                        // The table value goes into the first three bytes of the pixel, and the
                        // fourth byte is set to 255.
                        bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                        bgraBytes[1] = bgraBytes[0];
                        bgraBytes[2] = bgraBytes[0];
                        bgraBytes[3] = 255;
                        *pd = bgra;
                        ++pd;
                        up += 4; mid += 4; down += 4;
                    }
                    // After width-2 pixels, pd sits on the last column; adding 2 skips that column
                    // and column 0 of the next row, landing on column 1. The byte pointers skip
                    // the same two pixels as 8 bytes.
                    pd += 2;
                    up += 8; mid += 8; down += 8;
                }
            }

            // Processes the left and right columns for rows 1..height-2; the corner rows are
            // handled further down.
            if (height >= 3)
            {
                if (width >= 2)
                {
                    // pd is row 1, column 0. left = 0 makes the missing left neighbours read the
                    // centre column again, and each step moves every pointer down one row.
                    pd = source + width;
                    up = (byte*)destination;
                    mid = up + rowBytes;
                    down = mid + rowBytes;
                    left = 0;
                    right = 4;
                    for (int i = 0; i < height - 2; ++i)
                    {
                        sum = (mid[0] << 4) - (mid[0] << 1)
                            - up[left] - up[0] - up[right]
                            - mid[left] - mid[right]
                            - down[left] - down[0] - down[right];
                        sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                        bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                        bgraBytes[1] = bgraBytes[0];
                        bgraBytes[2] = bgraBytes[0];
                        bgraBytes[3] = 255;
                        *pd = bgra;
                        pd += width;
                        up += rowBytes; mid += rowBytes; down += rowBytes;
                    }

                    // pd is row 1, column width-1, and up is column width-1 of row 0. right = 0
                    // makes the missing right neighbours repeat the centre column.
                    pd = source + (width << 1) - 1;
                    up = (byte*)(destination + width - 1);
                    mid = up + rowBytes;
                    down = mid + rowBytes;
                    left = -4;
                    right = 0;
                    for (int i = 0; i < height - 2; ++i)
                    {
                        sum = (mid[0] << 4) - (mid[0] << 1)
                            - up[left] - up[0] - up[right]
                            - mid[left] - mid[right]
                            - down[left] - down[0] - down[right];
                        sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                        bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                        bgraBytes[1] = bgraBytes[0];
                        bgraBytes[2] = bgraBytes[0];
                        bgraBytes[3] = 255;
                        *pd = bgra;
                        pd += width;
                        up += rowBytes; mid += rowBytes; down += rowBytes;
                    }
                }
                else
                {
                    // With width 1, consecutive pixels are consecutive rows, so the row pointers
                    // are 4 bytes apart and advance by 4. left and right are both 0, so all three
                    // columns of the kernel collapse onto the single column.
                    pd = source + 1;
                    up = (byte*)destination;
                    mid = up + 4;
                    down = mid + 4;
                    left = 0;
                    right = 0;
                    for (int i = 0; i < height - 2; ++i)
                    {
                        sum = (mid[0] << 4) - (mid[0] << 1)
                            - up[left] - up[0] - up[right]
                            - mid[left] - mid[right]
                            - down[left] - down[0] - down[right];
                        sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                        bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                        bgraBytes[1] = bgraBytes[0];
                        bgraBytes[2] = bgraBytes[0];
                        bgraBytes[3] = 255;
                        *pd = bgra;
                        ++pd;
                        up += 4; mid += 4; down += 4;
                    }
                }
            }

            // Processes the top and bottom rows for columns 1..width-2; the left and right offsets
            // are valid for every pixel there.
            if (width >= 3)
            {
                left = -4;
                right = 4;
                if (height >= 2)
                {
                    pd = source + 1;
                    up = (byte*)destination + 4;
                    // mid = up makes the missing row above read the top row itself, and down is
                    // row 1.
                    mid = up;
                    down = mid + rowBytes;
                    for (int j = 0; j < width - 2; ++j)
                    {
                        sum = (mid[0] << 4) - (mid[0] << 1)
                            - up[left] - up[0] - up[right]
                            - mid[left] - mid[right]
                            - down[left] - down[0] - down[right];
                        sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                        bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                        bgraBytes[1] = bgraBytes[0];
                        bgraBytes[2] = bgraBytes[0];
                        bgraBytes[3] = 255;
                        *pd = bgra;
                        ++pd;
                        up += 4; mid += 4; down += 4;
                    }

                    // pd is the last row at column 1. up is row height-2 at column 1, and down =
                    // mid repeats the last row for the missing row below.
                    pd = source + length - width + 1;
                    up = (byte*)(destination + length - (width << 1)) + 4;
                    mid = up + rowBytes;
                    down = mid;
                    for (int j = 0; j < width - 2; ++j)
                    {
                        sum = (mid[0] << 4) - (mid[0] << 1)
                            - up[left] - up[0] - up[right]
                            - mid[left] - mid[right]
                            - down[left] - down[0] - down[right];
                        sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                        bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                        bgraBytes[1] = bgraBytes[0];
                        bgraBytes[2] = bgraBytes[0];
                        bgraBytes[3] = 255;
                        *pd = bgra;
                        ++pd;
                        up += 4; mid += 4; down += 4;
                    }
                }
                else
                {
                    // With a single row, all three row pointers alias it, so only the left and
                    // right neighbours differ from the centre.
                    pd = source + 1;
                    up = (byte*)destination + 4;
                    mid = up;
                    down = up;
                    for (int j = 0; j < width - 2; ++j)
                    {
                        sum = (mid[0] << 4) - (mid[0] << 1)
                            - up[left] - up[0] - up[right]
                            - mid[left] - mid[right]
                            - down[left] - down[0] - down[right];
                        sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                        bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                        bgraBytes[1] = bgraBytes[0];
                        bgraBytes[2] = bgraBytes[0];
                        bgraBytes[3] = 255;
                        *pd = bgra;
                        ++pd;
                        up += 4; mid += 4; down += 4;
                    }
                }
            }

            // Each of the four corners needs both row aliasing and a zero column offset, so each
            // corner is computed once outside any loop.
            if (width >= 2 && height >= 2)
            {
                pd = source;
                up = (byte*)destination;
                mid = up;
                down = up + rowBytes;
                left = 0;
                right = 4;
                sum = (mid[0] << 4) - (mid[0] << 1)
                    - up[left] - up[0] - up[right]
                    - mid[left] - mid[right]
                    - down[left] - down[0] - down[right];
                sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                bgraBytes[1] = bgraBytes[0];
                bgraBytes[2] = bgraBytes[0];
                bgraBytes[3] = 255;
                *pd = bgra;

                pd = source + width - 1;
                up = (byte*)(destination + width - 1);
                mid = up;
                down = up + rowBytes;
                left = -4;
                right = 0;
                sum = (mid[0] << 4) - (mid[0] << 1)
                    - up[left] - up[0] - up[right]
                    - mid[left] - mid[right]
                    - down[left] - down[0] - down[right];
                sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                bgraBytes[1] = bgraBytes[0];
                bgraBytes[2] = bgraBytes[0];
                bgraBytes[3] = 255;
                *pd = bgra;

                pd = source + length - width;
                up = (byte*)(destination + length - (width << 1));
                mid = up + rowBytes;
                down = mid;
                left = 0;
                right = 4;
                sum = (mid[0] << 4) - (mid[0] << 1)
                    - up[left] - up[0] - up[right]
                    - mid[left] - mid[right]
                    - down[left] - down[0] - down[right];
                sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                bgraBytes[1] = bgraBytes[0];
                bgraBytes[2] = bgraBytes[0];
                bgraBytes[3] = 255;
                *pd = bgra;

                pd = source + length - 1;
                up = (byte*)(destination + length - width - 1);
                mid = up + rowBytes;
                down = mid;
                left = -4;
                right = 0;
                sum = (mid[0] << 4) - (mid[0] << 1)
                    - up[left] - up[0] - up[right]
                    - mid[left] - mid[right]
                    - down[left] - down[0] - down[right];
                sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                bgraBytes[1] = bgraBytes[0];
                bgraBytes[2] = bgraBytes[0];
                bgraBytes[3] = 255;
                *pd = bgra;
            }
            else if (width == 1 && height == 1)
            {
                // In a 1 by 1 image every neighbour is the pixel itself, so sum = 14c - 8c = 6c; c
                // = 255 gives exactly 1530.
                pd = source;
                up = (byte*)destination;
                mid = up;
                down = up;
                left = 0;
                right = 0;
                sum = (mid[0] << 4) - (mid[0] << 1)
                    - up[left] - up[0] - up[right]
                    - mid[left] - mid[right]
                    - down[left] - down[0] - down[right];
                sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                bgraBytes[1] = bgraBytes[0];
                bgraBytes[2] = bgraBytes[0];
                bgraBytes[3] = 255;
                *pd = bgra;
            }
            else if (width == 1)
            {
                // Width is 1 and height is at least 2, so only the top and bottom pixels remain.
                // When height is 3 or more, the pixels between them were already written by the
                // width-1 loop above.
                left = 0;
                right = 0;

                pd = source;
                up = (byte*)destination;
                mid = up;
                down = up + 4;
                sum = (mid[0] << 4) - (mid[0] << 1)
                    - up[left] - up[0] - up[right]
                    - mid[left] - mid[right]
                    - down[left] - down[0] - down[right];
                sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                bgraBytes[1] = bgraBytes[0];
                bgraBytes[2] = bgraBytes[0];
                bgraBytes[3] = 255;
                *pd = bgra;

                // Here width << 1 is 2, so up is the second-to-last pixel, which is row height-2,
                // and mid = up + 4 is the last pixel.
                pd = source + length - width;
                up = (byte*)(destination + length - (width << 1));
                mid = up + 4;
                down = mid;
                sum = (mid[0] << 4) - (mid[0] << 1)
                    - up[left] - up[0] - up[right]
                    - mid[left] - mid[right]
                    - down[left] - down[0] - down[right];
                sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                bgraBytes[1] = bgraBytes[0];
                bgraBytes[2] = bgraBytes[0];
                bgraBytes[3] = 255;
                *pd = bgra;
            }
            else // height == 1
            {
                // Height is 1 and width is at least 2, so only the two end pixels remain. When
                // width is 3 or more, the pixels between them came from the single-row loop above.
                pd = source;
                up = (byte*)destination;
                mid = up;
                down = up;
                left = 0;
                right = 4;
                sum = (mid[0] << 4) - (mid[0] << 1)
                    - up[left] - up[0] - up[right]
                    - mid[left] - mid[right]
                    - down[left] - down[0] - down[right];
                sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                bgraBytes[1] = bgraBytes[0];
                bgraBytes[2] = bgraBytes[0];
                bgraBytes[3] = 255;
                *pd = bgra;

                pd = source + width - 1;
                up = (byte*)(destination + width - 1);
                mid = up;
                down = up;
                left = -4;
                right = 0;
                sum = (mid[0] << 4) - (mid[0] << 1)
                    - up[left] - up[0] - up[right]
                    - mid[left] - mid[right]
                    - down[left] - down[0] - down[right];
                sum = sum < 0 ? 0 : (sum > 1530 ? 1530 : sum);
                bgraBytes[0] = ImageLookupTables.Step6Table[sum];
                bgraBytes[1] = bgraBytes[0];
                bgraBytes[2] = bgraBytes[0];
                bgraBytes[3] = 255;
                *pd = bgra;
            }

            // The result lives in source. It is copied into destination when the caller asks, or
            // when source was the scratch block, since that memory is released next.
            if (forceToDestination || sourceOwner != null)
            {
                for (int i = 0; i < length; ++i)
                {
                    destination[i] = source[i];
                }
            }
            // Setting the owner to null after disposing keeps the catch block from releasing the
            // same block a second time.
            if (sourceOwner != null)
            {
                sourceOwner.Dispose();
                sourceOwner = null;
            }
        }
        catch (Exception ex)
        {
            // Releases the scratch block on any failure before rethrowing, so an allocated block
            // is not left held.
            if (sourceOwner != null)
            {
                sourceOwner.Dispose();
                sourceOwner = null;
            }
            // Any exception raised in the try block, including AbortException from a failed
            // allocation, reaches the caller as LookupMissException with the original as its inner
            // exception.
            throw new LookupMissException(ex);
        }
    }

    /// <summary>
    /// Routes an edge-filter request by op code, passing every other argument through unchanged.
    /// </summary>
    private static unsafe void DispatchEdgeFilter(int op, int width, int height, uint* destination, uint* source, bool forceToDestination)
    {
        // Only 0, 1 and 2 are accepted; anything else fails before a filter runs.
        if (op < 0 || op > 2) { throw new InvalidArgumentException(); }
        switch (op)
        {
            case 0:
                {
                    // Ops 0 and 1 make the same call with identical arguments.
                    ApplyEdgeHue(width, height, destination, source, forceToDestination);
                    break;
                }
            case 1:
                {
                    ApplyEdgeHue(width, height, destination, source, forceToDestination);
                    break;
                }
            case 2:
                {
                    // Op 2 selects the neighbour-difference edge map defined above.
                    RenderHueEdges(width, height, destination, source, forceToDestination);
                    break;
                }
            // The range check above rejects every value outside the three cases first, so this
            // branch is reached only if the check and the cases stop matching.
            default: { throw new InvalidStateException(); }
        }
    }
}
