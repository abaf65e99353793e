/*
 * Debug console commands, each with a Name, a Description and an Execute that returns the text to
 * show. Most act on the current selection from SelectionManager; others act on the active player,
 * on scene objects found by name, or on the debug panel. Arguments arrive as strings and are
 * parsed inside each command, so a missing or non-numeric argument throws from array indexing or
 * int.Parse instead of returning a message. Unless a command returns its own message, it ends with
 * the base result, done followed by a newline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using Control;
using Dependencies;
using Entities.Attributes;
using Entities.Components;
using Entities.Units;
using EventManagement;
using EventManagement.Flows;
using JetBrains.Annotations;
using Level.Objectives;
using Services;
using Services.Debug;
using UI.Elements;
using Upgrades;

namespace Console.Commands
{
    /// <summary>
    /// HelpCommand finds commands by exact, case-sensitive comparison with Name.
    /// </summary>
    public abstract class AConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Description { get; }

        /// <summary>
        /// Default success text; overrides return it as their last step.
        /// </summary>
        public virtual string Execute(string[] parameters)
        {
            return "done\n";
        }
    }

    public class HelpCommand : AConsoleCommand
    {
        public override string Name => "help";

        public override string Description => "List all commands or describes a command <(optional) command name> ";

        public override string Execute(string[] parameters)
        {
            // Exactly one argument describes that command; no arguments, or more than one, lists
            // every command name sorted alphabetically.
            if (parameters.Length == 1)
            {
                var command = ConsoleManager.Default.Commands.FirstOrDefault(cmd => cmd.Name == parameters[0]);
                
                if (command != null)
                {
                    return $"{command.Name} - {command.Description}";
                }
                return $"No such command: {parameters[0]}";
            }
            
            return $"Available commands: {String.Join(", ", ConsoleManager.Default.Commands.OrderBy(cmd => cmd.Name).Select(cmd => cmd.Name).ToArray())}";
        }
    }
    
    public class DeactivateCommand : AConsoleCommand
    {
        public override string Name => "deactivate";
        public override string Description => "Deactivates selected unit";

        public override string Execute(string[] parameters)
        {
            // Acts on every current selection entry; with nothing selected the command still
            // reports done.
            foreach (var selected in SelectionManager.Default.CurrentSelection.GetSelected())
            {
                selected.GetEntity().SetActive(false);
            }

            return base.Execute(parameters);
        }
    }

    public class MusicCommand : AConsoleCommand
    {
        public override string Name => "music";
        public override string Description => "Plays next song";

        public override string Execute(string[] parameters)
        {
            MusicControl.Default.PlayNext(PlayerManager.Default.GetActive().Race);

            return base.Execute(parameters);
        }
    }

    public class AnimationCommand : AConsoleCommand
    {
        public override string Name => "animate";
        public override string Description => "Plays animation on selected unit <animation name>";

        public override string Execute(string[] parameters)
        {
            foreach (var selected in SelectionManager.Default.CurrentSelection.GetSelected())
            {
                var animated = selected.GetComponent<Animated>();
                if (animated != null)
                {
                    // A single argument sets the animator state first; the clip DieHero is then
                    // set on every selected Animated whatever the arguments are.
                    if (parameters.Length == 1)
                    {
                        animated.SetState(parameters[0]);
                    }
                    
                    animated.SetClip("DieHero");
                }
            }

            return base.Execute(parameters);
        }
    }
    
    public class ModifyAnimationCommand : AConsoleCommand
    {
        public override string Name => "ma";
        public override string Description => "Modifies animation trigger frame <animation name> [<trigger name> <trigger frame>]...";

        public override string Execute(string[] parameters)
        {
            // Each selected entity with an Animated component is edited on its own.
            foreach (var selected in SelectionManager.Default.CurrentSelection.GetSelected())
            {
                var animated = selected.GetComponent<Animated>();
                // Expects a clip name followed by trigger/frame pairs, so the argument count must
                // be odd and at least three, e.g. ma Attack Hit 5 Step 9 gives five parameters;
                // any other count skips the entity without a message.
                if (animated != null && parameters.Length > 1 && (parameters.Length - 1) % 2 == 0)
                {
                    var clips = new List<Animations.AnimationClip>();
                    foreach (var direction in animated.RenderedConfig.SupportedDirections)
                    {
                        // For each supported direction the clip is looked up in the current state
                        // and, failing that, in the Default state; directions with neither are
                        // left out.
                        var clip = animated.RenderedConfig.GetAnimationsCollection().GetClip(animated.GetState(), parameters[0], direction) ??
                                   animated.RenderedConfig.GetAnimationsCollection().GetClip("Default", parameters[0], direction);
                        if (clip != null)
                        {
                            clips.Add(clip);
                        }
                    }

                    // With no clip found in any direction, the entity is logged and the loop moves
                    // on to the next selected one.
                    if (clips.Count == 0)
                    {
                        UnityEngine.Debug.LogFormat("Animated {0} has no clip named {1}", selected.gameObject.name, parameters[0]);
                        continue;
                    }

                    foreach (var clip in clips)
                    {
                        // Walks the pairs from index 1: parameters[i] names the trigger and
                        // parameters[i+1] is its new frame, parsed with int.Parse, which throws on
                        // non-numeric text.
                        for (int i = 1; i < parameters.Length; i += 2)
                        {
                            string tiggerName = parameters[i];
                            int newFrame = int.Parse(parameters[i + 1]);

                            var trigger = clip.Triggers.FirstOrDefault(x => x.Name == tiggerName);

                            if (trigger == null)
                            {
                                UnityEngine.Debug.LogFormat("Animated {0} has no trigger named {1} in the clip:{2}", selected.gameObject.name,
                                    tiggerName, clip);
                                // An unknown trigger is logged and the remaining pairs are still
                                // applied.
                                continue;
                            }

                            // override trigger index - the animation must be rewinded to apply this
                            trigger.Index = newFrame;
                        }
                    }

                    // Done once per entity, after the clips for every direction have been edited.
                    animated.SetClip(parameters[0], false);
                }
            }

            return base.Execute(parameters);
        }
    }

    public class TurnCommand : AConsoleCommand
    {
        public override string Name => "turn";
        public override string Description => "Turns selected to next direction";

        public override string Execute(string[] parameters)
        {
            foreach (var selected in SelectionManager.Default.CurrentSelection.GetSelected())
            {
                var animated = selected.GetComponent<Animated>();

                // Each call turns the entity one step, in the order defined by Next().
                animated.SetDirection(animated.GetDirection().Next());
            }

            return base.Execute(parameters);
        }
    }

    public class KillCommand : AConsoleCommand
    {
        public override string Name => "kill";
        public override string Description => "Kills selected entities instantly";

        public override string Execute(string[] parameters)
        {
            // The selection is copied into a list first, so the loop runs over a fixed snapshot
            // even if the selection changes while entities are damaged.
            var selected = SelectionManager.Default.CurrentSelection.GetSelected().ToList();
            foreach (var selectable in selected)
            {
                selectable.GetEntity().ChangeHp(-500000);
            }

            return base.Execute(parameters);
        }
    }

    public class KillAllCommand : AConsoleCommand
    {
        public override string Name => "killall";
        public override string Description => "Kills all players buildings of selected entity";

        public override string Execute(string[] parameters)
        {
            // Only the first selected entity counts: its Loyal owner decides whose buildings are
            // damaged, and that player's units are not touched.
            var selected = SelectionManager.Default.CurrentSelection.GetSelected().FirstOrDefault();
            if (selected == null)
            {
                return "Nothing selected";
            }

            foreach (var building in selected.GetComponent<Loyal>().Player.GetBuildings())
            {
                building.ChangeHp(-500000);
            }

            return base.Execute(parameters);
        }
    }

    public class CutsceneCommand : AConsoleCommand
    {
        public override string Name => "cutscene";
        public override string Description => "Plays cutscene by name <cutscene name>";

        public override string Execute(string[] parameters)
        {
            string name = parameters[0];
            
            // FindObjectsOfType returns only active loaded objects, so an inactive cutscene is not
            // found; every cutscene with a matching name starts, and no match still reports done.
            var events = UnityEngine.Object.FindObjectsOfType<CutScene>();
            foreach (var cutScene in events)
            {
                if (cutScene.name == name)
                {
                    cutScene.OnStart();
                }
            }

            return base.Execute(parameters);
        }
    }
    
    public class FlowCommand : AConsoleCommand
    {
        public override string Name => "flow";
        public override string Description => "Executes flow by name <flow name>";

        public override string Execute(string[] parameters)
        {
            string name = parameters[0];
            
            // Same lookup as the cutscene command: every active Flow with exactly this name is
            // started.
            var events = UnityEngine.Object.FindObjectsOfType<Flow>();
            foreach (var flow in events)
            {
                if (flow.name == name)
                {
                    flow.OnStart();
                }
            }

            return base.Execute(parameters);
        }
    }

    public class SpeedCommand : AConsoleCommand
    {
        public override string Name => "speed";
        public override string Description => "Changes speed of selected unit <(int)speed>";

        public override string Execute(string[] parameters)
        {
            // The speed must be an integer; it is wrapped in an AbsoluteRelativeFloat with 0f as
            // the second value and added as a modifier to each selected Movable.
            int speed = Int32.Parse(parameters[0]);
            foreach (var selected in SelectionManager.Default.CurrentSelection.GetSelected())
            {
                selected.GetComponent<Movable>().SpeedAttribute.AddModifier(new AbsoluteRelativeFloat(speed,0f));
            }

            return base.Execute(parameters);
        }
    }

    public class HPCommand : AConsoleCommand
    {
        public override string Name => "hp";
        public override string Description => "Adds or removes selected entities hitPoints <(int)hitPoint amount (can be negative)>";

        public override string Execute(string[] parameters)
        {
            // The same amount, positive or negative, is passed to ChangeHp on every selected
            // entity.
            int hpAmount = Int32.Parse(parameters[0]);
            foreach (var selected in SelectionManager.Default.CurrentSelection.GetSelected())
            {
                selected.GetEntity().ChangeHp(hpAmount);
            }

            return base.Execute(parameters);
        }
    }

    public class ExperienceCommand : AConsoleCommand
    {
        public override string Name => "xp";
        public override string Description => "Adds experience points to selected units <(int)experience points>";

        public override string Execute(string[] parameters)
        {
            int xpAmount = Int32.Parse(parameters[0]);
            foreach (var selected in SelectionManager.Default.CurrentSelection.GetSelected())
            {
                // Selected objects without an Experienced component are skipped through Unity's
                // implicit bool conversion.
                if(selected.GetComponent<Experienced>())
                    selected.GetComponent<Experienced>().AddExperiencePoints(xpAmount);
            }

            return base.Execute(parameters);
        }
    }
    
    public class MakeGodlikeCommand : AConsoleCommand
    {
        public override string Name => "iddqd";
        public override string Description => "Adds a godlike modifier to selected units";

        public override string Execute(string[] parameters)
        {
            // Acts on every Unit loyal to the active player rather than on the selection; units
            // without Modifiable are skipped.
            var active = PlayerManager.Default.GetActive();
            if (active == null)
            {
                return "There is no active player";
            }
            
            var player = active.GetGameObject().GetComponent<Player>();
            foreach (var unit in player.GetLoyals<Unit>())
            {
                var modifiable = unit.GetComponent<Modifiable>();
                if (modifiable != null)
                {
                    modifiable.AddModifier<ConsoleGodlikeModifier>(float.MaxValue);
                }
            }

            return base.Execute(parameters);
        }
    }
    
    public class ResearchAllCommand : AConsoleCommand
    {
        public override string Name => "upgradeall";
        public override string Description => "Researches everything for selected player (or active player when nothing is selected)";

        public override string Execute(string[] parameters)
        {
            var selected = SelectionManager.Default.CurrentSelection.GetSelected().FirstOrDefault();

            var index = selected != null ? selected.GetComponent<Loyal>().Player : PlayerManager.Default.GetActive();

            // A missing Player component or tech tree returns a message instead of throwing.
            var player = index.GetGameObject().GetComponent<Player>();
            if (player == null)
            {
                return "Player not found\n";
            }

            var tree = player.TechTree;
            if (tree == null)
            {
                return $"Player {player.PlayerName} has no tech tree set\n";
            }

            // Walks every UpgradeProduct node of the tech tree and researches only those whose
            // Research is Global, through the player's UpgradeManager.
            foreach (var node in tree.GetNodes<Configuration.Product.Upgrades.UpgradeProduct>())
            {
                var upgrade = node.Product as Configuration.Product.Upgrades.UpgradeProduct;

                if (upgrade != null && upgrade.Research == Configuration.Product.Upgrades.UpgradeResearch.Global)
                {
                    player.GetComponent<UpgradeManager>().ResearchUpgrade(upgrade);
                }
            }
            return base.Execute(parameters);
        }
    }

    public class ResourcesCommand : AConsoleCommand
    {
        public override string Name => "ineedgold";
        public override string Description => "Gives  selected player (or active player when nothing is selected) resources";

        public override string Execute(string[] parameters)
        {
            var selected = SelectionManager.Default.CurrentSelection.GetSelected().FirstOrDefault();

            var index = selected != null ? selected.GetComponent<Loyal>().Player : PlayerManager.Default.GetActive();

            if (index == null)
            {
                return "Player not found\n";
            }

            var player = index.GetGameObject().GetComponent<Player>();
            // Adds a fixed 10000 gold and 10000 wood; the out value from AddResource is discarded.
            player.AddResource(Supplies.EResourceType.Gold, 10000, out _);
            player.AddResource(Supplies.EResourceType.Wood, 10000, out _);

            return base.Execute(parameters);
        }
    }
    
    public class SwapPlayerCommand : AConsoleCommand
    {
        public override string Name => "player";
        public override string Description => "Changes the player of selected entity <player name>";

        public override string Execute(string[] parameters)
        {
            // Unlike most commands, bad input here throws an exception instead of returning a
            // message.
            if (parameters.Length == 0)
            {
                throw new Exception("Provide playerName to which selectables will be swapped");
            }

            string name = parameters[0];
            // The player name is the only parameter read.
            var player = PlayerManager.Default.GetPlayerByName(name);
            if (player == null)
            {
                throw new Exception($"There is no player named {name}");
            }
            
            // Iterates a copied list, so the loop does not depend on the live selection while
            // ownership changes.
            foreach (var selected in SelectionManager.Default.CurrentSelection.GetSelected().ToList())
            {
                selected.GetComponent<Loyal>().SetPlayer(player);
            }

            return base.Execute(parameters);
        }
    }

    public class ShowDebugCommand : AConsoleCommand
    {
        public override string Name => "dbg";
        public override string Description => "Show debug buttons";

        public override string Execute(string[] parameters)
        {
            // Toggles through the MatrixConsole found on the debug panel or one of its parents.
            SceneDebugPanel.Default.GetComponentInParent<MatrixConsole>().ToggleDebug();
            return base.Execute(parameters);
        }
    }
    
    public class ShowBotDebugCommand : AConsoleCommand
    {
        public override string Name => "bot";
        public override string Description => "Toggle bot debug";

        public override string Execute(string[] parameters)
        {
            SceneDebugPanel.Default.OnToggleBotDebug();
            return base.Execute(parameters);
        }
    }
    
    public class ToggleFoWCommand : AConsoleCommand
    {
        public override string Name => "fow";
        public override string Description => "Toggle Fog of War";

        public override string Execute(string[] parameters)
        {
            // Both toggle commands delegate to SceneDebugPanel.Default and keep no state of their
            // own.
            SceneDebugPanel.Default.OnToggleFow();
            return base.Execute(parameters);
        }
    }

    public class VictoryCommand : AConsoleCommand
    {
        public override string Name => "victoryshallbemine";
        public override string Description => "Fix all objectives";

        public override string Execute(string[] parameters)
        {
            // Calls CompleteObjective on every objective known to ObjectiveManager, with no
            // filtering by state.
            foreach (var objective in ObjectiveManager.Default.AllObjectives)
            {
                objective.CompleteObjective();
            }
            
            return base.Execute(parameters);
        }
    }
}
