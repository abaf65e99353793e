/*
 * Pins a text label over a world object and reprojects its position each frame, as the icon bubble
 * does. AnchorTextToObject stores the target and offsets and places the label at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Elements
{
	public class UnitTextBubble : MonoBehaviour
	{
		[SerializeField] private Text _text;
		[SerializeField] private RectTransform _rectTransform;

		[SerializeField] private GameObject _anchoredObject;
		[SerializeField] private Vector3 _offset = Vector3.zero;
		[SerializeField] private Vector2 _uioffset = Vector3.zero;
		[SerializeField] private float _canvasScaleFactor = 1;
		
		private float _defaultWidth = 0;
		
		void Awake() {
			// The width captured here is restored for every non-null text.
			_defaultWidth = this.GetComponent<RectTransform>().sizeDelta.x;
		}
		
		public void AnchorTextToObject (
			string text, 
			GameObject anchorObject, 
			Vector2 uiOffset,
			float canvasScaleFactor,
			Vector2 offset = default(Vector2)
		)
		{
			_uioffset = uiOffset;
			
			_text.text = text ?? "…";
			// A null text shows an ellipsis in a fixed 60-unit-wide box. Any other text returns to
			// the Awake width, so an earlier narrowing does not stick.
			float width = text == null ? 60 : _defaultWidth;
			var rectTransform = this.GetComponent<RectTransform> ();
			rectTransform.sizeDelta = new Vector2 (width, rectTransform.sizeDelta.y);

			_anchoredObject = anchorObject;

			_canvasScaleFactor = canvasScaleFactor;
			_offset = offset;

			Update ();
		}

		private void Update ()
		{
			if (_anchoredObject == null) return;

			Vector2 temp = MainCamera.Default.Camera.WorldToScreenPoint (_anchoredObject.transform.position + _offset);
			temp -= _uioffset;//shifting the origin of coordinates from bottom left to middle
			_rectTransform.anchoredPosition = temp / _canvasScaleFactor;
		}
	}
}
