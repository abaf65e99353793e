/*
 * Bridge scene that reads the MenuContext left by the previous scene and loads the real map. A
 * custom workshop map goes through the CustomMap scene. A built-in skirmish map loads by its scene
 * name. When neither can be resolved, the main menu loads.
 */
using System.Linq;
using Assemblies.Common;
using Configuration;
using MapEditor.Context;
using Services;
using UI.GameMenu.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GameMenu
{
    public class SkirmishLoader : MonoBehaviour
    {
        [SerializeField] private SkirmishMapsConfig _skirmishMapsConfig;

        [SerializeField] private Text _titleText;
        [SerializeField] private Text _descriptionText;

        [SerializeField] private ProgressBar _progressBar;

        private void Start()
        {
            var context = MenuContext.Default;

            if (context != null && context.CustomMapData != null)
            {
                _titleText.text = context.CustomMapData.PublishedMetadata.Name;
                _descriptionText.text = context.CustomMapData.PublishedMetadata.Description;

                // The progress bar is reset and hidden before loading, and SceneService then
                // receives it for the load.
                _progressBar.SetProgress(0);
                _progressBar.gameObject.SetActive(false);

                // Any CustomMapContext from an earlier map is destroyed before a new one is
                // created for this map.
                if (CustomMapContext.Default != null)
                {
                    Destroy(CustomMapContext.Default.gameObject);
                }

                SceneService.Default.LoadScene(this, "CustomMap", CustomMapContext.Create(context.CustomMapData), _progressBar);
            }
            else
            {
                // Matches the context's SkirmishMapName against each configured map's Name; a
                // missing context or no match gives null.
                var map = context == null ? null : _skirmishMapsConfig.Maps.FirstOrDefault(mc => mc.Name == context.SkirmishMapName);

                if (context != null && map != null)
                {
                    _titleText.text = map.Title;

                    _progressBar.SetProgress(0);
                    _progressBar.gameObject.SetActive(false);

                    // The context's GameObject is passed to the load along with the map's scene
                    // name.
                    SceneService.Default.LoadScene(this, map.Name, context.gameObject, _progressBar);
                }
                else
                {
                    // If the context cannot be resolved, the main menu loads instead.
                    SceneService.Default.LoadScene(this, "MainMenu", null, _progressBar);
                }
            }
        }
    }
}
