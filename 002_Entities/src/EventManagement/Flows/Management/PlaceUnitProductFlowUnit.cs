/*
 * Creates a unit from a product for a given player and places it on the map at a placeholder, then
 * finishes at once.
 */
using Configuration.Entities;
using Configuration.Product;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using EventManagement.Data;
using Maps;
using Placeables;
using UnityEngine;

namespace EventManagement.Flows.Management
{
    public class PlaceUnitProductFlowUnit : FlowUnit
    {
        [SerializeField]
        private UnitProduct _unitProduct;
        
        [SerializeField]
        private Player _player;
        
        [SerializeField]
        private FlowPlaceholder _placeholder;
        
        protected override void OnExecute()
        {
            // The product builds the placeable for _player, and Map.Default.Place then puts it at
            // the placeholder's world position.
            Placeable placeable = _unitProduct.Create(_player);
            Map.Default.Place(placeable, _placeholder.transform.position);
            
            Started();
            Ended();
        }

        public override void Cleanup()
        {
        }

        public override bool IsDone()
        {
            return State != FlowUnitState.Processing;
        }

        public override bool IsValid()
        {
            // All three fields are required, matching the three used in OnExecute.
            return _unitProduct != null && _player != null && _placeholder != null;
        }
    }
}
