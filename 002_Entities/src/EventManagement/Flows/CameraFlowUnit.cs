/*
 * Points the main camera at a unit, at a placeholder or along a fly-by path, and can lock player
 * input while the flow runs. Execution resets the auto camera, snaps to and follows the unit,
 * moves to the placeholder, starts the fly-by and ends at once. Cleanup resets the camera again
 * and unblocks input only if this unit blocked it. Skipping jumps straight to the final position.
 */
using EventManagement.Data;
using UnityEngine;
using Utils;

namespace EventManagement.Flows
{
    public class CameraFlowUnit : FlowUnit
    {
        public UnitFlowData UnitData;
        public FlowPlaceholder Placeholder;
        public bool LockCamera = true;

        public bool FlyBy;
        public FlowPlaceholder FlyByFrom;
        public FlowPlaceholder FlyByTo;
        public float FlyByTime;


        private bool _didBlockInput;

        protected override void OnExecute()
        {
            MainCamera.Default.ResetAutoCamera();
            if (UnitData != null)
            {
                var unit = UnitData.GetUnit(false);
                if (unit != null)
                {
                    MainCamera.Default.SetOnPosition(unit.transform.position, false);
                    MainCamera.Default.SetFollowingObject(unit);
                }
            }
            // The placeholder is applied after the unit, so with both set the camera is last
            // positioned on the placeholder.
            if (Placeholder != null)
            {
                MainCamera.Default.SetOnPosition(Placeholder.transform.position, true);
            }

            if (FlyBy)
            {
                // Without FlyByFrom, the fly-by starts from where the camera is now; FlyByTo must
                // be set whenever FlyBy is on.
                Vector3 flyByFrom = FlyByFrom != null ? FlyByFrom.transform.position : MainCamera.Default.transform.position;
                MainCamera.Default.FlyOver(flyByFrom, FlyByTo.transform.position, FlyByTime);
            }

            // Input is blocked only if it is not blocked already, and _didBlockInput records that,
            // so Cleanup unblocks only input this unit blocked.
            if (LockCamera && !InputManager.InputBlocked)
            {
                _didBlockInput = true;
                InputManager.BlockInput();
            }
            Started();
            Ended();
        }

        public override bool IsSkippable()
        {
            return true;
        }

        protected override void OnSkip()
        {
            Started();
            MainCamera.Default.ResetAutoCamera();
            var unit = UnitData != null ? UnitData.GetUnit(false) : null;
            if (unit != null)
            {
                MainCamera.Default.SetOnPosition(unit.transform.position, true);
            }
            if (Placeholder != null)
            {
                MainCamera.Default.SetOnPosition(Placeholder.transform.position, true);
            }
            // Order matters here: the fly-by end overrides the placeholder, which overrides the
            // unit. Skipping sets no following object and blocks no input.
            if (FlyBy)
            {
                MainCamera.Default.SetOnPosition(FlyByTo.transform.position, true);
            }
            Ended();
        }

        protected override void OnSkipInProgress()
        {
            OnSkip();
        }

        public override void Cleanup()
        {
            MainCamera.Default.ResetAutoCamera();
            if (_didBlockInput)
            {
                _didBlockInput = false;
                InputManager.UnblockInput();
            }
        }

        public override bool IsDone()
        {
            return State == FlowUnitState.Done;
        }
    }
}
