/*
 * Routes a resource search to the searcher registered for its type, built for one player. Only
 * Wood and Gold are registered; any other type makes the dictionary indexer throw
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using AI.Bot.Utils.ResourceSearch;
using Entities.Buildings.Neutral;
using Supplies;
using UnityEngine;
using Utils;

namespace AI.Bot.Utils
{
    public class ResourceFinder
    {
        private readonly Dictionary<EResourceType, IResourceSearch> _resourceSearchers =
            new Dictionary<EResourceType, IResourceSearch>();

        public ResourceFinder(Player player)
        {
            _resourceSearchers.Add(EResourceType.Wood, new WoodSearch(player));
            _resourceSearchers.Add(EResourceType.Gold, new GoldSearch(player));
        }

        public Extractive Search(EResourceType eResourceType, Vector2 position)
        {
            return _resourceSearchers[eResourceType].Search(position);
        }
    }
}
