/*
 * Places unit prefabs like PlaceObjectTool, but gives each placed copy's Loyal component the
 * player passed at construction, and does nothing extra before deletion.
 */
using Entities.Components;
using UnityEngine;

namespace MapEditor.Tools
{
    public class PlaceUnitTool : PlaceObjectTool
    {
        private readonly Player _player;

        public PlaceUnitTool(GameObject prefab, Player player) : base(prefab)
        {
            _player = player;
        }

        public override string Name => "Place unit";

        protected override void OnBeforePlace(Placeable placeable, Vector2 place)
        {
            var loyal = placeable.GetComponent<Loyal>();
            if (loyal != null)
            {
                loyal.SetPlayer(_player);
            }
        }

        protected override void OnBeforeDelete(Placeable placeable)
        {
        }

        protected override float GetRadius()
        {
            // Shrinks the clearing radius to 80%, so a 0.5 default becomes 0.4.
            return base.GetRadius() * 0.8f;
        }
    }
}
