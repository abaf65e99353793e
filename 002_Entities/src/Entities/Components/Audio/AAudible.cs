/*
 * Plays sound clips for one game object in response to animation or audio triggers. Start turns
 * the configured audio sets into named AudioCollections and creates one AudioSource per configured
 * source type. A trigger is matched to collections by group and to an event by name, and a random
 * clip of that event plays on the event's source. Volumes come from the settings manager and are
 * re-applied on the volume-changed notification. The suppress notification swaps in fixed low
 * volumes until it is lifted, and observers are registered in Awake and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Animations;
using Entities.Buildings;
using JetBrains.Annotations;
using Services;
using Utils.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Entities.Components.Audio
{
    public class AAudible : MonoBehaviour
    {
        /// <summary>
        /// Notification whose UserInfo must be a boxed bool: true lowers each existing source to
        /// the fixed suppressed volumes below, false sets it back to the settings volume.
        /// </summary>
        public const string SupressSoundsNotification = "AAudible.SupressSoundsNotification";
        /// <summary>
        /// Suppressed volumes are absolute values and are not scaled by the player's volume
        /// settings.
        /// </summary>
        public const float SupressedVoiceVolume = 0.5f;
        public const float SupressedImpactVolume = 0.1f;
        public const float SupressedAttackVolume = 0.05f;

        public Configuration.Entities.AudioConfig Config;

        protected int SelectedInRow;
        public List<AudioCollection> Collections = new List<AudioCollection>();
        public Dictionary<Configuration.Entities.AudioSourceType, AudioSource> AudioSources = new Dictionary<Configuration.Entities.AudioSourceType, AudioSource>();

        public bool AreSoundsSupressed { get; private set; }

        /// <summary>
        /// Config is assigned right after AddComponent, before Unity calls Start, so Start already
        /// sees it when building collections and sources.
        /// </summary>
        public static AAudible AddTo(GameObject gameObject, Configuration.Entities.AudioConfig config)
        {
            var component = gameObject.gameObject.AddComponent<AAudible>();
            component.Config = config;
            return component;
        }

        private void Awake()
        {
            NotificationCenter.Default.AddObserver(OnSupressSoundsNotification, SupressSoundsNotification);
            NotificationCenter.Default.AddObserver(OnVolumeChangedNotification,
                "InGameSettingsMenu.VolumeChangedNotification");
        }

        private void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnSupressSoundsNotification);
            NotificationCenter.Default.RemoveObserver(OnVolumeChangedNotification);
        }

        /// <summary>
        /// If any step throws, for example a duplicate source type making Dictionary.Add fail, the
        /// error is logged and the collections and sources added so far stay as they are.
        /// </summary>
        protected virtual void Start()
        {
            try
            {
                foreach (var audioSet in Config.AudioSets)
                {
                    Collections.Add(new AudioCollection(audioSet));
                }

                foreach (var sourceType in Config.Sources)
                {
                    AudioSources.Add(sourceType, CreateSource(sourceType, gameObject));
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Could not set audio for {name}: {e.Message}");
            }
        }

        /// <summary>
        /// Adds a new fully 3D AudioSource (spatial blend 1, no Doppler, linear rolloff) to the
        /// given object. Voice is heard over 15 to 40 units, impact and attack over 10 to 20.
        /// </summary>
        public static AudioSource CreateSource(Configuration.Entities.AudioSourceType sourceType, GameObject go)
        {
            AudioSource source;

            switch (sourceType)
            {
                case Configuration.Entities.AudioSourceType.Voice:
                    source = go.AddComponent<AudioSource>();
                    source.playOnAwake = false;
                    source.rolloffMode = AudioRolloffMode.Linear;
                    source.volume = SettingsManager.Default.CustomizedVoiceVolume;
                    // Voices on buildings play at 30% of the voice setting, so a setting of 0.8
                    // gives 0.24.
                    if (go.GetComponent<Building>() != null)
                        source.volume = SettingsManager.Default.CustomizedVoiceVolume * 0.3f;
                    source.minDistance = 15f;
                    source.maxDistance = 40f;
                    source.spatialBlend = 1.0f;
                    source.dopplerLevel = 0f;
                    break;
                case Configuration.Entities.AudioSourceType.Impact:
                    source = go.AddComponent<AudioSource>();
                    source.playOnAwake = false;
                    source.volume = SettingsManager.Default.CustomizedSfxImpactVolume;
                    source.rolloffMode = AudioRolloffMode.Linear;
                    source.minDistance = 10f;
                    source.maxDistance = 20f;
                    source.spatialBlend = 1.0f;
                    source.dopplerLevel = 0f;
                    break;
                case Configuration.Entities.AudioSourceType.Attack:
                    source = go.AddComponent<AudioSource>();
                    source.playOnAwake = false;
                    source.volume = SettingsManager.Default.CustomizedSfxAttackVolume;
                    source.rolloffMode = AudioRolloffMode.Linear;
                    source.minDistance = 10f;
                    source.maxDistance = 20f;
                    source.spatialBlend = 1.0f;
                    source.dopplerLevel = 0f;
                    break;
                // Only the three listed types are supported; any other value throws.
                default:
                    throw new ArgumentOutOfRangeException("sourceType", sourceType, null);
            }

            return source;
        }

        /// <summary>
        /// While suppressed the low volumes are kept, and OnSupressSounds(false) applies the
        /// settings later. Each type is updated only if a source for it was created.
        /// </summary>
        private void OnVolumeChangedNotification(Notification notification)
        {
            if (AreSoundsSupressed)
                return;

            if (AudioSources.ContainsKey(Configuration.Entities.AudioSourceType.Attack))
                AudioSources[Configuration.Entities.AudioSourceType.Attack].volume =
                    SettingsManager.Default.CustomizedSfxAttackVolume;
            if (AudioSources.ContainsKey(Configuration.Entities.AudioSourceType.Impact))
                AudioSources[Configuration.Entities.AudioSourceType.Impact].volume =
                    SettingsManager.Default.CustomizedSfxImpactVolume;
            if (AudioSources.ContainsKey(Configuration.Entities.AudioSourceType.Voice))
            {
                if (GetComponent<Building>() != null)
                    AudioSources[Configuration.Entities.AudioSourceType.Voice].volume =
                    SettingsManager.Default.CustomizedVoiceVolume * 0.3f;
                else
                    AudioSources[Configuration.Entities.AudioSourceType.Voice].volume =
                    SettingsManager.Default.CustomizedVoiceVolume;
            }
        }
        
        [UsedImplicitly]
        public virtual void ResetAudioTrigger()
        {
            // Clears the count kept in SelectedInRow.
            SelectedInRow = 0;
        }

        [UsedImplicitly]
        public void AnimationTrigger(AnimationClipTrigger trigger)
        {
            AudioTrigger(trigger);
        }

        /// <summary>
        /// Every collection whose name equals the trigger's group gets a chance to play, so two
        /// sets sharing a name can both sound.
        /// </summary>
        [UsedImplicitly]
        public void AudioTrigger(IAudioClipTrigger trigger)
        {
            foreach (var collection in Collections)
            {
                if (trigger.GetGroup() != collection.Name) continue;

                Play(collection, trigger);
            }
            
        }

        /// <summary>
        /// Looks up the event by the trigger's name in this collection; an unknown name plays
        /// nothing.
        /// </summary>
        protected virtual void Play(AudioCollection collection, IAudioClipTrigger trigger)
        {
            var audioEvent = collection.GetAudioTrigger(trigger.GetName());
            if (audioEvent != null)
                Play(audioEvent.SourceType, GetRandom(audioEvent));
        }

        /// <summary>
        /// Returns false without playing when a voice is already sounding, so voices never cut each
        /// other off; other types replace the clip and restart. The source type must have been
        /// listed in Config.Sources, otherwise the dictionary indexer throws.
        /// </summary>
        protected bool Play(Configuration.Entities.AudioSourceType sourceType, AudioClip clip)
        {
            //don't insert 'Stop()' because if we stop a voice sound when player dies, it will make very ugly sound
            if (sourceType == Configuration.Entities.AudioSourceType.Voice && AudioSources[sourceType].isPlaying)
                return false;

            AudioSources[sourceType].clip = clip;
            AudioSources[sourceType].Play();
            return true;
        }

        /// <summary>
        /// Returns a random clip from the first collection that matches the group and holds an
        /// event with the trigger's name, or null if none does.
        /// </summary>
        protected AudioClip GetRandom(IAudioClipTrigger trigger)
        {
            foreach (var collection in Collections)
            {
                if (trigger.GetGroup() != collection.Name) continue;

                var audioEvent = collection.GetAudioTrigger(trigger.GetName());
                if (audioEvent != null)
                {
                    return GetRandom(audioEvent);
                }
            }

            return null;
        }

        protected AudioClip GetRandom(AudioEvent audioEvent)
        {
            // The integer Random.Range excludes its upper bound, so the index runs from 0 to Count
            // - 1: with three clips it is 0, 1 or 2. The event needs at least one clip.
            return audioEvent.Clips[UnityEngine.Random.Range(0, audioEvent.Clips.Count)].Clip;
        }

        private void OnSupressSoundsNotification(Notification notification)
        {
            // Casts UserInfo straight to bool, so posting this notification without a bool payload
            // throws here.
            OnSupressSounds((bool)notification.UserInfo);
        }

        /// <summary>
        /// Records the state first so volume-change notifications are ignored while suppressed.
        /// </summary>
        protected virtual void OnSupressSounds(bool supress)
        {
            AreSoundsSupressed = supress;

            if (AudioSources.ContainsKey(Configuration.Entities.AudioSourceType.Attack))
                AudioSources[Configuration.Entities.AudioSourceType.Attack].volume = supress
                    ? SupressedAttackVolume
                    : SettingsManager.Default.CustomizedSfxAttackVolume;
            if (AudioSources.ContainsKey(Configuration.Entities.AudioSourceType.Impact))
                AudioSources[Configuration.Entities.AudioSourceType.Impact].volume = supress
                    ? SupressedImpactVolume
                    : SettingsManager.Default.CustomizedSfxImpactVolume;
            if (AudioSources.ContainsKey(Configuration.Entities.AudioSourceType.Voice))
                AudioSources[Configuration.Entities.AudioSourceType.Voice].volume =
                    supress ? SupressedVoiceVolume : SettingsManager.Default.CustomizedVoiceVolume;
        }

        public void SupressSounds(bool supress)
        {
            OnSupressSounds(supress);
        }

        /// <summary>
        /// Classifies a clip by markers in its asset name. "_I_" is checked first, so a name such
        /// as "Hit_I_A_1" counts as impact; "_A_" means attack; anything else falls back to voice.
        /// </summary>
        public static Configuration.Entities.AudioSourceType GetClipTypeFromName(AudioClip clip)
        {
            if (clip.name.Contains("_I_"))
                return Configuration.Entities.AudioSourceType.Impact;
            if (clip.name.Contains("_A_"))
                return Configuration.Entities.AudioSourceType.Attack;
            
            return Configuration.Entities.AudioSourceType.Voice;
        }
    }
}
