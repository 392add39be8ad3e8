internal sealed unsafe partial class MatrixKernelDispatch
{
    /// <summary>
    /// Picks a routine in two steps. mode chooses one of the eleven DispatchMode methods, and that
    /// method uses variant to choose the routine that does the work. width, height, destination,
    /// source and option pass through unchanged. For example, mode 3 with variant 2 goes to
    /// DispatchMode3 and then to b. This method reads and writes no memory, and it checks neither
    /// the pointers nor the sizes.
    /// </summary>
    internal static void ApplyTransform(int variant, int width, int height, uint* destination, uint* source, bool option, uint mode)
    {
        // Only modes 0 through 10 are accepted. Because mode is unsigned, this single comparison
        // rejects every other value, and 11 or more throws NullArgumentFault before the switch
        // runs.
        if (mode >= 11U){
            throw new NullArgumentFault();
        }
        // Each case forwards the same arguments and returns at once, so exactly one DispatchMode
        // method runs per call.
        uint selected = mode;
        switch (selected)
        {            
            case 0:
                DispatchMode0(variant, width, height, destination, source, option);
                return;
            case 1:
                DispatchMode1(variant, width, height, destination, source, option);
                return;
            case 2:
                DispatchMode2(variant, width, height, destination, source, option);
                return;
            case 3:
                DispatchMode3(variant, width, height, destination, source, option);
                return;
            case 4:
                DispatchMode4(variant, width, height, destination, source, option);
                return;
            case 5:
                DispatchMode5(variant, width, height, destination, source, option);
                return;
            case 6:
                DispatchMode6(variant, width, height, destination, source, option);
                return;
            case 7:
                DispatchMode7(variant, width, height, destination, source, option);
                return;
            case 8:
                DispatchMode8(variant, width, height, destination, source, option);
                return;
            case 9:
                DispatchMode9(variant, width, height, destination, source, option);
                return;
            case 10:
                DispatchMode10(variant, width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Second-level selection for mode 0, using the shape every DispatchMode method here shares:
    /// variant must be 0, 1 or 2, variants 0 and 1 share one routine, and variant 2 uses another.
    /// Here 0 and 1 call aah and 2 calls aai. The remaining arguments are passed along untouched.
    /// </summary>
    static void DispatchMode0(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        // A variant below 0 or above 2, such as -1 or 3, throws NullArgumentFault and never
        // reaches the switch.
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        // Cases 0 and 1 make the same call, so for a given input those two variants give the same
        // result.
        switch (len)
        {
            case 0:
                aah(width, height, destination, source, option);
                return;
            case 1:
                aah(width, height, destination, source, option);
                return;
            case 2:
                aai(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 1: variants 0 and 1 both call aak and variant 2 calls aal. Out-of-range variants throw
    /// NullArgumentFault, as in mode 0.
    /// </summary>
    static void DispatchMode1(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                aak(width, height, destination, source, option);
                return;
            case 1:
                aak(width, height, destination, source, option);
                return;
            case 2:
                aal(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 2: after the same 0 to 2 range check, variants 0 and 1 call aan and variant 2 calls
    /// aao.
    /// </summary>
    static void DispatchMode2(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                aan(width, height, destination, source, option);
                return;
            case 1:
                aan(width, height, destination, source, option);
                return;
            case 2:
                aao(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 3: variants 0 and 1 call a and variant 2 calls b, with the arguments passed through
    /// unchanged.
    /// </summary>
    static void DispatchMode3(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                a(width, height, destination, source, option);
                return;
            case 1:
                a(width, height, destination, source, option);
                return;
            case 2:
                b(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 4: once variant passes the 0 to 2 check, variants 0 and 1 go to d and variant 2 goes to
    /// e.
    /// </summary>
    static void DispatchMode4(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                d(width, height, destination, source, option);
                return;
            case 1:
                d(width, height, destination, source, option);
                return;
            case 2:
                e(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 5: variants 0 and 1 go to g and variant 2 goes to h.
    /// </summary>
    static void DispatchMode5(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                g(width, height, destination, source, option);
                return;
            case 1:
                g(width, height, destination, source, option);
                return;
            case 2:
                h(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 6: variants 0 and 1 call j and variant 2 calls k.
    /// </summary>
    static void DispatchMode6(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                j(width, height, destination, source, option);
                return;
            case 1:
                j(width, height, destination, source, option);
                return;
            case 2:
                k(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 7: variants 0 and 1 call m and variant 2 calls n.
    /// </summary>
    static void DispatchMode7(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                m(width, height, destination, source, option);
                return;
            case 1:
                m(width, height, destination, source, option);
                return;
            case 2:
                n(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 8: variants 0 and 1 call p and variant 2 calls q.
    /// </summary>
    static void DispatchMode8(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                p(width, height, destination, source, option);
                return;
            case 1:
                p(width, height, destination, source, option);
                return;
            case 2:
                q(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 9: variants 0 and 1 call s and variant 2 calls t.
    /// </summary>
    static void DispatchMode9(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                s(width, height, destination, source, option);
                return;
            case 1:
                s(width, height, destination, source, option);
                return;
            case 2:
                t(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Mode 10, the highest mode ApplyTransform accepts: variants 0 and 1 call v and variant 2
    /// calls w.
    /// </summary>
    static void DispatchMode10(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                v(width, height, destination, source, option);
                return;
            case 1:
                v(width, height, destination, source, option);
                return;
            case 2:
                w(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }

    /// <summary>
    /// Uses the same variant selection as the DispatchMode methods: variants 0 and 1 call z and
    /// variant 2 calls A. ApplyTransform never routes here, because any mode of 11 or more throws
    /// first, so this runs only when it is called directly by name.
    /// </summary>
    internal static void DispatchModeExtended(int variant, int width, int height, uint* destination, uint* source, bool option)
    {
        // Same rule as the other dispatchers: a variant outside 0 to 2 throws NullArgumentFault.
        if (variant < 0 || variant > 2)
        {
            throw new NullArgumentFault();
        }        
        int len = variant;
        switch (len)
        {
            case 0:
                z(width, height, destination, source, option);
                return;
            case 1:
                z(width, height, destination, source, option);
                return;
            case 2:
                A(width, height, destination, source, option);
                return;
            default:
                throw new InvalidStateFault();
        }
    }
}
