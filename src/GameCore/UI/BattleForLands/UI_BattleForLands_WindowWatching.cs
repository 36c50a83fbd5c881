using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using MiniJSON;
using UnityEngine;

namespace GameCore.UI.BattleForLands
{
    /// <summary>
    /// Watching a castle or land battle from the map: the battle log, the counters and the time
    /// left. The log comes in parts; lastLogId is sent with each refresh so the server adds only
    /// newer lines.
    /// </summary>
    public class UI_BattleForLands_WindowWatching : MonoBehaviour
    {
        static UI_BattleForLands_WindowWatching InstVal;

        public static UI_BattleForLands_WindowWatching Inst
        {
            get
            {
                if (InstVal == null)
                    InstVal = UI_BattleForLands.Inst.GetComponent<UI_BattleForLands_WindowWatching>();
                return InstVal;
            }
        }

        /// <summary>
        /// Id of the newest log line shown; 0 while nothing is shown.
        /// </summary>
        public static int lastLogId = 0;

        /// <summary>
        /// At most this many log lines are kept, the oldest dropped first.
        /// </summary>
        const int maxLines = 30;

        public class LogLine
        {
            public int id;
            public string text;
        }

        /// <summary>
        /// A throne reply carrying a "log" is one to watch. Log entries are as in the other PvP
        /// logs: event 28 is a clan out of the battle (to_name), any other a kill (from_name killed
        /// to_name).
        /// </summary>
        public class PanelData
        {
            public bool isWatchLog;
            public int countOur;
            public int countEnemies;
            public int timeLeft;
            public List<LogLine> log = new List<LogLine>();

            public PanelData(JSONObject throne)
            {
                isWatchLog = throne.ContainsKey("log");
                countOur = throne.GetInt("count_our");
                countEnemies = throne.GetInt("count_enemies");
                // Milliseconds rounded to whole seconds, as on the map.
                timeLeft = (throne.GetInt("time") + 500) / 1000;

                if (isWatchLog)
                {
                    foreach (object o in throne.GetArray("log"))
                    {
                        JSONObject entry = new JSONObject(o);
                        LogLine line = new LogLine();
                        line.id = entry.DefGetInt("id", 0);
                        if (entry.DefGetInt("event", 0) == 28)
                        {
                            line.text = string.Format(UI_BattleForLands.localize_Log_1, entry.DefGetString("to_name", string.Empty));
                        }
                        else
                        {
                            line.text = string.Format(UI_BattleForLands.localize_Log_2, entry.DefGetString("from_name", string.Empty), entry.DefGetString("to_name", string.Empty));
                        }
                        log.Add(line);
                    }
                }
            }
        }

        #region Элементы UI
        public GameObject window;
        public UILabel labelLog;
        public UILabel labelCounter;
        public UILabel labelTimer;
        public UIButton buttonClose;
        #endregion

        List<string> lines = new List<string>();
        Player.CoolDown timer = new Player.CoolDown();

        void Awake()
        {
            EventDelegate.Add(buttonClose.onClick, OnClose);
        }

        void Update()
        {
            if (window.activeSelf)
            {
                labelTimer.text = string.Format(UI_BattleForLands.localize_LogTime, timer.textValue);
            }
        }

        /// <summary>
        /// With isShowWindow false a closed window stays closed and takes no lines, so they still
        /// come when it is opened.
        /// </summary>
        public void Set(PanelData data, bool isShowWindow)
        {
            if (!isShowWindow && !window.activeSelf)
            {
                return;
            }

            // The server lists the newest entry first, so the log is walked from its end.
            int newestId = lastLogId;
            for (int i = data.log.Count - 1; i >= 0; i--)
            {
                if (data.log[i].id > lastLogId)
                {
                    lines.Add(data.log[i].text);
                    newestId = Mathf.Max(newestId, data.log[i].id);
                }
            }
            lastLogId = newestId;
            while (lines.Count > maxLines)
            {
                lines.RemoveAt(0);
            }

            labelLog.text = string.Join("\n", lines.ToArray());
            labelCounter.text = UI_BattleForLands.GetCounterString(data.countOur.ToString(), data.countEnemies.ToString());
            timer.cooldown = data.timeLeft;
            labelTimer.text = string.Format(UI_BattleForLands.localize_LogTime, timer.textValue);

            window.SetActive(true);
        }

        /// <summary>
        /// The reply holds no log any more, so there is nothing left to watch.
        /// </summary>
        public void EasyHide(JSONObject throne)
        {
            OnHide();
        }

        public void OnHide()
        {
            window.SetActive(false);
            lines.Clear();
            lastLogId = 0;
        }

        /// <summary>
        /// Closing by the player also drops the castle from the map's refresh, which would
        /// otherwise open the window again.
        /// </summary>
        public void OnClose()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            BattleForLandsRequest.castleIdStat = -1;
            OnHide();
        }
    }
}
