/// <summary>
/// Declares an empty internal sealed class without any members.
/// </summary>
internal sealed class ReservedHelpers {
}
