/*
 * Serializable records that pair a Direction with either an AnimationClip or a named state and its
 * Sprite.
 */
using Assemblies.Common.Enums;
using UnityEngine;

namespace Animations
{
	[System.Serializable]
	public class AnimationClipData
	{
		public Assemblies.Common.Enums.Direction Direction;
		public AnimationClip AnimationClip;
	}

	[System.Serializable]
	public class AnimationStateData
	{
		public Assemblies.Common.Enums.Direction Direction;
		public string State;
		public Sprite Sprite;
	}
}
