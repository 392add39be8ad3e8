/// <summary>
/// Holds seven internal int settings as plain fields, with no validation or behaviour.
/// </summary>
internal sealed class ParameterBlock
{
    internal int Threshold;
    internal int Radius;
    internal int Width;
    internal int Height;
    internal int Channel;
    internal int Mode;
    internal int Flags;

    public ParameterBlock() { }
}
