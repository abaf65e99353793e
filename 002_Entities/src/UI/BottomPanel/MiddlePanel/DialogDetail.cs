/*
 * Shows one dialog line with the speaker's portrait, name and text.
 */
using Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace UI.BottomPanel.MiddlePanel
{
	public class DialogDetail : MonoBehaviour
	{
		[SerializeField]
		private Image _portrait;

		[SerializeField]
		private Text _title;

		[SerializeField]
		private Text _text;

		private void Awake()
		{
			// Makes a private copy of the material, so the texture and color set for each line
			// affect only this portrait.
			_portrait.material = new Material(_portrait.material);
		}

		public void SetText(string text, Icon speakerPortrait, Color color, string speakerName)
		{
			_portrait.sprite = speakerPortrait != null ? speakerPortrait.Sprite : null;
			// Without a portrait the sprite is cleared, and the material keeps its previous
			// texture and color.
			if (speakerPortrait != null)
			{
				_portrait.material.SetTexture("_MainTexture", speakerPortrait.Sprite.texture);
				_portrait.material.SetColor("_Color", color);
			}
			_title.text = speakerName;
			_text.text = text;
		}
	}
}
