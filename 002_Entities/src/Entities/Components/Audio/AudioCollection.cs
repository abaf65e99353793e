/*
 * Wraps one AudioSet, exposing its name and returning its first event whose name matches exactly,
 * or null when none does.
 */
using System.Linq;
using Utils.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Entities.Components.Audio
{
    public class AudioCollection
    {
        private readonly AudioSet _set;

        public AudioCollection(AudioSet set)
        {
            _set = set;
        }

        public string Name => _set.Name;

        public AudioEvent GetAudioTrigger(string name)
        {
            return _set.Events.FirstOrDefault(trigger => trigger.Name == name);
        }
    }
}
