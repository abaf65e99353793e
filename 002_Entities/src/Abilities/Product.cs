/*
 * Three ability executors let a building queue a hero, a unit or an upgrade for production. Each
 * one reads its product from the ability's Data1. It relies on the product's own checks to decide
 * whether the button shows and can be used, and builds the label, description and icon from it.
 * Activate and the positional Perform only validate. The plain Perform validates and, on success,
 * queues a ProductionTask on the owner's Production component. Validation checks resources, then
 * population (heroes and units only), then queue space, and returns the first failure it finds.
 */
using System.Linq;
using AI;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Product;
using Configuration.Product.Upgrades;
using Entities.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace Abilities
{
    /// <summary>
    /// Marked as implicitly used because SerializableAbility creates executors by reflection from
    /// their stored type name, not by direct reference.
    /// </summary>
    [UsedImplicitly]
    public class ProduceHeroAbility : SerializedAbilityExecutor
    {
        /// <summary>
        /// The identifier uses the Data1 object's name as is, e.g. an asset named Paladin gives
        /// "ProducePaladin".
        /// </summary>
        public override string GetIdentifier(SerializableAbility serializableAbility)
        {
            return string.Format("Produce{0}", serializableAbility.Data1.name);
        }

        /// <summary>
        /// Resolves the product that is actually used: the entry in the owner's player AllowdHeroes
        /// list whose Prefab matches the serialized hero's Prefab, not the serialized asset itself.
        /// Returns null when the owner has no player, Data1 is null, or no allowed hero shares that
        /// prefab. The direct cast throws if Data1 is a non-null object of another type.
        /// </summary>
        private static HeroProduct GetHeroProduct(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var heroProduct = (HeroProduct)serializableAbility.Data1;
            var player = meta.Owner.GetComponent<Loyal>().Player;
            var priceToPay = player != null && heroProduct != null ? 
                player.AllowdHeroes.FirstOrDefault(hp => hp.Prefab == heroProduct.Prefab) :
                null;
            return priceToPay;
        }

        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return AbilityMeta.FormatLabel(GetHeroProduct(meta, serializableAbility).Label, meta.Shortcut);
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var heroProduct = GetHeroProduct(meta, serializableAbility);
            var description = AbilityMeta.FormatDescription(heroProduct.Description);
            // When the hero can be produced the plain description is returned; otherwise exactly
            // one reason is appended.
            if (CanUse(meta, serializableAbility)) return description;
            var player = meta.Owner.GetComponent<Loyal>().Player;
            // GetUnmetTier's -1 is treated as no missing tier. Any other value is shown plus one,
            // so a returned 1 reads "Requires Tier 2".
            var tier = heroProduct.GetUnmetTier(player);
            // Order matters here. A tier shortfall is reported only if the hero is not in
            // ProducedHeroes. A hero already in that list reads "Already queued", and any other
            // refusal falls through to "Hero is alive!".
            if (tier != -1 && !player.ProducedHeroes.Contains(heroProduct))
            {
                description += AbilityMeta.FormatRequirement("\nRequires Tier " + (tier + 1));
            } 
            else if (player.ProducedHeroes.Contains(heroProduct))
            {
                description += AbilityMeta.FormatRequirement("\nAlready queued");
            }
            else
            {
                description += AbilityMeta.FormatRequirement("\nHero is alive!");
            }
            return description;
        }

        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var heroProduct = GetHeroProduct(meta, serializableAbility);
            // Unlike the label and description, the icon tolerates a missing hero entry (returning
            // null) and otherwise uses the Race.Order variant.
            return heroProduct != null ? heroProduct.IconConfig.GetIcon(Race.Order) : null;
        }

        public override bool CanShow(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var heroProduct = GetHeroProduct(meta, serializableAbility);
            // Both visibility here and usability below are false when the player has no matching
            // allowed hero.
            return heroProduct != null && heroProduct.IsAvailable(meta);
        }

        public override bool CanUse(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var heroProduct = GetHeroProduct(meta, serializableAbility);
            return heroProduct != null && heroProduct.CanProduce(meta);
        }

        public override int GetWeight(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // The weight comes from the owner's Production component rather than the product, so
            // the produce abilities on one building report the same weight.
            return meta.Owner.GetComponent<Production>().GetTaskWeight();
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // Activation only validates; nothing is queued until the non-positional Perform runs.
            return Validate(meta, serializableAbility);
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            // The positional overload ignores position and hits and behaves exactly like Activate.
            return Activate(meta, serializableAbility);
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // The task is queued only when validation passes; the validation result is returned
            // either way so the caller can report its error.
            var resultValidation = Validate(meta, serializableAbility);
            if (resultValidation)
            {
                meta.Owner.GetComponent<Production>().QueueTask(new Response.ProductionTask(GetHeroProduct(meta, serializableAbility)), false);
            }
            return resultValidation;
        }

        /// <summary>
        /// The first failing check wins, e.g. a player short on both resources and population gets
        /// InsufficientResources. Failure results carry the owner; the success result leaves Owner
        /// unset.
        /// </summary>
        private AbilityValidation Validate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var heroProduct = GetHeroProduct(meta, serializableAbility);
            if (!meta.Owner.GetComponent<Loyal>().Player.HasEnoughResources(heroProduct.Cost))
            {
                return new AbilityValidation { Error = Error.InsufficientResources, Owner = meta.Owner, Ability = serializableAbility, Perform = AbilityPerform.Single };
            }
            // Free population must be at least the hero's Upkeep; equality passes, e.g. 3 free
            // against Upkeep 3.
            if (meta.Owner.GetComponent<Loyal>().Player.GetAvailablePopulation() < heroProduct.Upkeep)
            {
                return new AbilityValidation { Error = Error.InsufficientPopulation, Owner = meta.Owner, Ability = serializableAbility, Perform = AbilityPerform.Single };
            }
            if (meta.Owner.GetComponent<Production>().IsQueueFull())
            {
                return new AbilityValidation { Error = Error.ProductionQueueIsFull, Owner = meta.Owner, Ability = serializableAbility, Perform = AbilityPerform.Single };
            }
            return new AbilityValidation { Error = Error.None, Ability = serializableAbility, Perform = AbilityPerform.Single };
        }
    }

    /// <summary>
    /// Mirrors the hero executor but uses Data1 directly as the UnitProduct and marks its button as
    /// groupable.
    /// </summary>
    [UsedImplicitly]
    public class ProduceUnitAbility : SerializedAbilityExecutor
    {
        public override string GetIdentifier(SerializableAbility serializableAbility)
        {
            return string.Format("Produce{0}", GetUnitProduct(serializableAbility).name);
        }

        public override AbilityGroupable? GetAbilityGroupable(SerializableAbility serializableAbility)
        {
            // Returning Group makes SerializableAbility report Group for this ability instead of
            // its default Single.
            return AbilityGroupable.Group;
        }

        private static UnitProduct GetUnitProduct(SerializableAbility serializableAbility)
        {
            // Uses as, so a Data1 that is not a UnitProduct gives null here rather than throwing.
            return serializableAbility.Data1 as UnitProduct;
        }

        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return AbilityMeta.FormatLabel(GetUnitProduct(serializableAbility).Label, meta.Shortcut);
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var description = AbilityMeta.FormatDescription(GetUnitProduct(serializableAbility).Description);
            if (CanUse(meta, serializableAbility)) return description;
            // Unmet requirements are joined as "Requires:" plus a non-breaking space, then each
            // formatted requirement separated by ", ". If none are listed but production is still
            // refused, the generic limit message is appended instead.
            var unmetRequirements = GetUnitProduct(serializableAbility).GetReqirements(meta);
            if (unmetRequirements.Count > 0)
            {
                description += "\nRequires:\u00A0";
                description += string.Join(", ", unmetRequirements.Select(r => AbilityMeta.FormatRequirement(r)).ToArray());
                return description;
            }
            description += AbilityMeta.FormatRequirement("\nCan't produce more of this unit");
            return description;
        }

        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // The icon uses the Race.Order variant whatever the owner's race.
            return GetUnitProduct(serializableAbility).IconConfig.GetIcon(Race.Order);
        }

        public override bool CanShow(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return GetUnitProduct(serializableAbility).IsAvailable(meta);
        }

        public override bool CanUse(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return GetUnitProduct(serializableAbility).CanProduce(meta);
        }

        public override int GetWeight(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return meta.Owner.GetComponent<Production>().GetTaskWeight();
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return Validate(meta, serializableAbility);
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            return Activate(meta, serializableAbility);
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var resultValidation = Validate(meta, serializableAbility);
            if (resultValidation)
            {
                meta.Owner.GetComponent<Production>().QueueTask(new Response.ProductionTask(GetUnitProduct(serializableAbility)), false);
            }
            return resultValidation;
        }

        private AbilityValidation Validate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            if (!meta.Owner.GetComponent<Loyal>().Player.HasEnoughResources(GetUnitProduct(serializableAbility).Cost))
            {
                return new AbilityValidation { Error = Error.InsufficientResources, Owner = meta.Owner, Ability = serializableAbility, Perform = AbilityPerform.Single };
            }
            // Free population must cover the unit's Upkeep, with equality passing.
            if (meta.Owner.GetComponent<Loyal>().Player.GetAvailablePopulation() < GetUnitProduct(serializableAbility).Upkeep)
            {
                return new AbilityValidation { Error = Error.InsufficientPopulation, Owner = meta.Owner, Ability = serializableAbility, Perform = AbilityPerform.Single };
            }
            if (meta.Owner.GetComponent<Production>().IsQueueFull())
            {
                return new AbilityValidation { Error = Error.ProductionQueueIsFull, Owner = meta.Owner, Ability = serializableAbility, Perform = AbilityPerform.Single };
            }
            return new AbilityValidation { Error = Error.None, Ability = serializableAbility, Perform = AbilityPerform.Single };
        }
    }

    /// <summary>
    /// Upgrades differ from units in three ways: they skip the population check, take the icon
    /// variant from the owner's race, and hide buttons that are refused without a listed reason.
    /// </summary>
    [UsedImplicitly]
    public class ProduceUpgradeAbility : SerializedAbilityExecutor
    {
        public override AbilityGroupable? GetAbilityGroupable(SerializableAbility serializableAbility)
        {
            return AbilityGroupable.Group;
        }

        public override string GetIdentifier(SerializableAbility serializableAbility)
        {
            var upgradeProduct = GetUpgradeProduct(serializableAbility);
            // Returns "Invalid" when Data1 is not an UpgradeProduct, instead of reading a name.
            if (upgradeProduct == null) return "Invalid";
            return string.Format("Produce{0}", upgradeProduct.name);
        }

        private static UpgradeProduct GetUpgradeProduct(SerializableAbility serializableAbility)
        {
            return serializableAbility.Data1 as UpgradeProduct;
        }

        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return AbilityMeta.FormatLabel(GetUpgradeProduct(serializableAbility).Label, meta.Shortcut);
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var description = AbilityMeta.FormatDescription(GetUpgradeProduct(serializableAbility).Description);
            if (CanUse(meta, serializableAbility)) return description;
            // Unlike the unit version, the requirements header is appended whenever production is
            // refused, even when the requirement list is empty.
            description += "\nRequires:\u00A0";
            description += string.Join(", ", GetUpgradeProduct(serializableAbility).GetReqirements(meta).Select(r => AbilityMeta.FormatRequirement(r)).ToArray());
            return description;
        }

        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var race = Race.Order;
            // Falls back to Race.Order when meta, its owner or the owner's entity is missing;
            // otherwise the entity's race selects the icon variant.
            if (meta != null && meta.Owner != null && meta.Owner.GetEntity() != null)
            {
                race = meta.Owner.GetEntity().Race;
            }
            return GetUpgradeProduct(serializableAbility).IconConfig.GetIcon(race);
        }

        public override bool CanShow(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // Shown only when available and either producible now or blocked by at least one
            // listed requirement. An available upgrade that is refused with nothing listed is
            // hidden.
            return GetUpgradeProduct(serializableAbility).IsAvailable(meta) && (GetUpgradeProduct(serializableAbility).CanProduce(meta) || GetUpgradeProduct(serializableAbility).GetReqirements(meta).Count > 0);
        }

        public override bool CanUse(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return GetUpgradeProduct(serializableAbility).CanProduce(meta);
        }

        public override int GetWeight(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return meta.Owner.GetComponent<Production>().GetTaskWeight();
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return Validate(meta, serializableAbility);
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            return Activate(meta, serializableAbility);
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var resultValidation = Validate(meta, serializableAbility);
            if (resultValidation)
            {
                meta.Owner.GetComponent<Production>().QueueTask(new Response.ProductionTask(GetUpgradeProduct(serializableAbility)), false);
            }
            return resultValidation;
        }

        /// <summary>
        /// Only two checks, resources then queue space; there is no Upkeep comparison for upgrades.
        /// </summary>
        private AbilityValidation Validate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            if (!meta.Owner.GetComponent<Loyal>().Player.HasEnoughResources(GetUpgradeProduct(serializableAbility).Cost))
            {
                return new AbilityValidation { Error = Error.InsufficientResources, Owner = meta.Owner, Ability = serializableAbility, Perform = AbilityPerform.Single };
            }
            if (meta.Owner.GetComponent<Production>().IsQueueFull())
            {
                return new AbilityValidation { Error = Error.ProductionQueueIsFull, Owner = meta.Owner, Ability = serializableAbility, Perform = AbilityPerform.Single };
            }
            return new AbilityValidation { Error = Error.None, Ability = serializableAbility, Perform = AbilityPerform.Single };
        }
    }
}
