/*
 * Base for per-resource searches owned by one player. Subclasses find an Extractive near a point
 * and report which depository is paired with which extractive through the protected
 * PossesedExtractives dictionary.
 */
using System;
using System.Collections.Generic;
using Entities;
using Entities.Components;
using Supplies;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AI.Bot.Utils.ResourceSearch
{
    public abstract class AResourceSearch : IResourceSearch
    {
        public readonly Player Player;
        protected Dictionary<Depository, Extractive> PossesedExtractives = new Dictionary<Depository, Extractive>();

        public abstract Dictionary<Depository, Extractive> GetPosessedExtractives();

        public abstract Extractive Search(Vector2 around);

        public AResourceSearch(Player player)
        {
            Player = player;
        }

        public Player GetPlayer()
        {
            return Player;
        }
    }
}
