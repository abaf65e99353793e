/*
 * Magic energy bar placed under the health bar, whose regeneration comes from a permanent absolute
 * modifier of regenRate per minute on ReplenishPerMinute.
 */
using Entities.Elements;
using Entities.Attributes;
using UnityEngine;

namespace Entities.Components.Bars
{
    public class Magical : Energized
    {
        public static Magical AddTo(Entity entity, Energy energy, Sprite[] foregroundSprites,
           Sprite backgroundSprite, float regenRate)
        {
            var magical = AddTo<Magical, MagicBar>(entity, 0f, 0f, foregroundSprites, backgroundSprite);
            magical.Energy = energy;
            magical.ReplenishPerMinute.ApplyModifierPermanently(new AbsoluteRelativeFloat(regenRate, 0f));
            return magical;
        }
    }
}
