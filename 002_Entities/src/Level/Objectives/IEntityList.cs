using System.Collections.Generic;
using Entities;

namespace Level.Objectives
{
    /// <summary>
    /// Unified interface to all types of ObjectiveEntityList objectives.
    /// </summary>
    public interface IEntityList
    {
        /// <summary>
        /// Objectives that track a list of entities; SetEntityList replaces the list.
        /// </summary>
        List<Entity> EntityList { get; }

        void SetEntityList(IEnumerable<Entity> entityList);
    }
}
