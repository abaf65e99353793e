/*
 * Shows one hero slot in the bottom panel: a portrait tinted with the player's color, health and
 * mana bars, and a counter of unspent points. SetHero fills or hides the cell and caches the
 * hero's Healthy and Energized components. Update then reads those components every frame to
 * refresh the bars. Clicks arrive through OnClickHero and go to whoever subscribed to
 * OnHeroClickDelegates, along with the mouse button used.
 */
using Configuration;
using Entities.Components;
using Entities.Components.Bars;
using JetBrains.Annotations;
using UI.Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace UI.BottomPanel.HeroesPanel
{
	public class HeroesPanelCell : MonoBehaviour
	{
		[SerializeField]
		private Image _portrait;

		[SerializeField]
		private TinyBar _healthBar;

		[SerializeField]
		private TinyBar _manaBar;

		[SerializeField]
		private Text _pointsText;

		private Heroic _hero;

		private Healthy _heroHealthy;

		private Energized _heroEnergized;

		public delegate void OnHeroClick(Heroic heroic, PointerEventData.InputButton mouseButton);

		/// <summary>
		/// Multicast listeners invoked by OnClickHero; while it is null, clicks are dropped.
		/// </summary>
		public OnHeroClick OnHeroClickDelegates;

		public bool HasHero
		{
			get
			{
				// Casting to UnityEngine.Object uses Unity's equality, so a destroyed hero also
				// counts as absent.
				return (Object) _hero != (Object) null;
			}
		}

		private void Awake()
		{
			// Gives this cell its own copy of the material, so the texture and color set in
			// SetHero do not tint other images that share the original.
			_portrait.material = new Material(_portrait.material);
		}

		private void Start()
		{
			transform.localScale = Vector3.one;
		}

		public void SetHero(IconConfig heroIcon, Heroic heroic, Player player)
		{
			_hero = heroic;
			_healthBar.gameObject.SetActive(false);
			_manaBar.gameObject.SetActive(false);
			_pointsText.text = null;
			// A null icon empties the cell and hides it, but the hero reference stored above is
			// kept either way.
			if ((Object) heroIcon == (Object) null)
			{
				_portrait.sprite = (Sprite) null;
				gameObject.SetActive(false);
				return;
			}
			if (!gameObject.activeInHierarchy)
			{
				gameObject.SetActive(true);
			}

			var icon = heroIcon.GetIcon(Assemblies.Common.Enums.Race.Neutral);
			_portrait.sprite = icon != null ? icon.Sprite : null;
			_portrait.enabled = _portrait.sprite != (Sprite) null;
			if (icon != null)
			{
				_portrait.material.SetTexture("_MainTexture", icon.Sprite.texture);
				// With an icon but no hero, the tint is drawn at half alpha (0.5) instead of fully
				// opaque.
				var color = UIOverlay.Default.GetPlayerColor(player);
				_portrait.material.SetColor("_Color",
					new Color(
						color.r,
						color.g,
						color.b,
						(Object) _hero == (Object) null ? 0.5f : 1));
			}

			if ((Object) _hero == (Object) null)
			{
				_heroHealthy = null;
				_heroEnergized = null;
				return;
			}
			_heroHealthy = _hero.GetComponent<Healthy>();
			_healthBar.gameObject.SetActive(_heroHealthy != (Object) null);
			_heroEnergized = _hero.GetComponent<Energized>();
			_manaBar.gameObject.SetActive(_heroEnergized != (Object) null);
			// Skill points take priority. With 2 skill points and 3 attribute points the text
			// shows an orange 2, and attribute points appear only when there are no skill points.
			if (_hero.SkillPoints > 0)
			{
				_pointsText.text = $"<color=orange>{_hero.SkillPoints}</color>";
			}
			else if (_hero.AttributePoints > 0)
			{
				_pointsText.text = $"{_hero.AttributePoints}";
			}
			// Fills the bars immediately instead of waiting for the next frame.
			Update();
		}

		public Entities.Components.Selectable GetSelectable()
		{
			return (Object) _hero != (Object) null ? _hero.GetComponent<Entities.Components.Selectable>() : null;
		}

		private void Update()
		{
			if ((Object) _heroHealthy != (Object) null)
			{
				_healthBar.SetValue(_heroHealthy.HealthAttribute.Ratio);
			}
			if ((Object) _heroEnergized != (Object) null)
			{
				_manaBar.SetValue(_heroEnergized.EnergyAttribute.Ratio);
			}
		}

		[UsedImplicitly]
		public void OnClickHero(BaseEventData eventData)
		{
			// Clicks are ignored while input is blocked or when the cell has no hero.
			if (InputManager.InputBlocked)
			{
				return;
			}
			if ((Object) _hero == (Object) null)
			{
				return;
			}
			if (OnHeroClickDelegates != null)
			{
				OnHeroClickDelegates(_hero, ((PointerEventData) eventData).button);
			}
		}
	}
}
