/*
 * Plays an intro of slides with voice audio and timed subtitles, then loads the next scene. A
 * slide whose sprite differs from the one shown starts a TransitionKit transition. When the screen
 * is obscured, the sprite is swapped and the slide's audio starts, and a coroutine waits the
 * slide's Length before moving on. After the last slide, or on Escape, IntroOver loads
 * BriefingMenu when a campaign save exists and MainMenu otherwise. Subtitles run on their own
 * timer in FixedUpdate from a queue sorted by start time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Services;
using Serialization;
using UI.GameMenu.Components;
using UI.Transitions;
using UI.Transitions.transitions;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class Intro : MonoBehaviour
	{
		[SerializeField]
		private Camera _mainCamera;
		[SerializeField]
		private Canvas _canvas;
		[SerializeField]
		private Image _image;
		[SerializeField]
		private Image _logo;
		[SerializeField]
		private Text _subtitle;
		[SerializeField]
		private ProgressBar _progressBar;
		[SerializeField]
		private List<IntroSlide> _slides = new List<IntroSlide>();
		[SerializeField]
		private List<IntroSubtitle> _subtitles = new List<IntroSubtitle>();
		[SerializeField]
		private AbstractMonoTransition _transition;
	
		/// <summary>
		/// Filled in Start in ascending Start order, so FixedUpdate only has to look at the head.
		/// </summary>
		private Queue<IntroSubtitle> _subtitleQueue = new Queue<IntroSubtitle>();
		private IntroSubtitle _nextSubtitle;
		private AudioSource _introAudioSource;
		private int _currentSlideIndex;
		private float _time;
		private bool _over;

		private void Awake()
		{
			_introAudioSource = gameObject.GetComponent<AudioSource>();
			_introAudioSource.playOnAwake = false;
			_introAudioSource.rolloffMode = AudioRolloffMode.Linear;
			_introAudioSource.volume = SettingsManager.Default.CustomizedVoiceVolume;
			_introAudioSource.spatialBlend = 0.0f;
			_introAudioSource.dopplerLevel = 0.0f;
			// These are static events, so OnDestroy must remove the handlers again.
			TransitionKit.OnScreenObscured += OnScreenObscured;
			TransitionKit.OnTransitionComplete += OnTransitionComplete;
			// The logo starts black; FadeImage later sets it white with rising alpha.
			_logo.color = Color.black;
		}

		private void OnDestroy()
		{
			TransitionKit.OnScreenObscured -= OnScreenObscured;
			TransitionKit.OnTransitionComplete -= OnTransitionComplete;
		}

		private void Start()
		{
			// A time scale of 1 makes the WaitForSeconds slide delays and the fade run at normal
			// speed.
			Time.timeScale = 1;
			_introAudioSource.volume = SettingsManager.Default.CustomizedVoiceVolume;
			var subtitles = _subtitles.OrderBy(subtitle => subtitle.Start).ToList();
			foreach (var subtitle in subtitles)
			{
				_subtitleQueue.Enqueue(subtitle);
			}
			ShowSlide();
			// After 2 seconds the logo fades in over 3 seconds. StopAllCoroutines in PlayAudio
			// also ends this delay or fade if it is still running.
			StartCoroutine(ExecuteDelayed(2.0f, () => {
				StartCoroutine(FadeImage(_logo, 3.0f));
			}));
		}

		private void Update()
		{
			// Escape skips the intro.
			if (!_over && Input.GetKeyUp(KeyCode.Escape))
			{
				SkipIntro();
			}
		}

		private void FixedUpdate()
		{
			// Counts fixed steps, so subtitle start times are seconds of game time since the first
			// FixedUpdate.
			_time += Time.fixedDeltaTime;

			if (_nextSubtitle == null && _subtitleQueue.Count > 0)
			{
				_nextSubtitle = _subtitleQueue.Dequeue();
			}

			if (_nextSubtitle == null)
			{
				return;
			}

			// If I have passed the start time of the subtitle display it and get a new one
			if (_nextSubtitle.Start < _time)
			{
				_subtitle.text = _nextSubtitle.Text;
				// When the queue is empty the last subtitle stays current, and its text is
				// reassigned on every step.
				if (_subtitleQueue.Count > 0)
				{
					_nextSubtitle = _subtitleQueue.Dequeue();
				}
			}
		}

		private void ShowSlide()
		{
			// An empty slide list, or an index past the last slide, ends the intro.
			if (_slides.Count == 0 || _currentSlideIndex >= _slides.Count)
			{
				IntroOver();
				return;
			}
			var slide = _slides[_currentSlideIndex];
			// With the same sprite no transition is needed and the audio plays at once. Otherwise
			// OnScreenObscured swaps the sprite and plays the audio when the transition hides the
			// screen.
			if (_image.sprite != slide.Sprite)
			{
				TransitionKit.Default.TransitionWithDelegate(_transition);
			}
			else
			{
				PlayAudio();
			}
		}

		private void PlayAudio()
		{
			if (_over) return;
			// Ends the previous NextSlide wait so only one advance timer runs.
			StopAllCoroutines();
			_introAudioSource.clip = _slides[_currentSlideIndex].AudioClip;
			_introAudioSource.Play();
			// The slide's Length, not the clip's length, sets when the next slide shows. For
			// example, a Length of 5 advances five seconds after Play.
			StartCoroutine(NextSlide(_slides[_currentSlideIndex].Length));
		}

		private IEnumerator NextSlide(float delay)
		{
			yield return new WaitForSeconds(delay);
			_currentSlideIndex++;
			ShowSlide();
		}

		private void IntroOver()
		{
			// Once over, neither Escape nor a slide stops the scene load that starts here.
			_over = true;
			var save = CampaignSave.LoadCurrent();
			if (save != null)
			{
				// The current campaign save is passed as the menu context for the briefing.
				SceneService.Default.LoadScene(this, "BriefingMenu", MenuContext.Create(save), _progressBar);
			}
			else
			{
				SceneService.Default.LoadScene(this, "MainMenu", null, _progressBar);
			}
		}
		
		private void OnTransitionComplete()
		{
			// Re-enables the camera and canvas that OnScreenObscured turned off.
			_mainCamera.enabled = true;
			_canvas.enabled = true;
		}

		private void OnScreenObscured()
		{
			_logo.enabled = false;
			_mainCamera.enabled = false;
			_canvas.enabled = false;
			// Uses the slide index as it stands when the screen is obscured, which is the slide
			// ShowSlide was called for.
			_image.sprite = _slides[_currentSlideIndex].Sprite;
			PlayAudio();
		}

		private void SkipIntro()
		{
			// Ends the pending slide advance and the logo fade before loading the next scene.
			StopAllCoroutines();
			_introAudioSource.Stop();
			IntroOver();
		}

		private IEnumerator ExecuteDelayed(float delay, Action action)
		{
			yield return new WaitForSeconds(delay);
			if (action != null)
			{
				action();
			}
		}

		private IEnumerator FadeImage(Graphic image, float duration)
		{
			// i advances by frame time, so alpha rises from 0 to about 1 over the duration. For
			// example, a duration of 3 at 60 fps takes about 180 frames.
			for (float i = 0.0f; i <= duration; i += Time.deltaTime)
			{
				yield return new WaitForEndOfFrame();
				image.color = new Color(1.0f, 1.0f, 1.0f, i/ duration);
			}
		}
	}

	[Serializable]
	public class IntroSubtitle
	{
		/// <summary>
		/// Seconds on the FixedUpdate timer after which Text is shown.
		/// </summary>
		public float Start;
		public float Duration;
		public string Text;
	}
}
