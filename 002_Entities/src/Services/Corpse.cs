/*
 * Plays a dead unit's die animation on a pooled object, then fades it and hands itself back to
 * CorpsePool. Death and grunt sounds play on named animation triggers, and an optional effect
 * spawns 1.5 seconds after PlayAnimation. The Init overload that takes a live unit pauses the clip
 * until PlayAnimation. The overload that takes stored values jumps to the clip's end and starts
 * the decay timer at once. LeaveCorpse picks the fade: a kept body waits 60 seconds and then fades
 * over 5, while any other fades over 1 second once the animation finishes.
 */
using System.Collections;
using Animations;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration.Product;
using Effects;
using Entities.Components;
using Entities.Units;
using JetBrains.Annotations;
using UnityEngine;
using Utils;
using UnityEngine.Assertions;

namespace Services
{
	/// <summary>
	///   <para>Corpses can be spawned after an unit dies. If a corpse is claimed it can be resurrect in a mausoleum or by a necromancer. Corpse fade out after a defined time.</para>
	/// </summary>
	[RequireComponent(typeof (SpriteRenderer))]
	public class Corpse : MonoBehaviour
	{
		/// <summary>
		/// Seconds a kept corpse lies still before its five-second fade begins.
		/// </summary>
		private const int CorpseDecayTime = 60;
		
		[SerializeField]
		private AnimationPlayer _animationPlayer;

		[SerializeField]
		private Colored _colored;

		private AudioSource _voiceAudioSource;
		private AudioSource _impactAudioSource;
		private bool _claimed;

		#region UnityEngine.MonoBehaviour

		public void Awake()
		{
			var spriteRenderer = GetComponent<SpriteRenderer>();
			spriteRenderer.sortingLayerName = RenderingLayer.OnGround.SortingLayerName();
			spriteRenderer.sortingOrder = 50;
			
			// Two separate sources let an impact and a grunt play at the same time, each with its
			// own volume and range, fully 3D with linear falloff and no doppler.
			_voiceAudioSource = gameObject.AddComponent<AudioSource>();
			_voiceAudioSource.playOnAwake = false;
			_voiceAudioSource.rolloffMode = AudioRolloffMode.Linear;
			_voiceAudioSource.volume = SettingsManager.Default.CustomizedVoiceVolume;
			_voiceAudioSource.minDistance = 15f;
			_voiceAudioSource.maxDistance = 40f;
			_voiceAudioSource.spatialBlend = 1f;
			_voiceAudioSource.dopplerLevel = 0f;

			_impactAudioSource = gameObject.AddComponent<AudioSource>();
			_impactAudioSource.playOnAwake = false;
			_impactAudioSource.volume = SettingsManager.Default.CustomizedSfxImpactVolume;
			_impactAudioSource.rolloffMode = AudioRolloffMode.Linear;
			_impactAudioSource.minDistance = 10f;
			_impactAudioSource.maxDistance = 30f;
			_impactAudioSource.spatialBlend = 1f;
			_impactAudioSource.dopplerLevel = 0f;

			_animationPlayer = gameObject.AddComponent<AnimationPlayer>();

			gameObject.layer = LayerMaskUtils.CorpseLayer();
			var col = gameObject.AddComponent<CircleCollider2D>();
			col.radius = 0.5f;
		}

		private void Update()
		{
			// Called every frame; Init pauses the player and PlayAnimation resumes it.
			_animationPlayer.Play();
		}

		#endregion

        public void PlayAnimation()
        {
            // With no die clip there is nothing to wait for, so the finished handler runs at once
            // and a corpse that is not kept starts its one-second fade.
            if (_animationPlayer.HasClip())
            {
                _animationPlayer.Resume();
            }
            else
            {
                AnimationFinished();
            }

			// Kept corpses start the long decay timer here; the others are faded from
			// AnimationFinished.
			if(LeaveCorpse) StartCoroutine(StayForAWhileAndThenFade());
			StartCoroutine(PlayEffect());
        }

		private IEnumerator PlayEffect()
		{
			yield return new WaitForSeconds(1.5f);
			if (CorpseEffect != null)
			{
				// The effect is placed 0.2 units against the facing direction, so a facing vector
				// of (1, 0) puts it at the position minus (0.2, 0).
				Vector2 offsetVector = DirectionsVectors.Instance.GetVectorFromDirection(Direction);
				EffectPool.Default.GetEffect(CorpseEffect, transform.position - ((Vector3) offsetVector)*0.2f, false).Play();
			}
		}

		private IEnumerator StayForAWhileAndThenFade()
		{
			yield return new WaitForSeconds(CorpseDecayTime);
			StartCoroutine(FadeOut(5));
		}

        private IEnumerator FadeOut(float seconds)
        {
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
	        
	        // Alpha is t divided by the duration and drops as t counts down, so halfway through a
	        // 5-second fade alpha is 0.5.
	        for (float t = seconds; t >= 0; t -= Time.deltaTime)
	        {
		        float alpha = t/seconds;
		        spriteRenderer.color = new Color(1f, 1f, 1f, alpha);
				_colored.SetAlpha(alpha);
				yield return new WaitForFixedUpdate();
	        }

            ReturnToPool();
        }

        public void ReturnToPool()
        {
            // Stopping coroutines first keeps a pending decay or fade from running on this corpse
            // after it has been handed out again.
            StopAllCoroutines();
            CorpsePool.Default.Return(this);
        }

        /// <summary>
        /// Clears the sprite and clip so a pooled corpse shows nothing of its previous unit until
        /// the next Init.
        /// </summary>
        public void Deactivate()
        {
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if( spriteRenderer != null)
            {
                spriteRenderer.sprite = null;
            }
            
            this._animationPlayer.ResetClip();
		}

		public void Claim()
		{
			_claimed = true;
		}

		public bool IsNotClaimed { get { return !_claimed; } }
		
		public bool LeaveCorpse { get; private set; }
		public string ProductId { get; private set; }
		public Color Color { get; private set; }
		public float InitTime { get; private set; }
		public Direction Direction { get; private set; }
		public Effects.EffectConfig CorpseEffect;

		/// <summary>
		/// Copies the dying unit's facing, die clip, death and grunt sounds, army color and corpse
		/// effect, and leaves the clip paused until PlayAnimation.
		/// </summary>
		public void Init(Unit unit, bool leaveCorpse = false)
		{
			Animated animated = unit.GetComponent<Animated>();
			UnitAudible unitAudible = unit.GetComponent<UnitAudible>();
			InitTime = Time.time;
			gameObject.SetActive(true);
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			if( spriteRenderer != null)
			{
				spriteRenderer.sprite = null;
			}
			spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
			spriteRenderer.flipX = animated.GetDirection().FlipX();
			this._animationPlayer.ResetClip();
			Animations.AnimationClip dieClip = animated.GetClip("Die", true);
			if (dieClip != null)
			{
				this._animationPlayer.SetClip(dieClip, false, null, null, 1f);
			}
			_animationPlayer.Pause();
			
			_impactAudioSource.clip = unitAudible != null ? unitAudible.GetDeathClip() : null;
			_voiceAudioSource.clip = unitAudible != null ? unitAudible.GetGruntClip() : null;

			var loyal = unit.GetComponent<Loyal>();
			_colored.Reinit(loyal.GetArmyColor());

			LeaveCorpse = leaveCorpse;
			transform.position = unit.transform.position;
			// Only organic units start unclaimed; every other nature type counts as already
			// claimed.
			_claimed = unit.NatureType != UnitNatureType.Organic; 
			ProductId = unit.ID;
			Direction = animated.GetDirection();
			Color = loyal.GetArmyColor();
			CorpseEffect = unit.CorpseEffect;
		}

		/// <summary>
		/// Restores a corpse from stored values; the time argument only sets InitTime, and the
		/// decay timer starts whatever leaveCorpse is.
		/// </summary>
		public void Init(UnitProduct unitProduct, Direction direction, Color color, bool leaveCorpse, float time)
		{
			InitTime = time;
			LeaveCorpse = leaveCorpse;
			gameObject.SetActive(true);

			var spriteRenderer = GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
			{
				spriteRenderer.sprite = null;
			}
			spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
			spriteRenderer.flipX = direction.FlipX();
			
			_colored.Reinit(color);

			Animations.AnimationClip dieClip = unitProduct.Prefab.GetComponent<Animated>().GetClip("Die", true);
			if (dieClip != null)
			{
				_animationPlayer.SetClip(dieClip, false, null, null, 1f);
				_animationPlayer.FinishClip();
			}

			_claimed = unitProduct.Prefab.GetComponent<Unit>().NatureType != UnitNatureType.Organic;
			ProductId = unitProduct.ID;
			Direction = direction;
			Color = color;
			StartCoroutine(StayForAWhileAndThenFade());
		}

		[UsedImplicitly]
		public void AnimationTrigger(AnimationClipTrigger trigger)
		{
			// Volume is read again before each play so changes to the settings since Awake take
			// effect.
			if (trigger.Name == "Death" && _impactAudioSource.clip != null)
			{
				_impactAudioSource.volume = SettingsManager.Default.CustomizedSfxImpactVolume;
				_impactAudioSource.Play();
			}

			if (trigger.Name == "Grunt" && _voiceAudioSource.clip != null)
			{
				_voiceAudioSource.volume = SettingsManager.Default.CustomizedVoiceVolume;
				_voiceAudioSource.Play();
			}
		}

		[UsedImplicitly]
		public void AnimationFinished()
		{
			// Kept corpses are faded by the decay timer instead.
			if (!LeaveCorpse)
			{
				StartCoroutine(FadeOut(1));
			}
		}

		/// <summary>
		/// Add a Corpse component to the given game object, setting its initial parameters.
		/// </summary>
		public static Corpse AddTo(GameObject gameObject, Material colorShiftMaterial)
		{
			// _colored is set here because Awake adds the other components but not this one.
			var corpse = gameObject.AddComponent<Corpse>();
			corpse._colored = Colored.AddTo(gameObject, Colored.DefaultColor, colorShiftMaterial);
			return corpse;
		}
	}
}
