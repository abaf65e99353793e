/*
 * Plays one keyed dialog line for a unit and ends when the overlay reports that the line has
 * finished. While a cut scene is active, the line is shown as a cut-scene dialog; otherwise it
 * appears as a bubble over the unit or in the unit panel. Each path keeps the returned coroutine
 * so that a skip can cancel it. For a bubble using the unit's own audio, muted unit sounds are
 * switched on for the line and switched off again in Cleanup, tracked by _didUnsupressUnitSounds.
 */
using Entities.Components.Audio;
using Entities.Components.Control;
using Entities.Units;
using EventManagement.Data;

using UnityEngine;

namespace EventManagement.Flows {
    public class TalkFlowUnit : FlowUnit {
        [SerializeField]
        public string DialogKey;

        [SerializeField]
        public bool ShowTextBubble;

        [SerializeField]
        public bool UseGlobalAudio;

        public UnitFlowData UnitData;

        public UnitFlowData TurnToUnit;

        private bool _didUnsupressUnitSounds;
        private Unit _unit;

        private Coroutine _coroutine;

        protected override void OnExecute() {
            Started();

            // The speaker is turned toward TurnToUnit's position before talking; without
            // TurnToUnit nothing turns.
            var target = TurnToUnit != null ? TurnToUnit.GetUnit() : null;
            if (target != null) {
                UnitData.GetUnit().GetComponent<Entities.Components.Animated>().SetDirectionTowards(target.transform.position);
            }

            _didUnsupressUnitSounds = false;
            var dialog = GetComponent<Flow>().GetDialog(DialogKey);
            _unit = UnitData.GetUnit();

            if (UI.UIOverlay.Default.IsCutSceneActive()) {
                _coroutine = UI.UIOverlay.Default.ShowCutSceneDialog(_unit, dialog.Text, dialog.Clip, 0.1f, _dialogueFinished);
            }
            else if (ShowTextBubble) {
                if (UseGlobalAudio == false && _unit != null) {
                    var unitAudible = _unit.GetComponent<AAudible>();

                    if (unitAudible != null && unitAudible.AreSoundsSupressed) {
                        _didUnsupressUnitSounds = true;
                        unitAudible.SupressSounds(false);
                    }
                }

                _coroutine = UI.UIOverlay.Default.ShowUnitBubbleDialog(_unit, dialog.Text, dialog.Clip, UseGlobalAudio, 0.1f, _dialogueFinished);
            }
            else {
                _coroutine = UI.UIOverlay.Default.ShowUnitPanelDialog(_unit, dialog.Text, dialog.Clip, 0.1f, _dialogueFinished);
            }
        }


        /// <summary>
        /// The overlay calls this once the line is done; it hides the cut-scene dialog and
        /// completes the step.
        /// </summary>
        private void _dialogueFinished() {
            UI.UIOverlay.Default.HideCutSceneDialog();
            Ended();
        }


        public override bool IsSkippable() {
            return true;
        }

        /// <summary>
        /// When skipped before it starts, the step just passes through both states without showing
        /// anything.
        /// </summary>
        protected override void OnSkip() {
            Started();
            Ended();
        }


        /// <summary>
        /// On a mid-line skip, the running dialog coroutine is cancelled and a bubble speaker is
        /// silenced before the step ends.
        /// </summary>
        protected override void OnSkipInProgress() {
            Started();

            if (_coroutine != null) {
                UI.UIOverlay.Default.CancelTalkingDialogs(_coroutine);
            }

            if (ShowTextBubble && !UseGlobalAudio && _unit != null) {
                var unitAudible = _unit.GetComponent<UnitAudible>();
                if (unitAudible != null) {
                    unitAudible.StopSpeaking();
                }
            }

            Ended();
        }


        public override void Cleanup() {
            _coroutine = null;

            if (_didUnsupressUnitSounds && _unit != null) {
                var unitAudible = _unit.GetComponent<AAudible>();

                if (unitAudible != null) {
                    unitAudible.SupressSounds(true);
                }

                _didUnsupressUnitSounds = false;
            }
        }


        public override bool IsDone() {
            return State == FlowUnitState.Done;
        }


        /// <summary>
        /// A missing key, an unknown dialog, a dialog without an audio clip, or no UnitData makes
        /// the step invalid.
        /// </summary>
        public override bool IsValid() {
            if (string.IsNullOrEmpty(DialogKey))
                return false;

            var dialog = GetComponent<Flow>().GetDialog(DialogKey);

            return dialog != null && dialog.Clip != null && UnitData != null;
        }
    }
}
