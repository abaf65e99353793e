using JetBrains.Annotations;

namespace UI.Elements
{
    /// <summary>
    /// Defines how parts are layed out.
    /// </summary>
    public enum TinyBarLayout
    {
        Horizontal,
        /// <summary>
        /// Vertical is not referenced in code, so the annotation marks it as used.
        /// </summary>
        [UsedImplicitly]
        Vertical
    }
}
