/*
 * Asks the server to compare another player's amulet with the current player's. It fills
 * UIAmuletComparison.PanelData from the "amulet_compare" object, hands it to the panel and
 * switches the game state to AmuletComparison. Results that arrive after
 * ActionManager.Request_number has changed are dropped without touching the panel or
 * is_request_wait. A null response only clears is_request_wait.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using GameCore.Data;
using GameCore.UI;
using GameCore.UI.AmuletComparison;
using GameCore.UI.Common;

using GameCore.Common;
using static GameCore.Common.StateMachine;
using MiniJSON;

namespace GameCore.Net
{
	public class AmuletComparisonRequest : MonoBehaviour
	{

		public void SendAmuletComparison(int profile_id)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/amulet/player?id=" + profile_id, null));
		}

        IEnumerator ProcessRequest( string url, WWWForm form )
        {
            // Snapshot of the request counter; if another request changes it during the wait, this
            // response is discarded.
            int Request_number = ActionManager.Request_number;

            JSONWWW www = new JSONWWW(url);

            while (www.processing)
                yield return 0;

            MiniJSON.JSONObject response = www.GetResponse();

            www.Dispose();

            if (Request_number != ActionManager.Request_number)
                yield break;

            if (response != null)
            {
                // When "amulet_compare" is missing, the panel still opens with this default
                // PanelData.
                UIAmuletComparison.PanelData panel_data = new UIAmuletComparison.PanelData();

                if(response.ContainsKey("amulet_compare"))
                {
                    JSONObject amulet_compare = response.GetObject("amulet_compare");

                    panel_data.player_id = amulet_compare.GetInt("player_id");
                    panel_data.quality_max = amulet_compare.GetInt("quality_max");

                    // The other player's block includes "best", while the current player's block
                    // below reads "require_level" instead. A missing block is logged and leaves
                    // the matching field of panel_data unset.
                    if (amulet_compare.ContainsKey("player_amulet"))
                    {
                        JSONObject player_amulet = amulet_compare.GetObject("player_amulet");

                        UIAmuletComparison.AmuletComparisonStats stats = new UIAmuletComparison.AmuletComparisonStats();

                        stats.quality_current   = player_amulet.GetInt("quality_current");
                        stats.stat_bonus        = player_amulet.GetInt("stat_bonus");
                        stats.silver_bonus      = player_amulet.GetInt("silver_bonus");
                        stats.exp_bonus         = player_amulet.GetInt("exp_bonus");
                        stats.best              = player_amulet.GetInt("best");

                        panel_data.amulet_compare = stats;
                    }
                    else
                    {
                        Debug.Log("Нет информации об амулете другого игрока");
                    }

                    if(amulet_compare.ContainsKey("my_amulet"))
                    {
                        JSONObject my_amulet = amulet_compare.GetObject("my_amulet");
                        UIAmuletComparison.AmuletComparisonStats stats = new UIAmuletComparison.AmuletComparisonStats();

                        stats.quality_current = my_amulet.GetInt("quality_current");
                        stats.stat_bonus = my_amulet.GetInt("stat_bonus");
                        stats.silver_bonus = my_amulet.GetInt("silver_bonus");
                        stats.exp_bonus = my_amulet.GetInt("exp_bonus");
                        stats.require_level = my_amulet.GetInt("require_level");

                        panel_data.my_amulet = stats;
                    }
                    else
                    {
                        Debug.Log("Нет информации об амулете игрока");
                    }

                }

                ActionManager.Instance.State.GetSceneComponent<UIAmuletComparison>().Set(panel_data);
                ActionManager.Instance.State.state = GameState.AmuletComparison;
            }

            // Also reached for a null response, so only the stale-request path leaves the wait
            // flag set.
            ActionManager.is_request_wait = false;
        }
	}
}
