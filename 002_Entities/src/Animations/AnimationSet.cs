/*
 * A ScriptableObject asset that collects per-direction animation clips and per-direction state
 * sprites. The Add methods only append entries, and GetClip looks up a clip by direction.
 */
using System.Collections.Generic;
using Assemblies.Common.Enums;
using UnityEngine;

namespace Animations
{
	[CreateAssetMenu(menuName = "Animations/AnimationSet")]
	public class AnimationSet : ScriptableObject
	{
		public string Name;
		public List<AnimationClipData> Clips = new List<AnimationClipData>();

		public List<AnimationStateData> Sprites = new List<AnimationStateData>();

		public void AddSprite(Direction direction, Sprite sprite, string state)
		{
			Sprites.Add(new AnimationStateData {Sprite = sprite, State = state, Direction = direction});
		}

		public void AddClip(Direction direction, AnimationClip config)
		{
			Clips.Add(new AnimationClipData {AnimationClip = config, Direction = direction});
		}

		public string GetName()
		{
			return Name;
		}

		public AnimationClip GetClip(Direction direction)
		{
			// Linear scan that returns the first match, so if AddClip was called twice for one
			// direction the earlier clip wins. With no match it logs a warning and returns null,
			// so callers must handle null.
			foreach (var clip in Clips)
			{
				if (clip.Direction == direction)
				{
					return clip.AnimationClip;
				}
			}
			Debug.LogWarning(string.Format("AnimationSet „{0}“ doen't contain a clip for direction: „{1}“", Name, direction));
			return null;
		}
	}
}
