using Supplies;
using Entities.Buildings;

namespace Entities.Units
{
    /// <summary>
    /// Ancillary interface to identify units that can acquire resources
    /// from sources.
    /// </summary>
    public interface IResourceCollector
    {
        /// <summary>
        /// Carried amounts are per resource type; ResetResourceCarrying clears one type after
        /// depositing.
        /// </summary>
        bool HasReachedCapacity(EResourceType resourceType);
        int GetResourceCarrying(EResourceType resourceType);
        /// <summary>
        /// Adds to the carried amount of one type; compare with HasReachedCapacity.
        /// </summary>
        void AddResourceCarrying(EResourceType resourceType, int amount);
        void ResetResourceCarrying(EResourceType resourceType);
        void Deposit(IDepository depository); 
    }
}
