internal sealed partial class ModeDispatcher
{
    static unsafe ModeDispatcher()
    {
    }

    /// <summary>
    /// Checks every argument in a fixed order, and an invalid call throws before any helper runs.
    /// The mode then picks one of two helpers, each given the same four arguments unchanged.
    /// </summary>
    internal static unsafe void ExecuteRoutineOne(int width, int height, uint* source, uint* destination, int mode)
    {
        // Width and height must each be at least 1. A zero or negative size throws
        // NullArgumentFault, the same type used for the null pointer checks, so the exception type
        // alone does not show which argument failed.
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        // Both pointers are only checked for null. No buffer length is passed or checked here, so
        // the helpers receive the raw pointers with nothing to bound them but width and height.
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        // The range check lets 0 through 4 pass, but only 0, 1 and 2 have cases below. A mode of 3
        // or 4 gets past this check and throws InvalidStateFault from the default branch instead
        // of NullArgumentFault.
        if (mode < 0 || mode > 4)
        {
            throw new NullArgumentFault();
        }
        switch (mode)
        {
        // Modes 0 and 1 both go to uo, so they produce the same call. Only mode 2 selects a
        // different helper.
        case 0:
            ModeDispatcher.uo(width, height, source, destination);
            return;
        case 1:
            ModeDispatcher.uo(width, height, source, destination);
            return;
        case 2:
            ModeDispatcher.g(width, height, source, destination);
            return;
        // For example, mode 3 passes the range check above, matches no case and ends here. A
        // negative mode or one above 4 never reaches this switch.
        default:
            throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Validates exactly as ExecuteRoutineOne does. Modes 0 and 1 go to up, and mode 2 goes to h.
    /// </summary>
    internal static unsafe void ExecuteRoutineTwo(int width, int height, uint* source, uint* destination, int mode)
    {
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new NullArgumentFault();
        }
        switch (mode)
        {
        case 0:
            ModeDispatcher.up(width, height, source, destination);
            return;
        case 1:
            ModeDispatcher.up(width, height, source, destination);
            return;
        case 2:
            ModeDispatcher.h(width, height, source, destination);
            return;
        default:
            throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Same argument checks and mode mapping pattern. Modes 0 and 1 go to a, mode 2 goes to i, and
    /// modes 3 and 4 throw InvalidStateFault.
    /// </summary>
    internal static unsafe void ExecuteRoutineThree(int width, int height, uint* source, uint* destination, int mode)
    {
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new NullArgumentFault();
        }
        switch (mode)
        {
        case 0:
            ModeDispatcher.a(width, height, source, destination);
            return;
        case 1:
            ModeDispatcher.a(width, height, source, destination);
            return;
        case 2:
            ModeDispatcher.i(width, height, source, destination);
            return;
        default:
            throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Same checks as the other routines. Modes 0 and 1 share helper b, and mode 2 uses j.
    /// </summary>
    internal static unsafe void ExecuteRoutineFour(int width, int height, uint* source, uint* destination, int mode)
    {
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new NullArgumentFault();
        }
        switch (mode)
        {
        case 0:
            ModeDispatcher.b(width, height, source, destination);
            return;
        case 1:
            ModeDispatcher.b(width, height, source, destination);
            return;
        case 2:
            ModeDispatcher.j(width, height, source, destination);
            return;
        default:
            throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Same checks as the other routines. Modes 0 and 1 call c, and mode 2 calls k. Changing the
    /// range check alone would not enable modes 3 or 4, because each switch also needs a matching
    /// case.
    /// </summary>
    internal static unsafe void ExecuteRoutineFive(int width, int height, uint* source, uint* destination, int mode)
    {
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new NullArgumentFault();
        }
        switch (mode)
        {
        case 0:
            ModeDispatcher.c(width, height, source, destination);
            return;
        case 1:
            ModeDispatcher.c(width, height, source, destination);
            return;
        case 2:
            ModeDispatcher.k(width, height, source, destination);
            return;
        default:
            throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Same checks as the other routines. Modes 0 and 1 call d, and mode 2 calls l.
    /// </summary>
    internal static unsafe void ExecuteRoutineSix(int width, int height, uint* source, uint* destination, int mode)
    {
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new NullArgumentFault();
        }
        switch (mode)
        {
        case 0:
            ModeDispatcher.d(width, height, source, destination);
            return;
        case 1:
            ModeDispatcher.d(width, height, source, destination);
            return;
        case 2:
            ModeDispatcher.l(width, height, source, destination);
            return;
        default:
            throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Same checks as the other routines. Modes 0 and 1 call e, and mode 2 calls m.
    /// </summary>
    internal static unsafe void ExecuteRoutineSeven(int width, int height, uint* source, uint* destination, int mode)
    {
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new NullArgumentFault();
        }
        switch (mode)
        {
        case 0:
            ModeDispatcher.e(width, height, source, destination);
            return;
        case 1:
            ModeDispatcher.e(width, height, source, destination);
            return;
        case 2:
            ModeDispatcher.m(width, height, source, destination);
            return;
        default:
            throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Same checks as the other routines. Modes 0 and 1 call f, and mode 2 calls n. The checks are
    /// repeated in each routine rather than shared, so a change to validation must be made in all
    /// eight.
    /// </summary>
    internal static unsafe void ExecuteRoutineEight(int width, int height, uint* source, uint* destination, int mode)
    {
        if (width < 1)
        {
            throw new NullArgumentFault();
        }
        if (height < 1)
        {
            throw new NullArgumentFault();
        }
        if (source == null)
        {
            throw new NullArgumentFault();
        }
        if (destination == null)
        {
            throw new NullArgumentFault();
        }
        if (mode < 0 || mode > 4)
        {
            throw new NullArgumentFault();
        }
        switch (mode)
        {
        case 0:
            ModeDispatcher.f(width, height, source, destination);
            return;
        case 1:
            ModeDispatcher.f(width, height, source, destination);
            return;
        case 2:
            ModeDispatcher.n(width, height, source, destination);
            return;
        default:
            throw new InvalidStateFault();
        }
    }

    public ModeDispatcher()
    {
    }
}
