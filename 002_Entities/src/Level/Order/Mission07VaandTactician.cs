/*
 * Bot tactician whose Init queues one repeating "Attack" order, with GetAttackRequest aiming this
 * bot at the player ChoosePlayerToAttack returns.
 */
using AI.Bot;
using AI.Bot.Tacticians;
using Entities;
using Entities.Units;

namespace Level.Order
{
	public class Mission07VaandTactician : Tactician
	{
		protected override void Init()
		{
			PendingOrders.Add(new RepeatingBuildOrderItem("Attack", GetAttackRequest, 420f, 420f, 0f));
		}

		private AI.Bot.Packets.Request GetAttackRequest()
		{
			return new AI.Bot.Packets.Requests.Army.AttackRequest(base.Bot, ChoosePlayerToAttack(), 3);
		}
	}
}
