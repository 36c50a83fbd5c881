/*
 * Runs the main menu screen: Set(PanelData) stores a server snapshot in panel_data and pushes it
 * into badges, quest bars, promo buttons and the cooldown buttons owned by the UIBackground scene.
 * Each frame, Update drives a small state machine over LeftPanelStat that slides the talking, menu
 * and clock panels in and out one step at a time through Tween_show_panel and Tween_hide_panel.
 * Most button handlers first dismiss an open tooltip. Otherwise they play a click and queue a
 * request through ActionManager. Cooldown seconds subtract panel_data.last_update from the rounded
 * Time.realtimeSinceStartup, so both values must be measured on that same clock.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.UI.CommonPanel;
using GameCore.UI.Forum;
using GameCore.UI.MarketRating;
using GameCore.UI.Notification;
using GameCore.UI.Social;
using GameCore.UI.Tooltip;
using GameCore.Tests;
using GameCore.Tools.Memory;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace GameCore.UI.MainMenu
{
    /// <summary>
    /// Scene root component for the main menu. Other code reaches the live instance through the
    /// static inst property, which looks it up through ActionManager's state on every call instead
    /// of caching it. As a result, every static helper here depends on the scene component being
    /// present.
    /// </summary>
    public class UIMainMenu : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Dimming backdrop tween that plays together with whichever left panel is shown or hidden.
        /// Tween_show_panel and Tween_hide_panel save its factor before the shared play call and
        /// write it back afterwards, so the backdrop continues from its current value instead of
        /// jumping.
        /// </summary>
        public TweenAlpha Black_back_TA;
        /// <summary>
        /// Clocks_Update compares this with DragonTreasureButton.IsCooldown. The clock panel is
        /// offered only when the two agree: both true or both false.
        /// </summary>
        public bool dragon_OpenCooldown;
        public string NameDragon;
        public const string LocDragon = "Сокровища драконов";
        public Color ColorDragon;
        /// <summary>
        /// Starts as an empty delegate, so OnPanelMoveComplete can invoke it with no subscribers
        /// and no null check. The argument is true when the left panel's tween factor is at or
        /// below 0.01, meaning the panel is back in its closed position.
        /// </summary>
        public static Action<bool> OnLeftPanelMoveComplete = delegate(bool a)
        {
        };
        /// <summary>
        /// Set(PanelData) sets this to true and the parameterless Set() resets it to false, so it
        /// reflects which of the two entry points ran last.
        /// </summary>
        public static bool Is_can_press = false;
        /// <summary>
        /// Latest server snapshot. It is null until the first Set(data) and again after SetNull.
        /// Update and UpdateCooldowns test for null before using it, and Common_set chooses between
        /// its two branches based on it.
        /// </summary>
        private UIMainMenu.PanelData panel_data;
        public GameObject middle_buttons_root;
        public Sprite[] IconsDragon = new Sprite[0];
        public Color[] ColorsDragons = new Color[0];
        public int OpenDoorRank;
        public string OpenDoorName = string.Empty;
        public string OpenDoorAvatar = string.Empty;
        public GameObject Obj_UnreadCount;
        public GameObject Obj_UnreadCount_2;
        public GameObject Obj_QuestsReady;
        public GameObject Obj_DailyQuestsReady;
        public TweenHighlight Obj_Quest_Ready_Highlight;
        public TweenHighlight Obj_DailyQuest_Ready_Highlight;
        public UILabel ClockTxt;
        public UILabel ClockTxtVal;
        /// <summary>
        /// Requested state of the side area, not its current visual state. Handlers only assign
        /// this value, and Update then moves the widgets toward it over several frames, closing
        /// whatever is open before opening the new target.
        /// </summary>
        public UIMainMenu.LeftPanelEnum LeftPanelStat;
        public TweenPosition TP_left_panel;
        public UIShopMain_paging UI_menu_paging;
        public UIScrollView UI_menu_scroll;
        public UITable UI_menu_table;
        public SpringPanel Spring_menu;
        public GameObject MenuWidget;
        public GameObject MenuWidget_settings;
        public GameObject TalknigWidget;
        public List<UIButton> Btn_disabled = new List<UIButton>();
        public List<Transform> Tr_btn_right = new List<Transform>();
        public List<Transform> Tr_btn_TopRight = new List<Transform>();
        /// <summary>
        /// Layout origin for the right-hand column: y = 330. Common_set places the first active
        /// button here.
        /// </summary>
        private Vector3 V3_right_button_start = Vector3.up * 330f;
        /// <summary>
        /// Vertical step between right-hand buttons, -110 on y. Common_set also reuses its y
        /// component as the horizontal step for the top-right row.
        /// </summary>
        private Vector3 V3_right_button_add = Vector3.down * 110f;
        private int l_last_update;
        public UIButton btnNews;
        public UIButton btnDragon;
        public UIButton btnDragonOpen;
        public UIButton btnSale;
        public UILabel labelBtnSale;
        private int newsId;
        public UIButton btnClanAdvert;
        public UIButton Btn_save_player;
        public GameObject Panel_save_player;
        public UIInput Input_name;
        public UIInput Input_pass;
        public UIInput Input_email;
        public GameObject AdminButtonsObject;
        private bool save_men = true;
        private bool save_main_menu_state = true;
        public GameObject Panel_settings_player;
        public UIWidget Widg_logs_switch;
        [Space(5f, order = 0), Header("Переменные для разбудки", order = 1), Space(15f, order = 2)]
        public FennovoTweenActivator clockTweenerActivator;
        public GameObject Obj_clock_button;
        public GameObject Obj_clock_bg_collider;
        public GameObject Obj_clock_light;
        public GameObject Obj_clock_price;
        public UILabel L_clock_price_1;
        public UILabel L_clock_price_2;
        public TweenPosition TP_clock_panel;
        [SerializeField]
        private TweenPosition completedQuestsTween;
        [SerializeField]
        private UIProgressBar questProgressBar;
        [SerializeField]
        private TweenPosition completedDailyQuestsTween;
        [SerializeField]
        private UIProgressBar dailyQuestProgressBar;
        [SerializeField]
        private UILabel dailyQuestModeLabel;
        [SerializeField]
        private GameObject dailyQuestModX2;
        [SerializeField]
        private GameObject dailyQuestModX3;
        /// <summary>
        /// Seconds since the completed-quest badges last replayed their attention tween. Update
        /// resets it to zero every time it passes 60.
        /// </summary>
        private float completedQuestsTimer;
        public UIMainMenu_Wakeup_Panel wakeup_panel;
        private float clock_update_deltatime;
        /// <summary>
        /// Time.time of the last refresh in Common_set. Zero means "never", which forces a refresh
        /// on the first call.
        /// </summary>
        private float V_last_time_shop_check;
        /// <summary>
        /// User id captured at the last refresh. A different Player.user_id forces a refresh even
        /// inside the 60-second window.
        /// </summary>
        private int V_player_id;
        private bool? wakeup_state;
        private bool Is_talking_panel;
        private bool Is_settings_panel;
        /// <summary>
        /// Panel most recently shown by Tween_show_panel. Showing another panel hides this one
        /// first, and hiding it clears this reference.
        /// </summary>
        private TweenPosition Last_tp_shown;
        /// <summary>
        /// Cached the first time Save_switch_gender runs, read from the gender buttons, so the
        /// original sprites survive later reassignments.
        /// </summary>
        private Sprite Spr_man;
        private Sprite Spr_woman;
        [Space(5f, order = 0), Header("Переменные для настройки скролла", order = 1), Space(15f, order = 2)]
        public GameObject Obj_dragSettings;
        public UIInput I_drag_1;
        public UIInput I_drag_2;
        public UIInput I_drag_3;
        public UIInput I_drag_4;
        public UIInput I_drag_5;
        public UIInput I_drag_6;
        /// <summary>
        /// Frames left in which Update re-lays out the side menu table. MainMenu_SetActive sets it
        /// to 2 whenever a menu entry changes visibility, and Update counts it down only while
        /// MenuWidget is active.
        /// </summary>
        private int Is_need_menu_reposition;
        /// <summary>
        /// Resolves the scene's UIMainMenu through ActionManager on every access, so it returns
        /// whatever component the current scene state holds.
        /// </summary>
        public static UIMainMenu inst
        {
            get
            {
                return ActionManager.Instance.State.GetSceneComponent<UIMainMenu>();
            }
        }
        /// <summary>
        /// Opens the promotion window automatically at most once per sale id. The last id handled
        /// is kept in PlayerPrefs under "CheckOpenSaleWindow". For example, once id 7 has been
        /// stored, later calls with 7 return early, while a call with 8 opens the window and stores
        /// 8. Ids of zero or below are ignored.
        /// </summary>
        private static void CheckOpenSaleWindow(int saleIconId)
        {
            if (saleIconId <= 0)
            {
                return;
            }
            if (PlayerPrefs.GetInt("CheckOpenSaleWindow", -1) == saleIconId)
            {
                return;
            }
            PlayerPrefs.SetInt("CheckOpenSaleWindow", saleIconId);
            UI_SalePromotion.FastSet();
            // Clears the "new" marker on the instance's snapshot, so Common_set hides the sale
            // button's notification badge on its next run.
            UIMainMenu.inst.panel_data.isNewSale = false;
        }
        /// <summary>
        /// Exposes the snapshot of the current scene's menu to other screens. It is null before the
        /// first Set(data) and after SetNull.
        /// </summary>
        public static UIMainMenu.PanelData lastPanelData
        {
            get
            {
                return UIMainMenu.inst.panel_data;
            }
        }
        /// <summary>
        /// Sale id 15 takes its own path, queuing a gold chest request through
        /// SalePromotionRequest. Every other id opens the promotion window directly. In both cases
        /// the "new sale" flag is cleared.
        /// </summary>
        public void OnBtnSale()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (this.panel_data.intSaleId == 15)
            {
                ActionManager.RequestAdd(delegate
                {
                    ActionManager.Request<SalePromotionRequest>().SendGoldChest();
                });
            }
            else
            {
                UI_SalePromotion.FastSet();
            }
            this.panel_data.isNewSale = false;
        }
        /// <summary>
        /// Does nothing unless Common_set has copied a positive news id. isNewsTopic chooses
        /// between the topic request and the forum news request. Only panel_data.newsId is zeroed
        /// here, so the button stays visible until Common_set runs again.
        /// </summary>
        public void OnBtnNews()
        {
            if (this.newsId > 0)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                if (this.panel_data.isNewsTopic)
                {
                    ActionManager.RequestAdd(delegate
                    {
                        ActionManager.Request<ForumRequest>().SendTopicNews(this.newsId);
                    });
                }
                else
                {
                    ActionManager.RequestAdd(delegate
                    {
                        ActionManager.Request<ForumRequest>().SendForumNews(this.newsId);
                    });
                }
                this.panel_data.newsId = 0;
            }
        }
        /// <summary>
        /// Hides the sale button by clearing isSale and re-running Common_set, which also re-lays
        /// out the right-hand buttons around the gap.
        /// </summary>
        public void DeactivateSale()
        {
            this.panel_data.isSale = false;
            this.Common_set();
        }
        /// <summary>
        /// The button is hidden right away, while the coroutine that loads and shows the clan
        /// advert scene keeps running on this component.
        /// </summary>
        public void OnBtnClanAdvert()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            base.StartCoroutine(this.OnBtnClanAdvertCorutine());
            this.btnClanAdvert.gameObject.SetActive(false);
        }
        /// <summary>
        /// Starts loading the scene, then polls SceneReady at StateMachine.V_waitfor_scene
        /// intervals. ShowScene is called only after the scene reports ready.
        /// </summary>
        private IEnumerator OnBtnClanAdvertCorutine()
        {
            StateMachine.LoadScene("UIClanAdvert");
            while (!ActionManager.Instance.State.SceneReady("UIClanAdvert"))
            {
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            }
            UIClanAdvert.ShowScene();
            yield break;
        }
        /// <summary>
        /// Queues the dragon reward request and hides the button at once. Clearing isDragonDead
        /// keeps it hidden when Common_set runs again before new data arrives.
        /// </summary>
        public void OnBtnClanDragon()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Debug.Log("ClanDragonReward!!!!!!!!!!!!!!!!!!");
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonReward);
            this.btnDragon.gameObject.SetActive(false);
            this.panel_data.isDragonDead = false;
        }
        /// <summary>
        /// Sends the open-treasury notification request and shows the clan advert panel. Its name,
        /// rank and avatar come from the OpenDoor fields of the current scene's UIMainMenu, which
        /// must be filled before this button is pressed.
        /// </summary>
        public void OnBtnClanDragonOpen()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonOpenNotif);
            UIClanAdvert.Set(new UIClanAdvert.PanelData
            {
                name = ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().OpenDoorName,
                rangId = ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().OpenDoorRank,
                avatar = ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().OpenDoorAvatar,
                title = ScriptLocalization.Get("Наш клан открыл сокровищницу")
            }, true, true, true);
            this.btnDragonOpen.gameObject.SetActive(false);
            this.panel_data.isDragonOpen = false;
        }
        /// <summary>
        /// Opens the wake-up panel with the current snapshot. This is the explicit button path,
        /// separate from the automatic clock display in Clocks_Update.
        /// </summary>
        public void Show_Clocks()
        {
            Log.Write(base.name + ": Abs");
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            this.ShowWakeUpPanel();
        }
        /// <summary>
        /// CancelInvoke drops any pending delayed call of this same method, so an earlier scheduled
        /// hide cannot fire again. The state is reset only if the clock panel is the one currently
        /// requested.
        /// </summary>
        public void Hide_Clocks()
        {
            base.CancelInvoke("Hide_Clocks");
            ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResourcesFade(0.5f);
            if (this.LeftPanelStat == UIMainMenu.LeftPanelEnum.Clocks)
            {
                this.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
            }
        }
        /// <summary>
        /// The wake-up cost is computed from the snapshot and checked with
        /// PaymentVerificator.CanPay. If that check fails, nothing is sent. Otherwise the request
        /// is queued. The cooldown sound plays only when the cost fits within Player.gold, and a
        /// plain click plays otherwise.
        /// </summary>
        public void OnWakeUp_Clock()
        {
            if (!PaymentVerificator.CanPay(this.CalculateWakeUpCost(this.panel_data), 0, 0))
            {
                return;
            }
            ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResourcesFade(0.5f);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_WakeUp);
            if (this.CalculateWakeUpCost(this.panel_data) <= Player.gold)
            {
                AudioManager.PlaySound(AudioManager.SoundList.Cooldown);
            }
            else
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            }
        }
        /// <summary>
        /// Runs every frame from Update and once from Clocks_OnEnable. It shows the wake-up clock
        /// while every relevant activity is on cooldown and retracts it otherwise. It also enables
        /// the background collider only while the clock panel is fully extended.
        /// </summary>
        private void Clocks_Update()
        {
            // Lair, arena and travel must all be cooling down, and the dragon treasure's cooldown
            // state must match dragon_OpenCooldown. For example, if the dragon is off cooldown but
            // dragon_OpenCooldown is true, the clock is not shown.
            if (this.LairButton.IsCooldown && this.ArenaButton.IsCooldown && this.TravelButton.IsCooldown && ((this.DragonTreasureButton.IsCooldown && this.dragon_OpenCooldown) || (!this.DragonTreasureButton.IsCooldown && !this.dragon_OpenCooldown)))
            {
                this.clock_update_deltatime += Time.deltaTime;
                if (!this.clockTweenerActivator.isActive)
                {
                    this.clockTweenerActivator.isActive = true;
                    // The price badge appears once the per-player "wake_up_" counter in
                    // PlayerPrefs exceeds 2. This check runs only on the frame the activator
                    // switches on.
                    bool flag = PlayerPrefs.GetInt("wake_up_" + Player.player_id, 0) > 2;
                    if (this.Obj_clock_price.activeSelf != flag)
                    {
                        this.Obj_clock_price.SetActive(flag);
                    }
                }
                // The clock button fades as its panel slides out. At factor 0.25 its alpha is
                // 0.75, and it is fully hidden once the panel is fully out.
                this.Obj_clock_button.GetComponent<UIWidget>().alpha = 1f - this.TP_clock_panel.tweenFactor;
                // Refreshes the wake-up panel from the snapshot every frame while the condition
                // holds. The second argument is passed as true here, whereas ShowWakeUpPanel uses
                // the one-argument form.
                this.wakeup_panel.Show(this.panel_data, true);
            }
            else
            {
                // When the cooldowns end while the clock panel is the requested state, the request
                // drops back to None with a soft open/close sound.
                if (this.LeftPanelStat == UIMainMenu.LeftPanelEnum.Clocks)
                {
                    AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);
                    this.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
                }
                if (this.clockTweenerActivator.isActive)
                {
                    this.clockTweenerActivator.isActive = false;
                }
                if (this.TP_clock_panel.tweenFactor != 0f)
                {
                    this.TP_clock_panel.PlayReverse();
                }
            }
            // The background collider is active only when the clock panel is fully extended, at a
            // factor of exactly 1. During the slide and when closed, it is off.
            if (this.TP_clock_panel.tweenFactor == 1f)
            {
                if (!this.Obj_clock_bg_collider.activeSelf)
                {
                    this.Obj_clock_bg_collider.SetActive(true);
                }
            }
            else
            {
                if (this.Obj_clock_bg_collider.activeSelf)
                {
                    this.Obj_clock_bg_collider.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Evaluates the clock condition once, then forces the clock panel back to its start pose.
        /// Sample(0) applies that pose immediately instead of on the next tween update.
        /// </summary>
        private void Clocks_OnEnable()
        {
            this.Clocks_Update();
            this.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
            this.TP_clock_panel.ResetToBeginning();
            this.TP_clock_panel.tweenFactor = 0f;
            this.TP_clock_panel.Sample(0f, true);
        }
        /// <summary>
        /// Scales the maximum wake-up price by how much of a 7200-second window is still left on
        /// the longer of the arena and lair cooldowns. For example, with a maximum of 100,
        /// cooldowns of 3600 and 1800, and 600 seconds elapsed since last_update, 3000 seconds
        /// remain, 3000/7200*100 = 41.67, and the ceiling gives 42. Anything that rounds to zero or
        /// below returns 1, so the price is never less than one.
        /// </summary>
        private int CalculateWakeUpCost(UIMainMenu.PanelData data)
        {
            int wakeup_cost_max = data.wakeup_cost_max;
            float num = 7200f;
            int a = Mathf.Max(new int[]
            {
                data.arena_cooldown,
                data.lair_cooldown
            });
            float num2 = (float)a - (float)(Mathf.RoundToInt(Time.realtimeSinceStartup) - data.last_update);
            int num3 = Mathf.CeilToInt(num2 / num * (float)wakeup_cost_max);
            if (num3 <= 0)
            {
                return 1;
            }
            return num3;
        }
        /// <summary>
        /// Each time the menu becomes active, it restores pending payments, hides every side panel
        /// and settings widget, and rewinds the left-panel tween to its from-position. It
        /// re-applies the stored FPS preference without a sound and enables the background's middle
        /// buttons.
        /// </summary>
        private void OnEnable()
        {
            ActionManager.Instance.RestorePayments();
            this.Clocks_OnEnable();
            this.Panel_settings_player.SetActive(false);
            this.MenuWidget.SetActive(false);
            this.TalknigWidget.SetActive(false);
            this.Is_talking_panel = false;
            this.Is_settings_panel = false;
            this.TP_left_panel.tweenFactor = 0f;
            this.TP_left_panel.value = this.TP_left_panel.from;
            int showFps = PlayerPrefs.GetInt("ShowFPS", 0);
            // SettingsShowFPS_bool returns early while a tooltip is shown, so in that case the
            // stored FPS preference is not re-applied on enable.
            this.SettingsShowFPS_bool(showFps == 1, false);
            UIBackground sceneComponent = ActionManager.Instance.State.GetSceneComponent<UIBackground>();
            if (sceneComponent != null)
            {
                sceneComponent.middle_buttons_root.gameObject.SetActive(true);
            }
            this.wakeup_panel.Hide();
            this.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
            this.TP_left_panel.tweenFactor = 0f;
            GeneralPrefs.SetTweensToNull(true, new UITweener[]
            {
                this.TP_left_panel
            });
        }
        /// <summary>
        /// Mirrors OnEnable by hiding the background's middle buttons, and also removes any quest
        /// notification shown over the menu.
        /// </summary>
        private void OnDisable()
        {
            UIBackground sceneComponent = ActionManager.Instance.State.GetSceneComponent<UIBackground>();
            if (sceneComponent != null)
            {
                sceneComponent.middle_buttons_root.gameObject.SetActive(false);
            }
            UINotification.HideQuestNotification();
        }
        /// <summary>
        /// Runs once, after the first OnEnable. In release builds with Deactivate_some_buttons set,
        /// it greys out the listed buttons. It then shows the exit entry only on admin devices and
        /// sets up the menu scroller and paging.
        /// </summary>
        private void Start()
        {
            if (ActionManager.Deactivate_some_buttons && AppplicationData.isReleaseVersion())
            {
                foreach (UIButton current in this.Btn_disabled)
                {
                    current.isEnabled = false;
                    // A button's label is found either directly under it or under a "background"
                    // child. A button with neither keeps full label alpha and is only disabled.
                    if (current.transform.Find("Label") != null)
                    {
                        current.transform.Find("Label").GetComponent<UILabel>().alpha = 0.5f;
                    }
                    else
                    {
                        if (current.transform.Find("background") != null)
                        {
                            current.transform.Find("background").Find("Label").GetComponent<UILabel>().alpha = 0.5f;
                        }
                    }
                }
            }
            Debug.Log("checkAdminDevice:" + AppplicationData.checkAdminDevice);
            if (!AppplicationData.checkAdminDevice)
            {
                this.UI_menu_table.transform.Find("7.Panel_exit").gameObject.SetActive(false);
            }
            else
            {
                this.UI_menu_table.transform.Find("7.Panel_exit").gameObject.SetActive(true);
            }
            this.UI_menu_table.Reposition();
            // ResetPosition is run with the scroll view temporarily enabled, and the previous
            // enabled flag is restored before the child count decides its final state.
            bool enabled = this.UI_menu_scroll.enabled;
            this.UI_menu_scroll.enabled = true;
            this.UI_menu_scroll.ResetPosition();
            this.UI_menu_scroll.enabled = enabled;
            // Fewer than four entries fit without scrolling, so scrolling and paging are turned
            // off. Otherwise there are three entries per page: for example, 7 children give
            // (7-1)/3+1 = 3 pages and 3 children give 1.
            int childCount = this.UI_menu_table.transform.childCount;
            if (childCount < 4)
            {
                this.UI_menu_scroll.enabled = false;
                if (this.UI_menu_paging.gameObject.activeSelf)
                {
                    this.UI_menu_paging.gameObject.SetActive(false);
                }
            }
            else
            {
                this.UI_menu_scroll.enabled = true;
                if (!this.UI_menu_paging.gameObject.activeSelf)
                {
                    this.UI_menu_paging.gameObject.SetActive(true);
                }
                this.UI_menu_paging.SetPaging(this.UI_menu_scroll, (childCount - 1) / 3 + 1);
            }
        }
        /// <summary>
        /// Re-enters the menu using the snapshot already held. It does nothing when no Set(data)
        /// has happened yet. It also queues a MainMenu request, unless one is already in the
        /// request list.
        /// </summary>
        public void Set()
        {
            if (panel_data != null)
            {
                ActionManager.Instance.State.state = StateMachine.GameState.MainMenu;
                this.Common_set();
                if (!ActionManager.CheckRequesttypeInList(ActionManager.RequestTypes.MainMenu))
                {
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
                }
				UIMainMenu.Is_can_press = false;
			}
		}
        /// <summary>
        /// Applies a fresh server snapshot. Every widget is updated from the incoming data before
        /// it is stored in panel_data, and only then does Common_set run, because Common_set reads
        /// the stored field.
        /// </summary>
        public void Set(UIMainMenu.PanelData data)
        {
            GeneralPrefs.SetObjActive(this.UI_menu_table.transform.Find("0.Panel_OtherGames").gameObject, data.isShowOtherGames);
            // The social entry has three variants, and exactly one is active: WithFB outside the
            // Russian region, and WithAll or WithoutOK inside it, depending on the Odnoklassniki
            // flag.
            bool checkActiveStat = UISocialMenu_Odnoklassniki.checkActiveStat;
            GeneralPrefs.SetObjActive(this.UI_menu_table.transform.Find("33.vkontakte/WithFB"), !FENNOVO_Localization.isRussianRegion);
            GeneralPrefs.SetObjActive(this.UI_menu_table.transform.Find("33.vkontakte/WithAll"), FENNOVO_Localization.isRussianRegion && checkActiveStat);
            GeneralPrefs.SetObjActive(this.UI_menu_table.transform.Find("33.vkontakte/WithoutOK"), FENNOVO_Localization.isRussianRegion && !checkActiveStat);
            if (FENNOVO_Localization.isRussianRegion)
            {
                this.UI_menu_table.transform.Find("33.vkontakte/Label").GetComponent<FENNOVO_LocalizeSimple>().key = "Социальные сети";
            }
            else
            {
                this.UI_menu_table.transform.Find("33.vkontakte/Label").GetComponent<FENNOVO_LocalizeSimple>().key = "Социальные сети";
            }
            this.UI_menu_table.transform.Find("33.vkontakte/Label").GetComponent<FENNOVO_LocalizeSimple>().ForcedUpdate();
            UIMainMenu.Is_can_press = true;
            this.l_last_update = data.last_update;
            // Both unread badges show the same count and are hidden at zero. The scale-in tween
            // plays only when the first badge goes from hidden to shown.
            if (data.V_unread_count == 0)
            {
                this.Obj_UnreadCount.SetActive(false);
                this.Obj_UnreadCount_2.SetActive(false);
            }
            else
            {
                if (!this.Obj_UnreadCount.activeSelf)
                {
                    GeneralPrefs.PlayTweenAnimation_show(new UITweener[]
                    {
                        this.Obj_UnreadCount.GetComponent<TweenScale>()
                    });
                }
                this.Obj_UnreadCount.SetActive(true);
                this.Obj_UnreadCount.transform.Find("Label").GetComponent<UILabel>().text = data.V_unread_count.ToString();
                this.Obj_UnreadCount_2.SetActive(true);
                this.Obj_UnreadCount_2.transform.Find("Label").GetComponent<UILabel>().text = data.V_unread_count.ToString();
            }
            // The quest bar shows the completed fraction, for example 3 of 4 gives 0.75. It is
            // hidden when the total is zero, which also avoids dividing by zero.
            if (data.totalQuestsCount > 0)
            {
                this.questProgressBar.gameObject.SetActive(true);
                this.questProgressBar.value = (float)data.completedQuestsCount / (float)data.totalQuestsCount;
            }
            else
            {
                this.questProgressBar.gameObject.SetActive(false);
            }
            // With no quests ready, the badge hides and both its slide and highlight tweens are
            // rewound. Sample(0) puts the highlight visually back at its start before it is
            // disabled.
            if (data.V_quests_ready == 0)
            {
                if (this.Obj_QuestsReady.activeSelf)
                {
                    this.Obj_QuestsReady.SetActive(false);
                }
                this.completedQuestsTween.ResetToBeginning();
                this.Obj_Quest_Ready_Highlight.ResetToBeginning();
                this.Obj_Quest_Ready_Highlight.tweenFactor = 0f;
                this.Obj_Quest_Ready_Highlight.Sample(0f, true);
                this.Obj_Quest_Ready_Highlight.enabled = false;
            }
            else
            {
                if (!this.Obj_QuestsReady.activeSelf)
                {
                    GeneralPrefs.PlayTweenAnimation_show(new UITweener[]
                    {
                        this.Obj_QuestsReady.GetComponent<TweenScale>()
                    });
                    this.Obj_QuestsReady.SetActive(true);
                    this.Obj_Quest_Ready_Highlight.Play();
                }
                else
                {
                    // When the badge is already visible, it is snapped to full scale instead of
                    // replaying the pop-in, so repeated Set calls do not re-animate it.
                    this.Obj_QuestsReady.GetComponent<TweenScale>().tweenFactor = 1f;
                    this.Obj_QuestsReady.transform.localScale = Vector3.one;
                }
                this.Obj_QuestsReady.transform.Find("Label").GetComponent<UILabel>().text = data.V_quests_ready.ToString();
            }
            if (data.dailyQuestTotal > 0)
            {
                this.dailyQuestProgressBar.gameObject.SetActive(true);
                this.dailyQuestProgressBar.value = (float)data.dailyQuestFinished / (float)data.dailyQuestTotal;
            }
            else
            {
                this.dailyQuestProgressBar.gameObject.SetActive(false);
            }
            GeneralPrefs.SetObjActive(this.dailyQuestModeLabel.gameObject, false);
            // The multiplier badge follows dailyQuestMod: 1 or less shows neither badge, 2 shows
            // X2, and any larger value shows X3.
            if (data.dailyQuestMod <= 1)
            {
                GeneralPrefs.SetObjActive(this.dailyQuestModX2.gameObject, false);
                GeneralPrefs.SetObjActive(this.dailyQuestModX3.gameObject, false);
            }
            else
            {
                if (data.dailyQuestMod == 2)
                {
                    GeneralPrefs.SetObjActive(this.dailyQuestModX2.gameObject, true);
                    GeneralPrefs.SetObjActive(this.dailyQuestModX3.gameObject, false);
                }
                else
                {
                    GeneralPrefs.SetObjActive(this.dailyQuestModX2.gameObject, false);
                    GeneralPrefs.SetObjActive(this.dailyQuestModX3.gameObject, true);
                }
            }
            if (data.dailyQuestReward == 0)
            {
                if (this.Obj_DailyQuestsReady.activeSelf)
                {
                    this.Obj_DailyQuestsReady.SetActive(false);
                }
                this.completedDailyQuestsTween.ResetToBeginning();
                this.Obj_DailyQuest_Ready_Highlight.ResetToBeginning();
                this.Obj_DailyQuest_Ready_Highlight.tweenFactor = 0f;
                this.Obj_DailyQuest_Ready_Highlight.Sample(0f, true);
                this.Obj_DailyQuest_Ready_Highlight.enabled = false;
            }
            else
            {
                if (!this.Obj_DailyQuestsReady.activeSelf)
                {
                    GeneralPrefs.PlayTweenAnimation_show(new UITweener[]
                    {
                        this.Obj_DailyQuestsReady.GetComponent<TweenScale>()
                    });
                    this.Obj_DailyQuestsReady.SetActive(true);
                    this.Obj_DailyQuest_Ready_Highlight.Play();
                }
                else
                {
                    this.Obj_DailyQuestsReady.GetComponent<TweenScale>().tweenFactor = 1f;
                    this.Obj_DailyQuestsReady.transform.localScale = Vector3.one;
                }
                this.Obj_DailyQuestsReady.transform.Find("Label").GetComponent<UILabel>().text = data.dailyQuestReward.ToString();
            }
            // The level-up reward is shown from here only while the wake-up panel is closed.
            if (Player.is_level_up && !this.wakeup_panel.gameObject.activeSelf)
            {
                UIReward_v4.inst.SetLevelUpReward();
            }
            // panel_data must be assigned before Common_set, which reads it. The sale check comes
            // last because it clears isNewSale on the instance's stored snapshot.
            this.panel_data = data;
            this.Common_set();
            UINotification.ShowQueuedNotifications(1f);
            UIMainMenu.CheckOpenSaleWindow(data.intSaleId);
        }
        /// <summary>
        /// Shared refresh used by both Set overloads and DeactivateSale. It unblocks the loading
        /// screen, refreshes the cooldown buttons, and toggles the news, sale, save and dragon
        /// buttons from panel_data. It then lays out the active right-hand buttons, prepares the
        /// lair boss, and runs the one-time tutorial on the first showing.
        /// </summary>
        public void Common_set()
        {
            UILoading.inst.UnblockLogin();
            Log.LoadingScreenFinished();
            this.newsId = this.panel_data.newsId;
            ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().CheckNotif();
            if (panel_data != null)
            {
                this.UpdateCooldowns();
                GeneralPrefs.SetObjActive(this.Btn_save_player.gameObject, this.panel_data.is_need_save);
                GeneralPrefs.SetObjActive(this.btnNews.gameObject, this.panel_data.newsId > 0);
                GeneralPrefs.SetObjActive(this.btnSale.gameObject, this.panel_data.isSale);
                if (FENNOVO_Localization.instSetLanguage._Language == "Russian")
                {
                    this.labelBtnSale.spacingX = 1;
                }
                else
                {
                    this.labelBtnSale.spacingX = 1;
                }
                if (this.panel_data.isSale)
                {
                    // The sale icon is assigned only while a sale is active, but the belt offset
                    // is always taken from intSaleId, even when the button is hidden.
                    this.btnSale.GetComponent<UI2DSprite>().sprite2D = IconCollection.GetPromoSaleIcon(this.panel_data.intSaleId);
                }
                this.btnSale.transform.Find("Belt").localPosition = IconCollection.GetPromoSaleIconPos(this.panel_data.intSaleId);
                GeneralPrefs.SetObjActive(this.btnDragon.gameObject, this.panel_data.isDragonDead);
                if (this.panel_data.isDragonOpen)
                {
                    // isDragonOpenId is 1-based: id 1 picks IconsDragon[0]. The id must lie within
                    // the array, which starts out empty.
                    this.btnDragonOpen.GetComponent<UI2DSprite>().sprite2D = this.IconsDragon[this.panel_data.isDragonOpenId - 1];
                }
                GeneralPrefs.SetObjActive(this.btnDragonOpen.gameObject, this.panel_data.isDragonOpen);
                GeneralPrefs.SetObjActive(this.btnSale.transform.Find("BG_notification").gameObject, this.panel_data.isNewSale);
                GeneralPrefs.SetObjActive(this.btnSale.transform.Find("particles").gameObject, this.panel_data.isBlinkSale);
            }
            else
            {
                GeneralPrefs.SetObjActive(this.btnDragon.gameObject, false);
                GeneralPrefs.SetObjActive(this.btnDragonOpen.gameObject, false);
                GeneralPrefs.SetObjActive(this.Btn_save_player.gameObject, false);
                GeneralPrefs.SetObjActive(this.btnNews.gameObject, false);
                GeneralPrefs.SetObjActive(this.btnSale.gameObject, false);
            }
            // The clan advert button depends only on whether UIClanAdvert holds data, not on the
            // snapshot.
            GeneralPrefs.SetObjActive(this.btnClanAdvert.gameObject, UIClanAdvert.isHasData);
            // Only active buttons take a slot, so hidden ones leave no gaps. With the first and
            // third active and the second hidden, they land at y = 330 and y = 220.
            float num = 0f;
            foreach (Transform current in this.Tr_btn_right)
            {
                if (current.gameObject.activeSelf)
                {
                    current.localPosition = this.V3_right_button_start + this.V3_right_button_add * num;
                    num += 1f;
                }
            }
            // The top-right row uses the same origin, but steps sideways by the vertical step and
            // starts at slot 1. Active buttons sit at x = -110, -220 and so on, all at y = 330.
            num = 1f;
            foreach (Transform current2 in this.Tr_btn_TopRight)
            {
                if (current2.gameObject.activeSelf)
                {
                    current2.localPosition = this.V3_right_button_start + Vector3.right * this.V3_right_button_add.y * num;
                    num += 1f;
                }
            }
            FENNOVO_boss_pool.PrepareBossByID(Player.get_lair_id);
            // Refreshes the check stamp when it is unset, older than 60 seconds, or belongs to
            // another user.
            if (this.V_last_time_shop_check == 0f || Time.time - this.V_last_time_shop_check > 60f || Player.user_id != this.V_player_id)
            {
                this.V_last_time_shop_check = Time.time;
                this.V_player_id = Player.user_id;
            }
            // The one-time tutorial runs the first time this snapshot is shown. The flag is then
            // cleared on the stored snapshot, so later refreshes skip it until new data sets it
            // again.
            if (this.panel_data.isFirstTimeShown)
            {
                Debug.Log("Инициируем туториал " + this.panel_data.isFirstTimeShown);
                ActionManager.Instance.Tutorial.V_height_sv = 0f;
                ActionManager.Instance.Tutorial.Init_OneTimeTutorial(2);
                this.panel_data.isFirstTimeShown = false;
            }
            FENNOVO_boss_pool.ReturnBosses(Player.lair_id);
            UIMarketRating.Inst.Init();
        }
        public void panel_reset()
        {
            this.Tween_hide_panel(this.TP_left_panel);
        }
        /// <summary>
        /// Each frame it re-lays out the menu table, updates the clock, and toggles the admin
        /// buttons' visibility. It then advances the left-panel state machine one step, handles the
        /// delayed menu reposition, and every 60 seconds replays the ready-quest tweens.
        /// </summary>
        private void Update()
        {
            if (this.UI_menu_table.gameObject.activeInHierarchy)
            {
                this.UI_menu_table.Reposition();
            }
            this.Clocks_Update();
            // The admin buttons are visible only while the left panel is fully closed and the
            // wake-up panel is inactive. Otherwise their panel alpha is 0.
            this.AdminButtonsObject.GetComponent<UIPanel>().alpha = ((this.TP_left_panel.tweenFactor == 0f && !this.wakeup_panel.gameObject.activeSelf) ? 1f : 0f);
            // Holding Left Ctrl and pressing Escape calls two static Java methods through Unity's
            // Android bridge with the current activity and logs what they return.
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Escape))
            {
                Debug.Log("TestAndroidPlugin");
                AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaClass androidJavaClass2 = new AndroidJavaClass("com.mycomp.jalrivel.OurReceiver");
                Debug.Log(androidJavaClass2.CallStatic<string>("GetProfileEmail", new object[]
				{
					androidJavaObject
				}));
                Debug.Log(androidJavaClass2.CallStatic<string>("ReturnString", new object[0]));
                Debug.Log("TestAndroidPlugin finished");
            }
            // flag lets at most one branch act per frame. Stale panels close first, then the clock
            // retracts, and only when nothing is still moving does the requested panel open. For
            // example, switching from Menu to Talking hides the menu on one frame, deactivates it
            // once the tween reaches 0, and opens the talking panel on a later frame.
            bool flag = true;
            if (flag && this.LeftPanelStat != UIMainMenu.LeftPanelEnum.Talking && this.TalknigWidget.activeSelf)
            {
                // The talking widget is switched off only once the shared tween is back at 0.
                // While it is moving, nothing else proceeds, and a hide is started only from the
                // fully open position.
                if (this.TP_left_panel.tweenFactor == 0f)
                {
                    this.TalknigWidget.SetActive(false);
                }
                else
                {
                    flag = false;
                    if (this.TP_left_panel.tweenFactor == 1f)
                    {
                        this.Tween_hide_panel(this.TP_left_panel);
                    }
                }
            }
            // Closing the menu also fires OnPanelMoveComplete. Because that is called right after
            // the hide starts, its argument is false, since the tween factor is still 1.
            if (flag && this.LeftPanelStat != UIMainMenu.LeftPanelEnum.Menu && this.MenuWidget.activeSelf)
            {
                if (this.TP_left_panel.tweenFactor == 0f)
                {
                    this.MenuWidget.SetActive(false);
                }
                else
                {
                    flag = false;
                    if (this.TP_left_panel.tweenFactor == 1f)
                    {
                        this.Tween_hide_panel(this.TP_left_panel);
                        this.OnPanelMoveComplete();
                    }
                }
            }
            // The clock panel retracts when another state is requested, but only if it is fully
            // extended. While it is partway out, this branch just blocks the opening branch below.
            if (flag && this.LeftPanelStat != UIMainMenu.LeftPanelEnum.Clocks && this.TP_clock_panel.tweenFactor != 0f)
            {
                flag = false;
                if (this.TP_clock_panel.tweenFactor == 1f)
                {
                    this.TP_clock_panel.PlayReverse();
                    AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
                    AudioManager.PlaySound(AudioManager.SoundList.Close);
                }
            }
            // New panels do not open while the game state is Ticket. The requested state stays
            // pending until that state changes.
            if (flag && this.LeftPanelStat != UIMainMenu.LeftPanelEnum.None && ActionManager.Instance.State.state != StateMachine.GameState.Ticket)
            {
                if (this.LeftPanelStat == UIMainMenu.LeftPanelEnum.Talking && this.TP_left_panel.tweenFactor == 0f)
                {
                    if (!this.TalknigWidget.activeSelf)
                    {
                        this.TalknigWidget.SetActive(true);
                    }
                    this.Tween_show_panel(this.TP_left_panel);
                }
                else
                {
                    if (this.LeftPanelStat == UIMainMenu.LeftPanelEnum.Menu && this.TP_left_panel.tweenFactor == 0f)
                    {
                        if (!this.MenuWidget.activeSelf)
                        {
                            this.MenuWidget.SetActive(true);
                        }
                        // The menu's scroll view is reset each time the panel opens, so it always
                        // starts from the top of its content.
                        this.MenuWidget.transform.Find("ScrollView").GetComponent<UIScrollView>().ResetPosition();
                        this.Tween_show_panel(this.TP_left_panel);
                    }
                    else
                    {
                        if (this.LeftPanelStat == UIMainMenu.LeftPanelEnum.Clocks && this.TP_clock_panel.tweenFactor == 0f)
                        {
                            this.TP_clock_panel.PlayForward();
                            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);
                        }
                    }
                }
            }
            // Re-lays out and resets the menu's inner table once per frame until the counter runs
            // out. For example, the 2 set by MainMenu_SetActive gives two passes, so sizes changed
            // on the first frame are caught on the second.
            if (this.Is_need_menu_reposition > 0 && this.MenuWidget.activeSelf)
            {
                this.Is_need_menu_reposition--;
                this.MenuWidget.transform.Find("ScrollView").Find("Table").GetComponent<UITable>().Reposition();
                this.MenuWidget.transform.Find("ScrollView").GetComponent<UIScrollView>().ResetPosition();
            }
            // Every 60 seconds, the ready-quest slide tweens replay for any badge with a pending
            // reward. ResetQuestTimer is then scheduled to rewind the regular quest tween after
            // one tween duration.
            this.completedQuestsTimer += UnityEngine.Time.deltaTime;
            if (this.panel_data != null && this.completedQuestsTimer > 60f)
            {
                this.completedQuestsTimer = 0f;
                if (this.panel_data.V_quests_ready > 0)
                {
                    GeneralPrefs.SetTweensToNull(true, new UITweener[]
                    {
                        this.completedQuestsTween
                    });
                    this.completedQuestsTween.Play();
                }
                if (this.panel_data.dailyQuestReward > 0)
                {
                    GeneralPrefs.SetTweensToNull(true, new UITweener[]
                    {
                        this.completedDailyQuestsTween
                    });
                    this.completedDailyQuestsTween.Play();
                }
                base.Invoke("ResetQuestTimer", this.completedQuestsTween.duration);
            }
        }
        /// <summary>
        /// Invoked by name from Update, so renaming it breaks that scheduled call.
        /// </summary>
        private void ResetQuestTimer()
        {
            this.completedQuestsTween.ResetToBeginning();
        }
        /// <summary>
        /// Pushes cooldown seconds into the background's buttons. Lair and travel come from the
        /// snapshot, while arena and dragon come from Player. The dragon button shows the open
        /// timer when the dragon cooldown is zero or below. The four event buttons always receive
        /// 0.
        /// </summary>
        private void UpdateCooldowns()
        {
            if (this.panel_data == null)
            {
                return;
            }
            this.LairButton.Set(this.panel_data.lair_cooldown);
            this.ArenaButton.Set(Player.cooldownArena);
            this.TravelButton.Set(this.panel_data.travel_cooldown);
            int num = Player.cooldownDragon;
            if (num <= 0)
            {
                num = Player.openDragon;
            }
            this.DragonTreasureButton.Set(num);
            this.PVPButton.Set(0);
            this.FightForThroneButton.Set(0);
            this.InvasionButton.Set(0);
            this.HeroesTournamentButton.Set(0);
        }
        /// <summary>
        /// Compares seconds left against the snapshot's stamp. With value 300, last_update 1000 and
        /// a clock of 1100, 200 seconds remain, so the button is disabled, shows the disabled
        /// sprite and the cooldown label, and the return value is true. The state_disabled sprite
        /// being active at entry marks the button as previously not ready.
        /// </summary>
        private bool SetCooldownState(UIButton button, GameObject Anim, UI2DSprite state_enabled, UI2DSprite state_disabled, UIMainMenu.PanelData data, UIButton button_cooldown, UILabel button_cooldown_value, int value, ref bool ready)
        {
            bool wasReady = true;
            if (state_disabled.gameObject.activeSelf)
            {
                wasReady = false;
            }
            int secondsLeft = value - (Mathf.RoundToInt(Time.realtimeSinceStartup) - data.last_update);
            bool onCooldown = secondsLeft > 0;
            button.isEnabled = !onCooldown;
            if (Anim.activeSelf != !onCooldown)
            {
                Anim.SetActive(!onCooldown);
            }
            if (onCooldown)
            {
                if (!state_disabled.gameObject.activeSelf)
                {
                    state_disabled.gameObject.SetActive(true);
                }
                if (state_enabled.gameObject.activeSelf)
                {
                    state_enabled.gameObject.SetActive(false);
                }
            }
            else
            {
                if (state_disabled.gameObject.activeSelf)
                {
                    state_disabled.gameObject.SetActive(false);
                }
                if (!state_enabled.gameObject.activeSelf)
                {
                    state_enabled.gameObject.SetActive(true);
                }
            }
            if (button_cooldown.gameObject.activeSelf != onCooldown)
            {
                button_cooldown.gameObject.SetActive(onCooldown);
            }
            if (onCooldown)
            {
                button_cooldown_value.text = StringTools.SecondsToCooldown(secondsLeft);
            }
            // ready is only ever set to true, never cleared, so callers can OR the result across
            // several buttons. A button that was disabled on entry and is now at zero or below
            // sets it.
            if (ready || (!wasReady && secondsLeft <= 0))
            {
                ready = true;
            }
            return onCooldown;
        }
        private void SetWakeUpState(bool value)
        {
            bool? flag = this.wakeup_state;
            if ((flag.GetValueOrDefault() != value || flag == null))
            {
            }
        }
        /// <summary>
        /// Toggles the talking panel request between Talking and None. Update does the actual
        /// sliding. A visible tooltip is closed instead, and the state is left alone.
        /// </summary>
        public void ShowHideTalkingPanel()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                AudioManager.PlaySound(AudioManager.SoundList.Close);
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (this.LeftPanelStat == UIMainMenu.LeftPanelEnum.Talking)
            {
                this.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
            }
            else
            {
                this.LeftPanelStat = UIMainMenu.LeftPanelEnum.Talking;
            }
        }
        /// <summary>
        /// Hides the previously shown panel first, so only one slides in at a time. The show
        /// callback list is cleared, so a deactivate-on-finish hook left by an earlier hide cannot
        /// switch the panel off right after it opens.
        /// </summary>
        public void Tween_show_panel(TweenPosition TP)
        {
            Debug.Log("==MAIN MENU==Tween_show_panel(TweenPosition TP)");
            if (this.Last_tp_shown != null)
            {
                this.Tween_hide_panel(this.Last_tp_shown);
            }
            if (!TP.gameObject.activeSelf)
            {
                TP.gameObject.SetActive(true);
            }
            TP.onFinished.Clear();
            float tweenFactor = this.Black_back_TA.tweenFactor;
            GeneralPrefs.PlayTweenAnimation_show(GeneralPrefs.AnimationSpeed.medium, new UITweener[]
            {
                TP,
                this.Black_back_TA
            });
            this.Black_back_TA.tweenFactor = tweenFactor;
            this.Black_back_TA.Sample(tweenFactor, false);
            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);
            this.Last_tp_shown = TP;
        }
        /// <summary>
        /// Activates the panel if needed, so its tween can run. The hide is skipped unless the
        /// panel is at least 90% open: a factor of 0.5 returns without starting anything. This is
        /// why Update starts hides only from factor 1.
        /// </summary>
        public void Tween_hide_panel(TweenPosition TP)
        {
            if (!TP.gameObject.activeSelf)
            {
                TP.gameObject.SetActive(true);
            }
            Debug.Log("AAB = " + TP.tweenFactor);
            if (TP.tweenFactor < 0.9f)
            {
                return;
            }
            TP.onFinished.Clear();
            // The finish hook deactivates the panel object once the hide tween completes.
            // Tween_show_panel clears this hook before the next show.
            EventDelegate.Add(TP.onFinished, delegate
            {
                if (TP.gameObject.activeSelf)
                {
                    TP.gameObject.SetActive(false);
                }
            });
            float tweenFactor = this.Black_back_TA.tweenFactor;
            GeneralPrefs.PlayTweenAnimation_hide(GeneralPrefs.AnimationSpeed.medium, new UITweener[]
            {
                TP,
                this.Black_back_TA
            });
            this.Black_back_TA.tweenFactor = tweenFactor;
            this.Black_back_TA.Sample(tweenFactor, false);
            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.15f);
            // Forgets the panel as the last shown one only when it is that panel, so hiding some
            // other panel leaves the reference intact.
            if (TP == this.Last_tp_shown)
            {
                this.Last_tp_shown = null;
            }
        }
        /// <summary>
        /// Toggles the request between Menu and None. Unlike the other handlers, the click sound
        /// plays before the tooltip check, so it sounds even when the tap only closes a tooltip.
        /// </summary>
        public void ShowHideMenuPanel()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Debug.Log("ShowHideMenuPanel() - вызов боковой панели настроек.");
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                AudioManager.PlaySound(AudioManager.SoundList.Close);
                return;
            }
            if (this.LeftPanelStat == UIMainMenu.LeftPanelEnum.Menu)
            {
                this.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
            }
            else
            {
                this.LeftPanelStat = UIMainMenu.LeftPanelEnum.Menu;
            }
        }
        /// <summary>
        /// Clears the request only for the Menu and Talking states. A Clocks request is left as it
        /// is.
        /// </summary>
        public void HideLeftPanel()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            if (this.LeftPanelStat == UIMainMenu.LeftPanelEnum.Menu)
            {
                this.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
            }
            if (this.LeftPanelStat == UIMainMenu.LeftPanelEnum.Talking)
            {
                this.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
            }
        }
        public void HideSavePlayerPanel()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            this.SavePlayerPanel();
        }
        public void ShowSavePlayerPanel()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            this.SavePlayerPanel();
        }
        /// <summary>
        /// Toggles the save-player panel. Opening it clears the name, password and email fields and
        /// resets the gender choice to male.
        /// </summary>
        private void SavePlayerPanel()
        {
            this.Panel_save_player.SetActive(!this.Panel_save_player.activeSelf);
            if (this.Panel_save_player.activeSelf)
            {
                this.Input_name.value = string.Empty;
                this.Input_pass.value = string.Empty;
                this.Input_email.value = string.Empty;
                this.Save_switch_men();
            }
        }
        /// <summary>
        /// Queues the save request with the gender flag and the name, password and email values
        /// taken at the moment of the tap. PlayerSaved and ShowSaveError are the follow-ups for
        /// success and failure.
        /// </summary>
        public void SaveNewPlayer()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_SavePlayer, this.save_men, new string[]
            {
                Input_name.value,
                Input_pass.value,
                Input_email.value
            });
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        /// <summary>
        /// The click sounds only when the selection actually changes. The sprites are refreshed
        /// either way.
        /// </summary>
        public void Save_switch_men()
        {
            if (!this.save_men)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            }
            this.save_men = true;
            this.Save_switch_gender();
        }
        public void Save_switch_women()
        {
            if (this.save_men)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            }
            this.save_men = false;
            this.Save_switch_gender();
        }
        /// <summary>
        /// The first run caches the original sprites of both gender buttons. The chosen button is
        /// then set to full alpha with its cached sprite as its normal sprite, and the other is
        /// dimmed to 0.5.
        /// </summary>
        private void Save_switch_gender()
        {
            if (this.Spr_man == null)
            {
                this.Spr_man = this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonMEN").GetComponent<UI2DSprite>().sprite2D;
                this.Spr_woman = this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonWOMEN").GetComponent<UI2DSprite>().sprite2D;
            }
            if (this.save_men)
            {
                UI2DSprite menButtonSprite = this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonMEN").GetComponent<UI2DSprite>();
                Sprite sprite2D = this.Spr_man;
                this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonMEN").GetComponent<UIButton>().normalSprite2D = sprite2D;
                menButtonSprite.sprite2D = sprite2D;
                this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonMEN").GetComponent<UI2DSprite>().alpha = 1f;
                this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonWOMEN").GetComponent<UI2DSprite>().alpha = 0.5f;
            }
            else
            {
                this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonMEN").GetComponent<UI2DSprite>().alpha = 0.5f;
                this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonWOMEN").GetComponent<UI2DSprite>().alpha = 1f;
                UI2DSprite womenButtonSprite = this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonWOMEN").GetComponent<UI2DSprite>();
                Sprite sprite2D2 = this.Spr_woman;
                this.Panel_save_player.transform.Find("BG").Find("Gender").Find("ButtonWOMEN").GetComponent<UIButton>().normalSprite2D = sprite2D2;
                womenButtonSprite.sprite2D = sprite2D2;
            }
        }
        /// <summary>
        /// Marks the player as saved and hides both the panel and the save button. Clearing
        /// is_need_save keeps the button hidden on later Common_set calls.
        /// </summary>
        public void PlayerSaved()
        {
            Player.is_saved_player = true;
            this.Panel_save_player.SetActive(false);
            this.Btn_save_player.gameObject.SetActive(false);
            this.panel_data.is_need_save = false;
        }
        /// <summary>
        /// Shows the message as a tooltip anchored to the save panel, 370 units up.
        /// </summary>
        public void ShowSaveError(string msg)
        {
            UITooltip.Show(msg, this.Panel_save_player.transform, 0f, 370f);
        }
        public void ShowHide_MainMenu()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            this.save_main_menu_state = true;
        }
        /// <summary>
        /// Flips the stored preference: 0 becomes shown and 1 becomes hidden, with sound.
        /// </summary>
        public void SettingsShowFPS()
        {
            this.SettingsShowFPS_bool(PlayerPrefs.GetInt("ShowFPS", 0) == 0, true);
        }
        /// <summary>
        /// Stores the choice in PlayerPrefs, toggles the FPS meter and shows or hides the admin
        /// buttons to match. Turning it off also clears the NGUI debug output.
        /// </summary>
        private void SettingsShowFPS_bool(bool is_active, bool is_sound_play)
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            if (is_active)
            {
                PlayerPrefs.SetInt("ShowFPS", 1);
                FPSMeter.Show(true);
                if (!this.AdminButtonsObject.activeSelf)
                {
                    this.AdminButtonsObject.SetActive(true);
                }
            }
            else
            {
                PlayerPrefs.SetInt("ShowFPS", 0);
                FPSMeter.Show(false);
                NGUIDebug.Clear();
                if (this.AdminButtonsObject.activeSelf)
                {
                    this.AdminButtonsObject.SetActive(false);
                }
            }
        }
        public void SettingsGotoScene()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        /// <summary>
        /// Clears Unity's asset cache and then every PlayerPrefs key, including the "CleanCash"
        /// value written just before, and asks on screen for a restart.
        /// </summary>
        public void SettingsClearAssetCash()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            PlayerPrefs.SetInt("CleanCash", 1);
            Caching.CleanCache();
            PlayerPrefs.DeleteAll();
            Log.WriteToScreen("Убедительная просьба перезапустить приложения для полной очистки кэша");
        }
        /// <summary>
        /// Clears the stored session id, then shows an error dialog saying that login and password
        /// will be needed again.
        /// </summary>
        public void SettingsClearCash()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.State.ClearPHPSESSID();
            ActionManager.Instance.ShowError((Transform)null, "PHPSESSID очищен. Потребуется повторный ввод логина и пароля.");
        }
        /// <summary>
        /// Opens a yes/no dialog: "no" only clicks, while "yes" queues the exit request. Pending
        /// local notification data is displayed right after the dialog opens.
        /// </summary>
        public void SettingsExit()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                AudioManager.PlaySound(AudioManager.SoundList.Close);
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Action param_close = delegate
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            };
            Action param_complete = delegate
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_ExitGame);
            };
            ActionManager.Instance.ShowYesNo(ScriptLocalization.dialogs_question_exit, param_close, param_complete, true, false, true, ScriptLocalization.main_no, ScriptLocalization.main_yes);
            PushNotificationService.DisplayLocalNotificationsData();
        }
        /// <summary>
        /// Fills the push-notification debug label with the service's current list, then updates
        /// the label's layout before the scroll view is reset and repositioned.
        /// </summary>
        public void SettingsShowPushNotificationsList()
        {
            UIScrollView component = this.Panel_settings_player.transform.Find("AnchorPushNotifications/PanelPushNotifications").GetComponent<UIScrollView>();
            component.transform.Find("Label").GetComponent<UILabel>().text = PushNotificationService.DebugLocalNotifications();
            component.transform.Find("Label").GetComponent<UILabel>().UpdateNGUIText();
            component.ResetPosition();
            component.UpdatePosition();
        }
        public void ShowHideSettingsPanel()
        {
            this.ShowHideSettingsPanelDelegate();
        }
        /// <summary>
        /// A saved player queues the Settings request type, while an unsaved one sends the
        /// main-settings request under the "MainSettings" key. Either way the menu panel request is
        /// toggled afterwards.
        /// </summary>
        private void ShowHideSettingsPanelDelegate()
        {
            if (Player.is_saved_player)
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Settings);
            }
            else
            {
                ActionManager.RequestAdd(new Action(ActionManager.request_pool_static.GetRequest<UIMainSettingsRequest>().Send), "MainSettings");
            }
            this.ShowHideMenuPanel();
        }
        public void ShowHideSettingsPanel_admin()
        {
            this.ShowHideSettingsPanel_adminDelegate();
        }
        /// <summary>
        /// Toggles the admin settings panel, and the logs switch widget shows full alpha when logs
        /// are displayed and half alpha when they are not.
        /// </summary>
        public void ShowHideSettingsPanel_adminDelegate()
        {
            Log.Write("ShowHideSettingsPanel_admin");
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            this.Panel_settings_player.SetActive(!this.Panel_settings_player.activeSelf);
            this.Widg_logs_switch.alpha = ((!Log.isDisaplyLogs) ? 0.5f : 1f);
        }
        /// <summary>
        /// Flips the global sound flag before playing the click, so turning sound on plays the
        /// click and turning it off does not.
        /// </summary>
        public void SettingsSoundSwitch()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.isEnabled = !AudioManager.isEnabled;
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void SettingsSoundBackgroundSwitch()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.isEnabledBackground = !AudioManager.isEnabledBackground;
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnMailNote()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnNewsNote()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnQuestNote()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnShop()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Main);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnQuestLog()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Quest);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnDailyQuestLog()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.DailyQuest);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnMainMenu()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnProfile()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain);
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnClan()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        /// <summary>
        /// Queues a request for the gold product list instead of opening a screen directly.
        /// </summary>
        public void OnGoldShop()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<GameCore.Net.Gold.GoldProductList>().Send();
            });
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }
        public void OnRest2H()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<Sleep2HRequest>().Send(7190);
            });
        }
        public void OnRest2D()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<Sleep2HRequest>().Send(172800);
            });
        }
        /// <summary>
        /// Both admin buttons use the Admin_100G request type and differ only in the number passed:
        /// 1000 here and 9000000 in OnAddMuchGoldmoney.
        /// </summary>
        public void OnAdd100Goldmoney()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Admin_100G, 1000, new string[0]);
        }
        public void OnAddMuchGoldmoney()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Admin_100G, 9000000, new string[0]);
        }
        public void OnNewGame()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.LoginNewGame);
        }
        /// <summary>
        /// Toggles the scroller tuning panel. Closing it applies the field values first, and
        /// opening it fills the six fields from the background scene's FENNOVO_Scroller.
        /// </summary>
        public void OnShowHide_DragSettings()
        {
            if (this.Obj_dragSettings.activeSelf)
            {
                this.OnDrag_Submit();
                this.Obj_dragSettings.SetActive(false);
            }
            else
            {
                this.Obj_dragSettings.SetActive(true);
                this.I_drag_1.value = ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().sensitivity.ToString();
                this.I_drag_2.value = ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().SpringPower.ToString();
                this.I_drag_3.value = ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().SpringSpeed.ToString();
                this.I_drag_4.value = ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().ShadowMnog.ToString();
                this.I_drag_5.value = ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().inercia_friction.ToString();
                this.I_drag_6.value = ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().min_pos_div.ToString();
            }
        }
        /// <summary>
        /// Parses all six fields with float.Parse, which throws on text that is not a number, and
        /// writes the parsed values into the scroller. The sixth value goes to both min_pos_div and
        /// max_pos_div.
        /// </summary>
        public void OnDrag_Submit()
        {
            ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().sensitivity = float.Parse(this.I_drag_1.value);
            ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().SpringPower = float.Parse(this.I_drag_2.value);
            ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().SpringSpeed = float.Parse(this.I_drag_3.value);
            ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().ShadowMnog = float.Parse(this.I_drag_4.value);
            ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().inercia_friction = float.Parse(this.I_drag_5.value);
            ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().min_pos_div = (ActionManager.Instance.State.GetScene("UIBackground").GetComponent<FENNOVO_Scroller>().max_pos_div = float.Parse(this.I_drag_6.value));
        }
        public void OnChangeSilverMoney()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Admin_Silver);
        }
        public void OnChangeSilverMoney1kk()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Admin_Silver1kk);
        }
        public void OnForum()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.Instance.State.GetSceneComponent<UIForum>().IsClanForum = false;
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.Forum();
        }
        public void OnChat()
        {
            Debug.Log("BTN ON CHAT!!!");
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Chat);
        }
        public void OnMail()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.Mail_main_from_main_screen();
        }
        public void OnBest()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Best);
        }
        public void OnShowGameAbout()
        {
            UICommonDialog.ShowDialogAbouGame();
        }
        public void OnWhoOnline()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.WhoOnline);
        }
        public void OnTickets()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<TicketRequest>().SendTicket(0);
            });
        }
        public void OnOtherGames()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Application.OpenURL(AppplicationData.otherGamesLink);
        }
        public void OnVkontakte()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Log.WriteToScreen("OnVkontakte = PRESSED");
            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<SocialMenuRequest>().SendMain();
            });
        }
        /// <summary>
        /// True when lair, arena and travel are all cooling down. This is the same test as in
        /// Clocks_Update, minus the dragon comparison.
        /// </summary>
        private bool OnWakeUp()
        {
            return this.LairButton.IsCooldown && this.ArenaButton.IsCooldown && this.TravelButton.IsCooldown;
        }
        private void OnWakeUpNo()
        {
        }
        public void OnTestManiken()
        {
            if (UITooltip.IsShown())
            {
                UITooltip.Hide();
                return;
            }
            ActionManager.Instance.TestManiken();
        }
        /// <summary>
        /// This button and the other button properties below read UIBackground through the scene
        /// state on every access, so they depend on the background scene being loaded.
        /// </summary>
        public UIMainMenu_button LairButton
        {
            get
            {
                return ActionManager.Instance.State.GetSceneComponent<UIBackground>().lair_button;
            }
        }
        public UIMainMenu_button ArenaButton
        {
            get
            {
                return ActionManager.Instance.State.GetSceneComponent<UIBackground>().arena_button;
            }
        }
        public UIMainMenu_button TravelButton
        {
            get
            {
                return ActionManager.Instance.State.GetSceneComponent<UIBackground>().travel_button;
            }
        }
        public UIMainMenu_button PVPButton
        {
            get
            {
                return ActionManager.Instance.State.GetSceneComponent<UIBackground>().pvp_button;
            }
        }
        public UIMainMenu_button InvasionButton
        {
            get
            {
                return ActionManager.Instance.State.GetSceneComponent<UIBackground>().invasion_button;
            }
        }
        public UIMainMenu_button DragonTreasureButton
        {
            get
            {
                return ActionManager.Instance.State.GetSceneComponent<UIBackground>().dragon_treasure_button;
            }
        }
        public UIMainMenu_button FightForThroneButton
        {
            get
            {
                return ActionManager.Instance.State.GetSceneComponent<UIBackground>().fight_for_throne_button;
            }
        }
        public UIMainMenu_button HeroesTournamentButton
        {
            get
            {
                return ActionManager.Instance.State.GetSceneComponent<UIBackground>().heroes_tournament_button;
            }
        }
        /// <summary>
        /// Changes visibility only on an actual change. When it does, it arms two frames of menu
        /// re-layout in Update.
        /// </summary>
        private void MainMenu_SetActive(GameObject Obj, bool is_active)
        {
            if (Obj.activeSelf == is_active)
            {
                return;
            }
            Obj.SetActive(is_active);
            this.Is_need_menu_reposition = 2;
        }
        /// <summary>
        /// Reports whether the left panel is closed, with a factor of 0.01 or less counting as
        /// closed, to every OnLeftPanelMoveComplete subscriber.
        /// </summary>
        public void OnPanelMoveComplete()
        {
            Log.WriteToScreen("OnPanelMoveComplete");
            UIMainMenu.OnLeftPanelMoveComplete(this.TP_left_panel.tweenFactor <= 0.01f);
        }
        public void ShowWakeUpPanel()
        {
            Debug.Log(" panel_data.wakeup_cost_max :" + this.panel_data.wakeup_cost_max);
            this.wakeup_panel.Show(this.panel_data);
        }
        /// <summary>
        /// Drops the snapshot. Afterwards Set() does nothing and Update skips the quest timer
        /// replay until Set(data) is called again.
        /// </summary>
        public void SetNull()
        {
            this.panel_data = null;
        }
        /// <summary>
        /// Schedules two local notifications, one after 5 seconds and one after 15 seconds, both of
        /// the MassBAttle type.
        /// </summary>
        public void OnLocalNotification()
        {
            Debug.Log("# НОТИФИКАЦИЯ ЗАРЕГИСТРИРОВАНА");
            Log.WriteToScreen("# 5 and 15 sec");
            PushNotificationService.InitLocalNotification("5 seconds", 5f, 0, "5s", PushNotificationService.pushType.MassBAttle);
            PushNotificationService.InitLocalNotification("15 seconds", 15f, 0, "15s", PushNotificationService.pushType.MassBAttle);
        }
        /// <summary>
        /// Flips on-screen logging, shows the new state through the switch widget's alpha, and
        /// clears existing debug output.
        /// </summary>
        public void OnSwitchDisplayLogs()
        {
            Log.isDisaplyLogs = !Log.isDisaplyLogs;
            this.Widg_logs_switch.alpha = ((!Log.isDisaplyLogs) ? 0.5f : 1f);
            NGUIDebug.Clear();
        }
        /// <summary>
        /// Reports whether the wake-up panel object of the current scene's menu is active.
        /// </summary>
        public static bool isWakeUpActive
        {
            get
            {
                return UIMainMenu.inst.wakeup_panel.gameObject.activeSelf;
            }
        }
        public static void CloseWakeUp()
        {
            UIMainMenu.inst.wakeup_panel.Hide();
        }
        /// <summary>
        /// True whenever any left panel is requested, even if it is still sliding and not yet
        /// visible.
        /// </summary>
        public static bool isSidePanelActive
        {
            get
            {
                return UIMainMenu.inst.LeftPanelStat != UIMainMenu.LeftPanelEnum.None;
            }
        }
        /// <summary>
        /// Only resets the request, and Update then closes whatever is open over the following
        /// frames.
        /// </summary>
        public static void CloseSidePanel()
        {
            UIMainMenu.inst.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
        }
        public void AdminSkipBoss_1()
        {
            this.AdminSkipBoss(1);
        }
        public void AdminSkipBoss_4()
        {
            this.AdminSkipBoss(4);
        }
        public void AdminSkipBoss_16()
        {
            this.AdminSkipBoss(16);
        }
        /// <summary>
        /// Does nothing in release builds. Otherwise it queues a skip-boss request, where count is
        /// captured by the delegate. AdminSkipBoss_1, _4 and _16 pass 1, 4 and 16.
        /// </summary>
        private void AdminSkipBoss(int count)
        {
            if (AppplicationData.isReleaseVersion())
            {
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<GameCore.Net.AdminButtonsRequest>().SendSkipBoss(count);
            });
        }
        /// <summary>
        /// Like AdminSkipBoss, this does nothing in release builds and otherwise queues the lair
        /// boss injure request.
        /// </summary>
        public void AdminInjureBoss()
        {
            if (AppplicationData.isReleaseVersion())
            {
                return;
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<GameCore.Net.AdminButtonsRequest>().SendLairBossInjure();
            });
        }
        /// <summary>
        /// Server snapshot for the menu. Cooldown fields are in seconds relative to last_update,
        /// which is a rounded realtimeSinceStartup stamp. Counts of zero hide their badges.
        /// isDragonOpenId is a 1-based index into IconsDragon.
        /// </summary>
        public class PanelData
        {
            public int lair_cooldown;
            public int arena_cooldown;
            public int travel_cooldown;
            public int dragon_cooldown;
            public int dragon_open;
            public int wakeup_cost;
            public int wakeup_cost_max;
            public string wakeup_message;
            public int note_mail_count;
            public int note_news_count = 0;
            public int note_quest_count;
            public bool is_need_save;
            public int V_quests_ready;
            public int V_unread_count;
            public int last_update;
            public bool isFirstTimeShown;
            public int totalQuestsCount;
            public int completedQuestsCount;
            public int dailyQuestTotal;
            public int dailyQuestFinished;
            public int dailyQuestReward;
            public int dailyQuestMod;
            public int newsId;
            public bool isSale;
            public bool isNewSale;
            public bool isBlinkSale;
            public int intSaleId;
            public bool isDragonDead;
            public bool isDragonOpen;
            public int isDragonOpenId;
			public bool isShowOtherGames;
			public int autoWakeupTimes = -1;
            public bool isNewsTopic = true;
            public string saleName = string.Empty;
        }
        /// <summary>
        /// Side panel states for LeftPanelStat. Talking and Menu share TP_left_panel, and Clocks
        /// uses TP_clock_panel, so at most one left panel can be requested at a time.
        /// </summary>
        public enum LeftPanelEnum
        {
            None,
            Talking,
            Menu,
            Clocks
        }
    }
}
