/*
 * Fires when the caster's energy ratio is below its health ratio divided by 1.5, e.g. health 0.9
 * gives a threshold of 0.6, so energy 0.5 fires and 0.7 does not.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using JetBrains.Annotations;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly]
	public class ManaConversionTrigger : ABehaviorTrigger {
		public ManaConversionTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) {
		}

		protected override TriggerResponse OnCheckTrigger() {
			var canCast = GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
			if (!canCast) {return CreateResponse(false);}
			
			var healthy = Commanded.GetComponent<Healthy>();
			var energized = Commanded.GetComponent<Energized>();
			return CreateResponse(energized.EnergyAttribute.Ratio <
			                      healthy.HealthAttribute.Ratio / 1.5f);
		}
	}
}
