// Stand-in for the Unity engine: UnityEngine.Application, with host setters for the paths and a quit flag the host reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        English = 10
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string _persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
        private static string _dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        private static readonly Dictionary<LogType, StackTraceLogType> StackTraceTypes = new Dictionary<LogType, StackTraceLogType>();

        /// <summary>Raised for every Debug log, as in the engine; the host can hook it.</summary>
        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        /// <summary>The folder for saves; created on first read. Host: SetPersistentDataPath.</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
        }

        public static string dataPath => _dataPath;
        public static string streamingAssetsPath => Path.Combine(_dataPath, "StreamingAssets");
        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "UnityEngineStandIn");
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static bool isBatchMode => false;
        public static string version { get; private set; } = "1.0";
        public static string productName { get; private set; } = "Game";
        public static string companyName { get; private set; } = "";
        public static string unityVersion => "2019.4.0f1";
        public static string identifier => companyName + "." + productName;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>Host read: set once the game asked to quit.</summary>
        public static bool IsQuitRequested { get; private set; }

        /// <summary>Host read: the last URL the game asked to open.</summary>
        public static string LastOpenedUrl { get; private set; }

        /// <summary>Host: where persistentDataPath points.</summary>
        public static void SetPersistentDataPath(string path)
        {
            _persistentDataPath = path;
        }

        /// <summary>Host: where dataPath points.</summary>
        public static void SetDataPath(string path)
        {
            _dataPath = path;
        }

        /// <summary>Host: the version and product name the game reads.</summary>
        public static void SetVersion(string newVersion, string newProductName = null)
        {
            version = newVersion;
            if (newProductName != null) productName = newProductName;
        }

        /// <summary>
        /// Unlike Unity, which closes the player, this only sets IsQuitRequested and raises
        /// quitting once; later calls do nothing until ResetQuit.
        /// </summary>
        public static void Quit()
        {
            if (!IsQuitRequested)
            {
                IsQuitRequested = true;
                quitting?.Invoke();
            }
        }

        /// <summary>
        /// The exit code is ignored here, while Unity hands it to the process when the player
        /// quits.
        /// </summary>
        public static void Quit(int exitCode) => Quit();

        internal static void ResetQuit()
        {
            IsQuitRequested = false;
        }

        /// <summary>
        /// Nothing is opened here: the URL is only stored in LastOpenedUrl, where Unity would open
        /// it.
        /// </summary>
        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
        }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
            StackTraceTypes[logType] = stackTraceType;
        }

        public static StackTraceLogType GetStackTraceLogType(LogType logType) =>
            StackTraceTypes.TryGetValue(logType, out var value) ? value : StackTraceLogType.ScriptOnly;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static float dpi { get; set; } = 96f;

        /// <summary>Also the host's way to set the screen size.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        /// <summary>Host read: the cursor image last set (null for the system cursor) and its hot spot.</summary>
        public static Texture2D CurrentTexture { get; private set; }
        public static Vector2 CurrentHotspot { get; private set; }

        /// <summary>
        /// The cursor mode is ignored and nothing is drawn; only the texture and hot spot are
        /// stored.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }
    }
}
