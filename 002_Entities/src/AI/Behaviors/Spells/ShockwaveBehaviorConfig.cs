/*
 * Asset that maps its own asset name to ShockwaveBehavior, so the behavior key follows whatever
 * the asset is named.
 */
using System;
using System.Collections.Generic;
using Abilities.Spells;
using UnityEngine;
using Utils;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Entities.Components.Bars;

namespace AI.Behaviors.Spells
{
    [CreateAssetMenu(menuName = "Behaviors/Spell/Shockwave")]
    public class ShockwaveBehaviorConfig : CastAbility
    {
        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            var types = new Dictionary<string, Type> {{name, typeof(ShockwaveBehavior)}};

            return types;
        }
    }
}
