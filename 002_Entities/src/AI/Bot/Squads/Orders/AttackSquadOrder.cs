using System.Linq;
using Abilities.Response;
using AI.Behaviors.Attack;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using Maps.Components;
using Pathfinding.Formation;
using UnityEngine;

namespace AI.Bot.Squads.Orders {
    /// <summary>
    /// Represents a squad order to attack a specific position or follow a waypoint guide.
    /// </summary>
    public class AttackSquadOrder : SquadOrder {
        /// <summary>
        /// The position to attack.
        /// </summary>
        public Vector2 Position;
        
        /// <summary>
        /// The waypoint guide to follow.
        /// </summary>
        public WaypointGuide Guide;

        /// <summary>
        /// The formation anchor UID.
        /// </summary>
        private string _formationAnchorUid = null;

        /// <summary>
        /// Constructor of the AttackSquadOrder class.
        /// </summary>
        /// <param name="position">The position to attack.</param>
        public AttackSquadOrder(Vector2 position) {
            // With no guide, the order attacks this one fixed position.
            Position = position;
        }

        /// <summary>
        /// Constructor of the AttackSquadOrder class.
        /// </summary>
        /// <param name="guide"> The guide to follow.</param>
        public AttackSquadOrder(WaypointGuide guide) {
            Guide = guide;
        }

        /// <summary>
        /// Gets the destination of the attack order.
        /// </summary>
        /// <returns>The destination of the attack order.</returns>
        public override Vector2 GetDestination() {
            // The guide takes precedence over Position when both are set.
            if (Guide != null) {
                return Guide.Current();
            }
            
            return Position;
        }

        /// <summary>
        /// Gets the target position of the squad order.
        /// </summary>
        /// <returns>The target position of the squad order.</returns>
        public Vector2 GetTargetPosition() {
            // The target is the guide's final waypoint, not the one currently being approached.
            return Guide != null ? Guide.Last() : Position;
        }

        /// <summary>
        /// Handles a new member added to the squad.
        /// </summary>
        /// <param name="manager">The manager of the new member.</param>
        public override void HandleNewMember(MicroManager manager) {
            // A new member restarts movement for the whole squad with a new anchor. The guide
            // keeps its current waypoint.
            _moveTo(GetDestination());
        }

        /// <summary>
        /// Manages the squad behavior. Attack orders issue their tasks when the order starts.
        /// </summary>
        public override void ManagingUpdate() {
        }

        /// <summary>
        /// Called when the squad order is started.
        /// </summary>
        protected override void OnStart() {
            if (Guide != null) {
                _moveTo(Guide.Next());
                return;
            }
            _moveTo(Position);
        }

        /// <summary>
        /// Moves the squad to the specified position.
        /// </summary>
        /// <param name="position">The position to move to.</param>
        private void _moveTo(Vector2 position) {
            
            Debug.DrawLine(Squad.Position, position, Color.white, 50);

            // Every move takes a new anchor. Only the latest anchor's uid is tracked, so returns
            // from older anchors are ignored.
            FormationAnchor anchor = FormationAnchorPool.Default.GetAnchor();

            ParameterBag parameters = new ParameterBag
            {
                FormationAnchorUid = anchor.Uid,
            };

            foreach (var member in Squad) {
                anchor.AddMovable(member.GetComponent<Movable>());
                // All members share the anchor's uid so they move as one formation.
                member.SetPrimaryTask(new BehaviorTask(member.GetComponent<Commanded>().GetBehavior<AttackMoveBehavior>(), parameters));
            }

            // The anchor is initialised only after all members are added, so the formation
            // includes every one of them.
            anchor.Init<Pathfinding.Formation.FormationComposition.SquareFormation>(position);
            _formationAnchorUid = anchor.Uid;
        }

        /// <summary>
        /// Called when the formation anchor is returned.
        /// </summary>
        /// <param name="notification">The notification object.</param>
        protected override void OnFormationAnchorReturned(Services.Notification notification) {
            // Notifications for other anchors, including this order's earlier ones, are ignored.
            if (_formationAnchorUid != notification.UserInfo as string) {
                return;
            }
            // An empty squad ends the order instead of taking a new anchor.
            if (!Squad.Any()) {
                End();
                return;
            }
            
            // Each returned anchor moves the squad to the next waypoint until the guide is
            // reached.
            if (Guide != null && !Guide.Reached()) {
                _moveTo(Guide.Next());
                return;
            }
            End();
            
        }

        /// <summary>
        /// Called when the squad order is updated.
        /// </summary>
        protected override void OnUpdate() {
            var target = EnemyNear();
            if (target != null) {
                // Members are steered toward a nearby enemy without changing the guide.
                UpdateMemberPosition(target.Target.transform.position);
            }
        }

        /// <summary>
        /// This method is called when the order is ended.
        /// </summary>
        protected override void OnEnd() {
        }
    }
}
