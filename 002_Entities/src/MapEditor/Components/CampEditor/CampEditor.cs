/*
 * A map editor panel for creep camps that holds the list of unit products a camp can use and a
 * collapsible content area. Adding a camp creates a red CreepCamp marker carrying a disabled
 * CampSpawner and hands it to a MarkerTool for placement. When that tool is cancelled, the placed
 * marker's spawner becomes the selected component. RedrawSpawns gives each spawn entry a sprite
 * showing its unit facing its direction.
 */
using System.Collections.Generic;
using Assemblies.Common;
using Configuration.Product;
using EventManagement.Data;
using JetBrains.Annotations;
using MapEditor.Common;
using MapEditor.Tools;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace MapEditor.Components.CampEditor
{
    public class CampEditor : AMapEditorComponent
    {
        [SerializeField]
        private Text _collapseButtonText;

        [SerializeField]
        private Transform _contentContainer;

        [SerializeField]
        private List<UnitProduct> _units = new List<UnitProduct>();

        public List<UnitProduct> AllUnits => _units;

        private static CampEditor _default;

        /// <summary>
        /// The instance is found by a scene search on first access and cached; if none exists, null
        /// is returned and the search runs again next time.
        /// </summary>
        public static CampEditor Default
        {
            get
            {
                if (!_default)
                {
                    _default = FindObjectOfType<CampEditor>();
                }

                return _default;
            }
        }

        private void Start()
        {
            // The collapsed state lives only in the button text, so the content visibility is
            // synced to it here at start.
            _contentContainer.gameObject.SetActive(!IsCollapsed());
        }

        public override void OnDeactivated()
        {
        }

        [UsedImplicitly]
        public void OnCollapseClick()
        {
            // The text is flipped first and IsCollapsed then reads the new text: from "-" the text
            // becomes "+", IsCollapsed is true and the content is hidden.
            _collapseButtonText.text = IsCollapsed() ? "-" : "+";
            _contentContainer.gameObject.SetActive(!IsCollapsed());
        }

        public static Objects.CampSpawner CreateCampMarker(Vector2 position, Transform markerContainer)
        {
            var marker = MapEditor.Default.CreateMarker(global::MapEditor.Common.MapEditorMarker.Type.CreepCamp, Color.red, position);
            marker.transform.SetParent(markerContainer);

            var campSpawner = marker.gameObject.AddComponent<Objects.CampSpawner>();
            // The spawner stays disabled so the marker in the editor does not run its spawning
            // logic.
            campSpawner.enabled = false;
            return campSpawner;
        }

        public static void RedrawSpawns(Objects.CampSpawner campSpawner)
        {
            // The callback runs once per spawn entry with that entry's position and facing
            // direction.
            campSpawner.EnumerateSpawns((unitFlowData, position, direction) =>
            {
                var spriteRenderer = unitFlowData.GetComponent<SpriteRenderer>();

                //for now, the sprite is used just for fade in/out
                if (spriteRenderer == null)
                {
                    // A renderer is added only once per entry and then reused on later redraws.
                    spriteRenderer = unitFlowData.gameObject.AddComponent<SpriteRenderer>();
                    spriteRenderer.sortingLayerName = RenderingLayer.Land.SortingLayerName();
                }

                spriteRenderer.transform.position = position;
                var animations = unitFlowData.UnitProduct.Prefab.GetComponent<Entities.Components.Animated>();
                if (animations != null)
                {
                    spriteRenderer.sprite = animations.GetDirectionSprite(direction);
                    // Flipping is applied only when the unit's animation config supports it and
                    // the direction asks for a horizontal flip.
                    spriteRenderer.flipX = animations.RenderedConfig.SupportsFlipping && direction.FlipX();
                }
            });
        }

        [UsedImplicitly]
        public void OnAddCampClick()
        {
            var campSpawner =
                CreateCampMarker(Vector2.one, MapEditor.Default.CampContainer);

            var tool = new MarkerTool(campSpawner.GetComponent<MapEditorMarker>(),
                MapEditor.Default.MarkerPrefab.GetSpriteForType(MapEditorMarker.Type.CreepCamp));
            // OnToolCancelled is passed as the callback to run when the tool is cancelled.
            MapEditor.Default.SetTool(tool, OnToolCancelled);
        }

        private void OnToolCancelled(IEditorTool cancelledTool)
        {
            if (cancelledTool is MarkerTool mt)
            {
                // The marker may have been destroyed while the tool was active, and then nothing
                // is selected.
                if (mt.Marker != null)
                {
                    MapEditor.Default.SelectedComponent(mt.Marker.GetComponent<Objects.CampSpawner>());
                }
            }
        }

        private bool IsCollapsed()
        {
            // "+" means the content is hidden and "-" means it is shown.
            return _collapseButtonText.text == "+";
        }
    }
}
