namespace GameCore.Common
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// The gift pictures of the mail. Gift ids start at 1; the pictures are sprites in a
    /// Resources folder, named by their id ("Gift/3").
    /// </summary>
    public static class GiftsManager
    {
        const string DefaultFolder = "Gift";

        static string folder = DefaultFolder;
        static readonly List<Sprite> sprites = new List<Sprite>();

        /// <summary>
        /// Number of gifts loaded by LoadImagesToMemoryFromResources; ids run from 1 to this.
        /// </summary>
        public static int elementsCount
        {
            get { return sprites.Count; }
        }

        /// <summary>
        /// Loads every sprite of the folder, ordered by id (numeric names first, in order), so
        /// that the gift list can show them all. A second call with the same folder does nothing.
        /// </summary>
        public static void LoadImagesToMemoryFromResources(string path)
        {
            if (path == folder && sprites.Count > 0)
            {
                return;
            }
            folder = path;
            sprites.Clear();
            Sprite[] all = Resources.LoadAll<Sprite>(path);
            if (all != null)
            {
                sprites.AddRange(all);
            }
            sprites.Sort(CompareByIdName);
        }

        /// <summary>
        /// The picture of gift id: the loaded sprite, or else the one at "folder/id".
        /// </summary>
        public static Sprite GetGiftSprite(int id)
        {
            if (id >= 1 && id <= sprites.Count)
            {
                return sprites[id - 1];
            }
            return Resources.Load<Sprite>(folder + "/" + id);
        }

        static int CompareByIdName(Sprite a, Sprite b)
        {
            int ia;
            int ib;
            bool na = int.TryParse(a.name, out ia);
            bool nb = int.TryParse(b.name, out ib);
            if (na && nb)
            {
                return ia.CompareTo(ib);
            }
            if (na != nb)
            {
                return na ? -1 : 1;
            }
            return string.CompareOrdinal(a.name, b.name);
        }
    }
}
