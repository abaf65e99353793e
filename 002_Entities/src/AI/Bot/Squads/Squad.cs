/*
 * Tracks a bot's group of units through their MicroManager components, together with the single
 * order they follow. The Unit overloads of AddUnit and RemoveUnit also keep Strength and a
 * per-member power record. Each Update first drops destroyed members, subtracting their recorded
 * power, and declares the squad dead once it is sealed and empty. Update then runs the active
 * order every call and its ManagingUpdate about every three seconds of fixed time. Assigning
 * SquadOrder deactivates and ends the previous order before starting the new one, so the replaced
 * order does not report done. An order that ends itself calls SquadOrderDone instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Squads.Orders;
using Entities.Buildings;
using Entities.Components;
using Entities.Units;
using Pathfinding.Util;
using UnityEngine;

namespace AI.Bot.Squads
{
    public class Squad : IEnumerable<MicroManager>
    {
        public delegate void Done();

        private readonly Color color;

        private string _uid;
        public readonly List<MicroManager> Managers = new List<MicroManager>();
        /// <summary>
        /// Power recorded per member when it joined, so _updateSquad can subtract the right amount
        /// for members that are gone.
        /// </summary>
        private readonly Dictionary<MicroManager, int> _unitPower = new Dictionary<MicroManager, int>();
        public Vector2 RegroupPosition;
        public int Strength;

        public Squad(Player player, Vector2 regroupPosition)
        {
            color = UnityEngine.Random.ColorHSV();
            Player = player;
            RegroupPosition = regroupPosition;
        }

        public string Uid
        {
            // Creates a GUID on first read unless a value was set earlier.
            get { return _uid ?? (_uid = Pathfinding.Util.Guid.NewGuid().ToString()); }
            set { _uid = value; }
        }

        public Player Player;
        public Done DoneDelegates;
        public Destroyed DestroyedDelegates;
        public SquadState State;
        public bool Sealed;

        /// <summary>
        /// Sums each member's current Entity.Power on every read, whereas Strength holds the power
        /// recorded at join time.
        /// </summary>
        public int UpKeep
        {
            get
            {
                int upKeep = 0;
                foreach (var manager in Managers)
                    upKeep += manager.GetComponent<Entities.Entity>().Power;
                return upKeep;
            }
        }

        /// <summary>
        /// Average of member positions; for example, members at (0,0) and (4,2) give (2,1).
        /// </summary>
        public Vector2 Position
        {
            get
            {
                Vector2 meanPosition = Vector2.zero;
                foreach (var manager in this)
                    meanPosition += (Vector2) manager.transform.position;
                return meanPosition / (float) this.Count();
            }
        }

        public Vector2 Destination
        {
            get
            {
                if (SquadOrder != null)
                    return SquadOrder.GetDestination();
                // With no order there is no destination, so zero is returned.
                return Vector2.zero;
            }
        }

        private float _time;
        private SquadOrder _squadOrder;

        public SquadOrder SquadOrder
        {
            get { return _squadOrder; }
            set
            {
                if (_squadOrder != null)
                {
                    // Deactivating first makes the old order's End skip SquadOrderDone, so the
                    // State just set by Defend, Move or Attack is not reset to Idle and no done
                    // delegates fire.
                    _squadOrder.Deactivated = true;
                    _squadOrder.End();
                }
                _squadOrder = value;
                if (_squadOrder != null)
                {
                    // Squad is set before Start so the new order's OnStart can already reach the
                    // squad.
                    _squadOrder.Squad = this;
                    _squadOrder.Start();
                }
            }
        }

        /// <summary>
        /// Read only in AddUnit here: while true, a member joining a squad without an order does
        /// not send the squad to RegroupPosition.
        /// </summary>
        public bool Busy;

        public void Seal()
        {
            Sealed = true;
        }

        public void Unseal()
        {
            Sealed = false;
        }

        public void AddUnit(Unit unit)
        {
            MicroManager unitManager = unit.GetComponent<MicroManager>();
            AddUnit(unitManager);
            // The MicroManager overload changes only the list; Strength is kept through the
            // Unit overloads and the removal of destroyed members.
            Strength += unit.Power;
            _unitPower[unitManager] = unit.Power;
            // Without an order, a new member makes the whole squad move to RegroupPosition unless
            // Busy; with an order, the order decides what the newcomer does.
            if (SquadOrder == null)
            {
                if (!Busy)
                {
                    Move(RegroupPosition);
                }
            }
            else
                SquadOrder.HandleNewMember(unitManager);
        }

        public void RemoveUnit(Unit unit)
        {
            // Undoes AddUnit(Unit): drops the power record and then the manager.
            Strength -= unit.Power;
            _unitPower.Remove(unit.GetComponent<MicroManager>());
            RemoveUnit(unit.GetComponent<MicroManager>());
        }

        public void AddUnit(MicroManager manager)
        {
            Managers.Add(manager);
        }

        public void RemoveUnit(MicroManager manager)
        {
            Managers.Remove(manager);
        }

        private void _updateSquad()
        {
            // Destroyed Unity objects compare equal to null, so this collects members whose
            // objects are gone; ToList copies them first because RemoveUnit changes Managers
            // inside the loop.
            foreach (var manager in Managers.Where(manager => manager == null).ToList())
            {
                int power;
                if (_unitPower.TryGetValue(manager, out power))
                {
                    Strength -= power;
                    _unitPower.Remove(manager);
                }
                RemoveUnit(manager);
            }

            // Only a sealed squad dies when empty, so an unsealed squad can sit with no members
            // while it is still being filled.
            if (Sealed && Managers.Count == 0)
            {
                SquadDead();
            }
        }

        public void Update()
        {
            _updateSquad();

            // Counts fixed-step time per call, so with 0.02 s steps ManagingUpdate runs about
            // every 150 calls and the counter restarts at zero.
            _time += Time.fixedDeltaTime;
            if (_time > 3)
            {
                _time = 0;
                if (SquadOrder != null)
                    SquadOrder.ManagingUpdate();
            }

            if (SquadOrder != null)
            {

                SquadOrder.Update();
            }
        }

        public bool IsBusy()
        {
            // True while an order is assigned and has not been deactivated.
            return _squadOrder != null && !_squadOrder.Deactivated;
        }

        public void Defend(Vector2 position)
        {
            State = SquadState.Defending;
            SquadOrder = new DefendSquadOrder(position);
        }

        public void Move(Vector2 position)
        {
            State = SquadState.Moving;
            SquadOrder = new MoveSquadOrder(position);
        }

        /// <summary>
        /// Regroups by attack-moving to RegroupPosition, yet the state is reported as Moving.
        /// </summary>
        public void Regroup()
        {
            State = SquadState.Moving;
            SquadOrder = new AttackSquadOrder(RegroupPosition);
        }

        public void Attack(Maps.Components.WaypointGuide guide)
        {
            State = SquadState.Attacking;
            SquadOrder = new AttackSquadOrder(guide);
        }

        public void Attack(Vector2 position)
        {
            State = SquadState.Attacking;
            SquadOrder = new AttackSquadOrder(position);
        }

        public void Reset()
        {
            if (SquadOrder != null)
            {
                // Deactivating before clearing keeps the setter's End call from reporting done, so
                // Reset never fires the done delegates.
                SquadOrder.Deactivated = true;
                SquadOrder = null;
            }
        }

        public void Retreat()
        {
        }

        public void SquadOrderDone()
        {
            SquadDone();
        }

        protected void SquadDone()
        {
            // Returns to Idle, notifies listeners, then clears the order field without ending the
            // order again.
            State = SquadState.Idle;
            if (DoneDelegates != null)
            {
                DoneDelegates();
            }
            Cleanup();
        }

        protected void SquadDead()
        {
            State = SquadState.Idle;
            if (DestroyedDelegates != null)
            {
                DestroyedDelegates();
            }
            // Destroyed delegates fire before the active order is ended through Reset, which does
            // not fire the done delegates.
            Reset();
            Cleanup();
        }

        protected void Cleanup()
        {
            // Clears the field; the order has already been ended by its caller.
            _squadOrder = null;
        }

        public delegate void Destroyed();

        #region Implementation of IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<MicroManager> GetEnumerator()
        {
            // Iterates Managers directly, so adding or removing members during a foreach throws.
            return Managers.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
