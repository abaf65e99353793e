/*
 * A door that, once opened, moves to the ground sorting layer, stops blocking sight and disables
 * its base collider; it never shows an outline. This state is applied at start if the door is
 * already open, or when an animation trigger named "Trigger" fires.
 */
using UnityEngine;
using Animations;
using Placeables;
using Placeables.Components;
using Utils;

namespace Objects
{
    public class HiddenDoors : Openable
    {
        protected override void OnStart()
        {
            base.OnStart();
            if (Opened)
                UpdateState();
        }

        protected override void AnimationTrigger(AnimationClipTrigger trigger)
        {
            if (trigger.Name == "Trigger")
                UpdateState();
        }

        public override bool ShouldOutline()
        {
            return false;
        }

        private void UpdateState()
        {
            GetComponent<SpriteRenderer>().sortingLayerName = RenderingLayer.OnGround.SortingLayerName();

            Base baseComponent = GetComponent<Base>();
            // The sight blocker is turned off before the collider check, so it is disabled even on
            // objects without a base collider.
            if (GetComponent<SightBlocker>() != null)
                GetComponent<SightBlocker>().enabled = false;
            if (baseComponent == null || baseComponent.BaseCollider == null)
                return;
            baseComponent.DisableCollider();
        }
    }
}
