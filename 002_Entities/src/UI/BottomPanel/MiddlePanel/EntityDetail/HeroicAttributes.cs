/*
 * Shows a hero's six attributes with their modifier bonus and lets the owning player spend
 * attribute points on them. SetHeroic stores the Heroic and Loyal pair and hides the rows whose
 * modified value is not above zero. It shows the plus buttons and the available point count only
 * when points remain and the active player owns the hero. Refresh reruns SetHeroic with the stored
 * pair. Clicks spend a point through Heroic.SpendPoint. Hovering posts HoverChangedNotification
 * with the hovered attribute, and posts it with null on exit or click.
 */
using System;

using Entities.Attributes;
using Entities.Components;

using JetBrains.Annotations;

using Services;

using UnityEngine;
using UnityEngine.UI;

using Utils;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    public class HeroicAttributes : MonoBehaviour
    {
        /// <summary>
        /// Posted with a HeroicAttribute as user info on hover enter, and with null on hover exit
        /// and before a point is spent.
        /// </summary>
        public const string HoverChangedNotification = "HeroicAttributes.HoverChangedNotification";

        [SerializeField]
        private Text _constitution;

        [SerializeField]
        private Button _constitutionButton;

        [SerializeField]
        private Text _dexterity;
        [SerializeField]
        private Button _dexterityButton;

        [SerializeField]
        private Text _stamina;
        [SerializeField]
        private Button _staminaButton;

        [SerializeField]
        private Text _rage;
        [SerializeField]
        private Button _rageButton;

        [SerializeField]
        private Text _cunning;
        [SerializeField]
        private Button _cunningButton;

        [SerializeField]
        private Text _intelligence;
        [SerializeField]
        private Button _intelligenceButton;

        [SerializeField]
        private Text _availablePoints;

        /// <summary>
        /// Kept so that Refresh can reapply the same hero.
        /// </summary>
        private Heroic Heroic { get; set; }

        private Loyal Loyal { get; set; }

        public void SetHeroic(Heroic heroic, Loyal loyal)
        {
            Heroic = heroic;
            Loyal = loyal;

            if (heroic == null)
            {
                // Each reset hides the row that holds the attribute text.
                ResetAttribute(_constitution);
                ResetAttribute(_dexterity);
                ResetAttribute(_stamina);
                ResetAttribute(_rage);
                ResetAttribute(_cunning);
                ResetAttribute(_intelligence);

                SetButtonsEnabled(false);

                return;
            }

            // All three must hold, e.g. a hero with 2 points owned by another player gets no
            // buttons.
            SetButtonsEnabled(heroic.AttributePoints > 0 && Loyal != null && PlayerManager.Default.GetActive().IsOwned(Loyal));

            SetAttributeValue(_constitution, heroic.Constitution);
            SetAttributeValue(_dexterity, heroic.Dexterity);
            SetAttributeValue(_stamina, heroic.Stamina);
            SetAttributeValue(_rage, heroic.Rage);

            SetAttributeValue(_cunning, heroic.Cunning);
            SetAttributeValue(_intelligence, heroic.Intelligence);
        }

        private static void SetAttributeValue(Text attributeText, SingleAttribute attributeValue)
        {
            // A row is shown only when the modified value is above zero; the text shows the
            // unmodified value with at most one decimal, e.g. 12 as "12" and 12.5 as "12.5".
            if (attributeValue.GetModifiedValue() > 0)
            {
                attributeText.text = $"{attributeValue.GetUnmodifiedValue():0.#}";

                // The bonus is worked out for the unmodified value, and differences within 0.0001
                // of zero count as no bonus.
                float modificationValue = attributeValue.GetModificationForValue(attributeValue.GetUnmodifiedValue());
                if (Math.Abs(modificationValue) > 0.0001)
                {
                    string mod = modificationValue > 0 ? " +" : " -";
                    string modColor = modificationValue > 0 ? "orange" : "red";
                    // Uses Unity rich text color tags, e.g. base 10 with bonus 1.5 reads "10 +1.5"
                    // with the bonus in orange.
                    attributeText.text += $" <color={modColor}>{mod}{modificationValue:0.#}</color>";
                }

                // Checking activeInHierarchy avoids repeated SetActive calls; it is also false
                // when an ancestor is inactive, so SetActive(true) still runs in that case.
                if (!attributeText.transform.parent.gameObject.activeInHierarchy)
                {
                    attributeText.transform.parent.gameObject.SetActive(true);
                }
            }
            else
            {
                if (attributeText.transform.parent.gameObject.activeInHierarchy)
                {
                    attributeText.transform.parent.gameObject.SetActive(false);
                }
            }
        }

        private static void ResetAttribute(Text attribute)
        {
            if (attribute.transform.parent.gameObject.activeInHierarchy)
            {
                attribute.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Re-reads the stored hero's values; EntityDetail calls this from its throttled Update.
        /// </summary>
        public void Refresh()
        {
            SetHeroic(Heroic, Loyal);
        }

        [UsedImplicitly]
        public void AddConstitutionClick()
        {
            // Clicks are ignored while input is blocked.
            if (InputManager.InputBlocked)
            {
                return;
            }

            // Clears the hover state before spending, so listeners do not keep showing the clicked
            // attribute.
            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, null);

            // Buttons are only shown while a Heroic is set, so a click arrives with Heroic
            // assigned.
            Heroic.SpendPoint(HeroicAttribute.Constitution);
        }

        [UsedImplicitly]
        public void ConstitutionHoverEnter()
        {
            // Hover handlers post even while input is blocked; only the click handlers check
            // InputBlocked.
            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, HeroicAttribute.Constitution);
        }

        [UsedImplicitly]
        public void AddDexterityClick()
        {
            if (InputManager.InputBlocked)
            {
                return;
            }

            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, null);

            Heroic.SpendPoint(HeroicAttribute.Dexterity);
        }

        [UsedImplicitly]
        public void DexterityHoverEnter()
        {
            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, HeroicAttribute.Dexterity);
        }

        [UsedImplicitly]
        public void AddStaminaClick()
        {
            if (InputManager.InputBlocked)
            {
                return;
            }

            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, null);

            Heroic.SpendPoint(HeroicAttribute.Stamina);
        }

        [UsedImplicitly]
        public void StaminaHoverEnter()
        {
            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, HeroicAttribute.Stamina);
        }

        [UsedImplicitly]
        public void AddRageClick()
        {
            if (InputManager.InputBlocked)
            {
                return;
            }

            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, null);

            Heroic.SpendPoint(HeroicAttribute.Rage);
        }

        [UsedImplicitly]
        public void RageHoverEnter()
        {
            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, HeroicAttribute.Rage);
        }

        [UsedImplicitly]
        public void AddCunningClick()
        {
            if (InputManager.InputBlocked)
            {
                return;
            }

            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, null);

            Heroic.SpendPoint(HeroicAttribute.Cunning);
        }

        [UsedImplicitly]
        public void CunningHoverEnter()
        {
            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, HeroicAttribute.Cunning);
        }

        [UsedImplicitly]
        public void AddIntelligenceClick()
        {
            if (InputManager.InputBlocked)
            {
                return;
            }

            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, null);

            Heroic.SpendPoint(HeroicAttribute.Intelligence);
        }

        [UsedImplicitly]
        public void IntelligenceHoverEnter()
        {
            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, HeroicAttribute.Intelligence);
        }

        [UsedImplicitly]
        public void AnyHoverExit()
        {
            // Shared exit handler for every attribute row; the null payload means nothing is
            // hovered.
            NotificationCenter.Default.PostNotification(HoverChangedNotification, this, null);
        }

        [UsedImplicitly]
        private void SetButtonsEnabled(bool setEnabled)
        {
            if (_constitutionButton.gameObject.activeInHierarchy != setEnabled)
            {
                _constitutionButton.gameObject.SetActive(setEnabled);
            }

            if (_dexterityButton.gameObject.activeInHierarchy != setEnabled)
            {
                _dexterityButton.gameObject.SetActive(setEnabled);
            }

            if (_staminaButton.gameObject.activeInHierarchy != setEnabled)
            {
                _staminaButton.gameObject.SetActive(setEnabled);
            }

            if (_rageButton.gameObject.activeInHierarchy != setEnabled)
            {
                _rageButton.gameObject.SetActive(setEnabled);
            }

            if (_cunningButton.gameObject.activeInHierarchy != setEnabled)
            {
                _cunningButton.gameObject.SetActive(setEnabled);
            }

            if (_intelligenceButton.gameObject.activeInHierarchy != setEnabled)
            {
                _intelligenceButton.gameObject.SetActive(setEnabled);
            }

            if (Heroic != null && setEnabled)
            {
                // The count text is only rewritten when enabling, so a hidden panel keeps its last
                // number.
                _availablePoints.text = Heroic.AttributePoints + string.Empty;
            }

            // Toggles the parent of the count text, the panel that holds it.
            if (_availablePoints.transform.parent.gameObject.activeInHierarchy != setEnabled)
            {
                _availablePoints.transform.parent.gameObject.SetActive(setEnabled);
            }
        }
    }
}
