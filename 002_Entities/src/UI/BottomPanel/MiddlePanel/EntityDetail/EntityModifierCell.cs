/*
 * Shows one expiring modifier as an icon, looking up its config by identifier, and shows the
 * shared tooltip with the config's identifier and description on hover.
 */
using Entities.Components;

using UnityEngine;
using UnityEngine.UI;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    public class EntityModifierCell : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Text _counter;

        /// <summary>
        /// Filled in SetModifier and read by the hover handlers, so SetModifier must run before the
        /// cell can be hovered.
        /// </summary>
        private Modifiers.ModifierConfig _modifierConfig;

        public ExpiringModifier Modifier;

        /// <summary>
        /// Assigned by EntityModifiers when it creates the cell, so every cell shares one tooltip.
        /// </summary>
        public EntityModifierTooltip Tooltip;

        public void SetModifier(ExpiringModifier modifier)
        {
            Modifier = modifier;
            _modifierConfig = Services.ZallaraGameAssetProvider.Default.GetModifierConfigWithIdentifier(modifier.Identifier);

            if (_modifierConfig.IconConfig != null)
            {
                // The icon is taken for Race.Order; EntityModifiers only hands over modifiers
                // whose config has an IconConfig.
                _icon.sprite = _modifierConfig.IconConfig.GetIcon(Assemblies.Common.Enums.Race.Order).Sprite;
            }
        }

        public void OnHoverEnterEvent()
        {
            Tooltip.ShowDescription(_modifierConfig.Identifier, _modifierConfig.GetDescription());
        }

        public void OnHoverExitEvent()
        {
            Tooltip.HideDescription();
        }
    }
}
