/*
 * Shows a unit's portrait, using the icon the unit gives for the default Race value, and clears
 * the image when given null.
 */
using Entities.Components;
using GS.GSUnits;
using UnityEngine;
using UnityEngine.UI;

namespace GS.GSUI
{
    public class GSSquadPanelCell : MonoBehaviour
    {
        public Image Portrait;
        private GSUnit _unit;

      
        private void Start()
        {
            // Reset to one because the panel reparents this cell with SetParent, which keeps world
            // scale.
            transform.localScale = Vector3.one;
        }

        public void SetUnit(GSUnit unit)
        {
            _unit = unit;
            Portrait.sprite = _unit == null ? null : _unit.Icon.GetIcon(default(Assemblies.Common.Enums.Race)).Sprite;
        }
    }
}
