/*
 * Bot tactician whose Init queues just one repeating "Attack" order, with GetAttackRequest aiming
 * this bot at the player ChoosePlayerToAttack returns.
 */
using AI.Bot;
using AI.Bot.Tacticians;
using Entities;
using Entities.Buildings;
using Entities.Units;
using UnityEngine;

namespace Level.Order
{
	public class Mission08BrownTactician : Tactician
	{
		protected override void Init()
		{
			PendingOrders.Add(new RepeatingBuildOrderItem("Attack", GetAttackRequest, 320f, 400f, 0f));
		}

		private AI.Bot.Packets.Request GetAttackRequest()
		{
			return new AI.Bot.Packets.Requests.Army.AttackRequest(base.Bot, ChoosePlayerToAttack(), 3);
		}
	}
}
