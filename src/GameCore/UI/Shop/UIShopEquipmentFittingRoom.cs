/*
 * Redraws the whole fitting room from one Set call per server reply. It fills the preview, price
 * and item labels, then two pooled row lists: the items available in the current slot and what is
 * tried on. Set stores the type id and the neighbouring slot ids, and every button reads them to
 * build its request, so before the first Set those requests carry zeros. Rows are made once
 * through GetRow and afterwards only reactivated or hidden. Each fill rebinds the row's click.
 */
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Shop
{
    /// <summary>
    /// Fitting room of one equipment type: a preview of what is tried on and its price, the items
    /// of the current slot to try, and the list of items tried on. The slot arrows, the random
    /// button and every pick go back to the server, whose reply redraws the room.
    /// </summary>
    public class UIShopEquipmentFittingRoom : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Shared by both lists: the slot rows read only icon and id, and the tried-on rows read
        /// only name and id.
        /// </summary>
        public class ItemInfo
        {
            public int id;
            public int set_id;
            public string name;
            public Texture2D icon;
            public int best;
        }

        public UITexture main_icon;
        public UILabel price_label;
        public UILabel item_name_label;
        public UILabel item_quality_label;
        public UILabel slot_name_label;

        /// <summary>
        /// Slot item rows: a UITexture and a UIButton on the row itself.
        /// </summary>
        public GameObject slot_item_prefab;
        public UIGrid slot_grid;

        /// <summary>
        /// Tried-on rows: a UILabel and a UIButton on the row itself.
        /// </summary>
        public GameObject set_item_prefab;
        public UIGrid set_grid;

        public UIButton button_next_slot;
        public UIButton button_prev_slot;
        public UIButton button_random;
        public UIButton button_back;

        /// <summary>
        /// These three come from the last Set and feed every request sent from this room.
        /// </summary>
        int type_id;
        int next_slot;
        int prev_slot;

        List<GameObject> slot_rows = new List<GameObject>();
        List<GameObject> set_rows = new List<GameObject>();

        void Awake()
        {
            EventDelegate.Add(button_next_slot.onClick, OnNextSlot);
            EventDelegate.Add(button_prev_slot.onClick, OnPrevSlot);
            EventDelegate.Add(button_random.onClick, OnRandom);
            EventDelegate.Add(button_back.onClick, OnBack);
        }

        /// <summary>
        /// The count of each list alone decides how many rows show; surplus pooled rows are hidden,
        /// so a shorter reply leaves no earlier rows visible.
        /// </summary>
        public void Set(int gold, Texture2D main_texture, int type_id,
                        int item_id, string item_name, int quality, int level, int level_max,
                        int slot_id, string slot_name, int next_slot, int prev_slot,
                        List<ItemInfo> items, List<ItemInfo> set)
        {
            this.type_id = type_id;
            this.next_slot = next_slot;
            this.prev_slot = prev_slot;

            main_icon.mainTexture = main_texture;
            price_label.text = gold.ToString();
            item_name_label.text = item_name;
            // Quality and level range are turned into one label text by
            // StringTools.GetQualityString.
            item_quality_label.text = StringTools.GetQualityString(quality, level, level_max, 0);
            slot_name_label.text = slot_name;

            for (int i = 0; i < items.Count; i++)
            {
                ItemInfo info = items[i];
                GameObject row = GetRow(slot_rows, slot_grid, slot_item_prefab, i);
                row.GetComponent<UITexture>().mainTexture = info.icon;
                // info is declared inside the loop body, so each closure keeps its own item id
                // rather than the last one in the list.
                SetClick(row, () => { OnSlotItem(info.id); });
            }
            // Hides rows from index items.Count on: with 3 items and 5 pooled rows, rows 3 and 4
            // go hidden and rows 0 to 2 stay active.
            HideRows(slot_rows, items.Count);
            slot_grid.Reposition();

            for (int i = 0; i < set.Count; i++)
            {
                ItemInfo info = set[i];
                GameObject row = GetRow(set_rows, set_grid, set_item_prefab, i);
                row.GetComponent<UILabel>().text = info.name;
                SetClick(row, () => { OnSetItem(info.id); });
            }
            HideRows(set_rows, set.Count);
            set_grid.Reposition();
        }

        /// <summary>
        /// Set asks for indices 0, 1, 2 and so on in order, so when index reaches rows.Count
        /// exactly one new row is added and rows[index] is that new row.
        /// </summary>
        static GameObject GetRow(List<GameObject> rows, UIGrid grid, GameObject prefab, int index)
        {
            if (index >= rows.Count)
            {
                rows.Add(NGUITools.AddChild(grid.gameObject, prefab));
            }
            rows[index].SetActive(true);
            return rows[index];
        }

        static void HideRows(List<GameObject> rows, int from)
        {
            for (int i = from; i < rows.Count; i++)
            {
                rows[i].SetActive(false);
            }
        }

        /// <summary>
        /// Clearing onClick first matters because rows are reused; without it, a tap would also
        /// fire the handlers of every item the row showed before.
        /// </summary>
        static void SetClick(GameObject row, EventDelegate.Callback callback)
        {
            UIButton button = row.GetComponent<UIButton>();
            button.onClick.Clear();
            EventDelegate.Add(button.onClick, callback);
        }

        void OnSlotItem(int item_id)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Request<ShopRequest>().SendEquipmentFittingRoomItem(type_id, item_id);
        }

        void OnSetItem(int item_id)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // A tried-on row opens the item view for that item instead of changing the fitting
            // room.
            ActionManager.Request<ShopRequest>().SendEquipmentItemView(item_id);
        }

        public void OnNextSlot()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // The slot id to move to is the one the server supplied in the last Set; nothing is
            // computed or wrapped around here.
            ActionManager.Request<ShopRequest>().SendEquipmentFittingRoomItemType(type_id, next_slot);
        }

        public void OnPrevSlot()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Request<ShopRequest>().SendEquipmentFittingRoomItemType(type_id, prev_slot);
        }

        public void OnRandom()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Request<ShopRequest>().SendEquipmentFittingRoomRandomSet(type_id);
        }

        public void OnBack()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            // type_id is sent as the argument that UIShopEquipmentCategories and
            // UIShopEquipmentSetView fill with their category id.
            ActionManager.Request<ShopEquipmentSetsRequest>().Send(type_id);
        }
    }
}
