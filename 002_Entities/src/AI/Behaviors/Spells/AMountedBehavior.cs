/*
 * Base for mount behaviors: the constructor fetches the unit's Mount component through
 * RequireComponent, and each subclass reports through CanUse when it is offered.
 */
using Entities.Components;
using Entities.Components.Control;
using JetBrains.Annotations;

namespace AI.Behaviors.Spells
{
    public abstract class AMountedBehavior : ABehavior
    {
        protected Mount Mount;

        [UsedImplicitly]
        public AMountedBehavior(Commanded commanded) : base(commanded)
        {
            Perform = Abilities.AbilityPerform.Group;
            Mount = RequireComponent<Mount>();
        }

        public abstract bool CanUse();
    }
}
