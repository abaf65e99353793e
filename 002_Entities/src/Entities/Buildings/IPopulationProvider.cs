namespace Entities.Buildings
{
    /// <summary>
    /// Defines common methods and properties of every building 
    /// that provides the population.
    /// </summary>
    public interface IPopulationProvider
    {
        /// <summary>
        /// Population slots this building adds.
        /// </summary>
        int GetProvidedPopulation();
    }
}
