/*
 * Shows the stored settings on toggles and sliders and copies every control back into
 * SettingsManager on each change. Settings are saved to storage only when the panel is closed.
 * Music changes also take effect at once through GameMenuSounds.
 */
using JetBrains.Annotations;
using Services;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GameMenu
{
    public class SettingsMenu : IGameMenu
    {
        [SerializeField] private GameMenu _gameMenu;

        [SerializeField] private Toggle _enableHealthBarsToggle;
        [SerializeField] private Toggle _enableMusicToggle;
        [SerializeField] private Slider _musicVolumeSlider;
        [SerializeField] private Slider _sfxVolumeSlider;
        [SerializeField] private Slider _voiceVolumeSlider;

        /// <summary>
        /// False until the first OnActivated, so OnChange cannot copy the controls' scene defaults
        /// into the settings before the controls show stored values.
        /// </summary>
        private bool _changesEnabled;

        public override void OnActivated()
        {
            _enableHealthBarsToggle.isOn = SettingsManager.Default.ShowHealthbars;
            _enableMusicToggle.isOn = SettingsManager.Default.MusicEnabled;

            _musicVolumeSlider.value = SettingsManager.Default.MusicVolume;
            _sfxVolumeSlider.value = SettingsManager.Default.SfxVolume;
            _voiceVolumeSlider.value = SettingsManager.Default.VoiceVolume;

            // Set only after every control holds its stored value.
            _changesEnabled = true;
        }

        [UsedImplicitly]
        public void OnChange()
        {
            if (!_changesEnabled)
            {
                return;
            }

            SettingsManager.Default.ShowHealthbars = _enableHealthBarsToggle.isOn;
            SettingsManager.Default.MusicEnabled = _enableMusicToggle.isOn;
            // The music toggle takes effect immediately, before anything is saved.
            GameMenuSounds.Default.SetMusicPlaybackToPlay(SettingsManager.Default.MusicEnabled);
            
            SettingsManager.Default.MusicVolume = _musicVolumeSlider.value;
            // Reads CustomizedMusicVolume after MusicVolume is assigned; this is the same property
            // GameMenuSounds applies in Start.
            GameMenuSounds.Default.SetMusicVolumeTo(SettingsManager.Default.CustomizedMusicVolume);
            
            SettingsManager.Default.SfxVolume = _sfxVolumeSlider.value;
            SettingsManager.Default.VoiceVolume = _voiceVolumeSlider.value;
        }

        [UsedImplicitly]
        public void OnClickClose()
        {
            // The only place settings are saved to storage; until then, changes exist only in
            // SettingsManager's memory.
            SettingsManager.Default.Save();
            _gameMenu.ActivateMenu(MenuEnum.Main);
        }
    }
}
