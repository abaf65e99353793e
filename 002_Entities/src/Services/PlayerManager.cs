/*
 * Holds the players as child components of one manager object, plus a directed table of relations
 * for each ordered pair. Awake publishes the static Default, fills missing pairs as Neutral and
 * drops stale entries, then lets a saved game apply its player state when the menu context has
 * one. Queries treat a player with itself as Owned, and a pair with no entry or a null player as
 * Neutral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Configuration;
using UI.GameMenu.Components;
using UnityEngine;

namespace Services
{
    /// <summary>
    /// One directed entry: Relation is how PlayerA stands toward PlayerB, and the reverse direction
    /// is a separate entry.
    /// </summary>
    [Serializable]
    public class PlayerRelation
    {
        public Player PlayerA;
        public Player PlayerB;
        public Relation Relation;
    }

    public class PlayerManager : MonoBehaviour
    {
        [SerializeField]
        public List<PlayerRelation> PlayerRelations = new List<PlayerRelation>();

        public ColorConfig ColorConfig;

        private static PlayerManager _default;
        public static PlayerManager Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<PlayerManager>();
                }
                return _default;
            }
        }

        public void Awake()
        {
            _default = this;
            ConsolidateRelations();
            if (MenuContext.Default != null && MenuContext.Default.HasGameSave)
            {
                MenuContext.Default.PlayersSave.OnAwakeSetupPlayerManager(this);
            }
        }

        /// <summary>
        /// For every ordered pair, self-pairs included, adds a Neutral entry if none exists, then
        /// removes entries whose players are null or no longer children. Example: with players X
        /// and Y the table ends with X→X, X→Y, Y→X and Y→Y, and relations already set keep their
        /// value.
        /// </summary>
        public void ConsolidateRelations()
        {
            var allPlayers = GetAllPlayers();
            foreach (var playerA in allPlayers)
            {
                foreach (var playerB in allPlayers)
                {
                    if (!PlayerRelations.Any(x => x.PlayerA == playerA && x.PlayerB == playerB))
                    {
                        PlayerRelations.Add(new PlayerRelation { PlayerA = playerA, PlayerB = playerB, Relation = Relation.Neutral });
                    }
                    if (!PlayerRelations.Any(x => x.PlayerB == playerA && x.PlayerA == playerB))
                    {
                        PlayerRelations.Add(new PlayerRelation { PlayerA = playerB, PlayerB = playerA, Relation = Relation.Neutral });
                    }
                }
            }
            PlayerRelations.RemoveAll(x => x.PlayerA == null || x.PlayerB == null || !allPlayers.Contains(x.PlayerA) || !allPlayers.Contains(x.PlayerB));
        }

        public Player GetPlayerByName(string playerName)
        {
            // Player lookups search this object and its children; GetComponentsInChildren without
            // arguments skips inactive GameObjects.
            return GetComponentsInChildren<Player>().FirstOrDefault(player => player.PlayerName == playerName);
        }

        public Player GetActive()
        {
            return GetComponentsInChildren<Player>().FirstOrDefault(player => player.Active);
        }

        public List<Player> GetAllPlayers()
        {
            return GetComponentsInChildren<Player>().ToList();
        }

        public void AddPlayer(Player player)
        {
            player.ColorConfig = ColorConfig;
            // The check runs before reparenting, so an active player is refused when another
            // active player is already a child.
            if (player.Active && GetActive() != null)
            {
                throw new Exception("Only one player can be set as active. Multiple active players found");
            }
            player.transform.SetParent(transform);
            // Consolidation must come after reparenting, because it only sees players that are
            // already children.
            ConsolidateRelations();
        }

        public Relation GetRelationBetween(Player playerA, Player playerB)
        {
            if (playerA == null || playerB == null)
            {
                return Relation.Neutral;
            }

            // Identity is tested first, so self-pair entries are never consulted.
            if (playerA == playerB)
            {
                return Relation.Owned;
            }

            // Linear scan; the first matching directed entry wins.
            foreach (var playerRelation in PlayerRelations)
            {
                if (playerRelation.PlayerA == playerA && playerRelation.PlayerB == playerB)
                {
                    return playerRelation.Relation;
                }
            }
            return Relation.Neutral;
        }

        public Relation GetRelationBetweenActiveAnd(Player playerB)
        {
            return GetRelationBetween(GetActive(), playerB);
        }

        /// <summary>
        /// Sets one direction only; for a mutual relation, call it again with the players swapped.
        /// </summary>
        public void SetRelationBetween(Player playerA, Player playerB, Relation relation)
        {
            var playerRelation = PlayerRelations.FirstOrDefault(x => x.PlayerA == playerA && x.PlayerB == playerB);
            if (playerRelation != null)
            {
                playerRelation.Relation = relation;
            }
            else
            {
                PlayerRelations.Add(new PlayerRelation { PlayerA = playerA, PlayerB = playerB, Relation = relation });
            }
        }

        public bool IsOwnedOrAlly(Player playerA, Player playerB)
        {
            return IsOwned(playerA, playerB) || GetRelationBetween(playerA, playerB) == Relation.Ally;
        }

        public bool IsAlly(Player playerA, Player playerB)
        {
            return GetRelationBetween(playerA, playerB) == Relation.Ally;
        }

        public bool IsOwned(Player playerA, Player playerB)
        {
            return playerA == playerB;
        }

        public bool IsHostile(Player playerA, Player playerB)
        {
            if (playerA == playerB)
            {
                return false;
            }

            // Only the A-to-B entry counts, so B may be Enemy toward A while A is Neutral toward
            // B.
            return GetRelationBetween(playerA, playerB) == Relation.Enemy;
        }

        public List<Player> GetEnemiesOfActive()
        {
            // Uses only the active player's outgoing entries, so a player who is Enemy toward the
            // active one but not the reverse is left out.
            return GetPlayersRelations(GetActive(), Relation.Enemy).Select(relation => relation.PlayerB).ToList();
        }

        public List<PlayerRelation> GetPlayersRelations(IPlayer player, Relation relation)
        {
            return PlayerRelations.Where(playerRelation => playerRelation.PlayerA.Equals(player) && playerRelation.Relation == relation).ToList();
        }
    }
}
