using UnityEngine;

namespace GameCore.Data
{
    /// <summary>
    /// An item as the arena and travel rewards show it.
    /// </summary>
    public class ItemInfo
    {
        public string name;
        public Texture2D icon;
        public int level;
        public int level_max;
        public int quality_id;
    }
}
