// Stand-in for UnityEngine.Debug, UnityEngine.LogType and UnityEngine.Gizmos: log lines go to standard error
// and to StandIn.Engine.Logged; drawing calls do nothing.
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

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        /// <summary>
        /// Unity shows this line in the Scene view for duration seconds; here it draws nothing.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string label = type == LogType.Log ? "Log" : type.ToString();
            Console.Error.WriteLine("[" + label + "] " + text);
            StandIn.Engine.RaiseLogged(type, text);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
