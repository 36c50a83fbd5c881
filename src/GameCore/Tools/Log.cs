using UnityEngine;

namespace GameCore.Tools
{
    /// <summary>
    /// The game's log. Write goes to the console; WriteToScreen also goes to the on-screen NGUI log
    /// while isDisaplyLogs is on (the switch in the main menu settings).
    /// </summary>
    public static class Log
    {
        public static bool isDisaplyLogs = false;

        static bool isLoadingFinished = false;

        /// <summary>
        /// The text is used as a format only when arguments are given, so text with braces (JSON
        /// replies) can be written as it is.
        /// </summary>
        public static void Write(string format, params object[] args)
        {
            Debug.Log(Format(format, args));
        }

        public static void WriteToScreen(string format, params object[] args)
        {
            WriteToScreen_simple(Format(format, args));
        }

        public static void WriteToScreen_simple(string text)
        {
            Debug.Log(text);
            if (isDisaplyLogs)
            {
                NGUIDebug.Log(text);
            }
        }

        /// <summary>
        /// Called each time the main menu is filled; only the first call, the end of loading, is
        /// written, with the time since start.
        /// </summary>
        public static void LoadingScreenFinished()
        {
            if (isLoadingFinished)
            {
                return;
            }
            isLoadingFinished = true;
            Write("Loading finished in {0:0.00} s", Time.realtimeSinceStartup);
        }

        static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            return string.Format(format, args);
        }
    }
}
