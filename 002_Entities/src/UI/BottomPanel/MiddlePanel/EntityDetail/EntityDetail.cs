/*
 * Shows the selected entity's portrait, name, hitpoints or capacity, energy and experience, and
 * passes the entity on to the middle content, modifier and trait panels and its heroic components
 * to the attribute panel. SetEntity looks up the entity's components once and caches them. Update
 * then reads those cached components to refresh the texts, throttled to about three times a
 * second. Passing null clears the texts and portrait and hides the experience and attribute
 * sections. SetEntity zeroes the throttle timestamp and calls Update itself, so a newly selected
 * entity shows at once instead of waiting for the next interval.
 */
using Entities;
using Entities.Components;
using Entities.Components.Bars;

using JetBrains.Annotations;

using Supplies;

using UI.Elements;

using UnityEngine;
using UnityEngine.UI;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    public class EntityDetail : MonoBehaviour
    {
        [SerializeField]
        private Image _portrait;
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Text _healthpoints;
        [SerializeField]
        private Text _energy;
        [SerializeField]
        private Text _experienceLevelText;
        [SerializeField]
        private Text _experienceProgressText;

        [SerializeField]
        private TinyBar _experiencedProgress;

        [SerializeField]
        private DetailMiddleContent _detailMiddleContent;

        [SerializeField]
        private HeroicAttributes _heroicAttributes;

        [SerializeField]
        private EntityModifiers _modifiers;

        [SerializeField]
        private EntityTraits _traits;

        private Entity _entity;

        private Loyal _loyal;

        private Healthy _healthy;

        private Energized _energized;

        private Experienced _experienced;

        private Heroic _heroic;

        private Extractive _extractive;

        /// <summary>
        /// One third of a second, so the periodic refresh in Update runs at most about three times
        /// per second.
        /// </summary>
        private const float UpdateInterval = 1f / 3f;

        /// <summary>
        /// Time.time before which Update returns without refreshing; SetEntity sets it to zero to
        /// force a refresh.
        /// </summary>
        private float _nextUpdateTimestamp;

        public void Awake()
        {
            // Gives this portrait its own material instance, so the SetTexture and SetColor calls
            // in SetEntity change only this Image and not the material it was assigned.
            _portrait.material = new Material(_portrait.material);
        }

        public void SetEntity(Entity entity)
        {
            _entity = entity;

            // Called before the null check, so the middle content is also handed null when the
            // selection is cleared.
            _detailMiddleContent.SetEntity(entity);

            if (entity == null)
            {
                _loyal = null;
                _healthy = null;
                _energized = null;
                _experienced = null;
                _heroic = null;

                _heroicAttributes.SetHeroic(null, null);
                _modifiers.SetEntity(null);
                _traits.SetEntity(null);
                _extractive = null;

                _portrait.sprite = null;
                _title.text = string.Empty;
                _healthpoints.text = string.Empty;
                _energy.text = string.Empty;

                // Hides the parent of the experience bar, taking the level and progress texts that
                // sit with it out of view.
                _experiencedProgress.transform.parent.gameObject.SetActive(false);
                _heroicAttributes.gameObject.SetActive(false);

                return;
            }

            _loyal = _entity.GetComponent<Loyal>();
            _healthy = _entity.GetComponent<Healthy>();
            _energized = _entity.GetComponent<Energized>();

            // The energy text is hidden for entities without Energized; Update only writes it when
            // the component exists.
            _energy.enabled = _energized != null;

            _extractive = entity.GetComponent<Extractive>();

            _experienced = entity.GetComponent<Experienced>();

            _heroic = entity.GetComponent<Heroic>();
            _heroicAttributes.SetHeroic(_heroic, _loyal);
            _heroicAttributes.gameObject.SetActive(_heroic != null);

            _modifiers.SetEntity(entity);
            _traits.SetEntity(entity);

            // The icon is always looked up for Race.Order, whatever the entity's own race; with no
            // icon the sprite becomes null and the material is left as it was.
            Configuration.Icon icon = _entity.Icon.GetIcon(Assemblies.Common.Enums.Race.Order);
            _portrait.sprite = icon?.Sprite;
            if (icon != null)
            {
                _portrait.material.SetTexture("_MainTexture", icon.Sprite.texture);
                Loyal loyal = _entity.GetComponent<Loyal>();
                // Tints the portrait with the owner's army color, or gray when the entity has no
                // Loyal component.
                _portrait.material.SetColor("_Color", loyal != null ? loyal.GetArmyColor() : Color.gray);
            }

            _title.text = _entity.Name;
            _experiencedProgress.transform.parent.gameObject.SetActive(_experienced != null);

            // Force next update... seems reasonable because this is an external call
            _nextUpdateTimestamp = 0F;
            Update();
        }

        private void Update()
        {
            if (Time.time < _nextUpdateTimestamp)
            {
                return;
            }

            // The next deadline is set before the null check, so an empty panel also waits a full
            // interval between checks.
            _nextUpdateTimestamp = Time.time + UpdateInterval;

            if (_entity == null)
            {
                return;
            }

            _detailMiddleContent.Refresh();

            if (_heroic != null)
            {
                _heroicAttributes.Refresh();
            }

            // Extractive takes precedence: an entity with both Healthy and Extractive shows its
            // capacity, not its hitpoints.
            if (_healthy != null && _extractive == null)
            {
                _healthpoints.text = $"{_healthy.CurrentHitpoints}/{_healthy.MaxHitpoints}";
            }

            if (_extractive != null)
            {
                _healthpoints.text = $"{_extractive.Capacity}";
            }

            if (_energized != null)
            {
                _energy.text = $"{_energized.CurrentEnergy}/{_energized.MaxEnergy}";
            }

            if (_experienced == null)
            {
                return;
            }

            // Update level text
            float progress = _experienced.CurrentLevelProgress;
            int pointsForNextLevel = _experienced.NextLevelExperiencePoints;
            int currentLevel = _experienced.CurrentLevel;

            _experienceLevelText.text = $"Level {currentLevel}";

            // At MaxLevel the text reads MAX, but the bar below is still set from progress.
            if (currentLevel < _experienced.MaxLevel)
            {
                _experienceProgressText.text = $"{Mathf.FloorToInt(progress * pointsForNextLevel)}/{pointsForNextLevel}";
            }
            else
            {
                _experienceProgressText.text = "MAX";
            }

            _experiencedProgress.SetValue(progress);
        }

        /// <summary>
        /// Invoked through UI event wiring, not from code; it does nothing while no entity is
        /// selected.
        /// </summary>
        [UsedImplicitly]
        public void OnPortraitClick()
        {
            if (_entity == null)
            {
                return;
            }

            // Moves the main camera onto the selected entity's world position.
            MainCamera.Default.SetOnPosition(_entity.transform.position, false);
        }
    }
}
