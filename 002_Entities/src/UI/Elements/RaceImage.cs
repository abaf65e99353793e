/*
 * Swaps an Image between two sprites by race. At start it uses the active player's race, or Order
 * when there is no player. Editor validation reapplies the serialized race so the choice is
 * previewed.
 */
using Assemblies.Common.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Elements
{
    public class RaceImage : MonoBehaviour
    {
        [SerializeField] private Image _targetImage;
        [SerializeField] private Sprite _orderSprite;
        [SerializeField] private Sprite _chaosSprite;

        [SerializeField] private Race _currentRace;
        
        void Start()
        {
            Player player = Services.PlayerManager.Default.GetActive();
            _currentRace = player != null ? player.Race : Race.Order;
            OnRaceChange();
        }

        private void OnRaceChange()
        {
            // Any race other than Chaos gets the Order sprite.
            switch (_currentRace)
            {
                case Race.Chaos:
                    _targetImage.sprite = _chaosSprite;
                    break;
                default:
                    _targetImage.sprite = _orderSprite;
                    break;
            }
        }

        private void OnValidate()
        {
            OnRaceChange();
        }
    }
}
