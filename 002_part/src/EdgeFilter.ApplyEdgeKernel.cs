/*
 * Runs a 3×3 neighbourhood filter over a grid of 32-bit pixels. Each output pixel is sixteen times
 * its source value minus its eight neighbours, using the byte at the lowest address of each pixel.
 * The result is clamped to 0–2040, looked up in LookupTables.C and written as a pixel with three
 * equal bytes and a 0xFF byte. ApplyEdgeKernel fills the interior first, then the side columns,
 * then the top and bottom rows, then the corners; where a neighbour would fall outside the grid,
 * the nearest edge pixel is reused. SelectKernel range-checks a kind of 0–2 and sends 0 and 1 to
 * ApplySharpenFilter and 2 to ApplyEdgeKernel.
 */
using System;

internal sealed partial class EdgeFilter
{
    /// <summary>
    /// Filters width×height pixels from source into target, or into a temporary buffer when target
    /// is null. Source and any target must each hold at least width*height 32-bit pixels. Only
    /// source is read, so results are never fed back into later neighbourhoods. A temporary buffer
    /// is always copied back over source; a caller target is copied back only when copyBack is set.
    /// The interior, edge and corner stages below together write every output pixel once.
    /// </summary>
    private static unsafe void ApplyEdgeKernel(int width, int height, uint* source, uint* target, bool copyBack)
    {
        int pixelCount = 0;
        uint pixel = 0U;
        // pixelBytes will point into the local pixel, so its four bytes can be filled one by one
        // before the whole 32-bit value is stored.
        byte* pixelBytes = null;
        uint* output = null;
        int mask = 0;
        // The nine window pointers address the first byte of the centre pixel and its eight
        // neighbours. The edge stages alias some of them to the same pixel to replicate the
        // border.
        byte* center = null;
        byte* top = null;
        byte* bottom = null;
        byte* left = null;
        byte* topLeft = null;
        byte* bottomLeft = null;
        byte* right = null;
        byte* topRight = null;
        byte* bottomRight = null;
        int sum = 0;
        NativeBuffer buffer = null;
        uint* destination = null;
        // These checks sit before the try block, so their IndexFaults reach the caller directly
        // rather than being wrapped in FormatFault.
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (source == null)
        {
            throw new IndexFault();
        }
        try
        {
            int row = 0;
            int column = 0;
            pixelCount = width * height;
            if (target == null)
            {
                // Allocates pixelCount*4 bytes rounded up to a multiple of 4096. Shifting right
                // then left by 12 drops any remainder, and if that changed the value, one more
                // 4096 is added. 1000 pixels need 4000 bytes, which round to 4096; 1024 pixels
                // give exactly 4096; 1025 pixels give 4100, which becomes 8192.
                buffer = BufferAllocator.dhx(((pixelCount << 2) >> 12 << 12 != pixelCount << 2 ? ((pixelCount << 2) >> 12 << 12) + 4096 : pixelCount << 2), false);
                // A null allocation becomes EmptyFault, which the catch below wraps in
                // FormatFault.
                if (buffer == null)
                {
                    throw new EmptyFault();
                }
                // The buffer's dhc address becomes the base of the output grid.
                destination = (uint*)buffer.dhc;
            }
            else
            {
                // With a caller-supplied target the output is written straight there.
                destination = target;
            }
            pixelBytes = (byte*)&pixel;
            // The interior pass needs at least three rows and three columns so that every window
            // lies fully inside the grid.
            if (width >= 3 && height >= 3)
            {
                // Output starts at row 1, column 1, that is width + 1 pixels in. The window's
                // top-left starts at row 0, column 0, so its centre lines up with the output
                // pixel. Window pointers are byte pointers: one pixel is 4 bytes and one row is
                // width << 2 bytes.
                output = (uint*)((byte*)(destination + width) + 4);
                topLeft = (byte*)source;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = topLeft + 4;
                center = left + 4;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = center + 4;
                bottomRight = bottom + 4;
                for (row = 0; row < height - 2; row++)
                {
                    for (column = 0; column < width - 2; column++)
                    {
                        // Weighs the centre by 16 (shift left by 4) and each neighbour by -1. A
                        // flat area of 100 gives 1600 - 800 = 800. A 255 centre on black gives
                        // 4080, and a black centre among 255s gives -2040.
                        sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        // Branch-free clamp at zero. For a negative sum, sum >> 31 is -1 and its
                        // complement 0 clears the value; otherwise the mask is all ones and sum
                        // passes through. So -2040 becomes 0.
                        sum = ~(sum >> 31) & sum;
                        // mask is -1 only when sum exceeds 2040 (8 × 255), because 2040 - sum is
                        // then negative. The next line then picks 2040, otherwise sum: 4080
                        // becomes 2040 and 800 stays 800. Every index into LookupTables.C is thus
                        // 0–2040.
                        mask = 2040 - sum >> 31;
                        sum = (~mask & sum) | (mask & 2040);
                        *pixelBytes = LookupTables.C[sum];
                        // The looked-up byte is copied into the next two bytes and the fourth byte
                        // is set to 0xFF.
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = 0xFF;
                        *output = pixel;
                        output++;
                        // All nine window pointers move one pixel right, in step with the output.
                        topLeft += 4;
                        left += 4;
                        bottomLeft += 4;
                        top += 4;
                        center += 4;
                        bottom += 4;
                        topRight += 4;
                        right += 4;
                        bottomRight += 4;
                    }
                    // After width - 2 columns, the output sits on the last column and the window's
                    // left edge on column width - 2. Skipping two more pixels puts the output on
                    // column 1 and the window on column 0 of the next row.
                    output += 2;
                    topLeft += 8;
                    left += 8;
                    bottomLeft += 8;
                    top += 8;
                    center += 8;
                    bottom += 8;
                    topRight += 8;
                    right += 8;
                    bottomRight += 8;
                }
            }
            // The side columns exclude the first and last rows, which the row and corner stages
            // below handle.
            if (height >= 3)
            {
                if (width >= 2)
                {
                    // Left column, rows 1 to height - 2. There is no column to the left, so the
                    // left-hand neighbours alias column 0 itself, replicating the edge pixel.
                    output = destination + width;
                    topLeft = (byte*)source;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;
                    for (row = 0; row < height - 2; row++)
                    {
                        sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2040 - sum >> 31;
                        sum = (~mask & sum) | (mask & 2040);
                        *pixelBytes = LookupTables.C[sum];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = 0xFF;
                        *output = pixel;
                        // Steps down one row: the output by width pixels and the byte pointers by
                        // width << 2 bytes. The aliases are then rebuilt from the three new row
                        // pointers.
                        output += width;
                        topLeft += width << 2;
                        left += width << 2;
                        bottomLeft += width << 2;
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top + 4;
                        right = center + 4;
                        bottomRight = bottom + 4;
                    }
                    // Right column, starting at row 1, last column, which is pixel 2*width - 1.
                    // The right-hand neighbours alias the last column itself.
                    output = destination + (width << 1) - 1;
                    topRight = (byte*)(source + width - 1);
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = bottom - 4;
                    for (row = 0; row < height - 2; row++)
                    {
                        sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2040 - sum >> 31;
                        sum = (~mask & sum) | (mask & 2040);
                        *pixelBytes = LookupTables.C[sum];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = 0xFF;
                        *output = pixel;
                        output += width;
                        topRight += width << 2;
                        right += width << 2;
                        bottomRight += width << 2;
                        top = topRight;
                        center = right;
                        bottom = bottomRight;
                        topLeft = top - 4;
                        left = center - 4;
                        bottomLeft = bottom - 4;
                    }
                }
                else
                {
                    // A single column of at least three rows. With width 1, one row is 4 bytes and
                    // each horizontal neighbour is the pixel itself. For centre c, upper u and
                    // lower d the sum is 14c - 3u - 3d; all 100 gives 800.
                    output = destination + 1;
                    topLeft = (byte*)source;
                    left = topLeft + 4;
                    bottomLeft = left + 4;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                    for (row = 0; row < height - 2; row++)
                    {
                        sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2040 - sum >> 31;
                        sum = (~mask & sum) | (mask & 2040);
                        *pixelBytes = LookupTables.C[sum];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = 0xFF;
                        *output = pixel;
                        output++;
                        topLeft += 4;
                        left += 4;
                        bottomLeft += 4;
                        top = topLeft;
                        center = left;
                        bottom = bottomLeft;
                        topRight = top;
                        right = center;
                        bottomRight = bottom;
                    }
                }
            }
            // The top and bottom rows exclude the first and last columns, which the corner stage
            // handles.
            if (width >= 3)
            {
                if (height >= 2)
                {
                    // Top row, columns 1 to width - 2. There is no row above, so the upper
                    // neighbours alias row 0: topLeft equals left, top equals center, topRight
                    // equals right.
                    output = destination + 1;
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = topLeft + 4;
                    center = top;
                    bottom = bottomLeft + 4;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;
                    for (column = 0; column < width - 2; column++)
                    {
                        sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2040 - sum >> 31;
                        sum = (~mask & sum) | (mask & 2040);
                        *pixelBytes = LookupTables.C[sum];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = 0xFF;
                        *output = pixel;
                        output++;
                        topLeft += 4;
                        left = topLeft;
                        bottomLeft += 4;
                        top = topLeft + 4;
                        center = top;
                        bottom = bottomLeft + 4;
                        topRight = top + 4;
                        right = topRight;
                        bottomRight = bottom + 4;
                    }
                    // Bottom row, from row height - 1, column 1. The window's upper row is height
                    // - 2, and its missing lower row aliases row height - 1.
                    output = destination + width * height - width + 1;
                    topLeft = (byte*)(source + (width * height) - (width << 1));
                    left = topLeft + (width << 2);
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = left + 4;
                    bottom = center;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = right;
                    for (column = 0; column < width - 2; column++)
                    {
                        sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2040 - sum >> 31;
                        sum = (~mask & sum) | (mask & 2040);
                        *pixelBytes = LookupTables.C[sum];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = 0xFF;
                        *output = pixel;
                        output++;
                        topLeft += 4;
                        left += 4;
                        bottomLeft = left;
                        top = topLeft + 4;
                        center = left + 4;
                        bottom = center;
                        topRight = top + 4;
                        right = center + 4;
                        bottomRight = right;
                    }
                }
                else
                {
                    // A single row of at least three columns. Every vertical neighbour aliases the
                    // row itself, so for left l, centre c and right r the sum is 14c - 3l - 3r.
                    output = destination + 1;
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = top;
                    bottom = center;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = right;
                    for (column = 0; column < width - 2; column++)
                    {
                        sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                        sum = ~(sum >> 31) & sum;
                        mask = 2040 - sum >> 31;
                        sum = (~mask & sum) | (mask & 2040);
                        *pixelBytes = LookupTables.C[sum];
                        pixelBytes[1] = *pixelBytes;
                        pixelBytes[2] = *pixelBytes;
                        pixelBytes[3] = 0xFF;
                        *output = pixel;
                        output++;
                        topLeft += 4;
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
            if (width >= 2 && height >= 2)
            {
                // Top-left corner: the missing row above and column to the left fall back to pixel
                // (0,0). This gives 13c - 2r - 2b - br for centre, right, below and below-right;
                // all 100 gives 800.
                output = destination;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;
                sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2040 - sum >> 31;
                sum = (~mask & sum) | (mask & 2040);
                *pixelBytes = LookupTables.C[sum];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = 0xFF;
                *output = pixel;
                // Top-right corner at pixel width - 1, with the missing right column and upper row
                // aliasing that pixel.
                output = destination + width - 1;
                topRight = (byte*)(source + width - 1);
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = bottom - 4;
                sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2040 - sum >> 31;
                sum = (~mask & sum) | (mask & 2040);
                *pixelBytes = LookupTables.C[sum];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = 0xFF;
                *output = pixel;
                // Bottom-left corner at the start of the last row. The window's upper row starts
                // at row height - 2.
                output = destination + (width * height) - width;
                topLeft = (byte*)(source + (width * height) - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top + 4;
                right = center + 4;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2040 - sum >> 31;
                sum = (~mask & sum) | (mask & 2040);
                *pixelBytes = LookupTables.C[sum];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = 0xFF;
                *output = pixel;
                // Bottom-right corner, the last pixel. topRight points at the last pixel of row
                // height - 2, and right one row below it.
                output = destination + (width * height) - 1;
                topRight = (byte*)(source + (width * height) - width - 1);
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = center;
                topLeft = top - 4;
                left = center - 4;
                bottomLeft = left;
                sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2040 - sum >> 31;
                sum = (~mask & sum) | (mask & 2040);
                *pixelBytes = LookupTables.C[sum];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = 0xFF;
                *output = pixel;
            }
            else if (width == 1 && height == 1)
            {
                // A lone pixel is its own neighbour eight times, so the sum is 16c - 8c = 8c; c =
                // 255 gives 2040, the top of the clamp range.
                output = destination;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top;
                right = topRight;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2040 - sum >> 31;
                sum = (~mask & sum) | (mask & 2040);
                *pixelBytes = LookupTables.C[sum];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = 0xFF;
                *output = pixel;
            }
            else if (width == 1)
            {
                // Top end of a single column with two or more rows. With width 1, the +4 byte step
                // reaches the next row. The sum is 11c - 3b for centre c and lower b.
                output = destination;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + 4;
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;
                sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2040 - sum >> 31;
                sum = (~mask & sum) | (mask & 2040);
                *pixelBytes = LookupTables.C[sum];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = 0xFF;
                *output = pixel;
                // Bottom end of the single column, at pixel height - 1. The window's upper row is
                // height - 2 and the missing lower row aliases the last pixel.
                output = destination + width * height - width;
                topLeft = (byte*)(source + (width * height) - (width << 1));
                left = topLeft + 4;
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top;
                right = center;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2040 - sum >> 31;
                sum = (~mask & sum) | (mask & 2040);
                *pixelBytes = LookupTables.C[sum];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = 0xFF;
                *output = pixel;
            }
            else
            {
                // Only the case height 1 with width 2 or more reaches here. The left end aliases
                // every missing neighbour to the first pixel, giving 11c - 3r.
                output = destination;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top + 4;
                right = topRight;
                bottomRight = right;
                sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2040 - sum >> 31;
                sum = (~mask & sum) | (mask & 2040);
                *pixelBytes = LookupTables.C[sum];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = 0xFF;
                *output = pixel;
                // Right end of the single row, at pixel width - 1, with its left neighbours all
                // aliasing pixel width - 2.
                output = destination + width - 1;
                topRight = (byte*)(source + width - 1);
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = center;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = left;
                sum = -*topLeft + -*top + -*topRight + -*left + (*center << 4) + -*right + -*bottomLeft + -*bottom + -*bottomRight;
                sum = ~(sum >> 31) & sum;
                mask = 2040 - sum >> 31;
                sum = (~mask & sum) | (mask & 2040);
                *pixelBytes = LookupTables.C[sum];
                pixelBytes[1] = *pixelBytes;
                pixelBytes[2] = *pixelBytes;
                pixelBytes[3] = 0xFF;
                *output = pixel;
            }
            // The copy runs after every read from source has finished. It is forced whenever a
            // temporary buffer holds the result, because that buffer is released next.
            if (copyBack || buffer != null)
            {
                for (int i = 0; i < pixelCount; i++)
                {
                    source[i] = destination[i];
                }
            }
            if (buffer != null)
            {
                // The temporary buffer is released on success; a caller target is left as it is.
                buffer.Dispose();
                buffer = null;
            }
        }
        catch (Exception ex)
        {
            // On any failure inside the try, including EmptyFault, the temporary buffer is
            // released before the exception is rethrown wrapped in FormatFault.
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
            throw new FormatFault(ex);
        }
    }
    /// <summary>
    /// Dispatches on kind: 0 and 1 go to ApplySharpenFilter and 2 goes to ApplyEdgeKernel. Width,
    /// height, the pointers and copyBack are passed on unchanged. Kinds outside 0–2 are rejected
    /// with IndexFault before the switch.
    /// </summary>
    private static unsafe void SelectKernel(int kind, int width, int height, uint* source, uint* target, bool copyBack)
    {
        if (kind < 0 || kind > 2)
        {
            throw new IndexFault();
        }
        int kernel = kind;

        switch (kernel)
        {
            // Kinds 0 and 1 make the same call with the same arguments, so they behave alike here.
            case 0:
                {
                    ApplySharpenFilter(width, height, source, target, copyBack);
                    break;
                }
            case 1:
                {
                    ApplySharpenFilter(width, height, source, target, copyBack);
                    break;
                }
            case 2:
                {
                    // Kind 2 runs the edge kernel in this file with the caller's arguments as
                    // given.
                    ApplyEdgeKernel(width, height, source, target, copyBack);
                    break;
                }
            default:
                {
                    throw new LimitFault();
                }
        }
    }
}
