/*
 * Bot tactician that queues one repeating "Attack" order through AddPendingOrder, with
 * GetAttackRequest aiming this bot at ChoosePlayerToAttack's choice.
 */
using AI.Bot;
using AI.Bot.Tacticians;
using Entities;
using Entities.Units;

namespace Level.Order
{
	public class TestChaosTactician : Tactician
	{
		protected override void Init()
		{
			AddPendingOrder(new RepeatingBuildOrderItem("Attack", GetAttackRequest, 100f, 120f, 0f));
		}

		private AI.Bot.Packets.Request GetAttackRequest()
		{
			return new AI.Bot.Packets.Requests.Army.AttackRequest(base.Bot, ChoosePlayerToAttack(), 3);
		}
	}
}
