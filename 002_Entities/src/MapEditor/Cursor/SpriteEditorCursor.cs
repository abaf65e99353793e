/*
 * Draws the editor cursor as copies of one sprite, one SpriteRenderer per position from a
 * pluggable calculator: the brush calculator while hovering and the range calculator while
 * dragging. Renderers are pooled in _renderers, grown on demand and hidden rather than destroyed
 * when fewer positions are needed; only Deactivate destroys them. With no sprite set, mouse moves
 * and drags are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using MapEditor.PositionCalculation;
using UnityEngine;
using Utils;

namespace MapEditor.Cursor
{
    public class SpriteEditorCursor : IEditorCursor
    {
        private readonly Vector2 _offset;
        private readonly Vector2 _scale;
        private Sprite _sprite;

        private readonly List<SpriteRenderer> _renderers = new List<SpriteRenderer>();

        private IEditorBrushCalculator _pointCalculator = new EditorPassPointBrushCalculator();
        private IEditorRangeCalculator _rangeCalculator = new EditorNodeOutlineRangeCalculator();

        public SpriteEditorCursor(Sprite sprite, Vector2 scale)
        {
            _sprite = sprite;
            _offset = Vector2.zero;
            _scale = scale;
        }

        public SpriteEditorCursor(Sprite sprite, Vector2 offset, Vector2 scale)
        {
            _sprite = sprite;
            _offset = offset;
            _scale = scale;
        }

        public Vector2 LastPosition { get; private set; }

        public void SetSprite(Sprite sprite, bool flipX)
        {
            _sprite = sprite;

            // Existing renderers are updated in place. A null sprite leaves them blank and stops
            // later mouse updates until a sprite is set again.
            _renderers.ForEach(sr =>
            {
                sr.sprite = sprite;
                sr.flipX = flipX;
            });
        }

        public void SetBrushCalculator(IEditorBrushCalculator newPointCalculator)
        {
            _pointCalculator = newPointCalculator;
        }

        public void SetRangeCalculator(IEditorRangeCalculator newRangeCalculator)
        {
            _rangeCalculator = newRangeCalculator;
        }
        
        public void Activate()
        {
            // Creates the first renderer only if none exist and a sprite is set, since
            // CreateSpriteRenderer reads the sprite's name.
            if (_renderers.Count == 0 && _sprite != null)
            {
                _renderers.Add(CreateSpriteRenderer());
            }
        }

        public void Deactivate()
        {
            _renderers.ForEach(sr =>
            {
                Object.Destroy(sr.gameObject);
            });
            _renderers.Clear();
        }
        
        public void OnMouseMove(Vector2 position)
        {
            if (_sprite == null)
                return;

            LastPosition = position;
            // LastPosition is only tracked while a sprite is set.
            DrawCursorAtPositions(_pointCalculator.CalculatePositions(position));
        }

        public void OnMouseDrag(Vector2 startPosition, Vector2 endPosition)
        {
            if (_sprite == null)
                return;
            
            LastPosition = endPosition;
            DrawCursorAtPositions(_rangeCalculator.CalculatePositions(startPosition, endPosition));
        }

        private void DrawCursorAtPositions(IEnumerable<Vector2> positions)
        {
            // Grows the pool to at least the number of positions; it never shrinks here.
            while (positions.Count() > _renderers.Count)
            {
                _renderers.Add(CreateSpriteRenderer());
            }

            for (int index = 0; index < _renderers.Count; index++)
            {
                // Renderers beyond the position count are hidden: with three renderers and one
                // position, the first is placed and the other two are hidden. SetActive runs only
                // when the state changes.
                var active = index < positions.Count();

                if (active)
                {
                    _renderers[index].transform.position = positions.ElementAt(index) + _offset;
                }

                if (_renderers[index].gameObject.activeInHierarchy != active)
                {
                    _renderers[index].gameObject.SetActive(active);
                }
            }
        }
        
        public void OnMouseDragOver()
        {
            // Hides all renderers without releasing them, so the next move reuses the pool.
            _renderers.ForEach(sr => { sr.gameObject.SetActive(false); });
        }

        private SpriteRenderer CreateSpriteRenderer()
        {
            var spriteRendererGameObject = new GameObject(_sprite.name);
            var spriteRenderer = spriteRendererGameObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = _sprite;
            // Drawn on the UI sorting layer and scaled by the constructor's scale; the offset is
            // applied only when positioning.
            spriteRenderer.sortingLayerName = RenderingLayerExtensions.SortingLayerName(RenderingLayer.UI);
            spriteRenderer.transform.localScale = new Vector3(_scale.x, _scale.y, 1f);
            return spriteRenderer;
        }
    }
}
