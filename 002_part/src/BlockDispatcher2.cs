#pragma warning disable 0168


internal sealed partial class BlockDispatcher2
{
    /// <summary>
    /// A static constructor, even an empty one, stops C# from marking the type beforefieldinit, so
    /// static initialization happens exactly when the type is first used.
    /// </summary>
    static BlockDispatcher2() { }
    /// <summary>
    /// Sends tz for modes 0 and 1 and g for mode 2. For example, width 4, height 2 and mode 1 calls
    /// tz(4, 2, source, target).
    /// </summary>
    internal static unsafe void DispatchFirst(int width, int height, uint* source, uint* target, int mode)
    {
        // Zero or negative sizes are rejected first, so width 0 throws IndexFault even when both
        // pointers are null.
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        // Only null is rejected here; the pointer is passed on as is, with nothing in this method
        // checking the memory it points to.
        if (source == null)
        {
            throw new IndexFault();
        }
        if (target == null)
        {
            throw new IndexFault();
        }
        // The accepted range 0 to 4 is wider than the cases below: mode 5 or -1 throws IndexFault
        // here, while mode 3 passes and then throws LimitFault in the default branch.
        if (mode < 0 || mode > 4)
        {
            throw new IndexFault();
        }
        int selected = mode;
        // Each mode maps to exactly one branch; the two lowest modes share a target on purpose,
        // since both cases contain the same call.
        switch (selected)
        {
            case 0:
                {
                    tz(width, height, source, target);
                    break;
                }
            case 1:
                {
                    tz(width, height, source, target);
                    break;
                }
            case 2:
                {
                    g(width, height, source, target);
                    break;
                }
            // Reached only by modes 3 and 4, because every other value has already been handled or
            // rejected above.
            default:
                {
                    throw new LimitFault();
                }
        }
    }
    /// <summary>
    /// The same checks as DispatchFirst, routing modes 0 and 1 to ua and mode 2 to h.
    /// </summary>
    internal static unsafe void DispatchSecond(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (source == null)
        {
            throw new IndexFault();
        }
        if (target == null)
        {
            throw new IndexFault();
        }
        // A mode outside 0 to 4 gives IndexFault, whereas 3 or 4 gives LimitFault further down, so
        // callers that catch these separately will see two different exception types for
        // unsupported modes.
        if (mode < 0 || mode > 4)
        {
            throw new IndexFault();
        }
        int selected = mode;
        switch (selected)
        {
            case 0:
                {
                    ua(width, height, source, target);
                    break;
                }
            case 1:
                {
                    ua(width, height, source, target);
                    break;
                }
            case 2:
                {
                    h(width, height, source, target);
                    break;
                }
            default:
                {
                    throw new LimitFault();
                }
        }
    }
    /// <summary>
    /// Modes 0 and 1 call a, and mode 2 calls i. The arguments are passed on unchanged after
    /// validation.
    /// </summary>
    internal static unsafe void DispatchThird(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (source == null)
        {
            throw new IndexFault();
        }
        if (target == null)
        {
            throw new IndexFault();
        }
        // For example, mode 4 passes this check, matches no case and throws LimitFault.
        if (mode < 0 || mode > 4)
        {
            throw new IndexFault();
        }
        int selected = mode;
        switch (selected)
        {
            case 0:
                {
                    a(width, height, source, target);
                    break;
                }
            case 1:
                {
                    a(width, height, source, target);
                    break;
                }
            case 2:
                {
                    i(width, height, source, target);
                    break;
                }
            default:
                {
                    throw new LimitFault();
                }
        }
    }
    /// <summary>
    /// Modes 0 and 1 call b, and mode 2 calls j, after the shared width, height, pointer and mode
    /// checks.
    /// </summary>
    internal static unsafe void DispatchFourth(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (source == null)
        {
            throw new IndexFault();
        }
        if (target == null)
        {
            throw new IndexFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new IndexFault();
        }
        int selected = mode;
        switch (selected)
        {
            case 0:
                {
                    b(width, height, source, target);
                    break;
                }
            case 1:
                {
                    b(width, height, source, target);
                    break;
                }
            // Mode 2 is the only value that reaches j.
            case 2:
                {
                    j(width, height, source, target);
                    break;
                }
            default:
                {
                    throw new LimitFault();
                }
        }
    }
    /// <summary>
    /// Modes 0 and 1 call c, and mode 2 calls k.
    /// </summary>
    internal static unsafe void DispatchFifth(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (source == null)
        {
            throw new IndexFault();
        }
        if (target == null)
        {
            throw new IndexFault();
        }
        // Both ends of the range are inclusive, so 0 and 4 pass and -1 and 5 fail.
        if (mode < 0 || mode > 4)
        {
            throw new IndexFault();
        }
        int selected = mode;
        switch (selected)
        {
            case 0:
                {
                    c(width, height, source, target);
                    break;
                }
            case 1:
                {
                    c(width, height, source, target);
                    break;
                }
            case 2:
                {
                    k(width, height, source, target);
                    break;
                }
            default:
                {
                    throw new LimitFault();
                }
        }
    }
    /// <summary>
    /// Modes 0 and 1 call d, and mode 2 calls l.
    /// </summary>
    internal static unsafe void DispatchSixth(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (source == null)
        {
            throw new IndexFault();
        }
        if (target == null)
        {
            throw new IndexFault();
        }
        // The check order matters only for which condition is reported first, since every failure
        // here raises the same IndexFault type.
        if (mode < 0 || mode > 4)
        {
            throw new IndexFault();
        }
        int selected = mode;
        switch (selected)
        {
            case 0:
                {
                    d(width, height, source, target);
                    break;
                }
            case 1:
                {
                    d(width, height, source, target);
                    break;
                }
            case 2:
                {
                    l(width, height, source, target);
                    break;
                }
            default:
                {
                    throw new LimitFault();
                }
        }
    }
    /// <summary>
    /// Modes 0 and 1 call e, and mode 2 calls m.
    /// </summary>
    internal static unsafe void DispatchSeventh(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (source == null)
        {
            throw new IndexFault();
        }
        if (target == null)
        {
            throw new IndexFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new IndexFault();
        }
        int selected = mode;
        switch (selected)
        {
            case 0:
                {
                    e(width, height, source, target);
                    break;
                }
            case 1:
                {
                    e(width, height, source, target);
                    break;
                }
            case 2:
                {
                    m(width, height, source, target);
                    break;
                }
            // Modes 3 and 4 end here after passing the range check.
            default:
                {
                    throw new LimitFault();
                }
        }
    }
    /// <summary>
    /// Modes 0 and 1 call f, and mode 2 calls ub, after the same five checks as the other entry
    /// points.
    /// </summary>
    internal static unsafe void DispatchEighth(int width, int height, uint* source, uint* target, int mode)
    {
        if (width < 1)
        {
            throw new IndexFault();
        }
        if (height < 1)
        {
            throw new IndexFault();
        }
        if (source == null)
        {
            throw new IndexFault();
        }
        if (target == null)
        {
            throw new IndexFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new IndexFault();
        }
        int selected = mode;
        switch (selected)
        {
            case 0:
                {
                    f(width, height, source, target);
                    break;
                }
            case 1:
                {
                    f(width, height, source, target);
                    break;
                }
            // As in every dispatcher here, mode 2 selects the second routine of the pair.
            case 2:
                {
                    ub(width, height, source, target);
                    break;
                }
            // Modes 3 and 4 throw LimitFault here instead of the IndexFault used for out-of-range
            // modes.
            default:
                {
                    throw new LimitFault();
                }
        }
    }
}
