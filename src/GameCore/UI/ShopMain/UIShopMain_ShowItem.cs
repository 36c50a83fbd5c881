/*
 * Shows the details of one item in the main shop: name with grind, level, progress, rarity and
 * slot, three stat labels, rune and ore bonuses, and the coloured icon, then activates the panel.
 * UpStatsMifril plays highlight tweens and counts the level and stats up to new values. It then
 * lowers the locally stored mithril count, queues a mithril request and refreshes the footer
 * counter. Rarity and rune-id sprites come from sets_panel; on and off sprites come from this
 * object.
 */
using System;
using UnityEngine;

namespace GameCore.UI.ShopMain
{
    public class UIShopMain_ShowItem : MonoBehaviour
    {
        public UILabel label_name;
        public UILabel label_level;
        public UILabel label_progress;
        public UI2DSprite icon_rarity;
        public UILabel label_rarity;
        public UI2DSprite icon;
        public UI2DSprite icon_border;
        public UI2DSprite icon_rune;
        public UILabel label_strength;
        public UILabel label_health;
        public UILabel label_defense;
        public UI2DSprite icon_grind;
        public UI2DSprite icon_runes;
        public UI2DSprite icon_ore;
        public UILabel label_grind;
        public UILabel label_rune;
        public UILabel label_mithril;
        public UIShopMain_sets sets_panel;
        /// <summary>
        /// On and off pairs: index 0 is used when the bonus is zero, index 1 otherwise.
        /// </summary>
        public Sprite[] Spr_grind;
        public Sprite[] Spr_runes;
        public Sprite[] Spr_ore;

        public void Show(UIShopMain.GrindItem item)
        {
            label_name.text = item.name;

            if (item.grind > 0)
            {
                label_name.text += " +" + item.grind;
            }

            // The level and max level appear in the default colour inside gray brackets and slash.
            label_level.text = "[999999]" + string.Format(I2.Loc.ScriptLocalization.item_level, "[[-]" + item.level + "[999999]/" + item.level_max + "][-]");
            // At or above the max level, progress reads 100% with a max marker instead of a ratio.
            if (item.level >= item.level_max)
            {
                label_progress.text = "[999999]" + string.Format(I2.Loc.ScriptLocalization.shop_item_progress, ": [-] 100" + I2.Loc.ScriptLocalization.Get("%") + " (" + I2.Loc.ScriptLocalization.main_maxShort.ToLower() + ".)");
            }
            else
            {
                // Percent of points toward the next level, rounded to two decimals. For example,
                // 150 of 200 gives 75. The division is floating point because 100f comes first, so
                // there is no integer truncation.
                float cecent = ((float)Math.Round((100f * item.points / item.points_next), 2));

                // Rounding can reach 100 below the max level (for example, 9999.9 of 10000), so
                // 99.99 is shown instead to avoid looking complete.
                if (cecent == 100f)
                {
                    cecent = 99.99f;
                }

                label_progress.text = "[999999]" + string.Format(I2.Loc.ScriptLocalization.item_exp, "[-]" + cecent + I2.Loc.ScriptLocalization.Get("%"));
            }

            // rune_id counts from 1 into the sets panel rune sprites. A value of 0 or below hides
            // the rune icon.
            if (item.rune_id > 0)
            {
                icon_rune.sprite2D = sets_panel.Spr_runes[item.rune_id - 1];
                GameCore.Data.GeneralPrefs.SetObjActive(icon_rune.gameObject, true);
            }
            else
            {
                GameCore.Data.GeneralPrefs.SetObjActive(icon_rune.gameObject, false);
            }

            // quality also counts from 1, so it must be at least 1.
            icon_rarity.sprite2D = sets_panel.Spr_quality[item.quality - 1];
            label_rarity.text = GameCore.Tools.StringTools.GetRarityColor_string(item.quality, true) + GameCore.Tools.StringTools.GetRarityString(item.quality) + "[-][616161], " + GameCore.Tools.StringTools.GetItemSlotString(item.slot_id);

            // Integer division gives three equal shown values and drops the remainder. For
            // example, a sum of 100 shows 33 in each.
            label_strength.text = (item.sum_stats / 3).ToString();
            label_health.text = (item.sum_stats / 3).ToString();
            label_defense.text = (item.sum_stats / 3).ToString();

            if (item.rune_bonus > 0)
            {
                label_rune.text = "+" + item.rune_bonus;
            }
            else
            {
                label_rune.text = "0";
            }

            // Each stat shows the on sprite and a "+" prefix when nonzero. This also rewrites
            // label_rune, which was set above.
            SetComponentStat(item.grind, icon_grind, label_grind, Spr_grind[1], Spr_grind[0]);
            SetComponentStat(item.rune_bonus, icon_runes, label_rune, Spr_runes[1], Spr_runes[0]);
            SetComponentStat(item.ore_point, icon_ore, label_mithril, Spr_ore[1], Spr_ore[0]);

            UnityEngine.Debug.Log("blabla    " + item.item_id + "    " + item.slot_id);

            // The icon and its colour are filled from the armor icon pool component on the
            // ActionManager object, by item and slot id.
            GameCore.Common.ActionManager.Instance.GetComponent<GameCore.Tools.Memory.FENNOVO_Armor_icons_pool>().Get_armor_icon_color(icon, item.item_id, item.slot_id, true);
            GameCore.Data.GeneralPrefs.SetObjActive(this.gameObject, true);
        }

        /// <summary>
        /// Each of the four labels must carry TweenScale, TweenColor and TweenValue components.
        /// </summary>
        public void UpStatsMifril(UIShopMain.GrindItem MifStats)
        {
            GameCore.Data.GeneralPrefs.PlayTweenAnimation(label_level.GetComponent<TweenScale>());
            GameCore.Data.GeneralPrefs.PlayTweenAnimation(label_level.GetComponent<TweenColor>());

            GameCore.Data.GeneralPrefs.PlayTweenAnimation(label_strength.GetComponent<TweenScale>());
            GameCore.Data.GeneralPrefs.PlayTweenAnimation(label_strength.GetComponent<TweenColor>());
            GameCore.Data.GeneralPrefs.PlayTweenAnimation(label_defense.GetComponent<TweenScale>());
            GameCore.Data.GeneralPrefs.PlayTweenAnimation(label_defense.GetComponent<TweenColor>());
            GameCore.Data.GeneralPrefs.PlayTweenAnimation(label_health.GetComponent<TweenScale>());
            GameCore.Data.GeneralPrefs.PlayTweenAnimation(label_health.GetComponent<TweenColor>());

            // TweenValue counts the labels up to the new level and to one third of the new stat
            // sum.
            label_level.GetComponent<GameCore.Tools.TweenValue>().Play(MifStats.level);
            label_strength.GetComponent<GameCore.Tools.TweenValue>().Play(MifStats.sum_stats / 3);
            Debug.Log("жир:" + MifStats.sum_stats / 3);
            label_defense.GetComponent<GameCore.Tools.TweenValue>().Play(MifStats.sum_stats / 3);
            label_health.GetComponent<GameCore.Tools.TweenValue>().Play(MifStats.sum_stats / 3);

            // The stored count drops by one but never below zero. With 0 stored, it stays 0.
            int value = PlayerPrefs.GetInt("MifrilCount");
            if (value > 0)
                PlayerPrefs.SetInt("MifrilCount", value - 1);

            // The request is queued whatever the stored count is.
            GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.Shop_mifril, true, 9);

            // The footer label is refreshed from the stored count after the decrement.
            GameCore.Common.ActionManager.Instance.State.GetSceneComponent<UIShopMain>().Footer_Mifril.transform.Find("Labelmif").GetComponent<UILabel>().text = PlayerPrefs.GetInt("MifrilCount").ToString();
        }

        public void Hide()
        {
            GameCore.Data.GeneralPrefs.SetObjActive(this.gameObject, false);
        }

        /// <summary>
        /// For example, a bonus of 0 shows Off and "0", and 3 shows On and "+3".
        /// </summary>
        private void SetComponentStat(int bonus, UI2DSprite Spr2D, UILabel Label, Sprite On, Sprite Off)
        {
            if (bonus == 0)
            {
                Spr2D.sprite2D = Off;
                Label.text = bonus.ToString();
            }
            else
            {
                Spr2D.sprite2D = On;
                Label.text = "+"+bonus.ToString();
            }
        }
    }
}
