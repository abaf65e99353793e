/*
 * Audio component that AddTo attaches to a unit with its config. It plays voice and effect clips
 * through the AudioSources dictionary, keyed by source type. When that dictionary has no source of
 * the needed type, the call stays silent. It overrides Play so that repeated Voice/Select triggers
 * move on to the "Fun" clips. SelectedInRow counts successful select plays, and ResetAudioTrigger
 * sets it back to zero.
 */
using Configuration.Entities;

using JetBrains.Annotations;

using Entities.Components.Audio;

using UnityEngine;

using Utils.Audio;

namespace Entities.Units
{
	public class UnitAudible : AAudible
	{
		private int _funIndex;

		public static AAudible AddTo(Unit unit, AudioConfig config)
		{
			var unitAudible = unit.gameObject.AddComponent<UnitAudible>();
			unitAudible.Config = config;
			return unitAudible;
		}

		public void SpeakClip(AudioClip clip)
		{
			if (!AudioSources.ContainsKey(AudioSourceType.Voice))
				return;

			AudioSources[AudioSourceType.Voice].clip = clip;
			AudioSources[AudioSourceType.Voice].Play();
		}

		public void StopSpeaking()
		{
			if (AudioSources.ContainsKey(AudioSourceType.Voice))
				AudioSources[AudioSourceType.Voice].Stop();
		}

		public void PlaySfx(AudioClip clip)
		{
			var sourceType = GetClipTypeFromName(clip);
			if (!AudioSources.ContainsKey(sourceType) || clip == null)
				return;

			AudioSources[sourceType].clip = clip;
			AudioSources[sourceType].Play();
		}

		public override void ResetAudioTrigger()
		{
			SelectedInRow = 0;
			base.ResetAudioTrigger();
		}

		public AudioClip GetDeathClip()
		{
			return GetRandom(new AudioClipTrigger
			{
				Group = "Die",
				Name = "Death"
			});
		}

		public AudioClip GetGruntClip()
		{
			return GetRandom(new AudioClipTrigger
			{
				Group = "Die",
				Name = "Grunt"
			});
		}

		protected override void Play(AudioCollection collection, IAudioClipTrigger trigger)
		{
			// Only Voice/Select triggers go through the counting logic; every other trigger uses
			// the base Play.
			if (trigger.GetGroup() == "Voice" && trigger.GetName() == "Select")
			{
				// A fresh run of selections restarts the Fun clips from the first one.
				if (SelectedInRow == 0)
				{
					_funIndex = 0;
				}

				// For example, selects one to four play random Select clips and raise
				// SelectedInRow to 4. The fifth select then plays Fun clip 0.
				if (SelectedInRow > 3)
				{
					var funTrigger = collection.GetAudioTrigger("Fun");
					if (funTrigger != null)
					{
						// _funIndex advances only when the clip really played, so a failed play
						// repeats the same Fun clip next time.
						if (Play(funTrigger.SourceType, funTrigger.Clips[_funIndex].Clip))
							_funIndex++;

						// After the last Fun clip the counter drops to zero, so the next selects
						// play normal Select clips again.
						if (_funIndex >= funTrigger.Clips.Count)
							SelectedInRow = 0;
						return;
					}
					else
						SelectedInRow = 0;
				}

				var audioTrigger = collection.GetAudioTrigger(trigger.GetName());
				if (Play(audioTrigger.SourceType, GetRandom(audioTrigger)))
					SelectedInRow++;
			}
			else
				base.Play(collection, trigger);
		}
	}
}
