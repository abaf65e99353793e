/*
 * Activates for an idle entity whose Backpacker exists and is not full, when an item within pickup
 * radius passes the behavior's own validation. The first such item found goes to the behavior in
 * the parameter bag.
 */
using Entities.Components;
using Entities.Components.Control;
using Placeables.Components;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Triggers {
  public class PickupTrigger : ABehaviorTrigger {
    private readonly float _pickupRadius;
    /// <summary>
    /// The overlap query fills at most these six slots, so only six item colliders are considered
    /// per check.
    /// </summary>
    private readonly Collider2D[] _itemsInRange = new Collider2D[6];

    public PickupTrigger(Commanded commanded, ABehavior behavior, float pickupRadius) : base(commanded, behavior) {
      _pickupRadius = pickupRadius;
    }

    protected override TriggerResponse OnCheckTrigger() {
      if (Commanded.IsBusy()) {
        return CreateResponse(false);
      }
      
      var backpacker = Commanded.GetComponent<Backpacker>();

      if (backpacker == null || backpacker.IsFull()) {
        return CreateResponse(false);
      }
      
      var hitCount = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, _pickupRadius, _itemsInRange, Mask.Item.GetMask());
      
      for (var i = 0; i < hitCount; i++) {
        var pickable = _itemsInRange[i].GetComponent<Pickable>();

        // Colliders on the item layer without a Pickable are skipped.
        if (pickable == null) {
          continue;
        }

        var parameterBag = new ParameterBag {
          PickableObject = pickable
        };

        if (GetBehavior().ValidateAction(parameterBag)) {
          return CreateResponse(true, parameterBag);
        }
      }
      
      return CreateResponse(false);
    }
  }
}
