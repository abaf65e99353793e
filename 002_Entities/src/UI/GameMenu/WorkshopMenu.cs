/*
 * Workshop menu that opens the map editor scene or returns to the main menu.
 */
using JetBrains.Annotations;
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GameMenu
{
	public class WorkshopMenu : IGameMenu
	{
		[SerializeField] private GameMenu _gameMenu;
		[SerializeField] private Button _enterMapEditorButton;
		[SerializeField] private ProgressBar _progressBar;

		/// <inheritdoc />
		public override void OnActivated()
		{
			_enterMapEditorButton.interactable = true;
		}

		[UsedImplicitly]
		public void OnClickMapEditor()
		{
			// The button stays disabled while the scene loads, so a second click cannot start
			// another load; OnActivated enables it again.
			_enterMapEditorButton.interactable = false;
			SceneService.Default.LoadScene(this, "MapEditor", null, _progressBar);
		}

		[UsedImplicitly]
		public void OnClickClose()
		{
			_gameMenu.ActivateMenu(MenuEnum.Main);
		}
	}
}
