/*
 * Shows one item with up to five rune offers beneath it. The first Set builds five rune frames
 * under rune_root and gives each a back reference to this view; a frame calls BuyRune through it
 * when clicked. Every Set fills the item display, fills and shows one frame per rune and hides
 * unused frames. Runes past the fifth are not shown.
 */
using GameCore.Common;
using GameCore.UI.Common;
using GameCore.UI.ShopMain;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Shop
{
    public class UIShopRuneItemView : MonoBehaviour, UIRootNode
    {
        public UIShopRuneItem item;

        public GameObject rune_prefab;
        public GameObject rune_root;
        

        List<UIShopRuneFrame> rune_list;

        int item_id;
        

        public void Set(int id, string name, int quality, int level, int level_max, int grind, Texture2D icon, int rune_bonus, Texture2D rune_icon, List<RuneInfo> runes)
        {
            // Built lazily on the first Set, so the frames are created once and reused afterwards.
            if (rune_list == null) 
            {
                this.InitRuneList();
            }

            item_id = id;

            this.item.Set(id, name, icon, quality, level, level_max, rune_bonus, rune_icon, grind);

            for (int i = 0; i < rune_list.Count; i++)
            {
                if (i < runes.Count)
                {
                    rune_list[i].Set(runes[i].id, runes[i].name, runes[i].icon, runes[i].bonus, runes[i].price);
                    rune_list[i].gameObject.SetActive(true);
                }
                else
                {
                    rune_list[i].gameObject.SetActive(false);
                }
            }
        }

        void InitRuneList()
        {
            rune_list = new List<UIShopRuneFrame>();

            // Frames are stacked downward 76 units apart. For example, frame 0 is at y 0 and frame
            // 2 at y -152.
            for (int i = 0; i < 5; i++)
            {
                GameObject rune = NGUITools.AddChild(rune_root, rune_prefab);
                rune.transform.localPosition = new Vector3(0, ((-1) * i * 76), 0);

                UIShopRuneFrame frame = rune.GetComponent<UIShopRuneFrame>();
                // This back reference lets each frame forward its click to BuyRune.
                frame.panel = this;
                this.rune_list.Add(frame);
            }
        }

       public void BuyRune(int rune_id)
        {
        }


        public class RuneInfo
        {
            public int id;
            public string name;
            public Texture2D icon;
            public int bonus;
            public int price;
        }
    }
}
