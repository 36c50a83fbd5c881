/*
 * Renders one chapter quest card for UIQuestLog and handles its click. Set fills the text, sizes
 * the card and status counter from the description and goal, picks the icon from type_id and the
 * chapter, and stores the reward amounts. OnComplete queues a QuestComplete request for a complete
 * card, throttled the same way as the daily rows. For an incomplete card it shows a tooltip with
 * the hint and the exp, gold and silver rewards.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Tools;
using GameCore.UI.Tooltip;
using GameCore.Tools.Memory;
using GameCore.Data;

namespace GameCore.UI.QuestLog
{
    public class UIQuest : MonoBehaviour {

        public UILabel description;
        public UILabel status;
        public UILabel status_length;
        public UI2DSprite status_bg;
        public UI2DSprite icon;
        public UIButton button_complete;
        public Sprite Spr_complete;
        public Color C_complete;
        public UI2DSprite Spr_mark_complete;


        [HideInInspector]
        public int id;

        bool is_complete;
        string hint;

        string str_cur_stat;
        string str_global_stat;

        int reward_gold;
        int reward_silver;
        int reward_exp;

        public void Set(UIQuestLog.QuestInfo info, int chapter_id) {
            hint = info.hint;
            
            description.text = info.description;
            UI2DSprite background = GetComponent<UI2DSprite>();
            // The card grows to the description height plus 28 padding; the status branch below
            // then sets the height to 115 or 86 in either case.
            if(description.height + 28 > background.height)
                background.height = description.height + 28;
            
            str_cur_stat = info.current_status.ToString();
            str_global_stat = info.goal_status.ToString();

            // Goals over five digits split onto two lines, centred, in a 75-high status
            // background; shorter goals stay on one line at 42.
            if (str_global_stat.Length > 5)
            {
                status.text = status_length.text = str_cur_stat + "/\n" + str_global_stat;
                status.alignment = NGUIText.Alignment.Center;
                status_bg.height = 75;
                GetComponent<UI2DSprite>().height = 115;
            }
            else
            {
                status.text = status_length.text = str_cur_stat + "/" + str_global_stat;
                status.alignment = NGUIText.Alignment.Right;
                status_bg.height = 42;
                GetComponent<UI2DSprite>().height = 86;

            }
            int vWidthBorder = 42;
            status_bg.width = status_length.width + vWidthBorder;

            id = info.id;

            // Quest id 92 uses type_id 2014 for its icon lookup; this writes into the caller's
            // QuestInfo object.
            if (info.id == 92)
            {
                info.type_id = 2014;
            }

            icon.sprite2D = IconCollection.GetQuestTypeSprite(info.type_id, chapter_id);

            // Only an exact match counts: current 12 with goal 10 stays incomplete here, unlike
            // the daily rows.
            is_complete = info.current_status == info.goal_status;

            GeneralPrefs.SetObjActive(button_complete.gameObject, true);
            
            if (is_complete)
            {
                GetComponent<UI2DSprite>().sprite2D = Spr_complete;
                Spr_mark_complete.gameObject.SetActive(true);
                if(status.gameObject.activeSelf)
                    status.gameObject.SetActive(false);
                description.color = C_complete;

                if (status_bg.gameObject.activeSelf)
                    status_bg.gameObject.SetActive(false);
            }
            else
            {
                if (!status_bg.gameObject.activeSelf)
                    status_bg.gameObject.SetActive(true);
            }

            // The collider spans the widget's width and height with zero depth, so the whole card
            // takes clicks.
            GetComponent<BoxCollider>().size = Vector3.up * GetComponent<UIWidget>().localSize.y + Vector3.right * GetComponent<UIWidget>().localSize.x;
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            // Anchors are refreshed after sizing so description.localSize reflects the new text. A
            // description taller than 80 then raises a card below 115 to 115.
            status_bg.ResetAnchors();
            status_bg.UpdateAnchors();

            description.MarkAsChanged();
            description.ResetAnchors();
            description.UpdateAnchors();
            if (GetComponent<UI2DSprite>().height < 115)
                if (description.localSize.y > 80f)
                    GetComponent<UI2DSprite>().height = 115;

            reward_gold = info.reward_gold;
            reward_silver = info.reward_silver;
            reward_exp = info.reward_exp;
        }

        /// <summary>
        /// Static and separate from UIDailyQuest's copy: after any card sends a request, one second
        /// must pass, and each card also waits 0.75 s between its own requests.
        /// </summary>
        public static float V_last_close_time = 0;
        private float V_time_last_click = 0;
        public void OnComplete() {

            if (UITooltip.IsShown()) {
                UITooltip.Hide();
                return;
            }

            if (Time.time - V_last_close_time > 1f)
            {
                if (is_complete)
                {

                    if (Time.time > V_time_last_click + 0.75f)
                    {
                        V_last_close_time = Time.time;
                        V_time_last_click = Time.time;
                        UIQuestLog.quest_complete = this;
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.QuestComplete, id);
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    }

                }
                else
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                    string msg = "[center]" + hint + "\n" + I2.Loc.ScriptLocalization.main_reward + ":";

                    bool hideComma = false; //чтобы куча запятых в начале не вылезала, когда всего одна награда

                    // Rewards are listed as exp, gold, silver, with two spaces before an entry
                    // that follows another. For example, exp 0, gold 50 and silver 10 give the
                    // gold icon and 50, two spaces, then the silver icon and 10.
                    if (reward_exp > 0)
                    {
                        msg += string.Format("[img=22]/view/image/icons/expirience.png[/img] {0}", reward_exp);
                        hideComma = true;
                    }

                    if (reward_gold > 0)
                    {
                        if (hideComma) msg += "  ";
                        msg += string.Format("[img=22]/view/image/icons/gold.png[/img] {0}", reward_gold);
                        hideComma = true;
                    }

                    if (reward_silver > 0)
                    {
                        if (hideComma) msg += "  ";
                        msg += string.Format("[img=22]/view/image/icons/silver.png[/img] {0}", reward_silver);
                    }
                    msg += "[/center]";
                    UITooltip.ShowBBCode(msg, false, true);
                }
            }
        }
    }
}
