/*
 * Shows one clan quest entry. Set copies a QuestInfo into the row, clamps progress, and fills the
 * description, icon, timer, buyout text and up to two participant names with status icons.
 * UpdateButtons then picks which button group is visible, and only after that are background
 * height and colors derived, because HasButton reads the buttons' active state. Click handlers
 * queue ClanQuestRequest calls through ActionManager.RequestAdd using the quest's type_id. Cancel
 * and silver buyout first ask for confirmation, and while a tooltip is open a click on them only
 * closes it.
 */
using System;
using UnityEngine;
using GameCore.UI.Tooltip;
using GameCore.Common;
using GameCore.Net;
using I2.Loc;
using GameCore.Tools.Memory;
using GameCore.Tools;

namespace GameCore.UI.ClanQuest
{
    public class UIClanQuest : MonoBehaviour
    {
        /// <summary>
        /// Default tints for the row background and text in the active, not-active and cooldown
        /// states; the cooldown text color also tints the cooldown timer.
        /// </summary>
        [SerializeField]
        private Color32 color_active = new Color32(255, 255, 255, 255);
        [SerializeField]
        private Color32 color_not_active = new Color32(255, 255, 255, 255);
        [SerializeField]
        private Color32 color_on_cooldown = new Color32(191, 191, 191, 191);
        [SerializeField]
        private Color32 color_text_active = new Color32(199, 158, 72, 255);
        [SerializeField]
        private Color32 color_text_not_active = new Color32(171, 171, 171, 255);
        [SerializeField]
        private Color32 color_text_on_cooldown = new Color32(73, 91, 109, 191);
        [SerializeField]
        public UILabel description;
        [SerializeField]
        public UI2DSprite icon;
        [SerializeField]
        public UI2DSprite button_use;
        [SerializeField]
        public UILabel button_use_text;    
        [SerializeField]
        public UI2DSprite button_cancel;
        [SerializeField]
        public UI2DSprite button_reward;
        [SerializeField]
        public GameObject button_get_and_cancel;
        [SerializeField]
        public GameObject button_get_and_buyout;
        [SerializeField]
        public FENNOVOLabel button_buyout_text;
        [SerializeField]
        public UILabel progress;
        [SerializeField]
        public UI2DSprite background;
        [SerializeField]
        public UILabel timer_label;
        [SerializeField]
        public UILabel player_1;
        [SerializeField]
        public UILabel player_2;
        [SerializeField]
        public UI2DSprite player_1_icon;
        [SerializeField]
        public UI2DSprite player_2_icon;
        [SerializeField]
        public UILabel bonus;
        [SerializeField]
        public Sprite status_male_online;
        [SerializeField]
        public Sprite status_male_offline;
        [SerializeField]
        public Sprite status_female_online;
        [SerializeField]
        public Sprite status_female_offline;


        /// <summary>
        /// Extra background height by content level from BackgroundSize: 15 for level 1 and 46 for
        /// level 2.
        /// </summary>
        private readonly int[] dSize = { 0, 15, 46 };

        /// <summary>
        /// Quest shown by this row; Set assigns it, and every property and click handler reads it,
        /// so none of them may run before Set.
        /// </summary>
        UIClanQuestLog_v02.QuestInfo panel_data = null;
        public GameObject progress_indicator_root;
        public GameObject progress_complete_root;
        /// <summary>
        /// The passed info object is modified in place when its count is clamped.
        /// </summary>
        public void Set(UIClanQuestLog_v02.QuestInfo info)
        {
            // Progress never exceeds the goal: a count of 12 with finish 10 is stored and shown as
            // 10/10.
            if (info.count > info.finish)
            {
                info.count = info.finish;
            }

            panel_data = info;

            description.text = info.description;

            icon.sprite2D = IconCollection.GetClanQuestTypeSprite(info.type_id);
            progress.text = string.Format("{0}/{1}", StringTools.CookNumStringShort(info.count), StringTools.CookNumStringShort(info.finish));

            // Exactly one of the progress indicator and the completion marker is visible.
            progress_indicator_root.gameObject.SetActive(!info.can_complete);
            progress_complete_root.gameObject.SetActive(info.can_complete);

            // A running finish timer takes precedence over a cooldown: finish time shows in white,
            // cooldown in the cooldown text color, and with neither the timer is hidden.
            if (info.timeFinish > 0)
            {
                timer_label.text = StringTools.SecondsToCooldown(info.timeFinish);
                timer_label.color = UnityEngine.Color.white;
                timer_label.gameObject.SetActive(true);
            }
            else if (info.timeCoolDown > 0)
            {
                timer_label.text = StringTools.SecondsToCooldown(info.timeCoolDown);
                timer_label.color = color_text_on_cooldown;
                timer_label.gameObject.SetActive(true);
            }
            else
            {
                timer_label.gameObject.SetActive(false);
            }

            // The buyout text is regenerated only when there is a silver price; it puts the
            // shortened price and the silver icon into the localized template.
            if (info.silverPrice > 0)
            {
                var s = string.Format("[center]" + ScriptLocalization.clan_quest_forceFinishShort + "[/center]", "[img=18]/view/image/icons/silver.png[/img] " + StringTools.CookNumStringShort(info.silverPrice));
                Log.Write(s);
                button_buyout_text.GenerateLabelObjects(s);
            }

            // A completable quest hides the timer even if one was set above.
            if (info.can_complete)
            {
                timer_label.gameObject.SetActive(false);
            }

            // The first participant's icon uses the user's online and gender status; the second
            // participant's uses the helper's.
            if (string.IsNullOrEmpty(info.name1))
            {
                player_1.gameObject.SetActive(false);
            }
            else
            {
                player_1.text = info.name1;
                player_1.gameObject.SetActive(true);
                player_1_icon.sprite2D = GetStatusIcon(info.userOnline, info.userGender);
            }

            if (string.IsNullOrEmpty(info.name2))
            {
                player_2.gameObject.SetActive(false);
            }
            else
            {
                player_2.text = info.name2;
                player_2.gameObject.SetActive(true);
                player_2_icon.sprite2D = GetStatusIcon(info.helperOnline, info.helperGender);
            }

            // The bonus marker follows the doubled-bonus flag.
            bonus.gameObject.SetActive(info.bonus_x2);

            
            // Must run before the background sizing: BackgroundSize reads HasButton, which reads
            // the active state that is set here.
            UpdateButtons();
           
            background.height = BackgroundSize;
            background.color = BackgroundColor;
            description.color = TextColor;
        }


        void Awake()
        {

        }

        public void OnComplete()
        {

        }

        /// <summary>
        /// Row height for layout: the widget height plus half the use button's height when any
        /// button is visible, so 150 and a 40-high button give 170.
        /// </summary>
        public int FrameHeight { get { return gameObject.GetComponent<UIWidget>().height + (HasButton ? button_use.height / 2 : 0); } }

        /// <summary>
        /// Base height is 105. A second participant or bonus adds 46; otherwise a first participant
        /// or cooldown adds 15. A visible button adds 34 in those cases and 10 when there is no
        /// extra content. For example, one participant and a button give 105 + 15 + 34 = 154.
        /// </summary>
        int BackgroundSize
        {
            get
            {
                int extra = 0;
                if (!string.IsNullOrEmpty(panel_data.name2) || panel_data.bonus_x2)
                {
                    extra = 2;
                }
                else if (!string.IsNullOrEmpty(panel_data.name1) || panel_data.timeCoolDown > 0)
                {
                    extra = 1;
                }

                if (extra == 0)
                {
                    return 105 + (HasButton ? 10 : 0);
                }
                else
                {
                    return 105 + dSize[extra] + (HasButton ? 34 : 0);
                }
            }
        }

        /// <summary>
        /// Cooldown takes priority; otherwise a quest someone has taken (name1 set) is active, and
        /// any other quest is not active.
        /// </summary>
        Color32 BackgroundColor
        {
            get
            {
                if (panel_data.timeCoolDown > 0)
                {
                    return color_on_cooldown;
                }

                if (!string.IsNullOrEmpty(panel_data.name1))
                {
                    return color_active;
                }

                return color_not_active;
            }
        }

        /// <summary>
        /// Same priority as BackgroundColor, applied to the description text.
        /// </summary>
        Color32 TextColor
        {
            get
            {
                if (panel_data.timeCoolDown > 0)
                {
                    return color_text_on_cooldown;
                }
                if (!string.IsNullOrEmpty(panel_data.name1))
                {
                    return color_text_active;
                }

                return color_text_not_active;
            }
        }

        /// <summary>
        /// True if any of the five button objects is active itself; the parents' state is not
        /// considered.
        /// </summary>
        bool HasButton
        {
            get
            {
                return button_use.gameObject.activeSelf || button_cancel.gameObject.activeSelf || button_reward.gameObject.activeSelf || button_get_and_cancel.activeSelf || button_get_and_buyout.activeSelf;
            }
        }

        /// <summary>
        /// Shows at most one button group, checked in priority order. A done or completable quest
        /// gets only the reward button, and only if can_complete, so 10/10 without can_complete
        /// shows nothing. Otherwise a silver price shows only the buyout group. Otherwise a
        /// removable, cooldown-free quest with no second participant, while the player has no quest
        /// of their own, shows the get-and-cancel group. Failing all of these, the use or cancel
        /// button applies.
        /// </summary>
        void UpdateButtons()
        {
            if (panel_data.can_complete || panel_data.count >= panel_data.finish)
            {
                button_reward.gameObject.SetActive(panel_data.can_complete);
                button_cancel.gameObject.SetActive(false);
                button_use.gameObject.SetActive(false);
                button_get_and_cancel.SetActive(false);
                button_get_and_buyout.SetActive(false);
            }
            else
            {
                if (panel_data.silverPrice > 0)
                {
                    button_reward.gameObject.SetActive(false);
                    button_cancel.gameObject.SetActive(false);
                    button_use.gameObject.SetActive(false);
                    button_get_and_cancel.SetActive(false);
                    button_get_and_buyout.SetActive(true);
                }
                else
                {
                    if (panel_data.can_remove && UIClanQuestLog_v02.PanelData.quest_id_my == 0 && panel_data.timeCoolDown == 0 && string.IsNullOrEmpty(panel_data.name2))
                    {
                        button_reward.gameObject.SetActive(false);
                        button_cancel.gameObject.SetActive(false);
                        button_use.gameObject.SetActive(false);
                        button_get_and_cancel.SetActive(true);
                        button_get_and_buyout.SetActive(false);
                    }
                    else
                    {
                        button_get_and_cancel.SetActive(false);
                        button_get_and_buyout.SetActive(false);
                        // Use is offered when the player has no quest of their own or has
                        // completed it, there is no cooldown, and at least one of the two
                        // participant slots is free.
                        bool bShowUse = (UIClanQuestLog_v02.PanelData.quest_id_my == 0 || UIClanQuestLog_v02.PanelData.quest_id_my_completed) && panel_data.timeCoolDown == 0;
                        bShowUse = bShowUse && ((string.IsNullOrEmpty(panel_data.name1) || string.IsNullOrEmpty(panel_data.name2)));

                        if (bShowUse)
                        {
                            // The start text shows when nobody has taken the quest, and the
                            // startPlus text when only the second slot is free.
                            if (string.IsNullOrEmpty(panel_data.name1))
                            {
                                button_use_text.text = ScriptLocalization.clan_quest_start;
                            }
                            else
                            {
                                button_use_text.text = ScriptLocalization.clan_quest_startPlus;
                            }

                            button_use.gameObject.SetActive(true);
                            button_cancel.gameObject.SetActive(false);
                        }
                        else
                        {
                            // Without the use button, cancel appears only for removable quests.
                            button_use.gameObject.SetActive(false);
                            button_cancel.gameObject.SetActive(panel_data.can_remove);
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// When the static canOnlyHelpTask flag is set, a quest nobody has taken cannot be started:
        /// a tooltip is shown at the use button and no request is sent.
        /// </summary>
        public void OnGet()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);


            if (UIClanQuestLog_v02.canOnlyHelpTask)
            {
                if (panel_data.name1 == null || panel_data.name1.Length < 1)
                {
                    GameCore.UI.Tooltip.UITooltip.Show(ScriptLocalization.Get("Задания клана доступны со звания и выше"), button_use_text.transform, 0f, 100f);
                    return;
                }
            }
            // The pooled request is fetched when the queued action runs, and the action is queued
            // with the "clan_quest" key.
            ActionManager.RequestAdd(() =>
                                         {
                                             ActionManager.request_pool_static.GetRequest<ClanQuestRequest>().SendGetTask(panel_data.type_id);
                                         }, "clan_quest");
        }

        /// <summary>
        /// If a tooltip is open, the click only closes it; otherwise a yes/no dialog asks for
        /// confirmation, and only the yes action queues the remove request.
        /// </summary>
        public void OnCancel()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                AudioManager.PlaySound(AudioManager.SoundList.Close);
            }
            else
            {
                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                Action close = () =>
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                };

                Action ok = () =>
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                    ActionManager.RequestAdd(() =>
                    {
                        ActionManager.request_pool_static.GetRequest<ClanQuestRequest>().
                                    SendRemoveTask(panel_data.type_id);
                    }, "clan_quest");
                };

                ActionManager.Instance.ShowYesNo(ScriptLocalization.clan_quest_exit, close, ok, true, false, true, ScriptLocalization.main_no, ScriptLocalization.main_yes);
            }
        }

        /// <summary>
        /// Queues the reward request directly, without confirmation and without the "clan_quest"
        /// key the other handlers pass.
        /// </summary>
        public void OnReward()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            ActionManager.RequestAdd(() => 
                                        {
                                                 ActionManager.request_pool_static.GetRequest<ClanQuestRequest>().
                                                     SendRewardTask(panel_data.type_id);
                                        }
             );
        }

        /// <summary>
        /// Same tooltip-or-confirm pattern as OnCancel; the dialog shows the full silver price,
        /// while the button text built in Set uses the shortened form.
        /// </summary>
        public void OnSilverBuyDialog()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                AudioManager.PlaySound(AudioManager.SoundList.Close);
            }
            else
            {
                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                Action close = () =>
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                };

                Action ok = () =>
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                    OnSilverBuy();                    
                };

                var text = string.Format("[center]" + ScriptLocalization.clan_quest_forceFinish + "[/center]", "[img=20]/view/image/icons/silver.png[/img] " + panel_data.silverPrice);
                ActionManager.Instance.ShowYesNo(text, close, ok, true, true, true, ScriptLocalization.main_no, ScriptLocalization.main_yes);
            }
        }

        /// <summary>
        /// Unlike the lambdas above, this passes the request method as a delegate, so the pooled
        /// request is fetched at click time, and no quest id is passed.
        /// </summary>
        public void OnSilverBuy()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            ActionManager.RequestAdd(ActionManager.request_pool_static.GetRequest<ClanQuestRequest>().
                                                 SendSilverBuyTast
                                    );
        }

        /// <summary>
        /// A quest with a running finish timer or cooldown gets the admin refresh request; any
        /// other quest gets TestComplete with 100 for its type.
        /// </summary>
        public void OnTestComplete()
        {
            if (panel_data.timeCoolDown > 0 || panel_data.timeFinish > 0)
            {

                ActionManager.RequestAdd(() =>
                {
                    ActionManager.request_pool_static.GetRequest<ClanQuestRequest>().SendRefresh_Admin(panel_data.type_id);
                }, "clan_quest");
            }
            else
            {
                ActionManager.RequestAdd(() =>
                {
                    ActionManager.request_pool_static.GetRequest<ClanQuestRequest>().TestComplete(panel_data.type_id, 100);
                }, "clan_quest");
            }
        }

        /// <summary>
        /// Shows a centered BBCode tooltip with the description and each reward that is set, each
        /// with its icon: gold if positive, silver if positive, and diamonds if the string is
        /// non-empty.
        /// </summary>
        public void OnHint()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            var s = "[center]" +
                panel_data.description + "\n" + ScriptLocalization.main_reward + ":";
            bool bUsed = false;
            if (panel_data.reward_gold > 0)
            {
                if (bUsed)
                {
                    s += "  ";
                }
                s += string.Format("[img=20]/view/image/icons/gold.png[/img] {0}", panel_data.reward_gold);
            }

            if (panel_data.reward_silver > 0)
            {
                s += string.Format(", [img=20]/view/image/icons/silver.png[/img] {0}", panel_data.reward_silver);
            }

            if (panel_data.reward_diamind != null && panel_data.reward_diamind.Length > 0)
            {
                s += ", [img=20]/view/image/icons/diamond.png[/img] " + panel_data.reward_diamind;
            }
            bUsed = true;
            s += "[/center]";
            UITooltip.ShowBBCode(s, false, true);
        }

        /// <summary>
        /// Gender 0 selects the male sprites and any other value the female ones; online picks the
        /// online variant.
        /// </summary>
        Sprite GetStatusIcon(bool online, int gender)
        {
            if (online)
            {
                return gender == 0 ? status_male_online : status_female_online;
            }
            else
            {
                return gender == 0 ? status_male_offline : status_female_offline;
            }
        }
    }
}
