/*
 * Plays background music chosen by race and mood through one AudioSource it adds to its own
 * object. Awake indexes the configured clips by race and mood. PlayNext only queues the next clip
 * for the current mood. UpdateMusic, run every FixedUpdate, starts the queued clip at once when
 * nothing is playing; otherwise it first fades out the current track with the Transition
 * coroutine. While _shutup is set, this loop is skipped until TurnOn clears it.
 */
using System.Collections;
using System.Collections.Generic;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration;
using Services;
using UnityEngine;

public class MusicControl : MonoBehaviour
{
	[SerializeField] private GlobalAudioConfig _globalAudioConfig;
	[SerializeField] private bool _shutup;
		
	private readonly Dictionary<Race, Dictionary<GlobalAudioMusicMood, List<AudioClip>>> _clips = new Dictionary<Race, Dictionary<GlobalAudioMusicMood, List<AudioClip>>>();
	private readonly Dictionary<GlobalAudioMusicMood, string> _lastMoodSongName = new Dictionary<GlobalAudioMusicMood, string>();
	
	private GlobalAudioMusicMood _currentMood;
	private AudioSource _audioSource;
	private bool _blockUpdate;
	private AudioClip _nextSong;
	private bool _isTransitioning;
	private static MusicControl _default;

	/// <summary>
	/// Returns the instance set in Awake, or searches the scene when none has been set yet.
	/// </summary>
	public static MusicControl Default
	{
		get
		{
			if (_default == null)
			{
				_default = GameObject.FindObjectOfType<MusicControl>();
			}
			return _default;
		}
	}

	public void Awake()
	{
		_default = this;
		_audioSource = gameObject.AddComponent<AudioSource>();
		_audioSource.dopplerLevel = 0;
		_audioSource.loop = false;
		_audioSource.priority = 40;

		_clips.Clear();
		// A clip tagged with several moods is added to the list of each of those moods for its
		// race.
		foreach (var clip in _globalAudioConfig.Music)
		{
			foreach (var mood in clip.Moods)
			{
				if (!_clips.ContainsKey(clip.Race))
				{
					_clips[clip.Race] = new Dictionary<GlobalAudioMusicMood, List<AudioClip>>();
				}

				if (!_clips[clip.Race].ContainsKey(mood))
				{
					_clips[clip.Race][mood] = new List<AudioClip>();
				}

				_clips[clip.Race][mood].Add(clip.Clip);
				_clips[clip.Race][mood].Shuffle();
			}
		}
	}

    public void Start()
	{
		if (_audioSource.enabled)
		{
			UpdateVolume();
			if (!SettingsManager.Default.MusicEnabled)
			{
				TurnOff();
			}
		}
    }
	
	public void PlayNext(Race race)
	{
		if (!_clips.ContainsKey(race) || !_clips[race].ContainsKey(_currentMood) || _clips[race][_currentMood].Count == 0)
		{
			Debug.LogWarningFormat("MusicControl, there are no music clips for mood:{0}", _currentMood);
			return;
		}

		var clips = _clips[race][_currentMood];

		// try to find last clip
		var last = _lastMoodSongName.ContainsKey(_currentMood) ? _lastMoodSongName[_currentMood] : null;
		// FindIndex gives -1 for an unknown name, so after the increment the pick is index 0. With
		// no history, 0 plus one picks index 1, and stepping past the last index wraps to 0.
		var next = last == null ? 0 : clips.FindIndex(x => x.name == last);
		// was it last one ?
		next++;
		if (next < 0 || next >= clips.Count)
		{
			next = 0;
		}

		_nextSong = clips[next];
		_lastMoodSongName[_currentMood] = _nextSong.name;
	}
	
	public void PlayNext(Race race, GlobalAudioMusicMood mood)
	{
		// Asking again for the current mood does nothing, so the track already playing is not cut
		// short.
		if (_currentMood == mood)
		{
			return;
		}

		_currentMood = mood;
		PlayNext(race);
	}

	public void FixedUpdate()
	{
		UpdateMusic();
	}

	public void TurnOff()
	{
		_shutup = true;
		if (_audioSource != null && _audioSource.isPlaying)
		{
			_audioSource.Stop();
		}
	}

	public void UpdateVolume()
	{
		_audioSource.volume = SettingsManager.Default.CustomizedMusicVolume;
	}

	public void TurnOn()
	{
		if (_audioSource.isPlaying && !_shutup)
		{
			return;
		}

		_shutup = false;
	}

	private void UpdateMusic()
	{
		if (_shutup)
		{
			return;
		}

		var race = PlayerManager.Default.GetActive().Race;
		if (_audioSource.isPlaying == false && _nextSong == null && _clips.ContainsKey(race) && _clips[race].ContainsKey(_currentMood))
		{
			PlayNext(race);
		}

		// _isTransitioning keeps a second fade coroutine from starting on later fixed steps while
		// one is running.
		if (_nextSong == null || _isTransitioning)
		{
			return;
		}

		if (_audioSource.isPlaying)
		{
			StartCoroutine(Transition());
		}
		else
		{
			_audioSource.clip = _nextSong;
			_audioSource.Play();

			_nextSong = null;
		}
	}

	protected IEnumerator Transition()
	{
		_isTransitioning = true;
		
		// Lowers the volume by 0.01 per fixed step; from 1.0 that takes about 95 steps, near 1.9 s
		// at Unity's default 0.02 s step, before the volume is restored from settings.
		while (_audioSource.volume > 0.05f)
		{
			_audioSource.volume -= 0.01f;
			yield return new WaitForFixedUpdate();
		}

		_audioSource.clip = _nextSong;
		_nextSong = null;
		UpdateVolume();

		if (SettingsManager.Default.MusicEnabled)
		{
			_audioSource.Play();
		}
		_isTransitioning = false;
	}
}
