/*
 * Places copies of a prefab onto the map and removes placed objects at the points a brush
 * calculator derives from the mouse position. Mouse moves and releases go to a SpriteEditorCursor
 * that previews the prefab's sprite. On release, the left button places at every brush point and
 * any other button deletes there. When the prefab has an Animated component, the tool keeps a
 * chosen direction and state, cycled by scroll or keys, and both the cursor sprite and each placed
 * copy use them. Subclasses adjust behaviour through the placement and deletion hooks and the
 * search radius.
 */
using Assemblies.Common;
using Assemblies.Common.Enums;
using Entities.Components;
using MapEditor.Cursor;
using MapEditor.PositionCalculation;
using Maps;
using Objects;
using Placeables;
using UnityEngine;

namespace MapEditor.Tools
{
    public class PlaceObjectTool : AEditorTool
    {
        private readonly SpriteEditorCursor _cursor;

        /// <summary>
        /// Hit buffer for overlap queries; hits beyond its 20 slots are not returned.
        /// </summary>
        private readonly Collider2D[] _rayCastColliders = new Collider2D[20];

        private IEditorBrushCalculator _pointCalculator;

        private readonly GameObject _prefab;

        private Direction _direction;

        private string _state;

        public PlaceObjectTool(GameObject prefab)
        {
            _prefab = prefab;
            // At this point _direction and _state still hold their defaults; the sprite is
            // replaced below once the prefab's Animated component supplies them.
            _cursor = new SpriteEditorCursor(GetSprite(), Vector2.one);
            var animatedComponent = _prefab != null ? _prefab.GetComponent<Animated>() : null;
            if (animatedComponent != null)
            {
                _direction = animatedComponent.GetDirection();
                _state = animatedComponent.GetState();
                // The cursor sprite is mirrored only when the animation config supports flipping
                // and the chosen direction calls for a horizontal flip.
                _cursor.SetSprite(GetSprite(), animatedComponent.RenderedConfig.SupportsFlipping && _direction.FlipX());
            }

            SetPointCalculator(new EditorPassPointBrushCalculator());
        }

        public override string Name => "Place object";

        public GameObject Prefab => _prefab;

        protected void SetPointCalculator(IEditorBrushCalculator newEditorBrushCalculator)
        {
            // Cursor and tool share one calculator so the preview matches the points that get
            // placed or deleted.
            _pointCalculator = newEditorBrushCalculator;
            _cursor.SetBrushCalculator(_pointCalculator);
        }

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
                    PutObjectOnPosition(newPoint);
                }
            }
            else
            {
                foreach (var whereToDelete in _pointCalculator.CalculatePositions(position))
                {
                    DeleteObjectOnPosition(whereToDelete);
                }
            }
        }

        public override void OnScroll(Vector2 scrollDelta)
        {
            // Horizontal scroll over 0.1 cycles the state and vertical scroll over 0.7 cycles the
            // direction, so a diagonal scroll can do both; a positive delta steps forward.
            if (Mathf.Abs(scrollDelta.x) > 0.1)
            {
                CycleState(scrollDelta.x > 0);
            }

            if (Mathf.Abs(scrollDelta.y) > 0.7)
            {
                CycleDirection(scrollDelta.y > 0);
            }
        }

        public override void OnKeyDown(KeyCode keyCode)
        {
            // R steps the state forward and F back; Q steps the direction forward and E back.
            if (keyCode == KeyCode.R || keyCode == KeyCode.F)
            {
                CycleState(keyCode == KeyCode.R);
            }

            if (keyCode == KeyCode.Q || keyCode == KeyCode.E)
            {
                CycleDirection(keyCode == KeyCode.Q);
            }
        }

        private void PutObjectOnPosition(Vector2 place)
        {
            // Clearing first keeps one object per spot: any Placeable within GetRadius of the
            // point is removed before the new copy goes in.
            DeleteObjectOnPosition(place);

            var gameObject = GameObject.Instantiate(_prefab);

            var placeable = gameObject.GetComponent<Placeable>();
            // Gives the copy the prefab's name in place of the name Instantiate generates.
            gameObject.name = _prefab.name;

            var animatedComponent = placeable.GetComponent<Animated>();
            if (animatedComponent != null)
            {
                animatedComponent.SetDirection(_direction);
                animatedComponent.SetState(_state, "Idle");
            }

            // The hook runs before Map.Default.Place, so subclasses can configure the copy, such
            // as its owner, before the map receives it.
            OnBeforePlace(placeable, place);
            Map.Default.Place(placeable, place);
        }

        private void DeleteObjectOnPosition(Vector2 place)
        {
            int hitCount = Physics2D.OverlapCircleNonAlloc(place, GetRadius(), _rayCastColliders);

            for (int i = 0; i < hitCount; i++)
            {
                var placeable = _rayCastColliders[i].GetComponent<Placeable>();
                if (placeable != null)
                {
                    OnBeforeDelete(placeable);
                    Map.Default.Delete(placeable);
                }
            }
        }

        /// <summary>
        /// Uses the Animated sprite for the current direction and state, else the SpriteRenderer
        /// sprite, else null when the prefab is missing or has neither.
        /// </summary>
        private Sprite GetSprite()
        {
            if (_prefab == null)
            {
                return null;
            }

            var animatedComponent = _prefab.GetComponent<Animated>();
            if (animatedComponent != null)
            {
                return animatedComponent.GetDirectionSprite(_direction, _state);
            }

            var sr = _prefab.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                return sr.sprite;
            }

            return null;
        }

        /// <summary>
        /// Search radius for clearing a spot: the prefab's Base.CollisionSoftDistance when present,
        /// otherwise 0.5.
        /// </summary>
        protected virtual float GetRadius()
        {
            if (_prefab == null)
            {
                return 0.5f;
            }

            var bps = _prefab.GetComponent<Base>();
            if (bps != null)
            {
                return bps.CollisionSoftDistance();
            }

            return 0.5f;
        }

        private void CycleDirection(bool next)
        {
            if (_prefab == null)
            {
                return;
            }

            var e = _prefab.GetComponent<Animated>();
            if (e == null)
            {
                return;
            }

            // The new direction comes from the prefab's Animated component, and the cursor sprite
            // and flip are refreshed to match.
            _direction = e.GetOtherDirection(next, _direction);
            _cursor.SetSprite(GetSprite(), e.RenderedConfig.SupportsFlipping && _direction.FlipX());
        }

        private void CycleState(bool next)
        {
            if (_prefab == null)
            {
                return;
            }

            var e = _prefab.GetComponent<Animated>();
            if (e == null)
            {
                return;
            }

            // State cycling mirrors direction cycling and keeps the current direction's flip for
            // the new cursor sprite.
            _state = e.GetOtherState(next, _state);
            _cursor.SetSprite(GetSprite(), e.RenderedConfig.SupportsFlipping && _direction.FlipX());
        }

        /// <summary>
        /// Empty hooks for subclasses; PlaceUnitTool uses the placement hook to assign a player.
        /// </summary>
        protected virtual void OnBeforePlace(Placeable placeable, Vector2 place)
        {
        }

        protected virtual void OnBeforeDelete(Placeable placeable)
        {
        }
    }
}
