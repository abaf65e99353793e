using System.Collections.Generic;
using Entities.Units;
using Supplies;

namespace Entities.Buildings
{
    /// <summary>
    /// Ancillary interface to identify buildings that can acquire resources
    /// from units.
    /// </summary>
    public interface IDepository 
    {
        /// <summary>
        /// Resources accepted here; Deposit takes them from the collector.
        /// </summary>
        List<EResourceType> GetDepositableResources();
        void AddDepositableResource(EResourceType type);
        void Deposit(IResourceCollector collector);
    }
}
