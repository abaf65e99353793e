namespace Dependencies
{
    /// <summary>
    /// Defines all common dependency tags.
    /// </summary>
    public enum DependencyTag {
        /// <summary>
        /// Any is first and matches every tag; the other tags group roles, depositories and tiers.
        /// </summary>
        Any, 
        Worker, Soldier, Hero,
        WoodDepository, GoldDepository, Upgrade,
        Building, MainBuilding, ProductionBuilding, PopulationBuilding, DefensiveBuilding,
        TierUpgrade, TierBuilding
    }
}
