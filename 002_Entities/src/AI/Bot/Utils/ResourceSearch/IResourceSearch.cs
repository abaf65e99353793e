using System.Collections.Generic;
using Supplies;
using UnityEngine;

namespace AI.Bot.Utils.ResourceSearch
{
    /// <summary>
    /// An interface used to communicate with the object responsible
    /// for providing a resource extractive of different kinds.
    /// </summary>
    public interface IResourceSearch
    {
        /// <summary>
        /// Maps each owned depository to the extractive it serves.
        /// </summary>
        Dictionary<Entities.Components.Depository, Extractive> GetPosessedExtractives();
        /// <summary>
        /// Returns the extractive found near the given world position.
        /// </summary>
        Extractive Search(Vector2 around);
    }
}
