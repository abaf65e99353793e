/*
 * Switches between menu panels in the active scene. It turns on each IGameMenu whose GameObject
 * carries the component type mapped from a MenuEnum value and turns off all others. Awake shows
 * the main menu first.
 */
using System;

namespace UI.GameMenu
{
    using System.Collections.Generic;
    using UnityEngine;
    using Object = UnityEngine.Object;

    public class GameMenu : MonoBehaviour
    {
        private void Awake()
        {
            ActivateMenu(MenuEnum.Main);
        }

        public void ActivateMenu(MenuEnum menu)
        {
            foreach (var igm in this.FindAllInActiveScene<IGameMenu>())
            {
                // A panel is shown only if the mapped component sits on the same GameObject as an
                // IGameMenu; GetComponent does not look into children.
                var menuComponent = igm.GetComponent(menu.GetMenuComponent());

                if (menuComponent != null)
                {
                    // The object is activated first, so the panel's own OnEnable runs before
                    // OnActivated.
                    igm.gameObject.SetActive(true);
                    igm.OnActivated();
                }
                else
                {
                    igm.gameObject.SetActive(false);
                }
            }
        }

        /// <summary> Finds any components inside the scene (even objects disabled/inactive) </summary>
        public List<T> FindAllInActiveScene<T>() where T : Component
        {
            // Only the roots of the scene holding this object are searched. The true argument
            // includes inactive objects, which matters because hidden panels are inactive.
            var rootGameObjects = gameObject.scene.GetRootGameObjects();
            var matches = new List<T>();

            foreach (var rootGameObject in rootGameObjects)
            {
                matches.AddRange(rootGameObject.transform.GetComponentsInChildren<T>(true));
            }

            return matches;
        }
    }

    public abstract class IGameMenu : MonoBehaviour
    {
        public abstract void OnActivated();
    }

    public static class MenuEnumExtensions
    {
        public static Type GetMenuComponent(this MenuEnum menuEnum)
        {
            switch (menuEnum)
            {
                case MenuEnum.Main: return typeof(MainMenu);
                case MenuEnum.Profile: return typeof(ProfileMenu);
                case MenuEnum.Campaign: return typeof(CampaignMenu);
                case MenuEnum.Briefing: return typeof(BriefingMenu);
                case MenuEnum.Skirmish: return typeof(SkirmishMenu);
                case MenuEnum.Workshop: return typeof(WorkshopMenu);
                case MenuEnum.Settings: return typeof(SettingsMenu);
                case MenuEnum.Load: return typeof(LoadCampaignGameMenu);
                default:
                    // Any value without a case here throws, so a new MenuEnum member needs its own
                    // mapping.
                    throw new ArgumentOutOfRangeException(nameof(menuEnum), menuEnum, null);
            }
        }
    }
}
