/*
 * Runs the live round screen of a hero tournament: a title, counters of heroes and battles, round
 * timers, and a scrolling fight log. Incoming server logs go through the list overload of
 * AddNewMessage, which orders them by num, keeps only ones newer than the last kept, and queues
 * them in logsInMemory. While the panel is visible, Update releases one queued log at a time into
 * the anchor at a pace set by the queue size. The counters add queued but unshown entries to the
 * server's alive counts, so they fall as the entries appear. Set clears the view when the panel
 * was hidden or the phase changed, and primes the five-second polling that Update performs.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using I2.Loc;
using GameCore.Tools;


namespace GameCore.UI.HeroTournament
{
    public class UIHeroTournament_Watching : MonoBehaviour
    {
        public GameObject panel;

        /// <summary>
        /// Seconds between HeroTournament_Request polls while either panel is visible.
        /// </summary>
        private const float RequestTimer = 5;
        private float updateTimer;


        private float logUpdateTimer;
        /// <summary>
        /// The delay between releasing two queued logs, recomputed each time a batch is queued.
        /// </summary>
        private float logUpdateTimerValue;

        public UILabel labelTitle;
        public UI2DSprite sprTitleHeader;
        public GameObject TitleWin;
        public GameObject TitleLose;

        public UILabel labelHeroesInBattleCount;
        public UILabel labelHeroesInBattle;
        public UILabel labelBattleCount;
        public UILabel labelBattle;
        public UILabel mainTimer;
        public SpringPanel spring;
        public UIScrollView scroll;
        public GameObject anchor;
        public GameObject prefab;

        [Header("Промежуточная победа", order = 1)]
        public GameObject panelWin;
        public UILabel beltLabel;
        public UILabel winTimer;

        public GameObject[] objDecoreElement;

        [Header("Цвета", order = 1)]
        public Color waitKillTargetColor;
        public Color waitRoundWinColor;

        /// <summary>
        /// This holds the panel_data phase seen by the last Set. -1 means no phase is recorded,
        /// which SetNull restores.
        /// </summary>
        int currentStage = -1;
        int setActiveStepper;
        List<UIHeroTournament.PanelData_FightLog> logsInMemory = new List<UIHeroTournament.PanelData_FightLog>();
        /// <summary>
        /// This is the highest num already in the log view. AddNewMessage(int, string, int) adds
        /// nothing at or below it, and UpdateCounters counts only queued entries above it.
        /// </summary>
        int lastMessageId;
        /// <summary>
        /// This is the number of rows in the current view. Each new row is stacked one widget
        /// height above the previous one.
        /// </summary>
        int countOfCurrentMessage;
        bool isAwaked;

        /// <summary>
        /// OnEnable sets this to 10, so the scroll is reset on each of the next ten visible frames.
        /// </summary>
        int restPositionTimes = 0;

        void Awake()
        {
            // Guarded so that Set and AddNewMessage can call it before Unity does without
            // capturing the scroll state twice.
            if(isAwaked)
                return;
            isAwaked = true;

            nullOffset = this.scroll.GetComponent<UIPanel>().clipOffset;
            nullPosition = this.scroll.transform.localPosition;
        }

        /// <summary>
        /// These are static, so every instance shares them, and each instance's first Awake
        /// overwrites them. SetNull restores the scroll to these values.
        /// </summary>
        static Vector2 nullOffset = Vector2.zero;
        static Vector3 nullPosition = Vector3.zero;
        public void Set()
        {
            Awake();

            if(!panel.activeSelf || (currentStage >= 0 && currentStage != UIHeroTournament.Inst.panel_data.phase))
            {
                // For five frames the scroll is reset each frame and FENNOVO_Spring stays off.
                setActiveStepper = 5;
                SetNull();
            }
            currentStage = UIHeroTournament.Inst.panel_data.phase;

            // The win title shows for status 3 and the lose title otherwise.
            GeneralPrefs.SetObjActive(TitleWin, UIHeroTournament.Inst.panel_data.tornUserData.status == 3);
            GeneralPrefs.SetObjActive(TitleLose, !TitleWin.activeSelf);
            
            labelTitle.text = string.Format(ScriptLocalization.fight_tornament_roundProccess.ToUpper(), UIHeroTournament.GetRoundName().ToUpper());
            UIHeroTournament.Inst.UpdateTitleHeaderObj(this.sprTitleHeader.gameObject);

            UpdateCounters();
            if(UIHeroTournament.isTornRoundWinStat)
            {
                // A qualifying round with tornRoundWinStat under 100 gets the auto-advance text.
                // Every other case names the round given by GetRoundName(-1).
                if(UIHeroTournament.tornRoundWinStat < 100 && UIHeroTournament.Inst.panel_data.isQualRound)
                {
                    beltLabel.text = ScriptLocalization.fight_tornament_autoGoNext;
                }
                else
                {
                    beltLabel.text = string.Format(ScriptLocalization.fight_tornament_goNext, UIHeroTournament.GetRoundName(-1));
                }
            }
            
            // Example with three elements: round 1 picks index 0, and round 3 or higher picks
            // index 2. A qualifying round always picks the last element. For round 0 the index is
            // -1, so no element stays active.
            int decore = UIHeroTournament.Inst.panel_data.curRound - 1;
            if(decore >= objDecoreElement.Length - 1 || UIHeroTournament.Inst.panel_data.isQualRound)
                decore = objDecoreElement.Length - 1;
            
            
            for(int i = 0; i < objDecoreElement.Length; ++i)
                GameCore.Data.GeneralPrefs.SetObjActive(objDecoreElement[i], i == decore);

            UpdateTimers();
            // The next poll comes RequestTimer seconds after this Set.
            updateTimer = RequestTimer;
        }


        void UpdateCounters()
        {
            // Queued heroes are added back until their log row is shown. Action 33 entries are
            // counted as battles below instead.
            int count = UIHeroTournament.Inst.panel_data.aliveUsersCnt;
            foreach(var a in logsInMemory)
            {
                if(a.num > lastMessageId && a.action != 33)
                    count++;
            }

            this.labelHeroesInBattleCount.text = count.ToString();
            this.labelHeroesInBattle.text = GetNumericStringType(count,
                ScriptLocalization.numeric_heroes_1,
                ScriptLocalization.numeric_heroes_2,
                ScriptLocalization.numeric_heroes_many
            );


            
            count = UIHeroTournament.Inst.panel_data.aliveCmdCnt;
            foreach(var a in logsInMemory)
            {
                if(a.num > lastMessageId && a.action == 33)
                    count++;
            }

            this.labelBattleCount.text = count.ToString();
            this.labelBattle.text = GetNumericStringType(count,
                ScriptLocalization.numeric_battles_1,
                ScriptLocalization.numeric_battles_2,
                ScriptLocalization.numeric_battles_many
            );

        }

        int lastNum = -1;


        void UpdateTimers()
        {
            winTimer.text = string.Format(ScriptLocalization.fight_tornament_roundTimeLeft, StringTools.SecondsToTwoCount(UIHeroTournament.roundFinTimeStat));
            mainTimer.text = string.Format(ScriptLocalization.fight_tornament_timeLeft, StringTools.SecondsToTwoCount(UIHeroTournament.roundFinTimeStat));
        }



        public void Update()
        {
            if(panel.activeSelf || panelWin.activeSelf)
            {
                UpdateTimers();


                // updateTimer starts at 0 and is set only by Set and the reset below, so polling
                // begins only after the first Set.
                if(updateTimer > 0)
                {
                    updateTimer -= Time.deltaTime;



                    if(updateTimer <= 0)
                    {
                        ActionManager.RequestAdd(delegate
                            {
                                ActionManager.Request<HeroTournament_Request>().Send();
                            }
                        );

                        updateTimer = RequestTimer;
                    }
                }


                if(panel.activeSelf)
                {
                    if(setActiveStepper > 0)
                    {
                        setActiveStepper--;
                        scroll.ResetPosition();
                    }

                    // The spring stays off until the five reset frames have run, so it does not
                    // fight the forced reset.
                    this.scroll.GetComponent<FENNOVO_Spring>().isActive = (setActiveStepper <= 0);



                    // When the delay has run out and the queue is empty, the timer stays at or
                    // below zero. The next queued log then appears on the very next visible frame.
                    if(logUpdateTimer <= 0)
                    {
                        if(logsInMemory.Count > 0)
                        {
                            AddNewMessage(logsInMemory[0]);
                            logsInMemory.RemoveAt(0);

                            UpdateCounters();
                            logUpdateTimer = logUpdateTimerValue;
                        }
                    }
                    else
                        logUpdateTimer -= Time.deltaTime;
                }

                if(restPositionTimes > 0)
                {
                    restPositionTimes--;
                    scroll.ResetPosition();
                }
            }
        }
        
        /// <summary>
        /// This picks one of three count forms. Examples: 1 and 21 give str_1; 3 and 24 give str_2;
        /// 0, 7, 12, 20 and 25 give str_3. Every 11 to 19 gives str_3, because the check for values
        /// under 20 comes before the last-digit checks.
        /// </summary>
        string GetNumericStringType(int num, string str_1, string str_2, string str_3)
        {
            if(num % 10 == 0)
                return str_3;
            
            if(num == 1)
                return str_1;
            if(num < 5)
                return str_2;
            if(num < 20)
                return str_3;
            
            if(num % 10 == 1)
                return str_1;
            if(num % 10 < 5)
                return str_2;
            return str_3;
        }


        /// <summary>
        /// This clears the log view and shows at most the last twelve queued logs at once. Example:
        /// with 20 queued, indexes 8 to 19 are shown. lastMessageId is then set to the highest num
        /// in the queue and the queue is emptied. lastNum goes back to -1, so the next batch is
        /// accepted whatever its nums.
        /// </summary>
        void SetNull()
        {
            lastNum = -1;
            logUpdateTimer = 0;
            countOfCurrentMessage = 0;

            this.anchor.transform.localPosition = Vector3.up * 250f;
            foreach(Transform child in this.anchor.transform)
            {
                Destroy(child.gameObject);
            }
            

            lastMessageId = 0;
            // The 250 offset on the line above gives the anchor its start position for an empty
            // log.
            if(logsInMemory.Count > 0)
            {
                int a = 0;
                if(logsInMemory.Count > 12)
                {
                    a = logsInMemory.Count - 12; 
                }
                for(int p = a; p < logsInMemory.Count; ++p)
                    AddNewMessage(logsInMemory[p]);
                foreach(var log in logsInMemory)
                {
                    if(log.num > lastMessageId)
                    {
                        lastMessageId = log.num;
                    }
                }
                logsInMemory.Clear();


                UpdateCounters();
            }

            this.scroll.GetComponent<UIPanel>().clipOffset = nullOffset;
            this.scroll.transform.localPosition = nullPosition;


            currentStage = -1;
        }

        void OnDisable()
        {
            // With this reset to 0, UpdateCounters counts every queued entry, and
            // AddNewMessage(int, string, int) accepts any positive id.
            lastMessageId = 0;
        }

        void OnEnable()
        {
            restPositionTimes = 10;
        }

        /// <summary>
        /// This empties the list passed in. Each pass finds the entry with the smallest num (held
        /// in max) and queues it only if its num is above lastNum. Queued entries therefore rise
        /// strictly, and duplicate nums are dropped. inf caps the loop at Count + 10 passes, but
        /// each pass removes one entry, so the loop ends after Count passes.
        /// </summary>
        public void AddNewMessage(List<UIHeroTournament.PanelData_FightLog> logs)
        {
            int inf = logs.Count + 10;
            while(logs.Count > 0 && inf > 0)
            {
                inf--;

                int pos = -1;
                int max = -1;
                for(int i = 0; i < logs.Count; ++i)
                {
                    if(max < 0 || max > logs[i].num)
                    {
                        max = logs[i].num;
                        pos = i;
                    }
                }

                if(lastNum < 0 || lastNum < logs[pos].num)
                {
                    Debug.Log("ADD LAST LOG WITH ID = " + max);
                    logsInMemory.Add(logs[pos]);
                    lastNum = logs[pos].num;
                }


                logs.RemoveAt(pos);    
            }


            // Example: 4 queued logs give 5/5 = 1 second between releases. An empty queue gives 5
            // seconds.
            logUpdateTimerValue = 5.0f/(logsInMemory.Count + 1);
        }

        public void AddNewMessage(UIHeroTournament.PanelData_FightLog log)
        {
            int type = 0;
            string mes = string.Empty;

            // Action 33 becomes a round-advance line in waitRoundWinColor. Every other action
            // becomes a kill line in waitKillTargetColor.
            if(log.action == 33)
            {
                type = 1;
                mes += string.Format(ScriptLocalization.fight_tornament_log_goNext, log.from_name, UIHeroTournament.GetRoundName(-1));
            }
            else
            {
                mes += string.Format(ScriptLocalization.fight_tornament_log_kill, log.from_name, log.to_name);
            }


            AddNewMessage(log.num, mes, type);


            Debug.Log("Добавляем сообщение " + mes);
        }

        public void AddNewMessage(int id, string mes, int type)
        {
            // Awake is called in case this runs before Unity's Awake.
            Awake();
            bool isEmpty = anchor.transform.childCount == 0;

            // Ids at or below lastMessageId are skipped silently. The anchor check further down
            // still runs for them.
            if(id > lastMessageId)
            {
                lastMessageId = id;

                var obj = NGUITools.AddChild(anchor, prefab);

                obj.transform.Find("Label").GetComponent<UILabel>().text = mes;
                if(type == 0)
                    obj.transform.Find("Label").GetComponent<UILabel>().color = waitKillTargetColor;
                else
                    obj.transform.Find("Label").GetComponent<UILabel>().color = waitRoundWinColor;
                
                // Example: with a widget height of 40, the third row (count 2) sits at y 80.
                obj.transform.localPosition = Vector3.up * (obj.GetComponent<UIWidget>().height * countOfCurrentMessage);
                countOfCurrentMessage++;

            }

            if(isEmpty)
            {
                anchor.transform.localPosition = Vector3.up * 250f;
            }

        }


        public void OnWatchBattles()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // This clears the round-win flag, so the next Set leaves beltLabel alone, and switches
            // from the win panel to the log panel.
            UIHeroTournament.isTornRoundWinStat = false;
            GeneralPrefs.SetObjActive(panelWin, false);
            GeneralPrefs.SetObjActive(panel, true);
        }
    }
}
