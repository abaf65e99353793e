/*
 * Holds a hero's base stat values and the ability slots that only heroes have. GetHeroAbilities
 * sets keyboard shortcuts on the stored entries in place and returns the same list.
 * GetAbilityOnPosition purges entries whose ability no longer resolves before filtering by slot.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using UnityEngine;

namespace Configuration.Entities
{
    [CreateAssetMenu(menuName = "Units/HeroicConfig")]
    public class HeroicConfig : ScriptableObject
    {
        public int Constitution;
        public int Dexterity;
        public int Stamina;
        public int Rage;
        public int Cunning;
        public int Intelligence;
        public List<AbilityMeta> HeroAbilities = new List<AbilityMeta>();

        /// <summary>
        /// Changes the stored metas themselves, not copies; a clickable entry that already has a
        /// shortcut keeps it.
        /// </summary>
        public List<AbilityMeta> GetHeroAbilities()
        {
            foreach (AbilityMeta meta in HeroAbilities)
            {
                if (meta.Shortcut == KeyCode.None && meta.GetAbility().IsClickable)
                {
                    // Slots 8 to 11 map to Q, W, E and R. For example, an unset clickable ability
                    // at position 10 gets E, while one at position 3 stays None.
                    switch (meta.Position)
                    {
                        case 8:
                            meta.Shortcut = KeyCode.Q;
                            break;

                        case 9:
                            meta.Shortcut = KeyCode.W;
                            break;

                        case 10:
                            meta.Shortcut = KeyCode.E;
                            break;

                        case 11:
                            meta.Shortcut = KeyCode.R;
                            break;

                        default:
                            meta.Shortcut = KeyCode.None;
                            break;
                    }
                }

                // Non-clickable abilities always lose their shortcut, even one set in the asset.
                if (!meta.GetAbility().IsClickable)
                {
                    meta.Shortcut = KeyCode.None;
                }
            }

            return HeroAbilities;
        }

        public List<AbilityMeta> GetAbilityOnPosition(int position)
        {
            // The snapshot lets null entries be removed while iterating; the result is a new list.
            foreach (AbilityMeta meta in HeroAbilities.Where(meta => meta.GetAbility() == null).ToList())
            {
                HeroAbilities.Remove(meta);
            }

            return HeroAbilities.Where(m => m.Position == position).ToList();
        }
    }
}
