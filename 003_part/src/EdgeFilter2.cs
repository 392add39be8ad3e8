internal sealed partial class EdgeFilter2
{
    internal unsafe static void ProcessBlocksSetA(int width, int height, uint* source, uint* destination, int mode, ref bool usedDefaultFilter)
    {
        // Width and height must each be at least 1, so no zero or negative size reaches a filter
        // routine. The checks run in order, so for width 0 with a null source it is the width
        // check that throws.
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();
        // The range check accepts 0 to 4 inclusive, but only 0, 1 and 2 have cases. A mode of 3 or
        // 4 passes here and then throws InvalidStateException from the default branch, while -1 or
        // 5 throws InvalidArgumentException on this line.
        if (mode < 0 || mode > 4) throw new InvalidArgumentException();
        // The same width, height and both pointers go to the chosen routine unchanged. This method
        // writes only the flag; it touches no pixel data itself.
        switch (mode)
        {
            case 0:
                // The flag is assigned only after the filter returns. If the filter throws, the
                // caller's usedDefaultFilter keeps whatever value it held before the call.
                ApplyEdgeDetection(width, height, source, destination);
                usedDefaultFilter = true;
                break;

            case 1:
                ApplySobelEdges(width, height, source, destination);
                // Modes 1 and 2 clear the flag instead of leaving it alone. A caller that reuses
                // one variable across calls therefore never sees a true left over from an earlier
                // mode 0 call.
                usedDefaultFilter = false;
                break;

            case 2:
                ApplySobelEdges2(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            // This branch is reached only for modes 3 and 4, because every other value outside 0
            // to 2 was rejected by the range check.
            default:
                throw new InvalidStateException();
        }
    }

    /// <summary>
    /// This method uses the same checks, and the same rule that the flag is true only for mode 0,
    /// as ProcessBlocksSetA. Mode 0 runs ApplySobelEdges3, mode 1 runs ApplyEdgeFilter4 and mode 2
    /// runs ApplyEdgeFilter5.
    /// </summary>
    internal unsafe static void ProcessBlocksSetB(int width, int height, uint* source, uint* destination, int mode, ref bool usedDefaultFilter)
    {
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();
        if (mode < 0 || mode > 4) throw new InvalidArgumentException();
        switch (mode)
        {
            case 0:
                ApplySobelEdges3(width, height, source, destination);
                usedDefaultFilter = true;
                break;

            case 1:
                ApplyEdgeFilter4(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            case 2:
                ApplyEdgeFilter5(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            // Mode 3 or 4 ends here with InvalidStateException, and neither a filter nor the flag
            // is touched.
            default:
                throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Mode 0 runs ApplyEdgeFilter and sets the flag true. Mode 1 runs ApplySobelFilter2 and mode 2
    /// runs DetectEdges, and both set it false. For example, mode 2 with a 4 by 3 image calls
    /// DetectEdges(4, 3, source, destination) and then leaves usedDefaultFilter false.
    /// </summary>
    internal unsafe static void ProcessBlocksSetC(int width, int height, uint* source, uint* destination, int mode, ref bool usedDefaultFilter)
    {
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();
        if (mode < 0 || mode > 4) throw new InvalidArgumentException();
        switch (mode)
        {
            case 0:
                ApplyEdgeFilter(width, height, source, destination);
                usedDefaultFilter = true;
                break;

            case 1:
                ApplySobelFilter2(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            case 2:
                DetectEdges(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            default:
                throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Mode 0 runs ApplySobel and sets the flag true, mode 1 runs ApplySobel5 and mode 2 runs
    /// ApplyEdgeFilter6. Any failed check throws before a filter is called, so the destination
    /// buffer is not written on bad input.
    /// </summary>
    internal unsafe static void ProcessBlocksSetD(int width, int height, uint* source, uint* destination, int mode, ref bool usedDefaultFilter)
    {
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();
        if (mode < 0 || mode > 4) throw new InvalidArgumentException();
        switch (mode)
        {
            case 0:
                ApplySobel(width, height, source, destination);
                usedDefaultFilter = true;
                break;

            case 1:
                ApplySobel5(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            case 2:
                ApplyEdgeFilter6(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            default:
                throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Mode 0 runs ComputeEdges and sets the flag true, while mode 1 runs ApplySobel2 and mode 2
    /// runs ApplySobel6. The argument checks and the behaviour for modes 3 and 4 are the same as in
    /// the other set methods.
    /// </summary>
    internal unsafe static void ProcessBlocksSetE(int width, int height, uint* source, uint* destination, int mode, ref bool usedDefaultFilter)
    {
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();
        if (mode < 0 || mode > 4) throw new InvalidArgumentException();
        switch (mode)
        {
            case 0:
                ComputeEdges(width, height, source, destination);
                usedDefaultFilter = true;
                break;

            case 1:
                ApplySobel2(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            case 2:
                ApplySobel6(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            default:
                throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Mode 0 runs ApplySobelFilter and sets the flag true, mode 1 runs ApplySobel3 and mode 2 runs
    /// ApplyEdgeFilter7, each with the caller's pointers passed through as given.
    /// </summary>
    internal unsafe static void ProcessBlocksSetF(int width, int height, uint* source, uint* destination, int mode, ref bool usedDefaultFilter)
    {
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();
        if (mode < 0 || mode > 4) throw new InvalidArgumentException();
        switch (mode)
        {
            case 0:
                ApplySobelFilter(width, height, source, destination);
                usedDefaultFilter = true;
                break;

            case 1:
                ApplySobel3(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            case 2:
                ApplyEdgeFilter7(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            default:
                throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Mode 0 runs ApplyEdgeFilter2 and sets the flag true, mode 1 runs ApplySobel4 and mode 2 runs
    /// FilterImage. The flag is set only after the routine returns.
    /// </summary>
    internal unsafe static void ProcessBlocksSetG(int width, int height, uint* source, uint* destination, int mode, ref bool usedDefaultFilter)
    {
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();
        if (mode < 0 || mode > 4) throw new InvalidArgumentException();
        switch (mode)
        {
            case 0:
                ApplyEdgeFilter2(width, height, source, destination);
                usedDefaultFilter = true;
                break;

            case 1:
                ApplySobel4(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            case 2:
                FilterImage(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            default:
                throw new InvalidStateException();
        }
    }

    /// <summary>
    /// Mode 0 runs ApplyEdgeFilter3 and sets the flag true, mode 1 runs ApplySobelFilter3 and mode
    /// 2 runs ApplySobelEdges4. As in every set method, modes 3 and 4 pass validation and then
    /// throw InvalidStateException.
    /// </summary>
    internal unsafe static void ProcessBlocksSetH(int width, int height, uint* source, uint* destination, int mode, ref bool usedDefaultFilter)
    {
        if (width < 1) throw new InvalidArgumentException();
        if (height < 1) throw new InvalidArgumentException();
        if (source == null) throw new InvalidArgumentException();
        if (destination == null) throw new InvalidArgumentException();
        if (mode < 0 || mode > 4) throw new InvalidArgumentException();
        switch (mode)
        {
            case 0:
                ApplyEdgeFilter3(width, height, source, destination);
                usedDefaultFilter = true;
                break;

            case 1:
                ApplySobelFilter3(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            case 2:
                ApplySobelEdges4(width, height, source, destination);
                usedDefaultFilter = false;
                break;

            default:
                throw new InvalidStateException();
        }
    }
}
