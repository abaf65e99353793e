/*
 * Flow step that first marks itself started and ended. Then, if a tactician and a player are both
 * set, it queues a single build order on the tactician holding an attack request against Player at
 * Priority.
 */
using AI.Bot.Packets;
using AI.Bot.Packets.Requests.Army;
using AI.Bot.Tacticians;

using UnityEngine;

namespace EventManagement.Flows.AI
{
	public class BotAttackRequestFlowUnit : FlowUnit
	{
		public Tactician BotTactician;
		public Player Player;
		public int Priority;

		protected override void OnExecute()
		{
			Started();
			Ended();

			if (BotTactician == null || Player == null)
				return;

			// The order is named "Attack" followed by this object's name.
			BotTactician.AddPendingOrder(new SingleBuildOrderItem("Attack" + name, new AttackRequest(BotTactician.Bot, Player, Priority),0,0));
		}

		public override void Cleanup()
		{
		}

		public override bool IsDone()
		{
			return !(State == FlowUnitState.None);
		}

		public override bool IsValid()
		{
			return BotTactician != null && Player != null;
		}
	}
}
