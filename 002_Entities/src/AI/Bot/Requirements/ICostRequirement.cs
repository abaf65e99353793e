using Economy;

namespace AI.Bot.Requirements
{
    /// <summary>
    /// Interface used to communicate spent cost 
    /// of building/unit/productable.
    /// </summary>
    public interface ICostRequirement
    {
        /// <summary>
        /// Gets cost of building/unit/productable.
        /// </summary>
        /// <returns></returns>
        InGameResources GetCost();
    }
}
