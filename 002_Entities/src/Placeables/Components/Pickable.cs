/*
 * Represents a world pickup for an item config. Start builds an "Interactor" child on the Item
 * layer with a polygon collider from the sprite, adds a hidden outline, plays a pooled effect when
 * one is configured, and fills the charges from the config. Update counts the cooldown down and
 * times the outline. CreateItem turns the pickup into an inventory item carrying the current
 * charges and cooldown, and the effect goes back to the pool when the object is destroyed.
 */
using System.Collections.Generic;
using Effects;
using Inventory.Configs;
using UnityEngine;

namespace Placeables.Components
{
    [RequireComponent(typeof(CircleBase))]
    public class Pickable : MonoBehaviour
    {
        [SerializeField]
        public ItemConfig Ability;

        [SerializeField]
        private EffectConfig _effectConfig;

        /// <summary>
        /// While positive it drops by the frame time, so it can end slightly below zero.
        /// </summary>
        public float CooldownTimeRemaining { get; set; }
        public int ChargesRemaining { get; set; }

        private cakeslice.Outline _outline;
        private float _showOutlineTime;
        private Effect _effect;

        public void Start()
        {
            var dropTo = new GameObject
            {
                name = "Interactor",
                layer = Utils.ObjectLayerExtensions.GetGameObjectLayer(Utils.ObjectLayer.Item)
            };

            dropTo.transform.SetParent(transform, false);

            var sprite = GetComponent<SpriteRenderer>().sprite;
            var points = new List<Vector2>();
            sprite.GetPhysicsShape(0, points);

            var polyCollider = dropTo.AddComponent<PolygonCollider2D>();
            polyCollider.points = points.ToArray();

            _outline = gameObject.AddComponent<cakeslice.Outline>();
            _outline.eraseRenderer = true;

            // The effect is used only when both a config and a pool exist.
            if (_effectConfig != null && EffectPool.Default != null)
            {
                _effect = EffectPool.Default.GetEffect(_effectConfig, gameObject);
                _effect.Play();
            }

            // Overwrites any charge count set before Start; Ability must be assigned.
            ChargesRemaining = Ability.Charges;
        }

        private void OnDestroy()
        {
            if (_effect != null && EffectPool.Default != null)
            {
                EffectPool.Default.ReturnEffect(_effect);
            }
        }

        public Inventory.Item CreateItem()
        {
            var item = Ability.CreateItem();
            // The new item takes over the remaining charges and cooldown rather than the config's
            // defaults.
            item.SetCharges(ChargesRemaining, CooldownTimeRemaining);
            return item;
        }

        public void ShowOutline()
        {
            // Unlike Interactive, the outline is shown regardless of any earlier use.
            _outline.eraseRenderer = false;
            _showOutlineTime = 0.2f;
        }
        
        private void Update()
        {
            if (CooldownTimeRemaining > 0)
            {
                CooldownTimeRemaining -= Time.deltaTime;
            }
            
            if (!(_showOutlineTime > 0)) return;
            
            _showOutlineTime -= Time.deltaTime;
            
            if (_showOutlineTime <= 0)
            {
                _showOutlineTime = 0;
                _outline.eraseRenderer = true;
            }
        }
    }
}
