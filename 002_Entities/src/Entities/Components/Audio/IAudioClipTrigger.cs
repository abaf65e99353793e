/*
 * Audio trigger that exposes a name and a group as strings.
 */
using UnityEngine;

namespace Entities.Components.Audio
{
    public interface IAudioClipTrigger
    {
        string GetName();
        string GetGroup();
    }
}
