/*
 * Groups one player's units for saving and drives their restoration in passes. The owner is kept
 * by name and matched against the loaded players. Every unit is placed first; then mounts, then
 * summons, are linked by Uid among the newly placed units, which needs all of them to exist.
 * Abilities are set up later, in a separate call that receives the full entity array.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Units;
using JetBrains.Annotations;
using Maps;
using Supplies;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class UnitsSave : IStorable
    {
        [Store]
        [UsedImplicitly]
        public string PlayerName;

        [Store]
        [UsedImplicitly]
        public List<UnitSave> Units = new List<UnitSave>();

        public UnitsSave()
        {
        }

        public UnitsSave(Player player, IEnumerable<Unit> units)
        {
            // With no player the stored name is empty, so on load no owner is matched unless a
            // player has an empty name.
            PlayerName = player != null ? player.PlayerName : string.Empty;
            Units.Clear();
            Units.AddRange(from u in units select new UnitSave(u));
        }

        public List<Entity> OnAwakePlaceUnits(Map map, List<Player> players)
        {
            var newUnits = new List<Entity>();
            var player = players.FirstOrDefault(p => p.PlayerName == PlayerName);

            foreach (var unit in Units)
            {
                var newUnit = unit.PlaceNewUnit(map, player);
                if (newUnit != null)
                {
                    newUnits.Add(newUnit);
                }
            }

            foreach (var unitSave in Units)
            {
                // A unit whose placement failed finds no entity here, and its restore call returns
                // immediately on null.
                unitSave.RestoreMount(newUnits.FirstOrDefault(pu => pu.Uid == unitSave.UniqueIdentifier), newUnits);
            }
            foreach (var unitSave in Units)
            {
                unitSave.RestoreSummons(newUnits.FirstOrDefault(pu => pu.Uid == unitSave.UniqueIdentifier), newUnits);
            }
            return newUnits;
        }

        public void OnStartSetupAbilities(Entity[] entities)
        {
            foreach (var unitSave in Units)
            {
                var newUnit = entities.FirstOrDefault(e => e.Uid == unitSave.UniqueIdentifier);

                if (newUnit != null)
                {
                    unitSave.Abilities.OnStartetupAbilities(newUnit);
                }
            }
        }
    }
}
