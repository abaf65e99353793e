namespace GS.GSMap
{
    /// <summary>
    /// Tile material for the read-only tilemap.
    /// </summary>
    public enum GSTileComposition
    {
        /// <summary>
        /// None means no material.
        /// </summary>
        None,
        Road,
        Forest
    }
}
