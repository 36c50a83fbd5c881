/*
 * Shows the result of a travel fight. The status is localized as victory or defeat, silver and
 * experience appear as plain numbers, and the loot frame shows only the first item. Closing plays
 * the reward sound and requests the Travel state.
 */
using System;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.UI.ArenaPanel;
using GameCore.UI.Common;
using GameCore.Data;

namespace GameCore.UI.Travel
{
    public class UITravelReward : UnityEngine.MonoBehaviour, UIRootNode
    {
        public UILabel win_status_label;
        public UILabel silver_value_label;
        public UILabel exp_value_label;

        public UnityEngine.GameObject item_loot_root;
        public UIItemFrame item_loot;

        public void Set(bool status, int silver, int exp, List<ItemInfo> items)
        {
            win_status_label.text = status ? Localization.Get("Victory") : Localization.Get("Defeat");

            silver_value_label.text = silver.ToString();
            exp_value_label.text = exp.ToString();

            // A null or empty list hides the loot root. Only items[0] is displayed even when more
            // are passed. Each SetActive runs only when the state actually changes.
            if (items != null && items.Count > 0)
            {
                item_loot.Set(items[0]);

                if (!item_loot_root.activeSelf)
                {
                    item_loot_root.SetActive(true);
                }
            }
            else
            {
                if (item_loot_root.activeSelf)
                {
                    item_loot_root.SetActive(false);
                }
            }
        }

        public void OnClose()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Reward);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Travel);
        }
    }
}
