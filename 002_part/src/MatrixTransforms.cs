/// <summary>
/// Rearranges a row-major grid of 32-bit values, stored as height rows of width elements, either in
/// place or into a separate destination buffer. TransformInPlace and Transform pick a rearrangement
/// by code: 0 leaves the order unchanged, 1 reverses each row, 2 reverses the whole sequence (a
/// half turn) and 3 reverses the row order. Any other code throws LimitFault. CopyTransposed and
/// CopyTransposedReverse write a grid of width rows of height elements, turning the source a
/// quarter turn clockwise or counterclockwise. The workers throw IndexFault on a null pointer or a
/// width or height below one, and never check buffer length, so each pointer must cover
/// width*height elements.
/// </summary>
internal sealed class MatrixTransforms
{
    /// <summary>
    /// Code 0 moves nothing but still runs the argument checks, so callers get IndexFault for bad
    /// input on every code.
    /// </summary>
    internal static unsafe void TransformInPlace(int width, int height, uint *pixels, uint transform)
    {
        uint mode = transform;
        switch (mode) {
        case 0:
            ValidateInPlace(width, height, pixels);
            return;
        case 1:
            ReverseRowsInPlace(width, height, pixels);
            return;
        case 2:
            TransposeInPlace(width, height, pixels);
            return;
        case 3:
            ReverseColumnsInPlace(width, height, pixels);
            return;
        default:
            throw new LimitFault();
        }
    }

    private static unsafe void ValidateInPlace(int width, int height, uint *pixels)
    {
        if (pixels == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
    }

    /// <summary>
    /// Mirrors each row left to right by swapping its ends inward. For width 5, half is 2, so
    /// columns 0/4 and 1/3 swap and the middle column stays put; width 1 gives half 0 and leaves
    /// the buffer untouched.
    /// </summary>
    internal static unsafe void ReverseRowsInPlace(int width, int height, uint *pixels)
    {
        uint temp = 0U;
        uint *front = null;
        uint *back = null;
        int half = 0;
        if (pixels == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        half = width >> 1;
        if (half > 0) {
            front = pixels;
            back = front + (width - 1);
            for (int row = 0; row < height; row++) {
                for (int column = 0; column < half; column++) {
                    temp = *front;
                    *front = *back;
                    *back = temp;
                    front++;
                    back--;
                }
                // After half swaps, front sits half elements into its row, so adding width - half
                // reaches the next row start (width 5: front goes from 2 to 5). back is then reset
                // to that row's last element.
                front += width - half;
                back = front + (width - 1);
            }
        }
    }

    internal static unsafe void TransposeInPlace(int width, int height, uint *pixels)
    {
        SwapTransposeInPlace(width, height, pixels);
    }

    /// <summary>
    /// Swaps row r with row height-1-r element by element; with an odd height the middle row is
    /// never touched.
    /// </summary>
    internal static unsafe void ReverseColumnsInPlace(int width, int height, uint *pixels)
    {
        uint temp = 0U;
        uint *front = null;
        uint *back = null;
        int half = 0;
        int doubleWidth = 0;
        int count = 0;
        if (pixels == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        half = height >> 1;
        doubleWidth = width << 1;
        if (half > 0) {
            count = width * height;
            front = pixels;
            back = front + (count - width);
            for (int row = 0; row < half; row++) {
                for (int column = 0; column < width; column++) {
                    temp = *front;
                    *front = *back;
                    *back = temp;
                    front++;
                    back++;
                }
                // back has just walked one full row forward, so stepping back two widths lands on
                // the start of the row above. For width 3 and height 4, back goes from 9 to 12 and
                // then to 6.
                back -= doubleWidth;
            }
        }
    }

    /// <summary>
    /// Reverses the whole buffer end to end, which turns the grid a half turn, by swapping from
    /// both ends toward the middle.
    /// </summary>
    internal static unsafe void SwapTransposeInPlace(int width, int height, uint *pixels)
    {
        uint temp = 0U;
        uint *front = null;
        uint *back = null;
        int halfHeight = 0;
        int halfWidth = 0;
        bool oddHeight = false;
        int count = 0;
        if (pixels == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        // The swaps cover halfHeight full rows from each end, then, for an odd height, half of the
        // middle row. The total is width*height / 2 rounded down: a 3x3 grid gives 3 + 1 = 4 swaps
        // and leaves the centre element in place.
        halfHeight = height >> 1;
        halfWidth = width >> 1;
        oddHeight = (height & 1) == 1;
        // Skips all work when there is no pair to swap, as in a 1x1 grid.
        if (halfHeight > 0 || (oddHeight && halfWidth > 0)) {
            count = width * height;
            front = pixels;
            back = front + (count - 1);
            if (halfHeight > 0) {
                for (int row = 0; row < halfHeight; row++) {
                    for (int column = 0; column < width; column++) {
                        temp = *front;
                        *front = *back;
                        *back = temp;
                        front++;
                        back--;
                    }
                }
            }
            // front and back now meet inside the middle row, so only halfWidth pairs remain; an
            // odd width leaves its centre element fixed.
            if (oddHeight && halfWidth > 0) {
                for (int column = 0; column < halfWidth; column++) {
                    temp = *front;
                    *front = *back;
                    *back = temp;
                    front++;
                    back--;
                }
            }
        }
    }

    /// <summary>
    /// Takes the same codes as TransformInPlace but writes the result into destination. Each worker
    /// walks destination forward and steers reader to the matching source element.
    /// </summary>
    internal static unsafe void Transform(int width, int height, uint *destination, uint *source, uint transform)
    {
        uint mode = transform;
        switch (mode) {
        case 0:
            CopyDirect(width, height, destination, source);
            return;
        case 1:
            CopyRowsReversed(width, height, destination, source);
            return;
        case 2:
            CopyReversed(width, height, destination, source);
            return;
        case 3:
            CopyMirrored(width, height, destination, source);
            return;
        default:
            throw new LimitFault();
        }
    }

    private static unsafe void CopyDirect(int width, int height, uint *destination, uint *source)
    {
        uint *reader = null;
        uint *writer = null;
        int count = 0;
        if (destination == null) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        count = width * height;
        reader = source;
        writer = destination;
        for (int index = 0; index < count; index++) {
            *writer = *reader;
            reader++;
            writer++;
        }
    }

    internal static unsafe void CopyRowsReversed(int width, int height, uint *destination, uint *source)
    {
        uint *writer = null;
        uint *reader = null;
        if (destination == null) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        writer = destination;
        // reader starts at the row's last element and walks backward while writer walks forward.
        reader = source + (width - 1);
        for (int row = 0; row < height; row++) {
            for (int column = 0; column < width; column++) {
                *writer = *reader;
                writer++;
                reader--;
            }
            // The walk ends one element before the row start, so adding two widths reaches the
            // next row's last element. For width 4, reader goes from 3 down to -1, then to 7.
            reader += width << 1;
        }
    }

    /// <summary>
    /// Copying counterpart of SwapTransposeInPlace: source is written in fully reversed order.
    /// </summary>
    internal static unsafe void CopyReversed(int width, int height, uint *destination, uint *source)
    {
        uint *writer = null;
        uint *reader = null;
        int count = 0;
        if (destination == null) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        count = width * height;
        writer = destination;
        reader = source + (count - 1);
        for (int index = 0; index < count; index++) {
            *writer = *reader;
            writer++;
            reader--;
        }
    }

    /// <summary>
    /// Copies rows in reverse order, starting from the last source row.
    /// </summary>
    internal static unsafe void CopyMirrored(int width, int height, uint *destination, uint *source)
    {
        uint *writer = null;
        uint *reader = null;
        int count = 0;
        if (destination == null) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        count = width * height;
        writer = destination;
        reader = source + (count - width);
        for (int row = 0; row < height; row++) {
            for (int column = 0; column < width; column++) {
                *writer = *reader;
                writer++;
                reader++;
            }
            // reader has just reached the next row's start, so subtracting two widths moves it to
            // the start of the row above.
            reader -= width << 1;
        }
    }

    /// <summary>
    /// Delegates to CopyReversed, with the same behaviour and checks.
    /// </summary>
    internal static unsafe void CopyReversedSequence(int width, int height, uint *destination, uint *source)
    {
        CopyReversed(width, height, destination, source);
    }

    /// <summary>
    /// Source row r becomes destination column height-1-r of a grid with width rows of height
    /// elements, a quarter turn clockwise. For width 3, height 2 and rows abc, def, the destination
    /// rows are da, eb, fc.
    /// </summary>
    internal static unsafe void CopyTransposed(int width, int height, uint *destination, uint *source)
    {
        uint *reader = null;
        uint *writer = null;
        if (destination == null) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        reader = source;
        writer = destination + (height - 1);
        for (int row = 0; row < height; row++) {
            for (int column = 0; column < width; column++) {
                *writer = *reader;
                reader++;
                // Moving down one destination row means skipping height elements, the destination
                // row length.
                writer += height;
            }
            // Restarts at the top of the column one to the left for the next source row.
            writer = destination + (height - (row + 1) - 1);
        }
    }

    /// <summary>
    /// Source element (r, c) goes to destination row width-1-c, column r, a quarter turn
    /// counterclockwise. For width 3, height 2 and rows abc, def, the destination rows are cf, be,
    /// ad.
    /// </summary>
    internal static unsafe void CopyTransposedReverse(int width, int height, uint *destination, uint *source)
    {
        uint *reader = null;
        uint *writer = null;
        uint *lastRow = null;
        if (destination == null) {
            throw new IndexFault();
        }
        if (source == null) {
            throw new IndexFault();
        }
        if (width < 1) {
            throw new IndexFault();
        }
        if (height < 1) {
            throw new IndexFault();
        }
        reader = source;
        // Start of the last destination row, since the destination has width rows of height
        // elements; for 3x2 that is 6 - 2 = 4.
        lastRow = destination + (width * height - height);
        writer = lastRow;
        for (int row = 0; row < height; row++) {
            for (int column = 0; column < width; column++) {
                *writer = *reader;
                reader++;
                writer -= height;
            }
            // The next source row fills the next column to the right, again from the bottom row
            // upward.
            writer = lastRow + (row + 1);
        }
    }
}
