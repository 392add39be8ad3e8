/// <summary>
/// Sealed internal class declared with no members, carrying no state or behavior.
/// </summary>
internal sealed class MatrixLayout
{
}
