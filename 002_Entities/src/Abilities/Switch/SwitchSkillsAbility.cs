/*
 * A group switch that CanUse allows only when the owner has a Heroic component with at least one
 * skill point; it otherwise works like SwitchAbility.
 */
using AI;
using Entities.Components;
using Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace Abilities.Switch
{
    using Utils;

    [CreateAssetMenu(menuName = "Behaviors/SwitchSkills")]
    public class SwitchSkillsAbility : SwitchAbility
    {
        public override bool CanUse(AbilityMeta meta)
        {
            Heroic heroic = meta.Owner.GetComponent<Heroic>();
            return heroic != null && heroic.SkillPoints > 0;
        }
    }
}
