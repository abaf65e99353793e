/*
 * Lets the user select a resource tree, tinting it gray, and drag it to positions from a
 * tree-specific brush calculator. A move is applied only when no Placeable collider lies within
 * 0.2 units of the target; the sorting order is updated afterwards. The panel has no controls, and
 * Deactivate resets the sprite to white.
 */
using System.Collections.Generic;
using System.Linq;
using MapEditor.PositionCalculation;
using Objects;
using UnityEngine;

namespace MapEditor.Components.SelectedEditor.Handlers
{
    public class TreeSelectionHandler : ASelectionHandler
    {
        private readonly Collider2D[] _rayCastColliders = new Collider2D[10];
        /// <summary>
        /// Tree positions come from EditorTreePointCalculator built with 1f; only the first result
        /// is used.
        /// </summary>
        private readonly IEditorBrushCalculator _pointCalculator = new EditorTreePointCalculator(1f);

        private ResourceTree _tree;

        public override string GetTitle()
        {
            return "Tree";
        }

        public override bool CanHandleComponent(Component component)
        {
            return component is ResourceTree;
        }

        public override List<IGuiItem> InitWithComponent(Component component)
        {
            _tree = (ResourceTree) component;
            // Deactivate resets to white, not to a saved color.
            _tree.GetComponent<SpriteRenderer>().color = Color.gray;

            var guiItems = new List<IGuiItem>();

            return guiItems;
        }

        public override void Deactivate()
        {
            _tree.GetComponent<SpriteRenderer>().color = Color.white;
        }

        public override bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            // Trees use a smaller 0.5-unit grab radius.
            return button == 0 && Vector2.Distance(_tree.transform.position, endPosition) < .5d;
        }

        public override void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            if (button != 0)
            {
                return;
            }

            var newPosition = _pointCalculator.CalculatePositions(endPosition).First();

            // When blocked, the tree stays at its old position.
            if (CanPlaceTree(newPosition))
            {
                _tree.transform.position = newPosition;
                _tree.UpdateSortingOrder();
            }
        }

        private bool CanPlaceTree(Vector2 position)
        {
            var count = Physics2D.OverlapCircleNonAlloc(position, .2f, _rayCastColliders);
            for (var i = 0; i < count; i++)
            {
                var placeable = _rayCastColliders[i].GetComponent<Placeable>();
                // Unlike the placeable check, no collider is skipped here: any Placeable in the
                // 0.2-unit circle blocks the move.
                if (placeable != null)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
