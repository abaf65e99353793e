/*
 * A neutral gold mine that dies when Extracted is called. It tracks how recently its occupants
 * changed, switches its animation group by occupancy, and plays a global sound once its remaining
 * gold drops below 2000.
 */
using Entities.Components;
using JetBrains.Annotations;
using Services;
using UnityEngine;
using Supplies;
using Configuration;

namespace Entities.Buildings.Neutral {
    public class GoldMine : Building {
        private const int LowThreshold = 2000;

        private float _containment;

        private bool _full;

        public bool IsFull {
            get { return _full; }
        }

        [UsedImplicitly]
        public void Extracted() {
            Die();
        }

        public override void OnEntityContainmentChange() {
            _full = true;

            // _full ends true only when this change comes more than 0.3 s after the previous one;
            // faster changes leave it false.
            if (_containment > Time.timeSinceLevelLoad - 0.3f) {
                _full = false;
            }

            _containment = Time.timeSinceLevelLoad;

            Animated animated = GetComponent<Animated>();

            if (animated == null) {
                return;
            }

            var groups = animated.GetSupportedGroups("Default");


            if (groups.Count == 2) {
                animated.SetState(animated.CurrentState, groups[ContainedEntities.Count == 0 ? 0 : 1]);
            }
        }


        [UsedImplicitly]
        public void OnExtractiveDecrement(int decrement)
        {
            var extractive = GetComponent<Extractive>();
            // Treats Capacity as the value after the decrement, so the sound fires only on the
            // crossing: 2010 minus 20 leaves 1990, where 1990 + 20 >= 2000 and 1990 < 2000.
            if (extractive != null && extractive.Capacity + decrement >= LowThreshold && extractive.Capacity < LowThreshold)
            {
                var player = PlayerManager.Default.GetActive();
                GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.MineIsLow, player.Race);
            }
        }
    }

}
