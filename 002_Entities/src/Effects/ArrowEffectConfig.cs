/*
 * Asset that builds a pointing-arrow effect at runtime: a new GameObject with an ArrowEffect and a
 * SpriteRenderer, configured from the fields below, with no prefab involved.
 */
using Configuration;
using Utils;
using UnityEngine;

namespace Effects
{
    [CreateAssetMenu(menuName = "Effect/PointingArrow")]
    public class ArrowEffectConfig : EffectConfig
    {
        [SerializeField] public Sprite Sprite;
        [SerializeField] public RenderingLayer RenderingLayer;
        [SerializeField] public bool Continous;
        [SerializeField] public bool AutoReturn;
        [SerializeField] public Vector2 Offset;

        protected override Effect OnCreate()
        {
            // The GameObject is named after this asset; EffectConfig.Create then renames it to the
            // requested name, which is the key the pool uses.
            ArrowEffect effect = new GameObject(name).AddComponent<ArrowEffect>();
            effect.Continous = Continous;
            effect.AutoReturn = AutoReturn;
            effect.Offset = Offset;
            
            SpriteRenderer spriteRenderer = effect.gameObject.AddComponent<SpriteRenderer>();
            // The serialized layer enum is turned into a Unity sorting layer name, so the arrow
            // draws in that layer.
            spriteRenderer.sortingLayerName = RenderingLayerExtensions.SortingLayerName(RenderingLayer);
            spriteRenderer.sprite = Sprite;

            return effect;
        }
    }
}
