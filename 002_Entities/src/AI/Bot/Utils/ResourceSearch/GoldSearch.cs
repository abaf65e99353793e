/*
 * Pairs each main building's depository with a gold mine in reach, and finds the Mine-tagged
 * object nearest to a point.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using Supplies;
using UnityEngine;
using Dependencies;
using Entities.Components;
using Utils;

namespace AI.Bot.Utils.ResourceSearch
{
    public class GoldSearch : AResourceSearch
    {
        public GoldSearch(Player player) : base(player)
        {
        }

        public override Dictionary<Depository, Extractive> GetPosessedExtractives()
        {
            // The dictionary is rebuilt from scratch on each call and returned as the same
            // instance, so a caller's reference changes with the next call.
            PossesedExtractives.Clear();
            var mainBuildings = Player.GetBuildings(DependencyTag.MainBuilding);
            foreach (var mainBuilding in mainBuildings)
            {
                var mine =
                    Physics2D.OverlapCircle(mainBuilding.transform.position, 12, Mask.GoldMine.GetMask());
                if (mine == null)
                    continue;
                PossesedExtractives.Add(mainBuilding.GetComponent<Depository>(),
                    mine.GetComponent<Extractive>());
            }

            return PossesedExtractives;
        }

        public override Extractive Search(Vector2 around)
        {
            var possibleExtractives = new List<Extractive>();
            // Search ignores the player and ownership. It takes the nearest Mine-tagged object
            // that has an Extractive, or null when there is none.
            var mines = GameObject.FindGameObjectsWithTag("Mine");
            foreach (var mine in mines)
            {
                if (mine.GetComponent<Extractive>() != null)
                    possibleExtractives.Add(mine.GetComponent<Extractive>());
            }

            return possibleExtractives.OrderBy(extractive => Vector2.Distance(around, extractive.transform.position))
                .FirstOrDefault();
        }
    }
}
