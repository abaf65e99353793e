/*
 * Gold-mining form of the extraction cycle: it moves the worker to the mine, runs a MineCommand,
 * and carries gold to a depository, while the base class's state machine sequences these steps.
 * Collisions are turned off by the base during the cycle and restored when this behavior
 * deactivates. An order targeting a depository starts with the deposit trip; otherwise the mine
 * must still have capacity or the behavior fails.
 */
using AI.Commands;
using AI.Commands.Extractive;
using AI.Control;
using AI.Move;
using Assemblies.Common.Enums;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Placeables;
using Supplies;
using UnityEngine;

namespace AI.Behaviors.ExtractResource {
    public class ExtractGoldBehavior : AExtractBehavior {
        public ExtractGoldBehavior(Commanded commanded) : base(commanded) { }

        /// <summary>
        /// This value places it among other behaviors in the priority-ordered walks of
        /// BehaviorConfig.
        /// </summary>
        public override int Priority { get { return 10; } }

        public override bool UpdateCursor(CursorControl cursorControl, ParameterBag bag) {
            if (!ValidateAction(bag)) return false;
            cursorControl.SetState(CursorState.Mine, ActionState.Positive);
            return true;
        }

        /// <summary>
        /// The mine needs positive Capacity and a Placeable; otherwise the behavior fails and the
        /// calling step stops.
        /// </summary>
        private bool EnsureValidDestination() {
            if (GetExtractive() != null && GetExtractive().Capacity > 0 && GetExtractive().GetComponent<Placeable>() != null) return true;
            Deactivate(DeactivationReason.Fail);
            return false;
        }

        /// <summary>
        /// Depository is set here only when ResolveParameterBag received a depository target.
        /// </summary>
        protected override void OnStart() {
            if (Depository != null) {
                MoveToDepository();
                return;
            }
            State = ExtractingState.Undecided;
            if (EnsureValidDestination()) NextStep();
        }

        /// <summary>
        /// Keeps cycling while the living worker still carries resources; otherwise it ends
        /// successfully.
        /// </summary>
        protected override void OnExtracted() {
            Entity entity = GetEntity();
            if (entity != null && entity.IsAlive && entity.GetComponent<ResourceCollector>().IsCarryingResources())
                return;
            Deactivate(DeactivationReason.Success);
        }

        protected override Vector3 LeaveDepositoryTowards() {
            return Extractive == null ? Vector3.zero : Extractive.transform.position;
        }

        private Vector3 LeaveMineTowards() {
            return Depository == null ? Vector3.zero : Depository.transform.position;
        }

        /// <summary>
        /// The move targets the mine's CircleBase with a zero offset and 0.2f as the last
        /// ObjectConfig argument; when already in range, NextStep goes straight on to Extract.
        /// </summary>
        protected override void MoveToExtractive() {
            if (!EnsureValidDestination()) return;
            State = ExtractingState.MovingToExtractive;
            var moveConfig = new AI.Move.ObjectConfig(Extractive.GetComponent<CircleBase>(), new Vector2(0, 0), 0.2f);
            if (!moveConfig.IsInRange(GetComponent<Base>()))
                SetChild(new MoveCommand(this, moveConfig));
            else
                NextStep();
        }

        protected override void Extract() {
            if (!EnsureValidDestination()) return;
            State = ExtractingState.Extracting;
            SetChild(new MineCommand(this, LeaveMineTowards(), Extractive));
        }

        protected override EResourceType GetResourceType() { return EResourceType.Gold; }

        public override bool HasCooldown() { return false; }

        /// <summary>
        /// Without an extractive, as after Extracted has cleared it, the worker heads to a
        /// depository instead.
        /// </summary>
        protected override void OnCapacityNotReached() { if (HasExtractive()) MoveToExtractive(); else MoveToDepository(); }

        /// <summary>
        /// Blinks the mine if the bag has one, otherwise the target object.
        /// </summary>
        public override void VisualResponse(ParameterBag parameterBag) {
            GameObject obj = parameterBag.Extractive != null
                ? parameterBag.Extractive.gameObject
                : parameterBag.TargetObject.gameObject;
            obj.GetComponent<Selectable>().Blink();
        }

        /// <summary>
        /// Restores collisions before the base resets State and Depository.
        /// </summary>
        protected override void OnDeactivated(DeactivationReason reason) {
            GetEntity().GetComponent<Base>().SetIgnoreCollisions(false);
            base.OnDeactivated(reason);
        }
    }
}
