/*
 * Sharpens a 32-bit-per-pixel image with a 3x3 kernel that weights the centre by 17 and subtracts
 * each of the eight neighbours. SharpenImage walks the image in four passes (interior, side
 * columns, top and bottom rows, corners), and wherever a neighbour would fall outside the image it
 * passes the nearest in-image pixel instead. Each pass hands nine pixel pointers to SharpenPixel,
 * which clamps the kernel sum per channel and maps it through ImageLookupTables.Step9Table.
 * Results go to the caller's target or to a pooled scratch block, and can then be copied back over
 * the source.
 */
using System;

internal sealed partial class EdgeFilter
{
    // Highest kernel sum: 255 * 9.
    private const int MaxKernelSum = 2295;

    /// <summary>
    /// Reads only from source, so every output pixel sees the unfiltered neighbours. The argument
    /// checks sit outside the try, so they surface unwrapped, while any failure inside is rethrown
    /// as LookupMissException.
    /// </summary>
    private static unsafe void SharpenImage(int width, int height, uint* source, uint* target, bool copyBack)
    {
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

        PooledBlock tempBlock = null;
        try
        {
            int pixelCount = width * height;
            uint* output;
            if (target == null)
            {
                // Four bytes per pixel, rounded up to a whole multiple of 4096. For example, 1000
                // pixels need 4000 bytes, which round down to 0, so 4096 are allocated; 2048
                // pixels need exactly 8192 bytes, which are kept as is.
                int byteCount = pixelCount << 2;
                int pageAligned = byteCount >> 12 << 12;
                tempBlock = BlockAllocator.AllocateStandardBytes(pageAligned == byteCount ? byteCount : pageAligned + 4096, false);
                if (tempBlock == null)
                {
                    throw new AbortException();
                }
                output = (uint*)tempBlock.baseAddress;
            }
            else
            {
                output = target;
            }

            uint* dst;

            // Interior pixels.
            if (width >= 3 && height >= 3)
            {
                // Starts at row 1, column 1. Each row writes width-2 pixels, and the extra +2
                // steps past the last column and the next row's first column. For example, with
                // width 5, dst goes from index 6 to 9 after three pixels, then to 11, which is row
                // 2, column 1.
                dst = output + width + 1;
                uint* top = source;
                uint* middle = top + width;
                uint* bottom = middle + width;
                for (int y = 0; y < height - 2; y++)
                {
                    for (int x = 0; x < width - 2; x++)
                    {
                        *dst = SharpenPixel(top, top + 1, top + 2, middle, middle + 1, middle + 2, bottom, bottom + 1, bottom + 2);
                        dst++;
                        top++;
                        middle++;
                        bottom++;
                    }
                    dst += 2;
                    top += 2;
                    middle += 2;
                    bottom += 2;
                }
            }

            // Left and right columns without the corners.
            if (height >= 3)
            {
                if (width >= 2)
                {
                    // Left column. The missing left neighbours are replaced by the pixel itself,
                    // and every pointer advances one whole row per step.
                    dst = output + width;
                    uint* top = source;
                    uint* middle = top + width;
                    uint* bottom = middle + width;
                    for (int y = 0; y < height - 2; y++)
                    {
                        *dst = SharpenPixel(top, top, top + 1, middle, middle, middle + 1, bottom, bottom, bottom + 1);
                        dst += width;
                        top += width;
                        middle += width;
                        bottom += width;
                    }

                    // Right column, starting at row 1's last pixel. Here the missing right
                    // neighbours repeat the edge pixel.
                    dst = output + (width << 1) - 1;
                    top = source + width - 1;
                    middle = top + width;
                    bottom = middle + width;
                    for (int y = 0; y < height - 2; y++)
                    {
                        *dst = SharpenPixel(top - 1, top, top, middle - 1, middle, middle, bottom - 1, bottom, bottom);
                        dst += width;
                        top += width;
                        middle += width;
                        bottom += width;
                    }
                }
                else
                {
                    // A single-column image: each pixel's left and right neighbours are all the
                    // pixel itself, and one row is one pixel, so the pointers step by 1.
                    dst = output + 1;
                    uint* top = source;
                    uint* middle = top + 1;
                    uint* bottom = middle + 1;
                    for (int y = 0; y < height - 2; y++)
                    {
                        *dst = SharpenPixel(top, top, top, middle, middle, middle, bottom, bottom, bottom);
                        dst++;
                        top++;
                        middle++;
                        bottom++;
                    }
                }
            }

            // Top and bottom rows without the corners.
            if (width >= 3)
            {
                if (height >= 2)
                {
                    // Top row. The absent row above is replaced by row 0 itself.
                    dst = output + 1;
                    uint* upper = source;
                    uint* lower = upper + width;
                    for (int x = 0; x < width - 2; x++)
                    {
                        *dst = SharpenPixel(upper, upper + 1, upper + 2, upper, upper + 1, upper + 2, lower, lower + 1, lower + 2);
                        dst++;
                        upper++;
                        lower++;
                    }

                    // Bottom row. upper is the second-to-last row, and lower stands in for the
                    // absent row below it.
                    dst = output + pixelCount - width + 1;
                    upper = source + pixelCount - (width << 1);
                    lower = upper + width;
                    for (int x = 0; x < width - 2; x++)
                    {
                        *dst = SharpenPixel(upper, upper + 1, upper + 2, lower, lower + 1, lower + 2, lower, lower + 1, lower + 2);
                        dst++;
                        upper++;
                        lower++;
                    }
                }
                else
                {
                    // With a single row, all three kernel rows are that row.
                    dst = output + 1;
                    uint* row = source;
                    for (int x = 0; x < width - 2; x++)
                    {
                        *dst = SharpenPixel(row, row + 1, row + 2, row, row + 1, row + 2, row, row + 1, row + 2);
                        dst++;
                        row++;
                    }
                }
            }

            // Corners.
            if (width >= 2 && height >= 2)
            {
                uint* upper = source;
                uint* lower = upper + width;
                // Each corner repeats its own row and column for the two missing sides.
                output[0] = SharpenPixel(upper, upper, upper + 1, upper, upper, upper + 1, lower, lower, lower + 1);

                upper = source + width - 1;
                lower = upper + width;
                output[width - 1] = SharpenPixel(upper - 1, upper, upper, upper - 1, upper, upper, lower - 1, lower, lower);

                upper = source + pixelCount - (width << 1);
                lower = upper + width;
                output[pixelCount - width] = SharpenPixel(upper, upper, upper + 1, lower, lower, lower + 1, lower, lower, lower + 1);

                upper = source + pixelCount - width - 1;
                lower = upper + width;
                output[pixelCount - 1] = SharpenPixel(upper - 1, upper, upper, lower - 1, lower, lower, lower - 1, lower, lower);
            }
            else if (width == 1 && height == 1)
            {
                output[0] = SharpenPixel(source, source, source, source, source, source, source, source, source);
            }
            else if (width == 1)
            {
                uint* first = source;
                uint* second = first + 1;
                // Width 1 with height 2 or more: only the first and last pixels remain, and both
                // duplicate their single neighbour for the missing row.
                output[0] = SharpenPixel(first, first, first, first, first, first, second, second, second);

                // pixelCount - 2 is the second-to-last pixel, so second is the last one.
                first = source + pixelCount - (width << 1);
                second = first + 1;
                output[pixelCount - width] = SharpenPixel(first, first, first, second, second, second, second, second, second);
            }
            else
            {
                uint* first = source;
                uint* second = first + 1;
                // Height 1 with width 2 or more: the first and last pixels of the single row.
                output[0] = SharpenPixel(first, first, second, first, first, second, first, first, second);

                second = source + width - 1;
                first = second - 1;
                output[width - 1] = SharpenPixel(first, second, second, first, second, second, first, second, second);
            }

            // When a scratch block was used, its contents are always copied back over the source,
            // because the scratch block is freed next. With a caller's target, copying back
            // happens only on request.
            if (copyBack || tempBlock != null)
            {
                for (int i = 0; i < pixelCount; i++)
                {
                    source[i] = output[i];
                }
            }
            if (tempBlock != null)
            {
                tempBlock.Dispose();
                tempBlock = null;
            }
        }
        catch (Exception ex)
        {
            if (tempBlock != null)
            {
                tempBlock.Dispose();
                tempBlock = null;
            }
            throw new LookupMissException(ex);
        }
    }

    private static unsafe uint SharpenPixel(uint* topLeft, uint* top, uint* topRight, uint* left, uint* center, uint* right, uint* bottomLeft, uint* bottom, uint* bottomRight)
    {
        // Builds the result in place through a byte view of a local uint. Channel indices 0 to 2
        // are the first three bytes in memory order, and the fourth byte is set to 255.
        uint pixel = 0u;
        byte* channels = (byte*)&pixel;
        for (int channel = 0; channel < 3; channel++)
        {
            // With uniform neighbours the kernel leaves 9 times the value. For example, all nine
            // at 100 give 1700 - 800 = 900.
            int sum = 17 * ((byte*)center)[channel]
                - ((byte*)topLeft)[channel]
                - ((byte*)top)[channel]
                - ((byte*)topRight)[channel]
                - ((byte*)left)[channel]
                - ((byte*)right)[channel]
                - ((byte*)bottomLeft)[channel]
                - ((byte*)bottom)[channel]
                - ((byte*)bottomRight)[channel];
            // The sum can range from -2040 (centre 0, neighbours 255) to 4335 (centre 255,
            // neighbours 0). Clamping to 0..2295 keeps the index inside Step9Table, so 4335
            // becomes 2295 and -2040 becomes 0.
            if (sum < 0)
            {
                sum = 0;
            }
            if (sum > MaxKernelSum)
            {
                sum = MaxKernelSum;
            }
            channels[channel] = ImageLookupTables.Step9Table[sum];
        }
        channels[3] = 255;
        return pixel;
    }
}
