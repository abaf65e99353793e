/*
 * Paints trees onto the map with a brush and erases them again. Clicks and drags turn the mouse
 * position into points through an EditorTreePointCalculator; the left button plants at each point
 * and other buttons erase. A planted point reuses any tree already there and gives it the
 * preselected sprite, then a new random sprite is picked for the next tree. Drags are throttled,
 * so points are repainted only after the brush moves far enough.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapEditor.Cursor;
using MapEditor.PositionCalculation;
using Maps;
using Objects;
using Placeables;
using UnityEngine;

namespace MapEditor.Tools
{
    public class TreeTool : AEditorTool, IBrushEditorTool
    {
        private static readonly float TreeOffsetHeight = 0.5f;

        /// <summary>
        /// Tree lookups keep at most 5 overlapping colliders.
        /// </summary>
        private readonly Collider2D[] _rayCastColliders = new Collider2D[5];

        private readonly IEditorBrushCalculator _pointCalculator = new EditorTreePointCalculator(TreeOffsetHeight);

        private readonly SpriteEditorCursor _cursor;

        private readonly List<Sprite> _treeSprites = new List<Sprite>();

        /// <summary>
        /// Index into _treeSprites for the next tree; Random.Range with int arguments excludes the
        /// upper bound, so the index stays below Count.
        /// </summary>
        private short _treeSpriteIndex = 0;

        private readonly GameObject _treePrefab;

        /// <summary>
        /// First brush point of the last applied drag step; later steps within 0.2 of it are
        /// skipped.
        /// </summary>
        private Vector2 _lastPlantPosition;

        /// <summary>
        /// Invoked on scroll only while LeftCommand is held, with the scroll delta and this tool.
        /// </summary>
        public Action<Vector2, IBrushEditorTool> ScrollAction;

        public TreeTool(GameObject treePrefab, IEnumerable<Sprite> treeSprites, Sprite cursorSprite)
        {
            _treePrefab = treePrefab;
            _treeSprites.AddRange(treeSprites);

            if (_treeSprites.Count > 0)
            {
                _treeSpriteIndex = (short)UnityEngine.Random.Range(0, _treeSprites.Count);
            }

            _cursor = new SpriteEditorCursor(cursorSprite, Vector2.one * 0.8f);
            _cursor.SetBrushCalculator(_pointCalculator);
        }

        public override string Name => "Trees";

        public float BrushSize => _pointCalculator.BrushSize;

        public override void Activate()
        {
            if (_cursor != null)
            {
                _cursor.Activate();
            }
        }

        public override void Deactivate()
        {
            if (_cursor != null)
            {
                _cursor.Deactivate();
            }
        }

        public void SetBrushSize(float newBrushSize)
        {
            _pointCalculator.SetBrushSize(newBrushSize);
            // Resetting the throttle anchor lets the next drag step apply without being compared
            // to points from the old brush size.
            _lastPlantPosition = Vector2.zero;
            // Redraws the cursor at its last position so the preview shows the new size at once.
            _cursor.OnMouseMove(_cursor.LastPosition);
        }

        public override void OnScroll(Vector2 scrollDelta)
        {
            if (ScrollAction != null && Input.GetKey(KeyCode.LeftCommand))
            {
                ScrollAction(scrollDelta, this);
            }
        }

        public override void OnMouseMove(Vector2 position)
        {
            if (_cursor != null)
            {
                _cursor.OnMouseMove(position);
            }
        }

        public override void OnMouseButtonUp(short button, Vector2 position)
        {
            if (_cursor != null)
            {
                _cursor.OnMouseDragOver();
            }

            if (button == 0)
            {
                foreach (var newPoint in _pointCalculator.CalculatePositions(position))
                {
                    PutTreeOnPosition(newPoint);
                }
            }
            else
            {
                foreach (var whereToDelete in _pointCalculator.CalculatePositions(position))
                {
                    DeleteTreeOnPosition(whereToDelete);
                }
            }
        }

        public override void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            if (_cursor != null)
            {
                _cursor.OnMouseMove(endPosition);
            }

            var points = _pointCalculator.CalculatePositions(endPosition);

            // Throttle example: if the brush's first point was (3, 3) at the last step and the
            // drag moves it to (3.1, 3), the distance 0.1 is under 0.2 and nothing happens.
            if (!points.Any() || Vector2.Distance(_lastPlantPosition, points.First()) < 0.2)
            {
                return;
            }

            _lastPlantPosition = points.First();
            foreach (var newPoint in points)
            {
                if (button == 0)
                {
                    PutTreeOnPosition(newPoint);
                }
                else
                {
                    DeleteTreeOnPosition(newPoint);
                }
            }
        }

        private void PutTreeOnPosition(Vector2 place)
        {
            // Points off the map are ignored; the edges count as inside, so x equal to Columns
            // still plants.
            if (place.x < 0 || place.y < 0 || place.x > Map.Default.Columns || place.y > Map.Default.Rows)
            {
                return;
            }

            var treeExisting = GetTreeOnPosition(place);

            // Only an empty spot gets a new instance; an existing tree within 0.3 units is given
            // the new sprite instead of getting a second tree beside it.
            if (treeExisting == null)
            {
                treeExisting = GameObject.Instantiate(_treePrefab).GetComponent<ResourceTree>();
                Map.Default.Place(treeExisting, place);
            }

            treeExisting.SetSprite(_treeSprites[_treeSpriteIndex]);

            if (_treeSprites.Count > 0)
            {
                _treeSpriteIndex = (short)UnityEngine.Random.Range(0, _treeSprites.Count);
            }
        }

        private void DeleteTreeOnPosition(Vector2 place)
        {
            var tree = GetTreeOnPosition(place);
            if (tree != null)
            {
                GameObject.Destroy(tree.gameObject);
            }
        }

        private ResourceTree GetTreeOnPosition(Vector2 place)
        {
            // Returns the first ResourceTree among the hits within 0.3 units, or null.
            int hitCount = Physics2D.OverlapCircleNonAlloc(place, 0.3f, _rayCastColliders);

            for (int i = 0; i < hitCount; i++)
            {
                var tree = _rayCastColliders[i].GetComponent<ResourceTree>();
                if (tree != null)
                {
                    return tree;
                }
            }

            return null;
        }
    }
}
