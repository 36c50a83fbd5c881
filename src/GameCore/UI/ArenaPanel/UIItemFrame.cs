/*
 * Displays an item's name, icon and rarity line, and resizes the border to fit the icon plus the
 * wider label.
 */
namespace GameCore.UI.ArenaPanel {
    using UnityEngine;
    using GameCore.Data;
    using GameCore.Tools;

    public class UIItemFrame : MonoBehaviour {
        public UISprite border;
        public UITexture icon;
        public UILabel item_name;
        public UILabel rarity;

        void Awake() {
            Refresh();
        }

        void OnEnable() {
            Refresh();
        }

        public void Refresh() {
            // The border width is the icon width plus the wider of the two labels plus 15. It must
            // be rerun after the text changes, as Set does.
            border.width = icon.width + Mathf.Max(item_name.width, rarity.width) + 15;
        }

        public void Set(string name, Texture2D texture, int level, int level_max, int quality) {
            item_name.text = name;
            // The rarity string comes first, then level over max, e.g. "<rarity> [3/10]".
            rarity.text = string.Format("{2} [{0}/{1}]", level, level_max, StringTools.GetRarityString(quality));
            icon.mainTexture = texture;
            Refresh();
        }

        public void Set(ItemInfo item_info) {
            Set(item_info.name, item_info.icon, item_info.level, item_info.level_max, item_info.quality_id);
        }
    }
}
