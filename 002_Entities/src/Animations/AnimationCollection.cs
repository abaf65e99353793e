/*
 * Holds animation sets tagged with a group name in a list asset. Lookups scan the list for a
 * matching group and set name, and the first match wins. The fallback lookup retries in the
 * default group when the requested group lacks the set, and clips are then picked from a set by
 * direction.
 */
using System;
using System.Collections.Generic;
using Assemblies.Common.Enums;
using UnityEngine;

namespace Animations
{
    [Serializable]
    public class AnimationSetData
    {
        public string Group;
        public AnimationSet AnimationSet;
    }

    [CreateAssetMenu(menuName = "Animations/AnimationCollection")]
    public class AnimationCollection : ScriptableObject
    {
        public List<AnimationSetData> AnimationSets = new List<AnimationSetData>();
        public string DefaultGroup = "Default";

        public void AddAnimationSet(string group, AnimationSet animationSet)
        {
            AnimationSets.Add(new AnimationSetData{Group = group, AnimationSet = animationSet});
        }

        /// <summary>
        /// Suppose only Default holds Walk. Asking for group Winter and name Walk then returns
        /// Default's Walk, and with defaultFallback false it returns null.
        /// </summary>
        public AnimationSet GetAnimationSet(string group, string name, bool defaultFallback = true)
        {
            if (HasAnimationSet(group, name))
            {
                return GetAnimationSet(group, name);
            }
            if (defaultFallback && group != DefaultGroup && HasAnimationSet(DefaultGroup, name))
            {
                return GetAnimationSet(DefaultGroup, name);
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry that matches both group and set name, or null.
        /// </summary>
        public AnimationSet GetAnimationSet(string group, string name)
        {
            foreach (var animationSet in AnimationSets)
            {
                if (animationSet.Group == group && animationSet.AnimationSet.Name == name)
                {
                    return animationSet.AnimationSet;
                }
            }
            return null;
        }

        public bool HasAnimationSet(string group, string name)
        {
            foreach (var animationSet in AnimationSets)
            {
                if (animationSet.Group == group && animationSet.AnimationSet.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This lookup has no default-group fallback, so a set missing from the group yields null.
        /// </summary>
        public AnimationClip GetClip(string group, string name, Direction direction)
        {
            if (HasAnimationSet(group, name))
            {
                return GetAnimationSet(group, name).GetClip(direction);
            }
            return null;
        }
    }
}
