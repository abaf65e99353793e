/*
 * Builds a fixed set of twelve action cells from a prefab in Awake and refills them whenever the
 * selection changes. For each change whose payload is a GSSelectable, every cell is cleared and
 * the entity's actions are then written into the cells in order. A null payload, as after
 * deselection, leaves the cells as they were. The observer added in Awake is removed in OnDestroy.
 */
using System.Collections.Generic;
using Services;
using UnityEngine;

namespace GS.GSUI
{
    public class GSActionsPanel : MonoBehaviour
    {
        [SerializeField] private GameObject _cellPrefab;
        private                  List<GSActionsPanelCell> _actionsCells = new List<GSActionsPanelCell>();
        private const            int                 ActionsLimit   = 12;

        protected void Awake()
        {
            _actionsCells.Clear();
            for (var i = 0; i < ActionsLimit; i++)
            {
                var go = Instantiate(_cellPrefab);
                go.name = _cellPrefab.name;
                go.transform.SetParent(transform);

                var cell = go.GetComponent<GSActionsPanelCell>();
                _actionsCells.Add(cell);
            }

            NotificationCenter.Default.AddObserver(OnSelectionChanged, GSSelectionManager.SelectionChangedNotification);
        }

        protected void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnSelectionChanged, GSSelectionManager.SelectionChangedNotification);
        }

        private void OnSelectionChanged(Notification notification)
        {
            var selectable = notification.UserInfo as GSSelectable;
            if (selectable != null)
            {
                FillActions(selectable.GetComponent<GSEntity>());
            }
        }

        private void FillActions(GSEntity entity)
        {
            foreach (var panelCell in _actionsCells)
            {
                panelCell.SetAction(null);
            }
            Debug.Log(entity.Actions.Count);
            var i = 0;
            // Cells are filled from index 0 in the order of entity.Actions; cells past the last
            // action stay cleared.
            foreach (var action in entity.Actions)
            {
                Debug.Log("setting action");
                _actionsCells[i].SetAction(action);
                i++;
            }
        }
    }
}
