/*
 * Lists saved games and loads the selected one, choosing the target scene by save type and by
 * which scenes are in the build. The selection arrives through the table's RowSelectAction, which
 * is wired in OnEnable. Every ReloadData clears the selection and disables the buttons. Skirmish
 * saves tied to a published map fetch that map first and then open SkirmishLoader. Other skirmish
 * saves open SkirmishLoader or the save's own scene, and campaign saves open BriefingMenu or the
 * level scene. Before any load starts, both buttons are disabled so a second click cannot start
 * another one.
 */
using System;
using System.IO;
using Assemblies.Common;
using Configuration;
using JetBrains.Annotations;
using Serialization;
using Services;
using UI.GameMenu.Components;
using UI.InGame.Tables;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI.GameMenu
{
    public class LoadCampaignGameMenu : IGameMenu
    {
        [SerializeField] private CampaignsConfig _campaignsConfig;

        [SerializeField] private GameMenu _gameMenu;

        [SerializeField] private SavedGamesTable _savesTable;
        [SerializeField] private Button _loadButton;
        [SerializeField] private Button _deleteButton;

        [SerializeField] private ProgressBar _progressBar;

        [SerializeField] private GameObject _waitingOverlay;

        /// <summary>
        /// This is null when no row is selected; Load and Delete return early in that case.
        /// </summary>
        private GameSaveMetadata _selectedGameSaveMetadata;

        public override void OnActivated()
        {
            // Hides any overlay left over from an earlier map fetch whenever the panel opens.
            _waitingOverlay.SetActive(false);
            ReloadData();
        }

        public void ReloadData()
        {
            _savesTable.ReloadData();
            _selectedGameSaveMetadata = null;
            _loadButton.interactable = _deleteButton.interactable = false;
        }

        private void OnEnable()
        {
            // Set on every enable. GameMenu activates the object before calling OnActivated, so
            // the handler is in place before ReloadData runs.
            _savesTable.RowSelectAction = RowSelectAction;
        }

        private void RowSelectAction(GameSaveMetadata save)
        {
            _selectedGameSaveMetadata = save;
            // A null selection disables both buttons again.
            _loadButton.interactable = _deleteButton.interactable = _selectedGameSaveMetadata != null;
        }

        [UsedImplicitly]
        public void OnClickBack()
        {
            _gameMenu.ActivateMenu(MenuEnum.Main);
        }

        [UsedImplicitly]
        public void OnClickLoad()
        {
            if (_selectedGameSaveMetadata == null)
            {
                return;
            }

            if (_selectedGameSaveMetadata.IsSkirmish)
            {
                var save = GameSaveManager.Default.LoadSkirmishSave(_selectedGameSaveMetadata);

                // A non-empty PublishedIdentifier marks a save on a workshop map, which has to be
                // fetched before its scene can load.
                if (!string.IsNullOrEmpty(save.PublishedIdentifier))
                {
                    ReloadSceneWithSavedGame(save, save.PublishedIdentifier);
                }
                else
                {
                    if (IsSkirmishLoaderIncluded())
                    {
                        _loadButton.interactable = _deleteButton.interactable = false;


                        SceneService.Default.LoadScene(this,
                            "SkirmishLoader",
                            MenuContext.Create(save), _progressBar);
                    }
                    else
                    {
                        _loadButton.interactable = _deleteButton.interactable = false;

                        // Without the loader scene, the context is marked DontDestroyOnLoad so it
                        // survives the single-scene load and the save's scene can still read it.
                        DontDestroyOnLoad(MenuContext.Create(save));
                        SceneManager.LoadScene(save.SceneName);
                    }
                }
            }
            else
            {
                var save = GameSaveManager.Default.LoadCampaignMissionSave(_selectedGameSaveMetadata);

                if (IsBriefingIncluded())
                {
                    _loadButton.interactable = _deleteButton.interactable = false;

                    SceneService.Default.LoadScene(this, 
                        "BriefingMenu", 
                        MenuContext.Create(save), _progressBar);
                }
                else
                {
                    // Converts the save's overall level index into a level entry. A null result
                    // starts nothing, and the buttons stay enabled.
                    var levelName = _campaignsConfig.GetCampaignLevelFromTotalIndex(save.LevelIndex);

                    if (levelName != null)
                    {
                        _loadButton.interactable = _deleteButton.interactable = false;
                        
                        DontDestroyOnLoad(MenuContext.Create(save));
                        SceneManager.LoadScene(levelName.Scene);
                    }
                }
            }
        }

        [UsedImplicitly]
        public void OnClickDelete()
        {
            if (_selectedGameSaveMetadata == null)
            {
                return;
            }

            GameSaveManager.Default.DeleteSavedGame(_selectedGameSaveMetadata);
            // Reloading also clears the selection, so the removed save cannot be loaded or deleted
            // again.
            ReloadData();
        }

        [UsedImplicitly]
        public void OnClickClose()
        {
            UIOverlay.Default.ToggleInGameMenu();
        }

        /// <summary>
        /// Scans the build list by file name, so "Assets/Scenes/BriefingMenu.unity" gives
        /// "BriefingMenu" and any folder matches. False means the scene is not in the build and
        /// cannot be loaded by name.
        /// </summary>
        private static bool IsBriefingIncluded()
        {
            var briefingExists = false;
            var scenes = SceneManager.sceneCountInBuildSettings;

            for (var i = 0; i < scenes; i++)
            {
                var path = SceneUtility.GetScenePathByBuildIndex(i);
                var name = Path.GetFileNameWithoutExtension(path);

                if (name != "BriefingMenu")
                {
                    continue;
                }

                briefingExists = true;

                break;
            }

            return briefingExists;
        }

        /// <summary>
        /// Same scan as IsBriefingIncluded, here for the SkirmishLoader scene.
        /// </summary>
        private static bool IsSkirmishLoaderIncluded()
        {
            var briefingExists = false;
            var scenes = SceneManager.sceneCountInBuildSettings;

            for (var i = 0; i < scenes; i++)
            {
                var path = SceneUtility.GetScenePathByBuildIndex(i);
                var name = Path.GetFileNameWithoutExtension(path);

                if (name != "SkirmishLoader")
                {
                    continue;
                }

                briefingExists = true;

                break;
            }

            return briefingExists;
        }

        private void ReloadSceneWithSavedGame(ZallaraSkirmishSave saveGame, string publishedMapIdentifier)
        {
            _waitingOverlay.SetActive(true);

            _loadButton.interactable = _deleteButton.interactable = false;

            // The overlay covers the menu while the map is fetched. If the data is null the
            // buttons are enabled again, and the overlay is hidden in both cases. This load passes
            // no progress bar.
            CustomMapQueryService.Default.SubscribeToItem(this, publishedMapIdentifier, data =>
            {
                if (data != null)
                {
                    SceneService.Default.LoadScene(this,
                        "SkirmishLoader",
                        MenuContext.Create(saveGame, data));
                }
                else
                {
                    _loadButton.interactable = _deleteButton.interactable = true;
                }

                _waitingOverlay.SetActive(false);
            });
        }
    }
}
