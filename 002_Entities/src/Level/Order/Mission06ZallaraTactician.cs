/*
 * Bot tactician whose Init queues a single repeating "Attack" order, with GetAttackRequest aiming
 * this bot at the player ChoosePlayerToAttack returns.
 */
using AI.Bot;
using AI.Bot.Tacticians;
using Entities;
using Entities.Units;

namespace Level.Order
{
	public class Mission06ZallaraTactician : Tactician
	{
		protected override void Init()
		{
			PendingOrders.Add(new RepeatingBuildOrderItem("Attack", GetAttackRequest, 416.5f, 466.55f, 0f));
		}

		private AI.Bot.Packets.Request GetAttackRequest()
		{
			return new AI.Bot.Packets.Requests.Army.AttackRequest(base.Bot, ChoosePlayerToAttack(), 3);
		}
	}
}
