/*
 * Task flag kinds: chop wood, mine gold, move and repair.
 */
namespace Services
{
    public enum FlagType
    {
        ChopWood,
        MineGold,
        Move,
        Repair
    }
}
