/*
 * Drives a building's animation and display name through tier upgrades by way of its Animated
 * component. StartTier stores the pending tier and shows the construction group of the state being
 * upgraded from. FinishTier promotes the pending tier to CurrentTier and shows that tier's Idle
 * look. CancelTier leaves CurrentTier as it is and redraws it. OnValidate reapplies the current
 * tier whenever serialized fields change in the editor.
 */
using Animations;
using Entities.Components;
using UnityEngine;

namespace Entities.Buildings.Order
{
    public class Townhall : MainBuilding
    {
        public override void StartTier(string tier)
        {
            InProgressTier = tier;
            // Passing true skips the construction sound, so starting an upgrade is silent here.
            UpdateInProgressTier(true);
        }

        public override void CancelTier()
        {
            UpdateTier();
        }

        public override void FinishTier()
        {
            // CurrentTier must be assigned before UpdateTier runs, because UpdateTier reads it to
            // choose the look.
            CurrentTier = InProgressTier;
            UpdateTier();
        }

        private void UpdateTier()
        {
            var animated = GetComponent<Animated>();
            // Without an Animated component neither the look nor Name changes.
            if (animated == null)
            {
                return;
            }

            switch (CurrentTier)
            {
                case "Townhall":
                // A null tier, as on a fresh building, is treated as the base Townhall: group goes
                // back to Idle and state to Default.
                case null:
                    animated.ResetGroup();
                    animated.ResetToDefaultState();
                    Name = "Townhall";
                    break;
                case "Keep":
                    // Each upgraded tier name is also an animation state, shown in its Idle group;
                    // an unrecognised tier leaves everything unchanged.
                    animated.SetState("Keep", "Idle");
                    Name = "Keep";
                    break;
                case "Castle":
                    animated.SetState("Castle", "Idle");
                    Name = "Castle";
                    break;
            }
        }

        private void UpdateInProgressTier(bool silent = false)
        {
            var animated = GetComponent<Animated>();
            if (animated == null)
            {
                return;
            }

            if (!silent)
            {
                var audioSource = GetComponent<AudioSource>();
                if (audioSource != null && ConstructionClip != null)
                {
                    audioSource.clip = ConstructionClip;
                    audioSource.Play();
                }
            }

            // Construction is shown under the previous tier's state, e.g. a Keep upgrade uses
            // Default/Construction, while Name already shows the target tier.
            switch (InProgressTier)
            {
                case "Keep":
                    animated.ResetGroup();
                    animated.ResetClip();
                    animated.SetState("Default", "Construction");
                    Name = "Keep";
                    break;
                case "Castle":
                    animated.ResetGroup();
                    animated.ResetClip();
                    animated.SetState("Keep", "Construction");
                    Name = "Castle";
                    break;
            }
        }

        public void OnValidate()
        {
            UpdateTier();
        }
    }
}
