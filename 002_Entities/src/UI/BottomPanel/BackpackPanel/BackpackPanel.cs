/*
 * Shows the backpack of the entity behind the current ability group collector, using six cells
 * placed under _content. The cells are refilled on the same groups-changed notification as the
 * actions panel. If the collector's entity has no Backpacker, the cover is shown and every cell is
 * emptied. Otherwise each backpack-sourced group goes into the cell at its Position, with
 * OnDropItem as its right-click action. OnDropItem asks the entity stored at the last refill to
 * drop that item.
 */
using System.Collections.Generic;
using Abilities;
using Abilities.Collectors;
using Entities;
using Entities.Components;
using Services;
using UI.BottomPanel.ActionsPanel;
using UnityEngine;
using UnityEngine.Events;

namespace UI.BottomPanel.BackpackPanel
{
    public class BackpackPanel : MonoBehaviour
    {
        /// <summary>
        /// Backpack group positions index these cells directly, so they are expected to lie between
        /// 0 and 5.
        /// </summary>
        private const int BackpackLimit = 6;

        [SerializeField]
        private GameObject _cellPrefab;
        [SerializeField]
        private GameObject _cover;
        [SerializeField]
        private GameObject _content;
        [SerializeField]
        private ActionTooltip _actionTooltip;

        private readonly List<BackpackPanelCell> _backpackCells = new List<BackpackPanelCell>();

        private Entity _entity;

        private void Awake()
        {
            _backpackCells.Clear();
            for (var i = 0; i < BackpackLimit; i++)
            {
                var go = Instantiate(_cellPrefab);
                go.name = _cellPrefab.name;

                go.transform.SetParent(_content.transform);

                var component = go.GetComponent<BackpackPanelCell>();
                component.OnHoverEnterDelegates += OnActionHoverEnter;
                component.OnHoverExitDelegates += OnActionHoverExit;

                _backpackCells.Add(component);
            }

            _actionTooltip.HideItemDescription();
            NotificationCenter.Default.AddObserver(OnActionGroupsChangedNotification, "AbilityGroupManager.ActionGroupsChangedNotification");
        }

        protected void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnActionGroupsChangedNotification, "AbilityGroupManager.ActionGroupsChangedNotification");
        }

        private void OnActionHoverEnter(AbilityGroup ability)
        {
            _actionTooltip.ShowItemDescription(ability);
        }

        private void OnActionHoverExit(AbilityGroup ability)
        {
            _actionTooltip.HideItemDescription();
        }

        private void OnActionGroupsChangedNotification(Notification notification)
        {
            var parameters = notification.UserInfo as AbilityGroupManager.GroupsChangedParameters;
            if (parameters == null)
            {
                return;
            }

            FillActions(parameters.Collector);
        }

        private void FillActions(AbilityGroupCollector collector)
        {
            _entity = collector.GetEntity();
            // The cover hides the content whenever there is no backpack to show.
            var hasBackpack = _entity != null && _entity.GetComponent<Backpacker>() != null;
            _cover.SetActive(!hasBackpack);
            if (!hasBackpack)
            {
                // _entity is cleared so no drop can target an entity that lost its backpack or is
                // no longer shown.
                _entity = null;
                _backpackCells.ForEach(cell =>
                {
                    cell.SetAction(null, null);
                });
                return;
            }

            // All cells are cleared before placing groups, so a slot emptied by a drop or a move
            // does not keep its old item.
            _backpackCells.ForEach(cell =>
            {
                cell.SetAction(null, null);
            });
            
            foreach (var group in collector.GetAbilityGroups().Values)
            {
                if (group.Source != AbilitySource.Backpack)
                {
                    continue;
                }

                _backpackCells[group.Position].SetAction(group, OnDropItem);
            }
        }

        /// <summary>
        /// Uses the entity from the most recent refill. This handler is only handed to cells when
        /// that entity had a Backpacker.
        /// </summary>
        private void OnDropItem(AbilityGroup abilityGroup)
        {
            var backpacker = _entity.GetComponent<Backpacker>();
            if (backpacker != null)
            {
                backpacker.Drop(abilityGroup);
            }
        }
    }
}
