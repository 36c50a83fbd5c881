/*
 * Drives the survival PvP screen: it turns server responses into panel state, runs the countdown,
 * door and character animations, and polls the server while the main panel is shown. The server
 * JSON is parsed into PanelData or PanelDataHistory, which Set and SetHistory then apply to the
 * widgets. Update runs every frame and either finishes the move from the battle panel back to the
 * main screen with a pending reward, or ticks UpdateCooldown and UpdateCharsAnimator and queues a
 * SendUpdate when timeUpdater runs out. The last applied PanelData is kept in lastPanelData and
 * read by both per-frame helpers. Static state such as reward, rewardTimer and isWaitHistory lives
 * across instances and enable cycles.
 */
using System;
using System.Collections.Generic;
using GameCore.Common;
using UnityEngine;
using I2.Loc;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Common;
using GameCore.UI.Animations;
using GameCore.UI.Tooltip;


namespace GameCore.UI.PVP_Survival
{
    public class UI_PVP_Survival : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Static countdown read in Update while the battle panel is up; it only counts down while
        /// it is above zero and a reward is pending, and -1 leaves it idle.
        /// </summary>
        public static float rewardTimer = -1;

        /// <summary>
        /// Snapshot of one survival response; phase -1 means the response had no survival object,
        /// and Set treats that as "nothing to show".
        /// </summary>
        public class PanelData
        {
            public PvpRequestConfigurator.RequstTypeEnum RT;
            public int phase;
            public int userStatus;
            public string message;
            public Player.CoolDown timeLeft = new Player.CoolDown();
            public int counter;
            public List<string> listWaitText = new List<string>();
            public List<int> listWaitId = new List<int>();
            public bool isReward;
            public UIReward_v4.PanelData rewrd;

            public int waitingTimer;
            public int waitingCounter;

            /// <summary>
            /// With no "survival" key only phase is set, so the other fields keep their defaults
            /// and the lists stay empty.
            /// </summary>
            public PanelData(MiniJSON.JSONObject response)
            {
                if (!response.ContainsKey("survival"))
                {
                    phase = -1;
                    return;
                }


                MiniJSON.JSONObject json = response.GetObject("survival");

                // The server value is raised by one; Set compares cooldowns within ±1 of this
                // adjusted value.
                timeLeft.cooldown = json.DefGetInt("timeLeft", 0) + 1;

                isReward = json.ContainsKey("reward");


                counter = json.DefGetInt("inCount", 0);

                phase = json.DefGetInt("phase", -1);
                // Example: phase 4 with timeLeft 100 gives cooldown 101, which is over 60, so the
                // snapshot is handled as phase 0 by every later check.
                if (phase == 4 && timeLeft.cooldown > 60)
                {
                    phase = 0;
                }


                message = json.DefGetString("message", null);
                if (json.ContainsKey("user"))
                {
                    MiniJSON.JSONObject userJson = json.GetObject("user");
                    userStatus = userJson.DefGetInt("status", -1);
                }
                else
                {
                    userStatus = -1;
                }

                if (json.ContainsKey("reward"))
                {
                    rewrd = new UIReward_v4.PanelData(json.GetObject("reward"));
                }

                // The kill log and battle counters are read only for phase 3 while the user status
                // is not 2; otherwise listWaitText and listWaitId stay empty.
                if (phase == 3 && userStatus != 2) //2-Dead
                {
                    waitingTimer = json.DefGetInt("timeFightLeft", 0);
                    waitingCounter = json.DefGetInt("aliveUsersCnt", 0);

                    if (json.ContainsKey("log"))
                    {
                        MiniJSON.JSONArray array = json.GetArray("log");
                        if (array.Length > 0)
                        {
                            foreach (var item in array)
                            {
                                MiniJSON.JSONObject logJson = new MiniJSON.JSONObject(item);
                                // The color hashes come from Inst.waitPanel, so building this
                                // snapshot with a log present needs the scene instance to be found
                                // through Inst.
                                listWaitText.Add(string.Format(
                                        I2.Loc.ScriptLocalization.Get("fight.tornament.log.kill")
                                        , StringTools.GetColorHash(UI_PVP_Survival.Inst.waitPanel.cPlayer) + logJson.DefGetString("from_name", string.Empty) + StringTools.GetColorHash(UI_PVP_Survival.Inst.waitPanel.cKill)
                                        , StringTools.GetColorHash(UI_PVP_Survival.Inst.waitPanel.cPlayer) + logJson.DefGetString("to_name", string.Empty)
                                ));

                                // Ids are added in the same order as the texts, so listWaitText[i]
                                // and listWaitId[i] describe the same log entry.
                                listWaitId.Add(logJson.DefGetInt("id", 0));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Result of the last survival round: start time, player count, the winners as three
        /// parallel lists (name, avatar, id) and the names of the last players to die.
        /// </summary>
        public class PanelDataHistory
        {
            public long startTime;
            public int countUsers;
            public List<string> winners = new List<string>();
            public List<string> avatars = new List<string>();
            public List<int> ids = new List<int>();

            public List<string> lastDead = new List<string>();

            public PanelDataHistory(MiniJSON.JSONObject response)
            {
                MiniJSON.JSONObject json = null;

                if (response.ContainsKey("survivalHistory"))
                {
                    json = response.GetObject("survivalHistory");
                }

                // This check runs second, so when both keys exist survival.history replaces
                // survivalHistory.
                if (response.ContainsKey("survival"))
                {
                    var js2 = response.GetObject("survival");
                    if (js2.ContainsKey("history"))
                    {
                        json = js2.GetObject("history");
                    }
                }




                // If neither key is present, every field keeps its default and the lists stay
                // empty.
                if (json != null)
                {
                    if (json.ContainsKey("startTime"))
                    {
                        // startTime arrives as a string; long.Parse throws FormatException if it
                        // is not a whole number.
                        startTime = long.Parse(json.GetString("startTime"));
                    }
                    if (json.ContainsKey("countUsers"))
                    {
                        countUsers = json.GetInt("countUsers");
                    }


                    MiniJSON.JSONArray array = json.GetArray("winners");
                    if (array.Length > 0)
                    {
                        // winners, avatars and ids get one entry per array item, so the same index
                        // points to the same player in all three.
                        foreach (var item in array)
                        {
                            MiniJSON.JSONObject jsonUserWin = new MiniJSON.JSONObject(item);
                            // Newlines are taken out of names so each one stays on a single label
                            // line.
                            winners.Add(jsonUserWin.DefGetString("name", string.Empty).Replace("\n", string.Empty));
                            avatars.Add(jsonUserWin.DefGetString("ava", string.Empty));
                            ids.Add(jsonUserWin.DefGetInt("id", 0));
                        }
                    }

                    array = json.GetArray("lastDeadUsers");
                    if (array.Length > 0)
                    {
                        foreach (var item in array)
                        {
                            MiniJSON.JSONObject jsonUserWin = new MiniJSON.JSONObject(item);
                            lastDead.Add(jsonUserWin.DefGetString("name", string.Empty).Replace("\n", string.Empty));
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Static flag, set while Set is showing the battle wait panel; when a later non-battle
        /// snapshot arrives it makes Set hide that panel and ask for History. OnDisable clears it.
        /// </summary>
        static bool isWaitHistory = false;

        /// <summary>
        /// Poll intervals for Update in seconds: 5 normally, and at most 2 while the wait panel is
        /// visible.
        /// </summary>
        const float maxTimeUpdate = 5;
        const float maxTimeUpdateBattle = 2;
        /// <summary>
        /// Length of the entry window that UpdateCharsAnimator spreads across listAnimPlayers; it
        /// is compared against timeLeft.cooldown.
        /// </summary>
        const float enterTimeFull = 840;//14 минут	

        float timeUpdater = 0;
        static UI_PVP_Survival InstVal;

        /// <summary>
        /// Looked up lazily from the scene and cached. Unity's null check also reports a destroyed
        /// component as null, which starts a new lookup.
        /// </summary>
        public static UI_PVP_Survival Inst
        {
            get
            {
                if (InstVal == null)
                {
                    InstVal = ActionManager.Instance.State.GetSceneComponent<UI_PVP_Survival>();
                }

                return InstVal;
            }
        }

        /// <summary>
        /// Reports whether the history panel is visible on the survival screen, and hides it when
        /// isClose is true. It reads Inst, so the scene component must be reachable when the state
        /// is Survival.
        /// </summary>
        public static bool CheckShownHistory(bool isClose)
        {
            if (StateMachine.inst.state == StateMachine.GameState.Survival && Inst.gameObject.activeSelf && Inst.panelHistory.gameObject.activeSelf)
            {
                if (isClose)
                {
                    Inst.panelHistory.gameObject.SetObjActive(false);
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns 1 for phases 0 and 1, the only phases where the countdown label is shown, and 0
        /// for every other phase.
        /// </summary>
        private int TimerStat
        {
            get
            {
                if (lastPanelData.phase == 0 || lastPanelData.phase == 1)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Pending reward JSON, shared statically; InitReward shows it once and then sets it to
        /// null.
        /// </summary>
        public static MiniJSON.JSONObject reward;


        public GameObject PanelMain;
        public GameObject PanelBattle;

        public List<GameObject> listAnimPlayers = new List<GameObject>();

        public FENNOVO_Button btnInfo;
        public FENNOVO_Button btnHistory;
        public FENNOVO_Button btnDoor;
        public FENNOVO_Button btnStart;

        public GameObject objDoorOpened;
        public GameObject objDoorClosed;
        public GameObject objDoor;

        public UILabel labelTimeLeft;
        public UILabel labelTimeLeftPrefix;
        public UILabel labelCounter;

        public UILabel historyDate;
        public UILabel historyCount;
        public GameObject prefabHistoryTitle;
        public GameObject prefabHistoryElement;
        public GameObject prefabHistoryElementText;
        /// <summary>
        /// The winners and top title objects and the three winner rows are created once by
        /// SetHistory and reused on later calls.
        /// </summary>
        private List<GameObject> objHostoryPanelWinnersElements_1 = new List<GameObject>();
        private GameObject objHostoryPanelWinners_1 = null;
        private List<GameObject> objHostoryPanelWinnersElements_2 = new List<GameObject>();
        private GameObject objHostoryPanelWinners_2 = null;

        public TweenShowManager panelHistory;


        public FENNOVO_Button btnExit;

        public UI_PVP_SurvivalWaitPanel waitPanel;


        /// <summary>
        /// Makes sure the flash sequence at the end of the phase 1 countdown starts only once per
        /// enable; OnDisable resets it.
        /// </summary>
        private bool isFlashPlayed = false;
        /// <summary>
        /// realtimeSinceStartup moment before which UpdateCooldown leaves the countdown text empty
        /// rather than rewriting it.
        /// </summary>
        private float prevent_timer_update = 0;


        /// <summary>
        /// Most recent snapshot applied by Set; UpdateCooldown and UpdateCharsAnimator do nothing
        /// while it is null.
        /// </summary>
        private PanelData lastPanelData = null;
        private bool isAwaked = false;
        private int lastId;

        /// <summary>
        /// Guarded by isAwaked because Set also calls Awake; without the guard InitButtons would
        /// add every click handler a second time.
        /// </summary>
        private void Awake()
        {
            if (isAwaked)
            {
                return;
            }
            isAwaked = true;

            panelHistory.gameObject.SetObjActive(false);
            waitPanel.gameObject.SetObjActive(false);
            labelTimeLeft.gameObject.SetObjActive(false);
            InitButtons();

            PlayDoorAnimation(0);
        }

        /// <summary>
        /// Resets per-visit visual state so that the flash, scale tween and wait panel start fresh
        /// the next time the screen is enabled.
        /// </summary>
        private void OnDisable()
        {
            isFlashPlayed = false;
            GameCore.Data.GeneralPrefs.SetTweensToNull(true, GetComponent<TweenScale>());
            waitPanel.gameObject.SetObjActive(false);
            labelTimeLeft.gameObject.SetObjActive(false);
            isWaitHistory = false;
        }

        /// <summary>
        /// The battle branch and the main branch exclude each other; no polling happens while
        /// PanelBattle is active.
        /// </summary>
        void Update()
        {
            if (PanelBattle.activeSelf)
            {
                if (rewardTimer > 0 && reward != null)
                {                    
                    rewardTimer -= Time.deltaTime;
                    // The return to the main screen starts when the timer runs out, or earlier
                    // once the flash light tween has fully played in.
                    if (rewardTimer <= 0 || ActionManager.Instance.State.Flash.TA_light.tweenFactor == 1)
                    {
                        // Only when the flash is at play_stat 0 does this swap the screen and show
                        // the reward; otherwise reward stays set.
                        bool needAnim = ActionManager.Instance.State.Flash.play_stat == 0;
                        if (needAnim)
                        {
                            ActionManager.Instance.State.Flash.PlayReverse();

                            ActionManager.Instance.State.state = StateMachine.GameState.Survival;
                            PlayDoorAnimation(0);
                            PanelMain.SetObjActive(true);
                            PanelBattle.SetObjActive(false);
                            labelCounter.gameObject.SetObjActive(false);
                            InitReward();
                        }
                        // reward is still set only when the swap did not happen, so the timer is
                        // set just above zero and the check runs again next frame.
                        if (reward != null)
                        {
                            rewardTimer = 0.01f;//что бы вернулся екран вначале
                        }
                    }
                }
            }
            else if (PanelMain.activeSelf)
            {
                UpdateCooldown();
                // Polling waits while other requests are queued, so updates never stack on top of
                // pending calls.
                if (ActionManager.RequestCount == 0)
                {
                    // Capping the timer makes polling run at least every 2 seconds while the
                    // battle wait panel is shown.
                    if (waitPanel.gameObject.activeSelf && timeUpdater > maxTimeUpdateBattle)
                    {
                        timeUpdater = maxTimeUpdateBattle;
                    }

                    timeUpdater -= Time.deltaTime;
                    // No update is sent while the survival flash is playing; the timer keeps going
                    // negative until the flash ends, and then a request goes out.
                    if (timeUpdater <= -0.00f && !ActionManager.Instance.State.Flash.is_in_play_sv)
                    {
                        ActionManager.RequestAdd(() =>
                        {
                            SurvivalRequest.Inst.SendUpdate();
                        });
                        timeUpdater = maxTimeUpdate;
                    }
                }

                UpdateCharsAnimator();
            }
        }

        private void InitReward()
        {
            if (reward == null)
            {
                return;
            }

            int plase = reward.DefGetInt("place", -1);//-1=пау выпал     0=нет приза(даже не топ50)     1-5 топ50      20=пау выпал(даже не топ50)
            // Only places 1 to 3 set the flag passed to the reward panel; any other place value,
            // including the -1 default, leaves it false.
            bool isUpad = plase > 0 && plase < 4;

            UIReward_v4.PanelData data = new UIReward_v4.PanelData(reward, isUpad, UIReward_v4.RewardType.HeroTournament);
            data.round = -1;
            UIReward_v4.inst.Set(data);
            // Cleared so the same reward is not shown again by the next Update or Set.
            reward = null;
        }

        /// <summary>
        /// Applies a snapshot. Each call resets the poll timer to 5 seconds, and a few branches
        /// shorten it to 0.01 so the next poll comes right away.
        /// </summary>
        public void Set(PanelData data)
        {
            // Calling Awake here makes the widgets ready even if Set runs before Unity has
            // awakened this component.
            Awake();
            timeUpdater = maxTimeUpdate;
            if (!string.IsNullOrEmpty(data.message))
            {
                UITooltip.Show(data.message, gameObject.transform, 0, 220);
            }

            // Snapshots with no survival data stop after the tooltip and leave lastPanelData as it
            // was; a StartAdmin reply asks for an immediate poll.
            if (data.phase < 0)
            {
                if (data.RT == PvpRequestConfigurator.RequstTypeEnum.StartAdmin)
                {
                    timeUpdater = 0.01f;
                }

                return;
            }

            // Keeps the running CoolDown object when the new value is within one of it, so the
            // label does not jump. Example: current 120 and new 121 keeps the old object, while
            // new 125 replaces it.
            if (lastPanelData != null && lastPanelData.timeLeft.cooldown - 1 <= data.timeLeft.cooldown && lastPanelData.timeLeft.cooldown + 1 >= data.timeLeft.cooldown)
            {
                data.timeLeft = lastPanelData.timeLeft;
            }
            lastPanelData = data;

            // Door choice: a Main reply sets the door by status, an Enter reply with status 5
            // plays it forward, and a MainUpdate without status 5 plays it back.
            if (data.RT == PvpRequestConfigurator.RequstTypeEnum.Main)
            {
                if (data.userStatus == 5)//GetOut
                {
                    PlayDoorAnimation(2);
                }
                else
                {
                    PlayDoorAnimation(0);
                }
            }
            else if (data.RT == PvpRequestConfigurator.RequstTypeEnum.Enter && data.userStatus == 5)//GetOut
            {
                PlayDoorAnimation(1);
            }
            else if (data.RT == PvpRequestConfigurator.RequstTypeEnum.MainUpdate && data.userStatus != 5
                    && objDoor.GetComponent<TweenPosition>().tweenFactor == 1)
            {
                // This reverse play runs only when the door tween has fully reached its end, so it
                // never cuts into a forward run that is still moving.
                PlayDoorAnimation(3);
            }

            // Only phase 1 shows the open door; every other phase shows the closed one.
            objDoorOpened.SetObjActive(data.phase == 1);
            objDoorClosed.SetObjActive(!(data.phase == 1));

            PanelMain.SetObjActive(true);
            PanelBattle.SetObjActive(false);

            // The player counter is shown only before the battle phases (phase below 3) and only
            // when someone has entered.
            labelCounter.gameObject.SetObjActive(data.counter > 0 && data.phase < 3);
            labelCounter.text = string.Format(ScriptLocalization.Get("fight.tornament.heroesCount"), data.counter.ToString());


            if (data.rewrd != null)
            {
                UIReward_v4.inst.Set(data.rewrd);
            }
            // A reward inside the response is shown first; any static pending reward is shown
            // after it.
            Inst.InitReward(); //Rewwr low prio


            // While waiting in the battle, the kill log goes to the wait panel and the history
            // panel and scale tween are forced off.
            if (data.phase == 3 && data.userStatus != 2) //2-Dead
            {
                isWaitHistory = true;

                waitPanel.AddElements(data.listWaitText, data.listWaitId, data.waitingTimer, data.waitingCounter);//after move

                panelHistory.gameObject.SetObjActive(false);

                GameCore.Data.GeneralPrefs.SetTweensToNull(true, GetComponent<TweenScale>());
                GetComponent<TweenScale>().enabled = false;
                transform.localScale = Vector3.one;
            }
            else
            {
                // If the wait panel was showing the battle, it is hidden and History is requested,
                // so the round result follows the battle.
                if (waitPanel.gameObject.activeSelf && isWaitHistory)
                {
                    waitPanel.SetActive(false);
                    PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.Survival, PvpRequestConfigurator.RequstTypeEnum.History, SurvivalRequest.Inst.SendNotBattle);
                }
                else
                {
                    waitPanel.OnClear();
                }
                isWaitHistory = false;
            }

            // The scale tween is reset for every phase outside 2 to 3, so phase 2 leaves a running
            // flash zoom untouched.
            if (data.phase < 2 || data.phase > 3)
            {
                GameCore.Data.GeneralPrefs.SetTweensToNull(true, GetComponent<TweenScale>());
                GetComponent<TweenScale>().enabled = false;
                transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Builds the round history layout from the top down, using posY as a running offset in
        /// pixels, then sizes and centers the container to fit.
        /// </summary>
        public void SetHistory(PanelDataHistory hist)
        {
            // The bracketed hex prefixes are NGUI color tags for the text that follows.
            historyDate.text = "[866641]" + ((int)hist.startTime).ReturnDate();
            historyCount.text = "[866641]" + string.Format(ScriptLocalization.Get("fight.tornament.membersVisited"), "[c9b787]" + hist.countUsers.ToString());



            // The title objects and rows are added only on the first call, under historyDate's
            // grandparent; later calls only update them.
            if (objHostoryPanelWinners_1 == null)
            {
                objHostoryPanelWinners_1 = NGUITools.AddChild(historyDate.transform.parent.parent.gameObject, prefabHistoryTitle);
                objHostoryPanelWinners_2 = NGUITools.AddChild(historyDate.transform.parent.parent.gameObject, prefabHistoryTitle);

                // Exactly three winner rows exist, so winners past the third are never shown.
                for (int i = 0; i < 3; i++)
                {
                    objHostoryPanelWinnersElements_1.Add(NGUITools.AddChild(historyDate.transform.parent.parent.gameObject, prefabHistoryElement));
                    GameCore.Data.GeneralPrefs.SetObjActive(objHostoryPanelWinnersElements_1[i].transform.Find("bg_silver"), false);
                    GameCore.Data.GeneralPrefs.SetObjActive(objHostoryPanelWinnersElements_1[i].transform.Find("bg_gold"), true);
                }
            }

            objHostoryPanelWinners_1.transform.Find("title").GetComponent<UILabel>().text = ScriptLocalization.Get("Победители");
            objHostoryPanelWinners_2.transform.Find("title").GetComponent<UILabel>().text = ScriptLocalization.Get("Топ лучших");



            int posY = 145;

            if (hist.winners.Count > 0)
            {
                GameCore.Data.GeneralPrefs.SetObjActive(objHostoryPanelWinners_1, true);
                objHostoryPanelWinners_1.transform.localPosition = Vector3.down * posY;
                // Layout example: with two winners the title sits at 145, the rows at 205 and 285,
                // and posY ends at 365.
                posY += 60;
                for (int i = 0; i < objHostoryPanelWinnersElements_1.Count; i++)
                {
                    GameCore.Data.GeneralPrefs.SetObjActive(objHostoryPanelWinnersElements_1[i], hist.winners.Count > i);
                    if (hist.winners.Count > i)
                    {
                        objHostoryPanelWinnersElements_1[i].transform.Find("adout_clan_title").GetComponent<UILabel>().text = hist.winners[i].ToString();
                        ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(objHostoryPanelWinnersElements_1[i].transform.Find("IMG").GetComponent<UI2DSprite>(), hist.avatars[i]);
                        objHostoryPanelWinnersElements_1[i].transform.localPosition = Vector3.down * posY;
                        posY += 80;

                        FENNOVO_Button bt = objHostoryPanelWinnersElements_1[i].transform.Find("Btn").GetComponent<FENNOVO_Button>();
                        // Old handlers are removed first, so calling this again does not stack
                        // profile requests on one button.
                        bt.onClick.Clear();
                        // The id is copied per row so that each handler keeps its own player id.
                        int userId = hist.ids[i];
                        EventDelegate.Add(bt.onClick, () =>
                        {
                            // Ids that are 0 or below, or the local player's own id, do nothing on
                            // click.
                            if (userId > 0 && userId != Player.player_id)
                            {
                                AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
                                ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, userId);
                            }
                        });

                    }
                }
            }
            else
            {
                GameCore.Data.GeneralPrefs.SetObjActive(objHostoryPanelWinners_1, false);
                for (int i = 0; i < objHostoryPanelWinnersElements_1.Count; i++)
                {
                    GameCore.Data.GeneralPrefs.SetObjActive(objHostoryPanelWinnersElements_1[i], false);
                }
                // With no winners the whole history panel is hidden and the last-dead section is
                // skipped.
                panelHistory.gameObject.SetObjActive(false);
                return;
            }



            if (hist.lastDead.Count > 0)
            {
                // A single shared text label lists all last-dead names joined by ", ", and its
                // rendered height moves posY on.
                posY -= 10;
                GameCore.Data.GeneralPrefs.SetObjActive(objHostoryPanelWinners_2, true);
                GameCore.Data.GeneralPrefs.SetObjActive(prefabHistoryElementText, true);
                objHostoryPanelWinners_2.transform.localPosition = Vector3.down * posY;
                posY += 60;

                prefabHistoryElementText.GetComponent<UILabel>().text = string.Empty;
                for (int i = 0; i < hist.lastDead.Count; i++)
                {
                    if (i > 0)
                    {
                        prefabHistoryElementText.GetComponent<UILabel>().text += ", ";
                    }
                    prefabHistoryElementText.GetComponent<UILabel>().text += hist.lastDead[i].ToString();
                }
                prefabHistoryElementText.transform.localPosition = Vector3.down * (posY - 20);
                posY += prefabHistoryElementText.GetComponent<UILabel>().height + 20;
            }
            else
            {
                GameCore.Data.GeneralPrefs.SetObjActive(objHostoryPanelWinners_2, false);
                GameCore.Data.GeneralPrefs.SetObjActive(prefabHistoryElementText, false);
            }
            // The container height matches the content, and it is moved up by half of (posY + 100)
            // to keep it centered.
            historyDate.transform.parent.parent.GetComponent<UIWidget>().height = posY;
            historyDate.transform.parent.parent.localPosition = Vector3.up * (posY + 100) * 0.5f;
            panelHistory.gameObject.SetObjActive();
        }

        /// <summary>
        /// Shows the battle view; Update then stops polling and starts watching rewardTimer.
        /// </summary>
        public void SetBattle()
        {
            PanelMain.SetObjActive(false);
            PanelBattle.SetObjActive(true);
            panelHistory.gameObject.SetObjActive(false);
            labelTimeLeft.gameObject.SetObjActive(false);
        }

        private void ButtonInfo()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "survival");
        }

        private void ButtonHistory()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.Survival, PvpRequestConfigurator.RequstTypeEnum.History, SurvivalRequest.Inst.SendNotBattle);
        }

        private void ButtonDoor()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);


            // The door parent's tween plays at once, without waiting for the server's reply to the
            // enter request.
            objDoor.transform.parent.GetComponent<TweenPosition>().PlayTweenAnimationFromStart(true);

            // Queued under the key "survival_door" through ActionManager.
            ActionManager.RequestAdd(() =>
            {
                SurvivalRequest.Inst.SendEnter();
            }, "survival_door");
        }

        private void ButtonStart()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(() =>
            {
                SurvivalRequest.Inst.SendStart();
            });
        }
        /// <summary>
        /// Wired once from the guarded Awake; ButtonDoor, ButtonHistory, ButtonInfo and ButtonStart
        /// are reached only through these handlers.
        /// </summary>
        private void InitButtons()
        {
            EventDelegate.Add(btnDoor.onClick, () =>
            {
                ButtonDoor();
            });


            EventDelegate.Add(btnHistory.onClick, () =>
            {
                ButtonHistory();
            });


            EventDelegate.Add(btnInfo.onClick, () =>
            {
                ButtonInfo();
            });


            EventDelegate.Add(btnStart.onClick, () =>
            {
                ButtonStart();
            });


            EventDelegate.Add(btnExit.onClick, () =>
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            });
        }


        /// <summary>
        /// Passes true for figures whose index is at or above count and false for the rest, for
        /// both their position and alpha tweens.
        /// </summary>
        private void SetCountWaitPlayers(int count)
        {
            for (int i = 0; i < listAnimPlayers.Count; i++)
            {
                GameCore.Data.GeneralPrefs.SetTweensToNull(i >= count, listAnimPlayers[i].GetComponent<TweenPosition>(), listAnimPlayers[i].GetComponent<TweenAlpha>());
            }
        }

        /// <summary>
        /// Stage 1 plays the door tween forward and stage 3 plays it backward, both from the start.
        /// Stage 2 passes false to SetTweensToNull, and 0 or any other value passes true.
        /// </summary>
        private void PlayDoorAnimation(int stage)
        {

            switch (stage)
            {
                case 1:
                    objDoor.GetComponent<TweenPosition>().PlayTweenAnimationFromStart(true);
                    break;
                case 2:
                    GameCore.Data.GeneralPrefs.SetTweensToNull(false, objDoor.GetComponent<TweenPosition>());
                    break;
                case 3:
                    objDoor.GetComponent<TweenPosition>().PlayTweenAnimationFromStart(false);
                    break;
                default:
                    GameCore.Data.GeneralPrefs.SetTweensToNull(true, objDoor.GetComponent<TweenPosition>());
                    break;
            }
        }

        /// <summary>
        /// Runs every frame on the main panel and drives the countdown label and the flash from
        /// lastPanelData.
        /// </summary>
        private void UpdateCooldown()
        {
            if (lastPanelData == null)
            {
                return;
            }
            // Phases above 2 hide the prefix, use the smaller font and leave the text empty, and
            // nothing below runs for them.
            if (lastPanelData.phase > 2)
            {
                labelTimeLeftPrefix.gameObject.SetObjActive(false);
                labelTimeLeft.fontSize = 36;
                if (lastPanelData.phase == 3)
                {
                    labelTimeLeft.text = string.Empty;
                }
                else if (lastPanelData.phase == 4)
                {
                    labelTimeLeft.text = string.Empty;
                }

                return;
            }
            labelTimeLeft.gameObject.SetObjActive(TimerStat == 1);
            // When the phase 1 countdown reaches zero, a user with status 5 gets one flash and
            // zoom, and a quick poll is asked for in every case.
            if (lastPanelData.phase == 1 && lastPanelData.timeLeft.cooldown <= 0)
            {
                if (lastPanelData.userStatus == 5 && !isFlashPlayed)//GetOut
                {
                    // The countdown text stays empty for the next 5 seconds, even while
                    // UpdateCooldown keeps running.
                    prevent_timer_update = Time.realtimeSinceStartup + maxTimeUpdate;
                    labelTimeLeft.text = string.Empty;
                    isFlashPlayed = true;

                    GetComponent<TweenScale>().PlayTweenAnimationFromStart(true);

                    // onEnd is cleared before the callback is added, so only this handler stops
                    // the scale tween when the flash ends.
                    ActionManager.Instance.State.Flash.onEnd.Clear();
                    if (ActionManager.Instance.State.Flash.play_stat == 1)
                    {
                        ActionManager.Instance.State.Flash.PlayForward(StateMachine.currentState);
                    }
                    EventDelegate.Add(ActionManager.Instance.State.Flash.onEnd, () =>
                    {
                        GameCore.Data.GeneralPrefs.SetTweensToNull(true, GetComponent<TweenScale>());
                        GetComponent<TweenScale>().enabled = false;
                    });
                }

                // Setting 0.01 means Update sends the next poll almost at once once no requests
                // are queued.
                timeUpdater = 0.01f;
            }

            if (TimerStat == 1)
            {
                labelTimeLeft.fontSize = 48;
                labelTimeLeftPrefix.gameObject.SetObjActive();
                // The timer text is written only after prevent_timer_update has passed.
                if (Time.realtimeSinceStartup > prevent_timer_update)
                {
                    labelTimeLeft.text = lastPanelData.timeLeft.cooldown.SecondsToCooldown();
                }

                // This only turns the label on and never off; hiding it is left to the TimerStat
                // check above.
                if (lastPanelData.timeLeft.cooldown > 2)
                {
                    labelTimeLeft.gameObject.SetObjActive();
                }
            }
        }

        /// <summary>
        /// Moves the waiting figures in step with the phase 1 countdown, one figure after another
        /// as time passes.
        /// </summary>
        private void UpdateCharsAnimator()
        {
            if (lastPanelData == null)
            {
                return;
            }

            bool isMain = lastPanelData.RT == PvpRequestConfigurator.RequstTypeEnum.Main;
            int stat = -1;
            // stat is the index of the last figure that has entered, and it stays -1 outside phase
            // 1 or while cooldown is at 840 or more.
            if (lastPanelData.phase == 1 && lastPanelData.timeLeft.cooldown < enterTimeFull)
            {
                // Example: with 4 figures timePer is 210; a cooldown of 500 passes the checks for
                // i = 0 (840) and i = 1 (630) but stops at i = 2 (420), so figures 0 and 1 count
                // as entered.
                float timePer = enterTimeFull / (float)listAnimPlayers.Count;

                for (int i = 0; i < listAnimPlayers.Count; i++)
                {
                    if (lastPanelData.timeLeft.cooldown > enterTimeFull - timePer * i)
                    {
                        break;
                    }
                    stat = i;
                }
            }

            for (int i = 0; i < listAnimPlayers.Count; i++)
            {
                bool isEnter = i <= stat;
                // For Main replies the figure tweens are set straight to their state; for other
                // replies they are animated.
                if (isMain)
                {
                    GameCore.Data.GeneralPrefs.SetTweensToNull(!isEnter, listAnimPlayers[i].GetComponent<TweenPosition>());
                }
                else
                {
                    // A figure plays only when its tween is idle at the matching end, so a tween
                    // that is already moving is never restarted.
                    if (isEnter && listAnimPlayers[i].GetComponent<TweenPosition>().enabled == false && listAnimPlayers[i].GetComponent<TweenPosition>().tweenFactor == 0)
                    {
                        listAnimPlayers[i].GetComponent<TweenPosition>().PlayTweenAnimationFromStart(true);
                    }
                    if (!isEnter && listAnimPlayers[i].GetComponent<TweenPosition>().enabled == false && listAnimPlayers[i].GetComponent<TweenPosition>().tweenFactor == 1)
                    {
                        listAnimPlayers[i].GetComponent<TweenPosition>().PlayTweenAnimationFromStart(false);
                    }
                }
            }
        }
    }
}
