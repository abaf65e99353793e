/*
 * Creates, deletes and picks player profiles in the profiles table, then moves on to the campaign
 * panel once a profile is selected and saved.
 */
using Configuration;
using JetBrains.Annotations;
using Serialization;
using UI.GameMenu.Tables;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GameMenu
{
    public class ProfileMenu : IGameMenu
    {
        [SerializeField] private GameMenu _gameMenu;
        [SerializeField] private InputField _createNameInputField;

        [SerializeField] private ProfilesTable _profilesTable;

        public override void OnActivated()
        {
        }

        [UsedImplicitly]
        public void OnClickBack()
        {
            _gameMenu.ActivateMenu(MenuEnum.Main);
        }

        [UsedImplicitly]
        public void OnClickCreate()
        {
            var name = _createNameInputField.text;

            // An empty name is ignored; a name made only of spaces passes this check.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            CampaignSave.CreateNewSave(name);
            // Moves the table's selection back to its first row after a profile is added.
            _profilesTable.SelectFirst();
        }

        [UsedImplicitly]
        public void OnClickDelete()
        {
            var save = _profilesTable.SelectedProfile;

            // The null-conditional skips deletion when nothing is selected, but the selection is
            // still reset.
            save?.Delete();
            _profilesTable.SelectFirst();
        }

        [UsedImplicitly]
        public void OnClickContinue()
        {
            var selectedSave = _profilesTable.SelectedProfile;
            
            if(selectedSave == null)
            {
                return;
            }

            // The chosen profile is saved before the campaign panel opens.
            selectedSave.Save();
            _gameMenu.ActivateMenu(MenuEnum.Campaign);
        }
    }
}
