/*
 * Shows one ability group as a button with icon, cooldown fill, autocast indicator and a
 * not-clickable overlay. SetAction fills these from the group and ResetAction clears them. Update
 * keeps the cooldown fill current and polls the group's keyboard shortcut. Left clicks and
 * shortcuts post an activation notification carrying the group, while right clicks call the
 * supplied callback or, without one, toggle autocast. Each button owns its material, so tint and
 * opacity changes affect only this button.
 */
using JetBrains.Annotations;
using Services;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Abilities;
using Entities.Buildings;
using Entities.Components;
using Utils;

namespace UI.Elements
{
    /// <summary>
    /// Represents an ability button in kind of generic form. It does not have ability object itself but generic one
    /// defining only certain readable properties as <see cref="AbilityBase"/>.
    /// </summary>
    public class ActionButton : MonoBehaviour
    {
        [SerializeField] private Image _mainImage;
        [SerializeField] private Image _coolDownImage;
        [SerializeField] private Image _borderImage;
        [SerializeField] private Image _autoCastImage;
        [SerializeField] private Image _notClickableImage;

        [SerializeField] private AbilityGroup _abilityGroup;
        
        /// <summary>
        /// When set, SetAction writes the icon texture and the owner's army colour into the
        /// material.
        /// </summary>
        [SerializeField] private bool _tint;
        /// <summary>
        /// When this is null, a right click toggles autocast instead.
        /// </summary>
        [SerializeField] private UnityAction<AbilityGroup> _rightClickAction;

        void Awake()
        {
            _mainImage.material = new Material(_mainImage.material); // makes the material unique
        }
        
        private void SetAutoCastAvailable()
        {
            _autoCastImage.enabled = true;
            UpdateAutoCastState();
        }

        private void SetAutoCastUnavailable()
        {
            _autoCastImage.enabled = false;
            UpdateAutoCastState();
        }

        private void UpdateAutoCastState()
        {
            // The indicator is fully opaque with autocast on and 60% opaque with it off. Groups
            // that cannot autocast keep whatever colour they had.
            if (_abilityGroup != null && _abilityGroup.CanAutoCast())
            {
                if (_abilityGroup.IsAutoCastEnabled())
                {
                    _autoCastImage.color = new Color(1, 1, 1, 1);
                }
                else
                {
                    _autoCastImage.color = new Color(1, 1, 1, 0.6f);
                }
            }
        }

        public AbilityGroup GetAction(){ return _abilityGroup; }

        public void SetAction(AbilityGroup action, UnityAction<AbilityGroup> rightClickAction = null)
        {
            _abilityGroup = action;
            _rightClickAction = rightClickAction;
                
            if(_tint)
            {
                _mainImage.material.SetTexture("_MainTexture", _abilityGroup.Icon.Sprite.texture);
                // An owner without a Loyal component gets a white tint.
                Loyal o = action.GetMeta().Owner.GetComponent<Loyal>();
                _mainImage.material.SetColor("_Color", o != null ? o.GetArmyColor() : Color.white);
            }

            _mainImage.sprite = _abilityGroup.Icon.Sprite;
            // The fill shows the remaining cooldown fraction and is zero once cooled down.
            _coolDownImage.fillAmount = _abilityGroup.IsCooledDown() ? 0f : _abilityGroup.GetCooldownPercentage();

            // Unusable abilities are dimmed to 35% opacity through the button's own material.
            if (!_abilityGroup.CanUse) { _mainImage.material.SetFloat("_Opacity", 0.35f); }
            else { _mainImage.material.SetFloat("_Opacity", 1f); }

            _mainImage.enabled = true;

            if (_abilityGroup.CanAutoCast())
            {
                SetAutoCastAvailable();
            }
            else
            {
                SetAutoCastUnavailable();
            }
            // The overlay shows when the ability cannot be used or cannot be clicked.
            _notClickableImage.enabled = _abilityGroup != null && (!_abilityGroup.CanUse || !_abilityGroup.IsClickable());
        }

        public void ResetAction()
        {
            _mainImage.sprite = null;
            _mainImage.enabled = false;
            _borderImage.enabled = false;
            _notClickableImage.enabled = false;
            SetAutoCastUnavailable();
            _abilityGroup = null;
            _coolDownImage.fillAmount = 0;
        }

        [UsedImplicitly]
        public void OnClick(BaseEventData eventData)
        {
            // Clicks are dropped while input is blocked, for example while the console input has
            // focus.
            if(InputManager.InputBlocked){ return; }
            // The event data is cast to PointerEventData, so other event types throw.
            Activate(((PointerEventData) eventData).button);
        }

        public void Update()
        {
            if (_abilityGroup == null) { return; }

            // For unusable groups the fill stays as SetAction left it, and the shortcut is
            // ignored.
            if(!_abilityGroup.CanUse) { return; }
            
            _coolDownImage.fillAmount = _abilityGroup.IsCooledDown() ? 0f : _abilityGroup.GetCooldownPercentage();
            
            KeyCode keycode = _abilityGroup?.GetShortcut() ?? KeyCode.None;
            if(keycode == KeyCode.None) { return; }

            if(InputManager.GetKeyUp(keycode))
            {
                // A shortcut counts as a left click and goes through the same IsClickable check.
                Activate(PointerEventData.InputButton.Left);
            }
        }

        private void Activate(PointerEventData.InputButton action)
        {
            if(_abilityGroup == null){ return; }

            switch(action)
            {
                case PointerEventData.InputButton.Right:
                    if (_rightClickAction != null)
                    {
                        _rightClickAction(_abilityGroup);
                    }
                    else
                    {
                        // Without a callback, a right click on a group that cannot autocast does
                        // nothing.
                        if (!_abilityGroup.CanAutoCast()) { return; }

                        if (_abilityGroup.IsAutoCastEnabled())
                        {
                            _abilityGroup.DisableAutoCast();
                        }
                        else
                        {
                            _abilityGroup.EnableAutoCast();
                        }

                        UpdateAutoCastState();
                    }
                    break;
                default:
                    // Left and middle clicks both land here.
                    if (IsClickable())
                    {
                        // The button is the sender and the group is the payload.
                        NotificationCenter.Default.PostNotification("AbilityGroupManager.ActivateGroupNotification", this, _abilityGroup);
                    }
                    break;
            }
        }

        private bool IsClickable()
        {
            return _abilityGroup != null && _abilityGroup.CanUse && _abilityGroup.IsClickable();
        }
    }
}
