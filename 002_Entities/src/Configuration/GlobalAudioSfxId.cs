/*
 * Identifiers for sound effects on game events: level-up and attack warnings, victory and defeat,
 * readiness notices, low-resource warnings and gameplay tips.
 */
namespace Configuration
{
    /// <summary>
    /// Definitions of sfx play events through the game.
    /// </summary>
    public enum GlobalAudioSfxId
    {
        LevelUp,
        UnderAttack,
        Victory,
        Defeat,
        BaseAttack,
        ResearchComplete,
        UnitReady,
        BuildingReady,
        PlacedBuildingShadow,
        PlacedTaskFlag,
        AllyUnderAttack,
        AllyBaseUnderAttack,
        AllyIsAttacking,
        HeroDied,
        WorkerReady,
        MineIsLow,
        FoodIsLow,
        GameplayTip
    }
}
