/*
 * Fills the entity detail view with damage per attack type, armor and speed, and hides each row
 * whose value is zero or less. SetEntity stores the entity, attacker and movable it is given, so
 * Refresh can rebuild from them and the hover handlers can build tooltips. SetAttributeValue
 * formats each row as the base value, a colored modifier, and an optional note such as estimated
 * damage per second or armor reduction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Attributes;
using Entities.Buildings.Neutral;
using Entities.Components;
using Entities.Components.Attack;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Attribute = Entities.Attributes.Attribute;
using Object = UnityEngine.Object;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
	public class Attributes : MonoBehaviour
	{
		[SerializeField]
		private List<ArmorIcon> _armorIcons = new List<ArmorIcon>();

		[SerializeField]
		private Text _speed;

		[SerializeField]
		private Text _armor;

		[SerializeField]
		private Image _armorIcon;

		[SerializeField]
		private Text _melee;

		[SerializeField]
		private Text _ranged;

		[SerializeField]
		private Text _siege;

		[SerializeField]
		private Text _magic;

		[SerializeField]
		private ActionsPanel.ActionTooltip _actionTooltip;

		private Attacker _attacker;

		private Movable _movable;

		public Entity Entity { get; private set; }

		public void SetEntity(Entity entity, Attacker attacker, Movable movable)
		{
			Entity = entity;
			_attacker = attacker;
			_movable = movable;

			// A null entity or a gold mine hides every value row and leaves the armor icon as it
			// was.
			if ((Object) entity == (Object) null || entity is GoldMine)
			{
				ResetAttribute(_speed);
				ResetAttribute(_armor);
				ResetAttribute(_melee);
				ResetAttribute(_ranged);
				ResetAttribute(_siege);
				ResetAttribute(_magic);
				return;
			}

			// Each row takes the first active attack method of its type: Piercing feeds the ranged
			// row, Slashing the melee row, and Siege and Magic their own rows. A missing method
			// gives zero damage, which hides the row.
			var rangedMethod =
				_attacker == null
					? null
					: _attacker.GetActiveAttackMethods().FirstOrDefault(m => m.AttackType == AttackType.Piercing);
			SetAttributeValue(_ranged, rangedMethod != null ? rangedMethod.GetDamage() : RangedAttribute.Zero,
				GetDpsNote(rangedMethod));
			var meleeMethod =
				_attacker == null
					? null
					: _attacker.GetActiveAttackMethods().FirstOrDefault(m => m.AttackType == AttackType.Slashing);
			SetAttributeValue(_melee, meleeMethod != null ? meleeMethod.GetDamage() : RangedAttribute.Zero,
				GetDpsNote(meleeMethod));
			var siegeMethod =
				_attacker == null
					? null
					: _attacker.GetActiveAttackMethods().FirstOrDefault(m => m.AttackType == AttackType.Siege);
			SetAttributeValue(_siege, siegeMethod != null ? siegeMethod.GetDamage() : RangedAttribute.Zero,
				GetDpsNote(siegeMethod));
			var mgaicMethod =
				_attacker == null
					? null
					: _attacker.GetActiveAttackMethods().FirstOrDefault(m => m.AttackType == AttackType.Magic);
			SetAttributeValue(_magic, mgaicMethod != null ? mgaicMethod.GetDamage() : RangedAttribute.Zero,
				GetDpsNote(mgaicMethod));
			// A zero armor value is replaced by a tiny positive attribute. It then passes the
			// positive-value check in SetAttributeValue, so the armor row stays visible.
			var unmodifiedArmor = Math.Abs(Entity.Armor.GetModifiedValue()) > 0
				? Entity.Armor
				: new SingleAttribute(0.0002f);
			SetAttributeValue(_armor, unmodifiedArmor != null ? unmodifiedArmor : SingleAttribute.Zero,
				GetArmorReduction(unmodifiedArmor));
			_armorIcon.sprite = _armorIcons.First(ai => ai.Type == Entity.ArmorType).Icon;
			SetAttributeValue(_speed, _movable != null ? _movable.SpeedAttribute : SingleAttribute.Zero);
		}

		private static void SetAttributeValue(Text attributeText, Attribute attributeValue, string notes = null)
		{
			// Only RangedAttribute and SingleAttribute are formatted. Any other subtype leaves the
			// text as it was, apart from appended notes, and shows the row.
			var ranged = attributeValue as RangedAttribute;
			var single = attributeValue as SingleAttribute;

			if (single != null && single.GetModifiedValue() <= 0 ||
			    ranged != null && ranged.GetModifiedMax() <= 0)
			{
				// Hiding or showing targets the text's parent object.
				if (attributeText.transform.parent.gameObject.activeInHierarchy)
				{
					attributeText.transform.parent.gameObject.SetActive(false);
				}
				return;
			}

			var modifier = 0f;
			if (ranged != null)
			{
				// Shows the base range, such as 8 - 12, then the modification reported for the
				// base maximum. A modifier of 3 appends an orange +3.
				attributeText.text = $"{ranged.GetUnmodifiedMin():0.#} - {ranged.GetUnmodifiedMax():0.#}";
				modifier = ranged.GetModificationForValue(ranged.GetUnmodifiedMax());
			}
			if (single != null)
			{
				attributeText.text = $"{single.GetUnmodifiedValue():0.#}";
				modifier = single.GetModificationForValue(single.GetUnmodifiedValue());
			}
			
			// Modifiers within 0.0001 of zero count as none.
			if (Math.Abs(modifier) > 0.0001)
			{
				var symbol = modifier > 0 ? " +" : " -";
				var color = modifier > 0 ? "orange" : "red";
				attributeText.text += $"<color={color}>{symbol}{modifier:0.#}</color>";
			}
			if (notes != null)
			{
				attributeText.text += $"\n{notes}";
			}
			if (!attributeText.transform.parent.gameObject.activeInHierarchy)
			{
				attributeText.transform.parent.gameObject.SetActive(true);
			}
		}

		private string GetDpsNote(AttackMethod attackMethod)
		{
			if (attackMethod == null)
			{
				return null;
			}
			var damage = attackMethod.GetDamage();
			var attackSpeed = attackMethod.AttackSpeed;
			// Estimated damage per second is the average base damage times the base attack speed,
			// so an average of 10 at speed 1.5 gives ~15. The modifier is the modified product
			// minus that base product, and the whole note sits inside one light grey color tag
			// that closes at the end.
			var dps = $"<color=#d3d3d3>~{damage.UnmodifiedAverage*attackSpeed.GetUnmodifiedValue():0.#}";
			var dpsModifier = damage.ModifiedAverage*attackSpeed.GetModifiedValue() -
			                  damage.UnmodifiedAverage*attackSpeed.GetUnmodifiedValue();
			if (Math.Abs(dpsModifier) > 0.0001)
			{
				var symbol = dpsModifier > 0 ? " + " : " - ";
				var color = dpsModifier > 0 ? "orange" : "red";
				dps += $"<color={color}>{symbol}{dpsModifier:0.#}</color>";
			}
			dps += " dps</color>";
			return dps;
		}

		private string GetArmorReduction(SingleAttribute armor)
		{
			// Multiplies the reduction by 100 and truncates it to a whole percent, so 0.237 shows
			// as 23%.
			return $"<color=white>{(int)(Entity.GetArmorReduction(armor)*100)}%</color>";
		}

		private static void ResetAttribute(Text attribute)
		{
			if (attribute.transform.parent.gameObject.activeInHierarchy)
			{
				attribute.transform.parent.gameObject.SetActive(false);
			}
		}

		public void Refresh()
		{
			SetEntity(Entity, _attacker, _movable);
		}

		[UsedImplicitly]
		public void ArmorHoverEnter()
		{
			if (Entity == null)
			{
				return;
			}
			var attackTypes = new List<AttackType>
			{
				AttackType.Slashing,
				AttackType.Piercing,
				AttackType.Magic,
				AttackType.Siege
			};
			var description = string.Empty;
			description += $"\n{Entity.ArmorType} armor effectivness \n";
			foreach (var t in attackTypes)
			{
				var coeficient = Entity.GetArmorCoefficient(Entity.ArmorType, t)*100;
				// Mirrors the percentage around 100 as 200 minus the coefficient times 100. A
				// coefficient of 1.25 shows as 75%, and 0.8 shows as 120%.
				coeficient = (int) (100 - (coeficient - 100));
				description += $"vs {t} attack: {coeficient}% \n";
			}
			description = description.Trim();
			_actionTooltip.ShowDescription($"{Entity.ArmorType} Armor", description);
		}

		[UsedImplicitly]
		public void DamageHoverEnter()
		{
			if (Entity == null)
			{
				return;
			}
			var attackMethods = _attacker.GetActiveAttackMethods();
			var armorTypes = new List<ArmorType>
			{
				ArmorType.None,
				ArmorType.Cloth,
				ArmorType.Leather,
				ArmorType.Plated,
				ArmorType.Wooden,
				ArmorType.Building
			};
			var description = string.Empty;
			foreach (var attackMethod in attackMethods)
			{
				description += $"\n{attackMethod.AttackType} attack effectivness \n";
				foreach (var t in armorTypes)
				{
					// Lists the raw coefficient as a percentage for each armor type, for every
					// active attack method.
					description += $"vs {t} armor: {Entity.GetArmorCoefficient(t, attackMethod.AttackType)*100}%\n";
				}
				description = description.Trim();
			}
			_actionTooltip.ShowDescription("Attack", description);
		}

		[UsedImplicitly]
		public void AnyHoverExit()
		{
			// Shared exit handler for both hover tooltips.
			_actionTooltip.HideItemDescription();
		}
	}
}
