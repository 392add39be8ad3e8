internal unsafe sealed partial class EdgeFilter
{
    /// <summary>
    /// Forwards the same six arguments unchanged to exactly one of eleven routines, chosen by
    /// TestMode, and does no work of its own on the buffers.
    /// </summary>
    static internal void Dispatch( int W, int H, int C,
        uint* fullData, uint* liteData, bool transposed, uint TestMode )
    {
        // Being unsigned, TestMode cannot be negative, so this single check rejects every value
        // outside 0 to 10 before the switch, throwing IndexFault.
        if( TestMode >= 11u )
            throw new IndexFault();

        // Each case maps one mode to one routine and returns at once. For example, TestMode 4
        // calls DitherByMode and then leaves.
        switch( TestMode )
        {
            case 0:
                DispatchFilter3( W, H, C, fullData, liteData, transposed );
                return;
            case 1:
                RunKernelPass( W, H, C, fullData, liteData, transposed );
                return;
            case 2:
                DispatchKernelFilter( W, H, C, fullData, liteData, transposed );
                return;
            case 3:
                SelectKernel( W, H, C, fullData, liteData, transposed );
                return;
            case 4:
                DitherByMode( W, H, C, fullData, liteData, transposed );
                return;
            case 5:
                RunFilterByMode( W, H, C, fullData, liteData, transposed );
                return;
            case 6:
                DispatchFilter( W, H, C, fullData, liteData, transposed );
                return;
            case 7:
                FilterByMode( W, H, C, fullData, liteData, transposed );
                return;
            case 8:
                ApplyEdgeFilterByMode( W, H, C, fullData, liteData, transposed );
                return;
            case 9:
                DispatchFilter2( W, H, C, fullData, liteData, transposed );
                return;
            case 10:
                SharpenByMode( W, H, C, fullData, liteData, transposed );
                return;
        }

        // Reached only when no case matches, which the range check above already rules out for
        // every possible TestMode.
        throw new LimitFault();
    }
}
