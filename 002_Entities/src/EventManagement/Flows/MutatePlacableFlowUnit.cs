/*
 * Shows or hides a mutating placeable by activating or deactivating its game object, then finishes
 * at once.
 */
using Placeables.Components;
using UnityEngine;

namespace EventManagement.Flows
{
    public class MutatePlacableFlowUnit : FlowUnit
    {
        [SerializeField]
        private PlaceableMutating _mutatingPlaceable;

        [SerializeField]
        private bool _active;

        protected override void OnExecute()
        {
            // SetActive is called only when activeInHierarchy differs from _active; if the object
            // is already in that state, nothing changes.
            if (_mutatingPlaceable != null && _mutatingPlaceable.gameObject.activeInHierarchy != _active)
            {
                _mutatingPlaceable.gameObject.SetActive(_active);
            }

            Started();
            Ended();
        }

        public override void Cleanup()
        {
        }

        public override bool IsDone()
        {
            return this.State == FlowUnitState.Done;
        }

        public override bool IsValid()
        {
            // _active is not checked, so both true and false are valid.
            return _mutatingPlaceable != null;
        }
    }
}
