/*
 * Gathers a reason and a ban length from two inputs and passes them to ModerationRequest, together
 * with the id of the profile open in UIProfileMain. Each button reads the inputs at the moment of
 * the tap and queues its request through ActionManager.RequestAdd, so the request runs later with
 * the captured values. InitTable turns a JSON response into plain text lines and opens the window
 * with the table shown. Show opens the window with cleared inputs and the table hidden.
 */
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Net;
using GameCore.UI.Common;
using GameCore.UI.ProfileMain;
using I2.Loc;
using MiniJSON;
using UnityEngine;

namespace GameCore.UI
{
    /// <summary>
    /// Moderator window for the player whose profile is open: ban, lift a ban, delete the
    /// player's messages, and the ban history table. Every action goes through ModerationRequest.
    /// </summary>
    public class UIModeration : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// The names double as JSON keys: InitTable looks up the array under type.ToString(), so
        /// history reads the "history" array.
        /// </summary>
        public enum TableType
        {
            history
        }

        public UIInput inputReason;
        public UIInput inputHours;
        public GameObject objTable;
        public UILabel labelTable;
        public UIButton buttonBan;
        public UIButton buttonDeBan;
        public UIButton buttonDeleteMessages;
        public UIButton buttonHistory;
        public UIButton buttonClose;

        /// <summary>
        /// Backing field of Inst; it is null until Inst first runs.
        /// </summary>
        static UIModeration instValue;

        /// <summary>
        /// Looked up from the scene on first use and cached after that.
        /// </summary>
        public static UIModeration Inst
        {
            get
            {
                // Unity's overloaded == also treats a destroyed component as null, so after a
                // scene change the window is looked up again.
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIModeration>();
                }
                return instValue;
            }
        }

        void Awake()
        {
            EventDelegate.Add(buttonBan.onClick, OnBan);
            EventDelegate.Add(buttonDeBan.onClick, OnDeBan);
            EventDelegate.Add(buttonDeleteMessages.onClick, OnDeleteMessages);
            EventDelegate.Add(buttonHistory.onClick, OnHistory);
            EventDelegate.Add(buttonClose.onClick, OnClose);
        }

        /// <summary>
        /// Inputs and table are reset each time, so nothing typed for an earlier player carries
        /// over.
        /// </summary>
        public void Show()
        {
            inputReason.value = string.Empty;
            inputHours.value = string.Empty;
            objTable.SetActive(false);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// One line a row of the response's array named after the table type. The row's values are
        /// joined in the order the server sent them, e.g. "12.05.2016 | Moder | spam | 24".
        /// </summary>
        public void InitTable(TableType type, JSONObject response)
        {
            List<string> lines = new List<string>();
            // If GetArray gives null, the loop is skipped and the table falls back to the
            // no-records text.
            JSONArray rows = response.GetArray(type.ToString());
            if (rows != null)
            {
                foreach (object row in rows)
                {
                    List<string> cells = new List<string>();
                    // Each row is wrapped as a JSONObject and its key/value pairs are walked; the
                    // keys are dropped and only the values are kept, with a null value giving an
                    // empty cell.
                    foreach (KeyValuePair<string, object> cell in new JSONObject(row))
                    {
                        cells.Add(cell.Value == null ? string.Empty : cell.Value.ToString());
                    }
                    lines.Add(string.Join(" | ", cells.ToArray()));
                }
            }
            // An empty array and a missing one both show the localized no-records text instead of
            // a blank label.
            labelTable.text = lines.Count > 0 ? string.Join("\n", lines.ToArray()) : ScriptLocalization.Get("Нет записей");
            objTable.SetActive(true);
            // Activating the window here as well lets InitTable open it whether or not Show ran
            // first.
            gameObject.SetActive(true);
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Hours that do not parse are sent as 0.
        /// </summary>
        public void OnBan()
        {
            // For example, "abc" and "99999999999" both give 0, while "-5" parses to -5 and is
            // sent as it is.
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            // Id, hours and reason are copied into locals before queuing, so the request uses the
            // values from the tap even if the inputs or the open profile change before it runs.
            int id = UIProfileMain.otherProfileId;
            int hours;
            int.TryParse(inputHours.value, out hours);
            string reason = inputReason.value;
            ActionManager.RequestAdd(() => { ModerationRequest.Inst.SendBanPlayer(id, hours, reason); });
        }

        public void OnDeBan()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            int id = UIProfileMain.otherProfileId;
            string reason = inputReason.value;
            ActionManager.RequestAdd(() => { ModerationRequest.Inst.SendDeBanPlayer(id, reason); });
        }

        public void OnDeleteMessages()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            int id = UIProfileMain.otherProfileId;
            string reason = inputReason.value;
            ActionManager.RequestAdd(() => { ModerationRequest.Inst.SendDeleteMessagesPlayer(id, reason); });
        }

        public void OnHistory()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            int id = UIProfileMain.otherProfileId;
            // Only the profile id is sent; the history request carries no reason.
            ActionManager.RequestAdd(() => { ModerationRequest.Inst.SendHistory(id); });
        }
    }
}
