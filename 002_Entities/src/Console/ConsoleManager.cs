/*
 * Parses a console line into a command name and arguments, runs the matching command and returns
 * its text result. Lookup always includes the cheat list. It adds the full command list only when
 * the serialized build config enables the console. Default finds the scene instance lazily, and
 * Awake replaces it with the component that woke.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Console.Commands;
using UnityEngine;

namespace Console
{
  public class ConsoleManager : MonoBehaviour
  {
    [SerializeField]
    private Configuration.BuildConfig _buildConfig;
    private static ConsoleManager _default;

    private readonly List<AConsoleCommand> _commands = new List<AConsoleCommand>
    {
      new HPCommand(),
      new MakeGodlikeCommand(),
      new FlowCommand(),
      new CutsceneCommand(),
      new AnimationCommand(),
      new SwapPlayerCommand(),
      new BotConsoleCommands.TrainCommand(),
      new ExperienceCommand(),
      new ResearchAllCommand(),
      new ResourcesCommand(),
      new SpeedCommand(),
      new KillCommand(),
      new KillAllCommand(),
      new TurnCommand(),
      new MusicCommand(),
      new ModifyAnimationCommand(),
      new ShowDebugCommand(),
      new ShowBotDebugCommand(),
      new ToggleFoWCommand(),
      new BotConsoleCommands.BotAttackPlayerCommand(),
      new HelpCommand()
    };

    private readonly List<AConsoleCommand> _cheats = new List<AConsoleCommand>
    {
      new ToggleFoWCommand(),
      new ResourcesCommand(),
      new ResearchAllCommand(),
      new VictoryCommand()
    };

    public static ConsoleManager Default
    {
      get
      {
        // Covers access before this component's Awake has run.
        if (_default == null)
        {
          _default = FindObjectOfType<ConsoleManager>();
        }
        return _default;
      }
    }

    public void Awake()
    {
      _default = this;
    }

    public List<AConsoleCommand> Commands
    {
      get { return _commands; }
    }

    public string ProcessCommand(string text)
    {
      var regex = new Regex(@"'(?:[^']|'')*'|\S+");
      // A token is either a single-quoted run, where '' stands for one quote, or a whitespace-free
      // word; surrounding quotes are stripped. For example, cmd 'it''s x' 5 yields cmd, it's x and
      // 5.
      string[] parts = regex.Matches(text).Cast<Match>().Select(m => m.Value).Select(s => (s.StartsWith("'")) && s.Length >= 2 ? s.Substring(1, s.Length - 2).Replace("''", "'") : s).ToArray();
      AConsoleCommand cmd = GetCommandNamed(parts.FirstOrDefault());
      // Empty input gives no first token, so the lookup returns null and the result reports that
      // no command was found.
      return cmd != null ? cmd.Execute(parts.Skip(1).ToArray()) : "Command not found";
    }

    private AConsoleCommand GetCommandNamed(string cmdName)
    {
      var commands = new List<AConsoleCommand>(_cheats);
      if (_buildConfig != null && _buildConfig.ConsoleEnabled)
      {
        commands.AddRange(_commands);
      }
      if (cmdName == null)
        return null;
      // Cheats are added first, so a name in both lists resolves to the cheat instance.
      AConsoleCommand res = commands.FirstOrDefault(cmd => cmd.Name == cmdName);
      if (res == null)
      {
        Debug.LogWarning("There is no such command" + cmdName);
      }
      return res;
    }
  }
}
