// Stand-in for Unity's UnityEngine.Resources and TextAsset (engine not rebuilt). A TextAsset is read from
// the file Resources/<path>.* under AppContext.BaseDirectory (names matched ignoring case, as in
// Unity); null when there is none. Art, sound and prefabs are not shipped: other types give a blank
// placeholder named after the path (a prefab placeholder for GameObject and component types), the
// same object for the same path until it is unloaded.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal string content = "";

        public string text => content;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        // Untyped: a text file if there is one, else an image (the callers load images this way).
        public static Object Load(string path) => FindFile(path) != null ? Load(path, typeof(TextAsset)) : Load(path, typeof(Texture2D));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (loaded.TryGetValue((path, systemTypeInstance), out Object cached) && cached != null)
                return cached;
            Object asset;
            if (systemTypeInstance == typeof(TextAsset))
            {
                string file = FindFile(path);
                if (file == null)
                    return null;
                asset = new TextAsset { content = File.ReadAllText(file), name = Path.GetFileNameWithoutExtension(file) };
            }
            else
            {
                asset = Engine.Blank(systemTypeInstance, AssetName(path));
            }
            loaded[(path, systemTypeInstance)] = asset;
            return asset;
        }

        // The asset at the path is its own one sub-asset.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            T asset = Load<T>(path);
            return asset != null ? new[] { asset } : new T[0];
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var entry in new List<KeyValuePair<(string, Type), Object>>(loaded))
            {
                if (ReferenceEquals(entry.Value, assetToUnload))
                    loaded.Remove(entry.Key);
            }
        }

        // Nothing here holds memory that an unload would free.
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };

        internal static void ClearCache() => loaded.Clear();

        static string AssetName(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        static string FindFile(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                dir = Match(Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0], parts[i], false);
                if (dir == null)
                    return null;
            }
            return Directory.Exists(dir) ? Match(Directory.GetFiles(dir), parts[parts.Length - 1], true) : null;
        }

        static string Match(string[] entries, string name, bool withoutExtension)
        {
            Array.Sort(entries, StringComparer.Ordinal);
            foreach (string entry in entries)
            {
                string entryName = withoutExtension ? Path.GetFileNameWithoutExtension(entry) : Path.GetFileName(entry);
                if (string.Equals(entryName, name, StringComparison.Ordinal))
                    return entry;
            }
            foreach (string entry in entries)
            {
                string entryName = withoutExtension ? Path.GetFileNameWithoutExtension(entry) : Path.GetFileName(entry);
                if (string.Equals(entryName, name, StringComparison.OrdinalIgnoreCase))
                    return entry;
            }
            return null;
        }
    }
}
