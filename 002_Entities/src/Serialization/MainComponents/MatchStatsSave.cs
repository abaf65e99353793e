/*
 * Copies one player's match counters to and from a flat, storable form, splitting the collected
 * resources into separate wood and gold fields.
 */
using JetBrains.Annotations;
using Services;

namespace Serialization.MainComponents
{
    public class MatchStatsSave : IStorable
    {
        [UsedImplicitly, Store] public string PlayerName;
        [UsedImplicitly, Store] public int UnitsTrained;
        [UsedImplicitly, Store] public int UnitsKilled;
        [UsedImplicitly, Store] public int BuildingsBuilt;
        [UsedImplicitly, Store] public int BuildingsDestroyed;
        [UsedImplicitly, Store] public int WoodCollected;
        [UsedImplicitly, Store] public int GoldCollected;

        public MatchStatsSave()
        {
        }

        /// <summary>
        /// Reads only the name from the player; every number comes from matchStats.
        /// </summary>
        public MatchStatsSave(Player player, MatchStats matchStats)
        {
            PlayerName = player.PlayerName;
            UnitsTrained = matchStats.UnitsTrained;
            UnitsKilled = matchStats.UnitsKilled;
            BuildingsBuilt = matchStats.BuildingsBuilt;
            BuildingsDestroyed = matchStats.BuildingsDestroyed;
            WoodCollected = matchStats.ResourcesCollected.Wood;
            GoldCollected = matchStats.ResourcesCollected.Gold;
        }

        /// <summary>
        /// Builds a new MatchStats from the stored counters. PlayerName is not copied into the
        /// result.
        /// </summary>
        public MatchStats GetStoredMatchStats()
        {
            MatchStats result = new MatchStats
            {
                UnitsTrained = UnitsTrained,
                UnitsKilled = UnitsKilled,
                BuildingsBuilt = BuildingsBuilt,
                BuildingsDestroyed = BuildingsDestroyed
            };
            // Resources are assigned after the initializer, on the ResourcesCollected that the new
            // object already holds.
            result.ResourcesCollected.Wood = WoodCollected;
            result.ResourcesCollected.Gold = GoldCollected;
            return result;
        }
    }
}
