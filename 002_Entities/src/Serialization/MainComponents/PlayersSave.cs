/*
 * Holds every player's save plus the saved relations, and applies them on load by matching players
 * by name. Relations are applied to the PlayerManager as a whole, while each Player is set up
 * through its own call.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using JetBrains.Annotations;
using Services;

namespace Serialization.MainComponents
{
    public class PlayersSave : IStorable
    {
        [UsedImplicitly, Store] public List<PlayerSave> Players = new List<PlayerSave>();
        [UsedImplicitly, Store] public List<PlayerRelationSave> PlayerRelations = new List<PlayerRelationSave>();

        public PlayersSave()
        {
        }

        public PlayersSave(IEnumerable<Player> players, IEnumerable<PlayerRelation> playerRelations)
        {
            // Replaces the lists the field initializers created.
            Players = players.Select(p => new PlayerSave(p)).ToList();
            PlayerRelations = playerRelations.Select(pr => new PlayerRelationSave(pr)).ToList();
        }

        public void OnAwakeSetupPlayerManager(PlayerManager playerManager)
        {
            // Existing relations are cleared first, so only saved pairs whose names still resolve
            // are set again.
            playerManager.PlayerRelations.Clear();

            foreach (PlayerRelationSave prs in PlayerRelations)
            {
                Player pA = playerManager.GetPlayerByName(prs.NameA);
                Player pB = playerManager.GetPlayerByName(prs.NameB);
                if (pA != null && pB != null)
                {
                    playerManager.SetRelationBetween(pA, pB, (Relation)prs.Relation);
                }
            }
        }

        public void OnAwakeSetupPlayer(Player player)
        {
            // A player with no saved entry of the same name is left unchanged. If names repeat,
            // the first entry wins.
            PlayerSave ps = Players.FirstOrDefault(p => p.Name == player.PlayerName);
            ps?.OnAwakeSetupPlayer(player);
        }
    }
}
