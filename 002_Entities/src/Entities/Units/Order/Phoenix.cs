/*
 * Phoenix unit whose trait follows its form. The Bio form adds MagicImmune, Flame and Frost remove
 * it, and any other form leaves it as it is. Start applies the trait for the current form. While
 * the Phoenix is hurt, not yet Bio and not morphing, each Update queues a transform-to-Bio task.
 */
using Configuration;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using UnityEngine;

namespace Entities.Units.Order
{
	public class Phoenix : Unit
	{
		private Morphable _morphable;
		private Commanded _commanded;
		private Healthy _healthy;

		protected override void Start()
		{
			_morphable = GetComponent<Morphable>();
			_healthy = GetComponent<Healthy>();
			_commanded = GetComponent<Commanded>();
			base.Start();

			Morphed(_morphable.Form);
		}

		public void Update()
		{
			// The Value is read as a percentage-like number, so a Value of 100 or more counts as
			// full health and queues nothing.
			if (_healthy.HealthAttribute.Value >= 100 || _morphable.Form == "Bio" || _morphable.IsMorphing)
				return;
			var bt = new Abilities.Response.BehaviorTask(_commanded.GetBehavior("TransformBehaviorBio"),
				new AI.ParameterBag());
			_commanded.QueueFluentTask(bt);
		}

		public void Morphed(string form)
		{
			switch (form)
			{
				case "Bio":
					AddTrait(EntityTrait.MagicImmune);
					break;
				case "Flame":
				case "Frost":
					RemoveTrait(EntityTrait.MagicImmune);
					break;
			}
		}
	}
}
