/*
 * Turns the server's list of grindable items into tappable rows and sends the player's picks back
 * as shop requests. Set hands the rows to the shared pool in UIShopRows, which fills each row
 * through UIShopRuneItem.Set and binds its button to that row's item id. The scroll view is reset
 * afterwards, so a new list starts at the top. Neither tap changes this view directly; each one
 * only sends a ShopRequest.
 */
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Net;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Shop
{
    /// <summary>
    /// The blacksmith's list of the player's items that can be ground. Rows are pooled and reused;
    /// a tap on a row opens that item's grind view.
    /// </summary>
    public class UIShopBlacksmith : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Data for one row; Set copies the id, name, icon, quality, level range, rune and grind
        /// into the row.
        /// </summary>
        public class ItemInfo
        {
            public int id;
            public string name;
            public Texture2D icon;
            public int quality;
            public int level;
            public int level_max;
            public int gold;
            public int silver;
            public int grind;
            public int rune_bonus;
            public Texture2D rune_icon;
        }

        public GameObject item_prefab;
        public UIGrid grid;
        public UIScrollView scroll_view;
        public UIButton button_back;

        /// <summary>
        /// Pooled rows: UIShopRows.Show grows this list and never shrinks it, and rows past the
        /// current list are hidden, not destroyed.
        /// </summary>
        List<UIShopRuneItem> items_list = new List<UIShopRuneItem>();

        void Awake()
        {
            EventDelegate.Add(button_back.onClick, OnBack);
        }

        public void Set(List<ItemInfo> items)
        {
            UIShopRows.Show(items_list, items, grid, item_prefab, (row, info) =>
            {
                row.Set(info.id, info.name, info.icon, info.quality, info.level, info.level_max, info.rune_bonus, info.rune_icon, info.grind);
                // SetClick clears the row's old handler first, so a reused row opens the item it
                // now shows, and each lambda call captures its own info.
                UIShopRows.SetClick(row, () => { OnItem(info.id); });
            });
            // Runs after Show has repositioned the grid, so the scroll view resets against the new
            // content.
            scroll_view.ResetPosition();
        }

        void OnItem(int id)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Request<ShopRequest>().SendBlacksmithSingleItem(id);
        }

        public void OnBack()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            // Back leaves the blacksmith for the shop front through the plain ShopRequest.Send.
            ActionManager.Request<ShopRequest>().Send();
        }
    }
}
