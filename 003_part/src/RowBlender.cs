using System;

/// <summary>
/// Merges rows of two equally sized pixel buffers into a third, choosing per pixel without
/// branches.
/// </summary>
internal sealed class RowBlender
{
    // Builds each row of the destination from the first half of the row in
    // the left source and the rest of the row in the right source

    // Row length in pixels - at least 2
    // Count of rows
    // The destination pixels
    // The source for the first half of each row
    // The source for the rest of each row
    internal unsafe static void SelectRows(
                            int width,
                            int rows,
                            uint* destination,
                            uint* leftSource,
                            uint* rightSource)
    {
    // Total pixels, walked as one flat run; width * rows must fit in an int.
    int count = 0;
    int half = 0;

    int column = 0;
    int mask = 0;

    uint value = 0;

    uint* target = null;
    uint* left = null;

    uint* right = null;

    if (destination == (uint*)0)
        throw new InvalidArgumentException();
    if (leftSource == (uint*)0)
        throw new InvalidArgumentException();
    if (rightSource == (uint*)0)
        throw new InvalidArgumentException();
    if (width < 1)
        throw new InvalidArgumentException();
    if (rows < 1)
        throw new InvalidArgumentException();
    // A one-pixel row has half = 0, so SelectRows rejects it.
    if (width == 1)
        throw new InvalidArgumentException();

        count = (width * rows);

    target = destination;
    left = leftSource;
    right = rightSource;

    // Integer halving: width 7 gives half 3, so columns 0-2 come from the left and 3-6 from the
    // right.
    half = (width >> 1);

    for (int gg = 0; gg < count; ++gg) {
        // Arithmetic shift of a negative difference yields all ones (-1), otherwise 0. So mask is
        // -1 while column < half and selects the left pixel; at column >= half it is 0 and selects
        // the right pixel.
        mask = (column - half) >> 31;

        value
            = (
                (uint)~mask & *right);

        value
            = value | ((uint)mask & *left);

        ++column;

        *target = value;

        // Once column reaches width the difference is 0 and mask becomes 0, wrapping column back
        // to 0 for the next row. Below width, mask is -1 and column is kept.
        mask = (column - width) >> 31;

        column = (mask & (int)column);

        // All three pointers advance in step by one 32-bit pixel, so the buffers must share the
        // same layout and row length.
        target = (uint*)((nint)target + 4);

        left = (uint*)((nint)left + 4);

        right = (uint*)((nint)right + 4); } }

    // Builds each row of the destination from its first 'columns' pixels in
    // the left source and the rest of the row in the right source

    // Row length in pixels - at least 1
    // Count of rows
    // The destination pixels
    // The source for the first 'columns' pixels of each row
    // The source for the rest of each row
    // Count of leading pixels of each row taken from the left source
    internal unsafe static void CopyRowsWithOffset(
                            int width,
                            int rows,
                            uint* destination,
                            uint* leftSource,
                            uint* rightSource,
                            uint columns)
    {
    int count = 0;
    int offset = 0;

    int column = 0;
    int mask = 0;

    uint value = 0;

    uint* target = null;
    uint* left = null;
    uint* right = null;

    if (destination == (uint*)0)
        throw new InvalidArgumentException();
    if (leftSource == (uint*)0)
        throw new InvalidArgumentException();
    if (rightSource == (uint*)0)
        throw new InvalidArgumentException();
    if (width < 1)
        throw new InvalidArgumentException();
    if (rows < 1)
        throw new InvalidArgumentException();
    // Requires columns < width, so at least one pixel of each row always comes from the right
    // source.
    if (columns >= width)
        throw new InvalidArgumentException();

        count = (width * rows);

        offset = (int)columns;

        // With no leading columns every pixel comes from the right source, so a plain copy
        // replaces the masked loop; the left source is not read.
        if (offset == 0) {
            target = destination;
            right = rightSource;
            for (int gg = 0; gg < count; ++gg) {
                *target = *right;
                target = (uint*)((nint)target + 4);
                right = (uint*)((nint)right + 4); }
            return; }

    target = destination;

    left = leftSource;

    right = rightSource;

    for (int gg = 0; gg < count; ++gg) {
        // mask is -1 for column < offset (left pixel) and 0 from offset on (right pixel). With
        // width 5 and columns 2, columns 0-1 are left and 2-4 are right.
        mask = (column - offset) >> 31;
        value
                = (uint)~mask & *right;
        value
                    = value | ((uint)mask & *left);
        ++column;

        *target = value;

        // Resets column to 0 when it reaches width, giving the per-row split.
        mask = (column - width) >> 31;

        column = (mask & (int)column);

        target = (uint*)((nint)target + 4);

        left = (uint*)((nint)left + 4);

        right = (uint*)((nint)right + 4); } }
}
