/*
 * Shows a multi-entity selection as a grid of up to 24 portrait cells and sends cell clicks back
 * into gameplay. Awake creates all cells once, hidden. FillGrid assigns entities to the first
 * cells, hides the rest and marks those that belong to the selection's group. A click either
 * interacts with the clicked entity or narrows the selection to it, depending on the button and
 * the ability setup.
 */
namespace UI.BottomPanel.MiddlePanel.SelectionGroup
{
    #region Usings

    using System.Collections.Generic;
    using System.Linq;

    using Abilities;

    using Control;

    using Entities;
    using Entities.Components;

    using JetBrains.Annotations;

    using UI.Elements;

    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Selectable = Entities.Components.Selectable;

    #endregion

    public class SelectionGroup : MonoBehaviour
    {
        [SerializeField]
        private GameObject _cellPrefab;

        [SerializeField]
        private GridLayoutGroup _layoutGroup;

        /// <summary>
        /// The number of cells made in Awake; selected entities beyond this count get no cell.
        /// </summary>
        private const int SelectionLimit = 24;

        private readonly List<SelectionGroupCell> _selectionCells = new List<SelectionGroupCell>();

        private void Awake()
        {
            this._selectionCells.Clear();

            for (var i = 0; i < SelectionLimit; i++)
            {
                var cell = Instantiate(this._cellPrefab);
                cell.name = this._cellPrefab.name;
                cell.transform.SetParent(this.transform);
                // SetParent keeps the world transform by default, so the local scale is reset to
                // one afterward to keep the prefab's size inside the grid.
                cell.transform.localScale = new Vector3(1f, 1f, 1f);

                var cellScript = cell.GetComponent<SelectionGroupCell>();
                cellScript.OnEntityClickDelegates += this.OnEntityClick;
                this._selectionCells.Add(cellScript);

                cell.SetActive(false);
            }
        }

        public void SelectionUpdate([CanBeNull]Selection selection)
        {
            this.FillGrid(selection);
        }

        private void FillGrid([CanBeNull] Selection selection)
        {
            // Without a select group, every shown entity counts as in the group. With one, only
            // entities whose Name equals the group's Name are marked, so a group of archers
            // highlights only the archers.
            var hasSelectionGroup = selection != null && selection.GetSelectGroup() != null;
            var selected = selection != null ? selection.GetSelected().ToArray() : new Selectable[0];
            var selectedLenth = selected.Length;
            for (var i = 0; i < this._selectionCells.Count; i++)
            {
                // Indices past the selection get a null entity, which hides that cell.
                var entity = i < selectedLenth ? selected[i].GetEntity() : null;
                var isInGroup = entity != null && (!hasSelectionGroup || entity.Name == selection.GetSelectGroup().Name);
                this._selectionCells[i].SetEntity(entity, isInGroup);
            }

            // Asks the grid to recompute its horizontal layout input after cells were shown or
            // hidden.
            this._layoutGroup.CalculateLayoutInputHorizontal();
        }

        private void OnEntityClick([CanBeNull]Entity entity, PointerEventData.InputButton button)
        {
            if (entity == null)
            {
                return;
            }
            // In the default setup the right button interacts; otherwise the left button does. Any
            // other button selects only the clicked entity.
            if ((AbilityGroupManager.Default.IsDefaultSetup() && button == PointerEventData.InputButton.Right)
                 || (!AbilityGroupManager.Default.IsDefaultSetup() && button == PointerEventData.InputButton.Left))
            {
                MainCamera.Default.GetComponent<InteractionControl>().Interact(entity.GetComponent<Selectable>());
            }
            else
            {
                SelectionManager.Default.SwitchSingle(entity.GetComponent<Selectable>());
            }
            
        }
    }
}
