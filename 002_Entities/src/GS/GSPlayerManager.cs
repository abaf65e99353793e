/*
 * Keeps the player relation list and the shared color config, and looks players up among its own
 * child objects: by name, the active one, or all of them. AddPlayer gives a player the color
 * config, refuses a second active player and reparents the new one under this object so the child
 * queries find it. Default is a lazily found scene instance that Awake replaces with this
 * component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Configuration;
using Entities.Components;
using JetBrains.Annotations;
using Services;
using UnityEngine;
using UnityEngine.UI;

namespace GS
{
    [Serializable]
    public class GSPlayerRelation
    {
        public GSPlayer PlayerA;
        public GSPlayer PlayerB;
        public Relation Relation;
    }

    public class GSPlayerManager : MonoBehaviour
    {
        [SerializeField] public List<GSPlayerRelation> PlayerRelations = new List<GSPlayerRelation>();
        public ColorConfig ColorConfig;

        private static GSPlayerManager _default;
        public static GSPlayerManager Default {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<GSPlayerManager>();
                }
                return _default;
            }
        }

        public void Awake()
        {
            _default                = this;
        }

        public Player GetPlayerByName(String playerName)
        {
            // GetComponentsInChildren also searches this object itself. FirstOrDefault returns
            // null when no name matches.
            return transform.GetComponentsInChildren<Player>().FirstOrDefault(player => player.PlayerName == playerName);
        }

        public GSPlayer GetActive()
        {
            return transform.GetComponentsInChildren<GSPlayer>().FirstOrDefault(player => player.Active);
        }

        public List<GSPlayer> GetAllPlayers()
        {
            return transform.GetComponentsInChildren<GSPlayer>().ToList();
        }


        public void AddPlayer(Player player)
        {
            player.ColorConfig = ColorConfig;
            // Throws only when the incoming player is active and some child GSPlayer is already
            // active. An inactive player is always accepted.
            if (player.Active && GetActive() != null)
            {
                throw new Exception("Only one player can be set as active. Multiple active players found");
            }

            player.transform.SetParent(transform);
        }
    }

   
}
