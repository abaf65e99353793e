using Entities;
using UnityEngine;

namespace AI.Behaviors.Triggers
{
    /// <summary>
    /// Defines structure representing target of some trigger.
    /// </summary>
    public struct TriggerTarget
    {
        /// <summary>
        /// Time the target was recorded, so stale targets can be told apart.
        /// </summary>
        public float Timestamp;
        public Entity Target;
    }
}
