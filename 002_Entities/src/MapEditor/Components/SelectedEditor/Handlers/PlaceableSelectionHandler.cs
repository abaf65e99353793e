/*
 * Handles selection of a Placeable: tints its sprite gray, offers a Rotate button that cycles its
 * Animated direction, and lets the user drag it. A drag is applied only when no other Placeable
 * collider lies within 0.2 units of the target, and the sorting order is updated after each move.
 * Deactivate resets the sprite to white.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MapEditor.Components.SelectedEditor.Handlers
{
    public class PlaceableSelectionHandler : ASelectionHandler
    {
        /// <summary>
        /// Reused overlap buffer; OverlapCircleNonAlloc reports at most ten colliders.
        /// </summary>
        private readonly Collider2D[] _rayCastColliders = new Collider2D[10];
        private readonly global::MapEditor.PositionCalculation.IEditorBrushCalculator _pointCalculator = new global::MapEditor.PositionCalculation.EditorPassPointBrushCalculator();
        private Placeable _placeable;

        public override string GetTitle()
        {
            return _placeable.name;
        }

        public override bool CanHandleComponent(Component component)
        {
            return component is Placeable;
        }

        public override List<IGuiItem> InitWithComponent(Component component)
        {
            _placeable = (Placeable) component;
            // Deactivate sets white rather than a saved color, so any earlier tint is not
            // restored.
            _placeable.GetComponent<SpriteRenderer>().color = Color.gray;

            // The callback inverts the flag, so false asks Animated for the next direction and
            // true for the other one.
            return new List<IGuiItem>
            {
                SelectionHandlerGuiItem<ButtonElement>.Create("Rotate",
                    (guiElement, o) => CycleDirection(!(bool) o), KeyCode.LeftShift)
            };
        }

        public override void Deactivate()
        {
            _placeable.GetComponent<SpriteRenderer>().color = Color.white;
        }

        public override bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            // Grab radius is 1.0 units from the object's position.
            return button == 0 && Vector2.Distance(_placeable.transform.position, endPosition) < 1.0d;
        }

        public override void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            if (button != 0)
            {
                return;
            }

            var newPosition = _pointCalculator.CalculatePositions(endPosition).First();

            // A blocked target leaves the object where it was; no fallback position is tried.
            if (CanPlacePlaceable(newPosition))
            {
                _placeable.transform.position = newPosition;
                _placeable.UpdateSortingOrder();
            }
        }

        private bool CanPlacePlaceable(Vector2 position)
        {
            // Checks a 0.2-unit circle around the target position.
            var count = Physics2D.OverlapCircleNonAlloc(position, .2f, _rayCastColliders);
            for (var i = 0; i < count; i++)
            {
                var placeable = _rayCastColliders[i].GetComponent<Placeable>();
                // The object's own collider is skipped, so it never blocks itself.
                if (placeable != null && placeable != _placeable)
                {
                    return false;
                }
            }

            return true;
        }

        private void CycleDirection(bool next)
        {
            // Rotating with nothing selected or without an Animated component does nothing.
            if (_placeable == null)
            {
                return;
            }

            var animated = _placeable.GetComponent<Entities.Components.Animated>();
            if (animated == null)
            {
                return;
            }

            animated.SetDirection(animated.GetOtherDirection(next));
        }
    }
}
