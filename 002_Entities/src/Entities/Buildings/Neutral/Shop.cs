/*
 * Runs a shop that sells items as buy abilities and notices a nearby hero. Start turns each item
 * into a BuyAbility slot with a matching ShopItemCooldown at the same position. Update ticks every
 * cooldown each frame and, every three seconds when no hero is set, looks for one within five
 * units to mark with an effect.
 */
using System;
using System.Collections.Generic;
using Abilities;
using Configuration.Entities;
using Effects;
using Entities.Components;
using Entities.Components.Control;
using UnityEngine;
using Utils;

namespace Entities.Buildings.Neutral {
    [Serializable]
    public class ShopItemCooldown {
        public int Position;
        public bool Cooldown;
        public float CooldownTime;
        private float _cooldownTimeRemaining;
        public bool HasCooldown() {
            return this.Cooldown;
        }
        public bool IsCooledDown() {
            // Counts as cooled down once at most 0.1 s remains, so 0.08 s left already passes.
            return !(this._cooldownTimeRemaining - 0.1f > 0);
        }
        public void UpdateCooldown() {
            // Stops ticking once it reaches zero or below, which may be slightly negative after
            // the last frame.
            if (this._cooldownTimeRemaining > 0) {
                this._cooldownTimeRemaining -= Time.deltaTime;
            }
        }

        public void ResetCooldown() {
            this._cooldownTimeRemaining = this.CooldownTime;
        }

        public float GetCooldownPercentage() {
            // Fraction of the cooldown still remaining: 2 s left of 8 gives 0.25.
            return this._cooldownTimeRemaining/this.CooldownTime;
        }

        public void SetCooldownPercentage(float precentage) {
            this._cooldownTimeRemaining = this.CooldownTime * precentage;
        }

        public float GetCooldownTime() {
            return this.CooldownTime;
        }
    }

    public class Shop : Building {
        public Heroic Heroic;
        public ShopConfig Inventory;
        public List<ShopItem> Items = new List<ShopItem>();
        public List<ShopItemCooldown> Cooldowns = new List<ShopItemCooldown>();
        public EffectConfig SelectedEffect;
        private float _checkTime;
        private Effect _effect;

        protected override void Start() {
            base.Start();
            Commanded commanded = GetComponent<Commanded>();
            AbilityCollector abilityCollector = GetComponent<AbilityCollector>();

            if (this.Inventory != null && this.Inventory.Items != null) {
                // Inventory items are appended after any Items already present, so slot positions
                // follow that combined order.
                Items.AddRange(this.Inventory.Items);
            }

            int i = 0;
            foreach (ShopItem shopItem in Items) {
                commanded.AddAbilityMeta(new AbilityMeta(SerializableAbility.Create<BuyAbility>(shopItem.Product)) {
                        Position = i,
                        Owner = abilityCollector,
                        Display = DisplayGroup.Default
                    });

                var sic = new ShopItemCooldown {
                            Cooldown = true,
                            CooldownTime = shopItem.CooldownTime,
                            Position = i
                          };
                // Each cooldown starts full, so every item begins cooling down when the shop
                // starts.
                sic.ResetCooldown();
                Cooldowns.Add(sic);

                i++;
            }
        }

        public void Update() {
            foreach (ShopItemCooldown cooldown in Cooldowns) {
                cooldown.UpdateCooldown();
            }

            // A hero that wanders beyond five units is dropped and its effect returned; the
            // three-second scan is skipped for that frame.
            if (Heroic != null && Vector2.Distance(transform.position, Heroic.transform.position) > 5.0f) {
                if (_effect != null) {
                    EffectPool.Default.ReturnEffect(_effect);
                }

                this.Heroic = null;
                return;
            }

            _checkTime += Time.deltaTime;

            if (_checkTime < 3.0f) {
                return;
            }

            _checkTime = 0.0f;

            if (this.Heroic != null) {
                return;
            }

            Collider2D[] nearest = Physics2D.OverlapCircleAll(transform.position, 5.0f, Mask.GroundUnit.GetMask());
            foreach (Collider2D c in nearest) {           
                // Heroic is overwritten for each collider, so with no hero in range it ends null
                // and the next scan runs three seconds later.
                Heroic = c.GetComponent<Heroic>();

                if (Heroic != null) {
                    _effect = EffectPool.Default.GetEffect(SelectedEffect, Heroic.gameObject);
                    return;
                }
            }
        }
    }
}
