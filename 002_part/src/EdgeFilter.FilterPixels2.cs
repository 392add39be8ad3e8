internal sealed partial class EdgeFilter
{
    private static unsafe uint ComputePixel(byte* topLeft, byte* top, byte* topRight, byte* left, byte* center, byte* right, byte* bottomLeft, byte* bottom, byte* bottomRight)
    {
        // Applies a 3x3 kernel to the first byte of each of the nine pixels: centre weight 12 (16c
        // − 4c) and weight −1 on each of the eight neighbours, so the weights add up to 4. For
        // example, nine pixels all at 100 give 1200 − 800 = 400, a centre of 255 with zero
        // neighbours gives 3060, and a centre of 0 with neighbours at 255 gives −2040.
        int sum = -*topLeft - *top - *topRight - *left + ((*center << 4) - (*center << 2)) - *right - *bottomLeft - *bottom - *bottomRight;
        // Branch-free lower clamp: sum >> 31 is −1 for a negative sum and 0 otherwise, so the
        // inverted mask zeroes negative sums and keeps the rest, turning −2040 into 0.
        sum = ~(sum >> 31) & sum;
        // Subtraction binds tighter than the shift, so this is (1020 − sum) >> 31, which is −1
        // exactly when sum exceeds 1020 and 0 otherwise.
        int mask = 1020 - sum >> 31;
        // Picks 1020 when the mask is set and keeps sum otherwise, so 3060 becomes 1020; the index
        // lies in 0..1020 and LookupTables.G needs at least 1021 entries.
        sum = ~mask & sum | mask & 1020;
        uint pixel = 0u;
        // The uint's storage is written byte by byte; the first three bytes in memory get the same
        // table value and the fourth is fixed at 255, whatever the source pixels held there.
        byte* bytes = (byte*)(&pixel);
        bytes[0] = LookupTables.G[sum];
        bytes[1] = bytes[0];
        bytes[2] = bytes[0];
        bytes[3] = 255;
        return pixel;
    }

    /// <summary>
    /// Filters every pixel of a width×height image of 4-byte pixels with ComputePixel, writing
    /// results to a separate output and never back into source while reading. The interior goes
    /// first, then the side columns, then the top and bottom rows, then the corners. Neighbours
    /// outside the image are replaced by the nearest pixel on the border, by aiming the pointers
    /// for the missing row or column at the centre's own row or column.
    /// </summary>
    private static unsafe void FilterPixels2(int width, int height, uint* source, uint* target, bool copyBack)
    {
        int pixelCount;
        uint* dest;
        byte* topLeft;
        byte* top;
        byte* topRight;
        byte* left;
        byte* center;
        byte* right;
        byte* bottomLeft;
        byte* bottom;
        byte* bottomRight;
        NativeBuffer buffer = null;
        uint* output;
        // The size and null checks run before the try block, so they throw IndexFault directly
        // instead of being wrapped in FormatFault.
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
            // Number of pixels; byte offsets below use width << 2 as the row stride because each
            // pixel is 4 bytes.
            pixelCount = width * height;
            if (target == null)
            {
                // With no target, a scratch buffer is allocated whose size is the byte count
                // rounded up to a multiple of 4096: a 10×10 image (400 bytes) gets 4096, and a
                // 32×32 image (exactly 4096 bytes) gets 4096 unchanged.
                buffer = BufferAllocator.dhx((pixelCount * 4 >> 12 << 12 == pixelCount * 4) ? (pixelCount * 4) : ((pixelCount * 4 >> 12 << 12) + 4096), false);
                if (buffer == null)
                {
                    // This throw is inside the try block, so callers see it wrapped in a
                    // FormatFault.
                    throw new EmptyFault();
                }
                output = (uint*)buffer.dhc;
            }
            else
            {
                output = target;
            }
            // Interior pass, rows 1..height−2 and columns 1..width−2; dest starts at row 1, column
            // 1, and the nine byte pointers start on the 3×3 block whose top-left is pixel 0.
            if (width >= 3 && height >= 3)
            {
                dest = output + width + 1;
                topLeft = (byte*)source;
                left = topLeft + (width << 2);
                bottomLeft = left + (width << 2);
                top = topLeft + 4;
                center = left + 4;
                bottom = bottomLeft + 4;
                topRight = top + 4;
                right = center + 4;
                bottomRight = bottom + 4;
                for (int row = 0; row < height - 2; row++)
                {
                    for (int col = 0; col < width - 2; col++)
                    {
                        *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                        dest++;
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
                    // After width−2 pixels the window's centre sits on the last column, so
                    // skipping 2 pixels (8 bytes) puts it on column 1 of the next row. With width
                    // 5, the centre ends at column 4 and moves on to column 1 of the next row.
                    dest += 2;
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

            // Left and right columns for rows 1..height−2; the corners are left to the final pass.
            if (height >= 3)
            {
                if (width >= 2)
                {
                    // Left column: the missing column −1 is replaced by column 0, so topLeft/top,
                    // left/center and bottomLeft/bottom are the same pixels.
                    dest = output + width;
                    topLeft = (byte*)source;
                    left = topLeft + (width << 2);
                    bottomLeft = left + (width << 2);
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = bottom + 4;
                    for (int row = 0; row < height - 2; row++)
                    {
                        *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                        dest += width;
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
                    // Right column starts at row 1, last column (output + 2·width − 1); source +
                    // width − 1 is uint arithmetic, landing on the last pixel of row 0.
                    dest = output + (width << 1) - 1;
                    topRight = (byte*)(source + width - 1);
                    right = topRight + (width << 2);
                    bottomRight = right + (width << 2);
                    top = topRight;
                    center = right;
                    bottom = bottomRight;
                    // The missing column to the right is replaced by the last column, so only the
                    // left-hand pointers step back one pixel.
                    topLeft = top - 4;
                    left = center - 4;
                    bottomLeft = bottom - 4;
                    for (int row = 0; row < height - 2; row++)
                    {
                        *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                        dest += width;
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
                    // Single-column image with at least 3 rows: all three columns collapse onto
                    // the only column, and since the row stride is then 4 bytes, each pointer
                    // advances by one pixel per row. This fills pixels 1..height−2, leaving the
                    // two ends for the width == 1 branch further down.
                    dest = output + 1;
                    topLeft = (byte*)source;
                    left = topLeft + 4;
                    bottomLeft = left + 4;
                    top = topLeft;
                    center = left;
                    bottom = bottomLeft;
                    topRight = top;
                    right = center;
                    bottomRight = bottom;
                    for (int row = 0; row < height - 2; row++)
                    {
                        *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                        dest++;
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

            // Top and bottom rows for columns 1..width−2, again leaving the corners for later.
            if (width >= 3)
            {
                if (height >= 2)
                {
                    // Top row: the missing row above is replaced by row 0, so the top and middle
                    // pointers of each column point to the same pixel.
                    dest = output + 1;
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left + (width << 2);
                    top = topLeft + 4;
                    center = top;
                    bottom = bottomLeft + 4;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = bottom + 4;
                    for (int col = 0; col < width - 2; col++)
                    {
                        *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                        dest++;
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
                    // Bottom row starts at the last row, column 1; topLeft is aimed at the first
                    // pixel of row height−2 and the missing row below repeats the last row.
                    dest = output + (width * height) - width + 1;
                    topLeft = (byte*)(source + (width * height) - (width << 1));
                    left = topLeft + (width << 2);
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = left + 4;
                    bottom = center;
                    topRight = top + 4;
                    right = center + 4;
                    bottomRight = right;
                    for (int col = 0; col < width - 2; col++)
                    {
                        *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                        dest++;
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
                    // Single-row image: the rows above and below both collapse onto row 0, so each
                    // column's three pointers are one pixel.
                    dest = output + 1;
                    topLeft = (byte*)source;
                    left = topLeft;
                    bottomLeft = left;
                    top = topLeft + 4;
                    center = top;
                    bottom = center;
                    topRight = top + 4;
                    right = topRight;
                    bottomRight = right;
                    for (int col = 0; col < width - 2; col++)
                    {
                        *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                        dest++;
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

            // Corner pass for images at least 2×2; every other pixel has already been written, so
            // a 2×2 image is filled entirely here.
            if (width >= 2 && height >= 2)
            {
                dest = output;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + (width << 2);
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top + 4;
                right = topRight;
                bottomRight = bottom + 4;
                *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                dest = output + width - 1;
                topRight = (byte*)(source + width - 1);
                right = topRight;
                bottomRight = right + (width << 2);
                top = topRight;
                center = top;
                bottom = bottomRight;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = bottom - 4;
                *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                // Bottom-left corner: the window's top row is row height−2, and both the left
                // column and the lower row repeat the corner pixel's own column and row.
                dest = output + (width * height) - width;
                topLeft = (byte*)(source + (width * height) - (width << 1));
                left = topLeft + (width << 2);
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top + 4;
                right = center + 4;
                bottomRight = right;
                *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                dest = output + (width * height) - 1;
                // Last pixel of row height−2, so right lands on the image's last pixel.
                topRight = (byte*)(source + (width * height) - width - 1);
                right = topRight + (width << 2);
                bottomRight = right;
                top = topRight;
                center = right;
                bottom = center;
                topLeft = top - 4;
                left = center - 4;
                bottomLeft = left;
                *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
            }
            else if (width == 1 && height == 1)
            {
                // 1×1 image: all nine pointers hit the same pixel, giving 12c − 8c = 4c before
                // clamping (a value of 100 gives 400).
                dest = output;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top;
                right = topRight;
                bottomRight = right;
                *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
            }
            else if (width == 1)
            {
                // Single column with at least 2 rows: only the first and last pixels are written
                // here; rows between come from the single-column branch above.
                dest = output;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left + 4;
                top = topLeft;
                center = top;
                bottom = bottomLeft;
                topRight = top;
                right = topRight;
                bottomRight = bottom;
                *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                // With width 1 this is pixel height−1, and topLeft is pixel height−2 directly
                // above it.
                dest = output + (width * height) - width;
                topLeft = (byte*)(source + (width * height) - (width << 1));
                left = topLeft + 4;
                bottomLeft = left;
                top = topLeft;
                center = left;
                bottom = center;
                topRight = top;
                right = center;
                bottomRight = right;
                *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
            }
            else
            {
                // Remaining case is a single row of width at least 2: only its two end pixels are
                // written here, the middle coming from the single-row branch above.
                dest = output;
                topLeft = (byte*)source;
                left = topLeft;
                bottomLeft = left;
                top = topLeft;
                center = top;
                bottom = center;
                topRight = top + 4;
                right = topRight;
                bottomRight = right;
                *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
                dest = output + width - 1;
                topRight = (byte*)(source + width - 1);
                right = topRight;
                bottomRight = right;
                top = topRight;
                center = top;
                bottom = center;
                topLeft = top - 4;
                left = topLeft;
                bottomLeft = left;
                *dest = ComputePixel(topLeft, top, topRight, left, center, right, bottomLeft, bottom, bottomRight);
            }
            // The result is copied into source only after every pixel is done, so no pixel reads a
            // neighbour that was already filtered; with a scratch buffer the copy always happens,
            // so the result ends up in source.
            if (copyBack || buffer != null)
            {
                for (int i = 0; i < pixelCount; i++)
                {
                    source[i] = output[i];
                }
            }
            // Frees the scratch buffer on success; it is nulled so the catch block cannot dispose
            // it again.
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
        }
        catch (System.Exception ex)
        {
            // Any failure inside the try frees the scratch buffer and is rethrown as a FormatFault
            // wrapping the original exception.
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
            throw new FormatFault(ex);
        }
    }

    private static unsafe void FilterByMode(int mode, int width, int height, uint* source, uint* target, bool copyBack)
    {
        // Modes outside 0..2 throw IndexFault before any pixel is touched.
        if (mode < 0 || mode > 2)
        {
            throw new IndexFault();
        }
        switch (mode)
        {
            // Modes 0 and 1 both call ApplyKernelFilter2 with the same arguments; only mode 2 uses
            // FilterPixels2.
            case 0:
                ApplyKernelFilter2(width, height, source, target, copyBack);
                return;
            case 1:
                ApplyKernelFilter2(width, height, source, target, copyBack);
                return;
            case 2:
                FilterPixels2(width, height, source, target, copyBack);
                return;
        }
        throw new LimitFault();
    }
}
