/*
 * Keeps one record per gold mine found in the scene and classifies who holds it from nearby
 * buildings and units. The list is filled once at the end of the first frame, classified then, and
 * reclassified every 60 seconds from Update. FindBestGoldmine reads the latest classification to
 * pick the nearest mine not held by the player or an ally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Entities.Buildings.Neutral;
using Entities.Components;
using UnityEngine;
using Utils;
using System.Linq;

namespace AI.Bot.Utils
{
    [RequireComponent(typeof(Maps.Map))]
    public class GoldmineMap : MonoBehaviour
    {
        private readonly List<GoldmineNode> _goldMineNodes = new List<GoldmineNode>();
        /// <summary>
        /// Seconds since the last reclassification, advanced by Update.
        /// </summary>
        private float _updateTime;

        private Maps.Map _map => GetComponent<Maps.Map>();

        public void Start()
        {
            StartCoroutine(_updateMap());
        }

        public IEnumerator _updateMap()
        {
            yield return new WaitForEndOfFrame();
            // Only mines present at this moment are tracked; mines spawned later are never added.
            var goldmines = FindObjectsOfType<GoldMine>();
            foreach (var goldmine in goldmines)
            {
                _goldMineNodes.Add(new GoldmineNode
                {
                    GoldMine = goldmine,
                    Owner = null,
                    Protected = false,
                    Occupied = false
                });
            }
            // Classifies immediately, so Owner reflects the scene without waiting for the first
            // 60-second tick.
            UpdateGoldmines();
        }

        public GoldmineNode FindBestGoldmine(Player player, Vector2 from)
        {
            // Ignores Protected, so a mine guarded by another player's units can still be chosen.
            // Returns null when no mine qualifies.
            return _goldMineNodes.Where(node => !player.IsOwnedOrAlly(node.Owner))
                    .OrderBy(node => Vector2.Distance(node.GoldMine.transform.position, from))
                    .FirstOrDefault();
        }

        public void Update()
        {
            _updateTime += Time.deltaTime;
            // Resetting to zero instead of subtracting 60 drops the overshoot, so refreshes come
            // slightly later than every 60 seconds.
            if (_updateTime > 60)
            {
                UpdateGoldmines();
                _updateTime = 0;
            }
        }

        private void UpdateGoldmines()
        {
            // Destroyed mines compare equal to null under Unity's object equality, so their nodes
            // are dropped here before they are dereferenced.
            _goldMineNodes.RemoveAll(node => node.GoldMine == null);
            foreach (var node in _goldMineNodes)
            {
                UpdateGoldmineNode(node);
            }
        }

        private void UpdateGoldmineNode(GoldmineNode node)
        {
            // All flags are cleared first, so each pass reflects only what surrounds the mine now.
            node.Owner = null;
            node.Protected = false;
            node.Occupied = false;

            // A building within 10 units whose depository accepts gold decides the mine outright:
            // its player owns the mine, the mine counts as occupied and protected, and units are
            // not examined. Only this case sets Occupied.
            var buildings =
                Physics2D.OverlapCircleAll(node.GoldMine.transform.position, 10f, Mask.Building.GetMask());
            for (var b = 0; b < buildings.Length; b++)
            {
                var depository = buildings[b].GetComponent<Depository>();
                if (depository != null &&
                    depository.GetDepositableResources().Contains(Supplies.EResourceType.Gold))
                {
                    node.Owner = depository.GetComponent<Loyal>().Player;
                    node.Protected = true;
                    node.Occupied = true;
                    return;
                }
            }

            // Otherwise, ground or air units within 12 units are reduced to the distinct players
            // of those that have a Loyal component.
            var defenses =
                new List<Collider2D>(Physics2D.OverlapCircleAll(node.GoldMine.transform.position,
                    12f, Mask.GroundOrAirUnit.GetMask()));
            var players = defenses.Where(d => d.GetComponent<Loyal>() != null)
                .Select(d => d.GetComponent<Loyal>().Player).Distinct().ToList();

            if(players.Count == 0)
            {
                node.Protected = false;
                node.Owner = null;
                return;
            }
            
            // Only one protector: he is the new owner
            if (players.Count == 1)
            {
                node.Protected = true;
                node.Owner = players.First();
            }
            else
            {
                // Contested goldmine, protection without owner
                node.Protected = true;
                node.Owner = null;
            }
        }

        private void OnDrawGizmos()
        {
            foreach (var node in _goldMineNodes)
            {
                if (node.Owner != null)
                {
                    // Only owned mines are drawn, as spheres in the owner's army colour.
                    Gizmos.color = node.Owner.GetArmyColor();
                    Gizmos.DrawSphere(node.GoldMine.transform.position, 1.25f);
                }
            }
        }
    }

    public class GoldmineNode
    {
        public GoldMine GoldMine;
        public Player Owner;
        public bool Occupied;
        public bool Protected;
    }
}
