using GameCore.Tools;
using UnityEngine;

namespace GameCore.UI.Shop
{
    public class UIShopItemFrame : MonoBehaviour
    {
        public UITexture icon;
        public UILabel name_label;
        public UILabel quality_label;
        public UILabel price_label;

        int id;

        public void Set(int id, string name, int quality_id, int level, int level_max, int price, Texture2D texture)
        {
            this.id = id;

            name_label.text = name;
            // For example, level 3 of 10 gives the rarity text followed by " [3/10]".
            quality_label.text = string.Format("{0} [{1}/{2}]", StringTools.GetRarityString(quality_id), level, level_max);
            price_label.text = price.ToString();
            icon.mainTexture = texture;
        }

        public void BuyItem()
        {
            
        }

        public void ViewItem()
        {
           
        }
    }
}
