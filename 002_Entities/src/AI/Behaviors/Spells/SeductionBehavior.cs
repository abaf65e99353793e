/*
 * Spell that converts an enemy unit to the caster's side. Before the base checks it rejects
 * non-units, demons, units of race None and heroic units. Casting hands the target to the caster's
 * player, clears its tasks and plays the cast effect.
 */
using UnityEngine;
using Utils;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Assemblies.Common.Enums;
using Entities.Units;

namespace AI.Behaviors.Spells
{
    public class SeductionBehavior : ACastBehavior
    {
        public SeductionBehavior(Commanded commanded) : base(commanded)
        {
        }

        protected override BehaviorValidation ValidateTarget(Entity target)
        {
            var unit = target as Unit;
            if (unit == null || unit.NatureType == UnitNatureType.Demon || unit.Race == UnitRace.None ||
                target.GetComponent<Heroic>() != null)
            {
                return new BehaviorValidation(Error.InvalidTarget);
            }

            return base.ValidateTarget(target);
        }

        protected override void OnDoSpell()
        {
            Target.GetComponent<Loyal>().SetPlayer(GetEntity().GetComponent<Loyal>().Player);
            // The target's queued tasks are cleared so it doesn't keep carrying out orders it had
            // before changing sides.
            Target.GetComponent<Commanded>().ClearTasks(true);
            OnDoCastSpellEffect();
        }
    }
}
