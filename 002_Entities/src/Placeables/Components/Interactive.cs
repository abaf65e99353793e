/*
 * Makes an object interactable. Start adds an audio source, a child "Interactor" on the
 * Interactive layer with a polygon collider taken from the sprite's physics shape, and an outline
 * that starts hidden. Interact fires BeforeInteract, checks CanBeInteracted, then runs the shared
 * sequence: OnInteract, marking as interacted, an "Interacted" message, a random clip,
 * AfterInteract, and the optional animation with its trigger and end callbacks. ShowOutline shows
 * the outline for 0.2 seconds, and Update hides it again.
 */
using System.Collections.Generic;
using Animations;
using Assemblies.Common.Enums;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using Placeables;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Direction = Assemblies.Common.Enums.Direction;
using ObjectLayer = Utils.ObjectLayer;
using ObjectLayerExtensions = Utils.ObjectLayerExtensions;

namespace Placeables.Components
{
	[RequireComponent(typeof(Base))]
	public class Interactive : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("Is interaction repeatable")]
		public bool Repeatable;

		[SerializeField]
		[Tooltip("Animation clip name to play when triggered")]
		public string Animation;
		
		[SerializeField]
		[Tooltip("List of clips played randomly on interact")]
		public List<AudioClip> Clips = new List<AudioClip>();

		[SerializeField]
		[Tooltip("Event invoked on animation end")]
		public UnityEvent OnAnimationEnd;
		
		[SerializeField]
		[Tooltip("Event invoked on animation trigger")]
		public UnityEvent OnAnimationTrigger;

		[SerializeField]
		[Tooltip("Event invoked on interaction")]
		public UnityEvent OnInteract;

		[SerializeField]
		[Tooltip("Event invoked as check of interaction. Called before CanBeInteracted check (In case there are more complex conditions where object can or cannot interact) ")]
		public UnityEvent BeforeInteract;

		[SerializeField]
		[Tooltip("Event invoked after interaction")]
		public UnityEvent AfterInteract;


		[SerializeField]
		[Tooltip("Is ready to interact. (Some interactives might require pre-requsities to be ready)")]
		public bool CanInteract = true;

		[SerializeField]
		[Tooltip("Direction frow which the interactive should be approached")]
		public Direction PreferedApproachDirection;

		protected AudioSource AudioSource;

		private bool _interacted;
		
		public bool Interacted => _interacted;

		private cakeslice.Outline _outline;

		private float _showOutlineTime;

		public void SetCanInteract(bool canInteract)
		{
			CanInteract = canInteract;
		}

		public void Start()
		{
			AudioSource = gameObject.AddComponent<AudioSource>();
			AudioSource.volume = Services.SettingsManager.Default.CustomizedSfxImpactVolume;
			AudioSource.dopplerLevel = 0f;
			AudioSource.spatialBlend = 1;

			var dropTo = new GameObject
			{
				name = "Interactor",
				layer = ObjectLayerExtensions.GetGameObjectLayer(ObjectLayer.Interactive)
			};

			dropTo.transform.SetParent(transform, false);

			var sprite = GetComponent<SpriteRenderer>().sprite;
			
			var points = new List<Vector2>();
			// Only physics shape 0 is copied, and the object needs a SpriteRenderer whose sprite
			// has a physics shape.
			sprite.GetPhysicsShape(0, points);

			var polyCollider = dropTo.AddComponent<PolygonCollider2D>();
			polyCollider.points = points.ToArray();

			_outline = gameObject.AddComponent<cakeslice.Outline>();
			_outline.eraseRenderer = true;
			
			// When the object was marked interacted before Start, for example through
			// SetInteracted, the animation clip is set and FinishClip is called at once.
			if (_interacted && !string.IsNullOrEmpty(Animation))
			{
				var animated = this.GetComponent<Animated>();
				animated.SetClip(Animation, false);
				animated.FinishClip();
			}
			
			OnStart();
		}

		protected virtual void OnStart()
		{
		}

		public void SetInteracted(bool interacted)
		{
			this._interacted = interacted;
		}

		public void ShowOutline()
		{
			if (!Interacted)
			{
				_outline.eraseRenderer = false;
				// Each call restarts the 0.2-second window, so calling it every frame keeps the
				// outline visible; nothing happens once the object has been interacted with.
				_showOutlineTime = 0.2f;
			}
		}

		private void Update()
		{
			// Counts the window down only while it is running, and hides the outline when it runs
			// out.
			if (!(_showOutlineTime > 0)) return;
			
			_showOutlineTime -= Time.deltaTime;
			if (_showOutlineTime <= 0)
			{
				_showOutlineTime = 0;
				this._outline.eraseRenderer = true;
			}
		}

		/// <summary>
		/// The base version ignores the commander and runs the normal checked interaction.
		/// </summary>
		public virtual void Interact(Commanded commanded)
		{
			Interact();
		}

		public void Interact()
		{
            // BeforeInteract fires before the check, so its listeners can still change
            // CanInteract, for example through SetCanInteract, for this attempt.
            BeforeInteract.Invoke();
            
            if (!CanBeInteracted())
            {
                return;
            }
            
            InternalInteract();
		}

		[UsedImplicitly]
		public void ForceInteract()
		{
            BeforeInteract.Invoke();
            InternalInteract();
        }
		
		private void InternalInteract()
		{
            OnInteract.Invoke();
            _interacted = true;
			
			SendMessage("Interacted", SendMessageOptions.DontRequireReceiver);
			
			if (Clips.Count > 0)
			{
				// Random.Range with int bounds excludes the upper bound, so any clip index from 0
				// to Count-1 can be chosen; the volume is read from the settings again on each
				// play.
				AudioSource.clip = Clips[Random.Range(0, Clips.Count)];
				AudioSource.volume = Services.SettingsManager.Default.CustomizedSfxImpactVolume;
				AudioSource.Play();
			}
			
			AfterInteract.Invoke();

			if (!string.IsNullOrEmpty(Animation))
			{
				this.GetComponent<Animated>()
					.SetClip(Animation, false, AnimationTrigger, _onAnimateEnd);
			}
		}

		protected virtual void AnimationTrigger(AnimationClipTrigger trigger)
		{
			// Only an animation trigger named "Trigger" raises OnAnimationTrigger.
			if (trigger.Name == "Trigger")
			{
				OnAnimationTrigger.Invoke();
			}
		}

		private void _onAnimateEnd()
		{
			OnAnimationEnd.Invoke();
		}

		protected virtual bool CanBeInteracted()
		{
			// Example: once a non-repeatable object has been interacted with, this is false; for a
			// repeatable one only CanInteract matters.
			return CanInteract && (Repeatable || !_interacted) ;
		}

		public virtual bool ShouldOutline()
		{
			return true;
		}
	}
}
