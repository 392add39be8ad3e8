internal sealed partial class SobelEdgeFilter2
{
    /// <summary>
    /// An explicit static constructor, even an empty one, stops C# from marking the type
    /// beforefieldinit, so any type initialization runs at first access to the class rather than at
    /// a time the runtime picks.
    /// </summary>
    static SobelEdgeFilter2() { }

    /// <summary>
    /// Checks its arguments, then hands the whole block to one routine chosen by mode: modes 0 and
    /// 1 both call DetectEdges2, and mode 2 calls ApplySobelFilter3. Nothing is returned, so any
    /// output is whatever the chosen routine writes through target. The eight methods below follow
    /// this same check-then-dispatch shape, and each uses its own pair of routines.
    /// </summary>
    internal unsafe static void ApplyFirstPassBlock(int width, int height, uint* source, uint* target, int mode)
    {
        // Width and height must each be at least 1, so a zero or negative size throws before
        // either pointer is passed on.
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        // Casting the pointer to ulong and comparing it with zero is the null test; source and
        // target are checked separately, so either one being null throws.
        if ((ulong)source == 0UL)
            throw new InvalidArgumentException();
        if ((ulong)target == 0UL)
            throw new InvalidArgumentException();
        // The uint cast also rejects negative modes: -1 becomes 4294967295, which is above 4, so
        // it takes the else branch and throws InvalidArgumentException. Only 0 through 4 get into
        // the switch.
        if ((uint)mode <= 4U)
        {
            switch (mode)
            {
            case 0:
                DetectEdges2(width, height, source, target);
                return;
            case 1:
                DetectEdges2(width, height, source, target);
                return;
            case 2:
                ApplySobelFilter3(width, height, source, target);
                return;
            // Modes 3 and 4 pass the range test but match no case, so they land here and throw
            // InvalidStateException instead of InvalidArgumentException. A caller that catches
            // only the argument exception will not see these two values rejected.
            default:
                throw new InvalidStateException();
            }
        }
        else
            throw new InvalidArgumentException();
    }

    /// <summary>
    /// Same validation and the same exceptions as the first pass; modes 0 and 1 go to
    /// ApplySobelFilter, and mode 2 goes to ApplySobel8.
    /// </summary>
    internal unsafe static void ApplySecondPassBlock(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        if ((ulong)source == 0UL)
            throw new InvalidArgumentException();
        if ((ulong)target == 0UL)
            throw new InvalidArgumentException();
        // As in every pass method, the unsigned comparison covers both negative values and values
        // above 4 in a single test.
        if ((uint)mode <= 4U)
        {
            switch (mode)
            {
            case 0:
                ApplySobelFilter(width, height, source, target);
                return;
            case 1:
                ApplySobelFilter(width, height, source, target);
                return;
            case 2:
                ApplySobel8(width, height, source, target);
                return;
            // Reached only for mode 3 or 4, because every other value is either handled above or
            // rejected by the range test.
            default:
                throw new InvalidStateException();
            }
        }
        else
            throw new InvalidArgumentException();
    }

    /// <summary>
    /// Third-pass dispatcher: modes 0 and 1 share ApplySobel4, and mode 2 uses ApplySobel6; the
    /// argument rules match the methods above.
    /// </summary>
    internal unsafe static void ApplyThirdPassBlock(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        if ((ulong)source == 0UL)
            throw new InvalidArgumentException();
        if ((ulong)target == 0UL)
            throw new InvalidArgumentException();
        if ((uint)mode <= 4U)
        {
            switch (mode)
            {
            case 0:
                ApplySobel4(width, height, source, target);
                return;
            case 1:
                ApplySobel4(width, height, source, target);
                return;
            case 2:
                ApplySobel6(width, height, source, target);
                return;
            // As in the other passes, modes 3 and 4 end here with InvalidStateException.
            default:
                throw new InvalidStateException();
            }
        }
        else
            throw new InvalidArgumentException();
    }

    /// <summary>
    /// Fourth-pass dispatcher: modes 0 and 1 call ApplySobel2, and mode 2 calls ApplySobelFilter2.
    /// Width, height and both pointers are checked in the same order as before, so the first
    /// failing check decides which call throws.
    /// </summary>
    internal unsafe static void ApplyFourthPassBlock(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        if ((ulong)source == 0UL)
            throw new InvalidArgumentException();
        if ((ulong)target == 0UL)
            throw new InvalidArgumentException();
        if ((uint)mode <= 4U)
        {
            switch (mode)
            {
            case 0:
                ApplySobel2(width, height, source, target);
                return;
            case 1:
                ApplySobel2(width, height, source, target);
                return;
            case 2:
                ApplySobelFilter2(width, height, source, target);
                return;
            default:
                throw new InvalidStateException();
            }
        }
        else
            throw new InvalidArgumentException();
    }

    /// <summary>
    /// Fifth-pass dispatcher: modes 0 and 1 call ApplySobel3, and mode 2 calls ApplySobel7, with
    /// the usual validation.
    /// </summary>
    internal unsafe static void ApplyFifthPassBlock(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        if ((ulong)source == 0UL)
            throw new InvalidArgumentException();
        if ((ulong)target == 0UL)
            throw new InvalidArgumentException();
        if ((uint)mode <= 4U)
        {
            switch (mode)
            {
            case 0:
                ApplySobel3(width, height, source, target);
                return;
            case 1:
                ApplySobel3(width, height, source, target);
                return;
            case 2:
                ApplySobel7(width, height, source, target);
                return;
            default:
                throw new InvalidStateException();
            }
        }
        else
            throw new InvalidArgumentException();
    }

    /// <summary>
    /// Sixth-pass dispatcher: modes 0 and 1 call ComputeEdges, and mode 2 calls ApplyEdgeFilter.
    /// The same width, height and target pointers are passed through unchanged.
    /// </summary>
    internal unsafe static void ApplySixthPassBlock(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        if ((ulong)source == 0UL)
            throw new InvalidArgumentException();
        if ((ulong)target == 0UL)
            throw new InvalidArgumentException();
        if ((uint)mode <= 4U)
        {
            switch (mode)
            {
            case 0:
                ComputeEdges(width, height, source, target);
                return;
            case 1:
                ComputeEdges(width, height, source, target);
                return;
            case 2:
                ApplyEdgeFilter(width, height, source, target);
                return;
            default:
                throw new InvalidStateException();
            }
        }
        else
            throw new InvalidArgumentException();
    }

    /// <summary>
    /// Seventh-pass dispatcher: modes 0 and 1 call ApplySobel, and mode 2 calls ApplySobel5.
    /// </summary>
    internal unsafe static void ApplySeventhPassBlock(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        if ((ulong)source == 0UL)
            throw new InvalidArgumentException();
        if ((ulong)target == 0UL)
            throw new InvalidArgumentException();
        if ((uint)mode <= 4U)
        {
            switch (mode)
            {
            case 0:
                ApplySobel(width, height, source, target);
                return;
            case 1:
                ApplySobel(width, height, source, target);
                return;
            case 2:
                ApplySobel5(width, height, source, target);
                return;
            default:
                throw new InvalidStateException();
            }
        }
        else
            throw new InvalidArgumentException();
    }

    /// <summary>
    /// Eighth-pass dispatcher: modes 0 and 1 call DetectEdges, and mode 2 calls ApplyEdgeFilter2.
    /// Because of the shared shape, a new mode means adding a case here and in every other pass
    /// method; otherwise that value falls through to the default throw.
    /// </summary>
    internal unsafe static void ApplyEighthPassBlock(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        if ((ulong)source == 0UL)
            throw new InvalidArgumentException();
        if ((ulong)target == 0UL)
            throw new InvalidArgumentException();
        if ((uint)mode <= 4U)
        {
            switch (mode)
            {
            case 0:
                DetectEdges(width, height, source, target);
                return;
            case 1:
                DetectEdges(width, height, source, target);
                return;
            case 2:
                ApplyEdgeFilter2(width, height, source, target);
                return;
            default:
                throw new InvalidStateException();
            }
        }
        else
            throw new InvalidArgumentException();
    }

    /// <summary>
    /// Ninth-pass dispatcher: modes 0 and 1 call ComputeEdgeMap, and mode 2 calls ApplyEdgeFilter3,
    /// with the same argument checks and exception types as the other eight.
    /// </summary>
    internal unsafe static void ApplyNinthPassBlock(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
            throw new InvalidArgumentException();
        if (height < 1)
            throw new InvalidArgumentException();
        if ((ulong)source == 0UL)
            throw new InvalidArgumentException();
        if ((ulong)target == 0UL)
            throw new InvalidArgumentException();
        // For example, mode 2 passes this test and reaches ApplyEdgeFilter3, while mode 5 fails it
        // and throws InvalidArgumentException without calling any routine.
        if ((uint)mode <= 4U)
        {
            switch (mode)
            {
            case 0:
                ComputeEdgeMap(width, height, source, target);
                return;
            case 1:
                ComputeEdgeMap(width, height, source, target);
                return;
            case 2:
                ApplyEdgeFilter3(width, height, source, target);
                return;
            // Only modes 3 and 4 reach this point, and both throw InvalidStateException.
            default:
                throw new InvalidStateException();
            }
        }
        else
            throw new InvalidArgumentException();
    }
}
