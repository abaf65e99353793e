// Stand-in for the Unity engine: UnityEngine.Debug, writing logs to the console and to Application.logMessageReceived.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2
    }

    public static class Debug
    {
        /// <summary>Host switch: whether logs are written to the console (they always reach Application.logMessageReceived).</summary>
        public static bool WriteToConsole = true;

        /// <summary>
        /// Always true here; in Unity it is false in release player builds.
        /// </summary>
        public static bool isDebugBuild => true;

        private static string Format(string format, object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);

        internal static void Write(LogType type, string message, string stackTrace)
        {
            if (WriteToConsole)
            {
                var prefix = type == LogType.Log ? "" : "[" + type + "] ";
                Console.WriteLine(prefix + message);
                if (!string.IsNullOrEmpty(stackTrace) && type == LogType.Exception) Console.WriteLine(stackTrace);
            }

            Application.RaiseLog(message, stackTrace ?? "", type);
        }

        private static string Text(object message) => message == null ? "Null" : message.ToString();

        /// <summary>
        /// Context is ignored, and every log other than an exception passes an empty stack trace to
        /// logMessageReceived in this stub, while Unity uses the context to highlight the object in
        /// the Editor and passes a stack trace according to the stack trace log settings.
        /// </summary>
        public static void Log(object message) => Write(LogType.Log, Text(message), "");
        public static void Log(object message, Object context) => Write(LogType.Log, Text(message), "");
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, Format(format, args), "");
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, Format(format, args), "");
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), "");
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message), "");
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, Format(format, args), "");
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, Format(format, args), "");
        public static void LogError(object message) => Write(LogType.Error, Text(message), "");
        public static void LogError(object message, Object context) => Write(LogType.Error, Text(message), "");
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, Format(format, args), "");
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, Format(format, args), "");

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "Assertion failed", "");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, Text(message), "");
        }

        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);

        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            if (!condition) Write(LogType.Assert, Format(format, args), "");
        }

        // Lines are drawn in the editor only: nothing to draw here.
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
        {
        }

        // Pauses the editor; a player does nothing.
        public static void Break()
        {
        }

        /// <summary>
        /// Does nothing here; in Unity it breaks into an attached native debugger.
        /// </summary>
        public static void DebugBreak()
        {
        }

        public static void ClearDeveloperConsole()
        {
        }
    }
}
