/*
 * Cyclic worker behavior that shuttles a resource between an Extractive and an owned Depository,
 * driven by a small state machine. NextStep reads State and starts the next child workflow: a
 * MoveCommand, a DepositCommand or whatever the subclass's Extract starts. When that child
 * finishes, OnChildDeactivated calls NextStep again, so the states cycle from undecided through
 * moving and depositing or extracting and back. Subclasses decide how to reach and work the
 * extractive and what follows an extraction; the Extractive and Depository fields are shared
 * across those steps, and the extracted callback is attached and removed through SetExtractive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Control;
using AI.Commands;
using Assemblies.Common.Enums;
using Entities.Components;
using Entities.Components.Control;
using Supplies;
using UnityEngine;

namespace AI.Behaviors.ExtractResource {
    public abstract class AExtractBehavior : ABehavior {
        protected ResourceCollector Collector;
        protected Depository Depository;

        protected Extractive Extractive;
        protected ExtractingState State;

        /// <summary>
        /// A ResourceCollector is required on the entity, and the group perform mode is fixed at
        /// construction.
        /// </summary>
        protected AExtractBehavior(Commanded commanded) : base(commanded) {
            Collector = RequireComponent<ResourceCollector>();
            Perform = Abilities.AbilityPerform.Group;
        } 

        public override bool IsCyclic() { return true; }

        protected override void OnStart() { NextStep(); }

        /// <summary>
        /// An extractive in the bag decides alone: valid only if it yields this behavior's
        /// resource. Otherwise the target must be a Depository that accepts this resource and
        /// belongs to this entity's player, and the collector must already carry some of it.
        /// </summary>
        public override BehaviorValidation ValidateAction(ParameterBag parameterBag) {
            if (parameterBag == null) return new BehaviorValidation(Error.InvalidTarget);
            Extractive extractive = parameterBag.Extractive;
            if (extractive != null) return extractive.ResourceType == GetResourceType()
                ? new BehaviorValidation(Error.None)
                : new BehaviorValidation(Error.InvalidTarget);
            if (parameterBag.TargetObject == null) return new BehaviorValidation(Error.InvalidTarget);
            Depository depository = parameterBag.TargetObject.GetComponent<Depository>();
            if (Collector != null && depository != null && Collector.GetResourceCarrying(GetResourceType()) > 0 &&
                RequireComponent<Loyal>().Player.EvaluateRelationship(depository.GetComponent<Loyal>()) ==
                Relation.Owned && depository.GetDepositableResources().Contains(GetResourceType()))
                return new BehaviorValidation(Error.None);
            return new BehaviorValidation(Error.InvalidTarget);
        }

        /// <summary>
        /// Stores the ordered extractive and depository; SetExtractive also moves the extracted
        /// callback onto the new extractive.
        /// </summary>
        public override void ResolveParameterBag(ParameterBag parameterBag) {
            if (parameterBag.Extractive != null) SetExtractive(parameterBag.Extractive);
            if (parameterBag.TargetObject != null && parameterBag.TargetObject.GetComponent<Depository>() != null)
                Depository = parameterBag.TargetObject.GetComponent<Depository>();
        }

        /// <summary>
        /// Takes the first hit, in hit order, that is an Extractive or a selectable Depository,
        /// checking Extractive first within a hit; no match gives an empty bag, which
        /// ValidateAction rejects.
        /// </summary>
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount) {
            for (int index = 0; index < hitCount; ++index) {
                Extractive extractive = hits[index].collider.GetComponent<Extractive>();
                if (extractive != null) return new ParameterBag {Extractive = extractive};
                Depository depository = GetHitSelectableComponent<Depository>(hits[index]);
                if (depository != null) return new ParameterBag {TargetObject = depository.GetEntity()};
            }
            return new ParameterBag();
        }

        protected bool CollectorIsCarryingResources() { return Collector.GetResourceCarrying(GetResourceType()) > 0; }
        protected bool HasExtractive() { return Extractive != null; }
        protected Extractive GetExtractive() { return Extractive; }

        /// <summary>
        /// Unsubscribes from the previous extractive before replacing it, so only the current
        /// extractive calls Extracted; passing null just clears it.
        /// </summary>
        protected virtual void SetExtractive(Extractive extractive) {
            if (Extractive != null) ResetExtractive();
            Extractive = extractive;
            if (extractive == null) return;
            Extractive.AddExtractedDelegate(Extracted);
        }

        private void ResetExtractive() {
            Extractive.RemoveExtractedDelegate(Extracted);
            Extractive = null;
        }

        /// <summary>
        /// OnExtracted runs while Extractive is still set, and the callback is removed afterwards;
        /// State returns to Undecided so the next step decides afresh.
        /// </summary>
        protected virtual void Extracted(Extractive extractive) {
            State = ExtractingState.Undecided;
            OnExtracted();
            ResetExtractive();
        }

        /// <summary>
        /// Sorts the given list in place by distance from this entity and returns the nearest; an
        /// empty list gives null.
        /// </summary>
        private Depository GetClosestBuilding(List<Depository> depositories) {
            if (depositories.Count == 0) return null;
            depositories.Sort((depositoryA, depositoryB) =>
                Vector3.Distance(depositoryA.transform.position, GetEntity().transform.position)
                    .CompareTo(Vector3.Distance(depositoryB.transform.position, GetEntity().transform.position)));
            return depositories.First();
        }

        /// <summary>
        /// Falls back to the player's nearest depository for this resource; when there is none the
        /// behavior fails.
        /// </summary>
        private bool EnsureValidDepository() {
            if (Depository == null) Depository = GetClosestDepository();
            if (Depository == null) Deactivate(DeactivationReason.Fail);
            return Depository != null;
        }

        private Depository GetClosestDepository() {
            return GetClosestBuilding(RequireComponent<Loyal>().Player.GetDepositories(GetResourceType()));
        }

        private void DepositOrExtract() {
            // Cleared so that every trip from here looks up the depository closest to the
            // worker's current position; an ordered depository is kept for the trip it starts.
            Depository = null;
            if (Collector.HasReachedCapacity(GetResourceType())) {
                MoveToDepository();
            }else {
                OnCapacityNotReached();
            }
        }

        protected virtual void OnCapacityNotReached() { MoveToExtractive(); }

        protected abstract void OnExtracted();
        protected abstract Vector3 LeaveDepositoryTowards();
        
        /// <summary>
        /// Clears the state and depository so a restart begins undecided and looks up its
        /// depository again.
        /// </summary>
        protected override void OnDeactivated(DeactivationReason reason) {
            State = ExtractingState.Undecided;
            Depository = null;
            base.OnDeactivated(reason);
        }

        /// <summary>
        /// A successful child advances the cycle; a failed move resets to Undecided and retries
        /// from the decision step; any other outcome ends this behavior with the same reason unless
        /// it is already being deactivated.
        /// </summary>
        protected override void OnChildDeactivated(Workflow workflow, DeactivationReason reason) {
            if (reason == DeactivationReason.Success)
                NextStep();
            else if (workflow is MoveCommand && reason == DeactivationReason.Fail) {
                State = ExtractingState.Undecided;
                NextStep();
            }
            else if (!ToBeDeactivated()) Deactivate(reason);
        }

        /// <summary>
        /// Undecided and Extracting choose between depositing and extracting, MovingToDepository
        /// deposits, MovingToExtractive extracts, and Depositing heads back to the extractive; for
        /// gold, collisions are ignored before every step.
        /// </summary>
        protected void NextStep() {
            if (ToBeDeactivated()) return;
            switch (State) {
                case ExtractingState.Undecided:
                    if (GetResourceType() == EResourceType.Gold)
                        GetEntity().GetComponent<Placeables.Base>().SetIgnoreCollisions(true);
                    DepositOrExtract();
                    break;
                case ExtractingState.MovingToDepository:
                    if (GetResourceType() == EResourceType.Gold)
                        GetEntity().GetComponent<Placeables.Base>().SetIgnoreCollisions(true);
                    Deposit();
                    break;
                case ExtractingState.MovingToExtractive:
                    if (GetResourceType() == EResourceType.Gold)
                        GetEntity().GetComponent<Placeables.Base>().SetIgnoreCollisions(true);
                    Extract();
                    break;
                case ExtractingState.Depositing:
                    if (GetResourceType() == EResourceType.Gold)
                        GetEntity().GetComponent<Placeables.Base>().SetIgnoreCollisions(true);
                    MoveToExtractive();
                    break;
                case ExtractingState.Extracting:
                    if (GetResourceType() == EResourceType.Gold)
                        GetEntity().GetComponent<Placeables.Base>().SetIgnoreCollisions(true);
                    DepositOrExtract();
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// When already in range, NextStep runs at once and, with State now MovingToDepository,
        /// deposits.
        /// </summary>
        protected void MoveToDepository() {
            if (!EnsureValidDepository()) return;
            State = ExtractingState.MovingToDepository;
           

            var moveConfig = new AI.Move.ObjectConfig(Depository.GetComponent<Placeables.CircleBase>());
            if (!moveConfig.IsInRange(GetComponent<Placeables.Base>())) {
                if (moveConfig.IsSatisfiable(GetComponent<Placeables.Base>())) {                    
                    SetChild(new MoveCommand(this, moveConfig));
                }
                else if (!ToBeDeactivated()){
                    Debug.LogErrorFormat("AExtractBehavior - deactivating - cannot satisfy move command: {0}", moveConfig);
                    Deactivate(DeactivationReason.Fail);
                }
            }
            else
                NextStep();
        }

        protected abstract void MoveToExtractive();

        protected abstract void Extract();

        /// <summary>
        /// The DepositCommand is given the point the subclass wants the worker to leave towards
        /// after depositing.
        /// </summary>
        private void Deposit() {
            if (!EnsureValidDepository()) return;
            State = ExtractingState.Depositing;
            SetChild(new DepositCommand(this, LeaveDepositoryTowards(), Depository));
        }

        protected abstract EResourceType GetResourceType();
    }
}
