/*
 * Builds a post-fight or reward result panel and routes the player onward when it closes. Set
 * first destroys the children left under line_root and table_root from the previous call. It then
 * adds a horizontal row of icons under line_root, one every 100 units, and a vertical table of
 * text lines under table_root, 53 units apart. Finally it skins the board, shine, title and
 * decorations for victory or defeat and stores the PanelData. Close plays hide tweens and starts
 * WaitAndClose, which may show a level-up notification first. CloseRewardWindow then reads the
 * stored PanelData, so Set must have run before any close.
 */
namespace GameCore.UI.Fight {
    using GameCore.Common;
    using Data;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Tools;
    using Tools.Memory;
    using UI;
    using UI.Common;
    using UI.Notification;
    using UnityEngine;

    public class UIReward_v2 : MonoBehaviour, UIRootNode
    {
        public UnityEngine.GameObject item_prefab;
        public UnityEngine.GameObject resource_prefab;
        public UnityEngine.GameObject line_prefab;
        public UnityEngine.GameObject line_root;
        public UnityEngine.GameObject table_root;
        public UI2DSprite board;
        public UI2DSprite shine;
        public UI2DSprite title;
        public UILabel title_label;
        public UI2DSprite table_shadow_long;
        public UI2DSprite sprite_gold;
        public UI2DSprite sprite_silver;
        public UI2DSprite sprite_exp;
        public UI2DSprite sprite_diamond;
        public UI2DSprite sprite_params;
        public UI2DSprite sprite_board_victory;
        public UI2DSprite sprite_board_defeat;
        public UI2DSprite sprite_shine_victory;
        public UI2DSprite sprite_shine_defeat;
        public UI2DSprite sprite_title_victory;
        public UI2DSprite sprite_title_defeat;
        public UI2DSprite sprite_shadow_victory;
        public UI2DSprite sprite_shadow_victory_light;
        public UI2DSprite sprite_shadow_defeat;
        public UnityEngine.GameObject decore_side_victory;
        public UnityEngine.GameObject decore_side_defeat;
        public UnityEngine.GameObject decore_bottom_victory;
        public UnityEngine.GameObject decore_bottom_defeat;
        public UnityEngine.GameObject Obj_trophie_decore;
        private const int icon_width = 100;
        /// <summary>
        /// Real-time stamp written by Set and read by Close, so a close press that arrives right
        /// after the panel is filled is ignored.
        /// </summary>
        private float time_last_set;
        private const float timer_close = 2f;
        /// <summary>
        /// The last data passed to Set; CloseRewardWindow reads its type and chapter_id.
        /// </summary>
        private PanelData panel_data;
        /// <summary>
        /// Switched on by Set only for a victory (state true) and off otherwise.
        /// </summary>
        public FENNOVO_anim_particles FENNOVO_particles = new FENNOVO_anim_particles();

        /// <summary>
        /// Uses unscaled real time, so the guard still works when Time.timeScale is changed.
        /// Example: Set at 10.0 s and Close at 10.2 s gives 0.2 &lt; 0.35, so the call is dropped;
        /// Close at 10.4 s proceeds.
        /// </summary>
        public void Close()
        {
            if (Time.realtimeSinceStartup - this.time_last_set < 0.35f)
                return;
            // Hides with the same TweenAlpha/TweenScale pair that OnEnable plays forward.
            GeneralPrefs.PlayTweenAnimation_hide(new UITweener[] { base.gameObject.GetComponent<TweenAlpha>(), base.gameObject.GetComponent<TweenScale>() });
            // Navigation is deferred to the coroutine so that the hide tween can play before the
            // next screen is requested.
            base.StartCoroutine(this.WaitAndClose());
        }

        /// <summary>
        /// Travel and Chest rewards queue no request here. Trophy queues QuestComplete with the
        /// stored chapter_id, and every other type (Lair, Arena, LevelUP) queues MainMenu.
        /// </summary>
        public void CloseRewardWindow()
        {
            if (this.panel_data.type != RewardType.Travel && this.panel_data.type != RewardType.Chest)
            {
                if (this.panel_data.type == RewardType.Trophy)
                {
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.QuestComplete, this.panel_data.chapter_id, new string[0]);
                }
                else
                {
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu, new string[0]);
                }
            }
        }

        /// <summary>
        /// Pairs with OnEnable, releasing the global UISliceTrail block whenever the panel is
        /// hidden or destroyed.
        /// </summary>
        private void OnDisable()
        {
            UISliceTrail.is_blocked_global = false;
        }

        private void OnEnable()
        {
            GeneralPrefs.PlayTweenAnimation_show(new UITweener[] { base.gameObject.GetComponent<TweenAlpha>(), base.gameObject.GetComponent<TweenScale>() });
            // Blocks UISliceTrail globally for as long as this panel is enabled.
            UISliceTrail.is_blocked_global = true;
        }

        public void Set(PanelData data)
        {
            Debug.LogError("НЕИСПОЛЬЗУЕМЫЙ МЕТОД?");
            // The activeSelf checks make SetActive run only when the particles' state actually
            // changes.
            if (data.state)
            {
                if (!this.FENNOVO_particles.gameObject.activeSelf)
                {
                    this.FENNOVO_particles.gameObject.SetActive(true);
                }
            }
            else if (this.FENNOVO_particles.gameObject.activeSelf)
            {
                this.FENNOVO_particles.gameObject.SetActive(false);
            }
            // Feeds the 0.35 s guard in Close.
            this.time_last_set = Time.realtimeSinceStartup;
            List<UnityEngine.GameObject> items = new List<UnityEngine.GameObject>();
            List<UnityEngine.GameObject> lines = new List<UnityEngine.GameObject>();
            // DestroyImmediate removes each child at once, so childCount drops and GetChild(0) is
            // always the next old child. The counter stops the loop after the starting number of
            // children in case a child is not removed.
            int num = this.line_root.transform.childCount;
            while (this.line_root.transform.childCount > 0)
            {
                object[] args = new object[] { this.line_root.transform.GetChild(0).gameObject.name };
                Log.Write("removing {0}", args);
                UnityEngine.Object.DestroyImmediate(this.line_root.transform.GetChild(0).gameObject);
                num--;
                if (num <= 0)
                {
                    Debug.Log("Infinite loop");
                    break;
                }
            }
            num = this.table_root.transform.childCount;
            while (this.table_root.transform.childCount > 0)
            {
                UnityEngine.Object.DestroyImmediate(this.table_root.transform.GetChild(0).gameObject);
                num--;
                if (num <= 0)
                {
                    Debug.Log("Infinite loop");
                    break;
                }
            }
            // The counter caps the loop at 10 items. With 12 items, num reaches 0 after the 10th
            // item and the loop breaks, so items 11 and 12 are not shown.
            if (data.items != null)
            {
                num = 10;
                foreach (ItemData data2 in data.items)
                {
                    // Each item adds one icon to the row and one line to the table, so both lists
                    // grow together.
                    this.AddItem(items, data2);
                    this.AddItemLine(lines, data2, data.state);
                    num--;
                    if (num <= 0)
                    {
                        Debug.Log("Infinite loop");
                        break;
                    }
                }
            }
            // In the trophy layout the only icon besides items is the trophy sprite, and resources
            // appear only as descriptive text lines. Gold shows its bare value, and parameters use
            // a 40-unit icon where the others use 32.
            if (data.type == RewardType.Trophy)
            {
                if (!this.Obj_trophie_decore.activeSelf)
                {
                    this.Obj_trophie_decore.SetActive(true);
                }
                this.Obj_trophie_decore.transform.Find("Label").GetComponent<UILabel>().text = "Уникальная награда:\n" + data.trophy_name;
                // Passes a Sprite, so the overload that enlarges and raises the icon is used.
                this.AddResource(items, ActionManager.Instance.GetComponent<FENNOVO_trophies_collection>().Get_trophie(data.trophy_id));
                if (data.parameters > 0)
                {
                    this.AddResourceLine(lines, this.sprite_params, data.parameters, data.state, "+" + data.parameters.ToString() + " к параметрам", 0x28);
                }
                if (data.gold > 0)
                {
                    this.AddResourceLine(lines, this.sprite_gold, data.gold, data.state);
                }
                if (data.silver > 0)
                {
                    this.AddResourceLine(lines, this.sprite_silver, data.silver, data.state, "+" + data.silver.ToString() + "% к серебру", 0x20);
                }
                if (data.exp > 0)
                {
                    this.AddResourceLine(lines, this.sprite_exp, data.exp, data.state, "+" + data.exp.ToString() + "% к опыту", 0x20);
                }
                if (data.diamonds > 0)
                {
                    string str = "алмаз";
                    // Picks the Russian plural form from the count: 1 gives "алмаз", 2 to 4 give
                    // "алмаза", and 5 or more give "алмазов". For example, 3 diamonds gives "+3
                    // алмаза в день".
                    if ((data.diamonds > 1) && (data.diamonds < 5))
                    {
                        str = "алмаза";
                    }
                    else if (data.diamonds >= 5)
                    {
                        str = "алмазов";
                    }
                    this.AddResourceLine(lines, this.sprite_diamond, data.diamonds, data.state, "+" + data.diamonds.ToString() + " " + str + " в день", 0x20);
                }
            }
            else
            {
                if (this.Obj_trophie_decore.activeSelf)
                {
                    this.Obj_trophie_decore.SetActive(false);
                }
                // Outside the trophy layout, each nonzero resource adds both an icon and a line,
                // always in the order parameters, gold, silver, exp, diamonds.
                if (data.parameters > 0)
                {
                    this.AddResource(items, this.sprite_params);
                    this.AddResourceLine(lines, this.sprite_params, data.parameters, data.state);
                }
                if (data.gold > 0)
                {
                    this.AddResource(items, this.sprite_gold);
                    this.AddResourceLine(lines, this.sprite_gold, data.gold, data.state);
                }
                if (data.silver > 0)
                {
                    this.AddResource(items, this.sprite_silver);
                    this.AddResourceLine(lines, this.sprite_silver, data.silver, data.state);
                }
                if (data.exp > 0)
                {
                    this.AddResource(items, this.sprite_exp);
                    this.AddResourceLine(lines, this.sprite_exp, data.exp, data.state);
                }
                if (data.diamonds > 0)
                {
                    this.AddResource(items, this.sprite_diamond);
                    this.AddResourceLine(lines, this.sprite_diamond, data.diamonds, data.state);
                }
            }
            // Icons sit at x = 100·i inside line_root, so shifting the root by 50 − 50·n centres
            // the row. With n = 3 the root moves to −100, which puts the icons at −100, 0 and 100.
            this.line_root.transform.localPosition = new Vector3(50f - ((items.Count * 100f) / 2f), 0f, 0f);
            // Widens the board by 100 per icon on top of a 160 base; 3 icons give a width of 460.
            this.board.width = 160 + (items.Count * 100);
            this.shine.sprite2D = data.state ? this.sprite_shine_victory.sprite2D : this.sprite_shine_defeat.sprite2D;
            this.board.sprite2D = data.state ? this.sprite_board_victory.sprite2D : this.sprite_board_defeat.sprite2D;
            this.title.sprite2D = data.state ? this.sprite_title_victory.sprite2D : this.sprite_title_defeat.sprite2D;
            this.decore_side_victory.gameObject.SetActive(data.state);
            this.decore_side_defeat.gameObject.SetActive(!data.state);
            this.decore_bottom_victory.gameObject.SetActive(data.state);
            this.decore_bottom_defeat.gameObject.SetActive(!data.state);
            // Only the active bottom decoration is moved below the table. With 3 lines it lands at
            // y = −(165 − 9) = −156.
            UnityEngine.GameObject gameObject = data.state ? this.decore_bottom_victory.gameObject : this.decore_bottom_defeat.gameObject;
            gameObject.transform.localPosition = Vector3.down * ((lines.Count * 55f) - 9f);
            // Trophy and Travel titles ignore state; other types choose their title text by
            // victory or defeat.
            if (data.type == RewardType.Trophy)
            {
                this.title_label.text = "ГЛАВА ЗАВЕРШЕНА";
            }
            else if (data.type == RewardType.Travel)
            {
                this.title_label.text = "ВЫ НАШЛИ:";
            }
            else
            {
                this.title_label.text = data.state ? "ПОБЕДА" : "ВЫ ОТСТУПИЛИ";
            }
            // A victory title is tinted warm yellow (255, 228, 134) and a defeat title is plain
            // white.
            this.title_label.color = data.state ? ((Color)new Color32(0xff, 0xe4, 0x86, 0xff)) : ((Color)new Color32(0xff, 0xff, 0xff, 0xff));
            this.panel_data = data;
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, unlike the real-time guard in Close.
        /// </summary>
        private IEnumerator WaitAndClose()
        {
            yield return new WaitForSeconds(0.25f);
            // On a level-up, the notification is shown first and CloseRewardWindow is registered
            // on its close event, so navigation waits until the player dismisses it.
            if (Player.is_level_up)
            {
                Log.Write("MainMenu LevelUP");
                UINotification.ShowLevelUp(Player.level_up_level, Player.level_up_gold, 0);
                EventDelegate.Add(UINotification.onClose, () => this.CloseRewardWindow());
            }
            else
            {
                this.CloseRewardWindow();
            }
        }

        /// <summary>
        /// Used for icons built from the template sprites. The template's local position is added
        /// to the prefab icon's position, so per-resource offsets set on sprite_gold and the others
        /// carry over. The entry's x is 100 times the number of icons already in the list.
        /// </summary>
        private void AddResource(List<UnityEngine.GameObject> items, UI2DSprite sprite)
        {
            UnityEngine.GameObject entry = NGUITools.AddChild(this.line_root, this.resource_prefab);
            UI2DSprite icon = entry.transform.Find("icon").GetComponent<UI2DSprite>();
            if (icon != null)
            {
                icon.sprite2D = sprite.sprite2D;
                icon.transform.localPosition += sprite.transform.localPosition;
            }
            entry.transform.localPosition = new Vector3(100f * items.Count, 0f, 0f);
            entry.gameObject.SetActive(true);
            items.Add(entry);
        }

        /// <summary>
        /// Used for the trophy icon, which is placed 55 units up and sized 110×110, larger than the
        /// standard row icon.
        /// </summary>
        private void AddResource(List<UnityEngine.GameObject> items, Sprite sprite)
        {
            UnityEngine.GameObject entry = NGUITools.AddChild(this.line_root, this.resource_prefab);
            UI2DSprite icon = entry.transform.Find("icon").GetComponent<UI2DSprite>();
            if (icon != null)
            {
                icon.sprite2D = sprite;
                icon.transform.localPosition = Vector3.up * 55f;
                icon.width = icon.height = 110;
            }
            entry.transform.localPosition = new Vector3(100f * items.Count, 0f, 0f);
            entry.gameObject.SetActive(true);
            items.Add(entry);
        }

        /// <summary>
        /// With no text the label shows the raw number, and the icon is 32 units.
        /// </summary>
        private void AddResourceLine(List<UnityEngine.GameObject> lines, UI2DSprite sprite, int value, bool state)
        {
            this.AddResourceLine(lines, sprite, value, state, null, 0x20);
        }

        /// <summary>
        /// Lines are placed at y = −53·k, where k is the count of lines already added, and at the
        /// prefab's own x.
        /// </summary>
        private void AddResourceLine(List<UnityEngine.GameObject> lines, UI2DSprite sprite, int value, bool state, string text, int size)
        {
            UnityEngine.GameObject item = NGUITools.AddChild(this.table_root, this.line_prefab);
            UI2DSprite component = item.GetComponent<UI2DSprite>();
            if (component != null)
            {
                component.sprite2D = sprite.sprite2D;
                component.width = component.height = size;
            }
            UILabel label = item.transform.Find("value").GetComponent<UILabel>();
            if (label != null)
            {
                if (text == null)
                {
                    label.text = value.ToString();
                }
                else
                {
                    label.text = text;
                }
            }
            component = item.transform.Find("shadow").GetComponent<UI2DSprite>();
            if (component != null)
            {
                // Row parity counts item lines too, because both go into the same list. After two
                // item lines, a gold line is row 2 (even) and gets the darker shadow: alpha 200 on
                // victory or 180 on defeat. Odd rows use the light victory shadow at alpha 160, or
                // the defeat shadow at alpha 120.
                if ((lines.Count % 2) == 0)
                {
                    component.sprite2D = state ? this.sprite_shadow_victory.sprite2D : this.sprite_shadow_defeat.sprite2D;
                    component.color = state ? ((Color)new Color32(0xff, 0xff, 0xff, 0xc8)) : ((Color)new Color32(0xff, 0xff, 0xff, 180));
                }
                else
                {
                    component.sprite2D = state ? this.sprite_shadow_victory_light.sprite2D : this.sprite_shadow_defeat.sprite2D;
                    component.color = state ? ((Color)new Color32(0xff, 0xff, 0xff, 160)) : ((Color)new Color32(0xff, 0xff, 0xff, 120));
                }
            }
            item.transform.localPosition = new Vector3(this.line_prefab.transform.localPosition.x, -53f * lines.Count, 0f);
            item.gameObject.SetActive(true);
            lines.Add(item);
        }

        /// <summary>
        /// The icon comes from the armor icon pool on ActionManager, keyed by item_id and slot_id.
        /// </summary>
        private void AddItem(List<UnityEngine.GameObject> items, ItemData item_data)
        {
            UnityEngine.GameObject entry = NGUITools.AddChild(this.line_root, this.item_prefab);
            UI2DSprite icon = entry.transform.Find("icon").GetComponent<UI2DSprite>();
            if (icon != null)
            {
                ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Get_armor_icon_color(icon, item_data.item_id, item_data.slot_id, false);
            }
            entry.transform.localPosition = new Vector3(100f * items.Count, 0f, 0f);
            entry.gameObject.SetActive(true);
            items.Add(entry);
        }

        /// <summary>
        /// Item lines get their icon from the same pool with slot 0. Their shadow is always the
        /// non-light variant, and its colour is left as the prefab set it.
        /// </summary>
        private void AddItemLine(List<UnityEngine.GameObject> lines, ItemData item_data, bool state)
        {
            UnityEngine.GameObject item = NGUITools.AddChild(this.table_root, this.line_prefab);
            UI2DSprite component = item.GetComponent<UI2DSprite>();
            if (component != null)
            {
                ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Get_armor_icon_color(component, item_data.item_id, 0, true);
            }
            UILabel label = item.transform.Find("value").GetComponent<UILabel>();
            if (label != null)
            {
                label.text = item_data.name;
            }
            component = item.transform.Find("shadow").GetComponent<UI2DSprite>();
            if (component != null)
            {
                component.sprite2D = state ? this.sprite_shadow_victory.sprite2D : this.sprite_shadow_defeat.sprite2D;
            }
            item.transform.localPosition = new Vector3(this.line_prefab.transform.localPosition.x, -53f * lines.Count, 0f);
            item.gameObject.SetActive(true);
            lines.Add(item);
        }

        /// <summary>
        /// Input to Set. In this class, state true selects the victory layout and false the defeat
        /// one, and a resource is shown only when its count is above zero.
        /// </summary>
        public class PanelData
        {
            public List<ItemData> items;
            public int gold;
            public int silver;
            public int exp;
            public int diamonds;
            public int items_trash;
            public int parameters;
            public bool state;
            public int gold_limit_current;
            public int gold_limit_max;
            public int trophy_id;
            public string trophy_name;
            public int chapter_id;
            public RewardType type;
        }

        /// <summary>
        /// This panel reads item_id and slot_id for icons and name for the table label.
        /// </summary>
        public class ItemData
        {
            public int quality;
            public int level;
            public int level_max;
            public int image_id;
            public int item_id;
            public int slot_id;
            public string name;
            public bool best;
        }

        /// <summary>
        /// Selects the title text and trophy layout in Set and the follow-up request in
        /// CloseRewardWindow.
        /// </summary>
        public enum RewardType
        {
            Lair,
            Travel,
            Arena,
            Trophy,
            LevelUP,
            Chest
        }
    }
}
