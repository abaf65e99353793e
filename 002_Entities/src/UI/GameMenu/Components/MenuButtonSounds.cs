/*
 * Plays menu hover and press sounds for its object, skipping both while an attached Button is not
 * interactable; objects without a Button always play them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.GameMenu.Components
{
	public class MenuButtonSounds : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
	{
		public void OnPointerEnter(PointerEventData ped)
		{
			if (!IsInteractable())
				return;
			
			GameMenuSounds.Default.PlayButtonHighlightSound();
		}

		public void OnPointerDown(PointerEventData ped)
		{
			if (!IsInteractable())
				return;
			
			GameMenuSounds.Default.PlayButtonClickSound();
		}

		private bool IsInteractable()
		{
			Button button = GetComponent<Button>();
			return button == null || button.IsInteractable();
		}
	}
}
