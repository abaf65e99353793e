/*
 * Switches the main building's look and name between the Citadel, Stronghold and Fortress tiers.
 * StartTier records the tier being built and shows its construction animation silently. CancelTier
 * falls back to the current tier, and FinishTier promotes the in-progress tier to current; both
 * then reapply the tier through UpdateTier.
 */
using Abilities;
using Configuration.Product;
using Entities.Buildings.Order;
using Entities.Components;
using UnityEngine;

namespace Entities.Buildings.Chaos {
    public class Citadel : MainBuilding {
            

        public override void StartTier(string tier) {
            InProgressTier = tier;
            UpdateInProgressTier(true);
        }

        public override void CancelTier() {
            UpdateTier();
        }

        public override void FinishTier() {
            CurrentTier = InProgressTier;
            UpdateTier();
        }


        private void UpdateTier() {
            Animated animated = GetComponent<Animated>();

            if (animated == null) {
                return;
            }

            // Null and "Citadel" reset to the default look. Any other unknown tier leaves the
            // animation and name unchanged.
            switch (CurrentTier) {
                case "Citadel":
                case null:
                    animated.ResetGroup();
                    animated.ResetToDefaultState();
                    Name = "Citadel";
                    break;
                case "Stronghold":
                    animated.SetState("Stronghold", "Idle");                    
                    Name = "Stronghold";
                    break;
                case "Fortress":
                    animated.SetState("Fortress", "Idle");                                        
                    Name = "Fortress";
                    break;
            }
        }

        private void UpdateInProgressTier(bool silent = false) {
            Animated animated = GetComponent<Animated>();

            if (animated == null) {
                return;
            }

            // The clip is skipped when silent is set, which is what StartTier requests.
            if (!silent) {
                AudioSource audioSource = GetComponent<AudioSource>();

                if (audioSource != null && ConstructionClip != null) {
                    audioSource.clip = ConstructionClip;
                    audioSource.Play();
                }
            }            

            switch (InProgressTier) {
                // Each construction state is drawn from the tier being upgraded from: Stronghold
                // builds on the Default group, and Fortress builds on the Stronghold group.
                case "Stronghold":
                    animated.ResetGroup();
                    animated.ResetClip();
                    animated.SetState("Default", "Construction");                                        
                    Name = "Stronghold";
                    break;
                case "Fortress":
                    animated.ResetGroup();
                    animated.ResetClip();
                    animated.SetState("Stronghold", "Construction");                                        
                    Name = "Fortress";
                    break;
            }
        }

        /// <summary>
        /// Unity calls this after inspector edits, so changing CurrentTier previews the matching
        /// look in the editor.
        /// </summary>
        public void OnValidate() {
            UpdateTier();
        }
    }
}
