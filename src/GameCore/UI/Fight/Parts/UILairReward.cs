/*
 * A reward panel component holding labels for experience, gold and the winner. Closing it queues a
 * main-menu request and plays the reward sound. Set only logs an error and does not read its
 * argument.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using System.Collections.Generic;
using GameCore.Tools;
using GameCore.Tools.Memory;

namespace GameCore.UI.Fight.Parts
{
    public class UILairReward : MonoBehaviour
    {
        public UILabel label_exp;
        public UILabel label_gold;
        public UILabel label_winner;

        private PanelData panel_data;

        public void Set(PanelData data)
        {
            Debug.LogError("НЕИСПОЛЬЗУЕМЫЙ МЕТОД?");
        }

        public void OnClose()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            AudioManager.PlaySound(AudioManager.SoundList.Reward);
        }

        /// <summary>
        /// Carries the reward totals, the gold counters, the winner flag and the list of won items
        /// for the panel.
        /// </summary>
        public class PanelData
        {
            public int exp;
            public int gold;
            public int gold_today;
            public int gold_max;
            public bool winner;
            public List<ItemData> items;
        }

        /// <summary>
        /// Display fields for one won item: icon URL, name, quality and level values.
        /// </summary>
        public class ItemData
        {
            public string icon_texture_url;
            public string name;
            public int quality;
            public int level;
            public int level_max;
            public int best;
        }
    }
}
