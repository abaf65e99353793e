/*
 * Draws a bar by building three stretched child rects at Awake: a base, a background and a
 * foreground, each a RawImage tinted from one 1x1 white texture. SetValue clamps the fraction and
 * resizes only the foreground against the base's current size, horizontally or vertically. The
 * children are added in that order, so the foreground draws on top.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Elements
{
	public class TinyBar : MonoBehaviour
	{
		[SerializeField] private Color _baseColor = Color.gray;
		[SerializeField] private Color _valueColor = Color.green;
		[SerializeField] private Color _backgroundColor = Color.red;
		[SerializeField] private TinyBarLayout _layout;

		private GameObject _foreground = null;
		private GameObject _background = null;
		private GameObject _base = null;

		private float _value = 0.0f;
		
		void Awake() {
			Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			texture.SetPixel(0, 0, Color.white);
			texture.Apply();
			
			var sizeDelta = this.GetComponent<RectTransform> ().rect.size;

			// Anchors span the parent and the pivot is zero, so the foreground grows from the
			// bottom-left corner.
			_base = CreateUiRect("TinyBarBase", sizeDelta, Vector2.zero, Vector2.zero, Vector2.one, Vector2.zero);
			_base.transform.SetParent (this.transform, false);
			
			var img = _base.AddComponent<RawImage> ();
			img.texture = texture;
			img.color = _baseColor;
			SetSize (_base.GetComponent<RectTransform> (), sizeDelta);

			_background = CreateUiRect("TinyBarBg", sizeDelta, Vector2.zero, Vector2.zero, Vector2.one, Vector2.zero);
			_background.transform.SetParent (this.transform, false);
			
			var imgBg = _background.AddComponent<RawImage> ();
			imgBg.texture = texture;
			imgBg.color = _backgroundColor;
			SetSize (_background.GetComponent<RectTransform> (), sizeDelta);

			_foreground = CreateUiRect("TinyBarFg", sizeDelta, Vector2.zero, Vector2.zero, Vector2.one, Vector2.zero);
			_foreground.transform.SetParent (this.transform, false);
			
			var imgFg = _foreground.AddComponent<RawImage> ();
			imgFg.texture = texture;
			imgFg.color = _valueColor; 
			
			SetValue (0);
		}

		public void SetValue(float value) {
			// Example: 1.4 clamps to 1; with a 100x10 base and horizontal layout, 0.25 gives a
			// 25x10 foreground.
			_value = Mathf.Clamp (value, 0, 1);
			// Relies on Awake having created _base.
			var currSize = _base.GetComponent<RectTransform>().rect.size;
			var size = _layout == TinyBarLayout.Horizontal
				? new Vector2(_value * currSize.x, currSize.y)
				: new Vector2(currSize.x, _value * currSize.y);
			SetSize (_foreground.GetComponent<RectTransform> (), size);
		}

		public void Reset() {
			SetValue(0);
		}

		/// <summary>
		/// Moves offsets rather than sizeDelta, so it works on stretched rects. The change is split
		/// by pivot: with pivot 0, all of a +20 width change goes to offsetMax and the left edge
		/// stays put.
		/// </summary>
		private static void SetSize(RectTransform trans, Vector2 newSize) {
			Vector2 currSize = trans.rect.size;
			Vector2 sizeDiff = newSize - currSize;
			trans.offsetMin = trans.offsetMin - new Vector2(sizeDiff.x * trans.pivot.x, sizeDiff.y * trans.pivot.y);
			trans.offsetMax = trans.offsetMax + new Vector2(sizeDiff.x * (1f - trans.pivot.x), sizeDiff.y * (1f - trans.pivot.y));
		}
		
		private static GameObject CreateUiRect(string name, Vector2 sizeDelta, Vector2 anchoredPosition, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
		{
			var go = new GameObject(name, typeof(RectTransform));
			var rt = go.GetComponent<RectTransform>();
			rt.sizeDelta = sizeDelta;
			rt.anchoredPosition = anchoredPosition;
			rt.anchorMin = anchorMin;
			rt.anchorMax = anchorMax;
			rt.pivot = pivot;
			return go;
		}
	}
}
