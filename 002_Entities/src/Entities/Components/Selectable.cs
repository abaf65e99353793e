/*
 * Gives an entity a selection marker and keeps it in step with the active player. The presentation
 * (owned, allied, hostile or neutral) and the selectable type are worked out on Start and again
 * when a player registers. Select and Deselect set a flag, toggle the marker and send Selected or
 * Deselected messages to the object's other components, such as TaskVisualizer. On destruction or
 * death, the entity is taken out of the SelectionManager's selection and shortcut groups.
 */
using Control;
using Entities.Elements;
using JetBrains.Annotations;
using Services;
using UnityEngine;
using Utils;
using Component = UnityEngine.Component;

namespace Entities.Components
{
	public class Selectable : EntityComponent
	{
		[SerializeField]
		Select _select = null;

		[SerializeField]
		HideAble _hideable;

		/// <summary>
		/// Changed only by Select and Deselect.
		/// </summary>
		bool _selected = false;

		public Select SelectComponent
		{
			get { return _select; }
		}

		SelectableType SelectableType { get; set; }
		public float Radius
		{
			// Requires a CircleCollider2D on the Select element.
			get { return _select.GetComponent<CircleCollider2D>().radius; }
		}

		public static Selectable AddTo(Entity entity, float radius, Sprite selectSprite, Material selectMaterial)
		{
			Selectable component = entity.gameObject.AddComponent<Selectable>();
			component._select = Entities.Elements.Select.AddTo(component, radius, selectSprite, selectMaterial);
			// HideAble may be missing; CanBeSelected then treats the entity as never hidden.
			component._hideable = entity.GetComponent<HideAble>();
			return component;
		}

		public void Start()
		{
			DecideSelectableType();
			EvaluatePresentation();
		}

		public void EvaluatePresentation()
		{
			_select.SetPresentation(GetPresentation());
		}

		void OnDestroy()
		{
			// There is nothing to unregister from when no SelectionManager exists.
			if (global::Control.SelectionManager.Default == null) return;
			if (IsSelected())
			{
				global::Control.SelectionManager.Default.DeselectSingle(this);
			}
			global::Control.SelectionManager.Default.RemoveFromShortcutGroups(this);
		}

		[UsedImplicitly]
		public void RegisterPlayer(Player player)
		{
			// The argument is unused; both values are recomputed against the active player.
			DecideSelectableType();
			EvaluatePresentation();
		}

		[UsedImplicitly]
		public void DeregisterPlayer(Player player)
		{
			if (player.Active)
			{ 
				global::Control.SelectionManager.Default.DeselectSingle(this);
			}
		}

		void DecideSelectableType()
		{
			// Stays Other when there is no Loyal, when there is no active player, when the active
			// player does not own the entity, or when the owned entity is neither a Building nor a
			// Unit.
			SelectableType = SelectableType.Other;

			var loyal = GetComponent<Loyal>();
			if (loyal == null) return;

			//Hack for one case, where there is a new type of hero mark and its color should reflect the owner's color
			if (_select.HeroMarkSpriteRenderer != null)
			{
				// Tinted before the player checks, so this happens even with no active player.
				_select.HeroMarkSpriteRenderer.color = loyal.GetMinimapColor();
			}

			if (PlayerManager.Default == null || PlayerManager.Default.GetActive() == null)
			{
				SelectableType = SelectableType.Other;
				return;
			}

			if (PlayerManager.Default.GetActive().IsOwned(loyal))
			{
				Entity e = GetEntity();
				if (e is Buildings.Building)
					SelectableType = SelectableType.LoyalBuilding;
				if (e is Units.Unit)
					SelectableType = SelectableType.LoyalUnit;
			}
		}

		public void SetAsFlyingSelectable()
		{
			_select.GetComponentInChildren<SpriteRenderer>().sortingLayerName = RenderingLayer.AboveLand.SortingLayerName();
		}

		SelectablePresentation GetPresentation()
		{
			if (PlayerManager.Default == null)
			{
				return SelectablePresentation.Neutral;
			}

			Player active = PlayerManager.Default.GetActive();
			if (active == null)
			{
				return SelectablePresentation.Neutral;
			}

			Loyal loyal = GetEntity() != null ? GetEntity().GetComponent<Loyal>() : null;
			if (loyal != null)
			{
				if (active.IsOwned(loyal))
				{
					return SelectablePresentation.Owned;
				}

				// Owned was tested first, so this branch only matches allies.
				if (active.IsOwnedOrAlly(loyal))
				{
					return SelectablePresentation.Allied;
				}

				if (active.IsHostile(loyal))
				{
					return SelectablePresentation.Hostile;
				}
			}

			return SelectablePresentation.Neutral;
		}

		public bool IsSelected()
		{
			return _selected;
		}

		public bool CanBeSelected()
		{
			// Inactive or hidden entities are neither previewed nor blinked.
			return GetEntity().Active && (_hideable == null || !_hideable.IsHidden(0));
		}

		public SelectableType GetSelectableType()
		{
			return SelectableType;
		}

		public void Preview()
		{
			if (CanBeSelected())
			{
				_select.Preview();
			}
		}

		public void Blink()
		{
			if (CanBeSelected())
			{
				_select.Blink();
			}
		}

		[UsedImplicitly]
		public void Died()
		{
			if (IsSelected())
			{
				SelectionManager.Default.DeselectSingle(this);
			}
			SelectionManager.Default.RemoveFromShortcutGroups(this);
		}

		public void Select()
		{
			_selected = true;
			_select.Activate();
			// DontRequireReceiver lets objects without these handlers ignore the message.
			gameObject.SendMessage("Selected", SendMessageOptions.DontRequireReceiver);
		}

		public void Deselect()
		{
			_selected = false;
			_select.Deactivate();
			gameObject.SendMessage("Deselected", SendMessageOptions.DontRequireReceiver);
		}

		public void SetSortingOrder(int order)
		{
			_select.SpriteRenderer.sortingOrder = order;

			// The hero mark, when present, stays at the same order as the marker.
			if(_select.HeroMarkSpriteRenderer != null)
			{
				_select.HeroMarkSpriteRenderer.sortingOrder = order;
			}
		}

		public void SetHeroic(Sprite heroSelectSprite)
		{
			_select.SetHeroic(heroSelectSprite);
		}
	}
}
