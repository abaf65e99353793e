/*
 * Serializable trigger holding a group and a name, used to pick an audio set and an event within
 * it.
 */
using System;

namespace Entities.Components.Audio
{
    [Serializable]
    public class AudioClipTrigger : IAudioClipTrigger
    {
        public string Group;
        public string Name;

        public string GetName()
        {
            return Name;
        }

        public string GetGroup()
        {
            return Group;
        }
    }
}
