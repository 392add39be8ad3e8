/// <summary>
/// Reorders the pixels of a row-major width-by-height buffer of uint values, either in place or
/// while copying into a second buffer. DispatchInPlace chooses among a checks-only identity, a
/// horizontal mirror, a 180-degree rotation and a vertical flip. DispatchCopy chooses among a plain
/// copy, a mirrored copy, a reversed copy and an upside-down copy. CopyInverted, CopyTransposed and
/// CopyTransposedReversed are separate entry points, and the last two write a destination that is
/// height wide and width tall. The routines that touch memory walk raw pointer cursors, share no
/// state, and throw NullArgumentFault on a null pointer or a width or height below 1.
/// </summary>
internal sealed unsafe class MatrixTransforms
{
    #region Operations

    //If mode is 0, the data is left unchanged.
    //If mode is 1, every row is mirrored end to end.
    //If mode is 2, the data is rotated 180 degrees.
    //If mode is 3, the rows are swapped top to bottom.
    internal static void DispatchInPlace(int width, int height, uint* data, uint mode)
    {
        uint selected = mode;
        switch (selected)
        {
            case 0:
                // Mode 0 writes nothing, but it still runs the argument checks, so bad input fails
                // here just as it does in the other modes.
                ValidateInPlace(width, height, data);
                return;
            case 1:
                ReverseRowsInPlace(width, height, data);
                return;
            case 2:
                FlipInPlace(width, height, data);
                return;
            case 3:
                SwapRowHalvesInPlace(width, height, data);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    //Identity: the image is unaltered. 
    static void ValidateInPlace(int width, int height, uint* data)
    {
        if (data == null)
        {
            throw new NullArgumentFault();
        }
        // Both size checks throw NullArgumentFault, so a width or height of 0 is rejected as well
        // as negative values.
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
    }

    //Horizontal mirroring: Every row is reversed end to end, 
    //so that the left-most pixel becomes the right-most pixel, etc.
    internal static void ReverseRowsInPlace(int width, int height, uint* data)
    {
        uint swap = 0U;
        uint* front = null;
        uint* back = null;
        int half = 0;
        if (data == null)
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
        // half is the number of swaps per row. With an odd width the middle pixel stays where it
        // is, and width 1 gives half 0, so the buffer is left untouched.
        half = width >> 1;
        if (half > 0)
        {
            front = data;
            back = front + (width - 1);
            for (int k = 0; k < height; k++)
            {
                for (int i = 0; i < half; i++)
                {
                    swap = *front;
                    *front = *back;
                    *back = swap;
                    front++;
                    back--;
                }
                // After half swaps, front sits half pixels into its row, so adding width - half
                // lands on the start of the next row. For width 5, half is 2 and front moves from
                // index 2 to 5. back is then recomputed from front rather than stepped.
                front += width - half;
                back = front + (width - 1);
            }
        }
    }

    //Rotation by 180 degrees.
    internal static void FlipInPlace(int width, int height, uint* data)
    {
        FlipInPlaceCore(width, height, data);
    }

    //Vertical flipping: the rows are swapped, so that the top row becomes the bottom row, etc.
    internal static void SwapRowHalvesInPlace(int width, int height, uint* data)
    {
        uint swap = 0U;
        uint* front = null;
        uint* back = null;
        int halfRows = 0;
        int doubleWidth = 0;
        int total = 0;
        if (data == null)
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
        // Only halfRows row pairs are swapped: with an odd height the middle row keeps its place,
        // and a height of 1 changes nothing.
        halfRows = height >> 1;
        doubleWidth = width << 1;
        if (halfRows > 0)
        {
            total = width * height;
            front = data;
            back = front + (total - width);
            for (int i = 0; i < halfRows; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    swap = *front;
                    *front = *back;
                    *back = swap;
                    front++;
                    back++;
                }
                // The inner loop leaves back at the start of the row after the one it just
                // swapped, so subtracting two widths moves it to the start of the row above. front
                // needs no adjustment, because it already sits at its next row.
                back -= doubleWidth;
            }
        }
    }

    //The whole buffer is reversed end to end, 
    //so that the first pixel becomes the last pixel, etc.
    internal static void FlipInPlaceCore(int width, int height, uint* data)
    {
        uint swap = 0U;
        uint* front = null;
        uint* back = null;
        int halfRows = 0;
        int halfWidth = 0;
        bool oddHeight = false;
        int total = 0;
        if (data == null)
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
        // Reverses the buffer as one flat sequence. First, halfRows full rows are swapped against
        // the tail; then, for an odd height, halfWidth pairs are swapped inside the middle row. A
        // 3 by 3 buffer swaps indices 0-8, 1-7, 2-6 and then 3-5, leaving index 4 in place.
        halfRows = height >> 1;
        halfWidth = width >> 1;
        oddHeight = (height & 1) == 1;
        // Skips all work only when both counts are 0, which is the case for a 1 by 1 buffer.
        if (halfRows > 0 || (oddHeight && halfWidth > 0))
        {
            total = width * height;
            front = data;
            back = front + (total - 1);
            if (halfRows > 0)
            {
                for (int k = 0; k < halfRows; k++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        swap = *front;
                        *front = *back;
                        *back = swap;
                        front++;
                        back--;
                    }
                }
            }
            // After the full-row swaps, front is at the start of the middle row and back is at its
            // end, so the halfWidth swaps mirror that row.
            if (oddHeight && halfWidth > 0)
            {
                for (int i = 0; i < halfWidth; i++)
                {
                    swap = *front;
                    *front = *back;
                    *back = swap;
                    front++;
                    back--;
                }
            }
        }
    }
    #endregion

    #region Copy   

    /// <summary>
    /// Modes 0 through 3 each write width * height elements to destination, read from source. Any
    /// other mode throws InvalidStateFault, and the rotating copies have no mode here.
    /// </summary>
    internal static void DispatchCopy(int width, int height, uint* destination, uint* source, uint mode)
    {
        uint selected = mode;
        switch (selected)
        {
            case 0:
                CopyDirect(width, height, destination, source);
                return;
            case 1:
                CopyMirroredColumns(width, height, destination, source);
                return;
            case 2:
                CopyReversed(width, height, destination, source);
                return;
            case 3:
                CopyRotatedRows(width, height, destination, source);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    static void CopyDirect(int width, int height, uint* destination, uint* source)
    {
        uint* origin = null;
        uint* target = null;
        int total = 0;
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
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
        total = width * height;
        origin = source;
        target = destination;
        for (int i = 0; i < total; i++)
        {
            *target = *origin;
            origin++;
            target++;
        }
    }

    //Copy from right to left.
    internal static void CopyMirroredColumns(int width, int height, uint* destination, uint* source)
    {
        uint* target = null;
        uint* origin = null;
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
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
        target = destination;
        origin = source + (width - 1);
        for (int k = 0; k < height; k++)
        {
            for (int i = 0; i < width; i++)
            {
                *target = *origin;
                target++;
                origin--;
            }
            // After each row, origin sits one before that row's start, so adding two widths puts
            // it on the last pixel of the next row. For width 4, origin runs from 3 down to -1 and
            // then jumps to 7.
            origin += width << 1;
        }
    }

    //Copy in reverse order.
    internal static void CopyReversed(int width, int height, uint* destination, uint* source)
    {
        uint* target = null;
        uint* origin = null;
        int total = 0;
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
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
        total = width * height;
        target = destination;
        origin = source + (total - 1);
        for (int i = 0; i < total; i++)
        {
            *target = *origin;
            target++;
            origin--;
        }
    }

    //Copy upside down.
    internal static void CopyRotatedRows(int width, int height, uint* destination, uint* source)
    {
        uint* target = null;
        uint* origin = null;
        int total = 0;
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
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
        total = width * height;
        target = destination;
        origin = source + (total - width);
        for (int k = 0; k < height; k++)
        {
            for (int i = 0; i < width; i++)
            {
                *target = *origin;
                target++;
                origin++;
            }
            origin -= width << 1;
        }
    }

    //Copy rotated 180.
    internal static void CopyInverted(int width, int height, uint* destination, uint* source)
    {
        // In a row-major buffer, a full reversal is the same as a 180-degree rotation, so this
        // forwards to CopyReversed.
        CopyReversed(width, height, destination, source);
    }

    //Copy rotated 90.
    internal static void CopyTransposed(int width, int height, uint* destination, uint* source)
    {
        uint* origin = null;
        uint* target = null;
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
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
        origin = source;
        // Source row k is written down destination column height - 1 - k, with target advancing by
        // height per pixel. With width 3 and height 2, source rows (a,b,c) and (d,e,f) land at
        // indices 1, 3, 5 and 0, 2, 4, which gives destination rows (d,a), (e,b) and (f,c).
        target = destination + (height - 1);
        for (int k = 0; k < height; k++)
        {
            for (int i = 0; i < width; i++)
            {
                *target = *origin;
                origin++;
                target += height;
            }
            // Moves target to the top of the next column to the left; origin already points at the
            // next source row.
            target = destination + (height - (k + 1) - 1);
        }
    }

    //Copy rotated 270.
    internal static void CopyTransposedReversed(int width, int height, uint* destination, uint* source)
    {
        uint* origin = null;
        uint* target = null;
        uint* lastRow = null;
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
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
        origin = source;
        // Destination rows are height wide, so lastRow is the start of destination's bottom row.
        // Source row k fills column k from the bottom up.
        lastRow = destination + (width * height - height);
        target = lastRow;
        for (int k = 0; k < height; k++)
        {
            for (int i = 0; i < width; i++)
            {
                *target = *origin;
                origin++;
                target -= height;
            }
            // With width 3 and height 2, lastRow is 4: row 0 lands at 4, 2, 0 and row 1 at 5, 3,
            // 1, so (a,b,c) and (d,e,f) become (c,f), (b,e) and (a,d).
            target = lastRow + (k + 1);
        }
    }
    #endregion
}
