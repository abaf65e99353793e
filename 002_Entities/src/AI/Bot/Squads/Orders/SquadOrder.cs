/*
 * Base class for an order that a squad carries out. Start subscribes to the
 * formation-anchor-returned notification and then calls the subclass's OnStart. Update forwards to
 * OnUpdate until the order is deactivated. End reports completion to the squad unless the order
 * was deactivated, then unsubscribes and calls OnEnd. Squad's SquadOrder setter assigns Squad
 * before calling Start. Two helpers work on members: one sends far-off idle attackers to
 * attack-move to a point, and one returns a target from the first member that sees an enemy.
 */
using System.Linq;
using Abilities.Response;
using AI.Behaviors.Attack;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using UnityEngine;
using UnityEngine.Events;

namespace AI.Bot.Squads.Orders
{
    public abstract class SquadOrder
    {
        public Squad Squad;
        /// <summary>
        /// When set, Update stops calling OnUpdate and End skips SquadOrderDone; Squad sets it
        /// before ending a replaced or reset order.
        /// </summary>
        public bool Deactivated;

        public abstract Vector2 GetDestination();

        public abstract void HandleNewMember(MicroManager manager);

        public abstract void ManagingUpdate();

        protected abstract void OnStart();
        protected abstract void OnUpdate();
        protected abstract void OnEnd();
        protected abstract void OnFormationAnchorReturned(Services.Notification notification);

        public void Start()
        {
            Services.NotificationCenter.Default.AddObserver(OnFormationAnchorReturned, "FormationAnchor.ReturnedNotification");
            OnStart();
        }

        /// <summary>
        /// Backstop for orders dropped without End.
        /// </summary>
        ~SquadOrder()
        {
            Services.NotificationCenter.Default.RemoveObserver(OnFormationAnchorReturned, "FormationAnchor.ReturnedNotification");
        }

        public void Update()
        {
            if (!Deactivated)
                OnUpdate();
        }

        public void End()
        {
            // Only an order that ends while still active reports done; SquadOrderDone returns the
            // squad to Idle, fires its done delegates and clears the squad's order field.
            if (!Deactivated)
                Squad.SquadOrderDone();
            Services.NotificationCenter.Default.RemoveObserver(OnFormationAnchorReturned, "FormationAnchor.ReturnedNotification");
            OnEnd();
        }

        public void UpdateMemberPosition(Vector2 position)
        {
            // Picks members that are not busy, have an Attacker that is not sighting an enemy, and
            // are more than 6 units from the position; a member 4 units away is left alone.
            foreach (
                var manager in
                Squad.Where(
                    manager =>
                        !manager.IsBusy() && (manager.GetComponent<Attacker>() != null) && (!manager.GetComponent<Attacker>().IsSightingEnemy) &&
                        (Vector2.Distance(manager.transform.position, position) > 6))
            )
            {
                ParameterBag parameterBag = new ParameterBag
                {
                    Position = position
                };
                manager.SetPrimaryTask(new BehaviorTask(manager.GetComponent<Commanded>().GetBehavior<AttackMoveBehavior>(), parameterBag));
            }
        }

        public AttackTarget EnemyNear()
        {
            // Returns null when no member sees an enemy; otherwise it returns the best target as
            // judged by the first sighting member's Attacker.
            MicroManager manager =
                Squad.FirstOrDefault(amanager => amanager.GetComponent<Attacker>() != null && amanager.GetComponent<Attacker>().IsSightingEnemy);
            if (manager != null)
                return manager.GetComponent<Attacker>().FindBestTarget();
            return null;
        }
    }
}
