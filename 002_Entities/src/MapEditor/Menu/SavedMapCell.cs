/*
 * Shows one saved map in the table as a name and a last-write time, coloured normal or
 * highlighted. A click hands the shown name to the parent SavedMapsTable, which highlights
 * matching rows and reports the index.
 */
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MapEditor.Menu
{
    public class SavedMapCell : TableViewCell, IPointerClickHandler
    {
        [SerializeField] private Color _normalColor;
        [SerializeField] private Color _highlightColor;
        [SerializeField] private Text _saveName;
        [SerializeField] private Text _saveDate;


        public void SetContent(string fileName, System.DateTime date)
        {
            _saveName.text = fileName;
            // Shows hours:minutes, then day, abbreviated month and year. The table passes a UTC
            // time.
            _saveDate.text = $"{date:HH:mm dd MMM yyyy}";
            // Resets the colour because cells are reused and may still carry an earlier highlight.
            _saveDate.color = _saveName.color = _normalColor;
        }

        public void SetCellHighlighted(bool highlighted)
        {
            _saveDate.color = _saveName.color = highlighted ? _highlightColor : _normalColor;
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            // Looks upward for the owning table; a cell outside any table ignores clicks.
            var table = gameObject.transform.GetComponentInParent<SavedMapsTable>();
            if (table != null)
            {
                table.CellSelected(_saveName.text);
            }
        }
    }
}
