/*
 * Asset that builds a sprite-animated effect: a new GameObject with a SpriteEffect, a
 * SpriteRenderer on the chosen sorting layer and an Animated component set up from RenderConfig.
 */
using Configuration;
using Entities.Components;
using UnityEngine;

namespace Effects
{
    [CreateAssetMenu(menuName = "Effect/Sprite based")]
    public class SpriteEffectConfig : EffectConfig
    {
        [SerializeField] public RenderedConfig RenderConfig;
        [SerializeField] public Utils.RenderingLayer RenderingLayer;
        [SerializeField] public bool Continous;
        [SerializeField] public bool AutoReturn;
        [SerializeField] public Vector2 Offset;

        protected override Effect OnCreate()
        {
            var effect = new GameObject(name).AddComponent<SpriteEffect>();
            effect.Continous = Continous;
            effect.AutoReturn = AutoReturn;
            effect.Offset = Offset;

            var spriteRenderer = effect.gameObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sortingLayerName = Utils.RenderingLayerExtensions.SortingLayerName(RenderingLayer);

            // Animated drives the clip that SpriteEffect.Play starts, so it must be added here for
            // Play to work.
            Animated.AddTo(effect, RenderConfig);

            return effect;
        }
    }
}
