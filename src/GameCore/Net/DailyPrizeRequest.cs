/*
 * Opens a daily chest on the server and shows the reward it returns. The component is a lazily
 * obtained singleton, and each request coroutine is started on that shared instance. GetChestPrize
 * builds a dailyChestOpen URL and starts ProcessRequest. ProcessRequest polls the JSONWWW reply,
 * refreshes the player's chest data, and fills the UIReward_v4 panel through GetRequestReward. It
 * clears ActionManager.is_request_wait only while no newer request has started, which it checks
 * against ActionManager.Request_number.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using GameCore.Data;
using GameCore.Common;
using GameCore.Tools;
using GameCore.UI;

namespace GameCore.Net
{
    /// <summary>
    /// запросы по ежедневнику
    /// </summary>
    public class DailyPrizeRequest : MonoBehaviour
    {
        #region singleton

        /// <summary>
        /// Cached instance behind inst; stays null until the first access.
        /// </summary>
        private static DailyPrizeRequest instValue;

        public static DailyPrizeRequest inst
        {
            get
            {
                if (instValue == null)
                {
                    // The first access obtains the component from ActionManager.Request; later
                    // accesses return the cached one.
                    instValue = ActionManager.Request<DailyPrizeRequest>();
                }
                return instValue;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// chestNum is sent as chest_id and also used as the reward panel's round.
        /// </summary>
        public void GetChestPrize(int chestNum)
        {
            // isRewardAfterRequest returns true for every chest, so this block is skipped and the
            // panel is filled from the server reply in GetRequestReward.
            if (!isRewardAfterRequest(chestNum))
            {
                var d = new UIReward_v4.PanelData
                {
                    type = UIReward_v4.RewardType.DailyPrize,
                    state = true,
                    gold = Player.ChestNumber(chestNum).gold,
                    silver = Player.ChestNumber(chestNum).silver,
                    exp = Player.ChestNumber(chestNum).exp,
                    keys = Player.ChestNumber(chestNum).keys,

                    round = chestNum,
                };
                UIReward_v4.inst.Set(d); // нельзя сетить после обработки
            }


            // Only chest 1 sends the local time. The saved "CurrentDay"+player_id value is
            // compared with today's day of month, so saved 14 against today 15 removes the 8
            // o'clock local notification.
            if (chestNum == 1)
            {
                Debug.Log("mytime: " + System.DateTime.Now.ToString().Replace(" ", "%20"));
                if (PlayerPrefs.GetInt("CurrentDay" + Player.player_id) != System.DateTime.Now.Day)
                {
                    Log.WriteToScreen("сохраненный день: " + PlayerPrefs.GetInt("CurrentDay" + Player.player_id));
                    Log.WriteToScreen("текущий день: " + System.DateTime.Now.Day);
                    PushNotificationService.RemoveLN8oclock();
                }

                // The time comes from DateTime.Now.ToString(), so its format follows the current
                // culture; only its spaces are escaped, as %20.
                inst.StartCoroutine(inst.ProcessRequest(AppplicationData.server_api + "/api/profile/dailyChestOpen?chest_id=" + chestNum + "&time=" + DateTime.Now.ToString().Replace(" ", "%20"), chestNum));
            }
            else
            {
                inst.StartCoroutine(inst.ProcessRequest(AppplicationData.server_api + "/api/profile/dailyChestOpen?chest_id=" + chestNum, chestNum));
            }

        }

        #endregion

        #region service methods

        /// <summary>
        /// Chooses whether the reward panel is filled from local chest data before the request or
        /// from the server reply after it; it answers true for every chest.
        /// </summary>
        private static bool isRewardAfterRequest(int chestNum)
        {
            return true;
        }

        /// <summary>
        /// A key missing from the reward object is shown as 0 through DefGetInt.
        /// </summary>
        private void GetRequestReward(JSONObject response, int chestNum)
        {
            if (isRewardAfterRequest(chestNum))
            {
                var d = new UIReward_v4.PanelData
                {
                    type = UIReward_v4.RewardType.DailyPrize,
                    state = true,
                    gold = response.DefGetInt("gold", 0),
                    silver = response.DefGetInt("silver", 0),
                    exp = response.DefGetInt("exp", 0),
                    keys = response.DefGetInt("keys", 0),

                    round = chestNum,
                };
                UIReward_v4.inst.Set(d); // нельзя сетить после обработки
            }
        }

        #endregion

        #region request processing

        IEnumerator ProcessRequest(string url, int chestNum)
        {
            // Snapshot of the global request counter, compared at the end to detect a newer
            // request.
            int Request_number = ActionManager.Request_number;
            JSONWWW www_ = new JSONWWW(url);
            Debug.Log(" ======== DailyPrise send ========== " + url);
            // Polls once per frame until the download finishes.
            while (www_.processing) { yield return 0; }
            Debug.Log(" ======== DailyPrise get ========== " + www_.requestString);
            JSONObject response = www_.GetResponse();
            www_.Dispose();
            // On a null response neither the chests nor the reward are touched, but the wait flag
            // is still cleared below when the snapshot matches.
            if (response != null)
            {
                if (response.ContainsKey("daily_chests"))
                {
                    Player.UpdateChests(response.GetObject("daily_chests"));

                }
                if (response.ContainsKey("reward"))
                {
                    GetRequestReward(response.GetObject("reward"), chestNum);
                }
            }

            // If the counter has moved, a newer request owns is_request_wait, so it is left set.
            if (Request_number != ActionManager.Request_number) { yield break; }
            ActionManager.is_request_wait = false; // завершаем обработку
        }

        #endregion
    }
}
