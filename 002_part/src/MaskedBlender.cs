/*
 * Builds a split comparison picture on a canvas: in each source row, columns left of the source's
 * midpoint come from the processed image and the rest from the original. BlitMasked compares
 * canvas and source sizes and picks one of several cases, cropping the source around its centre
 * where it is larger and placing it centred where it is smaller. Its pad flag decides whether the
 * uncovered border is filled with padColor or left as the destination already held it. The
 * original and processed pointers advance in lockstep, so both must be laid out row by row with
 * the same sourceWidth by sourceHeight size. BlitDispatch checks a region size, sets the pad flag
 * by whether the source is smaller than that region, and calls FillRectangle when there is no
 * original.
 */
using System;

internal sealed partial class BandInterleaver
{
    /// <summary>
    /// Expects destination to hold width*height pixels and original and processed to hold
    /// sourceWidth*sourceHeight pixels each, row by row; every size branch below writes its pixels
    /// and returns, so only one case runs per call.
    /// </summary>
    internal unsafe static void BlitMasked(int width, int height, uint* destination, uint* original, bool pad, uint padColor, int sourceWidth, int sourceHeight, uint* processed)
    {
        int canvasPixels = 0;
        int sourcePixels = 0;
        uint* src = processed;
        uint* orig = original;
        uint* dst = destination;
        int extra;
        int leadPad;
        int trailPad;
        int topPad;
        int bottomPad;
        int select;
        int split;
        int column = 0;
        uint pixel;
        // All pointer and size checks run before any pixel is written, so a rejected call leaves
        // destination untouched.
        if((IntPtr)destination == (IntPtr)0)
        {
            throw new InvalidArgumentException();
        }
        if((IntPtr)original == (IntPtr)0)
        {
            throw new InvalidArgumentException();
        }
        if((IntPtr)processed == (IntPtr)0)
        {
            throw new InvalidArgumentException();
        }
        if(width < 1)
        {
            throw new InvalidArgumentException();
        }
        if(height < 1)
        {
            throw new InvalidArgumentException();
        }
        if(sourceWidth < 1)
        {
            throw new InvalidArgumentException();
        }
        if(sourceHeight < 1)
        {
            throw new InvalidArgumentException();
        }
        canvasPixels = width * height;
        sourcePixels = sourceWidth * sourceHeight;
        // Canvas at least as large as the source in both dimensions: the whole source is copied
        // and only the placement and border handling differ between the inner cases.
        if(width >= sourceWidth && height >= sourceHeight)
        {
            if(width == sourceWidth && height == sourceHeight)
            {
                // split is the first source column taken from the original; for sourceWidth 5 it
                // is 2, so columns 0 and 1 come from processed and columns 2 to 4 from original.
                split = sourceWidth >> 1;
                column = 0;
                for(int i = 0; i < canvasPixels; i++)
                {
                    // (column - split) >> 31 is an arithmetic shift, giving -1 (all bits set) when
                    // column < split and 0 otherwise; the mask then takes the processed pixel for
                    // -1 and the original pixel for 0, with no branch.
                    select = column - split >> 31;
                    pixel = (uint)~select & *orig | (uint)select & *src;
                    column++;
                    *dst = pixel;
                    // Canvas rows have the source width here, so one flat loop covers every pixel;
                    // once column reaches sourceWidth the shift gives 0 and the AND resets column
                    // to 0 for the next row, while smaller values give -1 and keep it.
                    select = column - sourceWidth >> 31;
                    column = select & column;
                    src++;
                    orig++;
                    dst++;
                }
                return;
            }
            // Exactly one dimension matches; the other is strictly larger on the canvas.
            if(width == sourceWidth || height == sourceHeight)
            {
                if(width == sourceWidth)
                {
                    if(pad)
                    {
                        // Example: height 10 and sourceHeight 5 give extra 5, leadPad 2 rows and
                        // trailPad 3 rows, so an odd remainder goes below the picture.
                        extra = height - sourceHeight;
                        leadPad = extra >> 1;
                        // trailPad is worked out while leadPad still counts rows; scaling leadPad
                        // to pixels first would subtract a pixel count from a row count.
                        trailPad = (extra - leadPad) * width;
                        leadPad *= width;
                        split = sourceWidth >> 1;
                        column = 0;
                        for(int i = 0; i < leadPad; i++)
                        {
                            *dst = padColor;
                            dst++;
                        }
                        for(int i = 0; i < sourcePixels; i++)
                        {
                            select = column - split >> 31;
                            pixel = (uint)~select & *orig | (uint)select & *src;
                            column++;
                            *dst = pixel;
                            select = column - sourceWidth >> 31;
                            column = select & column;
                            src++;
                            orig++;
                            dst++;
                        }
                        for(int i = 0; i < trailPad; i++)
                        {
                            *dst = padColor;
                            dst++;
                        }
                        return;
                    }
                    // Without padding, the pointer skips the leading rows and the rows above and
                    // below the picture keep their previous contents.
                    dst = dst + width * (height - sourceHeight >> 1);
                    split = sourceWidth >> 1;
                    column = 0;
                    for(int i = 0; i < sourcePixels; i++)
                    {
                        select = column - split >> 31;
                        pixel = (uint)~select & *orig | (uint)select & *src;
                        column++;
                        *dst = pixel;
                        select = column - sourceWidth >> 31;
                        column = select & column;
                        src++;
                        orig++;
                        dst++;
                    }
                    return;
                }
                // Same height, wider canvas: every canvas row holds one source row with padding at
                // each side.
                if(pad)
                {
                    extra = width - sourceWidth;
                    leadPad = extra >> 1;
                    trailPad = extra - leadPad;
                    split = sourceWidth >> 1;
                    for(int row = 0; row < height; row++)
                    {
                        for(int i = 0; i < leadPad; i++)
                        {
                            *dst = padColor;
                            dst++;
                        }
                        // column restarts at each row, so this loop needs no wrap mask, unlike the
                        // flat loops.
                        column = 0;
                        for(int x = 0; x < sourceWidth; x++)
                        {
                            select = column - split >> 31;
                            pixel = (uint)~select & *orig | (uint)select & *src;
                            column++;
                            *dst = pixel;
                            src++;
                            orig++;
                            dst++;
                        }
                        for(int i = 0; i < trailPad; i++)
                        {
                            *dst = padColor;
                            dst++;
                        }
                    }
                    return;
                }
                extra = width - sourceWidth;
                leadPad = extra >> 1;
                trailPad = extra - leadPad;
                // Starts at the first row's left margin; after each row the pointer jumps trailPad
                // + leadPad to the next row's left margin, leaving the margins unwritten.
                dst = dst + leadPad;
                split = sourceWidth >> 1;
                for(int row = 0; row < height; row++)
                {
                    column = 0;
                    for(int x = 0; x < sourceWidth; x++)
                    {
                        select = column - split >> 31;
                        pixel = (uint)~select & *orig | (uint)select & *src;
                        column++;
                        *dst = pixel;
                        src++;
                        orig++;
                        dst++;
                    }
                    dst = dst + (trailPad + leadPad);
                }
                return;
            }
            // Canvas larger in both dimensions: top rows, side columns and bottom rows are all
            // filled around the centred source.
            if(pad)
            {
                extra = width - sourceWidth;
                leadPad = extra >> 1;
                trailPad = extra - leadPad;
                extra = height - sourceHeight;
                topPad = extra >> 1;
                // Same ordering as the single-dimension case: bottomPad uses topPad as a row count
                // before topPad is turned into pixels.
                bottomPad = (extra - topPad) * width;
                topPad *= width;
                split = sourceWidth >> 1;
                for(int i = 0; i < topPad; i++)
                {
                    *dst = padColor;
                    dst++;
                }
                for(int row = 0; row < sourceHeight; row++)
                {
                    for(int i = 0; i < leadPad; i++)
                    {
                        *dst = padColor;
                        dst++;
                    }
                    column = 0;
                    for(int x = 0; x < sourceWidth; x++)
                    {
                        select = column - split >> 31;
                        pixel = (uint)~select & *orig | (uint)select & *src;
                        column++;
                        *dst = pixel;
                        src++;
                        orig++;
                        dst++;
                    }
                    for(int i = 0; i < trailPad; i++)
                    {
                        *dst = padColor;
                        dst++;
                    }
                }
                for(int i = 0; i < bottomPad; i++)
                {
                    *dst = padColor;
                    dst++;
                }
                return;
            }
            extra = width - sourceWidth;
            leadPad = extra >> 1;
            trailPad = extra - leadPad;
            // Example: width 10, sourceWidth 6, height 8, sourceHeight 4 gives leadPad 2 and 2
            // skipped rows, so writing starts at offset 2 + 2*10 = 22.
            dst = dst + leadPad + (height - sourceHeight >> 1) * width;
            split = sourceWidth >> 1;
            for(int row = 0; row < sourceHeight; row++)
            {
                column = 0;
                for(int x = 0; x < sourceWidth; x++)
                {
                    select = column - split >> 31;
                    pixel = (uint)~select & *orig | (uint)select & *src;
                    column++;
                    *dst = pixel;
                    src++;
                    orig++;
                    dst++;
                }
                dst = dst + (trailPad + leadPad);
            }
            return;
        }
        // Canvas smaller in both dimensions: a centred width by height window of the source is
        // copied and pad has no effect, since the canvas is fully covered.
        if(width < sourceWidth && height < sourceHeight)
        {
            extra = sourceWidth - width;
            leadPad = extra >> 1;
            trailPad = extra - leadPad;
            // Example: sourceWidth 8, width 4, sourceHeight 6, height 4 gives leadPad 2 and 1
            // skipped row, so both source pointers start at 2 + 1*8 = 10.
            src = src + (leadPad + (sourceHeight - height >> 1) * sourceWidth);
            orig = orig + (leadPad + (sourceHeight - height >> 1) * sourceWidth);
            split = sourceWidth >> 1;
            for(int row = 0; row < height; row++)
            {
                // column counts in source coordinates, so the split stays at the source's midpoint
                // rather than the canvas's; with leadPad 2 and split 4, canvas columns 0 and 1
                // show processed and 2 and 3 show original.
                column = leadPad;
                for(int x = 0; x < width; x++)
                {
                    select = column - split >> 31;
                    pixel = (uint)~select & *orig | (uint)select & *src;
                    column++;
                    *dst = pixel;
                    src++;
                    orig++;
                    dst++;
                }
                // Steps over the cropped columns on the right of this row and the left of the
                // next, keeping both source pointers in line.
                src = src + (trailPad + leadPad);
                orig = orig + (trailPad + leadPad);
            }
            return;
        }
        // Reaching here with a narrower canvas means height is at least sourceHeight, since the
        // both-smaller case has already returned.
        if(width < sourceWidth)
        {
            // Taller but narrower canvas: columns are cropped while rows are centred, and pad
            // decides whether the top and bottom rows are filled.
            if(height > sourceHeight)
            {
                if(pad)
                {
                    extra = sourceWidth - width;
                    leadPad = extra >> 1;
                    trailPad = extra - leadPad;
                    extra = height - sourceHeight;
                    topPad = extra >> 1;
                    // Row counts for the vertical border, split as in the other padded cases; the
                    // side columns need no padding because the cropped rows fill the full canvas
                    // width.
                    bottomPad = (extra - topPad) * width;
                    topPad *= width;
                    src = src + leadPad;
                    orig = orig + leadPad;
                    split = sourceWidth >> 1;
                    for(int i = 0; i < topPad; i++)
                    {
                        *dst = padColor;
                        dst++;
                    }
                    for(int row = 0; row < sourceHeight; row++)
                    {
                        column = leadPad;
                        for(int x = 0; x < width; x++)
                        {
                            select = column - split >> 31;
                            pixel = (uint)~select & *orig | (uint)select & *src;
                            column++;
                            *dst = pixel;
                            src++;
                            orig++;
                            dst++;
                        }
                        src = src + (trailPad + leadPad);
                        orig = orig + (trailPad + leadPad);
                    }
                    for(int i = 0; i < bottomPad; i++)
                    {
                        *dst = padColor;
                        dst++;
                    }
                    return;
                }
                extra = sourceWidth - width;
                leadPad = extra >> 1;
                trailPad = extra - leadPad;
                // Without padding only the first written row is offset; rows above and below the
                // picture are left as they were.
                dst = dst + (height - sourceHeight >> 1) * width;
                src = src + leadPad;
                orig = orig + leadPad;
                split = sourceWidth >> 1;
                for(int row = 0; row < sourceHeight; row++)
                {
                    column = leadPad;
                    for(int x = 0; x < width; x++)
                    {
                        select = column - split >> 31;
                        pixel = (uint)~select & *orig | (uint)select & *src;
                        column++;
                        *dst = pixel;
                        src++;
                        orig++;
                        dst++;
                    }
                    src = src + (trailPad + leadPad);
                    orig = orig + (trailPad + leadPad);
                }
                return;
            }
            // Heights are equal here, so only columns are cropped and every canvas row is written.
            extra = sourceWidth - width;
            leadPad = extra >> 1;
            trailPad = extra - leadPad;
            src = src + leadPad;
            orig = orig + leadPad;
            split = sourceWidth >> 1;
            for(int row = 0; row < height; row++)
            {
                column = leadPad;
                for(int x = 0; x < width; x++)
                {
                    select = column - split >> 31;
                    pixel = (uint)~select & *orig | (uint)select & *src;
                    column++;
                    *dst = pixel;
                    src++;
                    orig++;
                    dst++;
                }
                src = src + (trailPad + leadPad);
                orig = orig + (trailPad + leadPad);
            }
            return;
        }
        // Wider canvas with height below sourceHeight: rows are cropped from the middle of the
        // source and pad affects only the side columns.
        if(width > sourceWidth)
        {
            if(pad)
            {
                extra = width - sourceWidth;
                leadPad = extra >> 1;
                trailPad = extra - leadPad;
                // Skips half of the surplus source rows, rounded down, so an odd surplus drops one
                // more row at the bottom.
                src = src + (sourceHeight - height >> 1) * sourceWidth;
                orig = orig + (sourceHeight - height >> 1) * sourceWidth;
                split = sourceWidth >> 1;
                for(int row = 0; row < height; row++)
                {
                    for(int i = 0; i < leadPad; i++)
                    {
                        *dst = padColor;
                        dst++;
                    }
                    column = 0;
                    for(int x = 0; x < sourceWidth; x++)
                    {
                        select = column - split >> 31;
                        pixel = (uint)~select & *orig | (uint)select & *src;
                        column++;
                        *dst = pixel;
                        src++;
                        orig++;
                        dst++;
                    }
                    for(int i = 0; i < trailPad; i++)
                    {
                        *dst = padColor;
                        dst++;
                    }
                }
                return;
            }
            extra = width - sourceWidth;
            leadPad = extra >> 1;
            trailPad = extra - leadPad;
            // Without padding, each row starts leadPad pixels in and the margins keep their
            // previous contents.
            dst = dst + leadPad;
            src = src + (sourceHeight - height >> 1) * sourceWidth;
            orig = orig + (sourceHeight - height >> 1) * sourceWidth;
            split = sourceWidth >> 1;
            for(int row = 0; row < height; row++)
            {
                column = 0;
                for(int x = 0; x < sourceWidth; x++)
                {
                    select = column - split >> 31;
                    pixel = (uint)~select & *orig | (uint)select & *src;
                    column++;
                    *dst = pixel;
                    src++;
                    orig++;
                    dst++;
                }
                dst = dst + (trailPad + leadPad);
            }
            return;
        }
        // Remaining case: equal widths with a shorter canvas; only rows are cropped and column is
        // still 0 from its declaration, so the flat loop with the wrap mask applies.
        src = src + (sourceHeight - height >> 1) * sourceWidth;
        orig = orig + (sourceHeight - height >> 1) * sourceWidth;
        split = sourceWidth >> 1;
        for(int i = 0; i < canvasPixels; i++)
        {
            select = column - split >> 31;
            pixel = (uint)~select & *orig | (uint)select & *src;
            column++;
            *dst = pixel;
            select = column - sourceWidth >> 31;
            column = select & column;
            src++;
            orig++;
            dst++;
        }
    }

    /// <summary>
    /// Checks the region size against the canvas before choosing how to draw; the region is used
    /// only for these checks and for the pad choice or FillRectangle call.
    /// </summary>
    internal unsafe static void BlitDispatch(int width, int height, uint* destination, uint* original, uint padColor, int sourceWidth, int sourceHeight, int regionWidth, int regionHeight, uint* processed)
    {
        if(regionWidth < 0)
        {
            throw new InvalidArgumentException();
        }
        if(regionHeight < 0)
        {
            throw new InvalidArgumentException();
        }
        // The region must be all zero or non-zero in both dimensions; a zero width with a positive
        // height, or the reverse, is rejected.
        if((regionHeight == 0 && regionWidth != 0) || (regionHeight != 0 && regionWidth == 0))
        {
            throw new InvalidArgumentException();
        }
        if(regionWidth > width)
        {
            throw new InvalidArgumentException();
        }
        if(regionHeight > height)
        {
            throw new InvalidArgumentException();
        }
        if(original != null)
        {
            // Padding is turned on only when the source is smaller than the region in either
            // dimension; a source at least as large as the region leaves any uncovered canvas
            // border untouched.
            if(sourceWidth < regionWidth || sourceHeight < regionHeight)
            {
                BlitMasked(width, height, destination, original, true, padColor, sourceWidth, sourceHeight, processed);
            }
            else
            {
                BlitMasked(width, height, destination, original, false, padColor, sourceWidth, sourceHeight, processed);
            }
        }
        else
        {
            // When there is no original picture, the work goes to FillRectangle with the region size and
            // padding off.
            FillRectangle(width, height, destination, regionWidth, regionHeight, false, padColor);
        }
    }
}
