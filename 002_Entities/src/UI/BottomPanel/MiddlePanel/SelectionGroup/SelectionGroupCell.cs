/*
 * One grid cell that shows an entity's portrait tinted with its army color, a group border, and
 * health and mana bars. SetEntity binds the entity and caches its Healthy and Energized
 * components. Unity then calls Update every frame while the cell is active, refreshing the bars
 * from those cached components. Clicks are forwarded through OnEntityClickDelegates with the bound
 * entity and the pressed button, unless input is blocked.
 */
namespace UI.BottomPanel.MiddlePanel.SelectionGroup
{
    #region Usings

    using Assemblies.Common.Enums;

    using Configuration;

    using Entities;
    using Entities.Components;
    using Entities.Components.Bars;

    using JetBrains.Annotations;

    using UI.Elements;

    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    using Utils;

    #endregion

    public class SelectionGroupCell : MonoBehaviour
    {
        #region Public Methods and Operators

        [UsedImplicitly]
        public void OnClick([NotNull]BaseEventData eventData)
        {
            if (InputManager.InputBlocked)
            {
                return;
            }
            if (this.OnEntityClickDelegates != null)
            {
                // Passes the bound entity, which the subscriber checks for null, along with the
                // pointer button.
                this.OnEntityClickDelegates(this._entity, (eventData as PointerEventData).button);
            }
        }

        #endregion
        [SerializeField]
        private Image _border;

        [SerializeField]
        private Image _portrait;

        [SerializeField]
        private TinyBar _healthBar;

        [SerializeField]
        private TinyBar _manaBar;

        private Entity _entity;
        private Healthy _entityHealthy;
        private Energized _entityEnergized;

        #region Methods

        private void Awake()
        {
            // Copies the shared material so the texture and color set in SetEntity affect only
            // this cell's portrait.
            this._portrait.material = new Material(this._portrait.material);
        }

        public void SetEntity([CanBeNull] Entity entity, bool isInGroup)
        {
            this._entity = entity;
            // A null entity hides the cell and returns early. The old cached components remain,
            // but Unity does not call Update on an inactive object.
            this.gameObject.SetActive(this._entity != null);

            if (this._entity == null)
            {
                return;
            }

            var icon = this._entity.Icon.GetIcon(Race.Order);

            this._portrait.sprite = (icon == null) ? null : icon.Sprite;
            if (icon != null)
            {
                this._portrait.material.SetTexture("_MainTexture", icon.Sprite.texture);
                var loyal = this._entity.GetComponent<Loyal>();
                // Entities without a Loyal component are tinted gray.
                this._portrait.material.SetColor("_Color", (loyal != null) ? loyal.GetArmyColor() : Color.gray);
            }
            
            // The border appears only for entities the caller marked as in the group.
            this._border.enabled = isInGroup;

            this._entityHealthy = this._entity.GetComponent<Healthy>();
            this._entityEnergized = this._entity.GetComponent<Energized>();
            // The mana bar is hidden for entities without Energized. The health bar stays visible
            // without Healthy, keeping its last value.
            this._manaBar.gameObject.SetActive(this._entityEnergized != null);
            // Called directly so the bars are correct immediately, before Unity's next Update.
            this.Update();
        }

        private void Update()
        {
            if (this._entityHealthy != null)
            {
                this._healthBar.SetValue(this._entityHealthy.HealthAttribute.Ratio);
            }
            if (this._entityEnergized != null)
            {
                this._manaBar.SetValue(this._entityEnergized.EnergyAttribute.Ratio);
            }
        }
        #endregion
        /// <summary>
        /// A multicast delegate field. Subscribers add handlers with +=, and OnClick invokes it
        /// only when it is non-null.
        /// </summary>
        public OnEntityClick OnEntityClickDelegates;
        public delegate void OnEntityClick([CanBeNull]Entity entity, PointerEventData.InputButton button);
    }
}
