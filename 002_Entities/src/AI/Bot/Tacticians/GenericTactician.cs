/*
 * Tactician that only schedules attacks. Each configured single attack becomes a one-shot entry
 * aimed at its fixed player. An attack order with a positive range start adds a repeating entry
 * that picks its target through ChoosePlayerToAttack whenever it fires, at random intervals drawn
 * from the range.
 */
using System.Collections.Generic;
using AI.Bot.Configs;
using Assemblies.Common.Enums;
using Maps;
using Maps.Components;
using UnityEngine;
using Random = UnityEngine.Random;

namespace AI.Bot.Tacticians
{
    public class GenericTactician : Tactician
    {
        public AttackOrder AttackOrder;

        public List<SingleAttackOrder> SingleAttackOrders = new List<SingleAttackOrder>();



        protected override void Init()
        {
            int index = 0;
            foreach (var order in SingleAttackOrders)
            {
                index++;
                // The request is built here, so the target is fixed at setup; the entry is added
                // directly rather than through AddPendingOrder, so AttackTime is measured from
                // tactician time zero.
                PendingOrders.Add(new SingleBuildOrderItem("PendingOrder"+index, GetAttackRequest(order.Player), order.AttackTime, order.TimeOffset));
            }
            // A range start of zero or less disables the repeating attack; index continues from
            // the single attacks so ids stay distinct.
            if (AttackOrder != null && AttackOrder.AttackRangeStart > 0)
            { index++;
                // Passing the method group means each firing builds a fresh request against
                // whichever player is chosen at that moment.
                PendingOrders.Add(new RepeatingBuildOrderItem("PendingOrder" + index, GetAttackRequest,
                    AttackOrder.AttackRangeStart, AttackOrder.AttackRangeEnd, AttackOrder.TimeOffset));
            }
        }

        private Packets.Request GetAttackRequest(Player player)
        {
            return new Packets.Requests.Army.AttackRequest(Bot, player, 3);
        }
        private Packets.Request GetAttackRequest()
        {
           return new Packets.Requests.Army.AttackRequest(Bot, ChoosePlayerToAttack(), 3);
        }
    }

    [System.Serializable]
    public class AttackOrder
    {
        /// <summary>
        /// The range limits are seconds between repeated attacks, passed to Random.Range.
        /// </summary>
        public float TimeOffset;
        public float AttackRangeStart;
        public float AttackRangeEnd;
    }

    [System.Serializable]
    public class SingleAttackOrder
    {
        public float TimeOffset;
        public float AttackTime;
        public Player Player;
    }
}
