/*
 * Buys an IBuyable stored in Data1 from a shop owner, on behalf of the shop's hero. The shop comes
 * from meta.Owner and the hero from shop.Heroic. The paying player comes from the hero's Loyal
 * component, and cooldowns are tracked per slot through meta.Position. Validate checks four things
 * in order: the hero exists, the backpack is not full, the slot has cooled down, and there are
 * enough resources. Activate and the positional Perform only return that result. The plain Perform
 * validates, resets the slot cooldown, pays the cost, calls Buy for the hero's entity, and returns
 * the validation.
 */
using System.Linq;
using AI;
using Abilities;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Product;
using Entities;
using Entities.Buildings.Neutral;
using Entities.Components;
using JetBrains.Annotations;
using UI;
using UnityEngine;
using Utils;

namespace Abilities
{
    [UsedImplicitly]
    public class BuyAbility : SerializedAbilityExecutor
    {

        /// <summary>
        /// Resolves meta.Owner to its Shop and then to the shop's Heroic; the owner must carry a
        /// Shop.
        /// </summary>
        private Heroic GetHeroic(AbilityMeta meta)
        {
            return GetShop(meta).Heroic;
        }

        private Player GetPlayer(AbilityMeta meta)
        {
            return GetHeroic(meta).GetComponent<Loyal>().Player;
        }

        private Shop GetShop(AbilityMeta meta)
        {
            return meta.Owner.GetComponent<Shop>();
        }

        public ShopItemCooldown GetCooldownItem(AbilityMeta meta)
        {
            // Indexed by the ability's slot position, so Cooldowns needs an entry for every slot
            // that holds this ability.
            return GetShop(meta).Cooldowns[meta.Position];
        }

        public override bool IsCooledDown(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return GetCooldownItem(meta).IsCooledDown();
        }

        public override float GetCooldownPercentage(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return GetCooldownItem(meta).GetCooldownPercentage();
        }

        public override AbilityGroupable? GetAbilityGroupable(SerializableAbility serializableAbility)
        {
            return AbilityGroupable.Group;
        }

        public override string GetIdentifier(SerializableAbility serializableAbility)
        {
            var product = Product(serializableAbility);
            // If Data1 is not an IBuyable the identifier is "Invalid"; otherwise it is "Produce"
            // plus the ID, so "Potion" gives "ProducePotion".
            if (product == null) return "Invalid";
            return string.Format("Produce{0}", product.ID);
        }

        private static IBuyable Product(SerializableAbility serializableAbility)
        {
            return serializableAbility.Data1 as IBuyable;
        }

        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return AbilityMeta.FormatLabel(Product(serializableAbility).Label, meta.Shortcut);
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            string result = AbilityMeta.FormatDescription(Product(serializableAbility).Description);
            // For item products, the item's own description replaces the formatted product
            // description entirely.
            if (Product(serializableAbility) is ItemProduct)
            {
                result = ((ItemProduct)Product(serializableAbility)).Item.GetDescription(meta);
            }

            if (CanUse(meta, serializableAbility)) return result;

            return result;
        }

        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // The default Race is used unless meta, its owner and the owner's entity are all
            // present.
            var race = default(Race);
            if (meta != null && meta.Owner != null && meta.Owner.GetEntity() != null)
            {
                race = meta.Owner.GetEntity().Race;
            }

            return Product(serializableAbility).IconConfig.GetIcon(race);
        }

        public override bool CanShow(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // Always visible and usable; all gating happens in Validate when the ability is
            // activated or performed.
            return true;
        }

        public override bool CanUse(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return true;
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return Validate(meta, serializableAbility);
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            // The positional overload only validates and never pays or buys.
            return Activate(meta, serializableAbility);
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            AbilityValidation result = Validate(meta, serializableAbility);
            Shop shop = meta.Owner.GetComponent<Shop>();
            // The steps run in this order: the slot cooldown is reset, the hero's player pays the
            // cost, and the product is bought for the hero's entity.
            GetCooldownItem(meta).ResetCooldown();
            GetHeroic(meta).GetComponent<Loyal>().Player.Pay(Product(serializableAbility).Cost);
            MonoBehaviour product = Product(serializableAbility).Buy(shop.Heroic.GetEntity()) as MonoBehaviour;
            return result;
        }

        private AbilityValidation Validate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // A missing hero is checked first because every later check dereferences the hero.
            if (GetHeroic(meta) == null) return new AbilityValidation
            {
                Error = Error.InvalidTarget,
                Owner = meta.Owner,
                Ability = serializableAbility,
                Perform = AbilityPerform.Single,
            };

            // A full backpack also reports InvalidTarget, so Error alone does not tell it apart
            // from a missing hero.
            if (GetHeroic(meta).GetComponent<Backpacker>().IsFull()) return new AbilityValidation
            {
                Error = Error.InvalidTarget,
                Owner = meta.Owner,
                Ability = serializableAbility,
                Perform = AbilityPerform.Single,
            };

            // A cooldown is reported before resources, so an unaffordable item that is still
            // cooling down shows Cooldown.
            if (!IsCooledDown(meta, serializableAbility)) return new AbilityValidation
            {
                Error = Error.Cooldown,
                Owner = meta.Owner,
                Ability = serializableAbility,
                Perform = AbilityPerform.Single,
            };

            if (!GetHeroic(meta).GetComponent<Loyal>().Player.HasEnoughResources(Product(serializableAbility).Cost)) return new AbilityValidation
            {
                Error = Error.InsufficientResources,
                Owner = meta.Owner,
                Ability = serializableAbility,
                Perform = AbilityPerform.Single,
            };

            // Unlike the failure results, the success result sets no Owner.
            return new AbilityValidation
            {
                Error = Error.None,
                Ability = serializableAbility,
                Perform = AbilityPerform.Single,
            };
        }
    }
}
