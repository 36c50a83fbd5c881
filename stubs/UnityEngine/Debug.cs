// Stand-in for Unity's UnityEngine.Debug (engine not rebuilt): log lines to the console, warnings and
// errors marked, errors and exceptions to the error stream.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Console.WriteLine(Text(message));

        public static void LogFormat(string format, params object[] args) => Console.WriteLine(string.Format(format, args));

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + Text(message));

        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }
}
