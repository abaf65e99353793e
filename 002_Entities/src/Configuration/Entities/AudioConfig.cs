/*
 * Keeps audio sets together with the distinct source types their events use.
 */
using System.Collections.Generic;
using Utils.Audio;
using UnityEngine;

namespace Configuration.Entities
{
	public class AudioConfig : ScriptableObject
	{
		[SerializeField] private List<AudioSet>       _audioSets = new List<AudioSet>();
		[SerializeField] private List<AudioSourceType> _sources  = new List<AudioSourceType>();

		public List<AudioSet>       AudioSets => _audioSets;
		public List<AudioSourceType> Sources  => _sources;

		public void AddSet(AudioSet set)
		{
			_audioSets.Add(set);
			foreach (var audioEvent in set.Events)
			{
				var sourceType = AudioSourceType.Attack;
				switch (audioEvent.Source)
				{
					case "A":
						sourceType = AudioSourceType.Attack;
						break;
					case "I":
						sourceType = AudioSourceType.Impact;
						break;
					case "V":
						sourceType = AudioSourceType.Voice;
						break;
				}
				
				if (!_sources.Contains(sourceType))
				{
					_sources.Add(sourceType);
				}
			}
		}
	}
}
