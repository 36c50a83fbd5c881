/*
 * Shows an equipment set from a PanelData and remembers every PanelData it has shown, keyed by set
 * id, for the life of this component. A caller can first try Set(int) to redraw from that cache,
 * which also switches the game state. On false, the caller needs a PanelData and Set(PanelData),
 * which both draws and stores it. The current panel_data supplies the category id for the fitting
 * room and back buttons, so one of the Set calls must run before either is pressed.
 */
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Net;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Shop
{
    /// <summary>
    /// One equipment set: its name, price, picture and items. Each set shown is cached by id, so
    /// opening it again needs no new data. A tap on an item opens the item view.
    /// </summary>
    public class UIShopEquipmentSetView : MonoBehaviour, UIRootNode
    {
        public class PanelData
        {
            public int category_id;
            public int set_id;
            public string set_name;
            public int set_price;
            public Texture2D set_icon;
            public List<ItemInfo> item_infos;
        }

        public class ItemInfo
        {
            public int id;
            public string name;
            public Texture2D icon;
            public int quality_id;
            public int level;
            public int level_max;
            public int price;
            public int best;
        }

        public UILabel set_name_label;
        public UILabel set_price_label;
        public UITexture set_icon;
        public GameObject item_prefab;
        public UIGrid grid;
        public UIButton button_fitting_room;
        public UIButton button_back;

        /// <summary>
        /// Pooled item rows; UIShopRows.Show reuses and hides them instead of destroying them.
        /// </summary>
        List<UIShopItemFrame> items_list = new List<UIShopItemFrame>();
        /// <summary>
        /// Entries are only added or replaced, never removed; a later PanelData for the same set id
        /// replaces the earlier one.
        /// </summary>
        Dictionary<int, PanelData> panel_cache = new Dictionary<int, PanelData>();
        /// <summary>
        /// The set on screen; it is null until the first Set, and both buttons read it.
        /// </summary>
        PanelData panel_data;

        void Awake()
        {
            EventDelegate.Add(button_fitting_room.onClick, OnFittingRoom);
            EventDelegate.Add(button_back.onClick, OnBack);
        }

        /// <summary>
        /// Shows a cached set and switches to it, returning true; false when the set was never
        /// shown.
        /// </summary>
        public bool Set(int set_id)
        {
            if (panel_cache.ContainsKey(set_id))
            {
                Set(panel_cache[set_id]);
                // Only the cached path sets the game state here; Set(PanelData) does not touch it.
                ActionManager.Instance.State.state = StateMachine.GameState.ShopEquipmentSetView;
                return true;
            }
            return false;
        }

        public void Set(PanelData data)
        {
            panel_data = data;
            // Stored before drawing, so a later Set(set_id) gets this same object back.
            panel_cache[data.set_id] = data;

            set_name_label.text = data.set_name;
            set_price_label.text = data.set_price.ToString();
            set_icon.mainTexture = data.set_icon;

            UIShopRows.Show(items_list, data.item_infos, grid, item_prefab, (row, info) =>
            {
                row.Set(info.id, info.name, info.quality_id, info.level, info.level_max, info.price, info.icon);
                // A tap sends only the item id; the item view returns here later by its own stored
                // set id.
                UIShopRows.SetClick(row, () => { OnItem(info.id); });
            });
        }

        void OnItem(int item_id)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Request<ShopRequest>().SendEquipmentItemView(item_id);
        }

        public void OnFittingRoom()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // The fitting room is requested with the set's category id, not the set id.
            ActionManager.Request<ShopRequest>().SendEquipmentFittingRoom(panel_data.category_id);
        }

        public void OnBack()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            ActionManager.Request<ShopEquipmentSetsRequest>().Send(panel_data.category_id);
        }
    }
}
