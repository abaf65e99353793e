/*
 * Plays an animation clip or sets an animation state on one unit. A state, if given, takes
 * precedence over a clip and ends the unit at once. A clip reports through Performed and ends the
 * unit through the Ended callback handed to SetClip, unless it loops. Skipping applies the end
 * result immediately and raises Performed itself.
 */
using Animations;
using Entities.Components;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows.Expressive
{
    public class AnimateFlowUnit : FlowUnit
    {
        [Tooltip("Unit to animate"), SerializeField]
        public UnitFlowData UnitData;
        [Tooltip("Animation to run"), SerializeField]
        public string Animation;
        [Tooltip("Loop animation"), SerializeField]
        public bool Loop;
        [Tooltip("Or animation state to set"), SerializeField]
        public string AnimatedState;

        protected override void OnExecute()
        {
            var unit = UnitData != null ? UnitData.GetUnit(false) : null;
            var animated = unit != null ? unit.GetComponent<Animated>() : null;

            if (!string.IsNullOrEmpty(AnimatedState) && animated != null)
            {
                animated.SetState(AnimatedState, "Idle");
                Started();
                Ended();
            }
            else if (!string.IsNullOrEmpty(Animation) && animated != null)
            {
                animated.ResetToDefaultState();
                // Performed and Ended are passed as clip callbacks, so a non-looping clip ends
                // this unit when the Animated component calls them.
                animated.SetClip(Animation, Loop, Performed, Ended);
                Started();
                // A looping clip is left running and the unit ends right away.
                if (Loop)
                {
                    Ended();
                }
            }
            else
            {
                // With no Animated component, the unit starts and ends at once so it still
                // becomes done.
                Started();
                Ended();
            }
        }

        public override void Cleanup()
        {

        }

        public override bool IsDone()
        {
            return State == FlowUnitState.Done;
        }

        public override bool IsSkippable()
        {
            return true;
        }

        protected override void OnSkip()
        {
            Started();
            var unit = UnitData != null ? UnitData.GetUnit(false) : null;
            var animated = unit != null ? unit.GetComponent<Animated>() : null;
            if (!string.IsNullOrEmpty(Animation) && animated != null)
            {
                animated.ResetToDefaultState();
                // On skip the clip is set without looping and finished at once, and the state is
                // then applied as well, so both fields take effect.
                animated.SetClip(Animation, false);
                animated.FinishClip();
            }
            if (!string.IsNullOrEmpty(AnimatedState) && animated != null)
            {
                animated.SetState(AnimatedState, "Idle");
            }
            // Performed is raised with a trigger built here named Perform, so listeners still get
            // it when the clip is skipped.
            Performed(new AnimationClipTrigger(null, "Perform", 0));
            Ended();
        }

        public override bool IsValid()
        {
            return base.IsValid() && UnitData != null && (!string.IsNullOrEmpty(AnimatedState) || !string.IsNullOrEmpty(Animation));
        }
    }
}
