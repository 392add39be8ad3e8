/// <summary>
///処理を持たない管理クラス
/// </summary>
sealed class ReservedManager
{
}
