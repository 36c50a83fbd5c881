// Stand-in for Unity's UnityEngine.Application (engine not rebuilt): the platform of this machine (a
// desktop player), paths (persistentDataPath from UNITY_PERSISTENT_DATA_PATH, else a folder under the
// system temp dir), the system language from the current culture, and level loading: scenes are not
// written, so LoadLevel replaces the scene with an empty one at the end of the frame and
// LoadLevelAdditive adds nothing. OpenURL and Quit only log.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                    return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS())
                    return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isEditor => false;

        public static bool isMobilePlatform => false;

        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "";

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && !Equals(culture, CultureInfo.InvariantCulture))
                    culture = culture.Parent;
                return Enum.TryParse(culture.EnglishName, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Path.GetTempPath(), "UnityPersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string loadedLevelName { get; private set; } = "";

        public static void LoadLevel(string name) => Engine.LoadSceneAtEndOfFrame(name);

        public static void LoadLevelAdditive(string name) => Debug.Log("LoadLevelAdditive(" + name + "): scenes are not written; nothing is added");

        internal static void SceneLoaded(string name) => loadedLevelName = name;

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit() => Debug.Log("Application.Quit");

        internal static void ResetState()
        {
            loadedLevelName = "";
            targetFrameRate = -1;
            runInBackground = false;
        }
    }
}
