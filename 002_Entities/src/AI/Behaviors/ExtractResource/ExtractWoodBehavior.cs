using AI.Bot.Utils.ResourceSearch;
using AI.Commands;
using AI.Commands.Extractive;
using AI.Control;
using Assemblies.Common.Enums;
using Control;
using Entities.Components;
using Entities.Components.Control;
using Placeables;
using Supplies;
using UnityEngine;

namespace AI.Behaviors.ExtractResource {
    /// <summary>
    /// Wood chopping: the worker walks to a tree, chops until full, carries the load to the nearest
    /// depository and comes back. When its tree is cut down it goes on with the closest tree near
    /// the old one, and ends once no tree is left and nothing is carried.
    /// </summary>
    public class ExtractWoodBehavior : AExtractBehavior {
        private Vector3 _lastTreePosition;

        public ExtractWoodBehavior(Commanded commanded) : base(commanded) { }

        // Next to gold mining (10), below attacking a target (13) and above repair (9); 11 is otherwise only the
        // hero's pick-up, which workers do not have.
        public override int Priority { get { return 11; } }

        public override bool UpdateCursor(CursorControl cursorControl, ParameterBag bag) {
            if (!ValidateAction(bag)) return false;
            cursorControl.SetState(CursorState.Chop, ActionState.Positive);
            return true;
        }

        protected override void SetExtractive(Extractive extractive) {
            base.SetExtractive(extractive);
            if (extractive != null) _lastTreePosition = extractive.transform.position;
        }

        protected override void OnStart() {
            // An order aimed at a depository sends the worker there first to drop off its load.
            if (Depository != null) {
                MoveToDepository();
                return;
            }
            if (_lastTreePosition == Vector3.zero) _lastTreePosition = GetEntity().transform.position;
            State = ExtractingState.Undecided;
            NextStep();
        }

        /// <summary>
        /// The tree is gone; the next tree is looked up when the worker heads for wood again.
        /// </summary>
        protected override void OnExtracted() { }

        /// <summary>
        /// Keeps the current tree while it has wood, otherwise takes the closest tree around the
        /// last one. With none left, a worker carrying wood delivers it and an empty one is done.
        /// </summary>
        private bool EnsureValidTree() {
            if (GetExtractive() != null && GetExtractive().Capacity > 0) return true;

            Extractive next = WoodSearch.FindClosest(_lastTreePosition);
            if (next != null && next.Capacity > 0) {
                SetExtractive(next);
                return true;
            }

            if (CollectorIsCarryingResources()) MoveToDepository();
            else Deactivate(DeactivationReason.Success);
            return false;
        }

        protected override Vector3 LeaveDepositoryTowards() {
            return GetExtractive() != null ? GetExtractive().transform.position : _lastTreePosition;
        }

        protected override void MoveToExtractive() {
            if (!EnsureValidTree()) return;
            State = ExtractingState.MovingToExtractive;
            var moveConfig = new AI.Move.ObjectConfig(Extractive.GetComponent<Base>(), 0.2f);
            if (!moveConfig.IsInRange(GetComponent<Base>()))
                SetChild(new MoveCommand(this, moveConfig));
            else
                NextStep();
        }

        protected override void Extract() {
            if (!EnsureValidTree()) return;
            State = ExtractingState.Extracting;
            SetChild(new ChopCommand(this, Extractive));
        }

        protected override EResourceType GetResourceType() { return EResourceType.Wood; }

        public override bool HasCooldown() { return false; }

        /// <summary>
        /// Trees are not selectable, so a tree order shows the ground marker; a depository order
        /// blinks the building.
        /// </summary>
        public override void VisualResponse(ParameterBag parameterBag) {
            var selectable = parameterBag.TargetObject != null ? parameterBag.TargetObject.GetComponent<Selectable>() : null;
            if (selectable != null) selectable.Blink();
            else base.VisualResponse(parameterBag);
        }

        /// <summary>
        /// A tree with no free spot beside it fails the walk at once, and retrying the same tree
        /// would loop without end; the order ends instead, so its owner can choose again.
        /// </summary>
        protected override void OnChildDeactivated(Workflow workflow, DeactivationReason reason) {
            if (workflow is MoveCommand && reason == DeactivationReason.Fail && State == ExtractingState.MovingToExtractive) {
                Deactivate(reason);
                return;
            }
            base.OnChildDeactivated(workflow, reason);
        }

        protected override void OnDeactivated(DeactivationReason reason) {
            _lastTreePosition = Vector3.zero;
            base.OnDeactivated(reason);
        }
    }
}
