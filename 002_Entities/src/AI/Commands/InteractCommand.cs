/*
 * Hands the commanded entity to an Interactive component and finishes at once, so the whole
 * command runs inside OnStart.
 */
using UnityEngine;
using AI.Control;
using AI.Behaviors;
using JetBrains.Annotations;
using Placeables.Components;

namespace AI.Commands
{
    /// <summary>
    /// Just a small alias for the HandleInteraction function of entities
    /// </summary>
    public class InteractCommand : ACommand
    {
        private readonly Interactive _interactive;

        public InteractCommand(ABehavior behavior, Interactive interactive) : base(behavior)
        {
            _interactive = interactive;
        }

        protected override void OnStart()
        {
            // Success is reported straight after the call whatever Interact did, so the command
            // never spans a frame.
            _interactive.Interact(Commanded);
            Deactivate(DeactivationReason.Success);
        }
    }
}
