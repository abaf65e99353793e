/*
 * Asset that maps its own asset name to VoidLightingBehavior.
 */
using System;
using System.Collections.Generic;
using Abilities.Spells;

namespace AI.Behaviors.Spells
{
    [UnityEngine.CreateAssetMenu(menuName = "Behaviors/Spell/VoidLighting")]
    public class VoidLightingBehaviorConfig : CastAbility
    {
        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            var types = new Dictionary<string, Type> {{name, typeof(VoidLightingBehavior)}};

            return types;
        }
    }
}
