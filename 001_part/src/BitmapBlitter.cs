internal sealed partial class BitmapBlitter
{
    /// <summary>
    /// Copies width*height pixels one by one from source to dest in memory order. Both buffers are
    /// treated as flat runs of at least that many uint values, and no row stride is applied. Throws
    /// NullArgumentFault when either pointer is null or either dimension is zero or negative.
    /// </summary>
    internal static unsafe void CopyBlock(uint* dest, uint* source, int width, int height)
    {
        int count = 0;
        uint* src = null;
        uint* dst = null;
        if (dest == null)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (width <= 0)
        {
            throw new NullArgumentFault();
        }
        if (height <= 0)
        {
            throw new NullArgumentFault();
        }
        // The count covers the whole block; for example, a 4 by 3 block copies 12 values starting
        // at both pointers.
        count = width * height;
        src = source;
        dst = dest;
        for (int i = 0; i < count; i++)
        {
            *dst = *src;
            src++;
            dst++;
        }
    }

    /// <summary>
    /// Copies a width by height window, whose top-left corner sits at (left, top) in a sourceWidth
    /// by sourceHeight image, into dest. Dest is written densely as rows of width pixels. Every
    /// argument is checked first. NullArgumentFault is thrown for null pointers, non-positive
    /// sizes, negative offsets, or a window that would run past the right or bottom edge of the
    /// source.
    /// </summary>
    internal static unsafe void CopyRegion(uint* dest, int width, int height, uint* source, int sourceWidth, int sourceHeight, int left, int top)
    {
        uint* src = null;
        uint* dst = null;
        int rightSkip = 0;
        if (dest == null)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (width <= 0)
        {
            throw new NullArgumentFault();
        }
        if (height <= 0)
        {
            throw new NullArgumentFault();
        }
        if (sourceWidth <= 0)
        {
            throw new NullArgumentFault();
        }
        if (sourceHeight <= 0)
        {
            throw new NullArgumentFault();
        }
        if (left < 0)
        {
            throw new NullArgumentFault();
        }
        if (top < 0)
        {
            throw new NullArgumentFault();
        }
        // Together with the next check, this keeps every read inside the source; a window with
        // left 3 and width 5 needs a sourceWidth of at least 8.
        if (left + width > sourceWidth)
        {
            throw new NullArgumentFault();
        }
        if (top + height > sourceHeight)
        {
            throw new NullArgumentFault();
        }
        // Reading starts at row top, column left of the row-major source.
        src = source + (sourceWidth * top + left);
        dst = dest;
        // rightSkip counts the source pixels to the right of the window on each row; for
        // sourceWidth 10, left 2 and width 5 it is 3.
        rightSkip = sourceWidth - (width + left);
        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < width; col++)
            {
                *dst = *src;
                src++;
                dst++;
            }
            // After a row, src sits just past the window. Skipping rightSkip reaches the end of
            // that source row, and skipping left more lands on the window's first column in the
            // next row. The step is therefore sourceWidth - width in total (3 + 2 = 5 in the
            // example).
            src += left + rightSkip;
        }
    }

    /// <summary>
    /// Places a sourceWidth by sourceHeight image centred in a destWidth by destHeight buffer,
    /// treating each axis separately. Where dest is larger, the image is centred with margins;
    /// where dest is smaller, a centred part of the image is cropped out. When pad is true the
    /// margins are written with backColor; when it is false they are skipped and keep whatever dest
    /// held. Both buffers are row-major with no stride beyond their widths, and null pointers or
    /// sizes below 1 throw NullArgumentFault. When a difference is odd, before takes diff &gt;&gt;
    /// 1 and after the rest, so the extra pixel goes to the right or bottom.
    /// </summary>
    internal static unsafe void FitImage(int destWidth, int destHeight, uint* dest, uint* source, bool pad, uint backColor, int sourceWidth, int sourceHeight)
    {
        int destCount = 0;
        int sourceCount = 0;
        uint* src = null;
        uint* dst = null;
        int diff = 0;
        int before = 0;
        int after = 0;
        int top = 0;
        int bottom = 0;
        if (dest == null)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (destWidth < 1)
        {
            throw new NullArgumentFault();
        }
        if (destHeight < 1)
        {
            throw new NullArgumentFault();
        }
        if (sourceWidth < 1)
        {
            throw new NullArgumentFault();
        }
        if (sourceHeight < 1)
        {
            throw new NullArgumentFault();
        }
        destCount = destWidth * destHeight;
        sourceCount = sourceWidth * sourceHeight;
        src = source;
        dst = dest;
        // First family: dest is at least as large as the source on both axes, so nothing is
        // cropped and only margins are possible.
        if (destWidth >= sourceWidth && destHeight >= sourceHeight)
        {
            // Identical sizes need no centring, so the whole buffer is copied as one run.
            if (destWidth == sourceWidth && destHeight == sourceHeight)
            {
                for (int i = 0; i < destCount; i++)
                {
                    *dst = *src;
                    src++;
                    dst++;
                }
                return;
            }
            // Exactly one axis matches here. The equal-width case is handled first; the code after
            // it handles equal heights with a wider dest.
            if (destWidth == sourceWidth || destHeight == sourceHeight)
            {
                if (destWidth == sourceWidth)
                {
                    if (pad)
                    {
                        // Only rows need padding. For destHeight 10 and sourceHeight 5, diff is 5,
                        // so 2 rows go above and 3 below. Both counts become pixel counts after
                        // multiplying by destWidth, because whole rows of equal width are
                        // contiguous.
                        diff = destHeight - sourceHeight;
                        before = diff >> 1;
                        after = diff - before;
                        after *= destWidth;
                        before *= destWidth;
                        for (int i = 0; i < before; i++)
                        {
                            *dst = backColor;
                            dst++;
                        }
                        // Because the widths match, source rows land directly after each other in
                        // dest and can be copied as one run of sourceCount pixels.
                        for (int i = 0; i < sourceCount; i++)
                        {
                            *dst = *src;
                            src++;
                            dst++;
                        }
                        for (int i = 0; i < after; i++)
                        {
                            *dst = backColor;
                            dst++;
                        }
                        return;
                    }
                    // Without padding, dst just jumps over the top margin rows, and the bottom
                    // margin is never touched.
                    dst += destWidth * ((destHeight - sourceHeight) >> 1);
                    for (int i = 0; i < sourceCount; i++)
                    {
                        *dst = *src;
                        src++;
                        dst++;
                    }
                    return;
                }
                // Reached with equal heights and a wider dest, so every dest row has a left
                // margin, the full source row and a right margin. Since destHeight equals
                // sourceHeight, the row loop reads the whole source.
                if (pad)
                {
                    diff = destWidth - sourceWidth;
                    before = diff >> 1;
                    after = diff - before;
                    for (int row = 0; row < destHeight; row++)
                    {
                        for (int i = 0; i < before; i++)
                        {
                            *dst = backColor;
                            dst++;
                        }
                        for (int col = 0; col < sourceWidth; col++)
                        {
                            *dst = *src;
                            src++;
                            dst++;
                        }
                        for (int i = 0; i < after; i++)
                        {
                            *dst = backColor;
                            dst++;
                        }
                    }
                    return;
                }
                // Unpadded variant: dst starts at the left margin of row 0. After each source row
                // it jumps over that row's right margin plus the next row's left margin, so
                // neither margin is written.
                diff = destWidth - sourceWidth;
                before = diff >> 1;
                after = diff - before;
                dst += before;
                for (int row = 0; row < destHeight; row++)
                {
                    for (int col = 0; col < sourceWidth; col++)
                    {
                        *dst = *src;
                        src++;
                        dst++;
                    }
                    dst += after + before;
                }
                return;
            }
            // Dest is strictly larger on both axes, so a padded result has a full-width top band,
            // side margins on each of the sourceHeight middle rows, and a bottom band. For a 10 by
            // 8 dest and a 6 by 5 source, before is 2, after is 2, top is 1 row (10 pixels) and
            // bottom is 2 rows (20 pixels).
            if (pad)
            {
                diff = destWidth - sourceWidth;
                before = diff >> 1;
                after = diff - before;
                diff = destHeight - sourceHeight;
                top = diff >> 1;
                bottom = diff - top;
                bottom *= destWidth;
                top *= destWidth;
                for (int i = 0; i < top; i++)
                {
                    *dst = backColor;
                    dst++;
                }
                for (int row = 0; row < sourceHeight; row++)
                {
                    for (int i = 0; i < before; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                    for (int col = 0; col < sourceWidth; col++)
                    {
                        *dst = *src;
                        src++;
                        dst++;
                    }
                    for (int i = 0; i < after; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                }
                for (int i = 0; i < bottom; i++)
                {
                    *dst = backColor;
                    dst++;
                }
                return;
            }
            diff = destWidth - sourceWidth;
            before = diff >> 1;
            after = diff - before;
            // Unpadded variant: dst moves straight to the first image pixel, past the top margin
            // rows and the left margin of the first image row.
            dst += before + ((destHeight - sourceHeight) >> 1) * destWidth;
            for (int row = 0; row < sourceHeight; row++)
            {
                for (int col = 0; col < sourceWidth; col++)
                {
                    *dst = *src;
                    src++;
                    dst++;
                }
                dst += after + before;
            }
            return;
        }
        // Dest is strictly smaller on both axes, so a centred window of the source is copied and
        // pad and backColor play no part. The start skips the cropped rows above and the cropped
        // columns on the left. After each row, src jumps over the right crop and the next row's
        // left crop.
        if (destWidth < sourceWidth && destHeight < sourceHeight)
        {
            diff = sourceWidth - destWidth;
            before = diff >> 1;
            after = diff - before;
            // For a 10 by 8 source and a 6 by 5 dest, before is 2 and the row offset is 1, so
            // reading begins at source index 2 + 10 = 12.
            src += before + ((sourceHeight - destHeight) >> 1) * sourceWidth;
            for (int row = 0; row < destHeight; row++)
            {
                for (int col = 0; col < destWidth; col++)
                {
                    *dst = *src;
                    src++;
                    dst++;
                }
                src += after + before;
            }
            return;
        }
        // Here dest is narrower. Since the both-smaller case has already returned, its height is
        // at least the source height.
        if (destWidth < sourceWidth)
        {
            if (destHeight > sourceHeight)
            {
                // Taller and narrower dest: columns are cropped as in the both-smaller case, while
                // whole rows of backColor go above and below. Each kept row is exactly destWidth
                // wide, so dst needs no skip between rows.
                if (pad)
                {
                    diff = sourceWidth - destWidth;
                    before = diff >> 1;
                    after = diff - before;
                    diff = destHeight - sourceHeight;
                    top = diff >> 1;
                    bottom = diff - top;
                    bottom *= destWidth;
                    top *= destWidth;
                    src += before;
                    for (int i = 0; i < top; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                    for (int row = 0; row < sourceHeight; row++)
                    {
                        for (int col = 0; col < destWidth; col++)
                        {
                            *dst = *src;
                            src++;
                            dst++;
                        }
                        src += after + before;
                    }
                    for (int i = 0; i < bottom; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                    return;
                }
                // Unpadded variant: dst skips the top margin rows, and the bottom rows are left
                // untouched.
                diff = sourceWidth - destWidth;
                before = diff >> 1;
                after = diff - before;
                dst += ((destHeight - sourceHeight) >> 1) * destWidth;
                src += before;
                for (int row = 0; row < sourceHeight; row++)
                {
                    for (int col = 0; col < destWidth; col++)
                    {
                        *dst = *src;
                        src++;
                        dst++;
                    }
                    src += after + before;
                }
                return;
            }
            // Heights are equal here, so only columns are cropped and pad has nothing to fill.
            diff = sourceWidth - destWidth;
            before = diff >> 1;
            after = diff - before;
            src += before;
            for (int row = 0; row < destHeight; row++)
            {
                for (int col = 0; col < destWidth; col++)
                {
                    *dst = *src;
                    src++;
                    dst++;
                }
                src += after + before;
            }
            return;
        }
        // From here on, dest is at least as wide but shorter, so rows are cropped. This branch
        // covers a strictly wider dest, which also needs side margins.
        if (destWidth > sourceWidth)
        {
            if (pad)
            {
                diff = destWidth - sourceWidth;
                before = diff >> 1;
                after = diff - before;
                // The top crop is counted in whole source rows; each source row is read in full
                // because dest is wider.
                src += ((sourceHeight - destHeight) >> 1) * sourceWidth;
                for (int row = 0; row < destHeight; row++)
                {
                    for (int i = 0; i < before; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                    for (int col = 0; col < sourceWidth; col++)
                    {
                        *dst = *src;
                        src++;
                        dst++;
                    }
                    for (int i = 0; i < after; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                }
                return;
            }
            // Unpadded variant of the same layout: the side margins are skipped instead of
            // written.
            diff = destWidth - sourceWidth;
            before = diff >> 1;
            after = diff - before;
            dst += before;
            src += ((sourceHeight - destHeight) >> 1) * sourceWidth;
            for (int row = 0; row < destHeight; row++)
            {
                for (int col = 0; col < sourceWidth; col++)
                {
                    *dst = *src;
                    src++;
                    dst++;
                }
                dst += after + before;
            }
            return;
        }
        // Remaining case: equal widths with a shorter dest. After skipping the cropped top rows,
        // the kept rows are contiguous, so destCount pixels are copied in one run.
        src += ((sourceHeight - destHeight) >> 1) * sourceWidth;
        for (int i = 0; i < destCount; i++)
        {
            *dst = *src;
            src++;
            dst++;
        }
    }

    /// <summary>
    /// Checks a box size against dest, then either centres source in dest with FitImage or, when
    /// source is null, paints a centred box with FillRect. boxWidth and boxHeight must be both zero
    /// or both positive and no larger than the dest dimensions; otherwise NullArgumentFault is
    /// thrown.
    /// </summary>
    internal static unsafe void ScaleImage(int destWidth, int destHeight, uint* dest, uint* source, uint backColor, int sourceWidth, int sourceHeight, int boxWidth, int boxHeight)
    {
        if (boxWidth < 0)
        {
            throw new NullArgumentFault();
        }
        if (boxHeight < 0)
        {
            throw new NullArgumentFault();
        }
        if ((boxHeight == 0 && boxWidth != 0) || (boxHeight != 0 && boxWidth == 0))
        {
            throw new NullArgumentFault();
        }
        if (boxWidth > destWidth)
        {
            throw new NullArgumentFault();
        }
        if (boxHeight > destHeight)
        {
            throw new NullArgumentFault();
        }
        if (source != null)
        {
            // Margins are painted with backColor only when the source is smaller than the box on
            // either axis; otherwise FitImage leaves them unwritten. For a 100 by 80 box, a 90 by
            // 120 source is padded because 90 < 100.
            if (sourceWidth < boxWidth || sourceHeight < boxHeight)
            {
                FitImage(destWidth, destHeight, dest, source, true, backColor, sourceWidth, sourceHeight);
            }
            else
            {
                FitImage(destWidth, destHeight, dest, source, false, backColor, sourceWidth, sourceHeight);
            }
        }
        else
        {
            // With no source, a box of backColor is painted centred in dest. A zero box makes
            // FillRect return without writing anything.
            FillRect(destWidth, destHeight, dest, boxWidth, boxHeight, false, backColor);
        }
    }

    /// <summary>
    /// Paints color over every pixel outside an inner rectangle centred in the width by height
    /// buffer, leaving the inner area unchanged, and reports through changed whether any pixel was
    /// written. A zero by zero inner size means there is no hole, so the whole buffer is painted.
    /// The inner size is clipped to the buffer; if it then covers everything, nothing is written.
    /// Inner dimensions must be both zero or both positive, and a null buffer or non-positive
    /// buffer sizes throw NullArgumentFault.
    /// </summary>
    internal static unsafe void FillFrame(int width, int height, uint* pixels, int innerWidth, int innerHeight, uint color, ref bool changed)
    {
        int count = 0;
        uint* dst = null;
        int top = 0;
        int bottom = 0;
        int left = 0;
        int right = 0;
        int clampedWidth = 0;
        int clampedHeight = 0;
        int fillCount = 0;
        if (pixels == null)
        {
            throw new NullArgumentFault();
        }
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (innerWidth < 0)
        {
            throw new NullArgumentFault();
        }
        if (innerHeight < 0)
        {
            throw new NullArgumentFault();
        }
        if ((innerHeight == 0 && innerWidth != 0) || (innerHeight != 0 && innerWidth == 0))
        {
            throw new NullArgumentFault();
        }
        // changed is reset only after validation, so a call that throws leaves the caller's value
        // as it was.
        changed = false;
        dst = pixels;
        if (innerWidth == 0)
        {
            count = width * height;
            for (int i = 0; i < count; i++)
            {
                *dst = color;
                dst++;
            }
            changed = true;
            return;
        }
        // Clamping lets an inner rectangle larger than the buffer behave like one that fits
        // exactly on that axis.
        clampedWidth = innerWidth > width ? width : innerWidth;
        clampedHeight = innerHeight > height ? height : innerHeight;
        if (width == clampedWidth && height == clampedHeight)
        {
            return;
        }
        // When one axis is fully covered by the inner area, only bands on the other axis need
        // painting.
        if (width == clampedWidth || height == clampedHeight)
        {
            if (width == clampedWidth)
            {
                // Shift binds looser than subtraction, so this is (height - clampedHeight) / 2
                // rounded down. For height 10 and an inner height of 5, 2 rows are painted above
                // and 3 below.
                top = height - clampedHeight >> 1;
                bottom = height - clampedHeight - top;
                if (top > 0)
                {
                    fillCount = width * top;
                    for (int i = 0; i < fillCount; i++)
                    {
                        *dst = color;
                        dst++;
                    }
                }
                // Full-width inner rows are contiguous, so the whole inner block is skipped in one
                // step before the bottom band.
                dst += width * clampedHeight;
                fillCount = width * bottom;
                for (int i = 0; i < fillCount; i++)
                {
                    *dst = color;
                    dst++;
                }
                changed = true;
                return;
            }
            // Heights match, so each row gets a left and a right strip around the inner width; for
            // width 9 and an inner width of 4, left is 2 and right is 3.
            fillCount = width - clampedWidth;
            left = fillCount >> 1;
            right = fillCount - left;
            // left is zero only when exactly one column is spare, so each row then has a single
            // right-side pixel after the inner span.
            if (left == 0)
            {
                for (int row = 0; row < height; row++)
                {
                    dst += clampedWidth;
                    for (int i = 0; i < right; i++)
                    {
                        *dst = color;
                        dst++;
                    }
                }
                changed = true;
                return;
            }
            for (int row = 0; row < height; row++)
            {
                for (int i = 0; i < left; i++)
                {
                    *dst = color;
                    dst++;
                }
                dst += clampedWidth;
                for (int i = 0; i < right; i++)
                {
                    *dst = color;
                    dst++;
                }
            }
            changed = true;
            return;
        }
        // General case: a top band, then left and right strips on each of the clampedHeight inner
        // rows, then a bottom band, all using the same floor-half split as above.
        top = height - clampedHeight >> 1;
        bottom = height - clampedHeight - top;
        if (top > 0)
        {
            fillCount = width * top;
            for (int i = 0; i < fillCount; i++)
            {
                *dst = color;
                dst++;
            }
        }
        fillCount = width - clampedWidth;
        left = fillCount >> 1;
        right = fillCount - left;
        // Same one-spare-column shortcut as in the equal-height branch.
        if (left == 0)
        {
            for (int row = 0; row < clampedHeight; row++)
            {
                dst += clampedWidth;
                for (int i = 0; i < right; i++)
                {
                    *dst = color;
                    dst++;
                }
            }
        }
        else
        {
            for (int row = 0; row < clampedHeight; row++)
            {
                for (int i = 0; i < left; i++)
                {
                    *dst = color;
                    dst++;
                }
                dst += clampedWidth;
                for (int i = 0; i < right; i++)
                {
                    *dst = color;
                    dst++;
                }
            }
        }
        // dst now sits on the first pixel after the last inner row, which is where the bottom band
        // starts.
        fillCount = width * bottom;
        for (int i = 0; i < fillCount; i++)
        {
            *dst = color;
            dst++;
        }
        changed = true;
    }

    /// <summary>
    /// Paints color over a rectWidth by rectHeight rectangle centred in the width by height buffer,
    /// clipping it to the buffer first. A zero by zero rectangle writes nothing; otherwise both
    /// dimensions must be positive, as in the other fill methods. fillAll paints the entire buffer
    /// regardless of the rectangle.
    /// </summary>
    internal static unsafe void FillRect(int width, int height, uint* pixels, int rectWidth, int rectHeight, bool fillAll, uint color)
    {
        int count = 0;
        uint* dst = null;
        int fillCount = 0;
        int left = 0;
        int right = 0;
        int clampedWidth = 0;
        int clampedHeight = 0;
        if (pixels == null)
        {
            throw new NullArgumentFault();
        }
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (rectWidth < 0)
        {
            throw new NullArgumentFault();
        }
        if (rectHeight < 0)
        {
            throw new NullArgumentFault();
        }
        if ((rectHeight == 0 && rectWidth != 0) || (rectHeight != 0 && rectWidth == 0))
        {
            throw new NullArgumentFault();
        }
        if (rectWidth == 0)
        {
            return;
        }
        dst = pixels;
        // Clamping reduces an oversized rectangle to the full extent on that axis, so later
        // branches only see spans that fit.
        clampedWidth = rectWidth > width ? width : rectWidth;
        clampedHeight = rectHeight > height ? height : rectHeight;
        if (fillAll || (width == clampedWidth && height == clampedHeight))
        {
            count = width * height;
            for (int i = 0; i < count; i++)
            {
                *dst = color;
                dst++;
            }
            return;
        }
        if (width == clampedWidth || height == clampedHeight)
        {
            // Full-width rectangles cover contiguous rows. The start skips the floor half of the
            // spare rows, so with a height of 10 and 4 rows to paint, painting starts at row 3.
            if (width == clampedWidth)
            {
                dst += width * (height - clampedHeight >> 1);
                fillCount = clampedWidth * clampedHeight;
                for (int i = 0; i < fillCount; i++)
                {
                    *dst = color;
                    dst++;
                }
                return;
            }
            // Full-height rectangle: the span is centred, with left getting the floor half of the
            // spare columns. Each row step skips the right remainder and the next row's left
            // margin.
            fillCount = width - clampedWidth;
            left = fillCount >> 1;
            right = fillCount - left;
            dst += left;
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < clampedWidth; col++)
                {
                    *dst = color;
                    dst++;
                }
                dst += right + left;
            }
            return;
        }
        // General case, centred on both axes. For a 10 by 10 buffer and a 4 by 3 rectangle,
        // drawing starts at column 3, row 3 (index 33), and each row step skips 6 pixels.
        fillCount = width - clampedWidth;
        left = fillCount >> 1;
        right = fillCount - left;
        dst += left + width * (height - clampedHeight >> 1);
        for (int row = 0; row < clampedHeight; row++)
        {
            for (int col = 0; col < clampedWidth; col++)
            {
                *dst = color;
                dst++;
            }
            dst += right + left;
        }
    }

    /// <summary>
    /// Paints color over a rectangle placed at (x, y), which may extend past any edge of the
    /// buffer. Only the part inside width by height is written, and changed tells whether any pixel
    /// was. The size rules and the fillAll option match FillRect. A rectangle wholly outside the
    /// buffer returns with changed false.
    /// </summary>
    internal static unsafe void FillClippedRect(int width, int height, uint* pixels, int x, int y, int rectWidth, int rectHeight, bool fillAll, uint color, ref bool changed)
    {
        int count = 0;
        uint* dst = null;
        int fillCount = 0;
        int left = 0;
        int right = 0;
        int visibleWidth = 0;
        int visibleHeight = 0;
        int visibleX = 0;
        int visibleY = 0;
        if (pixels == null)
        {
            throw new NullArgumentFault();
        }
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (rectWidth < 0)
        {
            throw new NullArgumentFault();
        }
        if (rectHeight < 0)
        {
            throw new NullArgumentFault();
        }
        if ((rectHeight == 0 && rectWidth != 0) || (rectHeight != 0 && rectWidth == 0))
        {
            throw new NullArgumentFault();
        }
        changed = false;
        if (rectWidth == 0)
        {
            return;
        }
        // A start at or past the right or bottom edge cannot overlap the buffer.
        if (x >= width || y >= height)
        {
            return;
        }
        // A negative x clips the left side: the visible part starts at column 0 and ends at x +
        // rectWidth, capped at width. For width 10, x of -3 and rectWidth 5 give visibleWidth 2; a
        // rectWidth of 3 would leave nothing and return.
        if (x < 0)
        {
            if (x + rectWidth <= 0)
            {
                return;
            }
            visibleX = 0;
            visibleWidth = x + rectWidth > width ? width : x + rectWidth;
        }
        else if (x + rectWidth >= width)
        {
            // Reaching the right edge trims the width to what remains; x of 7 with width 10 gives
            // visibleWidth 3.
            visibleX = x;
            visibleWidth = width - x;
        }
        else
        {
            visibleX = x;
            visibleWidth = rectWidth;
        }
        // Vertical clipping mirrors the horizontal rules, giving visibleY and visibleHeight.
        if (y < 0)
        {
            if (y + rectHeight <= 0)
            {
                return;
            }
            visibleY = 0;
            visibleHeight = y + rectHeight > height ? height : y + rectHeight;
        }
        else if (y + rectHeight >= height)
        {
            visibleY = y;
            visibleHeight = height - y;
        }
        else
        {
            visibleY = y;
            visibleHeight = rectHeight;
        }
        dst = pixels;
        // A visible area that spans the whole buffer is painted as one run, the same as fillAll.
        if (fillAll || (width == visibleWidth && height == visibleHeight))
        {
            count = width * height;
            for (int i = 0; i < count; i++)
            {
                *dst = color;
                dst++;
            }
            changed = true;
            return;
        }
        if (width == visibleWidth || height == visibleHeight)
        {
            // Full visible width is possible only when visibleX is 0, so the visible rows are
            // contiguous from row visibleY.
            if (width == visibleWidth)
            {
                dst += width * visibleY;
                fillCount = visibleWidth * visibleHeight;
                for (int i = 0; i < fillCount; i++)
                {
                    *dst = color;
                    dst++;
                }
                changed = true;
                return;
            }
            // Full visible height means visibleY is 0, so every buffer row gets a span starting at
            // visibleX. right counts the columns after the span, and each row step skips right
            // plus the next row's left columns.
            fillCount = width - visibleWidth;
            left = visibleX;
            right = fillCount - left;
            dst += left;
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < visibleWidth; col++)
                {
                    *dst = color;
                    dst++;
                }
                changed = true;
                dst += right + left;
            }
            return;
        }
        // General case: the span starts at row visibleY, column visibleX, and the same row step
        // keeps dst aligned with visibleX on each following row.
        fillCount = width - visibleWidth;
        left = visibleX;
        right = fillCount - left;
        dst += left + width * visibleY;
        for (int row = 0; row < visibleHeight; row++)
        {
            for (int col = 0; col < visibleWidth; col++)
            {
                *dst = color;
                dst++;
            }
            dst += right + left;
        }
        changed = true;
    }

    /// <summary>
    /// Draws a rectangular outline of the given thickness at (x, y) by painting strips with
    /// FillClippedRect, so each strip is clipped against the buffer on its own. changed is set if
    /// any strip wrote pixels. A thickness of zero draws nothing. A negative thickness, or one
    /// larger than either side of the rectangle, throws NullArgumentFault.
    /// </summary>
    internal static unsafe void FillOutline(int width, int height, uint* pixels, int x, int y, int rectWidth, int rectHeight, uint color, int thickness, ref bool changed)
    {
        bool drawn = false;
        if (thickness < 0)
        {
            throw new NullArgumentFault();
        }
        if (rectWidth < thickness || rectHeight < thickness)
        {
            throw new NullArgumentFault();
        }
        changed = false;
        if (thickness == 0)
        {
            return;
        }
        // thickness << 1 is twice the thickness. When either side is no longer than that, the
        // edges would meet or overlap, so the whole rectangle is painted solid. With thickness 2,
        // a 10 by 4 rectangle is filled, while a 10 by 5 one gets an outline with a one-row hole.
        if (rectWidth <= thickness << 1 || rectHeight <= thickness << 1)
        {
            FillClippedRect(width, height, pixels, x, y, rectWidth, rectHeight, false, color, ref drawn);
            // FillClippedRect resets drawn on each call, so changed is raised when the call wrote
            // something and otherwise keeps its earlier value.
            changed = drawn ? true : changed;
            return;
        }
        // The top and bottom strips span the full width and the left and right strips the full
        // height, so the four corners are painted twice with the same color.
        FillClippedRect(width, height, pixels, x, y, rectWidth, thickness, false, color, ref drawn);
        changed = drawn ? true : changed;
        FillClippedRect(width, height, pixels, x, y, thickness, rectHeight, false, color, ref drawn);
        changed = drawn ? true : changed;
        // The right strip starts thickness columns before the rectangle's right edge; for x 0,
        // rectWidth 10 and thickness 2, it covers columns 8 and 9.
        FillClippedRect(width, height, pixels, x + rectWidth - thickness, y, thickness, rectHeight, false, color, ref drawn);
        changed = drawn ? true : changed;
        FillClippedRect(width, height, pixels, x, y + rectHeight - thickness, rectWidth, thickness, false, color, ref drawn);
        changed = drawn ? true : changed;
    }

    /// <summary>
    /// Uses the same overlap rule as FillOutline, but each strip is handed to FillClippedArea, which
    /// takes no colour. The left and right edges span only the rows between the top and bottom
    /// edges, so no corner is handed over twice.
    /// </summary>
    internal static unsafe void FillBorderRegion(int width, int height, uint* pixels, int x, int y, int rectWidth, int rectHeight, int thickness, ref bool changed)
    {
        bool drawn = false;
        if (thickness < 0)
        {
            throw new NullArgumentFault();
        }
        // Unlike FillOutline, only positive sizes are required here, and thickness is not compared
        // with them. A thickness larger than a side falls into the solid branch below.
        if (rectWidth <= 0)
        {
            throw new NullArgumentFault();
        }
        if (rectHeight <= 0)
        {
            throw new NullArgumentFault();
        }
        changed = false;
        if (thickness == 0)
        {
            return;
        }
        if (rectWidth <= thickness << 1 || rectHeight <= thickness << 1)
        {
            FillClippedArea(width, height, pixels, x, y, rectWidth, rectHeight, false, ref drawn);
            // Across these calls, changed only ever moves from false to true.
            changed = drawn ? true : changed;
            return;
        }
        FillClippedArea(width, height, pixels, x, y, rectWidth, thickness, false, ref drawn);
        changed = drawn ? true : changed;
        // The side strips start thickness rows below y and are rectHeight - 2 * thickness tall.
        // For y 0, rectHeight 10 and thickness 2, they cover rows 2 through 7.
        FillClippedArea(width, height, pixels, x, y + thickness, thickness, rectHeight - (thickness << 1), false, ref drawn);
        changed = drawn ? true : changed;
        FillClippedArea(width, height, pixels, x + rectWidth - thickness, y + thickness, thickness, rectHeight - (thickness << 1), false, ref drawn);
        changed = drawn ? true : changed;
        // The bottom strip starts at y + rectHeight - thickness, which is rows 8 and 9 in the same
        // example.
        FillClippedArea(width, height, pixels, x, y + rectHeight - thickness, rectWidth, thickness, false, ref drawn);
        changed = drawn ? true : changed;
    }

    /// <summary>
    /// Lays out a source-sized picture in dest with the same centring, cropping and pad rules as
    /// FitImage. Each picture pixel is taken from image or from background according to its source
    /// column: columns left of sourceWidth / 2 come from image and the rest from background. image
    /// and background are read at the same offsets, so both are treated as sourceWidth by
    /// sourceHeight buffers. Null pointers or sizes below 1 throw NullArgumentFault.
    /// </summary>
    internal static unsafe void MergeMaskedPixels(int destWidth, int destHeight, uint* dest, uint* background, bool pad, uint backColor, int sourceWidth, int sourceHeight, uint* image)
    {
        int destCount = 0;
        int sourceCount = 0;
        uint* img = null;
        uint* bg = null;
        uint* dst = null;
        int diff = 0;
        int before = 0;
        int after = 0;
        int top = 0;
        int bottom = 0;
        int mask = 0;
        int half = 0;
        int column = 0;
        uint pixel = 0u;
        if (dest == null)
        {
            throw new NullArgumentFault();
        }
        if (background == null)
        {
            throw new NullArgumentFault();
        }
        if (image == null)
        {
            throw new NullArgumentFault();
        }
        if (destWidth < 1)
        {
            throw new NullArgumentFault();
        }
        if (destHeight < 1)
        {
            throw new NullArgumentFault();
        }
        if (sourceWidth < 1)
        {
            throw new NullArgumentFault();
        }
        if (sourceHeight < 1)
        {
            throw new NullArgumentFault();
        }
        destCount = destWidth * destHeight;
        sourceCount = sourceWidth * sourceHeight;
        img = image;
        bg = background;
        dst = dest;
        if (destWidth >= sourceWidth && destHeight >= sourceHeight)
        {
            if (destWidth == sourceWidth && destHeight == sourceHeight)
            {
                // half is the split column; for sourceWidth 7 it is 3, so columns 0 to 2 come from
                // image and columns 3 to 6 from background.
                half = sourceWidth >> 1;
                column = 0;
                for (int i = 0; i < destCount; i++)
                {
                    // Shifting the 32-bit difference right by 31 gives -1 (all bits set) when
                    // column < half and 0 otherwise. The mask thus selects image for the left part
                    // and background for the rest without a branch.
                    mask = column - half >> 31;
                    pixel = (uint)~mask & *bg | (uint)mask & *img;
                    column++;
                    *dst = pixel;
                    // The same trick wraps column back to 0 once it reaches sourceWidth. The mask
                    // is all ones while column is below sourceWidth and zero when it equals it, so
                    // a flat loop over many rows keeps tracking the source column.
                    mask = column - sourceWidth >> 31;
                    column = mask & column;
                    img++;
                    bg++;
                    dst++;
                }
                return;
            }
            if (destWidth == sourceWidth || destHeight == sourceHeight)
            {
                if (destWidth == sourceWidth)
                {
                    if (pad)
                    {
                        diff = destHeight - sourceHeight;
                        before = diff >> 1;
                        after = diff - before;
                        after *= destWidth;
                        before *= destWidth;
                        half = sourceWidth >> 1;
                        column = 0;
                        for (int i = 0; i < before; i++)
                        {
                            *dst = backColor;
                            dst++;
                        }
                        // Equal widths let the picture be written as one run, with column wrapped
                        // by the mask as in the equal-size case.
                        for (int i = 0; i < sourceCount; i++)
                        {
                            mask = column - half >> 31;
                            pixel = (uint)~mask & *bg | (uint)mask & *img;
                            column++;
                            *dst = pixel;
                            mask = column - sourceWidth >> 31;
                            column = mask & column;
                            img++;
                            bg++;
                            dst++;
                        }
                        for (int i = 0; i < after; i++)
                        {
                            *dst = backColor;
                            dst++;
                        }
                        return;
                    }
                    dst += destWidth * ((destHeight - sourceHeight) >> 1);
                    half = sourceWidth >> 1;
                    column = 0;
                    for (int i = 0; i < sourceCount; i++)
                    {
                        mask = column - half >> 31;
                        pixel = (uint)~mask & *bg | (uint)mask & *img;
                        column++;
                        *dst = pixel;
                        mask = column - sourceWidth >> 31;
                        column = mask & column;
                        img++;
                        bg++;
                        dst++;
                    }
                    return;
                }
                if (pad)
                {
                    diff = destWidth - sourceWidth;
                    before = diff >> 1;
                    after = diff - before;
                    half = sourceWidth >> 1;
                    // Rows are walked one by one here, so column is simply reset at the start of
                    // each row instead of wrapped.
                    for (int row = 0; row < destHeight; row++)
                    {
                        for (int i = 0; i < before; i++)
                        {
                            *dst = backColor;
                            dst++;
                        }
                        column = 0;
                        for (int col = 0; col < sourceWidth; col++)
                        {
                            mask = column - half >> 31;
                            pixel = (uint)~mask & *bg | (uint)mask & *img;
                            column++;
                            *dst = pixel;
                            img++;
                            bg++;
                            dst++;
                        }
                        for (int i = 0; i < after; i++)
                        {
                            *dst = backColor;
                            dst++;
                        }
                    }
                    return;
                }
                diff = destWidth - sourceWidth;
                before = diff >> 1;
                after = diff - before;
                dst += before;
                half = sourceWidth >> 1;
                for (int row = 0; row < destHeight; row++)
                {
                    column = 0;
                    for (int col = 0; col < sourceWidth; col++)
                    {
                        mask = column - half >> 31;
                        pixel = (uint)~mask & *bg | (uint)mask & *img;
                        column++;
                        *dst = pixel;
                        img++;
                        bg++;
                        dst++;
                    }
                    dst += after + before;
                }
                return;
            }
            if (pad)
            {
                diff = destWidth - sourceWidth;
                before = diff >> 1;
                after = diff - before;
                diff = destHeight - sourceHeight;
                top = diff >> 1;
                bottom = diff - top;
                bottom *= destWidth;
                top *= destWidth;
                half = sourceWidth >> 1;
                for (int i = 0; i < top; i++)
                {
                    *dst = backColor;
                    dst++;
                }
                for (int row = 0; row < sourceHeight; row++)
                {
                    for (int i = 0; i < before; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                    column = 0;
                    for (int col = 0; col < sourceWidth; col++)
                    {
                        mask = column - half >> 31;
                        pixel = (uint)~mask & *bg | (uint)mask & *img;
                        column++;
                        *dst = pixel;
                        img++;
                        bg++;
                        dst++;
                    }
                    for (int i = 0; i < after; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                }
                for (int i = 0; i < bottom; i++)
                {
                    *dst = backColor;
                    dst++;
                }
                return;
            }
            diff = destWidth - sourceWidth;
            before = diff >> 1;
            after = diff - before;
            dst += before + ((destHeight - sourceHeight) >> 1) * destWidth;
            half = sourceWidth >> 1;
            for (int row = 0; row < sourceHeight; row++)
            {
                column = 0;
                for (int col = 0; col < sourceWidth; col++)
                {
                    mask = column - half >> 31;
                    pixel = (uint)~mask & *bg | (uint)mask & *img;
                    column++;
                    *dst = pixel;
                    img++;
                    bg++;
                    dst++;
                }
                dst += after + before;
            }
            return;
        }
        if (destWidth < sourceWidth && destHeight < sourceHeight)
        {
            diff = sourceWidth - destWidth;
            before = diff >> 1;
            after = diff - before;
            // Both input pointers move to the same crop origin, keeping image and background
            // aligned pixel for pixel.
            img += before + ((sourceHeight - destHeight) >> 1) * sourceWidth;
            bg += before + ((sourceHeight - destHeight) >> 1) * sourceWidth;
            half = sourceWidth >> 1;
            for (int row = 0; row < destHeight; row++)
            {
                // Cropped columns are skipped on the left, so column starts at before to stay in
                // source coordinates. The split therefore falls at the source's midpoint, not the
                // dest's. For sourceWidth 10 and destWidth 6, before is 2 and half is 5, so dest
                // columns 0 to 2 come from image and 3 to 5 from background.
                column = before;
                for (int col = 0; col < destWidth; col++)
                {
                    mask = column - half >> 31;
                    pixel = (uint)~mask & *bg | (uint)mask & *img;
                    column++;
                    *dst = pixel;
                    img++;
                    bg++;
                    dst++;
                }
                img += after + before;
                bg += after + before;
            }
            return;
        }
        if (destWidth < sourceWidth)
        {
            if (destHeight > sourceHeight)
            {
                if (pad)
                {
                    diff = sourceWidth - destWidth;
                    before = diff >> 1;
                    after = diff - before;
                    diff = destHeight - sourceHeight;
                    top = diff >> 1;
                    bottom = diff - top;
                    bottom *= destWidth;
                    top *= destWidth;
                    img += before;
                    bg += before;
                    half = sourceWidth >> 1;
                    for (int i = 0; i < top; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                    for (int row = 0; row < sourceHeight; row++)
                    {
                        // As in the both-smaller branch, column starts at before so the split
                        // stays at the source's midpoint.
                        column = before;
                        for (int col = 0; col < destWidth; col++)
                        {
                            mask = column - half >> 31;
                            pixel = (uint)~mask & *bg | (uint)mask & *img;
                            column++;
                            *dst = pixel;
                            img++;
                            bg++;
                            dst++;
                        }
                        img += after + before;
                        bg += after + before;
                    }
                    for (int i = 0; i < bottom; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                    return;
                }
                diff = sourceWidth - destWidth;
                before = diff >> 1;
                after = diff - before;
                dst += ((destHeight - sourceHeight) >> 1) * destWidth;
                img += before;
                bg += before;
                half = sourceWidth >> 1;
                for (int row = 0; row < sourceHeight; row++)
                {
                    column = before;
                    for (int col = 0; col < destWidth; col++)
                    {
                        mask = column - half >> 31;
                        pixel = (uint)~mask & *bg | (uint)mask & *img;
                        column++;
                        *dst = pixel;
                        img++;
                        bg++;
                        dst++;
                    }
                    img += after + before;
                    bg += after + before;
                }
                return;
            }
            diff = sourceWidth - destWidth;
            before = diff >> 1;
            after = diff - before;
            img += before;
            bg += before;
            half = sourceWidth >> 1;
            for (int row = 0; row < destHeight; row++)
            {
                column = before;
                for (int col = 0; col < destWidth; col++)
                {
                    mask = column - half >> 31;
                    pixel = (uint)~mask & *bg | (uint)mask & *img;
                    column++;
                    *dst = pixel;
                    img++;
                    bg++;
                    dst++;
                }
                img += after + before;
                bg += after + before;
            }
            return;
        }
        if (destWidth > sourceWidth)
        {
            if (pad)
            {
                diff = destWidth - sourceWidth;
                before = diff >> 1;
                after = diff - before;
                img += ((sourceHeight - destHeight) >> 1) * sourceWidth;
                bg += ((sourceHeight - destHeight) >> 1) * sourceWidth;
                half = sourceWidth >> 1;
                for (int row = 0; row < destHeight; row++)
                {
                    for (int i = 0; i < before; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                    column = 0;
                    for (int col = 0; col < sourceWidth; col++)
                    {
                        mask = column - half >> 31;
                        pixel = (uint)~mask & *bg | (uint)mask & *img;
                        column++;
                        *dst = pixel;
                        img++;
                        bg++;
                        dst++;
                    }
                    for (int i = 0; i < after; i++)
                    {
                        *dst = backColor;
                        dst++;
                    }
                }
                return;
            }
            diff = destWidth - sourceWidth;
            before = diff >> 1;
            after = diff - before;
            dst += before;
            img += ((sourceHeight - destHeight) >> 1) * sourceWidth;
            bg += ((sourceHeight - destHeight) >> 1) * sourceWidth;
            half = sourceWidth >> 1;
            for (int row = 0; row < destHeight; row++)
            {
                column = 0;
                for (int col = 0; col < sourceWidth; col++)
                {
                    mask = column - half >> 31;
                    pixel = (uint)~mask & *bg | (uint)mask & *img;
                    column++;
                    *dst = pixel;
                    img++;
                    bg++;
                    dst++;
                }
                dst += after + before;
            }
            return;
        }
        // column is still 0 from its declaration, because every earlier branch has returned, so
        // the wrap starts at the left edge of the first kept row.
        img += ((sourceHeight - destHeight) >> 1) * sourceWidth;
        bg += ((sourceHeight - destHeight) >> 1) * sourceWidth;
        half = sourceWidth >> 1;
        for (int i = 0; i < destCount; i++)
        {
            mask = column - half >> 31;
            pixel = (uint)~mask & *bg | (uint)mask & *img;
            column++;
            *dst = pixel;
            mask = column - sourceWidth >> 31;
            column = mask & column;
            img++;
            bg++;
            dst++;
        }
    }

    /// <summary>
    /// Applies the same box checks and padding choice as ScaleImage, but merges image and
    /// background through MergeMaskedPixels. A null background, not a null image, selects the
    /// FillRect path, and image is not used in that case.
    /// </summary>
    internal static unsafe void ScaleMaskedImage(int destWidth, int destHeight, uint* dest, uint* background, uint backColor, int sourceWidth, int sourceHeight, int boxWidth, int boxHeight, uint* image)
    {
        if (boxWidth < 0)
        {
            throw new NullArgumentFault();
        }
        if (boxHeight < 0)
        {
            throw new NullArgumentFault();
        }
        if ((boxHeight == 0 && boxWidth != 0) || (boxHeight != 0 && boxWidth == 0))
        {
            throw new NullArgumentFault();
        }
        if (boxWidth > destWidth)
        {
            throw new NullArgumentFault();
        }
        if (boxHeight > destHeight)
        {
            throw new NullArgumentFault();
        }
        if (background != null)
        {
            // Margins get backColor only when the source is smaller than the box on either axis;
            // otherwise they keep their old contents.
            if (sourceWidth < boxWidth || sourceHeight < boxHeight)
            {
                MergeMaskedPixels(destWidth, destHeight, dest, background, true, backColor, sourceWidth, sourceHeight, image);
            }
            else
            {
                MergeMaskedPixels(destWidth, destHeight, dest, background, false, backColor, sourceWidth, sourceHeight, image);
            }
        }
        else
        {
            // With no background, a box of backColor is painted centred in dest; a zero box writes
            // nothing.
            FillRect(destWidth, destHeight, dest, boxWidth, boxHeight, false, backColor);
        }
    }
}
