/*
 * Collects match statistics per stats group and hands out experience when entities die. Awake
 * subscribes four notification handlers. Each handler casts the notification payload, resolves the
 * owning player and bumps a counter in the MatchStats stored under that player's StatsGroup.
 * ValidatePlayerForStats is the gate every handler passes through: it rejects players without a
 * group and lazily creates the group's entry, so the dictionary indexing after it cannot miss.
 * Kill notifications also drive EntityKilled, which gives the attacker a share of the victim's XP
 * and splits the rest among the attacker's nearby entities.
 */
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using Economy;
using UnityEngine;
using Supplies;

namespace Services
{
    public class GameEventsManager : MonoBehaviour
    {
        /// <summary>
        /// Radius, in world units, of the circle around the victim's position in which the
        /// attacker's entities share the leftover XP.
        /// </summary>
        private const float ExperienceDistributionRadius = 12;

        /// <summary>
        /// Keyed by StatsGroup rather than by player, so players that share a group accumulate into
        /// one MatchStats.
        /// </summary>
        private readonly Dictionary<string, MatchStats> _matchStats = new Dictionary<string, MatchStats>();

        #region Singleton

        private static GameEventsManager _default;
        public static GameEventsManager Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<GameEventsManager>();
                }

                return _default;
            }
        }

        #endregion

        public void Awake()
        {
            _default = this;

            NotificationCenter.Default.AddObserver(OnEntityKilledNotification, "Entity.EntityKilledNotification");
            NotificationCenter.Default.AddObserver(OnUnitCreatedNotification, "UnitProduct.UnitCreatedNotification");
            NotificationCenter.Default.AddObserver(OnBuildingConstructionEndedNotification, "BuildingConstruction.ConstructionEndedNotification");
            NotificationCenter.Default.AddObserver(OnResourceDepositedNotification, "Depository.ResourceDepositedNotification");
        }

        private void OnDestroy()
        {
            // Unregisters the same four method groups that Awake registered.
            NotificationCenter.Default.RemoveObserver(OnEntityKilledNotification);
            NotificationCenter.Default.RemoveObserver(OnUnitCreatedNotification);
            NotificationCenter.Default.RemoveObserver(OnBuildingConstructionEndedNotification);
            NotificationCenter.Default.RemoveObserver(OnResourceDepositedNotification);
        }

        private void Start()
        {
            // Creating an entry for every grouped player up front makes each group visible to
            // GetMatchStats and GetMaxStats before it records anything.
            foreach (var p in PlayerManager.Default.GetAllPlayers())
            {
                ValidatePlayerForStats(p);
            }
        }

        public MatchStats GetMatchStats(string groupName)
        {
            // Returns null, not an empty MatchStats, for a group that has no entry.
            return _matchStats.ContainsKey(groupName) ? _matchStats[groupName] : null;
        }

        public void SetMatchStats(Player player, MatchStats matchStats)
        {
            // A player with an empty StatsGroup is ignored. Passing a null matchStats resets the
            // group to a fresh zeroed record.
            if (ValidatePlayerForStats(player))
            {
                _matchStats[player.StatsGroup] = matchStats ?? new MatchStats();
            }
        }

        /// <summary>
        /// Takes the maximum of each field separately, so the result can mix groups. For example,
        /// if group A trained 5 units and killed 2 while group B trained 3 and killed 7, the result
        /// holds 5 trained and 7 killed. With no entries, every field stays 0.
        /// </summary>
        public MatchStats GetMaxStats()
        {
            var maxStats = new MatchStats();

            foreach (var entry in _matchStats.Values)
            {
                if (maxStats.UnitsTrained < entry.UnitsTrained)
                {
                    maxStats.UnitsTrained = entry.UnitsTrained;
                }

                if (maxStats.UnitsKilled < entry.UnitsKilled)
                {
                    maxStats.UnitsKilled = entry.UnitsKilled;
                }
                
                if (maxStats.BuildingsBuilt < entry.BuildingsBuilt)
                {
                    maxStats.BuildingsBuilt = entry.BuildingsBuilt;
                }
                
                if (maxStats.BuildingsDestroyed < entry.BuildingsDestroyed)
                {
                    maxStats.BuildingsDestroyed = entry.BuildingsDestroyed;
                }
                
                if (maxStats.ResourcesCollected.Gold < entry.ResourcesCollected.Gold)
                {
                    maxStats.ResourcesCollected.Gold = entry.ResourcesCollected.Gold;
                }
                
                if (maxStats.ResourcesCollected.Wood < entry.ResourcesCollected.Wood)
                {
                    maxStats.ResourcesCollected.Wood = entry.ResourcesCollected.Wood;
                }
            }

            return maxStats;
        }

        #region Event Responders

        private void OnResourceDepositedNotification(Notification notification)
        {
            var args = (ResourcesDepositedParameters) notification.UserInfo;

            // The null check has to come first because ValidatePlayerForStats reads
            // player.StatsGroup directly.
            if (args.Player == null || !ValidatePlayerForStats(args.Player))
            {
                return;
            }

            // Population deposits are accepted but not counted. A value outside these three throws
            // ArgumentOutOfRangeException.
            switch (args.ResourceType)
            {
                case EResourceType.Wood:
                    _matchStats[args.Player.StatsGroup].ResourcesCollected.Wood += args.Amount;
                    break;
                case EResourceType.Gold:
                    _matchStats[args.Player.StatsGroup].ResourcesCollected.Gold += args.Amount;
                    break;
                case EResourceType.Population:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnBuildingConstructionEndedNotification(Notification notification)
        {
            // Only a successful construction counts; any other ConstructionEndedResult leaves the
            // stats untouched.
            if ((ConstructionEndedResult) notification.UserInfo != ConstructionEndedResult.Sucessfull)
            {
                return;
            }

            // The owner is taken from the Loyal component on the sending BuildingConstruction, so
            // constructions without an owning player are not counted.
            var loyal = ((BuildingConstruction) notification.Sender).GetComponent<Loyal>();
            if (loyal == null || loyal.Player == null || !ValidatePlayerForStats(loyal.Player)) return;

            _matchStats[loyal.Player.StatsGroup].BuildingsBuilt++;
        }

        private void OnUnitCreatedNotification(Notification notification)
        {
            // Unlike the construction handler, here the new Unit arrives in UserInfo rather than
            // in Sender.
            var loyal = ((Unit) notification.UserInfo).GetComponent<Loyal>();
            if (loyal == null || loyal.Player == null || !ValidatePlayerForStats(loyal.Player)) return;

            _matchStats[loyal.Player.StatsGroup].UnitsTrained++;
        }

        private void OnEntityKilledNotification(Notification notification)
        {
            var killParameters = (EntityKillParameters) notification.UserInfo;

            if (killParameters.Attacker == null)
            {
                // environmental death
                return;
            }

            // XP is handed out before the stats check, so kills by attackers whose player has no
            // StatsGroup still grant experience.
            EntityKilled(killParameters.XpValue, killParameters.Position, killParameters.Attacker);

            if (killParameters.Attacker.Player == null || !ValidatePlayerForStats(killParameters.Attacker.Player))
            {
                return;
            }

            // Only Unit and Building senders are counted. Any other kind of Entity, or a sender
            // that is not an Entity, adds nothing.
            var sender = notification.Sender as Entity;
            if (sender != null && sender is Unit)
            {
                _matchStats[killParameters.Attacker.Player.StatsGroup].UnitsKilled++;
            }
            else if (sender != null && sender is Building)
            {
                _matchStats[killParameters.Attacker.Player.StatsGroup].BuildingsDestroyed++;
            }
        }

        #endregion

        /// <summary>
        /// Returns false for a null or empty StatsGroup. Otherwise it guarantees that _matchStats
        /// has an entry for the group and returns true, which lets callers index the dictionary
        /// directly afterwards.
        /// </summary>
        private bool ValidatePlayerForStats(Player player)
        {
            if (string.IsNullOrEmpty(player.StatsGroup))
            {
                return false;
            }

            if (!_matchStats.ContainsKey(player.StatsGroup))
            {
                _matchStats[player.StatsGroup] = new MatchStats();
            }

            return true;
        }

        private void EntityKilled(float victimXpValue, Vector2 victimPosition, Loyal attacker)
        {
            // Values with a magnitude below 0.01 are treated as no XP at all.
            if (Math.Abs(victimXpValue) < 0.01) return;

            #region Attacker's XP

            var attackerExperience = attacker.GetComponent<Experienced>();
            if (attackerExperience != null && attackerExperience.CanGainMoreExperience())
            {
                // Worked example: a victim worth 30 XP gives the attacker 30 × 1/3 = 10, leaving
                // 20 to share.
                var attackerPoints = victimXpValue * CalculateExperiencePortionRatioForAttacker(attacker);

                attackerExperience.AddExperiencePoints(attackerPoints);

                // The remainder is reduced only when the attacker actually received its share;
                // otherwise the whole value goes to distribution.
                victimXpValue -= attackerPoints;
            }

            #endregion

            // If there's no more XP to give, stop here.
            if (Math.Abs(victimXpValue) < 0.01)
            {
                return;
            }

            #region Distribution

            // Continuing the example: if the circle yields the attacker plus three allies, each of
            // the four receives 20 / 4 = 5, so the attacker ends with 15.
            var experiencedComponents = GetSurroundingExperienced(victimPosition, attacker);

            // The attacker's component is added when it was not found in range, so it always takes
            // part in the split.
            if (!experiencedComponents.Contains(attackerExperience))
            {
                experiencedComponents.Add(attackerExperience);
            }

            // Apply XP
            var points = victimXpValue / experiencedComponents.Count;
            foreach (var xp in experiencedComponents)
            {
                if (xp == null) continue;

                xp.AddExperiencePoints(points);
            }

            #endregion
        }

        /// <summary>
        /// Fixed ratio; the attacker argument does not affect the result.
        /// </summary>
        private static float CalculateExperiencePortionRatioForAttacker(Loyal attacker)
        {
            return 1f / 3;
        }

        private static List<Experienced> GetSurroundingExperienced(Vector3 position, Loyal attacker)
        {
            // OverlapCircleAll takes a Vector2, so only the x and y of the position matter.
            // Colliders with no Experienced component, or whose component can no longer gain
            // experience, are dropped.
            var experiencedComponents =
                Physics2D.OverlapCircleAll(position, ExperienceDistributionRadius)
                    .Select(x => x.GetComponent<Experienced>()).Where(
                        x => x != null && x.CanGainMoreExperience())
                    .ToList();

            // Units that belong to the attacker only are eligible to receive experience.
            experiencedComponents = experiencedComponents
                .Where(x => x.GetComponent<Loyal>() != null && x.GetComponent<Loyal>().Player == attacker.Player)
                .ToList();

            return experiencedComponents;
        }
    }

    [Serializable]
    public class MatchStats
    {
        public int UnitsTrained = 0;
        public int UnitsKilled = 0;
        public int BuildingsBuilt = 0;
        public int BuildingsDestroyed = 0;
        /// <summary>
        /// readonly fixes only the reference. The Gold and Wood values inside are still incremented
        /// by the deposit handler.
        /// </summary>
        public readonly InGameResources ResourcesCollected = new InGameResources();
    }
}
