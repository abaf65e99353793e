/*
 * Drives the skirmish setup screen. It fills the map table either from the built-in map asset
 * (active entries only) or from an asynchronous custom-map query. It copies the selected map's
 * title, preview and slot count into the header and the player table, and on start it checks the
 * player setup before loading the SkirmishLoader scene. _loadedMapItems is the list that the map
 * table's SelectedIndex points into, so it must be refilled before the table is reloaded and
 * before OnSelectedMapChanged reads it. Custom maps are first subscribed to by identifier and are
 * loaded only once the service returns data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration;
using JetBrains.Annotations;
using Serialization;
using Services;
using UI.GameMenu.Components;
using UI.GameMenu.Tables;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Slider = UnityEngine.UI.Slider;
using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;

namespace UI.GameMenu
{
	public class SkirmishMenu : IGameMenu
	{
		[SerializeField] private SkirmishMapsConfig _skirmishMapsConfig;
		[SerializeField] private GameMenu _gameMenu;
		[SerializeField] private Button _backButton;
		[SerializeField] private GameObject _topButtons;
		[SerializeField] private Text _mapName;
		[SerializeField] private Image _mapImage;
		[SerializeField] private SkirmishPlayersTable _skirmishPlayersTable;
		[SerializeField] private SkirmishMapsTable _skirmishMapsTableTable;
		[SerializeField] private Button _playButton;
		[SerializeField] private Text _message;
		[SerializeField] private Text _moreMapsSoonText;
		[SerializeField] private ProgressBar _progressBar;
		[SerializeField] private GameObject _waitingOverlay;

		private readonly List<MapItem> _loadedMapItems = new List<MapItem>();

		/// <inheritdoc />
		public override void OnActivated()
		{
			// Activation switches back to the built-in list and re-enables both buttons, which
			// OnClickStart disables while a load is pending.
			_message.text = null;
			_waitingOverlay.SetActive(false);
			OnClickBuildIn();
			_topButtons.SetActive(true);
			_playButton.interactable = true;
			_backButton.interactable = true;
		}

		[UsedImplicitly]
		public void OnClickBack()
		{
			_gameMenu.ActivateMenu(MenuEnum.Main);
		}

		[UsedImplicitly]
		public void OnClickBuildIn()
		{
			_moreMapsSoonText.gameObject.SetActive(true);

			// Only entries with IsActive set become items, and their descriptions are left empty.
			_loadedMapItems.Clear();
			_loadedMapItems.AddRange(_skirmishMapsConfig.Maps.Where(m => m.IsActive).Select(sc => new MapItem()
			{
				SceneName = sc.Name,
				Title = sc.Title,
				Description = string.Empty,
				NumberOfPlayers = sc.Players,
				PreviewSprite = sc.Preview
			}));
			// The table keeps its old selected index across reloads, so OnSelectedMapChanged finds
			// no map when the new list is shorter than that index.
			_skirmishMapsTableTable.ReloadWithConfig(_loadedMapItems);
			OnSelectedMapChanged();
		}

		[UsedImplicitly]
		public void OnClickWorkshop()
		{
			_moreMapsSoonText.gameObject.SetActive(false);
			_waitingOverlay.SetActive(true);

			// The table stays empty while the query runs; on failure the previous _loadedMapItems
			// is kept and is shown again below.
			_skirmishMapsTableTable.ReloadWithConfig(new List<MapItem>());
			CustomMapQueryService.Default.QueryItems(this, 1, (success, errorMessage, results) =>
			{
				if (!success)
				{
					_waitingOverlay.SetActive(false);
				}
				else
				{
					_waitingOverlay.SetActive(false);

					_loadedMapItems.Clear();
					_loadedMapItems.AddRange(results);
				}
				_skirmishMapsTableTable.ReloadWithConfig(_loadedMapItems);
				OnSelectedMapChanged();
			});
		}

		[UsedImplicitly]
		public void OnClickStart()
		{
			MapItem selectedMapConfig = GetSelectedMapConfig();
			if (selectedMapConfig == null)
			{
				return;
			}

			var playerList = _skirmishPlayersTable.GetPlayerList();
			// Only slots whose Intelligence is not -1 (the None choice) count. Example: a human on
			// team 0, an A.I. on team 0 and a None slot on team 1 give one distinct team, so the
			// start is refused.
			int numberOfTeams = playerList.Where(p => p.Intelligence != -1).Select(p => p.Team).Distinct().Count();
			if (numberOfTeams < 2)
			{
				// Stopping earlier coroutines keeps a previous message's five-second timer from
				// clearing this new text early.
				StopAllCoroutines();
				StartCoroutine(FlashMessage("Skirmish requires at least two players in different teams"));
				return;
			}

			_playButton.interactable = false;
			_backButton.interactable = false;

			// A positive published number or a non-empty custom identifier marks a map that must
			// be fetched from the custom map service; a numeric id becomes a string by appending
			// an empty string.
			if (selectedMapConfig.PublishedIdentifier > 0 || !string.IsNullOrEmpty(selectedMapConfig.CustomIdentifier))
			{
				_waitingOverlay.SetActive(true);

				var publishedIdentifier = selectedMapConfig.PublishedIdentifier > 0
					? selectedMapConfig.PublishedIdentifier + string.Empty
					: selectedMapConfig.CustomIdentifier;
				CustomMapQueryService.Default.SubscribeToItem(this, publishedIdentifier, data =>
				{
					if (data != null)
					{
						SceneService.Default.LoadScene(this, "SkirmishLoader", MenuContext.Create(data, playerList, true), _progressBar);
					}
					else
					{
						// Without data the buttons are re-enabled so the player can try again; the
						// overlay is hidden in both cases.
						_playButton.interactable = true;
						_backButton.interactable = true;
					}
					_waitingOverlay.SetActive(false);
				});
			}
			else
			{
				// Built-in maps load directly by scene name.
				SceneService.Default.LoadScene(this, "SkirmishLoader",
					MenuContext.Create(selectedMapConfig.SceneName, playerList), _progressBar);
			}
		}

		[UsedImplicitly]
		public void OnSelectedMapChanged()
		{
			MapItem selectedMap = GetSelectedMapConfig();
			if (selectedMap == null)
			{
				return;
			}

			_mapName.text = selectedMap.Title;
			// The preview arrives through a coroutine, so the image changes once the sprite is
			// ready.
			StartCoroutine(selectedMap.GetSprite(sprite => { _mapImage.sprite = sprite; }));
			_skirmishPlayersTable.ReloadWithNumberOfPlayers(selectedMap.NumberOfPlayers,
				selectedMap.LockedActivePlayerSlotIndex);
		}

		/// <summary>
		/// Returns null when the table's index is at or past the end of the current list, for
		/// example after an empty Workshop result.
		/// </summary>
		private MapItem GetSelectedMapConfig()
		{
			return _skirmishMapsTableTable.SelectedIndex < _loadedMapItems.Count
				? _loadedMapItems[_skirmishMapsTableTable.SelectedIndex]
				: null;
		}

		private IEnumerator FlashMessage(string message)
		{
			_message.text = message;
			yield return new WaitForSeconds(5f);
			_message.text = null;
		}
	}
}
