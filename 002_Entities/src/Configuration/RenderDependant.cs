namespace Configuration
{
    /// <summary>
    /// Defines dependencies of different renderables unified
    /// by <see cref="IRenderable"/>.
    /// </summary>
    public enum RenderDependant
    {
        /// <summary>
        /// Defines dependable sprite. Its size should be regulated 
        /// and it's corresponding order should be defined.
        /// </summary>
        Environment,

        /// <summary>
        /// Defines independend sprite. Its size should not be 
        /// regulated and it's corresponding order should be 
        /// defined by <see cref="Entities.Entity"/>.
        /// </summary>
        Independent,
        
        /// <summary>
        /// A lower shadow layer for sprites.
        /// </summary>
        Aspect
    }
}
