using Abilities.Response;
using AI.Behaviors.Attack;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using Pathfinding.Formation;
using UnityEngine;

namespace AI.Bot.Squads.Orders {
    /// <summary>
    /// Represents a move squad order.
    /// </summary>
    public class MoveSquadOrder : SquadOrder {
        /// <summary>
        /// The position to move the squad to.
        /// </summary>
        public Vector2 Position;
        
        /// <summary>
        /// The formation anchor UID.
        /// </summary>
        private string _formationAnchorUid = null;

        /// <summary>
        /// Constructor of the MoveSquadOrder class.
        /// </summary>
        /// <param name="position">The position to move the squad to.</param>
        public MoveSquadOrder(Vector2 position) {
            Position = position;
        }

        /// <summary>
        /// Gets the destination of the move squad order.
        /// </summary>
        /// <returns>The destination of the move squad order.</returns>
        public override Vector2 GetDestination() {
            return Position;
        }

        /// <summary>
        /// Handles a new member added to the squad.
        /// </summary>
        /// <param name="manager">The manager of the new member.</param>
        public override void HandleNewMember(MicroManager manager) {
            // A new member re-forms the whole squad on a new anchor toward the same position.
            _move(Position);
        }

        /// <summary>
        /// Called when the squad order is started.
        /// </summary>
        protected override void OnStart() {
            _move(Position);
        }

        /// <summary>
        /// Manages the squad behavior by issuing behav orders to each squad member.
        /// </summary>
        public override void ManagingUpdate() {
            foreach (var member in Squad) {
                ParameterBag parameters = new ParameterBag
                {
                    Position = Position,
                };

                // Busy members keep their task; idle ones are sent toward the position again.
                if (member.IsBusy()) {
                    continue;
                }

                member.SetPrimaryTask(new BehaviorTask(member.GetComponent<Commanded>().GetBehavior<AttackMoveBehavior>(), parameters));
            }
        }

        /// <summary>
        /// Moves the squad to the specified position.
        /// </summary>
        /// <param name="position">The target position.</param>
        private void _move(Vector2 position) {
            FormationAnchor anchor = FormationAnchorPool.Default.GetAnchor();

            ParameterBag parameters = new ParameterBag
            {
                FormationAnchorUid = anchor.Uid,
            };

            foreach (var member in Squad) {
                anchor.AddMovable(member.GetComponent<Movable>());
                member.SetPrimaryTask(new BehaviorTask(member.GetComponent<Commanded>().GetBehavior<AttackMoveBehavior>(), parameters));
            }

            // The anchor is initialised after every member has been added.
            anchor.Init<Pathfinding.Formation.FormationComposition.SquareFormation>(position);
            _formationAnchorUid = anchor.Uid;
        }

        /// <summary>
        /// Called when the formation anchor is returned.
        /// </summary>
        /// <param name="notification">The notification object.</param>
        protected override void OnFormationAnchorReturned(Services.Notification notification) {
            if (_formationAnchorUid != notification.UserInfo as string) {
                return;
            }
            
            // The order ends when its current anchor is returned; earlier anchors are filtered out
            // above.
            End();
        }

        /// <summary>
        /// Called when the squad order is updated.
        /// </summary>
        protected override void OnUpdate() {
        }

        /// <summary>
        /// This method is called when the order is ended.
        /// </summary>
        protected override void OnEnd() {
        }
    }
}
