/*
 * Lists items in a scroll view, with one pooled UIShopRuneItem per entry. Set asks the scroll view
 * to prepare the pools for the item count, fills and shows the first entries, hides any extra
 * pooled ones, then hands the widget list to the scroll view for layout.
 */
using GameCore.Common;
using GameCore.UI.Common;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Shop
{
    public class UIShopRuneItemList : MonoBehaviour, UIRootNode
    {
        public UIWidgetScrollView scroll_view;

        public GameObject item_prefab;

        List<UIShopRuneItem> items_list = new List<UIShopRuneItem>();
        List<UIWidget> widget_list = new List<UIWidget>();

        public void Set(List<ItemInfo> items)
        {
            // The pooled lists and the needed count go to FormWidgetList before the loop reads
            // items_list. The final true argument is passed as given.
            scroll_view.FormWidgetList(items.Count, items_list, widget_list, item_prefab, true);

            // Entries past items.Count are hidden rather than destroyed, so a later, longer list
            // can reuse them.
            for (int i = 0; i < items_list.Count; i++)
            {
                if (i < items.Count)
                {
                    items_list[i].Set(items[i].id, items[i].name, items[i].icon, items[i].quality, items[i].level, items[i].level_max, items[i].rune_bonus, items[i].rune_icon, items[i].grind);
                    items_list[i].gameObject.SetActive(true);
                }
                else
                {
                    items_list[i].gameObject.SetActive(false);
                }
            }

            // Runs after the active states change, so the scroll view lays out the current
            // widgets.
            this.scroll_view.Set(widget_list);
        }

        /// <summary>
        /// Plain data for one row. Each field is passed unchanged to UIShopRuneItem.Set.
        /// </summary>
        public class ItemInfo
        {
            public int id;
            public string name;
            public Texture2D icon;
            public int quality;
            public int level;
            public int level_max;
            public int rune_bonus;
            public Texture2D rune_icon;
            public int grind;
        }
    }
}
