using System.Collections.Generic;
using UnityEngine;

namespace GameCore.Data
{
    /// <summary>
    /// Downloads pictures (avatars, clan emblems, icons) once per URL and keeps them for the
    /// session, so that every WWWWrapped of the same URL shares one download.
    /// </summary>
    public static class ImageStorage
    {
        static readonly Dictionary<string, WWW> downloads = new Dictionary<string, WWW>();
        static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Starts the download of the URL unless it is already stored or under way.
        /// </summary>
        public static void AddTexture(string url)
        {
            if (string.IsNullOrEmpty(url) || textures.ContainsKey(url) || downloads.ContainsKey(url))
            {
                return;
            }
            downloads.Add(url, new WWW(url));
        }

        /// <summary>
        /// True when the download has ended, with or without success, or when the URL was never
        /// added.
        /// </summary>
        public static bool IsDone(string url)
        {
            if (string.IsNullOrEmpty(url) || textures.ContainsKey(url))
            {
                return true;
            }
            WWW www;
            if (!downloads.TryGetValue(url, out www))
            {
                return true;
            }
            return www.isDone;
        }

        /// <summary>
        /// The picture once downloaded; null while loading or after a failed download.
        /// </summary>
        public static Texture2D GetTexture(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            Texture2D texture;
            if (textures.TryGetValue(url, out texture))
            {
                return texture;
            }
            WWW www;
            if (!downloads.TryGetValue(url, out www) || !www.isDone)
            {
                return null;
            }
            downloads.Remove(url);
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("ImageStorage: " + url + " failed: " + www.error);
                www.Dispose();
                return null;
            }
            texture = www.texture;
            www.Dispose();
            textures.Add(url, texture);
            return texture;
        }
    }
}
