/*
 * Adds a minimap sprite as a child of a game entity and keeps its colour in step with the entity's
 * owner and the current colouring scheme. AddTo builds the child, sizes it by building grid or a
 * fixed factor, maps the parent's sorting layer to a minimap layer and starts it yellow. Start
 * reads the minimap's allied mode and the owner's colour. RegisterPlayer, DeregisterPlayer,
 * Deselected and the scheme-change notification all end in UpdateVisual. In allied mode the colour
 * comes from the active player's relation to the owner instead of the stored owner colour.
 */
using Entities.Components;
using JetBrains.Annotations;
using Services;
using UnityEngine;
using Utils;
using Assemblies.Common.Enums;

namespace UI.BottomPanel.MiniMapPanel
{
    /// <summary>
    ///     Minimap visual representation.
    ///     During execution, it is representing building, human, or object on minimap.
    /// </summary>
    public class Minimaped : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;
        /// <summary>
        /// When true, UpdateVisual shows relation colours (yellow, green, red) in place of the
        /// owner colour held in _color.
        /// </summary>
        private bool _alliedColorMode;
        
        private Loyal _loyalLazy;

        private Color _color = DefaultColor;

        public Sprite Sprite => _spriteRenderer.sprite;
        
        private Loyal Loyal
        {
            get
            {
                // If the entity has no Loyal component the cache stays null, so the lookup repeats
                // on every access.
                if (_loyalLazy == null) { _loyalLazy = GetComponent<Loyal>(); }
                return _loyalLazy;
            }
        }
        
        private static readonly Color DefaultColor = Color.yellow;
        private static readonly Color AlliedColor = Color.green;
        private static readonly Color EnemyColor = Color.red;

        public const string ChangeColoringSchemeNotification = "Minimaped.ChangeColoringSchemeNotification";
        
        public static Minimaped AddTo(GameObject parentObject, Sprite minimapSprite)
        {
            // SetHeroic and Selected find this child by the name "MinimapObject", so the name must
            // stay as it is.
            var minimapObject = new GameObject
            {
                name = "MinimapObject",
                layer = ObjectLayer.Minimap.GetGameObjectLayer()
            };
            minimapObject.transform.SetParent(parentObject.transform, false);
            // The Minimaped component goes on the parent; only the SpriteRenderer lives on the
            // child.
            var minimaped = parentObject.gameObject.AddComponent<Minimaped>();
            minimaped._spriteRenderer = minimapObject.AddComponent<SpriteRenderer>();
            minimaped._spriteRenderer.sprite = minimapSprite;

            // HACK - buildings should use generally a minimap object that is scaled 
            // depending on the buildings grid
            var building = parentObject.GetComponent<Entities.Buildings.Building>();
            if (building != null)
            {
                var gridConfined = building.GetComponent<Placeables.GridConfined>();
                // Buildings scale by grid footprint, so a 3 by 2 building gets a 3 by 2 marker;
                // every other entity is doubled in size.
                minimapObject.transform.localScale = new Vector3(gridConfined.Width, gridConfined.Height, 0);
            }
            else
            {
                minimapObject.transform.localScale = Vector3.one * 2f;
            }

            // The parent must carry a SpriteRenderer. Land and Air map to their minimap layers,
            // and any other layer leaves the child on the renderer's default sorting layer.
            if (parentObject.GetComponent<SpriteRenderer>().sortingLayerName == RenderingLayer.Land.ToString())
            {
                minimapObject.GetComponent<SpriteRenderer>().sortingLayerName = RenderingLayer.MinimapLand.SortingLayerName();
            }

            if (parentObject.GetComponent<SpriteRenderer>().sortingLayerName == RenderingLayer.Air.ToString())
            {
                minimapObject.GetComponent<SpriteRenderer>().sortingLayerName = RenderingLayer.MinimapAir.SortingLayerName();
            }

            minimaped._alliedColorMode = false;
            minimaped._color = DefaultColor;
            minimaped._spriteRenderer.color = minimaped._color;
            
            var hideAble = parentObject.GetComponent<HideAble>();
            // The minimap renderer is handed to the parent's HideAble component when there is one.
            if (hideAble != null) { hideAble.RegisterObject(minimaped._spriteRenderer); }
            return minimaped;
        }

        public void SetHeroic(Sprite minimapSprite)
        {
            Transform t = transform.Find("MinimapObject");
            // Heroic units get a 3.5x marker with their own sprite, replacing the scale set in
            // AddTo.
            t.transform.localScale = Vector3.one * 3.5f;
            t.GetComponent<SpriteRenderer>().sprite = minimapSprite;
        }

        private void Awake()
        {
            NotificationCenter.Default.AddObserver(OnChangeColoringSchemeNotification, ChangeColoringSchemeNotification);
        }

        private void OnChangeColoringSchemeNotification(Notification notification)
        {
            // The payload must be a boxed bool; any other payload throws on the cast.
            _alliedColorMode = (bool) notification.UserInfo;
            UpdateVisual();
        }

        private void OnDestroy() { NotificationCenter.Default.RemoveObserver(OnChangeColoringSchemeNotification); }

        private void Start()
        {
            _alliedColorMode = MiniMap.Default != null && MiniMap.Default.IsAlliedMode;
            // This enables the SpriteRenderer on the entity itself, not the one on the minimap
            // child.
            GetComponent<SpriteRenderer>().enabled = true;

            Loyal loyal = Loyal;
            // Owned entities take their owner's colour; unowned ones fall back to yellow.
            if (loyal != null && loyal.Player != null)
            {
                RegisterPlayer(loyal.Player);
            }
            else
            {
                _color = DefaultColor;
                UpdateVisual();
            }
        }

        [UsedImplicitly]
        public void Selected() { transform.Find("MinimapObject").GetComponent<SpriteRenderer>().color = Color.white; }

        [UsedImplicitly]
        public void Deselected() { UpdateVisual(); }

        [UsedImplicitly]
        public void RegisterPlayer(Player player)
        {
            _color = player == null ? DefaultColor : Loyal.GetMinimapColor();
            UpdateVisual();
        }

        [UsedImplicitly]
        public void DeregisterPlayer(Player player)
        {
            _color = DefaultColor;
            UpdateVisual();
        }

        private void UpdateVisual()
        {
            // Entities without a Loyal component always show yellow, whatever the scheme.
            if (Loyal == null)
            {
                _spriteRenderer.color = DefaultColor;
            }
            else
            {
                _spriteRenderer.color = _alliedColorMode
                    ? GetAlliedColor()
                    : _color;
            }
        }

        private Color GetAlliedColor()
        {
            // This needs an active player. Neutral or unowned entities are yellow, own units and
            // allies are green, and enemies are red.
            switch (Services.PlayerManager.Default.GetActive().EvaluateRelationship(Loyal))
            {
                case Relation.None:
                case Relation.Neutral:
                    return DefaultColor;
                case Relation.Owned:
                case Relation.Ally:
                    return AlliedColor;
                case Relation.Enemy:
                    return EnemyColor;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
