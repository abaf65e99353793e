/*
 * Inherits all trigger logic from BleedingArrowTrigger, adding only a constructor.
 */
using Entities.Components.Control;

namespace AI.Behaviors.Spells.Micro {
	public class ParalyzingArrowTrigger : BleedingArrowTrigger {
		public ParalyzingArrowTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) {
		}
	}
}
