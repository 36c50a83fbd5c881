/*
 * Drives the tournament screen. The network layer pushes snapshots into Set, SetEnter,
 * SetUpdateCounter and SetHistory, and the component redraws the door, countdown, member markers,
 * title and sub-scenes from them. Set branches on phase: below 2 is registration with a countdown,
 * 2 is waiting, 3 is watching or win, and 4 is finished. Update runs every frame and recomputes
 * the remaining time from a stored server value plus the local DateTime it arrived at. It also
 * queues a fresh HeroTournament_Request when the countdown ends, or whenever a six-second bucket
 * changes while the player is entered. The watching and waiting panels are sibling components on
 * the same GameObject, and the per-player win and pending-history flags live in PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Tooltip;
using I2.Loc;

namespace GameCore.UI.HeroTournament
{
    /// <summary>
    /// Holds inspector references plus the last server snapshot. Most drawing dereferences
    /// panel_data, so a Set* call must come before anything that reads it outside Update's null
    /// guard.
    /// </summary>
    public class UIHeroTournament : MonoBehaviour, UI.Common.UIRootNode
    {
        // основные данные
        private const int CanEnterTime_s = 15 * 60; // пора выбирать состав за 15 минут
        /// <summary>
        /// Applies together with the level-12 rule only to typeId 1 in CanEnterStat, and is also
        /// printed in the OnEnter tooltip.
        /// </summary>
        private const int MinStrength = 400; // минимальная сила

        /// <summary>
        /// While entered and more than 3 s remain, UpdateTimer re-requests data whenever tts / 6
        /// changes. For example, tts dropping from 120 to 119 moves the bucket from 20 to 19 and
        /// fires one request.
        /// </summary>
        private const int SecsBetweenCounterUpdate = 6;
        // Синглтон
        private static UIHeroTournament InstVal;
        /// <summary>
        /// Resolved from ActionManager's scene state on first access and cached afterwards. The
        /// static setters isTornRoundWinStat and isWaitHistory go through it, so they need this
        /// component in the current scene.
        /// </summary>
        public static UIHeroTournament Inst
        {
            get
            {
                if (InstVal == null)
                {
                    InstVal = ActionManager.Instance.State.GetSceneComponent<UIHeroTournament>();
                }
                return InstVal;
            }
        }

        private static UIHeroTournament_Watching InstWatchingVal;
        /// <summary>
        /// Read from Inst's GameObject, so the watching component has to sit on the same object as
        /// this one.
        /// </summary>
        public static UIHeroTournament_Watching InstWatching
        {
            get
            {
                if (InstWatchingVal == null)
                {
                    InstWatchingVal = Inst.gameObject.GetComponent<UIHeroTournament_Watching>();
                }
                return InstWatchingVal;
            }
        }
        private static UIHeroTournament_Waiting InstWaitingVal;
        /// <summary>
        /// Same lookup as InstWatching: the waiting component must live on this GameObject.
        /// </summary>
        public static UIHeroTournament_Waiting InstWaiting
        {
            get
            {
                if (InstWaitingVal == null)
                {
                    InstWaitingVal = Inst.gameObject.GetComponent<UIHeroTournament_Waiting>();
                }
                return InstWaitingVal;
            }
        }

        // Заголовок
        [Header("ССылки на объекты", order = 1)]
        public UILabel titleName;
        /// <summary>
        /// Gets the countdown digits in UpdateTimer. It is emptied once the tournament has started
        /// or finished.
        /// </summary>
        public UILabel labelTimer;
        public UILabel labelTimer2;
        public UILabel labelDoorEnter;
        public UILabel labelTotalCount;
        public UI2DSprite sprLionDoor;
        public TweenPosition doorAnimLeft;
        public TweenPosition doorAnimRight;
        public GameObject objBtnHistory; // исчезает если на турнир уже записались
        /// <summary>
        /// UpdateEnterStatus hides this object every time it runs, whatever the entry state.
        /// </summary>
        public GameObject objBtnChat; // исчезает если на турнир уже записались
        public GameObject infoPanel;
        public GameObject chatPanel;
        /// <summary>
        /// Markers that tween in one by one as the start nears. UpdateMembers spreads their trigger
        /// times evenly over the last CanEnterTime_s seconds.
        /// </summary>
        public TweenPosition[] tpArrayMembersWait;
        public UI2DSprite sprLionRed;
        public UI2DSprite sprLionGreen;

        [Header("Спрайты", order = 1)]
        public GameObject[] objHeaderTitul;

        [Header("Цвета", order = 1)]
        public Color colCanEnter;       // цвет кнопки ВХОД
        public Color colNotCanEnter;    // цвет если ПОЗДНО

        /// <summary>
        /// Seconds left before the lion-door scale tween is replayed if entry was not confirmed. A
        /// value of 0 or less disables this countdown in Update.
        /// </summary>
        private float doorScaleTimer;
        /// <summary>
        /// Server seconds-until-start plus one, captured at timeDateSet. A value of 0 makes
        /// GetTimeToStart return 0.
        /// </summary>
        private int timeToStart_s;
        private DateTime timeDateSet;
        /// <summary>
        /// typeId 1, 4 and 5 each get their own entry rule and title. Any other id uses the main
        /// title and only the timing rule.
        /// </summary>
        public class PanelDataTorneyType
        {
            public int typeId;          // тип турнира
            public int winners;
            public int members;
            public bool useBet;         // для дуэлей
            public int maxStrengthLimit;
            /// <summary>
            /// For typeId 4 and 5, a non-empty value blocks entry in CanEnterStat and is shown
            /// verbatim as the OnEnter tooltip.
            /// </summary>
            public string warningMessage = string.Empty;
        }

        public class PanelDataUserData
        {
            public int status;          // 0 Не записан, 1 Вышел, 2 Записан, 3 Играет, 4 Выбыл, 5 Проиграл, 6 Выиграл турнир
            public int round;
            public int id;
            public string userName;
            public string avatar;
            public int healthMax;
            public int healthCur;
            public int str;
            public int def;
            public bool hasBonus;
            public int bonusPrice;
            public int dodge_cooldown = -1;

            public int attackersNum;

            public int hitNum;
            public int abilityRage;
            public int abilityPunch;
            public int abilityBlock;
            public int abilityProtect;
            public int healButtonStat;
        }
        public class PanelDataHeroData
        {
            public int id;
            public string name;
            public int totalStats;
            public int healthCur;
            public int healthMax;
            public string avatar;
        }

        // История турнира
        public class PanelDataHistory
        {
            public int startTime;
            public int countPlayers;
            public List<PanelDataHeroData> winners = new List<PanelDataHeroData>();
            public List<PanelDataHeroData> finalists = new List<PanelDataHeroData>();
            public List<PanelDataHeroData> halfFinalist = new List<PanelDataHeroData>();
            public PanelDataTorneyType tornTypeData = new PanelDataTorneyType();
        }
        public class PanelData
        {
            /// <summary>
            /// Set treats values below 2 as registration, 2 as waiting, 3 as running and 4 as
            /// finished. GetTimeToStart returns -1 for anything above 3.
            /// </summary>
            public int phase;
            /// <summary>
            /// Set copies this plus one into timeToStart_s only during registration phases.
            /// </summary>
            public int time_left;
            /// <summary>
            /// Feeds GetRoundName and the header index in UpdateTitleHeaderObj.
            /// </summary>
            public int curRound;
            /// <summary>
            /// When true, GetRoundName(0) returns the qualification name and UpdateTitleHeaderObj
            /// uses the last header object.
            /// </summary>
            public int totalMemberCount;
            public bool isQualRound;
            public bool canUseBonuses = true;

            public int aliveUsersCnt;
            public int aliveCmdCnt;      // only for командный
            public int cmdAliveUsersCnt; // only for командный

            public PanelDataTorneyType tornTypeData = new PanelDataTorneyType();
            public PanelDataUserData tornUserData = new PanelDataUserData();
            public PanelDataUserData tornTargetData = new PanelDataUserData();
            public List<PanelDataHeroData> listHeroes = new List<PanelDataHeroData>();
            public List<PanelData_FightLog> listLogs = new List<PanelData_FightLog>();
            // на фазе 4 только
            public List<PanelData_FightLog> listFinalLogs = new List<PanelData_FightLog>();
            public List<PanelData_FightLog> listRoundLogs = new List<PanelData_FightLog>();
        }

        public class PanelData_FightLog
        {
            public int num;
            public int from_id;
            public string from_name;
            public int to_id;
            public string to_name;
            public int action;
            public int value;
        }

        /// <summary>
        /// SetHistory sets this to 120. OnHistoryShow refetches once GetTimeHistory, measured from
        /// timeDateHistory, is 0 or below.
        /// </summary>
        private int historyUpdateTimer;
        private DateTime timeDateHistory;

        // время окончания раунда
        [NonSerialized]
        public int roundFinTimer;
        [NonSerialized]
        public DateTime timeFinRound;

        /// <summary>
        /// Round for which the win sound last played. The -1 start, also restored in OnEnter, makes
        /// the first winning round always play it.
        /// </summary>
        public static int lastRoundWin = -1;

        /// <summary>
        /// Keyed by player id, so several accounts on one device keep separate values.
        /// </summary>
        public static int tornRoundWinStat
        {
            get { return PlayerPrefs.GetInt("TornRoundWinStat_" + Player.player_id.ToString(), 0); }
            set { PlayerPrefs.SetInt("TornRoundWinStat_" + Player.player_id.ToString(), value); }
        }
        /// <summary>
        /// Setting true also drops the cached history, so the next OnHistoryShow has to request it
        /// again.
        /// </summary>
        public static bool isTornRoundWinStat
        {
            get { return PlayerPrefs.GetInt("isTornRoundWinStat_" + Player.player_id.ToString(), 0) == 1; }
            set
            {
                if (value)
                {
                    PlayerPrefs.SetInt("isTornRoundWinStat_" + Player.player_id.ToString(), 1);
                    Inst.panel_data_history = null;
                }
                else
                {
                    PlayerPrefs.SetInt("isTornRoundWinStat_" + Player.player_id.ToString(), 0);
                }
            }
        }
        /// <summary>
        /// True while a freshly generated history is expected. Set shows the cached history right
        /// away if one is present, and SetHistory with isActive clears the flag. Setting true also
        /// discards the cache.
        /// </summary>
        public static bool isWaitHistory
        {
            get { return PlayerPrefs.GetInt("isWaitTornamentHistory_" + Player.player_id.ToString(), 0) == 1; }
            set
            {
                if (value)
                {
                    PlayerPrefs.SetInt("isWaitTornamentHistory_" + Player.player_id.ToString(), 1);
                    Inst.panel_data_history = null;
                }
                else
                {
                    PlayerPrefs.SetInt("isWaitTornamentHistory_" + Player.player_id.ToString(), 0);
                }
            }
        }

        /// <summary>
        /// Null until the first Set* call. Update returns early while it is null, so no timer work
        /// runs before data arrives.
        /// </summary>
        [NonSerialized]
        public PanelData panel_data;
        [NonSerialized]
        public PanelDataHistory panel_data_history;

        public UITournamentHistory HistoryDataComponent;

        /// <summary>
        /// Remembers that a positive countdown was drawn, so exactly one refresh request is queued
        /// at the moment the countdown reaches zero or below.
        /// </summary>
        private bool isTimerActive;

        private bool isEntered
        {
            get
            {
                if (panel_data == null)
                {
                    return false;
                }
                return panel_data.tornUserData.status == 2;
            }
        }

        /// <summary>
        /// Returns -1 once finished (phase 4+) and 0 while waiting or running (phase 2–3) or when
        /// no start time is stored. Otherwise it returns seconds derived from timeToStart_s and the
        /// moment it was stored. UpdateTimer reads -1 as finished and 0 as in progress.
        /// </summary>
        private int GetTimeToStart()
        {
            if (panel_data.phase > 3)
            {
                return -1;
            }
            if (panel_data.phase > 1)
            {
                return 0;
            }
            if (timeToStart_s == 0)
            {
                return 0;
            }
            return Player.GetDeltatTime(timeToStart_s, timeDateSet);
        }
        /// <summary>
        /// Checks are ordered: phase first, then the type's own requirement, then timing. For
        /// example, typeId 1 at level 15 with strength 500 gives 0 with 20 minutes left (1200 ≥
        /// 900) and 1 with 10 minutes left. At level 11 it gives -1 regardless of time.
        /// </summary>
        private int CanEnterStat
        {
            get
            {
                // -2 - tournament has started
                if (panel_data.phase > 1)
                {
                    return -2;
                }
                if (panel_data.tornTypeData.typeId == 1)
                {
                    // -1 - if lvl < 12 or play_str < MinStrength
                    if (Player.level < 12 || Player.strength < MinStrength)
                    {
                        return -1;
                    }
                }
                else if (panel_data.tornTypeData.typeId == 4)
                {
                    if (!string.IsNullOrEmpty(panel_data.tornTypeData.warningMessage))
                    {
                        return -1;
                    }
                }
                else if (panel_data.tornTypeData.typeId == 5)
                {
                    if (!string.IsNullOrEmpty(panel_data.tornTypeData.warningMessage))
                    {
                        return -1;
                    }
                }

                // 0 - рано пока записываться
                if (GetTimeToStart() >= CanEnterTime_s)
                {
                    return 0;
                }

                // 1 - можно записаться
                return 1;
            }
        }

        private float timeTitleUpdate;
        public static string GetRoundName()
        {
            return GetRoundName(0);
        }
        /// <summary>
        /// dif offsets from the current round, and the qualification name applies only when dif is
        /// 0. Rounds 1 and 2 have fixed names. Round n otherwise shows "1/" + 2^(n-1), so curRound
        /// 3 gives "1/4", and curRound 3 with dif 1 gives "1/8".
        /// </summary>
        public static string GetRoundName(int dif)
        {
            if (Inst.panel_data == null)
            {
                return string.Empty;
            }
            if (Inst.panel_data.isQualRound && dif == 0)
            {
                return ScriptLocalization.fight_tornament_round0;
            }
            dif += Inst.panel_data.curRound;
            if (dif == 1)
            {
                return ScriptLocalization.fight_tornament_round1;
            }
            if (dif == 2)
            {
                return ScriptLocalization.fight_tornament_round2;
            }
            return string.Format(ScriptLocalization.fight_tornament_roundX, "1/" + (int)Mathf.Pow(2f, dif - 1f));
        }

        /// <summary>
        /// Returns 0 before SetHistory has ever run, which makes OnHistoryShow request history.
        /// </summary>
        private int GetTimeHistory()
        {
            if (historyUpdateTimer == 0)
            {
                return 0;
            }
            return Player.GetDeltatTime(historyUpdateTimer, timeDateHistory);
        }

        public int GetTimeRound()
        {
            if (roundFinTimer == 0)
            {
                return 0;
            }
            return Player.GetDeltatTime(roundFinTimer, timeFinRound);
        }
        /// <summary>
        /// The setter stores the server value and stamps the current time. The getter returns the
        /// derived remaining time, not the stored value.
        /// </summary>
        public static int roundFinTimeStat
        {
            get { return Inst.GetTimeRound(); }
            set
            {
                Inst.roundFinTimer = value;
                Inst.timeFinRound = DateTime.Now;
            }
        }

        /// <summary>
        /// Main entry for server snapshots. It stores the data, then switches sub-scenes, timers
        /// and door animations by phase. Phases 2 and 3 change the scene only for statuses 3, 5 and
        /// 6; other statuses leave the current scene as it was.
        /// </summary>
        public void Set(PanelData data)
        {
            panel_data = data;
            // если не идет
            if (panel_data.phase < 2)
            {
                // открываем скрываем панельки 
                ActivateScene(null);

                // если только сгенерили и ждем
                if (isWaitHistory && panel_data_history != null)
                {
                    SetHistory(panel_data_history, true);
                }

                // время до начала
                timeToStart_s = data.time_left + 1;
                timeDateSet = DateTime.Now;

                // стартовая дата для показа анимации
                UpdateMembers(true);

                // показываем сразу
                Update();

                // убираем анимации
                GeneralPrefs.SetTweensToNull(!isEntered, doorAnimLeft, doorAnimRight);
                if (!isEntered)
                {
                    GeneralPrefs.SetTweensToNull(true, sprLionDoor.GetComponent<TweenScale>());
                }
                UpdateMembers(true);

            } else if (panel_data.phase == 2)
            {

                // линия ожидания
                if (panel_data.tornUserData.status == 3 ||
                    panel_data.tornUserData.status == 5 ||
                    panel_data.tornUserData.status == 6)
                {
                    ActivateScene("waiting");
                    InstWaiting.Set();
                }

            } else if (panel_data.phase == 3) // если идет
            {
                if (panel_data.tornUserData.status == 3 ||
                    panel_data.tornUserData.status == 5 ||
                    panel_data.tornUserData.status == 6)
                {
                    // Logs are appended before the watching panel's Set runs, so that call already
                    // sees this round's entries.
                    InstWatching.AddNewMessage(panel_data.listRoundLogs);
                    InstWatching.Set();

                    if (isTornRoundWinStat)
                    {
                        // звук при переходе в победный раунд
                        if (lastRoundWin != panel_data.curRound)
                        {
                            lastRoundWin = panel_data.curRound;
                            AudioManager.PlaySound(AudioManager.SoundList.DailyReward);
                        }

                        ActivateScene("win");
                    }
                    else
                    {
                        ActivateScene("watching");
                    }
                }

            } else if (panel_data.phase == 4) // если завершился
            {
                // видно информацию об окончании турнира, где данные об участниках которые прошли +
                // список всех кто зарился на турнир, победителей и финалистов
                // активны кнопки Новый турнир, История

                // открываем скрываем панельки 
                ActivateScene(null);

                // если только сгенерили и ждем
                if (isWaitHistory && panel_data_history != null)
                {
                    // Plays the reward sound only when a waited-for history is shown at the end,
                    // not for every phase-4 snapshot.
                    AudioManager.PlaySound(AudioManager.SoundList.DailyReward);
                    SetHistory(panel_data_history, true);
                }

                // время до начала
                timeToStart_s = 0;
                timeDateSet = DateTime.Now;

                // убираем анимации
                GeneralPrefs.SetTweensToNull(true, doorAnimLeft, doorAnimRight);
                GeneralPrefs.SetTweensToNull(true, sprLionDoor.GetComponent<TweenScale>());

                // Update calls UpdateEnterStatus only during registration phases, so the finished
                // state has to draw it here once.
                UpdateEnterStatus();
                UpdateTimer();
            }
        }

        /// <summary>
        /// Handles the enter response. Status 2 opens the doors. Otherwise doorScaleTimer becomes
        /// 0.01, so the next registration-phase Update replays the door scale tween almost at once.
        /// </summary>
        public void SetEnter(PanelData data)
        {
            panel_data = data;
            if (data.tornUserData.status == 2)
            {
                OpenDoorAnimation();
            }
            else
            {
                doorScaleTimer = 0.01f;
            }
        }

        public void SetUpdateCounter(PanelData data)
        {
            panel_data = data;
            Update();
        }

        /// <summary>
        /// Caches the history and starts a 120-second validity window for OnHistoryShow. isActive
        /// shows the panel and clears isWaitHistory; clearing it does not drop the cache, only
        /// setting it true does.
        /// </summary>
        public void SetHistory(PanelDataHistory dataHistory, bool isActive)
        {
            panel_data_history = dataHistory;
            timeDateHistory = DateTime.Now;
            historyUpdateTimer = 120;

            // активация из сохранения
            HistoryDataComponent.Set(dataHistory);
            // если с сервера пришло то сразу включается
            if (isActive)
            {
                GeneralPrefs.SetObjActive(HistoryDataComponent.gameObject);
                isWaitHistory = false;
            }
        }
        /// <summary>
        /// Runs each frame and is also called from Set and SetUpdateCounter. Title resizing and the
        /// enableTimer countdown run even while panel_data is null.
        /// </summary>
        private void Update()
        {
            UpdateTitlePosition();
            // на анимацию
            if (enableTimer > 0)
            {
                enableTimer--;
            }

            if (panel_data == null)
            {
                return;
            }
            UpdateTimer();
            if (panel_data != null && panel_data.phase < 2)
            {
                UpdateEnterStatus();
                // If entry is confirmed while this countdown is running, the timer stops.
                // Otherwise, once it expires, the scale tween plays again from the start. OnEnter
                // arms it with 3 seconds.
                if (doorScaleTimer > 0)
                {
                    if (isEntered)
                    {
                        doorScaleTimer = 0;
                    }
                    else
                    {
                        doorScaleTimer -= Time.deltaTime;
                        if (doorScaleTimer <= 0)
                        {
                            GeneralPrefs.PlayTweenAnimationFromStart(sprLionDoor.GetComponent<TweenScale>(), false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Counts down frames after enable. Marker sounds in UpdateMembers stay silent until it
        /// reaches 0, so markers catching up on open don't all play a sound.
        /// </summary>
        private int enableTimer = 3;

        /// <summary>
        /// Last tts / SecsBetweenCounterUpdate bucket seen. -1 means the next entered frame only
        /// records a bucket and does not send a request.
        /// </summary>
        private int lastTimeUpdateCounter = -1;

        /// <summary>
        /// Clears the tournament battle memory and resets the door scale tween. It also restarts
        /// the three-frame sound delay and the one-second title resize window.
        /// </summary>
        void OnEnable()
        {
            UnityEngine.Debug.Log("AAAA");
            // очищаем запись в коллизеуме
            FENNOVO_log_list_2.ClearMemoryColisey(UIFightPvpArena.BattleType.Turnament.ToString());

            GeneralPrefs.SetTweensToNull(true, sprLionDoor.GetComponent<TweenScale>());
            enableTimer = 3;
            timeTitleUpdate = 1f;
        }
        /// <summary>
        /// Drops the cached history and hides panels and tweens so the next opening starts from a
        /// clean layout.
        /// </summary>
        void OnDisable()
        {
            SetNull();
        }
        /// <summary>
        /// A non-null starting value, so the first ActivateScene(null) still passes the change
        /// check and hides every scene.
        /// </summary>
        private string activeSceneKey = "abc";
        [Header("Сцены", order = 1)]
        public List<GameObject> listScenes = new List<GameObject>();
        public List<string> listKeys = new List<string>();
        /// <summary>
        /// Repeating the current key does nothing. Any non-null key hides infoPanel first. Each
        /// scene then becomes active only if its key matches, so null turns all of them off.
        /// </summary>
        public void ActivateScene(string key)
        {
            if (key != activeSceneKey)
            {
                if (key != null)
                {
                    GeneralPrefs.SetObjActive(infoPanel, false);
                }
                activeSceneKey = key;
                for (int a = 0; a < listScenes.Count; a++)
                {
                    GeneralPrefs.SetObjActive(listScenes[a], listKeys[a] == key);
                }
            }
        }

        /// <summary>
        /// Clearing panel_data_history here means the next OnHistoryShow asks the server again.
        /// </summary>
        private void SetNull()
        {
            GeneralPrefs.SetObjActive(infoPanel, false);
            GeneralPrefs.SetTweensToNull(true, sprLionDoor.GetComponent<TweenScale>());
            doorScaleTimer = 0f;

            panel_data_history = null;

            ActivateScene(null);

            for (int a = 0; a < tpArrayMembersWait.Length; a++)
            {
                GeneralPrefs.SetTweensToNull(true, tpArrayMembersWait[a]);
            }
        }
        /// <summary>
        /// Positive time shows the "before start" label raised 23 units with digits below it, for
        /// example 36-point text at 1000 s left and 50-point dotted text at 600 s. Otherwise the
        /// label is centred with the finished or in-progress text. The first frame past zero queues
        /// one refresh request unless the tournament has finished.
        /// </summary>
        private void UpdateTimer()
        {
            int tts = GetTimeToStart();
            if (tts > 0)
            {
                labelTimer.transform.localPosition = Vector3.up * 23;
                labelTimer.text = ScriptLocalization.fight_beforeStart;
                if (tts > CanEnterTime_s)
                {
                    labelTimer2.text = StringTools.SecondsToTwoCount(GetTimeToStart());
                    labelTimer2.fontSize = 36;
                }
                else
                {
                    labelTimer2.text = StringTools.SecondsToTwoCountWithDots(GetTimeToStart());
                    labelTimer2.fontSize = 50;
                }

                isTimerActive = true;
            }
            else
            {
                labelTimer.transform.localPosition = Vector3.zero;
                labelTimer2.text = string.Empty;
                if (tts == -1) // закончился
                {
                    labelTimer.text = string.Format(ScriptLocalization.fight_tornament_finished, "\n");
                } else // идет
                {
                    labelTimer.text = string.Format(ScriptLocalization.fight_tornament_inProcess, "\n");
                }
                if (isTimerActive)
                {
                    isTimerActive = false;
                    if (panel_data.phase < 4)
                    {
                        ActionManager.RequestAdd(() => { ActionManager.Request<HeroTournament_Request>().Send(); });
                    }
                }
            }

            // Markers belong to the registration countdown, so they are only advanced before the
            // tournament runs.
            if (panel_data.phase < 3)
            {
                UpdateMembers(false);
            }

            // For example, entered with tts 125 then 119: the bucket goes 20 → 19 and one request
            // is queued. Once tts is 3 or less, no further bucket requests are sent.
            if (tts > 3 && isEntered)
            {
                if (lastTimeUpdateCounter == -1)
                {
                    lastTimeUpdateCounter = tts / SecsBetweenCounterUpdate;
                }
                else
                {
                    if (lastTimeUpdateCounter != tts / SecsBetweenCounterUpdate)
                    {
                        lastTimeUpdateCounter = tts / SecsBetweenCounterUpdate;
                        ActionManager.RequestAdd(() => { ActionManager.Request<HeroTournament_Request>().Send(); });
                    }
                }
            }
        }
        /// <summary>
        /// Maps -2, -1 and 0 to the closed label with the red lion, and 1 to the enter label with
        /// the green lion. It then sets the title by typeId, hides the history button once entered,
        /// and refreshes the member count.
        /// </summary>
        private void UpdateEnterStatus()
        {
            switch (CanEnterStat)
            {
                case -2:
                case -1:
                case 0:
                    labelDoorEnter.text = ScriptLocalization.main_closed.ToUpper();
                    labelDoorEnter.color = colNotCanEnter;
                    GeneralPrefs.SetObjActive(sprLionGreen.gameObject, false);
                    GeneralPrefs.SetObjActive(sprLionRed.gameObject, true);
                    break;
                case 1:
                    labelDoorEnter.text = ScriptLocalization.main_enter.ToUpper();
                    labelDoorEnter.color = colCanEnter;
                    GeneralPrefs.SetObjActive(sprLionGreen.gameObject, true);
                    GeneralPrefs.SetObjActive(sprLionRed.gameObject, false);
                    break;
            }
            if (panel_data.tornTypeData.typeId == 1)
            {
                ChangeTitle(string.Format(ScriptLocalization.fight_tornament_name_XvsY, 1, 5));
            } else if (panel_data.tornTypeData.typeId == 4)
            {
                ChangeTitle(ScriptLocalization.Get("Турнир новичков"));
            }
            else if (panel_data.tornTypeData.typeId == 5)
            {
                ChangeTitle(ScriptLocalization.Get("Турнир охотников"));
            } else
            {
                ChangeTitle(ScriptLocalization.fight_tornament_name_main);
            }

            GeneralPrefs.SetObjActive(objBtnHistory, !isEntered);
            GeneralPrefs.SetObjActive(objBtnChat, false);

            if (panel_data != null)
            {
                labelTotalCount.text = string.Format(ScriptLocalization.fight_tornament_heroesCount, panel_data.totalMemberCount.ToString());
            }
        }

        /// <summary>
        /// Marker a triggers at CanEnterTime_s - stepT·a, with stepT = 900 / (count + 1). With 4
        /// markers, stepT is 180 and the thresholds are 900, 720, 540 and 360. The non-forced pass
        /// skips markers already playing (enabled) or finished (tweenFactor 1).
        /// </summary>
        private void UpdateMembers(bool isForced)
        {
            int tts = GetTimeToStart();
            int cntS = tpArrayMembersWait.Length;
            int stepT = (int)(CanEnterTime_s / (cntS + 1));
            if (isForced)
            {
                for (int a = 0; a < cntS; a++)
                {
                    bool needOn = tts > CanEnterTime_s - stepT * a;
                    GeneralPrefs.SetTweensToNull(needOn, tpArrayMembersWait[a]);
                }
            }
            else
            {
                for (int a = 0; a < cntS; a++)
                {
                    if (tpArrayMembersWait[a].enabled || tpArrayMembersWait[a].tweenFactor == 1)
                    {
                        continue;
                    }
                    if (tts < CanEnterTime_s - stepT * a)
                    {
                        // The sound is suppressed for the first frames after enable, and while the
                        // right door tween is still at its start position.
                        if (enableTimer <= 0 && doorAnimRight.tweenFactor != 0)
                        {
                            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens);
                        }
                        GeneralPrefs.PlayTweenAnimations(tpArrayMembersWait[a]);
                    }
                }
            }
        }

        /// <summary>
        /// Works only when the text actually changes. The parent width becomes 105 + max(195, label
        /// width) + 28, so a 250-wide label gives 383 and a 150-wide label gives 328. It also
        /// restarts the one-second re-measure window.
        /// </summary>
        private void ChangeTitle(string newTitle)
        {
            if (titleName.text != newTitle)
            {
                titleName.text = newTitle;
                titleName.UpdateNGUIText();
                int minWidth = 195;
                if (titleName.width > minWidth)
                {
                    minWidth = titleName.width;
                }
                titleName.transform.parent.GetComponent<UIWidget>().width = 105 + minWidth + 28;
                timeTitleUpdate = 1f;
            }
        }

        /// <summary>
        /// For one second after a title change or enable, repeats the width calculation each frame
        /// so later changes in the measured label width still resize the parent.
        /// </summary>
        void UpdateTitlePosition()
        {
            if (timeTitleUpdate > 0)
            {
                timeTitleUpdate -= Time.deltaTime;
                titleName.UpdateNGUIText();
                int minWidth = 195;
                if (titleName.width > minWidth)
                {
                    minWidth = titleName.width;
                }
                titleName.transform.parent.GetComponent<UIWidget>().width = 105 + minWidth + 28;
            }
        }

        //
        // COMMAND
        //
        public void OnInformationDialogShow()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // Queues the generic info-text panel with the "tournament" key and no extra arguments.
            ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "tournament", new int[0]);
        }
        public void OnInformationDialogHide()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
        }
        /// <summary>
        /// Cached history is reused only while its 120-second window is still open. Otherwise a
        /// request tagged "torn_history" is queued instead.
        /// </summary>
        public void OnHistoryShow()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (panel_data_history == null || GetTimeHistory() <= 0)
            {
                ActionManager.RequestAdd(() => { ActionManager.Request<HeroTournament_Request>().SendHistory(); }, "torn_history");
            }
            else
            {
                CheckShowHistory();
            }
        }
        /// <summary>
        /// Does nothing when no history is cached.
        /// </summary>
        public void CheckShowHistory()
        {
            if (panel_data_history != null)
            {
                HistoryDataComponent.Set(panel_data_history);
                GeneralPrefs.SetObjActive(HistoryDataComponent.gameObject, true);
            }
        }
        public void OnHistoryHide()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            GeneralPrefs.SetObjActive(HistoryDataComponent.gameObject, false);
        }
        /// <summary>
        /// Shows a tooltip instead of opening a chat panel.
        /// </summary>
        public void OnChatShow()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            UITooltip.Show(ScriptLocalization.tooltip_inDevelopment);
        }
        public void OnChatHide()
        {
        }
        /// <summary>
        /// Clicks are ignored while the lion-door scale tween is away from its start (tweenFactor
        /// not 0). Each CanEnterStat value gets its own tooltip, and only 1 sends the enter request
        /// and arms the 3-second door timer.
        /// </summary>
        public void OnEnter()
        {
            UnityEngine.Debug.Log("ЖМЯКНУЛИ НА ВХОД");
            lastRoundWin = -1;

            if (sprLionDoor.GetComponent<TweenScale>().tweenFactor == 0)
            {
                AudioManager.PlaySound(AudioManager.SoundList.ActionClick);

                switch (CanEnterStat)
                {
                    case -2:
                        if (panel_data.phase == 4)
                        {
                            UITooltip.Show(ScriptLocalization.tooltip_tornament_finished,
                               gameObject.transform, 0, 220);
                        }
                        else
                        {
                            UITooltip.Show(ScriptLocalization.tooltip_tornament_inProccess,
                                gameObject.transform, 0, 220);
                        }
                        break;
                    case -1:
                        if (panel_data.tornTypeData.typeId == 4)
                        {
                            UITooltip.Show(panel_data.tornTypeData.warningMessage, gameObject.transform, 0, 220);
                        }
                        else if (panel_data.tornTypeData.typeId == 5)
                        {
                            UITooltip.Show(panel_data.tornTypeData.warningMessage, gameObject.transform, 0, 220);
                        }
                        else
                        {
                            UITooltip.Show(string.Format(ScriptLocalization.tooltip_tornament_statsNeed, 12, MinStrength.ToString()),
                               gameObject.transform, 0, 220);
                        }                        
                        break;
                    case 0:
                        // 900 / 60 gives the 15 minutes printed in the tooltip.
                        UITooltip.Show(string.Format(ScriptLocalization.tooltip_tornament_timeToStart,
                            (CanEnterTime_s / 60).ToString()), gameObject.transform, 0, 220);
                        break;
                    case 1:
                        doorScaleTimer = 3f;
                        GeneralPrefs.PlayTweenAnimations(sprLionDoor.GetComponent<TweenScale>());
                        HeroTournament_Request.Inst.SendEnter();
                        break;
                }
                
                
            }
        }

        /// <summary>
        /// Plays both door tweens together. SetEnter calls it when the server reports status 2.
        /// </summary>
        private void OpenDoorAnimation()
        {
            GeneralPrefs.PlayTweenAnimations(doorAnimLeft, doorAnimRight);
            UnityEngine.Debug.Log("Set Doors anim");
        }

        /// <summary>
        /// Меняет объект заголовка в зависимости от раунда
        /// </summary>
        /// <param name="root">Родитель для спрайта</param>
        private int lastObjCur = -1;
        /// <summary>
        /// Picks the header for the current round. Qualification rounds, or rounds at or beyond the
        /// array length, use the last entry; otherwise it uses curRound - 1. With 4 headers,
        /// curRound 2 picks index 1 and curRound 6 picks index 3. An unchanged index returns early
        /// so the same prefab isn't rebuilt.
        /// </summary>
        public void UpdateTitleHeaderObj(GameObject root)
        {
            int indexObj = objHeaderTitul.Length - 1;
            if (!panel_data.isQualRound)
            {
                if (panel_data.curRound < objHeaderTitul.Length)
                {
                    indexObj = panel_data.curRound - 1;
                }
            }

            if (lastObjCur == indexObj)
            {
                return;
            }
            lastObjCur = indexObj;
            CleanTitleHeader(root);

            GameObject obj = NGUITools.AddChild(root, objHeaderTitul[indexObj]);
            obj.transform.localPosition = Vector3.zero;

            UI2DSprite rootSprite = root.GetComponent<UI2DSprite>();
            UI2DSprite[] ui2d = obj.GetComponentsInChildren<UI2DSprite>(true);

            if (rootSprite == null || ui2d == null)
            {
                return;
            }

            // Copies the root sprite's depth onto every sprite in the new header, including
            // inactive ones, so it draws at the root's layer.
            foreach (UI2DSprite ui2 in ui2d)
            {
                ui2.depth = rootSprite.depth;
            }

            obj.SetActive(true);
            GeneralPrefs.SetObjActive(obj);
        }
        /// <summary>
        /// Удаляет дочерние объекты
        /// </summary>
        /// <param name="root">Родитель для спрайта</param>
        public void CleanTitleHeader(GameObject root)
        {
            List<GameObject> listO = FindAllChilds(root);
            foreach (GameObject obj in listO)
            {
                DestroyImmediate(obj);
            }
        }
        /// <summary>
        /// Находит всех потомков
        /// </summary>
        /// <param name="root">Родитель</param>
        /// <returns>Список объектов</returns>
        private List<GameObject> FindAllChilds(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            for (int a = 0; a < root.transform.childCount; a++)
            {
                list.Add(root.transform.GetChild(a).gameObject);
                list.AddRange(FindAllChilds(root.transform.GetChild(a).gameObject));
            }
            return list;
        }

        /// <summary>
        /// Queues a test start request with the argument 15, tagged "torn_start".
        /// </summary>
        public void TestStartTonament()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(() => { ActionManager.Request<HeroTournament_Request>().SendTestStart(15); }, "torn_start");
        }
        /// <summary>
        /// Same as TestStartTonament but passes 915.
        /// </summary>
        public void TestStartTonamentLong()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(() => { ActionManager.Request<HeroTournament_Request>().SendTestStart(915); }, "torn_start");
        }

        //
        // COMMAND
        //
        public void OnBackButton()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
        }
    }
}
