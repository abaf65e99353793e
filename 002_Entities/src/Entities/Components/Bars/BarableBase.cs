/*
 * Base for a bar shown over an entity. AddTo adds the component, creates the bar object and
 * parents it to the entity. It then asks the derived class for the bar's local position and scale,
 * so a subclass can align itself to another bar. Visibility follows the health-bar setting or a
 * held left Alt key, is off during cutscenes, and is re-evaluated whenever the refresh
 * notification is posted.
 */
using Modifiers;
using Services;
using UI;
using UnityEngine;

namespace Entities.Components.Bars
{
    public abstract class BarableBase : EntityComponent
    {
        /// <summary>
        /// Post this after the setting or the Alt key state changes so every bar re-evaluates
        /// ShouldShow.
        /// </summary>
        public const string RefreshBarVisibilityNotification = "BarableBase.RefreshBarVisibilityNotification";

        [SerializeField]
        private Elements.BarBase _bar;

        public Elements.BarBase Bar => this._bar;

        /// <summary>
        /// A missing UIOverlay counts as no cutscene running.
        /// </summary>
        private static bool ShouldShow => (SettingsManager.Default.ShowHealthbars ||
                                           Utils.InputManager.GetKey(KeyCode.LeftAlt)) &&
                                           (UIOverlay.Default == null || !UIOverlay.Default.IsCutSceneActive());

        protected abstract string GameObjectName { get; }
        protected abstract float VerticalOffset { get; }

        protected static TBt AddTo<TBt, T>(Entity entity, float sizeCoeficient, float entityVerticalOffset,
            Sprite[] foregroundSprites, Sprite backgroundSprite)
            where TBt : BarableBase
            where T : Elements.BarBase
        {
            var barable = (TBt)entity.gameObject.AddComponent<TBt>();

            //Transform of bar is _bar.gameObject
            barable._bar = Elements.BarBase.AddTo<T>(entity.gameObject, new GameObject(barable.GameObjectName),
                foregroundSprites,
                backgroundSprite);
            // Parenting with worldPositionStays false makes the following position and scale
            // relative to the entity.
            barable._bar.transform.SetParent(entity.transform, false);
            barable._bar.transform.localPosition = barable.GetLocalPosition(sizeCoeficient, entityVerticalOffset);
            barable._bar.transform.localScale = barable.GetLocalScale(sizeCoeficient);

            return barable;
        }

        /// <summary>
        /// Buildings use half the size coefficient. With coefficient 2, entity offset 0.5 and
        /// Healthy's VerticalOffset of -0.09, a unit's bar sits at y 2.59 and a building's at 1.59.
        /// </summary>
        protected virtual Vector3 GetLocalPosition(float sizeCoeficient, float entityVerticalOffset)
        {
            if (GetComponent<Buildings.Building>() != null)
            {
                return new Vector3(0, sizeCoeficient / 2 - VerticalOffset + entityVerticalOffset, 0);
            }
            else
            {
                return new Vector3(0, sizeCoeficient - VerticalOffset + entityVerticalOffset, 0);
            }
        }

        protected virtual Vector3 GetLocalScale(float sizeCoeficient)
        {
            // Only the width follows the size coefficient.
            return new Vector3(sizeCoeficient, 1, 0);
        }

        public Vector3 GetBarPosition()
        {
            return _bar.transform.localPosition;
        }

        public Vector3 GetBarScale()
        {
            return _bar.transform.localScale;
        }

        protected virtual void Start()
        {
            SetVisible(ShouldShow);

            NotificationCenter.Default.AddObserver(ToggleBarVisibility, RefreshBarVisibilityNotification);
        }

        private void OnDestroy()
        {
            Destroy(_bar);

            NotificationCenter.Default.RemoveObserver(ToggleBarVisibility);
        }

        private void ToggleBarVisibility(Notification notification)
        {
            SetVisible(ShouldShow);
        }

        protected void SetPercentage(float percentage)
        {
            if (_bar != null)
                _bar.SetPercentage(percentage);
        }

        public void HideBar()
        {
            // Lasts only until the next refresh notification, which applies ShouldShow again.
            SetVisible(false);
        }

        private void SetVisible(bool visible)
        {
            if (_bar != null)
                _bar.gameObject.SetActive(visible);
        }
    }
}
