/// <summary>
/// Types of upkeep levels.
/// </summary>
public enum UpkeepLevel
{
    /// <summary>
    /// Order gives increasing upkeep, from None to High; keep it when adding members.
    /// </summary>
    None, Low, High
}
