namespace Fow
{
    /// <summary>
    /// Available types of fog of war blurring.
    /// </summary>
    public enum FogOfWarBlurType
    {
        /// <summary>
        /// Number gives the kernel size: 3x3 or 5x5.
        /// </summary>
        Gaussian3, Gaussian5, Antialias
    }
}
