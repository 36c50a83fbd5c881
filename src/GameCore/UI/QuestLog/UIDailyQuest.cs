/*
 * Renders one daily-quest row and handles its clicks. UIDailyQuestsLog creates the row and calls
 * Set with a QuestInfo and the day's remaining seconds. Set picks one of three looks (in progress,
 * complete but not finished, finished), sizes the card and stores the reward for the hint tooltip.
 * A click on a complete row queues a DailyQuestComplete request and records the row in the static
 * UIDailyQuestsLog.quest_complete; an incomplete row shows its hint instead. The silver button
 * opens a yes/no dialog whose confirm path checks the player's silver before queuing an
 * early-finish request, and Update counts the timer down each frame.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.UI.Tooltip;
using System;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.Data;
using GameCore.Net;

namespace GameCore.UI.QuestLog
{
    public class UIDailyQuest : MonoBehaviour {
        
        public UIDailyQuestsLog mainDailyQuestUI;
        public UILabel textLine1;
        public UILabel textLine2;
        public UILabel textLine3;
        public UI2DSprite sprGold;
        public UILabel status;
        public UILabel statusLength;
        public UI2DSprite statusBG;
        public UI2DSprite icon;
        public UI2DSprite sprMarkComplete;
        public Sprite sprComplete;
        public UIButton btnComplete;
        public Shader grayShader; //серая иконка-маркер

        public GameObject BtnSilverPrice;

        string hint;
        int id;
        bool is_complete;
        bool is_deactivated;
        string str_cur_stat;
        string str_global_stat;

        /// <summary>
        /// Seconds shown in timeLeft; Update counts it down and clamps it at zero.
        /// </summary>
        int timeLeftSeconds;
        /// <summary>
        /// Fraction of a second carried between frames, so only whole seconds are subtracted and
        /// the remainder is not lost.
        /// </summary>
        float timeDiv;
        public UILabel timeLeft;

        //награда
        int reward_gold;
        string reward_keys;

        //инфо о самом задании.
        UIDailyQuestsLog.QuestInfo panel_data;

        /// <summary>
        /// Time of this row's last accepted completion click; together with the static
        /// V_last_close_time it throttles repeat requests.
        /// </summary>
        private float V_time_last_click = 0;

        public void Set(UIDailyQuestsLog.QuestInfo info, int tls) {
            panel_data = info;
            timeLeftSeconds = tls;

            id = info.id;
            hint = info.hint;
            textLine1.text = info.description;

            str_cur_stat = info.current_status.ToString();
            // Complete once current meets or exceeds the goal, so 12 of 10 also counts as
            // complete.
            is_complete = info.current_status >= info.goal_status;

            //Выполнен, заявку на завершение этого задания отправлять больше нет смысла - только получить награду

            is_deactivated = info.isFinished;

            // The progress counter shows only while incomplete and the countdown only once
            // complete; the check mark needs complete but not yet finished.
            GeneralPrefs.SetObjActive(status.gameObject, !is_complete);
            GeneralPrefs.SetObjActive(statusBG.gameObject, !is_complete);
            GeneralPrefs.SetObjActive(timeLeft.gameObject, is_complete);
            GeneralPrefs.SetObjActive(sprMarkComplete.gameObject, is_complete && !is_deactivated);

            if (is_complete && !is_deactivated) {
                GetComponent<UI2DSprite>().sprite2D = sprComplete;
            }

            // Mover offset and silver button start from their defaults here; the silver-price
            // branch below raises them again.
            GetComponent<FENNOVO_Scroll_ClonMover>().positionCorrection = Vector3.up * 0f;
            
            GeneralPrefs.SetObjActive(BtnSilverPrice, false);

            // Moves every child except the countdown and textLine3 to y = 0 while keeping x and z;
            // a child at y = -7 gets +7.
            foreach (Transform t2 in transform)
            {
                if (t2.gameObject == timeLeft.gameObject)
                    continue;
                if (t2.gameObject == textLine3.gameObject)
                    continue;
                t2.localPosition += Vector3.up * -t2.localPosition.y;
            }


            if (!is_complete) {

                str_global_stat = info.goal_status.ToString();
                // Long goals wrap. A goal of 1000000 (7 digits) gives "250/" and "1000000" on two
                // lines, centred, with a 75-high background and a 101-high card. A goal of 10
                // gives "5/10" on one line, right-aligned, with a 42-high background and an
                // 86-high card.
                if(str_global_stat.Length > 5)
                {
                    status.text = statusLength.text = str_cur_stat + "/\n" + str_global_stat;
                    status.alignment = NGUIText.Alignment.Center;
                    statusBG.height = 75;
                    GetComponent<UI2DSprite>().height = 101;
                }
                else
                {
                    status.text = statusLength.text = str_cur_stat + "/" + str_global_stat;
                    status.alignment = NGUIText.Alignment.Right;
                    statusBG.height = 42;
                    GetComponent<UI2DSprite>().height = 86;
                }
                int vWidthBorder = 42;
                // statusLength carries the same text as status, so its width plus a 42 border
                // sizes the background around the counter.
                statusBG.width = statusLength.width + vWidthBorder;



                textLine1.color = mainDailyQuestUI.colNormal;

                textLine1.gameObject.SetActive(true);
                textLine2.gameObject.SetActive(false);
                textLine3.gameObject.SetActive(false);

                textLine2.color = mainDailyQuestUI.colGold;
                textLine2.text = "     " + info.gold.ToString();
                GetComponent<UI2DSprite>().color = Color.white;

                // An unfinished quest with a silver price gets a 116-high card, a mover offset of
                // 15 and the silver button. Because every child was zeroed above, the loop puts
                // each of them (again skipping the countdown and textLine3) at exactly y = 15.
                if (info.silverPrice > 0)
                {
                    GetComponent<UI2DSprite>().height = 116;
                    GetComponent<FENNOVO_Scroll_ClonMover>().positionCorrection = Vector3.up * 15f;
                    GeneralPrefs.SetObjActive(BtnSilverPrice);
                    foreach (Transform t in transform)
                    {
                        if (t.gameObject == timeLeft.gameObject)
                            continue;
                        if (t.gameObject == textLine3.gameObject)
                            continue;
                        t.localPosition += Vector3.up * (15f - t.localPosition.y);
                    }
                }
            }
            else {
                Log.Write("q = {0}, is_deactivated = {1}", info.description, is_deactivated);
                // Finished state: the description moves to textLine3 and the colours switch to
                // colDisactive. The card and button are dimmed to 75%, and the icon is drawn with
                // grayShader and a blue tint.
                if (is_deactivated) { //Задание выполнено и одобрено сервером
                    btnComplete.defaultColor = Color.white * 0.75f;
                    btnComplete.pressed = new Color(1f, 0.66f, 0f) * 0.75f;

                    textLine3.text = textLine1.text;
                    textLine1.gameObject.SetActive(false);
                    textLine2.gameObject.SetActive(true);
                    textLine3.gameObject.SetActive(true);

                    textLine3.color = mainDailyQuestUI.colDisactive;
                    textLine2.color = mainDailyQuestUI.colDisactive;
                    timeLeft.color = mainDailyQuestUI.colDisactive;

                    textLine2.text = string.Empty;
                    GetComponent<UI2DSprite>().color = Color.white * 0.75f;
                    GeneralPrefs.SetObjActive(timeLeft.gameObject, true);
                    icon.shader = grayShader;
                    icon.color = new Color(0.75f, 0.75f, 1f);
                }
                else //Задание только выполнено и еще не обработано сервером, но можно получить награду,
                { 
                    btnComplete.defaultColor = Color.white;
                    btnComplete.pressed = new Color(1f, 0.66f, 0f);

                    textLine1.gameObject.SetActive(true);
                    textLine2.gameObject.SetActive(false);
                    textLine3.gameObject.SetActive(false);

                    GeneralPrefs.SetObjActive(btnComplete.gameObject, true);

                    textLine1.color = mainDailyQuestUI.colComplete;
                    textLine2.color = mainDailyQuestUI.colGold;
                    textLine2.text = "     " + info.gold.ToString();
                    GetComponent<UI2DSprite>().color = Color.white;
                    GeneralPrefs.SetObjActive(timeLeft.gameObject, false);
                }
            }

            // Kept for the reward list in the hint tooltip built by OnComplete.
            reward_gold = info.gold;
            reward_keys = info.keys;

            // The icon is looked up from the quest id offset by 1000 with 0 as the second
            // argument, not from type_id.
            icon.sprite2D = IconCollection.GetQuestTypeSprite(info.id + 1000, 0);
        }

        void Awake()
        {
            // The row's own button forwards to OnComplete; the log also adds a forwarding button
            // on the column of each complete row.
            EventDelegate.Add(btnComplete.onClick, () => { OnComplete(); });
        }

        /// <summary>
        /// Static, so shared by every UIDailyQuest: after any row sends a completion request, all
        /// rows ignore completion clicks for one second.
        /// </summary>
        public static float V_last_close_time = 0;
        public void OnComplete() {

            // While a tooltip is open, a click only closes it and does nothing else.
            if (UITooltip.IsShown()) {
                UITooltip.Hide();
                return;
            }

            if(Time.time - V_last_close_time > 1)
            {
                if (is_complete)
                {

                    // Second guard, per row: at most one request every 0.75 s from the same row.
                    if (Time.time > V_time_last_click + 0.75f)
                    {
                        V_last_close_time = Time.time;
                        V_time_last_click = Time.time;
                        UIDailyQuestsLog.quest_complete = this;
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.DailyQuestComplete, id);
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    }

                }
                else
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                    // Incomplete rows show the hint and the reward list. Keys are appended only
                    // after a gold amount, so a quest with keys but no gold lists no reward.
                    string msg = "[center]" + hint + "\n" + I2.Loc.ScriptLocalization.main_reward + ":";

                    bool hideComma = false; //чтобы куча запятых в начале не вылезала, когда всего одна награда

                    if (reward_gold > 0)
                    {
                        if (hideComma) msg += "  ";
                        msg += string.Format("[img=20]/view/image/icons/gold.png[/img] {0}", reward_gold);
                        if (reward_keys != null && reward_keys.Length > 0)
                            msg += ", [img=20]/view/image/icons/keys.png[/img] " + reward_keys;
                        hideComma = true;
                    }

                    msg += "[/center]";
                    UITooltip.ShowBBCode(msg, false, true);
                }
            }
        }

        /// <summary>
        /// A first click closes an open tooltip. Otherwise it opens a yes/no dialog whose "yes"
        /// runs OnSilverBuy and whose "no" only plays a click.
        /// </summary>
        public void OnSilverPrice()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                AudioManager.PlaySound(AudioManager.SoundList.Close);
                return;
            }

            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            Action ankO = delegate
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            };

            Action ankY = delegate
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                OnSilverBuy();
            };

            // The localized text has a {0} slot that receives the silver icon and the price.
            string info = string.Format("[center]" + I2.Loc.ScriptLocalization.clan_quest_forceFinish + "[/center]", "[img=20]/view/image/icons/silver.png[/img] " + panel_data.silverPrice.ToString());

            ActionManager.Instance.ShowYesNo(info, ankO, ankY, true, true, true, I2.Loc.ScriptLocalization.main_no, I2.Loc.ScriptLocalization.main_yes);
        }
        /// <summary>
        /// Compares the price with Player.silver. For example, a price of 50 with 30 silver shows a
        /// tooltip for the missing 20 and sends nothing. Otherwise SendCompleteSilver is queued
        /// through ActionManager.RequestAdd under the "quest_skip_silver" key rather than called
        /// directly.
        /// </summary>
        public void OnSilverBuy()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Debug.LogError("Запрос на закрытие задания");
            
            if (panel_data.silverPrice > GameCore.Data.Player.silver)
            {
                UITooltip.ShowBBCode("[center]" + string.Format(I2.Loc.ScriptLocalization.main_notEnought, "[img=20]/view/image/icons/silver.png[/img]" + (panel_data.silverPrice - GameCore.Data.Player.silver).ToString()) + "[/center]", true, true);
                return;
            }
            ActionManager.RequestAdd(() => { ActionManager.Request<DailyQuestRequest>().SendCompleteSilver(panel_data.id); }, "quest_skip_silver");
        }

		public void Update()
		{
			// Counts down in whole seconds: a timeDiv of 1.3 subtracts 1 and keeps 0.3, and a long
			// frame reaching 2.5 subtracts 2. The label is refreshed every frame, also at zero.
			if (timeLeftSeconds > 0) {
				timeDiv += Time.deltaTime;
				if (timeDiv >= 1) {
					int difSecond = (int)timeDiv;
					timeLeftSeconds -= difSecond;
					if (timeLeftSeconds < 0)
						timeLeftSeconds = 0;
					timeDiv -= difSecond;
				}
			}
			timeLeft.text = string.Format(I2.Loc.ScriptLocalization.quest_daily_startAfter, StringTools.SecondsToCooldown(timeLeftSeconds));


		}

    }
}
