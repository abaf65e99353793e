using Entities.Components;

namespace AI.Bot.Requirements
{
    /// <summary>
    /// Used as a communication interface between building and unit 
    /// in case depository is requested.
    /// </summary>
    public interface IDepositoryRequirement
    {
        /// <summary>
        /// Builds and returns a depository component.
        /// </summary>
        /// <returns></returns>
        Depository GetDepository();
    }
}
