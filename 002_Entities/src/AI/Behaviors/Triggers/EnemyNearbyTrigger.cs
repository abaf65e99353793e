/*
 * Activates when the entity is idle and its Attacker finds a best target, passing that target's
 * Target object to the behavior in the parameter bag.
 */
using Entities.Components.Control;

namespace AI.Behaviors.Triggers {
  public class EnemyNearbyTrigger : ABehaviorTrigger {
    public EnemyNearbyTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) { }

    protected override TriggerResponse OnCheckTrigger() {
      if (Commanded.IsBusy()) {
        return CreateResponse(false);
      }
      
      var target = Commanded.GetComponent<Entities.Components.Attacker>().FindBestTarget();

      if (target == null) {
        return CreateResponse(false);
      }
      
      var parameterBag = new ParameterBag {
        TargetObject = target.Target
      };

      return CreateResponse(true, parameterBag);
    }
  }
}
