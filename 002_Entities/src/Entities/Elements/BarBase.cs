/*
 * Base for the small sprite bars drawn over entities. AddTo attaches a subclass to a given object
 * and gives it a background renderer and a tiled foreground child. It registers both with the
 * parent's HideAble if there is one. SetPercentage then sets the foreground width to the clamped
 * fraction, and subclasses choose the foreground sprite through SpriteIndexForPercentage.
 */
using System;
using System.Linq;
using Entities.Components;
using UnityEngine;
using Utils;

namespace Entities.Elements
{
    public abstract class BarBase : MonoBehaviour
    {
        private const float BarHeight = 0.09583f;
        /// <summary>
        /// Lower limit for the fill, so the width never reaches zero; NaN and infinite inputs also
        /// fall to this value.
        /// </summary>
        private const float MinimumPercentage = 1e-06f;
        
        [SerializeField] private GameObject _foreground;
        [SerializeField] private Sprite[] _sprites;
        [SerializeField] private SpriteRenderer _backgroundSpriteRenderer;
        [SerializeField] private SpriteRenderer _foregroundSpriteRenderer;
        
        protected abstract RenderingLayer RenderingLayer { get; }
        
        public Sprite[] ForegroundSprites => _sprites;

        public Sprite BackgroundSprite => _backgroundSpriteRenderer.sprite;
        
        public static T AddTo<T>(GameObject parentObject, GameObject barObject, Sprite[] foregroundSprites, Sprite backgroundSprite) where T : BarBase
        {
            var bar = barObject.AddComponent<T>();
            
            /* setup canvas */
            bar._backgroundSpriteRenderer = barObject.AddComponent<SpriteRenderer>();
            bar._backgroundSpriteRenderer.sprite = backgroundSprite;
            // Uses the subclass's layer on the new component, while the foreground below always
            // uses the Health layer.
            bar._backgroundSpriteRenderer.sortingLayerName = bar.RenderingLayer.SortingLayerName();

            bar._foreground = new GameObject("BarForeground");
            bar._foreground.transform.SetParent(bar.transform, false);
            bar._foreground.transform.localPosition = new Vector3(-0.5f, 0f, 0f);
			bar._foregroundSpriteRenderer = bar._foreground.AddComponent<SpriteRenderer>();
            bar._foregroundSpriteRenderer.sortingLayerName = RenderingLayer.Health.SortingLayerName();
            bar._foregroundSpriteRenderer.sortingOrder = 5;
            // Tiled mode makes size.x the visible width, and SetPercentage sets it to the fill
            // fraction.
            bar._foregroundSpriteRenderer.drawMode = SpriteDrawMode.Tiled;
            bar._foregroundSpriteRenderer.size = new Vector2(1f, BarHeight);
            
            /* setup sprites */
            bar._sprites = foregroundSprites;
            // Starts on the first sprite, or on none if the array is empty.
            bar._foregroundSpriteRenderer.sprite = bar._sprites.FirstOrDefault();

            var parentHideAble = parentObject.GetComponent<HideAble>();
            if (parentHideAble != null)
            {
                parentHideAble.RegisterObject(bar._backgroundSpriteRenderer);
                parentHideAble.RegisterObject(bar._foregroundSpriteRenderer);
            }

            return bar;
        }

        /// <summary>
        /// Index into the foreground sprites; the base always picks the first.
        /// </summary>
        protected virtual int SpriteIndexForPercentage(float percentage)
        {
            return 0;
        }

        public void SetPercentage(float percentage)
        {
            /* Trim fat */
            var clampedPercentage = 
                float.IsNaN(percentage) || float.IsInfinity(percentage) ? MinimumPercentage: 
                Math.Min(Math.Max(percentage, MinimumPercentage), 1f);
            
            // Changes under 0.001 are skipped, so setting a nearly equal value every frame does no
            // renderer work.
            if(Math.Abs(_foregroundSpriteRenderer.size.x - clampedPercentage) < 0.001) {
                return;
            }
            
            // The array must be longer than the largest index a subclass returns.
            var sprite = _sprites[SpriteIndexForPercentage(clampedPercentage)];
            if (_foregroundSpriteRenderer.sprite != sprite)
            {
                _foregroundSpriteRenderer.sprite = sprite;
            }

            var foregroundSize = _foregroundSpriteRenderer.size;
            foregroundSize.x = clampedPercentage;
            
            _foregroundSpriteRenderer.size = foregroundSize;
        }
    }
}
