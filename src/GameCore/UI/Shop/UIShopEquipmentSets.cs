/*
 * Shows a scrollable, pooled list of equipment-set entries for one type id and keeps the last list
 * given for each type. The two-argument Set adds prefab instances when there are too few, fills
 * and shows the first entries, hides the rest, passes the widgets to the scroll view and stores
 * the list. The one-argument Set replays a stored list, switches the game state to the equipment
 * sets screen and returns false when that type has no stored list.
 */
using GameCore.Common;
using GameCore.UI.Common;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Shop
{
    public class UIShopEquipmentSets : MonoBehaviour, UIRootNode
    {
        public UIWidgetScrollView scroll_view;

        public GameObject set_prefab;

        int type_id;

        List<UIWidget> widget_list = new List<UIWidget>();

        List<UIShopEquipmentSet> sets_list = new List<UIShopEquipmentSet>();

        /// <summary>
        /// Keyed by type id. It holds the list object passed to Set, so any later change to that
        /// list shows on the next replay.
        /// </summary>
        Dictionary<int, List<SetInfo>> panel_cache = new Dictionary<int, List<SetInfo>>();

        public bool Set(int type_id)
        {
            if (this.panel_cache != null && this.panel_cache.ContainsKey(type_id))
            {
                Set(type_id, this.panel_cache[type_id]);

                ActionManager.Instance.State.state = GameCore.Common.StateMachine.GameState.ShopEquipmentSets;

                return true;
            }
            return false;
        }

        public void Set(int type_id, List<SetInfo> sets)
        {
            this.type_id = type_id;

            // The pool only grows. For example, with 3 pooled entries and 5 sets, 2 instances are
            // added; a later call with 2 sets hides 3 of them and destroys none.
            if (sets.Count > this.sets_list.Count)
            {
                while (sets.Count > this.sets_list.Count)
                {
                    GameObject set = NGUITools.AddChild(scroll_view.root, set_prefab);
                    set.transform.localPosition = Vector3.zero;
                    this.sets_list.Add(set.GetComponent<UIShopEquipmentSet>());
                    this.widget_list.Add(set.GetComponent<UISprite>());

                    // Each new entry is tied to this scroll view so that it can scroll with it.
                    set.GetComponent<UIWidgetScrollableItem>().scroll_view = scroll_view;
                }
            }

            for (int i = 0; i < this.sets_list.Count; i++)
            {
                if (i < sets.Count)
                {
                    this.sets_list[i].Set(sets[i].id, sets[i].icon, sets[i].name);
                    this.sets_list[i].gameObject.SetActive(true);
                }
                else
                {
                    this.sets_list[i].gameObject.SetActive(false);
                }
            }

            scroll_view.Set(widget_list);

            panel_cache[type_id] = sets;
        }

        public void MoveToFittingRoom()
        {

        }

        public class SetInfo
        {
            public int id;
            public string name;
            public Texture2D icon;
        }
    }
}
