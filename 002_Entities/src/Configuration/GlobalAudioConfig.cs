/*
 * Stores the game's global sound effects and music tracks. Each record rebuilds a Name label from
 * its other fields before Unity serialises it. OnValidate keeps both lists ordered by race and
 * then by that label. GetClip picks a random clip from the first sound effect record that matches
 * an id and race.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using JetBrains.Annotations;
using UnityEngine;

namespace Configuration
{
    [Serializable]
    public class GlobalAudioSfxRecord : ISerializationCallbackReceiver
    {
        [HideInInspector]
        public string Name;

        [UsedImplicitly]
        [SerializeField]
        public GlobalAudioSfxId SfxId;

        [UsedImplicitly]
        [SerializeField]
        public Race Race;

        [UsedImplicitly]
        [SerializeField]
        public List<AudioClip> Clip;

        public void OnBeforeSerialize()
        {
            // The hidden Name is rebuilt from SfxId and Race on every serialisation, so edits made
            // to it directly don't last.
            Name = "" + SfxId + " - " + Race;
        }

        public void OnAfterDeserialize()
        {
            // Do nothing
        }
    }

    [Serializable]
    public class GlobalAudioMusicRecord : ISerializationCallbackReceiver
    {
        [HideInInspector]
        public string Name;

        [UsedImplicitly]
        [SerializeField]
        public GlobalAudioMusicMood[] Moods = Array.Empty<GlobalAudioMusicMood>();

        [UsedImplicitly]
        [SerializeField]
        public AudioClip Clip;

        [UsedImplicitly]
        [SerializeField]
        public Race Race;

        public void OnBeforeSerialize()
        {
            // A record without a clip gets a null Name. Otherwise the label is the clip name, the
            // race and the moods in brackets, joined by commas.
            Name = Clip == null ? null : "" + Clip.name + " - " + Race + " [" + string.Join(", ", Moods.Select(x => x.ToString()).ToArray()) + "]";
        }

        public void OnAfterDeserialize()
        {
            // Do nothing
        }
    }

    [CreateAssetMenu(menuName = "Settings/GlobalAudio")]
    public class GlobalAudioConfig : ScriptableObject
    {
        [SerializeField]
        private List<GlobalAudioSfxRecord> _sfx = new List<GlobalAudioSfxRecord>();

        [SerializeField]
        private List<GlobalAudioMusicRecord> _music = new List<GlobalAudioMusicRecord>();

        public IEnumerable<GlobalAudioMusicRecord> Music => _music;

        [CanBeNull]
        public AudioClip GetClip(GlobalAudioSfxId sfxId, Race race)
        {
            // Only the first match counts. Null comes back both when nothing matches and when the
            // clip list is empty.
            GlobalAudioSfxRecord record = _sfx.FirstOrDefault(x => x.SfxId == sfxId && x.Race == race);

            // Random.Range with int bounds leaves out the upper bound, so the index runs from 0 to
            // Count - 1.
            return record == null || record.Clip.Count == 0 ? null : record.Clip[UnityEngine.Random.Range(0, record.Clip.Count)];
        }

        private void OnValidate()
        {
            // Sorting by the derived Name keeps the entries of each race grouped and ordered by
            // label.
            _sfx = _sfx.OrderBy(sfxr => sfxr.Race).ThenBy(sfxr => sfxr.Name).ToList();
            _music = _music.OrderBy(ar => ar.Race).ThenBy(ar => ar.Name).ToList();
        }
    }
}
