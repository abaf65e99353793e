/*
 * Makes an interactive object, such as a door, that toggles between open and closed. OnStart
 * applies the serialized open state to collision and animation. It then hooks the interact event
 * to the toggle, and the before-interact event to locked feedback: a temporary overhead icon and a
 * random locked clip. A locked object that opens with a key can be unlocked during Interact by
 * spending a key ability from the interacting unit's backpack. When _affectsBase is set, opening
 * disables the Base collider and any SightBlocker, and closing re-enables them. Open and Close
 * fire the serialized UnityEvents. Only OnStart and OnValidate refresh the animation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Animations;
using Assemblies.Common.Enums;
using Entities.Components;
using Entities.Components.Control;
using JetBrains.Annotations;
using Pathfinding;
using Placeables;
using Placeables.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Objects
{
	public class Openable : Interactive
	{
		[SerializeField] public List<AudioClip> LockedClips = new List<AudioClip>();
		[SerializeField] private bool _openesWithKey;
		[SerializeField] private bool _opened;
		[SerializeField] private Configuration.IconConfig _lockedIcon;
		[SerializeField, FormerlySerializedAs("AffectsBase")] private bool _affectsBase;
		[SerializeField, FormerlySerializedAs("Opened")] private UnityEvent _openedEvent;
		[SerializeField, FormerlySerializedAs("Closed")] private UnityEvent _closedEvent;

		private GameObject _lockedIconBubble;

		public bool Opened
		{
			get { return _opened; }
		}

		protected override void OnStart()
		{
		    UpdateState();
		    UpdateVisual();
		    OnInteract.AddListener(OnInteractEvent);
		    BeforeInteract.AddListener(CheckBeforeInteract);
		}

		public override void Interact(Commanded commanded)
		{
			// Unlocking happens only when the object is locked and key-openable. The first ability
			// whose config is an ItemKeyConfig is tried, and the object is unlocked only if that
			// ability's Activate returns true. base.Interact runs either way.
			if (!CanInteract && _openesWithKey) {
				Backpacker backpacker = commanded.GetComponent<Backpacker>();
				if (backpacker != null) {
					var abilityMeta = backpacker.GetAbilities().FirstOrDefault(am =>
					{
						var itemKeyConfig = am.GetAbility() as Inventory.Configs.ItemKeyConfig;
						return itemKeyConfig != null;
					});
					if (abilityMeta != null && abilityMeta.GetAbility().Activate(abilityMeta)) {
						SetCanInteract(true);
					}
				}
			}
			
			base.Interact(commanded);
		}
		
		private void CheckBeforeInteract()
		{
			//Play a different noise if this thing is locked
			if (CanInteract) {
				return;
			}
			
			//Display the locked icon above the object as well if there is one
			if (_openesWithKey && _lockedIcon != null) {
				// StopAllCoroutines also cancels the previous RemoveLockedIcon timer. The old
				// bubble is replaced, and the new one gets a fresh five-second timer.
				if (_lockedIconBubble != null) {
					StopAllCoroutines();
					Destroy(_lockedIconBubble);
					_lockedIconBubble = null;
				}
				Sprite overheadIcon = _lockedIcon.GetSprite(Race.Neutral);
				if (overheadIcon != null) {
					_lockedIconBubble = UI.UIOverlay.Default.ShowObjectIconBubble(gameObject, overheadIcon);
					StartCoroutine(RemoveLockedIcon());
				}
			}
					
			//Play any locked sounds
			if (LockedClips.Count <= 0) {
				return;
			}
			// Random.Range with ints excludes the upper bound, so the index always falls in 0 to
			// Count - 1.
			AudioSource.clip = LockedClips[Random.Range(0, LockedClips.Count)];
			AudioSource.Play();
		}

		private IEnumerator RemoveLockedIcon() {
			yield return new WaitForSeconds(5);
			if (_lockedIconBubble != null) {
				Destroy(_lockedIconBubble);
				_lockedIconBubble = null;
			}
		}
		
		private void OnInteractEvent()
		{
			//Switch states
			if (_opened) {
				Close();
			} else {
				Open();
			}
		}
		
		/// <summary>
		/// SetOpen only stores the flag. Unlike Open and Close, it does not update the collider,
		/// the SightBlocker or the events.
		/// </summary>
		public void SetOpen(bool open)
		{
			_opened = open;
		}

		[UsedImplicitly]
		public void Open()
		{
			_opened = true;
			UpdateState();
			_openedEvent.Invoke();
		}

		[UsedImplicitly]
		public void Close()
		{
			_opened = false;
			UpdateState();
			
			//Reset any active clips we might be playing
			Animated animated = GetComponent<Animated>();
			if (animated != null) {
				animated.ResetToDefaultState();
			}
			_closedEvent.Invoke();
		}

		/// <summary>
		/// Skipped for inactive objects and when _affectsBase is off. Also skipped when there is no
		/// Base or Base collider, so this is a no-op for decorative openables.
		/// </summary>
		private void UpdateState()
		{
		    if (!_affectsBase || !gameObject.activeInHierarchy) {
		        return;
		    }
		    Base gob = GetComponent<Base>();
		    if (gob == null || gob.BaseCollider == null) {
		        return;
		    }
		    if (_opened) {
		        gob.DisableCollider();
            
		        SightBlocker sightBlocker = GetComponent<SightBlocker>();
		        if (sightBlocker != null) {
		            sightBlocker.enabled = false;
		        }
		    } else {
		        gob.EnableCollider();
            
		        SightBlocker sightBlocker = GetComponent<SightBlocker>();
		        if (sightBlocker != null) {
		            sightBlocker.enabled = true;
		        }
		    }
		}
		
		/// <summary>
		/// When open, it jumps the Animation clip to its end and switches to the "Open" group, so a
		/// door that starts open shows its final frame. When closed, it returns to the idle group.
		/// </summary>
		private void UpdateVisual()
		{
			Animated animated = GetComponent<Animated>();
			if (animated != null) {
				if (_opened) {
					if (!string.IsNullOrEmpty(Animation)) {
						animated.SetClip(Animation, false);
						animated.FinishClip();
						animated.SetGroup("Open");
					}
				} else {
					animated.ResetToIdleGroup();
				}
			}
		}

		/// <summary>
		/// Runs in the editor whenever inspector values change, so toggling _opened previews both
		/// the collider state and the animation.
		/// </summary>
		private void OnValidate()
		{
			UpdateState();
			UpdateVisual();
		}
	}
}
