/*
 * Fills and shows a tooltip, either for an ability group or for a plain title and text.
 * ShowItemDescription writes the label and description and hides both cost panels. It then tests
 * the ability against each kind of product it can make: units, items, heroes, buildings and
 * upgrades. A match turns the resources panel back on and fills in gold, wood, food and time. A
 * mana cost or cooldown on the group's behaviour turns on the spell panel. Each value goes through
 * SetValue, which hides its slot when the text is empty, so a zero cost leaves no visible entry
 * instead of a "0".
 */
using Abilities;
using Configuration.Product;
using Configuration.Product.Upgrades;
using Entities;
using Entities.Components;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.BottomPanel.ActionsPanel
{
    public class ActionTooltip : MonoBehaviour
    {
        [SerializeField()]
        private Text _title;

        [SerializeField()]
        private Text _description;

        [SerializeField()]
        private GameObject _resourcesPanel;

        [SerializeField()]
        private GameObject _resourceGold;
        [SerializeField()]
        private GameObject _resourceWood;
        [SerializeField()]
        private GameObject _resourceFood;
        [SerializeField()]
        private GameObject _resourceTime;

        [SerializeField()]
        private GameObject _spellPanel;

        [SerializeField()]
        private GameObject _resourceEnergy;
        [SerializeField()]
        private GameObject _resourceCooldown;

        /// <summary>
        /// A null group returns at once and leaves the tooltip as it was, whether shown or hidden.
        /// </summary>
        public void ShowItemDescription(AbilityGroup abilityGroup)
        {
            if (abilityGroup == null)
            {
                return;
            }

            _title.enabled = true;
            _title.text = abilityGroup.GetLabel();
            _description.text = abilityGroup.GetDescription();

            // Both panels start hidden so costs from the previously hovered ability never linger;
            // only a matching branch below turns one back on.
            _resourcesPanel.SetActive(false);
            _spellPanel.SetActive(false);

            // The product checks are independent ifs rather than else-ifs, so if more than one
            // matched, the later branch would overwrite the slot values.
            if (abilityGroup.Ability is SerializableAbility &&
                ((SerializableAbility) abilityGroup.Ability).IsExecutor<ProduceUnitAbility>())
            {
                var cs = (SerializableAbility) abilityGroup.Ability;
                if (cs.Data1 is UnitProduct)
                {
                    _resourcesPanel.SetActive(true);
                    var unitProduct = (UnitProduct) cs.Data1;
                    // Upkeep is negated so a unit's food shows as consumption: an upkeep of 2
                    // becomes -2, which SetResources prints as "-2".
                    SetResources(unitProduct.Cost.Gold, unitProduct.Cost.Wood, -unitProduct.Upkeep);
                    // The "###." format rounds to a whole number with no decimals, so a build time
                    // of 12.6 shows as "13s".
                    SetValue(_resourceTime, $"{unitProduct.BuildTime:###.}s");
                }
            }

            if (abilityGroup.Ability is SerializableAbility &&
                ((SerializableAbility) abilityGroup.Ability).IsExecutor<BuyAbility>())
            {
                var cs = (SerializableAbility) abilityGroup.Ability;
                if (cs.Data1 is ItemProduct)
                {
                    _resourcesPanel.SetActive(true);
                    var itemProduct = (IBuyable) cs.Data1;
                    // Items have no upkeep and no build time, so food is passed as 0 and time as
                    // empty, which hides both slots.
                    SetResources(itemProduct.Cost.Gold, itemProduct.Cost.Wood, 0);
                    SetValue(_resourceTime, string.Empty);
                }
            }

            if (abilityGroup.Ability is SerializableAbility &&
                ((SerializableAbility) abilityGroup.Ability).IsExecutor<ProduceHeroAbility>())
            {
                var cs = (SerializableAbility) abilityGroup.Ability;
                if (cs.Data1 is HeroProduct)
                {
                    _resourcesPanel.SetActive(true);
                    var heroProduct = (HeroProduct) cs.Data1;
                    SetResources(heroProduct.Cost.Gold, heroProduct.Cost.Wood, -heroProduct.Upkeep);
                    SetValue(_resourceTime, $"{heroProduct.BuildTime:###.}s");
                }
            }

            // Building configs are not SerializableAbility, so they are matched by type. Food here
            // is the population the building provides, taken from the PopulationProvider on the
            // product prefab. It is 0 when the prefab has no provider, and a positive value shows
            // with a plus, for example "+5".
            var build = abilityGroup.Ability as AI.Behaviors.BuildBehaviorConfig;
            if (build != null)
            {
                _resourcesPanel.SetActive(true);
                var pp = build.Product.Prefab.GetComponent<PopulationProvider>();
                var population = pp == null ? 0 : pp.Population;
                SetResources(build.Product.Cost.Gold, build.Product.Cost.Wood, population);
                SetValue(_resourceTime, $"{build.Product.BuildTime:###.}s");
            }

            if (abilityGroup.Ability is SerializableAbility &&
                ((SerializableAbility) abilityGroup.Ability).IsExecutor<ProduceUpgradeAbility>())
            {
                var cs = (SerializableAbility) abilityGroup.Ability;
                if (cs.Data1 is UpgradeProduct)
                {
                    _resourcesPanel.SetActive(true);
                    var upgradeProduct = (UpgradeProduct)cs.Data1;
                    SetResources(upgradeProduct.Cost.Gold, upgradeProduct.Cost.Wood, 0);
                    SetValue(_resourceTime, $"{upgradeProduct.BuildTime:###.}s");
                }
            }

            // The behaviour is checked for mana cost and cooldown separately, and either may be
            // absent. The cooldown is rounded first, so a 0.4s cooldown becomes 0. The spell panel
            // only appears when at least one value is nonzero, and each zero value hides its own
            // slot.
            var mc = abilityGroup.GetBehaviour() as IManaCost;
            var cd = abilityGroup.GetBehaviour() as ICooldown;
            if (cd != null || mc != null)
            {
                var cost = mc == null ? 0 : mc.GetManaCost();
                var cool = Mathf.RoundToInt(cd == null ? 0 : cd.GetCooldownTime());
                if (cost > 0 || cool > 0)
                {
                    _spellPanel.SetActive(true);
                    SetValue(_resourceEnergy, cost == 0 ? string.Empty : (string.Empty + cost));
                    SetValue(_resourceCooldown, cool == 0 ? string.Empty : (cool + "s"));
                }
            }

            // The tooltip is activated only after every slot is set.
            gameObject.SetActive(true);
        }

        /// <summary>
        /// An empty title disables the title text entirely, and both cost panels are hidden, so
        /// only the description shows.
        /// </summary>
        public void ShowDescription(string title, string description)
        {
            _title.enabled = true;
            if (title == string.Empty)
            {
                _title.enabled = false;
            }
            _title.text = title;
            _description.text = description;

            _resourcesPanel.SetActive(false);
            _spellPanel.SetActive(false);

            gameObject.SetActive(true);
        }

        public void HideItemDescription()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// A zero amount hides its slot. A positive food value gets a "+" prefix, while a negative
        /// one keeps its own minus sign.
        /// </summary>
        private void SetResources(int gold, int wood, int food)
        {
            SetValue(_resourceGold, gold == 0 ? string.Empty : (string.Empty + gold));
            SetValue(_resourceWood, wood == 0 ? string.Empty : (string.Empty + wood));
            SetValue(_resourceFood, food == 0 ? string.Empty : (food > 0 ? ("+" + food) : (string.Empty + food)));
        }

        /// <summary>
        /// An empty string deactivates the slot. Otherwise the slot is activated and the text goes
        /// into the first Text component found under it.
        /// </summary>
        private static void SetValue(GameObject o, string v)
        {
            if (v != string.Empty)
            {
                o.SetActive(true);
                o.GetComponentInChildren<Text>().text = string.Empty + v;
            }
            else
            {
                o.SetActive(false);
            }
        }
    }
}
