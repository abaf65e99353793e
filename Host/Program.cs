using System;
using System.IO;
using Host.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// `dotnet run --project Host -- [--data DIR] [--seed N] [--workshop URL] [--console] [--cinematic] [scene] [input file]`: starts the
    /// game at the scene (MainMenu when none is named) and plays the commands of the input file, or of standard input.
    /// `--console` and `--cinematic` switch on the build's console commands and cinematic mode, as a build of the game would.
    /// </summary>
    public static class Program
    {
        public const int ScreenWidth = 1920;
        public const int ScreenHeight = 1080;

        private static TextWriter _log;

        public static int Main(string[] args)
        {
            string dataPath = null;
            int? seed = null;
            string scene = null;
            string inputFile = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataPath = args[++i];
                }
                else if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out var parsed))
                {
                    seed = parsed;
                    i++;
                }
                else if (args[i] == "--workshop" && i + 1 < args.Length)
                {
                    // The workshop server's address (README: --workshop URL), by default the one the game names.
                    MapEditor.Publishing.CustomMapPublisher.ServerBaseUrl = args[++i].TrimEnd('/');
                }
                else if (args[i] == "--console")
                {
                    Configs.GameConfigs.Build.SetConsoleEnabled(true);
                }
                else if (args[i] == "--cinematic")
                {
                    Configs.GameConfigs.Build.SetCinematicModeEnabled(true);
                }
                else if (scene == null)
                {
                    scene = args[i];
                }
                else if (inputFile == null)
                {
                    inputFile = args[i];
                }
                else
                {
                    System.Console.Error.WriteLine("usage: Host [--data DIR] [--seed N] [--workshop URL] [--console] [--cinematic] [scene] [input file]");
                    return 2;
                }
            }

            if (inputFile != null && !File.Exists(inputFile))
            {
                System.Console.Error.WriteLine("no input file " + inputFile);
                return 2;
            }

            Start(dataPath ?? DefaultDataPath(), scene ?? SceneRegistry.MainMenu, System.Console.Out, seed);
            var commands = new Commands(System.Console.Out);
            using (var input = inputFile != null ? new StreamReader(inputFile) : System.Console.In)
            {
                commands.Run(input);
            }

            return 0;
        }

        /// <summary>Host/data when started from the repository root (it is git-ignored), else ./data.</summary>
        public static string DefaultDataPath()
        {
            var current = Directory.GetCurrentDirectory();
            return File.Exists(Path.Combine(current, "Host", "Host.csproj")) ? Path.Combine(current, "Host", "data") : Path.Combine(current, "data");
        }

        /// <summary>
        /// Sets the data folder, screen and random seed (a new one when none is given; it is printed),
        /// prints the game's log to output, registers the scenes and loads the first one (its Awake,
        /// OnEnable and Start run in the first frame).
        /// </summary>
        public static void Start(string dataPath, string scene, TextWriter output, int? seed = null)
        {
            Application.SetPersistentDataPath(Path.GetFullPath(dataPath));
            Screen.SetResolution(ScreenWidth, ScreenHeight, true);
            Debug.WriteToConsole = false;
            if (_log == null)
            {
                Application.logMessageReceived += PrintLog;
                SceneManager.sceneLoaded += (loaded, mode) => _log.WriteLine("[scene] " + loaded.name + " loaded");
            }

            _log = output;
            var usedSeed = seed ?? Environment.TickCount;
            PlayerLoop.Seed(usedSeed);
            output.WriteLine("[host] random seed " + usedSeed);
            // The pointer starts at the screen's centre.
            Input.SetMousePosition(new Vector3(ScreenWidth / 2f, ScreenHeight / 2f, 0f));
            SceneRegistry.RegisterAll();
            SceneManager.LoadScene(scene);
            PlayerLoop.Step();
        }

        private static void PrintLog(string message, string stackTrace, LogType type)
        {
            var prefix = type == LogType.Log ? "[log] " : "[" + type.ToString().ToLowerInvariant() + "] ";
            _log.WriteLine(prefix + message);
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
            {
                _log.WriteLine(stackTrace);
            }
        }
    }
}
