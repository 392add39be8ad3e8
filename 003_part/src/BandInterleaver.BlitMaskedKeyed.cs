using System;

internal sealed partial class BandInterleaver
{
    /// <summary>
    /// Centres a source picture and a background of possibly different size on a target of width by
    /// height pixels. Columns left of splitColumn come from the background and the rest from the
    /// source. Every buffer is read as tightly packed rows, with no stride beyond the pixel width.
    /// The target must hold width * height pixels, the source must cover the drawn area, and the
    /// background must hold backgroundWidth * backgroundHeight pixels.
    /// </summary>
    internal unsafe static void BlitMaskedKeyed(int width, int height, uint* target, uint* source, bool pad, uint padColor, int backgroundWidth, int backgroundHeight, uint* background, uint splitColumn)
    {
        Int32 pixelCount;
        Int32 backgroundPixelCount;
        uint* backgroundPtr;
        uint* sourcePtr;
        uint* targetPtr;
        Int32 difference;
        Int32 leadingPad;
        Int32 trailingPad;
        Int32 topPad;
        Int32 bottomPad;
        Int32 selectMask;
        Int32 column;
        Int32 split;
        uint pixel;

        if (target == null) { throw new InvalidArgumentException(); }
        if (source == null) { throw new InvalidArgumentException(); }
        if (background == null) { throw new InvalidArgumentException(); }
        if (width < 1) { throw new InvalidArgumentException(); }
        if (height < 1) { throw new InvalidArgumentException(); }
        if (backgroundWidth < 1) { throw new InvalidArgumentException(); }
        if (backgroundHeight < 1) { throw new InvalidArgumentException(); }
        // splitColumn may be zero but must lie inside the background. Zero means every pixel comes
        // from the source, and each size case below then takes its plain-copy branch.
        if (splitColumn >= backgroundWidth) { throw new InvalidArgumentException(); }

        // This product is not checked for overflow. Sizes whose product passes Int32.MaxValue
        // wrap, and the full-frame loops then run a wrong count.
        pixelCount = (Int32)width * height;
        backgroundPixelCount = backgroundWidth * backgroundHeight;
        backgroundPtr = background;
        sourcePtr = source;
        targetPtr = target;

        // Three outer cases: the target covers the background in both directions, the target is
        // smaller in both, or it is larger in one and smaller in the other. Each case has a padded
        // and an unpadded branch and a split and a no-split branch.
        if ((Int32)width >= backgroundWidth && height >= backgroundHeight)
        {
            if ((Int32)width == backgroundWidth && height == backgroundHeight)
            {
                split = (Int32)splitColumn;
                if (split > 0)
                {
                    column = 0;

                    for (Int32 i = 0; i < pixelCount; i++)
                    {
                        // Arithmetic shift of a negative Int32 by 31 gives -1 (all bits set), and
                        // of zero or a positive value gives 0. So the mask is all ones exactly
                        // when column < split, and the next line picks the background pixel there
                        // without a branch. With split 3, column 1 gives -2 >> 31 = -1
                        // (background), and column 3 gives 0 (source).
                        selectMask = column - split >> 31;
                        // The source and background pointers both advance every pixel, so they
                        // must stay in the same row layout. Here both are width pixels per row.
                        pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                        column++;
                        *targetPtr = pixel;
                        // Wraps column back to 0 at the end of each row without a branch. While
                        // column < backgroundWidth the mask is -1 and column is kept. When column
                        // reaches backgroundWidth the mask is 0 and column becomes 0. With width
                        // 4, column 4 gives 0 >> 31 = 0, so the next pixel starts a new row at
                        // column 0.
                        selectMask = column - backgroundWidth >> 31;
                        column = selectMask & column;
                        backgroundPtr++;
                        sourcePtr++;
                        targetPtr++;
                    }
                }
                else
                {
                    // With no split, the background is never read here and only the source is
                    // copied.
                    for (Int32 i = 0; i < pixelCount; i++)
                    {
                        *targetPtr = *sourcePtr;
                        sourcePtr++;
                        targetPtr++;
                    }
                }
            }
            else if ((Int32)width == backgroundWidth || height == backgroundHeight)
            {
                if ((Int32)width == backgroundWidth)
                {
                    if (pad)
                    {
                        // Same width, taller target. The rows left over are split above and below,
                        // with the odd row going below. A difference of 5 gives 2 rows on top and
                        // 3 below.
                        difference = height - backgroundHeight;
                        leadingPad = difference >> 1;
                        // The pad counts become pixel counts by multiplying by the row width. This
                        // is possible because the pad rows span the whole target width.
                        trailingPad = (difference - leadingPad) * (Int32)width;
                        leadingPad *= (Int32)width;
                        split = (Int32)splitColumn;

                        if (split > 0)
                        {
                            column = 0;

                            // Pad rows must be written before the picture rows because the target
                            // pointer only moves forward.
                            for (Int32 i = 0; i < leadingPad; i++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }

                            for (Int32 j = 0; j < backgroundPixelCount; j++)
                            {
                                selectMask = column - split >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                column++;
                                *targetPtr = pixel;
                                // Rows here are width wide, which equals backgroundWidth in this
                                // branch, so the wrap matches the background rows.
                                selectMask = column - (Int32)width >> 31;
                                column = selectMask & column;
                                backgroundPtr++;
                                sourcePtr++;
                                targetPtr++;
                            }

                            for (Int32 k = 0; k < trailingPad; k++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }
                        }
                        else
                        {
                            for (Int32 i = 0; i < leadingPad; i++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }

                            for (Int32 j = 0; j < backgroundPixelCount; j++)
                            {
                                *targetPtr = *sourcePtr;
                                sourcePtr++;
                                targetPtr++;
                            }

                            for (Int32 k = 0; k < trailingPad; k++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }
                        }
                    }
                    else
                    {
                        // Without padding, the top rows are skipped and keep whatever the target
                        // already held. The bottom rows are never reached, so they are also left
                        // as they were.
                        targetPtr += (Int32)width * (height - backgroundHeight >> 1);
                        split = (Int32)splitColumn;

                        if (split > 0)
                        {
                            column = 0;

                            for (Int32 j = 0; j < backgroundPixelCount; j++)
                            {
                                selectMask = column - split >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                column++;
                                *targetPtr = pixel;
                                selectMask = column - (Int32)width >> 31;
                                column = selectMask & column;
                                backgroundPtr++;
                                sourcePtr++;
                                targetPtr++;
                            }
                        }
                        else
                        {
                            for (Int32 j = 0; j < backgroundPixelCount; j++)
                            {
                                *targetPtr = *sourcePtr;
                                sourcePtr++;
                                targetPtr++;
                            }
                        }
                    }
                }
                else
                {
                    if (pad)
                    {
                        // Same height, wider target. Each row gets leadingPad pixels on the left
                        // and trailingPad on the right, with the odd pixel on the right. A
                        // difference of 7 gives 3 and 4.
                        difference = (Int32)width - backgroundWidth;
                        leadingPad = difference >> 1;
                        trailingPad = difference - leadingPad;
                        split = (Int32)splitColumn;

                        if (split > 0)
                        {
                            for (Int32 i = 0; i < height; i++)
                            {
                                for (Int32 j = 0; j < leadingPad; j++)
                                {
                                    *targetPtr = padColor;
                                    targetPtr++;
                                }

                                // column restarts at 0 on every row, so no wrap mask is needed in
                                // this per-row loop.
                                column = 0;

                                for (Int32 k = 0; k < backgroundWidth; k++)
                                {
                                    selectMask = column - split >> 31;
                                    pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    backgroundPtr++;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                for (Int32 k = 0; k < trailingPad; k++)
                                {
                                    *targetPtr = padColor;
                                    targetPtr++;
                                }
                            }
                        }
                        else
                        {
                            for (Int32 i = 0; i < height; i++)
                            {
                                for (Int32 j = 0; j < leadingPad; j++)
                                {
                                    *targetPtr = padColor;
                                    targetPtr++;
                                }

                                for (Int32 k = 0; k < backgroundWidth; k++)
                                {
                                    *targetPtr = *sourcePtr;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                for (Int32 k = 0; k < trailingPad; k++)
                                {
                                    *targetPtr = padColor;
                                    targetPtr++;
                                }
                            }
                        }
                    }
                    else
                    {
                        difference = (Int32)width - backgroundWidth;
                        leadingPad = difference >> 1;
                        trailingPad = difference - leadingPad;
                        // Starts one leading pad into the first row. After each picture row the
                        // pointer jumps trailingPad + leadingPad, which lands at the leading pad
                        // of the next row. Pad pixels are left untouched.
                        targetPtr += leadingPad;
                        split = (Int32)splitColumn;

                        if (split > 0)
                        {
                            for (Int32 i = 0; i < height; i++)
                            {
                                column = 0;

                                for (Int32 j = 0; j < backgroundWidth; j++)
                                {
                                    selectMask = column - split >> 31;
                                    pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    backgroundPtr++;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                // This skip is also taken after the last row. It moves the pointer
                                // past the final trailing pad without writing.
                                targetPtr += trailingPad + leadingPad;
                            }
                        }
                        else
                        {
                            for (Int32 i = 0; i < height; i++)
                            {
                                for (Int32 j = 0; j < backgroundWidth; j++)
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
            }
            else
            {
                if (pad)
                {
                    // Larger in both directions. The horizontal pads are per-row pixel counts,
                    // while the vertical pads are multiplied by width to become whole-row pixel
                    // counts.
                    difference = (Int32)width - backgroundWidth;
                    leadingPad = difference >> 1;
                    trailingPad = difference - leadingPad;
                    difference = height - backgroundHeight;
                    topPad = difference >> 1;
                    // bottomPad takes the odd row, as in the same-width case.
                    bottomPad = (difference - topPad) * (Int32)width;
                    topPad *= (Int32)width;
                    split = (Int32)splitColumn;

                    if (split > 0)
                    {
                        for (Int32 i = 0; i < topPad; i++)
                        {
                            *targetPtr = padColor;
                            targetPtr++;
                        }

                        // Only backgroundHeight rows of picture are written, and each row holds
                        // backgroundWidth pixels. So the source is read as backgroundWidth wide
                        // here, not width.
                        for (Int32 j = 0; j < backgroundHeight; j++)
                        {
                            for (Int32 k = 0; k < leadingPad; k++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }

                            column = 0;

                            for (Int32 l = 0; l < backgroundWidth; l++)
                            {
                                selectMask = column - split >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                column++;
                                *targetPtr = pixel;
                                backgroundPtr++;
                                sourcePtr++;
                                targetPtr++;
                            }

                            for (Int32 m = 0; m < trailingPad; m++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }
                        }

                        for (Int32 i = 0; i < bottomPad; i++)
                        {
                            *targetPtr = padColor;
                            targetPtr++;
                        }
                    }
                    else
                    {
                        for (Int32 i = 0; i < topPad; i++)
                        {
                            *targetPtr = padColor;
                            targetPtr++;
                        }

                        for (Int32 j = 0; j < backgroundHeight; j++)
                        {
                            for (Int32 k = 0; k < leadingPad; k++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }

                            for (Int32 l = 0; l < backgroundWidth; l++)
                            {
                                *targetPtr = *sourcePtr;
                                sourcePtr++;
                                targetPtr++;
                            }

                            for (Int32 m = 0; m < trailingPad; m++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }
                        }

                        for (Int32 i = 0; i < bottomPad; i++)
                        {
                            *targetPtr = padColor;
                            targetPtr++;
                        }
                    }
                }
                else
                {
                    difference = (Int32)width - backgroundWidth;
                    leadingPad = difference >> 1;
                    trailingPad = difference - leadingPad;
                    // The vertical offset is halved before it is scaled by width. A height gap of
                    // 5 skips 2 rows.
                    difference = height - backgroundHeight >> 1;
                    targetPtr += leadingPad;
                    // Moves down to the first picture row, already shifted by leadingPad within
                    // that row.
                    targetPtr += difference * (Int32)width;
                    split = (Int32)splitColumn;

                    if (split > 0)
                    {
                        for (Int32 j = 0; j < backgroundHeight; j++)
                        {
                            column = 0;

                            for (Int32 k = 0; k < backgroundWidth; k++)
                            {
                                selectMask = column - split >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                column++;
                                *targetPtr = pixel;
                                backgroundPtr++;
                                sourcePtr++;
                                targetPtr++;
                            }

                            targetPtr += trailingPad + leadingPad;
                        }
                    }
                    else
                    {
                        for (Int32 j = 0; j < backgroundHeight; j++)
                        {
                            for (Int32 k = 0; k < backgroundWidth; k++)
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
        }
        else
        {
            // Target smaller in both directions: the background is cropped to the target, centred.
            // The target is written fully, and only the background pointer skips the cropped
            // margins.
            if ((Int32)width < backgroundWidth && height < backgroundHeight)
            {
                difference = backgroundWidth - (Int32)width;
                leadingPad = difference >> 1;
                trailingPad = difference - leadingPad;
                // Starts leadingPad columns in and (backgroundHeight - height) / 2 rows down. A
                // crop of 5 columns starts 2 in and leaves 3 on the right.
                backgroundPtr += leadingPad;
                backgroundPtr += (backgroundHeight - height >> 1) * backgroundWidth;
                split = (Int32)splitColumn;

                if (split > 0)
                {
                    for (Int32 i = 0; i < height; i++)
                    {
                        // column starts at leadingPad, so the split is measured in background
                        // columns, not target columns. With leadingPad 2 and split 5, the first 3
                        // target pixels of each row come from the background.
                        column = leadingPad;

                        for (Int32 j = 0; j < (Int32)width; j++)
                        {
                            selectMask = column - split >> 31;
                            pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                            column++;
                            *targetPtr = pixel;
                            backgroundPtr++;
                            sourcePtr++;
                            targetPtr++;
                        }

                        // Skips the cropped right margin of this row and the left margin of the
                        // next. The sum equals backgroundWidth - width.
                        backgroundPtr += trailingPad + leadingPad;
                    }
                }
                else
                {
                    for (Int32 i = 0; i < height; i++)
                    {
                        for (Int32 j = 0; j < (Int32)width; j++)
                        {
                            *targetPtr = *sourcePtr;
                            sourcePtr++;
                            targetPtr++;
                        }

                        // The background is not read in this no-split loop, so this pointer step
                        // has no effect on the output.
                        backgroundPtr += trailingPad + leadingPad;
                    }
                }
            }
            else if ((Int32)width < backgroundWidth)
            {
                // Target narrower than the background but at least as tall.
                if (height > backgroundHeight)
                {
                    if (pad)
                    {
                        difference = backgroundWidth - (Int32)width;
                        leadingPad = difference >> 1;
                        trailingPad = difference - leadingPad;
                        difference = height - backgroundHeight;
                        topPad = difference >> 1;
                        // Vertical pads cover whole target rows of width pixels each, while the
                        // background is cropped horizontally by leadingPad/trailingPad.
                        bottomPad = (difference - topPad) * (Int32)width;
                        topPad *= (Int32)width;
                        backgroundPtr += leadingPad;
                        split = (Int32)splitColumn;

                        if (split > 0)
                        {
                            for (Int32 i = 0; i < topPad; i++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }

                            // Only backgroundHeight rows are drawn, each width pixels long. The
                            // source is read as width wide in this branch.
                            for (Int32 j = 0; j < backgroundHeight; j++)
                            {
                                column = leadingPad;

                                for (Int32 k = 0; k < (Int32)width; k++)
                                {
                                    selectMask = column - split >> 31;
                                    pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    backgroundPtr++;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                backgroundPtr += trailingPad + leadingPad;
                            }

                            for (Int32 i = 0; i < bottomPad; i++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }
                        }
                        else
                        {
                            for (Int32 i = 0; i < topPad; i++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }

                            for (Int32 j = 0; j < backgroundHeight; j++)
                            {
                                for (Int32 k = 0; k < (Int32)width; k++)
                                {
                                    *targetPtr = *sourcePtr;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                backgroundPtr += trailingPad + leadingPad;
                            }

                            for (Int32 i = 0; i < bottomPad; i++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }
                        }
                    }
                    else
                    {
                        difference = backgroundWidth - (Int32)width;
                        leadingPad = difference >> 1;
                        trailingPad = difference - leadingPad;
                        // Without padding, the rows above and below the picture are skipped, not
                        // written.
                        targetPtr += (height - backgroundHeight >> 1) * (Int32)width;
                        backgroundPtr += leadingPad;
                        split = (Int32)splitColumn;

                        if (split > 0)
                        {
                            for (Int32 j = 0; j < backgroundHeight; j++)
                            {
                                column = leadingPad;

                                for (Int32 k = 0; k < (Int32)width; k++)
                                {
                                    selectMask = column - split >> 31;
                                    pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                    column++;
                                    *targetPtr = pixel;
                                    backgroundPtr++;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                backgroundPtr += trailingPad + leadingPad;
                            }
                        }
                        else
                        {
                            for (Int32 j = 0; j < backgroundHeight; j++)
                            {
                                for (Int32 k = 0; k < (Int32)width; k++)
                                {
                                    *targetPtr = *sourcePtr;
                                    sourcePtr++;
                                    targetPtr++;
                                }

                                backgroundPtr += trailingPad + leadingPad;
                            }
                        }
                    }
                }
                else
                {
                    // Same height, narrower target: only the horizontal crop applies.
                    difference = backgroundWidth - (Int32)width;
                    leadingPad = difference >> 1;
                    trailingPad = difference - leadingPad;
                    backgroundPtr += leadingPad;
                    split = (Int32)splitColumn;

                    if (split > 0)
                    {
                        for (Int32 j = 0; j < height; j++)
                        {
                            column = leadingPad;

                            for (Int32 k = 0; k < (Int32)width; k++)
                            {
                                selectMask = column - split >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                column++;
                                *targetPtr = pixel;
                                backgroundPtr++;
                                sourcePtr++;
                                targetPtr++;
                            }

                            backgroundPtr += trailingPad + leadingPad;
                        }
                    }
                    else
                    {
                        for (Int32 j = 0; j < height; j++)
                        {
                            for (Int32 k = 0; k < (Int32)width; k++)
                            {
                                *targetPtr = *sourcePtr;
                                sourcePtr++;
                                targetPtr++;
                            }

                            backgroundPtr += trailingPad + leadingPad;
                        }
                    }
                }
            }
            else if ((Int32)width > backgroundWidth)
            {
                // Target wider than the background but shorter. Rows are padded horizontally, and
                // the background is cropped vertically to its middle height rows.
                if (pad)
                {
                    difference = (Int32)width - backgroundWidth;
                    leadingPad = difference >> 1;
                    trailingPad = difference - leadingPad;
                    // The background starts (backgroundHeight - height) / 2 rows down. A height
                    // gap of 3 starts 1 row down.
                    backgroundPtr += (backgroundHeight - height >> 1) * backgroundWidth;
                    split = (Int32)splitColumn;

                    if (split > 0)
                    {
                        for (Int32 i = 0; i < height; i++)
                        {
                            for (Int32 j = 0; j < leadingPad; j++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }

                            // Here the target is wider, so column counts background columns from 0
                            // in each row, and the pad is not included.
                            column = 0;

                            for (Int32 k = 0; k < backgroundWidth; k++)
                            {
                                selectMask = column - split >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                column++;
                                *targetPtr = pixel;
                                backgroundPtr++;
                                sourcePtr++;
                                targetPtr++;
                            }

                            for (Int32 l = 0; l < trailingPad; l++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }
                        }
                    }
                    else
                    {
                        for (Int32 i = 0; i < height; i++)
                        {
                            for (Int32 j = 0; j < leadingPad; j++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }

                            for (Int32 k = 0; k < backgroundWidth; k++)
                            {
                                *targetPtr = *sourcePtr;
                                sourcePtr++;
                                targetPtr++;
                            }

                            for (Int32 l = 0; l < trailingPad; l++)
                            {
                                *targetPtr = padColor;
                                targetPtr++;
                            }
                        }
                    }
                }
                else
                {
                    difference = (Int32)width - backgroundWidth;
                    leadingPad = difference >> 1;
                    trailingPad = difference - leadingPad;
                    // Without padding, only the picture columns of each row are written and the
                    // side pads keep their previous contents.
                    targetPtr += leadingPad;
                    backgroundPtr += (backgroundHeight - height >> 1) * backgroundWidth;
                    split = (Int32)splitColumn;

                    if (split > 0)
                    {
                        for (Int32 i = 0; i < height; i++)
                        {
                            column = 0;

                            for (Int32 j = 0; j < backgroundWidth; j++)
                            {
                                selectMask = column - split >> 31;
                                pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                                column++;
                                *targetPtr = pixel;
                                backgroundPtr++;
                                sourcePtr++;
                                targetPtr++;
                            }

                            targetPtr += trailingPad + leadingPad;
                        }
                    }
                    else
                    {
                        for (Int32 i = 0; i < height; i++)
                        {
                            for (Int32 j = 0; j < backgroundWidth; j++)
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
                // Same width, shorter target. Only the vertical crop of the background applies,
                // and rows line up one to one.
                backgroundPtr += (backgroundHeight - height >> 1) * backgroundWidth;
                split = (Int32)splitColumn;

                if (split > 0)
                {
                    column = 0;

                    for (Int32 i = 0; i < pixelCount; i++)
                    {
                        selectMask = column - split >> 31;
                        pixel = (uint)~selectMask & *sourcePtr | (uint)selectMask & *backgroundPtr;
                        column++;
                        *targetPtr = pixel;
                        // Wraps at backgroundWidth, which equals width in this case.
                        selectMask = column - backgroundWidth >> 31;
                        column = selectMask & column;
                        backgroundPtr++;
                        sourcePtr++;
                        targetPtr++;
                    }
                }
                else
                {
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
}
