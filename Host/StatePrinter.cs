/*
 * Writes a plain-text snapshot of the running game to a TextWriter, between a header with frame,
 * time and scene and a closing "==" line. Print finds every object afresh through FindObjectOfType
 * and FindObjectsOfType on each call, so nothing is cached between calls. A section is skipped
 * when its manager or objects are absent, though the sounds, cursor and texts lines are always
 * written. The private helpers format the parts, and Number prints floats in the invariant culture
 * so the output does not change with the machine's locale.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
    /// the selection and its command card, the sounds playing, the cursor, whether health bars and
    /// the UI show, and the texts of the visible panels.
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
                    // An Active player counts as human; otherwise it counts as AI only while it
                    // has an enabled Bot, else "-".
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
                // Null entries are dropped before labelling, and selected objects with no Entity
                // fall back to their GameObject name in Label.
                var selected = selectionManager.CurrentSelection.GetSelected().Where(s => s != null).Select(s => Label(s.GetComponent<Entity>(), s.gameObject));
                output.WriteLine("selection: " + string.Join(", ", selected));
                // Buttons with no action are skipped and the rest are ordered by Position, so the
                // card is listed in slot order rather than in scene-search order.
                var card = Object.FindObjectsOfType<UI.Elements.ActionButton>().Select(b => b.GetAction()).Where(a => a != null).OrderBy(a => a.Position);
                output.WriteLine("command card: " + string.Join(", ", card.Select(Describe)));
            }

            var sounds = Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying && a.clip != null).Select(a => a.gameObject.name + " " + a.clip.name);
            output.WriteLine("sounds playing: " + string.Join(", ", sounds));
            output.WriteLine("cursor: " + (Cursor.CurrentTexture != null ? Cursor.CurrentTexture.name : "system"));
            // Only Healthy components that have a bar count; the line reads "shown" if any bar
            // object is active itself (activeSelf, ignoring its parents), and it is left out when
            // no bar exists.
            var bars = Object.FindObjectsOfType<Healthy>().Where(h => h.Bar != null).ToList();
            if (bars.Count > 0)
            {
                output.WriteLine("health bars: " + (bars.Any(h => h.Bar.gameObject.activeSelf) ? "shown" : "hidden"));
            }

            var overlay = Object.FindObjectOfType<UIOverlay>();
            if (overlay != null)
            {
                output.WriteLine("ui: " + (overlay.IsUserInterfaceHidden() ? "hidden" : "shown"));
            }

            output.WriteLine("texts:");
            // With an overlay, only the texts under it are listed; without one, every Text in the
            // scene is.
            var texts = overlay != null ? overlay.GetComponentsInChildren<Text>() : Object.FindObjectsOfType<Text>();
            foreach (var text in texts.Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text) && Commands.Visible(t.gameObject)))
            {
                // Line breaks become " | " so each text stays on one output line.
                output.WriteLine("  " + Path(text.transform) + ": " + text.text.Replace("\n", " | "));
            }

            output.WriteLine("==");
        }

        /// <summary>
        /// Builds "owner Label at (x, y) hp cur/max task Behavior", with "-" for a missing owner
        /// player, a missing Healthy, or a missing task or behavior; only x and y of the position
        /// are printed.
        /// </summary>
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

        /// <summary>A command-card button: its label (without its rich-text tags), whether it can be used, and its autocast if it has one.</summary>
        private static string Describe(Abilities.AbilityGroup action)
        {
            var autocast = action.CanAutoCast() ? (action.IsAutoCastEnabled() ? ", autocast on" : ", autocast off") : "";
            // For example, a usable action labelled "<b>Stop</b>" that cannot autocast gives "Stop
            // (usable)".
            return Regex.Replace(action.GetLabel(), "<[^>]*>", "") + " (" + (action.CanUse ? "usable" : "not usable") + autocast + ")";
        }

        /// <summary>
        /// Without an Entity, the GameObject's name is used; otherwise the result is the entity's
        /// type name and, in quotes, its Name, or its ID when Name is null or empty.
        /// </summary>
        private static string Label(Entity entity, GameObject gameObject)
        {
            if (entity == null)
            {
                return gameObject.name;
            }

            var name = string.IsNullOrEmpty(entity.Name) ? entity.ID : entity.Name;
            return entity.GetType().Name + " \"" + name + "\"";
        }

        /// <summary>
        /// Only the direct parent is shown: a Text named Label under Panel gives "Panel/Label".
        /// </summary>
        private static string Path(Transform transform)
        {
            var parent = transform.parent;
            return parent != null ? parent.name + "/" + transform.name : transform.name;
        }

        /// <summary>
        /// Up to two decimals with trailing zeros dropped: 3.14159 gives "3.14", 2.5 gives "2.5"
        /// and 4.0 gives "4".
        /// </summary>
        private static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
