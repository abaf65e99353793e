/*
 * Tracks which ability group the current selection is using and broadcasts every change through
 * NotificationCenter. One shared instance is created on first access to Default, and its
 * constructor subscribes to selection, production and its own named notifications. The handlers
 * ask the collector to rebuild or clear the groups, then re-activate or reset the active group and
 * post ActionGroupsChangedNotification with the new state. Activating a group validates it, and an
 * immediate group is performed at once; other groups wait for the public positional Perform, which
 * is called with a click position. The perform mode decides whether a successful positional cast
 * falls back to the default group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration;
using Control;
using Entities;
using Entities.Components;
using JetBrains.Annotations;
using Maps;
using Services;
using UI.BottomPanel.MessagesPanel;
using UnityEngine;

namespace Abilities
{
    [Serializable]
    public class AbilityGroupManager
    {
        /// <summary>
        /// The constructor observes six of these names, and the class itself posts
        /// AbilityPerformedNotification and ActionGroupsChangedNotification.
        /// </summary>
        public const string PerformModeChangeNotification = "AbilityGroupManager.ChangePerformModeNotification";
        public const string ResetNotification = "AbilityGroupManager.ResetNotification";
        public const string DisplayGroupChangeNotification = "AbilityGroupManager.DisplayGroupChangeNotification";
        public const string ActivateGroupNotification = "AbilityGroupManager.ActivateGroupNotification";
        public const string UpdateAbilitiesNotification = "AbilityGroupManager.UpdateAbilitiesNotification";
        public const string AbilityPerformedNotification = "AbilityGroupManager.AbilityPerformedNotification";
        public const string ActionGroupsChangedNotification = "AbilityGroupManager.ActionGroupsChangedNotification";
        public const string RefreshAbilitiesNotification = "AbilityGroupManager.RefreshAbilitiesNotification";

        public AbilityGroup ActiveAbilityGroup
        {
            get { return _activeAbilityGroup; }
        }

        /// <summary>
        /// Builds and holds the ability groups for the current selection, and supplies the default
        /// group that every reset activates.
        /// </summary>
        private readonly Collectors.AbilityGroupCollector _collector = new Collectors.AbilityGroupCollector();
        /// <summary>
        /// Single makes a successful positional cast reset to the default group, while Stack keeps
        /// the group active for more casts; the constructor starts it as Single.
        /// </summary>
        private PerformMode _mode;
        /// <summary>
        /// Null means no active group; it is replaced only in ActivateAbilityGroup, which
        /// interrupts the previous group first.
        /// </summary>
        private AbilityGroup _activeAbilityGroup;
        /// <summary>
        /// Set to Default when a null or default-setup group is activated, to None while a
        /// non-immediate group waits for input, or directly by DisplayGroupChangeNotification.
        /// </summary>
        private DisplayGroup _activeDisplayGroup;

        /// <summary>
        /// Volatile so that the unlocked null check in Default sees a fully published instance.
        /// </summary>
        private static volatile AbilityGroupManager _default;
        private static readonly object GlobalLock;

        public static AbilityGroupManager Default
        {
            get
            {
                // Double-checked locking: once the instance exists, the fast path skips the lock,
                // and the second check under the lock stops two threads from each building an
                // instance that subscribes to notifications.
                if (_default != null)
                    return _default;

                lock (GlobalLock)
                    if (_default == null)
                        _default = new AbilityGroupManager();

                return _default;
            }
        }

        static AbilityGroupManager()
        {
            GlobalLock = new object();
        }

        /// <summary>
        /// Both selection notifications share one handler, and RefreshAbilitiesNotification and
        /// Production.ProductionStatusChanged share another, which tells them apart by notification
        /// name.
        /// </summary>
        public AbilityGroupManager()
        {
            _mode = PerformMode.Single;

            NotificationCenter.Default.AddObserver(OnSelectionOrSelectionGroupChangedNotification, "SelectionManager.SelectionUpdated");
            NotificationCenter.Default.AddObserver(OnSelectionOrSelectionGroupChangedNotification, "SelectionManager.SelectedGroupChangedNotification");
            NotificationCenter.Default.AddObserver(OnChangePerformModeNotification, PerformModeChangeNotification);
            NotificationCenter.Default.AddObserver(OnResetNotification, ResetNotification);
            NotificationCenter.Default.AddObserver(OnDisplayGroupChangeNotification, DisplayGroupChangeNotification);
            NotificationCenter.Default.AddObserver(OnActivateGroupNotification, ActivateGroupNotification);
            NotificationCenter.Default.AddObserver(OnUpdateAbilitiesNotification, UpdateAbilitiesNotification);
            NotificationCenter.Default.AddObserver(OnRefreshAbilitiesNotification, RefreshAbilitiesNotification);
            NotificationCenter.Default.AddObserver(OnRefreshAbilitiesNotification, "Production.ProductionStatusChanged");
        }

        /// <summary>
        /// Removes observer registrations when the garbage collector finalizes the instance.
        /// </summary>
        ~AbilityGroupManager()
        {
            NotificationCenter.Default.RemoveObserver(OnSelectionOrSelectionGroupChangedNotification, "SelectionManager.SelectionUpdated");
            NotificationCenter.Default.RemoveObserver(OnSelectionOrSelectionGroupChangedNotification, "SelectionManager.SelectedGroupChangedNotification");
            NotificationCenter.Default.RemoveObserver(OnChangePerformModeNotification, PerformModeChangeNotification);
            NotificationCenter.Default.RemoveObserver(OnResetNotification, ResetNotification);
            NotificationCenter.Default.RemoveObserver(OnDisplayGroupChangeNotification, DisplayGroupChangeNotification);
            NotificationCenter.Default.RemoveObserver(OnActivateGroupNotification, ActivateGroupNotification);
            NotificationCenter.Default.RemoveObserver(OnRefreshAbilitiesNotification, RefreshAbilitiesNotification);
            NotificationCenter.Default.RemoveObserver(OnRefreshAbilitiesNotification, "Production.ProductionStatusChanged");
        }

        private void OnChangePerformModeNotification(Notification notification)
        {
            // UserInfo must be a boxed PerformMode, or the cast throws.
            var mode = (PerformMode) notification.UserInfo;

            // Switching from Stack to Single resets first, so a group that stacking kept active is
            // dropped; the new mode is stored only afterwards.
            if (_mode == PerformMode.Stack && mode == PerformMode.Single)
                Reset();

            _mode = mode;
        }

        private void OnResetNotification(Notification notification)
        {
            Reset();
        }

        private void OnRefreshAbilitiesNotification(Notification notification)
        {
            // Production notifications refresh only for productions owned by the active player. A
            // sender with a Loyal component is ignored when there is no active player or that
            // player does not own it, while a sender that is not a Production, or has no Loyal,
            // falls through and refreshes.
            if (notification.Name == "Production.ProductionCompletedNotification" || notification.Name == "Production.ProductionStatusChanged")
            {
                var production = notification.Sender as Production;
                var loyal = production != null ? production.GetComponent<Loyal>() : null;
                if (loyal != null && (PlayerManager.Default.GetActive() == null || !PlayerManager.Default.GetActive().IsOwned(loyal)))
                    return;
            }

            // Without control of the selection the groups are cleared rather than rebuilt; either
            // way listeners get the new state, and the active group is left as it is.
            if (SelectionManager.Default.CurrentSelection.HasControl)
                _collector.RefreshAbilityGroups();
            else
                _collector.ResetAbilityGroups();
            
            PropagateChange();
        }

        private void OnUpdateAbilitiesNotification(Notification notification)
        {
            var parameters = notification.UserInfo as UpdateAbilitiesParameters;
            // Only changes to a currently selected entity matter; a payload of any other type
            // becomes null and is ignored.
            if(parameters == null || parameters.Entity.GetComponent<Selectable>() == null || !parameters.Entity.GetComponent<Selectable>().IsSelected())
                return;

            if (SelectionManager.Default.CurrentSelection.HasControl)
                _collector.RefreshAbilityGroups();
            else
                _collector.ResetAbilityGroups();

            PropagateChange();
        }

        private void OnDisplayGroupChangeNotification(Notification notification)
        {
            // UserInfo must be a DisplayGroup; only the display group changes, and the active
            // ability group is untouched.
            _activeDisplayGroup = (DisplayGroup) notification.UserInfo;
            PropagateChange();
        }

        private void OnSelectionOrSelectionGroupChangedNotification(Notification notification)
        {
            var parameters = notification.UserInfo as SelectionManager.SelectionChangedParameters;
            if (parameters == null)
                return;

            // A selection that is entirely neutral still gets its groups rebuilt without control;
            // any other uncontrolled selection is cleared.
            if (parameters.CurrentSelection.HasControl || parameters.CurrentSelection.AllNeutral)
                _collector.SelectableGroupChanged(parameters.CurrentSelection.GetSelected().ToList(), parameters.CurrentSelection.GetSelectGroup());
            else
                _collector.ResetAbilityGroups();

            // Keeps the active group if the rebuilt collection still contains it, otherwise falls
            // back to the default, and posts the change.
            SoftReset();
        }

        private void PropagateChange()
        {
            // Every state change ends here: listeners receive the collector's groups, the active
            // ability group, the display group and the collector itself.
            NotificationCenter.Default.PostNotification(ActionGroupsChangedNotification, this, new GroupsChangedParameters(_collector.GetAbilityGroups(), _activeAbilityGroup, _activeDisplayGroup, _collector));
        }

        private void OnActivateGroupNotification(Notification notification)
        {
            // A UserInfo that is not an AbilityGroup becomes null, which leaves no group active
            // and the display at Default.
            ActivateAbilityGroup(notification.UserInfo as AbilityGroup);
        }

        private void ActivateAbilityGroup(AbilityGroup abilityGroup)
        {
            // The outgoing group is interrupted before the field is replaced, even when SoftReset
            // re-activates a group under the same Id.
            Interrupted();

            _activeAbilityGroup = abilityGroup;

            // A null or default-setup group only resets the display and returns without posting;
            // Reset and SoftReset post afterwards.
            if (_activeAbilityGroup == null)
            {
                _activeDisplayGroup = DisplayGroup.Default;
                return;
            }

            if (abilityGroup.IsDefaultSetup())
            {
                _activeDisplayGroup = DisplayGroup.Default;
                return;
            }

            // The validation is tested through its bool conversion. On failure the error is shown
            // and the default group is activated, which interrupts this group in the nested call.
            var validation = _activeAbilityGroup.Activate();
            if (!validation)
            {
                NotificationCenter.Default.PostNotification("MessageContainer.ShowMessageNotification", this, CreateErrorMessage(validation));
                _innerReset();
            }

            // Stops here after the fallback so that the failed group is never performed.
            if (!validation)
                return;

            // Performs an immediate group now; for any other group this only sets the display to
            // None.
            Perform();
            PropagateChange();
        }

        private void Perform()
        {
            // A group that is not immediate needs a target, so it stays active with
            // DisplayGroup.None until the positional Perform is called.
            if (_activeAbilityGroup == null || !_activeAbilityGroup.IsImmediate())
            {
                _activeDisplayGroup = DisplayGroup.None;
                return;
            }

            var validation = _activeAbilityGroup.Perform();
            if (validation)
                Finished();
            else
                Failed(validation);

            // Abilities flagged ResetToDefault return to the default group after an immediate
            // perform, whether it succeeded or failed; _innerReset does not post, but
            // ActivateAbilityGroup posts after Perform returns.
            if (_activeAbilityGroup != null && _activeAbilityGroup.Ability.ResetToDefault)
            {
                _innerReset();
            }
        }

        /// <summary>
        /// Entry point for a targeted cast, called with the click position, map node, raycast hits
        /// and the selection; it does nothing while no group is active.
        /// </summary>
        public void Perform(Vector2 position, [CanBeNull] Node node, RaycastHit2D[] hits, int hitCount, Selection selected)
        {
            if (_activeAbilityGroup == null)
                return;

            var validation = _activeAbilityGroup.Perform(position, node, hits, hitCount);
            // A result without an Ability is dropped silently: no message, no Finished or Failed
            // call, and no reset.
            if (validation.Ability == null)
                return;

            if (validation)
            {
                // Listeners get both the validation and the selection that was passed in.
                NotificationCenter.Default.PostNotification(AbilityPerformedNotification, this, new AbilityPerformedParameters(validation, selected));
                Finished();
            }
            else
            {
                Failed(validation);
            }
            // Only a success in Single mode resets; a failure leaves the group active in both
            // modes, and Stack mode keeps it after a success as well.
            if (_mode == PerformMode.Single && validation)
                Reset();
        }

        private void Interrupted()
        {
            if (_activeAbilityGroup != null)
                _activeAbilityGroup.Interrupted();
        }

        private void Failed(AbilityValidation validation)
        {
            // A failure whose Error is None still notifies the group but shows no message.
            if (validation.Error != Error.None)
                NotificationCenter.Default.PostNotification("MessageContainer.ShowMessageNotification", this, CreateErrorMessage(validation));
            if (_activeAbilityGroup != null)
                _activeAbilityGroup.Failed();
        }

        private void Finished()
        {
            if (_activeAbilityGroup != null)
                _activeAbilityGroup.Finished();
        }

        private void SoftReset()
        {
            // The active group is looked up again by Id, and whatever instance the collector now
            // holds under that Id is re-activated. This runs the full activation path again,
            // including an immediate perform; a group the collector no longer contains gives way
            // to the default.
            if (_activeAbilityGroup == null || !_collector.ContainsAbilityGroup(_activeAbilityGroup))
                _innerReset();
            else
                ActivateAbilityGroup(_collector.GetAbilityGroups()[_activeAbilityGroup.Id]);

            PropagateChange();
        }

        /// <summary>
        /// Reset posts the change itself, while _innerReset does not and is used inside paths that
        /// post on their own.
        /// </summary>
        private void Reset()
        {
            _innerReset();
            PropagateChange();
        }

        private void _innerReset()
        {
            ActivateAbilityGroup(_getDefaultAbilityGroup());
        }

        private AbilityGroup _getDefaultAbilityGroup()
        {
            return _collector.GetDefaultActionGroup();
        }

        public bool HasAbility()
        {
            return _activeAbilityGroup != null;
        }

        /// <summary>
        /// False when no group is active.
        /// </summary>
        public bool IsDefaultSetup()
        {
            return _activeAbilityGroup != null && _activeAbilityGroup.IsDefaultSetup();
        }

        private UIMessage CreateErrorMessage(AbilityValidation validation)
        {
            // Without an owner the message has an empty name, no icon and a gray tint.
            var name = validation.Owner != null ? validation.Owner.GetEntity().Name : string.Empty;
            var icon = validation.Owner != null ? validation.Owner.GetEntity().Icon.GetIcon() : null;
            var tint = Color.gray;

            var loyal = validation.Owner != null ? validation.Owner.GetEntity().GetComponent<Loyal>() : null;
            // Entities with an owning player use that player's army colour; others keep gray.
            if (loyal != null && loyal.Player != null)
                tint = loyal.GetArmyColor();

            var message = validation.Error.GetMessage();

            GlobalAudioSfxId? sfxId = null;
            // Only the insufficient-population error plays a sound.
            if (validation.Error == Error.InsufficientPopulation)
                sfxId = GlobalAudioSfxId.FoodIsLow;

            var msg = new UIMessage(icon, tint, name, message, sfxId);

            return msg;
        }

        /// <summary>
        /// Payload for UpdateAbilitiesNotification; the entity must not be null, because the
        /// handler reads its components without checking.
        /// </summary>
        public class UpdateAbilitiesParameters
        {
            public readonly Entity Entity;

            public UpdateAbilitiesParameters(Entity entity)
            {
                Entity = entity;
            }
        }

        /// <summary>
        /// Payload of AbilityPerformedNotification, posted after a successful positional cast.
        /// </summary>
        public class AbilityPerformedParameters
        {
            public readonly AbilityValidation Validation;
            public readonly Selection Selected;

            public AbilityPerformedParameters(AbilityValidation validation, Selection selected)
            {
                Validation = validation;
                Selected = selected;
            }
        }

        /// <summary>
        /// Payload of ActionGroupsChangedNotification, built by PropagateChange.
        /// </summary>
        public class GroupsChangedParameters
        {
            public readonly Dictionary<string, AbilityGroup> AbilityGroups;
            public readonly AbilityGroup SelectedAbilityGroup;
            public readonly DisplayGroup ActiveDisplayGroup;
            public readonly Collectors.AbilityGroupCollector Collector;

            public GroupsChangedParameters(Dictionary<string, AbilityGroup> abilityGroups, AbilityGroup selectedAbilityGroup, DisplayGroup activeDisplayGroup, Collectors.AbilityGroupCollector collector)
            {
                AbilityGroups = abilityGroups;
                SelectedAbilityGroup = selectedAbilityGroup;
                ActiveDisplayGroup = activeDisplayGroup;
                Collector = collector;
            }
        }
    }
}
