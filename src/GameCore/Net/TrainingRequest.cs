/*
 * Loads the training panel and upgrades a skill through the profile API. Send reads the current
 * training state and SendTrain asks for one named skill to be upgraded; both run ProcessRequest,
 * which fetches a finalized URL with ManagedWWW and parses the text itself. Error codes 3 and 4
 * open the extra-silver and extra-gold panels. Player and server data are refreshed from every
 * parsed reply. When the reply carries both "profile_train" and "player", the UITraining panel is
 * filled and the game state is set to Training.
 */
using UnityEngine;
using System.Collections;

using GameCore.Data;
using GameCore.Common;
using GameCore.UI.Training;
using GameCore.UI.Common.Parts;
using MiniJSON;

namespace GameCore.Net
{
	public class TrainingRequest : MonoBehaviour
	{
        public void Send()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/train"));
		}

        /// <summary>
        /// The skill name goes into the query as given, so SendTrain("defense") requests
        /// "/api/profile/trainUpgrade?skill=defense".
        /// </summary>
        public void SendTrain(string name)
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/profile/trainUpgrade?skill=" + name));
		}

        IEnumerator ProcessRequest(string url)
        {
            // Calls the argument-less Set on UITraining before the request goes out; the filled
            // data arrives later through Set(data).
            ActionManager.Instance.State.GetSceneComponent<UITraining>().Set();

            // This finalized URL is also what gets stored in the silver panel data for code 3.
            url = JSONWWW.UrlFinalizer(url);
            ManagedWWW www_ = new ManagedWWW(url);
            while (www_.processing) { yield return 0; }
            // A transport error is logged and the coroutine stops before any parsing, so neither
            // the panel nor the player data change.
            if (!string.IsNullOrEmpty(www_.error))
            {
                Debug.Log(www_.error);
                yield break;
            }
            MiniJSON.JSONObject json = MiniJSON.JSONObject.Parse(www_.text);

            Debug.Log(www_.text);
            www_.Dispose();

            // The payload sits under "response"; every later lookup reads from this object.
            MiniJSON.JSONObject response = json.GetObject("response");

            UITraining.PanelData data = new UITraining.PanelData();



            if (response.ContainsKey("error"))
            {
                MiniJSON.JSONObject error = response.GetObject("error");
                int code = error.GetInt("code");

                // Code 3 carries need_silver. The panel data also receives this coroutine method
                // as processor and the request URL, which together hold everything needed to start
                // this same request again.
                if (code == 3)
                {
                    UIPayExtraSilver.PanelData data_ = new UIPayExtraSilver.PanelData();

                    data_.need_silver = error.GetInt("need_silver");
                    data_.processor = ProcessRequest;
                    data_.request_url = url;

                    ActionManager.Instance.State.GetSceneComponent<UIPayExtraSilver>().Set(data_);

                    if (!ActionManager.Instance.State.GetScene("UIPayExtraSilver").activeSelf)
                        ActionManager.Instance.State.GetScene("UIPayExtraSilver").SetActive(true);

                    data.success = false;       
                }
 
                // Code 4 only opens the gold-purchase scene; no amount is read from the error.
                if (code == 4)
                {
                    if (!ActionManager.Instance.State.GetScene("UIBuyExtraGold").activeSelf)
                        ActionManager.Instance.State.GetScene("UIBuyExtraGold").SetActive(true);

                    data.success = false;
                }
            }

            // These run for error replies too, so any player or server values in a refused
            // upgrade's reply are still applied.
            NetHelper.Net_player_update(response);
            NetHelper.Net_server_update(response);

            if (response.ContainsKey("profile_train") && response.ContainsKey("player"))
            {
                MiniJSON.JSONObject profile_train = response.GetObject("profile_train");
                MiniJSON.JSONObject strength = profile_train.GetObject("strength");
                MiniJSON.JSONObject health = profile_train.GetObject("health");
                MiniJSON.JSONObject defense = profile_train.GetObject("defense");
                MiniJSON.JSONObject player = response.GetObject("player");
                // "success" is optional; only a non-null object sets data.success to true,
                // otherwise it keeps its earlier value, which is false after a code 3 or 4 error.
                MiniJSON.JSONObject success = response.GetObject("success");

                data.player_name = profile_train.GetString("player_name");
					data.player_avatar = new WWWWrapped(NetHelper.FormStaticDataURL(profile_train.GetString("img")));
                data.strength = player.GetInt("strength");
                data.defense = player.GetInt("defense");
                data.health = player.GetInt("health");
                data.gold = player.GetInt("gold");
                data.silver = player.GetInt("silver");

                // Each skill object supplies its training value, level, maximum level and gold and
                // silver prices, while the player's own stats come from "player".
                data.strength_training = strength.GetInt("value");
                data.defense_training = defense.GetInt("value");
                data.health_training = health.GetInt("value");
                data.strength_level = strength.GetInt("level");
                data.defense_level = defense.GetInt("level");
                data.health_level = health.GetInt("level");
                data.strength_level_max = strength.GetInt("level_max");
                data.defense_level_max = defense.GetInt("level_max");
                data.health_level_max = health.GetInt("level_max");
                data.strength_price_gold = strength.GetInt("gold");
                data.defense_price_gold = defense.GetInt("gold");
                data.health_price_gold = health.GetInt("gold");
                data.strength_price_silver = strength.GetInt("silver");
                data.defense_price_silver = defense.GetInt("silver");
                data.health_price_silver = health.GetInt("silver");
                if (success != null) data.success = true;

                ActionManager.Instance.State.GetSceneComponent<UITraining>().Set(data);
                ActionManager.Instance.State.state = StateMachine.GameState.Training;
            }
        }
	}
}
