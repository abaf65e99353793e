namespace Configuration.Product.Upgrades
{
    /// <summary>
    /// Specifies the range of upgrade application.
    /// </summary>
    public enum UpgradeApplication
    {
        /// <summary>
        /// Most common usage of upgrade, get researched for
        /// the building that holds it.
        /// </summary>
        Local,

        /// <summary>
        /// Used in case the upgrade should be researched
        /// for all buildings or, at least, the building it
        /// should increase benefit is not remembered.
        /// </summary>
        Global
    }
}
