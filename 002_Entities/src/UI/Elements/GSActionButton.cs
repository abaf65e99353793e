/*
 * Shows one action's icon in the actions panel and hands clicks to the selected entity. SetAction
 * stores the action, optionally tints the icon material with the selected loyal's army color, and
 * dims the icon to 35% opacity when the action cannot be selected. ResetAction hides the images. A
 * click is ignored while input is blocked; otherwise, if the action can be selected, the selected
 * entity is told to use it.
 */
using GS;
using GS.GSActions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Color = UnityEngine.Color;

namespace UI.Elements
{
    public class GSActionButton : MonoBehaviour
    {
        [SerializeField] private Image    _mainImage;
        [SerializeField] private Image    _coolDownImage;
        [SerializeField] private Image    _borderImage;
        [SerializeField] private Image _notClickableImage;

        [SerializeField] private GSAction _action;
        [SerializeField] private bool     _tint;

        private void Awake()
        {
            // Gives this button its own copy of the material, so tinting or dimming one button
            // does not change the shared material.
            _mainImage.material = new Material(_mainImage.material);
        }

        public GSAction GetAction()
        {
            return _action;
        }
        
        public void SetAction(GSAction action)
        {
            _action = action;
            
            if (_tint)
            {
                // Reads the current selection, so tinting depends on a selection existing. The
                // panel fills only in response to a non-null selection, and a selection without
                // GSLoyal is tinted white.
                var component = GSSelectionManager.Default.Selected.GetComponent<GSLoyal>();
                _mainImage.material.SetTexture("_MainTexture", action.Icon.texture);
                _mainImage.material.SetColor("_Color"      , component != null ? component.GetArmyColor() : Color.white);
            }

            _mainImage.sprite = _action.Icon;

            // Opacity is written on every call in both branches because the button's material is
            // reused across actions and would otherwise keep the previous value.
            if (!_action.CanSelect())
            {
                _mainImage.material.SetFloat("_Opacity", .35f);
            }
            else
            {
                _mainImage.material.SetFloat("_Opacity", 1);
            }

            _mainImage.enabled = true;
        }

        public void ResetAction()
        {
            _mainImage.sprite          = null;
            _mainImage.enabled         = false;
            _borderImage.enabled       = false;
            _notClickableImage.enabled = false;
        }
        
        [UsedImplicitly]
        public void OnClick(UnityEngine.EventSystems.BaseEventData eventData)
        {
            if (InputManager.InputBlocked)
            {
                return;
            }

            // The event data is cast to PointerEventData to read which pointer button triggered
            // the click.
            Activate(((UnityEngine.EventSystems.PointerEventData)eventData).button);
        }

        private void Activate(UnityEngine.EventSystems.PointerEventData.InputButton action)
        {
            if (_action.CanSelect())
            {
                GSSelectionManager.Default.Selected.GetComponent<GSEntity>().SelectAction(_action);
            }
        }
    }
}
