/*
 * Shows one item the player picked at the blacksmith, with the price of its next grind, and sends
 * either a grind request or a return to the list. Set must run before OnGrind, because the grind
 * request uses the id that Set stores.
 */
using GameCore.Common;
using GameCore.Net;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Shop
{
    /// <summary>
    /// One item at the blacksmith with the gold and silver price of its next grind.
    /// </summary>
    public class UIShopBlacksmithSingleItem : MonoBehaviour, UIRootNode
    {
        public UIShopRuneItem item;
        public UILabel gold_label;
        public UILabel silver_label;
        public UIButton button_grind;
        public UIButton button_back;

        /// <summary>
        /// Id of the item shown; it is 0 until Set has run.
        /// </summary>
        int item_id;

        void Awake()
        {
            EventDelegate.Add(button_grind.onClick, OnGrind);
            EventDelegate.Add(button_back.onClick, OnBack);
        }

        public void Set(int id, Texture2D icon, string name, int grind, int quality, int level, int level_max, Texture2D rune_icon, int rune_bonus, int gold, int silver)
        {
            item_id = id;
            // The row widget takes its arguments in a different order from this Set: icon and name
            // are swapped, and the rune bonus comes before its icon.
            item.Set(id, name, icon, quality, level, level_max, rune_bonus, rune_icon, grind);
            gold_label.text = gold.ToString();
            silver_label.text = silver.ToString();
        }

        public void OnGrind()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Request<ShopRequest>().SendBlacksmithGrind(item_id);
        }

        public void OnBack()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            // Back reopens the blacksmith list through SendBlacksmith, not the shop front.
            ActionManager.Request<ShopRequest>().SendBlacksmith();
        }
    }
}
