/*
 * Scene-wide pools of 3D audio sources behind a lazily found singleton: Awake fills each slot with
 * a new AudioSource, and each play call uses the first idle source in its pool.
 */
using Assemblies.Common.Enums;
using Configuration;
using Services;
using UnityEngine;

public class GlobalAudio : MonoBehaviour {

    private static GlobalAudio _default;
    [SerializeField] private GlobalAudioConfig _globalAudioConfig;

    public static GlobalAudio Default {
        get {
            // Found once by scene search and then cached; null when no GlobalAudio exists.
            if (_default == null) _default = FindObjectOfType<GlobalAudio>();

            return _default;
        }
    }

    public AudioSource[] BackpackSources = new AudioSource[2];
    public AudioSource[] GenericSources = new AudioSource[4];

    private void Awake() {
        for (int i = 0; i < GenericSources.Length; i++) {
            // Sources added here replace any inspector assignments; doppler is off, and a
            // spatialBlend of 1 makes them fully 3D.
            GenericSources[i] = gameObject.AddComponent<AudioSource>();
            GenericSources[i].dopplerLevel = 0;
            GenericSources[i].spatialBlend = 1;
        }
        for (int i = 0; i < BackpackSources.Length; i++) {
            BackpackSources[i] = gameObject.AddComponent<AudioSource>();
            BackpackSources[i].dopplerLevel = 0;
            BackpackSources[i].spatialBlend = 1;
        }
    }

    public void PlayGlobalAudioClip(GlobalAudioSfxId sfxId, Race race)
    {
        // With no config, or no clip for the id and race, nothing plays.
        if (_globalAudioConfig == null)
        {
            return;
        }

        var clip = _globalAudioConfig.GetClip(sfxId, race);
        
        if (clip != null)
        {
            PlayGenericAudio(clip);    
        }
    }

    public void PlayGenericAudio(AudioClip audioClip) {
        foreach (var audioSource in GenericSources) {
            // When every source is busy the clip is dropped rather than cutting one off.
            if (audioSource.isPlaying) continue;

            audioSource.clip = audioClip;
            // Generic clips use the voice volume, and backpack clips use the attack sfx volume.
            audioSource.volume = SettingsManager.Default.CustomizedVoiceVolume;

            audioSource.Play();

            break;
        }
    }

    public void PlayBackpackAudio(AudioClip audioClip) {
        foreach (var audioSource in BackpackSources) {
            if (audioSource.isPlaying) continue;

            audioSource.clip = audioClip;
            audioSource.volume = SettingsManager.Default.CustomizedSfxAttackVolume;

            audioSource.Play();

            break;
        }
    }

    /// <summary>
    /// Only the generic pool is stopped; backpack sounds keep playing.
    /// </summary>
    public void StopGenericAudio() {
        foreach (var audioSource in GenericSources) {
            if (audioSource.isPlaying) audioSource.Stop();
        }
    }

}
