// Stand-in for Unity's asset bundles (engine not rebuilt): AssetBundle, AssetBundleRequest and Caching.
// Bundles hold nothing real: they list no asset names, and each asset asked for by name is a blank
// placeholder of the type asked for. All of a bundle's assets are one, named as its file: the blank that
// Resources has for that name (so that a prefab's parts wired there are the bundle's too). Caching keeps
// the bundles downloaded through WWW.LoadFromCacheOrDownload in memory, by URL and version.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle { name = path };
        }

        public string[] GetAllAssetNames() => new string[0];

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public Object LoadAsset(string name, Type type) => Engine.Blank(type, name);

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        public Object[] LoadAssetWithSubAssets(string name) => LoadAssetWithSubAssets(name, typeof(Object));

        public Object[] LoadAssetWithSubAssets(string name, Type type) => new[] { LoadAsset(name, type) };

        // "…/boss_005.prefab.unity" holds boss_005; asked for as any Object, it is a prefab.
        public T[] LoadAllAssets<T>() where T : Object =>
            new[] { (T)Resources.Load(Path.GetFileName(name).Split('.')[0], typeof(T) == typeof(Object) ? typeof(GameObject) : typeof(T)) };

        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));

        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest(LoadAssetWithSubAssets(name, type));

        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name) => LoadAssetWithSubAssetsAsync(name, typeof(Object));

        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name, Type type) => new AssetBundleRequest(LoadAssetWithSubAssets(name, type));

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets)
        {
            allAssets = assets;
            isDone = true;
        }

        public Object asset => allAssets.Length > 0 ? allAssets[0] : null;

        public Object[] allAssets { get; }
    }

    public static class Caching
    {
        static readonly Dictionary<string, (int version, byte[] data)> cache = new Dictionary<string, (int, byte[])>();

        public static bool ready => true;

        public static int expirationDelay { get; set; } = 150 * 24 * 60 * 60;

        public static long spaceOccupied
        {
            get
            {
                long total = 0;
                lock (cache)
                {
                    foreach (var entry in cache.Values)
                        total += entry.data?.Length ?? 0;
                }
                return total;
            }
        }

        // Replies are stored from the download threads.
        public static bool IsVersionCached(string url, int version)
        {
            lock (cache)
                return cache.TryGetValue(url, out var entry) && entry.version == version;
        }

        public static bool CleanCache()
        {
            lock (cache)
                cache.Clear();
            return true;
        }

        internal static void Store(string url, int version, byte[] data)
        {
            lock (cache)
                cache[url] = (version, data);
        }

        internal static byte[] Get(string url)
        {
            lock (cache)
                return cache[url].data;
        }
    }
}
