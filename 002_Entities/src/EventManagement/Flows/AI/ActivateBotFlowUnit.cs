/*
 * Flow step that enables or disables each listed bot, and its Tactician, according to Enabled. It
 * starts and ends in the same call. It counts as done once its state leaves None, and as valid
 * when any bot is set.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Assemblies.Common.Enums;

using AI.Bot;
using AI.Bot.Tacticians;

namespace EventManagement.Flows.AI
{
	public class ActivateBotFlowUnit : FlowUnit
	{
		public List<Bot> Bots = new List<Bot>();
		public bool Enabled = true;

		protected override void OnExecute()
		{
			foreach (var bot in Bots)
			{
				if (bot == null)
					continue;

				bot.enabled = Enabled;

				var tactician = bot.GetComponent<Tactician>();
				if (tactician != null)
				{
					tactician.enabled = Enabled;
				}
			}

			Started();
			Ended();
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
			return Bots.Any(b => b != null);
		}

	}
}
