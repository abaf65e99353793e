/*
 * Switches the middle detail area between three child views (attribute values, production queue
 * and progress) and keeps that choice current. SetEntity picks the view for a newly selected
 * entity. Production notifications move an owned producer between the queue and attributes as its
 * task starts and ends, and hero attribute hover notifications drive the shared tooltip.
 * ActivateDetail is the one place that shows a view, passes it the entity and clears the other
 * two.
 */
using System;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Services;
using UI.BottomPanel.ActionsPanel;
using UnityEngine;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
	public class DetailMiddleContent : MonoBehaviour
	{
		[SerializeField]
		private Attributes _attributes;

		[SerializeField]
		private ProductionQueue _productionQueue;

		[SerializeField]
		private Progress _progress;

		[SerializeField]
		private ActionTooltip _actionTooltip;

		public void Awake()
		{
			// Starts with all three views hidden before any entity is selected.
			ActivateDetail(ActiveDetail.None, null);
			NotificationCenter.Default.AddObserver(ProductionChanged, "Production.ProductionProgressChangedNotification");
			NotificationCenter.Default.AddObserver(ProductionChanged, "Production.ProductionStatusChanged");
			NotificationCenter.Default.AddObserver(HeroicAttributesHoverChanged, "HeroicAttributes.HoverChangedNotification");
		}

		private void OnDestroy()
		{
			NotificationCenter.Default.RemoveObserver(ProductionChanged, "Production.ProductionProgressChangedNotification");
			NotificationCenter.Default.RemoveObserver(ProductionChanged, "Production.ProductionStatusChanged");
			NotificationCenter.Default.RemoveObserver(HeroicAttributesHoverChanged, "HeroicAttributes.HoverChangedNotification");
		}

		private void ProductionChanged(Notification notification)
		{
			// Uses the entity held by the attributes view, falling back to the queue view's. The
			// notification is ignored unless it came from that entity's Production and the active
			// player owns the entity.
			var entity = _attributes.Entity != null ? _attributes.Entity : _productionQueue.Entity;
			var entityProductive = entity == null ? null : entity.GetComponent<Production>();
			if (entityProductive == null ||
			    entityProductive != notification.Sender as Production ||
			    !PlayerManager.Default.GetActive().IsOwned(entity.GetComponent<Loyal>()))
			{
				return;
			}
			// While a task runs, the queue view is refreshed if it is already shown and switched
			// to otherwise. Once the producer is idle, an open queue view falls back to
			// attributes, and other views are left alone.
			if (entityProductive.IsProcessingTask())
			{
				if (_productionQueue.gameObject.activeInHierarchy)
				{
					_productionQueue.SetEntity(entity);
				}
				else
				{
					ActivateDetail(ActiveDetail.Queue, entity);
				}
			}
			else if (_productionQueue.gameObject.activeInHierarchy)
			{
				ActivateDetail(ActiveDetail.Attributes, entity);
			}
		}

		private void HeroicAttributesHoverChanged(Notification notification)
		{
			var heroic = _attributes.Entity != null ? _attributes.Entity.GetComponent<Heroic>() : null;
			// Shows the hovered attribute's label and description only when the attributes view
			// holds a hero. Any other case hides the tooltip, and an unlisted HeroicAttribute
			// value throws.
			if (heroic != null && notification.UserInfo is HeroicAttribute)
			{
				switch ((HeroicAttribute)notification.UserInfo)
				{
					case HeroicAttribute.Rage:
						_actionTooltip.ShowDescription(heroic.Rage.GetLabel(), heroic.Rage.GetDescription());
						break;
					case HeroicAttribute.Cunning:
						_actionTooltip.ShowDescription(heroic.Cunning.GetLabel(), heroic.Cunning.GetDescription());
						break;
					case HeroicAttribute.Intelligence:
						_actionTooltip.ShowDescription(heroic.Intelligence.GetLabel(), heroic.Intelligence.GetDescription());
						break;
					case HeroicAttribute.Constitution:
						_actionTooltip.ShowDescription(heroic.Constitution.GetLabel(), heroic.Constitution.GetDescription());
						break;
					case HeroicAttribute.Stamina:
						_actionTooltip.ShowDescription(heroic.Stamina.GetLabel(), heroic.Stamina.GetDescription());
						break;
					case HeroicAttribute.Dexterity:
						_actionTooltip.ShowDescription(heroic.Dexterity.GetLabel(), heroic.Dexterity.GetDescription());
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			else
			{
				_actionTooltip.HideItemDescription();
			}
		}

		public void SetEntity(Entity entity)
		{
			if (entity == null)
			{
				return;
			}
			var entityProductive = entity.GetComponent<Production>();
			// The queue appears only for the active player's own producer with a task in progress.
			// Otherwise the progress view is used when it accepts the entity, and attributes when
			// it does not.
			if (entityProductive != null &&
			    PlayerManager.Default.GetActive().IsOwned(entity.GetComponent<Loyal>()) &&
			    entityProductive.IsProcessingTask())
			{
				ActivateDetail(ActiveDetail.Queue, entity);
			}
			else
			{
				ActivateDetail(_progress.ShouldShowProgressForEntity(entity) ? ActiveDetail.Progress : ActiveDetail.Attributes, entity);
			}
		}

		public void Refresh()
		{
			// Refreshes only a visible attributes view and leaves the queue and progress views
			// untouched.
			if (_attributes.gameObject.activeInHierarchy)
			{
				_attributes.Refresh();
			}
		}

		private enum ActiveDetail
		{
			None,
			Attributes,
			Queue,
			Progress,
		}

		private void ActivateDetail(ActiveDetail activate, Entity entity)
		{
			var loyal = entity != null ? entity.GetComponent<Loyal>() : null;
			// An entity whose Loyal belongs to neither the active player nor an ally always gets
			// the attributes view, whatever was requested.
			if (loyal != null && !PlayerManager.Default.GetActive().IsOwnedOrAlly(loyal))
			{
				activate = ActiveDetail.Attributes;
			}

			// For the three named views, the two inactive ones also receive null entities so only
			// the shown view holds the entity. None only hides everything.
			_actionTooltip.HideItemDescription();
			_productionQueue.gameObject.SetActive(activate == ActiveDetail.Queue);
			_attributes.gameObject.SetActive(activate == ActiveDetail.Attributes);
			_progress.gameObject.SetActive(activate == ActiveDetail.Progress);
			switch (activate)
			{
				case ActiveDetail.None:
					break;
				case ActiveDetail.Attributes:
					_attributes.SetEntity(entity, entity != null ? entity.GetComponent<Attacker>() : null, entity != null ? entity.GetComponent<Movable>() : null);
					_productionQueue.SetEntity(null);
					_progress.SetEntity(null);
					break;
				case ActiveDetail.Queue:
					_productionQueue.SetEntity(entity);
					_attributes.SetEntity(null, null, null);
					_progress.SetEntity(null);
					break;
				case ActiveDetail.Progress:
					_progress.SetEntity(entity);
					_attributes.SetEntity(null, null, null);
					_productionQueue.SetEntity(null);
					break;
				default:
					throw new ArgumentOutOfRangeException("activate", activate, null);
			}
		}
	}
}
