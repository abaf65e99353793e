/*
 * Fades the overlay to or from black over _fadeDuration seconds and ends when the fade's callback
 * fires; a skip jumps straight to the final state.
 */
using UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace EventManagement.Flows {
	public class UIFadeUnit : FlowUnit {

		/// <summary>
		/// This keeps values that were saved under the field name Fade.
		/// </summary>
		[SerializeField][FormerlySerializedAs("Fade")]
		private bool _fadeToBlack;
		[SerializeField]
		private float _fadeDuration = 2f;

		private Coroutine _coroutine;

		protected override void OnExecute() {
			Started();

			if (_fadeToBlack) {
				_coroutine = UIOverlay.Default.FadeToBlack(Ended, _fadeDuration);
			}
			else {
				// The screen snaps to full black first, so a fade from black always starts from an
				// opaque screen.
				UIOverlay.Default.FadeToBlack(null, 0);
				_coroutine = UIOverlay.Default.FadeFromBlack(Ended, _fadeDuration);
			}
		}


		public override bool IsSkippable() {
			return true;
		}
		

		protected override void OnSkip() {
			Started();

			if (_fadeToBlack) {
				UIOverlay.Default.FadeToBlack(null, 0);
			}
			else {
				UIOverlay.Default.FadeToBlack(null, 0);
				UIOverlay.Default.FadeFromBlack(null, 0);
			}

			Ended();
		}


		protected override void OnSkipInProgress() {
			if (_coroutine != null) {
				if (_fadeToBlack) {
					UIOverlay.Default.CancelFadeToBlack(_coroutine);
				}
				else {
					UIOverlay.Default.CancelFadeFromBlack(_coroutine);
				}
			}

			Ended();
		}


		public override void Cleanup() {
			_coroutine = null;
		}


		public override bool IsDone() {
			return State == FlowUnitState.Done;
		}
	}
}
