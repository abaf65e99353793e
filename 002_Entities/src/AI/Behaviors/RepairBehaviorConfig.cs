/*
 * Asset, created from Unity's asset menu, that registers RepairBehavior under its full type name.
 * It adds no extra setup to created behaviors.
 */
using System;
using System.Collections.Generic;
using AI.Behaviors.Configs;
using UnityEngine;

namespace AI.Behaviors
{
	[CreateAssetMenu(menuName = "Behaviors/Repair")]
	public class RepairBehaviorConfig : LabeledBehaviorConfig
	{
		public RepairBehaviorConfig()
		{
		}

		public override Dictionary<string, Type> GetBehaviorTypes()
		{
			var nameToType = new Dictionary<string, Type>();
			// Keyed by the full type name AI.Behaviors.RepairBehavior.
			nameToType.Add(typeof(RepairBehavior).ToString(), typeof(RepairBehavior));
			return nameToType;
		}

		protected override void SetupBehavior(ABehavior behavior)
		{
		}
	}
}
