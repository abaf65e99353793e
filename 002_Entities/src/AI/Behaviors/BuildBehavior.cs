/*
 * Drives a unit through placing one building. It pays the product cost up front, walks to the
 * site, checks the spot again and starts a child build command, then waits for a
 * construction-ended notification before swapping the finished construction for the real building.
 * Progress is a small state machine: NextStep picks the next step from _state, and each child
 * command reports back through OnChildDeactivated, which calls NextStep again on success. The
 * parameter bag stored before start is shared by every step and carries position, direction,
 * product, shadow id and, once it exists, the construction. OnDeactivated does the cleanup,
 * refunding and destroying the unfinished construction unless the reason is success.
 */
using System;
using System.Linq;
using AI.Commands;
using AI.Control;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using UI.BottomPanel.MessagesPanel;
using Configuration;
using Configuration.Product;
using Control;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Maps;
using Services;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using Placeables;
using Placeables.Components;

namespace AI.Behaviors
{
    public class BuildBehavior : ABehavior
    {
        /// <summary>
        /// The behavior is marked as a single perform, and HasCooldown reports no cooldown.
        /// </summary>
        public BuildBehavior(Commanded commanded) : base(commanded)
        {
            Perform = Abilities.AbilityPerform.Single;
        }

        public override bool HasCooldown()
        {
            return false;
        }

        /// <summary>
        /// Hits are ignored; only the clicked position goes into the bag, and the rest of the bag
        /// is filled elsewhere before ResolveParameterBag stores it.
        /// </summary>
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return new ParameterBag(position);
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            _parameters = parameterBag;
        }

        /// <summary>
        /// Throws when the bag's product is missing or is not a BuildingProduct, so callers must
        /// set Product before validating.
        /// </summary>
        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            BuildingProduct buildingProduct = parameterBag.Product as BuildingProduct;
            if (buildingProduct == null) throw new System.Exception("Provided product is null or not an instance of BuildingProduct");

            return ValidateBuildPosition(Commanded, parameterBag.Position, buildingProduct);
        }

        /// <summary>
        /// Set by ResolveParameterBag and read by every later step, so it must be resolved before
        /// OnStart runs.
        /// </summary>
        private ParameterBag _parameters;

        /// <summary>
        /// State function for deciding which step of the behaviour is the next one.
        /// </summary>
        protected override void OnStart()
        {
            // _refund is raised before paying so that any later failure gives the cost back; it
            // drops to false only when payment fails, which keeps OnDeactivated from refunding
            // money that was never taken.
            _refund = true;
            if (!GetComponent<Loyal>().Player.Pay(_parameters.GetProduct<BuildingProduct>().Cost))
            {
                _refund = false;
                var loyal = Commanded.GetComponent<Loyal>();
                // The error message is shown only for the active player, so failures of other
                // players' units stay silent.
                if (loyal != null && loyal.Player != null && loyal.Player.Active)
                {
                    NotificationCenter.Default.PostNotification("MessageContainer.ShowMessageNotification", this,
                        CreateErrorMessage(Error.InsufficientResources));
                }

                Deactivate(DeactivationReason.Fail);
                return;
            }

            // A bag that already names a construction skips moving and building and goes straight
            // to waiting for that construction to end.
            _state = _parameters.TargetObject == null ? BuildState.Undecided : BuildState.Constructing;
            NextStep();
        }

        private void MoveToConstruction()
        {
            // The state is set to Moving before the move starts, so the NextStep called after the
            // move, or directly when already in range, goes on to StartConstruction.
            _state = BuildState.Moving;

            // The default reach is 3; a grid-confined prefab uses half of its shorter side
            // instead, so a 4 by 6 footprint gives a reach of 2.
            float interractDistance = 3f;
            var gridConfined = _parameters.GetProduct<BuildingProduct>().Prefab.GetComponent<GridConfined>();
            if (gridConfined != null)
            {
                interractDistance = Math.Min(gridConfined.Size.Width, gridConfined.Size.Height) / 2f;
            }

            Debug.DrawLine(Commanded.transform.position, _parameters.Position, Color.gray, 3f);
            var areaConfig = new AreaConfig(_parameters.Position, interractDistance);
            // When the unit is already inside the area, no MoveCommand is created and the next
            // step runs at once.
            if (!areaConfig.IsInRange(GetComponent<Base>(), 0f))
            {
                SetChild(new MoveCommand(this, areaConfig));
            }
            else
            {
                NextStep();
            }
        }

        /// <summary>
        /// True while the cost has been paid and may still be given back on deactivation.
        /// </summary>
        private bool _refund;

        private void StartConstruction()
        {
            // The spot is checked again on arrival because it may have been taken while the unit
            // was walking there.
            var validation = ValidateBuildPosition(Commanded, _parameters.Position,
                _parameters.GetProduct<BuildingProduct>());
            if (!validation)
            {
                var loyal = Commanded.GetComponent<Loyal>();
                if (loyal != null && loyal.Player != null && loyal.Player.Active)
                {
                    NotificationCenter.Default.PostNotification("MessageContainer.ShowMessageNotification", this,
                        CreateErrorMessage(validation.Error));
                }

                Deactivate(DeactivationReason.Fail);
                return;
            }

            _state = BuildState.Constructing;
            // The placement shadow is removed now, and its id cleared, so OnDeactivated and
            // OnDismiss do not post the removal a second time.
            if (_parameters.BuildingShadowId != null)
            {
                NotificationCenter.Default.PostNotification("BuildingShadow.RemoveNotification", this,
                    _parameters.BuildingShadowId);
                _parameters.BuildingShadowId = null;
            }

            // The task stays locked while building and is unlocked again in OnConstructionEnded.
            GetCommanded().LockCurrentTask = true;
            SetChild(new BuildCommand(this, _parameters.GetProduct<BuildingProduct>(), _parameters.Direction,
                _parameters.Position));
        }

        private void WaitForConstuctionToComplete()
        {
            // Only the notification registers the next step, and NextStep throws when called in
            // this state, so leaving it depends on OnConstructionEnded.
            _state = BuildState.WaitingOnConstratuionToEnd;
            NotificationCenter.Default.AddObserver(OnConstructionEnded, "BuildingConstruction.ConstructionEndedNotification");
        }

        /// <summary>
        /// Each step sets _state itself, so a call here always moves from the current state to the
        /// next one.
        /// </summary>
        private void NextStep()
        {
            switch (_state)
            {
                case BuildState.Undecided:
                    MoveToConstruction();
                    break;
                case BuildState.Moving:
                    StartConstruction();
                    break;
                case BuildState.Constructing:
                    WaitForConstuctionToComplete();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// If child workflow was suceesfull, move to the next step, else deactivate. 
        /// </summary>
        /// <param name="workflow"></param>
        /// <param name="reason"></param>
        protected override void OnChildDeactivated(Workflow workflow, DeactivationReason reason)
        {
            if (reason == DeactivationReason.Success)
            {
                // Only a BuildCommand child yields a construction; a finished MoveCommand just
                // advances the state.
                var build = workflow as BuildCommand;
                if (build != null)
                {
                    _parameters.TargetObject = build.Construction;
                }

                NextStep();
            }
            else
            {
                Deactivate(reason);
            }
        }

        /// <summary>
        /// Behavior desactivation, check whether the underlying construction actually exists,
        /// if so and success reason is passed, the construction is replaced by the newly built
        /// building. Otherwise the cost is refunded and the unfinished construction is destroyed.
        /// </summary>
        /// <param name="reason"></param>
        protected override void OnDeactivated(DeactivationReason reason)
        {
            // The construction-ended observer is dropped first so a late notification cannot
            // deactivate the behavior again.
            NotificationCenter.Default.RemoveObserver(OnConstructionEnded, null);
            if (_parameters.BuildingShadowId != null)
            {
                NotificationCenter.Default.PostNotification("BuildingShadow.RemoveNotification", this,
                    _parameters.BuildingShadowId);
                _parameters.BuildingShadowId = null;
            }

            // No construction means the unit never got to build, so the only thing to undo is the
            // payment.
            var construction = _parameters.GetTargetObject<BuildingConstruction>();
            if (construction == null)
            {
                if (_refund)
                {
                    Commanded.GetComponent<Loyal>().Player.Refund(_parameters.Product.Cost);
                }

                return;
            }

            // A builder still inside the construction is let out towards the position of its first
            // queued task, or towards the zero vector when it has none.
            if (construction.ContainsEntity(Commanded.GetEntity()))
            {
                BuildingUtils.ExitBuildingTowards(construction, Commanded.GetEntity(), GetExitDirection());
            }

            // Hitpoints are read before the construction is removed so the new building can start
            // with the same health.
            var hp = construction.GetComponent<Healthy>().CurrentHitpoints;

            if (reason == DeactivationReason.Success)
            {
                // The shortcut groups and the selection are captured before the construction dies,
                // so the player keeps them on the new building.
                var shortcut = SelectionManager.Default.GetShortcutGroups(construction.GetComponent<Selectable>());
                var selected = construction.GetComponent<Selectable>().IsSelected();
                construction.gameObject.SendMessage("Died", SendMessageOptions.DontRequireReceiver);
                Map.Default.Delete(construction.GetComponent<GridConfined>());
                var building = _parameters.GetProduct<BuildingProduct>().Create(null) as Building;
                if (building != null)
                {
                    building.GetComponent<Animated>().SetDirection(_parameters.Direction);
                    building.GetComponent<Animated>().ResetClip();
                    Map.Default.Place(building, _parameters.Position, true);
                    building.GetComponent<Loyal>().SetPlayer(Commanded.GetComponent<Loyal>().Player);
                    var healthy = building.GetComponent<Healthy>();
                    // Hitpoints are carried over only when positive and different; for example, a
                    // construction at 350 and a new building at 500 gives a change of -150.
                    if (hp > 0 && hp != healthy.CurrentHitpoints)
                    {
                        healthy.ChangeHitpoints(hp - healthy.CurrentHitpoints, false);
                    }

                    foreach (var shortcutGroup in shortcut)
                    {
                        SelectionManager.Default.AddToShortcutGroup(building.GetComponent<Selectable>(), shortcutGroup);
                    }

                    if(selected)
                    {
                        SelectionManager.Default.SelectSingle(building.GetComponent<Selectable>());
                    }

                    // The ability panel is refreshed only when the active player owns the builder.
                    if (PlayerManager.Default.GetActive().IsOwned(Commanded.GetComponent<Loyal>()))
                    {
                        NotificationCenter.Default.PostNotification("AbilityGroupManager.RefreshAbilitiesNotification", null);
                    }
                }
            }
            else
            {
                if (_refund)
                {
                    Commanded.GetComponent<Loyal>().Player.Refund(_parameters.Product.Cost);
                }

                // On any non-success end the cost is refunded if paid, and the reference is
                // cleared before the unfinished construction is damaged.
                if (_parameters.TargetObject != null)
                {
                    var oldUnfinished = _parameters.TargetObject;
                    _parameters.TargetObject = null;
                    oldUnfinished.ChangeHp(-1000000);
                }
            }
        }

        private void OnConstructionEnded(Notification notification)
        {
            // Every construction in the game posts this notification, so only the one this
            // behavior started is handled.
            if (_parameters.TargetObject == null || notification.Sender as Entity != _parameters.TargetObject)
            {
                return;
            }

            GetCommanded().LockCurrentTask = false;
            // Success maps to a successful end, destruction to a failure, and cancellation or any
            // other value to a forced end.
            switch ((ConstructionEndedResult) notification.UserInfo)
            {
                case ConstructionEndedResult.Sucessfull:
                    Deactivate(DeactivationReason.Success);
                    break;
                case ConstructionEndedResult.Cancelled:
                    Deactivate(DeactivationReason.Forced);
                    break;
                case ConstructionEndedResult.Destroyed:
                    Deactivate(DeactivationReason.Fail);
                    break;
                default:
                    Deactivate(DeactivationReason.Forced);
                    break;
            }
        }

        private Vector2 GetExitDirection()
        {
            // The first queued task gives the exit target, so the unit leaves towards where it
            // will go next.
            var task = Commanded.GetTasks().FirstOrDefault();
            return task == null ? Vector2.zero : task.ParameterBag.Position;
        }

        private UIMessage CreateErrorMessage(Error error)
        {
            // The message shows the unit's name, its neutral icon and its army colour, falling
            // back to gray when the unit has no Loyal component.
            string name = GetEntity().Name;
            Icon icon = GetEntity().Icon.GetIcon(Race.Neutral);
            Color color = Color.gray;
            Loyal loyal = GetEntity().GetComponent<Loyal>();
            if (loyal != null)
            {
                color = loyal.GetArmyColor();
            }

            string message = error.GetMessage();
            UIMessage uiMessage = new UIMessage(icon, color, name, message);
            return uiMessage;
        }

        /// <summary>
        /// Runs for a bag that is dropped, so a queued build that never starts does not leave its
        /// shadow on the map.
        /// </summary>
        protected override void OnDismiss(ParameterBag parameterBag)
        {
            if (parameterBag != null && parameterBag.BuildingShadowId != null)
            {
                NotificationCenter.Default.PostNotification("BuildingShadow.RemoveNotification", this,
                    parameterBag.BuildingShadowId);
            }
        }

        /// <summary>
        /// Static so the placement cursor can use the same checks. Three checks run in order, and
        /// the first failure returns an invalid location: base-map conflicts on the snapped grid
        /// node, a circle fit against ground without buildings, and build barriers within half the
        /// footprint width that list this product's id.
        /// </summary>
        public static BehaviorValidation ValidateBuildPosition(Commanded commanded, Vector2 position,
            BuildingProduct product)
        {
            var prototypeBuilding = product.Prefab.GetComponent<Building>();
            var onNode = Map.Default.GetConfinedNode(position, prototypeBuilding.GetComponent<GridConfined>().Size.GetSize());
            var conflicsWithBasemap = product.BaseMaps.Any(x => x.CheckBasemapConflicts(prototypeBuilding.
                GetComponent<GridConfined>().Width, onNode,
                Map.Default).Count > 0);
            if (conflicsWithBasemap)
                return new BehaviorValidation(Error.InvalidLocation, false);

            // The builder's own collider is switched off for the fit test so the unit standing on
            // the spot does not block it, and it is switched back on before the result is used.
            commanded.GetComponent<CircleBase>().DisableCollider();
            bool circleCheck = prototypeBuilding.GetComponent<CircleBase>()
                .FitsOnPosition(position, MaskExtensions.GetMask(Mask.GroundAnyWithoutBuilding), 0f);

            commanded.GetComponent<CircleBase>().EnableCollider();
            if (!circleCheck) return new BehaviorValidation(Error.InvalidLocation, false);

            Collider2D[] nearObjects =
                Physics2D.OverlapCircleAll(position, prototypeBuilding.GetComponent<GridConfined>().Width / 2f);
            var containsBarier = nearObjects.Any(x => x.GetComponent<BuildBarrier>() != null &&
                                                      x.GetComponent<BuildBarrier>().ContainsName(product.ID));
            if (containsBarier) return new BehaviorValidation(Error.InvalidLocation, false);
            
            return new BehaviorValidation(Error.None, false);
        }

        #region State Machine

        /// <summary>
        /// Logical Progression for a single construction
        /// </summary>
        public enum BuildState
        {
            /// <summary>
            /// Undecided automatically asks for the construction site.
            /// </summary>
            Undecided,

            /// <summary>
            /// Moving next to the construction site.
            /// </summary>
            Moving,

            /// <summary>
            /// Building at the site.
            /// </summary>
            Constructing,

            /// <summary>
            /// Waiting on the construction to finish 
            /// </summary>
            WaitingOnConstratuionToEnd
        }

        /// <summary>
        /// Starts at Undecided or Constructing, as chosen in OnStart.
        /// </summary>
        private BuildState _state;

        #endregion
    }
}
