/*
 * Builds a fixed grid of twelve action cells in Awake and refills them each time the ability group
 * manager posts its groups-changed notification. Every cell forwards hover enter and exit to the
 * shared tooltip. On a refill, each action-sourced group that is visible for the active display
 * group and can generate an action goes into the cell matching its Position. Refilling hides the
 * tooltip first, so afterwards it is shown again for whichever cell is under the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Abilities.Collectors;
using Entities;
using Entities.Components;
using Services;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UI.BottomPanel.ActionsPanel
{
    public class ActionsPanel : MonoBehaviour
    {
        /// <summary>
        /// Group positions map straight to cell indices 0 to 11, so a group with a higher Position
        /// is never placed.
        /// </summary>
        private const int ActionsLimit = 12;

        [SerializeField]
        private GameObject _cellPrefab;
        [SerializeField]
        private ActionTooltip _actionTooltip;

        private readonly List<ActionsPanelCell> _actionsCells = new List<ActionsPanelCell>();

        /// <summary>
        /// The notification observer added here is removed in OnDestroy under the same name, so the
        /// two calls stay paired.
        /// </summary>
        protected void Awake()
        {
            _actionsCells.Clear();
            for (var i = 0; i < ActionsLimit; i++)
            {
                var go = Instantiate(_cellPrefab);
                go.name = _cellPrefab.name;

                go.transform.SetParent(transform);

                var component = go.GetComponent<ActionsPanelCell>();
                component.OnHoverEnterDelegates += OnActionHoverEnter;
                component.OnHoverExitDelegates += OnActionHoverExit;

                _actionsCells.Add(component);
            }

            _actionTooltip.HideItemDescription();
            NotificationCenter.Default.AddObserver(OnActionGroupsChangedNotification, "AbilityGroupManager.ActionGroupsChangedNotification");
        }

        private void OnActionHoverEnter(AbilityGroup abilityGroup)
        {
            _actionTooltip.ShowItemDescription(abilityGroup);
        }

        private void OnActionHoverExit(AbilityGroup abilityGroup)
        {
            _actionTooltip.HideItemDescription();
        }

        protected void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnActionGroupsChangedNotification, "AbilityGroupManager.ActionGroupsChangedNotification");
        }

        private void OnActionGroupsChangedNotification(Notification notification)
        {
            var parameters = notification.UserInfo as AbilityGroupManager.GroupsChangedParameters;
            if (parameters == null)
            {
                return;
            }

            FillActions(parameters.AbilityGroups, parameters.SelectedAbilityGroup, parameters.ActiveDisplayGroup);
        }

        private void FillActions(Dictionary<string, AbilityGroup> abilityGroups, AbilityGroup selectedAbilityGroup, DisplayGroup activeDisplayGroup)
        {
            _actionTooltip.HideItemDescription();

            var abilityGroupsDictionary = new Dictionary<int, AbilityGroup>();

            // This pass builds a map from cell position to group. Groups are rejected when they
            // are not action-sourced, are hidden for the active display group, cannot generate an
            // action, or have a negative position.
            foreach (var group in abilityGroups.Values)
            {
                if (group.Source != AbilitySource.Action)
                {
                    continue;
                }

                if (!(group.ShowForDisplayGroup(activeDisplayGroup) && group.CanGenerateAction()))
                {
                    continue;
                }

                var pos = group.Position;
                if (pos < 0)
                {
                    continue;
                }

                // When two groups share a position, the first one met in the dictionary's
                // enumeration keeps the slot and later ones are dropped.
                if (!abilityGroupsDictionary.ContainsKey(pos))
                {
                    abilityGroupsDictionary.Add(pos, group);
                }
            }

            for (var i = 0; i < _actionsCells.Count; ++i)
            {
                var ag = abilityGroupsDictionary.ContainsKey(i) ? abilityGroupsDictionary[i] : null;

                // A switch-skills action is only shown while its owner has a Heroic component with
                // skill points left. Otherwise the cell is treated as empty.
                var switchAbility = ag?.Ability as Abilities.Switch.SwitchSkillsAbility;
                if (switchAbility != null)
                {
                    var hc = ag.GetMeta().Owner.GetComponent<Heroic>();
                    if (hc == null || hc.SkillPoints == 0)
                    {
                        ag = null;
                    }
                }

                // Levelable abilities stay hidden until they reach level 1.
                var levelableAbility = ag?.Ability as ILevelableAbility;
                if (levelableAbility != null)
                {
                    if (ag.GetMeta().Level < 1)
                    {
                        ag = null;
                    }
                }

                // Every cell is written on each refill. A null group resets the cell, which clears
                // positions that are no longer filled.
                _actionsCells[i].SetAction(ag);
            }

            // If the pointer is still over a cell, the tooltip is shown again with that cell's new
            // action. For an empty cell the action is null and ShowItemDescription leaves the
            // tooltip hidden.
            var c = IsCursorOverCell();
            if (c != null)
            {
                _actionTooltip.ShowItemDescription(c.Action);
            }
        }

        /// <summary>
        /// Raycasts all UI under the mouse position and returns the first hit whose parent chain
        /// holds a cell belonging to this panel, or null when there is none.
        /// </summary>
        private ActionsPanelCell IsCursorOverCell()
        {
            var pointerEventData = new PointerEventData(EventSystem.current) {position = Input.mousePosition};
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerEventData, results);

            foreach (var r in results)
            {
                var c = r.gameObject.GetComponentInParent<ActionsPanelCell>();
                if (c != null && _actionsCells.Contains(c))
                {
                    return c;
                }
            }

            return null;
        }
    }
}
