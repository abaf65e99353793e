/*
 * Asset, created from Unity's asset menu, that registers PickupBehavior under its full type name.
 * It adds no extra setup to created behaviors.
 */
using System;
using System.Collections.Generic;
using AI.Behaviors.Configs;
using UnityEngine;

namespace AI.Behaviors
{
	[CreateAssetMenu(menuName = "Behaviors/Pickup")]
	public class PickupBehaviorConfig : LabeledBehaviorConfig
	{
		public PickupBehaviorConfig()
		{
		}

		public override Dictionary<string, Type> GetBehaviorTypes()
		{
			var nameToType = new Dictionary<string, Type>();
			// Type.ToString gives the namespace-qualified name, which here is
			// AI.Behaviors.PickupBehavior.
			nameToType.Add(typeof(PickupBehavior).ToString(), typeof(PickupBehavior));
			return nameToType;
		}

		protected override void SetupBehavior(ABehavior behavior)
		{
		}
	}
}
