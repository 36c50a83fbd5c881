/*
 * Fills a comparison screen in one Set call. The store item goes into a UIShopItemFrame with its
 * stats formatted against the player's, and the player's own item goes into a UIShopRuneItem with
 * plain stats. Set also keeps the store item's set id, which OnBack needs to return to that set.
 */
using GameCore.Common;
using GameCore.Net;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Shop
{
    /// <summary>
    /// A store item beside the player's own item of that kind. The store item's stats carry the
    /// difference to the player's, e.g. "40 (+5)".
    /// </summary>
    public class UIShopEquipmentItemView : MonoBehaviour, UIRootNode
    {
        public UIShopItemFrame item_frame;
        public UILabel desc_label;
        public UILabel strength_label;
        public UILabel health_label;
        public UILabel defense_label;
        public GameObject best_marker;

        public UIShopRuneItem my_item;
        public UILabel my_strength_label;
        public UILabel my_health_label;
        public UILabel my_defense_label;

        public UIButton button_back;

        /// <summary>
        /// Set id from the last Set; OnBack sends it to reopen the set view, and it is 0 before any
        /// Set.
        /// </summary>
        int set_id;

        void Awake()
        {
            EventDelegate.Add(button_back.onClick, OnBack);
        }

        public void Set(int id, int set_id, string name, int quality, int level, int level_max, string desc,
                        int strength, int health, int defense, int best, int gold, Texture2D icon,
                        int my_id, string my_name, int my_quality, int my_level, int my_level_max,
                        Texture2D rune_icon, int rune_bonus,
                        int my_strength, int my_health, int my_defense, Texture2D my_icon)
        {
            this.set_id = set_id;

            item_frame.Set(id, name, quality, level, level_max, gold, icon);
            desc_label.text = desc;
            strength_label.text = FormatStat(strength, my_strength);
            health_label.text = FormatStat(health, my_health);
            defense_label.text = FormatStat(defense, my_defense);
            // best only needs to be positive to show the marker; 0 or less hides it.
            best_marker.SetActive(best > 0);

            // The player's item row is given grind 0, and the rune icon and bonus passed to Set
            // belong to this row, not to the store item.
            my_item.Set(my_id, my_name, my_icon, my_quality, my_level, my_level_max, rune_bonus, rune_icon, 0);
            my_strength_label.text = my_strength.ToString();
            my_health_label.text = my_health.ToString();
            my_defense_label.text = my_defense.ToString();
        }

        /// <summary>
        /// Equal values show no difference: (40, 35) gives "40 (+5)", (30, 35) "30 (-5)", (35, 35)
        /// "35".
        /// </summary>
        static string FormatStat(int value, int mine)
        {
            // diff = value - mine, so value 30 and mine 35 give -5. The minus sign comes with the
            // number itself, which is why only a positive diff gets an explicit "+".
            int diff = value - mine;
            if (diff == 0)
            {
                return value.ToString();
            }
            return string.Format("{0} ({1}{2})", value, diff > 0 ? "+" : string.Empty, diff);
        }

        public void OnBack()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            // Returns to the set this item came from by its id, which redraws from the set view's
            // cache or from a new request.
            ActionManager.Request<ShopEquipmentSetRequest>().Send(set_id);
        }
    }
}
