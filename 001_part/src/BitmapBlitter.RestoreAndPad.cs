/*
 * Restores a region of a packed 32-bit pixel buffer after a split column moves, and composes
 * padded, centred images into a row-major target. RestoreMaskedRegion centres the smaller of the
 * target and the region inside the larger one. It then copies pixels column by column from the
 * region buffer or from a source buffer, depending on which way the split moved. BlitRegion checks
 * region sizes and hands work to BlitMasked or FillRect. PadScanlines places two images side by
 * side, each centred vertically, with optional fill for the margins. None of the methods keeps
 * state between calls.
 */
using System;

internal unsafe sealed partial class BitmapBlitter
{
    /// <summary>
    /// Updates target, a width-by-height buffer, after a split column in a
    /// regionWidth-by-regionHeight region moves from previousSplit to split. When split grows,
    /// region columns left of split are written into target and the rest of target is kept. When it
    /// shrinks, target columns at or right of split are taken from source and the left part is
    /// kept. A split of 0 copies source over the whole overlap. Source is read one value per
    /// written pixel, with no row stride, so it must hold exactly the overlap rectangle.
    /// </summary>
    internal static void RestoreMaskedRegion(int width, int height, uint* target, uint* source, int regionWidth, int regionHeight, uint* region, uint split, uint previousSplit)
    {
        Int32 pixelCount;
        Int32 regionPixelCount;
        uint* regionPtr;
        uint* sourcePtr;
        uint* targetPtr;
        Int32 difference;
        Int32 leadingPad;
        Int32 trailingPad;
        Int32 selectMask;
        Int32 splitColumn;
        Int32 column;
        uint pixel;

        // Each failed check, range checks included, throws NullArgumentFault, so callers cannot
        // tell a null buffer from a bad size by exception type.
        if (target == null) { throw new NullArgumentFault(); }
        if (source == null) { throw new NullArgumentFault(); }
        if (region == null) { throw new NullArgumentFault(); }
        if (width < 1) { throw new NullArgumentFault(); }
        if (height < 1) { throw new NullArgumentFault(); }
        if (regionWidth < 1) { throw new NullArgumentFault(); }
        if (regionHeight < 1) { throw new NullArgumentFault(); }
        // Both split values must be valid column indices of the region, 0 through regionWidth - 1;
        // as uints they cannot be negative.
        if (split >= regionWidth) { throw new NullArgumentFault(); }
        if (previousSplit >= regionWidth) { throw new NullArgumentFault(); }
        // An unchanged split leaves target exactly as it is, so nothing is written.
        if (previousSplit == split) { return; }

        // pixelCount drives the flat loops used when target and region rows have the same width,
        // so one pass covers every row.
        pixelCount = (Int32)width * height;
        regionPixelCount = regionWidth * regionHeight;
        regionPtr = region;
        sourcePtr = source;
        targetPtr = target;

        // Cases are chosen by comparing each dimension. Where target is larger, its write pointer
        // is offset to centre the region. Where the region is larger, the region pointer is offset
        // to centre a crop.
        if ((Int32)width >= regionWidth && height >= regionHeight)
        {
            if ((Int32)width == regionWidth && height == regionHeight)
            {
                splitColumn = (Int32)split;
                if (splitColumn > 0)
                {
                    column = 0;

                    // Growing reads region and ignores source; shrinking reads source and ignores
                    // region.
                    if (split > previousSplit)
                    {
                        for (Int32 i = 0; i < pixelCount; i++)
                        {
                            // C# evaluates the subtraction before the shift, and >> on an int is
                            // arithmetic, so the mask is all ones when column < splitColumn and 0
                            // otherwise. Example: splitColumn 2 gives column 1 -> -1, and column 2
                            // -> 0.
                            selectMask = column - splitColumn >> 31;
                            // Branch-free select: where the mask is set, the region pixel is
                            // taken; elsewhere target keeps its own value, so columns at or past
                            // split are rewritten unchanged.
                            pixel = (uint)~selectMask & *targetPtr | (uint)selectMask & *regionPtr;
                            column++;
                            *targetPtr = pixel;
                            // Wraps column back to 0 after the last column of a row. Example:
                            // regionWidth 5 and column 5 give (5 - 5) >> 31 = 0, which zeroes
                            // column; column 4 gives -1, which keeps it.
                            selectMask = column - regionWidth >> 31;
                            column = selectMask & column;
                            regionPtr++;
                            targetPtr++;
                        }
                    }
                    else
                    {
                        // Mirror of the growing loop: columns left of split keep target's value,
                        // and columns from split onward are replaced by the next source value.
                        for (Int32 i = 0; i < pixelCount; i++)
                        {
                            selectMask = column - splitColumn >> 31;
                            pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *targetPtr;
                            column++;
                            *targetPtr = pixel;
                            selectMask = column - regionWidth >> 31;
                            column = selectMask & column;
                            sourcePtr++;
                            targetPtr++;
                        }
                    }
                }
                else
                {
                    // With split 0 every column lies at or right of the split, so the whole target
                    // is overwritten from source in one straight copy.
                    for (Int32 i = 0; i < pixelCount; i++)
                    {
                        *targetPtr = *sourcePtr;
                        sourcePtr++;
                        targetPtr++;
                    }
                }
            }
            else if ((Int32)width == regionWidth || height == regionHeight)
            {
                if ((Int32)width == regionWidth)
                {
                    // Target is taller: skips (height - regionHeight) / 2 full rows, rounded down,
                    // to centre vertically. Example: height 10 and regionHeight 7 skip 1 row and
                    // leave 2 below.
                    targetPtr += (Int32)width * (height - regionHeight >> 1);
                    splitColumn = (Int32)split;
                    if (splitColumn > 0)
                    {
                        column = 0;

                        if (split > previousSplit)
                        {
                            // Rows are as wide as the region, so the centred band is contiguous
                            // and one flat loop with column wrapping covers it.
                            for (Int32 i = 0; i < regionPixelCount; i++)
                            {
                                selectMask = column - splitColumn >> 31;
                                pixel = (uint)~selectMask & *targetPtr | (uint)selectMask & *regionPtr;
                                column++;
                                *targetPtr = pixel;
                                selectMask = column - regionWidth >> 31;
                                column = selectMask & column;
                                regionPtr++;
                                targetPtr++;
                            }
                        }
                        else
                        {
                            for (Int32 i = 0; i < regionPixelCount; i++)
                            {
                                selectMask = column - splitColumn >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *targetPtr;
                                column++;
                                *targetPtr = pixel;
                                selectMask = column - regionWidth >> 31;
                                column = selectMask & column;
                                sourcePtr++;
                                targetPtr++;
                            }
                        }
                    }
                    else
                    {
                        for (Int32 i = 0; i < regionPixelCount; i++)
                        {
                            *targetPtr = *sourcePtr;
                            sourcePtr++;
                            targetPtr++;
                        }
                    }
                }
                else
                {
                    // Target is wider: the leftover columns are split with the smaller half first.
                    // Example: width 10 and regionWidth 7 give difference 3, leadingPad 1 and
                    // trailingPad 2.
                    difference = (Int32)width - regionWidth;
                    leadingPad = difference >> 1;
                    trailingPad = difference - leadingPad;
                    targetPtr += leadingPad;
                    splitColumn = (Int32)split;
                    if (splitColumn > 0)
                    {
                        if (split > previousSplit)
                        {
                            for (Int32 i = 0; i < height; i++)
                            {
                                // Rows here are walked separately, so column is reset per row
                                // instead of wrapped.
                                column = 0;

                                for (Int32 j = 0; j < regionWidth; j++)
                                {
                                    selectMask = column - splitColumn >> 31;
                                    pixel = (uint)~selectMask & *targetPtr | (uint)selectMask & *regionPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    regionPtr++;
                                    targetPtr++;
                                }

                                // Jumps over this row's right margin and the next row's left
                                // margin, landing at the region's first column one row down.
                                targetPtr += trailingPad + leadingPad;
                            }
                        }
                        else
                        {
                            for (Int32 i = 0; i < height; i++)
                            {
                                column = 0;

                                for (Int32 j = 0; j < regionWidth; j++)
                                {
                                    selectMask = column - splitColumn >> 31;
                                    pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *targetPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                targetPtr += trailingPad + leadingPad;
                            }
                        }
                    }
                    else
                    {
                        // With split 0 the overlap is copied row by row from source, and the
                        // target margins are left as they were.
                        for (Int32 i = 0; i < height; i++)
                        {
                            for (Int32 j = 0; j < regionWidth; j++)
                            {
                                *targetPtr = *sourcePtr;
                                sourcePtr++;
                                targetPtr++;
                            }

                            targetPtr += trailingPad + leadingPad;
                        }
                    }
                }
            }
            else
            {
                // Target is larger in both dimensions, so the region is centred horizontally and
                // vertically. Only regionHeight rows of regionWidth pixels are touched.
                difference = (Int32)width - regionWidth;
                leadingPad = difference >> 1;
                trailingPad = difference - leadingPad;
                targetPtr += leadingPad;
                // Adds the whole-row vertical offset on top of the horizontal leadingPad.
                targetPtr += (height - regionHeight >> 1) * (Int32)width;
                splitColumn = (Int32)split;
                if (splitColumn > 0)
                {
                    if (split > previousSplit)
                    {
                        // Row loop bounded by regionHeight, because the region fits entirely
                        // inside target.
                        for (Int32 i = 0; i < regionHeight; i++)
                        {
                            column = 0;

                            for (Int32 j = 0; j < regionWidth; j++)
                            {
                                selectMask = column - splitColumn >> 31;
                                pixel = (uint)~selectMask & *targetPtr | (uint)selectMask & *regionPtr;
                                column++;
                                *targetPtr = pixel;
                                regionPtr++;
                                targetPtr++;
                            }

                            targetPtr += trailingPad + leadingPad;
                        }
                    }
                    else
                    {
                        // Same per-row walk, but columns at or past split are refreshed from
                        // source.
                        for (Int32 i = 0; i < regionHeight; i++)
                        {
                            column = 0;

                            for (Int32 j = 0; j < regionWidth; j++)
                            {
                                selectMask = column - splitColumn >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *targetPtr;
                                column++;
                                *targetPtr = pixel;
                                sourcePtr++;
                                targetPtr++;
                            }

                            targetPtr += trailingPad + leadingPad;
                        }
                    }
                }
                else
                {
                    // Plain copy of the centred rectangle from source, row by row.
                    for (Int32 i = 0; i < regionHeight; i++)
                    {
                        for (Int32 j = 0; j < regionWidth; j++)
                        {
                            *targetPtr = *sourcePtr;
                            sourcePtr++;
                            targetPtr++;
                        }

                        targetPtr += trailingPad + leadingPad;
                    }
                }
            }
        }
        else
        {
            if ((Int32)width < regionWidth && height < regionHeight)
            {
                // Target is smaller in both dimensions: here the pads describe the region columns
                // that lie outside target, and regionPtr is moved to the top-left of the centred
                // crop.
                difference = regionWidth - (Int32)width;
                leadingPad = difference >> 1;
                trailingPad = difference - leadingPad;
                regionPtr += leadingPad;
                // Skips (regionHeight - height) / 2 region rows, rounded down, so the crop is
                // centred vertically.
                regionPtr += (regionHeight - height >> 1) * regionWidth;
                splitColumn = (Int32)split;
                if (splitColumn > 0)
                {
                    if (split > previousSplit)
                    {
                        for (Int32 i = 0; i < height; i++)
                        {
                            // column starts at leadingPad so the split is tested in region
                            // coordinates. Example: regionWidth 9, width 5 and split 4 give
                            // leadingPad 2, so only the first 2 target columns take region pixels.
                            column = leadingPad;

                            for (Int32 j = 0; j < (Int32)width; j++)
                            {
                                selectMask = column - splitColumn >> 31;
                                pixel = (uint)~selectMask & *targetPtr | (uint)selectMask & *regionPtr;
                                column++;
                                *targetPtr = pixel;
                                regionPtr++;
                                targetPtr++;
                            }

                            // Moves regionPtr from the end of the cropped row to the crop's first
                            // column on the next region row; target rows need no skip because each
                            // is exactly width pixels.
                            regionPtr += trailingPad + leadingPad;
                        }
                    }
                    else
                    {
                        for (Int32 i = 0; i < height; i++)
                        {
                            column = leadingPad;

                            for (Int32 j = 0; j < (Int32)width; j++)
                            {
                                selectMask = column - splitColumn >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *targetPtr;
                                column++;
                                *targetPtr = pixel;
                                sourcePtr++;
                                targetPtr++;
                            }

                            regionPtr += trailingPad + leadingPad;
                        }
                    }
                }
                else
                {
                    // With split 0 the whole target is overwritten from source, width pixels per
                    // row for height rows.
                    for (Int32 i = 0; i < height; i++)
                    {
                        for (Int32 j = 0; j < (Int32)width; j++)
                        {
                            *targetPtr = *sourcePtr;
                            sourcePtr++;
                            targetPtr++;
                        }

                        regionPtr += trailingPad + leadingPad;
                    }
                }
            }
            else if ((Int32)width < regionWidth)
            {
                // Region is wider but target is taller: the region is cropped horizontally and
                // centred vertically in target.
                if (height > regionHeight)
                {
                    difference = regionWidth - (Int32)width;
                    leadingPad = difference >> 1;
                    trailingPad = difference - leadingPad;
                    // Target gets a vertical offset of whole rows, and region gets a horizontal
                    // crop offset; the two offsets apply to different buffers.
                    targetPtr += (height - regionHeight >> 1) * (Int32)width;
                    regionPtr += leadingPad;
                    splitColumn = (Int32)split;
                    if (splitColumn > 0)
                    {
                        if (split > previousSplit)
                        {
                            // Writes regionHeight rows of width pixels; target rows follow one
                            // another without gaps because each row is exactly width wide.
                            for (Int32 i = 0; i < regionHeight; i++)
                            {
                                column = leadingPad;

                                for (Int32 j = 0; j < (Int32)width; j++)
                                {
                                    selectMask = column - splitColumn >> 31;
                                    pixel = (uint)~selectMask & *targetPtr | (uint)selectMask & *regionPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    regionPtr++;
                                    targetPtr++;
                                }

                                regionPtr += trailingPad + leadingPad;
                            }
                        }
                        else
                        {
                            // Shrinking split: target columns whose region column, counted from
                            // leadingPad, is at or past split are taken from source.
                            for (Int32 i = 0; i < regionHeight; i++)
                            {
                                column = leadingPad;

                                for (Int32 j = 0; j < (Int32)width; j++)
                                {
                                    selectMask = column - splitColumn >> 31;
                                    pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *targetPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                regionPtr += trailingPad + leadingPad;
                            }
                        }
                    }
                    else
                    {
                        // Copies regionHeight rows of width source pixels straight into the
                        // centred band of target.
                        for (Int32 i = 0; i < regionHeight; i++)
                        {
                            for (Int32 j = 0; j < (Int32)width; j++)
                            {
                                *targetPtr = *sourcePtr;
                                sourcePtr++;
                                targetPtr++;
                            }

                            regionPtr += trailingPad + leadingPad;
                        }
                    }
                }
                else
                {
                    // Heights are equal here, so only the horizontal crop of the region applies
                    // and all height rows are written.
                    difference = regionWidth - (Int32)width;
                    leadingPad = difference >> 1;
                    trailingPad = difference - leadingPad;
                    regionPtr += leadingPad;
                    splitColumn = (Int32)split;
                    if (splitColumn > 0)
                    {
                        if (split > previousSplit)
                        {
                            // Same column test as the other cropped cases: column counts from
                            // leadingPad so split stays in region coordinates.
                            for (Int32 i = 0; i < height; i++)
                            {
                                column = leadingPad;

                                for (Int32 j = 0; j < (Int32)width; j++)
                                {
                                    selectMask = column - splitColumn >> 31;
                                    pixel = (uint)~selectMask & *targetPtr | (uint)selectMask & *regionPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    regionPtr++;
                                    targetPtr++;
                                }

                                regionPtr += trailingPad + leadingPad;
                            }
                        }
                        else
                        {
                            for (Int32 i = 0; i < height; i++)
                            {
                                column = leadingPad;

                                for (Int32 j = 0; j < (Int32)width; j++)
                                {
                                    selectMask = column - splitColumn >> 31;
                                    pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *targetPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                regionPtr += trailingPad + leadingPad;
                            }
                        }
                    }
                    else
                    {
                        // With split 0 all of target is replaced from source, row by row.
                        for (Int32 i = 0; i < height; i++)
                        {
                            for (Int32 j = 0; j < (Int32)width; j++)
                            {
                                *targetPtr = *sourcePtr;
                                sourcePtr++;
                                targetPtr++;
                            }

                            regionPtr += trailingPad + leadingPad;
                        }
                    }
                }
            }
            else if ((Int32)width > regionWidth)
            {
                // Target is wider but shorter: the region is centred horizontally in target and
                // cropped vertically.
                difference = (Int32)width - regionWidth;
                leadingPad = difference >> 1;
                trailingPad = difference - leadingPad;
                targetPtr += leadingPad;
                // Only the region pointer gets a vertical offset, to the first of the centred
                // height rows.
                regionPtr += (regionHeight - height >> 1) * regionWidth;
                splitColumn = (Int32)split;
                if (splitColumn > 0)
                {
                    if (split > previousSplit)
                    {
                        // Writes height rows of regionWidth pixels, then jumps over target's
                        // margins to the next row.
                        for (Int32 i = 0; i < height; i++)
                        {
                            column = 0;

                            for (Int32 j = 0; j < regionWidth; j++)
                            {
                                selectMask = column - splitColumn >> 31;
                                pixel = (uint)~selectMask & *targetPtr | (uint)selectMask & *regionPtr;
                                column++;
                                *targetPtr = pixel;
                                regionPtr++;
                                targetPtr++;
                            }

                            targetPtr += trailingPad + leadingPad;
                        }
                    }
                    else
                    {
                        // Shrinking split over the cropped rows: columns from split onward come
                        // from source.
                        for (Int32 i = 0; i < height; i++)
                        {
                            column = 0;

                            for (Int32 j = 0; j < regionWidth; j++)
                            {
                                selectMask = column - splitColumn >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *targetPtr;
                                column++;
                                *targetPtr = pixel;
                                sourcePtr++;
                                targetPtr++;
                            }

                            targetPtr += trailingPad + leadingPad;
                        }
                    }
                }
                else
                {
                    // With split 0 the overlap rows are copied from source, and target's side
                    // margins are untouched.
                    for (Int32 i = 0; i < height; i++)
                    {
                        for (Int32 j = 0; j < regionWidth; j++)
                        {
                            *targetPtr = *sourcePtr;
                            sourcePtr++;
                            targetPtr++;
                        }

                        targetPtr += trailingPad + leadingPad;
                    }
                }
            }
            else
            {
                // Widths are equal and the region is taller: only a vertical crop of the region is
                // needed. Target and the cropped rows are then both contiguous, so the flat
                // wrapping loops over pixelCount are used.
                regionPtr += (regionHeight - height >> 1) * regionWidth;
                splitColumn = (Int32)split;
                if (splitColumn > 0)
                {
                    column = 0;

                    if (split > previousSplit)
                    {
                        // column starts at 0 and wraps at regionWidth, which equals width here, so
                        // it tracks the target column exactly.
                        for (Int32 i = 0; i < pixelCount; i++)
                        {
                            selectMask = column - splitColumn >> 31;
                            pixel = (uint)~selectMask & *targetPtr | (uint)selectMask & *regionPtr;
                            column++;
                            *targetPtr = pixel;
                            selectMask = column - regionWidth >> 31;
                            column = selectMask & column;
                            regionPtr++;
                            targetPtr++;
                        }
                    }
                    else
                    {
                        for (Int32 i = 0; i < pixelCount; i++)
                        {
                            selectMask = column - splitColumn >> 31;
                            pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *targetPtr;
                            column++;
                            *targetPtr = pixel;
                            selectMask = column - regionWidth >> 31;
                            column = selectMask & column;
                            sourcePtr++;
                            targetPtr++;
                        }
                    }
                }
                else
                {
                    // With split 0 every target pixel is replaced from source in order.
                    for (Int32 i = 0; i < pixelCount; i++)
                    {
                        *targetPtr = *sourcePtr;
                        sourcePtr++;
                        targetPtr++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Validates a region size against a width-by-height target and then chooses one of two unshown
    /// helpers. With a source buffer it calls BlitMasked, passing a flag that depends on whether
    /// the background is smaller than the region. Without a source it calls FillRect with the
    /// region size and fillColor.
    /// </summary>
    internal static void BlitRegion
    (
        int width, int height, uint* target, uint* source, uint fillColor, int backgroundWidth, int backgroundHeight, int regionWidth, int regionHeight,
        uint* background, uint splitColumn
    )
    {
        // Region sizes may be 0, but only when both are 0, and neither may exceed the target size;
        // any violation throws NullArgumentFault.
        if (regionWidth < 0) { throw new NullArgumentFault(); }
        if (regionHeight < 0) { throw new NullArgumentFault(); }
        if ((regionHeight == 0 && regionWidth != 0) || (regionHeight != 0 && regionWidth == 0)){ throw new NullArgumentFault(); }
        if (regionWidth > width) { throw new NullArgumentFault(); }
        if (regionHeight > height) { throw new NullArgumentFault(); }

        if (source != null)
        {
            // The flag is true when the background is narrower or shorter than the region in
            // either dimension. Example: background 4x8 with region 5x5 passes true.
            if (backgroundWidth < regionWidth || backgroundHeight < regionHeight)
            {
                BlitMasked(width, height, target, source, true, fillColor, backgroundWidth, backgroundHeight, background, splitColumn);
            }
            else
            {
                BlitMasked(width, height, target, source, false, fillColor, backgroundWidth, backgroundHeight, background, splitColumn);
            }
        }
        else
        {
            // A null source means there is no pixel data, so FillRect is called with the region
            // size and fillColor.
            FillRect(width, height, target, regionWidth, regionHeight, false, fillColor);
        }
    }

    /// <summary>
    /// Composes a left and a right image side by side into target. Each target row is stride
    /// pixels: leadingPad, left image, middlePad, right image, trailingPad. Each image is centred
    /// vertically within rows. With fill set, every margin pixel is written with fillColor; without
    /// it, margins keep their existing contents.
    /// </summary>
    internal static void PadScanlines(uint* target, int stride, int rows, uint* leftPixels, int leftWidth, int leftHeight, uint* rightPixels, int rightWidth, int rightHeight, uint fillColor, int leadingPad, int middlePad, int trailingPad, bool fill)
    {
        Int32 topPad;
        Int32 bottomPad;
        Int32 gap;
        Int32 count;
        uint* leftPtr;
        uint* rightPtr;
        uint* targetPtr;

        // Every failed check throws NullArgumentFault. Both images must fit within rows, and the
        // five row segments must add up exactly to stride.
        if (target == null) { throw new NullArgumentFault(); }
        if (rightPixels == null) { throw new NullArgumentFault(); }
        if (leftPixels == null) { throw new NullArgumentFault(); }
        if (stride <= 0) { throw new NullArgumentFault(); }
        if (rows <= 0) { throw new NullArgumentFault(); }
        if (leftWidth <= 0) { throw new NullArgumentFault(); }
        if (leftHeight <= 0) { throw new NullArgumentFault(); }
        if (rightWidth <= 0) { throw new NullArgumentFault(); }
        if (rightHeight <= 0) { throw new NullArgumentFault(); }
        if (rows < leftHeight) { throw new NullArgumentFault(); }
        if (rows < rightHeight) { throw new NullArgumentFault(); }
        // Example: leftWidth 3, rightWidth 4 and pads 1, 2, 1 require a stride of 11. The pads
        // themselves are only checked through this sum.
        if (stride != leftWidth + rightWidth + (leadingPad + middlePad + trailingPad)) { throw new NullArgumentFault(); }

        leftPtr = leftPixels;
        rightPtr = rightPixels;
        targetPtr = target;

        if (fill)
        {
            if (leftHeight == rightHeight)
            {
                // Any odd leftover row goes to the bottom. Example: rows 10 and leftHeight 5 give
                // topPad 2 and bottomPad 3.
                topPad = rows - leftHeight >> 1;
                bottomPad = rows - leftHeight - topPad;
                if (topPad > 0)
                {
                    count = topPad * stride;
                    for (Int32 i = 0; i < count; i++)
                    {
                        *targetPtr = fillColor;
                        targetPtr++;
                    }
                }

                // Each image row is built left to right in one pass, so targetPtr ends each
                // iteration exactly at the start of the next target row.
                for (Int32 i = 0; i < leftHeight; i++)
                {
                    for (Int32 j = 0; j < leadingPad; j++)
                    {
                        *targetPtr = fillColor;
                        targetPtr++;
                    }

                    for (Int32 j = 0; j < leftWidth; j++)
                    {
                        *targetPtr = *leftPtr;
                        leftPtr++;
                        targetPtr++;
                    }

                    for (Int32 j = 0; j < middlePad; j++)
                    {
                        *targetPtr = fillColor;
                        targetPtr++;
                    }

                    for (Int32 j = 0; j < rightWidth; j++)
                    {
                        *targetPtr = *rightPtr;
                        rightPtr++;
                        targetPtr++;
                    }

                    for (Int32 j = 0; j < trailingPad; j++)
                    {
                        *targetPtr = fillColor;
                        targetPtr++;
                    }
                }

                // Fills the rows below both images, so the whole rows-by-stride buffer is written.
                if (bottomPad > 0)
                {
                    count = bottomPad * stride;
                    for (Int32 i = 0; i < count; i++)
                    {
                        *targetPtr = fillColor;
                        targetPtr++;
                    }
                }
            }
            else
            {
                // Unequal heights need two passes. The first centres the left image and fills
                // everything else, including the right image's columns.
                topPad = rows - leftHeight >> 1;
                bottomPad = rows - leftHeight - topPad;
                if (topPad > 0)
                {
                    count = topPad * stride;
                    for (Int32 i = 0; i < count; i++)
                    {
                        *targetPtr = fillColor;
                        targetPtr++;
                    }
                }

                // Everything to the right of the left image in a row is treated as margin and
                // filled in this pass.
                gap = middlePad + rightWidth + trailingPad;
                for (Int32 i = 0; i < leftHeight; i++)
                {
                    for (Int32 j = 0; j < leadingPad; j++)
                    {
                        *targetPtr = fillColor;
                        targetPtr++;
                    }

                    for (Int32 j = 0; j < leftWidth; j++)
                    {
                        *targetPtr = *leftPtr;
                        leftPtr++;
                        targetPtr++;
                    }

                    for (Int32 j = 0; j < gap; j++)
                    {
                        *targetPtr = fillColor;
                        targetPtr++;
                    }
                }

                // Bottom fill here is based on leftHeight, so together with the top fill the first
                // pass writes every pixel of target.
                if (bottomPad > 0)
                {
                    count = bottomPad * stride;
                    for (Int32 i = 0; i < count; i++)
                    {
                        *targetPtr = fillColor;
                        targetPtr++;
                    }
                }

                // The second pass must follow the first, because the first filled the right
                // image's columns; the pointer is rewound and moved to the right image's own
                // centred top row.
                topPad = rows - rightHeight >> 1;
                targetPtr = target;
                targetPtr += topPad * stride;
                gap = leadingPad + leftWidth + middlePad;
                for (Int32 i = 0; i < rightHeight; i++)
                {
                    // Skips leading margin, left image and middle margin, which the first pass
                    // already wrote.
                    targetPtr += gap;
                    for (Int32 j = 0; j < rightWidth; j++)
                    {
                        *targetPtr = *rightPtr;
                        rightPtr++;
                        targetPtr++;
                    }
                    targetPtr += trailingPad;
                }
            }
        }
        else
        {
            // Without fill, margins are skipped rather than written, so target keeps its previous
            // pixels outside the two images.
            if (leftHeight == rightHeight)
            {
                topPad = rows - leftHeight >> 1;
                targetPtr += topPad * stride;
                for (Int32 i = 0; i < leftHeight; i++)
                {
                    targetPtr += leadingPad;
                    for (Int32 j = 0; j < leftWidth; j++)
                    {
                        *targetPtr = *leftPtr;
                        leftPtr++;
                        targetPtr++;
                    }
                    targetPtr += middlePad;
                    for (Int32 j = 0; j < rightWidth; j++)
                    {
                        *targetPtr = *rightPtr;
                        rightPtr++;
                        targetPtr++;
                    }
                    targetPtr += trailingPad;
                }
            }
            else
            {
                // Unequal heights without fill: the left image is written first at its own centred
                // offset, skipping the rest of each row.
                topPad = rows - leftHeight >> 1;
                targetPtr += topPad * stride;
                gap = middlePad + rightWidth + trailingPad;
                for (Int32 i = 0; i < leftHeight; i++)
                {
                    targetPtr += leadingPad;
                    for (Int32 j = 0; j < leftWidth; j++)
                    {
                        *targetPtr = *leftPtr;
                        leftPtr++;
                        targetPtr++;
                    }
                    targetPtr += gap;
                }

                // Rewinds to the top and places the right image at its own centred offset. The two
                // passes write separate columns, so their order does not change the result here.
                topPad = rows - rightHeight >> 1;
                targetPtr = target;
                targetPtr += topPad * stride;
                gap = leadingPad + leftWidth + middlePad;
                for (Int32 i = 0; i < rightHeight; i++)
                {
                    targetPtr += gap;
                    for (Int32 j = 0; j < rightWidth; j++)
                    {
                        *targetPtr = *rightPtr;
                        rightPtr++;
                        targetPtr++;
                    }
                    targetPtr += trailingPad;
                }
            }
        }
    }
}
