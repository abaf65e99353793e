/*
 * Main menu panel. On Awake it creates a Steam manager if the build config asks for one and none
 * exists, shows the application version, hands the build config to the custom map query service
 * and confines the cursor to the window. Its buttons switch panels through GameMenu, load the
 * Credits scene or quit.
 */
using Configuration;
using JetBrains.Annotations;
using Serialization;
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GameMenu
{
    public class MainMenu : MonoBehaviour
    {
        [SerializeField] private BuildConfig _buildConfig;

        [SerializeField] private GameMenu _gameMenu;

        [SerializeField] private ProgressBar _progressBar;

        [SerializeField] private Text _versionLabel;

        private void Awake()
        {
            // An existing SteamManager.Default skips this block, so only one manager gets created.
            if (_buildConfig.SteamManagerEnabled && SteamManager.Default == null)
            {
                // The identifier is assigned before AddComponent, so it is already set when the
                // new manager's Awake runs during that call.
                SteamManager.SteamAppIdentifier = _buildConfig.SteamAppIdentifier;

                new GameObject("Steam Manager").AddComponent<SteamManager>();
            }

            
            _versionLabel.text = "Version " + Application.version;

            CustomMapQueryService.Default.SetBuildConfig(_buildConfig);

            Cursor.lockState = CursorLockMode.Confined;
        }

        private void Update()
        {
            // Restores confinement whenever anything else changed the lock state while this menu
            // is running.
            if (Cursor.lockState != CursorLockMode.Confined)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }
        }

        [UsedImplicitly]
        public void OnClickCampaign()
        {
            // Without a current profile save, Campaign and Skirmish both send the player to the
            // profile panel first.
            _gameMenu.ActivateMenu(CampaignSave.HasCurrentSave() ? MenuEnum.Campaign : MenuEnum.Profile);
        }

        [UsedImplicitly]
        public void OnClickLoad()
        {
            _gameMenu.ActivateMenu(MenuEnum.Load);
        }

        [UsedImplicitly]
        public void OnClickSkirmish()
        {
            _gameMenu.ActivateMenu(CampaignSave.HasCurrentSave() ? MenuEnum.Skirmish : MenuEnum.Profile);
        }

        [UsedImplicitly]
        public void OnWorkshop()
        {
            _gameMenu.ActivateMenu(MenuEnum.Workshop);
        }

        [UsedImplicitly]
        public void OnClickSettings()
        {
            _gameMenu.ActivateMenu(MenuEnum.Settings);
        }

        [UsedImplicitly]
        public void OnClickCredits()
        {
            SceneService.Default.LoadScene(this, "Credits", null, _progressBar);
        }

        [UsedImplicitly]
        public void OnClickQuit()
        {
            Application.Quit();
        }
    }
}
