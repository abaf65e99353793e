/*
 * Sprite animation assets. A clip holds a direction, a group, its frames and index-based triggers,
 * and its length is the sum of its frame durations. The length is recomputed when the asset is
 * enabled and when it copies another clip, overwriting any stored value. Triggers carry a name and
 * their clip, so a sound can be looked up by trigger name and clip group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Entities.Components.Audio;
using UnityEngine;

namespace Animations
{
    [CreateAssetMenu(menuName = "Animations/Clip")]
    public class AnimationClip : ScriptableObject
    {
        private string _name;
        public Direction Direction;
        public List<Frame> Frames = new List<Frame>();
        public string Group;
        public bool IsFlipped;
        public float Length = 0.5f;
        public List<AnimationClipTrigger> Triggers = new List<AnimationClipTrigger>();

        private void OnEnable()
        {
            // Overwrites the serialized Length, so the 0.5 default lasts only until the asset is
            // enabled; a clip with no frames gets 0.
            Length = 0f;

            foreach (var frame in Frames)
            {
                Length += frame.Duration;
            }
        }

        /// <summary>
        /// Built from the direction's text followed by the group on first read, then cached. Later
        /// changes to either field do not change a name that is already cached.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                {
                    _name = Direction + Group;
                }
                return _name;
            }
        }

        /// <summary>
        /// Copies references to the other clip's frames and triggers, not the items themselves, so
        /// copied triggers still point at the source clip.
        /// </summary>
        public void FromClipConfig(AnimationClip otherAnimationClip, bool isFlipped)
        {
            Direction = otherAnimationClip.Direction;
            Group = otherAnimationClip.Group;
            IsFlipped = isFlipped;

            Frames.Clear();
            Triggers.Clear();

            Frames.AddRange(otherAnimationClip.Frames);
            Triggers.AddRange(otherAnimationClip.Triggers);

            Length = Frames.Sum(x => x.Duration);
        }

        public Sprite GetFrameSprite(int index)
        {
            return index >= Frames.Count ? null : Frames[index].GetSprite();
        }

        /// <summary>
        /// An index past the end reuses the previous frame's duration. AnimationPlayer reads one
        /// index past the last frame to time the end of a pass.
        /// </summary>
        public float GetFrameDuration(int index)
        {
            return index >= Frames.Count ? Frames[index - 1].GetDuration() : Frames[index].GetDuration();
        }

        public Sprite GetFirstFrameSprite()
        {
            var firstFrame = Frames.FirstOrDefault();
            return firstFrame != null ? firstFrame.GetSprite() : null;
        }
    }

    [Serializable]
    public class AnimationClipTrigger : IAudioClipTrigger
    {
        public AnimationClip Clip;
        public int Index;
        public string Name;

        public AnimationClipTrigger(AnimationClip clip, string name, int index)
        {
            Clip = clip;
            Name = name;
            Index = index;
        }

        public string GetName()
        {
            return Name;
        }

        public string GetGroup()
        {
            return Clip.Group;
        }
    }
}
