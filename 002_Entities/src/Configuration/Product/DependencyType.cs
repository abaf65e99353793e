namespace Configuration.Product
{
    /// <summary>
    /// Defines different types of building dependencies.
    /// </summary>
    public enum DependencyType
    {
        /// <summary>
        /// Dependency is instanced per building and
        /// each building of the same name carries one or more.
        /// E.g. MainBuilding or WoodDepository.
        /// </summary>
        Local,

        /// <summary>
        /// Dependency is unique and has only one for the whole map.
        /// E.g. Castle or House
        /// </summary>
        Global
    }
}
