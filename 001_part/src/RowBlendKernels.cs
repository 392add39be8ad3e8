/*
 * Exposes row-blending entry points over 32-bit pixel buffers, each taking width, height, source,
 * destination, a parameter and a flag. BlendRowsNormal, BlendRowsAlternate and BlendRowsAlpha pass
 * all six arguments unchanged to a matching core routine, so callers reach a core only through
 * them.
 */
using System.Runtime.CompilerServices;

internal sealed partial class RowBlendKernels
{
    /// <summary>
    /// Width comes before height and source before destination, in the same order the core routine
    /// takes them.
    /// </summary>
    internal unsafe static void BlendRowsNormal(int width, int height, uint* source, uint* destination, uint parameter, bool flag)
    {
        RowBlendKernels.BlendRowsNormalCore(width, height, source, destination, parameter, flag);
    }

    internal unsafe static void BlendRowsAlternate(int width, int height, uint* source, uint* destination, uint parameter, bool flag)
    {
        RowBlendKernels.BlendRowsAlternateCore(width, height, source, destination, parameter, flag);
    }

    internal unsafe static void BlendRowsAlpha(int width, int height, uint* source, uint* destination, uint parameter, bool flag)
    {
        RowBlendKernels.BlendRowsAlphaCore(width, height, source, destination, parameter, flag);
    }

    private unsafe static void BlendRowsAlphaCore(int width, int height, uint* source, uint* destination, uint parameter, bool flag)
    {
        throw new InvalidStateFault();
    }

    internal unsafe static void BlendRowsStub(int width, int height, uint* source, uint* destination, uint parameter, bool flag)
    {
        throw new InvalidStateFault();
    }
}
