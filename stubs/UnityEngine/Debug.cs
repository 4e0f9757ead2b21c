// Stand-in for UnityEngine's Debug and LogType (engine stand-in; see README).
using System;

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

    /// <summary>
    /// Writes each message to Console.Out as "[Log] ...", "[Warning] ...", "[Error] ...",
    /// "[Assert] ..." or "[Exception] ..." and passes it to Application.logMessageReceived.
    /// Drawing calls draw nothing.
    /// </summary>
    public class Debug
    {
        private static readonly object s_Lock = new object();
        [ThreadStatic] private static bool s_InHandler;

        /// <summary>True, as in the editor and in development builds.</summary>
        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static void Log(object message) { Write(LogType.Log, ToText(message), null); }
        /// <summary>
        /// The context argument of this and the other context overloads is ignored here; in Unity
        /// it links the console entry to that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, ToText(message), null); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }

        public static void LogWarning(object message) { Write(LogType.Warning, ToText(message), null); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, ToText(message), null); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }

        public static void LogError(object message) { Write(LogType.Error, ToText(message), Environment.StackTrace); }
        public static void LogError(object message, Object context) { Write(LogType.Error, ToText(message), Environment.StackTrace); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), Environment.StackTrace); }

        public static void LogAssertion(object message) { Write(LogType.Assert, ToText(message), Environment.StackTrace); }
        public static void LogAssertion(object message, Object context) { Write(LogType.Assert, ToText(message), Environment.StackTrace); }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty);
        }

        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        private static string ToText(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static string Prefix(LogType type)
        {
            switch (type)
            {
                case LogType.Warning: return "[Warning] ";
                case LogType.Error: return "[Error] ";
                case LogType.Assert: return "[Assert] ";
                case LogType.Exception: return "[Exception] ";
                default: return "[Log] ";
            }
        }

        private static void Write(LogType type, string condition, string stackTrace)
        {
            lock (s_Lock)
            {
                Console.Out.WriteLine(Prefix(type) + condition);
                if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Out.WriteLine(stackTrace);
            }
            if (s_InHandler) return;
            s_InHandler = true;
            try
            {
                Application.RaiseLog(condition, stackTrace ?? string.Empty, type);
            }
            catch (Exception e)
            {
                lock (s_Lock) Console.Out.WriteLine("[Exception] " + e.GetType().Name + ": " + e.Message);
            }
            finally
            {
                s_InHandler = false;
            }
        }
    }
}
