namespace Configuration.Product.Upgrades
{
    /// <summary>
    /// Specifies the range of upgrade researching.
    /// </summary>
    public enum UpgradeResearch
    {
        /// <summary>
        /// Most common usage of upgrade, get researched for
        /// the building that is holding it.
        /// </summary>
        Local,

        /// <summary>
        /// Used in case the upgrade should be researched
        /// only once, no matter which building holds it.
        /// </summary>
        Global
    }
}
