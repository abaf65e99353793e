using Entities;
using Entities.Components;
using Supplies;
using AI.Behaviors;
using UnityEngine;
using AI.Control;

namespace AI.Commands.Extractive
{
    /// <summary>
    /// Defines a command where an extractive resource is affected.
    /// </summary>
    public abstract class AExtractiveCommand : ACommand
    {
        /// <summary>
        /// The extractive being affected.
        /// </summary>
        protected readonly Supplies.Extractive Extractive;
        /// <summary>
        /// Taken from the commanded entity, so every extractive command needs a ResourceCollector.
        /// </summary>
        protected readonly ResourceCollector Collector;

        protected AExtractiveCommand(Workflow behavior, Supplies.Extractive extractive) : base(behavior) {
            Extractive = extractive;
            Collector = RequireComponent<ResourceCollector>();
        }
    }
}
