/*
 * Tracks which scene asset bundles are already stored on the device and removes stored bundle
 * folders from other scene versions. A scene name counts as cached once it is in the shared static
 * list, or once its file opens as an asset bundle, which also adds it to that list. Cached bundles
 * live in folders under the persistent data path.
 */
namespace GameCore.Common.SceneLoader
{
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    public class BundleSpriteLoaderAndroidCache
    {
        private static readonly List<string> cached_files = new List<string>();
        private static string prefix = "bundles";

        /// <summary>
        /// Keeps any folder whose name below the data root contains the current scene version as
        /// text; for version 12, a folder named 12 stays and one named 11 is emptied and removed.
        /// </summary>
        public static void ClearExcludeCurrent()
        {
            if (!Directory.Exists(GetDataDir()))
            {
                return;
            }

            var dir_names = Directory.GetDirectories(GetDataDir());
            foreach (var dir in dir_names)
            {
                var local_dir = dir.Replace(GetDataDir(), string.Empty);
                if (local_dir.IndexOf(ActionManager.Instance.versScenes.ToString()) < 0)
                {
                    Debug.LogFormat("BundleSpriteLoaderAndroidCache: remove old files from {0}", dir);
                    var file_names = Directory.GetFiles(dir);
                    foreach (var file_name in file_names)
                    {
                        File.Delete(file_name);
                    }
                    // Directory.Delete without recursion only succeeds on an empty folder, so its
                    // files are deleted first.
                    Directory.Delete(dir);
                }
            }
        }

        public static string GetDataDir()
        {
            return string.Format("{0}/{1}/", Application.persistentDataPath, prefix);
        }

        public static void AddToCache(string scene_name)
        {
            if (!isCached(scene_name))
            {
                cached_files.Add(scene_name);
            }
        }

        public static void RemoveFromCache(string scene_name)
        {
            // The break right after Remove stops the loop before the changed list is enumerated
            // again, which would throw.
            foreach (var item in cached_files)
            {
                if (string.Compare(item, scene_name) == 0)
                {
                    cached_files.Remove(item);
                    break;
                }
            }
        }

        public static bool isCached(string scene_name)
        {
            foreach (var item in cached_files)
            {
                if (string.Compare(item, scene_name) == 0)
                {
                    return true;
                }
            }

            // An actual load is the check, so a file that exists but does not open as a bundle is
            // not counted as cached.
            var target_file_name = BundleLoaderServiceAndroid.CreateFilePath(scene_name);
            AssetBundle bundle = null;
            if (File.Exists(target_file_name))
            {
                try
                {
                    bundle = AssetBundle.LoadFromFile(target_file_name);
                    if (bundle != null)
                    {
                        cached_files.Add(scene_name);
                        // The bundle was opened only to test it, so it is unloaded at once.
                        bundle.Unload(false);
                        bundle = null;
                        return true;
                    }
                }
                catch (System.Exception)
                {

                }
                finally
                {
                    // Runs only if the bundle was loaded but not unloaded above; any exception is
                    // swallowed and the method returns false.
                    if (bundle != null)
                    {
                        bundle.Unload(false);
                    }
                }
            }

            return false;
        }

    }
}
