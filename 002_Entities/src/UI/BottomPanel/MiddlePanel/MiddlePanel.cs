/*
 * Switches the middle of the bottom panel between three views: details of one entity, a grid for a
 * larger selection, and a dialog view. Selection notifications drive the switch through
 * ChangeDetialForSelection, except while the dialog is showing. ShowDialogDetail forces the dialog
 * view, and HideDialogDetial returns to whatever SelectionManager currently holds. ActivateDetail
 * is the one place that toggles views for a selection, so at most one view is active after it
 * runs.
 */
namespace UI.BottomPanel.MiddlePanel
{
    #region Usings

    using System;
    using System.Linq;

    using Configuration;

    using Control;

    using Entities;
    using Entities.Components;

    using JetBrains.Annotations;

    using Services;

    using UI.BottomPanel.MiddlePanel.SelectionGroup;

    using UnityEngine;

    #endregion

    public class MiddlePanel : MonoBehaviour
    {
        [SerializeField]
        private EntityDetail.EntityDetail _entityDetail;

        [SerializeField]
        private SelectionGroup.SelectionGroup _selectionGroup;

        [SerializeField]
        private DialogDetail _dialogDetail;

        public void Awake()
        {
            // Starts with every view hidden until the first selection notification arrives.
            this.ActivateDetail(
                ActiveDetail.None, 
                null);

            // Both notifications carry SelectionChangedParameters in UserInfo, which
            // SelectionChanged casts to directly.
            NotificationCenter.Default.AddObserver(this.SelectionChanged, "SelectionManager.SelectionUpdated");
            NotificationCenter.Default.AddObserver(this.SelectionChanged, "SelectionManager.SelectedGroupChangedNotification");
        }

        private void OnDestroy()
        {
            // Unregisters the same handler from both notifications, so it is not called after the
            // panel is destroyed.
            NotificationCenter.Default.RemoveObserver(this.SelectionChanged, "SelectionManager.SelectionUpdated");
            NotificationCenter.Default.RemoveObserver(this.SelectionChanged, "SelectionManager.SelectedGroupChangedNotification");
        }

        private void SelectionChanged([NotNull] Notification notification)
        {
            // Selection changes are ignored while a dialog is shown. The view catches up when
            // HideDialogDetial rereads the current selection.
            if (this._dialogDetail.gameObject.activeInHierarchy)
            {
                return;
            }
            var selectionParams = (SelectionManager.SelectionChangedParameters)notification.UserInfo;
            this.ChangeDetialForSelection(selectionParams.CurrentSelection);
        }

        private void ChangeDetialForSelection([CanBeNull] Selection selection)
        {
            // Exactly one selected entity gets the entity view. Zero, several or a null selection
            // fall to the group view; for example, three selected units fill three grid cells.
            if (selection != null && selection.GetSelected().Count() == 1) // one selected entity
            {
                var entity = selection.GetSelected().First().GetEntity();
                this.ActivateDetail(ActiveDetail.EntityDetail, entity);
            }
            else // selection group
            {
                this.ActivateDetail(ActiveDetail.SelectableList, selection);
            }
        }

        public void ShowDialogDetail([CanBeNull] string text, [CanBeNull] Icon speakerPortrait, Color color, [CanBeNull] string speakerName)
        {
            // The dialog is activated before it receives its text, and the other two views are
            // hidden so it replaces them.
            this._dialogDetail.gameObject.SetActive(true);
            this._selectionGroup.gameObject.SetActive(false);
            this._entityDetail.gameObject.SetActive(false);
            this._dialogDetail.SetText(text, speakerPortrait, color, speakerName);
        }

        public void HideDialogDetial()
        {
            this.ChangeDetialForSelection(SelectionManager.Default.CurrentSelection);
        }

        private void ActivateDetail(ActiveDetail activate, [CanBeNull]object detailData)
        {
            // The dialog is always hidden here, so any switch driven by a selection closes it.
            this._dialogDetail.gameObject.SetActive(false);
            this._selectionGroup.gameObject.SetActive(activate == ActiveDetail.SelectableList);
            this._entityDetail.gameObject.SetActive(activate == ActiveDetail.EntityDetail);
            switch (activate)
            {
                case ActiveDetail.None:
                    break;
                case ActiveDetail.EntityDetail:
                    // The as casts yield null if detailData has another type, and the views
                    // receive that null.
                    this._entityDetail.SetEntity(detailData as Entity);
                    break;
                case ActiveDetail.SelectableList:
                    this._selectionGroup.SelectionUpdate(detailData as Selection);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("activate", activate, null);
            }
        }
    }
}
