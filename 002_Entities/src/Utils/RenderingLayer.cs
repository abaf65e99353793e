namespace Utils
{
    /// <summary>
    /// Collection of rendering layers with more precise differences.
    /// </summary>
    public enum RenderingLayer
    {
        /// <summary>
        /// Draw order from ground up to UI; the minimap layers follow at the end.
        /// </summary>
        Ground = 0,
        OnGround,
        Land,
        AboveLand,
        Air,
        AboveAir,
        Health,
        Outline,
        Fog,
        UI,
        Preview,
        MinimapLand,
        MinimapAir
    }
}
