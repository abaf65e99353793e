/*
 * Focus energy bar placed under the entity's health bar; AddTo wires in the given Energy, which
 * Start then uses for the first redraw.
 */
using Entities.Elements;
using Entities.Attributes;
using UnityEngine;

namespace Entities.Components.Bars
{
    public class Focused : Energized
    {
        public static Focused AddTo(Entity entity, Energy energy, Sprite[] foregroundSprites,
            Sprite backgroundSprite)
        {
            var focused = AddTo<Focused, FocusBar>(entity, 0f, 0f, foregroundSprites, backgroundSprite);
            focused.Energy = energy;
            return focused;
        }
    }
}
