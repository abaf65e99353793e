/*
 * Builds three portrait cells from a prefab in Awake and refills them when the selection changes
 * to an object carrying a GSSquad. Each fill clears every cell, then assigns the squad's units in
 * order from the first cell. Selections without a squad leave the panel showing its previous
 * contents. The observer added in Awake is removed in OnDestroy.
 */
using System.Collections.Generic;
using Services;
using UnityEngine;

namespace GS.GSUI
{
    public class GSSquadPanel : MonoBehaviour
    {
        [SerializeField] private GameObject _cellPrefab;
        private                  List<GSSquadPanelCell> _squadCells = new List<GSSquadPanelCell>();
        private const            int                 SquadLimit   = 3;

        protected void Awake()
        {
            _squadCells.Clear();
            for (var i = 0; i < SquadLimit; i++)
            {
                var go = Instantiate(_cellPrefab);
                go.name = _cellPrefab.name;
                go.transform.SetParent(transform);

                var cell = go.GetComponent<GSSquadPanelCell>();
                _squadCells.Add(cell);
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
            if (selectable != null && selectable.GetComponent<GSSquad>() != null)
            {
                FillSquad(selectable.GetComponent<GSSquad>());
            }
        }

        private void FillSquad(GSSquad squad)
        {
            foreach (var panelCell in _squadCells)
            {
                panelCell.SetUnit(null);
            }

            var i = 0;
            foreach (var unit in squad.Units)
            {
                _squadCells[i].SetUnit(unit);
                i++;
            }
        }
        
    }
}
