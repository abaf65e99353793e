/*
 * Makes a torch placeable that switches between lit and unlit. Light and Quench each play their
 * clip, set the Animated state if it is supported, record _burning, and show or hide an optional
 * child particle effect. Awake builds the audio source and the particle instance. Start, and
 * OnValidate in the editor, apply the serialized _burning value.
 */
using Effects;
using Entities.Components;
using Placeables;
using UnityEngine;

namespace Objects
{
	public class Torch : Placeable
	{
		[SerializeField] private AudioClip _offClip;
		[SerializeField] private AudioClip _onClip;
		[SerializeField] private Animated _animated;
		[SerializeField] private AudioSource _audioSource;
		[SerializeField] private GameObject _particleEffectPrefab;
		[SerializeField] private Vector3 _particleEffectOffset;
		[SerializeField] private Vector2 _particleEffectSize;
		private ParticleEffect _particleEffect;
		[SerializeField] private bool _burning = true;
		
		private void Awake()
		{
			// The audio source is created only when a clip exists. Light and Quench touch
			// _audioSource only behind a null check on their clip, so an audio-less torch never
			// uses it.
			if (_onClip != null || _offClip != null) {
				_audioSource = gameObject.AddComponent<AudioSource>();
				_audioSource.spatialBlend = 1;
				_audioSource.spread = 180;
				_audioSource.maxDistance = 18;
				_audioSource.rolloffMode = AudioRolloffMode.Linear;
				_audioSource.dopplerLevel = 0;
			}
			
			// Replaces any inspector-assigned _animated with this object's own Animated component,
			// which may be null.
			_animated = GetComponent<Animated>();
			
			//Init the particle system if we got one
			if (_particleEffectPrefab != null) {
				// The particle effect is instantiated and parented once per torch, with its local
				// transform kept. Light places and plays it again on each call.
				_particleEffect = Instantiate(_particleEffectPrefab).GetComponent<ParticleEffect>();
				_particleEffect.transform.SetParent(transform, false);
			}
		}

		protected override void Start()
		{
			if (_burning) {
				Light();
			} else {
				Quench();
			}
		}

		public void Light()
		{
			//Adjust audio
			if (_onClip != null) {
				_audioSource.clip = _onClip;
				_audioSource.Play();
			}
			
			//Adjust visual
			if (_animated != null && _animated.GetSupportedStates().Contains("Default")) {
				_animated.SetState("Default", "Idle");
			}
			_burning = true;

			//Particle system
			if (_particleEffect != null) {
				_particleEffect.Place(_particleEffectOffset, this);
				_particleEffect.Play();
			}
		}
	
		public void Quench()
		{
			//Adjust audio
			if (_offClip != null) {
				_audioSource.clip = _offClip;
				_audioSource.Play();
			}

			//Adjust visual
			if (_animated != null && _animated.GetSupportedStates().Contains("Unlit")) {
				_animated.SetState("Unlit", "Idle");
			}
			_burning = false;
		
			//Particle system
			if (_particleEffect != null) {
				_particleEffect.Hide();
			}
		}

		/// <summary>
		/// Runs when inspector values change, so editing _burning previews the lit or unlit state,
		/// including the clip.
		/// </summary>
		public void OnValidate()
		{
			if (_burning) {
				Light();
			} else {
				Quench();
			}
		}
	}
}
