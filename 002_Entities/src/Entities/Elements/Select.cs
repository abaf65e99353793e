/*
 * Draws the ring under a selectable entity and controls how visible it is. AddTo builds a selector
 * object with a circle collider and a child sprite sized to the radius. Other code sets its state
 * through SetPresentation, Activate, Deactivate, Preview and Blink. Each frame, Update turns that
 * state into an alpha value and applies it with the presentation's colour. A global notification
 * can switch the ring's renderer on or off, and SetHeroic adds an extra mark sprite.
 */
using System;
using System.Collections.Generic;
using Entities.Components;
using Services;
using UnityEngine;
using Utils;
using Convert = System.Convert;

namespace Entities.Elements
{
    public class Select : MonoBehaviour
    {
        /// <summary>
        /// The ring shows only when the notification's UserInfo is the boxed bool true; any other
        /// value hides it.
        /// </summary>
        public const string RefreshSelectorVisibilityNotification = "Selector.RefreshBarVisibilityNotification";
        private static readonly Color32 OwnedColor = new Color32(0, 220, 0, 255);
        /// <summary>
        /// The alpha given here is always replaced by _setColor.
        /// </summary>
        private static readonly Color32 AlliedColor = new Color32(100, 240, 240, 155);
        private static readonly Color32 HostileColor = new Color32(220, 0, 0, 255);
        private static readonly Color32 NeutralColor = new Color32(220, 220, 0, 255);

        /* serialization */
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private SpriteRenderer _heroMarkSpriteRenderer;
        [SerializeField] private Selectable _selectable;

        private List<GameObject> _lines;
        private SelectablePresentation _presentation;
        private bool _active;
        /// <summary>
        /// Set by Preview and cleared at the end of every Update, so it lasts one frame only.
        /// </summary>
        private bool _preview;
        private float _blinkTime;
        private bool _blink;
        private float _alpha = 0f;

        public SpriteRenderer SpriteRenderer {
            get { return _spriteRenderer; }
        }

        public Sprite Sprite {
            get { return _spriteRenderer.sprite; }
        }

        public Material Material {
            get { return _spriteRenderer.sharedMaterial; }
        }

        public SpriteRenderer HeroMarkSpriteRenderer {
            get { return _heroMarkSpriteRenderer; }
        }

        public Selectable Selectable
        {
            get
            {
                // Resolved lazily from the parents when the serialized reference is empty.
                if (_selectable == null)
                {
                    _selectable = GetComponentInParent<Selectable>();
                }

                return _selectable;
            }
        }

        public static Select AddTo(Selectable selectable, float radius, Sprite selectSprite, Material selectMaterial)
        {
            GameObject gobj = new GameObject(){name = "Selector", layer = ObjectLayer.Select.GetGameObjectLayer()};
            var select = gobj.AddComponent<Select>();
            // Starts as neutral (yellow) until the owner calls SetPresentation.
            select.SetPresentation(SelectablePresentation.Neutral);
            select.transform.SetParent(selectable.transform, worldPositionStays:false);

            // Collider
            var collider = gobj.AddComponent<CircleCollider2D>();
            collider.radius = radius;
            // The offset is looked up after parenting, so the search can reach a Unit above the
            // selectable: radius 0.6 gives (0, 0.3) for units and (0, 0) otherwise.
            collider.offset = select._getOffset(radius);

            // SpriteRenderer
            GameObject graphObject = new GameObject(){name = "SelectorGraphic", layer = ObjectLayer.Select.GetGameObjectLayer()};
            graphObject.transform.SetParent(gobj.transform, worldPositionStays:false);
            // Scales the graphic to 2.2 times the radius; radius 0.5 gives 1.1, a little wider
            // than the collider's diameter of 1.0.
            graphObject.transform.localScale = new Vector3(collider.radius * 2.2f, collider.radius * 2.2f, 0.0f);

            select._spriteRenderer = graphObject.AddComponent<SpriteRenderer>();
            select._spriteRenderer.sprite = selectSprite;
            select._spriteRenderer.material = selectMaterial;
            select._spriteRenderer.sortingLayerName = RenderingLayer.Land.SortingLayerName();

            select._selectable = selectable;

            var hideAble = selectable.GetComponent<HideAble>();
            if (hideAble != null)
            {
                hideAble.RegisterObject(select._spriteRenderer);
            }
            
            return select;
        }

        private void Start()
        {
            // Reading renderer.material gives this ring its own material instance; the outline
            // thickness shrinks as the graphic grows, so scale 1.1 gives 1/52.8, about 0.019.
            _spriteRenderer.material.SetFloat("_Thickness", 1 / (_spriteRenderer.gameObject.transform.localScale.x * 48f));

            NotificationCenter.Default.AddObserver(ToggleSelectorVisibility, RefreshSelectorVisibilityNotification);
        }

        private void OnDestroy()
        {
            // Pairs with the AddObserver in Start, so the callback is removed together with the
            // object.
            NotificationCenter.Default.RemoveObserver(ToggleSelectorVisibility);
        }

        private void ToggleSelectorVisibility(Notification notification)
        {
            _spriteRenderer.enabled = notification.UserInfo.Equals(true);
        }

        private Vector2 _getOffset(float radius) {
            if (GetComponentInParent<Units.Unit>() != null)
            {
                return new Vector2(0, radius / 2f);
            }

            return new Vector2(0, 0);
        }

        public void SetPresentation(SelectablePresentation presentation)
        {
            _presentation = presentation;
        }

        private void _setColor(byte alpha)
        {
            var color = NeutralColor;
            switch (_presentation)
            {
                case SelectablePresentation.Owned:
                    color = OwnedColor;
                    break;
                case SelectablePresentation.Allied:
                    color = AlliedColor;
                    break;
                case SelectablePresentation.Hostile:
                    color = HostileColor;
                    break;
                case SelectablePresentation.Neutral:
                    break;
                default:
                    // Any presentation value outside the four cases throws.
                    throw new ArgumentOutOfRangeException();
            }

            color.a = alpha;
            _spriteRenderer.color = color;
        }

        public void Blink()
        {
            _blink = true;
            _blinkTime = 0f;
        }

        public void Update()
        {
            _alpha = 0f;

            if (_blink)
            {
                // A blink lasts 1.5 seconds; during it the ring is fully visible while |sin(10t)|
                // exceeds 0.5, about two thirds of each 0.314 s cycle, and Activate has no effect.
                _blinkTime += Time.deltaTime;

                if (_blinkTime > 1.5f)
                {
                    _blink = false;
                }

                if (Mathf.Abs(Mathf.Sin(_blinkTime * 10f)) > 0.5f)
                {
                    _alpha = 255f;
                }
                else
                {
                    _alpha = 0f;

                    // In the dark phase of a blink, a preview still shows at half strength.
                    if (_preview)
                    {
                        _alpha = 125f;
                    }
                }
            }
            else
            {
                if (_preview)
                {
                    _alpha = 125f;
                }

                // Active is checked after preview, so it wins: both set gives 255, preview alone
                // gives 125, and neither gives 0.
                if (_active)
                {
                    _alpha = 255f;
                }
            }

            _setColor(Convert.ToByte(_alpha));

            // Preview must be called again before the next Update to keep the alpha of 125.
            _preview = false;
        }

        public void Preview()
        {
            _preview = true;
        }

        public void Activate()
        {
            _active = true;
        }

        public void Deactivate()
        {
            _active = false;
        }

        public void SetHeroic(Sprite heroSelectSprite)
        {
            var heroMark = new GameObject
            {
                name = "HeroMark"
            };
            _heroMarkSpriteRenderer = heroMark.AddComponent<SpriteRenderer>();
            _heroMarkSpriteRenderer.sprite = heroSelectSprite;
            _heroMarkSpriteRenderer.color = Color.white;
            _heroMarkSpriteRenderer.sortingLayerName = RenderingLayer.Land.SortingLayerName();
            
            heroMark.transform.SetParent(transform, false);
            // Needs a HideAble on the selectable; each call adds another HeroMark object.
            _selectable.GetComponent<HideAble>().RegisterObject(_heroMarkSpriteRenderer);
        }
    }
}
