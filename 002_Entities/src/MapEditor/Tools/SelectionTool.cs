/*
 * Selects the map object under a left-click and hands it to MapEditor.Default; any other button,
 * or deactivating the tool, clears the selection. Dragging goes to whichever editor
 * MapEditor.Default currently has selected.
 */
using System;
using System.Collections.Generic;
using Entities.Buildings;
using Entities.Units;
using MapEditor.Common;
using Objects;
using Placeables;
using UnityEngine;

namespace MapEditor.Tools
{
    public class SelectionTool : AEditorTool
    {
        private readonly Collider2D[] _rayCastColliders = new Collider2D[10];

        /// <summary>
        /// Order matters: the first type found among any of the hits wins, so a Building beats a
        /// Unit, and a bare Placeable is the last resort.
        /// </summary>
        private readonly List<Type> _prioritizedComponents = new List<Type>
        {
            typeof(Building),
            typeof(Unit),
            typeof(CampSpawner),
            typeof(MapEditorMarker),
            typeof(ResourceTree),
            typeof(Placeable)
        };

        public override string Name => "Selection tool";

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
            MapEditor.Default.SelectedComponent(null);
        }

        public override bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            return MapEditor.Default.SelectedEditor.CanStartDrag(button, startPosition, endPosition);
        }

        public override void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            MapEditor.Default.SelectedEditor.OnDrag(button, startPosition, endPosition);
        }

        public override void OnMouseMove(Vector2 position)
        {
        }

        public override void OnMouseButtonUp(short button, Vector2 position)
        {
            if (button != 0)
            {
                MapEditor.Default.SelectedComponent(null);
                return;
            }

            var detectedOnPosition = DetectOnPosition(position);
            // A click on empty ground leaves the current selection unchanged.
            if (detectedOnPosition != null)
            {
                MapEditor.Default.SelectedComponent(detectedOnPosition);
            }
        }

        private Component DetectOnPosition(Vector2 place)
        {
            // Looks within 0.3 units of the click and keeps at most 10 colliders.
            var hitCount = Physics2D.OverlapCircleNonAlloc(place, 0.3f, _rayCastColliders);

            // Types form the outer loop, so priority outranks hit order: a Unit that comes before
            // a Building among the hits still loses to it.
            foreach (var type in _prioritizedComponents)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    var component = _rayCastColliders[i].GetComponent(type);
                    if (component != null)
                    {
                        return component;
                    }
                }
            }

            // A second pass searches up each collider's hierarchy and catches objects whose
            // collider sits on a child of the component's GameObject.
            foreach (var type in _prioritizedComponents)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    var component = _rayCastColliders[i].GetComponentInParent(type);
                    if (component != null)
                    {
                        return component;
                    }
                }
            }

            return null;
        }
    }
}
