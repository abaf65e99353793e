using Entities.Buildings;
using Entities;
using UnityEngine;
using AI.Control;
using Utils;
using Entities.Components;
using Control;
using Linq = System.Linq.Enumerable;
using System.Linq;

namespace AI.Commands {

    /// <summary>
    /// A command which is responsible for entering a building.
    /// </summary>
    public class EnterBuildingCommand : ACommand {

        /// <summary>
        /// The building to enter.
        /// </summary>
        private readonly Building _building;

        /// <summary>
        /// The entity that should enter the building.
        /// </summary>
        private readonly Entity _enteringEntity;

        /// <summary>
        /// The time to wait before entering a building.
        /// </summary>
        private readonly float _enterWaitTime;

        /// <summary>
        /// Whether to deselect an entity upon entering a building.
        /// </summary>
        private readonly bool _deselectOnEnter;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public EnterBuildingCommand(Workflow workflow, Building building, Entity enteringEntity, bool deselectOnEnter = false, float enterWaitTime = 0f) : base(workflow) {

            _building = building;
            _enteringEntity = enteringEntity;
            _enterWaitTime = enterWaitTime;
            _deselectOnEnter = deselectOnEnter;
        }

        protected override void OnUpdate() {

            // Waits until enterWaitTime has passed since the last entity entered this building.
            // The wait is divided by timeScale because it is compared with unscaled time; at
            // timeScale 2, a 1 s wait becomes 0.5 s real time.
            if (_building.LastEntityEnterTimestamp + _enterWaitTime / Time.timeScale > Time.unscaledTime) {
                return;
            }

            if (_deselectOnEnter && _enteringEntity.GetComponent<Selectable>().IsSelected()) {
                // Counted before deselecting: if the entering unit was the only selection, the
                // selection moves to the building.
                var deselectBehavior = Linq.Count(SelectionManager.Default.CurrentSelection.GetSelected()) == 1;

                SelectionManager.Default.DeselectSingle(_enteringEntity.GetComponent<Selectable>());

                if (deselectBehavior) {
                    SelectionManager.Default.SelectSingle(_building.GetComponent<Selectable>());
                }
            }

            BuildingUtils.EnterBuilding(_building, _enteringEntity);
            Deactivate(DeactivationReason.Success);
        }
    }
}
