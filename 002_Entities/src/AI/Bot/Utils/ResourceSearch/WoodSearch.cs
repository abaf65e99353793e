/*
 * Finds a tree for the player's wood gathering by casting rays from each wood depository and
 * keeping the hit tree nearest to its depository.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Buildings;
using Entities.Components;
using Supplies;
using UnityEngine;
using Assemblies.Common.Enums;
using Dependencies;
using Entities.Buildings.Neutral;
using Entities.Buildings.Order;
using Object = UnityEngine.Object;
using Utils;

namespace AI.Bot.Utils.ResourceSearch
{
    public class WoodSearch : AResourceSearch
    {
        public WoodSearch(Player player) : base(player)
        {
        }

        public override Dictionary<Depository, Extractive> GetPosessedExtractives()
        {
            return PossesedExtractives;
        }

        public override Extractive Search(Vector2 around)
        {
            Extractive bestExtractive = null;
            // This is compared against squared distances, so a tree counts only when it lies
            // within 10 units of its depository. Hits farther out, up to the 15-unit ray length,
            // are ignored.
            var bestDistance = 100f;
            var depositories = Player.GetDepositories(EResourceType.Wood);
            foreach (var depository in depositories)
            {
                var candidate = FindClosest(depository.transform.position);
                if (candidate == null) continue;
                var distance = (depository.transform.position - candidate.transform.position).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestExtractive = candidate;
                }
            }

            return bestExtractive;
        }

        /// <summary>
        /// Static buffer shared by all WoodSearch instances and cleared at the start of each
        /// FindClosest call.
        /// </summary>
        private static List<Extractive> _extractives = new List<Extractive>();

        public static Extractive FindClosest(Vector3 position)
        {
            _extractives.Clear();
            var vectors = DirectionsVectors.Instance.GetVectors();
            foreach (var vector in vectors)
            {
                // Casts one 15-unit ray per direction vector. Each ray reports only the first
                // forest collider it meets, so trees behind it are not seen.
                var tree = Physics2D.Raycast(position, vector, 15, Mask.Forest.GetMask());
                if (tree.collider != null)
                {
                    _extractives.Add(tree.collider.GetComponent<Extractive>());
                }
            }

            // Takes the nearest of the hit trees by squared distance, or null when no ray hit
            // anything.
            var closest = _extractives.OrderBy(extractive => (position - extractive.transform.position).sqrMagnitude)
                .FirstOrDefault();
            return closest;
        }
    }
}
