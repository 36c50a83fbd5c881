/*
 * Drives the clan main screen. A ClanInfo, which server responses pass to ShowMainPanel, fills the
 * labels, building buttons, crest and right-hand buttons. Button presses become requests, queued
 * either through ActionManager or through the ClanRequest object in its request pool. The last
 * clan drawn is kept in both clanInfo and panelData, and later handlers read ids, names and rank
 * ids from them, so ShowMainPanel must run before those handlers. A static clanId remembers the
 * clan last shown, so the scroll resets only when a different clan arrives. An info popup and an
 * advert dialog with a smile picker share this component, and CheckShown lets back navigation
 * close the topmost open overlay.
 */
#pragma warning disable
using System;
using UnityEngine;
using GameCore.Common;
using static GameCore.Common.StateMachine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI.Common;
using GameCore.UI.CommonPanel;
using GameCore.UI.Tooltip;
using FENNOVO;
using GameCore.Net;
using GameCore.UI.Forum;
using I2.Loc;
using System.Collections.Generic;
using GameCore.UI.Animations;


namespace GameCore.UI.Clan
{
    /// <summary>
    /// Implements UIRootNode and is exposed to other code through the static inst accessor below.
    /// </summary>
    public class UIClanMain : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Static, so it is shared by all instances. It starts at -1, so the first ShowMainPanel
        /// call sees a mismatch for any clan id other than -1 and resets the scroll.
        /// </summary>
        private static int clanId = -1;
        /// <summary>
        /// Awake disables and hides each of these buttons and skips null entries.
        /// </summary>
        public List<UIButton> listDeactivatedButtons = new List<UIButton>();
        /// <summary>
        /// ShowClanInfo reads this to choose its layout, and OnBuildingClick reads it to decide
        /// whether building clicks send requests. This class never assigns it, so it keeps its
        /// inspector value unless other code changes it.
        /// </summary>
        public bool myClan = true;
        public Color colorBuildNormal;
        public Color colorBuildBonus;

        /// <summary>
        /// Receives the clan link string that ShowMainPanel builds.
        /// </summary>
        [SerializeField]
        private FENNOVO.FENNOVO_CopyLink copyLinkElement;

        /// <summary>
        /// Join-request button. Child 0 of its child 0 holds the button component, and the first
        /// child of that holds the label; UpdateSentAddMe restyles both.
        /// </summary>
        public GameObject AddMePlease;
        public static int otherClanId;

        [SerializeField]
        private UILabel caption;

        [SerializeField]
        private UILabel description;

        [SerializeField]
        private UILabel level;

        [SerializeField]
        private UILabel crystals;

        [SerializeField]
        private UIProgressBar expProgress;

        /// <summary>
        /// ShowMainPanel looks these up by building type, matching each entry of clanInfo.builds to
        /// a button.
        /// </summary>
        [SerializeField]
        private List<UIBuildingButton> buildings;

        /// <summary>
        /// ShowClanInfo fills these info popup labels; L_info_clan_lang is instead set by
        /// ShowMainPanel and SwitchLang.
        /// </summary>
        public UILabel L_info_clan_name;
        public UILabel L_info_clan_level;
        public UILabel L_info_clan_lang;
        public UILabel L_info_clan_date_added;
        public UILabel L_info_clan_exp;
        public UILabel L_info_clan_gold;
        public UILabel L_info_clan_silver;
        public UILabel L_info_clan_link;
        public UIButton leaveButton;
        public Sprite[] buttons_sprites;
        public Color32[] buttons_color;

        /// <summary>
        /// Shown only when myClan is true.
        /// </summary>
        public GameObject infoResources;

        public bool IsAddRequest;

        /// <summary>
        /// Info popup. ShowClanInfo opens it, and HideClanInfo, OnDisable and CheckShown close it.
        /// </summary>
        public GameObject obj_pannel_clan_info;
        public TweenScale obj_pannel_clan_info_TS;
        /// <summary>
        /// After resetPositions, its listHeight sets the height of clanInfoBoard in ShowClanInfo.
        /// </summary>
        public UIObjectList buttonList;
        public UI2DSprite clanInfoBoard;
        public GameObject headerWithBackButton;
        public GameObject clanInfoStatsButton;
        public GameObject clanInfoMembersButton;
        public GameObject clanInfoNewMembersButton;
        public GameObject ClanInfoHistoryButton;
        public GameObject questButton;
        public UI2DSprite questButtonSprite;

        static UIClanMain instValue;
        /// <summary>
        /// Cached lazily. The first read asks the current state for the scene component, and later
        /// reads reuse it. Unity's overloaded null check also treats a destroyed component as null,
        /// so a destroyed or missing instance is looked up again on the next read.
        /// </summary>
        public static UIClanMain inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIClanMain>();
                }
                return instValue;
            }
        }

        UIClanBonusPanel bonusPanel;

        /// <summary>
        /// Reports whether a clan overlay is open, checking in this order: history, then stats,
        /// then the advert dialog over the info popup, then the info popup itself. With isClose
        /// true it closes only the first match. For example, with the advert dialog open inside the
        /// info popup, the first call closes the dialog and returns true, the second closes the
        /// popup and returns true, and the third returns false.
        /// </summary>
        public static bool CheckShown(bool isClose)
        {
            if (UIClanHistory.inst.gameObject.activeSelf)
            {
                if (isClose)
                {
                    UIClanHistory.inst.OnClose();
                }
                return true;
            }

            if (UIClanStats.inst.gameObject.activeSelf)
            {
                if (isClose)
                {
                    UIClanStats.inst.OnClose();
                }
                return true;
            }

            // The advert dialog counts only while the main screen and the info popup are both
            // active; an active main screen with no popup falls through to false.
            if (inst.gameObject.activeSelf)
            {
                if (inst.obj_pannel_clan_info.activeSelf)
                {
                    if (inst.setAdvertDialog.activeSelf)
                    {
                        if (isClose)
                        {
                            GeneralPrefs.SetObjActive(inst.setAdvertDialog, false);
                        }
                        return true;
                    }

                    if (isClose)
                    {
                        GeneralPrefs.SetObjActive(inst.obj_pannel_clan_info, false);
                    }
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Delegates to Awake_script so that other code can run the same button hiding again.
        /// </summary>
        void Awake()
        {
            Awake_script();
        }


        /// <summary>
        /// Re-running this has the same effect each time, because it only ever sets the listed
        /// buttons to disabled and inactive.
        /// </summary>
        public void Awake_script()
        {
            foreach (var item in listDeactivatedButtons)
            {
                if (item != null)
                {
                    item.isEnabled = false;
                    item.gameObject.SetActive(false);
                }
            }
        }

        public void resetPosition()
        {
            // Expects an FENNOVO_Scroller on the same GameObject.
            gameObject.GetComponent<FENNOVO_Scroller>().resetPosition();
        }

        UIClanBuildingPanel buildingPanel;

        /// <summary>
        /// These badges are toggled in ShowMainPanel from the chatnewmessage and clanquestreward
        /// flags.
        /// </summary>
        public GameObject chatNewMessage;
        public GameObject clanNewReward;

        public GameObject chatButton;
        /// <summary>
        /// ShowMainPanel toggles the buttons in this table, then repositions it and moves it for
        /// own or other clans.
        /// </summary>
        public UITable rightButtonsTable;



        /// <summary>
        /// The static events of the child panels are subscribed only while this component is
        /// enabled. OnDisable removes the same three handlers, so a disabled or destroyed screen is
        /// not called through them.
        /// </summary>
        private void OnEnable()
        {
            UIClanChildPanel.OnClose += OnCloseChild;
            UIClanBonusPanel.OnBuildClick += OnBuild;
            UIClanBonusPanel.OnBonusClick += OnBonus;
        }

        private void OnDisable()
        {
            UIClanChildPanel.OnClose -= OnCloseChild;
            UIClanBonusPanel.OnBuildClick -= OnBuild;
            UIClanBonusPanel.OnBonusClick -= OnBonus;
            // Disabling the screen also closes the info popup, so it is not still open the next
            // time the screen appears.
            HideClanInfo();
        }

        /// <summary>
        /// When any child panel closes, a fresh request for the player's own clan is sent instead
        /// of redrawing the cached data.
        /// </summary>
        private void OnCloseChild(UIClanChildPanel child)
        {
            OnShowMainPanel();
        }

        public void CloseAllChildren()
        {
            if (bonusPanel != null) bonusPanel.Close();
            if (buildingPanel != null) buildingPanel.Close();
        }

        /// <summary>
        /// Draws the cached panelData at once if it exists. If panelData is null, it only queues a
        /// Clan request and returns, without changing state. When the cached clan is the player's
        /// own, a Clan request is still queued after drawing, so the data is refreshed.
        /// </summary>
        public void ShowMainPanelCash()
        {
            if (panelData == null)
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
                return;
            }
            ActionManager.Instance.State.state = GameState.Clan;
            ShowMainPanel(panelData);
            if (panelData.id == Player.clan_id)
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
            }
        }

        public ClanInfo clanInfo;
        public UI2DSprite clanGerbIMG;
        public UI2DSprite clanInfoGerb;
        public GameObject clanAdvertButton;

        /// <summary>
        /// Вызывается при нажатии на кнопку "Возьми меня пожалуйста!"
        /// </summary>
        public void OnPressAddMePlease()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            if (!clanInfo.sentInvite)
            {
                Debug.Log("RequestTypes.Clan_AddMe");
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_AddMe, clanInfo.id.ToString());
            }
            else
            {
                Debug.Log("RequestTypes.Clan_DontAddMe");
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_DontAddMe, clanInfo.id.ToString());
            }
        }

        /// <summary>
        /// The button is visible only when the viewed clan's rank id is 999, the player's clan_id
        /// is 0 and the player's level is at least 10. Otherwise it is hidden and the flag is left
        /// alone. Example: level 12, clan_id 0, rank id 999 and sentInvite true give a visible
        /// button in the Additional style with the check-out text. With sentInvite false it shows
        /// the Main style with the check-in text.
        /// </summary>
        public void UpdateSentAddMe(bool sentInvite)
        {
            if (clanInfo.clan_rank_id == 999 && Player.clan_id == 0)
            {
                AddMePlease.SetActive(Player.level >= 10);
                clanInfo.sentInvite = sentInvite;
                Debug.Log("sentInvite: " + sentInvite);
                if (sentInvite)
                {
                    // These lookups depend on a fixed child layout under AddMePlease, so changing
                    // that prefab hierarchy breaks them.
                    AddMePlease.transform.GetChild(0).GetChild(0).GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Additional);
                    AddMePlease.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.clan_signIn_checkOut;
                }
                else
                {
                    AddMePlease.transform.GetChild(0).GetChild(0).GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Main);
                    AddMePlease.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.clan_signIn_checkIn;
                }
            }
            else
            {
                AddMePlease.SetActive(false);
            }
        }

        /// <summary>
        /// Вызывается с сервера после запроса:
        ///ActionManager.RequestTypes.Clan_Info_point
        ///ActionManager.RequestTypes.Clan_Info
        ///ActionManager.RequestTypes.Clan_Remove
        /// </summary>
        /// <param name="clanInfo">Clan info.</param>
        public void ShowMainPanel(ClanInfo clanInfo)
        {
            // The scroll content moves only when a different clan arrives. Adding min_pos_div +
            // min_pos - y sets the new local y to min_pos_div + min_pos. Example: y 340, min_pos 0
            // and min_pos_div 20 add -320, which leaves y at 20.
            if (clanId != clanInfo.id)
            {
                var scroll = GetComponent<FENNOVO_Scroller>();
                scroll.Tr_main_obj.localPosition += (Vector3.up * (scroll.min_pos_div + scroll.min_pos - scroll.Tr_main_obj.localPosition.y));
                clanId = clanInfo.id;
            }

            Debug.Log("ShowMainPanel");
            // Child panels are closed before the screen is redrawn with the new data.
            CloseAllChildren();

            this.clanInfo = clanInfo;
            // Uses the static clanId, which equals clanInfo.id by this point. Example: id 42 and
            // name Wolves give [url=clan=42]Wolves[/url].
            copyLinkElement.value = "[url=clan=" + clanId + "]" + clanInfo.name + "[/url]";
            L_info_clan_lang.text = FENNOVO_Localization.LangsToServerValue(this.clanInfo.lang);
            GeneralPrefs.SetObjActive(L_info_clan_lang.transform.parent);

            rightButtonsTable.gameObject.SetActive(true);
            // Chat and quest buttons, and later their sprites, show only for rank ids below 7. The
            // join button needs rank id 999 and player level 10 or more here, and UpdateSentAddMe
            // then recomputes it with its added clan_id check.
            chatButton.SetActive(clanInfo.clan_rank_id < 7);

            AddMePlease.SetActive(clanInfo.clan_rank_id == 999 && !(Player.level < 10));
            questButton.SetActive(clanInfo.clan_rank_id < 7);


            Debug.Log("IsAddRequest " + IsAddRequest + " clanInfo.clan_rank_id: " + clanInfo.clan_rank_id);
            UpdateSentAddMe(clanInfo.sentInvite);
            chatButton.GetComponent<UI2DSprite>().enabled = clanInfo.clan_rank_id < 7;
            questButtonSprite.enabled = clanInfo.clan_rank_id < 7;

            // The table is laid out immediately after the visibility changes so that hidden
            // buttons leave no gaps. Setting repositionNow again afterwards asks the table to lay
            // out once more later.
            rightButtonsTable.repositionNow = true;
            rightButtonsTable.Reposition();
            rightButtonsTable.repositionNow = true;

            caption.text = clanInfo.name;
            description.text = clanInfo.about;
            level.text = clanInfo.level.ToString();
            // The cast to float makes the division fractional. For example, exp 250 of needExp
            // 1000 gives 0.25. A needExp of 0 gives infinity, or NaN when exp is also 0.
            expProgress.value = (float) clanInfo.exp / clanInfo.needExp;
            crystals.text = clanInfo.diamond.ToString();


            // Entry i of builds goes to the button whose BuildingType casts to i, so the server
            // list must follow the enum's numeric order.
            for (int i = 0; i < clanInfo.builds.Count; i++)
            {
                buildings.Find(x => (int) x.type == i).Init(clanInfo.builds[i]);
            }

            chatNewMessage.SetActive(clanInfo.chatnewmessage);
            clanNewReward.SetActive(clanInfo.clanquestreward);
            GeneralPrefs.SetObjActive(clanGerbIMG.gameObject);
            clanGerbIMG.sprite2D = IconCollection.GetClanHerb(clanInfo.gerb_id);

            // Cached for ShowMainPanelCash and for the handlers that read panelData.
            panelData = clanInfo;

            // The header with the back button shows for other clans, or for the player's own clan
            // when forceShowHeader is set. For the player's own clan the sign-in flag is cleared,
            // the exp bar is 517 wide and the button table sits at y 378. Other clans get width
            // 405 and y 358.
            var isMyClan = clanInfo.id == Player.clan_id;
            headerWithBackButton.SetActive(!isMyClan || clanInfo.forceShowHeader);
            if (isMyClan)
            {
                UIClanSignIn.isSignInNow = false;
                expProgress.foregroundWidget.width = 517;
                rightButtonsTable.transform.localPosition = Vector3.right * (-75) + Vector3.up * (378);
            }
            else
            {
                expProgress.foregroundWidget.width = 405;
                rightButtonsTable.transform.localPosition = Vector3.right * (-75) + Vector3.up * (358);
            }
        }

        /// <summary>
        /// BackState is only logged here; navigation is left to UICommonPanel.BackButtonAction.
        /// </summary>
        public void OnBackButton()
        {
            Debug.Log("BackButton = " + BackState);

            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            UICommonPanel.BackButtonAction();
        }

        /// <summary>
        /// Fades obj over 0.25 s with a TweenAlpha, activating obj and adding the component first
        /// if needed. A V_start of -1 means a full fade: 0 to 1 forward and 1 to 0 backward. Any
        /// other V_start is the starting alpha, ending at 1 forward or 0 backward; for example, 0.4
        /// backward fades from 0.4 to 0. An optional TweenScale plays show or hide unless its
        /// factor already sits at that end.
        /// </summary>
        void TweenAnimation(GameObject obj, bool is_forward, float V_start, TweenScale TS)
        {
            if (!obj.activeSelf)
            {
                obj.SetActive(true);
            }

            NGUITools.AddMissingComponent<TweenAlpha>(obj);
            if (V_start == -1)
            {
                if (is_forward)
                {
                    obj.GetComponent<TweenAlpha>().from = 0;
                }
                else
                {
                    obj.GetComponent<TweenAlpha>().from = 1;
                }

                obj.GetComponent<TweenAlpha>().to = 1 - obj.GetComponent<TweenAlpha>().from;
            }
            else
            {
                obj.GetComponent<TweenAlpha>().from = V_start;
                if (is_forward)
                {
                    obj.GetComponent<TweenAlpha>().to = 1;
                }
                else
                {
                    obj.GetComponent<TweenAlpha>().to = 0;
                }
            }

            obj.GetComponent<TweenAlpha>().duration = 0.25f;
            obj.GetComponent<TweenAlpha>().enabled = true;
            // Direction is carried by from and to, so the tween is always played forward.
            // Resetting first restarts it from from even if an earlier fade is still running.
            obj.GetComponent<TweenAlpha>().ResetToBeginning();
            obj.GetComponent<TweenAlpha>().PlayForward();

            if (TS != null)
            {
                if (is_forward)
                {
                    if (TS.tweenFactor != 1)
                    {
                        GeneralPrefs.PlayTweenAnimation_show(AnimationCurvesCollection.NormalScreen,
                            GeneralPrefs.AnimationSpeed.fast, TS);
                    }
                }
                else
                {
                    if (TS.tweenFactor != 0)
                    {
                        GeneralPrefs.PlayTweenAnimation_hide(AnimationCurvesCollection.NormalScreen,
                            GeneralPrefs.AnimationSpeed.fast, TS);
                    }
                }
            }
        }


        /// <summary>
        /// Reads everything from clanInfo, so ShowMainPanel must have set it before the popup
        /// opens.
        /// </summary>
        public void ShowClanInfo()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // The popup's scale is reset to one before it is shown, whatever an earlier tween left
            // it at.
            obj_pannel_clan_info.transform.localScale = Vector3.one;
            isAdvertChange = false;

            L_info_clan_name.text = clanInfo.name;
            L_info_clan_level.text = clanInfo.level.ToString() + " " + I2.Loc.ScriptLocalization.stats_levelShort;

            L_info_clan_date_added.text = string.Format(I2.Loc.ScriptLocalization.clan_stats_founded, clanInfo.dateAdded);
            L_info_clan_exp.text = clanInfo.exp.CookNumStringShort() + " / " + clanInfo.needExp.CookNumStringShort();

            L_info_clan_gold.text = clanInfo.clanGold.CookNumStringShort();
            L_info_clan_silver.text = clanInfo.clanSilver.CookNumStringShort();
            int gerb = clanInfo.gerb_id;
            // The resources row and the exp row show only when myClan is true. Without them, the
            // name and date labels move down 35 units, to y -75 and -110 instead of -40 and -75.
            infoResources.SetActive(myClan);
            L_info_clan_exp.gameObject.transform.parent.gameObject.SetActive(myClan);
            if (myClan == false)
            {
                L_info_clan_name.gameObject.transform.localPosition = new Vector3(-125, -75, 0);
                L_info_clan_date_added.gameObject.transform.localPosition = new Vector3(-125, -110, 0);
            }
            else
            {
                L_info_clan_name.gameObject.transform.localPosition = new Vector3(-125, -40, 0);
                L_info_clan_date_added.gameObject.transform.localPosition = new Vector3(-125, -75, 0);
            }

            // The advert button needs a rank id below 4 and the player's own clan. Stats need a
            // rank id below 7 and new members below 4. History and members always show.
            clanAdvertButton.SetActive(clanInfo.clan_rank_id < 4 && clanInfo.id == Player.clan_id);
            clanInfoStatsButton.SetActive(clanInfo.clan_rank_id < 7);
            ClanInfoHistoryButton.SetActive(true);
            clanInfoMembersButton.SetActive(true);
            clanInfoNewMembersButton.SetActive(clanInfo.clan_rank_id < 4);

            // A crest id at or past the end of the sprite array falls back to sprite 0.
            if (gerb >= ActionManager.Icons.clan_herb_sprites.Length)
            {
                gerb = 0;
            }
            clanInfoGerb.sprite2D = ActionManager.Icons.clan_herb_sprites[gerb];

            // Positions are reset before listHeight is read. The board height is the rounded list
            // height plus 220; for example, a list height of 310.4 gives 530.
            buttonList.resetPositions();
            clanInfoBoard.height = Mathf.RoundToInt(buttonList.listHeight) + 220;

            GeneralPrefs.SetObjActive(obj_pannel_clan_info, true);

            ActionManager.Instance.State.state = GameState.Clan;
        }

        /// <summary>
        /// Acts only when the popup is active, so calling it on an already hidden popup does
        /// nothing.
        /// </summary>
        public void HideClanInfo()
        {
            if (obj_pannel_clan_info.activeSelf)
            {
                GeneralPrefs.SetObjActive(obj_pannel_clan_info, false);
            }
        }

        /// <summary>
        /// Only asks for confirmation; Clan_Leave is queued from the yes callback. ShowYesNo
        /// receives the no action before the yes action, and its message is filled with panelData's
        /// clan name.
        /// </summary>
        public void OnClanLeave()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            Action actionYes = delegate
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                Debug.Log("Покидаем клан ");
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Leave);
            };

            Action actionNo = delegate
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                Debug.Log("Передумал покидать");
            };

            ActionManager.Instance.ShowYesNo(string.Format(I2.Loc.ScriptLocalization.clan_exit, panelData.name), actionNo, actionYes, true, false, true, I2.Loc.ScriptLocalization.main_no, I2.Loc.ScriptLocalization.main_yes);
        }

        /// <summary>
        /// Sends the viewed clan's id as a string with the Clan_Members request.
        /// </summary>
        public void showClanMambers()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Members, clanInfo.id.ToString());
        }

        public void showClanQuests()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Quests, clanInfo.id.ToString());
        }

        /// <summary>
        /// Mirrors the advert input's text into the helper label every frame, writing only when the
        /// two texts differ.
        /// </summary>
        void Update()
        {
            if (HelpClanAdvertInputLabel.text != clanAdvertInput.value)
            {
                HelpClanAdvertInputLabel.text = clanAdvertInput.value;
            }
        }

        public void ShowBuildingPanel()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }

        /// <summary>
        /// Does not reuse panelData. It asks the server for the player's own clan through the
        /// pooled ClanRequest.
        /// </summary>
        public void OnShowMainPanel()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            ActionManager.Instance.request_pool.GetRequest<ClanRequest>().SendMyClan();
        }

        /// <summary>
        /// Uses the id of panelData, the clan last drawn.
        /// </summary>
        public void OnShowBonusesPanel()
        {
            OnShowBonuses(panelData.id);
        }

        /// <summary>
        /// Inside this method the clanId parameter hides the static clanId field.
        /// </summary>
        void OnShowBonuses(int clanId)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.request_pool.GetRequest<ClanRequest>().BuildingsInfo(clanId);
        }

        public void OnBuildingsInfo()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }

        /// <summary>
        /// The building id sent to the server is the enum value plus one, so a BuildingType with
        /// value 0 is sent as 1. OnSpeedUp, OnBonus, OnBuildingClick and OnBuildingInfo use the
        /// same offset.
        /// </summary>
        public void OnBuild(BuildingType type)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.request_pool.GetRequest<ClanRequest>().BuildUpgrade(clanInfo.id, (int) type + 1);
        }

        public void OnSpeedUp(BuildingType type)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.request_pool.GetRequest<ClanRequest>().BuildSpeed(clanInfo.id, (int) type + 1);
        }

        /// <summary>
        /// The gold flag is passed through unchanged with the buff request.
        /// </summary>
        public void OnBonus(BuildingType type, bool gold)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.request_pool.GetRequest<ClanRequest>().BuildBuff(clanInfo.id, (int) type + 1, gold);
        }

        /// <summary>
        /// Senders without a UIBuildingButton are ignored. For the player's own clan the bank opens
        /// the treasury instead of the building, and other buildings send Build. When myClan is
        /// false, the click only writes a log line.
        /// </summary>
        public void OnBuildingClick(GameObject sender)
        {
            
            UIBuildingButton building = sender.GetComponent<UIBuildingButton>();
            if (building == null)
                return;

            if (building.type == BuildingType.Bank && myClan)
            {
                Log.WriteToScreen("Treasury: 1");
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.Instance.request_pool.GetRequest<ClanRequest>().SendTreasury();
                Debug.Log(" =========Send Bank Request========= ");
                return;
            }
            Debug.Log("Открыть здание в клане:" + clanInfo.id);
            if (myClan == false)
                return;

            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.request_pool.GetRequest<ClanRequest>().Build(clanInfo.id, (int) building.type + 1);
        }

        /// <summary>
        /// Sends the same Build request as OnBuildingClick, but without the myClan and bank checks.
        /// </summary>
        void OnBuildingInfo(BuildingType type)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.request_pool.GetRequest<ClanRequest>().Build(clanInfo.id, (int) type + 1);
        }

        /// <summary>
        /// The clan chat request carries both the clan name and the clan id.
        /// </summary>
        public void OnChat()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ChatClan, clanInfo.name, clanInfo.id);
        }

        /// <summary>
        /// Marks the shared forum component as a clan forum before the ForumClan request is queued.
        /// </summary>
        public void OnForum()
        {
            ActionManager.Instance.State.GetSceneComponent<UIForum>().IsClanForum = true;
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ForumClan, clanInfo.name, clanInfo.id);
        }

        /// <summary>
        /// Resets the stats period on UIClanStats first, then queues Clan_Rating with the arguments
        /// 1 and 1.
        /// </summary>
        public void OnRating()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.Instance.State.GetSceneComponent<UIClanStats>().SetNullTypePeriod();
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Rating, 1, 1);
        }


        /// <summary>
        /// There are three outcomes, checked in order. If the clan level is below clanTaskLevel, a
        /// tooltip shows the required level; for example, level 3 against 5 fills the text with 5.
        /// Otherwise, if panelData.probation is set, a probation tooltip shows. Otherwise the click
        /// plays and the clan_quest request is added.
        /// </summary>
        public void OnQuest()
        {
            if (clanInfo.level < clanInfo.clanTaskLevel)
            {
                UITooltip.Show(
                    string.Format(
                        I2.Loc.ScriptLocalization.Get("Клановые задания доступны для уровня"),
                        clanInfo.clanTaskLevel), questButton.transform, -300f);
            }
            else if (panelData.probation)
            {
                UITooltip.Show(I2.Loc.ScriptLocalization.tooltip_clanQuest_testPeriod, questButton.transform, -300f);
            }
            else
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.RequestAdd(ActionManager.request_pool_static.GetRequest<ClanQuestRequest>().SendViewClanTasks, "clan_quest");
            }

        }
        /// <summary>
        /// Static flag set by each FromInform entry point before it delegates; nothing in this
        /// class sets it back to false.
        /// </summary>
        public static bool fromClanInformWindow;
        public void OnRatingFromInform()
        {
            fromClanInformWindow = true;
            OnRating();
        }

        public void OnNewMembers()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewMembers);
        }

        public void OnNewMembersFromInform()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            fromClanInformWindow = true;
            OnNewMembers();
        }

        public void OnShowClanMembersFromInform()
        {
            fromClanInformWindow = true;
            showClanMambers();
        }

        /// <summary>
        /// Empty or null input gets a tooltip and nothing is sent. Otherwise the text is stored in
        /// newAdvertText and isAdvertChange is set before Clan_advert is queued, so OnAdvertSucces
        /// can later build its preview from the stored text.
        /// </summary>
        public void OnAdvertButton()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            if (string.IsNullOrEmpty(clanAdvertInput.value))
            {
                UITooltip.Show(I2.Loc.ScriptLocalization.Get("tooltip.message.null"), clanAdvertInput.transform);
                return;
            }

            newAdvertText = clanAdvertInput.value;

            isAdvertChange = true;
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_advert, newAdvertText);

        }

        /// <summary>
        /// Closes the advert dialog through its TweenShowManager effect, then anchors the sent
        /// tooltip to the board child named clan_icon (1). Find returns null if that child is
        /// renamed.
        /// </summary>
        public void OnAdvertSuccess()
        {
            setAdvertDialog.GetComponent<TweenShowManager>().closeEffectWindow();
            UITooltip.Show(I2.Loc.ScriptLocalization.tooltip_clan_messageSended, clanInfoBoard.transform.Find("clan_icon (1)"), 0f, 90);
        }

        public void closeSound()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
        }

        /// <summary>
        /// Opens the advert dialog empty: it clears the input value and its label, applies the
        /// character limit and shows the full remaining count, since the length is now 0. It then
        /// selects smile 2.
        /// </summary>
        public void OnChangeAdvert()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            clanAdvertInput.value = string.Empty;
            clanAdvertInput.label.text = string.Empty;
            setAdvertDialog.SetActive(true);
            clanAdvertInput.characterLimit = advertMaxLenght;
            symCount.text = string.Format(I2.Loc.ScriptLocalization.main_charLimit, advertMaxLenght - clanAdvertInput.value.Length);
            smileState = 2;
            OnChoseSmile(smileState);
        }

        //смвольный лимит для объявлений
        public int advertMaxLenght = 2048;
        //активный смайл для объявления
        public int smileState = 1;


        /// <summary>
        /// isAdvertChange is cleared by ShowClanInfo and set by OnAdvertButton. newAdvertText holds
        /// the last advert sent, for OnAdvertSucces.
        /// </summary>
        public UIClanAdvert ClanAdvert;
        public bool isAdvertChange;
        public string newAdvertText;


        //	==================================КЛАН ОБЪЯВЛЕНИЯ ==============
        public UIInput clanAdvertInput;

        /// <summary>
        /// HelpClanAdvertInputLabel is kept equal to the input text by Update, and symCount shows
        /// the characters left.
        /// </summary>
        public UILabel clanAdvertInputLabel;
        public UILabel HelpClanAdvertInputLabel;
        public UILabel symCount;
        public GameObject setAdvertDialog;
        /// <summary>
        /// Smile buttons; Start wires click handlers to the first three, and to a fourth if one
        /// exists.
        /// </summary>
        public GameObject[] smiles;

        /// <summary>
        /// Colors for the selected smile and for the unselected ones, applied by OnChoseSmile.
        /// </summary>
        public Color32 activeColor;
        public Color32 disableColor;
        public Sprite[] smileIcons;

        /// <summary>
        /// Queues the delete request with no argument, so the server side decides which advert is
        /// removed.
        /// </summary>
        public void OnDeleteAdvertButton()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_delete_advert);

        }

        /// <summary>
        /// Recomputes the characters left after each edit; for example, the 2048 limit with 100
        /// characters typed shows 1948.
        /// </summary>
        public void OnAdvertEdit()
        {
            symCount.text = string.Format(I2.Loc.ScriptLocalization.main_charLimit, advertMaxLenght - clanAdvertInput.value.Length);
        }

        /// <summary>
        /// Last ClanInfo drawn by ShowMainPanel. It is null before the first draw, which
        /// ShowMainPanelCash checks for.
        /// </summary>
        public ClanInfo panelData;

        //настройки клана

        public void ShowSettingsMenu()
        {
            Debug.Log("Вызов окна настроек");
            // Copies the clan's id, name, about text, crest, rank id and prices into a new
            // PanelData and passes it to UIClanSettings before the state switches to ClanSettings.
            UIClanSettings.PanelData data = new UIClanSettings.PanelData();
            data.clanId = clanInfo.id;
            data.clanName = clanInfo.name;
            data.clanAbout = clanInfo.about;
            data.gerbStr = clanInfo.gerb;
            data.clanGerb = clanInfo.gerb_id;

            data.clan_rank_id = clanInfo.clan_rank_id;

            data.price_gerb = clanInfo.price_gerb;
            data.price_change_name = clanInfo.price_change_name;
            ActionManager.Instance.State.GetSceneComponent<UIClanSettings>().Set(data);
            ActionManager.Instance.State.state = GameState.ClanSettings;
        }

        public void OnSettingsMenu()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ShowSettingsMenu();
        }

        /// <summary>
        /// Sends the viewed clan's id as a string with the Clan_History request.
        /// </summary>
        public void OnHistory()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_History, clanInfo.id.ToString());

        }

        public void OnAdvertSucces()
        {

            // The preview uses the player's own avatar and name, newAdvertText as stored by
            // OnAdvertButton, and panelData's rank id.
            UIClanAdvert.Set(new UIClanAdvert.PanelData()
            {
                avatar = Player.str_avatar,
                title = newAdvertText,
                name = Player.player_name,
                rangId = panelData.clan_rank_id
            }, true, false, false);
        }


        //смена статуса смайла
        public void OnChoseSmile(int num)
        {
            // Highlights only smiles[num], setting both the sprite color and the button's
            // defaultColor so the button returns to the matching color after hover. An
            // out-of-range num dims every smile.
            smileState = num;

            for (int i = 0; i < smiles.Length; i++)
            {
                if (i == smileState)
                {
                    smiles[i].GetComponent<UI2DSprite>().color = activeColor;
                    smiles[i].GetComponent<UIButton>().defaultColor = activeColor;
                }
                else
                {
                    smiles[i].GetComponent<UI2DSprite>().color = disableColor;
                    smiles[i].GetComponent<UIButton>().defaultColor = disableColor;
                }
            }
        }

        /// <summary>
        /// Click handlers are hooked only when at least three smiles exist, with a fourth if
        /// present. Each lambda captures a literal index rather than a loop variable. Smile 2 is
        /// then selected, and with fewer than three smiles that leaves every smile dimmed.
        /// </summary>
        void Start()
        {
            //событие выбора сиайла
            if (smiles.Length >= 3)
            {
                EventDelegate.Add(smiles[0].GetComponent<UIButton>().onClick, () =>
                {
                    
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    OnChoseSmile(0);
                });
                EventDelegate.Add(smiles[1].GetComponent<UIButton>().onClick, () =>
                {
                    
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    OnChoseSmile(1);
                });
                EventDelegate.Add(smiles[2].GetComponent<UIButton>().onClick, () =>
                {
                    
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    OnChoseSmile(2);
                });
                if (smiles.Length >= 4)
                {
                    EventDelegate.Add(smiles[3].GetComponent<UIButton>().onClick, () =>
                    {
                        
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        OnChoseSmile(3);
                    });
                }
            }
            smileState = 2;
            OnChoseSmile(smileState);
        }

        public static int newSmileState = 1;

        /// <summary>
        /// Updates the stored language and its label, then has UIClanSettings refresh. clanInfo
        /// must already be set by ShowMainPanel.
        /// </summary>
        public void SwitchLang(FENNOVO_Localization.Langs l)
        {
            clanInfo.lang = l;
            L_info_clan_lang.text = FENNOVO_Localization.LangsToServerValue(clanInfo.lang);

            UIClanSettings.ForceUpdateLang();
        }
    }
}
