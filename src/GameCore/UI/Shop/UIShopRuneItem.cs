/*
 * Shows the item whose rune is being changed: its icon, its name, a quality line from StringTools,
 * and the current rune bonus and icon in the rune frame.
 */
using GameCore.Tools;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Shop
{
    public class UIShopRuneItem : MonoBehaviour
    {
        public UIRuneFrame rune_frame;
        public UITexture item_icon;
        public UILabel item_name;
        public UILabel item_quality;

        int id;
        
        public void Set(int id, string name, Texture2D icon, int quality, int level, int level_max, int rune_bonus, Texture2D rune_icon, int grind)
        {
            this.id = id;
            this.item_icon.mainTexture = icon;
            // For example, grind 2 gives "Sword +2". Grind of zero or below adds nothing to the
            // name.
            this.item_name.text = name + (grind > 0 ? string.Format(" +{0}", grind) : string.Empty);
            this.item_quality.text = StringTools.GetQualityString(quality, level, level_max, 0);
            this.rune_frame.Set(rune_bonus, rune_icon);
        }

        public void SetItem()
        {

        }
    }
}
