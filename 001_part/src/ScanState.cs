/*
 * Groups seven integer scan-position counters, all starting at zero, which callers read and update
 * directly.
 */
using System.Runtime.CompilerServices;

internal sealed class ScanState
{
    internal int FrameIndex = 0;

    internal int RowIndex = 0;

    internal int ColumnIndex = 0;

    internal int BitOffset = 0;

    internal int StrideCount = 0;

    internal int ScanIndex = 0;

    internal int ComponentIndex = 0;
}
