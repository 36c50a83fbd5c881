/*
 * Shows eight equipped-item slots on the profile screen. InitOutfits binds each slot GameObject to
 * its item data, sets the icon, rune badge and click handler, and keeps the data in lastData.
 * PressOutfit and UpdateOutfit later work on lastData by slot index or item id. A separate pair of
 * methods slides the left and right line panels in or out with an alpha fade. The last shown pair
 * is remembered so that showing a new pair first hides the previous one.
 */
namespace GameCore.UI.ProfileMain
{
    using GameCore.Common;
    using GameCore.Data;
    using GameCore.Tools.Memory;
    using System;
    using UnityEngine;

    public class UIProfileMain_WearItems : MonoBehaviour
    {
        /// <summary>
        /// Slot objects indexed 0..7. InitOutfits assumes this array and data.item both have at
        /// least eight entries.
        /// </summary>
        public GameObject[] objOutfits = new GameObject[8];
        /// <summary>
        /// Lazily filled from the UIProfileMain instance on first use of inst.
        /// </summary>
        private static UIProfileMain_WearItems instValue;
        [NonSerialized]
        public UIProfileMain_WearItems.PanelData_outfit lastData;
        /// <summary>
        /// The panel pair currently shown by Tween_show_panel, or null after it is hidden; used to
        /// hide the old pair before showing a new one.
        /// </summary>
        private TweenPosition Last_tp_shown1;
        private TweenPosition Last_tp_shown2;
        public TweenPosition tweenLeftLine;
        public TweenPosition tweenRightLine;

        public static UIProfileMain_WearItems inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = UIProfileMain.inst.GetComponent<UIProfileMain_WearItems>();
                }
                return instValue;
            }
        }

        private void PressOutfit(int num)
        {
            Debug.Log("Показываем информацию о слоте: " + num.ToString());
            // Looks up by slot index in lastData, so InitOutfits must have run first.
            UIProfileMain.ItemInfoWindow.ShowItemInfo(this.lastData.item[num]);
        }

        public void HideItemIconsTestParam(bool isHide)
        {
            if (!isHide)
            {
                this.tweenLeftLine.delay = 0f;
                this.tweenRightLine.delay = 0f;
                this.Tween_show_panel(this.tweenLeftLine, this.tweenRightLine);
            }
            else
            {
                this.tweenLeftLine.delay = 0f;
                this.tweenRightLine.delay = 0f;
                this.Tween_hide_panel(this.tweenLeftLine, this.tweenRightLine);
            }
            // Records the state on UIProfileMain after starting the tween, so the flag changes
            // even before the animation ends.
            UIProfileMain.inst.isItemIconsHide = isHide;
        }

        public void InitOutfits(PanelData_outfit data)
        {
            this.lastData = data;
            for (int num = 0; num < 8; num++)
            {
                // When windows are kept open and the info window is showing this same item id, it
                // is refreshed with the new data.
                if (UIProfileMain.inst.is_not_closewindows && (UIProfileMain.ItemInfoWindow.last_shown_item_id == data.item[num].id))
                {
                    UIProfileMain.ItemInfoWindow.ShowItemInfo(data.item[num]);
                }
                // Stores the slot object on the item so UpdateOutfit can reach the rune badge
                // later by item id.
                data.item[num].Obj = this.objOutfits[num];
                if (data.item[num].rune_id > 0)
                {
                    this.objOutfits[num].transform.Find("Rune").GetComponent<UI2DSprite>().sprite2D = IconCollection.GetRuneSprite(data.item[num].rune_id);
                    GeneralPrefs.SetObjActive(this.objOutfits[num].transform.Find("Rune").gameObject, true);
                    this.objOutfits[num].transform.Find("Rune").GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    this.objOutfits[num].transform.Find("Rune").GetComponent<UI2DSprite>().sprite2D = null;
                    this.objOutfits[num].transform.Find("Rune").GetChild(0).gameObject.SetActive(false);
                    GeneralPrefs.SetObjActive(this.objOutfits[num].transform.Find("Rune").gameObject, false);
                }
                this.objOutfits[num].GetComponent<BoxCollider>().enabled = true;
                // The loop variable is shared across iterations, so each click handler captures
                // its own copy of the slot index.
                int pressNum = num;
                // Cleared first so that repeated InitOutfits calls do not stack click handlers on
                // the same button.
                this.objOutfits[num].GetComponent<FENNOVO_Button>().onClick.Clear();
                EventDelegate.Add(this.objOutfits[num].GetComponent<FENNOVO_Button>().onClick, () => {
                    AudioManager.PlaySound(AudioManager.SoundList.WindowOpens);
                    this.PressOutfit(pressNum);
                });
                // Id 0 marks an empty slot: it gets the placeholder sprite and the "null" border
                // color instead of an item image.
                if (data.item[num].id == 0)
                {
                    this.objOutfits[num].GetComponent<UI2DSprite>().sprite2D = UIProfileMain.ColorSpritePrefabCollection.sprItemEmpty;
                    this.objOutfits[num].transform.Find("Rune").GetComponent<UI2DSprite>().sprite2D = null;
                    GeneralPrefs.SetObjActive(this.objOutfits[num].transform.Find("Rune").gameObject, true);
                    this.objOutfits[num].transform.Find("Border").GetComponent<UI2DSprite>().color = UIProfileMain.ColorSpritePrefabCollection.colorNull;
                }
                else
                {
                    UIProfileMain.inst.SetItemImg(this.objOutfits[num].GetComponent<UI2DSprite>(), data.item[num]);
                }
            }
        }

        public void Tween_hide_panel(TweenPosition TP, TweenPosition TP2)
        {
            if (!TP.gameObject.activeSelf)
            {
                TP.gameObject.SetActive(true);
            }
            if (!TP2.gameObject.activeSelf)
            {
                TP2.gameObject.SetActive(true);
            }
            TP.onFinished.Clear();
            TP2.onFinished.Clear();
            // The alpha tweens always come from tweenLeftLine and tweenRightLine, whichever
            // TweenPositions are passed. Their current factors are saved before the hide animation
            // starts and restored afterwards. This way the fade continues from the present opacity
            // instead of jumping to a start value.
            float tweenFactor = this.tweenLeftLine.GetComponent<TweenAlpha>().tweenFactor;
            float num2 = this.tweenRightLine.GetComponent<TweenAlpha>().tweenFactor;
            GeneralPrefs.PlayTweenAnimation_hide(GeneralPrefs.AnimationSpeed.medium, new UITweener[] { TP, this.tweenLeftLine.GetComponent<TweenAlpha>() });
            GeneralPrefs.PlayTweenAnimation_hide(GeneralPrefs.AnimationSpeed.medium, new UITweener[] { TP2, this.tweenRightLine.GetComponent<TweenAlpha>() });
            this.tweenLeftLine.GetComponent<TweenAlpha>().tweenFactor = tweenFactor;
            this.tweenLeftLine.GetComponent<TweenAlpha>().Sample(tweenFactor, false);
            this.tweenRightLine.GetComponent<TweenAlpha>().tweenFactor = num2;
            this.tweenRightLine.GetComponent<TweenAlpha>().Sample(num2, false);

            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);

            // The remembered pair is cleared only if it is the one being hidden, so hiding some
            // other pair leaves it intact.
            if(Last_tp_shown1 == TP)
            {
                Last_tp_shown1 = null;
            }
            if (Last_tp_shown2 == TP2)
            {
                Last_tp_shown2 = null;
            }
        }

        public void Tween_show_panel(TweenPosition TP, TweenPosition TP2)
        {
            // The previous pair is hidden only when both halves are recorded. Showing the pair
            // that is already shown hides it and then shows it again.
            if ((Last_tp_shown1 != null) && (Last_tp_shown2 != null))
            {
                this.Tween_hide_panel(Last_tp_shown1, Last_tp_shown2);
            }
            if (!TP.gameObject.activeSelf)
            {
                TP.gameObject.SetActive(true);
            }
            if (!TP2.gameObject.activeSelf)
            {
                TP2.gameObject.SetActive(true);
            }
            TP.onFinished.Clear();
            TP2.onFinished.Clear();
            GeneralPrefs.PlayTweenAnimation_show(GeneralPrefs.AnimationSpeed.medium, new UITweener[] { TP, this.tweenLeftLine.GetComponent<TweenAlpha>() });
            GeneralPrefs.PlayTweenAnimation_show(GeneralPrefs.AnimationSpeed.medium, new UITweener[] { TP2, this.tweenRightLine.GetComponent<TweenAlpha>() });

            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);

            Last_tp_shown1 = TP;
            Last_tp_shown2 = TP2;
        }

        /// <summary>
        /// Replaces the cached entry for every slot whose item id matches. Only the rune badge is
        /// redrawn here; the item icon is not refreshed.
        /// </summary>
        public void UpdateOutfit(PanelData_item data)
        {
            Debug.LogError("Update OUTFITS");
            for (int num = 0; num < this.lastData.item.Length; num++)
            {
                if (this.lastData.item[num].id == data.id)
                {
                    // The rune sprite is touched only when the rune id actually changed. A rune id
                    // of 0 or less removes it.
                    if (this.lastData.item[num].rune_id != data.rune_id)
                    {
                        if (data.rune_id > 0)
                        {
                            this.lastData.item[num].Obj.transform.Find("Rune").GetComponent<UI2DSprite>().sprite2D = IconCollection.GetRuneSprite(data.rune_id);
                            GeneralPrefs.SetObjActive(this.lastData.item[num].Obj.transform.Find("Rune").gameObject, true);
                        }
                        else
                        {
                            this.lastData.item[num].Obj.transform.Find("Rune").GetComponent<UI2DSprite>().sprite2D = null;
                            GeneralPrefs.SetObjActive(this.lastData.item[num].Obj.transform.Find("Rune").gameObject, false);
                            Debug.Log("=========== NULL RUNE");
                        }
                    }
                    // The incoming data carries no slot object, so the existing one is kept and
                    // moved onto the replacement entry.
                    GameObject obj2 = this.lastData.item[num].Obj;
                    this.lastData.item[num] = data;
                    this.lastData.item[num].Obj = obj2;
                }
            }
        }

        public class PanelData_outfit
        {
            /// <summary>
            /// The array starts with eight null entries; the sender must fill every one before
            /// InitOutfits reads them.
            /// </summary>
            public UIProfileMain_WearItems.PanelData_item[] item = new UIProfileMain_WearItems.PanelData_item[8];
        }

        public class PanelData_item
        {
            public int best;
            public int best_store_id;
            public bool can_equip;
            public bool can_reforge;
            public bool can_trash;
            public int count;
            public int defense;
            public int grind;
            public int health;
            public int id;
            public int item_id;
            public int level;
            public int level_diff;
            public int level_max;
            public string name = string.Empty;
            /// <summary>
            /// The slot object assigned at bind time; not part of the item data itself.
            /// </summary>
            public GameObject Obj;
            public string place_holder = string.Empty;
            public int points;
            public int points_add;
            public int points_next;
            public int quality;
            public int rune_bonus;
            public int rune_id;
            public int ore_point;
            public int slot_id;
            public int strength;
            public int type_id;
            public int sum_stats;
        }
    }
}
