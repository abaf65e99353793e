using System;
using Control;
using Entities;
using Entities.Components;
using Supplies;
using AI.Behaviors;
using JetBrains.Annotations;
using Maps;
using UnityEngine;
using AI.Control;
using Animations;

namespace AI.Commands.Extractive
{
    /// <summary>
    /// Chops wood from an extractive through animation triggers until the collector is full or the
    /// tree is gone.
    /// </summary>
    public class ChopCommand : AExtractiveCommand
    {
        /// <summary>
        /// How much a single swing takes time
        /// </summary>
        public static float ChopSpeed = 1.0f;

        /// <summary>
        /// Multiplies the collect per second value by the value
        /// </summary>
        public static float CollectionSpeedMultiplayer = 1.0f;
        /// <summary>
        /// Same reference as the base Extractive; the direction lookup uses it.
        /// </summary>
        private readonly Supplies.Extractive _extractive;

        private float _chopTime;

        public ChopCommand(ABehavior behavior, Supplies.Extractive extractive) : base(behavior, extractive)
        {
            _extractive = extractive;
        }

        protected override void OnStart()
        {
            if (Extractive == null)
            {
                Deactivate(DeactivationReason.Fail);
                return;
            }

            //Look at the tree, we chop on it
            var direction = (Vector2) (_extractive.transform.position - RequireComponent<Entity>().transform.position);
            RequireComponent<Animated>().SetDirectionFromVector(direction.normalized);

            //Start chopping
            RequireComponent<Animated>().SetClip(Collector.GetResourceConfig(EResourceType.Wood).Animation, true, OnChop, ChopSpeed);
        }

        protected override void OnUpdate()
        {
            // Counts fixed steps, whatever the real frame time. Without a chop for over 3 s after
            // the tree is gone, the command ends.
            _chopTime += Time.fixedDeltaTime;
            if (Extractive == null && _chopTime > 3) //The tree might be null because we have already chopped it down
            {
                Deactivate(DeactivationReason.Success);
            }
        }

        private void OnChop(AnimationClipTrigger trigger)
        {
            // Resets on every trigger, so the 3 s timeout counts from the last trigger of any
            // kind.
            _chopTime = 0.0f;

            if (trigger.Name != "Perform")
            {
                return;
            }

            Commanded.SendMessage("OnDidChop", SendMessageOptions.DontRequireReceiver);

            if (Extractive == null || Extractive.transform == null)
            {
                Deactivate(DeactivationReason.Success);
                return;
            }

            //Determine how much wood can be chopped
            var resourceConfig = Collector.GetResourceConfig(EResourceType.Wood);
            // Per swing the amount is capped by what is left; CollectPerSecond 10 with multiplier
            // 1.5 gives 15, or less if the tree holds less.
            var wood = Math.Min(Extractive.Capacity, Mathf.RoundToInt(resourceConfig.CollectPerSecond * CollectionSpeedMultiplayer));

            //Store in the inventory
            Collector.AddResourceCarrying(EResourceType.Wood, wood);

            // Deactivating does not return; the swing still takes wood from the tree below.
            if (Collector.HasReachedCapacity(EResourceType.Wood))
            {
                Deactivate(DeactivationReason.Success);
            }

            //Decrement from the extractive
            if (Extractive == null)
            {
                Deactivate(DeactivationReason.Success);
                return;
            }
            Extractive.Decrement(wood);

            //There is no wood anymore in the tree, we chopped it down.
            if (Extractive.Capacity == 0)
            {
                if (Extractive != null) if (Extractive.Capacity == 0)
                {
                    // Removes the tree from the map once it is empty, so other units stop
                    // targeting it.
                    Map.Default.Delete(Extractive.GetComponent<Placeable>());
                }

                Deactivate(DeactivationReason.Success);
            }
        }

        protected override void OnDeactivated(DeactivationReason reason)
        {
            RequireComponent<Animated>().ResetClip();
        }
    }
}
