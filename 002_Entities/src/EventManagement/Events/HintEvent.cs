/*
 * Shows a hint once, as a flashed tip with a sound, when a collider enters or ShowHint is called.
 * VoidHint marks the hint as triggered without showing it, so later calls skip it.
 */
using JetBrains.Annotations;
using UI;
using Configuration;
using UnityEngine;
using Assemblies.Common.Enums;

namespace EventManagement.Events
{
	public class HintEvent : Event
	{
		[SerializeField]
		[Tooltip("The hint to show")]
        [TextArea(3, 7)]
		private string _hint;

		private CircleCollider2D _circleCollider;

		private BoxCollider2D _boxCollider;

		private void Awake()
		{
			// A circle or box collider fills exactly one of the two fields; any other shape leaves
			// both null, and no gizmo is drawn.
			_circleCollider = GetComponent<Collider2D>() as CircleCollider2D;
			_boxCollider = GetComponent<Collider2D>() as BoxCollider2D;
		}

		[UsedImplicitly]
		public void ShowHint()
		{
			if (Triggered)
				return;

			TriggerUnityEvent();
		}

		[UsedImplicitly]
		public void VoidHint()
		{
			Triggered = true;
		}

		protected override void TriggerNow()
		{
			UIOverlay.Default.FlashMessage("<color=yellow>Tip:</color> " + _hint);
			GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.GameplayTip, Race.Neutral);
			
			// The base call invokes Trigger after the tip has been shown.
			base.TriggerNow();
		}

		public void OnTriggerEnter2D(Collider2D other)
		{
			ShowHint();
		}

		protected void OnDrawGizmos()
		{
			// The gizmo turns gray once the hint has fired or been voided.
			Gizmos.color = Triggered ? Color.gray : Color.green;

			if (_circleCollider != null)
				Gizmos.DrawWireSphere(_circleCollider.transform.position, _circleCollider.radius);

			if (_boxCollider != null)
				Gizmos.DrawWireCube(_boxCollider.transform.position, _boxCollider.bounds.size);
		}
	}
}
