using System.Collections.Generic;
using GameCore.Data;
using I2.Loc;
using UnityEngine;

namespace GameCore.UI.PVP_Survival
{
    /// <summary>
    /// Kill feed shown to a living survivor while the fight runs, with the time left and the
    /// number of heroes still alive. Lines already shown are told apart by their log id.
    /// </summary>
    public class UI_PVP_SurvivalWaitPanel : MonoBehaviour
    {
        /// <summary>
        /// Colours of the player names and of the kill text in the feed lines.
        /// </summary>
        public Color cPlayer = Color.white;
        public Color cKill = Color.red;

        public UILabel labelLog;
        public UILabel labelTimer;
        public UILabel labelCounter;

        /// <summary>
        /// At most this many lines are kept, the oldest dropped first.
        /// </summary>
        const int maxLines = 30;

        List<string> lines = new List<string>();
        int lastId = 0;
        Player.CoolDown timer = new Player.CoolDown();

        void Update()
        {
            labelTimer.text = string.Format(ScriptLocalization.Get("fight.tornament.timeLeft"), timer.textValue);
        }

        /// <summary>
        /// texts[i] belongs to ids[i]. The server lists the newest entry first, so the lists are
        /// walked from their end and only ids above the newest one shown are added.
        /// </summary>
        public void AddElements(List<string> texts, List<int> ids, int timeLeft, int aliveCount)
        {
            int newestId = lastId;
            for (int i = texts.Count - 1; i >= 0; i--)
            {
                if (ids[i] > lastId)
                {
                    lines.Add(texts[i]);
                    newestId = Mathf.Max(newestId, ids[i]);
                }
            }
            lastId = newestId;
            while (lines.Count > maxLines)
            {
                lines.RemoveAt(0);
            }

            labelLog.text = string.Join("\n", lines.ToArray());
            timer.cooldown = timeLeft;
            labelTimer.text = string.Format(ScriptLocalization.Get("fight.tornament.timeLeft"), timer.textValue);
            labelCounter.text = string.Format(ScriptLocalization.Get("fight.tornament.heroesCount"), aliveCount.ToString());

            SetActive(true);
        }

        /// <summary>
        /// Hiding also forgets the feed, so the next fight starts empty.
        /// </summary>
        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
            if (!isActive)
            {
                OnClear();
            }
        }

        public void OnClear()
        {
            lines.Clear();
            lastId = 0;
            labelLog.text = string.Empty;
        }
    }
}
