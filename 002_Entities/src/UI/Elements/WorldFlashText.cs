/*
 * Shows short text at a fixed world point that rises and fades, then destroys its own object.
 * AnchorTextToPosition resets scale, colour, offset and timer and places the text at once. Each
 * Update reprojects the point and advances the fade.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Elements
{
	public class WorldFlashText : MonoBehaviour
	{
		private const float FadeDuration = 1.0f;
		private const float YDistance = 1;

		[SerializeField] private Text _text;
		[SerializeField] private RectTransform _rectTransform;
		
		[SerializeField] private Vector3 _anchoredPosition = Vector3.zero;
		[SerializeField] private Vector3 _offset = Vector3.zero;
		[SerializeField] private Vector2 _uioffset = Vector3.zero;
		[SerializeField] private float _canvasScaleFactor = 1;

		private float _fadeTime = 0;
		
		public void AnchorTextToPosition (
			string text, 
			Vector3 anchorPosition, 
			Vector2 uiOffset,
			Color color,
			float canvasScaleFactor
		)
		{
			this._rectTransform.localScale = Vector3.one;

			_uioffset = uiOffset;
			
			_text.text = text;
			_text.color = color;

			_anchoredPosition = anchorPosition;
			_offset = Vector3.zero;
			
			_fadeTime = 0;

			_canvasScaleFactor = canvasScaleFactor;

			Update ();
		}

		private void Update ()
		{
			// A position of exactly Vector3.zero counts as unanchored, so nothing moves or fades.
			if (_anchoredPosition == Vector3.zero) return;
			
			Vector2 temp = MainCamera.Default.Camera.WorldToScreenPoint (_anchoredPosition + _offset);
			temp -= _uioffset;//shifting the origin of coordinates from bottom left to middle
			_rectTransform.anchoredPosition = temp / _canvasScaleFactor;
			
			if(_fadeTime < FadeDuration)
			{
				_fadeTime += Time.deltaTime;
				// Example: 0.5 s into the 1 s fade, the text is 0.5 world units higher at alpha
				// 0.5. Once the timer reaches 1, the next frame destroys the object.
				_offset.y = YDistance * (_fadeTime / FadeDuration);
				_text.color = new Color(_text.color.r, _text.color.g, _text.color.b, 1-(_fadeTime / FadeDuration));
			}
			else
			{
				Destroy (this.gameObject);
			}
		}
	}
}
