/*
 * Plays menu music and button sounds through two AudioSources and exposes the instance through a
 * static Default. Awake registers the newest instance. The Default getter falls back to a scene
 * search when nothing is registered or the registered object was destroyed, because Unity's null
 * check is true for destroyed objects. Start applies the stored music volume and starts the music
 * if it is enabled; SettingsMenu adjusts both later.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI.GameMenu
{
    public class GameMenuSounds : MonoBehaviour
    {
        [SerializeField] private AudioSource _musicAudioSource;
        [SerializeField] private AudioSource _effectsAudioSource;
        [SerializeField] private AudioClip _buttonHighlightClip;
        [SerializeField] private AudioClip _buttonClickClip;

        private static GameMenuSounds _default;

        public static GameMenuSounds Default
        {
            get
            {
                if (_default == null)
                {
                    // FindObjectOfType skips inactive objects, so this can still return null.
                    _default = FindObjectOfType<GameMenuSounds>();
                }

                return _default;
            }
        }

        private void Awake()
        {
            _default = this;
        }

        private void Start()
        {
            if (_musicAudioSource != null)
            {
                // Uses CustomizedMusicVolume, the same property SettingsMenu passes to
                // SetMusicVolumeTo.
                _musicAudioSource.volume = Services.SettingsManager.Default.CustomizedMusicVolume;

                if (Services.SettingsManager.Default.MusicEnabled)
                {
                    _musicAudioSource.Play();
                }
            }
        }

        public void SetMusicPlaybackToPlay(bool play)
        {
            if (_musicAudioSource == null)
            {
                return;
            }

            // These checks make the call repeatable: music already playing is not restarted, and
            // stopped music is not stopped again.
            if (play && !_musicAudioSource.isPlaying)
            {
                _musicAudioSource.Play();
            }

            if (!play && _musicAudioSource.isPlaying)
            {
                _musicAudioSource.Stop();
            }
        }

        public void SetMusicVolumeTo(float volume)
        {
            if (_musicAudioSource == null)
            {
                return;
            }

            _musicAudioSource.volume = volume;
        }

        public void PlayButtonClickSound()
        {
            if (_effectsAudioSource == null || _buttonClickClip == null)
            {
                return;
            }

            // Both button sounds share one source, so a new sound replaces one that is still
            // playing.
            _effectsAudioSource.clip = _buttonClickClip;
            _effectsAudioSource.Play();
        }

        public void PlayButtonHighlightSound()
        {
            if (_effectsAudioSource == null || _buttonHighlightClip == null)
            {
                return;
            }
            
            _effectsAudioSource.clip = _buttonHighlightClip;
            _effectsAudioSource.Play();
        }
    }
}
