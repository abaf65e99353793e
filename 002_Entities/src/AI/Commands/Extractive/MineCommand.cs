using Control;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Supplies;
using AI.Behaviors;
using AI.Control;
using Placeables;
using JetBrains.Annotations;
using UnityEngine;
using Utils;
using Services;
using Math = System.Math;
using Entities.Units;

namespace AI.Commands.Extractive
{
    /// <summary>
    /// Mines a mine.
    /// </summary>
    public class MineCommand : AExtractiveCommand
    {
        /// <summary>
        /// The time to wait before entering the mine
        /// </summary>
        private const int EnterWaitTime = 1;

        /// <summary>
        /// The position of the depository to use after mining
        /// </summary>
        private readonly Vector3 _depositoryPosition;

        /// <summary>
        /// How much time is done in this session
        /// </summary>
        private float _executionTime;

        /// <summary>
        /// The duration of how much time a session should take
        /// </summary>
        private float _executionDuration;

        /// <summary>
        /// A session persists it's capacity as the extractive can decrement the capacity and interrupt the session.
        /// </summary>
        private int _executionCapacity;

        /// <summary>
        /// Did the worker enter the mine?
        /// </summary>
        private bool _enteredMine;

        /// <summary>
        /// Is this commands owner assigned to the current player?
        /// </summary>
        private bool _isActivePlayer;

        public MineCommand(ABehavior behavior, Vector3 depositoryPosition, Supplies.Extractive extractive) : base(behavior, extractive)
        {
            // A zero depository position falls back to where the worker stands, as the exit
            // direction.
            _depositoryPosition = depositoryPosition != Vector3.zero ? depositoryPosition : Commanded.transform.position;
            _enteredMine = false;
            _executionTime = 0f;
            // Decrement messages are sent only for the active player's own workers.
            _isActivePlayer = PlayerManager.Default.GetActive() == Commanded.GetComponent<Loyal>().Player;
        }

        protected override void OnStart()
        {
            var goldConfig = Collector.GetResourceConfig(EResourceType.Gold);
            _executionCapacity = goldConfig.Capacity;
            // One session lasts capacity / rate seconds; a capacity of 10 at 2 per second gives 5
            // s.
            _executionDuration = (float) goldConfig.Capacity / goldConfig.CollectPerSecond;

            // The worker enters the mine first; mining counts only after this child succeeds.
            SetChild(new EnterBuildingCommand(this, Extractive.GetComponent<Building>(), RequireComponent<Unit>(), false, EnterWaitTime));
        }

        protected override void OnUpdate()
        {
            if (!_enteredMine) {
                return;
            }
            _executionTime += Time.deltaTime;

            if (Extractive == null || Extractive.Capacity == 0) {
                Deactivate(DeactivationReason.Success);
            } else if (_executionTime > _executionDuration) {
                // A full collector keeps the worker waiting inside the mine without finishing.
                if (Collector.HasReachedCapacity(EResourceType.Gold)) {
                    return;
                }
                // Takes a full load, or whatever the mine has left if that is less.
                var gold = Math.Min(Extractive.Capacity, _executionCapacity);
                Collector.AddResourceCarrying(EResourceType.Gold, gold);

                Extractive.Decrement(gold);

                if (_isActivePlayer) {
                    Extractive.SendMessage("OnExtractiveDecrement", gold, SendMessageOptions.DontRequireReceiver);
                }
                Deactivate(DeactivationReason.Success);
            }
        }

        protected override void OnChildDeactivated(Workflow step, DeactivationReason reason)
        {
            _enteredMine = reason == DeactivationReason.Success;
        }

        public override bool DelayDeactivation()
        {
            // Other behaviors may not cancel a running session until it has taken its full
            // duration.
            if (Extractive == null || Extractive.Capacity == 0 || !_enteredMine)
            {
                return false;
            }

            return _executionTime < _executionDuration;
        }

        /// <summary>
        /// Exits the mine.
        /// </summary>
        protected override void OnDeactivated(DeactivationReason reason)
        {
            if (_enteredMine && Extractive != null) {
                // Exits toward the depository so the worker comes out facing the return trip.
                BuildingUtils.ExitBuildingTowards(Extractive.GetComponent<Building>(), RequireComponent<Unit>(), _depositoryPosition);
            }

            // Reactivates the unit even when it never entered.
            RequireComponent<Unit>().SetActive(true);

            base.OnDeactivated(reason);
        }
    }
}
