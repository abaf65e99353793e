using System.Globalization;
using System.IO;
using System.Linq;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Services;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Prints what the screen would show: the active scene, the players' resources, every entity,
    /// the selection and the texts of the visible panels.
    /// </summary>
    public static class StatePrinter
    {
        public static void Print(TextWriter output)
        {
            output.WriteLine("== state: frame " + Time.frameCount + ", time " + Number(Time.time) + ", scene " + SceneManager.GetActiveScene().name);

            var playerManager = Object.FindObjectOfType<PlayerManager>();
            if (playerManager != null)
            {
                output.WriteLine("players:");
                foreach (var player in playerManager.GetComponentsInChildren<Player>())
                {
                    var resources = player.GetResources();
                    var bot = player.GetComponent<AI.Bot.Bot>();
                    var kind = player.Active ? "human" : bot != null && bot.enabled ? "AI" : "-";
                    output.WriteLine("  " + player.PlayerName + " (" + player.Race + ", " + kind + ") gold " + resources.Gold + " wood " + resources.Wood
                                     + " population " + player.GetUsedPopulation() + "/" + player.GetProvidedPopulation());
                }
            }

            var entities = Object.FindObjectsOfType<Entity>();
            if (entities.Length > 0)
            {
                output.WriteLine("entities:");
                foreach (var entity in entities)
                {
                    output.WriteLine("  " + Describe(entity));
                }
            }

            var selectionManager = Object.FindObjectOfType<SelectionManager>();
            if (selectionManager != null)
            {
                var selected = selectionManager.CurrentSelection.GetSelected().Where(s => s != null).Select(s => Label(s.GetComponent<Entity>(), s.gameObject));
                output.WriteLine("selection: " + string.Join(", ", selected));
            }

            output.WriteLine("texts:");
            var overlay = Object.FindObjectOfType<UIOverlay>();
            var texts = overlay != null ? overlay.GetComponentsInChildren<Text>() : Object.FindObjectsOfType<Text>();
            foreach (var text in texts.Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)))
            {
                output.WriteLine("  " + Path(text.transform) + ": " + text.text.Replace("\n", " | "));
            }

            output.WriteLine("==");
        }

        private static string Describe(Entity entity)
        {
            var loyal = entity.GetComponent<Loyal>();
            var owner = loyal != null && loyal.Player != null ? loyal.Player.PlayerName : "-";
            var position = entity.transform.position;
            var healthy = entity.GetComponent<Healthy>();
            var hp = healthy != null ? healthy.CurrentHitpoints + "/" + healthy.MaxHitpoints : "-";
            var commanded = entity.GetComponent<Commanded>();
            var task = commanded != null ? commanded.GetProcessingTask() : null;
            var taskName = task != null && task.Behavior != null ? task.Behavior.GetType().Name : "-";
            return owner + " " + Label(entity, entity.gameObject) + " at (" + Number(position.x) + ", " + Number(position.y) + ") hp " + hp + " task " + taskName;
        }

        private static string Label(Entity entity, GameObject gameObject)
        {
            if (entity == null)
            {
                return gameObject.name;
            }

            var name = string.IsNullOrEmpty(entity.Name) ? entity.ID : entity.Name;
            return entity.GetType().Name + " \"" + name + "\"";
        }

        private static string Path(Transform transform)
        {
            var parent = transform.parent;
            return parent != null ? parent.name + "/" + transform.name : transform.name;
        }

        private static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
