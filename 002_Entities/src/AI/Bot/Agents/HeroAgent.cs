/*
 * Each managing update, every Heroic the player owns gets one chance to spend a skill point and
 * one chance to spend an attribute point. ChooseSkill activates a randomly chosen usable level-up
 * ability. DistributeHeroPoints spends one attribute point, with odds weighted by the hero's
 * focus. Both methods are static, so other code can call them directly on any Heroic.
 */
using System.Linq;
using Abilities;
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using Entities.Components;
using UnityEngine;

namespace AI.Bot.Agents
{
    public class HeroAgent : Agent
    {
        public override void Clear() { }

        /// <summary>
        /// Returning false from Distribute and Abandon means this agent never claims or releases
        /// entities.
        /// </summary>
        public override bool Distribute(Loyal loyal) { return false; }

        public override bool Abandon(Loyal loyal) { return false; }

        public override void ManagingUpdate()
        {
            foreach (var heroic in Player.GetLoyals<Heroic>())
            {
                ChooseSkill(heroic);
                DistributeHeroPoints(heroic);
            }
        }


        /// <summary>
        /// Does nothing for a null hero or zero skill points. Candidates are abilities whose
        /// identifier is "Abilities.LevelUpAbility" and that CanUse allows. The integer
        /// Random.Range excludes its upper bound, so every index is valid and each candidate is
        /// equally likely.
        /// </summary>
        public static void ChooseSkill(Heroic heroic)
        {
            if (heroic == null)
            {
                return;
            }

            if (heroic.SkillPoints == 0)
            {
                // There is no skill to spend left
                return;
            }

            var abilityMetas = heroic.GetAbilities().Where(meta => meta.GetAbility() != null && meta.GetAbility().Identifier == "Abilities.LevelUpAbility" && meta.GetAbility().CanUse(meta)).ToList();
            if (abilityMetas.Count == 0)
            {
                return;
            }

            var ability = abilityMetas[UnityEngine.Random.Range(0, abilityMetas.Count)];
            ability.GetAbility().Activate(ability);
        }

        /// <summary>
        /// Spends one point per call. The odds are 35% for the focus attribute, 25% and 20% for the
        /// next two, and 20% for Stamina. Cunning's second and third choices are Dexterity then
        /// Constitution, while Rage and Intelligence use Constitution then Dexterity. A focus
        /// matching no case spends nothing.
        /// </summary>
        public static void DistributeHeroPoints(Heroic heroic)
        {
            if (heroic.AttributePoints == 0)
            {
                return;
            }
            // The float Random.Range includes both ends, so a roll of exactly 1 lands in the last
            // branch.
            var rand = UnityEngine.Random.Range(0f, 1f);
            switch (heroic.Focus)
            {
                case HeroicFocus.Cunning:
                    if (rand < 0.35)
                    {
                        heroic.SpendPoint(HeroicAttribute.Cunning);

                    }
                    else if (rand < 0.6)
                    {
                        heroic.SpendPoint(HeroicAttribute.Dexterity);
                    }
                    else if (rand < 0.8)
                    {
                        heroic.SpendPoint(HeroicAttribute.Constitution);
                    }
                    else
                    {
                        heroic.SpendPoint(HeroicAttribute.Stamina);
                    }
                    break;
                case HeroicFocus.Rage:
                    if (rand < 0.35)
                    {
                        heroic.SpendPoint(HeroicAttribute.Rage);
                    }
                    else if (rand < 0.6)
                    {
                        heroic.SpendPoint(HeroicAttribute.Constitution);
                    }
                    else if (rand < 0.8)
                    {
                        // Example: under Rage, a roll of 0.7 fails the 0.35 and 0.6 tests, passes
                        // the 0.8 test and spends on Dexterity.
                        heroic.SpendPoint(HeroicAttribute.Dexterity);
                    }
                    else
                    {
                        heroic.SpendPoint(HeroicAttribute.Stamina);
                    }
                    break;
                case HeroicFocus.Intelligence:
                    if (rand < 0.35)
                    {
                        heroic.SpendPoint(HeroicAttribute.Intelligence);
                    }
                    else if (rand < 0.6)
                    {
                        heroic.SpendPoint(HeroicAttribute.Constitution);
                    }
                    else if (rand < 0.8)
                    {
                        heroic.SpendPoint(HeroicAttribute.Dexterity);
                    }
                    else
                    {
                        heroic.SpendPoint(HeroicAttribute.Stamina);
                    }
                    break;

            }
        }
    }
}
