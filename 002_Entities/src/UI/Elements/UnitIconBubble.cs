/*
 * Keeps an icon pinned over a world object. AnchorIconToObject stores the sprite, target and
 * offsets and places the icon at once. Each frame, Update projects the target plus a world offset
 * to the screen, subtracts the UI offset and divides by the canvas scale factor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Elements
{
	public class UnitIconBubble : MonoBehaviour
	{
		[SerializeField] private Image _image;
		[SerializeField] private RectTransform _rectTransform;

		[SerializeField] private GameObject _anchoredObject;
		[SerializeField] private Vector3 _offset = Vector3.zero;
		[SerializeField] private Vector2 _uioffset = Vector3.zero;
		[SerializeField] private float _canvasScaleFactor = 1;
		
		public void AnchorIconToObject (
			Sprite icon,
			GameObject anchorObject, 
			Vector2 uiOffset,
			float canvasScaleFactor,
			Vector2 offset = default(Vector2)
		)
		{
			_uioffset = uiOffset;
			
			_image.sprite = icon;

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
