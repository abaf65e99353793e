using Abilities.Response;
using AI.Behaviors.Attack;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using Pathfinding.Formation;
using UnityEngine;

namespace AI.Bot.Squads.Orders {
    /// <summary>
    /// Represents a squad order to defend a specific position.
    /// </summary>
    public class DefendSquadOrder : SquadOrder {
        /// <summary>
        /// Gets the position of the squad order.
        /// </summary>
        /// <remarks>This is the position around which the squad will be defending</remarks>
        public Vector2 Position;

        /// <summary>
        /// Only the most recent anchor's uid is kept.
        /// </summary>
        private string _formationAnchorUid = null;

        /// <summary>
        /// Constructor of the DefendSquadOrder class.
        /// </summary>
        /// <param name="position">The position to defend.</param>
        public DefendSquadOrder(Vector2 position) {
            Position = position;
        }

        /// <summary>
        /// Gets the destination of the defend squad order.
        /// </summary>
        /// <returns>The destination of the defend squad order.</returns>
        public override Vector2 GetDestination() {
            return Position;
        }

        /// <summary>
        /// Handles a new member added to the squad.
        /// </summary>
        /// <param name="manager">The manager of the new member.</param>
        public override void HandleNewMember(MicroManager manager) {
            // A new member re-forms the whole squad on a fresh anchor.
            _defend(Position);
        }

        /// <summary>
        /// Manages the squad behavior by issuing behavior orders to each squad member.
        /// </summary>
        public override void ManagingUpdate() {
            foreach (var member in Squad) {
                ParameterBag parameters = new ParameterBag
                {
                    Position = Position,
                };
            
                // Busy members keep their current task; only idle ones get the defend position
                // again.
                if (member.IsBusy()) {
                    continue;
                }
            
                member.SetPrimaryTask(new BehaviorTask(member.GetComponent<Commanded>().GetBehavior<AttackMoveBehavior>(), parameters));
            }
        }

        /// <summary>
        /// Called when the squad order is started.
        /// </summary>
        protected override void OnStart() {
            _defend(Position);
        }
        
        /// <summary>
        /// Defends the given position by setting a formation anchor and assigning primary tasks to squad members.
        /// </summary>
        /// <param name="position">The position to defend.</param>
        private void _defend(Vector2 position) {
            // Each call takes a new anchor. The uid check below only filters notifications;
            // returning an anchor does not end this order.
            FormationAnchor anchor = FormationAnchorPool.Default.GetAnchor();

            ParameterBag parameters = new ParameterBag
            {
                FormationAnchorUid = anchor.Uid,
            };

            foreach (var member in Squad) {
                anchor.AddMovable(member.GetComponent<Movable>());
                member.SetPrimaryTask(new BehaviorTask(member.GetComponent<Commanded>().GetBehavior<AttackMoveBehavior>(), parameters));
            }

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
        }
        
        /// <summary>
        /// Checks whether there are enemies within the defended area around the position.
        /// </summary>
        /// <returns>True if enemies are in the defended area; otherwise, false.</returns>
        public bool _enemiesInDefenseArea() {
            // The defended area is a radius of 8 around Position, counted against the squad's
            // player.
            return global::Utils.EnemyUtils.Instance.GetEnemiesInRadius(Position, Squad.Player, 8).Count > 0;
        }

        /// <summary>
        /// Called when the squad order is updated.
        /// </summary>
        protected override void OnUpdate() {
            
            // Enemies inside the area pull members back to the defended position first.
            if (_enemiesInDefenseArea()) {
                
                UpdateMemberPosition(Position);

            } else {
                var target = EnemyNear();
                if (target == null) {
                    // With no enemy in the area and none near the squad, the defence ends.
                    End();
                    return;
                }
                UpdateMemberPosition(target.Target.transform.position);
            }
        }

        /// <summary>
        /// This method is called when the order is ended.
        /// It is used to perform any necessary cleanup or finalization tasks.
        /// </summary>
        protected override void OnEnd() {
        }
    }
}
